/*
 * Extends the integral converter for Milliseconds, backed by double, so that Milliseconds can also
 * be converted to and from Seconds. Both directions go through long casts and a factor of 1000,
 * and every other type falls through to the base converter.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

internal class MillisecondsTypeConverter : IntegralValueObjectConverter<Milliseconds, double>
{
    /// <summary>
    /// Only an exact Seconds type is special here; a null type is not found in the set and goes to
    /// the base.
    /// </summary>
    private static readonly ISet<Type> AllSpecialTypes =
        new HashSet<Type> { typeof(Seconds) };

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

        if (destinationType == typeof(Seconds))
        {
            // Integer division truncates toward zero, so sub-second parts are lost: 1999 ms gives
            // 1 s, and -1500 ms gives -1 s.
            return new Seconds((long)(Milliseconds)value! / 1000L);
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

        if (value.GetType() == typeof(Seconds))
        {
            // 5 s becomes 5000 ms. A round trip of 1500 ms through Seconds ends at 1000 ms.
            return new Milliseconds((long)(Seconds)value * 1000L);
        }
        
        return base.ConvertFrom(context, culture, value);
    }
}
