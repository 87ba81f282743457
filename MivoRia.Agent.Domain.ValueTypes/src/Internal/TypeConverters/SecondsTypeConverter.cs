/*
 * Extends the integral converter for Seconds, backed by long, with conversions to and from
 * Milliseconds. It mirrors the Milliseconds converter and uses the same factor of 1000; other
 * types fall through to the base converter.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

internal class SecondsTypeConverter : IntegralValueObjectConverter<Seconds, long>
{
    /// <summary>
    /// Only an exact Milliseconds type is special; a null type is not found in the set and goes to
    /// the base.
    /// </summary>
    private static readonly ISet<Type> AllSpecialTypes =
        new HashSet<Type> { typeof(Milliseconds) };

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        if( AllSpecialTypes.Contains(destinationType!) )
        {
            return true;
        }

        return base.CanConvertTo(context, destinationType);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
    {
        if( AllSpecialTypes.Contains(sourceType!) )
        {
            return true;
        }

        return base.CanConvertFrom(context, sourceType);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        Debug.Assert(value != null);

        if (destinationType == typeof(Milliseconds))
        {
            // 3 s becomes 3000 ms through the explicit long cast of Seconds.
            return new Milliseconds((long)(Seconds)value! * 1000L);
        }
        
        return base.ConvertTo(context, culture, value, destinationType!);
    }

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
    {
        if (value == null)
        {
            // Null is rejected before the type check, which calls GetType on the value.
            throw new NotSupportedException("Cannot convert from null value!");
        }

        if (value.GetType() == typeof(Milliseconds))
        {
            // Integer division truncates toward zero: 2999 ms gives 2 s, and -999 ms gives 0 s.
            return new Seconds((long)(Milliseconds)value / 1000L);
        }
        
        return base.ConvertFrom(context, culture, value);
    }
}
