/*
 * Build a headless app on the PrismApplication base, with services registered by convention from
 * the core and app assemblies, and sign in a profile so tests resolve services straight from the
 * container. Start calls TestDevice.NewHome first; Restart carries only the store file into a new
 * home. Install writes a document record and, when pages are given, a minimal manual.sqlite.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Docunet.External;
using Docunet.Model.AppData.Documents;
using Docunet.Services;
using Dordetro.Core;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services;
using Dordetro.Core.Services.Interfaces;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;

namespace Docunet.Tests.App
{
    /// <summary>
    /// The app's services on a headless device, joined as the start joins them: every I&lt;Name&gt; service of the core
    /// and of the app as a singleton of its class, platform services from DependencyService. A stored, signed-in profile.
    /// </summary>
    public class ServicesDevice : PrismApplication
    {
        public const string DeviceId = "device-1";

        public static ServicesDevice Start()
        {
            TestDevice.NewHome();
            return Join();
        }

        private static ServicesDevice Join()
        {
            // Registered first, because the constructor on the next line already runs Prism's
            // start-up, including RegisterTypes.
            Docunet.Host.Program.RegisterPlatformServices();
            var device = TestDevice.Main.Invoke(() => Task.FromResult(new ServicesDevice()));
            var users = device.Get<IUserService>();
            // The first stored profile is reused, so after Restart the copied profile is signed in
            // again rather than a second one being created.
            var profile = users.AllUsers.FirstOrDefault()
                ?? users.CreateNewUserProfile(DeviceId, "key-1", "access-1", new Uri("http://127.0.0.1:5080/mobile/device/register/"));
            users.AttemptToLogin(profile);
            device.Get<IDordetroService>().NotifyLaunch("docunet");
            // Init is waited on synchronously so the storage service is ready before the device is
            // returned.
            device.Get<IStorageService>().Init().Wait();
            return device;
        }

        /// <summary>
        /// A new device holding only a copy of this one's store file: what it finds was read from the file.
        /// </summary>
        public ServicesDevice Restart()
        {
            // The bytes are read before TestDevice.NewHome; StoreFile is worked out again on each
            // use, so they are written to the path as it resolves in the new home.
            var copy = File.ReadAllBytes(StoreFile);
            TestDevice.NewHome();
            File.WriteAllBytes(StoreFile, copy);
            return Join();
        }

        public static string StoreFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), RealmService.DatabaseName);

        public T Get<T>() => Container.Resolve<T>();

        /// <summary>
        /// An installed hierarchical document; with pages, its manual.sqlite (table of contents and page table) is written.
        /// </summary>
        public HDocument Install(string code, string revision, string tagsJson = "[]", params string[] pages)
        {
            var owner = Get<IUserService>().CurrentUserId;
            var response = new HDocumentResponse
            {
                Id = Guid.NewGuid().ToString(),
                Owner = owner,
                JSON = $"{{\"code\":\"{code}\",\"revisionId\":\"{revision}\",\"title\":\"{code} manual\",\"action\":\"install\",\"tags\":{tagsJson}}}"
            };
            var document = new HDocument { Owner = owner, Code = code, RevisionId = revision, Contents = response, LastInstalled = DateTimeOffset.Now };
            Get<IDocumentService>().SaveDocument(document);
            if (pages.Length > 0)
            {
                var path = Get<IStorageService>().GetAbsolutePathOfManualSqLite(code, revision);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Writing zero bytes first leaves an empty file at the path, so the create table
                // statements below start from no tables even if a file was already there.
                File.WriteAllBytes(path, new byte[0]);
                using (var database = new SQLiteConnection(path))
                {
                    database.Execute("create table toc_section(anchor text, parent text, title text, filename text, sort_key integer, has_children integer)");
                    database.Execute("create table page_table(page_seq integer, filename text)");
                    // For pages p1.html and p2.html this gives toc rows a0 and a1 with sort keys 0
                    // and 1, and page_table rows 1 and 2: page sequence numbers start at 1.
                    for (var i = 0; i < pages.Length; i++)
                    {
                        database.Execute($"insert into toc_section values('a{i}', null, 'Section {i}', '{pages[i]}', {i}, 0)");
                        database.Execute($"insert into page_table values({i + 1}, '{pages[i]}')");
                    }
                }
            }
            Get<IDocumentService>().ResetDocuments();
            return document;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            DordetroPrismApplication.RegisterByConvention(containerRegistry, typeof(DordetroPrismApplication).Assembly, typeof(Docunet.App).Assembly);
        }

        /// <summary>
        /// Left empty, so start-up navigates nowhere; tests that need a page set MainPage
        /// themselves.
        /// </summary>
        protected override void OnInitialized()
        {
        }
    }
}
