/*
 * A bindable record of an installed CrewNet notice that is also used as a document, a list item
 * and a member of a notice group. Each stored property keeps its value in a private field and goes
 * through SetProperty. The list texts come from Contents, which is the server's description of the
 * notice. IsRead, IsUpdateAvailable and ShowTitleControl are computed or set without their own
 * notifying setter, so change events for them are raised by dateRead, NotifyUpdateAvailable and
 * ShouldShowTitleControl. Equality and hashing use the string Id key, not the numeric notice id.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Dordetro.Core.Model.AppData;
using Xamarin.Forms;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// An installed CrewNet notice (a PDF). Its Code is the notice id; dateRead is set once the
    /// user has read it and noticeSynced once the server has the read receipt.
    /// </summary>
    public class CrewNetDocument : AppDataBase, ICrewNetDocumentRecord, IDocument, IGroupItem, IHGroupItem
    {
        private int noticeId;
        private string read;
        private bool synced;
        private string owner;
        private string revisionId;
        private string nextAction;
        private ICrewNetDocumentResponseRecord contents;
        private DateTimeOffset created;
        private DateTimeOffset lastDownloaded;
        private DateTimeOffset lastInstalled;
        private byte[] checksum;
        private bool changed;
        private bool favourite;
        private string locale;
        private bool hasUpdate;
        private string unreadCount;
        private bool isExpanded = true;
        private bool isCrewnet = true;
        private HCrewnetGroup parent;

        public int id { get => noticeId; set => SetProperty(ref noticeId, value); }
        /// <summary>
        /// ReadAndSignColourChange runs after every assignment, even one that leaves the value
        /// unchanged, so IsRead is announced whenever dateRead is set.
        /// </summary>
        public string dateRead { get => read; set { SetProperty(ref read, value); ReadAndSignColourChange(); } }
        public bool noticeSynced { get => synced; set => SetProperty(ref synced, value); }
        public string Owner { get => owner; set => SetProperty(ref owner, value); }
        public string RevisionId { get => revisionId; set => SetProperty(ref revisionId, value); }
        public string NextAction { get => nextAction; set => SetProperty(ref nextAction, value); }
        public ICrewNetDocumentResponseRecord Contents { get => contents; set => SetProperty(ref contents, value); }
        public DateTimeOffset Created { get => created; set => SetProperty(ref created, value); }
        public DateTimeOffset LastDownloaded { get => lastDownloaded; set => SetProperty(ref lastDownloaded, value); }
        public DateTimeOffset LastInstalled { get => lastInstalled; set => SetProperty(ref lastInstalled, value); }
        public byte[] Checksum { get => checksum; set => SetProperty(ref checksum, value); }
        public bool Changed { get => changed; set => SetProperty(ref changed, value); }
        public bool Favourite { get => favourite; set => SetProperty(ref favourite, value); }
        public string Locale { get => locale; set => SetProperty(ref locale, value); }
        public bool HasUpdate { get => hasUpdate; set => SetProperty(ref hasUpdate, value); }
        public string UnreadCount { get => unreadCount; set => SetProperty(ref unreadCount, value); }
        public bool IsExpanded { get => isExpanded; set => SetProperty(ref isExpanded, value); }
        public bool IsCrewnet { get => isCrewnet; set => SetProperty(ref isCrewnet, value); }

        /// <summary>
        /// Follows id; assignments are discarded.
        /// </summary>
        public string Code { get => Convert.ToString(id); set { } }

        /// <summary>
        /// This is null when Contents is not an IDocumentResponse; CrewNetDocumentResponse
        /// implements both interfaces, so it passes through.
        /// </summary>
        public IDocumentResponse Response => Contents as IDocumentResponse;
        public string Group => "CrewNet";
        public string GroupId => Group;
        public string TableGroup => "CrewNet";
        /// <summary>
        /// Empty rather than null when Contents is missing, so list cells never bind to null.
        /// </summary>
        public string TableTitle => Contents?.title ?? string.Empty;
        public string TableDetail => Contents?.noticeNumber ?? string.Empty;
        public bool IsPdf => true;
        /// <summary>
        /// The match is exact and case-sensitive: "Update" or a null NextAction give false.
        /// </summary>
        public bool IsUpdateAvailable => NextAction != null && NextAction.Equals("update");
        public bool CanGoBack => false;
        public bool Active { get; set; }
        public double TextScaleFactor => 1;
        public int Level => 2;
        /// <summary>
        /// Same constant as the default SortKey of CrewNetDocumentResponse.
        /// </summary>
        public string SortKey => "9999";

        /// <summary>
        /// Notices sort after every document group.
        /// </summary>
        public BigInteger GroupSortKey => 9999999999999999999;

        /// <summary>
        /// A new one-element list on each read, holding the largest long so the notice orders last.
        /// </summary>
        public List<long> SortKeyList => new List<long> { long.MaxValue };

        /// <summary>
        /// Only an HCrewnetGroup can hold a notice; any other group throws InvalidCastException.
        /// </summary>
        public IGroup Parent { get => parent; set => parent = (HCrewnetGroup)value; }

        /// <summary>
        /// Any non-empty dateRead counts as read; its text is not parsed.
        /// </summary>
        public bool IsRead => !string.IsNullOrEmpty(dateRead);

        public bool ShowTitleControl { get; set; }

        /// <summary>
        /// IsUpdateAvailable has no setter, so a change to NextAction reaches bindings only through
        /// this call.
        /// </summary>
        public void NotifyUpdateAvailable() => RaisePropertyChanged(nameof(IsUpdateAvailable));

        public void ShouldShowTitleControl(Label label, double availableWidth)
        {
            // With an empty label nothing is measured and ShowTitleControl keeps its old value.
            if (!string.IsNullOrEmpty(label.Text))
            {
                // An unknown width (-1) becomes 240 - 2*10 = 220 at this level; otherwise 40 is
                // kept back, so 300 becomes 260.
                availableWidth = availableWidth == -1 ? 240 - Level * 10 : availableWidth - 40;
                // Unbounded constraints give the label's natural one-line width.
                SizeRequest size = label.Measure(double.MaxValue, double.MaxValue);
                ShowTitleControl = size.Request.Width > availableWidth;
                RaisePropertyChanged(nameof(ShowTitleControl));
            }
        }

        /// <summary>
        /// Tells bindings that the read state of the notice changed.
        /// </summary>
        public void ReadAndSignColourChange()
        {
            RaisePropertyChanged(nameof(dateRead));
            RaisePropertyChanged(nameof(IsRead));
        }

        public override string ToString() => $"{Code} {RevisionId} {TableTitle}";

        /// <summary>
        /// Two notices with the same id but different Id keys are unequal; two with null Id are
        /// equal, which matches the hash of 0.
        /// </summary>
        public override bool Equals(object obj) => obj is CrewNetDocument document && document.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }
}
