/*
 * Keeps a running average of double values alongside a second, sampling-weighted set of totals, so
 * that figures from sampled data can be scaled back up and given a standard error. Each added
 * value goes into the base average unchanged, into the sampled sum multiplied by its sampling
 * multiplier, and into an unweighted sum of squares. The standard deviation is built from the base
 * count and total plus that sum of squares, and is cached until a mutator sets the update flag
 * again. The binary form appends the sampled fields after the base record, so reads and writes
 * must keep the same order.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  [Serializable]
  public class DoubleAverageSampledMeasurement : DoubleAverageMeasurement, IEquatable<DoubleAverageSampledMeasurement>, IMeasurementSampled
  {
    public const byte CurrentVersionValueSampled = 1;
    public const string ClassName = "DoubleAverageSampledMeasurement";
    public const string RandomizeVersionSampledKey = "DoubleAverageSampledMeasurement.Version";
    public const string RandomizeSampledCounterKey = "DoubleAverageSampledMeasurement.SampledCounter";
    public const string RandomizeSampledSumKey = "DoubleAverageSampledMeasurement.SampledSum";
    public const string RandomizeSampledSumSquaredKey = "DoubleAverageSampledMeasurement.SampledSumSquared";

    private static readonly RandomizeParameter RandomizeVersionSampled = new RandomizeParameter(RandomizeVersionSampledKey, CurrentVersionValueSampled);
    private static readonly RandomizeParameter RandomizeSampledCounter = new RandomizeParameter(RandomizeSampledCounterKey, 0, 999);
    private static readonly RandomizeParameter RandomizeSampledSum = new RandomizeParameter(RandomizeSampledSumKey, 0, 999);
    private static readonly RandomizeParameter RandomizeSampledSumSquared = new RandomizeParameter(RandomizeSampledSumSquaredKey, 0, 999);

    /// <summary>
    /// Sum of each amount times its sampling multiplier, giving the scaled-up total.
    /// </summary>
    private double _sampledSum;
    /// <summary>
    /// Sum of the raw amounts squared, with no multiplier; GetStandardDeviation pairs it with the
    /// base count and total.
    /// </summary>
    private double _sumSquared;
    /// <summary>
    /// Sum of sampling multipliers, giving the estimated number of values in the full population;
    /// it is a double because multipliers need not be whole.
    /// </summary>
    private double _sampledCounter;

    /// <summary>
    /// Set by every mutator, copy and read so that the next standard deviation request recomputes
    /// rather than returning the cached value.
    /// </summary>
    private bool _hasUpdates;
    private double? _sampledStandardDeviation;

    private byte _versionSampled = CurrentVersionValueSampled;

    public byte VersionSampled
    {
      get => _versionSampled;
      private set => _versionSampled = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSampled);
    }
    public double SampledCounter => _sampledCounter;
    public double? SampledStandardDeviation => GetStandardDeviation();
    public double SampledTotal => _sampledSum;
    public double? SampledTotalStandardError
    {
      get
      {
        var standardDeviation = SampledStandardDeviation;
        if (null != standardDeviation)
        {
          // Example: _sampledCounter 10 and _counter 2 give sqrt(10 / 2 * (10 - 2)) = sqrt(40),
          // about 6.32, which then scales the deviation.
          var factor = Math.Sqrt(_sampledCounter / _counter * (_sampledCounter - _counter));
          return factor * standardDeviation;
        }

        return null;
      }
    }
    public double SampledAverage
    {
      get
      {
        if (0 >= _sampledCounter) return 0;
        return _sampledSum / _sampledCounter;
      }
    }
    public double? SampledAverageStandardError
    {
      get
      {
        var standardDeviation = SampledStandardDeviation;
        if (null != standardDeviation)
        {
          // Example: _sampledCounter 10 and _counter 2 give sqrt((10 - 2) / (2 * 10)) = sqrt(0.4),
          // about 0.632; the factor is zero when every value was seen.
          var factor = Math.Sqrt((_sampledCounter - _counter) / (_counter * _sampledCounter));
          return factor * standardDeviation;
        }

        return null;
      }
    }

    public override MeasurementClassType MeasurementClass => MeasurementClassType.DoubleAverageSampled;

    public DoubleAverageSampledMeasurement()
    {
    }

    public DoubleAverageSampledMeasurement(DoubleAverageSampledMeasurement copyFrom):base(copyFrom)
    {
      _versionSampled = copyFrom._versionSampled;
      _sampledCounter = copyFrom._sampledCounter;
      _sampledSum = copyFrom._sampledSum;
      _sumSquared = copyFrom._sumSquared;
      // The cached deviation is not copied, so the flag forces the copy to compute its own.
      _hasUpdates = true;
    }

    /// <summary>
    /// Starts from one observation counted once, with a multiplier of 1.
    /// </summary>
    public DoubleAverageSampledMeasurement(SampledData sampledData)
    {
      _counter = 1;
      _total = sampledData.Value;
      _sampledCounter = 1;
      _sampledSum = _total;
      _sumSquared = _total * _total;
    }

    #region Randomization
    public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      var collection = DoubleAverageMeasurement.GetVersionParameters(version, parameters);
      return RandomizeUtility.GetVersionParameters(version, collection, CurrentVersionValueSampled, RandomizeVersionSampledKey);
    }
    #endregion

    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      // The base record comes first, then the sampled version byte and the three sums;
      // ReadNoEndOfRecord reads them back in the same order.
      base.WriteNoEndOfRecord(writer);
      writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSampled, CurrentVersionValueSampled));
      writer.Write(_sampledCounter);
      writer.Write(_sampledSum);
      writer.Write(_sumSquared);
    }

    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);
      VersionSampled = reader.ReadByte();
      _sampledCounter = reader.ReadDouble();
      _sampledSum = reader.ReadDouble();
      _sumSquared = reader.ReadDouble();
      _hasUpdates = true;
    }

    public override void Aggregate(IMeasurement measurement)
    {
      // Only another sampled measurement is merged; any other measurement type leaves this one
      // unchanged.
      if (measurement is DoubleAverageSampledMeasurement sampled)
      {
        _sampledSum += sampled._sampledSum;
        _sumSquared += sampled._sumSquared;
        _sampledCounter += sampled._sampledCounter;
        base.Aggregate(measurement);

        _hasUpdates = true;
      }
    }

    public override void Aggregate(long amount)
    {
      Aggregate(amount, 1.0);
    }

    public override void Aggregate(double amount)
    {
      Aggregate(amount, 1.0);
    }

    /// <summary>
    /// Example: Aggregate(4, 5) adds 20 to the sampled sum, 16 to the sum of squares and 5 to the
    /// sampled count.
    /// </summary>
    public virtual void Aggregate(double amount, double samplingMultiplier)
    {
      base.Aggregate(amount);
      _sampledSum += amount * samplingMultiplier;
      _sumSquared += amount * amount;
      _sampledCounter += samplingMultiplier;
      _hasUpdates = true;
    }

    /// <summary>
    /// Only the counts move; the sums and sum of squares stay as they are.
    /// </summary>
    public void IncrementCounter(double samplingMultiplier, long incr = 1)
    {
      base.IncrementCounter(incr);
      _sampledCounter += samplingMultiplier * incr;
      _hasUpdates = true;
    }

    public void DecrementCounter(double samplingMultiplier)
    {
      DecrementCounter();
      _sampledCounter -= samplingMultiplier;
      _hasUpdates = true;
    }

    public override void Clear()
    {
      base.Clear();
      _sampledSum = 0;
      _sampledCounter = 0;
      _sumSquared = 0;
      _hasUpdates = true;
    }

    public override object Clone()
    {
      return new DoubleAverageSampledMeasurement(this);
    }

    public bool Equals(DoubleAverageSampledMeasurement other)
    {
      var retVal = base.Equals(other) &&
        _sampledSum.Equals(other._sampledSum) &&
        _sampledCounter.Equals(other._sampledCounter) &&
        _sumSquared.Equals(other._sumSquared);

      return retVal;
    }

    /// <summary>
    /// Clear runs first so that no sampled sum from earlier survives.
    /// </summary>
    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Clear();
      base.Randomize(parameters);
      VersionSampled = parameters.RandomByte(RandomizeVersionSampled);
      if (0 < _counter)
      {
        // The sampled count is kept no smaller than the base count, and the sum of squares no
        // smaller than the squared sampled sum divided by the sampled count.
        _sampledCounter = Math.Max(_counter, parameters.RandomDouble(RandomizeSampledCounter));
        _sampledSum = parameters.RandomDouble(RandomizeSampledSum);
        _sumSquared = Math.Max(_sampledSum * _sampledSum / _sampledCounter, parameters.RandomDouble(RandomizeSampledSumSquared));
      }
    }

    public SampledData GetCounterMetric(bool roundToInteger = true)
    {
      if (0 >= _counter) return null;

      // The third value is sqrt((sampled - counted) * sampled / counted); for 10 and 2 that is
      // sqrt(40).
      return new SampledData(_sampledCounter, _counter, Math.Sqrt((_sampledCounter - _counter) * _sampledCounter / _counter), roundToInteger);
    }

    public SampledData GetAverageMetric(bool roundToInteger = true)
    {
      if (0 >= _counter) return null;

      return new SampledData(SampledAverage, Average, SampledAverageStandardError, roundToInteger);
    }

    public SampledData GetTotalMetric(bool roundToInteger = true)
    {
      if (0 >= _counter) return null;

      return new SampledData(_sampledSum, _total, SampledTotalStandardError, roundToInteger);
    }

    private double? GetStandardDeviation()
    {
      if (_hasUpdates)
      {
        // At least two observations are needed for the n - 1 divisor. Example: _counter 3, _total
        // 6, _sumSquared 14 give diff 14 - 36 / 3 = 2 and sqrt(2 / 2) = 1.
        if (2 <= _counter && 0 < _sampledCounter)
        {
          var diff = _sumSquared - _total * _total / _counter;
          _sampledStandardDeviation = Math.Sqrt(diff / (_counter - 1));
        }
        else
        {
          _sampledStandardDeviation = null;
        }
        _hasUpdates = false;
      }
      return _sampledStandardDeviation;
    }

  }
}
