using System;
using System.Globalization;
using System.Linq;
using Docunet.Model.Documents;
using Docunet.ViewModels.TabbedPages;
using Xamarin.Forms;

namespace Docunet.Converters
{
    /// <summary>
    /// The title of a row in the contents tree: the item's TableTitle; for the library's header row
    /// (bound to the library itself), the title of the section whose children are listed, else of
    /// the open document.
    /// </summary>
    public class TableContentsTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DocumentLibraryPageViewModel library)
            {
                // Listed child sections carry their parent's title; root sections carry "Go Back".
                var parentTitle = (library.DocunetWebViewService.TableSections?.FirstOrDefault() as TableContentSection)?.ParentTitle;
                if (!string.IsNullOrEmpty(parentTitle) && parentTitle != "Go Back")
                {
                    return parentTitle;
                }
                var state = library.DocunetWebViewService.CurrentTableState;
                return state.TableTitleHeader ?? state.CurrentDocument?.TableTitle ?? string.Empty;
            }
            return value is IGroupItem item ? item.TableTitle : value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
