/*
 * Keeps a per-machine rolling count of recent test runs in a ring of per-minute slots, whose
 * length is TestQueueManagerJob.RecencyBalanceMinuteIntervals, and renders that state as HTML for
 * monitoring. Increment chooses a slot from the minute of the hour modulo the ring length. It
 * zeroes the slots of any minutes skipped since the previous call and keeps a running total of the
 * live slots. Decrement subtracts another instance's total and slots, clamping each at zero.
 * Total, slots and current minute are changed only under one lock; the monitor methods and the
 * indexer read them without it.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class TestQueueRecencyBalanceData : IKey, IMonitorHeaderContentFooter, IMonitorHeaderContentFooterPivoted
    {
        public string Machine { get; private set; }
        public DateTime MostRecentTimestampUtc { get; set; }

        /// <summary>
        /// Ring buffer of run counts, one slot per minute; a slot is reused once the minute of the
        /// hour wraps modulo its length.
        /// </summary>
        private uint[] _arrayRecentTestRunsByMinuteIndex = new uint[TestQueueManagerJob.RecencyBalanceMinuteIntervals];
        private object _lockObject = new object();
        /// <summary>
        /// Slot that the current minute writes into; it is paired with _currentMinuteUtc to tell a
        /// new minute from one ring length earlier.
        /// </summary>
        private int _currentMinuteIntervalIndex = 0;
        /// <summary>
        /// Truncated minute of the last Increment; MinValue marks that no run has been recorded
        /// yet.
        /// </summary>
        private DateTime _currentMinuteUtc = DateTime.MinValue;
        /// <summary>
        /// Running sum of the live slots, kept in step by Increment, ClearSkippedMinutes and
        /// Decrement.
        /// </summary>
        private uint _totalRecentTestRuns = 0;

        public uint TotalRecentTestRuns
        {
            get
            {
                lock (_lockObject)
                {
                    return _totalRecentTestRuns;
                }
            }
        }

        public object Key
        {
            get
            {
                return Machine;
            }
        }

        public TestQueueRecencyBalanceData()
        {
        }

        /// <summary>
        /// On this first call _currentMinuteUtc is still MinValue, so Increment skips clearing,
        /// finds the slot empty and adds countRuns to the total.
        /// </summary>
        public TestQueueRecencyBalanceData(string machine, System.DateTime utcNow, uint countRuns)
        {
            Machine = machine;
            Increment(utcNow, countRuns);
        }

        /// <summary>
        /// Wraps the minute into the ring, so with 5 slots, minute 7 reads slot 2. This reads
        /// without taking the lock.
        /// </summary>
        public uint this[int minute] {
            get
            {
                return _arrayRecentTestRunsByMinuteIndex[minute % _arrayRecentTestRunsByMinuteIndex.Length];
            }
        }

        public string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();

            html.Table().Tr().Th("Machine")
                            .Th("Most-Recent<br/>Timestamp (UTC)")
                            .Th("Total<br/>Recent<br/>Test-Runs")
                            .Th("Current<br/>Minute<br/>Index")
                            .Th("Recent<br/>Test-Runs<br/>by</br>Minute</br>Index")
                .TrEnd();

            return html.ToString();
        }

        /// <summary>
        /// Writes key/value rows, then one row holding a nested table with each slot's index and
        /// count.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            if (!string.IsNullOrEmpty(Machine))
            {
                html.TableKeyValueRecord("Machine", Machine);
            }
            html.TableKeyValueRecord("Most-Recent-Timestamp (UTC)", DateTimeUtility.GetString(MostRecentTimestampUtc, DateTimeUtility.Format.YmdThmssUtc));
            html.TableKeyValueRecord("Total-Recent-Test-Runs", _totalRecentTestRuns);
            html.TableKeyValueRecord("Current-Minute-Index", _currentMinuteIntervalIndex);

            html.Tr().Td("Recent-Test-Runs-by-Minute-Index")
                     .Td().Table();

            for (int index = 0; index < _arrayRecentTestRunsByMinuteIndex.Length; index++)
            {
                html.Tr().Td(index)
                         .Td(_arrayRecentTestRunsByMinuteIndex[index], "right")
                .TrEnd();
            }

            html.TableEnd()
                .TdEnd()
                .TrEnd();

            return html.ToString();
        }

        /// <summary>
        /// Writes a single row whose columns match GetMonitorHeaderPivoted, with the slots in a
        /// nested table in the last cell.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();

            html.Tr().Td(Machine)
                     .Td(HtmlUtility.Nobr(DateTimeUtility.GetString(MostRecentTimestampUtc, DateTimeUtility.Format.YmdThmssUtc)))
                     .Td(_totalRecentTestRuns, "right")
                     .Td(_currentMinuteIntervalIndex, "right")
                     .Td().Table();

            for (int index = 0; index < _arrayRecentTestRunsByMinuteIndex.Length; index++)
            {
                html.Tr().Td(index)
                         .Td(_arrayRecentTestRunsByMinuteIndex[index], "right")
                .TrEnd();
            }

            html.TableEnd()
                .TdEnd()
                .TrEnd();

            return html.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        /// <summary>
        /// The bound is inclusive: a timestamp equal to minTimestampUtcToExpire counts as expired.
        /// </summary>
        public bool IsExpired(DateTime minTimestampUtcToExpire)
        {
            return (MostRecentTimestampUtc <= minTimestampUtcToExpire);
        }

        public void Increment(System.DateTime utcNow, uint countRuns)
        {
            int index = utcNow.Minute % _arrayRecentTestRunsByMinuteIndex.Length;
            // Removes the sub-minute ticks, so 10:07:42.5 becomes 10:07:00. This lets a call in
            // the same slot one full ring later be seen as a new minute.
            DateTime minuteUtc = utcNow.AddTicks(-(utcNow.Ticks % TimeSpan.TicksPerMinute));

            // Set before the lock is taken, so it is updated outside the lock.
            MostRecentTimestampUtc = utcNow;

            lock (_lockObject)
            {
                // Only a change of minute resets that slot; further calls in the same minute
                // accumulate into it.
                if (index != _currentMinuteIntervalIndex || minuteUtc != _currentMinuteUtc)
                {
                    // This must run before _currentMinuteUtc is overwritten, because it measures
                    // the gap from the previous minute.
                    ClearSkippedMinutes(minuteUtc);
                    _currentMinuteUtc = minuteUtc;
                    _currentMinuteIntervalIndex = index;

                    // This holds the count left from one ring length ago, which is now stale.
                    var countPreviousMinuteRuns = _arrayRecentTestRunsByMinuteIndex[_currentMinuteIntervalIndex];
                    // For example, with a total of 10, a stale slot of 4 and countRuns of 2, the
                    // total becomes 10 - (4 - 2) = 8. The mixed uint/int arithmetic is done in
                    // long, and Math.Max floors the result at 0.
                    if (0 < countPreviousMinuteRuns)
                    {
                        // Count runs that has since timed-out ...
                        _totalRecentTestRuns = (uint)Math.Max(0, (int)_totalRecentTestRuns - (countPreviousMinuteRuns - (int)countRuns));
                    }
                    else
                    {
                        // First visit since time-out ... start-count again ...
                        _totalRecentTestRuns += (uint)countRuns;
                    }

                    _arrayRecentTestRunsByMinuteIndex[_currentMinuteIntervalIndex] = (uint)countRuns;
                }
                else
                {
                    // When the minute is the same, both the slot and the total only grow.
                    _totalRecentTestRuns += (uint)countRuns;
                    _arrayRecentTestRunsByMinuteIndex[_currentMinuteIntervalIndex] += (uint)countRuns;
                }
            }
        }

        /// <summary>
        /// Zeroes the slots for minutes strictly between the previous minute and minuteUtc, and
        /// takes their counts off the total. The slot for minuteUtc itself is left to Increment.
        /// </summary>
        private void ClearSkippedMinutes(DateTime minuteUtc)
        {
            // Nothing is cleared on the first call, or when the clock has not moved forward.
            if (_currentMinuteUtc == DateTime.MinValue || minuteUtc <= _currentMinuteUtc)
            {
                return;
            }

            // A gap longer than the ring means every slot is stale. With 5 slots, 10:00 to 10:06
            // clears everything, while 10:00 to 10:05 walks 10:01 through 10:04.
            if ((minuteUtc - _currentMinuteUtc).TotalMinutes > _arrayRecentTestRunsByMinuteIndex.Length)
            {
                Array.Clear(_arrayRecentTestRunsByMinuteIndex, 0, _arrayRecentTestRunsByMinuteIndex.Length);
                _totalRecentTestRuns = 0;
                return;
            }

            for (var skipped = _currentMinuteUtc.AddMinutes(1); skipped < minuteUtc; skipped = skipped.AddMinutes(1))
            {
                int skippedIndex = skipped.Minute % _arrayRecentTestRunsByMinuteIndex.Length;
                // Min keeps the unsigned total from wrapping below zero.
                _totalRecentTestRuns -= Math.Min(_totalRecentTestRuns, _arrayRecentTestRunsByMinuteIndex[skippedIndex]);
                _arrayRecentTestRunsByMinuteIndex[skippedIndex] = 0;
            }
        }

        public void Decrement(TestQueueRecencyBalanceData data)
        {
            if (null == data)
            {
                return;
            }

            lock(_lockObject)
            {
                // Only the slots that both rings share are subtracted.
                var count = Math.Min(_arrayRecentTestRunsByMinuteIndex.Length, data._arrayRecentTestRunsByMinuteIndex.Length);

                // The uint subtraction wraps in the default unchecked context, and the cast to int
                // turns it negative. For example, 3 - 5 gives -2, which is then clamped to 0. The
                // same holds for each slot below.
                int decrement = (int)(_totalRecentTestRuns - data._totalRecentTestRuns);
                _totalRecentTestRuns = (uint)((0 < decrement) ? decrement : 0);

                for (int index = 0; index < count; index++)
                {
                    decrement = (int)(_arrayRecentTestRunsByMinuteIndex[index] - data._arrayRecentTestRunsByMinuteIndex[index]);
                    _arrayRecentTestRunsByMinuteIndex[index] = (uint)((0 < decrement) ? decrement : 0);
                }
            }
        }
    }
}
