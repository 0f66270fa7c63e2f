// Stand-in for the Realm package (Realm .NET 4.x/5.x): the base class of stored objects.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Realms
{
    /// <summary>
    /// Base class of stored objects. A plain class (auto-properties) keeps its data in its own properties,
    /// managed or not. A hand-woven class ([Woven]) reads and writes, once managed, the values of its row
    /// through the protected Get*/Set*Value members; every instance added for the same stored object shares
    /// that row.
    /// </summary>
    public class RealmObject : INotifyPropertyChanged
    {
        /// <summary>The stored values of a managed hand-woven object, by property name.</summary>
        internal Dictionary<string, object> Row;

        /// <summary>Set once the object left the store (removed, or replaced by an update).</summary>
        internal bool Detached;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsManaged => Realm != null;

        public Realm Realm { get; internal set; }

        /// <summary>What identifies the stored object: the shared row of a woven object, else the object.</summary>
        internal object Identity => (object)Row ?? this;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected string GetStringValue(string propertyName) => (string)GetValue(propertyName);

        protected void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);

        /// <summary>Sets the primary key; another stored object of the class with that key is an error.</summary>
        protected void SetStringValueUnique(string propertyName, string value)
        {
            Realm.CheckUniqueKey(this, value);
            SetValue(propertyName, value);
        }

        protected T GetObjectValue<T>(string propertyName) where T : RealmObject
        {
            var value = GetValue(propertyName) as T;
            return value != null && value.IsManaged ? value : null;
        }

        /// <summary>An object that is not stored yet is added first, as a link can only point into the store.</summary>
        protected void SetObjectValue<T>(string propertyName, T value) where T : RealmObject
        {
            if (value != null && value.Realm != Realm)
            {
                Realm.Add(value);
            }
            SetValue(propertyName, value);
        }

        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => (DateTimeOffset)(GetValue(propertyName) ?? default(DateTimeOffset));

        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => SetValue(propertyName, value);

        protected byte[] GetByteArrayValue(string propertyName) => (byte[])GetValue(propertyName);

        protected void SetByteArrayValue(string propertyName, byte[] value) => SetValue(propertyName, value);

        protected bool GetBooleanValue(string propertyName) => (bool)(GetValue(propertyName) ?? false);

        protected void SetBooleanValue(string propertyName, bool value) => SetValue(propertyName, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string propertyName) where T : struct, IComparable<T>, IFormattable
        {
            var value = GetValue(propertyName);
            return new RealmInteger<T>(value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T)));
        }

        protected void SetRealmIntegerValue<T>(string propertyName, RealmInteger<T> value) where T : struct, IComparable<T>, IFormattable
        {
            SetValue(propertyName, value.Value);
        }

        private object GetValue(string propertyName)
        {
            lock (Realm.Gate)
            {
                return Row.TryGetValue(propertyName, out var value) ? value : null;
            }
        }

        private void SetValue(string propertyName, object value)
        {
            lock (Realm.Gate)
            {
                Row[propertyName] = value;
            }
            RaisePropertyChanged(propertyName);
        }
    }
}
