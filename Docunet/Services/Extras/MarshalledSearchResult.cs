/*
 * Wraps either a native search hit or a plain document as a list-view group item. The native
 * constructor copies the title, table-of-contents id and page sequence out of the struct, while
 * table text, favourite flag and sort keys are delegated to the referenced document. Title and
 * Active changes are posted to the main thread. TextScaleFactor is first read from a layout
 * service resolved on demand, which then pushes text-size changes back through a weak
 * subscription. Equality pins a result to one anchor in one document revision, and NotifyAnchor
 * uses it to mark the matching row active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using Docunet.Extensions;
using Docunet.Model.Documents;
using Dordetro.Core.Model.ListView;
using Dordetro.Core.Utilities.Unsafe;
using Xamarin.Essentials;

namespace Docunet.Services.Extras
{
    public class MarshalledSearchResult : IGroupItem, INotifyPropertyChanged
    {
        private bool active;
        private ILayoutService layoutService;
        private string title;
        private List<long> tableSortKeyList = new List<long>();
        /// <summary>
        /// -1 is a sentinel meaning the size has not been read from the layout service yet.
        /// </summary>
        private double textScaleFactor = -1;
        /// <summary>
        /// Empty means the joined key has not been built yet; the getter fills and caches it.
        /// </summary>
        private string tableSortKey = string.Empty;

        /// <summary>
        /// Only the document is set, so TableOfContentsIdentifier stays null and PageSequence stays
        /// 0; Equals is then always false and NotifyAnchor ignores this instance.
        /// </summary>
        public MarshalledSearchResult(IDocument document)
        {
            ReferencedDocument = document;
        }

        /// <summary>
        /// Native UTF-8 strings are converted to managed strings here and the struct itself is not
        /// kept; Title goes through its setter, so a change notification is posted.
        /// </summary>
        public MarshalledSearchResult(libsearch_search_result result, IDocument document, int selectedFilter)
        {
            Title = UnsafeUtils.StringFromNativeUTF8(result.ls_sr_title);
            TableOfContentsIdentifier = UnsafeUtils.StringFromNativeUTF8(result.ls_sr_tocId);
            PageSequence = result.ls_sr_pageSequence;
            ReferencedDocument = document;
            SelectedFilter = selectedFilter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int SelectedFilter { get; set; }

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title))));                
            }
        }

        public string TableOfContentsIdentifier { get; set; }

        public int PageSequence { get; set; }

        public IDocument ReferencedDocument { get; set; }

        /// <summary>
        /// These pass straight through to ReferencedDocument, which must be non-null when they are
        /// read.
        /// </summary>
        public string TableTitle => ReferencedDocument.TableTitle;

        public string TableDetail => ReferencedDocument.TableDetail;

        public string TableGroup => ReferencedDocument.TableGroup;

        public string TableSortKey
        {
            get
            {
                // Built only once, e.g. SortKeyList {3, 12, 7} becomes "3-12-7", with a dash
                // between items and none after the last; if the document is not an IHGroupItem or
                // its list is empty, the key stays empty and is retried on the next read.
                if (string.IsNullOrEmpty(tableSortKey))
                {
                    var groupDocument = ReferencedDocument as IHGroupItem;

                    if (groupDocument != null)
                    {
                        var sortKeyList = groupDocument.SortKeyList;
                        var count = 0;

                        foreach (var item in sortKeyList)
                        {
                            tableSortKey += item.ToString();

                            if (++count < sortKeyList.Count)
                            {
                                tableSortKey += "-";
                            }
                        }
                    }
                }

                return tableSortKey;
            }
        }

        public List<long> TableSortKeyList
        {
            get
            {
                var groupDocument = ReferencedDocument as IHGroupItem;

                if (groupDocument != null)
                {
                    // Re-read on every access, so a group document's current list is returned;
                    // otherwise the last stored list (initially empty) comes back.
                    tableSortKeyList = groupDocument.SortKeyList;
                }

                return tableSortKeyList;
            }
        }

        /// <summary>
        /// Search hits have no read date or unread count, so these are always empty.
        /// </summary>
        public string dateRead => string.Empty;

        public string UnreadCount => string.Empty;

        public bool Favourite
        {
            get { return ReferencedDocument.Favourite; }
            set { ReferencedDocument.Favourite = value; }
        }

        public bool CanGoBack => false;

        /// <summary>
        /// Parsed afresh on each read; a sort key string that is not an integer makes
        /// BigInteger.Parse throw.
        /// </summary>
        public BigInteger SortKey => System.Numerics.BigInteger.Parse(ReferencedDocument.Response.SortKey);

        public bool HasMore { get; set; }

        public bool HasLess { get; set; }

        public bool Active
        {
            get
            {
                return active;
            }

            set
            {
                active = value;
                MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Active))));                
            }
        }

        public double TextScaleFactor
        {
            get
            {
                // Exact comparison with the sentinel; a stored value of -1 would cause a re-read
                // every time.
                if (textScaleFactor == -1)
                {
                    textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }

                return textScaleFactor;
            }

            set
            {
                textScaleFactor = value;
                // Unlike Title and Active, this is raised synchronously on the caller's thread,
                // including when the layout service reports a new size.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextScaleFactor)));
            }
        }

        public string ActiveProperty => nameof(Active);

        private ILayoutService LayoutService
        {
            get
            {
                // The layout service is resolved and subscribed to once per instance, holding this
                // result only weakly. A missing configuration is reset first so the TextSize read
                // does not hit null.
                if (layoutService == null)
                {
                    layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));

                    if (layoutService.DocunetConfiguration == null)
                    {
                        layoutService.ResetLayout();
                    }

                    layoutService.SubscribeTextSizeWeakly(this, (result, sender, size) => result.LayoutService_OnTextSizeChanged(sender, size));
                }

                return layoutService;
            }
        }

        public void NotifyActive()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Active)));
        }

        public void NotifyAnchor(MarshalledSearchResult result)
        {
            // Document-only results have no identifier and are never toggled.
            if (TableOfContentsIdentifier != null)
            {
                // The setter posts an Active notification to the main thread, and the next line
                // raises one immediately as well, so listeners can receive two.
                Active = Equals(result);                
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ActiveProperty));
            }            
        }

        /// <summary>
        /// Title and SelectedFilter are ignored; results missing an identifier or document never
        /// equal anything, including themselves.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherMarshalledResult = obj as MarshalledSearchResult;
            return otherMarshalledResult != null &&
                   TableOfContentsIdentifier != null && ReferencedDocument != null &&
                   otherMarshalledResult.TableOfContentsIdentifier != null && otherMarshalledResult.ReferencedDocument != null &&
                   TableOfContentsIdentifier.Equals(otherMarshalledResult.TableOfContentsIdentifier) &&
                   PageSequence == otherMarshalledResult.PageSequence &&
                   ReferencedDocument.Code.Equals(otherMarshalledResult.ReferencedDocument.Code) &&
                   ReferencedDocument.RevisionId.Equals(otherMarshalledResult.ReferencedDocument.RevisionId);
        }

        /// <summary>
        /// Routed through the setter so bindings see the new size.
        /// </summary>
        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }
    }
}
