using System;
using System.Linq;
using System.Xml.Serialization;

namespace LabBench.Core.Data;

/// <summary>
/// Max, Min and Range report 0 for an empty or null series, so a zero Range can also mean no data.
/// </summary>
[XmlRoot(ElementName = "vector")]
public class DataVector
{
    /// <summary>
    /// The vector name.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// Get a base-64 encoded string of the vector contents.
    /// </summary>
    [XmlAttribute("v")]
    public string Raw
    {
        // Values round-trip through bytes via DataMethods, so the XML "v" attribute holds no
        // separators and must be decoded with the matching GetDoubles. A null Values fails in
        // Length and the indexer.
        get => Convert.ToBase64String(DataMethods.GetBytes(Values), Base64FormattingOptions.None);
        set => Values = DataMethods.GetDoubles(Convert.FromBase64String(value));
    }

    /// <summary>
    /// The vector length.
    /// </summary>
    [XmlIgnore]
    public int Length => Values.Length;

    /// <summary>
    /// The maximum value contained in the vector.
    /// </summary>
    public double Max => Values != null && Values.Length > 0 ? Values.Max() : 0;

    /// <summary>
    /// The minimum value contained in the vector.
    /// </summary>
    public double Min => Values != null && Values.Length > 0 ? Values.Min() : 0;

    /// <summary>
    /// The vector difference between the <see cref="Max"/> and <see cref="Min"/> values.
    /// </summary>
    public double Range => Max - Min;

    /// <summary>
    /// Gets or sets the value contained at the specified vector <paramref name="index"/>.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public double this[int index]
    {
        // Indexing outside 0..Length-1 throws; the array never grows.
        get => Values[index];
        set => Values[index] = value;
    }

    /// <summary>
    /// The vector contents.
    /// </summary>
    [XmlIgnore]
    public double[] Values { get; set; } = [];
}
