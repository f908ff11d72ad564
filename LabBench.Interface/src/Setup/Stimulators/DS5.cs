namespace LabBench.Interface.Setup.Stimulators
{
    /// <summary>
    /// A DS5 isolated bipolar constant current stimulator. Its input voltage range and its output
    /// range are selected on the unit; MaximalVoltage and MaximalIntensity must match them.
    /// </summary>
    public class DS5 : Stimulator
    {
    }
}
