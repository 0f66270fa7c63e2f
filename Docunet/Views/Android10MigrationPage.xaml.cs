/*
 * Backs a Xamarin.Forms page whose layout and content come entirely from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Android10MigrationPage : ContentPage
	{
		public Android10MigrationPage()
		{
			InitializeComponent();
		}
	}
}
