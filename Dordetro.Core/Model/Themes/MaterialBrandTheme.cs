/*
 * Light brand palette under the name "mvt". It maps ten fixed brand colours onto the shared
 * resource keys: backgrounds come from Background, tabs and list headers from the Primary shades,
 * and highlights from Secondary.
 */
using Xamarin.Forms;

namespace Dordetro.Core.Model.Themes
{
    public class MaterialBrandTheme : AbstractTheme
    {
        /// <summary>
        /// These readonly initialisers run before the AbstractTheme constructor calls SetupTheme,
        /// because C# runs a derived class's field initialisers ahead of the base constructor call.
        /// Assigning them in this class's constructor body instead would leave them at their
        /// default value when SetupTheme reads them.
        /// </summary>
        readonly Color Primary = Color.FromHex("#008cd0");
        readonly Color PrimaryLight = Color.FromHex("#5dbcff");
        readonly Color PrimaryDark = Color.FromHex("#005f9e");
        readonly Color Secondary = Color.FromHex("#27a9a9");
        readonly Color SecondaryLight = Color.FromHex("#66dbdb");
        readonly Color SecondaryDark = Color.FromHex("#00797a");
        readonly Color Background = Color.FromHex("#ffffff");
        readonly Color WhiteText = Color.FromHex("#ffffff");
        readonly Color DisabledText = Color.FromHex("#9e9e9e");
        readonly Color BlackText = Color.FromHex("#000000");

        /// <summary>
        /// ThemeService.ApplyTheme matches "mvt" case-sensitively to select this theme.
        /// </summary>
        public MaterialBrandTheme() : base("mvt")
        {

        }

        /// <summary>
        /// Every key goes through Dictionary.Add, so a repeated key or a second call on the same
        /// instance throws ArgumentException.
        /// </summary>
        public override void SetupTheme()
        {
            ThemeValues.Add("activeBackground", Background);
            ThemeValues.Add("activeTabBackground", PrimaryDark);
            ThemeValues.Add("inactiveTabBackground", Primary);

            ThemeValues.Add("activeHighlight", Secondary);
            ThemeValues.Add("activeHighlightForLayers", Secondary);
            ThemeValues.Add("activeButtonText", WhiteText);
            ThemeValues.Add("activeText", BlackText);

            // annotationDefault below copies this entry by lookup, so it must be added first. Both
            // end up as Background, which is white here.
            ThemeValues.Add("inactiveBackground", Background);
            ThemeValues.Add("inactiveHighlight", WhiteText);
            ThemeValues.Add("inactiveHighlightForLayers", WhiteText);
            ThemeValues.Add("inactiveText", DisabledText);
            ThemeValues.Add("inactiveTabText", BlackText);

            ThemeValues.Add("listChildBackground", Primary);
            ThemeValues.Add("listHeaderBackground", Primary);
            ThemeValues.Add("listHeaderSecondaryBackground", PrimaryLight);
            ThemeValues.Add("installsHeaderSecondaryBackground", PrimaryLight);
            ThemeValues.Add("listActiveBackground", Secondary);
            ThemeValues.Add("separator", PrimaryLight);

            ThemeValues.Add("webviewBackground", Background);

            // The red highlights are literal colours rather than brand fields, and they equal the
            // values DordetroTheme uses.
            ThemeValues.Add("activeRedHighlight", Color.FromHex("#ff0000"));
            ThemeValues.Add("selectedRedHighlight", Color.FromHex("#B30000"));
            ThemeValues.Add("listItemHighlighted", PrimaryLight);
            ThemeValues.Add("disabledHighlight", DisabledText);

            ThemeValues.Add("showTitleTextButton", PrimaryLight);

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
