namespace LabBench.Interface.Validation
{
    /// <summary>
    /// The part of an experiment an error code belongs to. The number is the leading part of
    /// ValidationResult.ErrorCode, so append new groups to keep existing codes.
    /// </summary>
    public enum ErrorGroup
    {
        EXPERIMENT = 1,
        ExperimentError,
        ExperimentSetupError,
        ProtocolError,
        ProtocolSetupError,
        AssetError,
        ELEMENT,
        TEST,
        BAD_CONFIGURATION,
        CONFIGURATION_ERROR,
        THRESHOLD_ESTIMATION,
        Stimulus,
        Pulse,
        Ramp,
        Sine,
        Arbitrary,
        Repeated
    }
}
