/*
 * Holds one scheduled web page test folder: its ids, devices, time zone and a set of day
 * intervals, built from a database row, copied, randomized or serialized through the base class
 * and BSON/JSON linkers. The day is split into ScheduleDayIntervalGranularity equal slots, and the
 * slot length in milliseconds is cached whenever the granularity is set. Each scheduled interval
 * names a slot by its index. IsReadyForRunning and GetNextRunInterval first require IsDataValid to
 * pass. They then convert a UTC moment into the folder's local time, measure slots from local
 * midnight, and pass the chosen slot to GetUtcDateTimeInterval to get UTC bounds.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Text.Json;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core;
using ProtoBuf;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[DataContract]
	[CPDataContract(AllowByteKeySerialization = false)]
	public class FeederWebPageTestFolder : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestFolder>, IName, IKey, IIsActive, IRandomize
	{
		private const string ClassName = "FeederWebPageTestFolder";
		public const byte CurrentVersionValue = 2;

		public const string RandomizeVersionKey = "FeederWebPageTestFolder.Version";
		/// <summary>
		/// Granularities count equal slots per day; 1440 gives 86,400,000 / 1440 = 60,000 ms,
		/// one-minute slots, the finest accepted.
		/// </summary>
		public const short MaxGranularity = 1440;
		public const short GranularityHourly = 24;
		public const short Granularity15Minutes = 96;
		public const short Granularity5Minutes = 288;
		internal static readonly int MsecsInADay = (int)TimeSpan.FromDays(1).TotalMilliseconds;

		[CPMember(RndMinValue = 1)]
		[DataMember]
		public int Id { get; set; }

		[CPMember(MonitorDisplayOverride = "GetTestFolderAnchorFromId", RndMinValue = 1)]
		[DataMember]
		public int FolderId { get; set; }

		/// <summary>
		/// Gets or sets the web page test folder repetitions.
		/// </summary>
		/// <value>
		/// The repetitions.
		/// </value>
		[CPMember]
		[DataMember]
		public byte RunRepetitions { get; set; }

		[CPMember]
		[DataMember]
		public string TestVersion { get; set; }

		[CPMember]
		[DataMember]
		public DateTime StartTime { get; set; }

		[CPMember]
		[DataMember]
		public DateTime? EndTime { get; set; }

		[CPMember]
		[DataMember]
		public DateTime ChangeDate { get; set; }

		[CPMember(Version = 2)]
		[DataMember]
		public AvailableWptTestOptionBitFlags TestOptionBitFlags { get; set; }

		/// <summary>
		/// These two fields change together only through the ScheduleDayIntervalGranularity setter;
		/// their defaults agree, 24 slots of 3,600,000 ms.
		/// </summary>
		private short _intervalGranularity = GranularityHourly;
		private int _intervalLengthMsec = (int)TimeSpan.FromHours(1).TotalMilliseconds;

		[CPMember(MonitorDisplayOverride = "GetScheduleGranularityDesc", RndMinValue = 1, RndMaxValue = MaxGranularity, RndHasValuePercentage = 100)]
		[DataMember]
		public short ScheduleDayIntervalGranularity
		{
			get => _intervalGranularity;
			// Values outside 1..1440 are dropped silently, keeping the previous granularity and
			// length. Integer division truncates: 96 gives 900,000 ms, but 7 gives 12,342,857 ms,
			// so seven slots end one millisecond before midnight.
			set
			{
				if (IsGranularityValid(value))
				{
					_intervalGranularity = value;
					_intervalLengthMsec = MsecsInADay / _intervalGranularity;
				}
			}
		}

		[CPMember(MonitorDisplayOverride = "GetScheduleIntervalsDesc", RndHasValuePercentage = 100)]
		[AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		[DataMember]
		public List<FeederWebPageTestScheduleInterval> ListScheduledIntervals { get; set; } = new List<FeederWebPageTestScheduleInterval>();

		private byte _timeZoneId;
		private FeederTimeZone _testTimeZone;

		[CPMember(MonitorDisplayOverride = "GetTimeZoneDesc")]
		[DataMember]
		public byte TimeZoneId
		{
			get => _timeZoneId;
			// Clearing the cached zone makes TestTimeZone resolve the new id on its next read.
			set
			{
				_timeZoneId = value;
				_testTimeZone = null;
			}
		}

		[CPMember(RndHasValuePercentage = 100)]
		[AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		[DataMember]
		public List<FeederWebPageTestDevice> ListDevices { get; set; } = new List<FeederWebPageTestDevice>();

		[CPMember]
		[DataMember]
		public bool IsActive { get; set; }

		public FeederTimeZone TestTimeZone
		{
			get
			{
				// Resolved lazily and cached. It falls back to the default zone when the time zone
				// job is not available or has no entry for the id.
				if (_testTimeZone is null)
				{
					_testTimeZone = FeederTimeZoneJob.Instance?[_timeZoneId] ?? FeederTimeZone.DefaultTimeZone;
				}

				return _testTimeZone;
			}
			// Sets the cache and the id together so they cannot disagree.
			set
			{
				_testTimeZone = value;
				_timeZoneId = value.Id;
			}
		}

		/// <summary>
		/// Zero when the folder job or the associated folder cannot be found.
		/// </summary>
		public byte SyntheticNetworkTypeId =>
			 AssociatedTestFolder?.SyntheticNetworkTypeId ?? (byte)0;
		public override byte CurrentVersion => CurrentVersionValue;
		public override int DictionaryCapacity => 17;

		public object Key => Id;

		public string Name => GetTestFolderAnchorFromId(FolderId);
		public FeederTestFolder AssociatedTestFolder => FeederTestFolderJob.Instance?[FolderId];

		public FeederWebPageTestFolder()
		{

		}

		public FeederWebPageTestFolder(int id) => Id = id;

		/// <summary>A row of the wpt_folder table (as in 084's copy); StatusTypeId 0 alone marks it active.</summary>
		public FeederWebPageTestFolder(MivoRia.Hawk.Common.DataObjectsEF.WptFolder folder)
		{
			Id = folder.Id;
			IsActive = folder.StatusTypeId == 0;
			FolderId = folder.FolderId;
			// The setter ignores an out-of-range row value, which leaves the hourly default in
			// place; a null zone id becomes the default zone's id.
			ScheduleDayIntervalGranularity = folder.ScheduleDayIntervalGranularity;
			TimeZoneId = folder.TimeZoneId ?? FeederTimeZone.DefaultTimeZone.Id;
			TestVersion = folder.Version;
			RunRepetitions = folder.RunRepetitions;
			StartTime = folder.StartTime;
			EndTime = folder.EndTime;
			ChangeDate = folder.ChangeDate;
			TestOptionBitFlags = (AvailableWptTestOptionBitFlags)folder.TestOptionBitFlags;
		}

		/// <summary>
		/// After the base copy, assigning TestTimeZone carries over both the resolved zone and its
		/// id from the source.
		/// </summary>
		public FeederWebPageTestFolder(FeederWebPageTestFolder other) : base(other) => TestTimeZone = other.TestTimeZone;

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		public static string GetTimeZoneDesc(byte value) => GetTimeZone(value).GetAcronym(DateTime.UtcNow);

		public static string GetScheduleGranularityDesc(short value)
		{
			if (!IsGranularityValid(value))
			{
				return $"not valid ({value})";
			}

			if (value == GranularityHourly)
			{
				return "1 hour";
			}

			// For 96 this yields 900,000 ms, shown as "15 minute(s)"; 24 is special-cased to read
			// "1 hour" instead of "60 minute(s)".
			var timespan = TimeSpan.FromMilliseconds(MsecsInADay / value);
			return $"{timespan.TotalMinutes} minute(s)";
		}

		/// <summary>
		/// Creates one interval per selected index, each stamped with the given granularity;
		/// duplicate and negative indexes are kept as given.
		/// </summary>
		public static List<FeederWebPageTestScheduleInterval> AddScheduleIntervals(short dayIntervalGranularity, short[] selectedIntervals)
		{
			var list = new List<FeederWebPageTestScheduleInterval>(selectedIntervals.Length);
			foreach (var intvIdx in selectedIntervals)
			{
				list.Add(new FeederWebPageTestScheduleInterval { IntervalIndex = intvIdx, ScheduleDayIntervalGranularity = dayIntervalGranularity });
			}

			return list;
		}

		public static string GetScheduleIntervalsDesc(List<FeederWebPageTestScheduleInterval> value) => string.Join(", ", value.Select(v => FeederWebPageTestScheduleInterval.GetScheduleIntervalDesc(v)));

		public static string GetTestFolderAnchorFromId(int value) => MonitorQuerySingleton.GetMonitorAnchor(FeederTestFolderJob.Instance, value);

		private static bool IsGranularityValid(short granularity) => granularity > 0 && MaxGranularity >= granularity;

		public static FeederTimeZone GetTimeZone(byte timeZoneId) => FeederTimeZoneJob.Instance[timeZoneId] ?? FeederTimeZone.DefaultTimeZone;

		public override void Write(BinaryWriter writer)
		{
			// Base fields are written before the BSON body, and Read consumes them in the same
			// order, so the two methods must change together.
			base.Write(writer);

			JsonObject.WriteBson(this, writer, true, 4);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			JsonObject.ReadBson(this, reader, true);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			SerializationLinker<FeederWebPageTestFolder>.SerializeJson(this, writer);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var data = this;
			SerializationLinker<FeederWebPageTestFolder>.DeserializeJson(reader, ref data);
		}

		public bool Equals(FeederWebPageTestFolder other) => this.AutoMemberEquals(other);

		public void AddScheduleInterval(FeederWebPageTestScheduleInterval item)
		{
			if (item is null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			// The caller's item is changed in place to take this folder's granularity, so its
			// index is read against this folder's slot length.
			item.ScheduleDayIntervalGranularity = ScheduleDayIntervalGranularity;
			if (ListScheduledIntervals is null)
			{
				ListScheduledIntervals = new();
			}

			ListScheduledIntervals.Add(item);
		}

		public void AddDevice(FeederWebPageTestDevice device)
		{
			if (device is null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// Whether a device is a duplicate is decided by the device type's Equals, through
			// List.Contains.
			if (!ListDevices.Contains(device))
			{
				ListDevices.Add(device);
			}
		}

		/// <summary>
		/// For now, we are performing only a preliminary check and return if 
		/// schedule intervals list contains data.
		/// </summary>
		public bool IsDataValid()
		{
			// Only the shape is checked: positive ids, a granularity in range and at least one
			// interval. The interval indexes themselves are not checked here.
			var valid = Id > 0 && FolderId > 0 && IsGranularityValid(ScheduleDayIntervalGranularity) 
				&& ListScheduledIntervals.SafeCount() > 0;

			return valid;
		}

		/// <summary>
		/// For input UTC date time, function determines if this folder contains a day interval which covers
		/// Input timestamp. It also returns starting and ending UTC dates for this day interval.
		/// </summary>
		/// <param name="utcTimestamp"></param>
		/// <param name="runInterval"></param>
		public bool IsReadyForRunning(DateTime utcTimestamp, out (DateTime startDate, DateTime endDate) runInterval)
		{
			// Both ends stay MinValue whenever false is returned.
			runInterval = (DateTime.MinValue, DateTime.MinValue);

			if (!IsDataValid())
			{
				return false;
			}

			var count = ListScheduledIntervals.Count;
			var localTimestamp = TestTimeZone.ToLocalTime(utcTimestamp);
			// Slots are counted from local midnight, not UTC midnight.
			var dayStart = localTimestamp.Date;
			var i = 0;
			var found = false;

			// Intervals are tried in list order, and the first whose [start, end) holds the time
			// wins. With 96 slots, a local time of 10:20 matches index 41, which spans 10:15 to
			// 10:30. IsActive is not consulted here.
			while (i < count)
			{
				var interval = ListScheduledIntervals[i++];
				var startDate = dayStart.AddMilliseconds(_intervalLengthMsec * interval.IntervalIndex);
				var endDate = startDate.AddMilliseconds(_intervalLengthMsec);
				if (interval.IntervalIndex >= 0 && localTimestamp >= startDate && localTimestamp < endDate)
				{
					found = true;
					runInterval = GetUtcDateTimeInterval(dayStart, interval);
					break;
				}
			}

			return found;
		}

		public FeederWebPageTestScheduleInterval GetNextRunInterval(DateTime utcTimestamp, out (DateTime startUTC, DateTime endUTC) runInterval)
		{
			// Inactive or invalid folders and the MinValue/MaxValue timestamps all return null
			// with a MinValue pair.
			if (!IsDataValid() || !IsActive || utcTimestamp == DateTime.MinValue || utcTimestamp == DateTime.MaxValue)
			{
				runInterval = (DateTime.MinValue, DateTime.MinValue);
				return null;
			}

			FeederWebPageTestScheduleInterval runInterval2 = null;
			var localTimestamp = TestTimeZone.ToLocalTime(utcTimestamp);
			var dayStart = localTimestamp.Date;
			// Searches today, then tomorrow. On each day the chosen interval is the first one in
			// list order whose start is at or after the local time, which is not necessarily the
			// earliest; a slot starting exactly now counts. With hourly slots [2, 9] and a local
			// time of 10:30, nothing matches today, so tomorrow's 02:00 slot is returned.
			for (var d = 0; d < 2; d++)
			{
				foreach (var interval in ListScheduledIntervals)
				{
					if (interval.IntervalIndex >= 0 && localTimestamp <= dayStart.AddMilliseconds(_intervalLengthMsec * interval.IntervalIndex))
					{
						runInterval2 = interval;
						break;
					}
				}

				// Breaking before AddDays leaves dayStart on the matching day, which
				// GetUtcDateTimeInterval below relies on.
				if (runInterval2 is not null)
				{
					break;
				}

				dayStart = dayStart.AddDays(1);
			}

			runInterval = runInterval2 is null ? (DateTime.MinValue, DateTime.MinValue) : GetUtcDateTimeInterval(dayStart, runInterval2);
			return runInterval2;
		}

		public (DateTime startUTC, DateTime endUTC) GetUtcDateTimeInterval(DateTime localizedDayStart, FeederWebPageTestScheduleInterval interval)
		{
			// The local start is local midnight plus index times slot length; for example, index 9
			// with hourly slots is 09:00 local.
			var utcStart = TestTimeZone.ToUniversalTime(localizedDayStart.AddMilliseconds(_intervalLengthMsec * interval.IntervalIndex));

			// The end is added after the conversion to UTC, so the interval always spans exactly
			// one slot length in UTC, even across a daylight-saving change.
			var utcEnd = utcStart.AddMilliseconds(_intervalLengthMsec);
			return (utcStart, utcEnd);
		}
	}
}
