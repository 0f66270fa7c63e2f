namespace Docunet.Model.Documents
{
    /// <summary>
    /// A plain (not JSON) message from the web viewer: the name of a bridge event without data.
    /// </summary>
    public class InteropHandlerInstruction
    {
        public string Instruction { get; set; }
    }
}
