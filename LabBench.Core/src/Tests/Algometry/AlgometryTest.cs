/*
 * Base for pressure algometry tests that need one algometer. It declares the instrument under a
 * descriptor built from test type, test ID and the role name Algometer, checks it during setup
 * validation, and binds it during experimental setup initialization. Subclasses supply the maximal
 * pressure and time and reach the device through Algometer, which must not be read before that
 * binding.
 */
using System;
using System.Collections.Generic;
using LabBench.Core.Setup;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.Algometry
{

    public abstract class AlgometryTest : Test
    {
        private IPressureAlgometer _algometer;

        public abstract double MaximalPressure { get; }

        public abstract double MaximalTime { get; }

        /// <summary>
        /// Throws instead of returning null, so CollectInstruments and subclasses must run after
        /// DoInitializationExperimentalSetup.
        /// </summary>
        protected IPressureAlgometer Algometer
        {
            get
            {
                if (_algometer == null)
                    throw new InvalidOperationException("Algometer has not been initialized");
                return _algometer;
            }
        }

        public override void CollectInstruments(Result result)
        {
            if (Algometer != null)
                result.AddInstrument("Algometer", Algometer.Identity);
        }

        public override bool PausePossible
        {
            get { return false; }
        }

        /// <summary>
        /// Required devices, validation and lookup all use this descriptor, so they refer to the
        /// same configured instrument.
        /// </summary>
        private InstrumentDescriptor GetInstrumentDescriptor()
        {
            return new InstrumentDescriptor(this.TestType, ID, "Algometer");
        }

        public override List<InstrumentDescriptor> GetRequiredDevices()
        {
            return new List<InstrumentDescriptor> { GetInstrumentDescriptor() };
        }

        protected override void DoInitializationExperimentalSetup(ExperimentalSetup setup, Session session)
        {
           if (session == null)
               throw new ArgumentNullException("session");

           if (setup == null)
               throw new ArgumentNullException("setup");

            _algometer = setup.GetInstrument<IPressureAlgometer>(GetInstrumentDescriptor());
        }

        public override void ValidateExperimentalSetup(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (setup == null)
                throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IPressureAlgometer>(GetInstrumentDescriptor(), result);
        }

        protected override bool DoActivate()
        {
            return true;
        }

        protected override bool DoPause()
        {
            return true;
        }
    }
}
