using System;
using System.Xml.Serialization;

namespace LabBench.Core.Scripting
{
	/// <summary>
	/// Holds either literal text, or a "dynamic:" prefixed Python expression that is evaluated to a
	/// string each time.
	/// </summary>
	public class TextEngine
	{
		// The name of the text engine
		public string Name { get; }

		// The text expression
		public string Expression { 
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				_dynamic = IsDynamic(value);
				if (_dynamic)
				{
                    // Each dynamic assignment creates a new parameter, which registers with the
                    // test context in its constructor.
                    script = new CalculatedParameter<string>
                    {
                        Script = GetScript(value)
                    };
                }
			}
		}

		// Local variables
		private string _text = "";
		private CalculatedParameter<String> script;
		private bool _dynamic;

		/// <summary>
		/// Constructor for the text engine
		/// </summary>
		/// <param name="name">The name of the text engine</param>
		public TextEngine(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Determine if the expression is dynamic or not
		/// </summary>
		/// <param name="expression">The text expression</param>
		/// <returns>True if dynamic</returns>
		public static bool IsDynamic(string expression)
		{
			// The expression must not be null. Trim throws on null, and this includes values
			// passed through the Expression setter.
			return expression.Trim().StartsWith("dynamic:", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Returns the the script expression given a dynamic expression
		/// </summary>
		/// <param name="expression">Dynamic expression</param>
		/// <returns>Text of the dynamic expression</returns>
		/// <exception cref="ArgumentException">Thrown if dynamic expression does not have the form [ dynamic: ... ] or if the expression is emtpy</exception>
		public static string GetScript(string expression)
		{
			var exp = expression.Trim();
			if (!IsDynamic(exp)) throw new ArgumentException($"Expression [ {exp} ] is not dynamic");
			// 8 is the length of "dynamic:". "dynamic: Name" yields "Name", while "dynamic:" alone
			// is rejected.
			if (!(exp.Length > 8)) throw new ArgumentException($"Expression [ {exp} ] is too short to contain a script");
			return exp.Substring(8).Trim();
		}

		/// <summary>
		/// Evaluate the text in the context
		/// </summary>
		/// <returns>The string evaluated</returns>
		public string Evaluate()
		{
			// Empty text short-circuits without running any script.
			if (String.IsNullOrEmpty(_text)) return "";
			else if (_dynamic)
			{
				// The script must return a string, and Name labels any evaluation error.
				return script.Execute(Name);
			}
			else
			{
				return _text;
			}
		}
	}
}
