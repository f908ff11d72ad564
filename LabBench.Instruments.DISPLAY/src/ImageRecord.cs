namespace LabBench.Instruments.DISPLAY
{
    /// <summary>
    /// An image for the display: the bytes of a PNG file, uploaded as they are.
    /// </summary>
    public class ImageRecord
    {
        private readonly byte[] data;

        public ImageRecord(byte[] data)
        {
            this.data = data;
        }

        public int Length => data.Length;

        public byte[] ToBytes() => data;
    }
}
