/*
 * Describes a file-based storage choice by storing its directory as the XML of a
 * FileSystemConnection. The store it creates is not connected; Connect must be called with this
 * Connection before use.
 */
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{ 
    public class FileStorageMethod : StorageMethod
    {
        public FileStorageMethod()
        {
            // With no argument, the location defaults to LocalStorage.BasePath.
            var info = new FileSystemConnection()
            {
                Location = LocalStorage.BasePath
            };
            this.Connection = info.ToXml();
        }

        public FileStorageMethod(string location)
        {
            var info = new FileSystemConnection() { Location = location };
            this.Connection = info.ToXml();
        }

        public override IStorageProvider Create() => new FileStorage();


        public override string ConnectionInformation()
        {
            var info = Connection.ToObject<FileSystemConnection>();
            return info.Location;
        }
    }


    public class FileSystemConnection
    {
        [XmlAttribute("location")]
        public string Location { get; set; }
    }
}
