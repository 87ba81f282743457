using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    /// <summary>
    /// Defines the policy settings for an <see cref="IDynamicPolicyUpdatesWorker" />.
    /// </summary>
    internal interface IDynamicPolicyUpdatesWorkerPolicy
    {
        /// <summary>
        /// Gets the refresh interval in milliseconds.
        /// </summary>
        Milliseconds RefreshInterval { get; }
    }
}
