// Stand-in for the Realm package (Realm .NET 4.x/5.x): how the store is kept on disk.
//
// The whole store is one plain JSON file at the database path, rewritten after every Write (and after an
// Add/Remove/RemoveAll outside Write): first to "<path>.tmp", then renamed over the file. Format:
//
//   {
//     "Namespace.ClassName, AssemblyName": [            one member per class: its full type name and assembly
//       { "Property": value, ... },                     one object per stored object, in store order
//       ...
//     ],
//     ...
//   }
//
// Values: strings, numbers and booleans as JSON values; DateTimeOffset/DateTime as ISO 8601 strings; byte[]
// as base64; null as null. A link to another RealmObject is {"$ref": "<its class member name>", "$key":
// <its primary key>}, or {"$ref": ..., "$index": <position in its class array>} when that class has no
// primary key. A link to an object that left the store is written by its key (so it finds the object that
// replaced it through Add(update: true), or nothing), or as null when its class has no primary key. A
// $key that matches no stored object reads back as null. IList<T> properties are arrays of such
// values or links. [Ignored] properties, read-only properties (other than lists) and properties of other
// types are not written. Members whose class cannot be loaded are kept as read and written back unchanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    public partial class Realm
    {
        /// <summary>Members of the file whose class could not be loaded, kept as read.</summary>
        private readonly Dictionary<string, JArray> raw = new Dictionary<string, JArray>();

        private void Load()
        {
            if (!File.Exists(path))
            {
                return;
            }
            JObject root;
            using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }
            var classes = new Dictionary<string, (RealmClass Type, List<RealmObject> List)>();
            var pending = new List<(RealmObject Obj, JObject Json, RealmClass Type)>();
            foreach (var member in root.Properties())
            {
                var type = FindType(member.Name);
                if (type == null || !(member.Value is JArray array))
                {
                    raw[member.Name] = member.Value as JArray ?? new JArray();
                    continue;
                }
                var realmClass = RealmClass.Of(type);
                var list = ListOf(type);
                classes[member.Name] = (realmClass, list);
                foreach (var json in array.OfType<JObject>())
                {
                    var obj = (RealmObject)Activator.CreateInstance(type);
                    obj.Row = realmClass.Helper != null ? new Dictionary<string, object>() : null;
                    obj.Realm = this;
                    list.Add(obj);
                    pending.Add((obj, json, realmClass));
                }
            }
            // Plain values first (pass 0), links second (pass 1): a $key link looks up the target's primary key.
            foreach (var pass in new[] { false, true })
            {
                foreach (var (obj, json, type) in pending)
                {
                    SetValues(obj, json, type, classes, pass);
                }
            }
        }

        private static void SetValues(RealmObject obj, JObject json, RealmClass type, Dictionary<string, (RealmClass Type, List<RealmObject> List)> classes, bool links)
        {
            foreach (var property in type.Properties)
            {
                var itemType = RealmClass.ListItemType(property.PropertyType);
                if (typeof(RealmObject).IsAssignableFrom(itemType ?? property.PropertyType) != links || !json.TryGetValue(property.Name, out var token))
                {
                    continue;
                }
                if (itemType != null)
                {
                    var list = (IList)property.GetValue(obj);
                    if (list == null && property.CanWrite)
                    {
                        list = RealmClass.NewList(property);
                        property.SetValue(obj, list);
                    }
                    list?.Clear();
                    foreach (var item in token.OfType<JToken>())
                    {
                        list?.Add(FromJson(item, itemType, classes));
                    }
                }
                else if (obj.Row != null)
                {
                    obj.Row[property.Name] = FromJson(token, property.PropertyType, classes);
                }
                else
                {
                    property.SetValue(obj, FromJson(token, property.PropertyType, classes));
                }
            }
        }

        private static object FromJson(JToken token, Type type, Dictionary<string, (RealmClass Type, List<RealmObject> List)> classes)
        {
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            if (!typeof(RealmObject).IsAssignableFrom(type))
            {
                return token.ToObject(type);
            }
            if (!classes.TryGetValue((string)token["$ref"] ?? "", out var target))
            {
                return null;
            }
            if (token["$index"] != null)
            {
                var index = (int)token["$index"];
                return index < target.List.Count ? target.List[index] : null;
            }
            var key = token["$key"]?.ToObject(target.Type.PrimaryKey?.PropertyType ?? typeof(object));
            return target.List.FirstOrDefault(o => Equals(target.Type.KeyOf(o), key));
        }

        private void Save()
        {
            // A link set on a plain object after it was added may point at an object not stored yet: add it,
            // as Realm does when a link is assigned.
            foreach (var obj in objects.Values.SelectMany(list => list).Where(o => o.Row == null).ToList())
            {
                foreach (var linked in Links(obj, RealmClass.Of(obj.GetType())).Where(o => o.Realm == null && !o.Detached))
                {
                    AddCore(linked, true);
                }
            }
            var refs = new Dictionary<object, JObject>(new IdentityComparer());
            foreach (var list in objects.Values)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var type = RealmClass.Of(list[i].GetType());
                    refs[list[i].Identity] = type.PrimaryKey != null
                        ? new JObject { ["$ref"] = type.Name, ["$key"] = ToJson(type.KeyOf(list[i]), refs) }
                        : new JObject { ["$ref"] = type.Name, ["$index"] = i };
                }
            }
            var root = new JObject();
            foreach (var entry in objects.Where(e => e.Value.Count > 0))
            {
                var type = RealmClass.Of(entry.Key);
                root[type.Name] = new JArray(entry.Value.Select(obj =>
                    new JObject(type.Properties.Select(p => new JProperty(p.Name, ToJson(p.GetValue(obj), refs))))));
            }
            foreach (var entry in raw.Where(e => root[e.Key] == null))
            {
                root[entry.Key] = entry.Value.DeepClone();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, root.ToString(Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }
        }

        private static JToken ToJson(object value, Dictionary<object, JObject> refs)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case RealmObject link when link.IsManaged && refs.TryGetValue(link.Identity, out var reference):
                    return reference.DeepClone();
                case RealmObject link:
                    var type = RealmClass.Of(link.GetType());
                    return type.PrimaryKey == null ? JValue.CreateNull() : new JObject { ["$ref"] = type.Name, ["$key"] = ToJson(type.KeyOf(link), refs) };
                case string _:
                case byte[] _:
                    return new JValue(value);
                case IEnumerable items:
                    return new JArray(items.Cast<object>().Select(item => ToJson(item, refs)));
                default:
                    return JToken.FromObject(value);
            }
        }

        private static Type FindType(string name)
        {
            var type = Type.GetType(name, false);
            if (type == null)
            {
                var fullName = name.Split(',')[0].Trim();
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
            }
            return type != null && typeof(RealmObject).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? type : null;
        }

        private sealed class IdentityComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
