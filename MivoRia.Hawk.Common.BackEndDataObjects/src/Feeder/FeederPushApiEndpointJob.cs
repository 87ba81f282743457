using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// This job class feeds objects of type 'PushApiEndpoint'.
	/// </summary>
	public class FeederPushApiEndpointJob : DictionaryDeltaFullFeederJob<int, FeederPushApiEndpoint>
	{
		/// <summary>
		/// Returns the class name for this job object.
		/// </summary>
		public new const string ClassName = "FeederPushApiEndpointJob";

		private const string FeederJobType = "PushApiEndpoint";
		private const string FeederFileName = "feeder_push_api_endpoint.dat.gz";
		private const int MaxEndpointsPerDivision = 10;
		private const int EndpointDictionarySizeDefault = 101;
		private const string MonitorParameterDivisionId = "d";

		#region -- Configuration Parameter Names/Descriptions --

		private static readonly string ParameterLastDeltaFeedUtc =
			String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastDeltaFeedUtcDescription =
			String.Format(CultureInfo.InvariantCulture,
						  "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
						  FeederJobType);
		private static readonly string ParameterLastFullFeedUtc =
			String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastFullFeedUtcDescription =
			String.Format(CultureInfo.InvariantCulture,
						  "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
						  FeederJobType);
		private static readonly string ParameterMaxCachedMetrics =
			String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
		private static readonly string ParameterMaxCachedMetricsDescription =
			String.Format(CultureInfo.InvariantCulture,
			              "Specifies the max-#-of-cached {0} feeder-metric items.",
			              FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtc =
			String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtcDescription =
			String.Format(CultureInfo.InvariantCulture,
						  "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, " +
						  "which is used for delta-feeds to resume from the last time processing occurred.",
						  FeederJobType);
		private static readonly string ParameterRunFreqSecDelta =
			String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecDeltaDescription =
			String.Format(CultureInfo.InvariantCulture,
						  "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
		private static readonly string ParameterRunFreqSecFull =
			String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecFullDescription =
			String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.",
						  FeederJobType);

		#endregion -- Configuration Parameter Names/Descriptions --

		/// <summary>
		/// Returns the singleton instance for this job.
		/// </summary>
		public static FeederPushApiEndpointJob Instance => _instance;

		/// <summary>
		/// Returns the number of alert endpoint-lists by division (cross-thread).
		/// </summary>
		public int CountAlertEndpointsByDivision => DictionaryAlertEndpointsByDivision?.Count ?? 0;

		/// <summary>
		/// Returns the number of data endpoints by division (cross-thread).
		/// </summary>
		public int CountDataEndpointsByDivision => DictionaryDataEndpointsByDivision?.Count ?? 0;

		/// <summary>
		/// Returns the monitor name for this instance used by monitoring interfaces.
		/// </summary>
		public override string MonitorName => "push-api-endpoint";

		/// <summary>
		/// The monitor description for this instance used by monitoring interfaces.
		/// </summary>
		public override string MonitorDescription
		{
			get
			{
				var description = String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
												   "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
												   "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
					FeederJobType);
				// The 'd' parameter needs the division dictionaries, which exist only on readers
				// or on connected instances that also keep the dictionary.
				if (!UseConnection || UseConnectionWithDictionary)
				{
					// Add the support for the additional 'd' parameter.
					description += "\nUse the parameter 'd' to query for endpoints by division.";
				}
				return (description);
			}
		}

		private Dictionary<int, List<FeederPushApiEndpoint>> DictionaryAlertEndpointsByDivision =>
			_dictionaryAlertEndpointsByDivision;

		private Dictionary<int, FeederPushApiEndpoint> DictionaryDataEndpointsByDivision => _dictionaryDataEndpointsByDivision;

		private volatile Dictionary<int, List<FeederPushApiEndpoint>> _dictionaryAlertEndpointsByDivision;
		private volatile Dictionary<int, FeederPushApiEndpoint> _dictionaryDataEndpointsByDivision;
		private FeederMachineJob _feederMachineJob;

		// Configuration values for this class.
		private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
		private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
		private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
		private static ConfigParameterContainer _parameters;
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;

		// This signals this instance to the Singleton.
		private static object _lockPushApiEndpoint = new object();
		/// <summary>
		/// The one instance of this object.
		/// </summary>
		protected static FeederPushApiEndpointJob _instance;

		/// <summary>
		/// Returns the instance of this job to the singleton, creating it if need be.
		/// This protected constructor is only called from the singleton, to ensure that it is the only one to create the object.
		/// Only possesses one instance per-process.
		/// </summary>
		protected FeederPushApiEndpointJob(bool useConnection, bool useConnectionWithDictionary) :
			base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			// Override the default set by the parent class.
			IsCompressed = true;
		}

		/// <summary>
		/// Adds the configuration parameters for this job.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			_parameters = parameters;

			// Only non-host processes register run-frequency and feed-time parameters. On a host,
			// Initialize therefore uses the static defaults for these values.
			if (!isHost)
			{
				// These parameters relate only to the feeder/data-readers.

				// Run-Frequencies.
				var parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
													RunFreqSecDeltaLimits);
				parameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
												RunFreqSecFullLimits);
				parameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
												DateTime.MinValue, ConfigParameter.InputTypes.Utility);
				parameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
												DateTime.MinValue, ConfigParameter.InputTypes.Utility);
				parameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
												DateTime.MinValue, ConfigParameter.InputTypes.Utility);
				parameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime;
				parameters.Add(parameter);
			}

			// These parameters relate to both the host/server as well as to the feeder/data-readers.
			var parameterMaxCachedMetrics = new ConfigParameter(ParameterMaxCachedMetrics,
			                                                    ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
			parameterMaxCachedMetrics.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameterMaxCachedMetrics);
		}

		/// <summary>
		/// Returns the instance of this job to the singleton, creating it if need be. This first overload creates this instance to use a connection (without dictionary-related use).
		/// </summary>
		public static FeederPushApiEndpointJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		}

		/// <summary>
		/// Returns the instance of this job to the singleton, creating it if need be. This second overload allows specifying additional use of the dictionary if using a connection.
		/// </summary>
		public static FeederPushApiEndpointJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			// Init may succeed only once per process; a second call throws
			// SingletonAlreadyInitializedException instead of replacing the registered instance.
			lock (_lockPushApiEndpoint)
			{
				if (_instance != null)
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
				_instance = new FeederPushApiEndpointJob(useConnection, useConnectionWithDictionary);
				MonitorQuerySingleton.Instance.Add(_instance);
			}
			return (_instance);
		}

		/// <summary>
		/// Returns a Hawk-based Data Context.
		/// </summary>
		public virtual IHawkDataContext GetHawkDataContext()
		{
			return FeederUtilityEF.GetHawkDataContextEF(Connection);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		protected override void Initialize()
		{
			// The statics were filled by the OnSetValue handlers registered in AddParameters, so
			// AddParameters must run before Initialize.
			MaxCachedMetrics = _maxCachedMetricsStatic;
			if (UseConnection)
			{
				// Load configuration values from previously initialized statics.
				_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}

			_feederMachineJob = FeederMachineJob.Instance;
			base.Initialize();
		}

		/// <summary>
		/// Creates the header.
		/// </summary>
		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(9);
		}

		/// <summary>
		/// Does the work of writing the feed for the config-collection-interface.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			// If the machine-job check fails, nothing is written or sent.
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{
				return (false);
			}

			var success = base.DoWorkWriting();
			// The file goes to the listed server groups only after a successful write, and only
			// when a machine job exists.
			if (success && (_feederMachineJob != null))
			{
				// Send the feed file to the received-data-reader HA endpoints.
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly|FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic|
				                                                             FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.LogServersBgp | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
					FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
			}
			return success;
		}

		/// <summary>
		/// Queries for the feederable objects.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			// Query for recent (cross-thread read) config-collection(s) objects.
			var isDelta = CurrentIsDelta;
			var loggerTimer = new LoggerTimer(Log, String.Concat("(", isDelta ? "delta" : "full", ")"));
			var connectionMaster = Connection;
			var context = GetHawkDataContext();

			// Continue with the datacontext approach.
			FeederPushApiEndpoint apiEndpointEf;
			IQueryable<PushApiEndpoint> queryableData;

			var currentFeedTime = loggerTimer.UtcStartTime;
			// NOTE: This current-feed-time-based end date query may seem wrong because update timestamps could be earlier than this
			// time about when the query is being run.  This instead assumes that the finalized version of the update is in the database
			// prior to the DelayBeforeRunSec seconds from the time of the query, and that the supplied current-time here is after that
			// DelayBeforeRunSec second limit.  This thus is correct as is if DelayBeforeRunSec is used to decide when to run the query
			// (the current system assumption) otherwise it will be necessary to change this to query for everything from the point forward
			// that has a finalized version since the entire set could be completed before the end time here.
			var queryEndUtc = currentFeedTime.AddSeconds(DeltaFeedFutureBufferSec);

			// Prepare for history queries.
			var start = DateTime.MinValue;
			// Delta queries start DeltaFeedBackwardsBufferSec before the last saved maximum
			// change-date. Rows committed late with slightly older timestamps are then picked up
			// again; re-adding a row already fed only replaces it by key.
			var maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
			List<long> deletedIds = null;
			var historyStart = DateTime.MinValue;
			var foundChanges = false;

			// A delta takes every status, so status changes are fed as well. A full feed takes
			// only StatusTypeId 0.
			if (isDelta)
				queryableData = context.PushApiEndpoint.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < queryEndUtc);
			else
				queryableData = context.PushApiEndpoint.Where(c => c.StatusTypeId == 0);
			foreach (var data in queryableData)
			{
				// Only rows returned by the change query set foundChanges. A delta that finds
				// nothing but deletions skips the associated-data queries and leaves the saved
				// feed times untouched.
				if (isDelta)
					foundChanges = true;
				apiEndpointEf = new FeederPushApiEndpoint(data);
				Add(apiEndpointEf);
				if (apiEndpointEf.ChangeDate > start)
					start = apiEndpointEf.ChangeDate;
			}

			if (isDelta)
			{
				// Query for any history changes for deleted objects.
				deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
					maxChangeDatePrevUtcPlusBuffer, queryEndUtc, AvailableObjectType.FeederPushApiEndpoint, connectionMaster, Log, ref historyStart);

				if (deletedIds != null)
				{
					// Look in the dictionary for them to get the variables to feed.
					foreach (var objId in deletedIds)
					{
						// A deleted object is fed as an entry that carries only its id. The
						// readers use that entry to remove the key from their dictionaries.
						apiEndpointEf = new FeederPushApiEndpoint((int)objId);
						// Feeding the object for handling the dictionary is as simple as feeding the delta-object itself.
						Add(apiEndpointEf);
					}
				}
			}

			// Finally, if any results were returned, there's more work to do...
			// Now that the push-api-endpoint data has been loaded - i.e. '_list', load the associated data - for example request-headers - and add that data to the '_list'ed entries.
			// Only perform that work if data was found, and the above query found some actual data changes.
			if (0 < CountList && ((!isDelta) || (foundChanges)))
			{
				DoQueryAssociatedRequestHeaders();
				FeederUtilityEF.DoQueryAssociatedCertificateData<FeederPushApiEndpoint>(GetHawkDataContext(), _list, AvailableObjectType.FeederPushApiEndpoint, item => item.Id, (item, data) =>
				{
					// Only the first certificate of each type is kept per endpoint; later rows of
					// the same type are ignored.
					if ((data.CertificateTypeId == (int)AvailableCertificateType.CertificatePrivateKey) && (item.CertificateData == null))
					{
						item.CertificateData = data.BinaryData;
					}
					if ((data.CertificateTypeId == (int)AvailableCertificateType.CertificateAuthority) && (item.CertificateAuthorityData == null))
					{
						item.CertificateAuthorityData = data.BinaryData;
					}
				},
					Log);

				// Now that the feeding is done, finish by saving the _maxChangeDatePrevUtc for resumption later and update the last feed-time.
				if (!start.Equals(DateTime.MinValue))
				{
					// The saved maximum never passes the time this run started. With a start time
					// of 12:00:00 and a row dated 12:00:05, 12:00:00 is saved, so the next delta
					// still covers that row's window.
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(currentFeedTime, start));
				}
				// Stores the time through the config parameter, so the next process start restores
				// it via OnSetValue and Initialize.
				UpdateLastFeedUtc(isDelta);

				loggerTimer.Counter = CountList;
			}
			loggerTimer.Stop();
		}

		/// <summary>
		/// Does the work of reading the feed for the monitors.
		/// </summary>
		protected override bool DoWorkReading()
		{
			var success = base.DoWorkReading();
			if (success)
			{
				// The division lookups are rebuilt only after a successful read, so a failed read
				// leaves the previous lookups in place.
				UpdateAlertEndpointsByDivision();
			}
			return success;
		}

		/// <summary>
		/// Returns the change date of the specified value for the benefit of 'DeltaFullFeederJob'.
		/// </summary>
		protected override DateTime GetChangeDate(FeederPushApiEndpoint value)
		{
			return value.ChangeDate;
		}

		/// <summary>
		/// Returns the monitor contents related to job key-value data.
		/// </summary>
		protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
		{
			var results = base.GetMonitorContentKeyValueRecords(format);
			// A connected instance without a dictionary never builds the division lookups, so
			// their counts would always be 0 and are omitted.
			if (UseConnection && !UseConnectionWithDictionary)
			{
				// Simply return the information provided by the super-class, because the dictionary containing these values is not in use.
				return results;
			}

			// Otherwise, add in the specific-information related to this job because the dictionary is in use.
			var htmlWriter = new HtmlWriter();
			htmlWriter.Append(results);
			htmlWriter.TableKeyValueRecord("Count-Alert-Endpoints-By-Division", CountAlertEndpointsByDivision);
			htmlWriter.TableKeyValueRecord("Count-Data-Endpoints-By-Division", CountDataEndpointsByDivision);

			return (htmlWriter.ToString());
		}

		/// <summary>
		/// Returns the query results based on the specified parameter(s).
		/// This can possibly overload another result set, for instance by-value to filter or add additional contents to it.
		/// </summary>
		protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederPushApiEndpoint> listItems, ref string extraTitleInfo)
		{
			int divisionId;
			string divisionIdValue;

			// The filter applies only when 'd' parses as a positive integer; otherwise the listing
			// passed in is left unchanged.
			if (parameters != null && parameters.TryGetValue("d", out divisionIdValue) &&
				int.TryParse(divisionIdValue, out divisionId) && 0 < divisionId)
			{
				// Parse the value to determine what results will be returned.
				listItems = FindAlertEndpointsByDivisionId(divisionId);

				// Add this division's pre-designated setup-endpoint to the alerts monitor result, so it can be verified.
				var endpoint = FindDataEndpointByDivisionId(divisionId);
				if (endpoint != null)
				{
					if (listItems == null)
					{
						listItems = new List<FeederPushApiEndpoint>(1) { endpoint };
					}
					else
					{
						listItems = new List<FeederPushApiEndpoint>(listItems) { endpoint };
					}
				}

				// Only update the title with the division-id information if some endpoint was found.
				if (listItems != null)
				{
					// The separator depends on the existing title. For example, an empty title
					// gives ":division=5", and "x" gives "x|division=5".
					extraTitleInfo = String.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}",
						extraTitleInfo, !String.IsNullOrEmpty(extraTitleInfo) ? "|" : ":", divisionId);
				}
			}
		}

		/// <summary>
		/// Returns the monitor item for the specified id.
		/// </summary>
		protected override object GetMonitorItem(long id)
		{
			// Monitor ids arrive as long and are narrowed to the int key of the dictionary.
			return this[(int)id];
		}

		/// <summary>
		/// Creates any additional monitor table-record for search-on-click.
		/// This overload adds the 'division-id' argument to an existing search-on-click.
		/// </summary>
		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			return MonitorParameter.CreateTableRecordForSearchOnClick("d", "Division-ID", MonitorParameter.DataType.Int);
		}

		#region -- Specific Methods --

		/// <summary>
		/// Returns the push-api-endpoint-by-division data, if supported and found, otherwise returns 'null'.
		/// </summary>
		public List<FeederPushApiEndpoint> FindAlertEndpointsByDivisionId(int divisionId)
		{
			List<FeederPushApiEndpoint> item = null;

			// Returns null when the lookups have not been built yet, or when the division has no
			// alert endpoint.
			DictionaryAlertEndpointsByDivision?.TryGetValue(divisionId, out item);

			return (item);
		}

		/// <summary>
		/// Returns the push-api-endpoint item in-use for the specified division-id, if found, or-else 'null' if not found or in-use.
		/// </summary>
		public FeederPushApiEndpoint FindDataEndpointByDivisionId(int divisionId)
		{
			FeederPushApiEndpoint item = null;

			// Returns null before the first successful read, or when the division has no data
			// endpoint.
			DictionaryDataEndpointsByDivision?.TryGetValue(divisionId, out item);

			return (item);
		}

		#endregion -- Specific Methods --

		#region -- Main Private Methods --

		/// <summary>
		/// Does the work of querying for the push-api-endpoint-related request-headers, associated with the push-api-endpoint data.
		/// </summary>
		private void DoQueryAssociatedRequestHeaders()
		{
			var loggerTimer = new LoggerTimer(Log);
			int objectId = 0;

			var count = _list.Count;

			var item = 0;
			FeederPushApiEndpoint endpoint;
			var context = GetHawkDataContext();
			// The query is built once but captures objectId by reference. Entity Framework reads
			// the captured value each time the query is enumerated, so setting objectId before
			// each foreach gives a separate query for that endpoint.
			var headersQuery = context.AssociatedRequestHeader
				.Where(c => c.ObjectTypeId == (int)AvailableObjectType.FeederPushApiEndpoint && c.ObjectId == objectId);
			while (item < count)
			{
				endpoint = _list[item++];
				// Inactive endpoints get no header query, so their header lists stay empty in the
				// feed.
				if (endpoint.IsActive)
				{
					// This must be assigned before headersQuery is enumerated, or the headers of
					// the previous endpoint would be returned.
					objectId = endpoint.Id;
					// Query for all the request-headers associated with this push-api-endpoint.
					foreach (var reader in headersQuery)
					{
						// AddRequestHeader returns false once the endpoint holds its maximum
						// number of headers. The remaining rows for this endpoint are not read,
						// and they are not counted.
						if (!endpoint.AddRequestHeader(new FeederAssociatedRequestHeaderFlyweight(reader)))
						{
							// This is because more than the data-max amount of request-headers already exists.
							// Continue to the next push-api-endpoint by breaking from this loop.
							break;
						}
						loggerTimer.Counter++;
					}
				}
			}

			// Finished with this query.
			loggerTimer.Stop();
		}

		/// <summary>
		/// Updates the last feed-times.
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
		/// Sets the max change-date.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			// The value is set both in memory for the next run of this process and in the
			// parameter so it persists across restarts.
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

		/// <summary>
		/// Update the endpoints by division-id.
		/// Also update the 'collection-by-division-id' of this object itself.
		/// </summary>
		public void UpdateAlertEndpointsByDivision()
		{
			// Each dictionary is built in full before its reference is assigned to the volatile
			// field. Readers on other threads therefore see either the old dictionary or the
			// complete new one, never a half-filled one. The current count is passed in only to
			// size the replacement.
			_dictionaryAlertEndpointsByDivision = GetUpdateEndpointsByDivision(AvailableApiPushTemplateType.Alert,
				CountAlertEndpointsByDivision);
			_dictionaryDataEndpointsByDivision = GetDataEndpointByDivision(CountDataEndpointsByDivision);
		}

		private Dictionary<int, List<FeederPushApiEndpoint>> GetUpdateEndpointsByDivision(AvailableApiPushTemplateType filter, int previousCount)
		{
			var currentCount = CountDictionary;
			// The capacity is at least 101, or twice the previous division count plus one when
			// that is larger. For example, 60 divisions last time gives 121, which avoids
			// rehashing as divisions grow.
			var endpointsByDivision = new Dictionary<int, List<FeederPushApiEndpoint>>(
				Math.Max(EndpointDictionarySizeDefault, 2 * previousCount + 1));

			if (0 < currentCount)
			{
				FeederPushApiEndpoint endpoint;
				List<FeederPushApiEndpoint> endpoints;
				var divisionId = 0;

				// The lock keeps the feed from changing _dictionary while it is enumerated;
				// without it the foreach could throw.
				lock (_lockDictionary)
				{
					foreach (var pair in _dictionary)
					{
						endpoint = pair.Value;
						divisionId = endpoint.DivisionId;
						if (endpoint.EndpointType == filter && endpoint.DoDivisionLevel)
						{
							if (!endpointsByDivision.TryGetValue(divisionId, out endpoints))
							{
								endpoints = new List<FeederPushApiEndpoint>();
								endpointsByDivision.Add(divisionId, endpoints);
							}

							// At most MaxEndpointsPerDivision (10) alert endpoints are kept per
							// division. Any further matches are dropped without notice, and which
							// ones survive depends on the enumeration order of _dictionary.
							if (endpoints.Count < MaxEndpointsPerDivision)
							{
								endpoints.Add(endpoint);
							}
						}
					}
				}
			}

			return (endpointsByDivision);
		}

		private Dictionary<int, FeederPushApiEndpoint> GetDataEndpointByDivision(int previousCount)
		{
			var currentCount = CountDictionary;
			var endpointsByDivision = new Dictionary<int, FeederPushApiEndpoint>(
				Math.Max(EndpointDictionarySizeDefault, 2 * previousCount + 1));

			if (0 < currentCount)
			{
				lock (_lockDictionary)
				{
					foreach (var pair in _dictionary)
					{
						var endpoint = pair.Value;
						var divisionId = endpoint.DivisionId;
						// Only the first matching data endpoint per division is kept; later ones
						// are skipped by the ContainsKey check. Which one is first depends on the
						// enumeration order of _dictionary.
						if (endpoint.DoDivisionLevel && endpoint.EndpointType == AvailableApiPushTemplateType.Data &&
							!endpointsByDivision.ContainsKey(divisionId))
						{
							endpointsByDivision.Add(divisionId, endpoint);
						}
					}
				}
			}

			return (endpointsByDivision);
		}

		#endregion -- Main Private Methods --
	}
}
