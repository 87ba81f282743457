using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Settings to control the behavior of the global network outage notification mechanism.
    /// </summary>
    [PolicyDescription("Settings to control the behavior of the global network outage notification mechanism.")]
    internal interface INetworkOutageNotificationDecoratorPolicy
    {
        /// <summary>
        /// The back-off time in seconds after a global network outage condition has been detected before attempting
        /// resumption of network activity.  This must be a positive, non-zero integral value.
        /// </summary>
        [PolicyDescription("The back-off time in seconds after a global network outage condition has been detected before attempting resumption of network activity. This must be a positive, non-zero integral value.")]
        Seconds OutageBackoffTime { get; }
    }
}
