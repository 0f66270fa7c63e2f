/*
 * Declares Prism events for the table of contents, search results, annotations and hierarchical
 * groups, plus two immutable payload classes. ReloadTableContentsData carries
 * ReloadTableContentsEvent's options and supplies defaults for everything but the reload flag.
 * UpdateSectionsEventArgs pairs a TabHistory with a flag for UpdateSectionsEvent. Several events
 * carry only an int or a double, such as an index or scroll value, so their meaning lives entirely
 * with the publisher and subscribers.
 */
using Docunet.Model.AppData.Documents;
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Prism.Events;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Docunet.Events.Table
{
    public class CentreSearchResultEvent : PubSubEvent<int> { }
    public class DisplayDocumentSectionsEvent : PubSubEvent<IDocument> { }
    public class DisplayTableSectionEvent: PubSubEvent<TableContentSection> { }
    public class DocumentResetEvent : PubSubEvent { }

    public class ForceGroupsReorder : PubSubEvent { }

    /// <summary>
    /// Internal, with a dictionary payload keyed by long, so the whole set of affected groups
    /// arrives in one publish.
    /// </summary>
    internal class HGroupCollapsedEvent : PubSubEvent<Dictionary<long, IGroup>> { }
    public class HGroupsExpandedEvent : PubSubEvent<bool> { }
    public class MetricsUploadEvent : PubSubEvent { }
    public class MasterPageTabEvent : PubSubEvent<Page> { }
    public class NavigateCrewNetToTOC : PubSubEvent { }
    public class PerformSearchEvent: PubSubEvent { }
    public class RefreshAnnotationsEvent : PubSubEvent { }
    public class RefreshGroupHeadersEvent : PubSubEvent { }
    public class ReloadReadAndSignDocument : PubSubEvent { }

    public class ReloadTableContentsData
    {
        /// <summary>
        /// Only reload is required. Code and revisionId default to empty strings, not null, so new
        /// ReloadTableContentsData(true) gives Reload true, Code "", RevisionId "" and
        /// ResetGroupMap false. Setters are private, so values are fixed once constructed.
        /// </summary>
        public ReloadTableContentsData(bool reload, string code = "", string revisionId = "", bool resetGroupMap = false)
        {
            Reload = reload;
            Code = code;
            RevisionId = revisionId;
            ResetGroupMap = resetGroupMap;
        }

        public bool Reload { get; private set; }
        public string Code { get; private set; }
        public string RevisionId { get; private set; }
        public bool ResetGroupMap { get; private set; }
    }

    public class RequestAnnotationFilterRefresh : PubSubEvent { }
    public class ReloadTableContentsEvent: PubSubEvent<ReloadTableContentsData> { }
    public class RequestTableFilterRefresh : PubSubEvent<bool> { }
    public class ResetFilterEvent : PubSubEvent { }
    public class ScrollTableSectionEvent: PubSubEvent<double> { }
    public class ScrollToDocumentEvent : PubSubEvent<IDocument> { }
    public class ScrollToSearchResultEvent: PubSubEvent<int> { }
    public class ScrollToTabDataEvent: PubSubEvent<TabData> { }
    public class ScrollToTabEvent : PubSubEvent<int> { }
    public class ShowHierarchicalDocumentsEvent : PubSubEvent { }
    public class TabDataUpdatedEvent : PubSubEvent<IList<TabList>> { }
    public class TableSectionsScrollEvent: PubSubEvent<double> { }
    public class UpdateGroupExpansionEvent : PubSubEvent { }
    public class UpdateFilterEvent : PubSubEvent { }
    public class UpdateSectionsEvent : PubSubEvent<UpdateSectionsEventArgs> { }

    public class UpdateSectionsEventArgs
    {
        /// <summary>
        /// Both values are get-only and set only here, so subscribers cannot change the payload
        /// shared between them.
        /// </summary>
        public UpdateSectionsEventArgs(TabHistory page, bool showChildren)
        {
            Page = page;
            ShowChildren = showChildren;
        }
        public TabHistory Page { get; }
        public bool ShowChildren { get; }
    }
}
