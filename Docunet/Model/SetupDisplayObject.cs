/*
 * Gathers the state the web viewer needs for one page into a single flat object. It covers the
 * document kind and read-and-sign data, the layer and position, night mode, zoom and rotation, bar
 * pinning and sizes, tags and device details. It holds no logic of its own: whoever builds it sets
 * each property, and because keys follow member names, renaming a property changes the key the
 * page receives.
 */
using System.Collections.Generic;
using Docunet.Model.Documents;

namespace Docunet.Model
{
    /// <summary>
    /// The set-up the web viewer gets for a page (DetailPageViewModel.GetStateForPage), serialised
    /// to JSON with the member names as keys.
    /// </summary>
    public class SetupDisplayObject
    {
        public bool IsCrewnet { get; set; }
        public string CrewnetPdf { get; set; }
        public ReadAndSignSetup ReadAndSignSetup { get; set; }
        public bool MandatoryRead { get; set; }
        public string ReadAndSign { get; set; }
        public DocInfo DocInfo { get; set; }
        public int SelectedLayer { get; set; }
        public string MessageOfTheDay { get; set; }
        public bool IsPdf { get; set; }
        public string Anchor { get; set; }
        /// <summary>
        /// Page index and count are strings here rather than numbers, so they reach the JSON as
        /// quoted values.
        /// </summary>
        public string PageIndex { get; set; }
        public string PageCount { get; set; }
        public string ChunkName { get; set; }
        public string MetaData { get; set; }
        public string OSVersion { get; set; }
        public bool NightMode { get; set; }
        public bool IsPhone { get; set; }
        public string ZoomLevel { get; set; }
        public string SearchPosition { get; set; }
        public string Version { get; set; }
        public string AnnotationInfo { get; set; }
        public int PdfFitState { get; set; }
        public int CurrentRotation { get; set; }
        /// <summary>
        /// This name and filter are lower-case, unlike the rest, so their keys go out in lower case
        /// too.
        /// </summary>
        public bool isBranding { get; set; }
        public int PendingMessageCount { get; set; }
        public string RestoreState { get; set; }
        public string filter { get; set; }
        public bool LeftPinned { get; set; }
        public bool BottomPinned { get; set; }
        public bool TopPinned { get; set; }
        public double BottomBarHeight { get; set; }
        public double TopBarHeight { get; set; }
        public bool BottomHidden { get; set; }
        public bool TopHidden { get; set; }
        public List<Tag> AvailableTags { get; set; }
        public List<Tag> SelectedTags { get; set; }
        public bool IncludeDocumentsWithNoTags { get; set; }
        public string DeviceConfig { get; set; }
        public bool EnableScroll { get; set; }
    }
}
