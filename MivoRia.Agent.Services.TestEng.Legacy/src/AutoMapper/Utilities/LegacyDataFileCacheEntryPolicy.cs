/*
 * Defines where and how data cache files are stored: directory, extension, id signature, in-memory
 * threshold, and limits on name, path and prefix lengths. AddParameters registers config
 * parameters whose setters write the static DataCache* properties, and each new instance copies
 * those static values into its own properties at construction. Configuration must therefore be
 * applied before an instance is created, and later changes do not reach instances that already
 * exist. The root directory is kept only as a static property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    public class LegacyDataFileCacheEntryPolicy : IDataFileCacheEntryPolicy
    {
        /// <summary>
        /// Built-in constants that feed the parameter defaults and limits declared below.
        /// </summary>
        private static class Defaults
        {
            /// <summary>
            /// Eight-byte default for IdBytesSignature. AddParameters registers nothing that
            /// replaces it, so instances always receive this list.
            /// </summary>
            public static readonly IReadOnlyList<byte> DataCacheIdSignatureBytes = new byte[] { 0xCE, 0xDF, 0xCE, 0xDF, 0xCE, 0xDF, 0xCE, 0xDF };

            public static readonly string WindowsRootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            public const string LinuxRootDirectory = "/var";
            public const string MivoRiaDirectoryName = "MivoRia";
            public const string AgentDirectoryName = "Agent";
            public const string DataCacheFileDirectory = "ContentCache";
            public const int DataCacheFilePathLength = 260; // Windows Max Path Length
            public const int DataCacheFileNameLength = 255; // Windows Max File Name Length
            /// <summary>
            /// Default prefix length, which must fit both the 3 to 200 limits set below and the
            /// byte type of MaximumPrefixLength.
            /// </summary>
            public const int DataCachePrefixLength = 64;
            public const string DataCacheFileExtension = ".cache.bin";
            /// <summary>
            /// Default in-memory threshold of 128000, used as the default of the threshold's
            /// integer limits.
            /// </summary>
            public const int InMemoryThresholdSizeLimit = 128000;
        }

        /// <summary>
        /// Every parameter name is this prefix plus a suffix, so the root directory parameter is
        /// named "DataCachePolicyRootDirectory".
        /// </summary>
        private const string DataCachePolicyParamPrefix = "DataCachePolicy";

        private const string ParameterDataCachePolicyRootDirectory =
            DataCachePolicyParamPrefix + "RootDirectory";

        private const string ParameterDataCachePolicyRootDirectoryDescription =
            "Specifies the root directory for cache data file.";

        private const string ParameterDataCachePolicyFileDirectory =
            DataCachePolicyParamPrefix + "FileDirectory";

        private const string ParameterDataCachePolicyFileDirectoryDescription =
            "Specifies the directory in which the cache data files resides.";

        private const string ParameterDataCachePolicyFileExtension =
            DataCachePolicyParamPrefix + "FileExtension";

        private const string ParameterDataCachePolicyFileExtensionDescription =
            "Specifies the file extension of the cache file.";

        private const string ParameterDataCachePolicyIdBytesSignature =
            DataCachePolicyParamPrefix + "IdBytesSignature";

        private const string ParameterDataCachePolicyIdBytesSignatureDescription =
            "Specifies the the signature buffer used to create IdBytes.";

        private const string ParameterDataCachePolicyInMemoryThresholdSize =
            DataCachePolicyParamPrefix + "InMemoryThresholdSize";

        private const string ParameterDataCachePolicyInMemoryThresholdSizeDescription =
            "Specifies the maximum number of bytes that are allowed to be in memory until " +
            "caching data shifts from memory to file stream.";

        private const string ParameterDataCachePolicyMaximumBaseFileNameLength =
            DataCachePolicyParamPrefix + "MaximumBaseFileNameLength";

        private const string ParameterDataCachePolicyMaximumBaseFileNameLengthDescription =
            "Specifies the maximum number of characters allowed for the base file name.";

        private const string ParameterDataCachePolicyMaximumFilePathLength =
            DataCachePolicyParamPrefix + "MaximumFilePathLength";

        private const string ParameterDataCachePolicyMaximumFilePathLengthDescription =
            "Specifies the maximum number of characters allowed for the absolute cache file path.";

        private const string ParameterDataCachePolicyMaximumPrefixLength =
            DataCachePolicyParamPrefix + "MaximumPrefixLength";

        private const string ParameterDataCachePolicyMaximumPrefixLengthDescription =
            "Specifies the maximum number of characters allowed for the prefix used to generate file name.";

        /// <summary>
        /// Default is "/var/MivoRia/Agent" on Linux; Path.Combine uses the platform separator, so
        /// on Windows it becomes "/var\MivoRia\Agent".
        /// </summary>
        private static readonly string ParameterDataCachePolicyRootDirectoryDefault =
            System.IO.Path.Combine(
                Defaults.LinuxRootDirectory,
                Defaults.MivoRiaDirectoryName,
                Defaults.AgentDirectoryName);

        /// <summary>
        /// Built from the same parts as the root default plus "ContentCache", giving
        /// "/var/MivoRia/Agent/ContentCache" on Linux. It is computed once from constants, so
        /// configuring the root directory does not move this default.
        /// </summary>
        private static readonly string ParameterDataCachePolicyFileDirectoryDefault =
            System.IO.Path.Combine(
                Defaults.LinuxRootDirectory,
                Defaults.MivoRiaDirectoryName,
                Defaults.AgentDirectoryName,
                Defaults.DataCacheFileDirectory);

        private static readonly string ParameterDataCachePolicyFileExtensionDefault = Defaults.DataCacheFileExtension;

        private static readonly IReadOnlyList<byte> ParameterDataCachePolicyIdBytesSignatureDefault =
            Defaults.DataCacheIdSignatureBytes;

        /// <summary>
        /// Each limits object takes the default first, then the lower and upper bounds. Here the
        /// threshold defaults to 128000 within 0 to int.MaxValue, and the default is read back
        /// through DefaultInt.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyInMemoryThresholdSizeLimits =
            new ConfigParameterIntegerLimits(Defaults.InMemoryThresholdSizeLimit, 0,int.MaxValue);

        /// <summary>
        /// The base file name length defaults to 255, with limits of 1 and 1000.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyMaximumBaseFileNameLengthLimits =
            new ConfigParameterIntegerLimits(
                Defaults.DataCacheFileNameLength, 1,
                1000);

        /// <summary>
        /// The path length defaults to 260 and may be set between 1 and 2000, so values above the
        /// Windows limit noted in Defaults are accepted.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyMaximumFilePathLengthLimits =
            new ConfigParameterIntegerLimits(
                Defaults.DataCacheFilePathLength, 1,
                2000);

        // any change in the prefix length limits should be accompanied with
        // a change in the prefix length logic for scope specific classes that may override the parameters.
        private static readonly ConfigParameterIntegerLimits ParameterDataCachePolicyMaximumPrefixLengthLimits =
            new ConfigParameterIntegerLimits(
                Defaults.DataCachePrefixLength, 3,
                200);

        /// <summary>
        /// Instance values are copied from the static properties when the object is constructed,
        /// and their setters are private, so they are a snapshot of the configuration at that
        /// moment.
        /// </summary>
        public string CacheFileDirectory { get; private set; } = DataCacheFileDirectory;

        public string CacheFileExtension { get; private set; } = DataCacheFileExtension;

        public IReadOnlyList<byte> IdBytesSignature { get; private set; } = DataCacheFileIdBytesSignature;

        public Bytes InMemoryThresholdSize { get; private set; } = DataCacheInMemoryThresholdSize;

        public int MaximumBaseFileNameLength { get; private set; } = DataCacheMaximumBaseFileNameLength;

        public int MaximumFilePathLength { get; private set; } = DataCacheMaximumFilePathLength;

        /// <summary>
        /// Stored as a byte, which the upper limit of 200 on the prefix parameter keeps in range.
        /// </summary>
        public byte MaximumPrefixLength { get; private set; } = DataCacheMaximumPrefixLength;

        /// <summary>
        /// Registers seven parameters, each with a name, description, default or limits, accepted
        /// input types, and a setter that writes one static DataCache* property when a value is
        /// applied. Call it before constructing any instance that should see configured values.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            new StringConfigParameter(
                    ParameterDataCachePolicyFileDirectory,
                    ParameterDataCachePolicyFileDirectoryDescription,
                    ParameterDataCachePolicyFileDirectoryDefault,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheFileDirectory = p)
                .AddTo(parameters);

            new StringConfigParameter(
                    ParameterDataCachePolicyFileExtension,
                    ParameterDataCachePolicyFileExtensionDescription,
                    ParameterDataCachePolicyFileExtensionDefault,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheFileExtension = p)
                .AddTo(parameters);

            // The configured integer is passed to new Bytes before being stored, in the same way
            // the static default is built from DefaultInt.
            new IntConfigParameter(
                    ParameterDataCachePolicyInMemoryThresholdSize,
                    ParameterDataCachePolicyInMemoryThresholdSizeDescription,
                    ParameterDataCachePolicyInMemoryThresholdSizeLimits,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheInMemoryThresholdSize = new Bytes(p))
                .AddTo(parameters);

            new IntConfigParameter(
                    ParameterDataCachePolicyMaximumBaseFileNameLength,
                    ParameterDataCachePolicyMaximumBaseFileNameLengthDescription,
                    ParameterDataCachePolicyMaximumBaseFileNameLengthLimits,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheMaximumBaseFileNameLength = p)
                .AddTo(parameters);

            new IntConfigParameter(
                    ParameterDataCachePolicyMaximumFilePathLength,
                    ParameterDataCachePolicyMaximumFilePathLengthDescription,
                    ParameterDataCachePolicyMaximumFilePathLengthLimits,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheMaximumFilePathLength = p)
                .AddTo(parameters);

            // Within the 3 to 200 limits the cast to byte keeps the value unchanged, so 150 stays
            // 150. A value above 255 would wrap, so the upper limit must stay at or below 255.
            new IntConfigParameter(
                    ParameterDataCachePolicyMaximumPrefixLength,
                    ParameterDataCachePolicyMaximumPrefixLengthDescription,
                    ParameterDataCachePolicyMaximumPrefixLengthLimits,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheMaximumPrefixLength = (byte)p)
                .AddTo(parameters);

            // Only the static DataCacheRootDirectory receives this value; no instance property
            // copies it.
            new StringConfigParameter(
                    ParameterDataCachePolicyRootDirectory,
                    ParameterDataCachePolicyRootDirectoryDescription,
                    ParameterDataCachePolicyRootDirectoryDefault,
                    ConfigParameter.InputTypes.All,
                    p => DataCacheRootDirectory = p)
                .AddTo(parameters);
        }
        /// <summary>
        /// These static auto-properties are initialized in textual order after the static readonly
        /// fields above, which they read. Moving them above those fields would make them read null
        /// or zero defaults.
        /// </summary>
        public static string DataCacheFileDirectory { get; private set; } = ParameterDataCachePolicyFileDirectoryDefault;

        public static string DataCacheFileExtension { get; private set; } = ParameterDataCachePolicyFileExtensionDefault;

        public static IReadOnlyList<byte> DataCacheFileIdBytesSignature { get; private set; } = ParameterDataCachePolicyIdBytesSignatureDefault;

        public static Bytes DataCacheInMemoryThresholdSize { get; private set; } =
            new Bytes(ParameterDataCachePolicyInMemoryThresholdSizeLimits.DefaultInt);

        public static int DataCacheMaximumBaseFileNameLength { get; private set; } = ParameterDataCachePolicyMaximumBaseFileNameLengthLimits.DefaultInt;

        public static int DataCacheMaximumFilePathLength { get; private set; } = ParameterDataCachePolicyMaximumFilePathLengthLimits.DefaultInt;

        public static byte DataCacheMaximumPrefixLength { get; private set; } = (byte)ParameterDataCachePolicyMaximumPrefixLengthLimits.DefaultInt;

        /// <summary>
        /// Defaults to the "/var/MivoRia/Agent" path built above and is changed only by the root
        /// directory parameter.
        /// </summary>
        public static string DataCacheRootDirectory { get; private set; } = ParameterDataCachePolicyRootDirectoryDefault;
    }
}
