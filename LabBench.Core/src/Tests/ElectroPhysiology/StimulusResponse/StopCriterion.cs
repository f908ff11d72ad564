/*
 * Declares the contract for stimulus-response stop criteria: each one names, validates and fetches
 * its own response instruments by test ID, and then decides from the stimulus and response lists
 * whether the run should stop.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using LabBench.Interface;
using LabBench.Core.Setup;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.ElectroPhysiology.StimulusResponse
{
    public abstract class StopCriterion
    {
        #region Abstract Methods

        public abstract List<InstrumentDescriptor> GetResponseDevices(string id);

        public abstract void Validate(ValidationResultCollection result);

        public abstract void ValidateResponseDevices(string id, ValidationResultCollection result,
            ExperimentalSetup setup);

        public abstract void InitializeResponseDevices(string id, ExperimentalSetup setup);

        public abstract void CollectInstruments(Result result);

        public abstract void AddResponseDevices();

        public abstract void Initialize();
        /// <summary>
        /// Returns true when the run should stop.
        /// </summary>
        public abstract bool Evaluate(List<double> stimuli, List<double> responses);
        #endregion
    }
}
