using System;
using System.Numerics;
using Xamarin.Forms;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// An installed document as the library, the reader and the services see it, whatever its kind
    /// (HDocument, Document or CrewNetDocument).
    /// </summary>
    public interface IDocument
    {
        string Id { get; set; }
        string Owner { get; set; }
        string Code { get; set; }
        string RevisionId { get; set; }
        IDocumentResponse Response { get; }
        DateTimeOffset Created { get; set; }
        DateTimeOffset LastDownloaded { get; set; }
        DateTimeOffset LastInstalled { get; set; }
        byte[] Checksum { get; set; }
        bool Changed { get; set; }
        bool Favourite { get; set; }
        string Group { get; }
        string GroupId { get; }
        BigInteger GroupSortKey { get; }
        string TableTitle { get; }
        string TableDetail { get; }
        string TableGroup { get; }
        string Locale { get; }
        bool IsPdf { get; }
        bool IsUpdateAvailable { get; }

        void NotifyUpdateAvailable();

        /// <summary>
        /// Decides whether the control next to the title still fits on the title's line.
        /// </summary>
        void ShouldShowTitleControl(Label label, double availableWidth);
    }
}
