/*
 * Keeps a default, minimum and maximum DateTime and checks values against the inclusive range,
 * returning the default for anything outside it. Unlike the numeric limits, it has no option to
 * clamp a value to the maximum.
 */
using System;

namespace MivoRia.Common.Core.Configuration;

public class ConfigParameterDateTimeLimits : IEquatable<ConfigParameterDateTimeLimits>
{
    private DateTime _default;
    private DateTime _min;
    private DateTime _max;

    public DateTime Default => _default;
    public DateTime Max => _max;
    public DateTime Min => _min;

    /// <summary>
    /// Reversed bounds are swapped first, then the default is pulled into the range, so min &lt;=
    /// default &lt;= max holds after construction.
    /// </summary>
    public ConfigParameterDateTimeLimits(DateTime defaultValue, DateTime minValue, DateTime maxValue)
    {
        if (minValue > maxValue)
        {
            DateTime temp = minValue;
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

    public override string ToString()
    {
        return $"default={_default}; min={_min}; max={_max}";
    }

    public bool Equals(ConfigParameterDateTimeLimits? other)
    {
        return _default == other!._default && _min == other._min && _max == other._max;
    }

    /// <summary>
    /// Drops the pass or fail flag and returns only the accepted value or the default.
    /// </summary>
    public DateTime Validate(DateTime value)
    {
        Validate(value, out DateTime result);
        return result;
    }

    public bool Validate(DateTime value, out DateTime valueValidated)
    {
        bool result = true;

        if (_min <= value && _max >= value)
        {
            valueValidated = value;
        }
        else
        {
            result = false;
            valueValidated = _default;
        }

        return result;
    }
}
