namespace LabBench.Interface
{
    /// <summary>
    /// The buttons of a response device; BUTTON_NONE when no button is pressed. The names are
    /// used in protocol files.
    /// </summary>
    public enum ButtonID
    {
        BUTTON_NONE = 0,
        BUTTON_1 = 1
    }
}
