using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Instruments;
using LabBench.Interface.Validation;
using LabBench.Storage;
using LabBench.Export;
using LabBench.Core.Tests.Meta.Survey;
using LabBench.Core.Tests.Algometry.StimulusResponse;
using LabBench.Core.Tests.Algometry.ConditionedPain;
using LabBench.Core.Tests.Algometry.TemporalSummation;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation;
using LabBench.Core.Tests.Psychophysics.ColdPresser;
using LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest;
using LabBench.Core.Tests.ElectroPhysiology.StimulusResponse;
using LabBench.Core.Tests.Algometry.StimulusRating;
using LabBench.Core.Tests.Algometry.ConditionedPainRating;
using LabBench.Core.Tests.Algometry.StaticTemporalSummation;
using LabBench.Core.Tests.Algometry.StaticTemporalSummationRating;
using LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation;

namespace LabBench.Core
{
   /// <summary>
   /// This class contains the data for a specific test protocol
   /// </summary>
   [XmlRoot("protocol")]
   public class Protocol
   {
      /// <summary>
      /// Gets the ID of the protocol currenntly being used
      /// </summary>
      public static string Current { get; private set; }

      /// <summary>
      /// Gets the name of the test protocol
      /// </summary>
      [XmlAttribute(AttributeName = "name")]
      public string Name { get; set; }

      /// <summary>
      /// Gets the ID of the test protocol
      /// </summary>
      [XmlAttribute("id")]
      public string ID { get; set; }

      /// <summary>
      /// Gets the description of the test protocol
      /// </summary>
      [XmlElement("description")]
      public string Description { get; set; }

      /// <summary>
      /// Gets information about the language of the test
      /// </summary>
      [XmlArray("languages")]
      [XmlArrayItem("language")]
      public List<Language> Languages { get; } = new List<Language>();

      /// <summary>
      /// Gets or sets the selected language
      /// </summary>
      [XmlIgnore]
      public string SelectedLanguage { get; set; } = "UNKNOWN";

      /// <summary>
      /// Gets a value indicating whether this instance is localized
      /// </summary>
      /// <value>
      /// <c>true</c> if this instance is localized; otherwise, <c>false</c>.
      /// </value>
      [XmlIgnore]
      public bool IsLocalized
      {
         get
         {
            return Languages.Count > 0;
         }
      }

      /// <summary>
      /// Gets the defines used in test protocol
      /// </summary>
      [XmlArray("defines")]
      [XmlArrayItem("define")]
      public Definition[] Defines { get; set; }

      /// <summary>
      /// Gets all the tests in the protocol
      /// </summary>
      [XmlArray("tests")]
      [XmlArrayItem(ElementName = "meta-survey", Type = typeof(SurveyTest))]
      [XmlArrayItem(ElementName = "algometry-stimulus-response", Type = typeof(AlgometryStimulusResponseTest))]
      [XmlArrayItem(ElementName = "algometry-conditioned-pain-modulation", Type = typeof(AlgometryConditionedPainTest))]
      [XmlArrayItem(ElementName = "algometry-temporal-summation", Type = typeof(AlgometryTemporalSummationTest))]
      [XmlArrayItem(ElementName = "algometry-static-temporal-summation", Type = typeof(AlgometryStaticTemporalSummationTest))]
      [XmlArrayItem(ElementName = "algometry-stimulus-rating", Type = typeof(AlgometryStimulusRatingTest))]
      [XmlArrayItem(ElementName = "algometry-conditioned-pain-rating", Type = typeof(AlgometryConditionedPainRatingTest))]
      [XmlArrayItem(ElementName = "algometry-static-temporal-summation-rating", Type = typeof(AlgometryStaticTemporalSummationRatingTest))]
      [XmlArrayItem(ElementName = "algometry-arbitrary-temporal-summation", Type = typeof(AlgometryArbitraryTemporalSummationTest))]
      [XmlArrayItem(ElementName = "psychophysics-threshold-estimation", Type = typeof(ThresholdEstimationTest))]
      [XmlArrayItem(ElementName = "psychophysics-cold-pressor", Type = typeof(ColdPressorTest))]
      [XmlArrayItem(ElementName = "electrophysiology-region-of-interest", Type = typeof(ROITest))]
      [XmlArrayItem(ElementName = "electrophysiology-stimulus-response", Type = typeof(SRTest))]
      public Test[] Tests { get; set; }

      /// <summary>
      /// Gets the forms used in the protocols
      /// </summary>
      [XmlElement("assets")]
      public AssetManager Assets { get; set; }

      /// <summary>
      /// Loads the specified test protocol.
      /// If the loaded protocol contains no tests an <see cref="ArgumentException"/> is thrown.
      /// </summary>
      /// <param name="record">The test protocol needed.</param>
      /// <returns>A protocol object that can be used to run the test protocol.</returns>
      public static Protocol Load(IExperimentRecord record)
      {
         // The stored protocol is deserialized from XML; a null result is passed through
         // unchanged, so callers must handle null as well as the exception.
         Protocol protocol = StorageDB.Experiments.GetProtocol(record).ToObject<Protocol>();

         if (protocol != null)
         {
            // A protocol without tests is rejected here because Session.Create sizes its results
            // array from Tests.Length and would fail or produce an empty session.
            if (protocol.Tests == null) 
               throw new System.ArgumentException("The protocol [ " + protocol.ID + " ] does not contain any tests");
            if (protocol.Tests.Length == 0)
               throw new System.ArgumentException("The protocol [ " + protocol.ID + " ] does not contain any tests");
         }
            
         return protocol;
      }

      /// <summary>
      /// Initializes all the test for the specified experiment
      /// </summary>
      /// <param name="experiment">The experiment this protocol will be running in</param>
      /// <param name="session">The session this protocol will be tested in</param>
      /// <exception cref="System.ArgumentNullException">
      /// experiment
      /// </exception>
      public void Initialize(Experiment experiment, Session session)
      {
         // Both arguments are checked before any state changes, so a failed call never leaves
         // Current pointing at this protocol.
         if (experiment == null) throw new ArgumentNullException("experiment");
         if (session == null) throw new ArgumentNullException("session");

         // Assets are optional in the protocol file, so they are only initialized when present.
         if (Assets != null)
         {
            Assets.Initialize(experiment);
         }
         
         // Tests is assumed non-null here; protocols obtained through Load are guaranteed to have
         // at least one test.
         Tests.ForEach(t => t.InitializeExperimentalSetup(experiment.Setup, session));

         // Current is set last, after every test is initialized, and is read by each new Result to
         // record which protocol produced it.
         Current = ID;
      }

      /// <summary>
      /// Validate the specified validation result.
      /// </summary>
      /// <returns></returns>
      public ValidationResultCollection Validate()
      {
         ValidationResultCollection result = new ValidationResultCollection();
         Validate(result);
         return result;
      }

      /// <summary>
      /// Validate the specified result.
      /// </summary>
      /// <param name="result">The result.</param>
      public void Validate(ValidationResultCollection result)
      {
         result.Enter("Protocol");
         // Without an ID no path can be pushed for the nested results, so validation stops here
         // after balancing Enter with Leave.
         if (string.IsNullOrEmpty(this.ID))
         {
            result.Error(ErrorGroup.ProtocolError, ProtocolError.IdentifierIsMissing, "Protocol has no ID");
            result.Leave();
            return;
         }

         result.Push(this.ID);
         // A missing description is only informational and does not make the protocol invalid.
         if (string.IsNullOrEmpty(this.Description))
         {
            result.Information(ErrorGroup.ProtocolError, ProtocolError.DescriptionIsMissing, "Protocol has no description");
         }

         if (string.IsNullOrEmpty(this.Name)) result.Error(ErrorGroup.ProtocolError, ProtocolError.NameIsMissing, "Protocol has no name");
         // IsUnique is called even when Defines is null, while the next line guards with the
         // null-conditional operator.
         if (!Defines.IsUnique()) result.Error(ErrorGroup.ProtocolError, ProtocolError.DefinesIdsAreNotUnique, "The IDs for the defines in the protocol are not unique");
         Defines?.ForEach(d => d.Validate(result));
         if (Assets != null)
         {
            Assets.Validate(result);
         }
         if (Tests != null)
         {
            // Test IDs must be unique because session results are matched to tests by ID.
            if (!Tests.IsUnique()) result.Error(ErrorGroup.ProtocolError, ProtocolError.TestIDsAreNotUnique, "The IDs for the tests in the protocol are not unique");
            Tests.ForEach(t => t.Validate(result, this));
         }
         else
         {
            result.Error(ErrorGroup.ProtocolError, ProtocolError.NoTestsAreDefined, "The protocol has not defined any tests");
         }


         // Leave is paired with Enter; the pushed ID is not popped separately in this method.
         result.Leave();

      }

      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>
      /// A <see cref="System.String" /> that represents this instance.
      /// </returns>
      public override string ToString() => this.Name;

   }
}
