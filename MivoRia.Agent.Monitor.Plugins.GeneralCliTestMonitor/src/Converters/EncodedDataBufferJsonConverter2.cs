using System;
using System.Collections.Generic;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters
{
    /// <summary>
    ///     Represents a <see cref="JsonConverter" /> that handles serialization and de-serialization of
    ///     the <b>EncodedBufferData</b> data type. see <see cref="EncodedDataBuffer"/> to learn more.
    /// </summary>
    /// <seealso cref="JsonConverter" />
    internal class EncodedDataBufferJsonConverter2 : EncodedDataBufferJsonConverter
    {
        #region Fields

        /// <summary>
        ///     Logger object.
        /// </summary>
        private ILog _logger;

        /// <summary>
        ///     Represents the data sniffing call table that tied the starting byte sequence of response data with the method used to process the
        ///     text encoding information.
        /// </summary>
        private readonly Dictionary<byte[], Func<byte[], string>> _responseDataSniffingCallTable;

        /// <summary>
        ///     This value is returned for the Array.IndexOf and Array.FindIndex operations when no match found.
        /// </summary>
        private const int _notFound = -1;

        /// <summary>
        ///     UTF-8 Text Encoding
        /// </summary>
        private const string _utf8Encoding = "utf-8";

        /// <summary>
        ///     Represents the <b>charset</b> keyword to locate the begining of encoding information in html and xml content.
        /// </summary>
        private readonly byte[] _characterSetBytes = System.Text.Encoding.UTF8.GetBytes("charset=");

        /// <summary>
        ///     Represents the bytes for 'text' string. This 'content-type' requires special handling in HTTP response header while
        ///     looking for the encoding information.
        /// </summary>
        private readonly byte[] _contentTypeTextBytes = System.Text.Encoding.UTF8.GetBytes("text");

        /// <summary>
        ///     Represents the http header termination sequence bytes (carriage return + linefeed = i.e. "\r\n").
        /// </summary>
        private readonly byte[] _httpHeaderTerminationSeqBytes = System.Text.Encoding.UTF8.GetBytes("\r\n");

        /// <summary>
        ///     Represents HTTP response identifier text. When this pattern is detected the text encoding information
        ///     will be searched and retrieved from http header.
        /// </summary>
        private readonly byte[] _httpResponseIdentifierTextBytes = System.Text.Encoding.UTF8.GetBytes("HTTP");

        /// <summary>
        ///     Represent JSON response identifier text. When this pattern is detected the text encoding is assumed 'utf-8' and not
        ///     checked within the foot-print response data.
        /// </summary>
        private readonly byte[] _jsonResponseIdentifierTextBytes = System.Text.Encoding.UTF8.GetBytes("{");

        /// <summary>
        ///     Represents the termination sequence for the encoding attribute.
        /// </summary>
        private readonly byte[] _xmlEncodingTerminationSeqBytes = System.Text.Encoding.UTF8.GetBytes("\"");

        /// <summary>
        ///     Represents the bytes for 'encoding' attribute.
        /// </summary>
        private readonly byte[] _xmlEncodingTextBytes = System.Text.Encoding.UTF8.GetBytes("encoding=\"");

        /// <summary>
        ///     Represents XML response idetifier text. When this pattern is detected the text encoding information
        ///     will be searched and retrieved from the xml document.
        /// </summary>
        private readonly byte[] _xmlResponseIdentifierTextBytes = System.Text.Encoding.UTF8.GetBytes("<?xml");

        #endregion



        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="EncodedDataBufferJsonConverter2" /> class.
        /// </summary>
        /// <param name="loggerServices">The logger services.</param>
        /// <exception cref="ArgumentNullException">loggerServices</exception>
        public EncodedDataBufferJsonConverter2(ILoggerServices loggerServices)
        {
            _logger = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
            // The table is keyed by array reference, so it serves only enumeration and never key
            // lookup. The first marker found anywhere in the buffer wins, and the order is HTTP,
            // XML, then JSON.
            _responseDataSniffingCallTable = new Dictionary<byte[], Func<byte[], string>>
            {
                { _httpResponseIdentifierTextBytes, ProcessHttpResponse },
                { _xmlResponseIdentifierTextBytes, ProcessXmlResponse },
                { _jsonResponseIdentifierTextBytes, ProcessJsonResponse }
            };
        }

        #endregion


        /// <summary>
        ///     Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="T:Newtonsoft.Json.JsonReader" /> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="hasExistingValue">The existing value has a value.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        ///     The object value.
        /// </returns>
        public override EncodedDataBuffer ReadJson(JsonReader reader, Type objectType, EncodedDataBuffer existingValue,
                                                   bool hasExistingValue, JsonSerializer serializer)
        {
            // A non-string token here fails the cast before any null or empty check runs.
            string base64String = (string)reader.Value;
            string readerPath = reader?.Path;

            // Null, empty or whitespace-only input yields a null buffer rather than an empty one.
            if (string.IsNullOrWhiteSpace(base64String))
            {
                return null;
            }

            byte[] decodedBufferArray;
            try
            {
                decodedBufferArray = Convert.FromBase64String(base64String);
            }
            catch (FormatException ex)
            {
                // The rethrow keeps the original exception as inner and adds lengths, padding
                // count, first bad character and a preview, so a bad payload can be located
                // without logging it whole.
                throw new FormatException(
                    $"Failed to decode Base64 encoded-data result at reader path '{readerPath ?? "<unknown>"}'. " +
                    BuildBase64DiagnosticSummary(base64String),
                    ex);
            }
            // UTF-8 is the fallback whenever sniffing fails, throws, or yields an empty name.
            string characterEncoding = _utf8Encoding;

            // A marker that matches but yields an empty name still counts as found, which is why
            // emptiness is checked separately here.
            if (TryExtractCharacterEncoding(decodedBufferArray, out string encoding) && !string.IsNullOrWhiteSpace(encoding))
            {
                characterEncoding = encoding;
            }

            return new EncodedDataBuffer(decodedBufferArray) { EncodingWebName = characterEncoding };
        }

        private static string BuildBase64DiagnosticSummary(string rawValue)
        {
            string value = rawValue ?? string.Empty;
            string trimmedValue = value.Trim();
            return
                $"InputLength={value.Length}, TrimmedLength={trimmedValue.Length}, TrailingPadding={CountTrailingPadding(trimmedValue)}, " +
                $"FirstInvalidChar={DescribeInvalidBase64Char(trimmedValue)}, Preview='{CreatePreview(trimmedValue)}'";
        }

        private static int CountTrailingPadding(string value)
        {
            int count = 0;
            // Counts only the '=' run at the very end. For "QQ==" this returns 2, and for "Q=Q" it
            // returns 0.
            for (int index = value.Length - 1; index >= 0 && value[index] == '='; index--)
            {
                count++;
            }

            return count;
        }

        private static string DescribeInvalidBase64Char(string value)
        {
            for (int index = 0; index < value.Length; index++)
            {
                char current = value[index];
                // Only the standard base64 alphabet plus '=' counts as valid. Whitespace and
                // URL-safe '-' or '_' are reported as the first invalid character.
                bool valid =
                    current is >= 'A' and <= 'Z' ||
                    current is >= 'a' and <= 'z' ||
                    current is >= '0' and <= '9' ||
                    current == '+' ||
                    current == '/' ||
                    current == '=';

                if (!valid)
                {
                    // The character is printed as hex, with at least two digits, so control
                    // characters remain readable in the message.
                    return $"Index={index}, Char=0x{(int)current:X2}";
                }
            }

            return "none-detected";
        }

        private static string CreatePreview(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Long values are cut to 80 characters plus "..." to keep the exception message
            // bounded.
            return value.Length <= 80
                ? value
                : value.Substring(0, 80) + "...";
        }

        #region Auxiliary Methods

        /// <summary>
        ///     Tries to extract the character encoding information searching within the response data.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        /// <param name="charEncoding">The extracted character encoding value.</param>
        /// <returns>
        ///     <b>True</b> if character encoding has been found and retrieved successfully. <b>False</b> otherwise.
        /// </returns>
        bool TryExtractCharacterEncoding(byte[] responseData, out string charEncoding)
        {
            charEncoding = string.Empty;
            bool retVal = false;

            try
            {
                foreach (KeyValuePair<byte[], Func<byte[], string>> dataSniffer in _responseDataSniffingCallTable)
                {
                    // The markers are searched anywhere in the data, not only at the start. A '{'
                    // inside an HTTP body can match, but HTTP is tried first.
                    if (responseData.FindIndexOfSequence(dataSniffer.Key).Item1 != _notFound)
                    {
                        charEncoding = dataSniffer.Value(responseData);
                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from a processor is swallowed and reported as not found, so the
                // caller falls back to UTF-8.
                _logger.Debug("An exception occured while extracting character encoding. Default encoding type will be used.", ex);
            }

            return retVal;
        }


        /// <summary>
        ///     Processes the HTTP response.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        /// <returns>
        ///     Extracted or default text encoding.
        /// </returns>
        string ProcessHttpResponse(byte[] responseData)
        {
            string charEncoding = string.Empty;

            // Without the text marker this returns empty, and the caller then uses UTF-8.
            if (responseData.FindIndexOfSequence(_contentTypeTextBytes).Item1 != _notFound)
            {
                int charsetKwrdStartIndex = responseData.FindIndexOfSequence(_characterSetBytes).Item1;
                if (charsetKwrdStartIndex != _notFound)
                {
                    // The value starts right after "charset=". For "charset=iso-8859-1\r\n" it
                    // reads "iso-8859-1".
                    int charsetValueStartIndex = charsetKwrdStartIndex + _characterSetBytes.Length;

                    (int _, byte[] tailingArray) = responseData.FindIndexOfSequence(_httpHeaderTerminationSeqBytes, charsetValueStartIndex);

                    // If no CRLF follows the charset, the result stays empty rather than running
                    // to the end of the buffer.
                    if (tailingArray != null)
                    {
                        charEncoding = System.Text.Encoding.UTF8.GetString(tailingArray);
                    }
                }
                else
                {
                    // A text response with no charset parameter is taken as UTF-8.
                    charEncoding = _utf8Encoding;
                }
            }

            return charEncoding;
        }


        /// <summary>
        ///     Processes the JSON response.
        /// </summary>
        /// <returns>Default text encoding.</returns>
        string ProcessJsonResponse(byte[] responseData)
        {
            return _utf8Encoding;
        }


        /// <summary>
        ///     Processes the XML response.
        /// </summary>
        /// <param name="responseData">The response data.</param>
        /// <returns>
        ///     Extracted or default text encoding.
        /// </returns>
        string ProcessXmlResponse(byte[] responseData)
        {
            string charEncoding = string.Empty;
            // Only the double-quoted form encoding="..." is recognised. Single-quoted attributes
            // fall through to UTF-8.
            int encodingAttrStartIndex = responseData.FindIndexOfSequence(_xmlEncodingTextBytes).Item1;

            if (encodingAttrStartIndex != _notFound)
            {
                //move forward to skip @encoding keyword
                int charEncodingValueStartIndex = encodingAttrStartIndex + _xmlEncodingTextBytes.Length;

                (int _, byte[] tailingArray) = responseData.FindIndexOfSequence(_xmlEncodingTerminationSeqBytes, charEncodingValueStartIndex);

                // There is no null check here, unlike the HTTP path. A missing closing quote ends
                // up in the caller's catch, which falls back to UTF-8.
                charEncoding = System.Text.Encoding.UTF8.GetString(tailingArray);
            }
            else
            {
                charEncoding = _utf8Encoding;
            }

            return charEncoding;
        }

        #endregion
    }
}
