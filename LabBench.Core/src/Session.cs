using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Storage;
using LabBench.Export;

namespace LabBench.Core
{
   /// <summary>
   /// Represents a session of a specifc protocol.
   /// </summary>
   [XmlRoot("session")]
   public class Session
   {
      /// <summary>
      /// Gets or sets the session record.
      /// </summary>
      /// <value>
      /// The session record.
      /// </value>
      [XmlIgnore]
      public ISessionRecord SessionRecord { get; set; } = null;

      /// <summary>
      /// Gets the protocol.
      /// </summary>
      /// <value>
      /// The protocol.
      /// </value>
      [XmlIgnore]
      public Protocol Protocol { get; set; } = null;

      /// <summary>
      /// Gets or sets the results of the different tests.
      /// </summary>
      /// <value>
      /// The results.
      /// </value>
      [XmlElement(ElementName = "survey-result", Type = typeof(Tests.Meta.Survey.SurveyResult))]
      [XmlElement(ElementName = "threshold-result", Type = typeof(Tests.Psychophysics.ThresholdEstimation.ThresholdResult))]
      [XmlElement(ElementName = "cold-pressor", Type = typeof(Tests.Psychophysics.ColdPresser.ColdPressorResult))]
      [XmlElement(ElementName = "algometry-sr-result", Type = typeof(Tests.Algometry.StimulusResponse.AlgometryStimulusResponseResult))]
      [XmlElement(ElementName = "algometry-srating-result", Type = typeof(Tests.Algometry.StimulusRating.AlgometryStimulusRatingResult))]
      [XmlElement(ElementName = "algometry-cpm-result", Type = typeof(Tests.Algometry.ConditionedPain.AlgometryConditionedPainResult))]
      [XmlElement(ElementName = "algometry-cpm-rating-result", Type = typeof(Tests.Algometry.ConditionedPainRating.AlgometryConditionedPainRatingResult))]
      [XmlElement(ElementName = "algometry-ts-result", Type = typeof(Tests.Algometry.TemporalSummation.AlgometryTemporalSummationResult))]
      [XmlElement(ElementName = "algometry-sts-result", Type = typeof(Tests.Algometry.StaticTemporalSummation.AlgometryStaticTemporalSummationResult))]
      [XmlElement(ElementName = "algometry-sts-rating-result", Type = typeof(Tests.Algometry.StaticTemporalSummationRating.AlgometryStaticTemporalSummationRatingResult))]
      [XmlElement(ElementName = "algometry-arb-ts-result", Type = typeof(Tests.Algometry.ArbitraryTemporalSummation.AlgometryArbitraryTemporalSummationResult))]
      [XmlElement(ElementName = "roi-result", Type = typeof(Tests.ElectroPhysiology.RegionOfInterest.ROIResult))]
      [XmlElement(ElementName = "sr-result", Type = typeof(Tests.ElectroPhysiology.StimulusResponse.SRResult))]
      [XmlElement(ElementName = "null-result", Type = typeof(NullResult))]
      public Result[] Results { get; set; }

      /// <summary>
      /// Gets the name of the session.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      [XmlIgnore]
      public string Name { get; set; }
      
      /// <summary>
      /// Gets a value indicating whether this instance is completed.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is completed; otherwise, <c>false</c>.
      /// </value>
      [XmlIgnore]
      public bool Completed
      {
         get
         {
            bool completed = true;
            // Results must not be null; the loop checks every result, and an empty array counts as
            // completed.
            foreach (var item in this.Results)
            {
               if (!item.Completed)
               {
                  completed = false;
               }
            }

            return completed;
         }
      }

      /// <summary>
      /// Gets the number of the session.
      /// </summary>
      /// <value>
      /// The number.
      /// </value>
      [XmlIgnore]
      public int Number { get; set; }

      /// <summary>
      /// Gets the test result identified with the specifed test's id
      /// </summary>
      /// <param name="TestID"></param>
      /// <returns></returns>
      private Result GetResult(string TestID)
      {
         if (this.Results == null) throw new InvalidOperationException("Results is null");
         if (string.IsNullOrEmpty(TestID)) throw new InvalidOperationException("TestID is null or empty");

         // Lookup finds results by test ID; a missing ID becomes an ArgumentException naming the
         // test.
         var result = this.Results.Lookup<Result>(TestID);
         if (result == null)
         {
            throw new ArgumentException(
                string.Format(
                 CultureInfo.CurrentCulture,
                 "Test with ID [{0}] does not exists", TestID));
         }
         return result;
      }

      /// <summary>
      /// Gets the <see cref="Result"/> with the specified test identifier.
      /// </summary>
      /// <value>
      /// The <see cref="Result"/>.
      /// </value>
      /// <param name="TestID">The test identifier.</param>
      /// <returns></returns>
      public Result this[string TestID]
      {
         get
         {
            return this.GetResult(TestID);
         }
      }

      private readonly Dictionary<string, Result> oldResults = new Dictionary<string, Result>();

      /// <summary>
      /// Initializes the specified test
      /// </summary>
      /// <param name="test">The test.</param>
      /// <returns></returns>
      public Result Initialize(Test test)
      {
         if (test == null) throw new ArgumentNullException("test");
         // The test must already have a slot in Results, which Create fills with a NullResult for
         // every test in the protocol.
         if (this.Results.Lookup<Result>(test.ID) == null) throw new ArgumentException("Test [ " + test.ID + " ] was not found in the session");

         // The previous result is kept per test so Discard can restore it.
         this.oldResults[test.ID] = this.Results.Lookup<Result>(test.ID);

         var result    = test.CreateResult();
         test.CollectInstruments(result);
         // The iteration is advanced before it is copied, so the first run of a test records the
         // test's incremented value.
         test.NextIteration();
         result.Iteration = test.Iteration;

         // The context must point to the new result before the operator is set and Update is
         // called.
         TestContext.Current = result;

         if (this.Operator != null)
         {
            result.Operator = this.Operator.Name;
         }
         else
         {
            // Without a logged-in operator record, the Windows user name is recorded instead.
            result.Operator = Environment.UserName;
         }

         TestContext.Update(result);

         // The new result replaces the slot at the test's index, so the array keeps the protocol's
         // test order.
         this.Results[this.Results.GetIndex(test.ID)] = result;
         return result;
      }

      /// <summary>
      /// Discards the specified test
      /// </summary>
      /// <param name="test">The test.</param>
      /// <exception cref="System.ArgumentNullException">test</exception>
      /// <exception cref="System.InvalidOperationException">
      /// Results is null
      /// or
      /// </exception>
      public void Discard(Test test)
      {
         if (test == null) throw new ArgumentNullException("test");
         if (this.Results == null) throw new InvalidOperationException("Results is null");
         if (!this.Results.Any(r => r.ID == test.ID)) throw new InvalidOperationException(test.ID + " does not exists in results");

         // With nothing saved to restore, discarding starts a fresh run, which also advances the
         // test's iteration again.
         if(!this.oldResults.TryGetValue(test.ID, out Result oldResult))
         {
            this.Initialize(test);
         }
         else
         {
            int index = this.Results.GetIndex(test.ID);
            // The restored result is also pushed into the test context so scripts see the previous
            // data again.
            this.Results[index] = oldResult;

            TestContext.Update(oldResult);
         }
      }

      /// <summary>
      /// Gets the results.
      /// </summary>
      /// <returns></returns>
      public Dictionary<string, object> GetResults()
      {
         Dictionary<string, object> results = new Dictionary<string, object>();
         foreach (var item in this.Results)
         {
            // Placeholder results for tests not yet run are left out, so scripts only see real
            // results; duplicate IDs would make Add throw.
            if (item is NullResult) continue;
            results.Add(item.ID, item);
         }

         return results;
      }

      /// <summary>
      /// Creates a new sesssion
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="protocol">The protocol.</param>
      /// <returns></returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      public static Session Create(string name, Protocol protocol)
      {
         if (name == null) throw new ArgumentNullException("name");
         if (protocol == null) throw new ArgumentNullException("protocol");

         // One result slot per test, in protocol order, each starting as a NullResult carrying the
         // test's ID.
         var session = new Session()
         {
            Results = new Result[protocol.Tests.Length],
            Name = name
         };


         for (int i = 0; i < protocol.Tests.Length; i++)
         {
            var test = protocol.Tests[i];
            session.Results[i] = new NullResult() { ID = test.ID };
         }

         session.Protocol = protocol;
         // The test context is built from the results only after the protocol is attached, and
         // excludes the placeholders.
         TestContext.Create(session.GetResults(), protocol.Defines, protocol.Assets);
         return session;
      }

      /// <summary>
      /// Loads the specified session from storage.
      /// </summary>
      /// <param name="record">The record.</param>
      /// <param name="protocol">The protocol.</param>
      /// <returns></returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      public static Session Load(ISessionRecord record, Protocol protocol)
      {
         if (record == null) throw new ArgumentNullException("record");
         if (protocol == null) throw new ArgumentNullException("protocol");

         // Name and number come from the storage record because they are not serialized in the
         // session XML.
         Session session = StorageDB.GetSessionStorage(record.Experiment).GetSession(record).ToObject<Session>();
         session.SessionRecord = record;
         session.Protocol = protocol;
         session.Name = record.Name;
         session.Number = record.Number;

         TestContext.Create(session.GetResults(), protocol.Defines, protocol.Assets);

         return session;
      }

      /// <summary>
      /// Saves this instance.
      /// </summary>
      public void Save()
      {
         // A session made with Create has no record and is not persisted by Save.
         if (this.SessionRecord != null)
         {
            // The completed flag is stored alongside the XML so storage can tell finished sessions
            // apart without parsing them.
            StorageDB.GetSessionStorage(this.SessionRecord.Experiment).Update(this.SessionRecord, this.Completed, this.ToXml());
         }
      }

      /// <summary>
      /// Gets the operator.
      /// </summary>
      /// <value>
      /// The operator.
      /// </value>
      [XmlIgnore]
      public IUserRecord Operator { get; set; } = null;

      /// <summary>
      /// Constructs data about the session.
      /// </summary>
      /// <returns></returns>
      public DataObject GetData()
      {
         // Placeholder results are included in the export, each through its own GetData.
         return new DataStruct("data", this.Results.Select(r => r.GetData()));
      }
   }
}
