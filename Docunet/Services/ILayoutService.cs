/*
 * Declares app-wide layout state: pin state and pin visibility, master pane width, night mode and
 * theme. Events report changes to width, text size, tab size and night mode. Init, SaveLayout,
 * DefaultLayout, ResetLayout and RemoveLayout manage the stored DocunetLayout.
 */
using System;
using System.ComponentModel;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;

namespace Docunet.Services {

    /// <summary>
    /// Service to handle the overall app layout
    /// </summary>
    public interface ILayoutService {
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler<double> OnMasterPageWidthChanged;
        event EventHandler<double> OnTextSizeChanged;
        event EventHandler<double> OnTabMaxSizeChanged;
        event EventHandler<bool> OnNightModeEnabled;

        /// <summary>
        /// HasBeenSplit and the Is...Active flags are write-only, so callers can push panel state
        /// in but cannot read it back.
        /// </summary>
        bool HasBeenSplit { set; }
        bool IsUpdatesActive { set; }
        bool IsInstallsActive { set; }

        bool IsUpdateHistoryActive { set; }

        double LeftPinOpacity { get; }
        bool PinIsVisible { get; }
        DocunetLayout Layout { get; }
        DocunetConfiguration DocunetConfiguration { get; }
        bool IsPinned { get; set; }
        double MasterPageWidth { get; set; }
        bool NightMode { get; }
        void NotifyPinIsVisible();

        void ResetLayout();
        void Init();
        void SaveLayout();
        void DefaultLayout();
        void RemoveLayout();
        void RemoveConfigChangeListener();
        void NotifyIsPinned();
        /// <summary>
        /// Takes the new theme by name as a string.
        /// </summary>
        void ChangeTheme(string newThemeName);
    }
}
