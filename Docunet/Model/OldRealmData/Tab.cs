using System;
using System.Collections.Generic;
using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// A reader tab of the old schema; its current position is a link, not an id.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Tab : RealmObject
    {
        public string SelectedFilter { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public DateTimeOffset LastActive { get; set; }
        public int Order { get; set; }
        public int SelectedLayer { get; set; }
        public IList<TabHistory> History { get; } = new List<TabHistory>();
        public TabHistory CurrentPosition { get; set; }
    }
}
