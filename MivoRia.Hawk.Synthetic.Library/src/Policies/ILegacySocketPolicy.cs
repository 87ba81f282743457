/*
 * Read-only settings for the domain socket server. They set how endpoint paths are built from a
 * prefix and suffix, how many pending connections may queue and whether that may be overridden,
 * and how large socket streams and buffers are.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    [PolicyDescription("Settings to define the behavior of the Domain Socket Server Implementation.")]
    public interface ILegacySocketPolicy
    {
        bool AllowConnectionsQueueLengthOverride { get; }
        string EndpointPathPrefix { get; }
        string EndpointPathSuffix { get; }
        int MaxPendingConnectionsQueueLength { get; }
        int MaxSocketStreamCapacity { get; }
        int StreamBufferSize { get; }
    }
}
