/*
 * A named protocol value whose XML value attribute is a script. GetValue executes it under its
 * name, and TestContext.Initialize stores each result in the Defines dictionary by ID.
 */
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System.Xml.Serialization;

namespace LabBench.Core {
    public class Definition : IIdentifiable {
        [XmlAttribute("name")]
        public string ID { get; set; }

        [XmlAttribute("value")]
        public string Script { get => _value.Script; set => _value.Script = value; }

        public object GetValue() => _value.Execute(ID);

        internal void Validate(ValidationResultCollection result) {
            result.Enter("Define");
            if (string.IsNullOrEmpty(ID)) {
                result.Error(ErrorGroup.ProtocolSetupError, ProtocolError.DefineIsNotNamed, "A define in the protocol has no name");
            }
            // Both checks run, so a define with neither a name nor a value yields two errors.
            if (string.IsNullOrEmpty(_value.Script)) {
                result.Error(ErrorGroup.ProtocolSetupError, ProtocolError.DefineIsNotNamed, "A define does not have a value");
            }
            result.Leave();
        }

        private readonly CalculatedParameter<object> _value = new CalculatedParameter<object>();
    }
}
