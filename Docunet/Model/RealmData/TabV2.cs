using System;
using System.Collections.Generic;
using System.Linq;
using Docunet.Model.DataInterfaces;
using Realms;

namespace Docunet.Model.RealmData
{
    #pragma warning disable CS1591

    /// <summary>
    /// A stored reader tab with its positions, oldest first.
    /// </summary>
    public class TabV2 : RealmObject, ITabRecord
    {
        [PrimaryKey] public string Id { get; set; }
        public string SelectedFilter { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public DateTimeOffset LastActive { get; set; }
        public int Order { get; set; }
        public int SelectedLayer { get; set; }
        public IList<TabHistoryV2> History { get; } = new List<TabHistoryV2>();
        public string CurrentPositionId { get; set; }

        /// <summary>
        /// Setting replaces the stored positions with the given ones, which must be TabHistoryV2.
        /// </summary>
        IList<ITabHistoryRecord> ITabRecord.History
        {
            get => History.Cast<ITabHistoryRecord>().ToList();
            set
            {
                History.Clear();
                foreach (var history in value ?? new List<ITabHistoryRecord>())
                {
                    History.Add((TabHistoryV2)history);
                }
            }
        }
    }
}
