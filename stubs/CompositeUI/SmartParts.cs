// Stand-in for CAB's smart parts, workspaces, UI element adapters and DataEventArgs (see
// WorkItem.cs): WindowWorkspace shows each smart part in a form of its own.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Microsoft.Practices.CompositeUI.Utility
{
    public class DataEventArgs<TData> : EventArgs
    {
        public DataEventArgs(TData data)
        {
            Data = data;
        }

        public TData Data { get; }
    }
}

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    public interface IWorkspace
    {
        void Show(object smartPart);

        /// <summary>
        /// Does nothing for a smart part that this workspace does not show.
        /// </summary>
        void Close(object smartPart);
    }

    public interface ISmartPartInfo
    {
        string Title { get; set; }
        string Description { get; set; }
    }

    public class SmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public interface ISmartPartInfoProvider
    {
        ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType);
    }
}

namespace Microsoft.Practices.CompositeUI.UIElements
{
    public interface IUIElementAdapter
    {
        object Add(object uiElement);
        void Remove(object uiElement);
    }

    /// <summary>
    /// Fills a ToolStrip's items, or a menu item's drop-down items.
    /// </summary>
    public class ToolStripItemCollectionAdapter : IUIElementAdapter
    {
        private readonly ToolStripItemCollection _items;

        public ToolStripItemCollectionAdapter(object toolStripOrMenuItem)
        {
            _items = toolStripOrMenuItem is ToolStripDropDownItem menuItem ? menuItem.DropDownItems : ((ToolStrip)toolStripOrMenuItem).Items;
        }

        public object Add(object uiElement)
        {
            _items.Add((ToolStripItem)uiElement);
            return uiElement;
        }

        public void Remove(object uiElement) => _items.Remove((ToolStripItem)uiElement);
    }
}

namespace Microsoft.Practices.CompositeUI.WinForms
{
    public class WindowSmartPartInfo : SmartPartInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Icon Icon { get; set; }
    }

    /// <summary>
    /// Shows each smart part in its own form, sized, titled and iconed from the WindowSmartPartInfo
    /// that the smart part provides. Closing the form closes the smart part with it.
    /// </summary>
    public class WindowWorkspace : IWorkspace
    {
        private readonly IWin32Window _owner;
        private readonly Dictionary<object, Form> _windows = new Dictionary<object, Form>();

        public WindowWorkspace(IWin32Window owner)
        {
            _owner = owner;
        }

        public void Show(object smartPart)
        {
            Control control = (Control)smartPart;
            WindowSmartPartInfo info = (WindowSmartPartInfo)((ISmartPartInfoProvider)smartPart).GetSmartPartInfo(typeof(WindowSmartPartInfo));
            Form window = new Form { Text = info.Title, ClientSize = new Size(info.Width, info.Height), ShowInTaskbar = false };
            if (info.Icon != null)
                window.Icon = info.Icon;
            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
            window.FormClosed += (sender, e) => _windows.Remove(smartPart);
            _windows.Add(smartPart, window);
            window.Show(_owner);
        }

        public void Close(object smartPart)
        {
            if (_windows.TryGetValue(smartPart, out Form window))
                window.Close();
        }
    }
}
