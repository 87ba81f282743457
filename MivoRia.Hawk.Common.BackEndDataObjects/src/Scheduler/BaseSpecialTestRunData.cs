/*
 * Holds the scheduling state of one special test: last and next attempt times, last response time,
 * update and failure counts, the answering machine, and a short history of recent attempts. The
 * same state can be rendered as an HTML monitor table or filled with random values for tests.
 * Recording an attempt takes two calls in order: assigning MostRecentAttemptUtc queues an entry,
 * then IncrementCounters stamps success or failure on the newest queued entry. Called the other
 * way round, it stamps the previous attempt, or nothing if the queue is empty. Subclasses supply
 * cloning, version and machine randomization, and a final randomize hook. Most accessors take
 * _lockObject, but TestId, IsInstantaneous and TestChangeDateUtc do not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  /// <summary>
  /// Run state for one special test, keyed by test ID plus the instantaneous flag; most mutable
  /// state is guarded by _lockObject.
  /// </summary>
  public abstract class BaseSpecialTestRunData : BaseVersionedData, ICloneable, IEquatable<BaseSpecialTestRunData>, IKey, IRandomize
  {
    #region Properties

    public const string ClassName = "BaseSpecialTestRunData";
    /// <summary>
    /// Used as the queue capacity and as the upper bound for both the randomized streak count and
    /// the randomized history length, so changing it changes all three.
    /// </summary>
    public const int MaxNumMostRecentAttemptsKept = 5;

    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeCountCurrentConsecutiveFailuresKey = ClassName + ".CountCurrentConsecutiveFailures";
    public const string RandomizeCountFailuresKey = ClassName + ".CountFailures";
    public const string RandomizeCountUpdatesKey = ClassName + ".CountUpdates";
    public const string RandomizeTestIdKey = ClassName + ".TestId";
    public const string RandomizeMachineIdKey = ClassName + ".MachineId";
    public const string RandomizeMostRecentAttemptUtcKey = ClassName + ".MostRecentAttemptUtc";
    public const string RandomizeCountMostRecentAttemptDatesUtcKey = ClassName + ".CountMostRecentAttemptDatesUtc";
    public const string RandomizeMostRecentUpdateUtcKey = ClassName + ".MostRecentUpdateUtc";
    public const string RandomizeNextAttemptUtcKey = ClassName + ".NextAttemptUtc";
    public const string RandomizeTestChangeDateUtcKey = ClassName + ".TestChangeDateUtc";

    private static readonly RandomizeParameter RandomizeCountCurrentConsecutiveFailures = new RandomizeParameter(RandomizeCountCurrentConsecutiveFailuresKey, 0, MaxNumMostRecentAttemptsKept);
    private static readonly RandomizeParameter RandomizeCountFailures = new RandomizeParameter(RandomizeCountFailuresKey, 0, 20);
    private static readonly RandomizeParameter RandomizeCountUpdates = new RandomizeParameter(RandomizeCountUpdatesKey, 0, 500);
    private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 1000, 9999);
    protected static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter(RandomizeMachineIdKey, 0, 0, 0, 0, 1, 2, 3, 4);
    private static readonly RandomizeParameter RandomizeMostRecentAttemptUtc = new RandomizeParameter(RandomizeMostRecentAttemptUtcKey, 1, 20);
    /// <summary>
    /// This takes the MostRecentUpdate key, and the monitor table also labels the response time
    /// Most-Recent-Update.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMostRecentResponseUtc = new RandomizeParameter(RandomizeMostRecentUpdateUtcKey, 1, 100);
    private static readonly RandomizeParameter RandomizeNextAttemptUtc = new RandomizeParameter(RandomizeNextAttemptUtcKey, -20, -1);
    private static readonly RandomizeParameter RandomizeTestChangeDateUtc = new RandomizeParameter(RandomizeTestChangeDateUtcKey, 100, 1000);
    private static readonly RandomizeParameter RandomizeCountMostRecentAttemptDatesUtc = new RandomizeParameter(RandomizeCountMostRecentAttemptDatesUtcKey, 0, MaxNumMostRecentAttemptsKept);
    /// <summary>
    /// DateTime.MinValue means no attempt has been recorded.
    /// </summary>
    protected DateTime _mostRecentAttemptUtc;
    protected DateTime _testChangeDateUtc;
    /// <summary>
    /// Guards the counters, times, machine ID and queue; GetMonitorContent and IncrementCounters
    /// hold it across several reads or writes.
    /// </summary>
    protected object _lockObject = new object();
    /// <summary>
    /// Holds at most MaxNumMostRecentAttemptsKept (5) attempts, so a sixth attempt pushes the
    /// oldest out.
    /// </summary>
    protected FixedSizeQueue<DatedResult> _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(MaxNumMostRecentAttemptsKept);
    protected DateTime _mostRecentResponseUtc;
    protected DateTime _nextAttemptUtc;
    /// <summary>
    /// Failures in a row since the last success or reset. IsReadyToEnqueue compares it with a
    /// maximum to decide whether an early retry is allowed.
    /// </summary>
    protected byte _countCurrentConsecutiveFailures;
    protected int _countUpdates;
    /// <summary>
    /// Total failed responses; no method here resets it, unlike the streak count.
    /// </summary>
    protected int _countFailures;

    protected bool _isInstantaneous;

    protected int? _machineId;
    protected long _testId;

    // Scheduler
    #region Scheduled Test 
    public bool IsInstantaneous
    {
      get { return _isInstantaneous; }
      set { _isInstantaneous = value; }
    }

    /// <summary>
    /// The job dictionary stores entries under this value. Changing TestId or IsInstantaneous after
    /// an entry is stored makes KeyString differ from its dictionary key.
    /// </summary>
    public string KeyString { get { return SyntheticUtility.GetTestKey(TestId, _isInstantaneous); } }


    #endregion

    public byte CountCurrentConsecutiveFailures
    {
      get { lock (_lockObject) { return _countCurrentConsecutiveFailures; } }
    }

    public int CountFailures
    {
      get { lock (_lockObject) { return _countFailures; } }
    }

    public int CountUpdates
    {
      get { lock (_lockObject) { return _countUpdates; } }
    }

    /// <summary>
    /// The later of the two times, used as the reference point for deciding when the test is next
    /// due.
    /// </summary>
    public DateTime GreaterOfNextOrMostRecentAttemptUtc
    {
      get
      {
        lock (_lockObject)
        {
          // Example: last attempt at 10:00 and next attempt at 14:00 gives 14:00. While
          // NextAttemptUtc is still MinValue the last attempt wins, and the result is MinValue
          // only when both are.
          return _mostRecentAttemptUtc < _nextAttemptUtc ? _nextAttemptUtc : _mostRecentAttemptUtc;
        }
      }
    }

    public long TestId
    {
      get { return _testId; }
      set { _testId = value; }
    }

    public int? MachineId
    {
      // Null until set by this property, by HandleSuccessfulResponse or by subclass randomization;
      // the monitor shows a blank cell for null.
      get { lock (_lockObject) { return _machineId; } }
      set { lock (_lockObject) { _machineId = value; } }
    }

    /// <summary>
    /// Setting a real time also records a new AwaitingResponse entry in the recent-attempts queue;
    /// DateTime.MinValue only clears the time and adds nothing.
    /// </summary>
    public DateTime MostRecentAttemptUtc
    {
      get { lock (_lockObject) { return _mostRecentAttemptUtc; } }
      set
      {
        lock (_lockObject)
        {
          _mostRecentAttemptUtc = value;

          if (_mostRecentAttemptUtc != DateTime.MinValue)
          {
            _mostRecentAttemptDatesUtc.Enqueue(new DatedResult(value));
          }
        }
      }
    }

    public DateTime MostRecentResponseUtc
    {
      get { lock (_lockObject) { return _mostRecentResponseUtc; } }
      set { lock (_lockObject) { _mostRecentResponseUtc = value; } }
    }

    public DateTime NextAttemptUtc
    {
      get { lock (_lockObject) { return _nextAttemptUtc; } }
      set { lock (_lockObject) { _nextAttemptUtc = value; } }
    }

    public DateTime TestChangeDateUtc
    {
      get { return _testChangeDateUtc; }
      set { _testChangeDateUtc = value; }
    }

    public FixedSizeQueue<DatedResult> MostRecentAttemptDates
    {
      // The getter hands out the queue object itself, so the lock covers only reading the
      // reference. Enumerating it or enqueueing on it afterwards happens outside _lockObject.
      get { lock (_lockObject) { return _mostRecentAttemptDatesUtc; } }
      set { lock (_lockObject) { _mostRecentAttemptDatesUtc = value; } }
    }

    #region IKey

    public object Key { get { return KeyString; } }

    #endregion

    #endregion
    #region Constructor

    /// <summary>
    /// Needed for the new() constraint on the job class. Fields keep their defaults: MinValue
    /// times, a null machine and an empty queue.
    /// </summary>
    public BaseSpecialTestRunData()
    {
    }

    /// <summary>
    /// Counters start at zero and times at MinValue, so IsReadyToEnqueue treats the new test as
    /// never attempted and due at once.
    /// </summary>
    public BaseSpecialTestRunData(long testId, bool isInstantaneous, DateTime testChangeDate)
    {
      _isInstantaneous = isInstantaneous;
      _testId = testId;
      _testChangeDateUtc = testChangeDate;
    }

    /// <summary>
    /// Copies each field, then gives the clone its own attempts queue so that enqueueing on one
    /// never changes the other.
    /// </summary>
    public BaseSpecialTestRunData(BaseSpecialTestRunData copyFrom) : base(copyFrom)
    {
      _countCurrentConsecutiveFailures = copyFrom._countCurrentConsecutiveFailures;
      _countFailures = copyFrom._countFailures;
      _countUpdates = copyFrom._countUpdates;
      _isInstantaneous = copyFrom._isInstantaneous;
      _testId = copyFrom._testId;
      _mostRecentAttemptUtc = copyFrom._mostRecentAttemptUtc;
      _mostRecentResponseUtc = copyFrom._mostRecentResponseUtc;
      _nextAttemptUtc = copyFrom._nextAttemptUtc;
      _testChangeDateUtc = copyFrom._testChangeDateUtc;
      _machineId = copyFrom._machineId;

      // The queue of most recent attempts
      if (copyFrom._mostRecentAttemptDatesUtc?.Count > 0)
      {
        // Only a non-empty source queue is copied; a null or empty one leaves the fresh empty
        // queue from the field initializer.
        _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(copyFrom._mostRecentAttemptDatesUtc.ToArray(), MaxNumMostRecentAttemptsKept);
      }
    }

    #endregion
    #region Abstract

    public abstract object Clone();

    /// <summary>
    /// Randomize calls this before setting any other field.
    /// </summary>
    protected abstract void RandomizeVersionNumber(IDictionary<string, RandomizeParameter> parameters);

    protected abstract void RandomizeMachine(IDictionary<string, RandomizeParameter> parameters);

    /// <summary>
    /// Randomize calls this last, after every base field and the machine are set, so an override
    /// can depend on them.
    /// </summary>
    protected abstract void RandomizeHook(IDictionary<string, RandomizeParameter> parameters);

    #endregion
    #region IEquatable 

    /// <summary>
    /// A null or absent MachineId compares equal to 0 here.
    /// </summary>
    public bool Equals(BaseSpecialTestRunData other)
    {
      // Matches field by field after base.Equals, including the attempt queues through
      // ObjectUtility.Equals; no lock is taken while reading.
      return base.Equals(other) 
        && _testId.Equals(other._testId)
        && _countUpdates.Equals(other._countUpdates)
        && _countFailures.Equals(other._countFailures)
        && _isInstantaneous.Equals(other._isInstantaneous) 
        && _mostRecentResponseUtc.Equals(other._mostRecentResponseUtc)
        && _testChangeDateUtc.Equals(other._testChangeDateUtc)
        && _mostRecentAttemptUtc.Equals(other._mostRecentAttemptUtc)
        && _nextAttemptUtc.Equals(other._nextAttemptUtc)
        && _countCurrentConsecutiveFailures.Equals(other._countCurrentConsecutiveFailures)
        && (_machineId.GetValueOrDefault()).Equals(other._machineId.GetValueOrDefault())
        && ObjectUtility.Equals(_mostRecentAttemptDatesUtc, other._mostRecentAttemptDatesUtc);
    }

    #endregion

    #region Methods

    /// <summary>
    /// MinValue dates render as &amp;nbsp; rather than a formatted time.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var ret = new HtmlWriter();
      // The ID row always comes first; a subclass can replace it by overriding AppendIdHtml.
      AppendIdHtml(ret);

      #region Test Change Date

      ret.TableKeyValueRecord("Test-Change-Date (UTC)",
      !_testChangeDateUtc.Equals(DateTime.MinValue) ?
          DateTimeUtility.GetString(_testChangeDateUtc) :
          "&nbsp;"
      );

      #endregion

      // The remaining rows are read under one lock, so they show a single state, and
      // AppendMonitorContentHook also runs inside that lock.
      lock (_lockObject)
      {
        ret.TableKeyValueRecord("Is-Instantaneous?", _isInstantaneous);
        ret.TableKeyValueRecord("Count-Updates", _countUpdates);
        ret.TableKeyValueRecord("Count-Failures", _countFailures);


        // Only the attempt dates are listed, not their outcomes; the row is left out when there
        // are none.
        if (_mostRecentAttemptDatesUtc.Count > 0)
        {
            // These dates use the default DateTime text, not DateTimeUtility.GetString as the
            // other date rows do.
            string value =
              string.Join(HtmlUtility.Br(), _mostRecentAttemptDatesUtc.Select(x => x.DateUtc).ToList());
          ret.TableKeyValueRecord("Most-Recent-Attempts (UTC)", value);
        }

        ret.TableKeyValueRecord("Most-Recent-Update (UTC)", GetDateToHtmlString(_mostRecentResponseUtc));
        ret.TableKeyValueRecord("Next-Attempt (UTC)", GetDateToHtmlString(_nextAttemptUtc));
        ret.TableKeyValueRecord("Machine-ID", _machineId.HasValue ? _machineId.Value.ToString() : "&nbsp;");

        // This row appears only while a failure streak is running.
        if (0 < _countCurrentConsecutiveFailures)
        {
          ret.TableKeyValueRecord("Count-Current-Consecutive-Failures", _countCurrentConsecutiveFailures);
        }

        AppendMonitorContentHook(ret, format);
      }

      return ret.ToString();
    }

    protected virtual void AppendMonitorContentHook(HtmlWriter writer, MonitorFormat format)
    {
    }

    protected virtual void AppendIdHtml(HtmlWriter ret)
    {
      // Test-ID (links to TestQueue)
      ret.TableKeyValueRecord("Test-ID", FeederTestJob<ScheduleServerFeederTest>.Instance.GetMonitorAnchor(_testId));
    }

    #region IRandomize

    /// <summary>
    /// Order: version, then the base fields, then the machine, then the hook. The attempts queue is
    /// not randomized here; subclasses can call RandomizeMostRecentAttemptDates.
    /// </summary>
    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      RandomizeVersionNumber(parameters);

      _testId = RandomizeUtility.RandomInt(parameters, RandomizeTestId);
      _mostRecentAttemptUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeMostRecentAttemptUtc);
      _mostRecentResponseUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeMostRecentResponseUtc);
      _testChangeDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTestChangeDateUtc);
      _nextAttemptUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeNextAttemptUtc);

      _countCurrentConsecutiveFailures = RandomizeUtility.RandomByte(parameters, RandomizeCountCurrentConsecutiveFailures);
      _countUpdates = RandomizeUtility.RandomInt(parameters, RandomizeCountUpdates);
      _countFailures = RandomizeUtility.RandomInt(parameters, RandomizeCountFailures);

      // Cleared first so a subclass that does not set a machine leaves it null.
      _machineId = null;
      RandomizeMachine(parameters);

      RandomizeHook(parameters);
    }

    #endregion

    /// <summary>
    /// Shared by the update and next-attempt rows so both show an empty cell for MinValue.
    /// </summary>
    private string GetDateToHtmlString(DateTime date)
    {
      return date.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(date);
    }

    /// <summary>
    /// Callers are expected to hold _lockObject, since _machineId and _nextAttemptUtc are written
    /// directly here.
    /// </summary>
    protected void HandleSuccessfulResponse(DateTime utcNow, int machineId)
    {
      // The property setter takes _lockObject again. C# monitors are re-entrant, so a caller
      // already holding the lock does not deadlock.
      MostRecentResponseUtc = utcNow;
      _machineId = machineId;

      // After 24 hours go by following the most recent successful response, try again at the same time
      if (!_nextAttemptUtc.Equals(DateTime.MinValue))
      {
        // On the first success the else branch offsets by 12 plus TestId mod 24 hours. For
        // example, TestId 1000 gives 1000 % 24 = 16, so the next attempt is 28 h after utcNow; the
        // offset ranges from 12 to 35 h depending on the ID.
        _nextAttemptUtc = utcNow.AddHours(24);
      }
      else
      {
        // Set it up to try between 12 and 36 hours from now
        _nextAttemptUtc = utcNow.AddHours(12 + (_testId % 24));
      }
    }

    /// <summary>
    /// Success resets the consecutive-failure count; failure increases it along with the total
    /// failure count.
    /// </summary>
    public void IncrementCounters(bool isSuccess)
    {
      lock (_lockObject)
      {
        // The counters change even when no attempt is queued; only the outcome stamp below depends
        // on the queue.
        if (isSuccess)
        {
          _countUpdates++;
          // Example: three failures and then a success leaves CountFailures 3 higher, CountUpdates
          // 1 higher and the streak at 0.
          _countCurrentConsecutiveFailures = 0;
        }
        else
        {
          _countFailures++;
          // This is a byte, so it wraps to 0 after 255 failures in a row.
          _countCurrentConsecutiveFailures++;
        }

        // Mark response result as success or failure
        if (0 < _mostRecentAttemptDatesUtc.Count)
        {
          var lastDatedResult = _mostRecentAttemptDatesUtc.Last<DatedResult>();
          lastDatedResult.Result = (isSuccess) ? DatedResult.ResultState.Success : DatedResult.ResultState.Failed;
        }
      }
    }

    /// <summary>
    /// IsReadyToEnqueue calls this once the full attempt interval has passed, so a test that
    /// reached the failure limit gets a new run of early retries.
    /// </summary>
    public void ResetCountCurrentConsecutiveFailures()
    {
      lock (_lockObject)
      {
        _countCurrentConsecutiveFailures = 0;
      }
    }

    /// <summary>
    /// When the array read back is null, the current queue is kept unchanged.
    /// </summary>
    protected void ReadMostRecentAttemptDates(BinaryReader reader)
    {
      DatedResult[] datesUtc = null;
      BinaryFileUtility.ReadArray2(reader, ref datesUtc);

      // Make Fixed-Size Queue
      if (datesUtc != null)
      {
        _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(datesUtc, MaxNumMostRecentAttemptsKept);
      }
    }

    protected void RandomizeMostRecentAttemptDates(IDictionary<string, RandomizeParameter> parameters)
    {
      var datesUtc = new List<DatedResult>();

      // The list length comes from RandomizeCountMostRecentAttemptDatesUtc, whose bounds are 0 and
      // MaxNumMostRecentAttemptsKept. RandomizeList then fills that many DatedResult items.
      RandomizeUtility.RandomizeList(ref datesUtc, parameters,
          RandomizeUtility.RandomInt(parameters, RandomizeCountMostRecentAttemptDatesUtc));

      // Make Fixed-Size Queue
      _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(datesUtc, MaxNumMostRecentAttemptsKept);
    }

    #endregion
  }
}
