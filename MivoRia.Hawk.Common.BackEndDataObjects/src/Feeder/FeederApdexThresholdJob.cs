/*
 * Loads apdex-threshold rows from the Hawk database into a compressed feeder file, and regroups
 * the loaded thresholds into lookup tables by scope (system, division, site, test) after reading
 * or after a write that produced new data. A single instance is created through Init and
 * registered with MonitorQuerySingleton. Configuration values arrive as statics through the
 * OnSetValue handlers attached in AddParameters, and Initialize copies them onto the instance.
 * DoWorkWritingQuery collects either a full snapshot of active rows or a delta window plus
 * recently deleted ids; DoWorkWriting passes the written file to the feeder machine job and
 * rebuilds the tables. GetThreshold walks from the narrowest scope out to the built-in defaults,
 * then retries with looser keys; the scope tables are guarded by _lockApdexThreshold and the base
 * dictionary by _lockDictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// This class is used to read & write a feeder-apdex-threshold file.
  /// </summary>
  public class FeederApdexThresholdJob : DictionaryDeltaFullFeederJob<int, FeederApdexThreshold>
  {
    #region Constants

    /// <summary>
    /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
    /// </summary>
    public const string ClassName = "FeederApdexThresholdJob";
    /// <summary>
    /// Suffix built into every configuration parameter name and description below, so this job's
    /// settings do not clash with other feeder jobs; for example ParameterLastDeltaFeedUtc becomes
    /// "LastDeltaFeedApdexThresholdUtc".
    /// </summary>
    private const string FeederJobType = "ApdexThreshold";
    private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
    private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
    private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
    private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
    private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
    /// <summary>
    /// Name of the persisted watermark that delta queries resume from; UpdateMaxChangeDatePrevUtc
    /// writes it and Initialize reads it back through _maxChangeDatePrevUtcStatic.
    /// </summary>
    private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
    private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
    private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
    private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
    private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
    /// <summary>
    /// Handed to the base constructor; the constructor sets IsCompressed to true to match the .gz
    /// extension.
    /// </summary>
    private const string FeederFileName = "feeder_apdex_threshold.dat.gz";
    /// <summary>
    /// Single-letter query-string keys read by GetMonitorContentWithParameters, also listed in
    /// ListMonitorParameters and MonitorDescription, so all three must stay in step.
    /// </summary>
    private const string MonitorParamDivisionId = "d";
    private const string MonitorParamIndicatorId = "i";
    private const string MonitorParamMetricTypeId = "e";
    private const string MonitorParamMonitorId = "o";
    private const string MonitorParamSiteId = "s";
    private const string MonitorParamSubObjectId = "y";
    private const string MonitorParamSubObjectTypeId = "x";
    private const string MonitorParamReportTypeId = "r";
    private const string MonitorParamTestId = "t";
    /// <summary>
    /// Lower bound on the initial capacity of the rebuilt scope tables; with 20 existing
    /// containers, 1 + 2 * 20 = 41 is below it, so 101 is used.
    /// </summary>
    private const int DictionaryCapacityMin = 101;
    private const int BrowserThresholdMsec = 5000; //The default threshold for all browsers is 5000ms/5 seconds.

    /// <summary>
    /// Built-in fallback table keyed by SubKey, filled once in the static constructor from
    /// _arrayDefaultThresholds; where two array entries produce the same SubKey, the later one
    /// replaces the earlier. GetThreshold reads it without a lock because nothing changes it after
    /// construction.
    /// </summary>
    private static readonly Dictionary<string, FeederApdexThreshold> _dictionaryDefaultThresholds;
    /// <summary>
    /// Default thresholds per monitor type and metric; three-argument entries carry no report type,
    /// and the real-user entries pass a second value and a report type as well. Monitor types with
    /// both AverageResponseTime and AverageLoadTime entries (Tcp, Tls, WebSocket, Ntp, Bgp) produce
    /// two separate keys.
    /// </summary>
    private static readonly FeederApdexThreshold[] _arrayDefaultThresholds = new FeederApdexThreshold[]
    {
        new FeederApdexThreshold( (byte) AvailableMonitorType.InternetTransaction, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, (float) BrowserThresholdMsec ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Transfer, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 500.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Ping, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 3000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Dns, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.DnsPerspective, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.DnsExperience, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 200.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.DnsDirect, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 100.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Api, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 500.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Streaming, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 10000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Ssl, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 500.0f ),
        // 5sec for all http get tests here.
        new FeederApdexThreshold( (byte) AvailableMonitorType.HttpGetResponse, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 5000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.HttpHeadResponse, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 5000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.HttpGetFullResponse, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 5000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.HttpPostResponse, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.HttpPutResponse, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 500.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.HttpDeleteResponse, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Ftp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 500.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.FtpDownload, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 5000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.FtpUpload, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 10000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Sftp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Tcp, (short) AvailablePartitionTestReportMetricType.AverageResponseTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Tcp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 100.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Tls, (short) AvailablePartitionTestReportMetricType.AverageResponseTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Tls, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 100.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.WebSocket, (short) AvailablePartitionTestReportMetricType.AverageResponseTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.WebSocket, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 100.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Ntp, (short) AvailablePartitionTestReportMetricType.AverageResponseTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Ntp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 100.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Bgp, (short) AvailablePartitionTestReportMetricType.AverageResponseTime, 50.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Bgp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 100.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Udp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Smtp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Pop3, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Imap4, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Traceroute, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 5000.0f ),
        // 1sec for all weborb tests here.
        new FeederApdexThreshold( (byte) AvailableMonitorType.WebOrb, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.Sftp, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 1000.0f ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.MediaStream, (short) AvailablePartitionTestReportMetricType.AverageLoadTime, 5000.0f ),
        // 5sec for all real-user tests here.
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageDomLoadTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Overview ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageFirstPaintTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Overview ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageRenderStartTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Overview ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageDomInteractiveTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Overview ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageTimeToInteractive, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Overview ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageDocumentCompleteTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Overview ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageDocumentCompleteTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.Map ),
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageDocumentCompleteTime, 5000.0f, 10000.0f, AvailablePartitionTestReportType.ExternalServiceAvailability ),
        // 50% for all real-user tests availability tests.
        new FeederApdexThreshold( (byte) AvailableMonitorType.RealUser, (short) AvailablePartitionTestReportMetricType.AverageSuccessRate, 50.0f ),
      };

    /// <summary>
    /// Nine optional integer search fields that CreateAdditionalTableRecordsForSearchOnClick
    /// renders as the monitor's search form; the initial capacity of 9 matches the entry count.
    /// </summary>
    private static readonly List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>(9)
      {
        new MonitorParameter(MonitorParamDivisionId, "Division-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamIndicatorId, "Indicator-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamMetricTypeId, "Metric-Type-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamMonitorId, "Monitor-Type-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamReportTypeId, "Report-Type-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamSiteId, "Site-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamSubObjectTypeId, "Sub-Object-Type-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamSubObjectId, "Sub-Object-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
        new MonitorParameter(MonitorParamTestId, "Test-ID", MonitorParameter.DataType.Integer ) { IsRequired = false },
      };

    /// <summary>
    /// Set by AddParameters and later written through by UpdateLastFeedUtc and
    /// UpdateMaxChangeDatePrevUtc without a null check, so AddParameters must run before any feed
    /// query records its results.
    /// </summary>
    private static ConfigParameterContainer _parameters = null;
    /// <summary>
    /// These statics receive configuration values from the OnSetValue handlers, possibly before an
    /// instance exists; Initialize copies them onto the instance once, so a later change to a
    /// static does not reach the instance's properties.
    /// </summary>
    private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
    private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
    private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;
    /// <summary>
    /// Assigned once under _lockApdexThreshold by Init and returned by Instance; null until Init
    /// runs.
    /// </summary>
    private static FeederApdexThresholdJob _instance = null;
    private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
    private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
    private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

    /// <summary>
    /// This object is used for synchronous access to the apdex-threshold.
    /// </summary>
    private static readonly object _lockApdexThreshold;

    #endregion

    #region Container

    /// <summary>
    /// Holds the thresholds of one scope entity (a division, site or test), keyed by SubKey;
    /// UpdateThresholdContainers creates one per entity id.
    /// </summary>
    public class FeederApdexThresholdContainer
    {
      #region Properties

      private long _id = 0L;
      public long Id { get { return _id; } set { _id = value; } }

      #endregion

      /// <summary>
      /// Keyed by FeederApdexThreshold.SubKey, so adding a second threshold with the same key
      /// replaces the first.
      /// </summary>
      private Dictionary<string, FeederApdexThreshold> _dictionaryKeyToThreshold = new Dictionary<string, FeederApdexThreshold>();

      #region Constructor

      public FeederApdexThresholdContainer()
      {
      }

      /// <summary>
      /// Builds the same SubKey that the stored thresholds carry and delegates to the string
      /// overload; this overload takes the metric type as a byte.
      /// </summary>
      public FeederApdexThreshold GetThreshold(byte monitorTypeId, byte metricTypeId, byte reportTypeId, int indicatorId = 0, byte subObjectTypeId = 0, int subObjectId = 0)
      {
        return GetThreshold(FeederApdexThreshold.GetSubKey(monitorTypeId, metricTypeId, reportTypeId, indicatorId, subObjectTypeId, subObjectId));
      }

      /// <summary>
      /// Returns null when the key is absent, because TryGetValue leaves the out value at its
      /// default for a reference type.
      /// </summary>
      public FeederApdexThreshold GetThreshold(string subKey)
      {
        FeederApdexThreshold foundThreshold;
        _dictionaryKeyToThreshold.TryGetValue(subKey, out foundThreshold);
        return foundThreshold;
      }

      /// <summary>
      /// Uses the indexer rather than Dictionary.Add, so a duplicate SubKey overwrites instead of
      /// throwing.
      /// </summary>
      public void Add(FeederApdexThreshold threshold)
      {
        _dictionaryKeyToThreshold[threshold.SubKey] = threshold;
      }

      #endregion
    }

    #endregion

    #region Properties

    #region Singleton

    /// <summary>
    /// Null until Init has been called.
    /// </summary>
    public static FeederApdexThresholdJob Instance { get { return _instance; } }

    #endregion

    /// <summary>
    /// Each count reads 0 before UpdateThresholdContainers first builds the tables. Taking the lock
    /// here is still fine from code that already holds it, because C# lock is re-entrant on the
    /// same thread.
    /// </summary>
    public int CountDivisionThresholdsContainer { get { lock (_lockApdexThreshold) { return _dictionaryDivisionThresholdsContainer?.Count ?? 0; } } }
    public int CountSiteThresholdsContainer { get { lock (_lockApdexThreshold) { return _dictionarySiteThresholdsContainer?.Count ?? 0; } } }
    public int CountSystemThresholds { get { lock (_lockApdexThreshold) { return _dictionarySystemThresholds?.Count ?? 0; } } }
    public int CountTestThresholdsContainer { get { lock (_lockApdexThreshold) { return _dictionaryTestThresholdsContainer?.Count ?? 0; } } }

    // IMonitor properties

    public override string MonitorName { get { return "apdex-threshold"; } }

    /// <summary>
    /// Help text that lists the parameter letters; the note that a site id overrides the test id
    /// matches GetMonitorContentWithParameters, which uses siteId as the entity whenever it is
    /// above 0.
    /// </summary>
    public override string MonitorDescription
    {
      get
      {
        return string.Format(CultureInfo.InvariantCulture,
          "{0}\nUse the following parameters to lookup a specific apdex-threshold:" +
          "\n\t> {1} = Division-ID" +
          "\n\t> {2} = Site-ID (if set, overrides the Test-ID value)" +
          "\n\t> {3} = Test-ID" +
          "\n\t> {4} = Monitor-Type-ID" +
          "\n\t> {5} = Metric-Type-ID" +
          "\n\t> {6} = Report-Type-ID" +
          "\n\t> {7} = Indicator-ID" +
          "\n\t> {8} = Sub-Object-Type-ID" +
          "\n\t> {9} = Sub-Object-ID",
          string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType),
          MonitorParamDivisionId, MonitorParamSiteId, MonitorParamTestId, MonitorParamMonitorId, MonitorParamMetricTypeId, MonitorParamReportTypeId, MonitorParamIndicatorId, MonitorParamSubObjectTypeId, MonitorParamSubObjectId
          );
      }
    }

    #region Dictionaries

    /// <summary>
    /// The four scope tables stay null until the first UpdateThresholdContainers run, which builds
    /// new instances and swaps all four references under _lockApdexThreshold instead of editing
    /// them in place.
    /// </summary>
    private Dictionary<string, FeederApdexThreshold> _dictionarySystemThresholds = null;
    private Dictionary<long, FeederApdexThresholdContainer> _dictionaryDivisionThresholdsContainer = null;
    private Dictionary<long, FeederApdexThresholdContainer> _dictionarySiteThresholdsContainer = null; // Key = site-Id
    private Dictionary<long, FeederApdexThresholdContainer> _dictionaryTestThresholdsContainer = null; // Key = test-Id

    #endregion

    /// <summary>
    /// Set by DoWorkWritingQuery when a query produced data worth writing, and reset at the start
    /// of each DoWorkWriting, so only the current run decides whether the scope tables are rebuilt.
    /// </summary>
    private bool _hasNewDataToWrite = false;
    /// <summary>
    /// Captured from FeederMachineJob.Instance in Initialize; DoWorkWriting validates against it
    /// and uses it to send the output file.
    /// </summary>
    private FeederMachineJob _feederMachineJob = null;

    #endregion

    #region Constructor

    /// <summary>
    /// Static field initializers run before this body in textual order, so _arrayDefaultThresholds
    /// is already filled. The capacity 1 + 2 * count leaves headroom; 47 entries give 95. The lock
    /// object is created here, so it exists before any static method such as Init can use it.
    /// </summary>
    static FeederApdexThresholdJob()
    {
      int countDefaultThresholds = _arrayDefaultThresholds.Length;
      _dictionaryDefaultThresholds = new Dictionary<string, FeederApdexThreshold>(1 + 2 * countDefaultThresholds);
      for (int i = 0; i < countDefaultThresholds; ++i)
      {
        FeederApdexThreshold threshold = _arrayDefaultThresholds[i];
        _dictionaryDefaultThresholds[threshold.SubKey] = threshold;
      }

      _lockApdexThreshold = new object();
    }

    /// <summary>
    /// Protected so that instances come only from Init, which enforces the single instance.
    /// </summary>
    protected FeederApdexThresholdJob(bool useConnection, bool useConnectionWithDictionary) :
      base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      IsCompressed = true;
    }

    /// <summary>
    /// Registers configuration parameters whose OnSetValue handlers write the static fields. When
    /// isHost is false, the run-frequency and hidden timestamp parameters are added here as well;
    /// the max-cached-metrics parameter is added in both cases. For the values to reach the job,
    /// this must run before Initialize copies the statics.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
    {
      // Store the parameters object locally for use with setting parameters remotely.
      _parameters = parameters;

      ConfigParameter param;
      if (!isHost)
      {
        // Add parameter for host settings, since it is not already added.
        param = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits );
        // The sender is the ConfigParameter being set, so its ValueInt is stored in the static
        // used by Initialize.
        param.OnSetValue += delegate ( object sender, EventArgs e ) { _runFreqSecDeltaStatic = ( ( ConfigParameter ) sender ).ValueInt; };
        parameters.Add(param);

        param = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits );
        param.OnSetValue += delegate ( object sender, EventArgs e ) { _runFreqSecFullStatic = ( ( ConfigParameter ) sender ).ValueInt; };
        parameters.Add(param);

        // Delta-feed, full-feed and watermark timestamps start at DateTime.MinValue; Initialize
        // validates them against ChangeDateLimits before use.
        param = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.HiddenSingle);
        param.OnSetValue += delegate ( object sender, EventArgs e ) { _lastDeltaFeedUtcStatic = ( ( ConfigParameter ) sender ).ValueDateTime; };
        parameters.Add(param);

        param = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.HiddenSingle);
        param.OnSetValue += delegate ( object sender, EventArgs e ) { _lastFullFeedUtcStatic = ( ( ConfigParameter ) sender ).ValueDateTime; };
        parameters.Add(param);

        param = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.HiddenSingle);
        param.OnSetValue += delegate ( object sender, EventArgs e ) { _maxChangeDatePrevUtcStatic = ( ( ConfigParameter ) sender ).ValueDateTime; };
        parameters.Add(param);
      }

      // Registered whether or not isHost is set, because every process reads MaxCachedMetrics in
      // Initialize.
      param = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits );
      param.OnSetValue += delegate ( object sender, EventArgs e ) { _maxCachedMetricsStatic = ( ( ConfigParameter ) sender ).ValueInt; };
      parameters.Add(param);
    }

    /// <summary>
    /// Convenience overload that creates the job without the dictionary-backed connection mode, so
    /// DoWorkWriting will not rebuild the scope tables.
    /// </summary>
    public static FeederApdexThresholdJob Init(bool useConnection)
    {
      return Init(useConnection, false);
    }

    /// <summary>
    /// The null check and the creation share one lock, so two concurrent callers cannot both create
    /// an instance; the second call throws SingletonAlreadyInitializedException, and the new
    /// instance is registered with the monitor query registry.
    /// </summary>
    public static FeederApdexThresholdJob Init(bool useConnection, bool useConnectionWithDictionary)
    {
      lock (_lockApdexThreshold)
      {
        if (_instance == null)
        {
          _instance = new FeederApdexThresholdJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }

      return _instance;
    }

    /// <summary>
    /// True for ApdexRatio, ApdexScoreRef, and every value from ApdexScore through ApdexAgentUrl
    /// inclusive; the range test depends on the enum's numeric order, so inserting a member between
    /// those two changes the result.
    /// </summary>
    public static bool IsDataTypeApdexBased(AvailablePartitionTestReportMetricDataType dataType)
    {
      bool isApdex = false;
      if ( dataType == AvailablePartitionTestReportMetricDataType.ApdexRatio
        || ( AvailablePartitionTestReportMetricDataType.ApdexScore <= dataType && dataType <= AvailablePartitionTestReportMetricDataType.ApdexAgentUrl )
        || dataType == AvailablePartitionTestReportMetricDataType.ApdexScoreRef
        )
      {
        isApdex = true;
      }
      return isApdex;
    }

    /// <summary>
    /// True only for the four availability-rate metric types listed; every other metric returns
    /// false.
    /// </summary>
    public static bool IsMetricTypeAvailabilityBased(AvailablePartitionTestReportMetricType metricType)
    {
      bool isAvailability = false;
      if ( metricType == AvailablePartitionTestReportMetricType.AvailabilityRate
        || metricType == AvailablePartitionTestReportMetricType.AverageAvailabilityRate
        || metricType == AvailablePartitionTestReportMetricType.AverageNavigationalTimingAvailabilityRate
        || metricType == AvailablePartitionTestReportMetricType.AverageResourceAvailabilityRate
        )
      {
        isAvailability = true;
      }
      return isAvailability;
    }

    /// <summary>
    /// Rebuilds the scope tables right after the base dictionary is replaced, so GetThreshold sees
    /// the test data.
    /// </summary>
    public override void SetDictionaryForUnitTest(Dictionary<int, FeederApdexThreshold> dictionary)
    {
      base.SetDictionaryForUnitTest(dictionary);
      UpdateThresholdContainers();
    }

    #endregion

    /// <summary>
    /// Copies the statics onto the instance before base.Initialize runs. The feed timestamps and
    /// watermark are passed through ChangeDateLimits.Validate and written back to the statics, but
    /// only when a database connection is used.
    /// </summary>
    protected override void Initialize()
    {
      MaxCachedMetrics = _maxCachedMetricsStatic;
      if (UseConnection)
      {
        _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
        _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
        _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
        LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
        LastFullFeedUtc = _lastFullFeedUtcStatic;
        MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
        RunFreqSecDelta = _runFreqSecDeltaStatic;
        RunFreqSecFull = _runFreqSecFullStatic;
      }

      _feederMachineJob = FeederMachineJob.Instance;
      base.Initialize();
    }

    protected override IBinaryReaderWriter CreateHeader()
    {
      return new DeltaFullFeederFileHeader((byte) 6);
    }

    /// <summary>
    /// Returns false without writing when MachineJobUtility rejects this job for the current
    /// machine. Otherwise it runs the base write, sends the output file to the partition-updater
    /// services when the write succeeded, and rebuilds the scope tables when new rows arrived and
    /// the dictionary-backed mode is on.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
      {
        return false;
      }

      // Cleared before base.DoWorkWriting, which is expected to reach DoWorkWritingQuery where the
      // flag may be set again.
      _hasNewDataToWrite = false;

      bool result = base.DoWorkWriting();

      if (result && _feederMachineJob != null) // If there are never any apdex thresholds, then do not log-ship it.
      {
        _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
      }

      // A successful write with nothing new, or a job without the dictionary-backed mode, leaves
      // the existing scope tables in place.
      if (result && _hasNewDataToWrite && UseConnectionWithDictionary)
      {
        UpdateThresholdContainers();
      }

      return result;
    }

    /// <summary>
    /// Runs the database query for one write. A delta reads rows changed in the window from the
    /// watermark minus DeltaFeedBackwardsBufferSec up to the start time plus
    /// DeltaFeedFutureBufferSec, then adds deleted ids from the change log for the same window. A
    /// full feed reads every active row. Both skip rows whose Threshold is not above 0.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
      bool isDelta = CurrentIsDelta;
      ILogger log = Log;
      // The timer's start time doubles as the query start used for the window end and the
      // watermark.
      LoggerTimer timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
      System.Data.IDbConnection connection = Connection;
      IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
      IQueryable<ApdexThreshold> query = context.ApdexThreshold;
      FeederApdexThreshold row;
      IQueryable<ApdexThreshold> queryData;
      DateTime utcQueryStart = timer.UtcStartTime;
      // The window end lies DeltaFeedFutureBufferSec after the start, and the delta filter
      // excludes it (ChangeDate < utcQueryEnd).
      DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
      DateTime maxChangeDateUtc = DateTime.MinValue;
      DateTime maxChangeDatePrevUtc = this.MaxChangeDatePrevUtc;
      DateTime lastMachineChangeAddLogUtc = DateTime.MinValue;
      List<long> listDeleted = null;
      bool hasDeltaData = false;
      // Moving the start back overlaps the previous window; with a watermark of 12:00:00 and a
      // 60-second buffer, the delta re-reads from 11:59:00, and rows already held are added again
      // by their key.
      DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);


      // The delta filter does not test StatusTypeId, so rows that changed to an inactive status
      // are read too, unlike the full feed.
      if (isDelta)
      {
        // Get data for Delta. Range query with only start.
        queryData = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd && c.Threshold > 0 );
      }
      else
      {
        // Get data for Full feed.
        queryData = query.Where(c => (byte)AvailableStatusType.Active == c.StatusTypeId && c.Threshold > 0 );
      }

      // Each entity is converted and added to the base job; the largest ChangeDate seen becomes
      // the candidate for the new watermark.
      foreach (ApdexThreshold entity in queryData)
      {
        if (isDelta)
        {
          // Only changed rows set this flag; deletions found below do not.
          hasDeltaData = true;
        }

        row = new FeederApdexThreshold(entity);
        Add(row);

        if (row.ChangeDate > maxChangeDateUtc)
        {
          maxChangeDateUtc = row.ChangeDate;
        }
      }

      if (isDelta)
      {
        // Deleted ApdexThreshold ids from the change log over the same window; each is added as a
        // row built from its id alone.
        listDeleted = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.ApdexThreshold, connection, log, ref lastMachineChangeAddLogUtc, true );
        if (listDeleted != null)
        {
          foreach (long id in listDeleted)
          {
            row = new FeederApdexThreshold((int) id);
            Add(row);
          }
        }
      }

      // Results are recorded only when the list holds items and, for a delta, at least one changed
      // row came back; a delta that found only deletions leaves the watermark, the last-feed time
      // and _hasNewDataToWrite unchanged.
      if (0 < CountList && (!isDelta || hasDeltaData))
      {
        // maxChangeDateUtc is still MinValue when no row carried a later change date, and then the
        // watermark is left alone.
        if (!maxChangeDateUtc.Equals(DateTime.MinValue))
        {
          // Clamped to the query start so rows dated in the future buffer are read again next
          // time; with a start of 10:00:00 and a latest change of 10:00:20, the stored watermark
          // is 10:00:00.
          UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateUtc));
        }
        
        UpdateLastFeedUtc(isDelta);
        timer.Counter = CountList;

        _hasNewDataToWrite = true;
      }

      // Stopped on every path, including when nothing was recorded.
      timer.Stop();
    }

    /// <summary>
    /// Rebuilds the scope tables only when the base read reports that it ran, so a skipped read
    /// keeps the current tables.
    /// </summary>
    protected override bool DoWorkReading()
    {
      bool execute = base.DoWorkReading();
      if (execute)
      {
        UpdateThresholdContainers();
      }
      return execute;
    }

    /// <summary>
    /// Supplies the base job with each row's change date.
    /// </summary>
    protected override DateTime GetChangeDate(FeederApdexThreshold value)
    {
      return value.ChangeDate;
    }

    /// <summary>
    /// Monitor ids arrive as long and are narrowed to the int key of the base dictionary.
    /// </summary>
    protected override object GetMonitorItem(long id)
    {
      return this[(int) id];
    }

    #region IMonitor

    /// <summary>
    /// Renders ListMonitorParameters as the search form under the heading "Object Combination".
    /// </summary>
    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      return MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, "Object Combination");
    }

    /// <summary>
    /// The default count is read outside the lock because that table is never replaced; the other
    /// counts are taken under one lock so they come from the same set of tables.
    /// </summary>
    protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
    {
      HtmlWriter text = new HtmlWriter();
      text.Append(base.GetMonitorContentKeyValueRecords(format));
      text.TableKeyValueRecord("Count-Default-Thresholds", _dictionaryDefaultThresholds?.Count ?? 0);

      lock (_lockApdexThreshold)
      {
        text.TableKeyValueRecord("Count-System-Thresholds", CountSystemThresholds);
        text.TableKeyValueRecord("Count-Division-Threshold-Containers", CountDivisionThresholdsContainer);
        text.TableKeyValueRecord("Count-Test-Threshold-Containers", CountTestThresholdsContainer);
        text.TableKeyValueRecord("Count-Site-Threshold-Containers", CountSiteThresholdsContainer);
      }

      return text.ToString();
    }

    /// <summary>
    /// A lookup runs when a division, test, site or indicator id above 0 is given; other requests
    /// go to the base monitor view. A value that fails to parse sets its variable to 0, since
    /// TryParse writes 0 on failure, so "e=abc" turns the metric from AverageLoadTime into 0.
    /// </summary>
    public override string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
    {
      int divisionId = 0;
      long testId = 0;
      int siteId = 0;
      byte monitorTypeId = 0;
      short metricTypeId = (short) AvailablePartitionTestReportMetricType.AverageLoadTime;
      byte reportTypeId = 0;
      int indicatorId = 0;
      byte subObjectTypeId = 0;
      int subObjectId = 0;
      string parameterStr;

      if (parameters.TryGetValue(MonitorParamDivisionId, out parameterStr))
      {
        int.TryParse(parameterStr, out divisionId);
      }
      if (parameters.TryGetValue(MonitorParamTestId, out parameterStr))
      {
        long.TryParse(parameterStr, out testId);
      }
      if (parameters.TryGetValue(MonitorParamSiteId, out parameterStr))
      {
        int.TryParse(parameterStr, out siteId);
      }
      if (parameters.TryGetValue(MonitorParamMonitorId, out parameterStr))
      {
        byte.TryParse(parameterStr, out monitorTypeId);
      }
      if (parameters.TryGetValue(MonitorParamMetricTypeId, out parameterStr))
      {
        short.TryParse(parameterStr, out metricTypeId);
      }
      if (parameters.TryGetValue(MonitorParamReportTypeId, out parameterStr))
      {
        byte.TryParse(parameterStr, out reportTypeId);
      }
      if (parameters.TryGetValue(MonitorParamIndicatorId, out parameterStr))
      {
        int.TryParse(parameterStr, out indicatorId);
      }
      // The sub-object id is read only when the sub-object type parses, so "y" on its own is
      // ignored.
      if (parameters.TryGetValue(MonitorParamSubObjectTypeId, out parameterStr))
      {
        if (byte.TryParse(parameterStr, out subObjectTypeId))
        {
          if (parameters.TryGetValue(MonitorParamSubObjectId, out parameterStr))
          {
            int.TryParse(parameterStr, out subObjectId);
          }
        }
      }

      if (0 < divisionId || 0L < testId || 0 < siteId || 0 < indicatorId)
      {
        HtmlWriter text = new HtmlWriter();
        bool isSite = 0 < siteId;
        // The site id wins over the test id; with s=5 and t=9 the entity id is 5.
        long entityId = isSite ? siteId : testId;

        // A missing or zero report type is looked up as Summary, not as 0.
        if (reportTypeId == 0)
        {
          reportTypeId = (byte) AvailablePartitionTestReportType.Summary;
        }

        text.Table().TableKeyValueHeader()
          .Append(base.GetMonitorContentKeyValueRecords(format))
          .TableEnd().Hr();

        text.Bold("Parameters:").Br();
        text.Table().TableKeyValueHeader();
        // extraTitleInfo collects the same values shown in the parameter table, joined with "|".
        extraTitleInfo = "report:" + ((AvailablePartitionTestReportType) reportTypeId) + "|monitor:" + SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType) monitorTypeId);
        text.TableKeyValueRecord("Report-Type", (AvailablePartitionTestReportType) reportTypeId);
        text.TableKeyValueRecord("MonitorType-ID", (AvailableMonitorType) monitorTypeId);
        if (0 < divisionId)
        {
          extraTitleInfo += "|division:" + divisionId;
          text.TableKeyValueRecord("Division-ID", divisionId);
        }
        if (0L < entityId)
        {
          extraTitleInfo += "|" + (isSite ? "site" : "test") + ":" + entityId;
          text.TableKeyValueRecord((isSite ? "Site" : "Test") + "-ID", entityId);
        }
        // The metric type is shown when above 0; the indicator is shown only when no metric type
        // is set.
        if (0 < metricTypeId)
        {
          extraTitleInfo += "|metric:" + (AvailablePartitionTestReportMetricType) metricTypeId;
          text.TableKeyValueRecord("Metric-Type", (AvailablePartitionTestReportMetricType) metricTypeId);
        }
        else if (0 < indicatorId)
        {
          extraTitleInfo += "|indicator:" + indicatorId;
          text.TableKeyValueRecord("Indicator-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederCustomTestDataElementJob.Instance, indicatorId, null));
        }
        if (0 < subObjectTypeId)
        {
          extraTitleInfo += "|sub-object-type:" + ((AvailableObjectType) subObjectTypeId);
          text.TableKeyValueRecord("Sub-Object-Type-ID", (AvailableObjectType) subObjectTypeId);
          if (0 < subObjectId)
          {
            extraTitleInfo += "|sub-object:" + subObjectId;
            text.TableKeyValueRecord("Sub-Object-ID", subObjectId);
          }
        }

        text.TableEnd().Hr();

        // Whether the test or the site table is searched is decided inside GetThreshold by the
        // isSiteId flag from GetSubKey, not by which parameter was given here.
        FeederApdexThreshold threshold = GetThreshold(divisionId, entityId, monitorTypeId, metricTypeId, reportTypeId, indicatorId, subObjectTypeId, subObjectId);
        if (threshold != null)
        {
          text.Bold("Match:").Br();
          text.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, threshold));
        }
        else
        {
          text.Bold("No Match");
        }

        return text.ToString();
      }
      else
      {
        return base.GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo);
      }
    }

    #endregion

    /// <summary>
    /// Empties the scope tables under their lock and then the base dictionary under its own lock;
    /// the two locks are taken one after the other, not together.
    /// </summary>
    public void Clear()
    {
      lock (_lockApdexThreshold)
      {
        _dictionaryDivisionThresholdsContainer?.Clear();
        _dictionarySiteThresholdsContainer?.Clear();
        _dictionarySystemThresholds?.Clear();
        _dictionaryTestThresholdsContainer?.Clear();
      }

      lock (_lockDictionary)
      {
        _dictionary?.Clear();
      }
    }

    /// <summary>
    /// Finds the matched threshold using a hierarchical search.
    /// Searches for:
    /// 1. The test's (or site's) own thresholds.
    /// 2. The division's thresholds.
    /// 3. The system-wide thresholds.
    /// 4. The built-in default thresholds.
    /// If nothing matches, the search is repeated without the sub-object, then with a report-type of 0,
    /// and finally with the load-time metric.
    /// </summary>
    /// <param name="divisionId">The division ID</param>
    /// <param name="reportTypeId">The report-type-id.</param>
    /// <param name="monitorTypeId">The monitor-type-id.</param>
    /// <param name="metricTypeId">The metric-type-id.</param>
    /// <param name="subObjectTypeId">The sub-object-type-id.</param>
    /// <param name="subObjectId">The sub-object-id.</param>
    /// <returns></returns>
    public FeederApdexThreshold GetThreshold(int divisionId, long entityId, byte monitorTypeId, short metricTypeId, byte reportTypeId = 0, int indicatorId = 0, byte subObjectTypeId = 0, int subObjectId = 0, bool isRealUserOverride = false)
    {
      // The first match wins; later steps run only while result is still null.
      FeederApdexThreshold result = null;
      FeederApdexThresholdContainer container = null;
      // The key is built once and reused at every scope; GetSubKey also reports through isSiteId
      // whether the key belongs to the site table.
      string subKey = FeederApdexThreshold.GetSubKey(monitorTypeId, metricTypeId, reportTypeId, indicatorId, subObjectTypeId, subObjectId, out bool isSiteId);
      // The override forces the site table and skips the division table, whatever GetSubKey
      // reported.
      if (isRealUserOverride)
      {
        isSiteId = true;
      }

      lock (_lockApdexThreshold)
      {
        // Entity ids of 0 or below skip the test and site tables entirely.
        if (0L < entityId)
        {
          if (!isSiteId)
          {
            _dictionaryTestThresholdsContainer?.TryGetValue(entityId, out container);
          }
          else
          {
            _dictionarySiteThresholdsContainer?.TryGetValue(entityId, out container);
          }

          // A container is missing when the entity has no thresholds of its own, so the search
          // falls through to the broader scopes.
          if (container != null) // should technically never be null, but keep null check in case this changes
          {
            result = container.GetThreshold(subKey);
          }
        }

        if (result == null)
        {
          // Divisions are searched only for test lookups; site lookups go straight from the site
          // table to the system table.
          if ( !isSiteId && 0 < divisionId)
          {
            if (_dictionaryDivisionThresholdsContainer?.TryGetValue( divisionId, out container ) ?? false )// should technically never be null, but keep null check in case this changes
            {
              result = container.GetThreshold(subKey);
            }
          }

          if (result == null)
          {
            _dictionarySystemThresholds?.TryGetValue(subKey, out result);
          }
        }
      }

      // Checked outside the lock because the default table is filled once in the static
      // constructor and not changed afterward.
      if (result == null)
      {
        _dictionaryDefaultThresholds?.TryGetValue(subKey, out result);
      }

      // Drops the sub-object and retries through every scope, but only when both sub-object values
      // were given along with an entity or division; the recursive call leaves isRealUserOverride
      // at false, so the site flag comes from GetSubKey again.
      if (result == null && 0 < subObjectTypeId && 0 < subObjectId )
      {
        if (0L < entityId || 0 < divisionId )
        {
          result = GetThreshold(divisionId, entityId, monitorTypeId, metricTypeId, reportTypeId, indicatorId);
        }
      }

      // Try with a reportTypeId of 0.
      if (result == null && reportTypeId != 0 )
      {
        // If this is a site, always fallback to real-user-based thresholds.
        if ( isSiteId )
        {
          monitorTypeId = (byte) AvailableMonitorType.RealUser;
        }

        // Retries with report type 0, keeping the sub-object; site lookups also switch to the
        // RealUser monitor type. For example, a site lookup with report Summary that finds nothing
        // retries as RealUser with report 0, and that retry cannot recurse here again because its
        // report type is 0.
        result = GetThreshold(divisionId, entityId, monitorTypeId, metricTypeId, 0, indicatorId, subObjectTypeId, subObjectId);
      }

      // Last step for non-site lookups: an AverageResponseTime miss falls back to the
      // AverageLoadTime threshold with report 0 and no indicator or sub-object. Each recursive
      // step removes the sub-object, zeroes the report type or changes this metric, so the
      // recursion ends.
      if ( result == null && !isSiteId && metricTypeId == (short) AvailablePartitionTestReportMetricType.AverageResponseTime )
      {
        // Find the main load-time-based report for this test.
        result = GetThreshold(divisionId, entityId, monitorTypeId, (short) AvailablePartitionTestReportMetricType.AverageLoadTime);
      }

      return result;
    }

    #region Methods for writing / reading

    /// <summary>
    /// Stores CurrentFeedTimeUtc in the delta or full timestamp parameter, so Initialize can
    /// restore it through the static on a later start.
    /// </summary>
    private void UpdateLastFeedUtc(bool isDelta)
    {
      if (isDelta)
      {
        _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
      }
      else
      {
        _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
      }
    }

    /// <summary>
    /// Updates the live watermark used by the next delta query and persists it in configuration.
    /// </summary>
    private void UpdateMaxChangeDatePrevUtc(DateTime value)
    {
      MaxChangeDatePrevUtc = value;
      _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
    }

    /// <summary>
    /// Builds fresh scope tables from the base dictionary and swaps them in, so GetThreshold sees
    /// either the old set or the new set and never a half-built one. The base dictionary is read
    /// under _lockDictionary while the new tables are filled, and _lockApdexThreshold is held only
    /// for the size snapshot and the final swap.
    /// </summary>
    public void UpdateThresholdContainers()
    {
      LoggerTimer timer = new LoggerTimer(Log);

      // Size the new dictionaries from the current ones.
      int countDivisionThresholdsContainer, countSiteThresholdsContainer, countSystemThresholds, countTestThresholdsContainer;
      lock ( _lockApdexThreshold )
      {
        countDivisionThresholdsContainer = _dictionaryDivisionThresholdsContainer?.Count ?? 0;
        countSiteThresholdsContainer = _dictionarySiteThresholdsContainer?.Count ?? 0;
        countSystemThresholds = _dictionarySystemThresholds?.Count ?? 0;
        countTestThresholdsContainer = _dictionaryTestThresholdsContainer?.Count ?? 0;
      }
      // Sized from the previous counts, never below DictionaryCapacityMin; 300 previous test
      // containers give 601.
      var newDictionaryDivisionThresholdsContainer = new Dictionary<long, FeederApdexThresholdContainer>(Math.Max(DictionaryCapacityMin, 1 + 2 * countDivisionThresholdsContainer));
      var newDictionarySiteThresholdsContainer = new Dictionary<long, FeederApdexThresholdContainer>(Math.Max(DictionaryCapacityMin, 1 + 2 * countSiteThresholdsContainer));
      var newDictionarySystemThresholds = new Dictionary<string, FeederApdexThreshold>(Math.Max(DictionaryCapacityMin, 1 + 2 * countSystemThresholds));
      var newDictionaryTestThresholdsContainer = new Dictionary<long, FeederApdexThresholdContainer>(Math.Max(DictionaryCapacityMin, 1 + 2 * countTestThresholdsContainer));

      FeederApdexThreshold threshold;
      FeederApdexThresholdContainer container;
      int countDivision = 0, countSite = 0, countTest = 0;
      lock (_lockDictionary)
      {
        if (_dictionary != null)
        {
          foreach (var pair in _dictionary)
          {
            threshold = pair.Value;
            timer.Counter++;

            // The object type picks the scope. Undefined goes to the system table keyed by SubKey;
            // Division, Site and Test go into per-id containers; ids of 0 or below and any other
            // object type are dropped.
            AvailableObjectType type = (AvailableObjectType) threshold.ObjectTypeId;
            long id = threshold.ObjectId;
            switch (type)
            {
              case AvailableObjectType.Undefined:
                newDictionarySystemThresholds[threshold.SubKey] = threshold;
                break;
              case AvailableObjectType.Division:
                if (0L < id)
                {
                  if (!newDictionaryDivisionThresholdsContainer.TryGetValue(id, out container))
                  {
                    container = new FeederApdexThresholdContainer();
                    // Containers are created on first use of an id; later thresholds for the same
                    // id join the same container.
                    newDictionaryDivisionThresholdsContainer.Add(threshold.ObjectId, container);
                  }
                  container.Add(threshold);
                  countDivision++;
                }
                break;
              case AvailableObjectType.Site:
                if (0L < id)
                {
                  if (!newDictionarySiteThresholdsContainer.TryGetValue(threshold.ObjectId, out container))
                  {
                    container = new FeederApdexThresholdContainer();
                    newDictionarySiteThresholdsContainer.Add(threshold.ObjectId, container);
                  }
                  container.Add(threshold);
                  countSite++;
                }
                break;
              case AvailableObjectType.Test:
                if (0L < id)
                {
                  if (!newDictionaryTestThresholdsContainer.TryGetValue(threshold.ObjectId, out container))
                  {
                    container = new FeederApdexThresholdContainer();
                    newDictionaryTestThresholdsContainer.Add(threshold.ObjectId, container);
                  }
                  container.Add(threshold);
                  countTest++;
                }
                break;
            }
          }
        }
      }

      lock (_lockApdexThreshold)
      {
        _dictionaryDivisionThresholdsContainer = newDictionaryDivisionThresholdsContainer;
        _dictionarySiteThresholdsContainer = newDictionarySiteThresholdsContainer;
        _dictionarySystemThresholds = newDictionarySystemThresholds;
        _dictionaryTestThresholdsContainer = newDictionaryTestThresholdsContainer;
      }

      // The logged counts are thresholds placed per scope, not containers; systems is the number
      // of distinct system keys.
      timer.Suffix = $"systems={newDictionarySystemThresholds.Count}, " +
        $"divisions={countDivision}, " +
        $"sites={countSite}, " +
        $"tests={countTest}";
      timer.Stop();
    }

    #endregion
  }
}
