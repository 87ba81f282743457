/*
 * Keeps a keyed store of per-test run data for schedule-server tests, brings it in line with the
 * schedule feeder's current test list, and hands ready tests to subclass hooks for enqueueing.
 * DoWork does nothing until the schedule feeder has populated its queue and the test queue manager
 * holds items. When both hold, it refreshes target nodes, adds, changes or removes entries,
 * enqueues tests and calls ReadWrite(false). Initialize must resolve the singleton jobs first,
 * because DoWork and the reconciliation dereference them. Synchronize merges run data from other
 * machines, keeping whichever copy has the newer response time, and every touch of the shared
 * dictionary takes _lockDictionary.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  public abstract class BaseSyntheticNodeSpecialTestJob<T> : DictionaryJob<string, T> where T : BaseSpecialTestRunData, new()
  {
    #region Properties

    private static object _lockBaseSyntheticNodeSpecialTestJob = new object();

    protected const string MonitorParameterAll = "all";
    protected const string MonitorParameterId = "id";

    protected const int RunFrequencySecNormal = 300;
    protected const int RunFrequencySecQuickRetry = 20;

    protected FeederSyntheticLocationJob _feederSyntheticLocationJob;
    protected FeederSyntheticPopulationJob _feederSyntheticPopulationJob;
    protected ScheduleServerFeederTestJob _scheduleServerFeederTestJob;
    protected SynchronizerJob _synchronizerJob;
    protected TestQueueManagerJob _testQueueManagerJob;

    #endregion

    #region Constructor

    protected BaseSyntheticNodeSpecialTestJob(byte currentFileVersion, string cacheFileName)
      : base(currentFileVersion, cacheFileName, FileUtility.DirectoryCache, true)
    {
      // Starts at the 20-second quick retry so the job polls often until feeder data is ready;
      // DoWork moves it to 300 seconds after the first run that does work.
      RunFrequencySec = RunFrequencySecQuickRetry;
      AllowJobPoolControlOverRunFrequencySec = false;
    }

    #endregion

    #region Abstract

    /// <summary>
    /// Returning false makes CheckScheduledTestsForNewOrRemoved drop any existing entry for that
    /// test and skip adding one.
    /// </summary>
    internal abstract bool CanTestBeScheduled(ScheduleServerFeederTest test);

    /// <summary>
    /// Called by the reconciliation with isInstant false and the schedule test's change date for
    /// each newly seen test.
    /// </summary>
    protected abstract T CreateNewJobData(long testId, bool isInstant, DateTime changeDate);

    internal abstract int EnqueueTests();

    internal abstract int RefreshTargetNodes();

    /// <summary>
    /// Called for each item Synchronize accepted into the dictionary.
    /// </summary>
    internal abstract bool RemoveFromTestQueueManager(T data);

    #endregion

    #region Methods

    /// <summary>
    /// Decides readiness from the later of the next and most recent attempt times. Example with
    /// attemptFreqSec 3600, failureRetryFreqSec 300 and maxConsecutiveFailures 3: an attempt 600 s
    /// ago with 1 failure is ready. One 100 s ago is not. One 4000 s ago is ready and resets the
    /// failure count. A future time gives a negative difference, so it is not ready.
    /// </summary>
    public static bool IsReadyToEnqueue(DateTime utcNow, BaseSpecialTestRunData data, int attemptFreqSec, int failureRetryFreqSec, int maxConsecutiveFailures)
    {
      var ret = false;

      DateTime lastAttemptUtc = data.GreaterOfNextOrMostRecentAttemptUtc;

      // Never Attempted?
      if (!lastAttemptUtc.Equals(DateTime.MinValue))
      {
        // Just Attempted so try again after the failure retry time
        var totalDiffSecs = (utcNow - lastAttemptUtc).TotalSeconds;
        // Inside the attempt interval, only a failure retry is allowed, and only after the retry
        // delay and below the failure cap.
        if (totalDiffSecs < attemptFreqSec)
        {
          if (failureRetryFreqSec <= totalDiffSecs &&
              data.CountCurrentConsecutiveFailures < maxConsecutiveFailures)
          {
            ret = true;
          }
        }
        else
        {
          ret = true;
          // A full interval has passed, so the consecutive-failure count starts over; this call
          // has this side effect on data.
          data.ResetCountCurrentConsecutiveFailures();
        }
      }
      else
      {
        ret = true;
      }

      return ret;
    }

    public override bool DoWork()
    {
      // Returns false without touching state until the schedule feeder has filled its queue and
      // the test queue manager is non-empty.
      var didWork = _scheduleServerFeederTestJob.HasPopulatedTestQueue && 0 < _testQueueManagerJob.Count;
      if (didWork)
      {
        RefreshTargetNodes();

        CheckScheduledTestsForNewOrRemoved();
        EnqueueTests();

        ReadWrite(false);

        // One-time switch; later runs keep the 300-second frequency.
        if (RunFrequencySec == RunFrequencySecQuickRetry)
        {
          RunFrequencySec = RunFrequencySecNormal;
        }
      }

      return didWork;
    }

    protected override void Initialize()
    {
      _feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
      if (null == _feederSyntheticLocationJob)
      {
        throw new SingletonNotInitializedException("FeederSyntheticLocationJob");
      }

      _feederSyntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
      if (null == _feederSyntheticPopulationJob)
      {
        throw new SingletonNotInitializedException("FeederSyntheticPopulationJob");
      }

      // The as cast yields null when the feeder instance is not a ScheduleServerFeederTestJob; a
      // null here is tolerated only while unit testing.
      _scheduleServerFeederTestJob = FeederTestJob<ScheduleServerFeederTest>.Instance as ScheduleServerFeederTestJob;
      if (null == _scheduleServerFeederTestJob && !RandomizeUtility.IsDoingUnitTest)
      {
        throw new SingletonNotInitializedException("ScheduleServerFeederTestJob");
      }

      _synchronizerJob = SynchronizerJob.Instance;
      if (null == _synchronizerJob)
      {
        throw new SingletonNotInitializedException("SynchronizerJob");
      }

      _testQueueManagerJob = TestQueueManagerJob.Instance;
      if (null == _testQueueManagerJob)
      {
        throw new SingletonNotInitializedException("TestQueueManagerJob");
      }

      // Exceptions from base.Initialize are logged and not rethrown, so only the singleton checks
      // above make Initialize fail.
      try
      {
        base.Initialize();
      }
      catch(Exception ex)
      {
        Log?.Exception(ex);
      }
    }

    #region For Unit Test

    /// <summary>
    /// Replaces the whole dictionary under the same lock the other methods use.
    /// </summary>
    public void SetDictionaryForUnitTest(Dictionary<string, T> dictionary)
    {
      lock (_lockDictionary)
      {
        _dictionaryData = dictionary;
      }
    }

    #endregion

    /// <summary>
    /// Adds run data from another machine. Items from this machine, and items whose response is not
    /// newer than the held copy, are counted as duplicates and removed from listData in place. The
    /// i--/--countData pair keeps the index right after RemoveAt.
    /// </summary>
    public int Synchronize(List<T> listData, ref int countDuplicates, int machineId)
    {
      // Returns the number of entries added or replaced; afterwards listData holds only those
      // accepted items.
      int countAdded = 0;

      int countData = listData.Count;
      for (int i = 0; i < countData; i++)
      {
        var item = listData[i];

        if (!item.MachineId.Equals(machineId))
        {
          if (AddPrivate(item))
          {
            countAdded++;
            RemoveFromTestQueueManager(item);
          }
          else
          {
            ++countDuplicates;
            listData.RemoveAt(i--);
            --countData;
          }
        }
        else
        {
          ++countDuplicates;
          listData.RemoveAt(i--);
          --countData;
        }
      }

      return countAdded;
    }

    /// <summary>
    /// True when the key is new or the incoming MostRecentResponseUtc is strictly newer; an equal
    /// time counts as a duplicate.
    /// </summary>
    private bool AddPrivate(T item)
    {
      bool ret = true;

      string key = item.KeyString;
      lock (_lockDictionary)
      {
        if (_dictionaryData == null)
        {
          // Creates the dictionary on first use so a merge can run before any load.
          CreateDictionary();
        }

        T dictionaryItem;
        if (_dictionaryData.TryGetValue(key, out dictionaryItem))
        {
          // Existing is older, replace it with this one
          if (dictionaryItem.MostRecentResponseUtc < item.MostRecentResponseUtc)
          {
            _dictionaryData[key] = item;
          }
          else
          {
            ret = false;
          }
        }
        else
        {
          _dictionaryData[key] = item;
        }
      }

      return ret;
    }

    /// <summary>
    /// Counters for one reconciliation pass, used for the log line and returned to the caller.
    /// </summary>
    public class TestDeltaStats
    {
      private int _numRemoved;
      public int NumRemoved
      {
        get { return _numRemoved; }
        set { _numRemoved = value; }
      }
      private int _numChanged;
      public int NumChanged
      {
        get { return _numChanged; }
        set { _numChanged = value; }
      }
      private int _numAdded;
      public int NumAdded
      {
        get { return _numAdded; }
        set { _numAdded = value; }
      }
    }

    /// <summary>
    /// Keys that are kept get marked in dictionaryCheckedTests. Afterwards every unmarked entry is
    /// removed, including entries whose schedule test came back null. If the feeder returns no
    /// keys, nothing is marked and every held entry is removed.
    /// </summary>
    internal TestDeltaStats CheckScheduledTestsForNewOrRemoved()
    {
      var timer = new LoggerTimer(Log);
      var utcNow = timer.UtcStartTime;

      long[] idsScheduled = _scheduleServerFeederTestJob.GetDictionaryKeys();
      int numScheduled = null != idsScheduled ? idsScheduled.Length : 0;
      // Sized from the current entry count, for example 10 entries gives capacity 21.
      var dictionaryCheckedTests = new Dictionary<string, bool>(1 + 2 * Count);  // Capacity

      TestDeltaStats deltaStats = new TestDeltaStats();
      // Check each Schedule Server test for new or removed
      for (int i = 0; i < numScheduled; i++)
      {
        var id = idsScheduled[i];
        var scheduledTest = _scheduleServerFeederTestJob[id];
        if (scheduledTest != null)
        {
          string key = SyntheticUtility.GetTestKeyScheduled(id);
          var jobData = this[key];

          // Can't be scheduled, but still exists in the Synthetic Node environment ...
          if (!CanTestBeScheduled(scheduledTest))
          {
            if (null != jobData)
            {
              Remove(key);
              deltaStats.NumRemoved++;
            }
            continue;
          }

          // Was not already existent so ADD it
          if (jobData == null)
          {
            jobData = CreateNewJobData(id, false, scheduledTest.ChangeDate);
            Add(jobData);

            deltaStats.NumAdded++;
          }
          // Existing, but test definition has been changed
          else if (jobData.TestChangeDateUtc < scheduledTest.ChangeDate)
          {
            // A changed definition updates the change date and may only pull the next attempt
            // earlier.
            UpdateJobDataTimes(utcNow, deltaStats, scheduledTest, jobData);
          }

          if (null != jobData)
          {
            dictionaryCheckedTests[key] = true;
          }
        }
      }

      RemoveDeactivatedTests(dictionaryCheckedTests, deltaStats);

      if (0 < deltaStats.NumRemoved || 0 < deltaStats.NumChanged)
      {
        timer.Suffix = String.Format("removals={0}, test-changes={1}", deltaStats.NumRemoved, deltaStats.NumChanged);
      }
      timer.Counter = deltaStats.NumAdded;
      timer.Stop();

      return deltaStats;
    }

    /// <summary>
    /// The candidate time is the current hour plus TestId mod 60 minutes, moved on an hour if
    /// already past. Example: at 14:50, TestId 125 gives 14:05, which becomes 15:05. A held 16:00
    /// is replaced and counted. A held 15:00 is kept, though TestChangeDateUtc is still updated.
    /// </summary>
    private static void UpdateJobDataTimes(DateTime utcNow, TestDeltaStats deltaStats, ScheduleServerFeederTest feederTest, T jobData)
    {
      jobData.TestChangeDateUtc = feederTest.ChangeDate;

      // Determine the date/time of the next attempt on this job: 
      // next hour + the number of minutes that is it's ID mod 60
      var nextAttemptUtc = utcNow.Date.AddHours(utcNow.Hour).AddMinutes(jobData.TestId % 60);
      if (nextAttemptUtc < utcNow)
      {
        nextAttemptUtc = nextAttemptUtc.AddHours(1);
      }

      if (nextAttemptUtc < jobData.NextAttemptUtc)
      {
        jobData.NextAttemptUtc = nextAttemptUtc;
        deltaStats.NumChanged++;
      }
    }

    /// <summary>
    /// Keys are gathered under the lock first and removed afterwards, so the dictionary is not
    /// modified while it is enumerated.
    /// </summary>
    private void RemoveDeactivatedTests(Dictionary<string, bool> dictionaryChecked, TestDeltaStats deltaStats)
    {
      // Remove Any Tests that have been de-activated!
      if (0 < Count)
      {
        List<string> removeList = new List<string>();

        lock (_lockDictionary)
        {
          foreach (var kvp in _dictionaryData)
          {
            var key = kvp.Key;
            if (!dictionaryChecked.ContainsKey(key))
            {
              removeList.Add(key);
            }
          }
        }

        if (0 < removeList.Count)
        {
          int countToRemove = removeList.Count;
          for (int i = 0; i < countToRemove; i++)
          {
            Remove(removeList[i]);
            deltaStats.NumRemoved++;
          }
        }
      }
    }

    #endregion
  }
}
