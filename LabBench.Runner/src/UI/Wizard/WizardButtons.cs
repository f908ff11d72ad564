using System;

namespace LabBench.UI.Wizard
{
    /// <summary>
    /// The wizard buttons a page enables; Cancel is always enabled.
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4
    }
}
