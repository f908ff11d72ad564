/*
 * Samples a set of stimuli onto a shared time grid in milliseconds. The grid runs from the
 * earliest Tmin, capped at 0, to the latest Tmax, with UpdateRate samples per second. Generate
 * evaluates each stimulus at each grid time through its matching stimulator's Convert and forces
 * the last sample of each channel to 0. GetWaveform then maps those values to shorts through
 * DaqDevice.Convert. Stimulus j always pairs with stimulator j, so any extra stimulators go
 * unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LabBench.Interface.Setup;
using LabBench.Interface;
using NationalInstruments.DAQmx;
using LabBench.Interface.Stimuli;

namespace LabBench.Instruments.DAQmx
{
    public class StimulusGenerator
    {
        readonly List<Stimulator> stimulators;
        readonly IStimulus[] stimuli;
        public int UpdateRate { get; }
        public StimulusGenerator(List<Stimulator> stimulators, IStimulus[] stimuli, int updateRate)
        {
            // Having fewer stimuli than stimulators is allowed, but having more is rejected.
            if (stimulators.Count < stimuli.Length) throw new ArgumentException($"There are more stimuli [ {stimuli.Length} ] than configured stimulators [ {stimulators.Count} ]");
            this.stimuli = stimuli;
            this.stimulators = stimulators;
            UpdateRate = updateRate;
        }
        public double TriggerOffset
        {
            get
            {
                // This is in seconds. For example, a StartTime of -20 ms gives an offset of 0.02,
                // and a start at 0 gives 0.
                return StartTime < 0 ? -StartTime * 0.001 : 0;
            }
        }
        public double StartTime
        {
            get
            {
                // An empty stimuli array makes Min throw InvalidOperationException.
                double t = this.stimuli.Min(s => s.Tmin);
                // The cap keeps 0 on the grid. For example, a Tmin of 5 ms still starts the grid
                // at 0.
                return t > 0 ? 0 : t;
            }
        }
        public double EndTime
        {
            get
            {
                return this.stimuli.Max(s => s.Tmax);
            }
        }
        public int Samples
        {
            get
            {
                // For example, a StartTime of -20, an EndTime of 80 and an UpdateRate of 1000 give
                // ceil(100 × 1000 × 0.001) + 1 = 101 samples. The +1 includes both endpoints.
                return (int)Math.Ceiling((EndTime - StartTime) * UpdateRate * 0.001)+1;
            }
        }
        public double[] Time
        {
            get
            {
                double[] t = new double[Samples];
                double time = StartTime;

                // The step is in milliseconds, so 1000 Hz gives 1 ms. Each entry is built by
                // repeated addition rather than multiplication.
                double dt = 1000d / UpdateRate;
                for (int j = 0; j < t.Length; j++)
                {
                    t[j] = time;
                    time += dt;
                }
                return t;
            }
        }
        public double[,] Generate()
        {
            int samples = Samples;
            double[,] data = new double[stimuli.Length, samples];
            double[] time = Time;
            // The loop stops one sample short because the final column is written separately
            // below.
            for (int i = 0; i < Samples - 1; i++)
            {
                for (int j = 0; j < stimuli.Length; j++)
                {
                    data[j, i] = stimulators[j].Convert(stimuli[j].GetValue(time[i]));
                }
            }

            for (int j = 0; j < stimuli.Length; j++)
            {
                // The 0 is written directly, without going through the stimulator's Convert.
                data[j, Samples - 1] = 0;
            }
            return data;
        }

        /// <summary>
        /// The result has one row per stimulus and one column per sample, the same shape that
        /// Generate returns.
        /// </summary>
        public short[,] GetWaveform()
        {
            var raw = Generate();
            var waveform = new short[raw.GetLength(0), raw.GetLength(1)];
            for (int s = 0; s < raw.GetLength(0); s++)
            {
                for (int j = 0; j < raw.GetLength(1); j++)
                {
                    waveform[s, j] = DaqDevice.Convert(raw[s, j]);
                }
            }

            return waveform;
        }
    }
}
