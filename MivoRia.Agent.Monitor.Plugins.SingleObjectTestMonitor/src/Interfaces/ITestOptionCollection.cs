/*
 * Holds test options at two levels, step and transaction, and reads typed settings back from them.
 * Options are added to either level, the step level can be consolidated under a caller-supplied
 * reserved option name, and separate methods clear previous-step or transaction data. Getters
 * return raw strings or nullable values, so an absent option can come back as null and callers
 * choose the default and do any parsing.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface ITestOptionCollection
    {
        void AddToStep(TestOption testOption);

        void AddToTransaction(TestOption testOption);

        void ClearPreviousStepData();
        void ClearTransactionLevelData();

        /// <summary>
        /// The reserved option name comes from the caller and is not fixed by this contract.
        /// </summary>
        void ConsolidateStepLevelData(string reservedOptionName);

        /// <summary>
        /// Gets the payload (if required) on demand.
        /// </summary>
        byte[] GetPostData();

        /// <summary>
        /// Passwords are returned as plain strings, like every other text setting here.
        /// </summary>
        string GetPassword();
        string GetProxyPassword();
        string GetFixedProxyHttp();
        string GetFixedProxyHttps();
        string GetPacUrl();
        string GetDomain();
        string GetBypassList();
        string GetUserAgent();
        string GetUserName();
        string GetProxyUserName();
        string GetHttpMethod();
        string GetDnsAddressSelectionStrategy();
        string GetAuthenticationSchemes();
        int? GetHttpVersion();
        int? GetConnectTimeout();
        int? GetMaxBytesPerUrl();
        int? GetMaxBytesPerTest();
        int? GetMaxLogDumpLength();
        int? GetMaxRedirectionsAllowed();
        int? GetMaxResponseHeaderLengthAllowed();
        int? GetMaxStepTime();
        int? GetBypassRegexTimeout();
        bool? GetIgnore4xx5xxErrorsFlag();
        bool? UseIpv6();
        bool? GetIsChildFlag();

        bool? GetHstsFlag();

        bool? GetIgnoreRedirectionFlag();

        bool? GetIgnoreSslErrorsFlag();

        /// <summary>
        /// Removes the option that GetIsChildFlag reads.
        /// </summary>
        void RemoveIsChildFlag();
    }
}
