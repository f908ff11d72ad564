using System;
using System.Threading;
using System.Windows.Forms;
using LabBench.Core;
using LabBench.Instruments;
using LabBench.Runner.Startup;
using LabBench.Storage;

namespace LabBench.Runner
{
    public static class Program
    {
        /// <summary>
        /// One Runner at a time: the storage is connected and the instrument database created, the
        /// wizard names the operator, experiment and subject, and the subject's session runs in the
        /// main window until it is closed.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            using (var mutex = new Mutex(false, LocalStorage.AppMutex))
            {
                if (!mutex.WaitOne(0))
                    return;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    using (LocalStorage.CreateStorage())
                    {
                        StorageDB.Connect(false);

                        using (InstrumentDB.Create())
                        using (var wizard = new StartupWizard())
                        {
                            if (wizard.ShowDialog() != DialogResult.OK)
                                return;

                            var session = OpenSession(wizard.Experiment, wizard.Subject);
                            session.Operator = wizard.User;
                            LocalStorage.InitializeLog(session.SessionRecord);
                            Application.Run(new MainWindow(wizard.Experiment, session));
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.GetBaseException().Message, "LabBench Runner", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Loads the subject's session of the experiment, stored first as a new session when the
        /// subject has none. The session has its record, so Save persists it.
        /// </summary>
        public static Session OpenSession(Experiment experiment, string subject)
        {
            var sessions = StorageDB.GetSessionStorage(experiment.ExperimentalRecord);
            if (!sessions.Exists(subject))
                sessions.Add(subject, Session.Create(subject, experiment.Protocol).ToXml());

            return Session.Load(sessions.GetRecord(subject), experiment.Protocol);
        }
    }
}
