/*
 * Checks a number against a lower and an upper bound, each inclusive or exclusive, and builds
 * matching advice text.
 */
using System.Xml.Serialization;

namespace LabBench.Core {
    public class NumberValidator {
        private string _advice = null;

        [XmlAttribute("max")]
        public double Maximum { get; set; }
        [XmlAttribute("max-included")]
        public bool MaximumIncluded { get; set; }
        [XmlAttribute("min")]
        public double Minimum { get; set; }
        [XmlAttribute("min-included")]
        public bool MinimumIncluded { get; set; }
        public string Advice {
            get {
                // Built on first read and cached, so bounds changed afterwards are not reflected
                // in the advice.
                if (_advice == null) _advice = CreateAdvice();
                return _advice;
            }
        }

        private string CreateAdvice() {
            var maxAdvice = (MaximumIncluded) ? "smaller or equal to" : "smaller than";
            var minAdvice = (MinimumIncluded) ? "larger or equal to" : "larger than";
            return $"The number must be {minAdvice} {Minimum} and {maxAdvice} {Maximum}";
        }
        /// <summary>
        /// Example: Minimum 0 included and Maximum 10 excluded accept 0 and 9.5 but reject 10 and
        /// -0.1. The advice then reads "larger or equal to 0 and smaller than 10".
        /// </summary>
        public bool IsValid(double x) {
            if(MaximumIncluded) {
                if (x > Maximum) return false;
            } else {
                if (x >= Maximum) return false;
            }
            if (MinimumIncluded) {
                if (x < Minimum) return false;
            } else {
                if (x <= Minimum) return false;
            }
            return true;
        }
    }
}
