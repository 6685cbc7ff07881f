/*
 * Feeds the base list panel with scripts kept in the module work item's shared state, and answers
 * its add, edit and double-click events by opening new child work items in the window workspace.
 * Run and each refresh call CreateAndPopulateItems, so the stored list is reused rather than
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using GalnoNex.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI;

namespace GalnoNex.ScriptingModule
{
    /// <summary>
    /// The scripting module's start: the "Scripts" panel lists the module work item's
    /// State["Scripts"]. New and Edit open a NewScriptWorkItem, a double-click opens the script's
    /// window; all show in the "WindowWorkspace".
    /// </summary>
    public class ModuleController : BasicModuleController<Script>
    {
        public ModuleController() : base("Scripts", "ScriptingModule")
        {
            WindowTitle = "Scripts";
            WindowIcon = Properties.Resources.script;
            WindowId = new Guid("5b0f3c8e-2a47-4d6b-9a51-7c1e2f4d8a90");
        }

        protected override void CreateAndPopulateItems()
        {
            // The list is created only when missing, so a refresh keeps the scripts already
            // stored.
            if (WorkItem.State["Scripts"] == null)
                WorkItem.State["Scripts"] = new List<Script>();
            // Items is the same list object as the state entry, so a removal in the base
            // controller also removes the script from State["Scripts"].
            Items = (List<Script>)WorkItem.State["Scripts"];
        }

        protected override void OnItemAdding()
        {
            WorkItem.WorkItems.AddNew<NewScriptWorkItem>().Show(WorkItem.Workspaces["WindowWorkspace"]);
        }

        protected override void OnItemEditing(Script item)
        {
            NewScriptWorkItem editing = WorkItem.WorkItems.AddNew<NewScriptWorkItem>();
            // Only editing sets TargetScript; OnItemAdding leaves it unset.
            editing.State["TargetScript"] = item;
            editing.Show(WorkItem.Workspaces["WindowWorkspace"]);
        }

        protected override void OnItemSelected(Script item)
        {
            // Each double-click adds a new child work item, so the script is set in that child's
            // state before its ScriptView is created.
            WorkItem scriptWorkItem = WorkItem.WorkItems.AddNew<WorkItem>();
            scriptWorkItem.State["Script"] = item;
            WorkItem.Workspaces["WindowWorkspace"].Show(scriptWorkItem.Items.AddNew<ScriptView>());
        }
    }
}
