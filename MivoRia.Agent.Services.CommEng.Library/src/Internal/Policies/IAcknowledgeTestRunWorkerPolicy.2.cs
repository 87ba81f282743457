namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    /// <summary>
    /// Interface to the policy settings used by an acknowledge test run worker object.
    /// </summary>
    internal interface IAcknowledgeTestRunWorkerPolicy
    {
        /// <summary>
        /// Gets the name of the query parameter to use for updating the user agent string among other policy settings
        /// </summary>
        string QueryParameterAction { get; }

        /// <summary>
        /// Gets the value of the update action query parameter (i.e. <see cref="QueryParameterAction"/>) to indicate this is a test run ack.
        /// </summary>
        string QueryParameterActionValueAckTestRunResponse { get; }

        /// <summary>
        /// Gets the name of the query parameter to use that names the agent that the supplied is an emulated plus.
        /// </summary>
        string QueryParameterEmulatedPlusTestFlag { get; }

        /// <summary>
        /// Gets the name of the query parameter to use to attach dynamic GlobalVariables.
        /// </summary>
        string QueryParameterGlobalVariables { get; }

        /// <summary>
        /// Gets the name of the query parameter to use for providing the instant test id to the Core server.
        /// </summary>
        string QueryParameterInstantTestId { get; }

        /// <summary>
        /// The name of the query parameter to use for providing the maximum number of tests to query to Core.
        /// </summary>
        string QueryParameterMaxTests { get; }

        /// <summary>
        /// Gets the name of the query parameter to use for providing the monitor set to Core.
        /// </summary>
        string QueryParameterMonitorSetId { get; }

        /// <summary>
        /// Gets the name of the query parameter to use for providing the scheduled test id to the Core server.
        /// </summary>
        string QueryParameterScheduledTestId { get; }

        /// <summary>
        /// Gets the name of the query parameter to use for providing the test report time to Core.
        /// </summary>
        string QueryParameterUtcReportWindowTime { get; }
    }
}
