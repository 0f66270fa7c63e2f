/*
 * Supplies the Realm that PersistenceService uses on every call.
 */
using Realms;

namespace Dordetro.Core.Services.Interfaces
{
    public interface IRealmService
    {
        Realm GetDefaultRealm();
    }
}
