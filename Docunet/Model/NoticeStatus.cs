namespace Docunet.Model
{
    /// <summary>
    /// The result for one read receipt: 200 with an empty message is accepted.
    /// </summary>
    public class NoticeStatus
    {
        public int id { get; set; }
        public int status { get; set; }
        public string message { get; set; }
    }
}
