// Stand-in for the Realm package (Realm .NET 4.x/5.x): what the store knows of one RealmObject class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms.Weaving;

namespace Realms
{
    /// <summary>
    /// The stored properties of a class: public instance properties that are not [Ignored], either writable
    /// and of a storable type (string, primitive, DateTimeOffset, DateTime, byte[], enum, nullable of those,
    /// or a RealmObject link), or lists (IList&lt;T&gt; of such a type or of RealmObjects, writable or not).
    /// Everything else is skipped.
    /// </summary>
    internal sealed class RealmClass
    {
        private static readonly Dictionary<Type, RealmClass> Known = new Dictionary<Type, RealmClass>();

        public readonly Type Type;
        public readonly string Name;
        public readonly PropertyInfo PrimaryKey;
        public readonly IRealmObjectHelper Helper;
        public readonly List<PropertyInfo> Properties = new List<PropertyInfo>();

        private RealmClass(Type type)
        {
            Type = type;
            Name = type.FullName + ", " + type.Assembly.GetName().Name;
            var woven = type.GetCustomAttribute<WovenAttribute>();
            if (woven != null)
            {
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !property.CanRead || property.IsDefined(typeof(IgnoredAttribute)))
                {
                    continue;
                }
                if ((property.CanWrite && IsStorable(property.PropertyType)) || ListItemType(property.PropertyType) != null)
                {
                    Properties.Add(property);
                    if (property.IsDefined(typeof(PrimaryKeyAttribute)))
                    {
                        PrimaryKey = property;
                    }
                }
            }
        }

        public static RealmClass Of(Type type)
        {
            lock (Known)
            {
                if (!Known.TryGetValue(type, out var result))
                {
                    result = new RealmClass(type);
                    Known[type] = result;
                }
                return result;
            }
        }

        public object KeyOf(RealmObject obj) => PrimaryKey?.GetValue(obj);

        /// <summary>The item type of an IList&lt;T&gt; property whose items can be stored, else null.</summary>
        public static Type ListItemType(Type type)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                return null;
            }
            var list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            var item = list?.GetGenericArguments()[0];
            return item != null && IsStorable(item) ? item : null;
        }

        private static bool IsStorable(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTimeOffset)
                || type == typeof(DateTime) || type == typeof(byte[]) || typeof(RealmObject).IsAssignableFrom(type);
        }

        /// <summary>A fresh list for a writable list property that holds none (null when a List&lt;T&gt; does not fit).</summary>
        public static IList NewList(PropertyInfo property)
        {
            var listType = typeof(List<>).MakeGenericType(ListItemType(property.PropertyType));
            return property.PropertyType.IsAssignableFrom(listType) ? (IList)Activator.CreateInstance(listType) : null;
        }
    }
}
