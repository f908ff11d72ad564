/*
 * Builds a fixed set of generic amplifiers for a sweep sampler. The constructor creates `number`
 * of them, each limited to 10 V output and offering gains of 1 and 10.
 */
using System.Collections.Generic;
using LabBench.Interface.Setup;
using LabBench.Interface.Setup.Amplifiers;
using LabBench.Interface;

namespace LabBench.Instruments.DAQmx.Setup
{
    public class SweepSamplerSetup : ISweepSamplerSetup
    {
        public List<Amplifier> Amplifiers { get; } = new List<Amplifier>();
        public SweepSamplerSetup(int number)
        {
            // A zero or negative count leaves the list empty.
            for (int j = 0; j < number; j++)
            {
                Amplifiers.Add(CreateAmplfier(j));
            }
        }
        /// <summary>
        /// The name uses the zero-based index while the ID is one-based, so amplifier 0 is named
        /// "Amplifier 0" but has ID "A1".
        /// </summary>
        Amplifier CreateAmplfier(int number)
        {
            // Amplifier j has ID "A(j+1)", so the first is "A1".
            var channel = new GenericAmplifier
            {
                Name = $"Amplifier {number}",
                ID = $"A{number + 1}",
                MaximalOutputVoltage = 10
            };
            // The gains are added in the order 1 and then 10.
            channel.GainValues.Add(new GenericGain() { Gain = 1, Name = "1" });
            channel.GainValues.Add(new GenericGain() { Gain = 10, Name = "10" });
            return channel;
        }
    }
}
