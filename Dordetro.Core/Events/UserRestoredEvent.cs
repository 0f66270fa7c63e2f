/*
 * A Prism event whose payload carries a UserProfile, a previous device id and a completion handle.
 * The publisher can await ResultAsync, which completes with true once a subscriber calls Finished;
 * without that call the task never completes.
 */
using System.Threading.Tasks;
using Prism.Events;
using Dordetro.Core.Model.AppData;

namespace Dordetro.Core.Events
{
    public class UserRestoredEvent : PubSubEvent<UserRestoredEventArgs>
    {
    }

    public class UserRestoredEventArgs
    {
        private readonly TaskCompletionSource<bool> completionTask = new TaskCompletionSource<bool>();

        public UserRestoredEventArgs(UserProfile newUser, string oldDeviceId)
        {
            NewUser = newUser;
            OldDeviceId = oldDeviceId;
        }

        public UserProfile NewUser { get; }

        public string OldDeviceId { get; }

        public void Finished()
        {
            // Later calls do nothing, because TrySetResult succeeds only once.
            completionTask.TrySetResult(true);
        }

        public Task<bool> ResultAsync()
        {
            return completionTask.Task;
        }
    }
}
