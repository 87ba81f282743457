/*
 * Finds the IDs of objects of one type that were deleted within a time window, by reading delete
 * entries from the change log. AddParameters registers a config parameter whose callback
 * overwrites the shared static maximum age. GetMostRecentDeletedObjects reads that age to pull the
 * lower bound of the window forward. Until the callback runs, the limits' default is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjects;
using System.Data.Common;
using System.Data;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public static class ChangeLogUtility
	{
		private const string ClassName = "ChangeLogUtility";
		private static readonly ConfigParameterIntegerLimits ParameterMaxDeletedAgeSecLimits = new ConfigParameterIntegerLimits(172800, 86400, 2592000);
		private const string ParameterMaxDeletedAgeSec = "ChangeLogUtilityMaxDeleteAgeSec";
		private const string ParameterMaxDeletedAgeSecDescription = "Specifies the max age old (in seconds) for looking up any deleted records from the CHANGE_LOG table.\r\nThis is useful to prevent sending deleted records thru the feeder data that's unreasonably old, as per not having any recently changed records that are active.";
		/// <summary>
		/// Shared by every caller; the config callback replaces it whenever the parameter is set.
		/// </summary>
		private static int _maxDeletedAgeSec = ParameterMaxDeletedAgeSecLimits.DefaultInt;

		public static void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(new IntConfigParameter(ParameterMaxDeletedAgeSec, ParameterMaxDeletedAgeSecDescription,
					ParameterMaxDeletedAgeSecLimits,
					x =>
						{
							_maxDeletedAgeSec = x;
						}
				));
		}

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045")]
        public static List<long> GetMostRecentDeletedObjects(
            DateTime dateFromUtc, DateTime dateToUtc,
            AvailableObjectType objectType,
            IDbConnection connection,
            ILogger log,
            ref DateTime nextMaxChangeDateUtc,
            bool limitDateFromUtcByAbsoluteMin = true)
		{
			var loggerTimer = new LoggerTimer(log, string.Format("({0})", objectType));
			var dateFromUtcToUse = dateFromUtc;

			// With a maximum age of 3600 seconds and a timer started at 12:00, a dateFromUtc of
			// 09:00 becomes 11:00, while one of 11:30 is kept.
			if (limitDateFromUtcByAbsoluteMin)
			{
				var oldestAllowed = loggerTimer.UtcStartTime.AddSeconds(-_maxDeletedAgeSec);
				if (dateFromUtc < oldestAllowed)
				{
					dateFromUtcToUse = oldestAllowed;
				}
			}

			var ids = new List<long>();
            var dataContext = FeederUtility.GetHawkDataContext(connection);
            ITable<ChangeLog> changeLogTable = dataContext.ChangeLog;
            // Both bounds are exclusive, so an entry stamped exactly at the from or to time is
            // skipped.
            var query = from c in changeLogTable
					where c.ChangeDate > dateFromUtcToUse
					&& c.ChangeDate < dateToUtc
					&& c.ObjectTypeId == (byte) objectType
					&& c.ChangeTypeId == (int) AvailableChangeType.Delete
					select c;
			foreach (var record in query)
			{
				ids.Add(record.ObjectId);
				// The ref date only moves forward, to the latest change date seen, so it never
				// drops below the caller's value.
				if (record.ChangeDate > nextMaxChangeDateUtc)
				{
					nextMaxChangeDateUtc = record.ChangeDate;
				}
			}
			loggerTimer.Counter = ids.Count;
			loggerTimer.Stop();

			// Returns null rather than an empty list when nothing matched.
			return (0 >= ids.Count) ? null : ids;
		}
    }
}
