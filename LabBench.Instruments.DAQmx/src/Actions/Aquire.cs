/*
 * Runs one sweep on a DAQmx device that plays a stimulus waveform and records analog input at the
 * same moment. The analog output task and a counter pulse task both wait on the input task's start
 * trigger, so starting input last releases all three together. Once every task is done, the
 * recorded block goes to OnCompletion subscribers.
 */
using NationalInstruments.DAQmx;
using LabBench.Interface;
using System;
using System.Diagnostics;

namespace LabBench.Instruments.DAQmx.Actions
{
    public class Aquire : DaqAction
    {
        public event EventHandler<double[,]> OnCompletion;

        private readonly AquireParameters parameters;

        /// <summary>
        /// Actions built with the same lock object run Execute one at a time, so their tasks never
        /// contend for the device together.
        /// </summary>
        private readonly object lockObject;
        
        public Aquire(object lockObject, AquireParameters parameters)
        {
            if (lockObject == null) throw new ArgumentNullException("lockObject");
            if (parameters == null) throw new ArgumentNullException("parameters");

            this.parameters = parameters;
            this.lockObject = lockObject;
        }

        protected override void Execute(string device)
        {
            Log.Debug("Sweep Aquisition Started");

            lock (lockObject)
            {
                using (var analogInTask = new global::NationalInstruments.DAQmx.Task("Analog Input"))
                using (var analogOutTask = new global::NationalInstruments.DAQmx.Task("Analog Output"))
                using (var analogTrigger = new global::NationalInstruments.DAQmx.Task("Trigger"))
                {
                    analogInTask.AIChannels.CreateVoltageChannel(parameters.GetAnalogInput(device), "",
                        AITerminalConfiguration.Rse, -10.0, 10.0, AIVoltageUnits.Volts);

                    analogInTask.Timing.ConfigureSampleClock("", parameters.SampleRate,
                        SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, parameters.Samples);

                    Log.Debug("Analog input task [Channels: {0}, SampleRate: {1}, Samples: {2}]",
                        parameters.GetAnalogInput(device), parameters.SampleRate, parameters.Samples);

                    analogOutTask.AOChannels.CreateVoltageChannel(parameters.GetAnalogOutput(device), "",
                        -10.0, 10.0, AOVoltageUnits.Volts);

                    analogOutTask.Timing.ConfigureSampleClock("", parameters.UpdateRate,
                        SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, parameters.WaveformLength);

                    string startTrigger = string.Format("/{0}/ai/StartTrigger", device);

                    analogOutTask.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(
                        startTrigger,
                        DigitalEdgeStartTriggerEdge.Rising);

                    // One pulse on ctr0, delayed by TriggerOffset seconds, with low and high times
                    // both TriggerDuration.
                    analogTrigger.COChannels.CreatePulseChannelTime("/" + device + "/ctr0", "GenerateStimTrigger",
                        COPulseTimeUnits.Seconds, COPulseIdleState.Low, parameters.TriggerOffset, parameters.TriggerDuration, parameters.TriggerDuration);

                    analogTrigger.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/" + device + "/ai/StartTrigger",
                        DigitalEdgeStartTriggerEdge.Rising);

                    // Verifying before writing or starting reports configuration errors while no
                    // task is running.
                    analogTrigger.Control(TaskAction.Verify);
                    analogOutTask.Control(TaskAction.Verify);
                    analogInTask.Control(TaskAction.Verify);

                    var analogOutWriter = new AnalogMultiChannelWriter(analogOutTask.Stream);
                    // autoStart is false, so the waveform waits in the buffer until the task is
                    // started.
                    analogOutWriter.WriteMultiSample(false, parameters.Waveform);

                    // Output and counter start first so they are armed when input starts and
                    // raises ai/StartTrigger; in another order they could miss that trigger.
                    analogOutTask.Start();
                    analogTrigger.Start();
                    analogInTask.Start();

                    analogInTask.WaitUntilDone();
                    analogOutTask.WaitUntilDone();
                    analogTrigger.WaitUntilDone();

                    // The finite acquisition is complete, so the read returns the buffered Samples
                    // per channel as [channel, sample].
                    var analogInReader = new AnalogMultiChannelReader(analogInTask.Stream);

                    ExecutionTime = Toc() - ExecutionDelay;

                    // The read sits inside the event call, so with no subscribers the recorded
                    // data is never read.
                    if (OnCompletion != null) OnCompletion(this, analogInReader.ReadMultiSample(parameters.Samples));

                    // TransmissionTime covers the read and the handlers, measured after
                    // ExecutionTime.
                    TransmissionTime = Toc() - ExecutionTime - ExecutionDelay;
                }
            }
        }
    }
}
