namespace Docunet.Model.Webview
{
    /// <summary>
    /// A page's HTML and its annotations, handed to the page script's loadHTMLCallback.
    /// </summary>
    public class LoadHTMLObject
    {
        public string HtmlString { get; set; }
        public long Page { get; set; }
        public string Filename { get; set; }

        /// <summary>
        /// The annotation info of the page as the native annotation library returns it.
        /// </summary>
        public string AnnotationInfo { get; set; }
    }
}
