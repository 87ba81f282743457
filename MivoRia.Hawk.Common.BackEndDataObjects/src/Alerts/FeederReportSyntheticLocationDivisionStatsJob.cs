/*
 * Reads recent rows from the REPORT_SYNTHETIC_LOCATION_DIVISION_STATS reporting table and keeps
 * them as confidence-index data, which other code reads through the public thresholds, TryGetValue
 * and GetConfidenceData to judge DNS, connection and other page failures. The query path goes
 * through DoWorkWritingQuery and then DoWorkWriting. DoWorkWritingQuery fetches a few hours of
 * rows, merges rows that share a ValueKey, adds them to the base feeder collection and, when
 * UseConnectionWithDictionary is set, rebuilds three lookup dictionaries. DoWorkWriting then sends
 * the feeder file to other servers. The file path goes through DoWorkReading, which loads that
 * file and rebuilds the same three dictionaries from what was loaded. Those dictionaries are keyed
 * by a 5-minute report bucket plus a division, a synthetic location, or both, and are swapped
 * whole under a static lock. Init must be called once, and Initialize requires the
 * FeederMachineJob and TimeIntervalMetricJob singletons to exist already.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    // ##################################################
    /// <summary>
    /// This class is responsible for hitting the 'REPORT_SYNTHETIC_LOCATION_DIVISION_STATS' table (at a configurable frequency),
    /// and computing/caching a list of confidence-index records.
    /// </summary>
    public class FeederReportSyntheticLocationDivisionStatsJob :
        DictionaryFeederJob<ValueTuple<DateTime, int, short>, FeederReportSyntheticLocationDivisionStats>
    {
        // ############################################################
        /// <summary>
        /// The name for this class, as displayed in logs, exceptions, and monitoring queries.
        /// </summary>
        public const string ClassName = "FeederReportSyntheticLocationDivisionStatsJob";

        // ############################################################
        // Monitor Parameter names
        //
        /// <summary>
        /// Can be (potentially) used to specify a value of 1; if found, the monitor would return all the records cached. Otherwise,
        /// the monitor would only return the count of records (and metrics information as well).
        /// </summary>
        private const string MonitorParameterAll = "all";
        /// <summary>
        /// Can be (potentially) used to specify a key, which is composed of the report-date (format='yyyyMMddhhmm'),
        /// followed by one or two ids.
        /// </summary>
        private const string MonitorParameterKey = "key";

        /// <summary>
        /// Descriptor for the 'all' option, typed as Boolean. GetMonitorResults renders it as a
        /// clickable search record only on the plain landing view, when the request produced
        /// neither a key hit nor an all=1 dump.
        /// </summary>
        private static readonly MonitorParameter MonitorParameterAllObject =
            new MonitorParameter(MonitorParameterAll, "ALL", MonitorParameter.DataType.Boolean, null, 0);

        // ############################################################
        /// <summary>
        /// The name of the file this task will write to, and load from.
        /// </summary>
        private const string FeederFileName = "feeder_report_synthetic_locdation_division_stats.dat.gz";

        // ############################################################
        // Parameter names, descriptions, and limits
        //
        private const string ParameterConfidenceIndexQueryMaxHoursOld = "FeederReportSyntheticLocationDivisionStatsJobMaxHoursOld";
        /// <summary>
        /// The description strings here and below are handed to ConfigParameter together with their
        /// key and limits in AddParameters.
        /// </summary>
        private const string ParameterConfidenceIndexQueryMaxHoursOldDescription =
            "Specifies the max-#-of-hours old of any given record in the REPORT_SYNTHETIC_LOCATION_DIVISION_STATS " +
            "table to be processed, which means, before the record is too old to be used for the caching of " +
            "confidence-index data.";
        /// <summary>
        /// The allowed range is 1 to 48 hours, with 2 as the default. DoWorkWritingQuery subtracts
        /// this many hours from the rounded current time, so at the default a run at 14:37:42 reads
        /// rows dated from 12:35:00 through 14:35:00.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterConfidenceIndexQueryMaxHoursOldLimits =
            new ConfigParameterIntegerLimits(defaultInt: 2, minInt: 1, maxInt: 48);

        /// <summary>
        /// The configuration key whose value ends up in _runFrequencySecStatic. The constructor
        /// copies that static into RunFrequencySec only once, so a value set after Init does not
        /// reach the instance through this code.
        /// </summary>
        private const string ParameterConfidenceIndexQueryRunFrequencySec = "FeederReportSyntheticLocationDivisionStatsJobRunFrequencySec";
        private const string ParameterConfidenceIndexQueryRunFrequencySecDescription =
            "Specifies the run-frequency (in seconds) for the job that generates the cached confidence-index data.";
        /// <summary>
        /// The run frequency must be between 60 and 3600 seconds and defaults to 300, which is five
        /// minutes, the same width as the report buckets.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterConfidenceIndexQueryRunFrequencySecLimits =
            new ConfigParameterIntegerLimits(defaultInt: 300, minInt: 60, maxInt: 3600);

        /// <summary>
        /// This class only stores this flag and exposes it through IsActive. DoWork and the other
        /// overrides here do not consult it themselves.
        /// </summary>
        private const string ParameterIsActive = "FeederReportSyntheticLocationDivisionStatsJobIsActive";
        private const string ParameterIsActiveDescription = "If set, it'll activate the 'FeederReportSyntheticLocationDivisionStatsJob'.";
        private const bool ParameterIsActiveDefault = true;

        private const string ParameterPageFailureExplanationClientMinNodesTargetedThreshold = "PageFailureExplanationClientMinNodesTargetedThreshold";
        private const string ParameterPageFailureExplanationClientMinNodesTargetedThresholdDescription =
            "Specifies the min-#-of-targeted-nodes by the given test, in order to verify whether or not a DNS or Connection page-failure was due to a client-size issue.";
        /// <summary>
        /// The minimum is at least 3 and at most 10 targeted nodes, with 3 as the default. The
        /// value is only stored and exposed through
        /// PageFailureExplanationClientMinNodesTargetedThreshold.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPageFailureExplanationClientMinNodesTargetedThresholdLimits =
            new ConfigParameterIntegerLimits(defaultInt: 3, minInt: 3, maxInt: 10);

        private const string ParameterPageFailureExplanationClientMinFailurePctThreshold = "PageFailureExplanationClientMinFailurePctThreshold";
        private const string ParameterPageFailureExplanationClientMinFailurePctThresholdDescription =
            "Specifies the min-%-of-targeted-nodes that failed for the given test, in order to verify whether or not a DNS or " +
            "Connection page-failure was due to a client-size issue.";
        /// <summary>
        /// The percentage runs from 10 to 90, with 50 as the default. The OnSetValue handler copies
        /// it unchanged into the static field behind the public getter.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPageFailureExplanationClientMinFailurePctThresholdLimits =
            new ConfigParameterIntegerLimits(defaultInt: 50, minInt: 10, maxInt: 90);

        private const string ParameterPageFailureExplanationInternalMinTestsThreshold = "PageFailureExplanationInternalMinTestsThreshold";
        private const string ParameterPageFailureExplanationInternalMinTestsThresholdDescription =
            "Specifies the min-#-of-tests found running on the given test's node, in order to verify whether or not a DNS or Connection page-failure was due to an internal issue.";
        /// <summary>
        /// The minimum runs from 10 to 1000 tests found on the node, with 100 as the default.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPageFailureExplanationInternalMinTestsThresholdLimits =
            new ConfigParameterIntegerLimits(defaultInt: 100, minInt: 10, maxInt: 1000);

        private const string ParameterPageFailureExplanationInternalMinFailurePctThreshold = "PageFailureExplanationInternalMinFailurePctThreshold";
        private const string ParameterPageFailureExplanationInternalMinFailurePctThresholdDescription =
            "Specifies the min-%-of-tests that failed on the given node, excluding the given client's tests, for the " +
            "given failure type, in order to verify whether or not a DNS or Connection page-failure was due to an internal issue.";
        /// <summary>
        /// The percentage runs from 1 to 50, with 5 as the default. Like the other three
        /// thresholds, this class does not use it in any computation of its own.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPageFailureExplanationInternalMinFailurePctThresholdLimits =
            new ConfigParameterIntegerLimits(defaultInt: 5, minInt: 1, maxInt: 50);

        /// <summary>
        /// These bounds are not registered as a configuration parameter. They only cap the initial
        /// capacity of the per-run merge dictionary in DoWorkWritingQuery, and the default 100001
        /// is used when no earlier metric exists.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits DictionarySizeLimits =
            new ConfigParameterIntegerLimits(defaultInt: 100001, minInt: 10001, maxInt: 10000001);

        // ############################################################
        /// <summary>
        /// The number of consecutive deadlock errors, which have occurred when this job attempts to aggregate and cache its data,
        /// for which the log file will not get the error.
        /// </summary>
        private const int MinConsecutiveDeadlockErrorsToCauseError = 5;

        // ############################################################
        // Synchronization related objects.
        //
        private static object _lockQueryJob = new object();

        // ############################################################
        private static bool _isActive = ParameterIsActiveDefault;
        /// <summary>
        /// Indicates whether or not this job should be activate.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                // Read without _lockQueryJob. The only writer is the configuration handler
                // registered in AddParameters.
                return _isActive;
            }
        }

        // ############################################################
        /// <summary>
        /// Specifies the max-#-of-hours old of any given record in the REPORT_SYNTHETIC_LOCATION_DIVISION_STATS
        /// table to be processed, which means, before the record is too old to be used for the caching of confidence-index data.
        /// </summary>
        private static int _maxHoursOld = ParameterConfidenceIndexQueryMaxHoursOldLimits.DefaultInt;

        // ############################################################
        private static int _pageFailureExplanationClientMinFailurePctThreshold = ParameterPageFailureExplanationClientMinFailurePctThresholdLimits.DefaultInt;
        /// <summary>
        /// Specifies the min-%-of-targeted-nodes that failed for the given test, in order to verify whether or not a DNS or
        /// Connection page-failure was due to a client-size issue.
        /// </summary>
        public static int PageFailureExplanationClientMinFailurePctThreshold
        {
            get
            {
                return _pageFailureExplanationClientMinFailurePctThreshold;
            }
        }

        // ############################################################
        private static int _pageFailureExplanationClientMinNodesTargetedThreshold = ParameterPageFailureExplanationClientMinNodesTargetedThresholdLimits.DefaultInt;
        /// <summary>
        /// Specifies the min-#-of-targeted-nodes by the given test, in order to verify whether or not a DNS or
        /// Connection page-failure was due to a client-size issue.
        /// </summary>
        public static int PageFailureExplanationClientMinNodesTargetedThreshold
        {
            get
            {
                return _pageFailureExplanationClientMinNodesTargetedThreshold;
            }
        }

        // ############################################################
        private static int _pageFailureExplanationInternalMinFailurePctThreshold = ParameterPageFailureExplanationInternalMinFailurePctThresholdLimits.DefaultInt;
        /// <summary>
        /// Specifies the min-%-of-tests that failed on the given node, excluding the given client's tests, for the given failure type, in order
        /// to verify whether or not a DNS or Connection page-failure was due to an internal issue.
        /// </summary>
        public static int PageFailureExplanationInternalMinFailurePctThreshold
        {
            get
            {
                return _pageFailureExplanationInternalMinFailurePctThreshold;
            }
        }

        // ############################################################
        private static int _pageFailureExplanationInternalMinTestsThreshold = ParameterPageFailureExplanationInternalMinTestsThresholdLimits.DefaultInt;
        /// <summary>
        /// Specifies the min-#-of-tests found running on the given test's node, in order to verify whether or not a DNS or
        /// Connection page-failure was due to an internal issue.
        /// </summary>
        public static int PageFailureExplanationInternalMinTestsThreshold
        {
            get
            {
                return _pageFailureExplanationInternalMinTestsThreshold;
            }
        }

        // ############################################################
        private static int _runFrequencySecStatic = ParameterConfidenceIndexQueryRunFrequencySecLimits.DefaultInt;

        // ############################################################
        private static FeederReportSyntheticLocationDivisionStatsJob _instance;
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        public static FeederReportSyntheticLocationDivisionStatsJob Instance
        {
            get
            {
                return _instance;
            }
        }

        // ############################################################
        /// <summary>
        /// The number of divisions in the collection of confidence-index records, after all the records have been processed (loaded).
        /// </summary>
        public int CountDivision
        {
            get
            {
                lock (_lockQueryJob)
                {
                    // The lock makes this read see whichever dictionary UpdateDictionaries last
                    // swapped in. The count is of buckets, not rows: one division with rows in 24
                    // different 5-minute buckets counts 24.
                    return _dictionaryConfidenceByDivision.Count;
                }
            }
        }

        // ############################################################
        /// <summary>
        /// The number of synthetic-locations in the collection of confidence-index records, after all the records have been processed (loaded).
        /// </summary>
        public int CountSyntheticLocation
        {
            get
            {
                lock (_lockQueryJob)
                {
                    // Counts the (bucket, synthetic location) entries of the current generation,
                    // under the same lock.
                    return _dictionaryConfidenceBySyntheticLocation.Count;
                }
            }
        }

        // ############################################################
        /// <summary>
        /// The number of synthetic-locations, by division, in the collection of confidence-index records, after all the records have been processed (loaded).
        /// </summary>
        public int CountSyntheticLocationDivision
        {
            get
            {
                lock (_lockQueryJob)
                {
                    // Counts the (bucket, synthetic location, division) entries, so it is at least
                    // as large as either of the other two counts for the same data.
                    return _dictionaryConfidenceBySyntheticLocationDivision.Count;
                }
            }
        }

        // ############################################################
        private bool _hasFirstRunOccurred;
        /// <summary>
        /// Indicates whether or not this job has run for the first time as of yet.
        /// </summary>
        public bool HasFirstRunOccurred
        {
            get
            {
                // Shares _lockQueryJob with the dictionaries. DoWork sets this only after a run
                // whose success flag ended up true.
                lock (_lockQueryJob)
                {
                    return _hasFirstRunOccurred;
                }
            }
            set
            {
                lock (_lockQueryJob)
                {
                    _hasFirstRunOccurred = value;
                }
            }
        }

        // ############################################################
        public override string MonitorName
        {
            get
            {
                // GetMonitorResults uses this name as the page title whenever no key hit and no
                // all=1 dump is shown. Otherwise it shows a monitor anchor instead.
                return "report-synthetic-location-division-stats";
            }
        }

        // ############################################################
        public override string MonitorDescription
        {
            get
            {
                return "Displays the details for the 'ReportSyntheticLocationDivisionStats' data, which is used for determining page-failure explanations.\n" +
                    "Retrieving the data for a particular key is possible via the 'key' parameter (format=&lt;YYYYMMDDHHMI&gt;,&lt;id-#1&gt;{,&lt;id-#2&gt;}).\n" +
                    "To view all the records, use the 'all=1' parameter.";
            }
        }

        // ############################################################
        private int _consecutiveDeadlockErrors;

        /// <summary>
        /// Set in Initialize. DoWorkWriting uses it to validate the job before writing and to send
        /// the finished feeder file to other servers.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        // ############################################################
        /// <summary>
        /// The connection to the reports database.
        /// </summary>
        private SqlConnection _connReports;

        /// <summary>
        /// DoWork clears this before each run and reads it afterwards. The run can set it through
        /// the finally block in DoWorkWritingQuery, through UpdateDictionaries, or through
        /// Terminate, and whichever writes last wins.
        /// </summary>
        private bool _isSuccessfulUpdate = true;

        /// <summary>
        /// The three caches are never edited in place. UpdateDictionaries builds new ones and
        /// replaces these references as a set, so a reader holding _lockQueryJob sees one
        /// consistent generation.
        /// </summary>
        private Dictionary<ValueTuple<DateTime, int>, DivisionConfidenceIndexData> _dictionaryConfidenceByDivision = new Dictionary<ValueTuple<DateTime, int>, DivisionConfidenceIndexData>();
        /// <summary>
        /// Keyed by (5-minute report bucket, synthetic-location id) and filled from the same rows
        /// as the division cache.
        /// </summary>
        private Dictionary<ValueTuple<DateTime, int>, SyntheticLocationConfidenceIndexData> _dictionaryConfidenceBySyntheticLocation = new Dictionary<ValueTuple<DateTime, int>, SyntheticLocationConfidenceIndexData>();
        /// <summary>
        /// Keyed by (bucket, synthetic-location id, division id). This is the finest of the three
        /// caches.
        /// </summary>
        private Dictionary<ValueTuple<DateTime, int, int>, SyntheticLocationDivisionConfidenceIndexData> _dictionaryConfidenceBySyntheticLocationDivision = new Dictionary<ValueTuple<DateTime, int, int>, SyntheticLocationDivisionConfidenceIndexData>();

        // ############################################################
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        /// <summary>
        /// May be null or empty. The constructor passes whether it is empty to the base as its
        /// first flag, and DoWorkWritingQuery opens the reports connection with it.
        /// </summary>
        private string _connectionStringReports;

        // ############################################################
        protected FeederReportSyntheticLocationDivisionStatsJob(string connectionStringReports, bool useConnectionWithDictionary) :
            base(!string.IsNullOrEmpty(connectionStringReports), useConnectionWithDictionary, FeederFileName)
        {
            // Copied once from the static setting at construction, so later configuration changes
            // to the run frequency do not update this instance here.
            RunFrequencySec = _runFrequencySecStatic;

            MinHoursOldToDelete = 1;

            _connectionStringReports = connectionStringReports;

            PreventDefaultSearching = true;
        }

        // --------------------------------------------------
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Each parameter gets an OnSetValue handler that writes the matching static field, so
            // a value applies process-wide. The limits objects carry the default, minimum and
            // maximum declared above, and the handlers do not take _lockQueryJob.
            var configParameterMaxHoursOld = new ConfigParameter(ParameterConfidenceIndexQueryMaxHoursOld, ParameterConfidenceIndexQueryMaxHoursOldDescription,
                ParameterConfidenceIndexQueryMaxHoursOldLimits);
            configParameterMaxHoursOld.OnSetValue += (sender, e) =>
            {
                // Takes effect on the next DoWorkWritingQuery, where it sets how far minReportDate
                // reaches back from the rounded current time.
                _maxHoursOld = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameterMaxHoursOld);

            var configParameterRunFrequencySec = new ConfigParameter(ParameterConfidenceIndexQueryRunFrequencySec,
                ParameterConfidenceIndexQueryRunFrequencySecDescription, ParameterConfidenceIndexQueryRunFrequencySecLimits);
            configParameterRunFrequencySec.OnSetValue += (sender, e) =>
            {
                // Only an instance constructed after this handler runs picks up the new frequency,
                // because the constructor copies the static field once.
                _runFrequencySecStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameterRunFrequencySec);

            // This Boolean parameter is built from a plain default value instead of integer
            // limits.
            var configParameterIsActive = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
            configParameterIsActive.OnSetValue += (sender, e) =>
            {
                _isActive = ((ConfigParameter)sender).ValueBool;
            };
            parameters.Add(configParameterIsActive);

            // The four threshold parameters registered from here on only refresh the static fields
            // behind the public getters. Nothing in this class reads those values itself.
            var configParameterClientMinFailurePctThreshold = new ConfigParameter(ParameterPageFailureExplanationClientMinFailurePctThreshold,
                ParameterPageFailureExplanationClientMinFailurePctThresholdDescription, ParameterPageFailureExplanationClientMinFailurePctThresholdLimits);
            configParameterClientMinFailurePctThreshold.OnSetValue += (sender, e) =>
            {
                _pageFailureExplanationClientMinFailurePctThreshold = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameterClientMinFailurePctThreshold);

            var configParameterClientMinNodesTargetedThreshold = new ConfigParameter(ParameterPageFailureExplanationClientMinNodesTargetedThreshold,
                ParameterPageFailureExplanationClientMinNodesTargetedThresholdDescription, ParameterPageFailureExplanationClientMinNodesTargetedThresholdLimits);
            configParameterClientMinNodesTargetedThreshold.OnSetValue += (sender, e) =>
            {
                _pageFailureExplanationClientMinNodesTargetedThreshold = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameterClientMinNodesTargetedThreshold);

            var configParameterInternalMinFailurePctThreshold = new ConfigParameter(ParameterPageFailureExplanationInternalMinFailurePctThreshold,
                ParameterPageFailureExplanationInternalMinFailurePctThresholdDescription, ParameterPageFailureExplanationInternalMinFailurePctThresholdLimits);
            configParameterInternalMinFailurePctThreshold.OnSetValue += (sender, e) =>
            {
                _pageFailureExplanationInternalMinFailurePctThreshold = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameterInternalMinFailurePctThreshold);

            var configParameterInternalMinTestsThreshold = new ConfigParameter(ParameterPageFailureExplanationInternalMinTestsThreshold,
                ParameterPageFailureExplanationInternalMinTestsThresholdDescription, ParameterPageFailureExplanationInternalMinTestsThresholdLimits);
            configParameterInternalMinTestsThreshold.OnSetValue += (sender, e) =>
            {
                _pageFailureExplanationInternalMinTestsThreshold = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameterInternalMinTestsThreshold);
        }

        // ############################################################
        /// <summary>
        /// Initializes this singleton.
        /// </summary>
        /// <exception cref="SingletonAlreadyInitializedException">This singleton was already initializes previously.</exception>
        /// <param name="connectionStringReports"></param>
        /// <param name="useConnectionWithDictionary"></param>
        public static FeederReportSyntheticLocationDivisionStatsJob Init(string connectionStringReports, bool useConnectionWithDictionary)
        {
            // The check and the creation both run under the lock, so two concurrent callers cannot
            // each build an instance. The second caller gets SingletonAlreadyInitializedException
            // instead.
            lock (_lockQueryJob)
            {
                if (_instance == null)
                {
                    _instance = new FeederReportSyntheticLocationDivisionStatsJob(connectionStringReports, useConnectionWithDictionary);

                    // Registering the instance makes it reachable as a monitor query, which is
                    // served by GetMonitorResults.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        // ############################################################
        /// <summary>
        /// Returns the 'actual' confidence-index value associated with the given 'confidence-index object'
        /// and the given type of page failure data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pageFailureType"></param>
        /// <returns>The confidence-index value.</returns>
        public static double? GetConfidenceData(BaseConfidenceIndexData data, AvailableSyntheticErrorType pageFailureType)
        {
            // Discards both counts and returns the same nullable value as the four-argument
            // overload for the same inputs.
            return GetConfidenceData(data, pageFailureType, out int countFailures, out int countTests);
        }

        /// <summary>
        /// Returns the 'count of failures' and 'count of tests' data associated with the given 'base-confidenceX-index object',
        /// and the given type of page failure data.
        /// </summary>
        /// <returns>The confidence-index value for the given type of page failure.</returns>
        [SuppressMessage("Microsoft.Design", "CA1021")]
        public static double? GetConfidenceData(BaseConfidenceIndexData confidenceIndexData, AvailableSyntheticErrorType pageFailureType, out int countFailures, out int countTests)
        {
            // Stays null when the chosen test count is not positive. That includes error types
            // outside the switch, because they set both counts to zero.
            double? confidenceIndex = null;

            switch (pageFailureType)
            {
                // Every failure type except SSL negotiation is measured against the general
                // CountTests denominator.
                case AvailableSyntheticErrorType.DnsFailure:
                    countFailures = confidenceIndexData.CountFailuresDns;
                    countTests = confidenceIndexData.CountTests;
                    break;
                case AvailableSyntheticErrorType.ConnectionFailure:
                    countFailures = confidenceIndexData.CountFailuresConnection;
                    countTests = confidenceIndexData.CountTests;
                    break;
                // SSL negotiation failures are the one case divided by CountTestsSsl. For example,
                // 3 SSL failures over 40 SSL tests gives GetPercentage(3, 40, 1), while 3 DNS
                // failures with CountTests 200 gives GetPercentage(3, 200, 1).
                case AvailableSyntheticErrorType.SslNegotiationFailure:
                    countFailures = confidenceIndexData.CountFailuresSsl;
                    countTests = confidenceIndexData.CountTestsSsl;
                    break;
                case AvailableSyntheticErrorType.WaitFailure:
                    countFailures = confidenceIndexData.CountFailuresWait;
                    countTests = confidenceIndexData.CountTests;
                    break;
                case AvailableSyntheticErrorType.ResponseFailure:
                    countFailures = confidenceIndexData.CountFailuresResponse;
                    countTests = confidenceIndexData.CountTests;
                    break;
                case AvailableSyntheticErrorType.Timeout:
                    countFailures = confidenceIndexData.CountFailuresTimeout;
                    countTests = confidenceIndexData.CountTests;
                    break;
                case AvailableSyntheticErrorType.SystemLimit:
                    countFailures = confidenceIndexData.CountFailuresSystemLimit;
                    countTests = confidenceIndexData.CountTests;
                    break;
                case AvailableSyntheticErrorType.Other:
                    countFailures = confidenceIndexData.CountFailuresOther;
                    countTests = confidenceIndexData.CountTests;
                    break;
                // Any other error type yields zero counts, and the guard below then returns null.
                default:
                    countFailures = 0;
                    countTests = 0;
                    break;
            }

            // Because of this guard, GetPercentage is never called with a zero or negative
            // denominator. Callers get null instead of a number for data that has no tests.
            if (0 < countTests)
            {
                confidenceIndex = MathUtility.GetPercentage(countFailures, countTests, 1);
            }

            return confidenceIndex;
        }

        // ############################################################
        [SuppressMessage("Microsoft.Design", "CA1031")]
        public override bool DoWork()
        {
            // Cleared before the base run so that only a success recorded during this run can mark
            // the first run as done. A true value left over from an earlier run cannot count.
            _isSuccessfulUpdate = false;

            // Any of the overridden steps that base.DoWork reaches may set _isSuccessfulUpdate
            // back to true.
            bool result = base.DoWork();

            // Once true, HasFirstRunOccurred is never cleared by this class, so a later failed run
            // does not undo it.
            if (_isSuccessfulUpdate && !HasFirstRunOccurred)
            {
                HasFirstRunOccurred = true;
            }

            return result;
        }

        // --------------------------------------------------
        /// <summary>
        /// Returns important information about this class.
        /// </summary>
        /// <param name="parameters">The parameters specified, in addition to this monitoring query.</param>
        /// <param name="responseContext">The incoming HTTP request.</param>
        /// <returns>An HTML string that gets returned to the browser, when a user browses to this monitoring query.</returns>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            MivoRia.Common.Core.Web.HtmlWriter updateResultsHtml = new MivoRia.Common.Core.Web.HtmlWriter();

            MonitorFormat format = MonitorFormat.Html;
            // A null parameter set and an empty one are handled the same way: neither the key nor
            // the all option is examined.
            bool hasParameters = 0 < (parameters != null ? parameters.Count : 0);
            // Count comes from the base feeder collection, so it counts stored stats rows rather
            // than entries in the three confidence dictionaries.
            int countCachedRecords = Count;

            string parameterValue = null;
            string[] parameterValues;
            // Report-Date is 'yyyyMMddhhmm', for example, '201810160830'
            long reportDateParameter = 0;
            int firstIdParameter = 0;
            int secondIdParameter = 0;
            DivisionConfidenceIndexData divisionConfidenceIndexData = null;
            SyntheticLocationConfidenceIndexData syntheticLocationConfidenceIndexData = null;
            SyntheticLocationDivisionConfidenceIndexData syntheticLocationDivisionConfidenceIndexData = null;
            bool hasConfidenceIndexResults = false;
            bool hasAllParameter = false;

            if (hasParameters)
            {
                if (parameters.TryGetValue(MonitorParameterKey, out parameterValue))
                {
                    // The key must be 'report date,first id' or 'report date,first id,second id'.
                    // Any other number of parts, or a non-numeric part, leaves
                    // hasConfidenceIndexResults false and falls through to the all check.
                    parameterValues = parameterValue.Split(',');
                    // The long parse only checks that the date part is numeric. The DateTime used
                    // for the lookups comes from ConvertStringToDateTimeUtc below.
                    if (2 <= parameterValues.Length && 3 >= parameterValues.Length &&
                        long.TryParse(parameterValues[0], out reportDateParameter) &&
                        int.TryParse(parameterValues[1], out firstIdParameter))
                    {
                        // With three parts, the third must also parse as an int. If it does not,
                        // no lookup is made at all.
                        if (2 == parameterValues.Length || int.TryParse(parameterValues[2], out secondIdParameter))
                        {
                            lock (_lockQueryJob)
                            {
                                // The conversion and all the probes run under _lockQueryJob, so
                                // they read the same generation of dictionaries. For
                                // '201810160830,12', the division cache and the synthetic-location
                                // cache are both probed with id 12.
                                DateTime reportDateParameterDateTime = DateTimeUtility.ConvertStringToDateTimeUtc(parameterValues[0], false);

                                _dictionaryConfidenceByDivision.TryGetValue(DivisionConfidenceIndexData.GetKey(reportDateParameterDateTime, firstIdParameter), out divisionConfidenceIndexData);
                                _dictionaryConfidenceBySyntheticLocation.TryGetValue(SyntheticLocationConfidenceIndexData.GetKey(reportDateParameterDateTime, firstIdParameter), out syntheticLocationConfidenceIndexData);

                                // For '201810160830,12,7', the combined cache is also probed, with
                                // 12 as the synthetic-location id and 7 as the division id.
                                if (3 == parameterValues.Length)
                                {
                                    _dictionaryConfidenceBySyntheticLocationDivision.TryGetValue(SyntheticLocationDivisionConfidenceIndexData.GetKey(
                                        reportDateParameterDateTime, (short)firstIdParameter, secondIdParameter), out syntheticLocationDivisionConfidenceIndexData);
                                }
                            }

                            // A hit in any one cache is enough. Caches that had no entry are
                            // simply left out of the page.
                            hasConfidenceIndexResults = null != divisionConfidenceIndexData || null != syntheticLocationConfidenceIndexData ||
                                null != syntheticLocationDivisionConfidenceIndexData;
                        }
                    }
                }

                // The all option is honoured only when the key produced no hit, and only when its
                // value is exactly the text '1'.
                if (!hasConfidenceIndexResults && parameters.TryGetValue(MonitorParameterAll, out parameterValue) && parameterValue.Equals("1"))
                {
                    hasAllParameter = true;
                }
            }

            // --------------------------------------------------
            // Start: Begin creating the response.
            //
            updateResultsHtml.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                (hasConfidenceIndexResults || hasAllParameter) ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName,
                (hasConfidenceIndexResults ? ":" + parameterValue : hasAllParameter ? ":all=1" : string.Empty))));

            updateResultsHtml.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            updateResultsHtml.TableKeyValueRecord("Count", countCachedRecords);
            updateResultsHtml.TableEnd();

            // The search script and the all control appear only on the plain landing view, not
            // above a key result or an all=1 dump.
            if (!(hasConfidenceIndexResults || hasAllParameter))
            {
                updateResultsHtml.Hr().Append(MonitorParameter.CreateScriptForSearchOnClick(this, true)).Append(MonitorParameterAllObject.CreateTableRecordForSearchOnClick(true));
            }

            // Display the 'confidence-index data' for the given key, if any has been specified.
            if (hasConfidenceIndexResults)
            {
                if (null != divisionConfidenceIndexData)
                {
                    updateResultsHtml.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, divisionConfidenceIndexData));
                }

                if (null != syntheticLocationConfidenceIndexData)
                {
                    updateResultsHtml.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, syntheticLocationConfidenceIndexData));
                }

                if (null != syntheticLocationDivisionConfidenceIndexData)
                {
                    updateResultsHtml.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, syntheticLocationDivisionConfidenceIndexData));
                }
            }
            else if (0 < countCachedRecords && hasAllParameter)
            {
                // all=1 dumps the raw stats rows from the base _dictionary, not the aggregated
                // confidence data. With zero cached rows, the request falls to the metrics view
                // below.
                updateResultsHtml.Hr().Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionary));
            }
            else
            {
                updateResultsHtml.Hr();
                // The default view shows the base class's cached metrics beneath the count table.
                GetMonitorContentCachedMetrics(format, updateResultsHtml, null);
            }

            updateResultsHtml.BodyEndHtmlEnd();

            return updateResultsHtml.ToString();
            // End  : Done creating the response.
            // --------------------------------------------------
        }

        // ############################################################
        /// <summary>
        /// Initializes this QueryJob; this gets called on its own thread, before any fead-backs have even happened.
        /// If the implementing FeedBackJob is a singleton, then the initialization can be done 'in-line'.
        /// </summary>
        protected override void Initialize()
        {
            // We need to use this in order to 'increment' the 'HawkClients.NextFeederMachineJobId' value!
            _feederMachineJob = FeederMachineJob.Instance;
            // Throws instead of running without the machine job, so FeederMachineJob must be
            // initialized before this job's thread starts.
            if (null == _feederMachineJob)
            {
                throw new SingletonNotInitializedException("FeederMachineJob");
            }

            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            // TimeIntervalMetricJob must likewise be initialized beforehand, or startup fails with
            // SingletonNotInitializedException.
            if (null == _timeIntervalMetricJob)
            {
                throw new SingletonNotInitializedException("TimeIntervalMetricJob");
            }

            // Do this last!
            base.Initialize();
        }

        // --------------------------------------------------
        /// <summary>
        /// Terminates this QueryJob; this is called when this QueryJob thread is being terminated or shut-down.
        /// </summary>
        protected override void Terminate()
        {
            // Leaves the success flag true, so a DoWork call that finishes during shutdown can
            // still set HasFirstRunOccurred.
            _isSuccessfulUpdate = true;

            // Do this last!
            base.Terminate();
        }

        // ############################################################
        protected override bool DoWorkWriting()
        {
            // If validation fails, both the base write and the file transfer are skipped, and the
            // method reports false.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool result = base.DoWorkWriting();

            // --------------------------------------------------
            if (result && null != _feederMachineJob)
            {
                // Only a successful write is sent. The transfer uses the base's output directory
                // and file name together with the PartitionUpdaterServicesSynthetic flag.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            return result;
        }

        // --------------------------------------------------
        protected override bool DoWorkReading()
        {
            bool result;

            try
            {
                // The call to 'base.DoWorkReading()' ~might~ throw an exception, if the feeder file is being overwritten while being loaded.
                result = base.DoWorkReading();
            }
            catch (ArgumentException e)
            {
                // Only this exact duplicate-key message is turned into a warning and a false
                // result. Every other ArgumentException propagates unchanged.
                if ("An item with the same key has already been added." == e.Message)
                {
                    Log?.From()?.Warn("A delayed feed caused the feeder file to be overwritten and could not be loaded. This is generally innocuous.");

                    // We'll treat this exception as a false 'result'
                    result = false;
                }
                else
                {
                    throw;
                }
            }

            // After a false result, or when nothing was loaded, the previous confidence
            // dictionaries stay in place untouched.
            if (result)
            {
                int countItems = CountDictionary;
                if (0 < countItems)
                {
                    List<FeederReportSyntheticLocationDivisionStats> resultsCopy = new List<FeederReportSyntheticLocationDivisionStats>(countItems);

                    // Copy everything into the output list, while we are still synchronized with '_dictionary' object.
                    lock (_lockDictionary)
                    {
                        // The values are copied while holding the base lock, and the aggregation
                        // happens outside it. This way _lockDictionary is held only for the copy,
                        // not for the whole rebuild.
                        foreach (FeederReportSyntheticLocationDivisionStats confidenceIndexRecord in _dictionary.Values)
                        {
                            resultsCopy.Add(confidenceIndexRecord);
                        }
                    }

                    // The rebuild also sets _isSuccessfulUpdate to true, because the copied list
                    // is known to be non-empty here.
                    UpdateDictionaries(resultsCopy);
                }
            }

            return result;
        }

        // --------------------------------------------------
        /// <summary>
        /// Executes the query encapsulated by this QueryJob.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log);
            DateTime utcNow = timer.UtcStartTime; // This represents 'now'
            Exception exception = null;
            bool result = true;
            bool isDeadlockException = false;

            // Determine the range for which records qualify.
            int count = 0;
            // Rounds the current time down to a 5-minute boundary and drops the seconds, so
            // 14:37:42 becomes 14:35:00. Both bounds are inclusive in the query below.
            var maxReportDate = utcNow.Date.AddHours(utcNow.Hour).AddMinutes(utcNow.Minute - (utcNow.Minute % 5));
            // With _maxHoursOld at 2, the window runs from 12:35:00 to 14:35:00. Rows dated 14:36
            // or later wait for a later run.
            var minReportDate = maxReportDate.AddHours(-_maxHoursOld);

            try
            {
                // The connection is opened through the field on every run and closed again in the
                // finally block, whether or not the query succeeded.
                DatabaseUtility.OpenConnection(ref _connReports, _connectionStringReports);

                IHawkReportDataContext dataContextEF = FeederUtilityEF.GetHawkReportDataContextEF(_connReports, 300);
                // This query is deferred: rows are fetched only as the foreach below enumerates
                // them. Database errors can therefore surface inside the loop and still land in
                // the catch block.
                var rsldsResults = dataContextEF.ReportSyntheticLocationDivisionStats
                    .Where(c => c.ReportDate >= minReportDate && c.ReportDate <= maxReportDate);
                FeederReportSyntheticLocationDivisionStats reportSyntheticLocationDivisionStats = null;
                FeederReportSyntheticLocationDivisionStats reportSyntheticLocationDivisionStats2 = null;
                FeederMetric feederMetric = MostRecentCachedMetricWithOutput;
                // The capacity is the last run's row count doubled plus one, kept between 10001
                // and 10000001. For example, 60000 rows gives 120001, 3000 rows gives 6001, which
                // is raised to 10001, and with no metric the default 100001 is used.
                int dictionarySize = null != feederMetric ? Math.Min(DictionarySizeLimits.MaxInt, (int)Math.Max(
                        DictionarySizeLimits.MinInt, 1 + (2 * feederMetric.Count))) : DictionarySizeLimits.DefaultInt;
                // This dictionary is local to the run. Its only job is to find the first object
                // for each ValueKey so that later duplicates can be merged into it.
                var reportSyntheticLocationDivisionStatsByKey = new Dictionary<ValueTuple<DateTime, int, short>,
                    FeederReportSyntheticLocationDivisionStats>(dictionarySize);
                foreach (var reportSyntheticLocationDivisionStat in rsldsResults)
                {
                    reportSyntheticLocationDivisionStats2 = new FeederReportSyntheticLocationDivisionStats(reportSyntheticLocationDivisionStat);
                    ValueTuple<DateTime, int, short> key = reportSyntheticLocationDivisionStats2.ValueKey;

                    // The first row for a key is added to the base collection and remembered here.
                    // Later rows with the same key are aggregated into that first object and are
                    // never added themselves.
                    if (!reportSyntheticLocationDivisionStatsByKey.TryGetValue(key, out reportSyntheticLocationDivisionStats))
                    {
                        Add(reportSyntheticLocationDivisionStats2);
                        reportSyntheticLocationDivisionStatsByKey.Add(key, reportSyntheticLocationDivisionStats2);
                    }
                    else
                    {
                        reportSyntheticLocationDivisionStats.Aggregate(reportSyntheticLocationDivisionStats2);
                    }

                    // count tallies every row read, merged rows included, so it is zero only when
                    // the time window returned nothing.
                    count++;
                }

                // Rebuilds the dictionaries from the base _list only when rows arrived and the
                // base uses the connection together with the dictionary. An empty window keeps the
                // previous caches.
                if (0 < count && UseConnectionWithDictionary)
                {
                    UpdateDictionaries(_list);
                }
            }
            catch (Exception e)
            {
                result = false;
                exception = e;
                // A deadlock is recognised only from an SqlException whose message text mentions
                // it. Any other failure, and any success, clears the consecutive count in the
                // finally block.
                isDeadlockException = exception is SqlException && 0 < exception.Message.IndexOf("deadlock", StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                // A success also resets the counter, so only deadlocks that occur back to back
                // accumulate.
                if (!isDeadlockException)
                {
                    _consecutiveDeadlockErrors = 0;
                }
                else
                {
                    ++_consecutiveDeadlockErrors;
                }

                LoggerLevel level = LoggerLevel.Notice;
                if (!result)
                {
                    // For a failure, DatabaseUtility chooses the level from the exception. A
                    // deadlock may still lower it below.
                    level = DatabaseUtility.GetExceptionLoggerLevel(exception);
                }
                if (isDeadlockException)
                {
                    // We don't want to create a 'log error' for a bunch of sequential 'Deadlock' errors, some of which are to be
                    // expected 'from time to time'. That said, if we do encounter a 'defined number' (seee above constant) of
                    // 'sequential deadlock' exceptions, then we do want to create a 'log error' because it means that something
                    // is really going wrong..
                    if (_consecutiveDeadlockErrors < MinConsecutiveDeadlockErrorsToCauseError)
                    {
                        // Deadlocks one to four in a row are logged at Notice. The fifth keeps the
                        // derived level and resets the counter, so the next escalation needs
                        // another five in a row.
                        level = LoggerLevel.Notice;
                    }
                    else
                    {
                        _consecutiveDeadlockErrors = 0;
                    }
                }

                // Successful runs log nothing from this block. Every failure is logged, and only
                // the level varies.
                if (!result && null != log)
                {
                    log.Exception(exception, LoggerOptions.None, level);
                }

                // This overwrites any value UpdateDictionaries set inside the try, so the run
                // counts as successful exactly when the query succeeded. An empty time window
                // therefore still counts as a success.
                _isSuccessfulUpdate = result;

                DatabaseUtility.CloseConnection(_connReports);
            }
        }

        // ############################################################
        protected override IBinaryReaderWriter CreateHeader()
        {
            // Supplies the base with the header object it uses for the feeder file.
            return new MivoRia.Common.Core.IO.BaseFileHeader(1);
        }

        // ############################################################
        protected override object GetMonitorItem(long id)
        {
            // We need to return 'null' in order to support sub-PARENT-monitors; records are accessed via their key, not id!
            return null;
        }

        // ############################################################
        public SyntheticLocationConfidenceIndexData TryGetValue(DateTime reportDate, int syntheticLocationId)
        {
            SyntheticLocationConfidenceIndexData result = null;

            // Looks up the synthetic-location cache under the lock and returns null when the key
            // is absent. Keys are built from the 5-minute-rounded report date, so pass a bucket
            // start such as 10:30:00 to find rows reported between 10:30 and 10:34.
            lock (_lockQueryJob)
            {
                _dictionaryConfidenceBySyntheticLocation.TryGetValue(SyntheticLocationConfidenceIndexData.GetKey(reportDate, syntheticLocationId), out result);
            }

            return result;
        }

        // ############################################################
        public SyntheticLocationDivisionConfidenceIndexData TryGetValue(DateTime reportDate, int syntheticLocationId, int divisionId)
        {
            SyntheticLocationDivisionConfidenceIndexData result = null;

            // The combined cache follows the same rules: both ids and the rounded bucket date have
            // to match an entry built by UpdateDictionaries.
            lock (_lockQueryJob)
            {
                _dictionaryConfidenceBySyntheticLocationDivision.TryGetValue(SyntheticLocationDivisionConfidenceIndexData.GetKey(
                    reportDate, syntheticLocationId, divisionId), out result);
            }

            return result;
        }

        // ############################################################
        private void UpdateDictionaries(IList<FeederReportSyntheticLocationDivisionStats> list)
        {
            DateTime reportDate = DateTime.MinValue;
            DateTime reportMetricDate = DateTime.MinValue;
            int listCount = list.Count;
            ValueTuple<DateTime, int> divisionDictionaryKey;
            ValueTuple<DateTime, int> syntheticLocationDictionaryKey;
            ValueTuple<DateTime, int, int> syntheticLocationDivisionDictionaryKey;
            DivisionConfidenceIndexData divisionConfidenceIndexData;
            SyntheticLocationConfidenceIndexData syntheticLocationConfidenceIndexData;
            SyntheticLocationDivisionConfidenceIndexData syntheticLocationDivisionConfidenceIndexData;
            // The new dictionaries are sized from the current caches, with at least 1001 entries
            // each, and filled without holding _lockQueryJob. The Count properties take the lock
            // only briefly to read those sizes.
            var divisionConfidenceByReportDate = new Dictionary<ValueTuple<DateTime, int>, DivisionConfidenceIndexData>(Math.Max(1001, CountDivision));
            var syntheticLocationConfidenceByReportDate = new Dictionary<ValueTuple<DateTime, int>, SyntheticLocationConfidenceIndexData>(Math.Max(1001, CountSyntheticLocation));
            var syntheticLocationDivisionConfidenceByReportDate = new Dictionary<ValueTuple<DateTime, int, int>, SyntheticLocationDivisionConfidenceIndexData>(Math.Max(1001, CountSyntheticLocationDivision));

            FeederReportSyntheticLocationDivisionStats reportSyntheticLocationDivisionStats;
            // Each row feeds all three caches, adding its counts to its division bucket, its
            // synthetic-location bucket and its pair bucket.
            for (int i = 0; i < listCount; i++)
            {
                reportSyntheticLocationDivisionStats = list[i];
                reportDate = reportSyntheticLocationDivisionStats.ReportDate;
                // Uses the same 5-minute rounding as the query window. Rows at 10:31 and 10:34 for
                // division 7 both land in the 10:30 bucket for division 7, and their counts are
                // added together.
                reportMetricDate = reportDate.Date.AddHours(reportDate.Hour).AddMinutes(reportDate.Minute - (reportDate.Minute % 5));

                divisionDictionaryKey = DivisionConfidenceIndexData.GetKey(reportMetricDate, reportSyntheticLocationDivisionStats.DivisionId);
                syntheticLocationDictionaryKey = SyntheticLocationConfidenceIndexData.GetKey(reportMetricDate, reportSyntheticLocationDivisionStats.SyntheticLocationId);
                syntheticLocationDivisionDictionaryKey = SyntheticLocationDivisionConfidenceIndexData.GetKey(reportMetricDate, reportSyntheticLocationDivisionStats.SyntheticLocationId,
                    reportSyntheticLocationDivisionStats.DivisionId);

                // ##################################################
                // BEGIN: Update 'division-based' dictionary.
                //
                if (!divisionConfidenceByReportDate.TryGetValue(divisionDictionaryKey, out divisionConfidenceIndexData))
                {
                    // A bucket object is created from the first row that falls into that bucket,
                    // and every row, including that first one, is then aggregated into it.
                    divisionConfidenceIndexData = new DivisionConfidenceIndexData(reportSyntheticLocationDivisionStats.ReportDate, reportSyntheticLocationDivisionStats.DivisionId);
                    divisionConfidenceByReportDate.Add(divisionDictionaryKey, divisionConfidenceIndexData);
                }
                // Aggregate receives the ten counters in a fixed order, the two test counts first
                // and then the failure counts. The same order is used for all three caches.
                divisionConfidenceIndexData.Aggregate(
                    reportSyntheticLocationDivisionStats.CountTests,
                    reportSyntheticLocationDivisionStats.CountTestsSsl,
                    reportSyntheticLocationDivisionStats.CountFailuresDns,
                    reportSyntheticLocationDivisionStats.CountFailuresConnection,
                    reportSyntheticLocationDivisionStats.CountFailuresResponse,
                    reportSyntheticLocationDivisionStats.CountFailuresSsl,
                    reportSyntheticLocationDivisionStats.CountFailuresOther,
                    reportSyntheticLocationDivisionStats.CountFailuresWait,
                    reportSyntheticLocationDivisionStats.CountFailuresSystemLimit,
                    reportSyntheticLocationDivisionStats.CountFailuresTimeout
                );
                //
                // END  : Update 'division-based' dictionary.
                // ##################################################

                // ##################################################
                // BEGIN: Update 'location-based' dictionary.
                //
                if (!syntheticLocationConfidenceByReportDate.TryGetValue(syntheticLocationDictionaryKey, out syntheticLocationConfidenceIndexData))
                {
                    // Same rule for the synthetic-location bucket: it is created from the first
                    // row that falls into it, and every row is then aggregated into it.
                    syntheticLocationConfidenceIndexData = new SyntheticLocationConfidenceIndexData(reportSyntheticLocationDivisionStats.ReportDate, reportSyntheticLocationDivisionStats.SyntheticLocationId);
                    syntheticLocationConfidenceByReportDate.Add(syntheticLocationDictionaryKey, syntheticLocationConfidenceIndexData);
                }
                syntheticLocationConfidenceIndexData.Aggregate(
                    reportSyntheticLocationDivisionStats.CountTests,
                    reportSyntheticLocationDivisionStats.CountTestsSsl,
                    reportSyntheticLocationDivisionStats.CountFailuresDns,
                    reportSyntheticLocationDivisionStats.CountFailuresConnection,
                    reportSyntheticLocationDivisionStats.CountFailuresResponse,
                    reportSyntheticLocationDivisionStats.CountFailuresSsl,
                    reportSyntheticLocationDivisionStats.CountFailuresOther,
                    reportSyntheticLocationDivisionStats.CountFailuresWait,
                    reportSyntheticLocationDivisionStats.CountFailuresSystemLimit,
                    reportSyntheticLocationDivisionStats.CountFailuresTimeout
                );
                //
                // END  : Update 'location-based' dictionary.
                // ##################################################

                // ##################################################
                // BEGIN: Update 'location-by-division-based' dictionary.
                //
                if (!syntheticLocationDivisionConfidenceByReportDate.TryGetValue(syntheticLocationDivisionDictionaryKey, out syntheticLocationDivisionConfidenceIndexData))
                {
                    // The pair bucket needs both ids, so rows that share a synthetic location but
                    // differ by division fall into separate buckets here.
                    syntheticLocationDivisionConfidenceIndexData = new SyntheticLocationDivisionConfidenceIndexData(reportSyntheticLocationDivisionStats.ReportDate, reportSyntheticLocationDivisionStats.SyntheticLocationId,
                        reportSyntheticLocationDivisionStats.DivisionId);
                    syntheticLocationDivisionConfidenceByReportDate.Add(syntheticLocationDivisionDictionaryKey, syntheticLocationDivisionConfidenceIndexData);
                }
                syntheticLocationDivisionConfidenceIndexData.Aggregate(
                    reportSyntheticLocationDivisionStats.CountTests,
                    reportSyntheticLocationDivisionStats.CountTestsSsl,
                    reportSyntheticLocationDivisionStats.CountFailuresDns,
                    reportSyntheticLocationDivisionStats.CountFailuresConnection,
                    reportSyntheticLocationDivisionStats.CountFailuresResponse,
                    reportSyntheticLocationDivisionStats.CountFailuresSsl,
                    reportSyntheticLocationDivisionStats.CountFailuresOther,
                    reportSyntheticLocationDivisionStats.CountFailuresWait,
                    reportSyntheticLocationDivisionStats.CountFailuresSystemLimit,
                    reportSyntheticLocationDivisionStats.CountFailuresTimeout
                );
                //
                // END  : Update 'location-by-division-based' dictionary.
                // ##################################################
            }

            // The three references are swapped together under the lock, so TryGetValue, the Count
            // properties and the monitor see either all old caches or all new ones, never a mix.
            lock (_lockQueryJob)
            {
                _dictionaryConfidenceByDivision = divisionConfidenceByReportDate;
                _dictionaryConfidenceBySyntheticLocation = syntheticLocationConfidenceByReportDate;
                _dictionaryConfidenceBySyntheticLocationDivision = syntheticLocationDivisionConfidenceByReportDate;
            }

            // An empty list marks the update as failed. On the query path, the finally block in
            // DoWorkWritingQuery overwrites this value afterwards.
            _isSuccessfulUpdate = 0 < listCount;
        }
    }
}
