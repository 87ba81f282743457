namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Agent.Foundation.Policy.Attributes;

    /// <summary>
    /// Policy settings used to control and configure the ITestFilterCriteriaBo implementation.
    /// </summary>
    internal interface ITestFilterCriteriaBoPolicy
    {
        /// <summary>
        /// Gets the name of the custom header optionally supplied with a test used to indicate the test should be executed in the Agent 2.0 stack. The test will be filtered to
        /// the legacy Agent the custom header value is specifically set to the value of the CustomHeaderForceFilterValue policy setting. Otherwise, the custom header can have any value (or no value).
        /// Note that this policy setting will be ignored and the test will be force-filtered if the monitor type is listed in the FilteredTestMonitorTypesList policy setting. Also note that
        /// if the test monitor type is not listed in the above policy setting and neither this or the NoFilterUrlSuffix policy setting are used with the test AND the test
        /// does not indicate it is of script type AvailableApiTransactionScriptType.JavaScript, the test will be filtered to the legacy Agent for execution.
        /// </summary>
        [PolicyDescription("(TEMPORARY) The name of the custom header optionally supplied with a test used to indicate the test should be executed in the Agent 2.0 stack. The test will be filtered to the legacy Agent the custom header value is specifically set to the value of the CustomHeaderForceFilterValue policy setting. Otherwise, the custom header can have any value (or no value). Note that this policy setting will be ignored and the test will be force-filtered if the monitor type is listed in the FilteredTestMonitorTypesList policy setting. Also note that if the test monitor type is not listed in the above policy setting and neither this or the NoFilterUrlSuffix policy setting are used with the test AND the test does not indicate it is of script type AvailableApiTransactionScriptType.JavaScript, the test will be filtered to the legacy Agent for execution.")]
        string CustomHeaderName { get; }

        /// <summary>
        /// Gets the string value of the custom test header specified by the CustomHeaderName policy setting that when set as the custom header value, forces the test to be filtered to the legacy
        /// Agent for execution. See the CustomHeaderName policy setting for further details.
        /// </summary>
        [PolicyDescription("(TEMPORARY) The value of the custom test header specified by the CustomHeaderName policy setting that when set as the custom header value, forces the test to be filtered to the legacy Agent for execution. See the CustomHeaderName policy setting for further details.")]
        string CustomHeaderForceFilterValue { get; }

        /// <summary>
        /// Gets the comma-delimited list of test monitor type flag names or integer values from the AvailableMonitorTypeFlags enumeration type. Any tests with a matching monitor flag
        /// will be filtered from active TestsSubscriptionWorker objects and instead provided back to the legacy Agent that is expected to be running in gateway mode against the CommEng. 
        /// This is the primary test filtering criterion and will forcefully filter the listed test monitors to the legacy Agent regardless of the test-level settings.
        /// </summary>
        [PolicyDescription("(TEMPORARY) The comma-delimited list of test monitor type flag names or integer values from the AvailableMonitorTypeFlags enumeration type. Any tests with a matching monitor flag will be filtered from active TestsSubscriptionWorker objects and instead provided back to the legacy Agent that is expected to be running in gateway mode against the CommEng. This is the primary test filtering criterion and will forcefully filter the listed test monitors to the legacy Agent regardless of the test-level settings.")]
        AvailableMonitorTypeFlags FilteredTestMonitorTypesList { get; }

        /// <summary>
        /// The unique suffix optionally applied to a test URL and is used to indicate the test should be executed in the Agent 2.0 stack. The suffix will be removed by the test filtering business object. 
        /// This setting can be used instead of the CustomHeaderName policy setting for the tests where custom headers cannot be specified.
        /// Note that this policy setting will be ignored and the test will be force-filtered if the monitor type is listed in the FilteredTestMonitorTypesList policy setting. Also note that
        /// if the test monitor type is not listed in the above policy setting and neither this or the CustomHeaderName policy setting are used with the test AND the test
        /// does not indicate it is of script type AvailableApiTransactionScriptType.JavaScript, the test will be filtered to the legacy Agent for execution.
        /// </summary>
        [PolicyDescription("(TEMPORARY) The unique suffix optionally applied to a test URL and is used to indicate the test should be executed in the Agent 2.0 stack. The suffix will be removed by the test filtering business object. This setting can be used instead of the CustomHeaderName policy setting for the tests where custom headers cannot be specified.Note that this policy setting will be ignored and the test will be force-filtered if the monitor type is listed in the FilteredTestMonitorTypesList policy setting. Also note that if the test monitor type is not listed in the above policy setting and neither this or the CustomHeaderName policy setting are used with the test AND the test does not indicate it is of script type AvailableApiTransactionScriptType.JavaScript, the test will be filtered to the legacy Agent for execution.")]
        string NoFilterUrlSuffix { get; }
    }
}
