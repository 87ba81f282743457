/*
 * Internal policy contract for the global outage notification mechanism. It holds how long to back
 * off after an outage before network activity resumes, and how long a Unix signal wait may block.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Hawk.Synthetic.Library
{
    [PolicyDescription("Settings to control the behavior of the global network outage notification mechanism.")]
    internal interface INetworkOutageNotificationDecoratorPolicy
    {
        /// <summary>
        /// Typed as Seconds, not a raw number. The description requires a positive, non-zero value.
        /// </summary>
        [PolicyDescription("The back-off time in seconds after a global network outage condition has been detected before attempting resumption of network activity. This must be a positive, non-zero integral value.")]
        Seconds OutageBackoffTime { get; }

        /// <summary>
        /// Typed as Milliseconds. Per its description, -1 means waiting with no time limit.
        /// </summary>
        [PolicyDescription("A timeout specifying the number of milliseconds to wait before the method should return. -1 represents an infinite timeout.")]
        Milliseconds UnixSignalWaitTimeout { get; }
    }
}
