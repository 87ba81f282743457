/*
 * Holds one real-time result of a synthetic test (test details, location, division parent, summary
 * raw data, optional transaction steps and trace route) and moves it between binary, JSON and XML
 * forms and push-template macros. Both public Update overloads call Clear first and then fill the
 * fields from results plus either test configuration or feeder objects. They finish in a shared
 * private Update that builds the summary raw data and the step list. The binary Write and Read
 * share a strict field order with version gates, while the JSON and XML readers rebuild raw data
 * from the monitor type id. HandleMacros resolves template keywords and escapes strings according
 * to MacroResultDataFormat, which Update sets.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Enumerable = System.Linq.Enumerable;
using HttpUtility = System.Web.HttpUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	// EMULATED, WEBSOCKET, WIFI, API
	public class SyntheticNodeRealTimeApiData : BaseVersionedData, IJsonReaderWriter, ICloneable, IEquatable<SyntheticNodeRealTimeApiData>, IRandomize
	{
		#region Constants

		/// <summary>
		/// Binary records run from version 4 up to CurrentVersionValue. Fields added in versions 5
		/// and 6 sit behind the comparisons against 4 and 5 in Write, Read and Randomize.
		/// </summary>
		public const byte MinSupportedVersionValue = 4;
		/// <summary>
		/// Returned by CurrentVersion, assigned by Clear and used as the only Randomize choice.
		/// Raising it needs a new gated block at the end of both binary Write and Read.
		/// </summary>
		public const byte CurrentVersionValue = 6;
		/// <summary>
		/// Emitted as the "Version" key or attribute and by the "version" macro, independent of the
		/// internal Version, which travels under "V".
		/// </summary>
		public const byte VersionExternal = 4;

		public const string ClassName = "SyntheticNodeRealTimeApiData";
		/// <summary>
		/// Randomize keys are used verbatim as dictionary keys. A caller overriding a parameter
		/// must match the exact string, including whether a dot follows the class name.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeActualRuntimeKey = ClassName + ".ActualRuntime";
		public const string RandomizeAsnValueKey = ClassName + ".AsnValue";
		public const string RandomizeCountTransactionStepsKey = ClassName + ".CountTransactionSteps";
		public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
		public const string RandomizeDivisionParentIdKey = ClassName + ".DivisionParentId";
		public const string RandomizeDivisionParentTypeKey = ClassName + ".DivisionParentType";
		public const string RandomizeHasIPAddressKey = ClassName + "HasIPAddress";
		public const string RandomizeHasLatitudeAndLongitudeKey = ClassName + "HasLatitudeAndLongitude";
		public const string RandomizeHasTraceRouteDataKey = ClassName + ".HasTraceRouteData";
		public const string RandomizeCityNameKey = ClassName + ".CityName";
		public const string RandomizeCountryNameKey = ClassName + ".CountryName";
		public const string RandomizeContinentIdKey = ClassName + ".ContinentId";
		public const string RandomizeIPAddressKey = ClassName + "IPAddress";
		public const string RandomizeIspNameKey = ClassName + "IspName";
		public const string RandomizeLatitudeKey = ClassName + "Latitude";
		public const string RandomizeLongitudeKey = ClassName + "Longitude";
		public const string RandomizeReportWindowKey = ClassName + ".ReportWindow";
		public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
		public const string RandomizeSyntheticLocationNameKey = ClassName + ".SyntheticLocationName";
		public const string RandomizeTestIdKey = ClassName + ".TestId";
		public const string RandomizeTestLabelsCountKey = ClassName + ".TestLabelsCount";
		public const string RandomizeTestNameKey = ClassName + ".TestName";
		public const string RandomizeTestTypeKey = ClassName + ".TestType";
		public const string RandomizeTestVersionKey = ClassName + ".TestVersion";

		/// <summary>
		/// Also written to XML as the attribute "version" after its first character is lowercased.
		/// No reader takes it back.
		/// </summary>
		internal const string JsonKeyVersionExternal = "Version";

		/// <summary>
		/// Carries ActualRuntime at top level in JSON and as the "testRuntime" attribute in XML.
		/// </summary>
		private const string JsonSubKeyActualRuntime = "TestRuntime";

		private const string JsonKeyDivision = "Division";
		private const string JsonSubKeyAsn = "Asn";
		private const string JsonSubKeyDivisionId = "DivisionId";
		private const string JsonSubKeyClientId = "ClientId";
		private const string JsonSubKeyCityName = "CityName";
		private const string JsonSubKeyCountryName = "CountryName";
		private const string JsonSubKeyContinentId = "ContinentId";
		private const string JsonSubKeyResellerId = "ResellerId";

		/// <summary>
		/// Placed inside TestDetail and written only when summary raw data exists. Both readers
		/// gate test type, labels, summary and steps on finding it.
		/// </summary>
		internal const string JsonSubKeyMonitorTypeId = "MonitorTypeId";
		private const string JsonSubKeyReportWindow = "ReportWindow";

		/// <summary>
		/// The synthetic location is exposed to payloads under "Node" key names.
		/// </summary>
		private const string JsonKeySyntheticLocation = "Node";
		private const string JsonSubKeySyntheticLocationDestinationId = "NodeDestinationId";
		private const string JsonSubKeySyntheticLocationId = "NodeId";
		private const string JsonSubKeySyntheticLocationName = "NodeName";
		private const string JsonKeyTestDetail = "TestDetail";
		private const string JsonSubKeyTestId = "TestId";
		private const string JsonSubKeyTestLabels = "Labels";
		private const string JsonSubKeyTestName = "Name";
		private const string JsonSubKeyTestTypeId = "TypeId";
		/// <summary>
		/// Holds the summary raw data, written at top level beside TestDetail rather than inside
		/// it.
		/// </summary>
		internal const string JsonKeySummary = "Summary";

		private const string JsonKeySteps = "Steps";
		private const string JsonSubKeyStep = "Step";

		private const string JsonKeyDiagnostic = "Diagnostic";
		private const string JsonSubKeyDiagnosticTraceRoute = "TraceRoute";

		/// <summary>
		/// Serves as the length limit for TestName and SyntheticLocationName, and as the per-label
		/// capacity guess in the "testlabels" macro. For example, three labels start the builder at
		/// 384 characters.
		/// </summary>
		private const int ReasonableKeyPlusMultipleValuesSizeEstimate = 128;

		#endregion

		#region Fields

		/// <summary>
		/// DateTime.MinValue means unset. GetMonitorContent and the runtime macros skip it then,
		/// but JSON and XML writers still emit it.
		/// </summary>
		private DateTime _actualRuntime;
		/// <summary>
		/// Null means absent. The JSON reader accepts only positive values, and the XML reader
		/// accepts any integer attribute.
		/// </summary>
		private int? _asnValue;
		private TraceRouteData _diagnosticTraceRoute;
		private int _divisionId;
		/// <summary>
		/// The meaning depends on _divisionParentType. Only Client and Reseller parents get an id
		/// key in JSON and XML.
		/// </summary>
		private long _divisionParentId;
		private AvailableObjectType _divisionParentType;
		private IPAddress _ipAddress;
		private string _ispName;
		private float? _latitude;
		/// <summary>
		/// Initialized so that Clear can empty it in place on a freshly constructed instance.
		/// </summary>
		private List<FeederLabel> _listTestLabels = new List<FeederLabel>();
		/// <summary>
		/// Null when there are no steps. CountSteps reports 0 for null, and the copy constructor
		/// keeps null for an empty source.
		/// </summary>
		private List<SyntheticNodeNamedMonitorRawData> _listSteps;
		private float? _longitude;
		/// <summary>
		/// The summary record. MonitorType and SyntheticLocationDestinationId are derived from it,
		/// and both fall back to defaults when it is null.
		/// </summary>
		private SyntheticNodeNamedMonitorRawData _namedMonitorRawData;
		private DateTime _reportWindow;
		/// <summary>
		/// Written to binary as two bytes and read back with ReadInt16.
		/// </summary>
		private short _syntheticLocationId;
		private string _syntheticLocationName;
		private long _testId;
		private string _testName;
		/// <summary>
		/// Holds the stored test type. The serialized forms carry DisplayTestType instead, and
		/// readers map it back through GetTestType.
		/// </summary>
		private AvailableTestType _testType;
		private byte _testVersion;
		private string _cityName;
		private string _countryName;
		/// <summary>
		/// Zero counts as unset: writers omit it, and the continent macro and monitor view print
		/// nothing for it.
		/// </summary>
		private byte _continentId;

		#endregion

		#region Properties

		public DateTime ActualRuntime
		{
			get { return _actualRuntime; }
			set { _actualRuntime = value; }
		}

		public int? AsnValue
		{
			get { return _asnValue; }
			set { _asnValue = value; }
		}

		public AvailableDisplayTestType DisplayTestType
		{
			// Computed on each call from the summary's monitor type and the stored test type. With
			// no summary, MonitorType is the enum default.
			get { return SyntheticUtility.GetDisplayTestType(MonitorType, _testType); }
		}

		public int CountSteps
		{
			get
			{
				// A null list counts as zero steps, so callers can compare counts without null
				// checks.
				if (_listSteps == null)
					return 0;
				return _listSteps.Count;
			}
		}

		public TraceRouteData DiagnosticTraceRoute
		{
			get { return _diagnosticTraceRoute; }
			set { _diagnosticTraceRoute = value; }
		}

		public int DivisionId
		{
			get { return _divisionId; }
			set { _divisionId = value; }
		}

		public long DivisionParentId
		{
			get { return _divisionParentId; }
			set { _divisionParentId = value; }
		}

		public AvailableObjectType DivisionParentType
		{
			get { return _divisionParentType; }
			set { _divisionParentType = value; }
		}

		public IPAddress IPAddress
		{
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		public string IspName
		{
			get { return _ispName; }
			// Null is turned into an empty string before the value goes to
			// ConfigParameter.SetMember with a limit of 255.
			set { ConfigParameter.SetMember(ref _ispName, value ?? string.Empty, 255, RandomizeIspNameKey); }
		}

		public bool IsTransactionalTest
		{
			// Only TransactionalWeb counts. Both readers, UpdateTransactionSteps and Randomize use
			// this test to decide whether steps exist, so _testType must be set before any of them
			// check it.
			get { return (_testType == AvailableTestType.TransactionalWeb); }
		}

		public float? Latitude
		{
			get { return _latitude; }
			set { _latitude = value; }
		}

		public float? Longitude
		{
			get { return _longitude; }
			set { _longitude = value; }
		}

		public string CityName
		{
			get { return _cityName; }
			set { _cityName = value; }
		}

		public string CountryName
		{
			get { return _countryName; }
			set { _countryName = value; }
		}

		public byte ContinentId
		{
			get { return _continentId; }
			set
			{
				// The local starts at the enum default. Whatever EnumerationUtility.TryParse
				// leaves in it is what gets stored, so the setter does not keep the raw byte as
				// given.
				AvailableContinent continent = default;
				EnumerationUtility.TryParse((int)value, ref continent);
				_continentId = (byte)continent;
			}
		}

		public string ContinentName
		{
			// Gives the enum member name for the stored byte. Callers print it only when the id is
			// above zero.
			get { return ((AvailableContinent)_continentId).ToString(); }
		}

		public AvailableMonitorType MonitorType
		{
			get
			{
				// Falls back to the enum default when there is no summary raw data. The
				// "monitortypeid" macro then yields that default as a number.
				AvailableMonitorType result = default;
				if (_namedMonitorRawData != null)
					result = _namedMonitorRawData.MonitorType;
				return result;
			}
		}

		public List<FeederLabel> TestLabels
		{
			// The getter returns the stored list itself, and the setter stores the caller's list
			// reference without copying it.
			get { return _listTestLabels; }
			set { _listTestLabels = value; }
		}

		public SyntheticNodeNamedMonitorRawData NamedMonitorRawData
		{
			get { return _namedMonitorRawData; }
			set { _namedMonitorRawData = value; }
		}

		public IList<SyntheticNodeNamedMonitorRawData> ListSteps
		{
			// Exposes the internal list, which may be null. The "steps" macro checks for that
			// before iterating.
			get { return _listSteps; }
		}

		public DateTime ReportWindow
		{
			get { return _reportWindow; }
			set { _reportWindow = value; }
		}

		public int SyntheticLocationDestinationId
		{
			// The secondary location id of the summary, or 0 without one. Writers emit it only
			// when it is positive.
			get { return _namedMonitorRawData == null ? 0 : _namedMonitorRawData.SyntheticLocationIdSecondary; }
		}

		public short SyntheticLocationId
		{
			get { return _syntheticLocationId; }
			set { _syntheticLocationId = value; }
		}

		public string SyntheticLocationName
		{
			get { return _syntheticLocationName; }
			// Uses the 128-character estimate as the limit passed to ConfigParameter.SetMember.
			set { ConfigParameter.SetMember(ref _syntheticLocationName, value, ReasonableKeyPlusMultipleValuesSizeEstimate, RandomizeSyntheticLocationNameKey); }
		}

		public long TestId
		{
			get { return _testId; }
			set { _testId = value; }
		}

		public string TestName
		{
			get { return _testName; }
			set { ConfigParameter.SetMember(ref _testName, value, ReasonableKeyPlusMultipleValuesSizeEstimate, RandomizeTestNameKey); }
		}

		public AvailableTestType TestType
		{
			get { return _testType; }
			set { _testType = value; }
		}

		public byte TestVersion
		{
			get { return _testVersion; }
			set { _testVersion = value; }
		}

		/// <summary>
		/// Selects how Escape treats macro output. Clear resets it to Xml, and both public Update
		/// overloads set it from the test.
		/// </summary>
		public AvailableApiPostFormatType MacroResultDataFormat { get; set; }

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		#endregion

		#region Randomization parameters

		/// <summary>
		/// Has a single value, so randomized instances take the current version and exercise every
		/// gated binary field unless a caller overrides the key.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeActualRuntime = new RandomizeParameter(RandomizeActualRuntimeKey, 0, 100);
		private static readonly RandomizeParameter RandomizeAsnValue = new RandomizeParameter(RandomizeAsnValueKey, 100, 999);
		private static readonly RandomizeParameter RandomizeCountTransactionSteps = new RandomizeParameter(RandomizeCountTransactionStepsKey, 1, 9);
		private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 100, 999);
		private static readonly RandomizeParameter RandomizeDivisionParentId = new RandomizeParameter(RandomizeDivisionParentIdKey, 1, 9);
		/// <summary>
		/// The list names Client four times, Reseller twice and Division once, so Client entries
		/// outnumber the others.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDivisionParentType = new RandomizeParameter(RandomizeDivisionParentTypeKey, (long)AvailableObjectType.Client, (long)AvailableObjectType.Client, (long)AvailableObjectType.Client, (long)AvailableObjectType.Client, (long)AvailableObjectType.Reseller, (long)AvailableObjectType.Reseller, (long)AvailableObjectType.Division);
		/// <summary>
		/// Lists 0 four times and 1 once; Randomize reads it with RandomBoolean to decide whether
		/// to set an address. The next two flags are built the same way.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasIPAddress = new RandomizeParameter(RandomizeHasIPAddressKey, 0L, 0L, 0L, 0L, 1L);
		private static readonly RandomizeParameter RandomizeHasLatitudeAndLongitude = new RandomizeParameter(RandomizeHasLatitudeAndLongitudeKey, 0L, 0L, 0L, 0L, 1L);
		private static readonly RandomizeParameter RandomizeHasTraceRouteData = new RandomizeParameter(RandomizeHasTraceRouteDataKey, 0L, 0L, 0L, 0L, 1L);

		/// <summary>
		/// Holds fixed address strings. Randomize parses the drawn one with IPAddress.TryParse.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIPAddress =
			new RandomizeParameter(RandomizeIPAddressKey, new string[] { "127.0.0.1", "203.0.113.2", "192.168.1.3", "192.168.1.4", "192.168.1.5" });

		/// <summary>
		/// The length range 1 to 32 stays inside the 255 limit of the IspName setter.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIspName = new EnglishStringRandomizeParameter(RandomizeIspNameKey, 1, 32);
		private static readonly RandomizeParameter RandomizeCityName = new EnglishStringRandomizeParameter(RandomizeCityNameKey, 1, 255);
		private static readonly RandomizeParameter RandomizeCountryName = new EnglishStringRandomizeParameter(RandomizeCountryNameKey, 1, 255);
		/// <summary>
		/// Built from every AvailableContinent member cast to long, so any defined continent can be
		/// drawn.
		/// </summary>
		private static readonly RandomizeParameter RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, Enum.GetValues(typeof(AvailableContinent)).Cast<AvailableContinent>().Select(continent => (long)continent).ToArray());
		/// <summary>
		/// Latitude is drawn from -90 to 90 and longitude from -180 to 180, the usual degree
		/// ranges.
		/// </summary>
		private static readonly RandomizeParameter RandomizeLatitude = new RandomizeParameter(RandomizeLatitudeKey, -90, 90);
		private static readonly RandomizeParameter RandomizeLongitude = new RandomizeParameter(RandomizeLongitudeKey, -180, 180);
		private static readonly RandomizeParameter RandomizeReportWindow = new RandomizeParameter(RandomizeReportWindowKey, 1, 100);
		private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 10, 100);

		/// <summary>
		/// Location and test names are drawn with the LowerAlphaUpperFirst case setting. Both
		/// ranges stay within the 128 limit of their setters.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSyntheticLocationName = new EnglishStringRandomizeParameter(RandomizeSyntheticLocationNameKey, RandomizeStringCase.LowerAlphaUpperFirst, 8, 16);
		private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 10000, 99999);
		private static readonly RandomizeParameter RandomizeTestLabelsCount = new RandomizeParameter(RandomizeTestLabelsCountKey, 0, 10);

		private static readonly RandomizeParameter RandomizeTestName = new EnglishStringRandomizeParameter(RandomizeTestNameKey, RandomizeStringCase.LowerAlphaUpperFirst, 16, 32);
		/// <summary>
		/// Unknown is listed three times and Basic once. Randomize draws from it only for
		/// transactional monitor types not forced to TransactionalWeb.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestType = new RandomizeParameter(RandomizeTestTypeKey, (long)AvailableTestType.Unknown, (long)AvailableTestType.Unknown, (long)AvailableTestType.Unknown, (long)AvailableTestType.Basic);
		/// <summary>
		/// Version 1 appears three times, followed by 2 and 3.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestVersion = new RandomizeParameter(RandomizeTestVersionKey, 1, 1, 1, 2, 3);

		#endregion

		#region Static methods

		/// <summary>
		/// Delegates to RandomizeUtility, passing this class's current version and version key so
		/// the parameters can be adjusted to the requested version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Chains the parameter sets: the named raw data adjusts the parameters first, then this
		/// class applies its own version rule to the result.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetDataWebhookVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> result = SyntheticNodeNamedMonitorRawData.GetDataWebhookVersionParameters(version, parameters);
			return GetVersionParameters(version, result);
		}

		/// <summary>
		/// Inverts the display mapping used by the writers. Any monitor type that fails
		/// IsSyntheticTransactionalMonitorType gives Unknown. A transactional monitor type with
		/// BrowserScript gives TransactionalWeb, while the same display with a non-transactional
		/// monitor type gives Unknown.
		/// </summary>
		public static AvailableTestType GetTestType(AvailableMonitorType monitorType, AvailableDisplayTestType displayTestType)
		{
			var result = AvailableTestType.Unknown;
			// Displays not listed in the switch, including a transactional monitor type with an
			// unlisted display, also leave Unknown.
			if (monitorType.IsSyntheticTransactionalMonitorType())
				switch (displayTestType)
				{
					case AvailableDisplayTestType.BrowserTransactional:
					case AvailableDisplayTestType.MobileTransactional:
					case AvailableDisplayTestType.VoiceTransactional:
					case AvailableDisplayTestType.BrowserScript:
					case AvailableDisplayTestType.TransactionalEmailRoundTrip:
					case AvailableDisplayTestType.TransactionalEmailSend:
					{
						result = AvailableTestType.TransactionalWeb;
						break;
					}
					case AvailableDisplayTestType.Browser:
					{
						result = AvailableTestType.Basic;
						break;
					}
				}

			return result;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves fields at language defaults, not Clear's defaults. For example, _testVersion
		/// starts at 0, _ispName is null and MacroResultDataFormat is the enum default.
		/// </summary>
		public SyntheticNodeRealTimeApiData() { }

		/// <summary>
		/// Copies fields one by one. The summary, each step and the trace route get new instances,
		/// labels go through ObjectUtility.Clone, and the IPAddress reference is shared.
		/// MacroResultDataFormat and the binary-read flag are not copied.
		/// </summary>
		public SyntheticNodeRealTimeApiData(SyntheticNodeRealTimeApiData copyFrom)
			: base(copyFrom)
		{
			_actualRuntime = copyFrom._actualRuntime;
			_asnValue = copyFrom._asnValue;
			_cityName = copyFrom._cityName;
			_countryName = copyFrom._countryName;
			_continentId = copyFrom._continentId;
			_divisionId = copyFrom._divisionId;
			_divisionParentId = copyFrom._divisionParentId;
			_divisionParentType = copyFrom._divisionParentType;
			_reportWindow = copyFrom._reportWindow;
			_syntheticLocationId = copyFrom._syntheticLocationId;
			_syntheticLocationName = copyFrom._syntheticLocationName;
			_testId = copyFrom._testId;
			_testType = copyFrom._testType;
			_testName = copyFrom._testName;
			_testVersion = copyFrom._testVersion;

			ObjectUtility.Clone(copyFrom._listTestLabels, out _listTestLabels);

			if (copyFrom._namedMonitorRawData != null)
				_namedMonitorRawData = new SyntheticNodeNamedMonitorRawData(copyFrom._namedMonitorRawData);
			// Steps are copied only when the source has at least one, so an empty source list
			// leaves _listSteps null here.
			int count = copyFrom.CountSteps;
			if (0 < count)
			{
				_listSteps = new List<SyntheticNodeNamedMonitorRawData>(count);
				for (int i = 0; i < count; i++) _listSteps.Add(new SyntheticNodeNamedMonitorRawData(copyFrom._listSteps[i]));
			}
			if (copyFrom._diagnosticTraceRoute != null)
				_diagnosticTraceRoute = new TraceRouteData(copyFrom._diagnosticTraceRoute);

			_ipAddress = copyFrom._ipAddress;
			_ispName = copyFrom._ispName;
			_latitude = copyFrom._latitude;
			_longitude = copyFrom._longitude;
		}

		/// <summary>
		/// Delegates to the copy constructor, so it returns the same mix of new and shared members.
		/// </summary>
		public object Clone()
		{
			return new SyntheticNodeRealTimeApiData(this);
		}

		#endregion

		#region IOWriter & IReadWriter implementations

		/// <summary>
		/// The base writes first and carries the version. Version is read afterwards to gate the
		/// trailing fields.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// version within base class

			byte version = Version;

			// The fixed-width order is long, byte, byte, short, int, byte, long. Read consumes the
			// same sizes in the same order, and the enum casts keep test type and parent type
			// within one byte.
			writer.Write(_testId);
			writer.Write(_testVersion);
			writer.Write((byte)_testType);
			writer.Write(_syntheticLocationId);
			writer.Write(_divisionId);
			writer.Write((byte)_divisionParentType);
			writer.Write(_divisionParentId);
			writer.WriteDateTime(_reportWindow);
			writer.WriteVarString1(_testName);
			writer.WriteVarString1(_syntheticLocationName);
			// The summary, steps and trace route go through object and collection helpers, which
			// let the matching reader calls restore them by reference.
			writer.WriteObject(_namedMonitorRawData);
			writer.WriteCollection1(_listSteps);
			writer.WriteObject(_diagnosticTraceRoute);
			writer.WriteNullable(_asnValue);

			// A presence flag precedes the address because the address is written only when set;
			// the reader tests this boolean first.
			if (_ipAddress != null)
			{
				writer.Write(true);
				writer.WriteIPAddress(_ipAddress);
			}
			else writer.Write(false);

			writer.WriteVarString1(_ispName);
			writer.WriteNullable(_latitude);
			writer.WriteNullable(_longitude);

			// Fields past version 4 are appended in order, so a reader of an older version stops
			// at the point where that version ended. Version 5 adds runtime and labels; version 6
			// adds city, country and continent.
			if (4 < version)
			{
				writer.WriteDateTime(_actualRuntime);
				writer.WriteCollection2(_listTestLabels);
				if (5 < version)
				{
					writer.WriteVarString1(_cityName);
					writer.WriteVarString1(_countryName);
					writer.Write(_continentId);
				}
			}

			// Closes the record. Read ends with ReadEndOfRecord at the same position.
			writer.WriteEndOfRecord();
		}

		private bool _isReadFromBinary;

		/// <summary>
		/// Binary read marks the instance so Equals also compares test version, IP address, ISP,
		/// city, country, continent and coordinates; JSON and XML reads clear the flag because
		/// those formats do not carry all of these fields.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			// Set before any field is read, so Equals treats this instance as binary-sourced even
			// if reading later fails.
			_isReadFromBinary = true;

			// Base Read restores Version, which the gates further down depend on.
			base.Read(reader);
			byte version = Version;

			// Each read must match the type and position written in Write, for example an 8-byte
			// test id followed by a 1-byte test version.
			_testId = reader.ReadInt64();
			_testVersion = reader.ReadByte();
			_testType = (AvailableTestType)reader.ReadByte();
			_syntheticLocationId = reader.ReadInt16();
			_divisionId = reader.ReadInt32();
			_divisionParentType = (AvailableObjectType)reader.ReadByte();
			_divisionParentId = reader.ReadInt64();
			reader.ReadDateTime(ref _reportWindow);
			reader.ReadVarString1(ref _testName);
			reader.ReadVarString1(ref _syntheticLocationName);
			reader.ReadObject(ref _namedMonitorRawData);
			reader.ReadList1(ref _listSteps);

			// Optional fields are reset before reading, so a reused instance keeps no stale values
			// when the stream holds nulls or an older version skips them.
			_asnValue = null;
			_diagnosticTraceRoute = null;
			_ipAddress = null;
			_ispName = null;
			_latitude = null;
			_longitude = null;
			_cityName = null;
			_countryName = null;
			_continentId = 0;
			reader.ReadObject(ref _diagnosticTraceRoute);
			reader.ReadNullable(out _asnValue);
			// The address is read only when the presence flag is true, and otherwise stays null
			// from the reset above.
			if (reader.ReadBoolean()) reader.ReadIPAddress(ref _ipAddress);
			reader.ReadVarString1(ref _ispName);
			reader.ReadNullable(out _latitude);
			reader.ReadNullable(out _longitude);

			// Must mirror the write order and version gates exactly; any reorder or new field has
			// to go at the end behind a new version check, or older records misalign.
			if (4 < version)
			{
				reader.ReadDateTime(ref _actualRuntime);
				reader.ReadList2(ref _listTestLabels);
				if (5 < version)
				{
					reader.ReadVarString1(ref _cityName);
					reader.ReadVarString1(ref _countryName);
					// Assigned straight from the stream without going through the ContinentId
					// setter's enum check.
					_continentId = reader.ReadByte();
				}
			}

			reader.ReadEndOfRecord();
		}

		#endregion

		#region IJsonReader & IJsonWriter Implementation

		/// <summary>
		/// Builds the whole JSON tree in a fresh dictionary assigned to the out parameter, so
		/// nothing from an earlier call carries over.
		/// </summary>
		public virtual void Write(out JsonObject writer)
		{
			// The JSON shape is flat at top level with nested TestDetail, Summary, Steps and
			// Diagnostic objects; "Version" is always the external constant 4 while "V" holds the
			// internal data version.
			var topLevel = new Dictionary<string, JsonObject>();
			writer = new JsonObject(topLevel);
			topLevel[JsonKeyVersionExternal] = new JsonObject(VersionExternal);
			topLevel["V"] = new JsonObject(Version);

			// TestDetail is created even when empty. TestId is placed at top level, not inside it,
			// and Read looks for it there.
			var testDetail = topLevel.GetJsonDictionaryForWriting(JsonKeyTestDetail);
			topLevel[JsonSubKeyTestId] = new JsonObject(_testId);
			if (!string.IsNullOrEmpty(_testName))
				testDetail[JsonSubKeyTestName] = new JsonObject(_testName);
			// The display test type is written, not the stored test type; Read maps it back
			// through GetTestType using the monitor type, so both keys must be present for the
			// test type to survive.
			testDetail[JsonSubKeyTestTypeId] = new JsonObject((long)DisplayTestType);
			// The report window uses the ExcelImport format and the runtime uses ExcelCompatible.
			// Read passes both through ValidateDateTime.
			topLevel[JsonSubKeyReportWindow] = new JsonObject(_reportWindow.GetString(DateTimeUtility.Format.ExcelImport));

			// Labels are written in their light form into a TestDetail array. Readers restore them
			// with ReadLight, which is why Equals also accepts EqualsLight.
			int testLabelsCount = _listTestLabels?.Count ?? 0;
			if (0 < testLabelsCount)
			{
				var testLabels = testDetail.GetJsonArrayForWriting(JsonSubKeyTestLabels);
				for (int i = 0; i < testLabelsCount; i++)
				{
					var label = _listTestLabels[i];
					var labelDictionary = new Dictionary<string, JsonObject>(label.DictionaryCapacity);
					label.WriteLight(labelDictionary);
					testLabels.Add(new JsonObject(labelDictionary));
				}
			}

			topLevel[JsonSubKeySyntheticLocationId] = new JsonObject(_syntheticLocationId);
			if (!string.IsNullOrEmpty(_syntheticLocationName))
				topLevel[JsonSubKeySyntheticLocationName] = new JsonObject(_syntheticLocationName);
			if (!string.IsNullOrEmpty(_cityName))
				topLevel[JsonSubKeyCityName] = new JsonObject(_cityName);
			if (!string.IsNullOrEmpty(_countryName))
				topLevel[JsonSubKeyCountryName] = new JsonObject(_countryName);
			// Zero is treated as no continent and is not written, so a reader keeps its cleared
			// default.
			if (0 < _continentId)
				topLevel[JsonSubKeyContinentId] = new JsonObject(_continentId);

			if (_asnValue.HasValue)
				topLevel[JsonSubKeyAsn] = new JsonObject(_asnValue.Value);

			// The runtime is written even when it still holds DateTime.MinValue.
			topLevel[JsonSubKeyActualRuntime] = new JsonObject(_actualRuntime.GetString(DateTimeUtility.Format.ExcelCompatible));
			topLevel[JsonSubKeyDivisionId] = new JsonObject(_divisionId);
			// A Division parent, or any other type, writes no parent id key. Read then falls back
			// to Division.
			switch (_divisionParentType)
			{
				case AvailableObjectType.Reseller:
				{
					topLevel[JsonSubKeyResellerId] = new JsonObject(_divisionParentId);
					break;
				}
				case AvailableObjectType.Client:
				{
					topLevel[JsonSubKeyClientId] = new JsonObject(_divisionParentId);
					break;
				}
			}

			// Summary, steps, destination id and the monitor type id are written only when raw
			// data exists; without MonitorTypeId, Read cannot rebuild raw data, test type or
			// labels.
			if (_namedMonitorRawData?.RawData != null)
			{
				// A zero or negative destination id is left out. Read only looks for it after
				// rebuilding raw data.
				int synLocationIdTwo = SyntheticLocationDestinationId;
				if (0 < synLocationIdTwo)
					topLevel[JsonSubKeySyntheticLocationDestinationId] = new JsonObject(synLocationIdTwo);
				testDetail[JsonSubKeyMonitorTypeId] = new JsonObject((int)_namedMonitorRawData.MonitorType);
				var summary = topLevel.GetJsonDictionaryForWriting(JsonKeySummary);
				// The summary fields go into their own "Summary" dictionary, while the monitor
				// type is kept in TestDetail.
				_namedMonitorRawData.WriteNoMonitorData(summary);
				int countSteps = CountSteps;
				if (0 < countSteps)
				{
					// Each step becomes its own dictionary in the "Steps" array, in list order, so
					// Read restores them by index.
					var steps = topLevel.GetJsonArrayForWriting(JsonKeySteps);
					for (int i = 0; i < countSteps; i++)
					{
						var step = new Dictionary<string, JsonObject>();
						_listSteps[i].WriteNoMonitorData(step);
						steps.Add(new JsonObject(step));
					}
				}
			}
			// The trace route nests under Diagnostic.TraceRoute, the same path both readers use.
			if (_diagnosticTraceRoute != null)
			{
				var diagnostic = topLevel.GetJsonDictionaryForWriting(JsonKeyDiagnostic);
				var diagTraceRoute = diagnostic.GetJsonDictionaryForWriting(JsonSubKeyDiagnosticTraceRoute);
				_diagnosticTraceRoute.WriteDictionary(diagTraceRoute);
			}
		}

		public virtual void Read(JsonObject reader)
		{
			// Clear resets everything, including MacroResultDataFormat to Xml, so any missing key
			// leaves its default rather than a previous value.
			Clear();
			_isReadFromBinary = false;

			// Input that is not a JSON object leaves the instance exactly as Clear set it.
			var topLevel = reader.DictionaryObject;
			if (topLevel == null)
				return;

			// Without a "V" key, Version stays at CurrentVersion from Clear.
			if (topLevel.TryGetValue("V", out var value))
			{
				if (value.IsInteger)
					Version = (byte)value.IntegerObject.ValidateByte();
			}
			if (topLevel.TryGetValue(JsonSubKeyTestId, out value))
			{
				if (value.IsInteger)
					_testId = value.IntegerObject.ValidateLong();
			}
			if (topLevel.TryGetValue(JsonSubKeyReportWindow, out value))
			{
				if (value.IsString)
					_reportWindow = value.StringObject.ValidateDateTime();
			}
			if (topLevel.TryGetValue(JsonSubKeySyntheticLocationId, out value))
			{
				if (value.IsInteger)
					_syntheticLocationId = (short)value.IntegerObject.ValidateShort();
			}
			if (topLevel.TryGetValue(JsonSubKeySyntheticLocationName, out value))
			{
				if (value.IsString)
					SyntheticLocationName = value.StringObject;
			}
			if (topLevel.TryGetValue(JsonSubKeyCityName, out value))
			{
				if (value.IsString)
					_cityName = value.StringObject;
			}
			if (topLevel.TryGetValue(JsonSubKeyCountryName, out value))
			{
				if (value.IsString)
					_countryName = value.StringObject;
			}
			if (topLevel.TryGetValue(JsonSubKeyContinentId, out value))
			{
				// Goes through the ContinentId setter, so the id passes the same enum check as any
				// other assignment.
				if (value.IsInteger)
					ContinentId = (byte)value.IntegerObject.ValidateByte();
			}

			if (topLevel.TryGetValue(JsonSubKeyAsn, out value))
			{
				// Only positive integers are accepted, so "Asn": 0 or a negative value leaves the
				// ASN null.
				if (value.IsInteger && 0 < value.IntegerObject)
					_asnValue = (int)value.IntegerObject.ValidateInt();
			}
			// Unlike the other keys, the runtime value is not type-checked before use.
			if (topLevel.TryGetValue(JsonSubKeyActualRuntime, out value))
				_actualRuntime = value.StringObject.ValidateDateTime();

			if (topLevel.TryGetValue(JsonSubKeyDivisionId, out value))
			{
				if (value.IsInteger)
					_divisionId = (int)value.IntegerObject.ValidateInt();
			}
			// Client id wins over reseller id when both appear; when neither is an integer, the
			// parent type falls back to Division, not None.
			if (topLevel.TryGetValue(JsonSubKeyClientId, out value) && value.IsInteger)
			{
				_divisionParentId = value.IntegerObject.ValidateLong();
				_divisionParentType = AvailableObjectType.Client;
			}
			else if (topLevel.TryGetValue(JsonSubKeyResellerId, out value) && value.IsInteger)
			{
				_divisionParentId = value.IntegerObject.ValidateLong();
				_divisionParentType = AvailableObjectType.Reseller;
			}
			else _divisionParentType = AvailableObjectType.Division;

			// A missing TestDetail leaves test name, test type, labels, summary and steps at their
			// cleared values.
			var testDetail = topLevel.GetJsonDictionaryForReading(JsonKeyTestDetail);
			if (testDetail != null)
			{
				if (testDetail.TryGetValue(JsonSubKeyTestName, out value))
				{
					if (value.IsString)
						TestName = (string)value.StringObject;
				}
				// Test type, labels, summary and steps are read only inside the MonitorTypeId
				// branch, so a payload without it yields Unknown test type and no labels or steps.
				if (testDetail.TryGetValue(JsonSubKeyMonitorTypeId, out value))
				{
					if (value.IsInteger)
					{
						// The monitor type is narrowed to a byte before being cast to the enum.
						var monitorType = (AvailableMonitorType)(byte)value.IntegerObject.ValidateByte();
						// The test type must be resolved here, before IsTransactionalTest is
						// checked further down; reordering would skip steps.
						if (testDetail.TryGetValue(JsonSubKeyTestTypeId, out value))
						{
							if (value.IsInteger)
								_testType = GetTestType(monitorType, (AvailableDisplayTestType)(byte)value.IntegerObject.ValidateByte());
						}
						if (testDetail.TryGetValue(JsonSubKeyTestLabels, out value))
						{
							// A Labels value that is not an array is ignored. Entries that are not
							// objects are skipped, so the list can be shorter than the array.
							var labels = value.ArrayObject;
							if (labels != null)
							{
								var size = labels.Count;
								_listTestLabels = new List<FeederLabel>(size);
								for (int i = 0; i < size; i++)
								{
									var label = labels[i].DictionaryObject;
									if (label != null)
									{
										FeederLabel newLabel = new FeederLabel();
										newLabel.ReadLight(label);
										_listTestLabels.Add(newLabel);
									}
								}
							}
						}
						// A fresh raw-data holder is built from the monitor type alone; if that
						// type has no raw data, destination id and summary are skipped.
						_namedMonitorRawData = new SyntheticNodeNamedMonitorRawData(monitorType);
						if (_namedMonitorRawData?.RawData != null)
						{
							if (topLevel.TryGetValue(JsonSubKeySyntheticLocationDestinationId, out value))
							{
								if (value.IsInteger)
									_namedMonitorRawData.SyntheticLocationIdSecondary = (int)value.IntegerObject.ValidateInt();
							}
							// Without a Summary object, steps are not read even if a Steps array
							// is present.
							var summary = topLevel.GetJsonDictionaryForReading(JsonKeySummary);
							if (summary != null)
							{
								_namedMonitorRawData.ReadNoMonitorData(summary);
								// Steps are read only for transactional tests on a transactional
								// monitor type; otherwise any Steps array in the input is ignored.
								if (IsTransactionalTest && monitorType.IsSyntheticTransactionalMonitorType())
								{
									// Each step is rebuilt with the summary's monitor type, and
									// array entries that are not objects are skipped.
									var steps = topLevel.GetJsonArrayForReading(JsonKeySteps);
									int stepsCount = steps?.Count ?? 0;
									if (0 < stepsCount)
									{
										_listSteps = new List<SyntheticNodeNamedMonitorRawData>(stepsCount);
										for (var i = 0; i < stepsCount; i++)
										{
											var step = steps[i].DictionaryObject;
											if (step != null)
											{
												SyntheticNodeNamedMonitorRawData newStep = new SyntheticNodeNamedMonitorRawData(monitorType);
												newStep.ReadNoMonitorData(step);
												_listSteps.Add(newStep);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// The trace route is rebuilt only when both Diagnostic and its TraceRoute key are
			// present.
			var diagnostic = topLevel.GetJsonDictionaryForReading(JsonKeyDiagnostic);
			if (diagnostic != null)
			{
				if (diagnostic.TryGetValue(JsonSubKeyDiagnosticTraceRoute, out value))
				{
					_diagnosticTraceRoute = new TraceRouteData();
					_diagnosticTraceRoute.ReadDictionary(value.DictionaryObject);
				}
			}
		}

		#endregion

		#region IXmlWriter & IXmlReader Implementation

		public override void Write(XmlNode parent, XmlDocument document)
		{
			// XML puts scalar ids and times in attributes with the first character lowercased, for
			// example "TestId" becomes "testId", while names, test details, summary and steps
			// become child elements.
			parent.GetXmlAttributeForWritingValue(document, JsonKeyVersionExternal.LowercaseFirstCharacter(), VersionExternal);
			// The internal version goes into attribute "v" on the parent element, and the test id
			// becomes attribute "testId".
			parent.GetXmlAttributeForWritingValue(document, "V".LowercaseFirstCharacter(), Version);
			var testDetail = parent.GetXmlNodeForWriting(document, JsonKeyTestDetail);
			parent.GetXmlAttributeForWritingValue(document, JsonSubKeyTestId.LowercaseFirstCharacter(), _testId);
			if (!string.IsNullOrEmpty(_testName))
				testDetail.GetXmlNodeForWritingValue(document, JsonSubKeyTestName, _testName);
			// Like JSON, the display test type is written as a byte, and the reader maps it back
			// through GetTestType.
			testDetail.GetXmlNodeForWritingValue(document, JsonSubKeyTestTypeId, (byte)DisplayTestType);

			int testLabelsCount = _listTestLabels?.Count ?? 0;
			if (0 < testLabelsCount)
			{
				var testLabels = testDetail.GetXmlNodeForWriting(document, JsonSubKeyTestLabels);
				// Each label writes itself into the Labels element. The reader walks that
				// element's children in order.
				for (int i = 0; i < testLabelsCount; i++)
					_listTestLabels[i].WriteLight(testLabels, document);
			}

			parent.GetXmlAttributeForWritingValue(document, JsonSubKeyReportWindow.LowercaseFirstCharacter(), _reportWindow.GetString(DateTimeUtility.Format.ExcelImport));
			parent.GetXmlAttributeForWritingValue(document, JsonSubKeySyntheticLocationId.LowercaseFirstCharacter(), _syntheticLocationId);
			if (!string.IsNullOrEmpty(_syntheticLocationName))
				parent.GetXmlNodeForWritingValue(document, JsonSubKeySyntheticLocationName, _syntheticLocationName);
			if (!string.IsNullOrEmpty(_cityName))
				parent.GetXmlNodeForWritingValue(document, JsonSubKeyCityName, _cityName);
			if (!string.IsNullOrEmpty(_countryName))
				parent.GetXmlNodeForWritingValue(document, JsonSubKeyCountryName, _countryName);
			// The continent id is a child element, not an attribute, and the reader looks for it
			// that way.
			if (0 < _continentId)
				parent.GetXmlNodeForWritingValue(document, JsonSubKeyContinentId, _continentId);
			// Written regardless of whether raw data exists, but the derived id is 0 without raw
			// data and is then skipped.
			int synLocationIdTwo = SyntheticLocationDestinationId;
			if (0 < synLocationIdTwo)
				parent.GetXmlAttributeForWritingValue(document, JsonSubKeySyntheticLocationDestinationId.LowercaseFirstCharacter(), SyntheticLocationDestinationId);

			if (_asnValue.HasValue)
				parent.GetXmlAttributeForWritingValue(document, JsonSubKeyAsn.LowercaseFirstCharacter(), _asnValue.Value);

			parent.GetXmlAttributeForWritingValue(document, JsonSubKeyActualRuntime.LowercaseFirstCharacter(), _actualRuntime.GetString(DateTimeUtility.Format.ExcelCompatible));

			parent.GetXmlAttributeForWritingValue(document, JsonSubKeyDivisionId.LowercaseFirstCharacter(), _divisionId);
			switch (_divisionParentType)
			{
				case AvailableObjectType.Reseller:
				{
					parent.GetXmlAttributeForWritingValue(document, JsonSubKeyResellerId.LowercaseFirstCharacter(), _divisionParentId);
					break;
				}
				case AvailableObjectType.Client:
				{
					parent.GetXmlAttributeForWritingValue(document, JsonSubKeyClientId.LowercaseFirstCharacter(), _divisionParentId);
					break;
				}
			}

			if (_namedMonitorRawData?.RawData != null)
			{
				// As in JSON, MonitorTypeId is written only with raw data, and without it the
				// reader rebuilds neither summary nor steps.
				testDetail.GetXmlNodeForWritingValue(document, JsonSubKeyMonitorTypeId, (byte)_namedMonitorRawData.MonitorType);
				var summary = parent.GetXmlNodeForWriting(document, JsonKeySummary);
				_namedMonitorRawData.WriteNoMonitorData(summary, document);
				int countSteps = CountSteps;
				if (0 < countSteps)
				{
					var steps = parent.GetXmlNodeForWriting(document, JsonKeySteps);
					for (int i = 0; i < countSteps; i++)
					{
						// Each step gets its own element; the false argument is taken to force a
						// new node rather than reuse an existing "Step" child, so that "Step"
						// children can be read back in order with SelectNodes.
						var step = steps.GetXmlNodeForWriting(document, JsonSubKeyStep, false);
						_listSteps[i].WriteNoMonitorData(step, document);
					}
				}
			}

			if (_diagnosticTraceRoute != null)
			{
				// Nests the trace route as Diagnostic/TraceRoute, matching the path the XML reader
				// checks.
				var diagnostic = parent.GetXmlNodeForWriting(document, JsonKeyDiagnostic);
				var diagTraceRoute = diagnostic.GetXmlNodeForWriting(document, JsonSubKeyDiagnosticTraceRoute);
				_diagnosticTraceRoute.Write(diagTraceRoute, document);
			}
		}

		/// <summary>
		/// Mirrors the XML writer; the external "version" attribute is not read back, only "v".
		/// </summary>
		public override void Read(XmlNode parent)
		{
			// Clear runs first so missing attributes and elements keep their defaults rather than
			// an earlier value.
			Clear();
			_isReadFromBinary = false;

			var attribute = parent.GetXmlAttributeForReading("V".LowercaseFirstCharacter());
			if (attribute != null)
				Version = attribute.GetXmlNodeByte(false);
			attribute = parent.GetXmlAttributeForReading(JsonSubKeyTestId.LowercaseFirstCharacter());
			if (attribute != null)
				_testId = attribute.GetXmlNodeLong(false);
			attribute = parent.GetXmlAttributeForReading(JsonSubKeyReportWindow.LowercaseFirstCharacter());
			// Passes the attribute text through ValidateDateTime, the same parser the JSON reader
			// uses for this value.
			if (attribute != null)
				_reportWindow = attribute.Value.ValidateDateTime();
			attribute = parent.GetXmlAttributeForReading(JsonSubKeySyntheticLocationId.LowercaseFirstCharacter());
			if (attribute != null)
				_syntheticLocationId = attribute.GetXmlNodeShort(false);
			var syntheticLocation = parent.GetXmlNodeForReading(JsonSubKeySyntheticLocationName);
			if (syntheticLocation != null)
				SyntheticLocationName = syntheticLocation.InnerText;
			syntheticLocation = parent.GetXmlNodeForReading(JsonSubKeyCityName);
			if (syntheticLocation != null)
				_cityName = syntheticLocation.InnerText;
			syntheticLocation = parent.GetXmlNodeForReading(JsonSubKeyCountryName);
			if (syntheticLocation != null)
				_countryName = syntheticLocation.InnerText;
			syntheticLocation = parent.GetXmlNodeForReading(JsonSubKeyContinentId);
			if (syntheticLocation != null)
				ContinentId = syntheticLocation.GetXmlNodeByte();

			attribute = parent.GetXmlAttributeForReading(JsonSubKeyAsn.LowercaseFirstCharacter());
			if (attribute != null)
				_asnValue = (int)attribute.GetXmlNodeInt(false);

			attribute = parent.GetXmlAttributeForReading(JsonSubKeyActualRuntime.LowercaseFirstCharacter());
			if (attribute != null)
				_actualRuntime = attribute.GetXmlNodeDateTime();

			attribute = parent.GetXmlAttributeForReading(JsonSubKeyDivisionId.LowercaseFirstCharacter());
			if (attribute != null)
				_divisionId = (int)attribute.GetXmlNodeInt(false);
			// A client id attribute takes precedence over a reseller id. With neither, the parent
			// type becomes Division and the id stays 0.
			attribute = parent.GetXmlAttributeForReading(JsonSubKeyClientId.LowercaseFirstCharacter());
			if (attribute != null)
			{
				_divisionParentId = attribute.GetXmlNodeLong(false);
				_divisionParentType = AvailableObjectType.Client;
			}
			else
			{
				attribute = parent.GetXmlAttributeForReading(JsonSubKeyResellerId.LowercaseFirstCharacter());
				if (attribute != null)
				{
					_divisionParentId = attribute.GetXmlNodeLong(false);
					_divisionParentType = AvailableObjectType.Reseller;
				}
				else _divisionParentType = AvailableObjectType.Division;
			}

			var testDetail = parent.GetXmlNodeForReading(JsonKeyTestDetail);
			if (testDetail != null)
			{
				var testDetailOne = testDetail.GetXmlNodeForReading(JsonSubKeyTestName);
				if (testDetailOne != null)
					TestName = testDetailOne.InnerText;
				testDetailOne = testDetail.GetXmlNodeForReading(JsonSubKeyMonitorTypeId);
				if (testDetailOne != null)
				{
					// The monitor type must be read before the test type, because GetTestType
					// needs it.
					var monitorType = (AvailableMonitorType)testDetailOne.GetXmlNodeByte();
					testDetailOne = testDetail.GetXmlNodeForReading(JsonSubKeyTestTypeId);
					// Set here so IsTransactionalTest gives the right answer when the steps are
					// read below.
					if (testDetailOne != null)
						_testType = GetTestType(monitorType, (AvailableDisplayTestType)testDetailOne.GetXmlNodeByte());
					var labels = testDetail.GetXmlNodeForReading(JsonSubKeyTestLabels);
					if (labels != null)
					{
						// Every child node of Labels is handed to FeederLabel.ReadLight, one label
						// per child.
						var children = labels.ChildNodes;
						int size = children.Count;
						// An empty Labels element leaves the label list as cleared rather than
						// replacing it.
						if (0 < size)
						{
							_listTestLabels = new List<FeederLabel>(size);
							for (int i = 0; i < size; i++)
							{
								FeederLabel newLabel = new FeederLabel();
								newLabel.ReadLight(children[i]);
								_listTestLabels.Add(newLabel);
							}
						}
					}
					// A new summary is built from the monitor type alone. Its fields are then read
					// from the Summary element.
					_namedMonitorRawData = new SyntheticNodeNamedMonitorRawData(monitorType);
					if (_namedMonitorRawData?.RawData != null)
					{
						// The destination id is a parent attribute and is applied only when a
						// summary raw data object exists.
						attribute = parent.GetXmlAttributeForReading(JsonSubKeySyntheticLocationDestinationId.LowercaseFirstCharacter());
						if (attribute != null)
							_namedMonitorRawData.SyntheticLocationIdSecondary = (int)attribute.GetXmlNodeInt(false);
						var summary = parent.GetXmlNodeForReading(JsonKeySummary);
						if (summary != null)
						{
							_namedMonitorRawData.ReadNoMonitorData(summary);
							if (IsTransactionalTest && monitorType.IsSyntheticTransactionalMonitorType())
							{
								var steps = parent.GetXmlNodeForReading(JsonKeySteps);
								if (steps != null)
								{
									// SelectNodes with a bare name returns direct "Step" children
									// in document order, so steps keep the order they were written
									// in.
									var children = steps.SelectNodes(JsonSubKeyStep);
									int stepsCount = children.Count;
									if (0 < stepsCount)
									{
										_listSteps = new List<SyntheticNodeNamedMonitorRawData>(stepsCount);
										for (var i = 0; i < stepsCount; i++)
										{
											var step = children[i];
											SyntheticNodeNamedMonitorRawData newStep = new SyntheticNodeNamedMonitorRawData(monitorType);
											newStep.ReadNoMonitorData(step);
											_listSteps.Add(newStep);
										}
									}
								}
							}
						}
					}
				}
			}
			var diagnostic = parent.GetXmlNodeForReading(JsonKeyDiagnostic);
			if (diagnostic != null)
			{
				var diagnosticDetail = diagnostic.GetXmlNodeForReading(JsonSubKeyDiagnosticTraceRoute);
				if (diagnosticDetail != null)
				{
					// A new trace route reads itself from the nested element, and without that
					// element the field stays null.
					_diagnosticTraceRoute = new TraceRouteData();
					_diagnosticTraceRoute.Read(diagnosticDetail);
				}
			}
		}

		#endregion

		#region IOther Implementation

		/// <summary>
		/// Compares base data and scalar fields first, then binary-only fields, then steps by index
		/// and labels by index. Every stage is skipped once the result is false.
		/// </summary>
		public bool Equals(SyntheticNodeRealTimeApiData other)
		{
			// Test version counts only when both sides were read from binary; otherwise a JSON or
			// XML round trip, which never carries it, would always compare unequal.
			bool result = base.Equals(other) && _actualRuntime.Equals(other._actualRuntime) && _divisionId.Equals(other._divisionId) &&
			              _divisionParentId.Equals(other._divisionParentId) && _divisionParentType.Equals(other._divisionParentType) && _reportWindow.Equals(other._reportWindow) &&
			              _syntheticLocationId.Equals(other._syntheticLocationId) && string.Equals(_syntheticLocationName, other._syntheticLocationName) &&
			              _testId.Equals(other._testId) &&
			              (!_isReadFromBinary || !other._isReadFromBinary || _testVersion.Equals(other._testVersion)) &&
			              string.Equals(_testName, other._testName) && _testType.Equals(other._testType) &&
			              ObjectUtility.Equals(_namedMonitorRawData, other._namedMonitorRawData) && CountSteps.Equals(other.CountSteps) &&
			              ObjectUtility.Equals(_diagnosticTraceRoute, other._diagnosticTraceRoute) &&
			              ObjectUtility.Equals(_asnValue, other._asnValue);
			// The location-detail fields are compared only when this instance came from binary,
			// since only the binary form round-trips them; IP addresses are compared by their
			// string form.
			if (result && _isReadFromBinary)
				result = ((_ipAddress != null && other._ipAddress != null && string.Equals(_ipAddress.ToString(), other._ipAddress.ToString())) ||
				          (_ipAddress == null && other._ipAddress == null)) &&
				         string.Equals(_ispName, other._ispName) &&
				         string.Equals(_cityName, other._cityName) &&
				         string.Equals(_countryName, other._countryName) &&
				         _continentId == other._continentId &&
				         ObjectUtility.Equals(_latitude, other._latitude) && ObjectUtility.Equals(_longitude, other._longitude);
			// Steps are compared by index after CountSteps matched in the first check, so both
			// lists have the same length here.
			int steps = CountSteps;
			// Runs only when the earlier checks passed, so the matched CountSteps guarantees both
			// lists exist and have the same length.
			if (result && 0 < steps)
			{
				for (int i = 0; i < steps; i++)
				{
					result = _listSteps[i].Equals(other._listSteps[i]);
					if (!result) break;
				}
			}
			// A null label list counts as zero labels on either side, so a null list equals an
			// empty one.
			int testLabels = _listTestLabels?.Count ?? 0;
			result = result && testLabels == (other.TestLabels?.Count ?? 0);
			if (result && 0 < testLabels)
			{
				for (int i = 0; i < testLabels; i++)
				{
					// A label matches either fully or in its light form, because JSON and XML
					// carry only the light form.
					result = _listTestLabels[i].Equals(other._listTestLabels[i]) || _listTestLabels[i].EqualsLight(other._listTestLabels[i]);
					if (!result) break;
				}
			}

			return result;
		}

		/// <summary>
		/// Fills every field from parameters for tests. Next-step chains are switched off for the
		/// step raw-data types so that generated steps stay single.
		/// </summary>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// A null dictionary is replaced by a new one. Otherwise the HasNextStep overrides
			// below are written into the caller's dictionary.
			if (parameters == null)
				parameters = new Dictionary<string, RandomizeParameter>();
			// mutually exclusive
			parameters["SyntheticNodeEmulatedRawData.HasNextStep"] = FalseBooleanRandomizeParameter.Instance;
			parameters["SyntheticNodeWebSocketRawData.HasNextStep"] = FalseBooleanRandomizeParameter.Instance;
			parameters["SyntheticNodeWifiRawData.HasNextStep"] = FalseBooleanRandomizeParameter.Instance;

			// Version is drawn first because the version-5 block at the end depends on it.
			Version = parameters.RandomByte(RandomizeVersion);
			byte version = Version;

			_divisionId = parameters.RandomInt(RandomizeDivisionId);
			_divisionParentType = (AvailableObjectType)parameters.RandomByte(RandomizeDivisionParentType);
			// A Division parent keeps id 0, matching readers that set Division without an id.
			_divisionParentId = 0;
			if (_divisionParentType != AvailableObjectType.Division)
				_divisionParentId = parameters.RandomLong(RandomizeDivisionParentId);
			_reportWindow = parameters.RandomDateTime(RandomizeReportWindow);
			_syntheticLocationId = (short)parameters.RandomShort(RandomizeSyntheticLocationId);
			SyntheticLocationName = parameters.RandomString(RandomizeSyntheticLocationName);
			// RandomByte is used for the test id, so values are limited to whatever that call can
			// produce from the configured range.
			_testId = (long)parameters.RandomByte(RandomizeTestId);
			TestName = parameters.RandomString(RandomizeTestName);
			_testVersion = (byte)parameters.RandomByte(RandomizeTestVersion);
			// The monitor type of the random summary decides below whether test type and steps are
			// generated.
			_namedMonitorRawData = parameters.RandomizeObject<SyntheticNodeNamedMonitorRawData>();
			var monitorType = _namedMonitorRawData.MonitorType;

			// Steps, test type, trace route and ASN are reset before being conditionally filled,
			// so a reused instance keeps no earlier values.
			_listSteps = null;
			_testType = AvailableTestType.Unknown;
			_diagnosticTraceRoute = null;
			_asnValue = null;
			// Test type stays Unknown for non-transactional monitor types; the monitor types
			// listed below always force TransactionalWeb, and other transactional types draw
			// Unknown or Basic.
			if (monitorType.IsSyntheticTransactionalMonitorType())
			{
				switch (monitorType)
				{
					case AvailableMonitorType.TransactionFlash:
					case AvailableMonitorType.EmailEndToEnd:
					case AvailableMonitorType.EmailSend:
					case AvailableMonitorType.Voice:
					case AvailableMonitorType.Playwright:
					case AvailableMonitorType.Puppeteer:
					{
						_testType = AvailableTestType.TransactionalWeb;
						break;
					}
					default:
					{
						_testType = (AvailableTestType)parameters.RandomByte(RandomizeTestType);
						break;
					}
				}
				if (IsTransactionalTest)
				{
					// Steps are generated with the monitor type pinned to the summary's type, so
					// every step matches it; a copy keeps the caller's dictionary unchanged.
					var newParameters = new Dictionary<string, RandomizeParameter>(parameters);
					newParameters["SyntheticNodeMonitorRawData.MonitorType"] = new RandomizeParameter("SyntheticNodeMonitorRawData.MonitorType", (int)monitorType);
					// The step count comes from the 1 to 9 range of
					// RandomizeCountTransactionSteps, drawn from the caller's parameters.
					RandomizeUtility.RandomizeList(ref _listSteps, newParameters, parameters.RandomByte(RandomizeCountTransactionSteps), true);
				}
			}

			// Whether a trace route is generated comes from the flag with one true entry among
			// five.
			if (parameters.RandomBoolean(RandomizeHasTraceRouteData))
			{
				_diagnosticTraceRoute = parameters.RandomizeObject<TraceRouteData>();
			}

			// With the default range of 100 to 999 the ASN is positive, and the check below
			// handles overridden ranges.
			_asnValue = parameters.RandomInt(RandomizeAsnValue);
			var asnValue = _asnValue;
			// A non-positive ASN becomes null, matching the JSON reader, which accepts only
			// positive values.
			if (null != asnValue && 0 >= asnValue.Value)
				_asnValue = null;

			if (parameters.RandomBoolean(RandomizeHasIPAddress))
			{
				var ipAddress = parameters.RandomString(RandomizeIPAddress);
				// IPAddress.TryParse sets the out value to null when parsing fails, so a bad
				// string leaves no address.
				IPAddress.TryParse(ipAddress, out _ipAddress);
			}
			// These go through the property setters, so IspName gets its null-to-empty handling
			// and limit, and the continent id passes the enum check.
			IspName = parameters.RandomString(RandomizeIspName);
			CityName = parameters.RandomString(RandomizeCityName);
			CountryName = parameters.RandomString(RandomizeCountryName);
			ContinentId = (byte)parameters.RandomLong(RandomizeContinentId);
			if (parameters.RandomBoolean(RandomizeHasLatitudeAndLongitude))
			{
				// Coordinates are set as a pair, or both keep their previous values.
				_latitude = parameters.RandomFloat(RandomizeLatitude);
				_longitude = parameters.RandomFloat(RandomizeLongitude);
			}
			// new in v5
			if (4 < version)
			{
				_actualRuntime = parameters.RandomDateTime(RandomizeActualRuntime);

				// The label count is drawn through RandomizeUtility directly rather than from the
				// parameters dictionary, in a range of 0 to 10. When the count is 0 or the version
				// is 4, the label list is left as it was.
				int count = RandomizeUtility.RandomInt(RandomizeTestLabelsCount);
				if (count > 0)
					RandomizeUtility.RandomizeList(ref _listTestLabels, parameters, count, true);
			}
		}

		/// <summary>
		/// Restores the defaults that both public Update overloads and the JSON and XML readers
		/// rely on, including an empty ISP name rather than null.
		/// </summary>
		public void Clear()
		{
			// Readers that find no version value therefore report CurrentVersion.
			Version = CurrentVersion;
			_actualRuntime = DateTime.MinValue;
			_asnValue = null;
			_cityName = null;
			_countryName = null;
			_continentId = 0;
			_diagnosticTraceRoute = null;
			_divisionId = 0;
			_divisionParentId = 0;
			_divisionParentType = AvailableObjectType.None;
			_ipAddress = null;
			_ispName = string.Empty;
			_latitude = null;
			// The labels list is cleared in place, not replaced, so a list assigned from outside
			// is emptied as well.
			_listTestLabels.Clear();
			_longitude = null;
			MacroResultDataFormat = AvailableApiPostFormatType.Xml;
			_namedMonitorRawData = null;
			_listSteps = null;
			_reportWindow = DateTime.MinValue;
			_syntheticLocationId = 0;
			_syntheticLocationName = null;
			_testId = 0;
			_testName = null;
			_testType = AvailableTestType.Unknown;
			// Test version defaults to 1, not 0.
			_testVersion = 1;
		}

		/// <summary>
		/// Builds an HTML key-value table for the monitor view. "&amp;nbsp;" stands in for missing
		/// values so cells are never blank.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			var content = new HtmlWriter();
			content.TableKeyValueRecord("Test-ID", _testId);
			content.TableKeyValueRecord("Test-Version", _testVersion);
			content.TableKeyValueRecord("Test-Type", _testType);
			content.TableKeyValueRecord("Test-Name", _testName ?? "&nbsp;");
			// The location is formatted as name then id in brackets, for example "Alpha [12]",
			// using the invariant culture.
			content.TableKeyValueRecord("Synthetic-Location", string.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _syntheticLocationName, _syntheticLocationId));
			content.TableKeyValueRecord("ASN", _asnValue == null ? "&nbsp;" : _asnValue.Value.ToString(CultureInfo.InvariantCulture));
			content.TableKeyValueRecord("Report-Window (UTC)", _reportWindow.GetString(DateTimeUtility.Format.UsEastern));
			content.TableKeyValueRecord("Division-ID", _divisionId);
			content.TableKeyValueRecord("Division-Parent-Type", _divisionParentType);
			content.TableKeyValueRecord("Division-Parent-ID", _divisionParentId);
			// The summary, steps and trace route are rendered by MonitorQuerySingleton in the
			// requested format.
			content.TableKeyValueRecord("Monitor-Raw-Data<br/>Summary",
				_namedMonitorRawData != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _namedMonitorRawData) : "&nbsp;");
			if (_listSteps != null)
				content.TableKeyValueRecord("Monitor-Raw-Data<br/>Transaction-Steps", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listSteps));
			if (_diagnosticTraceRoute != null)
				content.TableKeyValueRecord("Diagnostic-Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _diagnosticTraceRoute));

			content.TableKeyValueRecord("IP Address", (_ipAddress?.ToString()) ?? "&nbsp;");
			content.TableKeyValueRecord("ISP Name", _ispName);
			content.TableKeyValueRecord("Latitude", _latitude);
			content.TableKeyValueRecord("Longitude", _longitude);
			content.TableKeyValueRecord("City Name", _cityName);
			content.TableKeyValueRecord("Country Name", _countryName);
			// The continent name is shown only for a nonzero id, so 0 never prints an enum default
			// name.
			content.TableKeyValueRecord("Continent Name", _continentId > 0 ? ContinentName : "&nbsp;");

			// An unset runtime at DateTime.MinValue is omitted from the table.
			if (!_actualRuntime.Equals(DateTime.MinValue))
				content.TableKeyValueRecord("Actual-Runtime (UTC)", _actualRuntime.GetString(DateTimeUtility.Format.UsEasternTest));
			if (_listTestLabels != null)
				content.TableKeyValueRecord("TestLabels", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listTestLabels));

			return content.ToString();
		}

		#endregion

		#region Update

		/// <summary>
		/// Returns false and leaves the instance cleared when the results hold no synthetic-node
		/// result; location fields stay at their defaults when configData is null.
		/// </summary>
		public bool Update(Results results, SyntheticNodeTest test, SyntheticNodeConfigurationData configData)
		{
			// Clear runs first, so an early false return leaves a fully reset instance.
			Clear();

			PrimaryBaseSyntheticNodeTestResultsData snData = results.PrimaryBaseSyntheticNodeTestResults;
			// may not be derived from PrimaryBaseSyntheticNodeTestResultsData
			if (snData == null)
				return false;
			// Macro escaping depends on this value, so it is set before any macro can run.
			MacroResultDataFormat = test.ApiPostUrlRealTimeFormatType;
			// The customized format type applies only when a custom template is present and the
			// format is CustomizedData; macro escaping follows MacroResultDataFormat.
			if (!string.IsNullOrEmpty(test.CustomizedFormatData) && (MacroResultDataFormat == AvailableApiPostFormatType.CustomizedData))
				MacroResultDataFormat = test.CustomizedFormatType;

			TestName = test.TestName;
			// The test type is taken from the test before the shared Update runs, which
			// UpdateTransactionSteps needs for IsTransactionalTest.
			_testType = (AvailableTestType)test.TestTypeId;
			_testVersion = test.TestVersion;
			_divisionId = test.DivisionId;
			_divisionParentId = test.DivisionParentId;
			_divisionParentType = test.DivisionParentType;
			// Labels are copied through ObjectUtility.Clone rather than shared with the test.
			ObjectUtility.Clone(test.ListLabels, out _listTestLabels);

			if (configData != null)
			{
				_syntheticLocationId = configData.SyntheticLocationId;
				SyntheticLocationName = configData.SyntheticLocationName;
				_asnValue = configData.AsnValue;
				_latitude = configData.Latitude;
				_longitude = configData.Longitude;
				IspName = configData.IspName;
				_cityName = configData.CityName;
				_countryName = configData.CountryName;
				_continentId = configData.ContinentId;
			}
			// The shared step fills test id, times, IP address, summary, steps and trace route
			// from the results.
			Update(results, snData);
			return true;
		}

		/// <summary>
		/// Fills both the instance and the observer's push settings; returns false with the
		/// instance cleared when there is no synthetic result or no push endpoint.
		/// </summary>
		public bool Update(SyntheticNodeRealTimeApiDataObserver observer, Results results, FeederDivision division, FeederTest test, FeederSyntheticLocation location)
		{
			// Clear runs first, and the observer is not touched when either early return below
			// fires.
			Clear();

			PrimaryBaseSyntheticNodeTestResultsData snData = results.PrimaryBaseSyntheticNodeTestResults;
			// may not be derived from PrimaryBaseSyntheticNodeTestResultsData
			if (snData == null)
				return false;
			var apiEndpoint = test.PushApiEndpointObject;
			if (apiEndpoint == null)
				return false;
			// The observer takes the endpoint's URL, method, format and retry count used for
			// pushing.
			observer.PostFormatType = apiEndpoint.FormatType;
			observer.ListApiAlertGroupItems = test.ListApiRealTimeSummaryAlertGroupItems;
			observer.Url = apiEndpoint.Url;
			observer.CountPushAttemptsBeforeAlert = apiEndpoint.CountPushAttemptsBeforeAlert;
			observer.HttpMethod = apiEndpoint.HttpMethod;
			var apiTemplate = test.ApiPushTemplateObject;
			// A template replaces the post format only when the endpoint format is CustomizedData,
			// and then the template's own format is used.
			if (apiTemplate != null && (apiEndpoint.FormatType == AvailableApiPostFormatType.CustomizedData))
			{
				observer.CustomTemplate = apiTemplate.FormatData;
				observer.PostFormatType = apiTemplate.FormatType;
			}
			var headers = apiEndpoint.ListRequestHeaders;
			int headersCount = headers?.Count ?? 0;
			if (headersCount > 0)
			{
				// At most 255 headers are copied, each cloned so later edits to the test do not
				// reach the observer.
				headersCount = Math.Min(headersCount, 255);
				var listHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(headersCount);
				for (int i = 0; i < headersCount; i++)
					listHeaders.Add((FeederAssociatedRequestHeaderFlyweight)headers[i].Clone());
				observer.ListApiRequestHeaders = listHeaders;
			}
			// For example, a test format of CustomizedData with a template whose format is Json
			// makes Escape produce JSON-escaped strings.
			MacroResultDataFormat = test.ApiPostUrlRealTimeFormatType;
			if (!string.IsNullOrEmpty(observer.CustomTemplate) && (MacroResultDataFormat == AvailableApiPostFormatType.CustomizedData))
				MacroResultDataFormat = observer.PostFormatType;

			TestName = test.Name;
			_testType = (AvailableTestType)test.TestTypeId;
			_testVersion = test.TestVersion;
			_divisionId = test.DivisionId;
			// The division parent comes from the division object, not from the test as in the
			// other overload.
			_divisionParentId = division.ObjectId;
			_divisionParentType = (AvailableObjectType)division.ObjectTypeId;
			ObjectUtility.Clone(test.Labels, out _listTestLabels);

			// Without a location, location id, name and geographic fields keep the values from
			// Clear.
			if (location != null)
			{
				_syntheticLocationId = location.Id;
				SyntheticLocationName = location.Name;
				_asnValue = location.AsnValue;
				_latitude = location.GeographyCityLatitude;
				_longitude = location.GeographyCityLongitude;
				IspName = location.InternetServiceProviderName;
				_cityName = location.GeographyCityName;
				_countryName = location.CountryName;
				_continentId = location.ContinentId;
			}
			Update(results, snData);
			return true;
		}

		private void Update(Results results, PrimaryBaseSyntheticNodeTestResultsData snData)
		{
			// The test id comes from the results, not from the test configuration.
			_testId = results.TestId;
			_actualRuntime = snData.ActualRuntime;
			_reportWindow = snData.ReportWindowTime;
			var ip = results.UserHostAddressObject;
			if (ip != null)
			{
				// Only non-IPv6 addresses are kept; an IPv6 host address leaves IPAddress null.
				if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
					_ipAddress = ip;
			}

			var monitorType = results.MonitorTypeValue;
			// The raw data is created by the results data, linked back to the results, then
			// updated with true. Step raw data is updated with false.
			var rawData = snData.CreateRawData();
			rawData.ResultsObject = results;
			rawData.Update(snData, true);
			// The summary carries monitor type, location ids, report window, raw data and the
			// result name.
			_namedMonitorRawData = new SyntheticNodeNamedMonitorRawData(monitorType, snData.SyntheticLocationId, _reportWindow, rawData, snData.Name, snData.SyntheticLocationIdSecondaryForMerging);
			// Steps are built after the summary and after the caller set _testType, because
			// UpdateTransactionSteps checks IsTransactionalTest.
			UpdateTransactionSteps(monitorType, snData, rawData);

			// Only results that implement ITraceRouteData and hold a route give a trace route,
			// which is copied into a new instance.
			if (snData is ITraceRouteData traceRouteData)
			{
				if (traceRouteData.TraceRoute != null)
					_diagnosticTraceRoute = new TraceRouteData(traceRouteData.TraceRoute);
			}
		}

		/// <summary>
		/// Builds the step list only for HTTP-based synthetic monitor types excluding single
		/// object, and only from emulated results.
		/// </summary>
		private void UpdateTransactionSteps(AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData snData, BaseSyntheticNodeRawData rawData)
		{
			// Monitor types outside the HTTP-based flag set, or the single-object type, return
			// without touching the step list.
			var mask = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType);
			if ((mask & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject) == 0)
				return;
			if (snData is SyntheticNodeEmulatedTestResultsData data)
			{
				// A single-step, non-transactional run keeps no step list; its content zones go on
				// the summary raw data instead.
				if ((data.NextStep == null) && (!IsTransactionalTest))
				{
					if (rawData is SyntheticNodeEmulatedRawData emulatedRawData)
						emulatedRawData.AssignContentZonesHostCollections(data);
					return;
				}
				// The list is created only when steps will be built, so non-step results keep a
				// null list.
				if (_listSteps == null)
					_listSteps = new List<SyntheticNodeNamedMonitorRawData>();

				// The walk starts with the results data itself, so the first step describes the
				// same result as the summary, then follows NextStep.
				while (data != null)
				{
					rawData = data.CreateRawData();
					var stepRawData = rawData as SyntheticNodeEmulatedRawData;
					// A step whose raw data is not emulated stops the walk, leaving the steps
					// gathered so far.
					if (stepRawData == null)
						break;
					stepRawData.Update(data, false);
					stepRawData.AssignContentZonesHostCollections(data);
					// The step count is capped at 255. The cap is checked after the step is
					// prepared, so the loop stops at the cap with extra steps left unadded.
					if (_listSteps.Count >= 255)
						break;
					_listSteps.Add(new SyntheticNodeNamedMonitorRawData(monitorType,
						snData.SyntheticLocationId,
						snData.ReportWindowTime,
						stepRawData,
						data.Name,
						snData.SyntheticLocationIdSecondaryForMerging));
					data = data.NextStep;
				}
			}
		}

		/// <summary>
		/// Resolves one template keyword case-insensitively. It always returns true with a non-null
		/// result, an empty string when unresolved, so unknown keywords are not logged as macro
		/// failures.
		/// </summary>
		public bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			// Result starts null so each case can leave it unset, and the check at the end turns
			// null into an empty string.
			result = null;
			if (string.IsNullOrEmpty(keyword))
				return false;

			// Lowercasing makes every keyword case-insensitive; for example "TestId" and "testid"
			// both match.
			keyword = keyword.ToLowerInvariant();
			switch (keyword)
			{
				case "asn":
				{
					// Without an ASN the macro yields an empty string.
					if (AsnValue.HasValue)
						result = AsnValue.Value.ToString();
					break;
				}
				case "clientid":
				{
					// Client and reseller macros yield the parent id only for their own parent
					// type, and an empty string otherwise.
					if (DivisionParentType == AvailableObjectType.Client)
						result = DivisionParentId.ToString();
					break;
				}
				case "diagnostictraceroute":
				{
					if (DiagnosticTraceRoute != null)
					{
						// With a sub-template the trace route fills it through its own macros;
						// without one, its JSON form is returned.
						if (parameters != null && parameters.Length > 0 && parameters[0] != null)
							result = parameters[0].ComposeMacroData(DiagnosticTraceRoute.HandleMacros);
						else
						{
							Dictionary<string, JsonObject> root = new Dictionary<string, JsonObject>();
							DiagnosticTraceRoute.WriteDictionary(root);
							JsonObject json = new JsonObject(root);
							result = json.ToString();
						}
					}
					break;
				}
				case "divisionid":
				{
					result = DivisionId.ToString();
					break;
				}
				case "documentcomplete":
				{
					// Assumes summary raw data is present; unlike "summary", this case has no null
					// check.
					result = NamedMonitorRawData.RawData.DocumentCompleteOrTotalTimeMSec.ToString();
					break;
				}
				case "globalvariable":
				{
					// The first parameter is the key. Without a cached entry for the division, or
					// without a match for the key, the macro yields an empty string.
					if (parameters.Length > 0)
					{
						var globalVariableCacheJob = DivisionGlobalVariableDataCacheJob.Instance;
						var divisionGlobalVariableData = globalVariableCacheJob?[DivisionId];
						if (divisionGlobalVariableData != null)
						{
							// The key may itself contain macros, so it is expanded before the
							// lookup; the found value is escaped for the output format.
							var key = parameters[0].ComposeMacroData(HandleMacros);
							if (divisionGlobalVariableData.Lookup(key, out string value))
								result = Escape(value);
						}
					}
					break;
				}
				case "if":
				{
					// The condition macro is evaluated by LogicNode, which calls back into
					// HandleMacros for nested keywords.
					result = LogicNode.HandleMacroUsingIf(parameters, HandleMacros, false, false);
					break;
				}
				case "ipaddress":
				{
					var address = IPAddress;
					if (address != null)
						result = IPAddress.ToString();
					break;
				}
				case "ispname":
				{
					result = Escape(IspName);
					break;
				}
				case "jsonpayload":
				{
					// Returns the full JSON form produced by the JSON writer, not escaped.
					Write(out JsonObject json);
					result = json.ToString();
					break;
				}
				case "latitude":
				{
					var value = Latitude;
					if (value.HasValue)
						result = value.Value.ToString("f2", CultureInfo.InvariantCulture);
					break;
				}
				case "longitude":
				{
					var value = Longitude;
					if (value.HasValue)
						result = value.Value.ToString("f2", CultureInfo.InvariantCulture);
					break;
				}
				case "monitortypeid":
				case "testdetailmonitortypeid":
				{
					// Gives the numeric monitor type, which is the enum default when there is no
					// summary.
					var value = (byte)MonitorType;
					result = value.ToString();
					break;
				}
				case "nodeid":
				{
					var value = SyntheticLocationId;
					result = value.ToString();
					break;
				}
				case "nodename":
				{
					result = Escape(SyntheticLocationName);
					break;
				}
				case "reportwindow":
				{
					// Optional parameters pass to HandleDateTime, with ExcelCompatible as the
					// format. An unset window yields an empty string.
					if (!ReportWindow.Equals(DateTime.MinValue))
						result = ReportWindow.HandleDateTime(parameters, DateTimeUtility.Format.ExcelCompatible);
					break;
				}
				case "reportwindowepoch":
				{
					// The report-window epoch is computed from the stored time with argument 0.
					if (!ReportWindow.Equals(DateTime.MinValue))
						result = ReportWindow.GetEpochTimeString(0);
					break;
				}
				case "resellerid":
				{
					if (DivisionParentType == AvailableObjectType.Reseller)
						result = DivisionParentId.ToString();
					break;
				}
				case "steps":
				{
					// With no template parameter or no step list, the macro yields an empty
					// string.
					result = string.Empty;
					if (parameters == null || parameters.Length == 0) break;
					var list = ListSteps;
					if (list == null) break;
					var sb = new StringBuilder();
					for (int i = 0; i < list.Count; i++)
					{
						// The first parameter is a per-step template, expanded once for each step
						// against that step's raw data and concatenated.
						sb.Append(parameters[0].ComposeMacroData(list[i].RawData.HandleMacros));
					}
					result = sb.ToString();
					break;
				}
				case "summary":
				{
					if (NamedMonitorRawData?.RawData != null)
					{
						// Without a template the summary is returned as JSON. With one, the
						// summary raw data fills the template.
						if (parameters == null || parameters.Length == 0)
						{
							var root = new Dictionary<string, JsonObject>();
							NamedMonitorRawData.WriteNoMonitorData(root);
							var returnValue = new JsonObject(root);
							result = returnValue.ToString();
						}
						else result = parameters[0].ComposeMacroData(NamedMonitorRawData.RawData.HandleMacros);
					}
					break;
				}
				case "cityname":
				{
					// Escape returns null for null input, so the null coalescing turns a missing
					// city into an empty string.
					result = Escape(_cityName) ?? string.Empty;
					break;
				}
				case "countryname":
				{
					result = Escape(_countryName) ?? string.Empty;
					break;
				}
				case "continentname":
				{
					// Zero yields an empty string instead of the enum default's name.
					result = _continentId > 0 ? ContinentName : string.Empty;
					break;
				}
				case "testid":
				{
					result = TestId.ToString();
					break;
				}
				case "testlabels":
				{
					int labelCount = TestLabels?.Count ?? 0;
					if (labelCount > 0)
					{
						var sbLabels = new StringBuilder(labelCount * ReasonableKeyPlusMultipleValuesSizeEstimate);
						for (int i = 0; i < labelCount; i++)
							TestLabels[i].AppendStringEncoding(sbLabels, ':', ';', '\\');
						result = Escape(sbLabels.ToString());
					}
					break;
				}
				case "testname":
				case "testdetailname":
				{
					result = Escape(_testName) ?? string.Empty;
					break;
				}
				case "testruntime":
				{
					if (!_actualRuntime.Equals(DateTime.MinValue))
						result = _actualRuntime.HandleDateTime(parameters, DateTimeUtility.Format.ExcelCompatible);
					break;
				}
				case "testruntimeepoch":
				{
					// Runtime epoch passes 3 while the report-window epoch passes 0; the argument
					// is forwarded to GetEpochTimeString as is.
					if (!_actualRuntime.Equals(DateTime.MinValue))
						result = _actualRuntime.GetEpochTimeString(3);
					break;
				}
				case "testtype":
				case "testdetailtype":
				{
					var value = _testType;
					// "testtype" gives the stored type's enum name, and "testtypeid" gives its
					// number. Both reflect the stored type, not the display type.
					result = value.ToString();
					break;
				}
				case "testtypeid":
				case "testdetailtypeid":
				{
					var value = (byte)_testType;
					result = value.ToString();
					break;
				}
				case "switch":
				{
					// The switch macro is evaluated by LogicNode, which calls back into
					// HandleMacros for nested keywords.
					result = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacros, true, false);
					break;
				}
				case "urlencode":
				{
					if (parameters.Length > 0)
					{
						// The argument is expanded first, so macros inside it resolve before
						// encoding. HttpUtility.UrlEncode turns "a b" into "a+b".
						string urlToConvert = parameters[0].ComposeMacroData(HandleMacros);
						result = HttpUtility.UrlEncode(urlToConvert);
					}
					break;
				}
				case "version":
				{
					// "version" gives the external constant, while "v" gives the internal data
					// version.
					var value = VersionExternal;
					result = value.ToString();
					break;
				}
				case "v":
				{
					var value = Version;
					result = value.ToString();
					break;
				}
				case "xmlpayload":
				{
					// Serializes through the XML writer under a new "Result" root element and
					// returns the document's markup.
					XmlDocument doc = new XmlDocument();
					XmlNode parent = doc.CreateElement("Result");
					doc.AppendChild(parent);
					Write(parent, doc);
					result = doc.InnerXml;
					break;
				}
				default:
				{
					// Keywords not listed fall through to the summary raw data's own macros.
					NamedMonitorRawData?.RawData?.HandleMacros(keyword, parameters, out result);
					break;
				}
			}

			// Turns every unresolved case into an empty string, so the caller always gets a
			// non-null result.
			if (result == null)
				result = string.Empty;

			return true; // Whether the keyword is handled or not, result is initialized with no exception to avoid into info/warning/errors logs for macro warnings
		}

		/// <summary>
		/// Only JSON output escapes strings; for XML and other formats the value is returned as is.
		/// Null in gives null out, which some callers replace with an empty string.
		/// </summary>
		private string Escape(string unescaped)
		{
			// With the JSON format, strings are escaped by JsonObject.ConvertStringToJson before
			// they enter the template.
			if (MacroResultDataFormat == AvailableApiPostFormatType.Json)
			{
				unescaped = JsonObject.ConvertStringToJson(unescaped, null);
			}
			return unescaped;
		}
		#endregion
	}
}
