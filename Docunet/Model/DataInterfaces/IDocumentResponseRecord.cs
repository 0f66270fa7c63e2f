/*
 * Declares the stored fields of a flat document response. Document reads Title, Group,
 * RevisionText, Locale and ManualType through its Response.
 */
namespace Docunet.Model.DataInterfaces
{
    /// <summary>
    /// The stored fields of a flat document response (DocumentResponse, DocumentResponseV2).
    /// </summary>
    public interface IDocumentResponseRecord
    {
        string Id { get; set; }
        string Code { get; set; }
        string Owner { get; set; }
        string CurrentEffectiveTitle { get; set; }
        string EffectiveDateString { get; set; }
        string FilterType { get; set; }
        /// <summary>
        /// A string, while the notice record has FutureEffectiveDisplay here.
        /// </summary>
        string FutureEffectiveDate { get; set; }
        string FutureEffectiveTitle { get; set; }
        string Group { get; set; }
        string IndexVersion { get; set; }
        long LastUpdate { get; set; }
        bool Mandatory { get; set; }
        string Designator { get; set; }
        string RevisionId { get; set; }
        string RevisionText { get; set; }
        long SizeInBytes { get; set; }
        string SortKey { get; set; }
        /// <summary>
        /// Capitalised here, while the notice record stores a lower-case title.
        /// </summary>
        string Title { get; set; }
        string UpdateReason { get; set; }
        string Locale { get; set; }
        bool Delta { get; set; }
        bool NoDocumentsPresent { get; set; }
        string Action { get; set; }
        /// <summary>
        /// Document.IsPdf compares this value with "PDF" exactly, so "pdf" or null count as not a
        /// PDF.
        /// </summary>
        string ManualType { get; set; }
        string MobilePrintingAllowed { get; set; }
        string MobilePrintingWatermark { get; set; }
    }
}
