/*
 * Draws the threshold estimation as a ScottPlot chart in a picture box, with a status line above
 * it. Render rebuilds the whole plot from the view model's series and test point and swaps in a
 * new bitmap, while UpdateStatus rewrites the line. The binder calls them on model changes, and
 * resizing the chart also redraws.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LabBench.Runner.ViewModel.Tests.Psychophysics;
using ScottPlot;

namespace LabBench.Runner.Controls.Psychophysics
{
    /// <summary>
    /// The intensity of every trial over time, one curve per channel, with the next test point
    /// marked, the active channel and its number of points. View only.
    /// </summary>
    public class ThresholdEstimationControl : UserControl
    {
        private readonly ThresholdEstimationViewModel model;
        private readonly PropertyBinder<ThresholdEstimationViewModel> binder;
        private readonly ColorScheme colors = new ColorScheme();
        private readonly PictureBox chart = new PictureBox { Dock = DockStyle.Fill };
        private readonly Label status = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly Plot plot;

        public ThresholdEstimationControl(ThresholdEstimationViewModel model)
        {
            this.model = model;
            Controls.Add(chart);
            Controls.Add(status);
            // The plot needs a size of at least one pixel, and the chart may still be 0 by 0
            // before layout.
            plot = new Plot(Math.Max(1, chart.Width), Math.Max(1, chart.Height));
            chart.SizeChanged += (s, e) => Render();

            binder = new PropertyBinder<ThresholdEstimationViewModel>(model, this);
            binder.Bind(nameof(model.Series), Render);
            binder.Bind(nameof(model.ActiveChannel), UpdateStatus);
            binder.Bind(nameof(model.ChannelStatus), UpdateStatus);
            UpdateStatus();
            Render();
        }

        private void UpdateStatus() => status.Text = $"Active channel: {model.ActiveChannel}   {model.ChannelStatus}";

        private void Render()
        {
            plot.Clear();
            plot.Title(model.Name, bold: true);
            plot.XLabel("Time [s]");
            plot.YLabel("Intensity");

            // Series without points are left out of both the chart and its legend.
            foreach (var series in model.Series.Where(s => s.Data.Count > 0))
            {
                // Colors are looked up by the series ID, not by its position in the list.
                plot.AddScatter(series.Data.Select(p => p.X).ToArray(), series.Data.Select(p => p.Y).ToArray(), colors[series.ID], label: series.Name);
            }

            if (model.TestPoint != null)
            {
                // A line width of 0 draws the test point as a lone marker.
                plot.AddScatter(new[] { model.TestPoint.X }, new[] { model.TestPoint.Y }, Color.Red, lineWidth: 0, markerSize: 9, label: "Test point");
            }

            plot.Legend(true, Alignment.UpperLeft);
            plot.Frame(right: false, top: false);
            plot.Resize(Math.Max(1, chart.Width), Math.Max(1, chart.Height));
            var image = plot.Render();
            // Each render makes a new bitmap, so the one shown before is disposed.
            chart.Image?.Dispose();
            chart.Image = image;
        }
    }
}
