/*
 * Runs a two-cuff conditioned pain rating with a pressure algometer. One cuff holds a conditioning
 * pressure while the primary cuff ramps up, and the test records the ramp pressure at the
 * subject's stop responses. The pressure values are script-based CalculatedParameters, evaluated
 * once in DoStart. DoStart then builds matching instruction lists for both cuffs and starts
 * stimulation. DoRun feeds each algometer status into OnStatusUpdated, which stores both cuffs'
 * pressures, fills PDT or PTT, and either marks the test pending or aborts it.
 */
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Text;

namespace LabBench.Core.Tests.Algometry.ConditionedPainRating
{
    public class AlgometryConditionedPainRatingTest : AlgometryTest
    {
        private readonly CalculatedParameter<double> ConditioningPressureScript = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> DeltaCondPressureScript = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> PressureLimitScript = new CalculatedParameter<double>();
        private readonly CalculatedParameter<double> DeltaPressureScript = new CalculatedParameter<double>();
        private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();
        private AlgometryConditionedPainRatingResult result;
        /// <summary>
        /// Set after stimulation starts and cleared at the first NO_STOP status, so any stop
        /// condition reported before the device is running is recorded as a plain sample and not
        /// treated as the end of the test.
        /// </summary>
        private bool initializing;

        public override RateParameter UpdateRate => new DeterministicRateParameter { Parameter = 50 };

        private double _conditioningPressure;
        /// <summary>
        /// Holds zero until DoStart evaluates the conditional-pressure script.
        /// </summary>
        public double ConditioningPressure
        {
            get => _conditioningPressure;
        }

        /// <summary>
        /// At what intensity should the conditional stimuli start (must be bigger than 0)
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("conditional-pressure")]
        public string ConditionalPressureString
        {
            get => ConditioningPressureScript.Script;
            set => ConditioningPressureScript.Script = value;
        }

        /// <summary>
        /// At what step-size should the stimulus intensity be increased
        /// </summary>
        private double DeltaCondPressure;
        [System.Xml.Serialization.XmlAttribute("delta-conditional-pressure")]
        public string DeltaCondPressureString
        {
            get => DeltaCondPressureScript.Script;
            set => DeltaCondPressureScript.Script = value;
        }

        /// <summary>
        /// At what max-pressure should the test stop increasing
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("pressure-limit")]
        public string PressureLimitString
        {
            get => PressureLimitScript.Script;
            set => PressureLimitScript.Script = value;
        }

        private double _pressureLimit;
        /// <summary>
        /// Comes from the pressure-limit script evaluated in DoStart and stays zero before that.
        /// </summary>
        public override double MaximalPressure => _pressureLimit;

        /// <summary>
        /// At what step-size should the stimulus intensity be increased
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("delta-pressure")]
        public string DeltaPressureString
        {
            get => DeltaPressureScript.Script;
            set => DeltaPressureScript.Script = value;
        }

        private double _deltaPressure;
        public double DeltaPressure => _deltaPressure;

        /// <summary>
        /// WHICH COFF IS STIMULATED AND FOR WHOM IS THE THRESHOLD MEASURED
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("primary-cuff")]
        public string PrimaryChannelScript
        {
            get => _primaryChannel.Script;
            set => _primaryChannel.Script = value;
        }

        /// <summary>
        /// The script is executed on every read, including in GetForce and GetCondForce for each
        /// status. A value of 1 makes channel 0 the ramp cuff, and any other value makes it channel
        /// 1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int PrimaryChannel
        {
            get => _primaryChannel.Execute("primary-cuff");
        }

        /// <summary>
        /// Threshold Mesauremnt PDT or PTT or BOTH
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("measurement")]
        public PainThresholdMeasurement Measurement { get; set; }

        private double maximalTime = 60;
        public override double MaximalTime => maximalTime;

        public override TestType TestType => TestType.ALGOMETRY_CONDITIONED_PAIN_RATING;

        public override Result CreateResult() => AlgometryConditionedPainRatingResult.Create(this);

        protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
        {
            if (result == null)
                throw new ArgumentNullException("result");
            if (protocol == null)
                throw new ArgumentNullException("protocol");
            if (protocol.Tests == null)
                throw new ArgumentNullException("Tests in protocol is null");
        }

        /// <summary>
        /// The conditioning cuff climbs in DeltaCondPressure steps up to the conditioning pressure
        /// and then holds it. The hold lasts for the same count, MaximalPressure / DeltaPressure,
        /// that the ramp uses for its rise. For example, conditioning 20 with step 2 gives a count
        /// of 10, and limit 100 with step 1 gives 100.
        /// </summary>
        private List<Instruction> CreateConditioning()
        {
            return new List<Instruction>
            {
                Instruction.Increment(DeltaCondPressure, _conditioningPressure/DeltaCondPressure),
                Instruction.Step(_conditioningPressure, MaximalPressure / DeltaPressure)
            };
        }

        /// <summary>
        /// Mirrors CreateConditioning: the ramp cuff stays at 0 for the conditioning climb count
        /// and then rises by DeltaPressure for the ramp count, so it starts rising only once the
        /// conditioning pressure is reached.
        /// </summary>
        private List<Instruction> CreateRamp()
        {
            return new List<Instruction>
            {
                Instruction.Step<double>(0, _conditioningPressure/DeltaCondPressure),
                Instruction.Increment(DeltaPressure, MaximalPressure/DeltaPressure),
             };
        }

        protected override bool DoStart()
        {
            // These scripts must run first because maximalTime, CreateRamp and CreateConditioning
            // all read the resulting fields.
            _pressureLimit = PressureLimitScript.Execute("_pressureLimit");
            _deltaPressure = DeltaPressureScript.Execute("DeltaPressure");
            DeltaCondPressure = DeltaCondPressureScript.Execute("DeltaCondPressure");
            _conditioningPressure = ConditioningPressureScript.Execute("_conditioningPressure");

            // Replaces the default of 60 with the ramp count, e.g. a limit of 100 with a step of 1
            // gives 100.
            maximalTime = MaximalPressure / DeltaPressure;
            // The result is taken with an "as" cast, so it is null if Session returns another
            // result type.
            result = Session.Initialize(this) as AlgometryConditionedPainRatingResult;

            var okay = false;
            try
            {
                var cuff = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
                var condCuff = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];

                cuff.SetStimulus(1, CreateRamp());
                condCuff.SetStimulus(1, CreateConditioning());

                Algometer.Ping = true;

                // With BOTH, the EXTENDED criterion is used so that a first stop press can be
                // captured as PDT while the ramp continues on to the PTT stop.
                if (Measurement == PainThresholdMeasurement.BOTH)
                    Algometer.StartStimulation(AlgometerStopCriterion.EXTENDED, false);
                else
                    Algometer.StartStimulation(AlgometerStopCriterion.PRIMARY_CHANNEL, false);


                initializing = true;

                okay = true;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }

            return okay;
        }

        /// <summary>
        /// Select the ramp force
        /// </summary>
        private double GetForce(IList<double> f) => PrimaryChannel == 1 ? f[0] : f[1];
        /// <summary>
        /// Select the conditioning forces
        /// </summary>
        private double GetCondForce(IList<double> f) => PrimaryChannel == 1 ? f[1] : f[0];

        protected void OnStatusUpdated(IAlgometerStatus status)
        {
            if (State != TestState.RUNNING)
            {
                return;
            }
            // Every status while running or still initializing adds one sample of ramp and
            // conditioning pressure.
            if (status.StopCondition == AlgometerStopCondition.NO_STOP || initializing)
            {
                var forceR = GetForce(status.ActualPressure);
                result.Add(forceR, GetCondForce(status.ActualPressure));
                if (Measurement == PainThresholdMeasurement.BOTH)
                {
                    // The NaN check keeps only the first press as PDT, so later presses in the
                    // same run do not overwrite it.
                    if (status.StopPressed && double.IsNaN(result.PDT))
                    {  //PDT is the value for the first window, the first pressing is PDT
                        result.PDT = forceR;
                    }
                }

                if (status.StopCondition == AlgometerStopCondition.NO_STOP)
                {
                    initializing = false;
                }
            }
            else
            {
                // Reaching the limit without a stop press means the subject did not respond, so
                // only the final sample is stored.
                if (status.StopCondition == AlgometerStopCondition.MAX_PRESSURE_REACHED && !initializing)
                {
                    var force = GetForce(status.FinalPressure);
                    result.Add(force, GetCondForce(status.FinalPressure));
                    result.Responder = false;
                    Pending();
                }
                else if (status.StopCondition == AlgometerStopCondition.PRIMARY_CHANNEL && !initializing)
                {
                    var force = GetForce(status.FinalPressure);
                    result.Add(force, GetCondForce(status.FinalPressure));
                    result.Responder = true;
                    // With BOTH, PDT was already taken from the first press, so this stop is the
                    // PTT. With PDT alone, this single stop is the PDT.
                    switch (Measurement)
                    {
                        case PainThresholdMeasurement.BOTH:
                        case PainThresholdMeasurement.PTT:
                        {
                            result.PTT = force; //fill the PTT, the second window contol, is the PTT
                            break;
                        }
                        case PainThresholdMeasurement.PDT:
                        {
                            result.PDT = force;
                            break;
                        }
                    }

                    Pending();
                }
                else
                {
                    // Any other stop condition after initialising, or a stop that is neither max
                    // pressure nor primary channel, ends updates and aborts the test.
                    Algometer.StopUpdates();
                    Abort();
                }

            }
        }

        /// <summary>
        /// Blocks while the algometer's update sequence yields statuses and handles each one in
        /// order on this thread.
        /// </summary>
        protected override void DoRun()
        {
            foreach (var status in Algometer.GetUpdates())
            {
                OnStatusUpdated(status);
            }
        }

        /// <summary>
        /// Stop errors are logged and not passed on, so abort always reports success.
        /// </summary>
        protected override bool DoAbort()
        {
            try
            {
                Algometer.StopStimulation();
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            return true;
        }

        protected override bool DoAccept()
        {
            result.CompletedValue = true;
            return true;
        }

        /// <summary>
        /// Values are printed with two decimals, and a threshold that was never set prints as NaN.
        /// </summary>
        protected override void LogResults()
        {
            var sb = new StringBuilder();
            sb.AppendLine("RESULTS OF TEST [ " + Name + " ]");
            sb.AppendLine(string.Format("  PDT: {0:0.00}kPa", result.PDT));
            sb.AppendLine(string.Format("  PTT: {0:0.00}kPa", result.PTT));
            Log.Status(sb.ToString());
        }
    }
}
