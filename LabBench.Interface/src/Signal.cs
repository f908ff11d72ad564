namespace LabBench.Interface
{
    /// <summary>
    /// What an amplifier records. It is carried from the amplifier to its signal channel; no
    /// caller reads anything from it.
    /// </summary>
    public class Signal
    {
    }
}
