/*
 * A test combines request settings from ITestRequest with execution state from ITestExecution.
 * Initialize takes every request field in a single call and returns an ITest, so the result can be
 * used straight away.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface ITest : ITestRequest, ITestExecution
    {
        /// <summary>
        /// Initialise method used to call this test interface
        /// </summary>
        ITest Initialize(string bearerToken, string testType,
            string testUrl, IList<string> testUrls, bool isAsync, bool useNetworkSettingsFile, bool hasProxyConfig,
            string proxyServerHostName, string proxyServerPort, IDictionary<string, string> parameters);
    }
}
