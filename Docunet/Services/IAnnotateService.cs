using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Docunet.Constants;
using Docunet.Model.Documents;
using Docunet.Services.Extras;

namespace Docunet.Services {

    /// <summary>
    /// Service to handle the syncing of annotations from the server
    /// </summary>
    public interface IAnnotateService {

        /// <summary>
        /// Prepare the database. Supply true if it is to be deleted before preparation
        /// </summary>
        /// <param name="deleteDb"></param>
        /// <returns></returns>
        Task InitService(bool deleteDb);

        /// <summary>
        /// Get annotation info for display (string) in the footer
        /// </summary>
        /// <param name="code"></param>
        /// <param name="revision"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        string GetAnnotationInfo(string code, string revision, string page);

        /// <summary>
        /// Record that we are working from the manual
        /// </summary>
        void SetManualLibrary();

        /// <summary>
        /// Record and report that the supplied document is now active, 
        /// the previous one then stops recording
        /// </summary>
        /// <param name="code"></param>
        /// <param name="revision"></param>
        void UpdateManual(string code, string revision);

        /// <summary>
        /// Make sure the database is synced with the server
        /// </summary>
        /// <param name="resync">Forget all and refresh from the server</param>
        /// <param name="annotationsDisabled">Feature is disabled so send empty annotations</param>
        /// <param name="annotationsDeleteMode">Only send updates for deleted annotations</param>
        /// <returns></returns>
        Task<ObservableCollection<MarshalledAnnotationResult>> SyncAnnotations(bool resync, bool annotationsDisabled, bool annotationsDeleteMode);

        /// <summary>
        /// Get a list of annotations in this document and revision
        /// </summary>
        ObservableCollection<MarshalledAnnotationResult> LoadAnnotations();

        /// <summary>
        /// Supply an empty string as filter search if we aren't FTS searching
        /// </summary>
        /// <param name="document"></param>
        /// <param name="currentDocument">Manual, or current document?</param>
        /// <param name="filterText"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        ObservableCollection<MarshalledAnnotationResult> FilterAnnotations(IDocument document, bool currentDocument, string filterText, AnnotationCategory category);

        /// <summary>
        /// Creates a new annotation in the database, called from javascript
        /// </summary>
        /// <param name="annotationJson"></param>
        /// <returns></returns>
        string JSCreateAnnotation(string annotationJson);

        /// <summary>
        /// Deletes an annotation from the database, called from javascript
        /// </summary>
        /// <param name="annotationJson"></param>
        /// <returns></returns>
        int JSDeleteAnnotation(string annotationJson);

        /// <summary>
        /// Updates an annotation in the database, called from javascript
        /// </summary>
        /// <param name="annotationJson"></param>
        /// <returns></returns>
        int JSUpdateAnnotation(string annotationJson);

        /// <summary>
        /// Deletes an annotation from the database
        /// </summary>
        /// <param name="id">Id of the annotation to delete</param>
        /// <returns></returns>
        bool DeleteAnnotation(string id);

        /// <summary>
        /// Persist the order of annotations in the navigation pane
        /// </summary>
        /// <param name="annotationIds"></param>
        /// <returns></returns>
        int SetAnnotationOrder(IList<string> annotationIds);
    }
}
