/*
 * Runs the document services on a device started by ServicesDevice: full-text search over an FTS5
 * table, annotations that are created, filtered, ordered, updated and deleted, annotation sync
 * through a proxied network service, and row mapping from a manual's SQLite tables. Each test
 * starts its own device and installs manuals before it asks for services, and it calls the
 * service's init method before any other call. Created annotations take their code and page from
 * the preceding GetAnnotationInfo call. The Server proxy keeps the last posted URL and form and
 * replies with its Answer text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Constants;
using Docunet.External;
using Docunet.Model.Documents;
using Docunet.Services;
using Docunet.Services.Extras;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Docunet.Tests.App
{
    /// <summary>
    /// The search, annotation and SQLite services over the native library stand-in docunet-ndk.so.
    /// </summary>
    public class NativeTests
    {
        [Fact]
        public async Task SearchFindsWordsByTitleBodyOrPhraseAndHighlightsThePage()
        {
            var device = ServicesDevice.Start();
            var document = device.Install("MAN1", "1");
            var path = device.Get<IStorageService>().GetAbsolutePathOfFTSSqlLite("MAN1", "1");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The test writes an empty file at the path the storage service reports, so the
            // connection opens a new database there and the table can be created in it.
            File.WriteAllBytes(path, new byte[0]);
            using (var database = new SQLiteConnection(path))
            {
                // toc_id and page_seq are UNINDEXED, so matches come only from title and body, but
                // their values "a0"/"a1" and 1/2 come back on each result.
                database.Execute("create virtual table fts using fts5(title, body, toc_id UNINDEXED, page_seq UNINDEXED)");
                database.Execute("insert into fts values('Engine start', 'Switch the fuel pump on before the start.', 'a0', 1)");
                database.Execute("insert into fts values('Cabin', 'Pump the brakes, then fuel the tank.', 'a1', 2)");
            }
            var search = device.Get<ISearchService>();
            // InitSearchAsync must complete before PerformSearchAsync is called.
            await search.InitSearchAsync();
            // Find flattens the grouped results into one list, in the order the service returns
            // them.
            async Task<List<MarshalledSearchResult>> Find(string text, bool exact, bool titlesOnly) =>
                (await search.PerformSearchAsync(document, text, DocumentScope.Doc, exact, titlesOnly)).SelectMany(g => g).ToList();

            // "engine" occurs only in the first title, so one row matches.
            Assert.Equal(new[] { "Engine start" }, (await Find("engine", false, false)).Select(r => r.Title));
            Assert.Equal(new[] { "Engine start", "Cabin" }, (await Find("fuel", false, false)).Select(r => r.Title));
            // "fuel" is only in the bodies, so limiting the search to titles finds nothing.
            Assert.Empty(await Find("fuel", false, true));
            Assert.Equal(new[] { "Cabin" }, (await Find("cabin", false, true)).Select(r => r.Title));
            // Without exact matching, row two matches too, because it holds "Pump" and "fuel"
            // apart. With exact matching on the next line, only row one holds the phrase.
            Assert.Equal(new[] { "Engine start", "Cabin" }, (await Find("fuel pump", false, false)).Select(r => r.Title));
            var hit = (await Find("fuel pump", true, false)).Single();
            Assert.Equal(("Engine start", "a0", 1), (hit.Title, hit.TableOfContentsIdentifier, hit.PageSequence));

            // The phrase is wrapped in a search-highlight span with page 1 and index 0 for its
            // first match, and the rest of the HTML is kept as it was.
            var html = search.HighlightSearchText("<html><body><p>Switch the fuel pump on.</p></body></html>", hit, "fuel pump", true, 1);
            Assert.Equal("<html><body><p>Switch the <span class=\"search-highlight\" data-page=\"1\" data-index=\"0\">fuel pump</span> on.</p></body></html>", html);

            // The result is made in a local function, so the test frame holds no strong reference
            // to it after the function returns.
            WeakReference ShowResult()
            {
                var shown = new MarshalledSearchResult(document);
                Assert.True(shown.TextScaleFactor > 0);
                return new WeakReference(shown);
            }
            var discarded = ShowResult();
            // Collecting, waiting for finalizers and collecting again reclaims the object unless
            // something still references it after TextScaleFactor was read.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(discarded.IsAlive, "the layout service does not keep a shown result alive");
        }

        [Fact]
        public async Task AnnotationsFromThePageAreListedFilteredOrderedUpdatedAndDeleted()
        {
            var device = ServicesDevice.Start();
            var manual = device.Install("MAN1", "1");
            device.Install("MAN2", "1");
            var annotations = device.Get<IAnnotateService>();
            await annotations.InitService(false);
            // Sets MAN1/p1.html as the current page, which the next JSCreateAnnotation records, as
            // the assertion below checks.
            annotations.GetAnnotationInfo("MAN1", "1", "p1.html");
            var created = JObject.Parse(annotations.JSCreateAnnotation(PageJson("n1", "check it", 6, "fuel pump")));
            Assert.Equal(("n1", "MAN1", "p1.html"), ((string)created["id"], (string)created["code"], (string)created["page"]));
            annotations.JSCreateAnnotation(PageJson("n2", "", 2, "cabin"));
            // Switches the current page to MAN2, so n3 belongs to the second manual.
            annotations.GetAnnotationInfo("MAN2", "1", "q1.html");
            annotations.JSCreateAnnotation(PageJson("n3", "", 2, "brakes"));
            IEnumerable<string> Ids(IEnumerable<MarshalledAnnotationResult> list) => list.Select(a => a.Id);

            Assert.Equal(new[] { "n1", "n2", "n3" }, Ids(annotations.LoadAnnotations()));
            // With true, only the passed manual's annotations are kept, so n3 is excluded. With
            // false on the next line, n3 is included. The category filter keeps n2 and n3, which
            // were created with category 2.
            Assert.Equal(new[] { "n2" }, Ids(annotations.FilterAnnotations(manual, true, null, AnnotationCategory.BLACKGREENHIGHLIGHT)));
            Assert.Equal(new[] { "n2", "n3" }, Ids(annotations.FilterAnnotations(manual, false, null, AnnotationCategory.BLACKGREENHIGHLIGHT)));
            Assert.Equal(new[] { "n1", "n2" }, Ids(annotations.FilterAnnotations(manual, true, null, AnnotationCategory.ANY)));
            Assert.Contains("\"n1\"", annotations.GetAnnotationInfo("MAN1", "1", "p1.html"));

            // Returns 2 for the two ids given. n3 is not listed and stays after them.
            Assert.Equal(2, annotations.SetAnnotationOrder(new[] { "n2", "n1" }));
            Assert.Equal(new[] { "n2", "n1", "n3" }, Ids(annotations.LoadAnnotations()));

            // One row is updated. Category 6 comes back as STICKYNOTE, and the page stays p1.html.
            Assert.Equal(1, annotations.JSUpdateAnnotation(PageJson("n1", "checked", 6, "fuel pump")));
            var updated = annotations.LoadAnnotations().Single(a => a.Id == "n1");
            Assert.Equal(("checked", AnnotationCategory.STICKYNOTE, "p1.html"), (updated.Text, updated.Category, updated.ManualPage));

            Assert.Equal(1, annotations.JSDeleteAnnotation("{\"id\":\"n1\"}"));
            // Deleting an id that is already removed returns false instead of throwing.
            Assert.True(annotations.DeleteAnnotation("n2"));
            Assert.False(annotations.DeleteAnnotation("n2"));
            Assert.Equal(new[] { "n3" }, Ids(annotations.LoadAnnotations()));
        }

        [Fact]
        public async Task SyncSendsNewAnnotationsAndAddsTheServersOnes()
        {
            var device = ServicesDevice.Start();
            device.Install("MAN1", "1");
            var users = device.Get<IUserService>();
            // The sync posts to this endpoint once the profile is saved, as the URL check below
            // shows.
            users.CurrentUser.MobileEndPoint = "http://127.0.0.1:5080";
            users.UpdateProfile(users.CurrentUser);
            // Every INetworkService call on this proxy goes to Server.Invoke.
            var server = DispatchProxy.Create<INetworkService, Server>();
            // The service is built by hand so the proxy takes the place of the device's network
            // service.
            var annotations = new AnnotateService(device.Get<ILoggingService>(), device.Get<IAnnotate>(), device.Get<IDocunetManualService>(),
                device.Get<ITokenService>(), device.Get<IStorageService>(), users, server, null, device.Get<IDocumentService>());
            await annotations.InitService(false);
            annotations.GetAnnotationInfo("MAN1", "1", "p1.html");
            annotations.JSCreateAnnotation(PageJson("n1", "mine", 5, ""));
            ((Server)(object)server).Answer = "{\"syncTime\":1000,\"annotations\":[{\"id\":\"s1\",\"code\":\"MAN1\",\"revision\":\"1\",\"page\":\"p2.html\","
                + "\"text\":\"from the office\",\"category\":6,\"quote\":\"\",\"status\":0,\"updated\":900}]}";

            // The local n1 is posted. The result holds only the annotation added from the server's
            // reply, and both are then stored.
            var synced = await annotations.SyncAnnotations(false, false, false);

            var sent = ((Server)(object)server).Sent;
            Assert.Equal("http://127.0.0.1:5080/query/annotation/updates", sent.Url);
            Assert.Equal(ServicesDevice.DeviceId, sent.Form["udid"]);
            Assert.Equal(new[] { "n1" }, JObject.Parse(sent.Form["annotationUpdates"])["annotations"].Select(a => (string)a["id"]));
            Assert.Equal(new[] { "s1" }, synced.Select(a => a.Id));
            Assert.Equal(new[] { "n1", "s1" }, annotations.LoadAnnotations().Select(a => a.Id));
            ((Server)(object)server).Answer = "{\"syncTime\":2000,\"annotations\":[]}";
            // The second post carries no annotations, so n1 is not sent again once it has been
            // synced.
            await annotations.SyncAnnotations(false, false, false);
            Assert.Empty(JObject.Parse(((Server)(object)server).Sent.Form["annotationUpdates"])["annotations"]);
        }

        [Fact]
        public void QueryMapsPageAndContentsRowsToTheirClasses()
        {
            var device = ServicesDevice.Start();
            // Installs MAN1 with two pages. Its toc_section already holds a1 on p2.html and one
            // more row, which is why the count below is 4 after two inserts.
            device.Install("MAN1", "1", "[]", "p1.html", "p2.html");
            using (var database = new SQLiteConnection(device.Get<IStorageService>().GetAbsolutePathOfManualSqLite("MAN1", "1")))
            {
                database.Execute("insert into toc_section values('a2', 'a1', 'Section 2', 'p2.html', 2, 1)");
                // 5000000000 is outside the int range, so it checks that SortKey is read as a
                // long. The last column, 1 or 0, maps to HasChildren.
                database.Execute("insert into toc_section values('a3', 'a1', 'Section 3', 'p2.html', 5000000000, 0)");

                var pages = database.Query<PageTable>("select * from page_table order by page_seq");
                Assert.Equal(new[] { (1L, "p1.html"), (2L, "p2.html") }, pages.Select(p => (p.PageSequence, p.FileName)));
                // The ? placeholder is bound to "p2.html".
                var sections = database.Query<TableContentSection>("select * from toc_section where filename = ? order by sort_key", "p2.html");
                Assert.Equal(new[] { ("a1", null, "Section 1", 1L, false), ("a2", "a1", "Section 2", 2L, true), ("a3", "a1", "Section 3", 5000000000L, false) },
                    sections.Select(s => (s.Anchor, s.Parent, s.Title, s.SortKey, s.HasChildren)));
                Assert.Equal(4, database.GetRowCount("toc_section"));
            }
        }

        /// <summary>
        /// Builds the JSON a page sends for an annotation, always with status 0.
        /// </summary>
        private static string PageJson(string id, string text, int category, string quote) =>
            new JObject { ["id"] = id, ["text"] = text, ["category"] = category, ["quote"] = quote, ["status"] = 0 }.ToString();

        /// <summary>
        /// The network as the annotation sync sees it: it keeps the posted form and answers with the given text.
        /// </summary>
        public class Server : DispatchProxy
        {
            /// <summary>
            /// Answer is returned for every call, whichever method is invoked.
            /// </summary>
            public string Answer { get; set; }
            public (string Url, Dictionary<string, string> Form) Sent { get; private set; }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Casts the first argument to the URL and the second to the form pairs. Each call
                // overwrites Sent, so only the latest post is kept.
                Sent = ((string)args[0], ((KeyValuePair<string, string>[])args[1]).ToDictionary(p => p.Key, p => p.Value));
                // Returns an already completed Task<string>, so the caller's await finishes at
                // once.
                return Task.FromResult(Answer);
            }
        }
    }
}
