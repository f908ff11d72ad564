namespace LabBench.Interface.Setup.Stimulators
{
    /// <summary>
    /// A NoxiSTIM constant current stimulator, controlled by a voltage like the DS5.
    /// </summary>
    public class NoxiSTIM : Stimulator
    {
    }
}
