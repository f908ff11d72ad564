using System.ComponentModel;

namespace LabBench.UI.Wizard
{
    /// <summary>
    /// Raised when the operator leaves a page with Next; setting Cancel keeps the page.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
    }

    public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);
}
