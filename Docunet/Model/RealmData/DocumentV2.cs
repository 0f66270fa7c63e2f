/*
 * Defines a stored record of one document (owner, code, revision, timestamps, checksum and flags)
 * that links to its metadata, a DocumentResponseV2, through Contents. Properties use the same
 * managed/unmanaged split as DocumentResponseV2: backing fields before the object is in a Realm,
 * store columns after. When an unmanaged DocumentV2 is added, its RealmHelper's CopyToRealm first
 * adds the linked Contents object to the same Realm and then copies the fields into the store.
 * Adding the parent therefore also stores the child.
 */
using System;
using System.Runtime.CompilerServices;
using Realms;
using System.Linq;

using Docunet.Model.DataInterfaces;

using Realms.Weaving;

namespace Docunet.Model.RealmData
{
    /// <summary>
    /// Implements IDocumentRecord, whose Contents is typed as IDocumentResponseRecord. The explicit
    /// member below narrows it to DocumentResponseV2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    [Woven(typeof(RealmHelper))]
    [Preserve(true, false)]
    public class DocumentV2 : RealmObject, IDocumentRecord, System.Reflection.IReflectableType
    {
        private string _id;
        private string _owner;
        private string _code;
        private string _revisionId;
        /// <summary>
        /// Holds the unmanaged child until CopyToRealm adds it to the Realm. After that, Contents
        /// reads the link from the store.
        /// </summary>
        private DocumentResponseV2 _contents;
        /// <summary>
        /// These DateTimeOffset fields start at default(DateTimeOffset), and CopyToRealm writes
        /// them whether or not skipDefaults is set.
        /// </summary>
        private DateTimeOffset _created;
        private DateTimeOffset _lastDownloaded;
        private DateTimeOffset _lastInstalled;
        private byte[] _checksum;
        private bool _changed;
        private bool _favourite;
        private bool _hasUpdate;
        private string _nextAction;

        /// <summary>
        /// This is the primary key, written through SetStringValueUnique when managed. Keys here
        /// are separate from DocumentResponseV2 keys, so both types may hold the same Id string.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        [WovenProperty]
		public string Id {
			get { return IsManaged ? GetStringValue("Id") : this._id; }
			set { if (!IsManaged) { this._id = value; RaisePropertyChanged(nameof(Id)); } else SetStringValueUnique("Id", value); }
		}

        [Preserve]
        [WovenProperty]
		public string Owner {
			get { return IsManaged ? GetStringValue("Owner") : this._owner; }
			set { if (!IsManaged) { this._owner = value; RaisePropertyChanged(nameof(Owner)); } else SetStringValue("Owner", value); }
		}

        [Preserve]
        [WovenProperty]
		public string Code {
			get { return IsManaged ? GetStringValue("Code") : this._code; }
			set { if (!IsManaged) { this._code = value; RaisePropertyChanged(nameof(Code)); } else SetStringValue("Code", value); }
		}

        [Preserve]
        [WovenProperty]
		public string RevisionId {
			get { return IsManaged ? GetStringValue("RevisionId") : this._revisionId; }
			set { if (!IsManaged) { this._revisionId = value; RaisePropertyChanged(nameof(RevisionId)); } else SetStringValue("RevisionId", value); }
		}

        /// <summary>
        /// This is a link, not a copy. When managed, the getter returns the linked
        /// DocumentResponseV2 row and the setter stores a link to the given object.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public DocumentResponseV2 Contents {
			get { return IsManaged ? GetObjectValue<DocumentResponseV2>("Contents") : this._contents; }
			set { if (!IsManaged) { this._contents = value; RaisePropertyChanged(nameof(Contents)); } else SetObjectValue("Contents", value); }
		}

        /// <summary>
        /// Explicit interface member. The setter casts to DocumentResponseV2, so passing any other
        /// IDocumentResponseRecord implementation throws InvalidCastException, while null passes
        /// through and sets Contents to null.
        /// </summary>
        IDocumentResponseRecord IDocumentRecord.Contents { get => Contents; set => Contents = (DocumentResponseV2)value; }

        [Preserve]
        [WovenProperty]
		public DateTimeOffset Created {
			get { return IsManaged ? GetDateTimeOffsetValue("Created") : this._created; }
			set { if (!IsManaged) { this._created = value; RaisePropertyChanged(nameof(Created)); } else SetDateTimeOffsetValue("Created", value); }
		}

        [Preserve]
        [WovenProperty]
		public DateTimeOffset LastDownloaded {
			get { return IsManaged ? GetDateTimeOffsetValue("LastDownloaded") : this._lastDownloaded; }
			set { if (!IsManaged) { this._lastDownloaded = value; RaisePropertyChanged(nameof(LastDownloaded)); } else SetDateTimeOffsetValue("LastDownloaded", value); }
		}

        [Preserve]
        [WovenProperty]
		public DateTimeOffset LastInstalled {
			get { return IsManaged ? GetDateTimeOffsetValue("LastInstalled") : this._lastInstalled; }
			set { if (!IsManaged) { this._lastInstalled = value; RaisePropertyChanged(nameof(LastInstalled)); } else SetDateTimeOffsetValue("LastInstalled", value); }
		}

        /// <summary>
        /// The unmanaged getter returns the same array instance that was set, so changing its
        /// elements before the add changes what CopyToRealm stores.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public byte[] Checksum {
			get { return IsManaged ? GetByteArrayValue("Checksum") : this._checksum; }
			set { if (!IsManaged) { this._checksum = value; RaisePropertyChanged(nameof(Checksum)); } else SetByteArrayValue("Checksum", value); }
		}

        /// <summary>
        /// Changed, Favourite and HasUpdate are plain flags. With skipDefaults true, CopyToRealm
        /// writes each one only when it is true.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public bool Changed {
			get { return IsManaged ? GetBooleanValue("Changed") : this._changed; }
			set { if (!IsManaged) { this._changed = value; RaisePropertyChanged(nameof(Changed)); } else SetBooleanValue("Changed", value); }
		}

        [Preserve]
        [WovenProperty]
		public bool Favourite {
			get { return IsManaged ? GetBooleanValue("Favourite") : this._favourite; }
			set { if (!IsManaged) { this._favourite = value; RaisePropertyChanged(nameof(Favourite)); } else SetBooleanValue("Favourite", value); }
		}

        [Preserve]
        [WovenProperty]
		public bool HasUpdate {
			get { return IsManaged ? GetBooleanValue("HasUpdate") : this._hasUpdate; }
			set { if (!IsManaged) { this._hasUpdate = value; RaisePropertyChanged(nameof(HasUpdate)); } else SetBooleanValue("HasUpdate", value); }
		}

        [Preserve]
        [WovenProperty]
		public string NextAction {
			get { return IsManaged ? GetStringValue("NextAction") : this._nextAction; }
			set { if (!IsManaged) { this._nextAction = value; RaisePropertyChanged(nameof(NextAction)); } else SetStringValue("NextAction", value); }
		}

        [Preserve]
        public DocumentV2()
        {
        }

        public System.Reflection.TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<DocumentV2>();
        }

		#region IRealmObject implementation

        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance() => new DocumentV2();

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var typedInstance = (DocumentV2)instance;
                // Default value is different from null
                if (!skipDefaults || typedInstance._owner != null) {
                    typedInstance.Owner = typedInstance._owner;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._code != null) {
                    typedInstance.Code = typedInstance._code;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._revisionId != null) {
                    typedInstance.RevisionId = typedInstance._revisionId;
                }

                if (typedInstance._contents != null)
                {
                    // Adding the child first lets the Contents assignment below link to an object
                    // already in the store. update is passed through, so a DocumentResponseV2 with
                    // the same Id as one already stored is updated rather than rejected as a
                    // duplicate key.
                    typedInstance.Realm.Add(typedInstance._contents, update);
                }

                // This is written even when null and regardless of skipDefaults, so a null
                // _contents leaves the new row with no link.
                typedInstance.Contents = typedInstance._contents;

                // The three timestamps have no skipDefaults check. An unset one stores
                // default(DateTimeOffset), which is 0001-01-01 at offset zero.
                typedInstance.Created = typedInstance._created;

                typedInstance.LastDownloaded = typedInstance._lastDownloaded;

                typedInstance.LastInstalled = typedInstance._lastInstalled;

                // Default value is different from null
                if (!skipDefaults || typedInstance._checksum != null) {
                    typedInstance.Checksum = typedInstance._checksum;
                }

                // Default value is different from false
                if (!skipDefaults || typedInstance._changed) {
                    typedInstance.Changed = typedInstance._changed;
                }

                // Default value is different from false
                if (!skipDefaults || typedInstance._favourite) {
                    typedInstance.Favourite = typedInstance._favourite;
                }

                // Default value is different from false
                if (!skipDefaults || typedInstance._hasUpdate) {
                    typedInstance.HasUpdate = typedInstance._hasUpdate;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._nextAction != null) {
                    typedInstance.NextAction = typedInstance._nextAction;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var typedInstance = (DocumentV2)instance;
                // As in DocumentResponseV2, this returns true with the current Id, null included,
                // and Realm creates the row under that key.
                value = typedInstance.Id;
                return true;
            }

            [Preserve]
            public RealmHelper()
            {
            }
        }
		#endregion
    }
}
