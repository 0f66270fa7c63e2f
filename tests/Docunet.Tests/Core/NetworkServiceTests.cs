/*
 * Tests the network service's device licence check against a local socket that stands in for the
 * registration server. Device builds the service chain and a user profile whose register URL
 * points at a chosen loopback host, and AnswerOnce plays one HTTP exchange on port 80. The first
 * test checks the signed request and the parsed reply, and the second checks the outcome when
 * nothing listens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services;
using Dordetro.Core.Utilities.General;
using Xunit;

namespace Docunet.Tests.Core
{
    public class NetworkServiceTests
    {
        /// <summary>
        /// The given host goes into the profile's register URL, so it decides where the licence
        /// check connects; the profile's device id and key feed the request path and its signature.
        /// </summary>
        private static (NetworkService network, UserProfile user) Device(string usernetHost)
        {
            TestDevice.NewHome();
            var logger = new LoggerFacade();
            var persistence = new PersistenceService(new RealmService(), logger);
            var users = new UserService(logger, persistence);
            var dordetro = new DordetroService(logger, new RealmService());
            dordetro.NotifyLaunch("docunet");
            var user = users.CreateNewUserProfile("dev-7", "secret-key", "access", new Uri($"http://{usernetHost}/mobile/device/register/"));
            return (new NetworkService(logger, users, dordetro, null, persistence), user);
        }

        /// <summary>One HTTP exchange on port 80 of a loopback address (the licence check keeps only scheme and host).</summary>
        private static async Task<(string requestLine, Dictionary<string, string> headers)> AnswerOnce(TcpListener listener, string body)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = await reader.ReadLineAsync();
                // Case-insensitive keys let the header checks match whatever casing the service
                // sends.
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                // Reads header lines up to the blank line that ends them; each one must contain a
                // colon, or Substring throws.
                while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                {
                    var colon = line.IndexOf(':');
                    headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                }
                // Content-Length counts UTF-8 bytes, not characters, and Connection: close lets
                // the client stop reading once the body ends.
                var answer = Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
                await stream.WriteAsync(answer, 0, answer.Length);
                return (requestLine, headers);
            }
        }

        [Fact]
        public async Task LicenceCheckIsSignedAndANoAnswerMeansNotRegistered()
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.77"), 80);
            listener.Start();
            try
            {
                var (network, user) = Device("127.0.0.77:5080");
                // The listener is started before this call, so the service's connection waits in
                // its queue until it is accepted.
                var exchange = AnswerOnce(listener, "{\"deviceStatus\":\"no\"}");

                var status = await network.IsUserRegistered(user);
                var (requestLine, headers) = await exchange;

                Assert.Equal(UserUtils.UserRegistered.No, status);
                Assert.True(status == UserUtils.UserRegistered.NotRegistered, "the import reads a refused user as not registered");
                Assert.Equal("GET /rest/device/details/dev-7/docunet HTTP/1.1", requestLine);
                var signed = "http://127.0.0.77/rest/device/details/dev-7/docunet" + user.Timestamp;
                // The expected signature is the Base64 HMAC-SHA1, keyed by the profile's secret,
                // of the URL without the port followed by the profile timestamp.
                var expected = Convert.ToBase64String(new HMACSHA1(Encoding.Latin1.GetBytes("secret-key")).ComputeHash(Encoding.Latin1.GetBytes(signed)));
                Assert.Equal(expected, headers["VA-HMAC"]);
                Assert.Equal(user.Timestamp, headers["VA-Date"]);
                Assert.Equal("dev-7", headers["VA-DEVICE-ID"]);
                // The "deviceStatus" value from the reply body is stored on the profile.
                Assert.Equal("no", user.DeviceStatus);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task UnreachableUserNetMeansDontKnow()
        {
            // Nothing listens on this address, so connecting fails, and the check returns DontKnow
            // rather than throwing.
            var (network, user) = Device("127.0.0.78");

            Assert.Equal(UserUtils.UserRegistered.DontKnow, await network.IsUserRegistered(user));
            await Assert.ThrowsAnyAsync<Exception>(() => network.PostFilesAsyncContent(new List<IDictionary<string, PCLStorage.IFile>>(), "report-1", "http://127.0.0.78/upload", user: user));
        }
    }
}
