/*
 * Exercise the app's services on in-process ServicesDevice instances. The tests cover tab limits
 * and history trimming, state that survives a Restart, page navigation through a recording
 * IPageDisplayer, and links from the page bridge. They also cover tag filters, migration of old
 * Realm rows, repair of duplicates, and clean-up of documents without files. Each test starts its
 * own device and installs the documents it needs. Reporter and Screen are the minimal
 * collaborators handed to the migration, repair and position services.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.Services;
using Docunet.Services.Extras;
using Docunet.ViewModels;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services.Interfaces;
using Realms;
using Xunit;
using Forms = Xamarin.Forms;
using Old = Docunet.Model.OldRealmData;

namespace Docunet.Tests.App
{
    public class ServicesTests
    {
        [Fact]
        public void TabsStopAtTwentyUnlessForcedAndHistoryKeepsTheLastTwenty()
        {
            var device = ServicesDevice.Start();
            var tabs = device.Get<ITabService>();
            for (var i = 0; i < 20; i++)
            {
                Assert.NotNull(tabs.CreateNewTab());
            }
            // The twenty-first unforced tab throws; passing true bypasses the limit, giving 21
            // tabs.
            Assert.Throws<TabService.TooManyTabsException>(() => tabs.CreateNewTab());
            Assert.NotNull(tabs.CreateNewTab(true));
            Assert.Equal(21, tabs.Tabs.Count);

            var document = device.Install("MAN1", "1");
            var tab = tabs.Tabs[0];
            // Twenty-five entries go in and the tab keeps the last twenty, so p0 to p4 are dropped
            // and p24 is current.
            for (var i = 0; i < 25; i++)
            {
                Assert.True(tabs.AddHistoryToTab(tab, document, $"p{i}.html", "", 25, i));
            }
            Assert.Equal(Enumerable.Range(5, 20).Select(i => $"p{i}.html"), tab.History.Select(h => h.Filename));
            Assert.Equal("p24.html", tab.CurrentPosition.Filename);
            // Only tab 0 has history, so the stored history rows number 20 as well: the trimmed
            // entries are gone from the store too.
            Assert.Equal(20, tabs.GetSavedHistories().Count);
        }

        [Fact]
        public void TabsAndLayoutSurviveARestart()
        {
            var device = ServicesDevice.Start();
            var document = device.Install("MAN1", "1");
            var tabs = device.Get<ITabService>();
            var tab = tabs.CreateNewTab();
            tabs.AddHistoryToTab(tab, document, "p1.html", "a0", 2, 1);
            tabs.AddHistoryToTab(tab, document, "p2.html", "a1", 2, 2);
            tabs.UpdateTabTitle(tab, "Manual one");
            var layout = device.Get<ILayoutService>();
            // ResetLayout is called before DocunetConfiguration is used, and again on the
            // restarted device before the value is read back.
            layout.ResetLayout();
            layout.DocunetConfiguration.TextSize = 17;

            var again = device.Restart();
            // Single asserts that exactly one tab is loaded back from the copied store.
            var restored = again.Get<ITabService>().LoadPreviousTabs().Single();
            Assert.Equal("Manual one", restored.Title);
            Assert.Equal(new[] { "p1.html", "p2.html" }, restored.History.Select(h => h.Filename));
            Assert.Equal("p2.html", restored.CurrentPosition.Filename);
            // GetDocument on the restored history entry resolves back to the installed MAN1
            // record.
            Assert.Equal("MAN1", restored.CurrentPosition.GetDocument().Code);
            var restoredLayout = again.Get<ILayoutService>();
            restoredLayout.ResetLayout();
            Assert.Equal(17, restoredLayout.DocunetConfiguration.TextSize);
        }

        [Fact]
        public async Task OpeningADocumentRecordsHistoryThatBackAndForwardWalk()
        {
            var device = ServicesDevice.Start();
            var document = device.Install("MAN1", "1", "[]", "p1.html", "p2.html");
            var position = device.Get<ICurrentDocumentPositionService>();
            var screen = new Screen();
            position.SetPageDisplayer(screen);

            // Opening shows p1.html, the first page in the page_table written by Install.
            Assert.True(await position.UserOpensDocument(document));
            Assert.Equal("p1.html", screen.Shown);
            Assert.True(await position.UserFollowsLink(document, "p2.html", "a1"));
            var tab = position.CurrentActiveTab;
            Assert.Equal(new[] { "p1.html", "p2.html" }, tab.History.Select(h => h.Filename));
            // PageIndex values 1 and 2 match the page_seq numbers that Install gave p1.html and
            // p2.html.
            Assert.Equal(new long[] { 1, 2 }, tab.History.Select(h => h.PageIndex));
            // The tab title comes from the document's title, which Install writes as the code
            // followed by manual.
            Assert.Equal("MAN1 manual", tab.Title);

            // A delta of -1 steps back to p1.html and leaves p2.html as future, which the delta of
            // 1 then returns to.
            Assert.True(await position.UserNavigatesHistory(tab.GetPostionforHistoricDelta(-1)));
            Assert.Equal("p1.html", screen.Shown);
            Assert.Equal("p1.html", tab.CurrentPosition.Filename);
            Assert.True(tab.HasFuture());
            Assert.True(await position.UserNavigatesHistory(tab.GetPostionforHistoricDelta(1)));
            Assert.Equal("p2.html", screen.Shown);
            Assert.False(screen.Failed);

            // With nothing current, as at a start, opening at an anchor shows that page.
            position.ClearCurrentState();
            var open = position.UserOpensDocumentAtAnchor(document, "p1.html", "a1");
            // Racing the open against a 20-second delay turns a hang into a failed assertion
            // instead of a stuck test run.
            Assert.Same(open, await Task.WhenAny(open, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.True(await open);
            Assert.Equal("p1.html", screen.Shown);
        }

        [Fact]
        public async Task AReferenceFromThePageOpensTheLinkedPageOfTheSameDocument()
        {
            var device = ServicesDevice.Start();
            var document = device.Install("MAN1", "1", "[]", "p1.html", "p2.html");
            var viewModel = device.Get<DetailPageViewModel>();
            var position = device.Get<ICurrentDocumentPositionService>();
            var screen = new Screen();
            position.SetPageDisplayer(screen);
            await position.UserOpensDocument(document);

            // A reference with Page and Id but no Code is expected to stay in the current
            // document, so p2.html of MAN1 should appear.
            await viewModel.Handler_Bridge("{\"event\":\"ActionHandler\",\"type\":\"reference\",\"json\":{\"Page\":\"p2.html\",\"Id\":\"a1\"}}");

            // Polled for up to five seconds, since the page may be shown after Handler_Bridge's
            // task completes.
            Assert.True(SpinWait.SpinUntil(() => screen.Shown == "p2.html", 5000));
            Assert.Equal("MAN1", position.CurrentActiveTab.CurrentPosition.GetDocument().Code);
        }

        [Fact]
        public async Task AReferenceFromThePageToACodeNotInstalledSaysItIsNotInTheLibrary()
        {
            var device = ServicesDevice.Start();
            device.Install("MAN1", "1");
            var viewModel = device.Get<DetailPageViewModel>();
            string alert = null;
            // Xamarin.Forms sends DisplayAlert through MessagingCenter under Page.AlertSignalName;
            // subscribing here captures the alert's message text.
            Forms.MessagingCenter.Subscribe<Forms.Page, Forms.Internals.AlertArguments>(this, Forms.Page.AlertSignalName, (page, arguments) => alert = arguments.Message);
            // IsPlatformEnabled lets the page send alerts at once; Xamarin.Forms otherwise holds
            // them until a platform is attached.
            device.MainPage = new Forms.ContentPage { IsPlatformEnabled = true };

            await viewModel.Handler_Bridge("{\"event\":\"ActionHandler\",\"type\":\"reference\",\"json\":{\"Code\":\"ZZZ-999\",\"Id\":\"intro\"}}");

            Assert.True(SpinWait.SpinUntil(() => alert != null, 5000));
            Assert.Equal("The destination document ZZZ-999 is not in your library", alert);
        }

        [Fact]
        public void SelectedTagsFilterDocumentsAndAreSavedWithTheLayout()
        {
            var device = ServicesDevice.Start();
            var engines = device.Install("MAN1", "1", "[{\"id\":\"t1\",\"name\":\"Engines\"}]");
            var cabin = device.Install("MAN2", "1", "[{\"id\":\"t2\",\"name\":\"Cabin\"}]");
            device.Get<ILayoutService>().ResetLayout();
            var tags = device.Get<ITagService>();

            tags.AddTagToSelected(new Tag { ID = "t1", Name = "Engines" });
            // Response is cast to HDocumentResponse to reach its Tags, parsed from the tag array
            // in Install's JSON.
            var shown = new[] { engines, cabin }.Where(d => tags.CheckIfTagsSelected(((HDocumentResponse)d.Response).Tags));
            Assert.Equal(new[] { "MAN1" }, shown.Select(d => d.Code));
            // Selecting t1 also marks the matching entry in each document's TagList: selected on
            // MAN1, not on MAN2.
            Assert.True(engines.TagList.Single().Selected);
            Assert.False(cabin.TagList.Single().Selected);

            var again = device.Restart();
            again.Get<ILayoutService>().ResetLayout();
            // After Restart, ResetLayout on the new device brings the selected tag back from the
            // copied store.
            Assert.Equal("t1", again.Get<ITagService>().SelectedTags.Single().ID);
        }

        [Fact]
        public async Task MigrationCopiesOldRowsAndLeavesNoOldProfile()
        {
            var device = ServicesDevice.Start();
            var realm = (Realm)device.Get<IPersistenceService>().GetUnderlyingDatabase();
            // Realm requires the write transaction; adding the tab also adds the history,
            // document, response and group it links to, since Realm adds a new object's whole
            // graph.
            realm.Write(() =>
            {
                realm.Add(new Old.UserProfile { DeviceID = "old-1", DeviceKey = "key", Name = "Old", DeviceStatus = "yes" });
                var group = new Old.HGroupDocumentResponse { Id = 7, Owner = "old-1", JSON = "{\"id\":7,\"name\":\"Ops\"}" };
                var response = new Old.HDocumentResponse { Owner = "old-1", Parent = group, JSON = "{\"code\":\"MAN1\",\"revisionId\":\"1\",\"title\":\"Old manual\"}" };
                var document = new Old.HDocument { Owner = "old-1", Code = "MAN1", RevisionId = "1", Contents = response };
                var history = new Old.TabHistory { HDocument = document, Owner = "old-1", Filename = "p1.html", PageIndex = 1 };
                var tab = new Old.Tab { Owner = "old-1", Title = "Old tab", CurrentPosition = history };
                tab.History.Add(history);
                realm.Add(tab);
            });
            var migration = device.Get<IMigrationService>();
            // The old rows just written are what make migration due; once they are copied and
            // removed it is no longer due, as checked at the end.
            Assert.True(migration.ShouldMigrateDataTables());

            await migration.MigrateTables(new Reporter());

            Assert.Empty(realm.All<Old.UserProfile>());
            Assert.Empty(realm.All<Old.HDocument>());
            Assert.Empty(realm.All<Old.Tab>());
            var persistence = device.Get<IPersistenceService>();
            var migrated = persistence.GetRecords<HDocument>(d => d.Owner == "old-1").Single();
            Assert.Equal("MAN1", migrated.Code);
            Assert.Equal("Old manual", migrated.Response.Title);
            var tab = persistence.GetRecords<Tab>(t => t.Owner == "old-1").Single();
            Assert.Equal("Old tab", tab.Title);
            Assert.Equal("p1.html", tab.CurrentPosition.Filename);
            // ScanForUsers runs before the check so that AllUsers includes the profile migrated
            // for old-1.
            device.Get<IUserService>().ScanForUsers();
            Assert.Contains(device.Get<IUserService>().AllUsers, u => u.DeviceID == "old-1");
            Assert.False(migration.ShouldMigrateDataTables());
        }

        [Fact]
        public async Task RepairMergesDuplicateGroupsAndDropsDuplicatedDocuments()
        {
            var device = ServicesDevice.Start();
            var persistence = device.Get<IPersistenceService>();
            var owner = ServicesDevice.DeviceId;
            foreach (var code in new[] { "MAN1", "MAN2" })
            {
                // Each pass makes a separate group record with the same JSON id 7, giving two
                // duplicate groups, each the parent of one response.
                var group = new HGroupDocumentResponse { Owner = owner, JSON = "{\"id\":7,\"name\":\"Ops\"}" };
                persistence.CreateRecord(group);
                var document = device.Install(code, "1");
                ((HDocumentResponse)document.Contents).Parent = group;
                persistence.UpdateRecord((HDocumentResponse)document.Contents);
            }
            // Installing MAN3 twice gives two records with the same code and revision.
            device.Install("MAN3", "1");
            device.Install("MAN3", "1");
            var repair = device.Get<IRepairService>();
            Assert.True(repair.ShouldRepairData());

            await repair.RepairData(new Reporter());
            await Task.Delay(500);

            var kept = persistence.GetRecords<HGroupDocumentResponse>(g => g.Owner == owner).Single();
            var responses = persistence.GetRecords<HDocumentResponse>(r => r.Owner == owner);
            Assert.Equal(new[] { "MAN1", "MAN2" }, responses.Select(r => r.Code).OrderBy(c => c));
            // One group is kept, and both responses now point to it.
            Assert.All(responses, r => Assert.Equal(kept.Id, r.Parent.Id));
            // Both MAN3 records go, not just the second one.
            Assert.Empty(persistence.GetRecords<HDocument>(d => d.Code == "MAN3"));
            Assert.False(repair.ShouldRepairData());
        }

        [Fact]
        public async Task CleanerRemovesTheRecordOfADocumentWhoseFolderIsGone()
        {
            var device = ServicesDevice.Start();
            // Only MAN1 gets pages, so only it has a manual.sqlite on disk; MAN2 is the record
            // with no files.
            device.Install("MAN1", "1", "[]", "p1.html");
            device.Install("MAN2", "1");
            var cleaner = device.Get<IDocumentCleaner>();
            var finished = new TaskCompletionSource<bool>();
            // Completion is signalled by events, and TrySetResult keeps a second event from
            // throwing; a failure event sets false, so the assertion below fails.
            cleaner.CleanupCompleted += (s, e) => finished.TrySetResult(true);
            cleaner.CleanupFailed += (s, e) => finished.TrySetResult(false);

            await cleaner.CleanDocuments();

            Assert.True(await finished.Task);
            Assert.Equal(new[] { "MAN1" }, device.Get<IDocumentService>().GetSavedHDocuments().Select(d => d.Code));
        }

        /// <summary>
        /// Ignores messages and completes each progress report at once.
        /// </summary>
        private class Reporter : IMigrationReporter
        {
            public void Message(string message)
            {
            }

            public Task Progress(float progress) => Task.CompletedTask;
        }

        /// <summary>
        /// The reader's screen as the position service sees it: it shows every page it is given.
        /// </summary>
        private class Screen : IPageDisplayer
        {
            /// <summary>
            /// Filename of the last page shown; every display call lands here regardless of
            /// document or anchor.
            /// </summary>
            public string Shown { get; private set; }
            public bool Failed { get; private set; }

            public Task<bool> DisplayPageAndRestoreStateAsync(IDocument document, string fileName, string anchor, string state, bool wantedAnchorNotFound = false) => Show(fileName);

            public Task<bool> DisplayPageAsync(IDocument document, string fileName, string anchor, bool getPositionFromWebview = false, bool wantedAnchorNotFound = false) => Show(fileName);

            public Task<bool> DisplayPageInSameDocumentAsync(IDocument document, string fileName, string anchor, bool getPositionFromWebview = false, bool wantedAnchorNotFound = false) => Show(fileName);

            /// <summary>
            /// Search results are never shown and report false.
            /// </summary>
            public Task<bool> SearchItemSelected(MarshalledSearchResult searchResult, Tab tab = null) => Task.FromResult(false);

            /// <summary>
            /// Fail, timeout and too-many-tabs messages all set Failed, which the navigation test
            /// asserts stays false.
            /// </summary>
            public Task DisplayPageFailMessage()
            {
                Failed = true;
                return Task.CompletedTask;
            }

            public Task DisplayPageTimeoutMessage() => DisplayPageFailMessage();

            public Task DisplayTooManyTabsMessage() => DisplayPageFailMessage();

            public void FireSearchFilterEvent()
            {
            }

            private Task<bool> Show(string fileName)
            {
                Shown = fileName;
                return Task.FromResult(true);
            }
        }
    }
}
