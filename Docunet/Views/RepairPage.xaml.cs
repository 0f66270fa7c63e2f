/*
 * Xamarin.Forms page whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RepairPage : ContentPage
	{
		public RepairPage ()
		{
			// Loads the XAML layout into this page.
			InitializeComponent ();
		}
	}
}
