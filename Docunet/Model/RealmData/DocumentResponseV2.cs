/*
 * Defines a record of one document's metadata (code, owner, titles, effective dates, revision,
 * size, locale and printing settings) that works both as a plain object and as a live row in a
 * Realm database. Each property checks IsManaged. Before the object is added to a Realm, a
 * property reads and writes its private backing field and raises PropertyChanged itself; after
 * that, it reads and writes the column of the same name in the store. When an unmanaged instance
 * is added, the nested RealmHelper's CopyToRealm runs on the now-managed object and pushes each
 * backing field through the store setters. Id is the primary key and reaches the store through
 * TryGetPrimaryKeyValue, not CopyToRealm.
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
    /// [Woven] ties this type to the nested RealmHelper, which the Realm SDK uses to create
    /// instances and to copy values in. [Preserve(true, false)] keeps all members from being
    /// stripped by the linker, since the SDK reaches them by name at runtime.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    [Woven(typeof(RealmHelper))]
    [Preserve(true, false)]
    public class DocumentResponseV2 : RealmObject, IDocumentResponseRecord, System.Reflection.IReflectableType
    {
        /// <summary>
        /// These backing fields carry values only while the object is unmanaged. Once it is in a
        /// Realm, every property ignores them and goes to the store, so reading a field directly
        /// after the add can return stale data.
        /// </summary>
        private string _id;
        private string _code;
        private string _owner;
        private string _currentEffectiveTitle;
        private string _effectiveDateString;
        private string _filterType;
        private string _futureEffectiveDate;
        private string _futureEffectiveTitle;
        private string _group;
        private string _indexVersion;
        /// <summary>
        /// _lastUpdate and _sizeInBytes start at 0. CopyToRealm treats 0 as "not set" when
        /// skipDefaults is true.
        /// </summary>
        private long _lastUpdate;
        private bool _mandatory;
        private string _designator;
        private string _revisionId;
        private string _revisionText;
        private long _sizeInBytes;
        private string _sortKey;
        private string _title;
        private string _updateReason;
        private string _locale;
        private bool _delta;
        private bool _noDocumentsPresent;
        private string _action;
        private string _manualType;
        private string _mobilePrintingAllowed;
        private string _mobilePrintingWatermark;

        /// <summary>
        /// This is the primary key. When managed, the setter goes through SetStringValueUnique
        /// instead of SetStringValue, so the key goes through the unique path. While unmanaged, any
        /// value is accepted without a check.
        /// </summary>
        [WovenProperty]
        [Preserve]
        [PrimaryKey]
		public string Id {
			get { return IsManaged ? GetStringValue("Id") : this._id; }
			set { if (!IsManaged) { this._id = value; RaisePropertyChanged(nameof(Id)); } else SetStringValueUnique("Id", value); }
		}

        /// <summary>
        /// Like every string property in this class, the managed getter returns whatever the column
        /// holds and the setter writes straight through, with no trimming or validation at this
        /// level.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public string Code {
			get { return IsManaged ? GetStringValue("Code") : this._code; }
			set { if (!IsManaged) { this._code = value; RaisePropertyChanged(nameof(Code)); } else SetStringValue("Code", value); }
		}

        /// <summary>
        /// The string passed to GetStringValue and SetStringValue is the column name. Renaming the
        /// property without changing both literals would point it at a different column, while
        /// nameof keeps the PropertyChanged name in step automatically.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public string Owner {
			get { return IsManaged ? GetStringValue("Owner") : this._owner; }
			set { if (!IsManaged) { this._owner = value; RaisePropertyChanged(nameof(Owner)); } else SetStringValue("Owner", value); }
		}

        [Preserve]
        [WovenProperty]
		public string CurrentEffectiveTitle {
			get { return IsManaged ? GetStringValue("CurrentEffectiveTitle") : this._currentEffectiveTitle; }
			set { if (!IsManaged) { this._currentEffectiveTitle = value; RaisePropertyChanged(nameof(CurrentEffectiveTitle)); } else SetStringValue("CurrentEffectiveTitle", value); }
		}

        /// <summary>
        /// Dates in this class are held as strings, not DateTimeOffset as in DocumentV2. Comparing
        /// or ordering them as dates needs parsing by the caller.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public string EffectiveDateString {
			get { return IsManaged ? GetStringValue("EffectiveDateString") : this._effectiveDateString; }
			set { if (!IsManaged) { this._effectiveDateString = value; RaisePropertyChanged(nameof(EffectiveDateString)); } else SetStringValue("EffectiveDateString", value); }
		}

        [Preserve]
        [WovenProperty]
		public string FilterType {
			get { return IsManaged ? GetStringValue("FilterType") : this._filterType; }
			set { if (!IsManaged) { this._filterType = value; RaisePropertyChanged(nameof(FilterType)); } else SetStringValue("FilterType", value); }
		}

        /// <summary>
        /// Like EffectiveDateString, FutureEffectiveDate is free text. Null or empty is stored
        /// exactly as given.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public string FutureEffectiveDate {
			get { return IsManaged ? GetStringValue("FutureEffectiveDate") : this._futureEffectiveDate; }
			set { if (!IsManaged) { this._futureEffectiveDate = value; RaisePropertyChanged(nameof(FutureEffectiveDate)); } else SetStringValue("FutureEffectiveDate", value); }
		}

        [Preserve]
        [WovenProperty]
		public string FutureEffectiveTitle {
			get { return IsManaged ? GetStringValue("FutureEffectiveTitle") : this._futureEffectiveTitle; }
			set { if (!IsManaged) { this._futureEffectiveTitle = value; RaisePropertyChanged(nameof(FutureEffectiveTitle)); } else SetStringValue("FutureEffectiveTitle", value); }
		}

        [Preserve]
        [WovenProperty]
		public string Group {
			get { return IsManaged ? GetStringValue("Group") : this._group; }
			set { if (!IsManaged) { this._group = value; RaisePropertyChanged(nameof(Group)); } else SetStringValue("Group", value); }
		}

        [Preserve]
        [WovenProperty]
		public string IndexVersion {
			get { return IsManaged ? GetStringValue("IndexVersion") : this._indexVersion; }
			set { if (!IsManaged) { this._indexVersion = value; RaisePropertyChanged(nameof(IndexVersion)); } else SetStringValue("IndexVersion", value); }
		}

        /// <summary>
        /// This value is stored through RealmInteger&lt;long&gt;. The getter casts the RealmInteger
        /// back to long and the setter wraps the value, so callers only ever see a plain long; for
        /// example, setting 1500 stores a RealmInteger holding 1500.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public long LastUpdate {
			get { return IsManaged ? (long)GetRealmIntegerValue<long>("LastUpdate") : this._lastUpdate; }
			set { if (!IsManaged) { this._lastUpdate = value; RaisePropertyChanged(nameof(LastUpdate)); } else SetRealmIntegerValue("LastUpdate", (RealmInteger<long>)value); }
		}

        /// <summary>
        /// An unmanaged false cannot be told apart from "never set". With skipDefaults true,
        /// CopyToRealm leaves this column at its false default.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public bool Mandatory {
			get { return IsManaged ? GetBooleanValue("Mandatory") : this._mandatory; }
			set { if (!IsManaged) { this._mandatory = value; RaisePropertyChanged(nameof(Mandatory)); } else SetBooleanValue("Mandatory", value); }
		}

        [Preserve]
        [WovenProperty]
		public string Designator {
			get { return IsManaged ? GetStringValue("Designator") : this._designator; }
			set { if (!IsManaged) { this._designator = value; RaisePropertyChanged(nameof(Designator)); } else SetStringValue("Designator", value); }
		}

        [Preserve]
        [WovenProperty]
		public string RevisionId {
			get { return IsManaged ? GetStringValue("RevisionId") : this._revisionId; }
			set { if (!IsManaged) { this._revisionId = value; RaisePropertyChanged(nameof(RevisionId)); } else SetStringValue("RevisionId", value); }
		}

        [Preserve]
        [WovenProperty]
		public string RevisionText {
			get { return IsManaged ? GetStringValue("RevisionText") : this._revisionText; }
			set { if (!IsManaged) { this._revisionText = value; RaisePropertyChanged(nameof(RevisionText)); } else SetStringValue("RevisionText", value); }
		}

        /// <summary>
        /// This uses the same RealmInteger&lt;long&gt; round trip as LastUpdate. There is no range
        /// check here, so any long, including a negative one, is stored as given.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public long SizeInBytes {
			get { return IsManaged ? (long)GetRealmIntegerValue<long>("SizeInBytes") : this._sizeInBytes; }
			set { if (!IsManaged) { this._sizeInBytes = value; RaisePropertyChanged(nameof(SizeInBytes)); } else SetRealmIntegerValue("SizeInBytes", (RealmInteger<long>)value); }
		}

        /// <summary>
        /// Because this is a string column, any ordering on it compares text, not numbers: "10"
        /// sorts before "9".
        /// </summary>
        [Preserve]
        [WovenProperty]
		public string SortKey {
			get { return IsManaged ? GetStringValue("SortKey") : this._sortKey; }
			set { if (!IsManaged) { this._sortKey = value; RaisePropertyChanged(nameof(SortKey)); } else SetStringValue("SortKey", value); }
		}

        [Preserve]
        [WovenProperty]
		public string Title {
			get { return IsManaged ? GetStringValue("Title") : this._title; }
			set { if (!IsManaged) { this._title = value; RaisePropertyChanged(nameof(Title)); } else SetStringValue("Title", value); }
		}

        [Preserve]
        [WovenProperty]
		public string UpdateReason {
			get { return IsManaged ? GetStringValue("UpdateReason") : this._updateReason; }
			set { if (!IsManaged) { this._updateReason = value; RaisePropertyChanged(nameof(UpdateReason)); } else SetStringValue("UpdateReason", value); }
		}

        [Preserve]
        [WovenProperty]
		public string Locale {
			get { return IsManaged ? GetStringValue("Locale") : this._locale; }
			set { if (!IsManaged) { this._locale = value; RaisePropertyChanged(nameof(Locale)); } else SetStringValue("Locale", value); }
		}

        /// <summary>
        /// Delta and NoDocumentsPresent follow the Mandatory rule: when skipDefaults is true, only
        /// a true value is written on the add.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public bool Delta {
			get { return IsManaged ? GetBooleanValue("Delta") : this._delta; }
			set { if (!IsManaged) { this._delta = value; RaisePropertyChanged(nameof(Delta)); } else SetBooleanValue("Delta", value); }
		}

        [Preserve]
        [WovenProperty]
		public bool NoDocumentsPresent {
			get { return IsManaged ? GetBooleanValue("NoDocumentsPresent") : this._noDocumentsPresent; }
			set { if (!IsManaged) { this._noDocumentsPresent = value; RaisePropertyChanged(nameof(NoDocumentsPresent)); } else SetBooleanValue("NoDocumentsPresent", value); }
		}


        [Preserve]
        [WovenProperty]
		public string Action {
			get { return IsManaged ? GetStringValue("Action") : this._action; }
			set { if (!IsManaged) { this._action = value; RaisePropertyChanged(nameof(Action)); } else SetStringValue("Action", value); }
		}

        [Preserve]
        [WovenProperty]
		public string ManualType {
			get { return IsManaged ? GetStringValue("ManualType") : this._manualType; }
			set { if (!IsManaged) { this._manualType = value; RaisePropertyChanged(nameof(ManualType)); } else SetStringValue("ManualType", value); }
		}

        /// <summary>
        /// Printing permission is kept as a string rather than bool, so the store holds whatever
        /// text was set, not a parsed flag.
        /// </summary>
        [Preserve]
        [WovenProperty]
		public string MobilePrintingAllowed {
			get { return IsManaged ? GetStringValue("MobilePrintingAllowed") : this._mobilePrintingAllowed; }
			set { if (!IsManaged) { this._mobilePrintingAllowed = value; RaisePropertyChanged(nameof(MobilePrintingAllowed)); } else SetStringValue("MobilePrintingAllowed", value); }
		}

        [Preserve]
        [WovenProperty]
		public string MobilePrintingWatermark {
			get { return IsManaged ? GetStringValue("MobilePrintingWatermark") : this._mobilePrintingWatermark; }
			set { if (!IsManaged) { this._mobilePrintingWatermark = value; RaisePropertyChanged(nameof(MobilePrintingWatermark)); } else SetStringValue("MobilePrintingWatermark", value); }
		}

        /// <summary>
        /// Realm needs a public parameterless constructor. RealmHelper.CreateInstance calls it, and
        /// [Preserve] stops the linker removing it.
        /// </summary>
        [Preserve]
        public DocumentResponseV2()
        {
        }

        /// <summary>
        /// Implements IReflectableType by returning the TypeInfo that TypeInfoHelper.GetInfo
        /// supplies for this type. Reflection-based consumers then see that helper's view instead
        /// of the default one.
        /// </summary>
        public System.Reflection.TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<DocumentResponseV2>();
        }

		#region IRealmObject implementation

        /// <summary>
        /// Connects the Realm SDK to this class. CreateInstance supplies empty instances,
        /// CopyToRealm moves pre-add field values into the store, and TryGetPrimaryKeyValue reports
        /// the key.
        /// </summary>
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance() => new DocumentResponseV2();

            /// <summary>
            /// Each property is assigned from its own backing field. Because the object is already
            /// managed, each assignment lands in the store. With skipDefaults false, every column
            /// is written, nulls included. With skipDefaults true, a field still at null, 0 or
            /// false is skipped because the new row already holds that default. For example, _code
            /// = null with _mandatory = true and skipDefaults true writes Mandatory only.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The cast throws InvalidCastException if any other RealmObject type is passed in.
                var typedInstance = (DocumentResponseV2)instance;
                // Default value is different from null
                if (!skipDefaults || typedInstance._code != null) {
                    // Reading the private field rather than the Code property matters: the
                    // property now reads the store, which does not yet hold the value.
                    typedInstance.Code = typedInstance._code;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._owner != null) {
                    typedInstance.Owner = typedInstance._owner;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._currentEffectiveTitle != null) {
                    typedInstance.CurrentEffectiveTitle = typedInstance._currentEffectiveTitle;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._effectiveDateString != null) {
                    typedInstance.EffectiveDateString = typedInstance._effectiveDateString;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._filterType != null) {
                    typedInstance.FilterType = typedInstance._filterType;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._futureEffectiveDate != null) {
                    typedInstance.FutureEffectiveDate = typedInstance._futureEffectiveDate;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._futureEffectiveTitle != null) {
                    typedInstance.FutureEffectiveTitle = typedInstance._futureEffectiveTitle;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._group != null) {
                    typedInstance.Group = typedInstance._group;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._indexVersion != null) {
                    typedInstance.IndexVersion = typedInstance._indexVersion;
                }

                // Default value is different from 0
                if (!skipDefaults || typedInstance._lastUpdate != 0) {
                    // A timestamp of exactly 0 counts as unset, so with skipDefaults true it is
                    // not written even if it was set on purpose.
                    typedInstance.LastUpdate = typedInstance._lastUpdate;
                }

                // Default value is different from false
                if (!skipDefaults || typedInstance._mandatory) {
                    typedInstance.Mandatory = typedInstance._mandatory;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._designator != null) {
                    typedInstance.Designator = typedInstance._designator;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._revisionId != null) {
                    typedInstance.RevisionId = typedInstance._revisionId;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._revisionText != null) {
                    typedInstance.RevisionText = typedInstance._revisionText;
                }

                // Default value is different from 0
                if (!skipDefaults || typedInstance._sizeInBytes != 0) {
                    // As with LastUpdate, a size of 0 is skipped when skipDefaults is true.
                    typedInstance.SizeInBytes = typedInstance._sizeInBytes;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._sortKey != null) {
                    typedInstance.SortKey = typedInstance._sortKey;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._title != null) {
                    typedInstance.Title = typedInstance._title;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._updateReason != null) {
                    typedInstance.UpdateReason = typedInstance._updateReason;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._locale != null) {
                    typedInstance.Locale = typedInstance._locale;
                }

                // Default value is different from false
                if (!skipDefaults || typedInstance._delta) {
                    typedInstance.Delta = typedInstance._delta;
                }

                // Default value is different from false
                if (!skipDefaults || typedInstance._noDocumentsPresent) {
                    typedInstance.NoDocumentsPresent = typedInstance._noDocumentsPresent;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._action != null) {
                    typedInstance.Action = typedInstance._action;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._manualType != null) {
                    typedInstance.ManualType = typedInstance._manualType;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._mobilePrintingAllowed != null) {
                    typedInstance.MobilePrintingAllowed = typedInstance._mobilePrintingAllowed;
                }

                // Default value is different from null
                if (!skipDefaults || typedInstance._mobilePrintingWatermark != null) {
                    // This is the last copied column. Id does not appear in this sequence because
                    // the row gets its key through TryGetPrimaryKeyValue.
                    typedInstance.MobilePrintingWatermark = typedInstance._mobilePrintingWatermark;
                }
            }

            /// <summary>
            /// Returns true unconditionally, with whatever Id currently holds, even null. Realm
            /// therefore always treats this type as keyed.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var typedInstance = (DocumentResponseV2)instance;
                value = typedInstance.Id;
                return true;
            }

            /// <summary>
            /// [Preserve] keeps this constructor so the SDK can create the helper named in [Woven].
            /// </summary>
            [Preserve]
            public RealmHelper()
            {
            }
        }
		#endregion
    }
}
