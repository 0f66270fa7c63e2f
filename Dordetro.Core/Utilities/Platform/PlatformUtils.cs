/*
 * Reports the running platform and form factor as a fixed tag string, and holds a settable bundle
 * identifier that starts out empty.
 */
using Xamarin.Forms;

namespace Dordetro.Core.Utilities.Platform
{
    public static class PlatformUtils
    {

        public static string DeviceType
        {
            get
            {
                string dt = "";
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        dt = "xamarin_ios";
                        // Every idiom other than phone, including desktop or TV, is reported as
                        // tablet.
                        dt += Device.Idiom == TargetIdiom.Phone ? "_phone" : "_tablet";
                        break;
                    case Device.Android:
                        dt = "xamarin_android";
                        dt += Device.Idiom == TargetIdiom.Phone ? "_phone" : "_tablet";
                        break;
                    case Device.UWP:
                        // UWP gets no idiom suffix.
                        dt = "xamarin_uwp";
                        break;  
                    default:
                        // Platforms not listed above fall back to "platform_unknown".
                        dt = "platform_unknown";
                        break;
                }

                return dt;
            }
        }

        public static string BundleIdentifier { get; set; } = "";        
    }
}
