using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// This class establishes the BackEnd record layout for the SyntheticNodeType.FtpGet traffic record type.
    /// </summary>
    public class SyntheticNodeFtpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeFtpRawData>, IRandomize
    {
        #region Constants
        /// <summary>
        /// The current FTP raw data version.
        /// </summary>
        public const byte CurrentVersionValueFTP = 2;
        public const string ClassName = "SyntheticNodeFtpRawData";

        public const string RandomizeVersionFTPKey = ClassName + ".Version";
        public const string RandomizeConnectTimeMSecKey = ClassName + "." + nameof(ConnectTimeMSec);
        public const string RandomizeDeleteFileTimeMSecKey = ClassName + "." + nameof(DeleteFileTimeMSec);
        public const string RandomizeDnsTimeMSecKey = ClassName + "." + nameof(DnsTimeMSec);
        public const string RandomizeDownloadFileSizeKey = ClassName + "." + nameof(DownloadFileSize);
        public const string RandomizeDownloadFileTimeMSecKey = ClassName + "." + nameof(DownloadFileTimeMSec);
        public const string RandomizeGetFileSizeKey = ClassName + "." + nameof(GetFileSize);
        public const string RandomizeGetFileSizeTimeMSecKey = ClassName + "." + nameof(GetFileSizeTimeMSec);
        public const string RandomizeUploadFileSizeKey = ClassName + "." + nameof(UploadFileSize);
        public const string RandomizeUploadFileTimeMSecKey = ClassName + "." + nameof(UploadFileTimeMSec);
        public const string RandomizeSslTimeMSecKey = ClassName + "." + nameof(SslTimeMSec);
        #endregion

        #region Constants - JSON Keys
        /// <summary>
        /// Sizes and timings share sub-key names, such as "Download" for both the download size and
        /// the download time. This works only because timings sit under the timings node and sizes
        /// under the byte counters node. Moving a key to the other group would make the two
        /// collide.
        /// </summary>
        private const string JsonSubKeyConnectTimeMSec = "Connect";
        private const string JsonSubKeyDeleteFileTimeMSec = "Delete";
        private const string JsonSubKeyDownloadFileSize = "Download";
        private const string JsonSubKeyDownloadFileTimeMSec = "Download";
        private const string JsonSubKeyGetFileSize = "Get";
        private const string JsonSubKeyGetFileSizeTimeMSec = "Get";
        private const string JsonSubKeyUploadFileSize = "Upload";
        private const string JsonSubKeyUploadFileSizeTimeMSec = "Upload";
        private const string JsonSubKeySslTimeMSec = "Ssl";
        #endregion
        #region Fields
        /// <summary>
        /// The FTP raw data version.
        /// </summary>
        private byte _versionFTP = CurrentVersionValueFTP;

        /// <summary>
        /// The Delete file challenge time in milliseconds.
        /// </summary>
        private int? _deleteFileTimeMSec;

        /// <summary>
        /// The DNS resolution time in milliseconds.
        /// </summary>
        private int? _dnsTimeMSec;

        /// <summary>
        /// The Download token file size in bytes.
        /// </summary>
        private int? _downloadFileSize;

        /// <summary>
        /// The Download token file challenge time in milliseconds.
        /// </summary>
        private int? _downloadFileTimeMSec;

        /// <summary>
        /// The Get token file size in bytes.
        /// </summary>
        private long? _getFileSize;

        /// <summary>
        /// The Get file size challenge time in milliseconds.
        /// </summary>
        private int? _getFileSizeTimeMSec;

        /// <summary>
        /// The Upload token file size in bytes.
        /// </summary>
        private int? _uploadFileSize;

        /// <summary>
        /// The Upload token file challenge time in milliseconds.
        /// </summary>
        private int? _uploadFileTimeMSec;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the FTP raw data version.
        /// </summary>
        /// <value>The FTP raw data version.</value>
        public byte VersionFTP
        {
            get
            {
                return _versionFTP;
            }
            private set
            {
                // Validates the version against the current one when it is assigned, by Randomize
                // and by the binary reader.
                _versionFTP = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFTP);
            }
        }

        /// <summary>
        /// Gets or sets the connect time in milliseconds.
        /// </summary>
        /// <value>The connect time in milliseconds.</value>
        public int? ConnectTimeMSec
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Delete file challenge time in milliseconds.
        /// </summary>
        /// <value>The Delete file challenge time in milliseconds.</value>
        public int? DeleteFileTimeMSec
        {
            get
            {
                return _deleteFileTimeMSec;
            }
            set
            {
                _deleteFileTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the DNS resolution time in milliseconds.
        /// </summary>
        /// <value>The DNS resolution time in milliseconds.</value>
        public int? DnsTimeMSec
        {
            get
            {
                return _dnsTimeMSec;
            }
            set
            {
                _dnsTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the Download token file size in bytes.
        /// </summary>
        /// <value>The Download token file size in bytes.</value>
        public int? DownloadFileSize
        {
            get
            {
                return _downloadFileSize;
            }
            set
            {
                _downloadFileSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the Download token file challenge time in milliseconds.
        /// </summary>
        /// <value>The Download token file challenge time in milliseconds.</value>
        public int? DownloadFileTimeMSec
        {
            get
            {
                return _downloadFileTimeMSec;
            }
            set
            {
                _downloadFileTimeMSec = value;
            }
        }

        public double? DownloadFileThroughput
        {
            // Missing size or time is passed on as 0, so the throughput is never computed from a
            // null. Whatever CalculateThroughput returns for a zero time is passed straight to
            // reports and aggregation.
            get => SyntheticUtility.CalculateThroughput(_downloadFileSize ?? 0, _downloadFileTimeMSec ?? 0);
        }

        /// <summary>
        /// Gets or sets the Get file size challenge time in milliseconds.
        /// </summary>
        /// <value>The Get file size challenge time in milliseconds.</value>
        public int? GetFileSizeTimeMSec
        {
            get
            {
                return _getFileSizeTimeMSec;
            }
            set
            {
                _getFileSizeTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the Get token file size in bytes.
        /// </summary>
        /// <value>The Get token file size in bytes.</value>
        public long? GetFileSize
        {
            get
            {
                return _getFileSize;
            }
            set
            {
                _getFileSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the SSL challenge time in milliseconds.
        /// </summary>
        /// <value>The SSL challenge time in milliseconds.</value>
        public int? SslTimeMSec
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Upload token file size in bytes.
        /// </summary>
        /// <value>The Upload token file size in bytes.</value>
        public int? UploadFileSize
        {
            get
            {
                return _uploadFileSize;
            }
            set
            {
                _uploadFileSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the Upload token file challenge time in milliseconds.
        /// </summary>
        /// <value>The Upload token file challenge time in milliseconds.</value>
        public int? UploadFileTimeMSec
        {
            get
            {
                return _uploadFileTimeMSec;
            }
            set
            {
                _uploadFileTimeMSec = value;
            }
        }
        #endregion

        #region JSON Specific
        /// <summary>
        /// This is required to write JSON
        /// </summary>
        public override byte JsonVersion
        {
            get
            {
                return CurrentVersionValueFTP;
            }
        }

        /// <summary>
        /// Handles the registered metrics for the Available partition file type reports.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var availablePartitionTestReportMetricTypes = new List<AvailablePartitionTestReportMetricType>();
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.ConnectDuration);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.DnsDuration);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.FtpGetFileSize);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.FtpDeleteDuration);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.FtpDownloadDuration);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.FtpUploadDuration);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.SslDuration);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.FtpDownloadThroughput);
                availablePartitionTestReportMetricTypes.Add(AvailablePartitionTestReportMetricType.FtpGetDuration);
                // The FTP metrics come first, followed by the base metrics. Every type listed here
                // must also be handled in GetMetricValue and AggregateMeasurement.
                availablePartitionTestReportMetricTypes.AddRange(base.RegisteredMetrics);
                return availablePartitionTestReportMetricTypes;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticNodeFtpRawData"/> class.
        /// </summary>
        public SyntheticNodeFtpRawData()
            : base()
        {
        }

        /// <summary>
        /// Copy constructor for the SyntheticNodeFtpRawData class.
        /// </summary>
        /// <param name="copyFrom">The <see cref="SyntheticNodeFtpRawData"/> class to copy from.</param>
        public SyntheticNodeFtpRawData(SyntheticNodeFtpRawData copyFrom) : base(copyFrom)
        {
            // Every field is copied, including the version. This keeps a clone's binary layout the
            // same as its source.
            _versionFTP = copyFrom._versionFTP;
            ConnectTimeMSec = copyFrom.ConnectTimeMSec;
            _deleteFileTimeMSec = copyFrom._deleteFileTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _downloadFileSize = copyFrom._downloadFileSize;
            _downloadFileTimeMSec = copyFrom._downloadFileTimeMSec;
            _getFileSize = copyFrom._getFileSize;
            _getFileSizeTimeMSec = copyFrom._getFileSizeTimeMSec;
            SslTimeMSec = copyFrom.SslTimeMSec;
            _uploadFileSize = copyFrom._uploadFileSize;
            _uploadFileTimeMSec = copyFrom._uploadFileTimeMSec;
        }
        #endregion

        #region Structure Handling
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base structure parameters are always asked for at version 4, whatever FTP
            // version is requested. Only the FTP part varies with the version argument.
            var baseParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, baseParameters, CurrentVersionValueFTP, RandomizeVersionFTPKey);
        }

        /// <summary>
        /// The version parameter defaults to the current FTP version. This way randomized records
        /// include the version 2 fields unless the parameters say otherwise.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionFTP = new RandomizeParameter(RandomizeVersionFTPKey, CurrentVersionValueFTP);

        /// <summary>
        /// Each randomized timing and size defaults to the range 1 to 10. Callers can override
        /// these through the parameters dictionary under the matching key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeDeleteFileTimeMSec = new RandomizeParameter(RandomizeDeleteFileTimeMSecKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeDownloadFileSize = new RandomizeParameter(RandomizeDownloadFileSizeKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeDownloadFileTimeMSec = new RandomizeParameter(RandomizeDownloadFileTimeMSecKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeGetFileSize = new RandomizeParameter(RandomizeGetFileSizeKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeGetFileSizeTimeMSec = new RandomizeParameter(RandomizeGetFileSizeTimeMSecKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeUploadFileSize = new RandomizeParameter(RandomizeUploadFileSizeKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeUploadFileTimeMSec = new RandomizeParameter(RandomizeUploadFileTimeMSecKey, minimum: 1, maximum: 10);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, minimum: 1, maximum: 10);
        #endregion

        #region Base Implementation
        /// <summary>
        /// Creates a copy of this class.
        /// </summary>
        /// <returns>A copy of this class.</returns>
        public override object Clone()
        {
            return new SyntheticNodeFtpRawData(this);
        }

        /// <summary>
        /// Writes the FTP test run raw data class to the <see cref="BinaryWriter"/>, except the end of record indicator.
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/> to write the data to.</param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // Write the version information
            writer.Write(ValidateVersionForWriting(ref _versionFTP, CurrentVersionValueFTP));

            // Write the base measurements
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            // The field order here is the binary layout, and ReadNoEndOfRecord reads in exactly
            // this order. New fields can only be appended behind a new version check; reordering
            // breaks every stored record.
            BinaryFileUtility.WriteNullable(writer, _uploadFileSize);
            BinaryFileUtility.WriteNullable(writer, _uploadFileTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _getFileSize);
            BinaryFileUtility.WriteNullable(writer, _getFileSizeTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _downloadFileSize);
            BinaryFileUtility.WriteNullable(writer, _downloadFileTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _deleteFileTimeMSec);
            // Connect and SSL times are written only when the version is above 1, so a record
            // stamped version 1 drops them. The reader checks the same version test, and the two
            // must stay in step or every later field in the stream is read out of place.
            if (_versionFTP > 1)
            {
                // These were added in version 2
                BinaryFileUtility.WriteNullable(writer, ConnectTimeMSec);
                BinaryFileUtility.WriteNullable(writer, SslTimeMSec);
            }
        }

        /// <summary>
        /// Reads the FTP test run raw data class to the <see cref="BinaryReader"/>, except the end of record indicator.
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/> to read the data from.</param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // Read the version information.
            VersionFTP = reader.ReadByte();

            // Read the base measurements
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            // These reads must follow the same order as the writes in WriteNoEndOfRecord: DNS,
            // upload size and time, get size and time, download size and time, delete time.
            BinaryFileUtility.ReadNullable(reader, out _uploadFileSize);
            BinaryFileUtility.ReadNullable(reader, out _uploadFileTimeMSec);
            // The get file size is stored as a long while the other sizes are ints, so its binary
            // width differs. Changing either side's type shifts the fields that follow.
            BinaryFileUtility.ReadNullable(reader, out _getFileSize);
            BinaryFileUtility.ReadNullable(reader, out _getFileSizeTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _downloadFileSize);
            BinaryFileUtility.ReadNullable(reader, out _downloadFileTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _deleteFileTimeMSec);
            // This branch uses the version byte read from the stream, not the current version.
            // Without it, version 1 records would read two more values than were written and would
            // run into the end-of-record data.
            if (_versionFTP > 1)
            {
                // These were added in version 2
                BinaryFileUtility.ReadNullable(reader, out int? tmp);
                ConnectTimeMSec = tmp;
                BinaryFileUtility.ReadNullable(reader, out tmp);
                SslTimeMSec = tmp;
            }
        }

        /// <summary>
        /// Writes the data to the dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary to write to.</param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Write the base measurements
            base.Write(dictionary);

            // Write the measurements
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            // Only fields that have a value are written, so a null field is left out rather than
            // written as zero. On read, a missing key leaves the current value as it is.
            if (ConnectTimeMSec.HasValue) timings[JsonSubKeyConnectTimeMSec] = new JsonObject(ConnectTimeMSec.Value);
            if (_deleteFileTimeMSec.HasValue) timings[JsonSubKeyDeleteFileTimeMSec] = new JsonObject(_deleteFileTimeMSec.Value);
            if (_dnsTimeMSec.HasValue) timings[JsonSubKeyDnsTimeMSec] = new JsonObject(_dnsTimeMSec.Value);
            if (_downloadFileTimeMSec.HasValue) timings[JsonSubKeyDownloadFileTimeMSec] = new JsonObject(_downloadFileTimeMSec.Value);
            if (_getFileSizeTimeMSec.HasValue) timings[JsonSubKeyGetFileSizeTimeMSec] = new JsonObject(_getFileSizeTimeMSec.Value);
            if (SslTimeMSec.HasValue) timings[JsonSubKeySslTimeMSec] = new JsonObject(SslTimeMSec.Value);
            if (_uploadFileTimeMSec.HasValue) timings[JsonSubKeyUploadFileSizeTimeMSec] = new JsonObject(_uploadFileTimeMSec.Value);

            IDictionary<string, JsonObject> byteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
            if (_downloadFileSize.HasValue) byteCounters[JsonSubKeyDownloadFileSize] = new JsonObject(_downloadFileSize.Value);
            if (_getFileSize.HasValue) byteCounters[JsonSubKeyGetFileSize] = new JsonObject(_getFileSize.Value);
            if (_uploadFileSize.HasValue) byteCounters[JsonSubKeyUploadFileSize] = new JsonObject(_uploadFileSize.Value);
        }

        /// <summary>
        /// Reads the data from the dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary to read from.</param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // Read the base measurements
            base.Read(dictionary);

            // Read the timings
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (timings != null)
            {
                // A value is taken only if the key exists and holds an integer. Anything else is
                // skipped quietly, and the field keeps what it had before, so reading into a used
                // instance without Clear can leave old values in place.
                if (timings.TryGetValue(JsonSubKeyConnectTimeMSec, out JsonObject jsonValue) && jsonValue.IsInteger) ConnectTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
                if (timings.TryGetValue(JsonSubKeyDeleteFileTimeMSec, out jsonValue) && jsonValue.IsInteger) _deleteFileTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
                if (timings.TryGetValue(JsonSubKeyDnsTimeMSec, out jsonValue) && jsonValue.IsInteger) _dnsTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
                if (timings.TryGetValue(JsonSubKeyDownloadFileTimeMSec, out jsonValue) && jsonValue.IsInteger) _downloadFileTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
                if (timings.TryGetValue(JsonSubKeyGetFileSizeTimeMSec, out jsonValue) && jsonValue.IsInteger) _getFileSizeTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
                if (timings.TryGetValue(JsonSubKeySslTimeMSec, out jsonValue) && jsonValue.IsInteger) SslTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
                if (timings.TryGetValue(JsonSubKeyUploadFileSizeTimeMSec, out jsonValue) && jsonValue.IsInteger) _uploadFileTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
            }

            // Read the measurements
            IDictionary<string, JsonObject> byteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (byteCounters != null)
            {
                if (byteCounters.TryGetValue(JsonSubKeyDownloadFileSize, out JsonObject jsonValue) && jsonValue.IsInteger) _downloadFileSize = MathUtility.ValidateInt(jsonValue.IntegerObject);
                // Only the get file size is validated as a long, matching the type of its field.
                // The other values go through ValidateInt.
                if (byteCounters.TryGetValue(JsonSubKeyGetFileSize, out jsonValue) && jsonValue.IsInteger) _getFileSize = MathUtility.ValidateLong(jsonValue.IntegerObject);
                if (byteCounters.TryGetValue(JsonSubKeyUploadFileSize, out jsonValue) && jsonValue.IsInteger) _uploadFileSize = MathUtility.ValidateInt(jsonValue.IntegerObject);
            }
        }

        /// <summary>
        /// Writes the data to the xml document.
        /// </summary>
        /// <param name="parent">The xml element to write to.</param>
        /// <param name="document">The xml document containing the element.</param>
        public override void Write(System.Xml.XmlNode parent, System.Xml.XmlDocument document)
        {
            // Write the base measurements
            base.Write(parent, document);

            // Write the measurements
            System.Xml.XmlNode timings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            // The XML layout reuses the JSON group and sub-key names, so the JSON and XML forms
            // have the same shape.
            if (ConnectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyConnectTimeMSec, ConnectTimeMSec.Value);
            if (_deleteFileTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyDeleteFileTimeMSec, _deleteFileTimeMSec.Value);
            if (_dnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyDnsTimeMSec, _dnsTimeMSec.Value);
            if (_downloadFileTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyDownloadFileTimeMSec, _downloadFileTimeMSec.Value);
            if (_getFileSizeTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyGetFileSizeTimeMSec, _getFileSizeTimeMSec.Value);
            if (SslTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeySslTimeMSec, SslTimeMSec.Value);
            if (_uploadFileTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyUploadFileSizeTimeMSec, _uploadFileTimeMSec.Value);

            // Write the measurements
            System.Xml.XmlNode byteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
            if (_downloadFileSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeyDownloadFileSize, _downloadFileSize.Value);
            if (_getFileSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeyGetFileSize, _getFileSize.Value);
            if (_uploadFileSize.HasValue) XmlUtility.GetXmlNodeForWritingValue(byteCounters, document, JsonSubKeyUploadFileSize, _uploadFileSize.Value);
        }

        /// <summary>
        /// Reads the data from the xml element.
        /// </summary>
        /// <param name="parent">The xml element to read from.</param>
        public override void Read(System.Xml.XmlNode parent)
        {
            // Read the base measurements
            base.Read(parent);

            // Read the timings
            System.Xml.XmlNode timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            // If the timings node is missing, every timing keeps its previous value. The same
            // holds for byte counters.
            if (timings != null)
            {
                System.Xml.XmlNode node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyConnectTimeMSec);
                if (node != null) ConnectTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyDeleteFileTimeMSec);
                if (node != null) _deleteFileTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyDnsTimeMSec);
                if (node != null) _dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyDownloadFileTimeMSec);
                if (node != null) _downloadFileTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyGetFileSizeTimeMSec);
                if (node != null) _getFileSizeTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeySslTimeMSec);
                if (node != null) SslTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyUploadFileSizeTimeMSec);
                if (node != null) _uploadFileTimeMSec = XmlUtility.GetXmlNodeInt(node);
            }

            // Read the measurements
            System.Xml.XmlNode byteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (byteCounters != null)
            {
                System.Xml.XmlNode node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeyDownloadFileSize);
                if (node != null) _downloadFileSize = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeyGetFileSize);
                // The get file size is read as a long here, matching the JSON and binary forms.
                if (node != null) _getFileSize = XmlUtility.GetXmlNodeLong(node);
                node = XmlUtility.GetXmlNodeForReading(byteCounters, JsonSubKeyUploadFileSize);
                if (node != null) _uploadFileSize = XmlUtility.GetXmlNodeInt(node);
            }
        }

        /// <summary>
        /// Determines whether a record object is equal to this record object.
        /// </summary>
        /// <param name="other">The record object to compare with current record object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="object"/> is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // Any other raw data subtype returns false before the typed comparison runs.
            return other is SyntheticNodeFtpRawData && Equals((SyntheticNodeFtpRawData)other);
        }
        #endregion

        #region SyntheticNodeRawDataFtp Implementation
        /// <summary>
        /// Determines whether a <see cref="SyntheticNodeFtpRawData"/> object is equal to this <see cref="SyntheticNodeFtpRawData"/> object.
        /// </summary>
        /// <param name="other">The <see cref="SyntheticNodeFtpRawData"/> object to compare with current <see cref="SyntheticNodeFtpRawData"/> object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="SyntheticNodeFtpRawData"/> object is equal to the current <see cref="SyntheticNodeFtpRawData"/> object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(SyntheticNodeFtpRawData other)
        {
            // Null and zero count as equal, because every nullable is compared through "?? 0". A
            // record with no DNS time therefore equals one whose DNS time is 0. The values are
            // compared whether or not either side was read from binary.
            return (base.Equals(other)) &&
                  (ConnectTimeMSec ?? 0).Equals(other.ConnectTimeMSec ?? 0) &&
                  (_deleteFileTimeMSec ?? 0).Equals(other._deleteFileTimeMSec ?? 0) &&
                  (_dnsTimeMSec ?? 0).Equals(other._dnsTimeMSec ?? 0) &&
                  (_downloadFileSize ?? 0).Equals(other._downloadFileSize ?? 0) &&
                  (_downloadFileTimeMSec ?? 0).Equals(other._downloadFileTimeMSec ?? 0) &&
                  (_getFileSize ?? 0).Equals(other._getFileSize ?? 0) &&
                  (_getFileSizeTimeMSec ?? 0).Equals(other._getFileSizeTimeMSec ?? 0) &&
                  (SslTimeMSec ?? 0).Equals(other.SslTimeMSec ?? 0) &&
                  (_uploadFileSize ?? 0).Equals(other._uploadFileSize ?? 0) &&
                  (_uploadFileTimeMSec ?? 0).Equals(other._uploadFileTimeMSec ?? 0);
        }
        #endregion

        #region ICloneable implementation
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is set through the property so it is validated, and it must be set
            // before the check below. Connect and SSL times are filled only for versions above 1,
            // which matches what the binary writer would store.
            VersionFTP = RandomizeUtility.RandomByte(parameters, RandomizeVersionFTP);
            _deleteFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDeleteFileTimeMSec);
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            _downloadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeDownloadFileSize);
            _downloadFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDownloadFileTimeMSec);
            _getFileSize = RandomizeUtility.RandomLong(parameters, RandomizeGetFileSize);
            _getFileSizeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeGetFileSizeTimeMSec);
            _uploadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeUploadFileSize);
            _uploadFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeUploadFileTimeMSec);
            // On version 1, connect and SSL times are not touched and keep their earlier values.
            // This keeps round-trip comparisons consistent, because the binary form drops them.
            if (VersionFTP > 1)
            {
                ConnectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                SslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
            }
        }

        /// <summary>
        /// Clears all data in the class and initializes the data to empty state.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            // Clear sets every measurement to null, not zero, so none of them are serialised until
            // they are set again. The version is left unchanged.
            ConnectTimeMSec = new int?();
            _deleteFileTimeMSec = new int?();
            _dnsTimeMSec = new int?();
            _downloadFileSize = new int?();
            _downloadFileTimeMSec = new int?();
            _getFileSize = new long?();
            _getFileSizeTimeMSec = new int?();
            _uploadFileSize = new int?();
            _uploadFileTimeMSec = new int?();
            SslTimeMSec = new int?();
        }
        #endregion

        #region ISyntheticNodeRawData Implementation
        /// <summary>
        /// Updates the record with the SyntheticNodeFtp test results data.
        /// </summary>
        /// <param name="data">The SyntheticNodeFtp test results data to update from.</param>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Results of any other type are ignored, and the record stays exactly as it was,
            // including its base part.
            if (!(data is SyntheticNodeFtpTestResultsData syntheticNodeFtpTestResultsData))
            {
                return;
            }

            base.Update(data, useTransactionValue);

            FtpData ftpData = syntheticNodeFtpTestResultsData.Ftp;

            // Update the base measurements
            _dnsTimeMSec = ftpData.DnsTimeMSecNormalized;
            
            if (!ftpData.HasDnsFailure)
            {
                // A raw time of 0 means the step did not run. The size and the normalised time are
                // then left as they were, so a skipped step stays null in a fresh record.
                if (ftpData.UploadFileTimeMSec != 0)
                {
                    _uploadFileSize = ftpData.UploadFileSize;
                    _uploadFileTimeMSec = ftpData.UploadFileTimeMSecNormalized;
                }

                if (ftpData.GetFileSizeTimeMSec != 0)
                {
                    _getFileSize = ftpData.GetFileSize;
                    _getFileSizeTimeMSec = ftpData.GetFileSizeTimeMSecNormalized;
                }

                if (ftpData.DownloadFileTimeMSec != 0)
                {
                    _downloadFileSize = ftpData.DownloadFileSize;
                    _downloadFileTimeMSec = ftpData.DownloadFileTimeMSecNormalized;
                }

                if (ftpData.DeleteFileTimeMSec != 0)
                {
                    _deleteFileTimeMSec = ftpData.DeleteFileTimeMSecNormalized;
                }

                if (ftpData.ConnectTimeMsec != 0)
                {
                    ConnectTimeMSec = ftpData.ConnectTimeMsecNormalized;
                }

                if (ftpData.SslTimeMsec != 0)
                {
                    SslTimeMSec = ftpData.SslTimeMsecNormalized;
                }
            }
        }

        /// <summary>
        /// This method will extract the desired metric value from the current object.
        /// </summary>
        /// <param name="metricType">This is the metric type to extract the value from.</param>
        /// <param name="helperData">This is a helper data to allow proper calculations. For example if metric uses a Unit Provider properties this will help.</param>
        /// <returns>Null if value was not set or cannot be calculated, otherwise the value of the requested metric.</returns>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Returns null for any metric whose field is unset. Types this class does not handle
            // go to the base.
            double? retVal = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectDuration:
                    retVal = ConnectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.DnsDuration:
                    retVal = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.FtpGetFileSize:
                    retVal = _getFileSize;
                    break;
                case AvailablePartitionTestReportMetricType.FtpDeleteDuration:
                    retVal = _deleteFileTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.FtpDownloadDuration:
                    retVal = _downloadFileTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.FtpUploadDuration:
                    retVal = _uploadFileTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.SslDuration:
                    retVal = SslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.FtpDownloadThroughput:
                    retVal = DownloadFileThroughput;
                    break;
                case AvailablePartitionTestReportMetricType.FtpGetDuration:
                    retVal = _getFileSizeTimeMSec;
                    break;
                default:
                    retVal = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// This method will use the current object and a specific measurement type to aggregate the 
        /// data into the measurement record. We need this function to handle grouping of the same 
        /// test results data based on their node, url, or/and any other criteria.
        /// </summary>
        /// <param name="measurement">This is the measurement object into which we want to aggregate the data.</param>
        /// <param name="metricType">This is the type of metric we want to handle.</param>
        /// <param name="helperData">This is a helper data to allow proper calculations. For example if metric uses a Unit Provider properties this will help.</param>
        /// <returns>Returns true if aggregation succeeded or false otherwise.</returns>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Each FTP metric is passed on to the base aggregation with its field. Unknown metric
            // types fall through to the base implementation.
            bool retVal = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ConnectDuration:
                    retVal = AggregateMeasurement(measurement, ConnectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.DnsDuration:
                    retVal = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.FtpGetFileSize:
                    retVal = AggregateMeasurement(measurement, _getFileSize);
                    break;
                case AvailablePartitionTestReportMetricType.FtpDeleteDuration:
                    retVal = AggregateMeasurement(measurement, _deleteFileTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.FtpDownloadDuration:
                    retVal = AggregateMeasurement(measurement, _downloadFileTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.FtpUploadDuration:
                    retVal = AggregateMeasurement(measurement, _uploadFileTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.SslDuration:
                    retVal = AggregateMeasurement(measurement, SslTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.FtpDownloadThroughput:
                    retVal = AggregateMeasurement(measurement, DownloadFileThroughput);
                    break;
                case AvailablePartitionTestReportMetricType.FtpGetDuration:
                    retVal = AggregateMeasurement(measurement, _getFileSizeTimeMSec);
                    break;
                default:
                    retVal = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return retVal;
        }

        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            // Keywords are matched without regard to case. The lower-cased keyword is also what
            // reaches the base handler.
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "timingdns":
                    // A null value gives an empty string rather than null, so a known keyword
                    // always counts as handled. The number uses the current culture, unlike the
                    // monitor table.
                    result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "byteupload":
                    result = _uploadFileSize.HasValue ? _uploadFileSize.Value.ToString() : string.Empty;
                    break;
                case "timingupload":
                    result = _uploadFileTimeMSec.HasValue ? _uploadFileTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "byteget":
                    result = _getFileSize.HasValue ? _getFileSize.Value.ToString() : string.Empty;
                    break;
                case "timingget":
                    result = _getFileSizeTimeMSec.HasValue ? _getFileSizeTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "bytedownload":
                    result = _downloadFileSize.HasValue ? _downloadFileSize.Value.ToString() : string.Empty;
                    break;
                case "timingdownload":
                    result = _downloadFileTimeMSec.HasValue ? _downloadFileTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingdelete":
                    result = _deleteFileTimeMSec.HasValue ? _deleteFileTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingconnect":
                    result = ConnectTimeMSec.HasValue ? ConnectTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingssl":
                    result = SslTimeMSec.HasValue ? SslTimeMSec.Value.ToString() : string.Empty;
                    break;
                default:
                    // Let the base handle it
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            // The macro is handled when a result was produced, either here or by the base.
            return result != null;
        }
        #endregion

        #region Monitoring
        /// <summary>
        /// Gets the monitor header additional implementation for the FTP.
        /// </summary>
        /// <param name="format">The monitor format.</param>
        /// <returns>The header content.</returns>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));

            // The header cells must stay in the same order as the data cells in
            // GetMonitorContentAdditional.
            writer.Th("DNS<br/>Time").Th("Upload-File<br/>Size").Th("Upload-File<br/>Time").Th("Get-File<br/>Size").Th("Get-File<br/>Size-Time").Th("Download-File<br/>Size").Th("Download-File<br/>Time")
               .Th("Delete-File<br/>Time").Th("Connect<br/>Time").Th("SSL<br/>Time");
            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content additional implementation for the FTP.
        /// </summary>
        /// <returns></returns>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format));

            // Numbers use the invariant "n0" format, for example 12345 becomes "12,345". An unset
            // value shows as a non-breaking space so the table cell still appears.
            writer.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").Td(_uploadFileSize.HasValue ? _uploadFileSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
               .Td(_uploadFileTimeMSec.HasValue ? _uploadFileTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").Td(_getFileSize.HasValue ? _getFileSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
               .Td(_getFileSizeTimeMSec.HasValue ? _getFileSizeTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").Td(_downloadFileSize.HasValue ? _downloadFileSize.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
               .Td(_downloadFileTimeMSec.HasValue ? _downloadFileTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").Td(_deleteFileTimeMSec.HasValue ? _deleteFileTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
               .Td(ConnectTimeMSec.HasValue ? ConnectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;").Td(SslTimeMSec.HasValue ? SslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;");
            return writer.ToString();
        }
        #endregion
    }
}
