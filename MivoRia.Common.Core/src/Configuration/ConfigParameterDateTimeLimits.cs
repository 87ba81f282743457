/*
 * Holds a DateTime range with a default and checks values against it, returning the default for
 * any value outside the inclusive bounds.
 */
using System;

namespace MivoRia.Common.Core.Configuration
{
  public class ConfigParameterDateTimeLimits : IEquatable<ConfigParameterDateTimeLimits>
  {
    DateTime _default;
    DateTime _min;
    DateTime _max;
    public DateTime Default
    {
      get { return _default; }
    }
    public DateTime Max
    {
      get { return _max; }
    }
    public DateTime Min
    {
      get { return _min; }
    }
    /// <summary>
    /// Reversed bounds are swapped and the default clamped into them: with times T0 &lt; T1 &lt;
    /// T2, default T0, min T2 and max T1 give min T1, max T2, default T1.
    /// </summary>
    public ConfigParameterDateTimeLimits(DateTime defaultValue,
                                         DateTime minValue,
                                         DateTime maxValue)
    {
      if (minValue > maxValue)
      {
        DateTime swap = minValue;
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
      return string.Format("default={0}; min={1}; max={2}",
                           _default,
                           _min,
                           _max);
    }
    public bool Equals(ConfigParameterDateTimeLimits other)
    {
      bool equals = (_default == other._default) &&
                    (_min == other._min) &&
                    (_max == other._max);
      return equals;
    }
    /// <summary>
    /// Drops the success flag, so callers cannot tell an accepted value equal to Default from a
    /// replaced one.
    /// </summary>
    public DateTime Validate(DateTime value)
    {
      DateTime valueValidated;
      Validate(value,
               out valueValidated);
      return valueValidated;
    }
    /// <summary>
    /// Both ends are inclusive; unlike the numeric limits there is no clamp option, so a value past
    /// Max gets the default and false.
    /// </summary>
    public bool Validate(DateTime value,
                         out DateTime valueValidated)
    {
      bool validated = true;
      if ((_min <= value) &&
          (_max >= value))
        valueValidated = value;
      else
      {
        validated = false;
        valueValidated = _default;
      }
      return validated;
    }
  }
}
