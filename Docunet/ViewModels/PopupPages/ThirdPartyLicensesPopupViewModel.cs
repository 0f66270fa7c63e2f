/*
 * Backs a popup that exposes the DocunetConfiguration from the layout service, a close command,
 * and label and link colours that follow night mode. The colours are set once from
 * LayoutService.NightMode at construction. After that, HandleNightModeChangedEvent updates them
 * until Destroy unsubscribes.
 */
using Docunet.Events;
using Docunet.Model.Documents;
using Docunet.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.PopupPages
{
    public class ThirdPartyLicensesPopupViewModel : ViewModelBase, IDestructible
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IThemeService themeService;

        public ThirdPartyLicensesPopupViewModel(IThemeService themeService,
                                                INavigationService navigationService,
                                                IEventAggregator eventAggregator,
                                                ILayoutService layoutService,
                                                IAppService appService,
                                                ILoggingService loggingService)
                                                : base(navigationService, appService, loggingService, eventAggregator)
        {
            // LayoutService must be assigned before the closing HandleNightModeChanged call reads
            // NightMode from it.
            LayoutService = layoutService;

            this.eventAggregator = eventAggregator;

            this.themeService = themeService;

            // Destroy removes this subscription, and until then each published change rewrites
            // both colours.
            this.eventAggregator.GetEvent<HandleNightModeChangedEvent>().Subscribe(HandleNightModeChanged);

            ClosePopupCommand = new DelegateCommand(async () =>
            {
                await PopupNavigation.Instance.PopAsync();
            });

            // Sets the starting colours from the current mode; without this call they stay unset
            // until the first event arrives.
            HandleNightModeChanged(LayoutService.NightMode);
        }

        /// <summary>
        /// Static, so the icon path is resolved once for the type and shared by every instance,
        /// before any constructor runs.
        /// </summary>
        private static readonly ImageSource ClosePopupImageValue = StaticMethods.GetImagePath("ic_close_tab.png");

        public ImageSource ClosePopupImage => ClosePopupImageValue;

        /// <summary>
        /// Read through LayoutService on each get, and this class raises no change notification for
        /// it.
        /// </summary>
        public DocunetConfiguration DocunetConfiguration => LayoutService.DocunetConfiguration;

        private Color labelColour;
        public Color LabelColour
        {
            get { return labelColour; }
            set { SetProperty(ref labelColour, value); }
        }

        private Color linkColour;
        public Color LinkColour
        { 
            get { return linkColour; } 
            set { SetProperty(ref linkColour, value); } 
        }

        //Properties

        private ILayoutService layoutService;
        public ILayoutService LayoutService
        {
            get { return layoutService; }
            set { SetProperty(ref layoutService, value); }
        }

        //Commands

        private DelegateCommand closePopupCommand;
        public DelegateCommand ClosePopupCommand
        {
            get { return closePopupCommand; }
            set { SetProperty(ref closePopupCommand, value); }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Unsubscribes the same method group that was passed to Subscribe, so the handler
            // stops running once the popup is destroyed.
            eventAggregator.GetEvent<HandleNightModeChangedEvent>().Unsubscribe(HandleNightModeChanged);
        }

        private void HandleNightModeChanged(bool isNightMode)
        {
            // Night mode picks white labels with light blue links, and any other mode picks black
            // labels with blue links.
            if (isNightMode)
            {
                LabelColour = Color.White;
                LinkColour = Color.LightBlue;
            }
            else
            {
                LabelColour = Color.Black;
                LinkColour = Color.Blue;
            }
        }
    }
}
