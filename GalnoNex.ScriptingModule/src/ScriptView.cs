/*
 * Shows a script's code, read-only, above a rich-text box for its output. Run, Stop and Close only
 * forward to the presenter, which the work item injects through [CreateNew] before the view loads.
 * The code is fetched in OnLoad, so what Run executes is whatever GetCode returned.
 */
using System;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace GalnoNex.ScriptingModule
{
    /// <summary>
    /// Shows a script's code and runs it, with its output below.
    /// </summary>
    public class ScriptView : UserControl, IScriptView, ISmartPartInfoProvider
    {
        private ScriptViewPresenter _presenter;
        private TextBox _code = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        private RichTextBox _output = new RichTextBox { ReadOnly = true, Dock = DockStyle.Fill };

        [CreateNew]
        public ScriptViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        public ScriptView()
        {
            SplitContainer split = new SplitContainer { Orientation = Orientation.Horizontal, Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(_code);
            split.Panel2.Controls.Add(_output);
            // Right-to-left flow places the first button added at the right edge, so the row reads
            // Run, Stop, Close from left to right.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(NewButton("Close", (sender, e) => _presenter.OnCloseView()));
            // Passing _output by ref lets StopScript assign the field. The Run lambda reads
            // _output at click time, so it passes whatever the field then holds.
            buttons.Controls.Add(NewButton("Stop", (sender, e) => _presenter.StopScript(ref _output)));
            buttons.Controls.Add(NewButton("Run", (sender, e) => _presenter.RunScript(_code.Text, _output)));
            Controls.Add(split);
            Controls.Add(buttons);
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _code.Text = _presenter.GetCode();
            _presenter.OnViewReady();
        }

        /// <summary>
        /// Also used by NewScriptView for its buttons.
        /// </summary>
        internal static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text };
            button.Click += click;
            return button;
        }
    }
}
