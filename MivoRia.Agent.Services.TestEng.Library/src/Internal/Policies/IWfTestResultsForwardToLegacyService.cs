/*
 * Settings for forwarding test results to a legacy service: a root URL, a retry limit and a send
 * encoding. The second interface adds an enable flag.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IWfTestResultsForwardToLegacyServicePolicy
    {
        string HawkSNSPostResultRootUrl { get; }

        int MaxPostRetryCount { get; }

        string SendDataEncoding { get; }
    }

    internal interface IWfTestResultsForwardToLegacyServicePolicy2 : IWfTestResultsForwardToLegacyServicePolicy
    {
        bool Enabled { get; }
    }
}
