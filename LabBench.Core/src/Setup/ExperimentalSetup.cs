/*
 * Holds the XML experimental setup: device setups plus assignments that tie instrument descriptors
 * to device IDs. An instrument map must be applied before lookups, because applying it writes each
 * device setup's Device instrument ID. Lookups then go from descriptor to assignment, to device
 * setup, to the record in the shared InstrumentDB. Validation works inside a named section of the
 * validation collector.
 */
namespace LabBench.Core.Setup
{
	using CPAR;
	using DAQmx;
	using DISPLAY;
	using Instruments;
	using Interface;
	using Interface.Algometry;
	using Interface.Setup;
	using Interface.Validation;
	using LIO;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Storage;
	using System.Xml.Serialization;


	/// <summary> XML  definition for the an experimental setup </summary>
	[XmlRoot("experimental-setup")]
	public class ExperimentalSetup
	{

		/// <summary> XML element for the custom defined
		/// component of the setup definition. I.e. if the setup
		/// has a special purpose that is not covered in the current
		/// definition. </summary>
		[XmlElement("description")]
		public string Description { get; set; }

		/// <summary> Initialize the setup with the instrument maps for the experiment </summary>
		/// <param name="expId"> ID of the experiment whose instrument map is loaded </param>
		public void Initialize(string expId)
		{
			// The map is applied first because IsUsed and the loop below read the Device IDs that
			// InitializeInstruments writes.
			InitializeInstruments(LoadInstrumentMap(expId));

			// Used is set on every instrument in the shared database, so instruments this setup
			// does not reference are reset to false.
			foreach (var instrument in InstrumentDB.Instruments)
				instrument.Used = IsUsed(instrument);

			foreach (var deviceSetup in Devices)
			{
				InstrumentRecord record = InstrumentDB.Get(deviceSetup.Device);
				// A mapped ID with no database record throws, and device setups earlier in the
				// list are already initialized by then.
				if (record == null) throw new InvalidOperationException($"Did not find instrument {deviceSetup.Device} in the instrument DB");
				deviceSetup.Initialize(record.Instrument);
			}
		}

		/// <summary>
		/// Initialize the instruments in the setup using the specified instrument map
		/// </summary>
		public void Initialize(InstrumentMap map)
		{
			// Unlike the overload taking an experiment ID, this only applies the map; it neither
			// updates Used flags nor initializes instruments.
			if (map == null) throw new ArgumentNullException(nameof(map));
			InitializeInstruments(map);
		}

		static InstrumentMap LoadInstrumentMap(string expId)
		{
			if (String.IsNullOrEmpty(expId)) throw new ArgumentNullException(nameof(expId));
			// A null or empty ID is rejected before storage is queried, and an absent stored map
			// throws.
			if (!LocalStorage.InstrumentMapExists(expId)) throw new ArgumentException($"No instrument map found for experiment [ {expId} ]");

			var v = LocalStorage.GetInstrumentMap(expId);
			var map = v.ToObject<InstrumentMap>();
			if (map.Map == null) throw new InvalidOperationException($"The instrument map for experiment [ {expId} ] is empty");
			return map;
		}

		private void InitializeInstruments(InstrumentMap map)
		{
			foreach (var deviceSetup in Devices)
			{
				// Every device setup ID must appear in the map; the first missing one throws,
				// leaving earlier device setups already remapped.
				if (map.Exists(deviceSetup.ID))
				{
					deviceSetup.Device = map.GetDevice(deviceSetup.ID);
				}
				else
				{
					throw new InvalidOperationException($"Instrument [ {deviceSetup.ID} ] does not exists in the instrument map");
				}
			}
		}

		/// <summary>
		/// Check to see if an instrument is used by the current setup.
		/// </summary>
		public bool IsUsed(InstrumentRecord instrument) => Devices.Any(d => d.Device == instrument.ID);
		/// <summary>
		/// Get a list of instruments used by the current setup.
		/// </summary>
		public IEnumerable<InstrumentRecord> GetUsedDevices() => InstrumentDB.Instruments.Where(instrument => IsUsed(instrument));

		/// <summary>
		/// Get the instance of an instrument using an descriptor
		/// </summary>
		public T GetInstrument<T>(InstrumentDescriptor instrument) where T : class, IInstrument
		{
			// Returns null when no assignment matches, when the assigned device ID is not in
			// Devices, or when the instrument is not of type T.
			if (instrument == null) throw new ArgumentNullException(nameof(instrument));

			DeviceAssignment assignment = GetAssignment(instrument);
			if (assignment != null)
			{
				DeviceSetup device = GetDevice(assignment);
				if (device != null)
				{
					return InstrumentDB.Get(device.Device).Instrument as T;
				}
			}
			return null;
		}

		public IInstrument GetInstrument(InstrumentDescriptor instrument)
		{
			if (instrument == null) throw new ArgumentNullException(nameof(instrument));

			DeviceAssignment assignment = GetAssignment(instrument);
			if (assignment != null)
			{
				DeviceSetup device = GetDevice(assignment);
				if (device != null)
				{
					if (String.IsNullOrEmpty(device.Device)) throw new InvalidOperationException($"Instrument ID not present for device [ {assignment.DeviceID} ] perhaps the setup has not been initialized with an instrument map");
					return InstrumentDB.Get(device.Device).Instrument;
				}
				else
				{
					throw new InvalidOperationException($"No device found in the experimental setup for device assignment [ {assignment.DeviceID} ]");
				}
			}
			return null;
		}

		/// <summary>
		/// True once the assigned device has an instrument ID. False when no assignment matches,
		/// and it throws when an assignment names a device ID missing from Devices.
		/// </summary>
		public bool InstrumentInitialized(InstrumentDescriptor instrument)
		{
			if (instrument == null) throw new ArgumentNullException(nameof(instrument));

			DeviceAssignment assignment = GetAssignment(instrument);
			if (assignment != null)
			{
				DeviceSetup device = GetDevice(assignment);
				if (device != null)
				{
					return !String.IsNullOrEmpty(device.Device);
				}
				else
				{
					throw new InvalidOperationException($"No device found in the experimental setup for device assignment [ {assignment.DeviceID} ]");
				}
			}
			return false;
		}

		public void ValidateInstrument<T>(InstrumentDescriptor descriptor, ValidationResultCollection validator) where T : class, IInstrument
		{
			validator.Enter("Experimental setup");

			// A descriptor with no assignment makes InstrumentInitialized return false, so that
			// case ends up as the information message below.
			if (InstrumentInitialized(descriptor))
			{
				var instrument = GetInstrument(descriptor);
				if (instrument != null)
				{
					if (instrument as T == null)
					{
						// A wrong type or a missing instrument is an error only for required
						// descriptors; optional ones pass without a message.
						if (descriptor.Required)
						{
							validator.Error(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.IncorrectType,
								$"Instrument [ {descriptor} ] is not of type: {typeof(T)}");
						}
					}
				}
				else
				{
					if (descriptor.Required)
					{
						validator.Error(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.InstrumentNotFound,
							$"Instrument [ {descriptor} ] was not found in the experimental setup");
					}
				}
			}
			else
			{
				validator.Information(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.NotInitialized,
					$"Cannot validate instrument [ {descriptor} ] as the experimental setup has not been initialized with an instrument map");
			}
			validator.Leave();
		}

		private DeviceAssignment GetAssignment(InstrumentDescriptor descriptor)
		{
			DeviceAssignment assignment = null;
			// First runs only after Or reports a match for the same predicate, so the first
			// matching assignment is returned, or null otherwise.
			if (Assignments.Or(r => r.IsAssigned(descriptor)))
			{
				assignment = Assignments.First(r => r.IsAssigned(descriptor));
			}

			return assignment;
		}

		private DeviceSetup GetDevice(DeviceAssignment assignment)
		{
			DeviceSetup device = null;
			// Compares the assignment's DeviceID with each setup's ID; if IDs repeat, the first
			// device setup in the list wins.
			if (Devices.Or(s => assignment.DeviceID == s.ID))
			{
				device = Devices.First(s => assignment.DeviceID == s.ID);
			}

			return device;
		}

		/// <summary> Get all equipment attached to a device in the current experimental setup </summary>
		public List<Equipment> GetAttachedEquipment()
		{
			var equipment = new List<Equipment>();
			foreach (var device in Devices)
			{
				// Each device adds its own list; for a LIO setup without a generator this call
				// throws.
				equipment.AddRange(device.GetEquipment());
			}
			return equipment;
		}

		/// <summary> XML array definition of the devices defined for the setup. </summary>
		[XmlArray("devices")]
		[XmlArrayItem("lio", typeof(LIOSetup))]
		[XmlArrayItem("daqmx", typeof(DAQmxSetup))]
		[XmlArrayItem("cpar", typeof(CPARSetup))]
		[XmlArrayItem("display", typeof(DisplaySetup))]
		public List<DeviceSetup> Devices { get; } = new List<DeviceSetup>();

		/// <summary> XML array definition of the device mapping. </summary>
		[XmlArray("device-mapping")]
		[XmlArrayItem("device-assignment")]
		public List<DeviceAssignment> Assignments { get; } = new List<DeviceAssignment>();


		/// <summary>
		/// Loads and applies the stored map before validating, so a missing or incomplete map
		/// throws instead of producing validation messages.
		/// </summary>
		public bool ValidateInstalledSetup(ValidationResultCollection validator, string expID)
		{
			InitializeInstruments(LoadInstrumentMap(expID));

			return Validate(validator);
		}

		public bool ValidateUninstalledSetup(ValidationResultCollection validator, InstrumentMap map)
		{
			InitializeInstruments(map);
			return Validate(validator);
		}

		/// <summary> Validate the ExperimentalSetup against the local instrument
		/// database and a validation handler. </summary>
		public bool Validate(ValidationResultCollection validator)
		{
			// A missing device list is only a warning and counts as valid, while a missing
			// assignment list fails validation.
			bool cont = true;
			validator.Enter("Experimental setup");
			if (Devices == null)
			{
				validator.Warning(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.NoSetups, "The experimental setup does not contain any device setups");
				validator.Leave();
				return true;
			}

			if (Assignments == null)
			{
				validator.Warning(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.NoAssignments, "The experimental setup does not contain any device mappings");
				validator.Leave();
				return false;
			}

			// The result combines each device setup's Validate outcome through And, so a device
			// reporting false makes the whole setup invalid.
			cont &= Devices.And(d => d.Validate(validator));
			validator.Leave();
			return cont;
		}

		/// <summary>
		/// Checks that every assignment names an existing device setup; each dangling assignment
		/// adds its own error, and checking continues past the first.
		/// </summary>
		internal bool ValidateDeviceAssignment(ValidationResultCollection validator)
		{
			bool valid = true;
			if (Assignments != null)
			{
				foreach (DeviceAssignment assignment in Assignments)
				{
					if (!Devices.Any(d => d.ID == assignment.DeviceID))
					{
						validator.Error(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.DeviceNotFound, $"Device {assignment.DeviceID} in device assignment {assignment} was not found");
						valid = false;
					}
				}
			}
			else
			{
				validator.Warning(LabBenchErrorGroups.ExperimentSetupError, ExperimentSetupError.NoDeviceAssignmentsDefined, "No device mapping is defined");
			}
			return valid;
		}

	}
}
