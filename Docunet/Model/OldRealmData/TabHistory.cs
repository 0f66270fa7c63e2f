using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// A tab position of the old schema, linked to its document.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TabHistory : RealmObject
    {
        public HDocument HDocument { get; set; }
        public CrewNetDocument CrewNetDocument { get; set; }
        public string Owner { get; set; }
        public string Filename { get; set; }
        public string Anchor { get; set; }
        public long PageCount { get; set; }
        public long PageIndex { get; set; }
        public string State { get; set; }
    }
}
