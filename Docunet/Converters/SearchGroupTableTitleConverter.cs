using System;
using System.Globalization;
using System.Linq;
using Docunet.Services.Extras;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The header of a group of search results (grouped by document): the document's table title,
    /// or the group key when the group is empty.
    /// </summary>
    public class SearchGroupTableTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is GroupResult group)
            {
                var first = group.Items?.OfType<MarshalledSearchResult>().FirstOrDefault();
                return first?.TableTitle ?? group.Key?.ToString() ?? string.Empty;
            }
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
