using System;

namespace Docunet.Model
{
    /// <summary>
    /// A queued generic API request as stored in the queue folder; HandlerJson holds the Core
    /// CallAPI {identifier, content}.
    /// </summary>
    public class GenericApiCall
    {
        public object HandlerJson { get; set; }
        public DateTime CreationDate { get; set; }
        public int Attempts { get; set; }
        public string Message { get; set; }
    }
}
