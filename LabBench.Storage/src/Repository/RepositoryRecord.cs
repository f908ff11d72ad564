/*
 * Records where a protocol repository lives and the ID it is expected to have, as XML attributes.
 * Create loads the repository once just to read its ID. Instance loads it again the first time it
 * is used, checks that the ID still matches, and caches it.
 */
using System;
using System.Xml.Serialization;

namespace LabBench.Storage.Repository
{
    public class RepositoryRecord
    {
        private ProtocolRepository _instance;
        [XmlAttribute("uri")]
        public string Location { get; set; }
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlIgnore]
        public ProtocolRepository Instance
        {
            get
            {
                // A load that throws leaves _instance null, so the next access tries again.
                if (_instance == null)
                {
                    _instance = Initialize();
                }
                return _instance;
            }
        }

        public static RepositoryRecord Create(string location)
        {
            // The repository loaded here is not kept, so the first use of Instance on the new
            // record loads it again.
            var repo = ProtocolRepository.Initialize(location);
            return new RepositoryRecord()
            {
                Location = location,
                ID = repo.ID
            };
        }

        private ProtocolRepository Initialize()
        {
            var instance = ProtocolRepository.Initialize(Location);

            // This guards against a location that now serves a different repository, throwing
            // rather than returning protocols under the wrong ID.
            if (instance.ID != ID)
                throw new InvalidOperationException("Repository ID [ " + instance.ID + " ] does not match the expected ID [ " + ID + " ] of the repository record");

            return instance;
        }
    }
}
