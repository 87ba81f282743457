/*
 * Builds the notification-group feed. A single job instance reads NotificationGroup rows through
 * an EF data context, wraps each one in a FeederNotificationGroup, and fills each wrapper with its
 * contact groups, contacts, emails and push-API endpoint ids from four association tables.
 * AddParameters must run before Initialize: the parameter setters write static fields, and
 * Initialize copies those fields into the base-class run settings. The update helpers also index
 * the stored container. After a successful delta or full query, the newest change date and the
 * feed time are written back to the parameters, so a later run resumes from them. A successful
 * write sends the output file to partition updater services.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Items are keyed by int group id. The base class drives the delta/full scheduling and calls
	/// back into DoWorkWritingQuery to fill the list.
	/// </summary>
	public class FeederNotificationGroupJob : DictionaryDeltaFullFeederJob<int, FeederNotificationGroup>
	{
		#region Private members

		public const string ClassName = "FeederNotificationGroupJob";
		private const string FeederJobType = "NotificationGroup";
		/// <summary>
		/// Its .gz extension matches IsCompressed being set in the constructor.
		/// </summary>
		private const string FeederFileName = "feeder_notification_group.dat.gz";

		/// <summary>
		/// Each parameter name embeds FeederJobType. For example, this one resolves to
		/// "LastDeltaFeedNotificationGroupUtc".
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = string.Format(
			CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
			FeederJobType);
		private static readonly string ParameterLastFullFeedUtc = string.Format(
			CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastFullFeedUtcDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
			FeederJobType);
		private static readonly string ParameterMaxCachedMetrics = string.Format(
			CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
		private static readonly string ParameterMaxCachedMetricsDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(
			CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, " +
			"which is used for delta-feeds to resume from the last time processing occurred.",
			FeederJobType);
		private static readonly string ParameterRunFreqSecDelta = string.Format(
			CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
		private static readonly string ParameterRunFreqSecRead = string.Format(
			CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecReadDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);
		private static readonly string ParameterRunFreqSecFull = string.Format(
			CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecFullDescription = string.Format(
			CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		/// <summary>
		/// These statics hold configured values between parameter registration and Initialize.
		/// Until a parameter's setter fires, they keep the limit defaults.
		/// </summary>
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
		private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimitsHighPriority.DefaultInt;
		private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;
		private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// Kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write new values back. It
		/// stays null until AddParameters runs.
		/// </summary>
		private static ConfigParameterContainer _parameters;
		private static FeederNotificationGroupJob _instance;
		private static object _lockNotificationGroup = new object();

		private FeederMachineJob _feederMachineJob;

		// below units are utc
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic; // this is per-table


		/// <summary>
		/// Only Init calls this, which keeps the instance a singleton.
		/// </summary>
		protected FeederNotificationGroupJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			IsCompressed = true;
		}
		#endregion

		#region Public properties

		public static FeederNotificationGroupJob Instance
		{
			get { return _instance; }
		}

		public override string MonitorName
		{
			get { return "notification-group"; }
		}

		public override string MonitorDescription
		{
			get
			{
				return string.Format(CultureInfo.InvariantCulture,
					"Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', " +
					"provided that the process is not a feeder process.\n" +
					"Alternatively, you can also search by name via the case-insensitive, regular-expression parameter " +
					"'name', provided the class type possesses an 'IName' interface.\n" + 
					"Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: " +
					"json, csv, binary, binarygzip",
					FeederJobType);
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Host processes register only the read frequency. Non-host processes register the delta
		/// and full frequencies and the three persisted UTC timestamps. Both register the metrics
		/// cache size.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			_parameters = parameters;

			ConfigParameter p;
			if (!isHost)
			{
				p = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
					RunFreqSecDeltaLimits);
				p.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt; };
				parameters.Add(p);

				p = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
					RunFreqSecFullLimits);
				p.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt; };
				parameters.Add(p);

				p = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
					DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
				p.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(p);

				p = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
					DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
				p.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(p);

				p = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
					DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
				p.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(p);
			}
			else
			{
				// Unlike the other entries, the setter callback here is passed to the constructor
				// instead of being attached to OnSetValue.
				parameters.Add(new IntConfigParameter(ParameterRunFreqSecRead,
					ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority,
					x => _runFreqSecReadStatic = x));
			}

			// Registered for both host and non-host processes.
			p = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
				MaxCachedMetricLimits);
			p.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt; };
			parameters.Add(p);
		}

		/// <summary>
		/// Uses false for useConnectionWithDictionary.
		/// </summary>
		public static FeederNotificationGroupJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		}

		// this method can only be called by one thread
		public static FeederNotificationGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			// A second call throws SingletonAlreadyInitializedException instead of returning the
			// existing instance. Registering with MonitorQuerySingleton exposes the job under
			// MonitorName.
			lock (_lockNotificationGroup)
			{
				if (_instance == null)
				{
					_instance = new FeederNotificationGroupJob(useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}
		#endregion

		#region Protected and Private methods

		// this method can only be called by one thread
		protected override void Initialize()
		{
			// Copies the static config values into the instance before base.Initialize runs. Jobs
			// with a connection get the delta and full settings; jobs without one get only the
			// read frequency.
			MaxCachedMetrics = _maxCachedMetricsStatic;
			if (UseConnection)
			{
				// The validated values are stored back into the statics so both copies agree.
				_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}
			else
			{
				RunFrequencySec = _runFreqSecReadStatic;
			}

			// FeederMachineJob.Instance is read here. The value may be null, which is why
			// DoWorkWriting checks for null before sending.
			_feederMachineJob = FeederMachineJob.Instance;

			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(4);
		}

		protected override bool DoWorkWriting()
		{
			// If validation fails, the job returns false without querying or sending anything.
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{
				return false;
			}

			// this will eventually call DoWorkWritingQuery method
            bool ret = base.DoWorkWriting();
			// The file is sent only when the base write succeeds.
			if (ret && _feederMachineJob != null)
			{
				// after a full or delta feed succeeds, only the partition updater services need the data sent
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, 
					FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
			}

			return ret;
		}

		// this method can only be called by one thread
		protected override void DoWorkWritingQuery()
		{
			// A delta run reads only rows changed within a window. Suppose MaxChangeDatePrevUtc is
			// 10:00:00, DeltaFeedBackwardsBufferSec is 30, the timer started at 10:05:00 and
			// DeltaFeedFutureBufferSec is 5. The window is then [09:59:30, 10:05:05). A full run
			// reads every row.
			var isDelta = CurrentIsDelta;
			var t = new LoggerTimer(Log, @"(" + (isDelta ? "delta" : "full") + ")");
			var connection = Connection;
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(connection);
			var hawkDataContextQueryable = hawkDataContext.NotificationGroup;
			FeederNotificationGroup item;

			var utcQueryEnd = t.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
			// Tracks the newest ChangeDate among the queried rows. It stays MinValue when no rows
			// come back.
			var maxChangeTime = DateTime.MinValue;
			var maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
			var databaseUtcNowMininum = DateTime.MinValue;
			List<long> mostRecentDeletedIds = null;
			
			// Set only by changed rows in a delta run. Deleted ids added later do not set it.
			var found = false;

			var queryable = isDelta
				? hawkDataContextQueryable.Where(
					c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd)
				: hawkDataContextQueryable.Select(c => c);
			foreach (var contract in queryable)
			{
				if (isDelta)
				{
					found = true;
				}

				item = new FeederNotificationGroup(contract);
				Add(item);
				// DateTime comparison, so the row with the latest change in this batch sets the
				// resume point.
				if (item.ChangeDate > maxChangeTime) maxChangeTime = item.ChangeDate;
			}

			if (isDelta)
			{
				// Deleted ids are fetched for the same window as the changed rows.
				// databaseUtcNowMininum is passed by ref, but its result is not read afterwards in
				// this method.
				mostRecentDeletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer,
					utcQueryEnd, AvailableObjectType.NotificationGroup, connection, Log, ref databaseUtcNowMininum);
				if (mostRecentDeletedIds != null)
				{
					foreach (var id in mostRecentDeletedIds)
					{
						// it's considered "deleted" if it has no logic	
						item = new FeederNotificationGroup((int) id);
						// The long id is cast to int to match the dictionary key type.
						Add(item);
					}
				}
			}

			var countList = CountList;
			// && binds tighter than ||, so this reads (countList > 0 && full) || found. A full run
			// needs a non-empty list. A delta run needs at least one changed row, so a delta with
			// only deletions skips association loading and leaves the timestamps unchanged.
			if (0 < countList && !isDelta || found)
			{
				if (AssociatedObjectsOptimizedQueryEnabled)
				{
					// note: we do FeedItem processing here because it is used in the joins below
					countList = ProcessList(countList, isDelta);
				}

				if (0 < countList)
				{
					if (AssociatedObjectsOptimizedQueryEnabled)
					{
						// The optimized path loads all four association tables against one
						// dictionary of active groups. The other path issues one query per active
						// group per table.
						DoOptimizedQueryNotificationGroupAssociatedObjects(FeederUtilityEF.GetHawkDataContextEF(Connection, 60));
					}
					else
					{
						DoQueryNotificationGroupContactGroups();
						DoQueryNotificationGroupContacts();
						DoQueryNotificationGroupEmails();
						DoQueryNotificationGroupEndpoints();
					}
				}

				// Taking the minimum keeps rows that fall inside the future buffer from moving the
				// resume point past the run start. For example, a start of 10:05:00 and a newest
				// change of 10:05:03 store 10:05:00.
				if (!maxChangeTime.Equals(DateTime.MinValue))
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(t.UtcStartTime, maxChangeTime));
				UpdateLastFeedUtc(isDelta);
				
				// Reports the item count, not the number of associations added.
				t.Counter = countList;
			}

			t.Stop();
		}

		/// <summary>
		/// Supplies the base class with each item's change date.
		/// </summary>
		protected override DateTime GetChangeDate(FeederNotificationGroup value)
		{
			return value.ChangeDate;
		}

		protected override object GetMonitorItem(long id)
		{
			// id is the list index
			return this[(int) id];
		}

		#region Associated objects query methods

		/// <summary>
		/// Only active groups go into the dictionary, so association rows for inactive groups are
		/// dropped. ToDictionary throws ArgumentException if two active items share an Id.
		/// </summary>
		private void DoOptimizedQueryNotificationGroupAssociatedObjects(IHawkDataContext hawkDataContext)
		{
			// Returns early when the list is null or empty.
			var countList = _list?.Count ?? 0;
			if (countList == 0)
				return;

			var dictionaryNotificationGroups = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);
			// One timer is shared by all four queries, and each query starts and stops it around
			// its own loop.
			var t = new LoggerTimer(Log);

			DoQueryNotificationGroupContactGroups(hawkDataContext, dictionaryNotificationGroups, t);
			DoQueryNotificationGroupContacts(hawkDataContext, dictionaryNotificationGroups, t);
			DoQueryNotificationGroupEmails(hawkDataContext, dictionaryNotificationGroups, t);
			DoQueryNotificationGroupEndpoints(hawkDataContext, dictionaryNotificationGroups, t);
		}

		private static void DoQueryNotificationGroupContactGroups(IHawkDataContext hawkDataContext,
			Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
		{
			var queryable = hawkDataContext.NotificationGroupContactGroup.Select(c => c);

			// when we have a lot of source data; we can fetch the associated data querying all rows.
			// it's in-memory; then we correlate our source-data on the client side
			if (dictionaryNotificationGroups.Count <= MaxItemsForFullScan)
			{
				queryable =
					queryable.Where(filter => dictionaryNotificationGroups.Keys.Contains(filter.NotificationGroupId));
			}

			t.Start();
			foreach (var assoc in queryable)
			{
					// The counter rises only when the group is in the dictionary and the add call
					// returns true.
					if (dictionaryNotificationGroups.TryGetValue(assoc.NotificationGroupId, out var notificationGroup)
						&& notificationGroup.AddContactGroupId(assoc.ContactGroupId))
					{
						t.Counter++;
					}

			}
			t.Stop();
		}

		private static void DoQueryNotificationGroupContacts(IHawkDataContext hawkDataContext,
			Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
		{
			var queryable = hawkDataContext.NotificationGroupContact.Select(c => c);

			// when we have a lot of source data; we can fetch the associated data querying all rows.
			// it's in-memory; then we correlate our source-data on the client side
			if (dictionaryNotificationGroups.Count <= MaxItemsForFullScan)
			{
				queryable =
					queryable.Where(filter => dictionaryNotificationGroups.Keys.Contains(filter.NotificationGroupId));
			}

			t.Start();
			foreach (var assoc in queryable)
			{
					if (dictionaryNotificationGroups.TryGetValue(assoc.NotificationGroupId, out var notificationGroup)
						&& notificationGroup.AddContactId(assoc.ContactId))
					{
						t.Counter++;
					}

			}
			t.Stop();
		}

		private static void DoQueryNotificationGroupEmails(IHawkDataContext hawkDataContext,
			Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
		{
			var queryable = hawkDataContext.NotificationGroupEmail.Select(c => c);

			// when we have a lot of source data; we can fetch the associated data querying all rows.
			// it's in-memory; then we correlate our source-data on the client side
			if (dictionaryNotificationGroups.Count <= MaxItemsForFullScan)
			{
				queryable =
					queryable.Where(filter => dictionaryNotificationGroups.Keys.Contains(filter.NotificationGroupId));
			}

			t.Start();
			foreach (var assoc in queryable)
			{
					if (dictionaryNotificationGroups.TryGetValue(assoc.NotificationGroupId, out var notificationGroup)
						&& notificationGroup.AddEmail(assoc.Email))
					{
						t.Counter++;
					}

			}
			t.Stop();
		}

		private static void DoQueryNotificationGroupEndpoints(IHawkDataContext hawkDataContext,
			Dictionary<int, FeederNotificationGroup> dictionaryNotificationGroups, LoggerTimer t)
		{
			// Endpoint associations are shared across object types, so rows are restricted to the
			// notification-group type first. ObjectId is then cast to int to match the dictionary
			// key.
			var queryable = hawkDataContext.PushApiEndpointAssociation.Where(c =>
				c.ObjectTypeId == (int) AvailableObjectType.NotificationGroup);

			// when we have a lot of source data; we can fetch the associated data querying all rows.
			// it's in-memory; then we correlate our source-data on the client side
			if (dictionaryNotificationGroups.Count <= MaxItemsForFullScan)
			{
				queryable = queryable.Where(filter => dictionaryNotificationGroups.Keys.Contains((int) filter.ObjectId));
			}

			t.Start();
			foreach (var assoc in queryable)
			{
					if (dictionaryNotificationGroups.TryGetValue((int) assoc.ObjectId, out var notificationGroup)
						&& notificationGroup.AddPushApiEndpointId(assoc.PushApiEndpointId))
					{
						t.Counter++;
					}

			}
			t.Stop();
		}

		/// <summary>
		/// The query is built once and captures the local notificationGroupId. Each foreach
		/// re-executes it with the current value, which yields one query per active group. The
		/// initial 0 is never queried, because the id is assigned before each enumeration.
		/// </summary>
		private void DoQueryNotificationGroupContactGroups()
		{
			var t = new LoggerTimer(Log);
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var hawkDataContextQueryable = hawkDataContext.NotificationGroupContactGroup;
			var notificationGroupId = 0;
			// The count is taken once at the start, so the loop covers exactly the items present
			// when it began.
			var countList = _list.Count;
			var index = 0;
			FeederNotificationGroup notificationGroup;
			var queryable = hawkDataContextQueryable.Where(c => c.NotificationGroupId == notificationGroupId);

			while (index < countList)
			{
				notificationGroup = _list[index++];
				if (!notificationGroup.IsActive)
				{
					continue;
				}

				notificationGroupId = notificationGroup.Id;
				foreach (var assoc in queryable)
				{

					// When AddContactGroupId returns false, the remaining rows for this group are
					// not read.
					if (notificationGroup.AddContactGroupId(assoc.ContactGroupId))
						t.Counter++;
					else
					{
						break;
					}
				}
			}

			t.Stop();
		}

		/// <summary>
		/// Follows the same one-query-per-active-group pattern as
		/// DoQueryNotificationGroupContactGroups, for contact ids.
		/// </summary>
		private void DoQueryNotificationGroupContacts()
		{
			var t = new LoggerTimer(Log);
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var hawkDataContextQueryable = hawkDataContext.NotificationGroupContact;
			var notificationGroupId = 0;
			var countList = _list.Count;
			var index = 0;
			FeederNotificationGroup notificationGroup;
			var queryable = hawkDataContextQueryable.Where(c => c.NotificationGroupId == notificationGroupId);

			while (index < countList)
			{
				notificationGroup = _list[index++];
				if (!notificationGroup.IsActive)
				{
					continue;
				}

				notificationGroupId = notificationGroup.Id;
				foreach (var assoc in queryable)
				{

					if (notificationGroup.AddContactId(assoc.ContactId))
						t.Counter++;
					else
					{
						break;
					}
				}
			}

			t.Stop();
		}

		/// <summary>
		/// Follows the same one-query-per-active-group pattern, for email addresses.
		/// </summary>
		private void DoQueryNotificationGroupEmails()
		{
			var t = new LoggerTimer(Log);
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var hawkDataContextQueryable = hawkDataContext.NotificationGroupEmail;
			var notificationGroupId = 0;
			var countList = _list.Count;
			var index = 0;
			FeederNotificationGroup notificationGroup;
			var queryable = hawkDataContextQueryable.Where(c => c.NotificationGroupId == notificationGroupId);

			while (index < countList)
			{
				notificationGroup = _list[index++];
				if (!notificationGroup.IsActive)
				{
					continue;
				}

				notificationGroupId = notificationGroup.Id;
				foreach (var assoc in queryable)
				{

					if (notificationGroup.AddEmail(assoc.Email))
						t.Counter++;
					else
					{
						break;
					}
				}
			}

			t.Stop();
		}

		/// <summary>
		/// Follows the same one-query-per-active-group pattern, for push-API endpoints. The
		/// captured id is matched together with the notification-group object type.
		/// </summary>
		private void DoQueryNotificationGroupEndpoints()
		{
			var t = new LoggerTimer(Log);
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var hawkDataContextQueryable = hawkDataContext.PushApiEndpointAssociation;
			var notificationGroupId = 0;
			var countList = _list.Count;
			var index = 0;
			FeederNotificationGroup notificationGroup;
			var queryable = hawkDataContextQueryable.Where(c =>
				c.ObjectId == notificationGroupId && c.ObjectTypeId == (int) AvailableObjectType.NotificationGroup);

			while (index < countList)
			{
				notificationGroup = _list[index++];
				if (!notificationGroup.IsActive)
				{
					continue;
				}

				notificationGroupId = notificationGroup.Id;
				foreach (var assoc in queryable)
				{

					if (notificationGroup.AddPushApiEndpointId(assoc.PushApiEndpointId))
						t.Counter++;
					else
					{
						break;
					}
				}
			}

			t.Stop();
		}
		#endregion

		// this method can only be called by one thread
		private void UpdateLastFeedUtc(bool isDelta)
		{
			// Stores CurrentFeedTimeUtc under the delta or full parameter, depending on which run
			// just finished.
			if (isDelta)
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}

		// this method can only be called by one thread
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			// Updates the in-memory resume point for the next delta run in this process, and the
			// parameter copy as well.
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}
		#endregion
	}
}
