/*
 * Light palette under the name "vt", which is also ThemeService's fallback when no theme name is
 * given. It fills the shared key set with pale greys and white for backgrounds, a blue highlight
 * and pastel annotation tints.
 */
using Xamarin.Forms;

namespace Dordetro.Core.Model.Themes
{
    public class DordetroTheme : AbstractTheme
    {
        /// <summary>
        /// "vt" must match the literal fallback in ThemeService.SetupService exactly. If only one
        /// of them changes, a null theme name finds no theme and no resources are written.
        /// </summary>
        public DordetroTheme() : base("vt")
        {

        }

        /// <summary>
        /// Called from the AbstractTheme constructor. Each key is added once, since Dictionary.Add
        /// throws ArgumentException on a duplicate.
        /// </summary>
        public override void SetupTheme()
        {
            ThemeValues.Add("activeBackground", Color.FromHex("#ededed"));
            ThemeValues.Add("activeTabBackground", Color.FromHex("#ededed"));
            ThemeValues.Add("inactiveTabBackground", Color.FromHex("#f7f7f7"));

            // In this theme activeHighlight shares the blue of activeHighlightForLayers and
            // buttonColour, whereas DordetroNightTheme gives activeHighlight a light grey.
            ThemeValues.Add("activeHighlight", Color.FromHex("#007aff"));
            ThemeValues.Add("activeHighlightForLayers", Color.FromHex("#007aff"));
            ThemeValues.Add("activeButtonText", Color.FromHex("#ffffff"));
            ThemeValues.Add("activeText", Color.FromHex("#424242"));

            // annotationDefault below copies this entry by lookup, so this Add has to come before
            // that line.
            ThemeValues.Add("inactiveBackground", Color.White);
            ThemeValues.Add("inactiveHighlight", Color.White);
            ThemeValues.Add("inactiveHighlightForLayers", Color.White);
            ThemeValues.Add("inactiveText", Color.FromHex("#516f7d"));
            ThemeValues.Add("inactiveTabText", Color.FromHex("#7b7b7b"));

            ThemeValues.Add("listChildBackground", Color.FromHex("#f2f2f2"));
            ThemeValues.Add("listHeaderBackground", Color.LightGray);
            ThemeValues.Add("listHeaderSecondaryBackground", Color.FromHex("#b7b7b7"));
            ThemeValues.Add("installsHeaderSecondaryBackground", Color.FromHex("#b7b7b7"));
            ThemeValues.Add("listActiveBackground", Color.FromHex("#cccccc"));
            ThemeValues.Add("separator", Color.FromHex("#bbcbd3"));

            // The web view background is plain white here and black in DordetroNightTheme.
            ThemeValues.Add("webviewBackground", Color.FromHex("#ffffff"));
            
            ThemeValues.Add("activeRedHighlight", Color.FromHex("#ff0000"));
            ThemeValues.Add("selectedRedHighlight", Color.FromHex("#B30000"));
            ThemeValues.Add("listItemHighlighted", Color.FromHex("#ededed"));
            ThemeValues.Add("disabledHighlight", Color.FromHex("#bbcbd3"));

            ThemeValues.Add("showTitleTextButton", Color.FromHex("#66b0ff"));
            // buttonColour and inactiveButtonColour exist only in the two Dordetro themes, so
            // switching to a brand theme leaves these values in the resources.
            ThemeValues.Add("buttonColour", Color.FromHex("#007aff"));
            ThemeValues.Add("inactiveButtonColour", Color.FromHex("#516f7d"));

            //Annotations
            ThemeValues.Add("annotationDefault", ThemeValues["inactiveBackground"]);
            ThemeValues.Add("annotationYellow", Color.FromHex("#ffffb6"));
            ThemeValues.Add("annotationRed", Color.FromHex("#ffd9d9"));
            ThemeValues.Add("annotationGreen", Color.FromHex("#d9ffd9"));
            ThemeValues.Add("annotationBlue", Color.FromHex("#d9d9ff"));
            ThemeValues.Add("annotationBlack", Color.Black);

            ThemeValues.Add("annotationBookmarkAndStickyNote", Color.Black);
        }
    }
}
