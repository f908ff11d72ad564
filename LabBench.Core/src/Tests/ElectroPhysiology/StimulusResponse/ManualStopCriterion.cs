/*
 * Defines a stop criterion that ends a stimulus-response run when the operator presses a button.
 * The button is looked up by a descriptor built from the test ID and used for validation,
 * instrument collection and the device table. Evaluate ignores the stimulus and response values
 * and depends only on the latched button state.
 */
using System;
using System.Collections.Generic;
using LabBench.Interface;
using LabBench.Core.Setup;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.ElectroPhysiology.StimulusResponse
{
    public class ManualStopCriterion : StopCriterion
    {
        #region Private Fields

        private IButton button;
        #endregion

        #region Private Methods

        /// <summary>
        /// Every method here builds the same descriptor from the id, so validation and lookup refer
        /// to one instrument.
        /// </summary>
        private static InstrumentDescriptor GetButtonDescriptor(string id) =>
            new InstrumentDescriptor(TestType.ELECTROPHYSIOLOGY_STIMULUS_RESPONSE, id, "Button");
        #endregion

        #region StopCriterion overrides

        public override List<InstrumentDescriptor> GetResponseDevices(string id) => new List<InstrumentDescriptor>() { GetButtonDescriptor(id) };

        /// <summary>
        /// Has no configuration of its own to check.
        /// </summary>
        public override void Validate(ValidationResultCollection result)
        {
        }

        public override void ValidateResponseDevices(string id, ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null) throw new ArgumentNullException("result");
            if (setup == null) throw new ArgumentNullException("setup");
            setup.ValidateInstrument<IButton>(GetButtonDescriptor(id), result);
        }

        public override void InitializeResponseDevices(string id, ExperimentalSetup setup) => button = setup.GetInstrument<IButton>(GetButtonDescriptor(id));

        public override void CollectInstruments(Result result) { if (button != null) result.AddInstrument("Button", button.Identity); }

        public override void AddResponseDevices() => TestContext.Devices.Add("Button", button);

        /// <summary>
        /// Clears any press latched before the run starts; skipped when no button has been fetched
        /// yet.
        /// </summary>
        public override void Initialize() { if(button != null) { button.Reset(); } }

        /// <summary>
        /// Reads button without a null check, so InitializeResponseDevices must have run first; the
        /// latch is reset on a hit so each press stops at most once.
        /// </summary>
        public override bool Evaluate(List<double> stimuli, List<double> responses)
        {
            if(button.LatchedActive != ButtonID.BUTTON_NONE)
            {
                button.Reset();
                return true;
            }
            return false;
        }
        #endregion

    }
}
