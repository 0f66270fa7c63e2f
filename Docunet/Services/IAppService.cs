/*
 * Declares device-level helpers for launching apps and links, reading version, build and bundle
 * details, emailing logs, badges and notifications, and backgrounding or closing the app.
 */
using System.Threading.Tasks;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services {

    /// <summary>
    /// Service to handle utility functions requiring phone settings
    /// </summary>
    public interface IAppService {
        Task<bool> LaunchApp(string path, IStorageService storageService);
        string GetVersion();
        /// <summary>
        /// The result is a tuple, so a caller gets a message to show along with the success flag.
        /// </summary>
        Task<(bool success, string message)> EmailLogs(string path, UserProfile currentUser);
        void CleanupTempFiles();
        Task<bool> RequestBadgePermission();
        Task SetBadge(int value);
        string GetVersionNumber();
        string GetBuildNumber();
        string GetBundleIdentifier();
        void TryToBackgroundApp();
        void CloseOnGrefCount();
        string GetApplicationName();
        bool OpenUrlInBrowser(string url);
        void SetupNotifications();
    }
}
