using System.Collections.ObjectModel;
using System.Linq;
using Docunet.Model.AppData.Documents;
using Prism.Mvvm;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// A group node of the library tree, holding documents and subgroups.
    /// </summary>
    public class HGroup : BindableBase, IGroup
    {
        private bool isExpanded = true;

        public long Id { get; set; }

        public string Name { get; set; }

        public ObservableCollection<IHGroupItem> Children { get; } = new ObservableCollection<IHGroupItem>();

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }

        /// <summary>
        /// Read-and-sign documents directly in this group that are not read yet.
        /// </summary>
        public int NumberOfUnreadReadAndSigns => Children.OfType<HDocument>().Count(d => d.ReadAndSignVisibility && !d.DocumentIsRead);

        public void NotifyNumberOfUnreadReadAndSigns() => RaisePropertyChanged(nameof(NumberOfUnreadReadAndSigns));

        public override string ToString() => $"{Name} {Id}";
    }
}
