/*
 * Sets how long metrics of completed or dropped test runs stay in memory. Example: with 600
 * seconds, metrics of a run that ended at time T are kept up to T plus 600. With 0 or less, they
 * are removed at once.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface ITestRunsMetricsCollectorPolicy
    {
        [PolicyDescription("The maximum time, in seconds, to retain test-run metrics in memory after completion or drop of the test. A value of 0 or less removes metrics immediately. This value should be higher than the greatest report window we usually receive from core, otherwise metrics might be discarded while the test can still be reported to core.")]
        Seconds MaxMetricsRetentionTime { get; }
    }
}
