using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Xml.Serialization;

using IronPython.Hosting;

namespace LabBench.Core.Scripting
{
	/// <summary>
	/// Class of parameters that are calculated based on a specified script
	/// </summary>
	/// <typeparam name="T">The type of the parameter</typeparam>
	public class CalculatedParameter<T> : ITestContextConsumer
	{
		/// <summary>
		/// Static fields of a generic class exist once per closed type, so
		/// CalculatedParameter&lt;string&gt; and CalculatedParameter&lt;object&gt; each build their
		/// own engine, function table and regex.
		/// </summary>
		private static readonly ScriptEngine engine;
		private static readonly Dictionary<string, Object> functions;
		
		//Value
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private T _value = default(T);

		private CompiledCode code;
		
		// Script
		[XmlAttribute("script")]
		public string Script
		{
			get;
			set;
		}

		// Value
		[XmlIgnore]
		public T Value {
			get
			{
				return _value;
			}
			private set
			{
				_value = value;
			}
		}

		// ScriptName
		[XmlIgnore]
		public string ScriptName
		{
			get;
			private set;
		}

		// Function Name
		[XmlIgnore]
		public string FunctionName
		{
			get;
			private set;
		}

		// The regular expression used to parse the script for names
		private const string regex = @"^[\w\d]*.[a-zA-z][\w\d]*$";

		// The regular expresion as an instance
		private static readonly Regex rg;

		/// <summary>
		/// Runs once per closed generic type, before the first instance or static member of that
		/// type is used.
		/// </summary>
		static CalculatedParameter()
		{
			engine = CreateEngine();
			functions = new Dictionary<string, object>();
			rg = new Regex(regex);

			// Built in functions - some new, some convenience for math classes
			functions.Add("exp", new Func<double, double>(x => Math.Exp(x)));
			// Math.Round rounds halves to the even neighbour, so round(2.5) gives 2 and round(3.5)
			// gives 4.
			functions.Add("round", new Func<double, double>(x => Math.Round(x)));
			functions.Add("log", new Func<double, double>(x => Math.Log(x)));
			functions.Add("log10", new Func<double, double>(x => Math.Log10(x)));
			functions.Add("sin", new Func<double, double>(x => Math.Sin(x)));
			functions.Add("sinh", new Func<double, double>(x => Math.Sinh(x)));
			functions.Add("asin", new Func<double, double>(x => Math.Asin(x)));
			functions.Add("cos", new Func<double, double>(x => Math.Cos(x)));
			functions.Add("cosh", new Func<double, double>(x => Math.Cosh(x)));
			functions.Add("acos", new Func<double, double>(x => Math.Acos(x)));
			functions.Add("tan", new Func<double, double>(x => Math.Tan(x)));
			functions.Add("tanh", new Func<double, double>(x => Math.Tanh(x)));
			functions.Add("abs", new Func<double, double>(x => Math.Abs(x)));
			functions.Add("sqrt", new Func<double, double>(x => Math.Sqrt(x)));
			// The two-argument helpers take doubles only. Python ints passed to them are converted
			// by the runtime.
			functions.Add("max", new Func<double, double, double>((x, y) => Math.Max(x, y)));
			functions.Add("min", new Func<double, double, double>((x, y) => Math.Min(x, y)));
			functions.Add("pow", new Func<double, double, double>((x, y) => Math.Pow(x, y)));
		}

		/// <summary>
		/// Method used to create Python engine
		/// </summary>
		/// <returns>A Python engine with DateTime object library added</returns>
		private static ScriptEngine CreateEngine()
		{
			var engine = Python.CreateEngine();
			var runtime = engine.Runtime;
			// Makes the types of the assembly that holds DateTime available to scripts run on this
			// engine.
			runtime.LoadAssembly(typeof(DateTime).Assembly);

			return engine;
		}

		public CalculatedParameter()
		{
			// Every instance registers itself with the test context, including instances created
			// while deserializing.
			TestContext.AddConsumer(this);
		}


		/// <summary>
		/// Validates if the script is executable from a natural script perspective
		/// </summary>
		/// <returns>True if the expression is a function</returns>
		public bool IsFunction()
		{
			// Callers that accept a missing script, such as InitializeContext, must check for null
			// before calling this.
			if (Script == null) throw new InvalidOperationException("Script is null");
			return Script.Trim().StartsWith("func:", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// If the script is a function return the script source name
		/// </summary>
		/// <returns>Script source name</returns>
		public string GetFunctionStatement()
		{
			// Precondition: IsFunction() is true. Skips the five characters of "func:", so " func:
			// lib.calc " yields "lib.calc".
			return this.Script.Trim().Substring(5).Trim();
		}

		/// <summary>
		/// Parses the script from the expression
		/// </summary>
		public void ParseScript()
		{
			// Expression scripts leave ScriptName and FunctionName unchanged.
			if (IsFunction())
			{
				var func = GetFunctionStatement();

				// Verify name using regular expression 
				if (!rg.IsMatch(func)) throw new InvalidOperationException($"Script [ {Script} ] is not a valid script function specification as it does not match [ {regex} ]");

				// Now get the parts in the name
				var parts = func.Split('.');
				// Exactly one dot is required: "lib.calc" gives ScriptName "lib" and FunctionName
				// "calc". "a.b.c" is rejected.
				if (parts.Length != 2) throw new InvalidOperationException($"Script [ {Script} ] is not a valid script function specification as it does not have two parts");

				ScriptName = parts[0];
				FunctionName = parts[1];

			}
		}

		/// <summary>
		/// Initializes the code
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if all the required elements are not available to 
		/// initialize the script, or if the script asset does not exists or if it can not be compiled</exception>
		public void InitializeContext()
		{
			// With no script, code stays null and Execute returns default(T).
			if (Script == null) return;

			if (IsFunction())
			{
				// First find the parts of the script name
				ParseScript();

				// Now we have two parts of the script name, get the parts. Verify that test context is initialized
				if (!TestContext.Initialized) throw new InvalidOperationException("TestContext is not initialized");

				// Verify that script exists
				if (!TestContext.Assets.Exists(ScriptName)) throw new InvalidOperationException($"Script [ {ScriptName} ] for calculated parameter does not exists");

				var asset = TestContext.Assets[ScriptName];
				if (asset.Format != AssetFormat.SCRIPT) throw new InvalidOperationException($"Assert [ {ScriptName} ] is not a script");

				var script = asset.GetStringContent();

				// The asset is compiled as statements, so executing it only defines the function.
				// The value comes from calling that function afterwards.
				var source = engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements);
				code = source.Compile();
			}
			else
			{
				// An expression compile makes Execute return the value of the expression itself.
				var source = engine.CreateScriptSourceFromString(Script, SourceCodeKind.Expression);
				code = source.Compile();
			}
		}

		/// <summary>
		/// Execute the script without an argument
		/// </summary>
		/// <returns>Calculated value of the parameter</returns>
		public T Execute(string name)
		{
			// NaN marks "no argument", so no variable x is defined for the script.
			return Execute(name, double.NaN);
		}

		/// <summary>
		/// Execute the script with or without an argument. See documentation on scripts for more details.
		/// </summary>
		/// <param name="x">The argument that must be present for threshold estimation</param>
		/// <returns>Calculated value of the parameter</returns>
		public T Execute(string name, double x)
		{
			// Initialize if not done at this point
			if (code == null)
			{
				// Compilation is lazy and happens once. Because code is never cleared, the first
				// compiled script stays in use.
				InitializeContext();
			}

			// Execute the code with or without arguments
			if (code != null)
			{
				// Every failure in the steps below is rethrown with the parameter name and script
				// text, keeping the original as the inner exception. This includes duplicate scope
				// names, Python errors and the cast to T.
				try
				{
					// First create a scope for the execution: It should contain access to special variables, and functions
					var scope = CreateScope(x);

					// Execute
					var scriptscope = engine.CreateScope(scope);

					// The scope is rebuilt on every call, so scripts always see the current test
					// context.
					if (IsFunction())
					{
						// Execute the code in scope - this should declare a function
						code.Execute(scriptscope);

						// Now locate the function in the scope
						var fn = scriptscope.GetVariable(FunctionName);

						// The function is called with no arguments. Any input, including x,
						// reaches it only through the scope variables. The cast does not convert:
						// the returned object must already be a T.
						Value = (T)fn();
					}
					else
					{
						// Execute the code in scope' return the value		
						Value = (T)code.Execute(scriptscope);
					}

				}
				catch (Exception e)
				{
					throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Error in evaluating calculated parameter [ {0} = {1} ] => {2}",
						name, Script, e.Message), e);
				}
			}
			else
			{
				// Reached only when Script is null.
				Value = default(T);
			}
			return Value;
		}

		/// <summary>
		/// Method used to create a script scope for access to test context, etc. for execution
		/// </summary>
		/// <param name="x">The predefined variable 'x' in the script</param>
		/// <returns>A Python or other script scope</returns>
		private static Dictionary<string, Object> CreateScope(double x)
		{
			// Create an emtpy scope
			var result = new Dictionary<string, Object>();

			// Init the values
			if (!double.IsNaN(x))
			{
				// x exists in the scope only when the caller supplied an argument.
				result.Add("x", x);
			}

			// Add the context
			if (TestContext.Initialized)
			{
				// Execution context
				if (TestContext.Current != null)
				{
					result.Add("C", TestContext.Current);
				}

				// Results
				if (TestContext.Results != null)
				{
					// Dictionary.Add throws on a duplicate key. A name shared by results, defines,
					// devices, built-in functions, "C", "x", "PI" or "E" therefore makes every
					// evaluation fail.
					foreach (var p in TestContext.Results)
					{
						result.Add(p.Key, p.Value);
					}
				}

				// Defines
				if (TestContext.Defines != null)
				{
					foreach (var p in TestContext.Defines)
					{
						result.Add(p.Key, p.Value);
					}
				}

				// Devices
				if (TestContext.Devices != null)
				{
					foreach (var p in TestContext.Devices)
					{
						result.Add(p.Key, p.Value);
					}
				}
			}

			// Add functions to the scope
			foreach (var p in functions)
			{
				// Functions are added after the context entries, so a context entry named like a
				// function causes the duplicate-key failure, not an override.
				result.Add(p.Key, p.Value);
			}

			// Built in constants - convinience
			result.Add("PI", Math.PI);
			result.Add("E", Math.E);

			return result;
		}
	}
}
