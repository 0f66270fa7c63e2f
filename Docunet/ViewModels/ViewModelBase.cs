/*
 * Base for the app's view models: it keeps the navigation, app, logging and event services it is
 * given and gets the layout and update services from the Prism application container. The
 * constructor subscribes to text-size and debug-option events, and Destroy must run to remove both
 * handlers. A text-size change updates TextScaleFactor and raises RequestRedraw. Safe mode,
 * debug-output visibility and top padding live in static members, so every view model shares them.
 */
using System;
using System.Linq;
using Docunet.Events;
using Docunet.Model.Documents;
using Docunet.Services;
using static Docunet.Services.StaticMethods;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Dordetro.Core;
using Dordetro.Core.Services.Interfaces;
using static Prism.PrismApplicationBase;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels
{
    public abstract class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        private readonly ILayoutService layoutService;                       // It's worth keeping a reference to service for teardown.
        private readonly IDocunetUpdateService docunetUpdateService;

        public ViewModelBase(
            INavigationService navigationService,
            IAppService appService,
            ILoggingService loggerFacade,
            IEventAggregator eventAggregator,
            IDocunetUpdateService docunetUpdateService = null)
        {
            NavigationService = navigationService;
            AppService = appService;
            LoggerFacade = loggerFacade;
            EventAggregator = eventAggregator;
            // With no update service passed in, one is resolved from the application container, so
            // that container must be ready before any view model is built.
            this.docunetUpdateService = docunetUpdateService ?? (IDocunetUpdateService)Current.Container.Resolve(typeof(IDocunetUpdateService));

            layoutService = (ILayoutService)Current.Container.Resolve(typeof(ILayoutService));
            // This subscription keeps the view model reachable from the layout service until
            // Destroy removes it.
            layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;

            // ResetLayout fills in the missing configuration before the text size is read; the
            // null check on that read still falls back to a scale of 1.
            if (layoutService.DocunetConfiguration == null)
            {
                layoutService.ResetLayout();
            }
            // DocunetConfiguration can only be null at the very first app launch, then it will always have a config at this point.
            TextScaleFactor = layoutService.DocunetConfiguration == null ? 1 : layoutService.DocunetConfiguration.TextSize;

            // This handler stays subscribed until Destroy runs.
            LoggerFacade.DebugOptionChanged += LoggerFacade_DebugOptionChanged;
        }

        public event EventHandler RequestRedraw;


        public Docunet.Services.StaticMethods.ScreenSplitMode CurrentSplitMode
        {
            get { return currentSpltMode; }
            set { SetProperty(ref currentSpltMode, value); }
        }

        public ILoggingService LoggerFacade { get; private set; }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// The backing field is static, so setting it on any instance changes the value every view
        /// model reads, but only that instance raises PropertyChanged.
        /// </summary>
        public virtual bool IsInSafeMode
        {
            get { return isInSafeMode; }
            set { SetProperty(ref isInSafeMode, value); }
        }
        /// <summary>
        /// Reads false whenever debug logging is off, even though the shared flag starts true; the
        /// setter also notifies DebugOptionText because that text is derived from this value.
        /// </summary>
        public virtual bool ShowDebugOutput
        {
            get { return showOutput && IsInDebugMode; }
            set
            {
                SetProperty(ref showOutput, value);
                RaisePropertyChanged("DebugOptionText");
            }
        }
        // Can only show in debug mode.
        public virtual bool IsInDebugMode
        {
            get { return LoggerFacade.DebugLoggingEnabled; }
        }

        public string DebugOptionText
        {
            get
            {
                if (ShowDebugOutput)
                {
                    return "Hide";
                }
                return "Show";
            }
        }

        /// <summary>
        /// The getter builds a new Thickness from the application's current inset on each read and
        /// puts it on the bottom edge only.
        /// </summary>
        public Xamarin.Forms.Thickness SafeInsetThickness
        {
            get { return new Xamarin.Forms.Thickness(0, 0, 0, DordetroPrismApplication.SafeInsetsTopBottomDP); }
            set { SetProperty(ref safeInsetThickness, value); }
        }

        public bool ShowHamburgerBadge
        {
            get => showHamburgerBadge;
            set => SetProperty(ref showHamburgerBadge, value);
        }

        public string HamburgerBadgeNumber
        {
            get => hamburgerBadgeNumber;
            set => SetProperty(ref hamburgerBadgeNumber, value);
        }

        public double TextScaleFactor
        {
            get => textScaleFactor;
            set => SetProperty(ref textScaleFactor, value);
        }

        public static bool OverideTopPadding { get; private set; } = false;
        public static int HeightToPad { get; private set; } = 0;


        public IEventAggregator EventAggregator { get; private set; }
        public IAppService AppService { get; private set; }
        protected INavigationService NavigationService { get; private set; }

        /// <summary>
        /// Once set, the shared padding flag stays true, because no member here sets it back to
        /// false.
        /// </summary>
        public static void SetAdjustTopPadding(int heightToPad)
        {
            OverideTopPadding = true;
            HeightToPad = heightToPad;
        }
        /// <summary>
        /// This writes the shared field directly, so no PropertyChanged is raised for IsInSafeMode.
        /// </summary>
        public static void SetSafeMode(bool isInSafeMode)
        {
            ViewModelBase.isInSafeMode = isInSafeMode;
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Removes the two handlers the constructor added; derived classes that override this
        /// should call the base method.
        /// </summary>
        public virtual void Destroy()
        {
            layoutService.OnTextSizeChanged -= LayoutService_OnTextSizeChanged;
            LoggerFacade.DebugOptionChanged -= LoggerFacade_DebugOptionChanged;
        }

        protected void RaiseRequireRedraw()
        {
            RequestRedraw?.Invoke(this, new EventArgs());
        }

        protected void UpdateHamburgerBadgeNumber()
        {
            // Counts only mandatory updates plus unread documents: for example, 2 mandatory
            // updates and 3 unread give "5", SetBadge(5) and a visible badge; a total of 0 gives
            // an empty string, SetBadge(0) and a hidden badge.
            var count = docunetUpdateService.AvailableUpdates.Count(u => u.Mandatory) + docunetUpdateService.NumberUnreadDocuments;

            HamburgerBadgeNumber = count > 0 ? count.ToString() : string.Empty;

            AppService.SetBadge(count);
            ShowHamburgerBadge = count > 0;
        }

        private void LoggerFacade_DebugOptionChanged(object sender, bool e)
        {
            // Update internal status because the event doesn't indicate what has changed.
            RaisePropertyChanged("IsInDebugMode");
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            // SetProperty raises a notification only when the value changes, so the explicit raise
            // below notifies even when the size is unchanged.
            TextScaleFactor = e;
            RaisePropertyChanged("TextScaleFactor");
            RequestRedraw?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// These static flags are shared by all view models.
        /// </summary>
        private static bool isInSafeMode = false;
        private static bool showOutput = true;

        private bool showHamburgerBadge;
        private string hamburgerBadgeNumber;
        private string title;
        private ScreenSplitMode currentSpltMode = ScreenSplitMode.Regular; //Initial screen settings in tablet is regular mode.
        private Xamarin.Forms.Thickness safeInsetThickness = new Xamarin.Forms.Thickness(0, 0, 0, DordetroPrismApplication.SafeInsetsTopBottomDP);

        private double textScaleFactor;
    }
}
