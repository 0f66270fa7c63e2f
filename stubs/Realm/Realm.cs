// Stand-in for the Realm package (Realm .NET 4.x/5.x): the Realm instance API. The store keeps the live
// objects per class in memory and writes them all to one JSON file (see RealmFile.cs for the format).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Realms
{
    /// <summary>
    /// One store per database path: every GetInstance on the same path returns the same instance. Write runs
    /// its action and then saves the whole store; Add and Remove outside Write save at once. There is no
    /// rollback: a Write whose action throws keeps its changes in memory and does not save.
    /// </summary>
    public partial class Realm : IDisposable
    {
        private static readonly Dictionary<string, Realm> Instances = new Dictionary<string, Realm>();

        internal readonly object Gate = new object();
        private readonly string path;
        private readonly Dictionary<Type, List<RealmObject>> objects = new Dictionary<Type, List<RealmObject>>();
        private int writeDepth;

        private Realm(string path)
        {
            this.path = path;
        }

        public static Realm GetInstance(string databasePath)
        {
            var fullPath = Path.GetFullPath(databasePath);
            lock (Instances)
            {
                if (!Instances.TryGetValue(fullPath, out var realm))
                {
                    realm = new Realm(fullPath);
                    realm.Load();
                    Instances[fullPath] = realm;
                }
                return realm;
            }
        }

        /// <summary>A snapshot of the stored objects of exactly class T (no subclasses).</summary>
        public IQueryable<T> All<T>()
        {
            lock (Gate)
            {
                return objects.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList().AsQueryable() : Enumerable.Empty<T>().AsQueryable();
            }
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            var type = RealmClass.Of(typeof(T));
            if (type.PrimaryKey == null)
            {
                throw new InvalidOperationException($"{typeof(T).Name} has no primary key");
            }
            lock (Gate)
            {
                return (T)ListOf(typeof(T)).FirstOrDefault(o => Equals(type.KeyOf(o), primaryKey));
            }
        }

        public void Write(Action action)
        {
            lock (Gate)
            {
                writeDepth++;
                try
                {
                    action();
                }
                finally
                {
                    writeDepth--;
                }
                SaveIfDone();
            }
        }

        /// <summary>
        /// Adds the object and, recursively, the RealmObjects it links to (single links and list items).
        /// A stored object with the same primary key is an error unless update is true; then it takes the
        /// new values (a woven object shares its row with the new instance, a plain one is replaced in place
        /// by the new instance after the values were copied to it).
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            lock (Gate)
            {
                writeDepth++;
                try
                {
                    AddCore(obj, update);
                }
                finally
                {
                    writeDepth--;
                }
                SaveIfDone();
            }
            return obj;
        }

        public void Remove(RealmObject obj)
        {
            lock (Gate)
            {
                if (obj == null || obj.Realm != this)
                {
                    throw new ArgumentException("The object is not stored in this Realm", nameof(obj));
                }
                var list = ListOf(obj.GetType());
                var index = list.FindIndex(o => o.Identity == obj.Identity);
                if (index >= 0)
                {
                    Detach(list[index]);
                    list.RemoveAt(index);
                }
                Detach(obj);
                SaveIfDone();
            }
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            RemoveWhere(type => type == typeof(T), name => false);
        }

        /// <summary>Removes every object of the classes with this simple name (loaded or kept raw).</summary>
        public void RemoveAll(string className)
        {
            RemoveWhere(type => type.Name == className, name => SimpleName(name) == className);
        }

        public void RemoveAll()
        {
            RemoveWhere(type => true, name => true);
        }

        /// <summary>Harmless: the store stays open and usable.</summary>
        public void Dispose()
        {
        }

        /// <summary>Throws when another stored object of the class already holds this primary key.</summary>
        internal void CheckUniqueKey(RealmObject obj, object key)
        {
            lock (Gate)
            {
                var type = RealmClass.Of(obj.GetType());
                if (ListOf(obj.GetType()).Any(o => o.Identity != obj.Identity && Equals(type.KeyOf(o), key)))
                {
                    throw new InvalidOperationException($"A {type.Type.Name} with primary key '{key}' is already stored");
                }
            }
        }

        private void AddCore(RealmObject obj, bool update)
        {
            if (obj.Realm == this)
            {
                return;
            }
            if (obj.Realm != null)
            {
                throw new InvalidOperationException("The object is stored in another Realm");
            }
            obj.Detached = false;
            var type = RealmClass.Of(obj.GetType());
            var list = ListOf(type.Type);
            var key = type.KeyOf(obj);
            var existing = type.PrimaryKey == null ? null : list.FirstOrDefault(o => Equals(type.KeyOf(o), key));
            if (existing != null && !update)
            {
                throw new InvalidOperationException($"A {type.Type.Name} with primary key '{key}' is already stored");
            }
            if (type.Helper != null)
            {
                obj.Row = existing?.Row ?? new Dictionary<string, object>();
                if (existing == null)
                {
                    if (type.PrimaryKey != null)
                    {
                        obj.Row[type.PrimaryKey.Name] = key;
                    }
                    list.Add(obj);
                }
                obj.Realm = this;
                type.Helper.CopyToRealm(obj, update, existing == null);
                return;
            }
            obj.Realm = this;
            if (existing != null)
            {
                foreach (var property in type.Properties.Where(p => p.CanWrite))
                {
                    property.SetValue(existing, property.GetValue(obj));
                }
                Detach(existing);
                list[list.IndexOf(existing)] = obj;
            }
            else
            {
                list.Add(obj);
            }
            foreach (var linked in Links(obj, type).Where(o => !o.Detached))
            {
                AddCore(linked, update);
            }
        }

        /// <summary>The RealmObjects that a plain object links to, through single links and list items.</summary>
        private static IEnumerable<RealmObject> Links(RealmObject obj, RealmClass type)
        {
            foreach (var property in type.Properties)
            {
                var value = property.GetValue(obj);
                if (value is RealmObject single)
                {
                    yield return single;
                }
                else if (value is IEnumerable items && !(value is string) && !(value is byte[]))
                {
                    foreach (var item in items.OfType<RealmObject>().ToList())
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>Makes an object unmanaged; a woven one gets its stored values back into its fields.</summary>
        private static void Detach(RealmObject obj)
        {
            if (!obj.IsManaged)
            {
                return;
            }
            obj.Detached = true;
            if (obj.Row == null)
            {
                obj.Realm = null;
                return;
            }
            var type = RealmClass.Of(obj.GetType());
            var values = type.Properties.Where(p => p.CanWrite).Select(p => p.GetValue(obj)).ToList();
            obj.Realm = null;
            obj.Row = null;
            var index = 0;
            foreach (var property in type.Properties.Where(p => p.CanWrite))
            {
                property.SetValue(obj, values[index++]);
            }
        }

        private List<RealmObject> ListOf(Type type)
        {
            if (!objects.TryGetValue(type, out var list))
            {
                list = new List<RealmObject>();
                objects[type] = list;
            }
            return list;
        }

        private void RemoveWhere(Func<Type, bool> typeMatches, Func<string, bool> rawMatches)
        {
            lock (Gate)
            {
                foreach (var type in objects.Keys.Where(typeMatches).ToList())
                {
                    objects[type].ForEach(Detach);
                    objects.Remove(type);
                }
                foreach (var name in raw.Keys.Where(rawMatches).ToList())
                {
                    raw.Remove(name);
                }
                SaveIfDone();
            }
        }

        private void SaveIfDone()
        {
            if (writeDepth == 0)
            {
                Save();
            }
        }

        private static string SimpleName(string className)
        {
            var fullName = className.Split(',')[0].Trim();
            return fullName.Substring(fullName.LastIndexOfAny(new[] { '.', '+' }) + 1);
        }
    }
}
