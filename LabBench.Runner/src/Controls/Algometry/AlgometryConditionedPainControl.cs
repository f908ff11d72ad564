using AForge;
using LabBench.Interface;
using LabBench.Runner.ViewModel.Tests.Algometry;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace LabBench.Runner.Controls.Algometry
{
    public partial class AlgometryConditionedPainControl : UserControl
    {
        #region Private members

        private readonly PropertyBinder<AlgometryConditionedPainViewModel> binder;
        private readonly Plot forcePlot;
        private readonly Plot vasPlot;

        private readonly AlgometryConditionedPainViewModel model;
        /// <summary>
        /// Target areas for the two plot images: the top and bottom halves of the picture box, set
        /// by ResizePlots.
        /// </summary>
        private Rectangle forcePosition, vasPosition;

        #endregion

        public AlgometryConditionedPainControl(AlgometryConditionedPainViewModel model)
        {            
            InitializeComponent();

            this.model = model;
            this.forcePlot = new Plot(800, 600);
            this.vasPlot = new Plot(800, 600);

            // The rectangles are filled here so that the first Render, which comes before any
            // data, already has somewhere to place both panels.
            this.ResizePlots();
            this.Render();

            this.binder = new PropertyBinder<AlgometryConditionedPainViewModel>(model, this);            
            // The redraw runs only when Data changes. Resizing re-renders the current plots
            // without rebuilding them.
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
                // Clearing removes the series and threshold lines from the last update, so every
                // Data change redraws the full picture.
                this.forcePlot.Clear();
                this.forcePlot.Title(this.model.Name, true);

                if (this.model.Data.StimulationPressure.Count > 0)
                {                    
                    this.forcePlot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.StimulationPressure.ToArray(), System.Drawing.Color.Red, 1, 0, MarkerShape.filledCircle,
                        LineStyle.Solid, $"({this.model.StimulatingCuffs})");

                    // The conditioning trace uses the same Time array, so ConditioningPressure
                    // must hold one sample per time point. It is drawn only when stimulation
                    // samples exist.
                    this.forcePlot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.ConditioningPressure.ToArray(), Color.Green, 1, 0, MarkerShape.filledCircle,
                        LineStyle.Solid, $"({this.model.ConditioningCuffs})");
                }

                // A PDT of zero or below counts as not yet found, so no line or label is drawn for
                // it.
                if (this.model.Data.PDT > 0)
                {
                    this.forcePlot.AddHorizontalLine(this.model.Data.PDT, Color.Red, 1, LineStyle.Dash);
                    // The PDT label is anchored at its lower-left corner at x 0, so it sits just
                    // above the line on the left. For example, 23.46 shows as "PDT (23.5kPa)".
                    Text pdt = this.forcePlot.AddText($"PDT ({this.model.Data.PDT:0.0}kPa)", 0, this.model.Data.PDT, size: 12, Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                if (this.model.Data.PTT > 0)
                {
                    this.forcePlot.AddHorizontalLine(this.model.Data.PTT, Color.Red, 1, LineStyle.Dash);
                    // The PTT label is anchored at its upper-right corner at MaximalTime, so it
                    // hangs below the line on the right and does not collide with the PDT label
                    // when the two thresholds are close.
                    Text ptt = this.forcePlot.AddText($"PTT ({this.model.Data.PTT:0.0}kPa)", this.model.MaximalTime, this.model.Data.PTT, size: 12, Color.Black);
                    ptt.Alignment = Alignment.UpperRight;
                }
                
                this.forcePlot.Legend(true, Alignment.UpperLeft);
                this.forcePlot.YLabel($"Pressure [kPa]");
                this.forcePlot.Grid(null, default, LineStyle.Dot);
                this.forcePlot.Frame(null, default, default, false, default, false);
                // The axis limits are fixed at 0 to MaximalTime and 0 to MaximalPressure, so
                // threshold lines above MaximalPressure are not visible.
                this.forcePlot.SetAxisLimits(0, this.model.MaximalTime, 0, this.model.MaximalPressure);
            }
        }

        private void UpdateVAS()
        {
            if (this.vasPlot != default)
            {
                this.vasPlot.Clear();

                if (this.model.Data.VAS.Count > 0)
                {
                    this.vasPlot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.VAS.ToArray(), Color.Blue, 1, 0, MarkerShape.filledCircle,
                        LineStyle.Solid, "VAS");
                }

                // VASPDT is drawn only when positive, as a dashed blue line at that rating on the
                // 0 to 10 scale.
                if (this.model.Data.VASPDT > 0)
                {
                    this.vasPlot.AddHorizontalLine(this.model.Data.VASPDT, Color.Blue, 1, LineStyle.Dash);
                    Text pdt = this.vasPlot.AddText($"VAS (PDT)", 0, this.model.Data.VASPDT, size: 12, Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                // The VAS panel shares the time range of the pressure panel so the two line up. It
                // alone carries the time axis label because it is the bottom panel.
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
                    // If the box is collapsed to zero size, this constructor throws. The catch
                    // only logs it, and the last good image stays on screen.
                    var bitmap = new Bitmap(this.chart.Width, this.chart.Height);
                    using var first = this.forcePlot.Render(false);
                    using var second = this.vasPlot.Render(false);
                    bitmap.Insert(first, this.forcePosition);
                    bitmap.Insert(second, this.vasPosition);

                    // The previous bitmap is disposed when it is replaced, so repeated redraws do
                    // not build up images.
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
                    // Integer halving of the height: a 694×596 box gives two 694×298 panels, the
                    // second starting at y 298.
                    this.forcePosition = new Rectangle(0, 0, chart.Width, chart.Height / 2);
                    this.vasPosition = new Rectangle(0, chart.Height / 2, chart.Width, chart.Height / 2);

                    this.forcePlot.Resize(this.forcePosition.Width, this.forcePosition.Height);
                    this.vasPlot.Resize(this.vasPosition.Width, this.vasPosition.Height);
                }
                catch(Exception ex)
                {
                    Log.Debug(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs whenever the docked picture box changes size, keeping both panels matched to its
        /// new halves.
        /// </summary>
        private void Chart_SizeChanged(object sender, EventArgs e)
        {
            this.ResizePlots();
            this.Render();
        }        
    }
}
