using Dordetro.Core.Extensions;

namespace Docunet.Converters
{
    /// <summary>
    /// The font size of group header rows: the MediumSmall named size times the text scale factor.
    /// </summary>
    public class GroupTextSizeConverter : ScaledTextSizeConverter
    {
        public GroupTextSizeConverter() : base(DordetroNamedSize.MediumSmall)
        {
        }
    }
}
