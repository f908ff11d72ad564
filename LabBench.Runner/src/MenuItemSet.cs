/*
 * Groups menu items so a click on any of them calls one shared action with the clicked item and,
 * while Checked is true, leaves only that item ticked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LabBench.Runner
{
    public class MenuItemSet
    {
        private readonly System.Action<ToolStripMenuItem> action;
        private List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();

        public bool Checked { get; set; } = true;

        public MenuItemSet(Action<ToolStripMenuItem> action)
        {
            this.action = action;
        }

        public void Add(ToolStripMenuItem item)
        {
            // Null items are skipped, so they never appear in ToArray.
            if (item == null)
                return;

            item.Click += this.OnClicked;
            this.items.Add(item);
        }

        public ToolStripMenuItem[] ToArray()
        {
            return this.items.ToArray();
        }

        // Event handlers
        private void OnClicked(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                foreach (ToolStripMenuItem current in this.items)
                {
                    if (item == current)
                        this.action?.Invoke(item);

                    // Runs for every item in the group, so a click clears the tick on all the
                    // others; with Checked false, ticks stay as they are.
                    if (this.Checked)
                        current.Checked = item == current;
                }
            }
        }
    }
}
