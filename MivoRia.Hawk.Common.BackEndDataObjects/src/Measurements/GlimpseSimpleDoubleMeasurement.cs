/*
 * Accumulates a running count and a double total of sampled values so their mean can be read back,
 * and stores them as a versioned binary record. Samples enter through the Aggregate overloads,
 * which raise the counter and add to the total, and measurements of the same type merge by summing
 * both fields. Write and Read share one layout: the base record, the counter, the total only when
 * the counter is positive, then an end-of-record marker. Randomize fills the same fields for
 * generated data, following the same positive-counter rule.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  [Serializable]
  public class GlimpseSimpleDoubleMeasurement : BaseVersionedData, IAverageMeasurement, IEquatable<GlimpseSimpleDoubleMeasurement>
  {
    #region Constructors and Destructors

    public GlimpseSimpleDoubleMeasurement()
    {}

    /// <summary>
    /// Sets both accumulators directly, without the counter-increment check that Aggregate(double)
    /// goes through.
    /// </summary>
    public GlimpseSimpleDoubleMeasurement(long counter, double total)
    {
      _counter = counter;
      _total = total;
    }


    public GlimpseSimpleDoubleMeasurement(GlimpseSimpleDoubleMeasurement copyFrom)
      : base(copyFrom)
    {
      _counter = copyFrom._counter;
      _total = copyFrom._total;
    }

    #endregion


    #region Public Properties

    /// <summary>
    /// Returns 0 instead of dividing when the counter is zero or negative; with total 10 and
    /// counter 4 the average is 2.5.
    /// </summary>
    public double Average => 0 >= _counter ? 0 : _total / _counter;


    /// <summary>
    /// Null instead of 0 when there are no samples, so callers can tell an empty measurement from a
    /// real zero mean.
    /// </summary>
    public double? AverageNullable => 0L >= _counter ? (double?)null : (_total / _counter);

    public override byte CurrentVersion => CurrentVersionValue;

    public long Counter
    {
      get { return _counter; }
      set { _counter = value; }
    }


    public double CounterDouble
    {
      get { return _counter; }
      // Truncates toward zero, so assigning 3.7 stores a counter of 3.
      set { _counter = (long)value; }
    }

    public double? CounterNullable => _counter;

    public double? MaxNullable => null;

    public MeasurementClassType MeasurementClass => MeasurementClassType.GlimpseSimpleDouble;

    public double? MinNullable => null;

    public long Total
    {
      // Truncates the double total, so 12.9 reads as 12; the setter widens a long into the double
      // field.
      get { return (long)_total; }
      set { _total = value; }
    }


    public double TotalDouble
    {
      get { return _total; }
      set { _total = value; }
    }

    /// <summary>
    /// Null while the counter is not positive, matching the rule that Write stores no total for an
    /// empty measurement.
    /// </summary>
    public double? TotalDoubleNullable => 0 >= _counter ? (double?)null : _total;

    public long TotalLong => (long)_total;

    public double? WeightedAverageNullable => AverageNullable;

    public double? WeightedCounterNullable => CounterNullable;

    #endregion Public Properties


    public override void Write(BinaryWriter writer)
    {
      // Callers that embed this record in a larger one can call WriteNoEndOfRecord and write the
      // marker themselves.
      WriteNoEndOfRecord(writer);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public virtual void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.Write(writer);
      BinaryFileUtility.WriteCounter(writer, _counter);

      // The total is written only for a positive counter, and ReadNoEndOfRecord makes the same
      // test, so both must change together or the stream falls out of step.
      if (0L < _counter)
        writer.Write(_total);
    }


    public override void Read(BinaryReader reader)
    {
      ReadNoEndOfRecord(reader);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public virtual void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.Read(reader);
      _counter = BinaryFileUtility.ReadCounter(reader);

      // A total that was not written is restored as 0, so an empty measurement comes back with
      // counter 0 and total 0.
      if (0L < _counter)
        _total = reader.ReadDouble();
      else
        _total = 0;
    }


    public virtual void Aggregate(IMeasurement measurement)
    {
      // Same-type sources merge both fields; any other measurement adds only its Counter and
      // leaves the total unchanged.
      GlimpseSimpleDoubleMeasurement glimpse = measurement as GlimpseSimpleDoubleMeasurement;
      if (null != (glimpse))
      {
        _counter += glimpse._counter;
        _total += glimpse._total;
      }
      else
      {
        _counter += measurement.Counter;
      }
    }


    public virtual void AggregateLight(IMeasurement measurement)
    {
      Aggregate(measurement);
    }


    public virtual void Aggregate(long amount)
    {
      Aggregate((double)amount);
    }


    public virtual void Aggregate(double amount)
    {
      // Counts one sample; the total grows by amount only when IncrementCounterRestricted reports
      // that the counter was raised.
      if (IncrementCounterRestricted())
        _total += amount;
    }


    public virtual void Aggregate(GlimpseSimpleDoubleMeasurement measurement)
    {
      // Unlike Aggregate(IMeasurement), this dereferences the argument directly and sums both
      // fields through the public properties.
      _counter += measurement.Counter;
      _total += measurement.TotalDouble;
    }


    public virtual void Clear()
    {
      _counter = 0;
      _total = 0;
    }


    public virtual object Clone()
    {
      return new GlimpseSimpleDoubleMeasurement(this);
    }


    #region IEquatable<GlimpseSimpleDoubleMeasurement> Members

    public bool Equals(GlimpseSimpleDoubleMeasurement other)
    {
      // Includes the base-class comparison, then the counter and the total; the double total is
      // compared exactly.
      bool rc = base.Equals(other)
                && (_counter.Equals(other._counter))
                && (_total.Equals(other._total));
      return rc;
    }

    #endregion

    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter rtnVal = new HtmlWriter();

      // The n0 format adds group separators and no decimals, so 1234567 shows as 1,234,567; the
      // total keeps three decimals, and both use the invariant culture.
      rtnVal.TableKeyValueRecord("Counter", _counter.ToString("n0", CultureInfo.InvariantCulture));
      rtnVal.TableKeyValueRecord("Total",   _total.ToString("n3", CultureInfo.InvariantCulture));

      return rtnVal.ToString();
    }


    public void IncrementCounter(long incr = 1)
    {
      IncrementCounterRestricted(incr);
    }

    #region IRandomize Members

    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Clearing first leaves the total at 0 when the random counter is not positive, the same
      // state that Read produces.
      Clear();
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);

      if (0 < _counter)
        _total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public void GetCounterAndTotal(out long counter, out double total)
    {
      counter = _counter;
      total = _total;
    }

    #endregion

    public void AggregateOnlyIfGreaterThanZero(long amount)
    {
      // Zero and negative amounts are ignored entirely, so they neither count as a sample nor
      // change the total.
      if (0 < amount)
        Aggregate(amount);
    }


    /// <summary>
    /// Can also return a boolean to determine if the counter was successfully incremented
    /// </summary>
    /// <param name="incr"></param>
    private bool IncrementCounterRestricted(long incr = 1)
    {
      // The returned flag keeps the counter and the total in step: Aggregate(double) skips the
      // total when this returns false.
      bool rc = long.MaxValue >= (_counter + incr);

      if (rc)
        _counter += incr;

      return rc;
    }


    public void DecrementCounter()
    {
      // Stops at zero, so this method never makes the counter negative; the total is not adjusted.
      if (0 < _counter)
        --_counter;
    }

    public const byte CurrentVersionValue = 1;
    public const string ClassName = "GlimpseSimpleDoubleMeasurement";
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeCounterKey = ClassName + ".Counter";
    public const string RandomizeTotalKey = ClassName + ".Total";


    /// <summary>
    /// Protected so derived types can change the sample count directly; Average, serialization and
    /// Randomize all branch on whether it is positive.
    /// </summary>
    protected long _counter;

    private double _total;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue),
      RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 1000),
      RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);
  } // GlimpseSimpleDoubleMeasurement
} // namespace
