/*
 * Holds one test request, with its token, type, target URLs, async flag, proxy and network-file
 * settings and parameters, plus run data such as start and end times, per-URL JSON results and
 * process ids. Initialize fills the request fields, gives the test a new Guid-based execution id
 * and returns the same instance, so creating and setting up a test can be chained.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class Test : ITest
    {
        public Test()
        {
        }

        public ITest Initialize(string bearerToken,
            string testType, 
            string testUrl, IList<string> testUrls, 
            bool isAsync,
            bool useNetworkSettingsFile, bool hasProxyConfig,
            string proxyServerHostName, string proxyServerPort,
            IDictionary<string, string> parameters)
        {
            this.BearerToken = bearerToken;
            // Every call makes a new Guid, so initializing the same object again changes its
            // execution id.
            this.TestExecutionId = new TestId( Guid.NewGuid() );
            this.TestType = testType;
            this.TestUrl = testUrl;
            this.TestUrls = testUrls;
            this.IsAsync = isAsync;
            this.UseNetworkSettingsFile = useNetworkSettingsFile;
            this.HasProxyConfig = hasProxyConfig;
            this.ProxyServerHostName = proxyServerHostName;
            this.ProxyServerPort = proxyServerPort;
            this.Parameters = parameters;
            // JsonResults and ProcessIds get one slot per URL in TestUrls; for three URLs both
            // arrays have length 3, holding nulls and zeros. A null testUrls throws here.
            this.JsonResults = new string[ testUrls.Count ];
            this.ProcessIds = new int[ testUrls.Count ];
            return this;
        }

        public string BearerToken
        {
            get; set;
        }

        public string TestType
        {
            get; set;
        }

        public string TestUrl
        {
            get; set;
        }

        public IList<string> TestUrls
        {
            get; set;
        }

        /// <summary>
        /// Unlike the other request fields, Parameters can only be set from code in this assembly.
        /// </summary>
        public IDictionary<string, string> Parameters
        {
            get; internal set;
        }

        public bool IsAsync
        {
            get; set;
        }

        public bool UseNetworkSettingsFile
        {
            get; set;
        }

        public bool HasProxyConfig
        {
            get; set;
        }

        public string ProxyServerHostName
        {
            get; set;
        }

        public string ProxyServerPort
        {
            get; set;
        }

        public TestId TestExecutionId
        {
            get; set;
        }

        public DateTime StartTime
        {
            get; set;
        }

        public DateTime EndTime
        {
            get; set;
        }

        public string[] JsonResults
        {
            get; set;
        }

        public string TestPath
        {
            get; set;
        }

        public int[] ProcessIds
        {
            get; set;
        }
    }
}
