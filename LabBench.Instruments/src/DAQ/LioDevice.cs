using System.Collections.Generic;
using System.Linq;
using LabBench.Devices;
using LabBench.Interface;
using LabBench.Interface.Setup;
using LabBench.Interface.Stimuli;

namespace LabBench.Instruments.DAQ
{
    /// <summary>
    /// The LIO box as analog generator: stimulus j is output through stimulator j.
    /// </summary>
    public class LioDevice : IAnalogGenerator
    {
        private List<Stimulator> stimulators = new List<Stimulator>();
        private SimulatedLioBox device;
        private string failure;

        public IConnection Connection { get; set; }

        public string Identity => Connection.Verify(out string information, out string identity) ? identity : null;

        public bool Ready => device != null;

        public bool Error => failure != null;

        public string Advice => failure ?? "";

        public void StartInstrument()
        {
            device = SimulatedLioBox.Find(Connection.Value);
            failure = device == null ? $"No LIO box found on [ {Connection.Value} ]" : null;
        }

        public void StopInstrument() => device = null;

        /// <summary>
        /// LIOSetup passes its generator setup even when it has none; then no stimulator is attached.
        /// </summary>
        public void Initialize(IAnalogGeneratorSetup setup) => stimulators = setup?.Stimulators ?? new List<Stimulator>();

        /// <summary>
        /// A LIO box has no inputs.
        /// </summary>
        public void Initialize(ISweepSamplerSetup setup)
        {
        }

        public List<AnalogGeneratorParameters> AnalogGeneratorParameters =>
            stimulators.Select(stimulator => new AnalogGeneratorParameters(stimulator.MaximalIntensity)).ToList();

        public void Generate(int updateRate, params IStimulus[] stimuli) => device.Generate(updateRate, stimulators, stimuli);
    }
}
