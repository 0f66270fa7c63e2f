using System;
using System.Globalization;
using Docunet.Model.Documents;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The header of a group in the installed tree: its name and document count, e.g. "Manuals
    /// (3)".
    /// </summary>
    public class PubHubInstallGroupHeaderTitleConverter : IValueConverter
    {
        private static readonly UpdateGroupHeaderLabelConverter Labels = new UpdateGroupHeaderLabelConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IHGroupResponse group ? Labels.GetGroupTitle(group) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
