using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Foundation.IPC;

/// <summary>
/// Serves local-domain-socket control requests for the lifetime of a service.
/// </summary>
public interface ILocalDomainSocketServer
{
    /// <summary>
    /// Starts the server and accepts control connections until cancellation.
    /// </summary>
    /// <param name="cancellationToken">The token that stops accepting new connections.</param>
    /// <returns>A task that completes when the server has stopped.</returns>
    Task StartAsync(CancellationToken cancellationToken);
}
