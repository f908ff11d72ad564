/*
 * Error codes for experiment setup, numbered upward from 1 in declaration order.
 */
namespace LabBench.Core
{
	/// <summary>
	/// Execution errors
	/// </summary>
	public enum ExperimentSetupError
	{
		IncorrectType = 1,
		InstrumentNotFound,
		NotInitialized,
		NoSetups, 
		NoAssignments,
		DeviceNotFound,
		NoDeviceAssignmentsDefined
	}
}
