using LabBench.Core;
using LabBench.Core.Setup;
using LabBench.Instruments;
using LabBench.Storage;
using System;
using System.Linq;

namespace LabBench.Configurator.Utility
{
    /// <summary>
    /// Lets the administrator choose on the console the installed instrument each device of an
    /// experiment uses, and stores the choices as the experiment's instrument map.
    /// </summary>
    public class InstrumentEditor
    {
        private readonly Experiment experiment;

        public InstrumentEditor(Experiment experiment)
        {
            this.experiment = experiment ?? throw new ArgumentNullException(nameof(experiment));
        }

        /// <summary>
        /// An empty answer, or the end of redirected input, keeps a device's instrument. Returns 0
        /// once the map is stored.
        /// </summary>
        public int Run()
        {
            var map = InstrumentViewer.GetMap(experiment);

            Console.WriteLine("EDITING THE INSTRUMENT MAP OF EXPERIMENT [ {0} ]", experiment.ID);
            foreach (var device in experiment.Setup.Devices)
            {
                var instruments = InstrumentDB.Instruments.Where(i => i.EquipmentType == device.InstrumentType).ToList();
                var mapping = map.Exists(device.ID) ? map[device.ID] : null;

                Console.WriteLine();
                Console.WriteLine("Device [ {0} ] of type [ {1} ] uses [ {2} ]", device.ID, device.InstrumentType, mapping?.Device ?? "none");
                for (int n = 0; n < instruments.Count; ++n)
                    Console.WriteLine("   {0}: {1} ({2})", n + 1, instruments[n].ID, instruments[n].Connection);

                var choice = Choose(instruments.Count);
                if (choice > 0)
                {
                    if (mapping == null)
                        map.Map.Add(mapping = new InstrumentMap.Mapping { ID = device.ID });

                    mapping.Device = instruments[choice - 1].ID;
                }
            }

            LocalStorage.SetInstrumentMap(experiment.ID, map.ToXml());
            Console.WriteLine();
            InstrumentViewer.Display(experiment);
            return 0;
        }

        /// <summary>
        /// Asks until the answer is empty (0) or one of 1 to count.
        /// </summary>
        private static int Choose(int count)
        {
            if (count == 0)
            {
                Console.WriteLine("   No instrument of this type is installed");
                return 0;
            }

            while (true)
            {
                Console.Write("Instrument (1-{0}, Enter keeps it): ", count);
                var answer = Console.ReadLine();

                if (string.IsNullOrWhiteSpace(answer))
                    return 0;

                if (int.TryParse(answer, out int n) && n >= 1 && n <= count)
                    return n;

                Console.WriteLine("   [ {0} ] is not one of the instruments", answer);
            }
        }
    }
}
