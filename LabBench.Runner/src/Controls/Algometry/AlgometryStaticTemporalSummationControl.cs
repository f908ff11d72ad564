/*
 * Shows a live two-panel chart of a static temporal summation run: the stimulating cuff pressure
 * over time on top and the VAS trace below. A change of Data makes the binder call UpdatePlots,
 * which rebuilds both ScottPlot plots and then composites them into one bitmap for the picture
 * box. ResizePlots keeps forcePosition and vasPosition as the halves of the box, and Render must
 * not run before them. For that reason the constructor and the resize handler both call
 * ResizePlots first.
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
    public partial class AlgometryStaticTemporalSummationControl : UserControl
    {
        #region Private members

        private readonly PropertyBinder<AlgometryStaticTemporalSummationViewModel> binder;
        private readonly Plot forcePlot;
        private readonly Plot vasPlot;

        private readonly AlgometryStaticTemporalSummationViewModel model;
        /// <summary>
        /// Top and bottom halves of the picture box, where Render places the pressure and VAS
        /// images.
        /// </summary>
        private Rectangle forcePosition, vasPosition;

        #endregion

        public AlgometryStaticTemporalSummationControl(AlgometryStaticTemporalSummationViewModel model)
        {            
            InitializeComponent();

            this.model = model;
            this.forcePlot = new Plot(800, 600);
            this.vasPlot = new Plot(800, 600);

            // The halves are computed before the first render, which draws empty panels until data
            // arrives.
            this.ResizePlots();
            this.Render();

            this.binder = new PropertyBinder<AlgometryStaticTemporalSummationViewModel>(model, this);            
            // Only Data is bound, so other settings in the view model take effect at the next Data
            // change.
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
                // Clearing removes the previous traces so the whole series is redrawn on every
                // update.
                this.forcePlot.Clear();
                this.forcePlot.Title(this.model.Name, true);

                // With no samples yet, only the title, legend and axes are drawn.
                if (this.model.Data.StimulationPressure.Count > 0)
                {                    
                    this.forcePlot.AddScatter(this.model.Data.Time.ToArray(), this.model.Data.StimulationPressure.ToArray(), System.Drawing.Color.Red, 1, 0, MarkerShape.filledCircle,
                        LineStyle.Solid, $"({this.model.StimulatingCuffs})");
                }
                
                this.forcePlot.Legend(true, Alignment.UpperLeft);
                this.forcePlot.YLabel($"Pressure [kPa]");
                this.forcePlot.Grid(null, default, LineStyle.Dot);
                this.forcePlot.Frame(null, default, default, false, default, false);
                // Fixed axes keep the view steady as samples arrive. Pressure above
                // MaximalPressure or time past MaximalTime falls outside the view.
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
                
                // VAS uses a fixed 0 to 10 cm scale and the same time range as the pressure panel
                // so the two panels stay aligned. Only this bottom panel shows the time label.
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
                    // A zero-size picture box makes this constructor throw. The exception is
                    // logged, and the previous image stays.
                    var bitmap = new Bitmap(this.chart.Width, this.chart.Height);
                    using var first = this.forcePlot.Render(false);
                    using var second = this.vasPlot.Render(false);
                    bitmap.Insert(first, this.forcePosition);
                    bitmap.Insert(second, this.vasPosition);

                    // The previous image is disposed when it is replaced. The two plot renders are
                    // disposed by their using declarations after being inserted.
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
                    // Integer halving: a 752×677 box gives two 752×338 panels at y 0 and y 338,
                    // with one row left over at the bottom.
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

        /// <summary>
        /// Runs on each size change of the docked picture box and re-renders the existing plots at
        /// the new size.
        /// </summary>
        private void Chart_SizeChanged(object sender, EventArgs e)
        {
            this.ResizePlots();
            this.Render();
        }        
    }
}
