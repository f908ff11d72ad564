namespace LabBench.Psychophysics
{
    /// <summary>
    /// Represents a lookup-table
    /// </summary>
    public class Lookup
    {
        /// <summary>
        /// The block size, i.e., the size of a single block NxM
        /// </summary>
        public int BlockSize { get; private set; }

        /// <summary>
        /// The second index multiplier
        /// </summary>
        public int M { get; private set; }

        /// <summary>
        /// The underlying storage
        /// </summary>
        public double[] Table { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="K">Size of the first dimension</param>
        /// <param name="N">Size of the second dimension</param>
        /// <param name="M">Size of the third dimension</param>
        public Lookup(int K, int N, int M)
        {
            // Laid out as [K][N][M]; index = k * BlockSize + n * M + m.
            this.Table = new double[N * M * K];
            this.M = M;
            // One block holds every (alpha, beta) pair for a single intensity.
            this.BlockSize = N * M;   
        }
    }
}
