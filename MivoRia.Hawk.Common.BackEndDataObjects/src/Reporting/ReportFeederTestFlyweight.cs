namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Report flyweight for a <c>feeder test</c> where <c>is_active</c> = 1.
    /// </summary>
    [DataContract]
    public class ReportFeederTestFlyweight : FeederTestFlyweight, IEquatable<ReportFeederTestFlyweight>, IComparable<ReportFeederTestFlyweight>, IFeederTest
    {
        private const string ClassName = "ReportFeederTestFlyweight";

        /// <summary>
        /// The version check key used by comparison unit tests.
        /// </summary>
        public const string RandomizeVersionReportKey = "ReportFeederTestFlyweight.Version";

        /// <summary>
        /// The additional alert group id key used by comparison unit tests.
        /// </summary>
        public const string RandomizeAdditionalAlertGroupIdKey = "ReportFeederTestFlyweight.AdditionalAlertGroupId";

        /// <summary>
        /// The benchmark index identifiers key used by comparison unit tests.
        /// </summary>
        public const string RandomizeBenchmarkIndexesKey = "ReportFeederTestFlyweight.BenchmarkIndexes";

        /// <summary>
        /// The continuous test frequency in milliseconds key used by comparison unit tests.
        /// </summary>
        public const string RandomizeContinuousFrequencyMSecKey = "ReportFeederTestFlyweight.ContinuousFrequencyMSec";

        /// <summary>
        /// The count additional alert group identifiers key used by comparison unit tests.
        /// </summary>
        public const string RandomizeCountAdditionalAlertGroupIdsKey = "ReportFeederTestFlyweight.CountAdditionalAlertGroupIds";

        /// <summary>
        /// The count benchmark index identifiers key used by comparison unit tests.
        /// </summary>
        public const string RandomizeCountBenchmarkIndexesKey = "ReportFeederTestFlyweight.CountBenchmarkIndexes";

        /// <summary>
        /// The count synthetic location group identifiers key used by comparison unit tests.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public const string RandomizeCountSyntheticLocationGroupIdsKey = "ReportFeederTestFlyweight.CountSyntheticLocationGroupIds";

        /// <summary>
        /// The count synthetic location identifiers key used by comparison unit tests.
        /// </summary>
        public const string RandomizeCountSyntheticLocationIdsKey = "ReportFeederTestFlyweight.CountSyntheticLocationIds";

        /// <summary>
        /// The cross-level test bit flags key used by comparison unit tests.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public const string RandomizeCrossLevelTestBitFlagsKey = "ReportFeederTestFlyweight.CrossLevelTestBitFlags";

        /// <summary>
        /// The display test type identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeDisplayTestTypeKey = "ReportFeederTestFlyweight.DisplayTestType";

        /// <summary>
        /// The emulated plus user-agent test type identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = "ReportFeederTestFlyweight.EmulatedPlusUserAgentTypeId";

        /// <summary>
        /// The end time key used by comparison unit tests.
        /// </summary>
        public const string RandomizeEndTimeKey = "ReportFeederTestFlyweight.EndTime";

        /// <summary>
        /// The maintenance identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeMaintenanceScheduleIdKey = "ReportFeederTestFlyweight.MaintenanceScheduleId";

        /// <summary>
        /// The maximum step run-time seconds override key used by comparison unit tests.
        /// </summary>
        public const string RandomizeMaxStepRuntimeSecOverrideKey = "ReportFeederTestFlyweight.MaxStepRuntimeSecOverride";

        /// <summary>
        /// The round robin amount key used by comparison unit tests.
        /// </summary>
        public const string RandomizeRoundRobinAmountKey = "ReportFeederTestFlyweight.RoundRobinAmount";

        /// <summary>
        /// The round robin type key used by comparison unit tests.
        /// </summary>
        public const string RandomizeRoundRobinTypeKey = "ReportFeederTestFlyweight.RoundRobinType";

        /// <summary>
        /// The run minute bit flags key used by comparison unit tests.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public const string RandomizeRunMinuteBitFlagsKey = "ReportFeederTestFlyweight.RunMinuteBitFlags";

        /// <summary>
        /// The start time key used by comparison unit tests.
        /// </summary>
        public const string RandomizeStartTimeKey = "ReportFeederTestFlyweight.StartTime";

        /// <summary>
        /// The synthetic location groups identifiers key used by comparison unit tests.
        /// </summary>
        public const string RandomizeSyntheticLocationGroupIdsKey = "ReportFeederTestFlyweight.SyntheticLocationGroupIds";

        /// <summary>
        /// The synthetic locations identifiers key used by comparison unit tests.
        /// </summary>
        public const string RandomizeSyntheticLocationIdsKey = "ReportFeederTestFlyweight.SyntheticLocationIds";

        /// <summary>
        /// The test bit flags key used by comparison unit tests.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public const string RandomizeTestBitFlagsKey = "ReportFeederTestFlyweight.TestBitFlags";

        /// <summary>
        /// The test schedule identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeTestScheduleIdKey = "ReportFeederTestFlyweight.TestScheduleId";

        /// <summary>
        /// The test type identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeTestTypeIdKey = "ReportFeederTestFlyweight.TestTypeId";

        /// <summary>
        /// The URL key used by comparison unit tests.
        /// </summary>
        public const string RandomizeUrlKey = "ReportFeederTestFlyweight.Url";

        /// <summary>
        /// The utilize advanced setting type identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeUtilizeAdvancedSettingTypeIdKey = "ReportFeederTestFlyweight.UtilizeAdvancedSettingTypeId";

        /// <summary>
        /// The utilize schedule setting type identifier key used by comparison unit tests.
        /// </summary>
        public const string RandomizeUtilizeScheduleSettingTypeIdKey = "ReportFeederTestFlyweight.UtilizeScheduleSettingTypeId";

        /// <summary>
        /// Report version 15
        /// Version 15 was last changed on 2022/12/15.
        /// Adding testMultiStep.heartbeatOverrideFrequencyMSec as continuousFrequencyMSec.
        /// </summary>
        public const byte CurrentVersionValueReport = 15;

        private static readonly RandomizeParameter RandomizeVersionReport = new RandomizeParameter(RandomizeVersionReportKey, new long[] { CurrentVersionValueReport });
        private static readonly RandomizeParameter RandomizeAdditionalAlertGroupId = new RandomizeParameter(RandomizeAdditionalAlertGroupIdKey, 1L, 10L);
        private static readonly RandomizeParameter RandomizeBenchmarkIndexes = new RandomizeParameter(RandomizeBenchmarkIndexesKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec = new RandomizeParameter(RandomizeContinuousFrequencyMSecKey, 1L, 10000L);
        private static readonly RandomizeParameter RandomizeCountAdditionalAlertGroupIds = new RandomizeParameter(RandomizeCountAdditionalAlertGroupIdsKey, 0L, 2L);
        private static readonly RandomizeParameter RandomizeCountBenchmarkIndexes = new RandomizeParameter(RandomizeCountBenchmarkIndexesKey, new long[] { 0L, 0L, 0L, 0L, 1L, 1L, 2L, 3L });
        private static readonly RandomizeParameter RandomizeCountSyntheticLocationGroupIds = new RandomizeParameter(RandomizeCountSyntheticLocationGroupIdsKey, 0L, 5L);
        private static readonly RandomizeParameter RandomizeCountSyntheticLocationIds = new RandomizeParameter(RandomizeCountSyntheticLocationIdsKey, 0L, 5L);
        private static readonly RandomizeParameter RandomizeCrossLevelTestBitFlags = new RandomizeParameter(RandomizeCrossLevelTestBitFlagsKey, new long[] { 0L, 0L, 0L, 0L, 1L });
        private static readonly RandomizeParameter RandomizeDisplayTestType = new RandomizeParameter(RandomizeDisplayTestTypeKey, 0L, 11L);
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(RandomizeEmulatedPlusUserAgentTypeIdKey, 0L, 4L);
        private static readonly RandomizeParameter RandomizeEndTime = new RandomizeParameter(RandomizeEndTimeKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeMaintenanceScheduleId = new RandomizeParameter(RandomizeMaintenanceScheduleIdKey, 1L, 10L);
        private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride = new RandomizeParameter(RandomizeMaxStepRuntimeSecOverrideKey, new long[] { 0L, 0L, 0L, 0L, 0L, 0L, 5L, 10L, 15L, 20L, 30L, 60L, 90L, 120L });
        private static readonly RandomizeParameter RandomizeRoundRobinAmount = new RandomizeParameter(RandomizeRoundRobinAmountKey, new long[] { 0L, 0L, 0L, 1L, 2L, 3L });
        private static readonly RandomizeParameter RandomizeRoundRobinType = new RandomizeParameter(RandomizeRoundRobinTypeKey, 0L, 2L);
        private static readonly RandomizeParameter RandomizeRunMinuteBitFlags = new RandomizeParameter(RandomizeRunMinuteBitFlagsKey, new long[] { 37191016277640225L, 1127000493261825L, 35185445863425L, 1099512676353L, 1073741825L, 0L });
        private static readonly RandomizeParameter RandomizeStartTime = new RandomizeParameter(RandomizeStartTimeKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeSyntheticLocationGroupIds = new RandomizeParameter(RandomizeSyntheticLocationGroupIdsKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeSyntheticLocationIds = new RandomizeParameter(RandomizeSyntheticLocationIdsKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeTestBitFlags = new RandomizeParameter(RandomizeTestBitFlagsKey, 0L, long.MaxValue);
        private static readonly RandomizeParameter RandomizeTestScheduleId = new RandomizeParameter(RandomizeTestScheduleIdKey, 1L, 10L);
        private static readonly RandomizeParameter RandomizeTestTypeId = new RandomizeParameter(RandomizeTestTypeIdKey, new long[] { 0L, 0L, 0L, 2L, 1L, 3L });
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Lower, 8, 24);
        private static readonly RandomizeParameter RandomizeUtilizeAdvancedSettingTypeId = new RandomizeParameter(RandomizeUtilizeAdvancedSettingTypeIdKey, new long[] { 3L, 0L, 1L });
        private static readonly RandomizeParameter RandomizeUtilizeScheduleSettingTypeId = new RandomizeParameter(RandomizeUtilizeScheduleSettingTypeIdKey, new long[] { 3L, 0L, 1L });

        // If changing Version, notes on why change.
        // If changing Version, update MIN/DEFAULT/MAX in HkServerSettings.cs.
        // If changing Version, check all functions here that use Version.
        // If changing Version, check/update Unit Test ReportFeederTestFlyweightFeederTestUnitTest.Write/Read.

        /// <summary>
        /// Gets a list of randomize parameters for a version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parent parameters.</param>
        /// <returns>The parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base feeder version that each report version builds on: report versions 10 and
            // above use base version 7, and lower versions use 3. For example, report version 12
            // resolves its parent parameters from base version 7.
            var progenitor = version > 9 ? (byte)7 : (byte)3;
            IDictionary<string, RandomizeParameter> progenitorParameters = FeederTestFlyweight.GetVersionParameters(progenitor, parameters);
            // The base parameters are then narrowed to this report version under the report
            // version key.
            return RandomizeUtility.GetVersionParameters(version, progenitorParameters, CurrentVersionValueReport, RandomizeVersionReportKey);
        }

        private const int MaxBenchmarkIndexIds = 10;
        private const string JsonKeyContinuousFrequencyMSec = "CF";
        private const string JsonKeyCrossLevelTestBitFlags = "CL";
        private const string JsonKeyDictionarySyntheticLocationIds = "DL";
        private const string JsonKeyDisplayTestType = "DT";
        private const string JsonKeyEmulatedPlusUserAgentType = "EP";
        private const string JsonKeyEndTime = "ET";
        private const string JsonKeyListAdditionalAlertGroupIds = "LAG";
        private const string JsonKeyListBenchmarkIndexIds = "LB";
        private const string JsonKeyListSyntheticLocationGroupIds = "LS";
        private const string JsonKeyMaintenanceScheduleId = "MS";
        private const string JsonKeyMaxStepRuntimeSecOverride = "M";
        private const string JsonKeyRoundRobinAmount = "RR";
        private const string JsonKeyRoundRobinType = "R";
        private const string JsonKeyRunMinuteBitFlags = "RM";
        private const string JsonKeyStartTime = "ST";
        private const string JsonKeyTestBitFlags = "TB";
        private const string JsonKeyTestScheduleId = "TS";
        private const string JsonKeyTestType = "TT";
        private const string JsonKeyUrl = "U";
        private const string JsonKeyUtilizeAdvancedSettingTypeId = "UV";
        private const string JsonKeyUtilizeScheduleSettingTypeId = "US";

        private AvailableDisplayTestType _displayTestType;
        private AvailableRoundRobinType _roundRobinType;
        private AvailableTestType _testType;
        private AvailableUserAgentType _emulatedPlusUserAgentType;

        private readonly object _lockObject = new object();

        private byte _roundRobinAmount;
        private byte _utilizeAdvancedSettingTypeId;
        private byte _utilizeScheduleSettingTypeId;
        private byte _versionReport = CurrentVersionValueReport;

        private DateTime _endTime;
        private DateTime _startTime;

        private int _crossLevelTestBitFlags;
        private int _maintenanceScheduleId;
        private int _testScheduleId;
        private List<int> _listAdditionalAlertGroupIds;
        private List<int> _listBenchmarkIndexIds;
        private List<int> _listSyntheticLocationGroupIds;

        private long _runMinuteBitFlags;
        private long _testBitFlags;

        private short _maxStepRuntimeSecOverride;

        private SortedDictionary<short, bool> _dictionarySyntheticLocationIds;

        private string _url;

        private bool _deserializedUsingDictionary;

        private FeederAlertGroup _alertGroup;
        private FeederClient _client;
        private IDictionary<short, FeederSyntheticLocation> _dictionarySyntheticLocations;
        private int _expectedSyntheticTestRunsPerReportWindow;
        private int _totalTargetedBgpPeers;
        private int _totalTargetedSyntheticNodes;
        private IAssociatedAdvancedSettingsLight _associatedAdvancedSettings;
        private ITestRunSettings _testRunSettings;
        private ReportFeederDivision _division;

        /// <summary>
        /// Gets or sets the continuous test frequency in milliseconds that maps to <c>test_multi_step.continuous_frequency_msec_p_i</c> or its JSON equivalent if set. May be <c>null</c>.
        /// Version 15.
        /// </summary>
        [DataMember]
        public short? ContinuousFrequencyMSec { get; set; }

        /// <summary>
        /// Gets the effective continuous test frequency in milliseconds to use for a heartbeat RUM measurement test.
        /// </summary>
        public short ContinuousFrequencyMSecToUseHeartbeat
        {
            get
            {
                // The nullable setting is turned into an effective value by the helper, so
                // heartbeat code never has to deal with null.
                return GetContinuousFrequnencyMSecToUseHeartbeat(ContinuousFrequencyMSec);
            }
        }

        /// <summary>
        /// Gets the count of additional alert group identifiers.
        /// </summary>
        /// <returns>The count of additional alert group identifiers.</returns>
        public int CountAdditionalAlertGroupIds
        {
            get
            {
                return _listAdditionalAlertGroupIds == null ? 0 : _listAdditionalAlertGroupIds.Count;
            }
        }

        /// <summary>
        /// Gets the count of benchmark index identifiers.
        /// </summary>
        /// <returns>The count of benchmark index identifiers.</returns>
        public int CountBenchmarkIndexIds
        {
            get
            {
                return _listBenchmarkIndexIds == null ? 0 : _listBenchmarkIndexIds.Count;
            }
        }

        /// <summary>
        /// Gets the count of synthetic location group identifiers.
        /// </summary>
        /// <returns>The count of synthetic location group identifiers.</returns>
        public int CountSyntheticLocationGroupIds
        {
            get
            {
                return _listSyntheticLocationGroupIds == null ? 0 : _listSyntheticLocationGroupIds.Count;
            }
        }

        /// <summary>
        /// Gets the count of synthetic location identifiers.
        /// </summary>
        /// <returns>The count of synthetic location identifiers.</returns>
        public int CountSyntheticLocationIds
        {
            get
            {
                return _dictionarySyntheticLocationIds == null ? 0 : _dictionarySyntheticLocationIds.Count;
            }
        }

        /// <summary>
        /// Gets the synthetic location identifiers as a dictionary keyed on the identifier.
        /// </summary>
        /// <returns>The identifiers dictionary.</returns>
        public IDictionary<short, bool> DictionarySyntheticLocationIds
        {
            get { return _dictionarySyntheticLocationIds; }
        }

        /// <summary>
        /// Gets or sets the display test type.
        /// </summary>
        /// <value>The display test type.</value>
        /// <remarks>
        /// Not associated with synthetics.product.content.
        /// </remarks>
        public AvailableDisplayTestType DisplayTestType
        {
            get { return _displayTestType; }
            set { _displayTestType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether content zones should be done.
        /// </summary>
        /// <value><c>true</c> if content zones should be done; otherwise, <c>false</c>.</value>
        public bool DoContentZones
        {
            get { return HasTestFlag(AvailableTestFlag.DoContentZones); }
            set { SetTestFlag(AvailableTestFlag.DoContentZones, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether custom reports should be done.
        /// </summary>
        /// <value><c>true</c> if custom reports should be done; otherwise, <c>false</c>.</value>
        public bool DoCustomReports
        {
            get { return HasTestFlag(AvailableTestFlag.DoReport); }
            set { SetTestFlag(AvailableTestFlag.DoReport, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether host collection should be done.
        /// </summary>
        /// <value><c>true</c> if host collection should be done; otherwise, <c>false</c>.</value>
        public bool DoHostCollection
        {
            get { return HasTestFlag(AvailableTestFlag.DoHostCollector); }
            set { SetTestFlag(AvailableTestFlag.DoHostCollector, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether alerts should be paused at the global/enterprise scope.
        /// </summary>
        /// <value><c>true</c> if alerts should be paused; otherwise, <c>false</c>.</value>
        public bool DoPauseAlerts
        {
            get
            {
                // From version 12 the pause state lives in the test-level flags, and
                // AlertSettingsEnable also counts as paused. Older versions read the AlertsPause
                // bit in the test flags instead.
                return VersionReport >= 12 ?
                    HasTestLevelFlag(AvailableTestLevelFlag.AlertsPause) ||
                    HasTestLevelFlag(AvailableTestLevelFlag.AlertSettingsEnable) : HasTestFlag(AvailableTestFlag.AlertsPause);
            }

            set
            {
                // The setter changes only AlertsPause. When AlertSettingsEnable is set, assigning
                // false still leaves the getter returning true.
                if (VersionReport >= 12)
                {
                    SetTestLevelFlag(AvailableTestLevelFlag.AlertsPause, value);
                }
                else
                {
                    SetTestFlag(AvailableTestFlag.AlertsPause, value);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether alerts should be paused at the scopes the do not have config data only.
        /// </summary>
        /// <value><c>true</c> if alerts should be paused; otherwise, <c>false</c>.</value>
        public bool DoPauseAlertsOrNoSettings
        {
            get
            {
                return this.DoPauseAlerts || this.UtilizeAlertSettingNoSettings;
            }
        }

        /// <summary>
        /// Gets or sets the emulated plus user-agent test type.
        /// </summary>
        /// <value>The synthetic test type.</value>
        public AvailableUserAgentType EmulatedPlusUserAgentTypeId
        {
            get { return _emulatedPlusUserAgentType; }
            set { _emulatedPlusUserAgentType = value; }
        }

        /// <summary>
        /// Gets or sets the end time in UTC. <c>Equivalency with</c> <see cref="DateTime.MinValue"/> <c>is a sentinel value of no end time.</c>
        /// </summary>
        /// <value>The end time in UTC.</value>
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the test is node-to-node.
        /// </summary>
        /// <value><c>true</c> if the test is node-to-node; otherwise, <c>false</c>.</value>
        public bool IsTestTypeNodeToNode
        {
            get { return _testType == AvailableTestType.NodeToNode; }
        }

        /// <summary>
        /// Gets a value indicating whether the test is transactional.
        /// </summary>
        /// <value><c>true</c> if the test is transactional; otherwise, <c>false</c>.</value>
        public bool IsTestTypeTransactional
        {
            get { return _testType == AvailableTestType.Transactional; }
        }

        /// <summary>
        /// Gets or sets the additional alert group identifiers in descending order.
        /// </summary>
        [DataMember]
        public IList<int> ListAdditionalAlertGroupIds
        {
            get
            {
                return _listAdditionalAlertGroupIds;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets the benchmark index IDs.
        /// </summary>
        public IList<int> ListBenchmarkIndexIds
        {
            get { return _listBenchmarkIndexIds; }
        }

        /// <summary>
        /// Gets the synthetic location groups identifiers.
        /// </summary>
        public IList<int> ListSyntheticLocationGroupIds
        {
            get { return _listSyntheticLocationGroupIds; }
        }

        /// <summary>
        /// Gets or sets the maintenance schedule.
        /// </summary>
        /// <value>The maintenance schedule.</value>
        public int MaintenanceScheduleId
        {
            get { return _maintenanceScheduleId; }
            set { _maintenanceScheduleId = value; }
        }

        /// <summary>
        /// Gets or sets the maximum step run-time seconds override.
        /// </summary>
        /// <value>The maximum step run-time seconds override.</value>
        [DataMember]
        public short MaxStepRuntimeSecOverride
        {
            get { return _maxStepRuntimeSecOverride; }
            // The value is passed through the FeederTest limits, so it may be stored adjusted. The
            // constructors and Randomize go through this property, but the binary and JSON reads
            // set the field directly.
            set { _maxStepRuntimeSecOverride = FeederTest.MaxStepRuntimeSecOverrideLimits.Validate(value); }
        }

        /// <summary>
        /// Gets or sets the start time in UTC. <c>Equivalency with</c> <see cref="DateTime.MinValue"/> <c>is a sentinel value of no start time.</c>
        /// </summary>
        /// <value>The start time in UTC.</value>
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// Gets or sets the test schedule identifier.
        /// </summary>
        /// <value>The test schedule identifier.</value>
        public int TestScheduleId
        {
            get { return _testScheduleId; }
            set { _testScheduleId = value; }
        }

        /// <summary>
        /// Gets or sets the 64-bit test flags.
        /// </summary>
        /// <value>The test bit flags.</value>
        /// <seealso cref="FeederTest.IsTestFlagAliasPing"/>
        /// <seealso cref="FeederTest.IsTestFlagAliasResolver"/>
        /// <seealso cref="FeederTest.IsTestFlagAliasTraceroute"/>
        /// <seealso cref="FeederTest.IsTestFlagBandwidthMeasurementDownloadAsPercent"/>
        /// <seealso cref="FeederTest.IsTestFlagCapacityCapturePageScreenshot"/>
        /// <seealso cref="FeederTest.IsTestFlagDiagnosticsOnDemand"/>
        /// <seealso cref="FeederTest.IsTestFlagDoPauseAlerts"/>
        /// <seealso cref="FeederTest.IsTestFlagDoReport"/>
        /// <seealso cref="FeederTest.IsTestFlagDownloadNotCaptureContent_P_I"/>
        /// <seealso cref="FeederTest.IsTestFlagDownloadSkipContent_P_I"/>
        /// <seealso cref="FeederTest.IsTestFlagDownloadSkipHostCollector_P_I"/>
        /// <seealso cref="FeederTest.IsTestFlagJitterMeasurement10ListNotAverageList"/>
        /// <seealso cref="FeederTest.IsTestFlagJitterMeasurementSimpleFormula"/>
        /// <seealso cref="FeederTest.IsTestFlagKeepAlive_P_I"/>
        /// <seealso cref="FeederTest.IsTestFlagMOSMeasurementAfter1MinuteList"/>
        /// <seealso cref="FeederTest.IsTestFlagSkipMedianList"/>
        /// <seealso cref="FeederTest.IsTestFlagTransactionZones"/>
        /// <seealso cref="FeederTest.IsTestFlagVideoStreamMultipleBitRates_P_S"/>
        [DataMember]
        public long TestBitFlags
        {
            get { return _testBitFlags; }
            set { _testBitFlags = value; }
        }

        /// <summary>
        /// Gets or sets the type the test.
        /// </summary>
        /// <value>The type the test.</value>
        /// <remarks>
        /// Not associated with synthetics.product.content.
        /// </remarks>
        [DataMember]
        public AvailableTestType TestType
        {
            get { return _testType; }
            set { _testType = value; }
        }

        /// <summary>
        /// Gets or sets the URL of the page for simple page test or starting page for transactional test.
        /// </summary>
        /// <value>The URL.</value>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1056", Justification = "Test URL string is sent to synthetics.")]
        public string Url
        {
            get { return _url; }
            // The URL is capped at 2048 characters and may be empty. The options include
            // SetIfSmallerThanOrEqualTo; how an over-long value is handled is left to
            // ConfigParameter.SetMember.
            set { ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey, ConfigParameter.SetMemberOptions.AllowEmptyString | ConfigParameter.SetMemberOptions.SetIfSmallerThanOrEqualTo); }
        }

        /// <summary>
        /// Gets or sets the 8-bit utilize advanced setting source ID.
        /// </summary>
        /// <value>The utilize advanced setting type ID.</value>
        /// <remarks>
        /// Not associated with synthetics.product.content.
        /// </remarks>
        [DataMember]
        public byte UtilizeAdvancedSettingTypeId
        {
            get { return _utilizeAdvancedSettingTypeId; }
            set { _utilizeAdvancedSettingTypeId = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="AvailableUtilizeSettingType.Parent"/> utilize advanced setting flag was set.
        /// </summary>
        /// <value><c>True</c> if utilize advanced setting source is parent; otherwise, <c>false</c>.</value>
        public bool UtilizeAdvancedSettingParent
        {
            get { return _utilizeAdvancedSettingTypeId == (byte)AvailableUtilizeSettingType.Parent; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="AvailableUtilizeSettingType.Specific"/> utilize advanced setting flag was set.
        /// </summary>
        /// <value><c>True</c> if utilize advanced setting source is specific; otherwise, <c>false</c>.</value>
        public bool UtilizeAdvancedSettingSpecific
        {
            get { return _utilizeAdvancedSettingTypeId == (byte)AvailableUtilizeSettingType.Specific; }
        }

        /// <summary>
        /// Gets or sets the 8-bit utilize schedule setting source ID.
        /// </summary>
        /// <value>The utilize schedule setting type ID.</value>
        /// <remarks>
        /// Not associated with synthetics.product.content.
        /// </remarks>
        [DataMember]
        public byte UtilizeScheduleSettingTypeId
        {
            get { return _utilizeScheduleSettingTypeId; }
            set { _utilizeScheduleSettingTypeId = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="AvailableUtilizeSettingType.Parent"/> utilize schedule setting flag was set.
        /// </summary>
        /// <value><c>True</c> if utilize schedule setting source is parent; otherwise, <c>false</c>.</value>
        public bool UtilizeScheduleSettingParent
        {
            get { return _utilizeScheduleSettingTypeId == (byte)AvailableUtilizeSettingType.Parent; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="AvailableUtilizeSettingType.Specific"/> utilize schedule setting flag was set.
        /// </summary>
        /// <value><c>True</c> if utilize schedule setting source is specific; otherwise, <c>false</c>.</value>
        public bool UtilizeScheduleSettingSpecific
        {
            get { return _utilizeScheduleSettingTypeId == (byte)AvailableUtilizeSettingType.Specific; }
        }

        /// <summary>
        /// Gets or sets the version of this report flyweight structure object for reading.
        /// </summary>
        [DataMember]
        public byte VersionReport
        {
            get { return _versionReport; }
            set { _versionReport = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueReport); }
        }

        /// <summary>
        /// Gets or sets the alert group that is quick access.
        /// </summary>
        /// <value>The alert group.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public FeederAlertGroup AlertGroup
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._alertGroup;
                }
            }

            internal set
            {
                lock (this._lockObject)
                {
                    this._alertGroup = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently resolved advanced settings that are inherited not directly from the test or directly from the test.
        /// </summary>
        /// <value>The advanced settings.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public IAssociatedAdvancedSettingsLight AssociatedAdvancedSettings
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._associatedAdvancedSettings;
                }
            }

            internal set
            {
                lock (this._lockObject)
                {
                    this._associatedAdvancedSettings = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the client that is quick access.
        /// </summary>
        /// <value>The client.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public FeederClient Client
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._client;
                }
            }

            set
            {
                lock (this._lockObject)
                {
                    this._client = value;
                }
            }
        }

        /// <summary>
        /// Gets the synthetic locations currently used.
        /// </summary>
        public IDictionary<short, FeederSyntheticLocation> DictionarySyntheticLocations
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._dictionarySyntheticLocations;
                }
            }

            internal set
            {
                lock (this._lockObject)
                {
                    this._dictionarySyntheticLocations = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the division that is quick access.
        /// </summary>
        /// <value>The division.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public ReportFeederDivision Division
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._division;
                }
            }

            set
            {
                lock (this._lockObject)
                {
                    this._division = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the expected synthetic test runs per report window.
        /// </summary>
        /// <value>The expected synthetic test runs per report window.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public int ExpectedSyntheticTestRunsPerReportWindow
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._expectedSyntheticTestRunsPerReportWindow;
                }
            }

            set
            {
                lock (this._lockObject)
                {
                    this._expectedSyntheticTestRunsPerReportWindow = value;
                }
            }
        }

        /// <summary>
        /// Gets the currently resolved test run settings that are not directly from the test or directly from the test.
        /// </summary>
        /// <value>The test run settings.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public ITestRunSettings TestRunSettings
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._testRunSettings;
                }
            }

            internal set
            {
                lock (this._lockObject)
                {
                    this._testRunSettings = value;
                }
            }
        }

        /// <summary>
        /// Gets the total targeted for the BGP.
        /// </summary>
        /// <value>The total BGP.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public int TotalTargetedBgpPeers
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._totalTargetedBgpPeers;
                }
            }

            set
            {
                lock (this._lockObject)
                {
                    this._totalTargetedBgpPeers = value;
                }
            }
        }

        /// <summary>
        /// Gets the total targeted for the synthetic nodes.
        /// </summary>
        /// <value>The total synthetic nodes.</value>
        /// <remarks>Only set by Feeder.</remarks>
        public int TotalTargetedSyntheticNodes
        {
            get
            {
                lock (this._lockObject)
                {
                    return this._totalTargetedSyntheticNodes;
                }
            }

            set
            {
                lock (this._lockObject)
                {
                    this._totalTargetedSyntheticNodes = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the cross-level test bit flags.
        /// </summary>
        /// <value>The cross-level test bit flags.</value>
        /// <seealso cref="FeederTest.IsTestCrossLevelFlagForceIpv4"/>
        /// <seealso cref="FeederTest.IsTestCrossLevelFlagForceIpv6"/>
        /// <seealso cref="FeederTest.IsTestCrossLevelFlagPhantomJs"/>
        /// <seealso cref="FeederTest.IsTestCrossLevelFlagSkipStartDownloadReferencedResouces_P_I"/>
        /// <seealso cref="FeederTest.IsTestCrossLevelFlagCompetitiveAPI_S"/>
        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public int CrossLevelTestBitFlags
        {
            get { return _crossLevelTestBitFlags; }
            set { _crossLevelTestBitFlags = value; }
        }

        /// <summary>
        /// Gets the dictionary capacity to use in <see cref="FeederMonitorQueryTest"/>.
        /// </summary>
        /// <value>The dictionary capacity to use.</value>
        public override int DictionaryCapacity
        {
            get
            {
                // This is a fixed capacity for the dictionaries built by the feeder query; it does
                // not scale with the data.
                return 61;
            }
        }

        /// <summary>
        /// Gets the feeder division singleton to use in <see cref="FeederTest.GetCachedFeederDivision"/>.
        /// </summary>
        /// <value>The monitor query object to use.</value>
        protected override IMonitorQuery FeederDivisionJobInstance
        {
            get
            {
                return ReportFeederDivisionJob.Instance;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public override bool IsActive
        {
            get
            {
                // An inactive test still counts as active when the report job allows inactive
                // tests. A test with division ID 0 is never active, whatever the stored flag says.
                bool isActive = base.IsActive;

                if (!isActive)
                {
                    ReportFeederTestFlyweightJob reportFeederProductFlyweightJob = ReportFeederTestFlyweightJob.Instance;

                    isActive = reportFeederProductFlyweightJob != null && reportFeederProductFlyweightJob.AllowInactiveTests;
                }

                if (0 == DivisionId)
                {
                    isActive = false;
                }

                return isActive;
            }

            set
            {
                base.IsActive = value;
            }
        }

        /// <summary>
        /// Gets or sets the round robin amount.
        /// </summary>
        /// <value>The round robin amount.</value>
        [DataMember]
        public byte RoundRobinAmount
        {
            get { return _roundRobinAmount; }
            set { _roundRobinAmount = value; }
        }

        /// <summary>
        /// Gets or sets the round robin type.
        /// </summary>
        /// <value>The round robin type.</value>
        [DataMember]
        public AvailableRoundRobinType RoundRobinType
        {
            get { return _roundRobinType; }
            set { _roundRobinType = value; }
        }

        /// <summary>
        /// Gets or sets the 64-bit run minute bit flags.
        /// </summary>
        /// <value>The run minute bit flags.</value>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1056", Justification = "Tends to be a numeric list.")]
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public long RunMinuteBitFlags
        {
            get { return _runMinuteBitFlags; }
            set { _runMinuteBitFlags = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportFeederTestFlyweight"/> class.
        /// </summary>
        public ReportFeederTestFlyweight()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportFeederTestFlyweight"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public ReportFeederTestFlyweight(long id)
            : base(id)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportFeederTestFlyweight"/> class from a test data row.
        /// </summary>
        /// <param name="data">The test data row.</param>
        public ReportFeederTestFlyweight(DataObjectsEF.Test data)
            : base(data)
        {
            // Nullable columns fall back to 0 or DateTime.MinValue. An end time of MinValue is the
            // sentinel for no end time.
            this._roundRobinAmount = data.RoundRobinAmount.GetValueOrDefault();
            this._roundRobinType = (AvailableRoundRobinType)data.RoundRobinTypeId.GetValueOrDefault();
            this._testBitFlags = data.TestBitFlags.GetValueOrDefault();
            this._testType = (AvailableTestType)data.TestTypeId;
            this._utilizeAdvancedSettingTypeId = data.UtilizeAdvancedSettingTypeId;
            this._utilizeScheduleSettingTypeId = data.UtilizeScheduleSettingTypeId;
            this._runMinuteBitFlags = data.RunMinuteBitFlags.GetValueOrDefault();
            this._crossLevelTestBitFlags = data.CrossLevelTestBitFlags.GetValueOrDefault();
            // This assignment goes through the property so that a database value is validated
            // against the limits.
            this.MaxStepRuntimeSecOverride = data.MaxStepRuntimeSecOverride.GetValueOrDefault();
            this._startTime = data.StartTime;
            this._endTime = data.EndTime.GetValueOrDefault();
            this._testScheduleId = data.TestScheduleId.GetValueOrDefault();
            this._maintenanceScheduleId = data.MaintenanceScheduleId.GetValueOrDefault();
            this._displayTestType = (AvailableDisplayTestType)data.DisplayTestTypeId;
            this._emulatedPlusUserAgentType = (AvailableUserAgentType)data.EmulatedPlusUserAgentTypeId.GetValueOrDefault();
            this.Url = data.Url;
            this.ContinuousFrequencyMSec = data.ContinuousFrequencyMSec;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportFeederTestFlyweight"/> class as a copy of another instance.
        /// </summary>
        /// <param name="copyFrom">The instance to copy from.</param>
        public ReportFeederTestFlyweight(ReportFeederTestFlyweight copyFrom)
            : base(copyFrom)
        {
            this.ContinuousFrequencyMSec = copyFrom.ContinuousFrequencyMSec;
            this._crossLevelTestBitFlags = copyFrom._crossLevelTestBitFlags;
            this._displayTestType = copyFrom._displayTestType;
            this._emulatedPlusUserAgentType = copyFrom._emulatedPlusUserAgentType;
            this._endTime = copyFrom._endTime;
            this._expectedSyntheticTestRunsPerReportWindow = copyFrom._expectedSyntheticTestRunsPerReportWindow;
            this._maintenanceScheduleId = copyFrom._maintenanceScheduleId;
            this._maxStepRuntimeSecOverride = copyFrom._maxStepRuntimeSecOverride;
            this._roundRobinAmount = copyFrom._roundRobinAmount;
            this._roundRobinType = copyFrom._roundRobinType;
            this._runMinuteBitFlags = copyFrom._runMinuteBitFlags;
            this._startTime = copyFrom._startTime;
            this._testBitFlags = copyFrom._testBitFlags;
            this._testScheduleId = copyFrom._testScheduleId;
            this._testType = copyFrom._testType;
            this._url = copyFrom._url;
            this._utilizeAdvancedSettingTypeId = copyFrom._utilizeAdvancedSettingTypeId;
            this._utilizeScheduleSettingTypeId = copyFrom._utilizeScheduleSettingTypeId;
            // The copy keeps the version of its source, so the copy writes the same binary layout.
            this._versionReport = copyFrom._versionReport;

            // Collections are copied only when they are non-empty, so an empty source leaves the
            // copy's collection null. The two still compare equal because null and empty both give
            // a count of zero.
            int count = null != copyFrom._dictionarySyntheticLocationIds ? copyFrom._dictionarySyntheticLocationIds.Count : 0;

            if (0 < count)
            {
                this._dictionarySyntheticLocationIds = new SortedDictionary<short, bool>(copyFrom._dictionarySyntheticLocationIds);
            }

            count = null != copyFrom._listAdditionalAlertGroupIds ? copyFrom._listAdditionalAlertGroupIds.Count : 0;

            if (0 < count)
            {
                this._listAdditionalAlertGroupIds = new List<int>(copyFrom._listAdditionalAlertGroupIds);
            }

            count = null != copyFrom._listBenchmarkIndexIds ? copyFrom._listBenchmarkIndexIds.Count : 0;

            if (0 < count)
            {
                this._listBenchmarkIndexIds = new List<int>(copyFrom._listBenchmarkIndexIds);
            }

            count = null != copyFrom._listSyntheticLocationGroupIds ? copyFrom._listSyntheticLocationGroupIds.Count : 0;

            if (0 < count)
            {
                this._listSyntheticLocationGroupIds = new List<int>(copyFrom._listSyntheticLocationGroupIds);
            }
        }

        /// <summary>
        /// Create a copy of this test flyweight with an invalid ID.
        /// </summary>
        /// <returns>The test flyweight copy.</returns>
        public override object Clone()
        {
            // Clone uses the copy constructor. The feeder-only references are not copied: alert
            // group, client, division, in-use locations and resolved settings.
            return new ReportFeederTestFlyweight(this);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings, Value Meaning Less than zero This instance is less than <paramref name="other" />. Zero This instance is equal to <paramref name="other" />. Greater than zero This instance is greater than <paramref name="other" />.</returns>
        public int CompareTo(ReportFeederTestFlyweight other)
        {
            return base.CompareTo(other);
        }

        /// <summary>
        /// Writes this instance to JSON output.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder serializationBuilder = new JsonSerializationBuilder(writer);

            // The base entries go into the same dictionary first. The report keys are short codes,
            // so they must not collide with keys the base class writes.
            base.Write(writer);

            serializationBuilder
            .AddEntry(JsonKeyContinuousFrequencyMSec, this.ContinuousFrequencyMSec)
            .AddEntry(JsonKeyCrossLevelTestBitFlags, this._crossLevelTestBitFlags)
            .AddEntryAsList(JsonKeyDictionarySyntheticLocationIds, this._dictionarySyntheticLocationIds)
            .AddEntry(JsonKeyDisplayTestType, (long)this._displayTestType)
            .AddEntry(JsonKeyEmulatedPlusUserAgentType, (long)this._emulatedPlusUserAgentType)
            .AddEntry(JsonKeyEndTime, this._endTime)
            .AddEntry(JsonKeyListAdditionalAlertGroupIds, this._listAdditionalAlertGroupIds)
            .AddEntry(JsonKeyListBenchmarkIndexIds, this._listBenchmarkIndexIds)
            .AddEntry(JsonKeyListSyntheticLocationGroupIds, this._listSyntheticLocationGroupIds)
            .AddEntry(JsonKeyMaintenanceScheduleId, this._maintenanceScheduleId)
            .AddEntry(JsonKeyMaxStepRuntimeSecOverride, this._maxStepRuntimeSecOverride)
            .AddEntry(JsonKeyRoundRobinAmount, this._roundRobinAmount)
            .AddEntry(JsonKeyRoundRobinType, (long)this._roundRobinType)
            .AddEntry(JsonKeyRunMinuteBitFlags, this._runMinuteBitFlags)
            .AddEntry(JsonKeyStartTime, this._startTime)
            .AddEntry(JsonKeyTestBitFlags, this._testBitFlags)
            .AddEntry(JsonKeyTestScheduleId, this._testScheduleId)
            .AddEntry(JsonKeyTestType, (long)this._testType)
            .AddEntry(JsonKeyUrl, this._url)
            .AddEntry(JsonKeyUtilizeAdvancedSettingTypeId, this._utilizeAdvancedSettingTypeId)
            .AddEntry(JsonKeyUtilizeScheduleSettingTypeId, this._utilizeScheduleSettingTypeId)
            ;
        }

        /// <summary>
        /// Reads from the supplied buffer populating this instance.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            // The base class is read first from the same dictionary, matching the order used in
            // Write.
            base.Read(reader);

            // A JSON read marks the instance so that Equals stops comparing VersionReport. JSON
            // carries no report version, and this method forces the current version further down.
            _deserializedUsingDictionary = true;

            this.ContinuousFrequencyMSec = deserializer.GetShortNullable(JsonKeyContinuousFrequencyMSec);
            this._crossLevelTestBitFlags = deserializer.GetInt(JsonKeyCrossLevelTestBitFlags);
            this._displayTestType = (AvailableDisplayTestType)deserializer.GetByte(JsonKeyDisplayTestType);
            this._emulatedPlusUserAgentType = (AvailableUserAgentType)deserializer.GetByte(JsonKeyEmulatedPlusUserAgentType);
            this._endTime = deserializer.GetDateTime(JsonKeyEndTime);
            deserializer.GetList(JsonKeyListAdditionalAlertGroupIds, out this._listAdditionalAlertGroupIds);
            deserializer.GetList(JsonKeyListBenchmarkIndexIds, out this._listBenchmarkIndexIds);
            deserializer.GetList(JsonKeyListSyntheticLocationGroupIds, out this._listSyntheticLocationGroupIds);
            this._maintenanceScheduleId = deserializer.GetInt(JsonKeyMaintenanceScheduleId);
            this._maxStepRuntimeSecOverride = deserializer.GetShort(JsonKeyMaxStepRuntimeSecOverride);
            this._roundRobinAmount = deserializer.GetByte(JsonKeyRoundRobinAmount);
            this._roundRobinType = (AvailableRoundRobinType)deserializer.GetByte(JsonKeyRoundRobinType);
            this._runMinuteBitFlags = deserializer.GetLong(JsonKeyRunMinuteBitFlags);
            this._startTime = deserializer.GetDateTime(JsonKeyStartTime);
            this._testBitFlags = deserializer.GetLong(JsonKeyTestBitFlags);
            this._testScheduleId = deserializer.GetInt(JsonKeyTestScheduleId);
            this._testType = (AvailableTestType)deserializer.GetByte(JsonKeyTestType);
            this._url = deserializer.GetString(JsonKeyUrl);
            this._utilizeAdvancedSettingTypeId = deserializer.GetByte(JsonKeyUtilizeAdvancedSettingTypeId);
            this._utilizeScheduleSettingTypeId = deserializer.GetByte(JsonKeyUtilizeScheduleSettingTypeId);

            // JSON always loads as the current version, whatever version the writer held in
            // memory.
            this._versionReport = CurrentVersionValueReport;
            // The location dictionary is rebuilt from scratch. When the key is missing or is not
            // an array it stays null, which reads as a count of zero.
            this._dictionarySyntheticLocationIds = null;

            IList<JsonObject> listValue;
            JsonObject jsonValue;

            if (reader.TryGetValue(JsonKeyDictionarySyntheticLocationIds, out jsonValue) && jsonValue.IsArray && null != (listValue = jsonValue.ArrayObject))
            {
                int countListValue = listValue.Count;

                this._dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();

                // The array is read as flat pairs, key then value, stepping by two. An odd-length
                // array would index one past the end on its last pair.
                for (int index = 0; index < countListValue; index += 2)
                {
                    // The key is narrowed from the JSON integer to short, and the stored boolean
                    // is kept, unlike in the binary form.
                    this._dictionarySyntheticLocationIds[(short)listValue[index].IntegerObject] = listValue[index + 1].BooleanObject;
                }
            }
        }

        /// <summary>
        /// Writes the instance data.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The report fields are written only when the base version is 3 or lower; at a higher
            // base version nothing past the base data is written here, so ReadNoEndOfRecord must
            // return at the same point or the two sides fall out of step.
            if (Version > 3)
            {
                return;
            }

            // The report version byte comes first because every later field is gated on it, and
            // the reader takes its branches from this same byte.
            writer.Write(ValidateVersionForWriting(ref _versionReport, CurrentVersionValueReport));

            // Versions 5 and up store the test flags as 64 bits. Versions 4 and below store only
            // the low 32 bits, so any flag above bit 31 is dropped when writing an old version.
            if (_versionReport > 4)
            {
                writer.Write(this._testBitFlags);
            }
            else
            {
                writer.Write((int)this._testBitFlags);
            }

            if (_versionReport > 1)
            {
                writer.Write((byte)this._testType);

                if (_versionReport > 2)
                {
                    writer.Write(_runMinuteBitFlags);
                    writer.Write(this._utilizeScheduleSettingTypeId);
                    writer.Write(this._roundRobinAmount);
                    writer.Write(this._crossLevelTestBitFlags);

                    if (_versionReport > 3)
                    {
                        writer.Write((byte)this._roundRobinType);
                    }

                    // The group count goes out as one byte, so at most 255 identifiers are written
                    // and any beyond that are silently dropped. AddSyntheticLocationGroupId caps
                    // the list at 255 for the same reason.
                    int count = Math.Min(255, CountSyntheticLocationGroupIds);
                    int index = 0;

                    writer.Write((byte)count);

                    if (0 < count)
                    {
                        for (; index < count; index++)
                        {
                            writer.Write(this._listSyntheticLocationGroupIds[index]);
                        }
                    }

                    /*
                     * Version 6 changed the size of maximum number of synthetic location identifiers from 255 to 32767.
                     * because too many turned out to have existed.
                    */

                    if (_versionReport > 5)
                    {
                        count = Math.Min(32767, CountSyntheticLocationIds);

                        writer.Write((short)count);
                    }
                    else
                    {
                        count = Math.Min(255, CountSyntheticLocationIds);

                        writer.Write((byte)count);
                    }

                    // Dictionary entries are written in ascending key order because the collection
                    // is a SortedDictionary. Only keys are stored. The reader sets each value back
                    // to true, so a false value would not survive a binary round trip.
                    if (0 < count)
                    {
                        // This loop stops at the capped count, so the count written above and the
                        // number of keys written always agree.
                        index = 0;
                        foreach (KeyValuePair<short, bool> keyValuePair in _dictionarySyntheticLocationIds)
                        {
                            if (index++ >= count)
                                break;

                            // We do not write the value as it is always true.

                            writer.Write(keyValuePair.Key);
                        }
                    }

                    if (_versionReport > 6)
                    {
                        // The benchmark count is written as a byte capped at MaxBenchmarkIndexIds,
                        // which is 10. AddBenchmarkIndexId enforces the same limit, so entries
                        // past 10 never reach the stream.
                        count = Math.Min(MaxBenchmarkIndexIds, CountBenchmarkIndexIds);

                        writer.Write((byte)count);

                        if (0 < count)
                        {
                            index = 0;

                            for (; index < count; index++)
                            {
                                writer.Write(this._listBenchmarkIndexIds[index]);
                            }
                        }

                        if (_versionReport > 7)
                        {
                            writer.Write(this._maxStepRuntimeSecOverride);

                            // Version 9 adds the schedule block: start time, end time, the two
                            // schedule IDs, the two display and user-agent type bytes, and the
                            // URL. The reader must consume these in exactly this order.
                            if (_versionReport > 8)
                            {
                                writer.WriteDateTime(this._startTime);
                                writer.WriteDateTime(this._endTime);
                                writer.Write(this._testScheduleId);
                                writer.Write(this._maintenanceScheduleId);
                                writer.Write((byte)this._displayTestType);
                                writer.Write((byte)this._emulatedPlusUserAgentType);
                                writer.WriteVarString2(this._url);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the instance data.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // This must mirror the early return in WriteNoEndOfRecord. If one side gates on the
            // base version and the other does not, every field after this point is read from the
            // wrong offset.
            if (Version > 3)
            {
                return;
            }

            // A binary read clears the JSON marker, so Equals compares VersionReport again for
            // objects loaded this way.
            this._deserializedUsingDictionary = false;
            this._versionReport = reader.ReadByte();

            // The width read here must match the writer: 8 bytes from version 5 onward, otherwise
            // 4 bytes, which are then widened to long.
            if (_versionReport > 4)
            {
                this._testBitFlags = reader.ReadInt64();
            }
            else
            {
                this._testBitFlags = reader.ReadInt32();
            }

            // Reset in case of troubled Unit Test ReportFeederTestFlyweightFeederTestUnitTest.Write/Read.

            this._testType = (AvailableTestType)0;
            this._runMinuteBitFlags = 0L;
            this._utilizeAdvancedSettingTypeId = 0;
            this._utilizeScheduleSettingTypeId = 0;
            this._roundRobinAmount = 0;
            this._crossLevelTestBitFlags = 0;

            this._roundRobinType = (AvailableRoundRobinType)0;
            this._startTime = DateTime.MinValue;
            this._endTime = DateTime.MinValue;
            this._testScheduleId = 0;
            this._maintenanceScheduleId = 0;
            this._displayTestType = (AvailableDisplayTestType)0;
            this._emulatedPlusUserAgentType = (AvailableUserAgentType)0;
            this._url = null;

            this.ContinuousFrequencyMSec = null;

            // Existing collections are cleared rather than replaced. Later reads append into them,
            // so without clearing, a reused instance would collect duplicates.
            if (null != this._listBenchmarkIndexIds)
            {
                this._listBenchmarkIndexIds.Clear();
            }

            if (null != this._dictionarySyntheticLocationIds)
            {
                this._dictionarySyntheticLocationIds.Clear();
            }

            if (null != this._listSyntheticLocationGroupIds)
            {
                this._listSyntheticLocationGroupIds.Clear();
            }

            if (_versionReport > 1)
            {
                this._testType = (AvailableTestType)reader.ReadByte();

                if (_versionReport > 2)
                {
                    this._runMinuteBitFlags = reader.ReadInt64();
                    this._utilizeScheduleSettingTypeId = reader.ReadByte();
                    this._roundRobinAmount = reader.ReadByte();
                    this._crossLevelTestBitFlags = reader.ReadInt32();

                    if (_versionReport > 3)
                    {
                        this._roundRobinType = (AvailableRoundRobinType)reader.ReadByte();
                    }

                    int count = reader.ReadByte();
                    int index = 0;

                    // When the count is zero the list is left null if it was null.
                    // CountSyntheticLocationGroupIds treats null and empty the same way, so Equals
                    // is not affected.
                    if (0 < count)
                    {
                        if (null == this._listSyntheticLocationGroupIds)
                        {
                            this._listSyntheticLocationGroupIds = new List<int>(count);
                        }

                        for (; index < count; index++)
                        {
                            this._listSyntheticLocationGroupIds.Add(reader.ReadInt32());
                        }
                    }

                    if (_versionReport > 5)
                    {
                        // ReadInt16 is signed. A count above 32767 cannot occur because the writer
                        // caps it there; a negative value read from a corrupt stream skips the
                        // loop.
                        count = reader.ReadInt16();
                    }
                    else
                    {
                        count = reader.ReadByte();
                    }

                    if (0 < count)
                    {
                        if (null == this._dictionarySyntheticLocationIds)
                        {
                            this._dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
                        }

                        index = 0;

                        for (; index < count; index++)
                        {
                            // The value is always true because the binary form carries only the
                            // keys.
                            this._dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
                        }
                    }

                    if (_versionReport > 6)
                    {
                        count = reader.ReadByte();

                        if (0 < count)
                        {
                            if (null == this._listBenchmarkIndexIds)
                            {
                                this._listBenchmarkIndexIds = new List<int>(count);
                            }

                            index = 0;

                            for (; index < count; index++)
                            {
                                this._listBenchmarkIndexIds.Add(reader.ReadInt32());
                            }
                        }

                        if (_versionReport > 7)
                        {
                            this._maxStepRuntimeSecOverride = reader.ReadInt16();

                            if (_versionReport > 8)
                            {
                                reader.ReadDateTime(ref this._startTime);
                                reader.ReadDateTime(ref this._endTime);
                                this._testScheduleId = reader.ReadInt32();
                                this._maintenanceScheduleId = reader.ReadInt32();
                                this._displayTestType = (AvailableDisplayTestType)reader.ReadByte();
                                this._emulatedPlusUserAgentType = (AvailableUserAgentType)reader.ReadByte();
                                reader.ReadVarString2(ref this._url);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a value indicating whether this instance equals another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>Returns <c>true</c> if this instance equals the other instance; otherwise, <c>false</c>.</returns>
        public bool Equals(ReportFeederTestFlyweight other)
        {
            // VersionReport counts toward equality only when neither side came from JSON, because
            // a JSON read always sets the current version.
            if (base.Equals(other) &&
                (_deserializedUsingDictionary || other._deserializedUsingDictionary || _versionReport.Equals(other._versionReport)) &&
                _testBitFlags.Equals(other._testBitFlags) &&
                _testType.Equals(other._testType) &&
                _runMinuteBitFlags.Equals(other._runMinuteBitFlags) &&
                _utilizeAdvancedSettingTypeId.Equals(other._utilizeAdvancedSettingTypeId) &&
                _utilizeScheduleSettingTypeId.Equals(other._utilizeScheduleSettingTypeId) &&
                _roundRobinAmount.Equals(other._roundRobinAmount) &&
                _roundRobinType.Equals(other._roundRobinType) &&
                _crossLevelTestBitFlags.Equals(other._crossLevelTestBitFlags) &&

                _maxStepRuntimeSecOverride.Equals(other._maxStepRuntimeSecOverride)
                && _startTime.Equals(other._startTime)
                && _endTime.Equals(other._endTime)
                && _testScheduleId.Equals(other._testScheduleId)
                && _maintenanceScheduleId.Equals(other._maintenanceScheduleId)
                && _displayTestType.Equals(other._displayTestType)
                && _emulatedPlusUserAgentType.Equals(other._emulatedPlusUserAgentType)
                && string.Equals(_url, other._url)
                && CountBenchmarkIndexIds.Equals(other.CountBenchmarkIndexIds)
                && CountSyntheticLocationGroupIds.Equals(other.CountSyntheticLocationGroupIds)
                && CountSyntheticLocationIds.Equals(other.CountSyntheticLocationIds)
                && CountAdditionalAlertGroupIds.Equals(other.CountAdditionalAlertGroupIds))
            {
                bool returnValue = true;
                int count = CountSyntheticLocationGroupIds;
                int index;

                if (0 < count)
                {
                    index = 0;

                    for (; index < count; index++)
                    {
                        returnValue = this._listSyntheticLocationGroupIds[index].Equals(
                        other._listSyntheticLocationGroupIds[index]);

                        if (!returnValue)
                        {
                            break;
                        }
                    }
                }

                count = CountSyntheticLocationIds;

                if (returnValue && 0 < count)
                {
                    foreach (var keyValuePair in _dictionarySyntheticLocationIds)
                    {
                        // A missing key, or a location flagged differently on the other side, makes
                        // the result unequal and ends the loop.
                        returnValue = other._dictionarySyntheticLocationIds.TryGetValue(keyValuePair.Key, out var otherValue) && otherValue == keyValuePair.Value;
                        if (!returnValue)
                        {
                            break;
                        }
                    }
                }

                count = CountBenchmarkIndexIds;

                if (returnValue && 0 < count)
                {
                    index = 0;

                    for (; index < count; index++)
                    {
                        returnValue = this._listBenchmarkIndexIds[index].Equals(
                        other._listBenchmarkIndexIds[index]);

                        if (!returnValue)
                        {
                            break;
                        }
                    }
                }

                count = CountAdditionalAlertGroupIds;

                if (returnValue && 0 < count)
                {
                    index = 0;

                    for (; index < count; index++)
                    {
                        returnValue = this._listAdditionalAlertGroupIds[index].Equals(
                        other._listAdditionalAlertGroupIds[index]);

                        if (!returnValue)
                        {
                            break;
                        }
                    }
                }

                return returnValue;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Randomizes the version. If no version feeder object randomize parameters are specified, no randomization will occur.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class is randomized first so that MonitorTypeBitFlags is set before the
            // user-agent branch below reads it.
            base.Randomize(parameters);

            // The version comes from RandomizeVersionReport, which offers only the current version
            // unless the caller supplies its own values. Every field below is gated on it, in the
            // same order as the binary format.
            this.VersionReport = RandomizeUtility.RandomByte(parameters, RandomizeVersionReport);

            /*
             * Version 1.1-r2 expanded the size of bit flags from 32-bit to 64-bit.
            */

            if (_versionReport > 4)
            {
                this._testBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestBitFlags);
            }
            else
            {
                this._testBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeTestBitFlags);
            }

            // Reset to defaults in case of trouble later in this function.

            this._testType = 0;
            this._utilizeAdvancedSettingTypeId = 0;
            this._utilizeScheduleSettingTypeId = 0;
            this._roundRobinAmount = 0;
            this._roundRobinType = 0;
            this._maxStepRuntimeSecOverride = 0;
            this._startTime = DateTime.MinValue;
            this._endTime = DateTime.MinValue;
            this._testScheduleId = 0;
            this._maintenanceScheduleId = 0;
            this._displayTestType = (AvailableDisplayTestType)0;
            this._emulatedPlusUserAgentType = (AvailableUserAgentType)0;
            this._url = null;
            // Additional alert groups are set to null rather than cleared, because a fresh list is
            // built below only when the drawn count is above zero.
            this._listAdditionalAlertGroupIds = null;

            this.ContinuousFrequencyMSec = null;

            if (null != this._listBenchmarkIndexIds)
            {
                this._listBenchmarkIndexIds.Clear();
            }

            if (null != this._listSyntheticLocationGroupIds)
            {
                this._listSyntheticLocationGroupIds.Clear();
            }

            if (null != this._dictionarySyntheticLocationIds)
            {
                this._dictionarySyntheticLocationIds.Clear();
            }

            if (_versionReport > 1)
            {
                this._testType = (AvailableTestType)RandomizeUtility.RandomByte(parameters, RandomizeTestTypeId);

                if (_versionReport > 2)
                {
                    this._utilizeScheduleSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeScheduleSettingTypeId);
                    this._roundRobinAmount = RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinAmount);
                    this._crossLevelTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeCrossLevelTestBitFlags);
                    this._runMinuteBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeRunMinuteBitFlags);

                    RandomizeUtility.RandomizeNumericList(ref this._listSyntheticLocationGroupIds, RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationGroupIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationGroupIds));
                    RandomizeUtility.RandomizeNumericDictionary(ref this._dictionarySyntheticLocationIds, RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationIds));

                    if (_versionReport > 3)
                    {
                        this._roundRobinType = (AvailableRoundRobinType)RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinType);

                        if (_versionReport > 6)
                        {
                            RandomizeUtility.RandomizeNumericList(ref this._listBenchmarkIndexIds, RandomizeUtility.TryGetValue(parameters, RandomizeBenchmarkIndexes), RandomizeUtility.TryGetValue(parameters, RandomizeCountBenchmarkIndexes));

                            if (_versionReport > 7)
                            {
                                // The value goes through the property so that it passes the same
                                // limit validation as real data.
                                this.MaxStepRuntimeSecOverride = RandomizeUtility.RandomShort(parameters, RandomizeMaxStepRuntimeSecOverride);

                                if (_versionReport > 8)
                                {
                                    this._startTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
                                    this._endTime = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);
                                    this._testScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeTestScheduleId);
                                    this._maintenanceScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeMaintenanceScheduleId);
                                    this._displayTestType = (AvailableDisplayTestType)RandomizeUtility.RandomByte(parameters, RandomizeDisplayTestType);

                                    // A user-agent type is drawn only for monitor types that
                                    // support one; otherwise it stays 0. GetMonitorContent shows
                                    // the field under the same condition.
                                    if (this.MonitorTypeBitFlags.HasMonitorType(AvailableMonitorType.SyntheticUserAgentSupportMask))
                                    {
                                        this._emulatedPlusUserAgentType = (AvailableUserAgentType)RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);
                                    }

                                    string urlEnglish = RandomizeUtility.RandomString(parameters, RandomizeUrl);

                                    this.Url = null != urlEnglish ? string.Format(CultureInfo.InvariantCulture, "http://www.{0}.com", urlEnglish) : null;

                                    // MaxBenchmarkIndexIds is 10, so this branch covers versions
                                    // 11 and up. Additional alert groups are drawn only from
                                    // version 11 onward.
                                    if (_versionReport > MaxBenchmarkIndexIds)
                                    {
                                        int count = RandomizeUtility.RandomInt(parameters, RandomizeCountAdditionalAlertGroupIds);

                                        if (count > 0)
                                        {
                                            this._listAdditionalAlertGroupIds = new List<int>(count);

                                            for (int index = 0; index < count; index++)
                                            {
                                                this._listAdditionalAlertGroupIds.Add(RandomizeUtility.RandomInt(parameters, RandomizeAdditionalAlertGroupId));
                                            }
                                        }

                                        if (_versionReport > 11)
                                        {
                                            // Test-level flags are redrawn only at versions 12 and
                                            // 13. At other versions they keep whatever value the
                                            // base randomization gave them.
                                            if (_versionReport == 12 || _versionReport == 13)
                                            {
                                                this.TestLevelBitFlags = RandomizeUtility.RandomLong(parameters, FeederTestFlyweight.RandomizeTestLevelBitFlags);
                                            }

                                            if (_versionReport > 12)
                                            {
                                                this._utilizeAdvancedSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeAdvancedSettingTypeId);

                                                // A continuous frequency is drawn only at version 15
                                                // and above, and only when the heartbeat RUM flag is
                                                // set, so tests without heartbeat keep it null.
                                                if (_versionReport > 14 && HasTestLevelFlag(AvailableTestLevelFlag.DoHeartbeatRumContinuousMeasurements))
                                                {
                                                    this.ContinuousFrequencyMSec = RandomizeUtility.RandomShort(parameters, RandomizeContinuousFrequencyMSec);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the monitor file content for for this instance.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The value.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            FeederScheduleJob feederScheduleJob = FeederScheduleJob.Instance;

            htmlWriter.Append(base.GetMonitorContent(format));

            htmlWriter.
            TableKeyValueRecord("Version-Report", _versionReport);

            htmlWriter.
                TableKeyValueRecord("URL", _url ?? "&nbsp;").
                TableKeyValueRecord("Test-Type", _testType).
                TableKeyValueRecord("Display-Test-Type", _displayTestType);

            if (this.MonitorTypeBitFlags.HasMonitorType(AvailableMonitorType.SyntheticUserAgentSupportMask))
            {
                htmlWriter.
                TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentType);
            }

            htmlWriter.
                TableKeyValueRecord("Utilize-Advanced-Setting", (AvailableUtilizeSettingType)this._utilizeAdvancedSettingTypeId).Tr().Td("Advanced-Settings").Td();

            // The same genealogy variables are reused for the schedule lookup below. Each resolve
            // call passes them by ref, so each call is expected to overwrite them.
            long idGenealogy = 0;
            AvailableObjectType typeGenealogy = default(AvailableObjectType);
            IAssociatedAdvancedSettingsLight advancedSettingsData = FeederInheritableTestSettingsUtility.ResolveAssociatedAdvancedSettings(this, ref idGenealogy, ref typeGenealogy);

            this.WriteInheritanceMonitorInfo(htmlWriter, idGenealogy, typeGenealogy);

            if (null != advancedSettingsData)
            {
                htmlWriter.
                Table().
                TableKeyValueHeader();

                // Additional monitor-type flags are listed only when the settings were inherited
                // and not taken from this test's own row.
                if (typeGenealogy != AvailableObjectType.TestFlyweightRowClass)
                {
                    string monitorTypeBitFlagsString = advancedSettingsData.MonitorTypeBitFlags.GetMonitorTypeBitFlagsString();

                    htmlWriter.
                        TableKeyValueRecord("Additional-Monitor-Type-Bit-Flags", monitorTypeBitFlagsString);
                }

                string testBitFlagsString = EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(advancedSettingsData.TestBitFlags);

                htmlWriter.
                    TableKeyValueRecord("Test-Bit-Flags", testBitFlagsString).
                TableEnd();
            }

            htmlWriter.TdEnd().TrEnd();

            htmlWriter.TableKeyValueRecord("Utilize-Schedule-Setting", (AvailableUtilizeSettingType)this._utilizeScheduleSettingTypeId).Tr().Td("Schedule-Settings").Td();

            FeederInheritableTestSettingsUtility.InheritableScheduleSettingsContainer scheduleSettingsData =
            FeederInheritableTestSettingsUtility.ResolveScheduleSettings(this, ref idGenealogy, ref typeGenealogy);

            WriteInheritanceMonitorInfo(htmlWriter, idGenealogy, typeGenealogy);

            if (null != scheduleSettingsData)
            {
                htmlWriter.Table().TableKeyValueHeader()

                .TableKeyValueRecord("Test-Schedule-ID", feederScheduleJob.GetMonitorAnchor(scheduleSettingsData.TestScheduleId))
                .TableKeyValueRecord("Maintenance-Schedule-ID", feederScheduleJob.GetMonitorAnchor(scheduleSettingsData.MaintenanceScheduleId));

                ITestRunSettings testRunSettings = scheduleSettingsData.RunSettings;
                string roundRobin = string.Format("{0} ({1})", testRunSettings.RoundRobinAmount, testRunSettings.RoundRobinType);
                string crossLevelTestBitFlagsString = EnumerationUtility.GetBitFlagsString<AvailableCrossLevelTestFlag>(testRunSettings.CrossLevelTestBitFlags);
                string runMinutes = string.Format("{0} [0x{1:x}]", FeederTestFlyweight.GetRunMinutes(testRunSettings.RunMinuteBitFlags), testRunSettings.RunMinuteBitFlags);
                string synteticNetworkType = ((AvailableSyntheticNetworkType)testRunSettings.SyntheticNetworkTypeId).ToString();

                htmlWriter.TableKeyValueRecord("Round-Robin", roundRobin)
                .TableKeyValueRecord("Cross-Level-Test-Bit-Flags", crossLevelTestBitFlagsString)
                .TableKeyValueRecord("Run-Minutes", runMinutes)
                .TableKeyValueRecord("Synthetic-Network-Type", synteticNetworkType)
                .TableEnd();
            }

            htmlWriter.TdEnd().TrEnd();

            htmlWriter.TableKeyValueRecord("Start-Time (UTC)", !this._startTime.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(this._startTime, DateTimeUtility.Format.Preferred) : "&nbsp;");
            htmlWriter.TableKeyValueRecord("End-Time (UTC)", !this._endTime.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(this._endTime, DateTimeUtility.Format.Preferred) : "&nbsp;");

            if (0 < this._maxStepRuntimeSecOverride)
            {
                htmlWriter.TableKeyValueRecord("Max-Step-Runtime-Sec-Override", this._maxStepRuntimeSecOverride);
            }

            int count = CountSyntheticLocationGroupIds;

            if (0 < count)
            {
                htmlWriter.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Synthetic-Location-Group-Ids ({0})", count)).Td();

                FeederSyntheticLocationGroupJob monitorQueryJob = FeederSyntheticLocationGroupJob.Instance;
                int index;

                index = 0;

                for (; index < count; index++)
                {
                    int id = this._listSyntheticLocationGroupIds[index];

                    if (0 < index)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(monitorQueryJob.GetMonitorAnchor(id));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            count = CountSyntheticLocationIds;

            FeederSyntheticLocationJob feederSyntheticLocationJobInstance = FeederSyntheticLocationJob.Instance;

            if (0 < count)
            {
                htmlWriter.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Synthetic-Location-Ids ({0})", count)).Td();

                int index = 0;

                foreach (KeyValuePair<short, bool> keyValuePair in _dictionarySyntheticLocationIds)
                {
                    int id = keyValuePair.Key;

                    if (0 < index++)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(feederSyntheticLocationJobInstance.GetMonitorAnchor(id));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            count = CountBenchmarkIndexIds;

            if (0 < count)
            {
                htmlWriter.Tr().Td(string.Format("Benchmark-Indexes ({0})", count)).Td();

                FeederBenchmarkIndexJob monitorQueryJob = FeederBenchmarkIndexJob.Instance;
                int index;

                index = 0;

                for (; index < count; index++)
                {
                    int id = this._listBenchmarkIndexIds[index];

                    if (0 < index)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(monitorQueryJob.GetMonitorAnchor(id));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            // The feeder-maintained members are read under the lock, because the feeder sets them
            // under the same lock.
            lock (this._lockObject)
            {
                count = null != this._dictionarySyntheticLocations ? this._dictionarySyntheticLocations.Count : 0;

                if (0 < count)
                {
                    htmlWriter.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Synthetic-Locations-In-Use ({0})", count)).Td();

                    int index = 0;

                    foreach (KeyValuePair<short, FeederSyntheticLocation> keyValuePair in this._dictionarySyntheticLocations)
                    {
                        if (0 < index++)
                        {
                            htmlWriter.Br();
                        }

                        htmlWriter.Append(
                        feederSyntheticLocationJobInstance.GetMonitorAnchor(keyValuePair.Key));
                    }

                    htmlWriter.TdEnd().TrEnd();
                }

                if (null != this._testRunSettings)
                {
                    // This reports where the run settings came from by checking the concrete type:
                    // a product, then a folder, and anything else is shown as Test.
                    htmlWriter.TableKeyValueRecord("Test-Run-Settings-Type", null != this._testRunSettings as FeederProduct ? "Product" : null != this._testRunSettings as FeederTestFolder ? "Folder" : "Test");
                }
            }

            count = CountAdditionalAlertGroupIds;

            if (0 < count)
            {
                htmlWriter.Tr().Td(string.Format("Additional-Alert-Groups ({0})", count)).Td();

                for (var index = 0; index < count; index++)
                {
                    if (0 < index)
                    {
                        htmlWriter.Br();
                    }

                    htmlWriter.Append(
                    FeederAlertGroupJob.Instance.GetMonitorAnchor(this._listAdditionalAlertGroupIds[index]));
                }

                htmlWriter.TdEnd().TrEnd();
            }

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Gets a flag indicating whether this instance has the given test flag.
        /// </summary>
        /// <param name="flag">The flag.</param>
        /// <returns><c>True</c> if has flag.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public bool HasTestFlag(AvailableTestFlag flag)
        {
            // The flag's enum value is its bit position in the 64-bit flag word.
            return FeederTestFlyweight.HasFlag(this._testBitFlags, (byte)flag);
        }

        /// <summary>
        /// Sets a test flag.
        /// </summary>
        /// <param name="flag">The flag.</param>
        /// <param name="value">Flag value.</param>
        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = ".Ids.")]
        public void SetTestFlag(AvailableTestFlag flag, bool value)
        {
            FeederTestFlyweight.SetFlag(ref this._testBitFlags, (byte)flag, value);
        }

        /// <summary>
        /// Adds an additional benchmark index identifier.
        /// </summary>
        /// <param name="id">The identifier to add not to exceed <see cref="MaxBenchmarkIndexIds"/></param>
        /// <returns>Returns <c>true</c> if the identifier did not exceed the maximum number of allowed addtional benchmark indexes; otherwise, <c>false</c>.</returns>
        public bool AddBenchmarkIndexId(int id)
        {
            // Identifiers of zero or below are rejected without creating the list.
            if (0 >= id)
            {
                return false;
            }

            if (null == _listBenchmarkIndexIds)
            {
                // DO NOT RETURN READ-ONLY.

                this._listBenchmarkIndexIds = new List<int>();
            }

            // No more than 10 entries are accepted, matching the byte-sized, 10-capped count in
            // the binary format.
            bool addedValue = MaxBenchmarkIndexIds > this._listBenchmarkIndexIds.Count;

            if (addedValue)
            {
                this._listBenchmarkIndexIds.Add(id);
            }

            return addedValue;
        }

        /// <summary>
        /// Adds an additional synthetic location group identifier.
        /// </summary>
        /// <param name="id">The identifier to add, the total not to exceed 255.</param>
        /// <returns>Returns <c>true</c> if the identifier did not exceed the maximum number of allowed additional synthetic location group identifiers; otherwise, <c>false</c>.</returns>
        public bool AddSyntheticLocationGroupId(int id)
        {
            if (0 >= id)
            {
                return false;
            }

            if (null == _listSyntheticLocationGroupIds)
            {
                // DO NOT RETURN READ-ONLY.

                this._listSyntheticLocationGroupIds = new List<int>();
            }

            bool addedValue = 255 > this._listSyntheticLocationGroupIds.Count;

            if (addedValue)
            {
                this._listSyntheticLocationGroupIds.Add(id);
            }

            return addedValue;
        }

        /// <summary>
        /// Adds an additional synthetic location identifier.
        /// </summary>
        /// <param name="id">The identifier to add, the total not to exceed 32767.</param>
        /// <returns>Returns <c>true</c> if the identifier did not exceed the maximum number of allowed additional synthetic location identifiers; otherwise, <c>false</c>.</returns>
        public bool AddSyntheticLocationId(short id)
        {
            if (0 >= id)
            {
                return false;
            }

            if (null == _dictionarySyntheticLocationIds)
            {
                // DO NOT RETURN READ-ONLY.

                this._dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
            }

            // The ceiling matches the Int16 count written from version 6. Re-adding a key that
            // already exists only sets it to true again, but it is still refused once the
            // dictionary is full.
            bool addedValue = 32767 > this._dictionarySyntheticLocationIds.Count;

            if (addedValue)
            {
                this._dictionarySyntheticLocationIds[id] = true;
            }

            return addedValue;
        }

        /// <summary>
        /// Adds an additional alert group identifier.
        /// </summary>
        /// <param name="id">The identifier to add, the total not to exceed 255.</param>
        /// <returns>Returns <c>true</c> if the identifier did not exceed the maximum number of allowed addtional alert groups; otherwise, <c>false</c>.</returns>
        public bool AddAdditionalAlertGroupId(int id)
        {
            if (0 >= id)
            {
                return false;
            }

            if (null == _listAdditionalAlertGroupIds)
            {
                // DO NOT RETURN READ-ONLY.

                this._listAdditionalAlertGroupIds = new List<int>();
            }

            // There is no binary field for these identifiers; the 255 ceiling applies only within
            // this method.
            bool addedValue = 255 > this._listAdditionalAlertGroupIds.Count;

            if (addedValue)
            {
                this._listAdditionalAlertGroupIds.Add(id);
            }

            return addedValue;
        }

        /// <summary>
        /// Updates growing totals based upon the supplied Synthetic Node summary data settings.
        /// </summary>
        /// <param name="summaryDataSettings">The Synthetic Node summary data settings.</param>
        public void Update(BackEndDataObjects.SyntheticNode.SyntheticNodeSummaryDataSettings summaryDataSettings)
        {
            // All three totals are replaced under one lock, so a reader holding the lock never
            // sees a mix of old and new totals.
            lock (this._lockObject)
            {
                this._expectedSyntheticTestRunsPerReportWindow = summaryDataSettings.ExpectedSyntheticTestRunsPerReportWindow;
                this._totalTargetedBgpPeers = summaryDataSettings.TotalTargetedBgpPeers;
                this._totalTargetedSyntheticNodes = summaryDataSettings.TotalTargetedSyntheticNodes;
            }
        }
    }
}
