/*
 * Plots the stimulating and conditioning cuff pressures of a conditioned pain rating run on a
 * single ScottPlot chart. The chart also marks the detection and tolerance thresholds once they
 * are positive. When Data changes, the binder calls UpdatePlots, which rebuilds the plot and
 * renders it straight into the picture box. Resizing the box resizes the plot to the full box and
 * re-renders it without rebuilding.
 */
using AForge;
using LabBench.Interface;
using LabBench.Runner.ViewModel.Tests.Algometry;
using ScottPlot;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace LabBench.Runner.Controls.Algometry
{
    public partial class AlgometryConditionedPainRatingControl : UserControl
    {
        #region Private members

        private readonly PropertyBinder<AlgometryConditionedPainRatingViewModel> binder;
        private readonly Plot plot;

        private readonly AlgometryConditionedPainRatingViewModel model;

        #endregion

        public AlgometryConditionedPainRatingControl(AlgometryConditionedPainRatingViewModel model)
        {            
            InitializeComponent();

            this.model = model;
            // The plot starts at the picture box's designer size, so the first Render needs no
            // separate resize step.
            this.plot = new Plot(this.chart.Width, this.chart.Height);

            this.Render();

            this.binder = new PropertyBinder<AlgometryConditionedPainRatingViewModel>(model, this);            
            // Only a change of Data causes a rebuild. Until then, renders show the empty plot.
            this.binder.Bind(nameof(model.Data), new System.Action(() => this.UpdatePlots()));
        }

        private void UpdatePlots()
        {
            this.UpdateForce();
            this.Render();
        }        

        private void UpdateForce()
        {
            if (this.plot != default)
            {
                // Clearing discards the traces and lines from the previous update before
                // everything is drawn again.
                this.plot.Clear();
                this.plot.Title(this.model.Name, true);

                if (this.model.Data.StimulationPressure.Count > 0)
                {
                    this.plot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.StimulationPressure.ToArray(), System.Drawing.Color.Red, 1, 0, MarkerShape.filledCircle,
                    LineStyle.Solid, $"({this.model.StimulatingCuffs})");

                    // ConditioningPressure is plotted against the same Time array, so its length
                    // has to match the time samples.
                    this.plot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.ConditioningPressure.ToArray(), Color.Green, 1, 0, MarkerShape.filledCircle,
                        LineStyle.Solid, $"({this.model.ConditioningCuffs})");
                }

                if (this.model.Data.PDT > 0)
                {
                    this.plot.AddHorizontalLine(this.model.Data.PDT, Color.Red, 1, LineStyle.Dash);
                    // The label is anchored at its lower-left corner at x 0, so it sits above the
                    // PDT line on the left. For example, 31.27 kPa reads "PDT (31.3kPa)".
                    ScottPlot.Plottable.Text pdt = this.plot.AddText($"PDT ({this.model.Data.PDT:0.0}kPa)", 0, this.model.Data.PDT, size: 12, Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                if (this.model.Data.PTT > 0)
                {
                    this.plot.AddHorizontalLine(this.model.Data.PTT, Color.Red, 1, LineStyle.Dash);
                    // The label is anchored at its upper-right corner at MaximalTime, so it sits
                    // below the PTT line on the right, away from the PDT label.
                    ScottPlot.Plottable.Text ptt = this.plot.AddText($"PTT ({this.model.Data.PTT:0.0}kPa)", this.model.MaximalTime, this.model.Data.PTT, size: 12, Color.Black);
                    ptt.Alignment = Alignment.UpperRight;
                }

                this.plot.Legend(true, Alignment.UpperLeft);
                this.plot.YLabel($"Pressure [kPa]");
                // This single plot carries both axis labels because no second panel is drawn below
                // it.
                this.plot.XLabel($"Time [s]");
                this.plot.Grid(null, default, LineStyle.Dot);
                this.plot.Frame(null, default, default, false, default, false);
                this.plot.SetAxisLimits(0, this.model.MaximalTime, 0, this.model.MaximalPressure);
            }
        }

        private void Render()
        {
            if (this.model != default)
            {
                try
                {
                    // The rendered image is handed directly to the picture box, which keeps it
                    // until the next render disposes it.
                    var image = this.plot.Render(false);
                    chart.Image?.Dispose();
                    chart.Image = image;
                }
                catch (Exception ex)
                {
                    Log.Debug(ex.Message);
                }
            }
        }

        private void Chart_SizeChanged(object sender, EventArgs e)
        {
            // The check skips resizing if the event arrives before the plot has been created.
            if (this.plot != default && this.chart != default)
            {
                try
                {
                    // A zero-size box can make the resize or render throw. The exception is
                    // logged, and the previous image remains.
                    this.plot.Resize(this.chart.Width, this.chart.Height);
                    this.Render();
                }
                catch (Exception ex)
                {
                    Log.Debug(ex.Message);
                }
            }
        }
    }
}
