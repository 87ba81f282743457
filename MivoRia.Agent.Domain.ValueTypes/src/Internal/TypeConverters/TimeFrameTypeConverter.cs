/*
 * Converts TimeFrame to and from string for TypeDescriptor. Tables keyed by the exact source type
 * or the destination type choose identity, parsing or ToString, and unmatched types go to the base
 * TypeConverter. Parsing splits the text on commas and hands the first two parts to whatever
 * converter TypeDescriptor returns for Timestamp. The TimeFrame is then built from the resulting
 * start and end.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

internal class TimeFrameTypeConverter : TypeConverter
{
    private static readonly Dictionary<Type, Func<object, object>> ConvertFromFunctorTable = new()
    {
        { typeof(TimeFrame), obj_ => obj_ },
        { typeof(string), static obj_ => FromString((string)obj_) }
    };

    private static readonly Dictionary<Type, Func<TimeFrame, object>> ConvertToFunctorTable = new()
    {
        { typeof(TimeFrame), static obj_ => obj_ },
        { typeof(string), static obj_ => obj_.ToString() }
    };

    private static readonly Type IdentityType = typeof(TimeFrame);
    private static readonly ISet<Type> SupportedConversionTypes = new HashSet<Type> { typeof(string) };

    public TimeFrameTypeConverter() { }

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
    {
        if (IsSupportedConversionType(sourceType))
        {
            return true;
        }

        return base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        if (IsSupportedConversionType(destinationType))
        {
            return true;
        }

        return base.CanConvertTo(context, destinationType);
    }

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
    {
        if (value == null)
        {
            // Null is rejected before the table lookup, which calls GetType on the value.
            throw new NotSupportedException("Cannot convert from null value!");
        }

        object? convertedFrom = null;

        if (ConvertFromFunctorTable.TryGetValue(value.GetType(), out var conversionFunctor))
        {
            convertedFrom = conversionFunctor(value);
        }
        else
        {
            convertedFrom = base.ConvertFrom(context, culture, value);
        }

        return convertedFrom;
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if( value == null )
        {
            // A null value converts only to string, as an empty string; any other destination
            // throws. That empty string does not parse back, because FromString finds no second
            // part in it.
            if (destinationType == typeof(string))
            {
                return string.Empty;
            }
            throw new NotSupportedException("Cannot convert null value!");
        }

        object? convertedTo = null;

        if (ConvertToFunctorTable.TryGetValue(destinationType, out var conversionFunctor))
        {
            // String output is TimeFrame.ToString, so Invalid becomes the text that FromString
            // matches first.
            convertedTo = conversionFunctor((TimeFrame)value);
        }
        else
        {
            convertedTo = base.ConvertTo(context, culture, value, destinationType);    
        }

        return convertedTo;
    }

    protected static object FromString(string valueStr)
    {
        // Invalid's own text maps back to TimeFrame.Invalid before any splitting.
        if (string.Compare(valueStr, TimeFrame.Invalid.ToString(), StringComparison.InvariantCulture) == 0)
        {
            return TimeFrame.Invalid;
        }

        try
        {
            var valueArray = valueStr.Split(',');
            // Timestamp parsing is left to its registered converter, so the accepted format of
            // each part is whatever that converter reads.
            var timeFrameStartTypeConverter = TypeDescriptor.GetConverter(typeof (Timestamp));
            // Input "a,b" takes the start from "a" and the end from "b". Parts after the second
            // are ignored, and fewer than two parts throws IndexOutOfRangeException, which is
            // wrapped below.
            var timeFrameStart = (Timestamp)timeFrameStartTypeConverter.ConvertFrom(valueArray[0])!;
            var timeFrameEnd = (Timestamp)timeFrameStartTypeConverter.ConvertFrom(valueArray[1])!;
            return new TimeFrame(timeFrameStart, timeFrameEnd);
        }
        catch (Exception ex)
        {
            // Every failure becomes a FormatException with the input in its message and the cause
            // as inner exception. This includes failures from the Timestamp converter and from the
            // TimeFrame constructor.
            throw new FormatException($"Invalid TimeFrame string format: " + valueStr, ex);
        }
    }

    protected bool IsSupportedConversionType(Type? conversionType)
    {
        // A null type matches neither test and returns false, because HashSet.Contains accepts
        // null.
        return conversionType == IdentityType || SupportedConversionTypes.Contains(conversionType!);
    }
}
