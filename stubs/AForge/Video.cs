// Stand-in for AForge.NET's AForge.Video and AForge.Video.DirectShow, which are not served on NuGet
// here; written from its caller, LabBench.Runner's BarcodeScannerDialog. There is no DirectShow:
// when the environment variable LABBENCH_CAMERA_IMAGE names a picture file, the device list holds
// one simulated camera, whose video is that picture, sent as a new frame every 100 ms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Threading;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        /// <summary>Disposed by the source once the handlers return; handlers that keep it must copy it.</summary>
        public Bitmap Frame { get; }
    }

    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;

        void Start();

        void SignalToStop();

        void WaitForStop();
    }
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        internal FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }

        /// <summary>For the simulated camera, the path of its picture.</summary>
        public string MonikerString { get; }
    }

    /// <summary>
    /// The devices of a category: for video input, the simulated camera when
    /// LABBENCH_CAMERA_IMAGE is set, else none.
    /// </summary>
    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public const string CameraImageVariable = "LABBENCH_CAMERA_IMAGE";

        public FilterInfoCollection(Guid category) : base(Find(category))
        {
        }

        private static IList<FilterInfo> Find(Guid category)
        {
            var path = Environment.GetEnvironmentVariable(CameraImageVariable);
            return category == FilterCategory.VideoInputDevice && !string.IsNullOrEmpty(path)
                ? new[] { new FilterInfo($"Simulated camera ({Path.GetFileName(path)})", path) }
                : new FilterInfo[0];
        }
    }

    /// <summary>
    /// Streams the picture file named by the moniker: from Start until SignalToStop, a copy of it
    /// is raised as NewFrame on a background thread every 100 ms.
    /// </summary>
    public class VideoCaptureDevice : IVideoSource
    {
        private const int FrameInterval = 100;
        private readonly string moniker;
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private Thread thread;

        public VideoCaptureDevice(string deviceMoniker)
        {
            moniker = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;

        /// <summary>Reads the picture here, so a missing or unreadable file throws to the caller.</summary>
        public void Start()
        {
            if (thread != null)
            {
                return;
            }
            Bitmap picture;
            using (var file = new Bitmap(moniker))
            {
                picture = new Bitmap(file);
            }
            stop.Reset();
            thread = new Thread(() => Run(picture)) { IsBackground = true, Name = "Simulated camera" };
            thread.Start();
        }

        public void SignalToStop() => stop.Set();

        /// <summary>Returns at once when called from a NewFrame handler, which runs on the capture thread.</summary>
        public void WaitForStop()
        {
            var running = thread;
            if (running != null && running != Thread.CurrentThread)
            {
                running.Join();
            }
            thread = null;
        }

        private void Run(Bitmap picture)
        {
            using (picture)
            {
                do
                {
                    using (var frame = new Bitmap(picture))
                    {
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    }
                }
                while (!stop.WaitOne(FrameInterval));
            }
        }
    }
}
