/*
 * Builds the session window and ties each part of it to a SessionViewModel. The constructor
 * initializes the experiment, creates the view model and binder, lays out the controls, and binds
 * control properties to view model properties, running each binding once so the window starts up
 * to date. Selecting a test asks the view model to select it, and its SelectedTest and
 * DisplayInstructions then decide what ShowTest and ShowView put on the right. One timer runs the
 * current test at the view model's interval, another sends a heartbeat every 500 ms. The layout is
 * loaded per experiment at start and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LabBench.Core;
using LabBench.Interface;
using LabBench.Runner.Controls;
using LabBench.Runner.ViewModel;
using LabBench.Storage;

namespace LabBench.Runner
{
    /// <summary>
    /// The session window, driven by its SessionViewModel: the tests with their states on the left,
    /// the selected test's view or instructions on the right above the session log. The window's
    /// size, position and splitters are kept per experiment.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// The test icons are circles drawn in this order, so a test's ImageIndex picks one of
        /// these seven colors.
        /// </summary>
        private static readonly Color[] stateColors =
            { Color.Gray, Color.RoyalBlue, Color.LimeGreen, Color.Orange, Color.Gold, Color.DarkGreen, Color.LightGray };

        private readonly Experiment experiment;
        private readonly SessionViewModel model;
        private readonly PropertyBinder<SessionViewModel> binder;
        private readonly SplitContainer vsplit = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        private readonly SplitContainer hsplit = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        private readonly ListView testList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false, HeaderStyle = ColumnHeaderStyle.None };
        private readonly Panel testView = new Panel { Dock = DockStyle.Fill };
        private readonly LogControl log = new LogControl { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel advice = new ToolStripStatusLabel();
        private readonly ToolStripMenuItem logMenu = new ToolStripMenuItem("&Log");
        private readonly ToolStripMenuItem about = new ToolStripMenuItem("&About");
        private readonly Timer testTimer = new Timer();
        private readonly Timer heartbeat = new Timer { Interval = 500 };
        /// <summary>
        /// The control made for each test, kept for the whole session and disposed with the window;
        /// testControl is the selected test's.
        /// </summary>
        private readonly Dictionary<TestViewModel, Control> testControls = new Dictionary<TestViewModel, Control>();
        private Control testControl;

        public MainWindow(Experiment experiment, Session session)
        {
            this.experiment = experiment;
            Size = new Size(1024, 720);
            LocalStorage.LogInstance.AddMonitor(new LogMonitor(log));

            experiment.Initialize(session);
            model = new SessionViewModel(session, experiment);
            // The binder must exist before BuildLayout, as its toolbar buttons bind through it.
            binder = new PropertyBinder<SessionViewModel>(model, this);
            BuildLayout();
            foreach (var test in model.Tests)
            {
                var item = testList.Items.Add(test.Name, test.ImageIndex);
                // Each test gets its own binder so its list item's icon follows it; that binder
                // lets go of the test when the window is disposed.
                new PropertyBinder<TestViewModel>(test, this).Bind(nameof(test.ImageIndex), () => item.ImageIndex = test.ImageIndex);
            }
            testList.SelectedIndexChanged += (s, e) =>
            {
                // Changing the selection also raises the event with nothing selected; only a
                // single selection is passed on.
                if (testList.SelectedIndices.Count == 1)
                    model.SelectTest(testList.SelectedIndices[0]);
            };

            Bind(nameof(model.Title), () => Text = model.Title);
            Bind(nameof(model.Advice), () => advice.Text = model.Advice);
            Bind(nameof(model.ProtocolViewEnabled), () => testList.Enabled = model.ProtocolViewEnabled);
            Bind(nameof(model.ControlViewEnabled), () => testView.Enabled = model.ControlViewEnabled);
            Bind(nameof(model.LogSelectionAllowed), () => logMenu.Enabled = model.LogSelectionAllowed);
            Bind(nameof(model.AboutEnabled), () => about.Enabled = model.AboutEnabled);
            // A WinForms timer rejects an interval below 1, so 0 or a negative value becomes 1
            // millisecond.
            Bind(nameof(model.TestInterval), () => testTimer.Interval = Math.Max(1, model.TestInterval));
            Bind(nameof(model.TestTimerEnabled), () => testTimer.Enabled = model.TestTimerEnabled);
            Bind(nameof(model.SelectedIndex), SelectListItem);
            Bind(nameof(model.SelectedTest), ShowTest);
            Bind(nameof(model.DisplayInstructions), ShowView);
            // Only test controls that implement ITestStateChanged hear about state changes of the
            // selected test.
            Bind(nameof(model.SelectedTestState), () => (testControl as ITestStateChanged)?.StateChanged(model.SelectedTestState));
            testTimer.Tick += (s, e) => model.Run();
            heartbeat.Tick += (s, e) => model.Heartbeat();

            // All bindings are in place by now, so the changes StartSession and SelectTest report
            // reach the window at once.
            model.StartSession();
            model.SelectTest(0);
            heartbeat.Start();

            var state = GUIState.Load(experiment.ID);
            if (state != null)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = new Rectangle(state.X, state.Y, state.Width, state.Height);
                WindowState = state.WndState;
            }
            Load += (s, e) =>
            {
                // The splitters are set once the form has loaded and the split containers have
                // their final sizes; without a saved state the log gets a third of the height,
                // e.g. 200 of 600 pixels.
                vsplit.SplitterDistance = state?.VSplitter ?? 250;
                hsplit.SplitterDistance = state?.HSplitter ?? hsplit.Height * 2 / 3;
            };
            FormClosing += (s, e) => SaveState();
            // Only the selected test's control sits in the window, so the others are disposed
            // here; a test may have no control, hence the null check.
            Disposed += (s, e) => testControls.Values.ToList().ForEach(c => c?.Dispose());
        }

        private void BuildLayout()
        {
            var images = new ImageList { ImageSize = new Size(16, 16) };
            foreach (var color in stateColors)
            {
                var icon = new Bitmap(16, 16);
                using (var g = Graphics.FromImage(icon))
                using (var brush = new SolidBrush(color))
                {
                    g.FillEllipse(brush, 2, 2, 12, 12);
                }
                images.Images.Add(icon);
            }
            testList.SmallImageList = images;
            testList.Columns.Add("Test", 400);

            var tools = new ToolStrip();
            AddButton(tools, "< Previous", nameof(model.PreviousEnabled), null, () => model.PreviousTest());
            AddButton(tools, "Start", nameof(model.StartEnabled), nameof(model.StartAdvice), () => model.Start());
            AddButton(tools, "Pause", nameof(model.PauseEnabled), nameof(model.PauseAdvice), () => model.Pause());
            AddButton(tools, "Abort", nameof(model.AbortEnabled), nameof(model.AbortAdvice), () => model.Abort());
            AddButton(tools, "Accept", nameof(model.AcceptEnabled), nameof(model.AcceptAdvice), () => model.Accept());
            AddButton(tools, "Advance", nameof(model.AdvanceEnabled), null, () => model.Advance());
            AddButton(tools, "Next >", nameof(model.NextEnabled), null, () => model.NextTest());

            var levels = new MenuItemSet(item =>
            {
                // The chosen level is stored locally and applied to the running log at once.
                LocalStorage.LoggingLevel = (LogLevel) item.Tag;
                Log.Level = LocalStorage.LoggingLevel;
            });
            foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
            {
                var item = new ToolStripMenuItem(level.ToString()) { Tag = level, Checked = level == LocalStorage.LoggingLevel };
                levels.Add(item);
            }
            logMenu.DropDownItems.AddRange(levels.ToArray());
            about.Click += (s, e) => MessageBox.Show(this, model.Title, "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
            var menu = new MenuStrip();
            menu.Items.Add(logMenu);
            menu.Items.Add(new ToolStripMenuItem("&Help", null, about));

            var status = new StatusStrip();
            status.Items.Add(advice);

            vsplit.Panel1.Controls.Add(testList);
            vsplit.Panel2.Controls.Add(hsplit);
            hsplit.Panel1.Controls.Add(testView);
            hsplit.Panel2.Controls.Add(log);
            // Controls added last dock first: the status strip takes the bottom, the menu the top,
            // the toolbar the strip under the menu, and the split container fills the rest.
            Controls.Add(vsplit);
            Controls.Add(tools);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// A button enabled by the view model's property named by enabled, with the advice named by
        /// tip as its tooltip.
        /// </summary>
        private void AddButton(ToolStrip tools, string text, string enabled, string tip, Action action)
        {
            var button = new ToolStripButton(text);
            button.Click += (s, e) => action();
            tools.Items.Add(button);
            // The property is read by name on every change, so enabled must name a bool property
            // of SessionViewModel and tip a string one, or the lookup or cast fails.
            Bind(enabled, () => button.Enabled = (bool) typeof(SessionViewModel).GetProperty(enabled).GetValue(model));
            if (tip != null)
                Bind(tip, () => button.ToolTipText = (string) typeof(SessionViewModel).GetProperty(tip).GetValue(model));
        }

        /// <summary>
        /// Binds and brings the view up to date at once.
        /// </summary>
        private void Bind(string property, Action action)
        {
            binder.Bind(property, action);
            action();
        }

        private void SelectListItem()
        {
            // An index of -1 means no test is selected and leaves the list as it is.
            if (model.SelectedIndex >= 0)
                testList.Items[model.SelectedIndex].Selected = true;
        }

        /// <summary>
        /// Each test keeps its control for the session: a control draws only as its view model
        /// reports changes, so one made anew for a test that has run would not show its data.
        /// </summary>
        private void ShowTest()
        {
            var test = model.SelectedTest;
            // testControl is cleared first, so a null test, or a test for which no control is
            // made, shows no control; TryGetValue sets it when the test already has one.
            testControl = null;
            if (test != null && !testControls.TryGetValue(test, out testControl))
                testControls[test] = testControl = ControlCreator.Create(test);
            test?.Focus();
            ShowView();
        }

        /// <summary>
        /// Shows the instructions with their start button where the view model asks for them,
        /// otherwise the test's own control.
        /// </summary>
        private void ShowView()
        {
            // Controls that are not kept test controls, such as the instruction view and its start
            // button, are disposed; Clear then takes a kept control off the panel without
            // disposing it, so it can be shown again.
            foreach (var control in testView.Controls.Cast<Control>().Where(c => !testControls.ContainsValue(c)).ToList())
                control.Dispose();
            testView.Controls.Clear();

            var test = model.SelectedTest;
            if (test == null)
                return;

            if (model.DisplayInstructions)
            {
                // A test without its own start text gets "Start"; the asset is added first and the
                // button docks below it, so the asset fills the space above.
                var start = new Button { Text = test.InstructionStartText ?? "Start", Dock = DockStyle.Bottom, Height = 40 };
                start.Click += (s, e) => test.Start();
                testView.Controls.Add(AssetView.Create(test.Instruction));
                testView.Controls.Add(start);
            }
            else if (testControl != null)
            {
                testControl.Dock = DockStyle.Fill;
                testView.Controls.Add(testControl);
            }
        }

        private void SaveState()
        {
            // When the window is maximized or minimized, RestoreBounds holds its normal size and
            // position, which is what gets saved.
            var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            // A minimized window is saved as normal, so the next session does not start minimized.
            new GUIState
            {
                HSplitter = hsplit.SplitterDistance,
                VSplitter = vsplit.SplitterDistance,
                X = bounds.X,
                Y = bounds.Y,
                Width = bounds.Width,
                Height = bounds.Height,
                WndState = WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState
            }.Save(experiment.ID);
        }
    }
}
