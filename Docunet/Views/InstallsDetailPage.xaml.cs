/*
 * Hosts a Syncfusion tree of installs and keeps it in step with its view model. The constructor
 * sets the tree's templates and hooks RequestRedraw for the page's whole life; OnAppearing and
 * OnDisappearing add and remove the event-aggregator and show/hide subscriptions as a pair, so
 * handlers do not pile up over repeated visits. A node-removal event carries a path of responses
 * from a top-level group down to the target. RemoveInstallsNode and FollowPath walk that path,
 * FindNode matching one level at a time, and RecursiveNodeRemoval then prunes groups left empty.
 */
using Docunet.Events.Table;
using Docunet.Internal;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Selectors;
using Docunet.ViewModels;
using Prism.Navigation;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstallsDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Extra height added to the 50-unit bottom row on newer devices: 33 on tablets, 15 on
        /// phones.
        /// </summary>
        int bottomBarSizeToIncrease;

        public InstallsDetailPage()
        {
            InitializeComponent();
            HUpdatesDataSelector.UpdateGroupTemplate = new DataTemplate(() => new InstallTreeGroupTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate());
            HUpdatesDataSelector.UpdateItemTemplate = new DataTemplate(LoadDataTemplate);
            InstallTreeView.RefreshView(false);

            if(Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                DependencyService.Get<IOrientationHandler>().ForcePortrait();
            }

            // Unlike the subscriptions in OnAppearing, this one is removed only in Destroy.
            InstallsDetailPageViewModel.RequestRedraw += InstallsDetailPageViewModel_RequestRedraw;
            
        }

        private async void InstallsDetailPageViewModel_RequestRedraw(object sender, EventArgs e)
        {
            // RefreshView is always run on the main thread, whichever thread raises RequestRedraw.
            await MainThread.InvokeOnMainThreadAsync(() => 
            {
                InstallTreeView.RefreshView(false);
            }); 
        }

        private void HandleRefreshGroupHeaders()
        {
            // Re-notifies every install group, nested ones included, through UpdateHGroupHeaders.
            UpdateHGroupHeaders(InstallsDetailPageViewModel.DocunetUpdateService.HInstalls.ToList());
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Size changes before a view model is bound are not passed on.
            if(InstallsDetailPageViewModel != null)
            {
                InstallsDetailPageViewModel.PageWidth = width;
                InstallsDetailPageViewModel.PageHeight = height;
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the back press unhandled, so the default back navigation goes
            // ahead.
            return false;
        }

        private void HandleNewGenDevice()
        {
            // Row 2 becomes 83 high on tablets and 65 on phones; on other idioms it is left as it
            // is.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                bottomBarSizeToIncrease = 33;
                DetailContainer.RowDefinitions[2] = new RowDefinition() { Height = 50 + bottomBarSizeToIncrease };
            }
            else if (Device.Idiom == TargetIdiom.Phone)
            {
                bottomBarSizeToIncrease = 15;
                DetailContainer.RowDefinitions[2] = new RowDefinition() { Height = 50 + bottomBarSizeToIncrease };
            }
        }

        /// <summary>
        /// Searches only the given collection, not deeper levels. Documents match on Code and
        /// RevisionId, groups on Name and SortKey. Returns the first match, or null if none
        /// matches.
        /// </summary>
        private TreeViewNode FindNode(TreeViewNodeCollection nodes, IHGroupResponse hGroupResponse)
        {
            foreach (var node in nodes)
            {
                if (node.Content is HDocumentResponse documentContent
                    && hGroupResponse is HDocumentResponse documentResponse)
                {
                    if (documentContent.Code.Equals(documentResponse.Code)
                        && documentContent.RevisionId.Equals(documentResponse.RevisionId))
                    {
                        return node;
                    }
                }
                else if (node.Content is HGroupDocumentResponse groupContent)
                {
                    if (hGroupResponse is HGroupDocumentResponse groupResponse)
                    {
                        if (groupContent.Name.Equals(groupResponse.Name)
                            && groupContent.SortKey.Equals(groupResponse.SortKey))
                        {
                            return node;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Consumes the caller's list as it descends. Example [A, G, D]: A is matched among
        /// top-level nodes, leaving [G, D]; G is found under A and, with two entries left, the loop
        /// breaks; G is dropped, leaving [D], and FollowPath(G, [D]) removes D. With only [A, D], D
        /// is removed straight from A and no pruning follows.
        /// </summary>
        private void RemoveInstallsNode(List<IHGroupResponse> deletePathway)
        {
            TreeViewNode foundMidNode = null;

            foreach (var topLevelNode in InstallTreeView.Nodes)
            {
                if (topLevelNode.Content is HTopLevelGroupResponse tlNodeConent)
                {
                    if (deletePathway[0] is HTopLevelGroupResponse hTopLevel 
                        && hTopLevel.Name.Equals(tlNodeConent.Name))
                    {
                        // The top-level entry must come off before the second entry can be looked
                        // up among the children.
                        deletePathway.RemoveAt(0);

                        //Checks if next node in delete path is node found in initial path?
                        foundMidNode = FindNode(topLevelNode.ChildNodes, deletePathway[0]);

                        if (foundMidNode != null)
                        {                            
                            //Node found, and no more nodes in path to travel down
                            if (deletePathway.Count == 1)
                            {
                                topLevelNode.ChildNodes.Remove(foundMidNode);
                                return;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Reached only when the path goes deeper than two levels, or with foundMidNode null
            // when nothing matched.
            if (foundMidNode != null)
            {
                deletePathway.RemoveAt(0);

                FollowPath(foundMidNode, deletePathway);
            }
        }

        private void FollowPath(TreeViewNode node, List<IHGroupResponse> deletePathway)
        {
            // On the last step the target is removed, and the parent is then checked for emptiness
            // even if the target was not found.
            if (deletePathway.Count == 1)
            {
                var foundNode = FindNode(node.ChildNodes, deletePathway[0]);

                if (foundNode != null)
                {
                    node.ChildNodes.Remove(foundNode);
                }

                RecursiveNodeRemoval(node);
            }
            else
            {
                var foundNode = FindNode(node.ChildNodes, deletePathway[0]);

                // If a middle step finds no match, the walk stops and nothing is removed.
                if (foundNode != null)
                {
                    deletePathway.RemoveAt(0);

                    FollowPath(foundNode, deletePathway);
                }
            }            
        }

        /// <summary>
        /// Removes a childless node from its parent and then checks that parent in turn. It stops
        /// at the first node that still has children, or one with no parent, so a chain of groups
        /// emptied by the removal is cleared upward.
        /// </summary>
        private void RecursiveNodeRemoval(TreeViewNode node)
        {
            if(node.HasChildNodes == false)
            {
                if (node.ParentNode != null)
                {
                    node.ParentNode.ChildNodes.Remove(node);
                    RecursiveNodeRemoval(node.ParentNode);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // With no view model bound, no subscriptions are made and the padding override is
            // skipped.
            if (InstallsDetailPageViewModel == null) { return; }

            InstallsDetailPageViewModel?.EventAggregator.GetEvent<Events.RemoveInstallNodeEvent>()
                    .Subscribe(RemoveInstallsNode);

            InstallsDetailPageViewModel?.EventAggregator.GetEvent<Events.NewGenDeviceEvent>()
                        .Subscribe(HandleNewGenDevice);

            InstallsDetailPageViewModel?.EventAggregator.GetEvent<RefreshGroupHeadersEvent>()
                        .Subscribe(HandleRefreshGroupHeaders);


            if (InstallsDetailPageViewModel != null)
            {
                InstallsDetailPageViewModel.ShowInstallDetails += InstallsDetailPageViewModel_ShowInstallDetails;
                InstallsDetailPageViewModel.HideInstallDetails += InstallsDetailPageViewModel_HideInstallDetails;
            }

            // The top padding is applied only when the shared override flag is set.
            if (ViewModelBase.OverideTopPadding)
            {
                DetailContainer.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);
            }
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Each subscription made in OnAppearing is undone here, so a hidden page no longer
            // reacts to removal, device or header events.
            InstallsDetailPageViewModel?.EventAggregator.GetEvent<Events.RemoveInstallNodeEvent>()
                        .Unsubscribe(RemoveInstallsNode);

            InstallsDetailPageViewModel?.EventAggregator.GetEvent<Events.NewGenDeviceEvent>()
                        .Unsubscribe(HandleNewGenDevice);

            InstallsDetailPageViewModel?.EventAggregator.GetEvent<RefreshGroupHeadersEvent>()
                        .Unsubscribe(HandleRefreshGroupHeaders);

            if (InstallsDetailPageViewModel != null)
            {
                InstallsDetailPageViewModel.ShowInstallDetails -= InstallsDetailPageViewModel_ShowInstallDetails;
                InstallsDetailPageViewModel.HideInstallDetails -= InstallsDetailPageViewModel_HideInstallDetails;
            }
        }

        private async void InstallsDetailPageViewModel_HideInstallDetails(object sender, InstallsDetailPageViewModel.InstallDetailsEvent e)
        {
            if(InstallTreeView != null)
            {
                // The fade-out finishes before the activity indicator is toggled, so the indicator
                // appears over an already hidden tree.
                await InstallTreeViewGrid.FadeTo(0);
                ReloadingActivity.IsVisible = e.ShowActivity;
            }
        }

        private async void InstallsDetailPageViewModel_ShowInstallDetails(object sender, InstallsDetailPageViewModel.InstallDetailsEvent e)
        {
            if (InstallTreeView != null)
            {
                // The reverse order of the hide handler: the indicator is set first, then the tree
                // fades back in.
                ReloadingActivity.IsVisible = e.ShowActivity;
                await InstallTreeViewGrid.FadeTo(1);
            }
        }

        private void UpdateHGroupHeaders(List<IHGroupResponse> groups)
        {
            // Depth first: each group is notified before its subgroups, and the recursion ends at
            // groups with no subgroups.
            foreach(var g in groups)
            {
                g.NotifyInstall();
                UpdateHGroupHeaders(g.Groups.ToList<IHGroupResponse>());
            }
        }

        public void Destroy()
        {
            // Unhooks the handler added in the constructor before the view model is torn down.
            InstallsDetailPageViewModel.RequestRedraw -= InstallsDetailPageViewModel_RequestRedraw;

            if (BindingContext is IDestructible destructible)
            {
                destructible.Destroy();
            }

            // After this, InstallsDetailPageViewModel returns null, which is why the other
            // handlers check it first.
            BindingContext = null;
        }

        /// <summary>
        /// Null whenever BindingContext is unset or of another type.
        /// </summary>
        public InstallsDetailPageViewModel InstallsDetailPageViewModel => BindingContext as InstallsDetailPageViewModel;

        void OnTableNodeToggled(object sender, NodeExpandedCollapsedEventArgs e)
        {
            var node = e.Node;
            if (node.Content is IHGroupResponse documentResponse)
            {
                // Copies the tree's expanded or collapsed state onto the bound group or document
                // model.
                documentResponse.IsExpanded = node.IsExpanded;
            }
        }

        private void InstallTreeView_QueryNodeSize(object sender, QueryNodeSizeEventArgs e)
        {
            // Sizes each node by its measured content, and marks the query handled so this height
            // is used instead of a fixed one.
            e.Height = e.GetActualNodeHeight();
            e.Handled = true;
        }
    }
}
