/*
 * Models script errors in a HAR result: HarScriptError stores a line number, error code, message,
 * URL and repeat count, and HarScriptErrorContainer keeps an ordered list of them. Each error
 * writes to and reads from a JsonObject dictionary under fixed keys, while the container goes
 * through the JsonObject list helpers. GetKeyString builds a key from line number and error code
 * only, and IncrementCountRepeats raises the repeat count. Randomize fills either type with random
 * values, and the container's Equals compares elements pairwise in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    /// <summary>
    /// Data exposes the live list, so changes through it alter Count and indexing directly.
    /// </summary>
    public class HarScriptErrorContainer:IEquatable<HarScriptErrorContainer>,IJsonReaderWriter,IRandomize
    {
        internal const string JsonParentKeyScriptErrors = "scriptErrors";
        public const string RandomizeCountKey = "HarScriptErrorContainer.Count";
        /// <summary>
        /// Default count range 1 through 50 under this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1,50);

        private List<HarScriptError> _scriptErrors = new List<HarScriptError>();

        public int Count
        {
            get { return _scriptErrors.Count;}
        }

        public IList<HarScriptError> Data
        {
            get { return _scriptErrors; }
        }

        public HarScriptError this[int index]
        {
            get { return  _scriptErrors[index]; }
        }

        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_scriptErrors);
        }

        public void Read(JsonObject reader)
        {
            JsonObject.ConvertJsonObjectToList(reader, ref _scriptErrors);
        }

        public bool Equals(HarScriptErrorContainer other)
        {
            // A count mismatch returns false at once; equal counts compare each pair until the
            // first unequal one, and two empty containers are equal.
            var ret = Count.Equals(other.Count);
            var count = Count;
            if (ret && 0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    ret = _scriptErrors[i].Equals(other._scriptErrors[i]);
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            var randCount = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            // Only a positive count fills the list; otherwise it stays empty after Clear.
            if (0 < randCount)
            {
                RandomizeUtility.RandomizeList(ref _scriptErrors, randCount, true);
            }
        }

        public void Clear()
        {
            _scriptErrors.Clear();
        }
    }

    public class HarScriptError:IEquatable<HarScriptError>,IJsonReaderWriter,IRandomize
    {
        internal const string JsonKeyLineNumber = "lineNumber";
        internal const string JsonKeyErrorCode = "errorCode";
        internal const string JsonKeyErrorMessage = "errorMessage";
        internal const string JsonKeyCountRepeats = "countRepeats";
        internal const string JsonKeyUrl = "url";

        public const string RandomizeLineNumberKey = "HarScriptError.LineNumber";
        public const string RandomizeErrorCodeKey = "HarScriptError.ErrorCode";
        public const string RandomizeErrorMessageKey = "HarScriptError.ErrorMessage";
        public const string RandomizeUrlKey = "HarScriptError.Url";
        public const string RandomizeCountRepeatsKey = "HarScriptError.CountRepeats";


        /// <summary>
        /// Default random ranges: line number 0 to 999, error code 0 to 99999, repeat count 0 to
        /// 100.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLineNumber = new RandomizeParameter(RandomizeLineNumberKey, 0, 999);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 99999);
        /// <summary>
        /// Random messages and URLs are picked from these fixed string sets.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorMessage = new RandomizeParameter(RandomizeErrorMessageKey, 
            new string[] {"The operation is not permitted", "object reference not set to an instance of an object", "whoops", "cannot find the specific file", "Unknown Error"});
        private static readonly RandomizeParameter RandomizeCountRepeats = new RandomizeParameter(RandomizeCountRepeatsKey, 0, 100);
        private static readonly RandomizeParameter RandomizeUrl = new RandomizeParameter(RandomizeUrlKey, 
            new string[] {"http://www.monitoring-vendor.example", "http://sqa.qa-lab.example/hawkscheduleserver/monitorservice.svc/web/query", "http://localhost/hawksyntheticpageserver/", "http://www.amazon.com", "http://www.google.com"});


        private int _lineNumber;
        public int LineNumber
        {
            get { return _lineNumber; }
        }

        private int _errorCode;
        public int ErrorCode
        {
            get { return _errorCode; }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        private int _countRepeats;

        public int CountRepeats
        {
            get { return _countRepeats; }
        }

        /// <summary>
        /// Keeps the last JsonObject passed to Read; Clear leaves it as it was.
        /// </summary>
        private JsonObject _jsonReader;
        public JsonObject JsonReader
        {
            get { return _jsonReader; }
        }

        private string _url;
        public string Url
        {
            get { return _url; }
        }


        public HarScriptError() { }
        
        /// <summary>
        /// Starts the repeat count at 0, whereas Clear and therefore Read set it to 1, so an error
        /// read from JSON without countRepeats ends up with 1.
        /// </summary>
        public HarScriptError(int lineNumber, int errorCode, string errorMessage, string url)
        {
            _lineNumber = lineNumber;
            _errorCode = errorCode;
            _errorMessage = errorMessage;
            _url = url;
            _countRepeats = 0;
        }

        /// <summary>
        /// The repeat count takes no part in equality, so two errors differing only in it are
        /// equal; String.Equals treats two null strings as equal, and other must not be null.
        /// </summary>
        public bool Equals(HarScriptError other)
        {
            var ret = (_lineNumber == other.LineNumber &&
                       _errorCode == other.ErrorCode && 
                       String.Equals(_errorMessage, other.ErrorMessage) && 
                       String.Equals(_url, other.Url));
            
            return ret;
        }

        public void Write(out JsonObject writer)
        {
            var dict = new Dictionary<string, JsonObject>(5);
            dict[JsonKeyLineNumber] = new JsonObject((long)_lineNumber);
            dict[JsonKeyErrorCode] = new JsonObject((long)_errorCode);
            // Null or empty message and URL are left out, so an empty string written here reads
            // back as null.
            if (!String.IsNullOrEmpty(_errorMessage))
            {
                dict[JsonKeyErrorMessage] = new JsonObject(_errorMessage);
            }
            if (!String.IsNullOrEmpty(_url))
            {
                dict[JsonKeyUrl] = new JsonObject(_url);
            }
            // Repeat count is always written, including 0 from the constructor.
            dict[JsonKeyCountRepeats] = new JsonObject((long)_countRepeats);

            writer = new JsonObject(dict);
        }

        public void Read(JsonObject reader)
        {
            // Clearing first leaves absent or wrongly typed keys at their cleared values,
            // including a repeat count of 1, and leaves everything cleared if the reader is not a
            // dictionary.
            Clear();
            _jsonReader = reader;
            JsonObject jsonObject;

            var readerDict = reader.DictionaryObject;
            if (null != readerDict)
            {
                if (readerDict.TryGetValue(JsonKeyLineNumber, out jsonObject) && jsonObject.IsInteger)
                {
                    // The long is narrowed to int, so values beyond int range do not come back
                    // unchanged.
                    _lineNumber = (int)jsonObject.IntegerObject;
                }
                if (readerDict.TryGetValue(JsonKeyErrorCode, out jsonObject) && jsonObject.IsInteger)
                {
                    _errorCode = (int)jsonObject.IntegerObject;
                }
                if (readerDict.TryGetValue(JsonKeyErrorMessage, out jsonObject) && jsonObject.IsString)
                {
                    _errorMessage = jsonObject.StringObject;
                }
                if (readerDict.TryGetValue(JsonKeyCountRepeats, out jsonObject) && jsonObject.IsInteger)
                {
                    _countRepeats = (int)jsonObject.IntegerObject;
                }
                if (readerDict.TryGetValue(JsonKeyUrl, out jsonObject) && jsonObject.IsString)
                {
                    _url = jsonObject.StringObject;
                }
            }
        }


        public void Clear()
        {
            _lineNumber = 0;
            _errorCode = 0;
            _errorMessage = null;
            _url = null;
            _countRepeats = 1;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first, but every field is then overwritten, including the repeat count.
            Clear();
            _lineNumber = RandomizeUtility.RandomInt(parameters, RandomizeLineNumber);
            _errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
            _errorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
            _countRepeats = RandomizeUtility.RandomInt(parameters, RandomizeCountRepeats);
            _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
        }

        public void IncrementCountRepeats()
        {
            // Counting starts from 0 after construction but from 1 after Clear or Read.
            _countRepeats++;
        }

        public string GetKeyString()
        {
            // The invariant culture keeps local number formatting out of the key; lineNumber 12
            // with errorCode 404 gives 12,404, and message and URL play no part in it.
            return String.Format(CultureInfo.InvariantCulture, "{0},{1}", _lineNumber, _errorCode);
        }
    }
}
