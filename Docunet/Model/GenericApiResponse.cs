namespace Docunet.Model
{
    /// <summary>
    /// The document server's answer to a generic API request.
    /// </summary>
    public class GenericApiResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
