/*
 * Serves as the abstract base for a storage backend's configuration. A subclass creates the
 * IStorageProvider and describes its connection. The connection string is stored base64-encoded in
 * the "connection" XML attribute and exposed decoded through Connection.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace LabBench.Storage
{
    public abstract class StorageMethod
    {
        public abstract IStorageProvider Create();

        public abstract string ConnectionInformation();

        [XmlAttribute("connection")]
        public string Base64EncodedConnection { get; set; }

        [XmlIgnore]
        public string Connection
        {
            get
            {
                // An unset or empty encoded value reads as null, not as an empty string.
                if (!string.IsNullOrEmpty(this.Base64EncodedConnection))
                {
                    var data = Convert.FromBase64String(this.Base64EncodedConnection);
                    return Encoding.UTF8.GetString(data);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Assigning null or empty leaves the previously encoded value in place, so
                // Connection cannot be cleared through this setter.
                if (!string.IsNullOrEmpty(value))
                {
                    var data = Encoding.UTF8.GetBytes(value);
                    this.Base64EncodedConnection = Convert.ToBase64String(data);
                }
            }
        }
    }
}
