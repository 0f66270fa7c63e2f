using System;
using System.Collections.Generic;

namespace Dordetro.Core.Interfaces
{
    /// <summary>
    /// Stores the app's plain records (AppDataBase classes) as the Realm classes that share their record interface.
    /// </summary>
    public interface IPersistenceService
    {
        IList<TModel> GetAllRecords<TModel, TRecord>() where TModel : class, TRecord, new();
        IList<T> GetRecords<T>(Func<T, bool> predicate) where T : class, new();
        TModel GetRecordById<TModel, TRecord>(string id) where TModel : class, TRecord, new();
        bool CreateRecord<T>(T record) where T : class;
        bool UpdateRecord<T>(T record) where T : class;
        bool DeleteRecord<T>(T record) where T : class;
        bool DeleteRecords<T>(IList<T> records) where T : class;
        object GetUnderlyingDatabase();
        void CompactDatabase();
    }
}
