/*
 * Stores a free-text answer as the data element, exported as a DataString under the answer ID;
 * ToString turns a null answer into an empty string.
 */
using System.Xml.Serialization;
using LabBench.Export;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class TextAnswer : Answer
    {
        [XmlElement("data")]
        public string Data { get; set; }

        public override object Value
        {
            get
            {
                return Data;
            }
        }

        public override DataObject GetData()
        {
            return new DataString(ID, Data);
        }

        public override string ToString()
        {
            return Data ?? "";
        }

    }
}
