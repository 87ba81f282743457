using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies
{
    /// <summary>
    /// Policies for processing child test results.
    /// </summary>
    internal interface IWfTestResultsProcessChildTestResultsPolicy
    {
        /// <summary>
        /// Timeout for child test envelopes deposited in the tracker.
        /// </summary>
        [PolicyDescriptionAttribute("The timeout in Milliseconds for child tests to be added in tracker.")]
        Milliseconds ChildTestTrackerTimeout { get; }

        /// <summary>
        /// Max retry count for ResultsProcessing.
        /// </summary>
        [PolicyDescriptionAttribute("The maximum retry count to get access to the primary test envelope.")]
        int MaxRetryCount { get; }
    }
}
