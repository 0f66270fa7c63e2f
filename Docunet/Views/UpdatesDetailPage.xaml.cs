/*
 * Shows a hierarchical tree of update groups and documents, alongside an update history list, and
 * keeps the tree in step with the view model through Prism event aggregator messages. Each
 * appearance may rebuild the view model and tree view, then subscribes handlers, attaches to the
 * updates service and publishes a filter request. Each disappearance undoes these steps, disposes
 * the tree view and clears the binding context, so the next appearance starts over. A removal
 * message carries a path from a top-level group down to the target node, and the page walks that
 * path and then prunes any ancestors left empty.
 */
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Docunet.Internal;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;
using Prism.Navigation;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        public UpdatesDetailPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Each group cell is built by a fresh loader that receives this page as its parent
            // value.
            HUpdatesDataSelector.UpdateGroupTemplate = new DataTemplate(() => new UpdateTreeGroupTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate());
            // The item template is built from the page's LoadDataTemplate method group, which runs
            // each time a cell is created.
            HUpdatesDataSelector.UpdateItemTemplate = new DataTemplate(LoadDataTemplate);
            UpdateHistoryListView.ItemTemplate = new DataTemplate(() => new UpdateHistoryItemTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate());
            UpdatesTreeView.RefreshView(false);
            // Only iPhones are locked to portrait, through the platform orientation handler.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone) {
                DependencyService.Get<IOrientationHandler>().ForcePortrait();
            }
        }

        /// <summary>
        /// Null whenever the binding context is some other type or has been cleared by Destroy.
        /// </summary>
        public UpdatesDetailPageViewModel UpdatesDetailPageViewModel => BindingContext as UpdatesDetailPageViewModel;


        /// <summary>
        /// Called from OnDisappearing, so the accessor above returns null until OnAppearing wires a
        /// new view model.
        /// </summary>
        public void Destroy()
        {
            (BindingContext as IDestructible)?.Destroy();
            BindingContext = null;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Sizes arriving before the view model is wired, or after it is destroyed, are
            // dropped.
            if (UpdatesDetailPageViewModel != null)
            {
                UpdatesDetailPageViewModel.PageWidth = width;
                UpdatesDetailPageViewModel.PageHeight = height;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // False leaves the back press unhandled, so the default navigation runs.
            return false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // After a previous disappearance the context is null, so Prism resolves a new view
            // model. The tree view is rebuilt only when OnDisappearing has nulled it.
            if (UpdatesDetailPageViewModel == null) {
                ViewModelLocationProvider.AutoWireViewModelChanged(this, (v, vm) =>
                {
                    BindingContext = vm;
                    if (UpdatesTreeView == null)
                        RecreateUpdatesTreeView();
                });
            }
            // These subscriptions pair with the unsubscriptions in OnDisappearing, so handlers are
            // not registered twice across repeated appearances.
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<RemoveUpdateNodeEvent>()
                .Subscribe(RemoveNode);
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<NewGenDeviceEvent>().Subscribe(HandleNewGenDevice);
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<RefreshGroupHeadersEvent>().Subscribe(HandleRefreshGroupHeaders);
            UpdatesDetailPageViewModel?.AttachToUpdatesService();
            // The filter event is published after attaching, so the service is connected when the
            // filter is applied.
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<UpdateFilterEvent>().Publish();
            if (ViewModelBase.OverideTopPadding) {
                DetailContainer.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);
            }


        }

        /// <summary>
        /// Handlers are unsubscribed before the tree view is disposed, so no event reaches a
        /// disposed control. Nulling the field makes the auto-wire callback rebuild the tree view
        /// on the next appearance.
        /// </summary>
        protected override void OnDisappearing()
        {
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<RemoveUpdateNodeEvent>()
                .Unsubscribe(RemoveNode);
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<NewGenDeviceEvent>().Unsubscribe(HandleNewGenDevice);
            UpdatesDetailPageViewModel?.EventAggregator.GetEvent<RefreshGroupHeadersEvent>().Unsubscribe(HandleRefreshGroupHeaders);
            UpdatesDetailPageViewModel.DetachFromUpdateService();
            UpdatesTreeViewGrid.Children.Remove(UpdatesTreeView);
            UpdatesTreeView.Dispose();
            UpdatesTreeView = null;

            Destroy();
            base.OnDisappearing();
        }

        /// <summary>
        /// Extra height added to the 50-unit bottom row.
        /// </summary>
        private int bottomBarSizeToIncrease;

        /// <summary>
        /// Row index 2 is replaced, e.g. 50 + 33 = 83 on a phone or 50 + 15 = 65 on a tablet. Other
        /// idioms keep the existing row.
        /// </summary>
        private void HandleNewGenDevice() {
            if (Device.Idiom == TargetIdiom.Phone) {
                bottomBarSizeToIncrease = 33;
                DetailContainer.RowDefinitions[2] = new RowDefinition() {Height = 50 + bottomBarSizeToIncrease};
            }
            else if (Device.Idiom == TargetIdiom.Tablet) {
                bottomBarSizeToIncrease = 15;
                DetailContainer.RowDefinitions[2] = new RowDefinition() {Height = 50 + bottomBarSizeToIncrease};
            }
        }

        /// <summary>
        /// Scans only the given level, not descendants. Documents match on Code and RevisionId,
        /// group documents on Name and SortKey, and a node whose content type differs from the
        /// target never matches. Returns null when nothing matches.
        /// </summary>
        private TreeViewNode FindNode(TreeViewNodeCollection nodes,IHGroupResponse hGroupResponse)
        {
            foreach (var node in nodes)
            {
                if (node.Content is HDocumentResponse document)
                {
                    if (hGroupResponse is HDocumentResponse docResponse)
                    {
                        if (document.Code.Equals(docResponse.Code) && document.RevisionId.Equals(docResponse.RevisionId))
                            return node;
                    }
                }
                else if (node.Content is HGroupDocumentResponse groupDoc)
                {
                    if (hGroupResponse is HGroupDocumentResponse groupDocResponse)
                    {
                        if (groupDoc.Name.Equals(groupDocResponse.Name) && groupDoc.SortKey.Equals(groupDocResponse.SortKey))
                            return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Consumes the caller's list from the front. For path [A, G, D], top-level A matches and
        /// leaves [G, D]. G is found under A, and the count is 2, so the loop breaks. G is then
        /// dropped, leaving [D] for FollowPath. For path [A, D], D is removed straight from A
        /// without pruning.
        /// </summary>
        private void RemoveNode(List<IHGroupResponse> deletePathway)
        {
            TreeViewNode temp = null;
            foreach (var topLevelNode in UpdatesTreeView.Nodes)
            {
                if (topLevelNode.Content is HTopLevelGroupResponse parentGroup)
                {
                    if (deletePathway[0] is HTopLevelGroupResponse deleteNode && deleteNode.Name.Equals(parentGroup.Name))
                    {
                        deletePathway.RemoveAt(0);
                        temp = FindNode(topLevelNode.ChildNodes, deletePathway[0]);
                        if (temp != null)
                        {
                            if (deletePathway.Count == 1)
                            {
                                topLevelNode.ChildNodes.Remove(temp);
                                return;
                            }
                            // Leaves temp pointing at the matched second-level node so the descent
                            // below can continue from it.
                            break;
                        }
                    }
                }
            }

            if (temp != null)
            {
                deletePathway.RemoveAt(0);
                FollowPath(temp, deletePathway);
            }
        }

        /// <summary>
        /// Runs on the main thread because it changes tree node collections. Each level finds the
        /// head of the path among the children, drops it and recurses, which queues another
        /// main-thread call. If a step is not found, the walk stops without removing anything.
        /// </summary>
        private void FollowPath(TreeViewNode node, List<IHGroupResponse> deletePathway)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (deletePathway.Count == 1)
                    {
                        var remove = FindNode(node.ChildNodes, deletePathway[0]);
                        if (remove != null)
                        {
                            node.ChildNodes.Remove(remove);
                        }
                        // Pruning starts from the parent of the target and runs even when the
                        // target was not found.
                        RecursiveNodeRemoval(node);
                    }
                    else
                    {
                        var temp = FindNode(node.ChildNodes, deletePathway[0]);
                        if (temp != null)
                        {
                            deletePathway.RemoveAt(0);
                            FollowPath(temp, deletePathway);
                        }
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Depth-first: each group is notified before its child groups are visited.
        /// </summary>
        private void UpdateHGroupHeaders(List<IHGroupResponse> groups)
        {
            foreach (var updateGroups in groups)
            {
                updateGroups.NotifyInstall();
                UpdateHGroupHeaders(updateGroups.Groups.ToList<IHGroupResponse>());
            }
        }

        /// <summary>
        /// Runs on RefreshGroupHeadersEvent and walks the view model's whole update list.
        /// </summary>
        private void HandleRefreshGroupHeaders()
        {
            UpdateHGroupHeaders(UpdatesDetailPageViewModel.GetUpdatesList());
        }

        /// <summary>
        /// Removes a childless node that has a parent, then checks that parent. If G loses its last
        /// child, G leaves A, and A is removed too if A is now empty and has a parent. The walk
        /// stops at the first ancestor that still has children.
        /// </summary>
        private void RecursiveNodeRemoval(TreeViewNode node)
        {
            if (!node.HasChildNodes && node.ParentNode != null)
            {
                node.ParentNode.ChildNodes.Remove(node);
                RecursiveNodeRemoval(node.ParentNode);
            }
        }

        /// <summary>
        /// Builds the tree view in code, hierarchy read from each item's Children property.
        /// OnDisappearing removes and disposes this same instance.
        /// </summary>
        private void RecreateUpdatesTreeView()
        {
            UpdatesTreeView = new SfTreeView();
            UpdatesTreeView.ChildPropertyName = "Children";
            UpdatesTreeView.SetBinding(SfTreeView.ItemsSourceProperty, new Binding("HUpdates", BindingMode.Default, null, null, null, null));
            // Zero expander width plus the empty expander template hides the expander, so tapping
            // the node itself toggles it.
            UpdatesTreeView.ExpanderWidth = 0;
            UpdatesTreeView.Indentation = 10;
            UpdatesTreeView.IsAnimationEnabled = true;
            UpdatesTreeView.ExpandActionTarget = ExpandActionTarget.Node;
            UpdatesTreeView.ItemTemplate = HUpdatesDataSelector;
            UpdatesTreeView.ExpanderTemplate = EmptyTemplate;
            // Both events share one handler that copies the node state into the model.
            UpdatesTreeView.NodeExpanded += OnTableNodeToggled;
            UpdatesTreeView.NodeCollapsed += OnTableNodeToggled;
            UpdatesTreeView.NotificationSubscriptionMode  = NotificationSubscriptionMode.PropertyChange;
            // Fixed size mode is paired with the QueryNodeSize handler, which supplies each node's
            // height.
            UpdatesTreeView.NodeSizeMode = NodeSizeMode.Fixed;
            UpdatesTreeView.QueryNodeSize += UpdatesTreeView_QueryNodeSize;                         
            UpdatesTreeView.BindingContext = UpdatesDetailPageViewModel;
            UpdatesTreeView.ItemsSource = UpdatesDetailPageViewModel.HUpdates;
            // Placed in row 0, column 0 of the grid.
            UpdatesTreeViewGrid.Children.Add(UpdatesTreeView, 0, 0);
            Padding = On<iOS>().SafeAreaInsets();

            // Expanded after the items source is set, so every loaded node opens.
            UpdatesTreeView.ExpandAll();
        }

        private void OnTableNodeToggled(object sender, NodeExpandedCollapsedEventArgs e)
        {
            if (e.Node.Content is IHGroupResponse group)
            {
                // Content that is not a group response is ignored.
                group.IsExpanded = e.Node.IsExpanded;
            }
        }

        private void UpdatesTreeView_QueryNodeSize(object sender, QueryNodeSizeEventArgs e)
        {
            // Measures the node's content and marks the event handled, so the tree uses that
            // height.
            e.Height = e.GetActualNodeHeight();
            e.Handled = true;
        }

        /// <summary>
        /// Whenever the label resizes, its parent ScrollView scrolls, with animation, to the
        /// label's height, which keeps the latest text in view. A label not inside a ScrollView is
        /// ignored.
        /// </summary>
        private void DebugLabel_SizeChanged(object sender, EventArgs e)
        {
            var label = (Label)sender;
            var scrollView = label.Parent as Xamarin.Forms.ScrollView;
            scrollView?.ScrollToAsync(0, label.Height, true);
        }
    }
}
