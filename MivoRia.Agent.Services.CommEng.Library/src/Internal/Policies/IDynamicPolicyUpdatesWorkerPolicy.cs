namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.Time;

    /// <summary>
    /// Policy for the Dynamic Policy Updates Worker.
    /// </summary>
    internal interface IDynamicPolicyUpdatesWorkerPolicy
    {
        /// <summary>
        /// Dispatch interval in Milliseconds.
        /// </summary>
        Milliseconds RefreshInterval { get; }
    }
}
