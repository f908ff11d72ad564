namespace LabBench.Configurator
{
    /// <summary>
    /// Enumeration of the possible actions that the LabBench.Configurator utility can perform
    /// </summary>
    public enum ConfigOperation
    {
        /// <summary>
        /// Zero value, so an unset ConfigOperation field reads as Invalid rather than as a real
        /// operation.
        /// </summary>
        Invalid = 0x00,
        /// <summary>
        /// Display a list of the instruments connected to the system.
        /// </summary>
        ListDevices = 0x01,
        /// <summary>
        /// Display a list of the LabBench experiments installed on the system.
        /// </summary>
        ListExperiment = 0x02,
        /// <summary>
        /// Display a list of users that are registered in the LabBench storage database for this system.
        /// </summary>
        ListUser = 0x03,
        /// <summary>
        /// Display a list of repositories that are registered in the LabBench storage database for this system.
        /// </summary>
        ListRepository = 0x04,
        /// <summary>
        /// Add one or more instruments to the LabBench system.  If the configuration file specifies that the
        /// instrmeent should be marked available for use then it will also be marked as available.
        /// </summary>
        AddDevices = 0x05,
        /// <summary>
        /// Add a LabBench experiment to the LabBench system.
        /// </summary>
        AddExperiment = 0x06,
        /// <summary>
        /// Add a user to the LabBench storage database.
        /// </summary>
        AddUser = 0x07,
        /// <summary>
        /// Add a repository to the LabBench storage database.
        /// </summary>
        AddRepository = 0x08,
        /// <summary>
        /// Remove one or more instruments from the LabBench system.
        /// </summary>
        RemoveDevices = 0x09,
        /// <summary>
        /// Remove a LabBench experiment from the LabBench system.
        /// </summary>
        RemoveExperiment = 0x0A,
        /// <summary>
        /// Remove a user from the LabBench storage database.
        /// </summary>
        RemoveUser = 0x0B,
        /// <summary>
        /// Remove a repository fromn the LabBench storage database.
        /// </summary>
        RemoveRepository = 0x0C,
        /// <summary>
        /// Associate a user with a repository with a specific access level in the LabBench storage database
        /// </summary>
        AddAccess = 0x0D,
        /// <summary>
        /// Remove a user from being associated with a repository
        /// </summary>
        RemoveAccess = 0x0E,
        /// <summary>
        /// Confirm that a sufficient set of instruments are present to construct the instrument map
        /// defined in the experiment protocol file.
        /// </summary>
        CheckDevices = 0x0F,
        /// <summary>
        /// Confirm that one ore more LabBench experiment stored in the local database are properly installed.
        /// </summary>
        CheckExperiment = 0x10,
        /// <summary>
        /// Confirm that the experiment protocol file is valid.
        /// </summary>
        CheckProtocol = 0x11,
        /// <summary>
        /// Change a user's authentication level (User or System Adminstrator)
        /// </summary>
        ChangeUserType = 0x12,
        /// <summary>
        /// Change the password of a specific user
        /// </summary>
        ChangeUserPassword = 0x13,
        /// <summary>
        /// Verify the experimental setup and protocol of an installed experiment.
        /// </summary>
        VerifyExperiment = 0x14,
        /// <summary>
        /// Connect to all instruments and scan their capabilities.  If a known instrument is present
        /// mark it as installed and update the database with the instrument's ID and capabilities.
        /// </summary>
        ScanDevices = 0x15,
        /// <summary>
        /// Update experiment licenses.
        /// </summary>
        UpdateLicenses = 0x16,
        /// <summary>
        /// Exports all data in the storage database to a `.ZIP file using one of the available converters.
        /// </summary>
        Export = 0x17,
        /// <summary>
        /// Prints a short listing of the instruments used in the experimental setups
        /// </summary>
        ViewInstrumentMap = 0x18,
        /// <summary>
        /// Opens the Instrument Map Editor utility
        /// </summary>
        EditInstrumentMap = 0x19,
        /// <summary>
        /// Invokes a series of consistency checks on a session to see if it can be deleted
        /// </summary>
        DeleteSession = 0x1A
    }
}
