using System;
using System.Linq;
using LabBench.Psychophysics.Estimation.Psi;
using LabBench.Psychophysics.Estimation.UpDown;
using LabBench.Psychophysics.Function;
using Xunit;

namespace LabBench.Tests.Psychophysics
{
    public class EstimationTests
    {
        private const double Threshold = 2.0;

        // A simulated observer that feels every intensity at or above its threshold.
        private static bool Observer(double intensity) => intensity >= Threshold;

        private static double[] Grid(double from, double to, int count) =>
            Enumerable.Range(0, count).Select(i => from + (to - from) * i / (count - 1)).ToArray();

        [Fact]
        public void PsiMethodEstimatesTheThresholdOfTheObserver()
        {
            var method = new PsiMethod()
            {
                NumberOfTrials = 30,
                Function = new Quick() { Gamma = 0.0, Lambda = 0.02 },
                AlphaRange = Grid(0.5, 5.0, 46),
                BetaRange = Grid(-0.5, 1.5, 11),
                IntensityRange = Grid(0.1, 6.0, 60)
            };

            var intensity = method.Setup();
            while (!method.Completed)
                intensity = method.Iterate(Observer(intensity));

            Assert.InRange(method.Estimate.Alpha, Threshold - 0.3, Threshold + 0.3);
            // The observer is a step, so the slope is steep: near the grid's top of 10^1.5.
            Assert.InRange(method.Estimate.Beta, 10.0, Math.Pow(10, 1.5));
        }

        [Fact]
        public void UpDownMethodEstimatesTheThresholdOfTheObserver()
        {
            var method = new UpDownMethod()
            {
                StartIntensity = 0.5,
                StepSizeType = UpDownMethod.StepType.ABSOLUTE,
                StepSizeUp = 0.25,
                StepSizeDown = 0.25,
                MaxIntensity = 10.0,
                StopRule = 6
            };

            var intensity = method.Setup();
            while (!method.Completed)
                intensity = method.Iterate(Observer(intensity));

            // Reversals alternate between the first intensity felt and the last one not felt.
            Assert.Equal((2.0 + 1.75) / 2, method.Threshold, 6);
        }
    }
}
