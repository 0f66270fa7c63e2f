namespace Docunet.Model.Documents
{
    /// <summary>
    /// A row of the app's lists (documents, contents, tabs, search hits, annotations).
    /// </summary>
    public interface IGroupItem
    {
        string TableTitle { get; }
        string TableDetail { get; }
        string TableGroup { get; }
        string dateRead { get; }
        string UnreadCount { get; }
        bool Favourite { get; set; }
        bool CanGoBack { get; }
        bool Active { get; }
        double TextScaleFactor { get; }
    }
}
