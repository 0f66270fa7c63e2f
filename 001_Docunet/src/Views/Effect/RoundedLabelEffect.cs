using Xamarin.Forms;

namespace Docunet.Views.Effect
{
    /// <summary>
    /// Shared side of the Android RoundedLabelEffect (a rounded red background behind a label).
    /// </summary>
    public class RoundedLabelEffect : RoutingEffect
    {
        public RoundedLabelEffect() : base("Docunet.RoundedLabelEffect")
        {
        }
    }
}
