/*
 * Holds the advanced settings attached to one product or test folder, identified by ObjectId and
 * ObjectTypeId. These cover trace-route probing, DNS query limits, DSCP and ECN values, viewport
 * size, step and request timing overrides, a self-zone pattern and test flags. An instance can be
 * built from an AssociatedAdvancedSettings record, copied, written and read through short JSON
 * keys or BSON, compared field by field, and rendered as HTML key/value or pivoted table rows.
 * Randomize fills every field from the static RandomizeParameter sets, and the randomized Version
 * decides which optional fields get values. The HTML output also looks up the owning client and
 * product through the feeder job singletons to mark test flags that a run would disable.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

/// <summary>
/// State is serialized two ways: DataMember attributes on the public properties serve data-contract
/// serializers, while the Write/Read overrides use the short JsonKey names below. A new field needs
/// both paths, plus Equals, the copy constructor and Randomize.
/// </summary>
[DataContract]
[Serializable]
public class FeederAssociatedAdvancedSettings : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederAssociatedAdvancedSettings>, IKey, IRandomize, IAssociatedAdvancedSettings, IAssociatedAdvancedSettingsLight
{
    /// <summary>
    /// Returned by CurrentVersion and passed to GetVersionParameters. It is also the only value in
    /// RandomizeVersion, so a default Randomize run takes every version-gated branch (above 1, 3,
    /// 4, 5 and 6).
    /// </summary>
    public const byte CurrentVersionValue = 7;
    public const byte DefaultDscpValue = 0;
    /// <summary>
    /// Used only by the AssociatedAdvancedSettings constructor when the record's value is null. The
    /// parameterless and id constructors leave these fields at 0.
    /// </summary>
    public const byte DefaultLastHopProbeCount = 20;
    public const byte DefaultPingsPerHop = 3;
    public const byte DefaultThresholdForContinuousFailingHops = 6;
    /// <summary>
    /// Each randomize key is ClassName, a dot and a member name, for example
    /// "FeederAssociatedAdvancedSettings.Height". These strings are the names RandomizeUtility
    /// receives with the caller's parameter dictionary, so renaming one changes which entry a
    /// caller must supply.
    /// </summary>
    private const string ClassName = nameof(FeederAssociatedAdvancedSettings);
    private const string RandomizeAdditionalConfigurationDataKey = ClassName + ".AdditionalConfigurationData";
    private const string RandomizeAdditionalMonitorTypeBitFlagsKey = ClassName + ".AdditionalMonitorTypeBitFlags";
    private const string RandomizeBandwidthThrottleSettingsIdKey = ClassName + ".BandwidthThrottleSettingsId";
    private const string RandomizeCaptureSnapshotFilmStripFreqKey = ClassName + ".CaptureSnapshotFilmStripFreq";
    private const string RandomizeDnsQueryAttemptsKey = ClassName + ".DnsQueryAttempts";
    private const string RandomizeDnsQueryTimeoutKey = ClassName + ".DnsQueryTimeout";
    private const string RandomizeDscpValueKey = ClassName + ".DscpValue";
    private const string RandomizeEcnValueKey = ClassName + ".EcnValue";
    private const string RandomizeHasDnsQueryAttemptsKey = ClassName + ".HasDnsQueryAttempts";
    private const string RandomizeHasDnsQueryTimeoutKey = ClassName + ".HasDnsQueryTimeout";
    private const string RandomizeHasDscpValueKey = ClassName + ".HasDscpValue";
    private const string RandomizeHasEcnValueKey = ClassName + ".HasEcnValue";
    private const string RandomizeHeightKey = ClassName + ".Height";
    private const string RandomizeHttpSettingsIdKey = ClassName + ".HttpSettingsId";
    private const string RandomizeIdKey = ClassName + ".Id";
    private const string RandomizeIsSelfZonePatternInRegexFormatKey = ClassName + ".IsSelfZonePatternInRegexFormatKey";
    private const string RandomizeLastHopProbeCountKey = ClassName + ".LastHopProbeCount";
    private const string RandomizePingsPerHopKey = ClassName + ".PingsPerHop";
    private const string RandomizeMaxStepRuntimeSecOverrideKey = ClassName + ".MaxStepRuntimeSecOverride";
    private const string RandomizeObjectIdKey = ClassName + ".ObjectId";
    private const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
    private const string RandomizePlaybackTimeKey = ClassName + ".PlaybackTime";
    private const string RandomizeSelfZonePatternKey = ClassName + ".SelfZonePattern";
    private const string RandomizeSelfZoneRegexFlagsKey = ClassName + ".SelfZoneRegexFlags";
    private const string RandomizeTestBitFlagsKey = ClassName + ".TestBitFlags";
    private const string RandomizeThresholdForContinuousFailingHopsKey = ClassName + ".ThresholdForContinuousFailingHops";
    private const string RandomizeWaitForNoRequestOverrideKey = ClassName + ".WaitForNoRequestOverride";
    private const string RandomizeWidthKey = ClassName + ".Width";
    private const string RandomizeVersionKey = ClassName + "." + nameof(Version);
    /// <summary>
    /// Write and Read must use the same key for each field, and every key must be distinct within
    /// this object, for example "S" for regex flags and "SZ" for the pattern. Changing a key means
    /// values written under the old key are no longer found by Read.
    /// </summary>
    private const string JsonKeyAdditionalConfigurationData = "ACD";
    private const string JsonKeyAdditionalMonitorTypeBitFlags = "AMTBF";
    private const string JsonKeyBandwidthThrottleSettingsId = "BTSI";
    private const string JsonKeyCaptureSnapshotFilmStripFreq = "CSFSF";
    private const string JsonKeyDnsQueryAttempts = "DQA";
    private const string JsonKeyDnsQueryTimeout = "DQT";
    private const string JsonKeyDscpValue = "DS";
    private const string JsonKeyEcnValue = "EC";
    private const string JsonKeyHeight = "H";
    private const string JsonKeyHttpSettings = "HS";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIsSelfZonePatternInRegexFormat = "IS";
    private const string JsonKeyLastHopProbeCount = "LH";
    private const string JsonKeyMaxStepRuntimeSecOverride = "MSRSO";
    private const string JsonKeyPingsPerHop = "PH";
    private const string JsonKeyPlaybackTime = "PLT";
    private const string JsonKeyObjectId = "OID";
    private const string JsonKeyObjectTypeId = "OTID";
    private const string JsonKeySelfZonePattern = "SZ";
    private const string JsonKeySelfZoneRegexFlags = "S";
    private const string JsonKeyTestBitFlags = "TBF";
    private const string JsonKeyThresholdForContinuousFailingHops = "TH";
    private const string JsonKeyWaitForNoRequestOverride = "WFNRO";
    private const string JsonKeyWidth = "W";
    /// <summary>
    /// Only the MaxStepRuntimeSecOverride property setter applies these limits through Validate.
    /// The constructors, Read and Randomize assign the backing field directly, so their values do
    /// not pass through it.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits MaxStepRuntimeSecOverrideLimits = new(0, 0, 300);
    /// <summary>
    /// Parameters built from two numbers give a low and high bound, such as 100 and 1000 for
    /// Height. Parameters built from an array list the candidate values, and repeats make a value
    /// more common if entries are drawn evenly; BandwidthThrottleSettingsId, for instance, lists 0
    /// seven times out of ten.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAdditionalConfigurationData = new EnglishStringRandomizeParameter(RandomizeAdditionalConfigurationDataKey, RandomizeStringCase.Mixed, 0, 255);
    /// <summary>
    /// Candidates come from SyntheticUtility.MonitorTypesForAdditionalMonitor cast to long.
    /// Randomize then assigns through the property, so the result also passes the
    /// MonitorTypeBitFlagsAdditionalMonitor mask.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAdditionalMonitorTypeBitFlags = new(RandomizeAdditionalMonitorTypeBitFlagsKey, SyntheticUtility.MonitorTypesForAdditionalMonitor.Select(monitor => (long) monitor).ToArray());
    private static readonly RandomizeParameter RandomizeBandwidthThrottleSettingsId = new(RandomizeBandwidthThrottleSettingsIdKey, [0, 0, 0, 0, 0, 0, 0, 1, 2, 3]);
    private static readonly RandomizeParameter RandomizeCaptureSnapshotFilmStripFreq = new(RandomizeCaptureSnapshotFilmStripFreqKey, [0, 0, 0, 0, 0, 0, 0, 250, 500, 1000]);
    private static readonly RandomizeParameter RandomizeDnsQueryAttempts = new(RandomizeDnsQueryAttemptsKey, 1, 3);
    private static readonly RandomizeParameter RandomizeDnsQueryTimeout = new(RandomizeDnsQueryTimeoutKey, 500, 1500);
    private static readonly RandomizeParameter RandomizeDscpValue = new(RandomizeDscpValueKey, 0, 56);
    private static readonly RandomizeParameter RandomizeEcnValue = new(RandomizeEcnValueKey, 0, 3);
    private static readonly RandomizeParameter RandomizeHasDnsQueryAttempts = new BooleanRandomizeParameter(RandomizeHasDnsQueryAttemptsKey);
    private static readonly RandomizeParameter RandomizeHasDnsQueryTimeout = new BooleanRandomizeParameter(RandomizeHasDnsQueryTimeoutKey);
    private static readonly RandomizeParameter RandomizeHasDscpValue = new BooleanRandomizeParameter(RandomizeHasDscpValueKey);
    private static readonly RandomizeParameter RandomizeHasEcnValue = new BooleanRandomizeParameter(RandomizeHasEcnValueKey);
    private static readonly RandomizeParameter RandomizeHeight = new(RandomizeHeightKey, 100, 1000);
    private static readonly RandomizeParameter RandomizeHttpSettingsId = new(RandomizeHttpSettingsIdKey, 0, 4);
    private static readonly RandomizeParameter RandomizeId = new(RandomizeIdKey, 1, 50);
    private static readonly RandomizeParameter RandomizeIsSelfZonePatternInRegexFormat = new(RandomizeIsSelfZonePatternInRegexFormatKey, [1, 1, 0, 0, 0]);
    private static readonly RandomizeParameter RandomizeLastHopProbeCount = new(RandomizeLastHopProbeCountKey, 1, 20);
    private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride = new(RandomizeMaxStepRuntimeSecOverrideKey, [0, 0, 0, 0, 0, 0, 5, 10, 15, 20, 30, 60, 90, 120]);
    private static readonly RandomizeParameter RandomizePingsPerHop = new(RandomizePingsPerHopKey, 1, 10);
    private static readonly RandomizeParameter RandomizeObjectId = new(RandomizeObjectIdKey, 100, 999);
    /// <summary>
    /// Candidates are 0 plus four enum members cast to int. Randomize draws one with RandomByte and
    /// casts it back to AvailableObjectType.
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectTypeId = new(RandomizeObjectTypeIdKey, [0, (int) AvailableObjectType.TestFolderInProduct, (int) AvailableObjectType.TopLevelProduct, (int) AvailableObjectType.TopLevelTestFolder, (int) AvailableObjectType.ProductAndTest]);
    private static readonly RandomizeParameter RandomizePlaybackTime = new RandomizeParameter(RandomizePlaybackTimeKey, 0, 60);
    private static readonly RandomizeParameter RandomizeSelfZonePattern = new EnglishStringRandomizeParameter(RandomizeSelfZonePatternKey, RandomizeStringCase.Upper, 16, 32);
    private static readonly RandomizeParameter RandomizeSelfZoneRegexFlags = new(RandomizeSelfZoneRegexFlagsKey, 0, 3);
    private static readonly RandomizeParameter RandomizeTestBitFlags = new(RandomizeTestBitFlagsKey, [0, 0, 0, 0, 1, 1, 2, 3]);
    private static readonly RandomizeParameter RandomizeThresholdForContinuousFailingHops = new(RandomizeThresholdForContinuousFailingHopsKey, 1, 20);
    private static readonly RandomizeParameter RandomizeWaitForNoRequestOverride = new(RandomizeWaitForNoRequestOverrideKey, [0, 0, 0, 0, 0, 0, 500, 1000, 2000, 3000, 4000, 5000]);
    private static readonly RandomizeParameter RandomizeWidth = new(RandomizeWidthKey, 100, 1200);
    /// <summary>
    /// With 7 as its only entry, Randomize produces version 7 unless the caller's parameters supply
    /// something else under RandomizeVersionKey.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, [7]);
    /// <summary>
    /// The nullable fields keep "not set" apart from 0. For example, a null _ecnValue makes
    /// IpEcnValue null and is serialized and compared as null.
    /// </summary>
    private string _additionalConfigurationData;
    private long _additionalMonitorTypeBitFlags;
    private int? _bandwidthThrottleSettingsId;
    private short _captureSnapshotFilmStripFreq;
    private int _id;
    private bool _isSelfZonePatternInRegexFormat;
    private short _height;
    private byte? _dscpValue;
    private byte? _ecnValue;
    private byte _lastHopProbeCount;
    private byte _pingsPerHop;
    private byte _thresholdForContinuousFailingHops;
    private short _maxStepRuntimeSecOverride;
    private long _objectId;
    private AvailableObjectType _objectTypeId;
    private string _selfZonePattern;
    private int? _selfZoneRegexFlags;
    private long _testBitFlags;
    private short _waitForNoRequestOverride;
    private short _width;

    /// <summary>
    /// Leaves every field at its default, including 0 for the hop and ping counts rather than the
    /// Default constants. IsDataValid stays false until Id is set above 0.
    /// </summary>
    public FeederAssociatedAdvancedSettings()
    {
    }

    public FeederAssociatedAdvancedSettings(int id)
    {
        _id = id;
    }

    /// <summary>
    /// Copies a stored record, replacing null values with 0 or the Default constants. The self-zone
    /// fields are left at their defaults here; AssignRegexAssociation sets them from a
    /// RegexAssociation. The base constructor gets no data, so Version keeps whatever the base
    /// default is.
    /// </summary>
    public FeederAssociatedAdvancedSettings(AssociatedAdvancedSettings data)
    {
        AdditionalConfigurationData = data.AdditionalConfigurationData;
        // Assigned through the property, so a null becomes 0 and any bits outside
        // SyntheticUtility.MonitorTypeBitFlagsAdditionalMonitor are dropped.
        AdditionalMonitorTypeBitFlags = data.AdditionalMonitorTypeBitFlags ?? 0;
        _bandwidthThrottleSettingsId = data.BandwidthThrottleSettingsId;
        _captureSnapshotFilmStripFreq = data.CaptureSnapshotFilmStripFreq ?? 0;
        DnsQueryAttempts = data.DnsQueryAttempts;
        DnsQueryTimeout = data.DnsQueryTimeout;
        _dscpValue = data.DscpValue;
        _ecnValue = data.EcnValue;
        _height = data.Height ?? 0;
        HttpSettingsId = data.HttpSettingsId;
        _id = data.Id;
        _lastHopProbeCount = data.LastHopProbeCount ?? DefaultLastHopProbeCount;
        _maxStepRuntimeSecOverride = data.MaxStepRuntimeSecOverride ?? 0;
        _pingsPerHop = data.PingsPerHop ?? DefaultPingsPerHop;
        PlaybackTime = data.PlaybackTime;
        _objectId = data.ObjectId;
        // Plain cast with no range check, so a number with no matching AvailableObjectType member
        // is kept as that raw number.
        _objectTypeId = (AvailableObjectType) data.ObjectTypeId;
        _testBitFlags = data.TestBitFlags ?? default;
        _thresholdForContinuousFailingHops = data.ThresholdForContinuousFailingHops ?? DefaultThresholdForContinuousFailingHops;
        _waitForNoRequestOverride = data.WaitForNoRequestOverride ?? 0;
        _width = data.Width ?? 0;
    }

    /// <summary>
    /// Copies stored values as they are, including the self-zone fields, without rerunning the
    /// setter mask, Validate or SetMember. Clone uses this constructor. The strings are shared
    /// references, which is harmless because .NET strings are immutable.
    /// </summary>
    public FeederAssociatedAdvancedSettings(FeederAssociatedAdvancedSettings other) : base(other)
    {
        _additionalConfigurationData = other._additionalConfigurationData;
        _additionalMonitorTypeBitFlags = other._additionalMonitorTypeBitFlags;
        _bandwidthThrottleSettingsId = other._bandwidthThrottleSettingsId;
        _captureSnapshotFilmStripFreq = other._captureSnapshotFilmStripFreq;
        DnsQueryAttempts = other.DnsQueryAttempts;
        DnsQueryTimeout = other.DnsQueryTimeout;
        _dscpValue = other._dscpValue;
        _ecnValue = other._ecnValue;
        _height = other._height;
        HttpSettingsId = other.HttpSettingsId;
        _id = other._id;
        _isSelfZonePatternInRegexFormat = other._isSelfZonePatternInRegexFormat;
        _lastHopProbeCount = other._lastHopProbeCount;
        _maxStepRuntimeSecOverride = other._maxStepRuntimeSecOverride;
        _pingsPerHop = other._pingsPerHop;
        PlaybackTime = other.PlaybackTime;
        _objectId = other._objectId;
        _objectTypeId = other._objectTypeId;
        _selfZonePattern = other._selfZonePattern;
        _selfZoneRegexFlags = other._selfZoneRegexFlags;
        _testBitFlags = other._testBitFlags;
        _thresholdForContinuousFailingHops = other._thresholdForContinuousFailingHops;
        _waitForNoRequestOverride = other._waitForNoRequestOverride;
        _width = other._width;
    }

    [DataMember]
    public int Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }

    [DataMember]
    public string AdditionalConfigurationData
    {
        get
        {
            return _additionalConfigurationData;
        }
        set
        {
            _additionalConfigurationData = value;
        }
    }

    [DataMember]
    public long AdditionalMonitorTypeBitFlags
    {
        get
        {
            return _additionalMonitorTypeBitFlags;
        }
        set
        {
            // Reading the property back can differ from what was assigned. A value whose bits are
            // not all in MonitorTypeBitFlagsAdditionalMonitor returns only the bits that survive
            // the AND. Read assigns the field directly, so values loaded from JSON are not masked.
            _additionalMonitorTypeBitFlags = value & SyntheticUtility.MonitorTypeBitFlagsAdditionalMonitor;
        }
    }

    [DataMember]
    public int? BandwidthThrottleSettingsId
    {
        get
        {
            return _bandwidthThrottleSettingsId;
        }
        set
        {
            _bandwidthThrottleSettingsId = value;
        }
    }

    [DataMember]
    public short CaptureSnapshotFilmStripFreq
    {
        get
        {
            return _captureSnapshotFilmStripFreq;
        }
        set
        {
            _captureSnapshotFilmStripFreq = value;
        }
    }

    [DataMember]
    public byte? DnsQueryAttempts { get; set; }

    [DataMember]
    public short? DnsQueryTimeout { get; set; }

    [DataMember]
    public byte? DscpValue
    {
        get
        {
            return _dscpValue;
        }
        set
        {
            _dscpValue = value;
        }
    }

    [DataMember]
    public byte? EcnValue
    {
        get
        {
            return _ecnValue;
        }
        set
        {
            _ecnValue = value;
        }
    }

    /// <summary>
    /// Casts the stored byte to AvailableIpEcn and keeps null as null. It has no DataMember and is
    /// not written by Write, so it is derived each time from _ecnValue.
    /// </summary>
    public AvailableIpEcn? IpEcnValue => _ecnValue is { } ipECN ? (AvailableIpEcn) ipECN : null;

    [DataMember]
    public short Height
    {
        get
        {
            return _height;
        }
        set
        {
            _height = value;
        }
    }

    [DataMember]
    public byte HttpSettingsId { get; set; }

    [DataMember]
    public byte LastHopProbeCount
    {
        get
        {
            return _lastHopProbeCount;
        }
        set
        {
            _lastHopProbeCount = value;
        }
    }

    [DataMember]
    public byte PingsPerHop
    {
        get
        {
            return _pingsPerHop;
        }
        set
        {
            _pingsPerHop = value;
        }
    }

    [DataMember]
    public short MaxStepRuntimeSecOverride
    {
        get
        {
            return _maxStepRuntimeSecOverride;
        }
        set
        {
            // Every assignment through this property is passed to
            // MaxStepRuntimeSecOverrideLimits.Validate, and the stored value is whatever Validate
            // returns.
            _maxStepRuntimeSecOverride = MaxStepRuntimeSecOverrideLimits.Validate(value);
        }
    }

    /// <summary>
    /// Forwards to AdditionalMonitorTypeBitFlags, so the same mask applies. It carries no
    /// DataMember, so the value is serialized only once.
    /// </summary>
    public long MonitorTypeBitFlags
    {
        get
        {
            return AdditionalMonitorTypeBitFlags;
        }
        set
        {
            AdditionalMonitorTypeBitFlags = value;
        }
    }

    [DataMember]
    public long ObjectId
    {
        get
        {
            return _objectId;
        }
        set
        {
            _objectId = value;
        }
    }

    [DataMember]
    public AvailableObjectType ObjectTypeId
    {
        get
        {
            return _objectTypeId;
        }
        set
        {
            _objectTypeId = value;
        }
    }

    [DataMember]
    public byte? PlaybackTime { get; set; }

    [DataMember]
    public long TestBitFlags
    {
        get
        {
            return _testBitFlags;
        }
        set
        {
            _testBitFlags = value;
        }
    }

    [DataMember]
    public byte ThresholdForContinuousFailingHops
    {
        get
        {
            return _thresholdForContinuousFailingHops;
        }
        set
        {
            _thresholdForContinuousFailingHops = value;
        }
    }

    [DataMember]
    public short WaitForNoRequestOverride
    {
        get
        {
            return _waitForNoRequestOverride;
        }
        set
        {
            _waitForNoRequestOverride = value;
        }
    }

    [DataMember]
    public short Width
    {
        get
        {
            return _width;
        }
        set
        {
            _width = value;
        }
    }

    [DataMember]
    public bool IsSelfZonePatternInRegexFormat
    {
        get
        {
            return _isSelfZonePatternInRegexFormat;
        }
        set
        {
            _isSelfZonePatternInRegexFormat = value;
        }
    }

    [DataMember]
    public string SelfZonePattern
    {
        get
        {
            return _selfZonePattern;
        }
        set
        {
            // Goes through ConfigParameter.SetMember with 1024 and the randomize key as arguments.
            // Read, the copy constructor and the constructors write _selfZonePattern directly, so
            // only this setter applies that handling; Randomize and AssignRegexAssociation both
            // use it.
            ConfigParameter.SetMember(ref _selfZonePattern, value, 1024, RandomizeSelfZonePatternKey);
        }
    }

    [DataMember]
    public int? SelfZoneRegexFlags
    {
        get
        {
            return _selfZoneRegexFlags;
        }
        set
        {
            _selfZoneRegexFlags = value;
        }
    }

    /// <summary>
    /// Gives the base versioned-data logic the value 7, which is CurrentVersionValue.
    /// </summary>
    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// Boxes _id, so the key matches Id and follows any later change to it.
    /// </summary>
    public object Key => _id;

    /// <summary>
    /// Casts the enum to byte and uses the numeric overload, so the enum values are read as 1-based
    /// flag numbers.
    /// </summary>
    public bool HasTestFlag(AvailableTestFlag flag)
    {
        return HasTestFlag((byte) flag);
    }

    /// <summary>
    /// Flag numbers are 1-based: flag n tests bit n-1. Example: flag 3 gives the mask 1L &lt;&lt; 2
    /// = 4, and with _testBitFlags = 6 (binary 110) the AND is 4, so the result is true. Flag 0
    /// always returns false before any shift takes place.
    /// </summary>
    public bool HasTestFlag(byte flag)
    {
        return flag > 0 && (_testBitFlags & 1L << (flag - 1)) > 0;
    }

    /// <summary>
    /// Hands the caller's parameters to RandomizeUtility together with this class's current version
    /// and the key of its version parameter.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Only the id is checked; every other field, including ObjectId and ObjectTypeId, can hold any
    /// value and still pass.
    /// </summary>
    public bool IsDataValid()
    {
        return _id > 0;
    }

    public object Clone()
    {
        return new FeederAssociatedAdvancedSettings(this);
    }

    /// <summary>
    /// The base entries are written first, then this class's entries, all into the same dictionary,
    /// so the keys must not clash with the base class's keys. ObjectTypeId is written as long but
    /// Read takes it back with GetByte, so only enum values that fit in a byte round-trip
    /// unchanged.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
        base.Write(writer);
        new JsonSerializationBuilder(writer)
            .AddEntry(JsonKeyAdditionalConfigurationData, _additionalConfigurationData)
            .AddEntry(JsonKeyAdditionalMonitorTypeBitFlags, _additionalMonitorTypeBitFlags)
            .AddEntry(JsonKeyBandwidthThrottleSettingsId, _bandwidthThrottleSettingsId)
            .AddEntry(JsonKeyCaptureSnapshotFilmStripFreq, _captureSnapshotFilmStripFreq)
            .AddEntry(JsonKeyDnsQueryAttempts, DnsQueryAttempts)
            .AddEntry(JsonKeyDnsQueryTimeout, DnsQueryTimeout)
            .AddEntry(JsonKeyDscpValue, _dscpValue)
            .AddEntry(JsonKeyEcnValue, _ecnValue)
            .AddEntry(JsonKeyHeight, _height)
            .AddEntry(JsonKeyHttpSettings, HttpSettingsId)
            .AddEntry(JsonKeyId, _id)
            .AddEntry(JsonKeyLastHopProbeCount, _lastHopProbeCount)
            .AddEntry(JsonKeyIsSelfZonePatternInRegexFormat, _isSelfZonePatternInRegexFormat)
            .AddEntry(JsonKeyMaxStepRuntimeSecOverride, _maxStepRuntimeSecOverride)
            .AddEntry(JsonKeyPingsPerHop, _pingsPerHop)
            .AddEntry(JsonKeyPlaybackTime, PlaybackTime)
            .AddEntry(JsonKeyObjectId, _objectId)
            .AddEntry(JsonKeyObjectTypeId, (long) _objectTypeId)
            .AddEntry(JsonKeySelfZonePattern, _selfZonePattern)
            .AddEntry(JsonKeySelfZoneRegexFlags, _selfZoneRegexFlags)
            .AddEntry(JsonKeyTestBitFlags, _testBitFlags)
            .AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops)
            .AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride)
            .AddEntry(JsonKeyWidth, _width);
    }

    /// <summary>
    /// Mirrors Write: base.Read runs first, then each field is loaded from the same key it was
    /// written under. Assignments go straight to the fields and auto-properties, bypassing the
    /// AdditionalMonitorTypeBitFlags mask, MaxStepRuntimeSecOverride validation and
    /// SelfZonePattern's SetMember.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
        base.Read(reader);
        var deserializer = new JsonDeserializer(reader);
        _additionalConfigurationData = deserializer.GetString(JsonKeyAdditionalConfigurationData);
        _additionalMonitorTypeBitFlags = deserializer.GetLong(JsonKeyAdditionalMonitorTypeBitFlags);
        _bandwidthThrottleSettingsId = deserializer.GetIntNullable(JsonKeyBandwidthThrottleSettingsId);
        _captureSnapshotFilmStripFreq = deserializer.GetShort(JsonKeyCaptureSnapshotFilmStripFreq);
        DnsQueryAttempts = deserializer.GetByteNullable(JsonKeyDnsQueryAttempts);
        DnsQueryTimeout = deserializer.GetShortNullable(JsonKeyDnsQueryTimeout);
        _dscpValue = deserializer.GetByteNullable(JsonKeyDscpValue);
        _ecnValue = deserializer.GetByteNullable(JsonKeyEcnValue);
        _height = deserializer.GetShort(JsonKeyHeight);
        HttpSettingsId = deserializer.GetByte(JsonKeyHttpSettings);
        _id = deserializer.GetInt(JsonKeyId);
        _isSelfZonePatternInRegexFormat = deserializer.GetBool(JsonKeyIsSelfZonePatternInRegexFormat);
        _lastHopProbeCount = deserializer.GetByte(JsonKeyLastHopProbeCount);
        _maxStepRuntimeSecOverride = deserializer.GetShort(JsonKeyMaxStepRuntimeSecOverride);
        _pingsPerHop = deserializer.GetByte(JsonKeyPingsPerHop);
        PlaybackTime = deserializer.GetByteNullable(JsonKeyPlaybackTime);
        _objectId = deserializer.GetLong(JsonKeyObjectId);
        _objectTypeId = (AvailableObjectType) deserializer.GetByte(JsonKeyObjectTypeId);
        _selfZonePattern = deserializer.GetString(JsonKeySelfZonePattern);
        _selfZoneRegexFlags = deserializer.GetIntNullable(JsonKeySelfZoneRegexFlags);
        _testBitFlags = deserializer.GetLong(JsonKeyTestBitFlags);
        _thresholdForContinuousFailingHops = deserializer.GetByte(JsonKeyThresholdForContinuousFailingHops);
        _waitForNoRequestOverride = deserializer.GetShort(JsonKeyWaitForNoRequestOverride);
        _width = deserializer.GetShort(JsonKeyWidth);
    }

    /// <summary>
    /// The base state is written to the stream before the BSON form of this object.
    /// Read(BinaryReader) must consume the two parts in the same order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        JsonObject.WriteBson(this, writer, true, 4);
    }

    /// <summary>
    /// Reads the base part first, then the BSON part, matching the order used by
    /// Write(BinaryWriter).
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        JsonObject.ReadBson(this, reader, true);
    }

    /// <summary>
    /// Builds a two-column key/value HTML table. A null self-zone pattern is shown as a
    /// non-breaking space so the cell is not empty. Monitor type flags and regex flags are rendered
    /// as flag names rather than numbers.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
        var writer = new HtmlWriter()
            .TableKeyValueRecord("Additional-Configuration-Data", _additionalConfigurationData)
            .TableKeyValueRecord("Additional-Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_additionalMonitorTypeBitFlags))
            .TableKeyValueRecord("Bandwidth-Throttle-Settings-Id", _bandwidthThrottleSettingsId)
            .TableKeyValueRecord("Capture-Snapshot-FilmStrip-Freq", _captureSnapshotFilmStripFreq)
            .TableKeyValueRecord("DNS-Query-Attempts", DnsQueryAttempts)
            .TableKeyValueRecord("DNS-Query-Timeout", DnsQueryTimeout)
            .TableKeyValueRecord("DSCP-Value", _dscpValue)
            .TableKeyValueRecord("ECN-Value", _ecnValue)
            .TableKeyValueRecord("Height", _height)
            .TableKeyValueRecord("Http-Settings", (AvailableHttpTestSettings) HttpSettingsId)
            .TableKeyValueRecord("Id", _id)
            .TableKeyValueRecord("Last-Hop-Probe-Count", _lastHopProbeCount)
            .TableKeyValueRecord("Max-Step-Runtime-Sec-Override", _maxStepRuntimeSecOverride)
            .TableKeyValueRecord("Pings-Per-Hop", _pingsPerHop)
            .TableKeyValueRecord("Playback-Time", PlaybackTime)
            .TableKeyValueRecord("Object-Id", _objectId)
            .TableKeyValueRecord("ObjectType-Id", _objectTypeId)
            .TableKeyValueRecord("Self-Zone-Pattern", _selfZonePattern ?? "&nbsp;")
            .TableKeyValueRecord("Threshold-For-Continuous-Failing-Hops", _thresholdForContinuousFailingHops)
            .TableKeyValueRecord("Is-Self-Zone-Pattern-In-Regex-Format", _isSelfZonePatternInRegexFormat.ToString());
        // The regex flags row appears only when a value is set, so the row count changes between
        // objects.
        if (_selfZoneRegexFlags.HasValue)
        {
            writer.TableKeyValueRecord("Self-Zone-Regex-Flags", EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(_selfZoneRegexFlags.Value, false));
        }

        // Filters the stored flags through SyntheticNodeTest using the client and product found
        // for this object; either lookup may be null. Each stored flag missing from the adjusted
        // set gets a "*" suffix. Example: _testBitFlags = 3 (flags 1 and 2) with an adjusted value
        // of 1 marks flag 2 with "*".
        var adjustedTestBitFlags = SyntheticNodeTest.AdjustTestBitFlagsViaClientAndProductFeatures(GetFeederClient(), GetFeederProduct()?.Id, _testBitFlags);
        var testFlags = EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_testBitFlags,
            false,
            false,
            ", ",
            flag => flag + (SyntheticNodeTest.HasTestFlag(adjustedTestBitFlags, flag)
                ? string.Empty
                : "*"));
        // The footnote is added only when some stored flag was removed. With 3 stored and 1
        // adjusted, 3 & 1 = 1, which differs from 3, so the note appears; with nothing removed,
        // _testBitFlags equals its AND with the adjusted value and nothing is added.
        writer
            .TableKeyValueRecord("Test-BitFlags",
                testFlags
                + (_testBitFlags == (_testBitFlags & adjustedTestBitFlags)
                    ? string.Empty
                    : "<br/><br/>* disabled during test run"))
            .TableKeyValueRecord("Version", Version)
            .TableKeyValueRecord("Wait-For-No-Request-Override", _waitForNoRequestOverride)
            .TableKeyValueRecord("Width", _width);
        return writer.ToString();
    }

    /// <summary>
    /// Opens a table and writes one header row. GetMonitorContentPivoted writes one data row per
    /// object, and cells are matched to headers only by position. A column added, removed or moved
    /// in one method must change the same way in the other.
    /// </summary>
    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
        return new HtmlWriter()
            .Table()
            .Tr()
            .Th("Additional-Configuration-Data")
            .Th("Additional-MonitorType-BitFlags")
            .Th("Bandwidth-Throttle-Settings-Id")
            .Th("Capture-Snapshot-FilmStrip-Freq")
            .Th("DNS-Query-Attempts")
            .Th("DNS-Query-Timeout")
            .Th("DSCP-Value")
            .Th("ECN-Value")
            .Th("Height")
            .Th("Http-Settings")
            .Th("Id")
            .Th("Last-Hop-Probe-Count")
            .Th("Number-Of-Iterations")
            .Th("Max-Step-Runtime-Sec-Override")
            .Th("Playback-Time")
            .Th("Object-Id")
            .Th("ObjectType-Id")
            .Th("Self-Zone-Pattern")
            .Th("Is-Self-Zone-Pattern-In-Regex-Format")
            .Th("Self-Zone-Regex-Flags")
            .Th("Test-BitFlags")
            .Th("Threshold-For-Continuous-Failing-Hops")
            .Th("Wait-For-No-Request-Override")
            .Th("Width")
            .TrEnd()
            .ToString();
    }

    /// <summary>
    /// Writes one row in the column order of GetMonitorContentPivoted. Unlike GetMonitorContent,
    /// test flags are rendered straight from _testBitFlags with no client or product adjustment,
    /// and a missing regex flags value becomes a non-breaking space.
    /// </summary>
    public string GetMonitorContentPivoted(MonitorFormat format)
    {
        return new HtmlWriter()
            .Tr()
            .Td(_additionalConfigurationData)
            .Td(_additionalMonitorTypeBitFlags)
            .Td(_bandwidthThrottleSettingsId)
            .Td(_captureSnapshotFilmStripFreq)
            .Td(DnsQueryAttempts)
            .Td(DnsQueryTimeout)
            .Td(_dscpValue)
            .Td(_ecnValue)
            .Td(_height)
            .Td((AvailableHttpTestSettings) HttpSettingsId)
            .Td(_id)
            .Td(_lastHopProbeCount)
            .Td(_maxStepRuntimeSecOverride)
            .Td(_pingsPerHop)
            .Td(PlaybackTime)
            .Td(_objectId)
            .Td(_objectTypeId)
            .Td(_selfZonePattern ?? "&nbsp;")
            .Td(_isSelfZonePatternInRegexFormat.ToString())
            .Td(_selfZoneRegexFlags.HasValue
                ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>(_selfZoneRegexFlags.Value, false)
                : "&nbsp;")
            .Td(EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_testBitFlags))
            .Td(_thresholdForContinuousFailingHops)
            .Td(_waitForNoRequestOverride)
            .Td(_width)
            .TrEnd()
            .ToString();
    }

    /// <summary>
    /// Starts with base.Equals, then compares every field and auto-property of this class.
    /// SelfZonePattern is compared ignoring case, so "ABC" and "abc" are equal, while
    /// AdditionalConfigurationData uses the default case-sensitive ordinal comparison.
    /// </summary>
    public bool Equals(FeederAssociatedAdvancedSettings o)
    {
        return base.Equals(o)
               && string.Equals(_additionalConfigurationData, o._additionalConfigurationData)
               && _additionalMonitorTypeBitFlags.Equals(o._additionalMonitorTypeBitFlags)
               && ObjectUtility.Equals(_bandwidthThrottleSettingsId, o._bandwidthThrottleSettingsId)
               && _captureSnapshotFilmStripFreq.Equals(o._captureSnapshotFilmStripFreq)
               && ObjectUtility.Equals(DnsQueryAttempts, o.DnsQueryAttempts)
               && ObjectUtility.Equals(DnsQueryTimeout, o.DnsQueryTimeout)
               && _dscpValue.Equals(o._dscpValue)
               && _ecnValue.Equals(o._ecnValue)
               && _height.Equals(o._height)
               && HttpSettingsId.Equals(o.HttpSettingsId)
               && _id.Equals(o._id)
               && _isSelfZonePatternInRegexFormat.Equals(o._isSelfZonePatternInRegexFormat)
               && _lastHopProbeCount.Equals(o._lastHopProbeCount)
               && _maxStepRuntimeSecOverride.Equals(o._maxStepRuntimeSecOverride)
               && PlaybackTime.Equals(o.PlaybackTime)
               && _pingsPerHop.Equals(o._pingsPerHop)
               && _objectId.Equals(o._objectId)
               && _objectTypeId.Equals(o._objectTypeId)
               && string.Equals(_selfZonePattern, o._selfZonePattern, StringComparison.OrdinalIgnoreCase)
               && ObjectUtility.Equals(_selfZoneRegexFlags, o._selfZoneRegexFlags)
               && _testBitFlags.Equals(o._testBitFlags)
               && _thresholdForContinuousFailingHops.Equals(o._thresholdForContinuousFailingHops)
               && _waitForNoRequestOverride.Equals(o._waitForNoRequestOverride)
               && _width.Equals(o._width);
    }

    /// <summary>
    /// Version is drawn first because later branches depend on it. Tracing version 7: flags are
    /// drawn as long; DSCP is set only if HasDscpValue comes up true; ECN is always set;
    /// HttpSettingsId, both DNS values (each behind its own boolean) and PlaybackTime are drawn.
    /// Tracing version 4: DSCP is always set, ECN depends on its boolean, HttpSettingsId is drawn,
    /// and the DNS values and PlaybackTime stay null.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> p)
    {
        Version = RandomizeUtility.RandomByte(p, RandomizeVersion);
        var version = Version;
        _additionalConfigurationData = RandomizeUtility.RandomString(p, RandomizeAdditionalConfigurationData);
        // From version 2 on the flags are drawn as long; version 1 draws an int from the same
        // parameter. Both paths go through the property mask.
        if (version > 1)
        {
            AdditionalMonitorTypeBitFlags = RandomizeUtility.RandomLong(p, RandomizeAdditionalMonitorTypeBitFlags);
        }
        else
        {
            AdditionalMonitorTypeBitFlags = RandomizeUtility.RandomInt(p, RandomizeAdditionalMonitorTypeBitFlags);
        }

        _bandwidthThrottleSettingsId = RandomizeUtility.RandomInt(p, RandomizeBandwidthThrottleSettingsId);
        _captureSnapshotFilmStripFreq = RandomizeUtility.RandomShort(p, RandomizeCaptureSnapshotFilmStripFreq);
        // The optional values are cleared first, so any branch skipped for the drawn version
        // leaves null rather than a value from an earlier call on the same instance.
        _ecnValue = null;
        _dscpValue = null;
        DnsQueryAttempts = null;
        DnsQueryTimeout = null;
        // Below version 5 DSCP is always set. From version 5 on, it is set only when HasDscpValue
        // comes up true.
        if (version < 5 || RandomizeUtility.RandomBoolean(p, RandomizeHasDscpValue))
        {
            _dscpValue = RandomizeUtility.RandomByte(p, RandomizeDscpValue);
        }

        // From version 5 on ECN is always set. Below that it depends on the HasEcnValue boolean.
        if (version > 4 || RandomizeUtility.RandomBoolean(p, RandomizeHasEcnValue))
        {
            _ecnValue = RandomizeUtility.RandomByte(p, RandomizeEcnValue);
        }


        _height = RandomizeUtility.RandomShort(p, RandomizeHeight);
        _id = RandomizeUtility.RandomInt(p, RandomizeId);
        _isSelfZonePatternInRegexFormat = RandomizeUtility.RandomBoolean(p, RandomizeIsSelfZonePatternInRegexFormat);
        _lastHopProbeCount = RandomizeUtility.RandomByte(p, RandomizeLastHopProbeCount);
        _maxStepRuntimeSecOverride = RandomizeUtility.RandomShort(p, RandomizeMaxStepRuntimeSecOverride);
        _pingsPerHop = RandomizeUtility.RandomByte(p, RandomizePingsPerHop);
        _objectId = RandomizeUtility.RandomLong(p, RandomizeObjectId);
        _objectTypeId = (AvailableObjectType) RandomizeUtility.RandomByte(p, RandomizeObjectTypeId);
        PlaybackTime = null;
        // The draw goes through RandomByte within the 0..3 range and is then widened to int, so
        // this field is never null after Randomize.
        _selfZoneRegexFlags = (int) RandomizeUtility.RandomByte(p, RandomizeSelfZoneRegexFlags);
        // Assigned through the property so SetMember handles the random string, which is 16 to 32
        // upper-case characters.
        SelfZonePattern = RandomizeUtility.RandomString(p, RandomizeSelfZonePattern);
        _testBitFlags = RandomizeUtility.RandomLong(p, RandomizeTestBitFlags);
        _thresholdForContinuousFailingHops = RandomizeUtility.RandomByte(p, RandomizeThresholdForContinuousFailingHops);
        _waitForNoRequestOverride = RandomizeUtility.RandomShort(p, RandomizeWaitForNoRequestOverride);
        _width = RandomizeUtility.RandomShort(p, RandomizeWidth);
        // Reset to 0 so that versions 3 and below always carry 0. Versions above 3 overwrite it
        // with a draw from 0..4.
        HttpSettingsId = 0;
        if (version > 3)
        {
            HttpSettingsId = RandomizeUtility.RandomByte(p, RandomizeHttpSettingsId);
            if (version > 5)
            {
                if (RandomizeUtility.RandomBoolean(p, RandomizeHasDnsQueryAttempts))
                {
                    DnsQueryAttempts = RandomizeUtility.RandomByte(p, RandomizeDnsQueryAttempts);
                }

                if (RandomizeUtility.RandomBoolean(p, RandomizeHasDnsQueryTimeout))
                {
                    DnsQueryTimeout = RandomizeUtility.RandomShort(p, RandomizeDnsQueryTimeout);
                }

                if (version > 6)
                {
                    PlaybackTime = RandomizeUtility.RandomByte(p, RandomizePlaybackTime);
                }
            }
        }
    }

    /// <summary>
    /// A null association is ignored, and the three self-zone values keep their current contents.
    /// Otherwise the pattern goes through the SelfZonePattern setter, while the regex flag and
    /// format values are stored directly.
    /// </summary>
    public void AssignRegexAssociation(RegexAssociation regexAssociation)
    {
        if (regexAssociation != null)
        {
            _isSelfZonePatternInRegexFormat = regexAssociation.IsRegex;
            _selfZoneRegexFlags = regexAssociation.RegexFlags;
            SelfZonePattern = regexAssociation.RegexPattern;
        }
    }

    /// <summary>
    /// Finds the division through the product job when the object is a ProductAndTest, otherwise
    /// through the test folder job, casting _objectId to int for the lookup. A null singleton or
    /// missing entry at any step yields null. A client is returned only when the division's
    /// IsParentClient is true, and the division's ObjectId is then used as the client index.
    /// </summary>
    protected FeederClient GetFeederClient()
    {
        FeederClient feederClient = null;
        int? divisionId = null;
        if (_objectTypeId == AvailableObjectType.ProductAndTest)
        {
            divisionId = FeederProductJob.Instance?[(int) _objectId]?.DivisionId;
        }
        else
        {
            divisionId = FeederTestFolderJob.Instance?[(int) _objectId]?.DivisionId;
        }

        if (divisionId.HasValue)
        {
            var feederDivision = FeederDivisionJob.Instance?[divisionId.Value];
            feederClient = feederDivision?.IsParentClient == true ? FeederClientJob.Instance?[(int) feederDivision.ObjectId] : null;
        }

        return feederClient;
    }

    /// <summary>
    /// For ProductAndTest the object id is itself the product id. For any other type, the product
    /// id comes from the test folder entry. If no id is found, or the product job has no instance,
    /// the result is null.
    /// </summary>
    protected FeederProduct GetFeederProduct()
    {
        int? productId = _objectTypeId == AvailableObjectType.ProductAndTest
            ? (int) _objectId
            : FeederTestFolderJob.Instance?[(int) _objectId]?.ProductId;
        return productId.HasValue ? FeederProductJob.Instance?[productId.Value] : null;
    }
}
