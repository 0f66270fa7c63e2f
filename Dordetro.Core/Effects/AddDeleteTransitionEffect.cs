using Xamarin.Forms;

namespace Dordetro.Core.Effects
{
    /// <summary>
    /// Resolves to the platform effect registered as "Dordetro.AddDeleteTransition".
    /// </summary>
    public class AddDeleteTransitionEffect : RoutingEffect
    {
        public AddDeleteTransitionEffect()
            : base("Dordetro.AddDeleteTransition")
        {
        }
    }
}
