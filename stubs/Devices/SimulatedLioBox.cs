// Stand-in for the LIO box, the analog output unit that LabBench.Instruments.DAQ drives: the hardware
// is not here. The simulated boxes are named by LABBENCH_LIO_DEVICES, "Port[:SerialNumber]"
// separated by ';' (unset: "COM4:1"). Given stimuli and the stimulators on its outputs, a box
// computes the control voltage of each output at its update rate, from the earliest stimulus start
// (at most 0 ms) to the latest end, the last sample 0 V, and keeps that waveform as its output.
using System;
using System.Collections.Generic;
using System.Linq;
using LabBench.Interface.Setup;
using LabBench.Interface.Stimuli;

namespace LabBench.Devices
{
    /// <summary>
    /// A simulated LIO box on a serial port.
    /// </summary>
    public class SimulatedLioBox
    {
        public static IList<SimulatedLioBox> Devices { get; } =
            (Environment.GetEnvironmentVariable("LABBENCH_LIO_DEVICES") is string setting && setting.Trim() != "" ? setting : "COM4:1")
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(entry => entry.Trim().Split(':'))
            .Select(p => new SimulatedLioBox(p[0], p.Length > 1 ? long.Parse(p[1]) : 1))
            .ToList();

        /// <summary>
        /// The box on a port, or null when there is none.
        /// </summary>
        public static SimulatedLioBox Find(string port) =>
            Devices.FirstOrDefault(d => string.Equals(d.Port, port, StringComparison.OrdinalIgnoreCase));

        private SimulatedLioBox(string port, long serialNumber)
        {
            Port = port;
            SerialNumber = serialNumber;
        }

        public string Port { get; }

        public long SerialNumber { get; }

        /// <summary>
        /// The last waveform output [V], one row per output, or null before the first.
        /// </summary>
        public double[,] Output { get; private set; }

        /// <summary>
        /// The update rate of the last output [samples/s].
        /// </summary>
        public int UpdateRate { get; private set; }

        /// <summary>
        /// Outputs stimulus j [ms] through stimulator j on output j.
        /// </summary>
        public void Generate(int updateRate, IList<Stimulator> stimulators, IStimulus[] stimuli)
        {
            double start = Math.Min(0, stimuli.Min(s => s.Tmin)), dt = 1000.0 / updateRate;
            int samples = (int)Math.Ceiling((stimuli.Max(s => s.Tmax) - start) / dt) + 1;
            var output = new double[stimuli.Length, samples];
            for (int j = 0; j < stimuli.Length; j++)
            {
                for (int i = 0; i < samples - 1; i++)
                    output[j, i] = stimulators[j].Convert(stimuli[j].GetValue(start + i * dt));
            }
            UpdateRate = updateRate;
            Output = output;
        }
    }
}
