// Stand-in for the package Microsoft.AppCenter (no registry serves it; the analytics service is not rebuilt):
// keeps the SDK's state in this process and the install id in the data folder (appcenter-install-id.txt).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using LanneViaStubs;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Dictionary<string, object> customProperties = new Dictionary<string, object>();
        private static bool started;
        private static string userId;

        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        public static void Start(string appSecret, params Type[] services)
        {
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.Start();
            if (!started)
                Logger.Info($"AppCenter started with {string.Join(", ", services.Select(s => s.Name))}.");
            started = true;
        }

        public static Task<bool> IsEnabledAsync() => Task.FromResult(started);

        // One id for this installation, made the first time and kept in the data folder.
        public static Task<Guid?> GetInstallIdAsync() =>
            Task.FromResult<Guid?>(Guid.Parse(DataFolder.ReadOrCreate("appcenter-install-id.txt", () => Guid.NewGuid().ToString())));

        public static void SetUserId(string userId)
        {
            AppCenter.userId = userId;
            Logger.Debug($"AppCenter user id: {userId}.");
        }

        public static void SetCustomProperties(CustomProperties properties)
        {
            lock (customProperties)
            {
                foreach (KeyValuePair<string, object> property in properties.Properties)
                    customProperties[property.Key] = property.Value;
                Logger.Debug($"AppCenter custom properties: {string.Join(", ", customProperties.Select(p => p.Key + "=" + p.Value))}.");
            }
        }
    }

    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    public class CustomProperties
    {
        internal Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public CustomProperties Set(string key, bool value)
        {
            Properties[key] = value;
            return this;
        }
    }
}
