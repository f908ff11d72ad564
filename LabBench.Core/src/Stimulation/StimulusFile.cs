/*
 * Waveform pairs sample times with values in parallel arrays. StimulusFile is the XML root that
 * holds one stimulus plus an intensity, a padding and an update rate. Generate evaluates the
 * stimulus with that intensity and samples it from Tpadding before its start to Tpadding after its
 * end.
 */
using System.Xml.Serialization;

namespace LabBench.Core.Stimulation
{
    public class Waveform
    {
        public Waveform(double[] time, double[] values)
        {
            Time = time;
            Values = values;
        }
        public double[] Values { get; private set; }
        public double[] Time { get; private set; }
    }
    [XmlRoot("stimulus-file")]
    public class StimulusFile
    {
        [XmlAttribute("Is")]
        public double Is { get; set; }

        [XmlAttribute("Tpadding")]
        public double Tpadding { get; set; }

        [XmlAttribute("UpdateRate")]
        public int UpdateRate { get; set; }

        [XmlElement("pulse", typeof(Pulse))]
        [XmlElement("ramp", typeof(Ramp))]
        [XmlElement("sine", typeof(Sine))]
        [XmlElement("arbitrary", typeof(Arbitrary))]
        [XmlElement("combined", typeof(CombinedStimulus))]
        [XmlElement("repeated", typeof(RepeatedStimulus))]
        public Stimulus Stimulus { get; set; }

        /// <summary>
        /// Evaluate has to come before Tmin and Tmax are read, because they come from computed
        /// parameters. With no stimulus, the method returns null instead of throwing.
        /// </summary>
        public Waveform Generate()
        {
            Stimulus?.Evaluate(Is);
            return Stimulus?.Generate(Stimulus.Tmin - Tpadding, Stimulus.Tmax + Tpadding, UpdateRate);
        }
    }
}
