/*
 * Runs a two-cuff algometry test in which one cuff ramps pressure while the other holds a
 * conditioning pressure, and it records both cuff pressures and the VAS score as the run goes.
 * DoStart evaluates the script parameters and loads one program per cuff, and that order matters
 * because the program builders read those values. It then starts the device. DoRun passes each
 * device update to OnStatusUpdated. There, the initializing flag and the stop condition decide
 * whether to record a sample, finish the test through Pending, or abort.
 */
using LabBench.Core.Data;
using LabBench.Core.Scripting;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.ConditionedPain
{
  public class AlgometryConditionedPainTest : AlgometryTest
  {
    public override RateParameter UpdateRate
    {
      get => new DeterministicRateParameter()
      {
        Parameter = 50
      };
    }

    /// <summary>
    /// Holds 60 until DoStart replaces it with MaximalPressure / DeltaPressure, for example 100 / 2
    /// = 50.
    /// </summary>
    private double maximalTime = 60;

    [XmlAttribute("conditional-pressure")]
    public string ConditionalPressureString { get => ConditionalPressureScript.Script; set => ConditionalPressureScript.Script = value; }
    private readonly CalculatedParameter<double> ConditionalPressureScript = new CalculatedParameter<double>();
    /// <summary>
    /// Cached by DoStart so that both program builders use one evaluated value rather than running
    /// the script again.
    /// </summary>
    private double ConditionalPressure;

    [XmlAttribute("delta-conditional-pressure")] 
    public string DeltaCondPressureString { get => DeltaCondPressureScript.Script; set => DeltaCondPressureScript.Script = value; }
    private readonly CalculatedParameter<double> DeltaCondPressureScript = new CalculatedParameter<double>();
    private double DeltaCondPressure;
    
    [XmlAttribute("pressure-limit")]
    public string PressureLimitString { get => _pressureLimitScript.Script; set => _pressureLimitScript.Script = value; }
    private readonly CalculatedParameter<double> _pressureLimitScript = new CalculatedParameter<double>();

    /// <summary>
    /// Runs the pressure-limit script on every read, so each read can give a fresh value.
    /// </summary>
    public override double MaximalPressure { get => _pressureLimitScript.Execute("pressure-limit"); }

    [XmlAttribute("delta-pressure")]
    public string DeltaPressureString { get => _deltaPressureScript.Script; set => _deltaPressureScript.Script = value; }
    private readonly CalculatedParameter<double> _deltaPressureScript = new CalculatedParameter<double>();

    public double DeltaPressure { get => _deltaPressureScript.Execute("delta-pressure"); }

    [XmlAttribute("vas-pdt")]
    public string VasPDTString { get => _vasPDTScript.Script; set => _vasPDTScript.Script = value; }
    private readonly CalculatedParameter<double> _vasPDTScript = new CalculatedParameter<double>();

    [XmlIgnore]
    public double VasPDT { get => _vasPDTScript.Execute("vas-pdt"); }

    [XmlAttribute("stop-mode")]
    public AlgometerStopCriterion StopMode { get; set; }

    [XmlAttribute("primary-cuff")]
    public string PrimaryChannelScript { get => _primaryChannel.Script; set => _primaryChannel.Script = value; }
    private readonly CalculatedParameter<int> _primaryChannel = new CalculatedParameter<int>();

    [XmlIgnore]
    public int PrimaryChannel { get => _primaryChannel.Execute("primary-cuff"); }

    public override double MaximalTime => this.maximalTime;

    public override TestType TestType => TestType.ALGOMETRY_CONDITIONED_PAIN_MODULATION;

    public override Result CreateResult() => AlgometryConditionedPainResult.Create(this);

    /// <summary>
    /// Created by Session.Initialize in DoStart. OnStatusUpdated, DoAccept and LogResults then
    /// write to it or read it.
    /// </summary>
    private AlgometryConditionedPainResult result;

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
    /// Builds the secondary cuff's program. It rises in DeltaCondPressure steps with the ratio
    /// ConditionalPressure / DeltaCondPressure, then holds ConditionalPressure with the ratio
    /// MaximalPressure / DeltaPressure. These ratios are the same ones CreateRamp uses, so the two
    /// programs line up phase by phase.
    /// </summary>
    private List<Instruction> CreateConditioning()
    {
      return new List<Instruction>()
      {
        Instruction.Increment(DeltaCondPressure, ConditionalPressure / DeltaCondPressure),
        Instruction.Step(ConditionalPressure, MaximalPressure / DeltaPressure)
      };
    }

    /// <summary>
    /// Builds the primary cuff's program. It stays at 0 for the conditioning rise ratio, then
    /// increments by DeltaPressure. For example, with conditional pressure 20 and delta 2, both
    /// programs' first phase gets 10.
    /// </summary>
    private List<Instruction> CreateRamp()
    {
      return new List<Instruction>()
      {
        Instruction.Step(0, ConditionalPressure / DeltaCondPressure),
        Instruction.Increment(DeltaPressure, MaximalPressure / DeltaPressure)
      };
    }

    /// <summary>
    /// Set once the stimulation has started. It stays set until the first update with no stop
    /// condition, so that stop conditions reported while the device is still starting up do not end
    /// the test.
    /// </summary>
    private bool initializing;

    protected override bool DoStart()
    {
      // These values must be evaluated before CreateConditioning and CreateRamp run, because both
      // builders read them.
      DeltaCondPressure = DeltaCondPressureScript.Execute("DeltaCondPressure");
      ConditionalPressure = ConditionalPressureScript.Execute("ConditionalPressure");
      maximalTime = MaximalPressure / DeltaPressure;

      result = Session.Initialize(this) as AlgometryConditionedPainResult;
      bool started = false;
      try
      {
        // A PrimaryChannel of 1 selects Channels[0] as the ramp cuff. Any other value selects
        // Channels[1], and the other channel becomes the conditioning cuff.
        IPressureChannel primary = PrimaryChannel == 1 ? Algometer.Channels[0] : Algometer.Channels[1];
        IPressureChannel secondary = PrimaryChannel == 1 ? Algometer.Channels[1] : Algometer.Channels[0];
        primary.SetStimulus(1, CreateRamp());
        secondary.SetStimulus(1, CreateConditioning());

        // Both programs are loaded before stimulation starts. Any exception is logged and gives
        // false, so the test does not start.
        Algometer.Ping = true;
        Algometer.StartStimulation(StopMode, false);
        initializing = true;
        started = true;
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
      return started;
    }

    protected void OnStatusUpdated(IAlgometerStatus status)
    {
      if (State == TestState.RUNNING)
      {
        // While initializing, every update is recorded whatever its stop condition. The first
        // update with no stop condition clears the flag.
        if (status.StopCondition == AlgometerStopCondition.NONE || initializing)
        {
          // The pressures are reordered so that P1 is always the ramp cuff and P2 the conditioning
          // cuff, whichever physical channel each one uses.
          double P1 = PrimaryChannel == 1 ? status.ActualPressure[0] : status.ActualPressure[1];
          double P2 = PrimaryChannel == 1 ? status.ActualPressure[1] : status.ActualPressure[0];
          result.Add(P1, P2, status.VasScore);
          if (status.StopCondition == AlgometerStopCondition.NONE)
          { 
            initializing = false; 
          }
        }
        else if (IsValidStopCondition(status) && !initializing)
        {
          // After a valid stop, the device's final pressures and final VAS score form the last
          // sample.
          double P1 = PrimaryChannel == 1 ? status.FinalPressure[0] : status.FinalPressure[1];
          double P2 = PrimaryChannel == 1 ? status.FinalPressure[1] : status.FinalPressure[0];
          result.Add(P1, P2, status.FinalVasScore);
          Pending();
        }
        else
        {
          // Any other stop condition, or a stop condition that arrives while still initializing,
          // stops updates and aborts the test.
          Algometer.StopUpdates();
          Abort();
        }
      }
    }

    /// <summary>
    /// Accepts IDENTICAL_PRESSURE or the threshold that matches StopMode. Any StopMode other than
    /// the two listed leaves the result false, so every stop leads to an abort.
    /// </summary>
    private bool IsValidStopCondition(IAlgometerStatus status)
    {
      bool valid = false;
      switch (StopMode)
      {
        case AlgometerStopCriterion.PAIN_DETECTION_THRESHOLD:
          valid = status.StopCondition == AlgometerStopCondition.PAIN_DETECTION_THRESHOLD || status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE;
          break;
        case AlgometerStopCriterion.MECHANICAL_PAIN_THRESHOLD:
          valid = status.StopCondition == AlgometerStopCondition.MECHANICAL_PAIN_THRESHOLD || status.StopCondition == AlgometerStopCondition.IDENTICAL_PRESSURE;
          break;
      }
      return valid;
    }

    protected override void DoRun()
    {
      foreach (IAlgometerStatus update in Algometer.GetUpdates())
      {
        OnStatusUpdated(update);
      }
    }

    /// <summary>
    /// Any error while stopping stimulation is logged, and the abort still reports success.
    /// </summary>
    protected override bool DoAbort()
    {
      try
      {
        Algometer.StopStimulation();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
      return true;
    }

    protected override bool DoAccept()
    {
      result.CompletedValue = true;
      return true;
    }

    protected override void LogResults()
    {
      var log = new System.Text.StringBuilder();
      log.AppendLine("RESULTS OF TEST [ " + Name + " ]");
      log.AppendLine(String.Format("  PDT: {0:0.00}kPa", result.PDT));
      log.AppendLine(String.Format("  PTT: {0:0.00}kPa", result.PTT));
      log.AppendLine(String.Format("  PTL: {0:0.00}cm", result.PTL));
      Log.Status(log.ToString());
    }
  }
}
