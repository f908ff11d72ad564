using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LabBench.Instruments.DAQmx.Actions;
using LabBench.Interface;
using LabBench.Interface.Setup;
using LabBench.Interface.Stimuli;

namespace LabBench.Instruments.DAQmx
{
    /// <summary>
    /// A DAQmx board used as analog generator (ao), sweep sampler (ai) and response button (an active
    /// low switch on port0/line0). Generation and sweeps run one at a time, in the order they are
    /// given, on a background task; a failed action leaves the device in error.
    /// </summary>
    public class DaqDevice : IAnalogGenerator, ISweepSampler, IButton
    {
        /// <summary>
        /// The outputs and inputs span ±10 V; a 16-bit sample of short.MaxValue is 10 V.
        /// </summary>
        private const double FullScale = 10.0;

        private readonly object lockObject = new object();
        private readonly Stopwatch watch = new Stopwatch();
        private readonly SynchronizedProperty<ButtonID> latched = new SynchronizedProperty<ButtonID>(ButtonID.BUTTON_NONE);
        private readonly SynchronizedProperty<double> reactionTime = new SynchronizedProperty<double>(double.NaN);
        private List<Stimulator> stimulators = new List<Stimulator>();
        private Task queue = Task.CompletedTask;
        private Task polling;
        private ButtonReader button;
        private volatile bool running;
        private volatile bool sampling;
        private volatile string failure;

        public IConnection Connection { get; set; }

        public string Identity => Connection.Verify(out string information, out string identity) ? identity : null;

        public bool Ready => running && failure == null;

        public bool Error => failure != null;

        public string Advice => failure ?? "";

        /// <summary>
        /// Opens the button line and polls it every millisecond, latching the first press after Reset.
        /// </summary>
        public void StartInstrument()
        {
            failure = null;
            button = new ButtonReader(lockObject) { Port = $"{Connection.Value}/port0/line0" };
            button.Start();
            running = true;
            watch.Restart();
            polling = Task.Run(() => Poll());
        }

        public void StopInstrument()
        {
            running = false;
            polling?.Wait();
            button?.Stop("StopInstrument");
        }

        private void Poll()
        {
            while (running)
            {
                if (latched.Value == ButtonID.BUTTON_NONE && Active != ButtonID.BUTTON_NONE)
                {
                    reactionTime.Value = watch.Elapsed.TotalMilliseconds;
                    latched.Value = ButtonID.BUTTON_1;
                }
                Thread.Sleep(1);
            }
        }

        public void Initialize(IAnalogGeneratorSetup setup) => stimulators = setup.Stimulators;

        public void Initialize(ISweepSamplerSetup setup) =>
            Channels = setup.Amplifiers.Select(amplifier => (ISignalChannel)new SignalChannel(amplifier)).ToList();

        #region IAnalogGenerator
        public List<AnalogGeneratorParameters> AnalogGeneratorParameters =>
            stimulators.Select(stimulator => new AnalogGeneratorParameters(stimulator.MaximalIntensity)).ToList();

        /// <summary>
        /// Stimulus j is played on ao j through stimulator j. While sampling, the inputs are recorded
        /// with it and the sweep replaces Sweep when done.
        /// </summary>
        public void Generate(int updateRate, params IStimulus[] stimuli)
        {
            var generator = new StimulusGenerator(stimulators, stimuli, updateRate);
            DaqAction action;

            if (sampling)
            {
                var parameters = new AquireParameters(generator.Generate())
                {
                    SampleRate = SampleRate,
                    Samples = Samples,
                    UpdateRate = updateRate,
                    TriggerOffset = generator.TriggerOffset
                };
                if (Channels.Count > 0) parameters.InputChannels = Channels.Count;
                var aquire = new Aquire(lockObject, parameters);
                aquire.OnCompletion += (sender, data) => Sweep = Enumerable.Range(0, data.GetLength(0))
                    .Select(c => Enumerable.Range(0, data.GetLength(1)).Select(i => data[c, i]).ToArray())
                    .ToList();
                action = aquire;
            }
            else
            {
                action = new Generate(lockObject, new GenerateParameters(generator.Generate())
                {
                    UpdateRate = updateRate,
                    TriggerOffset = generator.TriggerOffset
                });
            }

            action.Failed += (sender, message) =>
            {
                Log.Error("DAQmx [ {0} ]: {1}", Connection.Value, message);
                failure = message;
            };
            string device = Connection.Value;
            queue = queue.ContinueWith(previous => action.Run(device));
        }

        /// <summary>
        /// A voltage as a 16-bit sample; voltages outside ±10 V are clipped.
        /// </summary>
        public static short Convert(double value) =>
            (short)Math.Round(Math.Max(-1, Math.Min(1, value / FullScale)) * short.MaxValue);

        public static double[,] Convert(short[,] waveform)
        {
            var result = new double[waveform.GetLength(0), waveform.GetLength(1)];
            for (int c = 0; c < waveform.GetLength(0); c++)
            {
                for (int i = 0; i < waveform.GetLength(1); i++)
                {
                    result[c, i] = waveform[c, i] * FullScale / short.MaxValue;
                }
            }
            return result;
        }
        #endregion
        #region ISweepSampler
        public int SampleRate { get; set; } = 10000;

        public int Samples { get; set; } = 100;

        public List<ISignalChannel> Channels { get; private set; } = new List<ISignalChannel>();

        public List<double[]> Sweep { get; private set; }

        public void StartSampling() => sampling = true;

        public void StopSampling() => sampling = false;

        public void ResetSampling() => Sweep = null;
        #endregion
        #region IButton
        public ButtonID Active => button != null && button.Read() ? ButtonID.BUTTON_1 : ButtonID.BUTTON_NONE;

        public ButtonID LatchedActive => latched;

        /// <summary>
        /// Milliseconds from Reset to the latched press; NaN while none is latched.
        /// </summary>
        public double ReactionTime => reactionTime;

        public void Reset()
        {
            latched.Value = ButtonID.BUTTON_NONE;
            reactionTime.Value = double.NaN;
            watch.Restart();
        }
        #endregion
    }
}
