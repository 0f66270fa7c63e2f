/*
 * Hosts a web view that loads the server's device-registration page and shows a loading overlay
 * during navigations whose URL contains "dordetro". After each page load, it runs a script that
 * reads the page's device key, id and access fields. When the script's result contains "key",
 * those values become a UserProfile that is passed to the view model. The constructor subscribes
 * to the view model's settings-updated event and immediately applies the current URL; Destroy
 * removes that subscription.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Picker = Xamarin.Forms.Picker;
using Xamarin.Forms.Xaml;

using WebView;
using WebView.Delegates;

using Prism.Navigation;

using Newtonsoft.Json.Linq;

using Dordetro.Core.ViewModels;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Utilities.General;

namespace Dordetro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationPage : ContentPage, IDestructible
    {
        private double PageHeight { get; set; }
        private readonly string MobileRelativePath = "/mobile/device/register/";
        private readonly string MobileReletivePathPhone = "/mobile/device/register?screenType=COMPACT";
        /// <summary>
        /// The script builds a JSON string from three hidden-field values; any error, such as a
        /// missing field, is caught silently, so the result then lacks "key".
        /// </summary>
        private readonly string FormInjectable = "try{var csro={},key=document.getElementById('deviceKey').value,id=document.getElementById('deviceId').value,access=document.getElementById('deviceAccess').value;csro.key=key,csro.id=id,csro.access=access,JSON.stringify(csro)}catch(e){}";

        public AuthenticationPage()
        {
            InitializeComponent();
            // The handler is attached before the direct call, so later server-URL changes reload
            // the web view too.
            AuthenticationPageViewModel.OnSettingsUpdated += OnSettingsUpdated;
            OnSettingsUpdated();
            PageHeight = -1;

            this.On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Channels are scaled to 0–255, truncated and written in ARGB order; opaque red (1,0,0,1)
        /// gives "#FFFF0000", and 0.5 becomes 127 ("7F").
        /// </summary>
        public string PrintHexColor(Color color)
        {
            int red = (int)(color.R * 255);
            int green = (int)(color.G * 255);
            int blue = (int)(color.B * 255);
            int alpha = (int)(color.A * 255);
            string hex = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);
            return hex;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves back handling to the platform's default.
            return false;
        }

        public void Destroy()
        {
            AuthenticationPageViewModel.OnSettingsUpdated -= OnSettingsUpdated;
        }

        private void OnSettingsUpdated()
        {
            // Phones get the compact query-string variant; other idioms get the trailing-slash
            // path.
            var relativePath = Device.Idiom == TargetIdiom.Phone ? MobileReletivePathPhone : MobileRelativePath;
            AuthWebView.Source = AuthenticationPageViewModel.ServerUrl + relativePath;
        }

        private AuthenticationPageViewModel AuthenticationPageViewModel => BindingContext as AuthenticationPageViewModel;

        private void OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            AuthenticationPageViewModel.LoadingText = "Loading...";

            // The loading overlay hides the web view only for URLs containing "dordetro". Other
            // navigations stay visible.
            if (e.Uri.Contains("dordetro"))
            {
                AuthenticationPageViewModel.IsLoading = true;
                AuthenticationPageViewModel.WebviewVisible = false;
            }
        }

        private void OnNavigationError(object sender, int e)
        {
            AuthenticationPageViewModel.IsLoading = false;
            AuthenticationPageViewModel.WebviewVisible = true;
        }

        private async void OnContentLoaded(object sender, EventArgs e)
        {
            AuthenticationPageViewModel.IsLoading = false;
            AuthenticationPageViewModel.WebviewVisible = true;

            var json = await AuthWebView.InjectJavascriptAsync(FormInjectable).ConfigureAwait(true);

            // A plain substring check gates parsing, so only a page that yielded field values goes
            // on to build a profile.
            if (json.Contains("key"))
            {
                AuthenticationPageViewModel.SettingsVisible = false;

                JObject jsonObj = JObject.Parse(json);

                var profile = new UserProfile
                {
                    DeviceID = jsonObj["id"].ToString(),
                    DeviceKey = jsonObj["key"].ToString(),
                    DeviceAccess = jsonObj["access"].ToString(),
                    UsernetUri = new Uri(AuthenticationPageViewModel.ServerUrl + MobileRelativePath).AbsoluteUri,
                    FilterTypePairs = new System.Collections.Generic.Dictionary<string, string>(),
                    Timestamp = StringUtils.Timestamp
                };

                await AuthenticationPageViewModel.HandleUserObtainedAsync(profile).ConfigureAwait(true);
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            // The null-conditional call does nothing when the binding context is not this view
            // model.
            AuthenticationPageViewModel?.UrlItemSelected(picker);
        }
    }
}
