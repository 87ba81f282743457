/*
 * Holds one captured image record (sub id, time offset, format, height, width, an optional
 * completed-response count and the image bytes) and moves it between a versioned binary record, a
 * compact JSON object, protobuf members and randomized test values. The binary Write and ReadLight
 * keep the same field order, and the Version in effect after the base part is written or read
 * decides whether the completed-response count is present. JSON carries only the numeric metadata,
 * never the format or the image bytes. Reading JSON marks the object as non-binary, which makes
 * Equals skip the parts JSON cannot carry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using ProtoBuf;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    [ProtoContract]
    public class ImageCaptureData : BaseVersionedData, ICloneable, IComparable<ImageCaptureData>, IEquatable<ImageCaptureData>, IJsonReaderWriter, IRandomize
    {
        #region Constructors
        public ImageCaptureData()
        {
        }

        /// <summary>
        /// The clone gets the same byte array reference as the source, so changing bytes inside
        /// ImageData on one is seen by the other. The binary/JSON origin flag and the
        /// CaptureFileData link are not copied.
        /// </summary>
        public ImageCaptureData(ImageCaptureData copyFrom) : base(copyFrom)
        {
            _completedResponseBytes = copyFrom._completedResponseBytes;
            _formatType = copyFrom._formatType;
            _subId = copyFrom._subId;
            _height = copyFrom._height;
            _imageData = copyFrom._imageData;
            _width = copyFrom._width;
            _timeOffsetMSec = copyFrom._timeOffsetMSec;
        }
        #endregion // Constructors

        #region Fields
        /// <summary>
        /// Version 2 adds the completed-response count to the binary record; version 1 records omit
        /// it.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string RandomizeVersionKey = "ImageCaptureData.Version";
        public const string RandomizeCompletedResponseBytesKey = "ImageCaptureData.CompletedResponseBytes";
        public const string RandomizeFormatTypeKey = "ImageCaptureData.FormatType";
        public const string RandomizeHeightKey = "ImageCaptureData.Height";
        public const string RandomizeImageDataKey = "ImageCaptureData.ImageData";
        public const string RandomizeSubIdKey = "ImageCaptureData.SubId";
        public const string RandomizeTimeOffsetMSecKey = "ImageCaptureData.TimeOffsetMSec";
        public const string RandomizeWidthKey = "ImageCaptureData.Width";

        /// <summary>
        /// The short keys keep each JSON record small; Read looks them up by these exact strings.
        /// </summary>
        private const string JsonKeyCompletedResponseBytes = "b";
        private const string JsonKeyHeight = "h";
        private const string JsonKeySubId = "n";
        private const string JsonKeyTimeOffsetMSec = "t";
        private const string JsonKeyWidth = "w";

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, 2L);

        private static readonly RandomizeParameter RandomizeCompletedResponseBytes =
            new RandomizeParameter(RandomizeCompletedResponseBytesKey, 1000000L, 10000000L);

        private static readonly RandomizeParameter RandomizeFormatType =
            new RandomizeParameter(RandomizeFormatTypeKey, 0L);

        private static readonly RandomizeParameter RandomizeImageData =
            new EnglishStringRandomizeParameter(RandomizeImageDataKey, RandomizeStringCase.Random, 1024, 4096);

        private static readonly RandomizeParameter RandomizeHeight =
            new RandomizeParameter(RandomizeHeightKey, 100L, 1000L);

        private static readonly RandomizeParameter RandomizeWidth =
            new RandomizeParameter(RandomizeWidthKey, 100L, 1000L);

        private static readonly RandomizeParameter RandomizeSubId =
            new RandomizeParameter(RandomizeSubIdKey, 0L, 100L);

        private static readonly RandomizeParameter RandomizeTimeOffsetMSec =
            new RandomizeParameter(RandomizeTimeOffsetMSecKey, 0L, 10000L);

        /// <summary>
        /// Counts the four keys Write always emits plus the optional completed-response key, so
        /// Read accepts four or five entries.
        /// </summary>
        private const int JsonSizeV1 = 5;

        private CaptureServerUtility.ImageFormatType _formatType;
        private byte[] _imageData;
        private ushort _height;
        private ushort _width;
        private ushort _subId;
        private int _completedResponseBytes;
        private int _timeOffsetMSec;
        /// <summary>
        /// Set to true by ReadLight and to false by the JSON Read; Equals compares the full state
        /// only when both sides are true.
        /// </summary>
        private bool _isBinaryData;
        private CaptureFileData _captureFileData;
        #endregion // Fields

        #region Properties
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
        /// Returns 0 when no image bytes are set, so ToString can print a length even for an empty
        /// record.
        /// </summary>
        public int ImageDataLength
        {
            get { return _imageData?.Length ?? 0; }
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
        #endregion // Properties

        #region Public Static Methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Orders records by sub id alone, so records with equal sub ids compare as equal here even
        /// when other fields differ.
        /// </summary>
        public int CompareTo(ImageCaptureData other)
        {
            return _subId.CompareTo(other._subId);
        }
        #endregion // Public Static Methods

        #region ICloneable Implementation
        public object Clone()
        {
            return new ImageCaptureData(this);
        }
        #endregion // ICloneable Implementation

        #region Public Methods
        /// <summary>
        /// Prints the time offset in seconds with three decimals, e.g. 1500 ms shows as toff=1.500.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(
                CultureInfo.InvariantCulture,
                "sub_id={0}, toff={1:f3}, h={2}, w={3}, bytes={4}, fmt={5}",
                _subId,
                _timeOffsetMSec/1000.0,
                _height,
                _width,
                ImageDataLength,
                _formatType);
            // The count is printed only when positive, matching the JSON rule that omits it at
            // zero.
            if (0 < _completedResponseBytes)
                builder.AppendFormat(
                    CultureInfo.InvariantCulture, ", d={0}", _completedResponseBytes);
            return builder.ToString();
        }

        /// <summary>
        /// The field order and widths here must match ReadLight exactly: after the base part come 2
        /// bytes sub id, 4 offset, 1 format, 2 height, 2 width, then 4 more for version 2 or later,
        /// i.e. 11 or 15 bytes before the image.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_subId);
            writer.Write(_timeOffsetMSec);
            writer.Write((byte) _formatType);
            writer.Write(_height);
            writer.Write(_width);
            // Version must already be set correctly before writing, since a version 1 record
            // written here cannot hold the completed-response count.
            byte version = Version;
            if (1 < version)
            {
                writer.Write(_completedResponseBytes);
            }
            // The image bytes go out with a 4-byte length prefix, which ReadLightThruEOR relies on
            // when it skips the payload.
            BinaryFileUtility.WriteVarBinary4(writer, _imageData);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public void Write(out JsonObject writer)
        {
            // The capacity is only a presize for the four or five keys added below.
            Dictionary<string, JsonObject> populateDictionary =
                new Dictionary<string, JsonObject>(JsonSizeV1 + 6);
            populateDictionary.Add(JsonKeySubId, new JsonObject(_subId));
            populateDictionary.Add(JsonKeyTimeOffsetMSec, new JsonObject(_timeOffsetMSec));
            populateDictionary.Add(JsonKeyHeight, new JsonObject(_height));
            populateDictionary.Add(JsonKeyWidth, new JsonObject(_width));
            // A zero count is left out, and Read then keeps the zero set by Clear, so round trips
            // keep the value.
            if (0 < _completedResponseBytes)
                populateDictionary.Add(JsonKeyCompletedResponseBytes, new JsonObject(_completedResponseBytes));
            writer = new JsonObject(populateDictionary);
        }

        /// <summary>
        /// Reads everything up to the image payload, so both full and skipping reads share one
        /// header layout.
        /// </summary>
        private void ReadLight(BinaryReader reader)
        {
            base.Read(reader);
            _isBinaryData = true;
            _subId = reader.ReadUInt16();
            _timeOffsetMSec = reader.ReadInt32();
            _formatType = (CaptureServerUtility.ImageFormatType) reader.ReadByte();
            _height = reader.ReadUInt16();
            _width = reader.ReadUInt16();
            byte version = Version;
            // Reset before the version check so a version 1 record does not keep a count from an
            // earlier read into this object.
            _completedResponseBytes = 0;
            if (1 < version)
            {
                _completedResponseBytes = reader.ReadInt32();
            }
        }

        public override void Read(BinaryReader reader)
        {
            ReadLight(reader);
            BinaryFileUtility.ReadVarBinary4(reader, ref _imageData, true);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Reads the header, then seeks past the length-prefixed image bytes to the end-of-record
        /// marker. The stream must support seeking, and ImageData keeps whatever value it held
        /// before.
        /// </summary>
        public void ReadLightThruEOR(BinaryReader reader)
        {
            ReadLight(reader);
            int varDataLength = reader.ReadInt32();
            Stream stream = reader.BaseStream;
            stream.Seek(varDataLength, SeekOrigin.Current);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Read(JsonObject reader)
        {
            // Clearing first means any key absent from the dictionary keeps its default, and the
            // format is reset to Jpeg with no image bytes, since JSON carries neither.
            Clear();
            _isBinaryData = false;
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            JsonObject.ValidateDictionary(dictionary, JsonSizeV1 - 1, JsonSizeV1);
            JsonObject element;
            if (dictionary.TryGetValue(JsonKeySubId, out element))
                _subId = (ushort) element.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyTimeOffsetMSec, out element))
                _timeOffsetMSec = (int) element.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyHeight, out element))
                _height = (ushort) element.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyWidth, out element))
                _width = (ushort) element.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyCompletedResponseBytes, out element))
                _completedResponseBytes = (int) element.IntegerObject;
        }

        public bool Equals(ImageCaptureData other)
        {
            // When either side came from JSON or was built in memory, only the fields JSON carries
            // are compared. For example, a JSON-read record equals a binary-read one with the same
            // sub id, offset, size and count even if their image bytes differ.
            bool isStreamingEquality = !_isBinaryData || !other._isBinaryData;
            // The image bytes are compared through their hex strings, so two arrays with the same
            // content are equal even when they are distinct objects.
            bool eq = (isStreamingEquality || base.Equals(other)) &&
                      _subId.Equals(other._subId) &&
                      _timeOffsetMSec.Equals(other._timeOffsetMSec) &&
                      (isStreamingEquality || _formatType.Equals(other._formatType)) &&
                      _height.Equals(other._height) &&
                      _width.Equals(other._width) &&
                      _completedResponseBytes.Equals(other._completedResponseBytes) &&
                      (isStreamingEquality ||
                       (_imageData == null && other._imageData == null) ||
                       String.Equals(StringUtility.ConvertByteArrayToHexString(_imageData),
                                     StringUtility.ConvertByteArrayToHexString(other._imageData)));
            return eq;
        }

        /// <summary>
        /// Version is drawn first because it decides below whether a completed-response count is
        /// drawn or left at zero.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            _subId = parameters.RandomUShort(RandomizeSubId);
            _formatType = (CaptureServerUtility.ImageFormatType) parameters.RandomByte(RandomizeFormatType);
            _height = parameters.RandomUShort(RandomizeHeight);
            _width = parameters.RandomUShort(RandomizeWidth);
            _timeOffsetMSec = parameters.RandomInt(RandomizeTimeOffsetMSec);
            string data = parameters.RandomString(RandomizeImageData);
            // Random English text is stored as its UTF-8 bytes; a null string leaves no image
            // data.
            _imageData = data != null ? Encoding.UTF8.GetBytes(data) : null;
            byte version = Version;
            _completedResponseBytes = 0;
            if (1 < version)
            {
                _completedResponseBytes = parameters.RandomInt(RandomizeCompletedResponseBytes);
            }
        }

        /// <summary>
        /// Resets the record's content to version 2 defaults; the binary/JSON flag and the
        /// CaptureFileData link are left as they are.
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

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        #endregion // Public Methods
    }
}
