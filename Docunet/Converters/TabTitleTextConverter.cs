using Dordetro.Core.Extensions;

namespace Docunet.Converters
{
    /// <summary>
    /// The font size of document tab titles: the Small named size times the text scale factor.
    /// </summary>
    public class TabTitleTextConverter : ScaledTextSizeConverter
    {
        public TabTitleTextConverter() : base(DordetroNamedSize.Small)
        {
        }
    }
}
