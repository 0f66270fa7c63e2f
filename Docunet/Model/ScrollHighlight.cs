namespace Docunet.Model
{
    /// <summary>
    /// Which search highlight to scroll to: its index on the page and the page's sequence.
    /// </summary>
    public class ScrollHighlight
    {
        public string Index { get; set; }
        public int PageSequence { get; set; }
    }
}
