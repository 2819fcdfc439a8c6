// Stand-in for the package Microsoft.AppCenter.Analytics (no registry serves it; the analytics service is not
// rebuilt): each event tracked goes to the log.
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Logger.Info($"Analytics event: {name}{Describe(properties)}");

        internal static string Describe(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0 ? "" : " (" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + ")";
    }
}
