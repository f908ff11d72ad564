/*
 * Draws a recorded signal with its analysis window shaded, next to a stimulus-response curve built
 * from the view model's points. The constructor sizes one plot to each picture box and binds
 * Signal and Curve changes to the matching redraw. Each redraw clears its plot, adds data only
 * when there is some, and swaps a freshly rendered bitmap into the picture box. Resizing a picture
 * box resizes and re-renders its plot.
 */
using ScottPlot;

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using LabBench.Runner.ViewModel.Tests.Electrophysiology;

using static LabBench.Runner.ViewModel.Tests.Electrophysiology.StimulusResponseViewModel;

namespace LabBench.Runner.Controls.Electrophysiology
{
    public partial class StimulusResponseControl : UserControl
    {
        private readonly PropertyBinder<StimulusResponseViewModel> binder;
        private readonly StimulusResponseViewModel model;

        private readonly Plot signalPlot;
        private readonly Plot srPlot;
        
        public StimulusResponseControl(StimulusResponseViewModel model)
        {
            InitializeComponent();

            this.model = model;

            // Created after InitializeComponent so the picture boxes already have their designer
            // sizes.
            signalPlot = new Plot(signalPicture.Width, signalPicture.Height);
            srPlot = new Plot(srPicture.Width, srPicture.Height);

            binder = new PropertyBinder<StimulusResponseViewModel>(model, this);
            binder.Bind(nameof(model.Signal), () => RenderSignal());
            binder.Bind(nameof(model.Curve), () => RenderSR());
        }

        private void RenderSignal()
        {
            signalPlot.Clear();
            if (model.Signal != null)
            {
                var s = signalPlot.AddSignal(model.Signal, model.SampleRate / 1000d);
                s.MarkerSize = 0;
                s.OffsetX = model.Toffset;
                s.Color = Color.Black;

                signalPlot.Title("Signal", true);
                signalPlot.XLabel("Time [ms]");

                // Shades T1 to T2 in translucent green, with alpha 32 out of 255, over the trace
                // shifted by Toffset.
                signalPlot.AddHorizontalSpan(model.T1, model.T2,
                    Color.FromArgb(32, 0, 255, 0));
            }
            signalPlot.Frame(right: false, top: false);
            var image = signalPlot.Render();
            signalPicture.Image?.Dispose();
            signalPicture.Image = image;
        }

        private void RenderSR()
        {
            // Curve is read without a null check, so it must be non-null whenever this runs. An
            // empty curve clears the chart and shows only the frame.
            int n = model.Curve.Count;

            srPlot.Clear();
            if (n > 0)
            {
                double[] x = model.Curve.Select(p => p.X).ToArray();
                double[] y = model.Curve.Select(p => p.Y).ToArray();

                // A single point has nothing to join, so the line width drops to 0 and only its
                // marker shows. With two or more points, the points are joined in list order.
                float lineWidth = n > 1 ? 1 : 0;
                srPlot.AddScatter(x, y, Color.Black, lineWidth: lineWidth, markerSize: 3F, markerShape: MarkerShape.filledCircle, lineStyle: ScottPlot.LineStyle.Solid);
                srPlot.Title("Stimulus-Response Curve", true);
                srPlot.XLabel("Intensity [mA]");
                srPlot.YLabel("Response []");
            }
            srPlot.Frame(right: false, top: false);
            var image = srPlot.Render();
            srPicture.Image?.Dispose();
            srPicture.Image = image;
        }

        private void SignalPicture_SizeChanged(object sender, EventArgs e) => ResizeChart(signalPlot, signalPicture);

        private void SrPicture_SizeChanged(object sender, EventArgs e) => ResizeChart(srPlot, srPicture);

        private static void ResizeChart(Plot plot, PictureBox box)
        {
            // Guards against SizeChanged arriving before the constructor has created the plots.
            if (plot != null)
            {
                plot.Resize(box.Width, box.Height);
                var image = plot.Render();
                box.Image?.Dispose();
                box.Image = image;
            }
        }
    }
}
