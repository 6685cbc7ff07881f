// Stand-in for the Composite UI Application Block (CAB), which no registry serves. Written from
// this project's callers: work items with their items, state, child work items, workspaces and
// UI extension sites, and the build-up that injects [ServiceDependency] and [CreateNew]
// properties and joins published events to their subscribers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;

namespace Microsoft.Practices.CompositeUI
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ServiceDependencyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class CreateNewAttribute : Attribute { }

    public class WorkItem : IDisposable
    {
        public event EventHandler Terminating;

        public WorkItem()
        {
            Items = new ManagedObjectCollection(this);
            WorkItems = new WorkItemCollection(this);
            Workspaces = new WorkspaceCollection(this);
            UIExtensionSites = new UIExtensionSiteCollection(this);
        }

        public string ID { get; set; } = Guid.NewGuid().ToString();
        public WorkItem Parent { get; internal set; }
        public WorkItem RootWorkItem => Parent == null ? this : Parent.RootWorkItem;
        public ManagedObjectCollection Items { get; }
        public StateCollection State { get; } = new StateCollection();
        public WorkItemCollection WorkItems { get; }
        public WorkspaceCollection Workspaces { get; }
        public UIExtensionSiteCollection UIExtensionSites { get; }
        internal EventBrokerService EventBroker { get; } = new EventBrokerService();

        /// <summary>
        /// Raises Terminating, terminates the child work items and leaves the parent.
        /// </summary>
        public void Terminate()
        {
            Terminating?.Invoke(this, EventArgs.Empty);
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            foreach (WorkItem child in WorkItems.ToList())
                child.Terminate();
            foreach (object item in Items.ToList())
                Items.Remove(item);
            Parent?.WorkItems.Remove(this);
        }
    }

    public class StateCollection
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// A key that was never set reads as null.
        /// </summary>
        public object this[string key]
        {
            get { return _values.TryGetValue(key, out object value) ? value : null; }
            set { _values[key] = value; }
        }
    }

    public class ManagedObjectCollection : IEnumerable<object>
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        internal ManagedObjectCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public object this[string id] => _items.TryGetValue(id, out object item) ? item : null;

        public T AddNew<T>()
        {
            return (T)AddNew(typeof(T));
        }

        internal object AddNew(Type type)
        {
            object item = Activator.CreateInstance(type);
            _items.Add(Guid.NewGuid().ToString(), item);
            ObjectBuilder.BuildUp(_owner, item);
            return item;
        }

        public void Remove(object item)
        {
            foreach (string id in _items.Where(pair => pair.Value == item).Select(pair => pair.Key).ToList())
                _items.Remove(id);
            _owner.RootWorkItem.EventBroker.Unregister(item);
        }

        public IEnumerator<object> GetEnumerator() => _items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly WorkItem _owner;
        private readonly List<WorkItem> _children = new List<WorkItem>();

        internal WorkItemCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public T AddNew<T>() where T : WorkItem, new()
        {
            // In this stub a child work item is only linked to its parent; it gets no build-up, so
            // its own [ServiceDependency] and event attributes are not processed, unlike CAB,
            // which builds up the new child.
            T child = new T { Parent = _owner };
            _children.Add(child);
            return child;
        }

        internal void Remove(WorkItem child) => _children.Remove(child);

        public IEnumerator<WorkItem> GetEnumerator() => _children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A name that this work item lacks is looked up in its parents.
    /// </summary>
    public class WorkspaceCollection : IEnumerable<IWorkspace>
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<string, IWorkspace> _workspaces = new Dictionary<string, IWorkspace>();

        internal WorkspaceCollection(WorkItem owner)
        {
            _owner = owner;
        }

        public void Add(IWorkspace workspace, string name) => _workspaces.Add(name, workspace);

        public IWorkspace this[string name] =>
            _workspaces.TryGetValue(name, out IWorkspace workspace) ? workspace : _owner.Parent?.Workspaces[name];

        public IEnumerator<IWorkspace> GetEnumerator() => _workspaces.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A site that this work item lacks is looked up in its parents.
    /// </summary>
    public class UIExtensionSiteCollection
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        internal UIExtensionSiteCollection(WorkItem owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Takes an IUIElementAdapter, or a ToolStrip or menu item whose items the site fills.
        /// </summary>
        public void RegisterSite(string siteName, object uiElement)
        {
            _sites.Add(siteName, new UIExtensionSite(uiElement as IUIElementAdapter ?? new ToolStripItemCollectionAdapter(uiElement)));
        }

        public UIExtensionSite this[string siteName] =>
            _sites.TryGetValue(siteName, out UIExtensionSite site) ? site
            : _owner.Parent?.UIExtensionSites[siteName] ?? throw new KeyNotFoundException("No UI extension site " + siteName);
    }

    public class UIExtensionSite
    {
        private readonly IUIElementAdapter _adapter;

        internal UIExtensionSite(IUIElementAdapter adapter)
        {
            _adapter = adapter;
        }

        public T Add<T>(T uiElement)
        {
            return (T)_adapter.Add(uiElement);
        }

        public void Remove(object uiElement)
        {
            _adapter.Remove(uiElement);
        }
    }
}
