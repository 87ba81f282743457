/*
 * Caches Glimpse sonar devices from the Hawk database and feeds them to readers as a compressed
 * delta/full feeder file. A writing process queries changed or live devices, adds tombstones for
 * deleted ones, attaches application parameters and labels, then records the new change-date
 * watermark and feed time in the shared configuration. A reading process loads the file, drops
 * inactive devices older than the configured day limit, and rebuilds the index of active devices
 * per sonar group. Lookups by (sonar group, user) and by label key/value are rebuilt when the base
 * finalizes a full dictionary or each delta item, under the base dictionary lock.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
/// <summary>
/// Singleton feeder keyed by the device's integer id. Create it only through Init, after
/// AddParameters has supplied the configuration container.
/// </summary>
public class FeederGlimpseSonarDeviceJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSonarDevice>
{
#region Constants
public const string ClassName = "FeederGlimpseSonarDeviceJob";
private const string FeederJobType = "GlimpseSonarDevice";
#endregion Constants
#region Static Data
/// <summary>
/// Each parameter name embeds FeederJobType, so this one formats to
/// "LastDeltaFeedGlimpseSonarDeviceUtc"; the names must stay stable because stored configuration
/// values are looked up by them.
/// </summary>
private static readonly string ParameterLastDeltaFeedUtc =
	string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
private static readonly string ParameterLastDeltaFeedUtcDescription =
	string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
private static readonly string ParameterLastFullFeedUtc =
	string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
private static readonly string ParameterLastFullFeedUtcDescription =
	string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
private static readonly string ParameterMaxCachedMetrics =
	string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
private static readonly string ParameterMaxCachedMetricsDescription =
	string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
private static readonly string ParameterMaxChangeDatePrevUtc =
	string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
private static readonly string ParameterMaxChangeDatePrevUtcDescription =
	string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
private static readonly string ParameterRunFreqSecDelta =
	string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
private static readonly string ParameterRunFreqSecDeltaDescription =
	string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
private static readonly string ParameterRunFreqSecFull =
	string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
private static readonly string ParameterRunFreqSecFullDescription =
	string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
private static readonly string ParameterMaxInactiveChangeDateAgeInDays = "GlimpseSonarDeviceMaxInactiveChangeDateAgeInDays";
/// <summary>
/// These limits bound the configured day count, and their DefaultInt seeds
/// _maxInactiveChangeDateAgeInDays until a configured value is applied.
/// </summary>
private static readonly ConfigParameterIntegerLimits ParameterMaxInactiveChangeDateAgeInDaysLimits =
	new ConfigParameterIntegerLimits(31, 1, 366);
private const string ParameterMaxInactiveChangeDateAgeInDaysDescription = "Specifies the max-#-of-days old to keep inactive devices cached, based on the max-#-of-days that have elapsed since the devices's last change-date.";
private const string FeederFileName = "feeder_glimpse_sonar_device.dat.gz";
/// <summary>
/// These statics start at library defaults and are overwritten by the setter callbacks registered
/// in AddParameters; Initialize then copies them into the instance.
/// </summary>
private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
private static int _maxInactiveChangeDateAgeInDays = ParameterMaxInactiveChangeDateAgeInDaysLimits.DefaultInt;
/// <summary>
/// Kept from AddParameters so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write new
/// values back by parameter name.
/// </summary>
private static ConfigParameterContainer _parameters;
private static DateTime _lastDeltaFeedUtcStatic;
private static DateTime _lastFullFeedUtcStatic;
private static DateTime _maxChangeDatePrevUtcStatic;
private static FeederGlimpseSonarDeviceJob _instance;
private const int DefaultSizeDictionaryActiveDevices = 101;
/// <summary>
/// Maps sonar group id to the user ids of its non-inactive devices. PopulateActiveDevices builds a
/// new dictionary and swaps the reference rather than editing this one in place.
/// </summary>
private Dictionary<int, List<long>> _dictionaryActiveDevices;
/// <summary>
/// Secondary index over the cached devices by (group, user), guarded by the base _lockDictionary
/// and rebuilt in PreFinalizeDictionaryFull and SetDictionaryForUnitTest.
/// </summary>
private readonly Dictionary<(int SonarGroupId, long UserId), FeederGlimpseSonarDevice> _sonarDeviceKeyLookup = new Dictionary<(int SonarGroupId, long UserId), FeederGlimpseSonarDevice>();
/// <summary>
/// Maps (label key id, label value id) to their names; the first name seen for a pair is kept.
/// </summary>
private readonly Dictionary<(int LabelKeyId, int LabelValueId), (string LabelKeyName, string LabelValueName)> _dictionaryLabelAndValueLookup = new Dictionary<(int LabelKeyId, int LabelValueId), (string LabelKeyName, string LabelValueName)>();
/// <summary>
/// Separate locks let the active-device dictionary and set be swapped independently of the main
/// dictionary lock.
/// </summary>
private readonly object _lockDictionaryActiveDevices = new object();
private readonly object _lockSetActiveDevices = new object();
/// <summary>
/// Both application-parameter dictionaries are cleared and refilled on every writing query; the
/// by-key dictionary holds one EndpointAppParamData per parameter key.
/// </summary>
private readonly Dictionary<int, ApplicationParameter> _dictionaryApplicationParameters = new Dictionary<int, ApplicationParameter>();
private readonly Dictionary<string, EndpointAppParamData> _dictionaryApplicationParametersByParameter = new Dictionary<string, EndpointAppParamData>();
/// <summary>
/// Holds the user ids of all non-inactive devices; while it is still null, IsDeviceActive answers
/// true.
/// </summary>
private HashSet<long> _setActiveDevices;
private FeederMachineJob _feederMachineJob;
/// <summary>
/// Fixed at construction from the static day count, so a later configuration change to that count
/// affects the full-feed query only after a new instance is built, while the other age checks read
/// the static directly.
/// </summary>
private TimeSpan _spanMaxInactiveChangeDateAgeInDays;
/// <summary>
/// Entity context opened at the start of each writing query and reused by the application-parameter
/// queries that follow it.
/// </summary>
private IHawkDataContext _context;
/// <summary>
/// Created lazily; remembers which associated parameters were already logged as invalid so each
/// (change date, id) is reported once.
/// </summary>
private HashSet<(DateTime ChangeDate, int Id)> _hashsetInvalidParameterAlerted;
public const string MonitorParameterSonarGroupId = "g";
#endregion Static Data
#region Static Methods
public static FeederGlimpseSonarDeviceJob Instance => _instance;
public static int MaxInactiveChangeDateAgeInDays => _maxInactiveChangeDateAgeInDays;
private static readonly object _lockInstance = new object();
#endregion Static Methods
#region Instance Data and Constructor

/// <summary>
/// Forces compressed output to match the ".gz" file name and turns the day count into the span used
/// by the full-feed query.
/// </summary>
protected FeederGlimpseSonarDeviceJob(bool useConnection, bool useConnectionWithDictionary)
	: base(useConnection, useConnectionWithDictionary, FeederFileName)
{
	IsCompressed = true;
	_spanMaxInactiveChangeDateAgeInDays = new TimeSpan(_maxInactiveChangeDateAgeInDays, 0, 0, 0);
}

#endregion Instance Data and Constructor

#region Instance Properties

/// <summary>
/// Returns null when no device is cached for the (group, user) pair or when the lookup is absent.
/// </summary>
public FeederGlimpseSonarDevice this[(int SonarGroupId, long UserId) deviceIndex]
{
	get
	{
		FeederGlimpseSonarDevice device = null;
		lock (_lockDictionary)
		{
			_sonarDeviceKeyLookup?.TryGetValue(deviceIndex, out device);
		}
		return (device);
	}
}

public override string MonitorName => "glimpse-sonar-device";

public override string MonitorDescription =>
	string.Format(CultureInfo.InvariantCulture,
		"Displays either the {0} totals or a specific {0}'s detailed information "
		+ " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
			FeederJobType)
	+ "\r\nYou can also search for the set of active devices/users for a particular sonar-group via the '" + MonitorParameterSonarGroupId + "' parameter.";

#endregion Instance Properties

/// <summary>
/// Returns (null, null) when the pair has not been seen in any cached device's labels.
/// </summary>
public (string LabelKeyName, string LabelValueName) LookupDeviceLabel(int labelKeyId, int labelValueId)
{
	(string LabelKeyName, string LabelValueName) result = (null, null);
	lock (_lockDictionary)
	{
		_dictionaryLabelAndValueLookup?.TryGetValue((labelKeyId, labelValueId), out result);
	}
	return (result);
}

#region Static Methods

/// <summary>
/// In a host process only the metrics cap and inactive-age parameters are registered, so the run
/// frequencies and feed timestamps keep their defaults there. Each setter callback writes a static
/// that Initialize reads later.
/// </summary>
public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
{
	_parameters = parameters;
	if (!isHost)
	{
		parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits, val => _runFreqSecDeltaStatic = val));
		parameters.Add(new IntConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits, val => _runFreqSecFullStatic = val));
		parameters.Add(new DateTimeConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime, val => _lastDeltaFeedUtcStatic = val));
		parameters.Add(new DateTimeConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime, val => _lastFullFeedUtcStatic = val));
		parameters.Add(new DateTimeConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime, val => _maxChangeDatePrevUtcStatic = val));
	}
	parameters.Add(new IntConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits, val => _maxCachedMetricsStatic = val));
	parameters.Add(new IntConfigParameter(ParameterMaxInactiveChangeDateAgeInDays, ParameterMaxInactiveChangeDateAgeInDaysDescription, ParameterMaxInactiveChangeDateAgeInDaysLimits, val => _maxInactiveChangeDateAgeInDays = val));
}

public static FeederGlimpseSonarDeviceJob Init(bool useConnection)
{
	return (Init(useConnection, false));
}

/// <summary>
/// Throws SingletonAlreadyInitializedException on a second call; the first call also registers the
/// instance with the monitor so it can answer queries.
/// </summary>
public static FeederGlimpseSonarDeviceJob Init(bool useConnection, bool useConnectionWithDictionary)
{
	lock (_lockInstance)
	{
		if (_instance == null)
		{
			_instance = new FeederGlimpseSonarDeviceJob(useConnection, useConnectionWithDictionary);
			MonitorQuerySingleton.Instance.Add(_instance);
		}
		else
		{
			throw (new SingletonAlreadyInitializedException(ClassName));
		}
	}
	return (_instance);
}

/// <summary>
/// With no instance initialized, every id counts as active.
/// </summary>
public static bool IsGlimpseSonarDeviceActive(long id)
{
	return _instance?.IsDeviceActive(id) ?? true;
}

#endregion Static Methods

/// <summary>
/// The 'g' parameter switches to a listing of active user ids for one group; if it is missing, does
/// not parse as an int, or names a group with no active devices, the base monitor output is
/// returned instead.
/// </summary>
public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
{
	if (parameters != null
		&& parameters.TryGetValue(MonitorParameterSonarGroupId, out string sonarGroupIdStr)
		&& int.TryParse(sonarGroupIdStr, out var sonarGroupId))
	{
		if (_dictionaryActiveDevices?.TryGetValue(sonarGroupId, out List<long> listDeviceUserIds) == true)
		{
			MonitorFormat format = default(MonitorFormat);
			ParseParametersFormat(parameters, responseContext, ref format);
			int countDevices = listDeviceUserIds?.Count ?? 0;
			// Only JSON gets its own rendering here; any other parsed format falls through to the
			// HTML table.
			if (format == MonitorFormat.Json)
			{
				var jsonArray = new List<JsonObject>(countDevices);
				for (int i = 0; i < countDevices; i++)
				{
					jsonArray.Add(new JsonObject(listDeviceUserIds[i]));
				}
				var jsonObject = new JsonObject(jsonArray);
				return (jsonObject.ToString());
			}
			var writer = new HtmlWriter();
			writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}:{1}={2}", MonitorQuerySingleton.GetMonitorAnchor(this), MonitorParameterSonarGroupId, sonarGroupId)));
			writer.Table().Tr().Th("Devices").TrEnd();
			for (int i = 0; i < countDevices; i++)
			{
				writer.Tr().Td(listDeviceUserIds[i]).TrEnd();
			}
			writer.TableEnd();

			writer.BodyEndHtmlEnd();

			return (writer.ToString());
		}
	}
	return (base.GetMonitorResults(parameters, responseContext));
}

/// <summary>
/// Rebuilds the secondary lookups from the supplied dictionary before handing it to the base, then
/// recomputes active devices, so test data sees the same indexes a real feed would produce. A null
/// dictionary only clears the lookups.
/// </summary>
public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseSonarDevice> dictionary)
{
	lock (_lockDictionary)
	{
		_sonarDeviceKeyLookup.Clear();
		_dictionaryLabelAndValueLookup.Clear();
		if (dictionary != null)
		{
			foreach (var sonarDevice in dictionary.Values)
			{
				_sonarDeviceKeyLookup[(sonarDevice.GlimpseSonarGroupId, sonarDevice.UserId)] = sonarDevice;
				AddToLabelLookup(sonarDevice);
			}
		}
		base.SetDictionaryForUnitTest(dictionary);
		PopulateActiveDevices();
	}
}

/// <summary>
/// Walks every label and its values; labels with no values add nothing, and a pair already present
/// keeps its existing names.
/// </summary>
private void AddToLabelLookup(FeederGlimpseSonarDevice feederGlimpseSonarDevice)
{
	int labelCount = feederGlimpseSonarDevice.ListLabels.SafeCount();
	for (int labelIndex = 0; labelIndex < labelCount; ++labelIndex)
	{
		var label = feederGlimpseSonarDevice.ListLabels[labelIndex];
		var labelKeyId = label.LabelKeyId;
		var labelKeyName = label.LabelKeyName;
		if (label.Values?.Count > 0)
		{
			foreach (var labelValue in label.Values)
			{
				var labelValueKey = (labelKeyId, labelValueId: labelValue.Id);
				if (!_dictionaryLabelAndValueLookup.ContainsKey(labelValueKey))
				{
					_dictionaryLabelAndValueLookup[labelValueKey] = (labelKeyName, labelValue.Name);
				}
			}
		}
	}
}

/// <summary>
/// Timestamps and frequencies are applied only when a connection is used, since they drive the
/// writing schedule; each stored date is passed through ChangeDateLimits.Validate first.
/// </summary>
protected override void Initialize()
{
	MaxCachedMetrics = _maxCachedMetricsStatic;
	if (UseConnection)
	{
		_lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
		_lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
		_maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
		LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
		LastFullFeedUtc = _lastFullFeedUtcStatic;
		MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
		RunFreqSecDelta = _runFreqSecDeltaStatic;
		RunFreqSecFull = _runFreqSecFullStatic;
	}
	_feederMachineJob = FeederMachineJob.Instance;
	base.Initialize();
}


protected override IBinaryReaderWriter CreateHeader()
{
	return (new DeltaFullFeederFileHeader(5));
}

/// <summary>
/// Returns false without writing when the machine job rejects this feeder; after a successful save,
/// the output file is pushed to the log and partition-updater servers.
/// </summary>
protected override bool DoWorkWriting()
{
	if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
	{
		return (false);
	}
	bool save = base.DoWorkWriting();
	if (save)
	{
		_feederMachineJob?.SendFileToServers(DirectoryOutputFileName,
			FeederMachineJob.SendToMachineFlags.LogServersRealUser
			| FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
	}
	return (save);
}

/// <summary>
/// After the base loads the file, finds the newest change date among cached devices and evicts
/// inactive ones older than the day limit. For example, with a 31-day limit, an inactive device
/// changed 40 days ago is removed, while one changed 20 days ago is kept.
/// </summary>
protected override bool DoWorkReading()
{
	var loggerTimer = new LoggerTimer(Log);
	// Starts from the current watermark so the result can only stay the same or move later.
	var designThinking = MaxChangeDatePrevUtc;
	bool read = base.DoWorkReading();
	var listExpired = new List<long>();
	DateTime utcNow = DateTime.UtcNow;
	lock (_lockDictionary)
	{
		loggerTimer.Counter = CountDictionary;
		if (0 < loggerTimer.Counter)
		{
			foreach (var kvp in _dictionary)
			{
				var sonarDevice = kvp.Value;
				var changeDate = sonarDevice.ChangeDate;
				if (changeDate > designThinking)
				{
					designThinking = changeDate;
				}
				if (sonarDevice.IsInactive)
				{
					// Eviction uses the static day count read at this moment, not the span fixed
					// at construction.
					if ((utcNow - changeDate).TotalDays > _maxInactiveChangeDateAgeInDays)
					{
						listExpired.Add(kvp.Key);
					}
				}
			}
		}
		var countExpired = listExpired.Count;
		if (0 < countExpired)
		{
			foreach (var id in listExpired)
			{
				// Dictionary keys are ints, so the collected ids are cast back before removal.
				var key = (int)id;
				_dictionary.Remove(key);
			}
			loggerTimer.Suffix = $"inactive-removals={listExpired.Count}";
		}
	}
	// The watermark and active-device index are updated outside the dictionary lock;
	// PopulateActiveDevices takes that lock itself.
	MaxChangeDatePrevUtc = designThinking;
	PopulateActiveDevices();
	loggerTimer.Stop();
	return (read);
}

/// <summary>
/// Loads devices into the base list for one delta or full run, then attaches application parameters
/// and labels, and finally advances the persisted watermark and feed time.
/// </summary>
protected override void DoWorkWritingQuery()
{
	// Local variables
	var currentIsDelta = CurrentIsDelta;
	var log = Log;
	var loggerTimer = new LoggerTimer(log, $"({(currentIsDelta ? "delta" : "full")})");
	var maxChangeDatePrev = MaxChangeDatePrevUtc;
	// The delta window starts DeltaFeedBackwardsBufferSec before the last watermark, so rows
	// written just before the previous run are read again rather than missed.
	var utcQueryMin = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);
	var utcStart = loggerTimer.UtcStartTime;
	// The window ends DeltaFeedFutureBufferSec after this run's start, and the end is exclusive in
	// the delta filter.
	var utcQueryEnd = utcStart.AddSeconds(DeltaFeedFutureBufferSec);
	// For a full feed, inactive devices are loaded only if they changed within the age span
	// counted back from the window end.
	var minInactiveChangeDate = utcQueryEnd - _spanMaxInactiveChangeDateAgeInDays;
	var connection = Connection;

	// The Query

	_context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

	IQueryable<GlimpseSonarDevice> items = _context.GlimpseSonarDevice;

	if (currentIsDelta)
	{
		// A delta reads every status, so devices that became inactive are still sent and can
		// replace their cached copies.
		items = items.Where(item => item.ChangeDate >= utcQueryMin && item.ChangeDate < utcQueryEnd);
	}
	else
	{
		// Active and suspended devices are always loaded on a full feed, whatever their age.
		items = items.Where(item =>
			item.StatusTypeId == (int)AvailableStatusType.Active
			|| item.StatusTypeId == (int)AvailableStatusType.Suspended
			|| item.ChangeDate >= minInactiveChangeDate);
	}

	// Iterate over the objects
	DateTime maxChangeDate = DateTime.MinValue;
	bool hasDeltaRows = false;
	int countInactive = 0;
	FeederGlimpseSonarDevice feederGlimpseSonarDevice;
	foreach (var glimpseSonarDevice in items)
	{
		if (currentIsDelta)
		{
			// Only queried rows set this flag; deletion tombstones added below do not, so a delta
			// containing only deletions skips the label query and leaves the watermark and
			// last-feed time unchanged.
			hasDeltaRows = true;
		}
		feederGlimpseSonarDevice = new FeederGlimpseSonarDevice(glimpseSonarDevice);
		Add(feederGlimpseSonarDevice);
		if (feederGlimpseSonarDevice.ChangeDate > maxChangeDate)
		{
			maxChangeDate = feederGlimpseSonarDevice.ChangeDate;
		}
		if (feederGlimpseSonarDevice.IsInactive)
		{
			++countInactive;
		}
	}

	// Add removed rows
	List<long> listRemoved = null;
	if (currentIsDelta)
	{
		var maxChangeDate2 = DateTime.MinValue;
		// Deleted device ids within the same window come from the change log; maxChangeDate2 is
		// filled by the call but not used afterwards.
		listRemoved = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
			utcQueryMin, utcQueryEnd, AvailableObjectType.GlimpseSonarDevice, connection, log, ref maxChangeDate2, true);
		if (listRemoved != null)
		{
			foreach (var removedId in listRemoved)
			{
				// The id-only constructor builds the tombstone entry that tells readers to drop
				// the device.
				feederGlimpseSonarDevice = new FeederGlimpseSonarDevice((int)removedId);
				Add(feederGlimpseSonarDevice);
			}
		}
	}

	// Application parameters
	if (DoQueryApplicationParameters())
	{
		// Associations and application are attempted only when at least one active Sonar
		// application parameter exists.
		DoQueryAssociatedApplicationParameters();
		ApplyApplicationParameters();
	}

	// Nothing is finalized for an empty list, or for a delta that produced no queried rows.
	if (0 < CountList
		&& (!currentIsDelta || hasDeltaRows))
	{
		DoAssociatedLabelsQuery();
		if (!maxChangeDate.Equals(DateTime.MinValue))
		{
			// The watermark is capped at the run start. For example, with a 12:00:00 start and a
			// newest row at 12:00:30 inside the future buffer, 12:00:00 is stored, so the next
			// delta resumes from there.
			UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStart, maxChangeDate));
		}
		// This must run after the watermark update; both write their values through _parameters.
		UpdateLastFeedUtc(currentIsDelta);
		loggerTimer.Counter = CountList;
		if (0 < countInactive)
		{
			loggerTimer.Suffix = $"inactive={countInactive}";
		}
	}
	loggerTimer.Stop();
}

/// <summary>
/// Rebuilds both parameter dictionaries from active Sonar parameters and returns true when any were
/// found. If two active rows share a ParameterKey, the later one replaces the earlier in the by-key
/// dictionary.
/// </summary>
private bool DoQueryApplicationParameters()
{
	var loggerTimer = new LoggerTimer(Log);
	IQueryable<ApplicationParameter> results = _context.ApplicationParameter
		.Where(c => c.StatusTypeId == (int)AvailableStatusType.Active
			&& c.ApplicationTypeId == (int)AvailableApplicationType.Sonar);
	_dictionaryApplicationParameters.Clear();
	_dictionaryApplicationParametersByParameter.Clear();
	foreach (var apm in results)
	{
		_dictionaryApplicationParameters[apm.Id] = apm;
		loggerTimer.Counter++;
		// There should only be 1 live instance of a specific parameter
		_dictionaryApplicationParametersByParameter[apm.ParameterKey] = new EndpointAppParamData(apm);
	}
	loggerTimer.Stop();
	return (0 < loggerTimer.Counter);
}

/// <summary>
/// Attaches each active association to its parameter's EndpointAppParamData. Associations whose
/// parameter is not loaded are skipped silently, and rejected ones are counted and logged.
/// </summary>
private bool DoQueryAssociatedApplicationParameters()
{
	var loggerTimer = new LoggerTimer(Log);
	ApplicationParameter item;
	EndpointAppParamData applicationMachine;
	string key;
	int invalidated = 0;
	IQueryable<AssociatedApplicationParameter> results = _context.AssociatedApplicationParameter
		.Where(c => c.StatusTypeId == (int)AvailableStatusType.Active);
	foreach (var aap in results)
	{
		if (_dictionaryApplicationParameters.TryGetValue(aap.ApplicationParameterId, out item))
		{
			key = item.ParameterKey;
			if (_dictionaryApplicationParametersByParameter.TryGetValue(key, out applicationMachine))
			{
				// False here means either the base rejected the item or its object type is not
				// system, sonar group or sonar device.
				if (applicationMachine.Add(aap))
				{
					loggerTimer.Counter++;
				}
				else
				{
					invalidated++;
					LogInvalidParameter(nameof(DoQueryAssociatedApplicationParameters), aap);
				}
			}
		}
	}
	if (0 < invalidated)
	{
		loggerTimer.Suffix = $"invalid={invalidated}";
	}
	loggerTimer.Stop();
	return (0 < loggerTimer.Counter);
}

/// <summary>
/// Copies the list under the lock, then applies every parameter key to every device outside it, so
/// the cost grows with devices times keys. An empty or missing list returns before the timer is
/// stopped.
/// </summary>
private void ApplyApplicationParameters()
{
	var loggerTimer = new LoggerTimer(Log);
	FeederGlimpseSonarDevice[] listGsd;
	lock (_lockDictionary)
	{
		listGsd = _list?.ToArray();
	}
	if (listGsd == null || listGsd.Length == 0)
	{
		return;
	}
	foreach (var gsd in listGsd)
	{
		foreach (var eapdsd in _dictionaryApplicationParametersByParameter.Values)
		{
			if (eapdsd.Apply(gsd))
			{
				loggerTimer.Counter++;
			}
		}
	}
	loggerTimer.Stop();
}

/// <summary>
/// Suppresses repeat errors for the same row across runs, since the hash set lives on the instance
/// and is never cleared.
/// </summary>
private void LogInvalidParameter(string method, AssociatedApplicationParameter item)
{
	if (_hashsetInvalidParameterAlerted == null)
	{
		_hashsetInvalidParameterAlerted = new HashSet<(DateTime ChangeDate, int Id)>();
	}
	(DateTime ChangeDate, int Id) key = (item.ChangeDate, item.Id);
	if (!_hashsetInvalidParameterAlerted.Contains(key))
	{
		Log.Error($"{method} - Invalid Parameter: id={item.Id}, change_date={item.ChangeDate.ToString("G")}, app_param_id={item.ApplicationParameterId}"
			+ (!string.IsNullOrEmpty(item.ParameterValue) ? ", value=" + item.ParameterValue : string.Empty));
		_hashsetInvalidParameterAlerted.Add(key);
	}
}

/// <summary>
/// Holds one parameter's associations at three scopes: a single system-wide value, values per sonar
/// group, and values per sonar device.
/// </summary>
public class EndpointAppParamData : BaseAppParamData
{
	private AssociatedApplicationParameter _systemAppParam;
	private Dictionary<int, AssociatedApplicationParameter> _dictionarySonarGroupToAppParam;
	private Dictionary<int, AssociatedApplicationParameter> _dictionarySonarDeviceToAppParam;

	public EndpointAppParamData(ApplicationParameter appParam)
		: base(appParam)
	{
	}

	/// <summary>
	/// A later association for the same scope and object replaces the earlier one. A missing
	/// ObjectId is stored under 0.
	/// </summary>
	public override bool Add(AssociatedApplicationParameter item)
	{
		var result = base.Add(item);
		if (!result)
		{
			return (result);
		}
		Dictionary<int, AssociatedApplicationParameter> dictionaryKeyToApplicationParam = null;
		result = false;
		// Unlisted object types leave both result and the target dictionary unset, so the method
		// returns false.
		switch ((AvailableObjectType)item.ObjectTypeId)
		{
			case AvailableObjectType.System:
				{
					_systemAppParam = item;
					result = true;
					break;
				}
			case AvailableObjectType.GlimpseSonarGroup:
				{
					if (_dictionarySonarGroupToAppParam == null)
					{
						_dictionarySonarGroupToAppParam = new Dictionary<int, AssociatedApplicationParameter>();
					}
					dictionaryKeyToApplicationParam = _dictionarySonarGroupToAppParam;
					break;
				}

			case AvailableObjectType.GlimpseSonarDevice:
				{
					if (_dictionarySonarDeviceToAppParam == null)
					{
						_dictionarySonarDeviceToAppParam = new Dictionary<int, AssociatedApplicationParameter>();
					}
					dictionaryKeyToApplicationParam = _dictionarySonarDeviceToAppParam;
					break;
				}
		}
		if (!result && dictionaryKeyToApplicationParam != null)
		{
			result = true;
			dictionaryKeyToApplicationParam[item.ObjectId.GetValueOrDefault()] = item;
		}
		return (result);
	}

	/// <summary>
	/// Resolves the value with the most specific scope first: a device association (looked up by
	/// the device Id), then a group association, then the system one. If none exists, the
	/// parameter's default is used when it is valid. Returns whatever AddParameter reports, or
	/// false when nothing applies.
	/// </summary>
	public bool Apply(FeederGlimpseSonarDevice sonarDevice)
	{
		var key = ParameterKey;
		int sonarDeviceUserId = sonarDevice?.Id ?? 0;
		int sonarGroupId = sonarDevice?.GlimpseSonarGroupId ?? 0;
		AssociatedApplicationParameter systemAap = null;
		// A zero device id or group id skips that lookup. A failed TryGetValue leaves systemAap
		// null, which is why the system fallback is assigned only after both lookups miss.
		if (!(0 < sonarDeviceUserId && (_dictionarySonarDeviceToAppParam?.TryGetValue(sonarDeviceUserId, out systemAap) ?? false)
				|| 0 < sonarGroupId && (_dictionarySonarGroupToAppParam?.TryGetValue(sonarGroupId, out systemAap) ?? false)))
		{
			if (_systemAppParam != null)
			{
				systemAap = _systemAppParam;
			}
		}
		var result = systemAap != null;
		if (result)
		{
			result = sonarDevice.AddParameter(new FeederApplicationMachineParameter(key, systemAap));
		}
		else if (HasValidDefaultValue)
		{
			// Add a default entry, if availabe
			result = sonarDevice.AddParameter(new FeederApplicationMachineParameter(key, AppParam));
		}

		return (result);
	}
}
/// <summary>
/// The stored time is CurrentFeedTimeUtc, not the query window end.
/// </summary>
private void UpdateLastFeedUtc(bool isDelta)
{
	if (isDelta)
	{
		_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
	}
	else
	{
		_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
	}
}

/// <summary>
/// Uses a fresh context rather than _context, and fills labels on the items currently in _list.
/// </summary>
public void DoAssociatedLabelsQuery()
{
	FeederUtilityEF.GetAssociatedLabels(Log, AvailableObjectType.GlimpseSonarDevice, _list,
		FeederUtilityEF.GetHawkDataContextEF(Connection, 300), FeederJob.MaxItemsForFullScan);
}

/// <summary>
/// Runs when the base finalizes a full dictionary: rebuilds both lookups and removes inactive
/// devices past the age limit from dictionaryFull itself, so they never reach the published
/// dictionary.
/// </summary>
protected override void PreFinalizeDictionaryFull(IDictionary<int, FeederGlimpseSonarDevice> dictionaryFull)
{
	var loggerTimer = new LoggerTimer(Log);
	var feedTime = loggerTimer.UtcStartTime;
	List<int> listRemoveInactive = null;
	int countRemoveInactive;
	lock (_lockDictionary)
	{
		_sonarDeviceKeyLookup.Clear();
		_dictionaryLabelAndValueLookup.Clear();
		foreach (var sonarDevice in dictionaryFull.Values)
		{
			var ageSpan = feedTime - sonarDevice.ChangeDate;
			// A device is kept if it is active, suspended, or changed no more than the day limit
			// ago; the limit itself still counts as fresh.
			if (sonarDevice.IsActiveActual || sonarDevice.IsSuspended || ageSpan.TotalDays <= _maxInactiveChangeDateAgeInDays)
			{
				_sonarDeviceKeyLookup[(sonarDevice.GlimpseSonarGroupId, sonarDevice.UserId)] = sonarDevice;
				AddToLabelLookup(sonarDevice);
			}
			else
			{
				// Remove inactive devices that have not been modified in more than MaxInactiveChangeDateAgeInDays
				listRemoveInactive ??= new List<int>();
				listRemoveInactive.Add(sonarDevice.Id);
			}
		}
		countRemoveInactive = listRemoveInactive?.Count ?? 0;
		// Removal happens after the enumeration because a dictionary cannot be modified while it
		// is being iterated.
		for (var inactiveIndex = 0; inactiveIndex < countRemoveInactive; inactiveIndex++)
		{
			dictionaryFull.Remove(listRemoveInactive[inactiveIndex]);
		}
	}
	loggerTimer.Suffix = $"inactive-removals={countRemoveInactive}";
	loggerTimer.Counter = dictionaryFull.Count;
	loggerTimer.Stop();
}

/// <summary>
/// Per delta item: drops a stale inactive device from the (group, user) lookup, otherwise stores
/// the item and its labels. Label pairs are never removed here.
/// </summary>
protected override void PreFinalizeDictionaryDeltaItem(FeederGlimpseSonarDevice item)
{
	lock (_lockDictionary)
	{
		var activeSpan = DateTime.UtcNow - item.ChangeDate;
		var key = (item.GlimpseSonarGroupId, item.UserId);
		// The age check uses the current clock rather than the feed start time.
		if (item.IsInactive && activeSpan.TotalDays > _maxInactiveChangeDateAgeInDays && _sonarDeviceKeyLookup.ContainsKey(key))
		{
			_sonarDeviceKeyLookup.Remove(key);
		}
		else
		{
			_sonarDeviceKeyLookup[key] = item;
			AddToLabelLookup(item);
		}
	}
}

/// <summary>
/// The base uses this to order and compare entries by change date.
/// </summary>
protected override DateTime GetChangeDate(FeederGlimpseSonarDevice value)
{
	return (value.ChangeDate);
}

/// <summary>
/// Monitor ids arrive as long and are narrowed to the int dictionary key.
/// </summary>
protected override object GetMonitorItem(long id)
{
	return (base[(int)id]);
}

/// <summary>
/// Adds the sonar-group search field that drives the 'g' handling in GetMonitorResults.
/// </summary>
protected override string CreateAdditionalTableRecordsForSearchOnClick()
{
	return (MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterSonarGroupId, "Sonar-Group-ID"));
}

public bool TryGetGlimpseSonarDevice(int sonarGroupId, long userId, out FeederGlimpseSonarDevice sonarDevice)
{
	lock (_lockDictionary)
	{
		var key = (sonarGroupId, userId);
		return (_sonarDeviceKeyLookup.TryGetValue(key, out sonarDevice));
	}
}

/// <summary>
/// Returns 0 for an unknown group or before the first index build.
/// </summary>
public int GetCountOfActiveDevicesForSonarGroup(int sonarGroupId)
{
	lock (_lockDictionaryActiveDevices)
	{
		List<long> ids = null;
		_dictionaryActiveDevices?.TryGetValue(sonarGroupId, out ids);
		return ids?.Count ?? 0;
	}
}

/// <summary>
/// Defaults to true until PopulateActiveDevices has built the set once.
/// </summary>
public bool IsDeviceActive(long sonarDeviceUserId)
{
	lock (_lockSetActiveDevices)
	{
		return _setActiveDevices?.Contains(sonarDeviceUserId) ?? true;
	}
}

/// <summary>
/// Keeps, in input order and with duplicates, the ids that are non-zero and cached under the given
/// group. Returns null, not an empty list, when the input is empty or nothing survives.
/// </summary>
public List<long> ValidateDeviceIds(int sonarGroupId, List<long> listDeviceIds)
{
	var codeLocationDeviceCount = listDeviceIds?.Count ?? 0;
	if (codeLocationDeviceCount == 0)
	{
		return (null);
	}
	var listValidDeviceIds = new List<long>(codeLocationDeviceCount);
	for (int i = 0; i < codeLocationDeviceCount; i++)
	{
		var deviceId = listDeviceIds[i];
		if (deviceId != 0 && TryGetGlimpseSonarDevice(sonarGroupId, deviceId, out _))
		{
			listValidDeviceIds.Add(deviceId);
		}
	}

	if (0 >= listValidDeviceIds.Count)
	{
		return (null);
	}
	return (listValidDeviceIds);
}

#region Private Methods
/// <summary>
/// Updates the in-memory watermark and persists it through the configuration parameter, so a
/// restart resumes from the same point.
/// </summary>
private void UpdateMaxChangeDatePrevUtc(DateTime value)
{
	MaxChangeDatePrevUtc = value;
	_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
}

/// <summary>
/// Builds new group-to-users and user-set collections from all non-inactive cached devices, then
/// publishes each under its own lock, so readers see either the old or the new collection.
/// </summary>
private void PopulateActiveDevices()
{
	int sizeLastDictionary;
	lock (_lockDictionaryActiveDevices)
	{
		sizeLastDictionary = _dictionaryActiveDevices?.Count ?? 0;
	}
	// Sized from the previous group count: with 60 groups before, capacity is max(101, 2*60+1) =
	// 121, while an empty start uses 101.
	var dictionaryActiveDevices = new Dictionary<int, List<long>>(Math.Max(DefaultSizeDictionaryActiveDevices, 2 * sizeLastDictionary + 1));
	var setActiveDevices = new HashSet<long>();
	lock (_lockDictionary)
	{
		if (_dictionary != null)
		{
			foreach (var kvp in _dictionary)
			{
				var nextSonarDevice = kvp.Value;
				if (!nextSonarDevice.IsInactive)
				{
					// Despite its name, this variable holds the sonar group id that is used as the
					// key.
					var sonarDeviceId = nextSonarDevice.GlimpseSonarGroupId;
					if (!dictionaryActiveDevices.TryGetValue(sonarDeviceId, out var listDeviceUserIds))
					{
						listDeviceUserIds = new List<long>();
						dictionaryActiveDevices.Add(sonarDeviceId, listDeviceUserIds);
					}
					listDeviceUserIds.Add(nextSonarDevice.UserId);
					setActiveDevices.Add(nextSonarDevice.UserId);
				}
			}
		}
	}
	lock (_lockDictionaryActiveDevices)
	{
		_dictionaryActiveDevices = dictionaryActiveDevices;
	}
	lock (_lockSetActiveDevices)
	{
		_setActiveDevices = setActiveDevices;
	}
}
#endregion Private Methods
}
}
