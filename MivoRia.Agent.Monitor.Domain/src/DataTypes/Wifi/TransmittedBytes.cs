/*
 * Holds a count of transmitted bytes as an unsigned 64-bit value that must be nonzero, from a
 * number or a parsed string. The default instance, Invalid, holds 0, which both constructors
 * reject, so zero marks an invalid count in equality, text output and the ulong cast. The string
 * constructor throws a distinct exception and message key for null, blank, unparsable and zero
 * input.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;


namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
  [TypeConverter(typeof(IntegralValueObjectConverter<TransmittedBytes,ulong>))]
  public struct TransmittedBytes
  {
    public static readonly TransmittedBytes Invalid = new TransmittedBytes( );
    private readonly ulong _value;

    // The number of bytes that were transmitted.
    public TransmittedBytes( ulong transmittedByteCount )
    {
      // Zero is reserved for Invalid, so a real count of no bytes cannot be represented.
      if (transmittedByteCount == 0)
        throw new ArgumentOutOfRangeException("must be a value > 0", nameof(transmittedByteCount));
      _value = transmittedByteCount;
    }

    public TransmittedBytes( string value )
    {
      if( value is null )
        throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
      if( string.IsNullOrWhiteSpace(value) )
        throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
      // A negative string such as "-5", or one above the ulong maximum of 18446744073709551615,
      // fails parsing and gets the parse-error key.
      if( !ulong.TryParse(value, out var parsedValue) )
        throw new ArgumentOutOfRangeException("TransmittedBytes", value, "cp-wifi.internal.failure.metric-value-parse-error");
      // "0" parses but is rejected here with the invalid-value key rather than the parse-error
      // key.
      if (parsedValue > 0)
        _value = parsedValue;
      else
        throw new ArgumentOutOfRangeException("TransmittedBytes", value, "cp-wifi.internal.failure.metric-value-invalid");
    }

    public static bool operator ==(TransmittedBytes lhs, TransmittedBytes rhs) => lhs._value == rhs._value;
    public static bool operator !=(TransmittedBytes lhs, TransmittedBytes rhs) => !(lhs == rhs);

    /// <summary>
    /// Invalid casts to 0, which no accepted count can equal.
    /// </summary>
    public static explicit operator ulong(TransmittedBytes transmittedBytes) => transmittedBytes._value;

    public override bool Equals(object obj) => obj is TransmittedBytes && this == (TransmittedBytes)obj;
    public override int GetHashCode() => _value.GetHashCode();
    public override string ToString() => this != Invalid ? $"{_value}" : InvalidString;

    private static readonly string InvalidString = "<TransmittedBytes.Invalid>";
  }
}
