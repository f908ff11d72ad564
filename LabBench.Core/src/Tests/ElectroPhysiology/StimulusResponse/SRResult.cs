/*
 * Holds the outcome of a stimulus-response test: each recorded sweep, paired by index with its
 * stimulus intensity and measured response, plus the sampler's channel names, the position of the
 * selected channel, the sample rate, the time offset and the region of interest. Create builds an
 * empty result from a test's configuration, then Add appends one sweep with its intensity and
 * response at a time. GetData flattens everything into an export structure named by the result ID.
 * The completed and failed flags are stored as settable XML attributes and read back through the
 * overridden read-only properties.
 */
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using LabBench.Interface;
using LabBench.Core.Data;
using LabBench.Export;

namespace LabBench.Core.Tests.ElectroPhysiology.StimulusResponse
{
    /// <summary>
    /// Stores the sweeps with their paired intensity and response, along with the channel layout
    /// needed for export.
    /// </summary>
    public class SRResult : Result
    {
        #region Fields

        [XmlIgnore]
        public override bool Completed { get { return CompletedValue; } }

        [XmlAttribute("completed")]
        public bool CompletedValue { get; set; }

        [XmlIgnore]
        public override bool Failed { get { return FailedValue; } }

        [XmlAttribute("failed")]
        public bool FailedValue { get; set; }

        /// <summary>
        /// Set in Create to how far the stimulus window starts before zero, e.g. a Tmin of -0.05
        /// gives 0.05, while a Tmin of 0 or more gives 0.
        /// </summary>
        [XmlAttribute("time-offset")]
        public double Toffset { get; set; }

        [XmlAttribute("sample-rate")]
        public int SampleRate { get; set; }
        #endregion

        [XmlAttribute("channel")]
        public int Channel { get; set; }

        #region Containing Objects

        [XmlElement("roi")]
        public ROI Region { get; set; }

        /// <summary>
        /// Entry i of Sweeps, Intensities and Responses belongs to the same sweep, so these lists
        /// must stay the same length and in the same order.
        /// </summary>
        [XmlArray("sweeps")]
        [XmlArrayItem("sweep")]
        public List<DataSweep> Sweeps { get; } = new List<DataSweep>();

        [XmlArray("stimuli")]
        [XmlArrayItem("s")]
        public List<double> Intensities { get; } = new List<double>();

        [XmlArray("responses")]
        [XmlArrayItem("r")]
        public List<double> Responses { get; } = new List<double>();

        [XmlArray("channels")]
        [XmlArrayItem("c")]
        public List<string> InputChannels { get; } = new List<string>();

        #endregion

        #region Methods

        /// <summary>
        /// Appends to all three lists together, keeping them index-aligned.
        /// </summary>
        public void Add(DataSweep sweep, double intensity, double value)
        {
            Sweeps.Add(sweep);
            Intensities.Add(intensity);
            Responses.Add(value);
        }

        public static SRResult Create(SRTest test)
        {
            // Fails early because every later step reads the test's sampler, stimulus and
            // settings.
            if (test == null) throw new System.ArgumentNullException("test");

            var channels = test.Sampler.Channels;
            var result = new SRResult()
            {
                ID = test.ID,
                Region = test.Region,
                Toffset = test.Stimulus.Tmin < 0 ? -test.Stimulus.Tmin : 0,
                SampleRate = test.SampleRate
            };
            foreach (var channel in channels)
            {
                result.InputChannels.Add(channel.Name);
            }
            // Channel stores the index into the sampler channel list, not the channel ID; it falls
            // back to 0 when the ID is not found.
            result.Channel = 0;
            // Any is checked first so that the error is logged only when no channel matches. If
            // several channels share the ID, the loop keeps the first index.
            if (channels.Any(c => test.Channel == c.ID))
            {
                for (int i = 0; i < channels.Count; i++)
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
            var value = new List<DataObject>();
            // With no sweeps, no matrices are built and the exported Channels array is empty.
            if (Sweeps.Count > 0)
            {
                // Uses the first sweep's channel count for every sweep, so all sweeps must have
                // the same number of channels.
                int channelCount = Sweeps[0].Channels.Count;
                for (int i = 0; i < channelCount; ++i)
                {
                    // Builds one matrix per channel with one entry per sweep, named chan0, chan1
                    // and so on.
                    var data = LabBench.Core.Data.DataMatrix.Create(Sweeps.Select(sweep => sweep.Channels[i]).ToList());
                    value.Add(new LabBench.Export.DataMatrix(string.Format("chan{0}", i), data.Value));
                }
            }
            return value;
        }

        public override DataObject GetData()
        {
            var value = new List<DataObject>();
            // Descriptor entries from the base class come first, followed by the scalar settings
            // and then the per-sweep arrays.
            value.AddRange(GetDestriptor());
            value.Add(new DataNumber("Channel", Channel));
            value.Add(new DataNumber("TimeOffset", Toffset));
            value.Add(new DataNumber("SampleRate", SampleRate));
            value.Add(new DataArray("Channels", GetSweepData()));
            // Intensity and Response entries are unnamed numbers, so position k in each matches
            // sweep k in every channel matrix.
            value.Add(new DataArray("Intensity", Intensities.Select(v => new DataNumber("", v))));
            value.Add(new DataArray("Response", Responses.Select(v => new DataNumber("", v))));
            value.Add(new DataArray("ChannelNames", InputChannels.Select(c => new DataString("", c))));
            // Requires Region to be non-null, since it is dereferenced without a check; Create
            // copies it from the test.
            value.Add(Region.GetData());
            return new DataStruct(ID, value);
        }
        #endregion
    }
}
