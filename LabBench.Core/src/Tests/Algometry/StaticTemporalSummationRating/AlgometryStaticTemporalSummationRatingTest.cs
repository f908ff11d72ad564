/*
 * Applies one constant pressure for a scripted duration on the primary cuff, and on the second
 * cuff as well if SecondCuff is set. It records the pressure over time and when the subject
 * signals pain. DoStart evaluates StimulationPressure, loads the programs and starts the device
 * with a stop criterion chosen by Measurement. OnStatusUpdated, which DoRun feeds with each
 * update, records samples, turns update counts into seconds for PDT and PTT, and decides whether
 * the test finishes or aborts. Reaching IDENTICAL_PRESSURE marks a non-responder, and a
 * pain-detection stop marks a responder.
 */
using LabBench.Core.Data;
using LabBench.Export;
using LabBench.Interface.Validation;
using System;
using LabBench.Core.Scripting;
using System.Collections.Generic;
using System.Xml.Serialization;
using LabBench.Interface.Algometry;
using LabBench.Interface;

namespace LabBench.Core.Tests.Algometry.StaticTemporalSummationRating
{
  public class AlgometryStaticTemporalSummationRatingTest : AlgometryTest
  {
    [XmlIgnore]
    public override RateParameter UpdateRate
    {
      // A fresh parameter is built on every read; an update every 50 ms, 20 a second, matches the /20.0
      // seconds-per-update conversion used below.
      get => new DeterministicRateParameter()
      {
        Parameter = 50
      };
    }

    /// <summary>
    /// Stays 0 until DoStart evaluates the script. CreateProgram reads it, so DoStart must set it
    /// first.
    /// </summary>
    [XmlIgnore]
    public double StimulationPressure { get; private set; }

    [XmlAttribute("pressure-stimulate")]
    public string StimulationPressureValue { get => StimulationPressureScript.Script; set => StimulationPressureScript.Script = value; }

    [XmlAttribute("stimulus-duration")]
    public string StimulusDurationScript { get => _stimulusDurationScript.Script; set => _stimulusDurationScript.Script = value; }

    /// <summary>
    /// Runs the script on every read. MaximalTime and CreateProgram both use it.
    /// </summary>
    [XmlIgnore]
    public double StimulusDuration { get => _stimulusDurationScript.Execute("stimulus-duration"); }

    [XmlAttribute(AttributeName = "second-cuff")]
    public bool SecondCuff { get; set; }

    [XmlAttribute("primary-cuff")]
    public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }

    [XmlIgnore]
    public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

    /// <summary>
    /// Picks which threshold gets timed and which stop criterion DoStart passes to the device.
    /// </summary>
    [XmlAttribute("measurement")]
    public PainThresholdMeasurement Measurement { get; set; }

    public override double MaximalTime { get => StimulusDuration; }

    /// <summary>
    /// A fixed limit that does not depend on StimulationPressure.
    /// </summary>
    public override double MaximalPressure => 100.0;

    public override TestType TestType => TestType.ALGOMETRY_STATIC_TEMPORAL_SUMMATION_RATING;

    public override Result CreateResult() => AlgometryStaticTemporalSummationRatingResult.Create(this);
    private AlgometryStaticTemporalSummationRatingResult result;
    private readonly CalculatedParameter<double> StimulationPressureScript = new CalculatedParameter<double>();
    private readonly CalculatedParameter<double> _stimulusDurationScript = new CalculatedParameter<double>();
    private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

    protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
    {
      if (result == null)
        throw new ArgumentNullException(nameof (result));
      if (protocol == null)
        throw new ArgumentNullException(nameof (protocol));
      if (protocol.Tests == null)
        throw new ArgumentNullException("Tests in protocol is null");
    }

    /// <summary>
    /// A single step that holds StimulationPressure for StimulusDuration. The secondary cuff gets
    /// this same program when SecondCuff is set.
    /// </summary>
    public List<Instruction> CreateProgram()
    {
      return new List<Instruction>()
      {
        Instruction.Step(StimulationPressure, StimulusDuration)
      };
    }

    private bool initializing;

    protected override bool DoStart()
    {
      StimulationPressure = StimulationPressureScript.Execute("StimulationPressure");
      result = Session.Initialize(this) as AlgometryStaticTemporalSummationRatingResult;
      bool started = false;
      try
      {
        // A PrimaryChannel of 1 means Channels[0]. Any other value means Channels[1].
        IPressureChannel primary = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
        IPressureChannel secondary = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];
        primary.SetStimulus(1, CreateProgram());
        if (SecondCuff)
        {
          secondary.SetStimulus(1, CreateProgram());
        }
        else
        {
          // Without a second cuff, the secondary channel gets an empty program rather than keeping
          // whatever program it had before.
          secondary.SetStimulus(1, new List<Instruction>());
        }

        Algometer.Ping = true;
        // BOTH starts the device with the pain tolerance criterion, so that a first press can be
        // timed as PDT while stimulation goes on. The other choices stop at the detection
        // threshold.
        if (Measurement == PainThresholdMeasurement.BOTH)
          Algometer.StartStimulation(AlgometerStopCriterion.PAIN_TOLERANCE_THRESHOLD, false);
        else
          Algometer.StartStimulation(AlgometerStopCriterion.PAIN_DETECTION_THRESHOLD, false);
        initializing = true;
        started = true;
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
      return started;
    }
    /// <summary>
    /// With two cuffs, gives the mean of both channels, so 30 and 34 give 32. With one cuff, gives
    /// only the primary channel's value.
    /// </summary>
    private double GetForce(IList<double> f)
    {
      return SecondCuff ? (f[0] + f[1]) / 2.0 : (PrimaryChannel == 1 ? f[0] : f[1]);
    }
    protected void OnStatusUpdated(IAlgometerStatus status)
    {
      if (State == TestState.RUNNING)
      {
        if (status.StopCondition == AlgometerStopCondition.NONE || initializing)
        {
          if (Measurement == PainThresholdMeasurement.BOTH) {
            // Only the first press is kept as PDT, because NaN is replaced once; the update
            // counter at 20 Hz gives seconds, for example 150 updates gives 7.5 s.
            if (status.StopPressed && double.IsNaN(result.PDT)) {
              result.PDT = status.UpdateCounter / 20.0;
            }
          }
          // Samples are only added for updates with no stop condition, so updates during
          // initializing that have a stop set are not recorded.
          if (status.StopCondition == AlgometerStopCondition.NONE)
          {
            result.Add(GetForce(status.ActualPressure));
            initializing = false;
          }
        }
        else if (status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE && !initializing)
        {
          // The full stimulus ran without a pain stop, so the final pressure is recorded and the
          // subject is marked a non-responder.
          result.Add(GetForce(status.FinalPressure));
          result.Responder = false;
          Pending();
          
        }
        else if (status.StopCondition == AlgometerStopCondition.PAIN_DETECTION_THRESHOLD && !initializing)
        {
          result.Add(GetForce(status.FinalPressure));
          // The stop time in seconds is the update count divided by 20. It goes to PDT for PDT
          // mode, and to PTT for PTT and for BOTH, where PDT already came from the earlier press.
          switch (Measurement)
          {
            case PainThresholdMeasurement.PDT:
              result.PDT = status.UpdateCounter / 20.0;
              break;
            case PainThresholdMeasurement.PTT:
              result.PTT = status.UpdateCounter / 20.0;
              break;
            case PainThresholdMeasurement.BOTH:
              result.PTT = status.UpdateCounter / 20.0;
              break;
          }
          result.Responder = true;
          Pending();
          
        }
        else
        {
          // Any other stop condition, or a stop that arrives while still initializing, ends
          // updates and aborts the test.
          Algometer.StopUpdates();
          Abort();
        }
      }
    }

    protected override void DoRun()
    {
      foreach (IAlgometerStatus update in Algometer.GetUpdates())
      {
        OnStatusUpdated(update);
      }
    }

    /// <summary>
    /// Errors from stopping stimulation are ignored, and the abort always reports success.
    /// </summary>
    protected override bool DoAbort()
    {
      try
      {
        Algometer.StopStimulation();
      }
      catch
      {
      }
      return true;
    }

    protected override bool DoAccept()
    {
      result.CompletedValue = true;
      return true;
    }

    /// <summary>
    /// Here PDT and PTT are times in seconds, not pressures.
    /// </summary>
    protected override void LogResults()
    {
      var log = new System.Text.StringBuilder();
      log.AppendLine("RESULTS OF TEST [ " + Name + " ]");
      log.AppendLine( String.Format("  PDT: {0:0.00}s", result.PDT));
      log.AppendLine( String.Format("  PTT: {0:0.00}s", result.PTT));
      
      LabBench.Interface.Log.Status(log.ToString());
    }
  }
}
