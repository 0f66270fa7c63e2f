// Stand-in for the Syncfusion.SfTreeView.XForms package (Syncfusion.TreeView.Engine), written
// from the app's callers.
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.TreeView.Engine
{
    [System.Flags]
    public enum NotificationSubscriptionMode
    {
        None = 0,
        CollectionChange = 1,
        PropertyChange = 2
    }

    /// <summary>One node of a tree view: its data item (Content), parent, children and state.</summary>
    public class TreeViewNode
    {
        public TreeViewNode()
        {
            ChildNodes = new TreeViewNodeCollection(this);
        }

        public object Content { get; set; }
        public TreeViewNode ParentNode { get; internal set; }
        public TreeViewNodeCollection ChildNodes { get; }
        public bool HasChildNodes => ChildNodes.Count > 0;
        public bool IsExpanded { get; internal set; }
        public int Level { get; internal set; }
    }

    /// <summary>The child nodes of a node (or the root nodes of a tree view).</summary>
    public class TreeViewNodeCollection : ObservableCollection<TreeViewNode>
    {
        readonly TreeViewNode owner;

        public TreeViewNodeCollection()
        {
        }

        internal TreeViewNodeCollection(TreeViewNode owner)
        {
            this.owner = owner;
        }

        /// <summary>The node whose Content is the given item, or null.</summary>
        public TreeViewNode GetNode(object content)
        {
            return this.FirstOrDefault(n => Equals(n.Content, content));
        }

        protected override void InsertItem(int index, TreeViewNode item)
        {
            item.ParentNode = owner;
            base.InsertItem(index, item);
        }
    }
}
