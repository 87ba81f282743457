using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
  /// <summary>
  /// Provides all monitor application data.
  /// </summary>
  public class MonitorProcessData : BaseVersionedData, ICloneable, IEquatable<MonitorProcessData>, IJsonReaderWriter, IRandomize
  {
    #region Public: Const, Static Properties, Member variable

    /// <summary>
    /// The current data version
    /// </summary>
    public const byte CurrentVersionValue = 2;

    /// <summary>
    /// Class name used in internal querying.
    /// </summary>
    public const string ClassName = "MonitorProcessData";

    /// <summary>
    /// Randomize parameter key prefix - Age.
    /// </summary>
    public const string RandomizeAgeKey = "MonitorProcessData.Age";

    /// <summary>
    /// Randomize parameter key prefix - ProcessCpu.
    /// </summary>
    public const string RandomizeCpuPercentageKey = "MonitorProcessData.CpuPercentage";

    /// <summary>
    /// Randomize parameter key prefix - ProcessMemoryBytes.
    /// </summary>
    public const string RandomizeMemoryBytesKey = "MonitorProcessData.MemoryBytes";

    /// <summary>
    /// Randomize parameter key prefix - ProcessMemoryBytesPercentage.
    /// </summary>
    public const string RandomizeMemoryBytesPercentageKey = "MonitorProcessData.MemoryBytesPercentage";

    /// <summary>
    /// Randomize parameter key prefix - ProcessThreads.
    /// </summary>
    public const string RandomizeThreadCountKey = "MonitorProcessData.ThreadCount";

    /// <summary>
    /// Randomize parameter key prefix - Version.
    /// </summary>
    public const string RandomizeVersionKey = "MonitorProcessData.Version";

    /// <summary>
    /// Randomize parameter key prefix - ProcessHandles.
    /// </summary>
    public const string RandomizeHandleCountKey = "MonitorProcessData.HandleCount";

    #region Private

    /// <summary>
    /// The constant variable used for accessing the Json array size for v1 data.
    /// </summary>
    private const int JsonSizeV1 = 6;

    /// <summary>
    /// The description format for the time interval monitor metrics.
    /// </summary>
    private const string TimeIntervalMonitorDescriptionFormat = "This measures the \"{0}\" by this process.<br/>The success count represents the #-of-measurements taken, whereby there should be one every ~5 minutes (failures aren't applicable).";

    /// <summary>
    /// The startup time UTC
    /// </summary>
    private static DateTime _startupTimeUtc = DateTime.MinValue;

    /// <summary>
    /// The _previous snapshot UTC
    /// </summary>
    private static DateTime _prevSnapshotUtc;

    /// <summary>
    /// See <see cref="UserName" />.
    /// </summary>
    private static string _userName;

    /// <summary>
    /// Indicates if the user name has been queried for.
    /// </summary>
    private static bool _hasQueriedUserName;

    /// <summary>
    /// Parsed informational-version data.
    /// </summary>
    private static MonitorInformationalVersionData _informationalVersionData;

    /// <summary>
    /// Indicates if the informational-version data is valid.
    /// </summary>
    private static bool _isInformationalVersionDataValid;

    /// <summary>
    /// Locking object.
    /// </summary>
    private static readonly object _lockObject = new object();

    /// <summary>
    /// The user name lock object
    /// </summary>
    private static readonly object _lockUserName = new object();

    /// <summary>
    /// The process count
    /// </summary>
    private static readonly int _processorCount = Environment.ProcessorCount;

    /// <summary>
    /// The previous total process time
    /// </summary>
    private static TimeSpan _prevTotalProcessorTime = TimeSpan.Zero;

    /// <summary>
    /// See <see cref="CpuPercentage" />.
    /// </summary>
    private float _cpuPercentage;

    /// <summary>
    /// See <see cref="MemoryBytesPercentage" />.
    /// </summary>
    private float _memoryBytesPercentage;

    /// <summary>
    /// See <see cref="ThreadCount" />.
    /// </summary>
    private int _threadCount;

    /// <summary>
    /// See <see cref="MemoryBytes" />.
    /// </summary>
    private long _memoryBytes;

    /// <summary>
    /// See <see cref="Age" />.
    /// </summary>
    private TimeSpan _age;

    /// <summary>
    /// See <see cref="HandleCount" />.
    /// </summary>
    private int _handleCount;

    #endregion

    /// <summary>
    /// See <see cref="BasePriority" />.
    /// </summary>
    public static int BasePriority
    {
      // A fresh Process handle is taken on each read and disposed of right away, so the value is
      // never cached. The same applies to the following process properties.
      get
      {
        using (Process process = Process.GetCurrentProcess())
        {
          return process.BasePriority;
        }
      }
    }

    /// <summary>
    /// See <see cref="Id" />.
    /// </summary>
    public static int Id
    {
      get { return ProcessUtility.CurrentProcessId; }
    }

    /// <summary>
    /// See <see cref="Name" />.
    /// </summary>
    public static string Name
    {
      get { return ProcessUtility.ApplicationName; }
    }

    /// <summary>
    /// Gets the monitor description for <see cref="CpuPercentage" /> .
    /// </summary>
    public static readonly string MonitorDescriptionCpu = string.Format(TimeIntervalMonitorDescriptionFormat, "%-CPU used");

    /// <summary>
    /// Gets the monitor description for <see cref="HandleCount" /> .
    /// </summary>
    public static readonly string MonitorDescriptionHandles = string.Format(TimeIntervalMonitorDescriptionFormat, "#-of-Handles used");

    /// <summary>
    /// Gets the monitor description for <see cref="MemoryBytesPercentage" /> .
    /// </summary>
    public static readonly string MonitorDescriptionMemory = string.Format(TimeIntervalMonitorDescriptionFormat, "%-Memory used");

    /// <summary>
    /// Gets the monitor description for <see cref="ThreadCount" /> .
    /// </summary>
    public static readonly string MonitorDescriptionThreads = string.Format(TimeIntervalMonitorDescriptionFormat, "#-of-Threads used");

    /// <summary>
    /// Gets the monitor process priority class.
    /// </summary>
    /// <value>
    /// The process priority class.
    /// </value>
    public static ProcessPriorityClass PriorityClass
    {
      get
      {
        using (Process process = Process.GetCurrentProcess())
        {
          return process.PriorityClass;
        }
      }
    }

    /// <summary>
    /// See <see cref="PrivateMemorySize64" />.
    /// </summary>
    public static long PrivateMemorySize64
    {
      get
      {
        using (Process process = Process.GetCurrentProcess())
        {
          return process.PrivateMemorySize64;
        }
      }
    }

    /// <summary>
    /// See <see cref="TotalProcessorTime" />.
    /// </summary>
    public static TimeSpan TotalProcessorTime
    {
      get
      {
        using (Process process = Process.GetCurrentProcess())
        {
          return process.TotalProcessorTime;
        }
      }
    }

    /// <summary>
    /// Gets the startup time.
    /// </summary>
    /// <value>
    /// The startup time.
    /// </value>
    public static DateTime StartTime
    {
      get { return _startupTimeUtc; }
    }

    /// <summary>
    /// Gets the name of the user.
    /// </summary>
    /// <value>
    /// The name of the user.
    /// </value>
    public static string UserName
    {
      get { lock (_lockUserName) return _userName; }
    }

    /// <summary>
    /// Gets the version information for the current process.
    /// </summary>
    /// <value>
    /// The file-version string (e.g. 1.2.3.4).
    /// </value>
    public static string ApplicationVersion
    {
      get { return ProcessUtility.ApplicationVersion; }
    }

    /// <summary>
    /// Gets the version information for the current process.
    /// </summary>
    /// <value>
    /// The informational-version string.
    /// </value>
    public static string ApplicationInformationalVersion
    {
      get { return ProcessUtility.ApplicationInformationalVersion; }
    }

    /// <summary>
    /// Gets the version information for the current process.
    /// </summary>
    /// <value>
    /// The informational-version data; otherwise, null if the informational-version is not in JSON format.
    /// </value>
    public static MonitorInformationalVersionData ApplicationInformationalVersionData
    {
      get
      {
        // Once a valid result has been parsed, it is returned on every later call without parsing
        // again. An invalid or missing result is parsed again on every call.
        if (_isInformationalVersionDataValid)
          return _informationalVersionData;

        JsonObject jsonObject = ProcessUtility.ApplicationInformationalVersionJson;
        // If there is no JSON informational version, this returns whatever was cached before,
        // which is null when nothing has been cached.
        if (jsonObject == null)
          return _informationalVersionData;

        var value = new MonitorInformationalVersionData();

        // Only a JSON object, not an array or a scalar, can hold the version data. Any other shape
        // is marked invalid and logged as a warning.
        _isInformationalVersionDataValid = jsonObject.DictionaryObject != null;

        if (_isInformationalVersionDataValid)
        {
          value.Read(jsonObject.DictionaryObject);
          _isInformationalVersionDataValid = value.IsDataValid();
        }

        ILogger log = LoggerSingleton.ILog;

        // These static fields are read and written without a lock, so concurrent first calls may
        // each parse and log once.
        if (_isInformationalVersionDataValid)
        {
          _informationalVersionData = value;

          if (log != null)
          {
            JsonObject jsonObjectToWrite;
            _informationalVersionData.Write(out jsonObjectToWrite);
            log.From("MonitorProcessData", "ApplicationInformationalVersionData", 163).Info("AssemblyInformationalVersion JSON object:\r\n"
            + jsonObjectToWrite.ToStringFormatted());
          }
        }
        else
        {
          if (log != null)
            log.From("MonitorProcessData", "ApplicationInformationalVersionData", 168)
              ?.Warn("AssemblyInformationalVersion JSON object is invalid. (json=" + jsonObject.ToStringFormatted() +
                     ")");
        }

        return _informationalVersionData;
      }
    }

    #endregion

    #region Public: Properties

    /// <summary>
    /// Gets or sets the age.
    /// </summary>
    /// <value>
    /// The age.
    /// </value>
    public TimeSpan Age
    {
      get { return _age; }
      set { _age = value; }
    }

    /// <summary>
    /// Gets or sets the cpu percentage.
    /// </summary>
    /// <value>
    /// The cpu percentage.
    /// </value>
    public float CpuPercentage
    {
      get { return _cpuPercentage; }
      set { _cpuPercentage = value; }
    }

    /// <summary>
    /// Gets or sets the memory bytes.
    /// </summary>
    /// <value>
    /// The memory bytes.
    /// </value>
    public long MemoryBytes
    {
      get { return _memoryBytes; }
      set { _memoryBytes = value; }
    }

    /// <summary>
    /// Gets or sets the memory bytes percentage.
    /// </summary>
    /// <value>
    /// The memory bytes percentage.
    /// </value>
    public float MemoryBytesPercentage
    {
      get { return _memoryBytesPercentage; }
      set { _memoryBytesPercentage = value; }
    }

    /// <summary>
    /// Gets or sets the thread count.
    /// </summary>
    /// <value>
    /// The thread count.
    /// </value>
    public int ThreadCount
    {
      get { return _threadCount; }
      set { _threadCount = value; }
    }

    /// <summary>
    /// Gets or sets the handle count.
    /// </summary>
    /// <value>
    /// The handle count.
    /// </value>
    public int HandleCount
    {
      get { return _handleCount; }
      set { _handleCount = value; }
    }

    /// <summary>
    /// Gets the current data version.
    /// </summary>
    /// <value>
    /// The current data version.
    /// </value>
    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    #endregion

    #region Public: Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public MonitorProcessData()
    {
    }

    /// <summary>
    /// Copying constructor.
    /// </summary>
    /// <param name="copyFrom">
    /// The object to copy from.
    /// </param>
    public MonitorProcessData(MonitorProcessData copyFrom)
      : base(copyFrom)
    {
      _age = copyFrom._age;
      _cpuPercentage = copyFrom._cpuPercentage;
      _memoryBytes = copyFrom._memoryBytes;
      _memoryBytesPercentage = copyFrom._memoryBytesPercentage;
      _threadCount = copyFrom._threadCount;
      _handleCount = copyFrom._handleCount;
    }

    #endregion

    #region Public: Init Method

    /// <summary>
    /// Initializes this instance. This method can safely be called multiple times.
    /// </summary>
    public static void Init()
    {
      // This is read before taking the lock. The machine startup time is preferred as the process
      // start time, and the current UTC time is used only when the machine value is still
      // MinValue.
      DateTime dt = MonitorMachineData.StartupTimeUtc;

      lock (_lockObject)
      {
        // The MinValue and Zero sentinels make repeated Init calls harmless, because each value is
        // set only once.
        if (_startupTimeUtc.Equals(DateTime.MinValue))
        {
          _startupTimeUtc = !dt.Equals(DateTime.MinValue) ? dt : DateTime.UtcNow; // in UTC
          // The first CPU interval in Update is measured from startup, so the snapshot time starts
          // equal to the startup time.
          _prevSnapshotUtc = _startupTimeUtc;
        }

        if (_prevTotalProcessorTime.Equals(TimeSpan.Zero))
        {
          _prevTotalProcessorTime = TotalProcessorTime;
        }
      }

      // This is evaluated here only to parse and log the informational version early; the result
      // is thrown away.
      var _ = ApplicationInformationalVersionData;
    }

    #endregion

    #region Public: GetStaticMonitorContent Method

    /// <summary>
    /// Gets the content as an HTML table that contains the process information.
    /// </summary>
    /// <param name="format">
    /// The monitor format.
    /// </param>
    /// <returns>
    /// HTML table
    /// </returns>
    public static string GetStaticMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter(256);

      writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "status:process (static)", true));

      writer.Table()
        .Tr()
        .Th("Name")
        .Th("Version")
        .Th("Informational-Version")
        .Th("ID")
        .Th("Priority")
        .Th("Build-Type")
        .Th("Platform")
        .Th("Startup-Time (UTC)")
        .Th("User-Name")
        .TrEnd();

      using (Process process = Process.GetCurrentProcess())
      {
        // The parsed JSON summary is preferred. The raw informational-version string is the
        // fallback when the data is missing or invalid.
        string infoString = ApplicationInformationalVersionData?.GetMonitorContent(MonitorFormat.Nut) ??
                            ApplicationInformationalVersion;

        writer.Tr()
          .Td(Name)
          .Td(ApplicationVersion)
          .Td(infoString)
          .Td(process.Id)
          .Td(process.PriorityClass)
          .Td("Release")
          .Td(Environment.Is64BitProcess ? "64 bit" : "32 bit")
          .Td(DateTimeUtility.GetString(_startupTimeUtc))
          .Td(UserName ?? "&nbsp;")
          .TrEnd();

        writer.TableEnd();
      }

      return writer.ToString();
    }

    #endregion

    #region Public: GetVersionParameters Method

    /// <summary>
    /// Gets the randomize parameters that are version specific. A special character will be appended to the
    /// parameter keys based on the given version. If the given version number is greater than the current data version (e.g.
    /// CurrentVersion), then only parameters for version 1 will be returned. Otherwise, only parameters
    /// for the given version will be returned.
    /// </summary>
    /// <param name="version"> The version to get the randomize parameters for. </param>
    /// <param name="parameters">
    /// The application randomize parameters. If null, adds random values for all randomize parameters.
    /// If not null, only adds missing parameters based on its random settings.
    /// </param>
    /// <returns> Randomize parameters </returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion

    #region Public: LogCurrentPrimaryMemorySize64 Method

    /// <summary>
    /// Logs the monitor process data information.
    /// </summary>
    /// <param name="log">
    /// See <see cref="MivoRia.Common.Interfaces.Core.ILogger" />.
    /// </param>
    /// <param name="info">
    /// The information (e.g. shut downed).
    /// </param>
    public static void LogCurrentPrimaryMemorySize64(ILogger log, string info)
    {
      try
      {
        if (log != null)
          log.Info("{0} - memory={1:n0}", info, PrivateMemorySize64);
      }
      catch (Exception e)
      {
        // This runs only when log.Info throws, so log is never null in this path.
        log.Exception(e, LoggerOptions.None);
      }
    }

    #endregion

    #region Private: QueryUserName Method

    /// <summary>
    /// Queries the name of the user.
    /// </summary>
    private static void QueryUserName()
    {
      // The check and the query run under separate lock sections, so two concurrent first calls
      // may both run the query. The last result written wins.
      lock (_lockUserName)
      {
        if (_hasQueriedUserName)
          return;
      }

      ILogger log = LoggerSingleton.ILog;
      string userName = null;

      try
      {
        int pid = Id;
        var managementObject = new ManagementObjectUtility();

        Dictionary<string, object> queryObject = managementObject.GetValues(new[] { ManagementObjectUtility.GetOwner }, pid.ToString(), null);
        if (queryObject.ContainsKey(ManagementObjectUtility.GetOwner))
          userName = (string)queryObject[ManagementObjectUtility.GetOwner];
      }
      catch (Exception ex)
      {
        if (log != null)
          log.Exception(ex, LoggerOptions.None);
      }

      // The queried flag is set even when the lookup failed, so a failed lookup is never retried
      // and UserName stays null.
      lock (_lockUserName)
      {
        _hasQueriedUserName = true;
        _userName = userName;
      }
    }

    #endregion

    #region Public: Serialization - Json/Binary

    /// <summary>
    /// See <see cref="ICloneable" />.
    /// </summary>
    /// <returns>
    /// See <see cref="ICloneable" />.
    /// </returns>
    public object Clone()
    {
      return new MonitorProcessData(this);
    }

    /// <summary>
    /// See <see cref="IBinaryWriter" />.
    /// </summary>
    /// <param name="writer">
    /// See <see cref="IBinaryWriter" />.
    /// </param>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      var version = Version;

      // The binary order must match Read: age ticks, CPU, threads, memory, memory percentage, then
      // handles only when the version is 2 or higher. Version-1 records have no handle field.
      writer.Write(_age.Ticks);
      writer.Write(_cpuPercentage);
      writer.Write(_threadCount);
      writer.Write(_memoryBytes);
      writer.Write(_memoryBytesPercentage);

      if (version > 1)
        writer.Write(_handleCount);
    }

    /// <summary>
    /// See <see cref="IBinaryReader" />.
    /// </summary>
    /// <param name="reader">
    /// See <see cref="IBinaryReader" />.
    /// </param>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      var version = Version;

      _age = new TimeSpan(reader.ReadInt64());
      _cpuPercentage = reader.ReadSingle();
      _threadCount = reader.ReadInt32();
      _memoryBytes = reader.ReadInt64();
      _memoryBytesPercentage = reader.ReadSingle();

      // Version comes from base.Read, so v1 streams stop before the handle count, which keeps its
      // previous value.
      if (version > 1)
        _handleCount = reader.ReadInt32();
    }

    /// <summary>
    /// See <see cref="IJsonWriter" />.
    /// </summary>
    /// <param name="writer">
    /// See <see cref="IJsonWriter" />.
    /// </param>
    public void Write(out JsonObject writer)
    {
      // Capacity is a hint only. A v2 record holds seven entries, with the handle count last.
      IList<JsonObject> list = new List<JsonObject>(JsonSizeV1);
      var version = Version;

      list.Add(new JsonObject((long)version));
      list.Add(new JsonObject(_age));
      list.Add(new JsonObject(_cpuPercentage));
      list.Add(new JsonObject((long)_threadCount));
      list.Add(new JsonObject(_memoryBytes));
      list.Add(new JsonObject(_memoryBytesPercentage));

      if (version > 1)
        list.Add(new JsonObject((long)_handleCount));

      writer = new JsonObject(list);
    }

    /// <summary>
    /// See <see cref="IJsonReader" />.
    /// </summary>
    /// <param name="reader">
    /// See <see cref="IJsonReader" />.
    /// </param>
    public void Read(JsonObject reader)
    {
      // The six-entry v1 size is the minimum checked here. The seventh entry is read only when the
      // version is greater than 1.
      reader.ValidateArray(JsonSizeV1);

      var list = reader.ArrayObject;
      var i = 0;

      Version = (byte)list[i++].IntegerObject;
      _age = list[i++].TimeSpanObject;
      _cpuPercentage = (float)list[i++].FloatObject;
      _threadCount = (int)list[i++].IntegerObject;
      _memoryBytes = list[i++].IntegerObject;
      _memoryBytesPercentage = (float)list[i++].FloatObject;

      // This indexes the seventh element for v2 data. A v2 array with only six entries is not
      // caught by the size check above.
      if (Version > 1)
        _handleCount = (int)list[i++].IntegerObject;
    }

    #endregion

    #region Public: Monitoring Methods

    /// <summary>
    /// Gets the monitor header.
    /// </summary>
    /// <param name="format">
    /// See <see cref="MivoRia.Common.Interfaces.Core.IMonitorReader" />.
    /// </param>
    /// <returns>
    /// See <see cref="MivoRia.Common.Interfaces.Core.IMonitorReader" />.
    /// </returns>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      // The header columns must stay in the same order as the cells in GetMonitorContent.
      var writer = new HtmlWriter(128);

        writer
          .Th("Process Uptime")
          .Th("Process CPU [%]")
          .Th("Process Threads")
          .Th("Process Handles")
          .Th("Process Memory Usage");

      return writer.ToString();
    }

    /// <summary>
    /// Gets the monitor content.
    /// </summary>
    /// <param name="format">
    /// See <see cref="MivoRia.Common.Interfaces.Core.IMonitorReader" />.
    /// </param>
    /// <returns>
    /// See <see cref="MivoRia.Common.Interfaces.Core.IMonitorReader" />.
    /// </returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter(256);

      writer
        .Td(TimeSpanUtility.GetString(_age, TimeSpanUtility.Format.Days), "right")
        .Td(_cpuPercentage.ToString("f2", CultureInfo.InvariantCulture),
          "right")
        .Td(_threadCount.ToString(CultureInfo.InvariantCulture), "right")
        .Td(_handleCount.ToString(CultureInfo.InvariantCulture), "right")
        .Td()
        .Nobr(string.Format(CultureInfo.InvariantCulture, "{0:n0} ({1:f2}%)", _memoryBytes,
          _memoryBytesPercentage))
        .TdEnd();

      return writer.ToString();
    }

    #endregion

    #region Public: Idioms - SCG/Equals

    /// <summary>
    /// See <see cref="IEquatable{MonitorProcessData}" />.
    /// </summary>
    /// <param name="other">
    /// See <see cref="IEquatable{MonitorProcessData}" />.
    /// </param>
    /// <returns>
    /// See <see cref="IEquatable{MonitorProcessData}" />.
    /// </returns>
    public bool Equals(MonitorProcessData other)
    {
      bool equals = base.Equals(other) && _cpuPercentage.Equals(other._cpuPercentage) &&
                    _memoryBytesPercentage.Equals(other._memoryBytesPercentage) && _threadCount.Equals(other._threadCount) &&
                    _memoryBytes.Equals(other._memoryBytes) && _age.Equals(other._age) && _handleCount.Equals(other._handleCount);

      return equals;
    }

    #endregion

    #region Public: Randomize Method

    /// <summary>
    /// See <see cref="IRandomize" />.
    /// </summary>
    /// <param name="parameters">
    /// The application randomize parameters. If null, adds random values for all randomize parameters.
    /// If not null, only adds missing parameters based on its random settings.
    /// </param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _cpuPercentage = RandomizeUtility.RandomFloat(parameters, RandomizeCpuPercentage);
      _memoryBytesPercentage = RandomizeUtility.RandomFloat(parameters, RandomizeMemoryBytesPercentage);
      _threadCount = RandomizeUtility.RandomInt(parameters, RandomizeThreadCount);
      _memoryBytes = RandomizeUtility.RandomLong(parameters, RandomizeMemoryBytes);
      _age = RandomizeUtility.RandomTimeSpan(parameters, RandomizeAge);

      // Handle counts exist only from version 2. For a v1 randomized instance the handle count
      // keeps its prior value, normally 0.
      if (Version > 1)
        _handleCount = RandomizeUtility.RandomInt(parameters, RandomizeHandleCount);
    }

    #endregion

    #region Public: Update Method

    /// <summary>
    /// Updates this instance.
    /// </summary>
    /// <param name="metricJob">
    /// The metric job to add monitor metrics to.
    /// </param>
    public void Update(TimeIntervalMetricJob metricJob = null)
    {
      // The user-name lookup runs once and is cached. Later calls return immediately.
      QueryUserName();

      var timeStamp = DateTime.UtcNow; // in UTC
      var elapsedInterval = timeStamp - _prevSnapshotUtc;
      // The CPU capacity for the interval is wall time multiplied by the core count. Example: 300
      // seconds on 4 cores gives 1200 CPU-seconds, so 60 CPU-seconds used reads as 5%.
      var maxCpuPercentageTime = elapsedInterval.TotalSeconds * _processorCount;

      // The snapshot time and the processor-time baseline both move forward on every call. The
      // statics are updated without a lock, so concurrent Update calls distort each other's
      // intervals.
      _prevSnapshotUtc = timeStamp;

      Process process = Process.GetCurrentProcess();

      try
      {
        TimeSpan endTimeSpan = process.TotalProcessorTime;
        TimeSpan elapsedTimeSpan = endTimeSpan - _prevTotalProcessorTime;
        double elapsedTime = elapsedTimeSpan.TotalSeconds;

        _prevTotalProcessorTime = endTimeSpan;

        // The value is clamped so the CPU percentage never goes above 100. When no time has
        // elapsed, the capacity is 0 and the result depends on GetPercentage handling a zero
        // divisor.
        if (elapsedTime > maxCpuPercentageTime)
          elapsedTime = maxCpuPercentageTime;

        _age = timeStamp - _startupTimeUtc;
        _cpuPercentage = (float)MathUtility.GetPercentage(elapsedTime, maxCpuPercentageTime, 2);
        _memoryBytes = process.WorkingSet64;
        // Working set is measured against the machine memory capacity to three decimals, for
        // example 2 GB of 16 GB gives 12.5%.
        _memoryBytesPercentage =
          (float)MathUtility.GetPercentage(_memoryBytes, MonitorMachineData.MemoryCapacityBytes, 3);
        _threadCount = process.Threads.Count;
        _handleCount = process.HandleCount;
      }
      finally
      {
        process.Dispose();
      }

      if (metricJob != null)
      {
        // Percentages are rounded to whole numbers for the metrics. The rounding is
        // midpoint-to-even, so 12.5 reports as 12.
        metricJob.AddMetric("monitor-process-cpu-%", timeStamp, 0, true,
          (long)Math.Round(_cpuPercentage), false, null, null, MonitorDescriptionCpu);
        metricJob.AddMetric("monitor-process-memory-%", timeStamp, 0, true,
          (long)Math.Round(_memoryBytesPercentage), false, null, null, MonitorDescriptionMemory);
        metricJob.AddMetric("monitor-process-threads", timeStamp, 0, true,
          _threadCount, false, null, null, MonitorDescriptionThreads);
        metricJob.AddMetric("monitor-process-handles", timeStamp, 0, true,
          _handleCount, false, null, null, MonitorDescriptionHandles);
      }
    }

    #endregion

    #region Private: Constants, Member variables

    #region Private: Randomize

    /// <summary>
    /// Gets the randomize age parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAge = new RandomizeParameter(RandomizeAgeKey, 1, 100);

    /// <summary>
    /// Gets the randomize process cpu parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCpuPercentage = new RandomizeParameter(RandomizeCpuPercentageKey, 1, 20);

    /// <summary>
    /// Gets the randomize process memory bytes parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMemoryBytes = new RandomizeParameter(RandomizeMemoryBytesKey, 10000000, 500000000);

    /// <summary>
    /// Gets the randomize process memory bytes percentage parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMemoryBytesPercentage = new RandomizeParameter(RandomizeMemoryBytesPercentageKey, 1, 50);

    /// <summary>
    /// Gets the randomize process thread parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeThreadCount = new RandomizeParameter(RandomizeThreadCountKey, 5, 50);

    /// <summary>
    /// Gets the randomize version parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

    /// <summary>
    /// Gets the randomize process handle parameter.
    /// </summary>
    private static readonly RandomizeParameter RandomizeHandleCount = new RandomizeParameter(RandomizeHandleCountKey, 1, 20000);

    #endregion

    #endregion
  }
}
