using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;

using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Docunet.Services;

using Dordetro.Core.Model.AppData;
using Dordetro.Core.Model.ListView;
using Dordetro.Core.Services.Interfaces;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// Realm object that represents a Document - also has UI logic from original Document delegate
    /// </summary>
    public class HDocument :
        AppDataBase,
        IHDocumentRecord,
        IDocument,
        IGroupItem,
        IHGroupItem
    {
        readonly DocumentResponseDelegate responseDelegate = new DocumentResponseDelegate();

        private string owner;
        private string type;
        private string code;
        private string revisionId;
        private string nextAction;
        private IHDocumentResponseRecord contents;
        private DateTimeOffset created;
        private DateTimeOffset lastDownloaded;
        private DateTimeOffset lastInstalled;
        private byte[] checksum;
        private bool changed;
        private bool favourite;
        private bool hasUpdate;
        private bool documentIsRead;
        private IGroup parent;
        private IUserService userService;
        private ITagService tagService;
        private int treeDepth;
        private bool isVisible = true;
        private double textScaleFactor = -1;
        private ILayoutService layoutService;

        public bool IsExpanded { get; set; } = true;

        /// <summary>
        /// Any failure to subscribe to display changes is ignored, so construction never fails
        /// because of it.
        /// </summary>
        public HDocument()
        {
            // Check for Display OnSizeChanged event, Bugfix 7345 & 7344
            try
            {
                DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            }
            catch
            {
                // Do nothing
            }
        }

        public string Owner 
        { 
            get 
            { 
                return this.owner; 
            }
            set 
            { 
                this.SetProperty(ref this.owner, value); 
            } 
        }

        public string Type 
        { 
            get 
            { 
                return this.type; 
            }
            set 
            { 
                this.SetProperty(ref this.type, value); 
            } 
        }

        public string Code 
        { 
            get 
            { 
                return this.code; 
            }
            set 
            { 
                this.SetProperty(ref this.code, value); 
            } 
        }

        public string RevisionId 
        { 
            get 
            { 
                return this.revisionId; 
            }
            set 
            { 
                this.SetProperty(ref this.revisionId, value); 
            } 
        }

        public string NextAction 
        { 
            get 
            { 
                return this.nextAction; 
            }
            set 
            { 
                this.SetProperty(ref this.nextAction, value); 
            } 
        }

        public IHDocumentResponseRecord Contents 
        { 
            get 
            { 
                return this.contents; 
            }
            set 
            { 
                this.SetProperty(ref this.contents, value); 
            } 
        }

        public DateTimeOffset Created 
        { 
            get 
            { 
                return this.created; 
            }
            set 
            { 
                this.SetProperty(ref this.created, value); 
            } 
        }

        public DateTimeOffset LastDownloaded 
        { 
            get 
            { 
                return this.lastDownloaded; 
            }
            set 
            { 
                this.SetProperty(ref this.lastDownloaded, value); 
            } 
        }

        public DateTimeOffset LastInstalled 
        { 
            get 
            { 
                return this.lastInstalled; 
            }
            set 
            { 
                this.SetProperty(ref this.lastInstalled, value); 
            } 
        }

        public byte[] Checksum 
        { 
            get 
            { 
                return this.checksum; 
            }
            set 
            { 
                this.SetProperty(ref this.checksum, value); 
            } 
        }

        public bool Changed 
        { 
            get 
            { 
                return this.changed; 
            }
            set 
            { 
                this.SetProperty(ref this.changed, value); 
            } 
        }

        public bool Favourite 
        { 
            get 
            { 
                return this.favourite; 
            }
            set 
            { 
                this.SetProperty(ref this.favourite, value); 
            } 
        }

        public bool HasUpdate 
        { 
            get 
            { 
                return this.hasUpdate; 
            }
            set 
            { 
                this.SetProperty(ref this.hasUpdate, value); 
            } 
        }

        public bool DocumentIsRead 
        { 
            get 
            { 
                return this.documentIsRead; 
            }
            set 
            { 
                this.SetProperty(ref this.documentIsRead, value);
                this.RaisePropertyChanged(nameof(this.ReadAndSignColour));
                this.RaisePropertyChanged(nameof(this.Changed)); // Also update changed flag so it doesn't get lost on page reload
            }
        }

        public bool IsPlaceholder
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Null when Contents does not implement IDocumentResponse. Level, SortKey, Group, Locale
        /// and the table properties dereference it without a check.
        /// </summary>
        public IDocumentResponse Response
        {
            get
            {
                return (this.Contents as IDocumentResponse);
            }
        }

        public int Level
        {
            get
            {
                return this.Response.Level;
            }
        }

        public string SortKey
        {
            get
            {
                return this.Response.SortKey;
            }
        }

        /// <summary>
        /// A null parent gives 0. A non-null parent must be an HGroupDocumentResponse or the cast
        /// throws.
        /// </summary>
        public BigInteger GroupSortKey
        {
            get
            {
                HGroupDocumentResponse group = (HGroupDocumentResponse)this.Contents.Parent;
                if (group != null)
                {
                    return group.SortKeyLong;
                }
                return new BigInteger(0);
            }
        }

        public string Group
        {
            get
            {
                return this.Response.Group;
            }
        }

        public string GroupId
        {
            get
            {
                return this.Response.GroupId;
            }
        }


        public DocumentGroup Grouping { get; private set; }

        /// <summary>
        /// Case-sensitive match on "PDF". A null manual type counts as not PDF.
        /// </summary>
        public bool IsPdf
        {
            get
            {
                string manualType = this.Response.ManualType;
                return (manualType?.Equals("PDF") ?? false);
            }
        }

        public string Locale
        {
            get
            {
                return this.Response.Locale;
            }
        }

        public bool IsVisible
        {
            get { return this.isVisible;  }
            set
            {
                this.SetProperty(ref this.isVisible, value);
            }
        }

        /// <summary>
        /// Empty when there is no response. Otherwise the response is expected to be an
        /// HDocumentResponse.
        /// </summary>
        public string ReadAndSign
        {
            get
            {
                if (this.Response == null)
                {
                    return string.Empty;
                }
                return ((this.Response as HDocumentResponse).ReadAndSign);
            }
        }

        public IGroup Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.SetProperty(ref this.parent, value);
            }
        }

        /// <summary>
        /// Reading this asks a parent HGroup to recount its unread read-and-signs. It is green when
        /// the current user holds a token for DocumentTokenKey, or when no user service can be
        /// resolved, and red otherwise. Any exception, for example a missing current user, gives
        /// Transparent.
        /// </summary>
        public Color ReadAndSignColour
        {
            get
            {
                try
                {
                    if ((this.Parent != null) && (this.Parent is HGroup))
                    {
                        (this.Parent as HGroup).NotifyNumberOfUnreadReadAndSigns();
                    }
                    if (this.userService == null)
                    {
                        // Resolved lazily from the Prism container on first use, then cached for
                        // later reads.
                        this.userService = (IUserService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(IUserService));
                        if (this.userService == null)
                        {
                            return Color.FromHex("#64bd2a");
                        }
                    }
                    if (this.userService.CurrentUser.DocumentTokens.ContainsKey(this.DocumentTokenKey))
                    {
                        return Color.FromHex("#64bd2a");
                    }
                    return Color.Red;
                }
                catch
                {
                    return Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Shown unless the value is empty or the literal string "false".
        /// </summary>
        public bool ReadAndSignVisibility
        {
            get
            {
                return (!string.IsNullOrEmpty(this.ReadAndSign) && this.ReadAndSign != "false");
            }
        }

        public bool IsUpdateAvailable
        {
            get
            {
                return (this.NextAction != null && this.NextAction.Equals("update"));
            }
        }

        /// <summary>
        /// Tag names joined by " | ", for example tags A and B give "A | B". No tags gives an empty
        /// string.
        /// </summary>
        public string Tags
        {
            get
            {
                Tag[] tags = (this.Response as HDocumentResponse).Tags;
                string output = string.Empty;

                if (tags != null)
                {
                    foreach (Tag tag in tags)
                    {
                        if (!string.IsNullOrEmpty(output))
                        {
                            output += " | ";
                        }
                        output += tag.UpdatedName;
                    }
                }
                return output;
            }
        }

        /// <summary>
        /// When a tag service can be resolved, each tag is swapped for the service's shared
        /// instance so selection state matches the tag views; a null shared tag is still added.
        /// Otherwise a new list of the document's own tags is returned. Any failure gives an empty
        /// list.
        /// </summary>
        public List<Tag> TagList
        {
            get
            {
                // the service is created to get the highlighted (selected) tag
                // This can only be found by matching the code name
                try
                {
                    if (this.tagService == null)
                    {
                        try
                        {
                            this.tagService = (ITagService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ITagService));
                        }
                        catch
                        {
                            this.tagService = null;
                        }
                    }
                    Tag[] tags = (this.Response as HDocumentResponse).Tags;
                    
                    if (tags == null)
                    {
                        return new List<Tag>();
                    }
                    
                    if (this.tagService != null)
                    {
                        // .ToList() is used to make a copy of the tags array otherwise HDocument and TagService
                        // will both have a reference to the same tag objects. Any unexpected updates to tags
                        // in the HDocument will be shared with TagService, TagListService and TagTreeService
                        // See CXA0010257 where fetching SharedTag causes the Tree to not draw correctly
                        List<Tag> output = new List<Tag>();
                        foreach (Tag tag in tags.ToList())
                        {
                            Tag sharedTag = this.tagService.GetSharedTag(tag);
                            output.Add(sharedTag);
                            {
                                // Rebuilds the selected-tag colouring as the list is read.
                                sharedTag?.NotifySelectedTag(); // Forces the selected tag coloring to be rebuilt
                            }
                        }

                        return output;
                    }
                    foreach(Tag tag in tags.ToList())
                    {
                        {
                            tag?.NotifySelectedTag(); // Forces the selected tag coloring to be rebuilt
                        }
                    }
                    return tags.ToList();
                }
                catch
                {
                    return new List<Tag>();
                }
            }
        }

        /// <summary>
        /// True only when a response exists with at least one tag.
        /// </summary>
        public bool HasTags
        {
            get
            {
                return (this.Response != null
                    && (this.Response as HDocumentResponse).Tags != null
                    && (this.Response as HDocumentResponse).Tags.Length > 0);
            }
        }

        public string TableTitle
        {
            get
            {
                return this.Response.Title;
            }
        }
        
        public string TableDetail
        {
            get
            {
                return this.Response.RevisionText ?? "";
            }
        }

        public string TableGroup
        {
            get
            {
                return this.Response.Group;
            }
        }

        public bool CanGoBack
        {
            get
            {
                return false;
            }
        }

        public string dateRead
        {
            get
            {
                return string.Empty;
            }
        }

        public bool ShowTitleControl { get; set; }
        /// <summary>
        /// Auto-property with no notification; NotifyActive raises the change.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Colours come from application resources, so both keys must exist in the resource
        /// dictionary.
        /// </summary>
        public Color ItemBackgroundColour
        {
            get
            {
                if (!Active)
                {
                    return (Color)Xamarin.Forms.Application.Current.Resources["webviewBackground"];
                }
                return (Color)Xamarin.Forms.Application.Current.Resources["listItemHighlighted"];
            }
        }

        /// <summary>
        /// A document is a leaf: each read returns a new empty collection.
        /// </summary>
        public ObservableCollection<IHGroupItem> Children
        {
            get
            {
                return new ObservableCollection<IHGroupItem>();
            }
        }

        public List<long> SortKeyList
        {
            get
            {
                return (this.Contents as HDocumentResponse).SortKeyList;
            }
        }

        public long SortKeyLong
        {
            get
            {
                return (this.Contents as HDocumentResponse).SortKeyLong;
            }
        }

        /// <summary>
        /// Code and revision joined with no separator, for example "OM-A" and "12" give "OM-A12".
        /// </summary>
        public string Key
        {
            get
            {
                return this.Code + this.RevisionId;
            }
        }

        public string UnreadCount
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Code, revision and S3 key joined with dashes, for example "OM-A-12-" followed by the
        /// key. With no HDocumentResponse the key part is empty and a trailing dash remains.
        /// </summary>
        public string DocumentTokenKey
        {
            get
            {
                return this.Code + "-" + this.RevisionId + "-" + (this.Response as HDocumentResponse)?.S3Key;
            }
        }

        public int TreeDepth
        {
            get
            {
                return this.treeDepth;
            }
            set
            {
                this.SetProperty(ref this.treeDepth, value);
            }
        }

        /// <summary>
        /// A value from 1.0 to 2.0 that can be multiplied with fontsizes on the screens to scale
        /// the user interface
        /// </summary>
        public double TextScaleFactor 
        {
            // -1 means not loaded yet. The first read takes the size from the layout configuration
            // and resolves LayoutService if needed.
            get
            {
                if (this.textScaleFactor == -1)
                {
                    
                    this.textScaleFactor = this.LayoutService.DocunetConfiguration.TextSize;
                }
                return this.textScaleFactor;
            }
            set
            {
                this.SetProperty(ref this.textScaleFactor, value);
            }
        }

        /// <summary>
        /// Resolved once. A missing configuration is reset before use. Events are subscribed only
        /// on this first resolve, so handlers are attached once per instance.
        /// </summary>
        public ILayoutService LayoutService
        {
            get
            {
                if (this.layoutService == null)
                {
                    this.layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    if (this.LayoutService.DocunetConfiguration == null)
                    {
                        this.LayoutService.ResetLayout();
                    }
                    this.LayoutService.OnTextSizeChanged += this.LayoutService_OnTextSizeChanged;
                    this.LayoutService.OnMasterPageWidthChanged += this.LayoutService_OnMasterPageWidthChanged;
                }
                return this.layoutService;
            }
        }

        public void NotifyUpdateAvailable()
        {
            this.RaisePropertyChanged(nameof(this.IsUpdateAvailable));
        }

        /// <summary>
        /// A null code leaves Active unchanged, but the notifications are still raised. Active is
        /// an auto-property, so the raise is done here.
        /// </summary>
        public void NotifyActive(string currentCode, string revisionId)
        {
            if ((currentCode != null))
            {
                this.Active = this.Code.Equals(currentCode) && this.RevisionId.Equals(revisionId);
            }
            this.RaisePropertyChanged(nameof(this.Active));
            this.RaisePropertyChanged(nameof(this.ItemBackgroundColour));
            this.RaisePropertyChanged(nameof(this.ReadAndSignColour));
            this.ReadAndSignColourChange();
        }

        public void NotifyContentsChanged()
        {
            this.RaisePropertyChanged(nameof(this.Contents));
        }

        public void NotifyBackgroundChanged()
        {
            this.RaisePropertyChanged(nameof(this.ItemBackgroundColour));
        }

        public void NotifyTitleChange()
        {
            this.RaisePropertyChanged(nameof(this.TableTitle));
            this.RaisePropertyChanged(nameof(this.TableDetail));
        }

        public void ReadAndSignColourChange()
        {
            this.RaisePropertyChanged(nameof(this.DocumentIsRead));
            this.RaisePropertyChanged(nameof(this.ReadAndSignColour));
        }

        public override string ToString()
        {
            return $"{this.Code} {this.RevisionId} {this.TableTitle} {this.Group} Is Favourite {Favourite}";
        }

        /// <summary>
        /// Equality is by Id only, so clones and reloaded copies compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is HDocument document)
            {
                return document.Id == this.Id;
            }
            return false;
        }

        /// <summary>
        /// This is used when the control will be directly within the title column
        /// Since titles are wrapped if they do not fit on the page, the control and
        /// Title need to fit within the unwrapped space<br/>
        /// This used to work when the table only had text columns
        /// However, the UI is more complex with multiple controls in line with the document names, dynamically calculated
        /// and the Label's wrapping functionality seems to have stopped working.<br/>
        /// The new approach will calculate if the name of the document + any additional controls will fit on a line
        /// </summary>
        /// <param name="label">The first sizable control on the line with the document name</param>
        /// <param name="availableWidth">The unused width of the tree, after the indentation for the depth of this control. </param>
        public void ShouldShowTitleControl(Label label, double availableWidth)
        {
            // An empty label leaves ShowTitleControl unchanged. availableWidth -1 means the width
            // is unknown: fall back to 240 minus 10 per level, for example Level 2 gives 220.
            // Otherwise 40 is reserved for the control.
            if (!string.IsNullOrEmpty(label.Text))
            {
                availableWidth = availableWidth == -1 ? 240 - Level * 10 : availableWidth -40;
                // Measuring without limits gives the single-line width, which is compared with the
                // space left.
                SizeRequest size = label.Measure(double.MaxValue, double.MaxValue);
                this.ShowTitleControl = size.Request.Width > availableWidth;
                this.RaisePropertyChanged(nameof(this.ShowTitleControl));
            }
        }

        /// <summary>
        /// Bugfix 3961 says that Font Size is not updated for table of contents
        /// If the backing property is not replicated then they move when scrolled
        /// </summary>
        /// <param name="sender">DocumentNav Service is Source</param>
        /// <param name="e"></param>
        public void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            this.TextScaleFactor = e;
        }

        /// <summary>
        /// Create a copy of document - this is a <i>shallow</i> copy
        /// It does not create a copy of everything in the Children property
        /// ; but will be used as the basis for a tree node representing the table of 
        /// contents.<br/>
        /// This is needed because if the isVisible property is toggled to manage whether it appears in the tree, the 
        /// underlying document is also changed. The documents are also used to track whether they have been read
        /// </summary>
        /// <returns></returns>
        public HDocument Clone()
        {
            // Shallow: Contents, Parent and the Checksum array are shared with the original. The
            // Id is copied, so Equals treats the clone as the same document. TreeDepth, the text
            // scale and resolved services are not copied and start fresh.
            var clone = new HDocument
            {
                Id = this.Id,
                Active = this.Active,
                Changed = this.Changed,
                Checksum = this.Checksum,
                Code = this.Code,
                Contents = this.Contents,
                Created = this.Created,
                DocumentIsRead = this.DocumentIsRead,
                Favourite = this.Favourite,
                Grouping = this.Grouping,
                HasUpdate = this.HasUpdate,
                IsExpanded = this.IsExpanded,
                IsVisible = this.IsVisible,
                LastDownloaded = this.LastDownloaded,
                LastInstalled = this.LastInstalled,
                NextAction = this.NextAction,
                Owner = this.Owner,
                Parent = this.Parent,
                RevisionId = this.RevisionId,
                ShowTitleControl = this.ShowTitleControl,
                Type = this.Type
            };
            return clone;
        }

        /// <summary>
        /// Raising Level makes bound views recompute layout that depends on depth and width.
        /// </summary>
        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // Decided that this might take too long to run all the time
            // Especially before the document has been rendered; but in case size
            // needs to be updated this is provided
            this.RaisePropertyChanged(nameof(this.Level));
        }

        /// <summary>
        /// Same relayout trigger as a display change, used when the master page width changes.
        /// </summary>
        private void LayoutService_OnMasterPageWidthChanged(object sender, double e)
        {
            this.RaisePropertyChanged(nameof(this.Level));
        }
    }
}
