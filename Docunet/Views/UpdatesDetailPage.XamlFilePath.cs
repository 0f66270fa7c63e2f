using Docunet.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
	[XamlFilePath("Views/UpdatesDetailPage.xaml")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdatesDetailPage : ContentPage, IDestructible
	{
	}
}
