/*
 * Turns the exported data tree into JSON text. Export on the base class creates the file and calls
 * Write(Stream, DataStruct), which wraps the stream in a UTF-8 writer and starts the recursive
 * Write at the root with no indent. Write picks the output by node kind. Structs and arrays go
 * through Block, which puts each child on its own line one level deeper and calls Write again for
 * it. Vectors, matrices and scalars are written on one line through Numbers, Number and Quote.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LabBench.Export.Json
{
    /// <summary>
    /// Writes the data as JSON (UTF-8, indented by two spaces): the root struct is the top-level
    /// object, structs are objects, arrays are arrays (item names are dropped), vectors are arrays
    /// of numbers and matrices arrays of rows. Numbers are written in invariant culture with round-trip
    /// precision; NaN and the infinities, which JSON cannot hold, are written as null.
    /// </summary>
    public class JsonExporter : DataExporter
    {
        protected override string Extension => ".json";

        protected override void Write(Stream stream, DataStruct data)
        {
            // The false argument leaves out the byte order mark.
            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            Write(writer, data, "");
            writer.Write('\n');
            // The writer is flushed but not disposed, so its buffered text reaches the stream
            // before Export closes it.
            writer.Flush();
        }

        private static void Write(TextWriter writer, DataObject data, string indent)
        {
            switch (data)
            {
                case DataStruct s:
                    Block(writer, '{', '}', s.Fields, true, indent);
                    break;
                case DataArray a:
                    Block(writer, '[', ']', a.Items, false, indent);
                    break;
                case DataVector v:
                    writer.Write(Numbers(v.Values));
                    break;
                case DataMatrix m:
                    // Each row goes through Numbers, so a 2 x 2 matrix of 1, 2 / 3, 4 becomes [[1,
                    // 2], [3, 4]].
                    var rows = Enumerable.Range(0, m.Values.GetLength(0))
                        .Select(r => Numbers(Enumerable.Range(0, m.Values.GetLength(1)).Select(c => m.Values[r, c])));
                    writer.Write("[" + string.Join(", ", rows) + "]");
                    break;
                case DataNumber n:
                    writer.Write(Number(n.Value));
                    break;
                case DataString t:
                    writer.Write(Quote(t.Value));
                    break;
                case DataBoolean b:
                    writer.Write(b.Value ? "true" : "false");
                    break;
            }
        }

        private static void Block(TextWriter writer, char open, char close, IReadOnlyList<DataObject> items, bool named, string indent)
        {
            var inner = indent + "  ";
            writer.Write(open);

            for (int i = 0; i < items.Count; i++)
            {
                // A comma ends every item but the last. An empty list writes neither newlines nor
                // indent, giving {} or [].
                writer.Write(i == 0 ? "\n" : ",\n");
                writer.Write(inner);
                // Only structs pass named as true, so array items are written without their names.
                if (named)
                    writer.Write(Quote(items[i].Name) + ": ");
                Write(writer, items[i], inner);
            }

            if (items.Count > 0)
                writer.Write("\n" + indent);
            writer.Write(close);
        }

        private static string Numbers(IEnumerable<double> values) => "[" + string.Join(", ", values.Select(Number)) + "]";

        /// <summary>
        /// "R" keeps every digit needed to read the value back, e.g. 0.1 is 0.1 and 1e21 is 1E+21,
        /// which JSON accepts.
        /// </summary>
        private static string Number(double value) =>
            double.IsNaN(value) || double.IsInfinity(value) ? "null" : value.ToString("R", CultureInfo.InvariantCulture);

        private static string Quote(string text)
        {
            var result = new StringBuilder("\"");

            // A null text is written as "".
            foreach (var c in text ?? "")
            {
                switch (c)
                {
                    case '"': result.Append("\\\""); break;
                    case '\\': result.Append("\\\\"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            result.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            result.Append(c);
                        break;
                }
            }

            return result.Append('"').ToString();
        }
    }
}
