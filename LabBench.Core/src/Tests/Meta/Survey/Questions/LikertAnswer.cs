/*
 * Stores a Likert answer as the integer value of the chosen point, serialized as the data
 * attribute, exported as a DataNumber under the answer ID and printed as plain text.
 */
using System;
using System.Xml.Serialization;
using LabBench.Export;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class LikertAnswer : Answer
    {
        [XmlAttribute("data")]
        public int Data { get; set; }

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
