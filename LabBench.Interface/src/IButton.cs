namespace LabBench.Interface
{
    /// <summary>
    /// A response button device.
    /// </summary>
    public interface IButton : IInstrument
    {
        /// <summary>
        /// The button pressed now.
        /// </summary>
        ButtonID Active { get; }

        /// <summary>
        /// The first button pressed since Reset.
        /// </summary>
        ButtonID LatchedActive { get; }

        /// <summary>
        /// The time from Reset to the latched press.
        /// </summary>
        double ReactionTime { get; }

        void Reset();
    }
}
