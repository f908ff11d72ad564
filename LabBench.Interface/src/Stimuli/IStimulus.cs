namespace LabBench.Interface.Stimuli
{
    /// <summary>
    /// A stimulus waveform. Times are in milliseconds.
    /// </summary>
    public interface IStimulus
    {
        double Tmin { get; }

        double Tmax { get; }

        double GetValue(double time);

        double GetSlope(double time);

        /// <summary>
        /// Calls the visitor's Accept overload for the kind of this stimulus.
        /// </summary>
        void Visit(IStimulusVisitor visitor);
    }
}
