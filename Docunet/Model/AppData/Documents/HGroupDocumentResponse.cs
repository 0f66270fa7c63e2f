using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Extensions;
using Docunet.Services;
using Dordetro.Core.Model.AppData;
using Newtonsoft.Json.Linq;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// A document group from the update check, backed by the server's group JSON ({id, name,
    /// sortKey, ...}) like HDocumentResponse. It holds its documents and subgroups in memory; only
    /// the record fields (Id, Owner, Parent, id, JSON) are stored.
    /// </summary>
    public class HGroupDocumentResponse : AppDataBase, IHGroupDocumentResponseRecord, IHGroupResponse
    {
        private readonly List<HDocumentResponse> docs = new List<HDocumentResponse>();
        private readonly List<HGroupDocumentResponse> groups = new List<HGroupDocumentResponse>();
        private string owner;
        private IHGroupDocumentResponseRecord parent;
        private long groupId;
        private string json = "{}";
        private JObject parsedJSON;
        private bool isExpanded = true;
        private double textScaleFactor = -1;
        private ILayoutService layoutService;

        public string JSON
        {
            get => json;
            set
            {
                SetProperty(ref json, value);
                parsedJSON = null;
            }
        }

        public string Owner
        {
            get => owner;
            set => SetProperty(ref owner, value);
        }

        public IHGroupDocumentResponseRecord Parent
        {
            get => parent;
            set => SetProperty(ref parent, value);
        }

        HGroupDocumentResponse IHGroupResponse.Parent
        {
            get => Parent as HGroupDocumentResponse;
            set => Parent = value;
        }

        /// <summary>
        /// The server's group id; until one is set it is read from the JSON "id".
        /// </summary>
        public long id
        {
            get => groupId != 0 ? groupId : ParsedJSON["id"]?.Value<long>() ?? 0;
            set => SetProperty(ref groupId, value);
        }

        public string Name => ParsedJSON["name"]?.Value<string>() ?? string.Empty;

        public long SortKeyLong => ParsedJSON["sortKey"]?.Value<long>() ?? 0;

        public string SortKey
        {
            get => SortKeyLong.ToString();
            set { }
        }

        /// <summary>
        /// The sort keys from the root group down to this one, as a new list on each read.
        /// </summary>
        public List<long> SortKeyList
        {
            get
            {
                var list = (Parent as HGroupDocumentResponse)?.SortKeyList ?? new List<long>();
                list.Add(SortKeyLong);
                return list;
            }
        }

        /// <summary>
        /// The ids of the groups from the root down to this one, joined by "-".
        /// </summary>
        public string GroupId
        {
            get
            {
                var ancestors = BuildGroupId();
                return string.IsNullOrEmpty(ancestors) ? Id : ancestors + "-" + Id;
            }
        }

        public IHGroupResponse UIParent { get; set; }

        /// <summary>
        /// Copies, so adding to or removing from the result leaves the group unchanged.
        /// </summary>
        public List<HDocumentResponse> Documents => docs.ToList();

        public List<HGroupDocumentResponse> Groups => groups.ToList();

        /// <summary>
        /// Documents and subgroups in one list ordered by SortKeyLong, rebuilt on each read.
        /// </summary>
        public ObservableCollection<IHGroupResponse> Children
        {
            get
            {
                var items = new List<IHGroupResponse>();
                items.AddRange(docs);
                items.AddRange(groups);
                return new ObservableCollection<IHGroupResponse>(items.OrderBy(i => i.SortKeyLong));
            }
        }

        /// <summary>
        /// True while any document of the group or of its subgroups downloads; setting it starts or
        /// stops them all.
        /// </summary>
        public bool DownloadStarted
        {
            get => docs.Any(d => d.DownloadStarted) || groups.Any(g => g.DownloadStarted);
            set
            {
                docs.ForEach(d => d.DownloadStarted = value);
                groups.ForEach(g => g.DownloadStarted = value);
                RaisePropertyChanged(nameof(DownloadStarted));
            }
        }

        public int Level => GetLevel();

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }

        public double TextScaleFactor
        {
            get
            {
                if (textScaleFactor == -1)
                {
                    textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }
                return textScaleFactor;
            }
            set => SetProperty(ref textScaleFactor, value);
        }

        private ILayoutService LayoutService
        {
            get
            {
                if (layoutService == null)
                {
                    layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    if (layoutService.DocunetConfiguration == null)
                    {
                        layoutService.ResetLayout();
                    }
                    layoutService.SubscribeTextSizeWeakly(this, (group, sender, size) => group.TextScaleFactor = size);
                }
                return layoutService;
            }
        }

        private JObject ParsedJSON => parsedJSON ?? (parsedJSON = JObject.Parse(JSON ?? "{}"));

        public void AddDocument(HDocumentResponse document) => docs.Add(document);

        public void AddGroup(HGroupDocumentResponse group) => groups.Add(group);

        public bool RemoveDocument(HDocumentResponse document) => docs.Remove(document);

        public bool RemoveGroup(HGroupDocumentResponse group) => groups.Remove(group);

        public void ClearDocuments() => docs.Clear();

        /// <summary>
        /// A top-level group is level 1; each parent group adds one.
        /// </summary>
        public int GetLevel()
        {
            var parentGroup = Parent as HGroupDocumentResponse;
            return parentGroup == null ? 1 : parentGroup.GetLevel() + 1;
        }

        public void NotifyInstall()
        {
            RaisePropertyChanged(nameof(DownloadStarted));
            RaisePropertyChanged(nameof(Children));
        }

        /// <summary>
        /// The ids of the parent groups from the root down, joined by "-"; empty at the top.
        /// </summary>
        internal string BuildGroupId()
        {
            if (Parent == null)
            {
                return string.Empty;
            }
            var ancestors = (Parent as HGroupDocumentResponse)?.BuildGroupId();
            return string.IsNullOrEmpty(ancestors) ? Parent.Id : ancestors + "-" + Parent.Id;
        }

        public override string ToString() => $"{Name} {id}";
    }
}
