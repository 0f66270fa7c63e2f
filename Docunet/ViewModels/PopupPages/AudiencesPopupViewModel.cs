/*
 * Lets the user pick an audience from a list popup that is placed just above the view that was
 * tapped to open it. The search text, the list of keys and the current selection all live on the
 * shared web view service. This class forwards those properties and re-raises their change
 * notifications so bindings stay current. OnNavigatedTo needs a "layout" navigation parameter and
 * sizes the popup from the unfiltered key count. Choosing an audience or closing clears the search
 * text, pops the popup and then publishes ClosePopupEvent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Docunet.Events;
using Docunet.Native;
using Docunet.Services;

using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

using Rg.Plugins.Popup.Services;

using Syncfusion.ListView.XForms;

using Dordetro.Core.Services.Interfaces;

using Xamarin.Forms;

using DelegateCommand = Prism.Commands.DelegateCommand;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.PopupPages
{
    public class AudiencesPopupViewModel : ViewModelBase, IDestructible
    {
        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly IAssemblyDependency assemblyDependency;

        // Search Args
        private DelegateCommand<Entry> searchAudienceCommand;

        // SelectionChanged Args
        private DelegateCommand<SfListView> audienceSelectedCommand;

        // Audience Screen
        private bool audienceSearchVisible;
        private DelegateCommand closePopupCommand;
        private bool audienceVisibility;
        /// <summary>
        /// Starting bounds. OnNavigatedTo replaces them before the popup is made visible.
        /// </summary>
        private Rectangle audienceCategoriesBounds = new Rectangle(600, 300, 200, 280);

        public AudiencesPopupViewModel(
                                      INavigationService navigationService,
                                      IDocunetWebViewService docunetWebViewService,
                                      IEventAggregator eventAggregator,
                                      IAssemblyDependency assemblyDependency,
                                      IAppService appService,
                                      ILoggingService loggerFacade
                                                                      )
                                      : base(navigationService, appService, loggerFacade,
             eventAggregator)
        {
            this.docunetWebViewService = docunetWebViewService;
            this.assemblyDependency = assemblyDependency;

            // Commands
            AudienceSelectedCommand = new DelegateCommand<SfListView>(async l => await AudienceSelected(l));
            // The service's SearchAudience handles the bound Entry directly, so searching keeps no
            // state in this view model.
            SearchAudienceCommand = new DelegateCommand<Entry>(this.docunetWebViewService.SearchAudience);
            ClosePopupCommand = new DelegateCommand(async () => await ClosePopup());

            // Subscribe to changes
            this.docunetWebViewService.PropertyChanged += OnCurrentTabPropertyChanged;
        }

        public DelegateCommand<Entry> SearchAudienceCommand
        {
            get => this.searchAudienceCommand;
            set => SetProperty(ref this.searchAudienceCommand, value);
        }

        public DelegateCommand<SfListView> AudienceSelectedCommand
        {
            get => audienceSelectedCommand;
            set => SetProperty(ref audienceSelectedCommand, value);
        }

        public DelegateCommand ClosePopupCommand
        {
            get => this.closePopupCommand;
            set => SetProperty(ref this.closePopupCommand, value);
        }

        public Rectangle AudienceCategoriesBounds
        {
            get => audienceCategoriesBounds;

            set => SetProperty(ref audienceCategoriesBounds, value);
        }

        public bool AudienceSearchVisible
        {
            get => audienceSearchVisible;

            set => SetProperty(ref audienceSearchVisible, value);
        }

        /// <summary>
        /// These three properties have no backing field. Their change notifications come only from
        /// OnCurrentTabPropertyChanged relaying the service's events.
        /// </summary>
        public string AudienceSearchText
        {
            get => docunetWebViewService.AudienceSearchText;
            set => docunetWebViewService.AudienceSearchText = value;
        }

        public IList<string> AudiencePickerKeys
        {
            get => docunetWebViewService.AudiencePickerKeys;
            set => docunetWebViewService.AudiencePickerKeys = value;
        }

        public string SelectedAudience
        {
            get => docunetWebViewService.SelectedAudience;
            set => docunetWebViewService.SelectedAudience = value;
        }

        public bool AudienceVisibility
        {
            get => audienceVisibility;
            set => SetProperty(ref audienceVisibility, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The caller must pass the tapped View under the "layout" key, because the popup is
            // anchored to its screen position and width.
            var clickedView = (View)parameters["layout"];

            // Sample code for calculating popup bounds
            var layoutBounds = clickedView.Bounds;
            var layoutCoordinates = assemblyDependency.GetScreenCoordinates(clickedView);

            // Hack for adapting to current layout offset
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                // On iOS the anchor's y coordinate is moved up 20 units before the popup height is
                // subtracted.
                layoutCoordinates.Item2 -= 20;
            }

            // The search box is shown only when there are more than 12 keys, counted before any
            // filter is applied.
            this.AudienceSearchVisible = this.docunetWebViewService.UnfilteredAudiencePickerKeys.Count > 12;

            // Each row takes 40 units, plus one extra row. For example, 5 keys give 40 * 6 = 240.
            // With 13 or more keys the height is a fixed 480, and the list scrolls behind the
            // search box.
            var height = this.AudienceSearchVisible
                ? 480
                : 40 * (this.docunetWebViewService.UnfilteredAudiencePickerKeys.Count + 1);

            // Subtracting the height puts the popup's bottom edge at the tapped view's top, and
            // the popup is as wide as that view.
            var popupBounds = new Rectangle
            {
                X = layoutCoordinates.Item1,
                Y = layoutCoordinates.Item2 - height,
                Width = layoutBounds.Width,
                Height = height
            };

            // Layout
            this.AudienceCategoriesBounds = popupBounds;
            // Visibility is switched on only after the bounds are assigned, so the popup never
            // appears at the default rectangle.
            this.AudienceVisibility = true;
        }

        public override void Destroy()
        {
            base.Destroy();
            this.docunetWebViewService.PropertyChanged -= OnCurrentTabPropertyChanged;
        }

        // Properties
        private void OnCurrentTabPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three names are relayed. They match this class's property names, so
            // raising e.PropertyName notifies the bound properties of the same name here.
            switch (e.PropertyName)
            {
                case nameof(this.docunetWebViewService.AudienceSearchText):
                case nameof(this.docunetWebViewService.AudiencePickerKeys):
                case nameof(this.docunetWebViewService.SelectedAudience):
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
        }

        private async Task AudienceSelected(SfListView listView)
        {
            // The search text is cleared before the service handles the selection, so the filter
            // does not carry over to the next opening.
            AudienceSearchText = "";
            this.docunetWebViewService.AudienceSelected(listView);

            await this.ClosePopup();
        }

        private async Task ClosePopup()
        {
            AudienceSearchText = "";
            // The pop is animated. ClosePopupEvent is published only after the pop has completed.
            await PopupNavigation.Instance.PopAsync(true);
            EventAggregator.GetEvent<ClosePopupEvent>().Publish();
        }
    }
}
