using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    /// <summary>
    /// Capture File.
    /// </summary>
    [ProtoContract]
    public class CaptureFileData : BaseVersionedData, ICloneable, IEquatable<CaptureFileData>, IRandomize
    {
        /// <summary>
        /// Current version.
        /// </summary>
        public const byte CurrentVersionValue = 9;

        /// <summary>
        /// Protocol buffers version.
        /// </summary>
        public const byte ProtobufVersionValue = 9;

        /// <summary>
        /// Name of class.
        /// </summary>
        public const string ClassName = "CaptureFileData";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the version.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the actual runtime.
        /// </summary>
        public const string RandomizeActualRuntimeUtcKey = ClassName + ".ActualRuntimeUtc";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the create date.
        /// </summary>
        public const string RandomizeCreateDateUtcKey = ClassName + ".CreateDateUtc";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the data flags.
        /// </summary>
        public const string RandomizeDataFlagsKey = ClassName + ".DataFlags";

        /// <summary>
        /// Easy-to-read description of the item count parameter that controls the dictionary of text data sub IDs.
        /// </summary>
        public const string RandomizeDictionaryCountTextKey = ClassName + ".DictionaryCountText";

        /// <summary>
        /// Easy-to-read description of the item count parameter that controls the dictionary of image film strip data sub IDs.
        /// </summary>
        public const string RandomizeDictionaryCountImageFilmStripKey = ClassName + ".DictionaryCountImageFilmStrip";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the division ID value.
        /// </summary>
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the filename value.
        /// </summary>
        public const string RandomizeFilenameKey = ClassName + ".Filename";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the format value.
        /// </summary>
        public const string RandomizeFormatKey = ClassName + ".Format";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the has filename value.
        /// </summary>
        public const string RandomizeHasFilenameKey = ClassName + ".HasFilename";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the file-position value.
        /// </summary>
        public const string RandomizeFilePositionKey = ClassName + ".FilePosition";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the has final image value.
        /// </summary>
        public const string RandomizeHasImageFinalKey = ClassName + ".HasImageFinal";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the ID value.
        /// </summary>
        public const string RandomizeIdKey = ClassName + ".Id";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the is-instantaneous value.
        /// </summary>
        public const string RandomizeIsInstantaneousKey = ClassName + ".IsInstantaneous";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the monitor type ID.
        /// </summary>
        public const string RandomizeMonitorTypeIdKey = ClassName + ".MonitorTypeId";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the report window value.
        /// </summary>
        public const string RandomizeReportWindowUtcKey = ClassName + ".ReportWindowUtc";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the store in data center flag.
        /// </summary>
        public const string RandomizeStoreInDataCenterKey = ClassName + ".StoreInDataCenter";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the synthetic location ID.
        /// </summary>
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the total downloaded bytes.
        /// </summary>
        public const string RandomizeTotalDownloadedBytesKey = ClassName + ".TotalDownloadedBytes";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the transaction step index value.
        /// </summary>
        public const string RandomizeTransactionStepIndexKey = ClassName + ".TransactionStepIndex";

        /// <summary>
        /// Easy-to-read description of the randomize parameter that controls the upload attempts value.
        /// </summary>
        public const string RandomizeUploadAttemptsKey = ClassName + ".UploadAttempts";

        /// <summary>
        /// Maximum number of image film strip file positions allowed.
        /// </summary>
        public const int MaxImageFilmStripFilePositions = 300;

        /// <summary>
        /// JSON key for actual run-time in UTC.
        /// </summary>
        public const string JsonKeyActualRunTimeUtc = "t";

        /// <summary>
        /// JSON key for images.
        /// </summary>
        public const string JsonKeyImages = "i";

        /// <summary>
        /// JSON key for total downloaded bytes.
        /// </summary>
        public const string JsonKeyTotalDownloadedBytes = "b";

        /// <summary>
        /// Maximum number of text file positions allowed.
        /// </summary>
        private const int MaxTextFilePositions = 1000;

        /// <summary>
        /// Null file position data length.
        /// </summary>
        private const int NullFilePositionDataLength = sizeof(ushort) + sizeof(long); // ushort + long

        /// <summary>
        /// Maximum length of the filename component.
        /// </summary>
        private const int FilenameComponentMaxLength = 255;

        /// <summary>
        /// Null filename position data.
        /// </summary>
        private static readonly byte[] NullFilePositionData = new byte[NullFilePositionDataLength];

        /// <summary>
        /// Randomize parameter for version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomize parameter for actual run-time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeActualRuntimeUtc = new RandomizeParameter(RandomizeActualRuntimeUtcKey, 1, 100);

        /// <summary>
        /// Randomize parameter for create date.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCreateDateUtc = new RandomizeParameter(RandomizeCreateDateUtcKey, 1, 100);

        /// <summary>
        /// Randomize parameter for data flags.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDataFlags = new RandomizeParameter(RandomizeDataFlagsKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Randomize parameter for count of dictionary items of image film strip data sub IDs.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDictionaryCountImageFilmStrip = new RandomizeParameter(RandomizeDictionaryCountImageFilmStripKey, 0, 100);

        /// <summary>
        /// Randomize parameter for count of dictionary items of text data sub IDs.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDictionaryCountText = new RandomizeParameter(RandomizeDictionaryCountTextKey, 0, 100);

        /// <summary>
        /// Randomize parameter for division ID.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 100);

        /// <summary>
        /// Randomize parameter for format.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFormat = new RandomizeParameter(RandomizeFormatKey, Enum.GetValues(typeof(CaptureServerUtility.SerializationFormat)).Cast<CaptureServerUtility.SerializationFormat>().Select(c => (long)((int)c)).ToArray());

        /// <summary>
        /// Randomize parameter for filename.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFilename = new EnglishStringRandomizeParameter(RandomizeFilenameKey, 8, FilenameComponentMaxLength);

        /// <summary>
        /// Randomize parameter for has filename.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasFilename = new BooleanRandomizeParameter(RandomizeHasFilenameKey, 50);

        /// <summary>
        /// Randomize parameter for file position.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFilePosition = new RandomizeParameter(RandomizeFilePositionKey, 100, 1000000);

        /// <summary>
        /// Randomize parameter for has final image.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasImageFinal = new RandomizeParameter(RandomizeHasImageFinalKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Randomize parameter for ID.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for is-instantaneous test.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsInstantaneous = new RandomizeParameter(RandomizeIsInstantaneousKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Randomize parameter for monitor type.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 0, 2, 3);

        /// <summary>
        /// Randomize parameter for report window.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReportWindowUtc = new RandomizeParameter(RandomizeReportWindowUtcKey, 1, 100);

        /// <summary>
        /// Randomize parameter for total downloaded bytes.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTotalDownloadedBytes = new RandomizeParameter(RandomizeTotalDownloadedBytesKey, 1000000, 10000000);

        /// <summary>
        /// Randomize parameter for synthetic location ID.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 100);

        /// <summary>
        /// Randomize parameter for transaction step index.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransactionStepIndex = new RandomizeParameter(RandomizeTransactionStepIndexKey, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2);

        /// <summary>
        /// Randomize parameter for upload attempts.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUploadAttempts = new RandomizeParameter(RandomizeUploadAttemptsKey, 0, 10);

        /// <summary>
        /// Randomize parameter for store in data center flag.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStoreInDataCenter = new RandomizeParameter(RandomizeStoreInDataCenterKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Is instantaneous flag.
        /// </summary>
        private bool _isInstantaneous;

        /// <summary>
        /// Format.
        /// </summary>
        private CaptureServerUtility.SerializationFormat _format;

        /// <summary>
        /// Division ID.
        /// </summary>
        private int _divisionId;

        /// <summary>
        /// Total downloaded bytes.
        /// </summary>
        private int _totalDownloadedBytes;

        /// <summary>
        /// IDs.
        /// </summary>
        private long _id;

        /// <summary>
        /// Monitor type ID.
        /// </summary>
        private byte _monitorTypeId;

        /// <summary>
        /// Transaction Step index.
        /// </summary>
        private byte _transactionStepIndex;

        /// <summary>
        /// Data flags.
        /// </summary>
        private DataFlags _flags;

        /// <summary>
        /// Date and time of creation.
        /// </summary>
        private DateTime _createDateUtc;

        /// <summary>
        /// Date and time of actual run-time in UTC.
        /// </summary>
        private DateTime _actualRuntimeUtc;

        /// <summary>
        /// Date and time of report window.
        /// </summary>
        private DateTime _reportWindowUtc;

        /// <summary>
        /// Updload attempts.
        /// </summary>
        private short _uploadUploadAttempts;

        /// <summary>
        /// Synthetic Location ID.
        /// </summary>
        private short _syntheticLocationId;

        /// <summary>
        /// List of text capture data.
        /// </summary>
        private List<TextCaptureData> _listTextCaptureData;

        /// <summary>
        /// List of image data (film strip) capture data.
        /// </summary>
        private List<ImageCaptureData> _listImageFilmStripCaptureData;

        /// <summary>
        /// Image data (final) capture data object.
        /// </summary>
        private ImageCaptureData _imageFinalCaptureData;

        /// <summary>
        /// Mapping of text sub ID to file positions.
        /// </summary>
        private Dictionary<ushort, long> _dictionaryTextSubIdToFilePosition;

        /// <summary>
        /// Mapping of image data (film strip) sub ID to file positions.
        /// </summary>
        private Dictionary<ushort, long> _dictionaryImageFilmStripSubIdToFilePosition;

        /// <summary>
        /// Image Image (final) file position.
        /// </summary>
        private long _filePositionImageFinal;

        /// <summary>
        /// If we're going to use this capture object for Export/Import.
        /// </summary>
        private string _filename;

        /// <summary>
        /// Whether or not we should store this in our data center.
        /// </summary>
        private bool _storeInDataCenter;

        /// <summary>
        /// Total data length.
        /// </summary>
        private int _totalDataLength;

        /// <summary>
        /// Flags for the capture data.
        /// </summary>
        [Flags]
        public enum DataFlags
        {
            /// <summary>
            /// None.
            /// </summary>
            None = 0,

            /// <summary>
            /// Store in cloud (AWS).
            /// </summary>
            StoreInCloud = 1,
        }

        /// <summary>
        /// Actual date and time of run-time in UTC.
        /// </summary>
        [ProtoMember(1)]
        public DateTime ActualRuntimeUtc
        {
            get { return _actualRuntimeUtc; }
            set { _actualRuntimeUtc = value; }
        }

        /// <summary>
        /// Get count of image data (film strip) capture data.
        /// </summary>
        public int CountImageFilmStripCaptureData
        {
            get { return _listImageFilmStripCaptureData == null ? 0 : _listImageFilmStripCaptureData.Count; }
        }

        /// <summary>
        /// Get total bytes of image data (film strip) capture data.
        /// </summary>
        public int CountImageFilmStripCaptureDataBytes
        {
            get
            {
                int numBytes = 0;
                int count = CountImageFilmStripCaptureData;
                for (int i = 0; i < count; ++i)
                {
                    numBytes += _listImageFilmStripCaptureData[i].ImageDataLength;
                }

                return numBytes;
            }
        }

        /// <summary>
        /// Get count of text capture data.
        /// </summary>
        public int CountTextCaptureData
        {
            get { return _listTextCaptureData == null ? 0 : _listTextCaptureData.Count; }
        }

        /// <summary>
        /// Get total bytes of text capture data.
        /// </summary>
        public int CountTextCaptureDataBytes
        {
            get
            {
                int numBytes = 0;
                int count = CountTextCaptureData;
                for (int i = 0; i < count; ++i)
                {
                    numBytes += _listTextCaptureData[i].TotalLength;
                }

                return numBytes;
            }
        }

        /// <summary>
        /// Date and time of creation of data.
        /// </summary>
        [ProtoMember(2)]
        public DateTime CreateDateUtc
        {
            get { return _createDateUtc; }
            set { _createDateUtc = value; }
        }

        /// <summary>
        /// Text capture data dictionary.
        /// </summary>
        public Dictionary<ushort, long> DictionaryTextSubIdToFilePosition
        {
            get { return _dictionaryTextSubIdToFilePosition; }
        }

        /// <summary>
        /// Image capture data (film strip) dictionary.
        /// </summary>
        public Dictionary<ushort, long> DictionaryImageFilmStripSubIdToFilePosition
        {
            get { return _dictionaryImageFilmStripSubIdToFilePosition; }
        }

        /// <summary>
        /// Division ID.
        /// </summary>
        [ProtoMember(3)]
        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }

        /// <summary>
        /// Pointer to final image file position.
        /// </summary>
        public long FilePositionImageFinal
        {
            get { return _filePositionImageFinal; }
            set { _filePositionImageFinal = value; }
        }

        /// <summary>
        /// Filename (we're going to use this capture object for Export/Import).
        /// </summary>
        [ProtoMember(4)]
        public string Filename
        {
            get { return _filename; }
            set
            {
                ConfigParameter.SetMember
                    (
                        ref _filename,
                        value,
                        FilenameComponentMaxLength,
                        RandomizeFilenameKey,
                        ConfigParameter.SetMemberOptions.None
                    );
            }
        }

        /// <summary>
        /// Data flags.
        /// </summary>
        [ProtoMember(5)]
        public DataFlags Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        /// <summary>
        /// Has any captured data (final image and (zero or ore) text and (zero or more) film strip images)?
        /// </summary>
        public bool HasAnyCapturedData
        {
            get { return 0 < CountImageFilmStripCaptureData || 0 < CountTextCaptureData || _imageFinalCaptureData != null; }
        }

        /// <summary>
        /// IDs.
        /// </summary>
        [ProtoMember(6)]
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Image capture data (final).
        /// </summary>
        [ProtoMember(7)]
        public ImageCaptureData ImageFinalCaptureData
        {
            get { return _imageFinalCaptureData; }
            set { _imageFinalCaptureData = value; }
        }

        /// <summary>
        /// Is this transaction instantaneous?
        /// </summary>
        [ProtoMember(8)]
        public bool IsInstantaneous
        {
            get { return _isInstantaneous; }
            set { _isInstantaneous = value; }
        }

        /// <summary>
        /// List of text captures.
        /// </summary>
        [ProtoMember(9)]
        public List<TextCaptureData> ListTextCaptureData
        {
            get { return _listTextCaptureData; }
            set { _listTextCaptureData = value; }
        }

        /// <summary>
        /// List of image (film strip) captures.
        /// </summary>
        [ProtoMember(10)]
        public List<ImageCaptureData> ListImageFilmStripCaptureData
        {
            get { return _listImageFilmStripCaptureData; }
            set { _listImageFilmStripCaptureData = value; }
        }

        /// <summary>
        /// Monitor type ID.
        /// </summary>
        [ProtoMember(11)]
        public byte MonitorTypeId
        {
            get { return _monitorTypeId; }
            set { _monitorTypeId = value; }
        }

        /// <summary>
        /// Date and time of report window.
        /// </summary>
        [ProtoMember(12)]
        public DateTime ReportWindowUtc
        {
            get { return _reportWindowUtc; }
            set
            {
                DateTime dt = value;

                // Truncated to whole minutes. For example, 10:42:37.5 is stored as 10:42:00,
                // matching the minute-precision binary format.
                _reportWindowUtc = dt.Date
                    .AddHours(dt.Hour)
                    .AddMinutes(dt.Minute);
            }
        }

        /// <summary>
        /// Get if this data is marked to be stored in cloud (AWS).
        /// </summary>
        public bool StoreInCloud
        {
            // True when the StoreInCloud bit is set, whatever other bits are present.
            get { return 0 < (_flags & DataFlags.StoreInCloud); }
            set
            {
                if (value)
                {
                    _flags |= DataFlags.StoreInCloud;
                }
                else
                {
                    _flags &= ~DataFlags.StoreInCloud;
                }
            }
        }

        /// <summary>
        /// Get if this data is marked to be stored in data center.
        /// </summary>
        [ProtoMember(13)]
        public bool StoreInDataCenter
        {
            get { return _storeInDataCenter; }
            set { _storeInDataCenter = value; }
        }

        /// <summary>
        /// Synthetic Location ID.
        /// </summary>
        [ProtoMember(14)]
        public short SyntheticLocationId
        {
            get { return _syntheticLocationId; }
            set { _syntheticLocationId = value; }
        }

        /// <summary>
        /// Total downloaded bytes.
        /// </summary>
        [ProtoMember(15)]
        public int TotalDownloadedBytes
        {
            get { return _totalDownloadedBytes; }
            set { _totalDownloadedBytes = value; }
        }

        /// <summary>
        /// Transaction Step index.
        /// </summary>
        [ProtoMember(16)]
        public byte TransactionStepIndex
        {
            get { return _transactionStepIndex; }
            set { _transactionStepIndex = value; }
        }

        /// <summary>
        /// Number of times to upload this file.
        /// </summary>
        [ProtoMember(17)]
        public short UploadAttempts
        {
            get { return _uploadUploadAttempts; }
            set { _uploadUploadAttempts = value; }
        }

        /// <summary>
        /// Get if this was serialized to Binary.
        /// </summary>
        public bool IsBinary
        {
            get { return _format == CaptureServerUtility.SerializationFormat.Binary; }
        }

        /// <summary>
        /// Total data length.
        /// </summary>
        public int TotalDataLength
        {
            get { return _totalDataLength; }
            set { _totalDataLength = value; }
        }

        /// <summary>
        /// Current version.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CaptureFileData()
            : this(0)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="syntheticLocationId">Synthetic Location ID.</param>
        public CaptureFileData(short syntheticLocationId)
        {
            _syntheticLocationId = syntheticLocationId;

            _dictionaryImageFilmStripSubIdToFilePosition = new Dictionary<ushort, long>();
            _dictionaryTextSubIdToFilePosition = new Dictionary<ushort, long>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">Copy from.</param>
        public CaptureFileData(CaptureFileData copyFrom)
            : base(copyFrom)
        {
            this._actualRuntimeUtc = copyFrom._actualRuntimeUtc;
            this._divisionId = copyFrom._divisionId;
            this._format = copyFrom._format;
            this._id = copyFrom._id;
            this._transactionStepIndex = copyFrom._transactionStepIndex;
            this._isInstantaneous = copyFrom._isInstantaneous;
            this._syntheticLocationId = copyFrom._syntheticLocationId;
            this._monitorTypeId = copyFrom._monitorTypeId;
            this._createDateUtc = copyFrom._createDateUtc;
            this._reportWindowUtc = copyFrom._reportWindowUtc;
            this._uploadUploadAttempts = copyFrom._uploadUploadAttempts;
            this._filePositionImageFinal = copyFrom._filePositionImageFinal;
            this._totalDownloadedBytes = copyFrom._totalDownloadedBytes;
            this._flags = copyFrom._flags;
            this._filename = copyFrom._filename;
            this._storeInDataCenter = copyFrom._storeInDataCenter;


            // Capacity is at least 17, otherwise 2n+1. Five entries give 17, and 20 give 41.
            this._dictionaryImageFilmStripSubIdToFilePosition = new Dictionary<ushort, long>(Math.Max(17, 1 + (2 * copyFrom._dictionaryImageFilmStripSubIdToFilePosition.Count)));
            foreach (KeyValuePair<ushort, long> entry in copyFrom._dictionaryImageFilmStripSubIdToFilePosition)
            {
                _dictionaryImageFilmStripSubIdToFilePosition.Add(entry.Key, entry.Value);
            }

            this._dictionaryTextSubIdToFilePosition = new Dictionary<ushort, long>(Math.Max(17, 1 + (2 * copyFrom._dictionaryTextSubIdToFilePosition.Count)));
            foreach (KeyValuePair<ushort, long> entry in copyFrom._dictionaryTextSubIdToFilePosition)
            {
                _dictionaryTextSubIdToFilePosition.Add(entry.Key, entry.Value);
            }

            // An empty source list becomes null in the copy. Equals still treats null and empty as
            // equal, since it compares counts.
            if (0 < copyFrom.CountTextCaptureData)
            {
                _listTextCaptureData = new List<TextCaptureData>(copyFrom._listTextCaptureData.Count);
                foreach (TextCaptureData entry in copyFrom._listTextCaptureData)
                {
                    _listTextCaptureData.Add((TextCaptureData)entry.Clone());
                }
            }

            if (0 < copyFrom.CountImageFilmStripCaptureData)
            {
                _listImageFilmStripCaptureData = new List<ImageCaptureData>(copyFrom._listImageFilmStripCaptureData.Count);
                foreach (ImageCaptureData entry in copyFrom._listImageFilmStripCaptureData)
                {
                    _listImageFilmStripCaptureData.Add((ImageCaptureData)entry.Clone());
                }
            }

            if (copyFrom._imageFinalCaptureData != null)
            {
                // The final image is copied with its copy constructor, while the list items are
                // copied with Clone.
                _imageFinalCaptureData = new ImageCaptureData(copyFrom._imageFinalCaptureData);
            }
        }

        /// <summary>
        /// Get the parameters used to randomize an object of this type for the specified version.
        /// </summary>
        /// <param name="version">Version.</param>
        /// <param name="parameters">Original parameters to which we should add for this class.</param>
        /// <returns>Parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Convert image film strip capture data to JSON object.
        /// </summary>
        /// <param name="totalDownloadedBytes">Total Downloaded Bytes.</param>
        /// <param name="actualRunTimeUtc">Actual run-time UTC.</param>
        /// <param name="imageCaptureDataList">Image capture data list.</param>
        /// <returns>Image data JSON object.</returns>
        public static JsonObject ReadImageCaptureDataToJson(int totalDownloadedBytes, DateTime actualRunTimeUtc, List<ImageCaptureData> imageCaptureDataList)
        {
            Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();

            dict[JsonKeyActualRunTimeUtc] = new JsonObject(DateTimeUtility.GetString(actualRunTimeUtc, DateTimeUtility.Format.jsonDateTimeWithMillisecondsUTC));
            // Total downloaded bytes are omitted when zero or negative.
            if (0 < totalDownloadedBytes)
            {
                dict[JsonKeyTotalDownloadedBytes] = new JsonObject((long)totalDownloadedBytes);
            }
            dict[JsonKeyImages] = JsonObject.ConvertListToJsonObject(imageCaptureDataList);
            
            JsonObject jsonObject = new JsonObject(dict);

            return jsonObject;
        }

        /// <summary>
        /// Get Protocol Buffers prefix bytes.
        /// </summary>
        /// <param name="length">Length.</param>
        /// <returns>Prefixed bytes (sub-format version (1 byte), format (1 byte), the number of bytes in the API URL, the API URL bytes, the length of the capture file data record and the last value is the length of the captured buffer response). </returns>
        public static byte[] GetProtobufPrefixBytes(long length)
        {
            using (MemoryStreamPool.BorrowedMemoryStream mso = MemoryStreamPoolSingleton.Borrow())
            {
                using (BinaryWriter writer = new BinaryWriter(mso))
                {
                    writer.Write((byte)CurrentVersionValue); // CaptureFileData version
                    // Format byte for protobuf, written as a parsed literal. It must match the
                    // SerializationFormat value that a reader expects.
                    writer.Write(byte.Parse("4")); // CaptureServerUtility.SerializationFormat
                    // Writes the value 10 (ushort + long) as the API byte-count field.
                    writer.Write((byte)NullFilePositionDataLength); //Capture API Byte count 

                    // Writes the length as a base-128 varint, least-significant 7 bits first, with
                    // the high bit set on every byte except the last. For example, 300 becomes
                    // 0xAC 0x02, and 0 becomes the single byte 0x00. Negative lengths are not
                    // handled.
                    do
                    {
                        byte currentByte = (byte)(length & 0x7F);

                        if (length > 0x7F)
                        {
                            currentByte |= 0x80;
                            length >>= 7;
                            writer.Write(currentByte);
                        }
                        else
                        {
                            writer.Write(currentByte);
                            break;
                        }

                    } while (length > 0x00);
                    return mso.ToArray();
                }
            }
        }

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns>Clone.</returns>
        public Object Clone()
        {
            return new CaptureFileData(this);
        }

        /// <summary>
        /// To string.
        /// </summary>
        /// <returns>String.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(ToStringLight());

            if (0 < CountTextCaptureData)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", text_count={0} (bytes={1})", CountTextCaptureData, CountTextCaptureDataBytes);
            }

            if (0 < CountImageFilmStripCaptureData)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", image_film_strip_count={0} (bytes={1})", CountImageFilmStripCaptureData, CountImageFilmStripCaptureDataBytes);
            }

            if (_imageFinalCaptureData != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", has_image_final=y (bytes={0})", _imageFinalCaptureData.ImageDataLength);
            }

            if (_filename != null)
            {
                sb.Append(", filename=" + _filename);
            }

            sb.Append(", format=").Append(IsBinary ? "binary" : "protocol-buffers");

            return sb.ToString();
        }

        /// <summary>
        /// Write object.
        /// </summary>
        /// <param name="writer">Binary writer.</param>
        public override void Write(BinaryWriter writer)
        {
            this.WriteStartOfRecord(writer);

            if (IsBinary)
            {
                // Write all text captures
                BinaryFileUtility.WriteCollection2(writer, _listTextCaptureData);

                // Write all film strip image captures
                BinaryFileUtility.WriteCollection2(writer, _listImageFilmStripCaptureData);

                // Write final image
                if (_imageFinalCaptureData != null)
                {
                    _imageFinalCaptureData.Write(writer);
                }

                BinaryFileUtility.WriteEndOfRecord(writer);
            }
            else
            {
                // Field number 1 and the length prefix must match ReadProtobuf. The bool argument
                // is passed to the serializer as given.
                ProtoBufSerializer.SerializeWithLengthPrefix(writer.BaseStream, this, 1, false);
            }
        }

        /// <summary>
        /// Read object.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        public override void Read(BinaryReader reader)
        {
            this.ReadStartOfRecord(reader);

            // Normally, we wouldnt get data, but if we were doing Export/Import
            // of a CaptureFileData then we might need it (since we save data first)
            if (IsBinary)
            {
                // Read all text captures
                BinaryFileUtility.ReadList2(reader, ref _listTextCaptureData);

                // Read all film strip image captures
                BinaryFileUtility.ReadList2(reader, ref _listImageFilmStripCaptureData);

                // Read final image
                if (0 < _filePositionImageFinal)
                {
                    if (_imageFinalCaptureData == null)
                    {
                        _imageFinalCaptureData = new ImageCaptureData();
                    }
                    _imageFinalCaptureData.Read(reader);
                }
                else
                {
                    _imageFinalCaptureData = null;
                }

                BinaryFileUtility.ReadEndOfRecord(reader);
            }
            else
            {
                this.ReadProtobuf(reader);
            }
        }

        /// <summary>
        /// Equality.
        /// </summary>
        /// <param name="other">Other.</param>
        /// <returns>True or false.</returns>
        public bool Equals(CaptureFileData other)
        {
            bool areEqual =
                base.Equals(other) &&
                _divisionId.Equals(other._divisionId) &&
                _id.Equals(other._id) &&
                _isInstantaneous.Equals(other._isInstantaneous) &&
                _syntheticLocationId.Equals(other._syntheticLocationId) &&
                _monitorTypeId.Equals(other._monitorTypeId) &&
                _createDateUtc.Equals(other._createDateUtc) &&
                _reportWindowUtc.Equals(other._reportWindowUtc) &&
                _actualRuntimeUtc.Equals(other._actualRuntimeUtc) &&
                _dictionaryTextSubIdToFilePosition.Count.Equals(other._dictionaryTextSubIdToFilePosition.Count) &&
                _dictionaryImageFilmStripSubIdToFilePosition.Count.Equals(other._dictionaryImageFilmStripSubIdToFilePosition.Count) &&
                _filePositionImageFinal.Equals(other._filePositionImageFinal) &&
                _totalDownloadedBytes.Equals(other._totalDownloadedBytes) &&
                CountImageFilmStripCaptureData.Equals(other.CountImageFilmStripCaptureData) &&
                CountTextCaptureData.Equals(other.CountTextCaptureData) &&
                ObjectUtility.Equals(_imageFinalCaptureData, other._imageFinalCaptureData) &&
                _filename == other._filename &&
                _storeInDataCenter == other._storeInDataCenter;

            if (areEqual)
            {
                int count = CountTextCaptureData;
                if (0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // Items are compared by index. The count check above guarantees that the
                        // other list is long enough.
                        if (!(areEqual = _listTextCaptureData[i].Equals(other._listTextCaptureData[i])))
                        {
                            break;
                        }
                    }
                }
            }

            if (areEqual)
            {
                int count = CountImageFilmStripCaptureData;
                if (0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        if (!(areEqual = _listImageFilmStripCaptureData[i].Equals(other._listImageFilmStripCaptureData[i])))
                        {
                            break;
                        }
                    }
                }
            }

            // Seek positions are compared only for binary records, since protobuf records carry no
            // seek tables. Only the counts were checked above.
            if (areEqual && IsBinary)
            {
                // Check the text dictionary
                int count = _dictionaryTextSubIdToFilePosition.Count;
                if (0 < count)
                {
                    foreach (KeyValuePair<ushort, long> entry in _dictionaryTextSubIdToFilePosition)
                    {
                        long val;
                        if (!(areEqual = other._dictionaryTextSubIdToFilePosition.TryGetValue(entry.Key, out val) && val.Equals(entry.Value)))
                        {
                            break;
                        }
                    }
                }
            }

            if (areEqual && IsBinary)
            {
                // Check the image dictionary
                int count = _dictionaryImageFilmStripSubIdToFilePosition.Count;
                if (0 < count)
                {
                    foreach (KeyValuePair<ushort, long> entry in _dictionaryImageFilmStripSubIdToFilePosition)
                    {
                        long val;
                        if (!(areEqual = other._dictionaryImageFilmStripSubIdToFilePosition.TryGetValue(entry.Key, out val) && val.Equals(entry.Value)))
                        {
                            break;
                        }
                    }
                }
            }

            return areEqual;
        }

        /// <summary>
        /// Randomize the contents of this object.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear resets the version to the current value and the format to binary before the
            // version is randomized. Fields above the drawn version keep those reset values.
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);

            byte version = Version;
            _transactionStepIndex = 0;
            _actualRuntimeUtc = DateTime.MinValue;
            _totalDownloadedBytes = 0;
            _filename = null;

            if (1 < version)
            {
                _transactionStepIndex = RandomizeUtility.RandomByte(parameters, RandomizeTransactionStepIndex);
                if (2 < version)
                {
                    _actualRuntimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeUtc);

                    if (4 < version)
                    {
                        _totalDownloadedBytes = RandomizeUtility.RandomInt(parameters, RandomizeTotalDownloadedBytes);

                        if (6 < version)
                        {
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasFilename))
                            {
                                _filename = RandomizeUtility.RandomString(parameters, RandomizeFilename);
                            }

                            if (7 < version)
                            {
                                _storeInDataCenter = RandomizeUtility.RandomBoolean(parameters, RandomizeStoreInDataCenter);

                                if (8 < version)
                                {
                                    // The format is drawn only for version 9 and later. Earlier
                                    // versions stay binary.
                                    _format = (CaptureServerUtility.SerializationFormat)RandomizeUtility.RandomByte(parameters, RandomizeFormat);
                                }
                            }
                        }
                    }
                }
            }

            _isInstantaneous = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInstantaneous);
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            _createDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateDateUtc);
            _reportWindowUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowUtc);
            _uploadUploadAttempts = RandomizeUtility.RandomShort(parameters, RandomizeUploadAttempts);

            // Create text capture data
            ushort countTextSubIdToCaptureData = RandomizeUtility.RandomUShort(parameters, RandomizeDictionaryCountText);
            if (0 < countTextSubIdToCaptureData)
            {
                _listTextCaptureData = new List<TextCaptureData>(countTextSubIdToCaptureData);
                for (ushort i = 0; i < countTextSubIdToCaptureData; ++i)
                {
                    TextCaptureData textCaptureData = RandomizeUtility.RandomizeObject<TextCaptureData>(parameters);
                    // Sub IDs run 0..n-1, in list order.
                    textCaptureData.SubId = i;
                    _listTextCaptureData.Add(textCaptureData);
                }
            }

            // Create image (film strip) capture data
            countTextSubIdToCaptureData = RandomizeUtility.RandomUShort(parameters, RandomizeDictionaryCountImageFilmStrip);
            if (0 < countTextSubIdToCaptureData)
            {
                _listImageFilmStripCaptureData = new List<ImageCaptureData>(countTextSubIdToCaptureData);
                for (ushort i = 0; i < countTextSubIdToCaptureData; ++i)
                {
                    ImageCaptureData imageCaptureData = RandomizeUtility.RandomizeObject<ImageCaptureData>(parameters);
                    imageCaptureData.SubId = i;
                    _listImageFilmStripCaptureData.Add(imageCaptureData);
                }
            }

            // Create final image
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasImageFinal))
            {
                _imageFinalCaptureData = RandomizeUtility.RandomizeObject<ImageCaptureData>(parameters);
            }

            if (IsBinary)
            {
                // For binary records the seek tables and total length are filled by building the
                // byte array. Without this, Equals would compare empty tables.
                ConvertToByteArray();
            }
        }

        /// <summary>
        /// Write the metadata about this object to a binary writer.
        /// </summary>
        /// <param name="writer">Binary writer.</param>
        private void WriteStartOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;
            // From version 9 a format byte follows the base header. Older records carry no format
            // byte and are read back as binary.
            if (8 < version)
            {
                writer.Write((byte)_format);
            }

            // A protobuf record keeps only the base header and the format byte here. Every other
            // field travels in the length-prefixed protobuf message that Write appends.
            if (_format == CaptureServerUtility.SerializationFormat.Protobuf)
            {
                return;
            }

            writer.Write(_divisionId);
            writer.Write(_isInstantaneous);
            writer.Write(_id);

            // Version-gated fields are written in a fixed order, and ReadStartOfRecord reads them
            // under exactly the same conditions. Any change in one must be mirrored in the other,
            // or every later field shifts.
            if (1 < version)
            {
                writer.Write(_transactionStepIndex);
            }

            writer.Write(_syntheticLocationId);
            writer.Write(_monitorTypeId);
            BinaryFileUtility.WriteDateTime(writer, _createDateUtc);
            // The report window is written with a minute-precision display format, which matches
            // the setter that drops seconds and smaller units.
            BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc, DateTimeUtility.Format.displayDateTimeWithDashesUTC);

            if (2 < version)
            {
                BinaryFileUtility.WriteDateTime(writer, _actualRuntimeUtc);
            }

            writer.Write(_uploadUploadAttempts);

            // Write the text content positions
            ushort count = (ushort)_dictionaryTextSubIdToFilePosition.Count;
            // The unused slots are padded with zero bytes so the table always takes 1000 * 10
            // bytes after its count: each slot is a ushort sub ID plus a long position, 2 + 8
            // bytes. With 3 entries written, 997 null slots follow. More than 1000 entries makes
            // this ushort subtraction wrap around, and the header length changes.
            ushort positionsLeft = (ushort)(MaxTextFilePositions - count);
            writer.Write(count);
            if (0 < count)
            {
                foreach (KeyValuePair<ushort, long> entry in _dictionaryTextSubIdToFilePosition)
                {
                    writer.Write(entry.Key);
                    writer.Write(entry.Value);
                }
            }

            // Write all the unused items to maintain the length
            if (0 < positionsLeft)
            {
                for (ushort i = 0; i < positionsLeft; ++i)
                {
                    writer.Write(NullFilePositionData, 0, NullFilePositionDataLength);
                }
            }

            // Write the image (film strip) content positions
            count = (ushort)_dictionaryImageFilmStripSubIdToFilePosition.Count;
            // Same padding for the film-strip table, which has 300 fixed slots of 10 bytes each,
            // 3000 bytes after the count.
            positionsLeft = (ushort)(MaxImageFilmStripFilePositions - count);
            writer.Write(count);
            if (0 < count)
            {
                foreach (KeyValuePair<ushort, long> entry in _dictionaryImageFilmStripSubIdToFilePosition)
                {
                    writer.Write(entry.Key);
                    writer.Write(entry.Value);
                }
            }

            // Write all the unused items to maintain the length
            if (0 < positionsLeft)
            {
                for (ushort i = 0; i < positionsLeft; ++i)
                {
                    writer.Write(NullFilePositionData, 0, NullFilePositionDataLength);
                }
            }

            writer.Write(_filePositionImageFinal);

            // Fields added later are nested by version, so a version-N record holds every field up
            // to N. Versions 5–8 add bytes, flags, filename and the data-center flag, in that
            // order.
            if (4 < version)
            {
                writer.Write(_totalDownloadedBytes);

                if (5 < version)
                {
                    writer.Write((byte)_flags);

                    if (6 < version)
                    {
                        BinaryFileUtility.WriteVarString2(writer, _filename);

                        if (7 < version)
                        {
                            writer.Write(_storeInDataCenter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read the metadata.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        private void ReadStartOfRecord(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;

            // Binary is assumed if the version can't support "_format"
            _format = CaptureServerUtility.SerializationFormat.Binary;
            if (8 < version)
            {
                _format = (CaptureServerUtility.SerializationFormat)reader.ReadByte();
            }

            if (!IsBinary)
            {
                return;
            }

            _divisionId = reader.ReadInt32();
            _isInstantaneous = reader.ReadBoolean();
            _id = reader.ReadInt64();

            // Version-gated fields are reset before reading, so fields that a record of an older
            // version does not carry end up at their defaults rather than keeping stale values.
            _transactionStepIndex = 0;
            _actualRuntimeUtc = DateTime.MinValue;
            _totalDownloadedBytes = 0;
            _flags = DataFlags.None;
            _filename = null;

            if (1 < version)
            {
                _transactionStepIndex = reader.ReadByte();
            }

            _syntheticLocationId = reader.ReadInt16();
            _monitorTypeId = reader.ReadByte();
            BinaryFileUtility.ReadDateTime(reader, ref _createDateUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc, DateTimeUtility.Format.displayDateTimeWithDashesUTC);

            if (2 < version)
            {
                BinaryFileUtility.ReadDateTime(reader, ref _actualRuntimeUtc);
            }

            _uploadUploadAttempts = reader.ReadInt16();

            // The tables are cleared because entries are added by key. Without the clear, an entry
            // left from an earlier read would survive.
            _dictionaryTextSubIdToFilePosition.Clear();
            _dictionaryImageFilmStripSubIdToFilePosition.Clear();

            // Read the text file positions
            ushort count = reader.ReadUInt16();
            // Matches the fixed table size on the write side. Unused slots are skipped with a
            // seek, so the stream must be seekable. A count above 1000 wraps this subtraction and
            // makes the skip wrong.
            ushort positionsLeft = (ushort)(MaxTextFilePositions - count);
            if (0 < count)
            {
                for (ushort i = 0; i < count; ++i)
                {
                    // A duplicated sub ID in the stream overwrites the earlier entry, so the table
                    // can then hold fewer entries than the count that was read.
                    _dictionaryTextSubIdToFilePosition[reader.ReadUInt16()] = reader.ReadInt64();
                }
            }

            // Read all the unused items to maintain the length
            if (0 < positionsLeft)
            {
                // The product is an int: at most 1000 slots of 10 bytes, or 10000 bytes.
                reader.BaseStream.Seek(positionsLeft * NullFilePositionDataLength, SeekOrigin.Current);
            }

            // Read the image file positions
            count = reader.ReadUInt16();
            positionsLeft = (ushort)(MaxImageFilmStripFilePositions - count);
            if (0 < count)
            {
                for (ushort i = 0; i < count; ++i)
                {
                    _dictionaryImageFilmStripSubIdToFilePosition[reader.ReadUInt16()] = reader.ReadInt64();
                }
            }

            // Read all the unused items to maintain the length
            if (0 < positionsLeft)
            {
                reader.BaseStream.Seek(positionsLeft * NullFilePositionDataLength, SeekOrigin.Current);
            }

            _filePositionImageFinal = reader.ReadInt64();

            if (4 < version)
            {
                _totalDownloadedBytes = reader.ReadInt32();

                if (5 < version)
                {
                    _flags = (DataFlags)reader.ReadByte();

                    if (6 < version)
                    {
                        BinaryFileUtility.ReadVarString2(reader, ref _filename);

                        if (7 < version)
                        {
                            _storeInDataCenter = reader.ReadBoolean();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read the Protobuf.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        private void ReadProtobuf(BinaryReader reader)
        {
            // Merges into this instance rather than replacing it. Collections already present may
            // therefore be added to instead of overwritten.
            ProtoBufSerializer.MergeWithLengthPrefix(reader.BaseStream, this, typeof(CaptureFileData), 1);
        }

        /// <summary>
        /// To string.
        /// </summary>
        /// <returns>String.</returns>
        public string ToStringLight()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(CultureInfo.InvariantCulture,
                "div={0}, {1}={2}, mon={3}, step={4}",
                _divisionId,
                _isInstantaneous ? "instant" : "test",
                _id,
                _monitorTypeId,
                _transactionStepIndex);
            
            if (!_isInstantaneous)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", win={0}", DateTimeUtility.GetString(_reportWindowUtc, DateTimeUtility.Format.displayDateTimeWithDashesUTC));
            }

            // The location is shown only when it is positive.
            if (0 < _syntheticLocationId)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", loc={0}", _syntheticLocationId);
            }

            // Run time is omitted for instantaneous tests and when it was never set (MinValue).
            if (!_isInstantaneous && !_actualRuntimeUtc.Equals(DateTime.MinValue))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", act={0}", DateTimeUtility.GetString(_actualRuntimeUtc, DateTimeUtility.Format.displayDateTimeWithDashesMillisecondsUTC));
            }

            if (0 < _totalDownloadedBytes)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", db={0}", _totalDownloadedBytes);
            }

            if (_flags != DataFlags.None)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", flags={0}", (int)_flags);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Read image capture data.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        /// <param name="subId">ID of content to read.</param>
        /// <param name="imageContentType">Image content type.</param>
        /// <returns>Image capture data.</returns>
        public ImageCaptureData ReadImageData(BinaryReader reader, ushort subId, CaptureServerUtility.ImageContentType imageContentType)
        {
            ImageCaptureData imageCaptureData = null;

            long positionInFile = 0;

            // Each Read* accessor parses the header again from the reader's current position. The
            // reader must therefore sit at the start of this record, and the accessor overwrites
            // this instance's header fields.
            this.ReadStartOfRecord(reader);

            if (IsBinary)
            {
                // Get the position in the file for the data we wish to read
                if (imageContentType == CaptureServerUtility.ImageContentType.Final)
                {
                    if (0 < _filePositionImageFinal)
                    {
                        positionInFile = _filePositionImageFinal;
                    }
                }
                else if (imageContentType == CaptureServerUtility.ImageContentType.FilmStrip)
                {
                    if (0 < _dictionaryImageFilmStripSubIdToFilePosition.Count)
                    {
                        // A missing sub ID leaves the position at 0. Position 0 is never a valid
                        // payload offset, so nothing is read and null is returned.
                        _dictionaryImageFilmStripSubIdToFilePosition.TryGetValue(subId, out positionInFile);
                    }
                }

                if (0 < positionInFile)
                {
                    // Seek to location and read the data.
                    Stream stream = reader.BaseStream;

                    // Seeks to an absolute offset produced by ConvertToByteArray. The reader is
                    // left after the image, not at the end of the record.
                    stream.Seek(positionInFile, SeekOrigin.Begin);

                    imageCaptureData = new ImageCaptureData();
                    imageCaptureData.Read(reader);
                }
            }
            else
            {
                // In protobuf mode the whole message is merged into this instance, and the lookup
                // then runs on the lists held in memory.
                this.ReadProtobuf(reader);
                imageCaptureData = this.GetImageData(subId, imageContentType);
            }

            return imageCaptureData;
        }

        /// <summary>
        /// Get the specific image data from the already read in data.
        /// </summary>
        /// <param name="subId">ID of content to read.</param>
        /// <param name="imageContentType">Image content type.</param>
        /// <returns>Image capture data.</returns>
        public ImageCaptureData GetImageData(ushort subId, CaptureServerUtility.ImageContentType imageContentType)
        {
            if (imageContentType == CaptureServerUtility.ImageContentType.FilmStrip)
            {
                // Returns the first match by SubId. Null when there is no film-strip list or no
                // match.
                return _listImageFilmStripCaptureData?.FirstOrDefault(c => c.SubId == subId);
            }
            else if (imageContentType == CaptureServerUtility.ImageContentType.Final)
            {
                return ImageFinalCaptureData;
            }

            return null;
        }

        /// <summary>
        /// Get all film strip image metadata.
        /// </summary>
        /// <param name="countImages">Count of images.</param>
        /// <param name="height">Image Height.</param>
        /// <param name="width">Image Width.</param>
        /// <returns>If we can get the image data.</returns>
        public bool GetImageFilmStripDataAll(out ushort countImages, out ushort height, out ushort width)
        {
            // Height and width come from the first list item only. The other frames are assumed to
            // share the same size.
            countImages = (ushort)(_listImageFilmStripCaptureData?.Count ?? 0);
            if (0 < countImages)
            {
                var value = _listImageFilmStripCaptureData[0];
                height = value.Height;
                width  = value.Width;
            }
            else
            {
                height = 0;
                width  = 0;
            }

            return 0 < countImages;
        }

        /// <summary>
        /// Read all film strip image metadata.
        /// </summary>
        /// <param name="reader">Binary Reader.</param>
        /// <param name="countImages">Count of images.</param>
        /// <param name="height">Image Height.</param>
        /// <param name="width">Image Width.</param>
        /// <returns>If we can get the image data.</returns>
        public bool ReadImageFilmStripDataAll(BinaryReader reader, out ushort countImages, out ushort height, out ushort width)
        {
            this.ReadStartOfRecord(reader);

            height = 0;
            width  = 0;

            if (this.IsBinary)
            {
                countImages = (ushort)_dictionaryImageFilmStripSubIdToFilePosition.Count;
                if (0 < countImages)
                {
                    // Get the first one in the list
                    if (_dictionaryImageFilmStripSubIdToFilePosition.TryGetValue(0, out var filePosition) && 0 < filePosition)
                    {
                        // Seek to location and read the metadata.
                        Stream stream = reader.BaseStream;

                        stream.Seek(filePosition, SeekOrigin.Begin);

                        var value = new ImageCaptureData();
                        // Reads only the image's light part, enough for the dimensions.
                        value.ReadLightThruEOR(reader);

                        height = value.Height;
                        width  = value.Width;
                    }
                    else
                    {
                        countImages = 0;
                    }
                }
            }
            else
            {
                this.ReadProtobuf(reader);
                this.GetImageFilmStripDataAll(out countImages, out height, out width);
            }

            return 0 < countImages;
        }

        /// <summary>
        /// Get all film strip image metadata.
        /// </summary>
        /// <param name="json">JSON object to store the film strip image metadata in.</param>
        /// <returns>If we can get the image data.</returns>
        public bool GetImageFilmStripDataAll(out JsonObject json)
        {
            var list = _listImageFilmStripCaptureData;
            // The count is truncated to ushort. Only lists with at least two items are sorted.
            // Sort changes the order of the member list itself, not of a copy, and relies on the
            // ordering that ImageCaptureData defines.
            int count = (ushort)(_listImageFilmStripCaptureData?.Count ?? 0);
            if (1 < count)
            {
                list.Sort();
            }

            json = ReadImageCaptureDataToJson(_totalDownloadedBytes, _actualRuntimeUtc, list);

            return json != null;
        }

        /// <summary>
        /// Read all film strip image metadata.
        /// </summary>
        /// <param name="reader">Binary Reader.</param>
        /// <param name="json">JSON object to store the film strip image metadata in.</param>
        /// <returns>If we can get the image data.</returns>
        public bool ReadImageFilmStripDataAll(BinaryReader reader, out JsonObject json)
        {
            this.ReadStartOfRecord(reader);

            List<ImageCaptureData> list = null;

            if (this.IsBinary)
            {
                ushort count = (ushort)_dictionaryImageFilmStripSubIdToFilePosition.Count;
                if (0 < count)
                {
                    Stream stream = reader.BaseStream;
                    list = new List<ImageCaptureData>(count);

                    // Dictionary enumeration order is not sub-ID order, which is why the list is
                    // sorted afterwards.
                    foreach (KeyValuePair<ushort, long> entry in _dictionaryImageFilmStripSubIdToFilePosition)
                    {
                        stream.Seek(entry.Value, SeekOrigin.Begin);

                        ImageCaptureData imageCaptureData = new ImageCaptureData();
                        imageCaptureData.ReadLightThruEOR(reader);

                        list.Add(imageCaptureData);
                    }
                }

                // When the count is 0 or 1 the list stays null or single, so no sort is needed.
                // With 0 entries the JSON images value is built from a null list.
                if (1 < count)
                {
                    list.Sort();
                }

                json = ReadImageCaptureDataToJson(_totalDownloadedBytes, _actualRuntimeUtc, list);

                return json != null;
            }
            else
            {
                this.ReadProtobuf(reader);
                return this.GetImageFilmStripDataAll(out json);
            }
        }

        /// <summary>
        /// Get the specific text data from the already read in data.
        /// </summary>
        /// <param name="subId">ID of content to read.</param>
        /// <returns>Text data.</returns>
        public TextCaptureData GetTextData(ushort subId)
        {
            return _listTextCaptureData?.FirstOrDefault(c => c.SubId == subId);
        }

        /// <summary>
        /// Read text data.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        /// <param name="subId">ID of content to read.</param>
        /// <returns>Text capture data.</returns>
        public TextCaptureData ReadTextData(BinaryReader reader, ushort subId)
        {
            TextCaptureData textCaptureData = null;

            this.ReadStartOfRecord(reader);

            if (this.IsBinary)
            {
                if (0 < _dictionaryTextSubIdToFilePosition.Count)
                {
                    if (_dictionaryTextSubIdToFilePosition.TryGetValue(subId, out var positionInFile))
                    {
                        // Seek to location and read the data.
                        Stream stream = reader.BaseStream;

                        stream.Seek(positionInFile, SeekOrigin.Begin);

                        textCaptureData = new TextCaptureData();
                        textCaptureData.Read(reader);

                        // Response content is unescaped after reading, in both formats.
                        // ReadTextDataAll's binary path does not unescape.
                        textCaptureData.UnescapeResponseContent();
                    }
                }
            }
            else
            {
                this.ReadProtobuf(reader);
                textCaptureData = this.GetTextData(subId);
                textCaptureData?.UnescapeResponseContent();
            }

            return textCaptureData;
        }

        /// <summary>
        /// Get all text data from already read in data.
        /// </summary>
        /// <returns>List of all text data.</returns>
        public IList<TextCaptureData> GetTextDataAll()
        {
            return _listTextCaptureData;
        }

        /// <summary>
        /// Read all text data.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        /// <returns>List of all text data.</returns>
        public IList<TextCaptureData> ReadTextDataAll(BinaryReader reader)
        {
            List<TextCaptureData> list = null;

            this.ReadStartOfRecord(reader);

            if (IsBinary)
            {
                Stream stream = reader.BaseStream;

                // The binary path reads text items in dictionary order, not by sub ID.
                list = new List<TextCaptureData>(_dictionaryTextSubIdToFilePosition.Count);
                foreach (KeyValuePair<ushort, long> entry in _dictionaryTextSubIdToFilePosition)
                {
                    long positionInFile = entry.Value;

                    stream.Seek(positionInFile, SeekOrigin.Begin);

                    TextCaptureData textCaptureData = new TextCaptureData();
                    textCaptureData.Read(reader);

                    list.Add(textCaptureData);
                }
            }
            else
            {
                this.ReadProtobuf(reader);
                // Returns the member list itself, which may be null. It is not a copy.
                list = _listTextCaptureData;
            }

            return list;
        }

        /// <summary>
        /// Clear ourselves.
        /// </summary>
        public void Clear()
        {
            Version = CurrentVersion;
            _divisionId = 0;
            _id = 0;
            _transactionStepIndex = 0;
            _isInstantaneous = false;
            _syntheticLocationId = 0;
            _monitorTypeId = 0;
            _actualRuntimeUtc = DateTime.MinValue;
            _createDateUtc = DateTime.MinValue;
            _reportWindowUtc = DateTime.MinValue;

            _listTextCaptureData = null;
            _listImageFilmStripCaptureData = null;
            _imageFinalCaptureData = null;

            _uploadUploadAttempts = 0;

            _dictionaryImageFilmStripSubIdToFilePosition.Clear();
            _dictionaryTextSubIdToFilePosition.Clear();

            _filePositionImageFinal = 0;

            _flags = DataFlags.None;
            _filename = null;

            _totalDataLength = 0;
            _totalDownloadedBytes = 0;

            _format = CaptureServerUtility.SerializationFormat.Binary;
        }

        /// <summary>
        /// Clear image final.
        /// </summary>
        public void ClearImageFinal()
        {
            _imageFinalCaptureData = null;
        }

        /// <summary>
        /// Clear text data.
        /// </summary>
        public void ClearTextData()
        {
            _listTextCaptureData = null;
        }

        /// <summary>
        /// Clear text content data.
        /// </summary>
        public void ClearTextDataContent()
        {
            int count = CountTextCaptureData;
            for (int i = 0; i < count; ++i)
            {
                _listTextCaptureData[i].ClearContent();
            }
        }

        /// <summary>
        /// Clear text headers data.
        /// </summary>
        public void ClearTextDataHeaders()
        {
            int count = CountTextCaptureData;
            for (int i = 0; i < count; ++i)
            {
                _listTextCaptureData[i].ClearHeaders();
            }
        }

        /// <summary>
        /// Add new text capture data.
        /// </summary>
        /// <param name="textCaptureData">Text capture data to add.</param>
        /// <returns>If text data was added.</returns>
        public bool AddTextData(TextCaptureData textCaptureData)
        {
            if (textCaptureData == null)
            {
                throw new ArgumentNullException("textCaptureData");
            }

            if (_listTextCaptureData == null)
            {
                // The initial capacity is only a sizing hint. The real limit is enforced below.
                _listTextCaptureData = new List<TextCaptureData>(256);
            }

            // At most 1000 items, matching the fixed size of the binary text table. An item over
            // the limit is rejected and false is returned, with no exception.
            bool canAdd = _listTextCaptureData.Count < MaxTextFilePositions;
            if (canAdd)
            {
                _listTextCaptureData.Add(textCaptureData);
            }

            return canAdd;
        }

        /// <summary>
        /// Add new image film strip capture data.
        /// </summary>
        /// <param name="imageCaptureData">Image (film strip) capture data to add.</param>
        /// <returns>If image data was added.</returns>
        public bool AddImageFilmStripData(ImageCaptureData imageCaptureData)
        {
            if (imageCaptureData == null)
            {
                throw new ArgumentNullException("imageCaptureData");
            }

            if (_listImageFilmStripCaptureData == null)
            {
                _listImageFilmStripCaptureData = new List<ImageCaptureData>();
            }

            // At most 300 items, the fixed size of the film-strip table. Only an accepted image is
            // linked back to this object.
            bool canAdd = _listImageFilmStripCaptureData.Count < MaxImageFilmStripFilePositions;
            if (canAdd)
            {
                imageCaptureData.CaptureFileDataObject = this;
                _listImageFilmStripCaptureData.Add(imageCaptureData);
            }

            return canAdd;
        }

        /// <summary>
        /// Convert binary data to image data.
        /// </summary>
        /// <returns>Byte array.</returns>
        public byte[] ConvertToByteArray()
        {
            return ConvertToByteArray(false);
        }

        /// <summary>
        /// Convert binary data to image data.
        /// </summary>
        /// <param name="isCompressed">Is compressed?.</param>
        /// <returns>Byte array.</returns>
        public byte[] ConvertToByteArray(bool isCompressed)
        {
            // Builds the fixed-layout binary record in two passes. The first pass writes the
            // header with empty seek tables, then writes the payloads and records where each one
            // starts. The second pass seeks back to offset 0 and writes the header again, now
            // holding the real offsets. This works only because the header length does not depend
            // on how many positions are filled: both tables are padded to their fixed maximum. The
            // filename is a length-prefixed string, so it must not change between the two passes.
            byte[] bytes = null;

            using (MemoryStream stream = new MemoryStream(8*1024))
            {
                BinaryWriter writer = new BinaryWriter(stream);

                // Set the default formatting to binary so we can write the fields
                _format = CaptureServerUtility.SerializationFormat.Binary;

                // Re-initialize our internal structures
                _dictionaryTextSubIdToFilePosition.Clear();
                _dictionaryImageFilmStripSubIdToFilePosition.Clear();
                _filePositionImageFinal = 0;

                // Write the start of record, this will also populate the seek pointers
                WriteStartOfRecord(writer);

                // Write each text capture data
                ushort countCaptures = (ushort)CountTextCaptureData;
                writer.Write(countCaptures);
                if (0 < countCaptures)
                {
                    for (ushort i = 0; i < countCaptures; ++i)
                    {
                        TextCaptureData textCaptureData = _listTextCaptureData[i];
                        // Keyed by the item's own SubId, not by its list index. Two items with the
                        // same SubId leave one table entry, and the later item's offset wins.
                        _dictionaryTextSubIdToFilePosition[textCaptureData.SubId] = stream.Position;
                        textCaptureData.Write(writer);
                    }
                }

                // Write each image (film strip) capture data
                countCaptures = (ushort)CountImageFilmStripCaptureData;
                writer.Write(countCaptures);
                if (0 < countCaptures)
                {
                    for (ushort i = 0; i < countCaptures; ++i)
                    {
                        ImageCaptureData imageCaptureData = _listImageFilmStripCaptureData[i];
                        _dictionaryImageFilmStripSubIdToFilePosition[imageCaptureData.SubId] = stream.Position;
                        imageCaptureData.Write(writer);
                    }
                }

                // Write image (final) capture data
                if (_imageFinalCaptureData != null)
                {
                    _filePositionImageFinal = stream.Position;
                    _imageFinalCaptureData.Write(writer);
                }

                BinaryFileUtility.WriteEndOfRecord(writer);
                // Length of the whole record up to and including its end-of-record marker. The
                // header rewrite that follows does not change it, because the header has the same
                // size on both passes.
                _totalDataLength = (int)stream.Position;

                // Seek to the top and rewrite the preamble to have the actual start position of the image
                stream.Seek(0, SeekOrigin.Begin);
                // Second header pass. Without it the stored record would keep empty seek tables
                // and a final-image position of 0, and the seeking readers would find nothing.
                WriteStartOfRecord(writer);

                bytes = stream.ToArray();

                stream.Close();
            }

            if (isCompressed)
            {
                // Only the returned bytes are compressed. _totalDataLength and the stored
                // positions still describe the uncompressed layout.
                bytes = CompressionUtility.Compress(bytes);
            }

            return bytes;
        }
    }
}
