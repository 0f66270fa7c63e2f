/*
 * Code-behind for a Xamarin.Forms page whose content is defined in compiled XAML.
 */
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;

namespace Docunet.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoConnectionPageView : ContentPage {
		/// <summary>
		/// InitializeComponent loads the XAML-defined content; without it the page would show
		/// nothing.
		/// </summary>
		public NoConnectionPageView () => InitializeComponent ();
	}
}
