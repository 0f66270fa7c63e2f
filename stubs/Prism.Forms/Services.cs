// Stand-in for the Prism.Forms package (Prism 7.2): alerts shown on the page on top.
using System;
using System.Threading.Tasks;
using Prism.Common;

namespace Prism.Services
{
    /// <summary>
    /// Only the alert methods are here; Prism's interface also has DisplayActionSheetAsync.
    /// </summary>
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageUtilities.OnMainThread(() => TopPage().DisplayAlert(title, message, cancelButton));
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageUtilities.OnMainThread(() => TopPage().DisplayAlert(title, message, acceptButton, cancelButton));
        }

        private static Xamarin.Forms.Page TopPage()
        {
            return PageUtilities.GetCurrentPage() ?? throw new InvalidOperationException("No page is shown: cannot display an alert");
        }
    }
}
