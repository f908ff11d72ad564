/*
 * Shows a recorded signal next to a close-up of a region of interest and lets the user adjust
 * stimulation and the region's bounds. The constructor sizes one ScottPlot Plot to each picture
 * box and binds view-model property changes to label updates or redraws. Each redraw renders the
 * plot to a bitmap and swaps it into its picture box. Toolbar clicks forward straight to
 * view-model commands. Mouse clicks on the signal chart become new region bounds, and the view
 * model's T1/T2 change then comes back through the binder to redraw both charts.
 */
using ScottPlot;
using ScottPlot.Plottable;

using System;
using System.Drawing;
using System.Windows.Forms;

using LabBench.Runner.ViewModel.Tests.Electrophysiology;

namespace LabBench.Runner.Controls.Electrophysiology
{
    public partial class RegionOfInterrestControl : UserControl
    {
        /// <summary>
        /// Runs the registered action whenever the named view-model property changes.
        /// </summary>
        private readonly PropertyBinder<RegionOfInterestViewModel> binder;
        private readonly RegionOfInterestViewModel model;

        private readonly Plot signalPlot;
        private readonly Plot roiPlot;

        public RegionOfInterrestControl(RegionOfInterestViewModel model)
        {
            InitializeComponent();

            this.model = model;

            // This must follow InitializeComponent, because the picture boxes and their sizes only
            // exist after it runs.
            signalPlot = new Plot(signalPicture.Width, signalPicture.Height);
            roiPlot = new Plot(roiPicture.Width, roiPicture.Height);

            binder = new PropertyBinder<RegionOfInterestViewModel>(model, this);
            binder.Bind(nameof(model.ROIDescription), () => roiLabel.Text = model.ROIDescription);
            binder.Bind(nameof(model.AnalysisDescription), () => analysisLabel.Text = model.AnalysisDescription);
            binder.Bind(nameof(model.ResponseDescription), () => responseLabel.Text = model.ResponseDescription);
            // T1 and T2 bound the region, so a change in either moves the green span on the signal
            // chart and the segment in the close-up, and both charts are redrawn.
            binder.Bind(nameof(model.T1), () => RenderAll());
            binder.Bind(nameof(model.T2), () => RenderAll());
            binder.Bind(nameof(model.ThresholdRatio), () => thresholdRatioLabel.Text = $"{model.ThresholdRatio:0.0}%");
            binder.Bind(nameof(model.Intensity), () => intensityLabel.Text = $"{model.Intensity:0.00}mA");
            binder.Bind(nameof(model.Signal), () => RenderSignal());
            binder.Bind(nameof(model.ROI), () => RenderROI());
            binder.Bind(nameof(model.ControlEnabled), () =>
            {
                // Only the stimulate and intensity-step buttons follow ControlEnabled; the
                // threshold and accept buttons are left as they are.
                stimulateBtn.Enabled = downBtn.Enabled = upBtn.Enabled = model.ControlEnabled;
            });
        }

        private void RenderAll()
        {
            RenderSignal();
            RenderROI();
        }

        private void RenderSignal()
        {
            signalPlot.Clear();
            if (model.Signal != null)
            {
                // Sample rate over 1000 gives samples per millisecond, so the x axis reads in ms:
                // 20000 Hz gives 20, 2500 Hz 2.5.
                var s = signalPlot.AddSignal(model.Signal, model.SampleRate / 1000d);
                // Shifts the trace by Toffset ms, so its x values line up with T1 and T2, which
                // are drawn on the same axis.
                s.OffsetX = model.Toffset;
                s.Color = Color.Black;
                s.MarkerSize = 0;

                //Mark ROI
                signalPlot.AddHorizontalSpan(model.T1, model.T2,
                    Color.FromArgb(32, 0, 255, 0));

                signalPlot.Title("Signal", true);
                signalPlot.XLabel("Time [ms]");
            }
            // Runs even when there is no signal, so a null Signal still yields an empty framed
            // chart that replaces the previous image.
            signalPlot.Frame(right: false, top: false);
            var image = signalPlot.Render();
            // The old bitmap is disposed before it is replaced, so repeated redraws do not pile up
            // undisposed images.
            signalPicture.Image?.Dispose();
            signalPicture.Image = image;
        }

        private void RenderROI()
        {
            roiPlot.Clear();
            if (model.ROI != null)
            {
                // A region of zero or one samples draws no trace but still clears and re-renders
                // the chart. The ROI trace has no x offset, so its time axis starts at 0 ms.
                if (model.ROI.Length > 1)
                {
                    var s = roiPlot.AddSignal(model.ROI, model.SampleRate / 1000d);
                    // Green or red shows the view model's Active flag for the current region.
                    s.Color = model.Active ? Color.DarkGreen : Color.DarkRed;
                    s.MarkerSize = 0;

                    roiPlot.Title("Region of Interest", true);
                    roiPlot.XLabel("Time [ms]");
                }
            }
            roiPlot.Frame(right: false, top: false);
            var image = roiPlot.Render();
            roiPicture.Image?.Dispose();
            roiPicture.Image = image;
        }

        private void StimulateBtn_Click(object sender, EventArgs e) => model.Stimulate();

        private void DownBtn_Click(object sender, EventArgs e) => model.DecreaseIntensity();

        private void UpBtn_Click(object sender, EventArgs e) => model.IncraseIntensity();

        private void UpdateThreshold_Click(object sender, EventArgs e) => model.UpdateThreshold();

        private void DownThresholdRatio_Click(object sender, EventArgs e) => model.DecreaseThresholdRatio();

        private void UpThresholdRatio_Click(object sender, EventArgs e) => model.IncreaseThresholdRatio();

        private void BtnAccept_Click(object sender, EventArgs e) => model.Accept();

        private void SignalPicture_SizeChanged(object sender, EventArgs e) => ResizeChart(signalPlot, signalPicture);

        private void RoiPicture_SizeChanged(object sender, EventArgs e) => ResizeChart(roiPlot, roiPicture);

        private static void ResizeChart(Plot plot, PictureBox box)
        {
            // SizeChanged can fire before the constructor has assigned the plots, and the check
            // skips that case.
            if (plot != null)
            {
                plot.Resize(box.Width, box.Height);
                var image = plot.Render();
                box.Image?.Dispose();
                box.Image = image;
            }
        }

        private void SignalPicture_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // GetCoordinateX maps the clicked pixel to a time in ms on the last rendered axes.
                // A left click moves the start and keeps T2, a right click moves the end, and
                // other buttons do nothing.
                model.UpdateROI(signalPlot.GetCoordinateX(e.X), model.T2);
            }
            else if(e.Button == MouseButtons.Right)
            {
                model.UpdateROI(model.T1, signalPlot.GetCoordinateX(e.X));
            }
        }
    }
}
