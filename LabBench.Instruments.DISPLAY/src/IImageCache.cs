using Inventors.ECP;
using System.Drawing.Imaging;
using LabBench.Instruments.DISPLAY.Functions;

namespace LabBench.Instruments.DISPLAY
{
    /// <summary>
    /// Interface for caching images in memory
    /// </summary>
    public interface IImageCache
    {
        /// <summary>
        /// Tests whether a cache entry for a hash string exists or not
        /// </summary>
        bool Valid(string hash);

        /// <summary>
        /// Reads an image from cache by hash string 
        /// </summary>
        ImageRecord GetImage(string hash);

        /// <summary>
        /// Adds an image to the cache or overwrite the cache entry
        /// </summary>
        void Add(ImageRecord record);
    }
}
