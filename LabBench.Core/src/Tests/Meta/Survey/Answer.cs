/*
 * One stored survey answer, identified by an XML id, that exposes a raw value and its export form.
 */
using LabBench.Export;
using System;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Meta.Survey
{
    public abstract class Answer : Interface.IIdentifiable
    {
        [XmlAttribute("id")]
        public String ID { get; set; }

        public abstract object Value { get; }
        public abstract LabBench.Export.DataObject GetData();
    }
}
