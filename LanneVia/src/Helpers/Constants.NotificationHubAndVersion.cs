/*
 * Compile-time constants for notification hub setup, a questions update interval and the app
 * version; being const, they are copied into callers at build.
 */
namespace LanneVia.Helpers
{
    public static partial class Constants
    {
        // Azure setting
        public const string ListenConnectionString = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";
        public const string NotificationHubName = "LanneViaNotificationHubForAzure";

		public const int questionsUpdateInterval = 15;

        public const string APP_VERSION = "6.2.0";
    }
}
