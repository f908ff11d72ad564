/*
 * Refers to another test by ID and resolves that test's name through the session's protocol. It
 * falls back to "UNKNOWN" when there is no session or no test list.
 */
using LabBench.Interface;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core {
        public class TestDependency : IIdentifiable {
            [XmlAttribute("ID")]
            public string ID { get; set; }

            [XmlIgnore]
            public Session Session { get; set; }

            [XmlIgnore]
            public string Name {
                get {
                    if (Session != null) {
                        // First throws InvalidOperationException if no test in the protocol has
                        // this ID.
                        return Session.Protocol.Tests!=null? Session.Protocol.Tests.First(t => t.ID == ID).Name : "UNKNOWN";
                    } else {
                        return "UNKNOWN";
                    }
                }
            }
        }
    }
