/*
 * Shows a popup whose content fades in after it opens; tapping a license link opens its text as a
 * URL, unless the bound configuration disables external links.
 */
using Docunet.ViewModels.PopupPages;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.PopupPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThirdPartyLicensesPopup : PopupPage
	{
		public ThirdPartyLicensesPopup()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null when the binding context is of another type.
		/// </summary>
		internal ThirdPartyLicensesPopupViewModel ThirdPartyLicensesViewModel => BindingContext as ThirdPartyLicensesPopupViewModel;

		protected override Task OnAppearingAnimationEndAsync()
		{
			return Content.FadeTo(1, 250);
		}

		private async void OnHyperlinkLicenseClicked(object sender, EventArgs e)
		{
			if (ThirdPartyLicensesViewModel.DocunetConfiguration.DisableExternalLinks)
			{
				await DisplayAlert("Error", "External Links are disabled on this device.", "OK");
				return;
			}

			// The sender is taken to be the tapped Label, and its text is the address.
			var label = (Label)sender;
			await Launcher.OpenAsync(new Uri(label.Text));
		}
	}
}
