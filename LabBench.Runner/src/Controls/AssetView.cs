using System.Windows.Forms;
using LabBench.Core;

namespace LabBench.Runner.Controls
{
    /// <summary>
    /// Shows a protocol asset: a picture for PNG, otherwise its text (RTF formatted).
    /// </summary>
    public static class AssetView
    {
        public static Control Create(Asset asset)
        {
            if (asset?.Format == AssetFormat.PNG)
                return new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Image = asset.GetImage() };

            var text = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None };
            if (asset?.Format == AssetFormat.RTF)
                text.Rtf = asset.GetStringContent();
            else
                text.Text = asset?.GetStringContent() ?? "";
            return text;
        }
    }
}
