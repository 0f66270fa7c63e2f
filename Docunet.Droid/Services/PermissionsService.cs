/*
 * Asks for write access to external storage when it has not been granted, using the current
 * foreground Activity. When Android says a rationale is due, an explanatory alert is shown first.
 * The method returns once the request is issued, not once the user answers. The answer reaches the
 * Activity's permission result callback with request code 1.
 */
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Docunet.Droid.Services;
using Docunet.Services;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace Docunet.Droid.Services
{
    public class PermissionsService : IPermissionsService
    {
        public async Task RequestPermissions()
        {
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {

                // The current foreground Activity is used for the rationale check and the request.
                Activity activity = CrossCurrentActivity.Current.Activity;
                // The alert is awaited, so the system prompt appears only after the user dismisses
                // it.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.WriteExternalStorage))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Permissions Request",
                    "Allow the following request so that Download links will work in DocuNet",
                    "Ok");
                }

                string[] permissions = new string[]
                {
                    Android.Manifest.Permission.WriteExternalStorage
                };

                ActivityCompat.RequestPermissions(activity, permissions, 1);
            }

        }
    }
}
