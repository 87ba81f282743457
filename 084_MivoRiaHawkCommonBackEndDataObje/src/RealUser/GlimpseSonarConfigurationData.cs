using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Randomize;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
	/// <summary>
	/// Contains the GLIMPSE configuration for 'Sonar'; used by 'MivoRia.Hawk.BrowserSoft'.
	/// </summary>
	[Serializable, DataContract]
	public class GlimpseSonarConfigurationData : BaseVersionedData, ICloneable, IEquatable<GlimpseSonarConfigurationData>,
		IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize {
		#region Constants

		/// <summary>
		/// All Supported Versions (assume Common.Core Extensions don't change)
		/// </summary>
		public const byte CurrentVersionValue = 6;

		/// <summary>
		/// 'GlimpseSonarConfigurationData'.
		/// </summary>
		public const string ClassName = nameof(GlimpseSonarConfigurationData);

		/// <summary>
		/// 'GlimpseSonarConfigurationData.Version'.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + "." + nameof(Version);

		/// <summary>
		/// 'GlimpseSonarConfigurationData.ChangeDate'.
		/// </summary>
		public const string RandomizeChangeDateKey = ClassName + "." + nameof(ChangeDate);

		/// <summary>
		/// 'GlimpseSonarConfigurationData.ConfigParameterKey'.
		/// </summary>
		public const string RandomizeConfigParameterKeyKey = ClassName + "." + "ConfigParameterKey";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.ConfigParameterKey'.
		/// </summary>
		public const string RandomizeConfigParameterValueKey = ClassName + "." + "ConfigParameterKey";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.CountConfigParameter'.
		/// </summary>
		public const string RandomizeCountConfigParametersKey = ClassName + "." + "CountConfigParameter";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.CountEntities'.
		/// </summary>
		public const string RandomizeCountEntitiesKey = ClassName + "." + "CountEntities";


		/// <summary>
		/// 'GlimpseSonarConfigurationData.CountTestsInstant'.
		/// </summary>
		public const string RandomizeCountTestsInstantKey = ClassName + "." + "CountTestsInstant";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.CountTestsScheduled'.
		/// </summary>
		public const string RandomizeCountTestsScheduledKey = ClassName + "." + "CountTestsScheduled";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.ErrorMessage'.
		/// </summary>
		public const string RandomizeErrorMessageKey = ClassName + "." + "ErrorMessage";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.FreqSecDiagnostics'.
		/// </summary>
		/// <remarks>
		/// Added to Diagnostics Document, so have a default value (and can be refactored).
		/// </remarks>
		public const string RandomizeFreqSecDiagnosticsKey = ClassName + "." + nameof(FreqSecDiagnostics);

		/// <summary>
		/// 'GlimpseSonarConfigurationData.FreqSecMonitorPing'.
		/// </summary>
		/// <remarks>
		/// Added to Diagnostics Document, so have a default value (and can be refactored).
		/// </remarks>
		public const string RandomizeFreqSecMonitorPingKey = ClassName + "." + "FreqSecMonitorPing";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.FreqSecMonitorSingleObject'.
		/// </summary>
		/// <remarks>
		/// Added to Diagnostics Document, so have a default value (and can be refactored).
		/// </remarks>
		public const string RandomizeFreqSecMonitorSingleObjectKey = ClassName + "." + "FreqSecMonitorSingleObject";


		/// <summary>
		/// 'GlimpseSonarConfigurationData.FreqSecMonitorTraceRoute'.
		/// </summary>
		/// <remarks>
		/// Added to Diagnostics Document, so have a default value (and can be refactored).
		/// </remarks>
		public const string RandomizeFreqSecMonitorTraceRouteKey = ClassName + "." + "FreqSecMonitorTraceRoute";

		/// <summary>
		/// 'GlimpseSonarConfigurationData.LogServerTime'.
		/// </summary>
		public const string RandomizeLogServerTimeKey = ClassName + "." + nameof(LogServerTime);

		/// <summary>
		/// 'GlimpseSonarConfigurationData.MachineId'.
		/// </summary>
		public const string RandomizeMachineIdKey = ClassName + "." + nameof(MachineId);

		/// <summary>
		/// 'GlimpseSonarConfigurationData.MonitorTypeBitFlags'
		/// </summary>
		public const string RandomizeMonitorTypeBitFlagsKey = ClassName + "." + nameof(MonitorTypeBitFlags);

		// -----------------------------------------------------

		/// <summary>
		/// 'inactive-machine'.
		/// </summary>
		public const string ErrorMessageInactiveMachine = "inactive-machine";

		/// <summary>
		/// 'invalid-division'.
		/// </summary>
		public const string ErrorMessageInvalidDivision = "invalid-division";

		/// <summary>
		/// 'invalid-license'.
		/// </summary>
		public const string ErrorMessageInvalidLicense = "invalid-license";

		/// <summary>
		/// 'invalid-request'.
		/// </summary>
		public const string ErrorMessageInvalidRequest = "invalid-request";

		/// <summary>
		/// 'no-configuration'.
		/// </summary>
		public const string ErrorMessageNoConfiguration = "no-configuration";

		/// <summary>
		/// 'no-configuration-entities'.
		/// </summary>
		public const string ErrorMessageNoConfigurationEntities = "no-configuration-entities";

		/// <summary>
		/// 'no-division'.
		/// </summary>
		public const string ErrorMessageNoDivision = "no-division";

		/// <summary>
		/// 'no-license'.
		/// </summary>
		public const string ErrorMessageNoLicense = "no-license";

		/// <summary>
		/// 'no-request'.
		/// </summary>
		public const string ErrorMessageNoRequest = "no-request";

		/// <summary>
		/// 'no-user'.
		/// </summary>
		public const string ErrorMessageNoUser = "no-user";

		/// <summary>
		/// 'no-device-name'.
		/// </summary>
		public const string ErrorMessageNoDeviceName = "no-device-name";

		/// <summary>
		/// 'unknown'.
		/// </summary>
		public const string ErrorMessageUnknown = "unknown";

		/// <summary>
		/// 'not-activated'.
		/// </summary>
		public const string ErrorMessageNotActivated = "not-activated";

		/// <summary>
		/// 'pending-activation'.
		/// </summary>
		public const string ErrorMessagePendingActivation = "pending-activation";
		/// <summary>
		/// 'suspended'.
		/// </summary>
		public const string ErrorMessageSuspended = "suspended";

		/// <summary>
		/// 'upload-log-file-no-data'.
		/// </summary>
		public const string ErrorMessageUploadLogFileNoData = "upload-log-file-no-data";

		/// <summary>
		/// 'upload-log-file-no-name'.
		/// </summary>
		public const string ErrorMessageUploadLogFileNoName = "upload-log-file-no-name";

		/// <summary>
		/// 'invalid-endpoint-site-type-flags'
		/// </summary>
		public const string ErrorMessageInvalidSiteTypeFlags = "invalid-endpoint-site-type-flags";

		// -----------------------------------------------------

		/// <summary>
		/// 'no-change'.
		/// </summary>
		public const string InfoMessageNoChange = "no-change";

		/// <summary>
		/// Default Seconds when do an Instant test (BrowserSoft only).
		/// </summary>
		public const int FreqSecInstantaneousTest = 60;

		// -----------------------------------------------------

		private const string ParameterFreqSecDiagnostics = "GlimpseSonarConfigurationDataFreqSecDiagnostics";
		private const string ParameterFreqSecDiagnosticsDescription = "Specifies the frequency (in seconds) for collecting diagnostic information from the " +
			"'Sonar-App', for each 'Sonar-Entity'";

		private const string ParameterMonitorTypeBitFlags = "GlimpseSonarConfigurationDataMonitorTypeBitFlags";
		private const string ParameterMonitorTypeBitFlagsDescription = "Specifies the diagnostic 'Synthetic' monitor-types " +
			"(via bit-flags) to collect for each 'Sonar-Entity'.";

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

		// -----------------------------------------------------

		/// <summary>
		/// Maximum Sonar entities that can have configurated.
		/// </summary>
		private const int MaxEntities = 255;    // MaxGlimpseConfigTargets
		#endregion

		// -------------------------------------------------------------------------

		#region Fields

		private DateTime _changeDate;

		private DateTime _logServerTime;

		private Dictionary<string, string> _dictionaryConfigParameters;

		private List<GlimpseEndpointInstantTest> _listTestsInstant;

		private List<GlimpseEndpointRunOnceTest> _listTestsScheduled;

		private List<GlimpseSonarGroupEntityData> _listEntities;

		private string _errorMessage;

		/// <summary>
		/// Instance defaults are read from the static values when each instance is built. A later
		/// AddParameters change affects only instances made after it.
		/// </summary>
		private int _freqSecDiagnostics = FreqSecDiagnosticsStatic;

		private long _monitorTypeBitFlags = MonitorTypeBitFlagsStatic;

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);

		private static readonly RandomizeParameter RandomizeConfigParameterKey = new EnglishStringRandomizeParameter(RandomizeConfigParameterKeyKey, 2, 20);

		private static readonly RandomizeParameter RandomizeConfigParameterValue = new EnglishStringRandomizeParameter(RandomizeConfigParameterValueKey, 1, 10);

		/// <summary>
		/// Half zeros, so most random instances have no parameters.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountConfigParameters = new RandomizeParameter(RandomizeCountConfigParametersKey,
			new long[] { 0L, 0L, 0L, 1L, 1L, 2L });

		/// <summary>
		/// Between 1 and 3 entities, so a random instance without an error always has at least one
		/// entity.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountEntities = new RandomizeParameter(RandomizeCountEntitiesKey, 1L, 3L);

		private static readonly RandomizeParameter RandomizeCountTestsInstant = new RandomizeParameter(RandomizeCountTestsInstantKey,
			new long[] { 0L, 0L, 0L, 1L, 1L, 2L });

		private static readonly RandomizeParameter RandomizeCountTestsScheduled = new RandomizeParameter(RandomizeCountTestsScheduledKey,
			new long[] { 0L, 0L, 0L, 1L, 1L, 2L });

		/// <summary>
		/// The nine leading nulls make "no error" the most likely pick.
		/// </summary>
		private static readonly RandomizeParameter RandomizeErrorMessage = new RandomizeParameter(RandomizeErrorMessageKey,
			new string[] {
				null, null, null, null, null, null, null, null, null,
				ErrorMessageInactiveMachine,
				ErrorMessageUnknown,
				ErrorMessageNoConfiguration,
				ErrorMessageNoConfigurationEntities,
				ErrorMessageNoDivision,
				ErrorMessageNoLicense,
				ErrorMessageInvalidDivision,
				ErrorMessageInvalidLicense
			});

		private static readonly RandomizeParameter RandomizeFreqSecDiagnostics = new RandomizeParameter(RandomizeFreqSecDiagnosticsKey,
			new long[] { 300L, 60L, 600L, 900L });

		private static readonly RandomizeParameter RandomizeFreqSecMonitorPing = new RandomizeParameter(RandomizeFreqSecMonitorPingKey,
			new long[] { 60L, 120L, 180L, 240L, 300L, 600L });

		private static readonly RandomizeParameter RandomizeFreqSecMonitorSingleObject = new RandomizeParameter(RandomizeFreqSecMonitorSingleObjectKey,
			new long[] { 60L, 120L, 180L, 240L, 300L, 600L });

		private static readonly RandomizeParameter RandomizeFreqSecMonitorTraceRoute = new RandomizeParameter(RandomizeFreqSecMonitorTraceRouteKey,
			new long[] { 300L, 600L, 1200L, 1500L, 1800L, 3600L });

		private static readonly RandomizeParameter RandomizeLogServerTime = new RandomizeParameter(RandomizeLogServerTimeKey, 0L, 100L);

		private static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter(RandomizeMachineIdKey, 1L, 500L);

		/// <summary>
		/// Random flags run from 0 up to the combined value of trace-route, ICMP ping and TCP ping.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0L,
			SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(new AvailableMonitorType[] {
				AvailableMonitorType.TraceRouteIcmp,
				AvailableMonitorType.PingIcmp,
				AvailableMonitorType.PingTcp
			}));

		/// <summary>
		/// Limits built from 300, 0 and 3600. The matching Default supplies
		/// FreqSecDiagnosticsStatic.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterFreqSecDiagnosticsLimits = new ConfigParameterIntegerLimits(300L, 0L, 3600L);

		/// <summary>
		/// The default takes trace-route, ICMP ping and object; the upper value adds TCP ping to
		/// those.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMonitorTypeBitFlagsLimits = new ConfigParameterIntegerLimits(
			SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(new AvailableMonitorType[] {
				AvailableMonitorType.TraceRouteIcmp,
				AvailableMonitorType.PingIcmp,
				AvailableMonitorType.Object
			}),
			0L,
			SyntheticUtility.ConvertMonitorTypesToMonitorTypeBitFlags(new AvailableMonitorType[] {
				AvailableMonitorType.TraceRouteIcmp,
				AvailableMonitorType.PingIcmp,
				AvailableMonitorType.PingTcp,
				AvailableMonitorType.Object
			}));

		#endregion

		// -------------------------------------------------------------------------

		#region Properties

		/// <summary>
		/// <see cref="Monitor.Data.FeederRealUserConfiguration.ConfigurationTime"/>.
		/// </summary>
		public DateTime ChangeDate {
			get { return _changeDate; }
			set { _changeDate = value; }
		}

		/// <summary>
		/// Number of Config Parameters.
		/// </summary>
		public int CountParameters {
			// A null dictionary gives 0, and the list counts below do the same.
			get { return _dictionaryConfigParameters?.Count ?? 0; }
		}

		/// <summary>
		/// Number of Entities.
		/// </summary>
		public int CountEntities {
			get { return _listEntities?.Count ?? 0; }
		}


		/// <summary>
		/// Number of Instant Tests (May be only on Client).
		/// </summary>
		public int CountTestsInstant {
			get => _listTestsInstant?.Count ?? 0;
		}


		/// <summary>
		/// Number of Scheduled Tests.
		/// </summary>
		public int CountTestsScheduled {
			get => _listTestsScheduled?.Count ?? 0;
		}


		/// <summary>
		/// Number of Scheduled Tests that are Enabled.
		/// </summary>
		public int CountTestsScheduledEnabled { get; private set; }


		/// <summary>
		/// <see cref="Monitor.Data.FeederRealUserConfiguration.ConfigParameters"/>.
		/// </summary>
		public Dictionary<string, string> DictionaryConfigParameters {
			get => _dictionaryConfigParameters;
		}

		/// <summary>
		/// Whether do a <see cref="Monitor.Data.FeederMachinePath.PacketTypeTraceRoute"/>.
		/// </summary>
		public bool DoTraceRoute {
			// True when any trace-route monitor type bit is set in the flags.
			get => _monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);
		}

		/// <summary>
		/// Error message; if set, there is no configuration.
		/// </summary>
		public string ErrorMessage {
			get {
				return _errorMessage;
			}
			set {
				ConfigParameter.SetMember(ref _errorMessage, value, MaxEntities, RandomizeErrorMessageKey);
			}
		}

		/// <summary>
		/// Whether has at least one entity or enabled scheduled test (otherwise cannot Run).
		/// </summary>
		public bool HasEntitiesOrScheduledTests {
			// Disabled scheduled tests do not count here, so a configuration with only disabled
			// scheduled tests and no entities cannot run.
			get => 0 < CountEntities || 0 < CountTestsScheduledEnabled;
		}

		/// <summary>
		/// Whether have <see cref="ErrorMessage"/>. If <b>true</b>, there is no configuration.
		/// </summary>
		public bool HasError {
			// An empty string counts the same as no error.
			get { return !string.IsNullOrEmpty(_errorMessage); }
		}

		/// <summary>
		/// Instant Test Site, <b>not</b> null if one of the entities is an instant-test site.
		/// </summary>
		public GlimpseSonarGroupEntityData InstantTestEntity { get; private set; }

		/// <summary>
		/// Frequency (in seconds) of collecting diagnostics. This is for 'browser', while end-user agents can configure this.
		/// </summary>
		public int FreqSecDiagnostics {
			get {
				return _freqSecDiagnostics;
			}
			set {
				// Every assignment passes the limits object, including those from the copy
				// constructor and Randomize.
				_freqSecDiagnostics = ParameterFreqSecDiagnosticsLimits.Validate(value);
			}
		}

		/// <summary>
		/// Return list of Device Identifiers for this machine that are Active.
		/// </summary>
		public List<long> ListDeviceIds { get; set; }


		/// <summary>
		/// Gets or Sets the list of Entities. This list is limited to <see cref="MaxEntities"/>, and the <see cref="InstantTestEntity"/> is set.
		/// </summary>
		public List<GlimpseSonarGroupEntityData> ListEntities {
			get {
				return _listEntities;
			}
			set {
				InstantTestEntity = null;

				// A null value clears the list, and InstantTestEntity stays null.
				if (value != null) {
					int count;

					// If job returns more than maximum allowed, cut the list to the maximum value
					if (value.Count > MaxEntities) {
						// Here a new list holds only the first MaxEntities items, so later changes
						// to the caller's list do not show. Within the limit the caller's list is
						// kept as the same reference.
						_listEntities = new List<GlimpseSonarGroupEntityData>(MaxEntities);

						for (int i = 0; i < MaxEntities; i++)
							_listEntities.Add(value[i]);
					} else {
						_listEntities = value;
					}

					count = _listEntities.Count;

					// Only the first instant-test site is kept. Later ones in the list are
					// ignored.
					for (int i = 0; i < count; i++) {
						GlimpseSonarGroupEntityData entity = _listEntities[i];

						if (entity.IsInstantTestSite) {
							InstantTestEntity = entity;
							break;
						}
					}
				} else {
					_listEntities = null;
				}
			}
		}


		public List<GlimpseEndpointInstantTest> ListTestsInstant {
			get => _listTestsInstant;
		}


		public List<GlimpseEndpointRunOnceTest> ListTestsScheduled {
			get => _listTestsScheduled;
		}


		/// <summary>
		/// Return JSON string.
		/// </summary>
		public string JsonString {
			get {
				JsonObject writer;

				Write(out writer);

				return writer.ToString();
			}
		}

		/// <summary>
		/// <see cref="Monitor.Data.Feeder_RealUser_Configuration.LogServerTime"/>.
		/// </summary>
		public DateTime LogServerTime {
			get { return _logServerTime; }
			set { _logServerTime = value; }
		}

		/// <summary>
		/// Machine-Id of Real-User Agent. 
		/// </summary>
		/// <remarks>
		/// NOTE: Agent saves for later, in 'DiagnosticsSummary' JSON. Must be <b>nullable</b>, to match DB, legacy, and Version 5 and below.
		/// </remarks>
		public int? MachineId { get; set; }


		/// <summary>
		/// <see cref="FeederGlimpseSiteGroup.MonitorTypeBitFlags"/>
		/// </summary>
		public long MonitorTypeBitFlags {
			get {
				return _monitorTypeBitFlags;
			}
			set {
				// Every assignment passes the limits object before it is stored.
				_monitorTypeBitFlags = ParameterMonitorTypeBitFlagsLimits.Validate(value);
			}
		}

		/// <inheritdoc/>
		public override byte CurrentVersion {
			get { return CurrentVersionValue; }
		}

		/// <inheritdoc/>
		public override int DictionaryCapacity {
			// Capacity for the JSON dictionary built in Write.
			get { return 17; }
		}

		/// <summary>
		/// Configured default for <see cref="FreqSecDiagnostics"/>.
		/// </summary>
		public static int FreqSecDiagnosticsStatic { get; private set; } = ParameterFreqSecDiagnosticsLimits.DefaultInt;

		/// <summary>
		/// Configured default for <see cref="MonitorTypeBitFlags"/>.
		/// </summary>
		public static long MonitorTypeBitFlagsStatic { get; private set; } = ParameterMonitorTypeBitFlagsLimits.Default;

		#endregion

		// -------------------------------------------------------------------------

		#region Constructor

		/// <inheritdoc/>
		/// <remarks>
		/// 'InstallConfigObject' only.
		/// </remarks>
		public GlimpseSonarConfigurationData()
			: base() {
			return;
		}

		/// <summary>
		/// Create instance from an existing instance (copies from 'copyFrom').
		/// </summary>
		/// <param name="copyFrom">From where to copy contents.</param>
		public GlimpseSonarConfigurationData(GlimpseSonarConfigurationData copyFrom) : base(copyFrom) {
			_changeDate = copyFrom._changeDate;
			_errorMessage = copyFrom._errorMessage;
			_freqSecDiagnostics = copyFrom._freqSecDiagnostics;

			// Copying through the ListEntities setter also sets InstantTestEntity for the copy.
			// The new lists are separate, but their elements are the same objects as in the
			// source.
			if (0 < copyFrom.CountEntities)
				ListEntities = new List<GlimpseSonarGroupEntityData>(copyFrom._listEntities);

			if (0 < copyFrom.CountTestsInstant)
				_listTestsInstant = new List<GlimpseEndpointInstantTest>(copyFrom._listTestsInstant);

			if (0 < copyFrom.CountTestsScheduled)
				_listTestsScheduled = new List<GlimpseEndpointRunOnceTest>(copyFrom._listTestsScheduled);

			if (0 < copyFrom.CountParameters)
				_dictionaryConfigParameters = new Dictionary<string, string>(copyFrom._dictionaryConfigParameters);

			CountTestsScheduledEnabled = copyFrom.CountTestsScheduledEnabled;
			_logServerTime = copyFrom._logServerTime;
			MachineId = copyFrom.MachineId;
			_monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
			// This runs after the direct field copy and sends the value through the limits as
			// well.
			FreqSecDiagnostics = copyFrom.FreqSecDiagnostics;

			return;
		}

		/// <summary>
		/// Create instance from an existing instance (copies from 'copyFrom'), with lists being passed.
		/// </summary>
		/// <param name="copyFrom">From where to copy contents.</param>
		/// <param name="listTestsInstant">Instant tests to use.</param>
		/// <param name="listTestsScheduled">Scheduled tests to use.</param>
		/// <param name="keepEntitiesList">Whether to copy over the <see cref="ListEntities"/>.</param>
		/// <remarks>
		/// 'DiagnosticsSummary' only.
		/// </remarks>
		public GlimpseSonarConfigurationData(GlimpseSonarConfigurationData copyFrom, 
			List<GlimpseEndpointInstantTest> listTestsInstant, 
			List<GlimpseEndpointRunOnceTest> listTestsScheduled, 
			bool keepEntitiesList) 
			: this(copyFrom) {
			// The given lists are stored as the same references and replace the copies made by the
			// base constructor. Null is allowed.
			_listTestsInstant = listTestsInstant;
			_listTestsScheduled = listTestsScheduled;

			// Only the field is cleared, so InstantTestEntity keeps the value taken from the
			// copied entities.
			if (!keepEntitiesList)
				_listEntities = null;

			return;
		}

		/// <summary>
		/// Create instance from a list of sites, that must have been validated as mostly being correct.
		/// </summary>
		/// <param name="listSites">From where get site contents.</param>
		public GlimpseSonarConfigurationData(List<FeederGlimpseSite> listSites) {
			// The cap of MaxEntities counts every site looked at, Sonar or not, before filtering.
			// With 300 sites, only the first 255 are examined.
			int count = Math.Min(MaxEntities, listSites?.Count ?? 0);

			FeederGlimpseSite site;
			DateTime changeDate;
			FeederGlimpseSitePackage package = null;

			for (int i = 0; i < count; i++) {
				site = listSites[i];

				if (site?.IsSonar ?? false) {
					// Only the first Sonar site whose package is not null supplies the bit flags
					// and frequency. While packages come back null, each later Sonar site is tried
					// in turn.
					if (package == null) {
						package = site.PackageFromContract;

						if (package != null) {
							long monitorTypeBitFlags = package.EndpointMonitorTypeBitFlags;

							// Zero or negative package values keep the configured static defaults
							// set at field initialisation.
							if (0L < monitorTypeBitFlags)
								_monitorTypeBitFlags = monitorTypeBitFlags;

							int freqSecDiagnostics = package.FreqSecDiagnostics;

							if (0 < freqSecDiagnostics)
								FreqSecDiagnostics = freqSecDiagnostics;
						}
					}

					changeDate = site.ChangeDate;

					// The change date ends as the latest ChangeDate among the Sonar sites looked
					// at.
					if (changeDate > _changeDate)
						_changeDate = changeDate;

					// Scheduled-test sites never become entities. They only raise
					// CountTestsScheduledEnabled, and only when they are valid with targeted
					// objects.
					if (!site.IsEndpointScheduledTestSite)
						Add(new GlimpseSonarGroupEntityData(site));
					else if (site.IsEndpointScheduledTestSiteValidWithTargetedObjects)
						CountTestsScheduledEnabled++;
				}
			}

			return;
		}
		#endregion

		// -------------------------------------------------------------------------

		#region Methods - Static

		/// <summary>
		/// Get <see cref="IRandomize"/> Version parameters for Glimpse-Sonar GlimpseConfigurationObject.
		/// </summary>
		/// <param name="version">Version.</param>
		/// <param name="parameters">Sub-Parameters/dependency parameters.</param>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, 
			IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Adds all the parameters that can be configured in a INI file.
		/// Be careful setting them, since how the code works, they are shared.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters) {
			// The setters write static values, so one configured value applies to every instance
			// in the process.
			parameters.Add(new IntConfigParameter(ParameterFreqSecDiagnostics, ParameterFreqSecDiagnosticsDescription,
				ParameterFreqSecDiagnosticsLimits, x => FreqSecDiagnosticsStatic = x));

			parameters.Add(new IntConfigParameter(ParameterMonitorTypeBitFlags, ParameterMonitorTypeBitFlagsDescription,
				ParameterMonitorTypeBitFlagsLimits, x => MonitorTypeBitFlagsStatic = x));

			return;
		}

		#endregion

		// -------------------------------------------------------------------------

		#region Methods - Miscellaneous

		/// <summary>
		/// Clone current instance.
		/// </summary>
		public object Clone() {
			return new GlimpseSonarConfigurationData(this);
		}

		/// <summary>
		/// Write to BSON (JsonObject converted to Binary JSON).
		/// </summary>
		public override void Write(System.IO.BinaryWriter writer) {
			base.Write(writer);

			// Needed since not same object serialized
			JsonObject.WriteBson(this, writer, true, 4);

			return;
		}

		/// <summary>
		/// Request to convert data to JSON object.
		/// </summary>
		/// <param name="writer">JSON output container.</param>
		/// <remarks>
		/// <see cref="Write(IDictionary{string, JsonObject})"/>.
		/// </remarks>
		public void Write(out JsonObject writer) {
			Dictionary<string, JsonObject> dictionary;

			dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);

			Write(dictionary);

			writer = new JsonObject(dictionary);

			return;
		}

		/// <summary>
		/// Write to an existing JSON container.
		/// </summary>
		/// <param name="writer">The JSON container where data will be written to.</param>
		public override void Write(IDictionary<string, JsonObject> writer) {
			bool changeCasing;
			JsonSerializationBuilder builder;

			changeCasing = false;

			base.WriteVersionWithKeyCasing(writer, changeCasing);

			builder = new JsonSerializationBuilder(writer);

			// A set error message replaces every other field in the output, so a reader of that
			// JSON gets only the version and the error, and the other fields read back empty.
			if (string.IsNullOrEmpty(_errorMessage)) {
				builder
					.AddEntry(JsonKeyFreqSecDiagnostics, _freqSecDiagnostics, 0)
					.AddEntry(JsonKeyConfigParameters, _dictionaryConfigParameters)
					.AddEntry(JsonKeyEntities, _listEntities)
					.AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0L)
					.AddEntry(JsonKeyTestsInstant, _listTestsInstant)
					.AddEntry(JsonKeyTestsScheduled, _listTestsScheduled)
					.AddEntry(JsonKeyMachineId, MachineId, null);

				// only used for BrowserSoft
				if (!_changeDate.Equals(DateTime.MinValue))
					builder.AddEntry(JsonKeyChangeDate, _changeDate.GetString(), null);

				// old Logger does NOT support as requires before and after, and still Dictionary object
				if (!_logServerTime.Equals(DateTime.MinValue))
					builder.AddEntry(JsonKeyLogServerTime, _logServerTime.GetString(), null);

			} else {
				builder.AddEntry(JsonKeyErrorMessage, _errorMessage);
			}

			return;
		}

		/// <inheritdoc/>
		public override void Read(System.IO.BinaryReader reader) {
			base.Read(reader);

			// This must mirror Write: base data first, then BSON.
			JsonObject.ReadBson(this, reader, true);

			return;
		}

		/// <summary>
		/// Deserialize. 
		/// </summary>
		public void Read(JsonObject reader) {
			// The JSON must be a dictionary object before its entries are read.
			reader.ValidateDictionary();

			Read(reader.DictionaryObject);

			return;
		}

		/// <inheritdoc/>
		/// <remarks>
		/// <para>Default 'version' is '1'. Current version-value is <see cref="CurrentVersionValue"/> value.</para>
		/// </remarks>
		public override void Read(IDictionary<string, JsonObject> reader) {
			List<GlimpseSonarGroupEntityData> listEntities;

			ReadWithKeyCasing(reader, false);

			var deserializer = new JsonDeserializer(reader);

			// Frequency and bit flags are stored directly here, so they skip the limit checks that
			// the FreqSecDiagnostics and MonitorTypeBitFlags setters apply.
			_changeDate = deserializer.GetString(JsonKeyChangeDate).ConvertStringToDateTimeUtc(false);
			// This goes through the property so the value passes ConfigParameter.SetMember rather
			// than being stored raw.
			ErrorMessage = deserializer.GetString(JsonKeyErrorMessage);
			_freqSecDiagnostics = deserializer.GetInt(JsonKeyFreqSecDiagnostics);
			_monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags);
			MachineId = deserializer.GetIntNullable(JsonKeyMachineId);

			deserializer.GetListWithObjects(JsonKeyEntities, out listEntities);
			// This goes through the setter so the list is cut to MaxEntities and InstantTestEntity
			// is worked out again from the entities just read.
			ListEntities = listEntities;

			deserializer.GetListWithObjects(JsonKeyTestsInstant, out _listTestsInstant);
			deserializer.GetListWithObjects(JsonKeyTestsScheduled, out _listTestsScheduled);
			deserializer.GetDictionary(JsonKeyConfigParameters, out _dictionaryConfigParameters);
			_logServerTime = deserializer.GetString(JsonKeyLogServerTime).ConvertStringToDateTimeUtc(false);

			return;
		}

		/// <inheritdoc/>
		public void Clear() {
			// Collections are emptied in place, not set to null, so references held elsewhere see
			// the emptied contents. CountTestsScheduledEnabled, InstantTestEntity and
			// ListDeviceIds are not touched.
			_changeDate = DateTime.MinValue;

			// Don't want NULL each time Read, since BrowserSoft update config each Instant test, and want
			// to keep Instant tests Site Id. Also, not NULL required if "Read" an empty object (BrowserSoft - 'localhost).
			_dictionaryConfigParameters?.Clear();
			_errorMessage = null;
			// After Clear the frequency is 0, not FreqSecDiagnosticsStatic, and the bit flags are
			// 0 too.
			_freqSecDiagnostics = 0;
			_listEntities?.Clear();

			_listTestsInstant?.Clear();
			_listTestsScheduled?.Clear();

			_logServerTime = DateTime.MinValue;
			MachineId = null;
			_monitorTypeBitFlags = 0L;

			return;
		}

		/// <inheritdoc/>
		public override string GetMonitorContent(MonitorFormat format) {
			HtmlWriter writer;
			int count;

			writer = new HtmlWriter();

			writer.TableKeyValueRecord("Version", Version);

			if (string.IsNullOrEmpty(_errorMessage)) {
				writer.TableKeyValueRecord("Change-Date", _changeDate.GetString(DateTimeUtility.Format.TimeWithMillisecondsDateTime));
				writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", _monitorTypeBitFlags.GetMonitorTypeBitFlagsStringShortened());
				writer.TableKeyValueRecord("Freq-Sec-Diagnostics", _freqSecDiagnostics);
				writer.TableKeyValueRecord("Machine-Id", MachineId.HasValue ?
					MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, MachineId.Value, MachineId.Value.ToString()) : "&nbsp;");

				count = CountEntities;

				if (0 < count)
					writer.TableKeyValueRecord("Entities (" + count + ")", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listEntities));

				// This only counts device ids; their values are not shown.
				count = ListDeviceIds?.Count ?? 0;

				if (0 < count)
					writer.TableKeyValueRecord("Active-Devices", count);

				count = CountTestsInstant;

				if (0 < count)
					writer.TableKeyValueRecord("Instant-Tests (" + count + ")", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listTestsInstant));

				count = CountTestsScheduled;

				if (0 < count)
					writer.TableKeyValueRecord("Scheduled-Tests (" + count + ")", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listTestsScheduled));

				count = CountParameters;

				if (0 < count) {
					var dictionaryDependencies = new HtmlWriter();

					dictionaryDependencies.TableKeyValueHeader();

					foreach (var keyValue in _dictionaryConfigParameters)
						dictionaryDependencies.TableKeyValueRecord(keyValue.Key, keyValue.Value);

					dictionaryDependencies.TableEnd();

					writer.TableKeyValueRecord("Parameters (" + count + ")", dictionaryDependencies);
				}

				// The log time is always shown here, even when it holds DateTime.MinValue.
				writer.TableKeyValueRecord("Logger-Time", _logServerTime.GetString(DateTimeUtility.Format.TimeWithMillisecondsDateTime));
			} else {
				writer.TableKeyValueRecord("Error-Message", _errorMessage);
			}

			return writer.ToString();
		}

		/// <summary>
		/// Determine if objects are equal.
		/// </summary>
		/// <param name="other">The other object.</param>
		/// <returns>if are equal.</returns>
		public bool Equals(GlimpseSonarConfigurationData other) {
			bool areEqual;

			// Lists are compared with false as the third argument, and MachineId compares null
			// with null as equal.
			areEqual = base.Equals(other) &&
				ObjectUtility.Equals<string, string>(_dictionaryConfigParameters, other._dictionaryConfigParameters) &&
				string.Equals(_errorMessage, other._errorMessage) &&
				_freqSecDiagnostics.Equals(other._freqSecDiagnostics) &&
				_monitorTypeBitFlags.Equals(other._monitorTypeBitFlags) &&
				ObjectUtility.Equals(_listEntities, other._listEntities, false) &&
				ObjectUtility.Equals(_listTestsInstant, other._listTestsInstant, false) &&
				ObjectUtility.Equals(_listTestsScheduled, other._listTestsScheduled, false) &&
				_logServerTime.Equals(other._logServerTime) &&
				MachineId.Equals(other.MachineId);

			return areEqual;
		}
		#endregion

		// -------------------------------------------------------------------------

		#region Methods - Randomize

		/// <inheritdoc/>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			int countDependencies;

			// Each higher version adds fields in order. Version 3, for example, fills entities,
			// instant tests and scheduled tests, but leaves log time, machine id and parameters
			// empty.
			Clear();

			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			byte version = Version;

			// Nine of the seventeen choices are null, so roughly half of the random instances have
			// no error and carry full data.
			ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);

			// With an error set, every other field stays as Clear left it.
			if (string.IsNullOrEmpty(_errorMessage)) {
				_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
				MonitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
				FreqSecDiagnostics = RandomizeUtility.RandomInt(parameters, RandomizeFreqSecDiagnostics);

				// NOT only 0
				RandomizeUtility.RandomizeList(ref _listEntities, parameters, 
					RandomizeUtility.RandomInt(parameters, RandomizeCountEntities));

				if (1 < version) {
					RandomizeUtility.RandomizeList(ref _listTestsInstant, parameters, 
						RandomizeUtility.RandomInt(parameters, RandomizeCountTestsInstant));

					if (2 < version) {
						RandomizeUtility.RandomizeList(ref _listTestsScheduled, parameters, 
							RandomizeUtility.RandomInt(parameters, RandomizeCountTestsScheduled));

						if (3 < version) {
							_logServerTime = RandomizeUtility.RandomDateTime(parameters, RandomizeLogServerTime);

							if (4 < version) {
								MachineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);

								if (5 < version) {
									// The count table gives 0 half the time, 1 a third of the time
									// and 2 a sixth of the time.
									countDependencies = RandomizeUtility.RandomInt(parameters, RandomizeCountConfigParameters);
									_dictionaryConfigParameters = new Dictionary<string, string>();

									for (int i = 0; i < countDependencies; i++) {
										var key = RandomizeUtility.RandomString(RandomizeConfigParameterKey);

										if (key != null)
											_dictionaryConfigParameters[RandomizeUtility.RandomString(RandomizeConfigParameterKey)] = RandomizeUtility.RandomString(RandomizeConfigParameterValue);
									}
								}
							}
						}
					}
				}
			}

			return;
		}
		#endregion

		// -------------------------------------------------------------------------

		#region Methods - Getters

		/// <summary>
		/// Gets <see cref="FeederGlimpseSite.SiteId"/>, for uploading Diagnostics. Can be NULL if configuration is empty.
		/// </summary>
		public int? GetDiagnosticsSiteId() {
			int? siteId;

			siteId = null;

			// The first end-user entity supplies the site id. If there is none, or the list is
			// null or empty, the result is null.
			for (int i = _listEntities?.Count ?? 0, x = 0; x < i; x++) {
				var site = _listEntities[x];

				if (site.IsEndUser) {
					siteId = site.SiteId;
					break;
				}
			}

			return siteId;
		}

		/// <summary>
		/// Add Entity.
		/// </summary>
		/// <param name="item">Adds <see cref="GlimpseSonarGroupEntityData"/> to <see cref="ListEntities"/> collection, NOT NULL if not <see cref="MaxEntities"/>.</param>
		public bool Add(GlimpseSonarGroupEntityData item) {
			bool success;

			if (item == null)
				return false;

			if (_listEntities == null)
				_listEntities = new List<GlimpseSonarGroupEntityData>(MaxEntities);

			// Once MaxEntities (255) entities are held, the item is not added and false comes
			// back.
			success = _listEntities.Count < MaxEntities;

			if (success) {
				// Unlike the ListEntities setter, each added instant-test site replaces any
				// earlier one, so the last one added wins.
				if (item.IsInstantTestSite)
					InstantTestEntity = item;

				_listEntities.Add(item);
			}

			return success;
		}
		#endregion

		// -------------------------------------------------------------------------

		#region Methods - Setters

		/// <summary>
		/// Apply Server-Only updates (other than Sonar-Entity).
		/// </summary>
		/// <param name="machineId">Sonar-Agent Machine-Identifier.</param>
		/// <param name="utcNow">UTC Server Time.</param>
		public void ApplyOtherUpdates(int machineId, DateTime utcNow) {
			// A machine id of 0 is stored as null, which matches the nullable MachineId.
			MachineId = machineId == 0 ? null : machineId;
			_logServerTime = utcNow;
		}


		/// <summary>
		/// Apply Configuration Parameters.
		/// </summary>
		/// <param name="listParameters">Server Parameter Key-Values.</param>
		public void ApplyParameters(List<FeederApplicationMachineParameter> listParameters) {
			var count = listParameters?.Count ?? 0;

			if (0 < count) {
				// Duplicate names keep the last value. Entries with a null name are skipped. A
				// null or empty list sets the dictionary to null instead of leaving it empty.
				_dictionaryConfigParameters = new Dictionary<string, string>(count);

				// Each element must not be null, since Name is read from every element.
				foreach (var parameter in listParameters) {
					if (parameter.Name != null)
						_dictionaryConfigParameters[parameter.Name] = parameter.Value;
				}
			} else {
				_dictionaryConfigParameters = null;
			}

			return;
		}
		#endregion
	}
}
