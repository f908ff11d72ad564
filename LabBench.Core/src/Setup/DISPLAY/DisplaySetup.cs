/*
 * Device setup for a display that carries no configuration: it lists no equipment, does nothing
 * when initialized and always passes validation.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Interface.Setup;

namespace LabBench.Core.Setup.DISPLAY
{
	public class DisplaySetup: DeviceSetup
	{
		[XmlIgnore]
		public override InstrumentType InstrumentType => InstrumentType.Display;

		public override List<Equipment> GetEquipment()
		{
			return new List<Equipment>();
		}

		public override void Initialize(IInstrument instrument)
		{
		}

		public override bool Validate(LabBench.Interface.Validation.ValidationResultCollection validator) => true;
	}
}
