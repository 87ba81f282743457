/*
 * Holds a numerator and a denominator as doubles and reports their ratio and percentage on demand,
 * returning null when the denominator is zero. Aggregation adds numerators and denominators
 * separately, so merged data gives the ratio of the sums rather than the mean of the ratios. The
 * binary form writes the base record, then numerator, then denominator, then an end-of-record
 * marker. The JSON form is a three-element array of version, numerator and denominator. Each Read
 * mirrors its Write, and Randomize fills all three with random values.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  [DataContract]
  public class RatioData : BaseVersionedData, ICloneable, IEquatable<RatioData>, IJsonReaderWriter, IRandomize
  {
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "RatioData";
    public const string RandomizeVersionKey = "RatioData.Version";
    public const string RandomizeDenominatorKey = "RatioData.Denominator";
    public const string RandomizeNumeratorKey = "RatioData.Numerator";
    private const int JsonSizeV1 = 3;
    private double _denominator;
    private double _numerator;

    [DataMember]
    public double Denominator
    {
      get
      {
        return _denominator;
      }

      set
      {
        _denominator = value;
      }
    }

    [DataMember]
    public double Numerator
    {
      get
      {
        return _numerator;
      }

      set
      {
        _numerator = value;
      }
    }

    /// <summary>
    /// Computed from numerator and denominator; the empty setter only lets data-contract
    /// deserialization succeed and discards whatever it is given.
    /// </summary>
    [DataMember]
    public double? Percentage
    {
      get
      {
        if (0 == _denominator) return null;
        // A zero denominator gives null here rather than a division by zero.
        return MathUtility.GetPercentage(_numerator, _denominator, 3);
      }

      set { }
    }

    [DataMember]
    public double? Ratio
    {
      get
      {
        if (0 == _denominator) return null;
        // Example: numerator 3 and denominator 4 give 0.75; a zero denominator gives null instead
        // of infinity or NaN.
        return _numerator / _denominator;
      }
      set { }
    }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// The denominator serves as the count of observations.
    /// </summary>
    public double CounterNonNullable => _denominator;

    /// <summary>
    /// Zero and negative denominators both become null, which is stricter than the zero-only test
    /// in Ratio.
    /// </summary>
    public double? CounterNullable => 0 < _denominator ? _denominator : (double?)null;

    public RatioData()
    {
    }

    public RatioData(double numerator, double denominator)
    {
      _numerator = numerator;
      _denominator = denominator;
    }

    public RatioData(RatioData copyFrom) : base(copyFrom)
    {
      _numerator = copyFrom._numerator;
      _denominator = copyFrom._denominator;
    }

    #region Randomization
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// Default ranges: denominator 500 to 1000 and numerator 1 to 1000, which keeps the denominator
    /// away from zero.
    /// </summary>
    private static readonly RandomizeParameter RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500L, 1000L);
    private static readonly RandomizeParameter RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1L, 1000L);

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion

    #region IO
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // Numerator is written before denominator; Read relies on that order.
      writer.Write(_numerator);
      writer.Write(_denominator);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public void Write(out JsonObject writer)
    {
      var collection = new List<JsonObject>(JsonSizeV1)
      {
        new JsonObject (Version),
        new JsonObject (_numerator),
        new JsonObject (_denominator)
      };

      writer = new JsonObject(collection);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      _numerator = reader.ReadDouble();
      _denominator = reader.ReadDouble();
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public void Read(JsonObject reader)
    {
      reader.ValidateArray(JsonSizeV1);
      var collection = reader.ArrayObject;

      var i = 0;
      // The positions match Write: version, numerator, denominator.
      Version = (byte)collection[i++].IntegerObject;
      _numerator = collection[i++].FloatObject;
      _denominator = collection[i++].FloatObject;
    }
    #endregion

    #region IMonitorable Interface
    public override string GetMonitorContent(MonitorFormat format)
    {
      var output = new HtmlWriter();

      // Nothing is shown for a zero denominator, so an empty ratio leaves the output empty.
      if (0 != _denominator)
      {
        output.TableKeyValueRecord("Ratio", Ratio);
        // The n2 format with the invariant culture gives two decimals and a thousands separator:
        // 1234.5 becomes "1,234.50".
        output.TableKeyValueRecord("Numerator", _numerator.ToString("n2", CultureInfo.InvariantCulture));
        output.TableKeyValueRecord("Denominator", _denominator.ToString("n2", CultureInfo.InvariantCulture));
      }

      return output.ToString();
    }
    #endregion

    #region ICloneable Interface
    public object Clone()
    {
      return new RatioData(this);
    }
    #endregion

    #region IEquatable<RatioData> Interface
    public bool Equals(RatioData other)
    {
      var retVal = base.Equals(other) &&
        _numerator.Equals(other._numerator) &&
        _denominator.Equals(other._denominator);

      return retVal;
    }
    #endregion

    #region IRandomize Interface
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = parameters.RandomByte(RandomizeVersion);
      // Each value is looked up by its key in parameters, with the class's own default parameter
      // passed alongside.
      _numerator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
      _denominator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
    }
    #endregion

    /// <summary>
    /// Only the two values are reset; Version is left as it is.
    /// </summary>
    public void Clear()
    {
      _numerator = 0;
      _denominator = 0;
    }

    /// <summary>
    /// Example: merging 1/2 with 3/4 gives 4/6, about 0.667, not the 0.625 mean of the two ratios.
    /// </summary>
    public void Aggregate(RatioData data)
    {
      _numerator += data._numerator;
      _denominator += data._denominator;
    }

    public void Aggregate(double numerator, double denominator)
    {
      _numerator += numerator;
      _denominator += denominator;
    }
  }
}
