// Stand-in for the Microsoft.Azure.NotificationHubs package. Push is not rebuilt: each call writes one line
// to standard error and answers as the hub would, with a new registration id.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        private readonly string hubName;

        /// <summary>
        /// The connection string is ignored, so a malformed one raises no error here, unlike the
        /// real client, which parses it in the constructor.
        /// </summary>
        public NotificationHubClient(string connectionString, string hubName)
        {
            this.hubName = hubName;
        }

        public Task<FcmRegistrationDescription> CreateFcmNativeRegistrationAsync(string fcmRegistrationId, IEnumerable<string> tags)
        {
            var registration = new FcmRegistrationDescription(fcmRegistrationId) { RegistrationId = Guid.NewGuid().ToString(), Tags = new SortedSet<string>(tags ?? new string[0]) };
            Log($"CreateFcmNativeRegistrationAsync({fcmRegistrationId}; tags: {string.Join(", ", registration.Tags)}) -> {registration.RegistrationId}");
            return Task.FromResult(registration);
        }

        /// <summary>
        /// Hands back the very object it was given, unchanged; the hub would return its own stored
        /// copy.
        /// </summary>
        public Task<T> CreateOrUpdateRegistrationAsync<T>(T registration) where T : RegistrationDescription
        {
            Log($"CreateOrUpdateRegistrationAsync({registration.RegistrationId}; tags: {string.Join(", ", registration.Tags ?? new HashSet<string>())})");
            return Task.FromResult(registration);
        }

        public Task CreateOrUpdateInstallationAsync(Installation installation)
        {
            Log($"CreateOrUpdateInstallationAsync({installation.InstallationId}; {installation.Platform}; tags: {string.Join(", ", installation.Tags ?? new string[0])})");
            return Task.CompletedTask;
        }

        private void Log(string line)
        {
            Console.Error.WriteLine($"notificationhub {hubName}: {line}");
        }
    }

    public class RegistrationDescription
    {
        public string RegistrationId { get; set; }

        public ISet<string> Tags { get; set; }
    }

    public class FcmRegistrationDescription : RegistrationDescription
    {
        public FcmRegistrationDescription(string fcmRegistrationId)
        {
            FcmRegistrationId = fcmRegistrationId;
        }

        public string FcmRegistrationId { get; }
    }

    public class Installation
    {
        public string InstallationId { get; set; }

        public NotificationPlatform Platform { get; set; }

        public string PushChannel { get; set; }

        public IList<string> Tags { get; set; }
    }

    public enum NotificationPlatform
    {
        Fcm
    }
}
