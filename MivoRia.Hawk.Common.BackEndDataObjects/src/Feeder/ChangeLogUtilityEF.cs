using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public static class ChangeLogUtilityEF
    {
        /// <summary>CHANGE_LOG change types: 1 is an update, 2 a deletion.</summary>
        public enum ChangeType : byte { DeleteObject = 2 }
        private const string ClassName = "ChangeLogUtilityEF";
        private const string ParameterMaxDeletedAgeSec = "ChangeLogUtilityEFMaxDeleteAgeSec";
        private const string ParameterMaxDeletedAgeSecDescription = "Specifies the max age old (in seconds) for looking up any deleted records from the CHANGE_LOG table." +
            "\r\nThis is useful to prevent sending deleted records thru the feeder data that's unreasonably old, as per not having any recently changed records that are active.";
        /// <summary>
        /// The defaults are 172800 seconds (two days), with 86400 (one day) and 2592000 (thirty
        /// days) as the other limits.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxDeletedAgeSecLimits = new ConfigParameterIntegerLimits(172800, 86400, 2592000);
        public static int MaxDeletedAgeSec { get; private set; } = ParameterMaxDeletedAgeSecLimits.DefaultInt;
        /// <summary>
        /// Note: This method (with named argument 'parameters') is referenced by FeederUtilityEF.cs, in for loops for adding parameters for FeederBase.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The setter updates MaxDeletedAgeSec when the configuration value is applied. Until
            // then, the default from the limits is used.
            parameters.Add(new IntConfigParameter(ParameterMaxDeletedAgeSec, ParameterMaxDeletedAgeSecDescription, ParameterMaxDeletedAgeSecLimits, (x => MaxDeletedAgeSec = x)));
        }
        /// <summary>
        /// Get the most recent deleted records changed in CHANGE_LOG, for given time range and object type.
        /// This will use MaxDeletedAgeSec to determine a valid and cutoff point for the date range of change-log records to search for.
        /// </summary>
        /// <param name="dateFromUtc">Results will contain deleted records changes only after this date.</param>
        /// <param name="objectType">Filter by object type.</param>
        /// <param name="limitDateFromUtcByAbsoluteMin">If true, the dateFromUtc will be compared relative to the start of execution, in terms of
        /// MaxDeletedAgeSec: to decide which is the earliest change-log date to search for.  This determination is useful to produces a range of deleted records for given
        ///  object type, that is consistent over a period of execution.
        /// Otherwise when false, the range will not use absolute time comparison, but instead will just use the given dateFromUtc.
        /// (Warning: setting this to false, and/or specifying nextMaxChangeDateUtc from an earlier execution range, may cause performance degradation.)
        /// </param>
        /// <param name="log">Optional parameter, if not supplied, no performance timer data logged.</param>
        /// <param name="nextMaxChangeDateUtc">This is an output parameter, an in/out parameter for iterating over a range of change-log entries.  The returned values corresponds to the next date to use
        /// for fetching change-log entries after dateFromUtc.  (If the regular return value is null, this value is unchanged.)</param>
        public static List<long> GetMostRecentDeletedObjects(DateTime dateFromUtc, DateTime dateToUtc, AvailableObjectType objectType, IDbConnection connection, ILogger log, ref DateTime nextMaxChangeDateUtc, bool limitDateFromUtcByAbsoluteMin = true)
        {
            LoggerTimer logTimer = new LoggerTimer(log, string.Format("({0})", objectType));
            DateTime dateFromUtcToUse = dateFromUtc;
            if (limitDateFromUtcByAbsoluteMin)
            {
                // The cutoff is taken from the timer's start time, not from dateFromUtc, so
                // repeated calls within one run share the same floor. For example, with the
                // default 172800 seconds, a run starting at noon never searches before noon two
                // days earlier.
                DateTime minAllowedChangeLogSearchDateUtc = logTimer.UtcStartTime.AddSeconds(-MaxDeletedAgeSec);
                /* Now this is a comparison of minimum allowed date for searching against the adjusted parameter dateFromUtc for this method argument.  The new date may be greater than the passed in value if it exceeds maximum allowed deleted age configuration parameter. */
                if (dateFromUtc < minAllowedChangeLogSearchDateUtc)
                {
                    dateFromUtcToUse = minAllowedChangeLogSearchDateUtc;
                }
            }
            // A HashSet keeps an object deleted more than once in range to a single id.
            HashSet<long> result = new HashSet<long>();
            IHawkDataContext hawkDb = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            IQueryable<ChangeLog> changeLog = hawkDb.ChangeLog;
            // Both ends of the range are exclusive, so a record dated exactly dateFromUtcToUse or
            // dateToUtc is skipped.
            IQueryable<ChangeLog> changeLogDeleted = changeLog.Where(c => c.ChangeDate > dateFromUtcToUse && c.ChangeDate < dateToUtc
                && c.ObjectTypeId == (int)objectType && c.ChangeTypeId == ((int)ChangeType.DeleteObject));
            foreach (var c in changeLogDeleted)
            {
                result.Add((long)c.ObjectId);
                // nextMaxChangeDateUtc only moves forward to the latest change date seen. It is
                // left as passed in when no rows match.
                if (c.ChangeDate > nextMaxChangeDateUtc)
                {
                    nextMaxChangeDateUtc = c.ChangeDate;
                }
            }
            logTimer.Counter = result.Count;
            logTimer.Stop();
            // An empty result is returned as null rather than an empty list, so callers must check
            // for null.
            return (0 < result.Count) ? result.ToList() : null;
        }
    }
}
