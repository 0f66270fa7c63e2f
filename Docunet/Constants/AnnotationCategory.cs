/*
 * A fixed set of annotation categories, each a single instance with an integer index and display
 * text, exposed as static fields. GetCategory turns a stored index back into its instance, and
 * GetAll lists every instance in index order. The colour and image properties are worked out from
 * the index on every read, using application resources and the layout service's night mode.
 * Because nothing is cached, NotifyBackgroundColor must be called after a theme change so that
 * bindings read the values again. The layout service is resolved from the Prism container during
 * static initialisation, so the container must be ready before this class is first used.
 */
using System.Collections.Generic;
using Docunet.Services;
using Prism;
using Prism.Mvvm;
using Xamarin.Forms;
using StaticMethods = Docunet.Services.StaticMethods;

namespace Docunet.Constants
{
    public class AnnotationCategory : BindableBase
    {
        /// <summary>
        /// Display text for the ANY category, the entry that stands for every category.
        /// </summary>
        public static readonly string ANYTEXT = "All Categories";
        public static readonly string BLACKYELLOWHIGHLIGHTTEXT = "ABCxyz";
        public static readonly string BLACKREDHIGHLIGHTTEXT = "ABCxyz";
        public static readonly string BLACKGREENHIGHLIGHTTEXT = "ABCxyz";
        public static readonly string BLACKBLUEHIGHLIGHTTEXT = "ABCxyz";
        public static readonly string WHITEBLACKHIGHLIGHTTEXT = "ABCxyz";
        public static readonly string BOOKMARKTEXT = "Bookmark";
        public static readonly string STICKYNOTETEXT = "Sticky Note";
        
        /// <summary>
        /// Index -1 marks the "every category" entry; GetCategory also returns it for any index it
        /// does not know.
        /// </summary>
        public static readonly AnnotationCategory ANY = new AnnotationCategory(-1, ANYTEXT);
        public static readonly AnnotationCategory BLACKYELLOWHIGHLIGHT = new AnnotationCategory(0, BLACKYELLOWHIGHLIGHTTEXT);
        public static readonly AnnotationCategory BLACKREDHIGHLIGHT = new AnnotationCategory(1, BLACKREDHIGHLIGHTTEXT);
        public static readonly AnnotationCategory BLACKGREENHIGHLIGHT = new AnnotationCategory(2, BLACKGREENHIGHLIGHTTEXT);
        public static readonly AnnotationCategory BLACKBLUEHIGHLIGHT = new AnnotationCategory(3, BLACKBLUEHIGHLIGHTTEXT);
        public static readonly AnnotationCategory WHITEBLACKHIGHLIGHT = new AnnotationCategory(4, WHITEBLACKHIGHLIGHTTEXT);
        public static readonly AnnotationCategory BOOKMARK = new AnnotationCategory(5, BOOKMARKTEXT);
        public static readonly AnnotationCategory STICKYNOTE = new AnnotationCategory(6, STICKYNOTETEXT);

        /// <summary>
        /// Shared by all instances. The first constructor call sets it, and later calls reuse the
        /// same service.
        /// </summary>
        static ILayoutService layoutService;

        private int index;
        private string text;

        /// <summary>
        /// Private, so the static fields below are the only instances that exist; this is why
        /// reference equality works in IsBookmark and IsNote.
        /// </summary>
        private AnnotationCategory(int index, string text)
        {
            this.index = index;
            this.text = text;
            if (layoutService == null)
            {
                layoutService = (ILayoutService)PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));

            }
        }

        public int Index { get { return this.index; } }
        public string Text { get { return this.text; } }

        /// <summary>
        /// These are computed on each read, not stored, which is why NotifyBackgroundColor raises
        /// change events instead of setting fields.
        /// </summary>
        public Color TextColor { get { return GetTextColor(this.index); } }
        public Color BackgroundColor { get { return GetBackgroundColor(this.Index); } }
        public ImageSource Image { get { return GetImage(this.Index); } }

        /// <summary>
        /// True only for BOOKMARK and STICKYNOTE, the two indices for which GetImage returns an
        /// image rather than null.
        /// </summary>
        public bool HasImage { get { return IsBookmark || IsNote; } }
        /// <summary>
        /// Uses reference equality, since the class defines no equality operator.
        /// </summary>
        public bool IsBookmark { get { return this == BOOKMARK; } }
        public bool IsNote { get { return this == STICKYNOTE; } }

        /// <summary>
        /// Unlike Image, this never returns null: any category that is not the note, highlight
        /// entries included, gets the bookmark icon.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return IsNote ? StaticMethods.GetImagePath("ic_note.png") : StaticMethods.GetImagePath("ic_bookmark.png");
            }
        }

        /// <summary>
        /// Unknown indices fall back to ANY rather than failing. For example, 7 or -5 both return
        /// ANY.
        /// </summary>
        public static AnnotationCategory GetCategory(int index)
        {
            switch (index)
            {
                case -1: return ANY;
                case 0: return BLACKYELLOWHIGHLIGHT;
                case 1: return BLACKREDHIGHLIGHT;
                case 2: return BLACKGREENHIGHLIGHT;
                case 3: return BLACKBLUEHIGHLIGHT;
                case 4: return WHITEBLACKHIGHLIGHT;
                case 5: return BOOKMARK;
                case 6: return STICKYNOTE;

                default: return ANY;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so a caller may change it without affecting other
        /// callers. The order runs from index -1 to 6.
        /// </summary>
        public static IList<AnnotationCategory> GetAll()
        {
            var all = new List<AnnotationCategory>
            {
                ANY,
                BLACKYELLOWHIGHLIGHT,
                BLACKREDHIGHLIGHT,
                BLACKGREENHIGHLIGHT,
                BLACKBLUEHIGHLIGHT,
                WHITEBLACKHIGHLIGHT,
                BOOKMARK,
                STICKYNOTE
            };

            return all;
        }

        /// <summary>
        /// TextColor is raised too, because for indices 0 to 3 it depends on the layout service's
        /// night mode.
        /// </summary>
        public void NotifyBackgroundColor()
        {
            RaisePropertyChanged(nameof(BackgroundColor));
            RaisePropertyChanged(nameof(TextColor));
        }

        /// <summary>
        /// Example: index 2 gives White while night mode is on and Black otherwise. Index 4 is
        /// always White, whatever the mode.
        /// </summary>
        private static Color GetTextColor(int index)

        {
            switch (index)
            {
                case -1:
                    return (Color)Application.Current.Resources["activeText"];
                    
                case 0:
                case 1:
                case 2:
                case 3:
                    return layoutService.NightMode ? Color.White : Color.Black;

                case 4:
                    return Color.White;

                case 5:
                case 6:
                    return (Color)Application.Current.Resources["annotationBookmarkAndStickyNote"];

                default:
                    return Color.Transparent;
            }
        }

        /// <summary>
        /// Index -1, the bookmark (5), the sticky note (6) and any unknown index all use the
        /// inactiveBackground resource.
        /// </summary>
        private static Color GetBackgroundColor(int index)
        {
            switch (index)
            {
                case 0:
                    return (Color) Application.Current.Resources["annotationYellow"];
                case 1:
                    return (Color) Application.Current.Resources["annotationRed"];
                case 2:
                    return (Color) Application.Current.Resources["annotationGreen"];
                case 3:
                    return (Color) Application.Current.Resources["annotationBlue"];
                case 4:
                    return (Color) Application.Current.Resources["annotationBlack"];

                default:
                    return (Color) Application.Current.Resources["inactiveBackground"];
            }
        }

        /// <summary>
        /// Returns null for every index except 5 and 6, which matches HasImage.
        /// </summary>
        private static ImageSource GetImage(int index)
        {
            switch (index)
            {
                case 5:
                    return StaticMethods.GetImagePath("ic_bookmark.png");
                case 6:
                    return StaticMethods.GetImagePath("ic_note.png");

                default:
                    return null;
            }
        }
    }
}
