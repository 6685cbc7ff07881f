using Microsoft.Practices.CompositeUI;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// Runs a module inside the work item that builds it.
    /// </summary>
    public abstract class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public virtual void Run()
        {
        }
    }
}
