/*
 * Wires a document library page to its view model and reacts to view events. The constructor binds
 * the view model, gives it the page's collection of page media entries, and subscribes to its
 * parent location actions so the media action grid's style provider is rebuilt whenever they
 * change. Destroy removes that subscription and drops the view model, after which the null checks
 * in the activity setter and data-loaded handler do nothing. The toolbar handler either shows the
 * first media source of the first loaded page or, with no pages, opens a memo popup built from the
 * current memorandum, then reapplies the screen configuration in both cases.
 */
using Docunet.Behaviours;
using System;
using Visits.Models;
using Visits.ViewModels.TabbedPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Docunet.ApplicationVariables;
using System.Linq;
using Docunet.Views.Popups;
using Dordetro.UI;
using Docunet.Data;
using Dordetro.DocumentManagement;
using Docunet.Models;
using Docunet.Utilities.Services.Interfaces;
using Docunet.Constants;
using Docunet.Rendering.WebView;
using Docunet.Offline;
using Docunet.Views.Base;
using Prism.Services;
using Prism.Navigation;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        private DocumentLibraryPageViewModel _vm;

        public DocumentLibraryPage(
            DocumentLibraryPageViewModel vm)
        {
            InitializeComponent();

            BindingContext = vm;

            _vm = vm;
            _vm.CurrentPageMediaEntries = _pageFiles;
            _vm.ParentLocationTypeActions.CollectionChanged += ParentLocationTypeActionsCollectionChanged;
        }

        public object ViewModel => _vm;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Only a real change raises ActiveChanged, so assigning the same value again fires
                // nothing.
                if (_isActive == value) return;

                _isActive = value;

                ActiveChanged?.Invoke(this, new ActiveChangedEventArgs(value));

                // Becoming active hides the input pane, while becoming inactive leaves it
                // unchanged.
                if (_isActive && _vm != null)
                    _vm.IsInputPaneVisible = false;
            }
        }

        private void ParentLocationTypeActionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every change, whatever its kind, builds a new provider from a list of all current
            // actions.
            GridViewMediaActions.StyleProvider = new MediaActionStyleProvider(_vm.ParentLocationTypeActions.ToList<DocumentAction>());
        }

        public event EventHandler<ActiveChangedEventArgs> ActiveChanged;

        public void Destroy()
        {
            if (_vm == null) return;

            _vm.ParentLocationTypeActions.CollectionChanged -= ParentLocationTypeActionsCollectionChanged;
            _vm = null;
        }

        private void DataGrid_DataLoaded(object sender, EventArgs e)
        {
            if (_vm != null)
                _vm.IsBusy = _vm.IsLoadingDocuments = false;
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var ds = (DocumentService)IDocumentManagementService.GetService();

            if (ds.PagesCollection.Count != 0)
            {
                // Each page contributes its MediaSources, so two pages give a two-element list.
                // The first URI of the first page becomes the selected media, and its file name is
                // taken from that URI's local path.
                var filesUri = ds.PagesCollection.Select(p => p.MediaSources).ToList();
                UriCollection = filesUri;
                var uriArray = filesUri[0];
                MediaSelectedUri = uriArray[0].ToString();
                MediaSelectedFile = System.IO.Path.GetFileName(uriArray[0].LocalPath);

                CachedWebViewViewer.IsZoomLocked = true;
            }
            else
            {
                var memo = new MemorandumData()
                {
                    MemorandumModelID = DocumentWebService.CurrentMemorandumId,
                    Title = DocumentWebService.CurrentMemorandumReference,
                    MemorandumModel = new MemorandumModel()
                    {
                        ClientSource = DocumentWebService.CurrentMemorandumClientSource
                    }
                };
                memo.Currentfilename = memo.Title;
                _popUpEngine.ShowMemoPopup(memo, true);
            }

            ApplyScreenConfiguration();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // MasterNavigationRoot is set only if the detail is a tabbed template whose first
            // stacked page is the master navigation page. Otherwise nothing changes.
            if (App.Current.MainPage is MasterDetailPage mdp)
            {
                if (mdp.Detail is TemplateTabbedPage ttg)
                    if (ttg.StackedPages.First() is MemoriumMasterNavigationPage mmnp)
                        MasterNavigationRoot = mmnp;
            }
        }
    }
}
