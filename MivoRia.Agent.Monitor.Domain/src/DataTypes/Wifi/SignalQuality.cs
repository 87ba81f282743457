/*
 * Holds a Wi-Fi signal quality percentage in a nullable int, taken from an int or parsed from a
 * string and accepted only within 0 to 100. The default instance, Invalid, holds null, which
 * equality keeps apart from every real reading, including 0. The string constructor throws a
 * distinct exception and message key for null, blank, unparsable and out-of-range input.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
  [TypeConverter(typeof(IntegralValueObjectConverter<SignalQuality, int>))]
  public struct SignalQuality
  {
    public static readonly SignalQuality Invalid = new SignalQuality( );
    private readonly int? _value;

    // The signal quality as a percentage (0 to 100.)
    public SignalQuality(int signalQualityPercent)
    {
      if (signalQualityPercent < 0 || signalQualityPercent > 100)
        throw new ArgumentOutOfRangeException("must be a value from 0 to 100", nameof(signalQualityPercent));
      _value = signalQualityPercent;
    }

    public SignalQuality(string value)
    {
      if( value is null )
        throw new ArgumentNullException( nameof(value), "cp-wifi.internal.failure.metric-null" );
      if (string.IsNullOrWhiteSpace(value))
        throw new ArgumentException(nameof(value), "cp-wifi.internal.failure.metric-value-invalid");
      // Parsing follows the current culture and allows surrounding whitespace and a sign, so " 85"
      // gives 85 while "85.5" fails here.
      if (!int.TryParse(value, out var parsedValue))
        throw new ArgumentOutOfRangeException("SignalQuality", value, "cp-wifi.internal.failure.metric-value-parse-error");
      // A string such as "101" parses but is rejected here with the invalid-value key rather than
      // the parse-error key.
      if (parsedValue >= 0 && parsedValue <= 100)
        _value = (int) parsedValue;
      else
        throw new ArgumentOutOfRangeException("SignalQuality", value, "cp-wifi.internal.failure.metric-value-invalid");
    }

    /// <summary>
    /// Nullable comparison treats null as equal only to null, so Invalid never equals a quality of
    /// 0.
    /// </summary>
    public static bool operator ==(SignalQuality lhs, SignalQuality rhs) => lhs._value == rhs._value;
    public static bool operator !=(SignalQuality lhs, SignalQuality rhs) => !(lhs == rhs);

    /// <summary>
    /// Invalid maps to -1, which lies outside 0 to 100 and so cannot be mistaken for a real
    /// percentage.
    /// </summary>
    public static explicit operator int(SignalQuality signalQuality) => signalQuality._value ?? -1;

    public override bool Equals(object obj) => obj is SignalQuality && this == (SignalQuality)obj;
    public override int GetHashCode() => _value.GetHashCode();
    public override string ToString() => this != Invalid ? $"{_value}" : InvalidString;

    private static readonly string InvalidString = "<SignalQuality.Invalid>";
  }
}
