/*
 * Holds one synthetic location's settings and converts them between a SyntheticLocation data row,
 * JSON dictionaries, a versioned binary layout and an HTML monitor table. The inherited Version
 * picks the layout: Write, Read, Equals, Randomize and GetMonitorContent all branch on it.
 * Versions above 14 go through BSON, while lower ones use a nested field-by-field chain that Write
 * and Read must keep in the same order. Read and Randomize call ClearLight before their
 * version-gated steps, so fields that a lower version lacks fall back to defaults. The int
 * SyntheticLocationBitFlags feeds many boolean properties through HasSyntheticLocationFlag.
 * IsTargetingMonitorType combines the monitor-type flags, the network type and the monitor sets
 * found through FeederSyntheticMonitorSetJob.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// CompareTo orders instances by Id alone and Key exposes that same Id, yet Equals compares
	/// nearly every field plus the contents of the restricted lists. Two objects with the same Id
	/// can therefore sort side by side and still be unequal. Clone returns a copy whose
	/// RestrictedIPData lists hold new RestrictedIPData instances, so the copy's entries are not
	/// shared with the source.
	/// </summary>
	[DataContract]
	public class FeederSyntheticLocation : BaseVersionedData, ICloneable, IComparable<FeederSyntheticLocation>, IDataValidator, IEquatable<FeederSyntheticLocation>, IIsActive, IKey, IName, IRandomize
	{
		/// <summary>
		/// This is the highest layout version the class handles. Randomize's deepest branch tests
		/// 18 &lt; version, so at this value it also draws InternetServiceRegionId. Binary records
		/// of any version above 14, this one included, are written as BSON instead of the field
		/// chain.
		/// </summary>
		public const byte CurrentVersionValue = 19;
		public const string ClassName = "FeederSyntheticLocation";
		/// <summary>
		/// Each key is ClassName followed by a member name. The matching static RandomizeParameter
		/// below is built with it, and string setters such as AsnName pass the same key to
		/// ConfigParameter.SetMember.
		/// </summary>
		public const string RandomizeAsnValueKey = ClassName + ".AsnValue";
		public const string RandomizeAsnNameKey = ClassName + ".AsnName";
		public const string RandomizeBgpServerUrlKey = ClassName + ".BgpServerUrl";
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		public const string RandomizeContinentIdKey = ClassName + ".ContinentId";
		public const string RandomizeCoresPerMachineKey = ClassName + ".CoresPerMachine";
		public const string RandomizeCountRestrictedIPDataKey = ClassName + ".CountRestrictedIPData";
		public const string RandomizeCountRestrictedMachinesKey = ClassName + ".CountRestrictedMachines";
		public const string RandomizeCountryIdKey = ClassName + ".CountryId";
		public const string RandomizeCountryNameKey = ClassName + ".CountryName";
		public const string RandomizeGeographyCityIdKey = ClassName + ".GeographyCityId";
		public const string RandomizeGeographyCityLatitudeKey = ClassName + ".GeographyCityLatitude";
		public const string RandomizeGeographyCityLongitudeKey = ClassName + ".GeographyCityLongitude";
		public const string RandomizeGeographyCityNameKey = ClassName + ".GeographyCityName";
		public const string RandomizeHasGeographyCityLatitudeLongitudeKey = ClassName + ".HasGeographyCityLatitudeLongitude";
		public const string RandomizeHasNodeToNodeAddressKey = ClassName + ".HasNodeToNodeAddress";
		public const string RandomizeIdKey = ClassName + ".Id";
		public const string RandomizeInternetServiceProviderIdKey = ClassName + ".InternetServiceProviderId";
		public const string RandomizeInternetServiceProviderNameKey = ClassName + ".InternetServiceProviderName";
		public const string RandomizeInternetServiceRegionIdKey = ClassName + ".InternetServiceRegionId";
		public const string RandomizeIsActiveKey = ClassName + ".IsActive";
		public const string RandomizeLocationFacilityIdKey = ClassName + ".LocationFacilityId";
		public const string RandomizeLocationFacilityNameKey = ClassName + ".LocationFacilityName";
		public const string RandomizeLogServerUrlKey = ClassName + ".LogServerUrl";
		public const string RandomizeMaxExecutingAgentsKey = ClassName + ".MaxExecutingAgents";
		public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
		public const string RandomizeNameKey = ClassName + ".Name";
		public const string RandomizeNodeToNodeAddressKey = ClassName + ".NodeToNodeAddress";
		public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
		public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
		public const string RandomizeRestrictedMachineKey = ClassName + ".RestrictedMachine";
		public const string RandomizeStateIdKey = ClassName + ".StateId";
		public const string RandomizeStateNameKey = ClassName + ".StateName";
		public const string RandomizeSyntheticLocationBitFlagsKey = ClassName + ".SyntheticLocationBitFlags";
		public const string RandomizeSyntheticMonitorPackageIdKey = ClassName + ".SyntheticMonitorPackageId";
		public const string RandomizeSyntheticNetworkTypeIdKey = ClassName + ".SyntheticNetworkTypeId";
		public const string RandomizeSyntheticOperatingSystemTypeIdKey = ClassName + ".SyntheticOperatingSystemTypeId";
		public const string RandomizeSyntheticPopulationIdKey = ClassName + ".SyntheticPopulationId";
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// Min cores per machine if not zero
		/// </summary>
		public const byte CoresPerMachineMin = 0;

		/// <summary>
		/// Max cores per machine
		/// </summary>
		public const byte CoresPerMachineMax = 16;

		/// <summary>
		/// Short dictionary keys used by both the JSON Write and Read. Both sides look fields up
		/// only through these constants, so renaming one changes the stored key, and Read will not
		/// find data written under the old key. Two members sharing a key would collide in the same
		/// dictionary.
		/// </summary>
		private const string JsonKeyAsnName = "AN";
		private const string JsonKeyAsnValue = "AV";
		private const string JsonKeyBgpServerUrl = "BS";
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyContinentId = "CI";
		private const string JsonKeyCoresPerMachine = "CP";
		private const string JsonKeyCountryId = "C";
		private const string JsonKeyCountryName = "CN";
		private const string JsonKeyGeographyCityId = "GC";
		private const string JsonKeyGeographyCityLatitude = "G";
		private const string JsonKeyGeographyCityLongitude = "GCL";
		private const string JsonKeyGeographyCityName = "GCN";
		private const string JsonKeyId = "ID";
		private const string JsonKeyInternetServiceProviderId = "IS";
		private const string JsonKeyInternetServiceProviderName = "I";
		private const string JsonKeyInternetServiceRegionId = "ISR";
		private const string JsonKeyIsActive = "A";
		private const string JsonKeyListRestrictedIPData = "LI";
		/// <summary>
		/// Although named for the machine list, this key is written from and read into
		/// _listRestrictedMachineData, which holds RestrictedIPData entries. The string list
		/// _listRestrictedMachines has no JSON key at all.
		/// </summary>
		private const string JsonKeyListRestrictedMachines = "LM";
		private const string JsonKeyLocationFacilityId = "LF";
		private const string JsonKeyLocationFacilityName = "LFN";
		private const string JsonKeyLogServerUrl = "LS";
		private const string JsonKeyMaxExecutingAgents = "ME";
		private const string JsonKeyMonitorTypeBitFlags = "MT";
		private const string JsonKeyName = "N";
		private const string JsonKeyNodeToNodeAddress = "NNA";
		private const string JsonKeyObjectId = "OI";
		private const string JsonKeyObjectTypeId = "OT";
		private const string JsonKeyStateId = "SI";
		private const string JsonKeyStateName = "SN";
		private const string JsonKeySyntheticLocationBitFlags = "SL";
		private const string JsonKeySyntheticMonitorPackageId = "SM";
		private const string JsonKeySyntheticNetworkTypeId = "S";
		private const string JsonKeySyntheticOperatingSystemTypeId = "SO";
		private const string JsonKeySyntheticPopulationId = "SP";

		/// <summary>
		/// Default parameters for Randomize, one per randomized member, each built with its key
		/// constant above. Some receive two numbers and others a longer run of values;
		/// RandomizeUtility decides how each one is used.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAsnValue = new RandomizeParameter(RandomizeAsnValueKey, 100, 999);
		private static readonly RandomizeParameter RandomizeAsnName = new EnglishStringRandomizeParameter(RandomizeAsnNameKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeBgpServerUrl = new EnglishStringRandomizeParameter(RandomizeBgpServerUrlKey, RandomizeStringCase.CaseInsensitive, 1, 5);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
		private static readonly RandomizeParameter RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, 1, 7);
		/// <summary>
		/// The randomized cores value is later assigned through the CoresPerMachine setter, so it
		/// also passes CoresPerMachineLimits.Validate.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCoresPerMachine = new RandomizeParameter(RandomizeCoresPerMachineKey, 0, 0, 0, 0, 0, 1, 2, 4, 8, 16);
		private static readonly RandomizeParameter RandomizeCountRestrictedIPData = new RandomizeParameter(RandomizeCountRestrictedIPDataKey, 1, 5);
		private static readonly RandomizeParameter RandomizeCountRestrictedMachines = new RandomizeParameter(RandomizeCountRestrictedMachinesKey, 0, 3);
		private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 200);
		private static readonly RandomizeParameter RandomizeCountryName = new EnglishStringRandomizeParameter(RandomizeCountryNameKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeGeographyCityId = new RandomizeParameter(RandomizeGeographyCityIdKey, 0, 0, 0, 0, 0, 1, 1, 1, 2, 3);
		private static readonly RandomizeParameter RandomizeGeographyCityLatitude = new RandomizeParameter(RandomizeGeographyCityLatitudeKey, -180, 180);
		private static readonly RandomizeParameter RandomizeGeographyCityLongitude = new RandomizeParameter(RandomizeGeographyCityLongitudeKey, -180, 180);
		private static readonly RandomizeParameter RandomizeGeographyCityName = new EnglishStringRandomizeParameter(RandomizeGeographyCityNameKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeHasGeographyCityLatitudeLongitude = new BooleanRandomizeParameter(RandomizeHasGeographyCityLatitudeLongitudeKey);
		private static readonly RandomizeParameter RandomizeHasNodeToNodeAddress = new BooleanRandomizeParameter(RandomizeHasNodeToNodeAddressKey);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeInternetServiceProviderId = new RandomizeParameter(RandomizeInternetServiceProviderIdKey, 0, 0, 0, 0, 0, 1, 1, 1, 2, 3);
		private static readonly RandomizeParameter RandomizeInternetServiceProviderName = new EnglishStringRandomizeParameter(RandomizeInternetServiceProviderNameKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeInternetServiceRegionId = new RandomizeParameter(RandomizeInternetServiceRegionIdKey, 1, 4);
		private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
		private static readonly RandomizeParameter RandomizeLocationFacilityId = new RandomizeParameter(RandomizeLocationFacilityIdKey, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7);
		private static readonly RandomizeParameter RandomizeLocationFacilityName = new EnglishStringRandomizeParameter(RandomizeLocationFacilityNameKey, RandomizeStringCase.CaseInsensitive, 8, 16);
		private static readonly RandomizeParameter RandomizeLogServerUrl = new EnglishStringRandomizeParameter(RandomizeLogServerUrlKey, RandomizeStringCase.CaseInsensitive, 1, 5);
		private static readonly RandomizeParameter RandomizeMaxExecutingAgents = new RandomizeParameter(RandomizeMaxExecutingAgentsKey, 0, 15);
		/// <summary>
		/// Built from SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags for the ITE monitor
		/// type. Randomize turns a drawn 0 into null, which IsTargetingMonitorType reads as every
		/// monitor type.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0, 0, 0, 0, SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.ITE));
		private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeNodeToNodeAddress = new EnglishStringRandomizeParameter(RandomizeNodeToNodeAddressKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, (byte) AvailableObjectType.Customer, (byte) AvailableObjectType.Customer, (byte) AvailableObjectType.Customer, (byte) AvailableObjectType.Customer, (byte) AvailableObjectType.Customer, (byte) AvailableObjectType.Reseller, (byte) AvailableObjectType.Client, (byte) AvailableObjectType.Division);
		private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
		private static readonly RandomizeParameter RandomizeRestrictedMachine = new EnglishStringRandomizeParameter(RandomizeRestrictedMachineKey, RandomizeStringCase.Uppercase, 16, 24);
		private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeStateName = new EnglishStringRandomizeParameter(RandomizeStateNameKey, RandomizeStringCase.CaseInsensitive, 8, 24);
		private static readonly RandomizeParameter RandomizeSyntheticLocationBitFlags = new RandomizeParameter(RandomizeSyntheticLocationBitFlagsKey, 0, 4095);
		private static readonly RandomizeParameter RandomizeSyntheticMonitorPackageId = new RandomizeParameter(RandomizeSyntheticMonitorPackageIdKey, 1, 100);
		private static readonly RandomizeParameter RandomizeSyntheticNetworkTypeId = new RandomizeParameter(RandomizeSyntheticNetworkTypeIdKey, 0, 7);
		private static readonly RandomizeParameter RandomizeSyntheticOperatingSystemTypeId = new RandomizeParameter(RandomizeSyntheticOperatingSystemTypeIdKey, 0, 0, 0, 0, 1);
		private static readonly RandomizeParameter RandomizeSyntheticPopulationId = new RandomizeParameter(RandomizeSyntheticPopulationIdKey, 1, 20);
		/// <summary>
		/// Built from CurrentVersionValue. Randomize sets Version from this parameter before any
		/// other draw, because every later branch there tests the version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>
		/// Backing fields for the serialized members. Read, both Write methods, the copy
		/// constructor and Equals address them directly, so a new member needs matching lines in
		/// each of them and in the version chain.
		/// </summary>
		private bool _isActive;
		private byte _continentId;
		private byte _coresPerMachine;
		/// <summary>
		/// Objects made with the parameterless or Id constructors start as Customer. The
		/// SyntheticLocation constructor uses 0 instead when the row's ObjectTypeId is null, and
		/// ClearLight does not touch this field.
		/// </summary>
		private byte _objectTypeId = (byte) AvailableObjectType.Customer;
		private byte _syntheticNetworkTypeId;
		private byte _syntheticOperatingSystemTypeId;
		private DateTime _changeDate;
		/// <summary>
		/// Null means no coordinates. GetMonitorContent skips the Latitude and Longitude rows for
		/// null, and Randomize leaves both null unless its HasGeographyCityLatitudeLongitude draw
		/// comes out true.
		/// </summary>
		private float? _geographyCityLatitude;
		private float? _geographyCityLongitude;
		private int? _asnValue;
		/// <summary>
		/// Range object built from CoresPerMachineMin (0), a middle argument of 0, and
		/// CoresPerMachineMax (16). The CoresPerMachine setter routes every assignment through its
		/// Validate.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits CoresPerMachineLimits = new ConfigParameterIntegerLimits(CoresPerMachineMin, 0, CoresPerMachineMax);
		private int _geographyCityId;
		private int _internetServiceProviderId;
		private int _locationFacilityId;
		private int _objectId;
		private int _syntheticLocationBitFlags;
		private int? _syntheticMonitorPackageId;
		/// <summary>
		/// Null and empty both count as having no entries. The Count properties report 0 for null,
		/// and the copy constructor leaves its copy null when the source list is empty.
		/// </summary>
		private List<RestrictedIPData> _listRestrictedIPData;
		private List<RestrictedIPData> _listRestrictedMachineData;
		/// <summary>
		/// String form of the restricted machines, upper-cased when added through
		/// AddRestrictedMachine. The binary layout up to version 14 stores this list. Equals and
		/// GetMonitorContent switch to _listRestrictedMachineData above version 14, and
		/// GetRestrictedMachineData converts this list when the other one is null.
		/// </summary>
		private List<string> _listRestrictedMachines;
		/// <summary>
		/// Null means no restriction. IsTargetingMonitorType treats null as targeting every type,
		/// and GetMonitorContent prints ALL for both null and 0.
		/// </summary>
		private long? _monitorTypeBitFlags;
		private short _countryId;
		private short _id;
		private short _stateId;
		private short _syntheticPopulationId;
		private string _asnName;
		private string _bgpServerUrl;
		private string _countryName;
		private string _geographyCityName;
		private string _internetServiceProviderName;
		private string _locationFacilityName;
		private string _logServerUrl;
		private string _name;
		private string _nodeToNodeAddress;
		private string _stateName;
		private ushort _maxExecutingAgents;

		/// <summary>
		/// ASN
		/// </summary>
		[DataMember]
		public int? AsnValue
		{
			// Stored without checks. GetMonitorContent shows the ASN rows only when this has a
			// value.
			get { return _asnValue; }
			set { _asnValue = value; }
		}

		/// <summary>
		/// ASN Name
		/// </summary>
		[DataMember]
		public string AsnName
		{
			get { return _asnName; }
			// The ref to the backing field, the 255 limit and the key are handed to
			// ConfigParameter.SetMember. Most string setters below follow this pattern, each with
			// its own limit and options.
			set { ConfigParameter.SetMember(ref _asnName, value, 255, RandomizeAsnNameKey); }
		}

		/// <summary>
		/// Bgp Server Url
		/// </summary>
		[DataMember]
		public string BgpServerUrl
		{
			get { return _bgpServerUrl; }
			// Same call as AsnName, plus the Empty2Null option, which LogServerUrl also uses. The
			// SyntheticLocation constructor goes through this setter instead of writing the field.
			set { ConfigParameter.SetMember(ref _bgpServerUrl, value, 255, RandomizeBgpServerUrlKey, ConfigParameter.SetMemberOptions.Empty2Null); }
		}

		/// <summary>
		/// Change Date
		/// </summary>
		[DataMember]
		public DateTime ChangeDate
		{
			get { return _changeDate; }
			set { _changeDate = value; }
		}

		/// <summary>
		/// Continent ID
		/// </summary>
		[DataMember]
		public byte ContinentId
		{
			get { return _continentId; }
			set { _continentId = value; }
		}

		/// <summary>
		/// Cores per Machine
		/// </summary>
		[DataMember]
		public byte CoresPerMachine
		{
			get { return _coresPerMachine; }
			// Every assignment passes through CoresPerMachineLimits.Validate. The
			// SyntheticLocation constructor and Randomize use this setter, while both Read methods
			// and the copy constructor write _coresPerMachine directly and skip the check.
			set { _coresPerMachine = CoresPerMachineLimits.Validate(value); }
		}

		/// <summary>
		/// Country ID
		/// </summary>
		[DataMember]
		public short CountryId
		{
			get { return _countryId; }
			set { _countryId = value; }
		}

		/// <summary>
		/// Country Name
		/// </summary>
		[DataMember]
		public string CountryName
		{
			get { return _countryName; }
			set { ConfigParameter.SetMember(ref _countryName, value, 255, RandomizeCountryNameKey); }
		}

		/// <summary>
		/// Counter Restricted IP Data
		/// </summary>
		public int CountRestrictedIPData
		{
			// A null list reports 0, so Equals and callers can compare counts without null checks.
			// The two counts below behave the same way.
			get { return _listRestrictedIPData?.Count ?? 0; }
		}

		/// <summary>
		/// Counter Restricted Machine Data
		/// </summary>
		public int CountRestrictedMachineData
		{
			get { return _listRestrictedMachineData?.Count ?? 0; }
		}

		/// <summary>
		/// Counter Restricted Machines
		/// </summary>
		public int CountRestrictedMachines
		{
			get { return _listRestrictedMachines?.Count ?? 0; }
		}

		/// <summary>
		/// Does Validate IP Address
		/// </summary>
		public bool DoValidateIPAddress
		{
			// Like the Is... flag properties below, this reads one bit of
			// _syntheticLocationBitFlags through a public static HasFlag helper. The instance
			// property and the static form therefore give the same answer for the same bitfield.
			get { return HasFlagValidateIPAddress(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Geography City ID
		/// </summary>
		[DataMember]
		public int GeographyCityId
		{
			get { return _geographyCityId; }
			set { _geographyCityId = value; }
		}

		/// <summary>
		/// Geography City latitude
		/// </summary>
		[DataMember]
		public float? GeographyCityLatitude
		{
			get { return _geographyCityLatitude; }
			set { _geographyCityLatitude = value; }
		}

		/// <summary>
		/// Geography City longitude
		/// </summary>
		[DataMember]
		public float? GeographyCityLongitude
		{
			get { return _geographyCityLongitude; }
			set { _geographyCityLongitude = value; }
		}

		public string GeographyCityLatitudeLongitudeString
		{
			// Formatting is left to FeederCountryStateCity.GetLatitudeLongitudeString, which
			// receives both nullable values as stored, nulls included.
			get { return FeederCountryStateCity.GetLatitudeLongitudeString(_geographyCityLatitude, _geographyCityLongitude); }
		}

		public string ContinentName
		{
			// Casts the byte to AvailableContinent. For a value with no named member,
			// Enum.ToString returns the number as text; an undefined 42, for example, gives "42".
			get { return ((AvailableContinent) ContinentId).ToString(); }
		}

		/// <summary>
		/// Geography City Name
		/// </summary>
		[DataMember]
		public string GeographyCityName
		{
			get { return _geographyCityName; }
			set { ConfigParameter.SetMember(ref _geographyCityName, value, 255, RandomizeGeographyCityNameKey); }
		}

		/// <summary>
		/// ID
		/// </summary>
		[DataMember]
		public short Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Internet Service Provider ID
		/// </summary>
		[DataMember]
		public int InternetServiceProviderId
		{
			get { return _internetServiceProviderId; }
			set { _internetServiceProviderId = value; }
		}

		/// <summary>
		/// ISP Name
		/// </summary>
		[DataMember]
		public string InternetServiceProviderName
		{
			get { return _internetServiceProviderName; }
			// Uses a limit of 32, well below the 255 that most other name setters pass.
			set { ConfigParameter.SetMember(ref _internetServiceProviderName, value, 32, RandomizeInternetServiceProviderNameKey); }
		}

		/// <summary>
		/// Internet Service Region ID
		/// </summary>
		[DataMember]
		public byte InternetServiceRegionId { get; set; }

		/// <summary>
		/// Active State
		/// </summary>
		[DataMember]
		public bool IsActive
		{
			get
			{
				// Reports active when the stored flag is set and the Paused bit is clear.
				// Otherwise the FeederSyntheticLocationJob singleton decides: with no instance the
				// result is false. With an instance, an active-but-paused location counts as
				// active when LoadPaused is set, and any location, even an inactive one, counts as
				// active when LoadActiveOnly is false. Example: _isActive true, Paused bit set and
				// LoadPaused true gives true; the same with LoadPaused false and LoadActiveOnly
				// true gives false.
				bool result = _isActive && !IsPaused;
				if (!result)
				{
					FeederSyntheticLocationJob syntheticLocationJob = FeederSyntheticLocationJob.Instance;
					result = syntheticLocationJob != null && ((_isActive && syntheticLocationJob.LoadPaused) || !syntheticLocationJob.LoadActiveOnly);
				}

				return result;
			}
			// The setter stores only the raw flag. Read it back through IsActiveActual to avoid
			// the pause and job adjustments above.
			set { _isActive = value; }
		}

		public bool IsActiveActual
		{
			// Raw stored flag. This is the value that Write, Equals and IsDataValid use.
			get { return _isActive; }
		}

		/// <summary>
		/// Is Allowed Emulated+ Feeding
		/// </summary>
		public bool IsAllowedEmulatedPlusFeeding
		{
			// Allowed when its bit is set, and also when the whole bitfield is 0, because its
			// static helper passes doesZeroMeanTrue.
			get { return HasFlagAllowedEmulatedPlusFeeding(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed Extra Verbosity
		/// </summary>
		public bool IsAllowedExtraVerbosity
		{
			get { return HasFlagExtraVerbosity(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Force SSL Usage
		/// </summary>
		public bool IsAllowedForceSslUsage
		{
			get { return HasFlagForceSslUsage(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Force Data Center Capture URL Usage
		/// </summary>
		public bool IsAllowedForceDataCenterCaptureUrlUsage
		{
			get { return HasFlagForceDataCenterCaptureUrl(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed Heartbeat
		/// </summary>
		public bool IsAllowedHeartbeat
		{
			// The heartbeat helper has no zero default, so a location with a bitfield of 0 reports
			// false here but true for IsAllowedInstant and IsAllowedSchedule.
			get { return HasFlagAllowedHeartbeat(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed Instant
		/// </summary>
		public bool IsAllowedInstant
		{
			get { return HasFlagAllowedInstant(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed IPv6
		/// </summary>
		public bool IsAllowedIPv6
		{
			get { return HasFlagAllowedIPv6(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed Recency Balancing
		/// </summary>
		public bool IsAllowedRecencyBalancing
		{
			get { return HasFlagAllowedRecencyBalancing(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed Schedule
		/// </summary>
		public bool IsAllowedSchedule
		{
			get { return HasFlagAllowedSchedule(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Allowed Streaming
		/// </summary>
		public bool IsAllowedStreaming
		{
			get { return HasFlagAllowedStreaming(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Emulator
		/// </summary>
		public bool IsEmulator
		{
			get { return HasFlagIsEmulator(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Excluded from Sonar ISP Outages
		/// </summary>
		public bool IsExcludedFromSonarIspOutages
		{
			// Calls the general helper directly with SonarDisableFor and no zero default, so a
			// bitfield of 0 gives false.
			get { return HasSyntheticLocationFlag(_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.SonarDisableFor); }
		}

		/// <summary>
		/// Is Explict Target
		/// </summary>
		public bool IsExplicitTarget
		{
			get { return HasFlagIsExplicitTarget(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Paused
		/// </summary>
		public bool IsPaused
		{
			// Also consulted by the IsActive getter, where a set Paused bit makes the first test
			// fail even when the stored flag is true.
			get { return HasFlagPaused(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Public Node
		/// </summary>
		public bool IsPublic
		{
			// Decided by ObjectTypeId alone; no location bit flag plays a part.
			get { return (AvailableObjectType) _objectTypeId == AvailableObjectType.Public; }
		}

		/// <summary>
		/// Is Prevent Auto Retry
		/// </summary>
		public bool IsPreventAutoRetry
		{
			get { return HasFlagPreventAutoRetry(_syntheticLocationBitFlags); }
		}

		/// <summary>
		/// Is Synthetic Network Type Backbone
		/// </summary>
		public bool IsSyntheticNetworkTypeBackbone
		{
			// Each single network-type property casts the stored byte to
			// AvailableSyntheticNetworkType and compares it with one member. A byte with no named
			// member therefore makes all of these single checks false.
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.Backbone; }
		}

		/// <summary>
		/// Is Synthetic Network Type Bgp
		/// </summary>
		public bool IsSyntheticNetworkTypeBgp
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.Bgp; }
		}

		/// <summary>
		/// Is Synthetic Network Type LastMile
		/// </summary>
		public bool IsSyntheticNetworkTypeLastMile
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.LastMile; }
		}

		/// <summary>
		/// Is Synthetic Network Type Enterprise
		/// </summary>
		public bool IsSyntheticNetworkTypeEnterprise
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.Enterprise; }
		}

		/// <summary>
		/// Is Synthetic Network Type Enterprise Any
		/// </summary>
		public bool IsSyntheticNetworkTypeEnterpriseAny
		{
			// True for Enterprise or EnterpriseLight. GetMonitorContent combines it with
			// IsSyntheticNetworkTypePrivate to decide whether to show MaxExecutingAgents.
			get { return IsSyntheticNetworkTypeEnterprise || IsSyntheticNetworkTypeEnterpriseLight; }
		}

		/// <summary>
		/// Is Synthetic Network Type Enterprise Any Or Private
		/// </summary>
		public bool IsSyntheticNetworkTypeEnterpriseAnyOrPrivate
		{
			get { return IsSyntheticNetworkTypeEnterpriseAny || IsSyntheticNetworkTypePrivate; }
		}

		/// <summary>
		/// Is Synthetic Network Type Enterprise Light
		/// </summary>
		public bool IsSyntheticNetworkTypeEnterpriseLight
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.EnterpriseLight; }
		}

		/// <summary>
		/// Is Synthetic Network Type Private
		/// </summary>
		public bool IsSyntheticNetworkTypePrivate
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.Private; }
		}

		/// <summary>
		/// Is Synthetic Network Type Public Cloud
		/// </summary>
		public bool IsSyntheticNetworkTypePublicCloud
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.PublicCloud; }
		}

		public bool IsPublicAndNotInCloud
		{
			// Public objects on the PublicCloud network type give false; Public objects on any
			// other network type give true.
			get { return IsPublic && !IsSyntheticNetworkTypePublicCloud; }
		}

		/// <summary>
		/// Is Synthetic Network Type Wep Page Test
		/// </summary>
		public bool IsSyntheticNetworkTypeWepPageTest
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.WebPageTest; }
		}

		/// <summary>
		/// Is Synthetic Network Type Wireless
		/// </summary>
		public bool IsSyntheticNetworkTypeWireless
		{
			get { return (AvailableSyntheticNetworkType) _syntheticNetworkTypeId == AvailableSyntheticNetworkType.Wireless; }
		}

		/// <summary>
		/// Is Synthetic OperatingSystem Type Linux
		/// </summary>
		public bool IsSyntheticOperatingSystemTypeLinux
		{
			// The only operating-system check on the class; any other stored value simply gives
			// false.
			get { return (AvailableSyntheticOperatingSystemType) _syntheticOperatingSystemTypeId == AvailableSyntheticOperatingSystemType.Linux; }
		}

		/// <summary>
		/// List of Restricted IP Data
		/// </summary>
		[DataMember]
		public List<RestrictedIPData> ListRestrictedIPData
		{
			get { return _listRestrictedIPData; }
			// The setters in this group store the given list itself, so later changes by the
			// caller show up in this object.
			set { _listRestrictedIPData = value; }
		}

		/// <summary>
		/// List Restricted Machine Data
		/// </summary>
		[DataMember]
		public List<RestrictedIPData> ListRestrictedMachineData
		{
			get { return _listRestrictedMachineData; }
			set { _listRestrictedMachineData = value; }
		}

		/// <summary>
		/// List Restricted Machines
		/// </summary>
		[DataMember]
		public List<string> ListRestrictedMachines
		{
			get { return _listRestrictedMachines; }
			set { _listRestrictedMachines = value; }
		}

		/// <summary>
		/// Location Facility ID
		/// </summary>
		[DataMember]
		public int LocationFacilityId
		{
			get { return _locationFacilityId; }
			set { _locationFacilityId = value; }
		}

		/// <summary>
		/// Location Facility Name
		/// </summary>
		[DataMember]
		public string LocationFacilityName
		{
			get { return _locationFacilityName; }
			// Passes a limit of 128, the same limit Name uses.
			set { ConfigParameter.SetMember(ref _locationFacilityName, value, 128, RandomizeLocationFacilityNameKey); }
		}

		/// <summary>
		/// Log Server Url
		/// </summary>
		[DataMember]
		public string LogServerUrl
		{
			get { return _logServerUrl; }
			// Uses Empty2Null like BgpServerUrl. Randomize assigns through this setter with a URL
			// built around its random fragment.
			set { ConfigParameter.SetMember(ref _logServerUrl, value, 255, RandomizeLogServerUrlKey, ConfigParameter.SetMemberOptions.Empty2Null); }
		}

		/// <summary>
		/// Get or Set Max Executing Agents
		/// </summary>
		[DataMember]
		public ushort MaxExecutingAgents
		{
			get { return _maxExecutingAgents; }
			// Stored as given. The SyntheticLocation constructor raises negative row values to 0
			// before they get here.
			set { _maxExecutingAgents = value; }
		}

		/// <summary>
		/// Monitor Type Bit Flags
		/// </summary>
		[DataMember]
		public long? MonitorTypeBitFlags
		{
			get { return _monitorTypeBitFlags; }
			set { _monitorTypeBitFlags = value; }
		}

		/// <summary>
		/// Name
		/// </summary>
		[DataMember]
		public string Name
		{
			get { return _name; }
			// Name is the only setter here that passes Trim and TrimIfLonger, with a 128 limit.
			// The SyntheticLocation constructor writes _name directly, so those options are not
			// applied there.
			set { ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.TrimIfLonger); }
		}

		/// <summary>
		/// Node To Node Address
		/// </summary>
		[DataMember]
		public string NodeToNodeAddress
		{
			get { return _nodeToNodeAddress; }
			set { ConfigParameter.SetMember(ref _nodeToNodeAddress, value, 255, RandomizeNodeToNodeAddressKey); }
		}

		/// <summary>
		/// Object ID
		/// </summary>
		[DataMember]
		public int ObjectId
		{
			get { return _objectId; }
			set { _objectId = value; }
		}

		/// <summary>
		/// Object Type
		/// </summary>
		public AvailableObjectType ObjectType
		{
			// A plain cast of the stored byte, used by VerifyObjectIds. Values with no enum member
			// pass through unchanged.
			get { return (AvailableObjectType) _objectTypeId; }
		}

		/// <summary>
		/// Object Type ID
		/// </summary>
		[DataMember]
		public byte ObjectTypeId
		{
			get { return _objectTypeId; }
			set { _objectTypeId = value; }
		}

		/// <summary>
		/// State ID
		/// </summary>
		[DataMember]
		public short StateId
		{
			get { return _stateId; }
			set { _stateId = value; }
		}

		/// <summary>
		/// State Name
		/// </summary>
		[DataMember]
		public string StateName
		{
			get { return _stateName; }
			set { ConfigParameter.SetMember(ref _stateName, value, 255, RandomizeStateNameKey); }
		}

		/// <summary>
		/// Synthetic Location Bit Flags
		/// </summary>
		[DataMember]
		public int SyntheticLocationBitFlags
		{
			get { return _syntheticLocationBitFlags; }
			// Stored without validation. Every HasFlag-based property reads this value on each
			// call, so changing it changes all of them at once.
			set { _syntheticLocationBitFlags = value; }
		}

		/// <summary>
		/// Synthetic Monitor Package ID
		/// </summary>
		[DataMember]
		public int? SyntheticMonitorPackageId
		{
			get { return _syntheticMonitorPackageId; }
			set { _syntheticMonitorPackageId = value; }
		}

		/// <summary>
		/// Synthetic NetworkType ID
		/// </summary>
		[DataMember]
		public byte SyntheticNetworkTypeId
		{
			get { return _syntheticNetworkTypeId; }
			set { _syntheticNetworkTypeId = value; }
		}

		/// <summary>
		/// Synthetic Operating System Type ID
		/// </summary>
		[DataMember]
		public byte SyntheticOperatingSystemTypeId
		{
			get { return _syntheticOperatingSystemTypeId; }
			set { _syntheticOperatingSystemTypeId = value; }
		}

		/// <summary>
		/// Synthetic Population ID
		/// </summary>
		[DataMember]
		public short SyntheticPopulationId
		{
			get { return _syntheticPopulationId; }
			set { _syntheticPopulationId = value; }
		}

		#region IVersionedData

		/// <summary>
		/// The version number
		/// </summary>
		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		#endregion // IVersionedData

		#region IBoundData

		/// <summary>
		/// IDictionary capacity to use when assessing IJsonSerializable methods.
		/// </summary>
		public override int DictionaryCapacity
		{
			get { return 59; }
		}

		#endregion

		#region IKey

		public object Key
		{
			// Boxes the short Id, so the key's runtime type is short, not int. A boxed int with
			// the same value does not compare equal to it under object.Equals.
			get { return _id; }
		}

		#endregion // IKey

		#region construction

		/// <summary>
		/// Leaves every field at its default, except _objectTypeId, which its initializer sets to
		/// Customer. _isActive starts false here, unlike after ClearLight, which sets it true.
		/// </summary>
		public FeederSyntheticLocation()
		{
		}

		/// <summary>
		/// Sets only the Id; everything else matches the parameterless constructor.
		/// </summary>
		public FeederSyntheticLocation(short id)
		{
			_id = id;
		}

		/// <summary>
		/// Fills only the columns present on the SyntheticLocation row. Country, continent, state,
		/// city name, ISP name, ASN name and facility name stay unset here; AssignCountry and
		/// AssignGeographyCity can supply some of them afterwards.
		/// </summary>
		public FeederSyntheticLocation(SyntheticLocation data)
		{
			_id = data.Id;
			// A StatusTypeId of 0 is taken as active; any other value stores false.
			_isActive = data.StatusTypeId == 0;
			_name = data.Name;
			_changeDate = data.ChangeDate;
			// Nullable row columns collapse to 0, so a missing value and a real 0 can no longer be
			// told apart. ObjectTypeId also becomes 0 here rather than the Customer default.
			_syntheticPopulationId = data.SyntheticPopulationId ?? 0;
			_objectTypeId = data.ObjectTypeId ?? 0;
			_objectId = data.ObjectId ?? 0;
			_internetServiceProviderId = data.InternetServiceProviderId;
			_geographyCityId = data.GeographyCityId;
			// These go through property setters, so SetMember and its options apply to them; Name,
			// set above, is written to its field without that step.
			BgpServerUrl = data.BgpServerUrl;
			LogServerUrl = data.LogServerUrl;
			_monitorTypeBitFlags = data.MonitorTypeBitFlags;
			_syntheticLocationBitFlags = data.SyntheticLocationBitFlags ?? 0;
			_syntheticNetworkTypeId = data.SyntheticNetworkTypeId;
			_syntheticOperatingSystemTypeId = data.SyntheticOperatingSystemTypeId;
			// Uses the setter so that CoresPerMachineLimits.Validate sees the row's value, with
			// null treated as 0.
			CoresPerMachine = data.CoresPerMachine ?? 0;
			_syntheticMonitorPackageId = data.SyntheticMonitorPackageId;
			_asnValue = data.AsnValue;
			_locationFacilityId = data.LocationFacilityId ?? 0;
			// Negative counts become 0 before the cast, so a row value of -3 stores 0 and 5 stores
			// 5. Without Math.Max, the unchecked cast would wrap -3 to 65533.
			MaxExecutingAgents = (ushort) Math.Max((short) 0, data.MaxExecutingAgents);
			NodeToNodeAddress = data.NodeToNodeAddress;
		}

		/// <summary>
		/// Copies each member of this class after passing copyFrom to the base constructor. Clone
		/// uses this constructor.
		/// </summary>
		public FeederSyntheticLocation(FeederSyntheticLocation copyFrom) :
			base(copyFrom)
		{
			_asnName = copyFrom._asnName;
			_asnValue = copyFrom._asnValue;
			_bgpServerUrl = copyFrom._bgpServerUrl;
			_changeDate = copyFrom._changeDate;
			_continentId = copyFrom._continentId;
			_coresPerMachine = copyFrom._coresPerMachine;
			_countryId = copyFrom._countryId;
			_countryName = copyFrom._countryName;
			_geographyCityId = copyFrom._geographyCityId;
			_geographyCityLatitude = copyFrom._geographyCityLatitude;
			_geographyCityLongitude = copyFrom._geographyCityLongitude;
			_geographyCityName = copyFrom._geographyCityName;
			_id = copyFrom._id;
			_internetServiceProviderId = copyFrom._internetServiceProviderId;
			_internetServiceProviderName = copyFrom._internetServiceProviderName;
			InternetServiceRegionId = copyFrom.InternetServiceRegionId;
			_isActive = copyFrom._isActive;

			// RestrictedIPData entries are rebuilt with their own copy constructor, so the two
			// objects do not share entry instances. A null or empty source list leaves this list
			// null.
			int count = copyFrom._listRestrictedIPData?.Count ?? 0;
			if (0 < count)
			{
				_listRestrictedIPData = new List<RestrictedIPData>(count);
				foreach (RestrictedIPData restrictedIPData in copyFrom._listRestrictedIPData)
				{
					_listRestrictedIPData.Add(new RestrictedIPData(restrictedIPData));
				}
			}

			count = copyFrom._listRestrictedMachineData?.Count ?? 0;
			if (0 < count)
			{
				_listRestrictedMachineData = new List<RestrictedIPData>(count);
				foreach (RestrictedIPData restrictedMachineData in copyFrom._listRestrictedMachineData)
				{
					_listRestrictedMachineData.Add(new RestrictedIPData(restrictedMachineData));
				}
			}

			count = copyFrom._listRestrictedMachines?.Count ?? 0;
			if (0 < count)
			{
				// Strings are immutable, so copying the list itself keeps the two objects
				// independent.
				_listRestrictedMachines = new List<string>(copyFrom._listRestrictedMachines);
			}

			_locationFacilityId = copyFrom._locationFacilityId;
			_locationFacilityName = copyFrom._locationFacilityName;
			_logServerUrl = copyFrom._logServerUrl;
			_maxExecutingAgents = copyFrom._maxExecutingAgents;
			_monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
			_name = copyFrom._name;
			_nodeToNodeAddress = copyFrom._nodeToNodeAddress;
			_objectId = copyFrom._objectId;
			_objectTypeId = copyFrom._objectTypeId;
			_stateId = copyFrom._stateId;
			_stateName = copyFrom._stateName;
			_syntheticLocationBitFlags = copyFrom._syntheticLocationBitFlags;
			_syntheticMonitorPackageId = copyFrom._syntheticMonitorPackageId;
			_syntheticNetworkTypeId = copyFrom._syntheticNetworkTypeId;
			_syntheticOperatingSystemTypeId = copyFrom._syntheticOperatingSystemTypeId;
			_syntheticPopulationId = copyFrom._syntheticPopulationId;
		}

		#endregion // construction

		#region static methods

		/// <summary>
		/// Delegates to RandomizeUtility, passing the requested version together with this class's
		/// CurrentVersionValue and RandomizeVersionKey.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public static bool VerifyObjectIds(FeederSyntheticLocation feederSyntheticLocation, FeederDivision feederDivision)
		{
			return VerifyObjectIds(feederSyntheticLocation.ObjectType, feederSyntheticLocation.ObjectId, feederDivision);
		}

		/// <summary>
		/// Checks that a location's owner fields fit a division. Customer requires the division
		/// itself to be of Customer type; OrgLogical and OrgLogicalAccessController require the
		/// division's ObjectId to equal objectId; Division requires the division's Id to equal
		/// objectId. Every other object type passes. Example: Division with objectId 12 against a
		/// division whose Id is 12 gives true, and Reseller gives true whatever the division holds.
		/// </summary>
		public static bool VerifyObjectIds(AvailableObjectType objectType, int objectId, FeederDivision feederDivision)
		{
			bool result = true;

			switch (objectType)
			{
				case AvailableObjectType.Customer:
					result = feederDivision.ObjectTypeId == (byte) AvailableObjectType.Customer;
					break;

				case AvailableObjectType.OrgLogical:
				case AvailableObjectType.OrgLogicalAccessController:
					result = feederDivision.ObjectId == objectId;
					break;

				case AvailableObjectType.Division:
					result = feederDivision.Id == objectId;
					break;
			}

			return result;
		}

		/// <summary>
		/// This helper and the AllowEmulatedPlusFeeding, AllowFeoFeeding, AllowInstant,
		/// AllowRecencyBalancing and AllowSchedule helpers pass doesZeroMeanTrue. A location with
		/// no bits set at all is therefore treated as allowing these; the remaining helpers report
		/// false for 0.
		/// </summary>
		public static bool HasFlagsAllowedBulkPlus(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowBulkPlus, doesZeroMeanTrue: true);
		}

		public static bool HasFlagAllowedEmulatedPlusFeeding(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowEmulatedPlusFeeding, doesZeroMeanTrue: true);
		}

		public static bool HasFlagAllowedFeoFeeding(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowFeoFeeding, doesZeroMeanTrue: true);
		}

		/// <summary>
		/// No zero default here, so a bitfield of 0 gives false, unlike the instant and schedule
		/// checks.
		/// </summary>
		public static bool HasFlagAllowedHeartbeat(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowHeartbeat);
		}

		public static bool HasFlagAllowedInstant(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowInstant, doesZeroMeanTrue: true);
		}

		public static bool HasFlagAllowedRecencyBalancing(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowRecencyBalancing, doesZeroMeanTrue: true);
		}

		public static bool HasFlagAllowedSchedule(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowSchedule, doesZeroMeanTrue: true);
		}

		public static bool HasFlagAllowedStreaming(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowStreaming);
		}

		public static bool HasFlagExtraVerbosity(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.ExtraVerbosity);
		}

		public static bool HasFlagForceSslUsage(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.UseSslDefault);
		}

		public static bool HasFlagAllowedIPv6(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.AllowIPv6);
		}

		public static bool HasFlagPaused(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.Paused);
		}

		public static bool HasFlagValidateIPAddress(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.ValidateIPAddress);
		}

		public static bool HasFlagForceDataCenterCaptureUrl(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.ForceDataCenterCaptureUrl);
		}

		public static bool HasFlagIsExplicitTarget(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.ExplicitTarget);
		}

		public static bool HasFlagPreventAutoRetry(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.PreventAutoRetry);
		}

		public static bool HasFlagIsEmulator(int syntheticLocationBitFlags)
		{
			return HasSyntheticLocationFlag(syntheticLocationBitFlags, AvailableSyntheticLocationFlags.IsEmulator);
		}

		/// <summary>
		/// Masks the bitfield with the flag's int value and tests for a positive result. With
		/// doesZeroMeanTrue it also accepts a bitfield that is entirely 0. Example: bits 0 with
		/// doesZeroMeanTrue gives true, but a bitfield holding only some other flag gives false
		/// even with doesZeroMeanTrue, because the default applies only when no bit at all is set.
		/// </summary>
		public static bool HasSyntheticLocationFlag(int syntheticLocationBitFlags, AvailableSyntheticLocationFlags flag, bool doesZeroMeanTrue = false)
		{
			return 0 < (syntheticLocationBitFlags & (int) flag) || (doesZeroMeanTrue && syntheticLocationBitFlags == 0);
		}

		#endregion // static methods

		#region ICloneable

		public object Clone()
		{
			// Goes through the copy constructor, so the clone's RestrictedIPData lists hold new
			// entries and its string list is a separate list.
			return new FeederSyntheticLocation(this);
		}

		#endregion

		#region IComparable<FeederSyntheticLocation>

		public int CompareTo(FeederSyntheticLocation other)
		{
			// Orders by Id only. other is dereferenced, so a null argument throws
			// NullReferenceException.
			return _id.CompareTo(other._id);
		}

		#endregion // IComparable<FeederSyntheticLocation>

		#region IDataValidator

		public bool IsDataValid()
		{
			// Requires a positive Id. When the stored flag is active, it also requires a positive
			// population, a non-empty name and a ChangeDate other than DateTime.MinValue. An
			// inactive location with Id 7 and nothing else set is valid; an active one with
			// population 0 is not.
			return ((0 < _id)
				&& (!_isActive || (
					(0 < _syntheticPopulationId)
					&& !string.IsNullOrEmpty(_name)
					&& !_changeDate.Equals(DateTime.MinValue))
				)
			);
		}

		#endregion // IDataValidator

		#region IJsonSerializable

		/// <summary>
		/// Write data to JSON.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Writes the backing fields under their short keys whatever the Version, so IsActive
			// is stored as the raw flag and the string machine list is not written.
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			builder.AddEntry(JsonKeyAsnName, _asnName)
				.AddEntry(JsonKeyAsnValue, _asnValue)
				.AddEntry(JsonKeyBgpServerUrl, _bgpServerUrl)
				.AddEntry(JsonKeyChangeDate, _changeDate)
				.AddEntry(JsonKeyContinentId, _continentId)
				.AddEntry(JsonKeyCoresPerMachine, _coresPerMachine)
				.AddEntry(JsonKeyCountryId, _countryId)
				.AddEntry(JsonKeyCountryName, _countryName)
				.AddEntry(JsonKeyGeographyCityId, _geographyCityId)
				.AddEntry(JsonKeyGeographyCityLatitude, _geographyCityLatitude)
				.AddEntry(JsonKeyGeographyCityLongitude, _geographyCityLongitude)
				.AddEntry(JsonKeyGeographyCityName, _geographyCityName)
				.AddEntry(JsonKeyId, _id)
				.AddEntry(JsonKeyInternetServiceProviderId, _internetServiceProviderId)
				.AddEntry(JsonKeyInternetServiceProviderName, _internetServiceProviderName)
				.AddEntry(JsonKeyInternetServiceRegionId, InternetServiceRegionId)
				.AddEntry(JsonKeyIsActive, _isActive)
				.AddEntry(JsonKeyListRestrictedIPData, _listRestrictedIPData)
				.AddEntry(JsonKeyListRestrictedMachines, _listRestrictedMachineData)
				.AddEntry(JsonKeyLocationFacilityId, _locationFacilityId)
				.AddEntry(JsonKeyLocationFacilityName, _locationFacilityName)
				.AddEntry(JsonKeyLogServerUrl, _logServerUrl)
				.AddEntry(JsonKeyMaxExecutingAgents, _maxExecutingAgents)
				.AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
				.AddEntry(JsonKeyName, _name)
				.AddEntry(JsonKeyNodeToNodeAddress, _nodeToNodeAddress)
				.AddEntry(JsonKeyObjectId, _objectId)
				.AddEntry(JsonKeyObjectTypeId, _objectTypeId)
				.AddEntry(JsonKeyStateId, _stateId)
				.AddEntry(JsonKeyStateName, _stateName)
				.AddEntry(JsonKeySyntheticLocationBitFlags, _syntheticLocationBitFlags)
				.AddEntry(JsonKeySyntheticMonitorPackageId, _syntheticMonitorPackageId)
				.AddEntry(JsonKeySyntheticNetworkTypeId, _syntheticNetworkTypeId)
				.AddEntry(JsonKeySyntheticOperatingSystemTypeId, _syntheticOperatingSystemTypeId)
				.AddEntry(JsonKeySyntheticPopulationId, _syntheticPopulationId);
		}

		/// <summary>
		/// Read data from JSON.
		/// </summary>
		/// <param name="reader">the reader.</param>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// Assigns each field straight from the dictionary and bypasses the property setters,
			// so the SetMember limits and CoresPerMachineLimits do not apply to values read this
			// way. _listRestrictedMachines is left as it was.
			JsonDeserializer builder = new JsonDeserializer(reader);
			_asnName = builder.GetString(JsonKeyAsnName);
			_asnValue = builder.GetIntNullable(JsonKeyAsnValue);
			_bgpServerUrl = builder.GetString(JsonKeyBgpServerUrl);
			_changeDate = builder.GetDateTime(JsonKeyChangeDate);
			_continentId = builder.GetByte(JsonKeyContinentId);
			_coresPerMachine = builder.GetByte(JsonKeyCoresPerMachine);
			_countryId = builder.GetShort(JsonKeyCountryId);
			_countryName = builder.GetString(JsonKeyCountryName);
			_geographyCityId = builder.GetInt(JsonKeyGeographyCityId);
			_geographyCityLatitude = builder.GetFloatNullable(JsonKeyGeographyCityLatitude);
			_geographyCityLongitude = builder.GetFloatNullable(JsonKeyGeographyCityLongitude);
			_geographyCityName = builder.GetString(JsonKeyGeographyCityName);
			_id = builder.GetShort(JsonKeyId);
			_internetServiceProviderId = builder.GetInt(JsonKeyInternetServiceProviderId);
			_internetServiceProviderName = builder.GetString(JsonKeyInternetServiceProviderName);
			InternetServiceRegionId = builder.GetByte(JsonKeyInternetServiceRegionId);
			_isActive = builder.GetBool(JsonKeyIsActive);
			builder.GetListWithObjects(JsonKeyListRestrictedIPData, out _listRestrictedIPData);
			builder.GetListWithObjects(JsonKeyListRestrictedMachines, out _listRestrictedMachineData);
			_locationFacilityId = builder.GetInt(JsonKeyLocationFacilityId);
			_locationFacilityName = builder.GetString(JsonKeyLocationFacilityName);
			_logServerUrl = builder.GetString(JsonKeyLogServerUrl);
			_maxExecutingAgents = builder.GetUShort(JsonKeyMaxExecutingAgents);
			_monitorTypeBitFlags = builder.GetLongNullable(JsonKeyMonitorTypeBitFlags);
			_name = builder.GetString(JsonKeyName);
			_nodeToNodeAddress = builder.GetString(JsonKeyNodeToNodeAddress);
			_objectId = builder.GetInt(JsonKeyObjectId);
			_objectTypeId = builder.GetByte(JsonKeyObjectTypeId);
			_stateId = builder.GetShort(JsonKeyStateId);
			_stateName = builder.GetString(JsonKeyStateName);
			_syntheticLocationBitFlags = builder.GetInt(JsonKeySyntheticLocationBitFlags);
			_syntheticMonitorPackageId = builder.GetIntNullable(JsonKeySyntheticMonitorPackageId);
			_syntheticNetworkTypeId = builder.GetByte(JsonKeySyntheticNetworkTypeId);
			_syntheticOperatingSystemTypeId = builder.GetByte(JsonKeySyntheticOperatingSystemTypeId);
			_syntheticPopulationId = builder.GetShort(JsonKeySyntheticPopulationId);
		}

		#endregion // IJsonSerializable

		#region IReader / IWriter

		/// <summary>
		/// Write data to a writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Write(BinaryWriter writer)
		{
			// The base writes first, and its Version then selects the layout. Above 14 the whole
			// object goes out through JsonObject.WriteBson and the method returns before the
			// end-of-record marker written at the bottom.
			base.Write(writer);
			byte version = Version;

			if (14 < version)
			{
				JsonObject.WriteBson(this, writer, true, 4);
				return;
			}

			// These fields are written for every version up to 14. The rest sit inside nested
			// tests, and a record of version N contains each block whose test k < version holds,
			// in the order Read consumes them.
			writer.Write(_id);
			BinaryFileUtility.WriteVarString1(writer, _name);
			BinaryFileUtility.WriteDateTime(writer, _changeDate);
			BinaryFileUtility.WriteCollection2(writer, _listRestrictedIPData);
			writer.Write(_syntheticPopulationId);
			writer.Write(_objectTypeId);
			writer.Write(_objectId);
			writer.Write(_internetServiceProviderId);
			writer.Write(_geographyCityId);

			if (1 < version)
			{
				// The count is stored as a ushort, so it is clamped to 65535 and only that many
				// names are written. This keeps the loop in step with the count Read gets back.
				ushort count = (ushort) Math.Min(ushort.MaxValue, CountRestrictedMachines);
				writer.Write(count);
				for (ushort index = 0; index < count; index++)
				{
					BinaryFileUtility.WriteVarString1(writer, _listRestrictedMachines[index]);
				}

				BinaryFileUtility.WriteVarString1(writer, _logServerUrl);

				if (2 < version)
				{
					BinaryFileUtility.WriteVarString1(writer, _geographyCityName);
					BinaryFileUtility.WriteVarString1(writer, _internetServiceProviderName);

					if (3 < version)
					{
						if (11 < version)
						{
							// Versions 12 to 14 store the flags as a nullable long. Versions 4 to
							// 11 use a nullable int, and the else branch clamps larger values to
							// int.MaxValue, so 3000000000 is written as 2147483647 and reads back
							// as that value.
							BinaryFileUtility.WriteNullable(writer, _monitorTypeBitFlags);
						}
						else
						{
							int? monitorTypeBitFlags = _monitorTypeBitFlags == null ? (int?) null : (int) Math.Min(int.MaxValue, _monitorTypeBitFlags.Value);
							BinaryFileUtility.WriteNullable(writer, monitorTypeBitFlags);
						}

						if (4 < version)
						{
							writer.Write(_syntheticLocationBitFlags);

							if (5 < version)
							{
								writer.Write(_countryId);
								writer.Write(_continentId);

								if (6 < version)
								{
									writer.Write(_syntheticNetworkTypeId);

									if (7 < version)
									{
										writer.Write(_isActive);

										if (8 < version)
										{
											writer.Write(_stateId);

											if (9 < version)
											{
												writer.Write(_syntheticOperatingSystemTypeId);

												if (10 < version)
												{
													BinaryFileUtility.WriteNullable(writer, _geographyCityLatitude);
													BinaryFileUtility.WriteNullable(writer, _geographyCityLongitude);

													if (11 < version)
													{
														writer.Write(_coresPerMachine);
														BinaryFileUtility.WriteNullable(writer, _syntheticMonitorPackageId);
														BinaryFileUtility.WriteNullable(writer, _asnValue);

														if (12 < version)
														{
															BinaryFileUtility.WriteVarString1(writer, _countryName);
															BinaryFileUtility.WriteVarString1(writer, _stateName);
															BinaryFileUtility.WriteVarString1(writer, _asnName);

															if (13 < version)
															{
																writer.Write(_locationFacilityId);
																// The name is written only for a positive facility
																// id, and Read applies the same test, so both sides
																// agree on whether the string is present.
																if (0 < _locationFacilityId)
																{
																	BinaryFileUtility.WriteVarString1(writer, _locationFacilityName);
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

			// End marker after the version-gated fields, consumed by ReadEndOfRecord.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Read data from a reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void Read(BinaryReader reader)
		{
			// Mirrors Write: the base reads first and sets the Version that picks the layout.
			// Above 14, ReadBson fills the object and the method returns without clearing the
			// lists or calling ClearLight.
			base.Read(reader);
			byte version = Version;

			if (14 < version)
			{
				JsonObject.ReadBson(this, reader, true);
				return;
			}

			// Read in exactly the order Write emits them. Changing either side alone misaligns
			// every later field in the record.
			_id = reader.ReadInt16();
			BinaryFileUtility.ReadVarString1(reader, ref _name);
			BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
			BinaryFileUtility.ReadList2(reader, ref _listRestrictedIPData);
			_syntheticPopulationId = reader.ReadInt16();
			_objectTypeId = reader.ReadByte();
			_objectId = reader.ReadInt32();
			_internetServiceProviderId = reader.ReadInt32();
			_geographyCityId = reader.ReadInt32();

			// Since these might be set from a previous read, remove them so that they're not added to instead of being set
			_listRestrictedMachineData?.Clear();
			_listRestrictedMachines?.Clear();

			// Resets the members that appear only in later blocks, so an older record leaves
			// defaults instead of values from an earlier read. For example, a version 7 record has
			// no IsActive, so the true set by ClearLight stands.
			ClearLight();

			if (1 < version)
			{
				ushort count = reader.ReadUInt16();

				if (0 < count)
				{
					// The list cleared above is reused when present; otherwise a new one is sized
					// to the stored count.
					if (_listRestrictedMachines == null)
					{
						_listRestrictedMachines = new List<string>(count);
					}

					// data is reused as the ref target for every name, and each value is added
					// before the next read replaces it.
					string data = null;
					for (ushort index = 0; index < count; index++)
					{
						BinaryFileUtility.ReadVarString1(reader, ref data);
						_listRestrictedMachines.Add(data);
					}
				}

				BinaryFileUtility.ReadVarString1(reader, ref _logServerUrl);

				if (2 < version)
				{
					BinaryFileUtility.ReadVarString1(reader, ref _geographyCityName);
					BinaryFileUtility.ReadVarString1(reader, ref _internetServiceProviderName);

					if (3 < version)
					{
						if (11 < version)
						{
							BinaryFileUtility.ReadNullable(reader, out _monitorTypeBitFlags);
						}
						else
						{
							BinaryFileUtility.ReadNullable(reader, out int? monitorTypeBitFlags);
							// Widens the older int form to long; null stays null.
							_monitorTypeBitFlags = monitorTypeBitFlags == null ? (long?) null : (long?) monitorTypeBitFlags.Value;
						}

						if (4 < version)
						{
							_syntheticLocationBitFlags = reader.ReadInt32();

							if (5 < version)
							{
								_countryId = reader.ReadInt16();
								_continentId = reader.ReadByte();

								if (6 < version)
								{
									_syntheticNetworkTypeId = reader.ReadByte();

									if (7 < version)
									{
										_isActive = reader.ReadBoolean();

										if (8 < version)
										{
											_stateId = reader.ReadInt16();

											if (9 < version)
											{
												_syntheticOperatingSystemTypeId = reader.ReadByte();

												if (10 < version)
												{
													BinaryFileUtility.ReadNullable(reader, out _geographyCityLatitude);
													BinaryFileUtility.ReadNullable(reader, out _geographyCityLongitude);

													if (11 < version)
													{
														_coresPerMachine = reader.ReadByte();
														BinaryFileUtility.ReadNullable(reader, out _syntheticMonitorPackageId);
														BinaryFileUtility.ReadNullable(reader, out _asnValue);

														if (12 < version)
														{
															BinaryFileUtility.ReadVarString1(reader, ref _countryName);
															BinaryFileUtility.ReadVarString1(reader, ref _stateName);
															BinaryFileUtility.ReadVarString1(reader, ref _asnName);

															if (13 < version)
															{
																_locationFacilityId = reader.ReadInt32();
																if (0 < _locationFacilityId)
																{
																	BinaryFileUtility.ReadVarString1(reader, ref _locationFacilityName);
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

			// Consumes the end marker that Write adds after the version-gated fields.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion // IReader / IWriter

		#region Monitor Content

		/// <summary>
		/// Builds an HTML key/value table with HtmlWriter. Id fields that refer to other feeder
		/// jobs become anchors through MonitorQuerySingleton when they are positive, and missing
		/// values show as &amp;nbsp; so the cell is not left empty.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.TableKeyValueRecord("Version", Version);
			writer.TableKeyValueRecord("ID", _id);
			writer.TableKeyValueRecord("Name", _name);
			writer.TableKeyValueRecord("Synthetic-Population-ID", (0 < _syntheticPopulationId) ? MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticPopulationJob.Instance, _syntheticPopulationId) : "&nbsp;");
			writer.TableKeyValueRecord("Object-Type", (AvailableObjectType) _objectTypeId);
			switch ((AvailableObjectType) _objectTypeId)
			{
				case AvailableObjectType.Division:
					// Uses FeederDivisionJob.Instance when it exists and falls back to
					// ReportFeederDivisionJob.Instance otherwise. Object types outside these three
					// cases, Customer among them, add no owner row.
					writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery) FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _objectId));
					break;
				case AvailableObjectType.OrgLogicalAccessController:
					writer.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _objectId));
					break;
				case AvailableObjectType.Reseller:
					writer.TableKeyValueRecord("Reseller-ID", _objectId);
					break;
			}

			if (!string.IsNullOrEmpty(_nodeToNodeAddress))
			{
				writer.TableKeyValueRecord("Node-To-Node-Address", _nodeToNodeAddress);
			}

			writer.TableKeyValueRecord("ISP-ID", (0 < _internetServiceProviderId) ? MonitorQuerySingleton.GetMonitorAnchor(FeederInternetServiceProviderJob.Instance, _internetServiceProviderId) : "&nbsp;");
			writer.TableKeyValueRecord("ISP-Name", _internetServiceProviderName ?? "&nbsp;");
			writer.TableKeyValueRecord("City-ID", (0 < _geographyCityId) ? MonitorQuerySingleton.GetMonitorAnchor(FeederGeographyCityJob.Instance, _geographyCityId) : "&nbsp;");
			writer.TableKeyValueRecord("City-Name", _geographyCityName ?? "&nbsp;");
			if (0 < InternetServiceRegionId)
			{
				// Shows the region as its AvailableInternetServiceRegion text followed by the raw
				// number in brackets.
				writer.TableKeyValueRecord("Internet-Service-Region-ID", string.Format("{0} [{1}]", (AvailableInternetServiceRegion) InternetServiceRegionId, InternetServiceRegionId));
			}

			if (0 < _continentId)
			{
				writer.TableKeyValueRecord("Continent-ID", string.Format(CultureInfo.InvariantCulture,  "{0} ({1})", _continentId, (AvailableContinent) _continentId));
				writer.TableKeyValueRecord("Continent-Name", ContinentName ?? "&nbsp;");
			}
			if (0 < _countryId)
			{
				writer.TableKeyValueRecord("Country-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, _countryId));
				writer.TableKeyValueRecord("Country-Name", _countryName ?? "&nbsp;");
			}
			if (0 < _stateId)
			{
				writer.TableKeyValueRecord("State-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, _stateId));
				writer.TableKeyValueRecord("State-Name", _stateName ?? "&nbsp;");
			}
			if (_geographyCityLatitude.HasValue)
			{
				writer.TableKeyValueRecord("Latitude", _geographyCityLatitude.Value.ToString("f4", CultureInfo.InvariantCulture));
			}
			if (_geographyCityLongitude.HasValue)
			{
				writer.TableKeyValueRecord("Longitude", _geographyCityLongitude.Value.ToString("f4", CultureInfo.InvariantCulture));
			}
			if (_asnValue.HasValue)
			{
				writer.TableKeyValueRecord("ASN-Value", _asnValue.Value.ToString(CultureInfo.InvariantCulture));
				writer.TableKeyValueRecord("ASN-Name", _asnName ?? "&nbsp;");
			}
			if (0 < _locationFacilityId)
			{
				writer.TableKeyValueRecord("Location-Facility", string.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _locationFacilityName ?? "NA", _locationFacilityId));
			}
			if (!string.IsNullOrEmpty(_bgpServerUrl))
			{
				writer.TableKeyValueRecord("Bgp-Server-URL", _bgpServerUrl);
			}
			if (!string.IsNullOrEmpty(_logServerUrl))
			{
				writer.TableKeyValueRecord("Log-Server-URL", _logServerUrl);
			}

			writer.TableKeyValueRecord("Is-Active", _isActive);
			// A null or zero value prints ALL, matching IsTargetingMonitorType's treatment of null
			// as every type. Otherwise SyntheticUtility names the set bits.
			writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", ((_monitorTypeBitFlags.GetValueOrDefault() == 0) ? "ALL" : SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags.GetValueOrDefault())));
			writer.TableKeyValueRecord("Synthetic-Location-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableSyntheticLocationFlags>(_syntheticLocationBitFlags));
			writer.TableKeyValueRecord("Synthetic-Network-Type", (AvailableSyntheticNetworkType) _syntheticNetworkTypeId);
			writer.TableKeyValueRecord("Synthetic-Operating-System-Type", (AvailableSyntheticOperatingSystemType) _syntheticOperatingSystemTypeId);
			if (0 < _coresPerMachine)
			{
				writer.TableKeyValueRecord("Cores-per-Machine", _coresPerMachine);
			}
			// Max-Executing-Agents appears only for the Enterprise, EnterpriseLight and Private
			// network types.
			if (IsSyntheticNetworkTypeEnterpriseAny || IsSyntheticNetworkTypePrivate)
			{
				writer.TableKeyValueRecord("Max-Executing-Agents", _maxExecutingAgents);
			}
			if (_syntheticMonitorPackageId.HasValue)
			{
				writer.TableKeyValueRecord("Synthetic-Monitor-Package-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticMonitorPackageJob.Instance, _syntheticMonitorPackageId.Value));
			}

			writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate));

			int count = _listRestrictedIPData?.Count ?? 0;
			if (0 < count)
			{
				writer.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Restricted-IPs ({0})", count), MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRestrictedIPData));
			}

			byte version = Version;
			// Version 15 and above show the RestrictedIPData machine list through the shared
			// header, content and footer helper. Older versions write the string list by hand into
			// one cell, with a line break between names.
			if (14 < version)
			{
				count = CountRestrictedMachineData;
				if (0 < count)
				{
					writer.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Restricted-Machines ({0})", count), MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRestrictedMachineData));
				}
			}
			else
			{
				count = CountRestrictedMachines;
				if (0 < count)
				{
					writer.Tr()
						.Td(string.Format(CultureInfo.InvariantCulture, "Restricted-Machines ({0})", count))
						.Td();

					for (int index = 0; index < count; index++)
					{
						if (0 < index)
						{
							writer.Br();
						}

						writer.Append(_listRestrictedMachines[index]);
					}

					writer.TdEnd()
						.TrEnd();            
				}
			}

			return writer.ToString();
		}

		#endregion  // Monitor Content

		#region Equals

		/// <summary>
		/// Scalar members and list counts are compared first and joined with &amp;&amp;, so the
		/// list loops below run only when everything else already matches. Equal counts keep the
		/// index loops within other's lists. Version comes from this object, not from other, and
		/// decides which machine list is compared.
		/// </summary>
		public bool Equals(FeederSyntheticLocation other)
		{
			byte version = Version;

			bool result = base.Equals(other) &&
				_id.Equals(other._id) &&
				_isActive.Equals(other._isActive) &&
				string.Equals(_name, other._name) &&
				_changeDate.Equals(other._changeDate) &&
				_syntheticPopulationId.Equals(other._syntheticPopulationId) &&
				_objectTypeId.Equals(other._objectTypeId) &&
				_objectId.Equals(other._objectId) &&
				_internetServiceProviderId.Equals(other._internetServiceProviderId) &&
				string.Equals(_internetServiceProviderName, other._internetServiceProviderName) &&
				InternetServiceRegionId.Equals(other.InternetServiceRegionId) &&
				_geographyCityId.Equals(other._geographyCityId) &&
				string.Equals(_geographyCityName, other._geographyCityName) &&
				string.Equals(_bgpServerUrl, other._bgpServerUrl) &&
				string.Equals(_logServerUrl, other._logServerUrl) &&
				CountRestrictedIPData.Equals(other.CountRestrictedIPData) &&
				((14 < version) ?
					CountRestrictedMachineData.Equals(other.CountRestrictedMachineData) :
					CountRestrictedMachines.Equals(other.CountRestrictedMachines)) &&
				ObjectUtility.Equals(_monitorTypeBitFlags, other._monitorTypeBitFlags) &&
				_syntheticLocationBitFlags.Equals(other._syntheticLocationBitFlags) &&
				_syntheticNetworkTypeId.Equals(other._syntheticNetworkTypeId) &&
				_syntheticOperatingSystemTypeId.Equals(other._syntheticOperatingSystemTypeId) &&
				_coresPerMachine.Equals(other._coresPerMachine) &&
				_countryId.Equals(other._countryId) &&
				string.Equals(_countryName, other._countryName) &&
				_continentId.Equals(other._continentId) &&
				ObjectUtility.Equals(_geographyCityLatitude, other._geographyCityLatitude) &&
				ObjectUtility.Equals(_geographyCityLongitude, other._geographyCityLongitude) &&
				ObjectUtility.Equals(_syntheticMonitorPackageId, other._syntheticMonitorPackageId) &&
				ObjectUtility.Equals(_asnValue, other._asnValue) &&
				string.Equals(_asnName, other._asnName) &&
				_stateId.Equals(other._stateId) &&
				string.Equals(_stateName, other._stateName) &&
				_locationFacilityId.Equals(other._locationFacilityId) &&
				string.Equals(_locationFacilityName, other._locationFacilityName) &&
				_maxExecutingAgents.Equals(other._maxExecutingAgents) &&
				string.Equals(_nodeToNodeAddress, other._nodeToNodeAddress);

			// Verify ALL collections
			int count = CountRestrictedIPData;
			int index;

			if (result && 0 < count)
			{
				// Both lists are sorted in place before the element-wise walk, so calling Equals
				// reorders the restricted lists of both objects. Two lists holding the same
				// entries in a different order can thus compare equal.
				_listRestrictedIPData.Sort();
				other._listRestrictedIPData.Sort();

				for (index = 0; index < count; index++)
				{
					result = _listRestrictedIPData[index].Equals(other._listRestrictedIPData[index]);
					if (!result)
					{
						break;
					}
				}
			}

			if (result)
			{
				if (14 < version)
				{
					count = CountRestrictedMachineData;
					if (0 < count)
					{
						_listRestrictedMachineData.Sort();
						other._listRestrictedMachineData.Sort();

						for (index = 0; index < count; index++)
						{
							result = _listRestrictedMachineData[index].Equals(other._listRestrictedMachineData[index]);
							if (!result)
							{
								break;
							}
						}
					}
				}
				else
				{
					count = CountRestrictedMachines;
					if (0 < count)
					{
						_listRestrictedMachines.Sort();
						other._listRestrictedMachines.Sort();

						for (index = 0; index < count; index++)
						{
							// string.Equals here is ordinal and case-sensitive.
							// AddRestrictedMachine stores names in upper case, so names added
							// through it compare alike.
							result = _listRestrictedMachines[index].Equals(other._listRestrictedMachines[index]);
							if (!result)
							{
								break;
							}
						}
					}
				}
			}

			return result;
		}

		#endregion // Equals

		#region IRandomize Implementation


		/// <summary>
		/// Draws Version first, then fills members under the same version tests as the binary
		/// layout, each level drawing the members that level adds. ClearLight runs before the
		/// nested draws, so members that a lower version skips keep their defaults.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			byte version = Version;
			_id = RandomizeUtility.RandomShort(parameters, RandomizeId);
			// Name goes through its setter, so the Trim options apply to the random string. _id
			// and the other ids are assigned directly.
			Name = RandomizeUtility.RandomString(parameters, RandomizeName);
			_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
			_syntheticPopulationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticPopulationId);
			_objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
			_objectId = RandomizeUtility.RandomInt(parameters, RandomizeObjectId);
			_internetServiceProviderId = RandomizeUtility.RandomInt(parameters, RandomizeInternetServiceProviderId);
			_geographyCityId = RandomizeUtility.RandomInt(parameters, RandomizeGeographyCityId);
			// The RestrictedIPData list size comes from its own count draw, made before the list
			// is filled.
			RandomizeUtility.RandomizeList(ref _listRestrictedIPData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRestrictedIPData), true);

			// The string machine list is emptied here because the version 14 and lower branch
			// appends to it instead of replacing it.
			_listRestrictedMachines?.Clear();

			ClearLight();
			if (1 < version)
			{
				if (14 < version)
				{
					RandomizeUtility.RandomizeList(ref _listRestrictedMachineData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRestrictedMachines), true);
					if (16 < version)
					{
						if (IsSyntheticNetworkTypeEnterpriseAny || IsSyntheticNetworkTypePrivate)
						{
							_maxExecutingAgents = RandomizeUtility.RandomUShort(parameters, RandomizeMaxExecutingAgents);
						}
					}
				}
				else
				{
					// Older versions fill the string list with upper-case random names, sized by
					// the RandomizeCountRestrictedMachines draw.
					ushort count = RandomizeUtility.RandomUShort(parameters, RandomizeCountRestrictedMachines);

					if (0 < count)
					{
						if (_listRestrictedMachines == null)
						{
							_listRestrictedMachines = new List<string>(count);
						}

						string data;
						for (ushort index = 0; index < count; index++)
						{
							data = RandomizeUtility.RandomString(parameters, RandomizeRestrictedMachine);
							_listRestrictedMachines.Add(data);
						}
					}
				}

				// Wraps the random fragment in a fixed URL template and assigns it through
				// LogServerUrl, so it passes through SetMember.
				LogServerUrl = string.Format(CultureInfo.InvariantCulture, "http://l{0}.logs.example/hawklogserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeLogServerUrl));

				if (2 < version)
				{
					GeographyCityName = RandomizeUtility.RandomString(parameters, RandomizeGeographyCityName);
					InternetServiceProviderName = RandomizeUtility.RandomString(parameters, RandomizeInternetServiceProviderName);

					if (3 < version)
					{
						if (11 < version)
						{
							_monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
						}
						else
						{
							_monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
						}

						// A drawn 0 becomes null, the same state ClearLight sets.
						// GetMonitorContent shows that as ALL, and IsTargetingMonitorType treats
						// it as every type.
						if (0 == _monitorTypeBitFlags)
						{
							_monitorTypeBitFlags = null;
						}

						if (4 < version)
						{
							_syntheticLocationBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationBitFlags);

							if (5 < version)
							{
								_countryId = RandomizeUtility.RandomShort(parameters, RandomizeCountryId);
								_continentId = RandomizeUtility.RandomByte(parameters, RandomizeContinentId);

								if (6 < version)
								{
									_syntheticNetworkTypeId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticNetworkTypeId);

									if (7 < version)
									{
										_isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);

										if (8 < version)
										{
											_stateId = RandomizeUtility.RandomShort(parameters, RandomizeStateId);

											if (9 < version)
											{
												_syntheticOperatingSystemTypeId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticOperatingSystemTypeId);

												if (10 < version)
												{
													// Both coordinates are drawn together or not at all,
													// so a location never ends up with only one of them
													// set by this method.
													if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasGeographyCityLatitudeLongitude))
													{
														_geographyCityLatitude = (float?) RandomizeUtility.RandomFloat(parameters, RandomizeGeographyCityLatitude);
														_geographyCityLongitude = (float?) RandomizeUtility.RandomFloat(parameters, RandomizeGeographyCityLongitude);
													}

													if (11 < version)
													{
														// Uses the setter so CoresPerMachineLimits.Validate
														// applies. A package id is drawn only when the
														// resulting cores value is positive, so zero-core
														// locations keep the null that ClearLight set.
														CoresPerMachine = RandomizeUtility.RandomByte(parameters, RandomizeCoresPerMachine);
														if (0 < _coresPerMachine)
														{
															_syntheticMonitorPackageId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticMonitorPackageId);
														}
														_asnValue = RandomizeUtility.RandomInt(parameters, RandomizeAsnValue);

														if (12 < version)
														{
															CountryName = RandomizeUtility.RandomString(parameters, RandomizeCountryName);
															StateName = RandomizeUtility.RandomString(parameters, RandomizeStateName);
															AsnName = RandomizeUtility.RandomString(parameters, RandomizeAsnName);
															if (13 < version)
															{
																_locationFacilityId = RandomizeUtility.RandomInt(parameters, RandomizeLocationFacilityId);
																// The facility name is drawn only for a positive id.
																// This matches the binary layout, which stores the
																// name only in that case, so the name is not dropped
																// on a write and read.
																if (0 < _locationFacilityId)
																{
																	LocationFacilityName = RandomizeUtility.RandomString(parameters, RandomizeLocationFacilityName);
																}
																if (15 < version)
																{
																	// _syntheticNetworkTypeId was drawn earlier in this
																	// call, once the version is above 6, so only
																	// locations that drew the Bgp type get a BGP URL.
																	if (IsSyntheticNetworkTypeBgp)
																	{
																		BgpServerUrl = "http://bgp" + RandomizeUtility.RandomString(parameters, RandomizeBgpServerUrl) + ".servers.example";
																	}
																	if (17 < version)
																	{
																		// The node-to-node address is drawn only when its
																		// boolean draw is true; otherwise it stays null from
																		// ClearLight.
																		if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNodeToNodeAddress))
																		{
																			NodeToNodeAddress = RandomizeUtility.RandomString(parameters, RandomizeNodeToNodeAddress);
																		}
																		if (18 < version)
																		{
																			InternetServiceRegionId = RandomizeUtility.RandomByte(parameters, RandomizeInternetServiceRegionId);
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
			}
		}

		#endregion // IRandomize

		#region Member Functions

		/// <summary>
		/// Indicates whether or not a certain <see cref="MonitorTypeBitFlags"/> value is targeted for this Synthetic Location.
		/// </summary>
		/// <param name="monitorTypeId">MonitorTypeId of interest.</param>
		/// <returns>True, if targeted, false otherwise.</returns>
		public bool IsTargetingMonitorType(byte monitorTypeId)
		{
			// Starts from the stored flags, where null means every type, then narrows the result.
			// Wireless locations refuse types that SyntheticUtility marks as prevented for
			// wireless; BGP monitor types need the Bgp network type. With a monitor package id,
			// the result rests on the sets FeederSyntheticMonitorSetJob finds for this location,
			// and it is true only if one of them has the type's bit. With no job instance the
			// earlier result is kept. Example: null flags, LastMile network, no package id and a
			// non-BGP type gives true.
			bool isTargeted = (_monitorTypeBitFlags == null) || SyntheticUtility.HasMonitorType(_monitorTypeBitFlags.Value, monitorTypeId);

			if (isTargeted)
			{
				if (IsSyntheticNetworkTypeWireless && SyntheticUtility.IsSyntheticPreventUsageInWirelessNodesMonitorType((AvailableMonitorType) monitorTypeId))
				{
					isTargeted = false;
				}
				else if (SyntheticUtility.IsSyntheticBgpMonitorType((AvailableMonitorType) monitorTypeId) && !IsSyntheticNetworkTypeBgp)
				{
					isTargeted = false;
				}
				else if (_syntheticMonitorPackageId.HasValue)
				{
					FeederSyntheticMonitorSetJob job = FeederSyntheticMonitorSetJob.Instance;
					if (job != null)
					{
						isTargeted = false;
						FeederSyntheticMonitorSet[] feederSyntheticMonitorSetArray = job.FindSyntheticMonitorSets(this);
						// A null array counts as zero sets, which leaves the result false.
						int feederSyntheticMonitorSetArrayCount = feederSyntheticMonitorSetArray?.Length ?? 0;
						for (int index = 0; index < feederSyntheticMonitorSetArrayCount; index++)
						{
							if (SyntheticUtility.HasMonitorType(feederSyntheticMonitorSetArray[index].MonitorTypeBitFlags, monitorTypeId))
							{
								isTargeted = true;
								break;
							}
						}
					}
				}
			}

			return isTargeted;
		}

		/// <summary>
		/// Instance form of the static check, using this location's ObjectType and ObjectId.
		/// </summary>
		public bool VerifyObjectIds(FeederDivision feederDivision)
		{
			return VerifyObjectIds(ObjectType, _objectId, feederDivision);
		}

		/// <summary>
		/// Returns _listRestrictedMachineData itself when it is set, so changes to the result alter
		/// this object. Otherwise it builds a new list of Machine-type entries from the string
		/// names on each call. Null comes back when neither list exists or when the string list is
		/// empty.
		/// </summary>
		public List<RestrictedIPData> GetRestrictedMachineData()
		{
			// Update ListRestrictedMachines - From v-09
			List<RestrictedIPData> list = _listRestrictedMachineData;
			if ((null == list) && (null != _listRestrictedMachines))
			{
				int count = _listRestrictedMachines.Count;

				if (0 < count)
				{
					list = new List<RestrictedIPData>(count);

					for (int index = 0; index < count; index++)
					{
						list.Add(new RestrictedIPData(RestrictedIPData.RestrictedType.Machine, _listRestrictedMachines[index]));
					}
				}
			}

			return list;
		}

		public bool IsInRestrictedIPList(string ipAddressString)
		{
			IPAddress ipAddress;
			// An address that fails IPAddress.TryParse gives false before the list is consulted.
			// Otherwise the first entry whose IsMatch accepts the address ends the scan with true.
			if (!IPAddress.TryParse(ipAddressString, out ipAddress))
			{
				return false;
			}

			bool result = false;

			int count = CountRestrictedIPData;
			for (int index = 0; index < count; index++)
			{
				if (_listRestrictedIPData[index].IsMatch(ipAddress))
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Resets the optional members, those outside the first binary block. Id, Name, ChangeDate,
		/// population, object type and id, ISP id, city id and all restricted lists are left
		/// untouched. _isActive is reset to true, not false, so a record too old to carry the flag
		/// reads as active.
		/// </summary>
		public void ClearLight()
		{
			_asnValue = null;
			_asnName = null;
			_bgpServerUrl = null;
			_continentId = 0;
			_coresPerMachine = 0;
			_countryId = 0;
			_countryName = null;
			_isActive = true;
			_locationFacilityId = 0;
			_locationFacilityName = null;
			_logServerUrl = null;
			_geographyCityName = null;
			_geographyCityLatitude = null;
			_geographyCityLongitude = null;
			_internetServiceProviderName = null;
			InternetServiceRegionId = 0;
			_maxExecutingAgents = 0;
			_monitorTypeBitFlags = null;
			_nodeToNodeAddress = null;
			_syntheticLocationBitFlags = 0;
			_syntheticMonitorPackageId = null;
			_syntheticNetworkTypeId = 0;
			_syntheticOperatingSystemTypeId = 0;
			_stateId = 0;
			_stateName = null;
		}

		public bool AddRestrictedIPData(string data)
		{
			// Null or empty text returns false. Otherwise the text goes through
			// RestrictedIPData.Parse and is added only if the parse succeeds, so false can mean
			// either bad text or a full list.
			if (string.IsNullOrEmpty(data))
			{
				return false;
			}

			RestrictedIPData restrictedIPData = new RestrictedIPData();
			bool result = restrictedIPData.Parse(data);

			if (result)
			{
				AddRestrictedIPData(restrictedIPData);
			}

			return result;
		}

		public bool AddRestrictedIPData(RestrictedIPData restrictedIPData)
		{
			// Null throws ArgumentNullException; the list is created on first use.
			if (null == restrictedIPData)
				throw new ArgumentNullException("restrictedIPData");

			if (_listRestrictedIPData == null)
			{
				_listRestrictedIPData = new List<RestrictedIPData>();
			}

			// Adds only while the list holds fewer than 65535 entries, which keeps the count
			// within a ushort, and returns false once that cap is reached. The two add methods
			// below use the same cap.
			bool result = ushort.MaxValue > _listRestrictedIPData.Count;
			if (result)
			{
				_listRestrictedIPData.Add(restrictedIPData);
			}

			return result;
		}

		public bool AddRestrictedMachineData(RestrictedIPData restrictedMachineData)
		{
			if (null == restrictedMachineData)
				throw new ArgumentNullException("restrictedMachineData");

			if (_listRestrictedMachineData == null)
			{
				_listRestrictedMachineData = new List<RestrictedIPData>();
			}

			bool result = ushort.MaxValue > _listRestrictedMachineData.Count;
			if (result)
			{
				_listRestrictedMachineData.Add(restrictedMachineData);
			}

			return result;
		}

		public bool AddRestrictedMachine(string machine)
		{
			if (string.IsNullOrEmpty(machine))
			{
				return false;
			}

			if (_listRestrictedMachines == null)
			{
				_listRestrictedMachines = new List<string>();
			}

			bool result = ushort.MaxValue > _listRestrictedMachines.Count;
			if (result)
			{
				// Stores the name in upper case using the invariant culture, so names that differ
				// only by case become equal entries. Duplicates are not rejected.
				_listRestrictedMachines.Add(machine.ToUpperInvariant());
			}

			return result;
		}

		/// <summary>
		/// A null city is ignored. The name goes through its setter while the coordinates are
		/// copied as they are; _geographyCityId is not changed here.
		/// </summary>
		public void AssignGeographyCity(GeographyCity geoCity)
		{
			if (null != geoCity)
			{
				GeographyCityName = geoCity.Name;
				_geographyCityLatitude = geoCity.Latitude;
				_geographyCityLongitude = geoCity.Longitude;
			}
		}

		/// <summary>
		/// A null country is ignored. Missing continent and region ids become 0, and the country
		/// name goes through its setter, so its 255 limit applies.
		/// </summary>
		public void AssignCountry(Country country)
		{
			if (null != country)
			{
				_countryId = country.Id;
				_continentId = country.ContinentId ?? (byte) 0;
				CountryName = country.Name;
				InternetServiceRegionId = country.InternetServiceRegionId ?? (byte) 0;
			}
		}
		#endregion // Member Functions
	}
}
