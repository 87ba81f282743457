/*
 * Records bulk-insert statistics on a DbBulk for each non-empty batch of records, and limits log
 * output per level per UTC minute. ProcessTransaction reports only the record count and an elapsed
 * time to the DbBulk. LogMessage keeps a minute stamp and a counter per level in two arrays sized
 * to match MaxLogsPerMinute.
 */
using System;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MivoRia.Common.Data {
    public class DbBulkKafkaUploader {
        public ILogger Log { get; private set; }
        public string Topic { get; private set; }
        private DateTime[] _lastLogTime = new DateTime[MaxLogsPerMinute.Length];
        private int[] _countLogsThisMinute = new int[MaxLogsPerMinute.Length];        

        public void Start() {
        }

        public void ProcessTransaction(DbBulk dbBulk, List<DataRecord> listRecords) {
            // A null list counts as zero, so nothing is recorded for it.
            int count = listRecords?.Count ?? 0;
            if (count == 0)
                return;

            StopWatch timer = new(true);
            dbBulk.IncrementCountRecordsOperation(DbBulk.OperationType.Insert, count, timer.Stop());
            dbBulk.IncrementRecordsProcessed(count);
        }    

        readonly static int[] MaxLogsPerMinute = new int[] { 0, 1, 10, 10, 25 };
        private void LogMessage(LoggerLevel logLevel, Exception ex, string message) {
            if (Log == null)
                return;

            DateTime date = DateTimeUtility.TruncateToMinute(DateTime.UtcNow);
            // The level's numeric value indexes all three arrays, so it must be below five.
            int indexLevel = (int)logLevel;
            // Entering a new minute resets that level's counter.
            if (date != _lastLogTime[indexLevel]) {
                _countLogsThisMinute[indexLevel] = 0;
                _lastLogTime[indexLevel] = date;
            }

            // Post-increment compares the old count, so a limit of 10 lets 11 messages through per
            // minute and a limit of 0 still lets one through. Errors past their limit are resent
            // as warnings, which then count against the warning level's own limit.
            if (_countLogsThisMinute[indexLevel]++ <= MaxLogsPerMinute[indexLevel]) {
                if (ex != null)
                    Log.Exception(ex, 0, logLevel);
                else {
                    switch (logLevel) {                    
                        case LoggerLevel.Error: Log.Error(message); break;
                        case LoggerLevel.Warning: Log.Warn(message); break;
                        case LoggerLevel.Info: Log.Info(message); break;
                        case LoggerLevel.Debug: Log.Debug(message); break;
                    }
                }
            } else if (logLevel == LoggerLevel.Error)
                LogMessage(LoggerLevel.Warning, null, message);
        }
    }
}
