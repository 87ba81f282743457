/*
 * Settings for posting results to a legacy service: the root URL, a post retry limit and the send
 * encoding. The derived interface adds an Enabled flag for consumers that need one.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IWfTestResultsForwardToLegacyServicePolicy
    {
        string HawkSNSPostResultRootUrl { get; }
        int MaxPostRetryCount { get;  }
        string SendDataEncoding { get;  }
    }

    /// <summary>
    /// Exposes policy settings for TestResultsForwardToLegacyServiceFactory.
    /// </summary>
    internal interface IWfTestResultsForwardToLegacyServicePolicy2 : IWfTestResultsForwardToLegacyServicePolicy
    {
        bool Enabled { get; }
    }
}
