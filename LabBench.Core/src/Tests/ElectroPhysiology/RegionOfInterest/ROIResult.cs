/*
 * Holds the outcome of a region-of-interest electrophysiology test: the recorded sweeps plus the
 * sampling setup and region needed to read them. Create builds an instance from a configured
 * ROITest. It copies the test's ID, region and sample rate, derives the time offset from the
 * stimulus start, and turns the selected channel ID into a position in the sampler's channel list.
 * GetData exports descriptor fields, settings, one matrix per channel across all sweeps, the
 * channel names and the region's own data as one struct keyed by the test ID.
 */
using LabBench.Core.Data;
using LabBench.Core.XmlTools;
using LabBench.Export;
using LabBench.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest
{
    
    public class ROIResult : Result
    {
        // DataSweep is the mechanism to export the data, and channel configuration is exported as well at the end.

        [XmlArray("sweeps")]
        [XmlArrayItem("sweep")]
        public List<DataSweep> Sweeps { get; } = new List<DataSweep>();

        /// <summary>
        /// Reported as always complete and never failed, whatever the sweeps hold.
        /// </summary>
        [XmlIgnore]
        public override bool Completed
        {
            get { return true; }
        }

        [XmlIgnore]
        public override bool Failed
        {
            get { return false; }
        }

        [XmlIgnore]
        public int SweepCount
        {
            get { return Sweeps.Count; }
        }

        /// <summary>
        /// Set by Create to the magnitude of a negative stimulus Tmin, otherwise 0.
        /// </summary>
        [XmlAttribute("time-offset")]
        public double Toffset { get; set; }

        [XmlAttribute("sample-rate")]
        public int SampleRate { get; set; }

        /// <summary>
        /// Position of the selected channel within InputChannels, not the channel's ID.
        /// </summary>
        [XmlAttribute("channel")]
        public int Channel { get; set; }

        [XmlArray("channels")]
        [XmlArrayItem("channel")]
        public List<StringValue> InputChannels { get; } = new List<StringValue>();

        [XmlElement("roi")]
        public ROI Region { get; set; }


        public static ROIResult Create(ROITest test)
        {
            if (test == null) throw new System.ArgumentNullException("test");
        //populate data
            var channels = test.Sampler.Channels;
            // Toffset example: a Tmin of -0.05 gives 0.05, and a Tmin of 0.02 gives 0.
            var result = new ROIResult() { ID = test.ID ,Region = test.Region, Toffset = (test.Stimulus.Tmin < 0 ? -test.Stimulus.Tmin : 0), SampleRate = test.SampleRate};

           
            foreach (ISignalChannel ch in channels) result.InputChannels.Add(new StringValue() { Value = ch.Name });

            // The default of 0 stays when the configured channel ID is not found, so the first
            // channel is used and only the log error below records the mismatch.
            result.Channel = 0;

            if (channels.Any(c => test.Channel == c.ID))
            {
                // Example: channel IDs [3, 7, 9] with test.Channel 7 give Channel = 1; the first
                // match wins.
                for (int i=0; i< channels.Count; i++)
                {
                    if (channels[i].ID == test.Channel)
                    {
                        result.Channel = i;
                        break;
                    }
                }
            }
            else
            {
                Log.Error("Did not find channel [ ID = " + test.Channel + " ] in the SweepSampler setup");
            }

            return result;
        }

        private List<DataObject> GetSweepData()
        {
            var result = new List<DataObject>();
            // With no sweeps, the export gets an empty channel list.
            if (Sweeps.Count > 0)
            {
                // The channel count comes from the first sweep, and the same index i is read from
                // every sweep to build one sweeps-by-samples matrix per channel.
                int channelCount = Sweeps[0].Channels.Count;
                for (int i = 0; i < channelCount; i++)
                {
                    //create matrix of single channel from all sweeps
                    var mat = LabBench.Core.Data.DataMatrix.Create(Sweeps.Select(sweep => sweep.Channels[i]).ToList());
                    // Matrices are named chan0, chan1, ... by position, not by channel name; the
                    // names are exported separately under ChannelNames in the same order.
                    result.Add(new LabBench.Export.DataMatrix(string.Format("chan{0}", i), mat.Value));
                }
            }

            return result;
        }

        public override DataObject GetData()
        {
            var data = new List<DataObject>();
            data.AddRange(GetDestriptor());
            data.Add(new DataNumber("Channel", Channel));
            data.Add(new DataNumber("TimeOffset", Toffset));
            data.Add(new DataNumber("SampleRate", SampleRate));
            data.Add(new DataArray("Channels", GetSweepData()));
            data.Add(new DataArray("ChannelNames", InputChannels.Select(c => new DataString("", c.Value))));
            data.Add(Region.GetData());
            return new DataStruct(ID, data);
        }
    }
}
