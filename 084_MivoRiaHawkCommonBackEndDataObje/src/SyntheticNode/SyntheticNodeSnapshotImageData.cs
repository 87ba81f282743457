/*
 * Describes one snapshot image from a synthetic test: its index, its time offset in milliseconds,
 * its height and width, and, from version 2, the completed response byte count. The same field
 * order is serialized as a binary record ending in an end-of-record marker, and as a flat JSON
 * array led by the version. In both forms the version decides whether the byte count is present.
 * The class also renders HTML monitor rows, fills random values for tests, and compares instances
 * field by field. The attached ImageCaptureData is a runtime link only: it is left out of
 * serialization, copying, equality and Clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SyntheticNodeSnapshotImageData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeSnapshotImageData>, IJsonReaderWriter, IKey, IRandomize
    {
        /// <summary>
        /// Version 2 adds the completed response byte count to both the binary and the JSON forms.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string RandomizeVersionKey = "SyntheticNodeSnapshotImageData.Version";

        public const string RandomizeCompletedResponseBytesKey = "SyntheticNodeSnapshotImageData.CompletedResponseBytes";

        public const string RandomizeIndexKey = "SyntheticNodeSnapshotImageData.Index";

        public const string RandomizeTimeOffsetMSecKey = "SyntheticNodeSnapshotImageData.TimeOffsetMsec";

        public const string RandomizeHeightKey = "SyntheticNodeSnapshotImageData.Height";

        public const string RandomizeWidthKey = "SyntheticNodeSnapshotImageData.Width";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCompletedResponseBytes = new RandomizeParameter(
            RandomizeCompletedResponseBytesKey, 1000000L, 10000000L);

        private static readonly RandomizeParameter RandomizeIndex = new RandomizeParameter(
            RandomizeIndexKey, 1L, 50L);

        private static readonly RandomizeParameter RandomizeTimeOffsetMSec = new RandomizeParameter(
            RandomizeTimeOffsetMSecKey, 0L, 10000L);

        private static readonly RandomizeParameter RandomizeHeight = new RandomizeParameter(
            RandomizeHeightKey, 250L, 1000L);

        private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter(
            RandomizeWidthKey, 250L, 1000L);

        /// <summary>
        /// JSON array lengths: V1 holds version, index, offset, height and width, which is five
        /// values; V2 adds the byte count, which makes six.
        /// </summary>
        private const int JsonSizeV1 = 5;
        private const int JsonSizeV2 = 6;

        #region FIELDS

        private ushort _index;

        private ushort _height;

        private ushort _width;

        /// <summary>
        /// A value of 0 or less counts as not recorded: ToString omits it and the monitor row shows
        /// a blank cell.
        /// </summary>
        private int _completedResponseBytes;

        /// <summary>
        /// Stored in milliseconds. ToString shows it as seconds with three decimals.
        /// </summary>
        private int _timeOffsetMSec;

        /// <summary>
        /// Not a data member and never copied, compared, cleared or serialized.
        /// </summary>
        private ImageCaptureData _imageCaptureData;

        #endregion

        #region PROPERTIES

        [DataMember]
        public int CompletedResponseBytes
        {
            get
            {
                return _completedResponseBytes;
            }
            // Mirrors the value into the attached capture, if there is one. Attaching a capture
            // later does not push the current value to it.
            set
            {
                _completedResponseBytes = value;
                if (_imageCaptureData != null)
                    _imageCaptureData.CompletedResponseBytes = value;
            }
        }

        [DataMember]
        public ushort Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }


        [DataMember]
        public ushort Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        [DataMember]
        public ushort Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        [DataMember]
        public int TimeOffsetMSec
        {
            get
            {
                return _timeOffsetMSec;
            }
            set
            {
                _timeOffsetMSec = value;
            }
        }

        public ImageCaptureData ImageCapture
        {
            get
            {
                return _imageCaptureData;
            }
            set
            {
                _imageCaptureData = value;
            }
        }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// The expected JSON array length follows the current Version: version 1 gives 5 and any
        /// later version gives 6.
        /// </summary>
        public virtual int JsonSize { get { return Version > 1 ? JsonSizeV2 : JsonSizeV1; } }

        /// <summary>
        /// Snapshots are keyed by their index, boxed as an object.
        /// </summary>
        public object Key { get { return _index; } }

        #endregion

        #region CONSTRUCTORS

        public SyntheticNodeSnapshotImageData()
        {
        }

        public SyntheticNodeSnapshotImageData(ushort index, ushort height, ushort width,
                int timeOffsetMSec)
        {
            _index = index;
            _height = height;
            _width = width;
            _timeOffsetMSec = timeOffsetMSec;
        }

        /// <summary>
        /// Copies the five data fields but not ImageCapture, so a clone starts with no capture
        /// attached.
        /// </summary>
        public SyntheticNodeSnapshotImageData(SyntheticNodeSnapshotImageData copyFrom) : base(copyFrom)
        {
            _index = copyFrom._index;
            _height = copyFrom._height;
            _width = copyFrom._width;
            _timeOffsetMSec = copyFrom._timeOffsetMSec;
            _completedResponseBytes = copyFrom._completedResponseBytes;
        }

        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #region Methods overrides

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // Example: index 3, offset 1500, height 600 and width 800 give "idx=3, toff=1.500,
            // h=600, w=800". A byte count of 2048 then appends ", d=2048".
            result.AppendFormat(CultureInfo.InvariantCulture,
                                "idx={0}, toff={1:f3}, h={2}, w={3}", _index, _timeOffsetMSec/1000D,
                                                _height, _width);
            if (0 < _completedResponseBytes)
                result.AppendFormat(CultureInfo.InvariantCulture, ", d={0}", _completedResponseBytes);
            return result.ToString();
        }

        public object Clone()
        {
            return new SyntheticNodeSnapshotImageData(this);
        }

        #endregion

        #region Methods BinaryFile

        #region Methods IO

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The Version in effect after base.Write decides whether the byte count is written.
            // The field order here must match Read exactly.
            byte version = Version;
            writer.Write(_index);
            writer.Write(_timeOffsetMSec);
            writer.Write(_height);
            writer.Write(_width);
            if (version > 1)
            {
                writer.Write(_completedResponseBytes);
            }
            // Closes the record with a marker that Read checks through ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The Version in effect after base.Read decides whether a byte count follows the
            // width.
            byte version = Version;
            _index = reader.ReadUInt16();
            _timeOffsetMSec = reader.ReadInt32();
            _height = reader.ReadUInt16();
            _width = reader.ReadUInt16();
            if (version > 1)
            {
                _completedResponseBytes = reader.ReadInt32();
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region Methods Json

        /// <summary>
        /// Builds the array [version, index, offset, height, width] and adds the byte count for
        /// version 2. Example: version 2, index 1, offset 250, 600 by 800, 5000 bytes gives [2, 1,
        /// 250, 600, 800, 5000].
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var version = Version;
            List<JsonObject> output = new List<JsonObject>(JsonSize);
            output.Add(new JsonObject(version));
            output.Add(new JsonObject(_index));
            output.Add(new JsonObject(_timeOffsetMSec));
            output.Add(new JsonObject(_height));
            output.Add(new JsonObject(_width));
            if (version > 1)
            {
                output.Add(new JsonObject(_completedResponseBytes));
            }
            writer = new JsonObject(output);
        }

        public void Read(JsonObject reader)
        {
            // The version must be read before the full expected length is known. So the array is
            // first checked against the V1 length, and then against JsonSize once Version is set.
            reader.ValidateArray(JsonSizeV1);
            var readerArray = reader.ArrayObject;
            var idx = 0;
            Version = (byte)readerArray[idx++].IntegerObject;
            reader.ValidateArray(JsonSize);
            var version = Version;
            // Reset first, so version 1 input leaves the byte count at 0 instead of an earlier
            // value.
            _completedResponseBytes = 0;
            _index = (ushort)readerArray[idx++].IntegerObject;
            _timeOffsetMSec = (int)readerArray[idx++].IntegerObject;
            _height = (ushort)readerArray[idx++].IntegerObject;
            _width = (ushort)readerArray[idx++].IntegerObject;
            if (version > 1)
            {
                _completedResponseBytes = (int)readerArray[idx++].IntegerObject;
            }
        }

        #endregion

        #endregion

        #region Methods Monitor Content

        /// <summary>
        /// Opens the table and writes one header cell for each column that GetMonitorContent fills.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Table()
                .Tr()
                    .Th("Index")
                    .Th("Time-Offset (msec)")
                    .Th("Height")
                    .Th("Width")
                    .Th("Completed-Response-Bytes")
                .TrEnd();
            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Tr()
                .Td(_index, "right")
                .Td(_timeOffsetMSec, "right")
                .Td(_height, "right")
                .Td(_width, "right")
                .Td(0 < _completedResponseBytes ? _completedResponseBytes.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .TrEnd();
            return html.ToString();
        }

        #endregion

        #region IEquatable<SyntheticNodeSnapshotImageData> Members
        public bool Equals(SyntheticNodeSnapshotImageData other)
        {
            // Compares the base data and the five data fields. ImageCapture plays no part in
            // equality.
            var result = base.Equals(other) &&
                         _index.Equals(other._index) &&
                         _timeOffsetMSec.Equals(other._timeOffsetMSec) &&
                         _height.Equals(other._height) &&
                         _width.Equals(other._width) &&
                         _completedResponseBytes.Equals(other._completedResponseBytes);
            return result;
        }
        #endregion

        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is randomized first, because it decides whether a byte count is
            // generated. Version 1 keeps the count at 0.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _index = RandomizeUtility.RandomUShort(parameters, RandomizeIndex);
            _timeOffsetMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOffsetMSec);
            _height = RandomizeUtility.RandomUShort(parameters, RandomizeHeight);
            _width = RandomizeUtility.RandomUShort(parameters, RandomizeWidth);
            var version = Version;
            _completedResponseBytes = 0;
            if (version > 1)
            {
                _completedResponseBytes = RandomizeUtility.RandomInt(parameters, RandomizeCompletedResponseBytes);
            }
        }

        public void Clear()
        {
            // Resets the five data fields only. Version and ImageCapture keep their current
            // values.
            _index = 0;
            _timeOffsetMSec = 0;
            _height = 0;
            _width = 0;
            _completedResponseBytes = 0;
        }

        #endregion
    }
}
