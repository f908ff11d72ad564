namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// A waveform given by an expression of time.
    /// </summary>
    public interface IArbitrary : IStimulus
    {
    }
}
