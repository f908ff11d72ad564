/*
 * Shows two stacked ScottPlot charts in one PictureBox. The top half holds stimulation pressure
 * with PDT and PTT lines, and the bottom half holds the VAS rating over the same time range. Each
 * plot renders to its own bitmap, and the two are combined into one chart-sized bitmap at
 * rectangles that ResizePlots derives from the PictureBox size. Changes to the model's Data
 * property run UpdatePlots, which recomputes the layout, rebuilds both plots and renders. A resize
 * of the PictureBox recomputes the layout and renders.
 */
using LabBench.Runner.ViewModel.Tests.Algometry;
using ScottPlot;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LabBench.Runner.Controls.Algometry
{
    public class AlgometryStimulusResponseControl : UserControl
    {
        private readonly PropertyBinder<AlgometryStimulusResponseViewModel> binder;
        private readonly ScottPlot.Plot forcePlot;
        private readonly ScottPlot.Plot vasPlot;
        private readonly AlgometryStimulusResponseViewModel model;

        /// <summary>
        /// Upper half of chart for the force plot; vasPosition is the lower half, and ResizePlots
        /// recomputes both together.
        /// </summary>
        private Rectangle forcePosition;
        private Rectangle vasPosition;
        private System.Windows.Forms.PictureBox chart;
        private System.ComponentModel.IContainer components = null;

        public AlgometryStimulusResponseControl(AlgometryStimulusResponseViewModel model)
        {
            InitializeComponent();

            this.model = model;

            // The 800 by 600 size is provisional; ResizePlots right after resizes both plots to
            // their halves of chart.
            forcePlot = new ScottPlot.Plot(800,600);
            vasPlot = new ScottPlot.Plot(800, 600);

            ResizePlots();

            Render();

            binder = new PropertyBinder<AlgometryStimulusResponseViewModel>(model, this);

            binder.Bind(nameof(model.Data), () => UpdatePlots());
        }

        private void UpdatePlots()
        {
            // The layout is recomputed on every data update as well as on resize.
            ResizePlots();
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

                // PDT

                if (model.Data.PDT > 0)
                {
                    // PDT is a pressure in kPa; zero or less draws nothing.
                    forcePlot.AddHorizontalLine(model.Data.PDT, System.Drawing.Color.Red, 1.0F, LineStyle.Dash);
                    var pdt = forcePlot.AddText($"PDT ({model.Data.PDT:0.0}kPa)", 0.0, model.Data.PDT, 12.0F, System.Drawing.Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                // PTT

                if (model.Data.PTT > 0)
                {
                    forcePlot.AddHorizontalLine(model.Data.PTT, System.Drawing.Color.Red, 1.0F, LineStyle.Dash);
                    // Anchored at the right edge, x = MaximalTime, with UpperRight alignment, so
                    // the PTT label stays clear of the PDT label at x = 0.
                    var ptt = forcePlot.AddText($"PTT ({model.Data.PTT:0.0}kPa)", model.MaximalTime, model.Data.PTT, 12.0F, System.Drawing.Color.Black);
                    ptt.Alignment = Alignment.UpperRight;
                }

                // There is no XLabel here; the VAS plot directly below carries the "Time [s]"
                // label for both halves.
                forcePlot.Legend(location: Alignment.UpperLeft);
                forcePlot.YLabel($"Pressure [kPa]");
                forcePlot.Grid(lineStyle: LineStyle.Dot);
                forcePlot.Frame(top: false, right: false);

               forcePlot.SetAxisLimits(0, model.MaximalTime, 0, model.MaximalPressure);
            }
        }
        private void UpdateVAS()
        {
            if (vasPlot != null)
            {
                // Cleared on each call, so the VAS trace and marker are rebuilt rather than
                // accumulated.
                vasPlot.Clear();

                // VAS

                if (model.Data.VAS.Count > 0)
                {
                    vasPlot.AddScatter(model.Data.Time.ToArray(), model.Data.VAS.ToArray(), System.Drawing.Color.Blue, lineWidth: 1.0F, markerSize: 0.0F, markerShape: MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: "VAS");
                }

                // VAS PDT

                if (model.Data.VASPDT > 0)
                {
                    // VASPDT is a VAS value in cm on the lower plot; zero or less draws nothing.
                    vasPlot.AddHorizontalLine(model.Data.VASPDT, System.Drawing.Color.Blue, 1.0F, LineStyle.Dash);
                    var pdt = vasPlot.AddText($"VAS (PDT)", 0.0, model.Data.VASPDT, 12.0F, System.Drawing.Color.Black);
                    pdt.Alignment = Alignment.LowerLeft;
                }

                // AXIS

                vasPlot.SetAxisLimits(0, model.MaximalTime, 0, 10);
                // The limits just above fix the VAS range at 0 to 10 cm and share 0 to MaximalTime
                // with the force plot, so both halves line up in time.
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
                    // A new composite bitmap is made on every render, and chart owns it
                    // afterwards; the two plot bitmaps are disposed at the end of the try block by
                    // their using declarations.
                    Bitmap image = new Bitmap(chart.Width, chart.Height);
                    using Bitmap force = forcePlot.Render();
                    using Bitmap vas = vasPlot.Render();
                    // Each plot bitmap goes to the rectangle from ResizePlots, so these rectangles
                    // must match the sizes the plots were resized to.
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
                    // For example, a 710 by 574 chart gives (0,0,710,287) and (0,287,710,287);
                    // with an odd height such as 575 both halves are 287 and the bottom pixel row
                    // stays blank.
                    forcePosition = new Rectangle(0, 0, chart.Width, chart.Height / 2);
                    vasPosition = new Rectangle(0, chart.Height / 2, chart.Width, chart.Height / 2);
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
            // No plot null check is needed here: ResizePlots and Render both check model, which is
            // set only after InitializeComponent, so a SizeChanged raised during
            // InitializeComponent does nothing.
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
            this.chart.Size = new System.Drawing.Size(710, 574);
            this.chart.TabIndex = 1;
            this.chart.TabStop = false;
            this.chart.SizeChanged += new System.EventHandler(this.Chart_SizeChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chart);
            this.DoubleBuffered = true;
            this.Name = "AlgometryStimulusResponseControl";
            this.Size = new System.Drawing.Size(710, 574);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
