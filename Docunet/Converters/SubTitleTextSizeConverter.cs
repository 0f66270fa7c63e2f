using Dordetro.Core.Extensions;

namespace Docunet.Converters
{
    /// <summary>
    /// The font size of row details under a title: the Small named size times the text scale factor.
    /// </summary>
    public class SubTitleTextSizeConverter : ScaledTextSizeConverter
    {
        public SubTitleTextSizeConverter() : base(DordetroNamedSize.Small)
        {
        }
    }
}
