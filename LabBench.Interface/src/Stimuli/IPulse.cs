namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// A rectangular pulse.
    /// </summary>
    public interface IPulse : IStimulus
    {
    }
}
