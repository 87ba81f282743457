/*
 * Declares the settings that control fetching proxy settings from the legacy agent: whether
 * fetching is enabled, which URL to query, and how many times to retry, and how long to wait
 * between tries, when a request fails.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Legacy
{
    [PolicyDescription("Specifies specific configuration settings for LegacyJsonProxyConfigPolicySource to obtain proxy settings from legacy agent")]
    internal interface IJsonProxyConfigPolicySourcePolicy
    {
        [PolicyDescription("Whether the LegacyJsonProxyConfigPolicySource is enabled or not.")]
        bool IsEnabled { get; }

        [PolicyDescription("The Legacy Agent URL endpoint for retrieving the proxy config JSON settings from the file system")]
        Uri LegacyAgentProxyEndpointUrl { get; }

        /// <summary>
        /// The source compares its count of consecutive failed responses against this value, so it
        /// caps the retries that follow the first failed request.
        /// </summary>
        [PolicyDescription("The maximum number of retries the LegacyJsonProxyConfigPolicySource can attempt when requesting the network settings JSON")]
        int MaxRetries { get; }

        [PolicyDescription("The amount of time LegacyJsonProxyConfigPolicySource waits before retrying requesting the network settings JSON")]
        Milliseconds RetryDelay { get; }
    }
}
