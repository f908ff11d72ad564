/*
 * Records one channel's threshold estimation: each trial's intensity, response and timing, the
 * function parameters after that trial, an optional sampled sweep, and the channel's final state.
 * Add appends one trial. The threshold, the reaction-time statistics and the plot points are all
 * derived on demand from that list rather than stored. XML serialization keeps the points and the
 * attributes. GetData builds an export structure named by ID, in which per-trial values become
 * vectors and the sweeps of each input channel are stacked into one matrix per channel.
 */
using System.Collections.Generic;
using System.Linq;

using LabBench.Export;
using LabBench.Interface;
using LabBench.Core.Data;
using LabBench.Psychophysics;

using System.Xml.Serialization;

using DataMatrix = LabBench.Export.DataMatrix;
using DataVector = LabBench.Export.DataVector;
using Function = LabBench.Psychophysics.Function;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    [XmlRoot("estimate")]
    public class ThresholdEstimate : IIdentifiable
    {
        /// <summary>
        /// The function's alpha is scaled by Imax, so alpha 0.4 with Imax 50 gives 20. A failed
        /// estimate reports NaN instead.
        /// </summary>
        [XmlIgnore]
        public double Value => !Failed ? Imax * Function.Alpha : double.NaN;

        /// <summary>
        /// Returns the mean value of the reaction time from the positive respons
        /// </summary>
        [XmlIgnore]
        public double ReactionTime => ReactionTimes.Mean();

        /// <summary>
        /// Returns the variance of the reaction time from the positive responses
        /// </summary>
        [XmlIgnore]
        public double ReactionTimeVariance => ReactionTimes.Variance();

        /// <summary>
        /// Only trials with a positive response contribute, so the mean and variance above ignore
        /// reaction times recorded for negative trials.
        /// </summary>
        [XmlIgnore]
        public List<double> ReactionTimes => DataPoints.Where(point => point.Response).Select(point => point.ReactionTime).ToList();

        [XmlAttribute( "ID" )]
        public string ID { get; set; }

        [XmlAttribute( "name" )]
        public string Name { get; set; }

        [XmlArray( "data" )]
        [XmlArrayItem( "value" )]
        public List<EstimationPoint> DataPoints { get; } = new List<EstimationPoint>();

        [XmlIgnore]
        public Point TestPoint { get; set; } = null;

        /// <summary>
        /// Each read rebuilds the points from the data list. A response maps to an active point and
        /// a non-response to an inactive one.
        /// </summary>
        [XmlIgnore]
        public List<Point> Points => DataPoints.Select( d => d.ToPoint() ).ToList();

        /// <summary>
        /// Maximum intensity
        /// </summary>
        [XmlAttribute( "Imax" )]
        public double Imax { get; set; }

        [XmlElement( "gumbel", typeof( Function.Gumbel ) )]
        [XmlElement( "hyperbolic-secant", typeof( Function.HyperbolicSecant ) )]
        [XmlElement( "logistics", typeof( Function.Logistic ) )]
        [XmlElement( "log-quick", typeof( Function.LogQuick ) )]
        [XmlElement( "normal", typeof( Function.Normal ) )]
        [XmlElement( "quick", typeof( Function.Quick ) )]
        [XmlElement( "weibull", typeof( Function.Weibull ) )]
        public PsychometricFunction Function { get; set; }

        [XmlAttribute( "available" )]
        public bool Available { get; set; }

        [XmlAttribute( "failed" )]
        public bool Failed { get; set; }

        /// <summary>
        /// Alpha, beta, lambda and gamma are copied into the point at the time of the trial, so the
        /// list keeps the full history of the estimate and not only its final parameters.
        /// </summary>
        internal void Add( double time, double intensity, bool reaction, double reactionTime, PsychometricFunction function, DataSweep sweep )
        {
            DataPoints.Add( new EstimationPoint()
            {
                Intensity = intensity,
                Response = reaction,
                Time = time,
                ReactionTime = reactionTime,
                Alpha = function.Alpha, Beta = function.Beta, Lambda = function.Lambda, Gamma = function.Gamma,
                Sweep = sweep
            } );
        }

        private DataObject GetSweepData()
        {
            // The result falls back to a string entry of none when there are no points or when the
            // first point has no sweep.
            DataObject retValue = new DataString( "sweeps", "none" );

            if ( DataPoints != null )
            {
                if ( DataPoints.Count > 0 )
                {
                    // Only the first point is inspected, so the presence of sweeps and the channel
                    // count are both taken from it, and every later point is read as having a
                    // sweep with at least that many channels.
                    if ( DataPoints[0].Sweep != null )
                    {
                        List<DataObject> channels = new List<DataObject>();
                        for ( int i = 0; i < DataPoints[0].Sweep.Channels.Count; i++ )
                        {
                            // Collects channel i from every trial's sweep into a single matrix,
                            // which is exported as ch0, ch1 and so on.
                            LabBench.Core.Data.DataMatrix matrix = LabBench.Core.Data.DataMatrix.Create( DataPoints.Select( p => p.Sweep.Channels[i] ).ToList() );
                            channels.Add( new DataMatrix( $"ch{i}", matrix.Value ) );
                        }

                        retValue = new DataArray( "sweeps", channels.ToArray() );
                    }
                }
            }

            return retValue;
        }

        public DataObject GetData()
        {
            List<DataObject> retValue = new List<DataObject>();

            retValue.Add( new DataString( "ID", ID ) );
            retValue.Add( new DataBoolean( "available", Available ) );
            retValue.Add( new DataVector( "intensity", DataPoints.Select( point => point.Intensity ) ) );
            // Responses go into an array of booleans that are each named b, while the numeric
            // series use vectors.
            retValue.Add( new DataArray( "response", DataPoints.Select( point => new DataBoolean( "b", point.Response ) ) ) );
            // The time entry holds each trial's reaction time, not the Time field of the point.
            retValue.Add( new DataVector( "time", DataPoints.Select( point => point.ReactionTime ) ) );
            retValue.Add( GetSweepData() );

            retValue.Add( new DataNumber( "threshold", Value ) );
            // This is a two-element vector holding the mean and then the variance of the
            // positive-response reaction times.
            retValue.Add( new DataVector( "reaction_time", new[] { ReactionTime, ReactionTimeVariance } ) );

            retValue.Add( new DataStruct( "function", new List<DataObject>()
            {
                new DataString( "type", Function.GetType().ToString() ),
                new DataVector( "alpha", DataPoints.Select( point => point.Alpha ) ),
                new DataVector( "beta", DataPoints.Select( point => point.Beta ) ),
                new DataVector( "gamma", DataPoints.Select( point => point.Gamma ) ),
                new DataVector( "lambda", DataPoints.Select( point => point.Lambda ) )
            } ) );

            retValue.Add( new DataNumber( "Imax", Imax ) );
            retValue.Add( new DataBoolean( "failed", Failed ) );

            return new DataStruct( ID, retValue );
        }

        [XmlRoot( "point" )]
        public class EstimationPoint
        {
            [XmlAttribute( "r" )]
            public bool Response { get; set; }

            [XmlAttribute( "i" )]
            public double Intensity { get; set; }

            [XmlAttribute( "reaction-time" )]
            public double ReactionTime { get; set; }

            [XmlAttribute( "t" )]
            public double Time { get; set; }

            [XmlAttribute( "a" )]
            public double Alpha { get; set; }

            [XmlAttribute( "b" )]
            public double Beta { get; set; }

            [XmlAttribute( "g" )]
            public double Gamma { get; set; }

            [XmlAttribute( "l" )]
            public double Lambda { get; set; }

            [XmlElement( "sweep" )]
            public DataSweep Sweep { get; set; }

            public Point ToPoint()
            {
                PointStatus status = Response == true ? PointStatus.ACTIVE : PointStatus.INACTIVE;

                return new Point( Time, Intensity, status );
            }
        }
    }
}
