/*
 * Holds the advanced settings attached to one object, identified by ObjectId and ObjectTypeId, and
 * moves them between an EF entity, JSON dictionaries, a BSON binary stream and HTML monitor
 * tables. Data comes in through the entity constructor, the copy constructor, Read, Randomize or
 * AssignRegexAssociation, and it goes out through Write or the monitor renderers. The short JSON
 * key constants link Write to Read, and the binary path reuses that same dictionary form through
 * BSON. A few property setters mask or validate their values. The constructors, Read and most of
 * Randomize write the backing fields directly, so those checks run only on property assignments.
 * Randomize draws a version first and then decides which fields to fill from it.
 */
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
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

// ReSharper disable once InconsistentNaming
[Serializable]
[DataContract]
public class FeederAssociatedAdvancedSettings : BaseVersionedData, ICloneable, IDataValidator,
    IEquatable<FeederAssociatedAdvancedSettings>, IKey, IRandomize, IMonitorHeaderContentFooterPivoted,
    IAssociatedAdvancedSettings, IAssociatedAdvancedSettingsLight
{
    #region properties

    /// <summary>
    /// The CurrentVersion override returns this value, and it is also the default of the
    /// RandomizeVersion parameter, so a randomized instance claims this version unless the
    /// dictionary passed to it overrides it.
    /// </summary>
    public const byte CurrentVersionValue = 7;
    public const byte DefaultDscpValue = 0;
    /// <summary>
    /// Used by the entity constructor when the entity's LastHopProbeCount is null. The
    /// parameterless constructor leaves the field at 0 instead.
    /// </summary>
    public const byte DefaultLastHopProbeCount = 20;
    /// <summary>
    /// Fallback for a null PingsPerHop in the entity constructor. It does not apply to instances
    /// built any other way.
    /// </summary>
    public const byte DefaultPingsPerHop = 3;
    /// <summary>
    /// Fallback for a null ThresholdForContinuousFailingHops in the entity constructor.
    /// </summary>
    public const byte DefaultThresholdForContinuousFailingHops = 6;

    #region private fields

    private string _additionalConfigurationData;
    /// <summary>
    /// Only bits inside SyntheticUtility.MonitorTypeBitFlagsAdditionalMonitor get here through the
    /// property setter. Read and the copy constructor store values unmasked.
    /// </summary>
    private long _additionalMonitorTypeBitFlags;
    private int? _bandwidthThrottleSettingsId;
    private short _captureSnapshotFilmStripFreq;
    private int _id;
    private bool _isSelfZonePatternInRegexFormat;
    private short _height;
    /// <summary>
    /// Null means no DSCP value is set. Write, Read and Equals keep null distinct from 0.
    /// </summary>
    private byte? _dscpValue;
    /// <summary>
    /// Raw ECN byte. IpEcnValue exposes it as an enum.
    /// </summary>
    private byte? _ecnValue;
    private byte _lastHopProbeCount;
    private byte _pingsPerHop;
    private byte _thresholdForContinuousFailingHops;
    private short _maxStepRuntimeSecOverride;
    private long _objectId;
    /// <summary>
    /// Selects which job GetFeederClient and GetFeederProduct look _objectId up in.
    /// SyntheticProduct is treated specially, and every other value is treated as a test folder.
    /// </summary>
    private AvailableObjectType _objectTypeId;
    private string _selfZonePattern;
    private int? _selfZoneRegexFlags;
    /// <summary>
    /// Test flag bits are numbered from 1, so flag n lives at bit n-1 (see HasTestFlag).
    /// </summary>
    private long _testBitFlags;
    private short _waitForNoRequestOverride;
    private short _width;

    #endregion

    #region DataContract properties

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
            // The AND with the additional-monitor mask silently drops any bit outside the allowed
            // set rather than rejecting the value. MonitorTypeBitFlags and the entity constructor
            // both go through this setter.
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
        get => _dscpValue;
        set => _dscpValue = value;
    }

    [DataMember]
    public byte? EcnValue
    {
        get => _ecnValue;
        set => _ecnValue = value;
    }

    /// <summary>
    /// Converts through int? so that a null byte stays null. A non-null byte is cast without any
    /// range check, so an unnamed enum value can come out of it.
    /// </summary>
    public AvailableIpEcn? IpEcnValue => (AvailableIpEcn?)(int?)_ecnValue;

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
        get => _lastHopProbeCount;
        set => _lastHopProbeCount = value;
    }

    [DataMember]
    public byte PingsPerHop
    {
        get => _pingsPerHop;
        set => _pingsPerHop = value;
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
            // Every assignment through this property passes through
            // MaxStepRuntimeSecOverrideLimits.Validate, which was built with 0, 0 and 300. The
            // entity constructor, Read and Randomize write the field directly and skip that check.
            _maxStepRuntimeSecOverride = MaxStepRuntimeSecOverrideLimits.Validate(value);
        }
    }

    /// <summary>
    /// Alias of AdditionalMonitorTypeBitFlags that exists for the interfaces. It carries no
    /// DataMember, so it adds nothing to the serialized data, and setting it applies the same mask.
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
        get => _thresholdForContinuousFailingHops;
        set => _thresholdForContinuousFailingHops = value;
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
            // The value is stored through ConfigParameter.SetMember with a limit argument of 1024
            // and the randomize key, not written straight to the field. The copy constructor and
            // Read bypass this call.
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

    #endregion

    /// <summary>
    /// Reports CurrentVersionValue to BaseVersionedData. Randomize and the deserializers set the
    /// separate Version property.
    /// </summary>
    public override byte CurrentVersion
    {
        get
        {
            return CurrentVersionValue;
        }
    }

    /// <summary>
    /// The boxed _id is the identity key. IsDataValid treats only a positive value as valid.
    /// </summary>
    public object Key
    {
        get
        {
            return _id;
        }
    }

    #endregion

    #region De/Constructors

    /// <summary>
    /// All fields stay at their type defaults, so LastHopProbeCount, PingsPerHop and the
    /// failing-hop threshold start at 0, not at the Default* constants.
    /// </summary>
    public FeederAssociatedAdvancedSettings()
    {
    }

    public FeederAssociatedAdvancedSettings(int id)
    {
        _id = id;
    }

    /// <summary>
    /// Maps a database entity, replacing each nullable column that is null with 0 or with the
    /// matching Default* constant. For example, a null PingsPerHop becomes 3. The self-zone
    /// pattern, regex flags and regex-format flag are not taken from the entity;
    /// AssignRegexAssociation sets them. The base class is built with its parameterless
    /// constructor.
    /// </summary>
    public FeederAssociatedAdvancedSettings(AssociatedAdvancedSettings data)
    {
        AdditionalConfigurationData = data.AdditionalConfigurationData;
        // Assigned through the property, so the additional-monitor mask applies here, whereas the
        // other fields are stored directly.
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
        // Cast straight from the entity's value without checking that it names a defined
        // AvailableObjectType.
        _objectTypeId = (AvailableObjectType)data.ObjectTypeId;
        _testBitFlags = data.TestBitFlags ?? 0;
        _thresholdForContinuousFailingHops = data.ThresholdForContinuousFailingHops ?? DefaultThresholdForContinuousFailingHops;
        _waitForNoRequestOverride = data.WaitForNoRequestOverride ?? 0;
        _width = data.Width ?? 0;
    }

    /// <summary>
    /// Field-by-field copy that starts with base(other) so the versioned base state is copied too.
    /// Clone depends on this constructor, so any new field must be added here as well as to Write,
    /// Read and Equals.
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

    #endregion

    #region instance methods

    public bool HasTestFlag(AvailableTestFlag flag)
    {
        // Casts the enum to its byte number and defers to the numeric overload.
        return HasTestFlag((byte)flag);
    }

    public bool HasTestFlag(byte flag)
    {
        // Flag numbers start at 1: flag 0 always returns false, and flag n tests bit n-1. Example:
        // flag 3 checks 1L<<2 = 4; with _testBitFlags = 5 (binary 101), 5 & 4 = 4, which is above
        // 0, so the result is true.
        return 0 < flag && 0 < (_testBitFlags & (1L << (flag - 1)));
    }

    #endregion

    #region randomize

    /// <summary>
    /// Limits object applied by the MaxStepRuntimeSecOverride setter. It must be initialised before
    /// any instance uses that setter, which static readonly initialisation guarantees.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits MaxStepRuntimeSecOverrideLimits = new(0, 0, 300);

    private const string ClassName = "FeederAssociatedAdvancedSettings";

    /// <summary>
    /// Every randomize key is the class name plus a member suffix, which lets callers override one
    /// field's parameter by that exact string in the dictionary passed to Randomize.
    /// </summary>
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
    private const string RandomizeVersionKey = ClassName + ".Version";

    /// <summary>
    /// Version parameter, defaulting to CurrentVersionValue. GetVersionParameters is keyed on
    /// RandomizeVersionKey, and Randomize draws from this parameter first.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);

    private static readonly RandomizeParameter RandomizeAdditionalConfigurationData = new EnglishStringRandomizeParameter(
        RandomizeAdditionalConfigurationDataKey, RandomizeStringCase.AnyCaseRandomError, 0,
        255);

    /// <summary>
    /// Candidates are the additional-monitor types converted to long, so a randomized value passes
    /// the setter's mask.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAdditionalMonitorTypeBitFlags = new(
        RandomizeAdditionalMonitorTypeBitFlagsKey,
        SyntheticUtility.MonitorTypesForAdditionalMonitor.Select(monitor => (long)monitor).ToArray());

    private static readonly RandomizeParameter RandomizeBandwidthThrottleSettingsId =
        new(RandomizeBandwidthThrottleSettingsIdKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
    private static readonly RandomizeParameter RandomizeCaptureSnapshotFilmStripFreq =
        new(RandomizeCaptureSnapshotFilmStripFreqKey, 0, 0, 0, 0, 0, 0, 0, 250, 500, 1000);
    private static readonly RandomizeParameter RandomizeDnsQueryAttempts = new(RandomizeDnsQueryAttemptsKey, 1, 3);
    private static readonly RandomizeParameter RandomizeDnsQueryTimeout =
        new(RandomizeDnsQueryTimeoutKey, 500, 1500);
    private static readonly RandomizeParameter RandomizeDscpValue =
        new(RandomizeDscpValueKey, 0, 56);
    private static readonly RandomizeParameter RandomizeEcnValue =
        new(RandomizeEcnValueKey, 0, 3);
    private static readonly RandomizeParameter RandomizeHasDnsQueryAttempts = new BooleanRandomizeParameter(RandomizeHasDnsQueryAttemptsKey);
    private static readonly RandomizeParameter RandomizeHasDnsQueryTimeout = new BooleanRandomizeParameter(RandomizeHasDnsQueryTimeoutKey);
    private static readonly RandomizeParameter RandomizeHasDscpValue = new BooleanRandomizeParameter(RandomizeHasDscpValueKey);
    private static readonly RandomizeParameter RandomizeHasEcnValue = new BooleanRandomizeParameter(RandomizeHasEcnValueKey);
    private static readonly RandomizeParameter RandomizeHeight = new(RandomizeHeightKey, 100, 1000);
    private static readonly RandomizeParameter RandomizeHttpSettingsId = new(RandomizeHttpSettingsIdKey, 0, 4);
    private static readonly RandomizeParameter RandomizeId = new(RandomizeIdKey, 1, 50);
    private static readonly RandomizeParameter RandomizeIsSelfZonePatternInRegexFormat =
        new(RandomizeIsSelfZonePatternInRegexFormatKey, 1, 1, 0, 0, 0);
    private static readonly RandomizeParameter RandomizeLastHopProbeCount =
        new(RandomizeLastHopProbeCountKey, 1, 20);
    private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride =
        new(RandomizeMaxStepRuntimeSecOverrideKey, 0, 0, 0, 0, 0, 0, 5, 10, 15, 20, 30, 60, 90, 120);
    private static readonly RandomizeParameter RandomizePingsPerHop =
        new(RandomizePingsPerHopKey, 1, 10);
    private static readonly RandomizeParameter RandomizeObjectId = new(RandomizeObjectIdKey, 100, 999);
    /// <summary>
    /// Candidate list of five object types. Randomize casts the drawn number back to
    /// AvailableObjectType through a byte.
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectTypeId = new(RandomizeObjectTypeIdKey, (long)AvailableObjectType.Undefined,
        (long)AvailableObjectType.SyntheticNode, (long)AvailableObjectType.SyntheticNodeTest,
        (long)AvailableObjectType.SyntheticTestFolder, (long)AvailableObjectType.SyntheticProduct);
    private static readonly RandomizeParameter RandomizePlaybackTime = 
        new(RandomizePlaybackTimeKey, 0, 60);
    private static readonly RandomizeParameter RandomizeSelfZonePattern = new EnglishStringRandomizeParameter(
        RandomizeSelfZonePatternKey, RandomizeStringCase.LowerCase, 16,
        32);
    private static readonly RandomizeParameter RandomizeSelfZoneRegexFlags = 
        new(RandomizeSelfZoneRegexFlagsKey, 0, 3);
    private static readonly RandomizeParameter RandomizeTestBitFlags =
        new(RandomizeTestBitFlagsKey, 0, 0, 0, 0, 1, 1, 2, 3);
    private static readonly RandomizeParameter RandomizeThresholdForContinuousFailingHops =
        new(RandomizeThresholdForContinuousFailingHopsKey, 1, 20);
    private static readonly RandomizeParameter RandomizeWaitForNoRequestOverride =
        new(RandomizeWaitForNoRequestOverrideKey, 0, 0, 0, 0, 0, 0, 500, 1000, 2000, 3000, 4000, 5000);
    private static readonly RandomizeParameter RandomizeWidth = new(RandomizeWidthKey, 100, 1200);

    /// <summary>
    /// Delegates to RandomizeUtility, passing this class's current version and version key so that
    /// parameters can be chosen for an older version.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
        IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Validity depends on the id alone. Every other field, including ObjectId, is ignored, so an
    /// instance with id 0 from the parameterless constructor is invalid.
    /// </summary>
    public bool IsDataValid()
    {
        return 0 < _id;
    }

    /// <summary>
    /// Returns a new instance built by the copy constructor, so the result is the same type and
    /// carries the base state too.
    /// </summary>
    public object Clone()
    {
        return new FeederAssociatedAdvancedSettings(this);
    }

    #endregion

    #region JSON

    /// <summary>
    /// These short keys are the names stored in the JSON and BSON output. Renaming one means
    /// previously written data can no longer be read back for that field. Each key must stay
    /// unique, as "S" and "SZ" are.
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
    /// The base entries go first into the same dictionary, so none of these keys may clash with the
    /// base class's keys. Because entries are looked up by key, their order in the builder does not
    /// matter to Read.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
        base.Write(writer);
        new JsonSerializationBuilder(writer)
            .AddEntry<string>(JsonKeyAdditionalConfigurationData, _additionalConfigurationData)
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
            .AddEntry(JsonKeyObjectTypeId, (long)_objectTypeId)
            .AddEntry(JsonKeySelfZonePattern, _selfZonePattern)
            .AddEntry(JsonKeySelfZoneRegexFlags, _selfZoneRegexFlags)
            .AddEntry(JsonKeyTestBitFlags, _testBitFlags)
            .AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops)
            .AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride)
            .AddEntry(JsonKeyWidth, _width);
    }

    /// <summary>
    /// Mirrors Write key for key and assigns the backing fields directly, so the additional-monitor
    /// mask, the MaxStepRuntimeSecOverride limits and SetMember for SelfZonePattern are not applied
    /// to the values read.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
        base.Read(reader);
        JsonDeserializer d = new(reader);
        _additionalConfigurationData = d.GetString(JsonKeyAdditionalConfigurationData);
        _additionalMonitorTypeBitFlags = d.GetLong(JsonKeyAdditionalMonitorTypeBitFlags);
        _bandwidthThrottleSettingsId = d.GetIntNullable(JsonKeyBandwidthThrottleSettingsId);
        _captureSnapshotFilmStripFreq = d.GetShort(JsonKeyCaptureSnapshotFilmStripFreq);
        DnsQueryAttempts = d.GetByteNullable(JsonKeyDnsQueryAttempts);
        DnsQueryTimeout = d.GetShortNullable(JsonKeyDnsQueryTimeout);
        _dscpValue = d.GetByteNullable(JsonKeyDscpValue);
        _ecnValue = d.GetByteNullable(JsonKeyEcnValue);
        _height = d.GetShort(JsonKeyHeight);
        HttpSettingsId = d.GetByte(JsonKeyHttpSettings);
        _id = d.GetInt(JsonKeyId);
        _isSelfZonePatternInRegexFormat = d.GetBool(JsonKeyIsSelfZonePatternInRegexFormat);
        _lastHopProbeCount = d.GetByte(JsonKeyLastHopProbeCount);
        _maxStepRuntimeSecOverride = d.GetShort(JsonKeyMaxStepRuntimeSecOverride);
        _pingsPerHop = d.GetByte(JsonKeyPingsPerHop);
        PlaybackTime = d.GetByteNullable(JsonKeyPlaybackTime);
        _objectId = d.GetLong(JsonKeyObjectId);
        _objectTypeId = (AvailableObjectType)d.GetByte(JsonKeyObjectTypeId);
        _selfZonePattern = d.GetString(JsonKeySelfZonePattern);
        _selfZoneRegexFlags = d.GetIntNullable(JsonKeySelfZoneRegexFlags);
        _testBitFlags = d.GetLong(JsonKeyTestBitFlags);
        _thresholdForContinuousFailingHops = d.GetByte(JsonKeyThresholdForContinuousFailingHops);
        _waitForNoRequestOverride = d.GetShort(JsonKeyWaitForNoRequestOverride);
        _width = d.GetShort(JsonKeyWidth);
    }

    #endregion

    #region Binary I/O

    /// <summary>
    /// The base state is written raw first, and then this object's JSON dictionary form is emitted
    /// as BSON. Read must consume the stream in exactly this order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        JsonObject.WriteBson(this, writer, true, 4);
    }

    /// <summary>
    /// Reads the base part and then the BSON block, matching the order used by Write(BinaryWriter).
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        JsonObject.ReadBson(this, reader, true);
    }

    #endregion

    #region UI

    /// <summary>
    /// Renders a two-column key/value HTML table. Null self-zone patterns become a non-breaking
    /// space, regex flags appear only when set, and test flags are shown against the set that is
    /// actually enabled for the owning client and product.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
        HtmlWriter html = new HtmlWriter()
            .TableKeyValueRecord("Additional-Configuration-Data", _additionalConfigurationData)
            .TableKeyValueRecord("Additional-Monitor-Type-Bit-Flags",
                SyntheticUtility.GetMonitorTypeBitFlagsString(_additionalMonitorTypeBitFlags))
            .TableKeyValueRecord("Bandwidth-Throttle-Settings-Id", _bandwidthThrottleSettingsId)
            .TableKeyValueRecord("Capture-Snapshot-FilmStrip-Freq", _captureSnapshotFilmStripFreq)
            .TableKeyValueRecord("DNS-Query-Attempts", DnsQueryAttempts)
            .TableKeyValueRecord("DNS-Query-Timeout", DnsQueryTimeout)
            .TableKeyValueRecord("DSCP-Value", _dscpValue)
            .TableKeyValueRecord("ECN-Value", _ecnValue)
            .TableKeyValueRecord("Height", _height)
            .TableKeyValueRecord("Http-Settings", (AvailableHttpTestSettings)HttpSettingsId)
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
        // The regex flags row is left out entirely when the flags are null, not shown empty.
        if (_selfZoneRegexFlags != null)
            html.TableKeyValueRecord("Self-Zone-Regex-Flags",
                EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>((long)_selfZoneRegexFlags.Value, false));
        // Looks up the client and product that own this object and lets SyntheticNodeTest reduce
        // the configured flags to those their features allow. Either lookup may return null.
        long adjustedTestBitFlags =
            SyntheticNodeTest.AdjustTestBitFlagsViaClientAndProductFeatures(GetFeederClient(), GetFeederProduct()?.Id,
                _testBitFlags);
        // Each configured flag that is missing from the adjusted set is suffixed with "*". The
        // footnote is added only when some configured bit was removed. Example: _testBitFlags = 6
        // with adjusted = 2 gives 6 & 2 = 2, which is not equal to 6, so the footnote appears.
        html.TableKeyValueRecord("Test-BitFlags",
            EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_testBitFlags, false, false, ", ",
                flag => flag + (SyntheticNodeTest.HasTestFlag(adjustedTestBitFlags, flag) ? string.Empty : "*")) +
            (_testBitFlags == (_testBitFlags & adjustedTestBitFlags)
                ? string.Empty
                : "<br/><br/>* disabled during test run"));
        html.TableKeyValueRecord("Version", Version)
            .TableKeyValueRecord("Wait-For-No-Request-Override", _waitForNoRequestOverride)
            .TableKeyValueRecord("Width", _width);

        return html.ToString();
    }

    /// <summary>
    /// Opens the table and writes one header row. The column order must match
    /// GetMonitorContentPivoted cell for cell, or values will appear under the wrong headings.
    /// </summary>
    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
        HtmlWriter html = new HtmlWriter()
            .Table().Tr()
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
            .Th("Max-Step-Runtime-Sec-Override")
            .Th("Pings-Per-Hop")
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
            .TrEnd();
        return html.ToString();
    }

    /// <summary>
    /// Writes one table row per instance, in the header's column order. Unlike GetMonitorContent,
    /// it shows the additional monitor flags as a raw number and the test flags without feature
    /// adjustment.
    /// </summary>
    public string GetMonitorContentPivoted(MonitorFormat format)
    {
        HtmlWriter html = new HtmlWriter()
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
            .Td((AvailableHttpTestSettings)HttpSettingsId)
            .Td(_id)
            .Td(_lastHopProbeCount)
            .Td(_maxStepRuntimeSecOverride)
            .Td(_pingsPerHop)
            .Td(PlaybackTime)
            .Td(_objectId)
            .Td(_objectTypeId)
            .Td(_selfZonePattern ?? "&nbsp;")
            .Td(_isSelfZonePatternInRegexFormat.ToString())
            .Td(_selfZoneRegexFlags != null
                ? EnumerationUtility.GetBitFlagsString<RegularExpressionUtility.RegexFlags>((long)_selfZoneRegexFlags.Value, false)
                : "&nbsp;")
            .Td(EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_testBitFlags))
            .Td(_thresholdForContinuousFailingHops)
            .Td(_waitForNoRequestOverride)
            .Td(_width)
            .TrEnd();
        return html.ToString();
    }

    #endregion

    #region interface methods

    #region IEquatable<FeederAssociatedAdvancedSettings>

    /// <summary>
    /// The base class is compared first. SelfZonePattern is compared case-insensitively, while
    /// every other string and number must match exactly, so two patterns differing only in letter
    /// case count as equal.
    /// </summary>
    public bool Equals(FeederAssociatedAdvancedSettings o)
    {
        return base.Equals(o) &&
               string.Equals(_additionalConfigurationData, o._additionalConfigurationData) &&
               _additionalMonitorTypeBitFlags.Equals(o._additionalMonitorTypeBitFlags) &&
               ObjectUtility.Equals(_bandwidthThrottleSettingsId, o._bandwidthThrottleSettingsId) &&
               _captureSnapshotFilmStripFreq.Equals(o._captureSnapshotFilmStripFreq) &&
               ObjectUtility.Equals(DnsQueryAttempts, o.DnsQueryAttempts) &&
               ObjectUtility.Equals(DnsQueryTimeout, o.DnsQueryTimeout) &&
               _dscpValue.Equals(o._dscpValue) &&
               _ecnValue.Equals(o._ecnValue) &&
               _height.Equals(o._height) &&
               HttpSettingsId.Equals(o.HttpSettingsId) &&
               _id.Equals(o._id) &&
               _isSelfZonePatternInRegexFormat.Equals(o._isSelfZonePatternInRegexFormat) &&
               _lastHopProbeCount.Equals(o._lastHopProbeCount) &&
               _maxStepRuntimeSecOverride.Equals(o._maxStepRuntimeSecOverride) &&
               PlaybackTime.Equals(o.PlaybackTime) &&
               _pingsPerHop.Equals(o._pingsPerHop) &&
               _objectId.Equals(o._objectId) &&
               _objectTypeId.Equals(o._objectTypeId) &&
               String.Equals(_selfZonePattern, o._selfZonePattern, StringComparison.OrdinalIgnoreCase) &&
               ObjectUtility.Equals(_selfZoneRegexFlags, o._selfZoneRegexFlags) &&
               _testBitFlags.Equals(o._testBitFlags) &&
               _thresholdForContinuousFailingHops.Equals(o._thresholdForContinuousFailingHops) &&
               _waitForNoRequestOverride.Equals(o._waitForNoRequestOverride) &&
               _width.Equals(o._width);
    }

    #endregion
    #region IRandomize

    /// <summary>
    /// Version is drawn first, because later fields depend on it: versions 1 and below draw the
    /// monitor flags as an int, version 4 and above draw HttpSettingsId, version 6 and above may
    /// draw the DNS values, and version 7 draws PlaybackTime.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> p)
    {
        Version = RandomizeUtility.RandomByte(p, RandomizeVersion);
        byte v = Version;
        _additionalConfigurationData = RandomizeUtility.RandomString(p, RandomizeAdditionalConfigurationData);
        if (v > 1)
        {
            AdditionalMonitorTypeBitFlags = RandomizeUtility.RandomLong(p, RandomizeAdditionalMonitorTypeBitFlags);
        }
        else
        {
            AdditionalMonitorTypeBitFlags = RandomizeUtility.RandomInt(p, RandomizeAdditionalMonitorTypeBitFlags);
        }
        _bandwidthThrottleSettingsId = RandomizeUtility.RandomInt(p, RandomizeBandwidthThrottleSettingsId);
        _captureSnapshotFilmStripFreq = RandomizeUtility.RandomShort(p, RandomizeCaptureSnapshotFilmStripFreq);
        // The nullable fields are cleared before the conditional draws below, so any draw that is
        // skipped leaves null instead of an earlier value.
        _ecnValue = null;
        _dscpValue = null;
        DnsQueryAttempts = null;
        DnsQueryTimeout = null;
        // Below version 5, DSCP is always drawn. From version 5 on, it is drawn only when the coin
        // flip is true. Example: v = 6 with a false flip leaves _dscpValue null.
        if (v < 5 || RandomizeUtility.RandomBoolean(p, RandomizeHasDscpValue)) _dscpValue = RandomizeUtility.RandomByte(p, RandomizeDscpValue);
        // The inverse rule applies to ECN: from version 5 on it is always drawn, and below that
        // only on a true coin flip.
        if (v > 4 || RandomizeUtility.RandomBoolean(p, RandomizeHasEcnValue)) _ecnValue = RandomizeUtility.RandomByte(p, RandomizeEcnValue);
        _height = RandomizeUtility.RandomShort(p, RandomizeHeight);
        _id = RandomizeUtility.RandomInt(p, RandomizeId);
        _isSelfZonePatternInRegexFormat = RandomizeUtility.RandomBoolean(p, RandomizeIsSelfZonePatternInRegexFormat);
        _lastHopProbeCount = RandomizeUtility.RandomByte(p, RandomizeLastHopProbeCount);
        _maxStepRuntimeSecOverride = RandomizeUtility.RandomShort(p, RandomizeMaxStepRuntimeSecOverride);
        _pingsPerHop = RandomizeUtility.RandomByte(p, RandomizePingsPerHop);
        _objectId = RandomizeUtility.RandomLong(p, RandomizeObjectId);
        _objectTypeId = (AvailableObjectType)RandomizeUtility.RandomByte(p, RandomizeObjectTypeId);
        PlaybackTime = null;
        _selfZoneRegexFlags = RandomizeUtility.RandomByte(p, RandomizeSelfZoneRegexFlags);
        // Assigned through the property so that SetMember applies to the random pattern. The regex
        // flags above are written directly.
        SelfZonePattern = RandomizeUtility.RandomString(p, RandomizeSelfZonePattern);
        _testBitFlags = RandomizeUtility.RandomLong(p, RandomizeTestBitFlags);
        _thresholdForContinuousFailingHops = RandomizeUtility.RandomByte(p, RandomizeThresholdForContinuousFailingHops);
        _waitForNoRequestOverride = RandomizeUtility.RandomShort(p, RandomizeWaitForNoRequestOverride);
        _width = RandomizeUtility.RandomShort(p, RandomizeWidth);
        // Reset to 0 so that versions 3 and below always produce 0. From version 4 on, a value is
        // drawn below.
        HttpSettingsId = 0;
        if (v > 3)
        {
            HttpSettingsId = RandomizeUtility.RandomByte(p, RandomizeHttpSettingsId);
            if (v > 5)
            {
                if (RandomizeUtility.RandomBoolean(p, RandomizeHasDnsQueryAttempts))
                {
                    DnsQueryAttempts = RandomizeUtility.RandomByte(p, RandomizeDnsQueryAttempts);
                }
                if (RandomizeUtility.RandomBoolean(p, RandomizeHasDnsQueryTimeout))
                {
                    DnsQueryTimeout = RandomizeUtility.RandomShort(p, RandomizeDnsQueryTimeout);
                }
                if (v > 6)
                {
                    // Reached only for versions above 6, that is, for version 7 with the current
                    // constant.
                    PlaybackTime = RandomizeUtility.RandomByte(RandomizePlaybackTime);
                }
            }
        }
    }

    #endregion
    
    #endregion

    #region methods
    
    /// <summary>
    /// Copies the regex-format flag, flags and pattern from the association, sending the pattern
    /// through the SelfZonePattern setter. A null association changes nothing.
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
    /// Finds the owning division: through the product when the object is a SyntheticProduct, and
    /// through the test folder for any other type. A client is returned only when that division's
    /// IsParentClient is true, using the division's ObjectId as the client key. A missing job
    /// instance or entry at any step yields null.
    /// </summary>
    protected FeederClient GetFeederClient()
    {
        FeederClient c = null;
        int? cid = null;
        if (_objectTypeId == AvailableObjectType.SyntheticProduct)
        {
            // ObjectId is cast to int to index the job's entries.
            cid = FeederProductJob.Instance?[(int)_objectId]?.DivisionId;
        }
        else
        {
            cid = FeederTestFolderJob.Instance?[(int)_objectId]?.DivisionId;
        }
        if (cid != null)
        {
            FeederDivision d = FeederDivisionJob.Instance?[(int)cid];
            // Only divisions whose parent is a client resolve to a client. Otherwise the method
            // returns null.
            c = d?.IsParentClient == true ? FeederClientJob.Instance?[(int)d.ObjectId] : null;
        }
        return c;
    }

    /// <summary>
    /// For a SyntheticProduct, the object id is itself the product id. For any other type it is
    /// taken from the test folder's ProductId. The result is null when either lookup fails.
    /// </summary>
    protected FeederProduct GetFeederProduct()
    {
        int? pid = _objectTypeId == AvailableObjectType.SyntheticProduct ? (int)_objectId :
            FeederTestFolderJob.Instance?[(int)_objectId]?.ProductId;
        FeederProduct p = pid != null ? FeederProductJob.Instance?[(int)pid] : null;
        return p;
    }

    #endregion
}
