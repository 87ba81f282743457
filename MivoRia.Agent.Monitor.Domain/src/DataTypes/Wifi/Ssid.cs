/*
 * Wraps a Wi-Fi network name as a non-blank string compared ordinally, so "Home" and "home" are
 * different values. The default instance, Invalid, holds null and prints a marker text. The
 * constructor rejects null and whitespace-only names, so no constructed value equals Invalid.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
  [TypeConverter(typeof(StringValueObjectConverter<Ssid>))]
  public struct Ssid
  {
    public static readonly Ssid Invalid = new Ssid( );
    private readonly string _value;

    public Ssid( string value )
    {
      if (value is null)
        throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
      if (string.IsNullOrWhiteSpace(value))
        throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");

      // The name is kept without trimming, so " Home" and "Home" compare unequal.
      _value = value;
    }

    public static bool operator ==(Ssid lhs, Ssid rhs) => Compare(lhs, rhs) == 0;
    public static bool operator !=(Ssid lhs, Ssid rhs) => Compare(lhs, rhs) != 0;
    public override bool Equals( object obj) => obj is Ssid && this == (Ssid)obj;
    public override int GetHashCode() => _value?.GetHashCode() ?? 0;

    public override string ToString() => this != Invalid ? _value ?? "" : InvalidString;

    private static readonly string InvalidString = "<Ssid.Invalid>";

    private static int Compare( Ssid lhs, Ssid rhs ) => String.CompareOrdinal(lhs._value, rhs._value);
  }
}
