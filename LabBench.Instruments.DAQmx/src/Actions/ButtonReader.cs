/*
 * Reads a push button's state from a DAQmx digital input line. Set Port before Start, which
 * creates a task with one channel over all of Port's lines and a reader on its stream. Read
 * samples that reader under a lock object supplied by the caller, so reads are serialized with
 * other code holding the same lock. A failed read calls Stop, after which Read returns false until
 * Start succeeds again.
 */
using System;
using static LabBench.Interface.Log;

using NationalInstruments.DAQmx;

namespace LabBench.Instruments.DAQmx.Actions
{
	public class ButtonReader : IDisposable
	{
		public string Port { get; set; }
		private Task? task;
		private DigitalSingleChannelReader? reader;
		private readonly object lockObject;

		public bool Started { get; private set; } = false;

		public ButtonReader(object lockObject)
		{
			Port = "";
			this.lockObject = lockObject;
		}

		public void Start()
		{
			if (!Started)
			{
				try
				{
					task = new Task();
					// All lines of Port form one channel, so each sample holds one bool per line
					// and Sample uses only the first.
					task.DIChannels.CreateChannel(Port, "ButtonChannel", ChannelLineGrouping.OneChannelForAllLines);
					reader = new DigitalSingleChannelReader(task.Stream);
					Started = true;
				}
				catch (DaqException)
				{
					// Started stays false, so a later Start call retries with a new task.
					task?.Dispose();
					Started = false;
				}
			}
		}

		public void Stop(string location)
		{
			if (Started)
			{
				try
				{
					task?.Dispose();
					task = null;
				}
				catch
				{
				}
				finally
				{
					// Runs in finally, so the reader counts as stopped even if disposing the task
					// throws.
					Started = false;
					Debug("BTN Stop: " + location);
				}
			}
		}

		/// <summary>
		/// Lock and read sample
		/// </summary>
		/// <returns>Inverted signal, because signal is active low.</returns>
		/// <remarks>Modifies reader from the task, so lock it.</remarks>
		/// <exception cref="DaqException"></exception>
		/// <exception cref="IndexOutOfRangeException"></exception>
		private bool Sample()
		{
			bool sample = false;
			lock (lockObject)
			{
				bool[] data = reader.ReadSingleSampleMultiLine();
				// An empty sample leaves the result false instead of indexing into it.
				if (data.Length > 0)
				{
					sample = (!data[0]);
				}
			}
			return sample;
		}

		/// <summary>
		/// No logging, returns false if not started
		/// </summary>
		/// <returns>recent reading</returns>
		public bool Read()
		{
			bool read = false;
			if (Started)
			{
				if (task is not null && reader is not null)
				{
					try
					{
						read = Sample();
					}

					// Stop task if there is a problem.
					catch (DaqException e)
					{
						Stop("ButtonReader:Read => DaqException " + e.Message);
					}
					catch (IndexOutOfRangeException e)
					{
						Stop("ButtonReader:Read => IndexOutOfRangeException " + e.Message);
					}
				}
				else
				{
					Error("Task or Reader is null, should be impossible when started");
					throw new InvalidOperationException("Task or Reader is null, should be impossible when started");
				}
			}
			return read;
		}


		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			// A second call does nothing, so the task is disposed at most once.
			if (!disposedValue)
			{
				if (disposing)
				{
					task?.Dispose();
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
