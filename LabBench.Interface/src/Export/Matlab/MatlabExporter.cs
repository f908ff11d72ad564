using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LabBench.Export.Matlab
{
    /// <summary>
    /// Writes the data as an uncompressed level 5 MAT-file (little-endian) holding one variable named
    /// after the root struct. Structs are 1 x 1 structs, arrays 1 x n cell arrays, vectors 1 x n
    /// doubles, matrices rows x columns doubles, numbers 1 x 1 doubles, texts 1 x n chars and
    /// truth values 1 x 1 logicals.
    /// </summary>
    /// <remarks>
    /// Names become valid MATLAB names: a character other than an ASCII letter, digit or '_'
    /// becomes '_', a name not starting with a letter gets an 'x' in front, a name is cut to
    /// 63 characters, and a repeated field name gets "_2", "_3", ... appended. Thus "T1-a" is T1_a.
    /// </remarks>
    public class MatlabExporter : DataExporter
    {
        // Data types and array classes of the MAT-file format.
        private const int miINT8 = 1, miUINT8 = 2, miUINT16 = 4, miINT32 = 5, miUINT32 = 6, miDOUBLE = 9, miMATRIX = 14;
        private const int mxCELL = 1, mxSTRUCT = 2, mxCHAR = 4, mxDOUBLE = 6, mxUINT8 = 9;
        private const int MaxNameLength = 63;

        protected override string Extension => ".mat";

        protected override void Write(Stream stream, DataStruct data)
        {
            var writer = new BinaryWriter(stream);
            var text = "MATLAB 5.0 MAT-file, Created on: " + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
            writer.Write(Encoding.ASCII.GetBytes(text.PadRight(116)));
            writer.Write(new byte[8]);              // no subsystem data
            writer.Write((short)0x0100);            // version
            writer.Write(Encoding.ASCII.GetBytes("IM")); // endian indicator, as written little-endian
            Element(writer, miMATRIX, Matrix(data, ValidName(data.Name)));
            writer.Flush();
        }

        /// <summary>
        /// The contents of the miMATRIX element for a node.
        /// </summary>
        private static byte[] Matrix(DataObject data, string name)
        {
            using (var buffer = new MemoryStream())
            {
                var writer = new BinaryWriter(buffer);

                switch (data)
                {
                    case DataStruct s:
                        Header(writer, mxSTRUCT, 1, 1, name);
                        var names = FieldNames(s.Fields);
                        var length = names.Select(n => n.Length).DefaultIfEmpty(0).Max() + 1;
                        var bytes = new byte[names.Count * length];
                        for (int i = 0; i < names.Count; i++)
                            Encoding.ASCII.GetBytes(names[i], 0, names[i].Length, bytes, i * length);
                        writer.Write(4 << 16 | miINT32);    // field name length, as a small data element
                        writer.Write(length);
                        Element(writer, miINT8, bytes);
                        foreach (var field in s.Fields)
                            Element(writer, miMATRIX, Matrix(field, ""));
                        break;
                    case DataArray a:
                        Header(writer, mxCELL, 1, a.Items.Count, name);
                        foreach (var item in a.Items)
                            Element(writer, miMATRIX, Matrix(item, ""));
                        break;
                    case DataVector v:
                        Header(writer, mxDOUBLE, 1, v.Values.Length, name);
                        Element(writer, miDOUBLE, Doubles(v.Values));
                        break;
                    case DataMatrix m:
                        int rows = m.Values.GetLength(0), columns = m.Values.GetLength(1);
                        Header(writer, mxDOUBLE, rows, columns, name);
                        // Column-major order.
                        Element(writer, miDOUBLE, Doubles(Enumerable.Range(0, rows * columns).Select(i => m.Values[i % rows, i / rows]).ToArray()));
                        break;
                    case DataNumber n:
                        Header(writer, mxDOUBLE, 1, 1, name);
                        Element(writer, miDOUBLE, Doubles(new[] { n.Value }));
                        break;
                    case DataString t:
                        var value = t.Value ?? "";
                        Header(writer, mxCHAR, 1, value.Length, name);
                        Element(writer, miUINT16, Encoding.Unicode.GetBytes(value));
                        break;
                    case DataBoolean b:
                        Header(writer, mxUINT8 | 0x0200, 1, 1, name); // 0x0200: the logical flag
                        Element(writer, miUINT8, new[] { (byte)(b.Value ? 1 : 0) });
                        break;
                }

                writer.Flush();
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Array flags, dimensions and array name.
        /// </summary>
        private static void Header(BinaryWriter writer, int flags, int rows, int columns, string name)
        {
            Element(writer, miUINT32, BitConverter.GetBytes((long)flags)); // flags, then nzmax 0
            Element(writer, miINT32, BitConverter.GetBytes(rows).Concat(BitConverter.GetBytes(columns)).ToArray());
            Element(writer, miINT8, Encoding.ASCII.GetBytes(name));
        }

        /// <summary>
        /// A data element: type, size, data and padding to 8 bytes.
        /// </summary>
        private static void Element(BinaryWriter writer, int type, byte[] data)
        {
            writer.Write(type);
            writer.Write(data.Length);
            writer.Write(data);
            writer.Write(new byte[(8 - data.Length % 8) % 8]);
        }

        private static byte[] Doubles(double[] values)
        {
            var bytes = new byte[values.Length * sizeof(double)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        private static List<string> FieldNames(IEnumerable<DataObject> fields)
        {
            var names = new List<string>();

            foreach (var field in fields)
            {
                var valid = ValidName(field.Name);
                var name = valid;
                for (int i = 2; names.Contains(name); i++)
                {
                    var suffix = "_" + i;
                    name = valid.Substring(0, Math.Min(valid.Length, MaxNameLength - suffix.Length)) + suffix;
                }
                names.Add(name);
            }

            return names;
        }

        private static string ValidName(string name)
        {
            var chars = (name ?? "").Select(c => c < 128 && char.IsLetterOrDigit(c) ? c : '_').ToArray();
            var result = new string(chars);

            if (result.Length == 0 || !char.IsLetter(result[0]))
                result = "x" + result;

            return result.Length > MaxNameLength ? result.Substring(0, MaxNameLength) : result;
        }
    }
}
