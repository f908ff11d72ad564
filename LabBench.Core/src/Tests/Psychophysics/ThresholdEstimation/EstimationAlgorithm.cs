/*
 * Contract for an adaptive threshold procedure: Initialize returns the first value, and Iterate
 * takes each response and returns the next value until Completed.
 */
using LabBench.Export;
using LabBench.Psychophysics;
using LabBench.Core.Data;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    public abstract class EstimationAlgorithm
    {
        public abstract double Initialize();

        public abstract double Iterate(bool response);

        public abstract PsychometricFunction Estimate { get; }

        public abstract bool Completed { get; }

    }
}
