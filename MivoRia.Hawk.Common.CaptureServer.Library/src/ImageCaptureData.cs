/*
 * Holds one captured image's bytes and its metadata (sub id, time offset, size, format, completed
 * byte count) and moves them through three forms: protobuf members, a versioned binary record and
 * a compact JSON object that leaves out the format and the image bytes. The binary Write and the
 * Read methods must keep the same field order, and a Version above 1 adds the completed byte count
 * to the record. Full Read and ReadLightThruEOR both start with ReadLight; the second skips the
 * image bytes instead of loading them. The readers set a flag that makes Equals ignore version,
 * format and image whenever either side came from JSON. Randomize fills every field from parameter
 * ranges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    [ProtoContract]
    public class ImageCaptureData : BaseVersionedData, IBinaryReaderWriter, ICloneable, IComparable<ImageCaptureData>, IEquatable<ImageCaptureData>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// NOTE: BE SURE TO UPDATE "CurrentVersion" WHEN YOU UPDATE THIS CONSTANT.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        /// <summary>
        /// Keys under which a caller's dictionary can supply parameters to Randomize; each static
        /// RandomizeParameter below is built with the matching key.
        /// </summary>
        public const string RandomizeVersionKey = "ImageCaptureData.Version";
        public const string RandomizeCompletedResponseBytesKey = "ImageCaptureData.CompletedResponseBytes";
        public const string RandomizeFormatTypeKey = "ImageCaptureData.FormatType";
        public const string RandomizeHeightKey = "ImageCaptureData.Height";
        public const string RandomizeImageDataKey = "ImageCaptureData.ImageData";
        public const string RandomizeSubIdKey = "ImageCaptureData.SubId";
        public const string RandomizeTimeOffsetMSecKey = "ImageCaptureData.TimeOffsetMSec";
        public const string RandomizeWidthKey = "ImageCaptureData.Width";
        /// <summary>
        /// Read(JsonObject) looks up the same constants, so renaming one breaks reading JSON
        /// already written with the old letter.
        /// </summary>
        private const string JsonKeyCompletedResponseBytes = "b";
        private const string JsonKeyHeight = "h";
        private const string JsonKeySubId = "n";
        private const string JsonKeyTimeOffsetMSec = "t";
        private const string JsonKeyWidth = "w";
        /// <summary>
        /// Number of keys when all five JSON values are present; Read(JsonObject) also accepts one
        /// fewer.
        /// </summary>
        private const int JsonSizeV1 = 5;
        /// <summary>
        /// Bounds for random values, such as 100 and 1000 for Height and Width; FormatType and
        /// Version are given a list with a single choice.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCompletedResponseBytes = new RandomizeParameter(RandomizeCompletedResponseBytesKey, 1000000, 10000000);
        private static readonly RandomizeParameter RandomizeFormatType = new RandomizeParameter(RandomizeFormatTypeKey, new long[] { 0 });
        private static readonly RandomizeParameter RandomizeImageData = new EnglishStringRandomizeParameter(RandomizeImageDataKey, RandomizeStringCase.InvariantCulture, 1024, 4096);
        private static readonly RandomizeParameter RandomizeHeight = new RandomizeParameter(RandomizeHeightKey, 100, 1000);
        private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter(RandomizeWidthKey, 100, 1000);
        private static readonly RandomizeParameter RandomizeSubId = new RandomizeParameter(RandomizeSubIdKey, 0, 100);
        private static readonly RandomizeParameter RandomizeTimeOffsetMSec = new RandomizeParameter(RandomizeTimeOffsetMSecKey, 0, 10000);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private CaptureServerUtility.ImageFormatType _formatType;
        private byte[] _imageData;
        private ushort _height;
        private ushort _width;
        private ushort _subId;
        private int _completedResponseBytes;
        private int _timeOffsetMSec;
        /// <summary>
        /// True after ReadLight, false after the JSON Read; constructors and Randomize leave it at
        /// its default of false, so Equals treats such objects as JSON-sourced.
        /// </summary>
        private bool _isBinaryData;
        /// <summary>
        /// Set only through the internal setter; it is not a protobuf member and is not copied,
        /// cleared or serialized by this class.
        /// </summary>
        private CaptureFileData _captureFileData;

        /// <remarks>
        /// If CompletedResponseBytes == 0 then the image has not completed loading.
        /// If CompletedResponseBytes > 0 then the image has completed loading.
        /// </remarks>
        [ProtoMember(1)]
        public int CompletedResponseBytes
        {
            get { return _completedResponseBytes; }
            set { _completedResponseBytes = value; }
        }

        [ProtoMember(2)]
        public CaptureServerUtility.ImageFormatType FormatType
        {
            get { return _formatType; }
            set { _formatType = value; }
        }

        [ProtoMember(3)]
        public byte[] ImageData
        {
            get { return _imageData; }
            set { _imageData = value; }
        }

        /// <summary>
        /// Gives 0 when ImageData is null, so ToString never needs a null check.
        /// </summary>
        public int ImageDataLength
        {
            get
            {
                return _imageData == null ? 0 : _imageData.Length;
            }
        }

        [ProtoMember(4)]
        public ushort Height
        {
            get { return _height; }
            set { _height = value; }
        }

        [ProtoMember(5)]
        public ushort SubId
        {
            get { return _subId; }
            set { _subId = value; }
        }

        [ProtoMember(6)]
        public int TimeOffsetMSec
        {
            get { return _timeOffsetMSec; }
            set { _timeOffsetMSec = value; }
        }

        [ProtoMember(7)]
        public ushort Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public CaptureFileData CaptureFileDataObject
        {
            get { return _captureFileData; }
            internal set { _captureFileData = value; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public ImageCaptureData()
        {
        }

        /// <summary>
        /// Copies the array reference, so the clone and the source share one image buffer;
        /// _isBinaryData and the capture file object are not copied.
        /// </summary>
        public ImageCaptureData(ImageCaptureData copyFrom)
            : base(copyFrom)
        {
            _completedResponseBytes = copyFrom._completedResponseBytes;
            _formatType = copyFrom._formatType;
            _subId = copyFrom._subId;
            _height = copyFrom._height;
            _imageData = copyFrom._imageData;
            _width = copyFrom._width;
            _timeOffsetMSec = copyFrom._timeOffsetMSec;
        }

        /// <summary>
        /// Passes this class's current version and version key to the shared helper.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Orders by SubId alone, so two captures with the same SubId compare as 0 even if other
        /// fields differ; a null argument throws.
        /// </summary>
        public int CompareTo(ImageCaptureData other)
        {
            return _subId.CompareTo(other._subId);
        }

        public object Clone()
        {
            return new ImageCaptureData(this);
        }

        public override string ToString()
        {
            var b = new StringBuilder();
            // The offset is shown in seconds, e.g. 1500 ms prints as "toff=1.500", and "bytes" is
            // the image length, not CompletedResponseBytes.
            b.AppendFormat(CultureInfo.InvariantCulture, "sub_id={0}, toff={1:f3}, h={2}, w={3}, bytes={4}, fmt={5}", _subId, _timeOffsetMSec / 1000.0, _height, _width, ImageDataLength, _formatType);
            // The "d=" part appears only once loading has completed.
            if (0 < _completedResponseBytes)
            {
                b.AppendFormat(CultureInfo.InvariantCulture, ", d={0}", _completedResponseBytes);
            }
            return b.ToString();
        }

        /// <summary>
        /// Layout after the base fields: sub id, time offset, format as one byte, height, width,
        /// the completed count only when Version &gt; 1, then the image; ReadLight reads in this
        /// order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_subId);
            writer.Write(_timeOffsetMSec);
            writer.Write((byte)_formatType);
            writer.Write(_height);
            writer.Write(_width);
            // Uses the stored Version, not CurrentVersion, so an object holding version 1 still
            // writes the shorter version 1 layout.
            var version = Version;
            if (version > 1)
            {
                writer.Write(_completedResponseBytes);
            }
            writer.WriteVarBinary4(_imageData);
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Format and image bytes are not written, which is why Equals skips them for JSON-sourced
        /// objects.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var d = new Dictionary<string, JsonObject>(11);
            d.Add(JsonKeySubId, new JsonObject(_subId));
            d.Add(JsonKeyTimeOffsetMSec, new JsonObject(_timeOffsetMSec));
            d.Add(JsonKeyHeight, new JsonObject(_height));
            d.Add(JsonKeyWidth, new JsonObject(_width));
            if (0 < _completedResponseBytes)
            {
                d.Add(JsonKeyCompletedResponseBytes, new JsonObject(_completedResponseBytes));
            }
            writer = new JsonObject(d);
        }

        /// <summary>
        /// Stops just before the image bytes, leaving the stream there for the caller to read or
        /// skip them.
        /// </summary>
        private void ReadLight(BinaryReader reader)
        {
            base.Read(reader);
            _isBinaryData = true;
            _subId = reader.ReadUInt16();
            _timeOffsetMSec = reader.ReadInt32();
            _formatType = (CaptureServerUtility.ImageFormatType)reader.ReadByte();
            _height = reader.ReadUInt16();
            _width = reader.ReadUInt16();
            var version = Version;
            // Reset first so a version 1 record does not keep a count left from an earlier read.
            _completedResponseBytes = 0;
            if (version > 1)
            {
                _completedResponseBytes = reader.ReadInt32();
            }
        }

        public override void Read(BinaryReader reader)
        {
            ReadLight(reader);
            reader.ReadVarBinary4(ref _imageData, true);
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Reads the Int32 length ahead of the image and seeks past that many bytes, so _imageData
        /// keeps its previous value; the base stream must support seeking.
        /// </summary>
        public void ReadLightThruEOR(BinaryReader reader)
        {
            ReadLight(reader);
            var length = reader.ReadInt32();
            var stream = reader.BaseStream;
            stream.Seek(length, SeekOrigin.Current);
            reader.ReadEndOfRecord();
        }

        public void Read(JsonObject reader)
        {
            // Clearing first makes any missing key fall back to a default, and sets Version to
            // CurrentVersion and the format to Jpeg.
            Clear();
            _isBinaryData = false;
            var d = reader.DictionaryObject;
            // The JSON holds four or five keys, because Write(JsonObject) omits "b" when
            // CompletedResponseBytes is 0.
            JsonObject.ValidateDictionary(d, JsonSizeV1 - 1, JsonSizeV1);
            // Keys beyond the five known ones are not read here.
            JsonObject value;
            if (d.TryGetValue(JsonKeySubId, out value))
            {
                _subId = (ushort)value.IntegerObject;
            }
            if (d.TryGetValue(JsonKeyTimeOffsetMSec, out value))
            {
                _timeOffsetMSec = (int)value.IntegerObject;
            }
            if (d.TryGetValue(JsonKeyHeight, out value))
            {
                _height = (ushort)value.IntegerObject;
            }
            if (d.TryGetValue(JsonKeyWidth, out value))
            {
                _width = (ushort)value.IntegerObject;
            }
            if (d.TryGetValue(JsonKeyCompletedResponseBytes, out value))
            {
                _completedResponseBytes = (int)value.IntegerObject;
            }
        }

        /// <summary>
        /// A null argument throws; if either object came from JSON, version, format and image are
        /// not compared, e.g. a binary-read object equals its JSON round trip when sub id, offset,
        /// size and count match.
        /// </summary>
        public bool Equals(ImageCaptureData other)
        {
            // one is read from JSON, so disregard comparison for Version, format and image
            var fromJson = !_isBinaryData || !other._isBinaryData;
            if (!fromJson && !base.Equals(other))
            {
                return false;
            }
            if (!_subId.Equals(other._subId) || !_timeOffsetMSec.Equals(other._timeOffsetMSec))
            {
                return false;
            }
            if (!fromJson && !_formatType.Equals(other._formatType))
            {
                return false;
            }
            if (!_height.Equals(other._height) || !_width.Equals(other._width) || !_completedResponseBytes.Equals(other._completedResponseBytes))
            {
                return false;
            }
            // Compares image contents, not references, through their hex text; when both arrays
            // are null the step is skipped and the result is true.
            if (!fromJson && (_imageData != null || other._imageData != null))
            {
                return string.Equals(StringUtility.ConvertByteArrayToHexString(_imageData), StringUtility.ConvertByteArrayToHexString(other._imageData));
            }
            return true;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is chosen first because it decides below whether a completed count is
            // generated.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _subId = RandomizeUtility.RandomUShort(parameters, RandomizeSubId);
            _formatType = (CaptureServerUtility.ImageFormatType)RandomizeUtility.RandomByte(parameters, RandomizeFormatType);
            _height = RandomizeUtility.RandomUShort(parameters, RandomizeHeight);
            _width = RandomizeUtility.RandomUShort(parameters, RandomizeWidth);
            _timeOffsetMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOffsetMSec);
            var s = RandomizeUtility.RandomString(parameters, RandomizeImageData);
            // The image bytes are the UTF-8 encoding of a random English string.
            _imageData = s == null ? null : Encoding.UTF8.GetBytes(s);
            var version = Version;
            // Kept at 0 for version 1, matching the binary layout that has no field for it.
            _completedResponseBytes = 0;
            if (version > 1)
            {
                _completedResponseBytes = RandomizeUtility.RandomInt(parameters, RandomizeCompletedResponseBytes);
            }
        }

        /// <summary>
        /// Does not touch _isBinaryData or the capture file object.
        /// </summary>
        public void Clear()
        {
            Version = CurrentVersion;
            _completedResponseBytes = 0;
            _subId = 0;
            _timeOffsetMSec = 0;
            _formatType = CaptureServerUtility.ImageFormatType.Jpeg;
            _height = 0;
            _width = 0;
            _imageData = null;
        }
    }
}
