using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    /// <summary>
    /// Defines the policy settings for an <see cref="IDynamicPolicyUpdatesDispatcher" />.
    /// </summary>
    internal interface IDynamicPolicyUpdatesDispatcherPolicy
    {
        /// <summary>
        /// Default timeout for the Cancellation token.
        /// </summary>
        [PolicyDescriptionAttribute("Dictates the default timeout for the Cancellation token.")]
        Milliseconds DispatchDelayTimeout { get; }
    }
}
