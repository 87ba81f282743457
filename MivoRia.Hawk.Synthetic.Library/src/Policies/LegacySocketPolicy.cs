/*
 * Supplies the settings for a legacy socket endpoint through ILegacySocketPolicy: the socket
 * file's directory and extension, the pending-connection queue length, the stream capacity and the
 * read buffer size. AddParameters registers each setting under a key of "LegacySocket_" plus the
 * property name, with a setter delegate that writes into the static ConfigSettings, so all
 * instances share one set of values. Integer settings carry a default plus lower and upper limits.
 * The queue length comes from configuration only when the override flag is set; otherwise it is
 * derived from the current synthetic node configuration.
 */
using System;
using System.Reflection;

using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.Policies;


namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    public class LegacySocketPolicy : ILegacySocketPolicy
    {
        private const string LegacySocketPolicyParamPrefix = "LegacySocket_";

        /// <summary>
        /// nameof yields the property name, so the key is
        /// "LegacySocket_AllowConnectionsQueueLengthOverride"; renaming the property also changes
        /// the config key, and the same holds for the keys below.
        /// </summary>
        private const string ParameterLegacySocketAllowConnectionsQueueLengthOverride =
            LegacySocketPolicyParamPrefix + nameof(AllowConnectionsQueueLengthOverride);
        private const string ParameterLegacySocketAllowConnectionsQueueLengthOverrideDescription = "Determines if maximum connections queue count is to be overridden";
        private static readonly bool ParameterLegacySocketAllowConnectionsQueueLengthOverrideDefault = Defaults.AllowConnectionsQueueLengthOverride;

        private const string ParameterLegacySocketEndpointPathPrefix = LegacySocketPolicyParamPrefix + nameof(EndpointPathPrefix);
        private const string ParameterLegacySocketEndpointPathPrefixDescription = "Specifies the directory in which the Linux socket file will be created";
        private static readonly string ParameterLegacySocketEndpointPathPrefixDefault = Defaults.EndpointPathPrefix;

        private const string ParameterLegacySocketEndpointPathSuffix = LegacySocketPolicyParamPrefix + nameof(EndpointPathSuffix);
        private const string ParameterLegacySocketEndpointPathSuffixDescription = "Specifies the socket extension with which the Linux socket file will be created";
        private static readonly string ParameterLegacySocketEndpointPathSuffixDefault = Defaults.EndpointPathSuffix;

        private const string ParameterLegacySocketMaxPendingConnectionsQueueLength =
            LegacySocketPolicyParamPrefix + nameof(MaxPendingConnectionsQueueLength);
        private const string ParameterLegacySocketMaxPendingConnectionsQueueLengthDescription =
            "Specifies the maximum number of SocketClients that can be waiting for communication with SocketServer";
        /// <summary>
        /// Default 1 with limits 0 and 4096; this value is used only while the override flag is
        /// true.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterLegacySocketMaxPendingConnectionsQueueLengthDefault =
            new ConfigParameterIntegerLimits(
                Defaults.MaxPendingConnectionsQueueLength,
                0,
                4096);
        
        private const string ParameterLegacySocketMaxSocketStreamCapacity = LegacySocketPolicyParamPrefix + nameof(MaxSocketStreamCapacity);
        private const string ParameterLegacySocketMaxSocketStreamCapacityDescription = "Specifies the maximum capacity of the MemoryStream";
        /// <summary>
        /// Default 1 MiB (1,048,576 bytes) with limits 1024 and 10 MiB (10,485,760 bytes).
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterLegacySocketMaxSocketStreamCapacityDefault =
            new ConfigParameterIntegerLimits(
                Defaults.MaxSocketStreamCapacity,
                1024,
                10 * 1024 * 1024);

        private const string ParameterLegacySocketStreamBufferSize = LegacySocketPolicyParamPrefix + nameof(StreamBufferSize);
        private const string ParameterLegacySocketStreamBufferSizeDescription = "Specifies the size of the stream buffer to read data";
        /// <summary>
        /// Default 80 KiB (81,920 bytes) with limits 256 and 1 MiB (1,048,576 bytes).
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterLegacySocketStreamBufferSizeDefault =
            new ConfigParameterIntegerLimits(
                Defaults.StreamBufferSize,
                256,
                1024*1024);


        /// <summary>
        /// Compile-time defaults; both ConfigSettings and the parameter defaults above start from
        /// these values.
        /// </summary>
        private static class Defaults
        {
            public const bool AllowConnectionsQueueLengthOverride = false;
            public const string EndpointPathPrefix = "/var/tmp/MivoRia/";
            public const string EndpointPathSuffix = ".sock";
            public const int MaxPendingConnectionsQueueLength = 1;
            public const int MaxSocketStreamCapacity = 1024 * 1024;
            public const int StreamBufferSize = 80 * 1024;
        }

        /// <summary>
        /// Process-wide mutable values that start at the defaults and are overwritten by the
        /// delegates registered in AddParameters; every LegacySocketPolicy instance reads these
        /// same values.
        /// </summary>
        private static class ConfigSettings
        {
            public static bool AllowConnectionsQueueLengthOverride = Defaults.AllowConnectionsQueueLengthOverride;
            public static string EndpointPathPrefix { get; set; } = Defaults.EndpointPathPrefix;
            public static string EndpointPathSuffix { get; set; } = Defaults.EndpointPathSuffix;
            public static int MaxPendingConnectionsQueueLength { get; set; } = Defaults.MaxPendingConnectionsQueueLength;
            public static int MaxSocketStreamCapacity { get; set; } = Defaults.MaxSocketStreamCapacity;
            public static int StreamBufferSize { get; set; } = Defaults.StreamBufferSize;
        }

        /// <summary>
        /// Registers six parameters (one bool, two strings and three integers), each accepted under
        /// the Admin, Setup, Maintenance and Normal input types. Each has a delegate that writes
        /// into ConfigSettings, so changing a setting affects every instance at once.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The flag defaults to false, so by default MaxPendingConnectionsQueueLength is
            // computed rather than read from configuration.
            new BoolConfigParameter(
                ParameterLegacySocketAllowConnectionsQueueLengthOverride,
                ParameterLegacySocketAllowConnectionsQueueLengthOverrideDescription,
                ParameterLegacySocketAllowConnectionsQueueLengthOverrideDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (bool val) { ConfigSettings.AllowConnectionsQueueLengthOverride = val; })
                .AddTo(parameters);

            new StringConfigParameter(ParameterLegacySocketEndpointPathPrefix,
                ParameterLegacySocketEndpointPathPrefixDescription,
                ParameterLegacySocketEndpointPathPrefixDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (string val) { ConfigSettings.EndpointPathPrefix = val; }).AddTo(parameters);

            new StringConfigParameter(ParameterLegacySocketEndpointPathSuffix,
                ParameterLegacySocketEndpointPathSuffixDescription,
                ParameterLegacySocketEndpointPathSuffixDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (string val) { ConfigSettings.EndpointPathSuffix = val; }).AddTo(parameters);

            // The stored value is returned only while AllowConnectionsQueueLengthOverride is true.
            new IntConfigParameter(ParameterLegacySocketMaxPendingConnectionsQueueLength,
                ParameterLegacySocketMaxPendingConnectionsQueueLengthDescription,
                ParameterLegacySocketMaxPendingConnectionsQueueLengthDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (int val) { ConfigSettings.MaxPendingConnectionsQueueLength = val; }).AddTo(parameters);

            new IntConfigParameter(ParameterLegacySocketMaxSocketStreamCapacity,
                ParameterLegacySocketMaxSocketStreamCapacityDescription,
                ParameterLegacySocketMaxSocketStreamCapacityDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (int val) { ConfigSettings.MaxSocketStreamCapacity = val; }).AddTo(parameters);
            new IntConfigParameter(ParameterLegacySocketStreamBufferSize,
                ParameterLegacySocketStreamBufferSizeDescription,
                ParameterLegacySocketStreamBufferSizeDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (int val) { ConfigSettings.StreamBufferSize = val; }).AddTo(parameters);
        }

        #region Interface Implementation
        /// <summary>
        /// These members forward to the shared ConfigSettings, so each read returns the latest
        /// configured value.
        /// </summary>
        public bool AllowConnectionsQueueLengthOverride => ConfigSettings.AllowConnectionsQueueLengthOverride;

        public string EndpointPathPrefix => ConfigSettings.EndpointPathPrefix;

        public string EndpointPathSuffix => ConfigSettings.EndpointPathSuffix;

        /// <summary>
        /// Chooses between the configured length and a computed one. Example: with the override
        /// flag false, the result is the count from GetMaximumConnectionsCount rather than the
        /// configured value, and it is recomputed on every read.
        /// </summary>
        public int MaxPendingConnectionsQueueLength
        {
            get
            {
                if (AllowConnectionsQueueLengthOverride)
                {
                    // The configured policy value is to be used
                    return ConfigSettings.MaxPendingConnectionsQueueLength;
                }

                // In the original Legacy Node, the max number of connections, whether number of nodes or number of jobs, was to be set as queue length
                // Because SocketFramework.SocketClient#StartAndEnqueue requests to connect right away instead of waiting until SocketListener started
                // Therefore, the number of limited connections could not closed yet even there were arly client requstes
                return GetMaximumConnectionsCount();
            }
        }

        public int MaxSocketStreamCapacity => ConfigSettings.MaxSocketStreamCapacity;

        public int StreamBufferSize => ConfigSettings.StreamBufferSize;

        #endregion

        /// <summary>
        /// Sums the connections that may be waiting on the socket. On an enterprise node, each
        /// monitor set adds CoresPerMachineToUse times its JobsPerCore. With 4 cores and two sets
        /// of 2 and 3 jobs per core, the result is 4*2 + 4*3 = 20; with no monitor sets it is 0. On
        /// other nodes, it adds the browser process count to the parallel-job maximums for
        /// single-object, emulated, trace-route and DNS-trace jobs.
        /// </summary>
        private int GetMaximumConnectionsCount()
        {
            // A null anywhere along the chain (no job instance or no current config) makes the
            // node count as non-enterprise.
            bool isEnterpriseNode = SyntheticNodeConfigurationJob.Instance?.CurrentConfigData?.IsSyntheticNetworkTypeEnterprise ?? false;
            
            // The formula is meant to cover every possible type of socket client which exist on the legacy node
            int connectionCount = 0;
            // The non-enterprise branch takes the browser process count from the Chrome manager's
            // actual maximum when that job exists, and otherwise from
            // CommonConfiguration.MaxProcesses.
            if (isEnterpriseNode)
            {
                // Enterprise
                foreach (var monitorSet in SyntheticNodeConfigurationJob.Instance.CurrentConfigData.MonitorSets)
                {
                    connectionCount
                        += SyntheticNodeConfigurationJob.Instance.CurrentConfigData.CoresPerMachineToUse
                        * monitorSet.JobsPerCore;
                }
            }
            else
            {
                // Default as legacy node behavior
                connectionCount =
                    (ChromeBrowserManagerJob.Instance?.MaxProcessesActual ?? CommonConfiguration.MaxProcesses)
                    + SyntheticNodeUtility.MaxParallelJobsSingleObject
                    + SyntheticNodeUtility.MaxParallelJobsEmulated
                    + SyntheticNodeUtility.MaxParallelJobsTraceRoute
                    + SyntheticNodeUtility.MaxParallelJobsDnsTrace;
            }
            return connectionCount;
        }
    }
    
    /// <summary>
    /// Reads the Docs text of the PolicyDescriptionAttribute placed on a named property of a policy
    /// interface type. It returns an empty string, not null, when no public property has that name
    /// or when the property has no such attribute.
    /// </summary>
    internal static class LegacyConfigPolicyUtility
    {
        public static string GetPolicyDescriptionAttribute(Type policyInterfaceType, string propertyName)
        {
            string result = string.Empty;
            
            // Looks up a public property by its exact name.
            var properyInfo = policyInterfaceType.GetProperty(propertyName);
            if (properyInfo != null)
            {
                var attribute = properyInfo.GetCustomAttribute<PolicyDescriptionAttribute>();
                if (attribute != null)
                {
                    result = attribute.Docs;
                }
            }
            
            return result;
        }
    }
}
