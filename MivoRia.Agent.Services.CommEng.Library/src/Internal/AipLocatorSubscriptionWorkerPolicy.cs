/*
 * Holds the settings for polling the AutoInstallPublisher for locator script files, and exposes
 * each one as a read-only property through IAipLocatorSubscriptionWorkerPolicy. Every property
 * except the two machine overrides starts from a value in the nested Default class. Each property
 * has a private setter, so code outside this class can read the values but cannot assign them. The
 * constructor passes the system policy and policy dictionary to the Policy base, then derives the
 * config type from the active environment if it is still empty.
 */
using System;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal class AipLocatorSubscriptionWorkerPolicy : Policy, IAipLocatorSubscriptionWorkerPolicy
    {
        /// <summary>
        /// Starting values for the properties below. Each property initializer copies one of them,
        /// and the constructor compares ApplicationConfigType against its entry here to tell
        /// whether any other value was set.
        /// </summary>
        private static class Default
        {
            /// <summary>
            /// Both machine overrides default to null; their properties have no initializer, so
            /// they also start as null.
            /// </summary>
            public const string AgentMachineHostName = null;
            public const string AgentMachineMacAddress = null;
            public const string ApplicationBuildType = "Release";
            /// <summary>
            /// An empty value means "not set", because the constructor replaces it. It stays empty
            /// only if the environment name's first segment is empty; for example, "-qa" yields "".
            /// </summary>
            public static readonly string ApplicationConfigType = string.Empty;
            public const string ApplicationExtension = "json";
            public const string ApplicationName = "HawkSyntheticNodeService";
            /// <summary>
            /// The placeholders are, in order: application name, version, config type, build type
            /// and extension. For example, with version "1.2" and config type "prod", the defaults
            /// give "meldaLor_HawkSyntheticNodeService_1.2.prod.Release.json".
            /// </summary>
            public const string BaseFilenameFormat = "meldaLor_{0}_{1}.{2}.{3}.{4}";
            /// <summary>
            /// 5 * 60 * 1000 = 300000 milliseconds, which is five minutes between polls.
            /// </summary>
            public const int PollingIntervalMsec = 5 * 60 * 1000;
            /// <summary>
            /// Single-letter query parameter names, each exposed through a matching QueryParameter
            /// property.
            /// </summary>
            public const string QueryParameterApplication = "a";
            public const string QueryParameterBuildType = "b";
            public const string QueryParameterConfigType = "c";
            public const string QueryParameterExtension = "e";
            public const string QueryParameterTimestamp = "t";
            public const string QueryParameterVersion = "v";
            /// <summary>
            /// Response header names for the build type, config type, timestamp and version, each
            /// exposed through a matching property.
            /// </summary>
            public const string ResponseHeaderNameBuildType = "build";
            public const string ResponseHeaderNameConfigType = "config";
            public const string ResponseHeaderNameTimestamp = "timestamp";
            public const string ResponseHeaderNameVersion = "version";
        }

        [PolicyDescription("(Diagnostic) The hostname to provide to override the hostname of the executing system for the purpose of generating the custom Mivoria headers.")]
        public string AgentMachineHostName { get; private set; }

        [PolicyDescription("(Diagnostic) The MAC address to provide to override the MAC address of the default network adapter on the executing system for the purpose of generating the custom Mivoria headers. This should be formatted as a string of 12 contiguous hexadecimal digits without any other characters.")]
        public string AgentMachineMacAddress { get; private set; }

        [PolicyDescription("The build type (e.g. Debug, Release) part of the full filename the AutoInstallPublisher will check for during a query. By default, this will always match the build type of the CommEng, but can be overridden.")]
        public string ApplicationBuildType { get; private set; } = Default.ApplicationBuildType;

        [PolicyDescription("(Optional) The targeted execution environment configuration type (e.g. PROD, QA, STAGE) part of the full filename the AutoInstallPublisher will check for during a query. By default, this will always match the active environment configuration of the CommEng, but can be overridden.")]
        public string ApplicationConfigType { get; private set; } = Default.ApplicationConfigType;

        [PolicyDescription("The file extension part of the full filename the AutoInstallPublisher will check for during a query.")]
        public string ApplicationExtension { get; private set; } = Default.ApplicationExtension;

        [PolicyDescription("The application name to request from AutoInstallPublisher. AIP uses this to verify the request is for a registered, known application. Currently, by default, the CommEng is piggybacking on the legacy Agent application name \"HawkSyntheticNodeService\" until Core adds a new application name specifically for locator scripts.")]
        public string ApplicationName { get; private set; } = Default.ApplicationName;

        [PolicyDescription("The 5-part format string used to build the base filename of a Locator script file downloaded from the AutoInstallPublisher. The parts are: 0 - the application name, 1 - version string, 2 - config type, 3 - build type and 4 - file extension.")]
        public string BaseFilenameFormat { get; private set; } = Default.BaseFilenameFormat;

        [PolicyDescription("The number of milliseconds between polling intervals to the AutoInstallPublisher server for checking for new locator scripts.")]
        public int PollingIntervalMsec { get; private set; } = Default.PollingIntervalMsec;

        public string QueryParameterApplication { get; private set; } = Default.QueryParameterApplication;
        public string QueryParameterBuildType { get; private set; } = Default.QueryParameterBuildType;
        public string QueryParameterConfigType { get; private set; } = Default.QueryParameterConfigType;
        public string QueryParameterExtension { get; private set; } = Default.QueryParameterExtension;
        public string QueryParameterTimestamp { get; private set; } = Default.QueryParameterTimestamp;
        public string QueryParameterVersion { get; private set; } = Default.QueryParameterVersion;

        public string ResponseHeaderNameBuildType { get; private set; } = Default.ResponseHeaderNameBuildType;
        public string ResponseHeaderNameConfigType { get; private set; } = Default.ResponseHeaderNameConfigType;
        public string ResponseHeaderNameTimestamp { get; private set; } = Default.ResponseHeaderNameTimestamp;
        public string ResponseHeaderNameVersion { get; private set; } = Default.ResponseHeaderNameVersion;

        /// <summary>
        /// Property initializers run before the base constructor, and both run before this body.
        /// The check below therefore sees whatever value ApplicationConfigType holds after the base
        /// constructor finishes.
        /// </summary>
        public AipLocatorSubscriptionWorkerPolicy(Foundation.Policy.ISystemPolicy systemPolicy, Foundation.Policy.IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary, null)
        {
            // String == compares by value, so an explicitly configured empty string is treated
            // like the default and is also replaced. For example, "PROD-East" becomes "prod-east"
            // and splits to "prod", while "QA" has no hyphen and yields "qa".
            if (ApplicationConfigType == Default.ApplicationConfigType)
            {
                // The configured default was not claimed (or effective). Use the active environment configuration instead.
                ApplicationConfigType = systemPolicy.ActiveConfigurationEnvironment.ToLowerInvariant().Split('-')[0];
            }
        }
    }
}
