namespace LabBench.Interface
{
    /// <summary>
    /// The kinds of instrument a driver can be registered for. The names are written to the
    /// instrument database, typed on the command line and used in instrument IDs.
    /// </summary>
    public enum InstrumentType
    {
        DAQmx,
        LIO,
        Algometry,
        Display
    }
}
