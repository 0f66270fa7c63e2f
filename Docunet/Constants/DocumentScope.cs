namespace Docunet.Constants
{
    /// <summary>
    /// Which documents a search or annotation filter covers, as the int the manual service takes
    /// (the search filter values).
    /// </summary>
    public static class DocumentScope
    {
        /// <summary>
        /// The current document only.
        /// </summary>
        public const int Doc = 0;

        /// <summary>
        /// The documents of the current document's group.
        /// </summary>
        public const int Group = 1;

        /// <summary>
        /// Every document, wherever the reader is positioned.
        /// </summary>
        public const int Position = 2;
    }
}
