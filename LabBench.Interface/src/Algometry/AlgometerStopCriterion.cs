namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// What ends a stimulation. The names are used in protocol files.
    /// </summary>
    public enum AlgometerStopCriterion
    {
        PAIN_DETECTION_THRESHOLD,
        MECHANICAL_PAIN_THRESHOLD,
        PAIN_TOLERANCE_THRESHOLD,
        STOP_BUTTON,
        STIMULUS_STOP,
        PRIMARY_CHANNEL,
        EXTENDED
    }
}
