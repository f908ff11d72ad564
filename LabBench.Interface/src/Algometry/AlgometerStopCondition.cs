namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// Why a stimulation ended, or NONE (also named NO_STOP) while it is running.
    /// </summary>
    public enum AlgometerStopCondition
    {
        NONE,
        NO_STOP = NONE,
        IDENTICAL_PRESSURE,
        PAIN_DETECTION_THRESHOLD,
        MECHANICAL_PAIN_THRESHOLD,
        MAX_PRESSURE_REACHED,
        PRIMARY_CHANNEL,
        OUT_OF_RANGE,
        SUBJECT_RESPONSE
    }
}
