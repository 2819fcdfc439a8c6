// Stand-in for the package Microsoft.Azure.NotificationHubs (no registry serves it; the push service is not
// rebuilt): a registration is given a new id and recorded in the data folder (notification-hub.txt), no network.
using System;
using System.IO;
using System.Threading.Tasks;
using NLog;
using LanneViaStubs;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string notificationHubPath;

        public NotificationHubClient(string connectionString, string notificationHubPath)
        {
            this.notificationHubPath = notificationHubPath;
        }

        public Task<FcmRegistrationDescription> CreateFcmNativeRegistrationAsync(string fcmRegistrationId) =>
            Task.FromResult(Record(new FcmRegistrationDescription(), "fcm", fcmRegistrationId));

        public Task<AppleRegistrationDescription> CreateAppleNativeRegistrationAsync(string deviceToken) =>
            Task.FromResult(Record(new AppleRegistrationDescription(), "apns", deviceToken));

        // One line a registration: time, hub, service, push handle, registration id (tab-separated).
        private T Record<T>(T registration, string service, string handle) where T : RegistrationDescription
        {
            registration.RegistrationId = Guid.NewGuid().ToString("N");
            File.AppendAllText(DataFolder.PathOf("notification-hub.txt"),
                $"{DateTime.UtcNow:o}\t{notificationHubPath}\t{service}\t{handle}\t{registration.RegistrationId}{Environment.NewLine}");
            Logger.Info($"Notification hub {notificationHubPath}: {service} handle registered as {registration.RegistrationId}.");
            return registration;
        }
    }

    public abstract class RegistrationDescription
    {
        public string RegistrationId { get; set; }
    }

    public class FcmRegistrationDescription : RegistrationDescription
    {
    }

    public class AppleRegistrationDescription : RegistrationDescription
    {
    }
}
