using Newtonsoft.Json;

namespace Docunet.Model
{
    /// <summary>
    /// Payload from the web viewer when the user swipes a PDF page: "1" for the next page, "-1"
    /// for the previous one.
    /// </summary>
    [JsonObject]
    public class WebViewSwipeDirection
    {
        [JsonProperty("PageDelta")]
        public string PageDelta { get; set; }
    }
}
