// Stand-in for the Realm package (Realm .NET 4.x/5.x): the helper interface of hand-woven classes.
namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        RealmObject CreateInstance();

        /// <summary>Called once the instance is managed: its setters then write the stored values.</summary>
        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);

        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}
