/*
 * Supplies the Unix domain socket transport settings read by SocketServer and its clients; each
 * property starts from a value in the nested Default class and has only a private setter.
 */
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets
{
  internal class SocketTransportPolicy : Policy, ISocketTransportPolicy
  {
    #region Publicly-Accessible Interface

    public SocketTransportPolicy( ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary )
      : base( systemPolicy, policyDictionary, null )
    {
    }

    #endregion

    #region Policy Property Implementations

    public int MaxPendingConnectionsQueueLength { get; private set; } = Default.MaxPendingConnectionsQueueLength;

    public Bytes MaxReadMemoryStreamSize { get; private set; } = Default.MaxReadMemoryStreamSize;

    public int MaxRetries { get; private set; } = Default.MaxRetries;

    public Milliseconds DelayBetweenRetries { get; private set; } = Default.DelayBetweenRetries;

    public string EndpointPathPrefix { get; private set; } = Default.EndpointPathPrefix;

    public string EndpointPathSuffix { get; private set; } = Default.EndpointPathSuffix;

    #endregion

    #region Defaults

    private static class Default
    {
      public const string EndpointPathPrefix = "/var/tmp/MivoRia/";
      public const string EndpointPathSuffix = ".sock";
      /// <summary>
      /// The listen backlog therefore holds one pending connection by default.
      /// </summary>
      public const int MaxPendingConnectionsQueueLength = 1;
      /// <summary>
      /// Together with the 1000 ms delay below, 120 retries allow roughly two minutes of attempts
      /// to open a socket client.
      /// </summary>
      public const int MaxRetries = 120;

      public static readonly Milliseconds DelayBetweenRetries = new Milliseconds( 1000L );

      /// <summary>
      /// 1024 * 1024 = 1,048,576 bytes, the per-message cap SocketServer enforces while reading.
      /// </summary>
      public static readonly Bytes MaxReadMemoryStreamSize = new Bytes( 1024 * 1024 );
    }

    #endregion
  }
}
