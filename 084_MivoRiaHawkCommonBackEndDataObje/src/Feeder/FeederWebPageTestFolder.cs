using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using static System.DateTime;
using System;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Defines a WebPageTest folder, it is associated to an actual folder in the user's account
    /// It's actual tests are the associated FeederTestFolder defined as generic test folder in the database
    /// </summary>
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederWebPageTestFolder : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestFolder>, IName, IKey, IIsActive, IRandomize
    {
        #region "Members"
        private const string ClassName = "FeederWebPageTestFolder";

        public const byte CurrentVersionValue = 2;
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// maximum granularity is one minute interval
        /// </summary>
        public const short MaxGranularity = (short)1440;
        public const short GranularityHourly = (short)24;
        public const short Granularity15Minutes = (short)96;
        public const short Granularity5Minutes = (short)288;

        /// <summary>
        /// This is 86,400,000, the number of milliseconds in one day.
        /// </summary>
        internal static readonly int MsecsInADay = (int)TimeSpan.FromDays(1).TotalMilliseconds;

        short _intervalGranularity = GranularityHourly;
        int _intervalLengthMsec = (int)TimeSpan.FromHours(1).TotalMilliseconds;

        byte _timeZoneId;
        FeederTimeZone _testTimeZone;

        /// <summary>
        /// primary key
        /// </summary>
        [DataMember]
        [CPMember(RndMinValue = 1)]
        public int Id { get; set; }

        /// <summary>
        /// foreign key to a WPT folder registered on the WebPageTest server
        /// the actual folder is a DB registered folder, it was generated with Id 
        /// </summary>
        [DataMember]
        [CPMember(MonitorDisplayOverride = nameof(GetTestFolderAnchorFromId), RndMinValue = 1)]
        public int FolderId { get; set; }

        /// <summary>
        /// Run repetitions
        /// </summary>
        [DataMember]
        [CPMember]
        public byte RunRepetitions { get; set; }

        /// <summary>
        /// Defines the version used to run tests assigned to
        /// this folder.
        /// </summary>
        [DataMember]
        [CPMember]
        public string TestVersion { get; set; }

        /// <summary>
        /// Test's start time
        /// </summary>
        [DataMember]
        [CPMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Test's end time
        /// </summary>
        [DataMember]
        [CPMember]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Test's changing time
        /// </summary>
        [DataMember]
        [CPMember]
        public DateTime ChangeDate { get; set; }

        [DataMember]
        [CPMember(Version = (byte)2)]
        public AvailableWptTestOptionBitFlags TestOptionBitFlags { get; set; }

        /// <summary>
        /// the run interval for runFrequency
        /// </summary>
        [DataMember]
        [CPMember(MonitorDisplayOverride = nameof(GetScheduleGranularityDesc), RndMinValue = 1, RndMaxValue = MaxGranularity, RndHasValuePercentage = 100)]
        public short ScheduleDayIntervalGranularity
        {
            get => _intervalGranularity;
            set
            {
                // An out-of-range value is ignored without any error. The granularity and interval
                // length keep their previous values, which are hourly unless set before.
                if (IsGranularityValid(value))
                {
                    _intervalGranularity = value;
                    // The interval length is 86,400,000 ms divided by the granularity, using
                    // integer division. For example, 96 gives 900,000 ms (15 minutes) and 1440
                    // gives 60,000 ms. A granularity that does not divide the day evenly, such as
                    // 7, gives 12,342,857 ms, so its intervals do not add up to exactly one day.
                    _intervalLengthMsec = MsecsInADay / _intervalGranularity;
                }
            }
        }
        
        /// <summary>
        /// time zone id. See <see cref="TimeZoneInfo"/>
        /// </summary>
        [DataMember]
        [CPMember(MonitorDisplayOverride = nameof(GetTimeZoneDesc))]
        public byte TimeZoneId
        {
            get => _timeZoneId;
            set
            {
                _timeZoneId = value;
                _testTimeZone = null;
            }
        }

        /// <summary>
        /// required by <see cref="IIsActive"/>
        /// </summary>
        [DataMember]
        [CPMember]
        public bool IsActive { get; set; }
        
        /// <summary>
        /// Schedule intervals describes the days ahead with a specified <see cref="ScheduleDayIntervalGranularity"/>
        /// interval index = [0 .. <see cref="ScheduleDayIntervalGranularity"/> * 366]
        /// The intervals are based on the [<see cref="StartTime"/> .. <see cref="EndTime"/>]
        /// </summary>
        [DataMember]
        [CPMember(MonitorDisplayOverride = nameof(GetScheduleIntervalsDesc), RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<FeederWebPageTestScheduleInterval> ListScheduledIntervals { get; set; } = new List<FeederWebPageTestScheduleInterval>();

        /// <summary>
        /// Associated BVTs
        /// </summary>
        [DataMember]
        [CPMember(RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<FeederWebPageTestDevice> ListDevices { get; set; } = new List<FeederWebPageTestDevice>();

        #endregion

        #region "Public Methods"

        public FeederWebPageTestFolder()
        {
            //parameterless ctor required by AutoMember
        }

        public FeederWebPageTestFolder(int id)
        {
            Id = id;
        }
        
        public FeederWebPageTestFolder(Common.DataObjectsEF.WptFolder folder)
        {
            Id = folder.Id;
            // A StatusTypeId of 0 is the only value that marks the folder active.
            IsActive = folder.StatusTypeId == 0;
            FolderId = folder.FolderId;
            // This goes through the validating setter, so an out-of-range stored granularity
            // leaves the folder at its hourly default.
            ScheduleDayIntervalGranularity = folder.ScheduleDayIntervalGranularity;
            // A missing time zone id falls back to the default zone's id.
            TimeZoneId = folder.TimeZoneId ?? FeederTimeZone.DefaultTimeZone.Id;
            TestVersion = folder.Version;
            RunRepetitions = folder.RunRepetitions;
            StartTime = folder.StartTime;
            EndTime = folder.EndTime;
            ChangeDate = folder.ChangeDate;
            TestOptionBitFlags = (AvailableWptTestOptionBitFlags)folder.TestOptionBitFlags;
        }

        public FeederWebPageTestFolder(FeederWebPageTestFolder other) : base(other)
        {
            // The base copy runs first, and then the time zone is copied explicitly, because the
            // cached zone object is held in a separate field.
            TestTimeZone = other.TestTimeZone;
        }

        #endregion

        #region "Utility"

        public override byte CurrentVersion => CurrentVersionValue;
        public override int DictionaryCapacity => 17;

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// The acronym is taken at the current UTC time, so it can change with daylight saving.
        /// </summary>
        public static string GetTimeZoneDesc(byte value) => GetTimeZone(value).GetAcronym(DateTime.UtcNow);

        public static string GetScheduleGranularityDesc(short value)
        {
            if (!IsGranularityValid(value)) return $"not valid ({value})";
            else if (value == GranularityHourly)
            {
                return "1 hour";
            }
            else
            {
                // The length uses the same integer division as the setter. For example, 288 gives
                // 300,000 ms, shown as "5 minute(s)".
                TimeSpan span = TimeSpan.FromMilliseconds(MsecsInADay / value);
                return $"{span.TotalMinutes} minute(s)";
            }
        }

        /// <summary>
        /// Returns a new list of <see cref="FeederWebPageTestScheduleInterval"/> that represents the selected intervals for the specified <paramref name="dayIntervalGranularity"/>
        /// <para>Note that the selected intervals are based on the actual <see cref="ScheduleDayIntervalGranularity"/> set in this folder
        /// therefore we need to make sure that the selected items also adhere to this granularity</para>
        /// </summary>
        /// <param name="dayIntervalGranularity">the current granularity of this folder</param>
        /// <param name="selectedIntervals">the intervals that were selected</param>
        public static List<FeederWebPageTestScheduleInterval> AddScheduleIntervals(short dayIntervalGranularity, short[] selectedIntervals)
        {
            // Entries keep the order of selectedIntervals, and duplicates are kept as they are.
            // That order later decides which interval the scheduling methods pick first.
            List<FeederWebPageTestScheduleInterval> result = new List<FeederWebPageTestScheduleInterval>(selectedIntervals.Length);
            foreach (short interval in selectedIntervals)
            {
                result.Add(new FeederWebPageTestScheduleInterval
                {
                    IntervalIndex = interval,
                    ScheduleDayIntervalGranularity = dayIntervalGranularity
                });
            }
            return result;
        }

        public static string GetScheduleIntervalsDesc(List<FeederWebPageTestScheduleInterval> value) => string.Join(", ", value.Select(v => FeederWebPageTestScheduleInterval.GetScheduleIntervalDesc(v)));

        public static string GetTestFolderAnchorFromId(int value) => MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(FeederTestFolderJob.Instance, value);

        /// <summary>
        /// validates the <paramref name="granularity"/> between [1 ... <see cref="MaxGranularity"/>]
        /// </summary>
        /// <param name="granularity"></param>
        /// <returns><c>TRUE</c> if valid</returns>
        static bool IsGranularityValid(short granularity) => granularity > 0 && granularity <= MaxGranularity;
        public static FeederTimeZone GetTimeZone(byte timeZoneId) => FeederTimeZoneJob.Instance[timeZoneId] ?? FeederTimeZone.DefaultTimeZone;

        #endregion

        #region Read/Write

        /// <summary>
        /// Writes this instance data in binary format
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The base data is written before this class's BSON, and Read must consume the two in
            // the same order.
            JsonObject.WriteBson(this, writer, true, (byte)4);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        public override void Write(IDictionary<string, JsonObject> writer) => SerializationLinker<FeederWebPageTestFolder>.SerializeJson(this, writer, null, false);

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var o = this;
            SerializationLinker<FeederWebPageTestFolder>.DeserializeJson(reader, ref o, null, false);
        }

        #endregion

        #region IEquatable<FeederWebPageTestFolder> Members

        public bool Equals(FeederWebPageTestFolder other) => ObjectUtility.AutoMemberEquals(this, other);

        public object Key => Id;

        public string Name => GetTestFolderAnchorFromId(FolderId);

        #endregion

        #region "IS Data Valid"
        public bool IsDataValid()
        {
            // A folder with no scheduled intervals is invalid, so neither scheduling method will
            // produce a run for it.
            bool dataValid = Id > 0 && FolderId > 0 && IsGranularityValid(ScheduleDayIntervalGranularity) && ListScheduledIntervals.SafeCount() > 0;
            return dataValid;
        }
        #endregion

        /// <summary>
        /// associates an interval with this test folder
        /// </summary>
        /// <param name="item"></param>
        public void AddScheduleInterval(FeederWebPageTestScheduleInterval item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            //all intervals in this test folder inherit the same granularity
            item.ScheduleDayIntervalGranularity = ScheduleDayIntervalGranularity;
            if (ListScheduledIntervals == null) ListScheduledIntervals = new List<FeederWebPageTestScheduleInterval>();
            ListScheduledIntervals.Add(item);
        }

        public void AddDevice(FeederWebPageTestDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            // Duplicates are detected with the device's own equality, and an equal device is not
            // added twice.
            if (!ListDevices.Contains(device)) ListDevices.Add(device);
        }

        /// <summary>
        /// Gets or sets the time zone for this job
        /// The <see cref="TimeZoneId"/> must be set prior to accessing this member
        /// </summary>
        public FeederTimeZone TestTimeZone
        {
            get
            {
                // The resolved zone is cached on first access and falls back to the default zone
                // when the job instance or the id is missing. Setting TimeZoneId clears the
                // cached zone, so the next read resolves the new id.
                if (_testTimeZone == null) _testTimeZone = FeederTimeZoneJob.Instance?[_timeZoneId] ?? FeederTimeZone.DefaultTimeZone;
                return _testTimeZone;
            }
            set
            {
                _testTimeZone = value;
                // This keeps TimeZoneId consistent with the assigned zone, so serialized data
                // carries the same id.
                _timeZoneId = value.Id;
            }
        }

        /// <summary>
        /// the generic test folder registered for <see cref="FolderId"/>
        /// </summary>
        public FeederTestFolder AssociatedTestFolder => FeederTestFolderJob.Instance?[FolderId];

        /// <summary>
        /// resolves the SN profile from the Associated Test Folder
        /// </summary>
        public byte SyntheticNetworkTypeId => AssociatedTestFolder?.SyntheticNetworkTypeId ?? 0;

        /// <summary>
        /// Validates this instance to see if it's ready to run depending on the specified <paramref name="utcTimestamp"/>
        /// </summary>
        /// <param name="utcTimestamp"></param>
        /// <param name="runInterval"></param>
        /// <returns>TRUE if we're ready to run</returns>
        public bool IsReadyForRunning(DateTime utcTimestamp, out (DateTime start, DateTime end) runInterval)
        {
            // The out value is set before the validity check, so a (MinValue, MinValue) window
            // always comes with a false result.
            runInterval = (DateTime.MinValue, DateTime.MinValue);
            // Only data validity is checked here, not IsActive, whereas GetNextRunInterval also
            // requires IsActive.
            if (!IsDataValid()) return false;

            int numIntervals = ListScheduledIntervals.Count;
            // Matching is done on the wall-clock time in the test's time zone, not in UTC.
            DateTime localizedDate = TestTimeZone.ToLocalTime(utcTimestamp);
            DateTime localizedDate00 = localizedDate.Date;

            int i = 0; bool result = false;
            while (i < numIntervals)
            {
                FeederWebPageTestScheduleInterval currInterval = ListScheduledIntervals[i++];
                // IntervalIndex counts interval lengths from local midnight of the test's time
                // zone. With 15-minute intervals, index 37 covers 09:15 up to 09:30 local time.
                DateTime interval = localizedDate00.AddMilliseconds(_intervalLengthMsec * currInterval.IntervalIndex);
                DateTime intervalEnd = interval.AddMilliseconds(_intervalLengthMsec);
                // Negative indices never match. The first matching entry in list order wins, so
                // the order of ListScheduledIntervals decides between overlapping entries.
                if (currInterval.IntervalIndex >= 0 && localizedDate >= interval && localizedDate < intervalEnd)
                {
                    result = true;
                    runInterval = GetUtcDateTimeInterval(localizedDate00, currInterval);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the next run's interval
        /// Looks in the schedule's list of intervals and finds the next interval starting from the current day
        /// </summary>
        /// <param name="utcTimestamp"></param>
        /// <param name="runInterval"></param>
        /// <returns>the next schedule's interval</returns>
        public FeederWebPageTestScheduleInterval GetNextRunInterval(DateTime utcTimestamp, out (DateTime start, DateTime end) runInterval)
        {
            // Inactive or invalid folders and the DateTime.MinValue and MaxValue sentinels give a
            // null interval and a (MinValue, MinValue) window.
            if (!IsDataValid() || !IsActive || utcTimestamp == MinValue || utcTimestamp == MaxValue)
            {
                runInterval = (MinValue, MinValue);
                return null;
            }
            FeederWebPageTestScheduleInterval nextInterval = null;
            DateTime currTestTimeZoneDateTime = TestTimeZone.ToLocalTime(utcTimestamp);
            DateTime currTestTimeZoneDate = currTestTimeZoneDateTime.Date;
            // There are at most two passes, one for the current local day and one for the next
            // day. Each pass takes the first entry in list order whose start is at or after now,
            // not necessarily the earliest one.
            for (int i = 0; i < 2; i++)
            {
                foreach (FeederWebPageTestScheduleInterval dayInterval in ListScheduledIntervals)
                {
                    //find an interval that is after and relative to the current timestamp
                    //in the test's timezone
                    if (dayInterval.IntervalIndex >= 0 && currTestTimeZoneDateTime <= currTestTimeZoneDate.AddMilliseconds(_intervalLengthMsec * dayInterval.IntervalIndex))
                    {
                        nextInterval = dayInterval;
                        break;
                    }
                }
                if (nextInterval == null)
                    //this is the case where currentTime > maxInterval : so we need to go back, it means it's time to update the intervals to the next day
                    //we pick the first interval tomorrow only if there is nothing after the current timestamp
                    currTestTimeZoneDate = currTestTimeZoneDate.AddDays(1d);
                else
                    break;
            }
            runInterval = nextInterval == null ? (MinValue, MinValue) : GetUtcDateTimeInterval(currTestTimeZoneDate, nextInterval);
            return nextInterval;
        }

        /// <summary>
        /// Gets the UTC equivalent of the localized test datetime interval
        /// </summary>
        /// <param name="localizedDayStart"></param>
        /// <param name="interval"></param>
        /// <returns>the start and end values for the test's interval</returns>
        public (DateTime start, DateTime end) GetUtcDateTimeInterval(DateTime localizedDayStart, FeederWebPageTestScheduleInterval interval)
        {
            //The interval's index specifies the offset (in number of intervalLength units) from the local Day Start time (00:00)
            //To convert to UTC the local DayStart is first converted to UTC time and then the interval offset is added to it...
            DateTime dayStartInterval = TestTimeZone.ToUniversalTime(localizedDayStart.AddMilliseconds(_intervalLengthMsec * interval.IntervalIndex));
            // The end is the UTC start plus one interval length, so the window always lasts
            // exactly one interval, even across a daylight-saving change.
            DateTime endDateTime = dayStartInterval.AddMilliseconds(_intervalLengthMsec);
            return (dayStartInterval, endDateTime);
        }
    }
}
