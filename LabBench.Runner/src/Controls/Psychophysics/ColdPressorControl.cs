using System;
using System.Drawing;
using System.Windows.Forms;
using LabBench.Runner.ViewModel.Tests.Psychophysics;

namespace LabBench.Runner.Controls.Psychophysics
{
    /// <summary>
    /// The time the hand has been in the cold water against the time limit, the state of the cold
    /// pressor, and the PDT, PTT and responder status once measured. View only.
    /// </summary>
    public class ColdPressorControl : UserControl
    {
        private readonly ColdPressorViewModel model;
        private readonly PropertyBinder<ColdPressorViewModel> binder;
        private readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Top, Height = 24, Maximum = 1000 };
        private readonly Label text = new Label { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericSansSerif, 14F) };

        public ColdPressorControl(ColdPressorViewModel model)
        {
            this.model = model;
            Controls.Add(text);
            Controls.Add(progress);

            binder = new PropertyBinder<ColdPressorViewModel>(model, this);
            binder.Bind(nameof(model.Data), UpdateView);
            binder.Bind(nameof(model.ColdPressorState), UpdateView);
            UpdateView();
        }

        private void UpdateView()
        {
            var data = model.Data;
            progress.Value = model.TimeLimit > 0 ? (int) Math.Min(1000, Math.Max(0, 1000 * model.Time / model.TimeLimit)) : 0;
            text.Text = $"Time: {model.Time:0.0}s / {model.TimeLimit:0.0}s\n" +
                        $"State: {model.ColdPressorState}\n" +
                        $"PDT: {Format(data.PDT)}\n" +
                        $"PTT: {Format(data.PTT)}\n" +
                        $"Responder: {(data.Responder ? "Yes" : "No")}";
        }

        /// <summary>
        /// A time below zero has not been measured.
        /// </summary>
        private static string Format(double time) => time < 0 ? "N/A" : $"{time:0.0}s";
    }
}
