/*
 * Times a device action from its construction to its run. The constructor restarts a stopwatch,
 * and Run stores the elapsed milliseconds as ExecutionDelay before it calls the subclass's
 * Execute. Any exception thrown during Run becomes a Failed event carrying the exception message.
 * Subclasses set ExecutionTime and TransmissionTime, and TotalTime adds all three.
 */
using NationalInstruments.DAQmx;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace LabBench.Instruments.DAQmx
{
    public abstract class DaqAction
    {
        readonly Stopwatch watch = new Stopwatch();
        public DaqAction()
        {
            Tic();
        }
        protected abstract void Execute(string device);
        protected void NotifyFailed(string msg)
        {
            Failed?.Invoke(this, msg);
        }
        public event EventHandler<string> Failed;

        public long ExecutionDelay { get; internal set; }
        public long ExecutionTime { get; protected set; }
        public long TransmissionTime { get; protected set; }
        public long TotalTime
        {
            get
            {
                return ExecutionDelay + ExecutionTime + TransmissionTime;
            }
        }

        public void Run(string device)
        {
            try
            {
                // This is read before Execute, so the delay covers only the wait between creating
                // the action and running it.
                ExecutionDelay = Toc();
                Execute(device);
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so callers learn of the failure only through
                // Failed.
                NotifyFailed(e.Message);

            }
        }

        void Tic()
        {
            watch.Restart();
        }
        public long Toc()
        {
            return watch.ElapsedMilliseconds;
        }
    }
}
