/*
 * Sets up the main DocuNet Android activity: it handles `docunet:` link intents, starts Xamarin
 * Forms and the libraries it relies on, and keeps the window in immersive full screen. OnCreate
 * does its steps in a fixed order: platform plugins, layout resources and screen sizes first, then
 * window features and theme before base.OnCreate, then Forms and LoadApplication, and finally the
 * Play Services check and notification channel setup. StartActivity and OnActivityResult share one
 * callback slot, so each started activity's result reaches the caller that started it.
 * CreateNotificationChannel also registers with Azure Notification Hubs, using App properties that
 * MyFirebaseMessagingService sets as well.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

using Docunet.Utilities.UriScheme;

namespace Docunet.Droid
{
    /// <summary>
    /// VIEW intents whose URI scheme is "docunet" open this activity, and the browsable category
    /// lets links in a browser launch it. Because screen size and orientation are listed in
    /// ConfigurationChanges, rotating the device does not recreate the activity, and OnCreate does
    /// not run again.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault, Intent.ActionView },
    DataScheme = "docunet")]
    [Activity(Label = "DocuNet Viewer", Icon = "@drawable/icon", Theme = "@style/MainTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ResizeableActivity = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, WebView.Droid.IWebviewStartActivitycs
    {
        // Used as both the id and the user-visible name of the channel that
        // CreateNotificationChannel creates.
        static readonly string CHANNELID = "docunet_viewer_droid";

        const string TAG = "DocuNet";

        // Holds one pending callback at a time; calling StartActivity again before a result
        // arrives replaces the earlier callback.
        Action<int, Result, Intent> resultCallback;

        // Stores the callback before launching, so OnActivityResult can hand it the result for
        // this request.
        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            this.resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        // Returns true only when Play Services report Success. If the error is one the user can
        // resolve, it logs the error text and returns false. Any other error also finishes the
        // activity before returning false.
        public bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Android.Util.Log.Debug(TAG, Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
                }
                else
                {
                    Android.Util.Log.Debug(TAG, "This device is not supported");
                    Finish();
                }
                return false;
            }

            Android.Util.Log.Debug(TAG, "Google Play Services is available.");
            return true;
        }

        // Runs the default back handling only when the Forms runtime platform is "Android"; on any
        // other value the back press is ignored.
        public override void OnBackPressed()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                base.OnBackPressed();
                return;
            }
        }

        // Passes the result to Plugin.Permissions first, so its pending permission requests
        // complete, and then to the base class.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // The Export attribute makes this callable from Java under the name "ResetUsers". It
        // deletes every UserProfile object in the default Realm, inside a write transaction as
        // Realm requires for changes.
        [Java.Interop.Export("ResetUsers")]
        public void ResetUsers()
        {
            Realms.Realm realm = Docunet.Services.Data.RealmUtils.DefaultRealm;
            realm.Write(() => realm.RemoveAll("UserProfile"));
        }

        // The system can clear the immersive flags while the window is out of focus, so they are
        // set again each time focus returns.
        public override void OnWindowFocusChanged(bool hasFocus)
        {

            base.OnWindowFocusChanged(hasFocus);
            if (hasFocus)
            {
                HideSoftwareMenuBars();
            }
        }

        // Invokes the stored callback whatever the request code is, then clears it, so each
        // callback runs at most once. When nothing is pending, the result only goes to the base
        // class.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            resultCallback?.Invoke(requestCode, resultCode, data);
            resultCallback = null;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Essentials and CurrentActivity are given the activity and bundle before
            // base.OnCreate, so they are ready before Forms code runs.
            Xamarin.Essentials.Platform.Init(this, bundle);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(App.SyncFusionKey);

            // The tab and toolbar layouts are static settings that have to be in place before
            // Forms builds its pages.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.TabbedMainLayout;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.tabs;

            App.NavigationBarHeight = GetNavigationBarHeight();
            // Converts pixels to density-independent units, for example 1920 px at density 3 gives
            // 640. The navigation bar height above stays in pixels.
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            var uri = Intent?.Data;

            if (uri != null)
            {
                // The Android Uri text is parsed again as System.Uri. Text it cannot parse is
                // skipped.
                if (!string.IsNullOrEmpty(uri.ToString()) && System.Uri.TryCreate(uri.ToString(), UriKind.Absolute, out var systemUri))
                {
                    // The parsed link is handed to the shared singleton, where the app can read it
                    // after loading.
                    var singleton = URISchemeSingleton.GetInstance();
                    singleton.UriScheme = systemUri;
                }
            }

            var runtime = Java.Lang.Runtime.GetRuntime();
            // Loads the native library "docunet-ndk" into the process.
            runtime.LoadLibrary("docunet-ndk");

            // On API 21 and above, sets the activity's private status bar height field to 0
            // through reflection. The field name is tried without and with a leading underscore,
            // and nothing is set if neither name exists.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                var field = typeof(Xamarin.Forms.Platform.Android.FormsAppCompatActivity).GetField("statusBarHeight", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (field == null)
                {
                    field = typeof(Xamarin.Forms.Platform.Android.FormsAppCompatActivity).GetField("_statusBarHeight", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                }

                field?.SetValue(this, 0);
            }

            // The no-title feature has to be requested before content is set. SetTheme replaces
            // the splash theme named in the Activity attribute before base.OnCreate builds the
            // window.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(bundle);
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            WebView.Droid.FormsWebViewRenderer.Initialize();
            Xamarin.Forms.Forms.Init(this, bundle);

            var renderer = new Syncfusion.XForms.Android.ComboBox.SfComboBoxRenderer(ApplicationContext);
            var sf = new Syncfusion.XForms.ComboBox.SfComboBox();
            var badgeView = new Syncfusion.XForms.BadgeView.SfBadgeView();
            Syncfusion.XForms.Android.PopupLayout.SfPopupLayoutRenderer.Init();

            LoadApplication(new App());
            // Phones are locked to portrait; tablets and other idioms keep their orientation free.
            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            // Set the default AdjustResize behavior to allow resizing of the AbsoluteLayout
            // to keep focused control from hiding behind the virtual keyboard.
            Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);

            // https://bugzilla.xamarin.com/show_bug.cgi?id=43222
            Dordetro.Core.Droid.Helpers.AndroidBug5497WorkaroundForXamarinAndroid.assistActivity(this);

            // Called for its logging and for Finish on unsupported devices; the returned value is
            // not used here.
            IsPlayServicesAvailable();
            CreateNotificationChannel();
        }

        // Creates one instance of each listed System.Globalization calendar type and discards it.
        static void KeepAllCalendars()
        {
            new System.Globalization.ThaiBuddhistCalendar();
            new System.Globalization.ChineseLunisolarCalendar();
            new System.Globalization.GregorianCalendar();
            new System.Globalization.HebrewCalendar();
            new System.Globalization.HijriCalendar();
            new System.Globalization.JapaneseCalendar();
            new System.Globalization.JapaneseLunisolarCalendar();
            new System.Globalization.JulianCalendar();
            new System.Globalization.KoreanCalendar();
            new System.Globalization.KoreanLunisolarCalendar();
            new System.Globalization.PersianCalendar();
            new System.Globalization.TaiwanCalendar();
            new System.Globalization.TaiwanLunisolarCalendar();
            new System.Globalization.UmAlQuraCalendar();
        }

        // Applies the flags only when the top-and-bottom safe inset is 0. The flags are ORed onto
        // the current visibility value, so flags that are already set stay set.
        private void HideSoftwareMenuBars()
        {
            if (Dordetro.Core.DordetroPrismApplication.SafeInsetsTopBottomDP == 0)
            {
                var uiOptions = (int)Window.DecorView.SystemUiVisibility;
                uiOptions |= (int)Android.Views.SystemUiFlags.LowProfile;
                uiOptions |= (int)Android.Views.SystemUiFlags.Fullscreen;
                uiOptions |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
                uiOptions |= (int)Android.Views.SystemUiFlags.HideNavigation;
                uiOptions |= (int)Android.Views.SystemUiFlags.LayoutFullscreen;
                uiOptions |= (int)Android.Views.SystemUiFlags.LayoutHideNavigation;
                uiOptions |= (int)Android.Views.SystemUiFlags.LayoutStable;

                Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)uiOptions;
            }
        }

        // Reads the platform dimension "navigation_bar_height" in pixels. An identifier of 0 means
        // the resource was not found, and the method then returns 0.
        private int GetNavigationBarHeight()
        {
            var id = Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            if (id > 0)
            {
                return Resources.GetDimensionPixelSize(id);
            }
            return 0;
        }




        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
        }


        // Notification channels exist only from API 26, so on older versions the method returns
        // before channel creation and hub registration.
        async void CreateNotificationChannel()
        {
            if ((int)Build.VERSION.SdkInt < 26) return;

            String channelName = CHANNELID;
            var channelDescription = "Docunet notification channel";

            var channel = new NotificationChannel(CHANNELID,
                         channelName, NotificationImportance.High)
            {
                Description = channelDescription
            };

            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);

            // Hub registration only runs when a value is stored under "channeltoken". With an
            // empty or missing value, only the channel is created.
            var knownToken = await Xamarin.Essentials.SecureStorage.GetAsync("channeltoken");
            try
            {
                if (!string.IsNullOrEmpty(knownToken))
                {
                    (App.Current as App).NotificationClient = new Microsoft.Azure.NotificationHubs.NotificationHubClient((App.Current as App).HubConnectionString, (App.Current as App).HubName);
                    // Registers the FCM token with two tags, the App's InstallationId and
                    // "docunet". It then sets the same tags on the returned registration and saves
                    // it.
                    var reg = await (App.Current as App).NotificationClient.CreateFcmNativeRegistrationAsync(knownToken, new string[] { (App.Current as App).InstallationId, "docunet" });
                    Android.Util.Log.Debug(TAG, "Successful registration of ID " + reg.RegistrationId);
                    reg.Tags = new SortedSet<string>() { (App.Current as App).InstallationId, "docunet" };
                    await (App.Current as App).NotificationClient.CreateOrUpdateRegistrationAsync(reg);

                    // Also creates or updates an installation with the same token and tags, keyed
                    // by the App's InstallationId.
                    Microsoft.Azure.NotificationHubs.Installation deviceInstallation = new Microsoft.Azure.NotificationHubs.Installation();
                    deviceInstallation.InstallationId = (App.Current as App).InstallationId;
                    deviceInstallation.Platform = Microsoft.Azure.NotificationHubs.NotificationPlatform.Fcm;
                    deviceInstallation.PushChannel = knownToken;
                    deviceInstallation.Tags = new string[] { (App.Current as App).InstallationId, "docunet" };

                    await (App.Current as App).NotificationClient.CreateOrUpdateInstallationAsync(deviceInstallation);
                }
            }
            catch (Exception ex)
            {
                // Hub errors are only logged, so a failed registration does not interrupt activity
                // startup.
                Android.Util.Log.Debug(TAG, "Hub registration failed: " + ex.Message);
            }
            (App.Current as App).InstallationId = await Xamarin.Essentials.SecureStorage.GetAsync("__NHInstallationId");
        }

        // TranslucentStatus is cleared and DrawsSystemBarBackgrounds is added so that the colour
        // set next shows in the status bar. Passing true uses OrangeYellow and false uses
        // DefaultColor_DocuNet.
        void ApplyStatusBarColor(bool on)
        {
            if (on)
            {
                Window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this, Resource.Color.OrangeYellow)));
            }
            else
            {
                Window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);

                Window.SetStatusBarColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this, Resource.Color.DefaultColor_DocuNet)));
            }
        }

        // Applies the same flags and the same colour choice as ApplyStatusBarColor.
        void ApplyStatusBarColorAlternate(bool on)
        {
            if (on)
            {
                Window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);

                Window.SetStatusBarColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this, Resource.Color.OrangeYellow)));
            }
            else
            {
                Window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);

                Window.SetStatusBarColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(this, Resource.Color.DefaultColor_DocuNet)));
            }
        }
    }
}
