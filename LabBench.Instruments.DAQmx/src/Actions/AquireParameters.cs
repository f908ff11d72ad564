/*
 * Holds sweep settings: the stimulus waveform, with rows as output channels and columns as samples
 * per channel, the rates, sample count, trigger pulse timing, and maps from logical slots to
 * physical channel numbers. GetAnalogInput and GetAnalogOutput turn those maps into DAQmx channel
 * strings for a given device.
 */
using System;
using System.Linq;

namespace LabBench.Instruments.DAQmx.Actions
{
    public class AquireParameters
    {
        private double[,] _waveform;
        private int[] _inputChannels;
        private int[] _outputChannels;

        public AquireParameters(double[,] waveform) => Initialize(waveform);

        public AquireParameters(short[,] waveform) => Initialize(DaqDevice.Convert(waveform));

        private void Initialize(double[,] waveform)
        {
            if (waveform == null) throw new ArgumentNullException("waveform");

            _waveform = waveform;

            // Output slots start mapped one-to-one from the waveform's row count, so a 2-row
            // waveform drives ao0 and ao1 until SetOutputChannel changes them.
            _outputChannels = new int[OutputChannels];
            for (var i = 0; i < OutputChannels; i++)
            {
                _outputChannels[i] = i;
            }

            InputChannels = 1;
        }

        /// <summary>
        /// With the defaults of 10000 Hz and 100 samples the input records 10 ms; the output runs
        /// at UpdateRate, so a 1000-column waveform also lasts 10 ms.
        /// </summary>
        public int SampleRate { get; set; } = 10000;

        public int UpdateRate { get; set; } = 100000;

        public int Samples { get; set; } = 100;

        public double TriggerDuration { get; set; } = 0.005;

        public double TriggerOffset { get; set; } = 0.0;

        public int InputChannels
        {
            get
            {
                if (_inputChannels == null) return 0;
                return _inputChannels.Length;
            }
            set
            {
                // Setting the count rebuilds the map as 0 to value-1 and drops earlier
                // SetInputChannel calls, so set the count first.
                if (value <= 0) throw new ArgumentException(string.Format("Number of input channels must be 1 or higher, was {0}", value));

                _inputChannels = new int[value];
                for (var i = 0; i < value; i++) _inputChannels[i] = i;
            }
        }

        /// <summary>
        /// number is a 0-based slot below InputChannels; channel, the physical ai number, is not
        /// range-checked here.
        /// </summary>
        public void SetInputChannel(int number, int channel)
        {
            if (_inputChannels == null) throw new InvalidOperationException("Input channels has not been configured");
            if (number < 0) throw new ArgumentException(string.Format("Channel number must be 0 or higher, was {0}", number));
            if (number >= _inputChannels.Length) throw new ArgumentException(string.Format("Channel number must be within the number of input channels for the aquisition task, was {0}", number));

            _inputChannels[number] = channel;
        }

        public int OutputChannels => Waveform.GetLength(0);

        public void SetOutputChannel(int number, int channel)
        {
            if (_outputChannels == null) throw new InvalidOperationException("Output channels has not been configured");
            if (number < 0) throw new ArgumentException(string.Format("Channel number must be 0 or higher, was {0}", number));
            if (number >= _outputChannels.Length) throw new ArgumentException(string.Format("Channel number must be within the number of output channels for the aquisition task, was {0}", number));

            _outputChannels[number] = channel;
        }

        public int WaveformLength => Waveform.GetLength(1);

        public double[,] Waveform { get { return _waveform; } }

        /// <summary>
        /// One slot gives e.g. Dev1/ai3; several give a comma list in slot order, so map {2,5}
        /// yields Dev1/ai2,Dev1/ai5 and the recorded rows follow that order.
        /// </summary>
        public string GetAnalogInput(string device)
        {
            if (InputChannels == 1)
            {
                return string.Format("{0}/ai{1}", device, _inputChannels[0]);
            }
            else
            {
                var s = _inputChannels.Select(channel => string.Format("{0}/ai{1}", device, channel)).ToArray();
                return string.Join(",", s);
            }
        }

        public string GetAnalogOutput(string device)
        {
            // Same format for outputs; waveform row i goes to the channel in slot i.
            if (OutputChannels == 1)
            {
                return string.Format("{0}/ao{1}", device, _outputChannels[0]);
            }
            else
            {
                var s = _outputChannels.Select(channel => string.Format("{0}/ao{1}", device, channel)).ToArray();
                return string.Join(",", s);
            }
        }
    }
}
