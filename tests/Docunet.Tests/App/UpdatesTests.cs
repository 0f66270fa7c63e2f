/*
 * Exercises the document update flow end to end against a local DocunetServer process. AppRig
 * copies the sample data into a fresh folder, picks a free loopback port, stores a logged-in
 * profile whose endpoints all point at that URL, and builds the update services over shared
 * Documents, Storage and Manual instances. Most tests then call StartServer, GetAllUpdates to fill
 * AvailableUpdates, and Install or the lower-level download and install calls. They assert on
 * saved records, files under DeviceFolder and update history. Disposing the rig stops the server;
 * one test uses ServicesDevice with no server instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Model.Layout;
using Docunet.Services;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services;
using Dordetro.Core.Services.Interfaces;
using PCLStorage;
using Prism.Events;
using Xunit;

namespace Docunet.Tests.App
{
    /// <summary>
    /// The server stand-in on a free port with a copy of the samples, and the app's update services
    /// built with their real dependencies over a stored, licensed profile.
    /// </summary>
    public sealed class AppRig : IDisposable
    {
        /// <summary>
        /// Null until StartServer runs and again after StopServer, which is how StopServer tells
        /// whether there is a process to end.
        /// </summary>
        private Process server;

        /// <summary>
        /// The HOME folder is switched first, so the profile and storage created below do not reuse
        /// files left by an earlier test.
        /// </summary>
        public AppRig()
        {
            TestDevice.NewHome();
            Docunet.Host.Program.RegisterPlatformServices();
            // The "N" format gives 32 hex digits with no hyphens, so each rig gets its own data
            // folder.
            Data = Path.Combine(Path.GetTempPath(), "docunet-tests", "data-" + Guid.NewGuid().ToString("N"));
            // The server reads from this copy, so tests can edit or delete sources under Data
            // without touching the repository samples.
            Copy(Path.Combine(RepoRoot(), "stubs", "Server", "samples"), Data);
            // Port 0 makes the OS pick a free port; the listener is stopped right after reading it
            // so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{Port}";

            var logger = new LoggerFacade();
            var persistence = new PersistenceService(new RealmService(), logger);
            Users = new UserService(logger, persistence);
            var dordetro = new DordetroService(logger, new RealmService());
            dordetro.NotifyLaunch("docunet");
            // The device id must match the "dev-1" segment of DeviceFolder, because installed
            // files are looked up there.
            var user = Users.CreateNewUserProfile("dev-1", "secret-key", "access", new Uri(Url + "/mobile/device/register/"));
            // Every endpoint is set to the same local URL, so each request the services make
            // reaches the started server.
            user.DeviceStatus = "yes";
            user.EndPoint = Url;
            user.MobileEndPoint = Url;
            user.CrewNetMobileEndPoint = Url;
            user.CrewNetDeviceStatus = "yes";
            // The edited profile is saved before the login attempt, so the attempt sees the local
            // endpoints.
            Users.UpdateProfile(user);
            Users.AttemptToLogin(user);

            var events = new EventAggregator();
            var appService = Xamarin.Forms.DependencyService.Get<Dordetro.Core.Services.Interfaces.IAppService>();
            Storage = new StorageService(dordetro, logger, Users, persistence, appService, events, null);
            // Init is blocked on because the services built next all take Storage.
            Storage.Init().Wait();
            Network = new NetworkService(logger, Users, dordetro, Storage, persistence);
            var history = new UpdateHistoryService(persistence, logger);
            var manual = new ManualService(persistence, logger, history, Users, Storage);
            Documents = new DocumentService(persistence, logger, Users, Storage, manual);
            var expansion = new DataExpansionService(logger, Documents, Storage);
            // Documents and Manual are the same instances the rig exposes, so tests read back
            // exactly what Updates wrote.
            Manual = new DocunetManualService(persistence, logger, Users, Storage, Network, Documents, manual, expansion, history, new TagService(logger));
            Updates = new DocunetUpdateService(events, logger, persistence, Users, Network, Storage, null, new TokenService(logger), null,
                Documents, Manual, new TabService(persistence, logger, Users));
        }

        public string Data { get; }
        public int Port { get; }
        public string Url { get; }
        public UserService Users { get; }
        public StorageService Storage { get; }
        public NetworkService Network { get; }
        public DocumentService Documents { get; }
        public DocunetManualService Manual { get; }
        public DocunetUpdateService Updates { get; }

        /// <summary>The server's output: one "METHOD /path -> status" line per request.</summary>
        public ConcurrentQueue<string> ServerLog { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Installed documents land at DeviceFolder/code/revisionId, as the file checks in the
        /// tests expect.
        /// </summary>
        public string DeviceFolder => Path.Combine(Storage.CommonStorageDirectory.Path, "dev-1");

        public void StartServer()
        {
            var dll = Path.Combine(RepoRoot(), "stubs", "Server", "bin", "Debug", "net10.0", "DocunetServer.dll");
            // Only standard output is redirected, and BeginOutputReadLine streams it into
            // ServerLog line by line.
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --data \"{Data}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // A null Data arrives when the stream closes, and it is queued as an empty line.
            server.OutputDataReceived += (s, e) => ServerLog.Enqueue(e.Data ?? string.Empty);
            server.BeginOutputReadLine();
            using (var client = new HttpClient())
            {
                // Each failed connection waits 200 ms, so 100 refused tries give up after about 20
                // s. A reply other than "true" loops again at once, with no wait.
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        // Result wraps request failures in AggregateException, which is the only
                        // exception type retried here; any other exception ends the start.
                        if (client.GetStringAsync(Url + "/running").Result == "true") return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            throw new InvalidOperationException("DocunetServer did not start");
        }

        /// <summary>
        /// Calling this twice is harmless. WaitForExit makes sure the process has ended before the
        /// rig moves on.
        /// </summary>
        public void StopServer()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
            server = null;
        }

        public void Dispose() => StopServer();

        /// <summary>Installs the offered document with that code through the download queue.</summary>
        public async Task Install(string code)
        {
            // First throws if no offer has this code, so GetAllUpdates must have run before
            // Install.
            var offer = Updates.AvailableUpdates.First(u => u.Code == code);
            offer.DownloadStarted = true;
            // BuildUpdateData runs before DownloadDistribution is read, and ToList snapshots the
            // slots so changes made during installs do not break the loop.
            Updates.BuildUpdateData(offer);
            foreach (var slot in Updates.DownloadDistribution.ToList())
            {
                // Slots are installed one after another, each awaited before the next starts.
                await Updates.InstallUpdates(Users.CurrentUser, slot, null, new TokenService(new LoggerFacade()));
            }
            // The installed offer leaves the lists on the main thread.
            TestDevice.Main.Invoke(() => { });
        }

        private static string RepoRoot()
        {
            // Walks up from the test binaries until a folder holding stubs/Server is found; it
            // throws once the filesystem root is passed.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "Server")))
            {
                dir = dir.Parent;
            }
            return dir?.FullName ?? throw new DirectoryNotFoundException("repository root");
        }

        private static void Copy(string from, string to)
        {
            // Only files are listed, so empty source folders are not recreated. Nested target
            // folders are made per file before copying.
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // File.Copy does not overwrite, which is fine because the target folder is new for
                // each rig.
                File.Copy(file, target);
            }
        }
    }

    public class UpdatesTests
    {
        [Fact]
        public async Task CheckListsSampleDocumentsGroupedWithMandatoryFirst()
        {
            using var rig = new AppRig();
            rig.StartServer();

            Assert.True(await rig.Updates.GetAllUpdates());

            var codes = rig.Updates.AvailableUpdates.Select(u => u.Code).ToList();
            // The sorted compare checks which codes are offered. The next line checks that OPS-001
            // leads the unsorted list.
            Assert.Equal(new[] { "CAB-001", "OPS-001", "QRH-001" }, codes.OrderBy(c => c));
            Assert.Equal("OPS-001", codes.First());
            // The first top-level group is the mandatory one; it must hold exactly one group and
            // one document.
            var mandatory = (HTopLevelGroupResponse)rig.Updates.HUpdates[0];
            Assert.Equal("Flight Operations", mandatory.Groups.Single().Name);
            Assert.Equal("OPS-001", mandatory.FlattenedDocuments.Single().Code);
        }

        [Fact]
        public async Task FilterNarrowsTheUpdateTreeAndAnEmptyFilterShowsAll()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();
            // Documents are flattened across all top-level groups and sorted, so the compare
            // ignores group layout and order.
            string[] Shown() => rig.Updates.HUpdates.Cast<HTopLevelGroupResponse>().SelectMany(t => t.FlattenedDocuments).Select(d => d.Code).OrderBy(c => c).ToArray();

            rig.Updates.UpdateFilter = "quick";
            // Setting UpdateFilter alone is not checked; the tree is compared only after the
            // command runs.
            rig.Updates.UpdateFilterCommand.Execute();
            Assert.Equal(new[] { "QRH-001" }, Shown());

            rig.Updates.UpdateFilter = string.Empty;
            rig.Updates.UpdateFilterCommand.Execute();
            Assert.Equal(new[] { "CAB-001", "OPS-001", "QRH-001" }, Shown());
        }

        [Fact]
        public async Task CancelledDownloadEndsAsACancelNotAnError()
        {
            var device = ServicesDevice.Start();
            device.Get<IDocunetWebViewService>().IsUpdatesActive = true;
            var updates = (DocunetUpdateService)device.Get<IDocunetUpdateService>();
            // The offer is built from JSON by hand, since no server runs in this test.
            var offer = new HDocumentResponse { JSON = "{\"code\":\"OPS-001\",\"revisionId\":\"r1\",\"action\":\"add\"}", DownloadStarted = true };
            var tokens = device.Get<ITokenService>();
            // The same token service is passed to InstallUpdates, so the source cancelled here is
            // the one the install gets for this offer.
            tokens.GetTokenSource(offer).Cancel();

            var user = device.Get<IUserService>().CurrentUser;
            // A loopback endpoint keeps the install from reaching any outside host.
            user.MobileEndPoint = "http://127.0.0.1:9";

            await updates.InstallUpdates(user, new List<IDocumentResponse> { offer }, null, tokens);

            // Cancelling must set the progress text and leave HasErrored false.
            Assert.Equal("Cancelling", offer.DownloadProgressText);
            Assert.False(updates.HasErrored);
        }

        [Fact]
        public async Task InstallLeavesFilesRecordsAndHistory()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();

            await rig.Install("OPS-001");

            // Single also asserts that exactly one document was saved.
            var document = rig.Documents.GetSavedHDocuments().Single();
            Assert.Equal("OPS-001", document.Code);
            Assert.True(File.Exists(Path.Combine(rig.DeviceFolder, "OPS-001", document.RevisionId, "manual.sqlite")));
            Assert.True(File.Exists(Path.Combine(rig.DeviceFolder, "OPS-001", document.RevisionId, "content.vff")));
            Assert.Equal("OPS-001", ((HDocumentResponse)document.Contents).Code);
            Assert.Equal("Flight Operations", rig.Documents.GetHGroupResponses().Single().Name);
            Assert.Contains(rig.Documents.GetUpdateHistory(), h => h.Code == "OPS-001");
            // This holds only after the main-thread flush at the end of Install.
            Assert.DoesNotContain(rig.Updates.AvailableUpdates, u => u.Code == "OPS-001");
        }

        [Fact]
        public async Task ADocumentStartedWhileAnotherInstallsEndsInstalledToo()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();

            // An async method runs synchronously up to its first incomplete await, so
            // BuildUpdateData has already run when the next line marks CAB-001.
            var running = rig.Install("OPS-001");
            // Started meanwhile: PerformDownloads queues nothing while an install runs.
            rig.Updates.AvailableUpdates.First(u => u.Code == "CAB-001").DownloadStarted = true;
            await running;

            Assert.Equal(new[] { "CAB-001", "OPS-001" }, rig.Documents.GetSavedHDocuments().Select(d => d.Code).OrderBy(c => c));
        }

        [Fact]
        public async Task PackedPdfPagesCountFromZeroWithOneThumbnailEach()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();
            await rig.Install("QRH-001");
            var document = rig.Documents.GetSavedHDocuments().Single();

            // Page indices start at 0: 0 gives page-1 and 1 gives page-2. Index 2 is past the two
            // pages, and the null-conditional turns the missing page into null.
            Assert.Equal(new[] { "page-1.html", "page-2.html", null }, new long[] { 0, 1, 2 }.Select(i => rig.Manual.GetPageFromIndex(document, i)?.FileName));
            using (var content = new Docunet.External.SQLiteConnection(rig.Storage.GetAbsolutePathOfContentSqLite("QRH-001", document.RevisionId)))
            {
                // Exactly two vff_index rows have names starting with "thumbnails", one for each
                // page.
                Assert.Equal(2, content.GetRowCount("vff_index where vff_index.vff_filename like 'thumbnails%'"));
            }
            // Thumbnails are numbered from 1, unlike the zero-based page index above.
            var thumbnails = new[] { new PDFThumbnail(1, "QRH-001"), new PDFThumbnail(2, "QRH-001") }.ToList();
            await rig.Manual.ExpandThumbnailVffDataAsync(document, thumbnails);
            // LoadThumbnail's result is blocked on for each thumbnail after expansion.
            Assert.All(thumbnails, t => Assert.NotNull(rig.Manual.LoadThumbnail(document, t).Result));
        }

        [Fact]
        public async Task ChangedSourceIsOfferedAndReplacesTheRevision()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();
            await rig.Install("CAB-001");
            var first = rig.Documents.GetSavedHDocuments().Single().RevisionId;

            // Appending to a source file in the data copy changes the document, so the next check
            // offers it with action "update".
            File.AppendAllText(Path.Combine(rig.Data, "documents", "cabin-manual", "first-aid.html"), "<p>changed</p>");
            await rig.Updates.GetAllUpdates();
            Assert.Equal("update", rig.Updates.AvailableUpdates.Single(u => u.Code == "CAB-001").Action);
            await rig.Install("CAB-001");

            var second = rig.Documents.GetSavedHDocuments().Single();
            Assert.NotEqual(first, second.RevisionId);
            // Installing the new revision removes the folder of the old one.
            Assert.False(Directory.Exists(Path.Combine(rig.DeviceFolder, "CAB-001", first)));
        }

        [Fact]
        public async Task RemovedSourceIsDeletedOnTheNextCheck()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();
            await rig.Install("QRH-001");

            // Removing the source folder makes the next check delete the installed copy and record
            // a "delete" entry in history.
            Directory.Delete(Path.Combine(rig.Data, "documents", "quick-reference"), true);
            await rig.Updates.GetAllUpdates();

            Assert.Empty(rig.Documents.GetSavedHDocuments());
            Assert.Contains(rig.Documents.GetUpdateHistory(), h => h.Code == "QRH-001" && h.Action == "delete");
        }

        [Fact]
        public async Task CorruptDownloadIsRefusedAndLeavesNoRecord()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetAllUpdates();
            var offer = rig.Updates.AvailableUpdates.First(u => u.Code == "OPS-001");
            var file = await rig.Manual.DownloadDocumentAsync(offer);
            var bytes = File.ReadAllBytes(file.Path);
            // XOR with 0xFF flips all eight bits, so the last byte always differs from what was
            // downloaded.
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(file.Path, bytes);

            Assert.False(await rig.Manual.InstallDocumentAsync(offer, file));
            Assert.Empty(rig.Documents.GetSavedHDocuments());

            // A download cut short of the 32-byte header is refused too, not waited on.
            File.WriteAllBytes(file.Path, bytes.Take(10).ToArray());
            // The install runs on the pool, and WhenAny returns it only if it finishes within 30
            // s; otherwise the delay wins and Assert.Same fails.
            var install = Task.Run(() => rig.Manual.InstallDocumentAsync(offer, file));
            Assert.Same(install, await Task.WhenAny(install, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.False(await install);
            Assert.Empty(rig.Documents.GetSavedHDocuments());
        }

        [Fact]
        public async Task BrandingInstallsOnFirstLogin()
        {
            using var rig = new AppRig();
            rig.StartServer();
            // No branding exists before the first UpdateBranding.
            Assert.Null(rig.Documents.GetBranding());

            await rig.Updates.UpdateBranding();

            Assert.NotNull(rig.Documents.GetBranding());
            Assert.True(File.Exists(Path.Combine(rig.DeviceFolder, "common", "mobilebranding", "clientHomeScreen.html")));
        }
    }
}
