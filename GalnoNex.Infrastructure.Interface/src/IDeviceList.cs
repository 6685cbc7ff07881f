/*
 * Device list with lookups by Name and by WorkItemIdentifier.
 */
using System.Collections.Generic;

namespace GalnoNex.Infrastructure.Interface
{
    public class IDeviceList : List<IDevice>
    {
        public IDeviceList() : base() { }
        public IDeviceList(IEnumerable<IDevice> collection) : base()
        {
            foreach (IDevice d in collection)
                Add(d);
        }

        /// <summary>
        /// Find returns the first match in list order, or null if none matches, so a duplicate name
        /// hides any later entry.
        /// </summary>
        public IDevice FindByName(string Name)
        {
            return this.Find(delegate(IDevice t) { return t.Name == Name; });
        }

        public IDevice FindByWorkItemIdentifier(string Identifier)
        {
            return this.Find(delegate(IDevice t) { return t.WorkItemIdentifier == Identifier; });
        }


    }
}
