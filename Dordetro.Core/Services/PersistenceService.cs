/*
 * Stores plain records by copying their interface properties into Realm objects and back again.
 * The record interface, the Realm class and the plain class are all found by reflection and cached
 * per interface. Writes run under a lock inside one Realm write transaction each, and an existing
 * object with the same Id is updated in place. Reads copy every stored object into a new plain
 * model with its dirty state reset. Any failure in a write is logged and reported as false rather
 * than thrown.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prism.Logging;
using Realms;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.Services
{
    /// <summary>
    /// Maps each plain record to the Realm class that implements the same record interface
    /// (IUserProfileRecord: UserProfile and UserProfileV2, ...) and keeps them on the default Realm.
    /// Records are matched by Id; a linked record (a property typed by another record interface)
    /// is stored as its own Realm object.
    /// </summary>
    public class PersistenceService : IPersistenceService
    {
        /// <summary>
        /// The cache is static, so every instance shares one implementor scan per record interface.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type[]> Implementations = new ConcurrentDictionary<Type, Type[]>();
        private readonly IRealmService realmService;
        private readonly ILoggingService loggerFacade;
        /// <summary>
        /// The lock serialises this instance's write transactions, so two saves never open writes
        /// at once.
        /// </summary>
        private readonly object writeLock = new object();

        public PersistenceService(IRealmService realmService, ILoggingService loggerFacade)
        {
            this.realmService = realmService;
            this.loggerFacade = loggerFacade;
        }

        /// <summary>
        /// The Realm is fetched from the service on every access rather than held.
        /// </summary>
        private Realm Realm => realmService.GetDefaultRealm();

        public object GetUnderlyingDatabase() => Realm;

        public void CompactDatabase()
        {
            // The store is rewritten whole on every write, so there is nothing to compact.
        }

        public IList<TModel> GetAllRecords<TModel, TRecord>() where TModel : class, TRecord, new()
        {
            return ReadAll(typeof(TModel), typeof(TRecord)).Cast<TModel>().ToList();
        }

        public IList<T> GetRecords<T>(Func<T, bool> predicate) where T : class, new()
        {
            // The record interface is worked out from T. The predicate runs in memory on converted
            // models, after every stored object has been read.
            return ReadAll(typeof(T), RecordInterface(typeof(T))).Cast<T>().Where(predicate).ToList();
        }

        public TModel GetRecordById<TModel, TRecord>(string id) where TModel : class, TRecord, new()
        {
            // A null id short-circuits to null without a query.
            var stored = FindStored(RealmClass(typeof(TRecord)), id);
            return stored == null ? null : (TModel)ToModel(stored, typeof(TModel), typeof(TRecord));
        }

        public bool CreateRecord<T>(T record) where T : class
        {
            var idProperty = record.GetType().GetProperty("Id");
            // A missing or empty Id gets a new GUID string before saving. A type with no Id
            // property is saved without one.
            if (string.IsNullOrEmpty(idProperty?.GetValue(record) as string))
            {
                idProperty?.SetValue(record, Guid.NewGuid().ToString());
            }
            return Store(record);
        }

        /// <summary>
        /// Updating is the same upsert as creating: Add with update set to true replaces the object
        /// that has the same primary key.
        /// </summary>
        public bool UpdateRecord<T>(T record) where T : class => Store(record);

        public bool DeleteRecord<T>(T record) where T : class => DeleteRecords(new List<T> { record });

        public bool DeleteRecords<T>(IList<T> records) where T : class
        {
            try
            {
                lock (writeLock)
                {
                    var realm = Realm;
                    realm.Write(() =>
                    {
                        // Null records are skipped, and records with no stored match are ignored.
                        // All removals share one transaction.
                        foreach (var record in records.Where(r => r != null))
                        {
                            var stored = FindStored(RealmClass(RecordInterface(record.GetType())), IdOf(record));
                            if (stored != null)
                            {
                                realm.Remove(stored);
                            }
                        }
                    });
                }
                return true;
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Failed to delete records");
                return false;
            }
        }

        private bool Store(object record)
        {
            try
            {
                lock (writeLock)
                {
                    var realm = Realm;
                    // Conversion happens inside Write, because ToStored may change an already
                    // stored object, and a stored object can be changed only in a write
                    // transaction.
                    realm.Write(() => realm.Add(ToStored(record, RecordInterface(record.GetType())), true));
                }
                // The dirty check is reset only after the write has succeeded.
                if (record is AppDataBase data)
                {
                    data.ResetDirtyCheck();
                }
                return true;
            }
            catch (Exception e)
            {
                loggerFacade.LogException(e, "Failed to store " + record?.GetType().Name);
                return false;
            }
        }

        private IEnumerable<object> ReadAll(Type model, Type record)
        {
            // All<T> is called by reflection because the Realm class is known only at run time.
            // ToList takes a snapshot before conversion.
            var all = (IEnumerable)typeof(Realm).GetMethod(nameof(Realms.Realm.All)).MakeGenericMethod(RealmClass(record)).Invoke(Realm, null);
            return all.Cast<object>().ToList().Select(stored => ToModel(stored, model, record));
        }

        private RealmObject FindStored(Type realmClass, string id)
        {
            if (id == null)
            {
                return null;
            }
            // This selects the Find overload whose key parameter is a string.
            var find = typeof(Realm).GetMethods().First(m => m.Name == nameof(Realms.Realm.Find) && m.GetParameters()[0].ParameterType == typeof(string));
            return (RealmObject)find.MakeGenericMethod(realmClass).Invoke(Realm, new object[] { id });
        }

        private RealmObject ToStored(object record, Type recordInterface)
        {
            var realmClass = RealmClass(recordInterface);
            // Reusing the stored object makes a save change it in place. Otherwise a new,
            // unmanaged instance is filled and added.
            var stored = FindStored(realmClass, IdOf(record)) ?? (RealmObject)Activator.CreateInstance(realmClass);
            Copy(record, stored, recordInterface, true);
            return stored;
        }

        private object ToModel(object stored, Type model, Type recordInterface)
        {
            var result = Activator.CreateInstance(model);
            Copy(stored, result, recordInterface, false);
            (result as AppDataBase)?.ResetDirtyCheck();
            return result;
        }

        private void Copy(object source, object target, Type recordInterface, bool toRealm)
        {
            // Reflection on an interface does not return members of the interfaces it extends, so
            // those are added explicitly.
            foreach (var property in new[] { recordInterface }.Concat(recordInterface.GetInterfaces()).SelectMany(i => i.GetProperties()))
            {
                // Properties without both a getter and a setter are skipped.
                if (!property.CanRead || !property.CanWrite)
                {
                    continue;
                }
                var value = property.GetValue(source);
                var linked = LinkedInterface(property.PropertyType);
                if (value != null && linked != null)
                {
                    // A single linked record becomes its own Realm object on save, or a new plain
                    // model on load.
                    value = Convert(value, linked, toRealm);
                }
                else if (value is IEnumerable items && !(value is string) && property.PropertyType.IsGenericType
                    && LinkedInterface(property.PropertyType.GetGenericArguments()[0]) is Type itemInterface)
                {
                    // A generic collection of linked records is rebuilt as a List of the
                    // property's element type, with each item converted.
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(property.PropertyType.GetGenericArguments()[0]));
                    foreach (var item in items)
                    {
                        list.Add(Convert(item, itemInterface, toRealm));
                    }
                    value = list;
                }
                property.SetValue(target, value);
            }
        }

        private object Convert(object value, Type recordInterface, bool toRealm)
        {
            if (toRealm)
            {
                // A value that is already a Realm object is kept. Anything else is converted and
                // stored under its own Id.
                return value is RealmObject ? value : ToStored(value, recordInterface);
            }
            // On load, a Realm object becomes a new instance of the interface's plain class. Other
            // values pass through unchanged.
            return value is RealmObject ? ToModel(value, ModelClass(recordInterface), recordInterface) : value;
        }

        private static string IdOf(object record) => record.GetType().GetProperty("Id")?.GetValue(record) as string;

        /// <summary>
        /// A record interface is one whose name ends in "Record" and that at least one RealmObject
        /// class implements. For example, IUserProfileRecord qualifies through its Realm class.
        /// </summary>
        private static Type LinkedInterface(Type type) =>
            type.IsInterface && type.Name.EndsWith("Record") && Implementors(type).Any(t => typeof(RealmObject).IsAssignableFrom(t)) ? type : null;

        /// <summary>
        /// This picks the most derived record interface, one that no other record interface of the
        /// model extends. If a model implements IA and IB : IA, and both are record interfaces, IB
        /// is chosen. With none, it throws.
        /// </summary>
        private static Type RecordInterface(Type model) =>
            model.GetInterfaces().FirstOrDefault(i => LinkedInterface(i) != null && !model.GetInterfaces().Any(o => o != i && i.IsAssignableFrom(o) && LinkedInterface(o) != null))
            ?? throw new InvalidOperationException("No stored record interface for " + model.Name);

        /// <summary>
        /// First throws when no class qualifies. When several qualify, assembly and type order
        /// decides.
        /// </summary>
        private static Type RealmClass(Type recordInterface) => Implementors(recordInterface).First(t => typeof(RealmObject).IsAssignableFrom(t));

        private static Type ModelClass(Type recordInterface) => Implementors(recordInterface).First(t => !typeof(RealmObject).IsAssignableFrom(t));

        private static Type[] Implementors(Type recordInterface)
        {
            // Non-dynamic loaded assemblies are scanned once per interface at first use, and later
            // loads are not seen. A partial load still yields the types that did load.
            return Implementations.GetOrAdd(recordInterface, i => AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.IsClass && !t.IsAbstract && i.IsAssignableFrom(t))
                .ToArray());
        }
    }
}
