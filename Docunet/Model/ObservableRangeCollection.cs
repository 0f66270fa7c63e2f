using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Docunet.Model
{
    /// <summary>
    /// An observable list filled at once from a sequence (the reader's table sections).
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
