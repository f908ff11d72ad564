/*
 * Shows a live two-panel chart of an arbitrary temporal summation run. The upper panel has cuff
 * pressure over time with a rating label for each stimulus, and the lower panel has the VAS trace.
 * When Data changes, the binder calls UpdatePlots, which rebuilds both ScottPlot plots from
 * scratch and then composites them into one bitmap in the picture box. ResizePlots must fill
 * forcePosition and vasPosition before Render reads them, so every path resizes before it renders.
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
    public partial class AlgometryArbitraryTemporalSummationControl : UserControl
    {
        #region Private members

        private readonly PropertyBinder<AlgometryArbitraryTemporalSummationViewModel> binder;
        private readonly Plot forcePlot;
        private readonly Plot vasPlot;

        private readonly AlgometryArbitraryTemporalSummationViewModel model;
        /// <summary>
        /// Upper and lower halves of the picture box, set by ResizePlots and used by Render as the
        /// target area for each plot image.
        /// </summary>
        private Rectangle forcePosition, vasPosition;

        #endregion

        public AlgometryArbitraryTemporalSummationControl(AlgometryArbitraryTemporalSummationViewModel model)
        {            
            InitializeComponent();

            this.model = model;
            this.forcePlot = new Plot(800, 600);
            this.vasPlot = new Plot(800, 600);

            // The resize has to run first because Render places the plot images into the
            // rectangles that ResizePlots sets.
            this.ResizePlots();
            this.Render();

            this.binder = new PropertyBinder<AlgometryArbitraryTemporalSummationViewModel>(model, this);            
            // Only Data is bound here, so changes to values such as MaximalTime appear when Data
            // next changes.
            this.binder.Bind(nameof(model.Data), new System.Action(() => this.UpdatePlots()));
        }

        private void UpdatePlots()
        {
            this.UpdateForce();
            this.UpdateVAS();
            this.Render();
        }

        private void UpdateForce()
        {
            if (this.forcePlot != default)
            {
                // Clearing drops everything added by the previous update, so each call redraws the
                // full series rather than appending to it.
                this.forcePlot.Clear();
                this.forcePlot.Title(this.model.Name, true);

                if (this.model.Data.StimulationPressure != default && this.model.Data.StimulationPressure.Count > 0)
                {                    
                    this.forcePlot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.StimulationPressure.ToArray(),
                        System.Drawing.Color.Red, 1, 0, MarkerShape.filledCircle, LineStyle.Solid, $"({this.model.StimulatingCuffs})");
                }

                if (this.model.Data.Responses != default)
                {
                    // Responses, ResponseLocation and Stimulus share the index i, so the last two
                    // need at least as many entries as Responses.
                    for (int i = 0; i < this.model.Data.Responses.Count; i++)
                    {
                        var response = this.model.Data.Responses[i];
                        if (!double.IsNaN(response))
                        {
                            // The label is placed at the response location and halfway up the
                            // stimulus. For example, a 40 kPa stimulus with a rating of 3.456
                            // shows "3.46cm" at 20 kPa, because the letters c and m in the format
                            // string are printed as they stand.
                            var label = this.forcePlot.AddText($"{response:0.00cm}", this.model.Data.ResponseLocation[i], this.model.Data.Stimulus[i] / 2.0, 12,
                                Color.Black);
                            label.Alignment = Alignment.MiddleLeft;
                        }
                    }
                }
                
                this.forcePlot.Legend(true, Alignment.UpperLeft);
                this.forcePlot.YLabel($"Pressure [kPa]");
                this.forcePlot.Grid(null, default, LineStyle.Dot);
                this.forcePlot.Frame(null, default, default, false, default, false);
                // Fixed limits stop the axes from rescaling as samples arrive, so the trace grows
                // across a stable view.
                this.forcePlot.SetAxisLimits(0, this.model.MaximalTime, 0, this.model.MaximalPressure);
            }
        }

        private void UpdateVAS()
        {
            if (this.vasPlot != default)
            {
                this.vasPlot.Clear();

                if (this.model.Data.VAS != default && this.model.Data.VAS.Count > 0)
                {
                    this.vasPlot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.VAS.ToArray(), Color.Blue, 1, 0, MarkerShape.filledCircle,
                        LineStyle.Solid, "VAS");
                }

                this.vasPlot.SetAxisLimits(0, this.model.MaximalTime, 0, 10);
                this.vasPlot.YLabel($"VAS [cm]");
                this.vasPlot.XLabel($"Time [s]");
                this.vasPlot.Grid(null, default, LineStyle.Dot);
                this.vasPlot.Frame(null, default, default, false, default, false);
            }
        }

        private void Render()
        {
            if (this.model != default)
            {
                try
                {
                    // A picture box with zero width or height makes this Bitmap constructor throw.
                    // The catch logs that and keeps the previous image.
                    var bitmap = new Bitmap(this.chart.Width, this.chart.Height);
                    using var first = this.forcePlot.Render(false);
                    using var second = this.vasPlot.Render(false);
                    bitmap.Insert(first, this.forcePosition);
                    bitmap.Insert(second, this.vasPosition);

                    // The old image is released before it is replaced. The two plot renders are
                    // disposed by their using declarations after they have been copied.
                    this.chart.Image?.Dispose();
                    this.chart.Image = bitmap;
                }
                catch (Exception ex)
                {
                    Log.Debug(ex.Message);
                }
            }
        }

        private void ResizePlots()
        {
            if (this.model != default)
            {
                try
                {
                    // Halving uses integer division, so a 792×685 box gives two 792×342 panels at
                    // y 0 and y 342, with the last row left unused.
                    this.forcePosition = new Rectangle(0, 0, chart.Width, chart.Height / 2);
                    this.vasPosition = new Rectangle(0, chart.Height / 2, chart.Width, chart.Height / 2);

                    this.forcePlot.Resize(this.forcePosition.Width, this.forcePosition.Height);
                    this.vasPlot.Resize(this.vasPosition.Width, this.vasPosition.Height);
                }
                catch (Exception ex)
                {
                    Log.Debug(ex.Message);
                }
            }
        }

        private void Chart_SizeChanged(object sender, EventArgs e)
        {
            this.ResizePlots();
            this.Render();
        }        
    }
}
