/*
 * Runs the view that creates or edits a script. The script being edited is read from this work
 * item's "TargetScript" state, where null means a new script. Saving puts the script into the
 * parent work item's "Scripts" list, raises the global RefreshItems event, and then tears the view
 * down. The view also gets its choices from here. Scriptable classes and their method names are
 * found by reflection over the loaded assemblies. Devices come from the root work item's "Devices"
 * state list.
 */
using System;
using System.Collections.Generic;
using GalnoNex.Infrastructure.Interface;
using Microsoft.Practices.CompositeUI.SmartParts;
using System.Security.Permissions;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.WinForms;

namespace GalnoNex.ScriptingModule
{
    public class NewScriptViewPresenter : Presenter<INewScriptView>
    {
        public override void OnViewReady()
        {
            base.OnViewReady();
        }

        public void OnCloseView()
        {
            base.CloseView();
        }

        /// <summary>
        /// Published with global scope, so subscribers anywhere in the application hear it after
        /// each save; the payload string is always empty.
        /// </summary>
        [EventPublication("RefreshItems", PublicationScope.Global)]
        public event EventHandler<Microsoft.Practices.CompositeUI.Utility.DataEventArgs<string>>  RefreshItems;

        #region Methods

        //***********************
        //User Presenter methods
        //***********************

        public void SaveScript(Script s,Form owner)
        {
            // A non-null target means an edit, so the old entry is removed before the new one is
            // added; without this an edit would leave both entries in the list. The saved script
            // is appended at the end.
            Script target = (Script)this.WorkItem.State["TargetScript"];
            if (target!=null)
                ((List<Script>)this.WorkItem.Parent.State["Scripts"]).Remove(target);

            ((List<Script>)this.WorkItem.Parent.State["Scripts"]).Add(s);

            if (RefreshItems != null)
                RefreshItems(this, new Microsoft.Practices.CompositeUI.Utility.DataEventArgs<string>(""));

            // Teardown order is view, then work item, then the owner form; a null owner is allowed
            // and simply skipped.
            CloseView();
            WorkItem.Terminate();
            if (owner != null)
                owner.Close();
        }

        public List<string> GetMethods(Type t)
        {
            try
            {
                // The type needs a parameterless constructor and must implement
                // IScriptableObjects. Any failure, such as a failed cast or a throwing
                // constructor, shows the exception text in a message box and returns null, so
                // callers must handle null.
                IScriptableObjects obj = (IScriptableObjects)Activator.CreateInstance(t);
                List<String> ret = new List<string>();

                foreach (MethodInfo m in obj.ScriptableMethods)
                {
                    ret.Add(m.Name);
                }

                return ret;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }

        //Get scriptable object types from assemblies
        public List<KeyValuePair<Assembly,Type>> GetScriptableObjects()
        {

            // Each matching class appears once, paired with the assembly it was found in. The
            // interface is matched by its full name rather than by type identity.
            List<KeyValuePair<Assembly,Type>> ret = new List<KeyValuePair<Assembly, Type>>();
            //loop through all currently loaded assemblies
            //This might be very expensive query!
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly current in assemblies)
            {
                Type[] types;
                try
                {
                    types = current.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The types that did load are still searched; the others are null here.
                    types = ex.Types;
                }
                foreach (System.Type t in types)
                {
                    // IsClass leaves out interfaces and structs, so the IScriptableObjects
                    // interface itself is never returned.
                    if (t != null && t.IsClass)
                        if (t.GetInterface("GalnoNex.Infrastructure.Interface.IScriptableObjects") != null)
                        {
                            ret.Add(new KeyValuePair<Assembly,Type>(current,t));
                        }
                }
            }

            return ret;
        }

        public Script GetTargetScript()
        {
            return (Script)this.WorkItem.State["TargetScript"];
        }

        public List<IDevice> GetDevices()
        {
            // The list object stored in root state is returned as is, so changes made by callers
            // alter the shared device list.
            return (List<IDevice>)this.WorkItem.RootWorkItem.State["Devices"];
        }

        public IDevice FindDevice(string workItemIdentifier)
        {
            // Builds a new IDeviceList wrapper over the root device list on each call, then looks
            // the device up by its work item identifier.
            IDeviceList devices = new IDeviceList((List<IDevice>)this.WorkItem.RootWorkItem.State["Devices"]);
            return devices.FindByWorkItemIdentifier(workItemIdentifier);
        }

        public List<KeyValuePair<string, string>> GetRegisteredObjects()
        {
            List<KeyValuePair<string, string>> ret = new List<KeyValuePair<string, string>>();

            List<IDevice> items = (List<IDevice>)this.WorkItem.RootWorkItem.State["Devices"];

            //get list of registered device managers and devices
            foreach (IDevice d in items)
            {
                // '@' becomes '_' so the identifier matches the form Script.FindCommand writes
                // into generated code; for example "dev@1" becomes "dev_1".
                ret.Add(new KeyValuePair<string, string>(d.Name, d.WorkItemIdentifier.Replace('@', '_')));
            }

            return ret;
        }

        public string TranslateCommand(string device, string command)
        {
            return "";
        }

        #endregion

        #region ISmartPartInitializer Members

        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // A WindowSmartPartInfo gets a fixed 500x500 size and the script icon. Any other info
            // type is created through Activator, so it needs a parameterless constructor, and it
            // gets only a title and description. When editing, a script named "Warmup" gives "Edit
            // Script - Warmup"; otherwise the text is "New Script".
            Script sc = (Script)this.WorkItem.State["TargetScript"];

            if (smartPartInfoType == typeof(WindowSmartPartInfo))
            {
                WindowSmartPartInfo info = new WindowSmartPartInfo();
                info.Width = 500;
                info.Height = 500;
                info.Icon = Properties.Resources.script1;
                if (sc!=null)
                {
                    info.Title = "Edit Script - " + sc.Name;
                    info.Description = "Edit Script - " + sc.Name;
                }
                else
                {
                    info.Title = "New Script";
                    info.Description = "New Script";
                }
                return info;
            }
            else
            {
                ISmartPartInfo info = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
                if (sc != null)
                {
                    info.Title = "Edit Script - " + sc.Name;
                    info.Description = "Edit Script - " + sc.Name;
                }
                else
                {
                    info.Title = "New Script";
                    info.Description = "New Script";
                }
                return info;
            }
        }

        #endregion
    }
}
