namespace Docunet.Model
{
    /// <summary>
    /// A CrewNet read receipt: the notice id and when it was read (Unix time).
    /// </summary>
    public class NoticeUpdateParameters
    {
        public string id { get; set; }
        public double dateRead { get; set; }
    }
}
