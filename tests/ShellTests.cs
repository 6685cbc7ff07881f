/*
 * Starts the shell on a bare form and checks the Scripts panel it docks: its placement, its
 * toolbar buttons, and the View menu item that shows and hides it. It also checks how saving or
 * removing a script changes both the panel's list and the module's Scripts state. Program.Start
 * returns the root work item, whose single child is the scripting module, and through that module
 * the test reaches the new-script work item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalnoNex.Infrastructure.Interface;
using GalnoNex.ScriptingModule;
using GalnoNex.Shell;
using Microsoft.Practices.CompositeUI;
using Xunit;

namespace GalnoNex.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// Finds a toolbar button by its text. Single throws unless the panel has exactly one
        /// toolbar with exactly one such button.
        /// </summary>
        private static ToolStripItem Button(ListDockableWindow panel, string text) =>
            panel.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(item => item.Text == text);

        [Fact]
        public void StartDocksTheScriptsPanelAndTheViewMenuTogglesIt()
        {
            using (Form form = new Form())
            {
                Program.Start(form);
                ListDockableWindow panel = form.Controls.OfType<ListDockableWindow>().Single();
                // The first item under View is the Scripts toggle.
                ToolStripMenuItem scripts = (ToolStripMenuItem)form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(item => item.Text == "View").DropDownItems[0];
                Assert.Equal(("Scripts", DockStyle.Right, true, true), (panel.Text, panel.Dock, panel.LayoutSystem.Collapsed, panel.IsDocked));
                Assert.Equal(("Scripts", true), (scripts.Text, scripts.Checked));
                Assert.Equal(new[] { "New", "Edit", "Remove", "Refresh" }, panel.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Select(item => item.Text));

                // Each click flips both the panel's docking and the menu check mark.
                scripts.PerformClick();
                Assert.False(panel.IsDocked || scripts.Checked);
                scripts.PerformClick();
                Assert.True(panel.IsDocked && scripts.Checked);

                // Closing the panel itself also clears the menu check.
                panel.Close();
                Assert.False(panel.IsDocked || scripts.Checked);
            }
        }

        [Fact]
        public void SavedScriptsAppearInThePanelAndRemoveDropsThem()
        {
            using (Form form = new Form())
            {
                WorkItem module = Program.Start(form).WorkItems.Single();
                ListDockableWindow panel = form.Controls.OfType<ListDockableWindow>().Single();
                ListBox list = panel.Controls.OfType<ListBox>().Single();

                // New opens a "New Script" window and adds a NewScriptWorkItem under the module.
                // Saving through its presenter lists the script in the panel and removes that work
                // item.
                Button(panel, "New").PerformClick();
                NewScriptWorkItem adding = (NewScriptWorkItem)module.WorkItems.Single();
                Form window = Application.OpenForms.Cast<Form>().Single(open => open.Text == "New Script");
                adding.Items.OfType<NewScriptViewPresenter>().Single().SaveScript(new Script { Name = "Pump" }, window);
                Assert.Equal(new[] { "Pump" }, list.Items.Cast<Script>().Select(script => script.Name));
                Assert.Empty(module.WorkItems);

                // Remove deletes the selected script from both the list box and the module's
                // Scripts state.
                list.SelectedIndex = 0;
                Button(panel, "Remove").PerformClick();
                Assert.Empty(list.Items);
                Assert.Empty((List<Script>)module.State["Scripts"]);
            }
        }
    }
}
