/*
 * Wraps a Wi-Fi security label as a comparable value, rewriting a fixed set of upper-case labels
 * to mixed case and keeping any other text unchanged. Equality and hashing both work on the stored
 * string through an ordinal comparison. A value holding null, whether the default instance or one
 * built from null, compares equal to Invalid and prints a marker text.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
  [TypeConverter(typeof(StringValueObjectConverter<SecurityType>))]
  public struct SecurityType
  {
    public static readonly SecurityType Invalid = new SecurityType();
    private readonly string _value;

    public SecurityType(string value)
    {
      // Matching is exact and case-sensitive, so "wpa2" or "WPA2 " fall through to the default and
      // are stored unchanged rather than as "Wpa2".
      switch (value)
      {
        case "WEP":
          _value = "Wep";
          break;
        case "WPA1":
          _value = "Wpa";
          break;
        case "WPA2":
          _value = "Wpa2";
          break;
        case "WPS":
          _value = "Wps";
          break;
        case "WPA1 WPA2":
          _value = "Wpa Wpa2";
          break;
        default:
          _value = value;
          break;
      }
    }

    public static bool operator ==(SecurityType lhs, SecurityType rhs) => Compare(lhs, rhs) == 0;
    public static bool operator !=( SecurityType lhs, SecurityType rhs ) => Compare(lhs, rhs) != 0;
    public override bool Equals( object obj) => obj is SecurityType && this == (SecurityType)obj;
    public override int GetHashCode() => _value?.GetHashCode() ?? 0;

    public override string ToString()
    {
      return this != Invalid ? _value ?? "" : InvalidString;
    }

    private static readonly string InvalidString = "<SecurityType.Invalid>";

    /// <summary>
    /// CompareOrdinal treats two nulls as equal and a null as unequal to any string, so "" is not
    /// Invalid.
    /// </summary>
    private static int Compare(SecurityType lhs, SecurityType rhs) => String.CompareOrdinal(lhs._value, rhs._value);
  }
}
