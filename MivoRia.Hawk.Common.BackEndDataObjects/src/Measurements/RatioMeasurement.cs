/*
 * Holds two ratio measurements, one with long and one with double numerator and denominator, each
 * adding its own version byte to the base Measurement record. Samples and merged measurements add
 * into the numerator and denominator. The ratio, average and weighted average all report numerator
 * divided by denominator, or null when the denominator is not positive, and the total properties
 * expose the numerator. Each class writes the base record, its version byte, the numerator and the
 * denominator, and reads them back in the same order. Merging accepts either the long or the
 * double ratio interface and converts between them.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  [Serializable]
  public class RatioMeasurement : Measurement, IAverageMeasurement, IEquatable<RatioMeasurement>, IRatioMeasurement
  {
    #region Constructors and Destructors

    public RatioMeasurement() {}


    /// <summary>
    /// Stores the parts as given; a zero denominator is allowed and makes the nullable ratio
    /// properties return null.
    /// </summary>
    public RatioMeasurement(long numerator, long denominator)
    {
      _numerator = numerator;
      _denominator = denominator;
    }


    public RatioMeasurement(RatioMeasurement copyFrom)
      : base(copyFrom)
    {
      _versionRatio = copyFrom._versionRatio;
      _numerator = copyFrom._numerator;
      _denominator = copyFrom._denominator;
    }

    #endregion


    #region Public Properties

    public double? AverageNullable => RatioNullable;

    public long Denominator
    {
      get { return _denominator; }
      set { _denominator = value; }
    }


    /// <summary>
    /// The cast to double before dividing avoids integer division: 3 over 4 yields 0.75 rather than
    /// 0.
    /// </summary>
    public override double? CounterNullable => 0 >= _denominator ? (double?)null : ((double)_numerator / _denominator);

    public double? MaxNullable => null;

    public double? MinNullable => null;

    public long Numerator
    {
      get { return _numerator; }
      set { _numerator = value; }
    }


    /// <summary>
    /// Same division as CounterNullable, but returns 0 instead of null when the denominator is zero
    /// or negative.
    /// </summary>
    public double Ratio => 0 >= _denominator ? 0 : ((double)_numerator / _denominator);


    public override MeasurementClassType MeasurementClass => MeasurementClassType.Ratio;

    public double? RatioNullable => CounterNullable;

    /// <summary>
    /// The totals report the numerator, so after feeding sample values through Aggregate(long) the
    /// total is their sum.
    /// </summary>
    public override double TotalDouble => _numerator;


    public override double? TotalDoubleNullable => _numerator;


    public override long TotalLong => _numerator;

    public double? WeightedAverageNullable => RatioNullable;


    public byte VersionRatio
    {
      get { return _versionRatio; }
      // Assignments from reading and randomizing are validated against CurrentVersionValueRatio.
      private set { _versionRatio = ValidateVersionForReading(value, CurrentVersionValueRatio); }
    }


    #endregion

    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);

      // The version byte follows the base record and precedes the two longs; ReadNoEndOfRecord
      // must consume them in this order.
      writer.Write(ValidateVersionForWriting(ref _versionRatio, CurrentVersionValueRatio));
      writer.Write(_numerator);
      writer.Write(_denominator);
    }


    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);
      VersionRatio = reader.ReadByte();
      // ReadInt64 matches the eight-byte long written for each part.
      _numerator = reader.ReadInt64();
      _denominator = reader.ReadInt64();
    }


    public override void Aggregate(double amount)
    {
      // The fractional part is dropped: a sample of 2.9 adds 2 to the numerator and still counts
      // one sample in the denominator.
      _numerator += (long)amount;
      ++_denominator;
    }


    public override void Aggregate(long amount)
    {
      // Each call adds one sample, so the ratio becomes the mean of the samples: 10 then 20 gives
      // 30 over 2, a ratio of 15.
      _numerator += amount;
      ++_denominator;
    }


    public override void Aggregate(IMeasurement measurement)
    {
      // Long ratios are preferred; double ratios are truncated part by part, so 2.7 over 3.9 adds
      // 2 and 3; other measurement kinds are ignored.
      IRatioMeasurement ratio = measurement as IRatioMeasurement;

      if (null != ratio)
      {
        _numerator += ratio.Numerator;
        _denominator += ratio.Denominator;
      }
      else
      {
        IRatioMeasurementDouble ratioDouble = measurement as IRatioMeasurementDouble;

        if (null != ratioDouble)
        {
          _numerator += (long)ratioDouble.Numerator;
          _denominator += (long)ratioDouble.Denominator;
        }
      }
    }


    public override void Clear()
    {
      _numerator = 0;
      _denominator = 0;
    }


    public override object Clone()
    {
      return new RatioMeasurement(this);
    }


    public bool Equals(RatioMeasurement other)
    {
      // Equality covers the version and the two parts only, not base-class state.
      bool rtnVal = _versionRatio.Equals(other._versionRatio)
                    && _numerator.Equals(other._numerator)
                    && _denominator.Equals(other._denominator);

      return rtnVal;
    }


    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      base.Randomize(parameters);

      VersionRatio = RandomizeUtility.RandomByte(parameters, RandomizeVersionRatio);
      // Each part draws from the caller's parameter for its key when one is given, otherwise from
      // the class default, after the base fields and the version.
      _numerator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
      _denominator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      // Base Measurement version rules apply first, then this class's version key is applied to
      // the result.
      IDictionary<string, RandomizeParameter> u = Measurement.GetVersionParameters(version, parameters);

      return RandomizeUtility.GetVersionParameters(version, u, CurrentVersionValueRatio, RandomizeVersionRatioKey);
    }


    /// <summary>
    /// Adds pre-summed parts directly, unlike Aggregate(long), which always adds exactly one to the
    /// denominator.
    /// </summary>
    public void Aggregate(long numerator, long denominator)
    {
      _numerator += numerator;
      _denominator += denominator;
    }

    public const byte CurrentVersionValueRatio = 1;

    public const string ClassName = "RatioMeasurement";

    public const string RandomizeVersionRatioKey = ClassName + ".Version";
    public const string RandomizeDenominatorKey = ClassName + ".Denominator";
    public const string RandomizeNumeratorKey = ClassName + ".Numerator";


    private long _denominator;

    private long _numerator;

    private static readonly RandomizeParameter RandomizeVersionRatio = new RandomizeParameter(RandomizeVersionRatioKey, CurrentVersionValueRatio),
      RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500, 1000),
      RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1, 1000);

    /// <summary>
    /// Starts at the current version; Clear does not reset it.
    /// </summary>
    private byte _versionRatio = CurrentVersionValueRatio;
  } // RatioMeasurement

  /// <summary>
  /// Double-valued counterpart of RatioMeasurement with the same record order, except that both
  /// parts are stored as doubles.
  /// </summary>
  [Serializable]
  public class RatioMeasurementDouble : Measurement, IAverageMeasurement, IEquatable<RatioMeasurementDouble>, IRatioMeasurementDouble
  {
    #region Constructors and Destructors

    public RatioMeasurementDouble() {}

    public RatioMeasurementDouble(double numerator, double denominator)
    {
      _numerator = numerator;
      _denominator = denominator;
    }

    public RatioMeasurementDouble(RatioMeasurementDouble copyFrom)
      : base(copyFrom)
    {
      _versionPct = copyFrom._versionPct;
      _numerator = copyFrom._numerator;
      _denominator = copyFrom._denominator;
    }

    #endregion


    #region Public Properties

    public double? AverageNullable => RatioNullable;

    public double Denominator => _denominator;


    public double? MaxNullable => null;

    public double? MinNullable => null;

    public double Numerator => _numerator;


    /// <summary>
    /// Returns 0 when the denominator is not positive, and a NaN denominator also fails the test
    /// and gives 0; 1.5 over 6 gives 0.25.
    /// </summary>
    public double Ratio => 0.0 < _denominator ? _numerator / _denominator : 0;


    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public override double TotalDouble => _numerator;


    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public override double? TotalDoubleNullable => _numerator;


    /// <summary>
    /// Truncates the numerator toward zero, so 7.8 reads as 7.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public override long TotalLong => (long)_numerator;


    public double? WeightedAverageNullable => RatioNullable;

    public byte VersionPct
    {
      get { return _versionPct; }
      // Holds this class's record version, validated against CurrentVersionValuePct on every
      // assignment.
      private set { _versionPct = ValidateVersionForReading(value, CurrentVersionValuePct); }
    }


    #endregion


    /// <summary>
    /// Both fields are doubles, so no cast is needed; null when the denominator is zero or
    /// negative.
    /// </summary>
    public override double? CounterNullable => 0 < _denominator ? _numerator/_denominator : (double?)null;

    public override MeasurementClassType MeasurementClass => MeasurementClassType.RatioDouble;

    public double? RatioNullable => CounterNullable;


    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);

      // The version byte precedes the two doubles, and ReadNoEndOfRecord reads the same sequence.
      writer.Write(ValidateVersionForWriting(ref _versionPct, CurrentVersionValuePct));
      writer.Write(_numerator);
      writer.Write(_denominator);
    }


    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);
      VersionPct = reader.ReadByte();
      _numerator = reader.ReadDouble();
      _denominator = reader.ReadDouble();
    }


    public override void Aggregate(IMeasurement measurement)
    {
      // Double ratios are preferred; long ratios are widened to double; anything else leaves the
      // fields unchanged.
      IRatioMeasurementDouble ratio = measurement as IRatioMeasurementDouble;

      if (null != ratio)
      {
        _numerator += ratio.Numerator;
        _denominator += ratio.Denominator;
      }
      else
      {
        IRatioMeasurement ratio2 = measurement as IRatioMeasurement;

        if (null != ratio2)
        {
          _numerator += ratio2.Numerator;
          _denominator += ratio2.Denominator;
        }
      }
    }


    public override void Clear()
    {
      _numerator = 0;
      _denominator = 0;
    }


    public override object Clone()
    {
      return new RatioMeasurementDouble(this);
    }


    public bool Equals(RatioMeasurementDouble other)
    {
      // The doubles are compared exactly, so values that differ only by rounding are not equal.
      bool rtnVal = _versionPct.Equals(other._versionPct)
                    && _numerator.Equals(other._numerator)
                    && _denominator.Equals(other._denominator);
      return rtnVal;
    }


    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Base fields are randomized first, then the version, then each part from the caller's
      // parameter for its key or the class default.
      base.Randomize(parameters);

      VersionPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionPct);
      _numerator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
      _denominator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
    }


    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      IDictionary<string, RandomizeParameter> d = Measurement.GetVersionParameters(version, parameters);

      return RandomizeUtility.GetVersionParameters(version, d, CurrentVersionValuePct, RandomizeVersionPctKey);
    }


    public void Aggregate(double numerator, double denominator)
    {
      // Adds pre-counted parts in one step, so 1.5 of 2 merged into 3 of 4 gives 4.5 of 6.
      _numerator += numerator;
      _denominator += denominator;
    }

    public const byte CurrentVersionValuePct = 1;

    public const string ClassName = "RatioMeasurementDouble";


    public const string RandomizeVersionPctKey = ClassName + ".Version";
    public const string RandomizeDenominatorKey = ClassName + ".Denominator";
    public const string RandomizeNumeratorKey = ClassName + ".Numerator";

    private double _denominator;

    private double _numerator;

    private static readonly RandomizeParameter RandomizeVersionPct = new RandomizeParameter(RandomizeVersionPctKey, CurrentVersionValuePct),
      RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500, 1000),
      RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1, 1000);

    private byte _versionPct = CurrentVersionValuePct;
  } // RatioMeasurementDouble
} // namespace
