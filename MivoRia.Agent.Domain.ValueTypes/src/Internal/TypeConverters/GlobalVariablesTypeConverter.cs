/*
 * Converts GlobalVariables to and from string for the TypeDescriptor system. Two lookup tables
 * pick the conversion: one is keyed by the value's exact runtime type and the other by the
 * destination type. Anything not in them goes to the base TypeConverter. Strings are read by
 * FromString and written by ToSerializableString as a JSON object of string keys and values; the
 * Invalid value is written as its own ToString text instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;

using MivoRia.Agent.Domain.ValueTypes.Tests;

using static MivoRia.Agent.Domain.ValueTypes.Tests.GlobalVariables;

namespace MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

internal partial class GlobalVariablesTypeConverter : TypeConverter
{
    /// <summary>
    /// Matched on value.GetType(), so only an exact string or GlobalVariables hits the table, and a
    /// GlobalVariables value is returned unchanged.
    /// </summary>
    private static readonly Dictionary<Type, Func<object, object>> ConvertFromFunctorTable = new()
    {
        { typeof(GlobalVariables), obj => obj },
        { typeof(string), static obj => FromString((string)obj) }
    };

    private static readonly Dictionary<Type, Func<GlobalVariables, object>> ConvertToFunctorTable = new()
    {
        { typeof(GlobalVariables), static obj => obj },
        { typeof(string), ToSerializableString }
    };

    private static readonly Type IdentityType = typeof(GlobalVariables);
    private static readonly HashSet<Type> SupportedConversionTypes = [typeof(string)];

    public GlobalVariablesTypeConverter() { }

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
    {
        // The identity type and string answer true without consulting the base converter; any
        // other type is left to the base.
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
        
        // A null value skips the table and reaches the base implementation, which throws
        // NotSupportedException for input it cannot convert.
        if (value != null && ConvertFromFunctorTable.TryGetValue(value.GetType(), out var conversionFunctor))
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

        // The assert only runs in debug builds; in release a value that is not GlobalVariables
        // fails at the cast below when the destination is in the table.
        Debug.Assert(value is GlobalVariables);

        if (ConvertToFunctorTable.TryGetValue(destinationType, out var conversionFunctor))
        {
            convertedTo = conversionFunctor((GlobalVariables)value);
        }
        else
        {
            convertedTo = base.ConvertTo(context, culture, value, destinationType);
        }

        return convertedTo;
    }

    protected static string ToSerializableString(GlobalVariables globalVariables)
    {
        // Invalid is written as its ToString text, not as JSON.
        if (globalVariables == Invalid)
        {
            return globalVariables.ToString();
        }

        // An empty set gives "{}", the same text JsonSerializer writes for an empty dictionary.
        if (globalVariables.Count == 0)
        {
            return "{}";
        }

        // Copied into a plain Dictionary<string, string> so JsonSerializer writes a flat object.
        // For example, a=1 and b=2 give {"a":"1","b":"2"}; a repeated key keeps the last value.
        var dictionary = new Dictionary<string, string>();
        foreach (var kvp in globalVariables)
        {
            dictionary[kvp.Key] = kvp.Value;
        }

        return JsonSerializer.Serialize(dictionary);
    }

    protected static bool IsSupportedConversionType(Type? conversionType)
    {
        // A null type matches neither test and returns false, because HashSet.Contains accepts
        // null.
        return conversionType == IdentityType || SupportedConversionTypes.Contains(conversionType!);
    }
}
