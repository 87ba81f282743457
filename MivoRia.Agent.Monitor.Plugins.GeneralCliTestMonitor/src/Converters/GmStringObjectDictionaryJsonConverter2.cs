#nullable enable
#pragma warning disable SA1512, SA1516
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.IO.Enums;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpMethod = System.Net.Http.HttpMethod;
using HttpProtocolVersion = MivoRia.Agent.Monitor.Sdk.DataTypes.HttpProtocolVersion;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Converts a JSON object into a dictionary of data keys whose corresponding
/// value's type is based on the data key's suffix embedded in the data key.
/// </summary>
internal class GmStringObjectDictionaryJsonConverter2 : GmStringObjectDictionaryJsonConverter
{
    /// <summary>
    /// Mapping table that translates a data key's suffix to a specific data type.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Tuple<Type, Func<object, string, object?>?>> SuffixToDataTypeMapperTable = new Dictionary<string, Tuple<Type, Func<object, string, object?>?>>
    {
        {
            "boolean",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(bool), null)
        },
        {
            "channel",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(Channel), null)
        },
        {
            "connection-id",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(ConnectionId), null)
        },
        {
            "encoded-data",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(EncodedDataBuffer), null)
        },
        {
            "encoded-data-filepath",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(string), ConvertFilepathToCachedEncodedDataBuffer)
        },
        {
            "epoch-seconds",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(DateTime), ConvertEpochSecondsToDateTime)
        },
        {
            "filepath",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(IReadOnlyList<byte>), ConvertFilepathToByteList)
        },
        { "float", null },
        {
            "hex-encoded",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(string), ConvertHexEncodedDataToByteArray)
        },
        {
            "http-method",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(HttpMethod), null)
        },
        {
            "http-status-code",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(HttpStatusCode), ConvertToHttpStatusCode)
        },
        {
            "http-version",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(HttpProtocolVersion), null)
        },
        { "port", null },
        {
            "address",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(IPAddress), null)
        },
        {
            "list-filepaths",
            Tuple.Create<Type, Func<object, string, object?>?>(
                typeof(IReadOnlyList<byte[]>),
                ConvertStringOfFilepathsToListBase64String)
        },
        {
            "list-numeric",
            Tuple.Create<Type, Func<object, string, object?>?>(
                typeof(IReadOnlyList<float>),
                ConvertStringToListOfNumeric)
        },
        {
            "list-string",
            Tuple.Create<Type, Func<object, string, object?>?>(
                typeof(IReadOnlyList<string>),
                ConvertEncodedStringToListofString)
        },
        {
            "mac",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(MacAddress), null)
        },
        {
            "max-rssi",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(RssiMax), null)
        },
        {
            "ms",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(Milliseconds), null)
        },
        {
            "number",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(long), null)
        },
        {
            "received-bytes",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(ReceivedBytes), null)
        },
        {
            "receive-rate",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(ReceiveRate), null)
        },
        {
            "rssi",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(Rssi), null)
        },
        {
            "sec",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(Seconds), null)
        },
        {
            "security-type",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(SecurityType), null)
        },
        {
            "signal-quality",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(SignalQuality), null)
        },
        {
            "signal-strength",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(SignalStrength), null)
        },
        {
            "ssid",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(Ssid), null)
        },
        {
            "transmit-rate",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(TransmitRate), null)
        },
        {
            "transmitted-bytes",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(TransmittedBytes), null)
        },
        { "url", null },
        {
            "mode",
            Tuple.Create<Type, Func<object, string, object?>?>(typeof(Mode), null)
        },
    };

    /// <summary>
    /// Gets or sets an instance of the <see cref="IFileSystem"/> for use by derived types.
    /// </summary>
    protected static IFileSystem FileSystem { get; set; }

    /// <summary>
    /// Logger for use by this class.
    /// </summary>
    private static ILog _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GmStringObjectDictionaryJsonConverter2"/> class.
    /// </summary>
    /// <param name="fileSystem">An instance of the file system to be used for this session.</param>
    /// <param name="dataCacheProvider">An instance of a data cache provider object.</param>
    /// <param name="loggerServices">An instance of the logger services object.</param>
    public GmStringObjectDictionaryJsonConverter2(
        IFileSystem fileSystem,
        IDataCacheProvider dataCacheProvider,
        ILoggerServices loggerServices)
    {
        // FileSystem and DataCacheProvider are static, so each new instance replaces them for
        // every instance and for the static conversion callbacks. Neither argument is null-checked
        // here; only loggerServices throws.
        FileSystem = fileSystem;
        DataCacheProvider = dataCacheProvider;
        _logger = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
    }

    /// <summary>
    /// Gets or sets an instance of a <see cref="IDataCacheProvider"/>.
    /// </summary>
    protected static IDataCacheProvider DataCacheProvider { get; set; }

    /// <summary>
    /// Reads a <see cref="JToken"/> key-value pair to be use in constructing the value for a dictionary item.
    /// </summary>
    /// <param name="keyPair">Name of the key/ data type key.</param>
    /// <param name="serializer">Object used to deserialize the <paramref name="keyPair"/> object.</param>
    /// <returns>
    /// The object resulting from deserializing or constructing the key-value pair object.
    /// </returns>
    protected override object ReadJTokenKeyPair(KeyValuePair<string, JToken> keyPair, JsonSerializer serializer)
    {
        // Stays null when the token is null, so a null JSON value comes back as null rather than
        // going through the error handler.
        object resObject = null;

        // Find the embedded suffix name of the data key (if any).
        var keyPairSuffixMapper =
            SuffixToDataTypeMapperTable.FirstOrDefault(
                suffixObj => keyPair.Key.EndsWith($".{suffixObj.Key}"));

        // Retrieve specific data type that will be used to deserialize the JSON object for the data key.
        if (keyPairSuffixMapper.Value == null)
        {
            // No suffix found thus use the default behavior to retrieve the value for the data key.
            return base.ReadJTokenKeyPair(keyPair, serializer);
        }

        // Item1 is the target type; Item2, when set, takes over the whole conversion and Item1 is
        // then not used. For "encoded-data-filepath", for example, Item1 is string but an
        // EncodedDataBuffer is returned.
        var specificDataType = keyPairSuffixMapper.Value.Item1;
        var conversionFunction = keyPairSuffixMapper.Value.Item2;
        var jToken = keyPair.Value;

        // Conversion functions get the raw JToken, not a string, and their exceptions are not
        // caught here, so file and Base64 failures reach the caller.
        if (conversionFunction != null)
        {
            // Call the conversion function that will retrieve and return the proper object for the keyPair.
            return conversionFunction(jToken, keyPair.Key);
        }

        // Create the value object with the help of the serializer.
        try
        {
            // A TypeConverter that can convert to the type is tried first, so types with one parse
            // from the invariant string form of the token; the rest go through the serializer and
            // its registered converters.
            var converter = TypeDescriptor.GetConverter(specificDataType);
            if (converter != null && converter.CanConvertTo(specificDataType))
            {
                resObject = converter.ConvertFromInvariantString(jToken?.ToString());
            }
            else
            {
                resObject = jToken?.ToObject(specificDataType, serializer);
            }
        }
        catch
        {
            // Any failure from either path, including a bad format, is handed to the shared
            // invalid-conversion handler with the type's short name.
            return HandleInvalidConversionOperation(jToken, specificDataType.Name);
        }

        return resObject;
    }

    /// <inheritdoc />
    public override IReadOnlyDictionary<string, object> ReadJson(
        JsonReader reader,
        Type objectType,
        IReadOnlyDictionary<string, object>? existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // Load the JToken from the JSON read; date-like strings stay strings.
        var dateParseHandling = reader.DateParseHandling;
        reader.DateParseHandling = DateParseHandling.None;
        var jTokenObj = JToken.ReadFrom(reader);
        reader.DateParseHandling = dateParseHandling;

        // The whole token is read before processing, so the reader is left past the object even if
        // a later key fails.
        return ProcessJToken(jTokenObj, serializer);
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, IReadOnlyDictionary<string, object>? value, JsonSerializer serializer) => throw new NotImplementedException();

    /// <summary>
    /// Callback for converting an http status code value to an HttpStatusCode type object.
    /// </summary>
    /// <param name="value">An integer value for the http status code.</param>
    /// <param name="x">Data key for which the function is being executed (ignored).</param>
    /// <returns>
    /// A <see cref="HttpStatusCode"/> object or <see langword="null"/> if the conversion is failed.
    /// </returns>
    protected static object? ConvertToHttpStatusCode(object value, string x)
    {
        // Any integer parses, even one that is not a named status code; "404" gives NotFound and
        // "999" gives (HttpStatusCode)999.
        if (int.TryParse(value?.ToString(), out var result))
        {
            return (HttpStatusCode)result;
        }
        else
        {
            return HandleInvalidConversionOperation(value, "HttpStatusCode");
        }
    }

    /// <summary>
    /// Callback for converting filepath cache into a byte list.
    /// </summary>
    /// <param name="value">Data type value to be converted is the filepath string.</param>
    /// <param name="dataKey">Data key for which the function is being executed.</param>
    /// <returns>Content of filepath cache converted to IReadOnlyList of byte.</returns>
    protected static object ConvertFilepathToByteList(object value, string dataKey)
    {
        // Plain "filepath" reads raw bytes. An unreadable file throws here instead of yielding
        // null, so one bad path fails the whole result.
        var filepath = value?.ToString();
        if (TryGetCachedByteListFromFile(filepath, false, dataKey, out var result))
        {
            return result;
        }
        else
        {
            throw new ArgumentException($"Filepath value '{filepath}' is invalid or file contains invalid data.");
        }
    }

    /// <summary>
    /// Callback for converting filepath cache into a byte list.
    /// </summary>
    /// <param name="value">Data type value to be converted is the filepath string.</param>
    /// <param name="dataKey">Data key for which the function is being executed.</param>
    /// <returns>Content of filepath cache converted to IReadOnlyList of byte.</returns>
    protected static object ConvertFilepathToCachedEncodedDataBuffer(object value, string dataKey)
    {
        var filepath = value?.ToString();
        // The file text is Base64 and is decoded before caching. A decode error surfaces as a
        // FormatException, not as this ArgumentException.
        if (TryGetCachedByteListFromFile(filepath, true, dataKey, out var result))
        {
            return new EncodedDataBuffer(result);
        }
        else
        {
            throw new ArgumentException($"Filepath value '{filepath}' is invalid or file contains invalid data.");
        }
    }

    /// <summary>
    /// Callback for converting list of filepath that points to binary files into list of base64 encoded string.
    /// </summary>
    /// <param name="value">Data type value to be converted is a list of filepath.</param>
    /// <param name="dataKey">Data key for which the function is being executed.</param>
    /// <returns>List filepaths pointing to files that contains byte data converted into base64 string.</returns>
    protected static object ConvertStringOfFilepathsToListBase64String(object value, string dataKey)
    {
        var result = new List<string>();

        // Values are comma separated and empty segments are dropped, so "a,,b" reads two files.
        // Paths themselves cannot contain commas.
        var filepaths = SplitStringToArray(value?.ToString());

        foreach (var filepath in filepaths)
        {
            var targetFileContents = ConvertFilepathToByteList(filepath, dataKey) as IReadOnlyList<byte>;

            if (targetFileContents != null)
            {
                // Each file goes into the list as a Base64 string, in the order of the paths, so
                // the list holds strings, not the byte arrays the table entry names.
                result.Add(Convert.ToBase64String(targetFileContents.ToArray()));
            }
            else
            {
                throw new ArgumentException($"Filepath '{filepath}' contains no data ");
            }
        }

        return result;
    }

    /// <summary>
    /// Callback for converting string into a list of strings
    /// </summary>
    /// <param name="value">Data type value to be converted is a List of encoded string.</param>
    /// <param name="dataKey">Data key for which the function is being executed.</param>
    /// <returns>List of strings extracted from the encoded string.</returns>
    protected static object ConvertEncodedStringToListofString(object value, string dataKey)
    {
        IList<string> result = new List<string>();

        IList<object> itemList = ConvertValueToListItems(value);

        // Every item must be Base64 of UTF-8 text; the first bad item stops the whole list, and
        // the message reports its index.
        for (int i = 0; i < itemList.Count; i++)
        {
            var item = itemList[i]?.ToString();

            byte[]? bytes;
            try
            {
                // A null item makes FromBase64String throw ArgumentNullException, which the
                // FormatException handler below does not catch.
                bytes = Convert.FromBase64String(item!);
            }
            catch (FormatException ex)
            {
                throw new FormatException(
                    $"Failed to decode Base64 list-string result for data key '{dataKey ?? "<unknown>"}' at item index {i}. {BuildBase64DiagnosticSummary(item)}",
                    ex);
            }

            var finalBase64Decoded = System.Text.Encoding.UTF8.GetString(bytes);
            result.Add(finalBase64Decoded);
        }

        return result;
    }

    /// <summary>
    /// Callback for converting multi value string type into a list of type.
    /// </summary>
    /// <param name="value">Data type value to be converted is a list of Numeric.</param>
    /// <param name="x">Data key for which the function is being executed (ignored).</param>
    /// <returns>List of double numeric values extracted from the JToken.</returns>
    protected static object ConvertStringToListOfNumeric(object value, string x)
    {
        IList<double> result = new List<double>();

        IList<object> itemList = ConvertValueToListItems(value);
        foreach (var item in itemList)
        {
            // Items that do not parse are skipped silently, so the result can be shorter than the
            // input. Parsing uses the invariant culture, so "1.5" reads the same on every
            // locale.
            if (double.TryParse(Convert.ToString(item, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var resDouble))
            {
                result.Add(resDouble);
            }
        }

        return result;
    }

    /// <summary>
    /// Callback for converting an epoch seconds value to DateTime.
    /// </summary>
    /// <param name="value">Data type value to be converted is a long integer representing epoch time.</param>
    /// <param name="x">Data key for which the function is being executed (ignored).</param>
    /// <returns>DateTime object converted from epoch time value extracted from the JSON.</returns>
    protected static object? ConvertEpochSecondsToDateTime(object value, string x)
    {
        // A missing or non-integer value gives null instead of throwing.
        if (!long.TryParse(value?.ToString(), out var epochTime))
        {
            return null;
        }

        // FromUnixTimeSeconds throws for values outside its supported range.
        var time = DateTimeOffset
            .FromUnixTimeSeconds(epochTime);

        // DateTime of a DateTimeOffset gives Kind Unspecified holding the UTC clock time; 0 gives
        // 1970-01-01 00:00.
        return time.DateTime;
    }

    /// <summary>
    /// Callback for converting hex based data to byte array.
    /// </summary>
    /// <param name="value">Data type value to be converted to byte array is a hex string.</param>
    /// <param name="x">Data key for which the function is being executed (ignored).</param>
    /// <returns>Byte array containing the raw converted byte data from a hex string.</returns>
    protected static object? ConvertHexEncodedDataToByteArray(object? value, string? x)
    {
        byte[]? result = null;
        if (value != null && !string.IsNullOrEmpty(value.ToString()))
        {
            // Needs an even count of hex digits, or it throws FormatException; "0aFF" gives {
            // 0x0A, 0xFF }. An empty value gives null, not an empty array.
            result = Convert.FromHexString(value.ToString()!);
        }

        return result;
    }

    /// <summary>
    /// Attempts to get a byte list from the contents of the file specified in <paramref name="filepath"/>.
    /// </summary>
    /// <param name="filepath">The filepath to read.</param>
    /// <param name="isBase64EncodedData">Determines whether the contents of the file to be read is base64 encoded.</param>
    /// <param name="dataKey">The data key associated with this cached result (used for diagnostics).</param>
    /// <param name="result">
    /// If the file is successfully read, this parameter will contain the byte list.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if file was read successfully to get the byte list,
    /// otherwise <see langword="false"/>.
    /// </returns>
    private static bool TryGetCachedByteListFromFile(
        string? filepath,
        bool isBase64EncodedData,
        string? dataKey,
        out IReadOnlyList<byte>? result)
    {
        result = null;

        if (string.IsNullOrWhiteSpace(filepath))
        {
            _logger.Warn("Cache filename null or empty");
            return false;
        }

        // Existence is checked on the injected file system, so tests can supply an in-memory one.
        if (!FileSystem.File.Exists(filepath))
        {
            _logger.Warn($"Cache file not found: {filepath}");
            return false;
        }

        byte[] contents;
        try
        {
            if (isBase64EncodedData)
            {
                var base64Contents = FileSystem.File.ReadAllText(filepath);
                // An empty or whitespace-only file counts as a failure, with no warning logged.
                if (string.IsNullOrWhiteSpace(base64Contents))
                {
                    return false;
                }

                try
                {
                    contents = Convert.FromBase64String(base64Contents);
                }
                catch (FormatException ex)
                {
                    // Decode errors are rethrown rather than returning false, so a corrupt file
                    // differs from a missing one for callers. The summary shows lengths and a
                    // short preview instead of the full content.
                    throw new FormatException(
                        $"Failed to decode Base64 cached result data from file '{filepath}' for data key '{dataKey ?? "<unknown>"}'. {BuildBase64DiagnosticSummary(base64Contents)}",
                        ex);
                }
            }
            else
            {
                contents = FileSystem.File.ReadAllBytes(filepath);
            }
        }
        catch (PathTooLongException)
        {
            _logger.Warn($"Encountered path too long to read: {filepath}");
            return false;
        }
        catch (IOException)
        {
            _logger.Warn($"Encountered {filepath}");
            return false;
        }

        // Create a cache data entry for the contents of the file.
        var filename = Path.GetFileName(filepath);
        IDataCacheEntry? cacheEntry = null;
        try
        {
            // The entry is keyed by file name only, so files with the same name in different
            // folders share that key.
            cacheEntry = DataCacheProvider.CreateEntry(filename);
            cacheEntry.Stream.Write(contents, 0, contents.Length);

            // Essentially, whatever the cache mechanism is within the cache plugin, it should
            // be transparent to us since the properties we're interested in should still be accurate.
            if (cacheEntry.Status == CacheStatus.Cached)
            {
                result = cacheEntry.Buffer;
            }
            else if (cacheEntry.Status == CacheStatus.Indexed)
            {
                // When the cache only indexes the data, the result is the entry's id bytes, not
                // the file content.
                result = cacheEntry.IdBytes;
            }
            else
            {
                // With any other status the raw file bytes are returned uncached.
                result = contents.ToList();
            }
        }
        catch (Exception ex)
        {
            _logger.Warn($"Failed to read cache file '{filepath}'. Exception: {ex.Message}");
            return false;
        }
        finally
        {
            // The entry is always cleaned up, even after success, so the result must not depend on
            // the entry staying live.
            if (cacheEntry != null)
            {
                DataCacheProvider.CleanupEntry(cacheEntry);
            }
        }

        return true;
    }

    /// <summary>
    /// Split a comma separated string into a string array.
    /// </summary>
    /// <param name="inputString">A comma separated string of values.</param>
    /// <param name="delimiter">Token delimiter to be used for splitting the input string.</param>
    /// <returns>A string array made up of the input string values split by commas.</returns>
    private static string[] SplitStringToArray(string? inputString, char delimiter = ',')
    {
        // Null, empty or whitespace input gives an empty array, never null.
        return !string.IsNullOrWhiteSpace(inputString)
            ? inputString!.Split(delimiter, StringSplitOptions.RemoveEmptyEntries)
            : Array.Empty<string>();
    }

    /// <summary>
    /// Converts a raw value (string, JToken, or already materialized value) into a homogeneous list item collection.
    /// </summary>
    /// <param name="value">The raw value to normalize into list items.</param>
    /// <returns>A non-null list of item values.</returns>
    private static IList<object> ConvertValueToListItems(object? value)
    {
        if (value == null)
        {
            return Array.Empty<object>();
        }

        if (value is JValue jValue)
        {
            // A string JValue is split on commas. Any other scalar, such as a number, becomes a
            // single item.
            return jValue.Type == JTokenType.String
                ? SplitStringToArray(jValue.ToString()).Cast<object>().ToList()
                : new List<object> { jValue.ToObject<object>()! };
        }

        if (value is JArray jArray)
        {
            // Non-string array elements keep their CLR value, so numbers stay numeric; strings are
            // not split again.
            return jArray.Select(item => item.Type != JTokenType.String
                ? item.ToObject<object>()!
                : item.ToString()).ToList<object>();
        }

        if (value is IEnumerable<JToken> jTokenEnumerable)
        {
            return jTokenEnumerable.Select(item => item.Type != JTokenType.String
                ? item.ToObject<object>()!
                : item.ToString()).ToList<object>();
        }

        // Any other value falls back to splitting its ToString form on commas.
        return SplitStringToArray(value.ToString()).Cast<object>().ToList();
    }

    /// <summary>
    /// Builds diagnostic details for Base64 decode failures without exposing the full token payload.
    /// </summary>
    /// <param name="rawValue">The raw Base64 candidate value that failed decoding.</param>
    /// <returns>A diagnostics message with sanitized details.</returns>
    private static string BuildBase64DiagnosticSummary(string? rawValue)
    {
        var stringValue = rawValue ?? string.Empty;
        var trimmedValue = stringValue.Trim();

        return $"InputLength={stringValue.Length}, TrimmedLength={trimmedValue.Length}, TrailingPadding={CountTrailingPadding(trimmedValue)}, " +
               $"FirstInvalidChar={DescribeInvalidBase64Char(trimmedValue)}, Preview='{CreatePreview(trimmedValue)}'";
    }

    /// <summary>
    /// Counts trailing padding characters for a Base64 string.
    /// </summary>
    /// <param name="value">The Base64 text.</param>
    /// <returns>The number of trailing '=' characters.</returns>
    private static int CountTrailingPadding(string value)
    {
        var count = 0;
        for (var i = value.Length - 1; i >= 0 && value[i] == '='; i--)
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Returns a description of the first invalid Base64 character found.
    /// </summary>
    /// <param name="value">The Base64 text.</param>
    /// <returns>A string describing the first invalid index/char pair.</returns>
    private static string DescribeInvalidBase64Char(string value)
    {
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            // Only the standard Base64 alphabet and '=' count as valid, so whitespace or URL-safe
            // '-' and '_' are reported as invalid.
            var isLetterRange = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
            var isDigitRange = c >= '0' && c <= '9';
            var isSpecialChar = c == '+' || c == '/' || c == '=';
            if (!isLetterRange && !isDigitRange && !isSpecialChar)
            {
                return $"Index={i}, Char=0x{((int)c):X2}";
            }
        }

        return "none-detected";
    }

    /// <summary>
    /// Creates a bounded preview for diagnostics so large Base64 payloads aren't logged in full.
    /// </summary>
    /// <param name="value">The source text.</param>
    /// <returns>A preview string.</returns>
    private static string CreatePreview(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Previews are capped at 80 characters plus "..." so large payloads do not fill the
        // message.
        const int maxLength = 80;
        return value.Length <= maxLength
            ? value
            : $"{value.Substring(0, maxLength)}...";
    }
}
