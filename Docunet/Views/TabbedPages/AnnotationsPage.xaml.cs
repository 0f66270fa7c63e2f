/*
 * Shows annotation results in a Syncfusion list view whose item, left-swipe and right-swipe
 * templates are built in the constructor, each loader getting this page as its parent value. The
 * view model, read from BindingContext, drives the list through its RequestRedraw and ResetSwipe
 * events, which are run on the main thread, and through aggregator events for scrolling to an
 * annotation and for tab changes. Destroy removes every subscription the constructor made,
 * destroys the view model if it is destructible, and then clears BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Docunet.Behaviours;
using Docunet.Events;
using Docunet.Events.Navigation;
using Docunet.Services.Extras;
using Docunet.ViewModels.TabbedPages;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Dordetro.Core.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnotationsPage : ContentPage, IActiveAware, IDestructible
    {
        private bool isActive;

        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Yields null when BindingContext is another type. The constructor and Destroy use it
        /// without a null check, so BindingContext must already be an AnnotationsPageViewModel when
        /// they run.
        /// </summary>
        internal AnnotationsPageViewModel AnnotationsPageViewModel => BindingContext as AnnotationsPageViewModel;

        /// <summary>
        /// Raises IsActiveChanged only on a real change, so setting true twice raises it once.
        /// </summary>
        public bool IsActive { get => isActive; set { if (isActive != value) { isActive = value; IsActiveChanged?.Invoke(this, EventArgs.Empty); } } }



        public AnnotationsPage()
        {
            InitializeComponent();
            // The loader is created inside the factory, so each item view built by the list gets
            // its own loader that points back to this page.
            AnnotationResultsDataControl.ItemTemplate = new DataTemplate(() => new AnnotationItemTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate());
            LeftSwipeNewTabTemplate = CreateAnnotationSwipeTemplate();
            RightSwipeToDeleteTemplate = new DataTemplate(() => new RightSwipeToDeleteTemplateLoader { parentValues = new object[] { this } }.LoadDataTemplate());
            AnnotationResultsDataControl.LeftSwipeTemplate = LeftSwipeNewTabTemplate;
            AnnotationResultsDataControl.RightSwipeTemplate = RightSwipeToDeleteTemplate;

            AnnotationsPageViewModel.RequestRedraw += AnnotationsPageViewModel_RequestRedraw;
            AnnotationsPageViewModel.ResetSwipe += AnnotationsPageViewModel_ResetSwipe;

            // Both aggregator subscriptions are removed in Destroy with the same handler
            // references.
            AnnotationsPageViewModel.EventAggregator.GetEvent<ScrollToActiveAnnotation>().Subscribe(HandleScroll);
            AnnotationsPageViewModel.EventAggregator.GetEvent<TabbedPageChangedEvent>().Subscribe(HandleTabChanged);

            if (Device.RuntimePlatform == Device.UWP)
            {
                Title = "Annotations";
            }
        }

        public void Destroy()
        {
            AnnotationsPageViewModel.EventAggregator.GetEvent<ScrollToActiveAnnotation>().Unsubscribe(HandleScroll);
            AnnotationsPageViewModel.EventAggregator.GetEvent<TabbedPageChangedEvent>().Unsubscribe(HandleTabChanged);

            AnnotationsPageViewModel.RequestRedraw -= AnnotationsPageViewModel_RequestRedraw;
            AnnotationsPageViewModel.ResetSwipe -= AnnotationsPageViewModel_ResetSwipe;

            // This runs after the unsubscriptions above, because clearing BindingContext below
            // turns AnnotationsPageViewModel into null for any handler that still fires.
            if (BindingContext is IDestructible d)
            {
                d.Destroy();
            }

            BindingContext = null;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance closes any edit in progress by passing "Done" to the view model.
            AnnotationsPageViewModel.HandleAnnotationEdit("Done");

            // When the shared static flag is set, the container is pushed down by the shared
            // padding height.
            if (ViewModels.ViewModelBase.OverideTopPadding)
            {
                DocunetPageContainer.Padding = new Thickness(0, ViewModels.ViewModelBase.HeightToPad, 0, 0);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves back navigation to the default handling.
            return false;
        }

        private async void AnnotationsPageViewModel_ResetSwipe(object sender, EventArgs e)
        {
            // Work is sent to the main thread because the view model may raise this event from any
            // thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                AnnotationResultsDataControl.ResetSwipe(false);
                AnnotationResultsDataControl.RefreshListViewItem(-1, -1, false);
            });
        }

        private async void AnnotationsPageViewModel_RequestRedraw(object sender, EventArgs e)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                AnnotationResultsDataControl.ForceLayout();
            });
        }

        /// <summary>
        /// Scrolls with animation just far enough to make the annotation visible. Failures are
        /// logged, not rethrown, so an error here does not escape the event callback.
        /// </summary>
        private void HandleScroll(MarshalledAnnotationResult annotation)
        {
            try
            {
                AnnotationsPageViewModel?.LoggerFacade.LogWithExtra("HandleScroll", new Dictionary<string, string>() { { "Action", "Scrolling" } }, Category.Info, Priority.Medium);
                AnnotationResultsDataControl.ScrollTo(annotation, Syncfusion.ListView.XForms.ScrollToPosition.MakeVisible, true);
                AnnotationsPageViewModel?.LoggerFacade.LogWithExtra("HandleScroll", new Dictionary<string, string>() { { "Action", "Scroll Complete" } }, Category.Info, Priority.Medium);
            }
            catch (Exception e)
            {
                AnnotationsPageViewModel?.LoggerFacade.LogException(e, $"Failed ScrollToActiveAnnotation");
            }
        }

        private void HandleTabChanged(IActiveAware page)
        {
            // Only acts when the newly active page is this page type. On iOS and Android it calls
            // OnAppearing directly, which repeats the edit reset and the padding.
            if (page is AnnotationsPage page1)
            {
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                {
                    OnAppearing();
                }
            }
        }

        private async void AnnotationResultsDataControl_ItemDragging(object sender, Syncfusion.ListView.XForms.ItemDraggingEventArgs e)
        {
            Syncfusion.ListView.XForms.SfListView annotationsListView = sender as Syncfusion.ListView.XForms.SfListView;

            // Other drag actions are ignored. On drop it waits 100 ms and then passes the list
            // view and the event args to the view model.
            if (e.Action == Syncfusion.ListView.XForms.DragAction.Drop)
            {
                await Task.Delay(100);
                AnnotationsPageViewModel?.AnnotationItemDropped(annotationsListView, e);
            }
        }

        private void AnnotationResultsDataControl_QueryItemSize(object sender, Syncfusion.ListView.XForms.QueryItemSizeEventArgs e)
        {
            // Assigns the proposed size back unchanged and marks the event handled, so each item
            // keeps the size the list already computed.
            e.ItemSize = e.ItemSize;
            e.Handled = true;
        }
    }
}
