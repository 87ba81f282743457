/*
 * Names and locates results log files for one machine and its sub-loggers, on top of the generic
 * log file base. The constructor sets the file name prefix from GetNamePrefix.
 * GetSubLoggerDirectory and GetSubLoggerId turn a sub-logger id into a zero-padded directory
 * suffix and back. Sub-logger 0 is the main logger: it gets no name suffix and no subdirectory.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public class ResultsLogFile : MivoRia.Common.Core.Log.LogFile<BaseFileHeader, Results>
	{
		public const string ResultsNamePrefix = "results";
		public const string SubLoggerDirectoryPattern = "sublog_???";

		private const string SubLoggerDirectoryPrefix = "sublog";
		private const string LogFileInstantaneousSuffix = "instant";
		private static readonly Regex RegexDefaultSubLoggerDirectoryId = new Regex("sublog_(\\d{3})", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		public ResultsLogFile(int machineId, int subLoggerId, string dir, LogFile.LogInterval interval,
							  bool isInstantaneous = false, bool useTempExtensionWhenWriting = false)
			: base(dir, null, interval, false, new BaseFileHeader(18, machineId))
		{
			UseTempExtensionWhenWriting = useTempExtensionWhenWriting;
			NamePrefix = GetNamePrefix(machineId, subLoggerId, isInstantaneous);
			AllowFlush = true;
		}

		public static string GetNamePrefix(int machineId, int subLoggerId, bool isInstantaneous)
		{
			// For example, machine 5, sub-logger 2, instantaneous gives "results_5_2_instant",
			// while machine 5, sub-logger 0 gives "results_5".
			var subLoggerSuffix = subLoggerId == 0 ? string.Empty : string.Format("_{0}", subLoggerId);
			var instantSuffix = isInstantaneous ? string.Format("_{0}", LogFileInstantaneousSuffix) : string.Empty;
			var loggerId = string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}{3}", ResultsNamePrefix, machineId, subLoggerSuffix, instantSuffix);

			return loggerId;
		}

		public static string GetSubLoggerDirectory(int subLoggerId)
		{
			// Sub-logger 7 gives "\sublog_007", which GetSubLoggerId reads back as 7.
			return subLoggerId == 0 ? string.Empty : string.Format("\\{0}_{1:D3}", SubLoggerDirectoryPrefix, subLoggerId);
		}

		public static bool GetSubLoggerId(string logOutputDirectory, out int subLoggerId)
		{
			var retValue = false;
			subLoggerId = 0;

			Match match = RegexDefaultSubLoggerDirectoryId.Match(logOutputDirectory);
			// The match ignores case and takes the first three digits after "sublog_", so
			// "\SUBLOG_012" yields 12; with no match the method returns false and the id stays 0.
			if (match.Success && int.TryParse(match.Groups[1].ToString(), out subLoggerId))
			{
				retValue = true;
			}
			return retValue;
		}
	}
}
