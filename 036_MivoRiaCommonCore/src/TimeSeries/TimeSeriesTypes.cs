using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.TimeSeries;

/// <summary>
/// A time series held in an array of data points.
/// </summary>
public class MaterializedTimeSeries<T> : TimeSeries<T>
{
    private readonly (DateTime Timestamp, T Value)[] _data;

    public MaterializedTimeSeries(IList<(DateTime Timestamp, T Value)> data)
    {
        _data = new (DateTime Timestamp, T Value)[data.Count];
        data.CopyTo(_data, 0);
    }

    public override int Count => _data.Length;

    public override (DateTime Timestamp, T Value) this[int index]
    {
        get => _data[index];
        set => _data[index] = value;
    }

    public override IEnumerable<(DateTime Timestamp, T Value)> GetEnumerable() => _data;
}

/// <summary>
/// View of a series whose values lag by size points: point i has the timestamp of source point i + size and the value of source point i.
/// </summary>
public class LaggedTimeSeries<T> : TimeSeries<T>
{
    private readonly TimeSeries<T> _source;
    private readonly int _size;

    public LaggedTimeSeries(TimeSeries<T> source, int size)
    {
        _source = source;
        _size = size;
    }

    public override int Count => Math.Max(0, _source.Count - _size);

    public override (DateTime Timestamp, T Value) this[int index]
    {
        get => (_source[index + _size].Timestamp, _source[index].Value);
        set => throw new NotSupportedException("A lagged time series is read-only.");
    }
}

/// <summary>
/// View of a series whose values lead by size points: point i has the timestamp of source point i and the value of source point i + size.
/// </summary>
public class LeadTimeSeries<T> : TimeSeries<T>
{
    private readonly TimeSeries<T> _source;
    private readonly int _size;

    public LeadTimeSeries(TimeSeries<T> source, int size)
    {
        _source = source;
        _size = size;
    }

    public override int Count => Math.Max(0, _source.Count - _size);

    public override (DateTime Timestamp, T Value) this[int index]
    {
        get => (_source[index].Timestamp, _source[index + _size].Value);
        set => throw new NotSupportedException("A lead time series is read-only.");
    }
}

/// <summary>
/// Sum of the values in the moving window.
/// </summary>
public class MovingSum : IMovingWindowAggregator<double, double>
{
    protected int Count;
    protected double Sum;

    public virtual double CurrentValue => Sum;

    public virtual void Add(double value)
    {
        Count++;
        Sum += value;
    }

    public virtual void Remove(double value)
    {
        Count--;
        Sum -= value;
    }
}

/// <summary>
/// Mean of the values in the moving window (NaN when empty).
/// </summary>
public class MovingAverage : MovingSum
{
    public override double CurrentValue => 0 < Count ? Sum / Count : double.NaN;
}

/// <summary>
/// Sample variance of the values in the moving window (NaN below two values).
/// </summary>
public class MovingVariance : MovingSum
{
    private double _sumSquares;

    public override double CurrentValue =>
        1 < Count ? Math.Max(0, (_sumSquares - (Sum * Sum / Count)) / (Count - 1)) : double.NaN;

    public override void Add(double value)
    {
        base.Add(value);
        _sumSquares += value * value;
    }

    public override void Remove(double value)
    {
        base.Remove(value);
        _sumSquares -= value * value;
    }
}
