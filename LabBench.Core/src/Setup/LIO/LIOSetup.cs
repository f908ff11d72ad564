using LabBench.Interface;
using LabBench.Interface.Setup;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LabBench.Core.Setup.LIO
{
	public class LIOSetup : DeviceSetup
	{
		[XmlIgnore]
		public override InstrumentType InstrumentType => InstrumentType.LIO;
		/// <summary>
		/// Xml definition of the stimulators for the LIO device.
		/// </summary>
		[XmlElement("stimulators")]
		public LIOGeneratorSetup Generator { get; set; }
		/// <summary>
		/// Initilize a LIO device with it's stimulator setups.
		/// </summary>
		public override void Initialize(IInstrument instrument)
		{
			// The whole generator setup is passed on, so the instrument receives it even when it
			// is null.
			instrument.Initialize(Generator);
		}
		/// <summary>
		/// Fetch all attached equipment to the LIO
		/// </summary>
		public override List<Equipment> GetEquipment()
		{
			// Called by GetAttachedEquipment, so a missing generator aborts listing equipment for
			// the whole setup.
			if (Generator == null) throw new InvalidOperationException("Setup is null");
			// The list is empty when no stimulator is defined.
			return new List<Equipment>(Generator.Stimulators);
		}
		/// <summary>
		/// Validate the LIO setup
		/// </summary>
		/// <param name="validator"> The validation handler </param>
		public override bool Validate(ValidationResultCollection validator)
		{
			validator.Enter("LabBenchIO");
			// The generator is checked first because the stimulator checks below dereference it.
			if (Generator == null)
			{
				validator.Error(LabBenchErrorGroups.LabBenchIOErrors, LabBenchIOErrors.NoStimulatorsDefined,
					"In device setup [ ID: " + ID + " ] there is not defined any generator setup");
				validator.Leave();
				return false;
			}
			if (!Generator.Validate(validator))
			{
				validator.Leave();
				return false;
			}
			validator.Leave();
			return true;
		}
	}
}
