/*
 * Queues outgoing test results and drops them around network outages. When an outage notifier is
 * supplied, its detected event pauses the pool, clears whatever is queued and records the outage
 * start. Its backoff-expired event records the end and unpauses. While paused, both Enqueue
 * overloads refuse input and Dequeue returns null. Once an outage window has both a begin and an
 * end, results whose ActualRuntime falls inside it are filtered out on enqueue, and Dequeue also
 * skips results older than MaxTestResultsAge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

using MivoRia.Hawk.Synthetic.Library.Logging;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
  internal abstract class ResultsResponseQueueJobPool<TJob> : QueueJobPool<Results, TJob>
      where TJob : Job, new()
  {
    public ResultsResponseQueueJobPool(byte currentVersion, string fileName, string dirName, int maxParallelJobs, INotifyNetworkOutage notifyNetworkOutage)
      : base(currentVersion, fileName, dirName, maxParallelJobs)
    {
      // if we should pause outbound results processing because we're in a network-outage situation
      //   we need to subscribe to notifications:
      if (notifyNetworkOutage != null)
      {
        // The handlers flip IsPaused and set the outage window; without a notifier the pool never
        // pauses and never filters by outage.
        notifyNetworkOutage.NetworkOutageDetected += NotifyNetworkOutage_NetworkOutageDetected;
        notifyNetworkOutage.NetworkOutageBackoffTimeExpired += NotifyNetworkOutage_NetworkOutageBackoffTimeExpired;
      }
    }

    public override Results Dequeue()
    {
      if (IsPaused) // paused due to network-outage
      {
        DropAnyPendingResults();
        return null;
      }
      Results result = null;
      Results resultTemp = null;
      // Captured once before the loop, so every item examined in this call is aged against the
      // same instant.
      DateTime utcNow = DateTime.UtcNow;
      // Each stale item taken by base.Dequeue is discarded for good; the loop stops at the first
      // fresh item or when the queue is empty. Example: with a 300-second max age, an item stamped
      // 400 seconds before utcNow is dropped and the next one is tried.
      while (true)
      {
        resultTemp = base.Dequeue();
        if (resultTemp == null)
          break;
        if ((utcNow - resultTemp.Timestamp).TotalSeconds <= (int)MaxTestResultsAge)
        {
          result = resultTemp;
          break;
        }
      }
      return result;
    }

    public override bool Enqueue(Results item, bool doResume)
    {
      if (IsPaused)
      {
        Log?.NetworkOutageDetailFrom(this, $"dropping test result, test_id={item.TestId}");
        return false;
      }

      // HasPriorOutage is false while an outage is still open, so this filter applies only after a
      // backoff expiry has closed the window.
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
        if (listItems?.Any() == true)
          LogResultsDropping(listItems);
        return 0;
      }

      // Without a closed prior outage the caller's list goes to the base as is; otherwise a
      // filtered copy is passed on and the caller's list is left untouched.
      var finalList = listItems;
      if (HasPriorOutage && listItems?.Any() == true)
      {
        finalList = new List<Results>();
        foreach (var results in listItems)
        {
          if (!TestWasRunDuringLastOutage(results))
            finalList.Add(results);
          else
            LogResultsDropFromPriorOutage(results);
        }
      }
      return base.Enqueue(finalList, doResume);
    }

    private void NotifyNetworkOutage_NetworkOutageBackoffTimeExpired(object sender, EventArgs e)
    {
      Log?.NetworkOutagePauseEndingFrom(this, "attempting to resume normal test results processing");
      // Setting the end while keeping the begin closes the window, which turns on the prior-outage
      // filter in both Enqueue overloads.
      OutageUtcTimeWindowEnd = DateTime.UtcNow;
      IsPaused = false;
    }

    private void NotifyNetworkOutage_NetworkOutageDetected(object sender, EventArgs e)
    {
      IsPaused = true;
      // Clearing the end reopens the window, so HasPriorOutage stays false until the next backoff
      // expiry.
      OutageUtcTimeWindowEnd = null;
      OutageUtcTimeWindowBegin = DateTime.UtcNow;
      Log?.NetworkOutageDetailFrom(this, "will drop all test results until notified to resume processing");
      DropAnyPendingResults();
    }

    private void DropAnyPendingResults()
    {
      IEnumerable<Results> results = null;
      // Only the copy and clear happen under the queue lock; logging runs after the lock is
      // released.
      lock (_lockQueue)
      {
        if (_queueData.Any())
        {
          results = _queueData.ToList();
          _queueData.Clear();
        }
      }

      if (results != null)
      {
        // HasQueueChanged is set only when something was actually removed.
        HasQueueChanged = true;
        LogResultsDropping(results);
      }
    }

    private void LogResultsDropping(IEnumerable<Results> items)
    {
      if (Log != null)
      {
        // Aggregate without a seed throws on an empty sequence; both callers pass this method only
        // non-empty collections.
        var detail = items.Select(_result => $"    > {_result.TestId}")
          .Aggregate((s1_, s2_) => s1_ + Environment.NewLine + s2_);
        Log.NetworkOutageDetailFrom(this, $"dropping {items.Count()} test results{Environment.NewLine}{detail}");
      }
    }

    private void LogResultsDropFromPriorOutage(Results item)
    {
      if (Log != null)
      {
        var end = OutageUtcTimeWindowEnd ?? DateTime.MinValue;
        var begin = OutageUtcTimeWindowBegin.Value.ToString();
        var endString = end != DateTime.MinValue ? end.ToString() : "(null)";
        Log.WarnFrom(this, $"test was run during the prior network outage time window ({begin}, {endString})," +
                 $" dropping test result, test_id={item.TestId}");
      }
    }

    /// <summary>
    /// The window is half-open. Example: for an outage from 10:00 to 10:05, a run at 10:00 or 10:03
    /// is dropped, while runs at 10:05 or 09:59 are kept. Callers check HasPriorOutage first, so
    /// Begin has a value here.
    /// </summary>
    private bool TestWasRunDuringLastOutage(Results item)
    {
      var begin = OutageUtcTimeWindowBegin.Value;
      var end = OutageUtcTimeWindowEnd ?? DateTime.MinValue;
      var runTimeUtc = item.ActualRuntime;
      return runTimeUtc >= begin &&
             (end == DateTime.MinValue || runTimeUtc < end);
    }

    private bool IsPaused { get; set; }
    private DateTime? OutageUtcTimeWindowBegin { get; set; }
    private DateTime? OutageUtcTimeWindowEnd { get; set; }
    private bool HasPriorOutage => OutageUtcTimeWindowBegin != null && OutageUtcTimeWindowEnd != null;

    /// <summary>
    /// Results whose Timestamp lies more than this many seconds before the moment Dequeue is called
    /// are discarded there.
    /// </summary>
    protected abstract Seconds MaxTestResultsAge { get; }
  }
}
