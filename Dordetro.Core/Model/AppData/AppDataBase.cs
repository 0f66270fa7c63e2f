/*
 * Base for app data records: an Id, a deleted flag that notifies bindings when it changes, and a
 * dirty flag that callers set and reset without any change notification.
 */
using Prism.Mvvm;

namespace Dordetro.Core.Model.AppData
{
    public class AppDataBase : BindableBase
    {
        private bool isDirty;
        public bool IsDirty { get => isDirty; set => isDirty = value; }
        private bool isDeleted;
        public bool IsDeleted { get => isDeleted; set => SetProperty(ref isDeleted, value); }
        public string Id { get; set; }

        public void ResetDirtyCheck()
        {
            IsDirty = false;
        }
        public void MarkAsDirty()
        {
            isDirty = true;
        }
    }
}
