/*
 * Holds the Core upload policy. The acknowledgement timeout starts at its Default value of 45000
 * milliseconds.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies;

internal class TestResultsCoreUploadPolicy : Policy, ITestResultsCoreUploadPolicy
{
    private class Default
    {
        /// <summary>
        /// 45000 milliseconds is 45 seconds.
        /// </summary>
        public static readonly int CoreUploadResponseTimeoutMilliseconds = 45000;
    }

    public int CoreUploadResponseTimeoutMilliseconds { get; protected set; } =
        Default.CoreUploadResponseTimeoutMilliseconds;

    public TestResultsCoreUploadPolicy(
        ISystemPolicy systemPolicy,
        IPolicyDictionary policyDictionary)
        : base(systemPolicy, policyDictionary)
    {
    }
}
