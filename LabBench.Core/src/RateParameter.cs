/*
 * Abstract source of an integer rate value, which subclasses supply.
 */
using System.Xml.Serialization;

namespace LabBench.Core {
    public abstract class RateParameter {
        public abstract int GetValue();
    }
}
