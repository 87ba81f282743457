/*
 * Holds the scheduling state for one test run: attempt, response and next-attempt times, success
 * and failure counters, a machine id, and a rolling queue of recent attempt times with their
 * outcomes. Most of this state is read and written under _lockObject. Setting MostRecentAttemptUtc
 * adds a pending DatedResult to the queue, and a later IncrementCounters call stamps the newest
 * entry as success or failure. The setter must therefore run before the counter update for the
 * outcome to land on the right attempt. Subclasses supply Clone, version and machine
 * randomization, and can add extra monitor rows through AppendMonitorContentHook.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public abstract class BaseSpecialTestRunData : BaseVersionedData, ICloneable, IEquatable<BaseSpecialTestRunData>, IKey, IRandomize
    {
        public const string ClassName = "BaseSpecialTestRunData";

        /// <summary>
        /// Capacity of the attempt queue; once an Enqueue pushes the count past this, the oldest
        /// entries are dropped.
        /// </summary>
        public const int MaxNumMostRecentAttemptsKept = 5;


        /// <summary>
        /// Named value ranges for Randomize; each name matches one of the public Key constants
        /// below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountCurrentConsecutiveFailures = new RandomizeParameter("BaseSpecialTestRunData.CountCurrentConsecutiveFailures", 0, 5);
        private static readonly RandomizeParameter RandomizeCountFailures = new RandomizeParameter("BaseSpecialTestRunData.CountFailures", 0, 20);
        private static readonly RandomizeParameter RandomizeCountUpdates = new RandomizeParameter("BaseSpecialTestRunData.CountUpdates", 0, 500);
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter("BaseSpecialTestRunData.TestId", 1000, 9999);
        /// <summary>
        /// Lists 0 four times among its eight entries, next to the ids 1 to 4.
        /// </summary>
        protected static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter("BaseSpecialTestRunData.MachineId", new long[] { 0, 0, 0, 0, 1, 2, 3, 4 });
        private static readonly RandomizeParameter RandomizeMostRecentAttemptUtc = new RandomizeParameter("BaseSpecialTestRunData.MostRecentAttemptUtc", 1, 20);
        /// <summary>
        /// Named after the MostRecentUpdateUtc key, although Randomize uses it to fill
        /// _mostRecentResponseUtc.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMostRecentResponseUtc = new RandomizeParameter("BaseSpecialTestRunData.MostRecentUpdateUtc", 1, 100);
        private static readonly RandomizeParameter RandomizeNextAttemptUtc = new RandomizeParameter("BaseSpecialTestRunData.NextAttemptUtc", -20, -1);
        private static readonly RandomizeParameter RandomizeTestChangeDateUtc = new RandomizeParameter("BaseSpecialTestRunData.TestChangeDateUtc", 100, 1000);
        private static readonly RandomizeParameter RandomizeCountMostRecentAttemptDatesUtc = new RandomizeParameter("BaseSpecialTestRunData.CountMostRecentAttemptDatesUtc", 0, 5);

        public const string RandomizeVersionKey = "BaseSpecialTestRunData.Version";
        public const string RandomizeCountCurrentConsecutiveFailuresKey = "BaseSpecialTestRunData.CountCurrentConsecutiveFailures";
        public const string RandomizeCountFailuresKey = "BaseSpecialTestRunData.CountFailures";
        public const string RandomizeCountUpdatesKey = "BaseSpecialTestRunData.CountUpdates";
        public const string RandomizeTestIdKey = "BaseSpecialTestRunData.TestId";
        public const string RandomizeMachineIdKey = "BaseSpecialTestRunData.MachineId";
        public const string RandomizeMostRecentAttemptUtcKey = "BaseSpecialTestRunData.MostRecentAttemptUtc";
        public const string RandomizeCountMostRecentAttemptDatesUtcKey = "BaseSpecialTestRunData.CountMostRecentAttemptDatesUtc";
        public const string RandomizeMostRecentUpdateUtcKey = "BaseSpecialTestRunData.MostRecentUpdateUtc";
        public const string RandomizeNextAttemptUtcKey = "BaseSpecialTestRunData.NextAttemptUtc";
        public const string RandomizeTestChangeDateUtcKey = "BaseSpecialTestRunData.TestChangeDateUtc";

        /// <summary>
        /// Guards the counters, the attempt, response and next-attempt times, the machine id and
        /// the queue reference. TestId, IsInstantaneous and TestChangeDateUtc are read and written
        /// without it.
        /// </summary>
        protected object _lockObject = new object();
        protected DateTime _mostRecentAttemptUtc;
        protected DateTime _testChangeDateUtc;
        protected DateTime _mostRecentResponseUtc;
        protected DateTime _nextAttemptUtc;

        /// <summary>
        /// Stored as a byte, so it holds 0 to 255; a success resets it to 0 and each failure adds
        /// one.
        /// </summary>
        protected byte _countCurrentConsecutiveFailures;
        protected int _countUpdates;
        protected int _countFailures;
        protected bool _isInstantaneous;

        protected int? _machineId;
        protected long _testId;
        protected FixedSizeQueue<DatedResult> _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(MaxNumMostRecentAttemptsKept);

        public bool IsInstantaneous
        {
            get { return _isInstantaneous; }
            set { _isInstantaneous = value; }
        }

        /// <summary>
        /// Built from TestId and IsInstantaneous, and also returned as Key, so changing either
        /// field changes the object's key.
        /// </summary>
        public string KeyString => SyntheticUtility.GetTestKey(TestId, _isInstantaneous);

        public byte CountCurrentConsecutiveFailures
        {
            get
            {
                lock (_lockObject)
                {
                    return _countCurrentConsecutiveFailures;
                }
            }
        }
        public int CountFailures
        {
            get
            {
                lock (_lockObject)
                {
                    return _countFailures;
                }
            }
        }
        public int CountUpdates
        {
            get
            {
                lock (_lockObject)
                {
                    return _countUpdates;
                }
            }
        }
        /// <summary>
        /// Returns the later of the two times. For example, a most recent attempt at 10:00 and a
        /// next attempt at 09:00 give 10:00; when both are equal, that shared value is returned.
        /// </summary>
        public DateTime GreaterOfNextOrMostRecentAttemptUtc
        {
            get
            {
                lock (_lockObject)
                {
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
            get
            {
                lock (_lockObject)
                {
                    return _machineId;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _machineId = value;
                }
            }
        }
        public DateTime MostRecentAttemptUtc
        {
            get
            {
                lock (_lockObject)
                {
                    return _mostRecentAttemptUtc;
                }
            }
            // DateTime.MinValue counts as "no attempt" and is not queued. Any other value, even a
            // repeat of the previous one, adds an AwaitingResponse entry, and the queue drops its
            // oldest entry once it holds more than five.
            set
            {
                lock (_lockObject)
                {
                    _mostRecentAttemptUtc = value;
                    if (_mostRecentAttemptUtc != DateTime.MinValue) _mostRecentAttemptDatesUtc.Enqueue(new DatedResult(value));
                }
            }
        }
        public DateTime MostRecentResponseUtc
        {
            get
            {
                lock (_lockObject)
                {
                    return _mostRecentResponseUtc;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _mostRecentResponseUtc = value;
                }
            }
        }
        public DateTime NextAttemptUtc
        {
            get
            {
                lock (_lockObject)
                {
                    return _nextAttemptUtc;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _nextAttemptUtc = value;
                }
            }
        }
        public DateTime TestChangeDateUtc
        {
            get { return _testChangeDateUtc; }
            set { _testChangeDateUtc = value; }
        }

        /// <summary>
        /// The getter returns the shared queue instance itself, so the lock covers only fetching
        /// the reference; reading the queue's contents afterwards happens outside _lockObject.
        /// </summary>
        public FixedSizeQueue<DatedResult> MostRecentAttemptDates
        {
            get
            {
                lock (_lockObject)
                {
                    return _mostRecentAttemptDatesUtc;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _mostRecentAttemptDatesUtc = value;
                }
            }
        }
        public abstract object Clone();

        protected abstract void RandomizeVersionNumber(IDictionary<string, RandomizeParameter> parameters);


        protected abstract void RandomizeMachine(IDictionary<string, RandomizeParameter> parameters);

        protected abstract void RandomizeHook(IDictionary<string, RandomizeParameter> parameters);

        public object Key => KeyString;

        public BaseSpecialTestRunData() : base() { }

        /// <summary>
        /// Sets only the test's identity and change date; the counters stay at zero and the other
        /// dates stay at DateTime.MinValue.
        /// </summary>
        public BaseSpecialTestRunData(long testId, bool isInstantaneous, DateTime testChangeDate)
          : base()
        {
            _isInstantaneous = isInstantaneous;
            _testId = testId;
            _testChangeDateUtc = testChangeDate;
        }

        /// <summary>
        /// The queue is rebuilt from an array, so the copy gets its own queue object but holds the
        /// same DatedResult instances as the source. If the source queue is null or empty, the copy
        /// keeps the empty queue created by its field initializer.
        /// </summary>
        public BaseSpecialTestRunData(BaseSpecialTestRunData copyFrom)
          : base(copyFrom)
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
                    if (copyFrom._mostRecentAttemptDatesUtc != null && copyFrom._mostRecentAttemptDatesUtc.Count > 0)
        _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(copyFrom._mostRecentAttemptDatesUtc.ToArray(), MaxNumMostRecentAttemptsKept);
        }

     

        /// <summary>
        /// Machine ids are compared through GetValueOrDefault, so null and 0 count as equal. For
        /// example, a null id on one side and 0 on the other pass this check.
        /// </summary>
        public bool Equals(BaseSpecialTestRunData other)
        {
            return
              base.Equals(other) &&
              _testId.Equals(other._testId) &&
              _countUpdates.Equals(other._countUpdates) &&
              _countFailures.Equals(other._countFailures) &&
              _isInstantaneous.Equals(other._isInstantaneous) &&
              _mostRecentResponseUtc.Equals(other._mostRecentResponseUtc) &&
              _testChangeDateUtc.Equals(other._testChangeDateUtc) &&
              _mostRecentAttemptUtc.Equals(other._mostRecentAttemptUtc) &&
              _nextAttemptUtc.Equals(other._nextAttemptUtc) &&
              _countCurrentConsecutiveFailures.Equals(other._countCurrentConsecutiveFailures) &&

              _machineId.GetValueOrDefault().Equals(other._machineId.GetValueOrDefault()) &&
              ObjectUtility.Equals(_mostRecentAttemptDatesUtc, other._mostRecentAttemptDatesUtc);
        }

        /// <summary>
        /// Writes one HTML key/value row per field, with a non-breaking space for dates still at
        /// DateTime.MinValue. Recent attempts are joined with HTML line breaks, and consecutive
        /// failures appear only when non-zero. AppendMonitorContentHook runs while _lockObject is
        /// held.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter ret = new HtmlWriter();
            AppendIdHtml(ret);
            ret.TableKeyValueRecord("Test-Change-Date (UTC)", !_testChangeDateUtc.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(_testChangeDateUtc) : "&nbsp;");
            lock (_lockObject)
            {
                ret.TableKeyValueRecord("Is-Instantaneous?", _isInstantaneous);
                ret.TableKeyValueRecord("Count-Updates", _countUpdates);
                ret.TableKeyValueRecord("Count-Failures", _countFailures);

                if (_mostRecentAttemptDatesUtc.Count > 0)
                {
                    var dateStrings = string.Join(HtmlUtility.Br(), _mostRecentAttemptDatesUtc.Select(x => x.DateUtc).ToList());

                    ret.TableKeyValueRecord("Most-Recent-Attempts (UTC)", dateStrings);
                }

                ret.TableKeyValueRecord("Most-Recent-Update (UTC)", GetDateToHtmlString(_mostRecentResponseUtc));
                ret.TableKeyValueRecord("Next-Attempt (UTC)", GetDateToHtmlString(_nextAttemptUtc));

                ret.TableKeyValueRecord("Machine-ID", _machineId.HasValue ? _machineId.Value.ToString() : "&nbsp;");
                if (0 < _countCurrentConsecutiveFailures)
                    ret.TableKeyValueRecord("Count-Current-Consecutive-Failures", _countCurrentConsecutiveFailures);

                AppendMonitorContentHook(ret, format);
            }
            return ret.ToString();
        }
        protected virtual void AppendMonitorContentHook(HtmlWriter writer, MonitorFormat format)
        {

        }
        /// <summary>
        /// Writes the Test-ID row as a monitor anchor for the test's feeder job; subclasses can
        /// override it to change the identity rows.
        /// </summary>
        protected virtual void AppendIdHtml(HtmlWriter ret)
        {
            ret.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<ScheduleServerFeederTest>.Instance, TestId));
        }

        /// <summary>
        /// The version is randomized first and the subclass hook runs last, so the hook can read or
        /// replace the base fields. _machineId is cleared before RandomizeMachine, so a subclass
        /// that sets nothing leaves it null. IsInstantaneous and the attempt queue are left
        /// unchanged here; RandomizeMostRecentAttemptDates fills the queue separately.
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

            _machineId = null;
            RandomizeMachine(parameters);

            RandomizeHook(parameters);
        }
        private string GetDateToHtmlString(DateTime date)
        {
            return !date.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(date) : "&nbsp;";
        }

        /// <summary>
        /// The first scheduling, when _nextAttemptUtc is still DateTime.MinValue, spreads tests
        /// across 12 to 35 hours by test id. For example, test id 1037 gives 1037 % 24 = 5, so the
        /// next attempt is 17 hours after utcNow. Later successes schedule 24 hours ahead.
        /// </summary>
        protected void HandleSuccessfulResponse(DateTime utcNow, int machineId)
        {
            MostRecentResponseUtc = utcNow;
            _machineId = machineId;

            if (!_nextAttemptUtc.Equals(DateTime.MinValue))
                _nextAttemptUtc = utcNow.AddHours(24D);
            else
                _nextAttemptUtc = utcNow.AddHours((12D + (_testId % 24)));
        }

        /// <summary>
        /// On success, this adds to the update count and resets the consecutive failures; on
        /// failure, it adds to both failure counts. The newest queued attempt is then marked in
        /// place, because DatedResult is a class. If no attempt has been queued, no entry is
        /// marked.
        /// </summary>
        public void IncrementCounters(bool isSuccess)
        {
            lock (_lockObject)
            {
                if (isSuccess)
                {
                    _countUpdates++;
                    _countCurrentConsecutiveFailures = 0;
                }
                else
                {
                    _countFailures++;
                    _countCurrentConsecutiveFailures++;

                }

                if (0 < _mostRecentAttemptDatesUtc.Count)
                {
                    // Queue enumeration runs from oldest to newest, so Last returns the most
                    // recently enqueued attempt.
                    DatedResult x = _mostRecentAttemptDatesUtc.Last();

                    x.Result = isSuccess ? DatedResult.ResultState.Success : DatedResult.ResultState.Failed;
                }
            }
        }

        public void ResetCountCurrentConsecutiveFailures()
        {
            lock (_lockObject)
            {
                _countCurrentConsecutiveFailures = 0;
            }
        }

        /// <summary>
        /// A null array read from the stream keeps the current queue. A non-null array replaces it,
        /// and its contents are taken as they are, without trimming to the five-entry cap.
        /// </summary>
        protected void ReadMostRecentAttemptDates(System.IO.BinaryReader reader)
        {
            DatedResult[] array = null;
            BinaryFileUtility.ReadArray2(reader, ref array);
            if (array != null)
                _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult> (array, MaxNumMostRecentAttemptsKept);
        }

        /// <summary>
        /// Draws an entry count from the 0 to 5 range, fills a list with that many randomized
        /// DatedResult items, and swaps the list in as the new queue.
        /// </summary>
        protected void RandomizeMostRecentAttemptDates(IDictionary<string, RandomizeParameter> parameters)
        {
            List<DatedResult> list = new List<DatedResult>();
            RandomizeUtility.RandomizeList<DatedResult>(ref list, parameters, RandomizeUtility.RandomInt(parameters, BaseSpecialTestRunData.RandomizeCountMostRecentAttemptDatesUtc), true);
            _mostRecentAttemptDatesUtc = new FixedSizeQueue<DatedResult>(list, MaxNumMostRecentAttemptsKept);
        }

    }
}
