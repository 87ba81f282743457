using System;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes
{
  /// <summary>
  /// Settings for the named-pipe message channel: output workers, read buffer size, how often the
  /// queue is polled, and logging.
  /// </summary>
  internal interface INamedPipeMessageChannelPolicy
  {
    /// <summary>
    /// Max number of output message queue worker tasks.
    /// </summary>
    int MaxOutputWorkersCount { get; }

    /// <summary>
    /// Maximum number of bytes to read from the named pipe.
    /// </summary>
    int MaxPipeReadBufferSize { get; }

    /// <summary>
    /// Time interval between checks for new messages in the output queue.
    /// </summary>
    TimeSpan OutputQueueCheckInterval { get; }

    /// <summary>
    /// Policy to enable or disable logging
    /// </summary>
    bool EnableLogging { get; }
  }
}
