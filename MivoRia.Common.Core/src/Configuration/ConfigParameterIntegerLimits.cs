/*
 * Holds a long range with a default and validates each integer type from sbyte to ulong against
 * it, replacing out-of-range input with the default or, on request, clamping values above Max down
 * to Max. Through its base class and interfaces it also carries a version byte, writes and reads
 * itself as a four-element JSON array, emits a monitor table row as HTML or comma-separated text,
 * and fills itself with random values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Configuration
{
  public class ConfigParameterIntegerLimits : BaseVersionedData, IEquatable<ConfigParameterIntegerLimits>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
  {
    /// <summary>
    /// Written as the first JSON element and reported by CurrentVersion; it is also the one value
    /// held in RandomizeVersion's array.
    /// </summary>
    public const byte CurrentVersionValue = 1;
    /// <summary>
    /// These keys name the entries in the dictionary passed to Randomize; the version key is also
    /// what GetVersionParameters hands to RandomizeUtility.
    /// </summary>
    public const string RandomizeVersionKey = "ConfigParameterIntegerLimits.Version";
    public const string RandomizeDefaultKey = "ConfigParameterIntegerLimits.Default";
    public const string RandomizeMaxKey = "ConfigParameterIntegerLimits.Max";
    public const string RandomizeMinKey = "ConfigParameterIntegerLimits.Min";
    /// <summary>
    /// Element count Write produces and Read demands: version, default, min, max.
    /// </summary>
    const int JsonSizeV1 = 4;
    /// <summary>
    /// Built from a one-element array holding CurrentVersionValue rather than from a pair of
    /// numbers like the other three parameters.
    /// </summary>
    static readonly RandomizeParameter RandomizeVersion =
      new RandomizeParameter(RandomizeVersionKey,
                             new long[] {CurrentVersionValue});
    static readonly RandomizeParameter RandomizeDefault =
      new RandomizeParameter(RandomizeDefaultKey,
                             50,
                             100);
    static readonly RandomizeParameter RandomizeMax =
      new RandomizeParameter(RandomizeMaxKey,
                             100,
                             200);
    static readonly RandomizeParameter RandomizeMin =
      new RandomizeParameter(RandomizeMinKey,
                             1,
                             50);
    /// <summary>
    /// Kept in min ≤ default ≤ max order by the constructor only; Read and Randomize assign them
    /// directly without that check.
    /// </summary>
    long _default;
    long _min;
    long _max;
    public long Default
    {
      get { return _default; }
    }
    /// <summary>
    /// The int views are plain casts, so in an unchecked context a value outside int range keeps
    /// only its low 32 bits, e.g. 4294967297 becomes 1.
    /// </summary>
    public int DefaultInt
    {
      get { return (int)_default; }
    }
    public long Max
    {
      get { return _max; }
    }
    public int MaxInt
    {
      get { return (int)_max; }
    }
    public long Min
    {
      get { return _min; }
    }
    public int MinInt
    {
      get { return (int)_min; }
    }
    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }
    /// <summary>
    /// Leaves all three fields at 0, which Read or Randomize then overwrite.
    /// </summary>
    public ConfigParameterIntegerLimits()
    {
    }
    /// <summary>
    /// Swaps reversed bounds, then clamps the default; e.g. (500, 100, 10) yields min 10, max 100,
    /// default 100.
    /// </summary>
    public ConfigParameterIntegerLimits(long defaultValue,
                                        long minValue,
                                        long maxValue)
    {
      if (minValue > maxValue)
      {
        long swap = minValue;
        minValue = maxValue;
        maxValue = swap;
      }
      if (defaultValue < minValue)
        defaultValue = minValue;
      else if (defaultValue > maxValue)
        defaultValue = maxValue;
      _default = defaultValue;
      _max = maxValue;
      _min = minValue;
    }
    /// <summary>
    /// Forwards to RandomizeUtility with this class's current version and version key, so the
    /// lookup is tied to ConfigParameterIntegerLimits.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                               IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version,
                                                   parameters,
                                                   CurrentVersionValue,
                                                   RandomizeVersionKey);
    }
    /// <summary>
    /// Uses the clamp flag's default of false, so anything above Max also gets the default.
    /// </summary>
    public long Validate(long value)
    {
      long valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// Example with default 50, min 1, max 100: 150 returns false and 50, or true and 100 when the
    /// flag is set; 0 returns false and 50 either way; 1 and 100 pass since both ends are
    /// inclusive.
    /// </summary>
    public bool Validate(long value,
                         out long valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < value);
      if ((_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? _max : value;
      else
      {
        valueValidated = _default;
        validated = false;
      }
      return validated;
    }
    public ulong Validate(ulong value)
    {
      ulong valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// Same rules as the long overload, but worked in ulong arithmetic so inputs above
    /// long.MaxValue are compared without overflow.
    /// </summary>
    public bool Validate(ulong value,
                         out ulong valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      // The long bounds are cast to ulong; a negative min is below every ulong, so it is not
      // cast. A negative default still turns into a large ulong.
      bool maxValueLessThanValue = ((ulong)_max < value);
      if ((_min < 0 || (ulong)_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((ulong)_max) : value;
      else
      {
        valueValidated = (ulong)_default;
        validated = false;
      }
      return validated;
    }
    public int Validate(int value)
    {
      int valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// The int is widened to long for the comparisons, so no input overflows; only the fallback can
    /// fail, throwing OverflowException when the default lies outside int range, e.g. default
    /// 3000000000 with input below Min.
    /// </summary>
    public bool Validate(int value,
                         out int valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < value);
      if ((_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((int)_max) : value;
      else
      {
        validated = false;
        if ((_default >= int.MinValue) && (_default <= int.MaxValue))
          valueValidated = (int)_default;
        else
          throw new OverflowException("The default value cannot be set to an 'int', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
    public uint Validate(uint value)
    {
      uint valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// Widens the input to long explicitly; since uint.MinValue is 0, a negative default makes
    /// out-of-range input throw OverflowException rather than return a value.
    /// </summary>
    public bool Validate(uint value,
                         out uint valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < (long)value);
      if ((_min <= (long)value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((uint)_max) : value;
      else
      {
        validated = false;
        if ((_default >= uint.MinValue) && (_default <= uint.MaxValue))
          valueValidated = (uint)_default;
        else
          throw new OverflowException("The default value cannot be set to a 'uint', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
    public short Validate(short value)
    {
      short valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// Same pattern for short: comparisons in long, and a default outside −32768 to 32767 throws
    /// once it is needed as the fallback.
    /// </summary>
    public bool Validate(short value,
                         out short valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < value);
      if ((_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((short)_max) : value;
      else
      {
        validated = false;
        if ((_default >= short.MinValue) && (_default <= short.MaxValue))
          valueValidated = (short)_default;
        else
          throw new OverflowException("The default value cannot be set to a 'short', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
    public ushort Validate(ushort value)
    {
      ushort valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// For ushort the default must lie in 0 to 65535 to serve as the fallback.
    /// </summary>
    public bool Validate(ushort value,
                         out ushort valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < (long)value);
      if ((_min <= (long)value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((ushort)_max) : value;
      else
      {
        validated = false;
        if ((_default >= ushort.MinValue) && (_default <= ushort.MaxValue))
          valueValidated = (ushort)_default;
        else
          throw new OverflowException("The default value cannot be set to a 'ushort', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
    public byte Validate(byte value)
    {
      byte valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// For byte the fallback default must lie in 0 to 255; e.g. default 300 with min 1 and input 0
    /// throws OverflowException.
    /// </summary>
    public bool Validate(byte value,
                         out byte valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < (long)value);
      if ((_min <= (long)value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((byte)_max) : value;
      else
      {
        validated = false;
        if ((_default >= byte.MinValue) && (_default <= byte.MaxValue))
          valueValidated = (byte)_default;
        else
          throw new OverflowException("The default value cannot be set to a 'byte', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
    public sbyte Validate(sbyte value)
    {
      sbyte valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// For sbyte the fallback default must lie in −128 to 127.
    /// </summary>
    public bool Validate(sbyte value,
                         out sbyte valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < value);
      if ((_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? ((sbyte)_max) : value;
      else
      {
        validated = false;
        if ((_default >= sbyte.MinValue) && (_default <= sbyte.MaxValue))
          valueValidated = (sbyte)_default;
        else
          throw new OverflowException("The default value cannot be set to a 'sbyte', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
    /// <summary>
    /// Uses n0 in the current culture, so digits are grouped, e.g. 1234567 shows as 1,234,567 under
    /// an English culture.
    /// </summary>
    public override string ToString()
    {
      return string.Format("default={0:n0}; min={1:n0}; max={2:n0}",
                           _default,
                           _min,
                           _max);
    }
    /// <summary>
    /// Writes one JSON array in fixed order (version, default, min, max), which Read indexes by
    /// position, so the two must change together.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      List<JsonObject> objects = new List<JsonObject>(JsonSizeV1);
      objects.Add(new JsonObject((long)Version));
      objects.Add(new JsonObject(_default));
      objects.Add(new JsonObject(_min));
      objects.Add(new JsonObject(_max));
      writer = new JsonObject(objects);
    }
    public void Read(JsonObject reader)
    {
      // Checks the array against JsonSizeV1 before indexing into its first four elements.
      reader.ValidateArray(JsonSizeV1);
      IList<JsonObject> objects = reader.ArrayObject;
      int ii = 0;
      // The version is narrowed to byte and not compared with CurrentVersionValue here; the bounds
      // are stored as read, without the constructor's swap or clamp.
      Version = (byte)objects[ii++].IntegerObject;
      _default = objects[ii++].IntegerObject;
      _min = objects[ii++].IntegerObject;
      _max = objects[ii++].IntegerObject;
    }
    /// <summary>
    /// The HTML header opens a table and adds a header row; GetMonitorContent returns bare rows, so
    /// its output belongs after this header.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format = MonitorFormat.Html)
    {
      if (format == MonitorFormat.Html)
      {
        HtmlWriter writer = new HtmlWriter();
        writer.Table()
              .Tr()
              .Th("Default")
              .Th("Min")
              .Th("Max")
              .TrEnd();
        return writer.ToString();
      }
      // The text header ends with a fixed CRLF, while content lines end with Environment.NewLine.
      return "Default,Min,Max\r\n";
    }
    public override string GetMonitorContent(MonitorFormat format = MonitorFormat.Html)
    {
      if (format == MonitorFormat.Html)
      {
        HtmlWriter writer = new HtmlWriter();
        writer.Tr()
              .Td(_default, "right")
              .Td(_min, "right")
              .Td(_max, "right")
              .TrEnd();
        return writer.ToString();
      }
      // InvariantCulture with plain placeholders writes digits without group separators, so the
      // comma-separated columns are not split the way ToString's n0 output would split them.
      return string.Format(CultureInfo.InvariantCulture,
                           "{0},{1},{2}{3}",
                           _default,
                           _min,
                           _max,
                           Environment.NewLine);
    }
    /// <summary>
    /// Combines base.Equals with the three fields, so two limits with equal bounds can still differ
    /// on whatever the base compares.
    /// </summary>
    public bool Equals(ConfigParameterIntegerLimits other)
    {
      bool equals =
        base.Equals(other) &&
        _default.Equals(other._default) &&
        _min.Equals(other._min) &&
        _max.Equals(other._max);
      return equals;
    }
    /// <summary>
    /// Draws version, default, min and max in that order using the static RandomizeParameter for
    /// each field, assigning fields directly so no swap or clamp is applied.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _default = RandomizeUtility.RandomLong(parameters, RandomizeDefault);
      _min = RandomizeUtility.RandomLong(parameters, RandomizeMin);
      _max = RandomizeUtility.RandomLong(parameters, RandomizeMax);
    }
  }
}
