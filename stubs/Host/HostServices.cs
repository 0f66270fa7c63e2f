// Device stand-in: the platform's implementations of the app's device services, as the Android project
// would register them. There is no other app, mail client or launcher on this device: each such call prints one
// line saying what the device was asked to do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Droid.Native;
using Docunet.Internal;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Native;
using Docunet.Services;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Host
{
    /// <summary>The app's and the core's IAppService.</summary>
    public class HostAppService : Docunet.Services.IAppService, Dordetro.Core.Services.Interfaces.IAppService
    {
        public Task<bool> LaunchApp(string path, IStorageService storageService)
        {
            Console.WriteLine("launcher: " + path);
            return Task.FromResult(File.Exists(path));
        }

        public string GetVersion() => AppInfo.VersionString;

        public string GetVersionNumber() => AppInfo.VersionString;

        public string GetBuildNumber() => AppInfo.BuildString;

        public Task<(bool success, string message)> EmailLogs(string path, UserProfile currentUser)
        {
            Console.WriteLine($"email: logs@support.example {path}");
            return Task.FromResult((File.Exists(path), ""));
        }

        public void CleanupTempFiles()
        {
        }

        public Task<bool> RequestBadgePermission() => Task.FromResult(true);

        public Task SetBadge(int value)
        {
            Console.WriteLine("badge: " + value);
            return Task.CompletedTask;
        }

        public string GetBundleIdentifier() => "";

        public void TryToBackgroundApp()
        {
            Console.WriteLine("home: the app is in the background");
            Application.Current?.SendSleep();
        }

        public void CloseOnGrefCount()
        {
        }

        public string GetApplicationName() => "DocuNet Viewer";

        public bool OpenUrlInBrowser(string url) => false;

        public void SetupNotifications()
        {
        }

        public string GetiOSBundleIdentifer() => AppInfo.PackageName;

        /// <summary>The app's folder on the device's external storage.</summary>
        public string GetAndroidExternalStoragePath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "external");
            Directory.CreateDirectory(path);
            return path;
        }

        public void ExitApp()
        {
            Console.WriteLine("exit");
            Console.Out.Flush();
            Environment.Exit(0);
        }
    }

    /// <summary>Storage and media permissions are granted on this device.</summary>
    public class HostPermissionsService : IPermissionsService
    {
        /// <summary>
        /// Permissions count as granted here without any prompt; on Android storage and media
        /// permissions are asked of the user at run time and can be refused.
        /// </summary>
        public Task RequestPermissions() => Task.CompletedTask;
    }

    public class HostAssemblyDependency : IAssemblyDependency
    {
        /// <summary>The native search library needs no ICU data here.</summary>
        public Stream GetIcuDataStream() => new MemoryStream();

        public (double x, double y) GetScreenCoordinates(VisualElement view)
        {
            double x = 0, y = 0;
            for (Element element = view; element is VisualElement visual; element = element.Parent)
            {
                x += visual.X;
                y += visual.Y;
            }
            return (x, y);
        }
    }

    public class HostDisplayConfiguration : IDisplayConfiguration
    {
        public void SwitchFullscreen() => Console.WriteLine("display: fullscreen");

        public void SwitchNormal() => Console.WriteLine("display: normal");
    }

    public class HostOrientationHandler : IOrientationHandler
    {
        public void ForcePortrait()
        {
            var info = DeviceDisplay.MainDisplayInfo;
            if (info.Orientation != DisplayOrientation.Portrait)
            {
                DeviceDisplay.SetMainDisplayInfo(new DisplayInfo(Math.Min(info.Width, info.Height), Math.Max(info.Width, info.Height), info.Density, DisplayOrientation.Portrait));
            }
        }
    }

    /// <summary>
    /// What a previous application left under $HOME/previous-docunet: profile.json (username, session,
    /// hub_end_point, mobile_end_point), documents.json (its document list) and its manual files under manuals/.
    /// </summary>
    public class HostImportAdapter : IDocunetImportAdapter
    {
        private static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "previous-docunet");

        private static JObject Profile => JObject.Parse(File.ReadAllText(Path.Combine(Folder, "profile.json")));

        public bool CanImportFromPreviousApplication() => File.Exists(Path.Combine(Folder, "profile.json"));

        public void DeleteOldData(bool all)
        {
            File.Delete(Path.Combine(Folder, "profile.json"));
            File.Delete(Path.Combine(Folder, "documents.json"));
            if (all)
            {
                Directory.Delete(Folder, true);
            }
        }

        /// <summary>The previous application's rows, handed on as the app's document responses (same property names).</summary>
        public Task<IEnumerable<IDocumentResponse>> GetExistingDocumentResponses(IFolder documentsFolder, Func<bool, long, string, Task> progress)
        {
            var responses = new List<IDocumentResponse>();
            foreach (var old in JsonConvert.DeserializeObject<List<ImportDocumentRespones>>(File.ReadAllText(Path.Combine(Folder, "documents.json"))))
            {
                var response = new DocumentResponse();
                foreach (var property in typeof(ImportDocumentRespones).GetProperties())
                {
                    typeof(DocumentResponse).GetProperty(property.Name).SetValue(response, property.GetValue(old));
                }
                responses.Add(response);
            }
            return Task.FromResult<IEnumerable<IDocumentResponse>>(responses);
        }

        /// <summary>Moves the manual files into the documents folder, keeping their paths under manuals/.</summary>
        public async Task MoveManualData(IFolder documentsFolder, Func<bool, long, string, Task> progress)
        {
            var manuals = Directory.CreateDirectory(Path.Combine(Folder, "manuals"));
            var files = manuals.GetFiles("*", SearchOption.AllDirectories);
            await progress(true, files.Sum(f => f.Length), null);
            foreach (var file in files)
            {
                var target = Path.Combine(documentsFolder.Path, Path.GetRelativePath(manuals.FullName, file.FullName));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                file.MoveTo(target, true);
                await progress(false, file.Length, file.Name);
            }
        }

        public (string username, string session, string hubEndPoint) GetLegacyUserProfile() =>
            ((string)Profile["username"], (string)Profile["session"], (string)Profile["hub_end_point"]);

        public string GetPreviousMobileEndPoint() => (string)Profile["mobile_end_point"];
    }

    public class HostNoSleepService : INoSleepService
    {
        public void Activate() => Console.WriteLine("screen: kept on");

        public void Release() => Console.WriteLine("screen: may sleep");
    }
}
