/*
 * Plots stimulation pressure against time in a docked PictureBox, and marks PDT and PTT as dashed
 * horizontal lines at their pressures. The constructor creates the controls, sizes the plot from
 * the PictureBox and renders an empty frame. It then binds Data changes to UpdatePlots, which
 * clears and rebuilds the plot and renders a new bitmap. A resize of the PictureBox resizes the
 * plot and re-renders.
 */
using LabBench.Runner.ViewModel.Tests.Algometry;
using ScottPlot;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LabBench.Runner.Controls.Algometry
{
    public class AlgometryStimulusRatingControl : UserControl
    {
        private readonly PropertyBinder<AlgometryStimulusRatingViewModel> binder;
        private readonly ScottPlot.Plot plot;
        private readonly AlgometryStimulusRatingViewModel model;
        private System.Windows.Forms.PictureBox chart;
        private System.ComponentModel.IContainer components = null;

        public AlgometryStimulusRatingControl(AlgometryStimulusRatingViewModel model)
        {
            InitializeComponent();

            this.model = model;

            // chart must already exist from InitializeComponent, since its current size becomes
            // the plot size.
            plot = new ScottPlot.Plot(chart.Width, chart.Height);

            Render();

            binder = new PropertyBinder<AlgometryStimulusRatingViewModel>(model, this);

            binder.Bind(nameof(model.Data), () => UpdatePlots());
        }

        private void UpdatePlots()
        {
            UpdateForce();
            Render();
        }

        private void UpdateForce()
        {
            if (plot != null)
            {
                // Clearing first means each Data change redraws the trace and markers once, rather
                // than stacking them on the old ones.
                plot.Clear();
                plot.Title(model.Name, bold: true);

                // Stimulation

                if (model.Data.Pressure.Count > 0)
                {
                    plot.AddScatter(model.Data.Time.ToArray(), model.Data.Pressure.ToArray(), System.Drawing.Color.Red, lineWidth: 1.0F, markerSize: 0.0F, markerShape: MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: $"({model.StimulatingCuffs})");
                }

                // PDT

                if (model.Data.PDT > 0)
                {
                    // Here PDT is a pressure in kPa, not a time, and zero or less draws nothing;
                    // for example, PDT 35.26 gives a line at 35.26 kPa labelled "PDT (35.3kPa)" at
                    // x = 0.
                    plot.AddHorizontalLine(model.Data.PDT, System.Drawing.Color.Red, 1.0F, LineStyle.Dash);
                    var pdt = plot.AddText($"PDT ({model.Data.PDT:0.0}kPa)", 0.0, model.Data.PDT, 12.0F , System.Drawing.Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                // PTT

                if (model.Data.PTT > 0)
                {
                    plot.AddHorizontalLine(model.Data.PTT, System.Drawing.Color.Red, 1.0F, LineStyle.Dash);
                    // The PTT label is anchored at the right edge, x = MaximalTime, with
                    // UpperRight alignment, which keeps it apart from the PDT label at the left
                    // edge.
                    var ptt = plot.AddText($"PTT ({model.Data.PTT:0.0}kPa)", model.MaximalTime, model.Data.PTT, 12.0F, System.Drawing.Color.Black);
                    ptt.Alignment = Alignment.UpperRight;
                }

                plot.Legend(location: Alignment.UpperLeft);
                plot.YLabel($"Pressure [kPa]");
                plot.XLabel($"Time [s]");
                plot.Grid(lineStyle: LineStyle.Dot);
                plot.Frame(top: false, right: false);

                // Fixed limits keep successive updates in the same 0..MaximalTime by
                // 0..MaximalPressure frame instead of autoscaling.
                plot.SetAxisLimits(0,model.MaximalTime,0, model.MaximalPressure); 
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
            // Skips the SizeChanged raised inside InitializeComponent, which comes before plot is
            // created.
            if (plot != null && chart != null)
            {
                plot.Resize(chart.Width, chart.Height);
                Render();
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
            this.chart.Size = new System.Drawing.Size(829, 656);
            this.chart.TabIndex = 0;
            this.chart.TabStop = false;
            this.chart.SizeChanged += new System.EventHandler(this.Chart_SizeChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chart);
            this.Name = "AlgometryStimulusRatingControl";
            this.Size = new System.Drawing.Size(829, 656);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
