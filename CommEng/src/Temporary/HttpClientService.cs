using System.Net.Http;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary;

/// <summary>
/// The one HTTP client the HTTPS forwarder sends its forwarded requests with: no redirects
/// followed, no cookies kept, the policy's response timeout.
/// </summary>
internal class HttpClientService
{
    public HttpClientService(IHttpsForwarderPolicy policy)
    {
        Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = TimeSpan.FromMilliseconds(policy.ResponseTimeoutMsec)
        };
    }

    public HttpClient Client { get; }
}
