using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets
{
  /// <summary>
  /// Global settings for UNIX Domain socket IPC.
  /// </summary>
  internal interface ISocketTransportPolicy
  {
    /// <summary>
    /// Length of the pending connection queue.
    /// </summary>
    int MaxPendingConnectionsQueueLength { get; }

    /// <summary>
    /// Bytes to read from each incoming request message into a memory stream.
    /// </summary>
    Bytes MaxReadMemoryStreamSize { get; }

    /// <summary>
    /// Number of retries when attempting to open socket client.
    /// </summary>
    int MaxRetries { get; }

    /// <summary>
    /// Delay in milliseconds between time-slice retries.
    /// </summary>
    Milliseconds DelayBetweenRetries { get; }

    /// <summary>
    /// Common prefix to apply to custom endpoint names.
    /// </summary>
    string EndpointPathPrefix { get; }

    /// <summary>
    /// Common suffix to apply to custom endpoint names.
    /// </summary>
    string EndpointPathSuffix { get; }
  }
}
