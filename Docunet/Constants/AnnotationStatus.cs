/*
 * Status values for an annotation, held as fixed instances keyed by an integer index. GetStatus
 * turns a stored integer back into its instance, and ErrorMessage gives the text to show the user.
 */
namespace Docunet.Constants
{
    public class AnnotationStatus
    {
        public static readonly AnnotationStatus OK = new AnnotationStatus(0);
        public static readonly AnnotationStatus TEXTDIFFERENT = new AnnotationStatus(1);
        public static readonly AnnotationStatus NOHIGHLIGHT = new AnnotationStatus(2);
        public static readonly AnnotationStatus NOANCHOR = new AnnotationStatus(3);
        public static readonly AnnotationStatus NOMANUAL = new AnnotationStatus(4);

        public static readonly AnnotationStatus UNDEFINED = new AnnotationStatus(-1);

        private AnnotationStatus(int index)
        {
            this.Index = index;
        }

        public int Index { get; }

        /// <summary>
        /// Indices 2 and 3 share the same message. OK and any unknown index give an empty string,
        /// so an empty message does not tell OK apart from UNDEFINED.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                switch (Index)
                {
                    case 0:
                        return string.Empty;
                    case 1:
                        return "Highlighted text has changed";
                    case 2:
                        return "Could not find annotation";
                    case 3:
                        return "Could not find annotation";
                    case 4:
                        return "Manual not found";

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Any index outside 0 to 4, -1 included, returns UNDEFINED.
        /// </summary>
        public static AnnotationStatus GetStatus(int index)
        {
            switch (index)
            {
                case 0:
                    return OK;
                case 1:
                    return TEXTDIFFERENT;
                case 2:
                    return NOHIGHLIGHT;
                case 3:
                    return NOANCHOR;
                case 4:
                    return NOMANUAL;

                default:
                    return UNDEFINED;
            }
        }

    }
}
