/*
 * Snapshot of bar pinning and bar sizes, built from the app configuration and serialized to JSON
 * with heights in pixels.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Model.Documents
{
    [JsonObject]
    public class PinConfiguration
    {
        public PinConfiguration(DocunetConfiguration configuration)
        {
            // Left pinning holds only on non-phone devices outside portrait orientation; otherwise
            // it is false whatever the setting.
            LeftPinned = configuration.LeftPinned && Device.Idiom != TargetIdiom.Phone && App.Orientation != DisplayOrientation.Portrait;
            BottomPinned = configuration.BottomPinned;
            TopPinned = configuration.TopPinned;
            // Heights are multiplied by display density to get pixels; e.g. 48 at density 2 gives
            // 96.
            BottomBarHeight = configuration.BottomBarHeight * DeviceDisplay.MainDisplayInfo.Density;
            TopBarHeight = configuration.TopBarHeight * DeviceDisplay.MainDisplayInfo.Density;

            // A bar counts as hidden exactly when its computed height is zero.
            BottomHidden = BottomBarHeight == 0;
            TopHidden = TopBarHeight == 0;
        }

        [JsonProperty("LeftPinned")]
        public bool LeftPinned { get; set; }

        [JsonProperty("BottomPinned")]
        public bool BottomPinned { get; set; }

        [JsonProperty("TopPinned")]
        public bool TopPinned { get; set; }

        [JsonProperty("BottomHidden")]
        public bool BottomHidden { get; set; }

        [JsonProperty("TopHidden")]
        public bool TopHidden { get; set; }

        [JsonProperty("BottomBarHeightPx")]
        public double BottomBarHeight { get; set; }

        [JsonProperty("TopBarHeightPx")]
        public double TopBarHeight { get; set; }
    }
}
