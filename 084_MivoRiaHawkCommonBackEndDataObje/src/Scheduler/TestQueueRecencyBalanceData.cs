/*
 * Keeps a per-machine rolling count of recent test runs in a ring of per-minute slots and renders
 * it as HTML monitor tables. The ring's size comes from
 * TestQueueManagerJob.RecencyBalanceMinuteIntervals. Increment truncates the time to its minute
 * and clears slots for minutes that passed with no call. It then replaces or adds to the current
 * slot, adjusting the running total by the same amounts. Decrement subtracts another instance's
 * total and slots, flooring each at zero. Counter updates share one lock, and Machine serves as
 * the Key.
 */
using System;
using System.Linq;
using System.Text;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Native;
using MivoRia.Common.Core.Time;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Data.Methods;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler {
    public class TestQueueRecencyBalanceData : IMonitorHeaderContentFooterPivoted {

        public string Machine { get; private set; }
        /// <summary>
        /// Set by every Increment outside the lock; IsExpired compares against it.
        /// </summary>
        public DateTime MostRecentTimestampUtc { get; set; }
        private int _currentMinuteIntervalIndex = 0;
        /// <summary>
        /// DateTime.MinValue marks that no Increment has run yet, which ClearSkippedMinutes uses to
        /// skip clearing on the first call.
        /// </summary>
        private DateTime _currentMinuteUtc = DateTime.MinValue;
        /// <summary>
        /// Running sum of slot counts, adjusted in step with each slot change rather than
        /// recomputed.
        /// </summary>
        private uint _totalRecentTestRuns = 0;
        public uint TotalRecentTestRuns { get { lock (_lockObject) { return _totalRecentTestRuns; } } }
        private uint[] _arrayRecentTestRunsByMinuteIndex = new uint[TestQueueManagerJob.RecencyBalanceMinuteIntervals];
        private object _lockObject = new object();

        /// <summary>
        /// Machine is the identity of the record; with the parameterless constructor it stays null.
        /// </summary>
        public object Key { get { return Machine; } }

        public TestQueueRecencyBalanceData() {}
        public TestQueueRecencyBalanceData(string machine, DateTime utcNow, uint countRuns) { Machine = machine; Increment(utcNow, countRuns); }
        /// <summary>
        /// Wraps any minute into the ring, so with 60 slots an index of 75 reads slot 15; reads
        /// without taking the lock.
        /// </summary>
        public uint this[int minute] { get { return _arrayRecentTestRunsByMinuteIndex[minute % _arrayRecentTestRunsByMinuteIndex.Length]; } }

        public string GetMonitorHeader(MonitorFormat format) {

            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Opens a table and writes one header row whose five columns match the cells emitted by
        /// GetMonitorContentPivoted.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format) {

            HtmlWriter stringWriter = new HtmlWriter();
            stringWriter.
                Table().
                    Tr().
                        Th("Machine").
                        Th("Most-Recent<br/>Timestamp (UTC)").
                        Th("Total<br/>Recent<br/>Test-Runs").
                        Th("Current<br/>Minute<br/>Index").
                        Th("Recent<br/>Test-Runs<br/>by</br>Minute</br>Index").
                    TrEnd();

            return stringWriter.ToString();
        }

        public string GetMonitorContent(MonitorFormat format) {

            HtmlWriter stringWriter = new HtmlWriter();

            // A record built with the parameterless constructor has no machine, so that row is
            // omitted.
            if (!string.IsNullOrEmpty(Machine)) stringWriter.TableKeyValueRecord("Machine", Machine);

            stringWriter.TableKeyValueRecord("Most-Recent-Timestamp (UTC)", MostRecentTimestampUtc.GetString(DateTimeUtility.Format.TimestampMilliseconds));
            stringWriter.TableKeyValueRecord("Total-Recent-Test-Runs", _totalRecentTestRuns);
            stringWriter.TableKeyValueRecord("Current-Minute-Index", _currentMinuteIntervalIndex);
            // The slot counts go in a nested table inside the value cell of one key/value row.
            stringWriter.Tr().Td("Recent-Test-Runs-by-Minute-Index").Td().Table();
            
            for (int i = 0; i < _arrayRecentTestRunsByMinuteIndex.Length; i++) {
                stringWriter.Tr().Td(i).Td(_arrayRecentTestRunsByMinuteIndex[i], "right").TrEnd();
            }

            stringWriter.TableEnd().TdEnd().TrEnd();

            return stringWriter.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format) {

            HtmlWriter stringWriter = new HtmlWriter();

            stringWriter.Tr().
                    Td(Machine).
                    Td(MostRecentTimestampUtc.GetString(DateTimeUtility.Format.TimestampMilliseconds).Nobr()).
                    Td(_totalRecentTestRuns, "right").
                    Td(_currentMinuteIntervalIndex, "right").
                    Td().Table();

            for (int i = 0; i < _arrayRecentTestRunsByMinuteIndex.Length; i++) {
                stringWriter.Tr().Td(i).Td(_arrayRecentTestRunsByMinuteIndex[i], "right").TrEnd();
            }

            stringWriter.
                    TableEnd().
                    TdEnd().
                TrEnd();

            return stringWriter.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format) {

            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        /// <summary>
        /// Inclusive: a record last touched exactly at the cutoff counts as expired.
        /// </summary>
        public bool IsExpired(DateTime minTimestampUtcToExpire) { return (MostRecentTimestampUtc <= minTimestampUtcToExpire); }

        public void Increment(DateTime utcNow, uint countRuns) {

            // With 60 slots, 10:05:42 maps to slot 5.
            int minuteIndex = utcNow.Minute % _arrayRecentTestRunsByMinuteIndex.Length;
            // Truncates to the start of the minute, so 10:05:42.300 becomes 10:05:00.000.
            DateTime minuteUtc = utcNow.AddTicks(-(utcNow.Ticks % TimeSpan.TicksPerMinute));
            MostRecentTimestampUtc = utcNow;

            lock (_lockObject) {

                // A new minute means this slot still holds counts from an earlier pass of the
                // window.
                if (minuteIndex != _currentMinuteIntervalIndex || minuteUtc != _currentMinuteUtc) {

                    // Must run before the current minute is updated, because it walks forward from
                    // the previous minute.
                    ClearSkippedMinutes(minuteUtc);
                    _currentMinuteUtc = minuteUtc;
                    _currentMinuteIntervalIndex = minuteIndex;

                    uint replaced = _arrayRecentTestRunsByMinuteIndex[_currentMinuteIntervalIndex];
                    // The mixed uint/int arithmetic is done in long, so the result is total minus
                    // the stale slot plus the new count, floored at zero. For example, total 10,
                    // stale slot 4 and countRuns 1 give 7.
                    if (0 < replaced) _totalRecentTestRuns = (uint)Math.Max(0, _totalRecentTestRuns - (replaced - (int)countRuns));
                    else _totalRecentTestRuns += countRuns;
                    // Overwrites the stale slot rather than adding, starting the new minute's
                    // count.
                    _arrayRecentTestRunsByMinuteIndex[_currentMinuteIntervalIndex] = countRuns;
                }

                else {
                    // Calls within the same minute accumulate into the current slot and the
                    // total.
                    _totalRecentTestRuns += countRuns;
                    _arrayRecentTestRunsByMinuteIndex[_currentMinuteIntervalIndex] += countRuns;
                }
            }
        }

        private void ClearSkippedMinutes(DateTime minuteUtc) {

            // Nothing to clear on the first call, or when time has not moved forward. A backward
            // move leaves the slots untouched.
            if (_currentMinuteUtc == DateTime.MinValue || minuteUtc <= _currentMinuteUtc) return;

            // A gap longer than the whole ring leaves no count recent, so every slot and the total
            // are reset.
            if ((minuteUtc - _currentMinuteUtc).TotalMinutes > _arrayRecentTestRunsByMinuteIndex.Length) {
                Array.Clear(_arrayRecentTestRunsByMinuteIndex, 0, _arrayRecentTestRunsByMinuteIndex.Length);
                _totalRecentTestRuns = 0;
                return;
            }

            // Visits only minutes strictly between the old and new minute. Going from 10:03 to
            // 10:06 clears minutes 4 and 5, and the new minute's slot is handled by Increment.
            for (var skipped = _currentMinuteUtc.AddMinutes(1); skipped < minuteUtc; skipped = skipped.AddMinutes(1)) {
                int skippedIndex = skipped.Minute % _arrayRecentTestRunsByMinuteIndex.Length;
                // Capping at the total keeps the unsigned subtraction from wrapping.
                _totalRecentTestRuns -= Math.Min(_totalRecentTestRuns, _arrayRecentTestRunsByMinuteIndex[skippedIndex]);
                _arrayRecentTestRunsByMinuteIndex[skippedIndex] = 0;
            }
        }

        public void Decrement(TestQueueRecencyBalanceData data) { 

            if (null==data) return;

            lock (_lockObject) {

                // Uses the shorter ring so slots of either instance are never indexed out of
                // range.
                int minIntervals = Math.Min(_arrayRecentTestRunsByMinuteIndex.Length, data._arrayRecentTestRunsByMinuteIndex.Length);
                // The uint subtraction wraps and the int cast turns it negative, so 5 minus 8
                // gives -3, which the next line floors to zero.
                int decrementAmount = (int)(_totalRecentTestRuns - data._totalRecentTestRuns);
                _totalRecentTestRuns = (uint)(0 < decrementAmount ? decrementAmount : 0);

                for (int i = 0; i < minIntervals; i++) {
                    decrementAmount = (int)(_arrayRecentTestRunsByMinuteIndex[i] - data._arrayRecentTestRunsByMinuteIndex[i]);
                    _arrayRecentTestRunsByMinuteIndex[i] = (uint)(0 < decrementAmount ? decrementAmount : 0);
                }
            }  
        }
    }
}
