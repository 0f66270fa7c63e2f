/*
 * Drive the crew-notice and queued-API paths of the update service against a server that the rig
 * runs only once StartServer is called, checking both the device's stored records and the server's
 * state.json. Notices are downloaded with their PDFs, and a read notice is sent once. Queued
 * generic calls wait for the server, or are dropped after
 * DocunetUpdateService.MaxGenericApiAttempts failed passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Docunet.Tests.App
{
    public class CrewNetTests
    {
        [Fact]
        public async Task NoticesAreStoredWithTheirPdfs()
        {
            using var rig = new AppRig();
            rig.StartServer();

            Assert.True(await rig.Updates.GetCrewnetUpdatesAsync());

            var notices = rig.Documents.GetSavedCrewNetDocuments();
            Assert.Equal(new[] { 101, 102 }, notices.Select(n => n.id).OrderBy(i => i));
            Assert.True(File.Exists(Path.Combine(rig.DeviceFolder, "crewnet", "notices", "noticeID_101.pdf")));
            Assert.Equal(2, rig.Documents.GetCrewNetUnReadDocumentsCount());
        }

        [Fact]
        public async Task ReadNoticeIsSentOnceAndMarkedSynced()
        {
            using var rig = new AppRig();
            rig.StartServer();
            await rig.Updates.GetCrewnetUpdatesAsync();
            var notice = rig.Documents.GetSavedCrewNetDocuments().Single(n => n.id == 101);

            rig.Manual.UpdateCrewNetDocumentWithCurrentDate(notice);
            await rig.Updates.SubmitPendingCrewNetDocuments();
            // The PUT may land after SubmitPendingCrewNetDocuments returns, so the test polls the
            // server log for up to five seconds before submitting again.
            Assert.True(SpinWait.SpinUntil(() => rig.ServerLog.Any(l => l.StartsWith("PUT /rest/1/customers/notices")), 5000));
            // This second submission must send nothing: the single PUT asserted below shows the
            // notice was marked synced after the first.
            await rig.Updates.SubmitPendingCrewNetDocuments();

            Assert.True(rig.Documents.GetSavedCrewNetDocuments().Single(n => n.id == 101).noticeSynced);
            Assert.Single(rig.ServerLog, l => l.StartsWith("PUT /rest/1/customers/notices"));
            var state = JsonNode.Parse(File.ReadAllText(Path.Combine(rig.Data, "state.json")));
            Assert.NotNull(state["notices"]["dev-1"]["101"]);
        }

        [Fact]
        public async Task UsageQueuedWhileServerIsDownIsSentWhenItIsBack()
        {
            using var rig = new AppRig();
            await rig.Updates.AddGenericApiRequest("usage", new JObject { ["type"] = "SEARCH" });
            // StartServer has not been called yet, so this pass fails and the call stays queued.
            await rig.Updates.ProcessGenericApiQueue(true);
            Assert.Equal(1, await rig.Updates.GetGenericMessagesInQueueCount(true));

            rig.StartServer();
            await rig.Updates.ProcessGenericApiQueue(true);

            Assert.Equal(0, await rig.Updates.GetGenericMessagesInQueueCount(true));
            var state = JsonNode.Parse(File.ReadAllText(Path.Combine(rig.Data, "state.json")));
            Assert.Equal("usage", state["apiCalls"]["dev-1"][0]["identifier"].ToString());
        }

        [Fact]
        public async Task CallThatKeepsFailingIsDropped()
        {
            using var rig = new AppRig();
            await rig.Updates.AddGenericApiRequest("usage", new JObject { ["type"] = "SEARCH" });
            // Counting from 1 makes MaxGenericApiAttempts − 1 failing passes that each keep the
            // call; with a limit of 3, passes one and two keep it and the third, below, drops it.
            for (var i = 1; i < Docunet.Services.DocunetUpdateService.MaxGenericApiAttempts; i++)
            {
                await rig.Updates.ProcessGenericApiQueue(true);
                Assert.Equal(1, await rig.Updates.GetGenericMessagesInQueueCount(true));
            }

            await rig.Updates.ProcessGenericApiQueue(true);

            Assert.Equal(0, await rig.Updates.GetGenericMessagesInQueueCount(true));
        }
    }
}
