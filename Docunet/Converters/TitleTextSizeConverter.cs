using Dordetro.Core.Extensions;

namespace Docunet.Converters
{
    /// <summary>
    /// The font size of row titles: the Medium named size times the text scale factor.
    /// </summary>
    public class TitleTextSizeConverter : ScaledTextSizeConverter
    {
        public TitleTextSizeConverter() : base(DordetroNamedSize.Medium)
        {
        }
    }
}
