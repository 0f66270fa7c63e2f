/*
 * Models one viewer tab that keeps an ordered list of TabHistory entries and a pointer into it,
 * held as CurrentPositionId and resolved on demand into CurrentPosition. AppendHistory drops every
 * entry after the pointer before adding, so the list stays linear, while the delta methods only
 * read neighbouring entries and SetHistoricPostionToCurrent moves the pointer without editing the
 * list. The tab, logging and layout services are resolved lazily from the Prism container. The
 * constructor already reads TabService.Tabs, so ITabService must be resolvable before any Tab is
 * created. Title notifications are raised whenever order, pointer, activity or the current entry
 * itself changes.
 */
using Dordetro.Core.Model.AppData;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Docunet.Extensions;
using Docunet.Services;
using Prism.Unity;
using System.Linq;
using Docunet.Services.Extras;
using Docunet.Model.Documents;
using Xamarin.Forms;
using Dordetro.Core.Services.Interfaces;
using Prism.Logging;
using Docunet.Model.DataInterfaces;
using System.Collections.Concurrent;

namespace Docunet.Model.AppData.Layout
{
    public class Tab : AppDataBase, ITabRecord
    {
        public const int TEXT_MIN = 12;
        public const int TEXT_MAX = 20;

        public string SelectedFilter { get { return selectedFilter; } set { SetProperty(ref selectedFilter, value); } }
        private string selectedFilter;
        /// <summary>
        /// With debug logging on, the title shows id prefixes, order and page index; the tab Id and
        /// the current entry's Id need at least six characters or Substring throws. Reading it also
        /// resolves CurrentPosition.
        /// </summary>
        public string Title { 
            get {
                if (LoggingService.DebugLoggingEnabled)
                {
                    if (CurrentPosition == null) {
                        return $"Tab {Order} P:Broken/{History.Count} {title}";

                    }
                    return $"Tab {Id.Substring(0, 6)} {Order} P:{CurrentPosition.Id.Substring(0, 6)} {CurrentPosition.PageIndex} {title}";
                }
                return title;
            } 
            
            set { SetProperty(ref title, value); } }
        private string title;

        public string Owner { get { return owner; } set { SetProperty(ref owner, value); } }
        private string owner;

        public DateTimeOffset LastActive { get { return lastActive; } set { SetProperty(ref lastActive, value); } }
        private DateTimeOffset lastActive;

        /// <summary>
        /// Order is part of the debug title, so Title is raised as well.
        /// </summary>
        public int Order { get { return order; } set { SetProperty(ref order, value); RaisePropertyChanged("Title"); } }
        private int order;

        public IList<ITabHistoryRecord> History { get { return history; } set { SetProperty(ref history, value); } }
        private IList<ITabHistoryRecord> history = new List<ITabHistoryRecord>();

        public string CurrentPositionId { get { return currentPositionId; } set { SetProperty(ref currentPositionId, value); } }
        private string currentPositionId;

        /// <summary>
        /// Lazily resolves the pointer into a cached entry and subscribes to that entry's changes
        /// so Title follows page moves; both accessors lock the instance.
        /// </summary>
        public ITabHistoryRecord CurrentPosition {
            get
            {
                lock (this)
                {
                    if (currentHistory == null)
                    {
                        // With duplicate ids the first match wins.
                        var selected = History.Where(h => h.Id == CurrentPositionId).FirstOrDefault();

                        // A stale or missing id falls back to the last entry and rewrites
                        // CurrentPositionId, so the repair persists; on empty History both stay
                        // null.
                        if (selected == null) {
                            LoggingService?.LogWithExtra("CurrentPosition Not Found", new Dictionary<string, string> { { "CurrentPositionId", CurrentPositionId } }, Category.Warn, Priority.High);
                            selected = History.LastOrDefault();
                            CurrentPositionId = selected?.Id;
                        }

                        // Only TabHistory instances are cached; any other ITabHistoryRecord gives
                        // null here and the lookup is repeated on every read.
                        currentHistory = selected as TabHistory;
                        if (currentHistory != null)
                        {
                            currentHistory.PropertyChanged += CurrentHistory_PropertyChanged;
                        }
                    }
                    return currentHistory;
                }
            }
            // Only the id is stored and the cache is cleared, so the next read looks the value up
            // again in History; an entry not in History therefore reads back as the last entry.
            set
            {
                lock (this)
                {
                    if (currentHistory != null)
                    {
                        currentHistory.PropertyChanged -= CurrentHistory_PropertyChanged;
                        currentHistory = null;
                    }
                    // The notification is raised as CurrentPosition, not as CurrentPositionId.
                    SetProperty(ref currentPositionId, value?.Id, "CurrentPosition");
                    RaisePropertyChanged("Title");
                }
            }
        }

        public int SelectedLayer { get { return selectedLayer; } set { SetProperty(ref selectedLayer, value); } }
        private int selectedLayer;
        public MarshalledSearchResult SelectedSearchItem { get; set; }

        public bool ThumbnailsInView { get; set; }

        public string RevisionsAndNoticesLabel { get; set; }

        public int NoticeSelectedIndex { get; set; }

        public TabData TabData { get; set; }

 
        public double TextScaleFactor
        {
            get
            {
                // The value -1 means not yet loaded; the first read takes the configured text
                // size, and going through LayoutService also subscribes to later size changes.
                if (textScaleFactor == -1)
                {
                    textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }
                return textScaleFactor;
            }
            set
            {
                SetProperty(ref textScaleFactor, value);
            }
        }
        private double textScaleFactor = -1;

        public ImageSource CloseImage { get { return CloseImageSource; } }
        

        /// <summary>
        /// Loaded once for the type and shared by every tab.
        /// </summary>
        static readonly ImageSource CloseImageSource = (ImageSource)StaticMethods.GetImagePath("ic_close_tab.png");

        public bool IsActive { get { return isActive; } set { SetProperty(ref isActive, value); } }
        private bool isActive;
        public double ScrollY { get; set; }
        public ITabHistoryRecord PreviousLocation { get; set; }

        private ITabService TabService
        {
            get
            {
                if (tabService == null)
                {
                    // Resolution errors are swallowed and null is returned, so the next access
                    // retries; the constructor and ShowCloseTab would then fail on null.
                    try
                    {
                        tabService = (ITabService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ITabService));
                    }
                    catch { }
                }
                return tabService;
            }
        }

        private ILoggingService LoggingService {
            get
            {
                if (loggingService == null)
                {
                    // Failures leave this null, which is why callers use the null-conditional
                    // operator.
                    try
                    {
                        loggingService = (ILoggingService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILoggingService));
                    }
                    catch { }
                }
                return loggingService;
            }
        }
        private ILayoutService LayoutService
        {
            get
            {
                if (layoutService == null)
                {
                    // Unlike the other services this resolution is not guarded; a missing
                    // configuration is reset first, and the handler is attached only once because
                    // the service is then cached.
                    layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    if (layoutService.DocunetConfiguration == null)
                    {
                        layoutService.ResetLayout();
                    }
                    layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;

                }
                return layoutService;
            }
        }

        /// <summary>
        /// The close button shows only when more than one tab exists; Tabs_CollectionChanged keeps
        /// this binding current.
        /// </summary>
        public bool ShowCloseTab { get { return TabService.Tabs.Count > 1; } }

        private ILoggingService loggingService;
        private ILayoutService layoutService;
        private ITabService tabService;

        private int tabsCount;
        TabHistory currentHistory;


        public Tab()
        {
            TabService.Tabs.CollectionChanged += Tabs_CollectionChanged;
        }

        /// <summary>
        /// Example: History [A,B,C] with the pointer on B; C is removed, D is appended,
        /// PreviousLocation becomes B and the pointer D. Pruning must run before the pointer moves,
        /// because DestroyFuture measures from the old position.
        /// </summary>
        public void AppendHistory(TabHistory history)
        {
            history.MarkAsDirty();
            if (HasFuture())
            {
                DestroyFuture();
            }
            History.Add(history);
            PreviousLocation = CurrentPosition;
            CurrentPosition = history;
            this.MarkAsDirty();
        }

        public bool HasFuture(int currentPosition = int.MinValue)
        {
            // True when the pointer is not on the last entry, using Equals on the records.
            return History.Count > 0 && !History.Last().Equals(CurrentPosition);
        }

        public bool HasPast(int currentPosition = int.MinValue)
        {
            try
            {

                // When the first entry's document is branding, index 0 does not count as past; for
                // [Brand, A] with the pointer on A, 1 > 1 gives false.
                var min = 0;
                var first = History.FirstOrDefault();
                if (first != null) {
                    min = (first.GetDocument().IsBranding() ? 1 : 0);
                }
            
                var pos = History.IndexOf(CurrentPosition);

                LoggingService?.LogWithExtra("Current history position", new Dictionary<string, string> { { "poisiton", pos.ToString() }, { "length", history.Count.ToString() } }, Category.Info, Priority.Medium);
                var res = pos > min;
                if (!res)
                {
                    LoggingService?.Log("Tab has no past", Category.Debug, Priority.Medium);
                }
                return res;
            } catch(Exception ex)
            {
                return false;
            }
        }

        public bool CanNavigateOnHistoricDelta(int deltaIndex)
        {
            // Every delta other than 1 is logged as Back.
            LoggingService?.LogWithExtra("History Check", new Dictionary<string, string> { { "Current Position", History.IndexOf(CurrentPosition).ToString() }, { "direction", deltaIndex == 1 ? "Forwards" : "Back" } }, Category.Debug, Priority.High);
            bool hasSelectedHistoryLocation, canNavigate;
            // Valid when the target index lies in [0, Count); for Count 3 and the pointer at index
            // 2, a delta of +1 gives 3 and fails. If the pointer is not in History, IndexOf
            // returns -1, so +1 targets index 0.
            var newHistoryPos = History.IndexOf(CurrentPosition) + deltaIndex;
            hasSelectedHistoryLocation = newHistoryPos >= 0;
            canNavigate = newHistoryPos < History.Count;

            return hasSelectedHistoryLocation && canNavigate;
        }

        /// <summary>
        /// Only looks up the target entry and leaves the pointer alone; out of range, or with the
        /// pointer not in History, the current entry is returned. The as cast gives null for
        /// non-TabHistory records.
        /// </summary>
        public TabHistory GetPostionforHistoricDelta(int deltaIndex)
        {
            var currentPostion = History.IndexOf(CurrentPosition);
            if (currentPostion >= 0)
            {
                var newHistoryPos = currentPostion + deltaIndex;
                if (newHistoryPos >= 0 && newHistoryPos < History.Count)
                {
                    return History[newHistoryPos] as TabHistory;
                }
            }
            return CurrentPosition as TabHistory;
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }

        private void DestroyFuture()
        {
            // ElementAtOrDefault returns null past the end, which stops the loop. If the pointer
            // is not found the start index is 0 and the whole history is cleared.
            var posId = History.IndexOf(CurrentPosition) + 1;
            while (History.ElementAtOrDefault(posId) != null)
            {
                History.RemoveAt(posId);
            }
            MarkAsDirty();
        }

        private void ResetHistoryPositionToPresent()
        {
            // Last throws on an empty history.
            CurrentPosition = History.Last();
        }

        public override string ToString()
        {
            return Title ?? "";
        }

        internal void SetHistoricPostionToCurrent(TabHistory tabHistory)
        {
            // Unlike AppendHistory, this keeps every entry after the new position, so forward
            // navigation stays possible.
            PreviousLocation = CurrentPosition;
            CurrentPosition = tabHistory;

        }

        private void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("ShowCloseTab");
        }

        private void CurrentHistory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on the current entry, such as its page index, can alter the debug title.
            RaisePropertyChanged("Title");
        }

        internal void NotifyTitleUpdate()
        {
            RaisePropertyChanged("Title");
        }

        internal void NotifyActive(Tab currentTab)
        {
            // SetProperty raises only on a real change, so the explicit notifications refresh
            // bindings even when the active state stays the same.
            IsActive = (this == currentTab);
            RaisePropertyChanged("IsActive");
            RaisePropertyChanged("ShowCloseTab");
            RaisePropertyChanged("Title");
        }

    }
}
