/*
 * Models the root of a document-group tree. It holds its own documents and nested groups, merges
 * them into one sorted child list for display, and flattens the whole subtree into a single
 * document list. When it has no children, it yields one placeholder item whose settings depend on
 * the group name and the install flag. Text scale is read lazily from the layout service in the
 * Prism container, and later changes arrive through a weak subscription. NotifyInstall re-raises
 * the header label properties so bound views rerun the converter against current contents.
 */
using Docunet.Converters;
using Docunet.Model.AppData.Documents;
using Docunet.Extensions;
using Docunet.Services;
using Prism.Mvvm;
using Prism.Unity;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Docunet.Model.Documents
{
    /// <summary>
    /// Parent, UIParent, DownloadStarted, SortKeyLong and Level return constants, so this node
    /// always reports level 0 and no parent.
    /// </summary>
    public class HTopLevelGroupResponse : BindableBase, IHGroupResponse
    {
        /// <summary>
        /// Picks the placeholder FilterType: "Installed" when true, "Updates" otherwise.
        /// </summary>
        private readonly bool isInstallsActive;

        private ILayoutService layoutService;

        private readonly UpdateGroupHeaderLabelConverter updateGroupHeaderLabelConverter = new UpdateGroupHeaderLabelConverter();

        private readonly List<HDocumentResponse> docs = new List<HDocumentResponse>();
        private readonly List<HGroupDocumentResponse> groups = new List<HGroupDocumentResponse>();
        /// <summary>
        /// -1 means not yet loaded; the first read of TextScaleFactor replaces it with the
        /// configured size.
        /// </summary>
        private double textScaleFactor = -1;

        private bool isExpanded = true;

        public HTopLevelGroupResponse(string name, bool installsActive)
        {
            Name = name;
            isInstallsActive = installsActive;
        }

        public string Name { get; set; }

        /// <summary>
        /// The setter discards its value, so a parent can never be attached to this root.
        /// </summary>
        public HGroupDocumentResponse Parent { 
            get { return null; } 
            set { /* empty */ } 
        }

        public IHGroupResponse UIParent { 
            get { return null; } 
            set { /* empty */ } 
        }

        /// <summary>
        /// Returns a copy, so changing the returned list leaves the group untouched; use the Add
        /// and Remove methods instead.
        /// </summary>
        public List<HDocumentResponse> Documents => docs.ToList();

        public List<HGroupDocumentResponse> Groups => groups.ToList();

        /// <summary>
        /// Built anew from fresh copies on every read, so each binding read receives a new
        /// collection.
        /// </summary>
        public ObservableCollection<IHGroupResponse> Children
        {
            get
            {
                var items = new List<IHGroupResponse>();
                items.AddRange(Documents);
                items.AddRange(Groups);

                // With no documents and no groups, the single placeholder is returned without
                // sorting.
                if (items.Count == 0)
                {
                    var documentUnavailable = GetHDocumentUnavailable();
                    items.Add(documentUnavailable);
                    return new ObservableCollection<IHGroupResponse>(items);
                }

                // OrderBy is stable, so items with equal SortKeyLong keep the
                // documents-before-groups order.
                return new ObservableCollection<IHGroupResponse>(items.OrderBy(i => i.SortKeyLong));
            }
        }

        /// <summary>
        /// Direct documents come first, then each group's documents depth-first; e.g. docs [A] and
        /// group G1 with [B] plus subgroup G2 with [C] yield A, B, C.
        /// </summary>
        public List<IDocumentResponse> FlattenedDocuments
        {
            get
            {
                var responses = new List<IDocumentResponse>();
                responses.AddRange(Documents);
                responses.AddRange(GetDocumentsFromGroups(Groups));
                return responses;
            }
        }

        public double TextScaleFactor
        {
            get
            {
                // An exact match on -1 triggers the lazy load, so storing -1 later forces a
                // re-read from configuration.
                if (textScaleFactor == -1)
                {
                    textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }

                return textScaleFactor;
            }
            set => SetProperty(ref textScaleFactor, value);
        }

        /// <summary>
        /// Returns the object itself; raising a change for This makes bindings on it re-evaluate
        /// converters that take the whole group.
        /// </summary>
        public IHGroupResponse This => this;

        public bool DownloadStarted
        {
            get { return false; }
            set { /* empty */ }
        }

        public long SortKeyLong => 0;

        public string SortKey { get; set; }

        public string Owner { get; set; }

        public int Level => GetLevel();

        public bool IsExpanded
        {
            get => isExpanded;
            set 
            {
                isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            } 
        }

        public string UpdateGroupHeaderLabel => updateGroupHeaderLabelConverter.GetUpdateGroupHeaderLabel(this);

        public string InstallGroupHeaderLabel => updateGroupHeaderLabelConverter.GetInstallGroupHeaderLabel(this);

        /// <summary>
        /// Resolved on first use. A missing configuration is reset before the subscription, so
        /// TextScaleFactor can read TextSize.
        /// </summary>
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

                    // Subscribed once per instance; the handler holds this object only weakly, so
                    // the service does not keep discarded groups alive.
                    layoutService.SubscribeTextSizeWeakly(this, (group, sender, size) => group.LayoutService_OnTextSizeChanged(sender, size));
                }

                return layoutService;
            }
        }

        public void AddDocument(HDocumentResponse document)
        {
            docs.Add(document);
        }

        public void AddDocumentRange(IList<HDocumentResponse> documents)
        {
            docs.AddRange(documents);
        }

        public void ClearDocuments()
        {
            docs.Clear();
        }

        public void AddGroup(HGroupDocumentResponse group)
        {
            groups.Add(group);
        }

        public void AddGroupRange(IList<HGroupDocumentResponse> group)
        {
            groups.AddRange(group);
        }

        public void ClearGroups()
        {
            groups.Clear();
        }

        public bool RemoveGroup(HGroupDocumentResponse group) => groups.Remove(group);

        public bool RemoveDocument(HDocumentResponse document) => docs.Remove(document);

        /// <summary>
        /// Raises change for This and both header labels, so their values are recomputed from the
        /// current documents and groups.
        /// </summary>
        public void NotifyInstall()
        {
            RaisePropertyChanged(nameof(This));
            RaisePropertyChanged(nameof(UpdateGroupHeaderLabel));
            RaisePropertyChanged(nameof(InstallGroupHeaderLabel));
        }

        public int GetLevel()
        {
            return 0;
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }

        /// <summary>
        /// Recursive: each group contributes its own documents before those of its subgroups, in
        /// list order.
        /// </summary>
        private List<HDocumentResponse> GetDocumentsFromGroups(IList<HGroupDocumentResponse> groups)
        {
            var list = new List<HDocumentResponse>();

            foreach (HGroupDocumentResponse group in groups)
            {
                list.AddRange(group.Documents);
                list.AddRange(GetDocumentsFromGroups(group.Groups));
            }

            return list;
        }

        /// <summary>
        /// Name is matched exactly and case-sensitively: "Mandatory Documents" gives a mandatory
        /// update placeholder, "Optional Documents To Update" a non-mandatory update one, and any
        /// other name an "add" placeholder.
        /// </summary>
        private HDocumentUnavailable GetHDocumentUnavailable()
        {
            if ("Mandatory Documents".Equals(Name))
            {
                return new HDocumentUnavailable
                {
                    Mandatory = true,
                    NoDocumentsPresent = true,
                    Action = "update",
                    FilterType = isInstallsActive ? "Installed" : "Updates",

                };
            }

            if ("Optional Documents To Update".Equals(Name))
            {
                return new HDocumentUnavailable
                {
                    Mandatory = false,
                    NoDocumentsPresent = true,
                    Action = "update",
                    FilterType = isInstallsActive ? "Installed" : "Updates",
                };
            }

            var toReturn = new HDocumentUnavailable
            {
                Mandatory = false,
                NoDocumentsPresent = true,
                Action = "add",
                FilterType = isInstallsActive ? "Installed" : "Updates",
            };
            return toReturn;
        }
    }
}
