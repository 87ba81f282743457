/*
 * Exposes read-only string policy settings that name query parameters, plus one action value, for
 * acknowledging a test run.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    internal interface IAcknowledgeTestRunWorkerPolicy
    {
        string QueryParameterAction { get; }

        /// <summary>
        /// Unlike its neighbours, this holds a value to pair with the QueryParameterAction name
        /// rather than a parameter name itself.
        /// </summary>
        string QueryParameterActionValueAckTestRunResponse { get; }

        string QueryParameterEmulatedPlusTestFlag { get; }

        string QueryParameterGlobalVariables { get; }

        string QueryParameterInstantTestId { get; }

        string QueryParameterMaxTests { get; }

        string QueryParameterMonitorSetId { get; }

        string QueryParameterScheduledTestId { get; }

        string QueryParameterUtcReportWindowTime { get; }
    }
}
