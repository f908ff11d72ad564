namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// How the compressor of an algometer is run. The names are used in setup files.
    /// </summary>
    public enum AlgometerCompressorMode
    {
        AUTOMATIC,
        MANUAL
    }
}
