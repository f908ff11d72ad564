/*
 * Holds the waveform, with rows as output channels and columns as samples, plus the output rate
 * and trigger pulse timing used by Generate.
 */
using System;

namespace LabBench.Instruments.DAQmx.Actions
{
    public class GenerateParameters
    {
        public GenerateParameters(double[,] waveform) => Initialize(waveform);

        public GenerateParameters(short[,] waveform) => Initialize(DaqDevice.Convert(waveform));

        private void Initialize(double[,] waveform)
        {
            if (waveform == null) throw new ArgumentNullException("waveform");

            Waveform = waveform;
        }

        public int UpdateRate { get; set; } = 100000;

        public double TriggerOffset { get; set; } = 0.0;

        public double TriggerDuration { get; set; } = 0.005;

        public int OutputChannels => Waveform.GetLength(0);

        public int WaveformLength => Waveform.GetLength(1);

        public double[,] Waveform { get; private set; }

        /// <summary>
        /// Outputs are always the first channels, written as a DAQmx range: one row gives Dev1/ao0,
        /// and three rows give Dev1/ao0:2.
        /// </summary>
        public string GetAnalogOutput(string device) =>
            (OutputChannels == 1) ?
                string.Format("{0}/ao0", device) :
                string.Format("{0}/ao0:{1}", device, OutputChannels - 1);
    }
}
