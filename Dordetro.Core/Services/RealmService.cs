using System;
using System.IO;
using Realms;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.Services
{
    /// <summary>
    /// Opens the default Realm, the file dordetro.realm in the personal folder.
    /// </summary>
    public class RealmService : IRealmService
    {
        public const string DatabaseName = "dordetro.realm";

        public Realm GetDefaultRealm()
        {
            return Realm.GetInstance(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), DatabaseName));
        }
    }
}
