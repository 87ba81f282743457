/*
 * Works through a controller's queue of db-bulk control files. Each file is deserialized into a
 * DbBulk, given either the job's database connection or, in Kafka mode, a record list, and then
 * run. Once a file's DbBulk exists, its run-wide, per-controller and per-table/action counts and
 * durations go to the shared TimeIntervalMetricJob singleton, and the DbBulk is handed to the
 * controller's cache. The control file is removed from the controller whether the attempt
 * succeeded or not. Processing stops at the first failure, on pause or stop, or when the queue is
 * empty, and Initialize must run first so the metric singleton is present.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    public class DbBulkJob : Job
    {
        /// <summary>
        /// Appended to every description below, so each metric explains that success or failure is
        /// judged per processed db-bulk file.
        /// </summary>
        private const String TimeIntervalKeyDescriptionSuffix = "<br/>Successes/failures are counted according to the successful execution of each " +
                                                                "db-bulk file's processing.";

        private const String TimeIntervalKeyPrefixJobs = "jobs";

        private const String TimeIntervalKeySuffixAll = "-all";
        private const String TimeIntervalKeySuffixAllSpan = "-all-span";

        /// <summary>
        /// Takes the run-wide prefix or a controller name: "jobs" gives "jobs-all", and the span
        /// format beside it gives "jobs-all-span".
        /// </summary>
        private const String TimeIntervalKeyFormatAll = "{0}" + TimeIntervalKeySuffixAll;
        private const String TimeIntervalKeyFormatAllDescription = "This measures the total-#-of-successful-actions (inserts, updates, deletes, no-changes and " +
                                                                   "selects) on {0} tables for each db-bulk data file." + TimeIntervalKeyDescriptionSuffix;
        private const String TimeIntervalKeyFormatAllSpan = "{0}" + TimeIntervalKeySuffixAllSpan;
        private const String TimeIntervalKeyFormatAllSpanDescription = "This measures the #-of-sec to execute the total-actions (inserts, updates, deletes, " +
                                                                       "no-changes and selects) on {0} tables for each db-bulk data file." + TimeIntervalKeyDescriptionSuffix;

        private const String TimeIntervalKeyJobsAll = TimeIntervalKeyPrefixJobs + TimeIntervalKeySuffixAll;
        private const String TimeIntervalKeyJobsAllDescription = "This measures the total-#-of-successful-actions (inserts, updates, deletes, no-changes and " +
                                                                 "selects) on all tables for each db-bulk data file." + TimeIntervalKeyDescriptionSuffix;
        private const String TimeIntervalKeyJobsAllSpan = TimeIntervalKeyPrefixJobs + TimeIntervalKeySuffixAllSpan;
        private const String TimeIntervalKeyJobsAllSpanDescription = "This measures the #-of-sec to execute the total-actions (inserts, updates, deletes, " +
                                                                     "no-changes and selects) on all tables for each db-bulk data file." + TimeIntervalKeyDescriptionSuffix;

        /// <summary>
        /// Per-table keys put the table before the action, e.g. table "customer" with ActionInserts
        /// gives "customer-inserts" and, with the span format, "customer-inserts-span".
        /// </summary>
        private const String TimeIntervalKeyTableActionFormat = "{0}-{1}";
        private const String TimeIntervalKeyTableActionDescriptionFormat = "This measures the #-of-successful-{1} on the '{0}' table for each db-bulk data file." +
                                                                           TimeIntervalKeyDescriptionSuffix;

        private const String TimeIntervalKeyTableActionSpanFormat = "{0}-{1}-span";
        private const String TimeIntervalKeyTableActionSpanDescriptionFormat = "This measures the #-of-sec to execute the {1} on the '{0}' table for each db-bulk " +
                                                                               "data file." + TimeIntervalKeyDescriptionSuffix;

        /// <summary>
        /// Action names used both in per-table metric keys and in the wording of their
        /// descriptions.
        /// </summary>
        private const String ActionDeletes = "deletes";
        private const String ActionInserts = "inserts";
        private const String ActionNoChanges = "no-changes";
        private const String ActionSelects = "selects";
        private const String ActionUpdates = "updates";

        private DbBulkJobController _controller;

        /// <summary>
        /// Set only when a run failed before any DbBulk finished its work; the next DoWork waits
        /// out whatever remains of the cooldown measured from this moment.
        /// </summary>
        private Nullable<DateTime> _lastFailedRunTimeUtc;

        /// <summary>
        /// Captured in Initialize; DoWork and ApplyTimeIntervalStats use it without a null check.
        /// </summary>
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        public Func<DataRecord, Boolean> ActionRecordOverride
        {
            get; private set;
        }

        /// <summary>
        /// The DbBulk for the control file in progress; set to null before each file and again
        /// after its metrics are recorded and it is cached.
        /// </summary>
        public DbBulk DbBulkObject
        {
            get; private set;
        }

        public DbBulkKafkaUploader KafkaUploaderObject
        {
            get; private set;
        }

        /// <summary>
        /// Created per file only in Kafka mode, with capacity equal to the DbBulk's BatchSize;
        /// otherwise left null.
        /// </summary>
        public List<DataRecord> ListRecordsForKafka
        {
            get; private set;
        }

        /// <summary>
        /// The base class receives true only when the controller has a non-empty connection string.
        /// </summary>
        public DbBulkJob(DbBulkJobController controller) : base(!String.IsNullOrEmpty(controller.ConnectionString))
        {
            Name = "DbBulkJob";

            _controller = controller;

            RunOnlyOnce = controller.RunOnlyOnce;
        }

        /// <summary>
        /// Returns true when the queue empties or the controller pauses or stops with no failure,
        /// and false as soon as one file fails.
        /// </summary>
        public override Boolean DoWork()
        {
            var isWorkFinished = false;
            var success = true;

            var log = Log;

            var stopWatch = new StopWatch();

            // Example: with FailureCooldownSec 60 and the last failure 20 s ago, the thread sleeps
            // 40 s; after 60 s or more the difference is zero or negative and there is no sleep.
            if (_lastFailedRunTimeUtc != null)
            {
                var deltaSec = TimeSpan.FromSeconds(_controller.FailureCooldownSec) - (DateTime.UtcNow - _lastFailedRunTimeUtc.Value);

                if (deltaSec > TimeSpan.Zero)
                {
                    System.Threading.Thread.Sleep(deltaSec);
                }
            }

            while (!_controller.HasPausedOrStopped)
            {
                var controlFile = _controller.GetNextControlFile();

                if (controlFile == null)
                {
                    break;
                }

                // A queued control file missing from disk is dropped from the controller and
                // skipped without counting as a failure.
                if (!System.IO.File.Exists(controlFile))
                {
                    // this file was removed by error; remove from local filesystem-job
                    _controller.RemoveControlFile(controlFile, true, true);

                    continue;
                }

                try
                {
                    // Cleared first so that if deserialization throws, the finally block sees null
                    // and records no metrics for this file.
                    DbBulkObject = null;

                    ListRecordsForKafka = null;
                    KafkaUploaderObject = null;

                    DbBulkObject = DbBulk.Deserialize(controlFile);
                    DbBulkObject.DbBulkJobControllerObject = _controller;
                    DbBulkObject.Log = log;

                    if (_controller.IsKafka)
                    {
                        // The exception thrown here goes through the catch below, so the run stops
                        // and this file counts as failed.
                        if (DbBulkObject.Operation == DbBulk.OperationType.Delete ||
                            DbBulkObject.Operation == DbBulk.OperationType.Select)
                        {
                            throw new NotSupportedException("Kafka can only do INSERT or UPDATE operations.");
                        }

                        ListRecordsForKafka = new List<DataRecord>(DbBulkObject.BatchSize);
                    }
                    else
                    {
                        // Outside Kafka mode the DbBulk works through this job's database
                        // connection.
                        DbBulkObject.Connection = Connection;
                    }
                    
                    // Timing starts after setup, so the span metrics cover only the DbBulk's own
                    // work.
                    stopWatch.Start();

                    success = DbBulkObject.DoWork(null, null);
                    // Stays true for the rest of the run once any DbBulk completes, which keeps a
                    // later failure from arming the cooldown.
                    isWorkFinished = true;
                }
                catch (Exception ex)
                {
                    success = false;

                    // A file locked by another process is logged only at Debug level; other
                    // exceptions get the level DatabaseUtility chooses.
                    var loggerLevel = (ex is System.IO.IOException) &&
                                      ex.Message.Contains("it is being used by another process") ?
                                      LoggerLevel.Debug : DatabaseUtility.GetExceptionLoggerLevel(ex);

                    if (log != null)
                    {
                        log.Exception(ex, loggerLevel: loggerLevel);
                    }
                    // Leaving the loop here still runs the finally block, so metrics and
                    // control-file removal happen for the failed file too.
                    break;
                }
                finally
                {
                    // The span is cast to whole seconds below, so 2.9 s is recorded as 2.
                    var spanSec = stopWatch.Stop();
                    
                    // Null when deserialization failed; then only the control-file removal below
                    // runs.
                    if (DbBulkObject != null)
                    {
                        var utcNow = DateTime.UtcNow;

                        // Run-wide totals go under the "jobs" prefix, then the same pair goes
                        // under the controller name when it has one.
                        _timeIntervalMetricJob.AddMetric(String.Format(TimeIntervalKeyFormatAll, TimeIntervalKeyPrefixJobs), utcNow, 0, success,
                                                         DbBulkObject.CountAll, description: String.Format(TimeIntervalKeyFormatAllDescription, TimeIntervalKeyPrefixJobs));

                        _timeIntervalMetricJob.AddMetric(String.Format(TimeIntervalKeyFormatAllSpan, TimeIntervalKeyPrefixJobs), utcNow, 0, success,
                                                         (Int64) spanSec, description: String.Format(TimeIntervalKeyFormatAllSpanDescription, TimeIntervalKeyPrefixJobs));

                        var controllerName = _controller.Name;

                        if (!String.IsNullOrEmpty(controllerName))
                        {
                            _timeIntervalMetricJob.AddMetric(String.Format(TimeIntervalKeyFormatAll, controllerName), utcNow, 0, success,
                                                             DbBulkObject.CountAll, description: String.Format(TimeIntervalKeyFormatAllDescription, controllerName));

                            _timeIntervalMetricJob.AddMetric(String.Format(TimeIntervalKeyFormatAllSpan, controllerName), utcNow, 0, success,
                                                             (Int64) spanSec, description: String.Format(TimeIntervalKeyFormatAllSpanDescription, controllerName));
                        }

                        var table = DbBulkObject.Table;

                        // In Kafka mode only insert metrics are recorded, even if the DbBulk is
                        // not flagged insertable.
                        if (_controller.IsKafka || DbBulkObject.IsInsertable)
                        {
                            ApplyTimeIntervalStats(utcNow, success, table, ActionInserts, DbBulkObject.CountInserts, DbBulkObject.SpanInsertsSec);
                        }
                        
                        if (!_controller.IsKafka)
                        {
                            if (DbBulkObject.IsUpdateable)
                            {
                                ApplyTimeIntervalStats(utcNow, success, table, ActionUpdates, DbBulkObject.CountUpdates, DbBulkObject.SpanUpdatesSec);
                            }

                            if (DbBulkObject.IsDeleteable)
                            {
                                ApplyTimeIntervalStats(utcNow, success, table, ActionDeletes, DbBulkObject.CountDeletes, DbBulkObject.SpanDeletesSec);
                            }

                            if (DbBulkObject.IsSelectable)
                            {
                                ApplyTimeIntervalStats(utcNow, success, table, ActionSelects, DbBulkObject.CountSelects, DbBulkObject.SpanSelectsSec);
                            }

                            // No-change counts are recorded only when positive, and never get a
                            // span metric because no span is passed.
                            var countNoChanges = DbBulkObject.CountNoChanges;

                            if (countNoChanges > 0)
                            {
                                ApplyTimeIntervalStats(utcNow, success, table, ActionNoChanges, countNoChanges, null);
                            }
                        }

                        // The finished DbBulk goes to the controller's cache, and the property is
                        // cleared so the next file starts fresh.
                        _controller.AddToCache(DbBulkObject);
                        DbBulkObject = null;
                    }

                    // Runs after every attempt, so the control file is removed from the controller
                    // on success and failure alike.
                    _controller.RemoveControlFile(controlFile, true, false);
                }

                if (!success)
                {
                    break;
                }
            }

            // Cooldown is armed only when the run failed and no DbBulk finished in it; a DbBulk
            // that returns false, or an exception after an earlier file completed, clears it
            // instead.
            _lastFailedRunTimeUtc = !success && !isWorkFinished ? DateTime.UtcNow : (DateTime?) null;

            return success;
        }

        /// <summary>
        /// Fetches the metric singleton before base initialization and throws
        /// SingletonNotInitializedException if it has not been created.
        /// </summary>
        protected override void Initialize()
        {
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            if (_timeIntervalMetricJob == null)
            {
                throw new SingletonNotInitializedException("TimeIntervalMetricJob");
            }

            base.Initialize();
        }

        /// <summary>
        /// Writes a count metric keyed "table-action" and, when a span is given, a second metric
        /// keyed "table-action-span" with the seconds truncated to Int64.
        /// </summary>
        private void ApplyTimeIntervalStats(DateTime utcNow, Boolean isSuccess, String table, String action, Int64 counter, Double? spanSec)
        {
            _timeIntervalMetricJob.AddMetric(String.Format(TimeIntervalKeyTableActionFormat, table, action), utcNow, 0, isSuccess, counter,
                                             description: String.Format(TimeIntervalKeyTableActionDescriptionFormat, table, action));

            if (spanSec != null)
            {
                _timeIntervalMetricJob.AddMetric(String.Format(TimeIntervalKeyTableActionSpanFormat, table, action), utcNow, 0, isSuccess, (Int64) spanSec.Value,
                                                 description: String.Format(TimeIntervalKeyTableActionSpanDescriptionFormat, table, action));
            }
        }
    }
}
