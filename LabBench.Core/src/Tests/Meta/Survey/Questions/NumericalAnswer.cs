/*
 * Stores a numeric answer as a double, serialized as the data attribute, exported as a DataNumber
 * under the answer ID and printed with String.Format, so the text follows the current culture.
 */
using System;
using System.Xml.Serialization;
using LabBench.Export;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class NumericalAnswer : Answer
    {
        [XmlAttribute("data")]
        public double Data { get; set; }

        public override object Value
        {
            get
            {
                return Data;
            }
        }

        public override DataObject GetData()
        {
            return new DataNumber(ID, Data);
        }

        public override string ToString()
        {
            return String.Format("{0}", Data);
        }
    }
}
