/* 
 * LabBench.Configurator
 * 
 * Scan an experiment for instruments
 * 
 */
using CommandLine;
using LabBench.Interface;
using LabBench.Instruments;
using LabBench.Storage;
using LabBench.Storage.Licensing;
using System;
using System.Net;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Verb "scan". Probes every possible connection for one instrument type and prints whether a
    /// device answers, whether it is already installed, and its license state. It can also write
    /// device template files.
    /// </summary>
    [Verb("scan", HelpText = "Scan for devices currently attached to the computer")]
    public class ScanAction : LabBenchAction
    {
        /// <summary>
        /// Parsed case-insensitively as an InstrumentType. A null or unknown name, or a type with
        /// no factory, prints the list of known types instead.
        /// </summary>
        [Value(0, HelpText = "The type of device to scan for", MetaName = "device-type")]
        public string ID { get; set; }

        /// <summary>
        /// When set, every connection that verifies gets a "&lt;hardwareID&gt;.devx" file written
        /// to the current directory.
        /// </summary>
        [Option('c', "create", Required = false, Default = false, HelpText = "Create device files (*.devx)")]
        public bool CreateDeviceFiles { get; set; }

        private void DisplayDeviceTypes()
        {
            Console.WriteLine("Please specify a device type:");
            foreach (var item in ConnectionManager.GetInstruments())
            {
                Console.WriteLine(string.Format("   {0}", item));
            }
        }

        /// <summary>
        /// Downloads the license online for each device rather than reading the local store. The
        /// signature is checked before expiry. A WebException is reported as "Unlicensed" with the
        /// identity, and any other exception is shown as its type and message, so one failure does
        /// not stop the scan.
        /// </summary>
        private string LicenseStatus(string identity)
        {
            try
            {
               var license = LocalStorage.LicenseProvider.Download(identity);

                if (license.Verify(KeyStore.PublicKey))
                {
                    if (license.IsExpired(DateTime.Now))
                    {
                        return "Expired";
                    }
                    else
                    {
                        return "Valid";
                    }
                }
                else
                {
                    return "Invalid";
                }
            }
            catch(WebException)
            {
                return "Unlicensed (" + identity + ")";
            }
            catch(Exception ex)
            {
                return string.Format("{0}: {1}", ex.GetType(), ex.Message);
            }
        }

        public override ConfigOperation Operation => ConfigOperation.ScanDevices;


        public override int DoExecute(IUserRecord user)
        {
            var format = "{0, -15} {1,-15} {2, -15} {3, -30} {4}";
            if (Enum.TryParse<InstrumentType>(ID, true, out InstrumentType type))
            {
                Console.WriteLine("Scanning ports to find devices of type [ {0} ]", ID);
                Console.WriteLine();
                Console.WriteLine(format, "CONNECTION", "STATE", "DEVICE ID", "INFORMATION", "LICENSE");

                IConnectionFactory factory = ConnectionManager.GetFactory(type);
                if (factory != null)
                {
                    var connections = factory.GetPossibleConnections();
                    foreach (var c in connections)
                    {
                        // As in the device listing, a "Testing" placeholder row is written first
                        // and later overwritten by returning the cursor to column 0.
                        Console.Write(format, c.Value, "Testing", "", "", "");
                        if (c.Verify(out string information, out string hardwareID))
                        {
                            // The state is "Installed" when InstrumentDB already uses this type
                            // and connection value, otherwise "Available". The hardware ID
                            // returned by Verify is used as the license identity.
                            string instrumentIdentifier = InstrumentDB.GetInstrumentIdentifier(type, c.Value);

                            Console.SetCursorPosition(0, Console.CursorTop);
                            Console.WriteLine(format, c.Value, InstrumentDB.IsUsed(type, c.Value) ? "Installed" : "Available", instrumentIdentifier, information, LicenseStatus(hardwareID));

                            if (CreateDeviceFiles)
                            {
                                // The template is a new License built from the hardware ID alone
                                // and saved under a file name made from that ID.
                                var template = new License(hardwareID);
                                template.Save(hardwareID + ".devx");
                            }
                        }
                        else
                        {
                            Console.SetCursorPosition(0, Console.CursorTop);
                            Console.WriteLine(format, c.Value, "None", "N/A", "N/A", "N/A");
                        }
                    }
                }
                else
                {
                    DisplayDeviceTypes();
                }
            }
            else
            {
                DisplayDeviceTypes();
            }

            // Returns 0 whenever it returns, including when only the list of device types was
            // shown.
            return 0;
        }
    }
}
