namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// A sine wave.
    /// </summary>
    public interface ISine : IStimulus
    {
    }
}
