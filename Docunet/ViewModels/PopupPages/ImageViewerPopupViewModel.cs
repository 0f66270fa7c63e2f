/*
 * Backs a popup that displays an image passed in by navigation and forwards rotate, zoom and reset
 * requests to subscribers through the event aggregator rather than changing the image itself. Each
 * command is created once in the constructor and wraps a private handler that publishes one event.
 * The close command instead publishes a reset and a close and then pops the popup. The icon
 * properties name image files resolved by StaticMethods.GetImagePath.
 */
using Docunet.Events.Layout;
using Docunet.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.PopupPages
{
    public class ImageViewerPopupViewModel : ViewModelBase
    {
        public ImageViewerPopupViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator,
            IAppService appService,
            ILoggingService loggingService) : base(navigationService, appService, loggingService, eventAggregator)
        {
            // The async lambda makes this command fire-and-forget, so Execute returns before
            // PopAsync finishes.
            CloseImageViewerCommand = new DelegateCommand(async () =>
            {
                await Close();
            });

            RotateImageViewerCommand = new DelegateCommand(RotateViewedImage);

            ZoomInImageViewerCommand = new DelegateCommand(ZoomInViewedImage);

            ZoomOutImageViewerCommand = new DelegateCommand(ZoomOutViewedImage);

            ZoomResetImageViewerCommand = new DelegateCommand(ZoomResetViewedImage);
        }

        /// <summary>
        /// Expression-bodied, so each get calls GetImagePath again instead of caching the result.
        /// </summary>
        public ImageSource ZoomInImage => StaticMethods.GetImagePath("ic_magnify_plus.png");

        public ImageSource ZoomOutImage => StaticMethods.GetImagePath("ic_magnify_minus.png");

        public ImageSource ZoomResetImage => StaticMethods.GetImagePath("ic_magnify_reset.png");

        public ImageSource CloseImage => StaticMethods.GetImagePath("ic_close_tab_large.png");

        public ImageSource RotateImage => StaticMethods.GetImagePath("ic_pdf_rotate.png");

        private ImageSource viewImage;
        /// <summary>
        /// Set from the navigation parameter in OnNavigatedTo; SetProperty raises a change only
        /// when the new image differs.
        /// </summary>
        public ImageSource ViewImage
        {
            get { return viewImage; }
            set { SetProperty(ref viewImage, value); }
        }

        private DelegateCommand closeImageViewerCommand;
        public DelegateCommand CloseImageViewerCommand
        {
            get { return closeImageViewerCommand; }
            set { SetProperty(ref closeImageViewerCommand, value); }
        }

        private DelegateCommand rotateImageViewerCommand;
        public DelegateCommand RotateImageViewerCommand
        {
            get { return rotateImageViewerCommand; }
            set { SetProperty(ref rotateImageViewerCommand, value); }
        }

        private DelegateCommand zoomInImageViewerCommand;
        public DelegateCommand ZoomInImageViewerCommand
        {
            get { return zoomInImageViewerCommand; }
            set { SetProperty(ref zoomInImageViewerCommand, value); }
        }

        private DelegateCommand zoomOutImageViewerCommand;
        public DelegateCommand ZoomOutImageViewerCommand
        {
            get { return zoomOutImageViewerCommand; }
            set { SetProperty(ref zoomOutImageViewerCommand, value); }
        }

        private DelegateCommand zoomResetImageViewerCommand;
        public DelegateCommand ZoomResetImageViewerCommand
        {
            get { return zoomResetImageViewerCommand; }
            set { SetProperty(ref zoomResetImageViewerCommand, value); }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The explicit cast throws if the "image" value is present but not an ImageSource, and
            // a null value leaves ViewImage null.
            ViewImage = (ImageSource)parameters["image"];
        }

        private void RotateViewedImage()
        {
            EventAggregator.GetEvent<RotateImageViewer>().Publish();
        }

        private void ZoomInViewedImage()
        {
            // The bool selects the direction on the shared ZoomTranslateImageViewer event: true
            // zooms in and false zooms out.
            EventAggregator.GetEvent<ZoomTranslateImageViewer>().Publish(true);
        }

        private void ZoomOutViewedImage()
        {
            EventAggregator.GetEvent<ZoomTranslateImageViewer>().Publish(false);
        }

        private void ZoomResetViewedImage()
        {
            EventAggregator.GetEvent<ResetImageViewer>().Publish();
        }

        private async Task Close()
        {
            // Reset is published before close, so subscribers receive the same reset as the zoom
            // reset command before the close notification.
            EventAggregator.GetEvent<ResetImageViewer>().Publish();

            EventAggregator.GetEvent<CloseImageViewer>().Publish();

            // Pops whichever popup is topmost in PopupNavigation, not specifically this one.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
