using System.Drawing;

namespace LabBench.Runner.Properties
{
    /// <summary>
    /// The pictures the designers name. No picture files are shipped, so each is a blank
    /// placeholder of toolbar size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap play_button => new Bitmap(16, 16);

        internal static Bitmap back_1 => new Bitmap(16, 16);

        internal static Bitmap next_1 => new Bitmap(16, 16);

        internal static Bitmap _checked => new Bitmap(16, 16);
    }
}
