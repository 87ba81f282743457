using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    /// <summary>
    /// Defines the policy to use in the session.
    /// </summary>
    internal class BgpMonitorTestSessionPolicy : ISessionPolicy
    {
        /// <summary>
        /// These defaults are used when the monitor policy gives no value or a blank value.
        /// </summary>
        private const int DefaultMaxSubnetsPerPeer = 10;
        private const int DefaultMaxEventsPerPeer = 10;
        private const BgpVerbosity DefaultVerbosity = BgpVerbosity.Normal;

        /// <summary>
        /// Gets or sets the test id.
        /// </summary>
        public TestId TestId { get; set; }

        /// <summary>
        /// Gets or sets the BdRouteQueryEndpoint.
        /// </summary>
        public Uri SourceUrl { get; set; }

        /// <summary>
        /// Gets or sets the Bgp maximum subnets per peer.
        /// </summary>
        public int MaxSubnetsPerPeer { get; set; } = DefaultMaxSubnetsPerPeer;

        /// <summary>
        /// Gets or sets the Bgp maximum events per peer.
        /// </summary>
        public int MaxEventsPerPeer { get; set; } = DefaultMaxEventsPerPeer;

        /// <summary>
        /// Gets or sets the verbosity level.
        /// </summary>
        public BgpVerbosity Verbosity { get; set; } = DefaultVerbosity;

        /// <summary>
        /// Creates a new instance of the <see cref="BgpMonitorTestSessionPolicy"/> class.
        /// </summary>
        /// <param name="desiredCapabilities">
        /// The desired capabilities.
        /// </param>
        /// <param name="testMonitorPolicy">
        /// The monitor capabilities.
        /// </param>
        /// <returns>
        /// A new <see cref="BgpMonitorTestSessionPolicy"/> instance.
        /// </returns>
        public static BgpMonitorTestSessionPolicy Create(ITestMonitorCapabilities desiredCapabilities, ITestMonitorPolicy testMonitorPolicy)
        {
            BgpMonitorTestSessionPolicy sessionPolicy = new BgpMonitorTestSessionPolicy();
            // Only this path passes a monitor policy, so the endpoint, limits and verbosity are
            // read only when the policy is created.
            SetCapabilities(sessionPolicy, desiredCapabilities.Capabilities, testMonitorPolicy);
            return sessionPolicy;
        }

        /// <summary>
        /// Sets the policy option to the specified value.
        /// </summary>
        /// <param name="optionName">
        /// The policy option name.
        /// </param>
        /// <param name="optionValue">
        /// The policy value.
        /// </param>
        /// <param name="regex">
        /// The Safe Regex.
        /// </param>
        /// <exception cref="InvalidArgumentException">
        /// Thrown when the optionName is null, empty, or whitespace.
        /// </exception>
        public void SetOption(string optionName, object optionValue, Regex regex)
        {
            if (string.IsNullOrWhiteSpace(optionName))
            {
                // A blank name is rejected before anything is applied.
                throw new InvalidArgumentException("Mivoria Border Gateway Protocol (BGP) Monitor", "Option name may not be null, empty, or whitespace.");
            }

            var updatedCapabilities = new Dictionary<string, object>
            {
                { optionName, optionValue }
            };

            // No monitor policy is passed, so SetOption can only change the test id; other option
            // names are ignored.
            SetCapabilities(this, updatedCapabilities);
        }

        /// <summary>
        /// Applies the specified policy options.
        /// </summary>
        /// <param name="policy">
        /// The policy to update.
        /// </param>
        /// <param name="capabilities">
        /// The capabilities values.
        /// </param>
        /// <param name="testMonitorPolicy">
        /// The monitor capabilities.
        /// </param>
        private static void SetCapabilities(BgpMonitorTestSessionPolicy policy, IReadOnlyDictionary<string, object> capabilities, ITestMonitorPolicy testMonitorPolicy = null)
        {
            // A null test id becomes TestId.Invalid, while a value of any other type leaves the
            // current id unchanged.
            if (capabilities.TryGetValue("common.test.test-id", out object testId))
            {
                if (testId == null)
                {
                    policy.TestId = TestId.Invalid;
                }
                else if (testId is TestId value)
                {
                    policy.TestId = value;
                }
            }

            if (testMonitorPolicy == null)
            {
                return;
            }

            //Get the BdRouteQueryEndpointBaseUrl
            string bdRouteQueryEndpointUrl = testMonitorPolicy["BgpQueryEndpointBaseUrl"];
            // A blank endpoint clears SourceUrl, so callers must handle a null endpoint.
            if (string.IsNullOrWhiteSpace(bdRouteQueryEndpointUrl))
            {
                policy.SourceUrl = null;
            }
            else
            {
                if (!bdRouteQueryEndpointUrl.Contains(ColonSlashSlash))
                {
                    bdRouteQueryEndpointUrl = $"{BgpScheme}{ColonSlashSlash}{bdRouteQueryEndpointUrl}";
                }

                // If the string still does not parse, SourceUrl keeps its earlier value instead of
                // being cleared.
                if (Uri.TryCreate(bdRouteQueryEndpointUrl, UriKind.Absolute, out Uri requestUri))
                {
                    policy.SourceUrl = requestUri;
                }
            }

            //Get the maximum subnets per peer policy
            string maxSubnetsPerPeer = testMonitorPolicy["BgpMaxSubnetsPerPeer"];
            if (string.IsNullOrWhiteSpace(maxSubnetsPerPeer))
            {
                policy.MaxSubnetsPerPeer = DefaultMaxSubnetsPerPeer;
            }
            else
            {
                // A value that is not a number keeps the current limit, while a blank value resets
                // it to the default. Zero and negative numbers are accepted as given.
                if (int.TryParse(maxSubnetsPerPeer, out int parsedMaxSubnetsPerPeer))
                {
                    policy.MaxSubnetsPerPeer = parsedMaxSubnetsPerPeer;
                }
            }

            //Get the maximum events per peer policy
            string maxEventsPerPeer = testMonitorPolicy["BgpMaxEventsPerPeer"];
            if (string.IsNullOrWhiteSpace(maxEventsPerPeer))
            {
                policy.MaxEventsPerPeer = DefaultMaxEventsPerPeer;
            }
            else
            {
                if (int.TryParse(maxEventsPerPeer, out int parsedMaxEventsPerPeer))
                {
                    policy.MaxEventsPerPeer = parsedMaxEventsPerPeer;
                }
            }

            //Get the verbosity policy
            string maxLogLevel = testMonitorPolicy["cp-bgp.verbosity"];
            if (string.IsNullOrWhiteSpace(maxLogLevel))
            {
                policy.Verbosity = DefaultVerbosity;
            }
            else
            {
                if (int.TryParse(maxLogLevel, out int logLevel))
                {
                    // Only numbers from Minimal (0) to High (2) are accepted; for example "5" or
                    // "abc" falls back to Normal.
                    if (logLevel >= (int)BgpVerbosity.Minimal && logLevel <= (int)BgpVerbosity.High)
                    {
                        policy.Verbosity = (BgpVerbosity)logLevel;
                    }
                    else
                    {
                        policy.Verbosity = DefaultVerbosity;
                    }
                }
                else
                {
                    policy.Verbosity = DefaultVerbosity;
                }
            }
        }

        private const string ColonSlashSlash = "://";
        private const string BgpScheme = "tcp";
    }
}
