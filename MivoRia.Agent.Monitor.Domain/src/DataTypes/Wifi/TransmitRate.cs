/*
 * Holds a Wi-Fi transmit rate in Mbit/s as a float that must be above zero, from a float or a
 * parsed string. The default instance, Invalid, holds 0f, which both constructors reject, so zero
 * marks an invalid rate in equality, text output and the float cast. Equality uses exact float
 * comparison, so 54.0 and 54.00001 are different rates.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System.ComponentModel;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
  [TypeConverter(typeof(IntegralValueObjectConverter<TransmitRate,float>))]
  public struct TransmitRate
  {
    public static readonly TransmitRate Invalid = new TransmitRate( );
    private readonly float _value;

    // The current transmit rate (in Mbits/sec.)
    public TransmitRate( float transmitRateMbitsPerSec )
    {
      if (transmitRateMbitsPerSec <= 0f)
        throw new ArgumentOutOfRangeException("must be a value > 0.0f", nameof(transmitRateMbitsPerSec));
      _value = transmitRateMbitsPerSec;
    }

    public TransmitRate( string value )
    {
      if (value is null)
        throw new ArgumentNullException(nameof(value), "cp-wifi.internal.failure.metric-null");
      if (string.IsNullOrWhiteSpace(value))
        throw new ArgumentException(nameof(value), "cp-wifi.internal.failure.metric-value-invalid");
      // Parsing follows the current culture's number format, so which decimal separator "54.5"
      // needs depends on that culture.
      if (!float.TryParse(value, out var parsedValue))
        throw new ArgumentOutOfRangeException("TransmitRate", value, "cp-wifi.internal.failure.metric-value-parse-error");
      // "0" and "-1" parse but are rejected here with the invalid-value key; "5.5" in a culture
      // using a dot gives 5.5.
      if (parsedValue > 0f)
        _value = parsedValue;
      else
        throw new ArgumentOutOfRangeException("TransmitRate", value, "cp-wifi.internal.failure.metric-value-invalid");
    }

    public static bool operator ==(TransmitRate lhs, TransmitRate rhs) => lhs._value == rhs._value;
    public static bool operator !=(TransmitRate lhs, TransmitRate rhs) => !(lhs == rhs);

    /// <summary>
    /// Invalid casts to 0f, a value no accepted rate can have.
    /// </summary>
    public static explicit operator float(TransmitRate transmitRate) => transmitRate._value;

    public override bool Equals(object obj) => obj is TransmitRate && this == (TransmitRate)obj;
    public override int GetHashCode() => _value.GetHashCode();
    public override string ToString() => this != Invalid ? $"{_value}" : InvalidString;

    private static readonly string InvalidString = "<TransmitRate.Invalid>";
  }
}
