/*
 * Holds one snapshot of counters and resource totals for a set of Chrome browser processes,
 * stamped with a UTC time. The snapshot can be written to and read from a versioned binary record,
 * rendered as an HTML monitor row, compared by timestamp, and filled with random values for tests.
 * Write, Read and Randomize all branch on the same Version value: version 2 adds the
 * cleaned-old-users count and version 3 adds the Chrome version string. Write and Read must keep
 * the exact same field order, because the record carries no field tags.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
	using MivoRia.Common.Core.Configuration;
	using MivoRia.Common.Core.IO;
	using MivoRia.Common.Core.Randomize;
	using MivoRia.Common.Core.Utility;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;

	public class ChromeBrowserManagerJobStats : BaseVersionedData, IComparable<ChromeBrowserManagerJobStats>, IEquatable<ChromeBrowserManagerJobStats>, IRandomize
	{
		/// <summary>
		/// Highest record layout this class writes and reads; Read and Write handle layouts 1
		/// through 3.
		/// </summary>
		public const byte CurrentVersionValue = 3;

		/// <summary>
		/// Keys under which Randomize looks up overrides in the parameters dictionary; each one
		/// pairs with a static default parameter further down.
		/// </summary>
		public const string RandomizeVersionKey = "ChromeBrowserManagerJobStats.Version";
		public const string RandomizeChromeVersionKey = "ChromeBrowserManagerJobStats.ChromeVersion";
		public const string RandomizeCountCleanedOldUsersKey = "ChromeBrowserManagerJobStats.CleanedOldUsers";
		public const string RandomizeCountExceptionsKey = "ChromeBrowserManagerJobStats.CountExceptions";
		public const string RandomizeCountNewKey = "ChromeBrowserManagerJobStats.CountNew";
		public const string RandomizeCountNewUnconfirmedKey = "ChromeBrowserManagerJobStats.CountNewUnconfirmed";
		public const string RandomizeCountUnknownKey = "ChromeBrowserManagerJobStats.CountUnknown";
		public const string RandomizeCountUnknownShutdownsKey = "ChromeBrowserManagerJobStats.CountUnknownShutdowns";
		public const string RandomizeCountShutdownsForcedKey = "ChromeBrowserManagerJobStats.CountShutdownsForced";
		public const string RandomizeMaxCpuUsageTriggerInstanceCounterKey = "ChromeBrowserManagerJobStats.MaxCpuUsageTriggerInstanceCounter";
		public const string RandomizeMaxCpuUsageTriggerTotalCounterKey = "ChromeBrowserManagerJobStats.MaxCpuUsageTriggerTotalCounter";
		public const string RandomizeTimestampUtcKey = "ChromeBrowserManagerJobStats.TimestampUtc";
		public const string RandomizeTotalProcessesCpuUsageKey = "ChromeBrowserManagerJobStats.TotalProcessesCpuUsage";
		public const string RandomizeTotalProcessesKey = "ChromeBrowserManagerJobStats.TotalProcesses";
		public const string RandomizeTotalProcessesMemoryUsageKey = "ChromeBrowserManagerJobStats.TotalProcessesMemoryUsage";

		/// <summary>
		/// Stored as a short, unlike the byte counters, and persisted only from version 2 onward.
		/// </summary>
		private short _countCleanedOldUsers;
		private byte _countExceptions;
		private byte _countNew;
		private byte _countNewUnconfirmed;
		private byte _countUnknown;
		private byte _countUnknownShutdowns;
		/// <summary>
		/// Filled from the constructor's countShutdownsForced argument and randomized under the
		/// CountShutdownsForced key.
		/// </summary>
		private byte _countShutdowns;
		private byte _maxCpuUsageTriggerInstanceCounter;
		private byte _maxCpuUsageTriggerTotalCounter;
		private byte _totalProcesses;
		private DateTime _timestampUtc;
		private float _totalProcessesCpuUsage;
		private long _totalProcessesMemoryUsage;
		/// <summary>
		/// Persisted only from version 3 onward; null after Read or Randomize for older versions.
		/// </summary>
		private string _chromeVersion;

		public string ChromeVersion {
			get { return _chromeVersion; }
			// Every assignment through this property goes through ConfigParameter.SetMember with
			// the limit 32 and the Chrome version key, while Read writes the field directly.
			set { ConfigParameter.SetMember(ref _chromeVersion, value, 32, RandomizeChromeVersionKey); }
		}

		public short CountCleanedOldUsers {
			get { return _countCleanedOldUsers; }
			set { _countCleanedOldUsers = value; }
		}

		public byte CountExceptions {
			get { return _countExceptions; }
			set { _countExceptions = value; }
		}

		public byte CountNew {
			get { return _countNew; }
			set { _countNew = value; }
		}

		public byte CountNewUnconfirmed {
			get { return _countNewUnconfirmed; }
			set { _countNewUnconfirmed = value; }
		}

		public byte CountUnknown {
			get { return _countUnknown; }
			set { _countUnknown = value; }
		}

		public byte CountUnknownShutdowns {
			get { return _countUnknownShutdowns; }
			set { _countUnknownShutdowns = value; }
		}

		public byte CountShutdowns {
			get { return _countShutdowns; }
			set { _countShutdowns = value; }
		}

		/// <summary>
		/// True if any process or event count is above zero; the CPU trigger counters, memory total
		/// and CPU total are not checked, so a snapshot with only those set reports false.
		/// </summary>
		public bool HasCounts {
			get { return (0 < _totalProcesses) || (0 < _countCleanedOldUsers) || (0 < _countExceptions) || (0 < _countNew) || (0 < _countNewUnconfirmed) || (0 < _countShutdowns) || (0 < _countUnknown) || (0 < _countUnknownShutdowns); }
		}

		public byte MaxCpuUsageTriggerInstanceCounter {
			get { return _maxCpuUsageTriggerInstanceCounter; }
			set { _maxCpuUsageTriggerInstanceCounter = value; }
		}

		public byte MaxCpuUsageTriggerTotalCounter {
			get { return _maxCpuUsageTriggerTotalCounter; }
			set { _maxCpuUsageTriggerTotalCounter = value; }
		}

		public DateTime TimestampUtc {
			get { return _timestampUtc; }
			set { _timestampUtc = value; }
		}

		public byte TotalProcesses {
			get { return _totalProcesses; }
			set { _totalProcesses = value; }
		}

		public float TotalProcessesCpuUsage {
			get { return _totalProcessesCpuUsage; }
			set { _totalProcessesCpuUsage = value; }
		}

		public long TotalProcessesMemoryUsage {
			get { return _totalProcessesMemoryUsage; }
			set { _totalProcessesMemoryUsage = value; }
		}

		public override byte CurrentVersion {
			get { return CurrentVersionValue; }
		}

		public ChromeBrowserManagerJobStats() { }

		/// <summary>
		/// Stamps the snapshot with the current UTC time; the exceptions count is not a parameter
		/// and stays at zero.
		/// </summary>
		public ChromeBrowserManagerJobStats(byte totalProcesses, long totalProcessesMemoryUsage, float totalProcessesCpuUsage, byte maxCpuUsageTriggerInstanceCounter, byte maxCpuUsageTriggerTotalCounter, byte countNew, byte countNewUnconfirmed, byte countUnknown, byte countUnknownShutdowns, byte countShutdownsForced, short countCleanedOldUsers, string chromeVersion)
		{
			_timestampUtc = DateTime.UtcNow;
			_totalProcesses = totalProcesses;
			_totalProcessesMemoryUsage = totalProcessesMemoryUsage;
			_totalProcessesCpuUsage = totalProcessesCpuUsage;
			_maxCpuUsageTriggerInstanceCounter = maxCpuUsageTriggerInstanceCounter;
			_maxCpuUsageTriggerTotalCounter = maxCpuUsageTriggerTotalCounter;
			_countNew = countNew;
			_countNewUnconfirmed = countNewUnconfirmed;
			_countUnknown = countUnknown;
			_countUnknownShutdowns = countUnknownShutdowns;
			_countShutdowns = countShutdownsForced;
			_countCleanedOldUsers = countCleanedOldUsers;
			ChromeVersion = chromeVersion;
		}

		/// <summary>
		/// Passes this class's current version and version key to the shared helper, so callers can
		/// get parameters for a chosen layout version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Orders snapshots by timestamp only, so two snapshots with different counts but the same
		/// time compare as zero even though Equals returns false; other must not be null, since its
		/// field is read directly.
		/// </summary>
		public int CompareTo(ChromeBrowserManagerJobStats other)
		{
			return _timestampUtc.CompareTo(other._timestampUtc);
		}

		public override void Write(BinaryWriter writer)
		{
			// The base class record comes first, and Read consumes it in the same position.
			base.Write(writer);

			BinaryFileUtility.WriteDateTime(writer, _timestampUtc);
			writer.Write(_totalProcesses);
			writer.Write(_totalProcessesMemoryUsage);
			writer.Write(_totalProcessesCpuUsage);
			// The total trigger counter is written before the counts and the instance counter is
			// written last, an order that differs from the constructor and the monitor columns;
			// Read depends on this exact sequence.
			writer.Write(_maxCpuUsageTriggerTotalCounter);
			writer.Write(_countNew);
			writer.Write(_countNewUnconfirmed);
			writer.Write(_countUnknown);
			writer.Write(_countUnknownShutdowns);
			writer.Write(_countShutdowns);
			writer.Write(_countExceptions);
			writer.Write(_maxCpuUsageTriggerInstanceCounter);

			// Fields are added in nested version checks, so a version 2 record ends with the short
			// count and a version 3 record also carries the string before the end-of-record
			// marker.
			byte version = Version;
			if (version > 1) {
				writer.Write(_countCleanedOldUsers);
				if (version > 2) {
					BinaryFileUtility.WriteVarString1(writer, _chromeVersion);
				}
			}

			// Closes the record after whatever fields the version allowed; ReadEndOfRecord expects
			// it at that point.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Reads fields in the same order Write emits them; any change to one method must be
			// mirrored in the other.
			BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);
			_totalProcesses = reader.ReadByte();
			_totalProcessesMemoryUsage = reader.ReadInt64();
			_totalProcessesCpuUsage = reader.ReadSingle();
			_maxCpuUsageTriggerTotalCounter = reader.ReadByte();
			_countNew = reader.ReadByte();
			_countNewUnconfirmed = reader.ReadByte();
			_countUnknown = reader.ReadByte();
			_countUnknownShutdowns = reader.ReadByte();
			_countShutdowns = reader.ReadByte();
			_countExceptions = reader.ReadByte();
			_maxCpuUsageTriggerInstanceCounter = reader.ReadByte();

			byte version = Version;
			// Clears the version-dependent fields first, so a version 1 record read into a reused
			// instance does not keep a count or Chrome version from an earlier read.
			_countCleanedOldUsers = 0;
			_chromeVersion = null;
			if (version > 1) {
				_countCleanedOldUsers = reader.ReadInt16();
				if (version > 2) {
					BinaryFileUtility.ReadVarString1(reader, ref _chromeVersion);
				}
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Returns the opening table and one header row; the column order here must match the cell
		/// order in GetMonitorContent, and the format argument is not used.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer
				.Table()
					.Tr()
						.Th("Timestamp (UTC)")
						.Th("Total-Processes")
						.Th("Total-Processes<br/>Memory-Usage")
						.Th("Total-Processes<br/>CPU-Usage")
						.Th("Max-CPU-Usage<br/>Trigger-Instance<br/>Counter")
						.Th("Max-CPU-Usage<br/>Trigger-Total<br/>Counter")
						.Th("Count<br/>New")
						.Th("Count<br/>New<br/>Unconfirmed")
						.Th("Count<br/>Unknown")
						.Th("Count<br/>Unknown<br/>Shutdowns")
						.Th("Count<br/>Shutdowns")
						.Th("Count<br/>Exceptions")
						.Th("Count<br/>Cleaned<br/>Old-Users")
						.Th("Chrome<br/>Version")
						.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// Builds a single row matching the header columns; numbers use the invariant culture, so a
		/// memory total of 1234567 prints as 1,234,567 and a CPU total of 7.5 prints as 7.50.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer
				.Tr()
					.Td().Nobr(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.MonitorHtml)).TdEnd()
					.Td(_totalProcesses, "right")
					.Td(_totalProcessesMemoryUsage.ToString("n0", CultureInfo.InvariantCulture), "right")
					.Td(_totalProcessesCpuUsage.ToString("f2", CultureInfo.InvariantCulture), "right")
					.Td(_maxCpuUsageTriggerInstanceCounter, "right")
					.Td(_maxCpuUsageTriggerTotalCounter, "right")
					.Td(_countNew, "right")
					.Td(_countNewUnconfirmed, "right")
					.Td(_countUnknown, "right")
					.Td(_countUnknownShutdowns, "right")
					.Td(_countShutdowns, "right")
					.Td(_countExceptions, "right")
					.Td(_countCleanedOldUsers, "right")
					.Td(_chromeVersion ?? "&nbsp;")
					.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// Compares the base data and every field including the timestamp; the string comparison
		/// treats two null Chrome versions as equal.
		/// </summary>
		public bool Equals(ChromeBrowserManagerJobStats other)
		{
			bool isEqual = base.Equals(other) &&
					_countExceptions.Equals(other._countExceptions) &&
					_countNew.Equals(other._countNew) &&
					_countNewUnconfirmed.Equals(other._countNewUnconfirmed) &&
					_countUnknown.Equals(other._countUnknown) &&
					_countUnknownShutdowns.Equals(other._countUnknownShutdowns) &&
					_countShutdowns.Equals(other._countShutdowns) &&
					_maxCpuUsageTriggerInstanceCounter.Equals(other._maxCpuUsageTriggerInstanceCounter) &&
					_maxCpuUsageTriggerTotalCounter.Equals(other._maxCpuUsageTriggerTotalCounter) &&
					_totalProcesses.Equals(other._totalProcesses) &&
					_timestampUtc.Equals(other._timestampUtc) &&
					_totalProcessesCpuUsage.Equals(other._totalProcessesCpuUsage) &&
					_totalProcessesMemoryUsage.Equals(other._totalProcessesMemoryUsage) &&
					_countCleanedOldUsers.Equals(other._countCleanedOldUsers) &&
					string.Equals(_chromeVersion, other._chromeVersion);

			return isEqual;
		}
		/// <summary>
		/// Default random ranges used when the parameters dictionary has no entry for the matching
		/// key; the version default is the current layout.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeChromeVersion = new RandomizeParameter(RandomizeChromeVersionKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountCleanedOldUsers = new RandomizeParameter(RandomizeCountCleanedOldUsersKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountExceptions = new RandomizeParameter(RandomizeCountExceptionsKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountNew = new RandomizeParameter(RandomizeCountNewKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountNewUnconfirmed = new RandomizeParameter(RandomizeCountNewUnconfirmedKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountUnknown = new RandomizeParameter(RandomizeCountUnknownKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountUnknownShutdowns = new RandomizeParameter(RandomizeCountUnknownShutdownsKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountShutdownsForced = new RandomizeParameter(RandomizeCountShutdownsForcedKey, 1, 10);
		private static readonly RandomizeParameter RandomizeMaxCpuUsageTriggerInstanceCounter = new RandomizeParameter(RandomizeMaxCpuUsageTriggerInstanceCounterKey, 1, 10);
		private static readonly RandomizeParameter RandomizeMaxCpuUsageTriggerTotalCounter = new RandomizeParameter(RandomizeMaxCpuUsageTriggerTotalCounterKey, 1, 10);
		/// <summary>
		/// The timestamp uses the wider 1 to 100 setting, while every other default uses 1 to 10.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(RandomizeTimestampUtcKey, 1, 100);
		private static readonly RandomizeParameter RandomizeTotalProcesses = new RandomizeParameter(RandomizeTotalProcessesKey, 1, 10);
		private static readonly RandomizeParameter RandomizeTotalProcessesCpuUsage = new RandomizeParameter(RandomizeTotalProcessesCpuUsageKey, 1, 10);
		private static readonly RandomizeParameter RandomizeTotalProcessesMemoryUsage = new RandomizeParameter(RandomizeTotalProcessesMemoryUsageKey, 1, 10);

		/// <summary>
		/// Sets Version first because the later branches read it to decide which fields exist,
		/// mirroring the Read layout so a randomized object can be written and read back.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Most fields are set here regardless of version, matching the fields every record
			// version carries.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_countExceptions = RandomizeUtility.RandomByte(parameters, RandomizeCountExceptions);
			_countNew = RandomizeUtility.RandomByte(parameters, RandomizeCountNew);
			_countNewUnconfirmed = RandomizeUtility.RandomByte(parameters, RandomizeCountNewUnconfirmed);
			_countUnknown = RandomizeUtility.RandomByte(parameters, RandomizeCountUnknown);
			_countUnknownShutdowns = RandomizeUtility.RandomByte(parameters, RandomizeCountUnknownShutdowns);
			_countShutdowns = RandomizeUtility.RandomByte(parameters, RandomizeCountShutdownsForced);
			_maxCpuUsageTriggerInstanceCounter = RandomizeUtility.RandomByte(parameters, RandomizeMaxCpuUsageTriggerInstanceCounter);
			_maxCpuUsageTriggerTotalCounter = RandomizeUtility.RandomByte(parameters, RandomizeMaxCpuUsageTriggerTotalCounter);
			_totalProcesses = RandomizeUtility.RandomByte(parameters, RandomizeTotalProcesses);
			_timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);
			_totalProcessesCpuUsage = RandomizeUtility.RandomFloat(parameters, RandomizeTotalProcessesCpuUsage);
			_totalProcessesMemoryUsage = RandomizeUtility.RandomLong(parameters, RandomizeTotalProcessesMemoryUsage);

			byte version = Version;
			// Cleared before the version checks for the same reason as in Read, so lower versions
			// leave the newer fields at zero and null.
			_countCleanedOldUsers = 0;
			_chromeVersion = null;
			if (version > 1) {
				_countCleanedOldUsers = RandomizeUtility.RandomShort(parameters, RandomizeCountCleanedOldUsers);

				if (version > 2) {
					ChromeVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
							RandomizeUtility.RandomByte(parameters, RandomizeChromeVersion),
							RandomizeUtility.RandomByte(parameters, RandomizeChromeVersion),
							RandomizeUtility.RandomByte(parameters, RandomizeChromeVersion),
							RandomizeUtility.RandomByte(parameters, RandomizeChromeVersion));
				}
			}
		}
	}
}
