/*
 * Holds the current user's layout record and its deserialized configuration, and turns
 * configuration changes into storage writes, UI notifications and panel updates. ResetLayout
 * drives setup: Init loads or creates the user's layout record, then its JSON is deserialized into
 * DocunetConfiguration and the change handler is attached, so Init must have run before any save.
 * After that, each configuration property change re-serializes the whole object into the layout
 * and updates the record. It then routes pin, text size, tab width, tag and night mode changes to
 * their listeners. Tag-save signals from the tag service and theme switches go through the same
 * save path.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Events.Layout;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Services.Wrappers;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Services
{
    public class LayoutService : BindableBase, ILayoutService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        private readonly IUserService userService;
        private readonly IEventAggregator eventAggregator;
        private readonly IJavascriptControllerService javascriptControllerService;
        private readonly ITagService tagService;

        public LayoutService(IPersistenceService persistenceService, ILoggingService loggingService, IUserService knownUserService,
                                IEventAggregator eventAggregator, IJavascriptControllerService javascriptControllerService,
                                ITagService tagService, IThemeService themeService)
        {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
            userService = knownUserService;
            this.eventAggregator = eventAggregator;
            this.javascriptControllerService = javascriptControllerService;
            this.tagService = tagService;
            ThemeService = themeService;
            // The tag service's save signal is handled for the lifetime of this service; nothing
            // here detaches it.
            this.tagService.OnSaveTagChanges += TagService_OnSaveTagChanges;
        }

        public IThemeService ThemeService { get; } = null;
        public event EventHandler<double> OnTextSizeChanged;
        public event EventHandler<double> OnMasterPageWidthChanged;
        public event EventHandler<double> OnTabMaxSizeChanged;
        public event EventHandler<bool> OnNightModeEnabled;

        public DocunetConfiguration DocunetConfiguration { get; private set; }

        public DocunetLayout Layout { get; set; }
        private bool isPinned;

        public bool IsPinned
        {
            get => isPinned;
            set
            {
                // LeftPinOpacity is derived from IsPinned, so its binding is notified together
                // with the pin state.
                SetProperty(ref isPinned, value);
                RaisePropertyChanged(nameof(LeftPinOpacity));
            }
        }

        private double masterPageWidth;
        public double MasterPageWidth
        {
            get => masterPageWidth;
            set
            {
                // The width event is raised on every set, even when SetProperty finds the value
                // unchanged and raises no PropertyChanged.
                SetProperty(ref masterPageWidth, value);
                OnMasterPageWidthChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// These write-only flags feed PinIsVisible but raise no change notice, so call
        /// NotifyPinIsVisible after setting them.
        /// </summary>
        public bool HasBeenSplit { private get; set; }
        public bool IsUpdatesActive { private get; set; }
        public bool IsInstallsActive { private get; set; }
        public bool IsUpdateHistoryActive { private get; set; }
        public double LeftPinOpacity
        {
            get
            {
                if (IsPinned) return 1.0;
                return 0.5;
            }
        }
        /// <summary>
        /// Checked in order: hidden on an iOS tablet after a split, hidden on any phone, otherwise
        /// shown only in landscape while none of the update, install or update-history views is
        /// active.
        /// </summary>
        public bool PinIsVisible
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet && HasBeenSplit) return false;
                if (Device.Idiom == TargetIdiom.Phone) return false;
                bool result = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && !IsUpdatesActive && !IsInstallsActive && !IsUpdateHistoryActive;
                return result;
            }
        }

        /// <summary>
        /// Night mode is true for exactly two theme names, and ChangeTheme tests the same pair, so
        /// a change to one list must be made in the other.
        /// </summary>
        public bool NightMode => ThemeService.CurrentTheme() == "vnt" || ThemeService.CurrentTheme() == "mvtn";

        public void ResetLayout()
        {
            // Without a signed-in user, the previous layout and configuration stay as they are.
            if (userService.CurrentUser == null)
                return;

            Init();

            DocunetConfiguration = JsonConvert.DeserializeObject<DocunetConfiguration>(Layout.ConfigJson);
            // The handler is attached only after deserialization, so loading the stored values
            // triggers no saves.
            DocunetConfiguration.PropertyChanged += DocunetConfiguration_PropertyChanged;

            tagService.LoadFromConfiguration(DocunetConfiguration);
            IsPinned = DocunetConfiguration.LeftPinned;
            // ResetPinsEvent is published after IsPinned is set, so subscribers see the loaded pin
            // state.
            eventAggregator.GetEvent<ResetPinsEvent>().Publish();

            RestoreFullscreen(DocunetConfiguration.Fullscreen);
        }

        public void DefaultLayout()
        {
            DocunetConfiguration layout = new DocunetConfiguration();
            Layout.ConfigJson = JsonConvert.SerializeObject(layout);
        }

        public void SaveLayout()
        {
            persistenceService.UpdateRecord(Layout);
        }

        public void RemoveLayout()
        {
            persistenceService.DeleteRecord(Layout);
        }

        public void RemoveConfigChangeListener()
        {
            // Detaches from the current configuration object only; a later ResetLayout attaches to
            // the new one.
            DocunetConfiguration.PropertyChanged -= DocunetConfiguration_PropertyChanged;
        }

        public void NotifyIsPinned()
        {
            RaisePropertyChanged(nameof(IsPinned));
        }

        public void Init()
        {
            // Uses the first stored layout owned by the current user; when there is none,
            // CreateDefaultLayout builds and stores one with default JSON.
            Layout = persistenceService.GetRecords<DocunetLayout>(d => d.Owner == userService.CurrentUserId).FirstOrDefault();
            CreateDefaultLayout();
        }

        public void NotifyPinIsVisible()
        {
            RaisePropertyChanged(nameof(PinIsVisible));
        }

        public void ChangeTheme(string newThemeName)
        {
            ThemeService.ApplyTheme(newThemeName);
            // The night mode flag is derived from the same two theme names as NightMode, and the
            // configuration is then saved explicitly.
            DocunetConfiguration.NightMode = newThemeName == "vnt" || newThemeName == "mvtn";

            SaveConfiguration(DocunetConfiguration);
        }

        private void CreateDefaultLayout()
        {
            if (Layout == null)
            {
                Layout = new DocunetLayout()
                {
                    Id = Guid.NewGuid().ToString(),
                    Owner = userService.CurrentUserId
                };

                DefaultLayout();

                // A failed insert is only logged, and the new Layout stays in use in memory.
                if (!persistenceService.CreateRecord(Layout))
                {
                    loggingService.Log("Failed to save default layout record", Category.Warn, Priority.High);
                }
            }
        }

        private async void DocunetConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each property change is persisted first, by serializing the whole configuration that
            // raised it, before any listener is told.
            SaveConfiguration(sender);

            // Pin and bar-height changes go to the script side. LeftPinned is sent only off phones
            // and outside portrait; otherwise it matches none of the later branches and is only
            // saved.
            if (e.PropertyName == "TopBarHeight" || e.PropertyName == "BottomBarHeight" ||
                (e.PropertyName == "LeftPinned" && Device.Idiom != TargetIdiom.Phone && App.Orientation != DisplayOrientation.Portrait) ||
                e.PropertyName == "TopPinned" || e.PropertyName == "BottomPinned")
            {
                await SendPinConfiguration(sender);
            }
            else if (e.PropertyName == nameof(DocunetConfiguration.SelectedTags))
            {
                // SelectedTags is re-raised under the same name on this service so that bindings
                // to it refresh.
                RaisePropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName == nameof(DocunetConfiguration.TextSize))
            {
                OnTextSizeChanged?.Invoke(this, DocunetConfiguration.TextSize);
            }
            else if (e.PropertyName == nameof(DocunetConfiguration.MaxTabWidth))
            {
                OnTabMaxSizeChanged?.Invoke(this, DocunetConfiguration.MaxTabWidth);
            }
            else if (e.PropertyName == nameof(DocunetConfiguration.NightMode))
            {
                // Notification of the NightMode binding and OnNightModeEnabled listeners is moved
                // to the main thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    RaisePropertyChanged(nameof(NightMode));
                    OnNightModeEnabled?.Invoke(this, DocunetConfiguration.NightMode);
                });
            }
        }

        private void TagService_OnSaveTagChanges(object sender, EventArgs e)
        {
            // A tag-save signal uses the same save path, serializing the current configuration
            // into the layout record.
            SaveConfiguration(DocunetConfiguration);
        }

        private async Task SendPinConfiguration(object sender)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Only a DocunetConfiguration sender yields a PinConfiguration; any other sender
                // is ignored.
                if (sender is DocunetConfiguration conf)
                {
                    PinConfiguration pinConfiguration = new PinConfiguration(conf);
                    await javascriptControllerService.SetPanelState(pinConfiguration);
                }
            });
        }

        private void SaveConfiguration(object configuration)
        {
            // Layout must already be loaded; the new JSON fully replaces the previous
            // configuration before the record is updated.
            Layout.ConfigJson = JsonConvert.SerializeObject(configuration);
            SaveLayout();
        }

        private void RestoreFullscreen(bool fullscreen)
        {
            IDisplayConfiguration displayConfiguration = DependencyService.Get<IDisplayConfiguration>();
            // With no IDisplayConfiguration registered for the platform, the fullscreen state is
            // not restored.
            if (displayConfiguration == null)
                return;
            if (fullscreen)
                displayConfiguration.SwitchFullscreen();
            else
                displayConfiguration.SwitchNormal();
        }
    }
}
