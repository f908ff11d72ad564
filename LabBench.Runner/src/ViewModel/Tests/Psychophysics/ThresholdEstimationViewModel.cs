/*
 * Plots a threshold estimation test. The constructor creates one DataSeries per test channel and
 * indexes it by channel ID. Lifecycle events then refill those series from the per-channel
 * estimates in the session's ThresholdResult. OnRun also takes the active estimate's test point
 * and reports the active channel's name and its number of data points. OnStarted clears every
 * series, and OnPaused and OnPending drop the test point. The series contents change in place, so
 * each handler raises a "Series" notification itself after updating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LabBench.Runner.ViewModel.Data;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation;

namespace LabBench.Runner.ViewModel.Tests.Psychophysics
{
    public class ThresholdEstimationViewModel : TestViewModel
    {
        public List<DataSeries> Series { get; } = new List<DataSeries>();

        public Core.Data.Point TestPoint
        {
            get; private set;
        }

        private ThresholdEstimationTest Current
        {
            get
            {
                return Convert<ThresholdEstimationTest>();
            }
        }
        /// <summary>
        /// Maps channel ID to series. Series holds the same objects in channel order for binding,
        /// so updating through either one changes what the plot shows.
        /// </summary>
        private readonly Dictionary<string, DataSeries> seriesByChannel = new Dictionary<string, DataSeries>();

        private string activeChannel = "";
        public string ActiveChannel {
            get
            { return activeChannel; }
            set { SetProperty(ref activeChannel, value, "ActiveChannel"); }
        }

        private int _numberOfChannels = 0;
        public int NumberOfChannels
        {
            get { return _numberOfChannels; }
            set { SetProperty(ref _numberOfChannels, value, "NumberOfChannels"); }
        }

        private string channelStatus = "";
        public string ChannelStatus
        {
            get { return channelStatus; }
            set { SetProperty(ref channelStatus, value, "ChannelStatus"); }
        }

        public ThresholdEstimationViewModel(LabBench.Core.Test test, SessionViewModel model) : base(test, model)
        {
            ThresholdEstimationTest t = Current;

            // Channels are read once at construction; channels added to the test later get no
            // series and would fail the seriesByChannel lookup.
            NumberOfChannels = t.Channels.Count;

            foreach (var channel in t.Channels)
            {
                // Series are labelled with the channel name for display but keyed by channel ID
                // for lookups.
                DataSeries series = new DataSeries(channel.Name);

                Series.Add(series);
                    // Dictionary.Add throws ArgumentException if two channels share an ID, which
                    // fails construction.
                    seriesByChannel.Add(channel.ID, series);
                
            }
        }

        private bool TryCast(out ThresholdResult result)
        {
            ThresholdEstimationTest t = Current;

            result = t.Session[t.ID] as ThresholdResult;
            return result != null;
        }

        protected override void DoFocus()
        {
            ThresholdEstimationTest t = Current;
            // On focus, the channel display is reset to "N/A" with an empty status until a run
            // event names the active channel again.
            ActiveChannel = "N/A";
            ChannelStatus = "";

            if (TryCast(out ThresholdResult result))
            {
                // Each channel's series is replaced with the points of that channel's estimate. If
                // no result exists yet, every series is cleared instead.
                t.Channels
                    .ForEach((c) => seriesByChannel[c.ID].Replace(result.GetEstimate(c.ID).Points));
            }
            else
            {
                Series.ForEach((s) => s.Clear());
            }

            // Raised in both branches, because Replace and Clear change the series in place and
            // the list object itself stays the same.
            Notify("Series");
        }

        protected override void OnRun()
        {
            ThresholdEstimationTest t = Current;
            if (TryCast(out ThresholdResult result))
            {
                string id = t.Channels[t.ActivateChannel].ID;
                ThresholdEstimate estimate = result.GetEstimate(t.ActiveID);

                t.Channels
                    .ForEach((c) => seriesByChannel[c.ID].Replace(result.GetEstimate(c.ID).Points));

                // A null test point leaves the previous TestPoint in place, so the marker stays
                // until a later estimate supplies one or a pause, pending or abort clears it.
                if (estimate.TestPoint != null)
                {
                    TestPoint = estimate.TestPoint;
                }

                Notify("Series");



                ActiveChannel = t.Channels[t.ActivateChannel].Name;
                // The status counts the raw data points of the active channel's estimate, not the
                // plotted points.
                ChannelStatus = string.Format("Points: {0}", result.GetEstimate(id).DataPoints.Count);


            }
        }

        /// <summary>
        /// Aborting clears both the plots and the test point, so nothing from the aborted run stays
        /// on screen.
        /// </summary>
        protected override void OnAborted()
        {
            TestPoint = null;
            Series.ForEach((s) => s.Clear());
            Notify("Series");
        }

        /// <summary>
        /// Accepting or restarting leaves the series and test point as they were last shown.
        /// </summary>
        protected override void OnAccepted()
        {
        }

        protected override void OnRestarted()
        {
        }

        protected override void OnPaused()
        {
            TestPoint = null;
            Notify("Series");
        }

        protected override void OnPending()
        {
            ThresholdEstimationTest t = Current;
            if (TryCast(out ThresholdResult result))
            {
                
                t.Channels
                    .ForEach((c) => seriesByChannel[c.ID].Replace(result.GetEstimate(c.ID).Points));
                // Pending refreshes the series and the point count but keeps the last
                // ActiveChannel name.
                ChannelStatus = string.Format("Points: {0}", result.GetEstimate(t.ActiveID).DataPoints.Count);
            }
            TestPoint = null;
            Notify("Series");
        }

        protected override void OnStarted()
        {
            ThresholdEstimationTest t = Current;
            Series.ForEach((s) => s.Clear());
            // Starting empties every series and names the active channel before any points arrive.
            ActiveChannel = t.Channels[t.ActivateChannel].Name;
            Notify("Series");
        }

    }
}
