/*
 * Runs one feed per scheduled pass in one of two modes chosen by UseConnection. In file mode it
 * copies an input file into a working directory and calls the subclass's DoWorkReading on it. In
 * connection mode it removes old timestamped output files, stamps the feed time and calls the
 * subclass's DoWorkWriting. Each pass adds a FeederMetric to a cached list, which Initialize reads
 * in and Terminate writes back, and which the monitor pages render. Static settings registered
 * through AddParameters are shared by every feeder in the process, and SQL time-outs are counted
 * so only a run of them is logged as an error.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Interfaces.Core;
using AppTypeValue = MivoRia.Common.Core.Install.AutoInstall.ApplicationType;
using Microsoft.Data.SqlClient;

namespace MivoRia.Common.Server.Feeder
{
  /// <summary>
  /// Subclasses supply the header used for every file open, the read and write passes, and Count,
  /// which DoWork records into each metric and uses to decide when the first feed is complete.
  /// </summary>
  public abstract class FeederJob : Job, IMonitorContent
  {
    public const string ClassName = "FeederJob";
    /// <summary>
    /// Takes one format argument, which fills both {0} placeholders.
    /// </summary>
    protected const string MonitorDescriptionFormat =
      "Displays either the {0} totals or a specific {0}'s detailed information "
      + " via the parameter 'id', provided that the process is not a feeder process."
      + "\nAlternatively, you can also search by name via the case-insensitive, "
      + "regular-expression parameter 'name', provided the class type possesses an 'IName' interface."
      + "\nUse the format parameter 'fmt' to return the matched results in another "
      + "format besides HTML, such as: json, csv, binary, binarygzip";
    protected const string ParameterMaxCachedMetricsFormat = "MaxCachedFeederMetrics{0}";
    protected const string ParameterMaxCachedMetricsFormatDescription = "Specifies the max-#-of-cached {0} feeder-metric items.";
    /// <summary>
    /// Initialize caps RunFrequencySec at this value in file mode, so a configured 300 becomes 60
    /// while 30 stays 30.
    /// </summary>
    protected const int DefaultReadRunFrequencySec = 60;
    private const string ParameterMaxItemsForFullScan = "FeederMaxItemsForFullScan";
    private const string ParameterMaxItemsForFullScanDescription = "This specifies the maximum number of feeder items in a query before the WHERE condition is dropped and all items are returned from the query.";
    private const string ParameterSleepMSecWhenAnotherProcessControlsFile = "FeederMaxSleepMSecWhenAnotherProcessControlsFile";
    private const string ParameterSleepMSecWhenAnotherProcessControlsFileDescription =
      "This specifies the msec to sleep (& subsequently retry the IO operations) "
      + "when a feeder file is still controlled by another process.\r\n"
      + "This is to help particularly with oddball IO issues with the OS, or when "
      + "files are still controlled by the FSS having just been transferred, but "
      + "not released fully from having write control over the file.";
    protected const string TimeIntervalKeyBytesFormat = "feeder_{0}_bytes";
    protected const string TimeIntervalKeyBytesFormatDescription = "Counts the #-of-bytes read from or written to the '{0}' feed.  This only collects for successes where new feeder data is read or written.";
    protected const string TimeIntervalKeyRecordsFormat = "feeder_{0}_records";
    protected const string TimeIntervalKeyRecordsFormatDescription = "Counts the #-of-records read from or written to the '{0}' feed.  This only collects for successes where new feeder data is read or written.";
    protected const string TimeIntervalKeySpanMSecFormat = "feeder_{0}_span";
    protected const string TimeIntervalKeySpanMSecFormatDescription = "Counts the #-of-msec to read from or write to the '{0}' feed.  Both successes & failures are collected.";
    protected const byte CurrentCacheVersion = 1;
    protected const int DefaultConvertToByteArrayCapacity = 1024;
    private static readonly ConfigParameterIntegerLimits ParameterMaxItemsForFullScanLimits = new ConfigParameterIntegerLimits(100, 20, 500);
    private static readonly ConfigParameterIntegerLimits ParameterSleepMSecWhenAnotherProcessControlsFileLimits = new ConfigParameterIntegerLimits(1000, 100, 5000);
    /// <summary>
    /// Static and shared by all feeders; it starts at the limit's DefaultInt and changes only
    /// through the callback that AddParameters registers.
    /// </summary>
    public static int MaxItemsForFullScan { get; private set; } = ParameterMaxItemsForFullScanLimits.DefaultInt;
    public static int SleepMSecWhenAnotherProcessControlsFile { get; private set; } = ParameterSleepMSecWhenAnotherProcessControlsFileLimits.DefaultInt;
    /// <summary>
    /// The MaxCachedMetrics setter passes every value through Validate on these limits.
    /// </summary>
    protected static readonly ConfigParameterIntegerLimits MaxCachedMetricLimits = new ConfigParameterIntegerLimits(300, 10, 1000);
    /// <summary>
    /// The MinHoursOldToDelete setter validates against these limits; DeleteOldFiles reads the
    /// value as a whole number of hours.
    /// </summary>
    protected static readonly ConfigParameterIntegerLimits MinHoursOldToDeleteLimits = new ConfigParameterIntegerLimits(24, 0, 168);
    public const string ContentTypeBinary = "application/octet-stream";
    public const string ContentTypeBinaryGzip = "application/gzip";
    public const string ContentTypeCsv = "text/csv";
    public const string ContentTypeHtml = "text/html";
    public const string ContentTypeJson = "application/json";
    public const string MonitorParameterFormat = "fmt";
    public const string MonitorParameterFormatValueBinary = "binary";
    public const string MonitorParameterFormatValueBinaryGzip = "binarygzip";
    public const string MonitorParameterFormatValueCsv = "csv";
    public const string MonitorParameterFormatValueJson = "json";
    public const string MonitorParameterId = "id";
    public const string MonitorParameterName = "name";
    /// <summary>
    /// SqlClient reports a client-side command time-out with SqlException.Number -2;
    /// HandleException checks for it.
    /// </summary>
    private const int SqlTimeoutError = -2;
    /// <summary>
    /// The fifth consecutive time-out, and every one after it until the count resets, is logged at
    /// Error instead of Debug.
    /// </summary>
    private const int SqlTimeoutErrorThreshold = 5;
    /// <summary>
    /// One instance is reused for both reading and writing; OpenFileRead and OpenFileWrite set its
    /// header, compression, log and name again on each open.
    /// </summary>
    protected BinaryFile _binaryFile = new BinaryFile();
    /// <summary>
    /// Holds the result of the most recent IsTimeToDoFullFeed call, and the next field records that
    /// the call has happened.
    /// </summary>
    private bool _hasIsTimeToDoFullFeed;
    private bool _hasIsTimeToDoFullFeedBeenCalled;
    private bool _isCompressed;
    private bool _isFirstFeedComplete;
    /// <summary>
    /// Set by the UseConnectionWithDictionary setter, and cleared after the first successful move
    /// in file mode or after the first dictionary load in connection mode.
    /// </summary>
    private bool _isFirstReadIteration;
    /// <summary>
    /// Set by ForceFullFeed and cleared by the next IsTimeToDoFullFeed call; both reads and writes
    /// happen under _lockMaxChangeDateUtc.
    /// </summary>
    private bool _isForceFullFeed;
    private bool _useConnectionWithDictionary;
    /// <summary>
    /// Null until CreateSearchSection runs; each call replaces it with a fresh copy of
    /// ListMonitorParameters, so additions never reach the shared list.
    /// </summary>
    private List<MonitorParameter> _listMonitorParametersToUse;
    /// <summary>
    /// Guarded by _lockCachedMetrics everywhere except in Initialize, which reads and sorts it
    /// before any work runs.
    /// </summary>
    protected ListJob<FeederMetric> _cachedMetrics;
    private int _maxCachedMetrics = MaxCachedMetricLimits.DefaultInt;
    private int _minHoursOldToDelete = MinHoursOldToDeleteLimits.DefaultInt;
    protected object _lockCachedMetrics = new object();
    private object _lockMaxChangeDateUtc = new object();
    /// <summary>
    /// Stamped by DoWork just before DoWorkWriting; it supplies both the timestamp in
    /// DirectoryOutputFileName and the reference time for the full-feed age test.
    /// </summary>
    private DateTime _currentFeedTimeUtc;
    /// <summary>
    /// Last-write time of the working file most recently accepted by MoveFromInputToWorking; later
    /// input and working files are compared against it.
    /// </summary>
    private DateTime _lastWriteTimeUtc;
    private DateTime _maxChangeDateUtc;
    /// <summary>
    /// When set, DeleteOldFiles uses it instead of MinHoursOldToDelete, and it bypasses
    /// MinHoursOldToDeleteLimits.
    /// </summary>
    private int?     _minHoursOldToDeleteOverride;
    /// <summary>
    /// Counts consecutive SQL time-outs; a successful DoWorkWriting or any other exception resets
    /// it to zero.
    /// </summary>
    protected int    _sqlTimeoutErrorCount;
    private string   _fileName;
    private string   _dirName;
    /// <summary>
    /// Wildcard form passed to Directory.GetFiles, built once by the FileName setter; it stays null
    /// when the file name has no usable dot.
    /// </summary>
    private string   _filePattern;
    private Regex    _regexFilePattern;
    /// <summary>
    /// Built in the constructor from the virtual IsMonitorParameterIdExclusive.
    /// </summary>
    private List<MonitorParameter> ListMonitorParameters;
    protected abstract IBinaryReaderWriter CreateHeader();
    protected abstract bool DoWorkReading();
    protected abstract bool DoWorkWriting();
    public event EventHandler<EventArgs> OnAfterDoWorkReading;
    public event EventHandler<EventArgs> OnBeforeDoWorkReading;
    public abstract int Count { get; }
    public DateTime CurrentFeedTimeUtc
    {
      get { return _currentFeedTimeUtc; }
      protected set { _currentFeedTimeUtc = value; }
    }
    /// <summary>
    /// With no directory name set, this is FileUtility's input directory; otherwise it is an
    /// "input" subfolder of that name. DirectoryWorking follows the same rule with "working".
    /// </summary>
    public string DirectoryInput
    {
      get 
      { 
        return (_dirName == null) ? 
          FileUtility.DirectoryInput :
          FileUtility.ConcatenateDirectoryAndFile(_dirName, "input");
      }
    }
    /// <summary>
    /// Null when either the input directory or the file name is null, which makes
    /// IsReadyForProcessing return false in file mode.
    /// </summary>
    public string DirectoryInputFileName
    {
      get 
      {
        string dirInput = DirectoryInput;
        return (dirInput == null || _fileName == null) ? 
          null : FileUtility.ConcatenateDirectoryAndFile(dirInput, _fileName);
      }
    }
    /// <summary>
    /// The getter falls back to RootDirectory, but DirectoryInput and DirectoryWorking test
    /// _dirName directly, so a null name selects FileUtility's own directories rather than
    /// subfolders of the root. It can only be set before initialization.
    /// </summary>
    public string DirectoryName
    {
      get { return _dirName ?? FileUtility.RootDirectory; }
      set
      {
        if (IsInitialized)
          throw new InvalidOperationException(
            string.Format(CultureInfo.InvariantCulture,
              "The '{0}' property can only be set prior to initialization.", "FeederJob.DirectoryName"));
        _dirName = value;
      }
    }
    /// <summary>
    /// Inserts "_" plus a 14-digit UTC string of CurrentFeedTimeUtc before the first dot, so
    /// "prices.dat" becomes "prices_&lt;14 digits&gt;.dat" in the working directory. The result is
    /// null when the dot is the first or last character or absent, for example ".dat" or "prices.".
    /// </summary>
    public virtual string DirectoryOutputFileName
    {
      get 
      {
        string dirWorking = DirectoryWorking;
        string fileName = FileName;
        int index = (fileName != null) ? fileName.IndexOf('.') : -1;
        string ret = (dirWorking == null || !(0 < index && index < fileName.Length - 1)) ?
          null : FileUtility.ConcatenateDirectoryAndFile(dirWorking,
            string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}",
              fileName.Substring(0, index),
              DateTimeUtility.GetString(_currentFeedTimeUtc, DateTimeUtility.Format.The14DigitUtc),
              fileName.Substring(index)));
        return ret;
      }
    }
    public string DirectoryWorking
    {
      get
      {
        return (_dirName == null) ?
          FileUtility.DirectoryWorking :
          FileUtility.ConcatenateDirectoryAndFile(_dirName, "working");        
      }
    }
    public virtual string DirectoryWorkingFileName
    {
      get 
      {
        string dirWorking = DirectoryWorking;
        return (dirWorking == null || _fileName == null) ? 
          null : FileUtility.ConcatenateDirectoryAndFile(dirWorking, _fileName);
      }
    }
    /// <summary>
    /// The setter builds the pattern and regex only while _filePattern is still null, so only the
    /// first name with a usable dot fixes them and later names don't change them.
    /// </summary>
    public virtual string FileName
    {
      get { return _fileName; }
      protected set
      {
        ConfigParameter.SetMember(ref _fileName, value, 255,
          "FeederJob.FileName", ConfigParameter.SetMemberOptions.Default);
        int index = (_fileName != null) ? _fileName.IndexOf('.') : -1;
        if (_filePattern == null)
        {
          if (0 < index && index < _fileName.Length - 1)
          {
            // For "prices.dat" this yields "prices_??????????????.dat": fourteen single-character
            // wildcards, the same shape that DirectoryOutputFileName produces.
            _filePattern =
              string.Format(CultureInfo.InvariantCulture, 
                "{0}_??????????????{1}", _fileName.Substring(0, index), _fileName.Substring(index));
            // The regex starts with ^.* so it also matches a full path, and it captures the 14
            // digits as group 1 for GetDateTimeFromFileName; matching ignores case.
            _regexFilePattern = new Regex(
              string.Format(CultureInfo.InvariantCulture,
                @"^.*{0}_(\d{{14}}){1}$", _fileName.Substring(0, index),
                _fileName.Substring(index)),
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
          }
          else
          {
            _regexFilePattern = null;
          }
        }
      }
    }
    public string FilePattern
    {
      get { return _filePattern; }
    }
    protected bool HasIsTimeToDoFullFeed
    {
      get { return _hasIsTimeToDoFullFeed; }
    }
    protected bool HasIsTimeToDoFullFeedBeenCalled
    {
      get { return _hasIsTimeToDoFullFeedBeenCalled; }
      set { _hasIsTimeToDoFullFeedBeenCalled = value; }
    }
    /// <summary>
    /// Copied into _binaryFile on every open; it can only be set before initialization.
    /// </summary>
    public bool IsCompressed
    {
      get { return _isCompressed; }
      set
      {
        if (IsInitialized)
          throw new InvalidOperationException(
            string.Format(CultureInfo.InvariantCulture, 
              "The '{0}' property can only be set prior to initialization.", "FeederJob.IsCompressed"));
        _isCompressed = value;
      }
    }
    public bool IsFirstFeedComplete
    {
      get { return _isFirstFeedComplete; }
      protected set { _isFirstFeedComplete = value; }
    }
    public bool IsFirstReadIteration
    {
      get { return _isFirstReadIteration; }
      protected set { _isFirstReadIteration = value; }
    }
    /// <summary>
    /// Read by the base constructor, so an override runs before the subclass's constructor body has
    /// executed.
    /// </summary>
    protected virtual bool IsMonitorParameterIdExclusive
    {
      get { return true; }
    }
    public DateTime LastWriteTimeUtc
    {
      get { return _lastWriteTimeUtc; }
      protected set { _lastWriteTimeUtc = value; }
    }
    public int MaxCachedMetrics
    {
      get { return _maxCachedMetrics; }
      set { _maxCachedMetrics = MaxCachedMetricLimits.Validate(value); }
    }
    /// <summary>
    /// Locked because ForceFullFeed and IsTimeToDoFullFeed touch it together with _isForceFullFeed.
    /// </summary>
    public DateTime MaxChangeDateUtc
    {
      get { lock (_lockMaxChangeDateUtc) { return _maxChangeDateUtc; } }
      set { lock (_lockMaxChangeDateUtc) { _maxChangeDateUtc = value; } }
    }
    public int MinHoursOldToDelete
    {
      get { return _minHoursOldToDelete; }
      protected set { _minHoursOldToDelete = MinHoursOldToDeleteLimits.Validate(value); }
    }
    protected int? MinHoursOldToDeleteOverride
    {
      get { return _minHoursOldToDeleteOverride; }
      set { _minHoursOldToDeleteOverride = value; }
    }
    /// <summary>
    /// Returns the last list entry, or null when the list is empty.
    /// </summary>
    protected FeederMetric MostRecentCachedMetric
    {
      get { lock (_lockCachedMetrics) { return (_cachedMetrics.Count > 0) ? _cachedMetrics[_cachedMetrics.Count - 1] : null; } }
    }
    /// <summary>
    /// Scans from the end and returns the last metric that has a positive Count and a non-MinValue
    /// LastWriteTimeUtc, or null. IsTimeToDoFullFeed uses it.
    /// </summary>
    protected FeederMetric MostRecentCachedMetricWithOutput
    {
      get
      {
        FeederMetric ret = null;
        lock (_lockCachedMetrics)
        {
          FeederMetric metric;
          int feederMetricsCount = _cachedMetrics.Count;
          for (int ii = feederMetricsCount - 1; !(ii < 0); ii--)
          {
            metric = _cachedMetrics[ii];
            if (0 < metric.Count && !metric.LastWriteTimeUtc.Equals(DateTime.MinValue))
            {
              ret = metric;
              break;
            }
          }
        }
        return ret;
      }
    }
    protected bool PreventDefaultSearching { get; set; }
    public Regex RegexFilePattern
    {
      get { return _regexFilePattern; }
    }
    public bool UseConnectionWithDictionary
    {
      get { return _useConnectionWithDictionary; }
      set
      {
        if (IsInitialized)
        {
          throw new InvalidOperationException(
            string.Format(CultureInfo.InvariantCulture,
              "The '{0}' property can only be set prior to initialization.",
              "FeederJob.UseConnectionWithDictionary"));
        }
        _useConnectionWithDictionary = value;
        // This makes the first-iteration path active in file mode or when a dictionary must be
        // loaded. A writer without a dictionary starts with false, so DoWork's dictionary load
        // never runs. The constructor calls this setter, so every instance gets this initial
        // value.
        _isFirstReadIteration = !UseConnection || _useConnectionWithDictionary;
      }
    }
    /// <summary>
    /// Connection mode is always ready. In file mode a null input name means not ready.
    /// </summary>
    public virtual bool IsReadyForProcessing
    {
      get
      {
        bool isReadyForProcessing = false;
        if (!UseConnection)
        {
          FileInfo fiInput = null;
          FileInfo fiWorking = null;
          string nameInput = DirectoryInputFileName;
          string nameWorking = DirectoryWorkingFileName;

          if (nameInput != null)
          {
            fiInput = new FileInfo(nameInput);
            fiWorking = new FileInfo(nameWorking);

            // After the first iteration, the job is ready only when the input exists and is newer
            // than the working copy, or newer than the last processed time if there is no working
            // copy. For example, if the input was written at 10:05 and the working copy at 10:00,
            // the job is ready.
            if (!_isFirstReadIteration)
            {
              if (fiInput.Exists
                && ((!fiWorking.Exists && fiInput.LastWriteTimeUtc > _lastWriteTimeUtc)
                 || (fiWorking.Exists && fiInput.LastWriteTimeUtc > fiWorking.LastWriteTimeUtc)))
              {
                isReadyForProcessing = true;
              }
            }
            else
            {
              // On the first iteration the newest timestamped working file is copied over the
              // plain working name when that name is missing or older. A restart can then resume
              // from earlier output even when no input file has arrived.
              string nameClosestWorking = GetMostRecentWorkingFile();
              if (nameClosestWorking != null)
              {
                FileInfo fiClosestWorking = new FileInfo(nameClosestWorking);
                if (!fiWorking.Exists
                 || fiClosestWorking.LastWriteTimeUtc > fiWorking.LastWriteTimeUtc)
                {
                  FileUtility.Copy(nameClosestWorking, nameWorking, false);
                  fiWorking.Refresh();
                }
              }
              isReadyForProcessing = fiInput.Exists || fiWorking.Exists;
            }
          }
        }
        else
        {
          isReadyForProcessing = true;
        }
        return isReadyForProcessing;
      }
    }

    protected FeederJob(bool useConnection, string fileName) :
      this(useConnection, false, fileName, null)
    {
    }
    protected FeederJob(bool useConnection, string fileName, string dirName) :
      this(useConnection, false, fileName, dirName)
    {
    }
    protected FeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName) :
      this(useConnection, useConnectionWithDictionary, fileName, null)
    {
    }
    /// <summary>
    /// Order matters: UseConnection comes from the base constructor and the dictionary setter needs
    /// it, and CreateCachedMetrics needs both FileName and DirectoryName. The file name must be
    /// non-null and contain a dot, because CreateCachedMetrics takes the substring before it.
    /// </summary>
    protected FeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName) :
      base(useConnection)
    {
      UseConnectionWithDictionary = useConnectionWithDictionary;
      FileName = fileName;
      DirectoryName = dirName;

      CreateCachedMetrics();
      ListMonitorParameters = GetListMonitorParameters(IsMonitorParameterIdExclusive);
    }

    /// <summary>
    /// Each callback writes a static property, so a configured value applies to every feeder in the
    /// process.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      parameters.Add(new IntConfigParameter(
        ParameterMaxItemsForFullScan, ParameterMaxItemsForFullScanDescription,
        ParameterMaxItemsForFullScanLimits, x => MaxItemsForFullScan = x));
      parameters.Add(new IntConfigParameter(
        ParameterSleepMSecWhenAnotherProcessControlsFile,
        ParameterSleepMSecWhenAnotherProcessControlsFileDescription,
        ParameterSleepMSecWhenAnotherProcessControlsFileLimits,
        x => SleepMSecWhenAnotherProcessControlsFile = x));
    }

    public static bool IsFormatBinary(MonitorFormat format)
    {
      return format == MonitorFormat.Binary || format == MonitorFormat.BinaryGzip;
    }
    public static bool IsFormatBinaryOrJson(MonitorFormat format)
    {
      return format == MonitorFormat.Json || IsFormatBinary(format);
    }

    /// <summary>
    /// Matching ignores case through ToLowerInvariant. A missing or unrecognized "fmt" leaves
    /// format and the content type unchanged, and responseContext is used only when a known value
    /// matches.
    /// </summary>
    public static void ParseParametersFormat(IDictionary<string, string> parameters,
      IMonitorQueryResponseContext responseContext, ref MonitorFormat format)
    {
      string value = null;
      if ((parameters != null) && parameters.TryGetValue(MonitorParameterFormat, out value))
      {
        value = value.ToLowerInvariant();
        switch (value)
        {
        case MonitorParameterFormatValueBinary:
          format = MonitorFormat.Binary;
          responseContext.SetContentType(ContentTypeBinary, "utf-8");
          break;
        case MonitorParameterFormatValueBinaryGzip:
          format = MonitorFormat.BinaryGzip;
          responseContext.SetContentType(ContentTypeBinaryGzip, "utf-8");
          // Only the gzip binary format also sets a Content-Encoding header.
          responseContext.SetHeader("Content-Encoding", "gzip");
          break;
        case MonitorParameterFormatValueCsv:
          format = MonitorFormat.Csv;
          responseContext.SetContentType(ContentTypeCsv, "utf-8");
          break;
        case MonitorParameterFormatValueJson:
          format = MonitorFormat.Json;
          responseContext.SetContentType(ContentTypeJson, "utf-8");
          break;
        }
      }
    }

    /// <summary>
    /// Renders the list newest-last-first: with three metrics it visits indices 2, 1, 0. It writes
    /// the title and header before the first row, and the footer and a rule after the final row. An
    /// empty list writes nothing, not even the title.
    /// </summary>
    public static void GetCachedMetricMonitorContent(MonitorFormat format, 
      HtmlWriter writer, IList<FeederMetric> listMetrics, string title)
    {
      FeederMetric metric;
      int count = listMetrics.Count;
      for (int ii = 0; ii < count; ii++)
      {
        metric = listMetrics[count - 1 - ii];
        if (ii == 0)
        {
          writer.Bold(title + ":").Br();
          writer.Append(metric.GetMonitorHeader(format));
        }
        writer.Append(metric.GetMonitorContent(format));
        if (count - 1 == ii)
          writer.Append(metric.GetMonitorFooter(format)).Hr();
      }
    }

    /// <summary>
    /// The format selector offers Html, which maps to an empty value, and Json.
    /// </summary>
    public static List<MonitorParameter> GetListMonitorParameters(bool isMonitorParameterIdExclusive = true)
    {
      List<MonitorParameter> ret = new List<MonitorParameter>(3);
      ret.Add(new MonitorParameter(MonitorParameterId, "ID", MonitorParameter.DataType.Integer, null, 0, true, false)
        {IsRequired = false, IsExclusive = isMonitorParameterIdExclusive});
      ret.Add(new MonitorParameter(MonitorParameterName, "Name (regex)", MonitorParameter.DataType.String, ".", 0, true, false)
        {IsRequired = false});
      ret.Add(new MonitorParameter(MonitorParameterFormat, "Format", MonitorParameter.DataType.String, null, 0, true, false)
        {IsRequired = false, SelectOptions = new Dictionary<String, String>(3) {{ "Html", string.Empty }, { "Json", MonitorParameterFormatValueJson }}});
      return ret;
    }

    public static void SetContentTypeHtml(IMonitorQueryResponseContext responseContext)
    {
      responseContext.SetContentType(ContentTypeHtml, "utf-8");
    }

    /// <summary>
    /// Returns true without doing anything when IsReadyForProcessing is false.
    /// </summary>
    public override bool DoWork()
    {
      bool success = true;
      DateTime uptimeStart;
      TimeSpan uptimeBetweenMetricDoWork = TimeSpan.Zero;
      FileInfo fiCachedMetricFile;
      ILogger log = Log;

      if (IsReadyForProcessing)
      {
        // In file mode, a failed move means no read, no metric and a false result. Read exceptions
        // are logged and become a false result. The after-read event fires only on success.
        if (!UseConnection)
        {
          success = MoveFromInputToWorking();
          if (success)
          {
            uptimeStart = DateTime.UtcNow;
            try
            {
              if (OnBeforeDoWorkReading != null)
                OnBeforeDoWorkReading(this, EventArgs.Empty);
              success = DoWorkReading();
              if (success && OnAfterDoWorkReading != null)
                OnAfterDoWorkReading(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
              success = false;
              if (log != null)
                log.Exception(ex);
            }
            uptimeBetweenMetricDoWork = DateTime.UtcNow - uptimeStart;
            try
            { fiCachedMetricFile = new FileInfo(DirectoryWorkingFileName);
              // The metric is stamped with the read start time, the elapsed span and the working
              // file. A failure while recording it is logged at Debug only and doesn't change
              // success.
              AddCachedMetric(new FeederMetric(uptimeStart, success, Count, uptimeBetweenMetricDoWork, fiCachedMetricFile)); }
            catch (Exception ex)
            {
              if (log != null) log.Exception(ex, LoggerOptions.None, LoggerLevel.Debug);
            }
          }
        }
        else
        {
          // This is used to load the dictionary with the initial contents, if necessary.
          if (_useConnectionWithDictionary && _isFirstReadIteration)
          {
            // The load runs once: the flag is cleared even when the read throws, so a failed load
            // isn't retried.
            try { DoWorkReading(); } catch (Exception ex) { if (log != null) log.Exception(ex); }
            _isFirstReadIteration = false;
          }
          DeleteOldFiles();
          _currentFeedTimeUtc = DateTime.UtcNow;
          // The feed time is set before writing, so OpenFileWrite and the metric's output FileInfo
          // use the same timestamped name. An exception goes to HandleException and is rethrown
          // only in unit-test mode, before a metric is added.
          try { success = DoWorkWriting(); _sqlTimeoutErrorCount = 0; }
          catch (Exception ex) { success = false; HandleException(log, ex); if (IsInUnitTestMode) throw; }
          uptimeBetweenMetricDoWork = DateTime.UtcNow - _currentFeedTimeUtc;
          try
          { fiCachedMetricFile = new FileInfo(DirectoryOutputFileName);
            AddCachedMetric(new FeederMetric(_currentFeedTimeUtc, success, Count, uptimeBetweenMetricDoWork, fiCachedMetricFile)); }
          catch (Exception ex)
          {
            if (log != null) log.Exception(ex, LoggerOptions.None, LoggerLevel.Debug);
          }
        }
        // Set once, when a pass succeeds or Count is positive, and never cleared here.
        if (!IsFirstFeedComplete && (success || 0 < Count)) IsFirstFeedComplete = true;
      }
      return success;
    }
    public virtual string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter ret = new HtmlWriter(DefaultConvertToByteArrayCapacity);
      ret.Table().Tr().Th("Count").TrEnd();
      // "n0" with the invariant culture renders 12345 as "12,345".
      ret.Tr().Td(this.Count.ToString("n0", CultureInfo.InvariantCulture)).TrEnd().TableEnd().Hr();
      GetMonitorContentCachedMetrics(format, ret, null);

      return ret.ToString();
    }
    /// <summary>
    /// Clearing the change date under the same lock guarantees that the next IsTimeToDoFullFeed
    /// call reports a full feed.
    /// </summary>
    public virtual void ForceFullFeed(bool doResume)
    {
      lock (_lockMaxChangeDateUtc) { _isForceFullFeed = true; _maxChangeDateUtc = DateTime.MinValue; }
      if (doResume) Resume();
    }

    /// <summary>
    /// The read frequency is capped before base.Initialize runs. A failure to read or sort the
    /// cache is logged and not rethrown, so the job still starts, with whatever the list holds.
    /// </summary>
    protected override void Initialize()
    {
      ILogger log = this.Log;
      if (log != null) log.Debug("FeederJob.Initialize(BEGIN):  {0}", GetType().Name);
      if (!UseConnection)
      {
        RunFrequencySec = Math.Min(RunFrequencySec, DefaultReadRunFrequencySec);
      }
      base.Initialize();
      try
      {
        _cachedMetrics.ReadWrite(true);
        _cachedMetrics.Sort();
      }
      catch (Exception ex)
      {
        string msg = Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this);
        // The failure is logged as a warning when AutoInstall.AppType has a non-default value, and
        // as an error otherwise.
        if (AutoInstall.AppType != default(AppTypeValue))
        {
          if (log != null)
            log.Warn(msg);
        }
        else if (log != null)
          log.Error(msg);
      }
      if (log != null) log.Debug("FeederJob.Initialize(END):    {0}", GetType().Name);
    }
    /// <summary>
    /// The cache is passed ReadWrite(false) under the lock. A failure is only logged, so
    /// base.Terminate always runs.
    /// </summary>
    protected override void Terminate()
    {
      try { lock (_lockCachedMetrics) { _cachedMetrics.ReadWrite(false); } }
      catch (Exception ex)
      { Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this)); }
      base.Terminate();
    }

    /// <summary>
    /// For "prices.dat" the cache name is "prices_cache.dat.gz", placed in
    /// FileUtility.DirectoryCache or in a "cache" subfolder of DirectoryName. MaxCachedMetrics is
    /// passed as it stands at that moment, so setting it later doesn't reach this list unless this
    /// method runs again.
    /// </summary>
    protected virtual void CreateCachedMetrics()
    {
      string fileName = FileName;
      string dirName = DirectoryName;
      int index = fileName.IndexOf('.');
      string nameCache = string.Format(CultureInfo.InvariantCulture, "{0}_cache{1}", fileName.Substring(0, index), ".dat.gz");
      string dirCache = FileUtility.DirectoryCache ?? FileUtility.ConcatenateDirectoryAndFile(dirName, "cache");

      lock (_lockCachedMetrics)
      {
        _cachedMetrics = new ListJob<FeederMetric>(CurrentCacheVersion, nameCache, dirCache, MaxCachedMetrics);
      }
    }

    protected virtual void AddCachedMetric(FeederMetric metric)
    {
      lock (_lockCachedMetrics)
      {
        _cachedMetrics.Add(metric, true);
      }
    }
    /// <summary>
    /// Reads the plain working file name. OpenFileWrite instead writes to the timestamped output
    /// name, so CurrentFeedTimeUtc must be set before it is called.
    /// </summary>
    protected virtual void OpenFileRead()
    {
      _binaryFile.Header = CreateHeader();
      _binaryFile.IsCompressed = _isCompressed;
      _binaryFile.Log = Log;
      _binaryFile.Name = DirectoryWorkingFileName;
      _binaryFile.OpenRead();
    }
    protected virtual void OpenFileWrite()
    {
      _binaryFile.Header = CreateHeader();
      _binaryFile.IsCompressed = _isCompressed;
      _binaryFile.Log = Log;
      _binaryFile.Name = DirectoryOutputFileName;
      _binaryFile.OpenWrite();
    }
    protected virtual void CloseFile()
    {
      _binaryFile.Close();
    }

    /// <summary>
    /// The input file is copied, not moved. It is copied when there is no working copy or when it
    /// is newer than the last processed time; otherwise it is deleted as already handled. An
    /// IOException is logged at Debug and the next pass tries again.
    /// </summary>
    protected virtual bool MoveFromInputToWorking()
    {
      bool retMoved = false;
      ILogger log = Log;
      string nameInput = DirectoryInputFileName;
      string nameWorking = DirectoryWorkingFileName;
      FileInfo fiInput = new FileInfo(nameInput);
      FileInfo fiWorking = new FileInfo(nameWorking);

      if (fiInput.Exists)
      {
        if (!fiWorking.Exists || fiInput.LastWriteTimeUtc > _lastWriteTimeUtc)
        {
          try
          {
            if (FileUtility.Copy(nameInput, nameWorking, !FileUtility.IsFileOnNetworkDrive(nameInput), true, log))
              fiWorking.Refresh();
          }
          catch (IOException ex)
          { if (log != null) log.Exception(ex, LoggerOptions.None, LoggerLevel.Debug); }
        }
        else
        {
          FileUtility.DeleteSafe(nameInput, log, LoggerLevel.Debug);
        }
      }
      // Accepts the working file on the first iteration or when it is newer than the last
      // processed time. For example, if the last processed time is 10:00 and the working file was
      // written at 10:05, the method returns true and records 10:05; a repeat call with the file
      // unchanged returns false.
      if (fiWorking.Exists && (_isFirstReadIteration || fiWorking.LastWriteTimeUtc > _lastWriteTimeUtc))
      {
        _lastWriteTimeUtc = fiWorking.LastWriteTimeUtc;
        if (_isFirstReadIteration) _isFirstReadIteration = false;
        retMoved = true;
      }
      return retMoved;
    }
    /// <summary>
    /// Needs a file pattern and an existing working directory; otherwise it does nothing.
    /// </summary>
    protected virtual void DeleteOldFiles()
    {
      if (_filePattern == null)
        return;
      string dirWorking = DirectoryWorking;
      if (!Directory.Exists(dirWorking))
        return;
      ILogger log = Log;

      LoggerTimer timer = new LoggerTimer(log);
      string[] fileNames = Directory.GetFiles(dirWorking, _filePattern);
      FileInfo fiCur;
      DateTime now = DateTime.UtcNow;
      // With 24 hours and now at noon on day 2, a file written at 11:00 on day 1 is deleted (at or
      // before the cutoff), while one written at 13:00 on day 1 is kept.
      TimeSpan minTimeSpanOld = new TimeSpan(_minHoursOldToDeleteOverride ?? _minHoursOldToDelete, 0, 0);
      DateTime maxTimeOldToDelete = now - minTimeSpanOld;
      int retDeleted = 0;
      int cur, count = fileNames.Length;
      string fileNameCur;

      if (1 < count)
      {
        // The loop stops before the last name returned, so one matching file always survives,
        // whatever its age.
        for (int ii = 0; ii < count - 1; ii++)
        {
          fileNameCur = fileNames[ii];
          fiCur = new FileInfo(fileNameCur);
          if (fiCur.LastWriteTimeUtc <= maxTimeOldToDelete)
          {
            if (FileUtility.DeleteSafe(fileNameCur, log, LoggerLevel.Debug))
            {
              retDeleted++;
            }
          }
        }
      }
      if (0 < retDeleted)
      { timer.Counter = retDeleted; timer.Stop(); }
    }
    protected virtual string GetMonitorContentKeyValueRecords(MonitorFormat format)
    {
      return string.Empty;
    }
    protected virtual string CreateAdditionalTableRecordsForSearchOnClick()
    {
      return null;
    }

    /// <summary>
    /// Throws when no regex was built from FileName. It returns MinValue when the name doesn't
    /// match; otherwise it converts the 14 captured digits.
    /// </summary>
    public DateTime GetDateTimeFromFileName(string fileName)
    {
      if (_regexFilePattern == null) throw new InvalidOperationException("The 'RegexFilePattern' wasn't initialized.");
      DateTime ret = DateTime.MinValue;
      Match match = _regexFilePattern.Match(fileName);
      if (match.Success)
        ret = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString());
      return ret;
    }
    public void SetFirstFeedCompleteForUnitTest(bool value = true)
    {
      IsFirstFeedComplete = value;
    }

    /// <summary>
    /// Returns null when the working directory is missing, when no file matches, or when the last
    /// name in the sorted list yields no timestamp.
    /// </summary>
    protected string GetMostRecentWorkingFile()
    {
      string retFileName = null;
      string workingDir = DirectoryWorking;
      if (!Directory.Exists(workingDir))
        return retFileName;
      string[] sortedFileNames = DirectoryUtility.GetSortedFiles(workingDir, _filePattern);
      DateTime retTimeStampUtc = DateTime.MinValue;
      if (sortedFileNames.Length > 0)
      {
        string fileName = sortedFileNames[sortedFileNames.Length - 1];
        retTimeStampUtc = GetDateTimeFromFileName(fileName);
        if (retTimeStampUtc > DateTime.MinValue)
          retFileName = fileName;
      }
      return retFileName;
    }

    /// <summary>
    /// Reads and consumes the force flag under the lock; only a local copy of the change date is
    /// adjusted, and the field isn't updated here.
    /// </summary>
    protected bool IsTimeToDoFullFeed()
    {
      bool isForceFullFeed;
      DateTime maxChangeDateUtc;
      FeederMetric metric = MostRecentCachedMetricWithOutput;
      DateTime metricWriteTimeUtc = metric != null ? metric.LastWriteTimeUtc : DateTime.MinValue;
      bool isFirstMetric = !metricWriteTimeUtc.Equals(DateTime.MinValue);
      _hasIsTimeToDoFullFeedBeenCalled = true;
      // Once a day at least, make a full feed.
      lock (_lockMaxChangeDateUtc) { maxChangeDateUtc = _maxChangeDateUtc; isForceFullFeed = _isForceFullFeed; if (isForceFullFeed) _isForceFullFeed = false; }
      // Unless the feed is forced, a later write time from the newest metric with output replaces
      // the change date as the reference.
      if (!isForceFullFeed & isFirstMetric && metricWriteTimeUtc > maxChangeDateUtc) maxChangeDateUtc = metricWriteTimeUtc;
      // 1439 minutes is 24 hours less one minute. For example, a reference of 08:00 on day 1 and a
      // feed time of 07:59 on day 2 give exactly 1439 minutes, so a full feed is due; at 07:58 it
      // isn't.
      _hasIsTimeToDoFullFeed = (maxChangeDateUtc.Equals(DateTime.MinValue) || (_currentFeedTimeUtc - maxChangeDateUtc).TotalMinutes >= 1439.0);
      return _hasIsTimeToDoFullFeed;
    }

    /// <summary>
    /// Returns an empty string when no script is produced.
    /// </summary>
    protected string CreateSearchSection()
    {
      string strScript = MonitorParameter.CreateScriptForSearchOnClick(this as IMonitorQuery);
      if (string.IsNullOrEmpty(strScript))
        return string.Empty;

      // The copy is made before the subclass hook runs, so
      // ApplyAdditionalMonitorParameterToDefaultMonitorParameters adds to this call's list and the
      // table reflects those additions.
      _listMonitorParametersToUse = new List<MonitorParameter>(ListMonitorParameters);
      HtmlWriter search = new HtmlWriter();
      string additionalRecordsForTable = CreateAdditionalTableRecordsForSearchOnClick() ?? string.Empty;
      search.Append(strScript);
      search.Append(MonitorParameter.CreateTableRecordForSearchOnClick(_listMonitorParametersToUse, null, false)).Append(additionalRecordsForTable).TableEnd().Hr();
      return search.ToString();
    }

    /// <summary>
    /// Does nothing outside a CreateSearchSection call that has created the list; added items are
    /// always made optional.
    /// </summary>
    protected void ApplyAdditionalMonitorParameterToDefaultMonitorParameters(MonitorParameter item)
    {
      if (item != null && _listMonitorParametersToUse != null)
      {
        item.IsRequired = false;
        _listMonitorParametersToUse.Add(item);
      }
    }
    /// <summary>
    /// Concatenating a null suffix leaves the label as "feeder-metrics".
    /// </summary>
    protected virtual void GetMonitorContentCachedMetrics(MonitorFormat format, HtmlWriter ret,
                                                          string labelSuffix)
    {
      lock (_lockCachedMetrics)
      {
        GetCachedMetricMonitorContent(format, ret, _cachedMetrics.ListData, "feeder-metrics" + labelSuffix);
      }
    }

    /// <summary>
    /// Only time-outs count. For example, four in a row log at Debug, and the fifth and later ones
    /// log at Error.
    /// </summary>
    protected void HandleException(ILogger log, Exception ex)
    {
      SqlException sqlException = ex as SqlException;
      if (sqlException != null && sqlException.Number == SqlTimeoutError)
      {
        bool isThresholdReached = ++_sqlTimeoutErrorCount >= SqlTimeoutErrorThreshold;
        if (log != null)
          log.Exception(ex, LoggerOptions.None, isThresholdReached ? LoggerLevel.Error : LoggerLevel.Debug);
      }
      else
      {
        _sqlTimeoutErrorCount = 0;  // A non-time-out exception resets the chain.
        if (log != null)
          log.Exception(ex);
      }
    }
  }
}
