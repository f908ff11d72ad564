/*
 * Shows a live camera feed and decodes each frame for a barcode, returning the first decoded text
 * through Barcode with DialogResult OK. The constructor lists the video input devices in the combo
 * box, and each selection change closes the running capture and opens the chosen device through
 * OpenCamera and OpenVideoSource. Frames reach VideoPlayer_NewFrame on the capture thread, which
 * passes the result back to the UI thread with BeginInvoke. Setting DialogResult ends a modal
 * dialog, and FormClosing then stops the capture.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace LabBench.Runner.Startup
{
  public class BarcodeScannerDialog : Form
  {
    private readonly ZXing.IBarcodeReader reader = new ZXing.BarcodeReader();
    private readonly AForge.Video.DirectShow.FilterInfoCollection devices;
    private AForge.Video.DirectShow.VideoCaptureDevice videoDevice;
    private ComboBox cameraList;
    private AForge.Controls.VideoSourcePlayer videoSourcePlayer;
    private IContainer components = null;

    public string Barcode { get; private set; }

    public BarcodeScannerDialog()
    {
      InitializeComponent();
      videoSourcePlayer.NewFrame += new AForge.Controls.VideoSourcePlayer.NewFrameHandler(this.VideoPlayer_NewFrame);

      devices = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);
      // Cancel is the default, so closing the window without a scan reports Cancel to the caller.
      DialogResult = DialogResult.Cancel;
      cameraList.Enabled = false;
      if (devices != null)
      {
        if (devices.Count > 0)
        {
          foreach (AForge.Video.DirectShow.FilterInfo d in devices)
          {
            cameraList.Items.Add(d.Name);
          }
          // Setting SelectedIndex fires CameraList_SelectedIndexChanged, which opens the first
          // camera; with no cameras nothing is opened.
          cameraList.SelectedIndex = 0;
          cameraList.Enabled = true;
        }
      }
    }

    /// <summary>
    /// Runs on the capture thread. Only the first barcode counts; the dialog is closed on its own
    /// thread, so frames that come before its window exists are skipped.
    /// </summary>
    private void VideoPlayer_NewFrame(object sender, ref Bitmap image)
    {
      // Once Barcode is set, frames still queued before the window closes are ignored, so the
      // result and the beep happen once.
      if (Barcode != null || !IsHandleCreated)
        return;

      var result = reader.Decode(image);
      if (result != null)
      {
        Barcode = result.Text;
        SystemSounds.Beep.Play();
        // DialogResult is a form property and is set on the UI thread; BeginInvoke queues it
        // without blocking the capture thread.
        BeginInvoke(new Action(() => DialogResult = DialogResult.OK));
      }
    }

    private void OpenCamera()
    {
      try
      {
        if (cameraList.SelectedIndex >= 0)
        {
          // Combo box items were added in the same order as devices, so the selected index
          // addresses the matching device.
          videoDevice = new AForge.Video.DirectShow.VideoCaptureDevice(devices[cameraList.SelectedIndex].MonikerString);
          OpenVideoSource(videoDevice);
        }
      }
      catch (Exception ex)
      {
        // Errors opening a device are shown to the user instead of escaping the selection event
        // handler.
        MessageBox.Show(ex.Message);
      }
    }

    private void CloseCamera()
    {
      try
      {
        if (videoDevice != null)
        {
          CloseCurrentVideoSource();
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    public void OpenVideoSource(AForge.Video.IVideoSource source)
    {
      // set busy cursor
      Cursor = Cursors.WaitCursor;

      // stop current video source
      CloseCurrentVideoSource();

      // start new video source
      videoSourcePlayer.VideoSource = source;
      videoSourcePlayer.Start();

      Cursor = Cursors.Default;
    }

    public void CloseCurrentVideoSource()
    {
      if (videoSourcePlayer.VideoSource != null)
      {
        // SignalToStop followed by WaitForStop blocks until capture has ended before the source is
        // detached.
        videoSourcePlayer.SignalToStop();
        videoSourcePlayer.WaitForStop();
        videoSourcePlayer.VideoSource = null;
      }
    }

    private void BarcodeScannerDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
      // This runs after a successful scan too, so the device is released on every close path.
      CloseCamera();
    }

    private void CameraList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Closing first keeps at most one device streaming into the player.
      CloseCamera();
      OpenCamera();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.cameraList = new ComboBox();
      this.videoSourcePlayer = new AForge.Controls.VideoSourcePlayer();
      this.SuspendLayout();
      //
      // cameraList
      //
      this.cameraList.Dock = DockStyle.Top;
      this.cameraList.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cameraList.FormattingEnabled = true;
      this.cameraList.Location = new Point(0, 0);
      this.cameraList.Name = "cameraList";
      this.cameraList.Size = new Size(434, 24);
      this.cameraList.TabIndex = 0;
      this.cameraList.SelectedIndexChanged += new EventHandler(this.CameraList_SelectedIndexChanged);
      //
      // videoSourcePlayer
      //
      this.videoSourcePlayer.Dock = DockStyle.Fill;
      this.videoSourcePlayer.Location = new Point(0, 24);
      this.videoSourcePlayer.Name = "videoSourcePlayer";
      this.videoSourcePlayer.Size = new Size(434, 376);
      this.videoSourcePlayer.TabIndex = 1;
      this.videoSourcePlayer.Text = "videoSourcePlayer1";
      this.videoSourcePlayer.VideoSource = null;
      //
      // BarcodeScannerDialog
      //
      this.AutoScaleDimensions = new SizeF(8F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(434, 400);
      this.Controls.Add(this.videoSourcePlayer);
      this.Controls.Add(this.cameraList);
      this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
      this.Name = "BarcodeScannerDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "BarcodeScannerDialog";
      this.FormClosing += new FormClosingEventHandler(this.BarcodeScannerDialog_FormClosing);
      this.ResumeLayout(false);
    }
  }
}
