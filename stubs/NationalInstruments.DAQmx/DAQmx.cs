// Stand-in for the NI-DAQmx .NET driver library (NationalInstruments.DAQmx), written from its callers
// in LabBench.Instruments.DAQmx: only the members they call. It simulates the boards:
// - Devices: LABBENCH_DAQMX_DEVICES, read when first used, lists "Name[:ProductType[:SerialNumber]]"
//   separated by ';' (unset: "Dev1:USB-6361"); without a serial (or 0) a device IsSimulated.
// - Analog output: starting a task generates the samples written to it; the device keeps, per ao
//   channel, the last waveform generated and its update rate.
// - Analog input: starting a task acquires. Channel aiK reads aoK of the same device, both started
//   together (in Aquire both follow the ai start trigger): sample i, at i / rate s, is the ao sample
//   being output then, the last one after the waveform ends, 0 V if aoK generated nothing.
// - Counter output: pulse channels are checked and run. Digital input: a line reads what a test set
//   with Device.SetLine("Dev1/port0/line0", high); lines are high (pulled up) until set.
// - Control(Verify) and Start check the task; WaitUntilDone waits until samples / rate has passed
//   since Start. Misuse (unknown device, malformed channel, mixed channel types) raises DaqException.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace NationalInstruments.DAQmx
{
    public enum AITerminalConfiguration { Rse }
    public enum AIVoltageUnits { Volts }
    public enum AOVoltageUnits { Volts }
    public enum COPulseTimeUnits { Seconds }
    public enum COPulseIdleState { Low }
    public enum ChannelLineGrouping { OneChannelForAllLines }
    public enum SampleClockActiveEdge { Rising }
    public enum SampleQuantityMode { FiniteSamples }
    public enum DigitalEdgeStartTriggerEdge { Rising }
    public enum TaskAction { Verify }

    public class DaqException : Exception
    {
        public DaqException(string message) : base(message) { }
    }

    /// <summary>
    /// The local system: the simulated devices named by LABBENCH_DAQMX_DEVICES.
    /// </summary>
    public class DaqSystem
    {
        public static DaqSystem Local { get; } = new DaqSystem();

        private readonly List<Device> devices;

        private DaqSystem()
        {
            var setting = Environment.GetEnvironmentVariable("LABBENCH_DAQMX_DEVICES");
            devices = (string.IsNullOrWhiteSpace(setting) ? "Dev1:USB-6361" : setting)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Trim().Split(':'))
                .Select(p => new Device(p[0], p.Length > 1 ? p[1] : "USB-6361", p.Length > 2 ? long.Parse(p[2]) : 0))
                .ToList();
        }

        public string[] Devices => devices.Select(d => d.Name).ToArray();

        public Device LoadDevice(string name) =>
            devices.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)) ??
            throw new DaqException($"Device identifier is invalid: '{name}'");
    }

    public class Device
    {
        internal readonly string Name;
        internal readonly ConcurrentDictionary<int, (double[] Samples, double Rate)> Outputs =
            new ConcurrentDictionary<int, (double[] Samples, double Rate)>();
        internal readonly ConcurrentDictionary<string, bool> Lines = new ConcurrentDictionary<string, bool>();

        internal Device(string name, string productType, long serialNumber)
        {
            Name = name;
            ProductType = productType;
            SerialNumber = serialNumber;
        }

        public string ProductType { get; }

        public long SerialNumber { get; }

        public bool IsSimulated => SerialNumber == 0;

        /// <summary>
        /// Sets the state of digital input lines, e.g. "Dev1/port0/line0" (true is high).
        /// </summary>
        public static void SetLine(string lines, bool high)
        {
            foreach (var line in Parse(lines, Task.DI)) line.Device.Lines[line.Name] = high;
        }

        /// <summary>
        /// Parses a channel list such as "Dev1/ai0,Dev1/ai2", "Dev1/ao0:2" or "/Dev1/ctr0".
        /// </summary>
        internal static IEnumerable<(Device Device, string Name, int Number)> Parse(string names, string kind)
        {
            foreach (var name in names.Split(','))
            {
                var m = Regex.Match(name.Trim(), $@"^/?([^/]+)/({kind})(\d+)(?::(\d+))?$", RegexOptions.IgnoreCase);
                if (!m.Success) throw new DaqException($"Physical channel name is invalid: '{name}'");
                var device = DaqSystem.Local.LoadDevice(m.Groups[1].Value);
                int first = int.Parse(m.Groups[3].Value), last = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : first;
                for (int n = first, step = last < first ? -1 : 1; n != last + step; n += step)
                    yield return (device, (m.Groups[2].Value + n).ToLowerInvariant(), n);
            }
        }
    }

    public class Task : IDisposable
    {
        internal const string AI = "ai", AO = "ao", CO = "ctr", DI = @"port\d+/line";
        internal readonly List<(Device Device, string Name, int Number)> Channels = new List<(Device Device, string Name, int Number)>();
        internal string Kind;
        /// <summary>ao: the samples written; ai: the samples acquired.</summary>
        internal double[,] Data;
        private readonly Stopwatch running = new Stopwatch();

        public Task() : this("") { }

        public Task(string name)
        {
            AIChannels = new AIChannelCollection(this);
            AOChannels = new AOChannelCollection(this);
            COChannels = new COChannelCollection(this);
            DIChannels = new DIChannelCollection(this);
            Stream = new DaqStream(this);
        }

        public AIChannelCollection AIChannels { get; }
        public AOChannelCollection AOChannels { get; }
        public COChannelCollection COChannels { get; }
        public DIChannelCollection DIChannels { get; }
        public Timing Timing { get; } = new Timing();
        public Triggers Triggers { get; } = new Triggers();
        public DaqStream Stream { get; }

        internal void Add(string names, string kind)
        {
            if (Kind != null && Kind != kind) throw new DaqException("A task holds channels of one type only.");
            Channels.AddRange(Device.Parse(names, kind).ToList());
            Kind = kind;
        }

        public void Control(TaskAction action)
        {
            if (Channels.Count == 0) throw new DaqException("The task contains no channels.");
            if ((Kind == AI || Kind == AO) && Timing.Rate <= 0)
                throw new DaqException("An analog task needs a sample clock.");
        }

        public void Start()
        {
            Control(TaskAction.Verify);
            if (Kind == AO)
            {
                if (Data == null) throw new DaqException("Generation cannot start: no samples were written.");
                for (int c = 0; c < Channels.Count; c++)
                    Channels[c].Device.Outputs[Channels[c].Number] = (Enumerable.Range(0, Data.GetLength(1)).Select(i => Data[c, i]).ToArray(), Timing.Rate);
            }
            if (Kind == AI)
            {
                Data = new double[Channels.Count, Timing.Samples];
                for (int c = 0; c < Channels.Count; c++)
                {
                    if (!Channels[c].Device.Outputs.TryGetValue(Channels[c].Number, out var ao)) continue;
                    for (int i = 0; i < Timing.Samples; i++)
                        Data[c, i] = ao.Samples[Math.Min((int)(i * ao.Rate / Timing.Rate + 1e-9), ao.Samples.Length - 1)];
                }
            }
            running.Restart();
        }

        public void WaitUntilDone()
        {
            if (!running.IsRunning || Timing.Rate <= 0) return;
            var left = TimeSpan.FromSeconds(Timing.Samples / Timing.Rate) - running.Elapsed;
            if (left > TimeSpan.Zero) Thread.Sleep(left);
        }

        public void Dispose() { }
    }

    public class AIChannelCollection
    {
        private readonly Task task;
        internal AIChannelCollection(Task task) => this.task = task;

        public void CreateVoltageChannel(string physicalChannel, string name, AITerminalConfiguration terminal,
            double minimum, double maximum, AIVoltageUnits units) => task.Add(physicalChannel, Task.AI);
    }

    public class AOChannelCollection
    {
        private readonly Task task;
        internal AOChannelCollection(Task task) => this.task = task;

        public void CreateVoltageChannel(string physicalChannel, string name, double minimum, double maximum,
            AOVoltageUnits units) => task.Add(physicalChannel, Task.AO);
    }

    public class COChannelCollection
    {
        private readonly Task task;
        internal COChannelCollection(Task task) => this.task = task;

        public void CreatePulseChannelTime(string counter, string name, COPulseTimeUnits units, COPulseIdleState idleState,
            double initialDelay, double lowTime, double highTime) => task.Add(counter, Task.CO);
    }

    public class DIChannelCollection
    {
        private readonly Task task;
        internal DIChannelCollection(Task task) => this.task = task;

        public void CreateChannel(string lines, string name, ChannelLineGrouping grouping) => task.Add(lines, Task.DI);
    }

    public class Timing
    {
        internal double Rate;
        internal int Samples;

        public void ConfigureSampleClock(string source, double rate, SampleClockActiveEdge activeEdge,
            SampleQuantityMode mode, int samplesPerChannel)
        {
            if (rate <= 0 || samplesPerChannel <= 0) throw new DaqException("Rate and samples per channel must be positive.");
            Rate = rate;
            Samples = samplesPerChannel;
        }
    }

    public class Triggers
    {
        public StartTrigger StartTrigger { get; } = new StartTrigger();
    }

    public class StartTrigger
    {
        /// <summary>
        /// Checks the terminal's device, e.g. "/Dev1/ai/StartTrigger"; simulated tasks start together.
        /// </summary>
        public void ConfigureDigitalEdgeTrigger(string source, DigitalEdgeStartTriggerEdge edge) =>
            DaqSystem.Local.LoadDevice(source.TrimStart('/').Split('/')[0]);
    }

    public class DaqStream
    {
        internal readonly Task Task;
        internal DaqStream(Task task) => Task = task;
    }

    public class AnalogMultiChannelWriter
    {
        private readonly Task task;
        public AnalogMultiChannelWriter(DaqStream stream) => task = stream.Task;

        /// <summary>
        /// One row per ao channel of the task, in the order they were created.
        /// </summary>
        public void WriteMultiSample(bool autoStart, double[,] data)
        {
            if (task.Kind != Task.AO || data.GetLength(0) != task.Channels.Count || data.GetLength(1) == 0)
                throw new DaqException("The data do not match the task's analog output channels.");
            task.Data = (double[,])data.Clone();
            if (autoStart) task.Start();
        }
    }

    public class AnalogMultiChannelReader
    {
        private readonly Task task;
        public AnalogMultiChannelReader(DaqStream stream) => task = stream.Task;

        /// <summary>
        /// One row per ai channel of the task; starts the task if it has not been started.
        /// </summary>
        public double[,] ReadMultiSample(int samplesPerChannel)
        {
            if (task.Kind != Task.AI) throw new DaqException("The task has no analog input channels.");
            if (task.Data == null) task.Start();
            if (samplesPerChannel > task.Data.GetLength(1)) throw new DaqException("More samples requested than the task acquires.");
            var data = new double[task.Channels.Count, samplesPerChannel];
            for (int c = 0; c < data.GetLength(0); c++)
                Array.Copy(task.Data, c * task.Data.GetLength(1), data, c * samplesPerChannel, samplesPerChannel);
            return data;
        }
    }

    public class DigitalSingleChannelReader
    {
        private readonly Task task;
        public DigitalSingleChannelReader(DaqStream stream) => task = stream.Task;

        /// <summary>
        /// One value per line of the task (true is high).
        /// </summary>
        public bool[] ReadSingleSampleMultiLine()
        {
            if (task.Kind != Task.DI) throw new DaqException("The task has no digital input lines.");
            return task.Channels.Select(l => !l.Device.Lines.TryGetValue(l.Name, out var high) || high).ToArray();
        }
    }
}
