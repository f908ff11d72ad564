namespace LabBench.Interface
{
    /// <summary>
    /// The parameters of one output of an analog generator.
    /// </summary>
    public class AnalogGeneratorParameters
    {
        public AnalogGeneratorParameters(double imax)
        {
            Imax = imax;
        }

        /// <summary>
        /// The maximal intensity of the stimulator on this output.
        /// </summary>
        public double Imax { get; }
    }
}
