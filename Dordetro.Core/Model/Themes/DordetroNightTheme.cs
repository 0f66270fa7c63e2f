/*
 * Dark palette registered under the name "vnt". It fills the same 33 keys as DordetroTheme, using
 * dark greys for backgrounds and pale greys for text, and it ties the default annotation colour to
 * the active background rather than to a fixed value.
 */
using Xamarin.Forms;

namespace Dordetro.Core.Model.Themes
{
    public class DordetroNightTheme : AbstractTheme
    {
        /// <summary>
        /// This is the ThemeName that ThemeService.ApplyTheme compares exactly, so any caller that
        /// selects this theme by "vnt" depends on the string staying the same.
        /// </summary>
        public DordetroNightTheme() : base("vnt")
        {

        }

        /// <summary>
        /// Runs from the AbstractTheme constructor. Dictionary.Add throws on a repeated key, so
        /// each key must appear only once, and calling this a second time on the same instance
        /// would throw.
        /// </summary>
        public override void SetupTheme()
        {
            // annotationDefault further down reads this entry back, so moving that line above this
            // one would throw KeyNotFoundException.
            ThemeValues.Add("activeBackground", Color.FromHex("#424242"));
            ThemeValues.Add("activeTabBackground", Color.FromHex("#909090"));
            ThemeValues.Add("inactiveTabBackground", Color.FromHex("#626262"));

            ThemeValues.Add("activeHighlight", Color.FromHex("#cccccc"));
            ThemeValues.Add("activeHighlightForLayers", Color.FromHex("#007aff"));
            ThemeValues.Add("activeButtonText", Color.FromHex("#f2f2f2"));
            ThemeValues.Add("activeText", Color.FromHex("#f2f2f2"));

            ThemeValues.Add("inactiveBackground", Color.FromHex("#1f292d"));
            ThemeValues.Add("inactiveHighlight", Color.FromHex("#808080"));
            ThemeValues.Add("inactiveHighlightForLayers", Color.FromHex("#808080"));
            ThemeValues.Add("inactiveText", Color.FromHex("#a1bfcd"));
            ThemeValues.Add("inactiveTabText", Color.FromHex("#131313"));

            ThemeValues.Add("listChildBackground", Color.FromHex("#424242"));
            ThemeValues.Add("listHeaderBackground", Color.FromHex("#444444"));
            ThemeValues.Add("listHeaderSecondaryBackground", Color.FromHex("#808080"));
            ThemeValues.Add("installsHeaderSecondaryBackground", Color.FromHex("#A9A9A9"));
            ThemeValues.Add("listActiveBackground", Color.FromHex("#262626"));
            ThemeValues.Add("separator", Color.FromHex("#bbcbd3"));

            ThemeValues.Add("webviewBackground", Color.FromHex("#000000"));

            ThemeValues.Add("activeRedHighlight", Color.FromHex("#990000"));
            ThemeValues.Add("selectedRedHighlight", Color.FromHex("#730000"));
            ThemeValues.Add("listItemHighlighted", Color.FromHex("#808080"));
            ThemeValues.Add("disabledHighlight", Color.FromHex("#4b4f51"));

            ThemeValues.Add("showTitleTextButton", Color.White);
            // buttonColour and inactiveButtonColour exist only in the two Dordetro themes, so
            // switching to a brand theme leaves these values in the resources.
            ThemeValues.Add("buttonColour", Color.FromHex("#007aff"));
            ThemeValues.Add("inactiveButtonColour", Color.FromHex("#516f7d"));

            //Annotations
            ThemeValues.Add("annotationDefault", ThemeValues["activeBackground"]);
            // The tinted annotation colours are dark shades here, while the other three themes
            // share one set of pale pastels.
            ThemeValues.Add("annotationYellow", Color.FromHex("#4c4c03"));
            ThemeValues.Add("annotationRed", Color.FromHex("#4c2626"));
            ThemeValues.Add("annotationGreen", Color.FromHex("#264c26"));
            ThemeValues.Add("annotationBlue", Color.FromHex("#26264c"));
            ThemeValues.Add("annotationBlack", Color.Black);

            // Bookmark and sticky-note marks are white here, whereas the three other themes use
            // black.
            ThemeValues.Add("annotationBookmarkAndStickyNote", Color.White);
        }
    }
}
