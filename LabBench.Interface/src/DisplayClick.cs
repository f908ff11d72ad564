namespace LabBench.Interface
{
    /// <summary>
    /// A touch on a display, as fractions (0 to 1) of its width and height.
    /// </summary>
    public class DisplayClick
    {
        public DisplayClick(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
