/*
 * Code-behind for a tab that shows a document library as a tree of groups and documents, alongside
 * a sections list and a row of notice buttons. On appearing it builds the tree once in code, waits
 * off the UI thread until the view model's storage service is ready, and asks the view model to
 * fill the table. On the first showing it collapses every group and then fades the tree in.
 * Expansion is kept in step in both directions between tree nodes and each group's IsExpanded
 * flag, and the toggle label's text records whether all groups count as expanded. Programmatic
 * section scrolls restart a stopwatch, and user scrolls are republished through the event
 * aggregator only after a one-second gap.
 */
using Docunet.Behaviours;
using Docunet.Converters;
using Docunet.Events.Table;
using Docunet.Model.Documents;
using Docunet.Model;
using Docunet.Services;
using Flex.Controls;
using Prism.Navigation;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        private readonly List<Syncfusion.XForms.EffectsView.SfEffectsView> openEffectsViews = new List<Syncfusion.XForms.EffectsView.SfEffectsView>();
        private readonly System.Threading.SemaphoreSlim flowControl = new System.Threading.SemaphoreSlim(1);
        private readonly Stopwatch scrollEventTimer = new Stopwatch();
        private bool startup = true;
        private SfTreeView hTableContents;
        private ExtendedScrollView sectionsScrollOwner;

        public event EventHandler IsActiveChanged;

        private bool isActive;
        /// <summary>
        /// Raises IsActiveChanged only when the value actually changes, so setting the same value
        /// twice fires once.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool tabActivating;
        private bool displayActiveTab;
        
        /// <summary>
        /// Null whenever the binding context is not this view model type, which is why several
        /// methods check it before use.
        /// </summary>
        internal ViewModels.TabbedPages.DocumentLibraryPageViewModel DocumentLibraryPageViewModel => BindingContext as ViewModels.TabbedPages.DocumentLibraryPageViewModel;

        public void HandleShowMaster()
        {
            displayActiveTab = false;
        }

        /// <summary>
        /// Returning false leaves the back press unhandled, so the platform's default back
        /// behaviour still runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Runs on every size change; the 200 ms pause lets the new layout settle before the view
        /// model recalculates pin visibility.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (BindingContext is ViewModels.TabbedPages.DocumentLibraryPageViewModel vm)
            {
                await Task.Delay(200);
                vm.NotifyPinVisibility();
            }
        }

        /// <summary>
        /// Called by the platform and also called directly from HandleTabChanged on iOS, so every
        /// step must tolerate running more than once.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModels.ViewModelBase.OverideTopPadding)
            {
                // Pushes the whole grid down by the shared padding height when the view model base
                // asks for a top-padding override.
                DocumentLibraryGrid.Padding = new Thickness(0, ViewModels.ViewModelBase.HeightToPad, 0, 0);
            }

            if (DocumentLibraryPageViewModel == null)
            {
                return;
            }

            // The grid holds two children before the tree is added; after adding the count is
            // three, so the tree is created at most once.
            if (HTableContentsGrid.Children.Count == 2)
            {
                HTableContentsGrid.Children.Add(CreateTreeView(), 0, 1);
            }

            // The spin-wait runs on a worker thread so the UI thread is not blocked while the
            // storage service starts; it also ends if the binding context goes away.
            await Task.Run(() =>
            {
                SpinWait.SpinUntil(() => DocumentLibraryPageViewModel == null || DocumentLibraryPageViewModel.StorageServiceInitialised);
            });

            // The binding context can change during the wait, so it is checked again before use.
            if (DocumentLibraryPageViewModel == null)
            {
                return;
            }

            DocumentLibraryPageViewModel.DisplayDocumentsOnTable(new ReloadTableContentsData(false, "", "", false));

            // The first-appearance work is queued on the main thread and startup is cleared at
            // once, so a second OnAppearing during the 1.5 s delay does not queue it again.
            if (startup)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(1500);

                    try
                    {
                        CollapseAll();
                    }
                    catch (Exception e)
                    {
                        DocumentLibraryPageViewModel.LoggerFacade.LogException(e, $"CollapseAll failed in OnAppearing");
                    }

                    DocumentLibraryPageViewModel.CheckAppMode();
                    // The tree was faded to zero opacity when it was created, so it stays
                    // invisible until this fade-in over 333 ms.
                    await hTableContents.FadeTo(1, 333);
                });
                startup = false;
            }

            CheckFilterState();
        }

        #region TreeView Implementation

        /// <summary>
        /// Copies the node's current expanded state into the group model; used after a collapse so
        /// the model flag matches the tree.
        /// </summary>
        private static void CollapseNode(TreeViewNode node)
        {
            if (node.Content is IGroup group)
                group.IsExpanded = node.IsExpanded;
        }

        private void ClickToShowFilters(object sender, EventArgs e)
        {
            // Uses the chip's IsEnabled as the current state and asks for the opposite visibility.
            DocumentLibraryPageViewModel.IsFilterVisible = !FiltersChip.IsEnabled;
        }

        /// <summary>
        /// Applies the view model's filter visibility flag to the page each time it appears.
        /// </summary>
        private void CheckFilterState()
        {
            if (DocumentLibraryPageViewModel.IsFilterVisible)
            {
                ShowFilters();
            }
            else
            {
                HideFilters();
            }
        }

        /// <summary>
        /// deletePathway lists the items from the top level down to the item to delete. With [A],
        /// top-level A is removed. With [A, B], B is removed from A, then A is removed too if it is
        /// left empty. With [A, B, C], the walk reaches B and removes C from it. The loop stops as
        /// soon as a step finds no node, and an empty list does nothing.
        /// </summary>
        private void RemoveNode(List<IHGroupItem> deletePathway)
        {
            TreeViewNode node = new TreeViewNode();
            for (int i = 0; i < deletePathway.Count; i++)
            {
                if (i == 0)
                {
                    node = hTableContents.Nodes.GetNode(deletePathway[i]);
                    if (node != null && deletePathway.Count == 1)
                        hTableContents.Nodes.Remove(node);
                }
                else if (i + 1 == deletePathway.Count)
                {
                    var childNode = node.ChildNodes.GetNode(deletePathway[i]);
                    if (childNode != null)
                        node.ChildNodes.Remove(childNode);

                    RecursiveNodeRemoval(node);
                }
                else
                {
                    node = node.ChildNodes.GetNode(deletePathway[i]);
                }
                if (node == null)
                    break;
            }
        }

        /// <summary>
        /// Walks upward removing each node that has no children, from its parent or from the root
        /// collection, and stops at the first ancestor that still has children, so deleting a last
        /// document also clears its empty groups.
        /// </summary>
        private void RecursiveNodeRemoval(TreeViewNode node)
        {
            if (!node.HasChildNodes)
            {
                if (node.ParentNode == null)
                {
                    hTableContents.Nodes.Remove(node);
                    return;
                }
                node.ParentNode.ChildNodes.Remove(node);
                RecursiveNodeRemoval(node.ParentNode);
            }
        }

        /// <summary>
        /// Detaches the handlers from any earlier tree first, so a replaced tree no longer raises
        /// expansion and size events into this page.
        /// </summary>
        private SfTreeView CreateTreeView()
        {
            if (hTableContents != null)
            {
                hTableContents.NodeExpanded -= OnHTableContentExpanded;
                hTableContents.NodeCollapsed -= OnHTableContentCollapsed;
                hTableContents.QueryNodeSize -= HTableContents_QueryNodeSize;
            }

            hTableContents = new SfTreeView
            {
                ChildPropertyName = "Children",
            };
            hTableContents.SetBinding(SfTreeView.ItemsSourceProperty, new Binding("HTreeData"));
            // Zero expander width together with the empty expander template hides the expander,
            // and ExpandActionTarget.Node makes a tap anywhere on a node toggle it.
            hTableContents.ExpanderWidth = 0;
            hTableContents.Indentation = TreeWidthConverter.Indentation;
            hTableContents.IsAnimationEnabled = false;
            hTableContents.ExpandActionTarget = ExpandActionTarget.Node;
            hTableContents.SelectionMode = Syncfusion.XForms.TreeView.SelectionMode.Extended;
            hTableContents.ItemTemplate = TOCGroupHeaderSelector;
            hTableContents.ExpanderTemplate = EmptyTemplate;

            hTableContents.NodeExpanded += OnHTableContentExpanded;
            hTableContents.NodeCollapsed += OnHTableContentCollapsed;
            // With CollectionChange mode the tree follows additions and removals in the bound
            // collections.
            hTableContents.NotificationSubscriptionMode = NotificationSubscriptionMode.CollectionChange;
            hTableContents.NodeSizeMode = NodeSizeMode.Dynamic;

            hTableContents.QueryNodeSize += HTableContents_QueryNodeSize;

            hTableContents.SetBinding(IsVisibleProperty, new Binding("ShowDocumentLibrary"));
            hTableContents.FadeTo(0, 10);

            return hTableContents;
        }

        /// <summary>
        /// Enforces a minimum node height of 40: a node measured at 28 is given 40, while one
        /// measured at 56 keeps 56. Handled tells the tree to use this height.
        /// </summary>
        private void HTableContents_QueryNodeSize(object sender, QueryNodeSizeEventArgs e)
        {
            e.Height = e.GetActualNodeHeight();

            if (e.Height < 40)
            {
                e.Height = 40;
            }

            e.Handled = true;
        }

        private double CalculateTreeViewItemHeight()
        {
            CustomNamedSizeExtension labelSize = new CustomNamedSizeExtension()
            {
                TargetType = "Label",
                NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Medium
            };

            var x = (double)labelSize.ProvideValue(null);
            return x * 2.206;
        }

        /// <summary>
        /// Returns one glyph string for expanded and another for collapsed; the toggle button's
        /// text is the only place the all-groups-expanded state is held.
        /// </summary>
        private string GroupsExpanded(bool isExpanded)
        {
            return isExpanded ? "\uF0D7" : "\uF0DA";
        }

        private bool AreGroupsExpanded(string text)
        {
            return text.Equals("\uF0D7");
        }

        /// <summary>
        /// Returns true to keep an item. Non-document items are always kept. A document is hidden
        /// if its code is BRANDING, if only favourites are shown and it is not one, or if a
        /// non-blank filter string is set and its response violates that filter.
        /// </summary>
        private bool GetTableFilter(object item)
        {
            if (DocumentLibraryPageViewModel == null)
                return false;

            if (item is IDocument document)
            {
                if (document.Code.Equals("BRANDING"))
                    return false;

                if (DocumentLibraryPageViewModel.DisplayFavourites && !document.Favourite)
                    return false;

                if (!string.IsNullOrWhiteSpace(DocumentLibraryPageViewModel.DocumentFilterString))
                {
                    if (document.Response.ViolatesFilter(DocumentLibraryPageViewModel.DocumentFilterString))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds all notice buttons on the main thread, replacing any existing ones; failures
        /// are logged rather than thrown.
        /// </summary>
        private void HandleNoticeUpdate(IList<TabList> buttons)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    TabDataButtons.Children.Clear();

                    var index = 0;

                    foreach (var button in buttons)
                    {
                        TabDataButtons.Children.Add(CreateTabButton(button, index++));
                    }
                }
                catch (Exception e)
                {
                    DocumentLibraryPageViewModel.LoggerFacade.LogException(e, "HandleNoticeUpdate");
                }
            });
        }

        private FlexButton CreateTabButton(TabList button, int index)
        {
            // Only the first button uses EndAndExpand, which takes up the spare space and pushes
            // the whole row of buttons to the end of the layout.
            var tabButton = new FlexButton
            {
                Text = button.Label,
                HorizontalOptions = index == 0 ? LayoutOptions.EndAndExpand : LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 5,
                BorderThickness = 1,
                Padding = new Thickness(2, 0, 2, 0),
                Margin = new Thickness(0, 2, 0, 2)
            };
            // Colours come from dynamic resources, so the buttons follow resource changes without
            // being rebuilt.
            tabButton.SetDynamicResource(FlexButton.ForegroundColorProperty, "activeHighlight");
            tabButton.SetDynamicResource(FlexButton.HighlightForegroundColorProperty, "inactiveHighlight");
            tabButton.BackgroundColor = Color.Transparent;
            tabButton.SetDynamicResource(FlexButton.HighlightBackgroundColorProperty, "activeHighlight");
            tabButton.BorderColor = Color.Transparent;
            tabButton.SetDynamicResource(FlexButton.HighlightBorderColorProperty, "activeHighlight");

            tabButton.SetBinding(IsVisibleProperty, new Binding("ShowNotices"));
            tabButton.SetBinding(FlexButton.ClickedCommandProperty, new Binding("NoticesAndRevisionsCommand"));

            // The button label is passed as the command parameter, which is how the notices
            // command tells the buttons apart.
            tabButton.ClickedCommandParameter = button.Label;
            CustomNamedSizeExtension labelSize = new CustomNamedSizeExtension()
            {
                TargetType = "Button",
                NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small
            };
            tabButton.FontSize = (double)labelSize.ProvideValue(null);
            return tabButton;
        }

        // Event from the Groups button that toggles the state of the HGroups.
        private void HandleHGroupsExpandedEvent(bool expandAll)
        {
            // When expandAll is false, only HGroup nodes are expanded instead of every node.
            if (expandAll)
            {
                ExpandAll();
            }
            else
            {
                ExpandAllExceptCrewNet();
            }
        }

        /// <summary>
        /// Pushes the model flags onto the tree, the reverse of the expand and collapse handlers,
        /// which copy tree state into the model.
        /// </summary>
        private void UpdateNodeExpansionState()
        {
            if (hTableContents == null)
            {
                return;
            }
            UpdateNodeState(hTableContents.Nodes);
        }
        
        private void UpdateNodeState(TreeViewNodeCollection nodes)
        {
            try
            {
                // Iterate through all nodes and expand/collapse based on their IsExpanded property.
                foreach (TreeViewNode node in nodes)
                {
                    // Only group nodes are expanded or collapsed, and only their children are
                    // visited, so nodes beneath a non-group are not reached.
                    if (node.Content is IGroup group)
                    {
                        if (group.IsExpanded)
                        {
                            hTableContents.ExpandNode(node);
                        }
                        else
                        {
                            hTableContents.CollapseNode(node);
                        }

                        UpdateNodeState(node.ChildNodes);
                    }
                }
            }
            catch (Exception e)
            {
                DocumentLibraryPageViewModel?.LoggerFacade.LogException(e, $"Failed to UpdateNodeState");
            }
        }

        private void OnToggleGroupsTapped(object sender, EventArgs e)
        {
            if (hTableContents == null)
            {
                return;
            }

            // The current button text decides the direction: when it shows expanded the tap
            // collapses everything, otherwise it expands everything.
            if (AreGroupsExpanded(GroupsCollapsed.Text))
            {
                CollapseAll();
            }
            else
            {
                ExpandAll();
            }
        }

        /// <summary>
        /// Expands HGroup nodes recursively, sets the button to expanded, then copies every node's
        /// expanded state into its group model.
        /// </summary>
        private void ExpandAllExceptCrewNet()
        {
            if (hTableContents == null)
            {
                return;
            }

            try
            {
                var nodes = hTableContents.Nodes;

                ExpandHGroupNodes(nodes);
                HGroupsExpanded(true);
                ExpandNodes(nodes);
            }
            catch (Exception e)
            {
                DocumentLibraryPageViewModel?.LoggerFacade.LogException(e, $"Failed ExpandAllExceptCrewNet");
            }
        }

        private void ExpandAll()
        {
            if (hTableContents == null)
            {
                return;
            }

            try
            {
                // After the tree's own expand call, the state is copied back from every node to
                // its group model so the model matches what is shown.
                hTableContents.ExpandNodes(-1);
                HGroupsExpanded(true);
                ExpandNodes(hTableContents.Nodes);
            }
            catch (Exception e)
            {
                DocumentLibraryPageViewModel?.LoggerFacade.LogException(e, $"Failed ExpandAll");
            }
        }

        private void CollapseAll()
        {
            if (hTableContents == null)
            {
                return;
            }

            try
            {
                // Mirrors ExpandAll: collapse the tree, set the button to collapsed, then copy
                // each node's state into its group.
                hTableContents.CollapseNodes(-1);
                HGroupsExpanded(false);
                CollapseNodes(hTableContents.Nodes);
            }
            catch (Exception e)
            {
                DocumentLibraryPageViewModel?.LoggerFacade.LogException(e, $"Failed CollapseAll");
            }
        }

        /// <summary>
        /// Recursion goes only through HGroup nodes; children of any other node type are neither
        /// expanded nor visited.
        /// </summary>
        private void ExpandHGroupNodes(TreeViewNodeCollection nodes)
        {
            foreach (TreeViewNode node in nodes)
            {
                var content = node.Content;
                if (content is HGroup)
                {
                    hTableContents.ExpandNode(node);

                    ExpandHGroupNodes(node.ChildNodes);
                }
            }
        }

        /// <summary>
        /// Walks the whole subtree depth-first, syncing each group's IsExpanded from its node.
        /// </summary>
        private void ExpandNodes(IList<TreeViewNode> nodes)
        {
            foreach (TreeViewNode node in nodes)
            {
                ExpandNode(node);
                ExpandNodes(node.ChildNodes);
            }
        }

        private void ExpandNodes(TreeViewNodeCollection nodes)
        {
            foreach (TreeViewNode node in nodes)
            {
                ExpandNode(node);
                ExpandNodes(node.ChildNodes);
            }
        }

        private void CollapseNodes(TreeViewNodeCollection nodes)
        {
            foreach (TreeViewNode node in nodes)
            {
                CollapseNode(node);
                CollapseNodes(node.ChildNodes);
            }
        }

        private void OnHTableContentExpanded(object sender, NodeExpandedCollapsedEventArgs e)
        {
            ExpandTreeNode(sender as SfTreeView, e.Node);
        }

        /// <summary>
        /// Syncs the expanded node's group flag, then shows the expanded glyph only if every
        /// top-level node is expanded; one collapsed root node is enough to show collapsed.
        /// </summary>
        private void ExpandTreeNode(SfTreeView sender, TreeViewNode node)
        {
            ExpandNode(node);

            var nodes = sender.Nodes;

            foreach (var n in nodes)
            {
                if (!n.IsExpanded)
                {
                    HGroupsExpanded(false);
                    return;
                }
            }
            HGroupsExpanded(true);
        }

        /// <summary>
        /// Has the same effect as CollapseNode: it copies whatever state the node now has into the
        /// group model.
        /// </summary>
        private void ExpandNode(TreeViewNode node)
        {
            if (node.Content is IGroup group)
                group.IsExpanded = node.IsExpanded;
        }

        /// <summary>
        /// Any collapse means not every group is expanded, so the button switches to collapsed
        /// without checking other nodes.
        /// </summary>
        private void OnHTableContentCollapsed(object sender, NodeExpandedCollapsedEventArgs e)
        {
            CollapseNode(e.Node);
            HGroupsExpanded(false);
        }

        private void HGroupsExpanded(bool expanded)
        {
            if (expanded)
            {
                GroupsCollapsed.Text = GroupsExpanded(true);
            }
            else
            {
                GroupsCollapsed.Text = GroupsExpanded(false);
            }
        }

        // Event from expanding any group that sets the value of the floating group button.
        private void OnTableContentsExpanded(object sender, GroupExpandCollapseChangedEventArgs e)
        {
            // Same rule for the list view: the button shows expanded only when no group in the
            // data source is collapsed.
            var listView = sender as SfListView;
            GroupList list = listView.DataSource.Groups;

            foreach (var item in list)
            {
                if (!item.IsExpand)
                {
                    GroupsCollapsed.Text = GroupsExpanded(false);
                    return;
                }
            }
            GroupsCollapsed.Text = GroupsExpanded(true);
        }

        // Event from collapsing any group that sets the value of the floating group button.
        private void OnTableContentsCollapsed(object sender, GroupExpandCollapseChangedEventArgs e)
        {
            GroupsCollapsed.Text = GroupsExpanded(false);
        }

        private void OnContentGroupHeaderSeparatorTapped(object sender, EventArgs e)
        {
        }
        
        #endregion

        /// <summary>
        /// Works only for documents that are also tree items. For a document inside a group it
        /// finds the chain of group nodes from the root to its parent and expands them top-down, so
        /// each level's children exist before the next is searched. The document is then looked for
        /// among the direct children of the last group in that chain; a top-level document is
        /// looked for in the root nodes.
        /// </summary>
        private void ScrollToDocument(IDocument document)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (document is IHGroupItem item)
                {
                    TreeViewNode nodeToScroll = null;

                    if (hTableContents != null)
                    {
                        if (item.Parent != null)
                        {
                            var parents = GetParentNodes(hTableContents.Nodes, item.Parent);

                            var index = 0;

                            foreach (TreeViewNode parent in parents)
                            {
                                index++;
                                hTableContents.ExpandNode(parent);
                                ExpandTreeNode(hTableContents, parent);
                                if (index == parents.Count)
                                {
                                    nodeToScroll = FindDocumentInNodes(parent.ChildNodes, document);
                                }
                            }
                        }
                        else
                        {
                            nodeToScroll = FindDocumentInNodes(hTableContents.Nodes, document);
                        }
                    }

                    if (nodeToScroll != null)
                    {
                        try
                        {
                            DocumentLibraryPageViewModel.LoggerFacade.Log($"HTableContents bringintoview {nodeToScroll}", Prism.Logging.Category.Debug, Prism.Logging.Priority.High);
                            // Exceptions from bringing the node into view are swallowed, so a
                            // failed scroll leaves the page as it was.
                            hTableContents.BringIntoView(nodeToScroll, true, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns the path from a root node to the group whose Id matches, target included; for C
        /// nested as A, B, C it returns [A, B, C], and it returns an empty list when no group
        /// matches. Only group nodes are searched into.
        /// </summary>
        private List<TreeViewNode> GetParentNodes(TreeViewNodeCollection nodes, IGroup parent)
        {
            foreach (TreeViewNode node in nodes)
            {
                if (node.Content is IGroup group)
                {
                    if (group.Id == parent.Id)
                    {
                        return new List<TreeViewNode>() { node };
                    }
                    else
                    {
                        var list = GetParentNodes(node.ChildNodes, parent);
                        if (list.Count > 0)
                        {
                            list.Insert(0, node);
                            return list;
                        }
                    }
                }
            }
            return new List<TreeViewNode>();
        }

        /// <summary>
        /// Searches only the given level, not deeper, and matches a document by both Code and
        /// RevisionId.
        /// </summary>
        private TreeViewNode FindDocumentInNodes(TreeViewNodeCollection nodes, IDocument document)
        {
            foreach (TreeViewNode node in nodes)
            {
                if (node.Content is IDocument documentLocal)
                {
                    if (documentLocal.Code.Equals(document.Code) && documentLocal.RevisionId.Equals(document.RevisionId))
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Restarting the timer makes SectionsScrollOwner_Scrolled ignore the scroll events this
        /// call causes for the next second, so a programmatic scroll is not published again as a
        /// user scroll. Nothing scrolls while sectionsScrollOwner is null or already at the target.
        /// </summary>
        private void ScrollToSection(double scrollY)
        {
            scrollEventTimer.Restart();

            if (sectionsScrollOwner != null)
            {
                if (scrollY != sectionsScrollOwner.ScrollY)
                {
                    TableSections.ScrollTo(scrollY, false);
                }
            }
        }

        /// <summary>
        /// Both targets may be set; the tab is scrolled to last, so it decides the final position.
        /// </summary>
        private void ScrollToSection(ShowSectionArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                scrollEventTimer.Restart();

                TableContentSection section = e.Section;
                TabData tab = e.TabData;

                if (section != null)
                {
                    TableSections.ScrollTo(section, Syncfusion.ListView.XForms.ScrollToPosition.Start, false);
                }

                if (tab != null)
                {
                    TableSections.ScrollTo(tab, Syncfusion.ListView.XForms.ScrollToPosition.Start, false);
                }
            });
        }

        /// <summary>
        /// On iOS the page's own appearing logic is rerun when this page becomes the active tab.
        /// </summary>
        private void HandleTabChanged(IActiveAware page)
        {
            if (page is DocumentLibraryPage && Device.RuntimePlatform == Device.iOS)
            {
                OnAppearing();
            }
        }

        /// <summary>
        /// The Stopwatch is only started by Restart, so until the first programmatic section scroll
        /// its elapsed time stays zero and no scroll positions are published. After that, a
        /// position is published only when no tab activation is in progress and more than 1000 ms
        /// have passed since the last programmatic scroll.
        /// </summary>
        private void SectionsScrollOwner_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (!tabActivating && scrollEventTimer.ElapsedMilliseconds > 1000)
            {
                DocumentLibraryPageViewModel?.EventAggregator.GetEvent<TableSectionsScrollEvent>().Publish(e.ScrollY);
            }
        }

        /// <summary>
        /// While the flag is set, section scroll events are not published.
        /// </summary>
        private void ActivateTab(bool activate)
        {
            tabActivating = activate;
        }

        /// <summary>
        /// Passes the title and its parent's width to the document, which decides on the title
        /// control; the width is -1 when the parent is not a View.
        /// </summary>
        private void OnTableTitleMeasureInvalidated(object sender, EventArgs e)
        {
            if (sender is Label title)
            {
                double width = -1.0;
                if (title.Parent is View parentView)
                {
                    width = parentView.Width;
                }

                if (title.BindingContext is IDocument document)
                {
                    document.ShouldShowTitleControl(title, width);
                }
            }
        }

        private void TableSections_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            e.ItemSize = e.ItemSize;
            e.Handled = true;
        }

        private void Tags_List_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            e.ItemSize = e.ItemSize;
            e.Handled = true;
        }
    }
}
