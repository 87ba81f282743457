/*
 * Holds a captured sequence of HTTP exchanges as a list of MiniHarEntry items, with further logs
 * chained through NextStep so that one object can describe several consecutive steps. The log can
 * be written and read as a versioned binary record, a byte-keyed JSON dictionary, a string-keyed
 * JSON object, or that JSON object compressed into a Base64 string. Optimize walks the whole
 * NextStep chain and moves host names and request headers into index dictionaries kept on the root
 * log, then splits header text into separate indexed lines. Normalize reverses this and puts the
 * full text back into every entry. Binary data only carries the index dictionaries from version 2
 * on, so whether optimized data survives a binary round trip depends on Version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Har
{
    /// <summary>
    /// Keeps at most MaxEntries entries when they are added through Add or ListEntries, tracks an
    /// error code where zero means success, and can chain another log through NextStep; Equals,
    /// cloning, serialization and the indexing passes all recurse along that chain.
    /// </summary>
    [Serializable]
    [CPDataContract((ushort)29)]
    [System.Runtime.Serialization.DataContract]
    public class MiniHarLog : BaseVersionedData, ICloneable, IEquatable<MiniHarLog>, IJsonReaderWriterByteDictionary, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Never null: the constructors only replace it with a non-null list, the setter ignores
        /// null, and Clear empties the list in place rather than replacing it.
        /// </summary>
        private List<MiniHarEntry> _listEntries = new List<MiniHarEntry>();
        /// <summary>
        /// Zero means success (see IsSuccess); the string-keyed JSON writer and the monitor output
        /// both leave out zero and negative values.
        /// </summary>
        private int _errorCode;
        /// <summary>
        /// Next log in a singly linked chain of steps; null ends the chain, and the recursive
        /// counts and passes stop there.
        /// </summary>
        private MiniHarLog _nextStep;

        /// <summary>
        /// Filled by Optimize on the log it is called on: maps a short index to a host string that
        /// the entries now refer to by index. It stays null until indexing runs or data is read,
        /// and an empty map counts the same as null everywhere.
        /// </summary>
        private Dictionary<short, string> _dictionaryIndexedHosts;
        /// <summary>
        /// Maps a short index to the full text of a request header block; once header lines are
        /// indexed, each line of this text is replaced by a line index.
        /// </summary>
        private Dictionary<short, string> _dictionaryIndexedRequestHeaders;
        /// <summary>
        /// Maps a short index to one trimmed request header line, referenced by the numbers stored
        /// inside the values of the request header map.
        /// </summary>
        private Dictionary<short, string> _dictionaryIndexedRequestHeaderLines;

        /// <summary>
        /// Set by the binary readers and cleared by the JSON readers; Equals compares the base
        /// versioned data only when this is true.
        /// </summary>
        private bool _isReadFromBinary;

        // FastJson keys (must be start from 1)
        private const byte ByteKeyEntries = 1;
        private const byte ByteKeyError = 2;
        private const byte ByteKeyIndexedHosts = 3;
        private const byte ByteKeyIndexedRequestHeaders = 4;
        private const byte ByteKeyIndexedRequestHeaderLines = 5;
        private const byte ByteKeyNextStep = 6;

        /// <summary>
        /// String keys for the JSON object form; the readers and writers must use the same names,
        /// or stored data stops being read.
        /// </summary>
        private const string JsonKeyEntries = "entries";
        private const string JsonKeyError = "error";
        private const string JsonKeyIndexedHosts = "idxHosts";
        private const string JsonKeyIndexedRequestHeaders = "idxReqHdrs";
        private const string JsonKeyIndexedRequestHeaderLines = "idxReqHdrLines";
        private const string JsonKeyNextStep = "nextStep";

        /// <summary>
        /// Version 2 is the first binary layout that includes the three index dictionaries after
        /// the end-of-chain data.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        /// <summary>
        /// Measured in characters of the JSON text, not in bytes: shorter output is returned
        /// uncompressed by WriteCompressed.
        /// </summary>
        private const int MinDataSizeForCompression = 256;
        /// <summary>
        /// Entry limit enforced by Add and by the ListEntries setter; the list constructor and the
        /// readers do not trim to it.
        /// </summary>
        private const int MaxEntries = 1024;
        private const int DefaultConvertToBytesSize = 8 * 1024;

        public const string ClassName = "MiniHarLog";

        #region Randomize

        public const string RandomizeVersionKey = ClassName + ".  Version";
        public const string RandomizeCountEntriesKey = ClassName + ".CountEntries";
        public const string RandomizeDoOptimizeKey = "MiniHarLogDoOptimize";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeHasErrorKey = ClassName + ".HasError";
        public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";

        /// <summary>
        /// The parameters below feed Randomize; the count parameter draws an entry count from the
        /// range 10 to 99, and the error code parameter draws from 50010 to 50014.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountEntries = new RandomizeParameter(RandomizeCountEntriesKey, 10, 99);
        private static readonly RandomizeParameter RandomizeDoOptimize = new BooleanRandomizeParameter(RandomizeDoOptimizeKey);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 50010, 50014);
        private static readonly RandomizeParameter RandomizeHasError = new RandomizeParameter(RandomizeHasErrorKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Thin wrapper that passes this class's current version and version key to
        /// RandomizeUtility.GetVersionParameters.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        public MiniHarLog()
        {
        }

        /// <summary>
        /// Takes the given list by reference rather than copying it, and does not apply MaxEntries;
        /// a null list leaves the empty default list in place.
        /// </summary>
        public MiniHarLog(List<MiniHarEntry> listEntries)
        {
            if (listEntries != null)
                _listEntries = listEntries;
        }

        /// <summary>
        /// Deep copy: every entry is copied through its own copy constructor and the next step is
        /// copied recursively. Empty index maps become null in the copy, and the read-from-binary
        /// flag is not copied, so it stays false.
        /// </summary>
        public MiniHarLog(MiniHarLog copyFrom)
            : base(copyFrom)
        {
            _errorCode = copyFrom._errorCode;

            int count = copyFrom.CountEntries;
            for (int i = 0; i < count; i++)
            {
                _listEntries.Add(new MiniHarEntry(copyFrom._listEntries[i]));
            }

            _dictionaryIndexedHosts = CopyIndexedDictionary(copyFrom._dictionaryIndexedHosts);
            _dictionaryIndexedRequestHeaderLines = CopyIndexedDictionary(copyFrom._dictionaryIndexedRequestHeaderLines);
            _dictionaryIndexedRequestHeaders = CopyIndexedDictionary(copyFrom._dictionaryIndexedRequestHeaders);

            if (copyFrom._nextStep != null)
                _nextStep = new MiniHarLog(copyFrom._nextStep);
        }

        /// <summary>
        /// Returns null for a null or empty source, so a copy never holds an empty map; otherwise a
        /// new map with the same pairs is sized at 1 + 2 * count.
        /// </summary>
        private static Dictionary<short, string> CopyIndexedDictionary(Dictionary<short, string> source)
        {
            int count = (source != null ? source.Count : 0);
            if (count == 0)
                return null;

            var copy = new Dictionary<short, string>(1 + 2 * count);
            foreach (var item in source)
            {
                copy.Add(item.Key, item.Value);
            }
            return copy;
        }

        /// <summary>
        /// The count is cast to short because the binary format writes each map's count as an Int16
        /// before its pairs.
        /// </summary>
        public short CountDictionaryIndexedHosts
        {
            get { return (short)(_dictionaryIndexedHosts != null ? _dictionaryIndexedHosts.Count : 0); }
        }

        public short CountDictionaryIndexedRequestHeaderLines
        {
            get { return (short)(_dictionaryIndexedRequestHeaderLines != null ? _dictionaryIndexedRequestHeaderLines.Count : 0); }
        }

        public short CountDictionaryIndexedRequestHeaders
        {
            get { return (short)(_dictionaryIndexedRequestHeaders != null ? _dictionaryIndexedRequestHeaders.Count : 0); }
        }

        public int CountEntries
        {
            get { return _listEntries.Count; }
        }

        /// <summary>
        /// Entries in this log plus every step reached through NextStep, counted recursively; for
        /// example, 3 entries followed by a step with 2 entries gives 5. Optimize uses it to size
        /// the shared maps.
        /// </summary>
        public int CountEntriesTotal
        {
            get
            {
                int count = CountEntries;

                if (_nextStep != null)
                    count += _nextStep.CountEntriesTotal;

                return count;
            }
        }

        /// <summary>
        /// One for this log plus one for each chained step, so a single log with no next step gives
        /// 1.
        /// </summary>
        public int CountSteps
        {
            get
            {
                int count = 1;

                if (_nextStep != null)
                    count += _nextStep.CountSteps;

                return count;
            }
        }

        [CPMember((byte) 2)]
        [System.Runtime.Serialization.DataMember]
        public int ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public bool IsSuccess
        {
            get { return _errorCode == 0; }
        }

        [CPMember((byte) 1)]
        [System.Runtime.Serialization.DataMember]
        public List<MiniHarEntry> ListEntries
        {
            get { return _listEntries; }
            // A null value is ignored and the current list is kept; a longer list is trimmed in
            // place to its first 1024 entries, so the caller's list instance is changed too.
            set
            {
                if (value != null)
                {
                    _listEntries = value;
                    if (_listEntries.Count > MaxEntries)
                        _listEntries.RemoveRange(MaxEntries, _listEntries.Count - MaxEntries);
                }
            }
        }

        [CPMember((byte) 6)]
        [System.Runtime.Serialization.DataMember]
        public MiniHarLog NextStep
        {
            get { return _nextStep; }
            set { _nextStep = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<short, string> DictionaryIndexedHosts
        {
            get { return _dictionaryIndexedHosts; }
            set { _dictionaryIndexedHosts = value; }
        }

        /// <summary>
        /// CP serialization gets a string-keyed view of the host map; each get builds a new map, so
        /// changes made to the returned map are not written back.
        /// </summary>
        [CPMember((byte)3)]
        public Dictionary<string, string> DictionaryIndexedHostsForSerialization
        {
            get { return ConvertToStringKeys(_dictionaryIndexedHosts); }
            set { _dictionaryIndexedHosts = ConvertToShortKeys(value); }
        }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<short, string> DictionaryIndexedRequestHeaders
        {
            get { return _dictionaryIndexedRequestHeaders; }
            set { _dictionaryIndexedRequestHeaders = value; }
        }

        [CPMember((byte)4)]
        public Dictionary<string, string> DictionaryIndexedRequestHeadersForSerialization
        {
            get { return ConvertToStringKeys(_dictionaryIndexedRequestHeaders); }
            set { _dictionaryIndexedRequestHeaders = ConvertToShortKeys(value); }
        }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<short, string> DictionaryIndexedRequestHeaderLines
        {
            get { return _dictionaryIndexedRequestHeaderLines; }
            set { _dictionaryIndexedRequestHeaderLines = value; }
        }

        [CPMember((byte)5)]
        public Dictionary<string, string> DictionaryIndexedRequestHeaderLinesForSerialization
        {
            get { return ConvertToStringKeys(_dictionaryIndexedRequestHeaderLines); }
            set { _dictionaryIndexedRequestHeaderLines = ConvertToShortKeys(value); }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Converts short keys to their default text form; returns null for null input, so "absent"
        /// is kept apart from "empty".
        /// </summary>
        private Dictionary<string, string> ConvertToStringKeys(Dictionary<short, string> dictionary)
        {
            if (dictionary == null)
                return null;

            int countDictionary = dictionary.Count;
            var dictionaryStrings = new Dictionary<string, string>(2 * countDictionary + 1);
            foreach (var item in dictionary)
            {
                dictionaryStrings[item.Key.ToString()] = item.Value;
            }
            return dictionaryStrings;
        }

        /// <summary>
        /// Inverse of ConvertToStringKeys: keys that do not parse as short are dropped silently,
        /// and a later duplicate parse such as "01" and "1" overwrites the earlier value.
        /// </summary>
        private Dictionary<short, string> ConvertToShortKeys(Dictionary<string, string> dictionary)
        {
            if (dictionary == null)
                return null;

            int countDictionary = dictionary.Count;
            var dictionaryShorts = new Dictionary<short, string>(2 * countDictionary + 1);
            foreach (var item in dictionary)
            {
                short key;
                if (short.TryParse(item.Key, out key))
                    dictionaryShorts[key] = item.Value;
            }
            return dictionaryShorts;
        }

        /// <summary>
        /// Bounds-checked read that returns null for a negative or too-large index instead of
        /// throwing.
        /// </summary>
        public MiniHarEntry this[int index]
        {
            get
            {
                MiniHarEntry entry = null;
                if (index >= 0 && index < _listEntries.Count)
                {
                    entry = _listEntries[index];
                }
                return entry;
            }
        }

        public object Clone()
        {
            return new MiniHarLog(this);
        }

        /// <summary>
        /// Layout after the base record: error code, entry collection, next step object, then, only
        /// for version 2 or higher, the three maps in the order hosts, header lines, headers, each
        /// as an Int16 count followed by Int16 key and string pairs. Read must consume the fields
        /// in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(_errorCode);
            BinaryFileUtility.WriteCollection2(writer, _listEntries);
            BinaryFileUtility.WriteObject(writer, _nextStep);

            // A version 1 record drops the index maps, so an optimized log written as version 1
            // loses the data needed to rebuild its entries.
            if (Version > 1)
            {
                short count = CountDictionaryIndexedHosts;
                writer.Write(count);
                if (count > 0)
                {
                    foreach (var item in _dictionaryIndexedHosts)
                    {
                        writer.Write(item.Key);
                        BinaryFileUtility.WriteVarString2(writer, item.Value);
                    }
                }

                // This order puts header lines before headers, which differs from the field
                // declaration order; the three readers rely on it.
                count = CountDictionaryIndexedRequestHeaderLines;
                writer.Write(count);
                if (count > 0)
                {
                    foreach (var item in _dictionaryIndexedRequestHeaderLines)
                    {
                        writer.Write(item.Key);
                        BinaryFileUtility.WriteVarString2(writer, item.Value);
                    }
                }

                count = CountDictionaryIndexedRequestHeaders;
                writer.Write(count);
                if (count > 0)
                {
                    foreach (var item in _dictionaryIndexedRequestHeaders)
                    {
                        writer.Write(item.Key);
                        BinaryFileUtility.WriteVarString2(writer, item.Value);
                    }
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirror of Write: the version read by base.Read decides whether the three map blocks
        /// follow. The maps are reset to null first, so a version 1 record or a zero count leaves
        /// them null rather than keeping earlier contents.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isReadFromBinary = true;

            base.Read(reader);
            _errorCode = reader.ReadInt32();
            BinaryFileUtility.ReadList2(reader, ref _listEntries);
            // The next step is read before the maps because Write puts it before them; each step
            // carries its own maps inside its own record.
            BinaryFileUtility.ReadObject(reader, ref _nextStep, false);

            var version = Version;

            _dictionaryIndexedHosts = null;
            _dictionaryIndexedRequestHeaderLines = null;
            _dictionaryIndexedRequestHeaders = null;

            if (version > 1)
            {
                // Counts are signed Int16, so a count of zero or below skips that block and leaves
                // the map null.
                short countDictionary = reader.ReadInt16();
                string value = null;
                short key;
                int i;
                if (countDictionary > 0)
                {
                    _dictionaryIndexedHosts = new Dictionary<short, string>(1 + 2 * countDictionary);
                    for (i = 0; i < countDictionary; i++)
                    {
                        key = reader.ReadInt16();
                        // The same value variable is passed by ref for each read; it is stored in
                        // the map straight after each call, so each pair gets the string just
                        // read.
                        BinaryFileUtility.ReadVarString2(reader, ref value);
                        _dictionaryIndexedHosts[key] = value;
                    }
                }

                countDictionary = reader.ReadInt16();
                if (countDictionary > 0)
                {
                    _dictionaryIndexedRequestHeaderLines = new Dictionary<short, string>(1 + 2 * countDictionary);
                    for (i = 0; i < countDictionary; i++)
                    {
                        key = reader.ReadInt16();
                        BinaryFileUtility.ReadVarString2(reader, ref value);
                        _dictionaryIndexedRequestHeaderLines[key] = value;
                    }
                }

                countDictionary = reader.ReadInt16();
                if (countDictionary > 0)
                {
                    _dictionaryIndexedRequestHeaders = new Dictionary<short, string>(1 + 2 * countDictionary);
                    for (i = 0; i < countDictionary; i++)
                    {
                        key = reader.ReadInt16();
                        BinaryFileUtility.ReadVarString2(reader, ref value);
                        _dictionaryIndexedRequestHeaders[key] = value;
                    }
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Same field layout as Write, except that the base versioned record is left out and the
        /// three maps are always written whatever the version; ReadForSyntheticNodeTest is its
        /// reader.
        /// </summary>
        public void WriteForSyntheticNodeTest(BinaryWriter writer)
        {
            writer.Write(_errorCode);
            BinaryFileUtility.WriteCollection2(writer, _listEntries);
            BinaryFileUtility.WriteObject(writer, _nextStep);

            short count = CountDictionaryIndexedHosts;
            writer.Write(count);
            if (count > 0)
            {
                foreach (var item in _dictionaryIndexedHosts)
                {
                    writer.Write(item.Key);
                    BinaryFileUtility.WriteVarString2(writer, item.Value);
                }
            }

            count = CountDictionaryIndexedRequestHeaderLines;
            writer.Write(count);
            if (count > 0)
            {
                foreach (var item in _dictionaryIndexedRequestHeaderLines)
                {
                    writer.Write(item.Key);
                    BinaryFileUtility.WriteVarString2(writer, item.Value);
                }
            }

            count = CountDictionaryIndexedRequestHeaders;
            writer.Write(count);
            if (count > 0)
            {
                foreach (var item in _dictionaryIndexedRequestHeaders)
                {
                    writer.Write(item.Key);
                    BinaryFileUtility.WriteVarString2(writer, item.Value);
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Byte-keyed JSON form: each field goes under its numeric key from the constants above,
        /// and the next step is written through its own byte-dictionary writer.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            new JsonSerializationByteBuilder(writer)
                .AddEntry(ByteKeyError, _errorCode)
                .AddEntry(ByteKeyIndexedHosts, _dictionaryIndexedHosts)
                .AddEntry(ByteKeyIndexedRequestHeaderLines, _dictionaryIndexedRequestHeaderLines)
                .AddEntry(ByteKeyIndexedRequestHeaders, _dictionaryIndexedRequestHeaders)
                .AddEntry(ByteKeyEntries, _listEntries)
                .AddEntry(ByteKeyNextStep, (IJsonWriterByteDictionary)_nextStep)
                ;
        }

        /// <summary>
        /// Reads the byte-keyed form with the same keys as the byte-keyed Write; the maps and the
        /// entry list are replaced through out parameters, so fields missing from the input end up
        /// as whatever JsonByteDeserializer returns for them.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var byteDeserializer = new JsonByteDeserializer(reader);
            _errorCode = byteDeserializer.GetInt(ByteKeyError);
            byteDeserializer.GetDictionary(ByteKeyIndexedHosts, out _dictionaryIndexedHosts);
            byteDeserializer.GetDictionary(ByteKeyIndexedRequestHeaderLines, out _dictionaryIndexedRequestHeaderLines);
            byteDeserializer.GetDictionary(ByteKeyIndexedRequestHeaders, out _dictionaryIndexedRequestHeaders);
            byteDeserializer.GetListWithObjects(ByteKeyEntries, out _listEntries);
            _nextStep = byteDeserializer.GetObject<MiniHarLog>(ByteKeyNextStep);
        }

        /// <summary>
        /// Reader for WriteForSyntheticNodeTest: no base record and no version check, so the three
        /// map blocks are always expected after the next step.
        /// </summary>
        public void ReadForSyntheticNodeTest(BinaryReader reader)
        {
            _isReadFromBinary = true;
            _errorCode = reader.ReadInt32();
            BinaryFileUtility.ReadList2(reader, ref _listEntries);
            BinaryFileUtility.ReadObject(reader, ref _nextStep, false);

            _dictionaryIndexedHosts = null;
            _dictionaryIndexedRequestHeaderLines = null;
            _dictionaryIndexedRequestHeaders = null;

            short countDictionary = reader.ReadInt16();
            string value = null;
            short key;
            int i;
            if (countDictionary > 0)
            {
                _dictionaryIndexedHosts = new Dictionary<short, string>(1 + 2 * countDictionary);
                for (i = 0; i < countDictionary; i++)
                {
                    key = reader.ReadInt16();
                    BinaryFileUtility.ReadVarString2(reader, ref value);
                    _dictionaryIndexedHosts[key] = value;
                }
            }

            countDictionary = reader.ReadInt16();
            if (countDictionary > 0)
            {
                _dictionaryIndexedRequestHeaderLines = new Dictionary<short, string>(1 + 2 * countDictionary);
                for (i = 0; i < countDictionary; i++)
                {
                    key = reader.ReadInt16();
                    BinaryFileUtility.ReadVarString2(reader, ref value);
                    _dictionaryIndexedRequestHeaderLines[key] = value;
                }
            }

            countDictionary = reader.ReadInt16();
            if (countDictionary > 0)
            {
                _dictionaryIndexedRequestHeaders = new Dictionary<short, string>(1 + 2 * countDictionary);
                for (i = 0; i < countDictionary; i++)
                {
                    key = reader.ReadInt16();
                    BinaryFileUtility.ReadVarString2(reader, ref value);
                    _dictionaryIndexedRequestHeaders[key] = value;
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Builds a sparse JSON object: the error is written only when positive, and each map, the
        /// entries and the next step only when present and non-empty, so a successful empty log
        /// becomes {}. Map keys are written as invariant-culture numbers so that the reader's
        /// short.TryParse accepts them.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var jsonStorage = new Dictionary<string, JsonObject>(3);
            writer = new JsonObject(jsonStorage);

            // Negative error codes are left out here, so they read back as zero.
            if (_errorCode > 0)
                jsonStorage[JsonKeyError] = new JsonObject((long)_errorCode);

            Dictionary<string, JsonObject> dictionaryString;
            int count;

            count = CountDictionaryIndexedHosts;
            if (count > 0)
            {
                dictionaryString = new Dictionary<string, JsonObject>(1 + 2 * count);
                foreach (var item in _dictionaryIndexedHosts)
                {
                    dictionaryString[item.Key.ToString(CultureInfo.InvariantCulture)] = new JsonObject(item.Value);
                }
                jsonStorage[JsonKeyIndexedHosts] = new JsonObject(dictionaryString);
            }

            count = CountDictionaryIndexedRequestHeaderLines;
            if (count > 0)
            {
                dictionaryString = new Dictionary<string, JsonObject>(1 + 2 * count);
                foreach (var item in _dictionaryIndexedRequestHeaderLines)
                {
                    dictionaryString[item.Key.ToString(CultureInfo.InvariantCulture)] = new JsonObject(item.Value);
                }
                jsonStorage[JsonKeyIndexedRequestHeaderLines] = new JsonObject(dictionaryString);
            }

            count = CountDictionaryIndexedRequestHeaders;
            if (count > 0)
            {
                dictionaryString = new Dictionary<string, JsonObject>(1 + 2 * count);
                foreach (var item in _dictionaryIndexedRequestHeaders)
                {
                    dictionaryString[item.Key.ToString(CultureInfo.InvariantCulture)] = new JsonObject(item.Value);
                }
                jsonStorage[JsonKeyIndexedRequestHeaders] = new JsonObject(dictionaryString);
            }

            count = CountEntries;
            if (count > 0)
            {
                // The next step is converted recursively, so the whole chain nests inside one JSON
                // object.
                jsonStorage[JsonKeyEntries] = JsonObject.ConvertListToJsonObject(_listEntries);
            }

            if (_nextStep != null)
            {
                jsonStorage[JsonKeyNextStep] = JsonObject.ConvertObjectToJsonObject(_nextStep);
            }
        }

        /// <summary>
        /// The result is either the plain JSON object or a string value holding Base64 of the
        /// compressed UTF-8 JSON text; ReadCompressed tells the two apart by checking whether the
        /// value is a dictionary or a string.
        /// </summary>
        public void WriteCompressed(out JsonObject writer)
        {
            JsonObject json;
            Write(out json);
            writer = json;
            string jsonString = json.ToString();
            // For example, JSON text of 200 characters stays a plain object, while 256 or more is
            // compressed; the check uses character count, so multibyte text may exceed 256 bytes
            // before it reaches this limit.
            if (jsonString.Length >= MinDataSizeForCompression)
            {
                byte[] data = Encoding.UTF8.GetBytes(jsonString);
                byte[] dataCompressed = CompressionUtility.Compress(data);
                writer = new JsonObject(Convert.ToBase64String(dataCompressed));
            }
        }

        /// <summary>
        /// Hides the base Read(JsonObject) and reads the object's dictionary form.
        /// </summary>
        public new void Read(JsonObject reader)
        {
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// Clears all state first, so fields missing from the input end up at their defaults rather
        /// than keeping old values.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            Clear();

            _isReadFromBinary = false;
            if (reader != null)
            {
                JsonObject jsonObject;
                IDictionary<string, JsonObject> item;
                int countDictionary;
                string value;
                short key;

                // Only positive values are taken; zero, negative or missing leaves the error code
                // at 0 from Clear.
                if (reader.TryGetValue(JsonKeyError, out jsonObject))
                {
                    if (jsonObject.IntegerObject > 0L)
                        _errorCode = (int)jsonObject.IntegerObject;
                }

                // Map entries whose key does not parse as short, or whose value is null or empty,
                // are skipped, so the map may hold fewer pairs than the JSON did, or none at all
                // while still not being null.
                if (reader.TryGetValue(JsonKeyIndexedHosts, out jsonObject))
                {
                    item = jsonObject.DictionaryObject;
                    countDictionary = (item != null ? item.Count : 0);
                    if (countDictionary > 0)
                    {
                        _dictionaryIndexedHosts = new Dictionary<short, string>(1 + 2 * countDictionary);
                        foreach (var pair in item)
                        {
                            value = pair.Value.StringObject;
                            if (short.TryParse(pair.Key, out key) && !string.IsNullOrEmpty(value))
                            {
                                _dictionaryIndexedHosts[key] = value;
                            }
                        }
                    }
                }

                if (reader.TryGetValue(JsonKeyIndexedRequestHeaderLines, out jsonObject))
                {
                    item = jsonObject.DictionaryObject;
                    countDictionary = (item != null ? item.Count : 0);
                    if (countDictionary > 0)
                    {
                        _dictionaryIndexedRequestHeaderLines = new Dictionary<short, string>(1 + 2 * countDictionary);
                        foreach (var pair in item)
                        {
                            value = pair.Value.StringObject;
                            if (short.TryParse(pair.Key, out key) && !string.IsNullOrEmpty(value))
                            {
                                _dictionaryIndexedRequestHeaderLines[key] = value;
                            }
                        }
                    }
                }

                if (reader.TryGetValue(JsonKeyIndexedRequestHeaders, out jsonObject))
                {
                    item = jsonObject.DictionaryObject;
                    countDictionary = (item != null ? item.Count : 0);
                    if (countDictionary > 0)
                    {
                        _dictionaryIndexedRequestHeaders = new Dictionary<short, string>(1 + 2 * countDictionary);
                        foreach (var pair in item)
                        {
                            value = pair.Value.StringObject;
                            if (short.TryParse(pair.Key, out key) && !string.IsNullOrEmpty(value))
                            {
                                _dictionaryIndexedRequestHeaders[key] = value;
                            }
                        }
                    }
                }

                // Entries are read only when the value is an array; any other type leaves the list
                // empty after Clear.
                if (reader.TryGetValue(JsonKeyEntries, out jsonObject) && jsonObject.IsArray)
                {
                    JsonObject.ConvertJsonObjectToList(jsonObject, ref _listEntries);
                }

                if (reader.TryGetValue(JsonKeyNextStep, out jsonObject))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonObject, ref _nextStep);
                }
            }
        }

        /// <summary>
        /// Takes either form produced by WriteCompressed: a dictionary is read directly, and a
        /// string is Base64-decoded, decompressed, decoded as UTF-8 and parsed before reading. Any
        /// other JSON type leaves the log cleared.
        /// </summary>
        public void ReadCompressed(JsonObject reader)
        {
            Clear();

            _isReadFromBinary = false;
            if (reader.IsDictionary)
            {
                Read(reader);
            }
            else if (reader.IsString)
            {
                byte[] dataCompressed = Convert.FromBase64String(reader.StringObject);
                byte[] data = CompressionUtility.Decompress(dataCompressed);
                string jsonString = Encoding.UTF8.GetString(data);
                JsonObject json = new JsonObject();
                json.Parse(jsonString);
                Read(json);
            }
        }

        /// <summary>
        /// Value equality over the error code, entries in order, the next step (recursively through
        /// ObjectUtility.Equals) and the contents of the three maps; base data is compared only
        /// when this instance came from a binary read. Null and empty maps both count as zero and
        /// therefore match.
        /// </summary>
        public bool Equals(MiniHarLog other)
        {
            bool isEquals = (!_isReadFromBinary || base.Equals(other)) &&
                            _errorCode.Equals(other._errorCode) &&
                            CountEntries.Equals(other.CountEntries) && ObjectUtility.Equals(_nextStep, other._nextStep) &&
                            CountDictionaryIndexedHosts.Equals(other.CountDictionaryIndexedHosts) &&
                            CountDictionaryIndexedRequestHeaderLines.Equals(other.CountDictionaryIndexedRequestHeaderLines) &&
                            CountDictionaryIndexedRequestHeaders.Equals(other.CountDictionaryIndexedRequestHeaders);

            // The counts were already compared, so both lists have the same length when this loop
            // indexes into the other list.
            int count = CountEntries;
            if (isEquals && count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    isEquals = _listEntries[i].Equals(other._listEntries[i]);
                    if (!isEquals)
                        break;
                }
            }

            // Equal counts above mean the other map is non-null whenever this count is positive;
            // each key must then exist there with an ordinally equal value.
            count = CountDictionaryIndexedHosts;
            string value;
            if (isEquals && count > 0)
            {
                foreach (var pair in _dictionaryIndexedHosts)
                {
                    isEquals = other._dictionaryIndexedHosts.TryGetValue(pair.Key, out value) && string.Equals(pair.Value, value);
                    if (!isEquals)
                        break;
                }
            }

            count = CountDictionaryIndexedRequestHeaderLines;
            if (isEquals && count > 0)
            {
                foreach (var pair in _dictionaryIndexedRequestHeaderLines)
                {
                    isEquals = other._dictionaryIndexedRequestHeaderLines.TryGetValue(pair.Key, out value) && string.Equals(pair.Value, value);
                    if (!isEquals)
                        break;
                }
            }

            count = CountDictionaryIndexedRequestHeaders;
            if (isEquals && count > 0)
            {
                foreach (var pair in _dictionaryIndexedRequestHeaders)
                {
                    isEquals = other._dictionaryIndexedRequestHeaders.TryGetValue(pair.Key, out value) && string.Equals(pair.Value, value);
                    if (!isEquals)
                        break;
                }
            }

            return isEquals;
        }

        /// <summary>
        /// Renders HTML rows for the monitor view: error code, one nested table for each non-empty
        /// index map, the entry list, and the next step rendered recursively through the monitor
        /// query singleton.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            if (_errorCode > 0)
                writer.TableKeyValueRecord(HtmlUtility.Nobr("Error-Code"), _errorCode);

            int count;
            count = CountDictionaryIndexedHosts;
            if (count > 0)
            {
                writer.Tr().Td(HtmlUtility.Nobr("Indexed<br/>Hosts")).Td().Table().Tr()
                    .Th("Index", "left")
                    .Th("Host", "left")
                    .TrEnd()
                    ;

                foreach (var pair in _dictionaryIndexedHosts)
                {
                    writer.Tr().Td(pair.Key).Td(pair.Value).TrEnd();
                }
                writer.TableEnd().TdEnd().TrEnd();
            }

            count = CountDictionaryIndexedRequestHeaderLines;
            if (count > 0)
            {
                writer.Tr().Td(HtmlUtility.Nobr("Indexed<br/>Request-Header<br/>Lines")).Td().Table().Tr()
                    .Th("Index", "left")
                    .Th("Request-Header-Line", "left")
                    .TrEnd()
                    ;

                foreach (var pair in _dictionaryIndexedRequestHeaderLines)
                {
                    writer.Tr().Td(pair.Key).Td(pair.Value).TrEnd();
                }
                writer.TableEnd().TdEnd().TrEnd();
            }

            count = CountDictionaryIndexedRequestHeaders;
            if (count > 0)
            {
                writer.Tr().Td(HtmlUtility.Nobr("Indexed<br/>Request-Headers")).Td().Table().Tr()
                    .Th("Index", "left")
                    .Th("Request-Header", "left")
                    .TrEnd()
                    ;

                foreach (var pair in _dictionaryIndexedRequestHeaders)
                {
                    // Header values can hold several lines, so the newlines are turned into HTML
                    // line breaks for display.
                    writer.Tr().Td(pair.Key).Td(pair.Value.Replace("\n", "<br/>")).TrEnd();
                }
                writer.TableEnd().TdEnd().TrEnd();
            }

            count = CountEntries;
            if (count > 0)
                writer.TableKeyValueRecord(HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "Entries ({0})", count)), MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listEntries));

            if (NextStep != null)
                writer.TableKeyValueRecord("Next<br/>Step", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, NextStep));

            return writer.ToString();
        }

        /// <summary>
        /// Fills the log with random test data after Clear: version, an entry list, an optional
        /// error code, optional indexing and an optional random next step.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = parameters.RandomByte(RandomizeVersion);

            var version = Version;

            RandomizeUtility.RandomizeList(ref _listEntries, parameters.RandomInt(RandomizeCountEntries), true);

            if (parameters.RandomBoolean(RandomizeHasError))
                _errorCode = parameters.RandomInt(RandomizeErrorCode);

            // Indexing is only applied for version 2 or higher, because a version 1 binary record
            // would drop the maps that the indexed entries depend on.
            if (version > 1 && parameters.RandomBoolean(RandomizeDoOptimize))
                Optimize();

            if (parameters.RandomBoolean(RandomizeHasNextStep))
                _nextStep = parameters.RandomizeObject<MiniHarLog>();
        }

        /// <summary>
        /// Serializes through the binary Write path, with DefaultConvertToBytesSize passed on as
        /// the size argument.
        /// </summary>
        public byte[] ConvertToByteArray()
        {
            return BinaryFileUtility.ConvertToByteArray(this, DefaultConvertToBytesSize);
        }

        /// <summary>
        /// Resets content only: Version and the read-from-binary flag are left as they are, and the
        /// entry list keeps its instance.
        /// </summary>
        public void Clear()
        {
            _errorCode = 0;
            _listEntries.Clear();
            _nextStep = null;
            _dictionaryIndexedHosts = null;
            _dictionaryIndexedRequestHeaderLines = null;
            _dictionaryIndexedRequestHeaders = null;
        }

        /// <summary>
        /// Returns false instead of throwing once MaxEntries (1024) entries are present; the entry
        /// is then not stored.
        /// </summary>
        public bool Add(MiniHarEntry entry)
        {
            if (entry == null) throw new ArgumentNullException("entry");

            bool added = (_listEntries.Count < MaxEntries);
            if (added)
                _listEntries.Add(entry);
            return added;
        }

        /// <summary>
        /// Indexes the whole chain into maps held on this log. It does nothing when host or header
        /// maps already exist, so calling it twice does not index the data twice. Hosts and headers
        /// are indexed first; header lines are then indexed only when at least one header was
        /// collected.
        /// </summary>
        public void Optimize()
        {
            if (CountDictionaryIndexedHosts > 0 || CountDictionaryIndexedRequestHeaders > 0)
                return;

            // Capacity is based on the total entry count across all steps, because the maps are
            // shared by the whole chain; for example, 10 entries give a capacity of 21.
            int count = CountEntriesTotal;
            if (count > 0)
            {
                int capacityDictionary = 1 + 2 * count;
                // These forward maps, from text to index, are only working state for finding
                // existing indexes; only the reverse maps are kept on the log.
                var dictionaryHosts = new Dictionary<string, short>(capacityDictionary);
                var dictionaryRequestHeaders = new Dictionary<string, short>(capacityDictionary);

                _dictionaryIndexedHosts = new Dictionary<short, string>(capacityDictionary);
                _dictionaryIndexedRequestHeaders = new Dictionary<short, string>(capacityDictionary);

                // Each entry replaces its host and header text with indexes, adding new text to
                // both the forward and reverse maps passed in.
                Optimize(dictionaryHosts, _dictionaryIndexedHosts, dictionaryRequestHeaders, _dictionaryIndexedRequestHeaders);

                if (CountDictionaryIndexedRequestHeaders > 0)
                {
                    // Header lines get their own capacity from the number of distinct headers, not
                    // from the entry count.
                    capacityDictionary = 1 + 2 * CountDictionaryIndexedRequestHeaders;
                    var dictionaryRequestHeaderLines = new Dictionary<string, short>(capacityDictionary);
                    _dictionaryIndexedRequestHeaderLines = new Dictionary<short, string>(capacityDictionary);
                    OptimizeRequestHeaderLines(dictionaryRequestHeaders, _dictionaryIndexedRequestHeaders,
                        dictionaryRequestHeaderLines, _dictionaryIndexedRequestHeaderLines);
                }
            }
        }

        /// <summary>
        /// Restores full text in every entry of the chain, then drops all index maps. Header lines
        /// must be expanded first, because entries are restored from header values that still hold
        /// line numbers until then.
        /// </summary>
        public void Normalize()
        {
            if (CountDictionaryIndexedHosts == 0 && CountDictionaryIndexedRequestHeaders == 0)
                return;

            NormalizeRequestHeaderLines();

            Normalize(_dictionaryIndexedHosts, _dictionaryIndexedRequestHeaders);

            ClearIndexedData();
        }

        /// <summary>
        /// Recurses down the chain so that no step keeps index maps once the root has been
        /// normalized.
        /// </summary>
        private void ClearIndexedData()
        {
            _dictionaryIndexedHosts = null;
            _dictionaryIndexedRequestHeaders = null;
            _dictionaryIndexedRequestHeaderLines = null;

            if (_nextStep != null)
                _nextStep.ClearIndexedData();
        }

        /// <summary>
        /// Every entry in every step writes into the same four maps, so equal host or header text
        /// anywhere in the chain gets one index.
        /// </summary>
        private void Optimize(IDictionary<string, short> dictionaryHosts, IDictionary<short, string> dictionaryIndexedHosts, IDictionary<string, short> dictionaryRequestHeaders, IDictionary<short, string> dictionaryIndexedRequestHeaders)
        {
            int count = _listEntries.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    _listEntries[i].Optimize(dictionaryHosts, dictionaryIndexedHosts, dictionaryRequestHeaders, dictionaryIndexedRequestHeaders);
                }
            }

            if (_nextStep != null)
            {
                // The next step's own maps are dropped before it is indexed into the shared maps,
                // so only the root holds index data afterwards.
                _nextStep.ClearIndexedData();
                _nextStep.Optimize(dictionaryHosts, dictionaryIndexedHosts, dictionaryRequestHeaders, dictionaryIndexedRequestHeaders);
            }
        }

        private void OptimizeRequestHeaderLines(IDictionary<string, short> dictionaryRequestHeaders, IDictionary<short, string> dictionaryIndexedRequestHeaders, IDictionary<string, short> dictionaryRequestHeaderLines, IDictionary<short, string> dictionaryIndexedRequestHeaderLines)
        {
            string headerText;
            short key, keyIndex;

            var lines = new List<string>();

            string s;

            int countLines;
            int i;

            // Iterates the forward map, whose keys are the original header texts, so the values
            // written back into the reverse map are always built from unindexed text.
            foreach (var pair in dictionaryRequestHeaders)
            {
                headerText = pair.Key;
                key = pair.Value;

                lines.Clear();
                lines.AddRange(headerText.Split('\n'));

                countLines = lines.Count;
                for (i = 0; i < countLines; i++)
                {
                    // Trimming means the lines come back without surrounding whitespace (such as a
                    // trailing carriage return) once they are normalized.
                    s = lines[i].Trim();
                    if (!dictionaryRequestHeaderLines.TryGetValue(s, out keyIndex))
                    {
                        if (keyIndex >= short.MaxValue)
                            continue;

                        // New indexes run 0, 1, 2 and so on, in the order lines are first seen,
                        // because each index is the map size before the line is added.
                        keyIndex = (short)dictionaryRequestHeaderLines.Count;
                        dictionaryRequestHeaderLines.Add(s, keyIndex);
                        dictionaryIndexedRequestHeaderLines[keyIndex] = s;
                    }

                    lines[i] = keyIndex.ToString(CultureInfo.InvariantCulture);
                }

                headerText = string.Join("\n", lines.ToArray());

                dictionaryIndexedRequestHeaders[key] = headerText;
            }

            if (_nextStep != null)
            {
                _nextStep.OptimizeRequestHeaderLines(dictionaryRequestHeaders, dictionaryIndexedRequestHeaders, dictionaryRequestHeaderLines, dictionaryIndexedRequestHeaderLines);
            }
        }

        /// <summary>
        /// Undoes OptimizeRequestHeaderLines on this log's header map: each line that parses as a
        /// short and is found in the line map is replaced by its text, and any other line is kept
        /// as it is. A new map is built and swapped in, and the line map is then dropped.
        /// </summary>
        private void NormalizeRequestHeaderLines()
        {
            if (CountDictionaryIndexedRequestHeaderLines == 0)
                return;

            // The header map is assumed non-null here, since header lines only exist when headers
            // were indexed.
            int count = _dictionaryIndexedRequestHeaders.Count;
            var dictionaryIndexedRequestHeaders = new Dictionary<short, string>(1 + 2 * count);

            short key;
            string headerText;
            string[] lines;
            string line, lineNew;
            string linesNew;
            int i, countLines;
            short lineIndex;

            var listNewLines = new List<string>();

            foreach (var pair in _dictionaryIndexedRequestHeaders)
            {
                key = pair.Key;
                headerText = pair.Value;

                listNewLines.Clear();

                lines = headerText.Split('\n');
                for (i = 0, countLines = lines.Length; i < countLines; i++)
                {
                    line = lines[i];
                    lineNew = line;
                    if (short.TryParse(line, out lineIndex) && _dictionaryIndexedRequestHeaderLines.TryGetValue(lineIndex, out linesNew))
                        lineNew = linesNew;
                    listNewLines.Add(lineNew);
                }

                headerText = string.Join("\n", listNewLines.ToArray());

                dictionaryIndexedRequestHeaders[key] = headerText;
            }

            _dictionaryIndexedRequestHeaders = dictionaryIndexedRequestHeaders;

            _dictionaryIndexedRequestHeaderLines = null;
        }

        /// <summary>
        /// Passes the root's reverse maps to every entry in the chain so each can replace its
        /// indexes with the stored host and header text.
        /// </summary>
        private void Normalize(IDictionary<short, string> dictionaryIndexedHosts, IDictionary<short, string> dictionaryIndexedRequestHeaders)
        {
            int count = _listEntries.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    _listEntries[i].Normalize(dictionaryIndexedHosts, dictionaryIndexedRequestHeaders);
                }
            }

            if (_nextStep != null)
                _nextStep.Normalize(dictionaryIndexedHosts, dictionaryIndexedRequestHeaders);
        }
    }
}
