/*
 * Keeps all users as one XML document stored with a null group under the id "user.table".
 * Initialize loads it when present; otherwise it returns an empty table that is written only on
 * its first Save, Add or Remove. Add and Remove change the list and save immediately. Loaded users
 * get Table back-references, so their own changes save too.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{
    public class UserTable : FileStorageComponent
    {
        private static string StorageID => "user.table";

        private static bool TableExists(FileStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            return storage.Exists(null, StorageID);
        }

        /// <summary>
        /// XmlElement on the list writes each user as a users element directly under the root, with
        /// no wrapping element.
        /// </summary>
        [XmlElement("users")]
        public System.Collections.Generic.List<UserRecord> Users { get; } = new System.Collections.Generic.List<UserRecord>();

        /// <summary>
        /// XmlSerializer requires a public parameterless constructor to deserialize this type.
        /// </summary>
        public UserTable()
        {
        }

        private UserTable(FileStorage storage)
        {
            Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        private static UserTable Load(FileStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            var retValue = storage.Retrieve<UserTable>(null, StorageID);
            retValue.Storage = storage;
            retValue.Users.ForEach(u => u.Table = retValue);
            return retValue;
        }

        public static UserTable Initialize(FileStorage storage)
        {
            return TableExists(storage) ? Load(storage) : new UserTable(storage);
        }

        public void Save()
        {
            Storage.StoreString(null, StorageID, this.ToXml());
        }

        /// <summary>
        /// Returns the first user with the name, or null when none exists.
        /// </summary>
        public UserRecord this[string name] => Exists(name) ? Users.Find(u => u.Name == name) : null;

        public bool Exists(string name) => Users.Any(e => e.Name == name);

        public UserRecord Add(string name)
        {
            if (!Exists(name))
            {
                var user = new UserRecord { Name = name, Table = this };
                Users.Add(user);
                Save();

                return user;
            }

            throw new ArgumentException("User [ " + name + " ] allready exists in the system");
        }

        public void Remove(string name)
        {
            if (Exists(name))
            {
                var user = this[name];
                Users.Remove(user);
                Save();
            }
            else
            {
                throw new ArgumentException("User [ " + name + " ] does not exists in the system");
            }
        }
    }
}
