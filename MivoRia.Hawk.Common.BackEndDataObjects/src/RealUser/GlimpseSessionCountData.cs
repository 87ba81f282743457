/*
 * Keeps per-user, per-session counters that cap the page views, waterfalls and sampled page views
 * a real-user session may record. For other monitor types it spaces out activity by keeping an
 * ascending list of timestamps truncated to the minute. Instances are built from a detail or flex
 * record and updated through the Increment methods, which share one lock for their counters.
 * PurgeDictionary drops an instance once IsExpired finds it stale under the static recency and
 * total-age limits registered by AddParameters. Read and Write serialize the state in a layout
 * gated by Version, so the two must change together. Randomize builds test instances under the
 * same version gates, and the Monitor methods render the state as HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using JetBrains.Annotations;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Tracks a per endpoint user's prior data beyond what is in the current glimpse record they are sending to be inserted.
    /// </summary>
    /// <remarks>
    /// These objects will be kept in memory save for the contents being persisted to disk which are only to help with the rollover to the next day.
    /// In the event that the expired records are remaining, the objects will be purged by excess age.
    /// </remarks>
    public class GlimpseSessionCountData : BaseVersionedData, IEquatable<GlimpseSessionCountData>, IKey, IRandomize,
                                           IMonitorContent, IMonitorHeader, IMonitorFooter,
                                           IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContentPivoted
    {
        #region Constructors        
        /// <summary>
        /// Fields keep their declared defaults: a RealUser monitor type, limits of 10000, a session
        /// ID of 0 and no timestamp list.
        /// </summary>
        public GlimpseSessionCountData()
        {
        }

        /// <summary>
        /// Builds tracking state from the first detail record seen for a key. Only RealUser records
        /// get a session ID, a latest timestamp and per-session limits. Every other monitor type
        /// gets an empty timestamp list for IncrementPageViewsByFrequency and keeps session ID 0,
        /// which matches the "-0-" form of KeyString.
        /// </summary>
        public GlimpseSessionCountData(
            GlimpseDetailsRecord record, 
            DateTime utcNow, 
            short? maxPageViewsPerSession, 
            short? maxWaterfallPageViewsPerSession, 
            IPAddress userIpAddress = null,
            short? maxSampledPageViewsPerSession = 10000
            )
        {

            // The initial timestamp anchors the total-age test in IsExpired, so it comes from the
            // caller's clock rather than from the record.
            _initialTimeStampUtc = utcNow;
            _userId = record.UserId;
            MonitorType = record.MonitorType;
            // For other monitor types the latest timestamp stays at its default until an Increment
            // method sets it.
            if (record.IsMonitorTypeRealUser)
            {
                _latestTimeStampUtc = utcNow;
                _sessionId = record.SessionId;
                SetMaxPageViews(maxPageViewsPerSession);
                SetMaxWaterfallPageViews(maxWaterfallPageViewsPerSession);

                // A null argument keeps the field's default of 10000 sampled page views, not the
                // SetMaxPageViews fallback of 25.
                if (maxSampledPageViewsPerSession.HasValue)
                    _maxSampledPageviews = maxSampledPageViewsPerSession.Value;
            }
            else
            {
                // An empty list rather than null lets IncrementPageViewsByFrequency take its
                // ordinary path on the first timestamp.
                ListTimestampsForFrequencyBasedActivity = new List<DateTime>();
            }
            // The IP address is assigned for every monitor type, outside the RealUser branch.
            _userIpAddress = userIpAddress;
        }

        /// <summary>
        /// This constructor sets MonitorType to Flex, leaves the session ID at 0,
        /// and prepares a frequency timestamp list.
        /// </summary>
        public GlimpseSessionCountData(GlimpseFlexRecord record, DateTime utcNow)
        {
            // Flex keys leave the session ID at 0, so KeyString for a flex instance is just the
            // user ID.
            _initialTimeStampUtc = utcNow;
            _userId              = record.UserId;
            MonitorType          = AvailableMonitorType.Flex;

            ListTimestampsForFrequencyBasedActivity = new List<DateTime>();
        }

        /// <summary>
        /// The copy constructor also copies the over-limit flag, the IP address, the sampled
        /// count and the maximum for sampled views.
        /// </summary>
        public GlimpseSessionCountData(GlimpseSessionCountData copyFrom)
        {
            // Version is copied so that Write on the copy produces the same record layout as the
            // source.
            Version = copyFrom.Version;
            _initialTimeStampUtc = copyFrom._initialTimeStampUtc;
            _maxPageViews = copyFrom._maxPageViews;
            _maxWaterfalls = copyFrom._maxWaterfalls;
            _latestTimeStampUtc = copyFrom._latestTimeStampUtc;
            _userId = copyFrom._userId;
            _sessionId = copyFrom._sessionId;
            MonitorType = copyFrom.MonitorType;
            _pageViewCount = copyFrom._pageViewCount;
            _waterfallCount = copyFrom._waterfallCount;
            _isOverLimit = copyFrom._isOverLimit;
            _userIpAddress = copyFrom._userIpAddress;
            _sampledPageViewCount = copyFrom._sampledPageViewCount;
            _maxSampledPageviews = copyFrom._maxSampledPageviews;
            // The list is cloned, so timestamps added to the copy don't appear in the source. The
            // copy also gets its own lock object from the field initializer.
            if (copyFrom.ListTimestampsForFrequencyBasedActivity != null)
            {
                ListTimestampsForFrequencyBasedActivity 
                    = new List<DateTime>(copyFrom.ListTimestampsForFrequencyBasedActivity);
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Name and description of the configuration parameter that AddParameters registers for
        /// MaxRecencyAgeSec.
        /// </summary>
        private const string ParameterSesssionRecencyAgeSecToExpire = "GlimpseSessionMinRecencyAgeSecToExpire";
        private const string ParameterSessionRecencyAgeSecToExpireDescription = "Specifies the seconds before a session times out due to inactivity";
        private const string ParameterSessionTotalAgeSecToExpire = "GlimpseSessionMaxTotalAgeSecToExpire";
        private const string ParameterSessionTotalAgeSecToExpireDescription = "Specifies the secounds from the beginning of a session before it times out";
        /// <summary>
        /// These limits are passed to IntConfigParameter together with the recency callback in
        /// AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterSessionRecencyAgeSecToExpireLimits
                = new ConfigParameterIntegerLimits(1800, 900, 86400); // 1800 = 30 minutes, 900 is 15 minutes and 86400 is one day 

        /// <summary>
        /// Supplies the version byte that Randomize uses to decide which version-gated fields to
        /// fill.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 4);

        /// <summary>
        /// Each key is ClassName plus a member name, for example "GlimpseSessionCountData.Version",
        /// so keys from other classes in the same parameter dictionary don't collide.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeCountTimestampsForFrequencyBasedActivityKey = ClassName + ".CountTimestampsForFrequencyBasedActivity";

        private static readonly RandomizeParameter RandomizeCountTimestampsForFrequencyBasedActivity
                = new RandomizeParameter(RandomizeCountTimestampsForFrequencyBasedActivityKey, 0, 4);

        public const string RandomizeHasUserIPAddressKey = ClassName + ".HasUserIPAddress";
        private static readonly RandomizeParameter RandomizeHasUserIPAddress
                = new BooleanRandomizeParameter(RandomizeHasUserIPAddressKey, 50);

        public const string RandomizeInitialTimeStampKey = ClassName + ".InitialTimeStamp";
        private static readonly RandomizeParameter RandomizeInitialTimeStamp
                = new RandomizeParameter(RandomizeInitialTimeStampKey, 1000, 10000);

        public const string RandomizeIsOverLimitKey = ClassName + ".IsOverLimit";
        private static readonly RandomizeParameter RandomizeIsOverLimit
                = new RandomizeParameter(RandomizeIsOverLimitKey, new long[] { 0, 1 });

        public const string RandomizeLatestTimeStampKey = ClassName + ".LatestTimeStamp";
        private static readonly RandomizeParameter RandomizeLatestTimeStamp
                = new RandomizeParameter(RandomizeLatestTimeStampKey, 1, 1000);

        public const string RandomizeMonitorTypeKey = ClassName + ".MonitorType";
        /// <summary>
        /// The candidate list names RealUser five times out of nine entries. Flex, Ping, HttpGet
        /// and HttpPost each appear once.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMonitorType
                = new RandomizeParameter(RandomizeMonitorTypeKey, 
                                         (byte) AvailableMonitorType.Flex,
                                         (byte) AvailableMonitorType.RealUser, (byte) AvailableMonitorType.RealUser,
                                         (byte) AvailableMonitorType.RealUser, (byte) AvailableMonitorType.RealUser,
                                         (byte) AvailableMonitorType.RealUser,
                                         (byte) AvailableMonitorType.Ping,(byte) AvailableMonitorType.HttpGet,
                                         (byte) AvailableMonitorType.HttpPost);

        public const string RandomizePageViewsCountKey = ClassName + ".PageViewsCount";
        private static readonly RandomizeParameter RandomizePageViewsCount
                = new RandomizeParameter(RandomizePageViewsCountKey, 1, 100);

        public const string RandomizeSessionIdKey = ClassName + ".SessionId";
        private static readonly RandomizeParameter RandomizeSessionId
                = new RandomizeParameter(RandomizeSessionIdKey, 1, 100000);

        public const string RandomizeTimestampForFrequencyBasedActivityKey = ClassName + ".TimestampForFrequencyBasedActivity";
        private static readonly RandomizeParameter RandomizeTimestampForFrequencyBasedActivity
                = new RandomizeParameter(RandomizeTimestampForFrequencyBasedActivityKey, 1, 100);

        public const string RandomizeUserIdKey = ClassName + ".UserId";
        private static readonly RandomizeParameter RandomizeUserId
                = new RandomizeParameter(RandomizeUserIdKey, 1, 100000);

        public const string RandomizeWaterfallsCountKey = ClassName + ".WaterfallsCount";
        private static readonly RandomizeParameter RandomizeWaterfallsCount
                = new RandomizeParameter(RandomizeWaterfallsCountKey, 1, 100);

        /// <summary>
        /// Version of this object's record content.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Prefix for every Randomize key in this class. Renaming it changes every key string.
        /// </summary>
        public const string ClassName = "GlimpseSessionCountData";

        /// <summary>
        /// The three figures work out to 86400, 43200 and 172800 seconds. The first equals
        /// DefaultMaxTotalAgeSec.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterSessionTotalAgeSecToExpireLimits
                = new ConfigParameterIntegerLimits(1800 * 2 * 24, 900 * 2 * 24, 1800 * 4 * 24); // 1800 figures are 30-minute duration figures based on the recency figures
            // 86400 (approx. one day) is the one we're starting with with 43200 (approx half day) as minimum and 172800 (approx. two days) as the maximum

        /// <summary>
        /// Default for <see cref="MaxRecencyAgeSec"/>
        /// </summary>
        private const int DefaultMaxRecencyAgeSec = 1800;

        /// <summary>
        /// Default for <see cref="MaxTotalAgeSec"/>
        /// </summary>
        private const int DefaultMaxTotalAgeSec = 1800 * 2 * 24;

        /// <summary>
        /// Page views allowed per endpoint user over <see cref="DefaultMaxTotalAgeSec"/>.
        /// </summary>
        private const short MaxPageViewsPerDayPerEndpointUser = 1440;
        #endregion

        #region Static Fields
        /// <summary>
        /// Kept in step with MaxRecencyAgeSec by its setter. The default of 30 is what that setter
        /// computes for the default recency of 1800 seconds.
        /// </summary>
        public static short MaxPageViewsPerEndpointUser { get; private set; } = 30;

        /// <summary>
        /// The max age in seconds before a session is considered expired.
        /// </summary>
        public static int MaxRecencyAgeSec
        {
            get { return _maxRecencyAgeSec; }
            set
            {
                // The per-day allowance is scaled by the share of a day that one recency window
                // covers. With 1800 seconds: 1440 * 1800 / 86400 = 30. With 3600 seconds the
                // result is 60. The cast to short truncates any fraction.
                _maxRecencyAgeSec = value;

                // keep the ratio in check
                MaxPageViewsPerEndpointUser
                    = (short) (MaxPageViewsPerDayPerEndpointUser * (_maxRecencyAgeSec / (double) DefaultMaxTotalAgeSec));
            }
        }

        /// <summary>
        /// The max age in seconds before a session is considered expired regardless of recency.
        /// </summary>
        public static int MaxTotalAgeSec
        {
            get { return _maxTotalAgeSec; }
            private set { _maxTotalAgeSec = value; }
        }

        /// <summary>
        /// Both ages are static, so a configuration change alters IsExpired for every instance at
        /// once.
        /// </summary>
        private static int _maxRecencyAgeSec = DefaultMaxRecencyAgeSec;
        private static int _maxTotalAgeSec = DefaultMaxTotalAgeSec;
        #endregion

        #region Instance Fields
        /// <summary>
        /// Defaults to RealUser until a constructor, Read or Randomize sets it. KeyString, KeyTuple
        /// and the monitor output all depend on it.
        /// </summary>
        public AvailableMonitorType MonitorType { get; private set; } = AvailableMonitorType.RealUser;

        /// <summary>
        /// Gets the count of <see cref="ListTimestampsForFrequencyBasedActivity"/>
        /// if it exists, otherwise 0.
        /// </summary>
        public int CountTimestampsForFrequencyBasedActivity { get { return ListTimestampsForFrequencyBasedActivity?.Count ?? 0; } }

        /// <summary>
        /// The first point in time when the session was tracked.
        /// </summary>
        public DateTime InitialTimeStampUtc { get { return _initialTimeStampUtc; } }

        /// <summary>
        /// Indicates that this object has noted a page-view count over the max.
        /// </summary>
        public bool IsOverLimit { get { return _isOverLimit; } }

        /// <summary>
        /// The most recent point in time when the session was tracked.
        /// </summary>
        public DateTime LatestTimeStampUtc { get { return _latestTimeStampUtc; } }

        /// <summary>
        /// A list of timestamps saved per page view whenever <see cref="MonitorType"/> 
        /// is a frequency-based type.
        /// </summary>
        /// <remarks>
        /// This is a sorted list of timestamps in ascending order (oldest first).
        /// </remarks>
        public List<DateTime> ListTimestampsForFrequencyBasedActivity { get; private set; }

        /// <summary>
        /// The user's ID.
        /// </summary>
        public long UserId { get { return _userId; } }

        /// <summary>
        /// Returns the combine UID_SID tuple.
        /// </summary>
        public string KeyString
        {
            get
            {
                // Example: user 42 with RealUser session 7 gives "42-7". User 42 with Ping gives
                // "42-0-Ping". A Flex instance for user 42 gives "42".
                string keyString = UserId.ToString();
                if (MonitorType != AvailableMonitorType.Flex)
                {
                    if (MonitorType == AvailableMonitorType.RealUser)
                        keyString += $"-{_sessionId}";
                    else
                        keyString += $"-0-{MonitorType}";
                }

                return keyString;
            }
        }

        /// <summary>
        /// Builds the key tuple through GlimpseDetailsRecord, so an instance and an incoming record
        /// can be matched on the same user, session and monitor type.
        /// </summary>
        public (long, int, AvailableMonitorType) KeyTuple
        {
            get { return GlimpseDetailsRecord.GetKeyUserSessionMonitorTuple(_userId, _sessionId, MonitorType); }
        }

        /// <summary>
        /// The same tuple as KeyTuple, returned as object for the IKey interface.
        /// </summary>
        public object Key
        {
            get { return KeyTuple; }
        }

        /// <summary>
        /// Number of page view events.
        /// </summary>
        public ushort PageViewCount { get { return _pageViewCount; } }

        /// <summary>
        /// The session's ID.
        /// </summary>
        public int SessionId { get { return _sessionId; } }

        /// <summary>
        /// The most recent user IP address from a page view.
        /// </summary>
        public IPAddress UserIpAddress { get { return _userIpAddress; } }

        /// <summary>
        /// Number of waterfalls.
        /// </summary>
        public ushort WaterfallCount { get { return _waterfallCount; } }

        /// <summary>
        /// The comparison is strict. With a limit of 25, counts 0 to 24 have room, so
        /// IncrementWaterfalls succeeds at most 25 times.
        /// </summary>
        public bool HasWaterfallsRoom => _waterfallCount < _maxWaterfalls;
        #endregion

        #region Fields
        private bool _isOverLimit;
        private DateTime _initialTimeStampUtc;
        private DateTime _latestTimeStampUtc;
        private long _userId;
        private int _sessionId;
        private ushort _pageViewCount;
        private ushort _waterfallCount;
        private IPAddress _userIpAddress;
        private short _sampledPageViewCount;
        /// <summary>
        /// Guards the page-view, sampled and waterfall counters, the over-limit flag, the page-view
        /// limit and the frequency timestamp list in the Increment and Set methods.
        /// </summary>
        private object _lock = new object(); // used to synch access 
        /// <summary>
        /// The defaults of 10000 stay in place until SetMaxPageViews, SetMaxWaterfallPageViews or
        /// the RealUser constructor replaces them.
        /// </summary>
        private short _maxPageViews = 10000;
        private short _maxWaterfalls = 10000;
        private short _maxSampledPageviews = 10000;
        #endregion

        /// <summary>
        /// Registers the recency and total-age settings. The recency callback goes through the
        /// MaxRecencyAgeSec setter, so it also rescales MaxPageViewsPerEndpointUser. The total-age
        /// callback sets MaxTotalAgeSec directly.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter(ParameterSesssionRecencyAgeSecToExpire, ParameterSessionRecencyAgeSecToExpireDescription,
                ParameterSessionRecencyAgeSecToExpireLimits, recency => MaxRecencyAgeSec = recency));
            parameters.Add(new IntConfigParameter(ParameterSessionTotalAgeSecToExpire, ParameterSessionTotalAgeSecToExpireDescription,
                                                  ParameterSessionTotalAgeSecToExpireLimits, total => MaxTotalAgeSec = total));
        }

        /// <summary>
        /// Equals CurrentVersionValue, the highest version that Read and Write handle in their
        /// nested branches.
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// Removes expired instances from the container to avoid overworking, etc.
        /// </summary>
        /// <typeparam name="T"> this should be a string or long as in <see cref="GlimpseDetailsRecord" /> </typeparam>
        /// <param name="sessionData"></param>
        /// <param name="now"></param>
        /// <param name="isSonar"> If it is a sonar-- purge quicker </param>
        /// <returns> the number of elements purged </returns>
        public static int PurgeDictionary<T>(Dictionary<T, GlimpseSessionCountData> sessionData, DateTime now,
                                             bool isSonar)
        {
            // Both isSonar and now apply to every entry. The return value counts the removed
            // entries and is 0 for an empty dictionary.
            int purgeCount = 0;
            var keysToBePurged = new List<T>();
            foreach (var kvp in sessionData.Where(x => x.Value.IsExpired(now, isSonar)))
            {
                purgeCount++;
                keysToBePurged.Add(kvp.Key);
            }

            // Keys are gathered first, so the dictionary is not changed while the Where query is
            // still enumerating it.
            foreach (var key in keysToBePurged)
            {
                sessionData.Remove(key);
            }

            return purgeCount;
        }

        /// <summary>
        /// Reads fields in exactly the order Write emits them, after the base record header. Each
        /// version adds fields inside the previous version's branch: 2 adds the over-limit flag, 3
        /// adds an optional IP address, and 4 adds the monitor type and the timestamp list.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Version is taken after base.Read, which fills the header, and it selects which
            // optional fields follow.
            byte version = Version;

            _initialTimeStampUtc = BinaryFileUtility.ReadDateTime(reader);
            _latestTimeStampUtc = BinaryFileUtility.ReadDateTime(reader);
            _userId = reader.ReadInt64();
            _sessionId = reader.ReadInt32();
            _pageViewCount = reader.ReadUInt16();
            _waterfallCount = reader.ReadUInt16();

            // Optional fields are reset first, so an older record does not keep values left on a
            // reused instance. MonitorType is not reset here, so a record below version 4 keeps
            // the instance's current type, RealUser on a fresh instance.
            _isOverLimit = false;
            _userIpAddress = null;
            ListTimestampsForFrequencyBasedActivity = null;

            if (version > 1)
            {
                _isOverLimit = reader.ReadBoolean();

                if (version > 2)
                {
                    // The IP address is preceded by a presence flag. A false flag leaves the
                    // address null.
                    if (reader.ReadBoolean())
                        BinaryFileUtility.ReadIPAddress(reader, ref _userIpAddress);

                    if (version > 3)
                    {
                        // A count of zero or less leaves the list null, which
                        // CountTimestampsForFrequencyBasedActivity reports as 0.
                        MonitorType = (AvailableMonitorType) reader.ReadByte();
                        int countTimestampsActualizedUtc = reader.ReadInt32();
                        if (0 < countTimestampsActualizedUtc)
                        {
                            ListTimestampsForFrequencyBasedActivity = new List<DateTime>(countTimestampsActualizedUtc);
                            for (int i = 0; i < countTimestampsActualizedUtc; i++)
                            {
                                DateTime actualizedUtc = DateTime.MinValue;
                                BinaryFileUtility.ReadDateTime(reader, ref actualizedUtc);
                                ListTimestampsForFrequencyBasedActivity.Add(actualizedUtc);
                            }
                        }
                    }
                }
            }

            // Consumes the end-of-record marker that Write adds, so the reader is positioned at
            // the next record.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            // Writes the record layout selected by the instance's own Version rather than
            // CurrentVersion. A record read at version 2 is therefore written back without the IP
            // address, monitor type and timestamp fields.
            base.Write(writer);

            byte version = Version;

            BinaryFileUtility.WriteDateTime(writer, _initialTimeStampUtc);
            BinaryFileUtility.WriteDateTime(writer, _latestTimeStampUtc);

            writer.Write(_userId);
            writer.Write(_sessionId);

            writer.Write(_pageViewCount);
            writer.Write(_waterfallCount);

            if (version > 1)
            {
                writer.Write(_isOverLimit);
                if (version > 2)
                {
                    // The presence flag lets Read tell a missing address apart from a stored one.
                    bool hasUserIpAddr = _userIpAddress != null;
                    writer.Write(hasUserIpAddr);
                    if (hasUserIpAddr)
                        BinaryFileUtility.WriteIPAddress(writer, _userIpAddress);
                    if (version > 3)
                    {
                        writer.Write((byte) MonitorType);
                        // A null list is written as a count of 0, which Read turns back into null.
                        int countTimestampsActualizedUtc = ListTimestampsForFrequencyBasedActivity?.Count ?? 0;
                        writer.Write(countTimestampsActualizedUtc);
                        if (0 < countTimestampsActualizedUtc)
                        {
                            for (int i = 0; i < countTimestampsActualizedUtc; i++)
                            {
                                BinaryFileUtility.WriteDateTime(writer, ListTimestampsForFrequencyBasedActivity[i]);
                            }
                        }
                    }
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Compares the persisted and displayed state. The page-view limits and the sampled count
        /// are not part of the comparison.
        /// </summary>
        public bool Equals(GlimpseSessionCountData other)
        {
            // IP addresses are compared by their string form, and two nulls count as equal. The
            // list comparison runs only when both counts are equal and nonzero, so neither list
            // can be null at that point.
            return Version.Equals(other.Version)
                   && _initialTimeStampUtc.Equals(other._initialTimeStampUtc)
                   && _isOverLimit.Equals(other._isOverLimit)
                   && _latestTimeStampUtc.Equals(other._latestTimeStampUtc)
                   && _userId.Equals(other._userId)
                   && _sessionId.Equals(other._sessionId)
                   && string.Equals(_userIpAddress?.ToString(), other._userIpAddress?.ToString())
                   && MonitorType.Equals(other.MonitorType)
                   && _pageViewCount.Equals(other._pageViewCount)
                   && _waterfallCount.Equals(other._waterfallCount)
                   && CountTimestampsForFrequencyBasedActivity.Equals(other.CountTimestampsForFrequencyBasedActivity)
                   && (0 == CountTimestampsForFrequencyBasedActivity || ListTimestampsForFrequencyBasedActivity.SequenceEqual(other.ListTimestampsForFrequencyBasedActivity))
                ;
        }

        /// <summary>
        /// Fills the instance with random values that obey the same version gates as Read and
        /// Write. A randomized object can therefore round-trip through Write and Read and compare
        /// equal.
        /// </summary>
        public void Randomize(
            IDictionary<string, RandomizeParameter> parameters
            )
        {
            // Everything below branches on this version, just as Read and Write do.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            byte declaredVersion = Version;

            _initialTimeStampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeInitialTimeStamp);
            _latestTimeStampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLatestTimeStamp);

            _userId = RandomizeUtility.RandomLong(parameters, RandomizeUserId);
            _sessionId = RandomizeUtility.RandomInt(parameters, RandomizeSessionId);

            _pageViewCount = RandomizeUtility.RandomUShort(parameters, RandomizePageViewsCount);
            _waterfallCount = RandomizeUtility.RandomUShort(parameters, RandomizeWaterfallsCount);

            // Version-gated fields are cleared first, so a low random version leaves them at the
            // same values Read would produce.
            _isOverLimit = false;
            ListTimestampsForFrequencyBasedActivity = null;
            MonitorType = AvailableMonitorType.RealUser;
            _userIpAddress = null;

            // Drawn counts run from 1 to 100, so clamping happens only after SetMaxPageViews has
            // lowered the limit below 100. Example: with a limit of 25, a draw of 60 becomes 25
            // with the over-limit flag set when the version is above 1.
            if (_pageViewCount > _maxPageViews)
            {
                if (declaredVersion > 1)
                    _isOverLimit = true;

                _pageViewCount = (ushort) _maxPageViews;
            }
            else if (_pageViewCount == _maxPageViews)
            {
                if (declaredVersion > 1)
                    _isOverLimit = RandomizeUtility.RandomBoolean(parameters, RandomizeIsOverLimit);
            }

            // The IP address is included only from version 3 on, matching the Write layout.
            if (declaredVersion > 2)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserIPAddress))
                    _userIpAddress = RandomizeUtility.RandomIPAddress();

                if (declaredVersion > 3)
                {
                    // The monitor type exists only from version 4 on.
                    MonitorType = (AvailableMonitorType) RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);
                    // Non-RealUser instances get session 0 and no over-limit flag, matching what
                    // the frequency-based constructors produce.
                    if (MonitorType != AvailableMonitorType.RealUser)
                    {
                        _isOverLimit = false;
                        _sessionId = 0;
                        int countTimestamps = RandomizeUtility.RandomInt(parameters, RandomizeCountTimestampsForFrequencyBasedActivity);
                        if (0 < countTimestamps)
                        {
                            ListTimestampsForFrequencyBasedActivity = new List<DateTime>(countTimestamps);
                            // minute truncated for sampling activity against a frequency-based synth
                            for (int i = 0; i < countTimestamps; i++)
                            {
                                ListTimestampsForFrequencyBasedActivity.Add(
                                    RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampForFrequencyBasedActivity)
                                                    .TruncateToMinute());
                            }
                            // Sorting restores the ascending order that
                            // IncrementPageViewsByFrequency relies on when it scans backwards.
                            ListTimestampsForFrequencyBasedActivity.Sort();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits one key/value table row per field. Flex shows as "FLEX" and other types show their
        /// acronym.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter
                .TableKeyValueRecord("User-ID", _userId)
                .TableKeyValueRecord("Session-ID", _sessionId)
                .TableKeyValueRecord("Monitor-Type", MonitorType==AvailableMonitorType.Flex?"FLEX":MonitorType.GetMonitorTypeAcronym())
                .TableKeyValueRecord("Page-Views", _pageViewCount)
                .TableKeyValueRecord("Waterfalls", _waterfallCount)
                .TableKeyValueRecord("Is-Over-Limit", _isOverLimit ? "Y" : "N")
                .TableKeyValueRecord("Initial-Timestamp (UTC)", _initialTimeStampUtc)
                .TableKeyValueRecord("Latest-Timestamp (UTC)", _latestTimeStampUtc)
                ;
            // When frequency timestamps exist, they are shown in a nested table inside a single
            // row, one timestamp per inner row.
            int countTimestampsActualizedUtc = CountTimestampsForFrequencyBasedActivity;
            if (0 < countTimestampsActualizedUtc)
            {
                htmlWriter
                    .Tr().Td($"Timestamps-For-Frequency-Based-Activity ({countTimestampsActualizedUtc})").Td().Table();
                for (int i = 0; i < countTimestampsActualizedUtc; i++)
                    htmlWriter.Tr().Td(ListTimestampsForFrequencyBasedActivity[i].GetString(DateTimeUtility.Format.Compact_MillisecondsFirst)).TrEnd();
                htmlWriter.TableEnd().TdEnd().TrEnd();
            }
            // The IP row appears only when an address is known, so it is absent for versions below
            // 3 and for anonymous sessions.
            if (_userIpAddress != null)
                htmlWriter.TableKeyValueRecord("User-IP-Address", _userIpAddress);

            return htmlWriter.ToString();
        }

        /// <summary>
        /// One table row per instance. The cells must stay in the same order as the header cells
        /// from GetMonitorHeaderPivoted.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();

            int countTimestampsActualizedUtc = CountTimestampsForFrequencyBasedActivity;
            // An empty timestamp count is shown as a non-breaking space so the cell still renders.
            htmlWriter
                .Tr()
                .Td(_userId)
                .Td(_sessionId)
                .Td(MonitorType == AvailableMonitorType.Flex ? "FLEX" : MonitorType.GetMonitorTypeAcronym())
                .Td(_pageViewCount)
                .Td(_waterfallCount)
                .Td(_initialTimeStampUtc)
                .Td(_latestTimeStampUtc)
                .Td(0 < countTimestampsActualizedUtc ? countTimestampsActualizedUtc.ToString() : "&nbsp;")
                .Td(_isOverLimit ? "Y" : "N")
                .TrEnd();

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Opens the table and writes the nine column headings that GetMonitorContentPivoted fills
        /// in order.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();

            htmlWriter
                .Table().Tr()
                .Th("User-ID")
                .Th("Session-ID")
                .Th("Monitor-Type")
                .Th("Page-Views")
                .Th("Waterfalls")
                .Th("Initial<br/>Timestamp (UTC)")
                .Th("Latest<br/>Timestamp (UTC)")
                .Th("Count-Timestamps<br/>Freq-Based-Activity")
                .Th("Is-Over-Limit")
                .TrEnd();

            return htmlWriter.ToString();
        }

        /// <summary>
        /// See if this object has expired given its time of observance.
        /// </summary>
        /// <param name="now"> The time of observance. </param>
        /// <param name="isSonar"> If it is a sonar-- purge quicker </param>
        /// <returns></returns>
        /// <remarks>
        /// Generally, you run this check after incrementing page-views.
        /// </remarks>
        public bool IsExpired(DateTime now, bool isSonar)
        {
            // Either test alone expires the instance. Example with 1800 and 86400 seconds: latest
            // activity at 10:00 and now 10:30 gives a cutoff of 10:00, and 10:00 <= 10:00 expires
            // the instance. For sonar, the initial timestamp is also held to the recency age, so a
            // session that began at 09:00 expires at 09:30 even if it is still active.
            return (_latestTimeStampUtc <= now.AddSeconds(-_maxRecencyAgeSec))
                   || (_initialTimeStampUtc <= now.AddSeconds(-(isSonar ? _maxRecencyAgeSec : _maxTotalAgeSec)));
        }

        /// <summary>
        /// This check has a side effect. It sets the over-limit flag when a new page view arrives
        /// with the count already at the limit. Once the flag is set, every later call returns
        /// false until SetMaxPageViews raises the limit. Example with a limit of 25: count 25 and a
        /// new page view sets the flag and returns false, while count 25 and a repeat record
        /// returns true.
        /// </summary>
        public bool HasPageViewsRoom([NotNull] GlimpseDetailsRecord record)
        {
            bool hasPageViewsRoom = !_isOverLimit;
            if (hasPageViewsRoom && _pageViewCount == _maxPageViews && record.IsNewPageView)
            {
                _isOverLimit = true;
                hasPageViewsRoom = false;
            }

            return hasPageViewsRoom;
        }

        /// <summary>
        /// A null limit falls back to 25 waterfalls. Lowering the limit below the current count
        /// just makes HasWaterfallsRoom false.
        /// </summary>
        public void SetMaxWaterfallPageViews(short? maxWaterfallPageViews)
        {
            _maxWaterfalls = (maxWaterfallPageViews ?? 25);
        }

        /// <summary>
        /// A null limit falls back to 25.
        /// </summary>
        public void SetMaxPageViews(short? maxPageViews)
        {
            short maxPV = maxPageViews ?? 25;
            lock (_lock)
            {
                // Only a higher limit clears the over-limit flag. Example: a limit of 25 with the
                // flag set, raised to 30, clears the flag. Lowering it to 20 keeps the flag.
                if (maxPV > _maxPageViews)
                    _isOverLimit = false;
                _maxPageViews = maxPV;
            }
        }

        /// <summary>
        /// Increments the page-view count and sets the latest timestamp.
        /// </summary>
        /// <param name="timestampUtc"></param>
        /// <param name="record"></param>
        /// <returns>
        /// True if there was still page-view room left OR the timestamp is a later one.
        /// </returns>
        public bool IncrementPageViews(DateTime timestampUtc, [NotNull] GlimpseDetailsRecord record)
        {
            // The room check and the counter update share one lock, so two threads can't both take
            // the last free page view.
            lock (_lock)
            {
                if (!HasPageViewsRoom(record))
                {
                    return false;
                }

                // A repeat record at the limit sets the flag but still succeeds and refreshes the
                // timestamp. Example with a limit of 2 and a count of 2: a repeat returns true and
                // sets the flag, and the next call of any kind returns false.
                if (record.IsNewPageView)
                {
                    _pageViewCount++;
                }
                else if (_pageViewCount == _maxPageViews)
                {
                    _isOverLimit = true;
                }
            }

            // The latest timestamp is refreshed only on success, which keeps the session alive in
            // IsExpired.
            _latestTimeStampUtc = timestampUtc;

            return true;
        }

        /// <summary>
        /// Returns true if the record has new page view.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool IncrementSampledPageViews([NotNull] GlimpseDetailsRecord record)
        {
            // Records that are not new page views are always accepted and never counted.
            if (!record.IsNewPageView)
                return true;

            lock (_lock)
            {
                // With the default limit of 10000, the first 10000 new page views return true and
                // every later one returns false.
                if (_sampledPageViewCount >= _maxSampledPageviews)
                    return false;

                _sampledPageViewCount++;
            }

            return true;
        }

        /// <summary>
        /// Instead of incrementing the session count, this is used for tracking silhouette synthetic monitor runs
        /// that are run every X seconds.
        /// </summary>
        /// <param name="timestampUtc"></param>
        /// <param name="isInstantaneousTest">Sets the frequency to 60 seconds</param>
        /// <param name="freqSecOverride"> Overrides the other settings, if set, with this value </param>
        /// <returns></returns>
        public bool IncrementPageViewsByFrequency(DateTime timestampUtc, bool isInstantaneousTest = false, int? freqSecOverride = null)
        {
            // The spacing comes from the override if one is given, else 60 seconds for an
            // instantaneous test, else the recency age. The recency age is 1800 seconds by
            // default.
            int freqSec = freqSecOverride
                                 ?? (isInstantaneousTest ? 60 : _maxRecencyAgeSec);
            // Spacings of a minute or more compare minute-truncated times, so 10:00:45 is checked
            // as 10:00.
            DateTime checkTimestampUtc
                = (60 <= freqSec)
                  ? timestampUtc.TruncateToMinute()
                  : timestampUtc;

            lock (_lock)
            {
                // The list is kept in ascending order. The scan looks backwards for the latest
                // stored timestamp at or before the incoming time.
                int ofAll = CountTimestampsForFrequencyBasedActivity;
                if (0 < ofAll)
                {
                    DateTime peerUtc = DateTime.MinValue;
                    DateTime timestampActualizedUtc;

                    int ofNow = ofAll - 1;
                    for (; ofNow >= 0; ofNow--)
                    {
                        timestampActualizedUtc = ListTimestampsForFrequencyBasedActivity[ofNow];
                        if (timestampActualizedUtc <= timestampUtc)
                        {
                            peerUtc = timestampActualizedUtc;
                            break;
                        }
                    }
                    // A peer was found, so the new time is tested against that earlier neighbour.
                    // Example with 1800 seconds and 10:00 stored: 10:20:30 truncates to 10:20,
                    // which is 1200 seconds later and is refused. 10:31:10 truncates to 10:31,
                    // which is 1860 seconds later and is added.
                    if (0 <= ofNow)
                    {
                        double totalSeconds = (checkTimestampUtc - peerUtc).TotalSeconds;
                        // The zero test also rejects an exact duplicate when the spacing is zero
                        // or negative, which only an override can give.
                        if ((0d == totalSeconds) || (totalSeconds < freqSec))
                            return false;
                        // Inserting right after the peer keeps the list ascending.
                        if ((ofNow == (ofAll - 1)))
                            ListTimestampsForFrequencyBasedActivity.Add(checkTimestampUtc);
                        else
                            ListTimestampsForFrequencyBasedActivity.Insert((ofNow + 1), checkTimestampUtc);
                    }
                    else
                    {
                        // Every stored timestamp is later than the incoming one, so the gap to the
                        // earliest entry decides. If it is wide enough, the new time goes first.
                        peerUtc = ListTimestampsForFrequencyBasedActivity[0];
                        if (((peerUtc - checkTimestampUtc).TotalSeconds) < freqSec)
                            return false;

                        ListTimestampsForFrequencyBasedActivity.Insert(0, checkTimestampUtc);
                    }
                }
                else
                {
                    // A missing or empty list starts fresh, and the first timestamp is always
                    // accepted.
                    ListTimestampsForFrequencyBasedActivity = new List<DateTime>();
                    ListTimestampsForFrequencyBasedActivity.Add(checkTimestampUtc);
                }
            
                // Only accepted timestamps count as page views. This path does not check or set
                // the over-limit flag.
                _pageViewCount++;
            }

            // Rejected calls return early and leave the latest timestamp unchanged.
            _latestTimeStampUtc = timestampUtc;

            return true;
        }

        /// <summary>
        /// The latest timestamp is refreshed before the room check. A refused waterfall still keeps
        /// the session from expiring by recency.
        /// </summary>
        public bool IncrementWaterfalls(DateTime utcNow)
        {
            _latestTimeStampUtc = utcNow;
            lock (_lock)
            {
                if (!HasWaterfallsRoom)
                    return false;

                _waterfallCount++;
            }

            return true;
        }

    }
}
