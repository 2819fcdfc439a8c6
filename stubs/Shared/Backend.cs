// Part of the stand-ins in stubs/ (linked into ModernHttpClient and Plugin.Connectivity): the backend that
// LANNEVIA_BACKEND names (default http://127.0.0.1:5080/), which takes the place of the app's own hosts.
using System;

namespace LanneViaStubs
{
    internal static class Backend
    {
        public static Uri BaseUri
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("LANNEVIA_BACKEND");
                return new Uri(string.IsNullOrEmpty(value) ? "http://127.0.0.1:5080/" : value);
            }
        }

        // The app's own hosts are named under the reserved top-level domain .example
        // (quizbackend.example, app-backend.example): they stand for the backend.
        public static bool IsAppHost(string host) =>
            host.TrimEnd('.').EndsWith(".example", StringComparison.OrdinalIgnoreCase);

        // uri sent to the backend's base, keeping its path and query.
        public static Uri Rewrite(Uri uri)
        {
            Uri baseUri = BaseUri;
            return new Uri(baseUri.GetLeftPart(UriPartial.Authority) + baseUri.AbsolutePath.TrimEnd('/') + uri.PathAndQuery);
        }
    }
}
