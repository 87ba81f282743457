/*
 * Loads test records from the database into an in-memory cache keyed by a long id, which the base
 * DictionaryDeltaFullFeederJob stores in a compressed feeder file and reads back. Static helpers
 * work out each test's effective settings and estimate how many runs were expected per location
 * and monitor type. Values from AddParameters land in static fields, and Initialize copies them
 * into the single instance that Init creates. Settings are resolved by walking from the test,
 * through its chain of test folders, to its product, stopping at the first level that does not
 * defer to its parent. DoWorkWritingQuery pulls full or delta rows, advances the maximum change
 * date and writes feed times back into the stored parameter container. DoWorkReading recomputes
 * that maximum after a file load.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Alerts;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    ///     Provides the Feeder-Test job
    /// </summary>
    public class FeederTestFlyweightJob : DictionaryDeltaFullFeederJob<long, FeederTestFlyweight>
    {
        #region Constants

        /// <summary>
        /// Parameter keys and descriptions are built once from FeederJobType, so every key this job
        /// registers carries the same infix. For example, "LastDeltaFeed{0}Utc" becomes
        /// "LastDeltaFeedTestFlyweightUtc". Using FeederJobType here is fine even though it is
        /// declared further down, because a const is a compile-time value and does not depend on
        /// static initializer order.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
                                                                                             "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
                                                                                            "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Key for the cache cap that Initialize copies into MaxCachedMetrics. Unlike the other
        /// keys, AddParameters registers it for host and non-host callers alike.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture,
                                                                                             "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// UpdateMaxChangeDatePrevUtc writes this key after every feed that found rows. Its stored
        /// value returns through the handler set up in AddParameters and through Initialize, so
        /// delta queries resume from the last recorded change date.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture,
                                                                                                 "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// Both run-frequency keys are registered only when AddParameters runs with isHost false.
        /// Otherwise the statics keep the base-class defaults.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture,
                                                                                            "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture,
                                                                                           "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Bounds and default for the BGP run-frequency parameter. Its Default is the starting
        /// value of _bgpTestDefaultRunFreq and also the fallback when a set value is not a defined
        /// AvailableTestFrequency.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterBGPTestDefaultRunFreqLimits = new(1152921504606846975L,
                                                                                                         0L,
                                                                                                         8070450532253521237L);

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederTestFlyweightJob";

        /// <summary>
        /// The ".gz" name matches the constructor setting IsCompressed to true.
        /// </summary>
        private const string FeederFileName = "feeder_test_flyweight.dat.gz";

        private const string FeederJobType = "TestFlyweight";

        /// <summary>
        /// Query-string keys for the monitor page. GetCustomMonitorResults parses them, and
        /// CreateAdditionalTableRecordsForSearchOnClick offers them as numeric search inputs.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";

        private const string MonitorParameterProductId = "p";

        private const string MonitorParameterTestFolderId = "f";

        /// <summary>
        /// Registered only by AddParametersForBgp, separately from the other job parameters.
        /// </summary>
        private const string ParameterBGPTestDefaultRunFreq = "BGPTestDefaultRunFreq";

        private const string ParameterBGPTestDefaultRunFreqDescription = "This specifies the default run frequency for a BGP test";

        #endregion

        #region Fields

        /// <summary>
        /// The container captured by AddParameters. UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc look up keys in it that are only added on the non-host path,
        /// so writing a feed assumes AddParameters ran earlier with isHost false.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Static staging values. The OnSetValue handlers fill them, and Initialize copies them
        /// into the instance. Until a parameter is set they hold the base-class limit defaults.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;

        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// These dates stay DateTime.MinValue until a parameter value arrives. Initialize passes
        /// each through ChangeDateLimits.Validate and stores the result back here.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;

        private static DateTime _lastFullFeedUtcStatic;

        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Used as RunMinuteBitFlags for BGP-only tests in GetTargetedSyntheticLocations. It
        /// changes only through the AddParametersForBgp callback.
        /// </summary>
        private static long _bgpTestDefaultRunFreq = ParameterBGPTestDefaultRunFreqLimits.Default;

        /// <summary>
        /// Stays null until Init runs, so Instance returns null before then.
        /// </summary>
        private static FeederTestFlyweightJob _instance;

        /// <summary>
        /// Guards only Init's check-then-create sequence.
        /// </summary>
        private static object _lockTest = new();

        #endregion

        #region Constructors

        /// <summary>
        ///     C'Tor
        /// </summary>
        /// <param name="useConnection">Flag if the connection should be used</param>
        /// <param name="useConnectionWithDictionary">flag if the connection should be used using a dictionary, when false, use a list</param>
        protected FeederTestFlyweightJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName) =>
            IsCompressed = true;

        #endregion

        #region Variables

        /// <summary>
        ///     Singleton accessor
        /// </summary>
        public static FeederTestFlyweightJob Instance => _instance;

        /// <summary>
        ///     Friendly Description of Monitor
        /// </summary>
        public override string MonitorDescription =>
            string.Format(CultureInfo.InvariantCulture,
                          "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\nFurthermore, you can also search by division via the 'd' parameter,\nby product via the 'p' parameter,\nand/or by test-folder via the 'f' parameter.",
                          FeederJobType);

        /// <summary>
        ///     Gets the name of the monitor.
        /// </summary>
        public override string MonitorName => "test-flyweight";

        #endregion

        #region Methods and Functions

        /// <summary>
        ///     Adds the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="isHost">if set to <c>true</c> [is host].</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Kept so the helper methods can later write feed times and change dates back into the
            // same container.
            _parameters = parameters;
            ConfigParameter parameter;
            // A host registers only the max-cached-metrics key, while a non-host process also
            // registers both run frequencies and the three tracking dates.
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                // Each handler casts the sender back to ConfigParameter and copies its typed value
                // into a static. The instance properties take these statics only when Initialize
                // runs.
                parameter.OnSetValue += (_,
                                         __) => _runFreqSecDeltaStatic = ((ConfigParameter)_).ValueInt;
                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                parameter.OnSetValue += (_,
                                         __) => _runFreqSecFullStatic = ((ConfigParameter)_).ValueInt;
                parameters.Add(parameter);
                // The three date parameters default to DateTime.MinValue, meaning no earlier feed
                // or change date has been recorded.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += (_,
                                         __) => _lastDeltaFeedUtcStatic = ((ConfigParameter)_).ValueDateTime;
                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += (_,
                                         __) => _lastFullFeedUtcStatic = ((ConfigParameter)_).ValueDateTime;
                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += (_,
                                         __) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)_).ValueDateTime;
                parameters.Add(parameter);
            }

            // Registered on both paths, so MaxCachedMetrics can be configured in every process.
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += (_,
                                     __) => _maxCachedMetricsStatic = ((ConfigParameter)_).ValueInt;
            parameters.Add(parameter);
        }

        public static void AddParametersForBgp(ConfigParameterContainer parameters)
        {
            // The callback stores a value only when it names a defined AvailableTestFrequency
            // member. Any other number resets the field to the limits' Default instead of being
            // kept.
            parameters.Add(new LongConfigParameter(ParameterBGPTestDefaultRunFreq,
                                                   ParameterBGPTestDefaultRunFreqDescription,
                                                   ParameterBGPTestDefaultRunFreqLimits,
                                                   x =>
                                                   {
                                                       if (Enum.IsDefined(typeof(AvailableTestFrequency), x))
                                                       {
                                                           _bgpTestDefaultRunFreq = x;
                                                       }
                                                       else
                                                       {
                                                           _bgpTestDefaultRunFreq = ParameterBGPTestDefaultRunFreqLimits.Default;
                                                       }
                                                   }));
        }

        /// <summary>
        ///     Initializes the singleton.
        /// </summary>
        public static FeederTestFlyweightJob Init()
        {
            // Creation and registration with MonitorQuerySingleton happen under the lock, so the
            // instance is registered exactly once. A second call throws instead of returning the
            // existing instance, so callers must call Init only once per process.
            lock (_lockTest)
            {
                if (_instance == null)
                {
                    _instance = new FeederTestFlyweightJob(true, true);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        public static IDictionary<short, FeederSyntheticLocation> GetTargetedSyntheticLocations(int productId, int testFolderId, IFeederTest test, ref ITestRunSettings testRunSettings, Dictionary<int, bool> dictionaryTestFolderIds, FeederDivision feederDivision, bool checkForBgp = true)
        {
            // Resolves a test's locations in three passes: explicit ids through the
            // test/folder/product walk, then group ids merged in (or backbone nodes removed for
            // node-to-node), then validation into location objects. For BGP-only tests with no BGP
            // location among the results, it falls back to the division's BGP nodes and overrides
            // the run settings. The result is null when FeederSyntheticLocationJob.Instance is
            // null.
            var isMissingSomething = true;
            var useParent = false;
            // The folder dictionary is handed to FeederTestFolderJob.ValidateTestFolderId during
            // each folder walk. It is therefore cleared before each walk so that the second walk
            // does not start from the first walk's entries.
            dictionaryTestFolderIds.Clear();
            var dictionarySyntheticLocationIds = GetDictionarySyntheticLocationIds(productId,
                                                                                   testFolderId,
                                                                                   test,
                                                                                   ref testRunSettings,
                                                                                   ref useParent,
                                                                                   ref isMissingSomething,
                                                                                   dictionaryTestFolderIds);

            IDictionary<short, FeederSyntheticLocation> dictionary;
            if (test.TestType != AvailableTestType.NodeToNode)
            {
                dictionaryTestFolderIds.Clear();
                var listSyntheticLocationGroupIds = GetListSyntheticLocationGroupIds(productId,
                                                                                     testFolderId,
                                                                                     test,
                                                                                     ref useParent,
                                                                                     ref isMissingSomething,
                                                                                     dictionaryTestFolderIds);

                // If the group job is not initialized, the ids from the first pass are kept
                // unchanged rather than being replaced with null.
                dictionarySyntheticLocationIds = FeederSyntheticLocationGroupJob.Instance?.MergeNodeGroupsToNodeDictionary(listSyntheticLocationGroupIds,
                                                                                                                           dictionarySyntheticLocationIds) ?? dictionarySyntheticLocationIds;
            }
            else
            {
                dictionarySyntheticLocationIds = RemoveBackboneNodesForNodeToNode(feederDivision,
                                                                                  dictionarySyntheticLocationIds);
            }

            // Converts the id set into location objects, taking into account the test's
            // monitor-type flags, the division and the resolved run settings.
            dictionary = FeederSyntheticLocationJob.Instance?.ValidateSyntheticLocationIds(dictionarySyntheticLocationIds,
                                                                                            test?.MonitorTypeBitFlags ?? 0,
                                                                                            true,
                                                                                            feederDivision,
                                                                                            testRunSettings);

            // checkForBgp lets callers skip the BGP override. It applies only when the test's
            // flags target BGP monitor types alone.
            if (checkForBgp && SyntheticUtility.HasMonitorTypeBgpOnly(test.MonitorTypeBitFlags))
            {
                var isSyntheticBgpFound = false;
                if (dictionary != null)
                {
                    foreach (var v in dictionary.Values)
                    {
                        if (v.IsSyntheticNetworkTypeBgp)
                        {
                            isSyntheticBgpFound = true;
                            break;
                        }
                    }
                }

                // A single BGP location among the validated ones is enough to keep the resolved
                // dictionary. Otherwise the division's BGP nodes replace it.
                if (!isSyntheticBgpFound)
                {
                    dictionary = FeederSyntheticLocationJob.Instance?.GetBgpNodes(test.DivisionId);
                }

                // testRunSettings now refers to the test object itself, so the three assignments
                // below write into that test's run settings. A RoundRobinAmount of 0 later
                // disables round robin in GetExpectedTestCounts.
                testRunSettings = test;
                testRunSettings.RunMinuteBitFlags = _bgpTestDefaultRunFreq;
                testRunSettings.RoundRobinType = AvailableRoundRobinType.SyntheticLocation;
                testRunSettings.RoundRobinAmount = 0;
            }

            return dictionary;
        }

        /// <summary>
        ///     Gets the list of the targeted synthetic-location-groups
        /// </summary>
        /// <param name="productId">The product-id</param>
        /// <param name="testFolderId">The test-folder-id</param>
        /// <param name="test">The feeder-test</param>
        public static IList<int> GetTargetedSyntheticLocationGroupIds(int productId,
                                                                      int testFolderId,
                                                                      IFeederTest test,
                                                                      Dictionary<int, bool> dictionaryTestFolderIds)
        {
            // The caller's folder dictionary is passed through without being cleared, so a caller
            // wanting a fresh walk must supply an empty one.
            var isMissingSomething = false;
            var useParent = true;
            return GetListSyntheticLocationGroupIds(productId,
                                                    testFolderId,
                                                    test,
                                                    ref isMissingSomething,
                                                    ref useParent,
                                                    dictionaryTestFolderIds);
        }

        /// <summary>
        ///     Gets the dictionary of the targeted synthetic-locations
        /// </summary>
        public static IDictionary<short, bool> GetDictionarySyntheticLocationIds(int productId,
                                                                                 int testFolderId,
                                                                                 IFeederTest test,
                                                                                 ref ITestRunSettings testRunSettings,
                                                                                 ref bool isMissingSomething,
                                                                                 ref bool useParent,
                                                                                 Dictionary<int, bool> dictionaryTestFolderIds)
        {
            // Walks test, then folder chain, then product. The first level that does not defer to
            // its parent supplies both the location ids and testRunSettings. For example, if the
            // test defers, folder 12 defers and its parent folder 5 does not, the ids and settings
            // come from folder 5 and the product is never consulted. If no level supplies ids, the
            // result stays null.
            IDictionary<short, bool> dictionarySyntheticLocationIds = null;

            if (test != null)
            {
                useParent = test.UtilizeScheduleSettingParent;
                if (!useParent)
                {
                    dictionarySyntheticLocationIds = test.DictionarySyntheticLocationIds;
                    testRunSettings = test;
                }
            }

            // The folder step runs only when the test deferred, nothing has been marked missing,
            // the folder id passes ValidateTestFolderId and the folder job exists.
            if (useParent
             && !isMissingSomething
             && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds)
             && FeederTestFolderJob.Instance != null)
            {
                var feederTestFolder = FeederTestFolderJob.Instance[testFolderId];
                if (feederTestFolder != null)
                {
                    useParent = feederTestFolder.UtilizeScheduleSettingParent;
                    if (!useParent)
                    {
                        dictionarySyntheticLocationIds = feederTestFolder.DictionarySyntheticLocationIds;
                        testRunSettings = feederTestFolder;
                    }
                    else if (0 < feederTestFolder.ParentId)
                    {
                        // The nested call passes productId 0 and a null test, so it walks only the
                        // folder chain. The product is consulted once, back in the outermost call,
                        // if useParent is still true after the recursion returns.
                        dictionarySyntheticLocationIds = GetDictionarySyntheticLocationIds(0,
                                                                                           feederTestFolder.ParentId,
                                                                                           null,
                                                                                           ref testRunSettings,
                                                                                           ref isMissingSomething,
                                                                                           ref useParent,
                                                                                           dictionaryTestFolderIds);
                    }
                }
                else
                {
                    // A referenced folder that cannot be found marks the walk as incomplete. That
                    // also blocks the product step, so the ids stay as they were before the folder
                    // step.
                    isMissingSomething = true;
                }
            }

            // The product is the last level. It is reached only when every level before it
            // deferred, and its ids and settings are taken without any further parent check.
            if (useParent
             && !isMissingSomething
             && 0 < productId
             && FeederProductJob.Instance != null)
            {
                var feederProduct = FeederProductJob.Instance[productId];
                if (feederProduct != null)
                {
                    dictionarySyntheticLocationIds = feederProduct.DictionarySyntheticLocationIds;
                    testRunSettings = feederProduct;
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return dictionarySyntheticLocationIds;
        }

        /// <summary>
        ///     Gets the run-settings of a test
        /// </summary>
        public static bool GetTestRunSettings(int productId,
                                              int testFolderId,
                                              IFeederTest test,
                                              ref ITestRunSettings testRunSettings,
                                              ref bool isMissingSomething,
                                              ref bool useParent,
                                              Dictionary<int, bool> dictionaryTestFolderIds)
        {
            // Follows the same test/folder/product walk as GetDictionarySyntheticLocationIds but
            // only reports whether some level supplied settings. For example, if the test defers
            // and its folder is missing, isMissingSomething becomes true, the result is false and
            // testRunSettings is left as passed in.
            var isFound = false;
            if (test != null)
            {
                useParent = test.UtilizeScheduleSettingParent;
                if (!useParent)
                {
                    isFound = true;
                    testRunSettings = test;
                }
            }

            if (useParent
             && !isMissingSomething
             && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds)
             && FeederTestFolderJob.Instance != null)
            {
                var feederTestFolder = FeederTestFolderJob.Instance[testFolderId];
                if (feederTestFolder != null)
                {
                    useParent = feederTestFolder.UtilizeScheduleSettingParent;
                    if (!useParent)
                    {
                        isFound = true;
                        testRunSettings = feederTestFolder;
                    }
                    else if (0 < feederTestFolder.ParentId)
                    {
                        // The nested folder walk's answer replaces isFound. The product step below
                        // can still set it to true if the chain above ended while still deferring.
                        isFound = GetTestRunSettings(0,
                                                     feederTestFolder.ParentId,
                                                     null,
                                                     ref testRunSettings,
                                                     ref isMissingSomething,
                                                     ref useParent,
                                                     dictionaryTestFolderIds);
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            if (useParent
             && !isMissingSomething
             && 0 < productId
             && FeederProductJob.Instance != null)
            {
                var feederProduct = FeederProductJob.Instance[productId];
                if (feederProduct != null)
                {
                    isFound = true;
                    testRunSettings = feederProduct;
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return isFound;
        }

        /// <summary>
        ///     Gets the associated-advanced-settings for the test
        /// </summary>
        public static IAssociatedAdvancedSettingsLight GetAssociatedAdvancedSettings(int productId,
                                                                                     int testFolderId,
                                                                                     IFeederTest test,
                                                                                     ref bool isMissingSomething,
                                                                                     ref bool useParent,
                                                                                     Dictionary<int, bool> dictionaryTestFolderIds)
        {
            // Follows the same walk as the schedule-based resolvers but keys on
            // UtilizeAdvancedSettingParent, so advanced settings can come from a different level
            // than locations or run settings. Because the job instances are reached with
            // null-conditional access, a missing folder or product job counts as something missing
            // instead of skipping that step.
            IAssociatedAdvancedSettingsLight result = null;
            if (test != null)
            {
                useParent = test.UtilizeAdvancedSettingParent;
                if (!useParent)
                {
                    result = test;
                }
            }

            if (useParent
             && !isMissingSomething
             && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                var feederTestFolder = FeederTestFolderJob.Instance?[testFolderId];
                if (feederTestFolder != null)
                {
                    useParent = feederTestFolder.UtilizeAdvancedSettingParent;
                    if (!useParent)
                    {
                        result = feederTestFolder.AssociatedAdvancedSettings;
                    }
                    else if (0 < feederTestFolder.ParentId)
                    {
                        result = GetAssociatedAdvancedSettings(0,
                                                               feederTestFolder.ParentId,
                                                               null,
                                                               ref isMissingSomething,
                                                               ref useParent,
                                                               dictionaryTestFolderIds);
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            if (useParent
             && !isMissingSomething
             && 0 < productId)
            {
                var feederProduct = FeederProductJob.Instance?[productId];
                if (feederProduct != null)
                {
                    result = feederProduct.AssociatedAdvancedSettings;
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return result;
        }

        /// <summary>
        ///     Gets the timezone and schedules.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="testFolderId">The test folder identifier.</param>
        /// <param name="test">The test.</param>
        /// <param name="dictionaryTestFolderIds">The dictionary test folder ids.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="testSchedule">The test schedule.</param>
        /// <param name="maintenanceSchedule">The maintenance schedule.</param>
        public static void GetTimeZoneAndSchedules(int productId, int testFolderId, IFeederTest test, Dictionary<int, bool> dictionaryTestFolderIds, out FeederTimeZone timeZone, out FeederSchedule testSchedule, out FeederSchedule maintenanceSchedule)
        {
            // The test and maintenance schedule lookups each start from a clean state:
            // isMissingSomething false, the test's own schedule-parent flag and a cleared folder
            // dictionary. This is needed because GetSchedule updates these by reference, and
            // reusing them would carry the first lookup's end state into the second.
            var isMissingSomething = false;
            var useParent = test.UtilizeScheduleSettingParent;
            var useParentMaintenance = useParent;

            // The report division job is preferred over the plain division job. If neither exists,
            // the default time zone is used.
            var feederDivisionJob = (IFeederDivisionJob)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance;
            timeZone = feederDivisionJob != null ? feederDivisionJob.GetTimeZone(test.DivisionId) : FeederTimeZone.DefaultTimeZone;

            var feederScheduleJob = FeederScheduleJob.Instance;
            if (feederScheduleJob != null)
            {
                dictionaryTestFolderIds.Clear();
                testSchedule = feederScheduleJob.GetSchedule(productId, testFolderId, test.TestScheduleId, isTestSchedule: true, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);

                isMissingSomething = false;
                dictionaryTestFolderIds.Clear();
                maintenanceSchedule = feederScheduleJob.GetSchedule(productId,
                                                                    testFolderId,
                                                                    test.MaintenanceScheduleId,
                                                                    isTestSchedule: false,
                                                                    ref isMissingSomething,
                                                                    ref useParentMaintenance,
                                                                    dictionaryTestFolderIds);
            }
            else
            {
                // Without a schedule job both schedules are null, and ValidateSchedules treats
                // null schedules as imposing no restriction.
                testSchedule = null;
                maintenanceSchedule = null;
            }
        }

        /// <summary>
        ///     gets the associated-labels
        /// </summary>
        public static void GetAssociatedLabels<T>(ILogger log, IHawkDataContext context, List<T> tests, int maxItemsForFullScan) where T : FeederTestFlyweight
        {
            // Delegates the label lookup to FeederUtilityEF, tagged with the Test object type.
            FeederUtilityEF.GetAssociatedLabels(log, AvailableObjectType.Test, tests, context, maxItemsForFullScan);
        }

        public static bool IsValidRuntime(IFeederTest test, DateTime utcTimestamp)
        {
            // DateTime.MinValue on either bound means that side is open. The start is inclusive
            // and the end is exclusive: a timestamp equal to StartTime is valid, while one equal
            // to EndTime is not. With both bounds unset, every timestamp is valid.
            var startTimeUtc = test.StartTime;
            var endTimeUtc = test.EndTime;
            return (startTimeUtc <= utcTimestamp || startTimeUtc.Equals(DateTime.MinValue)) && (endTimeUtc > utcTimestamp || endTimeUtc.Equals(DateTime.MinValue));
        }

        /// <summary>
        ///     Evaluates the schedules.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="utcReportWindowTime">The utc report window time.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="testSchedule">The test schedule.</param>
        /// <param name="maintenanceSchedule">The maintanence schedule.</param>
        public static bool ValidateSchedules(IFeederTest test, DateTime utcReportWindowTime, FeederTimeZone timeZone, FeederSchedule testSchedule, FeederSchedule maintenanceSchedule)
        {
            // Schedules are evaluated in the division's local time. A run is valid only inside the
            // test's start/end range, when the test schedule is absent or ready, and when the
            // maintenance schedule is absent or not ready. An active maintenance window therefore
            // blocks the run. timeZone must be non-null.
            var localEvaluationTime = timeZone.ToLocalTime(utcReportWindowTime);
            var validated = IsValidRuntime(test, utcReportWindowTime) && ((testSchedule == null || testSchedule.IsReadyForRunning(localEvaluationTime)) && (maintenanceSchedule == null || !maintenanceSchedule.IsReadyForRunning(localEvaluationTime)));

            return validated;
        }

        /// <summary>
        ///     Determines whether [is active test] [the specified object type].
        /// </summary>
        /// <param name="feederTest">The feeder test.</param>
        /// <param name="feederDivision">The feeder division.</param>
        /// <param name="feederClient">The feeder client.</param>
        /// <returns>
        ///     <c>true</c> if [is active test] [the specified object type]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsActiveTest(IFeederTest feederTest, out FeederDivision feederDivision, out FeederClient feederClient)
        {
            // Checks activity down the chain test, product, division and, when the division sits
            // under a client, client. The out parameters are filled as far as the walk got, so
            // feederClient stays null for divisions that are not under a client. A missing job at
            // any step makes the result false.
            feederDivision = null;
            feederClient = null;
            var result = false;

            if (feederTest.IsActiveActual)
            {
                var feederProduct = FeederProductJob.Instance?[feederTest.ProductId];
                if (feederProduct?.IsActive == true)
                {
                    var feederDivisionJob = ((IFeederDivisionJob)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance);
                    feederDivision = feederDivisionJob?.GetDivision(feederProduct.DivisionId);
                    if (feederDivision?.IsActive ?? false)
                    {
                        if (feederDivision.IsParentClient)
                        {
                            var feederClientJob = FeederClientJob.Instance;
                            if (feederClientJob != null)
                            {
                                // For a division whose parent is a client, the division's ObjectId
                                // is used as the client key.
                                feederClient = feederClientJob[(int)feederDivision.ObjectId];
                                result = feederClient?.IsActive ?? false;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     Determines the expected-test-counts
        /// </summary>
        public static void DetermineExpectedTestCounts(IDictionary<long, IFeederTest> dictionary,
                                                       IDictionary<string, ReportSyntheticLocationMachineStatsAggData> dictionaryAggData,
                                                       List<ReportSyntheticLocationMachineStatsAggData> listAggDataNew,
                                                       DateTime minReportDateUtc,
                                                       DateTime maxReportDateUtc,
                                                       DateTime utcNow)
        {
            // A null dictionary produces no counts and no log entry.
            if (dictionary == null)
            {
                return;
            }

            var log = LoggerSingleton.Log;
            var loggerTimer = new LoggerTimer(log);
            long totalExpected = 0;
            // The iterator is consumed lazily, so each test's location resolution happens as its
            // tuples are reached.
            foreach (var expectedTestCount in GetExpectedTestCounts(dictionary,
                                                                    minReportDateUtc,
                                                                    maxReportDateUtc))
            {
                var test = expectedTestCount.FeederTest;
                var location = expectedTestCount.FeederSyntheticLocation;
                var monitorType = expectedTestCount.MonitorType;
                var countUniqueTestsExpected = expectedTestCount.CountExpected;

                // Zero counts are dropped before the timer counter or the aggregate rows are
                // touched, so they never create an aggregate entry.
                if (countUniqueTestsExpected == 0)
                {
                    continue;
                }

                loggerTimer.Counter++;
                totalExpected += countUniqueTestsExpected;

                var monitorTypeId = (byte)monitorType;
                var syntheticLocationId = location.Id;

                ReportSyntheticLocationMachineStatsAggData item = null;
                // Without an aggregate dictionary, item stays null. Only the totals and the log
                // line are then produced, and the estimate below is skipped as well.
                if (dictionaryAggData != null)
                {
                    // Rows are keyed by location and monitor type. A new row goes into both the
                    // dictionary and listAggDataNew so the caller can tell new rows from existing
                    // ones, which means listAggDataNew must be non-null whenever the dictionary
                    // is.
                    var key = ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(syntheticLocationId, monitorTypeId);
                    if (!dictionaryAggData.TryGetValue(key, out item))
                    {
                        item = new AlertReportSyntheticLocationMachineStatsAggData(syntheticLocationId, monitorTypeId);
                        listAggDataNew.Add(item);

                        dictionaryAggData.Add(key, item);
                    }

                    // CountUniqueTestsExpected rises by one per tuple with a nonzero count, while
                    // the estimate adds the run count itself. For example, 12 expected runs add 1
                    // and 12. Traceroute and Pathtrace tuples add 1 to the unique count but
                    // nothing to the estimate.
                    item.CountUniqueTestsExpected++;
                }

                if (item != null
                 && monitorType != AvailableMonitorType.Traceroute
                 && monitorType != AvailableMonitorType.Pathtrace)
                {
                    item.CountTestsExpectedEstimate += countUniqueTestsExpected;
                }
            }

            // A log line is written only when at least one tuple was counted. The suffix uses "n0"
            // formatting with the current culture, so 1234 shows as "1,234" under comma grouping.
            if (0 < loggerTimer.Counter)
            {
                if (0 < totalExpected)
                {
                    loggerTimer.Suffix = string.Format("expected_total={0:n0}", totalExpected);
                }

                loggerTimer.Stop();
            }
        }

        public static IEnumerable<(T FeederTest, FeederSyntheticLocation FeederSyntheticLocation, AvailableMonitorType MonitorType, short CountExpected)> GetExpectedTestCounts<T>(IDictionary<long, T> dictionary,
                                                                                                                                                                                     DateTime minReportDateUtc,
                                                                                                                                                                                     DateTime maxReportDateUtc) where T : IFeederTest
        {
            // Yields one tuple per targeted monitor type and eligible location of every test that
            // passes the filters, including tuples whose count is zero. One folder dictionary is
            // reused for all tests, which works because GetTargetedSyntheticLocations and
            // GetTimeZoneAndSchedules clear it before each walk.
            var dictionaryTestFolderIds = new Dictionary<int, bool>();
            var monitorTypesForCounting = SyntheticUtility.MonitorTypesForScheduling;
            var countOfMonitorTypesForCounting = monitorTypesForCounting.Length;
            foreach (var kp in dictionary)
            {
                ITestRunSettings testRunSettings = null;
                var feederTest = kp.Value;

                /*lets skip doing this for bgp; because we would most likely end up in a time-out*/
                var monitorTypeBitFlags1 = feederTest.MonitorTypeBitFlags;
                if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp, monitorTypeBitFlags1)
                 || SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnyWebPageTest, monitorTypeBitFlags1))
                {
                    continue;
                }

                // Tests whose product, division or client is inactive are dropped before any
                // window or location work.
                var isActive = IsActiveTest(feederTest, out var feederDivision, out var feederClient);
                if (!isActive)
                {
                    continue;
                }

                var minReportDateByTestUtc = minReportDateUtc;
                var maxReportDateByTestUtc = maxReportDateUtc;
                // ChangeDate acts as the moment the test's state took effect. For a window of
                // 00:00 to 06:00, an active test changed at 02:00 is counted from 02:00 to 06:00,
                // while an inactive test changed at 02:00 is counted from 00:00 to 02:00. An
                // active test changed after the window, or an inactive one changed before it, is
                // skipped.
                if (feederTest.IsActive)
                {
                    if (feederTest.ChangeDate > maxReportDateUtc)
                    {
                        continue;
                    }

                    if (feederTest.ChangeDate > minReportDateUtc)
                    {
                        minReportDateByTestUtc = feederTest.ChangeDate;
                    }
                }
                else
                {
                    if (feederTest.ChangeDate < minReportDateUtc)
                    {
                        continue;
                    }

                    if (feederTest.ChangeDate < maxReportDateUtc)
                    {
                        maxReportDateByTestUtc = feederTest.ChangeDate;
                    }
                }

                var productId = feederTest.ProductId;
                var testFolderId = feederTest.TestFolderId;
                var isMonitorTypeTransaction = feederTest.TestType == AvailableTestType.Transaction;
                var isMonitorTypeNodeToNode = feederTest.TestType == AvailableTestType.NodeToNode;

                // The monitor-type check against client and division applies only when the global
                // ApplyClientSettingsForMonitorTypes flag is on. Because it runs before location
                // resolution, disabled tests never reach that step.
                if (SyntheticNodeTest.ApplyClientSettingsForMonitorTypes)
                {
                    if (!ScheduleServerFeederTestJob.IsMonitorTypeEnabledOnDivisionAndClient(feederClient, feederDivision, feederTest.MonitorTypeBitFlags))
                    {
                        continue;
                    }
                }

                var dictionarySyntheticLocationIds = GetTargetedSyntheticLocations(productId,
                                                                                   testFolderId,
                                                                                   feederTest,
                                                                                   ref testRunSettings,
                                                                                   dictionaryTestFolderIds,
                                                                                   feederDivision);

                // This check needs testRunSettings, which GetTargetedSyntheticLocations fills, so
                // it must come after that call. A test without resolved settings is checked with
                // network type 0.
                if (SyntheticNodeTest.ApplyClientSettingsForNetworkTypes)
                {
                    if (!ScheduleServerFeederTestJob.IsNetworkTypeEnabledOnDivisionAndClient(feederClient, feederDivision, testRunSettings?.SyntheticNetworkTypeId ?? 0))
                    {
                        continue;
                    }
                }

                var countOfDictionarySyntheticLocationIds = dictionarySyntheticLocationIds?.Count ?? 0;
                if (countOfDictionarySyntheticLocationIds == 0)
                {
                    continue;
                }

                var countOfDictionarySyntheticLocationIdsNodes = 0;
                if (isMonitorTypeNodeToNode)
                {
                    // Node-to-node needs at least two locations after GetNodeToNodeLocations, and
                    // at least one of them must not be public-and-not-in-cloud. The public count
                    // is kept for the multiplier at the end of the location loop. Note that
                    // countOfDictionarySyntheticLocationIds still holds the count from before this
                    // filtering, and the round-robin and spread calculations use it.
                    dictionarySyntheticLocationIds = ScheduleServerFeederTest.GetNodeToNodeLocations(dictionarySyntheticLocationIds);
                    if (dictionarySyntheticLocationIds.Count <= 1)
                    {
                        continue;
                    }

                    countOfDictionarySyntheticLocationIdsNodes = dictionarySyntheticLocationIds.Values.Where(n => n.IsPublicAndNotInCloud)
                                                                                               .Count();
                    if (dictionarySyntheticLocationIds.Count <= countOfDictionarySyntheticLocationIdsNodes)
                    {
                        continue;
                    }
                }

                // Defaults for when no level supplied settings: no round robin, no cross-level
                // flags, per-location round-robin type and zero run-minute flags.
                byte roundRobinAmount = 0;
                var crossLevelTestBitFlags = 0;
                var roundRobinType = AvailableRoundRobinType.SyntheticLocation;
                long runMinuteBitFlags = 0;

                if (testRunSettings != null)
                {
                    roundRobinAmount = testRunSettings.RoundRobinAmount;
                    crossLevelTestBitFlags = testRunSettings.CrossLevelTestBitFlags;
                    roundRobinType = testRunSettings.RoundRobinType;
                    runMinuteBitFlags = testRunSettings.RunMinuteBitFlags;
                }

                // Round robin is enabled only when the amount lies strictly between 0 and the
                // location count. For example, 3 of 5 locations enables it, while 5 of 5 disables
                // it and resets the amount to 0.
                var roundRobinEnabled = 0 < roundRobinAmount && roundRobinAmount < countOfDictionarySyntheticLocationIds;
                if (!roundRobinEnabled)
                {
                    /*
                         * there is no point to use 'roundRobinAmount' for evaluation, if it is bigger or equal
                         * to the # of synthetic-locations, as all nodes will be targeted in every 'roundRobinInterval'
                         */
                    roundRobinAmount = 0;
                }

                // The run period comes from the flags as a RunMinutes value converted to
                // milliseconds. For example, a value of 5 gives 5 ×
                // DateTimeUtility.TOTAL_MILLISECONDS_MINUTE. Only a concrete FeederTest can adjust
                // it for bulk URLs; any other implementation keeps the converted period.
                var runMinutes = FeederTestFlyweight.GetRunMinutes(runMinuteBitFlags);
                var runMilliSecs = ConvertToRunMSec(runMinutes);
                runMilliSecs = (feederTest as FeederTest)?.GetRunFrequencyByBulkUrl(runMilliSecs) ?? runMilliSecs;

                var testId = feederTest.Id;

                double additionalSecondsSpreadFactor = 0;

                var additionalMonitorTypesOnly = SyntheticUtility.HasMonitorTypeAdditionalMonitorTypeOnly(feederTest.MonitorTypeBitFlags);

                /*
                     * Utilize 'cross-level' flag, to determine if additional buffer needs to be applied,
                     * for node, beginning and ending, 'node-to-node-with-level2-backbone' scenarios
                     *
                     * NOTE: This may also need to get applied for synthetic(non round-robin),
                     * level3 and transactions if something feels off
                     */
                var isCrossLevelFlagForNodes = FeederTest.HasCrossLevelTestFlag(crossLevelTestBitFlags, AvailableCrossLevelTestFlag.Enabled);
                // Per-location round robin uses one count dictionary for all locations. City or
                // ISP round robin builds dictionaries grouped by city or ISP id, and the group for
                // each location is looked up inside the location loop.
                IDictionary<short, int> dictionaryLocations = null;
                IDictionary<int, IDictionary<short, int>> dictionaryLocationsCityIsp = null;

                IDictionary<short, int> dictionarySyntheticLocationsCounts = null;
                if (roundRobinType == AvailableRoundRobinType.SyntheticLocation)
                {
                    dictionaryLocations = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobin(dictionarySyntheticLocationIds);
                    dictionarySyntheticLocationsCounts = dictionaryLocations;

                    // The spread factor is computed only when there are at least two locations. It
                    // is based on the location count when round robin is off, or on the
                    // round-robin amount when that amount exceeds 1. It stays 0 otherwise.
                    if (1 < countOfDictionarySyntheticLocationIds)
                    {
                        if (!roundRobinEnabled)
                        {
                            additionalSecondsSpreadFactor = FeederTest.GetAdditionalSecondsSpreadFactor(runMilliSecs, countOfDictionarySyntheticLocationIds);
                        }
                        else if (1 < roundRobinAmount)
                        {
                            additionalSecondsSpreadFactor = FeederTest.GetAdditionalSecondsSpreadFactor(runMilliSecs, roundRobinAmount);
                        }
                    }
                }
                else
                {
                    dictionaryLocationsCityIsp = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobinCityOrIsp(dictionarySyntheticLocationIds,
                                                                                                                                    roundRobinType);
                }

                // The time zone and schedules are resolved once per test and reused for every
                // monitor type, location and run date.
                GetTimeZoneAndSchedules(productId, testFolderId, feederTest, dictionaryTestFolderIds, out var timeZone, out var testSchedule, out var maintenanceSchedule);
                for (var i = 0; i < countOfMonitorTypesForCounting; i++)
                {
                    var monitorType = monitorTypesForCounting[i];
                    var monitorTypeId = (byte)monitorType;
                    var isMonitorTypeTargeted = feederTest.IsMonitorTypeTargeted(monitorTypeId);
                    // A monitor type is counted only if the test targets it. Additional monitor
                    // types are counted only when the test targets nothing but additional types.
                    // For example, a test targeting one base type and one additional type yields
                    // tuples for the base type only.
                    if (!isMonitorTypeTargeted || !(!SyntheticUtility.IsSyntheticAdditionalMonitorType(monitorType) | additionalMonitorTypesOnly))
                    {
                        continue;
                    }

                    foreach (var kp2 in dictionarySyntheticLocationIds)
                    {
                        var locationId = kp2.Key;
                        var location = kp2.Value;

                        // Ineligible locations are skipped without yielding anything: null,
                        // outside the division, not allowed to schedule, paused or not targeting
                        // this monitor type. Zero-count tuples therefore come only from eligible
                        // locations.
                        if (location == null
                         || !location.VerifyObjectIds(feederDivision)
                         || !location.IsAllowedSchedule
                         || location.IsPaused
                         || !location.IsTargetingMonitorType(monitorTypeId))
                        {
                            continue;
                        }

                        // For city or ISP round robin, the count dictionary switches to the group
                        // sharing this location's ISP or city id. An unknown group leaves it
                        // without a count dictionary.
                        if (roundRobinEnabled
                         && roundRobinType != AvailableRoundRobinType.SyntheticLocation)
                        {
                            int key;
                            if (roundRobinType == AvailableRoundRobinType.InternetServiceProvider)
                            {
                                key = location.InternetServiceProviderId;
                            }
                            else
                            {
                                key = location.GeographyCityId;
                            }

                            if (dictionaryLocationsCityIsp != null)
                            {
                                dictionaryLocationsCityIsp.TryGetValue(key, out dictionarySyntheticLocationsCounts);
                            }
                            else
                            {
                                dictionarySyntheticLocationsCounts = null;
                            }
                        }

                        double spreadSeconds = 0;

                        short countExpected = 0;
                        int? additionalCount = null;
                        // The first run date is aligned with the start of the test's window for
                        // the given period and flags. The loop then steps by one period until it
                        // passes the end of the window.
                        FeederTest.DetermineReportWindowAgainstRunMSecs(minReportDateByTestUtc, runMilliSecs, runMinuteBitFlags, out var runDate, isMonitorTypeTransaction);

                        while (runDate <= maxReportDateByTestUtc)
                        {
                            // Runs that fall outside the schedule are not counted, but the loop
                            // still advances by a full period.
                            if (!ValidateSchedules(feederTest, runDate, timeZone, testSchedule, maintenanceSchedule))
                            {
                                runDate = runDate.AddMilliseconds(runMilliSecs);
                                continue;
                            }

                            var runDateCheck = runDate;

                            // With round robin on, a location is targeted only in some intervals.
                            // Non-targeted runs are marked with DateTime.MinValue so they skip
                            // counting. For city or ISP groups the spread factor is recomputed
                            // from the smaller of the amount and the group size; for example, an
                            // amount of 3 with a group of 2 uses 2.
                            if (roundRobinEnabled)
                            {
                                var dayTimeRoundRobinInterval = FeederTest.GetRoundRobinIntervals(runDateCheck, runMilliSecs, runMinuteBitFlags, isMonitorTypeTransaction);
                                var isTargeted = FeederTest.IsTargetingSyntheticLocationByRoundRobin(dayTimeRoundRobinInterval,
                                                                                                     locationId,
                                                                                                     testId,
                                                                                                     roundRobinAmount,
                                                                                                     dictionarySyntheticLocationsCounts,
                                                                                                     ref additionalCount);

                                if (!isTargeted)
                                {
                                    runDateCheck = DateTime.MinValue;
                                }
                                else if (roundRobinType != AvailableRoundRobinType.SyntheticLocation)
                                {
                                    additionalSecondsSpreadFactor = 0;
                                    if (1 < roundRobinAmount)
                                    {
                                        additionalSecondsSpreadFactor = FeederTest.GetAdditionalSecondsSpreadFactor(runMilliSecs, Math.Min(roundRobinAmount, dictionarySyntheticLocationsCounts.Count));
                                    }
                                }
                            }

                            if (!runDateCheck.Equals(DateTime.MinValue))
                            {
                                // Derives the time at which the report expects this run, from the
                                // aligned date, period, test id, cross-level flag and round-robin
                                // amount.
                                var runDateReport = FeederTest.GetNextExpectedRunTime(runDateCheck, runMilliSecs, testId, isCrossLevelFlagForNodes, roundRobinAmount, isMonitorTypeTransaction);

                                if (isCrossLevelFlagForNodes
                                 && 0 < additionalSecondsSpreadFactor)
                                {
                                    /*
                                        * NOTE: add additional spread, for end-of-interval 'beginning-node' scenarios;
                                        * this will be used to incorporate a 2nd spread; because a nodes start-times
                                        * is dependent on the round-robin-interval start-time,
                                        * such that; round-robin-interval start-time + spread-time + spread-to-other-location's-beginning-nodes
                                        */
                                    var spreadSecondsSpreadApplied = 0;
                                    // The multiplier is additionalCount from round-robin targeting
                                    // when it is set, or otherwise this location's positive entry
                                    // in the count dictionary. For example, a factor of 1.5 with a
                                    // count of 4 shifts the time by 6 seconds. If re-aligning the
                                    // shifted time lands after runDateCheck, the shift crossed
                                    // into the next period and is pulled back by one period's
                                    // minutes.
                                    if (additionalCount.HasValue
                                     || dictionarySyntheticLocationsCounts != null
                                     && dictionarySyntheticLocationsCounts.TryGetValue(locationId, out spreadSecondsSpreadApplied)
                                     && 0 < spreadSecondsSpreadApplied)
                                    {
                                        spreadSeconds = additionalSecondsSpreadFactor * (additionalCount ?? spreadSecondsSpreadApplied);
                                        runDateReport = runDateReport.AddSeconds(spreadSeconds);

                                        /*verify*/
                                        FeederTest.DetermineReportWindowAgainstRunMSecs(runDateReport, runMilliSecs, runMinuteBitFlags, out var runDateTemp, isMonitorTypeTransaction);
                                        if (runDateTemp > runDateCheck)
                                        {
                                            runDateReport = runDateReport.AddMinutes(-(int)runMinutes);
                                        }
                                    }
                                }

                                /*verify*/
                                if (minReportDateByTestUtc <= runDateReport && runDateReport <= maxReportDateByTestUtc)
                                {
                                    countExpected++;
                                }
                            }

                            runDate = runDate.AddMilliseconds(runMilliSecs);
                        }

                        // Each node-to-node run fans out to the other locations. With 5 locations
                        // of which 2 are public and not in the cloud, a non-public location with 3
                        // runs counts 3 × 4 = 12, while a public one counts 3 × 3 = 9.
                        if (isMonitorTypeNodeToNode && 0 < countExpected)
                        {
                            if (!location.IsPublicAndNotInCloud)
                            {
                                countExpected = (short)(countExpected * (dictionarySyntheticLocationIds.Count - 1));
                            }
                            else
                            {
                                countExpected = (short)(countExpected * (dictionarySyntheticLocationIds.Count - countOfDictionarySyntheticLocationIdsNodes));
                            }
                        }

                        // Zero counts are yielded too. DetermineExpectedTestCounts discards them.
                        yield return new ValueTuple<T, FeederSyntheticLocation, AvailableMonitorType, short>(feederTest, location, monitorType, countExpected);
                    }
                }
            }
        }

        /// <summary>
        /// Integer division truncates, so 90,000 ms at 60,000 ms per minute becomes 1 minute, and a
        /// 30-second period becomes 0.
        /// </summary>
        public static RunMinutes ConvertToRunMinutes(long runMSecs) => (RunMinutes)(int)(runMSecs / DateTimeUtility.TOTAL_MILLISECONDS_MINUTE);

        public static long ConvertToRunMSec(RunMinutes runMinutes) => (int)runMinutes * DateTimeUtility.TOTAL_MILLISECONDS_MINUTE;

        /// <summary>
        /// Follows the same test/folder/product walk as GetDictionarySyntheticLocationIds, but
        /// returns the location-group id list. The result is null when no level supplies one.
        /// </summary>
        protected static IList<int> GetListSyntheticLocationGroupIds(int productId,
                                                                     int testFolderId,
                                                                     IFeederTest test,
                                                                     ref bool isMissingSomething,
                                                                     ref bool useParent,
                                                                     Dictionary<int, bool> dictionaryTestFolderIds)
        {
            IList<int> syntheticLocationGroupIds = null;
            if (test != null)
            {
                useParent = test.UtilizeScheduleSettingParent;
                if (!useParent)
                {
                    syntheticLocationGroupIds = test.ListSyntheticLocationGroupIds;
                }
            }

            if (useParent
             && !isMissingSomething
             && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds)
             && FeederTestFolderJob.Instance != null)
            {
                var feederTestFolder = FeederTestFolderJob.Instance[testFolderId];
                if (feederTestFolder != null)
                {
                    useParent = feederTestFolder.UtilizeScheduleSettingParent;
                    if (!useParent)
                    {
                        syntheticLocationGroupIds = feederTestFolder.ListSyntheticLocationGroupIds;
                    }
                    else if (0 < feederTestFolder.ParentId)
                    {
                        syntheticLocationGroupIds = GetListSyntheticLocationGroupIds(0,
                                                                                     feederTestFolder.ParentId,
                                                                                     null,
                                                                                     ref isMissingSomething,
                                                                                     ref useParent,
                                                                                     dictionaryTestFolderIds);
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            if (useParent
             && !isMissingSomething
             && 0 < productId
             && FeederProductJob.Instance != null)
            {
                var feederProduct = FeederProductJob.Instance[productId];
                if (feederProduct != null)
                {
                    syntheticLocationGroupIds = feederProduct.ListSyntheticLocationGroupIds;
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return syntheticLocationGroupIds;
        }

        private static IDictionary<short, bool> RemoveBackboneNodesForNodeToNode(FeederDivision feederDivision,
                                                                                 IDictionary<short, bool> dictionarySyntheticLocationIds)
        {
            // A null or empty input is returned unchanged, without any division lookup.
            if (dictionarySyntheticLocationIds == null
             || dictionarySyntheticLocationIds.Count == 0)
            {
                return dictionarySyntheticLocationIds;
            }

            var isPublicLevel3Enabled = false;
            // Enterprise divisions always keep public nodes. Client divisions keep them only when
            // the client's IsNodeToNodePublicEnabled is set. Any other object type, or a missing
            // division, falls through to removal.
            if (feederDivision != null)
            {
                switch ((AvailableObjectType)feederDivision.ObjectTypeId)
                {
                    case AvailableObjectType.Enterprise:
                        isPublicLevel3Enabled = true;
                        break;
                    case AvailableObjectType.Client:
                        var client = FeederClientJob.Instance?[(int)feederDivision.ObjectId];
                        isPublicLevel3Enabled = client?.IsNodeToNodePublicEnabled ?? false;
                        break;
                }
            }

            if (isPublicLevel3Enabled)
            {
                return dictionarySyntheticLocationIds;
            }

            // The removal happens on a copy, so the loop can iterate the original while removing
            // from it and the caller's dictionary is left untouched. Locations with
            // SyntheticNetworkTypeId 0 are removed, while ids that Find cannot resolve are kept.
            var dictionary = new Dictionary<short, bool>(dictionarySyntheticLocationIds);
            foreach (var kp in dictionarySyntheticLocationIds)
            {
                var feederSyntheticLocation = FeederSyntheticLocationJob.Find(kp.Key);
                if (feederSyntheticLocation != null
                 && feederSyntheticLocation.SyntheticNetworkTypeId == 0)
                {
                    dictionary.Remove(kp.Key);
                }
            }

            return dictionary;
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // The staged statics are copied in before base.Initialize so the base class starts
            // with them. The three dates are normalized by ChangeDateLimits.Validate, and the
            // normalized value replaces the static as well.
            MaxCachedMetrics = _maxCachedMetricsStatic;
            _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

            LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
            LastFullFeedUtc = _lastFullFeedUtcStatic;
            MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;

            base.Initialize();
        }

        /// <summary>
        ///     Creates the header.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader() => new DeltaFullFeederFileHeader((byte)FeederJobDataVersion.TestFlyweight);

        /// <summary>
        ///     Does the work for reading process.
        /// </summary>
        protected override bool DoWorkReading()
        {
            /*reset this to later localize the maximum value*/
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;

            // The value read before the base load is the starting maximum, so it can only rise.
            // For example, if it is 10:00 and the newest loaded entry changed at 10:05, it becomes
            // 10:05; if every entry is older, it stays at 10:00.
            var result = base.DoWorkReading();

            lock (_lockDictionary)
            {
                // The scan holds _lockDictionary so the cache cannot change while its change dates
                // are read.
                if (0 < CountDictionary)
                {
                    foreach (var kp in _dictionary)
                    {
                        var feederTest = kp.Value;
                        var changeDate = feederTest.ChangeDate;
                        if (changeDate > maxChangeDatePrevUtc)
                        {
                            maxChangeDatePrevUtc = changeDate;
                        }
                    }
                }
            }

            /*
                * finally, update this local value
                * -- NOTE: This is placed at the end, to ensure that we don't track 'maxChangeDatePrevUtc' LOCALLY, while
                * another thread isGetting the feeder-job's 'MaxChangeDatePrevUtc' value to use with DELTA-bound queries
                * -- NOTE: we don't need to use a lock here
                */
            MaxChangeDatePrevUtc = maxChangeDatePrevUtc;

            return result;
        }

        /// <summary>
        ///     Does the work for writing process.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            /*cross-level needs to be loaded before 'Test', so we don't need a transaction*/
            if (!MachineJobUtility.ValidateFeederJob(this))
            {
                // When MachineJobUtility.ValidateFeederJob rejects this job, no query runs and the
                // write reports failure.
                return false;
            }

            return base.DoWorkWriting();
        }

        /// <summary>
        ///     Does work for writing query.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var log = Log;
            var loggerTimer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            FeederTestFlyweight entry;
            var connection = Connection;
            // One EF context serves both the test query and, for delta feeds, the deleted-object
            // lookup's connection.
            var context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);

            var data = context.Test;
            IQueryable<Test> list = null;

            // The feed start time serves as the upper reference for the query window and as the
            // cap on the stored change date.
            var utcCurrentFeedTime = loggerTimer.UtcStartTime;
            var utcQueryEnd = utcCurrentFeedTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec); /*NOTE: in case we missed some data, due to previous query ending too soon*/
            var maxChangeDateFromQuery = DateTime.MinValue;

            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var tempMinChangeDateForIsDeleted = DateTime.MinValue;
            List<long> listMostRecentDeletedObjects = null;
            var isNewDataFound = false;
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec); /*NOTE: in case we missed some data, due to previous query ending too soon*/
            // A delta feed reads rows changed in [previous maximum minus the backward buffer,
            // start plus the future buffer), so rows near the last boundary are read again. A full
            // feed reads every row with StatusTypeId 0, whatever its change date.
            if (isDelta)
            {
                list = data.Where(x => x.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && x.ChangeDate < utcQueryEnd);
            }
            else
            {
                list = data.Where(x => x.StatusTypeId == 0);
            }

            // Enumerating the query executes it. Each row becomes a flyweight, and the newest
            // change date seen is tracked.
            foreach (var item in list)
            {
                if (isDelta)
                {
                    isNewDataFound = true;
                }

                entry = new FeederTestFlyweight(item);
                Add(entry);

                if (item.ChangeDate > maxChangeDateFromQuery)
                {
                    maxChangeDateFromQuery = item.ChangeDate;
                }
            }

            if (isDelta)
            {
                // Deleted test ids for the same delta window come from the change log. They are
                // added as flyweights built from the id alone.
                listMostRecentDeletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Test, connection, log, ref tempMinChangeDateForIsDeleted, true);
                if (listMostRecentDeletedObjects != null)
                {
                    foreach (var key in listMostRecentDeletedObjects)
                    {
                        entry = new FeederTestFlyweight(key);
                        Add(entry);
                    }
                }
            }

            // Bookkeeping happens only when the list holds entries and, for a delta feed, at least
            // one changed row came from the test query, so deletions alone never advance the
            // stored change date. The stored date is capped at the feed start: a feed started at
            // 12:00 with a newest row at 12:00:30 stores 12:00.
            if (0 < CountList
             && (!isDelta || isNewDataFound))
            {
                if (!maxChangeDateFromQuery.Equals(DateTime.MinValue))
                {
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcCurrentFeedTime, maxChangeDateFromQuery));
                }

                UpdateLastFeedUtc(isDelta);
                loggerTimer.Counter = CountList;
            }

            loggerTimer.Stop();
        }

        /// <summary>
        ///     Gets the ChangeDate.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override DateTime GetChangeDate(FeederTestFlyweight value) => value.ChangeDate;

        /// <summary>
        ///     Gets the monitor item.
        /// </summary>
        /// <param name="id">The id.</param>
        protected override object GetMonitorItem(long id) => this[id];

        /// <summary>
        ///     Creates the additional table records for search. This is done when the 'Search' link is clicked
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            // Adds three numeric search inputs whose keys match the ones parsed in
            // GetCustomMonitorResults. Returning null means no extra markup is added.
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.NumericInteger));
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterTestFolderId, "Folder-ID", MonitorParameter.DataType.NumericInteger));
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterProductId, "Product-ID", MonitorParameter.DataType.NumericInteger));

            return null;
        }

        /// <summary>
        ///     Gets the custom monitor results to process instead of the default GetMonitorItem
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="listItems">The list items.</param>
        /// <param name="extraTitleInfo">The extra title information.</param>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederTestFlyweight> listItems, ref string extraTitleInfo)
        {
            var objectId = 0;
            var productId = 0;
            var testFolderId = 0;
            // A missing or non-numeric value leaves the id at 0, because TryParse yields 0 on
            // failure. 0 means that filter is ignored, and the non-zero filters are combined with
            // AND.
            if (parameters.TryGetValue(MonitorParameterDivisionId, out var v))
            {
                int.TryParse(v, out objectId);
            }

            if (parameters.TryGetValue(MonitorParameterProductId, out v))
            {
                int.TryParse(v, out productId);
            }

            if (parameters.TryGetValue(MonitorParameterTestFolderId, out v))
            {
                int.TryParse(v, out testFolderId);
            }

            if (0 < objectId
             || 0 < productId
             || 0 < testFolderId)
            {
                FeederTestFlyweight item;

                // The title gets ":" before the first filter only when it is empty, and "|" before
                // every later one. For example, an empty title with division 4 and folder 9
                // becomes ":division=4|folder=9".
                var sb = new StringBuilder();
                sb.AppendFormat(extraTitleInfo ?? string.Empty);
                if (0 < objectId)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}division={1}", 0 < sb.Length ? "|" : ":", objectId);
                }

                if (0 < productId)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}product={1}", 0 < sb.Length ? "|" : ":", productId);
                }

                if (0 < testFolderId)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}folder={1}", 0 < sb.Length ? "|" : ":", testFolderId);
                }

                extraTitleInfo = sb.ToString();

                if (listItems == null)
                {
                    listItems = new List<FeederTestFlyweight>();
                }

                var count = listItems.Count;
                // An empty list is filled by scanning the whole cache under its lock. A non-empty
                // list is filtered in place, and the index and count are decremented after each
                // RemoveAt so no item is skipped.
                if (count == 0)
                {
                    lock (_lockDictionary)
                    {
                        foreach (var kp in _dictionary)
                        {
                            item = kp.Value;
                            if ((objectId == 0 || objectId == item.DivisionId)
                             && (productId == 0 || productId == item.ProductId)
                             && (testFolderId == 0 || testFolderId == item.TestFolderId))
                            {
                                listItems.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < count; i++)
                    {
                        item = listItems[i];
                        if ((objectId != 0 && objectId != item.DivisionId)
                         || (productId != 0 && productId != item.ProductId)
                         || (testFolderId != 0 && testFolderId != item.TestFolderId))
                        {
                            listItems.RemoveAt(i--);
                            count--;
                        }
                    }
                }
            }
        }

        #endregion

        #region Helper Methodss'

        private void UpdateLastFeedUtc(bool isDelta)
        {
            // Writes the feed time into the delta or full parameter, so the last-run time is kept
            // in the same container that AddParameters read at startup.
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates both the live value used by the next delta query and the stored parameter,
            // so a restart resumes from the same point.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion
    }
}
