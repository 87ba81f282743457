using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Settings pushed to a synthetic node. Three serialized forms are kept in step by version: a
    /// legacy binary stream for versions up to 11, a byte-keyed BSON dictionary for later versions,
    /// and a positional JSON array whose length grows with the version.
    /// </summary>
    [CPDataContract(10)]
    public class SyntheticNodeConfigurationData : BaseVersionedData,
                                                  ICloneable, IEquatable<SyntheticNodeConfigurationData>,
                                                  IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        /// <summary>
        /// Raising this means adding a new innermost "version &gt; N" step to the binary
        /// Write/Read, JSON Write/Read and Randomize, plus a matching JsonSizeVn entry.
        /// </summary>
        public const byte CurrentVersionValue = 17;
        /// <summary>
        /// Highest version the positional JSON array layout is defined for.
        /// </summary>
        public const byte MaxVersionForJsonArray = 17;

        /// <summary>
        /// Prefix for every Randomize key below, so RandomizeVersionKey becomes
        /// "SyntheticNodeConfigurationData.Version". The string setters also pass their key to
        /// ConfigParameter.SetMember together with the length limit.
        /// </summary>
        public const string ClassName = "SyntheticNodeConfigurationData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeApplicationTypeIdKey = ClassName + ".ApplicationTypeId";
        public const string RandomizeAsnValueKey = ClassName + ".AsnValue";
        public const string RandomizeBgpServerUrlKey = ClassName + ".BgpServerUrl";
        public const string RandomizeCaptureServerUrlKey = ClassName + ".CaptureServerUrl";
        public const string RandomizeCoresPerMachineKey = ClassName + ".CoresPerMachine";
        public const string RandomizeCountApplicationTypeVersionsKey = ClassName + ".CountApplicationTypeVersions";
        public const string RandomizeCountApplicationVersionsKey = ClassName + ".CountApplicationVersions";
        public const string RandomizeCountMonitorSetsKey = ClassName + ".CountMonitorSets";
        public const string RandomizeCreateDateUtcKey = ClassName + ".CreateDateUtc";
        public const string RandomizeDataCenterCaptureServerUrlKey = ClassName + ".DataCenterCaptureServerUrl";
        public const string RandomizeHasLatitudeLongitudeKey = ClassName + ".HasLatitudeLongitude";
        public const string RandomizeIndexLogServerUrlOverrideKey = ClassName + ".IndexLogServerUrlOverride";
        public const string RandomizeIspNameKey = ClassName + ".IspName";
        public const string RandomizeCityNameKey = ClassName + ".CityName";
        public const string RandomizeCountryNameKey = ClassName + ".CountryName";
        public const string RandomizeContinentIdKey = ClassName + ".ContinentId";
        public const string RandomizeIndexScheduleServerUrlOverrideKey = ClassName + ".IndexScheduleServerUrlOverride";
        public const string RandomizeLatitudeKey = ClassName + ".Latitude";
        public const string RandomizeLogServerUrlKey = ClassName + ".LogServerUrl";
        public const string RandomizeLongitudeKey = ClassName + ".Longitude";
        public const string RandomizeMachineNameKey = ClassName + ".MachineName";
        public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
        public const string RandomizeScheduleServerUrlKey = ClassName + ".ScheduleServerUrl";
        public const string RandomizeServerTimestampUtcKey = ClassName + ".ServerTimestampUtc";
        public const string RandomizeSpanNodeToServerOffsetKey = ClassName + ".SpanNodeToServerOffset";
        public const string RandomizeSyntheticLocationBitFlagsKey = ClassName + ".SyntheticLocationBitFlags";
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
        public const string RandomizeSyntheticLocationNameKey = ClassName + ".SyntheticLocationName";
        public const string RandomizeSyntheticNetworkTypeKey = ClassName + ".SyntheticNetworkType";

        /// <summary>
        /// Entry counts of the positional JSON array per version, including the leading version
        /// entry. V12 has no entry of its own because version 12 added nothing to the array and
        /// shares V11's 17 entries.
        /// </summary>
        private const int JsonSizeV1 = 3;
        /// <summary>
        /// Each size is the previous one plus the entries its version appended to the array.
        /// Version 2 adds location id and name (3 + 2 = 5), version 3 adds nothing (still 5), and
        /// version 4 adds the two flag words (5 + 2 = 7).
        /// </summary>
        private const int JsonSizeV2 = 5;
        private const int JsonSizeV3 = 5;
        private const int JsonSizeV4 = 7;
        private const int JsonSizeV5 = 8;
        private const int JsonSizeV6 = 9;
        /// <summary>
        /// Version 7 appends latitude and longitude (9 + 2 = 11). Version 8 appends cores, monitor
        /// sets and ASN (11 + 3 = 14). Versions 9, 10 and 11 each append one entry: network type,
        /// application versions and ISP name.
        /// </summary>
        private const int JsonSizeV7 = 11;
        private const int JsonSizeV8 = 14;
        private const int JsonSizeV9 = 15;
        private const int JsonSizeV10 = 16;
        private const int JsonSizeV11 = 17;
        /// <summary>
        /// Version 13 added the application-type dictionary entry: 17 + 1 = 18.
        /// </summary>
        private const int JsonSizeV13 = 18;
        /// <summary>
        /// Version 14 appends the BGP URL (18 + 1 = 19). Versions 16 and 17 later append the
        /// data-center capture URL (23) and the machine name (24).
        /// </summary>
        private const int JsonSizeV14 = 19;
        /// <summary>
        /// Version 15 added city, country and continent: 19 + 3 = 22.
        /// </summary>
        private const int JsonSizeV15 = 22;
        private const int JsonSizeV16 = 23;
        private const int JsonSizeV17 = 24;

        /// <summary>
        /// Cap used when no core count is configured (zero).
        /// </summary>
        private const int MaxCoresPerMachine = 8;
        /// <summary>
        /// Cap used when a core count is configured explicitly.
        /// </summary>
        private const int MaxCoresPerMachineEnterprise = 16;

        /// <summary>
        /// Shared by the CPMember Max of all five URL properties and by the limit their setters
        /// pass to SetMember, so changing it changes both the declared and the enforced length.
        /// </summary>
        private const int MaxUrlLength = 255;
        private const int MaxCityNameLength = 255;
        private const int MaxCountryNameLength = 255;

        /// <summary>
        /// Keys of the byte-keyed dictionary form. They are stored data, so an existing number must
        /// never be reused or renumbered. New members take the next free number.
        /// </summary>
        private const byte ByteKeyAsnValue = 1;
        private const byte ByteKeyCaptureServerUrl = 2;
        private const byte ByteKeyCoresPerMachine = 3;
        private const byte ByteKeyCreateDateUtc = 4;
        private const byte ByteKeyIndexLogServerUrlOverride = 5;
        private const byte ByteKeyIndexScheduleServerUrlOverride = 6;
        private const byte ByteKeyIspName = 7;
        private const byte ByteKeyLatitude = 8;
        private const byte ByteKeyListApplicationVersions = 9;
        private const byte ByteKeyLogServerUrl = 10;
        private const byte ByteKeyLongitude = 11;
        private const byte ByteKeyMonitorSets = 12;
        private const byte ByteKeyMonitorTypeBitFlags = 13;
        private const byte ByteKeyScheduleServerUrl = 14;
        private const byte ByteKeySpanNodeToServerOffset = 15;
        private const byte ByteKeySyntheticLocationBitFlags = 16;
        private const byte ByteKeySyntheticLocationId = 17;
        private const byte ByteKeySyntheticLocationName = 18;
        private const byte ByteKeySyntheticNetworkType = 19;
        private const byte ByteKeyDictionaryApplicationTypeVersionsConfig = 20;
        private const byte ByteKeyServerTimestampUtc = 21;
        private const byte ByteKeyBgpServerUrl = 22;
        private const byte ByteKeyCityName = 23;
        private const byte ByteKeyCountryName = 24;
        private const byte ByteKeyContinentId = 25;
        private const byte ByteKeyDataCenterCaptureServerUrl = 26;
        /// <summary>
        /// Highest key in use is 27, so the next member added to the byte-keyed form takes 28.
        /// </summary>
        private const byte ByteKeyMachineName = 27;

        /// <summary>
        /// Per-member ranges for Randomize. Callers can override each one through the matching
        /// Randomize...Key string.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion;
        private static readonly RandomizeParameter RandomizeApplicationTypeId;
        private static readonly RandomizeParameter RandomizeAsnValue;
        private static readonly RandomizeParameter RandomizeBgpServerUrl;
        private static readonly RandomizeParameter RandomizeCaptureServerUrl;
        private static readonly RandomizeParameter RandomizeCoresPerMachine;
        private static readonly RandomizeParameter RandomizeCountApplicationTypeVersions;
        private static readonly RandomizeParameter RandomizeCountApplicationVersions;
        private static readonly RandomizeParameter RandomizeCountMonitorSets;
        private static readonly RandomizeParameter RandomizeCreateDateUtc;
        private static readonly RandomizeParameter RandomizeDataCenterCaptureServerUrl;
        private static readonly RandomizeParameter RandomizeHasLatitudeLongitude;
        private static readonly RandomizeParameter RandomizeIndexLogServerUrlOverride;
        private static readonly RandomizeParameter RandomizeIspName;
        private static readonly RandomizeParameter RandomizeCityName;
        private static readonly RandomizeParameter RandomizeCountryName;
        private static readonly RandomizeParameter RandomizeContinentId;
        private static readonly RandomizeParameter RandomizeIndexScheduleServerUrlOverride;
        private static readonly RandomizeParameter RandomizeMachineName;
        private static readonly RandomizeParameter RandomizeLatitude;
        private static readonly RandomizeParameter RandomizeLogServerUrl;
        private static readonly RandomizeParameter RandomizeLongitude;
        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags;
        private static readonly RandomizeParameter RandomizeScheduleServerUrl;
        private static readonly RandomizeParameter RandomizeServerTimestampUtc;
        /// <summary>
        /// Paired with RandomizeSpanNodeToServerOffsetKey even though the field name carries a Utc
        /// suffix the key does not.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSpanNodeToServerOffsetUtc;
        private static readonly RandomizeParameter RandomizeSyntheticLocationBitFlags;
        private static readonly RandomizeParameter RandomizeSyntheticLocationId;
        private static readonly RandomizeParameter RandomizeSyntheticLocationName;
        private static readonly RandomizeParameter RandomizeSyntheticNetworkType;

        /// <summary>
        /// Serializers, Clear, Randomize and the copy constructor write these fields directly. Only
        /// some property setters validate, lower-case or replace null, so a direct field write
        /// skips those rules.
        /// </summary>
        private AvailableSyntheticLocationFlags _syntheticLocationBitFlags;
        private AvailableSyntheticNetworkType _syntheticNetworkType;
        private byte _coresPerMachine;
        private byte _indexLogServerUrlOverride;
        private byte _indexScheduleServerUrlOverride;
        private float? _latitude;
        private float? _longitude;
        private int? _asnValue;
        private string _bgpServerUrl;
        private string _captureServerUrl;
        private string _dataCenterCaptureServerUrl;
        private string _ispName;
        private string _cityName;
        private string _countryName;
        private byte _continentId;
        private string _logServerUrl;
        private string _scheduleServerUrl;
        private short _syntheticLocationId;
        private string _syntheticLocationName;
        private DateTime _createDateUtc;
        private long _monitorTypeBitFlags;
        private TimeSpan _spanNodeToServerOffset;
        /// <summary>
        /// Null means no sets at all. UpdateNonSerializedMembers treats null differently from an
        /// array that merely lacks a heavy set.
        /// </summary>
        private FeederSyntheticMonitorSet[] _monitorSets;
        /// <summary>
        /// The constructors and copy constructor store an empty input list as null rather than as
        /// an empty list.
        /// </summary>
        private List<FeederAssociatedApplicationVersion> _listApplicationVersions;
        private Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> _dictionaryApplicationTypeVersionsConfig;
        /// <summary>
        /// Derived, not serialized. UpdateNonSerializedMembers computes them and Clear resets them,
        /// and no public setter exists.
        /// </summary>
        private bool _isEnabledBrowserChrome;
        private bool _isEnabledBrowserIE;
        /// <summary>
        /// True when the last Read came from a JSON form. Equals then skips members the JSON array
        /// does not carry.
        /// </summary>
        private bool _isJsonSerialization;
        /// <summary>
        /// Carried by the JSON array from version 5 and by the byte-keyed form. The binary layout
        /// up to version 11 has no slot for it, and that Read resets it to MinValue.
        /// </summary>
        private DateTime _serverTimestampUtc;

        /// <summary>
        /// Protobuf-style member numbers below match the byte keys above and must stay stable for
        /// the same reason.
        /// </summary>
        [CPMember(1)]
        public int? AsnValue
        {
            get
            {
                return (_asnValue);
            }
            set
            {
                _asnValue = value;
            }
        }

        [CPMember(22, Max = MaxUrlLength)]
        public string BgpServerUrl
        {
            get
            {
                return (_bgpServerUrl);
            }
            set
            {
                // URLs are stored lower-cased through SetMember, so comparisons with string.Equals
                // elsewhere are effectively case-insensitive for values set through the property.
                ConfigParameter.SetMember(ref _bgpServerUrl, value, MaxUrlLength, RandomizeBgpServerUrlKey, ConfigParameter.SetMemberOptions.CaseInsensitiveToLower);
            }
        }

        [CPMember(2, Max = MaxUrlLength)]
        public string CaptureServerUrl
        {
            get
            {
                return (_captureServerUrl);
            }
            set
            {
                ConfigParameter.SetMember(ref _captureServerUrl, value, MaxUrlLength, RandomizeCaptureServerUrlKey, ConfigParameter.SetMemberOptions.CaseInsensitiveToLower);
            }
        }

        [CPMember(26, Max = MaxUrlLength)]
        public string DataCenterCaptureServerUrl
        {
            get
            {
                return (_dataCenterCaptureServerUrl);
            }
            set
            {
                ConfigParameter.SetMember(ref _dataCenterCaptureServerUrl, value, MaxUrlLength, RandomizeDataCenterCaptureServerUrlKey, ConfigParameter.SetMemberOptions.CaseInsensitiveToLower);
            }
        }

        [CPMember(20)]
        public Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfig
        {
            get
            {
                return (_dictionaryApplicationTypeVersionsConfig);
            }
            set
            {
                _dictionaryApplicationTypeVersionsConfig = value;
            }
        }

        /// <summary>
        /// Int-keyed view of the application-type dictionary for serializers that cannot key on the
        /// enum. Each get builds a new dictionary, so changes made to the returned object are not
        /// kept.
        /// </summary>
        public Dictionary<int, SyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfigProto
        {
            get
            {
                // Each enum key is widened to int, so a type whose value is 21 appears under key
                // 21. A null dictionary gives null rather than an empty dictionary.
                return (_dictionaryApplicationTypeVersionsConfig == null ? null : _dictionaryApplicationTypeVersionsConfig.ToDictionary(kv => (int)kv.Key, kv => kv.Value));
            }
            set
            {
                // Keys go through byte before the enum cast, so a key of 257 becomes type 1.
                _dictionaryApplicationTypeVersionsConfig = (value == null ? null : value.ToDictionary(kv => (AvailableApplicationType)((byte)kv.Key), kv => kv.Value));
            }
        }

        [CPMember(3)]
        public byte CoresPerMachine
        {
            get
            {
                return (_coresPerMachine);
            }
            // Validation happens only in this setter. Binary and JSON reads and Randomize go
            // through it, while the location constructor, the copy constructor, the byte-keyed
            // Read and Clear assign the field directly.
            set
            {
                // The value is passed through the shared location limits before storing, so
                // out-of-range input never reaches the field as given.
                _coresPerMachine = FeederSyntheticLocation.CoresPerMachineLimits.Validate(value);
            }
        }

        /// <summary>
        /// Core count the node should actually use, always at least 1. With a setting of 0 on a
        /// 12-core machine this gives min(8, 12) = 8. With a setting of 20 on the same machine it
        /// gives min(16, min(20, 12)) = 12.
        /// </summary>
        public byte CoresPerMachineToUse
        {
            get
            {
                // Overwritten in both branches below; the initial 0 is never returned.
                byte result = 0;
                if (_coresPerMachine == 0)
                {
                    // Max(1, ...) keeps at least one core even if ProcessorCount were reported as
                    // 0.
                    result = (byte)Math.Max(1, Math.Min(MaxCoresPerMachine, Environment.ProcessorCount));
                }
                else
                {
                    // A setting of 4 on a 32-core machine gives min(16, min(4, 32)) = 4. A setting
                    // of 20 on the same machine gives min(16, min(20, 32)) = 16.
                    result = (byte)Math.Max(1, Math.Min(MaxCoresPerMachineEnterprise, Math.Min((int)_coresPerMachine, Environment.ProcessorCount)));
                }

                return (result);
            }
        }

        /// <summary>
        /// Truncated to byte, so a list of 256 or more entries reports a wrong count. Equality and
        /// copying depend on this count.
        /// </summary>
        public byte CountListApplicationVersions
        {
            get
            {
                // For example, a list of 300 entries reports 300 mod 256 = 44, and a list of 256
                // reports 0.
                return ((byte)(_listApplicationVersions == null ? 0 : _listApplicationVersions.Count));
            }
        }

        public string ContinentName
        {
            get
            {
                // Falls back to the number as text when the id has no named enum value.
                return (((AvailableContinent)_continentId).ToString());
            }
        }

        /// <summary>
        /// Truncated to byte like CountListApplicationVersions.
        /// </summary>
        public byte CountMonitorSets
        {
            get
            {
                // EqualsMonitorSets loops with a byte index up to this count, so only that many
                // leading sets are compared.
                return ((byte)(_monitorSets == null ? 0 : _monitorSets.Length));
            }
        }

        [CPMember(4)]
        public DateTime CreateDateUtc
        {
            get
            {
                return (_createDateUtc);
            }
            set
            {
                _createDateUtc = value;
            }
        }

        [CPMember(5)]
        public byte IndexLogServerUrlOverride
        {
            get
            {
                return (_indexLogServerUrlOverride);
            }
            set
            {
                _indexLogServerUrlOverride = value;
            }
        }

        [CPMember(6)]
        public byte IndexScheduleServerUrlOverride
        {
            get
            {
                return (_indexScheduleServerUrlOverride);
            }
            set
            {
                _indexScheduleServerUrlOverride = value;
            }
        }

        /// <summary>
        /// The last argument of HasSyntheticLocationFlag differs between these flags: some default
        /// to true and some to false.
        /// </summary>
        public bool IsEnabledForDnsClientService
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForDnsService, false));
            }
        }

        /// <summary>
        /// Emulated-plus, ignore-file-size-limits, instantaneous and scheduled tests pass true as
        /// the last argument. DNS, extra verbosity and forced SSL pass false.
        /// </summary>
        public bool IsEnabledForEmulatedPlusFeeding
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForEmulatedPlus, true));
            }
        }

        public bool IsEnabledForExtraVerbosity
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForExtraVerbosity, false));
            }
        }

        public bool IsEnabledForForceSslUsage
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForForceSslUsage, false));
            }
        }

        public bool IsEnabledForIgnoreFileSizeLimits
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForIgnoreFileSizeLimits, true));
            }
        }

        public bool IsEnabledForInstantaneousTests
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForInstantaneousTests, true));
            }
        }

        public bool IsEnabledForScheduledTests
        {
            get
            {
                return (FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnabledForScheduledTests, true));
            }
        }

        /// <summary>
        /// Reads a cached value computed in UpdateNonSerializedMembers. It is stale until that runs
        /// after the monitor sets or type flags change.
        /// </summary>
        public bool IsEnabledForMonitorTypeBrowserChrome
        {
            get
            {
                // Only UpdateNonSerializedMembers, Clear and the copy constructor change the
                // backing field, so the value follows the last read or Randomize, not later
                // property sets.
                return (_isEnabledBrowserChrome);
            }
        }

        public bool IsEnabledForMonitorTypeBrowserIE
        {
            get
            {
                return (_isEnabledBrowserIE);
            }
        }

        /// <summary>
        /// True if either browser family is enabled.
        /// </summary>
        public bool IsEnabledForMonitorTypeGroupBrowser
        {
            get
            {
                // Built on the same cached fields, so it shares their staleness after MonitorSets
                // or MonitorTypeBitFlags are set directly.
                return (_isEnabledBrowserIE || _isEnabledBrowserChrome);
            }
        }

        /// <summary>
        /// Zero monitor-type flags count as "all types", so these group checks are all true on an
        /// unset configuration.
        /// </summary>
        public bool IsEnabledForMonitorTypeGroupDns
        {
            get
            {
                // With MonitorTypeBitFlags 0 this returns true without consulting the group mask.
                // Otherwise it is true when the node's flags share at least one bit with the
                // DNS-trace group.
                return (HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsDnsTrace));
            }
        }

        public bool IsEnabledForMonitorTypeGroupEmulated
        {
            get
            {
                return (HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsEmulated));
            }
        }

        public bool IsEnabledForMonitorTypeGroupSingleObject
        {
            get
            {
                return (HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsSingleObject));
            }
        }

        public bool IsEnabledForMonitorTypeGroupTraceRoute
        {
            get
            {
                return (HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsTraceRoute));
            }
        }

        public bool IsSyntheticNetworkTypeEnterprise
        {
            get
            {
                // Any other network type, including Unknown, gives false.
                return (_syntheticNetworkType == AvailableSyntheticNetworkType.Enterprise || _syntheticNetworkType == AvailableSyntheticNetworkType.EnterpriseCloud);
            }
        }

        /// <summary>
        /// Null is stored as an empty string, so the getter returns empty rather than null after
        /// any set.
        /// </summary>
        [CPMember(7, Max = 255)]
        public string IspName
        {
            get
            {
                return (_ispName);
            }
            set
            {
                // The 255 limit is the same as MaxCityNameLength and MaxCountryNameLength, but
                // here it is written as a literal.
                ConfigParameter.SetMember(ref _ispName, (value ?? string.Empty), 255, RandomizeIspNameKey);
            }
        }

        [CPMember(23, Max = MaxCityNameLength)]
        public string CityName
        {
            get
            {
                return (_cityName);
            }
            set
            {
                // The null-to-empty rule holds only through this setter. The byte-keyed and JSON
                // reads assign _cityName directly, so a null city can still come back from them.
                ConfigParameter.SetMember(ref _cityName, (value ?? string.Empty), MaxCityNameLength, RandomizeCityNameKey);
            }
        }

        [CPMember(24, Max = MaxCountryNameLength)]
        public string CountryName
        {
            get
            {
                return (_countryName);
            }
            set
            {
                ConfigParameter.SetMember(ref _countryName, (value ?? string.Empty), MaxCountryNameLength, RandomizeCountryNameKey);
            }
        }

        [CPMember(25)]
        public byte ContinentId
        {
            get
            {
                return (_continentId);
            }
            set
            {
                _continentId = value;
            }
        }

        [CPMember(8)]
        public float? Latitude
        {
            get
            {
                return (_latitude);
            }
            set
            {
                _latitude = value;
            }
        }

        [CPMember(10, Max = MaxUrlLength)]
        public string LogServerUrl
        {
            get
            {
                return (_logServerUrl);
            }
            set
            {
                ConfigParameter.SetMember(ref _logServerUrl, value, MaxUrlLength, RandomizeLogServerUrlKey, ConfigParameter.SetMemberOptions.CaseInsensitiveToLower);
            }
        }

        [CPMember(11)]
        public float? Longitude
        {
            get
            {
                return (_longitude);
            }
            set
            {
                _longitude = value;
            }
        }

        /// <summary>
        /// Auto-property with no length enforcement in the setter. The Max of 64 is only declared
        /// in the attribute.
        /// </summary>
        [CPMember(27, Max = 64)]
        public string MachineName { get; set; }

        [CPMember(12)]
        public FeederSyntheticMonitorSet[] MonitorSets
        {
            get
            {
                return (_monitorSets);
            }
            // Assigning a new array does not call UpdateNonSerializedMembers, which is private.
            // The browser flags therefore follow the new sets only after the next read or
            // Randomize.
            set
            {
                _monitorSets = value;
            }
        }

        /// <summary>
        /// First set marked heavy, or null. The browser flags in UpdateNonSerializedMembers use the
        /// same selection.
        /// </summary>
        public FeederSyntheticMonitorSet MonitorSetBrowser
        {
            get
            {
                FeederSyntheticMonitorSet result = null;

                // A null array and an array with no heavy set both yield null.
                if (_monitorSets != null)
                {
                    foreach (FeederSyntheticMonitorSet set in _monitorSets)
                    {
                        if (set.IsHeavy)
                        {
                            result = set;
                            break;
                        }
                    }
                }

                return (result);
            }
        }

        /// <summary>
        /// Zero means no restriction: HasMonitorTypeBitFlag(s) return true and the monitor page
        /// shows ALL.
        /// </summary>
        [CPMember(13)]
        public long MonitorTypeBitFlags
        {
            get
            {
                return (_monitorTypeBitFlags);
            }
            set
            {
                _monitorTypeBitFlags = value;
            }
        }

        [CPMember(14, Max = MaxUrlLength)]
        public string ScheduleServerUrl
        {
            get
            {
                return (_scheduleServerUrl);
            }
            set
            {
                ConfigParameter.SetMember(ref _scheduleServerUrl, value, MaxUrlLength, RandomizeScheduleServerUrlKey, ConfigParameter.SetMemberOptions.CaseInsensitiveToLower);
            }
        }

        [CPMember(21)]
        public DateTime ServerTimestampUtc
        {
            get
            {
                return (_serverTimestampUtc);
            }
            set
            {
                _serverTimestampUtc = value;
            }
        }

        [CPMember(15)]
        public TimeSpan SpanNodeToServerOffset
        {
            get
            {
                return (_spanNodeToServerOffset);
            }
            set
            {
                _spanNodeToServerOffset = value;
            }
        }

        [CPMember(16)]
        public AvailableSyntheticLocationFlags SyntheticLocationBitFlags
        {
            get
            {
                return (_syntheticLocationBitFlags);
            }
            set
            {
                _syntheticLocationBitFlags = value;
            }
        }

        /// <summary>
        /// Marked as required for serialization, unlike the other members.
        /// </summary>
        [CPMember(17, IsRequired = true)]
        public short SyntheticLocationId
        {
            get
            {
                return (_syntheticLocationId);
            }
            set
            {
                _syntheticLocationId = value;
            }
        }

        [CPMember(18, Max = 128)]
        public string SyntheticLocationName
        {
            get
            {
                return (_syntheticLocationName);
            }
            set
            {
                // Unlike the URL setters, the name keeps its case, and unlike IspName, null is
                // stored as null. The 128 limit matches the CPMember Max, and Randomize draws 8 to
                // 16 characters.
                ConfigParameter.SetMember(ref _syntheticLocationName, value, 128, RandomizeSyntheticLocationNameKey);
            }
        }

        [CPMember(19)]
        public AvailableSyntheticNetworkType SyntheticNetworkType
        {
            get
            {
                return (_syntheticNetworkType);
            }
            set
            {
                _syntheticNetworkType = value;
            }
        }

        [CPMember(9)]
        public List<FeederAssociatedApplicationVersion> ListApplicationVersions
        {
            get
            {
                return (_listApplicationVersions);
            }
            set
            {
                _listApplicationVersions = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return (CurrentVersionValue);
            }
        }

        /// <summary>
        /// Expected length of the positional JSON array for the current Version. The chain finds
        /// the first threshold the version does not exceed. For example: 1→3, 3→5, 12→17, 15→22, 17
        /// and above→24.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                // Version is read once so every comparison below uses the same value.
                byte version = Version;

                // Note that the comparisons against JsonSizeV9 and JsonSizeV8 use those constants
                // as version thresholds (15 and 14), not as sizes.
                if (version <= 16)
                {
                    // JsonSizeV9 is 15 here, so this branch covers versions up to 15.
                    if (version <= JsonSizeV9)
                    {
                        if (version <= JsonSizeV8)
                        {
                            if (version <= 13)
                            {
                                if (version <= 12)
                                {
                                    if (version <= 10)
                                    {
                                        if (version <= 9)
                                        {
                                            if (version <= 8)
                                            {
                                                if (version <= 7)
                                                {
                                                    if (version <= 6)
                                                    {
                                                        if (version <= 5)
                                                        {
                                                            if (version <= 4)
                                                            {
                                                                if (version <= 3)
                                                                {
                                                                    if (version <= 2)
                                                                    {
                                                                        if (version <= 1)
                                                                        {
                                                                            return (JsonSizeV1);
                                                                        }
                                                                        return (JsonSizeV2);
                                                                    }
                                                                    return (JsonSizeV3);
                                                                }
                                                                return (JsonSizeV4);
                                                            }
                                                            return (JsonSizeV5);
                                                        }
                                                        return (JsonSizeV6);
                                                    }
                                                    return (JsonSizeV7);
                                                }
                                                return (JsonSizeV8);
                                            }
                                            return (JsonSizeV9);
                                        }
                                        return (JsonSizeV10);
                                    }
                                    // Versions 11 and 12 both end here with 17 entries, because
                                    // version 12 appended nothing to the array.
                                    return (JsonSizeV11);
                                }
                                // Only version 13 reaches this return, giving 18 entries.
                                return (JsonSizeV13);
                            }
                            // Only version 14 reaches this return, giving 19 entries.
                            return (JsonSizeV14);
                        }
                        // Only version 15 reaches this return, giving 22 entries.
                        return (JsonSizeV15);
                    }
                    // Only version 16 reaches this return, giving 23 entries.
                    return (JsonSizeV16);
                }

                // Version 17 and any higher byte value land here, so a version of 200 also yields
                // 24.
                return (JsonSizeV17);
            }
        }

        /// <summary>
        /// Ranges are chosen to be valid for the setters. Version is pinned to the current value
        /// unless a caller overrides it.
        /// </summary>
        static SyntheticNodeConfigurationData()
        {
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
            // Randomized dictionaries use only this one application type id by default, so at most
            // one entry is created.
            RandomizeApplicationTypeId = new RandomizeParameter(RandomizeApplicationTypeIdKey, new long[] { 21L });
            // ASN values are drawn as three-digit numbers from 100 to 999.
            RandomizeAsnValue = new RandomizeParameter(RandomizeAsnValueKey, 100L, 999L);
            RandomizeBgpServerUrl = new EnglishStringRandomizeParameter(RandomizeBgpServerUrlKey, RandomizeStringCase.Lower, 1, 5);
            RandomizeCaptureServerUrl = new EnglishStringRandomizeParameter(RandomizeCaptureServerUrlKey, RandomizeStringCase.Lower, 1, 5);
            // Drawn from 1 to 8; Randomize still assigns the value through the CoresPerMachine
            // setter, so the shared limits apply.
            RandomizeCoresPerMachine = new RandomizeParameter(RandomizeCoresPerMachineKey, 1L, 8L);
            // Zero or one dictionary entry by default. Together with the single application type
            // id, this keeps the randomized dictionary at most one entry.
            RandomizeCountApplicationTypeVersions = new RandomizeParameter(RandomizeCountApplicationTypeVersionsKey, 0L, 1L);
            // Up to five application versions, far below the 256 at which the byte count would
            // wrap.
            RandomizeCountApplicationVersions = new RandomizeParameter(RandomizeCountApplicationVersionsKey, 0L, 5L);
            // The lower bound is 1, so a randomized object of version 8 or above has at least one
            // monitor set unless a caller overrides the range.
            RandomizeCountMonitorSets = new RandomizeParameter(RandomizeCountMonitorSetsKey, 1L, 5L);
            RandomizeCreateDateUtc = new RandomizeParameter(RandomizeCreateDateUtcKey, 0L, 100L);
            // Host parts of 6 to 11 lower-case letters go into the data-center capture URL from
            // version 16.
            RandomizeDataCenterCaptureServerUrl = new EnglishStringRandomizeParameter(RandomizeDataCenterCaptureServerUrlKey, RandomizeStringCase.Lower, 6, 11);
            RandomizeHasLatitudeLongitude = new BooleanRandomizeParameter(RandomizeHasLatitudeLongitudeKey);
            RandomizeIndexLogServerUrlOverride = new RandomizeParameter(RandomizeIndexLogServerUrlOverrideKey, 0L, 2L);
            // ISP names of 1 to 32 characters, within the 255 limit of IspName.
            RandomizeIspName = new EnglishStringRandomizeParameter(RandomizeIspNameKey, 1, 32);
            // The upper bound equals MaxCityNameLength, though Randomize assigns the city field
            // without going through the setter.
            RandomizeCityName = new EnglishStringRandomizeParameter(RandomizeCityNameKey, 1, 255);
            RandomizeCountryName = new EnglishStringRandomizeParameter(RandomizeCountryNameKey, 1, 128);
            // Every defined continent value is a candidate. Randomize narrows the drawn long back
            // to byte for _continentId.
            RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, Enum.GetValues(typeof(AvailableContinent)).Cast<AvailableContinent>().Select(continent => (long)continent).ToArray());
            RandomizeIndexScheduleServerUrlOverride = new RandomizeParameter(RandomizeIndexScheduleServerUrlOverrideKey, 0L, 2L);
            // The 5 to 64 alphanumeric characters top out at the CPMember Max of 64 declared on
            // MachineName.
            RandomizeMachineName = new AlphaNumericStringRandomizeParameter(RandomizeMachineNameKey, 5, 64);
            // Latitude uses the same ±180 range as longitude.
            RandomizeLatitude = new RandomizeParameter(RandomizeLatitudeKey, -180L, 180L);
            RandomizeLogServerUrl = new EnglishStringRandomizeParameter(RandomizeLogServerUrlKey, RandomizeStringCase.Lower, 1, 5);
            RandomizeLongitude = new RandomizeParameter(RandomizeLongitudeKey, -180L, 180L);
            // All bits up to and including the highest monitor type. If that type's flag were 32,
            // the range would be 0..63.
            RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0L, (2L * SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(SyntheticUtility.MaxMonitorType)) - 1L);
            RandomizeScheduleServerUrl = new EnglishStringRandomizeParameter(RandomizeScheduleServerUrlKey, RandomizeStringCase.Lower, 1, 5);
            RandomizeServerTimestampUtc = new RandomizeParameter(RandomizeServerTimestampUtcKey, 1L, 50L);
            RandomizeSpanNodeToServerOffsetUtc = new RandomizeParameter(RandomizeSpanNodeToServerOffsetKey, 1L, 50L);
            // Only the low four location flag bits (1 to 15) are drawn, so a randomized object
            // never has location flags 0 by default.
            RandomizeSyntheticLocationBitFlags = new RandomizeParameter(RandomizeSyntheticLocationBitFlagsKey, 1L, 15L);
            // Ids from 1 to 100 are always positive, so GetMonitorContent shows them instead of a
            // blank cell.
            RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 100L);
            RandomizeSyntheticLocationName = new EnglishStringRandomizeParameter(RandomizeSyntheticLocationNameKey, RandomizeStringCase.Mixed, 8, 16);
            // Network type ids 0..7 are cast to the enum unchecked.
            RandomizeSyntheticNetworkType = new RandomizeParameter(RandomizeSyntheticNetworkTypeKey, 0L, 7L);
        }

        /// <summary>
        /// All fields keep their type defaults. ISP, city and country are therefore null here,
        /// whereas Clear sets them to empty strings.
        /// </summary>
        public SyntheticNodeConfigurationData()
        {
        }

        /// <summary>
        /// Only the server URLs are set. The location id stays 0 and the other members take their
        /// defaults.
        /// </summary>
        public SyntheticNodeConfigurationData(string scheduleServerUrl, string logServerUrl, string captureServerUrl, string dataCenterCaptureUrl = null)
            : this(scheduleServerUrl, logServerUrl, captureServerUrl, 0, null, DateTime.MinValue, null, null, null, dataCenterCaptureUrl)
        {
        }

        /// <summary>
        /// When syntheticLocation is given, it supplies ASN, name, BGP URL, flags, coordinates,
        /// cores, network type, ISP, city, country and continent. With null, those stay at their
        /// defaults and only the URLs, id, timestamp, sets, lists and machine name are set.
        /// </summary>
        public SyntheticNodeConfigurationData(string scheduleServerUrl, string logServerUrl, string captureServerUrl, short syntheticLocationId, FeederSyntheticLocation syntheticLocation,
                                              DateTime serverTimestampUtc, FeederSyntheticMonitorSet[] monitorSets,
                                              List<FeederAssociatedApplicationVersion> listApplicationVersions, Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> applicationTypeVersionsConfig = null,
                                              string dataCenterCaptureUrl = null, string machineName = null)
        {
            // URLs go through the setters so they are length-checked and lower-cased.
            ScheduleServerUrl = scheduleServerUrl;
            LogServerUrl = logServerUrl;
            CaptureServerUrl = captureServerUrl;
            DataCenterCaptureServerUrl = dataCenterCaptureUrl;
            // The id comes from the parameter even when a location object is passed; the
            // location's own fields are not consulted for it.
            _syntheticLocationId = syntheticLocationId;
            if (syntheticLocation != null)
            {
                _asnValue = syntheticLocation.AsnValue;
                SyntheticLocationName = syntheticLocation.Name;
                BgpServerUrl = syntheticLocation.BgpServerUrl;
                // Enterprise locations keep type flags at 0, which means every monitor type is
                // allowed.
                if (!syntheticLocation.IsSyntheticNetworkTypeEnterpriseAny)
                {
                    // GetValueOrDefault turns a location with no flags into 0, which likewise
                    // means every monitor type is allowed.
                    _monitorTypeBitFlags = syntheticLocation.MonitorTypeBitFlags.GetValueOrDefault();
                }

                _syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)syntheticLocation.SyntheticLocationBitFlags;
                _latitude = syntheticLocation.GeographyCityLatitude;
                _longitude = syntheticLocation.GeographyCityLongitude;
                _coresPerMachine = syntheticLocation.CoresPerMachine;
                // The id is cast to the enum unchecked, so an id without a named value is stored
                // as is.
                _syntheticNetworkType = (AvailableSyntheticNetworkType)syntheticLocation.SyntheticNetworkTypeId;
                IspName = syntheticLocation.InternetServiceProviderName;
                // City and country are assigned directly, so the length check and null-to-empty
                // rule of the setters are not applied here, unlike IspName.
                _cityName = syntheticLocation.GeographyCityName;
                _countryName = syntheticLocation.CountryName;
                _continentId = syntheticLocation.ContinentId;
            }

            _serverTimestampUtc = serverTimestampUtc;
            // The array is stored as given, so the caller and this object share it, unlike the
            // application version list below.
            _monitorSets = monitorSets;

            // Entries are copied with the copy constructor, so later changes to the caller's list
            // or its items do not reach this object. An empty list is stored as null.
            int countList = (listApplicationVersions == null ? 0 : listApplicationVersions.Count);
            if (countList > 0)
            {
                _listApplicationVersions = new List<FeederAssociatedApplicationVersion>(countList);

                for (int i = 0; i < countList; i++)
                {
                    _listApplicationVersions.Add(new FeederAssociatedApplicationVersion(listApplicationVersions[i]));
                }
            }

            // The dictionary is kept by reference, not copied.
            _dictionaryApplicationTypeVersionsConfig = applicationTypeVersionsConfig;
            // An auto-property with no length check, so a longer name passes through unchanged.
            MachineName = machineName;
        }

        /// <summary>
        /// Copy constructor used by Clone. Lists and dictionary values are copied per entry. The
        /// monitor-set array gets a new array filled with CopyTo.
        /// </summary>
        public SyntheticNodeConfigurationData(SyntheticNodeConfigurationData copyFrom)
            : base(copyFrom)
        {
            // base(copyFrom) has copied the base-class state, including Version, before these
            // field copies run.
            _asnValue = copyFrom._asnValue;
            _bgpServerUrl = copyFrom._bgpServerUrl;
            _captureServerUrl = copyFrom._captureServerUrl;
            _dataCenterCaptureServerUrl = copyFrom._dataCenterCaptureServerUrl;
            // Replaced below by a per-entry copy whenever the source dictionary is not null.
            _dictionaryApplicationTypeVersionsConfig = copyFrom._dictionaryApplicationTypeVersionsConfig;
            _createDateUtc = copyFrom._createDateUtc;
            _indexLogServerUrlOverride = copyFrom._indexLogServerUrlOverride;
            _indexScheduleServerUrlOverride = copyFrom._indexScheduleServerUrlOverride;
            _ispName = copyFrom._ispName;
            _logServerUrl = copyFrom._logServerUrl;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _scheduleServerUrl = copyFrom._scheduleServerUrl;
            _spanNodeToServerOffset = copyFrom._spanNodeToServerOffset;
            _syntheticLocationBitFlags = copyFrom._syntheticLocationBitFlags;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticLocationName = copyFrom._syntheticLocationName;
            _latitude = copyFrom._latitude;
            _longitude = copyFrom._longitude;
            _coresPerMachine = copyFrom._coresPerMachine;
            _syntheticNetworkType = copyFrom._syntheticNetworkType;
            _cityName = copyFrom._cityName;
            _countryName = copyFrom._countryName;
            _continentId = copyFrom._continentId;
            // Cached browser flags are copied, not recomputed.
            MachineName = copyFrom.MachineName;

            if (copyFrom._monitorSets != null)
            {
                // CopyTo copies element references, so the new array holds the same
                // FeederSyntheticMonitorSet instances as the source. Only the array itself is new.
                _monitorSets = new FeederSyntheticMonitorSet[copyFrom._monitorSets.Length];
                copyFrom._monitorSets.CopyTo(_monitorSets, 0);
            }

            _isEnabledBrowserChrome = copyFrom._isEnabledBrowserChrome;
            _isEnabledBrowserIE = copyFrom._isEnabledBrowserIE;

            // An empty source list becomes null in the copy.
            int countList = copyFrom.CountListApplicationVersions;
            if (countList > 0)
            {
                _listApplicationVersions = new List<FeederAssociatedApplicationVersion>(countList);
                for (int i = 0; i < countList; i++)
                {
                    _listApplicationVersions.Add(new FeederAssociatedApplicationVersion(copyFrom._listApplicationVersions[i]));
                }
            }

            if (copyFrom._dictionaryApplicationTypeVersionsConfig != null)
            {
                _dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();
                foreach (var kv in copyFrom._dictionaryApplicationTypeVersionsConfig)
                {
                    _dictionaryApplicationTypeVersionsConfig[kv.Key] = new SyntheticNodeConfigurationApplicationTypeVersionsData(kv.Value);
                }
            }
        }

        /// <summary>
        /// Narrows randomize parameters to what the given version supports.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes CurrentVersionValue and the version key so the shared utility can tell which
            // version the caller asks for.
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }


        /// <summary>
        /// Byte-keyed dictionary form used by the BSON path of Write(BinaryWriter) for versions
        /// above 11. All members are written regardless of version.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
            // Every member is added whatever its value. The flag and network-type enums are
            // widened to long, and the dictionary goes through AddEntryAsList under key 20.
            builder.AddEntry(ByteKeyAsnValue, _asnValue)
                .AddEntry(ByteKeyBgpServerUrl, _bgpServerUrl)
                .AddEntry(ByteKeyCaptureServerUrl, _captureServerUrl)
                .AddEntry(ByteKeyDataCenterCaptureServerUrl, _dataCenterCaptureServerUrl)
                .AddEntry(ByteKeyCoresPerMachine, _coresPerMachine)
                .AddEntry(ByteKeyCreateDateUtc, _createDateUtc)
                .AddEntry(ByteKeyIndexLogServerUrlOverride, _indexLogServerUrlOverride)
                .AddEntry(ByteKeyIndexScheduleServerUrlOverride, _indexScheduleServerUrlOverride)
                .AddEntry(ByteKeyIspName, _ispName)
                .AddEntry(ByteKeyLatitude, _latitude)
                .AddEntry(ByteKeyListApplicationVersions, _listApplicationVersions)
                .AddEntry(ByteKeyLogServerUrl, _logServerUrl)
                .AddEntry(ByteKeyLongitude, _longitude)
                .AddEntry(ByteKeyMachineName, MachineName)
                .AddEntry(ByteKeyMonitorSets, _monitorSets)
                .AddEntry(ByteKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry(ByteKeyScheduleServerUrl, _scheduleServerUrl)
                .AddEntry(ByteKeySpanNodeToServerOffset, _spanNodeToServerOffset)
                .AddEntry(ByteKeySyntheticLocationBitFlags, (long)_syntheticLocationBitFlags)
                .AddEntry(ByteKeySyntheticLocationId, _syntheticLocationId)
                .AddEntry(ByteKeySyntheticLocationName, _syntheticLocationName)
                .AddEntry(ByteKeySyntheticNetworkType, (long)_syntheticNetworkType)
                .AddEntryAsList(ByteKeyDictionaryApplicationTypeVersionsConfig, _dictionaryApplicationTypeVersionsConfig)
                .AddEntry(ByteKeyServerTimestampUtc, _serverTimestampUtc)
                .AddEntry(ByteKeyCityName, _cityName)
                .AddEntry(ByteKeyCountryName, _countryName)
                .AddEntry(ByteKeyContinentId, _continentId);
        }

        /// <summary>
        /// Missing keys take the deserializer's defaults. Fields are assigned directly, so setter
        /// validation and lower-casing are skipped.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // Marks the object so Equals ignores members the JSON forms do not round-trip.
            _isJsonSerialization = true;
            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
            _asnValue = deserializer.GetIntNullable(ByteKeyAsnValue);
            _bgpServerUrl = deserializer.GetString(ByteKeyBgpServerUrl);
            _captureServerUrl = deserializer.GetString(ByteKeyCaptureServerUrl);
            _dataCenterCaptureServerUrl = deserializer.GetString(ByteKeyDataCenterCaptureServerUrl);
            _coresPerMachine = deserializer.GetByte(ByteKeyCoresPerMachine);
            _createDateUtc = deserializer.GetDateTime(ByteKeyCreateDateUtc);
            _indexLogServerUrlOverride = deserializer.GetByte(ByteKeyIndexLogServerUrlOverride);
            _indexScheduleServerUrlOverride = deserializer.GetByte(ByteKeyIndexScheduleServerUrlOverride);
            _ispName = deserializer.GetString(ByteKeyIspName);
            _cityName = deserializer.GetString(ByteKeyCityName);
            _countryName = deserializer.GetString(ByteKeyCountryName);
            _continentId = deserializer.GetByte(ByteKeyContinentId);
            _latitude = deserializer.GetFloatNullable(ByteKeyLatitude);
            // The list and the monitor-set array are filled through out parameters rather than by
            // return value.
            deserializer.GetListWithObjects(ByteKeyListApplicationVersions, out _listApplicationVersions);
            _logServerUrl = deserializer.GetString(ByteKeyLogServerUrl);
            _longitude = deserializer.GetFloatNullable(ByteKeyLongitude);
            // Set through the auto-property, which applies no checks.
            MachineName = deserializer.GetString(ByteKeyMachineName);
            deserializer.GetArrayWithObjects(ByteKeyMonitorSets, out _monitorSets);
            _monitorTypeBitFlags = deserializer.GetLong(ByteKeyMonitorTypeBitFlags);
            _scheduleServerUrl = deserializer.GetString(ByteKeyScheduleServerUrl);
            _spanNodeToServerOffset = deserializer.GetTimeSpan(ByteKeySpanNodeToServerOffset);
            // Read back as long to match the long written by Write(IDictionary), then cast to the
            // flags enum.
            _syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)deserializer.GetLong(ByteKeySyntheticLocationBitFlags);
            _syntheticLocationId = deserializer.GetShort(ByteKeySyntheticLocationId);
            _syntheticLocationName = deserializer.GetString(ByteKeySyntheticLocationName);
            // Written as long but read back through GetByte, then cast to the enum.
            _syntheticNetworkType = (AvailableSyntheticNetworkType)deserializer.GetByte(ByteKeySyntheticNetworkType);
            _serverTimestampUtc = deserializer.GetDateTime(ByteKeyServerTimestampUtc);

            // Keys arrive as short and are narrowed through byte to the enum, as in the proto
            // view.
            Dictionary<short, SyntheticNodeConfigurationApplicationTypeVersionsData> dictionary;
            deserializer.GetDictionaryWithObjects(ByteKeyDictionaryApplicationTypeVersionsConfig, out dictionary);

            if (dictionary != null)
            {
                _dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();

                foreach (var kv in dictionary)
                {
                    // A key of 21 maps to type 21. A key of 277 also maps to type 21, since 277
                    // mod 256 = 21, and would overwrite the earlier entry.
                    _dictionaryApplicationTypeVersionsConfig[(AvailableApplicationType)(byte)kv.Key] = kv.Value;
                }
            }
            else
            {
                // An absent key clears the dictionary, so a reused instance keeps no entries from
                // before.
                _dictionaryApplicationTypeVersionsConfig = null;
            }
        }

        /// <summary>
        /// One-line diagnostic text. Optional parts appear only when set, so the absence of a part
        /// means its value was empty or zero.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The location appears as name followed by the id in brackets, for example
            // "location='Node [42]'". Invariant culture keeps the numbers free of locale
            // separators.
            builder.AppendFormat(CultureInfo.InvariantCulture, "location='{0} [{1}]', schedule_server='{2}', log_server='{3}', capture_server='{4}'",
                                 _syntheticLocationName, _syntheticLocationId, _scheduleServerUrl, _logServerUrl, _captureServerUrl);

            if (!string.IsNullOrEmpty(_dataCenterCaptureServerUrl))
            {
                builder.Append(", data_center_capture_server='" + _dataCenterCaptureServerUrl + "'");
            }

            if (!string.IsNullOrEmpty(_bgpServerUrl))
            {
                builder.Append(", bgp_server='" + _bgpServerUrl + "'");
            }

            // The mflags part is omitted for 0, which means all types.
            if (_monitorTypeBitFlags > 0)
            {
                // A value of 0 adds nothing, so a line without mflags means every type is allowed.
                builder.AppendFormat(CultureInfo.InvariantCulture, ", mflags={0}", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
            }

            // Location flags of 0 are left out the same way.
            if (_syntheticLocationBitFlags > 0)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", nflags={0}", EnumerationUtility.GetBitFlagsString(_syntheticLocationBitFlags));
            }

            if (!_spanNodeToServerOffset.Equals(TimeSpan.Zero))
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", node_to_server_offset={0}", TimeSpanUtility.GetString(_spanNodeToServerOffset, TimeSpanUtility.Format.Seconds));
            }

            if (_latitude.HasValue && _longitude.HasValue)
            {
                // Both coordinates must be present. Latitude 12.3456 and longitude -45.6 print as
                // "coordinates=12.346;-45.600".
                builder.AppendFormat(CultureInfo.InvariantCulture, ", coordinates={0:f3};{1:f3}", _latitude.Value, _longitude.Value);
            }

            if (_coresPerMachine > 0)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", cores_per_machine={0}", _coresPerMachine);
            }

            if (_monitorSets != null)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", monitor_sets={0}", _monitorSets.Length);
            }

            // Always present, printed as the enum name or as its number when unnamed.
            builder.AppendFormat(CultureInfo.InvariantCulture, ", network_type={0}", _syntheticNetworkType);

            if (_listApplicationVersions != null)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", list_application_versions={0}", _listApplicationVersions.Count);
            }

            // These parts are always appended. A null value prints as empty quotes because
            // AppendFormat writes null arguments as empty text.
            builder.AppendFormat(CultureInfo.InvariantCulture, ", isp_name='{0}'", _ispName);
            builder.AppendFormat(CultureInfo.InvariantCulture, ", city_name='{0}'", _cityName);
            builder.AppendFormat(CultureInfo.InvariantCulture, ", country_name='{0}'", _countryName);
            builder.AppendFormat(CultureInfo.InvariantCulture, ", continent_id='{0}'", _continentId);
            // StringBuilder.Append with a null string appends nothing, so a missing machine name
            // prints as machine-name=''.
            builder.Append(", machine-name='").Append(MachineName).Append("'");

            return (builder.ToString());
        }

        public object Clone()
        {
            // All copying depth is decided by the copy constructor: lists and dictionary values
            // get new entries, while monitor-set elements are shared.
            return (new SyntheticNodeConfigurationData(this));
        }

        /// <summary>
        /// Versions above 11 delegate to the byte-keyed form via BSON. Older versions use a fixed
        /// field order where each later version only appends fields. Read(BinaryReader) must mirror
        /// this exactly, step by step.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // Base state goes first in both Write and Read, so the reader has the version before
            // the layout branch.
            base.Write(writer);
            byte version = Version;
            // The version comes from the base class, which the base Write has already written, so
            // the reader knows which layout follows.
            if (version > (byte)11)
            {
                JsonObject.WriteByteBson(this, writer, true, 4);
            }
            else
            {
                // Version 1 layout: schedule index override, schedule URL, log index override and
                // log URL, in that order.
                writer.Write(_indexScheduleServerUrlOverride);
                BinaryFileUtility.WriteVarString1(writer, _scheduleServerUrl);
                writer.Write(_indexLogServerUrlOverride);
                BinaryFileUtility.WriteVarString1(writer, _logServerUrl);

                if (version > 1)
                {
                    // Version 2 adds the location id as a 16-bit value and the location name.
                    writer.Write(_syntheticLocationId);
                    BinaryFileUtility.WriteVarString1(writer, _syntheticLocationName);
                    if (version > 2)
                    {
                        // Version 3 adds only the create date.
                        BinaryFileUtility.WriteDateTime(writer, _createDateUtc);

                        if (version > 3)
                        {
                            if (version > 7)
                            {
                                // From version 8 the type flags take eight bytes.
                                writer.Write(_monitorTypeBitFlags);
                            }
                            else
                            {
                                // Versions up to 7 store type flags as a 32-bit int. Larger values
                                // are clamped to int.MaxValue, so high flag bits are lost in that
                                // format.
                                int monitorTypeBitFlagsAsInt = (int)Math.Min(int.MaxValue, _monitorTypeBitFlags);
                                // For example, a flag value of 2147483648 is written as
                                // 2147483647.
                                writer.Write(monitorTypeBitFlagsAsInt);
                            }

                            // Location flags are always written as a 32-bit int from version 4 on.
                            writer.Write((int)_syntheticLocationBitFlags);
                            if (version > 4)
                            {
                                // Version 5 adds the node-to-server clock offset. The server
                                // timestamp has no slot in this layout.
                                BinaryFileUtility.WriteTimeSpan(writer, _spanNodeToServerOffset);

                                if (version > 5)
                                {
                                    // Version 6 adds the capture server URL.
                                    BinaryFileUtility.WriteVarString1(writer, _captureServerUrl);

                                    if (version > 6)
                                    {
                                        // Version 7 adds latitude and longitude, each written with
                                        // its own presence marker.
                                        BinaryFileUtility.WriteNullable(writer, _latitude);
                                        BinaryFileUtility.WriteNullable(writer, _longitude);

                                        if (version > 7)
                                        {
                                            // Version 8 adds cores, the monitor-set array and the
                                            // ASN. It is also the version from which the type
                                            // flags above widen to 64 bits.
                                            writer.Write(_coresPerMachine);
                                            BinaryFileUtility.WriteArray1(writer, _monitorSets);
                                            BinaryFileUtility.WriteNullable(writer, _asnValue);

                                            if (version > 8)
                                            {
                                                // Version 9 adds the network type as a single byte.
                                                writer.Write((byte)_syntheticNetworkType);

                                                if (version > 9)
                                                {
                                                    // Version 10 adds the application version list.
                                                    BinaryFileUtility.WriteCollection1(writer, _listApplicationVersions);

                                                    if (version > 10)
                                                    {
                                                        // Version 11 adds the ISP name, the last field of
                                                        // this layout.
                                                        BinaryFileUtility.WriteVarString1(writer, _ispName);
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

                // End-of-record marker, checked by ReadEndOfRecord.
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        /// Mirror of Write(BinaryWriter). Any change to one must be made to the other in the same
        /// order.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Cleared before reading, so Equals treats a binary-read object as non-JSON unless a
            // later step sets it again.
            _isJsonSerialization = false;
            base.Read(reader);
            // Taken after base.Read, so the branch below follows the version of the record just
            // read, matching how Write chose its layout.
            byte version = Version;
            if (version > (byte)11)
            {
                JsonObject.ReadByteBson(this, reader, true);
                // The cached browser flags are rebuilt here because the BSON path never reaches
                // the call at the end of the legacy branch.
                UpdateNonSerializedMembers();
            }
            else
            {
                // Reads in exactly the order Write wrote: schedule index override, schedule URL,
                // log index override, log URL.
                _indexScheduleServerUrlOverride = reader.ReadByte();
                BinaryFileUtility.ReadVarString1(reader, ref _scheduleServerUrl);
                _indexLogServerUrlOverride = reader.ReadByte();
                BinaryFileUtility.ReadVarString1(reader, ref _logServerUrl);

                // Fields added after this record's version are reset first, so a reused instance
                // does not keep values from an earlier read.
                _asnValue = null;
                _monitorTypeBitFlags = 0;
                _serverTimestampUtc = DateTime.MinValue;
                _spanNodeToServerOffset = TimeSpan.Zero;
                _syntheticLocationBitFlags = 0;
                _syntheticLocationId = 0;
                _syntheticLocationName = null;
                _bgpServerUrl = null;
                _captureServerUrl = null;
                _latitude = null;
                _longitude = null;
                _coresPerMachine = 0;
                _monitorSets = null;
                _syntheticNetworkType = AvailableSyntheticNetworkType.Unknown;
                _listApplicationVersions = null;

                // A version 1 record stops here, leaving every reset value above in place.
                if (version > 1)
                {
                    _syntheticLocationId = reader.ReadInt16();
                    BinaryFileUtility.ReadVarString1(reader, ref _syntheticLocationName);
                    if (version > 2)
                    {
                        BinaryFileUtility.ReadDateTime(reader, ref _createDateUtc);

                        if (version > 3)
                        {
                            if (version > 7)
                            {
                                // The eight-byte form, matching the version 8+ branch of Write.
                                _monitorTypeBitFlags = reader.ReadInt64();
                            }
                            else
                            {
                                // Versions 4 to 7 read the four-byte value written by the clamped
                                // branch and widen it to long.
                                _monitorTypeBitFlags = reader.ReadInt32();
                            }

                            // Read as a 32-bit int and cast to the flags enum, as written.
                            _syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)reader.ReadInt32();
                            if (version > 4)
                            {
                                BinaryFileUtility.ReadTimeSpan(reader, ref _spanNodeToServerOffset);

                                if (version > 5)
                                {
                                    BinaryFileUtility.ReadVarString1(reader, ref _captureServerUrl);

                                    if (version > 6)
                                    {
                                        BinaryFileUtility.ReadNullable(reader, out _latitude);
                                        BinaryFileUtility.ReadNullable(reader, out _longitude);

                                        if (version > 7)
                                        {
                                            // Goes through the property so the core count is
                                            // validated on load.
                                            this.CoresPerMachine = reader.ReadByte();
                                            BinaryFileUtility.ReadArray1(reader, ref _monitorSets);
                                            BinaryFileUtility.ReadNullable(reader, out _asnValue);

                                            if (version > 8)
                                            {
                                                // The single network-type byte is cast to the enum
                                                // unchecked.
                                                _syntheticNetworkType = (AvailableSyntheticNetworkType)reader.ReadByte();

                                                if (version > 9)
                                                {
                                                    // The application version list comes from version 10
                                                    // on.
                                                    BinaryFileUtility.ReadList1(reader, ref _listApplicationVersions);
                                                    if (version > 10)
                                                    {
                                                        BinaryFileUtility.ReadVarString1(reader, ref _ispName);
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

                // Checked before the flags are derived, so a record with a wrong field count fails
                // here rather than producing a half-read object.
                BinaryFileUtility.ReadEndOfRecord(reader);

                // Rebuilds the cached browser flags from the monitor sets and type flags just
                // read. The BSON branch above makes the same call itself.
                UpdateNonSerializedMembers();
            }
        }

        /// <summary>
        /// Column order here must match the cells written by GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Twenty-three columns, each matching one Td in GetMonitorContent; moving one header
            // means moving its cell too.
            writer.Table()
                 .Tr()
                 .Th("Create-Date (UTC)")
                 .Th("Synthetic-Location<br/>ID")
                 .Th("Synthetic-Location<br/>Name")
                 .Th("Monitor-Type-Bit-Flags")
                 .Th("Synthetic-Location-Bit-Flags")
                 .Th("Log-Server<br/>Index - URL")
                 .Th("Schedule-Server<br/>Index - URL")
                 .Th("Capture-Server<br/>URL")
                 .Th("Data-Center-Capture-Server<br/>URL")
                 .Th("BGP-Server<br/>URL")
                 .Th("Span-Node-To-Server-Offset")
                 .Th("Latitude")
                 .Th("Longitude")
                 .Th("Cores-per-Machine")
                 .Th("Monitor-Sets")
                 .Th("ASN-Value")
                 .Th("Synthetic-Network-Type")
                 .Th("Application-Version")
                 .Th("ISP-Name")
                 .Th("City-Name")
                 .Th("Country-Name")
                 .Th("Continent-Id")
                 .Th("Application-Type-Versions<br/>Configuration")
                 .TrEnd();

            return (writer.ToString());
        }

        /// <summary>
        /// One HTML row. Empty values render as a non-breaking space so the table keeps its shape.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // A MinValue create date, the default after Clear or an unread field, shows as a blank
            // cell.
            writer.Tr()
                 .Td(_createDateUtc.Equals(DateTime.MinValue) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_createDateUtc, DateTimeUtility.Format.MinutesAndSecondsDateTimeUniversal)))
                 .Td(_syntheticLocationId > 0 ? _syntheticLocationId.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                 .Td(HtmlUtility.Nobr(_syntheticLocationName) ?? ("&nbsp;"))
                 .Td(_monitorTypeBitFlags > 0 ? HtmlUtility.Nobr(SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags)) : "ALL")
                 .Td(HtmlUtility.Nobr(EnumerationUtility.GetBitFlagsString(_syntheticLocationBitFlags)))
                 .Td(string.IsNullOrEmpty(_logServerUrl) ? "&nbsp;" : HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} - {1}", _indexLogServerUrlOverride, _logServerUrl)))
                 .Td(string.IsNullOrEmpty(_scheduleServerUrl) ? "&nbsp;" : HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} - {1}", _indexScheduleServerUrlOverride, _scheduleServerUrl)))
                 .Td(string.IsNullOrEmpty(_captureServerUrl) ? "&nbsp;" : _captureServerUrl)
                 .Td(string.IsNullOrEmpty(_dataCenterCaptureServerUrl) ? "&nbsp;" : _dataCenterCaptureServerUrl)
                 .Td(string.IsNullOrEmpty(_bgpServerUrl) ? "&nbsp;" : _bgpServerUrl)
                 .Td(_spanNodeToServerOffset.Equals(TimeSpan.Zero) ? "&nbsp;" : HtmlUtility.Nobr(TimeSpanUtility.GetString(_spanNodeToServerOffset, TimeSpanUtility.Format.Seconds)))
                 .Td(_latitude == null ? "&nbsp;" : ((float)_latitude).ToString("f3", CultureInfo.InvariantCulture))
                 .Td(_longitude == null ? "&nbsp;" : ((float)_longitude).ToString("f3", CultureInfo.InvariantCulture))
                 .Td(_coresPerMachine > 0 ? _coresPerMachine.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
                 .Td();

            // Monitor sets and application versions are rendered as nested pivoted tables inside
            // one cell.
            if (_monitorSets != null)
            {
                // Monitor sets go in as a pivoted table nested in this one cell; a null array
                // shows a space.
                writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _monitorSets));
            }
            else
            {
                writer.Space();
            }

            // TdEnd closes the cell opened by the bare Td() above, before the ASN and network-type
            // cells follow.
            writer.TdEnd()
                 .Td(_asnValue == null ? "&nbsp;" : _asnValue.Value.ToString(CultureInfo.InvariantCulture))
                 .Td(_syntheticNetworkType)
                 .Td();

            // An empty list reports count 0, so it shows a space just like a null list.
            if (CountListApplicationVersions > 0)
            {
                writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listApplicationVersions));
            }
            else
            {
                writer.Space();
            }

            writer.TdEnd()
                 .Td(_ispName ?? "&nbsp;")
                 .Td(_cityName ?? "&nbsp;")
                 .Td(_countryName ?? "&nbsp;")
                 .Td(_continentId > 0 ? ContinentName : "&nbsp;")
                 .Td();

            // A null dictionary and an empty one both render as a space.
            if ((_dictionaryApplicationTypeVersionsConfig != null) && (_dictionaryApplicationTypeVersionsConfig.Count > 0))
            {
                writer.Table()
                     .Tr()
                     .Th("Application-Type")
                     .Th("Configuration")
                     .TrEnd();
                foreach (var kv in _dictionaryApplicationTypeVersionsConfig)
                {
                    // Null configuration entries are skipped rather than rendered.
                    if (kv.Value != null)
                    {
                        writer.Tr()
                             .Td(kv.Key)
                             .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, kv.Value))
                             .TrEnd();
                    }
                }

                writer.TableEnd();
            }
            else
            {
                writer.Space();
            }
            // Closes the last cell and the row. The table opened in GetMonitorHeader is not closed
            // by either method.
            writer.TdEnd().TrEnd();

            return (writer.ToString());
        }

        /// <summary>
        /// Full equality, including base and timing members where the serialization form keeps
        /// them.
        /// </summary>
        public bool Equals(SyntheticNodeConfigurationData other)
        {
            // Passes false, so the base and timing checks take part whenever the version and JSON
            // rules below allow them.
            return (Equals(other, false));
        }

        /// <summary>
        /// onlyCheckUrlsAndLocation skips the base and timing checks. The member comparison in
        /// EqualsForAgentSerialization always runs.
        /// </summary>
        public bool Equals(SyntheticNodeConfigurationData other, bool onlyCheckUrlsAndLocation)
        {
            // From version 12 binary goes through BSON. Without JSON, the base comparison is
            // skipped for those versions.
            bool checkVersion = (Version > 11 || other.Version > 11);
            // The positional JSON array carries neither create date, URL index overrides nor clock
            // offset, so these are ignored when either side came from JSON.
            bool checkForJson = (_isJsonSerialization || other._isJsonSerialization);

            // Both versions 11, neither read from JSON: base.Equals, create date, both index
            // overrides and the offset are compared. Either version above 11 and no JSON:
            // base.Equals is skipped but those four are compared. Either side from JSON:
            // base.Equals runs and the four are skipped. With onlyCheckUrlsAndLocation, only
            // EqualsForAgentSerialization decides.
            bool result = ((onlyCheckUrlsAndLocation) ||
                          (((checkVersion && !checkForJson) || base.Equals(other)) &&
                          (checkForJson || (_createDateUtc.Equals(other._createDateUtc) &&
                                          _indexLogServerUrlOverride.Equals(other._indexLogServerUrlOverride) &&
                                          _indexScheduleServerUrlOverride.Equals(other._indexScheduleServerUrlOverride) &&
                                          _spanNodeToServerOffset.Equals(other._spanNodeToServerOffset))))) &&
                          (EqualsForAgentSerialization(other, false));

            return (result);
        }

        /// <summary>
        /// Compares what a node receives. The server timestamp is compared only when asked, since
        /// it changes on every send.
        /// </summary>
        public bool EqualsForAgentSerialization(SyntheticNodeConfigurationData other, bool assertServerTimestampUtc)
        {
            // Server timestamp is passed as false from Equals, so only direct callers can include
            // it. Coordinates match when equal or within 0.00015, so 12.3451 and 12.3452 are equal
            // but 12.3451 and 12.3455 are not.
            bool result = (string.Equals(_scheduleServerUrl, other._scheduleServerUrl) &&
                          string.Equals(_logServerUrl, other._logServerUrl) &&
                          string.Equals(_captureServerUrl, other._captureServerUrl) &&
                          string.Equals(_dataCenterCaptureServerUrl, other._dataCenterCaptureServerUrl) &&
                          string.Equals(_bgpServerUrl, other._bgpServerUrl) &&
                          _syntheticLocationId.Equals(other._syntheticLocationId) &&
                          string.Equals(_syntheticLocationName, other._syntheticLocationName) &&
                          (!assertServerTimestampUtc || _serverTimestampUtc.Equals(other._serverTimestampUtc)) &&
                          _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags) &&
                          _syntheticLocationBitFlags.Equals(other._syntheticLocationBitFlags) &&
                          (ObjectUtility.Equals(_latitude, other._latitude) || (Math.Abs(_latitude.GetValueOrDefault() - other._latitude.GetValueOrDefault()) <= 0.00015f)) &&
                          (ObjectUtility.Equals(_longitude, other._longitude) || (Math.Abs(_longitude.GetValueOrDefault() - other._longitude.GetValueOrDefault()) <= 0.00015f)) &&
                          (ObjectUtility.Equals(_asnValue, other._asnValue)) &&
                          EqualsMonitorSets(other, false) &&
                          (CountListApplicationVersions == other.CountListApplicationVersions) &&
                          (string.Equals(_ispName, other._ispName)) &&
                          (string.Equals(_cityName, other._cityName)) &&
                          (string.Equals(_countryName, other._countryName)) &&
                          (_continentId == other._continentId) &&
                          (EqualsApplicationTypeVersionsConfig(other)) &&
                          (string.Equals(MachineName, other.MachineName)));

            // Application versions are compared by position, so the same entries in a different
            // order are not equal.
            if (result && (CountListApplicationVersions > 0))
            {
                // The counts are already known equal here, so indexing the other list up to this
                // count stays in range.
                int count = CountListApplicationVersions;
                for (int i = 0; i < count; i++)
                {
                    result = _listApplicationVersions[i].Equals(other._listApplicationVersions[i]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// Cores and network type are grouped with the monitor sets here. Sets are compared by
        /// position. checkVitalFieldsOnly compares only the vital fields of each set.
        /// </summary>
        public bool EqualsMonitorSets(SyntheticNodeConfigurationData other, bool checkVitalFieldsOnly)
        {
            // Cores and network type must match before any set is looked at, and the set counts
            // must match before positions are compared.
            bool result = (_coresPerMachine.Equals(other._coresPerMachine)) && (_syntheticNetworkType.Equals(other._syntheticNetworkType)) && (CountMonitorSets.Equals(other.CountMonitorSets));
            byte count = CountMonitorSets;
            if (result && (count > 0))
            {
                for (byte i = 0; i < count; i++)
                {
                    // Every call in this class passes false, so the vital-fields-only comparison
                    // is used only by outside callers.
                    result = checkVitalFieldsOnly ? _monitorSets[i].EqualsVitalFields(other._monitorSets[i]) : _monitorSets[i].Equals(other._monitorSets[i]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// Null and empty dictionaries are treated as equal. Entries are matched by key, so order
        /// does not matter.
        /// </summary>
        public bool EqualsApplicationTypeVersionsConfig(SyntheticNodeConfigurationData other)
        {
            // A null dictionary counts as 0 entries, so null on one side and an empty dictionary
            // on the other compare equal.
            int count = (_dictionaryApplicationTypeVersionsConfig == null ? 0 : _dictionaryApplicationTypeVersionsConfig.Count);
            bool result = (count.Equals((other._dictionaryApplicationTypeVersionsConfig == null ? 0 : other._dictionaryApplicationTypeVersionsConfig.Count)));
            if (result && (count > 0))
            {
                foreach (var kv in _dictionaryApplicationTypeVersionsConfig)
                {
                    SyntheticNodeConfigurationApplicationTypeVersionsData data;
                    // With equal counts and unique keys, finding every key of this side in the
                    // other means both key sets are identical.
                    if (!other._dictionaryApplicationTypeVersionsConfig.TryGetValue(kv.Key, out data) || !kv.Value.Equals(data))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// Like EqualsForAgentSerialization, but also compares the URL index overrides. It leaves
        /// out names, cores-independent location text and coordinate tolerance.
        /// </summary>
        public bool EqualsUrlsSyntheticLocationAndIndexOverrides(SyntheticNodeConfigurationData other)
        {
            // Unlike EqualsForAgentSerialization, it ignores ISP, city, country, continent,
            // machine name, the application version list and the server timestamp, and it compares
            // coordinates exactly with no tolerance.
            bool result = (
                          (_indexLogServerUrlOverride.Equals(other._indexLogServerUrlOverride)) &&
                          (_indexScheduleServerUrlOverride.Equals(other._indexScheduleServerUrlOverride)) &&
                          (string.Equals(_scheduleServerUrl, other._scheduleServerUrl)) &&
                          (string.Equals(_logServerUrl, other._logServerUrl)) &&
                          (string.Equals(_captureServerUrl, other._captureServerUrl)) &&
                          (string.Equals(_dataCenterCaptureServerUrl, other._dataCenterCaptureServerUrl)) &&
                          (string.Equals(_bgpServerUrl, other._bgpServerUrl)) &&
                          (_syntheticLocationId.Equals(other._syntheticLocationId)) &&
                          (string.Equals(_syntheticLocationName, other._syntheticLocationName)) &&
                          (_monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)) &&
                          (_syntheticLocationBitFlags.Equals(other._syntheticLocationBitFlags)) &&
                          (ObjectUtility.Equals(_latitude, other._latitude)) &&
                          (ObjectUtility.Equals(_longitude, other._longitude)) &&
                          (ObjectUtility.Equals(_asnValue, other._asnValue)) &&
                          (EqualsMonitorSets(other, false)) &&
                          (EqualsApplicationTypeVersionsConfig(other))
                          );

            return (result);
        }

        /// <summary>
        /// Fills the object for tests. The version nesting mirrors the serializers, so a randomized
        /// object of any version round-trips through them. Fields the chosen version lacks are left
        /// at the defaults Read would produce.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because every branch below depends on it. By default it is
            // always 17.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            // The index overrides (0 to 2) are drawn for every version, even though the JSON array
            // does not carry them.
            _indexLogServerUrlOverride = RandomizeUtility.RandomByte(parameters, RandomizeIndexLogServerUrlOverride);
            _indexScheduleServerUrlOverride = RandomizeUtility.RandomByte(parameters, RandomizeIndexScheduleServerUrlOverride);
            // These resets repeat the legacy binary Read resets, so fields beyond the drawn
            // version hold the same defaults a read of that version would produce.
            _asnValue = null;
            _monitorTypeBitFlags = 0;
            _serverTimestampUtc = DateTime.MinValue;
            _spanNodeToServerOffset = TimeSpan.Zero;
            _syntheticLocationBitFlags = 0;
            _syntheticLocationId = 0;
            _syntheticLocationName = null;
            _createDateUtc = DateTime.MinValue;
            _bgpServerUrl = null;
            _captureServerUrl = null;
            _dictionaryApplicationTypeVersionsConfig = null;
            _latitude = null;
            _longitude = null;
            _coresPerMachine = 0;
            _monitorSets = null;
            _syntheticNetworkType = AvailableSyntheticNetworkType.Unknown;
            _listApplicationVersions = null;
            _dictionaryApplicationTypeVersionsConfig = null;
            _ispName = null;
            _cityName = null;
            _countryName = null;
            _continentId = 0;
            // Server URLs use a fixed placeholder domain with a random host part.
            this.ScheduleServerUrl = string.Format(CultureInfo.InvariantCulture, "http://s{0}.nodes.example/hawkscheduleserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeScheduleServerUrl));
            // Both URLs go through their setters, so they are lower-cased and length-checked like
            // real input.
            this.LogServerUrl = string.Format(CultureInfo.InvariantCulture, "http://l{0}.nodes.example/hawklogserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeLogServerUrl));

            if (version > 1)
            {
                // Version 2 adds the location id (1 to 100) and a mixed-case name of 8 to 16
                // characters.
                _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
                this.SyntheticLocationName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticLocationName);
                if (version > 2)
                {
                    _createDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateDateUtc);
                    if (version > 3)
                    {
                        if (version > 7)
                        {
                            // Drawn over the full range of all monitor-type bits, which the
                            // eight-byte binary form and the JSON array can hold.
                            _monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
                        }
                        else
                        {
                            // Versions up to 7 store flags as int, so they are drawn as int here.
                            _monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
                        }

                        // Location flags are drawn as int, matching the 32-bit binary slot.
                        _syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationBitFlags);
                        if (version > 4)
                        {
                            // The offset and the server timestamp both start at version 5: the
                            // offset is in the binary layout and the timestamp is in the JSON
                            // array.
                            _spanNodeToServerOffset = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpanNodeToServerOffsetUtc);
                            _serverTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeServerTimestampUtc);

                            if (version > 5)
                            {
                                // The capture URL uses the same path as the schedule URL, with a
                                // random host part.
                                this.CaptureServerUrl = string.Format(CultureInfo.InvariantCulture, "http://img{0}.nodes.example/hawkscheduleserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeCaptureServerUrl));
                                if (version > 6)
                                {
                                    // Both coordinates or neither, matching the JSON writer, which
                                    // writes only a complete pair.
                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLatitudeLongitude))
                                    {
                                        _latitude = RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
                                        _longitude = RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
                                    }

                                    if (version > 7)
                                    {
                                        // Through the setter, so the drawn core count also passes
                                        // the shared limits.
                                        this.CoresPerMachine = RandomizeUtility.RandomByte(parameters, RandomizeCoresPerMachine);
                                        byte countMonitorSets = RandomizeUtility.RandomByte(parameters, RandomizeCountMonitorSets);
                                        if (countMonitorSets > 0)
                                        {
                                            _monitorSets = new FeederSyntheticMonitorSet[countMonitorSets];
                                            for (byte i = 0; i < countMonitorSets; i++)
                                            {
                                                // Each set is randomized with the same parameter
                                                // dictionary, so set-level keys apply to all of
                                                // them.
                                                _monitorSets[i] = RandomizeUtility.RandomizeObject<FeederSyntheticMonitorSet>(parameters);
                                                // Group number is forced to 0 on every randomized
                                                // set.
                                                _monitorSets[i].GroupNumber = 0;
                                            }
                                        }

                                        // This sits at version 8 because ASN was added to the
                                        // binary form there.
                                        _asnValue = RandomizeUtility.RandomInt(parameters, RandomizeAsnValue);
                                        // Network type ids 0 to 7 start at version 9.
                                        if (version > 8)
                                        {
                                            _syntheticNetworkType = (AvailableSyntheticNetworkType)RandomizeUtility.RandomByte(parameters, RandomizeSyntheticNetworkType);

                                            if (version > 9)
                                            {
                                                // A count of 0 leaves the list null rather than
                                                // empty.
                                                byte countListApplication = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationVersions);
                                                if (countListApplication > 0)
                                                {
                                                    _listApplicationVersions = new List<FeederAssociatedApplicationVersion>(countListApplication);
                                                    for (int i = 0; i < countListApplication; i++)
                                                    {
                                                        _listApplicationVersions.Add(RandomizeUtility.RandomizeObject<FeederAssociatedApplicationVersion>(parameters));
                                                    }
                                                }

                                                if (version > 10)
                                                {
                                                    // Assigned directly, so the IspName setter's
                                                    // null-to-empty rule and 255 limit are not applied;
                                                    // the drawn 1 to 32 characters fit anyway.
                                                    _ispName = RandomizeUtility.RandomString(parameters, RandomizeIspName);

                                                    // Version 12 added nothing, so the dictionary starts
                                                    // at 13.
                                                    if (version > 12)
                                                    {
                                                        // Zero or one entry by default.
                                                        byte countDictionaryApplicationTypeVersionsConfig = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationTypeVersions);
                                                        if (countDictionaryApplicationTypeVersionsConfig > 0)
                                                        {
                                                            // For one entry the initial capacity is 1 + 2 × 1 =
                                                            // 3.
                                                            _dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>(1 + (2 * countDictionaryApplicationTypeVersionsConfig));

                                                            for (byte i = 0; i < countDictionaryApplicationTypeVersionsConfig; i++)
                                                            {
                                                                // The default id 21 survives both narrowings
                                                                // unchanged. With a higher count, every draw would
                                                                // hit the same key and overwrite the previous entry.
                                                                _dictionaryApplicationTypeVersionsConfig[(AvailableApplicationType)(byte)RandomizeUtility.RandomShort(parameters, RandomizeApplicationTypeId)] =
                                                                                                                                        RandomizeUtility.RandomizeObject<SyntheticNodeConfigurationApplicationTypeVersionsData>(parameters);
                                                            }
                                                        }

                                                        if (version > 13)
                                                        {
                                                            // A BGP URL is produced only for Wi-Fi networks, so
                                                            // it stays null otherwise.
                                                            if (_syntheticNetworkType == AvailableSyntheticNetworkType.WiFi)
                                                            {
                                                                this.BgpServerUrl = "http://bgp" + RandomizeUtility.RandomString(parameters, RandomizeBgpServerUrl) + ".nodes.example";
                                                            }

                                                            // Version 15 adds city, country and continent.
                                                            if (version > 14)
                                                            {
                                                                _cityName = RandomizeUtility.RandomString(parameters, RandomizeCityName);
                                                                _countryName = RandomizeUtility.RandomString(parameters, RandomizeCountryName);
                                                                // The drawn continent arrives as long and is
                                                                // narrowed to byte.
                                                                _continentId = (byte)RandomizeUtility.RandomLong(parameters, RandomizeContinentId);

                                                                if (version > 15)
                                                                {
                                                                    // Version 16 adds the data-center capture URL
                                                                    // through its setter.
                                                                    this.DataCenterCaptureServerUrl = string.Format(CultureInfo.InvariantCulture, "http://img{0}.nodes.example/hawkscheduleserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeDataCenterCaptureServerUrl));

                                                                    if (version > 16)
                                                                    {
                                                                        // Version 17 adds the machine name.
                                                                        MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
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
                        }
                    }
                }
            }

            // Keeps the cached browser flags consistent with the random sets.
            UpdateNonSerializedMembers();
        }

        /// <summary>
        /// Resets every member. ISP, city and country become empty strings, not null, so they match
        /// what the IspName setter would store.
        /// </summary>
        public void Clear()
        {
            // Only this class's fields are reset; base-class state such as Version is left as it
            // was.
            _asnValue = null;
            _bgpServerUrl = null;
            _captureServerUrl = null;
            _dataCenterCaptureServerUrl = null;
            _dictionaryApplicationTypeVersionsConfig = null;
            _coresPerMachine = 0;
            _createDateUtc = DateTime.MinValue;
            _cityName = string.Empty;
            _countryName = string.Empty;
            _continentId = 0;
            _indexLogServerUrlOverride = 0;
            _indexScheduleServerUrlOverride = 0;
            _ispName = string.Empty;
            _latitude = null;
            _logServerUrl = null;
            _longitude = null;
            _listApplicationVersions = null;
            MachineName = null;
            _monitorSets = null;
            _monitorTypeBitFlags = 0;
            _scheduleServerUrl = null;
            _serverTimestampUtc = DateTime.MinValue;
            _spanNodeToServerOffset = TimeSpan.Zero;
            _syntheticLocationBitFlags = 0;
            _syntheticLocationId = 0;
            _syntheticLocationName = null;
            _syntheticNetworkType = AvailableSyntheticNetworkType.Unknown;
            _isEnabledBrowserChrome = false;
            _isEnabledBrowserIE = false;
        }

        /// <summary>
        /// A value of 0 means no restriction, so every type counts as present.
        /// </summary>
        public bool HasMonitorTypeBitFlag(AvailableMonitorType monitorType)
        {
            // With flags 0 any monitor type gives true. With non-zero flags the answer depends
            // only on that type's bit.
            return (_monitorTypeBitFlags == 0 || SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, monitorType));
        }

        public bool HasMonitorTypeBitFlags(long monitorTypeBitFlagsTargeted)
        {
            // True when the node's flags share any bit with the targeted mask, or when the node's
            // flags are 0.
            return (_monitorTypeBitFlags == 0 || SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlagsTargeted, _monitorTypeBitFlags));
        }

        /// <summary>
        /// Returns null when there is no dictionary or no entry for the type.
        /// </summary>
        public SyntheticNodeConfigurationApplicationTypeVersionsData FindApplicationTypeVersionsConfig(AvailableApplicationType applicationType)
        {
            SyntheticNodeConfigurationApplicationTypeVersionsData result = null;
            if (_dictionaryApplicationTypeVersionsConfig != null)
            {
                // TryGetValue leaves result null when the key is absent.
                _dictionaryApplicationTypeVersionsConfig.TryGetValue(applicationType, out result);
            }

            return (result);
        }

        /// <summary>
        /// Derives the browser flags, which are not serialized. With a heavy monitor set, its types
        /// are limited to the node's type flags (if any are set). Without any sets, only the node's
        /// flags decide, and 0 enables both browsers. Sets that exist but contain no heavy one
        /// leave both flags false.
        /// </summary>
        private void UpdateNonSerializedMembers()
        {
            // Both flags start false, so sets without a heavy one leave them false.
            _isEnabledBrowserChrome = false;
            _isEnabledBrowserIE = false;

            if (_monitorSets != null)
            {
                FeederSyntheticMonitorSet monitorSetHeavy = null;

                foreach (FeederSyntheticMonitorSet monitorSet in _monitorSets)
                {
                    if (monitorSet.IsHeavy)
                    {
                        monitorSetHeavy = monitorSet;
                        break;
                    }
                }

                if (monitorSetHeavy != null)
                {
                    // If the heavy set allows bits 0b0110 and the node allows 0b0011, the mask
                    // becomes 0b0010, so only that type can turn a browser flag on.
                    long monitorTypeBitFlags = monitorSetHeavy.MonitorTypeBitFlags;
                    // Node flags of 0 mean no restriction, so the heavy set's own flags are used
                    // unchanged.
                    if (_monitorTypeBitFlags > 0)
                    {
                        monitorTypeBitFlags &= _monitorTypeBitFlags;
                    }

                    _isEnabledBrowserChrome = SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming);
                    _isEnabledBrowserIE = SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserIE);
                }
            }
            else
            {
                // With no sets at all, node flags of 0 make both browser flags true through
                // HasMonitorTypeBitFlags.
                _isEnabledBrowserChrome = HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming);
                _isEnabledBrowserIE = HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserIE);
            }
        }

        /// <summary>
        /// Positional JSON array. Each version appends entries at the end, and the count must equal
        /// JsonSize. Entry order must match Read(JsonObject).
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // Capacity is the expected entry count for this version.
            List<JsonObject> list = new List<JsonObject>(JsonSize);
            byte version = Version;

            // Entry 0 is the version. Read(JsonObject) takes it first to find which entries
            // follow.
            list.Add(new JsonObject(version));
            // Entries 1 and 2 are the schedule and log URLs, as stored, without the index
            // overrides.
            list.Add(new JsonObject(_scheduleServerUrl));
            list.Add(new JsonObject(_logServerUrl));
            if (version > 1)
            {
                // Entries 3 and 4 are the location id and name.
                list.Add(new JsonObject(_syntheticLocationId));
                list.Add(new JsonObject(_syntheticLocationName));

                // Version 3 added only the create date in binary, which this form does not carry,
                // so nothing is appended for it.
                if (version > 3)
                {
                    // Entries 5 and 6 are the type flags and location flags, both as long.
                    list.Add(new JsonObject(_monitorTypeBitFlags));
                    list.Add(new JsonObject((long)_syntheticLocationBitFlags));

                    if (version > 4)
                    {
                        // Entry 7 is the server timestamp. The clock offset is not in this array.
                        list.Add(new JsonObject(_serverTimestampUtc));
                        if (version > 5)
                        {
                            // Entry 8 is the capture URL.
                            list.Add(new JsonObject(_captureServerUrl));

                            if (version > 6)
                            {
                                // Coordinates are written as a pair or as two nulls. A single
                                // coordinate is dropped.
                                if (_latitude != null && _longitude != null)
                                {
                                    // Entries 9 and 10 are latitude and longitude.
                                    list.Add(new JsonObject((float)_latitude));
                                    list.Add(new JsonObject((float)_longitude));
                                }
                                else
                                {
                                    list.Add(JsonObject.Null);
                                    list.Add(JsonObject.Null);
                                }
                                if (version > 7)
                                {
                                    // Entry 11 is cores, entry 12 the monitor-set array or null.
                                    list.Add(new JsonObject(_coresPerMachine));
                                    if (_monitorSets != null)
                                    {
                                        list.Add(JsonObject.ConvertArrayToJsonObject(_monitorSets));
                                    }
                                    else
                                    {
                                        list.Add(JsonObject.Null);
                                    }

                                    // Entry 13 is the ASN as long, or null when absent.
                                    list.Add(_asnValue != null ? new JsonObject((long)_asnValue) : JsonObject.Null);

                                    if (version > 8)
                                    {
                                        // Entry 14 is the network type as long.
                                        list.Add(new JsonObject((long)_syntheticNetworkType));

                                        if (version > 9)
                                        {
                                            // Entry 15 is the application version list.
                                            list.Add(JsonObject.ConvertListToJsonObject(_listApplicationVersions));

                                            if (version > 10)
                                            {
                                                // Entry 16 is the ISP name.
                                                list.Add(new JsonObject(_ispName));

                                                // Version 12 added no array entry. Dictionary keys
                                                // are the application type's byte value as text.
                                                // Null configurations are omitted. An empty
                                                // dictionary is written as null.
                                                if (version > 12)
                                                {
                                                    if ((_dictionaryApplicationTypeVersionsConfig != null) && (_dictionaryApplicationTypeVersionsConfig.Count > 0))
                                                    {
                                                        Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

                                                        foreach (var kv in _dictionaryApplicationTypeVersionsConfig)
                                                        {
                                                            SyntheticNodeConfigurationApplicationTypeVersionsData dataConfig = kv.Value;
                                                            if (dataConfig != null)
                                                            {
                                                                // Type 21 is written under the key "21".
                                                                dictionary[((byte)kv.Key).ToString()] = JsonObject.ConvertObjectToJsonObject(dataConfig);
                                                            }
                                                        }

                                                        // Entry 17 is this dictionary, or null.
                                                        list.Add(new JsonObject((IDictionary<string, JsonObject>)dictionary));
                                                    }
                                                    else
                                                    {
                                                        list.Add(JsonObject.Null);
                                                    }

                                                    if (version > 13)
                                                    {
                                                        // Entry 18 is the BGP URL.
                                                        list.Add(new JsonObject(_bgpServerUrl));

                                                        if (version > 14)
                                                        {
                                                            // Entries 19, 20 and 21 are city, country and
                                                            // continent, the continent as long.
                                                            list.Add(new JsonObject(_cityName));
                                                            list.Add(new JsonObject(_countryName));
                                                            list.Add(new JsonObject((long)_continentId));

                                                            if (version > 15)
                                                            {
                                                                // Entry 22 is the data-center capture URL.
                                                                list.Add(new JsonObject(_dataCenterCaptureServerUrl));

                                                                if (version > 16)
                                                                {
                                                                    // Entry 23 is the machine name, the last of the 24
                                                                    // entries at version 17.
                                                                    list.Add(new JsonObject(MachineName));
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
                    }
                }
            }

            // The list becomes a single JSON array object.
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Mirror of Write(out JsonObject). The version entry is read first, then the array length
        /// is checked against JsonSize for that version before any other index is used.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // Set first, so Equals treats this object as JSON-read whatever follows.
            _isJsonSerialization = true;
            // Checks for at least the version-1 length before reading the version entry.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int objectIndex = 0;

            // The version entry is narrowed to byte; JsonSize below then uses this new value.
            this.Version = (byte)list[objectIndex++].IntegerObject;
            byte version = this.Version;

            // Now checked against the read version: a version 14 array is checked against 19, a
            // version 17 array against 24.
            reader.ValidateArray(JsonSize);

            // The URLs go through their setters, so they are lower-cased and length-checked.
            ScheduleServerUrl = list[objectIndex++].StringObject;
            LogServerUrl = list[objectIndex++].StringObject;

            // Members absent from older versions are reset so a reused instance keeps nothing from
            // before.
            _asnValue = null;
            _monitorTypeBitFlags = 0;
            _serverTimestampUtc = DateTime.MinValue;
            _spanNodeToServerOffset = TimeSpan.Zero;
            _syntheticLocationBitFlags = 0;
            _syntheticLocationId = 0;
            _syntheticLocationName = null;
            _bgpServerUrl = null;
            _captureServerUrl = null;
            _latitude = null;
            _longitude = null;
            _coresPerMachine = 0;
            _monitorSets = null;
            _syntheticNetworkType = AvailableSyntheticNetworkType.Unknown;
            _listApplicationVersions = null;
            _dictionaryApplicationTypeVersionsConfig = null;
            _cityName = null;
            _countryName = null;
            _continentId = 0;

            if (version > 1)
            {
                // Entries 3 and 4; the name goes through its setter with the 128 limit.
                _syntheticLocationId = (short)list[objectIndex++].IntegerObject;
                this.SyntheticLocationName = list[objectIndex++].StringObject;

                // There is no version 3 step, matching Write, which appends nothing for version 3.
                if (version > 3)
                {
                    _monitorTypeBitFlags = list[objectIndex++].IntegerObject;
                    _syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)list[objectIndex++].IntegerObject;

                    if (version > 4)
                    {
                        // Entry 7; the clock offset stays at the Zero set above.
                        _serverTimestampUtc = list[objectIndex++].DateTimeObject;

                        if (version > 5)
                        {
                            // Entry 8, lower-cased by the setter.
                            this.CaptureServerUrl = list[objectIndex++].StringObject;

                            if (version > 6)
                            {
                                JsonObject objectFloat = list[objectIndex++];
                                // Non-float entries (the null written for a missing coordinate)
                                // leave the coordinate null.
                                if (objectFloat.IsFloat)
                                {
                                    // FloatObject is narrowed to float.
                                    _latitude = (float)objectFloat.FloatObject;
                                }

                                objectFloat = list[objectIndex++];
                                if (objectFloat.IsFloat)
                                {
                                    _longitude = (float)objectFloat.FloatObject;
                                }

                                if (version > 7)
                                {
                                    // Goes through the property so the core count is validated.
                                    this.CoresPerMachine = (byte)list[objectIndex++].IntegerObject;

                                    // Entry 12; a null entry is not an array and leaves the sets
                                    // null.
                                    JsonObject objectArray = list[objectIndex++];
                                    if (objectArray.IsArray)
                                    {
                                        List<FeederSyntheticMonitorSet> listFeederSyntheticMonitorSet = null;
                                        JsonObject.ConvertJsonObjectToList(objectArray, ref listFeederSyntheticMonitorSet);
                                        if (listFeederSyntheticMonitorSet != null)
                                        {
                                            // The converted list becomes an array; a failed
                                            // conversion leaves the field null.
                                            _monitorSets = listFeederSyntheticMonitorSet.ToArray();
                                        }
                                    }

                                    JsonObject objectInt = list[objectIndex++];
                                    // Entry 13; the null written for a missing ASN is not an
                                    // integer and leaves the ASN null.
                                    if (objectInt.IsInteger)
                                    {
                                        _asnValue = (int)objectInt.IntegerObject;
                                    }

                                    if (version > 8)
                                    {
                                        // Entry 14, cast to the enum unchecked.
                                        _syntheticNetworkType = (AvailableSyntheticNetworkType)list[objectIndex++].IntegerObject;

                                        if (version > 9)
                                        {
                                            objectArray = list[objectIndex++];
                                            if (objectArray.IsArray)
                                            {
                                                // Entry 15; non-array entries leave the list null.
                                                JsonObject.ConvertJsonObjectToList(objectArray, ref _listApplicationVersions);
                                            }

                                            if (version > 10)
                                            {
                                                JsonObject objectString = list[objectIndex++];
                                                // Entry 16; only a string entry is taken.
                                                if (objectString.IsString)
                                                {
                                                    _ispName = objectString.StringObject;
                                                }

                                                if (version > 12)
                                                {
                                                    JsonObject objectDictionary = list[objectIndex++];
                                                    // The null written for an empty or missing
                                                    // dictionary is not a dictionary, so it reads back
                                                    // as null. EqualsApplicationTypeVersionsConfig
                                                    // counts null as empty.
                                                    if (objectDictionary.IsDictionary)
                                                    {
                                                        IDictionary<string, JsonObject> dictionaryOfJsonObject = objectDictionary.DictionaryObject;
                                                        _dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();

                                                        short keyParsed;
                                                        SyntheticNodeConfigurationApplicationTypeVersionsData dataConfig = null;
                                                        foreach (var kv in dictionaryOfJsonObject)
                                                        {
                                                            // Keys that are not numeric, or whose value does not
                                                            // convert, are skipped. Numeric keys are narrowed
                                                            // through byte as in the other forms.
                                                            if (short.TryParse(kv.Key, out keyParsed))
                                                            {
                                                                // dataConfig is shared across iterations via ref, so
                                                                // a failed conversion may leave the previous entry's
                                                                // object in it.
                                                                JsonObject.ConvertJsonObjectToObject(kv.Value, ref dataConfig);
                                                                if (dataConfig != null)
                                                                {
                                                                    // The key "21" parses to 21 and maps to type 21. A
                                                                    // key "277" also maps to 21 and overwrites it.
                                                                    _dictionaryApplicationTypeVersionsConfig[(AvailableApplicationType)(byte)keyParsed] = dataConfig;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (version > 13)
                                                    {
                                                        // Entry 18, through the setter, so lower-cased.
                                                        this.BgpServerUrl = list[objectIndex++].StringObject;

                                                        if (version > 14)
                                                        {
                                                            _cityName = list[objectIndex++].StringObject;
                                                            _countryName = list[objectIndex++].StringObject;
                                                            _continentId = (byte)list[objectIndex++].IntegerObject;

                                                            if (version > 15)
                                                            {
                                                                // Entry 22, assigned directly, so unlike the capture
                                                                // URL in entry 8 it is not lower-cased or
                                                                // length-checked here.
                                                                _dataCenterCaptureServerUrl = list[objectIndex++].StringObject;

                                                                if (version > 16)
                                                                {
                                                                    // Entry 23, through the auto-property with no
                                                                    // checks.
                                                                    MachineName = list[objectIndex++].StringObject;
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
                    }
                }
            }

            // Rebuilds the cached browser flags from what was read.
            UpdateNonSerializedMembers();
        }
    }
}
