using System;

namespace Docunet.Services
{
    /// <summary>
    /// The document asked for cannot be used (it is missing or its files are).
    /// </summary>
    public class InvalidDocumentException : Exception
    {
        public InvalidDocumentException(string code, string revisionId)
            : base($"Invalid document {code} revision {revisionId}")
        {
            Code = code;
            RevisionId = revisionId;
        }

        public string Code { get; }

        public string RevisionId { get; }
    }
}
