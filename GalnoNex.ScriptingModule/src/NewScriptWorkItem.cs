/*
 * Shows the script editing view in a given workspace. One view is kept per work item and is
 * replaced by a fresh one when the previous view has been disposed.
 */
using System.Collections.Generic;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Services;
using GalnoNex.Infrastructure.Interface;

namespace GalnoNex.ScriptingModule
{
    public class NewScriptWorkItem : WorkItem
    {
        private NewScriptView _mainView;

        public void Show(IWorkspace parentWorkspace)
        {
            _mainView = _mainView ?? Items.AddNew<NewScriptView>();
            // A disposed view cannot be shown again, so it is removed from Items before a
            // replacement is added.
            if (_mainView.IsDisposed)
            {
                Items.Remove(_mainView);
                _mainView = Items.AddNew<NewScriptView>();
            }
            parentWorkspace.Show(_mainView);
        }
    }
}
