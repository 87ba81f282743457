/*
 * Serves geography lookups by IP address from a binary file of IP ranges, and in its writing role
 * publishes a new file copied from a locally stored source. UpdateFilePositions opens the newest
 * working file in one of two modes. Large version-5 files are searched on disk as fixed-length
 * records. Other files get an in-memory list of each record's range and byte offset. Both modes
 * are binary searched under _lockFilePositions, and records are read from one shared BinaryFile.
 * Find and FindPrefix sit in front of this with two bounded ConcurrentDictionary caches that
 * DoWork expires. AddParameters fills the static settings, and Init creates the single instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Restricted;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// Singleton job keyed by int that owns the open range file, the lookup caches and the monitor
  /// pages for geography-by-IP queries.
  /// </summary>
  public class FeederGeographyIpRangeJob : DictionaryFeederJob<int, FeederGeographyIpRange>
  {
    #   region Constants

    public const string ClassName = nameof(FeederGeographyIpRangeJob);
    public const string FeederFileNamePrefix = "feeder_geography_ip_range";
    public const string FeederFileNamePrefixUncondensed = FeederFileNamePrefix + "_uncondensed";
    public const string FeederFileNameSuffix = ".dat";
    /// <summary>
    /// Resolves to "feeder_geography_ip_range.dat"; DoWorkWriting requires output names to keep
    /// this ".dat" suffix.
    /// </summary>
    public const string FeederFileName = FeederFileNamePrefix + FeederFileNameSuffix;

    /// <summary>
    /// Written into the file header by CreateHeader; UpdateFilePositions allows fixed-length disk
    /// search only for records whose version is at least this value.
    /// </summary>
    private const byte FeederVersionUnified = 5;

    private const string MonitorParameterIp = "ip";

    private const string ParameterIsActive = "GeographyIpRangeIsActive";
    private const string ParameterIsActiveDescription = "If set, it'll activate the '" + ClassName + "'.";
    private const bool ParameterIsActiveDefault = true;
    private const string ParameterFeederRunFreqSec = "GeographyIpRangeRunFreqSec";
    private const string ParameterFeederRunFreqSecDescription = "Specifies the run-frequency (in seconds) for creating new feeders files from the GEOGRAPHY_IP_RANGE table.";
    /// <summary>
    /// All three values are seconds: 43,200 (12 h), 28,800 (8 h) and 86,400 (24 h).
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterFeederRunFreqSecLimits = new ConfigParameterIntegerLimits(12 * 60 * 60, 8 * 60 * 60, 24 * 60 * 60);
    private const string ParameterMaxCacheSecs = "GeographyIpRangeMaxCacheSecs";
    private const string ParameterMaxCacheSecsDescription = "Specifies the maximum number of seconds to keep a " + nameof(FeederGeographyIpRange) + " record in cache.";
    private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSecsLimits = new ConfigParameterIntegerLimits(60 * 60, 5 * 60, 24 * 60 * 60);
    private const string ParameterMaxCacheSize = "GeographyIpRangeMaxCacheSize";
    private const string ParameterMaxCacheSizeDescription = "Specifies the maximum number of cached elements.";
    private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(100 * 1000, 1000, 10 * 1000 * 1000);
    private const string ParameterMinRecordsToForceSearchToDisk = "GeographyIpRangeMinRecordsToForceSearchToDisk";
    private const string ParameterMinRecordsToForceSearchToDiskDesscription = "Specifies the mininum number of records that'll " +
      "force the lookup of IP range data to disk (because of memory consumption abuse).";
    /// <summary>
    /// Record-count threshold in UpdateFilePositions: files at or above it are searched on disk
    /// instead of building a list with one RangeData per record.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMinRecordsToForceSearchToDiskLimits =
      new ConfigParameterIntegerLimits(10 * 1000 * 1000, 1 * 1000 * 1000, 25 * 1000 * 1000);

    private const string TimeIntervalKeyCacheCleanupSuffix = "-cache-cleanup";
    private const string TimeIntervalKeyFindGeoByIp = "find-geo-by-ip";
    private const string TimeIntervalKeyFindGeoByIpDescription = "This measures the success rate of attempts " +
      "to find geography-ip-range data by an IP address. The average is the time in msec to do the lookup.";
    private const string TimeIntervalKeyFindGeoByIpCacheCleanup = TimeIntervalKeyFindGeoByIp + TimeIntervalKeyCacheCleanupSuffix;
    private const string TimeIntervalKeyFindGeoByIpCacheCleanupDescription = "This measures the #-of-expired cached geography-ip-range data, when expired cached geography-ip-range data is found.";
    private const string TimeIntervalKeyFindPrefixByIp = "find-prefix-by-ip";
    private const string TimeIntervalKeyFindPrefixByIpDescription = "This measures the success rate of attempts " +
      "to find ip-prefix data by an IP address. The average is the time in msec to do the lookup.";
    private const string TimeIntervalKeyFindPrefixByIpCacheCleanup = TimeIntervalKeyFindPrefixByIp + TimeIntervalKeyCacheCleanupSuffix;
    private const string TimeIntervalKeyFindPrefixByIpCacheCleanupDescription = "This measures the #-of-expired cached ip-prefix data, when expired cached ip-prefix data is found.";

    /// <summary>
    /// Initial list capacity when no earlier load has set _previousCapacity.
    /// </summary>
    private const int DefaultCapacityFilePositions = 1 * 1000 * 1000;

    #   endregion

    #   region Static Fields

    /// <summary>
    /// Serializes Init so only one instance is created.
    /// </summary>
    private static object _lockObject = new object();

    private static FeederGeographyIpRangeJob _instance = null;
    private static bool _isActive = ParameterIsActiveDefault;
    private static ConfigParameterContainer _parameters;
    private static int _feederRunFreqSec = ParameterFeederRunFreqSecLimits.DefaultInt;
    private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
    private static int _maxSecsToCache = ParameterMaxCacheSecsLimits.DefaultInt;

    /// <summary>
    /// Source of a locally stored feeder file; DoWorkWriting does nothing useful while it is null.
    /// </summary>
    private static LocallyStoredFeederDelegate _delLocallyStoredFeeder;

    public static int MinRecordsToForceSearchToDisk { get; private set; } = ParameterMinRecordsToForceSearchToDiskLimits.DefaultInt;

    #   endregion

    #   region Nested Interface/Class Definitions

    /// <summary>
    /// Returns the path of a ready-made feeder file plus its checkpoint time and record count;
    /// DoWorkWriting copies it only when the checkpoint is newer than MaxChangeDateUtc.
    /// </summary>
    public delegate string LocallyStoredFeederDelegate(out DateTime checkpoint, out int countRecords);

    /// <summary>
    /// One entry of list mode: a record's inclusive start and end address and the byte offset where
    /// FindByPosition can read the full record.
    /// </summary>
    private class RangeData
    {
      #   region Fields
      #     region Private

      private long _position;

      private IPAddressStruct _ipRangeStart;

      private IPAddressStruct _ipRangeEnd;

      #     endregion
      #   endregion

      #   region Properties

      public IPAddressStruct IpRangeStart { get { return _ipRangeStart; } }

      public IPAddressStruct IpRangeEnd { get { return _ipRangeEnd; } }

      public long Position { get { return _position; } }

      #   endregion

      #   region Constructors/Destructors

      public RangeData(long position, FeederGeographyIpRange data) : this(position, data.IpRangeStart, data.IpRangeEnd) { }

      public RangeData(long position, IPAddressStruct ipRangeStart, IPAddressStruct ipRangeEnd)
      {
        _position = position;

        _ipRangeStart = new IPAddressStruct(ipRangeStart.GetAddressBytes());
        _ipRangeEnd = new IPAddressStruct(ipRangeEnd.GetAddressBytes());
      }

      #   endregion
    }

    /// <summary>
    /// Cache entry for Find; the timestamp is compared by CleanCachedItems against the expiry
    /// cutoff, and GeographyIpRange may be null to remember a miss.
    /// </summary>
    private struct CachedGeographyIpRange
    {
      #     region Properties

      public DateTime StartCacheTimestamp { get; private set; }

      public FeederGeographyIpRange GeographyIpRange { get; private set; }

      #     endregion

      #   region Constructors/Destructors

      public CachedGeographyIpRange(FeederGeographyIpRange geographyIpRange, DateTime utcNow)
      {
        GeographyIpRange = geographyIpRange;
        StartCacheTimestamp = utcNow;
      }

      #     endregion
    }

    /// <summary>
    /// Cache entry for FindPrefix; only non-null prefixes are stored.
    /// </summary>
    private struct CachedIpPrefix
    {
      #     region Properties

      public DateTime StartCacheTimestamp { get; private set; }

      public RestrictedIPData Prefix { get; private set; }

      #     endregion

      #   region Constructors/Destructors

      public CachedIpPrefix(RestrictedIPData prefix, DateTime utcNow)
      {
        Prefix = prefix;
        StartCacheTimestamp = utcNow;
      }

      #     endregion
    }

    #   endregion

    #   region Instance Fields
    #     region Private

    /// <summary>
    /// Set by MoveFromInputToWorking when an input file existed, switching DirectoryWorkingFileName
    /// to the base output name; UpdateFilePositions always clears it.
    /// </summary>
    private bool _isNewInputPending;

    /// <summary>
    /// Guards _binaryFileRead, _countRecords, _listFilePositions, _recordSize and _watchFindGeoByIp
    /// as one unit, because each lookup seeks and reads the shared file.
    /// </summary>
    private object _lockFilePositions = new object();

    /// <summary>
    /// The single open file all lookups read from; replaced under the lock by UpdateFilePositions,
    /// and the old one is then closed and deleted.
    /// </summary>
    private BinaryFile _binaryFileRead;

    private ConcurrentDictionary<IPAddressStruct, CachedGeographyIpRange> _dictionaryCacheGeographyIpRange;

    private ConcurrentDictionary<IPAddressStruct, CachedIpPrefix> _dictionaryCacheIpPrefix;

    private DateTime _previousCleanupTime;

    /// <summary>
    /// Kept beside the dictionary with Interlocked operations so the size check in Find is a cheap
    /// read instead of ConcurrentDictionary.Count.
    /// </summary>
    private int _countCachedGeographyIpRanges;

    private int _countCachedIpPrefixes;

    /// <summary>
    /// Non-zero only in fixed-length mode; UpdateFilePositions then sets _listFilePositions to
    /// null, so at most one mode is active.
    /// </summary>
    private long _countRecords;

    /// <summary>
    /// Size of the last list built, used to presize the next one.
    /// </summary>
    private int _previousCapacity;

    /// <summary>
    /// Record count reported by the last copied local feeder, shown on the monitor page when a
    /// connection is used.
    /// </summary>
    private long _lastWriteCount;

    /// <summary>
    /// Byte length of every record in fixed-length mode, taken from the stream position after the
    /// first record was read.
    /// </summary>
    private long _recordSize;

    private FeederMachineJob _feederMachineJob;

    private StopWatch _watchFindGeoByIp = new StopWatch();
    private TimeIntervalMetricJob _timeIntervalMetricJob;

    /// <summary>
    /// Sorted entries for list mode; null in fixed-length mode and after Term.
    /// </summary>
    private List<RangeData> _listFilePositions;

    #     endregion
    #   endregion

    #   region Properties

    public static FeederGeographyIpRangeJob Instance { get { return _instance; } }

    public static bool IsActive { get { return _isActive; } }

    public static int RunFreqSec { get { return _feederRunFreqSec; } }

    public static LocallyStoredFeederDelegate LocallyStoredFeederDelegateObject { get { return _delLocallyStoredFeeder; } set { _delLocallyStoredFeeder = value; } }

    /// <summary>
    /// Narrows the long count to int, so counts above int.MaxValue would not fit.
    /// </summary>
    public override int Count { get { return (int)CountRecordsOrListFilePositions; } }

    /// <summary>
    /// Adding zero through Interlocked gives an atomic read of the counter.
    /// </summary>
    public int CountCachedGeographyIpRanges { get { return Interlocked.Add(ref _countCachedGeographyIpRanges, 0); } }

    public int CountCachedIpPrefixes { get { return Interlocked.Add(ref _countCachedIpPrefixes, 0); } }

    public int CountListFilePositions { get { int count; lock (_lockFilePositions) { count = _listFilePositions?.Count ?? 0; } return count; } }

    public int CountRecords { get { int count; lock (_lockFilePositions) { count = (int)_countRecords; } return count; } }

    public long CountRecordsOrListFilePositions
    {
      get
      {
        long count = 0;
        // Because one of the two counts is zero whenever the other mode is active, the maximum is
        // the record count of whichever mode is loaded.
        lock (_lockFilePositions) { count = Math.Max(_countRecords, _listFilePositions?.Count ?? 0); }
        return count;
      }
    }

    /// <summary>
    /// With a connection, inserts MaxChangeDateUtc as UTC ticks before the first dot of FileName,
    /// e.g. "feeder_geography_ip_range.dat" becomes "feeder_geography_ip_range_&lt;ticks&gt;.dat".
    /// The result is null if there is no working directory, or the dot is missing, first or last.
    /// </summary>
    public override string DirectoryOutputFileName
    {
      get
      {
        string directoryOutputFileName;
        if (!UseConnection)
        {
          directoryOutputFileName = base.DirectoryOutputFileName;
        }
        else
        {
          string dir = DirectoryWorking;
          string fileName = FileName;
          int indexExtension = fileName?.IndexOf('.') ?? -1;
          directoryOutputFileName = (null != dir && 0 < indexExtension && indexExtension < fileName.Length - 1) ?
            FileUtility.ConcatenateDirectoryAndFile(dir, string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}",
              fileName.Substring(0, indexExtension), DateTimeUtility.GetString(MaxChangeDateUtc, DateTimeUtility.Format.UtcTicks),
              fileName.Substring(indexExtension))) : null;
        }
        return directoryOutputFileName;
      }
    }

    /// <summary>
    /// While new input is pending, the working name is the base output name, so that is the file
    /// the base class works with.
    /// </summary>
    public override string DirectoryWorkingFileName { get { return _isNewInputPending ? base.DirectoryOutputFileName : base.DirectoryWorkingFileName; } }

    /// <summary>
    /// With a connection the job is always ready. Otherwise, on the first iteration either an input
    /// or a working file is enough. Later an input file must exist and be newer than the most
    /// recent working file, or there must be no working file.
    /// </summary>
    public override bool IsReadyForProcessing
    {
      get
      {
        bool isReady = false;
        if (!UseConnection)
        {
          string inputFile = base.DirectoryInputFileName;
          if (null != inputFile)
          {
            string workingFile = GetMostRecentWorkingFile();
            FileInfo fiInput = new FileInfo(inputFile);
            FileInfo fiWorking = (null != workingFile) ? new FileInfo(workingFile) : null;
            bool isInputFileExist = fiInput.Exists;
            bool isWorkingFileExist = (null != fiWorking) ? fiWorking.Exists : false;
            if (!IsFirstReadIteration)
            { if (isInputFileExist && (!isWorkingFileExist || fiInput.LastWriteTimeUtc > fiWorking.LastWriteTimeUtc)) { isReady = true; } }
            else
            { isReady = (isInputFileExist || isWorkingFileExist); }
          }
        }
        else { isReady = true; }
        return isReady;
      }
    }

    #     region Monitor Properties

    public override string MonitorName { get { return "geography-ip-range"; } }

    public override string MonitorDescription
    {
      get
      {
        string description = "Displays either the {0} totals or a specific {0}'s detailed information " +
          " via the parameter 'id', provided that the process is not a feeder process.\n" +
          "Alternatively, you can also search by name via the case-insensitive, regular-expression " +
          "parameter 'name', provided the class type possesses an 'IName' interface.\n" +
          "Use the format parameter 'fmt' to return the matched results in another format " +
          "besides HTML, such as: json, csv, binary, binarygzip";
        // The ip search is offered only in processes that load the file for lookups.
        if (!UseConnection || UseConnectionWithDictionary) { description += "\nUse the \"" + MonitorParameterIp + "\" to obtain a record via a specific IP-Address."; }
        return string.Format(CultureInfo.InvariantCulture, description, "GeographyIpRange");
      }
    }

    #     endregion
    #   endregion

    #   region Instance Constructors
    #     region Protected/Private

    /// <summary>
    /// Reads RunFreqSec at construction, so AddParameters must have applied its value before Init
    /// for the configured frequency to take effect.
    /// </summary>
    protected FeederGeographyIpRangeJob(bool useConnection, bool useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      IsCompressed = false;
      RunFrequencySec = RunFreqSec;
    }

    #     endregion
    #   endregion

    #   region Static Methods
    #     region Public

    /// <summary>
    /// Each parameter writes its value into a static field through its setter callback. The
    /// container is kept in _parameters.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      _parameters = parameters;

      parameters.Add(new IntConfigParameter(ParameterFeederRunFreqSec, ParameterFeederRunFreqSecDescription,
        ParameterFeederRunFreqSecLimits, x => _feederRunFreqSec = x));

      ConfigParameter parameterIsActive = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault,
        ConfigParameter.ParameterType.Boolean, ConfigParameter.InputTypes.CheckBox);
      parameterIsActive.OnSetValue += (sender, e) => { _isActive = ((ConfigParameter)sender).ValueBool; };
      parameters.Add(parameterIsActive);

      parameters.Add(new IntConfigParameter(ParameterMaxCacheSecs, ParameterMaxCacheSecsDescription,
        ParameterMaxCacheSecsLimits, x => _maxSecsToCache = x));
      parameters.Add(new IntConfigParameter(ParameterMaxCacheSize, ParameterMaxCacheSizeDescription,
        ParameterMaxCacheSizeLimits, x => _maxCacheSize = x));

      parameters.Add(new IntConfigParameter(ParameterMinRecordsToForceSearchToDisk, ParameterMinRecordsToForceSearchToDiskDesscription,
        ParameterMinRecordsToForceSearchToDiskLimits, x => MinRecordsToForceSearchToDisk = x));
    }

    public static FeederGeographyIpRangeJob Init(bool useConnection) { return Init(useConnection, false); }

    /// <summary>
    /// Creates the instance and registers it with the monitor; a second call throws
    /// SingletonAlreadyInitializedException instead of returning the existing instance.
    /// </summary>
    public static FeederGeographyIpRangeJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      lock (_lockObject)
      {
        if (null == _instance)
        {
          _instance = new FeederGeographyIpRangeJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else { throw new SingletonAlreadyInitializedException(ClassName); }
      }
      return _instance;
    }

    public static long ConvertIPAddressToNumber(IPAddress address)
    {
      long number = 0;
      byte[] octets = address.GetAddressBytes();
      for (int i = 0, cnt = octets.Length; i < cnt; i++)
      {
        if (0 < number) { number = number << 8; }
        number += octets[i];
      }
      return number;
    }

    /// <summary>
    /// Inverse for IPv4: keeps the low 32 bits and fills octets from the last backward, so
    /// 167,772,161 becomes 10.0.0.1.
    /// </summary>
    public static IPAddress ConvertNumberIPAddress(long number)
    {
      byte[] octets = new byte[4];
      for (int i = 0; i <= 3; i++)
      {
        octets[3 - i] = (byte)(number & 0xFF);
        number = number >> 8;
      }
      return new IPAddress(octets);
    }

    public static IPAddressStruct ConvertNumberIPAddressStruct(long number)
    {
      byte[] octets = new byte[4];
      for (int i = 0; i <= 3; i++)
      {
        octets[3 - i] = (byte)(number & 0xFF);
        number = number >> 8;
      }
      return new IPAddressStruct(octets);
    }

    /// <summary>
    /// Fallback used by FindPrefix when no range prefix is found and the caller asks for one.
    /// </summary>
    public static RestrictedIPData CreateDefaultPrefix(IPAddressStruct addr) { return new RestrictedIPData(addr, IPAddressUtility.GetMaxBits(addr)); }

    /// <summary>
    /// Lets code outside the configuration path change the disk-search threshold used by the next
    /// UpdateFilePositions.
    /// </summary>
    public static void SetMinRecordsToForceSearchToDisk(int value) { MinRecordsToForceSearchToDisk = value; }

    #     endregion
    #   endregion

    #   region Instance Methods
    #     region Public

    /// <summary>
    /// The base work runs first. Cache cleanup is added only in processes that serve lookups.
    /// </summary>
    public override bool DoWork()
    {
      bool doesWork = base.DoWork();

      if (!UseConnection || UseConnectionWithDictionary)
      {
        DateTime utcNow = DateTime.UtcNow;
        // Cleanup runs at most once per cache lifetime, and only in a process that serves lookups.
        if (_previousCleanupTime < utcNow.AddSeconds(-_maxSecsToCache))
        {
          _previousCleanupTime = utcNow;
          CleanCachedItems(utcNow);
        }
      }

      return doesWork;
    }

    #       region Monitor Methods

    /// <summary>
    /// Handles the ip parameter when this process serves lookups; without it, or when the value
    /// cannot be parsed, the base monitor page is returned. A found record can be returned in a
    /// non-HTML format. Otherwise the answer is an HTML page with the record and its matching
    /// prefix, or the general content when nothing matched.
    /// </summary>
    public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
      long index = 0;
      if (!UseConnection || UseConnectionWithDictionary)
      {
        string paramValue;
        if (null != parameters && parameters.TryGetValue(MonitorParameterIp, out paramValue))
        {
          IPAddressStruct? address;
          // A value that is not an address is accepted as a positive number; zero and negative
          // numbers are rejected.
          if ((IPAddressStruct.TryParse(paramValue, out address) || (long.TryParse(paramValue, out index) && 0 < index)))
          {
            // Numeric input is turned into an IPv4 address, e.g. 167772161 looks up 10.0.0.1.
            if (!address.HasValue) { address = ConvertNumberIPAddressStruct(index); }
            FeederGeographyIpRange feeder = Find(address);
            MonitorFormat format = MonitorFormat.Html;
            if (null != feeder)
            {
              ParseParametersFormat(parameters, responseContext, ref format);
              if (MonitorFormat.Html != format) { return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, feeder); }
            }
            HtmlWriter html = new HtmlWriter();
            // Reset because everything from here on is always rendered as HTML.
            format = MonitorFormat.Html;
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}{1}",
              (null != feeder) ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName,
              (null != feeder) ? string.Format(CultureInfo.InvariantCulture, ":ip={0}", address) : string.Empty)));
            if (null != feeder)
            {
              html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, feeder));
              RestrictedIPData prefix = feeder.GetIpPrefix(address.Value);
              html.Hr().Bold("Matching Prefix:").Space().Append(prefix?.AddressWithCidrBitsString ?? "NA");
            }
            else { html.Append(GetMonitorContent(format)); }
            html.BodyEndHtmlEnd();
            return html.ToString();
          }
        }
      }
      return base.GetMonitorResults(parameters, responseContext);
    }

    #       endregion
    #     endregion

    #     region Protected

    /// <summary>
    /// Fills the file size and write time from the current output file when the metric has no write
    /// time yet.
    /// </summary>
    protected override void AddCachedMetric(FeederMetric metric)
    {
      if (DateTime.MinValue == metric.LastWriteTimeUtc)
      {
        FileInfo fiOutput = new FileInfo(DirectoryOutputFileName);
        if (fiOutput.Exists)
        {
          metric.FileSize = fiOutput.Length;
          metric.LastWriteTimeUtc = fiOutput.LastWriteTime;
        }
      }
      base.AddCachedMetric(metric);
    }

    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterIp,
        "IP-Address", MonitorParameter.DataType.String, null, 0);
    }

    protected override IBinaryReaderWriter CreateHeader() { return new BaseFileHeader(FeederVersionUnified); }

    /// <summary>
    /// Deletes the file at the base working name, then loads the most recent working file into the
    /// lookup structures.
    /// </summary>
    protected override bool DoWorkReading()
    {
      string outputFileName = base.DirectoryWorkingFileName;
      if (File.Exists(outputFileName)) { FileUtility.DeleteSafe(outputFileName, Log, LoggerLevel.Warn); }
      string workingFileName = GetMostRecentWorkingFile();
      return UpdateFilePositions(workingFileName);
    }

    /// <summary>
    /// Never queries a database. It copies the locally stored feeder if its checkpoint is newer,
    /// sends the copy to the servers, and reloads it for lookups in connection-with-dictionary
    /// mode. Returns false only when validation fails or an exception escapes the outer block.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) { return false; }
      // A changed run frequency is put back to the previous value.
      if (!DoesRunFrequencySecMatchPrevious) { RunFrequencySec = RunFrequencySecPrevious; }

      string outputFileName = DirectoryOutputFileName;
      ILogger log = Log;
      LoggerTimer loggerTimer = new LoggerTimer(log, "file=" + outputFileName);
      bool success = true;
      bool isCopied = false;
      try
      {
        FileInfo fiOutput = new FileInfo(outputFileName);
        // An index of 0 means the name is only the suffix, and that is rejected together with a
        // missing suffix.
        int indexExtension = fiOutput.Name.LastIndexOf(FeederFileNameSuffix, StringComparison.OrdinalIgnoreCase);
        if (0 < indexExtension)
        {
          if (null != _delLocallyStoredFeeder)
          {
            DateTime checkpoint;
            int countRecords;
            string sourceFileName = _delLocallyStoredFeeder(out checkpoint, out countRecords);
            if (!string.IsNullOrEmpty(sourceFileName) && checkpoint > MaxChangeDateUtc)
            {
              DateTime maxChangeDateUtcSave = MaxChangeDateUtc;
              // Set before building the name so DirectoryOutputFileName embeds the checkpoint
              // ticks of the copied file.
              MaxChangeDateUtc = checkpoint;
              outputFileName = DirectoryOutputFileName;
              try
              {
                FileUtility.Copy(sourceFileName, outputFileName);
                // Stored atomically because the monitor page reads it from other threads.
                Interlocked.Exchange(ref _lastWriteCount, countRecords);
                isCopied = true;
              }
              catch (Exception e)
              {
                // On a failed copy the previous checkpoint is restored and any partial file
                // removed, so the next run tries again.
                MaxChangeDateUtc = maxChangeDateUtcSave;
                FileUtility.DeleteSafe(outputFileName, log, LoggerLevel.Warn);
                if (null != log) { log.Exception(e); }
              }
            }
          }
        }
        else { throw new InvalidOperationException("The filename '" + outputFileName + "' lacks the expected extension '" + FeederFileNameSuffix + "'"); }
      }
      catch (Exception e) { success = false; if (null != log) { log.Exception(e); } }
      loggerTimer.Stop();
      if (isCopied)
      {
        _feederMachineJob?.SendFileToServers(outputFileName, this.FileName,
          FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
          FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.LogServersBgp |
          FeederMachineJob.SendToMachineFlags.LogServersWpt | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
        if (UseConnectionWithDictionary) { UpdateFilePositions(outputFileName); }
      }
      return success;
    }

    /// <summary>
    /// DoWorkWriting is overridden without calling this, so reaching it is treated as an error.
    /// </summary>
    protected override void DoWorkWritingQuery() { throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "This should never be called to due overriding '" + nameof(DoWorkWriting) + "'.")); }

    #     endregion
    #   endregion

    #   region Instance Methods
    #     region Protected

    protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
    {
      if (!UseConnection || UseConnectionWithDictionary)
      {
        HtmlWriter html = new HtmlWriter();
        html.TableKeyValueRecord("Count-Cached-Geography-IP-Ranges", string.Format("{0:n0}", CountCachedGeographyIpRanges))
          .TableKeyValueRecord("Count-Cached-IP-Prefixes", string.Format("{0:n0}", CountCachedIpPrefixes));
        if (UseConnection) { html.TableKeyValueRecord("Count-Last-Write", string.Format("{0:n0}", _lastWriteCount)); }
        return html.ToString();
      }
      return string.Empty;
    }

    /// <summary>
    /// The id is a record ordinal, not a byte offset, and is narrowed to int.
    /// </summary>
    protected override object GetMonitorItem(long id) { return FindByIndex((int)id); }

    /// <summary>
    /// Captures the machine and metric singletons before base initialization; both are used with
    /// null checks or validation later.
    /// </summary>
    protected override void Initialize()
    {
      _feederMachineJob = FeederMachineJob.Instance;
      _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
      base.Initialize();
    }

    /// <summary>
    /// On the first iteration the step counts as moved even with nothing to move, so an existing
    /// working file is still loaded.
    /// </summary>
    protected override bool MoveFromInputToWorking()
    {
      string inputFileName = DirectoryInputFileName;
      _isNewInputPending = File.Exists(inputFileName);
      CurrentFeedTimeUtc = DateTime.UtcNow;

      bool didMove = base.MoveFromInputToWorking();
      if (IsFirstReadIteration && !didMove) { didMove = true; }

      return didMove;
    }

    protected override void Terminate()
    {
      Term();
      base.Terminate();
    }

    #     endregion
    #     region Public

    public FeederGeographyIpRange Find(IPAddress address) { return Find(address, DateTime.UtcNow); }

    public FeederGeographyIpRange Find(IPAddressStruct? address) { return Find(address, DateTime.UtcNow); }

    /// <summary>
    /// A null address returns null without searching.
    /// </summary>
    public FeederGeographyIpRange Find(IPAddress ipAddress, DateTime utcNow)
    {
      if (null == ipAddress) { return null; }
      return Find(new IPAddressStruct(ipAddress), utcNow);
    }

    /// <summary>
    /// Cache hits return the stored result, which may be null because misses are cached too until
    /// CleanCachedItems expires them. Passing useCache false always searches and leaves the cache
    /// untouched. New entries are added only while the count is below _maxCacheSize.
    /// </summary>
    public FeederGeographyIpRange Find(IPAddressStruct? addr, DateTime utcNow, bool useCache = true)
    {
      if (!addr.HasValue) { return null; }
      CachedGeographyIpRange cachedGeographyIpRange = new CachedGeographyIpRange();
      FeederGeographyIpRange geographyIpRange;
      IPAddressStruct addrKey = addr.Value;
      // Before the first cached lookup the dictionary is null, which counts as a miss.
      if (useCache && (_dictionaryCacheGeographyIpRange?.TryGetValue(addrKey, out cachedGeographyIpRange) ?? false))
      { geographyIpRange = cachedGeographyIpRange.GeographyIpRange; }
      else
      {
        geographyIpRange = Find(addrKey.GetIPv6AddressBytes(), utcNow);

        if (useCache)
        {
          if (null == _dictionaryCacheGeographyIpRange)
          { _dictionaryCacheGeographyIpRange = new ConcurrentDictionary<IPAddressStruct, CachedGeographyIpRange>(Environment.ProcessorCount, _maxCacheSize * 2 + 1); }
          if (CountCachedGeographyIpRanges < _maxCacheSize &&
            _dictionaryCacheGeographyIpRange.TryAdd(addrKey, new CachedGeographyIpRange(geographyIpRange, utcNow)))
          { Interlocked.Increment(ref _countCachedGeographyIpRanges); }
        }
      }
      return geographyIpRange;
    }

    public RestrictedIPData FindPrefix(IPAddressStruct? addr) { return FindPrefix(addr, DateTime.UtcNow, true, true); }

    /// <summary>
    /// On a cache miss it finds the containing range, asks it for the prefix covering the address,
    /// and times that step. With applyDefaultPrefixIfNotFound it falls back to a prefix for the
    /// single address. Only non-null results are cached.
    /// </summary>
    public RestrictedIPData FindPrefix(IPAddressStruct? addr, DateTime utcNow, bool useCache = true, bool applyDefaultPrefixIfNotFound = true)
    {
      if (!addr.HasValue) { return null; }
      RestrictedIPData prefix = null;
      CachedIpPrefix cachedIpPrefix = new CachedIpPrefix();
      IPAddressStruct addrKey = addr.Value;
      if (useCache && (_dictionaryCacheIpPrefix?.TryGetValue(addrKey, out cachedIpPrefix) ?? false)) { prefix = cachedIpPrefix.Prefix; }
      else
      {
        FeederGeographyIpRange geographyIpRange = Find(addrKey.GetIPv6AddressBytes(), utcNow);
        if (null != geographyIpRange)
        {
          StopWatch watch = new StopWatch(true);
          prefix = geographyIpRange.GetIpPrefix(addrKey);
          _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyFindPrefixByIp, utcNow, 0L, null != prefix, watch.Stop(true), false,
            null, null, TimeIntervalKeyFindPrefixByIpDescription);
        }

        if (null == prefix && applyDefaultPrefixIfNotFound) { prefix = CreateDefaultPrefix(addrKey); }

        if (null != prefix && useCache)
        {
          if (null == _dictionaryCacheIpPrefix)
          { _dictionaryCacheIpPrefix = new ConcurrentDictionary<IPAddressStruct, CachedIpPrefix>(Environment.ProcessorCount, _maxCacheSize * 2 + 1); }
          if (CountCachedIpPrefixes < _maxCacheSize && _dictionaryCacheIpPrefix.TryAdd(addrKey, new CachedIpPrefix(prefix, utcNow)))
          { Interlocked.Increment(ref _countCachedIpPrefixes); }
        }
      }
      return prefix;
    }

    /// <summary>
    /// Fixed-length mode is used whenever _countRecords is positive, otherwise list mode.
    /// Exceptions are logged as fatal and yield null. The metric is recorded after the lock is
    /// released.
    /// </summary>
    private FeederGeographyIpRange Find(byte[] addressBytes, DateTime utcNow)
    {
      FeederGeographyIpRange geographyIpRange = null;
      long diffMsec;
      ILogger log = Log;
      lock (_lockFilePositions)
      {
        _watchFindGeoByIp.Start();
        try
        {
          if (0 < _countRecords) { geographyIpRange = FindByFixedLengthPositions(addressBytes); }
          else { geographyIpRange = FindByCachedListFilePositions(addressBytes); }
        }
        catch (Exception e) { if (null != log) { log.Exception(e, LoggerOptions.None, LoggerLevel.Fatal); } }
        diffMsec = (long)_watchFindGeoByIp.Stop(true);
      }
      _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyFindGeoByIp, utcNow, 0L, null != geographyIpRange, diffMsec, false,
        null, null, TimeIntervalKeyFindGeoByIpDescription);
      return geographyIpRange;
    }

    /// <summary>
    /// Binary search over ranges in ascending order. The midpoint rounds up: with 5 entries low 0
    /// and high 4 give index 2. If the address lies beyond entry 2's end, low becomes 3 and the
    /// next index is 3 + ceil(0.5) = 4.
    /// </summary>
    private FeederGeographyIpRange FindByCachedListFilePositions(byte[] addressBytes)
    {
      int cntList = _listFilePositions?.Count ?? 0;
      if (0 == cntList) { return null; }
      FeederGeographyIpRange geographyIpRange = null;
      ILogger log = Log;
      RangeData rangeData;
      int low = 0;
      int high = cntList - 1;
      int index = -1, indexPrevious;
      while (high >= low)
      {
        indexPrevious = index;
        index = low + (int)Math.Ceiling((double)(high - low) / 2);
        // Stops if the same index comes up twice, guarding against a search that no longer
        // narrows.
        if (index == indexPrevious || index < 0 || index >= cntList) { break; }
        rangeData = _listFilePositions[index];
        // A match needs start ≤ address ≤ end. An address in a gap between ranges ends the search
        // with null.
        if (IPAddressUtility.CompareIPAddresses(addressBytes, rangeData.IpRangeStart) >= 0)
        {
          if (IPAddressUtility.CompareIPAddresses(addressBytes, rangeData.IpRangeEnd) <= 0)
          { geographyIpRange = FindByPosition(rangeData.Position); break; }
          else { low = index + 1; }
        }
        else { high = index - 1; }
      }
      return geographyIpRange;
    }

    /// <summary>
    /// Same search as the list version, but each probe reads a record from disk at index ×
    /// _recordSize. For example, with 48-byte records index 1,000 is read at offset 48,000.
    /// </summary>
    private FeederGeographyIpRange FindByFixedLengthPositions(byte[] addressBytes)
    {
      long cntRecords = _countRecords;
      if (0 == cntRecords || 0 == _recordSize) { return null; }
      FeederGeographyIpRange geographyIpRange = null;
      ILogger log = Log;
      long position;
      long low = 0;
      long high = cntRecords - 1;
      long index = -1, indexPrevious;
      while (high >= low)
      {
        indexPrevious = index;
        index = low + (long)Math.Ceiling((double)(high - low) / 2);
        if (index == indexPrevious || index < 0 || index >= cntRecords) { break; }
        position = index * _recordSize;
        FeederGeographyIpRange feeder = FindByPosition(position);
        if (IPAddressUtility.CompareIPAddresses(addressBytes, feeder.IpRangeStart) >= 0)
        {
          if (IPAddressUtility.CompareIPAddresses(addressBytes, feeder.IpRangeEnd) <= 0)
          { geographyIpRange = feeder; break; }
          else { low = index + 1; }
        }
        else { high = index - 1; }
      }
      return geographyIpRange;
    }

    /// <summary>
    /// Uses fixed-length offsets when that mode holds the index, otherwise the list entry's stored
    /// offset. Negative or out-of-range indexes return null.
    /// </summary>
    public FeederGeographyIpRange FindByIndex(int index)
    {
      FeederGeographyIpRange geographyIpRange = null;
      if (0 <= index)
      {
        lock (_lockFilePositions)
        {
          if (0 < _countRecords && 0 < _recordSize && index < _countRecords)
          { geographyIpRange = FindByPosition(index * _recordSize); }
          else
          {
            if (index < (_listFilePositions?.Count ?? 0))
            { geographyIpRange = FindByPosition(_listFilePositions[index].Position); }
          }
        }
      }
      return geographyIpRange;
    }

    /// <summary>
    /// Callers must hold _lockFilePositions, since Seek and ReadData share one file position. Any
    /// read failure returns null.
    /// </summary>
    private FeederGeographyIpRange FindByPosition(long position)
    {
      FeederGeographyIpRange geographyIpRange = new FeederGeographyIpRange();
      try
      {
        _binaryFileRead.Seek(position, SeekOrigin.Begin);
        _binaryFileRead.ReadData(geographyIpRange);
      }
      catch (Exception) { geographyIpRange = null; }
      return geographyIpRange;
    }

    /// <summary>
    /// Only runs without a connection. It saves the record count on the file before closing it
    /// without deleting, and empties both modes so Count drops to zero.
    /// </summary>
    public void Term()
    {
      if (!UseConnection)
      {
        lock (_lockFilePositions)
        {
          if (null != _binaryFileRead) { _binaryFileRead.CountRecords = _countRecords; }
          _countRecords = 0;
          _listFilePositions = null;
          _recordSize = 0;
          CloseFile(_binaryFileRead, false, Log);
        }
      }
    }

    /// <summary>
    /// Clears and refills the geography cache from the base dictionary, taking only single-address
    /// ranges (start equals end) keyed by that address, up to _maxCacheSize entries.
    /// </summary>
    public void CacheSingleIpRangeForUnitTest()
    {
      lock (_lockDictionary)
      {
        DateTime startCacheTimestamp = DateTime.UtcNow;
        if (null == _dictionaryCacheGeographyIpRange) { _dictionaryCacheGeographyIpRange = new ConcurrentDictionary<IPAddressStruct, CachedGeographyIpRange>(Environment.ProcessorCount, _maxCacheSize * 2 + 1); }
        _dictionaryCacheGeographyIpRange.Clear();
        foreach (FeederGeographyIpRange geographyIpRange in _dictionary.Values)
        {
          if (_dictionaryCacheGeographyIpRange.Count < _maxCacheSize)
          {
            if (geographyIpRange.IpRangeEnd.Equals(geographyIpRange.IpRangeStart))
            {
              IPAddressStruct addr = new IPAddressStruct(geographyIpRange.IpRangeEnd);
              if (_dictionaryCacheGeographyIpRange.TryAdd(addr, new CachedGeographyIpRange(geographyIpRange, startCacheTimestamp)))
              { Interlocked.Increment(ref _countCachedGeographyIpRanges); }
            }
          }
        }
      }
    }

    /// <summary>
    /// Opens the file and replaces the active lookup data under the lock, then closes and deletes
    /// the previous file and removes every other file matching FilePattern in the working
    /// directory. If the file has no first record, the current data stays and success is still
    /// reported.
    /// </summary>
    private bool UpdateFilePositions(string filePath)
    {
      if (!File.Exists(filePath)) { return false; }

      bool success = true;

      ILogger log = Log;
      LoggerTimer loggerTimer = new LoggerTimer(log, " (file=" + filePath + ")");
      BinaryFile binaryFileNew = null;
      BinaryFile binaryFileOld = null;
      try
      {
        // With a connection, the first load takes the change date from the file name.
        if (UseConnection && DateTime.MinValue == MaxChangeDateUtc)
        {
          MaxChangeDateUtc = GetDateTimeFromFileName(filePath);
        }

        FileInfo fileInfo = new FileInfo(filePath);
        binaryFileNew = new BinaryFile(filePath);
        FeederGeographyIpRange feeder = new FeederGeographyIpRange();
        long positionDataStart = 0;
        binaryFileNew.Log = log;
        binaryFileNew.Data = feeder;
        binaryFileNew.OpenRead();
        Stream readerStream = binaryFileNew.ReaderStream;

        if (binaryFileNew.ReadData())
        {
          positionDataStart = readerStream.Position;
          // The record size is the stream position after the first record. For example, a
          // 2,400,000-byte file whose first record ends at 48 gives 50,000 records.
          long cntRecords = fileInfo.Length / positionDataStart;
          // Disk search needs both a version-5 record and a count at or above
          // MinRecordsToForceSearchToDisk; otherwise the list is built.
          if (FeederVersionUnified <= feeder.Version && MinRecordsToForceSearchToDisk <= cntRecords)
          {
            lock (_lockFilePositions)
            {
              // The old file is only set aside here and is closed after the lock, so lookups
              // switch atomically to the new file.
              if (null != _binaryFileRead) { binaryFileOld = _binaryFileRead; binaryFileOld.CountRecords = _countRecords; }
              _binaryFileRead = binaryFileNew;
              _countRecords = cntRecords;
              _listFilePositions = null;
              _recordSize = positionDataStart;
            }
          }
          else
          {
            List<RangeData> filePositions = new List<RangeData>(Math.Max(_previousCapacity, DefaultCapacityFilePositions));
            positionDataStart = 0;
            // A do-while is used because the first record was already read; each entry's offset is
            // where the previous record ended, starting at 0.
            do
            {
              filePositions.Add(new RangeData(positionDataStart, feeder));
              positionDataStart = readerStream.Position;
              loggerTimer.Counter++;
            }
            while (binaryFileNew.ReadData());

            if (0 < filePositions.Count)
            {
              _previousCapacity = filePositions.Count;

              lock (_lockFilePositions)
              {
                if (null != _binaryFileRead) { binaryFileOld = _binaryFileRead; binaryFileOld.CountRecords = _countRecords; }
                _binaryFileRead = binaryFileNew;
                _countRecords = 0;
                _listFilePositions = filePositions;
                _recordSize = 0;
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // A warn-level failure with nothing loaded ends the first-iteration state, so
        // IsReadyForProcessing then waits for a newer input file.
        if (0 == CountRecordsOrListFilePositions && Logger.IsExceptionWarnLevel(e)) { IsFirstReadIteration = false; }
        success = false;
        binaryFileNew?.Close();
        if (null != log) { log.Exception(e); }
      }
      finally
      {
        // Cleared on every outcome so DirectoryWorkingFileName returns to the base working name.
        _isNewInputPending = false;
        // The previous file is deleted only after a successful swap, so a failed load keeps
        // serving the old file.
        if (success) { CloseFile(binaryFileOld, true, log); }
      }
      if (success)
      {
        string currDir = DirectoryWorking;
        if (Directory.Exists(currDir))
        {
          string[] fileNames = Directory.GetFiles(currDir, FilePattern);
          int count = fileNames.Length;
          int cntDelete = 0;
          string currentFileName;
          for (int i = 0; i < count; i++)
          {
            currentFileName = fileNames[i];
            if (currentFileName != filePath && FileUtility.DeleteSafe(currentFileName, log, LoggerLevel.Warn)) { cntDelete++; }
          }
          if (0 < cntDelete) { loggerTimer.Suffix = string.Format("removals={0}", cntDelete); }
        }
      }
      loggerTimer.Stop();
      return success;
    }

    /// <summary>
    /// Close and optional delete errors are logged at warn level and not rethrown, so the caller's
    /// swap still completes.
    /// </summary>
    private void CloseFile(BinaryFile binaryFile, bool doDelete, ILogger log)
    {
      if (null != binaryFile)
      {
        try
        {
          binaryFile.Close();
          if (doDelete) { FileUtility.DeleteSafe(binaryFile.Name); }
        }
        catch (Exception e) { if (null != log) { log.Exception(e, LoggerOptions.None, LoggerLevel.Warn); } }
      }
    }

    #     endregion
    #     region Private

    /// <summary>
    /// Removes entries cached before now minus _maxSecsToCache; with 3,600 seconds, an entry cached
    /// 3,700 seconds ago goes. Counters drop only when TryRemove succeeds, so concurrent removals
    /// cannot decrement twice. The numbers removed are reported as metrics.
    /// </summary>
    private void CleanCachedItems(DateTime utcNow)
    {
      DateTime maxTimestamp = utcNow.AddSeconds(-_maxSecsToCache);
      int geographyCount = 0;
      int prefixCount = 0;
      if (null != _dictionaryCacheGeographyIpRange)
      {
        foreach (KeyValuePair<IPAddressStruct, CachedGeographyIpRange> entry in _dictionaryCacheGeographyIpRange)
        {
          if (maxTimestamp > entry.Value.StartCacheTimestamp)
          {
            CachedGeographyIpRange cached;
            if (_dictionaryCacheGeographyIpRange.TryRemove(entry.Key, out cached))
            {
              Interlocked.Decrement(ref _countCachedGeographyIpRanges);
              geographyCount++;
            }
          }
        }
      }

      if (null != _dictionaryCacheIpPrefix)
      {
        foreach (KeyValuePair<IPAddressStruct, CachedIpPrefix> entry in _dictionaryCacheIpPrefix)
        {
          if (maxTimestamp > entry.Value.StartCacheTimestamp)
          {
            CachedIpPrefix cached;
            if (_dictionaryCacheIpPrefix.TryRemove(entry.Key, out cached))
            {
              Interlocked.Decrement(ref _countCachedIpPrefixes);
              prefixCount++;
            }
          }
        }
      }

      if (0 < geographyCount || 0 < prefixCount)
      {
        if (null != _timeIntervalMetricJob)
        {
          if (0 < geographyCount)
          {
            _timeIntervalMetricJob.AddMetric(TimeIntervalKeyFindGeoByIpCacheCleanup, utcNow,
              0L, true, geographyCount, false, null, null, TimeIntervalKeyFindGeoByIpCacheCleanupDescription);
          }
          if (0 < prefixCount)
          {
            _timeIntervalMetricJob.AddMetric(TimeIntervalKeyFindPrefixByIpCacheCleanup, utcNow,
              0L, true, prefixCount, false, null, null, TimeIntervalKeyFindPrefixByIpCacheCleanupDescription);
          }
        }
      }
    }

    #     endregion
    #   endregion
  }
}
