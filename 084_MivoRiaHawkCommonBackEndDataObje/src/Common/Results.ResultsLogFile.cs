using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    // Not serialized, not implementing IProtoBufSerializableData & IXMLSerializableData
    /// <summary>
    /// Container for <see cref="Results"/> objects
    /// </summary>
    public class ResultsLogFile : LogFile<BaseFileHeader, Results>
    {
        #region "Methods"

        /// <summary>
        /// Constructor to create controller for creating <see cref="Results"/> log files
        /// </summary>
        /// <exception cref="ArgumentException"/>
        /// <param name="machineId">MachineId for data.</param>
        /// <param name="subLoggerId">SubLoggerId, 0 if this is the default logger.</param>
        /// <param name="dir">Base output directory for log files.</param>
        /// <param name="interval">Time interval log files store.</param>
        /// <param name="isInstantaneous">Indicates whether files are for instantaneous data.</param>
        /// <param name="useTempExtensionWhenWriting">
        /// true will cause current files while writing to using '.temp' file extension until closed.
        /// </param>
        public ResultsLogFile(int machineId, int subLoggerId, string dir,
                                LogFile.LogInterval interval,
                                bool isInstantaneous = false,
                                bool useTempExtensionWhenWriting = false)
                : base(dir, (string)null, interval, false,
                        new BaseFileHeader(18, machineId))
        {
            // Set before the prefix and flushing options so the base class sees the final settings
            // for any file it opens.
            UseTempExtensionWhenWriting = useTempExtensionWhenWriting;

            // Results prefix 'results'
            // Optional sublogger Id '_xx' - only for not default sub logger Id of 0
            // Optional instantaneous suffix '_instant'
            NamePrefix = GetNamePrefix(machineId, subLoggerId, isInstantaneous);

            AllowFlush = true;
        }

        /// <summary>
        /// Sub-logger ids in file names are not padded, unlike the directory names.
        /// </summary>
        public static string GetNamePrefix(int machineId, int subLoggerId, bool isInstantaneous)
        {
            // The default sub-logger adds no suffix, so its names keep the plain
            // "results_machineId" form.
            string subLoggerIdSuffix = (subLoggerId == 0) ? string.Empty : $"_{subLoggerId}";
            string instantaneousSuffix = isInstantaneous ? $"_{LogFileInstantaneousSuffix}" : string.Empty;

            // Invariant culture keeps the digits stable across locales, e.g. machine 42,
            // sub-logger 3, instantaneous gives "results_42_3_instant".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}{3}",
                                    ResultsNamePrefix, machineId, subLoggerIdSuffix, instantaneousSuffix);
        }

        /// <summary>
        /// Returns an empty string for the default sub-logger, so its files stay in the base
        /// directory; others get a zero-padded three-digit name, e.g. 7 gives "\sublog_007", which
        /// matches SubLoggerDirectoryPattern and the regex below.
        /// </summary>
        public static string GetSubLoggerDirectory(int subLoggerId) =>
            (subLoggerId == 0) ? string.Empty : $"\\{SubLoggerDirectoryPrefix}_{subLoggerId:D3}";

        /// <summary>
        /// Only true when the path contains "sublog_" followed by three digits, matched
        /// case-insensitively, e.g. "...\SUBLOG_012" gives 12; the first such match in the path is
        /// used.
        /// </summary>
        public static bool GetSubLoggerId(string logOutputDirectory, out int subLoggerId)
        {
            bool result = false;
            // On any failure the out value is 0, the default sub-logger id, so callers can ignore
            // the return value when the default is acceptable.
            subLoggerId = 0;

            Match match = RegexDefaultSubLoggerDirectoryId.Match(logOutputDirectory);
            if ((match.Success) && int.TryParse(match.Groups[1].ToString(), out subLoggerId)) result = true;

            return result;
        }
        #endregion "Methods"

        #region "Constants"

        /// <summary>
        /// Prefix for Results log file names.
        /// </summary>
        public const string ResultsNamePrefix = "results";

        /// <summary>
        /// Subdirectory patten for sub-logger log files - for non-default, Id '000', sub-loggers
        /// </summary>
        /// <remarks>
        /// Patten hard coded into <see cref="ResultsLogFileClearingDirectoryArgs"/>
        /// </remarks>
        public const string SubLoggerDirectoryPattern = "sublog_???";

        /// <summary>
        /// Prefix for sub-logger data directories
        /// </summary>
        private const string SubLoggerDirectoryPrefix = "sublog";

        /// <summary>
        /// Used for instantaneous results saved to log files.
        /// File prefix is Results_MachineId.
        /// New file '_isntant' suffix added to file names.
        /// If optional sub-logger ID used with Results_MachineId.
        /// </summary>
        private const string LogFileInstantaneousSuffix = "instant";

        /// <summary>
        /// Find a sub-logger directory in the path and extract its id.
        /// </summary>
        private static readonly Regex RegexDefaultSubLoggerDirectoryId = new(@"sublog_(\d{3})",
                                                                                RegexOptions.Compiled |
                                                                                RegexOptions.IgnoreCase);

        #endregion "Constants"
    }
}
