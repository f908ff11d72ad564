/*
 * Checks text such as a subject ID against an optional regular expression, and an empty expression
 * accepts everything.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace LabBench.Core {
    public class TextValidator {

        [XmlAttribute("regex")]
        public string Expression { get; set; }

        [XmlAttribute("advice")]
        public string Advice { get; set; }

        public bool IsValid(string id) {
            if (string.IsNullOrEmpty(Expression)) return true;
            return RegularExpression.IsMatch(id);
        }

        private Regex _regex;
        private Regex RegularExpression {
            get {
                // Compiled once and cached, so later changes to Expression are ignored. IsMatch is
                // unanchored, so a partial match passes unless the pattern uses ^ and $.
                if (_regex == null) _regex = new Regex(Expression, RegexOptions.Compiled | RegexOptions.Singleline);
                return _regex;
            }
        }
    }
}
