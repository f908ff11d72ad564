/*
 * Base for post-run experiment actions. Validate reports a missing name and calls the subclass's
 * DoValidate only when a name is present, and Execute performs the action.
 */
using LabBench.Interface.Validation;
using System.Xml.Serialization;

namespace LabBench.Core { 
    public abstract class ExperimentAction {
        [XmlAttribute("name")]
        public string Name { get; set; }

        public void Validate(ValidationResultCollection result) {
            if (string.IsNullOrEmpty(Name)) {
                result.Error(ErrorGroup.ExperimentError, ExperimentError.NoNameForExperimentalAction, "Experiment action does not have a name");

            } else
                DoValidate(result);
        }
        protected abstract void DoValidate(ValidationResultCollection result);
        public abstract void Execute();
    }

}
