/*
 * Settings for the sweep sampler run during stimulation; when a response algorithm has one,
 * sampling is switched on.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    public class SamplingConfiguration
    {
        [XmlAttribute("sample-rate")]
        public int SampleRate { get; set; }
        
        [XmlAttribute("sample-duration")]
        public double SampleDuration { get; set; }

        [XmlIgnore]
        public int Samples => (int)((SampleRate  * SampleDuration)/1000);

        // channel names of samplers, should match with channel names of samples
        [XmlIgnore]
        public  List<string> ChannelNames { get; } = new List<string>();
    }
}
