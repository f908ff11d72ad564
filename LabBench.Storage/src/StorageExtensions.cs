using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LabBench.Storage
{
    public static class StorageExtensions
    {
        /// <summary>
        /// Null input throws from StringReader. XML that does not match T throws
        /// InvalidOperationException from the serializer.
        /// </summary>
        public static T ToObject<T>(this string self) where T : class
        {
            using (var reader = new StringReader(self))
            {
                using (var xml = XmlReader.Create(reader))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return serializer.Deserialize(xml) as T;
                }
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16, so the XML declaration says utf-16 even if the text is
        /// later stored another way.
        /// </summary>
        public static string ToXml<T>(this T x) where T : class
        {
            using (var textWriter = new StringWriter())
            {
                var serializer = new XmlSerializer(typeof(T));

                serializer.Serialize(textWriter, x);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Encodes the given string into its base64 reperesentation
        /// </summary>
        /// <param name="self">Un-encoded string</param>
        /// <returns>The base64 encoded string</returns>
        public static string Base64Encode(this string self)
        {
            // Null input throws. For example, "hé" becomes the UTF-8 bytes 68 C3 A9 and then
            // "aMOp".
            var data = Encoding.UTF8.GetBytes(self);

            return System.Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decodes the given base64 string into its un-encoded UTF8 representation
        /// </summary>
        /// <param name="self">base64 encoded string</param>
        /// <returns>The decoded string</returns>
        public static string Base64Decode(this string self)
        {
            // Text that is not valid Base64 throws FormatException; invalid UTF-8 sequences decode
            // to U+FFFD.
            var data = System.Convert.FromBase64String(self);

            return Encoding.UTF8.GetString(data);
        }
    }
}
