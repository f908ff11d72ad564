/* 
 * LabBench.Configurator
 * 
 * Update device licenses
 * 
 */
using CommandLine;
using LabBench.Configurator.Utility;
using LabBench.Instruments;
using LabBench.Storage;
using LabBench.Storage.Licensing;
using System;

namespace LabBench.Configurator.Actions
{
    /// <summary>
    /// Verb "license". For one device, or for every device, replaces an already installed license
    /// with a newer local or online one.
    /// </summary>
    [Verb("license", HelpText = "Update licenses for device(s)")]
    public class LicenseAction : LabBenchAction
    {
        /// <summary>
        /// Optional. When it is null or empty, DoExecute walks every instrument in InstrumentDB.
        /// </summary>
        [Value(0, HelpText = "The ID of device for which to update the device (if ommited all devices will be updated)", Required = false, Default =null, MetaName = "device-id")]
        public string ID { get; set; }

        /// <summary>
        /// Treats time as a Windows file time (100-nanosecond ticks since 1601 UTC) and formats it
        /// as year-month-day, with month and day zero-padded to two digits. A value of zero or
        /// below is shown as "Infinite".
        /// </summary>
        private string GetDate(long time)
        {
            if (time > 0)
            {
                var expirationDate = DateTime.FromFileTimeUtc(time);
                return string.Format("{0}-{1:D2}-{2:D2}", expirationDate.Year, expirationDate.Month, expirationDate.Day);
            }
            else
            {
                return "Infinite";
            }
        }

        /// <summary>
        /// Only devices that already have an installed license are updated. A local license found
        /// by the static LicenseProvider.TryLoad is preferred; only when none is found is a
        /// download from the provider attempted. Whichever is found first is installed.
        /// </summary>
        private void UpdateLicense(InstrumentRecord record)
        {
            LicenseProvider provider = LocalStorage.LicenseProvider;

            Console.WriteLine("UPDATING LICENSE FOR [ " + record.ID + " ] DEVICE:");
            if (provider.TryRetrieve(record.Identity, out License previousLicense))
            {
                Console.Write("   Retrieving an updated license ... ");
                if (LicenseProvider.TryLoad(record.Identity, out License updatedLicense))
                {
                    Console.WriteLine("completed!");
                    Console.Write("   Loaded local license ... ");
                    provider.Install(updatedLicense);

                    // The old-to-new expiration is shown only when the new license expires. A
                    // previous license with no expiration prints as "Infinite" through GetDate.
                    if (updatedLicense.ExpirationTime > 0)
                        Console.WriteLine("completed (expiration: " + GetDate(previousLicense.ExpirationTime) + " => " + GetDate(updatedLicense.ExpirationTime) + ")");
                    else
                        Console.WriteLine("completed");
                }
                else
                {
                    // Try to download a license from the device provider
                    if (provider.TryDownload(record.Identity, out License license))
                    {
                        Console.WriteLine("completed!");
                        Console.Write("   Installing online license ... ");
                        provider.Install(license);

                        if (license.ExpirationTime > 0)
                            Console.WriteLine("completed (expiration: " + GetDate(previousLicense.ExpirationTime) + " => " + GetDate(license.ExpirationTime) + ")");
                        else
                            Console.WriteLine("completed");
                    }
                    else
                    {
                        Console.WriteLine("no license found!");
                    }
                }
            }
            else
            {
                Console.WriteLine("   No license found");
            }
        }

        public override ConfigOperation Operation => ConfigOperation.UpdateLicenses;

        /// <summary>
        /// Returns 0 whenever it returns. An unknown device ID throws ArgumentException instead of
        /// returning a code.
        /// </summary>
        public override int DoExecute(IUserRecord user)
        {
            if (string.IsNullOrEmpty(ID))
            {
                // Each device gets its own block of output, separated by an empty line.
                foreach (var device in InstrumentDB.Instruments)
                {
                    UpdateLicense(device);
                    Console.WriteLine();
                }
            }
            else
            {
                if (!InstrumentDB.Exists(ID))
                    throw new ArgumentException("No device [ " + ID + " ] exists in the system");

                UpdateLicense(InstrumentDB.Get(ID));
            }

            return 0;
        }
    }
}
