/*
 * Holds helper routines that load and save any class as an XML file with XmlSerializer, plus the
 * base class that connects serialized tables to their FileStorage.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{
    internal static class FileStorageExtensions
    {
        /// <summary>
        /// If the file exists, it is deserialized; a null result is replaced by new T() only when
        /// create is true. If the file is missing and create is true, a default T is built and
        /// written to the file immediately. If the file is missing and create is false, null is
        /// returned.
        /// </summary>
        public static T LoadXML<T>(string filename, bool create = true) where T : class, new()
        {
            T result = null;
            if (File.Exists(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StreamReader reader = new StreamReader(filename))
                {
                    using (XmlReader xml = XmlReader.Create(reader))
                    {
                        result = (T)serializer.Deserialize(xml);
                        if (result == null)
                        {
                            if (create)
                            {
                                result = new T();
                            }
                        }
                    }
                }
            }
            else
            {
                if (create)
                {
                    result = new T();
                    SaveXML(filename, result);
                }
            }
            return result;
        }

        public static void SaveXML<T>(string filename, T instance) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // StreamWriter overwrites any existing file, so each save replaces the earlier
            // contents.
            using (StreamWriter writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, instance);
            }
        }
    }

    public class FileStorageComponent
    {
        /// <summary>
        /// XmlIgnore keeps the store out of the XML, so whoever loads a component must set Storage
        /// afterwards.
        /// </summary>
        [XmlIgnore]
        protected FileStorage Storage { get; set; }

    }
}
