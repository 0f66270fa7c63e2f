/*
 * Supplies the font family string Xamarin.Forms needs to load FontAwesome on each platform. iOS
 * gets a family name, while Android and UWP get an asset file path with a #family suffix.
 */
using System;
using Xamarin.Forms;

namespace Dordetro.Core.Utilities.Fonts
{
    public class FontUtils
    {
        public static String FontAwesome
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "FontAwesome";
                    case Device.Android:
                        return "fontawesome-webfont.ttf#FontAwesome";
                    case Device.UWP:
                        return "/Assets/Fonts/fontawesome-webfont.ttf#FontAwesome";
                }

                // Any other platform gets an empty string.
                return "";
            }
        }

        public FontUtils()
        {

        }
    }
}
