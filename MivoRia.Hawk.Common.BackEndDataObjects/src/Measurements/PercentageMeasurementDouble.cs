/*
 * Tracks a numerator and a denominator as doubles and reports their ratio as a percentage, adding
 * its own version byte to the base Measurement record. A single sample counts as a hit when its
 * value is exactly 1, and every sample counts toward the denominator. Other ratio measurements
 * merge by adding both parts. The record is the base record followed by the version byte, the
 * numerator and the denominator, and Read consumes them in that order.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  [Serializable]
  public class PercentageMeasurementDouble : Measurement, IEquatable<PercentageMeasurementDouble>, IRatioMeasurementDouble
  {
    public const byte CurrentVersionValuePct = 1;

    public const string ClassName = "PercentageMeasurementDouble";


    public const string RandomizeVersionPctKey = ClassName + ".Version";
    public const string RandomizeDenominatorKey = ClassName + ".Denominator";
    public const string RandomizeNumeratorKey = ClassName + ".Numerator";

    private double _denominator;

    private double _numerator;

    private static readonly RandomizeParameter RandomizeVersionPct = new RandomizeParameter(RandomizeVersionPctKey, CurrentVersionValuePct),
      RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500, 1000),
      RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1, 1000);

    /// <summary>
    /// Versions this class's fields separately from the base record; Clear leaves it unchanged.
    /// </summary>
    private byte _versionPct = CurrentVersionValuePct;

    #region Constructors and Destructors

    public PercentageMeasurementDouble() {}

    public PercentageMeasurementDouble(double numerator, double denominator)
    {
      _numerator = numerator;
      _denominator = denominator;
    }

    public PercentageMeasurementDouble(PercentageMeasurementDouble copyFrom)
      : base(copyFrom)
    {
      _versionPct = copyFrom._versionPct;
      _numerator = copyFrom._numerator;
      _denominator = copyFrom._denominator;
    }

    #endregion


    public double Denominator => _denominator;

    public double Numerator => _numerator;


    /// <summary>
    /// Returns the percentage rounded to three digits.
    /// </summary>
    public double Percentage => MathUtility.GetPercentage(_numerator, _denominator, 3);


    public byte VersionPct
    {
      get { return _versionPct; }
      // Every assignment, whether from reading or randomizing, passes through
      // ValidateVersionForReading against CurrentVersionValuePct.
      private set { _versionPct = ValidateVersionForReading(value, CurrentVersionValuePct); }
    }


    /// <summary>
    /// Null while the denominator is zero or negative, so an empty measurement is not reported as 0
    /// percent.
    /// </summary>
    public override double? CounterNullable => 0 < _denominator ? Percentage : (double?)null;

    public override MeasurementClassType MeasurementClass => MeasurementClassType.PercentageDouble;

    public double? RatioNullable => CounterNullable;


    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);

      // The version field is passed by reference to ValidateVersionForWriting, and its result is
      // the byte written ahead of the two doubles.
      writer.Write(ValidateVersionForWriting(ref _versionPct, CurrentVersionValuePct));
      writer.Write(_numerator);
      writer.Write(_denominator);
    }


    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);
      // Assigning through the property validates the version before the numerator and denominator
      // are read.
      VersionPct = reader.ReadByte();
      _numerator = reader.ReadDouble();
      _denominator = reader.ReadDouble();
    }


    public override void Aggregate(IMeasurement measurement)
    {
      // Double-based ratios are checked first, then long-based ratios, whose parts are widened and
      // added; any other measurement is ignored.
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


    public override void Aggregate(long amount)
    {
      // Exactly 1 counts as a hit and any other value as a miss, so feeding 1, 0, 1 leaves
      // numerator 2 and denominator 3.
      if (1 == amount)
        ++_numerator;

      ++_denominator;
    }

    public override void Aggregate(double amount)
    {
      // The comparison is exact, so 0.999 counts as a miss and only raises the denominator.
      if (1.0 == amount)
        ++_numerator;

      ++_denominator;
    }


    public override void Clear()
    {
      _numerator = 0;
      _denominator = 0;
    }


    public override object Clone()
    {
      return new PercentageMeasurementDouble(this);
    }


    public bool Equals(PercentageMeasurementDouble other)
    {
      // Compares only this class's version and the two parts; state held by the base class is not
      // part of equality.
      bool rtnVal = _versionPct.Equals(other._versionPct)
                    && _numerator.Equals(other._numerator)
                    && _denominator.Equals(other._denominator);
      return rtnVal;
    }


    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Base fields are randomized first, then the version and the parts; each part uses the
      // caller's parameter for its key when one is present, otherwise the class default.
      base.Randomize(parameters);

      VersionPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionPct);
      _numerator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
      _denominator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
    }


    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      // Applies the base Measurement version rules first, then this class's own version key to the
      // result.
      IDictionary<string, RandomizeParameter> d = Measurement.GetVersionParameters(version, parameters);

      return RandomizeUtility.GetVersionParameters(version, d, CurrentVersionValuePct, RandomizeVersionPctKey);
    }


    /// <summary>
    /// Adds pre-counted parts in one step; merging 3 of 4 into 1 of 2 gives 4 of 6.
    /// </summary>
    public void Aggregate(double numerator, double denominator)
    {
      _numerator += numerator;
      _denominator += denominator;
    }
  } // PercentageMeasurementDouble
} // namespace
