/*
 * Drains a controller's queue of db-bulk control files one at a time and records metrics for each
 * file. DoWork asks DbBulkJobController for the next path and deserializes it into a DbBulk. It
 * then gives that DbBulk either the job's database connection or, for Kafka controllers, a record
 * buffer, and runs it. Whatever the outcome, the finally block sends counts and durations to the
 * TimeIntervalMetricJob singleton, hands the DbBulk to the controller's cache and deletes the
 * control file. Initialize must run first, since it is the only place the metric job is fetched.
 */
namespace MivoRia.Common.Data
{
    using System;
    using System.Collections.Generic;
    using MivoRia.Common.Core.Database;
    using MivoRia.Common.Core.Threading;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.SqlObject;

    /// <summary>
    /// Runs as a Job whose base receives true only when the controller has a non-empty connection
    /// string; the per-file work is done by DbBulk.
    /// </summary>
    public class DbBulkJob : Job
    {
        private const string TimeIntervalKeyDescriptionSuffix = "<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        private const string TimeIntervalKeyPrefixJobs = "jobs";
        private const string TimeIntervalKeySuffixAll = "-all";
        private const string TimeIntervalKeySuffixAllSpan = "-all-span";
        /// <summary>
        /// Metric keys come from these formats: "jobs" gives "jobs-all" and "jobs-all-span", a
        /// controller named "feed" gives "feed-all", and table "orders" with action "inserts" gives
        /// "orders-inserts" and "orders-inserts-span"; each key is sent with its matching
        /// description.
        /// </summary>
        private const string TimeIntervalKeyFormatAll = "{0}-all";
        private const string TimeIntervalKeyFormatAllDescription = "This measures the total-#-of-successful-actions (inserts, updates, deletes, no-changes and selects) on {0} tables for each db-bulk data file.<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        private const string TimeIntervalKeyFormatAllSpan = "{0}-all-span";
        private const string TimeIntervalKeyFormatAllSpanDescription = "This measures the #-of-sec to execute the total-actions (inserts, updates, deletes, no-changes and selects) on {0} tables for each db-bulk data file.<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        private const string TimeIntervalKeyJobsAll = "jobs-all";
        private const string TimeIntervalKeyJobsAllDescription = "This measures the total-#-of-successful-actions (inserts, updates, deletes, no-changes and selects) on all tables for each db-bulk data file.<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        private const string TimeIntervalKeyJobsAllSpan = "jobs-all-span";
        private const string TimeIntervalKeyJobsAllSpanDescription = "This measures the #-of-sec to execute the total-actions (inserts, updates, deletes, no-changes and selects) on all tables for each db-bulk data file.<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        private const string TimeIntervalKeyTableActionFormat = "{0}-{1}";
        private const string TimeIntervalKeyTableActionDescriptionFormat = "This measures the #-of-successful-{1} on the '{0}' table for each db-bulk data file.<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        private const string TimeIntervalKeyTableActionSpanFormat = "{0}-{1}-span";
        private const string TimeIntervalKeyTableActionSpanDescriptionFormat = "This measures the #-of-sec to execute the {1} on the '{0}' table for each db-bulk data file.<br/>Successes/failures are counted according to the successful execution of each db-bulk file's processing.";
        /// <summary>
        /// These action names fill the second placeholder of the table-action key and description
        /// formats.
        /// </summary>
        private const string ActionDeletes = "deletes";
        private const string ActionInserts = "inserts";
        private const string ActionNoChanges = "no-changes";
        private const string ActionSelects = "selects";
        private const string ActionUpdates = "updates";

        /// <summary>
        /// Supplies control files, the pause/stop state, the cooldown length and the Kafka switch;
        /// it also receives each processed DbBulk and the control-file removals.
        /// </summary>
        private DbBulkJobController _controller;
        /// <summary>
        /// Set only when a DoWork call failed before any file's DbBulk.DoWork returned; the next
        /// call reads it to sleep out the rest of the cooldown.
        /// </summary>
        private DateTime? _lastFailedRunTimeUtc;
        /// <summary>
        /// Null until Initialize runs, yet DoWork's finally block dereferences it for every
        /// deserialized file.
        /// </summary>
        private TimeIntervalMetricJob _timeIntervalMetricJob;

        public Func<DataRecord, bool> ActionRecordOverride { get; private set; }
        /// <summary>
        /// Reset to null before each file and again after its metrics are recorded, so it is
        /// non-null only while a file is being processed.
        /// </summary>
        public DbBulk DbBulkObject { get; private set; }
        public DbBulkKafkaUploader KafkaUploaderObject { get; private set; }
        /// <summary>
        /// For Kafka controllers this is a fresh list per file, with capacity DbBulk.BatchSize; for
        /// database controllers it stays null.
        /// </summary>
        public List<DataRecord> ListRecordsForKafka { get; private set; }

        public DbBulkJob(DbBulkJobController controller)
            : base(!(string.IsNullOrEmpty(controller.ConnectionString)))
        {
            Name = nameof(DbBulkJob);
            _controller = controller;

            RunOnlyOnce = controller.RunOnlyOnce;
        }

        /// <summary>
        /// Returns false when a file throws or its DbBulk.DoWork returns false. Returns true when
        /// the queue runs empty or the controller pauses or stops without a failure, so an empty
        /// queue returns true and clears any cooldown.
        /// </summary>
        public override bool DoWork()
        {
            var success = true;
            var executed = false;

            var logger = Log;
            var stopWatch = new StopWatch();
            double spanSec;

            // Both overrides stay null, so DbBulk.DoWork here always runs without a record or
            // check override.
            Func<DataRecord, bool> actionRecordOverride = null;
            Func<bool> actionCheckOverride = null;

            if (_lastFailedRunTimeUtc.HasValue)
            {
                // Remaining cooldown is the configured seconds minus the time since the failure:
                // with 60 s configured and a failure 20 s ago it sleeps 40 s, but after 75 s the
                // span is negative and there is no sleep.
                var sleepTimeSpan = TimeSpan.FromSeconds(_controller.FailureCooldownSec) - (DateTime.UtcNow - _lastFailedRunTimeUtc.Value);
                if (TimeSpan.Zero < sleepTimeSpan)
                    System.Threading.Thread.Sleep(sleepTimeSpan);
            }

            while (!_controller.HasPausedOrStopped)
            {
                string controlFileFullName = _controller.GetNextControlFile();
                // A null path means nothing is queued; the loop ends with success unchanged.
                if (controlFileFullName == null) { break; }

                // A queued path whose file no longer exists is dropped from the controller and put
                // on its removed list, without metrics or a failure.
                if (!(System.IO.File.Exists(controlFileFullName)))
                {
                    _controller.RemoveControlFile(controlFileFullName, delete: true, addToRemovedList: true);
                    continue;
                }

                try
                {
                    // Cleared first so that a deserialization failure leaves DbBulkObject null and
                    // the finally block skips metrics for this file.
                    DbBulkObject = null;
                    ListRecordsForKafka = null;
                    KafkaUploaderObject = null;

                    DbBulkObject = DbBulk.Deserialize(controlFileFullName);
                    DbBulkObject.DbBulkJobControllerObject = _controller;
                    DbBulkObject.Log = logger;

                    if (_controller.IsKafka)
                    {
                        // The exception lands in the catch, which marks failure and stops the
                        // loop; the finally block still records metrics for this file and removes
                        // it.
                        if (DbBulkObject.Operation == DbBulk.OperationType.Delete || DbBulkObject.Operation == DbBulk.OperationType.Select)
                            throw new NotSupportedException("Kafka can only do INSERT or UPDATE operations.");
                        ListRecordsForKafka = new List<DataRecord>(DbBulkObject.BatchSize);
                    }
                    else
                    {
                        // Only non-Kafka runs receive the job's database connection.
                        DbBulkObject.Connection = Connection; // ==> base.Connection
                    }

                    stopWatch.Start();
                    // executed becomes true only after a file's DbBulk.DoWork returns, and it
                    // stays true for the rest of this call.
                    success = DbBulkObject.DoWork(actionRecordOverride, actionCheckOverride);
                    executed = true;
                }
                catch (Exception ex)
                {
                    success = false;
                    // A file locked by another process is logged as a warning; every other
                    // exception gets its level from DatabaseUtility.
                    var exceptionLogLevel = (ex is System.IO.IOException && ex.Message.Contains("it is being used by another process"))
                        ? LoggerLevel.Warning : DatabaseUtility.GetExceptionLoggerLevel(ex);
                    logger?.Exception(ex, level: exceptionLogLevel);
                    // The break leaves the loop, but the finally block still runs for this file
                    // first.
                    break;
                }
                finally
                {
                    // The span is taken on failure too, and the casts below truncate it to whole
                    // seconds, so 2.9 s is recorded as 2.
                    spanSec = stopWatch.Stop(false);

                    if (DbBulkObject != null)
                    {
                        var utcNow = DateTime.UtcNow;

                        // The aggregate metrics carry the file's success flag, so a failed file's
                        // counts are sent under the same keys with isSuccess false.
                        _timeIntervalMetricJob.AddMetric(
                                string.Format(TimeIntervalKeyFormatAll, TimeIntervalKeyPrefixJobs),
                                utcNow, 0, success, DbBulkObject.CountAll, false, null, null,
                                string.Format(TimeIntervalKeyFormatAllDescription, TimeIntervalKeyPrefixJobs)
                        );
                        _timeIntervalMetricJob.AddMetric(
                                string.Format(TimeIntervalKeyFormatAllSpan, TimeIntervalKeyPrefixJobs),
                                utcNow, 0, success, (long)spanSec, false, null, null,
                                string.Format(TimeIntervalKeyFormatAllSpanDescription, TimeIntervalKeyPrefixJobs)
                        );

                        var controllerName = _controller.Name;
                        // Per-controller keys are added only when the controller has a name;
                        // otherwise only the shared "jobs" keys are sent.
                        if (!(string.IsNullOrEmpty(controllerName)))
                        {
                            _timeIntervalMetricJob.AddMetric(
                                    string.Format(TimeIntervalKeyFormatAll, controllerName),
                                    utcNow, 0, success, DbBulkObject.CountAll, false, null, null,
                                    string.Format(TimeIntervalKeyFormatAllDescription, controllerName)
                            );
                            _timeIntervalMetricJob.AddMetric(
                                    string.Format(TimeIntervalKeyFormatAllSpan, controllerName),
                                    utcNow, 0, success, (long)spanSec, false, null, null,
                                    string.Format(TimeIntervalKeyFormatAllSpanDescription, controllerName)
                            );
                        }

                        var table = DbBulkObject.Table;

                        // Kafka runs report only insert metrics, even for update operations, while
                        // other runs report each action the DbBulk allows.
                        if (_controller.IsKafka || DbBulkObject.IsInsertable)
                            ApplyTimeIntervalStats(utcNow, success, table, ActionInserts, DbBulkObject.CountInserts, DbBulkObject.SpanInsertsSec);

                        if (!(_controller.IsKafka))
                        {
                            if (DbBulkObject.IsUpdateable)
                                ApplyTimeIntervalStats(utcNow, success, table, ActionUpdates, DbBulkObject.CountUpdates, DbBulkObject.SpanUpdatesSec);

                            if (DbBulkObject.IsDeleteable)
                                ApplyTimeIntervalStats(utcNow, success, table, ActionDeletes, DbBulkObject.CountDeletes, DbBulkObject.SpanDeletesSec);

                            if (DbBulkObject.IsSelectable)
                                ApplyTimeIntervalStats(utcNow, success, table, ActionSelects, DbBulkObject.CountSelects, DbBulkObject.SpanSelectsSec);

                            var countNoChanges = DbBulkObject.CountNoChanges;
                            // No-changes are reported only when their count is above zero, and
                            // with no duration metric, since spanSec is passed as null.
                            if (0 < countNoChanges)
                                ApplyTimeIntervalStats(utcNow, success, table, ActionNoChanges, countNoChanges, null);
                        }

                        // Runs for every deserialized file, whether it failed or not.
                        _controller.AddToCache(DbBulkObject);

                        DbBulkObject = null;
                    }

                    // The control file is deleted whether processing succeeded, failed or never
                    // got past deserialization. Unlike the missing-file case, it is not added to
                    // the removed list.
                    _controller.RemoveControlFile(controlFileFullName, delete: true, addToRemovedList: false);
                }

                // A false return from DbBulk.DoWork, with no exception, also stops the loop.
                if (!(success)) { break; }
            }

            // The cooldown is set only when nothing executed. A first file that fails to
            // deserialize sets it; a file whose DbBulk.DoWork returned false, or a failure after
            // an earlier file executed, clears it.
            _lastFailedRunTimeUtc = (!success && !executed) ? (DateTime?)DateTime.UtcNow : default(DateTime?);
            return success;
        }

        protected override void Initialize()
        {
            // Fetched before base.Initialize, so a missing singleton throws before the base setup
            // runs.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            if (_timeIntervalMetricJob == null) throw new SingletonNotInitializedException(nameof(TimeIntervalMetricJob));
            base.Initialize();
        }

        /// <summary>
        /// Sends a count metric under "table-action" and, when spanSec is given, a duration metric
        /// under "table-action-span" truncated to whole seconds.
        /// </summary>
        private void ApplyTimeIntervalStats(DateTime utcNow, bool isSuccess, string table, string action, long counter, double? spanSec)
        {
            _timeIntervalMetricJob.AddMetric(
                    string.Format(TimeIntervalKeyTableActionFormat, table, action),
                    utcNow, 0, isSuccess, counter, false, null, null,
                    string.Format(TimeIntervalKeyTableActionDescriptionFormat, table, action)
            );
            if (spanSec.HasValue)
            {
                _timeIntervalMetricJob.AddMetric(
                        string.Format(TimeIntervalKeyTableActionSpanFormat, table, action),
                        utcNow, 0, isSuccess, (long)(spanSec.Value), false, null, null,
                        string.Format(TimeIntervalKeyTableActionSpanDescriptionFormat, table, action)
                );
            }
        }
    }
}
