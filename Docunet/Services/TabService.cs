/*
 * Keeps the signed-in user's document tabs in the observable Tabs collection and mirrors each
 * change into the persistence service, where Tab and TabHistory records are filtered by the
 * current user id. Most public methods wait on the single-slot semaphore, change a tab, write it
 * through WriteTabObjectToDatabase or a delete, then release. The private helpers,
 * GetTabForDocument and GetSavedHistories take no lock, so they rely on the caller. The semaphore
 * is not reentrant, so a method holding it must not call another method that waits on it; for that
 * reason RemoveDocumentTabHistories and SetHistoricPostionToCurrent run unlocked and let
 * RemoveHistory and SaveTab lock per call. TabAdded is raised only by CreateNewTab and TabRemoved
 * only by RemoveTab.
 */
using Docunet.Model.AppData.Layout;
using Docunet.Model.AppData.Documents;
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services.Interfaces;
using Docunet.Model.Documents;
using System.Diagnostics;
using Docunet.Model.DataInterfaces;

namespace Docunet.Services
{
    /// <summary>
    /// This service handles all the tabs within docunet. If you want to do anything to do with
    /// tabs, i.e. create a new tab, update the tab history, get the saved tabs etc, you need
    /// to do it via this service.
    /// </summary>
    public class TabService : ITabService
    {
        /// <summary>
        /// Ceiling checked in CreateNewTab against the in-memory Tabs count, not the database. With
        /// 20 tabs open the test 20 &lt; 20 fails, and TooManyTabsException is thrown unless
        /// mandatoryForce is set.
        /// </summary>
        private const int MAX_TABS = 20;

        /// <summary>
        /// Per-tab cap enforced after each append in the private AddHistoryToTab overloads; extra
        /// entries are dropped from index 0 and their records deleted.
        /// </summary>
        private const int MAX_HISTORY_ENTRIES_PER_TAB = 20;

        private readonly ILoggingService loggingService;
        private readonly IPersistenceService persistenceService;

        private readonly IUserService userService;

        /// <summary>
        /// this observable collection containt all the tabs.  Each tab contains a list of
        /// the histories
        /// </summary>
        public ObservableCollection<Tab> Tabs { get; } = new ObservableCollection<Tab>();

        /// <summary>
        /// This is the object that allows us to control access to the thread method calls
        /// </summary>
        private readonly SemaphoreSlim tabAccessControl = new SemaphoreSlim(1);

        /// <summary>
        /// Raised after a new tab has been added to Tabs and written, with the new tab in
        /// TabEventArgs.
        /// </summary>
        public event TabAdded TabAdded;

        /// <summary>
        /// Raised only after RemoveTabFromDatabase returns without throwing; the bulk close methods
        /// remove tabs without raising it.
        /// </summary>
        public event TabRemoved TabRemoved;

        /// <summary>
        /// Thrown by CreateNewTab when the cap is reached. It is rethrown past that method's
        /// general catch, so callers see it instead of a null result.
        /// </summary>
        public class TooManyTabsException : Exception
        {
            /// <summary>
            /// default constructor
            /// </summary>
            public TooManyTabsException() : base()
            {
            }
            public override string Message => $"User attempted load more than {MAX_TABS} tabs";
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="persistenceService">Class that handles all the databae methods</param>
        /// <param name="loggingService">Class that handles all the logging for the app</param>
        /// <param name="userService">User service. We need to subscribe to the ProfileChanged event in order to clear tabs if different user logs in</param>
        public TabService(IPersistenceService persistenceService, ILoggingService loggingService,
            IUserService userService)
        {
            this.loggingService = loggingService;
            this.persistenceService = persistenceService;
            this.userService = userService;
            // A profile change empties Tabs in memory through UserService_ProfileChanged;
            // persisted tabs are left in the database.
            this.userService.ProfileChanged += UserService_ProfileChanged;
        }

        /// <summary>
        /// Closes all the tabsin the Tab list
        /// </summary>
        public bool CloseAllTabs()
        {
            try
            {
                tabAccessControl.Wait();
                // Each tab's history is cleared in memory and only the Tab record is deleted.
                // Unlike RemoveTabFromDatabase, no DeleteRecord is issued per history entry, and
                // TabRemoved is not raised.
                foreach(Tab tab in Tabs)
                {
                    tab.History.Clear();
                    tab.IsDeleted = true;
                    persistenceService.DeleteRecord<Tab>(tab);
                }
                // Tabs is cleared only after the loop, because removing items from an
                // ObservableCollection while enumerating it would throw.
                Tabs.Clear();
                return true;
            }
            catch (Exception ex)
            {
                // A failure partway leaves earlier tabs deleted in the database but still present
                // in Tabs, and the method returns false.
                loggingService.LogException(ex, $"Failed to close all tabs");
                return false;
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// Keeps only the exact instance passed (reference comparison), so an equal but different
        /// Tab object is closed too. Failures are logged and swallowed, since nothing is returned.
        /// </summary>
        public void CloseAllButThisTab(Tab tabToLeaveOpen)
        {
            try
            {
                tabAccessControl.Wait();
                // Tabs to drop are collected first and removed in a second loop, because removing
                // from Tabs inside its own foreach would throw.
                var list = new List<Tab>();
                foreach (Tab tab in Tabs)
                {
                    if (!ReferenceEquals(tab, tabToLeaveOpen))
                    {
                        tab.History.Clear();
                        tab.IsDeleted = true;
                        persistenceService.DeleteRecord<Tab>(tab);
                        list.Add(tab);
                    }
                }
                foreach (var tab in list)
                {
                    Tabs.Remove(tab);
                }
                return;
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, $"Failed to close all tabs");
                return;
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// This method create a new tab and returns it to the caller
        /// </summary>
        public Tab CreateNewTab(bool mandatoryForce = false)
        {
            // The wait sits before the try, so the finally releases only a slot this call actually
            // acquired.
            tabAccessControl.Wait();
            try
            {
                // mandatoryForce skips the cap. For example, with 20 tabs open and force set to
                // true, a 21st tab is still created.
                if (mandatoryForce || Tabs.Count < MAX_TABS)
                {
                    var newTab = new Tab
                    {
                        Owner = userService.CurrentUserId,
                        Id = Guid.NewGuid().ToString(),
                        LastActive = DateTime.Now
                    };
                    // The tab joins Tabs before it is written, so if the write returns false it
                    // stays in Tabs while the method logs and returns null.
                    Tabs.Add(newTab);
                    // Database counts taken before and after the write check that exactly one row
                    // was added for this owner; 3 saved tabs before means 4 are expected after. A
                    // mismatch is only logged at Debug level, and the tab is still returned.
                    var count = LoadTabsFromDatabase().Count();
                    if (WriteTabObjectToDatabase(newTab))
                    {
                        var newCount = LoadTabsFromDatabase().Count();
                        if(newCount != count+1)
                        {
                            loggingService.Log("Tab did not save", Category.Debug, Priority.High);
                        }
                        TabAdded?.Invoke(this, new TabEventArgs(newTab));
                        return newTab;
                    }
                }
                else
                {
                    loggingService.Log("Too many tabs open to create new tab", Category.Warn, Priority.Medium);
                    throw new TooManyTabsException();
                }
                loggingService.Log("Failed to create new tab", Category.Warn, Priority.Medium);
                return null;
            }
            catch (TooManyTabsException dex)
            {
                // Rethrown so that the general catch below does not turn the cap into a null
                // return.
                throw dex;
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "Error creating tab");
                return null;
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// This method returns all the tabs in the database
        /// </summary>
        [Obsolete ("Do not use", true)]
        public IList<Tab> GetSavedTabs()
        {
            // Marked obsolete as an error, so no compiled caller can reach this body.
            try
            {
                tabAccessControl.Wait();
                var start = DateTime.Now;
                loggingService.Log("Getting Tabs", Category.Info, Priority.Medium);
                
                var res = LoadTabsFromDatabase();
                loggingService.LogWithExtra("Tabs Loaded",
                    new Dictionary<string, string>
                    {{"time", DateTime.Now.Subtract(start).TotalSeconds.ToString()}}, Category.Info, Priority.Medium);


                return res;
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, "Failed to get saved tabs");
                return new List<Tab>();
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// Replaces Tabs with this user's saved tabs in Order sequence and returns that same list
        /// to the caller.
        /// </summary>
        public IList<Tab> LoadPreviousTabs()
        {
            tabAccessControl.Wait();
            var res = LoadTabsFromDatabase();
            Tabs.Clear();
            foreach (var tab in res)
                Tabs.Add(tab);
            tabAccessControl.Release();
            return res;
        }

        [Obsolete("Do not use", true)]
        public IList<Tab> GetSavedTabs(string owner)
        {
            // Marked obsolete as an error like the parameterless overload; it filters by the given
            // owner rather than the current user.
            try
            {
                tabAccessControl.Wait();
                return persistenceService.GetRecords<Tab>(t => t.Owner == owner);
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, $"Failed to get saved tabs for {owner}");
                return new List<Tab>();
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// Reads the current user's histories without taking the lock; a failure yields an empty
        /// list.
        /// </summary>
        public IList<TabHistory> GetSavedHistories()
        {
            try
            {
                return persistenceService.GetRecords<TabHistory>(t => t.Owner == userService.CurrentUserId);
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, $"Failed to get saved tabs");
                return new List<TabHistory>();
            }
        }

        /// <summary>
        /// Removes the entry from the tab, deletes its record and rewrites the tab. The result of
        /// the tab write is ignored, so true means only that nothing threw.
        /// </summary>
        public bool RemoveHistory(Tab tab, TabHistory history)
        {
            try
            {
                tabAccessControl.Wait();
                tab.History.Remove(history);
                persistenceService.DeleteRecord(history);
                WriteTabObjectToDatabase(tab);
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, $"Failed to delete history from tab");
                return false;
            }
            finally
            {
                tabAccessControl.Release();
            }
            return true;
        }

        /// <summary>
        /// The tab leaves Tabs first. If RemoveTabFromDatabase then throws on a count mismatch, the
        /// catch returns false and TabRemoved is not raised, even though the tab is already gone
        /// from Tabs.
        /// </summary>
        public bool RemoveTab(Tab tab)
        {
            try
            {
                tabAccessControl.Wait();
                Tabs.Remove(tab);
                tab.IsDeleted = true;
                RemoveTabFromDatabase(tab);
                TabRemoved?.Invoke(this, new TabEventArgs(tab));
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, $"Failed to delete tab");
                return false;
            }
            finally
            {
                tabAccessControl.Release();
            }
            return true;
        }

        /// <summary>
        /// Locked wrapper around WriteTabObjectToDatabase, called by the unlocked methods
        /// SetHistoricPostionToCurrent and RemoveDocumentTabHistories.
        /// </summary>
        public bool SaveTab(Tab tab)
        {
            tabAccessControl.Wait();
            var res = WriteTabObjectToDatabase(tab);
            tabAccessControl.Release();
            return res;
        }

        /// <summary>
        /// Takes no lock, so UpdateTabStateInfo can call it while holding the semaphore without
        /// blocking.
        /// </summary>
        public bool SaveHistory(TabHistory history)
        {
            return persistenceService.UpdateRecord(history);
        }

        /// <summary>
        /// Only the current history record is written, not the Tab itself.
        /// </summary>
        public bool UpdateStateOnTab(Tab tab, string state)
        {
            try
            {
                tabAccessControl.Wait();
                tab.CurrentPosition.State = state;
                return WriteTabHistory(tab.CurrentPosition as TabHistory);
            }
            catch (Exception ex)
            {
                loggingService.LogException(ex, $"Failed to set state on tab");
                return false;
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// The title, layer, filter and last-active updaters share one pattern: lock, set a single
        /// property, write the whole Tab, release.
        /// </summary>
        public void UpdateTabTitle(Tab tab, string title)
        {
            tabAccessControl.Wait();
            tab.Title = title;
            WriteTabObjectToDatabase(tab);
            tabAccessControl.Release();
        }

        public void UpdateTabLayer(Tab tab, int layer)
        {
            tabAccessControl.Wait();
            tab.SelectedLayer = layer;
            WriteTabObjectToDatabase(tab);
            tabAccessControl.Release();
        }

        public void UpdateTabFilter(Tab tab, string filter)
        {
            tabAccessControl.Wait();
            tab.SelectedFilter = filter;
            WriteTabObjectToDatabase(tab);
            tabAccessControl.Release();
        }

        /// <summary>
        /// Marks the tab dirty before writing. The try/finally releases the lock even if
        /// CurrentPosition is null and the assignment throws.
        /// </summary>
        public void UpdateTabCurrentPageIndex(Tab tab, long index)
        {
            tabAccessControl.Wait();
            try
            {
                tab.CurrentPosition.PageIndex = index;
                tab.IsDirty = true;
                WriteTabObjectToDatabase(tab);
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        public void UpdateTabLastActve(Tab tab)
        {
            tabAccessControl.Wait();
            tab.LastActive = DateTime.Now;
            WriteTabObjectToDatabase(tab);
            tabAccessControl.Release();
        }

        /// <summary>
        /// Writes page count, index and state to the current history record through SaveHistory,
        /// which takes no lock, so calling it under the semaphore does not block.
        /// </summary>
        public void UpdateTabStateInfo(Tab tab, long pageCount, long pageIndex, string state)
        {
            tabAccessControl.Wait();
            try
            {
                ITabHistoryRecord history = tab.CurrentPosition;
                history.PageCount = pageCount;
                history.PageIndex = pageIndex;
                history.State = state;
                SaveHistory(history as TabHistory);
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// Closes each open tab whose current document matches both code and revision, and returns
        /// true if at least one was closed. TabRemoved is not raised here.
        /// </summary>
        public bool CloseDocumentTabIfOpen(string code, string revisionId)
        {
            tabAccessControl.Wait();
            var res = false;
            try
            {
                // The null-conditional chain skips null tabs, positions and documents instead of
                // throwing.
                var tabs = Tabs.Where(t => t?.CurrentPosition?.GetDocument()?.Code == code
                       && t?.CurrentPosition?.GetDocument()?.RevisionId == revisionId);
                // ToList snapshots the matches, because the Where query is lazy over Tabs and
                // removing items during that enumeration would throw.
                foreach (var tab in tabs.ToList())
                {
                    Tabs.Remove(tab);
                    tab.IsDeleted = true;
                    // A failed delete throws here; the lock is still released below.
                    RemoveTabFromDatabase(tab);
                    res = true;
                }
            }
            finally
            {
                tabAccessControl.Release();
            }
            return res;
        }

        /// <summary>
        /// Returns true if the passed doc is currently open in a tab
        /// </summary>
        public bool DocumentIsOpen(IDocument document)
        {
            // Matches only on Code and RevisionId and releases the semaphore by hand on each
            // return path; the string overload below does the same.
            tabAccessControl.Wait();
            foreach (var tab in Tabs)
            {
                var doc = tab.CurrentPosition?.GetDocument();
                if (doc != null)
                {
                    if(doc.Code == document.Code && doc.RevisionId == document.RevisionId)
                    {
                        tabAccessControl.Release();
                        return true;
                    }
                }
                
            }
            tabAccessControl.Release();
            return false;
        }

        /// <summary>
        /// Returns true if the doc is currently open in a tab
        /// </summary>
        public bool DocumentIsOpen(string code, string revisionId)
        {
            tabAccessControl.Wait();
            foreach (var tab in Tabs)
            {
                var doc = tab.CurrentPosition?.GetDocument();
                if (doc != null)
                {
                    if (doc.Code == code && doc.RevisionId == revisionId)
                    {
                        tabAccessControl.Release();
                        return true;
                    }
                }

            }
            tabAccessControl.Release();
            return false;
        }

        /// <summary>
        /// Adds a history entry to the passed tabs history.
        /// </summary>
        /// <param name="fileName">Name of the file to view, eg a page in a PDF document or name
        /// of a SWF file to load relative to the document base URL</param>
        /// <param name="anchor">Place holder for anchor during search operations</param>
        public bool AddHistoryToTab(Tab tab, IDocument doc, string fileName, string anchor, long pageCount, long pageIndex, string state)
        {
            // Holds the lock for the whole call. The private overloads it dispatches to take no
            // lock, so they do not block on it.
            tabAccessControl.Wait();
            try
            {
                if(doc != null)
                {
                    // HDocument is tested first, then CrewNetDocument, and any other document is
                    // passed on as Document; each overload stores it in its own TabHistory
                    // property.
                    if (doc is HDocument)
                        return AddHistoryToTab(tab, doc as HDocument, fileName, anchor, pageCount, pageIndex, state);
                    if (doc is CrewNetDocument)
                        return AddHistoryToTab(tab, doc as CrewNetDocument, fileName, anchor, pageCount, pageIndex, state);
                    return AddHistoryToTab(tab, doc as Document, fileName, anchor, pageCount, pageIndex, state);
                }
                loggingService.Log("Add history to tab with null document", Category.Warn, Priority.High);
                return false;
            }
            catch(Exception ex)
            {
                loggingService.LogException(ex, "Add history failed");
                return false;
            }
            finally
            {
                tabAccessControl.Release();
            }
        }

        /// <summary>
        /// Returns the tab that has hold of the passed document if it amongst the open tabs
        /// </summary>
        public Tab GetTabForDocument(string code, string revisionId)
        {
            // Runs without the lock and returns the first match in Tabs order. Tabs with no
            // current position or document are skipped, and null is returned if nothing matches.
            foreach (var tab in Tabs)
            {
                var doc = tab.CurrentPosition?.GetDocument();
                if (doc != null && doc.Code == code && doc.RevisionId == revisionId)
                {
                    return tab;
                }
            }
            return null;
        }

        /// <summary>
        /// The position change on the tab runs unlocked; only the SaveTab that follows takes the
        /// semaphore.
        /// </summary>
        public bool SetHistoricPostionToCurrent(Tab tab, TabHistory location)
        {
            tab.SetHistoricPostionToCurrent(location);
            return SaveTab(tab);
        }

        /// <summary>
        /// Runs without the lock because RemoveHistory and SaveTab each wait on it; holding it here
        /// would block on their waits.
        /// </summary>
        public void RemoveDocumentTabHistories(IDocument document)
        {
            if (Tabs != null)
            {
                foreach (var tab in Tabs)
                {
                    
                    // Entries whose document is null are removed along with those matching the
                    // document's code and revision. ToList snapshots them so that removals do not
                    // disturb the query.
                    var historiesToRemove = tab.History.Where(t =>
                        t.GetDocument() == null ||
                        (t.GetDocument()?.Code == document.Code
                         && t.GetDocument()?.RevisionId == document.RevisionId)).ToList();
                    var removeTab = false;
                    foreach (var history in historiesToRemove)
                    {
                        tab.History.Remove(history);
                        // Removing the current position, or finding a tab that had none, triggers
                        // the reassignment below.
                        if (tab.CurrentPosition == null || tab.CurrentPosition.Equals(history))
                        {
                            removeTab = true;
                        }
                        // Besides the removal just above, this call deletes the record and
                        // rewrites the tab once for each removed entry.
                        RemoveHistory(tab, history as TabHistory);
                    }
                    if (removeTab)
                    {
                        // The current position moves to the last remaining entry, or to null if
                        // the history is now empty.
                        tab.CurrentPosition = tab.History.LastOrDefault();
                        SaveTab(tab);
                    }
                }
            }
        }

        #region Private methods
        private bool WriteTabObjectToDatabase(Tab tab)
        {
            return persistenceService.UpdateRecord<Tab>(tab);
        }

        private bool WriteTabHistory(TabHistory tabHistory)
        {
            return persistenceService.UpdateRecord<TabHistory>(tabHistory);
        }

        /// <summary>
        /// Clears only the in-memory tabs, without the lock. Records stay in the database, and
        /// LoadPreviousTabs reloads the ones owned by the new CurrentUserId.
        /// </summary>
        private void UserService_ProfileChanged(object sender, EventArgs e)
        {
            Tabs.Clear();
        }

        /// <summary>
        /// Builds a record owned by the current user that holds the document, appends it, trims the
        /// history and writes the tab, all while the caller holds the lock. The three overloads
        /// differ only in which TabHistory property holds the document and how the log names it.
        /// </summary>
        private bool AddHistoryToTab(Tab tab, Document doc,string fileName, string anchor, long pageCount, long pageIndex, string state)
        {
            var history = new TabHistory()
            {
                Id = Guid.NewGuid().ToString(),
                Owner = userService.CurrentUserId,
                Document = doc,
                Filename = fileName,
                Anchor = anchor,
                PageCount = pageCount,
                PageIndex = pageIndex,
                State = state
            };

            tab.AppendHistory(history);
            // Example: 20 entries plus the new one gives 21, so one pass removes index 0 and
            // deletes its record, leaving 20.
            while(tab.History.Count > MAX_HISTORY_ENTRIES_PER_TAB)
            {
                var h = tab.History[0];
                tab.History.RemoveAt(0);
                persistenceService.DeleteRecord((h as TabHistory));
            }
            if (WriteTabObjectToDatabase(tab))
                return true;
            // A failed write leaves the appended entry and any trimming in memory; the details are
            // logged at Info level and false is returned.
            loggingService.LogWithExtra("Add History Failed", new Dictionary<string, string>
            {
                { "tab", tab.Title },
                { "Document", doc.Code + " " + doc.RevisionId},
                { "filename", fileName },
                { "anchor", anchor },
                { "pageCount", pageCount.ToString() },
                { "pageIndex", pageIndex.ToString() },
                { "state", state }
            }, Category.Info, Priority.Medium);
            return false;
        }

        /// <summary>
        /// CrewNetDocument variant; its failure log names the document by Contents title and reads
        /// it null-safely.
        /// </summary>
        private bool AddHistoryToTab(Tab tab, CrewNetDocument doc, string fileName, string anchor, long pageCount, long pageIndex, string state)
        {
            var history = new TabHistory()
            {
                Id = Guid.NewGuid().ToString(),
                Owner = userService.CurrentUserId,
                CrewNetDocument = doc,
                Filename = fileName,
                Anchor = anchor,
                PageCount = pageCount,
                PageIndex = pageIndex,
                State = state
            };

            tab.AppendHistory(history);
            while (tab.History.Count > MAX_HISTORY_ENTRIES_PER_TAB)
            {
                var h = tab.History[0];
                tab.History.RemoveAt(0);
                persistenceService.DeleteRecord((h as TabHistory));
            }
            if (WriteTabObjectToDatabase(tab))
                return true;
            loggingService.LogWithExtra("Add History Failed", new Dictionary<string, string>
            {
                { "tab", tab.Title },
                { "Document", doc.Contents?.title + " " + doc.RevisionId},
                { "filename", fileName },
                { "anchor", anchor },
                { "pageCount", pageCount.ToString() },
                { "pageIndex", pageIndex.ToString() },
                { "state", state }
            }, Category.Info, Priority.Medium);
            return false;
        }

        /// <summary>
        /// HDocument variant; the same steps, with the document stored in the HDocument property.
        /// </summary>
        private bool AddHistoryToTab(Tab tab, HDocument doc, string fileName, string anchor, long pageCount, long pageIndex, string state)
        {
            var history = new TabHistory()
            {
                Id = Guid.NewGuid().ToString(),
                Owner = userService.CurrentUserId,
                HDocument = doc,
                Filename = fileName,
                Anchor = anchor,
                PageCount = pageCount,
                PageIndex = pageIndex,
                State = state
            };

            tab.AppendHistory(history);
            while (tab.History.Count > MAX_HISTORY_ENTRIES_PER_TAB)
            {
                var h = tab.History[0];
                tab.History.RemoveAt(0);
                persistenceService.DeleteRecord((h as TabHistory));
            }
            if (WriteTabObjectToDatabase(tab))
                return true;
            loggingService.LogWithExtra("Add History Failed", new Dictionary<string, string>
            {
                { "tab", tab.Title },
                { "Document", doc.Code + " " + doc.RevisionId},
                { "filename", fileName },
                { "anchor", anchor },
                { "pageCount", pageCount.ToString() },
                { "pageIndex", pageIndex.ToString() },
                { "state", state }
            }, Category.Info, Priority.Medium);
            return false;
        }

        /// <summary>
        /// Deletes each history record and then the Tab record, and checks that the owner's saved
        /// tab count dropped by exactly one; 6 before must give 5 after. Any other result is logged
        /// and thrown, so a tab that was never saved also makes this throw.
        /// </summary>
        private void RemoveTabFromDatabase(Tab tab)
        {
            var count = LoadTabsFromDatabase().Count();
            // histories aliases tab.History, which is cleared only after the loop has finished.
            var histories = tab.History;
            foreach (var history in histories)
            {
                persistenceService.DeleteRecord(history as TabHistory);
            }
            tab.History.Clear();
            persistenceService.DeleteRecord<Tab>(tab);
            var newCount = LoadTabsFromDatabase().Count();
            if (newCount != count - 1)
            {
                loggingService.Log("Tab did not save", Category.Warn, Priority.High);
                throw new Exception("Oh my god it didnt delete");
            }
        }

        /// <summary>
        /// Shared by creation, loading and deletion checks: returns the current user's tab records
        /// sorted by Order as a new list.
        /// </summary>
        private IList<Tab> LoadTabsFromDatabase()
        {
            return persistenceService.GetRecords<Tab>(t => t.Owner == userService.CurrentUserId).OrderBy(t=>t.Order).ToList();
        }
        #endregion
    }
}
