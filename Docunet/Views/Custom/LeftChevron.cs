namespace Docunet.Views.Custom
{
    /// <summary>
    /// A "‹" chevron: the right chevron mirrored.
    /// </summary>
    public class LeftChevron : RightChevron
    {
        public LeftChevron()
        {
            ScaleX = -1;
        }
    }
}
