/*
 * Prism pub/sub event whose subscribers receive the UserProfile passed to Publish.
 */
using Prism.Events;
using Dordetro.Core.Model.AppData;

namespace Dordetro.Core.Events
{
    public class UserAuthenticatedEvent : PubSubEvent<UserProfile>
    {
    }
}
