// Stand-in for the Realm package (Realm .NET 4.x/5.x): RealmInteger<T> and TypeInfoHelper.
using System;
using System.Reflection;

namespace Realms
{
    /// <summary>An integer as stored; converts to and from its plain value.</summary>
    public struct RealmInteger<T> where T : struct, IComparable<T>, IFormattable
    {
        public T Value { get; }

        public RealmInteger(T value)
        {
            Value = value;
        }

        public static implicit operator T(RealmInteger<T> integer) => integer.Value;

        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);

        public override string ToString() => Value.ToString();
    }

    public static class TypeInfoHelper
    {
        public static TypeInfo GetInfo<T>() => typeof(T).GetTypeInfo();
    }
}
