/*
 * Page whose back-button handler returns false, leaving the default back navigation in effect.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.Custom {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class IntermediateAddUserPage : ContentPage {
		public IntermediateAddUserPage () {
			InitializeComponent ();
		}

		protected override bool OnBackButtonPressed () {
			 return false;
		}
	}
}
