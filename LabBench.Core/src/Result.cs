using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using LabBench.Instruments;
using LabBench.Interface;

using LabBench.Export;


namespace LabBench.Core
{
   /// <summary>
   /// This class represents the results of a specific test.
   /// This class is used as the base class for all the other tests
   /// </summary>
   public abstract class Result : IIdentifiable
   {
      /// <summary>
      /// Represents an instrument descriptor
      /// </summary>
      public class InstrumentDescriptor
      {
         /// <summary>
         /// Gets or sets the name of the instrument
         /// </summary>
         /// <value>
         /// The name .
         /// </value>
         [XmlAttribute("name")]
         public string Name { get; set; }

         /// <summary>
         /// Gets or sets the identifier of the instrument
         /// </summary>
         /// <value>
         /// The identifier.
         /// </value>
         [XmlAttribute("id")]
         public string ID { get; set; }

         /// <summary>
         /// Initializes a new instance of the <see cref="InstrumentDescriptor"/> class.
         /// </summary>
         public InstrumentDescriptor()
         {
            Name = "";
            ID = "";
         }

         /// <summary>
         /// Initializes a new instance of the <see cref="InstrumentDescriptor"/> class.
         /// </summary>
         /// <param name="name">The name.</param>
         /// <param name="id">The identifier.</param>
         public InstrumentDescriptor(string name, string id)
         {
            this.Name = name;
            this.ID = id;
         }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Result"/> class.
      /// </summary>
      public Result()
      {
         // The constructor stamps each result with the time, the protocol made current by
         // Protocol.Initialize, the machine name and the OS version, so a result created before
         // any Initialize carries a null protocol ID.
         this.RecordingTime = DateTime.Now;
         this.ProtocolID = Protocol.Current;
         this.MachineID = Environment.MachineName;
         this.OperatingSystem = Environment.OSVersion.VersionString;
      }

      /// <summary>
      /// Gets a value indicating whether this test has completd.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this test has completed; otherwise, <c>false</c>.
      /// </value>
      [XmlIgnore]
      public abstract bool Completed { get; }

      /// <summary>
      /// Gets a value indicating whether this test has failed
      /// </summary>
      /// <value>
      ///   <c>true</c> if this test has failed; otherwise, <c>false</c>.
      /// </value>
      [XmlIgnore]
      public abstract bool Failed { get; }

      /// <summary>
      /// Gets the identifier of the test result.
      /// Which will be the same as the identifier in the <see cref="Definition">test-definition</see> for the specific test
      /// </summary>
      /// <value>
      /// The identifier.
      /// </value>
      [XmlAttribute("ID")]
      public string ID { get; set; }

      /// <summary>
      /// Gets the operator.
      /// </summary>
      /// <value>
      /// The operator.
      /// </value>
      [XmlAttribute("operator")]
      public string Operator { get; set; }

      /// <summary>
      /// Gets the running time of a test. This is defined as the time it took to complete a test
      /// </summary>
      /// <value>
      /// The running time.
      /// </value>
      [XmlAttribute("running-time")]
      public double RunningTime { get; set; }

      /// <summary>
      /// Gets the recording time of a test
      /// </summary>
      /// <value>
      /// The recording time.
      /// </value>
      [XmlAttribute("recording-time")]
      public string RecordingTimeString { get; set; }

      /// <summary>
      /// Gets the recording time.
      /// </summary>
      /// <value>
      /// The recording time.
      /// </value>
      [XmlIgnore]
      public DateTime RecordingTime
      {
         get
         {
            // An empty string maps to 9999-12-31 01:01:01 and an unparsable one to 02:02:02, so
            // the two cases stay distinguishable in exports instead of throwing.
            if (string.IsNullOrEmpty(this.RecordingTimeString))
               return new DateTime(9999, 12, 31, 1, 1, 1);

            DateTime value;
            // Parsing uses the invariant culture to match the setter, so a file saved on a machine
            // with one locale reads back identically on another.
            if (DateTime.TryParse(this.RecordingTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
               return value;
            }
            return new DateTime(9999, 12, 31, 2, 2, 2);
         }
         set
         {
            // Storing the time as an invariant string keeps the XML attribute culture independent.
            this.RecordingTimeString = value.ToString(CultureInfo.InvariantCulture);
         }
      }

      /// <summary>
      /// Gets the ID of the protocoll
      /// </summary>
      /// <value>
      /// The ID of the protocol.
      /// </value>
      [XmlAttribute("protocol")]
      public string ProtocolID { get; set; }

      /// <summary>
      /// Gets the ID of the machine
      /// </summary>
      /// <value>
      /// The ID of the machine.
      /// </value>
      [XmlAttribute("machine")]
      public string MachineID { get; set; }

      /// <summary>
      /// Gets the running operating system.
      /// </summary>
      /// <value>
      /// The operating system.
      /// </value>
      [XmlAttribute("operating-system")]
      public string OperatingSystem { get; set; }

      /// <summary>
      /// Gets the experimental setup of the test.
      /// </summary>
      /// <value>
      /// The instruments.
      /// </value>
      [XmlArray("instructruments")]
      [XmlArrayItem("instrument")]
      public List<InstrumentDescriptor> Instruments { get; } = new List<InstrumentDescriptor>();

      /// <summary>
      /// Gets the iteration number.
      /// </summary>
      /// <value>
      /// The iteration.
      /// </value>
      [XmlAttribute("iteration")]
      public int Iteration { get; set; }

      /// <summary>
      /// Gets the data from the test.
      /// </summary>
      /// <returns></returns>
      public abstract DataObject GetData();

      /// <summary>
      /// Adds the instrument to the test setup
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="id">The identifier.</param>
      public void AddInstrument(string name, string id) => this.Instruments.Add(new InstrumentDescriptor(name, id));

      /// <summary>
      /// Gets the destriptor.
      /// </summary>
      /// <returns></returns>
      protected List<DataObject> GetDestriptor()
      {
         // The time is read once so the parsed value, or its sentinel, is used consistently in the
         // descriptor.
         DateTime rTime = this.RecordingTime;

         List<DataObject> returnVal = new List<DataObject>()
			{
				new DataString("ID", this.ID),
				new DataString("Type", this.GetType().Name),
				new DataString("Operator", string.IsNullOrEmpty(this.Operator) ? "unkown" : this.Operator),
				new DataNumber("RunningTime", this.RunningTime),
				new DataString("RecordingTime", rTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
				new DataNumber("Iteration", this.Iteration),
			};

         // Optional fields are left out entirely when empty, so the exported descriptor can vary
         // in length between results.
         if (!string.IsNullOrEmpty(this.ProtocolID)) returnVal.Add(new DataString("ProtocolID", this.ProtocolID));
         if (!string.IsNullOrEmpty(this.MachineID)) returnVal.Add(new DataString("MachineName", this.MachineID));
         if (!string.IsNullOrEmpty(this.OperatingSystem)) returnVal.Add(new DataString("OS", this.OperatingSystem));

         // Each instrument becomes a string field named after the instrument and holding its ID,
         // so duplicate instrument names would produce duplicate field names.
         if (this.Instruments.Count > 0)
         {
            returnVal.Add(new DataStruct(
               "Instruments",
               this.Instruments.Select(i => new DataString(i.Name, i.ID))));
         }

         return returnVal;
      }
   }
}
