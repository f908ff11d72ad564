/*
 * Plays a waveform from GenerateParameters on a device's analog outputs as one finite run, with a
 * counter pulse on ctr0 started by the output's own start trigger. Tasks are configured, verified,
 * loaded, started and waited on under a shared lock, and then OnCompletion fires.
 */
using LabBench.Interface;
using NationalInstruments.DAQmx;
using System;

namespace LabBench.Instruments.DAQmx.Actions
{
    public class Generate : DaqAction
    {
        /// <summary>
        /// Always raised with 0; it only signals that output has finished.
        /// </summary>
        public event EventHandler<int> OnCompletion;

        private readonly GenerateParameters parameters;

        private readonly object lockObject;

        public Generate(object lockObject, GenerateParameters parameters)
        {
            if (lockObject == null) throw new ArgumentNullException("lockObject");
            if (parameters == null) throw new ArgumentNullException("parameters");

            this.parameters = parameters;
            this.lockObject = lockObject;
        }

        protected override void Execute(string device)
        {
            Log.Debug("Stimulus Generation Started");

            lock (lockObject)
            {
                using (var analogOutTask = new global::NationalInstruments.DAQmx.Task("Analog Output"))
                using (var analogTrigger = new global::NationalInstruments.DAQmx.Task("Trigger"))
                {
                    Log.Debug("Analog output: {0}", parameters.GetAnalogOutput(device));

                    analogOutTask.AOChannels.CreateVoltageChannel(parameters.GetAnalogOutput(device), "",
                        -10.0, 10.0, AOVoltageUnits.Volts);

                    analogOutTask.Timing.ConfigureSampleClock("", parameters.UpdateRate,
                        SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, parameters.WaveformLength);

                    // Pulse delayed TriggerOffset seconds with low and high times both
                    // TriggerDuration, fired off ao/StartTrigger so it lines up with the start of
                    // the waveform.
                    analogTrigger.COChannels.CreatePulseChannelTime("/" + device + "/ctr0", "GenerateStimTrigger",
                        COPulseTimeUnits.Seconds, COPulseIdleState.Low, parameters.TriggerOffset, parameters.TriggerDuration, parameters.TriggerDuration);

                    analogTrigger.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/" + device + "/ao/StartTrigger",
                        DigitalEdgeStartTriggerEdge.Rising);

                    analogOutTask.Control(TaskAction.Verify);
                    analogTrigger.Control(TaskAction.Verify);

                    var analogOutWriter = new AnalogMultiChannelWriter(analogOutTask.Stream);
                    // Not auto-started; the buffered samples play when analogOutTask.Start runs.
                    analogOutWriter.WriteMultiSample(false, parameters.Waveform);

                    // The counter is started first so it is armed before the output task starts
                    // and raises ao/StartTrigger.
                    analogTrigger.Start();
                    analogOutTask.Start();

                    analogOutTask.WaitUntilDone();
                    analogTrigger.WaitUntilDone();

                    // ExecutionTime stops here, before the handlers run; TransmissionTime measures
                    // what follows.
                    ExecutionTime = Toc() - ExecutionDelay;

                    if (OnCompletion != null) OnCompletion(this, 0);

                    TransmissionTime = Toc() - ExecutionTime - ExecutionDelay;
                }
            }
        }
    }
}
