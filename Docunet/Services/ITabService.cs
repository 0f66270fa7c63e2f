/*
 * Defines tab management for open documents: tabs sit in an observable collection, each keeps a
 * navigation history, and tab state such as title, layer, filter, page index and saved view state
 * can be updated and persisted. Tab added and removed events use delegates declared alongside,
 * each passing TabEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;

namespace Docunet.Services
{
        public delegate void TabActivated(object sender, TabEventArgs args);
        public delegate void TabAdded(object sender, TabEventArgs args);
        public delegate void TabRemoved(object sender, TabEventArgs args);

    public interface ITabService
    {
        event TabAdded TabAdded;
        event TabRemoved TabRemoved;

        ObservableCollection<Tab> Tabs { get; }

        /// <summary>
        /// Marked obsolete with the error flag set to true, so any call fails to compile; the
        /// overload taking an owner stays callable.
        /// </summary>
        [Obsolete("Do not use", true)]
        IList<Tab> GetSavedTabs();

        IList<Tab> LoadPreviousTabs();

        Tab CreateNewTab(bool mandatoryForce = false);

        /// <summary>
        /// Records a place (document, file, anchor, page count and index) in a tab's history; state
        /// is optional and defaults to null.
        /// </summary>
        bool AddHistoryToTab(Tab tab, IDocument doc, string fileName, string anchor, long pageCount, long pageIndex, string state = null);

        bool RemoveHistory(Tab tab, TabHistory history);

        bool RemoveTab(Tab tab);

        bool CloseAllTabs();

        bool SaveTab(Tab tab);

        bool SaveHistory(TabHistory history);

        IList<Tab> GetSavedTabs(string owner);

        IList<TabHistory> GetSavedHistories();

        bool UpdateStateOnTab(Tab tab, string state);

        void UpdateTabTitle(Tab tab, string title);

        void UpdateTabLayer(Tab tab, int layer);

        void UpdateTabFilter(Tab tab, string filter);

        void UpdateTabCurrentPageIndex(Tab tab, long index);

        void UpdateTabLastActve(Tab tab);

        void UpdateTabStateInfo(Tab tab, long pageCount, long pageIndex, string state);

        bool CloseDocumentTabIfOpen(string code, string revisionId);

        bool DocumentIsOpen(IDocument document);
        
        bool DocumentIsOpen(String code, String revisionId);

        Tab GetTabForDocument(string code, string revisionId);

        bool SetHistoricPostionToCurrent(Tab tab, TabHistory location);

        void CloseAllButThisTab(Tab t);

        void RemoveDocumentTabHistories(IDocument document);
    }
}
