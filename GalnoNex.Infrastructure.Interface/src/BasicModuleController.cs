/*
 * Base controller that shows a subclass's list of items in a dockable side window and adds a View
 * menu entry that opens and closes that window. Run sets up the window and menu entry and connects
 * the window's events to virtual hooks. It then raises LoadLayout and fills the window by calling
 * CreateAndPopulateItems and RegisterItemsWithWindow. Subclasses fill Items and override the
 * hooks. A refresh clears the window and rebuilds the list the same way.
 */
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Exceptions;
using Cyvira.Winforms;
using System.Drawing;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using System.Windows.Forms;
using System;
using TD.SandDock;
using System.Collections.Generic;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// The IListBoxItem constraint lets the drawing code read Name, IsOnline and Icon from each
    /// item.
    /// </summary>
    public class BasicModuleController<T> : WorkItemController where T : IListBoxItem
    {
		/// <summary>
		/// Raised once near the end of Run with an empty string, after the window and menu item
		/// exist.
		/// </summary>
		[EventPublication("LoadLayout", PublicationScope.Global)]
		public event EventHandler<DataEventArgs<string>> LoadLayout;

		protected bool CanModify { get; set; }
		string ItemKey { get; set; }
		string WorkItemId { get; set; }
		protected string WindowTitle { get; set; }
		protected Bitmap WindowIcon { get; set; }
		protected Guid WindowId { get; set; }
		protected ListDockableWindow DockableWindow { get; set; }
		protected ToolStripMenuItem MenuItem { get; set; }
		public virtual List<T> Items { get; protected set; }
        /// <summary>
        /// Looked up in the root work item on every access and null if that entry is missing or of
        /// another type.
        /// </summary>
        public ExceptionLogger ExceptionLogger => WorkItem.RootWorkItem.Items["ExceptionLogger"] as ExceptionLogger;

        public BasicModuleController(string itemKey, string workItemId)
        {
			ItemKey = itemKey;
			WorkItemId = workItemId;
			// Stays Guid.Empty unless a subclass sets WindowId before Run.
			WindowId = Guid.Empty;
			CanModify = true;
		}

		public override void Run()
        {
			WorkItem.ID = WorkItemId;
			WorkItem.Terminating += (o, ex) =>
			{
				OnWorkItemTerminating();
			};

			// WindowTitle, WindowIcon, WindowId and CanModify are read here, so subclasses must
			// set them before Run.
			DockableWindow = AddWindow(WindowTitle, WindowIcon, WindowId, CanModify);
			DockableWindow.OnDrawNeeded += (o, ex) =>
			{
				OnDrawItems(ex.Data);
			};
			DockableWindow.OnDoubleClicked += (o, ex) =>
			{
				OnItemSelected((T)ex.Data);
			};
			DockableWindow.RefreshItems += (o, ex) =>
			{
				OnItemsRefreshing();
			};
			DockableWindow.NewItem += (o, ex) =>
			{
				OnItemAdding();
			};
			DockableWindow.RemoveItem += (o, ex) =>
			{
				OnItemRemoving((T)ex.Data);
			};
			DockableWindow.EditItem += (o, ex) =>
			{
				OnItemEditing((T)ex.Data);
			};
			// This handler uses MenuItem, which is assigned a few lines below; the handler only
			// runs later, when the window closes.
			DockableWindow.Closing += (o, ex) =>
			{
				MenuItem.Checked = false;
			};
			MenuItem = AddViewMenuItem(WindowTitle, CheckState.Checked);
			// The current check state decides the action, so each click switches the window
			// between closed and open.
			MenuItem.Click += (o, ex) =>
			{
				if (MenuItem.Checked)
				{
					DockableWindow.Close();
					MenuItem.Checked = false;
				}
				else
				{
					DockableWindow.Open();
					MenuItem.Checked = true;
				}
			};
			LoadLayout?.Invoke(this, new DataEventArgs<string>(string.Empty));
			// After the layout has loaded, a window that is neither docked nor floating is shown
			// as unchecked in the menu.
			if (!DockableWindow.IsDocked && !DockableWindow.IsFloating)
			{
				MenuItem.CheckState = CheckState.Unchecked;
			}
			CreateAndPopulateItems();
			RegisterItemsWithWindow();
		}

		protected virtual void OnWorkItemTerminating()
        {
		}

		protected virtual void OnDrawItems(DrawItemEventArgs e)
		{
			e.DrawBackground();
			e.DrawFocusRectangle();

			if (Items.Count > 0)
			{
				// WinForms passes an index of -1 when there is nothing to draw; the bounds check
				// also skips indexes outside the current Items.
				if (e.Index >= 0 && e.Index < Items.Count)
				{
					try
					{
						IListBoxItem	item = Items[e.Index];
						// An offline item named Alpha is shown as "Alpha (!)".
						string			itemName = item.Name + (item.IsOnline ? "" : " (!)");
                        // A 16-pixel icon at X+2 leaves the text to start at X+22.
                        Image           iconImage = item.Icon.GetThumbnailImage(16, 16, null, IntPtr.Zero);

                        e.Graphics.DrawImage(iconImage, e.Bounds.X + 2, e.Bounds.Y + 2);
                        iconImage.Dispose();
						if (e.Index == DockableWindow.SelectedIndex)
						{
							using (Font font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular))
								e.Graphics.DrawString(itemName, font, Brushes.Black, e.Bounds.X + 22, e.Bounds.Y + 4);
						}
						else
						{
							using (Font font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular))
								e.Graphics.DrawString(itemName, font, Brushes.Black, e.Bounds.X + 22, e.Bounds.Y + 4);
						}
					}
					catch (Exception ex)
					{
						// Drawing errors are logged and swallowed so that one bad item does not
						// stop the list from painting.
						DebugLogger.Log("Failed to draw module controller:", ex);
					}
				}
			}
		}

		protected virtual void OnItemsRefreshing()
		{
			DockableWindow.SafeInvoke((Action)(() =>
			{
				// Clearing before rebuilding keeps stale entries out of the window.
				DockableWindow.ClearItems();
				CreateAndPopulateItems();
				RegisterItemsWithWindow();
			}));
		}

		protected virtual void OnItemAdding()
        {
		}

		protected virtual void OnItemRemoving(T item)
		{
			// Unknown items are ignored; otherwise the window is cleared and all remaining items
			// are added again so it matches Items.
			if (Items.Contains(item))
			{
				Items.Remove(item);
				DockableWindow.ClearItems();
				RegisterItemsWithWindow();
			}
		}

		protected virtual void OnItemSelected(T item)
		{
		}

		protected virtual void OnItemEditing(T item)
		{
		}

		protected virtual void CreateAndPopulateItems()
        {
		}

		protected void RegisterItemsWithWindow()
		{
			// Items must be non-null by this point, which means CreateAndPopulateItems has to
			// assign it.
			foreach(T item in Items)
			{
				RegisterListItem(item, DockableWindow);
			}
		}

		/// <summary>
		/// Reacts to the global RefreshItems topic on the UI thread and ignores the payload.
		/// </summary>
		[EventSubscriptionAttribute("RefreshItems", Thread = ThreadOption.UserInterface)]
		public void RefreshItems(object sender, DataEventArgs<string> e)
		{
			OnItemsRefreshing();
		}

		private ToolStripMenuItem AddViewMenuItem(string text, CheckState state)
		{
			ToolStripMenuItem item = new ToolStripMenuItem
			{
				Text = text,
				CheckState = state
			};
			WorkItem.UIExtensionSites["ViewMenu"].Add(item);

			return item;
		}

		private void RegisterListItem(IListBoxItem item, ListDockableWindow	targetWindow)
        {
            try
            {
                // A failure on one item is logged, so the remaining items are still added.
                targetWindow.AddItem(item);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("Failed to register list item for module controller:", ex);
            }
        }

		protected ListDockableWindow AddWindow(string title, Image tabImage, Guid guid, bool canModify = true)
		{
			ListDockableWindow listDockableWindow = new ListDockableWindow(canModify)
			{
				Guid = guid
			};
			listDockableWindow.Text = title;
			listDockableWindow.TabImage = tabImage;
			// HideOnly keeps the window alive so the menu item can reopen it.
			listDockableWindow.CloseAction = DockControlCloseAction.HideOnly;
			WorkItem.UIExtensionSites["WindowManager"].Add(listDockableWindow);
			// The window starts docked on the right and then collapsed.
			listDockableWindow.OpenDocked(ContainerDockLocation.Right);
			listDockableWindow.LayoutSystem.Collapsed = true;

			return listDockableWindow;
		}
	}
}
