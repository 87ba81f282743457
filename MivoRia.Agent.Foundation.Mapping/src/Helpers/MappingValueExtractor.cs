/*
 * Reads typed values from a string-keyed dictionary of loosely typed objects. TryGet returns a
 * stored value directly when it already has the requested type. Otherwise it passes the value to
 * ConvertValue and turns any conversion exception into a false result. Get wraps TryGet and yields
 * default on failure, and GetValues returns collection entries as a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Foundation.Mapping.Helpers;

public static class MappingValueExtractor
{
    public static T? Get<T>(IReadOnlyDictionary<string, object?> source, string key)
    {
        ArgumentNullException.ThrowIfNull(source);
        return TryGet<T>(source, key, out var value) ? value : default;
    }

    public static bool TryGet<T>(IReadOnlyDictionary<string, object?> source, string key, out T? value)
    {
        ArgumentNullException.ThrowIfNull(source);
        value = default;

        // A missing key and a stored null both count as absent.
        if (!source.TryGetValue(key, out var rawValue) || rawValue is null)
            return false;

        if (rawValue is T typed)
        {
            value = typed;
            return true;
        }

        // Milliseconds.Invalid is treated as absent, but only when T is not Milliseconds, because
        // an exact type match returns earlier.
        if (rawValue is Milliseconds ms && ms == Milliseconds.Invalid)
            return false;

        try
        {
            // Nullable targets are unwrapped, so a request for int? converts the value as int.
            var converted = ConvertValue(rawValue, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            if (converted is null)
                return false;

            value = (T)converted;
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static List<object?>? GetValues(IReadOnlyDictionary<string, object?> source, string key)
    {
        ArgumentNullException.ThrowIfNull(source);

        // Strings are rejected even though they are enumerable, so text never becomes a list of
        // characters.
        if (!source.TryGetValue(key, out var raw) || raw is null || raw is string)
            return null;

        if (raw is not IEnumerable enumerable)
            return null;

        return enumerable.Cast<object?>().ToList();
    }

    private static object? ConvertValue(object sourceValue, Type targetType)
    {
        if (targetType == typeof(string))
            return sourceValue as string ?? sourceValue.ToString();

        if (targetType == typeof(Uri) && sourceValue is string uriText && Uri.TryCreate(uriText, UriKind.RelativeOrAbsolute, out var uri))
            return uri;

        // Enum text is parsed ignoring case, so "red" matches a member named Red; numeric values
        // go through ToObject.
        if (targetType.IsEnum)
            return sourceValue is string enumText
                ? Enum.Parse(targetType, enumText, ignoreCase: true)
                : Enum.ToObject(targetType, sourceValue);

        // The source type's converter is tried first, then the target type's.
        var sourceConverter = TypeDescriptor.GetConverter(sourceValue.GetType());
        if (sourceConverter.CanConvertTo(targetType))
            return sourceConverter.ConvertTo(null, CultureInfo.InvariantCulture, sourceValue, targetType);

        var targetConverter = TypeDescriptor.GetConverter(targetType);
        if (targetConverter.CanConvertFrom(sourceValue.GetType()))
            return targetConverter.ConvertFrom(null, CultureInfo.InvariantCulture, sourceValue);

        if (targetConverter.CanConvertFrom(typeof(string)) && sourceValue is string sourceText)
            return targetConverter.ConvertFrom(null, CultureInfo.InvariantCulture, sourceText);

        // This is the last resort: unsupported pairs throw, and TryGet reports that as false.
        return Convert.ChangeType(sourceValue, targetType, CultureInfo.InvariantCulture);
    }
}
