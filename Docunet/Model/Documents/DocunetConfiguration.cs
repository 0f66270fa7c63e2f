using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Docunet.Model.Settings;
using Newtonsoft.Json;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// The user's reader settings. LayoutService keeps it serialised as JSON in
    /// DocunetLayout.ConfigJson and saves it on every PropertyChanged.
    /// </summary>
    public class DocunetConfiguration : INotifyPropertyChanged
    {
        private double textSize = 1.0;
        private bool nightMode;
        private bool leftPinned = true;
        private bool topPinned = true;
        private bool bottomPinned = true;
        private double topBarHeight = 50;
        private double bottomBarHeight = 50;
        private int maximised;
        private double maxTabWidth = 25;
        private double htmlTextZoom = 100;
        private string pdfZoomToFit = "1";
        private bool enableScroll = true;
        private bool enableTabTextSize;
        private bool fullscreen;
        private bool showBreadCrumbs = true;
        private bool includeDocumentsWithNoTags = true;
        private bool disableAnnotations;
        private bool deleteAnnotations;
        private bool disableExternalLinks;
        private string updateCheck = "30";
        private List<Tag> availableTags = new List<Tag>();
        private List<Tag> selectedTags = new List<Tag>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The UI scale factor, 1.0 to 2.0.
        /// </summary>
        public double TextSize { get => textSize; set => Set(ref textSize, value); }
        public bool NightMode { get => nightMode; set => Set(ref nightMode, value); }
        public bool LeftPinned { get => leftPinned; set => Set(ref leftPinned, value); }
        public bool TopPinned { get => topPinned; set => Set(ref topPinned, value); }
        public bool BottomPinned { get => bottomPinned; set => Set(ref bottomPinned, value); }
        public double TopBarHeight { get => topBarHeight; set => Set(ref topBarHeight, value); }
        public double BottomBarHeight { get => bottomBarHeight; set => Set(ref bottomBarHeight, value); }

        /// <summary>
        /// Which bars are maximised away: a combination of TopMaximised and BottomMaximised, from
        /// Min (none) to Max (both).
        /// </summary>
        public int Maximised { get => maximised; set => Set(ref maximised, value); }
        [JsonIgnore] public int Min => 0;
        [JsonIgnore] public int TopMaximised => 1;
        [JsonIgnore] public int BottomMaximised => 2;
        [JsonIgnore] public int Max => TopMaximised | BottomMaximised;
        [JsonIgnore] public bool TopHidden => (Maximised & TopMaximised) != 0;
        [JsonIgnore] public bool BottomHidden => (Maximised & BottomMaximised) != 0;

        /// <summary>
        /// The widest a tab may grow, in percent of the tab bar.
        /// </summary>
        public double MaxTabWidth { get => maxTabWidth; set => Set(ref maxTabWidth, value); }

        /// <summary>
        /// The page text zoom in percent.
        /// </summary>
        public double HtmlTextZoom { get => htmlTextZoom; set => Set(ref htmlTextZoom, value); }

        /// <summary>
        /// The PDF zoom choice as its key: "1", "2" or "3".
        /// </summary>
        public string PDFZoomToFit { get => pdfZoomToFit; set => Set(ref pdfZoomToFit, value); }
        public bool EnableScroll { get => enableScroll; set => Set(ref enableScroll, value); }
        public bool EnableTabTextSize { get => enableTabTextSize; set => Set(ref enableTabTextSize, value); }
        public bool Fullscreen { get => fullscreen; set => Set(ref fullscreen, value); }
        public bool ShowBreadCrumbs { get => showBreadCrumbs; set => Set(ref showBreadCrumbs, value); }
        public bool IncludeDocumentsWithNoTags { get => includeDocumentsWithNoTags; set => Set(ref includeDocumentsWithNoTags, value); }
        public bool DisableAnnotations { get => disableAnnotations; set => Set(ref disableAnnotations, value); }
        public bool DeleteAnnotations { get => deleteAnnotations; set => Set(ref deleteAnnotations, value); }
        public bool DisableExternalLinks { get => disableExternalLinks; set => Set(ref disableExternalLinks, value); }

        /// <summary>
        /// Minutes between update checks, as text.
        /// </summary>
        public string UpdateCheck { get => updateCheck; set => Set(ref updateCheck, value); }

        public List<Tag> AvailableTags { get => availableTags; set => Set(ref availableTags, value ?? new List<Tag>()); }
        public List<Tag> SelectedTags { get => selectedTags; set => Set(ref selectedTags, value ?? new List<Tag>()); }

        /// <summary>
        /// Adds a tag (once, by ID) to the selected tags and to the known tags.
        /// </summary>
        public void AddSelectedTag(Tag tag)
        {
            if (tag == null || SelectedTags.Any(t => t.ID == tag.ID))
            {
                return;
            }
            SelectedTags.Add(tag);
            if (!AvailableTags.Any(t => t.ID == tag.ID))
            {
                AvailableTags.Add(tag);
            }
            OnPropertyChanged(nameof(SelectedTags));
        }

        public void RemoveSelectedTag(Tag tag)
        {
            if (tag != null && SelectedTags.RemoveAll(t => t.ID == tag.ID) > 0)
            {
                OnPropertyChanged(nameof(SelectedTags));
            }
        }

        /// <summary>
        /// Applies the settings of a docunet://settings?name=value&amp;... link: each name is a
        /// property of this class (any case), each value is read in the property's type. Unknown
        /// names and unreadable values are skipped.
        /// </summary>
        public void ConfigureUsingURI(Configuration configuration)
        {
            if (configuration == null)
            {
                return;
            }
            foreach (var setting in configuration.Values)
            {
                var property = GetType().GetProperties().FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, setting.Key, StringComparison.OrdinalIgnoreCase));
                if (property == null || !(property.PropertyType.IsPrimitive || property.PropertyType == typeof(string)))
                {
                    continue;
                }
                try
                {
                    property.SetValue(this, Convert.ChangeType(setting.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                }
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
