using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dordetro.Core.Services;
using Xunit;

namespace Docunet.Tests.App
{
    public class ZzScratch
    {
        static FieldInfo Pending => typeof(LoggerFacade).GetField("pendingLogs", BindingFlags.NonPublic | BindingFlags.Static);
        static void Reset() => Pending.SetValue(null, new ConcurrentQueue<string>());
        static void Dump(string name)
        {
            var lines = ((ConcurrentQueue<string>)Pending.GetValue(null)).ToList();
            foreach (var f in Directory.GetFiles(Environment.GetEnvironmentVariable("HOME"), "*", SearchOption.AllDirectories).Where(f => f.EndsWith(".log") || f.EndsWith(".txt")))
            {
                lines.Add("==== " + f);
                lines.AddRange(File.ReadAllLines(f));
            }
            File.WriteAllLines("/tmp/dbg/" + name + ".log", lines);
        }

        [Fact]
        public async Task Scratch()
        {
            var which = Environment.GetEnvironmentVariable("SCRATCH");
            using var rig = new AppRig();
            rig.StartServer();
            Reset();
            try
            {
                if (which == "download")
                {
                    await rig.Updates.GetAllUpdates();
                    var offer = rig.Updates.AvailableUpdates.First(u => u.Code == "OPS-001");
                    Dump("a");
                    Reset();
                    var file = await rig.Manual.DownloadDocumentAsync(offer);
                }
                else if (which == "crewnet")
                {
                    await rig.Updates.GetCrewnetUpdatesAsync();
                }
                else if (which == "branding")
                {
                    await rig.Updates.UpdateBranding();
                }
                else if (which == "install")
                {
                    await rig.Updates.GetAllUpdates();
                    await rig.Install("QRH-001");
                }
            }
            catch (Exception e)
            {
                File.WriteAllText("/tmp/dbg/ex.txt", e.ToString());
            }
            Dump(which);
            File.WriteAllText("/tmp/dbg/state.json", File.Exists(Path.Combine(rig.Data, "state.json")) ? File.ReadAllText(Path.Combine(rig.Data, "state.json")) : "");
        }
    }
}
