/*
 * Supplies the legacy proxy source's settings, starting each property at a built-in default. The
 * constructor only passes its arguments on to the `Policy` base class, together with a null third
 * argument.
 */
using System;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Legacy
{
    internal class JsonProxyConfigPolicySourcePolicy : Policy, IJsonProxyConfigPolicySourcePolicy
    {
        private static class Default
        {
            public const bool IsEnabled = true;
            /// <summary>
            /// By default the source queries a loopback HTTP endpoint on the local machine.
            /// </summary>
            public static readonly Uri LegacyAgentProxyEndpointUrl = new Uri("http://127.0.0.1:50120/monitorservice/web/query?name=browser-request&parameters=proxy,1");
            /// <summary>
            /// Five seconds is used as the timeout of the timer that starts each retry.
            /// </summary>
            public static readonly Milliseconds RetryDelay = new Milliseconds(5000);
            public const int MaxRetries = 5;
        }

        public bool IsEnabled { get; private set; } = Default.IsEnabled;

        public Uri LegacyAgentProxyEndpointUrl { get; private set; } = Default.LegacyAgentProxyEndpointUrl;

        /// <summary>
        /// With the default of 5, one failed request can be followed by up to five retries, six
        /// requests in all.
        /// </summary>
        public int MaxRetries { get; private set; } = Default.MaxRetries;

        public Milliseconds RetryDelay { get; private set; } = Default.RetryDelay;

        public JsonProxyConfigPolicySourcePolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary
        ) : base(systemPolicy, policyDictionary, null) { }
    }
}
