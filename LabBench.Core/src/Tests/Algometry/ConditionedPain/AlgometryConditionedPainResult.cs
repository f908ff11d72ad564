/*
 * Holds the conditioned pain test outcome, which Create builds from a test's settings. It reduces
 * the recorded data points to three thresholds that GetData exports. PTT and PTL read the last
 * data point, so they follow whatever sample was recorded last. PDT depends on the VAS detection
 * threshold stored at creation.
 */
using LabBench.Core.Data;
using LabBench.Export;
using DataVector = LabBench.Export.DataVector;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Algometry.ConditionedPain
{
  /// <summary>
  /// Result of the conditioned pain test, with thresholds taken from the recorded data points.
  /// </summary>
  public class AlgometryConditionedPainResult : AlgometryResult
  {
    /// <summary>
    /// The Stimulating value of the final data point; it is NaN while no points exist, which makes
    /// GetData skip it.
    /// </summary>
    [XmlIgnore]
    public double PTT { get => DataPoints.Count > 0 ? DataPoints[DataPoints.Count - 1].Stimulating : double.NaN; }

    /// <summary>
    /// The VAS value of the final data point, or NaN when there are no points.
    /// </summary>
    [XmlIgnore]
    public double PTL { get => DataPoints.Count > 0 ? DataPoints[DataPoints.Count - 1].VAS : double.NaN; }

    /// <summary>
    /// The Stimulating value at the index that FindIndexDownwards reports for the stored VAS
    /// threshold, or NaN when it reports none.
    /// </summary>
    [XmlIgnore]
    public double PDT { get => FindIndexDownwards(VASPainDetectionThreshold, out int index) ? DataPoints[index].Stimulating : double.NaN; }

    [XmlAttribute("vas-pdt")]
    public double VASPainDetectionThreshold { get; set; }

    [XmlAttribute("primary-cuff")]
    public int PrimaryChannel { get; set; }

    public static AlgometryConditionedPainResult Create(AlgometryConditionedPainTest test)
    {
      if (test == null) throw new ArgumentNullException(nameof(test));
      // Starts not completed, not failed and not conditioned, with a fixed 0.05 sampling step that
      // the exported DeltaTime reports.
      return new AlgometryConditionedPainResult()
      {
         ID = test.ID,
         Conditioned = false,
         CompletedValue = false,
         FailedValue = false,
         DeltaTime = 0.05,
         VASPainDetectionThreshold = test.VasPDT,
         MaximalPressure = test.MaximalPressure,
         MaximalTime = test.MaximalTime,
         PrimaryChannel = test.PrimaryChannel
      };
    }

    public override DataObject GetData()
    {
      var data = new List<DataObject>();
      data.AddRange(GetDestriptor());
      data.Add(new DataVector(nameof(Time), Time));
      data.Add(new DataVector("StimPressure", StimulationPressure));
      data.Add(new DataVector("CondPressure", ConditioningPressure));
      data.Add(new DataNumber(nameof(DeltaTime), DeltaTime));
      data.Add(new DataNumber(nameof(MaximalPressure), MaximalPressure));
      data.Add(new DataVector(nameof(VAS), VAS));
      // Exported under a fixed name rather than the property name.
      data.Add(new DataNumber("VAS_PDT", VASPainDetectionThreshold));
      data.Add(new DataNumber(nameof(PrimaryChannel), PrimaryChannel));
      // The getters return NaN when there is no value, and that entry is left out.
      if (!double.IsNaN(PDT))
        data.Add(new DataNumber(nameof(PDT), PDT));
      if (!double.IsNaN(PTL))
        data.Add(new DataNumber(nameof(PTL), PTL));
      if (!double.IsNaN(PTT))
        data.Add(new DataNumber(nameof(PTT), PTT));

      return new DataStruct(ID, data);
    }
  }
}
