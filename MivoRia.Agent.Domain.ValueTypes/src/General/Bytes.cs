/*
 * Wraps an optional int as a comparable value. A missing value is the Invalid state, which
 * default(Bytes) also gives. Equality, ordering and hashing all go through that nullable field,
 * and the TypeConverter attribute hands text conversion to IntegralValueObjectConverter over int.
 */
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System.ComponentModel;

namespace MivoRia.Agent.Domain.ValueTypes.General;

[TypeConverter(typeof(IntegralValueObjectConverter<Bytes, int>))]
public struct Bytes
{
    public static readonly Bytes Invalid = default;

    private static readonly string InvalidString = "<Bytes.Invalid>";

    /// <summary>
    /// Null only in Invalid; new Bytes(0) holds 0 and so is a valid, non-Invalid value.
    /// </summary>
    private int? _value { get; set; }

    public Bytes(int value)
    {
        _value = value;
    }
    
    public override bool Equals(object? obj) => obj is Bytes other && other == this;
    public override int GetHashCode() => _value.GetHashCode();

    /// <summary>
    /// Only a null field prints the marker text; new Bytes(0) prints "0".
    /// </summary>
    public override string ToString() => _value != Invalid._value ? $"{_value}" : InvalidString;

    public static bool operator == (Bytes v1, Bytes v2) => Compare(v1, v2) == 0;
    public static bool operator != (Bytes v1, Bytes v2) => Compare(v1, v2) != 0;
    public static bool operator < (Bytes v1, Bytes v2) => Compare(v1, v2) < 0;
    public static bool operator <= (Bytes v1, Bytes v2) => Compare(v1, v2) <= 0;
    public static bool operator > (Bytes v1, Bytes v2) => Compare(v1, v2) > 0;
    public static bool operator >= (Bytes v1, Bytes v2) => Compare(v1, v2) >= 0;
    /// <summary>
    /// Invalid casts to -1, so new Bytes(-1) and Invalid cast to the same number.
    /// </summary>
    public static explicit operator int (Bytes bytes) => bytes != Invalid ? bytes._value.Value : -1;

    /// <summary>
    /// Invalid sorts below every value. For Compare(Invalid, new Bytes(3)), the values differ, the
    /// lifted &gt; is false and v2 is not null, so the result is -1. Two Invalids compare equal.
    /// </summary>
    private static int Compare(Bytes v1, Bytes v2) => (v1._value == v2._value) ? (0) : ((v1._value > v2._value || v2._value == null) ? 1 : -1);

    private int? GetValue() => _value;
}
