/*
 * Declares a Xamarin.Forms content page, with its XAML compiled at build time and Prism able to
 * tear it down through IDestructible; constructing it builds the page's visual tree.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Navigation;

using Docunet.Application;
using Docunet.Application.Updates;
using Docunet.Common;
using Docunet.Models;
using Docunet.Services;
using Docunet.Data.Adapters;
using Docunet.Application.Workflow.DataItems;
using Docunet.Application.Workflow;
using Docunet.ServerInterfaces.Common;
using Docunet.ServerInterfaces.Common.Adapters;
using Docunet.Application.Common.Data;

using Dordetro.UI.Widgets.Dialogs;
using Dordetro.UI.Widgets.MediaCapture;
using Dordetro.UI.Widgets.Forms;

namespace Docunet.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        public UpdatesDetailPage()
        {
            // This call creates the elements declared in XAML, so code that uses named elements
            // must come after it, or those fields are still null.
            InitializeComponent();
        }
    }
}
