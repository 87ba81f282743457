/*
 * Stores a default, minimum and maximum as doubles and validates double or float values against
 * them. A value inside the inclusive range passes through, and a value above the maximum can
 * optionally be clamped to it. Anything else yields the default and false. The float accessors and
 * the float Validate narrow the stored doubles with plain casts.
 */
using System;

namespace MivoRia.Common.Core.Configuration;

public class ConfigParameterFloatLimits : IEquatable<ConfigParameterFloatLimits>
{
    private double _default;
    private double _min;
    private double _max;

    public double Default => _default;
    public float DefaultFloat => (float)_default;

    public double Max => _max;
    public float MaxFloat => (float)_max;

    public double Min => _min;
    public float MinFloat => (float)_min;

    /// <summary>
    /// Example: (20, 0, 10) keeps min 0 and max 10 and pulls the default down to 10; (5, 10, 0)
    /// swaps the bounds to 0 and 10 and keeps 5.
    /// </summary>
    public ConfigParameterFloatLimits(double defaultValue, double minValue, double maxValue)
    {
        if (minValue > maxValue)
        {
            double temp = minValue;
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
        return $"default={_default:n2}; min={_min:n2}; max={_max:n2}";
    }

    public bool Equals(ConfigParameterFloatLimits? other)
    {
        return _default == other!._default && _min == other._min && _max == other._max;
    }

    public double Validate(double value)
    {
        Validate(value, out double result);
        return result;
    }

    public bool Validate(double value, out double valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        bool overMax = _max < value;
        // A value below the minimum never clamps, even with the flag set: with limits (5, 0, 10),
        // 12 gives 10 and true only when the flag is set, while -1 always gives 5 and false.
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? _max : value;
        }
        else
        {
            result = false;
            valueValidated = _default;
        }

        return result;
    }

    public float Validate(float value)
    {
        Validate(value, out float result);
        return result;
    }

    public bool Validate(float value, out float valueValidated, bool useMaxValueIfGreaterThanMaxValue = false)
    {
        bool result = true;

        bool overMax = _max < value;
        if (_min <= value && ((overMax == false) || useMaxValueIfGreaterThanMaxValue))
        {
            valueValidated = overMax ? (float)_max : value;
        }
        else
        {
            result = false;
            // The double default is checked against the float range before narrowing, so this
            // failure path throws OverflowException instead of returning an infinite float.
            if ((float.MinValue <= _default) && (float.MaxValue >= _default))
                valueValidated = (float)_default;
            else
                throw new OverflowException("The default value cannot be set to a 'float', since it's value is not between its MinValue and MaxValue.");
        }

        return result;
    }
}
