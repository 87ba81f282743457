/*
 * Holds the extra test settings the reporting process needs on top of the base feeder test
 * flyweight: scheduling, round-robin and flag values, the URL, and the IDs of synthetic locations,
 * location groups, benchmark indexes and extra alert groups. Values arrive from an EF Test row,
 * from a copy, from a JSON key/value dictionary (Write/Read) or from a versioned binary record
 * (WriteNoEndOfRecord/ReadNoEndOfRecord), and Randomize generates them for round-trip tests. A
 * separate VersionReport byte, distinct from the base Version, decides which fields the binary and
 * random paths touch, so those paths must stay in step with each other. Objects linked at
 * reporting time, such as the alert group, client, division, resolved locations and settings, sit
 * behind one lock object, and several of them are assigned only through internal setters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    ///     A special version of the FeederTestFlyweight class plus some additional data needed by the reporting process
    /// </summary>
    [DataContract]
    public class ReportFeederTestFlyweight : FeederTestFlyweight, IEquatable<ReportFeederTestFlyweight>, IComparable<ReportFeederTestFlyweight>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBenchmarkIndex, IHasSyntheticLocations
    {
        /// <summary>
        ///     Current version
        /// </summary>
        public const byte CurrentVersionValueReport = 15;

        /// <summary>
        /// Used as the prefix of every Randomize key below, so a key reads like
        /// "ReportFeederTestFlyweight.Url" and does not match any key that lacks this prefix when
        /// callers pass one shared parameter dictionary.
        /// </summary>
        private const string ClassName = nameof(ReportFeederTestFlyweight);

        /// <summary>
        /// Each key is bound to one RandomizeParameter further down, and Randomize hands that
        /// parameter to RandomizeUtility together with the caller's dictionary.
        /// RandomizeVersionReportKey is also passed to RandomizeUtility.GetVersionParameters as the
        /// key that carries the report version.
        /// </summary>
        public const string RandomizeVersionReportKey = ClassName + ".Version";
        public const string RandomizeAdditionalAlertGroupIdKey = ClassName + ".AdditionalAlertGroupId";
        public const string RandomizeBenchmarkIndexesKey = ClassName + ".BenchmarkIndexes";
        public const string RandomizeContinuousFrequencyMSecKey = ClassName + ".ContinuousFrequencyMSec";
        public const string RandomizeCountAdditionalAlertGroupIdsKey = ClassName + ".CountAdditionalAlertGroupIds";
        public const string RandomizeCountBenchmarkIndexesKey = ClassName + ".CountBenchmarkIndexes";
        public const string RandomizeCountSyntheticLocationGroupIdsKey = ClassName + ".CountSyntheticLocationGroupIds";
        public const string RandomizeCountSyntheticLocationIdsKey = ClassName + ".CountSyntheticLocationIds";
        public const string RandomizeCrossLevelTestBitFlagsKey = ClassName + ".CrossLevelTestBitFlags";
        public const string RandomizeDisplayTestTypeKey = ClassName + ".DisplayTestType";
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = ClassName + ".EmulatedPlusUserAgentTypeId";
        public const string RandomizeEndTimeKey = ClassName + ".EndTime";
        public const string RandomizeMaintenanceScheduleIdKey = ClassName + ".MaintenanceScheduleId";
        public const string RandomizeMaxStepRuntimeSecOverrideKey = ClassName + ".MaxStepRuntimeSecOverride";
        public const string RandomizeRoundRobinAmountKey = ClassName + ".RoundRobinAmount";
        public const string RandomizeRoundRobinTypeKey = ClassName + ".RoundRobinType";
        public const string RandomizeRunMinuteBitFlagsKey = ClassName + ".RunMinuteBitFlags";
        public const string RandomizeStartTimeKey = ClassName + ".StartTime";
        public const string RandomizeSyntheticLocationGroupIdsKey = ClassName + ".SyntheticLocationGroupIds";
        public const string RandomizeSyntheticLocationIdsKey = ClassName + ".SyntheticLocationIds";
        public const string RandomizeTestBitFlagsKey = ClassName + ".TestBitFlags";
        public const string RandomizeTestScheduleIdKey = ClassName + ".TestScheduleId";
        public const string RandomizeTestTypeIdKey = ClassName + ".TestTypeId";
        public const string RandomizeUrlKey = ClassName + ".Url";
        public const string RandomizeUtilizeAdvancedSettingTypeIdKey = ClassName + ".UtilizeAdvancedSettingTypeId";
        public const string RandomizeUtilizeScheduleSettingTypeIdKey = ClassName + ".UtilizeScheduleSettingTypeId";

        /// <summary>
        /// Upper bound on the benchmark index list. AddBenchmarkIndexId refuses an eleventh ID, and
        /// WriteNoEndOfRecord writes at most this many entries behind a single count byte.
        /// </summary>
        private const int MaxBenchmarkIndexIds = 10;

        #region JsonStuff

        /// <summary>
        /// Short keys for the JSON dictionary used by Write and Read. base.Write and base.Read use
        /// the same dictionary, so a key here that the base class also uses would overwrite that
        /// entry or be overwritten by it. Renaming a key stops Read from finding values stored
        /// under the old name.
        /// </summary>
        private const string JsonKeyContinuousFrequencyMSec = "CF";
        private const string JsonKeyCrossLevelTestBitFlags = "CL";
        private const string JsonKeyDictionarySyntheticLocationIds = "DL";
        private const string JsonKeyDisplayTestType = "DT";
        private const string JsonKeyEmulatedPlusUserAgentType = "EP";
        private const string JsonKeyEndTime = "ET"; // Keeping short because it only applies to transactional
        private const string JsonKeyListAdditionalAlertGroupIds = "LAG";
        private const string JsonKeyListBenchmarkIndexIds = "LB";
        private const string JsonKeyListSyntheticLocationGroupIds = "LS";
        private const string JsonKeyMaintenanceScheduleId = "MS";
        private const string JsonKeyMaxStepRuntimeSecOverride = "M"; // Keeping short because it only applies to transactional
        private const string JsonKeyRoundRobinAmount = "RR";
        private const string JsonKeyRoundRobinType = "R"; // Keeping short because it only applies to transactional
        private const string JsonKeyRunMinuteBitFlags = "RM";
        private const string JsonKeyStartTime = "ST"; // Keeping short because it only applies to transactional
        private const string JsonKeyTestBitFlags = "TB";
        private const string JsonKeyTestScheduleId = "TS";
        private const string JsonKeyTestType = "TT";
        private const string JsonKeyUrl = "U"; // Keeping short because it only applies to transactional
        private const string JsonKeyUtilizeAdvancedSettingTypeId = "UV";
        private const string JsonKeyUtilizeScheduleSettingTypeId = "US";

        #endregion


        /// <summary>
        /// Default random parameters matched to the keys above. The version parameter defaults to
        /// CurrentVersionValueReport, so Randomize produces current-version objects unless the
        /// caller's dictionary says otherwise.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionReport = new RandomizeParameter(RandomizeVersionReportKey, CurrentVersionValueReport);
        private static readonly RandomizeParameter RandomizeAdditionalAlertGroupId = new RandomizeParameter(RandomizeAdditionalAlertGroupIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeBenchmarkIndexes = new RandomizeParameter(RandomizeBenchmarkIndexesKey, 1, 100);
        private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec = new RandomizeParameter(RandomizeContinuousFrequencyMSecKey, 1, 10000);
        private static readonly RandomizeParameter RandomizeCountAdditionalAlertGroupIds = new RandomizeParameter(RandomizeCountAdditionalAlertGroupIdsKey, 0, 2);
        private static readonly RandomizeParameter RandomizeCountBenchmarkIndexes = new RandomizeParameter(RandomizeCountBenchmarkIndexesKey, 0, 0, 0, 0, 1, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeCountSyntheticLocationGroupIds = new RandomizeParameter(RandomizeCountSyntheticLocationGroupIdsKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountSyntheticLocationIds = new RandomizeParameter(RandomizeCountSyntheticLocationIdsKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCrossLevelTestBitFlags = new RandomizeParameter(RandomizeCrossLevelTestBitFlagsKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeDisplayTestType = new RandomizeParameter(RandomizeDisplayTestTypeKey, 0, 11);
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(RandomizeEmulatedPlusUserAgentTypeIdKey, 0, 4);
        private static readonly RandomizeParameter RandomizeEndTime = new RandomizeParameter(RandomizeEndTimeKey, 1, 100);
        private static readonly RandomizeParameter RandomizeMaintenanceScheduleId = new RandomizeParameter(RandomizeMaintenanceScheduleIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride = new RandomizeParameter(RandomizeMaxStepRuntimeSecOverrideKey, 0, 0, 0, 0, 0, 0, 5, 10, 15, 20, 30, 60, 90, 120);
        private static readonly RandomizeParameter RandomizeRoundRobinAmount = new RandomizeParameter(RandomizeRoundRobinAmountKey, 0, 0, 0, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeRoundRobinType = new RandomizeParameter(RandomizeRoundRobinTypeKey, 0, 2);
        private static readonly RandomizeParameter RandomizeRunMinuteBitFlags = new RandomizeParameter(RandomizeRunMinuteBitFlagsKey, 37191016277640225L, 1127000493261825L, 35185445863425L, 1099512676353L, 1073741825L, 0L);
        private static readonly RandomizeParameter RandomizeStartTime = new RandomizeParameter(RandomizeStartTimeKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticLocationGroupIds = new RandomizeParameter(RandomizeSyntheticLocationGroupIdsKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticLocationIds = new RandomizeParameter(RandomizeSyntheticLocationIdsKey, 1, 100);
        private static readonly RandomizeParameter RandomizeTestBitFlags = new RandomizeParameter(RandomizeTestBitFlagsKey, 0L, long.MaxValue);
        private static readonly RandomizeParameter RandomizeTestScheduleId = new RandomizeParameter(RandomizeTestScheduleIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeTestTypeId = new RandomizeParameter(RandomizeTestTypeIdKey, 0, 0, 0, 2, 1, 3);
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.LowerCase, 8, 24);
        private static readonly RandomizeParameter RandomizeUtilizeAdvancedSettingTypeId = new RandomizeParameter(RandomizeUtilizeAdvancedSettingTypeIdKey, 3, 0, 1);
        private static readonly RandomizeParameter RandomizeUtilizeScheduleSettingTypeId = new RandomizeParameter(RandomizeUtilizeScheduleSettingTypeIdKey, 3, 0, 1);

        /// <summary>
        /// Backing fields for the report settings. Enum-typed fields are cast to and from bytes in
        /// the binary format and to longs in JSON, so their underlying values must fit in a byte.
        /// </summary>
        private AvailableDisplayTestType _displayTestType;
        private AvailableRoundRobinType _roundRobinType;
        private AvailableTestType _testType;
        private AvailableUserAgentType _emulatedPlusUserAgentType;
        private byte _roundRobinAmount;
        /// <summary>
        /// Compared with AvailableUtilizeSettingType values by UtilizeAdvancedSettingParent and
        /// UtilizeAdvancedSettingSpecific. Only the Test constructor, the copy constructor, JSON
        /// Read and Randomize from version 13 set it, and ReadNoEndOfRecord resets it to 0.
        /// </summary>
        private byte _utilizeAdvancedSettingTypeId;
        private byte _utilizeScheduleSettingTypeId;
        private DateTime _endTime;
        private DateTime _startTime;
        /// <summary>
        /// Int-sized flags shown in GetMonitorContent through AvailableCrossLevelTestFlag. In the
        /// binary record they sit in the version 3 block right after the round-robin amount.
        /// </summary>
        private int _crossLevelTestBitFlags;
        private int _maintenanceScheduleId;
        private int _testScheduleId;
        /// <summary>
        /// The three ID lists stay null until something adds to them. Every Count property treats
        /// null as zero, so both null and empty read as "no IDs".
        /// </summary>
        private List<int> _listAdditionalAlertGroupIds;
        private List<int> _listBenchmarkIndexIds;
        private List<int> _listSyntheticLocationGroupIds;
        private long _runMinuteBitFlags;
        /// <summary>
        /// Bits addressed by AvailableTestFlag through HasTestFlag and SetTestFlag. In binary
        /// records before report version 5 only the low 32 bits are stored.
        /// </summary>
        private long _testBitFlags;
        private short _maxStepRuntimeSecOverride;
        /// <summary>
        /// Keyed by synthetic location ID in ascending order, with a bool flag per key. JSON keeps
        /// the flags, while the binary record stores keys only and reading sets every flag to true.
        /// </summary>
        private SortedDictionary<short, bool> _dictionarySyntheticLocationIds;
        private string _url;
        /// <summary>
        /// Set to true by Read (JSON) and to false by ReadNoEndOfRecord. Equals skips comparing
        /// VersionReport when either side came from JSON, because Read always sets the version to
        /// the current value instead of a stored one.
        /// </summary>
        private bool _deserializedUsingDictionary;

        /// <summary>
        /// Field initializers still run here, so _versionReport starts at CurrentVersionValueReport
        /// and _lockObject is a fresh object. All lists and dictionaries start null.
        /// </summary>
        public ReportFeederTestFlyweight()
        {
        }

        /// <summary>
        /// The ID goes to the base class. Every report-specific field keeps its initializer or its
        /// default.
        /// </summary>
        public ReportFeederTestFlyweight(long id) : base(id)
        {
        }

        /// <summary>
        /// Copies one EF Test row. Nullable columns become 0 or the type default through
        /// GetValueOrDefault, so a null RoundRobinTypeId becomes round-robin type 0 and a null
        /// EndTime becomes DateTime.MinValue. MaxStepRuntimeSecOverride and Url go through their
        /// setters, so the row's override passes
        /// FeederTest.MaxStepRuntimeSecOverrideLimits.Validate and the URL passes
        /// ConfigParameter.SetMember. The ID lists and location dictionary are not taken from the
        /// row and stay null.
        /// </summary>
        public ReportFeederTestFlyweight(Test data) : base(data)
        {
            _versionReport = CurrentVersionValueReport;
            _lockObject = new object();

            _roundRobinAmount = data.RoundRobinAmount.GetValueOrDefault();
            _roundRobinType = (AvailableRoundRobinType) data.RoundRobinTypeId.GetValueOrDefault();
            _testBitFlags = data.TestBitFlags.GetValueOrDefault();
            _testType = (AvailableTestType) data.TestTypeId;
            _utilizeAdvancedSettingTypeId = data.UtilizeAdvancedSettingTypeId;
            _utilizeScheduleSettingTypeId = data.UtilizeScheduleSettingTypeId;
            _runMinuteBitFlags = data.RunMinuteBitFlags.GetValueOrDefault();
            _crossLevelTestBitFlags = data.CrossLevelTestBitFlags.GetValueOrDefault();

            MaxStepRuntimeSecOverride = data.MaxStepRuntimeSecOverride.GetValueOrDefault();

            _startTime = data.StartTime;
            _endTime = data.EndTime.GetValueOrDefault();
            _testScheduleId = data.TestScheduleId.GetValueOrDefault();
            _maintenanceScheduleId = data.MaintenanceScheduleId.GetValueOrDefault();
            _displayTestType = (AvailableDisplayTestType) data.DisplayTestTypeId;
            _emulatedPlusUserAgentType = (AvailableUserAgentType) data.EmulatedPlusUserAgentTypeId.GetValueOrDefault();

            Url = data.Url;
            ContinuousFrequencyMSec = data.ContinuousFrequencyMSec;
        }

        /// <summary>
        /// Scalars are copied directly. Each collection is copied into a new instance only when the
        /// source holds at least one item, so an empty source list leaves null here, which every
        /// Count property and Equals treat the same as empty. Among the lock-guarded members only
        /// the expected test runs count is copied. The copy starts without alert group, client,
        /// division, resolved locations, run settings or BGP and node totals, and it gets its own
        /// lock object from the field initializer.
        /// </summary>
        public ReportFeederTestFlyweight(ReportFeederTestFlyweight copyFrom) : base(copyFrom)
        {
            ContinuousFrequencyMSec = copyFrom.ContinuousFrequencyMSec;
            _crossLevelTestBitFlags = copyFrom._crossLevelTestBitFlags;
            _displayTestType = copyFrom._displayTestType;
            _emulatedPlusUserAgentType = copyFrom._emulatedPlusUserAgentType;
            _endTime = copyFrom._endTime;
            _expectedSyntheticTestRunsPerReportWindow = copyFrom._expectedSyntheticTestRunsPerReportWindow;
            _maintenanceScheduleId = copyFrom._maintenanceScheduleId;
            _maxStepRuntimeSecOverride = copyFrom._maxStepRuntimeSecOverride;
            _roundRobinAmount = copyFrom._roundRobinAmount;
            _roundRobinType = copyFrom._roundRobinType;
            _runMinuteBitFlags = copyFrom._runMinuteBitFlags;
            _startTime = copyFrom._startTime;
            _testBitFlags = copyFrom._testBitFlags;
            _testScheduleId = copyFrom._testScheduleId;
            _testType = copyFrom._testType;
            _url = copyFrom._url;
            _utilizeAdvancedSettingTypeId = copyFrom._utilizeAdvancedSettingTypeId;
            _utilizeScheduleSettingTypeId = copyFrom._utilizeScheduleSettingTypeId;

            _versionReport = copyFrom._versionReport;

            var count = copyFrom._dictionarySyntheticLocationIds?.Count ?? 0;
            if (0 < count)
                _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>(copyFrom._dictionarySyntheticLocationIds);
            count = copyFrom._listAdditionalAlertGroupIds?.Count ?? 0;
            if (0 < count)
                _listAdditionalAlertGroupIds = new List<int>(copyFrom._listAdditionalAlertGroupIds);
            count = copyFrom._listBenchmarkIndexIds?.Count ?? 0;
            if (0 < count)
                _listBenchmarkIndexIds = new List<int>(copyFrom._listBenchmarkIndexIds);
            count = copyFrom._listSyntheticLocationGroupIds?.Count ?? 0;
            if (0 < count)
                _listSyntheticLocationGroupIds = new List<int>(copyFrom._listSyntheticLocationGroupIds);
        }

        #region Properties

        #region DataMember Properties

        /// <summary>
        /// Null means no frequency is set. Write passes null as the JSON default for this entry,
        /// and Read falls back to null when the key is absent.
        /// </summary>
        [DataMember]
        public short? ContinuousFrequencyMSec { get; set; }

        /// <summary>
        /// Always a plain short, computed by GetContinuousFrequnencyMSecToUseHeartbeat from the
        /// nullable value, so callers need no null check.
        /// </summary>
        public short ContinuousFrequencyMSecToUseHeartbeat => GetContinuousFrequnencyMSecToUseHeartbeat(ContinuousFrequencyMSec);

        /// <summary>
        /// Each count reads 0 when the backing collection is null. The loops in Equals,
        /// WriteNoEndOfRecord and GetMonitorContent rely on these counts to skip null collections.
        /// </summary>
        public int CountAdditionalAlertGroupIds => _listAdditionalAlertGroupIds != null ? _listAdditionalAlertGroupIds.Count : 0;
        public int CountBenchmarkIndexIds => _listBenchmarkIndexIds != null ? _listBenchmarkIndexIds.Count : 0;
        public int CountSyntheticLocationGroupIds => _listSyntheticLocationGroupIds != null ? _listSyntheticLocationGroupIds.Count : 0;
        public int CountSyntheticLocationIds => _dictionarySyntheticLocationIds != null ? _dictionarySyntheticLocationIds.Count : 0;

        /// <summary>
        /// Returns the live dictionary, not a copy, and may be null. Changes made through it affect
        /// this object's serialization and equality.
        /// </summary>
        public IDictionary<short, bool> DictionarySyntheticLocationIds => _dictionarySyntheticLocationIds;

        public AvailableDisplayTestType DisplayTestType
        {
            get { return _displayTestType; }
            set { _displayTestType = value; }
        }

        /// <summary>
        /// Stored as one bit of _testBitFlags, so setting it changes TestBitFlags and what Write
        /// and WriteNoEndOfRecord emit.
        /// </summary>
        public bool DoContentZones
        {
            get { return HasTestFlag(AvailableTestFlag.DoContentZoneLevel); }
            set { SetTestFlag(AvailableTestFlag.DoContentZoneLevel, value); }
        }

        public bool DoCustomReports
        {
            get { return HasTestFlag(AvailableTestFlag.DoCustomReports); }
            set { SetTestFlag(AvailableTestFlag.DoCustomReports, value); }
        }

        /// <summary>
        ///     Some tests should perform host collection for debugging and analysis.  Default is <c>false</c>.
        /// </summary>
        public bool DoHostCollection
        {
            get { return HasTestFlag(AvailableTestFlag.DoHostCollection); }
            set { SetTestFlag(AvailableTestFlag.DoHostCollection, value); }
        }

        /// <summary>
        ///     Some tests should be able to pause alert generation on errors.  Default state is <c>false</c>.
        /// </summary>
        public bool DoPauseAlerts
        {
            // From report version 12 the state lives in the base's test-level flags, and a Locked
            // test also reads as paused. The setter changes only PauseAlerts, so setting false on
            // a locked test still reads back true. Below version 12 the PauseAlerts bit of
            // _testBitFlags is used instead, so one object answers from different storage
            // depending on VersionReport.
            get
            {
                if (VersionReport >= 12)
                    return HasTestLevelFlag(AvailableTestLevelFlag.PauseAlerts) || HasTestLevelFlag(AvailableTestLevelFlag.Locked);
                else
                    return HasTestFlag(AvailableTestFlag.PauseAlerts);
            }
            set
            {
                if (VersionReport >= 12)
                    SetTestLevelFlag(AvailableTestLevelFlag.PauseAlerts, value);
                else
                    SetTestFlag(AvailableTestFlag.PauseAlerts, value);
            }
        }

        /// <summary>
        ///     Special case use of the test for the routing reports alert type.
        /// </summary>
        public bool DoPauseAlertsOrNoSettings => DoPauseAlerts || UtilizeAlertSettingNoSettings;

        public AvailableUserAgentType EmulatedPlusUserAgentTypeId
        {
            get { return _emulatedPlusUserAgentType; }
            set { _emulatedPlusUserAgentType = value; }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        /// True only for the NodeToNode test type. Any other type, including the Uptime default
        /// that ReadNoEndOfRecord and Randomize set first, gives false.
        /// </summary>
        public bool IsTestTypeNodeToNode => _testType == AvailableTestType.NodeToNode;


        public bool IsTestTypeTransactional => _testType == AvailableTestType.Transactional;

        /// <summary>
        /// The setter discards the assigned value, so a serializer writing this member leaves the
        /// list as it was. The list changes only through AddAdditionalAlertGroupId, JSON Read, the
        /// copy constructor and Randomize.
        /// </summary>
        [DataMember]
        public IList<int> ListAdditionalAlertGroupIds
        {
            get { return _listAdditionalAlertGroupIds; }
            set { /* Do Nothing */ }
        }

        /// <summary>
        /// Both return the live lists, which may be null. Callers that add items directly bypass
        /// the zero-or-negative check and the caps of the Add methods.
        /// </summary>
        public IList<int> ListBenchmarkIndexIds => _listBenchmarkIndexIds;
        public IList<int> ListSyntheticLocationGroupIds => _listSyntheticLocationGroupIds;

        public int MaintenanceScheduleId
        {
            get { return _maintenanceScheduleId; }
            set { _maintenanceScheduleId = value; }
        }

        /// <summary>
        /// Only assignments through this setter go through
        /// FeederTest.MaxStepRuntimeSecOverrideLimits.Validate. The Test constructor and Randomize
        /// use the setter, while both Read methods and the copy constructor assign the field
        /// directly.
        /// </summary>
        [DataMember]
        public short MaxStepRuntimeSecOverride
        {
            get { return _maxStepRuntimeSecOverride; }
            set { _maxStepRuntimeSecOverride = FeederTest.MaxStepRuntimeSecOverrideLimits.Validate(value); }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public int TestScheduleId
        {
            get { return _testScheduleId; }
            set { _testScheduleId = value; }
        }

        /// <summary>
        ///     Flags for multiple options.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public long TestBitFlags
        {
            get { return _testBitFlags; }
            set { _testBitFlags = value; }
        }

        /// <summary>
        ///     The style of monitor test
        /// </summary>
        [DataMember]
        public AvailableTestType TestType
        {
            get { return _testType; }
            set { _testType = value; }
        }

        /// <summary>
        /// Assignment goes through ConfigParameter.SetMember with a 2048 limit and the Randomize
        /// option, keyed by RandomizeUrlKey. Read, ReadNoEndOfRecord and the copy constructor write
        /// _url directly.
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey, ConfigParameter.SetMemberOptions.None | ConfigParameter.SetMemberOptions.Randomize); }
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public byte UtilizeAdvancedSettingTypeId
        {
            get { return _utilizeAdvancedSettingTypeId; }
            set { _utilizeAdvancedSettingTypeId = value; }
        }

        /// <summary>
        /// Both helpers test the raw byte against AvailableUtilizeSettingType. Any other value
        /// makes both false.
        /// </summary>
        public bool UtilizeAdvancedSettingParent => _utilizeAdvancedSettingTypeId == (byte) AvailableUtilizeSettingType.ParentBased;

        public bool UtilizeAdvancedSettingSpecific => _utilizeAdvancedSettingTypeId == (byte) AvailableUtilizeSettingType.TestSpecific;

        [DataMember]
        public byte UtilizeScheduleSettingTypeId
        {
            get { return _utilizeScheduleSettingTypeId; }
            set { _utilizeScheduleSettingTypeId = value; }
        }


        public bool UtilizeScheduleSettingParent => _utilizeScheduleSettingTypeId == (byte) AvailableUtilizeSettingType.ParentBased;
        public bool UtilizeScheduleSettingSpecific => _utilizeScheduleSettingTypeId == (byte) AvailableUtilizeSettingType.TestSpecific;

        /// <summary>
        /// Report version, kept apart from the base Version. It decides which blocks the binary
        /// record and Randomize include, and DoPauseAlerts chooses its storage from it.
        /// </summary>
        private byte _versionReport = CurrentVersionValueReport;

        /// <summary>
        /// The setter passes the value through BaseVersionedData.ValidateVersionForReading against
        /// CurrentVersionValueReport. ReadNoEndOfRecord and Read assign the field without that
        /// call.
        /// </summary>
        [DataMember]
        public byte VersionReport
        {
            get { return _versionReport; }

            set
            {
                _versionReport = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueReport);
            }
        }


        /// <summary>
        /// One lock shared by every reporting-time link below, by Update and by the in-use
        /// locations part of GetMonitorContent. The plain settings properties above are not guarded
        /// by it.
        /// </summary>
        private object _lockObject = new object();
        private FeederAlertGroup _alertGroup;

        /// <summary>
        /// The alert group, advanced settings, resolved locations and run settings can be replaced
        /// only from inside this assembly. Client, Division and the counters below have public
        /// setters.
        /// </summary>
        public FeederAlertGroup AlertGroup
        {
            get
            {
                lock (_lockObject)
                {
                    return _alertGroup;
                }
            }
            internal set
            {
                lock (_lockObject)
                {
                    _alertGroup = value;
                }
            }
        }

        private IAssociatedAdvancedSettingsLight _associatedAdvancedSettings;

        public IAssociatedAdvancedSettingsLight AssociatedAdvancedSettings
        {
            get
            {
                lock (_lockObject)
                {
                    return _associatedAdvancedSettings;
                }
            }
            internal set
            {
                lock (_lockObject)
                {
                    _associatedAdvancedSettings = value;
                }
            }
        }


        private FeederClient _client;

        public FeederClient Client
        {
            get
            {
                lock (_lockObject)
                {
                    return _client;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _client = value;
                }
            }
        }

        /// <summary>
        /// Resolved location objects in use by the test, keyed by location ID. They are distinct
        /// from DictionarySyntheticLocationIds, which holds the configured IDs. The lock covers
        /// only reading or swapping the reference, so a caller enumerating the returned dictionary
        /// does so without it.
        /// </summary>
        private IDictionary<short, FeederSyntheticLocation> _dictionarySyntheticLocations;

        public IDictionary<short, FeederSyntheticLocation> DictionarySyntheticLocations
        {
            get
            {
                lock (_lockObject)
                {
                    return _dictionarySyntheticLocations;
                }
            }
            internal set
            {
                lock (_lockObject)
                {
                    _dictionarySyntheticLocations = value;
                }
            }
        }

        private ReportFeederDivision _division;

        public ReportFeederDivision Division
        {
            get
            {
                lock (_lockObject)
                {
                    return _division;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _division = value;
                }
            }
        }

        /// <summary>
        /// Filled together with the BGP peer and synthetic node totals by Update. Of the three,
        /// only this one is carried over by the copy constructor.
        /// </summary>
        private int _expectedSyntheticTestRunsPerReportWindow;

        public int ExpectedSyntheticTestRunsPerReportWindow
        {
            get
            {
                lock (_lockObject)
                {
                    return _expectedSyntheticTestRunsPerReportWindow;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _expectedSyntheticTestRunsPerReportWindow = value;
                }
            }
        }

        private int _totalTargetedBgpPeers;

        public int TotalTargetedBgpPeers
        {
            get
            {
                lock (_lockObject)
                {
                    return _totalTargetedBgpPeers;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _totalTargetedBgpPeers = value;
                }
            }
        }


        private int _totalTargetedSyntheticNodes;

        public int TotalTargetedSyntheticNodes
        {
            get
            {
                lock (_lockObject)
                {
                    return _totalTargetedSyntheticNodes;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _totalTargetedSyntheticNodes = value;
                }
            }
        }

        private ITestRunSettings _testRunSettings;

        public ITestRunSettings TestRunSettings
        {
            get
            {
                lock (_lockObject)
                {
                    return _testRunSettings;
                }
            }
            internal set
            {
                lock (_lockObject)
                {
                    _testRunSettings = value;
                }
            }
        }

        #endregion

        #region ReportMembers

        /// <summary>
        /// Exposes the cross-level flags for data contract serialization. The binary record holds
        /// them only from report version 3.
        /// </summary>
        [DataMember]
        public int CrossLevelTestBitFlags
        {
            get { return _crossLevelTestBitFlags; }
            set { _crossLevelTestBitFlags = value; }
        }

        #endregion

        public override int DictionaryCapacity => 61;

        /// <summary>
        /// Gives the base class ReportFeederDivisionJob as its division job for this type.
        /// </summary>
        protected override IMonitorQuery FeederDivisionJobInstance => ReportFeederDivisionJob.Instance;

        /// <summary>
        /// A base-active test stays active. An inactive one counts as active only when
        /// ReportFeederTestFlyweightJob.Instance exists and allows inactive tests, and a null job
        /// gives false. A DivisionId of 0 overrides both, so a base-active test with no division
        /// still returns false. The setter writes only the base flag.
        /// </summary>
        [DataMember]
        public override bool IsActive
        {
            get
            {
                var active = base.IsActive;
                if (!active)
                {
                    var job = (ReportFeederTestFlyweightJob) ReportFeederTestFlyweightJob.Instance;
                    active = (job?.AllowInactiveTests).GetValueOrDefault();
                }

                if (DivisionId == 0)
                    active = false;

                return active;
            }
            set { base.IsActive = value; }
        }

        [DataMember]
        public byte RoundRobinAmount
        {
            get { return _roundRobinAmount; }
            set { _roundRobinAmount = value; }
        }

        [DataMember]
        public AvailableRoundRobinType RoundRobinType
        {
            get { return _roundRobinType; }
            set { _roundRobinType = value; }
        }

        [DataMember]
        public long RunMinuteBitFlags
        {
            get { return _runMinuteBitFlags; }
            set { _runMinuteBitFlags = value; }
        }

        #endregion Properties

        #region IVersioned Support

        /// <summary>
        /// Picks a base version by report version: above 9 the base parameters are built for base
        /// version 7, otherwise for version 3. Report version 15 uses the base's version 7 set, and
        /// report version 5 uses version 3. RandomizeUtility then filters the combined set for the
        /// requested report version under RandomizeVersionReportKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // First we need to populate all of the available parameters so that these are still available via this dictionary
            var maxVersion = version > 9
                                 ? (byte) 7
                                 : (byte) 3;
            var tempRandomizeParameters = FeederTestFlyweight.GetVersionParameters(maxVersion, parameters);

            // Now we can select and filter the specific values from the standard parameters
            return RandomizeUtility.GetVersionParameters(version, tempRandomizeParameters, CurrentVersionValueReport, RandomizeVersionReportKey);
        }

        #endregion

        /// <summary>
        /// Goes through the copy constructor, so the rules for what is copied apply to Clone as
        /// well.
        /// </summary>
        public override object Clone()
        {
            return new ReportFeederTestFlyweight(this);
        }

        /// <summary>
        /// Ordering comes only from the base comparison, so report settings never affect sort
        /// order.
        /// </summary>
        public int CompareTo([AllowNull] ReportFeederTestFlyweight other)
        {
            return base.CompareTo(other);
        }

        /// <summary>
        /// The base writes its entries into the same dictionary first. The report entries follow,
        /// some with explicit defaults such as null for the frequency and 0 for the cross-level
        /// flags. The location dictionary is written with AddEntryAsList, and Read parses that
        /// entry as alternating key and flag values, so both sides must keep that shape.
        /// VersionReport is not written, and Read sets the current version instead.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var jsonBuilder = new JsonSerializationBuilder(writer);
            base.Write(writer);
            jsonBuilder
                .AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec, null)
                .AddEntry(JsonKeyCrossLevelTestBitFlags, _crossLevelTestBitFlags, 0)
                .AddEntryAsList(JsonKeyDictionarySyntheticLocationIds, _dictionarySyntheticLocationIds)
                .AddEntry(JsonKeyDisplayTestType, (long) _displayTestType)
                .AddEntry(JsonKeyEmulatedPlusUserAgentType, (long) _emulatedPlusUserAgentType)
                .AddEntry(JsonKeyEndTime, _endTime)
                .AddEntry(JsonKeyListAdditionalAlertGroupIds, _listAdditionalAlertGroupIds)
                .AddEntry(JsonKeyListBenchmarkIndexIds, _listBenchmarkIndexIds)
                .AddEntry(JsonKeyListSyntheticLocationGroupIds, _listSyntheticLocationGroupIds)
                .AddEntry(JsonKeyMaintenanceScheduleId, _maintenanceScheduleId)
                .AddEntry(JsonKeyMaxStepRuntimeSecOverride, _maxStepRuntimeSecOverride)
                .AddEntry(JsonKeyRoundRobinAmount, _roundRobinAmount)
                .AddEntry(JsonKeyRoundRobinType, (long) _roundRobinType)
                .AddEntry(JsonKeyRunMinuteBitFlags, _runMinuteBitFlags)
                .AddEntry(JsonKeyStartTime, _startTime)
                .AddEntry(JsonKeyTestBitFlags, _testBitFlags)
                .AddEntry(JsonKeyTestScheduleId, _testScheduleId)
                .AddEntry(JsonKeyTestType, (long) _testType)
                .AddEntry(JsonKeyUrl, _url)
                .AddEntry(JsonKeyUtilizeAdvancedSettingTypeId, _utilizeAdvancedSettingTypeId)
                .AddEntry(JsonKeyUtilizeScheduleSettingTypeId, _utilizeScheduleSettingTypeId);
        }

        /// <summary>
        /// The base reads first, then the object is marked as JSON-read so Equals ignores version
        /// differences. Missing list keys leave the lists null through the null defaults passed to
        /// GetList. Because JSON carries no report version, _versionReport is set to the current
        /// value.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            base.Read(reader);
            _deserializedUsingDictionary = true;
            ContinuousFrequencyMSec = deserializer.GetShortNullable(JsonKeyContinuousFrequencyMSec, null);
            _crossLevelTestBitFlags = deserializer.GetInt(JsonKeyCrossLevelTestBitFlags);
            _displayTestType = (AvailableDisplayTestType) deserializer.GetByte(JsonKeyDisplayTestType);
            _emulatedPlusUserAgentType = (AvailableUserAgentType) deserializer.GetByte(JsonKeyEmulatedPlusUserAgentType);
            _endTime = deserializer.GetDateTime(JsonKeyEndTime);
            deserializer.GetList(JsonKeyListAdditionalAlertGroupIds, out _listAdditionalAlertGroupIds, null);
            deserializer.GetList(JsonKeyListBenchmarkIndexIds, out _listBenchmarkIndexIds, null);
            deserializer.GetList(JsonKeyListSyntheticLocationGroupIds, out _listSyntheticLocationGroupIds, null);
            _maintenanceScheduleId = deserializer.GetInt(JsonKeyMaintenanceScheduleId);
            _maxStepRuntimeSecOverride = deserializer.GetShort(JsonKeyMaxStepRuntimeSecOverride);
            _roundRobinAmount = deserializer.GetByte(JsonKeyRoundRobinAmount);
            _roundRobinType = (AvailableRoundRobinType) deserializer.GetByte(JsonKeyRoundRobinType);
            _runMinuteBitFlags = deserializer.GetLong(JsonKeyRunMinuteBitFlags);
            _startTime = deserializer.GetDateTime(JsonKeyStartTime);
            _testBitFlags = deserializer.GetLong(JsonKeyTestBitFlags);
            _testScheduleId = deserializer.GetInt(JsonKeyTestScheduleId);
            _testType = (AvailableTestType) deserializer.GetByte(JsonKeyTestType);
            _url = deserializer.GetString(JsonKeyUrl);
            _utilizeAdvancedSettingTypeId = deserializer.GetByte(JsonKeyUtilizeAdvancedSettingTypeId);
            _utilizeScheduleSettingTypeId = deserializer.GetByte(JsonKeyUtilizeScheduleSettingTypeId);
            _versionReport = CurrentVersionValueReport;

            // Special handling of the dictionary case
            _dictionarySyntheticLocationIds = null;
            // A missing key or a non-array value leaves the dictionary null. Otherwise the array
            // is read in pairs, so [5, true, 9, false] becomes {5: true, 9: false}. A repeated key
            // overwrites its earlier flag.
            if (reader.TryGetValue(JsonKeyDictionarySyntheticLocationIds, out var value) && value.IsArray)
            {
                var list = value.ArrayObject;
                if (list != null)
                {
                    var count = list.Count;
                    _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
                    for (var i = 0; i < count; i += 2)
                    {
                        _dictionarySyntheticLocationIds[(short) list[i].IntegerObject] = list[i + 1].BooleanObject;
                    }
                }
            }
        }

        /// <summary>
        /// The base record comes first. The report block follows only when the base Version is 3 or
        /// lower, otherwise nothing more is written. ReadNoEndOfRecord checks the same condition
        /// and reads fields in the same order and under the same version tests, so any change must
        /// be made to both methods together.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            if (Version > 3)
                return;

            // The version byte is validated by reference before it is written, and every later
            // test in this method uses the validated _versionReport.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionReport, CurrentVersionValueReport));

            // From report version 5 the flags take 8 bytes. Earlier versions cast to int and keep
            // only the low 32 bits, so a flag above bit 31 does not survive a version 4 record.
            if (_versionReport > 4)
                writer.Write(_testBitFlags);
            else
                writer.Write((int) _testBitFlags);

            // Each nested test "> n" adds the fields introduced in version n + 1. Version 1 stops
            // after the flags, and version 2 adds only the test type byte.
            if (_versionReport > 1)
            {
                writer.Write((byte) _testType);

                if (_versionReport > 2)
                {
                    // Version 3 settings
                    writer.Write(_runMinuteBitFlags);
                    // Version 3 order: run minutes, schedule setting type, round-robin amount,
                    // cross-level flags, then the round-robin type from version 4. The reader
                    // expects exactly this order.
                    writer.Write(_utilizeScheduleSettingTypeId);
                    writer.Write(_roundRobinAmount);
                    writer.Write(_crossLevelTestBitFlags);

                    if (_versionReport > 3)
                    {
                        writer.Write((byte) _roundRobinType);
                    }

                    // The group count is stored in one byte, so at most 255 group IDs are written.
                    // AddSyntheticLocationGroupId already refuses more than 255, but a list filled
                    // another way would have only its first 255 entries written.
                    var count = Math.Min(byte.MaxValue, CountSyntheticLocationGroupIds);
                    var index = 0;
                    writer.Write((byte) count);
                    if (0 < count)
                    {
                        // Ok keep in mind that even small numbers of groups can contain a large number of locations (e.g group All)
                        for (; index < count; index++)
                        {
                            writer.Write(_listSyntheticLocationGroupIds[index]);
                        }
                    }

                    // From version 6 the location count is a short, allowing up to 32767. Earlier
                    // versions use a byte, so 300 locations written at version 5 produce a count
                    // of 255. Only keys are written, so each flag is lost and reads back as true.
                    if (_versionReport > 5)
                    {
                        count = Math.Min(short.MaxValue, CountSyntheticLocationIds);
                        writer.Write((short) count);
                    }
                    else
                    {
                        count = Math.Min(byte.MaxValue, CountSyntheticLocationIds);
                        writer.Write((byte) count);
                    }

                    if (0 < count)
                    {
                        index = 0;
                        // The dictionary is sorted, so when the count was capped the smallest IDs
                        // are written first and the largest are dropped. The index check stops
                        // after exactly count keys to match the count already written.
                        foreach (var pair in _dictionarySyntheticLocationIds)
                        {
                            if (index++ >= count)
                                break;
                            writer.Write(pair.Key);
                        }
                    }

                    // Version 7 adds benchmark IDs: at most MaxBenchmarkIndexIds (10) behind a
                    // byte count, taken from the front of the list.
                    if (_versionReport > 6)
                    {
                        count = Math.Min(MaxBenchmarkIndexIds, CountBenchmarkIndexIds);
                        writer.Write((byte) count);

                        if (0 < count)
                        {
                            index = 0;
                            for (; index < count; index++)
                            {
                                writer.Write(_listBenchmarkIndexIds[index]);
                            }
                        }

                        // Version 8 adds the step runtime override, and version 9 adds the times,
                        // schedule IDs, display and user agent types and the URL. No branch exists
                        // beyond version 9, so the binary record ends here for report versions 9
                        // through 15.
                        if (_versionReport > 7)
                        {
                            writer.Write(_maxStepRuntimeSecOverride);

                            if (_versionReport > 8)
                            {
                                writer.WriteDateTime(_startTime);
                                writer.WriteDateTime(_endTime);
                                writer.Write(_testScheduleId);
                                writer.Write(_maintenanceScheduleId);
                                writer.Write((byte) _displayTestType);
                                writer.Write((byte) _emulatedPlusUserAgentType);
                                writer.WriteVarString2(_url);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the block that WriteNoEndOfRecord writes, under the same base-version check. All
        /// report fields are reset first, so fields absent from an older version end up as defaults
        /// rather than values left from an earlier read into this instance.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            if (Version > 3)
                return;

            _deserializedUsingDictionary = false;

            // The raw byte is assigned directly, so every version test below uses exactly the
            // value stored in the record.
            _versionReport = reader.ReadByte();
            if (_versionReport > 4)
                _testBitFlags = reader.ReadInt64();
            else
                _testBitFlags = reader.ReadInt32();

            // Version 1 records carry no test type, so Uptime is the default. Version 2 and later
            // overwrite it below.
            _testType = AvailableTestType.Uptime;

            _runMinuteBitFlags = 0L;
            _utilizeAdvancedSettingTypeId = 0;
            _utilizeScheduleSettingTypeId = 0;
            _roundRobinAmount = 0;

            _crossLevelTestBitFlags = 0;
            _roundRobinType = 0;

            // Clear all of these out just in case during some error handling
            _startTime = DateTime.MinValue;
            // Resets the version 9 fields, so a record from an earlier version leaves times at
            // MinValue, IDs and types at 0 and the URL null.
            _endTime = DateTime.MinValue;
            _testScheduleId = 0;
            _maintenanceScheduleId = 0;
            _displayTestType = 0;
            _emulatedPlusUserAgentType = 0;
            _url = null;
            ContinuousFrequencyMSec = null;

            // Existing collections are cleared rather than replaced. A list obtained earlier
            // through ListBenchmarkIndexIds or a similar property is the same instance that is
            // cleared and refilled here.
            if (_listBenchmarkIndexIds != null)
                _listBenchmarkIndexIds.Clear();
            if (_dictionarySyntheticLocationIds != null)
                _dictionarySyntheticLocationIds.Clear();
            if (_listSyntheticLocationGroupIds != null)
                _listSyntheticLocationGroupIds.Clear();

            // The same nested version tests as the writer. Each inner block is read only when the
            // stored version includes it, and the fields keep the defaults set above otherwise.
            if (_versionReport > 1)
            {
                _testType = (AvailableTestType) reader.ReadByte();
                if (_versionReport > 2)
                {
                    // Version 3 settings
                    _runMinuteBitFlags = reader.ReadInt64();
                    _utilizeScheduleSettingTypeId = reader.ReadByte();
                    _roundRobinAmount = reader.ReadByte();
                    _crossLevelTestBitFlags = reader.ReadInt32();

                    if (_versionReport > 3)
                    {
                        _roundRobinType = (AvailableRoundRobinType) reader.ReadByte();
                    }

                    // One byte, so 0 to 255 group IDs follow, each a 4-byte int. A list is created
                    // only when the count is positive, so zero leaves a null list null.
                    int count = reader.ReadByte();
                    var index = 0;
                    if (0 < count)
                    {
                        if (_listSyntheticLocationGroupIds == null)
                            _listSyntheticLocationGroupIds = new List<int>(count);
                        for (; index < count; index++)
                        {
                            _listSyntheticLocationGroupIds.Add(reader.ReadInt32());
                        }
                    }

                    // The count width follows the version exactly as in the writer: a short from
                    // version 6, a byte before. A mismatch here would misalign every later field.
                    if (_versionReport > 5)
                        count = reader.ReadInt16();
                    else
                        count = reader.ReadByte();

                    if (0 < count)
                    {
                        if (_dictionarySyntheticLocationIds == null)
                            _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();

                        index = 0;
                        for (; index < count; index++)
                        {
                            // Keys only, each marked true. A duplicate ID in the stream collapses
                            // into one entry, so the resulting count can be smaller than the count
                            // read.
                            _dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
                        }
                    }

                    if (_versionReport > 6)
                    {
                        // Version 7 benchmark IDs behind a byte count. The version 8 override and
                        // the version 9 fields follow, in the writer's order.
                        count = reader.ReadByte();
                        if (0 < count)
                        {
                            if (_listBenchmarkIndexIds == null)
                                _listBenchmarkIndexIds = new List<int>(count);
                            index = 0;
                            for (; index < count; index++)
                            {
                                _listBenchmarkIndexIds.Add(reader.ReadInt32());
                            }
                        }

                        if (_versionReport > 7)
                        {
                            _maxStepRuntimeSecOverride = reader.ReadInt16();

                            // These fields are new to version 9
                            if (_versionReport > 8)
                            {
                                // Both times are filled through ReadDateTime by reference, after
                                // being reset to MinValue above.
                                reader.ReadDateTime(ref _startTime);
                                reader.ReadDateTime(ref _endTime);
                                _testScheduleId = reader.ReadInt32();
                                _maintenanceScheduleId = reader.ReadInt32();
                                _displayTestType = (AvailableDisplayTestType) reader.ReadByte();
                                _emulatedPlusUserAgentType = (AvailableUserAgentType) reader.ReadByte();
                                reader.ReadVarString2(ref _url);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base state and every scalar must match, and VersionReport is compared only when
        /// neither side was read from JSON. The counts of all four collections are compared before
        /// any element, so the loops below can index the other side's collections without running
        /// past their end.
        /// </summary>
        public bool Equals(ReportFeederTestFlyweight other)
        {
            var eq = base.Equals(other) && (_deserializedUsingDictionary || other._deserializedUsingDictionary || _versionReport.Equals(other._versionReport)) && _testBitFlags.Equals(other._testBitFlags) && _testType.Equals(other._testType) && _runMinuteBitFlags.Equals(other._runMinuteBitFlags)
                     && _utilizeAdvancedSettingTypeId.Equals(other._utilizeAdvancedSettingTypeId) && _utilizeScheduleSettingTypeId.Equals(other._utilizeScheduleSettingTypeId) && _roundRobinAmount.Equals(other._roundRobinAmount) && _roundRobinType.Equals(other._roundRobinType) && _crossLevelTestBitFlags.Equals(other._crossLevelTestBitFlags)
                     && _maxStepRuntimeSecOverride.Equals(other._maxStepRuntimeSecOverride) && _startTime.Equals(other._startTime) && _endTime.Equals(other._endTime) && _testScheduleId.Equals(other._testScheduleId) && _maintenanceScheduleId.Equals(other._maintenanceScheduleId)
                     && _displayTestType.Equals(other._displayTestType) && _emulatedPlusUserAgentType.Equals(other._emulatedPlusUserAgentType) && string.Equals(_url, other._url) && CountBenchmarkIndexIds.Equals(other.CountBenchmarkIndexIds) && CountSyntheticLocationGroupIds.Equals(other.CountSyntheticLocationGroupIds) && CountSyntheticLocationIds.Equals(other.CountSyntheticLocationIds)
                     && CountAdditionalAlertGroupIds.Equals(other.CountAdditionalAlertGroupIds);

            // Now compare each of the optional list items
            var count = CountSyntheticLocationGroupIds;
            // Group IDs are compared in order, so [3, 7] and [7, 3] are not equal. The first
            // mismatch ends the loop with eq false.
            if (eq && 0 < count)
            {
                var index = 0;
                for (; index < count; index++)
                {
                    eq = _listSyntheticLocationGroupIds[index].Equals(other._listSyntheticLocationGroupIds[index]);
                    if (!eq)
                        break;
                }
            }

            count = CountSyntheticLocationIds;
            if (eq && 0 < count)
            {
                foreach (var pair in _dictionarySyntheticLocationIds)
                {
                    // The counts already match, so finding every key of this side in the other
                    // means both hold the same key set. A missing key or a differing flag sets eq
                    // to false and ends the loop.
                    eq = other._dictionarySyntheticLocationIds.TryGetValue(pair.Key, out var otherValue) && otherValue == pair.Value;
                    // A location that is missing from the other side or has a different flag ends
                    // the comparison with false.
                    if (!eq)
                        break;
                }
            }

            // Benchmark and additional alert group IDs are also compared by position, with the
            // same early exit.
            count = CountBenchmarkIndexIds;
            if (eq && 0 < count)
            {
                var index = 0;
                for (; index < count; index++)
                {
                    eq = _listBenchmarkIndexIds[index].Equals(other._listBenchmarkIndexIds[index]);
                    if (!eq)
                        break;
                }
            }

            count = CountAdditionalAlertGroupIds;
            if (eq && 0 < count)
            {
                var index = 0;
                for (; index < count; index++)
                {
                    eq = _listAdditionalAlertGroupIds[index].Equals(other._listAdditionalAlertGroupIds[index]);
                    if (!eq)
                        break;
                }
            }

            return eq;
        }

        /// <summary>
        /// The base is randomized first. All report fields are then reset, and only the blocks
        /// allowed by the chosen report version are filled, the same nesting the binary reader
        /// uses. At version 5, for example, the flags, test type, schedule setting type,
        /// round-robin amount, cross-level flags, run minutes, group and location IDs and
        /// round-robin type are filled, and everything from benchmark IDs on stays empty.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // The version goes through the VersionReport setter, so it is validated before the
            // version tests below. Versions 4 and lower draw flags with RandomInt, which keeps
            // them within the 32 bits a pre-version-5 binary record stores, so a write and read
            // back still compare equal.
            VersionReport = RandomizeUtility.RandomByte(parameters, RandomizeVersionReport);
            // Version 1 settings
            if (_versionReport > 4)
                _testBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestBitFlags);
            else
                _testBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeTestBitFlags);

            _testType = AvailableTestType.Uptime;

            // Version 3 settings
            _utilizeAdvancedSettingTypeId = 0;
            _utilizeScheduleSettingTypeId = 0;
            _roundRobinAmount = 0;
            _roundRobinType = 0;

            _maxStepRuntimeSecOverride = 0;

            _startTime = DateTime.MinValue;
            _endTime = DateTime.MinValue;
            _testScheduleId = 0;
            _maintenanceScheduleId = 0;
            _displayTestType = 0;
            _emulatedPlusUserAgentType = 0;
            _url = null;
            _listAdditionalAlertGroupIds = null;
            ContinuousFrequencyMSec = null;

            if (_listBenchmarkIndexIds != null)
                _listBenchmarkIndexIds.Clear();
            if (_listSyntheticLocationGroupIds != null)
                _listSyntheticLocationGroupIds.Clear();
            if (_dictionarySyntheticLocationIds != null)
                _dictionarySyntheticLocationIds.Clear();
            if (_versionReport > 1)
            {
                _testType = (AvailableTestType) RandomizeUtility.RandomByte(parameters, RandomizeTestTypeId);

                // Version 3 settings
                if (_versionReport > 2)
                {
                    _utilizeScheduleSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeScheduleSettingTypeId);

                    // Version 3 Support
                    _roundRobinAmount = RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinAmount);
                    _crossLevelTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeCrossLevelTestBitFlags);

                    _runMinuteBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeRunMinuteBitFlags);

                    // The lists
                    RandomizeUtility.RandomizeNumericList(ref _listSyntheticLocationGroupIds, RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationGroupIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationGroupIds));
                    RandomizeUtility.RandomizeNumericDictionary(ref _dictionarySyntheticLocationIds, RandomizeUtility.TryGetValue(parameters, RandomizeSyntheticLocationIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountSyntheticLocationIds));

                    // Version 4 Support
                    if (_versionReport > 3)
                    {
                        // Round-robin type from version 4, and benchmark IDs from version 7 using
                        // the count parameter.
                        _roundRobinType = (AvailableRoundRobinType) RandomizeUtility.RandomByte(parameters, RandomizeRoundRobinType);

                        // Version 7 Support
                        if (_versionReport > 6)
                        {
                            RandomizeUtility.RandomizeNumericList(ref _listBenchmarkIndexIds, RandomizeUtility.TryGetValue(parameters, RandomizeBenchmarkIndexes), RandomizeUtility.TryGetValue(parameters, RandomizeCountBenchmarkIndexes));

                            // Version 8 Support
                            if (_versionReport > 7)
                            {
                                // Assigned through the setter, so the random override passes
                                // FeederTest.MaxStepRuntimeSecOverrideLimits.Validate.
                                MaxStepRuntimeSecOverride = RandomizeUtility.RandomShort(parameters, RandomizeMaxStepRuntimeSecOverride);

                                // Version 9 Support
                                if (_versionReport > 8)
                                {
                                    // Version 9 fields. The user agent type is drawn only when the
                                    // monitor type flags include DownloadSyntheticHeadlessNode and
                                    // stays 0 otherwise, which matches the condition
                                    // GetMonitorContent uses to show it.
                                    _startTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTime);
                                    _endTime = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTime);

                                    _testScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeTestScheduleId);
                                    _maintenanceScheduleId = RandomizeUtility.RandomInt(parameters, RandomizeMaintenanceScheduleId);

                                    _displayTestType = (AvailableDisplayTestType) RandomizeUtility.RandomByte(parameters, RandomizeDisplayTestType);

                                    if (MonitorTypeBitFlags.HasMonitorType(AvailableMonitorType.DownloadSyntheticHeadlessNode)) _emulatedPlusUserAgentType = (AvailableUserAgentType) RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);

                                    var url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
                                    Url = url == null ? null : string.Format(CultureInfo.InvariantCulture, "http://www.{0}.com", url);

                                    // Version 11 Support
                                    if (_versionReport > 10)
                                    {
                                        // From version 11 a random count of extra alert group IDs.
                                        // A count of 0 leaves the list null, as the reset above
                                        // set it.
                                        var count = RandomizeUtility.RandomInt(parameters, RandomizeCountAdditionalAlertGroupIds);
                                        if (count > 0)
                                        {
                                            _listAdditionalAlertGroupIds = new List<int>(count);
                                            for (var i = 0; i < count; i++)
                                                _listAdditionalAlertGroupIds.Add(RandomizeUtility.RandomInt(parameters, RandomizeAdditionalAlertGroupId));
                                        }

                                        #region Test Level Flags usage starting v12

                                        // Version 12 Support
                                        if (_versionReport > 11)
                                        {
                                            // Test-level flags are randomized here only for
                                            // versions 12 and 13 exactly. The frequency from
                                            // version 15 is drawn only when HasTestLevelFlag
                                            // reports the combined content-zone and custom-report
                                            // flags, otherwise it stays null.
                                            if ((_versionReport == 12) || (_versionReport == 13)) TestLevelBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestLevelBitFlags);

                                            // Version 13 Support
                                            if (_versionReport > 12)
                                            {
                                                _utilizeAdvancedSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeAdvancedSettingTypeId);

                                                // Version 15 Support
                                                if (_versionReport > 14)
                                                {
                                                    if (HasTestLevelFlag(AvailableTestLevelFlag.DoContentZoneLevel | AvailableTestLevelFlag.DoContentZoneUrl | AvailableTestLevelFlag.DoCustomReports))
                                                        ContinuousFrequencyMSec = RandomizeUtility.RandomShort(parameters, RandomizeContinuousFrequencyMSec);
                                                }
                                            }
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an HTML diagnostics table. The base content comes first, then the report fields,
        /// then the advanced and schedule settings resolved through
        /// FeederInheritableTestSettingsUtility together with the object they were inherited from,
        /// and finally each ID collection as links from its job.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            var scheduleJob = (FeederScheduleJob) FeederScheduleJob.Instance;

            writer.Append(base.GetMonitorContent(format));
            writer.TableKeyValueRecord("Version-Report", _versionReport);
            // &nbsp; keeps the cell from rendering empty when no URL is set.
            writer.TableKeyValueRecord("URL", _url ?? "&nbsp;");
            writer.TableKeyValueRecord("Test-Type", _testType);
            writer.TableKeyValueRecord("Display-Test-Type", _displayTestType);
            if (MonitorTypeBitFlags.HasMonitorType(AvailableMonitorType.DownloadSyntheticHeadlessNode)) writer.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentType);
            writer.TableKeyValueRecord("Utilize-Advanced-Setting", (AvailableUtilizeSettingType) _utilizeAdvancedSettingTypeId);
            writer.Tr().Td("Advanced-Settings").Td();

            // Both resolve calls fill objTypeId and objType by reference, and the schedule call
            // reuses and overwrites them. Each value is written out right after its own call,
            // before the next call changes it.
            long objTypeId = 0;
            AvailableObjectType objType = 0;
            var tempValue1 = FeederInheritableTestSettingsUtility.ResolveAssociatedAdvancedSettings(this, ref objTypeId, ref objType);
            WriteInheritanceMonitorInfo(writer, objTypeId, objType);

            if (tempValue1 != null)
            {
                writer.Table().TableKeyValueHeader();

                // Monitor Types
                if (objType != AvailableObjectType.AssociatedAdvancedSettingsTest)
                {
                    // Skipped when the advanced settings came from the test's own associated
                    // settings object. For other sources the additional monitor type flags are
                    // listed.
                    var monitorTypeValue = tempValue1.MonitorTypeBitFlags.GetMonitorTypeBitFlagsString();
                    writer.TableKeyValueRecord("Additional-Monitor-Type-Bit-Flags", monitorTypeValue);
                }

                var testFlags = EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(tempValue1.TestBitFlags);
                writer.TableKeyValueRecord("Test-Bit-Flags", testFlags);

                writer.TableEnd();
            }

            writer.TdEnd().TrEnd();

            writer.TableKeyValueRecord("Utilize-Schedule-Setting", (AvailableUtilizeSettingType) _utilizeScheduleSettingTypeId);
            writer.Tr().Td("Schedule-Settings").Td();

            var tempValue2 = FeederInheritableTestSettingsUtility.ResolveScheduleSettings(this, ref objTypeId, ref objType);
            WriteInheritanceMonitorInfo(writer, objTypeId, objType);

            if (tempValue2 != null)
            {
                writer.Table().TableKeyValueHeader();
                writer.TableKeyValueRecord("Test-Schedule-ID", scheduleJob.GetMonitorAnchor(tempValue2.TestScheduleId));
                writer.TableKeyValueRecord("Maintenance-Schedule-ID", scheduleJob.GetMonitorAnchor(tempValue2.MaintenanceScheduleId));

                var runSettings = tempValue2.RunSettings;
                var roundRobin = $"{runSettings.RoundRobinAmount} ({runSettings.RoundRobinType})";
                writer.TableKeyValueRecord("Round-Robin", roundRobin);

                var crossLevelTestBitFlags = EnumerationUtility.GetBitFlagsString<AvailableCrossLevelTestFlag>(runSettings.CrossLevelTestBitFlags);
                writer.TableKeyValueRecord("Cross-Level-Test-Bit-Flags", crossLevelTestBitFlags);

                // Run minutes are shown both as the list from GetRunMinutes and as raw hex, so
                // flags of 1025 appear followed by "[0x401]".
                var runMinutes = $"{FeederTestFlyweight.GetRunMinutes(runSettings.RunMinuteBitFlags)} [0x{runSettings.RunMinuteBitFlags:x}]";
                writer.TableKeyValueRecord("Run-Minutes", runMinutes);

                var networkType = ((AvailableSyntheticNetworkType) runSettings.SyntheticNetworkTypeId).ToString();
                writer.TableKeyValueRecord("Synthetic-Network-Type", networkType);

                writer.TableEnd();
            }

            writer.TdEnd().TrEnd();

            // DateTime.MinValue means the time is not set, and such a time shows as &nbsp; instead
            // of a date.
            writer.TableKeyValueRecord("Start-Time (UTC)", !_startTime.Equals(DateTime.MinValue) ? _startTime.GetString(DateTimeUtility.Format.DateTimeLargeMs) : "&nbsp;");
            writer.TableKeyValueRecord("End-Time (UTC)", !_endTime.Equals(DateTime.MinValue) ? _endTime.GetString(DateTimeUtility.Format.DateTimeLargeMs) : "&nbsp;");

            // Zero or negative overrides are left out of the table.
            if (0 < _maxStepRuntimeSecOverride)
                writer.TableKeyValueRecord("Max-Step-Runtime-Sec-Override", _maxStepRuntimeSecOverride);

            int count;
            int index;

            count = CountSyntheticLocationGroupIds;
            if (0 < count)
            {
                writer.Tr().Td($"Synthetic-Location-Group-Ids ({count})").Td();
                var job = FeederSyntheticLocationGroupJob.Instance;
                for (index = 0; index < count; index++)
                {
                    var id = _listSyntheticLocationGroupIds[index];
                    if (0 < index)
                        writer.Br();
                    writer.Append(job.GetMonitorAnchor(id));
                }

                writer.TdEnd().TrEnd();
            }

            count = CountSyntheticLocationIds;
            // The location job is fetched before the count test because the in-use locations
            // section further down reuses it for its links.
            var jobLocation = (FeederSyntheticLocationJob) FeederSyntheticLocationJob.Instance;
            if (0 < count)
            {
                writer.Tr().Td($"Synthetic-Location-Ids ({count})").Td();
                index = 0;
                foreach (var pair in _dictionarySyntheticLocationIds)
                {
                    var id = pair.Key;
                    if (0 < index++)
                        writer.Br();
                    writer.Append(jobLocation.GetMonitorAnchor(id));
                }

                writer.TdEnd().TrEnd();
            }

            count = CountBenchmarkIndexIds;
            if (0 < count)
            {
                writer.Tr().Td($"Benchmark-Indexes ({count})").Td();
                var job = FeederBenchmarkIndexJob.Instance;
                for (index = 0; index < count; index++)
                {
                    var id = _listBenchmarkIndexIds[index];
                    if (0 < index)
                        writer.Br();
                    writer.Append(job.GetMonitorAnchor(id));
                }

                writer.TdEnd().TrEnd();
            }

            // The lock is held while enumerating _dictionarySyntheticLocations and checking
            // _testRunSettings, so the internal setters cannot swap either one mid-render.
            lock (_lockObject)
            {
                count = _dictionarySyntheticLocations != null ? _dictionarySyntheticLocations.Count : 0;
                if (0 < count)
                {
                    writer.Tr().Td($"Synthetic-Locations-In-Use ({count})").Td();
                    index = 0;
                    foreach (var pair in _dictionarySyntheticLocations)
                    {
                        var id = pair.Key;
                        if (0 < index++)
                            writer.Br();
                        writer.Append(jobLocation.GetMonitorAnchor(id));
                    }

                    writer.TdEnd().TrEnd();
                }

                if (_testRunSettings != null)
                {
                    // FeederProduct shows as "Product", FeederTestFolder as "Folder", and any
                    // other implementation as "Test".
                    writer.TableKeyValueRecord("Test-Run-Settings-Type", _testRunSettings is FeederProduct ? "Product" : _testRunSettings is FeederTestFolder ? "Folder" : "Test");
                }
            }

            count = CountAdditionalAlertGroupIds;
            if (0 < count)
            {
                writer.Tr().Td($"Additional-Alert-Groups ({count})").Td();
                for (index = 0; index < count; index++)
                {
                    if (0 < index)
                        writer.Br();
                    writer.Append(FeederAlertGroupJob.Instance.GetMonitorAnchor(_listAdditionalAlertGroupIds[index]));
                }

                writer.TdEnd().TrEnd();
            }

            return writer.ToString();
        }

        /// <summary>
        ///     See if the test has the specified flag set.
        /// </summary>
        /// <param name="flag">The flag to check for</param>
        /// <returns>True if the flag is set, else false</returns>
        public bool HasTestFlag(AvailableTestFlag flag)
        {
            return HasFlag(_testBitFlags, (byte) flag);
        }

        /// <summary>
        ///     Set or reset the specified flag for the test
        /// </summary>
        /// <param name="flag">The flag to set or reset</param>
        /// <param name="value">If true set the flag otherwise reset</param>
        public void SetTestFlag(AvailableTestFlag flag, bool value)
        {
            SetFlag(ref _testBitFlags, (byte) flag, value);
        }

        /// <summary>
        /// Returns false for zero or negative IDs and once 10 IDs are stored, so an eleventh call
        /// with 42 returns false and leaves the list unchanged. Duplicates are accepted and count
        /// toward the cap.
        /// </summary>
        public bool AddBenchmarkIndexId(int id)
        {
            // Ignore zeros, signed negatives, and other junk
            if (0 >= id)
                return false;

            if (_listBenchmarkIndexIds == null)
                _listBenchmarkIndexIds = new List<int>();

            var add = MaxBenchmarkIndexIds > _listBenchmarkIndexIds.Count;
            if (add)
                _listBenchmarkIndexIds.Add(id);

            return add;
        }

        /// <summary>
        /// Rejects IDs of zero or less and caps the list at 255, the most a single count byte in
        /// the binary record can hold. Duplicates are accepted.
        /// </summary>
        public bool AddSyntheticLocationGroupId(int id)
        {
            // Ignore zeros, signed negatives, and other junk
            if (0 >= id)
                return false;

            if (_listSyntheticLocationGroupIds == null)
                _listSyntheticLocationGroupIds = new List<int>();

            // We need to make sure that we don't add too many
            var add = byte.MaxValue > _listSyntheticLocationGroupIds.Count;
            if (add)
                _listSyntheticLocationGroupIds.Add(id);

            return add;
        }

        /// <summary>
        /// Caps at 32767 entries, the most the short count of version 6 and later holds. Adding an
        /// ID that is already present sets its flag to true without growing the dictionary and
        /// still returns true while under the cap.
        /// </summary>
        public bool AddSyntheticLocationId(short id)
        {
            // Ignore zeros, signed negatives, and other junk
            if (0 >= id)
                return false;

            if (_dictionarySyntheticLocationIds == null)
                _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();

            // We need to make sure that we don't add too many
            var add = short.MaxValue > _dictionarySyntheticLocationIds.Count;
            if (add)
                _dictionarySyntheticLocationIds[id] = true;

            return add;
        }

        /// <summary>
        /// Rejects IDs of zero or less and caps the list at 255 entries. Duplicates are accepted.
        /// </summary>
        public bool AddAdditionalAlertGroupId(int id)
        {
            // Ignore zeros, signed negatives, and other junk
            if (0 >= id)
                return false;

            if (_listAdditionalAlertGroupIds == null)
                _listAdditionalAlertGroupIds = new List<int>();

            // We need to make sure that we don't add too many
            var add = byte.MaxValue > _listAdditionalAlertGroupIds.Count;
            if (add)
                _listAdditionalAlertGroupIds.Add(id);

            return add;
        }

        /// <summary>
        /// All three counters are replaced under one lock acquisition. Each getter takes the lock
        /// separately, so a caller reading two of them can still see values from different updates.
        /// </summary>
        public void Update(SyntheticNodeSummaryDataSettings summaryDataSettings)
        {
            lock (_lockObject)
            {
                _expectedSyntheticTestRunsPerReportWindow = summaryDataSettings.ExpectedSyntheticTestRunsPerReportWindow;
                _totalTargetedBgpPeers = summaryDataSettings.TotalTargetedBgpPeers;
                _totalTargetedSyntheticNodes = summaryDataSettings.TotalTargetedSyntheticNodes;
            }
        }
    }
}
