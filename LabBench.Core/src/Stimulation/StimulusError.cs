using Microsoft.Scripting.Utils;
using System.CodeDom;
using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
    /// <summary>
    /// Types of errors that may occur when setting up a stimulus
    /// </summary>
    public enum StimulusError
    {
        /// <summary>
        /// The maximum value is lower than the minimum value.
        /// </summary>
        MaximumSmallerThanMinimum = 1
    }
}
