using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LabBench.Storage;
using LabBench.UI.Wizard;

namespace LabBench.Runner.Startup
{
    /// <summary>
    /// Asks for the subject, typed or scanned from a barcode. An ID the experiment's subject
    /// validator refuses cannot be used; a subject that has a session resumes it, any other gets a
    /// new one.
    /// </summary>
    public class SubjectPage : InternalWizardPage
    {
        private readonly StartupWizard owner;
        private readonly TextBox subject = new TextBox { Location = new Point(119, 80), Size = new Size(280, 22), TextAlign = HorizontalAlignment.Center };
        private readonly Button scan = new Button { Text = "Scan ...", Location = new Point(410, 79), Size = new Size(83, 24) };
        private readonly Label session = new Label { Location = new Point(14, 125), Size = new Size(479, 60) };

        public SubjectPage(StartupWizard owner)
        {
            this.owner = owner;
            Banner.Title = "Subject";
            Banner.Subtitle = "Please enter or scan the subject's ID";
            Controls.Add(new Label { Text = "Subject:", Location = new Point(14, 83), AutoSize = true });
            Controls.AddRange(new Control[] { subject, scan, session });
            subject.TextChanged += (s, e) => UpdateSession();
            scan.Click += Scan_Click;
            SetActive += SubjectPage_SetActive;
            WizardNext += (s, e) => owner.Subject = subject.Text;
        }

        private void SubjectPage_SetActive(object sender, CancelEventArgs e)
        {
            subject.Text = "";
            UpdateSession();
        }

        private void Scan_Click(object sender, System.EventArgs e)
        {
            using (var dialog = new BarcodeScannerDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    subject.Text = dialog.Barcode;
            }
        }

        private void UpdateSession()
        {
            var id = subject.Text;
            var validator = owner.Experiment?.SubjectValidator;

            if (string.IsNullOrEmpty(id) || (validator != null && !validator.IsValid(id)))
            {
                session.Text = string.IsNullOrEmpty(id) ? "" : "Invalid subject ID: " + validator.Advice;
                SetWizardButtons(WizardButtons.Back);
            }
            else
            {
                session.Text = StorageDB.GetSessionStorage(owner.Experiment.ExperimentalRecord).Exists(id)
                    ? "The subject's session exists and will be resumed"
                    : "A new session will be created for the subject";
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
            }
        }
    }
}
