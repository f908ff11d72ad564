using System.Drawing;

namespace LabBench.Runner.Properties
{
    /// <summary>
    /// The pictures the designers name. No picture files are shipped, so each is a plain glyph of
    /// toolbar size, drawn here.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap play_button => Glyph(new Point(4, 2), new Point(13, 8), new Point(4, 14));

        internal static Bitmap back_1 => Glyph(new Point(12, 2), new Point(3, 8), new Point(12, 14), new Point(12, 11), new Point(7, 8), new Point(12, 5));

        internal static Bitmap next_1 => Glyph(new Point(4, 2), new Point(13, 8), new Point(4, 14), new Point(4, 11), new Point(9, 8), new Point(4, 5));

        internal static Bitmap _checked => Glyph(new Point(2, 8), new Point(6, 12), new Point(14, 3), new Point(14, 6), new Point(6, 15), new Point(2, 11));

        private static Bitmap Glyph(params Point[] outline)
        {
            var image = new Bitmap(16, 16);
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.FillPolygon(Brushes.DimGray, outline);
            }
            return image;
        }
    }
}
