/*
 * Holds one timed sample of streaming progress during a test: an offset from the test start, an
 * optional bandwidth and an optional dropped-frame count. The sample moves through binary records,
 * compact JSON arrays, keyed JSON dictionaries, HTML monitor rows and random test data. The binary
 * and array forms carry the version and keep a fixed field order that the matching reader must
 * follow. The dictionary and text forms leave out a zero offset and null values, so those readers
 * start from Clear() and fill only the keys present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Class to represent detailed information of streaming data during test (eg. Bandwidth, DroppedFrames etc).
    /// </summary>
    [Serializable]
    [DataContract]
    public class StreamingDataProgressDetails : BaseVersionedData, ICloneable, IEquatable<StreamingDataProgressDetails>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Version of the data.
        /// </summary>
        public const string RandomizeVersionKey = "StreamingDataProgressDetails.Version";

        /// <summary>
        /// The randomize time offset key.
        /// </summary>
        public const string RandomizeTimeOffsetMSecKey = "StreamingDataProgressDetails.ErrorMessage";

        /// <summary>
        /// The randomize Bandwidth key.
        /// </summary>
        public const string RandomizeBandwidthKey = "StreamingDataProgressDetails.Bandwidth";

        /// <summary>
        /// The randomize Dropped Frames key.
        /// </summary>
        public const string RandomizeDroppedFramesKey = "StreamingDataProgressDetails.DroppedFrames";

        // version 1
        private const int JsonSizeV1 = 4;

        /// <summary>
        /// JSON key: progress details JSON array.
        /// </summary>
        internal const string JsonKeyProgressDetails = "progressDetails";
        /// <summary>
        /// Keys for the dictionary form only; the array form relies on position instead of names.
        /// </summary>
        private const string JsonSubKeyTimeOffset = "time";
        private const string JsonSubKeyBandwidth = "bandwidth";
        private const string JsonSubKeyDroppedFrames = "droppedFrames";

        /// <summary>
        /// Default randomizing settings, each used when the caller's parameter dictionary does not
        /// override its key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeTimeOffsetMSec = new RandomizeParameter(RandomizeTimeOffsetMSecKey, 1000L, 15000L);
        private static readonly RandomizeParameter RandomizeBandwidth = new RandomizeParameter(RandomizeBandwidthKey, 100L, 10000L);
        private static readonly RandomizeParameter RandomizeDroppedFrames = new RandomizeParameter(RandomizeDroppedFramesKey, 0L, 0L, 0L, 0L, 1L, 2L, 3L, 4L, 5L);

        /// <summary>
        /// A value of zero is treated as "not set" by ToString and WriteDictionary, which skip it.
        /// </summary>
        private int _timeOffsetMSec;
        /// <summary>
        /// Null means no bandwidth was reported; the binary and array forms keep the null, while
        /// the dictionary form omits the key.
        /// </summary>
        private int? _bandwidth;
        /// <summary>
        /// Stored as a nullable float, so both the JSON reader and the JSON writer use float values
        /// rather than integers.
        /// </summary>
        private float? _droppedFrames;

        /// <summary>
        /// The time offset in msec from the start of the test.
        /// </summary>
        [DataMember]
        public int TimeOffsetMSec
        {
            get { return (_timeOffsetMSec); }

            set { _timeOffsetMSec = value; }
        }

        /// <summary>
        /// The effective bandwidth in kbps.
        /// </summary>
        [DataMember]
        public int? Bandwidth
        {
            get { return (_bandwidth); }

            set { _bandwidth = value; }
        }

        /// <summary>
        /// The total number of dropped frames (individual samples could not be processed via video codecs in real-time).
        /// </summary>
        [DataMember]
        public float? DroppedFrames
        {
            get { return (_droppedFrames); }

            set { _droppedFrames = value; }
        }

        /// <inheritdoc/>
        public override byte CurrentVersion
        {
            get { return (CurrentVersionValue); }
        }

        /// <inheritdoc/>
        [SuppressMessage("Microsoft.Naming", "CA1704", Justification="Json is the prefix of JavaScript Object Notation")]
        public virtual int JsonSize
        {
            get { return (JsonSizeV1); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingDataProgressDetails"/> class.
        /// </summary>
        public StreamingDataProgressDetails()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingDataProgressDetails"/> class.
        /// </summary>
        /// <param name="copyFrom"> The copy from. </param>
        public StreamingDataProgressDetails(StreamingDataProgressDetails copyFrom) : base(copyFrom)
        {
            // Copies all three fields after the base copy; Clone relies on this constructor for
            // its result.
            _timeOffsetMSec = copyFrom._timeOffsetMSec;
            _bandwidth = copyFrom._bandwidth;
            _droppedFrames = copyFrom._droppedFrames;
        }

        /// <summary>
        /// Gets the version parameters.
        /// </summary>
        /// <param name="version"> The version. </param>
        /// <param name="parameters"> The parameters. </param>
        /// <returns>
        /// The version parameters.
        /// </returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to the shared utility, passing this type's current version and version
            // key.
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var value = new StringBuilder();

            // Fields are appended only when set, with ", " between them; for example time 0,
            // bandwidth 500 and droppedFrames 2 give "bandwidth=500, droppedFrames=2", and a
            // cleared instance gives an empty string.
            if (_timeOffsetMSec != 0)
            {
                value.AppendFormat(CultureInfo.InvariantCulture, "time={0}", _timeOffsetMSec);
            }

            if (_bandwidth != null)
            {
                if (0 < value.Length)
                {
                    value.Append(", ");
                }

                value.AppendFormat(CultureInfo.InvariantCulture, "bandwidth={0}", _bandwidth.Value);
            }

            if (_droppedFrames != null)
            {
                if (0 < value.Length)
                {
                    value.Append(", ");
                }

                value.AppendFormat(CultureInfo.InvariantCulture, "droppedFrames={0}", _droppedFrames.Value);
            }

            return (value.ToString());
        }

        /// <inheritdoc/>
        public object Clone()
        {
            return (new StreamingDataProgressDetails(this));
        }

        /// <inheritdoc/>
        public override void Write(BinaryWriter writer)
        {
            // The order here (base data, offset, bandwidth, dropped frames, end-of-record marker)
            // must match Read exactly, or every later value in the stream is misread.
            base.Write(writer);

            writer.Write(_timeOffsetMSec);
            writer.WriteNullable(_bandwidth);
            writer.WriteNullable(_droppedFrames);

            writer.WriteEndOfRecord();
        }

        /// <inheritdoc/>
        public override void Read(BinaryReader reader)
        {
            // Mirrors Write step by step; the nullable readers restore nulls as written.
            base.Read(reader);

            _timeOffsetMSec = reader.ReadInt32();
            reader.ReadNullable(out _bandwidth);
            reader.ReadNullable(out _droppedFrames);

            reader.ReadEndOfRecord();
        }

        /// <inheritdoc/>
        public void Write(out JsonObject writer)
        {
            // Builds a four-item array: version, offset, bandwidth or JSON null, dropped frames or
            // JSON null; ReadArray reads the items back by these positions.
            var data = new List<JsonObject>(JsonSize);

            data.Add(new JsonObject(Version));
            data.Add(new JsonObject(_timeOffsetMSec));
            data.Add(_bandwidth != null ?
                         // ReSharper disable once PossibleInvalidOperationException
                         new JsonObject(_bandwidth.Value) : JsonObject.Null);
            data.Add(_droppedFrames != null ?
                         // ReSharper disable once PossibleInvalidOperationException
                         new JsonObject(_droppedFrames.Value) : JsonObject.Null);

            writer = new JsonObject(data);
        }

        /// <inheritdoc/>
        public void Read(JsonObject reader)
        {
            // Any input that is not a dictionary goes to the array reader, which then checks the
            // array itself.
            if (!reader.IsDictionary)
            {
                ReadArray(reader);
                return;
            }

            ReadDictionary(reader);
        }

        /// <inheritdoc/>
        public void ReadArray(JsonObject reader)
        {
            // The first check makes sure the four items of version 1 can be indexed before
            // anything is read.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> data = reader.ArrayObject;

            int index = 0;
            Version = (byte)data[index++].IntegerObject;

            // A second check against the virtual JsonSize lets a derived type with a longer array
            // validate its own length after the version has been read.
            reader.ValidateArray(JsonSize);
            _timeOffsetMSec = (int)data[index++].IntegerObject;
            JsonObject jsonObject = data[index++];
            // Any item that is not an integer, including JSON null, becomes a null bandwidth.
            _bandwidth = !jsonObject.IsInteger ? (int?)null : (int)jsonObject.IntegerObject;
            jsonObject = data[index++];
            // Only a float item sets dropped frames; any other item leaves them null.
            _droppedFrames = !jsonObject.IsFloat ? (float?)null : (float)jsonObject.FloatObject;
        }

        /// <inheritdoc/>
        public void WriteDictionary(out JsonObject writer)
        {
            var data = new Dictionary<string, JsonObject>(9);
            // The keyed form has no version entry, and ReadDictionary does not set Version.
            writer = new JsonObject(data);

            // Zero offsets and null values are left out, so a cleared instance writes an empty
            // dictionary.
            if (_timeOffsetMSec != 0)
            {
                data[JsonSubKeyTimeOffset] = new JsonObject(_timeOffsetMSec);
            }

            if (_bandwidth != null)
            {
                data[JsonSubKeyBandwidth] = new JsonObject(_bandwidth.Value);
            }

            if (_droppedFrames != null)
            {
                data[JsonSubKeyDroppedFrames] = new JsonObject(_droppedFrames.Value);
            }
        }

        /// <inheritdoc/>
        public void ReadDictionary(JsonObject reader)
        {
            // Clearing first means keys that are missing or of the wrong type leave defaults
            // instead of values from an earlier read.
            Clear();

            reader.ValidateDictionary();

            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            JsonObject jsonObject;

            // A key is accepted only when its value has the expected JSON type; otherwise the
            // field stays cleared.
            if ((dictionary.TryGetValue(JsonSubKeyTimeOffset, out jsonObject)) && (jsonObject.IsInteger))
            {
                _timeOffsetMSec = (int)jsonObject.IntegerObject;
            }

            if ((dictionary.TryGetValue(JsonSubKeyBandwidth, out jsonObject)) && (jsonObject.IsInteger))
            {
                _bandwidth = (int)jsonObject.IntegerObject;
            }

            if ((dictionary.TryGetValue(JsonSubKeyDroppedFrames, out jsonObject)) && (jsonObject.IsFloat))
            {
                _droppedFrames = (float)jsonObject.FloatObject;
            }
        }

        /// <inheritdoc/>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Opens a table and writes its header row; the rows under it come from
            // GetMonitorContent, one per sample, in the same column order.
            var writer = new HtmlWriter();

            writer.Table().Tr()
                  .Th("Time<br/>Offset (msec)")
                  .Th("Bandwidth (kbps)")
                  .Th("Dropped<br/>Frames")
                  .TrEnd();

            return (writer.ToString());
        }

        /// <inheritdoc/>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Null values are shown as a non-breaking space so each row keeps all three
            // right-aligned cells.
            writer.Tr()
                  .Td(_timeOffsetMSec, "right")
                  .Td(_bandwidth == null ? "&nbsp;" : _bandwidth.Value.ToString(CultureInfo.InvariantCulture), "right")
                  .Td(_droppedFrames == null ? "&nbsp;" : _droppedFrames.Value.ToString(CultureInfo.InvariantCulture), "right")
                .TrEnd();

            return (writer.ToString());
        }

        /// <inheritdoc/>
        public bool Equals(StreamingDataProgressDetails other)
        {
            // GetValueOrDefault makes a null value equal to zero, so a null bandwidth and a
            // bandwidth of 0 compare as equal.
            return ((base.Equals(other)) &&
                    (_timeOffsetMSec == other._timeOffsetMSec) &&
                    (_bandwidth.GetValueOrDefault() == other._bandwidth.GetValueOrDefault()) &&
                    (_droppedFrames.GetValueOrDefault() == other._droppedFrames.GetValueOrDefault()));
        }

        /// <inheritdoc/>
        [SuppressMessage("Microsoft.Usage", "CA1806", Justification="Simpler code without parameters check.")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clears first so no earlier values remain, then draws each field using the caller's
            // parameters or the defaults above.
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _timeOffsetMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOffsetMSec);
            _bandwidth = RandomizeUtility.RandomInt(parameters, RandomizeBandwidth);
            // A drawn zero becomes null, matching how the other forms treat zero as missing; a
            // sample with bandwidth 0 is stored as no bandwidth.
            if (_bandwidth == 0)
            {
                _bandwidth = null;
            }

            _droppedFrames = RandomizeUtility.RandomFloat(parameters, RandomizeDroppedFrames);
            // As with bandwidth, a drawn 0 turns into null, so random samples carry either a
            // nonzero dropped-frame count or none.
            if (_droppedFrames == 0f)
            {
                _droppedFrames = null;
            }
        }

        /// <summary>
        /// Clears the progress details.
        /// </summary>
        public void Clear()
        {
            // Resets to the state ToString and WriteDictionary treat as empty; Version is left
            // unchanged.
            _timeOffsetMSec = 0;
            _bandwidth = null;
            _droppedFrames = null;
        }
    }
}
