/*
 * Holds a default, minimum and maximum as longs and validates each built-in integer type against
 * them, falling back to the default for rejected values. Each Validate pair works the same way:
 * the one-argument form calls the out form with clamping off and returns only the value. The same
 * limits can be written to and read from a four-item JSON array, filled with random values, and
 * compared. They can also be rendered as HTML or CSV monitor rows through the BaseVersionedData
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Configuration;

public class ConfigParameterIntegerLimits : BaseVersionedData, IRandomize, IEquatable<ConfigParameterIntegerLimits>, IJsonReaderWriter
{
    #region Constants

    /// <summary>
    /// Written as the first JSON item and returned by CurrentVersion; Read restores Version from
    /// that item.
    /// </summary>
    public const byte CurrentVersionValue = 1;

    public const string RandomizeVersionKey = "ConfigParameterIntegerLimits.Version";
    public const string RandomizeDefaultKey = "ConfigParameterIntegerLimits.Default";
    public const string RandomizeMaxKey = "ConfigParameterIntegerLimits.Max";
    public const string RandomizeMinKey = "ConfigParameterIntegerLimits.Min";

    /// <summary>
    /// Static settings handed to the dictionary's Random helpers in Randomize, one for the version
    /// and one for each limit.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeDefault = new(RandomizeDefaultKey, 50, 100);
    private static readonly RandomizeParameter RandomizeMax = new(RandomizeMaxKey, 100, 200);
    private static readonly RandomizeParameter RandomizeMin = new(RandomizeMinKey, 1, 50);

    // Version 1 only
    private const int JsonSizeV1 = 4;  // Number of values written

    #endregion

    #region Data Members

    /// <summary>
    /// The Int accessors narrow the long fields with plain casts and do no range check.
    /// </summary>
    private long _default = 0;
    public long Default => _default;
    public int DefaultInt => (int)_default;

    private long _max = 0;
    public long Max => _max;
    public int MaxInt => (int)_max;

    private long _min = 0;
    public long Min => _min;
    public int MinInt => (int)_min;

    public override byte CurrentVersion
    {
        get => CurrentVersionValue;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves all three limits at zero until Read or Randomize assigns them.
    /// </summary>
    public ConfigParameterIntegerLimits()
    {
    }
    /// <summary>Int and capitalized parameter names used by callers; same limits as the long constructor.</summary>
    /// <summary>Limits given with the parameter's name, minimum first (as the Hawk test settings declare them); a trailing step value is not kept.</summary>
    public ConfigParameterIntegerLimits(string name, long minValue, long maxValue, long defaultValue, int step = 0) : this(defaultValue, minValue, maxValue)
    {
    }

    /// <summary>
    /// Chains through the (long, int, int) overload, which widens the bounds to long and reaches
    /// the main constructor.
    /// </summary>
    public ConfigParameterIntegerLimits(int defaultInt, int minInt, int maxInt) : this((long)defaultInt, minInt, maxInt)
    {
    }

    /// <summary>Parameter names used by the Hawk synthetic library (009).</summary>
    public ConfigParameterIntegerLimits(long defaultValue, int minIntValue, int maxIntValue) : this(defaultValue, (long)minIntValue, (long)maxIntValue)
    {
    }

    public ConfigParameterIntegerLimits(ulong DefaultValue, ulong MinValue, ulong MaxValue) : this((long)DefaultValue, (long)MinValue, (long)MaxValue)
    {
    }

    /// <summary>
    /// Reversed bounds are swapped, then the default is pulled into the range: (500, 200, 100)
    /// becomes min 100, max 200, default 200.
    /// </summary>
    public ConfigParameterIntegerLimits(long defaultValue, long minValue, long maxValue)
    {
        if (minValue > maxValue)
        {
            long temp = minValue;
            minValue = maxValue;
            maxValue = temp;
        }

        if (defaultValue < minValue)
            defaultValue = minValue;
        else if (defaultValue > maxValue)
            defaultValue = maxValue;

        _default = defaultValue;
        _max = maxValue;
        _min = minValue;
    }

    #endregion

    // Methods

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        // Passes the requested version, together with this type's current version and version key,
        // to RandomizeUtility.
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public long Validate(long value)
    {
        Validate(value, out long result);
        return result;
    }

    public bool Validate(long value, out long valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        // Worked example with limits (50, 1, 100): 150 returns 50 and false, and 150 with the flag
        // returns 100 and true. A value of 0 returns 50 and false with or without the flag,
        // because values under Min never clamp.
        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? _max : value;
        }
        else
        {
            // The default always fits a long, so unlike the narrower overloads this path cannot
            // throw.
            valueValidated = _default;
            result = false;
        }

        return result;
    }

    // ulong

    public ulong Validate(ulong value)
    {
        Validate(value, out ulong result);
        return result;
    }

    public bool Validate(ulong value, out ulong valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        // A negative min is below every ulong, so it is not cast (the cast would wrap it to a
        // huge value and fail nearly every ulong).
        bool overMax = (ulong)_max < value;
        if ((_min < 0 || (ulong)_min <= value) && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (ulong)_max : value;
        }
        else
        {
            // The default is cast to ulong here without the range check the narrower overloads
            // make.
            valueValidated = (ulong)_default;
            result = false;
        }

        return result;
    }

    // int

    public int Validate(int value)
    {
        Validate(value, out int result);
        return result;
    }

    public bool Validate(int value, out int valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        // The int value widens to long for both comparisons, so limits outside the int range still
        // compare correctly; a Max above int.MaxValue never sets overMax.
        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (int)_max : value;
        }
        else
        {
            result = false;
            // The default is range-checked only on this failure path. Limits (3000000000, 0,
            // 4000000000) accept every non-negative int but throw OverflowException for -1,
            // because 3000000000 exceeds int.MaxValue.
            if ((int.MinValue <= _default) && (int.MaxValue >= _default))
                valueValidated = (int)_default;
            else
                throw new OverflowException("The default value cannot be set to an 'int', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }

    // uint

    public uint Validate(uint value)
    {
        Validate(value, out uint result);
        return result;
    }

    public bool Validate(uint value, out uint valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        // uint also widens to long, so the comparisons see its full 0 to 4294967295 range without
        // wrapping.
        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (uint)_max : value;
        }
        else
        {
            result = false;
            if ((uint.MinValue <= _default) && (uint.MaxValue >= _default))
                valueValidated = (uint)_default;
            else
                throw new OverflowException("The default value cannot be set to a 'uint', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }

    // short

    public short Validate(short value)
    {
        Validate(value, out short result);
        return result;
    }

    public bool Validate(short value, out short valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (short)_max : value;
        }
        else
        {
            result = false;
            if ((short.MinValue <= _default) && (short.MaxValue >= _default))
                valueValidated = (short)_default;
            else
                throw new OverflowException("The default value cannot be set to a 'short', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }

    // ushort

    public ushort Validate(ushort value)
    {
        Validate(value, out ushort result);
        return result;
    }

    public bool Validate(ushort value, out ushort valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (ushort)_max : value;
        }
        else
        {
            result = false;
            if ((ushort.MinValue <= _default) && (ushort.MaxValue >= _default))
                valueValidated = (ushort)_default;
            else
                throw new OverflowException("The default value cannot be set to a 'ushort', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }

    // byte

    public byte Validate(byte value)
    {
        Validate(value, out byte result);
        return result;
    }

    public bool Validate(byte value, out byte valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (byte)_max : value;
        }
        else
        {
            result = false;
            // With limits (300, 260, 1000), every byte is below Min, so each call reaches this
            // check and throws, since 300 exceeds byte.MaxValue.
            if ((byte.MinValue <= _default) && (byte.MaxValue >= _default))
                valueValidated = (byte)_default;
            else
                throw new OverflowException("The default value cannot be set to a 'byte', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }

    // sbyte

    public sbyte Validate(sbyte value)
    {
        Validate(value, out sbyte result);
        return result;
    }

    public bool Validate(sbyte value, out sbyte valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        // sbyte widens to long like the others, so negative limits compare directly; a Min of -10
        // accepts -5.
        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (sbyte)_max : value;
        }
        else
        {
            result = false;
            if ((sbyte.MinValue <= _default) && (sbyte.MaxValue >= _default))
                valueValidated = (sbyte)_default;
            else
                throw new OverflowException("The default value cannot be set to a 'sbyte', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }

    // Overrides

    public override string ToString()
    {
        // n0 uses the current culture's group separators and no decimals, so 1234567 shows as
        // "1,234,567" under en-US; the CSV monitor row below has no separators.
        return $"default={_default:n0}; min={_min:n0}; max={_max:n0}";
    }

    // IJsonReaderWriter

    public void Write(out JsonObject writer)
    {
        // Item order, Version then default, min, max, is what Read depends on; JsonSizeV1 must
        // match the number of items added.
        List<JsonObject> values = new(JsonSizeV1);

        values.Add(new JsonObject(Version));
        values.Add(new JsonObject(_default));
        values.Add(new JsonObject(_min));
        values.Add(new JsonObject(_max));

        writer = new JsonObject(values);
    }

    public void Read(JsonObject reader)
    {
        // Hands the expected item count to ValidateArray before indexing the array.
        reader.ValidateArray(JsonSizeV1);
        IList<JsonObject> array = reader.ArrayObject!;

        // Index variable increments to improve readability
        int index = 0;

        // Values are assigned as read, without the swap and clamp the constructor applies, so a
        // stored min above max is kept as is.
        Version = (byte)array[index++].IntegerObject!;
        _default = array[index++].IntegerObject!;
        _min = array[index++].IntegerObject!;
        _max = array[index++].IntegerObject!;


    }

    // IMonitor

    public override string GetMonitorHeader(MonitorFormat format)
    {
        if (format == MonitorFormat.Html)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            // The header starts a table and its header row; GetMonitorContent returns only a data
            // row with no table start.
            htmlWriter.Table().Tr().Th("Default").Th("Min").Th("Max").TrEnd();
            return htmlWriter.ToString();
        }

        // The CSV header ends with a fixed CRLF, while content rows end with Environment.NewLine.
        return "Default,Min,Max\r\n";
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
        if (format == MonitorFormat.Html)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            htmlWriter.Tr().Td(_default, "right").Td(_min, "right").Td(_max, "right").TrEnd();
            return htmlWriter.ToString();
        }

        // Formats with the invariant culture, so the row does not depend on the machine's culture
        // settings.
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}{3}", _default, _min, _max, Environment.NewLine);
    }

    // IEquatable

    public bool Equals(ConfigParameterIntegerLimits? other)
    {
        // The base class's equality check must pass before the three limits are compared.
        bool result = base.Equals(other)
            && _default.Equals(other!._default)
            && _min.Equals(other._min)
            && _max.Equals(other._max);
        return result;
    }

    // IRandomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        // Each field is drawn separately through the dictionary's Random helpers, bypassing the
        // constructor's swap and clamp. The resulting min, default and max therefore keep whatever
        // order the draws produce.
        Version = parameters.RandomByte(RandomizeVersion);
        _default = parameters.RandomLong(RandomizeDefault);
        _min = parameters.RandomLong(RandomizeMin);
        _max = parameters.RandomLong(RandomizeMax);
    }
}
