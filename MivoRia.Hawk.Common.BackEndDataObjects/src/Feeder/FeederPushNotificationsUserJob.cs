using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Class that manages the generation of data for the 'feeder_push_notifications_user.dat.gz' output-file.
	/// </summary>
	public class FeederPushNotificationsUserJob : DictionaryDeltaFullFeederJob<int, FeederPushNotificationsUser>
	{
		#region Constants

		/// <summary>
		/// The class-name that the object is associated with.
		/// </summary>
		public new const string ClassName = "FeederPushNotificationsUserJob";

		/// <summary>
		/// The feeder job-type.
		/// </summary>
		private const string FeederJobType = "PushNotificationsUser";

		/// <summary>
		/// The 'max-#-days-old' parameter.
		/// </summary>
		const string ParameterMaxDaysOldAlertNotificationsUnacknowledged =
			FeederJobType + ".MaxDaysOldAlertNotifiationsUnacknowledged";

		/// <summary>
		/// The description of the 'max-#-days-old' parameter.
		/// </summary>
		const string ParameterMaxDaysOldAlertNotificationsUnacknowledgedDescription =
			"Specifies the maximum #-of-days old to query for the the count (per user) of records in the " +
			"MOBILE_USER_ALERT_NOTIFICATION table that haven't been acknowledged.\r\n" +
			"This is used for assigning the 'Badge' number in the given user's mobile-application.";

		/// <summary>
		/// The output-file name.
		/// </summary>
		const string FeederFileName = "feeder_push_notifications_user.dat.gz";

		#endregion

		#region Parameter names & limits

		private static readonly string ParameterLastDeltaFeedUtc =
			String.Format (CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

		private static readonly string ParameterLastDeltaFeedUtcDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

		private static readonly string ParameterLastFullFeedUtc =
			String.Format (CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

		private static readonly string ParameterLastFullFeedUtcDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

		private static readonly string ParameterMaxCachedMetrics =
			String.Format (CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

		private static readonly string ParameterMaxCachedMetricsDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

		private static readonly string ParameterMaxChangeDatePrevUtc =
			String.Format (CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

		private static readonly string ParameterMaxChangeDatePrevUtcDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, " +
				"which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

		private static readonly string ParameterRunFreqSecDelta =
			String.Format (CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

		private static readonly string ParameterRunFreqSecDeltaDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecDeltaLimits =
			new ConfigParameterIntegerLimits (90, 60, 900);

		private static readonly string ParameterRunFreqSecFull =
			String.Format (CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

		private static readonly string ParameterRunFreqSecFullDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		private static readonly string ParameterRunFreqSecRead =
			String.Format (CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);

		private static readonly string ParameterRunFreqSecReadDescription =
			String.Format (CultureInfo.InvariantCulture,
				"Specifies the frequency for running the read feed for the {0}.", FeederJobType);

		private static readonly ConfigParameterIntegerLimits ParameterMaxDaysOldAlertNotificationsUnacknowledgedLimits =
			new ConfigParameterIntegerLimits (7, 1, 30);

		#endregion

		/// <summary>
		/// Add-on parameters, static version.
		/// </summary>
		private static ConfigParameterContainer _parameters;

		/// <summary>
		/// 'DateTime.UtcNow' time of last start of delta-feed - Static copy.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;

		/// <summary>
		/// 'DateTime.UtcNow' time of last start of full-feed - Static copy.
		/// </summary>
		private static DateTime _lastFullFeedUtcStatic;

		/// <summary>
		/// Max change-date, previous query, of data returned by delta-query - Static copy.
		/// </summary>
		private static DateTime _maxChangeDatePrevUtcStatic;

		/// <summary>
		/// Feeder-job singleton.
		/// </summary>
		private static FeederPushNotificationsUserJob _instance;

		/// <summary>
		/// Machine-job used for sending the output-file to the servers.
		/// </summary>
		private FeederMachineJob _feederMachineJob;

		/// <summary>
		/// Max-#-of-cached metrics - Static copy.
		/// </summary>
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

		/// <summary>
		/// Max-#-of-days old to query for unacknowledged alert-notifications.
		/// </summary>
		private static int _maxDaysOldAlertNotificationsUnacknowledged =
			ParameterMaxDaysOldAlertNotificationsUnacknowledgedLimits.DefaultInt;

		/// <summary>
		/// Delta run-frequency (seconds) - Static copy.
		/// </summary>
		private static int _runFreqSecDeltaStatic = ParameterRunFreqSecDeltaLimits.DefaultInt;

		/// <summary>
		/// Full run-frequency (seconds) - Static copy.
		/// </summary>
		private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// Read run-frequency (seconds) - Static copy.
		/// </summary>
		private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;

		/// <summary>
		/// Object to lock onto for thread safety.
		/// </summary>
		static Object _lockAlertGroup = new Object();

		/// <summary>
		/// Singleton access to feeder-job class.
		/// </summary>
		/// <seealso cref="Init(bool, bool)"/>
		public static FeederPushNotificationsUserJob Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Monitor object description.
		/// </summary>
		public override string MonitorDescription
		{
			get
			{
				return String.Format (CultureInfo.InvariantCulture,
					"Displays either the {0} totals or a specific {0}'s detailed information " +
					" via the parameter 'id', provided that the process is not a feeder process.\n" +
					"Alternatively, you can also search by name via the case-insensitive, " +
					"regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
					"Use the format parameter 'fmt' to return the matched results in another format besides HTML, " +
					"such as: json, csv, binary, binarygzip",
					FeederJobType);
			}
		}

		/// <summary>
		/// Monitor-name referenced in cpm.exe and external applications.
		/// </summary>
		public override string MonitorName
		{
			get { return "push-notifications-user"; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="useConnection">If 'true', use a server connection, otherwise read from the existing output-file.</param>
		/// <param name="useConnectionWithDictionary">If 'true', use a server connection and initialize the dictionary, otherwise read from the existing output-file.</param>
		/// <seealso cref="FeederJob.FactoryCreateFeederChangeDateFull"/>
		/// <seealso cref="FeederJob.FactoryCreateFeederChangeDateOnly"/>
		protected FeederPushNotificationsUserJob (bool useConnection, bool useConnectionWithDictionary)
			: base (useConnection, useConnectionWithDictionary, FeederFileName)
		{
			// Since we're creating our own output-files, enable compression.

			IsCompressed = true;
		}

		/// <summary>
		/// Adds parameters to the specified container.
		/// </summary>
		/// <param name="parameters">Parameter container instance.</param>
		/// <param name="isHost">If 'true', include parameters for the host-side process, otherwise
		/// for the initialization (i.e., Snapshot/Paralyzer).</param>
		public static void AddParameters (ConfigParameterContainer parameters, bool isHost = true)
		{
			// The container is kept so that later runs can write their timestamps and watermark
			// back into it.
			_parameters = parameters;

			ConfigParameter parameter;

			// Add common host-side-only parameters.

			if (!isHost)
			{
				parameter = new ConfigParameter (ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
					ParameterRunFreqSecDeltaLimits);
				// Each handler copies the new value into a static field. Initialize reads those
				// fields, so values set after Initialize don't reach the running instance through
				// these handlers.
				parameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
				parameters.Add (parameter);

				parameter = new ConfigParameter (ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
					RunFreqSecFullLimits);
				parameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
				parameters.Add (parameter);

				parameter = new ConfigParameter (ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
					DateTime.MinValue);
				parameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				parameters.Add (parameter);

				parameter = new ConfigParameter (ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue);
				parameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				parameters.Add (parameter);

				parameter = new ConfigParameter (ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
					DateTime.MinValue);
				parameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				parameters.Add (parameter);

				parameter = new ConfigParameter (ParameterMaxDaysOldAlertNotificationsUnacknowledged,
					ParameterMaxDaysOldAlertNotificationsUnacknowledgedDescription,
					ParameterMaxDaysOldAlertNotificationsUnacknowledgedLimits);
				parameter.OnSetValue += (sender, e) => _maxDaysOldAlertNotificationsUnacknowledged = ((ConfigParameter)sender).ValueInt;
				parameters.Add (parameter);
			}
			else	// is Feeder
			{
				parameter = new ConfigParameter (ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription,
					RunFreqSecReadLimitsHighPriority);
				parameter.OnSetValue += (sender, e) => _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt;
				parameters.Add (parameter);
			}

			// Add common host & Paralyzer parameters.

			parameter = new ConfigParameter (ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
				FeederJob.MaxCachedMetricLimits);
			parameter.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
			parameters.Add (parameter);
		}

		/// <summary>
		/// Initializes singleton.
		/// </summary>
		/// <param name="useConnection">If 'true', use a server connection, otherwise read from the existing output-file.</param>
		public static FeederPushNotificationsUserJob Init (bool useConnection)
		{
			return Init (useConnection, false);
		}

		/// <summary>
		/// Initializes singleton.
		/// </summary>
		/// <param name="useConnection">If 'true', use a server connection, otherwise read from the existing output-file.</param>
		/// <param name="useConnectionWithDictionary">If 'true', use a server connection and initialize the dictionary, otherwise read from the existing output-file.</param>
		public static FeederPushNotificationsUserJob Init (bool useConnection, bool useConnectionWithDictionary)
		{
			// Creation and registration with the monitor happen under one lock, so only one
			// instance is ever built.
			lock (_lockAlertGroup)
			{
				if (_instance == null)
				{
					_instance = new FeederPushNotificationsUserJob (useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add (_instance);
				}
				else
				{
					// A second Init call always throws rather than replacing the singleton.
					throw new SingletonAlreadyInitializedException (ClassName);
				}
			}

			return _instance;
		}

		/// <summary>
		/// Initialize based upon either a server-connection or an existing flat-file.
		/// </summary>
		protected override void Initialize ()
		{
			MaxCachedMetrics = _maxCachedMetricsStatic;

			if (UseConnection)
			{
				// The stored timestamps are validated before they are copied to the instance, so
				// the first delta starts from a value that ChangeDateLimits accepts.
				_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate (_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = ChangeDateLimits.Validate (_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate (_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}
			else
			{
				// Without a connection, the job only reads the existing output-file, on its own
				// frequency.
				RunFrequencySec = _runFreqSecReadStatic;
			}

			_feederMachineJob = FeederMachineJob.Instance;

			// The base initialization runs last, after the frequencies and timestamps above have
			// been assigned.
			base.Initialize ();
		}

		/// <summary>
		/// Creates our header.
		/// </summary>
		/// <returns><see cref="IBinaryReaderWriter"/>.</returns>
		protected override IBinaryReaderWriter CreateHeader ()
		{
			// The header carries version 1. Readers of the output-file depend on this value.
			return new DeltaFullFeederFileHeader (1);
		}

		/// <summary>
		/// Executes processing for the writer, which writes the output-file.
		/// </summary>
		protected override bool DoWorkWriting ()
		{
			// The job stops without writing when the machine-job fails validation.
			if (!MachineJobUtility.ValidateFeederJob (this, _feederMachineJob))
				return false;

			var isSuccess = base.DoWorkWriting();

			// The file is sent to the partition updater services only after a successful write. A
			// failed write leaves the servers with their previous file.
			if (isSuccess && _feederMachineJob != null)
			{
				_feederMachineJob.SendFileToServers (DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
			}

			return isSuccess;
		}

		/// <summary>
		/// Does the 'write' portion of the work.
		/// </summary>
		protected override void DoWorkWritingQuery ()
		{
			var isDelta = CurrentIsDelta;
			var timer = new LoggerTimer (Log, "(" + (isDelta ? "delta" : "full") + ")");
			// The main query uses a 300-second command timeout, and the badge query below uses 150
			// seconds.
			var hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF (Connection, 300);
			var pushNotificationsUserList = hawkDataContextEF.PushNotificationsUser;
			var userAccessList = hawkDataContextEF.UserAccess;
			var utcQueryStart = timer.UtcStartTime;
			// The upper bound lies DeltaFeedFutureBufferSec after the run start, so rows stamped
			// slightly ahead of this clock are still included.
			var utcQueryEnd = utcQueryStart.AddSeconds ((double)DeltaFeedFutureBufferSec);
			// The next delta starts DeltaFeedBackwardsBufferSec before the previous watermark, so
			// rows whose change-date was written slightly late are read again rather than missed.
			// With a 30-second buffer and a watermark of 10:00:00, the delta reads from 09:59:30.
			var maxChangeDatePrevUtcPlusBuffer =
				MaxChangeDatePrevUtc.AddSeconds ((double)-DeltaFeedBackwardsBufferSec);

			FeederPushNotificationsUser value = null;
			var maxChangeDate = DateTime.MinValue;
			var lastUserAccessId = 0;
			IQueryable<FeederPushNotificationsUser.DeviceDataFull> queryItems;

			if (isDelta)
			{
				queryItems =
					from pnu in pushNotificationsUserList
					join ua in userAccessList on pnu.UserId equals ua.Id
					where pnu.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
						  pnu.ChangeDate < utcQueryEnd
					orderby pnu.UserId
					select new FeederPushNotificationsUser.DeviceDataFull ()
					{
						UserId = pnu.UserId,
						Email = ua.Email,
						IsActive = pnu.StatusTypeId == 0,
						IsActiveUser = ua.StatusTypeId == 0,
						Token = pnu.DeviceToken,
						RegistrationDate = pnu.RegistrationDate,
						ChangeDate = pnu.ChangeDate,
						OSType = (AvailableOperatingSystemType)pnu.OperatingSystemTypeId
					};
			}
			else
			{
				queryItems =
					from pnu in pushNotificationsUserList
					join ua in userAccessList on pnu.UserId equals ua.Id
					where pnu.StatusTypeId == 0 &&
						  ua.StatusTypeId == 0
					orderby pnu.UserId
					select new FeederPushNotificationsUser.DeviceDataFull ()
					{
						UserId = pnu.UserId,
						Email = ua.Email,
						IsActive = true,
						IsActiveUser = true,
						Token = pnu.DeviceToken,
						RegistrationDate = pnu.RegistrationDate,
						ChangeDate = pnu.ChangeDate,
						OSType = (AvailableOperatingSystemType)pnu.OperatingSystemTypeId
					};
			}

			var changedItems = false;

			foreach (var item in queryItems)
			{
				if (isDelta)
				{
					// Only a delta run tracks whether rows arrived; a full run ignores this flag.
					changedItems = true;
				}

				var userId = item.UserId;

				// Rows of one user are grouped into a single value only because the query orders
				// by UserId. Without that ordering, a user's rows could be split over several
				// values.
				if (userId != lastUserAccessId)
				{
					lastUserAccessId = userId;

					value = new FeederPushNotificationsUser (userId, item.Email, item.IsActiveUser);
					Add (value);
				}

				// Every row, including the one that created the value, is added as a device of the
				// current user.
				value.Add (item);

				if (item.ChangeDate > maxChangeDate)
					maxChangeDate = item.ChangeDate;
			}

			// A delta run that returned no rows changes nothing: no badge query and no timestamp
			// update. A full run with at least one item always updates the timestamps.
			if ((0 < CountList) && ((!isDelta) || (changedItems)))
			{
				// If no row was read, the stored watermark is left as it was.
				if (!maxChangeDate.Equals (DateTime.MinValue))
				{
					// The new watermark is the smaller of the query start and the newest
					// change-date read. A row dated in the future, which the forward buffer lets
					// in, therefore can't push the watermark past the time of this run.
					UpdateMaxChangeDatePrevUtc (DateTimeUtility.Min (utcQueryStart, maxChangeDate));
				}

				DoQueryMobileUserAlertNotifications ();
				UpdateLastFeedUtc (isDelta);

				timer.Counter = CountList;
			}

			timer.Stop ();
		}

		/// <summary>
		/// Gets the change-date utc for the specified value.
		/// </summary>
		/// <param name="value">Value stored in the output-file, which has the same type as the output-file's dictionary key name.</param>
		/// <returns><see cref="DateTime.MinValue"/> if not applicable.</returns>
		protected override DateTime GetChangeDate (FeederPushNotificationsUser value)
		{
			DateTime changeDate = DateTime.MinValue;
			var list = value.ListDeviceData;
			var count = value.CountDeviceData;

			for (int i = 0; i < count; i++)
			{
				// The result is the newest change-date over all of the user's devices. It stays
				// MinValue when the user has no devices.
				changeDate = DateTimeUtility.Max (changeDate, list [i].ChangeDate);
			}

			return changeDate;
		}

		/// <summary>
		/// Returns a monitor instance that is applicable to the given ID.
		/// </summary>
		/// <param name="id">Unique identifier as a non-negative integer (0-based).</param>
		/// <returns>Instance that is associated with the ID, <see cref="Nullable"/> if not applicable.</returns>
		protected override Object GetMonitorItem (long id)
		{
			// The monitor id is narrowed to the int dictionary key.
			return this [(int)id];
		}

		/// <summary>
		/// Prepares a delta item before the output-file is finalized: if the dictionary holds an original item for
		/// the same user, the delta item's device-data is updated from it, otherwise its inactive devices are removed.
		/// </summary>
		/// <param name="item">The new delta item to check against the original dictionary item.</param>
		protected override void PreFinalizeDictionaryDeltaItem (FeederPushNotificationsUser item)
		{
			FeederPushNotificationsUser original = null;
			var dictionaryKey = item.UserId;

			lock (_lockDictionary)
			{
				// A null dictionary counts as having no original item for this user.
				if (_dictionary?.TryGetValue (dictionaryKey, out original) ?? false)
				{
					// Once an original exists, the delta item is updated from it instead of having
					// its inactive devices removed here.
					item.UpdateDeviceDataViaDelta (original);
					return;
				}

				// No original item exists for the user, so remove the devices that aren't active.

				item.RemoveInactiveDevices ();
			}
		}

		/// <summary>
		/// Do any pre-processing on the dictionary-full items just before we finalize the output-file.
		/// </summary>
		/// <param name="dictionaryFull">Dictionary-full to check &amp; update.</param>
		protected override void PreFinalizeDictionaryFull (IDictionary<int, FeederPushNotificationsUser> dictionaryFull)
		{
			int countDictionaryFull = (dictionaryFull != null) ? dictionaryFull.Count : 0;

			// A null or empty dictionary has nothing to prune.
			if (countDictionaryFull == 0)
				return;

			// On each full-feed, it's possible for a user's 'device registration' to be removed, which means that if
			// they don't possess any devices then remove the item from the output-file's dictionary.

			FeederPushNotificationsUser item;
			// Keys are collected first and removed afterwards, because removing entries from a
			// dictionary while enumerating it throws.
			var listRemove = new LinkedList<int> ();
			bool shouldRemoveItem;

			foreach (var kvp in dictionaryFull)
			{
				item = kvp.Value;
				// An item is dropped when the user is inactive or has no devices. An item that
				// loses all its devices after the inactive ones are pruned is dropped too.
				shouldRemoveItem = (!item.IsActive) || (item.CountDeviceData == 0);

				if ((!shouldRemoveItem) && (0 < item.RemoveInactiveDevices ()))
				{
					shouldRemoveItem = (item.CountDeviceData == 0);
				}

				if (shouldRemoveItem)
				{
					listRemove.AddLast (kvp.Key);
				}
			}

			foreach (var userId in listRemove)
			{
				dictionaryFull.Remove (userId);
			}
		}

		/// <summary>
		/// Queries the mobile-user-alert-notification table and populates each user's 'AlertNotificationsUnacknowledged',
		/// counts the #-of-un-acknowledged mobile-user-alert-notifications.
		/// </summary>
		private void DoQueryMobileUserAlertNotifications ()
		{
			// The following query contains a where-clause filter that includes
			// 'MobileUserAlertNotification.ChangeDate' so that it utilizes its index.

			var timer = new LoggerTimer (Log);
			// The window reaches back from this query's start by the configured day count. With
			// the default of 7 and a start of 12:00 on the 10th, only notifications changed at or
			// after 12:00 on the 3rd are counted.
			var minTimestampSince = timer.UtcStartTime.AddDays (-_maxDaysOldAlertNotificationsUnacknowledged);
			var hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF (Connection, 150);
			var alertNotificationList = hawkDataContextEF.MobileUserAlertNotification;
			var userId = default(int);
			// The query captures the local 'userId' by closure, so each later Count() runs against
			// whatever value 'userId' holds at that moment. Assign 'userId' before calling
			// Count(). Every active item costs one database round trip.
			var queryUnacknowledgedCount =
				from anl in alertNotificationList
				where anl.UserId == userId &&
					  anl.ChangeDate >= minTimestampSince &&
					  anl.AcknowledgedTimestamp == null
				select anl;

			var listCount = _list.Count;
			var countUnacknowledged = 0;
			var i = 0;

			while (i < listCount)
			{
				var item = _list [i++];

				// Inactive items are never queried and keep whatever count they already hold.
				if (item.IsActive)
				{
					// Update the 'item'.

					userId = item.UserId;

					// A user with no unacknowledged notifications in the window gets 0, so a stale
					// badge count from an earlier run is cleared.
					countUnacknowledged = queryUnacknowledgedCount.Count ();

					if (0 < countUnacknowledged)
					{
						timer.Counter++;
						// The count is clamped to fit the 16-bit field. For example, 70000
						// unacknowledged notifications are stored as 65535.
						item.CountAlertNotificationsUnacknowledged = (UInt16)Math.Min (UInt16.MaxValue, countUnacknowledged);
					}
					else
					{
						item.CountAlertNotificationsUnacknowledged = 0;
					}
				}
			}

			timer.Stop ();
		}

		/// <summary>
		/// Called after the output-file has been created to update the 'last' timestamp, used for the next feeder-run.
		/// </summary>
		/// <remarks>Note that this method doesn't apply to the 'readonly' mode, since it
		/// doesn't update the source from the query.</remarks>
		private void UpdateLastFeedUtc (bool isDelta)
		{
			if (isDelta)
			{
				// The time is written through the parameter, not only the field, so the container
				// holds it for the next run.
				_parameters [ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			}
			else
			{
				_parameters [ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
			}
		}

		/// <summary>
		/// Updates <see cref="FeederJob.MaxChangeDatePrevUtc"/> to the specified <paramref name="value"/> and
		/// the identically-named parameter <see cref="_parameters"/>.
		/// </summary>
		/// <param name="value">New max change-date (utc) to set.</param>
		private void UpdateMaxChangeDatePrevUtc (DateTime value)
		{
			MaxChangeDatePrevUtc = value;

			// The field and the parameter are updated together, so the watermark used in this
			// process matches the stored one.
			_parameters [ParameterMaxChangeDatePrevUtc].Value = value;
		}
	}
}
