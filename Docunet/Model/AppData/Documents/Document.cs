using System;
using System.Numerics;
using Docunet.Model.DataInterfaces;
using Docunet.Model.Documents;
using Dordetro.Core.Model.AppData;
using Xamarin.Forms;

namespace Docunet.Model.AppData.Documents
{
    /// <summary>
    /// An installed document of the flat (pre-hierarchy) kind; its Contents is the
    /// DocumentResponse it was installed from.
    /// </summary>
    public class Document : AppDataBase, IDocumentRecord, IDocument
    {
        private string owner;
        private string code;
        private string revisionId;
        private IDocumentResponseRecord contents;
        private DateTimeOffset created;
        private DateTimeOffset lastDownloaded;
        private DateTimeOffset lastInstalled;
        private byte[] checksum;
        private bool changed;
        private bool favourite;
        private bool hasUpdate;
        private string nextAction;

        public string Owner { get => owner; set => SetProperty(ref owner, value); }
        public string Code { get => code; set => SetProperty(ref code, value); }
        public string RevisionId { get => revisionId; set => SetProperty(ref revisionId, value); }
        public IDocumentResponseRecord Contents { get => contents; set => SetProperty(ref contents, value); }
        public DateTimeOffset Created { get => created; set => SetProperty(ref created, value); }
        public DateTimeOffset LastDownloaded { get => lastDownloaded; set => SetProperty(ref lastDownloaded, value); }
        public DateTimeOffset LastInstalled { get => lastInstalled; set => SetProperty(ref lastInstalled, value); }
        public byte[] Checksum { get => checksum; set => SetProperty(ref checksum, value); }
        public bool Changed { get => changed; set => SetProperty(ref changed, value); }
        public bool Favourite { get => favourite; set => SetProperty(ref favourite, value); }
        public bool HasUpdate { get => hasUpdate; set => SetProperty(ref hasUpdate, value); }
        public string NextAction { get => nextAction; set => SetProperty(ref nextAction, value); }

        /// <summary>
        /// The contents as a response; null when Contents is not a DocumentResponse.
        /// </summary>
        public IDocumentResponse Response => Contents as IDocumentResponse;

        public string Group => Response?.Group;
        public string GroupId => Response?.GroupId;

        /// <summary>
        /// A flat document has no group tree, so all sort at 0.
        /// </summary>
        public BigInteger GroupSortKey => BigInteger.Zero;

        public string TableTitle => Response?.Title;
        public string TableDetail => Response?.RevisionText ?? string.Empty;
        public string TableGroup => Response?.Group;
        public string Locale => Response?.Locale;
        public bool IsPdf => Response?.ManualType?.Equals("PDF") ?? false;
        public bool IsUpdateAvailable => NextAction != null && NextAction.Equals("update");
        public bool ShowTitleControl { get; set; }

        public void NotifyUpdateAvailable() => RaisePropertyChanged(nameof(IsUpdateAvailable));

        /// <summary>
        /// As HDocument does, at level 0: an unknown width (-1) counts as 240, otherwise 40 is kept
        /// for the control.
        /// </summary>
        public void ShouldShowTitleControl(Label label, double availableWidth)
        {
            if (!string.IsNullOrEmpty(label.Text))
            {
                availableWidth = availableWidth == -1 ? 240 : availableWidth - 40;
                SizeRequest size = label.Measure(double.MaxValue, double.MaxValue);
                ShowTitleControl = size.Request.Width > availableWidth;
                RaisePropertyChanged(nameof(ShowTitleControl));
            }
        }

        public override string ToString() => $"{Code} {RevisionId} {TableTitle}";

        /// <summary>
        /// Equality is by Id, so reloaded copies compare equal.
        /// </summary>
        public override bool Equals(object obj) => obj is Document document && document.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;
    }
}
