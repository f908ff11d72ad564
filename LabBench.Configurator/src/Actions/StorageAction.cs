/*
 * Shows the storage paths or switches the storage method. StorageAction implements ILabBenchAction
 * directly, so Execute receives no user record. With -d, Execute prints the base path, opening it
 * as well when -p is given, and then prints the storage method. Otherwise it needs both -m and -c
 * before SetupStorageMethod runs. SetupStorageMethod parses the method, sets
 * LocalStorage.StorageMethod, creates the storage and connects StorageDB, and on any exception
 * restores the previous method and returns 1.
 */
using LabBench.Storage;
using LabBench.Storage.FileSystem;
using System;
using System.Diagnostics;

using CommandLine;

namespace LabBench.Configurator.Actions
{
    [Verb("storage", HelpText = "Configure LabBench storage")]
    public class StorageAction : ILabBenchAction
    {
        /// <summary>
        /// -d and -p share the "view" set and -m and -c the "configure" set, so viewing and
        /// configuring cannot be mixed. OpenPath is read only inside DisplayPaths.
        /// </summary>
        [Option('d', "display", SetName = "view", Required = false, Default = false, HelpText = "Display the paths of the system")]
        public bool DisplayPath { get; set; }

        [Option('p', "path", SetName = "view", Required = false, Default = false, HelpText = "Open the paths of the system")]
        public bool OpenPath { get; set; }

        [Option('m', "method", SetName = "configure", Required = false, Default = "", HelpText = "Configure type of LabBench storage method")]
        public string Method { get; set; }

        [Option('c', "connection", SetName = "configure", Required = false, Default = "", HelpText = "The connection string for accessing the storage method")]
        public string Connection { get; set; }

        private void DisplayStorageMethods()
        {
            Console.WriteLine("Please specify a storage method:");
            foreach (var val in Enum.GetValues(typeof(StorageType)))
                Console.WriteLine(string.Format("   {0}", val));
        }

        private int SetupStorageMethod()
        {
            // The method name parses without regard to case, and an unknown name lists the
            // StorageType values and returns 1.
            if (Enum.TryParse(Method, true, out StorageType type))
            {
                // Saved before any change, so the catch block can restore it.
                var oldMethod = LocalStorage.StorageMethod;
                try
                {
                    Console.Write(string.Format("Setting up storage method [ {0} ] at [ {1} ]: ", type, Connection));

                    // Only File builds a new method here; any other parsed type keeps the current
                    // method, and creation goes ahead with it.
                    switch (type)
                    {
                        case StorageType.File:
                            LocalStorage.StorageMethod = new FileStorageMethod(Connection);
                            break;
                        default:
                            break;
                    }

                    Console.WriteLine("completed!");


                    Console.Write(string.Format("Creating storage method [ {0} ] at [ {1} ]: ", type, Connection));

                    // The storage returned by CreateStorage is disposed when the block ends, after
                    // StorageDB.Connect(true) has run inside it.
                    using (var storage = LocalStorage.CreateStorage())
                    {
                        StorageDB.Connect(true);

                        Console.WriteLine("completed!");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed!");
                    Console.WriteLine("  " + ex.Message);
                    // A failure is reported and rolled back, and the exit code shows it.
                    LocalStorage.StorageMethod = oldMethod;
                    return 1;
                }
            }
            else
            {
                DisplayStorageMethods();
                return 1;
            }

            return 0;
        }


        public int DisplayPaths()
        {
            Console.WriteLine("Base path: {0}", LocalStorage.BasePath);
            if (OpenPath)
                Process.Start(LocalStorage.BasePath);

            Console.WriteLine();
            Console.WriteLine(string.Format("Storage Method [ {0}]:", LocalStorage.StorageMethod));
            // A null connection information prints as an empty line.
            Console.WriteLine(LocalStorage.StorageMethod.ConnectionInformation() ?? "");

            return 0;
        }


        public int Execute()
        {
            if (DisplayPath)
            {
                DisplayPaths();
            }
            else
            {
                // Both values are checked before SetupStorageMethod, so the method name is parsed
                // only once a connection string is also present.
                if (string.IsNullOrEmpty(Method))
                {
                    Console.WriteLine("No storage method specified");
                    return 1;
                }

                if (string.IsNullOrEmpty(Connection))
                {
                    Console.WriteLine($"No configuration string specified for storage method [ {Method} ]");
                    return 1;
                }

                return SetupStorageMethod();
            }

            return 0;
        }
    }
}
