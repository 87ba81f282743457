/*
 * Keeps a double range with a default, clamped at construction, and validates doubles or floats
 * against it, returning the default when a value falls outside. Values above Max may instead be
 * clamped to Max when the caller asks; values below Min always fall back to the default.
 */
using System;

namespace MivoRia.Common.Core.Configuration
{
  public class ConfigParameterFloatLimits : IEquatable<ConfigParameterFloatLimits>
  {
    double _default;
    double _min;
    double _max;
    public double Default
    {
      get { return _default; }
    }
    /// <summary>
    /// The float views cast from double, so they lose precision and turn values beyond float range
    /// into infinity.
    /// </summary>
    public float DefaultFloat
    {
      get { return (float)_default; }
    }
    public double Max
    {
      get { return _max; }
    }
    public float MaxFloat
    {
      get { return (float)_max; }
    }
    public double Min
    {
      get { return _min; }
    }
    public float MinFloat
    {
      get { return (float)_min; }
    }
    /// <summary>
    /// Example: (20, 10, 1) swaps to min 1, max 10 and then clamps the default to 10.
    /// </summary>
    public ConfigParameterFloatLimits(double defaultValue,
                                      double minValue,
                                      double maxValue)
    {
      if (minValue > maxValue)
      {
        double swap = minValue;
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
    public override string ToString()
    {
      return string.Format("default={0:n2}; min={1:n2}; max={2:n2}",
                           _default,
                           _min,
                           _max);
    }
    public bool Equals(ConfigParameterFloatLimits other)
    {
      bool equals = (_default == other._default) &&
                    (_min == other._min) &&
                    (_max == other._max);
      return equals;
    }
    public double Validate(double value)
    {
      double valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// With default 5, min 1, max 10: 12 gives false and 5, but true and 10 when the flag is set; 0
    /// gives false and 5 either way. NaN fails every comparison, so it gets the default.
    /// </summary>
    public bool Validate(double value,
                         out double valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < value);
      if ((_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? _max : value;
      else
      {
        validated = false;
        valueValidated = _default;
      }
      return validated;
    }
    public float Validate(float value)
    {
      float valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// The float value is widened to double for the checks, so only the default needs a float-range
    /// test, which throws OverflowException instead of returning a rounded value.
    /// </summary>
    public bool Validate(float value,
                         out float valueValidated,
                         bool useMaxValueIfGreaterThanMaxValue = false)
    {
      bool validated = true;
      bool maxValueLessThanValue = (_max < value);
      if ((_min <= value) &&
          (!maxValueLessThanValue || useMaxValueIfGreaterThanMaxValue))
        valueValidated = maxValueLessThanValue ? (float)_max : value;
      else
      {
        validated = false;
        if ((_default >= float.MinValue) && (_default <= float.MaxValue))
          valueValidated = (float)_default;
        else
          throw new OverflowException("The default value cannot be set to a 'float', since it's value is not between its MinValue and MaxValue.");
      }
      return validated;
    }
  }
}
