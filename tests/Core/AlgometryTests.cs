/*
 * Runs each algometry test type once on one simulated cuff and checks the numbers it records. Each
 * test builds a test element, opens it through Cuff on a single device c assigned to the
 * instrument Algometer, and runs it with RunCuff. RunCuff takes a function giving the subject's
 * VAS after each status and the status numbers after which the button is pressed. Every expected
 * value follows from the status timing in the class summary.
 */
using System;
using System.Linq;
using LabBench.Core.Tests.Algometry;
using LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation;
using LabBench.Core.Tests.Algometry.ConditionedPain;
using LabBench.Core.Tests.Algometry.ConditionedPainRating;
using LabBench.Core.Tests.Algometry.StaticTemporalSummation;
using LabBench.Core.Tests.Algometry.StaticTemporalSummationRating;
using LabBench.Core.Tests.Algometry.StimulusRating;
using LabBench.Core.Tests.Algometry.StimulusResponse;
using LabBench.Core.Tests.Algometry.TemporalSummation;
using Xunit;

namespace LabBench.Tests.Core
{
    /// <summary>
    /// The cuffs send a status every 0.05 s: a ramp of 50 kPa/s rises 2.5 kPa a status. A press after
    /// status n is seen in status n + 1; a VAS set after status n is recorded with status n + 1.
    /// </summary>
    public class AlgometryTests
    {
        /// <summary>
        /// Shared by both conditioned tests. The stimulus ramps at 50 kPa/s, and the conditioning
        /// cuff ramps at 100 kPa/s to 25 kPa, so it reaches that pressure in 0.25 s, which is 5
        /// statuses.
        /// </summary>
        private const string Conditioning = "primary-cuff='1' conditional-pressure='25' delta-conditional-pressure='100' pressure-limit='100' delta-pressure='50'";

        /// <summary>
        /// The device element and the Algometer=c assignment are the same for every test; only the
        /// test element differs.
        /// </summary>
        private static T Cuff<T>(string test) where T : AlgometryTest, new() => CoreFixture.OpenTest<T>(test, "<cpar id='c'/>", "Algometer=c");

        [Fact]
        public void StimulusRatingMarksThresholdsWithTheButton()
        {
            var test = Cuff<AlgometryStimulusRatingTest>("<algometry-stimulus-rating ID='T' name='T' primary-cuff='1' pressure-limit='100' delta-pressure='50' measurement='BOTH'/>");

            // The presses after statuses 8 and 16 are seen in statuses 9 and 17. At 2.5 kPa a
            // status, that gives 9 × 2.5 = 22.5 kPa and 17 × 2.5 = 42.5 kPa.
            var result = CoreFixture.RunCuff<AlgometryStimulusRatingResult>(test, s => 0, 8, 16);

            Assert.Equal(22.5, result.PDT, 6);
            Assert.Equal(42.5, result.PTT, 6);
            Assert.True(result.Responder);
        }

        [Fact]
        public void ConditionedPainModulationTakesThresholdsFromTheVas()
        {
            var test = Cuff<AlgometryConditionedPainTest>($"<algometry-conditioned-pain-modulation ID='T' name='T' {Conditioning} vas-pdt='1.2' stop-mode='MECHANICAL_PAIN_THRESHOLD'/>");

            // The VAS follows the primary cuff's own pressure, so the thresholds match those of
            // the unconditioned stimulus-response test below.
            var result = CoreFixture.RunCuff<AlgometryConditionedPainResult>(test, s => s.ActualPressure[0] / 5);

            Assert.Equal(10, result.PDT, 6);
            Assert.Equal(52.5, result.PTT, 6);
            Assert.Equal(10, result.PTL, 6);
            // The conditioning cuff holds the 25 kPa given as conditional-pressure.
            Assert.Equal(25, result.ConditioningPressure.Max(), 6);
        }

        [Fact]
        public void ConditionedPainRatingMarksThresholdsWithTheButton()
        {
            var test = Cuff<AlgometryConditionedPainRatingTest>($"<algometry-conditioned-pain-rating ID='T' name='T' {Conditioning} measurement='BOTH'/>");

            // The presses are seen in statuses 9 and 17, as in the stimulus-rating test, but the
            // asserted pressures are 10 and 30 kPa. That is 4 and 12 steps of 2.5 kPa, so the ramp
            // starts 5 statuses late, which matches the time the conditioning cuff takes to reach
            // 25 kPa.
            var result = CoreFixture.RunCuff<AlgometryConditionedPainRatingResult>(test, s => 0, 8, 16);

            Assert.Equal(10, result.PDT, 6);
            Assert.Equal(30, result.PTT, 6);
            Assert.True(result.Responder);
        }

        [Fact]
        public void StaticTemporalSummationRatingTimesThePresses()
        {
            var test = Cuff<AlgometryStaticTemporalSummationRatingTest>("<algometry-static-temporal-summation-rating ID='T' name='T' primary-cuff='1' pressure-stimulate='30' stimulus-duration='2' measurement='BOTH'/>");

            // The pressure is held constant, so the thresholds are times. The presses are seen in
            // statuses 11 and 21, and 11 × 0.05 = 0.55 s and 21 × 0.05 = 1.05 s.
            var result = CoreFixture.RunCuff<AlgometryStaticTemporalSummationRatingResult>(test, s => 0, 10, 20);

            Assert.Equal(0.55, result.PDT, 6);
            Assert.Equal(1.05, result.PTT, 6);
            Assert.True(result.Responder);
        }

        [Fact]
        public void StimulusResponseTakesThresholdsFromTheVas()
        {
            var test = Cuff<AlgometryStimulusResponseTest>("<algometry-stimulus-response ID='T' name='T' primary-cuff='1' pressure-limit='100' delta-pressure='50' vas-pdt='1.2' stop-mode='MECHANICAL_PAIN_THRESHOLD'/>");

            // The VAS is pressure / 5. After status 3 (7.5 kPa) it becomes 1.5, the first value at
            // or above vas-pdt 1.2, and it is recorded with status 4 at 10 kPa. Likewise, VAS 10
            // is set at 50 kPa and recorded at 52.5 kPa.
            var result = CoreFixture.RunCuff<AlgometryStimulusResponseResult>(test, s => s.ActualPressure[0] / 5);

            Assert.Equal(10, result.PDT, 6);
            Assert.Equal(52.5, result.PTT, 6);
            Assert.Equal(10, result.PTL, 6);
        }

        [Fact]
        public void TemporalSummationRecordsARatingPerStimulus()
        {
            var test = Cuff<AlgometryTemporalSummationTest>("<algometry-temporal-summation ID='T' name='T' primary-cuff='1' pressure-stimulate='30' t-on='0.2' t-off='0.2' number-of-stimuli='3'/>");
            double vas = 0;

            // The VAS rises 0.25 for each status in which the cuff holds pressure. A t-on of 0.2 s
            // is 4 statuses, so each stimulus adds 1, and the three ratings are 1, 2 and 3.
            var result = CoreFixture.RunCuff<AlgometryTemporalSummationResult>(test, s => vas += s.ActualPressure[0] > 0 ? 0.25 : 0);

            Assert.Equal(new[] { 1.0, 2, 3 }, result.Responses);
        }

        [Fact]
        public void StaticTemporalSummationRecordsTheVasOnBothCuffs()
        {
            var test = Cuff<AlgometryStaticTemporalSummationTest>("<algometry-static-temporal-summation ID='T' name='T' primary-cuff='1' pressure-stimulate='30' stimulus-duration='0.5' second-cuff='true'/>");

            // A stimulus-duration of 0.5 s is 10 statuses. Each status records the VAS set after
            // the status before it, starting from the 0 set before the run, so the recorded values
            // are 0, 0.5, …, 4.5.
            var result = CoreFixture.RunCuff<AlgometryStaticTemporalSummationResult>(test, s => s.UpdateCounter / 2.0);

            Assert.Equal(Enumerable.Range(0, 10).Select(i => i / 2.0), result.VAS);
            Assert.All(result.StimulationPressure.Concat(result.ConditioningPressure), p => Assert.Equal(30, p));
        }

        [Fact]
        public void ArbitraryTemporalSummationRecordsARatingPerStimulus()
        {
            var test = Cuff<AlgometryArbitraryTemporalSummationTest>("<algometry-arbitrary-temporal-summation ID='T' name='T' primary-cuff='1'>" +
                "<pressure-stimulate><p value='20'/><p value='40'/></pressure-stimulate><t-on><t value='0.2'/><t value='0.1'/></t-on>" +
                "<t-off><t value='0.2'/><t value='0.1'/></t-off></algometry-arbitrary-temporal-summation>");
            double peak = 0;

            // The VAS is the highest pressure so far / 10, so stimuli of 20 and 40 kPa give
            // ratings of 2 and 4.
            var result = CoreFixture.RunCuff<AlgometryArbitraryTemporalSummationResult>(test, s => (peak = Math.Max(peak, s.ActualPressure[0])) / 10);

            Assert.Equal(new[] { 2.0, 4 }, result.Responses);
        }
    }
}
