// Stand-in for the Syncfusion.SfTreeView.XForms package (Syncfusion.XForms.TreeView), written
// from the app's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    public enum ExpandActionTarget
    {
        Expander,
        Node
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple,
        Extended
    }

    public enum NodeSizeMode
    {
        None,
        Fixed,
        Dynamic
    }

    public enum AutoExpandMode
    {
        None,
        RootNodesExpanded,
        AllNodesExpanded
    }

    public class NodeExpandedCollapsedEventArgs : EventArgs
    {
        public NodeExpandedCollapsedEventArgs(TreeViewNode node)
        {
            Node = node;
        }

        public TreeViewNode Node { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(TreeViewNode node)
        {
            Node = node;
        }

        public TreeViewNode Node { get; }
    }

    /// <summary>Asks for a node row's height; set Height and Handled to apply it.</summary>
    public class QueryNodeSizeEventArgs : EventArgs
    {
        readonly View view;

        internal QueryNodeSizeEventArgs(TreeViewNode node, View view, double height)
        {
            Node = node;
            this.view = view;
            Height = height;
        }

        public TreeViewNode Node { get; }
        public double Height { get; set; }
        public bool Handled { get; set; }

        /// <summary>The row's requested height, or its measured height when none is requested.</summary>
        public double GetActualNodeHeight()
        {
            if (view.HeightRequest > 0)
            {
                return view.HeightRequest;
            }
            try
            {
                double measured = view.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Height;
                return measured > 0 ? measured : Height;
            }
            catch (Exception)
            {
                // Measuring needs the platform; without one the default height stands.
                return Height;
            }
        }
    }

    /// <summary>
    /// A tree that builds TreeViewNodes over ItemsSource and each item's ChildPropertyName
    /// collection, and shows one row per visible node (roots, and the children of expanded
    /// nodes) created from ItemTemplate (or a DataTemplateSelector), as children of an internal
    /// StackLayout (its Content). A tap on a row (its TapGestureRecognizer, or SendItemTapped)
    /// raises ItemTapped and, with ExpandActionTarget.Node, expands or collapses the node and
    /// raises NodeExpanded / NodeCollapsed. ExpandNode / CollapseNode change the state without
    /// those events.
    /// </summary>
    public class SfTreeView : ContentView, IDisposable
    {
        public static readonly BindableProperty ItemsSourceProperty = CreateNodesProperty(nameof(ItemsSource), typeof(IEnumerable), null);
        public static readonly BindableProperty ChildPropertyNameProperty = CreateNodesProperty(nameof(ChildPropertyName), typeof(string), null);
        public static readonly BindableProperty AutoExpandModeProperty = CreateNodesProperty(nameof(AutoExpandMode), typeof(AutoExpandMode), AutoExpandMode.None);
        public static readonly BindableProperty NotificationSubscriptionModeProperty = CreateNodesProperty(nameof(NotificationSubscriptionMode), typeof(NotificationSubscriptionMode), NotificationSubscriptionMode.None);
        public static readonly BindableProperty ItemTemplateProperty = CreateRowsProperty(nameof(ItemTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty ExpanderTemplateProperty = CreateRowsProperty(nameof(ExpanderTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty ExpanderWidthProperty = CreateRowsProperty(nameof(ExpanderWidth), typeof(double), 30d);
        public static readonly BindableProperty IndentationProperty = CreateRowsProperty(nameof(Indentation), typeof(double), 30d);
        public static readonly BindableProperty NodeSizeModeProperty = CreateRowsProperty(nameof(NodeSizeMode), typeof(NodeSizeMode), NodeSizeMode.Fixed);
        public static readonly BindableProperty ItemHeightProperty = CreateRowsProperty(nameof(ItemHeight), typeof(double), 40d);
        /// <summary>
        /// Nothing in this stub reads this, so expanding and collapsing are never animated, unlike
        /// Syncfusion's tree view, which animates them when it is true.
        /// </summary>
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(SfTreeView), false);
        public static readonly BindableProperty ExpandActionTargetProperty = BindableProperty.Create(nameof(ExpandActionTarget), typeof(ExpandActionTarget), typeof(SfTreeView), ExpandActionTarget.Expander);
        /// <summary>
        /// Nothing in this stub reads this, so no node is ever selected, unlike Syncfusion's tree
        /// view, which selects tapped nodes according to this mode.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfTreeView), SelectionMode.Single);

        /// <summary>
        /// The rows sit in a plain StackLayout with no scrolling of its own, unlike Syncfusion's
        /// tree view, which scrolls its rows.
        /// </summary>
        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        readonly List<INotifyCollectionChanged> watchedCollections = new List<INotifyCollectionChanged>();
        readonly List<INotifyPropertyChanged> watchedItems = new List<INotifyPropertyChanged>();
        bool building;
        bool pending;

        public SfTreeView()
        {
            Content = rows;
            Nodes.CollectionChanged += (s, e) => RefreshView();
        }

        public event EventHandler<NodeExpandedCollapsedEventArgs> NodeExpanded;
        public event EventHandler<NodeExpandedCollapsedEventArgs> NodeCollapsed;
        public event EventHandler<QueryNodeSizeEventArgs> QueryNodeSize;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string ChildPropertyName { get => (string)GetValue(ChildPropertyNameProperty); set => SetValue(ChildPropertyNameProperty, value); }
        public AutoExpandMode AutoExpandMode { get => (AutoExpandMode)GetValue(AutoExpandModeProperty); set => SetValue(AutoExpandModeProperty, value); }
        public NotificationSubscriptionMode NotificationSubscriptionMode { get => (NotificationSubscriptionMode)GetValue(NotificationSubscriptionModeProperty); set => SetValue(NotificationSubscriptionModeProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate ExpanderTemplate { get => (DataTemplate)GetValue(ExpanderTemplateProperty); set => SetValue(ExpanderTemplateProperty, value); }
        public double ExpanderWidth { get => (double)GetValue(ExpanderWidthProperty); set => SetValue(ExpanderWidthProperty, value); }
        public double Indentation { get => (double)GetValue(IndentationProperty); set => SetValue(IndentationProperty, value); }
        public NodeSizeMode NodeSizeMode { get => (NodeSizeMode)GetValue(NodeSizeModeProperty); set => SetValue(NodeSizeModeProperty, value); }
        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public ExpandActionTarget ExpandActionTarget { get => (ExpandActionTarget)GetValue(ExpandActionTargetProperty); set => SetValue(ExpandActionTargetProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        /// <summary>The root nodes.</summary>
        public TreeViewNodeCollection Nodes { get; } = new TreeViewNodeCollection();

        /// <summary>Device stand-in hook: a tap on the row of the node whose Content is item.</summary>
        public void SendItemTapped(object item)
        {
            var node = FindNode(Nodes, item);
            if (node == null)
            {
                return;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(node));
            // With the default ExpandActionTarget.Expander, a tap never expands or collapses here,
            // because the expander view has no tap of its own. In Syncfusion's tree view, a tap on
            // the expander toggles the node.
            if (ExpandActionTarget == ExpandActionTarget.Node && node.HasChildNodes)
            {
                if (node.IsExpanded)
                {
                    CollapseNode(node);
                    NodeCollapsed?.Invoke(this, new NodeExpandedCollapsedEventArgs(node));
                }
                else
                {
                    ExpandNode(node);
                    NodeExpanded?.Invoke(this, new NodeExpandedCollapsedEventArgs(node));
                }
            }
        }

        public void ExpandNode(TreeViewNode node)
        {
            SetExpanded(node, true);
        }

        public void CollapseNode(TreeViewNode node)
        {
            SetExpanded(node, false);
        }

        /// <summary>Expands the nodes of one level (0 = roots); -1 expands every level.</summary>
        public void ExpandNodes(int level)
        {
            SetLevel(Nodes, level, true);
        }

        /// <summary>Collapses the nodes of one level (0 = roots); -1 collapses every level.</summary>
        public void CollapseNodes(int level)
        {
            SetLevel(Nodes, level, false);
        }

        public void ExpandAll()
        {
            ExpandNodes(-1);
        }

        /// <summary>Every row is always present here, so there is nothing to scroll.</summary>
        public void BringIntoView(TreeViewNode node, bool disableAnimation = false, bool canExpand = false)
        {
            if (canExpand)
            {
                for (var parent = node?.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    SetExpanded(parent, true);
                }
            }
        }

        /// <summary>Creates the rows again from the current nodes.</summary>
        public void RefreshView(bool canReuse = false)
        {
            RefreshView();
        }

        public void Dispose()
        {
            Unwatch();
            Nodes.Clear();
            rows.Children.Clear();
        }

        static BindableProperty CreateNodesProperty(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(SfTreeView), defaultValue,
                propertyChanged: (b, o, n) => ((SfTreeView)b).BuildNodes());
        }

        static BindableProperty CreateRowsProperty(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(SfTreeView), defaultValue,
                propertyChanged: (b, o, n) => ((SfTreeView)b).RefreshView());
        }

        static TreeViewNode FindNode(IEnumerable<TreeViewNode> nodes, object content)
        {
            foreach (var node in nodes)
            {
                if (Equals(node.Content, content))
                {
                    return node;
                }
                var found = FindNode(node.ChildNodes, content);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        void SetExpanded(TreeViewNode node, bool expanded)
        {
            if (node != null && node.IsExpanded != expanded)
            {
                node.IsExpanded = expanded;
                RefreshView();
            }
        }

        void SetLevel(IEnumerable<TreeViewNode> nodes, int level, bool expanded)
        {
            foreach (var node in nodes)
            {
                if (level < 0 || node.Level == level)
                {
                    node.IsExpanded = expanded;
                }
                if (level < 0 || node.Level < level)
                {
                    SetLevel(node.ChildNodes, level, expanded);
                }
            }
            RefreshView();
        }

        /// <summary>
        /// Builds the nodes from ItemsSource again, keeping the expanded state of items already
        /// shown, and watches the collections (and, with PropertyChange, the child property).
        /// </summary>
        void BuildNodes()
        {
            var expanded = new Dictionary<object, bool>();
            Remember(Nodes, expanded);
            Unwatch();
            var roots = new List<TreeViewNode>();
            if (ItemsSource != null)
            {
                Watch(ItemsSource);
                foreach (var item in ItemsSource)
                {
                    roots.Add(MakeNode(item, 0, expanded));
                }
            }
            bool wasBuilding = building;
            building = true;
            Nodes.Clear();
            foreach (var node in roots)
            {
                Nodes.Add(node);
            }
            building = wasBuilding;
            RefreshView();
        }

        void Remember(IEnumerable<TreeViewNode> nodes, Dictionary<object, bool> expanded)
        {
            foreach (var node in nodes)
            {
                if (node.Content != null)
                {
                    expanded[node.Content] = node.IsExpanded;
                }
                Remember(node.ChildNodes, expanded);
            }
        }

        TreeViewNode MakeNode(object item, int level, Dictionary<object, bool> expanded)
        {
            var node = new TreeViewNode { Content = item, Level = level };
            if (item != null && expanded.TryGetValue(item, out bool wasExpanded))
            {
                node.IsExpanded = wasExpanded;
            }
            else
            {
                node.IsExpanded = AutoExpandMode == AutoExpandMode.AllNodesExpanded
                    || (AutoExpandMode == AutoExpandMode.RootNodesExpanded && level == 0);
            }
            if (item is INotifyPropertyChanged notifier && NotificationSubscriptionMode.HasFlag(NotificationSubscriptionMode.PropertyChange))
            {
                notifier.PropertyChanged += OnItemPropertyChanged;
                watchedItems.Add(notifier);
            }
            if (item != null && !string.IsNullOrEmpty(ChildPropertyName)
                && item.GetType().GetRuntimeProperty(ChildPropertyName)?.GetValue(item) is IEnumerable children)
            {
                Watch(children);
                foreach (var child in children)
                {
                    node.ChildNodes.Add(MakeNode(child, level + 1, expanded));
                }
            }
            node.ChildNodes.CollectionChanged += (s, e) => RefreshView();
            return node;
        }

        void Watch(IEnumerable collection)
        {
            if (collection is INotifyCollectionChanged notifier && NotificationSubscriptionMode.HasFlag(NotificationSubscriptionMode.CollectionChange))
            {
                notifier.CollectionChanged += OnCollectionChanged;
                watchedCollections.Add(notifier);
            }
        }

        void Unwatch()
        {
            foreach (var collection in watchedCollections)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }
            foreach (var item in watchedItems)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
            watchedCollections.Clear();
            watchedItems.Clear();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildNodes();
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ChildPropertyName)
            {
                BuildNodes();
            }
        }

        /// <summary>
        /// Creates the rows of the visible nodes again. QueryNodeSize handlers may expand or
        /// collapse nodes while the rows are made; the rows are then made once more.
        /// </summary>
        void RefreshView()
        {
            if (building)
            {
                pending = true;
                return;
            }
            building = true;
            try
            {
                int passes = 0;
                do
                {
                    pending = false;
                    rows.Children.Clear();
                    AddRows(Nodes);
                }
                while (pending && ++passes < 10);
            }
            finally
            {
                building = false;
            }
        }

        void AddRows(IEnumerable<TreeViewNode> nodes)
        {
            // Every visible node gets a new row each time in this stub, unlike Syncfusion's tree
            // view, which virtualizes its rows and creates views only for the nodes in view.
            foreach (var node in nodes.ToList())
            {
                var view = CreateRow(node);
                rows.Children.Add(view);
                if (NodeSizeMode != NodeSizeMode.None)
                {
                    var args = new QueryNodeSizeEventArgs(node, view, ItemHeight);
                    QueryNodeSize?.Invoke(this, args);
                    if (args.Handled && args.Height > 0)
                    {
                        view.HeightRequest = args.Height;
                    }
                }
                if (node.IsExpanded)
                {
                    AddRows(node.ChildNodes);
                }
            }
        }

        View CreateRow(TreeViewNode node)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(node.Content, this);
            }
            var content = template?.CreateContent();
            var itemView = content as View ?? (content as ViewCell)?.View ?? new Label { Text = node.Content?.ToString() };
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(node.Level * Indentation, 0, 0, 0),
                BindingContext = node.Content
            };
            // With no ExpanderTemplate, this stub shows no expander at all, unlike Syncfusion's
            // tree view, which draws its own expander icon.
            if (ExpanderTemplate != null && ExpanderWidth > 0)
            {
                var expander = ExpanderTemplate.CreateContent() as View;
                if (expander != null)
                {
                    expander.WidthRequest = ExpanderWidth;
                    row.Children.Add(expander);
                }
            }
            row.Children.Add(itemView);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SendItemTapped(node.Content);
            row.GestureRecognizers.Add(tap);
            return row;
        }
    }
}
