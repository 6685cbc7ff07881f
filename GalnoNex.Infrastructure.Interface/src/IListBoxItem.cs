using System.Drawing;
using System.Runtime.Serialization;

namespace GalnoNex.Infrastructure.Interface
{
    /// <summary>
    /// An entry of a ListDockableWindow, drawn with its icon and name.
    /// </summary>
    public interface IListBoxItem
    {
        string Name { get; set; }
        Image Icon { get; set; }
        string WorkItemIdentifier { get; }
        bool IsOnline { get; }
    }

    [DataContract]
    public class ListBoxItem : IListBoxItem
    {
        public virtual string Name { get; set; }
        public virtual Image Icon { get; set; }
        public virtual string WorkItemIdentifier { get; set; }
        public virtual bool IsOnline => true;
    }
}
