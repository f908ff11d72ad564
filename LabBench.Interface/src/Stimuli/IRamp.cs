namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// A linear ramp.
    /// </summary>
    public interface IRamp : IStimulus
    {
    }
}
