// Stand-in for AForge.NET's AForge.Controls, which is not served on NuGet here; written from its
// callers in LabBench.Runner (BarcodeScannerDialog and two control designers). PictureBox is the
// Windows Forms one; VideoSourcePlayer shows the latest frame of its video source.
using System;
using System.Drawing;
using System.Windows.Forms;
using AForge.Video;

namespace AForge.Controls
{
    public class PictureBox : System.Windows.Forms.PictureBox
    {
    }

    /// <summary>
    /// Shows its source's frames, stretched to the control. Each frame is copied and handed to
    /// NewFrame on the capture thread before it is shown.
    /// </summary>
    public class VideoSourcePlayer : Control
    {
        private readonly object sync = new object();
        private IVideoSource videoSource;
        private Bitmap currentFrame;

        public delegate void NewFrameHandler(object sender, ref Bitmap image);

        public event NewFrameHandler NewFrame;

        public VideoSourcePlayer()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public IVideoSource VideoSource
        {
            get => videoSource;
            set
            {
                if (videoSource != null)
                {
                    videoSource.NewFrame -= Source_NewFrame;
                }
                videoSource = value;
                if (videoSource != null)
                {
                    videoSource.NewFrame += Source_NewFrame;
                }
                lock (sync)
                {
                    currentFrame?.Dispose();
                    currentFrame = null;
                }
                Invalidate();
            }
        }

        public void Start() => videoSource?.Start();

        public void SignalToStop() => videoSource?.SignalToStop();

        public void WaitForStop() => videoSource?.WaitForStop();

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (sync)
            {
                if (currentFrame != null)
                {
                    e.Graphics.DrawImage(currentFrame, ClientRectangle);
                }
            }
            base.OnPaint(e);
        }

        private void Source_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            var image = new Bitmap(eventArgs.Frame);
            NewFrame?.Invoke(this, ref image);
            lock (sync)
            {
                currentFrame?.Dispose();
                currentFrame = image;
            }
            try
            {
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(Invalidate));
                }
            }
            catch (InvalidOperationException)
            {
                // The window closed meanwhile; there is nothing left to repaint.
            }
        }
    }
}
