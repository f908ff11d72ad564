/*
 * Draws a whole source bitmap into a chosen rectangle of the target bitmap, stretching or
 * shrinking it to that rectangle's size.
 */
namespace LabBench.Runner.Controls;

using System.Drawing;
using System.Drawing.Drawing2D;

public static class BitmapExtensions
{
    public static void Insert(this Bitmap self, Bitmap srcBitmap, Rectangle destRegion)
    {
        using var graphics = Graphics.FromImage(self);
        var srcRegion = new Rectangle(0, 0, srcBitmap.Width, srcBitmap.Height);
        graphics.DrawImage(srcBitmap, destRegion, srcRegion, GraphicsUnit.Pixel);
    }
}
