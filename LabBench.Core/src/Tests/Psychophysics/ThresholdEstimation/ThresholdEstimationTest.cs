/*
 * Runs a psychophysical threshold estimation across several stimulus channels that take turns, and
 * delegates stimulus delivery and response handling to a configured response algorithm. DoStart
 * resets the channels, gets a ThresholdResult from the session, selects the first ready channel
 * and starts the response algorithm. DoRun then runs the algorithm repeatedly on the active
 * channel and moves on to the next ready channel after each running step. It stops when the
 * algorithm is no longer running or the result reports completion. Pause, resume, abort and accept
 * are passed on to the response algorithm, and LogResults reports each channel's threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LabBench.Interface;
using LabBench.Interface.Validation;
using LabBench.Core.XmlTools;
using LabBench.Core.Setup;

using System.Xml.Serialization;
using LabBench.Psychophysics;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    /// <summary>
    /// Implements a test that performs the psychophysical threshold estimation
    /// used for detecting psychometric function
    /// </summary>
    public class ThresholdEstimationTest : Test
    {
        public ThresholdEstimationTest()
        {
        }

        [XmlArray( "channels" )]
        [XmlArrayItem( "channel" )]
        public List<StimulusChannel> Channels { get; } = new List<StimulusChannel>();

        [XmlElement( "update-rate-deterministic", Type = typeof( DeterministicRateParameter ) )]
        [XmlElement( "update-rate-random", Type = typeof( UniformlyDistributedRateParameter ) )]
        public RateParameter UpdateRateValue { get; set; }

        [XmlIgnore]
        public override RateParameter UpdateRate => UpdateRateValue;

        /// <summary>
        /// THe algorithm for analyzing assession response
        /// </summary>
        [XmlElement( "yes-no-task", Type = typeof( ResponseTasks.YesNoResponse ) )]
        [XmlElement( "forced-yes-no-task", Type = typeof( ResponseTasks.ForcedYesNoResponse ) )]
        public ResponseAlgorithm Response { get; set; }

        /// <summary>
        /// Requires Response to be set, and is true when the response algorithm has a sampling
        /// configuration.
        /// </summary>
        [XmlIgnore]
        public bool SampleResponses => Response.SamplingConfiguration != null;

        /// <summary>
        /// Returns null when there is no response algorithm or when that algorithm has no sweep
        /// sampler.
        /// </summary>
        [XmlIgnore]
        public ISweepSampler SweepSampler
        {
            get
            {
                if ( Response == null )
                {
                    return null;
                }
                else if ( Response.SweepSampler == null )
                {
                    return null;
                }
                return Response.SweepSampler;
            }
        }

        /// <summary>
        /// Returns the name of the test, which defines the general functionality that the
        /// test will perform
        /// </summary>
        public override TestType TestType => TestType.PSYCHOPHYSICS_THRESHOLD_ESTIMATION;

        /// <summary>
        /// This is the index into Channels of the channel currently being stimulated. Only
        /// InitializeChannel and UpdateChannel change it.
        /// </summary>
        [XmlIgnore]
        public  int ActivateChannel { get; private set; }
        /// <summary>
        /// Gives the ID of the channel at the current active index.
        /// </summary>
        public string ActiveID => Channels[ActivateChannel].ID;

        public override System.Collections.Generic.List<LabBench.Core.Setup.InstrumentDescriptor> GetRequiredDevices()
        {
            // The test ID is handed to the response algorithm before it lists its devices.
            Response.TestID = ID;
            return Response.GetRequiredDevices();
        }

        public override Result CreateResult() => ThresholdResult.Create( this );

        protected override void DoInitializationExperimentalSetup( ExperimentalSetup setup, Session session )
        {
            Response.Initialize( ID, setup );
        }

        public override void ValidateExperimentalSetup( ValidationResultCollection result, ExperimentalSetup setup )
        {
            if ( result == null )
            {
                throw new ArgumentNullException( "result" );
            }

            if ( setup == null )
            {
                throw new ArgumentNullException( "setup" );
            }

            // Every branch below ends with exactly one Leave call after this Enter. When the ID is
            // valid, it is pushed before the response algorithm is checked.
            result.Enter( "Threshold estimation" );

            if ( string.IsNullOrEmpty( ID ) )
            {
                result.Error<PsychopysicalThresholdEstimationError>(
                    ErrorGroup.THRESHOLD_ESTIMATION,
                    PsychopysicalThresholdEstimationError.NoTestID, "Test does not have an ID" );
                result.Leave( );
            }
            else
            {
                result.Push( ID );

                if ( Response == null )
                {
                    result.Error<PsychopysicalThresholdEstimationError>(
                                ErrorGroup.THRESHOLD_ESTIMATION,
                                PsychopysicalThresholdEstimationError.NoResponseAlgorithm,
                                "Response algorithm is empty" );
                    result.Leave( );

                }
                else
                {
                    Response.TestID = ID;
                    Response.Validate( result, setup );

                    result.Leave( );
                }
            }
        }

        protected override void DoValidation( ValidationResultCollection result, Protocol protocol )
        {
            if ( result == null )
            {
                throw new ArgumentNullException( "result" );
            }

            if ( protocol == null )
            {
                throw new ArgumentNullException( "protocol" );
            }

            // A missing or empty channel list is reported on its own, and the uniqueness,
            // per-channel and response checks are then skipped.
            if ( Channels == null || Channels.Count == 0 )
            {
                result.Error<PsychopysicalThresholdEstimationError>(
                    ErrorGroup.THRESHOLD_ESTIMATION,
                    PsychopysicalThresholdEstimationError.NoChannels,
                    "Threshold estimation test [" + ID + "] does not define any channels" );
            }
            else
            {
                if ( Channels.IsUnique( ) == false )
                {
                    result.Error<PsychopysicalThresholdEstimationError>(
                        ErrorGroup.THRESHOLD_ESTIMATION,
                        PsychopysicalThresholdEstimationError.ChannelIDsNotUnique,
                        "Stimulus channels in test [ " + ID + " ] does not have unique IDs" );
                }

                foreach ( StimulusChannel channel in Channels )
                {
                    channel.Validate( result, protocol, this );
                }

                if ( Response == null )
                {
                    result.Error<PsychopysicalThresholdEstimationError>(
                        ErrorGroup.THRESHOLD_ESTIMATION,
                        PsychopysicalThresholdEstimationError.NoResponseAlgorithm,
                        "Response algorithm is empty" );
                }
                else
                    Response.Validate( result );
            }
        }

        public override void CollectInstruments( Result result )
        {
            if ( Response != null )
            {
                Response.CollectInstruments( result );
            }
        }

        /// <summary>
        /// result is the session's result for this test and is set by DoStart. time counts the run
        /// steps, starts at 1 and is passed to the response algorithm.
        /// </summary>
        private ThresholdResult result = null;
        private double time = 0;

        protected override bool DoStart()
        {
            // Devices are added, channels are marked uninitialized and the session result is
            // created before the first channel is chosen, because IsChannelReady reads that result
            // from the session.
            Response.AddDevices();

            foreach (StimulusChannel channel in Channels)
            {
                channel.IsInitialized = false;
            }

            result = Session.Initialize(this) as ThresholdResult;
            InitializeChannel();
            Response.Start( result, Channels );
            time = 1;

            return true;
        }

        private Dictionary<string,double> GetCurrentResults()
        {
            Dictionary<string,double> retValue = new Dictionary<string, double>();
            // Maps each estimate ID to its current threshold, which is NaN for a failed channel. A
            // repeated ID would make Dictionary.Add throw.
            result?.Estimates.ForEach( e =>  retValue.Add( e.ID, e.Value ) );
            return retValue;
        }

        protected override void DoRun()
        {
            try
            {
                bool updateTime = false;

                // The loop repeats while the algorithm still reports that it is running and the
                // result is not complete. The channel rotates only after steps that returned
                // RUNNING.
                do
                {
                    // Run receives the active channel, the step counter and the current
                    // thresholds, and the state it returns decides whether the channel rotates.
                    ResponseAlgorithm.ResponseState state = Response.Run( Channels[ActivateChannel], time, GetCurrentResults() );

                    if ( state == ResponseAlgorithm.ResponseState.RUNNING )
                    {
                        UpdateChannel();
                        updateTime = true;
                    }
                }
                while (Response.State == ResponseAlgorithm.ResponseState.RUNNING && !IsComplete);

                // time advances by at most one per DoRun call, however many running steps the loop
                // took.
                if ( updateTime )
                {
                    time += 1;
                }
            }
            catch ( Exception ex )
            {
                // Any exception is logged and the test is aborted, so the exception does not
                // propagate out of DoRun.
                Log.Error( ex.Message );
                Abort( );
            }
        }
        private bool IsComplete => result != null && result.Completed;

        public override bool PausePossible => true;

        protected override bool DoAbort()
        {
            Response.Stop();
            return true;
        }

        protected override bool DoAccept()
        {
            Response.Stop();
            return true;
        }

        protected override bool DoPause()
        {
            Response.Pause();
            return true;
        }

        protected override bool DoActivate()
        {
            Response.Restart();
            return true;
        }

        private void InitializeChannel()
        {
            int i = 0;
            ActivateChannel = 0;

            // Walks the channels in circular order from index 0 and throws when more than
            // Channels.Count moves find no ready channel. With three unready channels, the fourth
            // move raises i to 4 and throws.
            while (!IsChannelReady( ActivateChannel ) )
            {
                ActivateChannel = GetNextChannel( ActivateChannel );
                i++;
                if ( i > Channels.Count )
                {
                    throw new InvalidOperationException( "The test has no channels that can start, they are all blocked" );
                }
            }
        }

        private void UpdateChannel( )
        {
            if ( !IsComplete )
            {
                // The index advances at least once before the ready test, so another ready channel
                // always takes over, and the current channel comes back only after a full circle.
                ActivateChannel = GetNextChannel( ActivateChannel );
                while ( !IsChannelReady( ActivateChannel ) )
                {
                    ActivateChannel = GetNextChannel( ActivateChannel );
                }

                Log.Debug("ACTIVE CHANNEL [ " + Channels[ActivateChannel].Name + " ]" );
            }
            else
            {
                Pending( );
            }
        }

        private bool IsChannelReady( int index )
        {
            bool retValue = false;
            // Estimates share positions with Channels, because ThresholdResult.Create adds one
            // estimate per channel in order.
            ThresholdResult result = Session[ID] as ThresholdResult;

            if ( Channels[index].IsBlocked( result ) == false )
            {
                // A single-sample channel is ready only while its estimate is neither failed nor
                // available. A continuous channel stays ready until it fails, even after it
                // becomes available. Any other type is never ready.
                if ( Channels[index].ChanType == ChannelType.SINGLE_SAMPLE )
                {
                    if ( result.Estimates[index].Failed == false )
                    {
                        if ( result.Estimates[index].Available == false )
                        {
                            retValue = true;
                            Log.Debug( "CHAN [" + Channels[index].Name + "] is READY" );
                        }
                    }
                    else
                    {
                        Log.Debug( "CHAN [" + Channels[index].Name + "] is FAILED" );
                    }
                }
                else if ( Channels[index].ChanType == ChannelType.CONTINEOUS )
                {
                    retValue = !result.Estimates[index].Failed;
                }
            }
            else
            {
                Log.Debug( "CHAN [" + Channels[index].Name + "] is BLOCKED" );
            }

            return retValue;
        }

        /// <summary>
        /// Wraps around, so with three channels index 2 is followed by 0.
        /// </summary>
        private int GetNextChannel(int n) => n + 1 < Channels.Count ? n + 1 : 0;

        protected override void LogResults()
        {
            if ( result != null )
            {
                foreach ( var  estimate  in  result.Estimates )
                {
                    // A failed estimate is logged without a value, because its Value is NaN.
                    if ( estimate.Failed == false )
                    {
                        Log.Status( $"Channel [{ estimate.Name }]: Threshold: {estimate.Value:0.00}" );
                    }
                    else
                    {
                        Log.Status( $"Channel [{ estimate.Name }]: Failed");
                    }
                }
            }
        }
    }
}
