namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// A stimulus repeated with a fixed period.
    /// </summary>
    public interface IRepeatedStimulus : IStimulus
    {
    }
}
