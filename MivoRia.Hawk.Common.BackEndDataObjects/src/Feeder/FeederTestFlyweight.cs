/*
 * Holds one synthetic test's settings as a compact record that can be built from a Test entity
 * row, deep-copied, compared, validated, randomized, and saved either as short-key JSON or as a
 * versioned binary record. Binary records first write the base versioned data. Versions above 3
 * then hand the whole object to JsonObject's BSON writer and reader, while versions 1 to 3 use a
 * fixed field order that Write and Read must mirror exactly. Static helpers translate run-minute
 * bit flags to RunMinutes, test frequencies and date aggregations, and clamp continuous-test
 * frequencies. GetMonitorContent renders an HTML key-value table, linking division, product,
 * folder, alert group and throttle records through their job singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Ordering and keying use a different part of the record than equality does. CompareTo and Key
    /// look only at the id, while Equals compares every field, the base data and the label list, so
    /// two records can sort as equal without being Equals.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeederTestFlyweight : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable, IComparable<FeederTestFlyweight>, IDataValidator, IEquatable<FeederTestFlyweight>, IIsActive, IKey, ILabelContainer, IName, IRandomize
    {
        //---------------------------------------------------------
        #region CTOR

        public FeederTestFlyweight()
        {
        }

        /// <summary>
        /// Every other field keeps its default, so the record is inactive, and IsDataValid accepts
        /// it whenever id is positive.
        /// </summary>
        public FeederTestFlyweight(long id)
        {
            _id = id;
        }

        /// <summary>
        /// Maps a database Test row. Nullable folder, test-level flags, alert group and network
        /// type become 0 when null, while the throttle id stays nullable. Labels are not set here
        /// and stay null.
        /// </summary>
        public FeederTestFlyweight(Test data)
        {
            _id = data.Id;
            _divisionId = data.DivisionId;
            _productId = data.ProductId;
            _testFolderId = data.TestFolderId.GetValueOrDefault();
            _testLevelBitFlags = data.TestLevelBitFlags.GetValueOrDefault();
            // Name is stored straight into the field, so the length and empty-string options that
            // the Name setter passes to ConfigParameter.SetMember are not applied to this value.
            _name = data.Name;
            // Description, by contrast, goes through its property setter and therefore through
            // SetMember with the 255 limit.
            Description = data.Description;
            _monitorTypeBitFlags = data.MonitorTypeBitFlags;
            // Active is true only when StatusTypeId equals the Active status. Every other status,
            // including unknown ones, maps to inactive.
            _isActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
            _alertGroupId = data.AlertGroupId.GetValueOrDefault();
            _utilizeAlertSettingTypeId = data.UtilizeAlertSettingTypeId;
            _syntheticNetworkTypeId = data.SyntheticNetworkTypeId.GetValueOrDefault();
            _changeDate = data.ChangeDate;
            _bandwidthThrottleSettingsId = data.BandwidthThrottleSettingsId;
        }

        /// <summary>
        /// Calls the base copy constructor for the versioned data, then copies every field of this
        /// class. Strings are shared, since they are immutable.
        /// </summary>
        public FeederTestFlyweight(FeederTestFlyweight copyFrom)
            : base(copyFrom)
        {
            _alertGroupId = copyFrom._alertGroupId;
            _bandwidthThrottleSettingsId = copyFrom._bandwidthThrottleSettingsId;
            _changeDate = copyFrom._changeDate;
            _description = copyFrom._description;
            _divisionId = copyFrom._divisionId;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _name = copyFrom._name;
            _productId = copyFrom._productId;
            _syntheticNetworkTypeId = copyFrom._syntheticNetworkTypeId;
            _testFolderId = copyFrom._testFolderId;
            _testLevelBitFlags = copyFrom._testLevelBitFlags;
            _utilizeAlertSettingTypeId = copyFrom._utilizeAlertSettingTypeId;
            // A null source list and an empty one both leave the clone's list null. An empty list
            // is therefore not reproduced as an empty list in the copy.
            var cnt = copyFrom._listLabels?.Count ?? 0;

            if (cnt > 0)
            {
                _listLabels = new List<FeederLabel>(cnt);

                for (var i = 0; i < cnt; i++)
                {
                    // Each label is cloned through FeederLabel's copy constructor, so changing a
                    // label in the clone does not reach the source record.
                    _listLabels.Add(new FeederLabel(copyFrom._listLabels[i]));
                }
            }
        }

        #endregion

        //---------------------------------------------------------
        #region FIELD VARS

        public const byte BsonVersion = 4;
        /// <summary>
        /// CurrentVersionValue is reported through CurrentVersion and is the value held by
        /// RandomizeVersion. Any record version above 3 selects the BSON binary path, so versions 4
        /// to 7 share that path. BsonVersion is a separate format number passed to
        /// JsonObject.WriteBson.
        /// </summary>
        public const byte CurrentVersionValue = 7;
        public const string ClassName = "FeederTestFlyweight";
        /// <summary>
        /// Each key is the class name, a dot and the member, for example "FeederTestFlyweight.Id".
        /// The static RandomizeParameter defaults below are built with these keys, and Randomize
        /// passes the caller's parameter dictionary alongside each default.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAlertGroupIdKey = ClassName + ".AlertGroupId";
        public const string RandomizeBandwidthThrottleSettingsIdKey = ClassName + ".BandwidthThrottleSettingsId";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeDescriptionKey = ClassName + ".Description";
        public const string RandomizeHasLabelsKey = ClassName + ".HasLabels";
        public const string RandomizeLabelsCountKey = ClassName + ".LabelsCount";
        public const string RandomizeProductIdKey = ClassName + ".ProductId";
        public const string RandomizeSyntheticNetworkTypeIdKey = ClassName + ".SyntheticNetworkTypeId";
        public const string RandomizeTestFolderIdKey = ClassName + ".TestFolderId";
        public const string RandomizeTestLevelBitFlagsKey = ClassName + ".TestLevelBitFlags";
        public const string RandomizeUtilizeAlertSettingTypeIdKey = ClassName + ".UtilizeAlertSettingTypeId";
        /// <summary>
        /// Name value that marks a light record. IsLight compares Name to it, and GetMonitorContent
        /// then leaves out the folder, description, labels, monitor-type, network-type and throttle
        /// rows.
        /// </summary>
        public const string LightRecordName = "*****";
        /// <summary>
        /// Millisecond bounds for GetContinuousFrequnencyMSecToUse. The general overload clamps to
        /// 50..10000, and the heartbeat overload clamps to 5000..30000.
        /// </summary>
        public const short MinContinuousFrequencyMSec = 50;
        public const short MaxContinuousFrequencyMSec = 10000;
        public const short MinContinuousFrequencyMSecHeartbeat = 5000;
        public const short MaxContinuousFrequencyMSecHeartbeat = 30000;

        /// <summary>
        /// Short JSON keys shared by Write and Read. Renaming one means records already written
        /// under the old key no longer fill that field when read back.
        /// </summary>
        const string JsonKeyAlertGroupId = "AG";
        const string JsonKeyBandwidthThrottleSettingsId = "BT";
        const string JsonKeyChangeDate = "CD";
        const string JsonKeyDivisionId = "DI";
        const string JsonKeyId = "ID";
        const string JsonKeyIsActive = "A";
        const string JsonKeyMonitorTypeBitFlags = "MT";
        const string JsonKeyName = "N";
        const string JsonKeyProductId = "PI";
        const string JsonKeySyntheticNetworkTypeId = "SN";
        const string JsonKeyTestFolderId = "TF";
        const string JsonKeyTestLevelBitFlags = "TLB";
        const string JsonKeyUtilizeAlertSettingTypeId = "UA";
        const string JsonKeyDescription = "D";
        const string JsonKeyLabels = "L";
        /// <summary>
        /// Upper bound on the label list size, checked by AddLabel. Once 32 labels are held,
        /// further calls add nothing.
        /// </summary>
        protected const int MaxLabels = 32;

        /// <summary>
        /// Backing fields that constructors, serializers, Equals and Randomize read and write
        /// directly. Only Name and Description have setters that do more than assign.
        /// </summary>
        bool _isActive;
        byte _syntheticNetworkTypeId;
        byte _utilizeAlertSettingTypeId;
        DateTime _changeDate;
        int _alertGroupId;
        /// <summary>
        /// Null means the test has no bandwidth-throttle setting. Legacy binary versions 1 and 2
        /// always read it back as null.
        /// </summary>
        int? _bandwidthThrottleSettingsId;
        int _divisionId;
        /// <summary>
        /// Held as 64 bits. The legacy binary layout, however, stores it as a 32-bit int.
        /// </summary>
        long _monitorTypeBitFlags;
        int _productId;
        int _testFolderId;
        long _testLevelBitFlags;
        long _id;
        string _name;
        string _description;
        /// <summary>
        /// Null until labels are copied, read, randomized or added. AddLabel creates the list on
        /// first use.
        /// </summary>
        List<FeederLabel> _listLabels;

        /// <summary>
        /// Static defaults that Randomize hands to RandomizeUtility, one per field, each built with
        /// its matching key.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        static readonly RandomizeParameter RandomizeAlertGroupId = new RandomizeParameter(RandomizeAlertGroupIdKey, 1, 10);

        static readonly RandomizeParameter RandomizeBandwidthThrottleSettingsId = new RandomizeParameter(RandomizeBandwidthThrottleSettingsIdKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);

        static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

        static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);

        static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);

        /// <summary>
        /// If ConvertMonitorTypeToMonitorTypeBitFlags yields a single bit 2^k for the highest
        /// monitor type, the upper argument 2^(k+1)-1 has every lower bit set. For example, bit 8
        /// gives 15.
        /// </summary>
        static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 1, 2 * SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(SyntheticUtility.MaxMonitorType) - 1);

        static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.UpperLower, 8, 24);

        static readonly RandomizeParameter RandomizeDescription = new EnglishStringRandomizeParameter(RandomizeDescriptionKey, RandomizeStringCase.UpperLower, 8, 255);

        static readonly RandomizeParameter RandomizeLabelsCount = new RandomizeParameter(RandomizeLabelsCountKey, 1, 10);

        static readonly RandomizeParameter RandomizeHasLabels = new RandomizeParameter(RandomizeHasLabelsKey, new long[] { 0, 1 });

        static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter(RandomizeProductIdKey, 1, 10);

        static readonly RandomizeParameter RandomizeSyntheticNetworkTypeId = new RandomizeParameter(RandomizeSyntheticNetworkTypeIdKey, (byte)AvailableSyntheticNetworkType.None, (byte)AvailableSyntheticNetworkType.Cellular);

        static readonly RandomizeParameter RandomizeTestFolderId = new RandomizeParameter(RandomizeTestFolderIdKey, 1, 10);
        /// <summary>
        /// Protected, so subclasses can reuse it. Its arguments are the single bits 1L &lt;&lt; 4,
        /// 1L &lt;&lt; 42 and 1L &lt;&lt; 43.
        /// </summary>
        protected static readonly RandomizeParameter RandomizeTestLevelBitFlags = new RandomizeParameter(RandomizeTestLevelBitFlagsKey, 1L << 4, 1L << 42, 1L << 43);

        static readonly RandomizeParameter RandomizeUtilizeAlertSettingTypeId = new RandomizeParameter(RandomizeUtilizeAlertSettingTypeIdKey, (byte)AvailableUtilizeSettingType.NoSettings, (byte)AvailableUtilizeSettingType.Parent, (byte)AvailableUtilizeSettingType.ParentAndSpecific, (byte)AvailableUtilizeSettingType.Specific);
        #endregion

        //---------------------------------------------------------
        #region PROPERTIES

        [DataMember]
        public int AlertGroupId
        {
            get => _alertGroupId;
            set => _alertGroupId = value;
        }

        [DataMember]
        public int? BandwidthThrottleSettingsId
        {
            get => _bandwidthThrottleSettingsId;
            set => _bandwidthThrottleSettingsId = value;
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get => _changeDate;
            set => _changeDate = value;
        }

        [DataMember]
        public int DivisionId
        {
            get => _divisionId;
            set => _divisionId = value;
        }

        /// <summary>
        /// True only when the flags hit at least one bit of the IE browser group and at least one
        /// bit of the Chrome browser group.
        /// </summary>
        public bool HasMultipleBrowserMonitorTypes => AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserIE) && AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChrome);

        /// <summary>
        /// Reads the field directly, without going through the virtual IsActive property that a
        /// subclass may override.
        /// </summary>
        public bool IsActiveActual => _isActive;

        /// <summary>
        /// Masks the flags directly rather than calling a SyntheticUtility helper. Any shared bit
        /// with the non-diagnostic mask makes the result true.
        /// </summary>
        public bool IsEnabledForAnySyntheticNonDiagnosticMonitorType => 0 < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonDiagnostic);

        public bool IsEnabledForBgp => SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp);

        public bool IsEnabledForBgpBasic => SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, AvailableMonitorType.BGPBasic);

        public bool IsEnabledForBgpOnly => SyntheticUtility.HasMonitorTypeBgpOnly(_monitorTypeBitFlags);

        public bool IsEnabledForPingAny => SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing);

        public bool IsEnabledForPingAnyOnly => SyntheticUtility.HasMonitorTypePingOnly(_monitorTypeBitFlags);

        public bool IsEnabledForPingTracerouteOrWifiOnly => SyntheticUtility.HasMonitorTypePingTraceRouteOrWifiOnly(_monitorTypeBitFlags);

        /// <summary>
        /// Ping counts as an additional monitor type only when ping is present and the flags are
        /// not limited to ping, traceroute or wifi.
        /// </summary>
        public bool IsEnabledForPingAsAdditionalMonitorType => IsEnabledForPingAny && !IsEnabledForPingTracerouteOrWifiOnly;

        public bool IsEnabledForTraceRouteAny => SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);

        public bool IsEnabledForTraceRouteOrPingOnly => SyntheticUtility.HasMonitorTypeTraceRouteOrPingOnly(_monitorTypeBitFlags);

        public bool IsEnabledForTraceRouteAnyOnly => SyntheticUtility.HasMonitorTypeTraceRouteOnly(_monitorTypeBitFlags);

        public bool IsEnabledForTraceRouteAnyOrWifi => SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);

        public bool IsEnabledForTraceRouteAnyOrWifiOnly => SyntheticUtility.HasMonitorTypeTraceRouteOrWifiOnly(_monitorTypeBitFlags);

        /// <summary>
        /// Same pattern as the ping variant: traceroute must be targeted, but the flags must not
        /// consist of traceroute types alone.
        /// </summary>
        public bool IsEnabledForTraceRouteAsAdditionalMonitorType => IsEnabledForTraceRouteAny && !IsEnabledForTraceRouteAnyOnly;

        /// <summary>
        /// Traceroute or wifi must be targeted, but the flags must not be limited to those types,
        /// for wifi to count as additional here.
        /// </summary>
        public bool IsEnabledForTraceRouteOrWifiAsAdditionalMonitorType => IsEnabledForTraceRouteAnyOrWifi && !IsEnabledForTraceRouteAnyOrWifiOnly;

        public bool IsEnabledForWebPageTest => SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnyWebPageTest);

        public bool IsEnabledForTraceRouteDefaultMonitorSetExcludingAdditionalMonitorTypes => SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeQueueBitFlagsTraceRouteMinusAdditionalMonitorTypes);

        /// <summary>
        /// Same direct-mask test as the non-diagnostic property above, using the non-single-object
        /// mask.
        /// </summary>
        public bool IsEnabledForAnySyntheticNonDiagnosticNonSingleObjectMonitorType => 0 < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject);

        public bool IsEnabledForAnySyntheticNonDiagnosticNonTraceRouteMonitorType => 0 < (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonTraceRoute);

        [DataMember]
        public long Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Goes through the Name property, so a subclass overriding nothing still sees the field
        /// value. A null name is never light.
        /// </summary>
        public bool IsLight => Name == LightRecordName;

        [DataMember]
        public long MonitorTypeBitFlags
        {
            get => _monitorTypeBitFlags;
            set => _monitorTypeBitFlags = value;
        }

        /// <summary>
        /// Delegates the removal of additional monitor types to SyntheticUtility. The stored flags
        /// are left unchanged.
        /// </summary>
        public long MonitorTypeBitFlagsExcludingAdditionalMonitorTypes => SyntheticUtility.GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(_monitorTypeBitFlags);

        [DataMember]
        public string Name
        {
            get => _name;
            // Length limit 128. The options reject empty or null strings and make any invalid
            // input reject the whole assignment, as passed to SetMember.
            set => ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey, ConfigParameter.SetMemberOptions.EmptyStringNullIsReject | ConfigParameter.SetMemberOptions.AnyInvalidRejectsAll);
        }

        [DataMember]
        public string Description
        {
            get => _description;
            // Length limit 255 with SetMember's default options. Unlike Name, no empty-string
            // rejection is passed.
            set => ConfigParameter.SetMember(ref _description, value, 255, RandomizeDescriptionKey, ConfigParameter.SetMemberOptions.Defaults);
        }

        [DataMember]
        public List<FeederLabel> Labels { get => _listLabels; set { } } // set so as to avoid reset to null

        [DataMember]
        public int ProductId
        {
            get => _productId;
            set => _productId = value;
        }

        [DataMember]
        public byte SyntheticNetworkTypeId
        {
            get => _syntheticNetworkTypeId;
            set => _syntheticNetworkTypeId = value;
        }

        [DataMember]
        public int TestFolderId
        {
            get => _testFolderId;
            set => _testFolderId = value;
        }

        [DataMember]
        public long TestLevelBitFlags
        {
            get => _testLevelBitFlags;
            set => _testLevelBitFlags = value;
        }

        [DataMember]
        public byte UtilizeAlertSettingTypeId
        {
            get => _utilizeAlertSettingTypeId;
            set => _utilizeAlertSettingTypeId = value;
        }

        /// <summary>
        /// Each of these predicates compares the stored byte with one AvailableUtilizeSettingType
        /// member. Values outside the enum make all of them false.
        /// </summary>
        public bool UtilizeAlertSettingNoSettings => _utilizeAlertSettingTypeId == (byte)AvailableUtilizeSettingType.NoSettings;

        public bool UtilizeAlertSettingParent => _utilizeAlertSettingTypeId == (byte)AvailableUtilizeSettingType.Parent;

        public bool UtilizeAlertSettingParentAndSpecific => _utilizeAlertSettingTypeId == (byte)AvailableUtilizeSettingType.ParentAndSpecific;

        /// <summary>
        /// ParentAndSpecific satisfies both ParentAny and SpecificAny. GetMonitorContent uses
        /// ParentAny to decide whether to resolve an ancestor.
        /// </summary>
        public bool UtilizeAlertSettingParentAny => UtilizeAlertSettingParent || UtilizeAlertSettingParentAndSpecific;

        public bool UtilizeAlertSettingSpecific => _utilizeAlertSettingTypeId == (byte)AvailableUtilizeSettingType.Specific;

        public bool UtilizeAlertSettingSpecificAny => UtilizeAlertSettingParentAndSpecific || UtilizeAlertSettingSpecific;

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 23;

        /// <summary>
        /// Virtual, so a subclass can supply a different job for the Division-ID anchor in
        /// GetMonitorContent.
        /// </summary>
        protected virtual IMonitorQuery FeederDivisionJobInstance => FeederDivisionJob.Instance;

        [DataMember]
        public virtual bool IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }

        /// <summary>
        /// Boxes the id. Two records with the same id share a key even when their other fields
        /// differ.
        /// </summary>
        public object Key => _id;

        #endregion

        //---------------------------------------------------------
        #region STATIC METHODS

        public static short GetContinuousFrequnencyMSecToUse(short? continuousFrequencyMSec, short minFreqMSec, short maxFreqMSec)
        {
            // Null and 0 both mean not continuous and return 0 without clamping. Any other value,
            // negatives included, is clamped into [min, max]. With the general bounds, 20 becomes
            // 50, 20000 becomes 10000, and -5 becomes 50.
            if (continuousFrequencyMSec.GetValueOrDefault() == 0)
            {
                return 0;
            }

            return Math.Max(Math.Min(maxFreqMSec, continuousFrequencyMSec.Value), minFreqMSec);
        }

        public static short GetContinuousFrequnencyMSecToUse(short? continuousFrequencyMSec)
        {
            // Applies the general bounds 50..10000. For example, 300 stays 300.
            return GetContinuousFrequnencyMSecToUse(continuousFrequencyMSec, MinContinuousFrequencyMSec, MaxContinuousFrequencyMSec);
        }

        public static short GetContinuousFrequnencyMSecToUseHeartbeat(short? continuousFrequencyMSec)
        {
            // Applies the heartbeat bounds. For example, 2000 becomes 5000, 45000 becomes 30000,
            // and null stays 0.
            return GetContinuousFrequnencyMSecToUse(continuousFrequencyMSec, MinContinuousFrequencyMSecHeartbeat, MaxContinuousFrequencyMSecHeartbeat);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static bool HasFlag(long flags, byte flag)
        {
            // Flag numbers are 1-based. For example, flag 3 tests bit 1 << 2, which is the value
            // 4.
            var flagBit = (long)1 << (flag - 1);
            return 0 < (flags & flagBit);
        }

        public static void SetFlag(ref long flags, byte flag, bool value)
        {
            // Flag 0 has no bit and leaves the flags untouched. For example, flag 3 with value
            // true ORs in 4, and with false it ANDs with ~4 to clear that bit.
            if (0 < flag)
            {
                var flagBit = (long)1 << (flag - 1);

                if (value)
                {
                    flags |= flagBit;
                }
                else
                {
                    flags &= ~flagBit;
                }
            }
        }

        public static bool IsEnabledForHourBasedRunTimes(long runMinuteBitFlags)
        {
            // Any bit shared with the OneDay value marks the flags as hour-based. Everything else,
            // including 0, is treated as minute-based by the helper below.
            return 0 < (runMinuteBitFlags & (long)AvailableTestFrequency.OneDay);
        }

        public static bool IsEnabledForMinuteBasedRunTimes(long runMinuteBitFlags)
        {
            return !IsEnabledForHourBasedRunTimes(runMinuteBitFlags);
        }

        public static bool IsEnabledFor1MinuteRunTimes(long runMinuteBitFlags)
        {
            // The 1, 2 and 3 minute checks require an exact match. The 5 to 30 minute checks below
            // accept any shared bit.
            return runMinuteBitFlags == (long)AvailableTestFrequency.OneMinuteOnly;
        }

        public static bool IsEnabledFor2MinuteRunTimes(long runMinuteBitFlags)
        {
            return runMinuteBitFlags == (long)AvailableTestFrequency.TwoMinutesOnly;
        }

        public static bool IsEnabledFor3MinuteRunTimes(long runMinuteBitFlags)
        {
            return runMinuteBitFlags == (long)AvailableTestFrequency.ThreeMinutesOnly;
        }

        public static bool IsEnabledFor5MinuteRunTimes(long runMinuteBitFlags)
        {
            // Bit test rather than equality, so combined flags that include the five-minute bits
            // also pass. GetRunMinutes relies on this in its fallback.
            return 0 < (runMinuteBitFlags & (long)AvailableTestFrequency.FiveMinutesOnly);
        }

        public static bool IsEnabledFor10MinuteRunTimes(long runMinuteBitFlags)
        {
            return 0 < (runMinuteBitFlags & (long)AvailableTestFrequency.TenMinutesOnly);
        }

        public static bool IsEnabledFor15MinuteRunTimes(long runMinuteBitFlags)
        {
            return 0 < (runMinuteBitFlags & (long)AvailableTestFrequency.FifteenMinutes);
        }

        public static bool IsEnabledFor20MinuteRunTimes(long runMinuteBitFlags)
        {
            return 0 < (runMinuteBitFlags & (long)AvailableTestFrequency.TwentyMinutesOnly);
        }

        public static bool IsEnabledFor30MinuteRunTimes(long runMinuteBitFlags)
        {
            return 0 < (runMinuteBitFlags & (long)AvailableTestFrequency.ThirtyMinutesOnly);
        }

        public static RunMinutes GetRunMinutes(long runMinuteBitFlags)
        {
            // for hour based run times

            if (IsEnabledForHourBasedRunTimes(runMinuteBitFlags))
            {
                // Hour-based flags must equal one listed frequency exactly. Any other combination
                // leaves the switch and reaches the one-hour result at the end.
                switch ((AvailableTestFrequency)runMinuteBitFlags)
                {
                    case AvailableTestFrequency.OneDay:
                        return RunMinutes.DayOnly;

                    case AvailableTestFrequency.TwelveHours:
                        return RunMinutes.TwelveHoursOnly;

                    case AvailableTestFrequency.EightHours:
                        return RunMinutes.EightHoursOnly;

                    case AvailableTestFrequency.SixHours:
                        return RunMinutes.SixHoursOnly;

                    case AvailableTestFrequency.FourHours:
                        return RunMinutes.FourHoursOnly;

                    case AvailableTestFrequency.ThreeHours:
                        return RunMinutes.ThreeHoursOnly;

                    case AvailableTestFrequency.TwoHours:
                        return RunMinutes.TwoHoursOnly;
                }
            }
            else
            {
                // for minute based run times

                switch ((AvailableTestFrequency)runMinuteBitFlags)
                {
                    // Minute-based flags are first matched exactly against each member.
                    case AvailableTestFrequency.OneMinuteOnly:
                        return RunMinutes.OneMinuteOnly;

                    case AvailableTestFrequency.TwoMinutesOnly:
                        return RunMinutes.TwoMinutesOnly;

                    case AvailableTestFrequency.ThreeMinutesOnly:
                        return RunMinutes.ThreeMinutesOnly;

                    case AvailableTestFrequency.FourMinutesOnly:
                        return RunMinutes.FourMinutesOnly;

                    case AvailableTestFrequency.FiveMinutesOnly:
                        return RunMinutes.FiveMinutesOnly;

                    case AvailableTestFrequency.TenMinutesOnly:
                        return RunMinutes.TenMinutesOnly;

                    case AvailableTestFrequency.FifteenMinutes:
                        return RunMinutes.FifteenMinutes;

                    case AvailableTestFrequency.TwentyMinutesOnly:
                        return RunMinutes.TwentyMinutesOnly;

                    case AvailableTestFrequency.ThirtyMinutesOnly:
                        return RunMinutes.ThirtyMinutesOnly;

                    default:
                        // A minute-based value that matches no member but shares a bit with
                        // FiveMinutesOnly is treated as five minutes. All other unmatched values
                        // break out to OneHourOnly.
                        if (IsEnabledFor5MinuteRunTimes(runMinuteBitFlags))
                        {
                            return RunMinutes.FiveMinutesOnly;
                        }

                        break;
                }
            }

            // One hour is the shared fallback for unmatched hour-based and minute-based values,
            // which is why neither switch has a case for it.
            return RunMinutes.OneHourOnly;
        }

        public static AvailableTestFrequency GetTestFrequency(RunMinutes runMinutes)
        {
            // Inverse of GetRunMinutes for the listed members. OneHourOnly and any other unlisted
            // value return 0, the zero value of AvailableTestFrequency.
            switch (runMinutes)
            {
                case RunMinutes.OneMinuteOnly:
                    return AvailableTestFrequency.OneMinuteOnly;

                case RunMinutes.TwoMinutesOnly:
                    return AvailableTestFrequency.TwoMinutesOnly;

                case RunMinutes.ThreeMinutesOnly:
                    return AvailableTestFrequency.ThreeMinutesOnly;

                case RunMinutes.FourMinutesOnly:
                    return AvailableTestFrequency.FourMinutesOnly;

                case RunMinutes.FiveMinutesOnly:
                    return AvailableTestFrequency.FiveMinutesOnly;

                case RunMinutes.TenMinutesOnly:
                    return AvailableTestFrequency.TenMinutesOnly;

                case RunMinutes.FifteenMinutes:
                    return AvailableTestFrequency.FifteenMinutes;

                case RunMinutes.TwentyMinutesOnly:
                    return AvailableTestFrequency.TwentyMinutesOnly;

                case RunMinutes.ThirtyMinutesOnly:
                    return AvailableTestFrequency.ThirtyMinutesOnly;

                case RunMinutes.TwoHoursOnly:
                    return AvailableTestFrequency.TwoHours;

                case RunMinutes.ThreeHoursOnly:
                    return AvailableTestFrequency.ThreeHours;

                case RunMinutes.FourHoursOnly:
                    return AvailableTestFrequency.FourHours;

                case RunMinutes.SixHoursOnly:
                    return AvailableTestFrequency.SixHours;

                case RunMinutes.EightHoursOnly:
                    return AvailableTestFrequency.EightHours;

                case RunMinutes.TwelveHoursOnly:
                    return AvailableTestFrequency.TwelveHours;

                case RunMinutes.DayOnly:
                    return AvailableTestFrequency.OneDay;

                default:
                    return 0;
            }
        }

        public static AvailableDateAggregationType GetDateAggregation(RunMinutes runMinutes)
        {
            // Periods under five minutes all map to Minute01, and twenty minutes maps to Minute15.
            // OneHourOnly and any unlisted value fall to Hour01.
            switch (runMinutes)
            {
                case RunMinutes.OneMinuteOnly:
                    return AvailableDateAggregationType.Minute01;

                case RunMinutes.TwoMinutesOnly:
                    return AvailableDateAggregationType.Minute01;

                case RunMinutes.ThreeMinutesOnly:
                    return AvailableDateAggregationType.Minute01;

                case RunMinutes.FourMinutesOnly:
                    return AvailableDateAggregationType.Minute01;

                case RunMinutes.FiveMinutesOnly:
                    return AvailableDateAggregationType.Minute05;

                case RunMinutes.TenMinutesOnly:
                    return AvailableDateAggregationType.Minute10;

                case RunMinutes.FifteenMinutes:
                    return AvailableDateAggregationType.Minute15;

                case RunMinutes.TwentyMinutesOnly:
                    return AvailableDateAggregationType.Minute15;

                case RunMinutes.ThirtyMinutesOnly:
                    return AvailableDateAggregationType.Minute30;

                case RunMinutes.TwoHoursOnly:
                    return AvailableDateAggregationType.Hour02;

                case RunMinutes.ThreeHoursOnly:
                    return AvailableDateAggregationType.Hour03;

                case RunMinutes.FourHoursOnly:
                    return AvailableDateAggregationType.Hour04;

                case RunMinutes.SixHoursOnly:
                    return AvailableDateAggregationType.Hour06;

                case RunMinutes.EightHoursOnly:
                    return AvailableDateAggregationType.Hour08;

                case RunMinutes.TwelveHoursOnly:
                    return AvailableDateAggregationType.Hour12;

                case RunMinutes.DayOnly:
                    return AvailableDateAggregationType.Day01;

                default:
                    return AvailableDateAggregationType.Hour01;
            }
        }

        protected static string GetInheritedAlertUtilizationValueContent(AvailableUtilizeSettingType utilizeSettingType, AvailableObjectType ancestorType, long inheritedParentId)
        {
            // Opens a span with the setting type's name and closes it before returning, so the
            // result is one span element whichever branch runs.
            HtmlWriter writer = new HtmlWriter().Span().Append(utilizeSettingType);

            // An ancestor id of 0 or below means nothing was inherited, and the span holds only
            // the setting type.
            if (0 < inheritedParentId)
            {
                string strAnchorParent = null;
                var alertGroupId = 0;

                // Only Product and TestFolder ancestors are looked up. Any other type leaves the
                // anchor null, which concatenates as empty text, and the alert group at 0.
                switch (ancestorType)
                {
                    case AvailableObjectType.Product:
                        var jobProduct = FeederProductJob.Instance;
                        // The null-conditional indexer yields null when the job singleton is null
                        // or has no entry for the id, leaving alertGroupId at 0. The int cast
                        // assumes the id fits in an int.
                        var product = jobProduct?[(int)inheritedParentId];

                        if (product != null)
                        {
                            alertGroupId = product.AlertGroupId;
                        }

                        strAnchorParent = MonitorQuerySingleton.GetMonitorAnchor(jobProduct, inheritedParentId);

                        break;

                    case AvailableObjectType.TestFolder:
                        var jobTestFolder = FeederTestFolderJob.Instance;
                        var testFolder = jobTestFolder?[(int)inheritedParentId];

                        if (testFolder != null)
                        {
                            alertGroupId = testFolder.AlertGroupId;
                        }

                        strAnchorParent = MonitorQuerySingleton.GetMonitorAnchor(jobTestFolder, inheritedParentId);

                        break;
                }

                // The alert-group link is added only when the resolved ancestor has a positive
                // group id. &gt; is the HTML-escaped > separator.
                string strAlertGroup = 0 < alertGroupId ? (" &gt; Alert-Group " + MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, alertGroupId)) : string.Empty;

                // Produces text such as "(inherited from TestFolder <anchor> &gt; Alert-Group
                // <anchor>)", placed after a space inside the span.
                writer.Space().Append("(inherited from " + ancestorType + ' ' + strAnchorParent + strAlertGroup + ')');
            }

            return writer.SpanEnd().ToString();
        }

        /// <summary>
        /// Passed as the folder predicate to ResolveAncestorId in GetMonitorContent, together with
        /// TestShouldUtilizeParentAnyAlerts for the test itself.
        /// </summary>
        static bool FolderShouldUtilizeParentAnyAlerts(FeederTestFolder folder)
        {
            return folder.UtilizeAlertSettingParentAndSpecific || folder.UtilizeAlertSettingParent;
        }

        /// <summary>
        /// Checks whether given test has a setting which should use parent for fetching alerts
        /// </summary>
        static bool TestShouldUtilizeParentAnyAlerts(FeederTestFlyweight test)
        {
            return test.UtilizeAlertSettingParentAny;
        }
        #endregion

        //---------------------------------------------------------
        #region METHODS

        // Calls copy ctor which will call base ctor BaseVersionData(BaseVersionData) too
        public virtual object Clone()
        {
            // The copy carries deep-copied labels, so mutating the clone's label list leaves this
            // instance untouched.
            return new FeederTestFlyweight(this);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Max is the sentinel for no ancestor resolved. With the id left at 0, the
            // Utilize-Alert-Setting row shows only the setting type.
            AvailableObjectType inheritedSettingSourceAncestorType = AvailableObjectType.Max;
            long inheritedSettingSourceAncestorId = 0;

            if (UtilizeAlertSettingParentAny)
            {
                // Ancestor resolution runs only when the test itself uses parent alerts.
                // ResolveAncestorId gets both predicates, the test, product and folder ids and
                // this record, and reports the ancestor type through the out parameter.
                inheritedSettingSourceAncestorId = (int)FeederInheritableTestSettingsUtility.ResolveAncestorId<FeederTestFlyweight>(FolderShouldUtilizeParentAnyAlerts, TestShouldUtilizeParentAnyAlerts, Id, _productId, _testFolderId, this, out inheritedSettingSourceAncestorType);
            }

            writer.TableKeyValueRecord("Id", Id);
            writer.TableKeyValueRecord("Version", Version);
            // The extra id row comes from the virtual GetMonitorContentTestIdRecord, so subclasses
            // can change it without overriding this method.
            writer.Append(GetMonitorContentTestIdRecord(format));

            writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJobInstance, _divisionId));
            writer.TableKeyValueRecord("Product-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, _productId));
            writer.TableKeyValueRecord("Name", _name);
            writer.TableKeyValueRecord("Is-Active?", _isActive);
            writer.TableKeyValueRecord("Is-Light?", IsLight);

            // The alert-group row appears only for a positive id. Zero or a negative id means no
            // direct group and no row.
            if (0 < _alertGroupId)
            {
                writer.TableKeyValueRecord("Alert-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _alertGroupId));
            }

            writer.TableKeyValueRecord("Utilize-Alert-Setting", GetInheritedAlertUtilizationValueContent((AvailableUtilizeSettingType)_utilizeAlertSettingTypeId, inheritedSettingSourceAncestorType, inheritedSettingSourceAncestorId));
            writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.Test));
            writer.TableKeyValueRecord("Test-Level-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_testLevelBitFlags));

            // Light records stop after the core rows. The folder, description, labels, monitor
            // types, network type and throttle are shown only for full records.
            if (!IsLight)
            {
                if (0 < _testFolderId)
                {
                    writer.TableKeyValueRecord("Test-Folder-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTestFolderJob.Instance, _testFolderId));
                }

                if (!string.IsNullOrEmpty(_description))
                {
                    writer.TableKeyValueRecord("Description", _description);
                }

                // The lifted comparison 0 < null evaluates to false, so a null list skips the row
                // just as an empty one does.
                if (0 < _listLabels?.Count)
                {
                    writer.TableKeyValueRecord("Labels", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<FeederLabel>(default(MonitorFormat), _listLabels));
                }

                writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
                writer.TableKeyValueRecord("Synthetic-Network-Type-ID", (AvailableSyntheticNetworkType)_syntheticNetworkTypeId);

                // The throttle row appears only when an id is present. Zero is still shown if
                // stored, since only null is skipped.
                if (_bandwidthThrottleSettingsId.HasValue)
                {
                    writer.TableKeyValueRecord("Bandwidth-Throttle-Settings-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederBandwidthThrottleSettingsJob.Instance, _bandwidthThrottleSettingsId.Value));
                }
            }

            return writer.ToString();
        }

        public virtual bool IsDataValid()
        {
            // The id must always be positive. Inactive records need nothing else, while active
            // ones also need positive division and product ids, a non-empty name and a change date
            // other than DateTime.MinValue. For example, id 5, inactive, with a null name is
            // valid, but the same record set active is not.
            return 0 < _id && (!_isActive || 0 < _divisionId && 0 < _productId && !string.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue));
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Writes each field under its short key. IsActive is passed false and Labels a null as
            // the extra argument to AddEntry. Read must use the same keys for a value to come
            // back.
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyAlertGroupId, _alertGroupId)
                .AddEntry(JsonKeyBandwidthThrottleSettingsId, _bandwidthThrottleSettingsId)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDivisionId, _divisionId)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsActive, _isActive, false)
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyProductId, _productId)
                .AddEntry(JsonKeySyntheticNetworkTypeId, _syntheticNetworkTypeId)
                .AddEntry(JsonKeyTestFolderId, _testFolderId)
                .AddEntry(JsonKeyTestLevelBitFlags, _testLevelBitFlags)
                .AddEntry(JsonKeyUtilizeAlertSettingTypeId, _utilizeAlertSettingTypeId)
                .AddEntry(JsonKeyDescription, _description)
                .AddEntry(JsonKeyLabels, (ICollection)_listLabels, (ICollection)null)
                ;
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Assigns every field from the keys Write used. A new field needs a key constant plus
            // an entry in both methods to survive a round trip.
            var jDes = new JsonDeserializer(reader);

            _alertGroupId = jDes.GetInt(JsonKeyAlertGroupId);
            _bandwidthThrottleSettingsId = jDes.GetIntNullable(JsonKeyBandwidthThrottleSettingsId);
            _changeDate = jDes.GetDateTime(JsonKeyChangeDate);
            _divisionId = jDes.GetInt(JsonKeyDivisionId);
            _id = jDes.GetLong(JsonKeyId);
            _isActive = jDes.GetBool(JsonKeyIsActive);
            _monitorTypeBitFlags = jDes.GetLong(JsonKeyMonitorTypeBitFlags);
            _name = jDes.GetString(JsonKeyName);
            _productId = jDes.GetInt(JsonKeyProductId);
            _syntheticNetworkTypeId = jDes.GetByte(JsonKeySyntheticNetworkTypeId);
            _testFolderId = jDes.GetInt(JsonKeyTestFolderId);
            _testLevelBitFlags = jDes.GetLong(JsonKeyTestLevelBitFlags);
            _utilizeAlertSettingTypeId = jDes.GetByte(JsonKeyUtilizeAlertSettingTypeId);
            _description = jDes.GetString(JsonKeyDescription);

            // The label list is filled through its out parameter directly into the field,
            // replacing any list already held.
            jDes.GetListWithObjects<FeederLabel>(JsonKeyLabels, out _listLabels, null, null, true);
        }

        public int CompareTo(FeederTestFlyweight other)
        {
            // Orders by id alone. A null other is dereferenced directly.
            return _id.CompareTo(other._id);
        }

        public override void Write(BinaryWriter writer)
        {
            // Writes the record, then the end-of-record marker. Read expects the same marker after
            // ReadNoEndOfRecord, and the NoEndOfRecord pair lets callers omit it.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // Base data goes first and must stay in step with base.Read at the start of
            // ReadNoEndOfRecord.
            base.Write(writer);

            byte version = Version;

            // Versions 4 and up store the whole object as BSON with format number BsonVersion and
            // skip the fixed layout below.
            if (version > 3)
            {
                JsonObject.WriteBson(this, writer, false, BsonVersion);
                return;
            }

            // Legacy order: id (8 bytes); division, product and folder (4 each); name as a var
            // string; monitor flags; active flag; alert group; utilize type byte; change date.
            // ReadNoEndOfRecord reads in this same order.
            writer.Write(_id);
            writer.Write(_divisionId);
            writer.Write(_productId);
            writer.Write(_testFolderId);
            BinaryFileUtility.WriteVarString1(writer, _name);
            // The legacy layout holds the flags as a 32-bit int, so bits above 31 are not written.
            writer.Write((int)_monitorTypeBitFlags);
            writer.Write(_isActive);
            writer.Write(_alertGroupId);
            writer.Write(_utilizeAlertSettingTypeId);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);

            // Version 2 adds the network type byte, and version 3 then adds the nullable throttle
            // id after it.
            if (version > 1)
            {
                writer.Write(_syntheticNetworkTypeId);

                if (version > 2)
                {
                    BinaryFileUtility.WriteNullable(writer, _bandwidthThrottleSettingsId);
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The version branch below uses Version after base.Read has run, so base.Read must
            // consume exactly what base.Write produced.
            base.Read(reader);

            byte version = Version;

            if (version > 3)
            {
                // BSON records return here and rely on the BSON reader for every field, including
                // description and labels.
                JsonObject.ReadBson(this, reader, false);
                return;
            }

            _id = reader.ReadInt64();
            _divisionId = reader.ReadInt32();
            _productId = reader.ReadInt32();
            _testFolderId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            // The 32-bit value is sign-extended into the long field, so a stored negative int
            // becomes a negative long.
            _monitorTypeBitFlags = reader.ReadInt32();
            _isActive = reader.ReadBoolean();
            _alertGroupId = reader.ReadInt32();
            _utilizeAlertSettingTypeId = reader.ReadByte();
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            // Fields missing from older versions are reset to their defaults first, so a reused
            // instance does not keep values from an earlier read.
            _bandwidthThrottleSettingsId = null;
            _syntheticNetworkTypeId = (byte)AvailableSyntheticNetworkType.None;
            _testLevelBitFlags = 0;

            if (version > 1)
            {
                // Read only for version 2 and up, matching the write side. Version 1 keeps the
                // None network type set above.
                _syntheticNetworkTypeId = reader.ReadByte();

                if (version > 2)
                {
                    // Version 3 records carry the throttle id, which may itself be stored as null.
                    BinaryFileUtility.ReadNullable(reader, out _bandwidthThrottleSettingsId);
                }
            }
        }

        public bool Equals(FeederTestFlyweight other)
        {
            // Compares the base data and every field, including description and labels, which are
            // absent from the legacy binary layout. The label lists are compared through
            // ObjectUtility.Equals with false as its last argument.
            bool b = base.Equals(other) &&
                   _isActive.Equals(other._isActive) &&
                   _divisionId == other._divisionId &&
                   _productId == other._productId &&
                   _testFolderId == other._testFolderId &&
                   _testLevelBitFlags == other._testLevelBitFlags &&
                   _id == other._id &&
                   _monitorTypeBitFlags == other._monitorTypeBitFlags &&
                   _utilizeAlertSettingTypeId == other._utilizeAlertSettingTypeId &&
                   _alertGroupId == other._alertGroupId &&
                   _changeDate.Equals(other._changeDate) &&
                   string.Equals(_name, other._name) &&
                   string.Equals(_description, other._description) &&
                   ObjectUtility.Equals<FeederLabel>(_listLabels, other._listLabels, false) && 
                   _syntheticNetworkTypeId == other._syntheticNetworkTypeId &&
                   _bandwidthThrottleSettingsId == other._bandwidthThrottleSettingsId;

            return b;

        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first, because every later branch depends on it to decide which
            // fields to fill.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _productId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
            _testFolderId = RandomizeUtility.RandomInt(parameters, RandomizeTestFolderId);
            _alertGroupId = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupId);
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);

            // Versions above 4 draw the monitor flags as a long. Versions 4 and below get a value
            // drawn in int range.
            if (Version > 4)
            {
                _monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
            }
            else
            {
                _monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
            }

            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            // Assigned through the Name setter rather than the field, so the setter's SetMember
            // options apply to the generated string.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _utilizeAlertSettingTypeId = RandomizeUtility.RandomByte(parameters, RandomizeUtilizeAlertSettingTypeId);
            byte version = Version;
            // Defaults are set before the version checks, so lower versions end up with None, null
            // and 0 for fields they would not carry.
            _bandwidthThrottleSettingsId = null;
            _syntheticNetworkTypeId = (byte)AvailableSyntheticNetworkType.None;
            _testLevelBitFlags = 0;

            if (version > 1)
            {
                _syntheticNetworkTypeId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticNetworkTypeId);

                if (version > 2)
                {
                    _bandwidthThrottleSettingsId = RandomizeUtility.RandomInt(parameters, RandomizeBandwidthThrottleSettingsId);

                    // A drawn value of 0 or below is turned into null, so a zero draw means no
                    // throttle setting.
                    if (_bandwidthThrottleSettingsId <= 0)
                    {
                        _bandwidthThrottleSettingsId = null;
                    }

                    // Test-level flags appear from version 6, and description and labels from
                    // version 7.
                    if (version > 5)
                    {
                        _testLevelBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestLevelBitFlags);

                        if (version > 6)
                        {
                            _description = RandomizeUtility.RandomString(parameters, RandomizeDescription);

                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLabels))
                            {
                                // The label count comes from RandomizeLabelsCount through the
                                // RandomInt overload without the caller's dictionary.
                                // RandomizeList fills the field by reference.
                                RandomizeUtility.RandomizeList(ref _listLabels, RandomizeUtility.RandomInt(RandomizeLabelsCount), true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// for extract key value records
        /// </summary>
        protected virtual string GetMonitorContentTestIdRecord(MonitorFormat format)
        {
            // Uses the JSON key "ID" as the row label, which sets it apart from the "Id" row
            // written first in GetMonitorContent.
            return HtmlUtility.TableKeyValueRecord(JsonKeyId, _id);
        }

        /// <summary>
        /// append the inheritance display (i.e. is inherited from XX.XX blah)
        /// </summary>
        protected void WriteInheritanceMonitorInfo(HtmlWriter writer, long ancestorId, AvailableObjectType ancestorType)
        {
            // Max matches the sentinel that GetMonitorContent uses when no ancestor was resolved,
            // so nothing is appended in that case.
            if (ancestorType == AvailableObjectType.Max) // don't care
            {
                return;
            }

            string inheritedInfoRecord;

            // None or a non-positive id means nothing was set or resolution failed, and a fixed
            // note is shown instead of a link.
            if (ancestorId <= 0 || ancestorType == AvailableObjectType.None)
            {
                inheritedInfoRecord = "(not set or could not resolve)";
            }
            else
            {
                // Product uses the product job. Every other type, TestFolder included, is looked
                // up in the test-folder job.
                var strInheritedAnchor = (ancestorType == AvailableObjectType.Product) ? MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, ancestorId) : MonitorQuerySingleton.GetMonitorAnchor(FeederTestFolderJob.Instance, ancestorId);

                inheritedInfoRecord = "(inherited from " + ancestorType + ' ' + strInheritedAnchor + ')';
            }

            // Appends the note as its own span followed by a line break.
            writer.Span(inheritedInfoRecord).Br();
        }

        public bool HasTestLevelFlag(AvailableTestLevelFlag flag)
        {
            // The enum value is the 1-based flag number. For example, a member with value 5 tests
            // bit 1 << 4, which is 16.
            return HasFlag(_testLevelBitFlags, (byte)flag);
        }

        public static bool IsContinuousTest(bool hasContinuousTestLevelFlag, short continuousFrequencyMSecToUse, long monitorTypeBitFlags)
        {
            // All three conditions must hold: the flag is set, the frequency is positive, and at
            // least one ping monitor type is targeted. A frequency of 0 from the clamp helper
            // therefore means not continuous.
            return hasContinuousTestLevelFlag && 0 < continuousFrequencyMSecToUse && SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing);
        }

        public bool IsHeartbeatTest(short? continuousFrequencyMSec, bool applyContinuousFrequencyMSecToUseHeartbeatCheck)
        {
            // With the check applied, the frequency is clamped to 5000..30000, so 2000 counts as
            // 5000, while null or 0 stays 0 and fails. Without it, the raw value is used and null
            // becomes 0.
            return IsHeartbeatTest(HasTestLevelFlag(AvailableTestLevelFlag.Heartbeat), applyContinuousFrequencyMSecToUseHeartbeatCheck ? GetContinuousFrequnencyMSecToUseHeartbeat(continuousFrequencyMSec) : continuousFrequencyMSec.GetValueOrDefault(), _monitorTypeBitFlags);
        }

        public static bool IsHeartbeatTest(bool hasContinuousTestLevelFlag, short continuousFrequencyMSecToUse, long monitorTypeBitFlags)
        {
            // The instance overload passes the Heartbeat test-level flag as
            // hasContinuousTestLevelFlag. A heartbeat monitor type must also be targeted.
            return hasContinuousTestLevelFlag && 0 < continuousFrequencyMSecToUse && SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHeartbeat);
        }

        public bool IsMonitorTypeTargeted(AvailableMonitorType monitorType)
        {
            // Both overloads delegate to SyntheticUtility.HasMonitorType, one with the enum and
            // one with its byte id.
            return SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, monitorType);
        }

        public bool IsMonitorTypeTargeted(byte monitorTypeId)
        {
            return SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, monitorTypeId);
        }

        public bool AreAnyMonitorTypeBitFlagsTargeted(long monitorTypeBitFlags)
        {
            // The argument goes first and the stored flags second, the reverse of the order the
            // property helpers above use.
            return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, _monitorTypeBitFlags);
        }

        public List<int> GetAllTestFolderIds(List<int> listOldFolderIds = null)
        {
            // Returns the folder chain starting with the test's own folder and walking up through
            // ParentId. For example, folder 7 with parent 3 whose parent is 0 gives [7, 3].
            int testFolderId = _testFolderId;
            List<int> listTestFolderIds = null;
            FeederTestFolderJob jobTestFolder = FeederTestFolderJob.Instance;

            if (jobTestFolder != null && testFolderId > 0)
            {
                int cntListOldFolderIds = listOldFolderIds?.Count ?? 0;

                // When the given list already starts with this test's folder, that same list
                // instance is returned unchanged and no walk is made.
                if (cntListOldFolderIds > 0 && testFolderId == listOldFolderIds[0])
                {
                    listTestFolderIds = listOldFolderIds;
                }
                else
                {
                    // The visited set stops the walk on a cycle. For example, 7 to 3 back to 7
                    // yields [7, 3] instead of looping forever.
                    Dictionary<int, bool> dicFolderIdsTraversed = new Dictionary<int, bool>(21);
                    listTestFolderIds = new List<int>(10);

                    while (testFolderId > 0 && !dicFolderIdsTraversed.ContainsKey(testFolderId))
                    {
                        listTestFolderIds.Add(testFolderId);
                        dicFolderIdsTraversed[testFolderId] = true;
                        FeederTestFolder folder = jobTestFolder[testFolderId];

                        // A folder id with no entry in the job ends the walk. The id itself was
                        // already added to the list.
                        if (folder == null)
                        {
                            break;
                        }

                        // A parent id of 0 or below ends the loop on the next check.
                        testFolderId = folder.ParentId;
                    }
                }
            }

            // Returns null when the folder job is null or the test has no positive folder id.
            return listTestFolderIds;
        }

        public void SetTestLevelFlag(AvailableTestLevelFlag flag, bool value)
        {
            // Goes through SetFlag, so a flag value of 0 leaves the test-level bits unchanged.
            SetFlag(ref _testLevelBitFlags, (byte)flag, value);
        }

        public void AddLabel(FeederLabel label)
        {
            // The list is created on first use, so records with no labels keep a null list.
            _listLabels ??= new List<FeederLabel>();

            // Labels beyond MaxLabels are ignored without an error or return value.
            if (_listLabels.Count < MaxLabels)
            {
                _listLabels.Add(label);
            }
        }

        #endregion
    }
}
