using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using LabBench.Devices;
using LabBench.Interface;
using LabBench.Interface.Algometry;

namespace LabBench.Instruments.CPAR
{
    /// <summary>
    /// The driver of a two-cuff pressure algometer. StartInstrument connects to the algometer at the
    /// connection's port; while Ping is set, its statuses are kept for GetUpdates.
    /// </summary>
    public class CparAlgometer : IPressureAlgometer
    {
        private readonly ConcurrentQueue<IAlgometerStatus> updates = new ConcurrentQueue<IAlgometerStatus>();
        private SimulatedCuffAlgometer device;
        private string error;

        public CparAlgometer()
        {
            Channels = new List<IPressureChannel> { new CparChannel(this, 0), new CparChannel(this, 1) };
        }

        public IConnection Connection { get; internal set; }

        public bool Ready => device != null;

        public bool Error => error != null;

        public string Advice => error ?? (device == null ? $"Algometer [ {Connection.Value} ] is not started" : "");

        public string Identity => Connection.Verify(out _, out string identity) ? identity : null;

        /// <summary>
        /// The simulated algometers need no compressor, so the mode is only kept.
        /// </summary>
        public AlgometerCompressorMode CompressorMode { get; set; }

        public IList<IPressureChannel> Channels { get; }

        public bool Ping { get; set; }

        internal SimulatedCuffAlgometer Device => device ?? throw new InvalidOperationException($"Algometer [ {Connection.Value} ] is not started");

        public void StartInstrument()
        {
            device = SimulatedCuffAlgometer.Find(Connection.Value);
            if (device == null)
            {
                error = $"No algometer found at [ {Connection.Value} ]";
                return;
            }
            error = null;
            device.StatusReceived += OnStatusReceived;
        }

        public void StopInstrument()
        {
            if (device == null)
                return;
            device.StatusReceived -= OnStatusReceived;
            device.Stop();
            device = null;
        }

        /// <summary>
        /// Statuses kept before the start are dropped. Without forcedStart a running stimulation
        /// is not replaced.
        /// </summary>
        public void StartStimulation(AlgometerStopCriterion criterion, bool forcedStart)
        {
            if (Device.Running && !forcedStart)
                throw new InvalidOperationException("A stimulation is already running");
            DropUpdates();
            Device.Start(criterion);
        }

        public void StopStimulation() => Device.Stop();

        /// <summary>
        /// The statuses kept since the last call.
        /// </summary>
        public IEnumerable<IAlgometerStatus> GetUpdates()
        {
            var result = new List<IAlgometerStatus>();
            while (updates.TryDequeue(out IAlgometerStatus status))
                result.Add(status);
            return result;
        }

        /// <summary>
        /// Clears Ping and drops the statuses kept.
        /// </summary>
        public void StopUpdates()
        {
            Ping = false;
            DropUpdates();
        }

        public void Initialize(IAnalogGeneratorSetup setup)
        {
            throw new NotSupportedException("An algometer has no analog generator");
        }

        public void Initialize(ISweepSamplerSetup setup)
        {
            throw new NotSupportedException("An algometer has no sweep sampler");
        }

        private void DropUpdates()
        {
            while (updates.TryDequeue(out _))
            {
            }
        }

        private void OnStatusReceived(CuffStatus status)
        {
            if (Ping)
                updates.Enqueue(status);
        }
    }

    /// <summary>
    /// One cuff; SetStimulus loads its program into the algometer.
    /// </summary>
    class CparChannel : IPressureChannel
    {
        private readonly CparAlgometer algometer;
        private readonly int cuff;

        public CparChannel(CparAlgometer algometer, int cuff)
        {
            this.algometer = algometer;
            this.cuff = cuff;
        }

        public void SetStimulus(int repeat, List<Instruction> program) => algometer.Device.SetProgram(cuff, repeat, program);
    }
}
