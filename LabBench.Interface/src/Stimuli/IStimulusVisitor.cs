namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// Receives a stimulus by its kind, e.g. to translate it into a device program.
    /// </summary>
    public interface IStimulusVisitor
    {
        void Accept(IPulse stimulus);

        void Accept(IRamp stimulus);

        void Accept(ISine stimulus);

        void Accept(IArbitrary stimulus);

        void Accept(ICombinedStimulus stimulus);

        void Accept(IRepeatedStimulus stimulus);
    }
}
