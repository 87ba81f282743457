using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels
{
  /// <summary>
  /// Generic message transport client that delivers its messages via some OS/hardware interface, such as named pipes,
  /// message queues, sockets or hardware ports, to its corresponding transport server instances.
  /// </summary>
  public interface ITransportClient
  {
    /// <summary>
    /// Sends the whole message to the named server endpoint in one call.
    /// </summary>
    void SendMessage( string serverName, IReadOnlyList<byte> messageBytes, CancellationToken cancellationToken );
  }

  /// <summary>
  /// Factory with which to create Transport Client instances.
  /// </summary>
  public interface ITransportClientFactory
  {
    /// <summary>
    /// Create a Transport Client.
    /// </summary>
    /// <returns>A Transport Client.</returns>
    ITransportClient Create();
  }
}
