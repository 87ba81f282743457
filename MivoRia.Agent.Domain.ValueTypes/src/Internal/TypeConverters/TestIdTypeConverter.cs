/*
 * Converts TestId to and from string for TypeDescriptor. Lookup tables keyed by the value's exact
 * type or by the destination type choose identity, parsing or ToString, and other types go to the
 * base TypeConverter. Parsing reads the first character as a TestIdType code and the rest as a
 * long. It then puts the number in the constructor slot for that kind, so the result round-trips
 * with TestId.ToString, e.g. "M7".
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics;

namespace MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

internal class TestIdTypeConverter : TypeConverter
{
    private const string ValueMethodName = nameof(TestId.GetValue);

    private static readonly Dictionary<Type, Func<object, object>> ConvertFromFunctorTable = new()
    {
        { typeof(TestId), obj_ => obj_ },
        { typeof(string), static obj_ => FromString((string)obj_) }
    };

    private static readonly Dictionary<Type, Func<TestId, object>> ConvertToFunctorTable = new()
    {
        { typeof(TestId), static obj_ => obj_ },
        { typeof(string), static obj_ => obj_.ToString() }
    };

    private static readonly Type IdentityType = typeof(TestId);
    private static readonly ISet<Type> SupportedConversionTypes = new HashSet<Type> { typeof(string) };
    
    public TestIdTypeConverter() { }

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

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        object? convertedFrom = null;

        // Debug-only check; the value must not be null, since GetType is called on it next.
        Debug.Assert(value is not null);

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
        object? convertedTo = null;

        Debug.Assert(value != null);

        if (ConvertToFunctorTable.TryGetValue(destinationType, out var conversionFunctor))
        {
            // String output is TestId.ToString, so Invalid becomes its marker text, which
            // FromString matches first.
            convertedTo = conversionFunctor((TestId)value);
        }
        else
        {
            convertedTo = base.ConvertTo(context, culture, value, destinationType);    
        }

        return convertedTo;
    }

    protected static object FromString(string valueStr)
    {
        // The Invalid marker is matched before any parsing, so it maps back to TestId.Invalid
        // instead of failing on its first character.
        if (string.Compare(valueStr, TestId.Invalid.ToString(), StringComparison.InvariantCulture) == 0)
        {
            return TestId.Invalid;
        }

        try
        {
            // An empty string throws ArgumentOutOfRangeException here. Because that is an
            // ArgumentException, it is rethrown unwrapped below.
            var value = valueStr[1..];

            // The character's code is checked against the defined members: 'M' passes and 'X'
            // fails. The extra codes such as 'A' or 'T' also pass here and are then rejected by
            // the switch default.
            if (!Enum.IsDefined(typeof(TestIdType), (int)valueStr[0]))
            {
                throw new FormatException("Test ID prefix is not supported.");
            }

            var idType = (TestIdType)Enum.ToObject(typeof(TestIdType), (int)valueStr[0]);

            // '\0' is defined as Invalid, so it needs this separate rejection. It throws
            // ArgumentException, which escapes unwrapped.
            if (idType == TestIdType.Invalid)
            {
                throw new ArgumentException($"Test ID type is {TestIdType.Invalid} and cannot be supported.", valueStr);
            }

            // Trim allows surrounding spaces, so "S 42" parses to 42. Non-numeric text and numbers
            // outside the long range throw and are wrapped as FormatException.
            var convertedValue = long.Parse(value.Trim());

            long instantTestId = 0;
            long manualTestId = 0;
            long scheduledTestId = 0;

            switch (idType)
            {
                case TestIdType.Scheduled:
                    scheduledTestId = convertedValue;
                    break;
                case TestIdType.Instant:
                    instantTestId = convertedValue;
                    break;
                case TestIdType.Manual:
                    manualTestId = convertedValue;
                    break;
                default:
                    throw new FormatException("Test ID prefix is not supported.");
            }

            // The arguments are (scheduled, instant, manual), so "M7" gives TestId(0, 0, 7). "M0"
            // gives all zeros, which equals TestId.Invalid.
            return new TestId(scheduledTestId, instantTestId, manualTestId);
        }
        catch(ArgumentException)
        {
            // ArgumentException and its subclasses pass through as they are. Every other failure,
            // including the FormatExceptions thrown above, is wrapped in a FormatException that
            // names the input.
            throw;
        }
        catch(Exception ex)
        {
            throw new FormatException($"Invalid TestId string format: " + valueStr, ex);
        }
    }

    protected bool IsSupportedConversionType(Type? conversionType)
    {
        return conversionType == IdentityType || SupportedConversionTypes.Contains(conversionType!);
    }
}
