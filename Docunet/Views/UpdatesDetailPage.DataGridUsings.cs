using Docunet.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism;
using Prism.Events;
using Syncfusion.SfDataGrid.XForms;
using Dordetro.UI.Xamarin.Models;
using Dordetro.UI.Xamarin.ViewModels;
using Dordetro.UI.Xamarin.WebGrid;
using Xamarin.Essentials;
using Prism.Navigation;

namespace Docunet.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdatesDetailPage : ContentPage, IDestructible
	{
	}
}
