using System;
using System.Globalization;

namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// One step of a pressure program: a step to a pressure that is held for Duration seconds, or
    /// an increment of the pressure by Value per second for Duration seconds.
    /// </summary>
    public class Instruction
    {
        private Instruction(bool increment, double value, double duration)
        {
            IsIncrement = increment;
            Value = value;
            Duration = duration;
        }

        public bool IsIncrement { get; }

        /// <summary>
        /// The pressure of a step, or the change per second of an increment.
        /// </summary>
        public double Value { get; }

        public double Duration { get; }

        public static Instruction Step<T>(T pressure, double duration) =>
            new Instruction(false, Convert.ToDouble(pressure, CultureInfo.InvariantCulture), duration);

        public static Instruction Increment(double delta, double duration) => new Instruction(true, delta, duration);
    }
}
