using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
  /// <summary>
  /// A job that monitors different server performance parameters.
  /// </summary>
  public class MonitorJob : ListJob<MonitorData>, IMonitorQuery
  {
    /// <summary>
    /// This is the current version--used in combination with the RandomizeAll option to randomize
    /// the version-specific object properties.
    /// </summary>
    public new const byte CurrentVersionValue = 2;

    /// <summary>
    /// The class name, as a string.
    /// </summary>
    public new const string ClassName = "MonitorJob";

    /// <summary>
    /// The monitor for status (similar to version).
    /// </summary>
    public const string MonitorNameStatic = "status";

    /// <summary>
    /// types of monitors that can be obtained
    /// </summary>
    [Flags]
    public enum MonitorTypes
    {
      /// <summary>
      /// None
      /// </summary>
      None = 0,
      /// <summary>
      /// disk drives
      /// </summary>
      DriveInfo = 1,
      /// <summary>
      /// processes
      /// </summary>
      ProcessInfo = 2,
      /// <summary>
      /// machine
      /// </summary>
      MachineInfo = 4,
      /// <summary>
      /// network
      /// </summary>
      NetworkInfo = 8,
      /// <summary>
      /// all above
      /// </summary>
      All = DriveInfo | ProcessInfo | MachineInfo | NetworkInfo
    }

    // singleton object
    private static MonitorJob _instance = null;


    private const string CacheFileNamePrefix = "monitor_job_cache";
    private const string CacheFileNameSuffix = ".dat.gz";
    /// <summary>
    /// The default cache file name is used when applicationIndex is -1. Any other index is embedded
    /// in the name, for example 20013 gives monitor_job_cache.20013.dat.gz, so several applications
    /// can share one directory.
    /// </summary>
    private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;
    /// <summary>
    /// This is the number of records shown on the status page when the 'count' parameter is absent
    /// or invalid.
    /// </summary>
    private const int    DefaultRetrieveCount = 25;

    // general
    private static readonly ConfigParameterIntegerLimits ParameterMaxMonitorCacheLimits =
      new ConfigParameterIntegerLimits(2100, /* default */
                                       600, /* minimum */
                                       10000); /* maximum */
    private const string ParameterMaxMonitorCache = "MonitorJobMaxCache";
    private const string ParameterMaxMonitorCacheDescription =
      "Specifies the max-#-of-cached monitor elements to store in memory.";

    // too high cpu usage

    private static readonly ConfigParameterIntegerLimits ParameterConsecutiveTooHighCpuUsageToForceRestartLimits =
      new ConfigParameterIntegerLimits(5, /* default */
                                       1, /* minimum */
                                       1000); /* maximum */
    private const string ParameterConsecutiveTooHighCpuUsageToForceRestart =
      "MonitorJobConsecutiveTooHighCpuUsageToForceRestart";
    private const string ParameterConsecutiveTooHighCpuUsageToForceRestartDescription =
      "Specifies the consecutive-#-of-times the CPU usage has been too high, in order to force an automatic restart of the service.";

    // too high memory usage

    private static readonly ConfigParameterIntegerLimits ParameterConsecutiveTooHighMemoryUsageToForceRestartLimits =
      new ConfigParameterIntegerLimits(5, /* default */
                                       1, /* minimum */
                                       1000); /* maximum */
    private const string ParameterConsecutiveTooHighMemoryUsageToForceRestart =
      "MonitorJobConsecutiveTooHighMemoryUsageToForceRestart";
    private const string ParameterConsecutiveTooHighMemoryUsageToForceRestartDescription =
      "Specifies the consecutive-#-of-times the memory usage percentage has been too high, in order to force an automatic restart of the service.";

    // too high usage

    private static readonly ConfigParameterIntegerLimits ParameterTooHighCpuUsageLimits =
      new ConfigParameterIntegerLimits(90, /* default */
                                       50, /* minimum */
                                       99); /* maximum */
    private const string ParameterTooHighCpuUsage = "MonitorJobTooHighCpuUsage";
    private const string ParameterTooHighCpuUsageDescription =
      "Specifies the too-high CPU usage level, which if triggered enough times consecutively will cause the service to get restarted.";

    // too high memory percentage

    private static readonly ConfigParameterIntegerLimits ParameterTooHighMemoryUsageLimits =
      new ConfigParameterIntegerLimits(90, /* default */
                                       50, /* minimum */
                                       99); /* maximum */
    private const string ParameterTooHighMemoryUsage = "MonitorJobTooHighMemoryUsage";
    private const string ParameterTooHighMemoryUsageDescription =
      "Specifies the too-high memory usage percentage level, which if triggered enough times consecutively will cause the service to get restarted.";

    // the frequency at which to check

    private static readonly ConfigParameterIntegerLimits ParameterRunFrequencySecLimits =
      new ConfigParameterIntegerLimits(5 * 60, /* default - 5 minutes */
                                       60, /* minimum - 1 minute */
                                       60 * 60); /* maximum - 1 hour */
    public const  string ParameterRunFrequencySec = "MonitorJobRunFreqSec";
    private const string ParameterRunFrequencySecDescription =
      "Specifies the frequency (in seconds) for how often to run the monitor job.";

    // retrieve monitor data

    private const string MonitorParameterCount = "count";
    private const string MonitorParameterIndex = "index";

    // parameters

    private static int _maxCache = (int)ParameterMaxMonitorCacheLimits.DefaultInt;
    /// <summary>
    /// This is per-instance state. It is cleared after the first DoWork, and it is also used to
    /// suppress the restart check on that run.
    /// </summary>
    private bool _isFirstIteration = true;
    private static int _runFrequencySecStatic = (int)ParameterRunFrequencySecLimits.DefaultInt;
    private static int _consecutiveTooHighCpuUsageToForceRestart =
      (int)ParameterConsecutiveTooHighCpuUsageToForceRestartLimits.DefaultInt;
    private static int _consecutiveTooHighMemoryUsageToForceRestart =
      (int)ParameterConsecutiveTooHighMemoryUsageToForceRestartLimits.DefaultInt;
    private static int _tooHighCpuUsage = (int)ParameterTooHighCpuUsageLimits.DefaultInt;
    private static int _tooHighMemoryUsage = (int)ParameterTooHighMemoryUsageLimits.DefaultInt;

    private static object _lockMonitor = new object();

    private AutoInstall _autoInstall = null;

    private MonitorTypes _monitorTypes = MonitorTypes.All;
    /// <summary>
    /// These streak counters are per instance and reset to 0 on any sample below the limit.
    /// </summary>
    private int _consecutiveTooHighCpuUsage = 0;
    private int _consecutiveTooHighMemoryUsage = 0;

    private const string ParameterCompactLoh = "MonitorJobCompactLoh";
    private const string ParameterCompactLohDescription = "Enable or disable compaction of the Large Object Heap when limits are reached";
    private static bool _compactLoh = false;
    private const bool ParameterCompactLohDefault = false;

    /// <summary>
    /// Gets the Singleton object.
    /// </summary>
    public static MonitorJob Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Gets the max # of monitor entries to cache
    /// </summary>
    public new static int MaxCache
    {
      get { return _maxCache; }
    }

    /// <summary>
    /// Gets the Monitor Data.
    /// </summary>
    public MonitorData MostRecentMonitorData
    {
      get
      {
        MonitorData monitor = null;
        lock (_lockList)
        {
          // the latest one is always at the end
          int countTotal = _listData.Count;
          // An empty history returns null rather than throwing.
          if (0 < countTotal)
          {
            monitor = _listData[countTotal - 1];
          }
        }
        return monitor;
      }
    }

    /// <summary>
    /// Gets the name of the monitor.
    /// </summary>
    public string MonitorName
    {
      get { return MonitorNameStatic; }
    }

    /// <summary>
    /// Gets the description of the monitor.
    /// </summary>
    public string MonitorDescription
    {
      get
      {
        return "Displays the status of one of more of the following items:  process, machine, disk-drives and network-connectivity.\n" +
               "Use the parameter 'count' to specify the #-of-records to display.\n" +
               "Use the parameter 'index' to specify the starting, zero-based index from which to display records in the cache.";
      }
    }

    /// <summary>
    /// Creates a new instance of MonitorJob.
    /// </summary>
    /// <param name="monitorTypes">The types of monitors to obtain.</param>
    /// <param name="dirName">The directory where to store the job's cache.</param>
    /// <param name="applicationIndex">
    /// The AppType+appIndex, represents unique application, used to get unique fileName e.g. (1) Transaction(20013), (2) Webview (10013)
    /// or -1, and then it is not used.
    /// </param>
    protected MonitorJob(MonitorTypes monitorTypes, string dirName, int applicationIndex) :
      base(CurrentVersionValue,
           ((-1 == applicationIndex) ?
            CacheFileName :
            string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}",
                          CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix)),
           dirName,
           _maxCache)
    {
      _monitorTypes = monitorTypes;
    }

    /// <summary>
    /// Adds the specified set of parameters to the monitor job.
    /// </summary>
    /// <param name="parameters">The parameters to add to.</param>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      AddParameters(parameters, false);
    }

    /// <summary>
    /// Adds the specified set of parameters to the monitor job.
    /// </summary>
    /// <param name="parameters">The parameters to add to.</param>
    /// <param name="isServiceApplication">Is this the service application</param>
    public static void AddParameters(ConfigParameterContainer parameters, bool isServiceApplication)
    {
      ConfigParameter parameter;

      // general

      parameter = new ConfigParameter(ParameterMaxMonitorCache,
                                      ParameterMaxMonitorCacheDescription,
                                      ParameterMaxMonitorCacheLimits);
      // Config callbacks write into static fields. A change to the max cache or run frequency
      // takes effect only for a job constructed or initialised after the change, because the
      // constructor and Initialize read these fields once.
      parameter.OnSetValue +=
        delegate(object sender, EventArgs e) { _maxCache =
          (int)(((ConfigParameter)sender).ValueInt); };
      parameters.Add(parameter);

      // run frequency

      parameter = new ConfigParameter(ParameterRunFrequencySec,
                                      ParameterRunFrequencySecDescription,
                                      ParameterRunFrequencySecLimits);
      parameter.OnSetValue +=
        delegate(object sender, EventArgs e) { _runFrequencySecStatic =
          (int)(((ConfigParameter)sender).ValueInt); };
      parameters.Add(parameter);

      // The restart thresholds are exposed only for the service application. Other hosts keep the
      // defaults, and their _autoInstall stays null anyway.
      if (isServiceApplication)
      {
        // consecutive too-high cpu usage (number-of-times before forcing a restart of the service)

        parameter = new ConfigParameter(ParameterConsecutiveTooHighCpuUsageToForceRestart,
                                        ParameterConsecutiveTooHighCpuUsageToForceRestartDescription,
                                        ParameterConsecutiveTooHighCpuUsageToForceRestartLimits);
        parameter.OnSetValue +=
          delegate(object sender, EventArgs e) { _consecutiveTooHighCpuUsageToForceRestart =
            (int)(((ConfigParameter)sender).ValueInt); };
        parameters.Add(parameter);

        // consecutive too-high memory percentage (number-of-times before forcing a restart of the service)

        parameter = new ConfigParameter(ParameterConsecutiveTooHighMemoryUsageToForceRestart,
                                        ParameterConsecutiveTooHighMemoryUsageToForceRestartDescription,
                                        ParameterConsecutiveTooHighMemoryUsageToForceRestartLimits);
        parameter.OnSetValue +=
          delegate(object sender, EventArgs e) { _consecutiveTooHighMemoryUsageToForceRestart =
            (int)(((ConfigParameter)sender).ValueInt); };
        parameters.Add(parameter);

        // too-high cpu usage

        parameter = new ConfigParameter(ParameterTooHighCpuUsage,
                                        ParameterTooHighCpuUsageDescription,
                                        ParameterTooHighCpuUsageLimits);
        parameter.OnSetValue +=
          delegate(object sender, EventArgs e) { _tooHighCpuUsage =
            (int)(((ConfigParameter)sender).ValueInt); };
        parameters.Add(parameter);

        // too-high memory percentage

        parameter = new ConfigParameter(ParameterTooHighMemoryUsage,
                                        ParameterTooHighMemoryUsageDescription,
                                        ParameterTooHighMemoryUsageLimits);
        parameter.OnSetValue +=
          delegate(object sender, EventArgs e) { _tooHighMemoryUsage =
            (int)(((ConfigParameter)sender).ValueInt); };
        parameters.Add(parameter);
      }

      // Compact Large Object Heap

      parameter = new ConfigParameter(ParameterCompactLoh, ParameterCompactLohDescription,
                                      ParameterCompactLohDefault);
      parameter.OnSetValue +=
        delegate(object sender, EventArgs e)
        {
          _compactLoh = (bool)(((ConfigParameter)sender).ValueBool);
        };
      parameters.Add(parameter);
    }

    /// <summary>
    /// Initializes this instance of MonitorJob.
    /// </summary>
    /// <returns>The initialized object.</returns>
    public static MonitorJob Init()
    {
      return Init(MonitorTypes.All, FileUtility.DirectoryCache, -1);
    }

    /// <summary>
    /// Initializes this instance of MonitorJob.
    /// </summary>
    /// <param name="applicationIndex">The AppType+appIndex, represents unique application, used
    /// to get unique fileName e.g. (1) Transaction(20013), (2) Webview (10013) or -1, and then
    /// it is not used.</param>
    /// <returns>The initialized object.</returns>
    public static MonitorJob Init(int applicationIndex)
    {
      return Init(MonitorTypes.All, FileUtility.DirectoryCache, applicationIndex);
    }

    /// <summary>
    /// Initializes this instance of MonitorJob.
    /// </summary>
    /// <param name="dirName">The cache directory-path where to store files.</param>
    /// <returns>The initialized object.</returns>
    public static MonitorJob Init(string dirName)
    {
      return Init(MonitorTypes.All, dirName, -1);
    }

    /// <summary>
    /// Initializes this instance of MonitorJob.
    /// </summary>
    /// <param name="monitorTypes">The types of monitors to obtain.</param>
    /// <param name="dirName">The cache directory-path where to store files.</param>
    /// <param name="applicationIndex">The AppType+appIndex, represents unique application, used
    /// to get unique fileName e.g. (1) Transaction(20013), (2) Webview (10013) or -1, and then
    /// it is not used.</param>
    /// <returns>The initialized object.</returns>
    public static MonitorJob Init(MonitorTypes monitorTypes, string dirName, int applicationIndex)
    {
      // Only one instance may exist. A second Init call throws instead of replacing the registered
      // instance, so the monitor-query registry never holds two copies.
      lock (_lockMonitor)
      {
        if (null == _instance)
        {
          _instance = new MonitorJob(monitorTypes, dirName, applicationIndex);
          // This instance is registered while still under the lock, so a concurrent Init cannot
          // observe _instance set before it is registered.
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
    /// Tweaks the Version parameters.
    /// </summary>
    /// <param name="version">The version to tweak the settings for.</param>
    /// <param name="parameters">The parameters to tweak.</param>
    /// <returns>The tweaked parameters.</returns>
    public static IDictionary<string, RandomizeParameter>
      GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      IDictionary<string, RandomizeParameter> parametersNew =
        RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, null);

      // get the changed values from composite objects
      MonitorMachineData.GetVersionParameters(version, parametersNew);
      MonitorNetworkDeviceData.GetVersionParameters(version, parametersNew);
      MonitorProcessData.GetVersionParameters(version, parametersNew);

      return parametersNew;
    }

    /// <summary>
    /// Implements the DoWork method of the ThreadJobBase class.
    /// </summary>
    /// <returns>A bool that indicates whether or not the work was performed.</returns>
    public override bool DoWork()
    {
      return this.DoWork(false);
    }

    /// <summary>
    /// Gets the monitor results based on parameters, given a container.
    /// </summary>
    /// <param name="parameters">The specified monitor parameters.</param>
    /// <param name="responseContext">The monitor response context.</param>
    /// <returns>The monitor results.</returns>
    public string GetMonitorResults(IDictionary<string, string> parameters,
      IMonitorQueryResponseContext responseContext)
    {
      HtmlWriter htmlWriter = new HtmlWriter();

      IList<MonitorData> monitorDataList = null;
      MonitorFormat monitorFormat = MonitorFormat.None;

      int retrieveCount = DefaultRetrieveCount;
      int indexStart = (int)0;
      // default values
      if (null != parameters)
      {
        // check count
        if (parameters.ContainsKey(MonitorParameterCount))
        {
          // A count that cannot be parsed falls back to the default of 25. An index that cannot be
          // parsed is left at 0 by TryParse.
          if (!int.TryParse(parameters[MonitorParameterCount], out retrieveCount))
          {
            retrieveCount = DefaultRetrieveCount;
          }
        }
        // check index
        if (parameters.ContainsKey(MonitorParameterIndex))
        {
          int.TryParse(parameters[MonitorParameterIndex], out indexStart);
        }
      }

      // get the monitor data
      monitorDataList = GetMonitorData(retrieveCount, indexStart);

      // get the title
      htmlWriter.Append(MonitorQuerySingleton
        .GetMonitorResultsTitle(monitorFormat,
                                string.Format(CultureInfo.InvariantCulture, "{0} (count={1}, index={2})",
                                              MonitorQuerySingleton.GetMonitorAnchor(this),
                                              retrieveCount, indexStart)));

      // get the header, content and footer
      htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, monitorDataList, true, -1));

      // write the end html...
      htmlWriter.BodyEndHtmlEnd();

      return htmlWriter.ToString();
    }

    /// <summary>
    /// MivoRia.Common.Core.Threading.ListJob
    /// </summary>
    protected override void Initialize()
    {
      if (AutoInstall.AppType == AutoInstall.ApplicationType.Service)
      {
        _autoInstall = AutoInstall.Instance;
      }
      // The run frequency must be copied into the base job before base.Initialize, so the
      // configured value is the one the job starts with.
      base.RunFrequencySec = _runFrequencySecStatic;

      base.Initialize();

      // The list is sorted after the base has initialised it, which may load cached entries from
      // disk. MostRecentMonitorData and GetMonitorData depend on the newest entry being last.
      base.Sort();
    }

    /// <summary>
    /// Gets the Monitor Data.
    /// </summary>
    /// <param name="retrieveCount">
    /// The #-of-Monitor Data to retrieve.
    /// </param>
    /// <param name="indexStart">
    /// The starting index in the element-list to obtain the specified #-of-Monitor Data.
    /// Specify 0 to start at the first element.
    /// NOTE:  The oldest element in _listData is at the beginning (0th Index) and
    /// the newest element is at the end (_listData.Count-1 Index).
    /// </param>
    /// <returns>The Monitor Data.</returns>
    public IList<MonitorData> GetMonitorData(int retrieveCount, int indexStart)
    {
      List<MonitorData> monitorDataList = new List<MonitorData>();
      int countTotal = 0, index = 0;
      lock (_lockList)
      {
        // the latest one is always at the end
        countTotal = _listData.Count;
        // The window is taken from the newest end of the list, because the oldest entry sits at
        // index 0. For example, with 100 entries, index 10 and count 25, the result is entries
        // 65..89. An index larger than the list clamps to 0, so the oldest entries are returned
        // instead of an empty list.
        index = countTotal - indexStart - retrieveCount;
        if (0 > index)
        {
          index = 0;
        }
        while (index < countTotal)
        {
          monitorDataList.Add(_listData[index]);
          // A count of zero or less places no limit on the copy, so every entry from the start
          // index to the newest is returned. Also note that a non-positive count makes the start
          // index 100 - index - count, which can exceed the usual window.
          if (0 < retrieveCount && retrieveCount <= monitorDataList.Count)
          {
            break;
          }
          ++index;
        }
      }
      return monitorDataList;
    }

    private MonitorData CreateMonitorData()
    {
      MonitorData monitorData = new MonitorData();
      // Only sections whose flag is set are created, so the other data properties stay null.
      // CheckForAutoInstallRestart returns early when ProcessData is null.
      if (0 < (_monitorTypes & MonitorTypes.MachineInfo))
      {
        monitorData.MachineData = new MonitorMachineData();
      }
      if (0 < (_monitorTypes & MonitorTypes.ProcessInfo))
      {
        monitorData.ProcessData = new MonitorProcessData();
      }
      if (0 < (_monitorTypes & MonitorTypes.DriveInfo))
      {
        monitorData.DriveData = new MonitorDriveData();
      }
      if (0 < (_monitorTypes & MonitorTypes.NetworkInfo))
      {
        monitorData.NetworkData = new MonitorNetworkData();
      }
      return monitorData;
    }

    /// <summary>
    /// Checks whether the agent monitor requests an update:
    /// (a) request a machine info update, because of current cpu usage or memory usage levels too high.
    /// </summary>
    /// <param name="processData">The mon proc data</param>
    private void CheckForAutoInstallRestart(MonitorProcessData processData)
    {
      // Restart checks run only on a service host, where _autoInstall is set in Initialize. Once
      // either flag is raised, later samples are ignored, so the counters do not move and Resume
      // is not requested again.
      if ((null == _autoInstall) ||
          (null == processData) ||
          (_autoInstall.HasTooHighCpuUsage) ||
          (_autoInstall.HasTooHighMemoryUsage))
      {
        return;
      }

      bool restartService = false;
      #region too high cpu usage
      if (processData.CpuPercentage >= _tooHighCpuUsage)
      {
        // The counter is incremented before the comparison, so with a threshold of 5, the fifth
        // consecutive high reading triggers the restart. Because of the early return above, the
        // counter stops growing once the flag has been set.
        if (_consecutiveTooHighCpuUsageToForceRestart <= ++_consecutiveTooHighCpuUsage)
        {
          _autoInstall.HasTooHighCpuUsage = true;
          restartService = true;
        }
      }
      else
      {
        _consecutiveTooHighCpuUsage = 0;
      }
      #endregion
      #region too high memory usage
      // When LOH compaction is enabled, a high memory reading first forces a compacting collection
      // and re-samples the process data. The counter is advanced only if memory is still above the
      // limit afterwards.
      if (processData.MemoryBytesPercentage >= _tooHighMemoryUsage)
      {
        if (_compactLoh)
        {
          var logger = Log;
          // CompactOnce applies to the next blocking full collection only, so it has to be set
          // immediately before the GC.Collect call.
          GCSettings.LargeObjectHeapCompactionMode =
                GCLargeObjectHeapCompactionMode.CompactOnce;
          GC.Collect();
          logger?.Warn("MonitorJob.CheckForAutoInstallRestart - LOH compaction pct {0} toohighmemusage {1}", processData.MemoryBytesPercentage, _tooHighMemoryUsage);
          // The process data is refreshed after the collection so the re-check below sees
          // post-compaction memory usage, not the value that triggered compaction.
          processData.Update(null);
        }

        if (processData.MemoryBytesPercentage >= _tooHighMemoryUsage)
        {
          if (_consecutiveTooHighMemoryUsageToForceRestart <= ++_consecutiveTooHighMemoryUsage)
          {
            _autoInstall.HasTooHighMemoryUsage = true;
            restartService = true;
          }
        }
        else
        {
          // A reading that drops below the limit after compaction breaks the streak, just as an
          // ordinary low reading does.
          _consecutiveTooHighMemoryUsage = 0;
        }
      }
      else
      {
        _consecutiveTooHighMemoryUsage = 0;
      }
      #endregion

      // Resume is called once per sample even when both CPU and memory cross their thresholds at
      // the same time.
      if (restartService)
      {
        _autoInstall.Resume();
      }
    }

    /// <summary>
    /// Collects, caches and checks one set of monitor data.
    /// </summary>
    /// <param name="delayPerfCounters">Whether to delay the machine performance counters on the first run.</param>
    /// <returns>Always true.</returns>
    public bool DoWork(bool delayPerfCounters)
    {
      // The flag is captured before priming so this same run can tell whether it was the first. On
      // the first run the restart check is skipped, because the first samples are taken right
      // after the counters are initialised.
      bool firstIteration = _isFirstIteration;
      // prime the pump
      if (_isFirstIteration)
      {
        // Each enabled data class is primed exactly once, before the first sample, and only for
        // the monitor types selected at construction.
        if (0 < (_monitorTypes & MonitorTypes.MachineInfo))
        {
          MonitorMachineData.Init(delayPerfCounters);
        }
        if (0 < (_monitorTypes & MonitorTypes.ProcessInfo))
        {
          MonitorProcessData.Init();
        }
        if (0 < (_monitorTypes & MonitorTypes.DriveInfo))
        {
          MonitorDriveData.Init();
        }
        if (0 < (_monitorTypes & MonitorTypes.NetworkInfo))
        {
          MonitorNetworkData.Init();
        }
        _isFirstIteration = false;
      }

      // generate, serialize & save monitor data
      LoggerTimer timer = new LoggerTimer(this.Log);
      MonitorData monitorData = CreateMonitorData();
      // update monitor data
      monitorData.Update();
      // add to list
      Add(monitorData, true);
      // The timer records a single item, so the logged rate covers one sample per run.
      timer.Counter = 1;
      timer.Stop();

      // not doing work the first-time
      if (!firstIteration)
      {
        CheckForAutoInstallRestart(monitorData.ProcessData);
      }

      return true;
    }

  }
}
