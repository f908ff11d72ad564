using Microsoft.Scripting.Hosting;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace LabBench.Core.Stimulation
{
    /// <summary>
    /// Error that can occur when setting up an arbitrary stimulus.
    /// </summary>
    public enum ArbitraryStimulusErrors
    {
        /// <summary>
        /// Numbering starts at 1, so zero never names an arbitrary stimulus error; later members
        /// follow in order.
        /// </summary>
        NoStimulusDuration = 1,
        NoDelay,
        NoExpression
    }
}
