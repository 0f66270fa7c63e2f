/*
 * Code-behind for a page that hosts a web view, a tab list, a breadcrumb list and a PDF thumbnail
 * strip, and that mostly reacts to events the view model publishes through its event aggregator.
 * The constructor wires these subscriptions, reaches into the tab list's scroll axis by reflection
 * and sets the web view's base URL for the current platform. Destroy undoes that wiring and then
 * destroys and clears the binding context. Every view-model access goes through BindingContext, so
 * the constructor assumes it already holds a DetailPageViewModel once InitializeComponent returns.
 */
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.Events.Webview;
using Docunet.Internal;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Docunet.Model.Webview;
using Docunet.Services;
using Docunet.ViewModels;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WebView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailPage : ContentPage, IDestructible
	{
		/// <summary>
		/// Thumbnails that IsItemInView checks by their Index property.
		/// </summary>
		List<PDFThumbnail> thumbnailItemsInView = new List<PDFThumbnail>();
		/// <summary>
		/// Scroll axis taken from the tab list by reflection, kept so Destroy can detach the
		/// Changed handler.
		/// </summary>
		Syncfusion.GridCommon.ScrollAxis.ScrollAxisBase tabScrollRows;

		/// <summary>
		/// Tokens for the two async-lambda subscriptions; a lambda cannot be unsubscribed by
		/// passing a method group, so Destroy releases these by token.
		/// </summary>
		Prism.Events.SubscriptionToken fadeOutToken;
		Prism.Events.SubscriptionToken fadeInToken;

		/// <summary>
		/// Last scroll axis reported by OnTabScrollRowsChanged; it is null until the first change,
		/// or when the sender is not a PixelScrollAxis.
		/// </summary>
		Syncfusion.GridCommon.ScrollAxis.PixelScrollAxis scrollAxis;

		public DetailPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			// The tab and breadcrumb rows are built in code (DetailPage.cs, DetailPage.BreadcrumbTemplate.cs).
			TabList.ItemTemplate = new DataTemplate(LoadTabTemplate);
			BreadcrumbList.ItemTemplate = CreateBreadcrumbTemplate();

			// Gives the view model direct access to this page's web view instance.
			DetailPageViewModel.CurrentWebView = DocunetWebview;

			// Subscriptions use method groups so Destroy can remove them by passing the same
			// methods.
			DetailPageViewModel?.EventAggregator.GetEvent<ScrollToTabEvent>().Subscribe(ScrollToActiveTab);
			DetailPageViewModel?.EventAggregator.GetEvent<HighlightThumbnailEvent>().Subscribe(HighlightThumbnail);
			DetailPageViewModel?.EventAggregator.GetEvent<UpdateThumbnailVisibility>().Subscribe(ShowThumbnails);
			DetailPageViewModel?.EventAggregator.GetEvent<HideThumbnailsEvent>().Subscribe(HideThumbnails);
			DetailPageViewModel?.EventAggregator.GetEvent<MaskThumbnailsEvent>().Subscribe(MaskThumbnails);
			DetailPageViewModel?.EventAggregator.GetEvent<InjectJavascriptEvent>().Subscribe(InjectJavascript);

			fadeOutToken = DetailPageViewModel?.EventAggregator
				.GetEvent<HideWebView>()
				.Subscribe(async () => await FadeOutWebView());

			fadeInToken = DetailPageViewModel?.EventAggregator
				.GetEvent<ShowWebView>()
				.Subscribe(async () => await FadeInWebView());

			DetailPageViewModel?.EventAggregator.GetEvent<ShowHideTopContainerEvent>().Subscribe(ShowHideTopContainer);
			DetailPageViewModel?.EventAggregator.GetEvent<ShowHideBottomContainerEvent>().Subscribe(ShowHideBottomContainer);

			DetailPageViewModel?.EventAggregator.GetEvent<SelectPDFThumbnailEvent>().Subscribe(SelectCorrectPDF);
			DetailPageViewModel?.EventAggregator.GetEvent<ScrollCrumbIntoView>().Subscribe(ScrollLastBreadcrumbIntoView);

			// A plain .NET event rather than an aggregator event, so it is removed with -= in
			// Destroy.
			DetailPageViewModel.OnTabMaxSizeChanged += LayoutService_OnTabMaxSizeChanged;

			if (DetailPageViewModel != null)
			{
				DetailPageViewModel.TabActivated += PositionService_TabActivated;
			}

			// listen for tab list scroll changes
			var scrollContainer = TabList.GetType().GetRuntimeProperties().First(p => p.Name == "VisualContainer").GetValue(TabList) as Syncfusion.ListView.XForms.VisualContainer;
			tabScrollRows = scrollContainer.GetType().GetRuntimeProperties().First(p => p.Name == "ScrollRows").GetValue(scrollContainer) as Syncfusion.GridCommon.ScrollAxis.ScrollAxisBase;
			tabScrollRows.Changed += OnTabScrollRowsChanged;

			SetupWebviewHandlers();
			AssignDefaults();

			// Only iOS phones are locked to portrait; tablets and other platforms keep free
			// rotation.
			if (Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Phone)
			{
				DependencyService.Get<IOrientationHandler>().ForcePortrait();
			}
		}

		/// <summary>
		/// Re-reads BindingContext on each access, so it yields null before the context is set,
		/// when it is another type, and after Destroy clears it.
		/// </summary>
		public DetailPageViewModel DetailPageViewModel
        {
			get
            {
				return BindingContext as DetailPageViewModel;
            }
        }

		/// <summary>
		/// Every unsubscribe reaches the aggregator through the view model, so all of them must run
		/// before BindingContext is cleared at the end.
		/// </summary>
		public void Destroy()
        {
			// clean up scroll tracker from earlier
			tabScrollRows.Changed -= OnTabScrollRowsChanged;

			DetailPageViewModel.TabActivated -= PositionService_TabActivated;

			DetailPageViewModel?.EventAggregator.GetEvent<ScrollToTabEvent>().Unsubscribe(ScrollToActiveTab);
			DetailPageViewModel?.EventAggregator.GetEvent<HighlightThumbnailEvent>().Unsubscribe(HighlightThumbnail);
			DetailPageViewModel?.EventAggregator.GetEvent<UpdateThumbnailVisibility>().Unsubscribe(ShowThumbnails);
			DetailPageViewModel?.EventAggregator.GetEvent<HideThumbnailsEvent>().Unsubscribe(HideThumbnails);
			DetailPageViewModel?.EventAggregator.GetEvent<MaskThumbnailsEvent>().Unsubscribe(MaskThumbnails);
			DetailPageViewModel?.EventAggregator.GetEvent<InjectJavascriptEvent>().Unsubscribe(InjectJavascript);
			DetailPageViewModel?.EventAggregator.GetEvent<ShowHideTopContainerEvent>().Unsubscribe(ShowHideTopContainer);
			DetailPageViewModel?.EventAggregator.GetEvent<ShowHideBottomContainerEvent>().Unsubscribe(ShowHideBottomContainer);
			DetailPageViewModel?.EventAggregator.GetEvent<SelectPDFThumbnailEvent>().Unsubscribe(SelectCorrectPDF);
			DetailPageViewModel.OnTabMaxSizeChanged -= LayoutService_OnTabMaxSizeChanged;

			// Tokens are nulled after use so a repeated Destroy skips these two unsubscribes.
			if (fadeOutToken != null)
            {
				DetailPageViewModel?.EventAggregator.GetEvent<HideWebView>().Unsubscribe(fadeOutToken);
				fadeOutToken = null;
            }

			if (fadeInToken != null)
            {
				DetailPageViewModel?.EventAggregator.GetEvent<ShowWebView>().Unsubscribe(fadeInToken);
				fadeInToken = null;
            }

			DetailPageViewModel?.EventAggregator.GetEvent<ScrollCrumbIntoView>().Unsubscribe(ScrollLastBreadcrumbIntoView);

			(BindingContext as IDestructible)?.Destroy();
			BindingContext = null;
        }

		/// <summary>
		/// Uses the page's current Width, so it only gives a real size after layout has run; before
		/// the first layout Xamarin reports -1.
		/// </summary>
		public void ForceBottomBarLayout()
        {
			// resizes the bottom bar to compensate for
			// flexlayout's quirks
			WebComponentContainer.WidthRequest = Width;
			WebComponentContainer.MinimumWidthRequest = Width;
        }

		/// <summary>
		/// Pushes every new size to the view model, for example after a rotation.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (DetailPageViewModel != null)
            {
				DetailPageViewModel.PageWidth = width;
				DetailPageViewModel.PageHeight = height;
            }
		}

		/// <summary>
		/// Returning false leaves back navigation to the default platform handling.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Without a view model none of the restore steps below can run.
			if (DetailPageViewModel == null) return;

			DetailPageViewModel.RestoreLastPinnedState();

			CircularProgressBar.IsEnabled = true;

			DetailPageViewModel?.EnableWebViewIndicator(true);

			DetailPageViewModel.DelayedDisplayWebviewIndicator = false;

			DetailPageViewModel?.ResetPins();

			ForceDayNightTheme();

			// When the global override is set, the container is pushed down by the shared padding
			// height.
			if (ViewModelBase.OverideTopPadding)
			{
				DetailContainer.Padding = new Thickness(0, ViewModelBase.HeightToPad, 0, 0);
			}
			
		}

		protected override void OnDisappearing()
		{
			CircularProgressBar.IsEnabled = false;

			DetailPageViewModel?.EnableWebViewIndicator(false);
			
			base.OnDisappearing();
		}

		/// <summary>
		/// Searches only the direct children, returning the first match or null. Documents match on
		/// Code and RevisionId, and groups match on Name and SortKey. A document in the path never
		/// matches a group node, and a group never matches a document node.
		/// </summary>
		Syncfusion.TreeView.Engine.TreeViewNode FindNode(Syncfusion.TreeView.Engine.TreeViewNodeCollection nodes, IHGroupResponse hGroupResponse)
		{
			foreach (var node in nodes)
			{
				if (node.Content is HDocumentResponse nodeDocument)
				{
					if (hGroupResponse is HDocumentResponse pathDocument)
					{
						if (!nodeDocument.Code.Equals(pathDocument.Code) || !nodeDocument.RevisionId.Equals(pathDocument.RevisionId))
						{
							continue;
						}

						return node; 
					}
				}

				if (node.Content is HGroupDocumentResponse nodeGroup)
				{
					if (hGroupResponse is HGroupDocumentResponse pathGroup)
					{
						if (nodeGroup.Name.Equals(pathGroup.Name) && nodeGroup.SortKey.Equals(pathGroup.SortKey))
						{
							return node;
						}
					}
				}
			}

			return null;
        }

		/// <summary>
		/// Consumes deletePathway from the front and so modifies the caller's list. For the path
		/// [groupA, groupB, doc], it finds groupA under node and recurses with [groupB, doc], then
		/// finds groupB and recurses with [doc]. There it removes doc from groupB's children and
		/// prunes empty ancestors. If any step finds no match, the walk stops and nothing is
		/// removed.
		/// </summary>
		void FollowPath(Syncfusion.TreeView.Engine.TreeViewNode node, List<IHGroupResponse> deletePathway)
        {
			// at the end of deletePathway
			if (deletePathway.Count == 1)
            {
				var match = FindNode(node.ChildNodes, deletePathway[0]);

				if (match != null)
                {
					// remove this node
					node.ChildNodes.Remove(match);
                }

				// loop backwards tree children recursively
				// and remove any node who has no more children in the path
				RecursiveNodeRemoval(node);
            }
			else
            {
				var match = FindNode(node.ChildNodes, deletePathway[0]);

				if (match != null)
                {
					deletePathway.RemoveAt(0);

					FollowPath(match, deletePathway);
                }
            }
        }

		/// <summary>
		/// Walks upward, removing each node left without children, until it reaches a node that
		/// still has children or the root, which has no parent.
		/// </summary>
		void RecursiveNodeRemoval(Syncfusion.TreeView.Engine.TreeViewNode node)
        {
			if (!node.HasChildNodes && node.ParentNode != null)
            {
				node.ParentNode.ChildNodes.Remove(node);
				RecursiveNodeRemoval(node.ParentNode);
			}
        }

		/// <summary>
		/// Runs 200 ms after appearing and writes the current theme back to itself, or writes "vt"
		/// when there is none. It is async void, so OnAppearing does not wait for it.
		/// </summary>
		async void ForceDayNightTheme()
        {
			await Task.Delay(200);

			var oldValue = DetailPageViewModel?.CurrentTheme ?? "vt";

			if (DetailPageViewModel != null)
            {
				DetailPageViewModel.CurrentTheme = oldValue;
            }
		}

		void SetupWebviewHandlers()
		{
			DocunetWebview?.SetEventAggregator(DetailPageViewModel?.EventAggregator);
		}

		void AssignDefaults()
		{
			string basePath;

			switch (Device.RuntimePlatform)
			{
				case "Android":
					basePath = DetailPageViewModel?.GetAndroidExternalStoragePath();
					DocunetWebview.BaseUrl = "file://" + basePath + PCLStorage.PortablePath.DirectorySeparatorChar + DetailPageViewModel?.GetApplicationName + PCLStorage.PortablePath.DirectorySeparatorChar;
					break;

				case "iOS":
					DocunetWebview.BaseUrl = System.IO.Path.Combine(PCLStorage.FileSystem.Current.LocalStorage.Path, DetailPageViewModel?.GetApplicationName);
					break;

				default:
					DocunetWebview.BaseUrl = System.IO.Path.Combine("ms-appdata:///local", DetailPageViewModel?.GetApplicationName);
					break;
			}
		}

		/// <summary>
		/// Runs the bundle's script in the web view and hands the result back through the bundle's
		/// Finished callback.
		/// </summary>
		async void InjectJavascript(JavascriptBundleArgs bundle)
		{
			var js = bundle.JScript;
			var result = await DocunetWebview.InjectJavascriptAsync(js);

			bundle.Finished(result);
		}

		/// <summary>
		/// Replaces each non-empty string key with a new string holding the same characters. It
		/// only descends into subgroups under such keys.
		/// </summary>
		void UpdateGroupHeaders(System.Collections.Generic.List<Syncfusion.DataSource.Extensions.GroupResult> groups)
		{
			foreach (var group in groups)
			{
				if (group.Key is string path)
				{
					if (!string.IsNullOrEmpty(path))
					{
						group.Key = new string(path.ToCharArray());


						if (group.SubGroups != null)
						{
							UpdateGroupHeaders(group.SubGroups.ToList());
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls NotifyInstall on every group depth-first, parents before their children.
		/// </summary>
		void UpdateHGroupHeaders(System.Collections.Generic.List<IHGroupResponse> groups)
		{
			foreach (var group in groups)
			{
				group.NotifyInstall();

				UpdateHGroupHeaders(group.Groups.ToList<IHGroupResponse>());
			}
		}

		/// <summary>
		/// Marshals to the main thread because the request can arrive from any thread. An index
		/// past the end is ignored.
		/// </summary>
		void SelectCorrectPDF(int index)
        {
			Device.BeginInvokeOnMainThread(async () =>
			{
				var thumbnails = DetailPageViewModel.PdfThumbnails;

				if (index < thumbnails.Count)
				{
					ThumbnailContainer.SelectedItem = thumbnails[index];

					// Thumbnail Index is compared one higher than the list position, so position 0
					// looks for Index 1.
					if (!IsItemInView(index + 1))
					{
						await Task.Delay(200); // just so the thumbnails are in view, before trying to scroll to them. otherwise, it wont scroll
						ThumbnailContainer.LayoutManager.ScrollToRowIndex(index, true);
					}
				}
			});
		}

		/// <summary>
		/// Shows the enable control, blocks touches on the strip, fades the strip out and then
		/// removes it from layout. The order keeps taps from reaching a half-faded strip.
		/// </summary>
		void HideThumbnails()
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				await PdfThumbnailEnable.FadeTo(1);
				ThumbnailContainerFrame.InputTransparent = true;
				await ThumbnailContainerFrame.FadeTo(0);
				ThumbnailContainerFrame.IsVisible = false;
			});
		}

		/// <summary>
		/// Runs the same sequence as HideThumbnails, with the same end state.
		/// </summary>
		void MaskThumbnails()
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				await PdfThumbnailEnable.FadeTo(1);
				ThumbnailContainerFrame.InputTransparent = true;
				await ThumbnailContainerFrame.FadeTo(0);
				ThumbnailContainerFrame.IsVisible = false;
			});
		}

		void HighlightThumbnail()
        {
			Device.BeginInvokeOnMainThread(async () =>
			{
				var currentIndex = DetailPageViewModel.PageIndex;
				var thumbnails = DetailPageViewModel.PdfThumbnails;

				// PageIndex is truncated to an int list position.
				var index = (int)currentIndex;

				if (DetailPageViewModel.CurrentTableState.CurrentDocument == null)
					return;

				var isPdf = DetailPageViewModel.CurrentTableState.CurrentDocument.IsPdf;

				// Only PDF documents have thumbnails to highlight; for anything else the selection
				// is left unchanged.
				if (isPdf && index < thumbnails.Count)
				{
					ThumbnailContainer.SelectedItem = thumbnails[index];

					if (!IsItemInView(index + 1))
					{
						await Task.Delay(200); // just so the thumbnails are in view, before trying to scroll to them. otherwise, it wont scroll
						ThumbnailContainer.LayoutManager.ScrollToRowIndex(index, true);
					}
				}
			});
		}
		
		/// <summary>
		/// Gives every thumbnail row a fixed 60-unit height; Handled tells the list to use this
		/// size.
		/// </summary>
		void OnQueryThumbnailItemSize(object sender, Syncfusion.ListView.XForms.QueryItemSizeEventArgs e)
		{
			e.ItemSize = 60d;
			e.Handled = true;
		}

		/// <summary>
		/// After confirmation, it first opens the current document in a new tab. It loads the held
		/// page only if that call reports success.
		/// </summary>
		async void OpenThumbnailInNewTab(object sender, Syncfusion.ListView.XForms.ItemHoldingEventArgs e)
        {
			var result = await DisplayAlert("New Tab", "Would you like to open this document in a new tab?", "Yes", "No");

			if (result)
            {
				var document = DetailPageViewModel.CurrentTableState.CurrentDocument;

				if (await DetailPageViewModel.UserOpensDocumentInNewTab(document))
				{
					DetailPageViewModel.LoadPageFromThumbnail((PDFThumbnail)e.ItemData);
				}
			}
        }

		void OnThumbnailSelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
			// This only checks AddedItems for null; together with the count check, it means at
			// least one item was added.
			var allItemsSelected = e.AddedItems != null;
            var eventContainsSelectedItem = e.AddedItems != null && e.AddedItems.Count > 0;

            if (allItemsSelected && eventContainsSelectedItem)
			{
				// Only the first added item is loaded; the as-cast yields null for any other item
				// type.
				var page = e.AddedItems[0] as PDFThumbnail;

				DetailPageViewModel?.LoadPageFromThumbnail(page);
			}
		}

		bool IsItemInView(int index)
		{
			// Returns whether or not an item is already in the view.
			// Aggregate gets stuck on this if there is an async event previously called
			// Deep copy it first to avoid
			var thumbnailItems = new List<PDFThumbnail>(thumbnailItemsInView);
			foreach (var thumbnail in thumbnailItems)
			{
				if (thumbnail.Index == index)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts loading the image for a thumbnail row as it scrolls into view.
		/// </summary>
		async void OnItemAppearing(object sender, Syncfusion.ListView.XForms.ItemAppearingEventArgs e)
		{
			var pdfThumbnail = e.ItemData as PDFThumbnail;

			DetailPageViewModel.LoadPDFThumbnail(pdfThumbnail);
		}
		
		/// <summary>
		/// Cancels any pending load for the row leaving view and drops its image so the source can
		/// be released.
		/// </summary>
		void OnItemDisappearing(object sender, Syncfusion.ListView.XForms.ItemDisappearingEventArgs e)
		{
			var pdfThumbnail = e.ItemData as PDFThumbnail;
			pdfThumbnail.TokenSource?.Cancel();
			pdfThumbnail.Source = null;
		}

		/// <summary>
		/// Records the axis on every tab-list scroll change.
		/// </summary>
		void OnTabScrollRowsChanged(object sender, Syncfusion.GridCommon.ScrollAxis.ScrollChangedEventArgs e)
        {
			scrollAxis = sender as Syncfusion.GridCommon.ScrollAxis.PixelScrollAxis;
		}

		/// <summary>
		/// Finds the activated tab's position by Id in the current Tabs list and scrolls to it; an
		/// unknown Id gives -1.
		/// </summary>
		void PositionService_TabActivated(object sender, TabEventArgs args)
        {
			var currentTab = args.Tab;
			var tabs = DetailPageViewModel.Tabs.ToList();
			var index = tabs.FindIndex(t => t.Id.Equals(currentTab.Id));

			ScrollToActiveTab(index);
		}
	}
}
