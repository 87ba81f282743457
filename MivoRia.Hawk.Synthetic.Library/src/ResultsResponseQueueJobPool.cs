/*
 * A queue job pool for test results that discards results around network outages. The constructor
 * subscribes to an outage notifier. When an outage is detected, the pool pauses, clears the
 * pending queue and records the outage start; when the backoff time expires, it resumes and
 * records the outage end. While paused, enqueues are refused and Dequeue returns null. After
 * resuming, incoming results whose actual run time fell inside the last outage window are dropped,
 * and Dequeue also skips results older than MaxTestResultsAge.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Logging;


namespace MivoRia.Hawk.Synthetic.Library
{
    public abstract class ResultsResponseQueueJobPool<TJob> : QueueJobPool<Results, TJob>
    where TJob : Job, new()
    {
        /// <summary>
        /// Cast to long and compared in Dequeue, so the limit is a whole number of seconds, while a
        /// result's age in seconds is fractional.
        /// </summary>
        protected abstract Seconds MaxTestResultsAge { get; }

        private bool IsPaused { get; set; }

        private DateTime? OutageUtcTimeWindowBegin { get; set; }
        private DateTime? OutageUtcTimeWindowEnd { get; set; }

        /// <summary>
        /// True only after an outage has both begun and ended; during an outage End is null, so
        /// this is false while the pool is paused.
        /// </summary>
        private bool HasPriorOutage => OutageUtcTimeWindowBegin.HasValue && OutageUtcTimeWindowEnd.HasValue;

        
        /// <summary>
        /// Takes items from the base queue until one is fresh enough; stale items removed along the
        /// way are discarded, not put back. Example: with MaxTestResultsAge 300, a result 301 s old
        /// is dropped and the next one is checked, while a result exactly 300 s old is returned.
        /// Returns null when the queue runs empty or the pool is paused.
        /// </summary>
        public override Results Dequeue()
        {
            if (IsPaused)
            {
                DropAnyPendingResults();
                return null;
            }

            Results validTestResult = null;
            Results candidateTestResult = null;
            
            // Taken once, so every candidate is aged against the same instant.
            var now = DateTime.UtcNow;
            do
            {
                candidateTestResult = base.Dequeue();
                if (candidateTestResult == null)
                {
                    break;
                }

                var resultAge = now - candidateTestResult.Timestamp;
                if (resultAge.TotalSeconds <= (long)MaxTestResultsAge)
                {
                    validTestResult = candidateTestResult;
                    break;
                }
            } while (true);

            return validTestResult;
        }

        /// <summary>
        /// Returns false when the result is dropped, either because of the current pause or because
        /// it ran inside the last outage window.
        /// </summary>
        public override bool Enqueue(Results item, bool doResume)
        {
            if (IsPaused)
            {
                Log?.NetworkOutageDetailFrom(this, $"dropping test result, test_id={item.TestId}");
                return false;
            }

            if (HasPriorOutage && TestWasRunDuringLastOutage(item))
            {
                LogResultsDropFromPriorOutage(item);
                return false;
            }

            return base.Enqueue(item, doResume);
        }

        public override int Enqueue(IList<Results> listItems, bool doResume)
        {
            if (IsPaused)
            {
                if ((listItems != null) && listItems.Any())
                {
                    LogResultsDropping(listItems);
                }
                return 0;
            }
            
            IList<Results> itemsToEnqueue = listItems;
            
            // Builds a new list instead of removing items from the caller's list; a null or empty
            // list goes to the base unchanged.
            if (HasPriorOutage && (listItems != null) && listItems.Any())
            {
                itemsToEnqueue = new List<Results>();
                foreach (var result in listItems)
                {
                    if (!TestWasRunDuringLastOutage(result))
                    {
                        itemsToEnqueue.Add(result);
                    }
                    else
                    {
                        LogResultsDropFromPriorOutage(result);
                    }
                }
            }

            return base.Enqueue(itemsToEnqueue, doResume);
        }

        /// <summary>
        /// With a null notifier nothing is subscribed, so the pool never pauses and never filters
        /// by outage window.
        /// </summary>
        public ResultsResponseQueueJobPool(byte fileVersion, string fileName, string directoryPath, int maxParallelJobs,
            INotifyNetworkOutage notifyNetworkOutage)
            : base(fileVersion, fileName, directoryPath, maxParallelJobs)
        {
            if (notifyNetworkOutage != null)
            {
                notifyNetworkOutage.NetworkOutageDetected += NotifyNetworkOutage_NetworkOutageDetected;
                notifyNetworkOutage.NetworkOutageBackoffTimeExpired += NotifyNetworkOutage_NetworkOutageBackoffTimeExpired;
            }
        }

        /// <summary>
        /// Closes the outage window before clearing IsPaused, so when enqueues are accepted again
        /// the window is already in place for filtering.
        /// </summary>
        private void NotifyNetworkOutage_NetworkOutageBackoffTimeExpired(object sender, EventArgs e)
        {
            Log?.NetworkOutagePauseEndingFrom(this, "attempting to resume normal test results processing");
            
            OutageUtcTimeWindowEnd = DateTime.UtcNow;
            IsPaused = false;
        }

        /// <summary>
        /// IsPaused is set first, so new enqueues are refused before the queue is cleared. Setting
        /// End to null and Begin to now replaces any earlier window.
        /// </summary>
        private void NotifyNetworkOutage_NetworkOutageDetected(object sender, EventArgs e)
        {
            IsPaused = true;

            OutageUtcTimeWindowEnd = null;
            OutageUtcTimeWindowBegin = DateTime.UtcNow;
            
            Log?.NetworkOutageDetailFrom(this, "will drop all test results until notified to resume processing");
            DropAnyPendingResults();
        }

        /// <summary>
        /// Copies and clears the queue under _lockQueue, then flags the change and logs outside the
        /// lock; nothing is flagged or logged when the queue was already empty.
        /// </summary>
        private void DropAnyPendingResults()
        {
            IEnumerable<Results> pendingResults = null;
            lock (_lockQueue)
            {
                if (_queueData.Any())
                {
                    pendingResults = _queueData.ToList();
                    _queueData.Clear();
                }
            }

            if (pendingResults != null)
            {
                HasQueueChanged = true;
                LogResultsDropping(pendingResults);
            }
        }

        /// <summary>
        /// Aggregate without a seed throws on an empty sequence, so only non-empty collections may
        /// be passed; both callers check Any first. Each test id goes on its own line under a
        /// header that gives the count.
        /// </summary>
        private void LogResultsDropping(IEnumerable<Results> items)
        {
            if (Log != null)
            {
                var itemsPart = items
                    .Select(_result => $"    > {_result.TestId}")
                    .Aggregate<string>((s1_, s2_) => $"{s1_}{Environment.NewLine}{s2_}");

                Log.NetworkOutageDetailFrom(this, $"dropping {items.Count()} test results{Environment.NewLine}{itemsPart}");
            }
        }

        /// <summary>
        /// An open window prints its end as "(null)".
        /// </summary>
        private void LogResultsDropFromPriorOutage(Results item)
        {
            if (Log != null)
            {
                DateTime outageUtcTimeWindowEnd = OutageUtcTimeWindowEnd ?? DateTime.MinValue;
                var dt1 = OutageUtcTimeWindowBegin.Value.ToString();
                var dt2 = outageUtcTimeWindowEnd == DateTime.MinValue ? "(null)" : outageUtcTimeWindowEnd.ToString();
                
                Log.WarnFrom(this,
                    $"test was run during the prior network outage time window ({dt1}, {dt2}), dropping test result, test_id={item.TestId}");
            }
        }

        /// <summary>
        /// Requires OutageUtcTimeWindowBegin to be set, which the HasPriorOutage check before each
        /// call ensures. The window is half-open: with begin 10:00 and end 10:05, a test run at
        /// 10:00 is dropped and one run at 10:05 is kept. A null end leaves the window open-ended.
        /// </summary>
        private bool TestWasRunDuringLastOutage(Results item)
        {
            var outageWindowBegin = OutageUtcTimeWindowBegin.Value;
            var outageWindowEnd = OutageUtcTimeWindowEnd ?? DateTime.MinValue;
            
            var testActualRuntime = item.ActualRuntime;

            return (testActualRuntime >= outageWindowBegin) &&
                   ((outageWindowEnd == DateTime.MinValue) || (testActualRuntime < outageWindowEnd));
        }
    }
}
