/*
 * Shows an image in a pinch-and-pan container and passes zoom, reset and rotate events from the
 * view model's event aggregator to that container. Handlers are subscribed in OnAppearing and
 * unsubscribed in OnDisappearing, so they run only while the popup is on screen. A layout handler
 * shrinks the toolbar button margins when the close button would overflow its row.
 */
using Docunet.Events.Layout;
using Docunet.ViewModels.PopupPages;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewerPopup : PopupPage, IDestructible
    {
        public ImageViewerPopup()
        {
            InitializeComponent();
        }

        #region -- Public properties --

        /// <summary>
        /// Yields null unless BindingContext is an ImageViewerPopupViewModel, so the binding
        /// context must be set before the appearing and disappearing overrides use it.
        /// </summary>
        internal ImageViewerPopupViewModel ImageViewerPopupViewModel => BindingContext as ImageViewerPopupViewModel;

        #endregion

        #region -- Public methods --

        /// <summary>
        /// Empty; removing the event subscriptions is left to OnDisappearing.
        /// </summary>
        public void Destroy() { }

        #endregion

        #region -- Overrides --

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ImageViewerPopupViewModel.EventAggregator.GetEvent<ResetImageViewer>().Subscribe(HandleResetImageViewer);
            ImageViewerPopupViewModel.EventAggregator.GetEvent<ZoomTranslateImageViewer>().Subscribe(HandleZoomInTranslation);
            ImageViewerPopupViewModel.EventAggregator.GetEvent<RotateImageViewer>().Subscribe(HandleRotateImageViewer);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Passes the same handler methods used in OnAppearing so that each subscription made
            // there is the one removed here.
            ImageViewerPopupViewModel.EventAggregator.GetEvent<ResetImageViewer>().Unsubscribe(HandleResetImageViewer);
            ImageViewerPopupViewModel.EventAggregator.GetEvent<ZoomTranslateImageViewer>().Unsubscribe(HandleZoomInTranslation);
            ImageViewerPopupViewModel.EventAggregator.GetEvent<RotateImageViewer>().Unsubscribe(HandleRotateImageViewer);
        }

        #endregion

        #region -- Private helpers -- 

        private void ImageViewerPopup_LayoutChanged(object sender, EventArgs e)
        {
            var containerBounds = ImageViewerControls.Bounds;
            var closeImageBounds = ImageClose.Bounds;
            // Compares the close button's right edge with the container width. For example, X 300
            // plus width 40 gives 340, which is over a width of 320, so the compact margins (outer
            // 10, inner 5) are used; otherwise the wider ones (outer 20, inner 10) are.
            if (closeImageBounds.X + closeImageBounds.Width > containerBounds.Width)
            {
                ImageZoomOut.Margin = new Thickness(10, 0, 5, 0);
                ImageZoomReset.Margin = new Thickness(5, 0, 5, 0);
                ImageZoomIn.Margin = new Thickness(5, 0, 5, 0);
                ImageRotate.Margin = new Thickness(5, 0, 10, 0);
                ImageClose.Margin = new Thickness(5, 0, 5, 0);
            }
            else
            {
                ImageZoomOut.Margin = new Thickness(20, 0, 10, 0);
                ImageZoomReset.Margin = new Thickness(10, 0, 10, 0);
                ImageZoomIn.Margin = new Thickness(10, 0, 10, 0);
                ImageRotate.Margin = new Thickness(10, 0, 20, 0);
                ImageClose.Margin = new Thickness(10, 0, 10, 0);
            }
        }

        private void HandleResetImageViewer()
        {
            PinchAndPanContainer.ResetZoom();
        }

        private void HandleZoomInTranslation(bool zoomIn)
        {
            // The event payload picks the direction: true zooms in, false zooms out.
            if (zoomIn)
                PinchAndPanContainer.ZoomIn();
            else
                PinchAndPanContainer.ZoomOut();
        }

        /// <summary>
        /// Async void because the event callback returns nothing; it awaits the Task-returning
        /// rotate helper.
        /// </summary>
        private async void HandleRotateImageViewer()
        {
            await HandleRotateImage();
        }

        private async Task HandleRotateImage()
        {
            await PinchAndPanContainer.RotateTo();
        }

        #endregion
    }
}
