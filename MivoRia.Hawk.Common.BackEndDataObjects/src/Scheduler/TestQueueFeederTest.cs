/*
 * Tracks the recent scheduled runs of one test as a list of run entries, kept newest first and
 * capped at MaxPreviousTimes. From that list it decides when a run may be requested, whether the
 * schedule slipped, and which run a response belongs to. UpdateExpectedRuntime adds or adjusts the
 * newest entry from the schedule, SetActualRuntime stamps it when a request is sent, and
 * SetResponseTime matches a response by report window; Synchronize merges an entry received from
 * elsewhere. Methods acting on the current run read only index 0, while the retry checks scan the
 * older entries from index 1. Binary, monitor, equality and randomize support call the base class
 * first and then handle the local version byte and the list.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    [Serializable]
    public class TestQueueFeederTest
        : TestQueueFeederTestBase
        , IComparable<TestQueueFeederTest>
        , IEquatable<TestQueueFeederTest>
    {
        public const byte CurrentVersionRegularValue = 1;

        public const string ClassName = "TestQueueFeederTest";

        public const string RandomizeVersionRegularKey = ClassName + ".Version";

        public const string RandomizeCountTimesKey = ClassName + ".CountTimes";

        /// <summary>
        /// Cap on stored entries; every insertion that can grow the list past it trims the list
        /// back, dropping the oldest entries at the end.
        /// </summary>
        internal const int MaxPreviousTimes = 5;

        private static readonly RandomizeParameter RandomizeVersion =
                new RandomizeParameter(RandomizeVersionRegularKey, CurrentVersionRegularValue);

        /// <summary>
        /// Bounds the randomized list length by 0 and MaxPreviousTimes, so generated data stays
        /// within the cap.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTimes =
                new RandomizeParameter(RandomizeCountTimesKey, 0, MaxPreviousTimes);

        private byte _versionRegular = CurrentVersionRegularValue;

        /// <summary>
        /// Kept in descending report-window order: index 0 is the current run returned by LastTime,
        /// and GetTime's early exit depends on this order.
        /// </summary>
        private List<TestQueueFeederTestTime> _listTimes = new List<TestQueueFeederTestTime>();

        /// <summary>
        /// Per-record version byte; it reaches the binary stream only when the base Version exceeds
        /// CurrentVersionRegularValue.
        /// </summary>
        public byte VersionFeederTest
        {
            get { return _versionRegular; }
            set
            { _versionRegular = ValidateVersionForReading(value, CurrentVersionRegularValue); }
        }

        public int CountTimes
        { get { return _listTimes.Count; } }

        /// <summary>
        /// True only with at least two entries whose newest window is strictly later than the
        /// second and no more than two minutes after it: 10:05 against 10:04 gives 1 minute and
        /// true, 10:05 against 10:00 gives 5 and false, and equal windows give false.
        /// </summary>
        public bool IsMinuteFrequency
        {
            get
            {
                bool isMinute = false;
                if (1 < _listTimes.Count)
                {
                    DateTime latest = _listTimes[0].ReportWindowTime;
                    DateTime previous = _listTimes[1].ReportWindowTime;
                    if (latest > previous)
                    {
                        isMinute = (latest - previous).TotalMinutes <= 2;
                    }
                }
                return isMinute;
            }
        }

        /// <summary>
        /// Null when the list is empty; otherwise the entry with the latest report window.
        /// </summary>
        public override TestQueueFeederTestTime LastTime
        { get { return 0 < _listTimes.Count ? _listTimes[0] : null; } }

        public TestQueueFeederTest()
            : this(0)
        {
        }

        public TestQueueFeederTest(long testId)
            : base(testId)
        {
        }

        /// <summary>
        /// Applies the base class's version filtering first, then this class's own version key to
        /// that result, so both layers see the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> versionParameters =
                TestQueueFeederTestBase.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters,
                CurrentVersionRegularValue, RandomizeVersionRegularKey);
        }

        protected override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // ReadNoEndOfRecord tests the same condition, so the two must change together or the
            // version byte and the list read out of step.
            if (Version > CurrentVersionRegularValue)
            {
                writer.Write(_versionRegular);
            }

            // The list follows the optional version byte; reading takes them in the same order.
            BinaryFileUtility.WriteCollection1(writer, _listTimes);
        }

        protected override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            if (Version > CurrentVersionRegularValue)
            {
                _versionRegular = reader.ReadByte();
            }

            BinaryFileUtility.ReadList1(reader, ref _listTimes);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorContent(format))
                .TableKeyValueRecord("Version-Regular", _versionRegular)
                .TableKeyValueRecord("Last-Times", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listTimes));
            return writer.ToString();
        }

        /// <summary>
        /// Entry order does not affect the result, because the element comparison below runs on
        /// sorted copies; lists of different length fail before any sorting.
        /// </summary>
        public bool Equals(TestQueueFeederTest other)
        {
            bool isEqual = base.Equals(other)
                        && _versionRegular.Equals(other._versionRegular)
                        && CountTimes.Equals(other.CountTimes);
            int count = CountTimes;
            if (isEqual && 0 < count)
            {
                // Sorted copies of both lists are compared element-wise, so the newest-first
                // order other methods rely on is kept.
                List<TestQueueFeederTestTime> mine = new List<TestQueueFeederTestTime>(_listTimes);
                List<TestQueueFeederTestTime> theirs = new List<TestQueueFeederTestTime>(other._listTimes);
                mine.Sort();
                theirs.Sort();
                for (int i = 0; i < count; i++)
                {
                    isEqual = mine[i].Equals(theirs[i]);
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }

            return isEqual;
        }

        /// <summary>
        /// Orders by the base data alone; the version byte and the run list play no part.
        /// </summary>
        public int CompareTo(TestQueueFeederTest other)
        {
            return base.CompareTo(other);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            _versionRegular = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // The list length is drawn from RandomizeCountTimes before the list itself is
            // randomized.
            RandomizeUtility.RandomizeList(ref _listTimes, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountTimes), true);
        }

        /// <summary>
        /// Returns the current run only while 0 &lt;= now minus expected runtime &lt; maxDelaySec:
        /// expected 10:00:00 with maxDelaySec 60 is returned at 10:00:30 (30 s), but not at
        /// 09:59:50 (-10 s) or 10:01:00 (60 s). The result is null when the list is empty.
        /// </summary>
        public override TestQueueFeederTestTime GetTestTimeReadyForRequest(DateTime utcNowAheadOfSchedule, int maxDelaySec)
        {
            TestQueueFeederTestTime lastTime = LastTime;
            if (null != lastTime)
            {
                double diffExpectedRunTimeSec = (utcNowAheadOfSchedule - lastTime.ExpectedRuntime).TotalSeconds;
                if (0 > diffExpectedRunTimeSec
                 || maxDelaySec <= diffExpectedRunTimeSec)
                {
                    lastTime = null;
                }
            }
            return lastTime;
        }

        /// <summary>
        /// Matches the response by exact report window via GetTime. Returns null when no entry has
        /// that window or the entry rejects the response; the recovered flag is changed only inside
        /// the entry's own SetResponseTime.
        /// </summary>
        public override TestQueueFeederTestTime SetResponseTime(DateTime responseTime, DateTime reportWindowTime, ref bool isScheduleSlippageRecovered)
        {
            TestQueueFeederTestTime time = GetTime(reportWindowTime);
            if (null != time
            && !time.SetResponseTime(responseTime, reportWindowTime, ref isScheduleSlippageRecovered))
            {
                time = null;
            }
            return time;
        }

        /// <summary>
        /// There are three cases: same window as the newest entry merges into it; a newest entry
        /// without a window, or an empty list, adds a copy when ordering allows; otherwise a copy
        /// is added when its window is at least a minute newer. A false result means nothing
        /// changed. The slippage is Recovered only when a merge touched an answered run or an added
        /// copy already carries a responding machine.
        /// </summary>
        public override bool Synchronize(TestQueueFeederTestTime syncTestTime,
            ref bool isDuplicate, out ScheduleSlippage slippage)
        {
            bool isSync = false;
            int count = _listTimes.Count;
            // _listTimes is ordered from latest reporting time to oldest
            TestQueueFeederTestTime lastTime = LastTime;
            DateTime lastReportWindowTime = (null != lastTime ? lastTime.ReportWindowTime : DateTime.MinValue);
            DateTime reportWindowTime = syncTestTime.ReportWindowTime;
            bool addNew = false;
            slippage = ScheduleSlippage.None;
            // Same window as the newest run: merge into it rather than add; with no runs at all
            // the call falls through to the next branch.
            if (null != lastTime && reportWindowTime.Equals(lastReportWindowTime))
            {
                isSync = lastTime.Update(syncTestTime, ref isDuplicate);
                if (isSync && lastTime.ResponseTime != DateTime.MinValue)
                {
                    slippage = ScheduleSlippage.Recovered;
                }
            }
            else if (lastReportWindowTime.Equals(DateTime.MinValue))
            {
                // With fewer than two entries the copy is always added; otherwise it is added only
                // when it is newer than the second entry, keeping the list descending.
                if (1 >= count || _listTimes[1].ReportWindowTime < reportWindowTime)
                {
                    addNew = true;
                }
            }
            else
            {
                // Example: newest window 10:00 and incoming 10:00:30 gives 0.5 minutes, so nothing
                // is added and false is returned; incoming 10:01 gives 1 and is added. An earlier
                // incoming window gives a negative difference and is ignored.
                TimeSpan diff = reportWindowTime - lastReportWindowTime;
                if (1 <= diff.TotalMinutes)
                {
                    addNew = true;
                }
            }

            if (addNew)
            {
                isSync = true;
                // A new instance is built from syncTestTime, so the stored entry is separate from
                // the caller's object.
                _listTimes.Insert(0, new TestQueueFeederTestTime(syncTestTime));
                if (MaxPreviousTimes < _listTimes.Count)
                {
                    _listTimes.RemoveRange(MaxPreviousTimes, (_listTimes.Count - MaxPreviousTimes));
                }

                // An incoming run that already has a responding machine counts as recovered.
                if (0 < syncTestTime.MachineIdResponse)
                {
                    slippage = ScheduleSlippage.Recovered;
                }
            }

            return isSync;
        }

        /// <summary>
        /// Three branches. A new schedule that differs from the newest entry in both expected
        /// runtime and window either adds an entry or reuses the unrequested newest one. A matching
        /// schedule may retry or flag the newest run when it waits for a response. An empty list
        /// gets its first entry. slippage is assigned only on some paths and otherwise keeps the
        /// caller's value.
        /// </summary>
        public void UpdateExpectedRuntime(DateTime reportWindowTime, DateTime expectedRuntime,
            ref ScheduleSlippage slippage, DateTime utcNow, bool allowResponseRetry)
        {
            int count = _listTimes.Count;
            // _listTimes is ordered from latest reporting time to oldest
            TestQueueFeederTestTime lastTime = LastTime;
            DateTime lastExpectedRuntime = (null != lastTime ? lastTime.ExpectedRuntime : DateTime.MinValue);
            DateTime lastReportWindowTime = (null != lastTime ? lastTime.ReportWindowTime : DateTime.MinValue);
            bool reportWindowTimeNotEqual = !lastReportWindowTime.Equals(reportWindowTime);
            bool expectedRuntimeMin = expectedRuntime.Equals(DateTime.MinValue);
            bool expectedRuntimeNotEqual = !lastExpectedRuntime.Equals(expectedRuntime);
            bool lastExpectedRuntimeMin = lastExpectedRuntime.Equals(DateTime.MinValue);
            // lastExpectedRuntimeMin being false implies lastTime is non-null, so this branch can
            // dereference it freely.
            if (   !lastExpectedRuntimeMin
                &&  expectedRuntimeNotEqual
                &&  reportWindowTimeNotEqual)
            {
                bool addNewTime = true;
                // If the newest run was already requested, a new entry always goes in; a missing
                // response on that run is flagged first.
                if (!lastTime.ActualRuntime.Equals(DateTime.MinValue))
                {
                    if (lastTime.ResponseTime.Equals(DateTime.MinValue))
                    {
                        //          SLIPPAGE
                        slippage = ScheduleSlippage.RuntimeResponseNeeded;
                    }
                }
                else
                {
                    //          SLIPPAGE
                    if (expectedRuntime > lastExpectedRuntime && reportWindowTime > lastReportWindowTime)
                    {
                        // Example: the newest entry, expected 10:00 with window 10:00, was never
                        // requested, and the new schedule is 10:05 with window 10:05. Both are
                        // later, so the unrequested run is reported skipped and a new entry is
                        // inserted.
                        slippage = ScheduleSlippage.ScheduleSkipped;
                    }
                    else
                    {
                        // The schedule moved backwards or only partly forwards, so the unrequested
                        // newest entry is reused instead of adding one.
                        addNewTime = false;
                    }
                }

                if (addNewTime)
                {
                    _listTimes.Insert(0, new TestQueueFeederTestTime(reportWindowTime, expectedRuntime));
                    if (MaxPreviousTimes < _listTimes.Count)
                    {
                        _listTimes.RemoveRange(MaxPreviousTimes, _listTimes.Count - MaxPreviousTimes);
                    }
                }
                else if (1 == count || _listTimes[1].ReportWindowTime < reportWindowTime)
                {
                    // The entry is overwritten only if the list stays descending: it is the sole
                    // entry, or the second entry's window is earlier than the new one.
                    lastTime.Update(reportWindowTime, expectedRuntime);
                }
            }
            else if ( 0 < count)
            {
                // The newest entry had no expected runtime yet; it is filled in under the same
                // ordering guard.
                if (lastExpectedRuntimeMin && !expectedRuntimeMin)
                {
                    if (1 == count || _listTimes[1].ReportWindowTime < reportWindowTime)
                    {
                        lastTime.Update(reportWindowTime, expectedRuntime);
                    }
                }
                else if (!lastExpectedRuntimeMin
                      && !expectedRuntimeNotEqual
                      && !reportWindowTimeNotEqual
                      && lastTime.IsAwaitingResponse)
                {
                    // Same window and runtime as the newest run, which was requested but not
                    // answered. With retries allowed, its actual time and request machine are
                    // cleared so it waits for a request again; otherwise the missing response is
                    // reported.
                    if (allowResponseRetry)
                    {
                        lastTime.ResetActualTime();
                        slippage = ScheduleSlippage.RuntimeResponseRetry;
                    }
                    else
                    {
                        slippage = ScheduleSlippage.RuntimeResponseNeeded;
                    }
                }
            }
            else
            {
                // First entry for an empty list; slippage is left untouched and no trim is needed.
                _listTimes.Insert(0, new TestQueueFeederTestTime(reportWindowTime, expectedRuntime));
            }
        }

        /// <summary>
        /// Stamps only the newest entry; does nothing when the list is empty.
        /// </summary>
        public void SetActualRuntime(DateTime actualRuntime)
        {
            TestQueueFeederTestTime last = LastTime;
            if (null != last)
            {
                last.SetActualTime(actualRuntime);
            }
        }

        /// <summary>
        /// Besides answering, the call updates the newest entry's too-long tracking that
        /// SetResponseTime later relies on; returns false on an empty list.
        /// </summary>
        public bool CheckResponseTimeTooLong(DateTime utcNow, TimeSpan spanMaxResponseTime)
        {
            TestQueueFeederTestTime last = LastTime;
            return (null != last) ? last.CheckResponseTimeTooLong(utcNow, spanMaxResponseTime) : false;
        }

        /// <summary>
        /// Returns false on an empty list; otherwise the newest entry decides.
        /// </summary>
        public bool CheckExpectedRuntimeTooOld(DateTime utcNow, TimeSpan spanMaxExpectedRuntimeAge)
        {
            TestQueueFeederTestTime last = LastTime;
            return (null != last) ? last.CheckExpectedRuntimeTooOld(utcNow, spanMaxExpectedRuntimeAge) : false;
        }

        /// <summary>
        /// Scans newest first and stops at the first window not later than the target, returning it
        /// only on an exact match. With windows [10:05, 10:04, 10:03], 10:04 finds index 1, while
        /// 10:04:30 stops at 10:04 and 10:10 stops at 10:05, both giving null.
        /// </summary>
        public TestQueueFeederTestTime GetTime(DateTime reportWindowTime)
        {
            TestQueueFeederTestTime found = null;
            int count = _listTimes.Count;
            for (int i = 0; i < count; i++)
            {
                TestQueueFeederTestTime time = _listTimes[i];
                int cmp = time.ReportWindowTime.CompareTo(reportWindowTime);
                if (0 >= cmp)
                {
                    if (0 == cmp)
                    {
                        found = time;
                    }

                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Counts older entries whose response was at some point flagged too long; returns 0 with
        /// fewer than two entries.
        /// </summary>
        internal int GetPreviousRunsThatTookTooLongToRespond()
        {
            int count = 0;
            // Previous from 1. LastTime is current
            int count_times = _listTimes.Count;
            for (int i = 1; i < count_times; i++)
            {
                TestQueueFeederTestTime time = _listTimes[i];
                if (time.DidResponseTimeTakeTooLong)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns true with zero or one entry. Older entries still awaiting a request are passed
        /// over; any other older entry without the long-enough flag makes the result false.
        /// </summary>
        internal bool HaveAllPreviousRunsTakenLongEnoughToPotentiallyPreventRetries()
        {
            bool isAllPreviousPossiblyPrevented = true;
            // Previous from 1. LastTime is current
            int count_times = _listTimes.Count;
            for (int i = 1; i < count_times; i++)
            {
                TestQueueFeederTestTime time = _listTimes[i];
                if (!time.IsAwaitingRequest
                && !time.HasResponseTimeTakenLongEnoughToPotentiallyPreventRetries)
                {
                    isAllPreviousPossiblyPrevented = false;
                    break;
                }
            }
            return isAllPreviousPossiblyPrevented;
        }
    }
}
