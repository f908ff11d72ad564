/*
 * Holds the outcome of a static temporal summation rating run: a sampled pressure trace plus
 * thresholds and settings copied from the test. Pressure samples sit in a nested list that
 * round-trips through a single Base64 XML attribute, and Time is rebuilt from the sample count and
 * DeltaTime rather than stored. Create seeds a fresh result from a test, Add appends samples
 * during the run, and GetData flattens everything into export objects, leaving out thresholds that
 * are still NaN.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using LabBench.Export;
using DataVector = LabBench.Export.DataVector;
using LabBench.Core.Data;

namespace LabBench.Core.Tests.Algometry.StaticTemporalSummationRating
{
  public class AlgometryStaticTemporalSummationRatingResult : Result
  {
    public class PressureArray
    {
      [XmlAttribute("v")]
      public string Raw
      {
        // Encodes the whole sample list as one Base64 string so the trace fits into a single XML
        // attribute.
        get { return Convert.ToBase64String(values.GetBytes(), Base64FormattingOptions.None); }
        set
        {
          // Clearing first makes assignment replace the held samples instead of appending to them.
          values.Clear();
          values.AddRange(Convert.FromBase64String(value).GetDoubles());
        }
      }
      /// <summary>
      /// Callers get a read-only view; new samples go through Add only.
      /// </summary>
      [XmlIgnore]
      public IList<double> Values { get { return values.AsReadOnly(); } }

      public void Add(double value)
      {
        values.Add(value);
      }

      private readonly List<double> values = new List<double>();
    }
    /// <summary>
    /// One list per result; PressureValue and Pressure are the serialised and in-memory views of
    /// it.
    /// </summary>
    private readonly PressureArray _pressureValue = new PressureArray();

    [XmlAttribute("measurement")]
    public PainThresholdMeasurement Measurement { get; set; }

    [XmlAttribute("PTT")]
    public double PTT { get; set; }

    [XmlAttribute("PDT")]
    public double PDT { get; set; }

    [XmlAttribute("Responder")]
    public bool Responder { get; set; }

    [XmlAttribute("delta-time")]
    public double DeltaTime { get; set; }

    [XmlAttribute("maximal-pressure")]
    public double MaximalPressure { get; set; }

    [XmlAttribute("maximal-time")]
    public double MaximalTime { get; set; }

    [XmlAttribute("pressure")]
    public string PressureValue
    {
      get { return _pressureValue.Raw; }
      set { _pressureValue.Raw = value; }
    }

    [XmlAttribute("second-cuff")]
    public bool SecondCuff { get; set; }

    [XmlAttribute("primary-cuff")]
    public int PrimaryChannel { get; set; }

    [XmlIgnore]
    public IList<double> Pressure { get { return _pressureValue.Values; } }

    /// <summary>
    /// Completed and Failed read the serialised backing flags, so their state survives an XML round
    /// trip.
    /// </summary>
    [XmlIgnore]
    public override bool Completed { get { return CompletedValue; } }
    [XmlAttribute("completed")]
    public bool CompletedValue { get; set; }

    [XmlIgnore]
    public override bool Failed { get { return FailedValue; } }
    [XmlAttribute("failed")]
    public bool FailedValue { get; set; }

    [XmlIgnore]
    public List<double> Time
    {
      get
      {
        // Built fresh on each read, e.g. DeltaTime 0.05 with four samples gives 0, 0.05, 0.10,
        // 0.15.
        double time = 0.0;
        List<double> t = new List<double>();
        for (int i = 0; i < Pressure.Count; i++)
        {
          t.Add(time);
          time += DeltaTime;
        }

        return t;
      }
    }

    public void Add(double pressure)
    {
      _pressureValue.Add(pressure);
    }

    public static AlgometryStaticTemporalSummationRatingResult Create(
      AlgometryStaticTemporalSummationRatingTest test)
    {
      if (test == null) throw new ArgumentNullException("test");
      AlgometryStaticTemporalSummationRatingResult data = new AlgometryStaticTemporalSummationRatingResult()
      {
        ID = test.ID,
      };

      data.Measurement = test.Measurement;
      data.CompletedValue = false;
      data.FailedValue = false;
      // Fixed sample spacing, independent of the test settings copied below.
      data.DeltaTime = 0.05;
      // NaN means no threshold found yet; GetData omits NaN thresholds.
      data.PDT = Double.NaN;
      data.PTT = Double.NaN;
      data.MaximalPressure = test.MaximalPressure;
      data.MaximalTime = test.MaximalTime;
      data.Responder = false;
      data.SecondCuff = test.SecondCuff;
      data.PrimaryChannel = test.PrimaryChannel;

      return data;
    }

    public override DataObject GetData()
    {
      List<DataObject> values = new List<DataObject>();
      values.AddRange(GetDestriptor());
      values.Add(new DataString("measurement", Measurement.ToString()));
      values.Add(new DataVector("Time", Time));
      values.Add(new DataVector("StimPressure", Pressure));
      values.Add(new DataNumber("DeltaTime", DeltaTime));
      values.Add(new DataNumber("MaximalPressure", MaximalPressure));
      values.Add(new DataBoolean("SecondCuff", SecondCuff));
      values.Add(new DataNumber("PrimaryChannel", PrimaryChannel));
      // Thresholds that were never set are left out of the export instead of written as NaN.
      if (!Double.IsNaN(PDT))
        values.Add(new DataNumber("PDT", PDT));
      if (!Double.IsNaN(PTT))
        values.Add(new DataNumber("PTT", PTT));
      values.Add(new DataBoolean("Responder", Responder));

      return new DataStruct(ID, values);
    }
  }
}
