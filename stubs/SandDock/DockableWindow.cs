// Stand-in for TD.SandDock, a commercial docking library that can't be had. Written from this
// project's callers: a window docks to an edge of the form that holds it, with a caption and a
// close button; collapsed, it shows only its tab until the tab is clicked.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandDock
{
    public enum DockControlCloseAction
    {
        HideOnly
    }

    public enum ContainerDockLocation
    {
        Left,
        Right
    }

    public class ControlLayoutSystem
    {
        private readonly DockableWindow _window;
        private bool _collapsed;

        internal ControlLayoutSystem(DockableWindow window)
        {
            _window = window;
        }

        public bool Collapsed
        {
            get { return _collapsed; }
            set
            {
                _collapsed = value;
                _window.UpdateSize();
            }
        }
    }

    public class DockableWindow : UserControl
    {
        private const int TabSize = 24;
        private const int OpenSize = 280;
        private readonly Button _tab = new Button { FlatStyle = FlatStyle.Flat, Width = TabSize, Height = TabSize };
        private readonly Label _caption = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        public event CancelEventHandler Closing;

        public DockableWindow()
        {
            LayoutSystem = new ControlLayoutSystem(this);
            Panel title = new Panel { Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.ActiveCaption };
            Label close = new Label { Text = "x", Dock = DockStyle.Right, Width = 20, TextAlign = ContentAlignment.MiddleCenter, BackColor = SystemColors.Control };
            close.Click += (sender, e) => Close();
            title.Controls.Add(_caption);
            title.Controls.Add(close);
            _tab.Click += (sender, e) => LayoutSystem.Collapsed = !LayoutSystem.Collapsed;
            Controls.Add(title);
            Controls.Add(_tab);
            Visible = false;
        }

        public Guid Guid { get; set; }
        public DockControlCloseAction CloseAction { get; set; }
        public ControlLayoutSystem LayoutSystem { get; }
        public bool IsDocked { get; private set; }
        public bool IsFloating => false;

        public Image TabImage
        {
            get { return _tab.Image; }
            set { _tab.Image = value; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _caption.Text = Text;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Docks the window to that edge of the form that holds it, its tab on the inner side.
        /// </summary>
        public void OpenDocked(ContainerDockLocation location)
        {
            Dock = location == ContainerDockLocation.Left ? DockStyle.Left : DockStyle.Right;
            _tab.Dock = location == ContainerDockLocation.Left ? DockStyle.Right : DockStyle.Left;
            Open();
        }

        public void Open()
        {
            IsDocked = true;
            Visible = true;
            UpdateSize();
        }

        /// <summary>
        /// Raises Closing; unless a handler cancels, hides the window.
        /// </summary>
        public void Close()
        {
            CancelEventArgs e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel)
                return;
            IsDocked = false;
            Visible = false;
        }

        internal void UpdateSize()
        {
            Width = LayoutSystem.Collapsed ? TabSize : OpenSize;
            foreach (Control child in Controls)
                child.Visible = child == _tab || !LayoutSystem.Collapsed;
        }
    }
}
