/*
 * Holds one streaming progress sample: a time offset in milliseconds, plus an optional bandwidth
 * and an optional dropped-frame count. It can be copied, compared, rendered as text or HTML
 * monitor rows, and filled with random values. It is persisted in three forms: a binary record
 * that follows the base class's fields, a positional JSON array, and a keyed JSON dictionary.
 * Reading from JSON goes through Read, which picks the array or dictionary reader from the shape
 * of the input. Clear resets only this class's three fields and leaves Version and base state
 * alone; Randomize and ReadDictionary call it first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.J4N.Interfaces;
using MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class StreamingDataProgressDetails : BaseVersionedData, ICloneable, IEquatable<StreamingDataProgressDetails>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and version key so
        /// the shared helper can build the version-specific parameter set.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "StreamingDataProgressDetails.Version";
        public const string RandomizeTimeOffsetMSecKey = "StreamingDataProgressDetails.ErrorMessage";
        public const string RandomizeBandwidthKey = "StreamingDataProgressDetails.Bandwidth";
        public const string RandomizeDroppedFramesKey = "StreamingDataProgressDetails.DroppedFrames";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The key string here names an error message even though the parameter drives the time
        /// offset; both the constant and this field are used as they stand.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimeOffsetMSec = new RandomizeParameter(RandomizeTimeOffsetMSecKey, 1000, 15000);
        private static readonly RandomizeParameter RandomizeBandwidth = new RandomizeParameter(RandomizeBandwidthKey, 100, 10000);
        private static readonly RandomizeParameter RandomizeDroppedFrames = new RandomizeParameter(RandomizeDroppedFramesKey, 0, 0, 0, 0, 1, 2, 3, 4, 5);

        private int _timeOffsetMSec;
        private Int32? _bandwidth;
        private Single? _droppedFrames;

        [DataMember]
        public int TimeOffsetMSec { get { return _timeOffsetMSec; } set { _timeOffsetMSec = value; } }
        [DataMember]
        public Int32? Bandwidth { get { return _bandwidth; } set { _bandwidth = value; } }
        [DataMember]
        public Single? DroppedFrames { get { return _droppedFrames; } set { _droppedFrames = value; } }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public StreamingDataProgressDetails() { }
        /// <summary>
        /// Copies base state first, then this class's three fields; Clone relies on this
        /// constructor.
        /// </summary>
        public StreamingDataProgressDetails(StreamingDataProgressDetails copyFrom)
            : base(copyFrom)
        {
            _timeOffsetMSec = copyFrom._timeOffsetMSec;
            _bandwidth = copyFrom._bandwidth;
            _droppedFrames = copyFrom._droppedFrames;
        }

        /// <summary>
        /// Writes only a non-zero time and the nullable fields that have values, separated by ", ".
        /// For example, time 1500 with no bandwidth and 2 dropped frames gives "time=1500,
        /// droppedFrames=2", and an all-default object gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder results = new StringBuilder();
            if (_timeOffsetMSec != 0)
            {
                results.AppendFormat(CultureInfo.InvariantCulture, "time={0}", _timeOffsetMSec);
            }
            if (_bandwidth.HasValue)
            {
                if (0 < results.Length) results.Append(", ");
                results.AppendFormat(CultureInfo.InvariantCulture, "bandwidth={0}", _bandwidth.Value);
            }
            if (_droppedFrames.HasValue)
            {
                if (0 < results.Length) results.Append(", ");
                results.AppendFormat(CultureInfo.InvariantCulture, "droppedFrames={0}", _droppedFrames.Value);
            }
            return results.ToString();
        }

        public Object Clone()
        {
            return new StreamingDataProgressDetails(this);
        }

        /// <summary>
        /// The field order here is the binary format; Read must consume the same sequence, and the
        /// end-of-record marker closes it.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_timeOffsetMSec);
            BinaryFileUtility.WriteNullable(writer, _bandwidth);
            BinaryFileUtility.WriteNullable(writer, _droppedFrames);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            _timeOffsetMSec = reader.ReadInt32();
            BinaryFileUtility.ReadNullable(reader, out _bandwidth);
            BinaryFileUtility.ReadNullable(reader, out _droppedFrames);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        private const int JsonSizeV1 = 4;

        internal const string JsonKeyProgressDetails = "progressDetails";

        public virtual int JsonSize { get { return 4; } }

        /// <summary>
        /// Produces a four-element array of [Version, time, bandwidth or null, droppedFrames or
        /// null]. ReadArray reads the same positions back.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var infoArray = new List<JsonObject>(JsonSize);

            infoArray.Add(new JsonObject(Version));
            infoArray.Add(new JsonObject(_timeOffsetMSec));
            infoArray.Add(_bandwidth.HasValue ? new JsonObject(_bandwidth.Value) : JsonObject.Null);
            infoArray.Add(_droppedFrames.HasValue ? new JsonObject(_droppedFrames.Value) : JsonObject.Null);

            writer = new JsonObject(infoArray);
        }

        /// <summary>
        /// A JSON dictionary goes to ReadDictionary; any other value is treated as the positional
        /// array form.
        /// </summary>
        public void Read(JsonObject reader)
        {
            if (!reader.IsDictionary)
                ReadArray(reader);
            else
                ReadDictionary(reader);
        }

        public void ReadArray(JsonObject reader)
        {
            // The array must first satisfy the version 1 size so Version can be read; it is then
            // checked again against JsonSize before the remaining positions are read.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsonList = reader.ArrayObject;
            int index = 0;

            Version = (byte)jsonList[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            _timeOffsetMSec = (int)jsonList[index++].IntegerObject;
            JsonObject tempObject = jsonList[index++];
            // Any non-integer entry, including JSON null, leaves bandwidth null.
            _bandwidth = tempObject.IsInteger ? (int)tempObject.IntegerObject : (Int32?)null;
            tempObject = jsonList[index++];
            // Only a float entry sets dropped frames; any other entry leaves the value null.
            _droppedFrames = tempObject.IsFloat ? (float)tempObject.FloatObject : (Single?)null;
        }

        private const string JsonSubKeyTimeOffset = "time";
        private const string JsonSubKeyBandwidth = "bandwidth";
        private const string JsonSubKeyDroppedFrames = "droppedFrames";

        /// <summary>
        /// Keys are written only for a non-zero time and for nullable fields that have values.
        /// Version is not written here, so ReadDictionary returns omitted fields as 0 or null.
        /// </summary>
        public void WriteDictionary(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>(9);
            writer = new JsonObject(dict);

            if (_timeOffsetMSec != 0)
                dict[JsonSubKeyTimeOffset] = new JsonObject(_timeOffsetMSec);
            if (_bandwidth.HasValue)
                dict[JsonSubKeyBandwidth] = new JsonObject(_bandwidth.Value);
            if(_droppedFrames.HasValue)
                dict[JsonSubKeyDroppedFrames] = new JsonObject(_droppedFrames.Value);
        }

        public void ReadDictionary(JsonObject reader)
        {
            // Clearing first means a missing key, or one with the wrong JSON type, leaves its
            // field at 0 or null instead of keeping an older value.
            Clear();
            reader.ValidateDictionary();

            JsonObject jsonInput;
            IDictionary<string, JsonObject> dict = reader.DictionaryObject;
            if (dict.TryGetValue(JsonSubKeyTimeOffset, out jsonInput) && jsonInput.IsInteger)
                _timeOffsetMSec = (int)jsonInput.IntegerObject;
            if (dict.TryGetValue(JsonSubKeyBandwidth, out jsonInput) && jsonInput.IsInteger)
                _bandwidth = (Int32)jsonInput.IntegerObject;
            if (dict.TryGetValue(JsonSubKeyDroppedFrames, out jsonInput) && jsonInput.IsFloat)
                _droppedFrames = (Single)jsonInput.FloatObject;
        }

        /// <summary>
        /// Emits a table opening and one header row whose three columns line up with the cells
        /// GetMonitorContent writes.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Table().Tr()
                .Th("Time<br/>Offset (msec)")
                .Th("Bandwidth (kbps)")
                .Th("Dropped<br/>Frames")
                .TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Cells are right-aligned, and a missing nullable value renders as a non-breaking
            // space so the column stays in place.
            writer.Tr()
                .Td(_timeOffsetMSec, "right")
                .Td(_bandwidth.HasValue ? _bandwidth.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_droppedFrames.HasValue ? _droppedFrames.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .TrEnd();

            return writer.ToString();
        }

        public bool Equals(StreamingDataProgressDetails other)
        {
            // Nullable fields are compared by GetValueOrDefault, so a null bandwidth equals a
            // bandwidth of 0, and null dropped frames equals 0.0.
            return base.Equals(other)
                && _timeOffsetMSec.Equals(other._timeOffsetMSec)
                && _bandwidth.GetValueOrDefault().Equals(other._bandwidth.GetValueOrDefault())
                && _droppedFrames.GetValueOrDefault().Equals(other._droppedFrames.GetValueOrDefault());
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            // Each value is drawn through RandomizeUtility, with the default parameters above used
            // for any key the caller's dictionary does not supply.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _timeOffsetMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOffsetMSec);
            _bandwidth = RandomizeUtility.RandomInt(parameters, RandomizeBandwidth);
            // A drawn bandwidth of 0 is stored as null, so randomized data never carries an
            // explicit zero.
            if (0 == _bandwidth.GetValueOrDefault()) _bandwidth = null;
            _droppedFrames = RandomizeUtility.RandomFloat(parameters, RandomizeDroppedFrames);
            // The same rule applies to dropped frames: a drawn 0 becomes null, so only non-zero
            // counts remain set.
            if (0.0f == _droppedFrames.GetValueOrDefault()) _droppedFrames = null;
        }

        /// <summary>
        /// Version and base-class state are left unchanged here.
        /// </summary>
        public void Clear()
        {
            _timeOffsetMSec = 0;
            _bandwidth = null;
            _droppedFrames = null;
        }
    }
}
