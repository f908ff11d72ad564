using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using LabBench.Interface;
using System.Collections;

namespace LabBench.Core
{

	/// <summary>
	/// Measures how long each Run cycle takes, between Tic and Toc, in whole milliseconds.
	/// </summary>
	public class TestTimer
	{
        public IList<double> Times => times.AsReadOnly();

		/// <summary>
		/// Clear the time array
		/// </summary>
		public void Restart()
		{
			times.Clear();
		}
		
		/// <summary>
		/// Starts a tic measurement using the internal stopwatch
		/// </summary>
		public void Tic()
		{
			watch.Restart();
		}

		/// <summary>
		/// Stops the tic measurement and adds the result to the internal time arrary
		/// </summary>
		/// <param name="interval"></param>
		public void Toc(double interval)
		{
			watch.Stop();
		    var runTime = watch.ElapsedMilliseconds;
		    // Warns when a cycle uses more than 90% of its interval. For example, 46 ms against a
		    // 50 ms interval is 92% and is logged.
		    if (runTime > 0.9 * interval)
				Log.Status("Warning: test run time [ {0:0.0}ms ] is {1:0.00}% of the test interval [ {2:0.0}ms ]",
                    runTime,
				           100.0 * runTime / interval, interval); 
            
            times.Add(runTime);
		}

		/// <summary>
		/// Displays statistics using the Log.Debug calls. 
		/// </summary>
		public void DisplayRunStatistics(string name)
		{
		    // With no recorded cycles there are no statistics, and Min and Max would fail on an
		    // empty list.
		    if (times.Count <= 0) return;
		    Log.Debug(
		        "TEST [ {0} ] AVERAGE RUN TIME [ {1:0.0} +- {2:0.0}ms ] SPAN [Min: {3:0.0}ms - Max: {4:0.0}ms ]", 
                name,
                times.Mean(),
                Math.Sqrt(times.Variance()),
                times.Min(),
                times.Max());
		}

	    private List<double> times = new List<double>();
		private readonly Stopwatch watch = new Stopwatch();
	}
}
