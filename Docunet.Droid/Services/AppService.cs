/*
 * Implements the app-level service on Android: it opens documents in an outside viewer, emails log
 * files, reports package version data, and shows an unread count. The constructor creates the
 * notification channel and, on Oreo and later, the NotificationManager that SetBadge posts
 * through. On older versions both stay null, and SetBadge uses ShortcutBadger instead. OpenFile
 * and EmailLogs both copy the source file into a Downloads folder and pass a readable URI to
 * another app through an Intent. Before Nougat that URI is a file URI, and from Nougat on it is a
 * FileProvider URI.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Docunet.Droid.Services;
using Docunet.Extensions;
using Docunet.Services;
using ME.Leolin.Shortcutbadger;
using Dordetro.Core.Model.AppData;
using Xamarin.Forms;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Essentials;

namespace Docunet.Droid.Services
{
    public class AppService : IAppService
    {
        public AppService()
        {
            CreateNotificationChannel();
        }

        Android.App.NotificationChannel channel;
        Android.App.NotificationManager notificationManager;
        /// <summary>
        /// Every SetBadge call uses this one ID, so each new notification replaces the previous one
        /// instead of stacking.
        /// </summary>
        int NOTIFY_ID = 1;


        void CreateNotificationChannel()
        {
            // Notification channels are new as of "Oreo".
            // There is no need to create a notification channel on older versions of Android.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                var name = "DocuNet";
                // Low importance lets the notification show without making a sound.
                NotificationImportance importance = NotificationImportance.Low;
                channel = new NotificationChannel(channel_ID, name, importance);

                channel.Description = "Document updates from DocuNet";
                channel.EnableVibration(true);
                channel.LightColor = (int)Android.Graphics.Color.Purple;
                channel.EnableLights(true);
                channel.LockscreenVisibility = NotificationVisibility.Public;

                // The manager is kept in a field for SetBadge, and it is only set on Oreo and
                // later, which matches the version branch there.
                notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Computed on each read, so every access queries the package manager again.
        /// </summary>
        public string Version => GetVersion();

        /// <summary>
        /// Calls OpenFile synchronously and wraps its result in a task that has already completed.
        /// </summary>
        public Task<bool> LaunchApp(string path, IStorageService storeageService)
        {
            return Task.FromResult(OpenFile(path));
        }

        /// <summary>
        /// Returns true once a viewing activity starts and false when no installed app handles the
        /// file. Read and write failures on the copy are not caught here, so they reach the caller.
        /// </summary>
        public bool OpenFile(string path)
        {
            var result = false;

            // This object is used only for its Name, which becomes the file name of the copy.
            Java.IO.File file = new Java.IO.File(path);

            var bytes = File.ReadAllBytes(path);

            // The copy goes to the app's Downloads folder on external storage, an absolute path.
            var externalPath = Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath, file.Name);

            File.WriteAllBytes(externalPath, bytes);
            Java.IO.File file2 = new Java.IO.File(externalPath);
            file2.SetReadable(true);
            Android.Net.Uri uri2 = null;

            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
            {
                uri2 = Android.Net.Uri.FromFile(file2);
            }
            else
            {
                // The authority string must match the app's FileProvider declaration, or
                // GetUriForFile throws.
                uri2 = FileProvider.GetUriForFile(Android.App.Application.Context, "com.dordetro.docunet.provider", file2);
            }

            try
            {
                Intent intent = new Intent(Intent.ActionView);
                // The MIME type comes from the lowercased extension of the URI path. For example,
                // a path ending in .PDF gives pdf and then application/pdf. An unknown extension
                // gives a null type.
                string type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(uri2.Path.ToLower()));
                intent.SetDataAndType(uri2, type);
                // NewTask is required because the activity is started from the application context
                // rather than from an Activity. GrantReadUriPermission lets the viewer read the
                // FileProvider URI.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset | ActivityFlags.GrantReadUriPermission);

                Android.App.Application.Context.StartActivity(intent);
                result = true;
                intent.Dispose();
                intent = null;
            }
            catch (ActivityNotFoundException)
            {
                result = false;
            }
            // Both outcomes of the try reach these disposals. Any exception other than
            // ActivityNotFoundException skips them and propagates.
            uri2.Dispose();
            uri2 = null;
            file2.Dispose();
            file2 = null;

            return result;
        }



        public string GetVersion()
        {
            PackageInfo pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);
            var result = pInfo.VersionName;
            pInfo.Dispose();
            return result;
        }

        /// <summary>
        /// Returns the same VersionName string as GetVersion.
        /// </summary>
        public string GetVersionNumber()
        {
            PackageInfo pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);
            var result = pInfo.VersionName;
            pInfo.Dispose();
            return result;
        }

        private const string channel_ID = "DOCUNET_DROID_NOTIFICATION";

        /// <summary>
        /// VersionCode is an integer, so a code of 42, for example, is returned as "42".
        /// </summary>
        public string GetBuildNumber()
        {
            PackageInfo pInfo = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);
            var result = pInfo.VersionCode;
            pInfo.Dispose();
            return result.ToString();
        }

        /// <summary>
        /// Returns (true, "") after starting the email activity, and also after showing the
        /// permission alert. It returns (false, "") when no file exists at path. Any exception
        /// gives false together with its stack trace.
        /// </summary>
        public async Task<(bool, string)> EmailLogs(string path, UserProfile currentUser)
        {
            var result = (false, "");
            try
            {
                var email = new Intent(Intent.ActionSend);

                email.PutExtra(Intent.ExtraEmail, new string[] { "logs@support.example" });
                email.PutExtra(Intent.ExtraSubject, this.GetApplicationName() + " Logs");
                // The body opens with a placeholder line for the user to replace, followed by
                // user, platform and version details. A null currentUser throws here, and the
                // catch below handles it.
                email.PutExtra(Intent.ExtraText, "!!! ADD A DESCRIPTION OF THE ISSUE HERE !!!\n\nDesignator: " + currentUser.Designator + "\n\nRegistered User: " + currentUser.Name + "\n\n" + currentUser.DeviceID + "\n\nPlatform:" + Docunet.Constants.DocunetConstants.RuntimePlatform + "\n\nVersion:" + this.GetVersion() + "\n\nOS Version:" + DeviceInfo.VersionString + "\n\n");
                email.SetType("message/rfc822");

                var originalFile = new Java.IO.File(path);
                if (originalFile.Exists())
                {
                    // The log is copied into the shared Downloads directory on external storage,
                    // which is why write permission is checked first.
                    if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
                    {                        
                        var docunetPath = Android.OS.Environment.ExternalStorageDirectory.Path + "/" + Android.OS.Environment.DirectoryDownloads;

                        var downloads = new Java.IO.File(docunetPath);
                        if (!downloads.Exists())
                        {
                            downloads.Mkdir();
                        }

                        var bytes = File.ReadAllBytes(path);
                        var externalPath = docunetPath + "/" + originalFile.Name;

                        File.WriteAllBytes(externalPath, bytes);
                        var file = new Java.IO.File(externalPath);
                        file.SetReadable(true);

                        // As in OpenFile, a file URI before Nougat and a FileProvider URI from Nougat on.
                        var uri = Build.VERSION.SdkInt < BuildVersionCodes.N
                            ? Android.Net.Uri.FromFile(file)
                            : FileProvider.GetUriForFile(Android.App.Application.Context, "com.dordetro.docunet.provider", file);

                        // The attachment goes through ExtraStream as a URI, so the receiving mail
                        // app reads the copy, not the original path.
                        email.PutExtra(Intent.ExtraStream, uri);

                        email.AddFlags(ActivityFlags.GrantReadUriPermission);
                        email.SetFlags(ActivityFlags.ClearTop);
                        email.SetFlags(ActivityFlags.NewTask);

                        // The email activity is started from the application context, which is why
                        // NewTask is set.
                        Android.App.Application.Context.StartActivity(email);
                        result = (true, "");
                    }
                    else
                    {
                        // Without the permission the user is told how to enable Storage, and the
                        // call still reports success with an empty message.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Permission Not Granted", "Docunet requires additional permissions to email your log files.\nOn your Device go to Settings > Apps > Docunet Viewer > Permissions \nand enable Storage", "Ok");
                        result = (true, "");
                    }
                }
            }
            catch (Exception e)
            {
                // A failed read, copy or activity start all end here, with the stack trace
                // returned in place of a message.
                result = (false, e.StackTrace);
            }
            return result;
        }


        public void CleanupTempFiles()
        {
        }

        public Task<bool> RequestBadgePermission()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// On Oreo and later, the count is posted as a notification on the channel made in the
        /// constructor, and SetNumber lets launchers show the count. Earlier versions set or clear
        /// a launcher badge through ShortcutBadger. Every exception is swallowed, so the returned
        /// task always completes.
        /// </summary>
        public Task SetBadge(int value)
        {
            try
            {
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    Notification.Builder notificationBuilder = new Notification.Builder(Android.App.Application.Context, channel_ID);
                    notificationBuilder.SetContentTitle("DocuNet Updates");
                    notificationBuilder.SetContentText($"You have {value} unread documents or updates available");
                    notificationBuilder.SetNumber(value);
                    notificationBuilder.SetSmallIcon(17301628);
                    notificationBuilder.SetChannelId(channel_ID);
                    // A zero count still posts the notification, but it is set to cancel after
                    // 2000 ms, so the earlier count disappears shortly after.
                    if (value == 0)
                    {
                        notificationBuilder.SetTimeoutAfter(2000L);
                    }

                    notificationManager.Notify(NOTIFY_ID, notificationBuilder.Build());
                }
                else
                {
                // Zero or any negative value clears the badge instead of showing a count.
                if (value <= 0)
                {
                    ShortcutBadger.RemoveCount(Android.App.Application.Context);
                }
                else
                {
                    ShortcutBadger.ApplyCount(Android.App.Application.Context, value);
                }
                }
            }
            catch
            {
                // ignored
            }

            return Task.CompletedTask;
        }

        public string GetBundleIdentifier()
        {
            return "";
        }

        /// <summary>
        /// Launching the home screen sends the app to the background without finishing it.
        /// </summary>
        public void TryToBackgroundApp()
        {
            Intent intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent); 
        }



        /// <summary>
        /// Kills the whole process once the JNI global reference count goes above 35000. For
        /// example, 35001 references end the app, while 35000 leaves it running.
        /// </summary>
        public void CloseOnGrefCount()
        {
            int g_refs = Java.Interop.JniRuntime.CurrentRuntime.GlobalReferenceCount;

            if (g_refs > 35000)
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// LoadLabel gives the label the device shows for the app, and EmailLogs uses it for the
        /// email subject.
        /// </summary>
        public string GetApplicationName()
        {
            var appInfo = Xamarin.Essentials.Platform.AppContext.ApplicationInfo;
            var packageManager = Xamarin.Essentials.Platform.AppContext.PackageManager;


            string appName = appInfo.LoadLabel(packageManager);

            return appName;
        }

        public bool OpenUrlInBrowser(string url)
        {
            return false;
        }

        public void SetupNotifications()
        {
        }
    }
}
