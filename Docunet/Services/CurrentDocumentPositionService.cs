/*
 * Keeps the reader's current position (active tab, document, anchor and file name) and runs
 * navigation requests against a page displayer set through SetPageDisplayer. Most navigation
 * methods share one pattern: JoinQueueToDisplay cancels any request still waiting, the method
 * waits on a one-slot semaphore with a timeout, SaveCurrentLocation snapshots the position, and
 * the position properties and tab history are updated before the displayer is asked to show the
 * page. A successful display updates the tab title and releases the semaphore. A failed display
 * releases it and calls RestoreLastLocation, which puts the snapshot back and then reopens the
 * saved tab or falls back to the branding document. History entries carrying a search phrase take
 * a separate path that highlights through IDocunetWebViewService and does not use the semaphore.
 */
using Docunet.Constants;
using Docunet.Extensions;
using Docunet.Model.AppData.Layout;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Services.Extras;
using Prism;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Unity;
using Dordetro.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Docunet.Services
{
    /// <summary>
    /// Inherits BindableBase so that the position properties raise PropertyChanged through
    /// SetProperty, which skips the notification when the new value equals the old one.
    /// </summary>
    public class CurrentDocumentPositionService : BindableBase, ICurrentDocumentPositionService
    {
        private readonly ILoggingService loggingService;
        private readonly ITabService tabService;
        private readonly IDocumentService documentService;
        private readonly IManualService manualService;

        /// <summary>
        /// Lets one page display run at a time; each guarded method waits on it with
        /// DocunetConstants.PAGEDISPLAYTIMEOUT and must release it on every path that follows a
        /// successful wait.
        /// </summary>
        private readonly SemaphoreSlim displayControl;

        private Tab currentActiveTab = null;

        private IDocument currentDocument = null;
        /// <summary>
        /// Backing field of CurrentAnchor; UserFollowsSearch and UserOpensDocument read it
        /// directly, so they see whatever CurrentAnchor holds at that moment.
        /// </summary>
        private string anchor = null;
        private string fileName = null;

        /// <summary>
        /// Snapshot written by SaveCurrentLocation and read back by RestoreLastLocation; each new
        /// snapshot overwrites the previous one, so only one step back is kept.
        /// </summary>
        private string lastAnchor = null;
        private string lastFileName = null;
        private IDocument lastDocument = null;
        private Tab lastTab = null;

        /// <summary>
        /// Number of requests between JoinQueueToDisplay and LeaveQueueToDisplay; it is read only
        /// by the debug log entries.
        /// </summary>
        private int requestsInQueue = 0;

        /// <summary>
        /// Set while OpenBrandingDocumentInCurrentTab runs its own RestoreLastLocation, so a second
        /// branding failure inside that restore does not start yet another restore.
        /// </summary>
        private bool restoringAfterBrandingFailure = false;

        /// <summary>
        /// Source belonging to the most recent queued request; JoinQueueToDisplay cancels it and
        /// replaces it when a newer request arrives.
        /// </summary>
        private CancellationTokenSource cancelTakenSource = null;

        /// <summary>
        /// Every token handed out by JoinQueueToDisplay is appended here.
        /// </summary>
        private readonly List<CancellationToken> requests = new List<CancellationToken>();

        public CurrentDocumentPositionService(ILoggingService loggingService, ITabService tabService, IDocumentService documentService, IManualService manualService)
        {
            this.tabService = tabService;
            this.loggingService = loggingService;
            this.documentService = documentService;
            this.manualService = manualService;
            // Starts with one free slot, so the first display request enters at once and later
            // ones wait until ReleaseDisplayControl frees it.
            displayControl = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Raised by the CurrentActiveTab setter whenever a non-null tab is set, including when the
        /// same tab is set again.
        /// </summary>
        public event TabActivated TabActivated;

        /// <summary>
        /// Raised with the tab's current history entry after a successful reopen, history
        /// navigation or branding display, and after UpdateAnchorOnCurrentPosition.
        /// </summary>
        public event UpdateTOC UpdateTOCPosition;

        /// <summary>
        /// Raised by the CurrentDocument setter, and only for a non-null document whose Code or
        /// RevisionId differs from the previous one.
        /// </summary>
        public event DocumentChanged DocumentChanged;

        /// <summary>
        /// Raised once the position properties are set and before the page is shown, and by
        /// CreateTabHistory after each new history entry.
        /// </summary>
        public event EventHandler CurrentTabPositionChanged;

        /// <summary>
        /// Set by SaveCurrentLocation to the position that was current just before the latest
        /// guarded navigation began.
        /// </summary>
        public PositionInformation PreviousLocation { get; private set; }

        public Tab CurrentActiveTab
        {
            get
            {
                return currentActiveTab;
            }
            private set
            {
                // The outgoing tab is deactivated first even when value is the same tab; the code
                // below then marks it active again.
                if (currentActiveTab != null)
                {
                    currentActiveTab.IsActive = false;
                }

                // The lock covers only the field assignment; the IsActive updates and the event
                // run outside it.
                lock (this)
                {
                    SetProperty(ref currentActiveTab, value);
                }

                // A null value leaves no tab active and raises no TabActivated.
                if (CurrentActiveTab != null)
                {
                    CurrentActiveTab.IsActive = true;

                    TabActivated?.Invoke(this, new TabEventArgs(CurrentActiveTab));
                }
            }
        }

        public IDocument CurrentDocument
        {
            get
            {
                return currentDocument;
            }
            private set
            {
                bool docChanged = false;

                lock (this)
                {
                    // Example: current Code A revision 2 and new Code A revision 3 gives true; the
                    // same Code and RevisionId gives false even for another object; a null value
                    // gives false.
                    docChanged = (value != null) && (currentDocument == null || currentDocument.Code != value.Code || currentDocument.RevisionId != value.RevisionId);

                    SetProperty(ref currentDocument, value);
                }

                // Raised outside the lock, after the field already holds the new document.
                if (docChanged)
                {
                    DocumentChanged?.Invoke(this, new DocumentChangedArgs(currentDocument));
                }
            }
        }

        public string CurrentAnchor
        {
            get
            {
                return anchor;
            }
            // This setter is public, unlike those of the other position properties.
            set
            {
                lock (this)
                {
                    SetProperty(ref anchor, value);
                }
            }
        }

        public string CurrentFilename
        {
            get
            {
                return fileName;
            }
            private set
            {
                lock (this)
                {
                    SetProperty(ref fileName, value);
                }
            }
        }

        /// <summary>
        /// Null until SetPageDisplayer runs; CheckPageDisplayer gates the guarded navigation paths
        /// on it.
        /// </summary>
        private IPageDisplayer PageDisplayer { get; set; }

        /// <summary>
        /// Re-selects the active tab from tabService.Tabs by Id, so CurrentActiveTab refers to the
        /// instance the tab service now holds; nothing happens when no tab is active.
        /// </summary>
        public void ResetActiveTab()
        {
            if (CurrentActiveTab != null)
            {
                var tabs = tabService.Tabs;
                var tab = tabs.Where(t => t.Id == CurrentActiveTab.Id).FirstOrDefault();

                // If no tab with that Id remains, the first tab is taken; an empty tab list leaves
                // no tab active.
                CurrentActiveTab = tab ?? tabs.FirstOrDefault();
            }
        }

        /// <summary>
        /// Resets the position to nothing; DocumentChanged is not raised because the setter ignores
        /// null, and TabActivated is not raised for a null tab.
        /// </summary>
        public void ClearCurrentState()
        {
            CurrentActiveTab = null;
            CurrentAnchor = string.Empty;
            CurrentDocument = null;
            CurrentFilename = string.Empty;
        }

        /// <summary>
        /// Shows a saved TabHistory position in the given tab. Without a search phrase it goes
        /// through the queue and semaphore and restores the entry's saved state string; with one it
        /// asks IDocunetWebViewService to redraw the highlights and takes no semaphore.
        /// RestoreLastLocation calls this with allowRestoreAfterFailure false, so a second failure
        /// opens the branding document instead of calling this method again.
        /// </summary>
        public async Task<bool> ReopenDocumentAtCurrentPosition(Tab tabToReOpen, TabHistory lastKnownPosition, bool allowRestoreAfterFailure = true)
        {
            // Joining cancels the token of any request still waiting, in both branches below.
            var ct = JoinQueueToDisplay();
            // A null lastKnownPosition has no search phrase either, so it takes this branch and is
            // rejected further down.
            if (string.IsNullOrEmpty(lastKnownPosition?.SearchPhrase))
            {
                // The wait does not observe ct, so a superseded request still waits for its turn
                // or the timeout before it sees its cancellation.
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    // The queue is left as soon as the wait ends, cancelled or not, so
                    // requestsInQueue counts only requests still waiting.
                    LeaveQueueToDisplay();

                    // A newer request cancelled this one while it waited; it only frees the slot
                    // and lets the newer one run.
                    if (!ct.IsCancellationRequested)
                    {
                        loggingService.LogWithExtra("Reopen document at current position", new Dictionary<string, string>() { { "document", lastKnownPosition?.GetDocument()?.ToString() } }, Category.Info, Priority.Medium);

                        // Both invalid-position cases show the fail message, free the slot, remove
                        // the tab that was to be reopened and return false without any restore.
                        if (lastKnownPosition == null)
                        {
                            loggingService.Log("Failed to reopen document", Category.Warn, Priority.Medium);

                            if (PageDisplayer != null)
                            {
                                await PageDisplayer.DisplayPageFailMessage();
                            }
                            ReleaseDisplayControl();

                            tabService.RemoveTab(tabToReOpen);

                            return false;
                        }

                        if (lastKnownPosition.GetDocument() == null)
                        {
                            loggingService.Log("Failed to reopen null document", Category.Warn, Priority.Medium);

                            if (PageDisplayer != null)
                            {
                                await PageDisplayer.DisplayPageFailMessage();
                            }
                            ReleaseDisplayControl();

                            tabService.RemoveTab(tabToReOpen);

                            return false;
                        }

                        // Snapshot taken before any position property changes, so a failed display
                        // can go back to it.
                        SaveCurrentLocation();

                        // Without a displayer nothing is changed, and control falls through to
                        // release and restore.
                        if (CheckPageDisplayer())
                        {
                            CurrentActiveTab = tabToReOpen;
                            CurrentAnchor = lastKnownPosition.Anchor;
                            CurrentDocument = lastKnownPosition.GetDocument();
                            CurrentFilename = lastKnownPosition.Filename;

                            CurrentTabPositionChanged?.Invoke(this, new EventArgs());

                            // The entry's saved state string is passed so the displayer can bring
                            // back the view stored with the history entry.
                            var result = await PageDisplayer.DisplayPageAndRestoreStateAsync(lastKnownPosition.GetDocument(), lastKnownPosition.Filename, lastKnownPosition.Anchor, lastKnownPosition.State, false);
                            if (result)
                            {
                                UpdateTabTitleForCurrentDocument();
                                tabService.UpdateTabLastActve(CurrentActiveTab);

                                UpdateTOCPosition?.Invoke(this, new UpdateTOCArgs(CurrentActiveTab.CurrentPosition as TabHistory));
                                ReleaseDisplayControl();

                                return true;
                            }
                        }
                        // The slot must be free before RestoreLastLocation, which can wait on it
                        // again through this method or a branding opener; releasing it afterwards
                        // would stall that wait until the timeout.
                        ReleaseDisplayControl();

                        // Failure chain: with allowRestoreAfterFailure true the restore reopens
                        // the saved tab passing false; if that reopen also fails,
                        // RestoreLastLocation(false, false) opens the branding document in the
                        // current tab instead of reopening again.
                        await RestoreLastLocation(false, allowRestoreAfterFailure);
                    }
                    else
                    {
                        loggingService.LogWithExtra("Reopen document at current position cancelled", new Dictionary<string, string>() { { "document", lastKnownPosition?.GetDocument()?.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    // On timeout the slot was never taken, so nothing is released; only the
                    // timeout message is shown.
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }

                // Timeout, cancellation and a failure followed by a restore all end here with
                // true; only the two invalid-position cases return false in this branch.
                return true;
            }
            else
            {
                // lastKnownPosition is non-null here because it carries a search phrase; the tab's
                // position is set straight from the history entry without the queue wait or
                // semaphore.
                loggingService.LogWithExtra("reopening tab position with search data", new Dictionary<string, string>() { { "document", lastKnownPosition.GetDocument().ToString() } }, Category.Info, Priority.Medium);
                
                SaveCurrentLocation();

                CurrentActiveTab = tabToReOpen;
                // Makes this existing history entry the tab's current position instead of adding a
                // new one.
                CurrentActiveTab.SetHistoricPostionToCurrent(lastKnownPosition);

                // The web view service is resolved from the Prism container at call time, not
                // taken from the constructor.
                var pageService = PrismApplicationBase.Current.Container.Resolve<IDocunetWebViewService>();
                var result = await pageService.HighlightPageWithSearchData(lastKnownPosition.GetDocument(), lastKnownPosition.PageIndex, lastKnownPosition.Anchor, lastKnownPosition.SearchPhrase, lastKnownPosition.ExactPhrase, lastKnownPosition.State);
                
                if (result)
                {
                    loggingService.Log("Successfully shown highlighted search in page", Category.Info, Priority.High);

                    tabService.UpdateTabLastActve(CurrentActiveTab);
                    UpdateTabTitleForCurrentDocument();
                    tabService.SaveTab(CurrentActiveTab);
                    return true;
                }
                loggingService.Log("Failed to show search highlights", Category.Warn, Priority.High);
                // Restoring with allowRestoreAfterFailure false sends a failure to the branding
                // document in the current tab whenever a saved tab exists.
                await RestoreLastLocation(false, false);
            }
            
            return false;

        }

        /// <summary>
        /// Same as UserFollowsLink but adds no history entry and does not save the current location
        /// first; its callers save it and restore it when this returns false.
        /// </summary>
        public async Task<bool> UserFollowsLinkDoNotCreateHistory(IDocument document, string fileName, string anchor, string state = "")
        {
            // Nothing in this method sets badAnchor, so the displayer always receives false.
            var badAnchor = false;

            var ct = JoinQueueToDisplay();
            if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
            {
                LeaveQueueToDisplay();

                if (!ct.IsCancellationRequested)
                {
                    loggingService.LogWithExtra("follow link", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                    if (CheckPageDisplayer())
                    {
                        // Must run before CurrentDocument is replaced, since it compares the
                        // incoming document with the current one.
                        CheckIfRevisionNoticesLabelShouldBeReset(document);
                        CurrentAnchor = anchor;
                        CurrentDocument = document;
                        CurrentFilename = fileName;

                        // Creates a tab only when none is active, so a link can be followed before
                        // any tab exists.
                        CheckTabAndCreateIfNeeded();

                        CurrentTabPositionChanged?.Invoke(this, new EventArgs());

                        bool result;
                        // An empty state shows the page fresh; a non-empty one is handed to the
                        // displayer to restore the saved view.
                        if (string.IsNullOrEmpty(state))
                        {
                            result = await PageDisplayer.DisplayPageAsync(document, fileName, anchor, true, badAnchor);
                        }
                        else
                        {
                            result = await PageDisplayer.DisplayPageAndRestoreStateAsync(document, fileName, anchor, state, badAnchor);
                        }

                        if (result == true)
                        {
                            UpdateTabTitleForCurrentDocument();
                            ReleaseDisplayControl();
                            return true;
                        }
                    }

                    ReleaseDisplayControl();
                }
                else
                {
                    loggingService.LogWithExtra("follow link cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                    ReleaseDisplayControl();
                }
            }
            else
            {
                LeaveQueueToDisplay();
                if (PageDisplayer != null)
                {
                    await PageDisplayer.DisplayPageTimeoutMessage();
                }
            }

            return false;
        }

        /// <summary>
        /// Follows a link in the active tab, creating one if needed, adds a history entry and
        /// clears the tab's selected search item. An empty fileName lets the document service
        /// choose the file and anchor. Any failure after the slot is taken restores the position
        /// saved on entry.
        /// </summary>
        public async Task<bool> UserFollowsLink(IDocument document, string fileName, string anchor, string state = "")
        {
            var badAnchor = false;

            var ct = JoinQueueToDisplay();
            if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
            {
                LeaveQueueToDisplay();

                if (!ct.IsCancellationRequested)
                {
                    loggingService.LogWithExtra("follow link", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                    SaveCurrentLocation();

                    if (CheckPageDisplayer())
                    {
                        // Only an empty string triggers the lookup; a null fileName is passed on
                        // unchanged.
                        if (fileName == string.Empty)
                        {
                            // AnchorNotFound from the lookup is carried to the displayer as
                            // badAnchor.
                            var result = await documentService.GetIntialAnchorAndFileForDocument(document, anchor);

                            fileName = result.FileName;
                            anchor = result.Anchor;
                            badAnchor = result.AnchorNotFound;
                        }

                        CheckIfRevisionNoticesLabelShouldBeReset(document);
                        CurrentAnchor = anchor;
                        CurrentDocument = document;
                        CurrentFilename = fileName;

                        CheckTabAndCreateIfNeeded();

                        // Adds a history entry built from the position just set and raises
                        // CurrentTabPositionChanged.
                        CreateTabHistory();
                        // Following a plain link drops any search result the tab had selected.
                        CurrentActiveTab.SelectedSearchItem = null;

                        bool displayed;
                        if (string.IsNullOrEmpty(state))
                        {
                            displayed = await PageDisplayer.DisplayPageAsync(document, fileName, anchor, true, badAnchor);
                        }
                        else
                        {
                            displayed = await PageDisplayer.DisplayPageAndRestoreStateAsync(document, fileName, anchor, state, badAnchor);
                        }

                        if (displayed == true)
                        {
                            UpdateTabTitleForCurrentDocument();
                            ReleaseDisplayControl();
                            return true;
                        }
                    }

                    ReleaseDisplayControl();

                    await RestoreLastLocation();
                }
                else
                {
                    loggingService.LogWithExtra("follow link cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                    ReleaseDisplayControl();
                }
            }
            else
            {
                LeaveQueueToDisplay();
                if (PageDisplayer != null)
                {
                    await PageDisplayer.DisplayPageTimeoutMessage();
                }
            }

            return false;

        }

        /// <summary>
        /// Opens a search hit in the active tab: the position records the hit's
        /// TableOfContentsIdentifier as anchor and originalFileName as file, while the page itself
        /// is loaded from fileName. The new history entry is tagged with the search phrase, so
        /// UserNavigatesHistory later takes its highlight branch for it.
        /// </summary>
        public async Task<bool> UserFollowsSearch(MarshalledSearchResult searchResult, string fileName, string originalFileName, string searchPhrase, bool exactPhrase, string state = "")
        {
            var badAnchor = false;

            var ct = JoinQueueToDisplay();
            if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
            {
                LeaveQueueToDisplay();

                if (!ct.IsCancellationRequested)
                {
                    loggingService.LogWithExtra("follows search", new Dictionary<string, string>() { { "document", searchResult.ReferencedDocument.ToString() } }, Category.Info, Priority.Medium);
                    SaveCurrentLocation();

                    if (CheckPageDisplayer())
                    {
                        CheckIfRevisionNoticesLabelShouldBeReset(searchResult.ReferencedDocument);
                        CurrentAnchor = searchResult.TableOfContentsIdentifier;
                        CurrentDocument = searchResult.ReferencedDocument;
                        // This name, not fileName, goes into the history entry, after
                        // CreateTabHistory strips any _search from it.
                        CurrentFilename = originalFileName;

                        CheckTabAndCreateIfNeeded();

                        CreateTabHistory();
                        // Must follow CreateTabHistory, since it writes to the tab's current
                        // history entry and saves it.
                        AddSearchInformationToTabHistory(searchPhrase, exactPhrase);

                        // The hit is stored on the tab, whereas the plain link and open methods
                        // clear this property.
                        CurrentActiveTab.SelectedSearchItem = searchResult;

                        bool result;
                        if (string.IsNullOrEmpty(state))
                        {
                            // anchor is the field set above to the TableOfContentsIdentifier, not
                            // a parameter of this method.
                            result = await PageDisplayer.DisplayPageAsync(searchResult.ReferencedDocument, fileName, anchor, true, badAnchor);
                        }
                        else
                        {
                            result = await PageDisplayer.DisplayPageAndRestoreStateAsync(searchResult.ReferencedDocument, fileName, anchor, state, badAnchor);
                        }

                        if (result == true)
                        {
                            UpdateTabTitleForCurrentDocument();
                            ReleaseDisplayControl();
                            return true;
                        }
                    }
                    ReleaseDisplayControl();

                    await RestoreLastLocation();
                }
                else
                {
                    loggingService.LogWithExtra("follow search cancelled", new Dictionary<string, string>() { { "document", searchResult.ReferencedDocument.ToString() } }, Category.Info, Priority.Medium);
                    ReleaseDisplayControl();
                }
            }
            else
            {
                LeaveQueueToDisplay();
                if (PageDisplayer != null)
                {
                    await PageDisplayer.DisplayPageTimeoutMessage();
                }
            }

            return false;
        }

        /// <summary>
        /// Same flow as UserFollowsSearch but in a tab created for it. A
        /// TabService.TooManyTabsException from CreateNewTab is turned by the catch below into the
        /// too-many-tabs message.
        /// </summary>
        public async Task<bool> UserFollowsSearchInNewTab(MarshalledSearchResult searchResult, string fileName, string originalFileName, string searchPhrase, bool exactPhrase)
        {
            try
            {
                var badAnchor = false;

                loggingService.LogWithExtra("Follow search in new tab", new Dictionary<string, string>() { { "document", searchResult.ReferencedDocument.ToString() } }, Category.Info, Priority.Medium);

                var ct = JoinQueueToDisplay();
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {
                            // Setting the new tab deactivates the previous one and raises
                            // TabActivated before anything is shown.
                            CurrentActiveTab = tabService.CreateNewTab(false);

                            CheckIfRevisionNoticesLabelShouldBeReset(searchResult.ReferencedDocument);
                            CurrentAnchor = searchResult.TableOfContentsIdentifier;
                            CurrentDocument = searchResult.ReferencedDocument;
                            CurrentFilename = originalFileName;

                            CreateTabHistory();

                            AddSearchInformationToTabHistory(searchPhrase, exactPhrase);

                            // Unlike UserFollowsSearch, no saved state is restored here and the
                            // tab's selected search item is not set.
                            var result = await PageDisplayer.DisplayPageAsync(CurrentDocument, fileName, CurrentAnchor, true, badAnchor);
                            if (result == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                ReleaseDisplayControl();
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // A cancelled request frees the slot and returns at once, without any
                        // restore.
                        loggingService.LogWithExtra("Follow link in new tab cancelled", new Dictionary<string, string>() { { "document", searchResult.ReferencedDocument.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                        return false;
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                    return false;
                }

                // Reached only on a failed display, while the semaphore is still held.
                ReleaseDisplayControl();

                await RestoreLastLocation();
            }
            catch (TabService.TooManyTabsException ex)
            {
                loggingService.LogException(ex, "UserFollowsLinkInNewTab failed too many tabs");
                ReleaseDisplayControl();
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "UserFollowsLinkInNewTab failed");
                ReleaseDisplayControl();
                await RestoreLastLocation();
            }

            return false;
        }

        /// <summary>
        /// Follows a link in a tab created for it. An empty fileName is resolved by the document
        /// service only after the tab exists, so on a failed display RestoreLastLocation finds a
        /// current tab that differs from the saved one and removes it, provided a tab was active
        /// before.
        /// </summary>
        public async Task<bool> UserFollowsLinkInNewTab(IDocument document, string fileName, string anchor)
        {
            try
            {
                var badAnchor = false;

                loggingService.LogWithExtra("Follow link in new tab", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                var ct = JoinQueueToDisplay();
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {
                            CurrentActiveTab = tabService.CreateNewTab(false);

                            if (fileName == string.Empty)
                            {
                                var result = await documentService.GetIntialAnchorAndFileForDocument(document, anchor);

                                fileName = result.FileName;
                                anchor = result.Anchor;
                                badAnchor = result.AnchorNotFound;
                            }

                            CheckIfRevisionNoticesLabelShouldBeReset(document);
                            CurrentAnchor = anchor;
                            CurrentDocument = document;
                            CurrentFilename = fileName;

                            CreateTabHistory();

                            
                            var result2 = await PageDisplayer.DisplayPageAsync(document, fileName, anchor, true, badAnchor);

                            if (result2 == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                ReleaseDisplayControl();
                                return true;
                            }
                        }
                    }
                    else
                    {
                        loggingService.LogWithExtra("Follow link in new tab cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                        return false;
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                    return false;
                }

                ReleaseDisplayControl();

                await RestoreLastLocation();
            }
            catch (TabService.TooManyTabsException ex)
            {
                loggingService.LogException(ex, "UserFollowsLinkInNewTab failed");
                ReleaseDisplayControl();
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserFollowsLinkInNewTab failed");
                await RestoreLastLocation();

            }

            return false;

        }


        /// <summary>
        /// Moves the active tab to one of its own history entries without adding a new entry. Plain
        /// entries go through the queue and restore the saved view; entries with a search phrase
        /// redraw their highlights through IDocunetWebViewService without the semaphore.
        /// </summary>
        public async Task<bool> UserNavigatesHistory(TabHistory historicLocation)
        {
            if (string.IsNullOrEmpty(historicLocation.SearchPhrase))
            {
                var ct = JoinQueueToDisplay();
                loggingService.LogWithExtra("Navigate History", new Dictionary<string, string>() { { "document", historicLocation.GetDocument().ToString() } }, Category.Info, Priority.Medium);

                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();
                        if (CheckPageDisplayer())
                        {
                            CheckIfRevisionNoticesLabelShouldBeReset(historicLocation.GetDocument());
                            CurrentAnchor = historicLocation.Anchor;
                            CurrentDocument = historicLocation.GetDocument();
                            CurrentFilename = historicLocation.Filename;

                            // The chosen entry becomes the tab's current position;
                            // CurrentActiveTab is used as it is, since no tab is created here.
                            tabService.SetHistoricPostionToCurrent(CurrentActiveTab, historicLocation);

                            CurrentTabPositionChanged?.Invoke(this, new EventArgs());

                            // The entry's state string is handed back to the displayer, and
                            // badAnchor is passed as false.
                            var result = await PageDisplayer.DisplayPageAndRestoreStateAsync(historicLocation.GetDocument(), historicLocation.Filename, historicLocation.Anchor, historicLocation.State, false);

                            if (result == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                UpdateTOCPosition?.Invoke(this, new UpdateTOCArgs(CurrentActiveTab.CurrentPosition as TabHistory));
                                ReleaseDisplayControl();
                                return true;
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("Navigate History cancelled", new Dictionary<string, string>() { { "document", historicLocation.GetDocument().ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }

                return false;
            }
            else
            {
                // This branch changes only the tab's position; CurrentDocument, CurrentAnchor and
                // CurrentFilename keep their previous values, and the title below is taken from
                // CurrentDocument.
                loggingService.LogWithExtra("Navigate History with search data", new Dictionary<string, string>() { { "document", historicLocation.GetDocument().ToString() } }, Category.Info, Priority.Medium);

                SaveCurrentLocation();
                CurrentActiveTab.SetHistoricPostionToCurrent(historicLocation);
                CurrentTabPositionChanged?.Invoke(this, new EventArgs());

                var pageService = PrismApplicationBase.Current.Container.Resolve<IDocunetWebViewService>();
                var result = await pageService.HighlightPageWithSearchData(historicLocation.GetDocument(), historicLocation.PageIndex, historicLocation.Anchor, historicLocation.SearchPhrase, historicLocation.ExactPhrase, historicLocation.State);

                if (result == true)
                {
                    UpdateTabTitleForCurrentDocument();
                    tabService.SaveTab(CurrentActiveTab);
                    return true;
                }
                // Restore runs with its defaults here, so it may reopen the saved tab at its
                // current history entry.
                await RestoreLastLocation();
            }
            
            return false;
        }

        /// <summary>
        /// Opens the branding document in a new tab titled Loading... until the page is shown, then
        /// fires the displayer's search filter event. RestoreLastLocation calls this when no tab
        /// was saved.
        /// </summary>
        public async Task<bool> OpenBrandingDocumentInNewTab()
        {
            try
            {
                var ct = JoinQueueToDisplay();
                loggingService.Log("open branding in new tab", Category.Info, Priority.Medium);
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();
                        if (CheckPageDisplayer())
                        {
                            CurrentActiveTab = tabService.CreateNewTab(false);
                            tabService.UpdateTabTitle(CurrentActiveTab, "Loading...");

                            // Polls every 50 ms with no limit until the document service returns
                            // the branding document, keeping the display slot held meanwhile.
                            var branding = documentService.GetBranding();
                            while (branding == null)
                            {
                                await Task.Delay(50);
                                branding = documentService.GetBranding();
                            }
                            CurrentDocument = branding;
                            // An empty anchor asks the document service for the document's
                            // starting file and anchor.
                            var result = await documentService.GetIntialAnchorAndFileForDocument(CurrentDocument, string.Empty);
                            CurrentAnchor = result.Anchor;
                            CurrentFilename = result.FileName;

                            CreateTabHistory();

                            var result2 = await PageDisplayer.DisplayPageAsync(CurrentDocument, result.FileName, result.Anchor, false, false);

                            if (result2 == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                UpdateTOCPosition?.Invoke(this, new UpdateTOCArgs(CurrentActiveTab.CurrentPosition as TabHistory));
                                ReleaseDisplayControl();
                                // The search filter event follows only a successful branding
                                // display and comes after the slot is freed.
                                PageDisplayer.FireSearchFilterEvent();

                                return true;
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.Log("open branding in new tab cancelled", Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "OpenBrandingDocumentInNewTab failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "OpenBrandingDocumentInNewTab failed");
                await RestoreLastLocation();
            }
            return false;
        }


        /// <summary>
        /// Opens a document at its starting position in the active tab, creating a tab if none
        /// exists, and adds a history entry with the selected search item cleared.
        /// </summary>
        public async Task<bool> UserOpensDocument(IDocument document)
        {
            try
            {
                loggingService.LogWithExtra("open document", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                var ct = JoinQueueToDisplay();
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();
                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {
                            // anchor is the field, so the lookup receives the anchor of the page
                            // being left together with the new document.
                            var anchorResult = await documentService.GetIntialAnchorAndFileForDocument(document, anchor);
                            CheckIfRevisionNoticesLabelShouldBeReset(document);
                            CurrentDocument = document;
                            CurrentAnchor = anchorResult.Anchor;
                            CurrentFilename = anchorResult.FileName;

                            CheckTabAndCreateIfNeeded();
                            CreateTabHistory();
                            CurrentActiveTab.SelectedSearchItem = null;

                            var result = await PageDisplayer.DisplayPageAsync(document, anchorResult.FileName, anchorResult.Anchor, false, false);

                            if (result == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                ReleaseDisplayControl();
                                return true;
                            }

                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("open document cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserFollowsLinkInNewTab failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserFollowsLinkInNewTab failed");
                await RestoreLastLocation();
            }

            return false;
        }


        /// <summary>
        /// sameDoc is computed before CurrentDocument is replaced and selects the in-document
        /// display path. A null CurrentDocument counts as a different document.
        /// </summary>
        public async Task<bool> UserOpensDocumentAtAnchor(IDocument document, string fileName, string anchor)
        {
            try
            {
                var badAnchor = false;

                loggingService.LogWithExtra("open doc at Anchor", new Dictionary<string, string>() { { "document", document.ToString() }, { "anchor", anchor }, { "filename", fileName } }, Category.Info, Priority.Medium);

                var ct = JoinQueueToDisplay();
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {
                            if (fileName == string.Empty)
                            {
                                var result = await documentService.GetIntialAnchorAndFileForDocument(document, anchor);
                                fileName = result.FileName;
                                anchor = result.Anchor;
                                badAnchor = result.AnchorNotFound;
                            }

                            var sameDoc = CurrentDocument != null && CurrentDocument.Equals(document);
                            CheckIfRevisionNoticesLabelShouldBeReset(document);
                            CurrentDocument = document;
                            CurrentAnchor = anchor;
                            CurrentFilename = fileName;

                            CheckTabAndCreateIfNeeded();
                            CreateTabHistory();

                            // Only the same-document path clears the selected search item; a
                            // different document keeps whatever the tab had selected.
                            if (sameDoc)
                            {
                                CurrentActiveTab.SelectedSearchItem = null;
                                var result2 = await PageDisplayer.DisplayPageInSameDocumentAsync(document, fileName, anchor, false, badAnchor);
                                if (result2 == true)
                                {
                                    UpdateTabTitleForCurrentDocument();
                                    ReleaseDisplayControl();
                                    return true;
                                }
                            }
                            else
                            {
                                var result3 = await PageDisplayer.DisplayPageAsync(document, fileName, anchor, false, badAnchor);
                                if (result3 == true)
                                {
                                    UpdateTabTitleForCurrentDocument();
                                    ReleaseDisplayControl();
                                    return true;
                                }
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("open doc at Anchor cancelled", new Dictionary<string, string>() { { "document", document.ToString() }, { "anchor", anchor }, { "filename", fileName } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensDocumentAtAnchor failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensDocumentAtAnchor failed");
                await RestoreLastLocation();
            }

            return false;
        }

        /// <summary>
        /// Opens a document at a given anchor in a new tab with no selected search item; an empty
        /// fileName is resolved after the tab is created.
        /// </summary>
        public async Task<bool> UserOpensDocumentAtAnchorInNewTab(IDocument document, string fileName, string anchor)
        {
            try
            {
                var badAnchor = false;

                var ct = JoinQueueToDisplay();
                loggingService.LogWithExtra("Open Doc at Anchor in new tab", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {
                            CurrentActiveTab = tabService.CreateNewTab(false);
                            CurrentActiveTab.SelectedSearchItem = null;

                            if (fileName == string.Empty)
                            {
                                var result = await documentService.GetIntialAnchorAndFileForDocument(document, anchor);
                                fileName = result.FileName;
                                anchor = result.Anchor;
                                badAnchor = result.AnchorNotFound;
                            }
                            CheckIfRevisionNoticesLabelShouldBeReset(document);
                            CurrentDocument = document;
                            CurrentAnchor = anchor;
                            CurrentFilename = fileName;

                            CreateTabHistory();

                            var result2 = await PageDisplayer.DisplayPageAsync(document, fileName, anchor, false, badAnchor);

                            if (result2 == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                ReleaseDisplayControl();
                                return true;
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("Open Doc at Anchor in new tab cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensDocumentAtAnchorInNewTab failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensDocumentAtAnchorInNewTab failed");
                await RestoreLastLocation();
            }

            return false;
        }

        /// <summary>
        /// Opens a document at its start in a new tab that carries the given TabData; the file and
        /// anchor always come from the document service.
        /// </summary>
        public async Task<bool> UserOpensLinkInNewTab(IDocument document, TabData tdi)
        {
            try
            {
                loggingService.LogWithExtra("open link in new tab", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                var ct = JoinQueueToDisplay();

                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {
                            CurrentActiveTab = tabService.CreateNewTab(false);
                            CurrentActiveTab.TabData = tdi;
                            // Runs after the new tab is active, so any label cleared is the new
                            // tab's.
                            CheckIfRevisionNoticesLabelShouldBeReset(document);

                            var result = await documentService.GetIntialAnchorAndFileForDocument(document, string.Empty);
                            CurrentDocument = document;
                            CurrentAnchor = result.Anchor;
                            CurrentFilename = result.FileName;

                            CreateTabHistory();

                            var result2 = await PageDisplayer.DisplayPageAsync(document, result.FileName, result.Anchor, true, false);

                            if (result2 == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                ReleaseDisplayControl();
                                return true;
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("open link in new tab cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensLinkInNewTab failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensLinkInNewTab failed");
                await RestoreLastLocation();
            }

            return false;
        }

        /// <summary>
        /// Opens a document at its start in a new tab. When the document service returns no file
        /// name, the new tab is removed, no history entry is made and the restore below runs.
        /// </summary>
        public async Task<bool> UserOpensDocumentInNewTab(IDocument document)
        {
            try
            {
                loggingService.LogWithExtra("Open Document in new tab", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                var ct = JoinQueueToDisplay();

                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {

                            CurrentActiveTab = tabService.CreateNewTab(false);

                            var result = await documentService.GetIntialAnchorAndFileForDocument(document, string.Empty);
                            CheckIfRevisionNoticesLabelShouldBeReset(document);
                            CurrentDocument = document;
                            CurrentAnchor = result.Anchor;
                            CurrentFilename = result.FileName;

                            if (!string.IsNullOrEmpty(CurrentFilename))
                            {
                                CreateTabHistory();

                                var result2 = await PageDisplayer.DisplayPageAsync(document, result.FileName, result.Anchor, false, false);

                                if (result2 == true)
                                {
                                    UpdateTabTitleForCurrentDocument();
                                    ReleaseDisplayControl();
                                    return true;
                                }
                            }
                            else
                            {
                                tabService.RemoveTab(CurrentActiveTab);
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("Open Document in new tab cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensDocumentInNewTab failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "UserOpensDocumentInNewTab failed");
                await RestoreLastLocation();
            }

            return false;
        }

        /// <summary>
        /// Adds a tab with one history entry but never shows it or touches the active tab, the
        /// semaphore or the request queue. The catch blocks do not release the semaphore, since it
        /// was not taken here.
        /// </summary>
        public async Task<bool> OpenDocumentWithOutShowingIt(IDocument document)
        {
            try
            {
                loggingService.LogWithExtra("Document Open with out showing", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                // The tab is created before the file lookup and removed again when no file name
                // comes back.
                var tab = tabService.CreateNewTab(false);

                var result = await documentService.GetIntialAnchorAndFileForDocument(document, string.Empty);
                var anchor = result.Anchor;
                var fileName = result.FileName;
                if (string.IsNullOrEmpty(fileName))
                {
                    loggingService.Log("No file information for document", Category.Warn, Priority.High);
                    tabService.RemoveTab(tab);
                    return false;
                }

                // The four-argument overload writes history for this tab without touching
                // CurrentActiveTab or the position properties, and raises no
                // CurrentTabPositionChanged.
                CreateTabHistory(tab, document, anchor, fileName);

                tabService.UpdateTabTitle(tab, document.TableTitle);
                return true;
            }
            catch (TabService.TooManyTabsException ex)
            {
                loggingService.LogException(ex, "OpenDocumentWithOutShowingIt failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                // Restore still runs although nothing was displayed here, so a failure can show
                // the fail message and reopen whatever position the last guarded navigation saved.
                loggingService.LogException(ex, "OpenDocumentWithOutShowingIt failed");
                await RestoreLastLocation();
            }


            return false;
        }

        /// <summary>
        /// Like UserOpensDocumentInNewTab but the tab comes from CreateNewTab(true), and there is
        /// no TooManyTabsException handler, so that exception takes the general path with the
        /// page-fail message and a reopen.
        /// </summary>
        public async Task<bool> MandatoryOpenDocumentInNewTab(IDocument document)
        {
            try
            {
                loggingService.LogWithExtra("Mandatory Document Open in new Tab", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                var ct = JoinQueueToDisplay();

                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {

                            CurrentActiveTab = tabService.CreateNewTab(true);

                            var result = await documentService.GetIntialAnchorAndFileForDocument(document, string.Empty);
                            CheckIfRevisionNoticesLabelShouldBeReset(document);
                            CurrentDocument = document;
                            CurrentAnchor = result.Anchor;
                            CurrentFilename = result.FileName;

                            if (!string.IsNullOrEmpty(CurrentFilename))
                            {
                                CreateTabHistory();

                                var result2 = await PageDisplayer.DisplayPageAsync(document, result.FileName, result.Anchor, false, false);

                                if (result2 == true)
                                {
                                    UpdateTabTitleForCurrentDocument();
                                    ReleaseDisplayControl();
                                    return true;
                                }
                            }
                            else
                            {
                                tabService.RemoveTab(CurrentActiveTab);
                            }
                        }
                        ReleaseDisplayControl();

                        await RestoreLastLocation();
                    }
                    else
                    {
                        loggingService.LogWithExtra("Mandatory Document Open in new Tab cancelled", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "MandatoryOpenDocumentInNewTab failed");
                ReleaseDisplayControl();
                await RestoreLastLocation();
            }

            return false;
        }

        /// <summary>
        /// Like OpenDocumentWithOutShowingIt but with CreateNewTab(true) and a single catch whose
        /// restore takes the page-fail path.
        /// </summary>
        public async Task<bool> MandatoryOpenDocumentWithOutShowingIt(IDocument document)
        {
            try
            {
                loggingService.LogWithExtra("Mandatory Document Open with out showing", new Dictionary<string, string>() { { "document", document.ToString() } }, Category.Info, Priority.Medium);

                var tab = tabService.CreateNewTab(true);

                var result = await documentService.GetIntialAnchorAndFileForDocument(document, string.Empty);
                var anchor = result.Anchor;
                var fileName = result.FileName;
                if (string.IsNullOrEmpty(fileName))
                {
                    loggingService.Log("No file information for document", Category.Warn, Priority.High);
                    tabService.RemoveTab(tab);
                    return false;
                }

                CreateTabHistory(tab, document, anchor, fileName);

                tabService.UpdateTabTitle(tab, document.TableTitle);
                return true;
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "MandatoryOpenDocumentWithOutShowingIt failed");
                await RestoreLastLocation();
            }


            return false;
        }

        /// <summary>
        /// Re-shows a tab's search hit: the tab becomes active, HandleSearchMoreSelected is given
        /// the hit when the results list reports index -1, and then the displayer selects it. No
        /// queue, semaphore or displayer check is used, so PageDisplayer must already be set.
        /// </summary>
        public async Task ReopenSearchResultsForTab(MarshalledSearchResult searchResult, Tab tab, IDocunetWebViewService webViewService)
        {
            CurrentActiveTab = tab;

            if (webViewService.SearchResults.GetSelectedItemIndex == -1)
            {
                await webViewService.HandleSearchMoreSelected(searchResult);
            }

            await PageDisplayer.SearchItemSelected(searchResult, tab);
        }

        /// <summary>
        /// Records an anchor reached inside the current page: CurrentAnchor and the tab's current
        /// history entry are updated, the entry and the tab are saved, then UpdateTOCPosition is
        /// raised. An active tab with a current position is required. Nothing is awaited, so the
        /// returned task is already complete.
        /// </summary>
        public async Task UpdateAnchorOnCurrentPosition(string anchor)
        {
            CurrentAnchor = anchor;
            CurrentActiveTab.CurrentPosition.Anchor = anchor;

            tabService.SaveHistory(CurrentActiveTab.CurrentPosition as TabHistory);
            tabService.SaveTab(CurrentActiveTab);

            UpdateTOCPosition?.Invoke(this, new UpdateTOCArgs(CurrentActiveTab.CurrentPosition as TabHistory));
        }

        /// <summary>
        /// Until this is called, the guarded navigations fail their displayer check and
        /// RestoreLastLocation only puts the saved tab back.
        /// </summary>
        public void SetPageDisplayer(IPageDisplayer pageDisplayer)
        {
            loggingService.Log("PageDisplayer changed", Category.Info, Priority.Medium);
            PageDisplayer = pageDisplayer;
        }

        public IPageDisplayer GetPageDisplayer()
        {
            return PageDisplayer;
        }

        /// <summary>
        /// Adds a history entry for the current position to the active tab and announces the
        /// change; callers set the position properties before calling it.
        /// </summary>
        private void CreateTabHistory()
        {
            CreateTabHistory(CurrentActiveTab, CurrentDocument, CurrentAnchor, CurrentFilename);
            CurrentTabPositionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Builds one history entry: the page table and page count are looked up with the file name
        /// as given, and only then is _search removed from the name that is stored. Example:
        /// ch2_search.htm is looked up as is and stored as ch2.htm. A null fileName throws at
        /// IndexOf.
        /// </summary>
        private void CreateTabHistory(Tab tab, IDocument forDocument, string anchor, string fileName)
        {
            PageTable pageIndex = manualService.GetIndexForPage(forDocument, fileName);
            long pageCount = manualService.GetPageCountForDocument(forDocument, fileName);
            long pageSequence = 0;
            string _search = "_search";
            var index = fileName.IndexOf(_search);
            if (index > -1)
            {
                // Replace removes every occurrence of _search, not only the one IndexOf found.
                fileName = fileName.Replace("_search", string.Empty);

            }
            // Without a page table the page sequence stays 0.
            if (pageIndex != null)
            {
                pageSequence = pageIndex.PageSequence;
            }

            tabService.AddHistoryToTab(tab, forDocument, fileName, anchor, pageCount, pageSequence, string.Empty);
        }

        /// <summary>
        /// Tags the tab's current history entry with the search phrase and exact-match flag, then
        /// saves the entry and the tab; with no current entry nothing happens.
        /// </summary>
        private void AddSearchInformationToTabHistory(string searchPhrase, bool exactPhrase)
        {
            var tabHistory = CurrentActiveTab.CurrentPosition;
            if (tabHistory != null)
            {
                tabHistory.SearchPhrase = searchPhrase;
                tabHistory.ExactPhrase = exactPhrase;

                tabService.SaveHistory(tabHistory as TabHistory);
                tabService.SaveTab(CurrentActiveTab);
            }
        }


        /// <summary>
        /// Returns false with a warning when no displayer is set; the guarded callers then skip the
        /// display and go on to free the slot.
        /// </summary>
        private bool CheckPageDisplayer()
        {
            if (PageDisplayer == null)
            {
                loggingService.Log("No page display for opening a document", Category.Warn, Priority.High);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Copies the current position and tab into the last* fields and PreviousLocation for
        /// RestoreLastLocation. Each guarded navigation except UserFollowsLinkDoNotCreateHistory
        /// calls this after its cancellation check and before changing any position property.
        /// </summary>
        private void SaveCurrentLocation()
        {
            lastAnchor = CurrentAnchor;
            lastDocument = CurrentDocument;
            lastFileName = CurrentFilename;

            lastTab = CurrentActiveTab;

            PreviousLocation = new PositionInformation(lastTab, lastDocument, lastAnchor, lastFileName);
        }

        /// <summary>
        /// Release is called only on paths that acquired the semaphore: with an initial count of 1
        /// and no maximum given, an extra Release raises the count instead of throwing, which would
        /// let two displays run at once afterwards; exceptions are only logged.
        /// </summary>
        private void ReleaseDisplayControl()
        {
            try
            {
                displayControl.Release();

            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "Unable to release display semaphore");
            }

        }

        /// <summary>
        /// Returns to the last snapshot after a failed navigation. With tooManyTabs only that
        /// message is shown. Otherwise the fail message is shown, a current tab other than the
        /// saved one is removed, and the saved tab is reopened at its current history entry, or
        /// with allowRestoreAfterFailure false the branding document opens in the current tab; with
        /// no saved tab the branding document opens in a new tab.
        /// </summary>
        private async Task RestoreLastLocation(bool tooManyTabs = false, bool allowRestoreAfterFailure = true)
        {
            // The properties are put back before any message or reopen, so a reopen that takes its
            // own snapshot records this restored position.
            CurrentAnchor = lastAnchor;
            CurrentDocument = lastDocument;
            CurrentFilename = lastFileName;

            loggingService.Log("Restoring Last Location", Category.Warn, Priority.High);
            if (PageDisplayer != null)
            {
                if (tooManyTabs)
                {
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayTooManyTabsMessage();
                    }
                }
                else
                {

                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageFailMessage();
                    }
                    if (lastTab != null)
                    {
                        // A current tab that differs from the saved one, such as a tab created by
                        // the failed call, is removed before the saved tab is reopened.
                        if (lastTab != CurrentActiveTab)
                        {
                            tabService.RemoveTab(CurrentActiveTab);
                        }

                        if (allowRestoreAfterFailure)
                        {
                            // Passing false means a failure of this reopen opens the branding
                            // document instead of restoring once more.
                            await ReopenDocumentAtCurrentPosition(lastTab, lastTab.CurrentPosition as TabHistory, false);
                        }
                        else
                        {
                            await OpenBrandingDocumentInCurrentTab();
                        }
                    }
                    else
                    {
                        // With no saved tab there is nothing to reopen, so the branding document
                        // is shown in a new tab.
                        await OpenBrandingDocumentInNewTab();
                    }
                }
            }
            else
            {
                // Without a displayer only the tab is put back; no message is shown and nothing is
                // reopened.
                CurrentActiveTab = lastTab;
            }
        }

        /// <summary>
        /// Loads the branding document into the active tab, adds a history entry for it, clears the
        /// selected search item and fires the search filter event on success. RestoreLastLocation
        /// uses it as the fallback when reopening is not allowed.
        /// </summary>
        private async Task<bool> OpenBrandingDocumentInCurrentTab()
        {
            try
            {
                var ct = JoinQueueToDisplay();
                loggingService.Log("open branding in current tab", Category.Info, Priority.Medium);
                if (await displayControl.WaitAsync(DocunetConstants.PAGEDISPLAYTIMEOUT))
                {
                    LeaveQueueToDisplay();

                    if (!ct.IsCancellationRequested)
                    {
                        SaveCurrentLocation();

                        if (CheckPageDisplayer())
                        {

                            // CurrentActiveTab is used as it is; no tab is created here.
                            tabService.UpdateTabTitle(CurrentActiveTab, "Loading...");

                            var branding = documentService.GetBranding();
                            while (branding == null)
                            {
                                await Task.Delay(50);
                                branding = documentService.GetBranding();
                            }
                            CurrentDocument = branding;
                            var result = await documentService.GetIntialAnchorAndFileForDocument(CurrentDocument, string.Empty);
                            CurrentAnchor = result.Anchor;
                            CurrentFilename = result.FileName;

                            CreateTabHistory();
                            CurrentActiveTab.SelectedSearchItem = null;

                            var result2 = await PageDisplayer.DisplayPageAsync(CurrentDocument, result.FileName, result.Anchor, false, false);

                            if (result2 == true)
                            {
                                UpdateTabTitleForCurrentDocument();
                                UpdateTOCPosition?.Invoke(this, new UpdateTOCArgs(CurrentActiveTab.CurrentPosition as TabHistory));
                                ReleaseDisplayControl();
                                PageDisplayer.FireSearchFilterEvent();

                                return true;
                            }
                        }
                        ReleaseDisplayControl();

                        // Example: branding fails, the flag is set and RestoreLastLocation reopens
                        // the saved tab with allowRestoreAfterFailure false; if that reopen fails,
                        // its restore calls this method again, whose failure finds the flag set
                        // and stops instead of restoring yet again.
                        if (!restoringAfterBrandingFailure)
                        {
                            restoringAfterBrandingFailure = true;
                            try
                            {
                                await RestoreLastLocation();
                            }
                            finally
                            {
                                // The flag is cleared even if the restore throws, so later
                                // branding failures can restore again.
                                restoringAfterBrandingFailure = false;
                            }
                        }
                    }
                    else
                    {
                        loggingService.Log("open branding in current tab cancelled", Category.Info, Priority.Medium);
                        ReleaseDisplayControl();
                    }
                }
                else
                {
                    LeaveQueueToDisplay();
                    if (PageDisplayer != null)
                    {
                        await PageDisplayer.DisplayPageTimeoutMessage();
                    }
                }
            }
            catch (TabService.TooManyTabsException ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "OpenBrandingDocumentInCurrentTab failed");
                await RestoreLastLocation(true);
            }
            catch (Exception ex)
            {
                ReleaseDisplayControl();
                loggingService.LogException(ex, "OpenBrandingDocumentInCurrentTab failed");
                await RestoreLastLocation();
            }
            return false;
        }

        /// <summary>
        /// Creates a tab the same way the new-tab methods do, and only when no tab is active.
        /// </summary>
        private void CheckTabAndCreateIfNeeded()
        {
            if (CurrentActiveTab == null)
            {
                CurrentActiveTab = tabService.CreateNewTab(false);
            }
        }

        /// <summary>
        /// Registers a display request and returns its token. The previous request's source is
        /// cancelled first, so at most one waiting request stays live. Example: A is displaying and
        /// B waits; C joins and cancels B's token; when A frees the slot B enters, sees the
        /// cancellation and frees it at once, and then C runs.
        /// </summary>
        private CancellationToken JoinQueueToDisplay([CallerMemberName] string calledBy = "")
        {
            if (cancelTakenSource != null)
            {
                cancelTakenSource.Cancel();
                cancelTakenSource = null;
            }

            ++requestsInQueue;

            // Always true after the block above, so every request gets a fresh source.
            if (cancelTakenSource == null)
                cancelTakenSource = new CancellationTokenSource();

            CancellationToken ct = cancelTakenSource.Token;

            requests.Add(ct);

            // CallerMemberName supplies the calling method's name for the log entry.
            loggingService.LogWithExtra("Display Request", new Dictionary<string, string>() { { "from", calledBy }, { "numberInQueue", requestsInQueue.ToString() } }, Category.Debug, Priority.Medium);
            return ct;
        }

        /// <summary>
        /// Called right after each wait ends, whether the slot was taken or the wait timed out.
        /// </summary>
        private void LeaveQueueToDisplay([CallerMemberName] string calledBy = "")
        {
            --requestsInQueue;

            loggingService.LogWithExtra("Request Displaying", new Dictionary<string, string>() { { "from", calledBy }, { "numberInQueue", requestsInQueue.ToString() } }, Category.Debug, Priority.Medium);
        }

        /// <summary>
        /// Branding documents get the fixed title Support Info and all others their TableTitle;
        /// CurrentDocument and CurrentActiveTab must be non-null.
        /// </summary>
        private void UpdateTabTitleForCurrentDocument()
        {
            if (CurrentDocument.IsBranding())
            {
                tabService.UpdateTabTitle(CurrentActiveTab, "Support Info");
            }
            else
            {
                tabService.UpdateTabTitle(CurrentActiveTab, CurrentDocument.TableTitle);
            }
        }

        /// <summary>
        /// Clears the active tab's revisions-and-notices label when the document about to be shown
        /// is another object than the current one. Both operands are IDocument, so != compares
        /// references: an equal document loaded as a new instance also clears the label, while
        /// UserOpensDocumentAtAnchor uses Equals for its own same-document check.
        /// </summary>
        private void CheckIfRevisionNoticesLabelShouldBeReset(IDocument document)
        {
            if (document != CurrentDocument && CurrentActiveTab != null)
            {
                CurrentActiveTab.RevisionsAndNoticesLabel = string.Empty;
            }
        }
    }
}
