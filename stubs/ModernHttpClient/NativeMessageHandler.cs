// Stand-in for the package modernhttpclient (no registry serves it): the app's HTTP handler, which here sends
// each request to the backend that LANNEVIA_BACKEND names (default http://127.0.0.1:5080/), keeping path and query.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanneViaStubs;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = Backend.Rewrite(request.RequestUri);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
