/*
 * View model for the installs detail page. The constructor stores its services, subscribes to
 * aggregator events (popup, pin, split mode, rotation, downloads finished), hooks property changes
 * from the web view service, update service, table state and display, marks installs active and
 * loads the installations; Destroy removes those same subscriptions. Most handlers only re-raise
 * property changes so that bindings such as ShowUpdatesHamburgerIcon and FilterUpdatesBlocked are
 * read again, while ShowInstallDetails and HideInstallDetails tell the view when to change its
 * detail activity.
 */
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Updates;
using Docunet.Model.Documents;
using Docunet.Services;
using static Docunet.Services.StaticMethods;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Docunet.Services.Wrappers;
using System;
using Dordetro.Core.Model.AppData;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels
{
	public class InstallsDetailPageViewModel : ViewModelBase
	{
		private readonly IDordetroService dordetroService;
		private readonly ITokenService tokenService;
		private readonly ISearchService searchService;

		private IPageDialogService pageDialogService;
		private IStorageService storageService;
		private IDocunetUpdateService docunetUpdateService;
		private IDocunetManualService docunetManualService;
		private IThemeService themeService;
		private IAnnotateService annotateService;
		private IUserService userService;
		private IDocunetWebViewService docunetWebViewService;
		private ILayoutService layoutService;

		private DelegateCommand showMasterCommand;
		private double pageWidth;
		private double pageHeight;
		private IJavascriptControllerService javascriptControllerService;
		private Thickness docunetWebviewContainerMargin = new Thickness(0, 48, 0, 50);
		private GridLength tableColumnWidth = GridLength.Star;

		public InstallsDetailPageViewModel(
			INavigationService navigationService,
			IEventAggregator eventAggregator,
			IDocunetUpdateService docunetUpdateService,
			IDocunetManualService docunetManualService,
			ILoggingService loggingService,
			IAnnotateService annotateService,
			IDordetroService dordetroService,
			IUserService userService,
			IAppService appService,
			ITokenService tokenService,
			IDocunetWebViewService docunetWebViewService,
			IJavascriptControllerService javascriptControllerService,
			ISearchService searchService,
			IPageDialogService pageDialogService,
			IStorageService storageService,
			IThemeService themeService,
			ILayoutService layoutService) : base(navigationService, appService, loggingService, eventAggregator)
		{
			JavascriptControllerService = javascriptControllerService;
			this.dordetroService = dordetroService;
			this.tokenService = tokenService;
			DocunetManualService = docunetManualService;
			DocunetUpdateService = docunetUpdateService;
			AnnotateService = annotateService;
			UserService = userService;
			DocunetWebViewService = docunetWebViewService;
			this.searchService = searchService;
			this.pageDialogService = pageDialogService;
			this.storageService = storageService;
			ThemeService = themeService;
			this.layoutService = layoutService;

			ShowMasterCommand = new DelegateCommand(ShowMaster);
			ClearFilterCommand = new DelegateCommand(ClearFilter);

			EventAggregator.GetEvent<ShowPubHubPopup>().Subscribe(HandleShowPubHubPopup);
			EventAggregator.GetEvent<PinChangedEvent>().Subscribe(PinChangedByRenderer);
			EventAggregator.GetEvent<SplitModeChangedEvent>().Subscribe(SplitChanged);
			EventAggregator.GetEvent<DeviceRotatedEvent>().Subscribe(OnDeviceOriented);
			// HideInstalls turns the downloads-finished flag into a HideInstallDetails event.
			EventAggregator.GetEvent<PerformDownloadsFinallyEvent>().Subscribe(HideInstalls);

            DocunetWebViewService.PropertyChanged += DocunetWebViewService_OnPropertyChanged;
			// Both services feed one handler, which tells them apart by property name.
			DocunetUpdateService.PropertyChanged += DocunetWebViewService_OnPropertyChanged;
			// CurrentTableState is read through DocunetWebViewService, so this subscription must
			// come after that property is assigned.
			CurrentTableState.PropertyChanged += OnTableStatePropertyChanged;
			DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;

			RaisePropertyChangeHamburgerIcon();
			// Marks installs active on the update service before requesting the installations to
			// display.
			DocunetUpdateService.IsInstallsActive = true;
			DocunetUpdateService.GetAllInstallationsForDisplay();
			UpdateHamburgerBadgeNumber();

			this.layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
		}

		public event EventHandler<InstallDetailsEvent> ShowInstallDetails;
		public event EventHandler<InstallDetailsEvent> HideInstallDetails;

		public DelegateCommand ShowMasterCommand
		{
			get => showMasterCommand;
			set => SetProperty(ref showMasterCommand, value);
		}

		public DocunetConfiguration DocunetConfiguration
		{
			get => layoutService.DocunetConfiguration;
		}

		/// <summary>
		/// False without a web view service; true in portrait or on a phone. Otherwise it is true
		/// only when the left pane is not pinned and the split mode is Regular, so a pinned tablet
		/// in landscape gets false.
		/// </summary>
		public bool ShowUpdatesHamburgerIcon
		{
			get
			{
				if (DocunetWebViewService is null)
				{
					return false;
				}
				if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait || Device.Idiom == TargetIdiom.Phone)
				{
					return true;
				}
				else
				{
					return !DocunetConfiguration.LeftPinned && CurrentSplitMode == ScreenSplitMode.Regular;
				}
			}
		}

		public bool IsInstallsActive
		{
			// Forwards to the web view service, which holds the value.
			get => DocunetWebViewService.IsInstallsActive;
			set => DocunetWebViewService.IsInstallsActive = value;
		}

		public IDocunetUpdateService DocunetUpdateService
		{
			get => docunetUpdateService;
			set => SetProperty(ref docunetUpdateService, value);
		}

		public IDocunetManualService DocunetManualService
		{
			get => docunetManualService;
			set => SetProperty(ref docunetManualService, value);
		}

		public IThemeService ThemeService
		{
			get => themeService;
			set => SetProperty(ref themeService, value);
		}

		public IAnnotateService AnnotateService
		{
			get => annotateService;
			set => SetProperty(ref annotateService, value);
		}

		public IUserService UserService
		{
			get => userService;
			set => SetProperty(ref userService, value);
		}

		public IDocunetWebViewService DocunetWebViewService
		{
			get => docunetWebViewService;
			set => SetProperty(ref docunetWebViewService, value);
		}

		public TableState CurrentTableState
		{
			get => DocunetWebViewService.CurrentTableState;
		}

		public Thickness DocunetWebviewContainerMargin
		{
			get => docunetWebviewContainerMargin;
			set => SetProperty(ref docunetWebviewContainerMargin, value);
		}

		/// <summary>
		/// Mirrors InstallingUpdates; the property-changed handler raises it when that value
		/// changes.
		/// </summary>
		public bool FilterUpdatesBlocked => DocunetUpdateService.InstallingUpdates;

		public ObservableCollection<IHGroupResponse> HInstalls => DocunetUpdateService.HInstalls;

		public double PageWidth
		{
			get => pageWidth;
			set
			{
				SetProperty(ref pageWidth, value);
				// Setting the width also sets the column to that many absolute units; for example,
				// 768 gives GridLength(768).
				TableColumnWidth = new GridLength(PageWidth);
			}
		}

		public double PageHeight
		{
			get => pageHeight;
			set => SetProperty(ref pageHeight, value);
		}

		public GridLength TableColumnWidth
		{
			get => tableColumnWidth;
			set => SetProperty(ref tableColumnWidth, value);
		}
		public DelegateCommand ClearFilterCommand { get; set; }
		public IJavascriptControllerService JavascriptControllerService
		{
			get => javascriptControllerService;
			set => SetProperty(ref javascriptControllerService, value);
		}

		public void OnDeviceOriented(DisplayOrientation orientation)
		{
			RaisePropertyChangeHamburgerIcon();
		}

		/// <summary>
		/// Removes every handler the constructor attached, so the services and aggregator stop
		/// calling into this instance.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			CurrentTableState.PropertyChanged -= OnTableStatePropertyChanged;
			DocunetWebViewService.PropertyChanged -= DocunetWebViewService_OnPropertyChanged;
			DocunetUpdateService.PropertyChanged -= DocunetWebViewService_OnPropertyChanged;

			layoutService.OnTextSizeChanged -= LayoutService_OnTextSizeChanged;

			EventAggregator.GetEvent<ShowPubHubPopup>().Unsubscribe(HandleShowPubHubPopup);
			EventAggregator.GetEvent<SplitModeChangedEvent>().Unsubscribe(SplitChanged);
			EventAggregator.GetEvent<PinChangedEvent>().Unsubscribe(PinChangedByRenderer);
			EventAggregator.GetEvent<DeviceRotatedEvent>().Unsubscribe(OnDeviceOriented);
			EventAggregator.GetEvent<PerformDownloadsFinallyEvent>().Unsubscribe(HideInstalls);
			DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
		}

		/// <summary>
		/// Detail activity is hidden before leaving, both here and in NavigateToUpdatesPage.
		/// </summary>
		internal async Task NavigateToDetailsPage()
		{
			HideInstallDetails?.Invoke(this, new InstallDetailsEvent(false));
			await NavigationService.GoBackToRootAsync();
		}

		internal async Task NavigateToUpdatesPage()
		{
			HideInstallDetails?.Invoke(this, new InstallDetailsEvent(false));
			await NavigationService.NavigateAsync("UpdatesDetailPage");
		}

		private void LayoutService_OnTextSizeChanged(object sender, double e)
		{
			// Stores the new scale, raises its change and asks the base class to redraw.
			TextScaleFactor = e;
			RaisePropertyChanged(nameof(TextScaleFactor));
			RaiseRequireRedraw();
		}

		private void HideInstalls(bool fromCheckForUpdates)
		{
			// ShowActivity is the inverse of fromCheckForUpdates.
			HideInstallDetails?.Invoke(this, new InstallDetailsEvent(!fromCheckForUpdates));
		}

		private void SplitChanged(ScreenSplitMode splitMode)
		{
			CurrentSplitMode = splitMode;
			RaisePropertyChangeHamburgerIcon();
		}

		/// <summary>
		/// The layout service and configuration are written only when the renderer's value differs;
		/// the icon binding is refreshed either way.
		/// </summary>
		private void PinChangedByRenderer(bool rendererSaysScreenIsPinned)
		{
			if (layoutService.IsPinned != rendererSaysScreenIsPinned)
			{
				layoutService.IsPinned = rendererSaysScreenIsPinned;
				DocunetConfiguration.LeftPinned = rendererSaysScreenIsPinned;
			}
			RaisePropertyChangeHamburgerIcon();
		}

		private void ClearFilter()
		{
			DocunetUpdateService.InstallFilter = string.Empty;
		}

		private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(ShowUpdatesHamburgerIcon));
		}

		/// <summary>
		/// Only the InstallingUpdates and HInstalls names get special handling; any other name is
		/// re-raised together with the icon flag. The badge number is recalculated after every
		/// change.
		/// </summary>
		private void DocunetWebViewService_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(DocunetUpdateService.InstallingUpdates):
					{
						RaisePropertyChanged(nameof(FilterUpdatesBlocked));
						break;
					}
				case nameof(DocunetUpdateService.HInstalls):
					{
						ShowInstallDetails?.Invoke(this, new InstallDetailsEvent(false));
						RaisePropertyChanged(e.PropertyName);
						break;
					}
				default:
					RaisePropertyChanged(e.PropertyName);
					RaisePropertyChanged(nameof(ShowUpdatesHamburgerIcon));
					break;
			}
			UpdateHamburgerBadgeNumber();
		}

		private void ShowMaster()
		{
			// The pane is shown when it is not pinned, on a phone, or in portrait; a pinned pane
			// on a non-phone in landscape publishes nothing.
			var leftPaneShouldBeShown = !DocunetConfiguration.LeftPinned || Device.Idiom == TargetIdiom.Phone || App.Orientation == DisplayOrientation.Portrait;
			if (leftPaneShouldBeShown)
			{
				EventAggregator.GetEvent<ShowLeftPaneEvent>().Publish();
			}
		}

		private void HandleShowPubHubPopup()
		{
			// Dispatches the popup navigation to the main thread, whichever thread published the
			// event.
			Device.BeginInvokeOnMainThread(async () =>
				await NavigationService.NavigateAsync("DocumentChangeOverPopup"));
		}

		private void HandleWebViewMargins(WebViewMarginsEventArgs args)
		{
			HandleWebViewMargins(args.TopMargin, args.BottomMargin);
		}

		private void RaisePropertyChangeHamburgerIcon()
		{
			RaisePropertyChanged(nameof(ShowUpdatesHamburgerIcon));
		}

		private void OnTableStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			RaisePropertyChanged("CurrentTableState");
		}

		/// <summary>
		/// Phones get no margins. Elsewhere, each flag adds its own edge: top true and bottom false
		/// give (0, 48, 0, 0).
		/// </summary>
		private void HandleWebViewMargins(bool topMargin, bool bottomMargin)
		{
			if (Device.Idiom == TargetIdiom.Phone)
			{
				DocunetWebviewContainerMargin = new Thickness(0, 0, 0, 0);
				return;
			}

			DocunetWebviewContainerMargin = new Thickness(0, topMargin ? 48 : 0, 0, bottomMargin ? 50 : 0);
		}

		/// <summary>
		/// Carries the ShowActivity flag to the ShowInstallDetails and HideInstallDetails
		/// listeners.
		/// </summary>
		public class InstallDetailsEvent : EventArgs
		{
			public InstallDetailsEvent(bool showActivity)
			{
				ShowActivity = showActivity;
			}

			public bool ShowActivity { get; private set; }
		}
	}
}
