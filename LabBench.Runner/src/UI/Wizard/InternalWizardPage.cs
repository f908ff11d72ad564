using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LabBench.UI.Wizard
{
    /// <summary>
    /// A page of a wizard, with a banner on top. The wizard raises SetActive each time it shows the
    /// page and WizardNext when Next is pressed; a page that sets Cancel stays shown.
    /// </summary>
    public class InternalWizardPage : UserControl
    {
        /// <summary>
        /// Pages are laid out at the wizard's page size, so anchored controls keep their margins.
        /// </summary>
        public InternalWizardPage()
        {
            Size = new System.Drawing.Size(507, 431);
            Banner = new Banner();
            Controls.Add(Banner);
        }

        protected Banner Banner { get; }

        /// <summary>
        /// The buttons the page enables; the wizard follows ButtonsChanged.
        /// </summary>
        public WizardButtons Buttons { get; private set; }

        public event EventHandler ButtonsChanged;

        public event CancelEventHandler SetActive;

        public event WizardPageEventHandler WizardNext;

        protected void SetWizardButtons(WizardButtons buttons)
        {
            Buttons = buttons;
            ButtonsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// False when the page refuses to be shown.
        /// </summary>
        public bool Activate()
        {
            var e = new CancelEventArgs();
            SetActive?.Invoke(this, e);
            return !e.Cancel;
        }

        /// <summary>
        /// False when the page refuses to be left.
        /// </summary>
        public bool Next()
        {
            var e = new WizardPageEventArgs();
            WizardNext?.Invoke(this, e);
            return !e.Cancel;
        }
    }
}
