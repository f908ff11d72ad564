using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using LabBench.Core;
using LabBench.Core.Setup;
using LabBench.Devices;
using LabBench.Export;
using LabBench.Instruments;
using LabBench.Interface;
using LabBench.Interface.Algometry;
using LabBench.Storage;
using LabBench.Tests.Instruments;
using NationalInstruments.DAQmx;
using Xunit;

namespace LabBench.Tests.Core
{
    /// <summary>
    /// Installs an experiment of a protocol and opens a session of it as the Configurator and the
    /// Runner do, with one instrument per device made by its registered factory on the first
    /// simulated device, and started here, behind the licence gate that refuses every device.
    /// </summary>
    internal static class CoreFixture
    {
        /// <summary>
        /// Stores an experiment of the protocol as `labexp add -e` does.
        /// </summary>
        public static Experiment Install(string protocol, string devices = "", string assignments = "")
        {
            TestInstruments.Use();
            TestStorage.Use();
            var id = "e" + Guid.NewGuid().ToString("N");
            var xml = $"<experiment id='{id}' name='{id}' protocol='{id}@labbench.io'><experimental-setup><devices>{devices}</devices>" +
                $"<device-mapping>{assignments}</device-mapping></experimental-setup></experiment>";
            return Experiment.Load(StorageDB.Experiments.Add(id, id, xml, protocol, new Dictionary<string, string>()));
        }

        public static Session Open(string protocol, out Experiment experiment, string devices = "", string assignments = "")
        {
            experiment = Install(protocol, devices, assignments);

            var map = new InstrumentMap();
            foreach (var device in experiment.Setup.Devices)
            {
                var connection = ConnectionManager.GetFactory(device.InstrumentType).GetPossibleConnections()[0];
                connection.Verify(out _, out string identity);
                var record = new InstrumentRecord(device.InstrumentType, connection.Value, identity);
                InstrumentDB.Add(record);
                map.Map.Add(new InstrumentMap.Mapping { ID = device.ID, Device = record.ID });
            }

            var session = Session.Create("S001", experiment.Protocol);
            session.SessionRecord = StorageDB.GetSessionStorage(experiment.ExperimentalRecord).Add(session.Name, session.ToXml());
            // Experiment.Initialize(Session) but for Setup.Initialize(ID), the licence gate.
            experiment.Initialize(map);
            started.ForEach(i => i.StopInstrument());
            started.Clear();
            foreach (var device in experiment.Setup.Devices)
            {
                var instrument = InstrumentDB.Get(device.Device).Instrument;
                device.Initialize(instrument);
                instrument.StartInstrument();
                started.Add(instrument);
            }
            experiment.Protocol.Initialize(experiment, session);
            TestContext.Initialize(session.Name, experiment.Protocol.SelectedLanguage);
            return session;
        }

        /// <summary>
        /// Opens a session of a protocol of one test, given its instruments as "name=device-id".
        /// </summary>
        public static T OpenTest<T>(string test, string devices, params string[] instruments) where T : Test, new()
        {
            var type = typeof(TestType).GetField(new T().TestType.ToString()).GetCustomAttribute<XmlEnumAttribute>().Name;
            Open($"<protocol id='p' name='P'><tests>{test}</tests></protocol>", out var experiment, devices, Assign(type, instruments));
            return (T)experiment.Protocol.Tests[0];
        }

        /// <summary>
        /// The device assignments of a test type's instruments, given as "name=device-id".
        /// </summary>
        public static string Assign(string type, params string[] instruments) => string.Concat(instruments.Select(i => i.Split('=')).Select(i =>
            $"<device-assignment device-id='{i[1]}' test-type='{type}' instrument-name='{i[0]}'/>"));

        /// <summary>
        /// The first started instrument of a kind.
        /// </summary>
        public static T Instrument<T>() => started.OfType<T>().First();

        /// <summary>
        /// Presses the response button on the DAQmx board until the button has latched it, and
        /// releases it.
        /// </summary>
        public static void Press()
        {
            Device.SetLine(ButtonLine, false);
            Assert.True(SpinWait.SpinUntil(() => Instrument<IButton>().LatchedActive != ButtonID.BUTTON_NONE, 2000));
            Device.SetLine(ButtonLine, true);
        }

        public const string ButtonLine = "Dev1/port0/line0";

        /// <summary>
        /// Starts the test and runs it as the Runner's timer does, calling step before each Run,
        /// until it leaves RUNNING.
        /// </summary>
        public static void Run(Test test, Action step = null)
        {
            test.Start();
            for (var clock = Stopwatch.StartNew(); test.State == TestState.RUNNING; test.Run(10))
            {
                Assert.True(clock.Elapsed.TotalSeconds < 20, "The test did not finish");
                step?.Invoke();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs an algometry test with the subject at the simulated cuff: after each status the VAS
        /// is set to vas(status), and the stop button is pressed after the statuses numbered.
        /// </summary>
        public static R RunCuff<R>(Test test, Func<IAlgometerStatus, double> vas, params int[] presses) where R : Result
        {
            var cuff = SimulatedCuffAlgometer.Devices[0];
            Action<CuffStatus> subject = s =>
            {
                cuff.SetVas(vas(s));
                if (presses.Contains(s.UpdateCounter))
                    cuff.PressButton();
            };
            cuff.SetVas(0);
            cuff.StatusReceived += subject;
            try { Run(test); }
            finally { cuff.StatusReceived -= subject; }
            Assert.Equal(TestState.PENDING, test.State);
            test.Accept();
            return (R)test.Session[test.ID];
        }

        private static readonly List<IInstrument> started = new List<IInstrument>();

        public static T Field<T>(this DataObject data, string name) where T : DataObject =>
            (T)((DataStruct)data).Fields.First(f => f.Name == name);
    }
}
