/*
 * Supplies cache-file settings where no task context exists, keeping them in static properties
 * that configuration can overwrite. AddParameters registers a parameter for each configurable
 * setting, with a default and a callback that stores the configured value in the matching static
 * property. Each instance copies those static values into its own properties when it is
 * constructed. Values flow from the Defaults constants into the parameter default fields and
 * limits, then into the static properties. Instances created later see configured values, while
 * existing ones keep their copy.
 */
using System;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Common.Core.Configuration;
using System.Collections.Generic;
using Path = System.IO.Path;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities
{
    /// <summary>
    /// Generally, the desired configuration would be to adhere to the default configuration - will be overridden.
    /// </summary>
    /// <remarks>Meant for interactive development only with Linux or where TaskContext is not available.</remarks>
    public class LegacyDataFileCacheEntryPolicy : IDataFileCacheEntryPolicy
    {
        #region Constructors and Destructors
        public LegacyDataFileCacheEntryPolicy() { }
        #endregion

        #region Configuration Values
        /// <summary>
        /// As a separate class, its static readonly fields are initialized on first access, before
        /// the outer fields that read them.
        /// </summary>
        private static class Defaults
        {
            public const string AgentDirectoryName = "Agent";
            public const string MivoRiaDirectoryName = "MivoRia";
            public const string DataCacheFileDirectory = "ContentCache";
            public const string DataCacheFileExtension = ".cache.bin";
            public const int DataCacheFileNameLength = 255;
            public const int DataCacheFilePathLength = 260;
            public const int DataCachePrefixLength = 64;
            public const int InMemoryThresholdSizeLimit = 128000;
            public const string LinuxRootDirectory = "/var";
            public static readonly IReadOnlyList<byte> DataCacheIdSignatureBytes = new byte[] { 206, 223, 206, 223, 206, 223, 206, 223 };
            public static readonly string WindowsRootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
        #endregion

        #region IDataCacheEntryPolicy Members

        /// <summary>
        /// Instance values are copied from the static configuration at construction, so an instance
        /// made before a configuration callback fires keeps the earlier value.
        /// </summary>
        public string CacheFileDirectory { get; private set; } = DataCacheFileDirectory;

        public string CacheFileExtension { get; private set; } = DataCacheFileExtension;

        public IReadOnlyList<byte> IdBytesSignature { get; private set; } = DataCacheFileIdBytesSignature;


        /// <summary>
        /// Bytes wraps the configured integer as a byte count, 128000 unless configured.
        /// </summary>
        public Bytes InMemoryThresholdSize { get; private set; } = DataCacheInMemoryThresholdSize;

        public int MaximumBaseFileNameLength { get; private set; } = DataCacheMaximumBaseFileNameLength;

        public int MaximumFilePathLength { get; private set; } = DataCacheMaximumFilePathLength;

        /// <summary>
        /// Held as a byte, which the prefix limits of 3 to 200 keep within range.
        /// </summary>
        public byte MaximumPrefixLength { get; private set; } = DataCacheMaximumPrefixLength;
        #endregion

        #region Parameter default values (if not in GLOBALS or the strongly typed 'GlobalParameterNames' classes)
        /// <summary>
        /// The defaults combine the Linux root with MivoRia and Agent, giving /var/MivoRia/Agent
        /// on Linux; WindowsRootDirectory is not used in these paths.
        /// </summary>
        private static readonly string ParameterDataCachePolicyRootDirectoryDefault = Path.Combine(Defaults.LinuxRootDirectory, Defaults.MivoRiaDirectoryName, Defaults.AgentDirectoryName);
        /// <summary>
        /// Full default path of the cache directory, which resolves to
        /// /var/MivoRia/Agent/ContentCache on Linux. CacheFileDirectory therefore receives the
        /// whole path, not just the ContentCache name.
        /// </summary>
        private static readonly string ParameterDataCachePolicyFileDirectoryDefault = Path.Combine(Defaults.LinuxRootDirectory, Defaults.MivoRiaDirectoryName, Defaults.AgentDirectoryName, Defaults.DataCacheFileDirectory);
        private static readonly string ParameterDataCachePolicyFileExtensionDefault = Defaults.DataCacheFileExtension;

        private static readonly IReadOnlyList<byte> ParameterDataCachePolicyIdBytesSignatureDefault = Defaults.DataCacheIdSignatureBytes;

        /// <summary>
        /// Built from the 128000 default with 0 and int.MaxValue as bounds. Its DefaultInt seeds
        /// DataCacheInMemoryThresholdSize.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyInMemoryThresholdSizeLimits = new ConfigParameterIntegerLimits(Defaults.InMemoryThresholdSizeLimit, 0, int.MaxValue);
        /// <summary>
        /// Default 255 characters, allowed from 1 to 1000.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyMaximumBaseFileNameLengthLimits = new ConfigParameterIntegerLimits(Defaults.DataCacheFileNameLength, 1, 1000);
        /// <summary>
        /// Default 260 characters, allowed from 1 to 2000.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyMaximumFilePathLengthLimits = new ConfigParameterIntegerLimits(Defaults.DataCacheFilePathLength, 1, 2000);
        /// <summary>
        /// Default 64 characters, allowed from 3 to 200, which fits the byte the prefix length is
        /// stored in.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyMaximumPrefixLengthLimits = new ConfigParameterIntegerLimits(Defaults.DataCachePrefixLength, 3, 200);
        #endregion

        #region Configuration Parameters
        /// <summary>
        /// Every parameter name starts with the DataCachePolicy prefix defined below.
        /// </summary>
        private const string ParameterDataCachePolicyRootDirectory = "DataCachePolicyRootDirectory";
        private const string ParameterDataCachePolicyRootDirectoryDescription = "Specifies the root directory for cache data file.";

        private const string ParameterDataCachePolicyFileDirectory = "DataCachePolicyFileDirectory";
        private const string ParameterDataCachePolicyFileDirectoryDescription = "Specifies the directory in which the cache data files resides.";

        private const string ParameterDataCachePolicyFileExtension = "DataCachePolicyFileExtension";
        private const string ParameterDataCachePolicyFileExtensionDescription = "Specifies the file extension of the cache file.";

        private const string ParameterDataCachePolicyIdBytesSignature = "DataCachePolicyIdBytesSignature";
        private const string ParameterDataCachePolicyIdBytesSignatureDescription = "Specifies the the signature buffer used to create IdBytes.";

        private const string ParameterDataCachePolicyInMemoryThresholdSize = "DataCachePolicyInMemoryThresholdSize";
        private const string ParameterDataCachePolicyInMemoryThresholdSizeDescription = "Specifies the maximum number of bytes that are allowed to be in memory until caching data shifts from memory to file stream.";

        private const string ParameterDataCachePolicyMaximumBaseFileNameLength = "DataCachePolicyMaximumBaseFileNameLength";
        private const string ParameterDataCachePolicyMaximumBaseFileNameLengthDescription = "Specifies the maximum number of characters allowed for the base file name.";

        private const string ParameterDataCachePolicyMaximumFilePathLength = "DataCachePolicyMaximumFilePathLength";
        private const string ParameterDataCachePolicyMaximumFilePathLengthDescription = "Specifies the maximum number of characters allowed for the absolute cache file path.";

        private const string ParameterDataCachePolicyMaximumPrefixLength = "DataCachePolicyMaximumPrefixLength";
        private const string ParameterDataCachePolicyMaximumPrefixLengthDescription = "Specifies the maximum number of characters allowed for the prefix used to generate file name.";

        /// <summary>
        /// Prefix to use with all data cache related configuration parameters.
        /// </summary>
        private const string DataCachePolicyParamPrefix = "DataCachePolicy";
        #endregion

        /// <summary>
        /// Seven parameters are registered: the string ones take a default string, and the integer
        /// ones take limits that carry the default and bounds. Configured values reach a policy
        /// only if the callbacks fire before that policy is constructed, because instances copy the
        /// static properties once.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // ParameterName, ParameterDescription, DefaultValue, UI InputTypes, and Callback that stores the configured value
            new StringConfigParameter(ParameterDataCachePolicyFileDirectory, ParameterDataCachePolicyFileDirectoryDescription, ParameterDataCachePolicyFileDirectoryDefault, ConfigParameter.InputTypes.UndefinedText, p => DataCacheFileDirectory = p).AddTo(parameters);
            new StringConfigParameter(ParameterDataCachePolicyFileExtension, ParameterDataCachePolicyFileExtensionDescription, ParameterDataCachePolicyFileExtensionDefault, ConfigParameter.InputTypes.UndefinedText, p => DataCacheFileExtension = p).AddTo(parameters);
            // The configured integer is wrapped in Bytes, so the threshold is a byte count.
            new IntConfigParameter(ParameterDataCachePolicyInMemoryThresholdSize, ParameterDataCachePolicyInMemoryThresholdSizeDescription, ParameterDataCachePolicyInMemoryThresholdSizeLimits, ConfigParameter.InputTypes.UndefinedText, p => DataCacheInMemoryThresholdSize = new Bytes(p)).AddTo(parameters);
            new IntConfigParameter(ParameterDataCachePolicyMaximumBaseFileNameLength, ParameterDataCachePolicyMaximumBaseFileNameLengthDescription, ParameterDataCachePolicyMaximumBaseFileNameLengthLimits, ConfigParameter.InputTypes.UndefinedText, p => DataCacheMaximumBaseFileNameLength = p).AddTo(parameters);
            new IntConfigParameter(ParameterDataCachePolicyMaximumFilePathLength, ParameterDataCachePolicyMaximumFilePathLengthDescription, ParameterDataCachePolicyMaximumFilePathLengthLimits, ConfigParameter.InputTypes.UndefinedText, p => DataCacheMaximumFilePathLength = p).AddTo(parameters);
            // The byte cast holds because the limits cap the value at 200.
            new IntConfigParameter(ParameterDataCachePolicyMaximumPrefixLength, ParameterDataCachePolicyMaximumPrefixLengthDescription, ParameterDataCachePolicyMaximumPrefixLengthLimits, ConfigParameter.InputTypes.UndefinedText, p => DataCacheMaximumPrefixLength = (byte)p).AddTo(parameters);
            new StringConfigParameter(ParameterDataCachePolicyRootDirectory, ParameterDataCachePolicyRootDirectoryDescription, ParameterDataCachePolicyRootDirectoryDefault, ConfigParameter.InputTypes.UndefinedText, p => DataCacheRootDirectory = p).AddTo(parameters);
        }

        #region Agent Configuration Properties
        /// <summary>
        /// These initializers come after the parameter default fields, and C# runs static
        /// initializers in textual order. Moving them above those fields would make them read null
        /// or zero.
        /// </summary>
        public static string DataCacheFileDirectory { get; private set; } = ParameterDataCachePolicyFileDirectoryDefault;
        public static string DataCacheFileExtension { get; private set; } = ParameterDataCachePolicyFileExtensionDefault;
        public static IReadOnlyList<byte> DataCacheFileIdBytesSignature { get; private set; } = ParameterDataCachePolicyIdBytesSignatureDefault;
        /// <summary>
        /// Seeded from the limits' DefaultInt, which is 128000 bytes unless configured.
        /// </summary>
        public static Bytes DataCacheInMemoryThresholdSize { get; private set; } = new Bytes(ParameterDataCachePolicyInMemoryThresholdSizeLimits.DefaultInt);
        public static int DataCacheMaximumBaseFileNameLength { get; private set; } = ParameterDataCachePolicyMaximumBaseFileNameLengthLimits.DefaultInt;
        public static int DataCacheMaximumFilePathLength { get; private set; } = ParameterDataCachePolicyMaximumFilePathLengthLimits.DefaultInt;
        /// <summary>
        /// 64 unless configured, taken from the prefix limits.
        /// </summary>
        public static byte DataCacheMaximumPrefixLength { get; private set; } = (byte)ParameterDataCachePolicyMaximumPrefixLengthLimits.DefaultInt;
        public static string DataCacheRootDirectory { get; private set; } = ParameterDataCachePolicyRootDirectoryDefault;

        #endregion
    }
}
