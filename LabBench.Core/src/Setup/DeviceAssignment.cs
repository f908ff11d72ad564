/*
 * Maps one device ID to an instrument slot identified by test type, an optional test ID and an
 * instrument name, all read from XML attributes. IsAssigned decides whether a given instrument
 * descriptor falls under this mapping, and ToString renders the same three keys for display.
 */
using System;
using System.Xml.Serialization;

namespace LabBench.Core.Setup
{
    public class DeviceAssignment
    {
        [XmlAttribute("device-id")]
        public string DeviceID { get; set; }

        [XmlAttribute("test-type")]
        public TestType TestType { get; set; }

        [XmlAttribute("test-id")]
        public string TestID { get; set; }

        [XmlAttribute("instrument-name")]
        public string InstrumentName { get; set; }
        
        /// <summary>
        /// With no TestID the form is "Type&lt;=Instrument", otherwise
        /// "Type:TestID&lt;=Instrument".
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(TestID))
                return String.Format("{0}<={1}", TestType, InstrumentName);

            return (String.Format("{0}:{1}<={2}", TestType, TestID, InstrumentName));
        }


        /// <summary>
        /// Test type and instrument name (matched against LogicalName) must both match. An empty
        /// TestID then acts as a wildcard for every test of that type, while a set TestID must
        /// equal the descriptor's.
        /// </summary>
        public bool IsAssigned(InstrumentDescriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            
            if (TestType == descriptor.TestType && InstrumentName == descriptor.LogicalName)
            {
                return (String.IsNullOrEmpty(TestID) || TestID == descriptor.TestID);
            }    
            
            return false;
        }
    }
}
