/*
 * Adapts a Psi-method estimator to the estimation-algorithm interface used by threshold
 * estimation, so that it can be configured from XML. The trial count is held as a script, the
 * psychometric function is chosen by its element name, and the alpha, beta and intensity grids
 * come from array generators. Initialize must run before Iterate. It evaluates the trial-count
 * script, generates the three grids, attaches the function with a limiter that imposes no limit,
 * and returns the value from Setup. Each Iterate passes one response to the method and returns its
 * result, while Estimate and Completed report the method's current state.
 */
using LabBench.Interface;

using LabBench.Core.Scripting;
using LabBench.Core.XmlTools;
using LabBench.Psychophysics;
using LabBench.Psychophysics.Estimation;
using LabBench.Psychophysics.Estimation.Psi;

using System.Xml.Serialization;

using Algorithm = LabBench.Psychophysics.Estimation.Psi.PsiMethod;
using PsychometricFunction = LabBench.Psychophysics.PsychometricFunction;
using Function = LabBench.Psychophysics.Function;


namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation.Algorithms
{
    [XmlRoot("psi-algorithm")]
    public class PsiAlgorithm : EstimationAlgorithm
    {
        /// <summary>
        /// A single Psi method instance is created with the object and reused, and Initialize
        /// reconfigures it in place rather than replacing it.
        /// </summary>
        private readonly Algorithm method = new Algorithm();

        /// <summary>
        /// Holds the trial-count script, which is evaluated only in Initialize, so a change made
        /// later takes effect on the next Initialize.
        /// </summary>
        private readonly CalculatedParameter<double> numberOfTrials = new CalculatedParameter<double>( );

        [XmlAttribute( "number-of-trials" )]
        public string NumberOfTrials
        {
            get => numberOfTrials.Script;
            set => numberOfTrials.Script = value;
        }

        [XmlElement( "gumbel", typeof( Function.Gumbel ) )]
        [XmlElement( "hyperbolic-secant", typeof( Function.HyperbolicSecant ) )]
        [XmlElement( "logistics", typeof( Function.Logistic ) )]
        [XmlElement( "log-quick", typeof( Function.LogQuick ) )]
        [XmlElement( "normal", typeof( Function.Normal ) )]
        [XmlElement( "quick", typeof( Function.Quick ) )]
        [XmlElement( "weibull", typeof( Function.Weibull ) )]
        public PsychometricFunction Function { get; set; }

        [XmlElement( "beta" )]
        public ArrayGenerator BetaRange { get; set;}

        [XmlElement( "alpha" )]
        public ArrayGenerator AlphaRange { get;set;}

        [XmlElement( "intensity" )]
        public ArrayGenerator IntensityRange { get; set; }

        public PsiAlgorithm()
        {
            // This default of ten trials applies when the XML omits number-of-trials.
            NumberOfTrials = "10";
        }

        public override PsychometricFunction Estimate
        {
            get
            {
                // Until Initialize has attached a function to the method, the configured function
                // is returned, so callers get the prior parameters instead of the method's output.
                PsychometricFunction retValue = Function;

                if ( method != null )
                {
                    if ( method.Function != null )
                    {
                        retValue = method.Estimate;
                    }
                }

                return retValue;
            }
        }

        public override bool Completed => method != null && method.Completed;

        public override double Initialize( )
        {
            // The script result is a double and the cast truncates it toward zero, so 12.7 becomes
            // 12.
            method.NumberOfTrials = (int) numberOfTrials.Execute( "NumberOfTriels" );
            method.AlphaRange = AlphaRange.Generate();
            method.BetaRange = BetaRange.Generate();
            method.IntensityRange = IntensityRange.Generate();

            method.Function = Function;
            method.Limiter = new NullLimiter();

            // The value from Setup is returned to the caller unchanged.
            return method.Setup( );
        }

        public override double Iterate( bool response ) => method.Iterate( response );
    }
}
