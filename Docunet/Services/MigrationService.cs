/*
 * Moves each user profile's data from the old Realm tables into new entities and then deletes the
 * old rows. ShouldMigrateDataTables reports whether any profile still owns old HDocument or
 * CrewNetDocument rows. MigrateTables migrates the profiles and then handles each profile in turn:
 * MigrateExistingData runs first, DeleteExistingData runs only if that succeeded, and the
 * temporary file wrappers are handled only if the deletion succeeded. It then deletes the profiles
 * and compacts the database. Both public methods store the Realm in a property that the private
 * helpers read, and progress goes to an optional reporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Docunet.Model.Documents;
using Docunet.Model.OldRealmData;
using Docunet.ViewModels;
using Prism.Logging;
using Realms;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.Realm.Old;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services
{
    public class MigrationService : IMigrationService
    {
        private readonly IPersistenceService persistenceService;
        private readonly ILoggingService loggingService;
        private readonly ITableMigratorService tableMigratorService;

        public MigrationService(IPersistenceService persistenceService,
            ILoggingService loggingService,
            ITableMigratorService tableMigratorService)
        {
            this.persistenceService = persistenceService;
            this.loggingService = loggingService;
            this.tableMigratorService = tableMigratorService;
        }

        /// <summary>
        /// Set by ShouldMigrateDataTables and MigrateTables before any helper runs; the private
        /// helpers query through it and assume it is already assigned.
        /// </summary>
        private Realm Realm { get; set; }
        /// <summary>
        /// Only MigrateTables assigns this, so after ShouldMigrateDataTables alone it can still be
        /// null, and Message and Progress then do nothing.
        /// </summary>
        private IMigrationReporter Reporter { get; set; }

        public bool ShouldMigrateDataTables()
        {
            var result = false;
            // The persistence service must return a Realm here; otherwise `as` yields null and the
            // next line throws a NullReferenceException.
            Realm = persistenceService.GetUnderlyingDatabase() as Realm;
            var profiles = Realm.All<UserProfile>();

            foreach (var p in profiles)
            {
                var owner = p.DeviceID;
                // These LINQ queries run only when Count() is called, and the match is on the
                // profile's DeviceID used as Owner.
                var oldRealmDocumentData =
                    Realm.All<HDocument>().Where(d => d.Owner.Equals(owner));
                var oldRealmCrewNetData =
                    Realm.All<CrewNetDocument>().Where(d => d.Owner.Equals(owner));
                // Only documents and CrewNet documents are checked; a profile that has just
                // responses, tabs or layout rows does not make this return true. It stops at the
                // first profile that has either.
                if (oldRealmDocumentData.Count() > 0 || oldRealmCrewNetData.Count() > 0)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public async Task MigrateTables(IMigrationReporter reporter)
        {
            Reporter = reporter;

            Realm = persistenceService.GetUnderlyingDatabase() as Realm;
            var profiles = Realm.All<UserProfile>();
            // Starts as an empty queryable and is replaced by the Realm query once a profile
            // reaches the wrapper step.
            var tmpWrappers = new List<TemporaryFileWrapper>().AsQueryable();
            
            // Profiles are migrated before the loop but deleted only after it, so each profile's
            // DeviceID and Name stay readable while its data is handled.
            await tableMigratorService.MigrateProfiles(profiles);
            
            foreach (var profile in profiles)
            {
                var result = false;
                var owner = profile.DeviceID;

                // The result gates each following stage, so a failure in migration or deletion
                // skips the rest of the work for this profile only. The loop then moves on to the
                // next profile.
                result = await MigrateExistingData(owner, profile);

                if (result)
                {
                    result = await DeleteExistingData(owner, profile);

                    if (result)
                    {
                        // Progress here restarts at 0.33, then goes to 0.5 and 1.0. This follows a
                        // deletion phase that already reported 0 to 1.
                        Message("Temporary Files");
                        await Progress(0.33f);
                        loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>()
                            {{"Action", "Temporary File Wrappers"}}, Category.Info, Priority.Medium);
                        // This query is not filtered by owner, so every TemporaryFileWrapper row
                        // is read again each time a profile reaches this step.
                        tmpWrappers = Realm.All<TemporaryFileWrapper>();
                        
                        await tableMigratorService.MigrateTempFileWrappers(tmpWrappers);
                        await Progress(1f/2f);
                        await tableMigratorService.DeleteFileWrappers(tmpWrappers);
                        await Progress(1f);
                    }
                }
            }
            // Runs after the loop whatever each profile's migration or deletion result was.
            await tableMigratorService.DeleteProfiles(profiles);

            persistenceService.CompactDatabase();
        }

        /// <summary>
        /// Deletes the profile's old rows in a fixed order: group responses, responses, HDocuments,
        /// CrewNet responses, CrewNet documents, tabs, tab histories, update histories, then
        /// layout. Progress moves in eighths, and tabs and tab histories share one step. If any
        /// call throws, the exception is logged and false is returned. Tables deleted before the
        /// failure stay deleted, because this method does not restore them.
        /// </summary>
        private async Task<bool> DeleteExistingData(string owner, UserProfile profile)
        {
            try
            {
                Message("Clean up");
                await Progress(0);
                await tableMigratorService.DeleteOldHGroupDocumentResponse(
                    Realm.All<HGroupDocumentResponse>().Where(d => d.Owner.Equals(owner)));
                await Progress(1f/8f);
                await tableMigratorService.DeleteOldHDocumentResponse(
                    Realm.All<HDocumentResponse>().Where(d => d.Owner.Equals(owner)));
                await Progress(1f/4f);
                await tableMigratorService.DeleteOldHDocuments(
                    Realm.All<HDocument>().Where(d => d.Owner.Equals(owner)));
                await Progress(3f/8f);
                await tableMigratorService.DeleteOldCrewNetResponses(
                    Realm.All<CrewNetDocumentResponse>().Where(d => d.Owner.Equals(owner)));
                await Progress(1f/2f);
                await tableMigratorService.DeleteOldCrewNetDocs(
                    Realm.All<CrewNetDocument>().Where(d => d.Owner.Equals(owner)));
                await Progress(5f/8f);
                await tableMigratorService.DeleteOldTabs(
                    Realm.All<Tab>().Where(d => d.Owner.Equals(owner)));
                await tableMigratorService.DeleteOldTabHistories(
                    Realm.All<TabHistory>().Where(d => d.Owner.Equals(owner)));
                await Progress(6f/8f);
                await tableMigratorService.DeleteOldUpdateHistories(
                    Realm.All<DocumentUpdateHistory>().Where(d => d.Owner.Equals(owner)));
                await tableMigratorService.DeleteOldLayout(
                    Realm.All<DocunetLayout>().Where(d => d.Owner.Equals(owner)));
                await Progress(1);
                return true;
            }
            catch (Exception e)
            {
                loggingService.LogException(e,"Failed to clear existing data" );
                return false;
            }
        }

        /// <summary>
        /// Empties the migrator's five collections first so entries gathered for an earlier profile
        /// are not mixed into this one. It then migrates the owner's group responses, responses,
        /// documents, CrewNet responses, CrewNet documents, tabs, update history and layout, in
        /// that order. Progress goes from 0 to 1 in eighths, and update history and layout share
        /// the last step. Any exception is logged and turned into false.
        /// </summary>
        private async Task<bool> MigrateExistingData(string owner, UserProfile profile)
        {
            try
            { 
                tableMigratorService.GroupResponses.Clear();
                tableMigratorService.Responses.Clear();
                tableMigratorService.CNResponses.Clear();
                tableMigratorService.Documents.Clear();
                tableMigratorService.CNDocuments.Clear();
                
                // A null Name concatenates as an empty string, so this never throws on a missing
                // name.
                Message("Migrating profile " + profile.Name);
                await Progress(0);
                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>()
                    {{"Profile", profile.Name ?? ""}}, Category.Info, Priority.Medium);
                await Progress(1f/8f);
                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Document Groups"}}, Category.Info, Priority.Medium);
                var groupResponses =
                    Realm.All<HGroupDocumentResponse>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateHGroupDocResponses(groupResponses);
                await Progress(1f/4f);
                
                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Document Responses"}}, Category.Info, Priority.Medium);
                var responses = Realm.All<HDocumentResponse>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateHDocumentResponses( responses);
                await Progress(3f/8f);
               
                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Documents"}}, Category.Info, Priority.Medium);
                var docs = Realm.All<HDocument>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateHDocuments(docs);
                await Progress(1f/2f);
                
                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Crew Net Responses"}}, Category.Info, Priority.Medium);
                var cnResponse =
                    Realm.All<CrewNetDocumentResponse>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateCrewNetDocumentResponses(cnResponse);
                await Progress(5f/8f);

                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Crew Net Documents"}}, Category.Info, Priority.Medium);
                var cnDocs = Realm.All<CrewNetDocument>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateCrewNetDocuments(cnDocs);
                await Progress(6f/8f);

                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Tabs and History"}}, Category.Info, Priority.Medium);
                var tabs = Realm.All<Tab>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateTabs(tabs);
                await Progress(7f/8f);

                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Update History"}}, Category.Info, Priority.Medium);
                var updateHistory =
                    Realm.All<DocumentUpdateHistory>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateUpdateHistory(updateHistory);
                
                loggingService.LogWithExtra("Migrating Data", new Dictionary<string, string>(){{"Action", "Layout"}}, Category.Info, Priority.Medium);
                var layout = Realm.All<DocunetLayout>().Where(d => d.Owner.Equals(owner));
                await tableMigratorService.MigrateLayout(layout);
                await Progress(1);
                return true;
            }
            catch (Exception e)
            {
                // Interpolating a null Name also produces an empty string here.
                loggingService.LogException(e, $"Exception migrating to new Realm Entities: {profile.Name}");
                return false;
            }
        }

        /// <summary>
        /// Sends nothing when no reporter was supplied, which lets migration run without a UI.
        /// </summary>
        private void Message(string message)
        {
            if(Reporter == null)
                return;
            Reporter.Message(message);
        }
        /// <summary>
        /// Returns a completed task when there is no reporter; otherwise it awaits the reporter, so
        /// a slow reporter slows the migration.
        /// </summary>
        private async Task Progress(float progress)
        {
            if(Reporter == null)
                return;
            await Reporter.Progress(progress);
        }
        
    }

    /// <summary>
    /// Groups a layout Tab, a document, an anchor and a file name, all set in the constructor. This
    /// Tab is the Docunet.Model.AppData.Layout type, not the old Realm Tab queried above.
    /// </summary>
    public class PositionInformation
    {
        public PositionInformation(Docunet.Model.AppData.Layout.Tab tab, IDocument doc, string anchor, string filename)
        {
            Tab = tab;
            Document = doc;
            Anchor = anchor;
            Filename = filename;
        }

        public string Anchor { get; set; }
        public string Filename { get; set; }
        public IDocument Document { get; set; }
        public Docunet.Model.AppData.Layout.Tab Tab { get; set; }
    }
}
