// Stand-in for ScottPlot 4 (the ScottPlot.Plottable types), which is not served on NuGet here;
// written from its callers in LabBench.Runner. Each series draws itself within the plot's data
// area; the Runner sets only Text.Alignment and SignalPlot's OffsetX, Color and MarkerSize.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScottPlot.Plottable
{
    internal interface IPlottable
    {
        IEnumerable<double> Xs();
        IEnumerable<double> Ys();
        void Render(Graphics g, Axes axes);
    }

    /// <summary>Points joined by lines (none when LineWidth is 0) with filled circle markers (none when MarkerSize is 0).</summary>
    public class ScatterPlot : IPlottable
    {
        private readonly double[] xs, ys;

        internal ScatterPlot(double[] xs, double[] ys)
        {
            this.xs = xs ?? new double[0];
            this.ys = ys ?? new double[0];
        }

        public Color Color { get; set; }
        public float LineWidth { get; set; } = 1;
        public float MarkerSize { get; set; }
        public LineStyle LineStyle { get; set; }
        public string Label { get; set; }

        internal virtual double[] GetXs() => xs;

        /// <summary>
        /// Here two arrays of unequal length are cut to the shorter one, and so is the drawing
        /// through Zip; ScottPlot instead rejects a scatter whose xs and ys differ in length with
        /// an exception when the plot is validated.
        /// </summary>
        IEnumerable<double> IPlottable.Xs() => GetXs().Take(ys.Length);

        IEnumerable<double> IPlottable.Ys() => ys.Take(GetXs().Length);

        void IPlottable.Render(Graphics g, Axes axes)
        {
            var points = GetXs().Zip(ys, (x, y) => (x, y))
                .Where(p => !double.IsNaN(p.x) && !double.IsNaN(p.y) && !double.IsInfinity(p.x) && !double.IsInfinity(p.y))
                .Select(p => new PointF(axes.PixelX(p.x), axes.PixelY(p.y)))
                .ToArray();
            if (LineWidth > 0 && points.Length > 1)
            {
                using (var pen = Plot.MakePen(Color, LineWidth, LineStyle))
                {
                    g.DrawLines(pen, points);
                }
            }
            if (MarkerSize > 0)
            {
                using (var brush = new SolidBrush(Color))
                {
                    foreach (var p in points)
                    {
                        g.FillEllipse(brush, p.X - MarkerSize / 2, p.Y - MarkerSize / 2, MarkerSize, MarkerSize);
                    }
                }
            }
        }
    }

    /// <summary>Evenly sampled values: sample i is at x = OffsetX + i / sample rate.</summary>
    public class SignalPlot : ScatterPlot
    {
        private readonly int count;
        private readonly double sampleRate;

        internal SignalPlot(double[] ys, double sampleRate) : base(null, ys)
        {
            count = ys?.Length ?? 0;
            this.sampleRate = sampleRate;
            Color = Color.Blue;
        }

        public double OffsetX { get; set; }

        internal override double[] GetXs() => Enumerable.Range(0, count).Select(i => OffsetX + i / sampleRate).ToArray();
    }

    public class HLine : IPlottable
    {
        public double Y { get; set; }
        public Color Color { get; set; }
        public float LineWidth { get; set; }
        public LineStyle LineStyle { get; set; }

        IEnumerable<double> IPlottable.Xs() => Enumerable.Empty<double>();

        IEnumerable<double> IPlottable.Ys() => new[] { Y };

        void IPlottable.Render(Graphics g, Axes axes)
        {
            using (var pen = Plot.MakePen(Color, LineWidth, LineStyle))
            {
                g.DrawLine(pen, axes.Area.Left, axes.PixelY(Y), axes.Area.Right, axes.PixelY(Y));
            }
        }
    }

    public class VLine : IPlottable
    {
        public double X { get; set; }
        public Color Color { get; set; }
        public float LineWidth { get; set; }
        public LineStyle LineStyle { get; set; }

        IEnumerable<double> IPlottable.Xs() => new[] { X };

        IEnumerable<double> IPlottable.Ys() => Enumerable.Empty<double>();

        void IPlottable.Render(Graphics g, Axes axes)
        {
            using (var pen = Plot.MakePen(Color, LineWidth, LineStyle))
            {
                g.DrawLine(pen, axes.PixelX(X), axes.Area.Top, axes.PixelX(X), axes.Area.Bottom);
            }
        }
    }

    /// <summary>A shaded band between two x values over the full height.</summary>
    public class HSpan : IPlottable
    {
        public double X1 { get; set; }
        public double X2 { get; set; }
        public Color Color { get; set; }

        IEnumerable<double> IPlottable.Xs() => new[] { X1, X2 };

        IEnumerable<double> IPlottable.Ys() => Enumerable.Empty<double>();

        void IPlottable.Render(Graphics g, Axes axes)
        {
            float left = Math.Min(axes.PixelX(X1), axes.PixelX(X2)), right = Math.Max(axes.PixelX(X1), axes.PixelX(X2));
            using (var brush = new SolidBrush(Color))
            {
                g.FillRectangle(brush, left, axes.Area.Top, right - left, axes.Area.Height);
            }
        }
    }

    /// <summary>A label whose Alignment names the corner or side placed at (X, Y); LowerLeft by default.</summary>
    public class Text : IPlottable
    {
        public string Label { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public float FontSize { get; set; }
        public Color Color { get; set; }
        public Alignment Alignment { get; set; } = Alignment.LowerLeft;

        IEnumerable<double> IPlottable.Xs() => new[] { X };

        IEnumerable<double> IPlottable.Ys() => new[] { Y };

        void IPlottable.Render(Graphics g, Axes axes)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, FontSize, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color))
            {
                var size = g.MeasureString(Label, font);
                var name = Alignment.ToString();
                float x = axes.PixelX(X) - (name.EndsWith("Right") ? size.Width : 0);
                float y = axes.PixelY(Y) - (name.StartsWith("Lower") ? size.Height : name.StartsWith("Middle") ? size.Height / 2 : 0);
                g.DrawString(Label, font, brush, x, y);
            }
        }
    }
}
