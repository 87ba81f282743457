/*
 * Holds the configuration a Sonar thin client receives: diagnostic frequency, monitor-type bit
 * flags, up to 255 entities, instant and scheduled tests, free-form parameters, a machine id and a
 * server time, or just an error message in place of all of these. An instance is filled from
 * feeder sites by the list constructor, from JSON or BSON by Read, or from random values by
 * Randomize. It is later amended through Add, ApplyParameters and ApplyOtherUpdates. Write and
 * GetMonitorContent output either the full data or, when an error message is set, only that error.
 * Process-wide defaults for frequency and bit flags live in static properties that AddParameters
 * hooks to configuration callbacks, and each new instance copies them when constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text.Json;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// Thin client configuration data - what parts of the GCS config does a thin client need.
	/// </summary>
	[Serializable]
	[DataContract]
	public class GlimpseSonarConfigurationData : BaseVersionedData, ICloneable,
		IEquatable<GlimpseSonarConfigurationData>, IJsonReaderWriter, IRandomize
	{
		#region -- Public Constants ------------------------------------------

		/// <summary>
		/// Randomize unlocks one more group of fields for each version above 1, so version 6 is the
		/// first that carries the config-parameter dictionary.
		/// </summary>
		public const byte CurrentVersionValue = 6;

		public const string ClassName = "GlimpseSonarConfigurationData";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		public const string RandomizeConfigParameterKeyKey = ClassName + ".ConfigParameterKey";
		public const string RandomizeConfigParameterValueKey = ClassName + ".ConfigParameterKey";
		public const string RandomizeCountConfigParametersKey = ClassName + ".CountConfigParameter";
		public const string RandomizeCountEntitiesKey = ClassName + ".CountEntities";
		public const string RandomizeCountTestsInstantKey = ClassName + ".CountTestsInstant";
		public const string RandomizeCountTestsScheduledKey = ClassName + ".CountTestsScheduled";
		public const string RandomizeErrorMessageKey = ClassName + ".ErrorMessage";
		public const string RandomizeFreqSecDiagnosticsKey = ClassName + ".FreqSecDiagnostics";
		public const string RandomizeFreqSecMonitorPingKey = ClassName + ".FreqSecMonitorPing";
		public const string RandomizeFreqSecMonitorSingleObjectKey = ClassName + ".FreqSecMonitorSingleObject";
		public const string RandomizeFreqSecMonitorTraceRouteKey = ClassName + ".FreqSecMonitorTraceRoute";
		public const string RandomizeLogServerTimeKey = ClassName + ".LogServerTime";
		public const string RandomizeMachineIdKey = ClassName + ".MachineId";
		public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
		/// <summary>
		/// These strings are what Write emits under the error_message key, and that key replaces
		/// every other field in the output.
		/// </summary>
		public const string ErrorMessageInactiveMachine = "inactive-machine";
		public const string ErrorMessageInvalidDivision = "invalid-division";
		public const string ErrorMessageInvalidLicense = "invalid-license";
		public const string ErrorMessageInvalidRequest = "invalid-request";
		public const string ErrorMessageNoConfiguration = "no-configuration";
		public const string ErrorMessageNoConfigurationEntities = "no-configuration-entities";
		public const string ErrorMessageNoDivision = "no-division";
		public const string ErrorMessageNoLicense = "no-license";
		public const string ErrorMessageNoRequest = "no-request";
		public const string ErrorMessageNoUser = "no-user";
		public const string ErrorMessageNoDeviceName = "no-device-name";
		public const string ErrorMessageUnknown = "unknown";
		public const string ErrorMessageNotActivated = "not-activated";
		public const string ErrorMessagePendingActivation = "pending-activation";
		public const string ErrorMessageSuspended = "suspended";
		public const string ErrorMessageUploadLogFileNoData = "upload-log-file-no-data";
		public const string ErrorMessageUploadLogFileNoName = "upload-log-file-no-name";
		public const string ErrorMessageInvalidSiteTypeFlags = "invalid-endpoint-site-type-flags";
		public const string InfoMessageNoChange = "no-change";

		#endregion

		#region -- Public Static Members -------------------------------------

		/// <summary>
		/// The current global default value for parameter, "FreqSecDiagnostics"
		/// </summary>
		public static int FreqSecDiagnosticsStatic { get; private set; }

		/// <summary>
		/// The current value for global parameter, "MonitorTypeBitFlags"
		/// </summary>
		public static long MonitorTypeBitFlagsStatic { get; private set; }

		/// <summary>
		/// The global defaults are taken from the limits once all static fields are initialized.
		/// </summary>
		static GlimpseSonarConfigurationData()
		{
			// Static field initializers run in textual order before this body, so both limits
			// objects already exist here even though they are declared further down.
			FreqSecDiagnosticsStatic = ParameterFreqSecDiagnosticsLimits.DefaultInt;
			MonitorTypeBitFlagsStatic = ParameterMonitorTypeBitFlagsLimits.Default;
		}

		#endregion

		#region -- Public Const Members --------------------------------------

		/// <summary>Specify 60 seconds interval as "instant test"</summary>
		public const int FreqSecInstantaneousTest = 60;

		#endregion

		#region -- Private Constants parameters keys -------------------------

		/// <summary>
		/// Names under which AddParameters registers the two global settings in a
		/// ConfigParameterContainer, with the descriptions beside them.
		/// </summary>
		private const string ParameterFreqSecDiagnostics = "GlimpseSonarConfigurationDataFreqSecDiagnostics";
		private const string ParameterFreqSecDiagnosticsDescription
			= "Specifies the frequency (in seconds) for collecting diagnostic information from the 'Sonar-App', for each 'Sonar-Entity'";

		private const string ParameterMonitorTypeBitFlags = "GlimpseSonarConfigurationDataMonitorTypeBitFlags";
		private const string ParameterMonitorTypeBitFlagsDescription
			= "Specifies the diagnostic 'Synthetic' monitor-types (via bit-flags) to collect for each 'Sonar-Entity'.";

		#endregion

		#region -- Private JSON Constants ------------------------------------

		/// <summary>
		/// Write and Read both use these keys, so renaming one would stop older serialized data
		/// from being read back.
		/// </summary>
		private const string JsonKeyChangeDate = "change_date";
		private const string JsonKeyConfigParameters = "parameters";
		private const string JsonKeyEntities = "entities";
		private const string JsonKeyErrorMessage = "error_message";
		private const string JsonKeyFreqSecDiagnostics = "freq_sec_diagnostics";
		private const string JsonKeyMonitorTypeBitFlags = "monitor_type_bit_flags";
		private const string JsonKeyTestsInstant = "tests_instant";
		private const string JsonKeyTestsScheduled = "tests_scheduled";
		private const string JsonKeyLogServerTime = "logger_time";
		private const string JsonKeyMachineId = "machine_id";

		#endregion

		#region -- Private Constants -----------------------------------------

		/// <summary>
		/// Caps the entity list at 255 items in the ListEntities setter, in Add and in the
		/// site-list constructor.
		/// </summary>
		private const int MaxEntities = 0xff;

		#endregion

		#region -- Private Randomize Constants -------------------------------

		private static readonly RandomizeParameter RandomizeVersion
			= new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		private static readonly RandomizeParameter RandomizeChangeDate
			= new RandomizeParameter(RandomizeChangeDateKey, 0, 100);

		private static readonly RandomizeParameter RandomizeConfigParameterKey
			= new EnglishStringRandomizeParameter(RandomizeConfigParameterKeyKey, 2, 20);

		private static readonly RandomizeParameter RandomizeConfigParameterValue
			= new EnglishStringRandomizeParameter(RandomizeConfigParameterKeyKey, 1, 10);

		private static readonly RandomizeParameter RandomizeCountConfigParameters
			= new RandomizeParameter(RandomizeCountConfigParametersKey, 0, 0, 0, 1, 1, 2);

		private static readonly RandomizeParameter RandomizeCountEntities
			= new RandomizeParameter(RandomizeCountEntitiesKey, 1, 3);

		private static readonly RandomizeParameter RandomizeCountTestsInstant
			= new RandomizeParameter(RandomizeCountTestsInstantKey, 0, 0, 0, 1, 1, 2);

		private static readonly RandomizeParameter RandomizeCountTestsScheduled
			= new RandomizeParameter(RandomizeCountTestsScheduledKey, 0, 0, 0, 1, 1, 2);

		/// <summary>
		/// The null candidates let a randomized instance come out with no error, so the branch that
		/// fills the real fields is also exercised.
		/// </summary>
		private static readonly RandomizeParameter RandomizeErrorMessage
			= new RandomizeParameter(RandomizeErrorMessageKey, null, null, null, null, null, null, null, null, null,
				ErrorMessageInactiveMachine, ErrorMessageUnknown,
				ErrorMessageNoConfiguration, ErrorMessageNoConfigurationEntities, ErrorMessageNoDivision,
				ErrorMessageNoLicense,
				ErrorMessageInvalidDivision, ErrorMessageInvalidLicense);

		private static readonly RandomizeParameter RandomizeFreqSecDiagnostics
			= new RandomizeParameter(RandomizeFreqSecDiagnosticsKey, 5 * 60, 60, 10 * 60, 15 * 60);

		private static readonly RandomizeParameter RandomizeFreqSecMonitorPing
			= new RandomizeParameter(RandomizeFreqSecMonitorPingKey, 60, 2 * 60, 3 * 60, 4 * 60, 5 * 60, 10 * 60);

		private static readonly RandomizeParameter RandomizeFreqSecMonitorSingleObject
			= new RandomizeParameter(RandomizeFreqSecMonitorSingleObjectKey, 60, 2 * 60, 3 * 60, 4 * 60, 5 * 60, 10 * 60);

		private static readonly RandomizeParameter RandomizeFreqSecMonitorTraceRoute
			= new RandomizeParameter(RandomizeFreqSecMonitorTraceRouteKey, 5 * 60, 10 * 60, 20 * 60, 25 * 60, 30 * 60,
				60 * 60);

		private static readonly RandomizeParameter RandomizeLogServerTime
			= new RandomizeParameter(RandomizeLogServerTimeKey, 0, 100);

		private static readonly RandomizeParameter RandomizeMachineId
			= new RandomizeParameter(RandomizeMachineIdKey, 1, 500);

		/// <summary>
		/// The candidates are 0 and the combination of ping, transaction and trace-route flags; the
		/// MonitorTypeBitFlags setter then validates the chosen value against the limits below.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags
			= new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0,
				SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticPing,
					AvailableMonitorType.SyntheticTransaction, AvailableMonitorType.SyntheticTraceRoute));

		#endregion

		#region -- Private Static Members ------------------------------------

		/// <summary>
		/// Default is 300 seconds within a 0 to 3600 range; the FreqSecDiagnostics setter passes
		/// every value through Validate against these bounds.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterFreqSecDiagnosticsLimits
			= new ConfigParameterIntegerLimits(
				defaultInt: 5 * 60,
				minInt: 0, maxInt: 3600);

		/// <summary>
		/// The default combines ping, transaction and cyber-team flags, while the maximum also adds
		/// trace-route; both are cast to int to fit the integer limits type.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMonitorTypeBitFlagsLimits
			= new ConfigParameterIntegerLimits(
				defaultInt: (int)SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticPing,
					AvailableMonitorType.SyntheticTransaction, AvailableMonitorType.SyntheticCyberTeam),
				minInt: 0,
				maxInt: (int)SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticPing,
					AvailableMonitorType.SyntheticTransaction, AvailableMonitorType.SyntheticTraceRoute,
					AvailableMonitorType.SyntheticCyberTeam));

		#endregion

		#region -- Private Members -------------------------------------------

		private DateTime _changeDate;
		/// <summary>
		/// Instance initializers copy the current static values, so an instance takes whatever
		/// global default was in force when it was constructed.
		/// </summary>
		private int _freqSecDiagnostics = FreqSecDiagnosticsStatic;
		private DateTime _logServerTime;
		private long _monitorTypeBitFlags = MonitorTypeBitFlagsStatic;
		private Dictionary<string, string> _dictionaryConfigParameters;
		private List<GlimpseEndpointInstantTest> _listTestsInstant;
		private List<GlimpseEndpointRunOnceTest> _listTestsScheduled;
		private List<GlimpseSonarGroupEntityData> _listEntities;
		private string _errorMessage;
		#endregion

		#region -- Public Properties -----------------------------------------

		public DateTime ChangeDate
		{
			get { return _changeDate; }
			set { _changeDate = value; }
		}

		public int CountParameters
		{
			// A null dictionary or list counts as zero, which lets callers test the count without
			// a null check.
			get { return _dictionaryConfigParameters?.Count ?? 0; }
		}

		public int CountEntities
		{
			get { return _listEntities?.Count ?? 0; }
		}

		public int CountTestsInstant
		{
			get { return _listTestsInstant?.Count ?? 0; }
		}

		public int CountTestsScheduled
		{
			get { return _listTestsScheduled?.Count ?? 0; }
		}

		/// <summary>
		/// Set only by the site-list constructor and the copy constructor, and never written or
		/// read by serialization, so an instance loaded through Read reports zero.
		/// </summary>
		public int CountTestsScheduledEnabled { get; private set; }

		/// <summary>
		/// The Config Parameter dictionary - allow access to any "non-specific" application config parameter
		/// </summary>
		public Dictionary<string, string> DictionaryConfigParameters
		{
			get { return _dictionaryConfigParameters; }
		}

		/// <summary>True if any monitor-types are enable for doing Trace-Route</summary>
		public bool DoTraceRoute
		{
			get
			{
				// True when the bit flags overlap the mask of any trace-route monitor type.
				return
					SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags,
						SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);
			}
		}

		/// <summary>The error message - set this affects all other settings</summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				ConfigParameter.SetMember(ref _errorMessage, value, MaxEntities, RandomizeErrorMessageKey);
			}
		}

		public bool HasEntitiesOrScheduledTests
		{
			// Uses the enabled scheduled-test count from the site constructor, not the length of
			// ListTestsScheduled.
			get { return (0 < CountEntities || 0 < CountTestsScheduledEnabled); }
		}

		public bool HasError
		{
			get { return !string.IsNullOrEmpty(_errorMessage); }
		}

		/// <summary>The entity used for instant-tests - this is non-null only if <see cref="ListEntities"/> are set</summary>
		public GlimpseSonarGroupEntityData InstantTestEntity { get; private set; }

		public int FreqSecDiagnostics
		{
			get { return _freqSecDiagnostics; }
			// Values go through the limits' Validate, unlike the direct field writes in Read and
			// in the site constructor.
			set { _freqSecDiagnostics = ParameterFreqSecDiagnosticsLimits.Validate(value); }
		}

		/// <summary>
		/// Used only for the device count in GetMonitorContent; it is not copied, compared or
		/// serialized.
		/// </summary>
		public List<long> ListDeviceIds { get; set; }

		public List<GlimpseSonarGroupEntityData> ListEntities
		{
			get { return _listEntities; }
			set
			{
				// Reset first, so a null list or one with no instant-test site leaves no stale
				// entity behind.
				InstantTestEntity = null;
				if (value != null)
				{
					// Within the cap, the caller's list object is kept as is, so later changes to
					// it, or Clear on this instance, affect both.
					if (value.Count <= MaxEntities)
						_listEntities = value;
					else
					{
						// With 300 entities, a new list is built from items 0 to 254 and the
						// remaining 45 are dropped.
						_listEntities = new List<GlimpseSonarGroupEntityData>(MaxEntities);
						for (var i = 0; i < MaxEntities; i++)
							_listEntities.Add(value[i]);
					}
					{ // For optimization purposes, determine the entity for "instant-testing" here
						// The first entity flagged as an instant-test site wins; Add, by contrast,
						// overwrites it with each later instant-test site it appends.
						var n = _listEntities.Count;
						for (var i = 0; i < n; i++)
						{
							var entity = _listEntities[i];
							if (entity.IsInstantTestSite)
							{
								InstantTestEntity = entity;
								break;
							}
						}
					}
				}
				else
					_listEntities = null;
			}
		}

		public List<GlimpseEndpointInstantTest> ListTestsInstant
		{
			get { return _listTestsInstant; }
		}

		public List<GlimpseEndpointRunOnceTest> ListTestsScheduled
		{
			get { return _listTestsScheduled; }
		}

		public string JsonString
		{
			get
			{
				// The JSON is rebuilt through Write(out JsonObject) on every read of this
				// property.
				Write(out var writer);
				return writer.ToString();
			}
		}

		public DateTime LogServerTime
		{
			get { return _logServerTime; }
			set { _logServerTime = value; }
		}

		public int? MachineId { get; set; }

		public long MonitorTypeBitFlags
		{
			get { return _monitorTypeBitFlags; }
			// Validated against the bit-flag limits, whose maximum includes all four synthetic
			// monitor types.
			set { _monitorTypeBitFlags = ParameterMonitorTypeBitFlagsLimits.Validate(value); }
		}

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <summary>
		/// Write(out JsonObject) uses this to presize the dictionary it fills.
		/// </summary>
		public override int DictionaryCapacity
		{
			// DO NOT LET THIS VALUE CHANGE UNLESS WE INCREASE THE VERSION!!!
			get { return 17; }
		}

		#endregion

		#region -- Construction ----------------------------------------------

		public GlimpseSonarConfigurationData()
		{
		}

		/// <summary>
		/// Deep-Copy: Create a copy of some configuration data.
		/// </summary>
		/// <param name="copyFrom"></param>
		public GlimpseSonarConfigurationData(GlimpseSonarConfigurationData copyFrom)
			: base(copyFrom)
		{
			// New list and dictionary objects are created below, but the entity and test objects
			// inside them are shared with the source.
			_changeDate = copyFrom._changeDate;
			_errorMessage = copyFrom._errorMessage;
			_freqSecDiagnostics = copyFrom._freqSecDiagnostics;
			// Going through the ListEntities property recomputes InstantTestEntity for the copy;
			// empty sources leave the fields null.
			if (0 < copyFrom.CountEntities)
				ListEntities = new List<GlimpseSonarGroupEntityData>(copyFrom._listEntities);
			if (0 < copyFrom.CountTestsInstant)
				_listTestsInstant = new List<GlimpseEndpointInstantTest>(copyFrom._listTestsInstant);
			if (0 < copyFrom.CountTestsScheduled)
				_listTestsScheduled = new List<GlimpseEndpointRunOnceTest>(copyFrom._listTestsScheduled);
			if (0 < copyFrom.CountParameters)
				_dictionaryConfigParameters = new Dictionary<string, string>(copyFrom._dictionaryConfigParameters);
			// This counter is not derived from any list, so it has to be carried over explicitly.
			CountTestsScheduledEnabled = copyFrom.CountTestsScheduledEnabled;
			_logServerTime = copyFrom._logServerTime;
			MachineId = copyFrom.MachineId;
			_monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
			// Runs the already copied frequency through the setter again, so the copy holds a
			// validated value.
			FreqSecDiagnostics = copyFrom.FreqSecDiagnostics;
		}

		/// <summary>
		/// Deep-Copy: Create a copy of some configuration data.
		/// </summary>
		/// <param name="copyFrom"></param>
		/// <param name="listTestsInstant">Set the <see cref="ListTestsInstant"/> list to this</param>
		/// <param name="listTestsScheduled">Set the <see cref="ListTestsScheduled"/> list to this</param>
		/// <param name="keepEntitiesList">If <c>true</c>, keep the <see cref="ListEntities"/> list</param>
		public GlimpseSonarConfigurationData(GlimpseSonarConfigurationData copyFrom,
			List<GlimpseEndpointInstantTest> listTestsInstant, List<GlimpseEndpointRunOnceTest> listTestsScheduled,
			bool keepEntitiesList) : this(copyFrom)
		{
			// The caller's lists are stored by reference, not copied, replacing the copies made by
			// the chained constructor.
			_listTestsInstant = listTestsInstant;
			_listTestsScheduled = listTestsScheduled;
			// Clears the field directly, so InstantTestEntity keeps the value computed from the
			// source's entities.
			if (!keepEntitiesList) _listEntities = null;
		}

		/// <summary>
		/// Constructor to translate CPM Sites into a Configure Response.
		/// </summary>
		/// <param name="listSites"></param>
		public GlimpseSonarConfigurationData(List<FeederGlimpseSite> listSites)
		{
			// At most the first 255 sites are looked at; a null list gives n = 0 and an empty
			// configuration.
			var n = Math.Min(MaxEntities, listSites?.Count ?? 0);
			FeederGlimpseSite site;
			DateTime maybeDateTime;
			FeederGlimpseSitePackage package = null;
			for (var i = 0; i < n; i++)
			{
				site = listSites[i];
				if (site?.IsSonar == true)
				{
					// Package settings are taken from the first Sonar site that has a package;
					// later sites cannot override them.
					if (package == null)
					{
						package = site.PackageFromContract;
						if (package != null)
						{
							var bitFlags = package.EndpointMonitorTypeBitFlags ?? 0;
							// Only positive package values override the defaults; the bit flags
							// are written straight to the field, while the frequency goes through
							// its validating setter.
							if (0 < bitFlags) _monitorTypeBitFlags = bitFlags;
							var freq = package.FreqSecDiagnostics ?? 0;
							if (0 < freq) FreqSecDiagnostics = freq;
						}
					}
					maybeDateTime = site.ChangeDate;
					// Keeps the latest change date among all Sonar sites, starting from
					// DateTime.MinValue.
					if (maybeDateTime > _changeDate) _changeDate = maybeDateTime;
					// Ordinary sites become entities through Add (which enforces the cap);
					// scheduled-test sites are only counted, and only when valid with targeted
					// objects.
					if (!site.IsEndpointScheduledTestSite)
						Add(new GlimpseSonarGroupEntityData(site));
					else if (site.IsEndpointScheduledTestSiteValidWithTargetedObjects) CountTestsScheduledEnabled++;
				}
			}
		}

		#endregion

		#region -- Public Static Methods -------------------------------------

		/// <summary>
		/// This method is used to get the randomize parameters for a specific version.
		/// </summary>
		/// <param name="version">The version to get the parameters for.</param>
		/// <param name="parameters">The current parameters.</param>
		/// <returns>The parameters for the version specified.</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this class's current version and version key.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>Initialize the parameters that determine the limits for the configuration data</summary>
		/// <param name="parameters"><see cref="ConfigParameterContainer"/> to add the parameters to</param>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The callbacks update the static defaults when the configuration value changes; only
			// instances constructed afterwards pick up the new value.
			parameters.Add(new IntConfigParameter(ParameterFreqSecDiagnostics,
				ParameterFreqSecDiagnosticsDescription, ParameterFreqSecDiagnosticsLimits,
				x =>
				{
					FreqSecDiagnosticsStatic = x;
				}));
			parameters.Add(new IntConfigParameter(ParameterMonitorTypeBitFlags,
				ParameterMonitorTypeBitFlagsDescription, ParameterMonitorTypeBitFlagsLimits,
				x =>
				{
					MonitorTypeBitFlagsStatic = x;
				}));
		}

		#endregion

		#region -- IRandomize ICloneable Implementation ---------------------------

		/// <summary>
		/// Delegates to the copy constructor, so lists are new objects that hold the same elements.
		/// </summary>
		public object Clone()
		{
			// Create a deep copy of this data.
			return new GlimpseSonarConfigurationData(this);
		}

		#endregion

		#region -- BaseVersionedData Implementation ----------------------------------

		public override void Write(BinaryWriter writer)
		{
			// Write the data into the writer.
			base.Write(writer);
			// The base version data is written before the BSON body, and Read(BinaryReader) reads
			// in the same order.
			JsonObject.WriteBson(this, writer, true, 4);
		}

		public void Write(out JsonObject writer)
		{
			var dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
			// Write the data into the writer.
			Write(dictionary);
			// Create the string from the dictionary.
			writer = new JsonObject(dictionary);
		}

		/// <summary>
		/// This method is used to write the object data to the writer specified.
		/// </summary>
		/// <param name="writer">The writer to write the data to.</param>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Write the version.
			WriteVersionWithKeyCasing(writer);

			var builder = new JsonSerializationBuilder(writer);
			// With an error set, only the version and the error message are written; all
			// configuration fields are omitted.
			if (string.IsNullOrEmpty(_errorMessage))
			{
				builder
					.AddEntry(JsonKeyFreqSecDiagnostics, _freqSecDiagnostics)
					.AddEntry(JsonKeyConfigParameters, _dictionaryConfigParameters)
					.AddEntry(JsonKeyEntities, _listEntities)
					.AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
					.AddEntry(JsonKeyTestsInstant, _listTestsInstant)
					.AddEntry(JsonKeyTestsScheduled, _listTestsScheduled)
					.AddEntry(JsonKeyMachineId, MachineId);
					
				// Dates still at DateTime.MinValue are left out of the output rather than written
				// as a minimum timestamp.
				if (!_changeDate.Equals(DateTime.MinValue))
					builder.AddEntry(JsonKeyChangeDate,
						DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.StandardUtc));
				if (!_logServerTime.Equals(DateTime.MinValue))
					builder.AddEntry(JsonKeyLogServerTime,
						DateTimeUtility.GetString(_logServerTime, DateTimeUtility.Format.StandardUtc));
			}
			else
				builder.AddEntry(JsonKeyErrorMessage, _errorMessage);
		}

		public override void Read(BinaryReader reader)
		{
			// Read the data from the reader.
			base.Read(reader);
			// Mirrors Write(BinaryWriter): base data first, then the BSON body.
			JsonObject.ReadBson(this, reader, true);
		}

		public void Read(JsonObject reader)
		{
			// The JSON value must be a dictionary before its entries can be read.
			reader.ValidateDictionary();
			Read(reader.DictionaryObject);
		}

		/// <summary>
		/// This method is used to read the object data from the reader specified.
		/// </summary>
		/// <param name="reader">The reader to read the data from.</param>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// Read the version.
			ReadWithKeyCasing(reader);
			var deserializer = new JsonDeserializer(reader);
			// Change date and logger time are read as UTC strings, the same form Write produces.
			_changeDate = DateTimeUtility.ConvertStringToDateTimeUtc(
				deserializer.GetString(JsonKeyChangeDate), false);
			// Assigned through the property, so SetMember handles the incoming value.
			ErrorMessage = deserializer.GetString(JsonKeyErrorMessage);
			// Frequency and bit flags are assigned straight to the fields, without going through
			// the setters' Validate.
			_freqSecDiagnostics = deserializer.GetInt(JsonKeyFreqSecDiagnostics);
			_monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags);
			MachineId = deserializer.GetIntNullable(JsonKeyMachineId);
			deserializer.GetListWithObjects(JsonKeyEntities, out List<GlimpseSonarGroupEntityData> tempList);
			// Assigned through the property so the 255-item cap and the InstantTestEntity lookup
			// apply to deserialized entities.
			ListEntities = tempList;
			// Test lists and the parameter dictionary are filled directly through out arguments.
			deserializer.GetListWithObjects(JsonKeyTestsInstant, out _listTestsInstant);
			deserializer.GetListWithObjects(JsonKeyTestsScheduled, out _listTestsScheduled);
			deserializer.GetDictionary(JsonKeyConfigParameters, out _dictionaryConfigParameters);
			_logServerTime = DateTimeUtility.ConvertStringToDateTimeUtc(
				deserializer.GetString(JsonKeyLogServerTime), false);
		}

		public void Clear()
		{
			// Resets to minimum dates, zero frequency and zero flags, not to the static defaults;
			// lists and the dictionary are emptied in place, which also empties any list shared
			// with a caller.
			_changeDate = DateTime.MinValue;
			_dictionaryConfigParameters?.Clear();
			_errorMessage = null;
			_freqSecDiagnostics = 0;
			_listEntities?.Clear();
			_listTestsInstant?.Clear();
			_listTestsScheduled?.Clear();
			_logServerTime = DateTime.MinValue;
			MachineId = null;
			_monitorTypeBitFlags = 0;
		}

		#endregion

		#region -- MonitorReader Implementation ------------------------------

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Builds an HTML key/value table; with an error set, only the version and the error
			// message appear.
			var writer = new HtmlWriter();
			writer.TableKeyValueRecord("Version", Version);
			if (string.IsNullOrEmpty(_errorMessage))
			{
				writer.TableKeyValueRecord("Change-Date",
					DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.Medium));
				writer.TableKeyValueRecord("Monitor-Type-Bit-Flags",
					SyntheticUtility.GetMonitorTypeBitFlagsStringShortened(_monitorTypeBitFlags));
				writer.TableKeyValueRecord("Freq-Sec-Diagnostics", _freqSecDiagnostics);
				// A machine id becomes a monitor link to the machine job, and a missing id becomes
				// a non-breaking space.
				writer.TableKeyValueRecord("Machine-Id",
					MachineId.HasValue
						? MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, MachineId.Value,
							MachineId.Value.ToString())
						: "&nbsp;");
				var count = CountEntities;
				if (0 < count)
					writer.TableKeyValueRecord($"Entities ({count})",
						MonitorQuerySingleton.GetMonitorHeaderContentFooter
							<GlimpseSonarGroupEntityData>(format, _listEntities));
				// ListDeviceIds appears only as a count.
				count = ListDeviceIds?.Count ?? 0;
				if (0 < count)
					writer.TableKeyValueRecord("Active-Devices", count);
				count = CountTestsInstant;
				if (0 < count)
					writer.TableKeyValueRecord($"Instant-Tests ({count})",
						MonitorQuerySingleton.GetMonitorHeaderContentFooter
							<GlimpseEndpointInstantTest>(format, _listTestsInstant));
				count = CountTestsScheduled;
				if (0 < count)
					writer.TableKeyValueRecord($"Scheduled-Tests ({count})",
						MonitorQuerySingleton.GetMonitorHeaderContentFooter
							<GlimpseEndpointRunOnceTest>(format, _listTestsScheduled));
				count = CountParameters;
				if (0 < count)
				{
					// Parameters are rendered as a nested key/value table inside the outer row.
					var subWriter = new HtmlWriter();
					subWriter.TableKeyValueHeader();
					foreach (var keyValue in _dictionaryConfigParameters)
						subWriter.TableKeyValueRecord(keyValue.Key, keyValue.Value);
					subWriter.TableEnd();
					writer.TableKeyValueRecord($"Parameters ({count})", subWriter);
				}
				writer.TableKeyValueRecord("Logger-Time",
					DateTimeUtility.GetString(_logServerTime, DateTimeUtility.Format.Medium));
			}
			else
				writer.TableKeyValueRecord("Error-Message", _errorMessage);
			return writer.ToString();
		}

		public bool Equals(GlimpseSonarConfigurationData other)
		{
			// Compares the base data, the dictionary, the error, frequency, flags, the three
			// lists, logger time and machine id in sequence, stopping at the first mismatch.
			var retVal =
				base.Equals(other)
				&& ObjectUtility.Equals(_dictionaryConfigParameters, other._dictionaryConfigParameters)
				&& string.Equals(_errorMessage, other._errorMessage)
				&& _freqSecDiagnostics.Equals(other._freqSecDiagnostics)
				&& _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
				&& ObjectUtility.Equals(_listEntities, other._listEntities, false)
				&& ObjectUtility.Equals(_listTestsInstant, other._listTestsInstant, false)
				&& ObjectUtility.Equals(_listTestsScheduled, other._listTestsScheduled, false)
				&& _logServerTime.Equals(other._logServerTime)
				&& ObjectUtility.Equals(MachineId, other.MachineId);
			return retVal;
		}

		#endregion

		#region -- Public Static Utility Randomize Methods -------------------

		/// <summary>
		/// Clear runs first, so fields that an older randomized version does not reach keep their
		/// cleared values.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// As this class supports versioning it must be able to load itself from any prior version.
			Clear();

			// Set the version.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// The version is kept locally because every following field group depends on it.
			var version = Version;
			// Set the error message.
			ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
			// A randomized error message skips all other fields, matching what Write emits in the
			// error case.
			if (string.IsNullOrEmpty(_errorMessage))
			{
				_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
				MonitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
				FreqSecDiagnostics = RandomizeUtility.RandomInt(parameters, RandomizeFreqSecDiagnostics);
				// Set the entities.
				RandomizeUtility.RandomizeList(ref _listEntities, parameters,
					RandomizeUtility.RandomInt(parameters, RandomizeCountEntities));
				// Each deeper level needs a higher version: version 3, for example, fills
				// entities, instant tests and scheduled tests, but leaves logger time at MinValue
				// and MachineId null.
				if (1 < version)
				{
					// Set the monitors instant.
					RandomizeUtility.RandomizeList(ref _listTestsInstant, parameters,
						RandomizeUtility.RandomInt(parameters, RandomizeCountTestsInstant));
					if (2 < version)
					{
						// Set the monitors scheduled.
						RandomizeUtility.RandomizeList(ref _listTestsScheduled, parameters,
							RandomizeUtility.RandomInt(parameters, RandomizeCountTestsScheduled));
						if (3 < version)
						{
							// Set the logger time.
							_logServerTime = RandomizeUtility.RandomDateTime(parameters, RandomizeLogServerTime);
							if (4 < version)
							{
								MachineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
								if (5 < version)
								{
									// Version 6 and above build a fresh dictionary with a random
									// number of entries; keys that come back null are skipped, and
									// a repeated key overwrites the earlier value.
									var number = RandomizeUtility.RandomInt(parameters, RandomizeCountConfigParameters);
									_dictionaryConfigParameters = new Dictionary<string, string>();
									for (var i = 0; i < number; i++)
									{
										var key = RandomizeUtility.RandomString(RandomizeConfigParameterKey);
										if (key != null)
											_dictionaryConfigParameters[key]
												= RandomizeUtility.RandomString(RandomizeConfigParameterValue);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the SiteId of the first end-user entity, or null when there are no entities or
		/// none is an end user.
		/// </summary>
		public int? GetDiagnosticsSiteId()
		{
			// If we have a list of Glimpse Sonar Sites put them in the return list.
			int? retVal = null;
			var n = _listEntities?.Count ?? 0;
			for (var i = 0; i < n; i++)
			{
				var config = _listEntities[i];
				if (config.IsEndUser)
				{
					retVal = config.SiteId;
					break;
				}
			}
			return retVal;
		}

		public bool Add(GlimpseSonarGroupEntityData item)
		{
			if (item == null) return false;
			// The list is created lazily with room for the full cap of 255.
			if (_listEntities == null) _listEntities = new List<GlimpseSonarGroupEntityData>(MaxEntities);
			// Returns false when the list already holds 255 items; a null item also returns false,
			// before any list is created.
			var retVal = (_listEntities.Count < MaxEntities);
			if (retVal)
			{
				// Each added instant-test site overwrites InstantTestEntity, so the last one added
				// wins.
				if (item.IsInstantTestSite) InstantTestEntity = item;
				_listEntities.Add(item);
			}
			return retVal;
		}

		public void ApplyOtherUpdates(int machineId, DateTime utcNow)
		{
			// A machine id of 0 is stored as null, so 0 becomes null and 42 stays 42.
			MachineId = machineId == 0 ? null : (int?) machineId;
			_logServerTime = utcNow;
		}

		public void ApplyParameters(List<FeederApplicationMachineParameter> listParameters)
		{
			var n = listParameters?.Count ?? 0;
			if (0 < n)
			{
				// A null or empty input list sets the dictionary to null; entries with a null name
				// are skipped, and for duplicate names the last value wins.
				_dictionaryConfigParameters = new Dictionary<string, string>(n);
				foreach (var param in listParameters)
					if (param.Name != null)
						_dictionaryConfigParameters[param.Name] = param.Value;
			}
			else _dictionaryConfigParameters = null;
		}

		#endregion
	}
}
