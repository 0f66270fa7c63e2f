using System.Collections.ObjectModel;
using System.Linq;
using Docunet.Constants;
using Docunet.Services.Extras;
using Prism.Mvvm;

namespace Docunet.Model.Search
{
    /// <summary>
    /// The annotations listed for the reader, with at most one active (the one last touched in the
    /// page).
    /// </summary>
    public class AnnotationResults : BindableBase
    {
        public ObservableCollection<MarshalledAnnotationResult> Items { get; } = new ObservableCollection<MarshalledAnnotationResult>();

        public void Add(MarshalledAnnotationResult annotation)
        {
            if (annotation != null && !HasAnnotation(annotation.Id))
            {
                Items.Add(annotation);
            }
        }

        public bool Remove(string id)
        {
            var annotation = Find(id);
            return annotation != null && Items.Remove(annotation);
        }

        public bool HasAnnotation(string id) => Find(id) != null;

        /// <summary>
        /// Replaces the text, category, quote and status of the annotation with this id, if listed.
        /// </summary>
        public void Update(string id, string text, int categoryIndex, string quote, AnnotationStatus status)
        {
            var annotation = Find(id);
            if (annotation == null)
            {
                return;
            }
            annotation.Text = text;
            annotation.Category = AnnotationCategory.GetCategory(categoryIndex);
            annotation.Quote = quote;
            annotation.Status = status;
            annotation.NotifyTitleChanged();
        }

        /// <summary>
        /// Makes the annotation with this id the only active one; an unknown id leaves none active.
        /// </summary>
        public void SetActiveAnnotation(string id)
        {
            foreach (var annotation in Items)
            {
                var active = annotation.Id == id;
                if (annotation.Active != active)
                {
                    annotation.Active = active;
                    annotation.NotifyActive();
                }
            }
        }

        public MarshalledAnnotationResult GetActiveAnnotation() => Items.FirstOrDefault(a => a.Active);

        private MarshalledAnnotationResult Find(string id) => id == null ? null : Items.FirstOrDefault(a => a.Id == id);
    }
}
