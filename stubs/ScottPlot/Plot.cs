// Stand-in for ScottPlot 4 (Plot), which is not served on NuGet here; written from its callers in
// LabBench.Runner (the algometry and electrophysiology controls), holding only the members they
// call. It draws the plotted series into a bitmap with System.Drawing: title, axis labels, tick
// labels, grid, frame, legend, and the series clipped to the axis limits.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ScottPlot.Plottable;

namespace ScottPlot
{
    /// <summary>
    /// Draws the held series into a new bitmap with System.Drawing, fitting each axis without set
    /// limits to the finite data and placing the title, labels, ticks, grid, frame and legend
    /// around the data area. Settings and series stay between renders, and the axes of the last
    /// render are kept for GetCoordinateX. MarkerShape here has a single value, unlike ScottPlot 4,
    /// which offers many marker shapes.
    /// </summary>
    public enum MarkerShape { filledCircle }

    /// <summary>
    /// Only three line styles exist in this stub; ScottPlot 4 also has None, DashDot and
    /// DashDotDot.
    /// </summary>
    public enum LineStyle { Solid, Dash, Dot }

    /// <summary>
    /// Five alignments exist in this stub; ScottPlot 4 also has the center positions, such as
    /// UpperCenter, MiddleCenter and LowerCenter.
    /// </summary>
    public enum Alignment { UpperLeft, UpperRight, MiddleLeft, LowerLeft, LowerRight }

    /// <summary>
    /// A plot of a given pixel size. Axes without limits set by SetAxisLimits fit the data.
    /// </summary>
    public class Plot
    {
        private readonly List<IPlottable> plottables = new List<IPlottable>();
        private int width, height;
        private string title, xLabel, yLabel;
        private bool titleBold = true;
        private bool legend;
        private Alignment legendLocation = Alignment.LowerRight;
        private bool grid = true;
        private Color gridColor = Color.FromArgb(220, 220, 220);
        private LineStyle gridStyle = LineStyle.Solid;
        private Color frameColor = Color.Black;
        private bool frameLeft = true, frameRight = true, frameBottom = true, frameTop = true;
        private double? xMin, xMax, yMin, yMax;
        private Axes last;

        public Plot(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>Removes the series; labels, limits and settings stay.</summary>
        public void Clear() => plottables.Clear();

        public void Resize(float width, float height)
        {
            this.width = Math.Max(1, (int)width);
            this.height = Math.Max(1, (int)height);
        }

        public void Title(string label, bool? bold = null)
        {
            title = label;
            titleBold = bold ?? titleBold;
        }

        public void XLabel(string label) => xLabel = label;

        public void YLabel(string label) => yLabel = label;

        /// <summary>
        /// A null color gives blue for every scatter in this stub, while ScottPlot 4 takes the next
        /// color of the plot's palette.
        /// </summary>
        public ScatterPlot AddScatter(double[] xs, double[] ys, Color? color = null, float lineWidth = 1, float markerSize = 5,
            MarkerShape markerShape = MarkerShape.filledCircle, LineStyle lineStyle = LineStyle.Solid, string label = null) =>
            Add(new ScatterPlot(xs, ys)
            {
                Color = color ?? Color.Blue,
                LineWidth = lineWidth,
                MarkerSize = markerSize,
                LineStyle = lineStyle,
                Label = label
            });

        /// <summary>Sample i is drawn at x = OffsetX + i / sampleRate.</summary>
        public SignalPlot AddSignal(double[] ys, double sampleRate) => Add(new SignalPlot(ys, sampleRate));

        public HLine AddHorizontalLine(double y, Color? color = null, float width = 1, LineStyle style = LineStyle.Solid) =>
            Add(new HLine { Y = y, Color = color ?? Color.Black, LineWidth = width, LineStyle = style });

        public VLine AddVerticalLine(double x, Color? color = null, float width = 1, LineStyle style = LineStyle.Solid) =>
            Add(new VLine { X = x, Color = color ?? Color.Black, LineWidth = width, LineStyle = style });

        /// <summary>Shades the x range from xMin to xMax over the full height.</summary>
        public HSpan AddHorizontalSpan(double xMin, double xMax, Color? color = null) =>
            Add(new HSpan { X1 = xMin, X2 = xMax, Color = color ?? Color.FromArgb(50, Color.Red) });

        public Text AddText(string label, double x, double y, float size = 12, Color? color = null) =>
            Add(new Text { Label = label, X = x, Y = y, FontSize = size, Color = color ?? Color.Black });

        public void Legend(bool enable = true, Alignment? location = null)
        {
            legend = enable;
            legendLocation = location ?? legendLocation;
        }

        public void Grid(bool? enable = null, Color? color = null, LineStyle? lineStyle = null)
        {
            grid = enable ?? grid;
            gridColor = color ?? gridColor;
            gridStyle = lineStyle ?? gridStyle;
        }

        /// <summary><paramref name="visible"/> sets all four sides; the side arguments override it.</summary>
        public void Frame(bool? visible = null, Color? color = null, bool? left = null, bool? right = null, bool? bottom = null, bool? top = null)
        {
            frameColor = color ?? frameColor;
            frameLeft = left ?? visible ?? frameLeft;
            frameRight = right ?? visible ?? frameRight;
            frameBottom = bottom ?? visible ?? frameBottom;
            frameTop = top ?? visible ?? frameTop;
        }

        /// <summary>A null limit leaves that limit as it was (fitted to the data if never set).</summary>
        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null)
        {
            this.xMin = xMin ?? this.xMin;
            this.xMax = xMax ?? this.xMax;
            this.yMin = yMin ?? this.yMin;
            this.yMax = yMax ?? this.yMax;
        }

        /// <summary>Maps a pixel column to x through the axes of the last render.</summary>
        public double GetCoordinateX(float pixelX)
        {
            var axes = last ?? Layout();
            return axes.XMin + (pixelX - axes.Area.Left) / axes.Area.Width * (axes.XMax - axes.XMin);
        }

        /// <summary>Returns a new bitmap of the plot's size.</summary>
        public Bitmap Render(bool lowQuality = false)
        {
            var axes = last = Layout();
            var area = axes.Area;
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel))
            using (var titleFont = new Font(FontFamily.GenericSansSerif, 16, titleBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            {
                g.SmoothingMode = lowQuality ? SmoothingMode.None : SmoothingMode.AntiAlias;
                g.Clear(Color.White);

                double xStep = TickStep(axes.XMax - axes.XMin, area.Width), yStep = TickStep(axes.YMax - axes.YMin, area.Height);
                using (var gridPen = MakePen(gridColor, 1, gridStyle))
                {
                    foreach (var x in Ticks(axes.XMin, axes.XMax, xStep))
                    {
                        float px = axes.PixelX(x);
                        if (grid) g.DrawLine(gridPen, px, area.Top, px, area.Bottom);
                        var text = Format(x, xStep);
                        g.DrawString(text, font, Brushes.Black, px - g.MeasureString(text, font).Width / 2, area.Bottom + 3);
                    }
                    foreach (var y in Ticks(axes.YMin, axes.YMax, yStep))
                    {
                        float py = axes.PixelY(y);
                        if (grid) g.DrawLine(gridPen, area.Left, py, area.Right, py);
                        var text = Format(y, yStep);
                        var size = g.MeasureString(text, font);
                        g.DrawString(text, font, Brushes.Black, area.Left - size.Width - 3, py - size.Height / 2);
                    }
                }

                g.SetClip(area);
                foreach (var p in plottables)
                {
                    p.Render(g, axes);
                }
                g.ResetClip();

                using (var framePen = new Pen(frameColor))
                {
                    if (frameLeft) g.DrawLine(framePen, area.Left, area.Top, area.Left, area.Bottom);
                    if (frameRight) g.DrawLine(framePen, area.Right, area.Top, area.Right, area.Bottom);
                    if (frameBottom) g.DrawLine(framePen, area.Left, area.Bottom, area.Right, area.Bottom);
                    if (frameTop) g.DrawLine(framePen, area.Left, area.Top, area.Right, area.Top);
                }

                if (!string.IsNullOrEmpty(title))
                {
                    var size = g.MeasureString(title, titleFont);
                    g.DrawString(title, titleFont, Brushes.Black, area.Left + (area.Width - size.Width) / 2, 4);
                }
                if (!string.IsNullOrEmpty(xLabel))
                {
                    var size = g.MeasureString(xLabel, font);
                    g.DrawString(xLabel, font, Brushes.Black, area.Left + (area.Width - size.Width) / 2, height - size.Height - 2);
                }
                if (!string.IsNullOrEmpty(yLabel))
                {
                    var size = g.MeasureString(yLabel, font);
                    g.TranslateTransform(2, area.Top + (area.Height + size.Width) / 2);
                    g.RotateTransform(-90);
                    g.DrawString(yLabel, font, Brushes.Black, 0, 0);
                    g.ResetTransform();
                }
                if (legend)
                {
                    DrawLegend(g, font, area);
                }
            }
            return bitmap;
        }

        private T Add<T>(T plottable) where T : IPlottable
        {
            plottables.Add(plottable);
            return plottable;
        }

        private void DrawLegend(Graphics g, Font font, RectangleF area)
        {
            // Only scatter plots with a label enter the legend in this stub; ScottPlot 4 lists
            // every plottable that has a label, such as signals and lines.
            var items = plottables.OfType<ScatterPlot>().Where(s => !string.IsNullOrEmpty(s.Label)).ToList();
            if (items.Count == 0)
            {
                return;
            }
            float rowHeight = font.Height + 2;
            float boxWidth = items.Max(s => g.MeasureString(s.Label, font).Width) + 35;
            float boxHeight = rowHeight * items.Count + 6;
            var text = legendLocation.ToString();
            float x = text.EndsWith("Left") ? area.Left + 5 : area.Right - boxWidth - 5;
            float y = text.StartsWith("Upper") ? area.Top + 5 : text.StartsWith("Lower") ? area.Bottom - boxHeight - 5 : area.Top + (area.Height - boxHeight) / 2;
            g.FillRectangle(Brushes.White, x, y, boxWidth, boxHeight);
            g.DrawRectangle(Pens.Black, x, y, boxWidth, boxHeight);
            for (int i = 0; i < items.Count; i++)
            {
                float rowY = y + 3 + i * rowHeight;
                using (var pen = MakePen(items[i].Color, 2, items[i].LineStyle))
                {
                    g.DrawLine(pen, x + 5, rowY + rowHeight / 2, x + 25, rowY + rowHeight / 2);
                }
                g.DrawString(items[i].Label, font, Brushes.Black, x + 30, rowY);
            }
        }

        /// <summary>Set limits win; the others fit every finite coordinate of the series (-10 to 10 when empty).</summary>
        private Axes Layout()
        {
            var xs = plottables.SelectMany(p => p.Xs()).Where(IsFinite).ToList();
            var ys = plottables.SelectMany(p => p.Ys()).Where(IsFinite).ToList();
            var (x0, x1) = Fit(xMin, xMax, xs);
            var (y0, y1) = Fit(yMin, yMax, ys);
            float left = string.IsNullOrEmpty(yLabel) ? 45 : 62;
            float top = string.IsNullOrEmpty(title) ? 10 : 28;
            float bottom = string.IsNullOrEmpty(xLabel) ? 22 : 40;
            var area = new RectangleF(left, top, Math.Max(1, width - left - 15), Math.Max(1, height - top - bottom));
            return new Axes(area, x0, x1, y0, y1);
        }

        private static (double, double) Fit(double? min, double? max, List<double> values)
        {
            double lo = min ?? (values.Count > 0 ? values.Min() : -10);
            double hi = max ?? (values.Count > 0 ? values.Max() : 10);
            if (min == null && max == null && values.Count > 0)
            {
                double pad = (hi - lo) * 0.05;
                lo -= pad;
                hi += pad;
            }
            if (!(hi > lo))
            {
                hi = lo + 1;
            }
            return (lo, hi);
        }

        private static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        private static double TickStep(double span, float pixels)
        {
            double raw = span / Math.Max(1, pixels / 70);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double n = raw / magnitude;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * magnitude;
        }

        private static IEnumerable<double> Ticks(double min, double max, double step)
        {
            for (double t = Math.Ceiling(min / step) * step; t <= max + step * 1e-9; t += step)
            {
                yield return t;
            }
        }

        private static string Format(double value, double step) => (Math.Round(value / step) * step).ToString("G6");

        internal static Pen MakePen(Color color, float width, LineStyle style) => new Pen(color, width)
        {
            DashStyle = style == LineStyle.Dash ? DashStyle.Dash : style == LineStyle.Dot ? DashStyle.Dot : DashStyle.Solid
        };
    }

    /// <summary>The data area of a render and its axis limits.</summary>
    internal class Axes
    {
        public Axes(RectangleF area, double xMin, double xMax, double yMin, double yMax)
        {
            Area = area;
            XMin = xMin;
            XMax = xMax;
            YMin = yMin;
            YMax = yMax;
        }

        public RectangleF Area { get; }
        public double XMin { get; }
        public double XMax { get; }
        public double YMin { get; }
        public double YMax { get; }

        /// <summary>Pixels are kept within a wide band around the area, which GDI+ can draw.</summary>
        public float PixelX(double x) => Clamp(Area.Left + (x - XMin) / (XMax - XMin) * Area.Width);

        public float PixelY(double y) => Clamp(Area.Bottom - (y - YMin) / (YMax - YMin) * Area.Height);

        private static float Clamp(double pixel) => (float)Math.Max(-1e5, Math.Min(1e5, pixel));
    }
}
