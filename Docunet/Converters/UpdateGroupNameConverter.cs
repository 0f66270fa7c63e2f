using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Docunet.Model.AppData.Documents;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The name of a group header in the grouped update list. The value is the group's
    /// hierarchical key, the parameter the list: the name is that of the document group with this
    /// key above the group's first document, or the key itself (e.g. "Mandatory Documents") when
    /// no document group has it.
    /// </summary>
    public class UpdateGroupNameConverter : UpdateGroupTitleBase, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value?.ToString();
            if (string.IsNullOrEmpty(key) || !(parameter is SfListView listView))
            {
                return key ?? string.Empty;
            }
            var (groups, _) = GetGroupForKey(listView.DataSource.Groups, key);
            var document = groups.SelectMany(Documents).FirstOrDefault();
            return FindParentForKey(document?.Parent as HGroupDocumentResponse, key)?.Name ?? key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static IEnumerable<HDocumentResponse> Documents(GroupResult group)
        {
            var own = group.Items.OfType<HDocumentResponse>();
            return group.SubGroups == null ? own : own.Concat(group.SubGroups.SelectMany(Documents));
        }
    }
}
