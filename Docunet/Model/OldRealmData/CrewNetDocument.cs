/*
 * Stores a CrewNet document as a Realm object, with settable properties for read state, owner,
 * revision, contents, timestamps, checksum and flags. The other members return fixed values or
 * values built from id and RevisionId. These put every instance at level 2 in the "CrewNet" group,
 * with high sort keys, hidden, and never a PDF.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Numerics;
using System.Reflection;
using Docunet.Model.Documents;
using Realms;
using Xamarin.Forms;

namespace Docunet.Model.OldRealmData
{
    [Preserve(true, false)]
    public class CrewNetDocument : RealmObject, IReflectableType
    {
        public ObservableCollection<IHGroupItem> Children { get; } = new ObservableCollection<IHGroupItem>();
        private HCrewnetGroup _parent;

        #region Members


        [Preserve]
        public CrewNetDocument()
        {
        }

        [Preserve]
        public string dateRead { get; set; }

        [Preserve]
        public int id { get; set; }

        [Preserve]
        public bool noticeSynced { get; set; } = false;

        [Preserve]
        public string Owner { get; set; }
        /// <summary>
        /// Code is always id as text, and assignments are discarded: with id 42, Code reads "42"
        /// whatever was set.
        /// </summary>
        public string Code { get => Convert.ToString(id); set { } }

        [Preserve]
        public string RevisionId { get; set; }
        public bool IsPlaceholder => false;

        [Preserve]
        public string NextAction { get; set; }

        [Preserve]
        public CrewNetDocumentResponse Contents { get; set; }

        [Preserve]
        public DateTimeOffset Created { get; set; }

        [Preserve]
        public DateTimeOffset LastDownloaded { get; set; }

        [Preserve]
        public DateTimeOffset LastInstalled { get; set; }

        [Preserve]
        public byte[] Checksum { get; set; }

        [Preserve]
        public bool Changed { get; set; } = false;
        [Preserve]
        public bool HasUpdate { get; set; } = false;

        public IList<Page> Pages => new List<Page>();
        public int Level => 2;
        public string SortKey { get => "9999"; set {  } }
        /// <summary>
        /// 9999999999999999999 is above long.MaxValue (9223372036854775807) but fits in ulong, so
        /// the literal is widened to BigInteger.
        /// </summary>
        public BigInteger GroupSortKey { get => 9999999999999999999; }

        [Preserve]
        public string UnreadCount { get; set; }
        public string Group => "CrewNet";
        public bool IsPdf => false;
        [Preserve]
        public string Locale { get; set; }
        public bool IsVisible { get => false; set {} }
        public string TableGroup => "CrewNet";
        [Preserve]
        public bool Favourite { get; set; } = false;
        public bool CanGoBack => false;
        /// <summary>
        /// The setter casts, so an IGroup that is not an HCrewnetGroup throws InvalidCastException,
        /// while null is stored as is.
        /// </summary>
        public IGroup Parent { get => _parent; set => _parent = (HCrewnetGroup)value; }
        [Preserve]
        public bool IsExpanded { get; set; } = true;
        /// <summary>
        /// Key joins Code and RevisionId: id 7 with revision "r3" gives "7r3", and a null
        /// RevisionId gives "7".
        /// </summary>
        public string Key => Code + RevisionId;
        [Preserve]
        public bool isCrewnet { get; set; } = true;
        #endregion
        #region Helper

        public TypeInfo GetTypeInfo() => TypeInfoHelper.GetInfo<CrewNetDocument>();
        #endregion
    }
}
