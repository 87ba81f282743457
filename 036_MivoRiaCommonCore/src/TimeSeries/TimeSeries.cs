using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.TimeSeries;

/// <summary>
/// Defines the base class for ordered series of numerical data points taken at the same time intervals
/// with a basis of Gregorian calendar.
/// As <see cref="TimeSeries{T}"/> is structurally immutable it supports a set of methods that manipulate a
/// <see cref="TimeSeries{T}"/> object and return a new <see cref="TimeSeries{T}"/> instance.
/// <seealso cref="ITimeSeries"/>
/// </summary>
public abstract class TimeSeries<T>: ITimeSeries, IEnumerable<(DateTime Timestamp, T Value)>, IEquatable<TimeSeries<T>>
{
    /// <summary>
    /// The number of data points in the time series.
    /// </summary>
    public abstract int Count { get; }

    /// <summary>
    /// Gets the data point with the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the element to get.</param>
    /// <returns>The element at the specified index. </returns>
    public abstract (DateTime Timestamp, T Value) this[int index] { get; set; }

    /// <summary>
    /// Creates an empty <see cref="TimeSeries{T}"/>.
    /// </summary>
    /// <returns>The newly created empty <see cref="TimeSeries{T}"/>.</returns>
    public static TimeSeries<T> Create() => new MaterializedTimeSeries<T>(Array.Empty<(DateTime Timestamp, T Value)>());

    /// <summary>
    /// Creates an instance of <see cref="TimeSeries{T}"/> with the provided timestamps with value set to zero.
    /// </summary>
    /// <param name="timestamps">The enumerable of time stamps (<see cref="DateTime"/>)
    /// and with* values set to zero.</param>
    /// <returns>The newly created <see cref="TimeSeries{T}"/> instance.</returns>
    public static TimeSeries<T> Create(IEnumerable<DateTime> timestamps) => new MaterializedTimeSeries<T>
    (timestamps.Select(t => (t, default(T))).ToArray());

    /// <summary>
    /// Creates an instance of <see cref="TimeSeries{T}"/> with the provided timestamps and values.
    /// </summary>
    /// <param name="data">The enumerable of data points <see cref="ValueTuple{DateTime, T}"/>
    /// with timestamp (<see cref="DateTime"/>) and value.</param>
    /// <returns>The newly created <see cref="TimeSeries{T}"/> instance.</returns>
    public static TimeSeries<T> Create(IEnumerable<(DateTime Timestamp, T Value)> data)
    {
        // Lists go to the IList overload. Any other sequence is copied to an array first, so it is
        // enumerated only once.
        if (data is IList<(DateTime Timestamp, T Value)> list)
            return Create(list);
        return new MaterializedTimeSeries<T>(data.ToArray());
    }

    /// <summary>
    /// Creates an instance of <see cref="TimeSeries{T}"/> with the provided series of data points.
    /// </summary>
    /// <param name="data">The <see cref="IList{T}"/> of data points <see cref="ValueTuple{DateTime, T}"/>
    /// with timestamp (<see cref="DateTime"/>) and value.</param>
    /// <returns>The newly created <see cref="TimeSeries{T}"/> instance.</returns>
    public static TimeSeries<T> Create(IList<(DateTime Timestamp, T Value)> data) => new MaterializedTimeSeries<T>
        (data);


    /// <summary>
    /// Creates an instance of <see cref="TimeSeries{T}"/> with the time gaps in series filled with fillGap function.
    /// If the data points are in order other than ascending order, the gaps are not filled.
    /// </summary>
    /// <param name="data">The enumerable of data points <see cref="ValueTuple{DateTime, T}"/> with timestamp
    /// (<see cref="DateTime"/>) and value.</param>
    /// <param name="frequency">The time interval between two data points of the time series.</param>
    /// <param name="fillGap">A function to compute the value of the data points that need to added to
    /// fill the gap in time series.</param>
    /// <returns>The newly created <see cref="TimeSeries{T}"/> instance.</returns>
    public static TimeSeries<T> CreateAndFillGaps(IEnumerable<(DateTime Timestamp, T Value)> data,
        TimeSpan frequency, Func<T, T> fillGap)
    {
        List<(DateTime Timestamp, T value)> lstData;

        // Count and the end timestamps are read only from lists. Any other sequence is enumerated
        // once below, into a list with default capacity.
        if (data is IList<(DateTime Timestamp, T Value)> list && list.Count > 0)
        {
            DateTime start = list[0].Timestamp;
            DateTime end = list[list.Count - 1].Timestamp;
            // This is a capacity hint only. Points at 00:00 and 01:00 with a 15-minute frequency
            // give 60/15 + 1 = 5 slots.
            int estimatedSize = Math.Max(0, (int)Math.Ceiling((end - start).Ticks / (double)frequency.Ticks + 1));
            lstData = new List<(DateTime Timestamp, T value)>(estimatedSize);
        }
        else
        {
            lstData = new List<(DateTime Timestamp, T value)>();
        }

        foreach (var dataItem in data)
        {
            DateTime timestamp = dataItem.Timestamp;
            T value = dataItem.Value;

            // The first point has nothing before it, so no filler ever precedes it.
            if (lstData.Count > 0)
            {
                var lastItem = lstData[lstData.Count - 1];
                var lastTimestamp = lastItem.Timestamp;
                var lastValue = lastItem.value;
                // Filler steps from the previous real point by frequency while it is strictly
                // before the new one. Every filler in one gap gets fillGap of that previous real
                // value. Points at 00:00 and 00:45 with 15 minutes add 00:15 and 00:30. If the
                // next point is at 00:40 instead, the same two are added, and 00:40 keeps its
                // uneven spacing. A point at or before the previous timestamp adds no filler and
                // is appended as is. frequency must be positive, or this loop never advances.
                for (DateTime ts = lastTimestamp + frequency; ts < timestamp; ts += frequency)
                    lstData.Add((ts, fillGap(lastValue)));
            }
            lstData.Add((timestamp, value));
        }
        return new MaterializedTimeSeries<T>(lstData);
    }


    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> by resampling the values in the series to the target timespan.
    /// </summary>
    /// <typeparam name="S">The type of value in the resampled series.</typeparam>
    /// <param name="timeSpan">The new frequency of the resampled series.</param>
    /// <param name="func">The method to calculate the value in the resampled series,
    /// it takes the values in the original series corresponding to <paramref name="timeSpan"/>.</param>
    /// <returns>A resampled <see cref="TimeSeries{T}"/> with values of type S.</returns>
    public TimeSeries<S> Resample<S>(TimeSpan timeSpan, Func<DateTime, bool, List<(DateTime, T)>, S> func)
    {
        var data = new List<(DateTime, S)>();
        var enumerator = GetEnumerator();
        if (!enumerator.MoveNext())
            return TimeSeries<S>.Create(Array.Empty<(DateTime, S)>());

        var (currentTimeStamp, currentValue) = enumerator.Current;
        long totalTicks = currentTimeStamp.Ticks;
        // Floors the first timestamp to a whole multiple of timeSpan counted from
        // DateTime.MinValue, so bucket edges do not depend on where the data starts. With a
        // 15-minute span, a first point at 10:07 gives a first bucket from 10:00 up to 10:15. A
        // zero timeSpan divides by zero here, so it must be positive.
        var targetStartTime = new DateTime(totalTicks - (totalTicks % timeSpan.Ticks));
        var nextTimeStamp = targetStartTime + timeSpan;
        // From here on the enumerator is kept one point ahead. enumerator.Current is the
        // look-ahead point, and currentTimeStamp/currentValue hold the last point already taken.
        // timeSeriesReachedEnd means no look-ahead is left.
        bool timeSeriesReachedEnd = !enumerator.MoveNext();

        var values = new List<(DateTime, T)>();

        // Each pass emits exactly one bucket and moves on by one timeSpan. Buckets with no points
        // of their own are still emitted, so the result has no gaps between the first and the last
        // bucket.
        do
        {
            // The same list instance is reused for every bucket, so func must copy anything it
            // needs to keep after it returns.
            values.Clear();

            bool skipFilled = false;
            (DateTime NextTimeStamp, T NextValue) nextValue = (default, default);

            if (!timeSeriesReachedEnd)
                nextValue = enumerator.Current; // if timeseries has more data

            // This is the case where no point falls inside the bucket: the last taken point is at
            // or before its start, and the look-ahead is at or past its end. func then gets
            // skipFilled = true and the carried-over point.
            if (currentTimeStamp <= targetStartTime
                && (timeSeriesReachedEnd || (nextValue.NextTimeStamp >= nextTimeStamp)))
            {
                // The only available value (currentValue) is before the target range
                skipFilled = true;
                values.Add((currentTimeStamp, currentValue));

                // The look-ahead is added as well only when the carried-over point lies strictly
                // before the start. func then gets the nearest point on each side of the empty
                // bucket. The look-ahead is not taken, so it stays pending for later buckets.
                if (!timeSeriesReachedEnd && currentTimeStamp < targetStartTime)
                    // The next available value (nextValue) is after the target range starts
                    // Copy that value to perform normal calculations
                    values.Add(nextValue);
            }
            else if (timeSeriesReachedEnd || nextValue.NextTimeStamp <= nextTimeStamp)
            {
                // If there is data in the target range
                if (currentTimeStamp >= targetStartTime)
                    values.Add((currentTimeStamp, currentValue));

                // If there are more values after the current
                // Keep adding until enumerator.MoveNext() return false or nextValue breaks out of target range
                while (!timeSeriesReachedEnd)
                {
                    var v = enumerator.Current;
                    // The bucket end is exclusive: a point stamped exactly at nextTimeStamp stops
                    // the loop and opens the next bucket. Each taken point becomes the
                    // carried-over point for the following bucket.
                    if (v.Timestamp < nextTimeStamp)
                    {
                        values.Add(v);
                    }
                    else
                    {
                        break;
                    }
                    currentTimeStamp = v.Timestamp;
                    currentValue = v.Value;
                    timeSeriesReachedEnd = !enumerator.MoveNext();
                }
            }
            else // both conditions fail i.e. nextValue is out of target range
            {
                // The current value lies inside the target range; the look-ahead
                // stays pending for a later bucket
                values.Add((currentTimeStamp, currentValue));
            }

            // Each result is stamped with the start of its bucket.
            data.Add((targetStartTime, func(targetStartTime, skipFilled, values)));

            targetStartTime = nextTimeStamp;
            nextTimeStamp = targetStartTime + timeSpan;
        }
        while (!timeSeriesReachedEnd);

        return TimeSeries<S>.Create(data);
    }

    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> by joining the values in the series. All the timeseries are assumed
    /// to be sorted by timestamp in ascending order.
    /// </summary>
    /// <typeparam name="S">The type of value of the new series.</typeparam>
    /// <param name="timeSeries">The array of <see cref="TimeSeries{T}"/> to join.</param>
    /// <param name="func">The method to calculate the values of the result series, it takes values of all the
    /// <see cref="TimeSeries{T}"/> in the array corresponding to a timestamp of the new series.</param>
    /// <returns>A joined <see cref="TimeSeries{T}"/> with values of type S.</returns>
    public static TimeSeries<S> Join<S>(TimeSeries<T>[] timeSeries, Func<T[], S> func)
    {
        // This is a merge over ascending timestamps. func is called once for each distinct
        // timestamp found in any series, and a series with no point at that timestamp contributes
        // default(T). For A = {1:00, 2:00} and B = {2:00, 3:00}, the result has 1:00 (a, default),
        // 2:00 (a, b) and 3:00 (default, b).
        int len = timeSeries.Length;
        var counter = new int[len];
        var counterMax = timeSeries.Select(ts => ts.Count).ToArray();

        // An empty array also returns here, which keeps Max() below from throwing on an empty
        // sequence.
        if (counterMax.All(c => c == 0))
            return TimeSeries<S>.Create();

        // Empty series get a placeholder timestamp that is never read, because every use checks
        // counter[i] < counterMax[i] first.
        var samples = timeSeries.Select(ts => ts.Count > 0 ? ts.GetTimestamp(0) : default).ToArray();
        // The largest input count is a lower bound on the output length, since every input point
        // produces or shares one output point.
        var data = new List<(DateTime, S)>(counterMax.Max());
        // One array is reused for every call, so func must copy it if it keeps it.
        var values = new T[len];
        var flags = new bool[len];
        while (true)
        {
            // 1. Find next timestamp
            DateTime minimumMark = DateTime.MaxValue;

            // DateTime.MaxValue stands for "nothing pending". The smallest pending timestamp among
            // unfinished series becomes the next output timestamp.
            for (int i = 0; i < len; i++)
            {
                if (counter[i] < counterMax[i] && samples[i] < minimumMark)
                    minimumMark = samples[i];
            }

            // 1.1. Check if there is no data to fetch
            if (minimumMark == DateTime.MaxValue)
                break;

            // 2. Fetch values and move to next
            for (int i = 0; i < len; i++)
            {
                int index = counter[i];
                int maxIndex = counterMax[i];
                var series = timeSeries[i];

                // The timstamp matches the series has datapoints for now
                bool matched = samples[i] == minimumMark && index < maxIndex;
                flags[i] = matched;

                values[i] = matched ? timeSeries[i][index].Value : default;

                // skip if there is missing data
                if (matched && index < maxIndex)
                {
                    // Move counter to next sample
                    counter[i] = ++index;
                    // Only the series that matched advance, and each moves by one point. A series
                    // holding two points at the same timestamp therefore yields that timestamp
                    // twice in the output.
                    if (index < maxIndex)
                        samples[i] = series.GetTimestamp(index);
                }
            }

            data.Add((minimumMark, func(values)));
        }

        return TimeSeries<S>.Create(data);
    }

    /// <summary>
    /// Every call copies all timestamps into a new array.
    /// </summary>
    public DateTime[] GetTimestamps() => this.Select(d => d.Item1).ToArray();
    public DateTime GetTimestamp(int index) => this[index].Item1;
    /// <summary>
    /// Gets or sets the value for the specified timestamp.
    /// </summary>
    /// <param name="timestamp">Timestamp of the element to get or set.</param>
    /// <returns>The element at the specified timestamp.</returns>
    public T this[DateTime timestamp]
    {
        // Lookup is a linear scan through FindIndex and throws IndexOutOfRangeException when the
        // timestamp is absent. The setter only replaces the value of an existing point; it cannot
        // add one.
        get => this[FindIndex(timestamp, true)].Value;
        set
        {
            var index = FindIndex(timestamp, true);
            this[index] = (timestamp, value);
        }
    }

    /// <summary>
    /// Return the index of timestamp.
    /// </summary>
    /// <returns>The index of the specified timestamp in the time series.</returns>
    public virtual int FindIndex(DateTime timestamp, bool throwIfNotFound)
    {
        // This is a linear scan that stops at the first later timestamp, relying on ascending
        // order. It returns the first match when timestamps repeat, and -1 when nothing is found
        // and throwIfNotFound is false.
        int index = 0;
        foreach (var s in this)
        {
            if (s.Timestamp == timestamp)
                return index;
            if (s.Timestamp > timestamp)
            {
                // No point looking past the closest place
                break;
            }
            index++;
        }

        if (throwIfNotFound)
            throw new IndexOutOfRangeException($"Timestamp not found {timestamp}.");
        return -1;
    }


    /// <summary>
    /// The default goes through the index-based indexer. Count is read once, when this enumerable
    /// is built.
    /// </summary>
    public virtual IEnumerable<(DateTime Timestamp, T Value)> GetEnumerable() => Enumerable.Range(0, Count).Select(i => this[i]);

    /// <summary>
    /// Returns an enumerator that iterates through the data points of the time series.
    /// </summary>
    /// <returns>An enumerator for the time series.</returns>
    public IEnumerator<(DateTime Timestamp, T Value)> GetEnumerator() => GetEnumerable().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Determines whether this time series has the same timestamps and values as another instance of
    /// <see cref="TimeSeries{T}"/>.
    /// </summary>
    /// <param name="other">The other time series.</param>
    /// <returns>true if this time series has same timestamps and values as a specified time series.</returns>
    public bool Equals(TimeSeries<T> other) => Equals(other, EqualityComparer<T>.Default);

    /// <summary>
    /// Determines whether this time series has the same timestamps and values as another instance of
    /// <see cref="TimeSeries{T}"/>.
    /// </summary>
    /// <param name="other">The other time series.</param>
    /// <param name="equalityComparer">An <see cref="IEqualityComparer{T}"/> to compare values.</param>
    /// <returns>True if this time series has same timestamps and values as a specified time series.</returns>
    public bool Equals(TimeSeries<T> other, IEqualityComparer<T> equalityComparer)
    {
        // Only timestamps and values are compared, not the concrete type, so two different
        // implementations holding the same points are equal.
        if (Count != other.Count)
            return false;

        var e1 = GetEnumerable().GetEnumerator();
        var e2 = other.GetEnumerable().GetEnumerator();
        while (e1.MoveNext())
        {
            if (!e2.MoveNext())
                return false;
            var (ts1, v1) = e1.Current;
            var (ts2, v2) = e2.Current;
            if (ts1 != ts2 || !equalityComparer.Equals(v1, v2))
                return false;
        }
        return !e2.MoveNext();
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() => string.Join(Environment.NewLine,
       GetEnumerable().Select(d => d.Item1.GetString(DateTimeUtility.Format.MMDDYYYYHHMISS) + ", " + d.Item2));

    /// <summary>
    /// Returns (a) copied <see cref="TimeSeries{T}"/> unless underlying implementation is an immutable
    /// <see cref="MaterializedTimeSeries{T}"/>, and the original instance is returned.
    /// </summary>
    /// <returns>An immutable <see cref="TimeSeries{T}"/> of the same type; either the original instance in
    /// case of <see cref="MaterializedTimeSeries{T}"/> or a newly created copy for other implementations.</returns>
    public TimeSeries<T> Materialize =>
        (this is MaterializedTimeSeries<T>) ? this : new MaterializedTimeSeries<T>(this.ToArray());

    /// <summary>
    /// Calculated the moving window calculation using provided <see cref="IMovingWindowAggregator{T}"/>. It takes
    /// same type input and provided <see cref="IMovingWindowAggregator{T}"/> instances must have same input and
    /// return type.
    /// </summary>
    /// <typeparam name="S">The type of value in the resampled series.</typeparam>
    /// <param name="length">The length of the moving window.</param>
    /// <param name="aggregator">A <see cref="IMovingWindowAggregator{T}"/> computing auxiliary values
    /// to avoid O(m*n) complexity where (m,n) are the lengths of the window and the series.</param>
    /// <param name="minDataPoints">Minimum number of data points in the window length to compute moving window.</param>
    /// <param name="startIndex">The position in data where the moving average starts,
    /// in case only a portion is required.</param>
    /// <param name="endIndex">The position in data where the moving average ends,
    /// in case only a portion is required.</param>
    /// <returns>A <see cref="TimeSeries{T}"/> with the results of moving average calculations on the data.</returns>
    public TimeSeries<S> MovingWindow<S>(int length, IMovingWindowAggregator<T, S> aggregator, int minDataPoints = 0,
        int startIndex = 0, int endIndex = int.MaxValue) => MovingWindow(length, aggregator, x => x, minDataPoints,
            startIndex, endIndex);

    /// <summary>
    /// Calculated the moving window calculation using provided <see cref="IMovingWindowAggregator{T}"/>
    /// The input type and return type of the <see cref="TimeSeries{S}"/> can be different and provided
    /// <see cref="IMovingWindowAggregator{T}"/> instances must have same input and return type.
    /// </summary>
    /// <typeparam name="S">The type of value of the new series.</typeparam>
    /// <typeparam name="R">The type of value of the new input series.</typeparam>
    /// <param name="length">The length of the moving window.</param>
    /// <param name="aggregator">A <see cref="IMovingWindowAggregator{T}"/> computing auxiliary values
    /// to avoid O(m*n) complexity where (m,n) are the lengths of the window and the series.</param>
    /// <param name="conversion">A method to convert the existing type to new input type.</param>
    /// <param name="minDataPoints">Minimum number of data points in the window length to compute moving window.</param>
    /// <param name="startIndex">The position in data where the moving average starts,
    /// in case only a portion is required.</param>
    /// <param name="endIndex">The position in data where the moving average ends,
    /// in case only a portion is required.</param>
    /// <returns>A <see cref="TimeSeries{T}"/> with the results of moving average calculations on the data.</returns>
    public TimeSeries<S> MovingWindow<S, R>(int length, IMovingWindowAggregator<R, S> aggregator,
        Func<T, R> conversion, int minDataPoints = 0, int startIndex = 0, int endIndex = int.MaxValue)
    {
        // Zero means "wait for a full window": the first result is emitted once length points have
        // been added.
        if (minDataPoints == 0)
            minDataPoints = length;

        // endIndex is exclusive and clamped to Count, so int.MaxValue runs to the end.
        endIndex = Math.Min(endIndex, Count);

        // An empty range, including an empty series, gives an empty result.
        if (startIndex >= endIndex)
            return TimeSeries<S>.Create();

        var ret = new List<(DateTime Timestamp, S Value)>(endIndex - startIndex);

        // The aggregator is not reset here, so it must arrive with no values added. conversion
        // runs on each point once for Add and again for Remove, so it must return the same value
        // both times for Remove to cancel Add.
        for (int endOfSet = startIndex; endOfSet < endIndex; endOfSet++)
        {
            var rightPoint = conversion(this[endOfSet].Value);
            aggregator.Add(rightPoint);
            // After endOfSet is added, the point length positions back leaves. The window then
            // holds indexes endOfSet-length+1 to endOfSet. For length 3 at endOfSet 5, index 5 is
            // added, index 2 is removed, and the window covers 3, 4 and 5.
            int beginningOfSet = endOfSet - length;

            // Points before startIndex were never added, so they are not removed.
            if (beginningOfSet >= startIndex)
            {
                var leftPoint = conversion(this[beginningOfSet].Value);
                aggregator.Remove(leftPoint);
            }

            // This counts points seen since startIndex, not points in the window. With length 3,
            // minDataPoints 0 (so 3) and startIndex 0, the first result is at index 2. Each result
            // carries the timestamp of the window's newest point.
            if ((endOfSet - startIndex + 1) >= minDataPoints)
                ret.Add((this[endOfSet].Timestamp, aggregator.CurrentValue));
        }
        return TimeSeries<S>.Create(ret);
    }

    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> with the result of applying function to each data point
    /// which produces a new time series of the same length.
    /// </summary>
    /// <typeparam name="S">The type of value of the new series.</typeparam>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    /// <returns>A new <see cref="TimeSeries{S}"/> with the result of applying function to each data point.</returns>
    public TimeSeries<S> Apply<S>(Func<T, S> func) => TimeSeries<S>.Create(this
        .Select(d => (d.Timestamp, func(d.Value))));

    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> with the result of applying function to each data point of
    /// the enumerable series. This method is similar to zip where two timestamps in two series are compared and
    /// a new data points is produced.
    /// The function is called for only the timestamps occur in both the series. If a timestamps does not
    /// occur in one of the series, the function is not called for the timestamp so the new data series
    /// may not have same length as the original one.
    /// </summary>
    /// <typeparam name="S">The type of value of the new series.</typeparam>
    /// <typeparam name="T2">The type of value in the input series.</typeparam>
    /// <param name="t2">The input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    /// <returns>A new <see cref="TimeSeries{S}"/> with the result of applying function to each data point in the
    /// two timeseries.</returns>
    public TimeSeries<S> Apply<S, T2>(TimeSeries<T2> t2, Func<T, T2, S> func)
    {
        return this.ApplyPrivate(t2, func);
    }

    public TimeSeries<S> Apply<S, T2>(TimeSeries<T2> t2, Func<DateTime, T, T2, S> func)
    {
        return this.ApplyPrivate(t2, funcWithDateTime: func);
    }

    /// <summary>
    /// This is the same merge as Join, for two series of different value types. The output covers
    /// the union of timestamps, and the side without a point gets default. The public overloads
    /// pass exactly one of func and funcWithDateTime, which gives one output point per timestamp.
    /// </summary>
    private TimeSeries<S> ApplyPrivate<S, T2>(TimeSeries<T2> t2, Func<T, T2, S>? func = null, Func<DateTime, T, T2, S>? funcWithDateTime = null)
    {
        int[] counter = new int[2];
        ITimeSeries[] tsa = new ITimeSeries[] { this, t2 };
        var counterMax = tsa.Select(ts => ts.Count).ToArray();

        if (counterMax.All(c => c == 0))
            return TimeSeries<S>.Create();

        var samples = tsa.Select(ts => ts.Count > 0 ? ts.GetTimestamp(0) : default).ToArray();
        var data = new List<(DateTime, S)>(counterMax.Max());
        var v1 = default(T);
        var v2 = default(T2);
        var flags = new bool[2];
        while (true)
        {
            // 1. Find next timestamp
            DateTime minimumMark = DateTime.MaxValue;

            int i;
            for (i = 0; i < 2; i++)
            {
                if (counter[i] < counterMax[i] && samples[i] < minimumMark)
                    minimumMark = samples[i];
            }

            // 1.1. Check if there is no data to fetch
            if (minimumMark == DateTime.MaxValue)
                break;

            // 2. Fetch values and move to next
            for (i = 0; i < 2; i++)
                flags[i] = samples[i] == minimumMark && counter[i] < counterMax[i];

            // Indexer reads happen only while flags[i] is set, which guarantees counter[i] is in
            // range.
            v1 = flags[0] ? this[counter[0]].Value : default;

            v2 = flags[1] ? t2[counter[1]].Value : default;

            if (func is not null)
            {
                data.Add((minimumMark, func(v1, v2)));
            }

            if (funcWithDateTime is not null)
            {
                data.Add((minimumMark, funcWithDateTime(minimumMark, v1, v2)));
            }

            for (i = 0; i < 2; i++)
            {
                if (flags[i] && counter[i] < counterMax[i])
                {
                    // Move counter to next sample
                    counter[i] = ++counter[i];
                    if (counter[i] < counterMax[i])
                        samples[i] = tsa[i].GetTimestamp(counter[i]);
                }
            }
        }

        return TimeSeries<S>.Create(data);
    }

    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> with the result of applying function to each data point of
    /// the enumerable series. This method is similar to zip where three timestamps in each of the three series are
    /// compared and a new data points is produced.
    /// The function is called for only the timestamps occur in all the three series. If a timestamps does not
    /// occur in any one of the series, the function is not called for the timestamp so the new data series
    /// may not have same length as the original one.
    /// </summary>
    /// <typeparam name="S">The type of value of the new series.</typeparam>
    /// <typeparam name="T2">The type of value in the second input series.</typeparam>
    /// <typeparam name="T3">The type of value in the third input series.</typeparam>
    /// <param name="t2">The second input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t3">The third input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    /// <returns>A new <see cref="TimeSeries{S}"/> with the computed results.</returns>
    public TimeSeries<S> Apply<S, T2, T3>(TimeSeries<T2> t2, TimeSeries<T3> t3, Func<T, T2, T3, S> func)
    {
        // This is the three-series form of the same merge. There is one output point per distinct
        // timestamp in any input, and default stands in for a series without a point there.
        int[] counter = new int[3];
        ITimeSeries[] tsa = new ITimeSeries[] { this, t2, t3 };
        var counterMax = tsa.Select(ts => ts.Count).ToArray();

        if (counterMax.All(c => c == 0))
            return TimeSeries<S>.Create();

        var samples = tsa.Select(ts => ts.Count > 0 ? ts.GetTimestamp(0) : default).ToArray();
        var data = new List<(DateTime, S)>(counterMax.Max());
        var v1 = default(T);
        var v2 = default(T2);
        var v3 = default(T3);
        var flags = new bool[3];
        while (true)
        {
            // 1. Find next timestamp
            DateTime minimumMark = DateTime.MaxValue;

            for (int i = 0; i < 3; i++)
            {
                if (counter[i] < counterMax[i] && samples[i] < minimumMark)
                    minimumMark = samples[i];
            }

            // 1.1. Check if there is no data to fetch
            if (minimumMark == DateTime.MaxValue)
                break;

            // 2. Fetch values and move to next
            for (int i = 0; i < 3; i++)
                flags[i] = samples[i] == minimumMark && counter[i] < counterMax[i];

            v1 = flags[0] ? this[counter[0]].Value : default;

            v2 = flags[1] ? t2[counter[1]].Value : default;

            v3 = flags[2] ? t3[counter[2]].Value : default;

            data.Add((minimumMark, func(v1, v2, v3)));

            for (int i = 0; i < 3; i++)
            {
                if (flags[i] && counter[i] < counterMax[i])
                {
                    // Move counter to next sample
                    counter[i] = ++counter[i];
                    if (counter[i] < counterMax[i])
                        samples[i] = tsa[i].GetTimestamp(counter[i]);
                }
            }
        }

        return TimeSeries<S>.Create(data);
    }

    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> with the result of applying function to each data point of the
    /// enumerable series. This method is similar to zip where four timestamps in each of the four series are
    /// compared and a new data points is produced.
    /// The function is called for only the timestamps occur in all the four series. If a timestamps does not
    /// occur in any one of the series, the function is not called for the timestamp so the new data series
    /// may not have same length as the original one.
    /// </summary>
    /// <typeparam name="S">The type of value of the new series.</typeparam>
    /// <typeparam name="T2">The type of value in the second input series.</typeparam>
    /// <typeparam name="T3">The type of value in the third input series.</typeparam>
    /// <typeparam name="T4">The type of value in the fourth input series.</typeparam>
    /// <param name="t2">The second input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t3">The third input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t4">The fourth input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    /// <returns>A new <see cref="TimeSeries{S}"/> with the computed results.</returns>
    public TimeSeries<S> Apply<S, T2, T3, T4>(TimeSeries<T2> t2, TimeSeries<T3> t3, TimeSeries<T4> t4,
        Func<T, T2, T3, T4, S> func)
    {
        // This is the four-series form of the same merge. There is one output point per distinct
        // timestamp in any input, and default stands in for a series without a point there.
        int[] counter = new int[4];
        ITimeSeries[] tsa = new ITimeSeries[] { this, t2, t3, t4 };
        var counterMax = tsa.Select(ts => ts.Count).ToArray();

        if (counterMax.All(c => c == 0))
            return TimeSeries<S>.Create();

        var samples = tsa.Select(ts => ts.Count > 0 ? ts.GetTimestamp(0) : default).ToArray();
        var data = new List<(DateTime, S)>(counterMax.Max());
        var v1 = default(T);
        var v2 = default(T2);
        var v3 = default(T3);
        var v4 = default(T4);
        var flags = new bool[4];
        while (true)
        {
            // 1. Find next timestamp
            DateTime minimumMark = DateTime.MaxValue;

            for (int i = 0; i < 4; i++)
            {
                if (counter[i] < counterMax[i] && samples[i] < minimumMark)
                    minimumMark = samples[i];
            }

            // 1.1. Check if there is no data to fetch
            if (minimumMark == DateTime.MaxValue)
                break;

            // 2. Fetch values and move to next
            for (int i = 0; i < 4; i++)
                flags[i] = samples[i] == minimumMark && counter[i] < counterMax[i];

            v1 = flags[0] ? this[counter[0]].Value : default;

            v2 = flags[1] ? t2[counter[1]].Value : default;

            v3 = flags[2] ? t3[counter[2]].Value : default;

            v4 = flags[3] ? t4[counter[3]].Value : default;

            data.Add((minimumMark, func(v1, v2, v3, v4)));

            for (int i = 0; i < 4; i++)
            {
                if (flags[i] && counter[i] < counterMax[i])
                {
                    // Move counter to next sample
                    counter[i] = ++counter[i];
                    if (counter[i] < counterMax[i])
                        samples[i] = tsa[i].GetTimestamp(counter[i]);
                }
            }
        }
        return TimeSeries<S>.Create(data);
    }

    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> which lags the value of the current data point by
    /// time offset of specified size.
    /// <seealso cref="Lead(int)"/>.
    /// </summary>
    /// <param name="size">The size of lag in terms of number of data points.</param>
    /// <exception cref="ArgumentException">If size is less than 1.</exception>
    /// <returns>A new <see cref="TimeSeries{T}"/> which how values lagged by specified size.</returns>
    public TimeSeries<T> Lag(int size)
    {
        if (size <= 0)
            throw new ArgumentException("size must be greater than 0.");
        var length = Count;
        // A size equal to Count still builds the shifted series; only a larger size yields an
        // empty one.
        if (size > length)
            return TimeSeries<T>.Create();

        return new LaggedTimeSeries<T>(this, size);
    }
    /// <summary>
    /// Returns a new <see cref="TimeSeries{T}"/> which leads the value of the current data point by
    /// time offset of specified size.
    /// <seealso cref="Lag(int)"/>.
    /// </summary>
    /// <param name="size">The size of lead in terms of number of data points.</param>
    /// <exception cref="ArgumentException">If size is less than 1.</exception>
    /// <returns>A new <see cref="TimeSeries{T}"/> which how values lagged by specified size.</returns>
    public TimeSeries<T> Lead(int size)
    {
        if (size <= 0)
            throw new ArgumentException("size must be greater than 0.");
        var length = Count;
        // A size equal to Count still builds the shifted series; only a larger size yields an
        // empty one.
        if (size > length)
            return TimeSeries<T>.Create();

        return new LeadTimeSeries<T>(this, size);
    }


    /// <summary>
    /// Updates the current series to the compute the result of applying function to each data point
    /// which produces a new time series of the same length.
    /// </summary>
    /// <param name="func">The function to apply to each data point of the time series.</param>
    public void Update(Func<T, T> func)
    {
        // This rewrites values in place through the index setter and keeps every timestamp.
        var length = Count;
        for (int i = 0; i < length; i++)
        {
            var (ts, v) = this[i];
            this[i] = (ts, func(v));
        }
    }

    /// <summary>
    /// Updates the current series to the compute the result of applying function to each data point of
    /// the enumerable series. This method is similar to zip. Two timestamps in two series are compared and
    /// a new data points is produced in the current series.
    /// The function is called for only the timestamps occur in both the series. If a timestamps does not
    /// occur in one of the series, the function is not called for the timestamp so the data series
    /// may not have all the data points the original one.
    /// </summary>
    /// <typeparam name="T2">The type of value in the second input series.</typeparam>
    /// <param name="t2">The input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    public void Update<T2>(TimeSeries<T2> t2, Func<T, T2, T> func)
    {
        // This walks this series once and moves a single forward pointer through t2, so both must
        // be in ascending order. Every point of this series is rewritten, keeping its timestamp.
        // Where t2 has no point at the same timestamp, func receives default(T2).
        int counter0 = 0;
        var counterMax = Count;
        var counter1Max = t2.Count;

        // With either series empty nothing is rewritten at all. A non-empty t2 with no matching
        // timestamps still calls func with default for every point.
        if (counterMax == 0 || counter1Max == 0)
            return;

        DateTime sample1 = t2.GetTimestamp(0);
        for (int i = 0; i < counterMax; i++)
        {
            DateTime sample0 = this[i].Timestamp;
            // This skips t2 points older than the current one. The counter can run past the end;
            // sample1 then keeps its last value, and the range check on the next line turns the
            // result into default.
            while (sample1 < sample0 && ++counter0 < counter1Max)
            {
                sample1 = t2.GetTimestamp(counter0);
            }
            // On equal timestamps the pointer is not advanced, so a repeated timestamp in this
            // series reads the same t2 point again.
            var v1 = counter0 < counter1Max && sample1 == sample0 ? t2[counter0].Value : default;

            this[i] = (sample0, func(this[i].Value, v1));
        }
    }

    /// <summary>
    /// Updates the current series to the compute the result of applying function to each data point of
    /// the enumerable series. This method is similar to zip. Three timestamps in each of the three series are
    /// compared and a new data points is produced in the current series.
    /// The function is called for only the timestamps occur in all the three series. If a timestamps does not
    /// occur in any of the series, the function is not called for the timestamp so the new data series
    /// may not have all the data points of the original one.
    /// </summary>
    /// <typeparam name="T2">The type of value in the second input series.</typeparam>
    /// <typeparam name="T3">The type of value in the third input series.</typeparam>
    /// <param name="t2">The second input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t3">The third input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    public void Update<T2, T3>(TimeSeries<T2> t2, TimeSeries<T3> t3, Func<T, T2, T3, T> func)
    {
        // This is the same walk with one forward pointer per extra series. Every input must be
        // ascending, and func gets default for any series without a point at the current
        // timestamp.
        int[] counter = new int[2];
        ITimeSeries[] tsa = new ITimeSeries[] { t2, t3 };
        int counterMax = Count;
        var counterMaxArray = tsa.Select(ts => ts.Count).ToArray();

        // If this series or any input is empty, nothing is rewritten.
        if (counterMax == 0 || counterMaxArray.Any(c => c == 0))
            return;

        var samples = tsa.Select(ts => ts.GetTimestamp(0)).ToArray();
        var flags = new bool[2];
        for (int i = 0; i < counterMax; i++)
        {
            DateTime sample0 = this[i].Timestamp;

            for (int k = 0; k < 2; k++)
            {
                while (samples[k] < sample0 && ++counter[k] < counterMaxArray[k])
                {
                    samples[k] = tsa[k].GetTimestamp(counter[k]);
                }
                flags[k] = samples[k] == sample0 && counter[k] < counterMaxArray[k];
            }

            var v1 = flags[0] ? t2[counter[0]].Value : default;

            var v2 = flags[1] ? t3[counter[1]].Value : default;

            this[i] = (sample0, func(this[i].Value, v1, v2));
        }
    }

    /// <summary>
    /// Updates the current series to the compute the result of applying function to each data point of
    /// the enumerable series. This method is similar to zip. Four timestamps in each of the four series are
    /// compared and a new data points is produced in the current series.
    /// The function is called for only the timestamps occur in all the four series. If a timestamps does not
    /// occur in any of the series, the function is not called for the timestamp so the new data series
    /// may not have all the data points of the original one.
    /// </summary>
    /// <typeparam name="T2">The type of value in the second input series.</typeparam>
    /// <typeparam name="T3">The type of value in the third input series.</typeparam>
    /// <typeparam name="T4">The type of value in the fourth input series.</typeparam>
    /// <param name="t2">The second input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t3">The third input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t4">The fourth input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    public void Update<T2, T3, T4>(TimeSeries<T2> t2, TimeSeries<T3> t3, TimeSeries<T4> t4,
    Func<T, T2, T3, T4, T> func)
    {
        // This is the same forward-pointer walk over three extra series. Nothing is rewritten if
        // any of them, or this series, is empty.
        int[] counter = new int[3];
        ITimeSeries[] tsa = new ITimeSeries[] { t2, t3, t4 };
        int counterMax = Count;
        var counterMaxArray = tsa.Select(ts => ts.Count).ToArray();
        if (counterMax == 0 || counterMaxArray.Any(c => c == 0))
            return;

        var samples = tsa.Select(ts => ts.GetTimestamp(0)).ToArray();
        var flags = new bool[3];
        for (int i = 0; i < counterMax; i++)
        {
            DateTime sample0 = this[i].Timestamp;

            for (int k = 0; k < 3; k++)
            {
                while (samples[k] < sample0 && ++counter[k] < counterMaxArray[k])
                {
                    samples[k] = tsa[k].GetTimestamp(counter[k]);
                }
                flags[k] = samples[k] == sample0 && counter[k] < counterMaxArray[k];
            }

            var v1 = flags[0] ? t2[counter[0]].Value : default;

            var v2 = flags[1] ? t3[counter[1]].Value : default;

            var v3 = flags[2] ? t4[counter[2]].Value : default;

            this[i] = (sample0, func(this[i].Value, v1, v2, v3));
        }
    }

    /// <summary>
    /// Updates the current series to the compute the result of applying function to each data point of
    /// the enumerable series. This method is similar to zip. Five timestamps in each of the five series are
    /// compared and a new data points is produced in the current series.
    /// The function is called for only the timestamps occur in all the five series. If a timestamps does not
    /// occur in any of the series, the function is not called for the timestamp so the new data series
    /// may not have all the data points of the original one.
    /// </summary>
    /// <typeparam name="T2">The type of value in the second input series.</typeparam>
    /// <typeparam name="T3">The type of value in the third input series.</typeparam>
    /// <typeparam name="T4">The type of value in the fourth input series.</typeparam>
    /// <typeparam name="T5">The type of value in the fifth input series.</typeparam>
    /// <param name="t2">The second input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t3">The third input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t4">The fourth input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="t5">The fifth input <see cref="TimeSeries{T}"/>.</param>
    /// <param name="func">The function computing the value of a data point in a new series.</param>
    public void Update<T2, T3, T4, T5>(TimeSeries<T2> t2, TimeSeries<T3> t3, TimeSeries<T4> t4, TimeSeries<T5> t5,
            Func<T, T2, T3, T4, T5, T> func)
    {
        // This is the same forward-pointer walk over four extra series. Nothing is rewritten if
        // any of them, or this series, is empty.
        int[] counter = new int[4];
        ITimeSeries[] tsa = new ITimeSeries[] { t2, t3, t4, t5 };
        int counterMax = Count;
        var counterMaxArray = tsa.Select(ts => ts.Count).ToArray();
        if (counterMax == 0 || counterMaxArray.Any(c => c == 0))
            return;

        var samples = tsa.Select(ts => ts.GetTimestamp(0)).ToArray();
        var flags = new bool[4];
        for (int i = 0; i < counterMax; i++)
        {
            DateTime sample0 = this[i].Timestamp;

            for (int k = 0; k < 4; k++)
            {
                while (samples[k] < sample0 && ++counter[k] < counterMaxArray[k])
                {
                    samples[k] = tsa[k].GetTimestamp(counter[k]);
                }
                flags[k] = samples[k] == sample0 && counter[k] < counterMaxArray[k];
            }

            var v1 = flags[0] ? t2[counter[0]].Value : default;

            var v2 = flags[1] ? t3[counter[1]].Value : default;

            var v3 = flags[2] ? t4[counter[2]].Value : default;

            var v4 = flags[3] ? t5[counter[3]].Value : default;

            this[i] = (sample0, func(this[i].Value, v1, v2, v3, v4));
        }
    }
}
