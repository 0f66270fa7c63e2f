using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Docunet.Model.Documents;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The install action on a group header in the grouped update list, e.g. "Install All (3)".
    /// The value is the group's hierarchical key, the parameter the list. The count is that of
    /// the documents under the group; the verb is "Update" when any of them is an update.
    /// </summary>
    public class UpdateGroupHeaderTitleConverter : UpdateGroupTitleBase, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value?.ToString();
            if (string.IsNullOrEmpty(key) || !(parameter is SfListView listView))
            {
                return string.Empty;
            }
            var (groups, _) = GetGroupForKey(listView.DataSource.Groups, key);
            var documents = groups.SelectMany(Documents).Where(d => !d.NoDocumentsPresent).ToList();
            if (documents.Count == 0)
            {
                return string.Empty;
            }
            string verb = documents.Any(d => d.Action == "update") ? "Update" : "Install";
            return $"{verb} All ({documents.Count})";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static IEnumerable<IDocumentResponse> Documents(GroupResult group)
        {
            var own = group.Items.OfType<IDocumentResponse>();
            return group.SubGroups == null ? own : own.Concat(group.SubGroups.SelectMany(Documents));
        }
    }
}
