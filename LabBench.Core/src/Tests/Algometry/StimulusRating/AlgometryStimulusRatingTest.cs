/*
 * Runs a stimulus rating test on a two-channel pressure algometer: pressure rises in fixed steps
 * on the primary cuff, and optionally the second one, up to a scripted limit while each status
 * update is recorded. DoUpdateParameters evaluates the scripted limit, step and channel and
 * derives the maximal time. DoStart calls it, initialises the result, programs both cuffs and
 * starts stimulation. DoRun then feeds each algometer update to OnStatusUpdated, which records
 * pressure, fills PDT or PTT by measurement mode and ends the test through Pending or Abort. The
 * initializing flag, set in DoStart, makes every update count as a sample until the device first
 * reports no stop condition.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;

namespace LabBench.Core.Tests.Algometry.StimulusRating
{
  public class AlgometryStimulusRatingTest : AlgometryTest
  {
    /// <summary>
    /// Default until DoUpdateParameters replaces it with MaximalPressure / DeltaPressure.
    /// </summary>
    private double maximalTime = 60.0;
    private AlgometryStimulusRatingResult result;
    /// <summary>
    /// True from DoStart until the first status whose stop condition is NONE.
    /// </summary>
    private bool initializing;

    private readonly Core.Scripting.CalculatedParameter<double> PressureLimitScript =
      new Core.Scripting.CalculatedParameter<double>();
    private double _pressureLimit;

    private readonly Core.Scripting.CalculatedParameter<double> DeltaPressureScript =
      new Core.Scripting.CalculatedParameter<double>();
    private double _deltaPressure;

    /// <summary>
    /// -1 until the scripts are executed; the label properties show "?" for negative values.
    /// </summary>
    private int _primaryChannel = -1;
    private int _secondaryChannel = -1;
    private readonly Core.Scripting.CalculatedParameter<int> PrimaryChannelScript =
      new Core.Scripting.CalculatedParameter<int>();

    public AlgometryStimulusRatingTest() : base() { }

    public override RateParameter UpdateRate
    {
      // Fixed rate parameter of 50, independent of any scripted setting.
      get { return new DeterministicRateParameter() { Parameter = 50 }; }
    }

    [XmlAttribute("second-cuff")]
    public bool SecondCuffValue { get; set; }
    [XmlIgnore]
    public bool SecondCuff { get { return SecondCuffValue; } }

    [XmlAttribute("pressure-limit")]
    public string PressureLimitString
    {
      get { return PressureLimitScript.Script; }
      set { PressureLimitScript.Script = value; }
    }
    /// <summary>
    /// Holds the script value only after DoUpdateParameters has run; before that it is 0.
    /// </summary>
    public override double MaximalPressure { get { return _pressureLimit; } }

    [XmlAttribute("delta-pressure")]
    public string DeltaPressureString
    {
      get { return DeltaPressureScript.Script; }
      set { DeltaPressureScript.Script = value; }
    }
    public double DeltaPressure { get { return _deltaPressure; } }

    [XmlAttribute("primary-cuff")]
    public string PrimaryChannelValue
    {
      get { return PrimaryChannelScript.Script; }
      set { PrimaryChannelScript.Script = value; }
    }
    [XmlIgnore]
    public string PrimaryChannelLabel
    {
      get { return (_primaryChannel >= 0) ? string.Format("{0}", _primaryChannel) : "?"; }
    }
    [XmlIgnore]
    public int PrimaryChannel { get { return _primaryChannel; } }

    [XmlAttribute("measurement")]
    public PainThresholdMeasurement Measurement { get; set; }

    public override double MaximalTime { get { return maximalTime; } }

    [XmlIgnore]
    public string SecondaryChannelLabel
    {
      get { return (_secondaryChannel >= 0) ? string.Format("{0}", _secondaryChannel) : "?"; }
    }

    public override TestType TestType
    {
      get { return TestType.ALGOMETRY_STIMULUS_RATING; }
    }

    public override Result CreateResult()
    {
      return AlgometryStimulusRatingResult.Create(this);
    }

    protected override void DoValidation(ValidationResultCollection result, Protocol protocol)
    {
      if (result == null) throw new ArgumentNullException("result");
      if (protocol == null) throw new ArgumentNullException("protocol");
      if (protocol.Tests == null) throw new ArgumentNullException("Tests in protocol is null");
    }

    protected override void DoUpdateParameters()
    {
      _pressureLimit = PressureLimitScript.Execute("_pressureLimit");
      _deltaPressure = DeltaPressureScript.Execute("DeltaPressure");
      _primaryChannel = PrimaryChannelScript.Execute("_primaryChannel");
      // Secondary is 2 only when primary is 1; any other primary value, e.g. 2, gives secondary 1.
      _secondaryChannel = (_primaryChannel == 1) ? 2 : 1;

      // Example: a pressure limit of 100 with a delta of 2 gives a maximal time of 50.
      maximalTime = MaximalPressure / DeltaPressure;
    }

    protected override bool DoStart()
    {
      // Re-evaluated here so the ramp and channel mapping reflect current scripts before the
      // result is created.
      DoUpdateParameters();
      result = Session.Initialize(this) as AlgometryStimulusRatingResult;
      bool start = false;
      try
      {
        // Get the primary and secondary channels:
        IPressureChannel primary = (_primaryChannel == 1) ? Algometer.Channels[0] : Algometer.Channels[1];
        IPressureChannel secondary = (_primaryChannel == 1) ? Algometer.Channels[1] : Algometer.Channels[0];

        // Set the stimulus of the primary cuff:
        primary.SetStimulus(1,
          new List<Instruction> {
            Instruction.Increment(DeltaPressure, MaximalPressure / DeltaPressure) });

        // Set the stimulus of the second cuff, if any:
        if (SecondCuff)
        {
          secondary.SetStimulus(1,
          new List<Instruction> {
            Instruction.Increment(DeltaPressure, MaximalPressure / DeltaPressure) });
        }
        else
        {
          // The unused cuff still gets a stimulus slot, but with an empty instruction list.
          secondary.SetStimulus(1, new List<Instruction>());
        }

        Algometer.Ping = true;

        // Start stimulation:
        if (Measurement == PainThresholdMeasurement.BOTH)
          Algometer.StartStimulation(AlgometerStopCriterion.STIMULUS_STOP, false);
        else
          Algometer.StartStimulation(AlgometerStopCriterion.STOP_BUTTON, false);

        // Indicate that we're initializing:
        initializing = true;

        // Indicate success:
        start = true;
      }
      catch (Exception ex)
      {
        // Failures are only logged and reported as a false start.
        Log.Error(ex.Message);
      }

      return start;
    }

    /// <summary>
    /// With a second cuff the two channel readings are averaged, e.g. [20, 30] gives 25; otherwise
    /// the primary channel's reading is used.
    /// </summary>
    private double GetForce(IList<double> f) { return SecondCuff ? ((f[0] + f[1]) / 2.0) : (_primaryChannel == 1) ? f[0] : f[1]; }

    protected void OnStatusUpdated(IAlgometerStatus status)
    {
      if (State == TestState.RUNNING)
      {
        // Initial status where we're still initializing.
        if (status.StopCondition == AlgometerStopCondition.NONE || initializing)
        {
          // Store the status:
          double f = GetForce(status.ActualPressure);
          result.Add(f);

          if (Measurement == PainThresholdMeasurement.BOTH)
          {
            // The NaN check keeps only the first stop press as PDT.
            if (status.StopPressed && Double.IsNaN(result.PDT))
            {
              result.PDT = f;
            }
          }

          // We're "live" when initialization is done.
          if (status.StopCondition == AlgometerStopCondition.NONE)
          {
            initializing = false;
          }
        }
        // The actual stop condition.
        else if (status.StopCondition == AlgometerStopCondition.OUT_OF_RANGE && !initializing)
        {
          // Store the status:
          result.Add(GetForce(status.FinalPressure));
          result.Responder = false;
          Pending();
        }
        else if (status.StopCondition == AlgometerStopCondition.SUBJECT_RESPONSE && !initializing)
        {
          // Store the status:
          double f = GetForce(status.FinalPressure);
          // The final pressure at the subject's response is both the last sample and the threshold
          // value.
          result.Add(f);
          result.Responder = true;

          switch (Measurement)
          {
            // BOTH and PTT store the response as tolerance; PDT mode stores it as detection.
            case PainThresholdMeasurement.BOTH:
            case PainThresholdMeasurement.PTT:
              result.PTT = f;
              break;
            case PainThresholdMeasurement.PDT:
              result.PDT = f;
              break;
          }

          Pending();
        }
        // Something is wrong, physical stop (maximal time is reached).
        else
        {
          // Any other stop condition after initialisation stops the update stream and aborts the
          // test.
          Algometer.StopUpdates();
          Abort();
        }
      }
    }

    protected override void DoRun()
    {
      // Blocks while updates arrive; each status is handled in order.
      foreach (var status in Algometer.GetUpdates())
      {
        OnStatusUpdated(status);
      }
    }

    protected override bool DoAbort()
    {
      // Errors from stopping are swallowed so the abort always reports success.
      try { Algometer.StopStimulation(); }
      catch { }

      return true;
    }

    protected override bool DoAccept()
    {
      // The result is marked completed only on acceptance, not when stimulation ends.
      result.CompletedValue = true;
      return true;
    }

    protected override void LogResults()
    {
      StringBuilder b = new StringBuilder();

      b.AppendLine("RESULTS OF TEST [ " + Name + " ]");
      // A threshold never found is printed as NaN.
      b.AppendLine(string.Format("  PDT: {0:0.00}kPa", result.PDT));
      b.AppendLine(string.Format("  PTT: {0:0.00}kPa", result.PTT));

      Log.Status(b.ToString());
    }
  }
}
