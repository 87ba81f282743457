using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;

/// <summary>
/// The parsed status line of a response ("HTTP/1.1 404 Not Found"). It holds no resources: the response keeps
/// using it after the parser's using block has disposed it.
/// </summary>
internal class HttpResponseStatus : IDisposable
{
    private HttpResponseStatus(HttpProtocolVersion protocolVersion, int statusCode, string statusText)
    {
        ProtocolVersion = protocolVersion;
        StatusCode = statusCode;
        StatusText = statusText;
    }

    public HttpProtocolVersion ProtocolVersion { get; }

    public int StatusCode { get; }

    public string StatusText { get; }

    public static HttpResponseStatus Create(HttpProtocolVersion protocolVersion, int statusCode, string statusText)
        => new HttpResponseStatus(protocolVersion, statusCode, statusText);

    public void Dispose()
    {
    }
}
