namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// The sum of several stimuli.
    /// </summary>
    public interface ICombinedStimulus : IStimulus
    {
    }
}
