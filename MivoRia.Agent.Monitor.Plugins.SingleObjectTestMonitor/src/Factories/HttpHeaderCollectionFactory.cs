using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class HttpHeaderCollectionFactory
{
    /// <summary>
    /// The given headers are the transaction-level defaults of a new session.
    /// </summary>
    public static IHttpHeaderCollection Create(IReadOnlyDictionary<string, string> headers)
    {
        return new HttpHeaderCollection(headers);
    }
}
