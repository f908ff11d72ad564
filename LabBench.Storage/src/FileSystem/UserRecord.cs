/*
 * Holds one user's name, role, salted password hash and the IDs of the experiments the user may
 * access, serialized as XML attributes and an experiments list. Each change method saves the
 * owning UserTable through Table when one is attached; with no table, the change stays in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{
    public class UserRecord : IUserRecord
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("user-type")]
        public UserType UserType { get; set; }

        [XmlIgnore]
        public bool PasswordProtected => !string.IsNullOrEmpty(Hash) && !string.IsNullOrEmpty(Salt);

        [XmlAttribute("salt")]
        public string Salt { get; set; }

        [XmlAttribute("hash")]
        public string Hash { get; set; }

        [XmlIgnore]
        public IList<string> Experiments => ExperimentsList.Select(e => e.ID).ToList().AsReadOnly();

        [XmlArrayItem("experiment")]
        [XmlArray("experiments")]
        public System.Collections.Generic.List<ExperimentAccess> ExperimentsList { get; } = new System.Collections.Generic.List<ExperimentAccess>();

        [XmlIgnore]
        internal UserTable Table { get; set; }

        public bool Access(string id)
        {
            return ExperimentsList.Any(e => e.ID == id);
        }

        public void AddExperiment(string id)
        {
            // Adding an ID that is already present does nothing and skips the save.
            if (Access(id)) return;
            ExperimentsList.Add(new ExperimentAccess {ID = id});
            Table?.Save();
        }

        public bool CheckPassword(string password)
        {
            // Without protection any password, including null, passes; otherwise the candidate is
            // hashed with the stored salt and compared with the stored hash.
            return PasswordProtected ? Password.Hash(Salt, password) == Hash : true;
        }

        public void RemoveExperiment(string id)
        {
            if (!Access(id)) return;
            var item = ExperimentsList.Find(e => e.ID == id);
            ExperimentsList.Remove(item);
            Table?.Save();
        }

        public void SetPassword(string password)
        {
            // A null or empty password clears salt and hash, which turns protection off; otherwise
            // a new salt is generated on every call.
            if (!string.IsNullOrEmpty(password))
            {
                Salt = Password.GenerateSalt();
                Hash = Password.Hash(Salt, password);
            }
            else
            {
                Salt = null;
                Hash = null;
            }

            Table?.Save();
        }

        public void SetType(UserType userType)
        {
            UserType = userType;
            Table?.Save();
        }

        public class ExperimentAccess
        {
            [XmlAttribute("id")]
            public string ID { get; set; }
        }
    }
}
