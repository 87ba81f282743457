/*
 * Declares the tunable settings for envelope tracking: a delay between retries, a retry limit, and
 * a timeout covering the add-on tests of one test. Each property carries a PolicyDescription
 * attribute with its description text.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.Workflow.Library.Interfaces
{
    public interface ITestEnvelopeTrackerPolicy
    {
        [PolicyDescription(
            "The maximum delay time before we retry to access the primary test envelope.")]
        Milliseconds DelayTime { get; }

        [PolicyDescription(
            "The maximum retry count to get access to the primary test envelope.")]
        int MaxRetryCount { get; }

        [PolicyDescription(
            "This is set to the timeout in seconds to apply to run all the add-on tests for any given test.")]
        Milliseconds TestEnvelopeTrackerTimeout { get; }
    }
}
