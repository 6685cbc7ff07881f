/*
 * Main builds the main form and calls Start before Application.Run. Start registers the form's
 * strips, a docking adapter and a window workspace on the root work item under fixed names, and
 * stores the device list in its State. It then creates a child work item and builds
 * ModuleController inside it. A child looks up any site or workspace it lacks in its parents, so
 * the module reaches these by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GalnoNex.Devices.Simulated;
using GalnoNex.Infrastructure.Interface;
using GalnoNex.ScriptingModule;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.CompositeUI.WinForms;

namespace GalnoNex.Shell
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Form mainForm = new Form { Text = "GalnoNex", ClientSize = new Size(900, 600) };
            Start(mainForm);
            Application.Run(mainForm);
        }

        /// <summary>
        /// Gives the main form its menu and status strips, joins the root work item to them, and
        /// starts the scripting module in a work item of its own.
        /// </summary>
        public static WorkItem Start(Form mainForm)
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem viewMenu = new ToolStripMenuItem("View");
            menu.Items.Add(viewMenu);
            StatusStrip status = new StatusStrip();
            // MenuStrip docks at the top and StatusStrip at the bottom; both must be on the form
            // before any window comes through DockingSite.
            mainForm.Controls.Add(menu);
            mainForm.Controls.Add(status);
            mainForm.MainMenuStrip = menu;

            WorkItem root = new WorkItem();
            root.UIExtensionSites.RegisterSite("MainMenu", menu);
            root.UIExtensionSites.RegisterSite("ViewMenu", viewMenu);
            root.UIExtensionSites.RegisterSite("MainStatus", status);
            // Windows added to this site are docked into the main form itself, not opened in forms
            // of their own.
            root.UIExtensionSites.RegisterSite("WindowManager", new DockingSite(mainForm));
            root.Workspaces.Add(new WindowWorkspace(mainForm), "WindowWorkspace");
            // Two simulated instruments stand in for hardware; the key "Devices" is the only place
            // they are kept.
            root.State["Devices"] = new List<IDevice> { new SimulatedInstrument("Flow A", "A@3"), new SimulatedInstrument("Flow B", "B@4") };
            // Building the controller through the child's Items injects the child, not the root,
            // as its WorkItem, and then Run starts it.
            root.WorkItems.AddNew<WorkItem>().Items.AddNew<ModuleController>().Run();
            return root;
        }

        /// <summary>
        /// Puts each dockable window in the main form, inside its menu and status strips.
        /// </summary>
        private class DockingSite : IUIElementAdapter
        {
            private Form _form;

            public DockingSite(Form form)
            {
                _form = form;
            }

            public object Add(object uiElement)
            {
                Control window = (Control)uiElement;
                _form.Controls.Add(window);
                // Brought to front, the window is docked after the strips, so a Fill-docked window
                // takes only the space between them.
                window.BringToFront();
                return window;
            }

            public void Remove(object uiElement)
            {
                _form.Controls.Remove((Control)uiElement);
            }
        }
    }
}
