/*
 * Holds the outcome of a threshold estimation test: one ThresholdEstimate per stimulus channel,
 * plus the names of the stimulus channels and of any sampled input channels. Create builds it from
 * the test's configuration in the same order as the test's channels, which lets callers index
 * Estimates by channel position. Completion and failure are derived from the estimates. GetData
 * flattens everything into an export structure that has summary vectors followed by each channel's
 * full data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LabBench.Interface;

using LabBench.Export;

using LabBench.Core.XmlTools;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    public class ThresholdResult : Result
    {
        [XmlArray( "estimates" )]
        [XmlArrayItem( "estimate" )]
        public List<ThresholdEstimate> Estimates { get; } = new List<ThresholdEstimate>();

        [XmlArray( "input-channels" )]
        [XmlArrayItem( "channel" )]
        public List<StringValue> InputChannels { get; } = new List<StringValue>();

        [XmlArray( "stimulus-channels" )]
        [XmlArrayItem( "channel" )]
        public List<StringValue> StimulusChannels { get; } = new List<StringValue>();

        [XmlIgnore]
        public override bool Completed => Estimates.And( e => e.Available || e.Failed );

        [XmlIgnore]
        public override bool Failed => Estimates.Or( e => e.Failed );

        public static ThresholdResult Create( ThresholdEstimationTest test )
        {
            if (test == null)
            {
                throw new ArgumentNullException( "test" );
            }

            var retValue = new ThresholdResult()
            {
                ID = test.ID
            };

            foreach ( var channel in test.Channels )
            {
                // Each estimate starts as unavailable, with the channel algorithm's current
                // estimate as its function, so before any trial its threshold is Imax times that
                // function's alpha.
                retValue.Estimates.Add( new ThresholdEstimate()
                {
                    Available = false,
                    ID = channel.ID,
                    Name = channel.Name,
                    Function = channel.Algorithm.Estimate,
                    Imax = channel.Imax
                } );

                retValue.StimulusChannels.Add( new StringValue( ) { Value = channel.Name } );
            }

            // Input channel names are listed only when the response algorithm samples responses
            // and provides a sweep sampler.
            if (test.SampleResponses)
            {
                var sampler = test.SweepSampler;
                if ( sampler != null )
                {
                    var channels = sampler.Channels;
                    foreach ( var  inputChannel in channels )
                    {
                        retValue.InputChannels.Add( new StringValue( ) { Value = inputChannel.Name } );
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the value of the estimated threshold for a given channel. If no value was estimated 0 is returned.
        /// </summary>
        public double this[string id]
        {
            get
            {
                ThresholdEstimate estimate = GetEstimate( id );

                // An unknown ID yields 0, while a known but failed estimate yields NaN.
                return estimate != null ? estimate.Value : 0;
            }
        }

        public ThresholdEstimate GetEstimate(string ID)
        {
            ThresholdEstimate retValue = null;

            // The result is null when no estimate has the ID. When several estimates share the ID,
            // Find returns the first one.
            if (Estimates.Any( e => e.ID == ID))
            {
                retValue = Estimates.Find( e => e.ID == ID );
            }

            return retValue;
        }

        public override DataObject GetData()
        {
            List<DataObject> retValue = new List<DataObject>();
            retValue.AddRange(GetDestriptor());
            // THR, RT, RTvar and Available are parallel series with one entry per estimate, in
            // channel order.
            retValue.Add( new DataVector( "THR", Estimates.Select( thr => thr.Value ) ) );
            retValue.Add( new DataVector( "RT", Estimates.Select( thr => thr.ReactionTime ) ) );
            retValue.Add( new DataVector( "RTvar", Estimates.Select( thr => thr.ReactionTimeVariance ) ) );
            retValue.Add( new DataArray( "Available", Estimates.Select( thr => new DataBoolean( "b", thr.Available ) ) ) );
            retValue.Add( new DataArray( "Channels", Estimates.Select( thr => thr.GetData() ) ) );

            // The two channel-name lists are written only when they are non-empty, so a consumer
            // of the export can find either one absent.
            if ( InputChannels.Count > 0 )
            {
                retValue.Add( new DataArray( "InputChannels", InputChannels.Select( channel => new DataString( "id", channel.Value ) ) ) );
            }

            if (StimulusChannels.Count > 0)
            {
                retValue.Add( new DataArray( "StimulusChannels", StimulusChannels.Select( channel => new DataString( "id", channel.Value ) ) ) );
            }

            return new DataStruct( ID, retValue );
        }
    }
}
