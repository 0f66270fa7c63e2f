using Docunet.Models;
using Docunet.ViewModels;
using Prism.Navigation;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesDetailPage : ContentPage, IDestructible {
    }
}
