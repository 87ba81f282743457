/*
 * One setting for heartbeat tests: the truncation interval of their report window, as a plain int
 * in seconds.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IHeartbeatTestPolicy
    {
        [PolicyDescription("This policy setting will determine the truncation interval of ReportWindow for Heartbeat tests.")]
        int TestRuntimeTruncateIntervalInSeconds { get; }
    }
}
