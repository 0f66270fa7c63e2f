/*
 * Defines a migrator that copies records from old model types into V2 types and deletes the old
 * records: each Migrate method takes a query over an old table, and each Delete method removes a
 * query's records. Five string-keyed dictionaries expose the V2 group responses, responses,
 * CrewNet responses, documents and CrewNet documents.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Model.OldRealmData;
using Docunet.Model.RealmData;
using Docunet.ViewModels;
using Dordetro.Core.Model.Realm.Old;

namespace Docunet.Services
{
    public interface ITableMigratorService
    {
        Dictionary<string, HGroupDocumentResponseV2> GroupResponses { get; }

        Dictionary<string, HDocumentResponseV2> Responses { get; }

        Dictionary<string, CrewNetDocumentResponseV2> CNResponses { get; }

        Dictionary<string, HDocumentV2> Documents { get; }

        Dictionary<string, CrewNetDocumentV2> CNDocuments { get; }

        /// <summary>
        /// Settable, so the caller supplies the IMigrationReporter that takes messages and
        /// progress.
        /// </summary>
        IMigrationReporter Reporter { get; set; }

        Task MigrateProfiles(IQueryable<UserProfile> profilesToMigrate);

        /// <summary>
        /// The parameters are old model types while the dictionaries hold V2 types, so old records
        /// go in and their new forms appear under the V2 types.
        /// </summary>
        Task MigrateHDocuments(IQueryable<HDocument> hDocumentsToMigrate);
        
        Task MigrateCrewNetDocuments(IQueryable<CrewNetDocument> hDocumentsToMigrate);
        
        Task MigrateTabs(IQueryable<Tab> tabsToMigrate);
        
        Task MigrateLayout(IQueryable<DocunetLayout> layoutsToMigrate);
        
        Task MigrateHGroupDocResponses(IQueryable<HGroupDocumentResponse> groupDocumentResponsesToMigrate);
        
        Task MigrateHDocumentResponses(IQueryable<HDocumentResponse> documentResponsesToMigrate);

        Task MigrateCrewNetDocumentResponses(IQueryable<CrewNetDocumentResponse> crewnetResponsesToMigrate);

        Task MigrateUpdateHistory(IQueryable<DocumentUpdateHistory> updateHistoriesToMigrate);

        Task MigrateTempFileWrappers(IQueryable<TemporaryFileWrapper> fileWrappersToMigrate);

        /// <summary>
        /// The Delete methods take queries over the same old types as the Migrate methods, so one
        /// query can serve both steps.
        /// </summary>
        Task DeleteOldHGroupDocumentResponse(IQueryable<HGroupDocumentResponse> removeHGroupDocumentResponse);

        Task DeleteOldHDocumentResponse(IQueryable<HDocumentResponse> removeHDocumentResponse);

        Task DeleteOldHDocuments(IQueryable<HDocument> removeHDocuments);

        Task DeleteOldCrewNetResponses(IQueryable<CrewNetDocumentResponse> removeCrewNetDocsResponses);

        Task DeleteOldCrewNetDocs(IQueryable<CrewNetDocument> removeCrewNetDocs);

        Task DeleteOldTabs(IQueryable<Tab> removeTabs);

        /// <summary>
        /// Tab histories have a delete step but no migrate step of their own.
        /// </summary>
        Task DeleteOldTabHistories(IQueryable<TabHistory> removeDisconnectedTabHistories);

        Task DeleteOldUpdateHistories(IQueryable<DocumentUpdateHistory> removeUpdateHistories);

        Task  DeleteOldLayout(IQueryable<DocunetLayout> removeLayouts);

        Task DeleteFileWrappers(IQueryable<TemporaryFileWrapper> removeFileWrappers);

        Task DeleteProfiles(IQueryable<UserProfile> profiles);

        void ClearForNewProfile();
    }
}
