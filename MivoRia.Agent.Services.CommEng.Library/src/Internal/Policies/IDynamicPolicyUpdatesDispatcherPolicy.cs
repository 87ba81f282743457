namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Foundation.Policy.Attributes;

    /// <summary>
    /// Policy for the Dynamic Policy Updates Dispatcher.
    /// </summary>
    internal interface IDynamicPolicyUpdatesDispatcherPolicy
    {
        /// <summary>
        /// Dictates the default timeout for the Cancellation token.
        /// </summary>
        [PolicyDescription("Dictates the default timeout for the Cancellation token.")]

        Milliseconds DispatchDelayTimeout { get; }
    }
}
