/*
 * The driver for a touch display: StartInstrument finds the display at the connection's port and
 * subscribes OnClicked to its touches, and StopInstrument unsubscribes and drops it. Each reported
 * touch is added to a list that IsClicked, GetClickedPositions and ResetClick read or clear under
 * the same lock. Display needs a successful start first, because it uploads through the found
 * device.
 */
using System.Collections.Generic;
using System.Linq;
using LabBench.Devices;
using LabBench.Instruments.DISPLAY.Functions;
using LabBench.Interface;

namespace LabBench.Instruments.DISPLAY
{
    /// <summary>
    /// The touch display: shows uploaded images and collects the touches the display reports while
    /// it is started.
    /// </summary>
    public class DisplayDevice : IDisplay
    {
        /// <summary>
        /// Every access locks this list, so touches added by OnClicked don't interleave with
        /// callers reading or clearing it.
        /// </summary>
        private readonly List<DisplayClick> clicks = new List<DisplayClick>();
        private SimulatedDisplay device;
        private string failure;

        public IConnection Connection { get; set; }

        public string Identity => Connection.Verify(out string information, out string identity) ? identity : null;

        public bool Ready => device != null;

        public bool Error => failure != null;

        public string Advice => failure ?? "";

        public void StartInstrument()
        {
            device = SimulatedDisplay.Find(Connection.Value);
            // A successful start clears the error left by an earlier start that found no display.
            failure = device == null ? $"No display found on [ {Connection.Value} ]" : null;
            if (device != null)
                device.Clicked += OnClicked;
        }

        public void StopInstrument()
        {
            // Unsubscribing before the device is dropped means no touch is added after the stop;
            // touches already kept stay until ResetClick.
            if (device != null)
                device.Clicked -= OnClicked;
            device = null;
        }

        /// <summary>
        /// A display has no stimulators or amplifiers.
        /// </summary>
        public void Initialize(IAnalogGeneratorSetup setup)
        {
        }

        public void Initialize(ISweepSamplerSetup setup)
        {
        }

        /// <summary>
        /// Uploads the image, which replaces the whole screen (DisplayAction.TOTAL).
        /// </summary>
        public void Display(byte[] png, DisplayAction action, int argument) =>
            device.Execute(new UploadImage(new ImageRecord(png)));

        private void OnClicked(object sender, (double X, double Y) position)
        {
            lock (clicks)
                clicks.Add(new DisplayClick(position.X, position.Y));
        }

        public void ResetClick()
        {
            lock (clicks)
                clicks.Clear();
        }

        public bool IsClicked
        {
            get
            {
                lock (clicks)
                    return clicks.Count > 0;
            }
        }

        public IList<DisplayClick> GetClickedPositions()
        {
            // A copy taken under the lock, so callers can enumerate it while new touches arrive.
            lock (clicks)
                return clicks.ToList();
        }
    }
}
