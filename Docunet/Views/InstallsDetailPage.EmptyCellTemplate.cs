/*
 * Supplies the install details page with a list cell template whose cells show only an empty Grid.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ICSharpCode.SharpZipLib.Zip;
using Prism.Mvvm;
using Ex = Docunet.AWSExceptions.AWSS3Exceptions;
using Docunet.BaseClasses.Flushables;
using Realms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using Docunet.Converters;
using Docunet.DataModels.Enums;
using Docunet.Droppables;
using Docunet.DTOStructures;
using Docunet.ExternalAPIs.Intune;
using Docunet.ExternalAPIs.Microsoft;
using Docunet.DataModels;

namespace Docunet.Views {
    #region xaml code behind
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstallsDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Each call returns a new DataTemplate, so callers do not share one template instance.
        /// </summary>
        private static DataTemplate CreateEmptyCellTemplate()
        {
            // The lambda runs each time a cell is created, so every cell gets its own ViewCell and
            // childless Grid instead of sharing one view.
            return new DataTemplate(() => new ViewCell { View = new Grid() });
        }
    }
    #endregion
}
