/*
 * Wraps a native annotation library behind IAnnotate. InitService creates one native state handle,
 * stores it statically so every instance shares it, and hands it the list of manuals built from
 * the loaded documents. Every other public method checks stateValid first and returns an empty, -1
 * or false result when initialisation failed or Dispose has run. Strings cross the boundary as
 * NUL-terminated UTF-8 buffers, and those the library returns are copied into managed strings and
 * released with ext_libannotate_free. Annotation lists come back as linked nodes that are matched
 * to documents by code and revision, then freed as a whole. SyncAnnotations posts the library's
 * pending-update request to the server and feeds the reply back into the library, one sync at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Docunet.Constants;
using Docunet.External;
using Docunet.Model.Documents;
using Docunet.Services.Extras;
using PCLStorage;
using Prism.Logging;
using Prism.Services;
using Dordetro.Core.Exceptions;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.Unsafe;
using Xamarin.Essentials;
using static Docunet.Extensions.DocunetExtensions;
using static PCLStorage.PortablePath;
using StorageService = Dordetro.Core.Services.Interfaces.IStorageService;

namespace Docunet.Services
{
    public class AnnotateService : IAnnotateService, IDisposable
    {
        /// <summary>
        /// Handle returned by ext_libannotate_init. It is static, so all instances share it, and a
        /// Dispose on any instance ends it for all of them. Zero means there is no usable state.
        /// </summary>
        private static IntPtr state;
        /// <summary>
        /// Set from the init result and cleared by Dispose; every native call is gated on this flag
        /// rather than on the pointer itself.
        /// </summary>
        private static bool stateValid;

        private readonly IAnnotate annotate;
        private readonly IDocunetManualService documentManualService;
        private readonly StorageService storageService;
        private readonly IUserService userService;
        private readonly INetworkService networkService;
        private readonly ITokenService tokenService;
        private readonly IPageDialogService pageDialogService;
        private readonly IDocumentService documentService;
        private readonly ILoggingService loggerFacade;

        /// <summary>
        /// One-slot gate so only one sync request runs at a time; SyncAnnotations waits on it for
        /// at most two seconds.
        /// </summary>
        private SemaphoreSlim flowControl = new SemaphoreSlim(1);

        public AnnotateService(
            ILoggingService loggerFacade,
            IAnnotate annotate,
            IDocunetManualService documentManualService,
            ITokenService tokenService,
            StorageService storageService,
            IUserService userService,
            INetworkService networkService,
            IPageDialogService pageDialogService,
            IDocumentService documentService
        )
        {
            this.annotate = annotate;
            this.documentManualService = documentManualService;
            this.tokenService = tokenService;
            this.storageService = storageService;
            this.userService = userService;
            this.networkService = networkService;
            this.pageDialogService = pageDialogService;
            this.documentService = documentService;
            this.loggerFacade = loggerFacade;
        }

        /// <summary>
        /// Builds paths under the device-id subfolder of common storage, optionally deletes the
        /// stored annotations file, starts the native library and then sends it the manual list. If
        /// init returns a zero handle the service stays inert, and later calls return their empty
        /// defaults.
        /// </summary>
        public async Task InitService(bool deleteDb)
        {
            loggerFacade.Log("Initialising Annotation Service.", Category.Info, Priority.Medium);

            string common = System.IO.Path.Combine(storageService.CommonStorageDirectory.Path, userService.CurrentUser.DeviceID);
            string annotationsDb = System.IO.Path.Combine(common, "annotations.sqlite");

            if (deleteDb)
            {
                // The file is looked up in the device-id subfolder of the common storage folder
                // (created if missing), where the store lives; with no device id set, in the
                // common storage folder itself.
                IFolder commonFolder = await storageService.GetContextualFolderAsync(storageService.CommonStorageDirectory);

                ExistenceCheckResult exists = await commonFolder.CheckExistsAsync("annotations.sqlite");

                if (exists.Equals(ExistenceCheckResult.FileExists))
                {
                    IFile f = await commonFolder.GetFileAsync("annotations.sqlite");
                    await f.DeleteAsync();
                }
            }

            // The assets folder is the same device folder, passed with a trailing separator.
            string assetsFolder = common + DirectorySeparatorChar;

            // The third argument is passed as 0, and the user's device ID and name follow the
            // database path and the folder.
            state = annotate.ext_libannotate_init(annotationsDb, assetsFolder, 0, userService.CurrentUser.DeviceID, userService.CurrentUser.Name);

            stateValid = state != IntPtr.Zero;

            if (!stateValid)
            {
                loggerFacade.Log("Annotation state now invalid", Category.Warn, Priority.High);
            }

            // Runs even when init failed; SetManualLibrary then returns at once.
            SetManualLibrary();
        }

        /// <summary>
        /// Groups the documents that have a response and are neither crew-net nor branding by their
        /// response code, then builds the native manual list. That list is a zero-terminated array
        /// of pointers to base_manual structs, each holding the code, the effective revision and a
        /// zero-terminated array of revision ids. For example, code A with revisions 1 and 2 plus
        /// code B with revision 5 give manuals = [pA, pB, 0], with A's revisionId = ["1", "2", 0].
        /// Every buffer comes from ext_libannotate_malloc, and none is released in this method.
        /// </summary>
        public void SetManualLibrary()
        {
            if (!stateValid)
            {
                return;
            }

            loggerFacade.Log("Setting Manual Library.", Category.Info, Priority.Medium);

            List<IDocument> docs = documentService
                .Documents;

            Dictionary<string, List<IDocument>> documentsByCode = new Dictionary<string, List<IDocument>>();

            foreach (IDocument d in docs)
            {
                if (d.Response != null && d.IsCrewNet() == false && d.IsBranding() == false)
                {
                    List<IDocument> manualDocs;
                    // The first document seen for a code creates its list and later ones with the
                    // same code are appended, so each code appears once in the native list.
                    if (!documentsByCode.ContainsKey(d.Response.Code))
                    {
                        manualDocs = new List<IDocument>();
                        documentsByCode.Add(d.Response.Code, manualDocs);
                    }
                    else
                    {
                        manualDocs = documentsByCode[d.Response.Code];
                    }

                    manualDocs.Add(d);
                }
            }

            // One extra slot holds the zero terminator; with no qualifying documents the array is
            // just [0].
            IntPtr[] manuals = new IntPtr[documentsByCode.Count + 1];
            var idx = 0;

            foreach (KeyValuePair<string, List<IDocument>> pair in documentsByCode)
            {
                base_manual baseManual = new base_manual();
                List<IDocument> documents = pair.Value;

                baseManual.code = Utf8IntPtrFromString(pair.Key);
                // The effective revision is chosen by documentManualService from all documents
                // sharing the code; a null or empty result becomes a zero pointer.
                baseManual.effectiveRevisionId = Utf8IntPtrFromString(this.documentManualService.GetEffectiveRevisionId(documents));

                IntPtr[] revs = new IntPtr[documents.Count + 1];

                int idx2 = 0;

                foreach (IDocument doc in documents)
                {
                    IntPtr revIdPtr = Utf8IntPtrFromString(doc.Response.RevisionId);
                    revs[idx2] = revIdPtr;
                    idx2++;
                }

                revs[idx2] = IntPtr.Zero;

                IntPtr heapRevs = IntPtrArrayToIntPtr(revs);

                baseManual.revisionId = heapRevs;

                // lastUpdate is left as a zero pointer.
                baseManual.lastUpdate = IntPtr.Zero;

                // The struct is copied into library-allocated memory. fDeleteOld is false because
                // the block is freshly allocated and holds no earlier struct.
                IntPtr manualIntPtr = annotate.ext_libannotate_malloc(Marshal.SizeOf(baseManual));
                Marshal.StructureToPtr(baseManual, manualIntPtr, false);
                manuals[idx] = manualIntPtr;
                idx++;
            }

            manuals[idx] = IntPtr.Zero;

            IntPtr manualsPtr = IntPtrArrayToIntPtr(manuals);

            annotate.ext_libannotate_setManualLibrary(state, manualsPtr);
        }

        /// <summary>
        /// Passes the code and revision straight to the library as managed strings; does nothing
        /// when the state is invalid.
        /// </summary>
        public void UpdateManual(string code, string revision)
        {
            if (!stateValid)
            {
                return;
            }

            loggerFacade.Log("Update Manual", Category.Info, Priority.Medium);
            annotate.ext_libannotate_updateManual(state, code, revision);
        }

        /// <summary>
        /// Returns the library's info string for a page, copied into a managed string before the
        /// native buffer is freed in finally. Returns an empty string when the state is invalid.
        /// </summary>
        public string GetAnnotationInfo(string code, string revision, string page)
        {
            if (!stateValid)
            {
                return string.Empty;
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = annotate.ext_libannotate_jsGetAnnotationInfo(state, code, revision, page);
                string result = UnsafeUtils.StringFromNativeUTF8(ptr);
                return result;
            }
            finally
            {
                loggerFacade.LogWithExtra(
                    message: "ext_libannotate_free",
                    parameters: new Dictionary<string, string>
                    {
                        {"Method", "GetAnnotationInfo"},
                        {"IsOnMainThread", MainThread.IsMainThread.ToString()}
                    });

                // Freed only if the call returned a pointer, so a throw before the call or a zero
                // result frees nothing.
                if (!IntPtr.Zero.Equals(ptr))
                {
                    this.annotate.ext_libannotate_free(ptr);
                }
            }
        }

        /// <summary>
        /// Releases the shared native state once. Outside UWP it first logs, at high priority, the
        /// type and method name of every frame on the current call stack.
        /// </summary>
        public void Dispose()
        {
            if (state != IntPtr.Zero)
            {
                if (DeviceInfo.Platform != DevicePlatform.UWP)
                {
                    StackTrace stackTrace = new StackTrace(); // get call stack
                    StackFrame[] stackFrames = stackTrace.GetFrames(); // get method calls (frames)

                    // write call stack method names
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (StackFrame stackFrame in stackFrames)
                    {
                        stringBuilder.AppendLine(stackFrame.GetMethod().ReflectedType.Name + " : " + stackFrame.GetMethod().Name);
                    }

                    loggerFacade.LogWithExtra("Annotation Service Disposed", new Dictionary<string, string>
                {
                    { "stackTrace", stringBuilder.ToString() },
                }, Category.Info, Priority.High);
                }

                annotate.ext_libannotate_dispose(state);
                // The pointer is cleared with the flag, so a second Dispose does nothing.
                state = IntPtr.Zero;
                stateValid = false;
            }
        }

        /// <summary>
        /// Returns an empty collection when there is no internet access, or when annotations are
        /// disabled or in delete mode. Otherwise it takes the semaphore, waiting up to 2000 ms, and
        /// asks the library for its pending update request. It posts that request with the device
        /// id and hands the reply to the library, returning the resulting annotations that match a
        /// loaded document. Failures are logged and cancellation is ignored; a failure before the
        /// reply is processed leaves the result empty.
        /// </summary>
        public async Task<ObservableCollection<MarshalledAnnotationResult>> SyncAnnotations(
            bool resync,
            bool annotationsDisabled,
            bool annotationsDeleteMode)
        {
            var synchedAnnotations = new ObservableCollection<MarshalledAnnotationResult>();

            var online = Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;
            if (!online || annotationsDisabled || annotationsDeleteMode)
            {
                return synchedAnnotations;
            }

            var allowed = await flowControl.WaitAsync(2000);
            if (allowed)
            {
                try
                {
                    // Connectivity is checked again after the wait, since up to two seconds may
                    // have passed.
                    online = Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;
                    if (!online)
                    {
                        return synchedAnnotations;
                    }

                    var user = userService.CurrentUser;
                    var mobileEndpoint = new Uri(user.MobileEndPoint);
                    // The leading slash makes the path absolute, so it replaces any path on the
                    // endpoint and keeps only its scheme, host and port.
                    var url = new Uri(mobileEndpoint, "/query/annotation/updates");

                    string request = GetAnnotationRequest(resync);
                    var udid = new KeyValuePair<string, string>("udid", user.DeviceID);
                    var annotationUpdates = new KeyValuePair<string, string>("annotationUpdates", request);
                    KeyValuePair<string, string>[] query = new[] { udid, annotationUpdates };

                    // The token source is keyed by this method's name in tokenService; an
                    // OperationCanceledException from the post is swallowed below.
                    CancellationTokenSource cts = tokenService.CancelAndRecreateTokenSource(nameof(SyncAnnotations));

                    string response = await networkService.PostAsync(url.AbsoluteUri, query, cts.Token, user, null);
                    IList<MarshalledAnnotationResult> marshalledAnnotations = GetServerUpdateResponse(response);
                    foreach (MarshalledAnnotationResult result in marshalledAnnotations)
                    {
                        synchedAnnotations.Add(result);
                    }
                }
                catch (HttpResponseException ex)
                {
                    loggerFacade.LogException(ex, "The Server did not return OK. Annotations have not been Synched.");
                }
                catch (CheckConnectivityException ex)
                {
                    loggerFacade.LogException(ex, "No network connection. Annotations have not been Synched.");
                }
                catch (OperationCanceledException)
                {
                    // We don't care.
                }
                catch (Exception e)
                {
                    loggerFacade.LogException(e, "Exception in SyncAnnotations");
                }
                finally
                {
                    // Released only on the branch that acquired the semaphore.
                    flowControl.Release();
                }
            }
            else
            {
                // A timed-out wait skips the sync and returns the empty collection.
                loggerFacade.Log("Failed to get mutex", Category.Debug, Priority.Medium);
            }

            return synchedAnnotations;
        }

        public ObservableCollection<MarshalledAnnotationResult> LoadAnnotations()
        {
            return GetAllAnnotations();
        }

        /// <summary>
        /// Picks documents through documentManualService, in Doc scope when currentDocument is set
        /// and Position scope otherwise. It drops branding documents and loads their annotations
        /// filtered by text and category.
        /// </summary>
        public ObservableCollection<MarshalledAnnotationResult> FilterAnnotations(IDocument document, bool currentDocument, string filterText, AnnotationCategory category)
        {
            IList<IDocument> docs = new List<IDocument>();

            foreach (IDocument d in documentManualService.GetDocumentsByFilter(document, currentDocument ? DocumentScope.Doc : DocumentScope.Position).ToList())
            {
                if (!d.IsBranding())
                {
                    docs.Add(d);
                }
            }

            return GetFilteredAnnotations(filterText, category, docs);
        }

        /// <summary>
        /// Passes the JSON to the library and returns its JSON reply, or an empty string when the
        /// state is invalid. Each buffer goes back to the allocator that produced it. The input
        /// comes from UnsafeUtils and is released with Marshal.FreeHGlobal, while the reply comes
        /// from the library and is released with ext_libannotate_free.
        /// </summary>
        public string JSCreateAnnotation(string annotationJson)
        {
            if (!stateValid)
            {
                return string.Empty;
            }

            IntPtr ptr = IntPtr.Zero;
            IntPtr result = IntPtr.Zero;

            try
            {
                ptr = UnsafeUtils.Utf8IntPtrFromString(annotationJson);
                result = annotate.ext_libannotate_jsCreateAnnotation(state, ptr);
                return UnsafeUtils.StringFromNativeUTF8(result);
            }
            finally
            {
                loggerFacade.LogWithExtra(
                    message: "ext_libannotate_free",
                    parameters: new Dictionary<string, string>
                    {
                        {"Method", "JSCreateAnnotation"},
                        {"IsOnMainThread", MainThread.IsMainThread.ToString()}
                    });

                if (!IntPtr.Zero.Equals(ptr))
                {
                    Marshal.FreeHGlobal(ptr);
                }

                if (!IntPtr.Zero.Equals(result))
                {
                    this.annotate.ext_libannotate_free(result);
                }
            }
        }

        /// <summary>
        /// Sends the JSON to the library and returns its integer result, or -1 when the state is
        /// invalid. The input buffer is released with Marshal.FreeHGlobal even if the call throws.
        /// </summary>
        public int JSDeleteAnnotation(string annotationJson)
        {
            if (!stateValid)
            {
                return -1;
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = UnsafeUtils.Utf8IntPtrFromString(annotationJson);
                return annotate.ext_libannotate_jsDeleteAnnotation(state, ptr);
            }
            finally
            {
                if (!IntPtr.Zero.Equals(ptr))
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        /// <summary>
        /// Same pattern as JSDeleteAnnotation, calling the library's update entry point instead.
        /// </summary>
        public int JSUpdateAnnotation(string annotationJson)
        {
            if (!stateValid)
            {
                return -1;
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = UnsafeUtils.Utf8IntPtrFromString(annotationJson);
                return annotate.ext_libannotate_jsUpdateAnnotation(state, ptr);
            }
            finally
            {
                if (!IntPtr.Zero.Equals(ptr))
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        /// <summary>
        /// Returns true only when the library reports a positive result; a zero or negative return,
        /// or an invalid state, gives false.
        /// </summary>
        public bool DeleteAnnotation(string id)
        {
            if (!stateValid)
            {
                return false;
            }

            int ret = this.annotate.ext_libannotate_deleteAnnotation(state, id);

            return ret > 0;
        }

        /// <summary>
        /// Builds a zero-terminated array of UTF-8 ids with the library's allocator, passes it to
        /// the library and returns its result, or -1 when the state is invalid. For ids ["a", "b"]
        /// the array is [pa, pb, 0]. In finally every string and then the array are released with
        /// ext_libannotate_free. Unfilled slots start as zero, so a throw part-way through frees
        /// only what was allocated.
        /// </summary>
        public int SetAnnotationOrder(IList<string> annotationIds)
        {
            if (!stateValid)
            {
                return -1;
            }

            IntPtr ptr = IntPtr.Zero;
            IntPtr[] strings = new IntPtr[annotationIds.Count + 1];

            try
            {
                var idx = 0;
                foreach (string id in annotationIds)
                {
                    // A null or empty id gives a zero entry, because Utf8IntPtrFromString returns
                    // zero for those.
                    strings[idx++] = Utf8IntPtrFromString(id);
                }

                strings[idx] = IntPtr.Zero;
                ptr = IntPtrArrayToIntPtr(strings);

                int ret = this.annotate.ext_libannotate_setAnnotationOrder(state, ptr);
                return ret;
            }
            finally
            {
                this.loggerFacade.LogWithExtra(
                    message: "ext_libannotate_free",
                    parameters: new Dictionary<string, string>
                    {
                        { "Method", "SetAnnotationOrder" },
                        { "IsOnMainThread", MainThread.IsMainThread.ToString() }
                    });

                foreach (var s in strings)
                {
                    if (!IntPtr.Zero.Equals(s))
                    {
                        annotate.ext_libannotate_free(s);
                    }
                }

                if (!IntPtr.Zero.Equals(ptr))
                {
                    this.annotate.ext_libannotate_free(ptr);
                }
            }
        }

        /// <summary>
        /// Asks the library for the pending-update request to send to the server, passing resync
        /// through unchanged. The native string is copied and then freed; the result is an empty
        /// string when the state is invalid.
        /// </summary>
        private string GetAnnotationRequest(bool resync)
        {
            if (!stateValid)
            {
                return string.Empty;
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = annotate.ext_libannotate_getServerUpdateRequest(state, resync);
                string result = UnsafeUtils.StringFromNativeUTF8(ptr);
                return result;
            }
            finally
            {
                this.loggerFacade.LogWithExtra(
                    message: "ext_libannotate_free",
                    parameters: new Dictionary<string, string>
                    {
                        {"Method", "GetAnnotationRequest"},
                        {"IsOnMainThread", MainThread.IsMainThread.ToString()}
                    });

                if (!IntPtr.Zero.Equals(ptr))
                {
                    this.annotate.ext_libannotate_free(ptr);
                }
            }
        }

        /// <summary>
        /// Copies the server reply into an unmanaged UTF-8 buffer, lets the library apply it, and
        /// marshals the returned annotation list against all loaded documents.
        /// MarshallAnnotationResults frees that list, while the input buffer is freed here.
        /// </summary>
        private IList<MarshalledAnnotationResult> GetServerUpdateResponse(string response)
        {
            if (!stateValid)
            {
                return new List<MarshalledAnnotationResult>();
            }

            IntPtr inPtr = UnsafeUtils.Utf8IntPtrFromString(response);
            try
            {
                IntPtr initialPointer = annotate.ext_libannotate_serverUpdateResponse(state, inPtr);
                List<IDocument> docs = this.documentService.Documents;

                return MarshallAnnotationResults(initialPointer, docs);
            }
            finally
            {
                if (!IntPtr.Zero.Equals(inPtr))
                {
                    Marshal.FreeHGlobal(inPtr);
                }
            }
        }

        private ObservableCollection<MarshalledAnnotationResult> GetFilteredAnnotations(string filterText, AnnotationCategory category, IList<IDocument> documents)
        {
            ObservableCollection<MarshalledAnnotationResult> filteredAnnotations = new ObservableCollection<MarshalledAnnotationResult>();

            if (!stateValid)
            {
                return filteredAnnotations;
            }

            string code = null;
            string rev = null;

            // With exactly one document the query is narrowed to its code and revision. With none
            // or several, both stay null and the library query is not restricted by manual, but
            // MarshallAnnotationResults still limits results to the given documents.
            if (documents.Count() == 1)
            {
                IDocument d = documents.First();
                code = d.Code;
                rev = d.RevisionId;
            }

            // The category is passed by its Index and filterText as given.
            IntPtr initialPointer = annotate.ext_libannotate_loadAnnotations(state, null, code, rev, null, category.Index, filterText);
            List<MarshalledAnnotationResult> marshalledAnnotations = MarshallAnnotationResults(initialPointer, documents);

            foreach (MarshalledAnnotationResult ma in marshalledAnnotations.ToList())
            {
                // Results whose manual code is the literal DELETED are left out.
                if (!"DELETED".Equals(ma.ManualCode))
                {
                    filteredAnnotations.Add(ma);
                }
            }

            return filteredAnnotations;
        }

        /// <summary>
        /// Loads annotations of every category and keeps those matching a loaded document, again
        /// leaving out the DELETED manual code.
        /// </summary>
        private ObservableCollection<MarshalledAnnotationResult> GetAllAnnotations()
        {
            ObservableCollection<MarshalledAnnotationResult> filteredAnnotations = new ObservableCollection<MarshalledAnnotationResult>();

            if (!stateValid)
            {
                return filteredAnnotations;
            }

            List<IDocument> docs = documentService.Documents;
            IntPtr initialPointer = annotate.ext_libannotate_loadAnnotations(state, null, null, null, null, AnnotationCategory.ANY.Index, null);
            List<MarshalledAnnotationResult> marshalledAnnotations = MarshallAnnotationResults(initialPointer, docs);

            foreach (MarshalledAnnotationResult ma in marshalledAnnotations)
            {
                if (!"DELETED".Equals(ma.ManualCode))
                {
                    filteredAnnotations.Add(ma);
                }
            }

            return filteredAnnotations;
        }

        /// <summary>
        /// Walks the native linked list from initialPointer, copying each node into a managed
        /// Annotation_result and following Next until a zero pointer. A node is kept only if its
        /// manual code and resolved revision form a key found among the documents. For example, a
        /// document with Code A and RevisionId 3 maps to "A-3" and matches a node with ManualCode A
        /// and ResolvedRevision 3. The whole list is freed in finally, even when marshalling
        /// throws.
        /// </summary>
        private List<MarshalledAnnotationResult> MarshallAnnotationResults(IntPtr initialPointer, IList<IDocument> documents)
        {
            if (!stateValid)
            {
                return new List<MarshalledAnnotationResult>();
            }

            var annDocumentMap = this.MapDocuments(documents);

            var marshalledAnnotations = new List<MarshalledAnnotationResult>();
            try
            {
                Annotation_result c_result;
                IntPtr current = initialPointer;

                while (!IntPtr.Zero.Equals(current))
                {
                    c_result = Marshal.PtrToStructure<Annotation_result>(current);

                    string mapKey = this.GetMapKey(c_result);
                    if (annDocumentMap.ContainsKey(mapKey))
                    {
                        IDocument doc = annDocumentMap[this.GetMapKey(c_result)];
                        var ma = new MarshalledAnnotationResult(c_result, doc);
                        marshalledAnnotations.Add(ma);
                    }

                    current = c_result.Next;
                }
            }
            finally
            {
                this.annotate.ext_libannotate_freeAnnotationList(state, initialPointer);
            }

            return marshalledAnnotations;
        }

        /// <summary>
        /// Skips branding documents and empty keys. When two documents share a code and revision,
        /// the first one wins. A document whose key cannot be built is logged and skipped rather
        /// than stopping the map.
        /// </summary>
        private Dictionary<string, IDocument> MapDocuments(IList<IDocument> documents)
        {
            Dictionary<string, IDocument> result = new Dictionary<string, IDocument>();

            foreach (IDocument doc in documents)
            {
                if (doc.IsBranding())
                {
                    continue;
                }

                try
                {
                    string mapKey = this.GetMapKey(doc);
                    if (!string.IsNullOrEmpty(mapKey))
                    {
                        if (!result.ContainsKey(mapKey))
                        {
                            result.Add(mapKey, doc);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.loggerFacade.LogException(e, "Failed to add document to map");
                }
            }

            return result;
        }

        /// <summary>
        /// A null document gives an empty key, which MapDocuments ignores; otherwise the code and
        /// revision are joined by a hyphen.
        /// </summary>
        private string GetMapKey(IDocument document)
        {
            if (document != null)
            {
                return document.Code + "-" + document.RevisionId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the same code-revision key from a native node so it can be looked up in the
        /// document map.
        /// </summary>
        private string GetMapKey(Annotation_result result)
        {
            return UnsafeUtils.StringFromNativeUTF8(result.ManualCode) + "-" + UnsafeUtils.StringFromNativeUTF8(result.ResolvedRevision);
        }

        /// <summary>
        /// Allocates with the library's malloc, copies the UTF-8 bytes and writes a zero byte after
        /// them. For example, "é" is 2 bytes, so 3 bytes are allocated and byte 2 is 0. Null or
        /// empty input gives a zero pointer and allocates nothing.
        /// </summary>
        private IntPtr Utf8IntPtrFromString(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                byte[] array = Encoding.UTF8.GetBytes(str);
                IntPtr ptr = annotate.ext_libannotate_malloc(array.Length + 1);
                Marshal.Copy(array, 0, ptr, array.Length);
                Marshal.WriteByte(ptr, array.Length, 0);
                return ptr;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Copies the pointer values, not what they point to, into a block from the library's
        /// malloc. With 8-byte pointers an array of 3 takes 24 bytes, written at offsets 0, 8 and
        /// 16.
        /// </summary>
        private IntPtr IntPtrArrayToIntPtr(IntPtr[] array)
        {
            var sizeOfVoidP = Marshal.SizeOf(typeof(IntPtr));
            var intPtr = this.annotate.ext_libannotate_malloc(sizeOfVoidP * array.Length);
            for (var i = 0; i < array.Length; ++i)
            {
                Marshal.WriteIntPtr(intPtr, i * sizeOfVoidP, array[i]);
            }

            return intPtr;
        }
    }
}
