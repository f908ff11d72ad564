using System.Collections.Generic;

namespace LabBench.Interface.Algometry
{
    /// <summary>
    /// One cuff of a pressure algometer.
    /// </summary>
    public interface IPressureChannel
    {
        /// <summary>
        /// Sets the pressure program, run repeat times; an empty program leaves the cuff unused.
        /// </summary>
        void SetStimulus(int repeat, List<Instruction> program);
    }
}
