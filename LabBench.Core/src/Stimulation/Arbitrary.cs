/*
 * Defines a stimulus whose shape is a Python expression of t, run through IronPython. Evaluate(x)
 * computes the delay Ts/Tdelay parameters and builds a script scope holding x, the current test
 * context, results, defines, devices, constants and math helpers. GetValue then sets t relative to
 * the delay and runs the compiled expression. The engine and function table are static and shared
 * by all instances, and Evaluate must run before GetValue produces anything but zero.
 */
using IronPython.Hosting;
using LabBench.Interface.Stimuli;
using LabBench.Interface.Validation;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using C = LabBench.Core.Scripting.CalculatedParameter<double>;


namespace LabBench.Core.Stimulation
{
    public class Arbitrary : Stimulus, IArbitrary
    {
        #region Constructors

        public Arbitrary()
        {
            
        }

        #endregion

        /// <summary>
        /// Stays null until the first Evaluate, and GetValue uses that null to return 0 for a
        /// stimulus that has not been evaluated.
        /// </summary>
        Dictionary<string, object> parameters;

        #region Properties

        [XmlAttribute("Ts")]
        public string Duration { get { return Ts.Script; } set { Ts.Script = value; } }

        [XmlAttribute("Tdelay")]
        public string Delay { get { return Tdelay.Script; } set { Tdelay.Script = value; } }

        private string _expression;
        [XmlAttribute("expression")]
        public string Expression
        {
            get { return _expression; }
            set { 
                // Compiling in the setter means a syntax error surfaces while the XML is being
                // deserialized, not later during sampling. _expression is only updated once
                // compilation succeeds.
                code = engine.CreateScriptSourceFromString(value, Microsoft.Scripting.SourceCodeKind.Expression).Compile();
                _expression = value;
            }
        }

        [XmlIgnore]
        public override double Tmin
        {
            // Reads the values computed by the last Evaluate, not the scripts, so it is
            // meaningless before Evaluate runs.
            get { return Tdelay.Value; }
        }

        [XmlIgnore]
        public override double Tmax
        {
            get { return Tdelay.Value + Ts.Value; }
        }


        #endregion

        /// <summary>
        /// Only checks that the three scripts are non-empty. It does not evaluate them or test the
        /// expression against any values.
        /// </summary>
        protected override void DoValidation(ValidationResultCollection validator)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");
            
            if (String.IsNullOrEmpty(this.Duration))
                validator.Error(ErrorGroup.Arbitrary, ArbitraryStimulusErrors.NoStimulusDuration, "Ts is not specified");

            if (String.IsNullOrEmpty(this.Delay))
                validator.Error(ErrorGroup.Arbitrary, ArbitraryStimulusErrors.NoDelay, "Tdelay is not specified");

            if (String.IsNullOrEmpty(this.Expression))
                validator.Error(ErrorGroup.Arbitrary, ArbitraryStimulusErrors.NoExpression, "Expression is not specified");

        }

        #region Calulations

        /// <summary>
        /// Calculated parameters whose scripts come from the Ts and Tdelay attributes and whose
        /// values are filled in by Evaluate.
        /// </summary>
        readonly C Ts = new C();
        readonly C Tdelay = new C();
        
        static readonly ScriptEngine engine;
        static readonly Dictionary<string, object> functions;

        CompiledCode code;
        ScriptScope scope;

        /// <summary>
        /// Builds a new variable dictionary on every call, in this order: x (skipped when Is is
        /// NaN), C, results, defines, devices, then t, PI, E and the math functions. Dictionary.Add
        /// throws ArgumentException if any of these sources repeats a key that an earlier one
        /// already added.
        /// </summary>
        ScriptScope CreateScope(double Is)
        {
            parameters = new Dictionary<String, object>();
            if (!Double.IsNaN(Is))
            {
                parameters.Add("x", Is);
            }
            if (TestContext.Current != null)
            {
                parameters.Add("C", TestContext.Current);
            }
            if (TestContext.Results != null)
            {
#pragma warning disable CS0618
                foreach (KeyValuePair<String, Object> r in TestContext.Results)
                {
                    parameters.Add(r.Key, r.Value);
                }
#pragma warning restore CS0168
            }
            if (TestContext.Defines != null)
            {
                foreach (KeyValuePair<String, Object> r in TestContext.Defines)
                {
                    parameters.Add(r.Key, r.Value);
                }
            }
            if (TestContext.Devices != null)
            {
                foreach (KeyValuePair<String, Object> r in TestContext.Devices)
                {
                    parameters.Add(r.Key, r.Value);
                }
            }
            // Placeholder only. GetValue overwrites t before every run of the expression.
            parameters.Add("t", 0.0);
            parameters.Add("PI", Math.PI);
            parameters.Add("E", Math.E);
            foreach (var f in functions)
                parameters.Add(f.Key, f.Value);
            return engine.CreateScope(parameters);
        }


        public override void Evaluate(double x)
        {
            // The scope has to exist before GetValue is called. It is rebuilt on each Evaluate, so
            // it reflects the test context as it stands at that call.
            scope = CreateScope(x);

            Ts.Execute("Ts", x);
            Tdelay.Execute("Tdelay", x);
        }

        /// <summary>
        /// Forward difference with dt = 0.0001 over the closed interval [Tmin, Tmax]. For example,
        /// with S(t)=2*t and Tdelay 0 it gives (2*0.0001 - 0)/0.0001 = 2. Within dt of Tmax the
        /// forward sample lies past Tmax, where GetValue returns 0.
        /// </summary>
        public override double GetSlope(double time)
        {
            var slope = 0.0;

            if (Tmin <= time && time <= Tmax) {
                var dt = 0.0001;
                slope = (GetValue(time + dt) - GetValue(time)) / dt;
            }

            return slope;
        }

        public override double GetValue(double time)
        {
            double value = 0.0;
            if (parameters != null)
            {

                // Half-open interval: at time == Tmax the value is 0. The expression sees local
                // time, so with Tdelay 10 and time 12 it is evaluated with t = 2.
                if (Tmin <= time && time < Tmax)
                {
                    try
                    {
                        scope.SetVariable("t", time - Tmin);
                        value = code.Execute(scope);
                    }
                    catch (Exception e)
                    {
                        // Any script failure is rethrown as InvalidOperationException that quotes
                        // the expression and keeps the original as the inner exception.
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.InvariantCulture, "Error in evaluating calculated stimulus S(t) = {0} => {1}", Expression, e.Message), e);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Runs before any instance is built, so the engine is ready when the Expression setter
        /// compiles during deserialization. The function table becomes the callable names that
        /// expressions can use.
        /// </summary>
        static Arbitrary()
        {
            engine = Python.CreateEngine();
            functions = new Dictionary<string, object>
            {
                {"exp",     (Func<Double, Double>) (x => Math.Exp(x))},
                {"round",   (Func<Double, Double> )(x => Math.Round(x))},
                {"log",     (Func<Double, Double>) (x => Math.Log(x))},
                {"log10",     (Func<Double, Double>) (x => Math.Log10(x))},
                {"sin",     (Func<Double, Double>) (x => Math.Sin(x))},
                {"sinh",    (Func<Double, Double>) (x => Math.Sinh(x))},
                {"asin",    (Func<Double, Double>) (x => Math.Asin(x))},
                {"cos",     (Func<Double, Double>) (x => Math.Cos(x))},
                {"cosh",    (Func<Double, Double>) (x => Math.Cosh(x))},
                {"acos",    (Func<Double, Double>) (x => Math.Acos(x))},
                {"tan",     (Func<Double, Double>) (x => Math.Tan(x))},
                {"tanh",    (Func<Double, Double>) (x => Math.Tanh(x))},
                {"abs",     (Func<Double, Double>) (x => Math.Abs(x))},
                {"sqrt",    (Func<Double, Double>) (x => Math.Sqrt(x))},
                {"max",     (Func<Double, Double, Double>) ((x, y) => Math.Max(x, y))},
                {"min",     (Func<Double, Double, Double>) ((x, y) => Math.Min(x, y))},
                {"pow",      (Func<Double, Double, Double>) ((x, y) => Math.Pow(x, y))} 
            };
        }


        #endregion

        #region Implementations of ICalculatedStimulus

        /// <summary>
        /// A null visitor is ignored, not rejected.
        /// </summary>
        public override void Visit(IStimulusVisitor visitor)
        {
            if (visitor == null)
                return;

            visitor.Accept(this);
        }
        #endregion
    }
}
