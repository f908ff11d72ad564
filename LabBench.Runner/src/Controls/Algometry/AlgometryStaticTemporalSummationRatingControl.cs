/*
 * Draws one ScottPlot chart of stimulation pressure over time into a docked PictureBox, with
 * dashed vertical markers at the PDT and PTT times. The constructor builds the controls and sizes
 * the plot from the PictureBox. It then renders once and binds changes of the model's Data
 * property to UpdatePlots, which rebuilds every plottable and renders again. A resize of the
 * PictureBox resizes the plot and re-renders, and each render replaces the previous bitmap after
 * disposing it.
 */
using LabBench.Runner.ViewModel.Tests.Algometry;
using ScottPlot;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LabBench.Runner.Controls.Algometry
{
    public class AlgometryStaticTemporalSummationRatingControl : UserControl
    {
        private readonly PropertyBinder<AlgometryStaticTemporalSummationRatingViewModel> binder;
        private readonly ScottPlot.Plot plot;
        private readonly AlgometryStaticTemporalSummationRatingViewModel model;
        private System.Windows.Forms.PictureBox chart;
        private System.ComponentModel.IContainer components = null;

        public AlgometryStaticTemporalSummationRatingControl(AlgometryStaticTemporalSummationRatingViewModel model)
        {
            // This must run first, because the plot below takes its size from chart, which exists
            // only after this call.
            InitializeComponent();

            this.model = model;

            plot = new ScottPlot.Plot(chart.Width, chart.Height);

            // Nothing has been added to the plot yet, so this shows an empty frame until Data
            // changes.
            Render();

            binder = new PropertyBinder<AlgometryStaticTemporalSummationRatingViewModel>(model, this);

            binder.Bind(nameof(model.Data), () => UpdatePlots());
        }

        private void UpdatePlots()
        {
            UpdateForce();
            Render();
        }

        /// <summary>
        /// Rebuilds the plot from scratch on each call; Clear drops the previous update's
        /// plottables, so markers are not duplicated.
        /// </summary>
        private void UpdateForce()
        {
            if (plot != null)
            {
                plot.Clear();
                plot.Title(model.Name, bold: true);

                // Stimulation

                if (model.Data.StimulationPressure.Count > 0)
                {
                    plot.AddScatter(model.Data.Time.ToArray(), model.Data.StimulationPressure.ToArray(), System.Drawing.Color.Red, lineWidth: 1.0F, markerSize: 0.0F, markerShape: MarkerShape.filledCircle, lineStyle: LineStyle.Solid,  label: $"({model.StimulatingCuffs})");
                }

                // PDT

                if (model.Data.PDT > 0)
                {
                    // A PDT of zero or less counts as not reached and draws nothing; for example,
                    // PDT 12.34 gives a dashed line at 12.34 s labelled "PDT (12.3s)" at the
                    // bottom of the axis.
                    plot.AddVerticalLine(model.Data.PDT, System.Drawing.Color.Red, 1.0F, LineStyle.Dash); 
                    var pdt = plot.AddText($"PDT ({model.Data.PDT:0.0}s)", model.Data.PDT, 0.0, 12.0F, System.Drawing.Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                // PTT

                if (model.Data.PTT > 0)
                {
                    plot.AddVerticalLine(model.Data.PTT, System.Drawing.Color.Red, 1.0F, LineStyle.Dash); 
                    var ptt = plot.AddText($"PTT ({model.Data.PTT:0.0}s)", model.Data.PTT, 0.0, 12.0F, System.Drawing.Color.Black);
                    // The PTT label uses LowerRight where the PDT label uses LowerLeft, so the two
                    // labels extend in opposite directions from their lines.
                    ptt.Alignment = Alignment.LowerRight;
                }

                plot.Legend(location: Alignment.UpperLeft);
                plot.YLabel($"Pressure [kPa]"); 
                plot.XLabel($"Time [s]");
                plot.Grid(lineStyle: LineStyle.Dot); 
                plot.Frame(top: false, right: false);

                // Fixed limits stop the axes from autoscaling to the data, so every update shares
                // the same 0..MaximalTime by 0..MaximalPressure frame.
                plot.SetAxisLimits(0, model.MaximalTime, 0, model.MaximalPressure);
            }
        }
        private void Render()
        {
            if (model != null)
            {
                try
                {
                    // If rendering throws, the exception is logged at debug level and the chart
                    // keeps its previous image.
                    var image = plot.Render();
                    // The old bitmap is disposed before it is replaced, so repeated updates do not
                    // each keep another GDI image alive.
                    chart.Image?.Dispose();
                    chart.Image = image;
                }
                catch (Exception exception)
                {
                    LabBench.Interface.Log.Debug(exception.Message);
                }
            }
        }
        private void Chart_SizeChanged(object sender, EventArgs e)
        {
            // SizeChanged already fires inside InitializeComponent, when the docked chart follows
            // this.Size and before plot is assigned; this check skips that call.
            if (plot != null && chart != null)
            {
                try
                {
                    plot.Resize(chart.Width, chart.Height);
                    Render();
                }
                catch (Exception exception)
                {
                    LabBench.Interface.Log.Debug(exception.Message);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chart = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Location = new System.Drawing.Point(0, 0);
            this.chart.Name = "chart";
            this.chart.Size = new System.Drawing.Size(841, 673);
            this.chart.TabIndex = 0;
            this.chart.TabStop = false;
            this.chart.SizeChanged += new System.EventHandler(this.Chart_SizeChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chart);
            this.Name = "AlgometryStaticTemporalSummationRatingControl";
            this.Size = new System.Drawing.Size(841, 673);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
