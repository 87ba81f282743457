using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Foundation.Mapping.Helpers;

/// <summary>
/// Mapping contract: discovery values exposed as
/// <see cref="IReadOnlyDictionary{TKey, TValue}"/> with <see cref="object"/> values,
/// read through this extractor for typed access. String keys, explicit IReadOnlyDictionary.
/// Returns default(T) when key missing, value null, or conversion fails.
/// </summary>
public static class MappingValueExtractor
{
    /// <summary>
    /// Gets a typed value from the dictionary by key. Returns default(T) if the key is missing,
    /// the value is null, or conversion to T fails (no exception).
    /// </summary>
    /// <typeparam name="T">Target type.</typeparam>
    /// <param name="source">Dictionary with object values (e.g. ProviderMetadata.ToDictionary()).</param>
    /// <param name="key">Key name (e.g. "Version", "IPv6").</param>
    /// <returns>The value converted to T, or default(T) if not found or conversion fails.</returns>
    public static T Get<T>(IReadOnlyDictionary<string, object> source, string key)
    {
        ArgumentNullException.ThrowIfNull(source);

        return TryGet<T>(source, key, out var value) ? value : default(T)!;
    }

    /// <summary>
    /// Tries to get a typed value from the dictionary by key. Conversion failure is swallowed;
    /// no exceptions are thrown for missing key, null value, or unconvertible type.
    /// </summary>
    /// <typeparam name="T">Target type.</typeparam>
    /// <param name="source">Dictionary with object values (e.g. ProviderMetadata.ToDictionary()).</param>
    /// <param name="key">Key name.</param>
    /// <param name="value">The value converted to T when true; otherwise default(T).</param>
    /// <returns>True if the key existed, the value was non-null, and conversion succeeded; otherwise false.</returns>
    public static bool TryGet<T>(IReadOnlyDictionary<string, object> source, string key, out T value)
    {
        ArgumentNullException.ThrowIfNull(source);

        value = default!;

        // A null key makes TryGetValue throw for standard dictionaries; only source is checked for
        // null.
        if (!source.TryGetValue(key, out var raw))
        {
            return false;
        }

        // A present key with a null value counts the same as a missing key.
        if (raw is null)
        {
            return false;
        }

        // T is object (e.g. Get<object>): return raw as-is to avoid (T)raw cast failing when T = object.
        if (raw is T direct)
        {
            value = direct;
            return true;
        }

        // Do not convert Milliseconds.Invalid.
        if (raw is Milliseconds ms && ms == Milliseconds.Invalid)
        {
            return false;
        }

        try
        {
            // For Nullable<T> targets such as int?, convert to the underlying int; converters and
            // Enum helpers do not accept the Nullable wrapper.
            var underlying = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            var converted = ConvertValue(raw, underlying);
            if (converted is null)
            {
                return false;
            }

            // Unboxes or casts the converted object to T; a mismatched runtime type throws
            // InvalidCastException here, which the catch below turns into false.
            value = (T)converted;
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static object? ConvertValue(object sourceValue, Type targetType)
    {
        // Direct string
        if (targetType == typeof(string))
        {
            // Non-string sources are rendered with their own ToString, which may depend on the
            // current culture rather than the invariant culture used elsewhere.
            return sourceValue as string ?? sourceValue.ToString();
        }

        // Uri from string
        if (targetType == typeof(Uri) &&
            sourceValue is string uriStr &&
            Uri.TryCreate(uriStr, UriKind.RelativeOrAbsolute, out var uri))
        {
            return uri;
        }

        // Enum from string by name, or from numeric
        if (targetType.IsEnum)
        {
            // Parsing ignores case, so "up" and "Up" map to the same member; a numeric value is
            // not checked against defined members, so 99 yields an undefined enum value.
            return sourceValue is string enumName
                ? Enum.Parse(targetType, enumName, ignoreCase: true)
                : Enum.ToObject(targetType, sourceValue);
        }

        // Custom type via TypeConverter (Domain types like IP, InterfaceName, Milliseconds)
        var sourceConverter = TypeDescriptor.GetConverter(sourceValue.GetType());
        // Source-side converter is asked first, so a domain type that knows how to render itself
        // wins over the target's parsing.
        if (sourceConverter.CanConvertTo(targetType))
        {
            return sourceConverter.ConvertTo(null, CultureInfo.InvariantCulture, sourceValue, targetType);
        }

        var targetConverter = TypeDescriptor.GetConverter(targetType);
        if (targetConverter.CanConvertFrom(sourceValue.GetType()))
        {
            return targetConverter.ConvertFrom(null, CultureInfo.InvariantCulture, sourceValue);
        }

        // Numeric and other convertible: use invariant culture for numbers from dictionaries
        if (targetConverter.CanConvertFrom(typeof(string)) && sourceValue is string strVal)
        {
            // Reached only when the target converter cannot take the source type but can parse
            // text, so a string source does not hit this path.
            return targetConverter.ConvertFrom(null, CultureInfo.InvariantCulture, strVal);
        }

        // Last resort for IConvertible primitives, e.g. boxed long 5 to int gives 5;
        // non-convertible sources throw and end as false.
        return Convert.ChangeType(sourceValue, targetType, CultureInfo.InvariantCulture);
    }
}
