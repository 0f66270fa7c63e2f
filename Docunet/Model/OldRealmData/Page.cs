using Realms;

namespace Docunet.Model.OldRealmData
{
    /// <summary>
    /// A page row of the old schema; the migration only removes these.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Page : RealmObject
    {
    }
}
