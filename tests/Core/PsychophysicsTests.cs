/*
 * Runs psychophysics and electrophysiology tests against the simulated DAQmx board and display,
 * with callbacks playing the subject. The XML constants Daq and Roi are shared between tests.
 * Threshold estimation is run with a psi and an up-down method, and the result must land on the
 * simulated subject's 4.5 mA boundary. A psi grid's spacing, point hashing and cold-pressor timing
 * are checked directly. The region-of-interest test must complete first, because the
 * stimulus-response test refers to it by ID and runs afterwards in the same protocol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LabBench.Core;
using LabBench.Core.Data;
using LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest;
using LabBench.Core.Tests.ElectroPhysiology.StimulusResponse;
using LabBench.Core.Tests.Psychophysics.ColdPresser;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation.Algorithms;
using LabBench.Devices;
using LabBench.Interface;
using LabBench.Storage;
using NationalInstruments.DAQmx;
using Xunit;

namespace LabBench.Tests.Core
{
    /// <summary>
    /// The DAQmx board drives a DS5 of 20 mA at 10 V, so a stimulus of x mA is x / 2 V, and samples
    /// it back on its amplifier channel; its port0/line0 is the response button.
    /// </summary>
    public class PsychophysicsTests
    {
        /// <summary>
        /// Board d has a stimulator of 20 mA full scale and one amplifier channel a of 10 V full
        /// scale. These give the mA-to-volt halving the asserts rely on.
        /// </summary>
        private const string Daq = "<daqmx id='d'><stimulators><ds5 maximal-intensity='20'/></stimulators>" +
            "<amplifiers><generic-amplifier id='a' name='A' maximal-output-voltage='10'/></amplifiers></daqmx>";

        /// <summary>
        /// The ROI test samples 10 ms at 10 kHz (100 samples) on amplifier channel a. It starts at
        /// 2 mA and steps by an absolute 2 mA, up to 20 mA. It delivers a 2 ms pulse after a 2 ms
        /// delay and measures peak to peak between 0 and 8 ms.
        /// </summary>
        private const string Roi = "<electrophysiology-region-of-interest ID='R' name='R' channel='a' sample-rate='10000' sample-duration='10' " +
            "stimulus-update-rate='10000' initial-intensity='2' intensity-step='2' maximal-intensity='20' step-is-relative='False'>" +
            "<roi type='single-response' response-calculation='peak-to-peak' t1='0' t2='8'/><pulse Is='x' Ts='2' Tdelay='2'/></electrophysiology-region-of-interest>";

        /// <summary>
        /// The subject perceives stimuli above 4.5 mA and answers on the button or the display.
        /// </summary>
        [Theory]
        [InlineData("<psi-method number-of-trials='20'><quick alpha='0.5' beta='1' lambda='0.02' gamma='0'/><alpha n='20' x0='0.05' x1='1' type='linspace'/>" +
            "<beta n='3' x0='0' x1='1' type='linspace'/><intensity n='20' x0='0.05' x1='1' type='linspace'/></psi-method>",
            "<yes-no-task><sampling sample-rate='10000' sample-duration='2'/></yes-no-task>", 4.5, 0.5)]
        [InlineData("<up-down-method start-intensity='0.1' step-size-up='0.1' step-size-down='0.1' stop-rule='4'/>",
            "<forced-yes-no-task display-width='100' display-height='50'/>", 4.5, 1e-6)]
        public void ThresholdEstimationFindsTheThreshold(string algorithm, string task, double threshold, double tolerance)
        {
            // The device list adds display s to board d. Each "Role=id" string maps a role the
            // test needs to one of those devices.
            var test = CoreFixture.OpenTest<ThresholdEstimationTest>("<psychophysics-threshold-estimation ID='T' name='T'><update-rate-deterministic value='50'/>" +
                $"<channels><channel ID='C' name='C' channel-type='single-sample' Imax='10'>{algorithm}<pulse Is='x' Ts='1' Tdelay='0'/></channel></channels>{task}" +
                "</psychophysics-threshold-estimation>", Daq + "<display id='s'/>", "Stimulator=d", "SweepSampler=d", "Button=d", "Display=s");
            var channel = test.Channels[0];
            // The sampler instance the test uses, read here so the callback can see each sweep as
            // it arrives.
            var sampler = CoreFixture.Instrument<ISweepSampler>();

            // The callback runs once per step of the test and acts as the subject for the stimulus
            // just given.
            CoreFixture.Run(test, () =>
            {
                // NaN intensity means no stimulus is pending, so the subject gives no answer.
                if (double.IsNaN(channel.Intensity))
                    return;
                bool perceived = channel.Intensity > 4.5;
                // Waits up to 2 s for the sweep whose peak equals this stimulus in volts
                // (intensity / 2, within 0.01), so the answer is tied to the right trial rather
                // than a stale sweep.
                if (test.SampleResponses)
                    Assert.True(SpinWait.SpinUntil(() => sampler.Sweep != null && Math.Abs(sampler.Sweep[0].Max() - channel.Intensity / 2) < 0.01, 2000));
                // In the forced task the subject clicks at mid height, at x = 0.75 when perceived
                // and 0.25 otherwise. In the yes-no task, not pressing means "no".
                if (test.Response is LabBench.Core.Tests.Psychophysics.ThresholdEstimation.ResponseTasks.ForcedYesNoResponse)
                    SimulatedDisplay.Devices[0].Click(perceived ? 0.75 : 0.25, 0.5);
                else if (perceived)
                    CoreFixture.Press();
            });

            Assert.Equal(TestState.PENDING, test.State);
            // The session result is keyed by the test ID "T". Single() expects one estimate for
            // the one channel.
            var estimate = ((ThresholdResult)test.Session["T"]).Estimates.Single();
            Assert.True(estimate.Available);
            Assert.InRange(estimate.Value, threshold - tolerance, threshold + tolerance);
            // Each recorded data point must agree with the subject's rule, which proves responses
            // were stored against the intensity that caused them.
            Assert.All(estimate.DataPoints, p => Assert.Equal(p.Intensity > 4.5, p.Response));
            if (test.SampleResponses)
                Assert.All(estimate.DataPoints, p => Assert.Equal(p.Intensity / 2, p.Sweep.Channels[0].Max, 2));
            test.Accept();
            // Accepting the test stops its response task.
            Assert.Equal(ResponseAlgorithm.ResponseState.STOPPED, test.Response.State);
        }

        [Fact]
        public void EqualPointsHashAlike()
        {
            // Two points with equal coordinates and status must collapse to one set entry, so
            // their Equals and GetHashCode agree.
            Assert.Single(new HashSet<Point> { new Point(1, 2, PointStatus.ACTIVE), new Point(1, 2, PointStatus.ACTIVE) });
        }

        [Fact]
        public void APercentwisePsiGridIsGeometricFromX0ToX1()
        {
            // The alpha, beta and intensity ranges carry no type attribute, so this test pins down
            // the default spacing.
            var protocol = ("<protocol id='p' name='P'><tests><psychophysics-threshold-estimation ID='T' name='T'><channels><channel ID='C' name='C' Imax='10'>" +
                "<psi-method><quick alpha='0.5' beta='1' lambda='0.02' gamma='0'/><alpha n='3' x0='0.1' x1='10'/><beta n='5' x0='0.5' x1='20'/>" +
                "<intensity n='3' x0='0.1' x1='1'/></psi-method><pulse Is='x' Ts='1' Tdelay='0'/></channel></channels><yes-no-task/>" +
                "</psychophysics-threshold-estimation></tests></protocol>").ToObject<Protocol>();
            var psi = (PsiAlgorithm)((ThresholdEstimationTest)protocol.Tests[0]).Channels[0].Algorithm;

            // Three geometric points from 0.1 to 10 have a ratio of 10 per step: 0.1, 1, 10.
            // Rounding to 9 places absorbs floating-point error.
            Assert.Equal(new[] { 0.1, 1, 10 }, psi.AlphaRange.Generate().Select(x => Math.Round(x, 9)));
            // Five points from 0.5 to 20 span a ratio of 40 over four steps, so point i is 0.5 ·
            // 40^(i/4).
            Assert.Equal(Enumerable.Range(0, 5).Select(i => Math.Round(0.5 * Math.Pow(40, i / 4.0), 9)), psi.BetaRange.Generate().Select(x => Math.Round(x, 9)));
        }

        [Fact]
        public void ColdPressorTimesThePresses()
        {
            // The test measures both thresholds with a 10 s limit and listens on BUTTON_1 of board
            // d.
            var test = CoreFixture.OpenTest<ColdPressorTest>("<psychophysics-cold-pressor ID='T' name='T' measurement='BOTH' time-limit='10' button='BUTTON_1'/>", Daq, "Button=d");

            test.Start();
            // The hand goes in (press and release), then the subject presses at the PDT and the PTT.
            foreach (var pressed in new[] { true, false, false, true, false, false, false, true })
            {
                // The line is written inverted because the button pulls its line low when pressed.
                // Each step holds the line for 50 ms and then runs the test for 50 ms.
                Device.SetLine(CoreFixture.ButtonLine, !pressed);
                Thread.Sleep(50);
                test.Run(50);
            }
            // Releases the button so the simulated board is left unpressed for later tests.
            Device.SetLine(CoreFixture.ButtonLine, true);

            Assert.Equal(TestState.PENDING, test.State);
            var result = (ColdPressorResult)test.Session["T"];
            Assert.True(result.Responder);
            Assert.InRange(result.PDT, 0.09, 2);
            // The third and fourth presses are four steps apart against three for the second and
            // third, hence the wider range for the gap between the thresholds.
            Assert.InRange(result.PTT - result.PDT, 0.14, 3);
        }

        /// <summary>
        /// Runs a ROI test once, from the first stimulus to completion, and returns the threshold
        /// it set. The stimulus-response test needs this before it can run.
        /// </summary>
        private static double SetRegion(ROITest test)
        {
            test.Start();
            // One increase moves the intensity from the initial 2 mA to 4 mA.
            test.IncreaseIntensity();
            test.Stimulate();
            var result = (ROIResult)test.Session[test.ID];
            // Runs the test in 10 ms slices, for up to 5 s, until the stimulus's sweep has been
            // recorded.
            Assert.True(SpinWait.SpinUntil(() => { test.Run(10); return result.Sweeps.Count > 0; }, 5000));
            // The threshold is taken from the recorded values of the ROI's own channel.
            Assert.True(test.SetThreshold(result.Sweeps[0].Channels[result.Channel].Values, out double threshold));
            test.CompleteTest();
            return threshold;
        }

        [Fact]
        public void RegionOfInterestSetsTheThresholdFromASweep()
        {
            var test = CoreFixture.OpenTest<ROITest>(Roi, Daq, "Stimulator=d", "SweepSampler=d");

            var threshold = SetRegion(test);

            // Half the 2 V peak to peak of a 4 mA pulse.
            Assert.Equal(1.0, threshold, 3);
            Assert.Equal(TestState.COMPLETED, test.State);
        }

        [Fact]
        public void StimulusResponseRaisesTheIntensityUntilStopped()
        {
            // The protocol holds the ROI test followed by a stimulus-response test that names R as
            // its ROI. Each test type gets its own device assignment, and only the second one uses
            // the button.
            var session = CoreFixture.Open($"<protocol id='p' name='P'><tests>{Roi}<electrophysiology-stimulus-response ID='S' name='S' channel='a' " +
                "sample-rate='10000' sample-duration='10' stimulus-update-rate='10000' roi-test-identifier='R' initial-intensity='2' intensity-increase='0.5' " +
                "maximal-intensity='20'><manual-stop-criterion/><pulse Is='x' Ts='2' Tdelay='2'/></electrophysiology-stimulus-response></tests></protocol>",
                out var experiment, Daq, CoreFixture.Assign("electrophysiology-region-of-interest", "Stimulator=d", "SweepSampler=d") +
                CoreFixture.Assign("electrophysiology-stimulus-response", "Stimulator=d", "SweepSampler=d", "Button=d"));
            SetRegion((ROITest)experiment.Protocol.Tests[0]);
            var test = (SRTest)experiment.Protocol.Tests[1];

            // The press that stops the manual criterion is made once three responses have been
            // recorded.
            CoreFixture.Run(test, () => { if (((SRResult)session["S"]).Responses.Count == 3) CoreFixture.Press(); });

            Assert.Equal(TestState.PENDING, test.State);
            var result = (SRResult)session["S"];
            // Each step multiplies the intensity by 1 + 0.5: 2, 3, 4.5, 6.75. Four intensities are
            // expected although the press came at three responses.
            Assert.Equal(new[] { 2, 3, 4.5, 6.75 }, result.Intensities);
            // Zip pairs each response with its intensity and stops at the shorter list. Each
            // response must equal intensity / 2 V to two decimals.
            Assert.All(result.Intensities.Zip(result.Responses, (i, r) => r - i / 2), d => Assert.Equal(0, d, 2));
        }
    }
}
