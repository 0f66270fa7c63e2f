using Xamarin.Forms;

namespace Docunet.Views.Custom
{
    /// <summary>
    /// A search and filter entry whose text starts at the left edge.
    /// </summary>
    public class LeftAlignedEntry : Entry
    {
        public LeftAlignedEntry()
        {
            HorizontalTextAlignment = TextAlignment.Start;
        }
    }
}
