/*
 * Indexes report-feeder intervals by UTC day over a fixed window of MaxDays days ending at
 * UtcDateMax, so a report interval is checked only against the intervals that cover its day.
 * Populate empties the window, clamps each interval's span to it, and files the interval under
 * every day it overlaps. GetMatchingInvalidData then takes that day's list and asks each interval
 * in turn whether it makes the report data invalid. Slot 0 holds UtcDateMax and slot MaxDays-1
 * holds UtcDateMin, and a day with no intervals is kept as null rather than as an empty list.
 * CreateSubsetByDateRange, TrimInvalidDataByIds and GetActualIntervalRange reshape or summarise a
 * populated window, and the monitor methods render it as HTML in header, content, footer order.
 */
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// TDataInterval is constrained to ReportFeederDataIntervalBase, which gives this class access
    /// to IntervalStart, IntervalEnd, IsInvalidData and IsMatch on each interval.
    /// </summary>
    public class InvalidTestReportDataIntervalDateContainerBase<TDataInterval> : ICloneable, IEquatable<InvalidTestReportDataIntervalDateContainerBase<TDataInterval>>, IMonitorHeaderContentFooter
        where TDataInterval : ReportFeederDataIntervalBase
    {
        #region Fields

        /// <summary>
        /// Both window ends are midnight values, and both are inclusive: _utcDateMin lies MaxDays-1
        /// days before _utcDateMax.
        /// </summary>
        private DateTime _utcDateMax;
        private DateTime _utcDateMin;
        /// <summary>
        /// Holds one slot per day, indexed by the number of days before _utcDateMax, and a slot is
        /// null when that day has no intervals. An interval that spans several days is stored in
        /// several slots.
        /// </summary>
        private List<TDataInterval>[] _dateIntervals;
        /// <summary>
        /// Counts day-list entries, not distinct intervals, so an interval covering three days adds
        /// 3; Populate, Clear and TrimInvalidDataByIds keep it in step with the lists.
        /// </summary>
        private int _totalCount;
        private int _maxDays;

        #endregion Fields

        #region Properties

        public bool HasInvalidData
        {
            get
            {
                return 0 < _totalCount;
            }
        }

        public int MaxDays
        {
            get
            {
                return _maxDays;
            }
        }

        public DateTime UtcDateMax
        {
            get
            {
                return _utcDateMax;
            }
        }

        public DateTime UtcDateMin
        {
            get
            {
                return _utcDateMin;
            }
        }

        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
        }

        #endregion Properties

        #region Constructors

        public InvalidTestReportDataIntervalDateContainerBase(DateTime utcDate, int maxDays)
            : base()
        {
            // A window needs at least one day, so zero or a negative value throws
            // ArgumentException.
            if (0 >= maxDays)
            {
                throw new ArgumentException("The 'maxDays' must be greater than zero.");
            }
            _maxDays = maxDays;
            _utcDateMax = utcDate.Date;
            // Example: utcDate 10 Jan 15:30 with maxDays 7 gives max 10 Jan and min 4 Jan, with
            // all seven slots null until Populate runs.
            _utcDateMin = _utcDateMax.AddDays(-(maxDays - 1));
            _dateIntervals = new List<TDataInterval>[maxDays];
        }

        public InvalidTestReportDataIntervalDateContainerBase(InvalidTestReportDataIntervalDateContainerBase<TDataInterval> copyFrom)
            : this(copyFrom, false)
        {
        }

        public InvalidTestReportDataIntervalDateContainerBase(InvalidTestReportDataIntervalDateContainerBase<TDataInterval> copyFrom, bool copyLight)
            : base()
        {
            _maxDays = copyFrom._maxDays;
            _totalCount = copyFrom._totalCount;
            _utcDateMax = copyFrom._utcDateMax;
            _utcDateMin = copyFrom._utcDateMin;

            // A full copy gives each day its own list, though the interval objects themselves are
            // shared. A light copy shares the whole day array, so Clear, Populate or
            // TrimInvalidDataByIds on either container changes the lists both of them see.
            if (!copyLight)
            {
                _dateIntervals = new List<TDataInterval>[_maxDays];
                for (int index = 0; index < _maxDays; index++)
                {
                    _dateIntervals[index] = Copy(copyFrom._dateIntervals[index]);
                }
            }
            else
            {
                _dateIntervals = copyFrom._dateIntervals;
            }
        }

        /// <summary>
        /// Returns null for a null or empty list, so copies keep the rule that an empty day is
        /// null. Otherwise it returns a new list holding the same interval references.
        /// </summary>
        private static List<TDataInterval> Copy(List<TDataInterval> list)
        {
            int count = list != null ? list.Count : 0;
            if (count == 0)
            {
                return null;
            }

            List<TDataInterval> copy = new List<TDataInterval>(count);
            copy.AddRange(list);
            return copy;
        }

        #endregion Constructors

        [SuppressMessage("Microsoft.Design", "CA1002")]
        [SuppressMessage("Microsoft.Design", "CA1043")]
        public List<TDataInterval> this[DateTime utcDate]
        {
            get
            {
                // GetIndex returns -1 for a day outside the window, and the int indexer turns that
                // into null.
                return this[GetIndex(utcDate)];
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1002")]
        public List<TDataInterval> this[int index]
        {
            get
            {
                List<TDataInterval> dateIntervals = null;
                // An out-of-range index yields null instead of throwing, the same result as an
                // empty day.
                if (0 <= index && index < _dateIntervals.Length)
                {
                    dateIntervals = _dateIntervals[index];
                }
                return dateIntervals;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone makes a full copy, not a light one, through the single-argument copy constructor.
        /// </summary>
        public virtual object Clone()
        {
            return new InvalidTestReportDataIntervalDateContainerBase<TDataInterval>(this);
        }

        #endregion ICloneable Members

        #region IEquatable<InvalidTestReportDataIntervalDateContainerBase<TDataInterval> Members

        public bool Equals(InvalidTestReportDataIntervalDateContainerBase<TDataInterval> other)
        {
            // The scalar fields are compared first, and the day lists are walked only if all of
            // them match.
            bool isSame = _maxDays.Equals(other._maxDays) && _totalCount.Equals(other._totalCount) && _utcDateMax.Equals(other._utcDateMax) &&
                _utcDateMin.Equals(other._utcDateMin);

            if (isSame)
            {
                List<TDataInterval> me, them;
                int meCount = 0, themCount = 0;

                for (int index = 0; isSame && index < _maxDays; index++)
                {
                    me = _dateIntervals[index];
                    them = other._dateIntervals[index];
                    meCount = me != null ? me.Count : 0;
                    themCount = them != null ? them.Count : 0;
                    // A null list and an empty list both count as 0, so they compare as equal.
                    isSame = meCount == themCount;

                    if (!isSame)
                    {
                        break;
                    }

                    if (meCount != 0)
                    {
                        // Intervals are compared pairwise by position, so the same intervals
                        // stored in another order make the containers unequal.
                        for (int intervalIndex = 0; intervalIndex < themCount; intervalIndex++)
                        {
                            isSame = me[intervalIndex].Equals(them[intervalIndex]);
                            if (!isSame)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return isSame;
        }

        #endregion IEquatable<InvalidTestReportDataIntervalDateContainerBase<TDataInterval> Members

        #region IMonitorHeaderContentFooter

        public string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The header opens a key/value table. GetMonitorContent fills and closes it, then
            // starts the per-day table that GetMonitorFooter closes, so the three must be emitted
            // in that order.
            writer.Table().TableKeyValueHeader();
            return writer.ToString();
        }

        public string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Date-Max (UTC)", DateTimeUtility.GetString(_utcDateMax, DateTimeUtility.Format.ISO8601));
            writer.TableKeyValueRecord("Date-Min (UTC)", DateTimeUtility.GetString(_utcDateMin, DateTimeUtility.Format.ISO8601));
            writer.TableKeyValueRecord("Max-Days", _maxDays);
            writer.TableKeyValueRecord("Total-Count", _totalCount);
            writer.TableEnd();
            writer.Hr();
            writer.Table().Tr().Th("Date").Th("Intervals").TrEnd();
            List<TDataInterval> dateIntervals;
            // Walks the days from oldest to newest and writes no row for a day without intervals.
            for (DateTime date = _utcDateMin; date <= _utcDateMax; date = date.AddDays(1))
            {
                dateIntervals = this[date];
                if (dateIntervals != null)
                {
                    writer.Tr().Td(DateTimeUtility.GetString(date, DateTimeUtility.Format.ISO8601)).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<TDataInterval>(format, dateIntervals)).TrEnd();
                }
            }

            return writer.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format)
        {
            return HtmlUtility.TableEnd();
        }

        #endregion IMonitorHeaderContentFooter

        #region Get Methods

        public int GetIndex(DateTime utcDate)
        {
            int index = -1;
            // Both operands are whole dates, so the difference is a whole number of days. Example:
            // max 10 Jan with utcDate 8 Jan 23:00 gives 2, 11 Jan gives -1, and with maxDays 7, 4
            // Jan gives 6, the last slot.
            int daysDiff = (int)(_utcDateMax - utcDate.Date).TotalDays;
            if (0 <= daysDiff && daysDiff < _maxDays)
            {
                index = daysDiff;
            }
            return index;
        }

        #endregion Get Methods

        #region Adjust Methods

        public InvalidTestReportDataIntervalDateContainerBase<TDataInterval> CreateSubsetByDateRange(DateTime utcDateStart, DateTime utcDateEnd)
        {
            InvalidTestReportDataIntervalDateContainerBase<TDataInterval> copyRange = null;

            // Returns null when the container is empty or the requested range lies wholly outside
            // the window. ValidateDateRange also clamps both ends into the window by ref.
            if (_totalCount == 0 || !ValidateDateRange(ref utcDateStart, ref utcDateEnd))
            {
                return copyRange;
            }

            // This is the inclusive day count of the clamped range, capped at the window size.
            int maxDays = Math.Min(_maxDays, 1 + (int)(utcDateEnd - utcDateStart).TotalDays);

            // The subset's window ends at the clamped end date, so that day becomes the subset's
            // slot 0.
            copyRange = new InvalidTestReportDataIntervalDateContainerBase<TDataInterval>(utcDateEnd, maxDays);
            List<TDataInterval> dailyIntervals;
            // Later dates have smaller indexes, so the end date gives the lower index. Example:
            // window 1–10 Jan and range 3–5 Jan give indexFirstDate 5 and indexLastDate 7, which
            // are copied into subset slots 0 to 2.
            int indexLastDate = this.GetIndex(utcDateStart), indexFirstDate = this.GetIndex(utcDateEnd);
            for (int index = indexFirstDate; index <= indexLastDate; index++)
            {
                dailyIntervals = this[index];
                if (dailyIntervals != null)
                {
                    copyRange._dateIntervals[index - indexFirstDate] = Copy(dailyIntervals);
                    // The subset's count is rebuilt from the copied day lists only.
                    copyRange._totalCount += dailyIntervals.Count;
                }
            }

            // A range that holds only empty days yields null rather than an empty container.
            if (copyRange._totalCount == 0)
            {
                copyRange = null;
            }
            return copyRange;
        }

        [SuppressMessage("Microsoft.Design", "CA1021")]
        public bool GetActualIntervalRange(out DateTime minDate, out DateTime maxDate)
        {
            // DateTime.MinValue marks "not found" for both outputs.
            minDate = DateTime.MinValue;
            maxDate = DateTime.MinValue;

            bool gotRange = false;
            DateTime dateTemp = DateTime.MinValue;

            int countDates = _dateIntervals.Length;
            List<TDataInterval> dateIntervals;
            int intervalCount;
            TDataInterval interval;

            // Scans from slot 0, the latest day, to find the first non-empty day.
            for (int index = 0; index < countDates; index++)
            {
                dateIntervals = this[index];
                intervalCount = dateIntervals != null ? dateIntervals.Count : 0;

                if (0 < intervalCount)
                {
                    // maxDate starts at that day's midnight and is raised to the latest
                    // IntervalEnd among the day's intervals, which can lie after UtcDateMax.
                    maxDate = _utcDateMax.Date.AddDays(-index);

                    for (int intervalIndex = 0; intervalIndex < intervalCount; intervalIndex++)
                    {
                        interval = dateIntervals[intervalIndex];

                        if (interval.IntervalEnd > maxDate)
                        {
                            maxDate = interval.IntervalEnd;
                        }
                    }
                    break;
                }
            }

            // The search for the earliest non-empty day, from the last slot backwards, runs only
            // if a latest one was found.
            if (!maxDate.Equals(DateTime.MinValue))
            {
                for (int index = countDates - 1; index >= 0; index--)
                {
                    dateIntervals = this[index];
                    intervalCount = dateIntervals != null ? dateIntervals.Count : 0;

                    if (0 < intervalCount)
                    {
                        minDate = _utcDateMax.Date.AddDays(-index);

                        for (int intervalIndex = 0; intervalIndex < intervalCount; intervalIndex++)
                        {
                            interval = dateIntervals[intervalIndex];

                            if (dateTemp.Equals(DateTime.MinValue) || interval.IntervalStart < dateTemp)
                            {
                                dateTemp = interval.IntervalStart;
                            }
                        }

                        // minDate stays at that day's midnight unless the earliest IntervalStart
                        // among its intervals is later. Example: on the 3 Jan slot, starts of 3
                        // Jan 08:00 and 09:00 give 3 Jan 08:00, but any interval that began on 1
                        // Jan leaves it at 3 Jan 00:00.
                        if (dateTemp > minDate)
                        {
                            minDate = dateTemp;
                        }

                        gotRange = true;
                        break;
                    }
                }
            }

            // Returns true once both ends are found; when only one day has data, both fall on that
            // same day.
            return gotRange;
        }

        #endregion Adjust Methods

        #region Interval Methods

        [SuppressMessage("Microsoft.Design", "CA1045")]
        public bool IsInvalidData(DateTime reportInterval, int syntheticLocationId,
            byte monitorTypeId, bool isFailure, ref AvailableInvalidTestReportDataReason? reason)
        {
            // reason is passed by ref through to each candidate's own IsInvalidData check.
            TDataInterval matchingIntervalData = GetMatchingInvalidData(reportInterval, syntheticLocationId, monitorTypeId, isFailure, ref reason);
            return matchingIntervalData != null;
        }

        [SuppressMessage("Microsoft.Design", "CA1045")]
        public TDataInterval GetMatchingInvalidData(DateTime reportInterval, int syntheticLocationId, byte monitorTypeId, bool isFailure, ref AvailableInvalidTestReportDataReason? reason)
        {
            // An empty container returns null without looking up a day.
            if (_totalCount == 0)
            {
                return null;
            }

            TDataInterval matchingData = null;

            // Only intervals filed under the report interval's UTC day are tested, and a date
            // outside the window gives no list and so no match.
            List<TDataInterval> dateIntervals = this[reportInterval];

            if (dateIntervals != null)
            {
                TDataInterval intervalData;
                int count = dateIntervals.Count;
                for (int index = 0; index < count; index++)
                {
                    intervalData = dateIntervals[index];
                    // The first interval in filing order that reports a match wins, and the rest
                    // are not checked.
                    if (intervalData.IsInvalidData(reportInterval, syntheticLocationId, monitorTypeId, isFailure, ref reason))
                    {
                        matchingData = intervalData;
                        break;
                    }
                }
            }

            return matchingData;
        }

        #endregion Interval Methods

        #region Populate Methods

        public void Clear()
        {
            _totalCount = 0;

            List<TDataInterval> dateIntervals;
            for (int index = 0; index < _maxDays; index++)
            {
                dateIntervals = _dateIntervals[index];
                if (dateIntervals != null)
                {
                    // Each day list is emptied as well as unlinked, so a list shared with a light
                    // copy is emptied too.
                    dateIntervals.Clear();
                    _dateIntervals[index] = null;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1002")]
        public void Populate(ILogger log, List<TDataInterval> listData)
        {
            LoggerTimer timer = new LoggerTimer(log);

            TDataInterval intervalData;
            DateTime start, end;
            // A null list counts as empty, and the container is still cleared.
            int count = listData != null ? listData.Count : 0;
            Clear();
            int date;
            List<TDataInterval> intervals;
            for (int index = 0; index < count; index++)
            {
                intervalData = listData[index];
                start = intervalData.IntervalStart;
                end = intervalData.IntervalEnd;
                // Clamps the interval's span to whole days inside the window, and an interval
                // wholly outside the window is skipped.
                if (ValidateDateRange(ref start, ref end))
                {
                    // Files the same interval under every day from start to end inclusive.
                    // Example: window 1–10 Jan and an interval from 2 Jan 10:00 to 4 Jan 02:00
                    // fill slots 8, 7 and 6 and add 3 to _totalCount.
                    while (start <= end)
                    {
                        date = GetIndex(start);
                        if (0 <= date && date < _maxDays)
                        {
                            intervals = _dateIntervals[date];
                            if (intervals == null)
                            {
                                intervals = new List<TDataInterval>();
                                _dateIntervals[date] = intervals;
                            }

                            intervals.Add(intervalData);
                            _totalCount++;
                        }

                        start = start.AddDays(1);
                    }
                }
            }

            // Hands the final entry count to the timer before stopping it.
            timer.Counter = _totalCount;
            timer.Stop();
        }

        #endregion Populate Methods

        #region Trim Methods

        public void TrimInvalidDataByIds(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId, int productId, List<int> listFolderIds, long testId)
        {
            List<TDataInterval> dateIntervals = null;
            for (int index = 0; index < _maxDays; index++)
            {
                dateIntervals = _dateIntervals[index];
                if (dateIntervals != null)
                {
                    TDataInterval intervalData;
                    int count = dateIntervals.Count;
                    for (int intervalIndex = 0; intervalIndex < count; intervalIndex++)
                    {
                        intervalData = dateIntervals[intervalIndex];
                        // Intervals that do not match the given ids are removed, and matching ones
                        // stay.
                        if (!intervalData.IsMatch(divisionObjectType, divisionObjectId, divisionId, productId, listFolderIds, testId))
                        {
                            // Stepping the index back rechecks the element that moved into the
                            // removed one's place, and count tracks the shrinking list.
                            dateIntervals.RemoveAt(intervalIndex--);
                            count--;
                            // A multi-day interval is removed from each day it was filed under,
                            // lowering _totalCount once per day.
                            _totalCount--;
                        }
                    }

                    if (count == 0)
                    {
                        // Restores the rule that an empty day is stored as null.
                        _dateIntervals[index] = null;
                    }
                }
            }
        }

        #endregion Trim Methods

        #region Validate Methods

        private bool ValidateDateRange(ref DateTime utcDateStart, ref DateTime utcDateEnd)
        {
            bool isValid = true;
            // Both ends pass by ref through DateTimeUtility.VerifyDateRange before being cut to
            // dates and clamped.
            DateTimeUtility.VerifyDateRange(ref utcDateStart, ref utcDateEnd);

            utcDateStart = utcDateStart.Date;
            // A start before the window is moved up to UtcDateMin, and a start after UtcDateMax
            // makes the range invalid.
            if (utcDateStart < _utcDateMin)
            {
                utcDateStart = _utcDateMin;
            }
            else if (utcDateStart > _utcDateMax)
            {
                isValid = false;
            }

            if (isValid)
            {
                utcDateEnd = utcDateEnd.Date;
                // An end before the window makes the range invalid, and an end after UtcDateMax is
                // moved down to it. Example: window 4–10 Jan turns a range of 1–12 Jan into 4–10
                // Jan, while a range of 11–12 Jan returns false.
                if (utcDateEnd < _utcDateMin)
                {
                    isValid = false;
                }
                else if (utcDateEnd > _utcDateMax)
                {
                    utcDateEnd = _utcDateMax;
                }
            }

            return isValid;
        }

        #endregion Validate Methods
    }
}
