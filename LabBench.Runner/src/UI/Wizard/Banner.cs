using System.Drawing;
using System.Windows.Forms;

namespace LabBench.UI.Wizard
{
    /// <summary>
    /// The strip at the top of a wizard page: the page's title in bold and a subtitle below it.
    /// </summary>
    public class Banner : UserControl
    {
        private string title = "";
        private string subtitle = "";

        public Banner()
        {
            BackColor = Color.White;
            Dock = DockStyle.Top;
            Height = 64;
            ResizeRedraw = true;
        }

        public string Title
        {
            get => title;
            set { title = value; Invalidate(); }
        }

        public string Subtitle
        {
            get => subtitle;
            set { subtitle = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var bold = new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold))
            {
                e.Graphics.DrawString(title, bold, Brushes.Black, 12, 10);
            }
            e.Graphics.DrawString(subtitle, Font, Brushes.DimGray, 24, 36);
            e.Graphics.DrawLine(Pens.Gray, 0, Height - 1, Width, Height - 1);
        }
    }
}
