/*
 * Holds one session's table entry as XML attributes; Experiment is not serialized and is restored
 * by SessionTable.Load, and ToString gives the name.
 */
using System.Xml.Serialization;

namespace LabBench.Storage.FileSystem
{
    public class SessionRecord : ISessionRecord
    {
        [XmlAttribute("id")] public string ID { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("completed")] public bool Completed { get; set; }
        [XmlAttribute("number")] public int Number { get; set; }
        [XmlIgnore] public IExperimentRecord Experiment { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
