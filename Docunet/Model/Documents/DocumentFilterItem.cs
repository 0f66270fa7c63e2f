using Prism.Mvvm;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// One entry of the library's document filter (a filter type), checked when it applies.
    /// </summary>
    public class DocumentFilterItem : BindableBase
    {
        private bool isChecked;

        public string Name { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }

        public override string ToString() => Name;
    }
}
