/*
 * Exports a small data tree with the JSON and MAT-file exporters and checks the bytes written. A
 * helper runs each exporter in a new current directory, because exporters write a file named after
 * the ID passed in. The JSON output is compared whole. The binary file is checked at fixed offsets
 * of its header and leading elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LabBench.Export;
using LabBench.Export.Json;
using LabBench.Export.Matlab;
using Xunit;

namespace LabBench.Tests.Export
{
    public class ExportTests
    {
        /// <summary>
        /// Exports in a fresh current directory, as the export verb does, and returns the file.
        /// </summary>
        private static byte[] Export(DataExporter exporter, DataStruct data, string file)
        {
            // The current directory is process-wide, so it is restored in the finally block even
            // when the export throws.
            var previous = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(TestFolder.Create());
                exporter.Export("EXP01", data);
                return File.ReadAllBytes(file);
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        [Fact]
        public void JsonIsWrittenToNameDotJson()
        {
            var data = new DataStruct("data", new DataObject[]
            {
                new DataString("ID", "a\"b\\c\n"),
                new DataNumber("x", 1.5),
                new DataNumber("nan", double.NaN),
                new DataVector("v", new[] { 1.0, 0.25 }),
                new DataArray("items", new DataObject[] { new DataBoolean("", true), new DataStruct("", new[] { new DataNumber("n", 3) }) })
            });

            var text = Encoding.UTF8.GetString(Export(new JsonExporter(), data, "EXP01.json"));

            // The expected text shows the rules: quote, backslash and newline are escaped, NaN
            // becomes null, vectors stay on one line, array items lose their names, nesting
            // indents by two spaces, lines end in \n, and there is a trailing newline. The root
            // struct's name does not appear.
            Assert.Equal("{\n  \"ID\": \"a\\\"b\\\\c\\n\",\n  \"x\": 1.5,\n  \"nan\": null,\n  \"v\": [1, 0.25],\n" +
                "  \"items\": [\n    true,\n    {\n      \"n\": 3\n    }\n  ]\n}\n", text);
        }

        [Fact]
        public void MatlabIsALevel5MatFileAtNameDotMat()
        {
            var data = new DataStruct("data", new DataObject[]
            {
                new DataStruct("T1-a", new[] { new DataNumber("v", 2.5) }),
                new DataString("s", "hi")
            });

            var bytes = Export(new MatlabExporter(), data, "EXP01.mat");

            // The header's descriptive text starts the 128-byte header. Bytes 124 and 126 hold the
            // version and the endian indicator.
            Assert.Equal("MATLAB 5.0 MAT-file", Encoding.ASCII.GetString(bytes, 0, 19));
            Assert.Equal(0x0100, BitConverter.ToInt16(bytes, 124));
            Assert.Equal("IM", Encoding.ASCII.GetString(bytes, 126, 2));
            // One miMATRIX element holding the whole file: a struct named data.
            Assert.Equal(14, BitConverter.ToInt32(bytes, 128));
            // The element's size counts everything after its 8-byte tag, which ends at byte 136.
            Assert.Equal(bytes.Length - 136, BitConverter.ToInt32(bytes, 132));
            // The array flags' data starts at 144, after their own 8-byte tag, and class 2 marks a
            // struct.
            Assert.Equal(2, BitConverter.ToInt32(bytes, 144));
            // The name's data starts at 176, after the dimensions element (152..167) and the
            // name's tag.
            Assert.Equal("data", Encoding.ASCII.GetString(bytes, 176, 4));
            // Field name length 5 (longest name + 1), then the names, made valid: T1_a and s.
            Assert.Equal(5, BitConverter.ToInt32(bytes, 188));
            // Each field name fills 5 bytes and is padded with zeros. "T1-a" appears with its
            // hyphen replaced by an underscore.
            Assert.Equal("T1_a\0s\0\0\0\0", Encoding.ASCII.GetString(bytes, 200, 10));
            // The number as an miDOUBLE element, the text as an miUINT16 element.
            AssertElement(bytes, 9, BitConverter.GetBytes(2.5));
            AssertElement(bytes, 4, Encoding.Unicode.GetBytes("hi"));
        }

        private static void AssertElement(byte[] bytes, int type, byte[] data)
        {
            // Finds the first occurrence of the payload after the header. This assumes the
            // payload's bytes appear nowhere earlier in the file.
            var i = Enumerable.Range(136, bytes.Length - 136).First(k => bytes.Skip(k).Take(data.Length).SequenceEqual(data));
            // Reads the full 8-byte tag in front of the payload: type first, then byte count.
            Assert.Equal(type, BitConverter.ToInt32(bytes, i - 8));
            Assert.Equal(data.Length, BitConverter.ToInt32(bytes, i - 4));
        }
    }
}
