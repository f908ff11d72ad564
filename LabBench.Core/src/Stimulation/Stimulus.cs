/*
 * Abstract base shared by all stimulus shapes. Subclasses supply the time span, parameter
 * evaluation, value and slope sampling, visitor dispatch and shape-specific checks. Validate runs
 * a common Tmin/Tmax check before the subclass checks. Generate samples GetValue on a uniform grid
 * to build a Waveform.
 */
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using System;
using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
     public abstract class Stimulus : IStimulus
     {
         public abstract double Tmax { get; }
         public abstract double Tmin { get; }

         public abstract void Evaluate (double x);

         public abstract double GetValue(double time);
         public abstract double GetSlope(double time);

        protected abstract  void DoValidation(ValidationResultCollection validator);
        public abstract void Visit(IStimulusVisitor visitor);
        
        /// <summary>
        /// Tmax and Tmin are read here, so for the calculated shapes this check depends on whether
        /// Evaluate has already run.
        /// </summary>
        public void Validate(ValidationResultCollection validator)
        {
            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }

            if (this.Tmax < this.Tmin)
                validator.Error(ErrorGroup.Stimulus, StimulusError.MaximumSmallerThanMinimum, String.Format("Tmax ({0}) is smaller than Tmin {1}", this.Tmax, this.Tmin));

            DoValidation(validator);
        }

        /// <summary>
        /// Times are treated as milliseconds and rate as samples per second. With t0 0, t1 100 and
        /// rate 1000, items = ceil(0.001*100*1000) = 100 and dT = 1, giving samples at 0..99. When
        /// t1 &lt; t0, items is negative and new double[items] throws OverflowException.
        /// </summary>
        public  Waveform Generate(double t0, double t1, double rate)
        {
            var items = (int) Math.Ceiling(0.001*(t1 - t0)*rate);

            var dT = 1000/rate;

            var time = t0;

            var pValues = new double[items];
            var pTime = new double[items];

            for (var i = 0; i < items; i++)
            {
                pValues[i] = GetValue(time);
                pTime[i] = time;
                time += dT;
            }

            return new Waveform(pTime, pValues);
        }
    }
}
