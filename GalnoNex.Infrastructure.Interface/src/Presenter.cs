using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// The view sets itself as View; the work item that builds the presenter injects WorkItem.
    /// </summary>
    public abstract class Presenter<TView>
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public TView View { get; set; }

        public virtual void OnViewReady()
        {
        }

        /// <summary>
        /// Closes the view in whichever workspace of this work item or its parents shows it.
        /// </summary>
        protected void CloseView()
        {
            for (WorkItem workItem = WorkItem; workItem != null; workItem = workItem.Parent)
            {
                foreach (IWorkspace workspace in workItem.Workspaces)
                    workspace.Close(View);
            }
        }
    }
}
