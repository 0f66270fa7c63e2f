/*
 * Holds compile-time constants naming a notification hub and the connection string used to reach
 * it, plus a fixed build code string.
 */
namespace Branonex
{
    public class BuildConstants
    {
        public const string HubConnectionString =
            "Endpoint=sb://notification-hubs.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<your-shared-access-key>";

        public const string HubName = "Branonex-Tablet-Hub";

        public const string BuildCode =
            "40402351";
    }
}
