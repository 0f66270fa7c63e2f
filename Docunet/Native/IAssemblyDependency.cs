using System.IO;
using Xamarin.Forms;

namespace Docunet.Native
{
    /// <summary>
    /// Platform services of the app assembly: its embedded ICU data and screen positions.
    /// </summary>
    public interface IAssemblyDependency
    {
        /// <summary>
        /// The ICU data the native search needs, read from the platform's assets.
        /// </summary>
        Stream GetIcuDataStream();

        /// <summary>
        /// The view's position on the screen.
        /// </summary>
        (double x, double y) GetScreenCoordinates(VisualElement view);
    }
}
