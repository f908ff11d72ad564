/*
 * Describes one stimulus channel of a threshold estimation: its stimulus, estimation algorithm,
 * Imax script and dependencies on other channels. Initialize evaluates Imax and asks the algorithm
 * for a starting value. Update feeds each response to the algorithm and copies its current
 * estimate into the ThresholdEstimate. The algorithm works on a value that Intensity scales by
 * Imax, so both methods return Imax times that value. IsBlocked checks the dependencies against a
 * ThresholdResult.
 */
using LabBench.Export;
using LabBench.Interface;
using LabBench.Interface.Validation;
using LabBench.Psychophysics;
using LabBench.Core.Scripting;
using LabBench.Core.Stimulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation.Algorithms;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation
{
    public class StimulusChannel : IIdentifiable
    {

        [XmlAttribute("ID")]
        public string ID { get; set; }


        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("channel-type")]
        public ChannelType ChanType { get; set; }


        [XmlAttribute("trigger")]
        public byte Trigger { get; set; }

        [XmlAttribute("channel")]
        public int Channel { get; set; }

        /// <summary>
        /// Set only by Initialize, from the Imax script.
        /// </summary>
        [XmlIgnore]
        public double Imax { get; private set; }

        /// <summary>
        /// Script evaluating the Imax. It is either a number buit can also be an algorithm for calculating Imax based on the result
        /// of a preceeding channel.
        /// </summary>
        readonly CalculatedParameter<double> ImaxScript = new CalculatedParameter<double>();

        /// <summary>
        /// The XML Imax attribute holds the script source, not a computed number.
        /// </summary>
        [XmlAttribute("Imax")]
        public string ImaxParameter
        {
            get => ImaxScript.Script;
            set => ImaxScript.Script = value;
        }

      

        /// <summary>
        /// Stays NaN until Initialize runs, so Intensity is NaN before then.
        /// </summary>
        double intensity = double.NaN;
        [XmlIgnore]
        public double Intensity => Imax * intensity;

        /// <summary>
        /// A channel without an algorithm counts as complete.
        /// </summary>
        [XmlIgnore]
        public bool Complete => Algorithm != null ? Algorithm.Completed : true;

        [XmlArray("channel-dependencies")]
        [XmlArrayItem("dependency")]
        public List<ChannelDependency> Dependencies { get; } = new List<ChannelDependency>();

        /// <summary>
        /// The XML element name picks the concrete algorithm type.
        /// </summary>
        [XmlElement("psi-method", Type = typeof(PsiAlgorithm))]
        [XmlElement("up-down-method", Type = typeof(UpDownAlgorithm))]
        public EstimationAlgorithm Algorithm { get; set; }

        [XmlElement("pulse", typeof(Pulse))]
        [XmlElement("ramp", typeof(Ramp))]
        [XmlElement("sine", typeof(Sine))]
        [XmlElement("arbitrary", typeof(Arbitrary))]
        [XmlElement("combined", typeof(CombinedStimulus))]
        [XmlElement("repeated", typeof(RepeatedStimulus))]
        public Stimulus Stimulus { get; set; }

        [XmlIgnore]
        public bool IsInitialized { get; internal set; } = false;

        public double Initialize( object currentResults )
        {
            if (Algorithm == null)
                throw new ArgumentException("Stimulus channel [ " + ID + " ] does not contain an algorithm");

            if (Stimulus == null)
                throw new ArgumentException("Stimulus channel [ " + ID + " ] does not contain a stimulus");
          
            // Imax is evaluated before the algorithm starts, because the returned Intensity
            // depends on it.
            Imax = ImaxScript.Execute("Imax");
            Log.Debug("CHAN [{0}] Imax: {1}", Name, Imax);
            intensity = Algorithm.Initialize();
            // ResponseAlgorithm.Run checks this flag so each channel is initialized only once.
            IsInitialized = true;
            return Intensity;
        }

        internal void Validate(ValidationResultCollection result, Protocol protocol, ThresholdEstimationTest test)
        {
            // If the ID is missing, no other check is made; the algorithm is never validated here.
            if (string.IsNullOrEmpty(ID))
            {
                result.Error(ErrorGroup.CONFIGURATION_ERROR, PsychopysicalThresholdEstimationError.NoChannelID, "ID of stimulus channel is empty");
            }
            else
            {
                if (string.IsNullOrEmpty(Name))
                    result.Error(ErrorGroup.CONFIGURATION_ERROR, PsychopysicalThresholdEstimationError.NoChannelName, "Name of stimulus channel is empty");

                if (string.IsNullOrEmpty(ImaxParameter))
                    result.Error(ErrorGroup.CONFIGURATION_ERROR, PsychopysicalThresholdEstimationError.NoMaximalIntensity, "Imax is not specified");

                if (Stimulus == null)
                {
                    result.Error(ErrorGroup.CONFIGURATION_ERROR, PsychopysicalThresholdEstimationError.NoStimulus, "No stimulus is specified");
                }
                else
                    Stimulus.Validate(result);

            }
        }

        public double Update(bool response, ThresholdEstimate estimate)
        {
            if (estimate == null)
                throw new ArgumentNullException("estimate");

            // The algorithm iterates first, so the estimate receives the function updated by this
            // response.
            double nextIntensity = Algorithm.Iterate(response);
            estimate.Function = Algorithm.Estimate;
            intensity = nextIntensity;
            return Intensity;
        }

        public bool IsBlocked(ThresholdResult result)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            // Every dependency is checked instead of stopping at the first blocked one, so an
            // unknown dependency ID throws even when the channel is already blocked.
            bool blocked = false;
            if (Dependencies != null)
            {
                foreach (ChannelDependency dependency in Dependencies)
                {
                    if ( result.Estimates.Any( r => r.ID == dependency.ID))
                    {
                        ThresholdEstimate dependentEstimate = result.Estimates.Find(r => r.ID == dependency.ID);

                        if (!dependentEstimate.Available )
                        {
                            blocked = true;
                        }
                    }
                    else
                    {
                        // A dependency that names no estimate in the result is a configuration
                        // error, not merely a block.
                        throw new ArgumentException("Channel dependency " + dependency.ID + " does not exists");
                    }
                }
            }
            return blocked;
        }
    }
}
