using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>Data for one user glimpse session.</summary>
  public class GlimpseSessionCountData : BaseVersionedData, IEquatable<GlimpseSessionCountData>, IKey, IRandomize, IMonitorContent, IMonitorHeader, IMonitorFooter, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContentPivoted
  {
    /// <summary>The name of this structured data class.</summary>
    public const string ClassName = "GlimpseSessionCountData";

    /// <summary>
    /// The value of the latest version for this structured data class.
    /// All previous versions must have an explicit case in each define function
    /// and any pre-existing case logic must be modified to include the change to this data class version.
    /// </summary>
    public const byte CurrentVersionValue = 4;

    /// <summary>The key for the version, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeVersionKey = $"{ClassName}.Version";
    /// <summary>The key for the CountTimestampsForFrequencyBasedActivity, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeCountTimestampsForFrequencyBasedActivityKey = $"{ClassName}.CountTimestampsForFrequencyBasedActivity";
    /// <summary>The key for the HasUserIPAddress, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeHasUserIPAddressKey = $"{ClassName}.HasUserIPAddress";
    /// <summary>The key for the InitialTimeStampUtc, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeInitialTimeStampKey = $"{ClassName}.InitialTimeStamp";
    /// <summary>The key for the IsOverLimit, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeIsOverLimitKey = $"{ClassName}.IsOverLimit";
    /// <summary>The key for the LatestTimeStampUtc, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeLatestTimeStampKey = $"{ClassName}.LatestTimeStamp";
    /// <summary>The key for the MonitorType, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeMonitorTypeKey = $"{ClassName}.MonitorType";
    /// <summary>The key for the PageViewsCount, used in <cref>Randomize</cref>.</summary>
    public const string RandomizePageViewsCountKey = $"{ClassName}.PageViewsCount";
    /// <summary>The key for the SessionId, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeSessionIdKey = $"{ClassName}.SessionId";
    /// <summary>The key for the TimestampForFrequencyBasedActivity, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeTimestampForFrequencyBasedActivityKey = $"{ClassName}.TimestampForFrequencyBasedActivity";
    /// <summary>The key for the UserId, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeUserIdKey = $"{ClassName}.UserId";
    /// <summary>The key for the WaterfallsCount, used in <cref>Randomize</cref>.</summary>
    public const string RandomizeWaterfallsCountKey = $"{ClassName}.WaterfallsCount";

    private const string ParameterSesssionRecencyAgeSecToExpire               = "GlimpseSessionMinRecencyAgeSecToExpire";
    private const string ParameterSessionRecencyAgeSecToExpireDescription     = "Specifies the seconds before a session times out due to inactivity";
    private const string ParameterSessionTotalAgeSecToExpire                  = "GlimpseSessionMaxTotalAgeSecToExpire";
    private const string ParameterSessionTotalAgeSecToExpireDescription       = "Specifies the secounds from the beginning of a session before it times out";

    /// <summary>
    /// 1800 s is 30 minutes of inactivity; 86400 s is one day from the first hit.
    /// </summary>
    private const int DefaultMaxRecencyAgeSec = 1800;
    private const int DefaultMaxTotalAgeSec   =   86400;

    private const short MaxPageViewsPerDayPerEndpointUser = 1440;

    private static int _maxRecencyAgeSec = DefaultMaxRecencyAgeSec;
    private static int _maxTotalAgeSec   = DefaultMaxTotalAgeSec;

    /// <summary>maximum aceptable age in seconds between two hits on the same session</summary>
    public static int MaxRecencyAgeSec
    {
      get { return _maxRecencyAgeSec; }
      set
      {
        _maxRecencyAgeSec           = value;
        // Rescales the per-day cap to the recency window, so it is recomputed on every assignment.
        // Example: 1440 * (1800 / 86400.0) = 30, which is why the property starts at 30. At 900 s
        // it gives 15; at 86400 s it gives 1440.
        MaxPageViewsPerEndpointUser = (short)(MaxPageViewsPerDayPerEndpointUser * (_maxRecencyAgeSec / 86400.0));
      }
    }

    /// <summary>maximum aceptable age in seconds between the earliest and the latest hit on the same session</summary>
    public static int MaxTotalAgeSec
    {
      get { return _maxTotalAgeSec; }
      private set { _maxTotalAgeSec = value; }
    }

    /// <summary>Gets the count of timestamps kept for frequency-based activity.</summary>
    public int CountTimestampsForFrequencyBasedActivity { get {  return ListTimestampsForFrequencyBasedActivity?.Count??0; } }

    /// <summary>Gets the initial UTC time stamp.</summary>
    public DateTime InitialTimeStampUtc { get { return _initialTimeStampUtc; } }

    /// <summary>Gets a value indicating whether gets the flag indicating the session is over the configured page view limit.</summary>
    public bool IsOverLimit { get { return _isOverLimit; } }

    /// <summary>Gets the latest UTC time stamp.</summary>
    public DateTime LatestTimeStampUtc { get { return _latestTimeStampUtc; } }

    /// <summary>Gets the ordered list of hits based on hit timestamp for streams with monitorType other than USF</summary>
    public List<DateTime> ListTimestampsForFrequencyBasedActivity { get; private set; }

    /// <summary>Gets the monitor type for this record.</summary>
    public AvailableMonitorType MonitorType { get; private set; } = AvailableMonitorType.USF;

    /// <summary>Gets the user glimpse ID.</summary>
    public long UserId { get { return _userId; } }

    /// <summary>Gets the session ID.</summary>
    public int SessionId  => _sessionId;

    /// <summary>Gets the page view count.</summary>
    public ushort PageViewCount { get { return _pageViewCount; } }

    /// <summary>Gets the waterfall count.</summary>
    public ushort WaterfallCount { get { return _waterfallCount; } }

    /// <summary>Gets the user IP Address.</summary>
    public IPAddress UserIpAddress { get { return _userIpAddress; } }

    /// <summary>gets a flag indicating the session still has room for more waterfalls</summary>
    public bool HasWaterfallsRoom => _waterfallCount < _maxWaterfalls;

    /// <summary>Gets the class-version-specific key.</summary>
    public string KeyString
    {
      get
      {
        var uniqueRecordId = UserId.ToString();
        // A MonitorType of 0 keys on the user ID alone. USF appends the session ID; any other type
        // appends "-0-" and the type name, so all non-USF activity for a user shares one key.
        if (MonitorType > 0)
        {
          if (MonitorType == AvailableMonitorType.USF)
            uniqueRecordId += $"-{_sessionId}";
          else
            uniqueRecordId += $"-0-{MonitorType}";
        }

        return uniqueRecordId;
      }
    }
    public (long, int, AvailableMonitorType) KeyTuple => GlimpseDetailsRecord.GetKeyUserSessionMonitorTuple(_userId, _sessionId, MonitorType);

    /// <summary>Gets the version used by the current implementation of this structured data class.</summary>
    public override byte CurrentVersion  => CurrentVersionValue;
    public object Key => KeyTuple;

    private bool     _isOverLimit;
    private DateTime _initialTimeStampUtc;
    private DateTime _latestTimeStampUtc;

    // same for all monitorTypes - including FLEX
    private long            _userId;
    private int             _sessionId;
    private ushort          _pageViewCount;
    private ushort          _waterfallCount;
    private IPAddress       _userIpAddress;
    private short           _sampledPageViewCount;
    private object          _lock = new object();
    private short           _maxPageViews       = 10000;
    private short           _maxWaterfalls      = 10000;
    private short           _maxSampledPageviews= 10000;

    /// <summary>Gets the maximum page views per endpoint user, derived from MaxRecencyAgeSec.</summary>
    public static short MaxPageViewsPerEndpointUser { get; private set; } = 30;

    /// <summary>Initializes a new instance of the GlimpseSessionCountData class</summary>
    public GlimpseSessionCountData() { }

    public GlimpseSessionCountData(GlimpseDetailsRecord record, DateTime utcNow, short? maxPageViewsPerSession, short? maxWaterfallPageViewsPerSession, IPAddress userIpAddress = null, short? maxSampledPageViewsPerSession = 10000)
    {
      _initialTimeStampUtc            = utcNow;
      _userId                           = record.UserId;
      MonitorType = record.MonitorType;

      // Only real-user records get the session ID, the limits and a latest timestamp. Every other
      // monitor type starts with an empty hit list instead.
      if (record.IsMonitorTypeRealUser)
      {
        _latestTimeStampUtc = utcNow;
        _sessionId  = record.SessionId;
        SetMaxPageViews(maxPageViewsPerSession);
        SetMaxWaterfallPageViews(maxWaterfallPageViewsPerSession);
        if (maxSampledPageViewsPerSession.HasValue) _maxSampledPageviews = maxSampledPageViewsPerSession.Value;
      }
      else
      {
        ListTimestampsForFrequencyBasedActivity = new List<DateTime>();
      }

      _userIpAddress = userIpAddress;
    }

    public GlimpseSessionCountData(GlimpseFlexRecord record, DateTime utcNow)
    {
      _initialTimeStampUtc = utcNow;
      _userId              = record.UserId;
      MonitorType          = AvailableMonitorType.FLEX;
      ListTimestampsForFrequencyBasedActivity = new List<DateTime>();
    }

    /// <summary> Initializes a new instance of the <see cref="GlimpseSessionCountData"/> class. </summary>
    /// <param name="copyFrom">The copy from.</param>
    public GlimpseSessionCountData(GlimpseSessionCountData copyFrom)
    {
      Version = copyFrom.Version;

      _initialTimeStampUtc            = copyFrom._initialTimeStampUtc;
      _maxPageViews                   = copyFrom._maxPageViews;
      _maxWaterfalls                  = copyFrom._maxWaterfalls;
      _latestTimeStampUtc             = copyFrom._latestTimeStampUtc;
      _userId                         = copyFrom._userId;
      _sessionId                      = copyFrom._sessionId;
      MonitorType = copyFrom.MonitorType;
      _pageViewCount                  = copyFrom._pageViewCount;
      _waterfallCount                 = copyFrom._waterfallCount;
      _isOverLimit                    = copyFrom._isOverLimit;
      _userIpAddress                  = copyFrom._userIpAddress;
      _sampledPageViewCount           = copyFrom._sampledPageViewCount;
      _maxSampledPageviews            = copyFrom._maxSampledPageviews;

      if (copyFrom.ListTimestampsForFrequencyBasedActivity != null)
        ListTimestampsForFrequencyBasedActivity = new List<DateTime>(copyFrom.ListTimestampsForFrequencyBasedActivity);
    }

    /// <summary>
    /// Adds config params.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      parameters.Add(new IntConfigParameter(ParameterSesssionRecencyAgeSecToExpire          , ParameterSessionRecencyAgeSecToExpireDescription      , ParameterSessionRecencyAgeSecToExpireLimits, x => MaxRecencyAgeSec = x));
      parameters.Add(new IntConfigParameter(ParameterSessionTotalAgeSecToExpire             , ParameterSessionTotalAgeSecToExpireDescription         , ParameterSessionTotalAgeSecToExpireLimits  , x => MaxTotalAgeSec = x));
    }

    /// <summary>
    /// Keys are gathered first because removing from a Dictionary while enumerating it throws.
    /// Returns how many entries were removed.
    /// </summary>
    public static int PurgeDictionary<T>(Dictionary<T, GlimpseSessionCountData> sessionData, DateTime now, bool isSonar)
    {
      var count = 0;
      var toRemove = new List<T>();
      foreach (var kvp in sessionData.Where(x => x.Value.IsExpired(now, isSonar)))
      {
        count++;
        toRemove.Add(kvp.Key);
      }

      foreach (var key in toRemove)
      {
        sessionData.Remove(key);
      }

      return count;
    }

    /// <summary>
    /// Read from the given reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Version comes from base.Read, so the nested blocks below must mirror Write exactly, in the
      // same order.
      var version = Version;

      _initialTimeStampUtc  = BinaryFileUtility.ReadDateTime(reader);
      _latestTimeStampUtc   = BinaryFileUtility.ReadDateTime(reader);

      _userId               = reader.ReadInt64();
      _sessionId            = reader.ReadInt32();
      _pageViewCount        = reader.ReadUInt16();
      _waterfallCount       = reader.ReadUInt16();

      // Fields that older versions do not store are reset, so an instance read again does not keep
      // values from an earlier record.
      _isOverLimit                            = false;
      _userIpAddress                          = null;
      ListTimestampsForFrequencyBasedActivity = null;

      // version is checked so that the appropriate data is read
      //    each version reads all of the previously defined block of data, plus any additional that is added in that newer version
      if (1 < version)
      {
        _isOverLimit                = reader.ReadBoolean();

        if (2 < version)
        {
          if (reader.ReadBoolean())
            BinaryFileUtility.ReadIPAddress(reader, ref _userIpAddress);

          if (3 < version)
          {
            MonitorType = (AvailableMonitorType) reader.ReadByte();

            var count = reader.ReadInt32();
            // A count of zero leaves the list null rather than empty.
            if (0 < count)
            {
              ListTimestampsForFrequencyBasedActivity = new List<DateTime>(count);
              for (var i = 0; i < count; i++)
              {
                var timeUtc = DateTime.MinValue;
                BinaryFileUtility.ReadDateTime(reader, ref timeUtc);
                ListTimestampsForFrequencyBasedActivity.Add(timeUtc);
              }
            }
          }
        }
      }

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Write to the given writer.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The field order here must match Read, one to one, for every version.
      var version = Version;

      BinaryFileUtility.WriteDateTime(writer, _initialTimeStampUtc);
      BinaryFileUtility.WriteDateTime(writer, _latestTimeStampUtc);

      writer.Write(_userId);
      writer.Write(_sessionId);
      writer.Write(_pageViewCount);
      writer.Write(_waterfallCount);

      // version is checked so that the appropriate data is written
      //    each version writes all of the previously defined block of data, plus any additional that is added in that newer version
      if (1 < version)
      {
        writer.Write(_isOverLimit);

        if (2 < version)
        {
          var hasUserIpAddress = _userIpAddress is not null;
          writer.Write(hasUserIpAddress);
          if (hasUserIpAddress)
            BinaryFileUtility.WriteIPAddress(writer, _userIpAddress);

          if (3 < version)
          {
            writer.Write((byte) MonitorType);

            // A null list is written as a count of 0.
            var count = ListTimestampsForFrequencyBasedActivity?.Count ?? 0;
            writer.Write(count);

            if (0 < count)
            {
              for (var i = 0; i < count; i++)
              {
                BinaryFileUtility.WriteDateTime(writer, ListTimestampsForFrequencyBasedActivity[i]);
              }
            }
          }
        }
      }

      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public bool Equals(GlimpseSessionCountData other)
    {
      // IP addresses are compared by their string form. The lists are compared only when
      // non-empty, so a null list and an empty list count as equal.
      return    Version.Equals(other.Version)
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
             && (CountTimestampsForFrequencyBasedActivity == 0 || ListTimestampsForFrequencyBasedActivity.SequenceEqual(other.ListTimestampsForFrequencyBasedActivity));
    }

    /// <summary>
    /// Randomizes the protected data fields, using the parameters specified in the given dictionary.
    /// The Version will be randomized and all the new fields will get their default values.
    /// </summary>
    /// <param name="parameters">
    /// The parameters.
    /// </param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Version is drawn first because the fields below depend on it; blocks for newer versions
      // are left at their defaults.
      Version                 = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      var version = Version;

      _initialTimeStampUtc    = RandomizeUtility.RandomDateTime(parameters, RandomizeInitialTimeStamp);
      _latestTimeStampUtc     = RandomizeUtility.RandomDateTime(parameters, RandomizeLatestTimeStamp);

      _userId                 = RandomizeUtility.RandomLong(parameters, RandomizeUserId);
      _sessionId              = RandomizeUtility.RandomInt( parameters, RandomizeSessionId);
      _pageViewCount          = RandomizeUtility.RandomUShort(parameters, RandomizePageViewsCount);
      _waterfallCount         = RandomizeUtility.RandomUShort(parameters, RandomizeWaterfallsCount);

      // defaults
      _isOverLimit                              = false;
      ListTimestampsForFrequencyBasedActivity   = null;
      MonitorType                               = AvailableMonitorType.USF;

      _userIpAddress = null;

      // Keeps the random count within the page-view cap. The over-limit flag exists only after
      // version 1.
      if (_pageViewCount > _maxPageViews)
      {
        if (1 < version)
          _isOverLimit = true;
        _pageViewCount = (ushort) _maxPageViews;
      }
      else if (_pageViewCount == _maxPageViews && 1 < version)
      {
        _isOverLimit = RandomizeUtility.RandomBoolean(parameters, RandomizeIsOverLimit);
      }

      if (2 < version)
      {
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserIPAddress))
          _userIpAddress = RandomizeUtility.RandomIPAddress();

        if (3 < version)
        {
          MonitorType = (AvailableMonitorType) RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);
          // Non-USF records have no session and no over-limit state, only frequency hits.
          if (MonitorType != AvailableMonitorType.USF)
          {
            _isOverLimit = false;
            _sessionId   = 0;

            var countTimestamps = RandomizeUtility.RandomInt(parameters, RandomizeCountTimestampsForFrequencyBasedActivity);
            if (0 < countTimestamps)
            {
              ListTimestampsForFrequencyBasedActivity = new List<DateTime>(countTimestamps);
              for (var i = 0; i < countTimestamps; i++)
              {
                // Hits are truncated to the minute and sorted, which matches the form
                // IncrementPageViewsByFrequency stores and expects.
                ListTimestampsForFrequencyBasedActivity.Add(DateTimeUtility.TruncateToMinute(RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampForFrequencyBasedActivity), 1));
              }

              ListTimestampsForFrequencyBasedActivity.Sort();
            }
          }
        }
      }
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter();
      html.TableKeyValueRecord("User-ID", _userId);
      html.TableKeyValueRecord("Session-ID", _sessionId);
      html.TableKeyValueRecord("Monitor-Type", MonitorType == AvailableMonitorType.FLEX ? "FLEX" : MonitorType.GetMonitorTypeAcronym());
      html.TableKeyValueRecord("Page-Views", _pageViewCount);
      html.TableKeyValueRecord("Waterfalls", _waterfallCount);
      html.TableKeyValueRecord("Is-Over-Limit", _isOverLimit ? "Y" : "N");
      html.TableKeyValueRecord("Initial-Timestamp (UTC)", _initialTimeStampUtc);
      html.TableKeyValueRecord("Latest-Timestamp (UTC)", _latestTimeStampUtc);

      var countHitTimestamps = CountTimestampsForFrequencyBasedActivity;
      if (0 < countHitTimestamps)
      {
        // The hit list is rendered as a table nested inside the value cell.
        html.Tr().Td($@"Timestamps-For-Frequency-Based-Activity ({countHitTimestamps})").Td().Table();
        for (var i = 0; i < countHitTimestamps; i++)
        {
          html.Tr().Td(DateTimeUtility.GetString(ListTimestampsForFrequencyBasedActivity[i], DateTimeUtility.Format.Sortable)).TrEnd();
        }

        html.TableEnd().TdEnd().TrEnd();
      }

      if (_userIpAddress is not null)
        html.TableKeyValueRecord("User-IP-Address", _userIpAddress);

      return html.ToString();
    }

    public string GetMonitorContentPivoted(MonitorFormat format)
    {
      var html = new HtmlWriter();
      var countHitTimestamps = CountTimestampsForFrequencyBasedActivity;
      html.Tr()
        .Td(_userId)
        .Td(_sessionId)
        .Td(MonitorType == AvailableMonitorType.FLEX ? "FLEX" : MonitorType.GetMonitorTypeAcronym())
        .Td(_pageViewCount)
        .Td(_waterfallCount)
        .Td(_initialTimeStampUtc)
        .Td(_latestTimeStampUtc)
        .Td(0 < countHitTimestamps ? countHitTimestamps.ToString() : "&nbsp;")
        .Td(_isOverLimit ? "Y" : "N")
        .TrEnd();

      return html.ToString();
    }

    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      var html = new HtmlWriter();
      html.Table().Tr().
        Th("User-ID").
        Th("Session-ID").
        Th("Monitor-Type").
        Th("Page-Views").
        Th("Waterfalls").
        Th("Initial<br/>Timestamp (UTC)").
        Th("Latest<br/>Timestamp (UTC)").
        Th("Count-Timestamps<br/>Freq-Based-Activity").
        Th("Is-Over-Limit").
        TrEnd();

      return html.ToString();
    }

    /// <summary>
    /// A session expires when it has had no hit for MaxRecencyAgeSec, or when it started too long
    /// ago. Example with defaults: a latest hit 1800 s or more before now expires it, and so does
    /// an initial hit 86400 s or more before now. When isSonar is true, the initial hit is also
    /// measured against the recency age instead of the total age.
    /// </summary>
    public bool IsExpired(DateTime now, bool isSonar) { return _latestTimeStampUtc <= now.AddSeconds(-_maxRecencyAgeSec) || _initialTimeStampUtc <= now.AddSeconds(-(isSonar ? _maxRecencyAgeSec : _maxTotalAgeSec));}

    public bool HasPageViewsRoom(GlimpseDetailsRecord record)
    {
      var roomForPageViews = !_isOverLimit;
      // The session is flagged over limit only when a new page view arrives with the count already
      // at the cap. Once set, the flag refuses every later record until SetMaxPageViews raises the
      // cap.
      if (roomForPageViews && _pageViewCount == _maxPageViews && record.IsNewPageView)
      {
        _isOverLimit       = true;
        roomForPageViews = false;
      }

      return roomForPageViews;
    }

    /// <summary> Sets the max waterfall page views. </summary>
    /// <param name="maxWaterfallPageViews"> The max waterfall page views. </param>
    public void SetMaxWaterfallPageViews(short? maxWaterfallPageViews)
    {
      // A null argument means 25.
      _maxWaterfalls = maxWaterfallPageViews ?? 25;
    }

    /// <summary> Sets the max page views. </summary>
    /// <param name="maxPageViews"> The max page views. </param>
    public void SetMaxPageViews(short? maxPageViews)
    {
      short maxPageViewsActual = maxPageViews ?? 25;

      lock (_lock)
      {
        // Only raising the cap clears the over-limit flag; lowering it or keeping it the same
        // leaves the flag as it is. A null argument means 25.
        if (maxPageViewsActual > _maxPageViews)
          _isOverLimit = false;
        _maxPageViews = maxPageViewsActual;
      }
    }

    /// <summary> Increments page views. </summary>
    /// <param name="timestampUtc" > The UTC timestamp. </param>
    public bool IncrementPageViews(DateTime timestampUtc, GlimpseDetailsRecord record)
    {
      lock (_lock)
      {
        if (!HasPageViewsRoom(record))
          return false;

        // A record that is not a new page view never raises the count. At the cap it still sets
        // the flag, but it is accepted this time.
        if (record.IsNewPageView)
          _pageViewCount++;
        else if (_pageViewCount == _maxPageViews)
          _isOverLimit = true;
      }

      // Runs outside the lock and only for accepted records.
      _latestTimeStampUtc = timestampUtc;
      return true;
    }

    public bool IncrementSampledPageViews(GlimpseDetailsRecord record)
    {
      // Only new page views count against the sampled limit; other records always pass.
      if (!record.IsNewPageView)
        return true;

      lock (_lock)
      {
        if (_sampledPageViewCount < _maxSampledPageviews)
          _sampledPageViewCount++;
        else
          return false;
      }

      return true;
    }

    /// <summary>
    /// Accepts a hit only if it is at least freqSec away from the nearest earlier recorded hit, or
    /// from the earliest hit when every recorded hit is later. The list stays sorted ascending.
    /// Each accepted hit also counts as a page view.
    /// </summary>
    public bool IncrementPageViewsByFrequency(DateTime timestampUtc, bool isInstantaneousTest = false, int? freqSecOverride = null)
    {
      var freqSec = freqSecOverride ?? (isInstantaneousTest ? 60 : _maxRecencyAgeSec);
      // At 60 s or more, hits are stored truncated to the minute, so frequencies are compared on
      // whole-minute buckets.
      var dateToCheck = freqSec >= 60 ? DateTimeUtility.TruncateToMinute(timestampUtc, 1) : timestampUtc;

      lock (_lock)
      {
        var count = CountTimestampsForFrequencyBasedActivity;
        if (0 < count)
        {
          var timeStampHit = DateTime.MinValue;
          int j;
          // Walks back from the newest entry to find the latest stored hit not after the incoming
          // timestamp. The incoming timestamp is compared before truncation.
          for (j = count - 1; 0 <= j; j--)
          {
            var timeHit = ListTimestampsForFrequencyBasedActivity[j];
            if (timeHit <= timestampUtc)
            {
              timeStampHit = timeHit;
              break;
            }
          }

          if (0 <= j)
          {
            var diff = (dateToCheck - timeStampHit).TotalSeconds;
            // A zero gap is always rejected, even when an override makes freqSec zero or negative.
            // Example: freqSec 1800 with a stored hit at 10:00 rejects 10:20 (1200 s) and accepts
            // 10:30.
            if (0 == diff || diff < freqSec)
              return false;

            // Inserting right after the found entry keeps the list in time order.
            if (j == count - 1)
              ListTimestampsForFrequencyBasedActivity.Add(dateToCheck);
            else
              ListTimestampsForFrequencyBasedActivity.Insert(j + 1, dateToCheck);
          }
          else
          {
            // Every stored hit is later than the incoming one, so the gap is checked against the
            // earliest hit and the new one goes first.
            timeStampHit = ListTimestampsForFrequencyBasedActivity[0];
            if ((timeStampHit - dateToCheck).TotalSeconds < freqSec) return false;
            ListTimestampsForFrequencyBasedActivity.Insert(0, dateToCheck);
          }
        }
        else
        {
          // A null list or an empty list both start a new list with this hit.
          ListTimestampsForFrequencyBasedActivity = new List<DateTime>();
          ListTimestampsForFrequencyBasedActivity.Add(dateToCheck);
        }

        _pageViewCount++;
      }

      _latestTimeStampUtc = timestampUtc;
      return true;
    }

    /// <summary> Increments waterfalls. </summary>
    /// <param name="utcNow"> The UTC timestamp. </param>
    public bool IncrementWaterfalls(DateTime utcNow)
    {
      // The latest timestamp moves forward even when the waterfall is refused, so a refused hit
      // still keeps the session from expiring by recency.
      _latestTimeStampUtc = utcNow;
      lock (_lock)
      {
        if (!HasWaterfallsRoom)
        {
          return false;
        }

        _waterfallCount++;
      }

      return true;
    }

    #region Randomize parameters

    private static readonly RandomizeParameter RandomizeVersion                          = new RandomizeParameter(RandomizeVersionKey                          , CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeCountTimestampsForFrequencyBasedActivity = new RandomizeParameter(RandomizeCountTimestampsForFrequencyBasedActivityKey , 0, 4);
    private static readonly RandomizeParameter RandomizeHasUserIPAddress                 = new BooleanRandomizeParameter(RandomizeHasUserIPAddressKey           , 50);
    private static readonly RandomizeParameter RandomizeInitialTimeStamp                 = new RandomizeParameter(RandomizeInitialTimeStampKey                 , 1000L, 10000L);
    private static readonly RandomizeParameter RandomizeIsOverLimit                      = new RandomizeParameter(RandomizeIsOverLimitKey                      , new long[] { 0, 1 });
    private static readonly RandomizeParameter RandomizeLatestTimeStamp                  = new RandomizeParameter(RandomizeLatestTimeStampKey                  , 1L, 1000L);
    private static readonly RandomizeParameter RandomizeMonitorType                      = new RandomizeParameter(RandomizeMonitorTypeKey                      , 0, 1, 1, 1, 1, 1, 8, 2, 9 );  // higher relative frequency on "USF" monitor type
    private static readonly RandomizeParameter RandomizePageViewsCount                   = new RandomizeParameter(RandomizePageViewsCountKey                   , 1L, 100L);
    private static readonly RandomizeParameter RandomizeSessionId                        = new RandomizeParameter(RandomizeSessionIdKey                        , 1L, 100000L);
    private static readonly RandomizeParameter RandomizeTimestampForFrequencyBasedActivity         = new RandomizeParameter(RandomizeTimestampForFrequencyBasedActivityKey         , 1L, 100L);
    private static readonly RandomizeParameter RandomizeUserId                           = new RandomizeParameter(RandomizeUserIdKey                           , 1L, 100000L);
    private static readonly RandomizeParameter RandomizeWaterfallsCount                  = new RandomizeParameter(RandomizeWaterfallsCountKey                  , 1L, 100L);

    #endregion

    #region Parameter Limits

    /// <summary>
    /// The first value matches the matching default constant above.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterSessionRecencyAgeSecToExpireLimits       = new ConfigParameterIntegerLimits(1800,   900, 86400);
    private static readonly ConfigParameterIntegerLimits ParameterSessionTotalAgeSecToExpireLimits         = new ConfigParameterIntegerLimits(  86400, 43200, 172800);

    #endregion Parameter Limits
  }
}
