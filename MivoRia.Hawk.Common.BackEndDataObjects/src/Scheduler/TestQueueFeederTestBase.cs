using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  /// <summary>
  /// There are two classes derived from this:  
  /// 
  ///   (1) TestQueueFeederTestBulk.  This is used to hold a bulk of successive test times over an
  ///       interval within which there cannot be a time skip longer that the parameter value for
  ///       the maximum time to request tests ahead of schedule.  
  ///       
  ///   (2) TestQueueFeederTestSingle.  This is usually used to hold one test time within a window range.
  /// </summary>
  [Serializable]
  abstract public class TestQueueFeederTestBase : BaseVersionedData, IComparable<TestQueueFeederTestBase>, IEquatable<TestQueueFeederTestBase>, IKey, IRandomize
  {
    public const byte CurrentVersionValue = 2;

    public const string ClassName = "TestQueueFeederTestBase";
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeTestIdKey = ClassName + ".TestId";

    /// <summary>
    /// The version parameter only offers the current version, so randomized objects always use the
    /// current layout.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new (RandomizeVersionKey, new long[] { CurrentVersionValue });
    private static readonly RandomizeParameter RandomizeTestId = new (RandomizeTestIdKey, 1L, 10L);
    private const int MaxRandomId = 1000000;
    /// <summary>
    /// One Random is shared by every instance and guarded by _lockRand, because instances can be
    /// built on several threads.
    /// </summary>
    private static readonly Random _rand = new ();
    private static object _lockRand = new ();


    private int _index = -1;
    private long _testId;
    private int _randomId;
    private int _shiftId;

    /// <summary>
    /// Gets the feeder test's last node test time.  In the case of
    /// a bulk test, this is the LAST entry in the schedule report window times.
    /// </summary>
    abstract public TestQueueFeederTestTime LastTime { get; }

    /// <summary>
    /// Check to see if this object can accept requests within the "max delay" scan interval
    /// </summary>
    /// <param name="utcNowAheadOfSchedule"></param>
    /// <param name="maxDelaySec"></param>
    /// <returns></returns>
    abstract public TestQueueFeederTestTime GetTestTimeReadyForRequest(DateTime utcNowAheadOfSchedule, int maxDelaySec);

    /// <summary>
    /// The response time set is based on time for either an individual tests 
    /// or a range of tests.       
    /// 
    /// This method returns what tests was done because a simulated response time
    /// may encompass multple tests when a specific test window test cannot
    /// be found that corresponds to the response time.
    /// </summary>
    /// <param name="responseTime"></param>
    /// <param name="reportWindowTime"></param>
    /// <param name="isScheduleSlippageRecovered"></param>
    /// <returns></returns>
    abstract public TestQueueFeederTestTime SetResponseTime(DateTime responseTime, DateTime reportWindowTime, ref bool isScheduleSlippageRecovered);

    /// <summary>
    /// Synchronizing a node to a schedule envolves making sure a node has all the
    /// active (not-deleted) tests and has deleted all the tests that are no longer
    /// in the schedule.  However, the "active" tests sometimes may not match but
    /// are very close.  For example, the test time in the schedule is 12:00 but
    /// the schedule service remembers the test were actually run on the node at 
    /// 12:01.
    /// </summary>
    /// <param name="syncTestTime">
    /// The actual testtime for the machine, usually not exactly what was expected.
    /// </param>
    /// <param name="isDuplicate"></param>
    /// <returns></returns>
    abstract public bool Synchronize(TestQueueFeederTestTime syncTestTime, ref bool isDuplicate, out ScheduleSlippage slippage);

    #region Properties
    /// <summary>
    /// The (0-based) index into the list which should be the same as the
    /// MachineID, since many machines may be created and none get deleted.
    /// </summary>
    public int Index
    {
      get => _index;
      set => _index = value;
    }

    /// <summary>
    /// An object with no test time is never available for a request.
    /// </summary>
    public bool IsAvailableForRequest => LastTime?.IsAwaitingRequest ?? false;

    /// <summary>
    /// The time that test request was actually run
    /// </summary>
    public DateTime LastActualRuntime => LastTime?.ActualRuntime ?? DateTime.MinValue;

    /// <summary>
    /// The time expected scheduled for the next test request was provided (or will be provided
    /// in the case where this class holds multple test request times.
    /// </summary>
    public DateTime LastExpectedRuntime => LastTime?.ExpectedRuntime ?? DateTime.MinValue;

    /// <summary>
    /// For a latest (smaller) test window entry, this is the same as RuntimeExpected.  For
    /// a long (larger) test window entry, this is the same as the key.
    /// </summary>
    public DateTime LastReportWindowTime => LastTime?.ReportWindowTime ?? DateTime.MinValue;

    /// <summary>
    /// This provides the response time which should be geater than the last test time requested
    /// if differing from the report window.
    /// </summary>
    public DateTime LastResponseTime => LastTime?.ResponseTime ?? DateTime.MinValue;

    public long TestId
    {
      get
      {
        return _testId;
      }
      set
      {
        _testId = value;
      }
    }

    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    public object Key => _testId;
    #endregion

    #region Constructors
    public TestQueueFeederTestBase() : this(0)
    {
    }

    public TestQueueFeederTestBase(long testId)
    {
      _testId = testId;
      // Each instance gets a random id at construction. This spreads out the order of feeder tests
      // whose last times, shift ids and test ids would otherwise make them sort together.
      UpdateRandomId();
    }
    #endregion

    #region Static methods
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion

    #region IComparable<TestQueueFeederTestBase>
    /// <summary>
    /// The order is last time, then shift id, then random id, then test id. An object with a last
    /// time sorts before one without. Two objects without a last time compare equal.
    /// </summary>
    public int CompareTo(TestQueueFeederTestBase other)
    {
      int compare = 0;

      TestQueueFeederTestTime timeThis  = LastTime;
      TestQueueFeederTestTime timeOther = other.LastTime;
      if (null != timeThis)
      {
        if (null != timeOther)
        {
          compare = timeThis.CompareTo(timeOther);
          if (0 == compare)
          {
            compare = _shiftId.CompareTo(other._shiftId);
            if (0 == compare)
            {
              compare = _randomId.CompareTo(other._randomId);
              if (0 == compare)
              {
                compare = _testId.CompareTo(other._testId);
              }
            }
          }
        }
        else
        {
          compare = -1;
        }
      }
      else if (null != timeOther)
      {
        compare = 1;
      }

      return compare;
    }
    #endregion

    #region BaseVersionedData
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      // Derived classes append their fields in WriteNoEndOfRecord, so the end-of-record marker
      // follows all of them. ReadNoEndOfRecord must read the fields back in the same order.
      WriteNoEndOfRecord(writer);

      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    protected virtual void WriteNoEndOfRecord(BinaryWriter writer)
    {
      writer.Write(_testId);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      ReadNoEndOfRecord(reader);

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    protected virtual void ReadNoEndOfRecord(BinaryReader reader)
    {
      _testId = reader.ReadInt64();
    }
    #endregion

    #region MonitorBaseReadable
    public override string GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter();

      html.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<ScheduleServerFeederTest>.Instance, _testId));
      html.TableKeyValueRecord("Index", _index);
      html.TableKeyValueRecord("Shift-ID", _shiftId);
      html.TableKeyValueRecord("Random-ID", _randomId);

      return html.ToString();
    }
    #endregion

    #region IEquatable<TestQueueFeederTest>
    public bool Equals(TestQueueFeederTestBase other)
    {
      // Equality looks only at the base data and the test id. Times, index, shift and random id
      // are not compared.
      bool isEqual = base.Equals(other) &&
                     _testId.Equals(other._testId);

      return isEqual;
    }
    #endregion

    #region IRandomize
    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _testId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);
    }
    #endregion

    public void ApplyShift(int offset, int modulo)
    {
      // The shift id is (testId + offset) % modulo. For example, test id 17 with offset 5 and
      // modulo 10 gives 2. A negative sum gives a negative result, and modulo 0 throws.
      _shiftId = (int)((_testId + offset) % modulo);
    }

    #region Gets/Sets
    private void UpdateRandomId()
    {
      // During unit tests the random id stays 0, so ordering and output are deterministic.
      if (!RandomizeUtility.IsDoingUnitTest)
      {
        lock (_lockRand)
        {
          _randomId = _rand.Next(MaxRandomId);
        }
      }
    }
    #endregion
  }
}
