using Xamarin.Forms;

namespace Dordetro.Core.Effects
{
    /// <summary>
    /// Resolves to the platform effect registered as "Dordetro.HandEffect".
    /// </summary>
    public class HandEffect : RoutingEffect
    {
        public HandEffect()
            : base("Dordetro.HandEffect")
        {
        }
    }
}
