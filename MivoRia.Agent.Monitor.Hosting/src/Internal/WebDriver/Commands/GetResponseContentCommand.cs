/*
 * Handles the POST cp/getresponsecontent command. Initialize copies the JSON parameters into
 * properties, and Execute then validates them. Execute asks the session for one kind of request
 * data, chosen by SourceType through SourceTypeMappingTable, and returns what MatchExtractCallback
 * extracts from it. The callback turns a buffer, a buffer list, raw bytes or a URI into text or
 * bytes, loading byte content through the data cache. It then applies either Pattern as a regex or
 * the StartIndex/EndIndex range. Text comes back as it is, and bytes come back as Base64 with the
 * binary flag set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/getresponsecontent")]
    internal class GetResponseContentCommand : WebDriverCommand, IGetResponseContentCommand
    {
        /// <summary>
        /// Only these four SourceType strings are accepted. ValidateCommandParameters rejects any
        /// other key before RequestDataType indexes this table, because the dictionary indexer
        /// would throw KeyNotFoundException for it.
        /// </summary>
        protected static readonly IReadOnlyDictionary<string, RequestDataType> SourceTypeMappingTable =
            new Dictionary<string, RequestDataType>
            {
                { "req-header", RequestDataType.RequestHeaders },
                { "resp-content", RequestDataType.ResponseBody },
                { "resp-header", RequestDataType.ResponseHeaders },
                { "url", RequestDataType.Url }
            };

        /// <summary>
        /// A Policy.MaxExtractMacroByteLength equal to this value turns off the size check on
        /// extracted text in GetPatternMatch.
        /// </summary>
        protected const int UnlimitedExtractMacroByteLength = -1;

        public GetResponseContentCommand(
            IWebDriverEntitySerializer entitySerializer,
            ITestLimitsPolicy policy,
            IStringProcessor stringProcessor,
            IWebDriverCommandResponseFactory webDriverCommandResponseFactory,
            IDataCacheProvider dataCacheProvider,
            IFileSystem fileSystem) : base(entitySerializer)
        {
            DataCacheProvider = dataCacheProvider;
            FileSystem = fileSystem;
            Policy = policy;
            StringProcessor = stringProcessor;
            WebDriverCommandResponseFactory = webDriverCommandResponseFactory;
        }

        protected IDataCacheProvider DataCacheProvider { get; }

        protected IFileSystem FileSystem { get; }

        protected bool IsChildRequest { get; set; }

        protected bool IsReverse { get; set; }

        /// <summary>
        /// StartIndex and EndIndex are optional zero-based bounds, with EndIndex exclusive.
        /// Validation requires both to be non-negative and EndIndex to be greater than StartIndex
        /// when both are given.
        /// </summary>
        protected int? StartIndex { get; set; }

        protected int? EndIndex { get; set; }

        protected string MonitorName => "unknown monitor";

        protected ITestLimitsPolicy Policy { get; set; }

        /// <summary>
        /// Each flag is added only when its switch is set; with both false the result is
        /// RequestDataFlags.Default.
        /// </summary>
        protected RequestDataFlags RequestDataFlags =>
            (IsChildRequest ? RequestDataFlags.IncludeChildRequests : RequestDataFlags.Default) |
            (IsReverse ? RequestDataFlags.ApplyReverseMatching : RequestDataFlags.Default);

        protected RequestDataType RequestDataType => SourceTypeMappingTable[SourceType];

        protected string SourceType { get; set; }

        protected IStringProcessor StringProcessor { get; set; }

        /// <summary>
        /// When Pattern is null or whitespace, the StartIndex/EndIndex range is used instead of a
        /// regex.
        /// </summary>
        protected string Pattern { get; set; }

        /// <summary>
        /// Names the encoding used to decode raw bytes before Pattern is applied; when it is empty,
        /// UTF-8 is used.
        /// </summary>
        protected string EncodingInput { get; set; }

        protected IWebDriverCommandResponseFactory WebDriverCommandResponseFactory { get; }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            // Validation must come first, because RequestDataType below indexes the mapping table
            // and would throw on an unknown SourceType.
            ValidateCommandParameters();

            // MatchExtractCallback is passed to the session together with the data type and flags,
            // so that pattern or range extraction runs on the data the session supplies.
            var requestData = webDriverSession.GetRequestData(
                RequestDataType,
                RequestDataFlags,
                MatchExtractCallback);

            string responseContent = null;
            var isBinaryData = false;

            { // response data is handled
                // A string result is returned as text. A byte list, which includes the
                // ArraySegment from GetSubRange, is Base64-encoded and flagged as binary. Any
                // other value, including null, leaves the content null.
                if (requestData is string str)
                {
                    responseContent = str;
                }
                else if (requestData is IList<byte> buffer)
                {
                    responseContent = StringProcessor.GetBase64String(buffer);
                    isBinaryData = true;
                }
            }

            var result = WebDriverCommandResponseFactory.Create(responseContent, isBinaryData);

            return result;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var parameters = EntitySerializer.Deserialize<IGetResponseContentCommandParameters, GetResponseContentCommandParameters>
                (jsonCommandParameters);

            SourceType = parameters.SourceType;
            Pattern = parameters.Pattern;
            IsChildRequest = parameters.IsChildRequest;
            IsReverse = parameters.IsReverse;
            StartIndex = parameters.StartIndex;
            EndIndex = parameters.EndIndex;
            EncodingInput = parameters.Encoding;
        }

        /// <summary>
        /// Returns null when Regex.Match rejects a null or out-of-range argument, and callers treat
        /// that as no match. Those two exception types derive from ArgumentException, so their
        /// catches must stay above it. An invalid pattern, or a match running longer than
        /// Policy.RegexTimeout milliseconds, throws UnsupportedOperationException instead.
        /// </summary>
        private Match ApplyRegex(string input)
        {
            Match result = null;
            try
            {
                result = Regex.Match(input, Pattern, RegexOptions.None, TimeSpan.FromMilliseconds((int)Policy.RegexTimeout));
            }
            catch(ArgumentNullException)
            {
                return null;
            }
            catch(ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (ArgumentException ex)
            {
                ThrowUnsupportedOperationException($"Regex ({Pattern}) failed - {ex.Message}");
            }
            catch (RegexMatchTimeoutException)
            {
                ThrowUnsupportedOperationException($"Regex ({Pattern}) timed out after {Policy.RegexTimeout} ms");
            }

            return result;
        }

        /// <summary>
        /// Treats the bytes as a data cache key. When an entry exists, its file is read and
        /// returned; when none exists, the key bytes themselves are returned. File and argument
        /// errors become UnsupportedOperationException. The found entry is cleaned up in finally,
        /// even if the read fails.
        /// </summary>
        private byte[] GetCacheData(IList<byte> binaryData)
        {
            byte[] bufferData = null;
            IDataCacheEntry cacheEntry = null;

            try
            {
                var key = binaryData.ToArray();

                // if cache entry does not exist, perhaps it was evicted for memory conservation purposes
                if(!DataCacheProvider.TryGetEntry(key, out cacheEntry))
                    return key;

                bufferData = FileSystem.File.ReadAllBytes(cacheEntry.Filename);
            }
            catch (Exception ex) when(
                ex is ArgumentException ||
                ex is ArgumentNullException ||
                ex is DirectoryNotFoundException ||
                ex is FileNotFoundException ||
                ex is IOException ||
                ex is NotSupportedException ||
                ex is PathTooLongException ||
                ex is SecurityException ||
                ex is UnauthorizedAccessException)
            {
                ThrowUnsupportedOperationException(ex.Message);
            }
            finally
            {
                if(cacheEntry != null)
                    DataCacheProvider.CleanupEntry(cacheEntry);
            }

            return bufferData;
        }

        /// <summary>
        /// Without a Pattern, returns the whole input or a substring. For "abcdef": Start 2 and End
        /// 5 give "cde", Start 2 alone gives "cdef", Start 2 and End 6 give "cdef", and Start 6 or
        /// End 7 give null. With a Pattern, returns the regex result subject to the byte limit.
        /// </summary>
        private string GetPatternMatch(string input)
        {
            string result;

            if (string.IsNullOrWhiteSpace(Pattern))
            {
                if(StartIndex == null)
                {
                    result = input;
                    return result;
                }

                var inputLength = input.Length;

                if (StartIndex >= inputLength)
                    return null;

                if (EndIndex == null)
                {
                    result = input.Substring(StartIndex.Value);
                    return result;
                }

                if (EndIndex > inputLength)
                    return null;

                var resultLength = EndIndex.Value - StartIndex.Value;
                result = input.Substring(StartIndex.Value, resultLength);

                return result;
            }

            var matchResult = ApplyRegex(input);

            // ApplyRegex returns null for rejected arguments, so both a null and an unsuccessful
            // match fall through to the final null.
            if (matchResult != null &&
                matchResult.Success)
            {
                // Groups always includes group 0, the whole match, so a count above 1 means the
                // pattern has a capture group. For pattern id=(\d+) on "id=42" the result is "42";
                // without a group it would be "id=42".
                result = matchResult.Groups?.Count > 1 ? matchResult.Groups[1].Value : matchResult.Value;
                // A limit of -1 disables the check. Otherwise a result whose byte count, as
                // measured by StringProcessor, exceeds the limit throws instead of being returned.
                var maxExtractMacroByteLength = Policy.MaxExtractMacroByteLength;
                var extractMacroByteLength = StringProcessor.GetByteCount(result);

                if (maxExtractMacroByteLength != UnlimitedExtractMacroByteLength &&
                    extractMacroByteLength > maxExtractMacroByteLength)
                {
                    ThrowUnsupportedOperationException(
                        $"Extracted data length ({extractMacroByteLength}) exceeds system limit ({maxExtractMacroByteLength}).");
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// With a Pattern, decodes the bytes and returns the matched string. Otherwise, when
        /// StartIndex is set, returns an ArraySegment over the selected bytes. With neither,
        /// returns the input bytes unchanged. A null input throws InvalidArgumentException.
        /// </summary>
        private object GetSubRange(IList<byte> input)
        {
            if (input == null)
                ThrowInvalidArgumentException(nameof(input));

            object result = input;

            // regex matching is a two step process
            if(!string.IsNullOrWhiteSpace(Pattern))
            {
                // EncodingInput was already checked by ValidateCommandParameters to resolve
                // through Encoding.GetEncoding.
                var encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(EncodingInput))
                {
                    encoding = Encoding.GetEncoding(EncodingInput);
                }

                try
                {
                    var encodedString = encoding.GetString(input.ToArray());
                    // Any failure here is caught below and rethrown as
                    // UnsupportedOperationException with the same message. That includes an
                    // UnsupportedOperationException raised inside GetPatternMatch.
                    return GetPatternMatch(encodedString);
                }
                catch (DecoderFallbackException ex)
                {
                    ThrowUnsupportedOperationException($"Decoding data with {encoding.EncodingName} failed: {ex.Message}");
                }
                catch (Exception ex)
                {
                    ThrowUnsupportedOperationException(ex.Message);
                }
            }

            // get data subrange
            if (StartIndex != null)
            { 
                // Here EndIndex must be strictly less than the data length. For 6 bytes: Start 2
                // and End 5 give bytes 2 to 4, Start 2 alone gives bytes 2 to 5, and End 6 or
                // Start 6 gives null.
                var segment = new ArraySegment<byte>(input.ToArray());
                var dataLength = segment.Count;

                if (StartIndex < dataLength &&
                    (EndIndex == null || EndIndex < dataLength))
                {
                    var resultLength = (EndIndex ?? dataLength) - StartIndex.Value;
                    var subSegment = segment.Slice(StartIndex.Value, resultLength);
                    result = subSegment.Any() ? subSegment : null;
                }
                else
                {
                    result = null;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Chooses the input by the runtime type of the data passed in. A single buffer is loaded
        /// through the cache and decoded to text. For a list, only the first buffer and, when there
        /// are two or more, the last buffer are decoded. Raw bytes go to GetSubRange, and a Uri
        /// gives its AbsolutePath. Unknown types, and text that is null or whitespace, give null.
        /// </summary>
        private object MatchExtractCallback(object targetData)
        {
            string input = null;

            if(targetData is EncodedDataBuffer buffer)
            {
                try
                {
                    // Each buffer is decoded with its own EncodingWebName. A buffer without data
                    // gives null input and so a null result.
                    input = buffer.HasData ? StringProcessor.GetUtf16String(GetCacheData(buffer.Data), buffer.EncodingWebName) : null;
                }
                catch (ArgumentException ex)
                {
                    ThrowUnsupportedOperationException(ex.Message);
                }
            }
            else if(targetData is IReadOnlyList<EncodedDataBuffer> bufferList)
            {
                try
                {
                    var startBuffer = bufferList.First();
                    var endBuffer = bufferList.Count > 1 ? bufferList.Last() : null;

                    var startText = startBuffer?.HasData == true ? StringProcessor.GetUtf16String(GetCacheData(startBuffer.Data), startBuffer.EncodingWebName) : null;
                    var endText = endBuffer?.HasData == true ? StringProcessor.GetUtf16String(GetCacheData(endBuffer.Data), endBuffer.EncodingWebName) : null;

                    // With one buffer, only its text is used. When one side of the pair has no
                    // data, string.Join treats it as empty, so the joined text still contains the
                    // newline.
                    input = bufferList.Count > 1 ? string.Join(Environment.NewLine, startText, endText) : startText;
                }
                catch (ArgumentException ex)
                {
                    ThrowUnsupportedOperationException(ex.Message);
                }
            }
            else if (targetData is IList<byte> rawBuffer)
            {
                // Raw bytes skip the text checks below and return GetSubRange's string, segment,
                // bytes or null directly.
                return GetSubRange(GetCacheData(rawBuffer));
            }
            else if (targetData is Uri requestUri)
            {
                input = requestUri.AbsolutePath;
            }
            else
            {
                return null;
            }
            
            return !string.IsNullOrWhiteSpace(input) ? GetPatternMatch(input) : null;
        }

        /// <summary>
        /// Both throw helpers always throw and tag the exception with MonitorName, so no caller
        /// continues past a call to them.
        /// </summary>
        private void ThrowInvalidArgumentException(params string[] argumentNames)
        {
            throw new InvalidArgumentException(MonitorName, argumentNames);
        }

        private void ThrowUnsupportedOperationException(string message)
        {
            throw new UnsupportedOperationException(MonitorName, message);
        }

        /// <summary>
        /// The checks run in order, and the first failure throws. SourceType must be a table key,
        /// and Pattern's byte count must not exceed Policy.MaxRegexPatternLength. Both indexes must
        /// be non-negative, with EndIndex greater than StartIndex, so Start 3 and End 3 are
        /// rejected. A non-empty EncodingInput must resolve to an encoding.
        /// </summary>
        private void ValidateCommandParameters()
        {
            if (SourceType == null || !SourceTypeMappingTable.ContainsKey(SourceType))
                ThrowInvalidArgumentException(nameof(SourceType));

            if (StringProcessor.GetByteCount(Pattern) > Policy.MaxRegexPatternLength)
                ThrowInvalidArgumentException(nameof(Pattern));

            if (StartIndex != null &&
                StartIndex < 0)
                ThrowInvalidArgumentException(nameof(StartIndex));

            if (EndIndex != null &&
                EndIndex < 0)
                ThrowInvalidArgumentException(nameof(EndIndex));

            if (StartIndex != null &&
                EndIndex != null &&
                EndIndex <= StartIndex)
                ThrowInvalidArgumentException(nameof(StartIndex), nameof(EndIndex));

            if (!string.IsNullOrEmpty(EncodingInput))
            {
                try
                {
                    Encoding.GetEncoding(EncodingInput);
                }
                catch (ArgumentException)
                {
                    ThrowInvalidArgumentException(nameof(EncodingInput));
                }
            }
        }
    }
}
