/*
 * Policy giving the heartbeat ReportWindow truncation interval as a plain int of seconds, not the
 * Seconds type.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IHeartbeatTestPolicy
    {
        [PolicyDescription("This policy setting will determine the truncation interval " +
                           "of ReportWindow for Heartbeat tests.")]
        int TestRuntimeTruncateIntervalInSeconds { get; }
    }
}
