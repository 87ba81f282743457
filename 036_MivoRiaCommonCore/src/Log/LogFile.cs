/*
 * Writes binary data to a series of log files, one per time period, and starts a new file when the
 * UTC clock passes the end of the current period. Each write takes the base class lock, compares
 * UtcNow with _logStampNext, and calls OpenWrite when the period is over. OpenWrite closes the old
 * file, builds the new name from directory, prefix, machine name and a period start floored by
 * GetLogStampCurrent, then opens it. Old files are found by a name pattern plus the timestamp
 * embedded in the name. They are deleted by age on each open when no LogFileMaintenanceJob
 * instance exists; a non-null prefix registers the file with an existing job.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
	/// <summary>
	/// Log file that regularly opens a new file based on a fixed interval.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class LogFile: BinaryFile
	{
		public const string ExtensionLog = ".log";

		/// <summary>
		/// Each value is the period length in seconds, which UpdateNextFileNameAndLogStamp adds to
		/// the period start to get the rollover time. Hour equals Hours1 (3600), so switches treat
		/// the two as one value.
		/// </summary>
		public enum LogInterval
		{
			Seconds5 = +5,
			Seconds15 = +15,
			Seconds30 = +30,
			Sesconds45 = +45,

			Minutes1 = +60,
			Minutes1Sec15 = +75,
			Minutes1Sec30 = +90,
			Minutes1Sec40 = +100,

			Minutes2 = +120,
			Minutes2Sec30 = +150,
			Minutes3 = +180,
			Minutes4 = +240,
			Minutes5 = +300,
			Minutes10 = +600,
			Minutes15 = +900,
			Minutes20 = +1200,
			Minutes30 = +1800,

			Hours1 = +3600,
			Hours2 = +7200,
			Hours3 = +10800,
			Hours4 = +14400,
			Hours6 = +21600,
			Hours8 = +28800,
			Hours12 = +43200,
			Hours24 = +86400,
			Hour = Hours1, // spelling used by callers
		}

		/// <summary>
		/// Matches any prefix or machine name and captures a 14- or 17-digit timestamp before .log
		/// or .dat. GetPreviousLogFiles uses it to read ages.
		/// </summary>
		private static readonly Regex RegexDefaultLogFileTimestamp = new(@"^.*_(\d{14}|\d{17})\.(?:log|dat).*", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		private bool _allowFlush;
		private bool _canRemoveOldestLogFilesIfLowDiskSpace = true;
		private LogInterval _interval = LogInterval.Hours1;
		/// <summary>
		/// Start of the current file's period, or the bumped time chosen when a file name was
		/// already taken.
		/// </summary>
		private DateTime _logStampCurrent;
		/// <summary>
		/// Rollover time for writes. It stays default(DateTime), the minimum value, until the first
		/// open, so the first write always calls OpenWrite.
		/// </summary>
		private DateTime _logStampNext;
		private string _machineName;
		/// <summary>
		/// Prefix- and machine-specific pattern built in the NamePrefix setter. GetTimestamp uses
		/// it, so it is null until a non-null prefix is set.
		/// </summary>
		private Regex _regexFilePatternTimestamp;

		/// <summary>
		/// Backing member variables
		/// </summary>
		private string _directoryName;
		private string _filePatternTemp;
		private string _namePrefix;
		/// <summary>
		/// A value of zero or less makes DeleteOldLogFiles fall back to
		/// LogFileMaintenanceJob.MinDaysOldToDeleteOldLogFiles.
		/// </summary>
		private int _minDaysOldToDeleteOldLogFilesOverride;

		public bool AllowFlush
		{
			get => _allowFlush;
			set => _allowFlush = value;
		}

		public bool CanRemoveOldestLogFilesIfLowDiskSpace
		{
			get => _canRemoveOldestLogFilesIfLowDiskSpace;
			protected set => _canRemoveOldestLogFilesIfLowDiskSpace = value;
		}

		public string DirectoryName
		{
			get
			{
				try
				{
					CheckLockEnter();
					return _directoryName;
				}
				finally
				{
					CheckLockExit();
				}
			}

			set
			{
				try
				{
					CheckLockEnter();

					_directoryName = FileUtility.ValidateDirectoryDefaultToSystemDirectoryDriveLetter(value);
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		public string FilePatternTemp
		{
			get
			{
				try
				{
					CheckLockEnter();
					return _filePatternTemp;
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		public LogInterval Interval
		{
			get => _interval;
			set => _interval = value;
		}

		public DateTime LogStampCurrent => _logStampCurrent;

		public DateTime LogStampNext => _logStampNext;

		public string MachineName => _machineName;

		public int MinDaysOldToDeleteOldLogFilesOverride
		{
			get => _minDaysOldToDeleteOldLogFilesOverride;
			set => _minDaysOldToDeleteOldLogFilesOverride = LogFileMaintenanceJob.ParameterMinDaysOldToDeleteOldLogFilesLimits.Validate(value);
		}

		public string NamePrefix
		{
			get => _namePrefix;
			protected set
			{
				// The compression flag set by the base constructor decides whether the gzip
				// extension is part of both patterns built below.
				bool isCompressed = IsCompressed;
				try
				{
					CheckLockEnter();
					_namePrefix = value;
					if (_namePrefix is not null)
					{
						// For prefix "App", machine "host" and no compression, this becomes
						// ^.*app_host_(\d{14}).log.*, capturing the 14-digit stamp that
						// UpdateNextFileNameAndLogStamp writes into names.
						_regexFilePatternTimestamp = new Regex(string.Format(CultureInfo.InvariantCulture, @"^.*{0}_{1}_(\d{{14}}).log{2}.*", _namePrefix.ToLowerInvariant(), _machineName.ToLowerInvariant(), isCompressed ? ExtensionGzip : string.Empty), RegexOptions.IgnoreCase);

						// Without compression the slot holds "*", so the temp pattern also matches
						// names with any extra extension before .tmp.
						_filePatternTemp = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_??????????????.log{2}.tmp", _namePrefix.ToLowerInvariant(), _machineName.ToLowerInvariant(), isCompressed ? ExtensionGzip : "*");

						LogFileMaintenanceJob.Instance?.Add(this);
					}
				}
				finally
				{
					CheckLockExit();
				}
			}
		}

		public LogFile(string directoryName, string namePrefix) : this(directoryName, namePrefix, LogInterval.Hours1) { }

		public LogFile(string directoryName, string namePrefix, LogInterval interval) : this(directoryName, namePrefix, interval, false, null, null) { }

		public LogFile(string directoryName, string namePrefix, LogInterval interval, bool isCompressed, IBinaryReaderWriter header) : this(directoryName, namePrefix, interval, isCompressed, null, header) { }

		/// <summary>
		/// The base class gets no name here; Name is first assigned by
		/// UpdateNextFileNameAndLogStamp when the file is opened.
		/// </summary>
		public LogFile(string directoryName, string namePrefix, LogInterval interval, bool isCompressed, IBinaryReaderWriter data, IBinaryReaderWriter header) : base(null, isCompressed, data, header)
		{
			// Must come before NamePrefix is set, because that setter calls ToLowerInvariant on
			// _machineName.
			_machineName = Environment.MachineName.ToLowerInvariant();

			DirectoryName = directoryName;
			NamePrefix = namePrefix;
			Interval = interval;
		}

		/// <summary>
		/// Unlike the NamePrefix setter, this does not lower-case its inputs; IgnoreCase still
		/// makes matching case-insensitive.
		/// </summary>
		public static Regex GetLogFileRegex(string namePrefix, string machineName, bool isCompressed)
		{
			var regexFilePatternTimestamp = new Regex(string.Format(CultureInfo.InvariantCulture, @"^.*{0}_{1}_(\d{{14}}).log{2}.*", namePrefix, machineName, isCompressed ? ExtensionGzip : string.Empty), RegexOptions.IgnoreCase);

			return regexFilePatternTimestamp;
		}

		public static string GetLogFilePattern(string namePrefix, string machineName, bool isCompressed)
		{
			return GetLogFilePattern(namePrefix, machineName, isCompressed, true);
		}

		public static string GetLogFilePattern(string namePrefix, string machineName, bool isCompressed, bool allowExtraTextAtEnd)
		{
			// Example: ("App", "Host", false, true) gives "app_host_??????????????.log*". The 14
			// question marks stand for the timestamp, and the trailing "*" also admits suffixes
			// such as .gz or .tmp.
			string logFilePattern = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_??????????????.log{2}{3}", namePrefix, machineName, isCompressed ? ExtensionGzip : string.Empty, allowExtraTextAtEnd ? "*" : string.Empty).ToLowerInvariant();
			return logFilePattern;
		}

		public static DateTime GetLogFileTimestamp(Regex regexFilePatternTimestamp, string logFileName)
		{
			DateTime timestamp = DateTime.MinValue;
			// If the name does not match, DateTime.MinValue is returned, so callers computing an
			// age see a very large one.
			Match match = regexFilePatternTimestamp.Match(logFileName);
			if (match.Success)
				timestamp = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);

			return timestamp;
		}

		public static DateTime GetLogFileTimestamp(string logFileName)
		{
			return GetLogFileTimestamp(RegexDefaultLogFileTimestamp, logFileName);
		}

		/// <summary>
		/// Only the values in the case labels give true; every other value, including integers cast
		/// to the enum, gives false.
		/// </summary>
		public static bool IsValidLogInterval(LogInterval interval)
		{
			bool valid = true;

			switch (interval)
			{
				case LogInterval.Seconds5:

				case LogInterval.Minutes1:
				case LogInterval.Minutes1Sec15:
				case LogInterval.Minutes1Sec30:
				case LogInterval.Minutes1Sec40:

				case LogInterval.Minutes2:
				case LogInterval.Minutes2Sec30:
				case LogInterval.Minutes3:
				case LogInterval.Minutes4:
				case LogInterval.Minutes5:
				case LogInterval.Minutes10:
				case LogInterval.Minutes15:
				case LogInterval.Minutes20:
				case LogInterval.Minutes30:

				case LogInterval.Hours1:
				case LogInterval.Hours2:
				case LogInterval.Hours3:
				case LogInterval.Hours4:
				case LogInterval.Hours6:
				case LogInterval.Hours8:
				case LogInterval.Hours12:
				case LogInterval.Hours24:
					break;

				default:
					valid = false;
					break;
			}

			return valid;
		}

		/// <summary>
		/// Floors utcNow to the start of its period. For Hours8 at 13:47, 13 - 13 % 8 = 8 gives
		/// 08:00. Periods under an hour are measured from the start of the current hour, so they
		/// restart at every hour boundary.
		/// </summary>
		public static DateTime GetLogStampCurrent(DateTime utcNow, LogInterval interval)
		{
			var dtStartOfDay = utcNow.Date;
			var timeSpan = utcNow - dtStartOfDay;
			int totalSpanSeconds;

			switch (interval)
			{
				case LogInterval.Hours24:
					return dtStartOfDay;

				case LogInterval.Hours12:
					return dtStartOfDay.AddHours(timeSpan.Hours - timeSpan.Hours % 12);

				case LogInterval.Hours8:
					return dtStartOfDay.AddHours(timeSpan.Hours - timeSpan.Hours % 8);

				case LogInterval.Hours6:
					return dtStartOfDay.AddHours(timeSpan.Hours - timeSpan.Hours % 6);

				case LogInterval.Hours4:
					return dtStartOfDay.AddHours(timeSpan.Hours - timeSpan.Hours % 4);

				case LogInterval.Hours3:
					return dtStartOfDay.AddHours(timeSpan.Hours - timeSpan.Hours % 3);

				case LogInterval.Hours2:
					return dtStartOfDay.AddHours(timeSpan.Hours - timeSpan.Hours % 2);

				case LogInterval.Seconds5:
				case LogInterval.Minutes1:
				case LogInterval.Minutes1Sec15:
				case LogInterval.Minutes1Sec30:
				case LogInterval.Minutes1Sec40:
				case LogInterval.Minutes2:
				case LogInterval.Minutes2Sec30:
				case LogInterval.Minutes3:
				case LogInterval.Minutes4:
				case LogInterval.Minutes5:
				case LogInterval.Minutes10:
				case LogInterval.Minutes15:
				case LogInterval.Minutes20:
				case LogInterval.Minutes30:
				case LogInterval.Seconds15:
				case LogInterval.Seconds30:
				case LogInterval.Sesconds45:
					// NOTE:  For interval values less than minutes, then use integer division and modulus operators to determine floor like minutes vs floor like seconds
					totalSpanSeconds = (60 * timeSpan.Minutes) + timeSpan.Seconds;
					// Example: Minutes15 at 13:47:38 gives 60*47+38 = 2858 seconds, and 2858 -
					// 2858 % 900 = 2700 gives 13:45:00. Fractions of a second are dropped because
					// only whole components are used.
					return dtStartOfDay.AddHours(timeSpan.Hours).AddSeconds(totalSpanSeconds - (totalSpanSeconds % (int) interval));

				// Hours1, and so Hour, is not listed above and takes this branch.
				default:
					// Any other value reaches this case and is floored to the
					// start of the hour.
					return dtStartOfDay.AddHours(utcNow.Hour);
			}
		}

		/// <summary>
		/// Both WriteData overloads go through WriteDataInternal, so they get the same rollover
		/// check and optional flush.
		/// </summary>
		public override void WriteData(IBinaryWriter data)
		{
			WriteDataInternal(data);
		}

		public override void WriteData()
		{
			WriteDataInternal(null);
		}

		public override void WriteDataBytes(byte[] data)
		{
			try
			{
				CheckLockEnter();

				DateTime dtNow = DateTime.UtcNow;
				// The test is strictly greater, so a write at exactly _logStampNext still goes to
				// the old file, whereas DoCheckClose closes it at that instant.
				if (dtNow > _logStampNext)
					OpenWrite();

				base.WriteDataBytes(data);
				if (_allowFlush)
					Flush();
			}
			finally
			{
				CheckLockExit();
			}
		}

		public override void WriteDataStream(MemoryStream stream)
		{
			try
			{
				CheckLockEnter();

				DateTime dtNow = DateTime.UtcNow;
				if (dtNow > _logStampNext)
					OpenWrite();

				base.WriteDataStream(stream);
				if (_allowFlush)
					Flush();
			}
			finally
			{
				CheckLockExit();
			}
		}

		/// <inheritdoc />
		public override bool Close(bool rethrowException)
		{
			bool success = true;
			try
			{
				CheckLockEnter();

				// If the file is not open, nothing is closed and true is returned.
				if (IsOpen)
					success = base.Close(rethrowException);
			}
			finally
			{
				CheckLockExit();
			}

			return success;
		}

		/// <inheritdoc />
		public override bool OpenWrite(bool rethrowException)
		{
			// Replaces any open file with a new one named for the current period.
			bool success = true;

			try
			{
				CheckLockEnter();

				bool doOpen = true;

				if (IsOpen)
				{
					Close();
					// If Close left the file open, no new name is computed, nothing is opened, and
					// the method returns true.
					doOpen = !IsOpen;
				}

				if (doOpen)
				{
					// The name must be set before base.OpenWrite, which opens the file under Name.
					UpdateNextFileNameAndLogStamp(DateTime.UtcNow);
					success = base.OpenWrite(rethrowException);
					// NOTE:  Delete old log files only if a globla log file maintenace job has not been instantiated
					if (LogFileMaintenanceJob.Instance is null)
						DeleteOldLogFiles(0);
				}
			}
			finally
			{
				CheckLockExit();
			}

			return success;
		}

		/// <summary>
		/// Uses the instance's prefix-specific pattern and returns DateTime.MinValue for names that
		/// do not match it.
		/// </summary>
		public DateTime GetTimestamp(string logFileName)
		{
			return GetLogFileTimestamp(_regexFilePatternTimestamp, logFileName);
		}

		/// <summary>
		/// Closes without opening the next file; the next write then finds UtcNow past
		/// _logStampNext and opens one.
		/// </summary>
		public void DoCheckClose()
		{
			try
			{
				CheckLockEnter();

				DateTime dtNow = DateTime.UtcNow;
				if (IsOpenWriting && _logStampNext <= dtNow)
					Close();
			}
			finally
			{
				CheckLockExit();
			}
		}

		public string[] GetPreviousLogFiles()
		{
			return GetPreviousLogFiles(TimeSpan.Zero, TimeSpan.MaxValue);
		}

		/// <summary>
		/// Returns null when the directory does not exist, but an empty array when no file
		/// qualifies. Age comes from the timestamp in the name, read with the default regex. A name
		/// without a readable timestamp gets DateTime.MinValue and therefore a very large age.
		/// </summary>
		public string[] GetPreviousLogFiles(TimeSpan spanMinAge, TimeSpan spanMaxAge, bool allowExtraTextAtEnd = true, bool? isCompressedOverride = null)
		{
			string[] arrLogFileNames;
			if (!Directory.Exists(_directoryName))
				return null;

			string logFilePattern = GetLogFilePattern(_namePrefix, _machineName, isCompressedOverride ?? IsCompressed, allowExtraTextAtEnd);
			arrLogFileNames = Directory.GetFiles(_directoryName, logFilePattern);

			var listPreviousLogFiles = new List<string>();
			DateTime logFileTimestamp;
			TimeSpan timespanOld;
			DateTime dtUtcNow = DateTime.UtcNow;

			if (arrLogFileNames.Length > 0)
			{
				foreach (string logFileName in arrLogFileNames)
				{
					logFileTimestamp = GetLogFileTimestamp(logFileName);
					timespanOld = dtUtcNow - logFileTimestamp;
					if (spanMinAge <= timespanOld && timespanOld <= spanMaxAge)
						listPreviousLogFiles.Add(logFileName);
				}
			}

			return listPreviousLogFiles.ToArray();
		}

		/// <summary>
		/// A file is deleted only if both its name timestamp and its last write time are at least
		/// minDaysOldToDeleteOldLogFiles days old. With 7 days, a file named 10 days ago but
		/// written 3 days ago is kept.
		/// </summary>
		public void DeleteOldLogFiles(int minDaysOldToDeleteOldLogFiles)
		{
			if (0 >= minDaysOldToDeleteOldLogFiles)
			{
				minDaysOldToDeleteOldLogFiles = (0 < _minDaysOldToDeleteOldLogFilesOverride) ? _minDaysOldToDeleteOldLogFilesOverride : LogFileMaintenanceJob.MinDaysOldToDeleteOldLogFiles;
			}

			DateTime dtNow = DateTime.UtcNow;

			string logFileName;

			var fileInfoLogFile = default(FileInfo);
			var log = Log;
			LoggerTimer timer;
			var spanOld = new TimeSpan(minDaysOldToDeleteOldLogFiles, 0, 0, 0);
			// Compression is forced off, but the trailing "*" of the pattern still lets .log.gz
			// names through.
			var arrLogFileNames2 = GetPreviousLogFiles(spanOld, TimeSpan.MaxValue, true, false);
			int length2 = arrLogFileNames2?.Length ?? 0;
			if (0 < length2)
			{
				// The timer counts deletions and is stopped only when at least one file was
				// removed.
				timer = new LoggerTimer(log, $"(min-days-old-to-delete={minDaysOldToDeleteOldLogFiles})");
				TimeSpan timespanOld;
				for (int jj = 0; jj < length2; jj++)
				{
					logFileName = arrLogFileNames2[jj];
					fileInfoLogFile = new FileInfo(logFileName);
					if (fileInfoLogFile.Exists)
					{
						timespanOld = dtNow - fileInfoLogFile.LastWriteTimeUtc;
						if (timespanOld >= spanOld)
						{
							log?.Info("Deleted old log file:  (days-old={0}) {1}", (int) timespanOld.TotalDays, logFileName);
							FileUtility.DeleteSafe(logFileName);
							timer.Counter++;
						}
					}
				}

				if (0L < timer.Counter)
					timer.Stop();
			}
		}

		/// <summary>
		/// Updates the NEXT file name and log local file time stamp to use.
		/// </summary>
		/// <param name="utcNow"></param>
		protected void UpdateNextFileNameAndLogStamp(DateTime utcNow)
		{
			// Example: Minutes5 at 10:07:12 gives a current stamp of 10:05:00 and a next stamp of
			// 10:10:00.
			_logStampCurrent = GetLogStampCurrent(utcNow, _interval);
			_logStampNext = _logStampCurrent.AddSeconds((int) _interval);

			string extensionLog = ExtensionLog + (IsCompressed ? ExtensionGzip : string.Empty);

			// The name is the lower-cased directory and prefix, then the machine name, then the
			// 14-digit YYYYMMDDHHMISS stamp, then .log plus the gzip extension when compressed.
			string fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}" + extensionLog, FileUtility.ConcatenateDirectoryAndFile(_directoryName, _namePrefix).ToLowerInvariant(), _machineName, DateTimeUtility.GetString(_logStampCurrent, DateTimeUtility.Format.YYYYMMDDHHMISS));
			string fileNameTemp = UseTempExtensionWhenWriting ? fileName + ExtensionTemp : null;
			// A name counts as taken if the file exists, or if its temp variant exists when temp
			// extensions are used while writing.
			if (File.Exists(fileName) || (fileNameTemp is not null && File.Exists(fileNameTemp)))
			{
				// NOTE:  File already exists, use conservative log stamp which is utcNow.  Since, this is modification of current log filename, then the timestamp of the log file cannot be depended upon reliably.  Thus, we don't want a feedback loop where new file gets created every X seconds.
				_logStampCurrent = utcNow;
				// Moves forward one second at a time until neither name exists. _logStampNext is
				// not changed, so rollover still happens on the period boundary.
				do
				{
					// NOTE:  Yes, this will always be true unless someone has planted/forged a future file
					_logStampCurrent = _logStampCurrent.AddSeconds(1);
					fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}" + extensionLog, FileUtility.ConcatenateDirectoryAndFile(_directoryName, _namePrefix).ToLowerInvariant(), _machineName, DateTimeUtility.GetString(_logStampCurrent, DateTimeUtility.Format.YYYYMMDDHHMISS));
					fileNameTemp = UseTempExtensionWhenWriting ? fileName + ExtensionTemp : null;
				}
				while (File.Exists(fileName) || (fileNameTemp is not null && File.Exists(fileNameTemp)));
			}

			Name = fileName;
		}

		/// <summary>
		/// Shared write path, run under the lock: roll over if the period ended, write the given
		/// writer's data or the base's own data when null, then flush if AllowFlush is set.
		/// </summary>
		private void WriteDataInternal(IBinaryWriter data)
		{
			try
			{
				CheckLockEnter();

				DateTime dtNow = DateTime.UtcNow;
				if (dtNow > _logStampNext)
					OpenWrite();

				if (data is not null)
					base.WriteData(data);
				else
					base.WriteData();

				if (_allowFlush)
					Flush();
			}
			finally
			{
				CheckLockExit();
			}
		}
	}
}
