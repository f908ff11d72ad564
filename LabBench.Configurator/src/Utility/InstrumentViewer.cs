using LabBench.Core;
using LabBench.Core.Setup;
using LabBench.Storage;
using System;

namespace LabBench.Configurator.Utility
{
    /// <summary>
    /// Prints the instrument map of an experiment: the installed instrument each device of its
    /// setup is mapped to.
    /// </summary>
    public static class InstrumentViewer
    {
        private static readonly string format = " {0,-20} {1,-15} {2}";

        /// <summary>
        /// An experiment with no stored map shows every device as not mapped.
        /// </summary>
        public static InstrumentMap GetMap(Experiment experiment) =>
            LocalStorage.InstrumentMapExists(experiment.ID) ?
                LocalStorage.GetInstrumentMap(experiment.ID).ToObject<InstrumentMap>() : new InstrumentMap();

        public static void Display(Experiment experiment)
        {
            var map = GetMap(experiment);

            Console.WriteLine(format, "DEVICE", "TYPE", "INSTRUMENT");
            foreach (var device in experiment.Setup.Devices)
            {
                Console.WriteLine(format, device.ID, device.InstrumentType, map.Exists(device.ID) ? map.GetDevice(device.ID) : "Not mapped");
            }

            if (experiment.Setup.Devices.Count == 0)
                Console.WriteLine(" No devices are used by this experiment.");
        }
    }
}
