// Stands in for the CPAR cuff pressure algometer hardware (two pressure cuffs, an electronic VAS and
// a stop button), written for the LabBench.Instruments.CPAR driver: only what it calls.
// - Devices: LABBENCH_CPAR_DEVICES, read when first used, lists "Port:SerialNumber" separated by ';'
//   (unset: "COM1:1001").
// - Start runs each cuff's program (its instructions, repeated) from 0 kPa and sends a status every
//   0.05 s of real time; a cuff holds the pressure its program commands and is empty before and
//   after it.
// - The VAS score (SetVas, 0 to 10) and the stop button (PressButton: one press, seen by the next
//   status) are the subject's inputs.
// - The stimulation ends at the press of the stop button that the stop criterion waits for, at a VAS
//   of 10 when the criterion is MECHANICAL_PAIN_THRESHOLD, or when the programs are completed. The
//   last status carries the stop condition, the pressures and VAS score reached as final values, and
//   empty cuffs; Stop ends a stimulation without a last status.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LabBench.Interface.Algometry;

namespace LabBench.Devices
{
    /// <summary>
    /// One status of the simulated algometer, made every 0.05 s while a stimulation runs.
    /// </summary>
    public class CuffStatus : IAlgometerStatus
    {
        public IList<double> ActualPressure { get; internal set; }

        public IList<double> FinalPressure { get; internal set; }

        public double VasScore { get; internal set; }

        public double FinalVasScore { get; internal set; }

        public AlgometerStopCondition StopCondition { get; internal set; }

        public bool StopPressed { get; internal set; }

        public int UpdateCounter { get; internal set; }
    }

    /// <summary>
    /// A simulated two-cuff algometer, named by its port.
    /// </summary>
    public class SimulatedCuffAlgometer
    {
        private static readonly Lazy<List<SimulatedCuffAlgometer>> devices = new Lazy<List<SimulatedCuffAlgometer>>(() =>
        {
            var setting = Environment.GetEnvironmentVariable("LABBENCH_CPAR_DEVICES");
            return (string.IsNullOrWhiteSpace(setting) ? "COM1:1001" : setting)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Trim().Split(':'))
                .Select(p => new SimulatedCuffAlgometer(p[0], int.Parse(p[1])))
                .ToList();
        });

        private readonly object lockObject = new object();
        private readonly List<Instruction>[] programs = { new List<Instruction>(), new List<Instruction>() };
        private readonly int[] repeats = { 1, 1 };
        private int generation;
        private int pressesToStop;
        private bool stopAtVas;
        private AlgometerStopCondition stopCondition;
        private AlgometerStopCondition endCondition;
        private int presses;
        private int pendingPresses;
        private double vas;

        private SimulatedCuffAlgometer(string port, int serialNumber)
        {
            Port = port;
            SerialNumber = serialNumber;
        }

        public static IList<SimulatedCuffAlgometer> Devices => devices.Value.AsReadOnly();

        /// <summary>
        /// The device at a port, or null when none is there.
        /// </summary>
        public static SimulatedCuffAlgometer Find(string port) => devices.Value.FirstOrDefault(d => d.Port == port);

        public string Port { get; }

        public int SerialNumber { get; }

        public bool Running { get; private set; }

        /// <summary>
        /// Receives every status, on the device's own thread while the device is locked: a handler
        /// must not wait for another thread that calls the device.
        /// </summary>
        public event Action<CuffStatus> StatusReceived;

        /// <summary>
        /// Sets the program of a cuff (0 or 1), run repeat times by the next Start.
        /// </summary>
        public void SetProgram(int cuff, int repeat, List<Instruction> program)
        {
            lock (lockObject)
            {
                programs[cuff] = new List<Instruction>(program);
                repeats[cuff] = repeat;
            }
        }

        public void SetVas(double score)
        {
            lock (lockObject)
                vas = score;
        }

        public void PressButton()
        {
            lock (lockObject)
                pendingPresses++;
        }

        /// <summary>
        /// Starts the programs. The button criteria end the stimulation at the first press, except
        /// STIMULUS_STOP, PAIN_TOLERANCE_THRESHOLD and EXTENDED, which report the first press and end
        /// at the second one.
        /// </summary>
        public void Start(AlgometerStopCriterion criterion)
        {
            lock (lockObject)
            {
                pressesToStop = criterion == AlgometerStopCriterion.STIMULUS_STOP ||
                                criterion == AlgometerStopCriterion.PAIN_TOLERANCE_THRESHOLD ||
                                criterion == AlgometerStopCriterion.EXTENDED ? 2 : 1;
                stopAtVas = criterion == AlgometerStopCriterion.MECHANICAL_PAIN_THRESHOLD;
                switch (criterion)
                {
                    case AlgometerStopCriterion.STOP_BUTTON:
                    case AlgometerStopCriterion.STIMULUS_STOP:
                        stopCondition = AlgometerStopCondition.SUBJECT_RESPONSE;
                        endCondition = AlgometerStopCondition.OUT_OF_RANGE;
                        break;
                    case AlgometerStopCriterion.PRIMARY_CHANNEL:
                    case AlgometerStopCriterion.EXTENDED:
                        stopCondition = AlgometerStopCondition.PRIMARY_CHANNEL;
                        endCondition = AlgometerStopCondition.MAX_PRESSURE_REACHED;
                        break;
                    case AlgometerStopCriterion.MECHANICAL_PAIN_THRESHOLD:
                        stopCondition = AlgometerStopCondition.MECHANICAL_PAIN_THRESHOLD;
                        endCondition = AlgometerStopCondition.IDENTICAL_PRESSURE;
                        break;
                    default:
                        stopCondition = AlgometerStopCondition.PAIN_DETECTION_THRESHOLD;
                        endCondition = AlgometerStopCondition.IDENTICAL_PRESSURE;
                        break;
                }
                presses = 0;
                pendingPresses = 0;
                Running = true;
                int run = ++generation;
                var thread = new Thread(() => Run(run)) { IsBackground = true };
                thread.Start();
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                generation++;
                Running = false;
            }
        }

        private void Run(int run)
        {
            var clock = Stopwatch.StartNew();
            for (int n = 1; ; n++)
            {
                int wait = n * 50 - (int)clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep(wait);

                lock (lockObject)
                {
                    // A status is sent inside the lock, so none of a stopped run follows Stop.
                    if (run != generation)
                        return;
                    var status = Update(n);
                    StatusReceived?.Invoke(status);
                    if (status.StopCondition != AlgometerStopCondition.NONE)
                        return;
                }
            }
        }

        private CuffStatus Update(int n)
        {
            double time = n / 20.0;
            bool pressed = pendingPresses > 0;
            presses += pendingPresses;
            pendingPresses = 0;
            double[] pressure = { PressureAt(0, time), PressureAt(1, time) };
            double duration = Enumerable.Range(0, 2).Max(cuff => repeats[cuff] * programs[cuff].Sum(i => i.Duration));

            var condition = AlgometerStopCondition.NONE;
            if (presses >= pressesToStop)
                condition = stopCondition;
            else if (stopAtVas && vas >= 10)
                condition = AlgometerStopCondition.MECHANICAL_PAIN_THRESHOLD;
            else if (time >= duration - 1e-9)
                condition = endCondition;

            if (condition != AlgometerStopCondition.NONE)
                Running = false;
            return new CuffStatus()
            {
                ActualPressure = Running ? pressure : new double[2],
                FinalPressure = pressure,
                VasScore = vas,
                FinalVasScore = vas,
                StopCondition = condition,
                StopPressed = pressed,
                UpdateCounter = n
            };
        }

        /// <summary>
        /// The pressure a cuff's program commands at a time: a step holds its pressure, an increment
        /// changes the pressure it starts from by its rate.
        /// </summary>
        private double PressureAt(int cuff, double time)
        {
            double pressure = 0;
            double start = 0;
            for (int r = 0; r < repeats[cuff]; r++)
            {
                foreach (var instruction in programs[cuff])
                {
                    if (time <= start + instruction.Duration + 1e-9)
                        return instruction.IsIncrement ? pressure + instruction.Value * (time - start) : instruction.Value;
                    pressure = instruction.IsIncrement ? pressure + instruction.Value * instruction.Duration : instruction.Value;
                    start += instruction.Duration;
                }
            }
            return 0;
        }
    }
}
