/*
 * Stores a Wi-Fi signal strength in dBm as an int that must be negative, from an int or a parsed
 * string. The default instance, Invalid, holds 0, which both constructors reject, so 0 works as
 * the invalid marker for equality and text output. The string constructor throws a distinct
 * exception and message key for null, blank, unparsable and non-negative input.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;


namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
  [TypeConverter(typeof(IntegralValueObjectConverter<SignalStrength,int>))]
  public struct SignalStrength
  {
    public static readonly SignalStrength Invalid = new SignalStrength( );

    private readonly int _value;

    // The signal strength [in dBm].
    public SignalStrength( int signalStrengthValue )
    {
      // Zero is rejected along with positive readings because 0 is the stored value of Invalid;
      // -67 is accepted.
      if( signalStrengthValue >= 0 )
        throw new ArgumentOutOfRangeException("must be a value < 0", nameof(signalStrengthValue));
      _value = signalStrengthValue;
    }

    public SignalStrength( string value )
    {
      if (value is null)
        throw new ArgumentNullException(nameof(value), "cp-wifi.internal.failure.metric-null");
      if (string.IsNullOrWhiteSpace(value))
        throw new ArgumentException(nameof(value), "cp-wifi.internal.failure.metric-value-invalid");
      // Parsing follows the current culture, so "-67" gives -67 while "-67.5" fails as a parse
      // error.
      if (!int.TryParse(value, out var parsedValue))
        throw new ArgumentOutOfRangeException("SignalStrength", value, "cp-wifi.internal.failure.metric-value-parse-error");
      if (parsedValue < 0)
        _value = parsedValue;
      else
        throw new ArgumentOutOfRangeException("SignalStrength", value, "cp-wifi.internal.failure.metric-value-invalid");
    }

    public static bool operator ==(SignalStrength lhs, SignalStrength rhs) => lhs._value == rhs._value;
    public static bool operator !=(SignalStrength lhs, SignalStrength rhs) => !(lhs == rhs);

    /// <summary>
    /// Invalid casts to 0, which callers can tell apart from a real reading because every accepted
    /// value is below zero.
    /// </summary>
    public static explicit operator int(SignalStrength signalStrength) => signalStrength._value;

    public override bool Equals(object obj) => obj is SignalStrength && this == (SignalStrength)obj;
    public override int GetHashCode() => _value.GetHashCode()  ;
    public override string ToString() => this != Invalid ? $"{_value}" : InvalidString;

    private static readonly string InvalidString = "<SignalStrength.Invalid>";
  }
}
