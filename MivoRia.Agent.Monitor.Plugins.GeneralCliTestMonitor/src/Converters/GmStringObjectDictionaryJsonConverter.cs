/*
 * Turns a JSON object of variables into a read-only string-to-object dictionary, picking each
 * value's type from its JSON token type and from a dotted key suffix such as ".port", ".address",
 * ".ms" or ".url". ReadJson loads the token with date parsing switched off, ProcessJToken walks
 * the properties, and ReadJTokenKeyPair dispatches each one through JTokenReadJsonFunctorTable.
 * The string, integer and float handlers check their own suffix tables before falling back to
 * generic conversion. Nested objects, arrays and failed conversions raise
 * FatalPluginMonitorException, and writing is not supported. All lookup tables are static and
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Sdk.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
///     JSON Converter to deserialize the input `$Variables` dictionary.
/// </summary>
/// <seealso cref="JsonConverter" />
/// <seealso cref="IReadOnlyDictionary{TKey,TValue}" />
/// <seealso cref="string" />
/// <seealso cref="object" />
internal class GmStringObjectDictionaryJsonConverter : JsonConverter<IReadOnlyDictionary<string, object>>
{
    /// <summary>
    /// The token must be a JObject, because the cast throws for any other token type; it is
    /// converted with the calling serializer's settings.
    /// </summary>
    protected static object ReadObject(JToken token, JsonSerializer serializer) { return ((JObject)token).ToObject<Dictionary<string, object>>(serializer); }


    #region Constructor(s)

    public GmStringObjectDictionaryJsonConverter() { }

    #endregion

    #region Methods

    public override IReadOnlyDictionary<string, object> ReadJson(JsonReader reader, Type objectType,
                                                                 IReadOnlyDictionary<string, object> existingValue, bool hasExistingValue,
                                                                 JsonSerializer serializer)
    {
        // Date parsing is switched off while the token is read, so date-like strings stay strings
        // and can reach the string suffix handlers. The reader's own setting is put back
        // afterwards so the rest of the document is read as before.
        DateParseHandling dateParseHandling = reader.DateParseHandling;
        reader.DateParseHandling = DateParseHandling.None;
        JToken jToken = JToken.ReadFrom(reader);
        reader.DateParseHandling = dateParseHandling;

        return ProcessJToken(jToken, serializer);
    }

    public override void WriteJson(JsonWriter writer, IReadOnlyDictionary<string, object> value, JsonSerializer serializer)
    {
        // The converter only reads; serializing a dictionary through it always throws.
        throw new NotSupportedException();
    }

    #endregion

    #region Non-public Methods Section

    protected virtual IReadOnlyDictionary<string, object> ProcessJToken(JToken jToken, JsonSerializer serializer)
    {
        Dictionary<string, object> variableDictionary = new();

        // A JSON null yields a null dictionary. Any other token that is not an object fails the
        // cast below.
        if (jToken.Type is JTokenType.Null)
        {
            return null;
        }

        foreach (KeyValuePair<string, JToken> kvp in (JObject)jToken)
        {
            variableDictionary.Add(kvp.Key, ReadJTokenKeyPair(kvp, serializer));
        }

        return variableDictionary;
    }

    protected virtual object ReadJTokenKeyPair(KeyValuePair<string, JToken> keyPair, JsonSerializer serializer)
    {
        object convertedValue = null;

        // Only scalar values are accepted. For example {"a": {"b": 1}} aborts here with the
        // offending key named in the message.
        if (keyPair.Value.Type is JTokenType.Object or JTokenType.Array)
        {
            throw NewFatalPluginMonitorException($"ERROR: Json element type '{keyPair.Value.Type}' not supported for the key '{keyPair.Key}'.");
        }

        // Token types missing from the table, such as Date, Guid or Bytes, fall through to a
        // JsonSerializationException rather than a plugin exception.
        if (JTokenReadJsonFunctorTable.TryGetValue(keyPair.Value.Type, out Func<KeyValuePair<string, JToken>, object> functor))
        {
            convertedValue = functor(keyPair);
        }
        else
        {
            throw new JsonSerializationException($"Unable to find method to resolve type '{keyPair.Value.Type}' for dictionary key '{keyPair.Key}'");
        }

        return convertedValue;
    }

    private static object ConvertFloatToObject(KeyValuePair<string, JToken> kvp)
    {
        // Float and integer keys match on the dotted suffix, like string keys.
        KeyValuePair<string, Func<float, object>> suffixObj =
            FloatToObjectConverterTable.FirstOrDefault(suffixObj => kvp.Key.EndsWith("." + suffixObj.Key));
        // FirstOrDefault on a dictionary returns a default pair with a null Key when no suffix
        // matches. Example: "timeout.ms" = 1.5 becomes Milliseconds(1.5), while "port" with no dot
        // matches nothing.
        if (suffixObj.Key != null)
        {
            return suffixObj.Value((float)kvp.Value);
        }

        // Without a suffix, the float's text is reparsed as a double, so the boxed result is a
        // double, not a float.
        return ConvertStringToFloat(kvp.Value.ToString());
    }

    private static object ConvertIntegerToObject(KeyValuePair<string, JToken> kvp)
    {
        KeyValuePair<string, Func<int, object>> suffixObj =
            IntegerToObjectConverterTable.FirstOrDefault(suffixObj => kvp.Key.EndsWith("." + suffixObj.Key));
        if (suffixObj.Key != null)
        {
            // Example: "server.port" = 8080 becomes InternetPort(8080).
            return suffixObj.Value((int)kvp.Value);
        }

        return ConvertStringToInt(kvp.Value.ToString());
    }

    private static object ConvertStringToFloat(string value)
    {
        if (double.TryParse(value, out double doubleValue))
        {
            return doubleValue;
        }

        throw NewFatalPluginMonitorException(value, "Float");
    }

    private static object ConvertStringToInt(string value)
    {
        // Types are tried from narrowest to widest, so the boxed type depends on magnitude: "5"
        // gives sbyte, "200" byte, "-200" short, "40000" ushort, and "5000000000" long. Anything
        // beyond ulong range is fatal.
        if (sbyte.TryParse(value, out sbyte sbyteValue))
        {
            return sbyteValue;
        }

        if (byte.TryParse(value, out byte byteValue))
        {
            return byteValue;
        }

        if (short.TryParse(value, out short shortValue))
        {
            return shortValue;
        }

        if (ushort.TryParse(value, out ushort ushortValue))
        {
            return ushortValue;
        }

        if (int.TryParse(value, out int intValue))
        {
            return intValue;
        }

        if (uint.TryParse(value, out uint uintValue))
        {
            return uintValue;
        }

        if (long.TryParse(value, out long longValue))
        {
            return longValue;
        }

        if (ulong.TryParse(value, out ulong ulongValue))
        {
            return ulongValue;
        }

        throw NewFatalPluginMonitorException(value, "Integer");
    }

    private static object ConvertStringToObject(KeyValuePair<string, JToken> kvp)
    {
        KeyValuePair<string, Func<string, object>> suffixObj =
            StringToObjectConverterTable.FirstOrDefault(suffixObj => kvp.Key.EndsWith("." + suffixObj.Key));
        if (suffixObj.Key != null)
        {
            return suffixObj.Value(kvp.Value.ToString());
        }

        //if no match is found then return the stringified value.
        return kvp.Value.ToString();
    }


    /// <summary>
    /// Both float handlers for addresses and ports always throw, because fractional values are
    /// rejected for these types.
    /// </summary>
    private static object FloatToIpAddress(float value) { return HandleInvalidConversionOperation(value, nameof(IPAddress)); }



    private static object FloatToInternetPort(float value) { return HandleInvalidConversionOperation(value, nameof(InternetPort)); }



    private static object FloatToMilliseconds(float value) { return ToMilliseconds(value); }

    private static object IntegerToInternetPort(int value) { return new InternetPort(value); }

    private static object IntegerToIpAddress(int value)
    {
        try
        {
            // Interpreted as a 32-bit address value. IPAddress rejects negative values with
            // ArgumentOutOfRangeException, so -1 ends up as a fatal conversion error here.
            return new IPAddress(value);
        }
        catch (ArgumentOutOfRangeException outofrangeEx)
        {
            throw NewFatalPluginMonitorException(value, nameof(IPAddress), outofrangeEx);
        }
    }

    private static object IntegerToMilliseconds(int value)
    {
        try
        {
            return ToMilliseconds(value);
        }
        catch (ArgumentOutOfRangeException outofrangeEx)
        {
            // Any out-of-range rejection from the Milliseconds constructor is rewrapped, so
            // callers see one exception type.
            throw NewFatalPluginMonitorException(value, nameof(Milliseconds), outofrangeEx);
        }
    }

    private static FatalPluginMonitorException NewFatalPluginMonitorException(string message) { return new FatalPluginMonitorException("Mivoria General Command-Line Tool Monitor", message); }



    private static FatalPluginMonitorException NewFatalPluginMonitorException(object value, string destinationTypeName)
    {
        return NewFatalPluginMonitorException(value, destinationTypeName, null);
    }

    private static FatalPluginMonitorException NewFatalPluginMonitorException(object value, string destinationTypeName, Exception innerEx)
    {
        // With an inner exception, that exception's full text is appended to the message after a
        // newline; otherwise the message just ends with a period.
        return NewFatalPluginMonitorException(
            $"DATA CONVERSION ERROR: while converting source value '{value}' to destination type " +
            $"'{destinationTypeName}'{(innerEx != null ? $", See inner exception for more details.{Environment.NewLine}{innerEx}" : ".")}");
    }

    private static object StringToIpAddress(string value)
    {
        if (IPAddress.TryParse(value, out IPAddress address))
        {
            return address;
        }

        throw NewFatalPluginMonitorException(value, nameof(IPAddress));
    }



    private static object StringToInternetPort(string value)
    {
        // Non-numeric text such as "http" throws inside HandleInvalidConversionOperation, so the
        // return value on that path is never produced.
        if (int.TryParse(value, out int port))
        {
            return new InternetPort(port);
        }

        return HandleInvalidConversionOperation(value, nameof(InternetPort));
    }

    private static object StringToMilliseconds(string value)
    {
        // Invariant culture is tried first, so "1.5" means 1.5 on any machine. The current culture
        // is a fallback for text like "1,5".
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double ms) || double.TryParse(value, out ms))
        {
            return ToMilliseconds(ms);
        }

        throw NewFatalPluginMonitorException(value, nameof(Milliseconds));
    }

    private static readonly string InvalidUrlMagicPrefix = "badurl://bad_url_detected/?";

    private static object StringToUri(string value)
    {
        try
        {
            // Host text is tokenized before parsing so that wildcard or special characters in the
            // host do not stop the Uri constructor.
            string host = HostNameUtility.ExtractHostFromValidUrl(value);

            if (!string.IsNullOrEmpty(host))
            {
                value = value.Replace(host, HostNameUtility.TokenizeWildcardOrSpecialCharactersInHost(host));
            }

            return new Uri(value);
        }
        catch (UriFormatException) // 'invalid uri' format will be tried once more escaping all unsupported characters within uri.
        {
            try
            {
                // On a second attempt the whole value is escaped and appended as the query of a
                // fixed prefix, so a malformed URL still yields a Uri that carries the original
                // text.
                return new Uri(InvalidUrlMagicPrefix + Uri.EscapeDataString(value));
            }
            catch (Exception)
            {
                // ignored
            }
        }
        catch (Exception)
        {
            // ignored
        }

        // Reached when the fallback Uri also fails or when any non-format error occurs; the
        // variable is then stored as null.
        return null;
    }

    private static Milliseconds ToMilliseconds(double value) { return new Milliseconds(value); }

    /// <summary>
    /// The method always throws. Its object return type lets callers use it directly in return
    /// statements.
    /// </summary>
    protected static object HandleInvalidConversionOperation(object value, string destinationTypeName)
    {
        throw NewFatalPluginMonitorException($"DATA CONVERSION ERROR: Invalid conversion operation -> The value '{value}' " +
                                             $"cannot be converted to destination type '{destinationTypeName}', aborting the operation.");
    }

    #endregion

    #region Fields

    /// <summary>
    /// Suffix keys are matched as "." plus the key at the end of the variable name. The same three
    /// suffixes appear in the integer table with different handlers.
    /// </summary>
    private static readonly Dictionary<string, Func<float, object>> FloatToObjectConverterTable = new()
    {
        { "port", FloatToInternetPort },
        { "address", FloatToIpAddress },
        { "ms", FloatToMilliseconds }
    };

    private static readonly Dictionary<string, Func<int, object>> IntegerToObjectConverterTable = new()
    {
        { "port", IntegerToInternetPort },
        { "address", IntegerToIpAddress },
        { "ms", IntegerToMilliseconds }
    };

    /// <summary>
    /// Null entries become null values, and booleans are unboxed directly; other scalar types go
    /// through the suffix-aware converters.
    /// </summary>
    private static readonly Dictionary<JTokenType, Func<KeyValuePair<string, JToken>, object>> JTokenReadJsonFunctorTable = new()
    {
        { JTokenType.Null, kvp => null },
        { JTokenType.String, ConvertStringToObject },
        { JTokenType.Integer, ConvertIntegerToObject },
        { JTokenType.Float, ConvertFloatToObject },
        { JTokenType.Boolean, kvp => (bool)kvp.Value }
    };

    /// <summary>
    /// Only string values can produce Uri objects, through the "url" suffix.
    /// </summary>
    private static readonly Dictionary<string, Func<string, object>> StringToObjectConverterTable = new()
    {
        { "port", StringToInternetPort },
        { "address", StringToIpAddress },
        { "ms", StringToMilliseconds },
        { "url", StringToUri }
    };

    #endregion
}
