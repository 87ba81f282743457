using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface ITestRequest
    {
        /// <summary>
        /// Bearer token or workflow id holding client specific state
        /// </summary>
        string BearerToken { get; set; }

        /// <summary>
        /// The type of test
        /// </summary>
        string TestType { get; set; }

        /// <summary>
        /// The url to test
        /// </summary>
        string TestUrl { get; set; }

        /// <summary>
        /// The url to test for later tests. These will be used with parameter substitution responses for the TestUrl values subsituted into the list
        /// </summary>
        IList<string> TestUrls { get; set; }

        /// <summary>
        /// Dictionary of miscellaneous value parameters keyed by name
        /// </summary>
        IDictionary<string, string> Parameters { get; }

        /// <summary>
        /// Indicate an asynchronous response to the request is required. 
        /// If set to true, the completed test output is stored and can be queried with the use of a TestId. 
        /// A value is returned in the current request immediately with the required TestId for timestamp, results query
        /// </summary>
        bool IsAsync { get; set; }

        /// <summary>
        /// If enabled ,the current network configuration is used to service the request. This overrides the proxy entries
        /// stored in the request body
        /// </summary>
        bool UseNetworkSettingsFile { get; set; }
        /// <summary>
        /// Gates ProxyServerHostName and ProxyServerPort; UseNetworkSettingsFile takes precedence
        /// over these proxy entries.
        /// </summary>
        bool HasProxyConfig { get; set; }
        string ProxyServerHostName { get; set; }
        /// <summary>
        /// The port is a string, so its numeric range is not enforced by the type.
        /// </summary>
        string ProxyServerPort { get; set; }
    }
}
