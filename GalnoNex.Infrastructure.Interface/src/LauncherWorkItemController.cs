/*
 * Gives launcher controllers helpers that place UI into the work item's named extension sites: a
 * collapsed, left-docked list window, list entries, View and main menu items, and status bar
 * items. Each helper builds or receives a control and adds it to a site looked up by a fixed name
 * such as "WindowManager", "ViewMenu", "MainMenu" or "MainStatus", so those sites must be
 * registered before the helpers run. License checks read the "License" entry of the root work
 * item's state and pass it to LicensingService.
 */
using System;
using System.Windows.Forms;
using TD.SandDock;
using GalnoNex.Infrastructure.Interface.Services;
using System.Drawing;

namespace GalnoNex.Infrastructure.Interface
{


    [Serializable]
    public abstract class LauncherWorkItemController : WorkItemController
    {
        
        
        /// <summary>
        /// Returns the window already docked on the left and collapsed, so items later passed to
        /// RegisterListItem show up inside it.
        /// </summary>
        protected ListDockableWindow AddWindow(string title, Image tabImage,Guid guid)
        {
            ListDockableWindow newWindow = new ListDockableWindow();

            newWindow.Guid = (guid);
            newWindow.Text = (title);
            newWindow.TabImage = (tabImage);
            // Closing only hides the window rather than removing it, so the returned reference
            // stays usable.
            newWindow.CloseAction = DockControlCloseAction.HideOnly;
            // The window is registered with the window manager site first, then docked, then
            // collapsed.
            WorkItem.UIExtensionSites["WindowManager"].Add<ListDockableWindow>(newWindow);
            newWindow.OpenDocked(ContainerDockLocation.Left);
            newWindow.LayoutSystem.Collapsed = true;
            return newWindow;
        }

        protected void RegisterListItem(IListBoxItem l,  ListDockableWindow targetWindow)
        {
            targetWindow.AddItem(l);
        }

        /// <summary>
        /// Goes through a named extension site instead of a window reference, so a site must be
        /// registered under targetList.
        /// </summary>
        protected void RegisterListItem(IListBoxItem l,  string targetList)
        {
            WorkItem.UIExtensionSites[targetList].Add<IListBoxItem>(l);
        }

        /// <summary>
        /// The item is returned so the caller can react to clicks and change its check state later.
        /// </summary>
        protected ToolStripMenuItem AddViewMenuItem(string Text, CheckState state)
        {
            ToolStripMenuItem menuViewItem;
            menuViewItem = new ToolStripMenuItem();

            menuViewItem.Text = Text;
            menuViewItem.CheckState = state;

            WorkItem.UIExtensionSites["ViewMenu"].Add<ToolStripMenuItem>(menuViewItem);
            return menuViewItem;
        }

        protected void RegisterMenuItem(string Text, string[] subItems)
        {
            ToolStripMenuItem newItem = new ToolStripMenuItem();
            newItem.Text = Text;
            // Sub-items are plain text entries with no handlers attached here; a null subItems
            // array throws.
            foreach(string s in subItems)
            {
                ToolStripMenuItem newSubItem = new ToolStripMenuItem();
                newSubItem.Text = s;
                newItem.DropDownItems.Add(newSubItem);
            }
            WorkItem.UIExtensionSites["MainMenu"].Add<ToolStripMenuItem>(newItem);
        }

        protected bool CheckLicense()
        {
            // The cast throws if the "License" state entry holds some type other than
            // InternalLicense.
            return LicensingService.CheckLicense((InternalLicense)WorkItem.RootWorkItem.State["License"]);
        }

        protected bool CheckLicense(LicenseType t)
        {
            return LicensingService.CheckLicense((InternalLicense)WorkItem.RootWorkItem.State["License"],t);
        }

        protected void UpdateStatus(ToolStripItem item,StatusMode s)
        {
            // Any mode other than Add removes the item from the status site.
            if (s == StatusMode.Add) WorkItem.UIExtensionSites["MainStatus"].Add<ToolStripItem>(item);
            else WorkItem.UIExtensionSites["MainStatus"].Remove(item);
        }

        
    }


}
