/*
 * Value type pairing a pattern string with a regex flag and a marker for whether the pattern is a
 * regex. Equality compares all three fields, and a TypeConverter is attached to the type.
 */
using System;
using System.ComponentModel;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Internal.TypeConverters;

namespace MivoRia.Agent.Domain.Entities.Test.ValueTypes;

[TypeConverter(typeof(ZoneRegexTypeConverter))]
public struct ZoneRegex
{
    /// <summary>
    /// Invalid is the default struct: false, a null pattern and the zero flag. So any default
    /// ZoneRegex compares equal to Invalid.
    /// </summary>
    public static readonly ZoneRegex Invalid;
    private static readonly string InvalidString = "<ZoneRegex.Invalid>";

    public bool IsPatternRegex { get; private set; }

    public string Pattern { get; private set; }
    
    public AvailableRegexFlag Flag { get; private set; }

    public ZoneRegex(string pattern, AvailableRegexFlag flag, bool isPatternRegex)
    {
        IsPatternRegex = isPatternRegex;
        Pattern = pattern;
        Flag = flag;
    }

    public override bool Equals(object obj)
    {
        return obj is ZoneRegex @ZoneRegex && (ZoneRegex)@ZoneRegex == this;
    }

    public override int GetHashCode()
    {
        // XOR of the three hashes, with a null Pattern counting as 0. This agrees with ==, which
        // treats two null patterns as equal.
        return IsPatternRegex.GetHashCode() ^ 
               (Pattern?.GetHashCode() ?? 0) ^ 
               Flag.GetHashCode();
    }

    public override string ToString()
    {
        // A regex pattern abc with flag 2 gives 1,"abc",2, with the pattern written as is between
        // the quotes. Invalid prints its marker string instead.
        return this != Invalid ? $"{Convert.ToInt32(IsPatternRegex)},\"{Pattern}\",{(int)Flag}" : InvalidString;
    }

    public static bool operator ==(ZoneRegex v1, ZoneRegex v2)
    {
        return v1.IsPatternRegex == v2.IsPatternRegex && 
               v1.Pattern == v2.Pattern && 
               v1.Flag == v2.Flag;
    }

    public static bool operator !=(ZoneRegex v1, ZoneRegex v2)
    {
        return !(v1 == v2);
    }
}
