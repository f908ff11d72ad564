using System.Text;
using System.Windows.Forms;
using LabBench.Storage;

namespace LabBench.Runner
{
    /// <summary>
    /// Plain holder for the window's size, position, splitter positions and state; values are
    /// stored as given, with no range checks.
    /// </summary>
    public class GUIState
    {
        public int HSplitter { get; set; }
        public int VSplitter { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public FormWindowState WndState { get; set; }

        /// <summary>
        /// Keeps the state in the local settings under the id, replacing the one kept before.
        /// </summary>
        public void Save(string id) => LocalStorage.SetGuiState(id, this.ToXml());

        /// <summary>
        /// Null when no state is kept under the id.
        /// </summary>
        public static GUIState Load(string id) =>
            LocalStorage.GuiStateExists(id) ? LocalStorage.GetGuiState(id).ToObject<GUIState>() : null;

        /// <summary>
        /// WndState is not written to this text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            buffer.AppendLine("GUI State");
            buffer.AppendLine(string.Format(" HSplitter: {0}", HSplitter));
            buffer.AppendLine(string.Format(" VSplitter: {0}", VSplitter));
            buffer.AppendLine(string.Format(" Width    : {0}", Width));
            buffer.AppendLine(string.Format(" Height   : {0}", Height));
            buffer.AppendLine(string.Format(" X        : {0}", X));
            buffer.AppendLine(string.Format(" Y        : {0}", Y));
            // AppendLine ends every line with a newline, including the last.
            return buffer.ToString();
        }
    }
}
