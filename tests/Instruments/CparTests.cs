/*
 * Drives the first simulated cuff algometer through the algometry connection factory and checks
 * its status stream. The Run helper starts a stimulation and polls updates every 10 ms until a
 * status carries a stop condition. It returns all statuses, the stopping one included. Tests set a
 * program on each of the two channels before running, and each stops the instrument afterwards.
 * The device field is static, so every test acts on the same simulated unit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LabBench.Devices;
using LabBench.Instruments.CPAR;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using Xunit;

namespace LabBench.Tests.Instruments
{
    public class CparTests
    {
        private static readonly SimulatedCuffAlgometer device = SimulatedCuffAlgometer.Devices[0];

        private static IPressureAlgometer StartAlgometer()
        {
            // Registers the factories that GetFactory looks up below.
            DependencyInjector.Run();
            var algometer = (IPressureAlgometer)ConnectionManager.GetFactory(InstrumentType.Algometry).Parse(device.Port).Create();
            algometer.StartInstrument();
            return algometer;
        }

        /// <summary>
        /// Runs a stimulation until it stops, calling onStatus for each status before the last.
        /// </summary>
        private static List<IAlgometerStatus> Run(IPressureAlgometer algometer, AlgometerStopCriterion criterion, Action<IAlgometerStatus> onStatus)
        {
            var statuses = new List<IAlgometerStatus>();
            algometer.Ping = true;
            algometer.StartStimulation(criterion, false);
            // Polls for at most 10 s and then throws, so a stimulation that never stops fails the
            // test instead of hanging it.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 10; Thread.Sleep(10))
            {
                foreach (var status in algometer.GetUpdates())
                {
                    statuses.Add(status);
                    // The stopping status is returned without passing it to onStatus, so callbacks
                    // only ever see running statuses.
                    if (status.StopCondition != AlgometerStopCondition.NONE)
                        return statuses;
                    onStatus(status);
                }
            }
            throw new TimeoutException("The stimulation did not stop");
        }

        [Fact]
        public void TheFactoryListsTheSimulatedAlgometersWithTheirIdentity()
        {
            DependencyInjector.Run();
            var connections = ConnectionManager.GetFactory(InstrumentType.Algometry).GetPossibleConnections();

            Assert.Equal(SimulatedCuffAlgometer.Devices.Select(d => d.Port), connections.Select(c => c.Value));
            Assert.True(connections[0].Verify(out _, out string identity));
            Assert.Equal($"CPAR-{device.SerialNumber}", identity);
        }

        [Fact]
        public void TheCuffsFollowTheirProgramsToTheEnd()
        {
            var algometer = StartAlgometer();
            algometer.Channels[0].SetStimulus(1, new List<Instruction> { Instruction.Increment(20, 0.5) });
            algometer.Channels[1].SetStimulus(2, new List<Instruction> { Instruction.Step(30, 0.1), Instruction.Step(0, 0.1) });

            var statuses = Run(algometer, AlgometerStopCriterion.PAIN_DETECTION_THRESHOLD, status => { });
            algometer.StopInstrument();

            // 10 statuses in 0.5 s: the ramp rises 1 kPa a status; the second cuff pulses twice.
            Assert.Equal(Enumerable.Range(1, 10), statuses.Select(s => s.UpdateCounter));
            Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6, 7, 8, 9 }, statuses.Take(9).Select(s => Math.Round(s.ActualPressure[0], 6)));
            Assert.Equal(new[] { 30.0, 30, 0, 0, 30, 30, 0, 0, 0 }, statuses.Take(9).Select(s => s.ActualPressure[1]));
            Assert.Equal(AlgometerStopCondition.IDENTICAL_PRESSURE, statuses.Last().StopCondition);
            // The final pressure is the ramp's end value, 20 × 0.5 = 10 kPa.
            Assert.Equal(10, statuses.Last().FinalPressure[0], 6);
        }

        [Theory]
        [InlineData(AlgometerStopCriterion.STOP_BUTTON, 1, AlgometerStopCondition.SUBJECT_RESPONSE)]
        [InlineData(AlgometerStopCriterion.PRIMARY_CHANNEL, 1, AlgometerStopCondition.PRIMARY_CHANNEL)]
        [InlineData(AlgometerStopCriterion.PAIN_TOLERANCE_THRESHOLD, 2, AlgometerStopCondition.PAIN_DETECTION_THRESHOLD)]
        public void TheCuffStopsOnTheButton(AlgometerStopCriterion criterion, int presses, AlgometerStopCondition condition)
        {
            var algometer = StartAlgometer();
            // The ramp of 10 kPa/s for 5 s adds 0.5 kPa per status. The second channel gets an
            // empty program.
            algometer.Channels[0].SetStimulus(1, new List<Instruction> { Instruction.Increment(10, 5) });
            algometer.Channels[1].SetStimulus(1, new List<Instruction>());

            // Each press is made once the status has shown the one before.
            bool waiting = false;
            // The waiting flag holds off the next press until a status reports the previous one,
            // so each press is seen as one distinct press.
            var statuses = Run(algometer, criterion, status =>
            {
                if (status.StopPressed)
                    waiting = false;
                else if (!waiting)
                {
                    device.PressButton();
                    waiting = true;
                }
            });
            algometer.StopInstrument();

            var last = statuses.Last();
            Assert.Equal(condition, last.StopCondition);
            // The count includes the stopping status. One press is enough for the stop button and
            // the primary channel, and two for the tolerance criterion.
            Assert.Equal(presses, statuses.Count(s => s.StopPressed));
            Assert.True(last.StopPressed);
            // At 0.5 kPa per status, the pressure reached when the stop happens is the update
            // count × 0.5.
            Assert.Equal(last.UpdateCounter * 0.5, last.FinalPressure[0], 6);
            // After the stop the cuff is deflated, while FinalPressure keeps the pressure it had
            // reached.
            Assert.Equal(0, last.ActualPressure[0]);
        }
    }
}
