namespace LabBench.Interface
{
    /// <summary>
    /// How an image is put on a display; TOTAL replaces the whole screen.
    /// </summary>
    public enum DisplayAction
    {
        TOTAL
    }
}
