using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PCLStorage;
using Dordetro.Core.Exceptions;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.Authentication;
using Dordetro.Core.Model.Downloader;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.Crypto;
using Dordetro.Core.Utilities.General;
using Dordetro.Core.Utilities.Platform;
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using Dordetro.Core.Utilities.Web;
using Dordetro.Core.Model.AppData;
using System.Linq;
using System.Text;
using System.Diagnostics;
using MimeMapping;

namespace Dordetro.Core.Services
{
    public class NetworkService : BindableBase, INetworkService
    {
        static string TimeoutPropertyKey = "RequestTimeout";

        public Dictionary<string, string> GlobalHeaders
        {
            get { return _globalHeaders; }
            set { SetProperty(ref _globalHeaders, value); }
        }

        Dictionary<string, string> _globalHeaders = new Dictionary<string, string>();


        private string installId;
        readonly ILoggingService LoggerFacade;
	    readonly IStorageService StorageService;
        readonly IDordetroService DordetroService;
        readonly IUserService UserService;
        readonly IPersistenceService PersistenceService;
        static HttpClient sharedClient;

	    public NetworkService(ILoggingService loggerFacade, IUserService userService, IDordetroService dordetroService, IStorageService storageService, IPersistenceService persistanceService)
        {
            PersistenceService = persistanceService;
            LoggerFacade = loggerFacade;
            UserService = userService;
            DordetroService = dordetroService;
            this.StorageService = storageService;
            UserService.ResetNetworkConnection += UserService_ResetNetworkConnection;
	    }

        void UserService_ResetNetworkConnection(object sender, EventArgs e)
        {
           ResetNetworkForNewUser();
        }

        public string InstalllationId
        {
            get => installId;
            set
            {
                installId = value;
                LoggerFacade.LogWithExtra("PNS Installation Id", new Dictionary<string, string> { { "Identifier", installId } });
                // Clearing the shared client forces the next request to rebuild it so the
                // VA-PUSH-ID default header picks up the new id.
                sharedClient = null;
            }
        }

        public async Task<UserUtils.UserRegistered> IsUserRegistered(UserProfile user)
        {
            var license =  await GetLicensceAsync(DordetroService.CurrentApplication.ApplicationName, user);
            if (license == null)
            {
                LoggerFacade.LogWithExtra("Response null received assuming dont know from UserNet", new Dictionary<string, string> { { "DeviceID", user.DeviceID} });
                return UserUtils.UserRegistered.DontKnow;
            }
            else if(string.Equals(license.DeviceStatus, "no", StringComparison.OrdinalIgnoreCase))
            {
                LoggerFacade.LogWithExtra("Licensce checked user not registered", new Dictionary<string, string> { { "DeviceStatus", license.DeviceStatus }, { "DeviceID", user.DeviceID} });
                user.DeviceStatus = license.DeviceStatus;
                SaveUserProfile(user);
                return UserUtils.UserRegistered.No;
            }
            else
            {
                LoggerFacade.LogWithExtra("Licensce checked Ok updating user", new Dictionary<string, string> { { "DeviceStatus", license.DeviceStatus }, { "DeviceID", user.DeviceID } });
                user.Designator = license.Designator;
                user.DeviceStatus = license.DeviceStatus;
                user.FullName = license.Fullname;
                user.Active = license.LicenceResponse.Active;
                user.EndPoint = license.LicenceResponse.EndPoint;
                user.MobileEndPoint = license.LicenceResponse.MobileEndPoint;
                user.ProductName = license.LicenceResponse.ProductName;
                user.SupportEmail = license.LicenceResponse.SupportEmail;
                user.Name = license.Name;
                user.RegistrationBasis = license.RegistrationBasis;

                SaveUserProfile(user);

                return UserUtils.UserRegistered.Yes;
            }
        }

        public async Task<bool> GetCrewNetLicenceAsync(UserProfile user = null)
        {
            if (user == null)
            {
                user = UserService.CurrentUser;
            }

            LoggerFacade.Log("Contacting CrewNet for licensce data");
            var license = await GetLicensceAsync("crewnet", user);
            if (license == null)
            {
                return false;
            }
            else if (string.Equals(license.DeviceStatus, "no", StringComparison.OrdinalIgnoreCase))
            {
                user.CrewNetDeviceStatus = license.DeviceStatus;
                SaveUserProfile(user);
                return false;
            }
            else
            {
                var active = license.LicenceResponse.Active;

                // An inactive licence is stored as "no" even though the method still returns true.
                user.CrewNetDeviceStatus = active ? license.DeviceStatus : "no";
                user.CrewNetEndPoint = license.LicenceResponse.EndPoint;
                user.CrewNetMobileEndPoint = license.LicenceResponse.MobileEndPoint;
                user.CrewNetProductName = license.LicenceResponse.ProductName;

                SaveUserProfile(user);
                return true;
            }
        }

        void SaveUserProfile(UserProfile user)
        {
            PersistenceService.UpdateRecord(user);
        }

        /// <summary>
        /// Returns null when the request fails for any reason; callers read null as "don't know"
        /// rather than "not registered". The license lookup always goes to /rest/device/details on
        /// the scheme and host of the user's UsernetUri, dropping any path or port it holds.
        /// </summary>
        async Task<UsernetResponse> GetLicensceAsync(string applicationName, UserProfile user)
		{
		    UsernetResponse response = null;
           
            LoggerFacade.LogWithExtra("Contacting Usernet for license", new Dictionary<string, string> { { "application", applicationName} });

            var usernetBase = new Uri(user.UsernetUri);
            var UsernetUri = $"{usernetBase.Scheme}://{usernetBase.Host}/rest/device/details/{user.DeviceID}/{applicationName}";
            string data = null;

            try
            {
                data = await GetAsync(UsernetUri, user: user);

                LoggerFacade.LogWithExtra("Received response from Usernet for license", new Dictionary<string, string> { { "application", applicationName }, { "DeviceID", user.DeviceID }, {"JSON", data} });
            }
            catch (CheckConnectivityException cex)
            {
                LoggerFacade.LogException(cex, "Failed to get license Data due to connectivity.");
                return response;
            }
            catch (Exception ex)
            {
                LoggerFacade.LogException(ex, "Failed to get license Data.");
                return response;
            }
            

            // A body that is empty or "null" deserializes to null, which callers also treat as an
            // unknown answer.
            response = JsonConvert.DeserializeObject<UsernetResponse>(data);
            return response;
        }


        public async Task<string> PostAsync(string uri, KeyValuePair<string, string>[] values = null, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            string response = null;

            if (CheckConnectivity())
            {
                LoggerFacade.LogWithExtra("Submitting data", new Dictionary<string, string> { { "uri", uri } }, category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true);

                var dresponse = await AttemptWithClientAsync(client, HttpMethod.Post, uri, values, token, user, timeoutSeconds: 120);
                if (dresponse?.StatusCode == HttpStatusCode.OK)
                {
                    response = await PerformToStringAsync(dresponse).ConfigureAwait(true);
                }
                else
                {
                    LoggerFacade.LogWithExtra("POST returned without success", new Dictionary<string, string> { { "status", dresponse?.StatusCode.ToString() } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Medium);
                    throw new HttpResponseException(dresponse);
                }
            }
            else
            {
                LoggerFacade.Log($"Failed to submit data to {uri}", category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to submit data to {uri}");
            }

            return response;
        }

        public async Task<IFile> PostFileAsync(string uri, KeyValuePair<string, string>[] values = null, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            if (CheckConnectivity())
            {
                LoggerFacade.Log($"Submitting data to {uri}", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true) ;
                var dresponse = await AttemptWithClientAsync(client, HttpMethod.Post, uri, values, token, user, timeoutSeconds: 120);
                if (dresponse?.StatusCode == HttpStatusCode.OK)
                {
                    var file = await PerformStreamAsync(dresponse, token, reporter).ConfigureAwait(true);
                    if(file != null)
                    {
                        return file;
                    }
                }
                else
                {
                    LoggerFacade.Log($"POST returned without success (Status): {dresponse?.StatusCode}", category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Medium);
                    throw new HttpResponseException(dresponse);
                }
            }
            else
            {
                LoggerFacade.Log($"Failed to submit data to {uri}", category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to submit data to {uri}");
            }

            return null;
        }

        public async Task<string> GetAsync(string uri, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            string response = null;

            if (CheckConnectivity())
            {
                LoggerFacade.LogWithExtra("Requesting data", new Dictionary<string, string> { { "from", uri } });
                var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true);

                var dresponse = await AttemptWithClientAsync(client, HttpMethod.Get, uri, token: token, user: user, reporter: reporter, timeoutSeconds: 120).ConfigureAwait(true);
                if (dresponse?.StatusCode == HttpStatusCode.OK)
                {
                    response = await PerformToStringAsync(dresponse).ConfigureAwait(true);
                }
                else
                {
                    LoggerFacade.Log($"Get returned without success (Status): {dresponse?.StatusCode}", category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Medium);
                    throw new HttpResponseException(dresponse);
                }
            }
            else
            {
                LoggerFacade.LogWithExtra("Failed to request data", new Dictionary<string, string> { { "from", uri } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to request data from {uri}");
            }

            return response;
        }

        public async Task<IDictionary<string, string>> GetAsyncWithResponseHeaders(string uri, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            Dictionary<string, string> response = new Dictionary<string, string>();

            if (CheckConnectivity())
            {
                LoggerFacade.LogWithExtra("Requesting data", new Dictionary<string, string> { { "from", uri } }, category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true);

                var dresponse = await AttemptWithClientAsync(client, HttpMethod.Get, uri, null, token, null, null, reporter, false).ConfigureAwait(true);
                // 304 NotModified is accepted here and returned as a "Response" entry of
                // "NotModified" with no dataHash, so callers can skip reprocessing.
                if (dresponse?.StatusCode == HttpStatusCode.OK || dresponse?.StatusCode == HttpStatusCode.NotModified)
                {
                    response = await FetchResponseWithHeadersAsync(dresponse).ConfigureAwait(true);
                }
                else
                {
                    LoggerFacade.LogWithExtra("Get returned without success", new Dictionary<string, string> { { "status", dresponse?.StatusCode.ToString() } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                    throw new HttpResponseException(dresponse);
                }
            }
            else
            {
                LoggerFacade.LogWithExtra("failed to request data from", new Dictionary<string, string> { { "from", uri } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to request data from {uri}");
            }

            return response;
        }

        public async Task<IFile> GetFileAsync(string uri, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            if (CheckConnectivity())
            {
                LoggerFacade.LogWithExtra("Requesting data", new Dictionary<string, string> { { "from", uri } }, category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);

                int retryCounter = 0;
                DownloadRetryException retryException = null;
                var retryBlock = true;

                while (retryBlock)
                {
                    try
                    {
                        var client = await GetClientWithHeadersAsync(uri, user: user, retryException: retryException).ConfigureAwait(true);
                        // A timeout of -1 seconds is stored in the request properties for
                        // downloads, while other calls use 120 seconds.
                        var dresponse = await AttemptWithClientAsync(client, HttpMethod.Get, uri, token: token, user: user, reporter: reporter, timeoutSeconds: -1).ConfigureAwait(true);
                        if (dresponse?.StatusCode == HttpStatusCode.OK || dresponse?.StatusCode == HttpStatusCode.PartialContent)
                        {
                            var iFile = await PerformStreamAsync(dresponse, token, reporter, retryException).ConfigureAwait(true);
                            if (iFile != null)
                            {
                                return iFile;
                            }
                        }
                        else
                        {
                            LoggerFacade.LogWithExtra("POST returned without success (Status)", new Dictionary<string, string> { { "code", dresponse?.StatusCode.ToString() } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Medium);
                            throw new HttpResponseException(dresponse);
                        }

                        retryBlock = false;
                    }
                    catch (DownloadRetryException ex)
                    {
                        retryException = ex;
                        // A timeout is retried up to five times with a 2 second pause; on the
                        // sixth failure the reporter is told the download failed and the exception
                        // wrapped in the last DownloadRetryException is thrown.
                        if (++retryCounter > 5)
                        {
                          
                            try
                            {
                                reporter?.Report(new DownloadBytesProgress(true));
                            }
                            catch (Exception rex)
                            {
                                LoggerFacade.LogException(rex, "Problem setting download progress");
                            }
   
                            throw retryException.OriginalException;
                        }

                        LoggerFacade.LogException(retryException, "Retrying Download on Timeout");
                        await Task.Delay(2000);

                        continue;
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            reporter?.Report(new DownloadBytesProgress(true));
                        }
                        catch (Exception rex)
                        {
                            LoggerFacade.LogException(rex, "Problem setting download progress");
                        }

                        throw e;
                    }
                   
                    retryException = null;
                }

                
            }
            else
            {
                LoggerFacade.LogWithExtra("failed to request data from", new Dictionary<string, string> { { "from", uri } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to request data from {uri}");
            }

            return null;
        }

   



        private async Task<HttpResponseMessage> AttemptWithClientAsync(HttpClient client, HttpMethod method, string uri, KeyValuePair<string, string>[] values = null, CancellationToken token = default(CancellationToken), UserProfile user = null, HttpContent content = null, IProgress<DownloadBytesProgress> reporter = null, bool readEntireBody = false, int timeoutSeconds = 120)
        {
            return await Task.Run(async () =>
            {
                HttpResponseMessage response = null;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
                {
                    // Up to three send attempts are made; transport errors are logged and retried
                    // after 10 ms, while cancellation is rethrown at once. If all three fail, or
                    // there is no internet access, the method returns null and callers treat that
                    // as a failed status.
                    for (var i = 0; i < 3; i++)
                    {
                        try
                    {
                        var request = CreateRequest(method, uri, values);
                            // The timeout is stored as a request property under RequestTimeout
                            // rather than on the shared client, so each call can carry its own
                            // limit without changing the client other calls use.
                            request.Properties[TimeoutPropertyKey] = TimeSpan.FromSeconds(timeoutSeconds);

                            var start = DateTime.Now;
                            LoggerFacade.LogWithExtra("Calling service", new Dictionary<string, string> { { "host", request.RequestUri.Host }, { "path", request.RequestUri.LocalPath }, { "query", request.RequestUri.Query }, { "attempt", i.ToString() } });

                            // Signature headers are added to a new request on each attempt, since
                            // every attempt builds a fresh HttpRequestMessage through
                            // CreateRequest.
                            await GenerateDigitalSignatureHeaders(uri, user, content, request);
                            // ResponseHeadersRead returns as soon as headers arrive, so the body
                            // is still unread and callers stream or buffer it themselves.
                            response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(true);

                            LoggerFacade.LogWithExtra("Response from service", new Dictionary<string, string> { { "host", request.RequestUri.Host }, { "path", request.RequestUri.LocalPath }, { "query", request.RequestUri.Query }, { "attempt", i.ToString() }, { "time", Math.Round(DateTime.Now.Subtract(start).TotalSeconds, 1).ToString() } });
                            break;
                        }
                        catch (HttpResponseException)
                        {
                            break;
                        }
                        catch (OperationCanceledException cex)
                        {
                            throw cex;
                        }
                        catch (Exception ex)
                        {
                            LoggerFacade.LogException(ex, "Error contacting external server");
                            await Task.Delay(10);
                        }
                        
                    }
                }

                return response;

            });
        }

        private async Task GenerateDigitalSignatureHeaders(string uri, UserProfile user, HttpContent content, HttpRequestMessage request)
        {
            // Without an explicit user the current user signs the request; with no user at all the
            // request goes out unsigned.
            if (user == null)
            {
                user = UserService.CurrentUser;
            }

            if (user != null)
            {
                LoggerFacade.LogWithExtra("Securing connection", new Dictionary<string, string> { { "user", user.Name } });
                var timestamp = user.Timestamp;
                var base64 = user.DeviceKey;

                // The HMAC covers the uri, the user's timestamp and device key, plus a body hash
                // when there is content or an empty string otherwise. AttemptWithClientAsync
                // always passes null content, so its requests are signed with the empty body part.
                var hashString = content != null ? HMACUtils.CreateHMACString(uri, timestamp, base64, await HMACUtils.GenerateBodyHash(content)) : HMACUtils.CreateHMACString(uri, timestamp, base64, "");

                request.Headers.Add("VA-HMAC", hashString);
                request.Headers.Add("VA-Date", timestamp);
                request.Headers.Add("VA-DEVICE-ID", user.DeviceID);
                request.Headers.Add("VA-OPERATOR", user.Designator);
            }
        }

        private async Task<IFile> PerformStreamAsync(HttpResponseMessage response, CancellationToken token = default(CancellationToken), IProgress<DownloadBytesProgress> reporter = null, DownloadRetryException retryException = null)
        {
            int contentLength = -1;
            var length = response.Content.Headers.FirstOrDefault(h => h.Key.Equals("Content-Length"));
            if (length.Value != null)
            {
                contentLength = int.Parse(length.Value.First());
            }

            IFile temp = null;

            // A fresh temp file is made only on the first attempt; a retry reuses the file carried
            // in the DownloadRetryException so the resumed bytes land in the same file.
            if (retryException == null)
            {
                temp = await StorageService.GenerateTemporaryFileAsync(TimeSpan.FromMinutes(100));
            }
            else
            {
                temp = retryException.TempFile;
            }

            var start = DateTime.Now;

            try
            {
                await Task.Run(async () =>
                {
                    using (var fileStream = await temp.OpenAsync(PCLStorage.FileAccess.ReadAndWrite, token).ConfigureAwait(true))
                    {
                        // Writing starts at the end of the temp file so a resumed download appends
                        // to the bytes kept from the failed attempt instead of overwriting them.
                        fileStream.Seek(0, SeekOrigin.End);

                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            var bufferSize = 1024 * 1024;
                            var readBuffer = new byte[bufferSize];

                            int read = 0;
                            if (retryException != null)
                            {
                                read = retryException.BytesRead;
                            }

                            // totalBytes is the full file size only when resuming: the bytes
                            // already on disk plus this response's Content-Length, e.g. 3145728 +
                            // 1048576 = 4194304. With no Content-Length header contentLength stays
                            // -1, so the total is one less than the bytes already read.
                            var totalBytes = read + contentLength;
                            var totalBytesRead = read;

                            var reportCounter = 0;
                            var reportTimer = new Stopwatch();
                            reportTimer.Start();

                            do
                            {
                                // On cancellation the reporter is told the download failed before
                                // the token throws, and the catch below deletes the temp file so
                                // no partial file is left behind.
                                if (token.IsCancellationRequested)
                                {
                                    try
                                    {
                                        reporter?.Report(new DownloadBytesProgress(true));
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerFacade.LogException(ex, "Problem setting download progress");
                                    }

                                    await Task.Delay(100);
                                    token.ThrowIfCancellationRequested();
                                }

                                // Allow 30 seconds to read or timeout, the file server does not always react appropriately if connections drop out. 
                                var task = Task.Run(async () => await responseStream.ReadAsync(readBuffer, 0, readBuffer.Length));
                                // A read that does not finish within 30 seconds throws
                                // DownloadRetryException carrying the bytes written so far and the
                                // temp file, which GetFileAsync catches to retry with a Range
                                // request. The stalled read task is not cancelled and keeps
                                // running in the background.
                                if (task.Wait(TimeSpan.FromSeconds(30)))
                                {
                                    read = task.Result;
                                }
                                else
                                {
                                    
                                    throw new DownloadRetryException { BytesRead = totalBytesRead, TempFile = temp, OriginalException = new Exception("Timeout reading from stream") };
                                }

                                totalBytesRead += read;
                                await fileStream.WriteAsync(readBuffer, 0, read);

                                // Progress is reported on the first chunk after each 100 ms window
                                // and on the final chunk, so a fast stream does not flood the
                                // reporter with updates.
                                if (reportCounter == 0 || totalBytesRead == totalBytes)
                                {
                                    try
                                    {
                                        reporter?.Report(new DownloadBytesProgress(totalBytesRead, totalBytes));
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerFacade.LogException(ex, "Problem setting download progress");
                                    }
                                   
                                }

                                reportCounter++;
                                if (reportTimer.ElapsedMilliseconds > 100)
                                {
                                    reportCounter = 0;
                                    reportTimer.Restart();
                                }

                            } while (read != 0);

                            var seconds = DateTime.Now.Subtract(start).TotalSeconds;
                            if (seconds > 0)
                            {
                                var rate = totalBytes / seconds / 1024;
                                LoggerFacade.LogWithExtra("Transfer Rate", new Dictionary<string, string> { { "rateKbps", rate.ToString("F1") }, { "duration", seconds.ToString("F1") }, { "source", response.RequestMessage.RequestUri.ToString() } });
                            }
                        }
                    }
                });
            }
            catch (OperationCanceledException ex)
            {
                if (temp != null)
                {
                    await temp.DeleteAsync();
                }
                throw ex;
            }

            return temp;
        }

        public static byte[] Compress(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // leaveOpen is true so disposing the gzip stream flushes its footer into memory
                // without closing it, and ToArray can then read the complete compressed bytes.
                using (GZipStream gzip = new GZipStream(memory, System.IO.Compression.CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }
 

        private async Task<HttpClient> GetClientWithHeadersAsync(string uri, HttpContent content = null, UserProfile user = null, DownloadRetryException retryException = null)
        {
            // The client is built once and cached in a static field, so every header added here
            // stays on all later requests until InstalllationId is set or ResetNetworkForNewUser
            // clears the field. A retry builds its own uncached client carrying the Range header.
            // Headers from GlobalHeaders are read only at build time; changing GlobalHeaders later
            // has no effect on an existing client.
            var client = sharedClient;
            if (client == null || retryException != null)
            {
                HttpClientHandler handler = new HttpClientHandler()
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                };

                client = new HttpClient(handler);

                if (user == null)
                {
                    user = UserService.CurrentUser;
                }

                // One request id is generated per client build, not per request, so all calls made
                // through the same cached client carry the same VA-REQ-ID.
                client.DefaultRequestHeaders.Add("VA-REQ-ID", Guid.NewGuid().ToString());


                client.DefaultRequestHeaders.Add("VA-DEVICE-TYPE", PlatformUtils.DeviceType);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    client.DefaultRequestHeaders.Add("VA-BUNDLE-IDENTIFIER", PlatformUtils.BundleIdentifier);
                }

                client.DefaultRequestHeaders.Add("VA-DEVICE-TYPE", PlatformUtils.DeviceType);
                client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip");

                client.DefaultRequestHeaders.Add("VA-PUSH-ID", InstalllationId);
                client.DefaultRequestHeaders.Add("VA-APP-PRODUCT", DordetroService.CurrentApplication.ApplicationName);
                client.DefaultRequestHeaders.Add("VA-APP-ID", $"com.dordetro.{DordetroService.CurrentApplication.ApplicationName}");
                client.DefaultRequestHeaders.Add("VA-APP-APN", $"com.dordetro.{DordetroService.CurrentApplication.ApplicationName}.notify");
                client.DefaultRequestHeaders.Add("VA-APP-AUTHENTICATOR", "1.0.0");
                client.DefaultRequestHeaders.Add("X-VA-CLIENT-IP", "TBA");
                client.DefaultRequestHeaders.Add("USER-AGENT", "N/A");

                if (retryException != null)
                {
                    // The Range header asks the server to resume from the byte count already
                    // written to the temp file, e.g. 3145728 bytes read gives "bytes=3145728-".
                    // The server is expected to answer 206 PartialContent, which GetFileAsync
                    // accepts.
                    client.DefaultRequestHeaders.Add("Range", $"bytes={retryException.BytesRead}-");
                }

                foreach (var header in GlobalHeaders)
                {
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                if (retryException == null)
                {
                    sharedClient = client;
                }
            }
            return client;
        }

        public HttpClient GetHttpClient(UserProfile user) => GetClientWithHeadersAsync(null, null, user).Result;

        public bool CheckConnectivity()
        {
            LoggerFacade.Log("Checking connectivity", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
            return (Connectivity.NetworkAccess ==  NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet);
        }

        public bool IsPubhubRunning(string pubhubEndPoint)
        {
            bool result = false;

            try
            {
                var uri = pubhubEndPoint + "/running";
                LoggerFacade.Log($"Checking pubhub running{uri}", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                using (var client = new HttpClient())
                {
                    // Blocks the calling thread on .Result until the request finishes; any error,
                    // including no network, is logged and reported as not running.
                    using (var response = client.GetAsync(uri).Result)
                    {
                        using (response.Content)
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                LoggerFacade.Log("Pubhub running success", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFacade.LogException(ex, "Error contacting pubhub is running");
                //ignore, not available
            }

            return result;
        }

        /// <summary>
        /// Every method other than GET becomes a POST request.
        /// </summary>
        private HttpRequestMessage CreateRequest(HttpMethod method, string uri, KeyValuePair<string,string>[] values)
        {
            if (method == HttpMethod.Get)
            {
                return new HttpRequestMessage(HttpMethod.Get, uri);
            }

            var request = new HttpRequestMessage(HttpMethod.Post, uri);

            if (values != null)
            {
                LoggerFacade.Log("Appending content to request", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                var encodedContent = WebUtils.KeyValuePairToUriString(values);
                HttpContent content;
                // Bodies sent to a uri containing "docunet" are gzip-compressed with a
                // Content-Encoding header; all others go as a plain url-encoded form.
                if (uri.Contains("docunet"))
                {
                    content = new ByteArrayContent(Compress(Encoding.UTF8.GetBytes(encodedContent)));
                    content.Headers.Add("Content-Encoding", "gzip");
                }
                else
                {
                    content = new StringContent(encodedContent, Encoding.UTF8, "application/x-www-form-urlencoded");
                }
                request.Content = content;
            }

            return request; 
        }

        private async Task<string> PerformToStringAsync(HttpResponseMessage response)
        {
            string result = "";

            // A non-OK status gives an empty string rather than an error.
            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var bytes = ReadFully(stream);
                    result = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                }
            }
            return result;
        }

        private async Task<Dictionary<string, string>> FetchResponseWithHeadersAsync(HttpResponseMessage response)
        {
            string s = "";

            if (response == null)
            {
                return new Dictionary<string, string> { { "Response", null } };
            }
            else if (response.StatusCode == HttpStatusCode.NotModified)
            {
                return new Dictionary<string, string> { { "Response", "NotModified" } };
            }


            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                var bytes = ReadFully(stream);
                s = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }

            IEnumerable<string> values;
            var maybeDataHah = response.Headers.TryGetValues("dataHash", out values) ? values.FirstOrDefault() : null;
            
            var responseMap = new Dictionary<string, string>
            {
                ["Response"] = s,
                ["dataHash"] = maybeDataHah
            };

            return responseMap;
        }

        private async Task<string> PerformToFailedStringAsync(HttpResponseMessage response)
        {
            string s = "";
            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                var bytes = ReadFully(stream);
                s = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            return s;
        }

        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[1024 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

        public async Task<string> PostAsyncContent(string uri, HttpContent content = null, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            if (CheckConnectivity())
            {
                LoggerFacade.Log($"Submitting data to {uri}", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true);
                HttpResponseMessage response = await AttemptWithClientContentAsync(client, HttpMethod.Post, uri, content, token);
                // A null response (no connectivity or all attempts failed) throws, while a
                // non-success status returns the error body as a string instead of throwing.
                if (response == null)
                {
                    throw new HttpResponseException(response);
                }
                if (response.IsSuccessStatusCode)
                {
                    return await PerformToStringAsync(response).ConfigureAwait(true);
                }
                else
                {
                    LoggerFacade.LogWithExtra($"POST returned without success (Status)", new Dictionary<string, string> { { "code", response?.StatusCode.ToString() } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Medium);
                    return await PerformToFailedStringAsync(response).ConfigureAwait(true);
                }
            }
            else
            {
                LoggerFacade.LogWithExtra("Failed to submit data", new Dictionary<string, string> { { "uri", uri } }, category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to submit data to {uri}");
            }
        }

        public async Task<string> PutAsyncContent(string uri, HttpContent content = null, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {
            string response = null;
            if (CheckConnectivity())
            {
                LoggerFacade.Log($"Submitting data to {uri}", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true);

                var dresponse = await AttemptWithClientContentAsync(client, HttpMethod.Put, uri, content, token);
                if (dresponse?.StatusCode == HttpStatusCode.OK)
                {
                    response = await PerformToStringAsync(dresponse).ConfigureAwait(true);
                }
                else
                {
                    LoggerFacade.LogWithExtra($"POST returned without success (Status)", new Dictionary<string, string> { { "status", dresponse?.StatusCode.ToString() } }, priority: Prism.Logging.Priority.Medium);
                    throw new HttpResponseException(dresponse);
                }
            }
            else
            {
                LoggerFacade.Log($"Failed to submit data to {uri}", category: Prism.Logging.Category.Warn, priority: Prism.Logging.Priority.Low);
                throw new CheckConnectivityException($"Failed to submit data to {uri}");
            }

            return response;
        }

        private async Task<HttpResponseMessage> AttemptWithClientContentAsync(HttpClient client, HttpMethod method, string uri, HttpContent values = null, CancellationToken token = default(CancellationToken), IProgress<DownloadBytesProgress> reporter = null, bool readEntireBody = false)
        {
            return await Task.Run(async () =>
            {
                HttpResponseMessage response = null;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet)
                {
                    // Same three-attempt loop as AttemptWithClientAsync but with a 1 second pause,
                    // and it always signs with the current user. A GET request is built but never
                    // sent, so GET falls through all three attempts and returns null.
                    for (var i = 0; i < 3; i++)
                    {
                        try
                        {
                            if (method == HttpMethod.Get)
                            {
                                new HttpRequestMessage(HttpMethod.Get, uri);
                            }
                            else if (method == HttpMethod.Post)
                            {
                                var request = new HttpRequestMessage(HttpMethod.Post, uri);
                                if (values != null)
                                {
                                    LoggerFacade.Log("Appending content to request", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                                    request.Content = values;
                                }

                                LoggerFacade.LogWithExtra("Calling Service", new Dictionary<string, string> { { "Uri", request.RequestUri.ToString() }, { "attempt", i.ToString() } });
                                await GenerateDigitalSignatureHeaders(uri, UserService.CurrentUser, request.Content, request);
                                response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(true);
                                break;
                            }
                            else if (method == HttpMethod.Put)
                            {
                                var request = new HttpRequestMessage(HttpMethod.Put, uri);
                                if (values != null)
                                {
                                    LoggerFacade.Log("Appending content to request", category: Prism.Logging.Category.Debug, priority: Prism.Logging.Priority.Low);
                                    request.Content = values;
                                }

                                LoggerFacade.LogWithExtra("Calling", new Dictionary<string, string> { { "uri", request.RequestUri.ToString() }, { "Attempt", i.ToString() } }  );
                                await GenerateDigitalSignatureHeaders(uri, UserService.CurrentUser, request.Content, request);
                                response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(true);
                                break;
                            }
                        } catch(HttpResponseException)
                        {
                            break;
                        }
                        catch(OperationCanceledException cex)
                        {
                            throw cex;
                        }
                        catch (Exception ex)
                        {
                            LoggerFacade.LogException(ex, "Error contacting external server");
                            await Task.Delay(1000);
                        }
                    }
                }

                return response;

            });
        }

        /// <summary>
        /// The multipart upload uses client.PostAsync directly, so it is sent once, without HMAC
        /// signature headers and without the retry loop. Any failure, including a non-OK status, is
        /// thrown to the caller.
        /// </summary>
        public async Task<string> PostFilesAsyncContent(IList<IDictionary<string, IFile>> files, string reference, string uri, CancellationToken token = default(CancellationToken), UserProfile user = null, IProgress<DownloadBytesProgress> reporter = null)
        {

            var client = await GetClientWithHeadersAsync(uri, user: user).ConfigureAwait(true);
            return await Task.Run(async () =>
            {
                try
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        foreach (var dict in files)
                        {
                                foreach (var file in dict)
                                {
                                    var filepath = file.Value;
                                    var stream = await file.Value.OpenAsync(PCLStorage.FileAccess.Read);
                                    // Empty files are skipped, but their keys still appear in the
                                    // attachmentReferences list for that dictionary.
                                    if (stream.Length > 0)
                                    {
                                        var name = System.IO.Path.GetFileName(filepath.Path);
                                        formData.Add(CreateFileContent(name, stream));
                                    }
                                }

                                // The keys of each dictionary are joined with commas into one
                                // attachmentReferences part, e.g. keys "a" and "b" give "a,b".
                                var data = new StringContent(string.Join(",", dict.Keys));
                            formData.Add(data, "attachmentReferences");
                        }

                        // Add reference.
                        var refData = new StringContent(reference);
                        formData.Add(refData, "reportReference");

                        // Send request.
                        var fileresponse = await client.PostAsync(uri, formData);

                        if (fileresponse.StatusCode == HttpStatusCode.OK)
                        {
                            return await PerformToStringAsync(fileresponse).ConfigureAwait(true);
                        }
                        else
                        {
                            LoggerFacade.LogWithExtra($"Uploading files returned without success (Status)", new Dictionary<string, string> { { "status", fileresponse?.StatusCode.ToString() } }, priority: Prism.Logging.Priority.Medium);
                            throw new HttpResponseException(fileresponse);
                        }
                    }
            }
            catch (Exception)
            {
                    throw;
                }
            });
        }

        private StreamContent CreateFileContent(string fileNameWithExtension, System.IO.Stream stream)
        {
            var fileContent = new StreamContent(stream)
            {
                Headers =
                {
                    ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "\"files\"",
                        FileName = "\"" + fileNameWithExtension + "\""
                    }
                }
            };

            var mimeType = MimeUtility.GetMimeMapping(fileNameWithExtension);   
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            // Content-Length is taken from the open stream, so the stream must support Length; the
            // empty check above already relies on it.
            fileContent.Headers.ContentLength = stream.Length;

            return fileContent;
        }

        public void ResetNetworkForNewUser()
        {
            // Dropping the cached client makes the next request rebuild default headers from the
            // current user and application.
            sharedClient = null;
        }
    }
}
