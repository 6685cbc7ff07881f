/*
 * Lays out its controls at fixed pixel positions in the constructor and waits for OnLoad to fill
 * them, because devices and the target script come from the presenter. Commands are edited in a
 * local ScriptCommandList, and ListCommands rebuilds the list box from it after every change, so
 * row indexes match command indexes. Choosing a device refills the method combo, together with a
 * parallel MethodInfo list. Save builds a new Script from the fields and hands it to the presenter
 * with the hosting form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GalnoNex.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace GalnoNex.ScriptingModule
{
    /// <summary>
    /// Makes a script, or edits the presenter's target script: its settings, its timed device
    /// commands, and code for a script without commands.
    /// </summary>
    public class NewScriptView : UserControl, INewScriptView, ISmartPartInfoProvider
    {
        private NewScriptViewPresenter _presenter;
        private TextBox _name = new TextBox();
        private NumericUpDown _loops = new NumericUpDown { Maximum = 1000000 };
        private NumericUpDown _loopWait = new NumericUpDown { Maximum = 1000000, DecimalPlaces = 1 };
        private TextBox _logName = new TextBox();
        private NumericUpDown _time = new NumericUpDown { Maximum = 1000000, DecimalPlaces = 2 };
        private ComboBox _device = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private ComboBox _method = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox _parameters = new TextBox();
        private ListBox _commandList = new ListBox { IntegralHeight = false };
        private TextBox _code = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true };
        /// <summary>
        /// This list parallels the method combo item for item. AddCommand reads
        /// _methods[_method.SelectedIndex], so both are always cleared and filled together.
        /// </summary>
        private List<MethodInfo> _methods = new List<MethodInfo>();
        /// <summary>
        /// RemoveCommand uses the list-box row index as an index into this list, which holds
        /// because ListCommands writes one row per command in the list's own order.
        /// </summary>
        private ScriptCommandList _commands = new ScriptCommandList();

        /// <summary>
        /// The work item creates the presenter when it builds this view, and this setter links the
        /// two. GetSmartPartInfo and OnLoad use _presenter, so the view must be built through a
        /// work item before it is shown.
        /// </summary>
        [CreateNew]
        public NewScriptViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        public NewScriptView()
        {
            Size = new Size(500, 500);
            AddRow(8, "Name", _name, 370);
            AddRow(36, "Loops (0: until stopped)", _loops, 80);
            AddRow(64, "Loop wait (s)", _loopWait, 80);
            AddRow(92, "Log file", _logName, 370);
            Controls.Add(new Label { Text = "Time (s), device, method, parameters", Location = new Point(8, 124), AutoSize = true });
            Place(_time, 8, 144, 70);
            Place(_device, 84, 144, 120);
            Place(_method, 210, 144, 130);
            Place(_parameters, 346, 144, 80);
            Place(_commandList, 8, 172, 418, 130);
            Place(ScriptView.NewButton("Add", AddCommand), 432, 143, 60);
            Place(ScriptView.NewButton("Remove", RemoveCommand), 432, 172, 60);
            Controls.Add(new Label { Text = "Code, for a script without commands", Location = new Point(8, 310), AutoSize = true });
            Place(_code, 8, 330, 484, 130);
            Place(ScriptView.NewButton("Save", (sender, e) => Save()), 336, 468, 75);
            Place(ScriptView.NewButton("Cancel", (sender, e) => _presenter.OnCloseView()), 417, 468, 75);
            // In OnLoad, setting SelectedIndex to 0 raises this, so the method combo fills for the
            // first device without further code.
            _device.SelectedIndexChanged += (sender, e) => ListMethods();
        }

        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (IDevice device in _presenter.GetDevices())
                _device.Items.Add(device);
            if (_device.Items.Count > 0)
                _device.SelectedIndex = 0;
            Script target = _presenter.GetTargetScript();
            if (target != null)
            {
                _name.Text = target.Name;
                // NumericUpDown throws for a value outside Minimum (0) and Maximum (1,000,000), so
                // a target with Loops outside that range fails here.
                _loops.Value = target.Loops;
                _loopWait.Value = (decimal)target.LoopWaitTime;
                _logName.Text = target.LogName;
                _code.Text = target.EvaluationCode;
                // Only this view's copy of the list changes when commands are added or removed;
                // target.Commands stays as it was.
                _commands.AddRange(target.Commands);
                ListCommands();
            }
            _presenter.OnViewReady();
        }

        private void ListMethods()
        {
            _methods.Clear();
            _method.Items.Clear();
            foreach (MethodInfo method in ((IDevice)_device.SelectedItem).ScriptableMethods)
            {
                _methods.Add(method);
                _method.Items.Add(MethodAttribute(method).DisplayName);
            }
            if (_method.Items.Count > 0)
                _method.SelectedIndex = 0;
        }

        private void AddCommand(object sender, EventArgs e)
        {
            // With no device or no method chosen, Add does nothing.
            if (_device.SelectedItem == null || _method.SelectedIndex < 0)
                return;
            MethodInfo method = _methods[_method.SelectedIndex];
            // Parameters are kept as the raw text typed, for example "10,2"; they are not parsed
            // here.
            _commands.Add(new ScriptCommand
            {
                Time = (double)_time.Value,
                TargetDeviceIdentifier = ((IDevice)_device.SelectedItem).WorkItemIdentifier,
                MethodName = method.Name,
                ParameterString = _parameters.Text,
                MethodAttribute = MethodAttribute(method)
            });
            ListCommands();
        }

        private void RemoveCommand(object sender, EventArgs e)
        {
            // With no row selected nothing is removed, but the list is still rebuilt.
            if (_commandList.SelectedIndex >= 0)
                _commands.RemoveAt(_commandList.SelectedIndex);
            ListCommands();
        }

        private void ListCommands()
        {
            _commandList.Items.Clear();
            foreach (ScriptCommand command in _commands)
                _commandList.Items.Add(command.Time + " s  " + command.TargetDeviceIdentifier + "  " + command.MethodAttribute.DisplayName + "(" + command.ParameterString + ")");
        }

        private void Save()
        {
            // Save always builds a new Script; whether it replaces the target is up to the
            // presenter. ParentForm is the form that hosts this view.
            Script script = new Script
            {
                Name = _name.Text,
                Loops = (int)_loops.Value,
                LoopWaitTime = (double)_loopWait.Value,
                LogName = _logName.Text,
                EvaluationCode = _code.Text
            };
            script.Commands.AddRange(_commands);
            _presenter.SaveScript(script, ParentForm);
        }

        private static ScriptableMethodAttribute MethodAttribute(MethodInfo method)
        {
            // Every method in ScriptableMethods must carry ScriptableMethodAttribute, or indexing
            // [0] throws.
            return (ScriptableMethodAttribute)method.GetCustomAttributes(typeof(ScriptableMethodAttribute), false)[0];
        }

        private void AddRow(int y, string label, Control field, int width)
        {
            Place(field, 150, y, width);
            // Each label sits at x 8, and its field sits at x 150; the 3-pixel offset lines the
            // label text up with the field's text.
            Controls.Add(new Label { Text = label, Location = new Point(8, y + 3), Width = 140 });
        }

        /// <summary>
        /// A height of 0 keeps the control's default height, as the single-line fields need.
        /// </summary>
        private void Place(Control control, int x, int y, int width, int height = 0)
        {
            control.Location = new Point(x, y);
            control.Width = width;
            if (height > 0)
                control.Height = height;
            Controls.Add(control);
        }
    }
}
