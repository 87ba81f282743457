using System;
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Channels
{
  /// <summary>
  /// Generic message transport server that accepts incoming messages and delivers them via some OS/hardware interface,
  /// such as named pipes, message queues, sockets or hardware ports, to its corresponding transport client instances.
  /// </summary>
  public interface ITransportServer
  {
    /// <summary>
    /// Accepts an incoming message from a transport client server.
    /// </summary>
    /// <param name="endpointName">The transport client's socket, named pipe or message queue's endpoint path and name.</param>
    /// <param name="dataReceiverFn">A callback function to handle all incoming message data.</param>
    /// <param name="cancellationToken">Server task cancellation token.</param>
    void Start( string endpointName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken );
  }

  /// <summary>
  /// Factory with which to create Transport Server instances.
  /// </summary>
  public interface ITransportServerFactory
  {
    /// <summary>
    /// Create a Transport Server.
    /// </summary>
    /// <returns>A Transport Server.</returns>
    ITransportServer Create();
  }
}
