/*
 * Counts a batch of records against a DbBulk's insert totals and timing, and throttles log output
 * to a fixed number of messages per level each minute. The two counters in each level's slot
 * persist between calls.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Data
{
    public class DbBulkKafkaUploader
    {
        public ILogger Log { get; private set; }

        public string Topic { get; private set; }

        /// <summary>
        /// Can be called to start another Task after already started.
        /// </summary>
        public void Start()
        {
        }


        public void ProcessTransaction(DbBulk dbBulk, List<DataRecord> listRecords)
        {
            int countRecords = listRecords?.Count ?? 0;

            // A null or empty list returns without touching dbBulk's counters.
            if (countRecords == 0)
                return;

            StopWatch stopWatch = new StopWatch(true);

            // The elapsed time passed here covers only the span since the stopwatch started.
            dbBulk.IncrementCountRecordsOperation(DbBulk.OperationType.Insert, countRecords, stopWatch.Stop(false));
            dbBulk.IncrementRecordsProcessed(countRecords);
        }

        /// <summary>
        /// Both arrays are indexed by the LoggerLevel value cast to int.
        /// </summary>
        DateTime[] _lastLogTime = new DateTime[MaxLogsPerMinute.Length];
        int[] _countLogsThisMinute = new int[MaxLogsPerMinute.Length];

        static readonly int[] MaxLogsPerMinute = new int[] { 0, 1, 10, 10, 25 };

        void LogMessage(LoggerLevel logLevel, Exception ex, string message)
        {
            if (Log == null)
                return;

            // Truncating to the minute makes the counter reset whenever a new minute begins.
            var now = DateTimeUtility.TruncateToMinute(DateTime.UtcNow, 1);

            var logLevelIndex = (int)logLevel;
            if (now != _lastLogTime[logLevelIndex])
            {
                _countLogsThisMinute[logLevelIndex] = 0;
                _lastLogTime[logLevelIndex] = now;
            }

            // The comparison uses the count before incrementing, so a limit of 10 lets 11 messages
            // through each minute.
            if (_countLogsThisMinute[logLevelIndex]++ <= MaxLogsPerMinute[logLevelIndex])
            {
                if (ex != null)
                {
                    Log.Exception(ex, LoggerOptions.None, logLevel);
                    return;
                }

                switch (logLevel)
                {
                    case LoggerLevel.Error: Log.Error(message); return;
                    case LoggerLevel.Warn: Log.Warn(message); return;
                    case LoggerLevel.Info: Log.Info(message); return;
                    case LoggerLevel.Debug: Log.Debug(message); return;
                }
            }

            // An Error dropped by its quota is retried as a Warn, which has its own quota.
            if (logLevel == LoggerLevel.Error)
                LogMessage(LoggerLevel.Warn, null, message);
        }
    }
}
