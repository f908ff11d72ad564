/*
 * Collects a conditioned pain rating session as paired pressure samples for the stimulating and
 * conditioning cuffs, appended together through Add so both series stay the same length. Each
 * series lives in a PressureArray whose Raw string is what XML serialization reads and writes, so
 * the samples round-trip as Base64 attributes while the typed lists are marked XmlIgnore. Create
 * seeds a result from a test's settings with PDT and PTT as NaN. GetData later exports the
 * samples, a Time axis rebuilt from DeltaTime and the sample count, and only the thresholds that
 * have been set.
 */
using LabBench.Core.Data;
using LabBench.Export;
using DataVector = LabBench.Export.DataVector;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.ConditionedPainRating
{
  /// <summary>
  /// Result of the conditioned pain rating test: sample pressures for both cuffs stored as Base64
  /// text, plus PDT, PTT and the responder flag.
  /// </summary>
  public class AlgometryConditionedPainRatingResult : Result
  {
    [XmlAttribute("measurement")]
    public PainThresholdMeasurement Measurement { get; set; }
    [XmlAttribute("PTT")]
    public double PTT { get; set; }
    [XmlAttribute("PDT")]
    public double PDT { get; set; }
    [XmlAttribute("delta-time")]
    public double DeltaTime { get; set; }
    [XmlAttribute("maximal-pressure")]
    public double MaximalPressure { get; set; }
    [XmlAttribute("maximal-time")]
    public double MaximalTime { get; set; }
    /// <summary>
    /// Each read encodes the whole sample list afresh and each write replaces it, so the attribute
    /// always mirrors the current samples.
    /// </summary>
    [XmlAttribute("pressure")]
    public string PressureValue { get => _pressureValue.Raw; set => _pressureValue.Raw = value; }
    /// <summary>
    /// A read-only view; new samples go in through Add.
    /// </summary>
    [XmlIgnore]
    public IList<double> Pressure { get => _pressureValue.Values; }

    [XmlAttribute("conditioning-pressure")]
    public string CondPressureValue { get => _condPressureValue.Raw; set => _condPressureValue.Raw = value; }
    [XmlIgnore]
    public IList<double> ConditioningPressure { get => _condPressureValue.Values; }

    [XmlAttribute("primary-cuff")]
    public int PrimaryChannel { get; set; }

    /// <inheritdoc />
    [XmlIgnore]
    public override bool Completed => CompletedValue;

    [XmlAttribute("responder")]
    public bool Responder { get; set; }
    /// <summary>
    /// Settable backing for the get-only Completed override, so the state can round-trip through
    /// the XML attribute.
    /// </summary>
    [XmlAttribute("completed")]
    public bool CompletedValue { get; set; }

    /// <inheritdoc />
    [XmlIgnore]
    public override bool Failed => FailedValue;
    /// <summary>
    /// Settable backing for the get-only Failed override, serialized the same way as
    /// CompletedValue.
    /// </summary>
    [XmlAttribute("failed")]
    public bool FailedValue { get; set; }

    [XmlIgnore]
    public List<double> Time
    {
      // Rebuilt on every read as one timestamp per pressure sample, starting at 0; at DeltaTime
      // 0.05, 3 samples give 0, 0.05 and 0.1.
      get
      {
        double time = 0;
        List<double> result = new List<double>();
        // The length follows Pressure only, so with no samples Time is empty.
        for (int i = 0; i < Pressure.Count; i++)
        {
          result.Add(time);
          time += DeltaTime;
        }
        return result;
      }
    }

    /// <summary>
    /// Both arrays receive one value per call so that they keep the same length.
    /// </summary>
    public void Add(double p, double c)
    {
      _pressureValue.Add(p);
      _condPressureValue.Add(c);
    }

    /// <summary>
    /// PDT and PTT start as NaN so GetData leaves them out until a measurement sets them.
    /// </summary>
    public static AlgometryConditionedPainRatingResult Create(AlgometryConditionedPainRatingTest test)
    {
      if (test == null) throw new ArgumentNullException(nameof(test));
      return new AlgometryConditionedPainRatingResult()
      {
        ID = test.ID,
        Measurement = test.Measurement,
        CompletedValue = false,
        FailedValue = false,
        DeltaTime = 0.05,
        PDT = Double.NaN,
        PTT = Double.NaN,
        MaximalPressure = test.MaximalPressure,
        MaximalTime = test.MaximalTime,
        Responder = false,
        PrimaryChannel = test.PrimaryChannel
      };
    }

    public override DataObject GetData()
    {
      var data = new List<DataObject>();
      data.AddRange(GetDestriptor());
      data.Add(new DataString("measurement", Measurement.ToString()));
      data.Add(new DataVector(nameof(Time), Time));
      data.Add(new DataVector("StimPressure", Pressure));
      data.Add(new DataVector("CondPressure", ConditioningPressure));
      data.Add(new DataNumber(nameof(DeltaTime), DeltaTime));
      data.Add(new DataNumber(nameof(MaximalPressure), MaximalPressure));
      data.Add(new DataNumber(nameof(PrimaryChannel), PrimaryChannel));
      if (!double.IsNaN(PDT))
        data.Add(new DataNumber(nameof(PDT), PDT));
      if (!double.IsNaN(PTT))
        data.Add(new DataNumber(nameof(PTT), PTT));

      // Unlike the thresholds, the responder flag is exported unconditionally, and Create sets it
      // to false by default.
      data.Add(new DataBoolean(nameof(Responder), Responder));
      return new DataStruct(ID, data);
    }

    /// <summary>
    /// Holds doubles that are serialized as a single Base64 attribute made from their bytes.
    /// </summary>
    public class PressureArray
    {
      private readonly List<double> values = new List<double>();

      [XmlAttribute("v")]
      public string Raw
      {
        get => Convert.ToBase64String(DataMethods.GetBytes(values));
        // Replaces the contents rather than appending, so deserializing twice does not duplicate
        // samples.
        set
        {
          values.Clear();
          values.AddRange(DataMethods.GetDoubles(Convert.FromBase64String(value)));
        }
      }

      [XmlIgnore]
      public IList<double> Values { get => values.AsReadOnly(); }

      public void Add(double value) => values.Add(value);
    }

    /// <summary>
    /// There is one array per cuff, and the fields are readonly so the same instances back the XML
    /// attributes for the object's whole lifetime.
    /// </summary>
    private readonly PressureArray _pressureValue = new PressureArray();
    private readonly PressureArray _condPressureValue = new PressureArray();
  }
}
