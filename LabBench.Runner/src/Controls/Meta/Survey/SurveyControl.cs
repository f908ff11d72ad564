/*
 * Shows one survey question at a time and hands every answer to its view model while the test
 * runs. The constructor builds the title, question panel and buttons, binds them to the
 * SurveyViewModel and fills them once. ShowQuestion rebuilds the panel when the question ID or the
 * test state changes, finds the current question's view model and lets AddEditor choose an editor
 * by its type. Each editor writes back through the question's SetAnswer on every change, using
 * shared helpers for text boxes, error labels and radio buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LabBench.Core;
using LabBench.Runner.ViewModel.Tests.Meta.Survey;

namespace LabBench.Runner.Controls.Meta.Survey
{
    /// <summary>
    /// The survey's current question with Previous and Next. While the survey runs, the question
    /// shows an editor for its type, filled with the answer given earlier; an answer goes to the
    /// question's view model as soon as it is entered.
    /// </summary>
    public class SurveyControl : UserControl
    {
        private readonly SurveyViewModel model;
        private readonly PropertyBinder<SurveyViewModel> binder;
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font(FontFamily.GenericSansSerif, 14F, FontStyle.Bold) };
        private readonly Panel question = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
        private readonly Button previous = new Button { Text = "Previous", Width = 100 };
        private readonly Button next = new Button { Width = 100 };

        public SurveyControl(SurveyViewModel model)
        {
            this.model = model;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { next, previous });
            // The filling panel is added first because controls added later dock first, so the
            // buttons take the bottom, the title the top, and the question the rest.
            Controls.Add(question);
            Controls.Add(title);
            Controls.Add(buttons);
            previous.Click += (s, e) => model.Previous();
            next.Click += (s, e) => model.Next();

            // PropertyBinder runs nothing when binding, so the lines after the bindings fill the
            // controls once with the current values.
            binder = new PropertyBinder<SurveyViewModel>(model, this);
            binder.Bind(nameof(model.Title), () => title.Text = model.Title);
            binder.Bind(nameof(model.PreviousEnabled), () => previous.Enabled = model.PreviousEnabled);
            binder.Bind(nameof(model.NextEnabled), () => next.Enabled = model.NextEnabled);
            binder.Bind(nameof(model.NextLabel), () => next.Text = model.NextLabel);
            // A new question and a change of state both rebuild the editor, as the state decides
            // whether an editor is shown at all.
            binder.Bind(nameof(model.QuestionID), ShowQuestion);
            binder.Bind(nameof(model.State), ShowQuestion);
            title.Text = model.Title;
            previous.Enabled = model.PreviousEnabled;
            next.Enabled = model.NextEnabled;
            next.Text = model.NextLabel;
            ShowQuestion();
        }

        /// <summary>
        /// Answers can be given only while the survey runs; otherwise only the title is shown.
        /// </summary>
        private void ShowQuestion()
        {
            // The list is copied first because disposing a control removes it from the panel's
            // collection, which would change it during the loop.
            foreach (Control control in question.Controls.Cast<Control>().ToList())
                control.Dispose();

            var view = model.QuestionViews.FirstOrDefault(q => q.QuestionID == model.QuestionID);
            bool running = model.State == TestState.RUNNING;
            previous.Visible = next.Visible = running || model.State == TestState.PENDING;

            // With no matching question, or in any state but RUNNING, the panel stays empty; a
            // pending survey shows its title and buttons only.
            if (view == null || !running)
                return;

            if (view is InstructionQuestionViewModel instruction)
            {
                question.Controls.Add(AssetView.Create(instruction.Asset));
                return;
            }

            var editor = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            // The width cap makes the instruction wrap: a 600 pixel panel gives 560, and anything
            // under 240 still gives 200; a maximum height of 0 leaves the height free.
            editor.Controls.Add(new Label { Text = view.Instruction, AutoSize = true, MaximumSize = new Size(Math.Max(200, question.Width - 40), 0), Margin = new Padding(3, 3, 3, 12) });
            AddEditor(editor.Controls, view);
            question.Controls.Add(editor);
            // A typed answer can be given at once; a choice is not selected, as that would answer it.
            editor.Controls.OfType<TextBox>().FirstOrDefault()?.Select();
        }

        private void AddEditor(Control.ControlCollection controls, QuestionViewModel view)
        {
            // An earlier answer is shown only for a completed question; otherwise every editor
            // starts empty or unselected.
            var answer = view.Completed ? view.GetAnswer() : null;

            switch (view)
            {
                case NumericViewModel numeric:
                {
                    // The box is filled before TextChanged is hooked up, so showing an earlier
                    // answer does not submit it again.
                    var box = AddTextBox(controls, answer is double d ? d.ToString(CultureInfo.CurrentCulture) : "", 0, numeric.Next);
                    var error = AddError(controls);
                    box.TextChanged += (s, e) =>
                    {
                        // Text that does not parse as a number in the current culture is not
                        // passed on; the view model's own error shows only for a parsed value.
                        if (double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
                        {
                            numeric.SetAnswer(value);
                            error.Text = numeric.Error;
                        }
                        else
                            error.Text = "Please enter a number";
                    };
                    break;
                }
                case SingleLineTextViewModel text:
                {
                    var box = AddTextBox(controls, answer as string ?? "", text.MaximalLength, text.Next);
                    var error = AddError(controls);
                    box.TextChanged += (s, e) =>
                    {
                        text.SetAnswer(box.Text);
                        error.Text = text.Error;
                    };
                    break;
                }
                case BooleanViewModel boolean:
                    // The true label is choice 0 and the false label choice 1; with no earlier
                    // answer the index is -1 and neither is checked.
                    AddChoices(controls, new[] { boolean.TrueLabel, boolean.FalseLabel }, answer is bool b ? (b ? 0 : 1) : -1, i => boolean.SetAnswer(i == 0));
                    break;
                case MultipleChoiceViewModel choice:
                    AddChoices(controls, choice.Choices, answer as int? ?? -1, choice.SetAnswer);
                    break;
                case LikertViewModel likert:
                {
                    // A likert answer is the value of the chosen step, not its position.
                    var steps = likert.Choices.Select(c => c.Value).ToList();
                    // Example: steps with values 1, 3 and 5 and an earlier answer of 3 check the
                    // second button, and choosing the third answers 5; an answer not among the
                    // values checks none.
                    AddChoices(controls, likert.Choices.Select(c => c.Label).ToList(), answer is int value ? steps.IndexOf(value) : -1, i => likert.SetAnswer(steps[i]));
                    break;
                }
                case BooleanListViewModel list:
                {
                    var values = answer as IDictionary<string, bool>;
                    foreach (var item in list.Items)
                    {
                        // A box is checked only when the earlier answers hold its item's ID with
                        // the value true; a missing ID leaves it clear.
                        var check = new CheckBox { Text = item.Question, AutoSize = true, Checked = values != null && values.TryGetValue(item.ID, out bool value) && value };
                        check.CheckedChanged += (s, e) => list.SetAnswer(item.ID, check.Checked);
                        controls.Add(check);
                    }
                    break;
                }
                case DateTimeViewModel time:
                {
                    var picker = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = time.Format, ShowUpDown = true, Width = 200 };
                    if (answer is Core.Tests.Meta.Survey.Questions.DateTimeAnswer.TimeData given)
                        picker.Value = given.Time;
                    picker.ValueChanged += (s, e) => time.SetAnswer(picker.Value);
                    var set = new Button { Text = "Set", AutoSize = true };
                    // The Set button submits the picker's current value even when it was not
                    // changed, since an unchanged picker raises no ValueChanged.
                    set.Click += (s, e) => time.SetAnswer(picker.Value);
                    controls.Add(picker);
                    controls.Add(set);
                    break;
                }
            }
        }

        /// <summary>
        /// Enter in the box moves on to the next question.
        /// </summary>
        private static TextBox AddTextBox(Control.ControlCollection controls, string text, int maximalLength, Action next)
        {
            var box = new TextBox { Text = text, Width = 300 };
            if (maximalLength > 0)
                box.MaxLength = maximalLength;
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // Suppressing the key press keeps Enter from reaching the box itself.
                    e.SuppressKeyPress = true;
                    next();
                }
            };
            controls.Add(box);
            return box;
        }

        private static Label AddError(Control.ControlCollection controls)
        {
            var error = new Label { AutoSize = true, ForeColor = Color.Red };
            controls.Add(error);
            return error;
        }

        private static void AddChoices(Control.ControlCollection controls, IList<string> labels, int selected, Action<int> answer)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                // A for loop shares one variable across all iterations, so each handler needs its
                // own copy; otherwise every button would answer with labels.Count.
                int index = i;
                // The buttons share one container and so exclude each other; Checked is set before
                // the handler is attached, so an earlier answer is not sent again.
                var option = new RadioButton { Text = labels[i], AutoSize = true, Checked = i == selected };
                // CheckedChanged fires for the button being unchecked too, so only the newly
                // checked one answers.
                option.CheckedChanged += (s, e) => { if (option.Checked) answer(index); };
                controls.Add(option);
            }
        }
    }
}
