/*
 * Draws stimulation pressure over time in the upper half of one PictureBox and the VAS rating over
 * time in the lower half, and writes each recorded rating as a text label on the pressure plot.
 * ResizePlots computes the layout only in the constructor and when the PictureBox is resized. Data
 * changes run UpdatePlots, which rebuilds the pressure plot, then the VAS plot and the rating
 * labels, and renders both into one composite bitmap.
 */
using LabBench.Runner.ViewModel.Tests.Algometry;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LabBench.Runner.Controls.Algometry
{
    public class AlgometryTemporalSummationControl : UserControl
    {
        private readonly PropertyBinder<AlgometryTemporalSummationViewModel> binder;
        private readonly ScottPlot.Plot forcePlot;
        private readonly ScottPlot.Plot vasPlot;
        private readonly AlgometryTemporalSummationViewModel model;

        private System.Drawing.Rectangle forcePosition;
        private System.Drawing.Rectangle vasPosition;
        private System.Windows.Forms.PictureBox chart;
        private System.ComponentModel.IContainer components = null;

        public AlgometryTemporalSummationControl(AlgometryTemporalSummationViewModel model)
        {
            InitializeComponent();

            this.model = model;

            // The provisional 800 by 600 size is replaced at once by ResizePlots, which splits
            // chart into two halves.
            forcePlot = new ScottPlot.Plot(800, 600);
            vasPlot = new ScottPlot.Plot(800, 600);

            ResizePlots();

            Render();

            binder = new PropertyBinder<AlgometryTemporalSummationViewModel>(model, this);

            binder.Bind(nameof(model.Data), () => UpdatePlots());
        }

        private void UpdatePlots()
        {
            // Order matters: UpdateForce clears forcePlot, and UpdateVAS then adds the rating
            // labels to forcePlot, so swapping these calls would erase the labels.
            UpdateForce();
            UpdateVAS();
            Render();
        }

        private void UpdateForce()
        {
            if (forcePlot != null)
            {
                forcePlot.Clear();
                forcePlot.Title(model.Name, bold: true);

                // Stimulation

                if (model.Data.StimulationPressure.Count > 0)
                {
                    forcePlot.AddScatter(model.Data.Time.ToArray(), model.Data.StimulationPressure.ToArray(), System.Drawing.Color.Red, lineWidth: 1.0F, markerSize: 0.0F, markerShape: MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: $"({model.StimulatingCuffs})");
                }

                // AXIS

                forcePlot.Legend(location: Alignment.UpperLeft);
                forcePlot.YLabel($"Pressure [kPa]");
                forcePlot.Grid(lineStyle: LineStyle.Dot);
                forcePlot.Frame(top: false, right: false);

                // The fixed time range matches the VAS plot's 0..MaximalTime, so both halves line
                // up in time.
                forcePlot.SetAxisLimits(0, model.MaximalTime, 0, model.MaximalPressure);
            }
        }
        private void UpdateVAS()
        {
            if (vasPlot != null)
            {
                vasPlot.Clear();

                // VAS

                if (model.Data.VAS != null)
                {
                    // VAS may be null here; null and empty both skip the trace without error.
                    if (model.Data.VAS.Count > 0)
                    {
                        vasPlot.AddScatter(model.Data.Time.ToArray(), model.Data.VAS.ToArray(), System.Drawing.Color.Blue, lineWidth: 1.0F, markerSize: 0.0F, markerShape: MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: "VAS");
                    }
                }

                // Ratings


                if (model.Data.Responses != null)
                {
                    // The index i is used as the stimulus number when placing each label in time.
                    for (var i = 0; i < model.Data.Responses.Count; i++)
                    {
                        var response = model.Data.Responses[i]; 

                        // NaN marks a stimulus without a rating, and it gets no label.
                        if (!double.IsNaN(response))
                        {
                            // The label goes on forcePlot at time Period * i and at half the
                            // Stimulus value on the pressure axis; for example, Period 3, i = 2,
                            // Stimulus 40 and response 4.567 give "4.57cm" at (6, 20).
                            var label = forcePlot.AddText($"{response:0.00cm}", model.Data.Period * i, model.Data.Stimulus / 2.0, 12.0F, System.Drawing.Color.Black);
                            label.Alignment = Alignment.MiddleLeft;
                        }
                    }
                }

                // AXIS

                vasPlot.SetAxisLimits(0, model.MaximalTime, 0, 10);
                // The limits just above fix VAS at 0 to 10 cm over the same time range as the
                // force plot.
                vasPlot.YLabel($"VAS [cm]");
                vasPlot.XLabel($"Time [s]");
                vasPlot.Grid(lineStyle: LineStyle.Dot);
                vasPlot.Frame(top: false, right: false);
            }
        }
        private void Render()
        {
            if (model != null)
            {
                try
                {
                    // A new composite bitmap is made on every render and handed to chart; the two
                    // plot bitmaps are disposed by their using declarations.
                    System.Drawing.Bitmap image = new System.Drawing.Bitmap(chart.Width, chart.Height);
                    using System.Drawing.Bitmap force = forcePlot.Render();
                    using System.Drawing.Bitmap vas = vasPlot.Render();
                    image.Insert(force, forcePosition);
                    image.Insert(vas, vasPosition);
                    chart.Image?.Dispose();
                    chart.Image = image;
                }
                catch (Exception exception)
                {
                    LabBench.Interface.Log.Debug(exception.Message);
                }
            }
        }
        private void ResizePlots()
        {
            if (model != null)
            {
                try
                {
                    // For example, a 684 by 646 chart gives (0,0,684,323) for the force plot and
                    // (0,323,684,323) for the VAS plot.
                    forcePosition = new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height / 2);
                    vasPosition = new System.Drawing.Rectangle(0, chart.Height / 2, chart.Width, chart.Height / 2);
                    forcePlot.Resize(forcePosition.Width, forcePosition.Height);
                    vasPlot.Resize(vasPosition.Width, vasPosition.Height);
                }
                catch (Exception exception)
                {
                    LabBench.Interface.Log.Debug(exception.Message);
                }
            }
        }

        private void Chart_SizeChanged(object sender, EventArgs e)
        {
            // ResizePlots and Render both check model, which is set only after
            // InitializeComponent, so resize events raised during InitializeComponent are ignored.
            ResizePlots();
            Render();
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
            this.chart.Size = new System.Drawing.Size(684, 646);
            this.chart.TabIndex = 0;
            this.chart.TabStop = false;
            this.chart.SizeChanged += new System.EventHandler(this.Chart_SizeChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chart);
            this.Name = "AlgometryTemporalSummationControl";
            this.Size = new System.Drawing.Size(684, 646);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
