/*
 * Exposes each analog generator channel's Imax to scripts: a generator with one channel yields a
 * single object, and one with several yields an array indexed by channel.
 */
using LabBench.Interface;
using System;
using System.Collections.Generic;

namespace LabBench.Core.Setup
{
    public class StimulatorParameters
    {
        public StimulatorParameters(double Imax)
        {
            this.Imax = Imax;
        }
        public double Imax { get; }
        /// <summary>
        /// old supporting scripts will call this function with 
        /// Setup.LIO.Stimulator.Imax syntax
        /// </summary>
        public static object Create(IAnalogGenerator generator)
        {
            if (generator == null) throw new ArgumentNullException(nameof(generator));
            List<AnalogGeneratorParameters> parameters = generator.AnalogGeneratorParameters;
            // A generator without channels throws; with three channels the result is a
            // three-element array whose entries copy each channel's Imax in order.
            if (parameters.Count == 0) throw new ArgumentException("Generator does not contain any stimulators");
            // The return type is object because the two cases return different shapes, so callers
            // must check which one they got.
            if (parameters.Count == 1)
            {
                Log.Debug("StimulusParameter create a Stimulator.Imax syntac");
                return new StimulatorParameters(parameters[0].Imax);
            }
            StimulatorParameters[] parms = new StimulatorParameters[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                Log.Debug("StimulusParameter create a Stimulator[channel].Imax syntac");
                parms[i] = new StimulatorParameters(parameters[i].Imax);
            }
            return parms;
        }
    }
}
