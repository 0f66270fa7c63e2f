/*
 * Waits on the no-connection screen for network access to return. The constructor subscribes to
 * Xamarin.Essentials connectivity changes and loads the logo. As soon as access becomes full or
 * constrained internet, the handler navigates to the authentication page. Destroy removes the
 * handler.
 */
using Prism.Navigation;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Prism.Events;
using Docunet.Services;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels
{
	public class NoConnectionPageViewModel : ViewModelBase
	{
		private ImageSource _logoSource;

		public ImageSource LogoImage
		{
			get => _logoSource;
			set => SetProperty(ref _logoSource, value);
		}

		public NoConnectionPageViewModel(INavigationService navigationService, IAppService appService, ILoggingService loggerFacade, IEventAggregator eventAggregator) : base(navigationService, appService, loggerFacade, eventAggregator)
		{
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // The logo is set through the backing field, so no change notification is raised; this
            // relies on it being assigned before any binding reads it.
            _logoSource = StaticMethods.GetImagePath("icon.png");
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Both full internet and constrained internet count as connected; every other access
            // level keeps the user on this page.
            if (e.NetworkAccess == NetworkAccess.Internet || e.NetworkAccess == NetworkAccess.ConstrainedInternet)
            {
                NavigationService.NavigateAsync("/AuthenticationPage");
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }
    }
}
