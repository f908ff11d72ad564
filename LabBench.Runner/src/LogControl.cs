using System;
using System.Drawing;
using System.Windows.Forms;
using LabBench.Interface;

namespace LabBench.Runner
{
    /// <summary>
    /// The session log on screen: one row per entry with its time, level and text, errors in red.
    /// Entries may come from any thread; they are added on the UI thread.
    /// </summary>
    public class LogControl : UserControl
    {
        private readonly ListView entries = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HeaderStyle = ColumnHeaderStyle.Nonclickable
        };

        public LogControl()
        {
            entries.Columns.Add("Time", 90);
            entries.Columns.Add("Level", 60);
            entries.Columns.Add("Message", 800);
            Controls.Add(entries);
        }

        public void Add(DateTime time, LogLevel level, string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Add(time, level, text)));
                return;
            }

            var item = new ListViewItem(new[] { time.ToString("HH:mm:ss.fff"), level.ToString(), text.Trim() });
            if (level == LogLevel.Error)
                item.ForeColor = Color.Red;
            entries.Items.Add(item).EnsureVisible();
        }

        public void Initialize() => entries.Items.Clear();
    }
}
