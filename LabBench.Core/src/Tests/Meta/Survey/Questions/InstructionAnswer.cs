/*
 * Stores the boolean answer of an instruction item. It is exported as a boolean data entry under
 * the answer ID and printed as True or False.
 */
using System;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class InstructionAnswer : Answer
    {
        [System.Xml.Serialization.XmlAttribute("data")]
        public bool Data { get; set; }

        public override object Value { get => Data; }

        public override LabBench.Export.DataObject GetData()
            => new LabBench.Export.DataBoolean(ID, Data);

        public override string ToString() => String.Format("{0}", Data);
    }
}
