using System;
using System.IO;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  /// <summary>
  /// This object is used to maintain a bulk or parceled staggered test times over a schedule.
  /// For example, if the scheduler starts a world wide test to all nodes, all the nodes can
  /// not get the request at the same time.  The scheduler determines how time is staggered
  /// between the starting first node test based on the first node in the schedule.  That
  /// time is available to all the other nodes which calculate when it needs to start, usually
  /// some fixed amount of time greater than starting node, and all other additional delays,
  /// sometimes moving to the next second for example, until the testing starts on the other
  /// many nodes.
  /// </summary>
  public class TestQueueFeederTestBulk : TestQueueFeederTestBase, IComparable<TestQueueFeederTestBulk>, IEquatable<TestQueueFeederTestBulk>
  {
    public const byte CurrentVersionBulkValue = 1;
    public const string ClassName = "TestQueueFeederTest";
    public const string RandomizeVersionBulkKey = ClassName + ".Version";
    public const string RandomizeCountTimesKey = ClassName + ".CountTimes";

    /// <summary>
    /// A number of variable used to make sure there are at least a few
    /// test times in the list.
    /// </summary>
    const int MaxPreviousTimes = 5;
    private static readonly RandomizeParameter RandomizeVersion = new (RandomizeVersionBulkKey, new long[] { CurrentVersionBulkValue });
    /// <summary>
    /// The count of randomized times is drawn from 0 to MaxPreviousTimes.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountTimes = new (RandomizeCountTimesKey, 0, MaxPreviousTimes);


    private byte _versionBulk = 1;
    /// <summary>
    /// Keyed by report window time, so the last entry is always the latest window. The dictionary
    /// is accessed only under _lockDictionary.
    /// </summary>
    SortedDictionary<DateTime, TestQueueFeederTestTime> _dictionaryTestTime;
    object _lockDictionary = new object();



    /// <summary>
    /// The version for the feeder test.
    /// </summary>
    public byte VersionFeederTest
    {
      get => _versionBulk;
      set => _versionBulk = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionBulkValue);
    }

    /// <summary>
    /// Number of times in the sorted dictionary determined by the report window time.
    /// </summary>
    public int CountTimes
    {
      get
      {
        lock (_lockDictionary)
        {
          return _dictionaryTestTime.Count;
        }
      }
    }

    /// <summary>
    /// Returns the last test time in the dictionary, which corresponds (or
    /// should) correspond to the last schedule report window time.  Since the 
    /// list is SORTED, the last key should be the last report window time
    /// as well as the greatest report window time.  However, the "test time" being
    /// returned here may or may not have the same report window time.  Instead,
    /// this is the last test time as stored in the feeder which corresponds 
    /// to the maximum report window time.
    /// </summary>
    public override TestQueueFeederTestTime LastTime
    {
      get
      {
        lock (_lockDictionary)
        {
          // Last() is a LINQ call that walks the sorted dictionary, so its cost grows with the
          // count.
          return _dictionaryTestTime.Count > 0 ? _dictionaryTestTime.Last().Value : null;
        }
      }
    }

    #region Constructors
    public TestQueueFeederTestBulk() : this(0)
    {
    }

    public TestQueueFeederTestBulk(long testId) : base(testId)
    {
      _dictionaryTestTime = new SortedDictionary<DateTime, TestQueueFeederTestTime>();
    }
    #endregion

    #region Static methods
    public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      var parametersNew = TestQueueFeederTestBase.GetVersionParameters(version, parameters);

      return RandomizeUtility.GetVersionParameters(version, parametersNew, CurrentVersionBulkValue, RandomizeVersionBulkKey);
    }
    #endregion

    #region BaseVersionedData
    protected override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);

      writer.Write(_versionBulk);
      lock (_lockDictionary)
      {
        // The count is written as an unsigned 16-bit value and read back as a signed one, so it
        // only round-trips below 32768 entries.
        writer.Write((UInt16)_dictionaryTestTime.Count);
        foreach (TestQueueFeederTestTime test in _dictionaryTestTime.Values)
        {
          test.Write(writer);
        }
      }
    }

    protected override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);

      _versionBulk = reader.ReadByte();

      int count = reader.ReadInt16();
      // Entries are read into a new dictionary and swapped in under the lock, so readers never see
      // a half-filled dictionary. Entries with a duplicate window time keep the last one read.
      var dictionaryTestTime = new SortedDictionary<DateTime, TestQueueFeederTestTime>();
      for (int index = 0; index < count; index++)
      {
        var test = new TestQueueFeederTestTime();
        test.Read(reader);
        dictionaryTestTime[test.ReportWindowTime] = test;
      }

      lock (_lockDictionary)
      {
        _dictionaryTestTime = dictionaryTestTime;
      }
    }
    #endregion
    public override string GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter();
      html.Append(base.GetMonitorContent(format));
      html.TableKeyValueRecord("Version-Bulk", _versionBulk);
      lock (_lockDictionary)
      {
        html.TableKeyValueRecord("Test-Times", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryTestTime.Values));
      }
      return html.ToString();
    }

    #region IEquatable<TestQueueFeederTest>
    public bool Equals(TestQueueFeederTestBulk other)
    {
      bool isEqual = base.Equals(other) &&
                     _versionBulk.Equals(other._versionBulk) &&
                     CountTimes.Equals(other.CountTimes);

      if (isEqual)
      {
        // The counts are already known to be equal, so checking every key of this dictionary in
        // the other one is enough.
        foreach (var key_value in _dictionaryTestTime)
        {
          isEqual = other._dictionaryTestTime.TryGetValue(key_value.Key, out TestQueueFeederTestTime time) &&
                    key_value.Value.Equals(time);
          if (!isEqual)
          {
            break;
          }
        }
      }

      return isEqual;
    }
    #endregion
    #region IComparable<TestQueueFeederTest>
    public int CompareTo(TestQueueFeederTestBulk other)
    {
      return base.CompareTo(other);
    }
    #endregion

    #region IRandomize
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      base.Randomize(parameters);

      _versionBulk = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      _dictionaryTestTime.Clear();
      int count = RandomizeUtility.RandomInt(parameters, RandomizeCountTimes);
      for (int index = 0; index < count; index++)
      {
        TestQueueFeederTestTime time = RandomizeUtility.RandomizeObject<TestQueueFeederTestTime>(parameters);
        // Randomized times can repeat a window time. Repeats are dropped, so the count can come
        // out smaller than the number drawn.
        if (!_dictionaryTestTime.ContainsKey(time.ReportWindowTime))
        {
          _dictionaryTestTime.Add(time.ReportWindowTime, time);
        }
      }
    }
    #endregion

    public override TestQueueFeederTestTime GetTestTimeReadyForRequest(DateTime utcNowAheadOfSchedule, int maxDelaySec)
    {
      TestQueueFeederTestTime foundTime = null;

      lock (_lockDictionary)
      {
        foreach (var time in _dictionaryTestTime.Values)
        {
          // Entries come in ascending window order. The scan stops at the first entry that is
          // still in the future, and skips entries at least maxDelaySec late. Only an awaiting
          // entry before that point is returned.
          var spanDelay = (utcNowAheadOfSchedule - time.ExpectedRuntime).TotalSeconds;
          if (0 > spanDelay)
          {
            break;
          }
          if (spanDelay >= maxDelaySec)
          {
            continue;
          }
          if (time.IsAwaitingRequest)
          {
            foundTime = time;
            break;
          }
        }
      }

      return foundTime;
    }

    public override TestQueueFeederTestTime SetResponseTime(DateTime responseTime, DateTime reportWindowTime, ref bool isScheduleSlippageRecovered)
    {
      TestQueueFeederTestTime test;

      lock (_lockDictionary)
      {
        if (_dictionaryTestTime.TryGetValue(reportWindowTime, out test))
        {
          if (!test.SetResponseTime(responseTime, reportWindowTime, ref isScheduleSlippageRecovered))
          {
            test = null;
          }
        }
        else
        {
          // With no exact key match, the given window time may be an earlier one that carries only
          // hour and minute. The first awaiting-response entry later than it is truncated to
          // minute precision. If that truncated value matches, the response goes to that entry.
          // Either way, the search stops at that first later entry.
          test = null;

          // Now here is a tricky case where the schedule report window time (or qualified key)
          // may contain only part of the date because an entry in the feeder test queue may come
          // before the schedule slippage is recovered.  Maybe within the same day or a different day.
          // Since the schedule report window time is a HH:mm format, it must be a time earlier (in time)
          // in the same day so some tweaking is needed.  Once we determine what the earlier
          // reportWindowTime is, the responseTime will match some earlier time in the key-value
          // stored in the class.
          //          
          foreach (var time in _dictionaryTestTime.Values) 
          {
            if (time.IsAwaitingResponse)
            {
              var reportWindowTimeExpected = time.ReportWindowTime;
              if (reportWindowTimeExpected > reportWindowTime)
              {
                var reportWindowTimePossible = reportWindowTimeExpected.Date.AddHours(reportWindowTimeExpected.Hour).AddMinutes(reportWindowTimeExpected.Minute);
                if (reportWindowTimePossible == reportWindowTime)
                {
                  if (time.SetResponseTime(responseTime, reportWindowTimeExpected, ref isScheduleSlippageRecovered))
                  {
                    test = time;
                  }
                }

                break;
              }
            }
          }
        }
      }
      return test;
    }

    /// <summary>
    /// This function puts the time in the list OR updated it if it exists.
    /// 
    /// True is returned if the time is either added or updated.
    /// </summary>
    /// <param name="time"></param>
    /// <param name="isDuplicate"></param>
    /// <returns></returns>
    public override bool Synchronize(TestQueueFeederTestTime syncTestTime, ref bool isDuplicate, out ScheduleSlippage slippage)
    {
      bool isSynchronized = false;

      DateTime reportWindowTime = syncTestTime.ReportWindowTime;

      slippage = 0;

      lock (_lockDictionary)
      {
        if (_dictionaryTestTime.TryGetValue(reportWindowTime, out TestQueueFeederTestTime testTime))
        {
          // An existing window counts as recovered slippage only when Update reports a change.
          isSynchronized = testTime.Update(syncTestTime, ref isDuplicate);
          if (isSynchronized)
          {
            slippage = ScheduleSlippage.Recovered;
          }
        }
        else if (LastReportWindowTime < reportWindowTime)
        {
          isSynchronized = true;
          _dictionaryTestTime[reportWindowTime] = new TestQueueFeederTestTime(syncTestTime);
          if (0 < syncTestTime.MachineIdResponse)
          {
            // This gets compared to the LastReportWindowTime which is initially MinValue for one.  But if the last test, may have an expected runtime
            // of MinValue because the slippage recovery check will reset that value to a valid time.  However, the last report window time will still
            // be the value of the key that was recorded so in sync with this test just recorded which is detected as less than the current last key.
            slippage = ScheduleSlippage.Recovered;
          }
        }
      }

      return isSynchronized;
    }

    /// <summary>
    /// This function is called whenever getting a new schedule
    /// that resends an already issued request to a node.  This
    /// would usually occur when th node is too busy to respond
    /// or the communications take too long.
    /// 
    /// The idea is that time was lost, so it is sent again after these
    /// times have been compared WITHOUT setting the actual runtime
    /// to make sure results are unique.  The effect is to reset
    /// the actual runtime to MinValue so that the the set response
    /// is not considered a duplicate.
    /// </summary>
    /// <param name="listTimes"></param>
    /// <param name="countResponseRetrySlippage"></param>
    public void AddOrUpdateScheduleTests(List<TestQueueFeederTestTime> listTimes, ref int countResponseRetrySlippage, DateTime utcNow)
    {
      // A null list is treated as empty.
      int countTimes = listTimes?.Count ?? 0;

      lock (_lockDictionary)
      {
        for (int index = 0; index < countTimes; index++)
        {
          var time = listTimes[index];
          // Times with no expected runtime are skipped.
          if (!time.ExpectedRuntime.Equals(DateTime.MinValue))
          {
            var reportWindowTime = time.ReportWindowTime;
            if (!_dictionaryTestTime.TryGetValue(reportWindowTime, out TestQueueFeederTestTime timeCompare))
            {
              _dictionaryTestTime[reportWindowTime] = time;
            }
            else
            {
              // The incoming time is a resend of a window that is already stored. The stored
              // entry's actual time is reset so the next response is not taken as a duplicate.
              timeCompare.ResetActualTime();
              countResponseRetrySlippage++;
            }
          }
        }
      }
    }

    public void ReorganizeTests(
      DateTime utcNow, 
      DateTime utcEntryPoint,
      TimeSpan spanMaxRequestTime, 
      TimeSpan spanMaxResponseTime,
      ref int countResponseTimeFound,
      ref int countExpectedRunTimeTooOld,
      ref int countResponseTimeTooLong,
      ref int countAvailableForRequests,
      ref int countReadyForRequests)
    {  
      // Keys are collected first and removed after the loop, because a SortedDictionary cannot be
      // changed while it is being enumerated.
      LinkedList<DateTime> listRemove = new LinkedList<DateTime>();
      lock(_lockDictionary)
      {
        foreach (var key_value in _dictionaryTestTime)
        {
          var test = key_value.Value;
          // Removal checks run in this order: never requested and too old, then response too long,
          // then response received. Each entry is counted in only one bucket.
          if (test.ActualRuntime.Equals(DateTime.MinValue) && test.CheckExpectedRuntimeTooOld(utcNow, spanMaxRequestTime))
          {
            countExpectedRunTimeTooOld++;
            listRemove.AddLast(key_value.Key);
          }
          else if (test.CheckResponseTimeTooLong(utcNow, spanMaxResponseTime))
          {
            countResponseTimeTooLong++;
            listRemove.AddLast(key_value.Key);
          }
          else if (!test.ResponseTime.Equals(DateTime.MinValue))
          {
            countResponseTimeFound++;
            listRemove.AddLast(key_value.Key);
          }
          else if (test.IsAwaitingRequest)
          {
            countAvailableForRequests++;
            // Entries that are still kept and due by the entry point are counted as ready. Nothing
            // is removed for them.
            if (test.ExpectedRuntime <= utcEntryPoint)
            {
              countReadyForRequests++;
            }
          }
        }

        foreach (var key in listRemove)
        {
          _dictionaryTestTime.Remove(key);
        }
      }
    }
  }
}
