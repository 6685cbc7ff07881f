/*
 * Hosts an owner-drawn list that never paints its own rows: each row is drawn by whoever handles
 * OnDrawNeeded. Menu clicks and double-clicks become events, and those that concern an entry carry
 * the selected IListBoxItem. Callers fill the list with AddItem and empty it with ClearItems,
 * usually when RefreshItems is raised.
 */
using System;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.Utility;
using TD.SandDock;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// A dockable window listing IListBoxItem entries, drawn by whoever handles OnDrawNeeded. The
    /// bottom menu offers New, Edit and Remove only when the list can be modified, and always
    /// Refresh. Edit and Remove act on the selected entry.
    /// </summary>
    public class ListDockableWindow : DockableWindow
    {
        /// <summary>
        /// With OwnerDrawFixed the rows stay blank unless some handler draws them. IntegralHeight
        /// false lets the list fill the docked space exactly instead of shrinking to whole 20-pixel
        /// rows.
        /// </summary>
        private ListBox _list = new ListBox
        {
            Dock = DockStyle.Fill,
            DrawMode = DrawMode.OwnerDrawFixed,
            ItemHeight = 20,
            IntegralHeight = false
        };

        public event EventHandler<DataEventArgs<DrawItemEventArgs>> OnDrawNeeded;
        public event EventHandler<DataEventArgs<IListBoxItem>> OnDoubleClicked;
        public event EventHandler RefreshItems;
        public event EventHandler NewItem;
        public event EventHandler<DataEventArgs<IListBoxItem>> EditItem;
        public event EventHandler<DataEventArgs<IListBoxItem>> RemoveItem;

        public ListDockableWindow(bool canModify = true)
        {
            ToolStrip menu = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
            if (canModify)
            {
                menu.Items.Add("New", null, (sender, e) => NewItem?.Invoke(this, EventArgs.Empty));
                menu.Items.Add("Edit", null, (sender, e) => OnSelected(EditItem));
                menu.Items.Add("Remove", null, (sender, e) => OnSelected(RemoveItem));
            }
            menu.Items.Add("Refresh", null, (sender, e) => RefreshItems?.Invoke(this, EventArgs.Empty));
            // The raw DrawItemEventArgs is passed on, so the handler draws with its Graphics,
            // Bounds and Index.
            _list.DrawItem += (sender, e) => OnDrawNeeded?.Invoke(this, new DataEventArgs<DrawItemEventArgs>(e));
            _list.DoubleClick += (sender, e) => OnSelected(OnDoubleClicked);
            Controls.Add(menu);
            Controls.Add(_list);
            // The control brought to front last is docked last. The Fill list therefore takes only
            // the space the bottom menu leaves; in the other order the list would run under the
            // menu.
            menu.BringToFront();
            _list.BringToFront();
        }

        public int SelectedIndex => _list.SelectedIndex;

        public void AddItem(IListBoxItem item)
        {
            _list.Items.Add(item);
        }

        public void ClearItems()
        {
            _list.Items.Clear();
        }

        /// <summary>
        /// Nothing is raised when no entry is selected, so Edit, Remove and double-click then do
        /// nothing.
        /// </summary>
        private void OnSelected(EventHandler<DataEventArgs<IListBoxItem>> handler)
        {
            if (_list.SelectedItem is IListBoxItem)
                handler?.Invoke(this, new DataEventArgs<IListBoxItem>((IListBoxItem)_list.SelectedItem));
        }
    }
}
