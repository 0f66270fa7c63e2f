/*
 * Supplies the master page's bindings with the app's services. Some are public read-only fields;
 * others are properties that raise change notification and are set once in the constructor.
 * DocunetConfiguration is not stored: each read fetches it from the layout service. A
 * PropertyChanged handler on the web view service re-raises a DocunetConfiguration change under
 * the same name, so bindings to this view model's DocunetConfiguration re-read it through the
 * layout service.
 */
using Docunet.Events;
using Docunet.Events.Layout;
using Docunet.Events.Table;
using Docunet.Model.Documents;
using Docunet.Services;
using Docunet.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TreeView;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;
using WebView = Xamarin.Forms.WebView;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels
{
    public class MasterPageViewModel : ViewModelBase
    {
        /// <summary>
        /// These public readonly fields are assigned once in the constructor and raise no change
        /// notification, so bindings to them see only the initial instance.
        /// </summary>
        public readonly ICurrentDocumentPositionService PositionService;

        private IDocunetWebViewService _docunetWebViewService;
        public readonly ITabService TabService;
        private IStorageService _storageService;
        private IDocunetManualService _docunetManualService;
        private IUserService _userService;
        private IDocunetUpdateService _docunetUpdateService;
        public readonly ILayoutService LayoutService;
        private IPageDialogService _pageDialogService;
        public readonly IDocumentService DocumentService;

        public IDocunetWebViewService DocunetWebViewService
        {
            get => _docunetWebViewService;
            set => SetProperty(ref _docunetWebViewService, value);
        }

        public IStorageService StorageService
        {
            get => _storageService;
            set => SetProperty(ref _storageService, value);
        }

        public IDocunetManualService DocunetManualService
        {
            get => _docunetManualService;
            set => SetProperty(ref _docunetManualService, value);
        }

        public IUserService UserService
        {
            get => _userService;
            set => SetProperty(ref _userService, value);
        }

        /// <summary>
        /// Evaluated on every get, so it always reflects the layout service's current configuration
        /// object.
        /// </summary>
        public DocunetConfiguration DocunetConfiguration => LayoutService.DocunetConfiguration;

        public IDocunetUpdateService DocunetUpdateService
        {
            get => _docunetUpdateService;
            set => SetProperty(ref _docunetUpdateService, value);
        }

        /// <summary>
        /// Hides the base member with new and exposes the base class's navigation service as a
        /// public read-only property.
        /// </summary>
        public new INavigationService NavigationService => base.NavigationService;

        public IPageDialogService PageDialogService
        {
            get => _pageDialogService;
            set => SetProperty(ref _pageDialogService, value);
        }

        public MasterPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IDocunetWebViewService docunetWebViewService,
            IUserService userService,
            IStorageService storageService,
            IDocunetManualService docunetManualService,
            IDocunetUpdateService docunetUpdateService,
            ILoggingService loggerFacade,
            IAppService appService,
            ILayoutService layoutService,
            IDocumentService documentService,
            ICurrentDocumentPositionService currentDocumentPositionService,
            ITabService tabService) : base(navigationService, appService, loggerFacade, eventAggregator)
        {
            this.Title = "Main Page";

            this.UserService = userService;
            this.DocunetWebViewService = docunetWebViewService;
            this.DocunetManualService = docunetManualService;
            this.StorageService = storageService;
            this.DocunetUpdateService = docunetUpdateService;
            this.LayoutService = layoutService;
            this.DocumentService = documentService;
            this.PositionService = currentDocumentPositionService;
            this.TabService = tabService;

            // The subscription depends on DocunetWebViewService having just been set, so it must
            // stay after that assignment.
            this.DocunetWebViewService.PropertyChanged += DocunetWebViewService_PropertyChanged;
        }

        /// <summary>
        /// Only a DocunetConfiguration change is forwarded, and it is raised under the same
        /// property name; every other property name from the web view service is ignored.
        /// </summary>
        private void DocunetWebViewService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DocunetWebViewService.DocunetConfiguration):
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
        }
    }
}
