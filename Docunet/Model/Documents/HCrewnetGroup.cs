using System.Collections.ObjectModel;
using System.Linq;
using Docunet.Model.AppData.Documents;
using Prism.Mvvm;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// The library tree's group of CrewNet notices.
    /// </summary>
    public class HCrewnetGroup : BindableBase, IGroup
    {
        private bool isExpanded = true;

        public long Id { get; set; }

        public string Name { get; set; } = "CrewNet";

        public ObservableCollection<IHGroupItem> Children { get; } = new ObservableCollection<IHGroupItem>();

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }

        /// <summary>
        /// Notices in the group that are not read yet, as text for the badge.
        /// </summary>
        public string UnreadCount => Children.OfType<CrewNetDocument>().Count(d => string.IsNullOrEmpty(d.dateRead)).ToString();

        public void NotifyUnreadCount() => RaisePropertyChanged(nameof(UnreadCount));
    }
}
