/*
 * Collects node health, slippage and rejected-agent data from the schedule servers of every
 * synthetic population on a timer, and writes it into bulk files for the database. A single
 * instance is made by Init; its dependencies, taken in Initialize from other feeder singletons,
 * give the population list, the schedule server machines and the machine records. DoWork opens all
 * output files, queries each population's server URLs for slippage, then queries each schedule
 * server machine for machine health and rejected agents. It then turns the merged results into
 * machine-table updates, health rows and online-status rows, and closes every file with the run's
 * success flag. Per-run counts and query times are reported as time-interval metrics, and per-URL
 * download failures are kept in a static dictionary across runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// A singleton job whose static configuration is set through AddParameters, and whose per-run
    /// state is kept in instance fields across DoWork calls.
    /// </summary>
    public class ScheduleServerNodeHealthJob : Job
    {
        public const string ClassName = "ScheduleServerNodeHealthJob";

        /// <summary>
        /// Each query suffix is handed to SyntheticNodeUtility.ValidateScheduleServerUrl together
        /// with a schedule server address, to form the base URL that the query parameters are added
        /// to.
        /// </summary>
        private const string MonitorSuffixMachineHealth = "/monitorservice.svc/web/query?name=synthetic-node-machine-info&parameters=";

        private const string MonitorSuffixMonitorSetStats = "/monitorservice.svc/web/query?name=synthetic-node-monitor-set-stats&parameters=";

        private const string MonitorSuffixSlippage = "/monitorservice.svc/web/query?name=test-queue-slippage-notification&parameters=";

        private const string MonitorSuffixWptSlippage = "";

        private const string MonitorSuffixSyntheticAgentRejected = "/monitorservice.svc/web/query?name=synthetic-agent-rejected&parameters=";

        private const string SuffixSpan = "-span";

        /// <summary>
        /// Keys under which DoWork reports its per-run metrics; each "-span" key carries the
        /// matching query time in milliseconds.
        /// </summary>
        private const string TimeIntervalKeyMachineHealth = "node-machine-health";

        private const string TimeIntervalKeyMachineHealthSpan = "node-machine-health-span";

        private const string TimeIntervalKeyRejectedAgents = "node-rejected-agents";

        private const string TimeIntervalKeyRejectedAgentsSpan = "node-rejected-agents-span";

        private const string TimeIntervalKeyRemovedAgents = "node-removed-agents";

        private const string TimeIntervalKeySlippage = "node-slippage";

        private const string TimeIntervalKeySlippageSpan = "node-slippage-span";

        // Parameters

        private const string ParameterIsActive = "ScheduleServerNodeHealthJobIsActive";

        private const string ParameterIsActiveDescription = "If set, it'll activate the 'ScheduleServerNodeHealthJob' job.";

        private const bool ParameterIsActiveDefault = true;

        private const string ParameterMinTimeBeforeMachineIndeterminateMinutes = "ScheduleServerNodeHealthJobMinTimeBeforeMachineIndeterminateMinutes";

        private const string ParameterMinTimeBeforeMachineIndeterminateMinutesDescription = "The minimum time (in minutes) a machine's last contact can be before it can be considered indeterminate.";

        internal const string ParameterMaxLookbackHours = "ScheduleServerNodeHealthJobMaxLookbackHours";

        private const string ParameterMaxLookbackHoursDescription = "Specifies the max #-of-hours to looking back in history for recent node health information.";

        private const string ParameterMaxLookbackMinutes = "ScheduleServerNodeHealthJobMaxLookbackMinutes";

        private const string ParameterMaxLookbackMinutesDescription = "Specifies the max #-of-minutes to looking back in history for recent node health information.";

        private const string ParameterRunFreqSec = "ScheduleServerNodeHealthJobRunFreqSec";

        private const string ParameterRunFreqSecDescription = "Specifies how often to run the 'ScheduleServerNodeHealthJob' job.";

        /// <summary>
        /// Limit objects shared between the static field seeds below (through DefaultInt) and the
        /// IntConfigParameter registrations in AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinTimeBeforeMachineIndeterminateMinutesLimits = new ConfigParameterIntegerLimits(5L, 1L, 60L);

        private static readonly ConfigParameterIntegerLimits ParameterMaxLookbackHoursLimits = new ConfigParameterIntegerLimits(2L, 1L, 24L);

        private static readonly ConfigParameterIntegerLimits ParameterMaxLookbackMinutesLimits = new ConfigParameterIntegerLimits(15L, 5L, 60L);

        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(150L, 60L, 1800L);

        /// <summary>
        /// Template for the metric descriptions; the static descriptions further down inline it
        /// with each measured quantity, and the span variants prefix that quantity with the
        /// query-time wording.
        /// </summary>
        private const string TimeIntervalMonitorDescriptionBase = "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.";

        private const string TimeIntervalMonitorDescriptionSpan = "time in msec to query the";

        private const string TimeIntervalMonitorDescriptionRemovedAgents = "This measures the number of removed synthetic node machines across all populations, if any were removed due to deletion or inactivation.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.";

        private const string TimeIntervalMachineHealth = "number of synthetic node machines";

        private const string TimeIntervalRejectedAgent = "number of rejected agents";

        private const string TimeIntervalSlippage = "number of slippages";

        /// <summary>
        /// Built once at type load with the invariant culture, then passed on every AddMetric call
        /// in DoWork.
        /// </summary>
        private static readonly string TimeIntervalMonitorDescriptionMachineHealth = string.Format(CultureInfo.InvariantCulture, "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.", "number of synthetic node machines");

        private static readonly string TimeIntervalMonitorDescriptionMachineHealthSpan = string.Format(CultureInfo.InvariantCulture, "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.", "time in msec to query the number of synthetic node machines");

        private static readonly string TimeIntervalMonitorDescriptionRejectedAgent = string.Format(CultureInfo.InvariantCulture, "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.", "number of rejected agents");

        private static readonly string TimeIntervalMonitorDescriptionRejectedAgentSpan = string.Format(CultureInfo.InvariantCulture, "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.", "time in msec to query the number of rejected agents");

        private static readonly string TimeIntervalMonitorDescriptionSlippage = string.Format(CultureInfo.InvariantCulture, "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.", "number of slippages");

        private static readonly string TimeIntervalMonitorDescriptionSlippageSpan = string.Format(CultureInfo.InvariantCulture, "This measures the {0} summed up across all populations.<br/>Successes represent the number of times that the job ran, failures represent the number of times an exception was raised during data collection.", "time in msec to query the number of slippages");

        /// <summary>
        /// Set only by Init and read under _locKObject through Instance.
        /// </summary>
        private static ScheduleServerNodeHealthJob _instance;

        private static object _locKObject = new object();

        /// <summary>
        /// Static settings written by the setters registered in AddParameters and read during each
        /// run; they start from the limit defaults until configuration applies a value.
        /// </summary>
        private static bool _isActive = true;

        private static int _maxLookbackHours = ParameterMaxLookbackHoursLimits.DefaultInt;

        private static int _maxLookbackMinutes = ParameterMaxLookbackMinutesLimits.DefaultInt;

        private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;

        /// <summary>
        /// Compared in IsIndeterminateOffline: a last contact newer than this window ago counts as
        /// online. With the default of 5 minutes, contact at 12:57 is online at a 13:00 run.
        /// </summary>
        private static TimeSpan _minTimeBeforeMachineIndeterminate = new TimeSpan(0, ParameterMinTimeBeforeMachineIndeterminateMinutesLimits.DefaultInt, 0);

        /// <summary>
        /// Consecutive download failure count per schedule server base URL, shared by all instances
        /// and kept across runs; it is raised by IncrementScheduleServerFailures and cleared by
        /// ResetScheduleServerFailures.
        /// </summary>
        private static Dictionary<string, int> _dictionaryScheduleServerGetFailures = new Dictionary<string, int>();

        /// <summary>
        /// Returns null until Init has run.
        /// </summary>
        public static ScheduleServerNodeHealthJob Instance
        {
            get
            {
                lock (_locKObject)
                {
                    return _instance;
                }
            }
        }

        public static bool IsActive => _isActive;

        /// <summary>
        /// Keyed by machine name, this keeps the record with the newest health-ping timestamp seen
        /// so far; entries survive across runs and are removed only when the feeder no longer knows
        /// the machine.
        /// </summary>
        private Dictionary<string, SyntheticNodeMachineInfo> _dictionarySyntheticNodeMachineInfo = new Dictionary<string, SyntheticNodeMachineInfo>();

        /// <summary>
        /// Keyed by machine name, this keeps the record with the newest LastChangeDateUtc; it
        /// drives machine-table updates and online-status rows.
        /// </summary>
        private Dictionary<string, SyntheticNodeMachineInfo> _dictionarySyntheticNodeMachineLastCheckinInfo = new Dictionary<string, SyntheticNodeMachineInfo>();

        /// <summary>
        /// Bulk output files, opened for writing at the start of each DoWork and closed in its
        /// finally block. The machine file is used only when writeMachineToDbBulk holds.
        /// </summary>
        private MachineFile _machineFile = new MachineFile();

        private ReportSyntheticLocationMachineHealthFile _machineHealthFile = new ReportSyntheticLocationMachineHealthFile();

        private ReportSyntheticLocationMachineOnlineStatusFile _machineOnlineStatusFile = new ReportSyntheticLocationMachineOnlineStatusFile();

        /// <summary>
        /// The two slippage aggregators differ only by byHour; ProcessSlippage picks between them
        /// with its byHour argument.
        /// </summary>
        private ReportSyntheticLocationSlippageFile _slippageFileAgg1Hour = new ReportSyntheticLocationSlippageFile(byHour: true);

        private ReportSyntheticLocationSlippageFile _slippageFileAgg5Min = new ReportSyntheticLocationSlippageFile(byHour: false);

        private ScheduleServerSyntheticAgentRejectedFile _rejectedAgentsFile = new ScheduleServerSyntheticAgentRejectedFile();

        /// <summary>
        /// A single stopwatch reused for every timed query; each Start is paired with Stop(false),
        /// whose result is added to one of the run totals.
        /// </summary>
        private StopWatch _watch = new StopWatch();

        /// <summary>
        /// The timestamp of the current run, set from the logger timer at the start of DoWork. It
        /// is used as the query end time, the bulk file timestamp, the report interval and the
        /// metric time.
        /// </summary>
        private DateTime _utcNow;

        private FeederMachineJob _machineJob;

        private FeederSyntheticLocationJob _syntheticLocationJob;

        private FeederSyntheticMonitorSetJob _syntheticMonitorSetJob;

        private FeederSyntheticPopulationJob _syntheticPopulationJob;

        private TimeIntervalMetricJob _timeIntervalMetricJob;

        /// <summary>
        /// A shared HTTP sender for every schedule server query, with HttpOnly connectivity and
        /// IgnoreInvalidHostname set; its own settings are registered in AddParameters.
        /// </summary>
        public static RequestWithRetry DownloadScheduleDataHandler { get; } = new RequestWithRetry(SecureConnectivityMode.HttpOnly)
        {
            IgnoreInvalidHostname = true
        };


        public FeederMachineJob MachineJob
        {
            get
            {
                return _machineJob;
            }
            set
            {
                _machineJob = value;
            }
        }

        public MachineFile MachineFileObject => _machineFile;

        public ReportSyntheticLocationMachineHealthFile MachineHealthFileObject => _machineHealthFile;

        public ReportSyntheticLocationMachineOnlineStatusFile MachineOnlineObject => _machineOnlineStatusFile;

        public ReportSyntheticLocationSlippageFile SlippageFileAgg5Min => _slippageFileAgg5Min;

        public ReportSyntheticLocationSlippageFile SlippageFileAgg1Hour => _slippageFileAgg1Hour;

        public ScheduleServerSyntheticAgentRejectedFile RejectedAgentsFile => _rejectedAgentsFile;

        /// <summary>
        /// The run frequency is copied into the base job only here, so a value for _runFreqSec
        /// applied after Init does not reach it through this constructor.
        /// </summary>
        private ScheduleServerNodeHealthJob()
        {
            _utcNow = DateTime.UtcNow;
            base.RunFrequencySec = _runFreqSec;
        }

        /// <summary>
        /// Throws SingletonAlreadyInitializedException on a second call, so the instance is created
        /// exactly once.
        /// </summary>
        public static ScheduleServerNodeHealthJob Init()
        {
            lock (_locKObject)
            {
                if (_instance == null)
                {
                    _instance = new ScheduleServerNodeHealthJob();
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Each registered parameter carries a setter that writes one of the static fields above,
        /// so new configuration values take effect on the next use of that field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter("ScheduleServerNodeHealthJobMaxLookbackHours", "Specifies the max #-of-hours to looking back in history for recent node health information.", ParameterMaxLookbackHoursLimits, delegate (int x)
            {
                _maxLookbackHours = x;
            }));
            parameters.Add(new IntConfigParameter("ScheduleServerNodeHealthJobMaxLookbackMinutes", "Specifies the max #-of-minutes to looking back in history for recent node health information.", ParameterMaxLookbackMinutesLimits, delegate (int x)
            {
                _maxLookbackMinutes = x;
            }));
            parameters.Add(new BoolConfigParameter("ScheduleServerNodeHealthJobIsActive", "If set, it'll activate the 'ScheduleServerNodeHealthJob' job.", defaultValue: true, delegate (bool x)
            {
                _isActive = x;
            }));
            parameters.Add(new IntConfigParameter("ScheduleServerNodeHealthJobRunFreqSec", "Specifies how often to run the 'ScheduleServerNodeHealthJob' job.", ParameterRunFreqSecLimits, delegate (int x)
            {
                _runFreqSec = x;
            }));
            parameters.Add(new IntConfigParameter("ScheduleServerNodeHealthJobMinTimeBeforeMachineIndeterminateMinutes", "The minimum time (in minutes) a machine's last contact can be before it can be considered indeterminate.", ParameterMinTimeBeforeMachineIndeterminateMinutesLimits, delegate (int x)
            {
                _minTimeBeforeMachineIndeterminate = new TimeSpan(0, x, 0);
            }));
            // Registers the retry handler's own parameters under this class name with a
            // "ScheduleServer" label.
            DownloadScheduleDataHandler.AddParameters(parameters, ClassName, "ScheduleServer");
        }

        /// <summary>
        /// Compares a feeder machine record with the configuration reported by a node, and returns
        /// false if any field differs. When doUpdateIfNotEqual is set, each differing field is also
        /// copied into the machine, so a call with it set both detects and applies changes. Blank
        /// strings and zero numbers in the reported data count as "not reported" and never make a
        /// difference.
        /// </summary>
        public static bool Equals(FeederMachine machine, SyntheticNodeMachineConfigurationData other, bool doUpdateIfNotEqual = false, SyntheticNodeMachineInfo? machineInfo = null)
        {
            bool isEqual = true;

            bool EqualsString(string newData, string oldData, Action<string> actionChangeOldData, bool allowNewDataEmpty = false)
            {
                var isDifferent = (allowNewDataEmpty || !string.IsNullOrEmpty(newData)) && !string.Equals(newData, oldData, StringComparison.OrdinalIgnoreCase);
                if (isDifferent && doUpdateIfNotEqual) actionChangeOldData(newData);
                return isDifferent;
            }

            // A reported value of 0 is treated as missing: for example, CapacityCPU 0 against 8
            // cores is no change, while 16 against 8 is a change.
            bool EqualsInt16(short newData, short oldData, Action<short> actionChangeOldData)
            {
                var isDifferent = newData != 0 && newData != oldData;
                if (isDifferent && doUpdateIfNotEqual) actionChangeOldData(newData);
                return isDifferent;
            }

            bool EqualsInt32(int newData, int oldData, Action<int> actionChangeOldData)
            {
                var isDifferent = newData != 0 && newData != oldData;
                if (isDifferent && doUpdateIfNotEqual) actionChangeOldData(newData);
                return isDifferent;
            }

            // A missing reported edition is taken as Standard, so a null report against a stored
            // Standard counts as equal, and against a stored null it counts as a change.
            bool EqualsSyntheticLocationEdition(AvailableSyntheticLocationEdition? newData, AvailableSyntheticLocationEdition? oldData, Action<AvailableSyntheticLocationEdition?> actionChangeOldData)
            {
                if (!newData.HasValue) newData = AvailableSyntheticLocationEdition.Standard;
                var isDifferent = newData != oldData;
                if (isDifferent && doUpdateIfNotEqual) actionChangeOldData(newData);
                return isDifferent;
            }

            if (EqualsString(other.VersionBrowserChrome, machine.NodeBrowserVersionChrome, x => machine.NodeBrowserVersionChrome = x)) isEqual = false;
            if (EqualsString(other.VersionBrowserIE, machine.NodeBrowserVersionIE, x => machine.NodeBrowserVersionIE = x)) isEqual = false;
            if (EqualsString(other.IPAddressDns, machine.NodeIPAddressDns, x => machine.NodeIPAddressDns = x)) isEqual = false;
            if (EqualsString(other.IPAddressExternal, machine.NodeIPAddressExternal, x => machine.NodeIPAddressExternal = x)) isEqual = false;
            if (EqualsString(other.IPAddressInternal, machine.NodeIPAddressInternal, x => machine.NodeIPAddressInternal = x)) isEqual = false;
            // The proxy address passes allowNewDataEmpty, so an empty reported proxy that differs
            // from the stored one counts as a change and, with updating on, clears the stored
            // value.
            if (EqualsString(other.IPAddressProxy, machine.NodeIPAddressProxy, x => machine.NodeIPAddressProxy = x, true)) isEqual = false;
            if (EqualsString(other.VersionSyntheticNode, machine.NodeVersion, x => machine.NodeVersion = x)) isEqual = false;
            if (EqualsInt16(other.CapacityCPU, machine.NumberOfCores, x => machine.NumberOfCores = x)) isEqual = false;
            if (EqualsSyntheticLocationEdition(other.SyntheticLocationEdition, machine.SyntheticLocationEdition, x => machine.SyntheticLocationEdition = x)) isEqual = false;
            // The reported memory is divided by 1,000,000,000 and cast to int before comparison,
            // so 17,179,869,184 becomes 17; a result of 0 is ignored like other zero values.
            if (EqualsInt32((int)(other.CapacityMemory / 1000000000), machine.MemoryCapacityGB, x => machine.MemoryCapacityGB = x)) isEqual = false;

            // The last feedback change time is compared only when machine info is supplied; a
            // stored null is compared as DateTime's default value.
            if (machineInfo is not null)
            {
                var changeDate = machineInfo.LastChangeDateUtc;
                if (!changeDate.Equals(machine.NodeLastFeedbackChangeTime.GetValueOrDefault()))
                {
                    isEqual = false;
                    if (doUpdateIfNotEqual) machine.NodeLastFeedbackChangeTime = changeDate;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// One run of the job. It returns false without work when feeder validation fails or when
        /// no populations exist, and otherwise returns whether the collection finished without an
        /// exception.
        /// </summary>
        public override bool DoWork()
        {
            if (!MachineJobUtility.ValidateFeederJob(this))
            {
                return false;
            }
            // While any of the population, monitor set or location feeders has not loaded data
            // yet, the job is set to rerun every 30 seconds; once all three have loaded, the
            // previous frequency is put back.
            if (_syntheticPopulationJob.HasDataLoaded && _syntheticMonitorSetJob.HasDataLoaded && _syntheticLocationJob.HasDataLoaded)
            {
                if (!base.DoesRunFrequencySecMatchPrevious)
                {
                    base.RunFrequencySec = base.RunFrequencySecPrevious;
                }
            }
            else
            {
                base.RunFrequencySec = 30;
            }
            // A null or empty key array ends the run early with false, before any file is opened
            // or any metric is recorded.
            var keyArray = _syntheticPopulationJob.GetDictionaryKeys();
            var countAll = keyArray?.Length ?? 0;
            if (countAll == 0)
                return false;
            var log = base.Log;
            LoggerTimer t = new LoggerTimer(log);
            bool success = true;
            double timerTotalMachineHealth = 0;
            double timerTotalRejectedAgents = 0;
            double timerTotalSlippage = 0;
            int countMachineHealth = 0;
            int countRejectedAgents = 0;
            int countRemovedAgents = 0;
            int countSlippage = 0;
            // Machine-table rows are written only when a machine feeder exists and it either has
            // no connection or uses a connection together with its dictionary.
            var writeMachineToDbBulk = _machineJob is not null && (!_machineJob.UseConnection || _machineJob.UseConnectionWithDictionary);
            // This collects the population ids whose schedule server could not be reached in this
            // run; IsIndeterminateOffline uses it to mark their machines indeterminate rather than
            // plainly offline.
            HashSet<short> setPopulationHasUnreachableScheduleServer = new HashSet<short>();
            // Uses the logger timer's start time so that every file, query and metric in this run
            // shares one timestamp.
            _utcNow = t.UtcStartTime;
            try
            {
                // All files are opened before any query, because the Process methods aggregate
                // into a file only while it is open for writing.
                if (writeMachineToDbBulk) _machineFile.OpenWrite(_utcNow);
                _machineHealthFile.OpenWrite(_utcNow);
                _machineOnlineStatusFile.OpenWrite(_utcNow);
                _slippageFileAgg1Hour.OpenWrite(_utcNow);
                _slippageFileAgg5Min.OpenWrite(_utcNow);
                _rejectedAgentsFile.OpenWrite(_utcNow);
                // For each population, its schedule server URLs are tried in order as fallbacks
                // for the slippage queries.
                for (int i = 0; i < countAll; ++i)
                {
                    var populationId = keyArray![i];
                    var peerPopulation = _syntheticPopulationJob[populationId];
                    if (peerPopulation is null) continue;

                    var scheduleServerUrls = peerPopulation.ArrayScheduleServerUrls;
                    var countServerUrl = scheduleServerUrls?.Length ?? 0;
                    var success1 = false;
                    var success2 = false;
                    var success3 = false;
                    // The loop stops early once all three queries have succeeded. The by-minute
                    // query runs on a URL only after by-hour succeeded there, or on a later URL
                    // once by-hour has already succeeded. Example: with URLs A and B, if by-hour
                    // fails on A, then both by-hour and by-minute are asked of B.
                    for (int j = 0; j < countServerUrl && !(success1 && success2 && success3); j++)
                    {
                        string scheduleServerUrl = scheduleServerUrls![j];
                        _watch.Start();
                        if (!success1)
                        {
                            success1 = ProcessSlippage(scheduleServerUrl, out int countSlippage1, byHour: true);
                            if (success1)
                            {
                                countSlippage += countSlippage1;
                                log?.Info($"{"ScheduleServerNodeHealthJob"}.DoWork (pop={populationId}, slippage_by_hour) - count: {countSlippage1:n0}; url_ok: {scheduleServerUrl}");
                                if (!success2)
                                {
                                    success2 = ProcessSlippage(scheduleServerUrl, out int countSlippage2, byHour: false);
                                    if (success2)
                                    {
                                        countSlippage += countSlippage2;
                                        log?.Info($"{"ScheduleServerNodeHealthJob"}.DoWork (pop={populationId}, slippage_by_minute) - count: {countSlippage2:n0}; url_ok: {scheduleServerUrl}");
                                    }
                                }
                            }
                        }
                        else if (!success2)
                        {
                            success2 = ProcessSlippage(scheduleServerUrl, out int countSlippage2, byHour: false);
                            if (success2)
                            {
                                countSlippage += countSlippage2;
                                log?.Info($"{"ScheduleServerNodeHealthJob"}.DoWork (pop={populationId}, slippage_by_minute) - count: {countSlippage2:n0}; url_ok: {scheduleServerUrl}");
                            }
                        }
                        if (!success3)
                        {
                            success3 = ProcessWptSlippage(scheduleServerUrl, out int countSlippage3);
                            if (success3)
                            {
                                countSlippage += countSlippage3;
                                log?.Info($"{"ScheduleServerNodeHealthJob"}.DoWork (pop={populationId}, slippage_wpt) - count: {countSlippage3:n0}; url_ok: {scheduleServerUrl}");
                            }
                        }
                        // The time spent on every URL tried, including failed ones, is added to
                        // the slippage query total.
                        timerTotalSlippage += _watch.Stop(false);
                    }
                    // Logs which of the three slippage queries got no successful response from any
                    // of this population's URLs.
                    if (!success1 || !success2 || !success3)
                    {
                        var successList = new List<string>();
                        if (!success1) successList.Add("by_hour");
                        if (!success2) successList.Add("by_minute");
                        if (!success3) successList.Add("wpt");
                        log?.Warn($"{"ScheduleServerNodeHealthJob"}.DoWork ({populationId}, slippage) - failures: {string.Join(", ", successList)}");
                    }
                }
                // Maps every schedule server entry to its feeder machine record and keeps only
                // those with a nonzero population id, which also drops missing records. The result
                // is null when there is no machine job, and then the whole machine-health stage is
                // skipped.
                var machinesAll = _machineJob?.ListScheduleServersAll.Select(am => _machineJob[am.MachineId]).Where(m => (m?.SyntheticPopulationId ?? 0) != 0);
                var setMachineAll = GetAllMachines(); // Get these before changing '_dictionarySyntheticNodeMachineLastCheckinInfo'
                List<string> listMachineNameRemoved = new List<string>();
                if (machinesAll is not null)
                {
                    foreach (var peerMachine in machinesAll)
                    {
                        // The machine's RemoteName serves as the schedule server address for both
                        // the health query and the rejected-agent query.
                        var machineName = peerMachine.RemoteName;
                        _watch.Start();
                        ProcessMachineHealth(machineName, ref countMachineHealth, out bool connectionFailure);
                        timerTotalMachineHealth += _watch.Stop(false);
                        // After a connection failure, the population is flagged as unreachable and
                        // the rejected-agent query to this server is skipped. A health response
                        // that fails to parse is not a connection failure, so the rejected-agent
                        // query still runs.
                        if (connectionFailure)
                        {
                            setPopulationHasUnreachableScheduleServer.Add(peerMachine.SyntheticPopulationId);
                            log?.Warn($"Unable to connect to {peerMachine.Name} so skipping subsequent queries for this scheduler.");
                            continue;
                        }
                        _watch.Start();
                        ProcessSyntheticAgentRejectedGetData(machineName, ref countRejectedAgents);
                        timerTotalRejectedAgents += _watch.Stop(false);
                    }
                    // Each merged last-check-in record is matched to a feeder machine by name.
                    // Names the feeder no longer knows are collected for removal, and known
                    // machines get a machine-file row only when their configuration has enough
                    // data and Equals reports and applies a change.
                    if (writeMachineToDbBulk)
                    {
                        foreach (var kvp in _dictionarySyntheticNodeMachineLastCheckinInfo)
                        {
                            string machineName = kvp.Key;
                            var peerMachine = _machineJob!.FindByMachineName(machineName);
                            if (peerMachine is null)
                            {
                                listMachineNameRemoved.Add(machineName);
                                continue;
                            }
                            var info = kvp.Value;
                            var configData = info.ConfigurationData;
                            if (configData?.HasEnoughDataToRecordInMachineTable == true)
                            {
                                if (!Equals(peerMachine, info.ConfigurationData!, doUpdateIfNotEqual: true, info))
                                {
                                    _machineFile.WriteData(peerMachine, info.LastChangeDateUtc);
                                }
                            }
                        }
                    }
                    // Removed names are dropped from both dictionaries so they get no health or
                    // online rows in this run or later ones.
                    countRemovedAgents = listMachineNameRemoved.Count;
                    if (0 < countRemovedAgents)
                    {
                        foreach (var item in listMachineNameRemoved)
                        {
                            _dictionarySyntheticNodeMachineInfo.Remove(item);
                            _dictionarySyntheticNodeMachineLastCheckinInfo.Remove(item);
                        }
                    }
                    // Health rows are written for every machine kept in memory, including machines
                    // not heard from in this run, with their last known record.
                    foreach (var info in _dictionarySyntheticNodeMachineInfo.Values)
                    {
                        _machineHealthFile.WriteData(info);
                    }
                    // Each check-in record both writes an online row and removes its upper-cased
                    // name and node id from the feeder machine set, so the loop below covers only
                    // feeder machines with no check-in record.
                    foreach (var info in _dictionarySyntheticNodeMachineLastCheckinInfo.Values)
                    {
                        setMachineAll.Remove((info.MachineName.ToUpperInvariant(), info.NodeId));
                        WriteOnlineData(info, setPopulationHasUnreachableScheduleServer);
                    }
                    // These machines have never reported in, so their online rows carry no last
                    // contact time and are always marked offline.
                    foreach (var (machineName, nodeId) in setMachineAll)
                    {
                        WriteOnlineData(machineName, nodeId, setPopulationHasUnreachableScheduleServer);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception anywhere in the collection marks the whole run as failed; the files
                // are still closed below, with that flag.
                success = false;
                log?.Exception(e);
            }
            finally
            {
                // Each open file is closed with the run's success flag.
                if (writeMachineToDbBulk) DbBulkUtility.CloseDbBulkFile(_machineFile, success);
                DbBulkUtility.CloseDbBulkFile(_machineHealthFile, success);
                DbBulkUtility.CloseDbBulkFile(_machineOnlineStatusFile, success);
                DbBulkUtility.CloseDbBulkFile(_slippageFileAgg1Hour, success);
                DbBulkUtility.CloseDbBulkFile(_slippageFileAgg5Min, success);
                DbBulkUtility.CloseDbBulkFile(_rejectedAgentsFile, success);
            }
            // Metrics are recorded only when the metric job exists. The query-time totals are
            // multiplied by 1000 to give milliseconds, and the removed-agents metric is added only
            // when some were removed.
            if (_timeIntervalMetricJob is not null)
            {
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyMachineHealth, _utcNow, 0L, success, countMachineHealth, false, null, null, TimeIntervalMonitorDescriptionMachineHealth);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyMachineHealthSpan, _utcNow, 0L, success, (long)(1000.0 * timerTotalMachineHealth), false, null, null, TimeIntervalMonitorDescriptionMachineHealthSpan);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRejectedAgents, _utcNow, 0L, success, countRejectedAgents, false, null, null, TimeIntervalMonitorDescriptionRejectedAgent);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRejectedAgentsSpan, _utcNow, 0L, success, (long)(1000.0 * timerTotalRejectedAgents), false, null, null, TimeIntervalMonitorDescriptionRejectedAgentSpan);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeySlippage, _utcNow, 0L, success, countSlippage, false, null, null, TimeIntervalMonitorDescriptionSlippage);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeySlippageSpan, _utcNow, 0L, success, (long)(1000.0 * timerTotalSlippage), false, null, null, TimeIntervalMonitorDescriptionSlippageSpan);
                if (0 < countRemovedAgents)
                {
                    _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRemovedAgents, _utcNow, 0L, success, countRemovedAgents, false, null, null, TimeIntervalMonitorDescriptionRemovedAgents);
                }
            }
            // The logger timer reports the population count and a summary of the three per-run
            // counts.
            t.Counter = countAll;
            t.Suffix = $"machine_health={countMachineHealth}, slippage={countSlippage}, rejected_agents={countRejectedAgents}";
            t.Stop();
            return success;
        }

        /// <summary>
        /// Only the population feeder is required; the machine, metric, monitor set and location
        /// feeders may be null here, and the code below checks the machine and metric jobs before
        /// use.
        /// </summary>
        protected override void Initialize()
        {
            _machineJob = FeederMachineJob.Instance;
            _syntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
            if (_syntheticPopulationJob == null)
            {
                throw new SingletonNotInitializedException("FeederSyntheticPopulationJob");
            }
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            _syntheticMonitorSetJob = FeederSyntheticMonitorSetJob.Instance;
            _syntheticLocationJob = FeederSyntheticLocationJob.Instance;
            base.Initialize();
        }

        /// <summary>
        /// Sends a GET to url and returns whether the send succeeded. On success, data holds the
        /// response body, or null when there was no content. The failure counter is kept under the
        /// URL without query parameters, so every query to the same server shares one count.
        /// </summary>
        private bool TryDownloadData(string urlWithoutParameters, string url, out string? data)
        {
            string? tmpData = null;
            var success = DownloadScheduleDataHandler.Send(HttpMethod.Get, url
                , null,
                message => {
                    // The body is read synchronously inside the success callback and captured for
                    // the out parameter.
                    tmpData = message.Content?.ReadAsStringAsync().Result;
                }
                , (request, response, ex) => {
                    // A failure with no exception is logged with its HTTP status code; otherwise
                    // the exception is logged.
                    if (ex is null) Log?.Warn($"Unable to get scheduler data (url={request.RequestUri}, status-code={(int)response.StatusCode} {response.StatusCode})");
                    else Log?.Exception(ex, $"Unable to get scheduler data (url={request.RequestUri})");
                })
            ;

            data = tmpData!;
            if (!success)
                IncrementScheduleServerFailures(urlWithoutParameters);
            else
                ResetScheduleServerFailures(urlWithoutParameters);
            return success;
        }

        /// <summary>
        /// Queries one schedule server for machine health over the last _maxLookbackMinutes with
        /// hourly aggregation, and merges the results into the two machine dictionaries.
        /// connectionFailure is true only when the download failed; a null body counts as success
        /// with nothing to merge.
        /// </summary>
        public bool ProcessMachineHealth(string scheduleServerUrl, ref int countMachineHealth, out bool connectionFailure)
        {
            string url = SyntheticNodeUtility.ValidateScheduleServerUrl(scheduleServerUrl, MonitorSuffixMachineHealth).VerifyUrlBeginsWithHttp();
            var log = Log;
            List<SyntheticNodeMachineInfo>? listSyntheticNodeMachineInfo = null;
            var urlQuery = SyntheticNodeMachineInfoCacheJob.GetJsonMachineHealthUrl(url, _utcNow, _maxLookbackMinutes, AvailableDateAggregationType.Hourly);
            if (!TryDownloadData(url, urlQuery, out string? responseText))
            {
                connectionFailure = true;
                return false;
            }
            connectionFailure = false;
            // connectionFailure has already been set to false, so a null body or a parse error
            // returns without reporting the server as unreachable.
            if (responseText is null) return true;
            try
            {
                JsonObject reader = new JsonObject();
                reader.Parse(responseText);
                JsonObject.ConvertJsonObjectToList(reader, ref listSyntheticNodeMachineInfo);
                int count = listSyntheticNodeMachineInfo?.Count ?? 0;
                countMachineHealth += count;
                for (int i = 0; i < count; ++i)
                {
                    var info = listSyntheticNodeMachineInfo![i];
                    var machineName = info.MachineName;
                    var changeDateUtc = info.LastChangeDateUtc;
                    var latestHealthPingDateUtc = info.MostRecentHealthData?.TimestampUtc ?? changeDateUtc;
                    // A record replaces the health entry only if its health ping is newer, using
                    // the change date when there is no health data. For example, a stored ping at
                    // 10:05 is kept over a new record pinged at 10:03 that has a later change
                    // date.
                    if (!_dictionarySyntheticNodeMachineInfo.TryGetValue(machineName, out var infoOld)
                        || (infoOld.MostRecentHealthData?.TimestampUtc ?? infoOld.LastChangeDateUtc) < latestHealthPingDateUtc)
                    {
                        _dictionarySyntheticNodeMachineInfo[machineName] = info;
                    }
                    // Independently, the check-in entry takes whichever record has the later
                    // LastChangeDateUtc, so the two dictionaries may hold different records for
                    // the same machine.
                    if (!_dictionarySyntheticNodeMachineLastCheckinInfo.TryGetValue(machineName, out infoOld)
                        || infoOld.LastChangeDateUtc < changeDateUtc)
                    {
                        _dictionarySyntheticNodeMachineLastCheckinInfo[machineName] = info;
                    }
                }
            }
            catch (Exception e)
            {
                log?.Exception(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetches slippage stats from one schedule server and adds each entry to the hourly or
        /// five-minute aggregator. It returns false on a failed download, a null body or a parse
        /// error, and countSlippage then stays 0.
        /// </summary>
        public bool ProcessSlippage(string scheduleServerUrl, out int countSlippage, bool byHour = true)
        {
            string url = SyntheticNodeUtility.ValidateScheduleServerUrl(scheduleServerUrl, MonitorSuffixSlippage).VerifyUrlBeginsWithHttp();
            var log = Log;
            List<TestQueueSlippageNotificationJobStats>? listJobStats = null;
            var fileAggregator = byHour ? _slippageFileAgg1Hour : _slippageFileAgg5Min;
            // The lookback window follows the aggregation: _maxLookbackHours for hourly (default
            // 2) and _maxLookbackMinutes for by-minute (default 15).
            int maxLookback = byHour ? _maxLookbackHours : _maxLookbackMinutes;
            var urlQuery = TestQueueSlippageNotificationJob.GetJsonSlippageUrl(url, _utcNow, byHour, maxLookback);

            countSlippage = 0;
            if (!TryDownloadData(url, urlQuery, out string? responseText) || responseText is null) return false;
            try
            {
                JsonObject reader = new JsonObject();
                reader.Parse(responseText);
                JsonObject.ConvertJsonObjectToList(reader, ref listJobStats);
                countSlippage = listJobStats?.Count ?? 0;
                // Entries are counted even when the aggregator is not open, but they are
                // aggregated only when it is.
                if (fileAggregator.IsOpenWriting)
                {
                    for (int i = 0; i < countSlippage; ++i) fileAggregator.AggregateData(listJobStats![i]);
                }
            }
            catch (Exception e)
            {
                log?.Exception(e);
                return false;
            }
            return true;
        }

        public bool ProcessWptSlippage(string scheduleServerUrl, out int countSlippage)
        {
            string url = SyntheticNodeUtility.ValidateScheduleServerUrl(scheduleServerUrl, MonitorSuffixWptSlippage).VerifyUrlBeginsWithHttp();
            var log = Log;
            JsonObject? reader = null;
            List<TestQueueSlippageNotificationJobStats>? listJobStats = null;
            string? urlWpt = null;

            countSlippage = 0;
            if (urlWpt is null || !TryDownloadData(url, urlWpt, out string? responseText) || responseText is null) return false;
            try
            {
                reader = new JsonObject();
                reader.Parse(responseText);
                JsonObject.ConvertJsonObjectToList(reader, ref listJobStats);
                countSlippage = listJobStats?.Count ?? 0;
                // Results from this query are aggregated only into the hourly slippage file.
                if (_slippageFileAgg1Hour.IsOpenWriting)
                {
                    for (int i = 0; i < countSlippage; ++i) _slippageFileAgg1Hour.AggregateData(listJobStats![i]);
                }
            }
            catch (Exception e)
            {
                log?.Exception(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetches rejected-agent entries over the last _maxLookbackHours from one schedule server,
        /// adds their count to the caller's total and aggregates each entry's Data. Download and
        /// parse failures are logged or counted but not reported to the caller.
        /// </summary>
        public void ProcessSyntheticAgentRejectedGetData(string scheduleServerUrl, ref int countRejectedAgents)
        {
            string url = SyntheticNodeUtility.ValidateScheduleServerUrl(scheduleServerUrl, MonitorSuffixSyntheticAgentRejected).VerifyUrlBeginsWithHttp();
            var log = Log;
            List<ScheduleServerSyntheticAgentRejectedDataHeavy>? listJobStats = null;
            var urlQuery = SyntheticAgentRejectedJob.GetJsonSyntheticAgentRejectedUrl(url, _utcNow, _maxLookbackHours);
            if (!TryDownloadData(url, urlQuery, out string? responseText) || responseText is null) return;
            try
            {
                JsonObject reader = new JsonObject();
                reader.Parse(responseText);
                JsonObject.ConvertJsonObjectToList(reader, ref listJobStats);
                int count = listJobStats?.Count ?? 0;
                countRejectedAgents += count;
                if (_rejectedAgentsFile.IsOpenWriting)
                {
                    for (int i = 0; i < count; ++i) _rejectedAgentsFile.AggregateData(listJobStats![i].Data);
                }
            }
            catch (Exception e)
            {
                log?.Exception(e);
            }
        }

        /// <summary>
        /// A URL with no entry counts as 0, so its first failure stores 1.
        /// </summary>
        private void IncrementScheduleServerFailures(string urlWithoutParameters)
        {
            _dictionaryScheduleServerGetFailures.TryGetValue(urlWithoutParameters, out var count);
            _dictionaryScheduleServerGetFailures[urlWithoutParameters] = ++count;
        }

        /// <summary>
        /// On a success after failures, the count is logged and the entry removed; after three
        /// failed runs, for example, the log says "after 3 previous consecutive failed attempts".
        /// </summary>
        private void ResetScheduleServerFailures(string urlWithoutParameters)
        {
            if (_dictionaryScheduleServerGetFailures.TryGetValue(urlWithoutParameters, out var count))
            {
                Log?.Info($"Was able to reach schedule server '{urlWithoutParameters}' again after {count} previous consecutive failed attempts.");
                _dictionaryScheduleServerGetFailures.Remove(urlWithoutParameters);
            }
        }

        /// <summary>
        /// Builds the set of (upper-cased name, synthetic location id) for every feeder machine
        /// with a nonzero location id. DoWork then removes the machines that have a check-in
        /// record, to find the ones that never reported.
        /// </summary>
        private HashSet<(string MachineName, short NodeId)> GetAllMachines()
        {
            HashSet<(string MachineName, short NodeId)> setMachine = new HashSet<(string MachineName, short NodeId)>();
            var keys = _machineJob.GetDictionaryKeys();
            for (int i = 0, n = keys.Length; i < n; ++i)
            {
                var info = _machineJob[keys[i]];
                if (info.SyntheticLocationId != 0)
                    setMachine.Add((info.Name.ToUpperInvariant(), info.SyntheticLocationId));
            }
            return setMachine;
        }

        /// <summary>
        /// Writes one online-status row for a machine that has a check-in record, using its last
        /// change date as the last contact time.
        /// </summary>
        private void WriteOnlineData(SyntheticNodeMachineInfo machineInfo, HashSet<short> setPopulationHasUnreachableScheduleServer)
        {
            var lastContactTime = machineInfo.LastChangeDateUtc;
            var (isHealthIndeterminant, isOffline) = IsIndeterminateOffline(machineInfo.NodeId, lastContactTime, setPopulationHasUnreachableScheduleServer);
            ReportSyntheticLocationMachineOnlineStatusData data = new ReportSyntheticLocationMachineOnlineStatusData
            {
                ReportInterval = _utcNow,
                SyntheticLocationId = (int)machineInfo.NodeId,
                SyntheticMachineName = machineInfo.MachineName,
                IsIndeterminant = isHealthIndeterminant,
                IsOffline = isOffline,
                LastContactTime = lastContactTime,
            };
            _machineOnlineStatusFile.WriteData(data);
        }

        /// <summary>
        /// Writes one online-status row for a feeder machine with no check-in record. The null last
        /// contact makes IsIndeterminateOffline mark it offline.
        /// </summary>
        private void WriteOnlineData(string machineName, short syntheticLocationId, HashSet<short> setPopulationHasUnreachableScheduleServer)
        {
            var (isHealthIndeterminant, isOffline) = IsIndeterminateOffline(syntheticLocationId, null, setPopulationHasUnreachableScheduleServer);
            ReportSyntheticLocationMachineOnlineStatusData data = new ReportSyntheticLocationMachineOnlineStatusData
            {
                ReportInterval = _utcNow,
                SyntheticLocationId = (int)syntheticLocationId,
                SyntheticMachineName = machineName,
                IsIndeterminant = isHealthIndeterminant,
                IsOffline = isOffline,
                LastContactTime = null!
            };
            _machineOnlineStatusFile.WriteData(data);
        }

        /// <summary>
        /// Returns 2 values:
        /// a) isHealthIndeterminant - identifies whether the loss of contact might be due to a loss of connectivity with the schedule server and thus the synthetic machine should be indeterminant.
        /// b) isOffline - identifies that the machine has been offline long enough that its 'IsOffline' state should be set, i.e. it hasn't checked in in a while.
        /// </summary>
        private (bool isHealthIndeterminant, bool isOffline) IsIndeterminateOffline(short syntheticLocationId, DateTime? lastContactTime, HashSet<short> setPopulationHasUnreachableScheduleServer)
        {
            // Any case that passes the recency check below is offline; only the indeterminate flag
            // differs between the later returns.
            bool isOffline = true;
            // Recent contact is online and not indeterminate. With the 5-minute default and a run
            // at 13:00, contact at 12:56 returns (false, false) and contact at 12:50 goes on to
            // the checks below.
            if (lastContactTime.HasValue && lastContactTime.Value > _utcNow - _minTimeBeforeMachineIndeterminate) return (false, false);
            var synLoc = _syntheticLocationJob[syntheticLocationId];
            short populationId = synLoc?.SyntheticPopulationId ?? 0;
            // A location with no known population cannot be checked against reachability, so it is
            // reported as indeterminate.
            if (populationId == 0) return (true, isOffline);
            // The machine is indeterminate when its own population or its population's backup
            // could not reach a schedule server in this run; otherwise it is plainly offline.
            if (setPopulationHasUnreachableScheduleServer.Contains(populationId)) return (true, isOffline);
            var synPop = _syntheticPopulationJob[populationId];
            short? backupId = synPop?.BackupId;
            if (backupId.HasValue && setPopulationHasUnreachableScheduleServer.Contains(backupId.Value)) return (true, isOffline);
            return (false, isOffline);
        }

        /// <summary>
        /// Stores the given string in a static field that is shared by every instance.
        /// </summary>
        public void SetSyntheticAgentRejectedResponseDataForTesting(string? syntheticAgentRejectedResponseDataForTesting)
        {
            _syntheticAgentRejectedResponseDataForTesting = syntheticAgentRejectedResponseDataForTesting;
        }
        private static string? _syntheticAgentRejectedResponseDataForTesting;
    }
}
