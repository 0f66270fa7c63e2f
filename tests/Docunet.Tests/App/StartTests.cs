/*
 * Run DocunetHost.dll in a separate dotnet process with a new temporary HOME, type commands into
 * its standard input and check the screen text it prints. One test starts from an empty home; the
 * other seeds a store file holding a signed-in profile.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Docunet.Tests.App
{
    /// <summary>
    /// The app started as the program starts it: the device stand-in in its own process, with typed commands.
    /// </summary>
    public class StartTests
    {
        private static string RunDevice(string home, string commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DocunetHost.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["HOME"] = home;
            // With XDG_DATA_HOME removed, .NET on Unix puts local application data under
            // HOME/.local/share, so the run stays inside the temporary home.
            start.Environment.Remove("XDG_DATA_HOME");
            using (var device = Process.Start(start))
            {
                device.ErrorDataReceived += (sender, e) => { };
                // Standard error is read asynchronously and discarded so a full error pipe cannot
                // stall the child while standard output is read to the end.
                device.BeginErrorReadLine();
                // A final quit command and the closed input let the program exit, which ends
                // ReadToEnd.
                device.StandardInput.Write(commands + "\nquit\n");
                device.StandardInput.Close();
                var screen = device.StandardOutput.ReadToEnd();
                Assert.True(device.WaitForExit(60000));
                return screen;
            }
        }

        private static string NewHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "docunet-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            return home;
        }

        [Fact]
        public void AFreshDeviceStartsOnTheSignInPage()
        {
            var screen = RunDevice(NewHome(), "wait 3\nscreen");

            Assert.Contains("[AuthenticationPage]", screen);
            Assert.Contains("/mobile/device/register", screen);
        }

        [Fact]
        public void AStoredValidProfileStartsInTheLibrary()
        {
            var home = NewHome();
            // The store file here is JSON keyed by the profile type's assembly-qualified name,
            // with one profile whose DeviceStatus is yes.
            File.WriteAllText(Path.Combine(home, "Documents", "dordetro.realm"), @"{""Dordetro.Core.Model.Authentication.UserProfileV2, Dordetro.Core"": [{
                ""Id"": ""p1"", ""DeviceID"": ""dev-1"", ""DeviceKey"": ""key-1"", ""DeviceAccess"": ""access-1"", ""Timestamp"": ""13-12-2026, 18:00:00"",
                ""Name"": ""Tester"", ""Designator"": ""TRY"", ""FullName"": ""Try Tester"", ""DeviceStatus"": ""yes"", ""LastLogin"": ""2026-12-13T18:00:00+00:00"",
                ""UsernetUri"": ""http://127.0.0.1/mobile/device/register/"", ""EndPoint"": ""http://127.0.0.1:9"", ""MobileEndPoint"": ""http://127.0.0.1:9""}]}");

            var screen = RunDevice(home, "wait 3\nscreen\ntap Settings\nscreen");

            Assert.Contains("[MainPage]", screen);
            Assert.Contains("Documents*", screen);
            Assert.Contains("Profile: Try Tester", screen);
        }
    }
}
