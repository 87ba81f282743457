using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Foundation.IPC;

/// <summary>
/// Handles a local-domain-socket control command once the server has read its command line.
/// </summary>
public interface ILocalDomainSocketRequestHandler
{
    /// <summary>
    /// Gets the command this handler responds to, without its terminating line feed.
    /// </summary>
    string Command { get; }

    /// <summary>
    /// Handles a control request whose command line has already been read.
    /// </summary>
    /// <param name="stream">The stream to read the request body from and write the response to.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that completes when the handler has written its response.</returns>
    Task HandleAsync(Stream stream, CancellationToken cancellationToken);
}
