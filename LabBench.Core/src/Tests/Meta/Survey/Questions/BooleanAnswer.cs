/*
 * Stores a yes/no survey answer as a bool that is serialized as the data attribute, exposed boxed
 * through Value, exported as a DataBoolean under the answer ID and printed as True or False.
 */
using System;
using System.Xml.Serialization;
using LabBench.Export;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class BooleanAnswer : Answer
    {
        [XmlAttribute("data")]
        public bool Data { get; set; }

        [XmlIgnore]
        public override object Value
        {
            get
            {
                return Data;
            }
        }

        public override DataObject GetData()
        {
            return new DataBoolean(ID, Data);
        }

        public override string ToString()
        {
            return String.Format("{0}", Data);
        }

    }

}
