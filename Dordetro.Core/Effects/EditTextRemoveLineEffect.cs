using Xamarin.Forms;

namespace Dordetro.Core.Effects
{
    /// <summary>
    /// Resolves to the platform effect registered as "Dordetro.EditTextRemoveLine".
    /// </summary>
    public class EditTextRemoveLineEffect : RoutingEffect
    {
        public EditTextRemoveLineEffect()
            : base("Dordetro.EditTextRemoveLine")
        {
        }
    }
}
