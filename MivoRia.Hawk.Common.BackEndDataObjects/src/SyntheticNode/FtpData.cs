/*
 * Holds the result of one FTP probe: the target URL, resolved address, an error code, and the
 * timing and size of each phase (DNS, connect, SSL, upload, get-file-size, download, delete), plus
 * an overall span. The same fields are written out as a binary record, a JSON array, a CSV row and
 * an HTML table row. Each format appends the version 2 span-in-milliseconds field and the version
 * 3 connect and SSL times only when Version is high enough. Readers must consume fields in exactly
 * the order the writers emit them. Static classifiers map an error code to the phase that failed.
 * Randomize uses those classifiers to decide which phases get sample values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using static MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// ftp back end data object
    /// </summary>
    [Serializable]
    [DataContract]
    public class FtpData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<FtpData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
    {
        #region Const        

        /// <summary>
        /// Highest record layout this class writes and reads; CurrentVersion reports it, and each
        /// Version &gt; 1 or &gt; 2 test in the serializers selects fields up to this level.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Element counts of the JSON array per version: version 1 has 13 (version, URL, address,
        /// error, eight timings and sizes, span), version 2 adds span milliseconds for 14, version
        /// 3 adds connect and SSL times for 15.
        /// </summary>
        private const int JsonSizeV1 = 13;
        private const int JsonSizeV2 = 14;
        private const int JsonSizeV3 = 15;

        #endregion // Const        

        #region Static

        /// <summary>
        /// Each parameter pairs one of the key constants below with the default values or range
        /// handed to RandomizeUtility; the keys are constants, so declaring them after these
        /// initializers is fine.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Candidate address strings, parsed with IPAddress.TryParse in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, "192.168.1.1", "203.0.113.56", "127.0.0.1");
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeDeleteFileTimeMSec = new RandomizeParameter(RandomizeDeleteFileTimeMSecKey, 1, 500);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);
        /// <summary>
        /// Candidate URLs parsed into _urlCompact by Randomize; ftps and sftp schemes are included
        /// so IsFtps and IsSftp can both come out true on generated data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeName = new RandomizeParameter(RandomizeNameKey,
           "ftp://ftp.monitor.example",
           "ftp://www.xyz.com",
           "ftp://www.abc.com",
           "ftp://ftp.monitor.example",
           "ftps://www.secure.com",
           "sftp://sftp-server.example"
        );
        private static readonly RandomizeParameter RandomizeGetFileSize = new RandomizeParameter(RandomizeGetFileSizeKey, 32, 1400);
        private static readonly RandomizeParameter RandomizeGetFileSizeTimeMSec = new RandomizeParameter(RandomizeGetFileSizeTimeMSecKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeUploadFileSize = new RandomizeParameter(RandomizeUploadFileSizeKey, 1000, 100000);
        private static readonly RandomizeParameter RandomizeUploadFileTimeMSec = new RandomizeParameter(RandomizeUploadFileTimeMSecKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeDownloadFileSize = new RandomizeParameter(RandomizeDownloadFileSizeKey, 1000, 100000);
        private static readonly RandomizeParameter RandomizeDownloadFileTimeMSec = new RandomizeParameter(RandomizeDownloadFileTimeMSecKey, 1, 1000);
        /// <summary>
        /// Raw error values that Randomize casts to AvailableFtpErrorCode; the category each one
        /// falls into decides which phase timings stay zero in the generated record.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 23, 16, 35, 7, 5);    
        private static readonly RandomizeParameter RandomizeSpan = new RandomizeParameter(RandomizeSpanKey, 1, 1000);

        public const string RandomizeVersionKey = "FtpData.Version";
        public const string RandomizeAddressKey = "FtpData.Address";
        public const string RandomizeConnectTimeMSecKey = "FtpData.ConnectTimeMSec";
        public const string RandomizeDeleteFileTimeMSecKey = "FtpData.DeleteFileTimeMSec";
        public const string RandomizeDnsTimeMSecKey = "FtpData.DnsTimeMSec";
        public const string RandomizeNameKey = "FtpData.Name";
        public const string RandomizeErrorCodeKey = "FtpData.ErrorCode";
        public const string RandomizeDownloadFileSizeKey = "FtpData.DownloadFileSize";
        public const string RandomizeDownloadFileTimeMSecKey = "FtpData.DownloadFileTimeMSec";
        public const string RandomizeGetFileSizeKey = "FtpData.GetFileSize";
        public const string RandomizeGetFileSizeTimeMSecKey = "FtpData.GetFileSizeTimeMSec";
        public const string RandomizeUploadFileSizeKey = "FtpData.UploadFileSize";
        public const string RandomizeUploadFileTimeMSecKey = "FtpData.UploadFileTimeMSec";
        public const string RandomizeSpanKey = "FtpData.Span";
        public const string RandomizeSslTimeMSecKey = "FtpData.SslTimeMSec";

        /// <summary>
        /// Gets version type of output field requested while exporting data from dictionary
        /// </summary>
        /// <param name="version">The version id</param>
        /// <param name="parameters">Field dictionary from which this data is returned</param>
        /// <returns>Parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, supplying this class's current version and the key
            // under which the version parameter is stored.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static string GetCsvHeader()
        {
            // Fourteen columns ending in CRLF, in the same order that Write(TextFile) emits its
            // fields; adding a field means changing both.
            return "name,address,error,dns-time,upload-file-size,upload-time,get-file-size,get-file-size-time,download-file-size,download-file-time,delete-file-time,span,connect-time,ssl-time\r\n";
        }

        /// <summary>
        /// True for TCP connect, login, secure-channel, user-initiated and Unknown codes; Randomize
        /// skips every phase after DNS when this holds.
        /// </summary>
        public static bool IsErrorConnection(int errorCode)
        {
            var retVal = false;

            // The int is cut to its low byte before the enum cast, so for example 0x105 is
            // classified the same as 0x05.
            var eErrorCode = (AvailableFtpErrorCode)(byte)errorCode;

            switch (eErrorCode)
            {
                    // Tcp Connect Failures

                    case AvailableFtpErrorCode.TcpConnectionMode:
                    case AvailableFtpErrorCode.TcpConnectionRefused:
                    case AvailableFtpErrorCode.TcpTimeOut:
                    case AvailableFtpErrorCode.TcpUnknown:

                    // ftp-login command failures

                    case AvailableFtpErrorCode.FtpLoginAccessDenied:
                    case AvailableFtpErrorCode.FtpLoginNoSuchUsr:
                    case AvailableFtpErrorCode.FtpLoginPasswordInvalid:
                    case AvailableFtpErrorCode.FtpLoginUnknown:

                    // Secure ftp failures

                    case AvailableFtpErrorCode.SecurityHandshakeFailed:
                    case AvailableFtpErrorCode.CouldNotCreateConnectionStreams:
                    case AvailableFtpErrorCode.UserInitiated:

                    // Unknown counts as a connection failure; since the ErrorCode setter turns any
                    // undefined value into Unknown, a bad code assigned through the property lands
                    // in this category.
                    case AvailableFtpErrorCode.Unknown:

                        retVal = true;

                        break;
            }

            return retVal;
        }

        /// <summary>
        /// True only for the four delete-file codes; uses the same low-byte cast as
        /// IsErrorConnection.
        /// </summary>
        public static bool IsErrorDeleteFile(int errorCode)
        {
            var retVal = false;

            var eErrorCode = (AvailableFtpErrorCode)(byte)errorCode;

            switch (eErrorCode)
            {
                // delete-file command failures

                case AvailableFtpErrorCode.DeleteFileFailed:
                case AvailableFtpErrorCode.DeleteFileNoSuchFileOrDirectory:
                case AvailableFtpErrorCode.DeleteFileAccessDenied:
                case AvailableFtpErrorCode.DeleteFileUnknown:
                    retVal = true;

                    break;
            }

            return retVal;
        }

        public static bool IsErrorDns(int errorCode)
        {
            // Compares the whole int with no byte cast, so only the exact DnsLookupFailed value
            // matches.
            return (errorCode == (int)(AvailableFtpErrorCode.DnsLookupFailed));
        }

        public static bool IsErrorGetFileSize(int errorCode)
        {
            var retVal = false;

            var eErrorCode = (AvailableFtpErrorCode)(byte)errorCode;
            switch (eErrorCode)
            {
                // get-file-size command failures

                case AvailableFtpErrorCode.SizeFailed:
                case AvailableFtpErrorCode.SizeNoSuchFileOrDirectory:
                case AvailableFtpErrorCode.SizeAccessDenied:
                case AvailableFtpErrorCode.SizeUnknown:
                    retVal = true;

                    break;
            }

            return retVal;
        }

        public static bool IsErrorDownload(int errorCode)
        {
            var retVal = false;

            var eErrorCode = (AvailableFtpErrorCode)(byte)errorCode;
            switch (eErrorCode)
            {
                // download command failures

                case AvailableFtpErrorCode.TransferFailed:
                case AvailableFtpErrorCode.TransferNoSuchFileOrDirectory:
                case AvailableFtpErrorCode.TransferAccessDenied:
                case AvailableFtpErrorCode.TransferPipeFailed:
                case AvailableFtpErrorCode.TransferPassiveTryinInterrupted:
                case AvailableFtpErrorCode.TransferUnknown:
                    retVal = true;

                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Takes the enum directly, so no int-to-byte narrowing happens here.
        /// </summary>
        public static bool IsErrorObjectContentSystem(AvailableFtpErrorCode errorCode)
        {
            return (errorCode == AvailableFtpErrorCode.ObjectContentSystemError);
        }

        /// <summary>
        /// True for the five page-content codes; Randomize does not consult this category.
        /// </summary>
        public static bool IsErrorPageContent(int errorCode)
        {
            var retVal = false;

            var eErrorCode = (AvailableFtpErrorCode)(byte)errorCode;
            switch (eErrorCode)
            {
                case AvailableFtpErrorCode.PageContentBufferTooLarge:
                case AvailableFtpErrorCode.PageContentBufferTooSmall:
                case AvailableFtpErrorCode.PageContentDoesNotMatch:
                case AvailableFtpErrorCode.PageContentStreamCorrupt:
                case AvailableFtpErrorCode.PageContentStreamRead:
                    retVal = true;

                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Upload covers both the STOR and the append command failures.
        /// </summary>
        public static bool IsErrorUpload(int errorCode)
        {
            var retVal = false;

            var eErrorCode = (AvailableFtpErrorCode)(byte)errorCode;
            switch (eErrorCode)
            {
                // upload command failures

                case AvailableFtpErrorCode.StorFailed:
                case AvailableFtpErrorCode.StorNoSuchFileOrDirectory:
                case AvailableFtpErrorCode.StorAccessDenied:

                // append command failures

                case AvailableFtpErrorCode.AppendFailed:
                case AvailableFtpErrorCode.AppendNoSuchFileOrDirectory:
                case AvailableFtpErrorCode.AppendAccessDenied:
                    retVal = true;

                    break;
            }

            return retVal;
        }

        #endregion // Static     
       
        #region Member variables

        /// <summary>
        /// Written as a single byte in the binary format; both Read methods assign this field
        /// directly, so the setter's mapping of undefined values to Unknown does not apply to
        /// deserialized data.
        /// </summary>
        private AvailableFtpErrorCode _errorCode;

        private int _deleteFileTimeMSec;
        private int _dnsTimeMSec;
        private int _downloadFileSize;
        private int _downloadFileTimeMSec;

        /// <summary>
        /// Unlike the other sizes this is a long, and the binary format stores it as Int64.
        /// </summary>
        private long _getFileSize;
        private int _getFileSizeTimeMSec;

        private int _uploadFileSize;
        private int _uploadFileTimeMSec;

        /// <summary>
        /// May be null; every serializer writes a distinct empty marker for that case and turns it
        /// back into null on read.
        /// </summary>
        private IPAddress _address;

        /// <summary>
        /// Backs Name, IsFtps and IsSftp; all three constructors create it, and the Name setter
        /// handles the null case because serializer-driven deserialization does not run
        /// constructors.
        /// </summary>
        private UrlCompact _urlCompact;

        /// <summary>
        /// _span and _spanMSec are related but stored separately: the Span setter derives _spanMSec
        /// from _span, while the SpanMSec setter and the version 2+ readers overwrite _spanMSec
        /// alone, so the two can disagree.
        /// </summary>
        private TimeSpan _span;

        private int _spanMSec;

        /// <summary>
        /// Not serialized, copied, compared or cleared by any method here; it lives only on the
        /// instance where it was set.
        /// </summary>
        private string _downloadData;

        #endregion

        #region Properties

        [DataMember]
        public IPAddress Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Read-only projection of Address; the empty setter lets the data-contract serializer
        /// accept the member while any incoming value is discarded.
        /// </summary>
        [DataMember]
        public byte[] AddressBytes
        {
            get { return (Address != null ? Address.GetAddressBytes() : null); }
            set { }
        }

        [DataMember]
        public int ConnectTimeMsec
        {
            get;
            set;
        }

        /// <summary>
        /// Passes the raw value through the imported GetNormalizedMSec helper; each *Normalized
        /// property below follows the same pattern for its own timing.
        /// </summary>
        public int ConnectTimeMsecNormalized
        {
            get { return GetNormalizedMSec(ConnectTimeMsec); }
        }

        [DataMember]
        public int DeleteFileTimeMSec
        {
            get { return _deleteFileTimeMSec; }
            set { _deleteFileTimeMSec = value; }
        }

        public int DeleteFileTimeMSecNormalized
        {
            get { return GetNormalizedMSec(_deleteFileTimeMSec); }
        }

        [DataMember]
        public int DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        public int DnsTimeMSecNormalized
        {
            get { return GetNormalizedMSec(_dnsTimeMSec); }
        }

        [DataMember]
        public int DownloadFileSize
        {
            get { return _downloadFileSize; }
            set { _downloadFileSize = value; }
        }

        /// <summary>
        /// Size divided by normalized download milliseconds, rounded to six decimals; e.g. 50000
        /// over 250 gives 200.0 per millisecond. If either value is zero or negative the result
        /// stays 0, which also avoids dividing by zero.
        /// </summary>
        public float DownloadFileThroughput
        {
            get
            {
                var fDownloadFileThroughput = 0.0f;

                var downloadFileTimeMsecNormalized = DownloadFileTimeMSecNormalized;
                if (0 < _downloadFileSize && 0 < downloadFileTimeMsecNormalized)
                {
                    fDownloadFileThroughput = (float)Math.Round((double)_downloadFileSize / (double)(downloadFileTimeMsecNormalized), 6);
                }

                return fDownloadFileThroughput;
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int DownloadFileTimeMSec
        {
            get { return _downloadFileTimeMSec; }
            set { _downloadFileTimeMSec = value; }
        }

        public int DownloadFileTimeMSecNormalized
        {
            get { return GetNormalizedMSec(_downloadFileTimeMSec); }
        }

        /// <summary>
        /// The setter checks Enum.IsDefined and stores Unknown for any value outside the enum.
        /// </summary>
        [DataMember]
        public AvailableFtpErrorCode ErrorCode
        {
            get { return _errorCode; }
            set
            {
                if (Enum.IsDefined(typeof(AvailableFtpErrorCode), value))
                {
                    _errorCode = value;
                }
                else
                {
                    _errorCode = AvailableFtpErrorCode.Unknown;
                }
            }
        }

        [DataMember]
        public long GetFileSize
        {
            get { return _getFileSize; }
            set { _getFileSize = value; }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public int GetFileSizeTimeMSec
        {
            get { return _getFileSizeTimeMSec; }
            set { _getFileSizeTimeMSec = value; }
        }

        public int GetFileSizeTimeMSecNormalized
        {
            get { return GetNormalizedMSec(_getFileSizeTimeMSec); }
        }

        /// <summary>
        /// Each Has*Failure property runs the matching static classifier on the current error code.
        /// </summary>
        public bool HasConnectionFailure
        {
            get { return IsErrorConnection((int)_errorCode); }
        }

        public bool HasDeleteFileFailure
        {
            get { return IsErrorDeleteFile((int)_errorCode); }
        }

        public bool HasDnsFailure
        {
            get { return IsErrorDns((int)_errorCode); }
        }

        public bool HasDownloadFailure
        {
            get { return IsErrorDownload((int)_errorCode); }
        }

        public bool HasGetFileSizeFailure
        {
            get { return IsErrorGetFileSize((int)_errorCode); }
        }

        public bool HasObjectContentSystemFailure
        {
            get { return IsErrorObjectContentSystem(_errorCode); }
        }

        public bool HasPageContentFailure
        {
            get { return IsErrorPageContent((int)_errorCode); }
        }

        public bool HasUploadFailure
        {
            get { return IsErrorUpload((int)_errorCode); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public bool IsFtps
        {
            // Reads the scheme flag from the parsed URL held in _urlCompact.
            get { return _urlCompact.IsSchemeFtps; }
        }

        public bool IsSftp
        {
            get { return _urlCompact.IsSchemeSftp; }
        }

        /// <summary>
        /// The getter returns the parsed URL's full text; the setter re-parses into the existing
        /// UrlCompact in place, so a reference from UrlCompactObject sees the new URL, and it
        /// creates one when none exists yet.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _urlCompact.FullUrl; }
            set
            {
                if (_urlCompact != null)
                {
                    _urlCompact.Parse(value);
                }
                else
                {
                    _urlCompact = new UrlCompact(value);
                }
            }
        }

        [DataMember]
        public TimeSpan Span
        {
            get { return _span; }
            // Keeps _spanMSec in step by converting the new span's total seconds with
            // GetTimingMSec.
            set
            {
                _span = value;
                _spanMSec = GetTimingMSec(_span.TotalSeconds);
            }
        }

        [DataMember]
        public int SslTimeMsec
        {
            get;
            set;
        }

        public int SslTimeMsecNormalized
        {
            get { return GetNormalizedMSec(SslTimeMsec); }
        }

        public int SpanMSecNormalized
        {
            get { return GetNormalizedMSec(_spanMSec); }
        }

        [DataMember]
        public int UploadFileSize
        {
            get { return _uploadFileSize; }
            set { _uploadFileSize = value; }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public int UploadFileTimeMSec
        {
            get { return _uploadFileTimeMSec; }
            set { _uploadFileTimeMSec = value; }
        }

        public int UploadFileTimeMSecNormalized
        {
            get { return GetNormalizedMSec(_uploadFileTimeMSec); }
        }

        /// <summary>
        /// Same formula as DownloadFileThroughput, applied to the upload size and normalized upload
        /// time, with 0 when either is not positive.
        /// </summary>
        public float UploadFileThroughput
        {
            get
            {
                var fUploadFileThroughput = 0.0f;

                var uploadFileTimeMsecNormalized = UploadFileTimeMSecNormalized;
                if (0 < _uploadFileSize && 0 < uploadFileTimeMsecNormalized)
                {
                    fUploadFileThroughput = (float)Math.Round((double)_uploadFileSize / (double)(uploadFileTimeMsecNormalized), 6);
                }

                return fUploadFileThroughput;
            }
        }

        public UrlCompact UrlCompactObject
        {
            get { return _urlCompact; }
        }

        /// <summary>
        /// Sums only the four file-operation timings (get-size, upload, download, delete); DNS,
        /// connect and SSL times are left out, unlike SpanMSecFromTimings.
        /// </summary>
        public int TotalTimeMSec
        {
            get
            {
                return GetDenormalizedSumMSec(_getFileSizeTimeMSec,
                                              _uploadFileTimeMSec,
                                              _downloadFileTimeMSec,
                                              _deleteFileTimeMSec);
            }
        }

        public int TotalTimeMSecNormalized
        {
            // Feeds the already-summed total back through the same helper as a single value.
            get { return GetDenormalizedSumMSec(TotalTimeMSec); }
        }

        public string DownloadData
        {
            get { return _downloadData; }
            set { _downloadData = value; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public bool HasError
        {
            // True for any code other than None, including page-content and object-content codes
            // that no phase check in Randomize covers.
            get { return (_errorCode != AvailableFtpErrorCode.None); }
        }

        /// <summary>
        /// In this class it only sets the initial capacity of the JSON sibling list, so returning
        /// 14 for a version 1 record that holds 13 elements changes nothing in the output.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                if (Version <= 2) return JsonSizeV2;
                return JsonSizeV3;
            }
        }

        /// <summary>
        /// Setting this does not touch _span, and Span is not recomputed from it.
        /// </summary>
        [DataMember]
        public int SpanMSec
        {
            get { return _spanMSec; }
            set { _spanMSec = value; }
        }

        /// <summary>
        /// Adds all seven normalized phase timings; e.g. normalized values 10 + 20 + 30 + 100 + 5 +
        /// 200 + 15 give 380. This can be compared against SpanMSec.
        /// </summary>
        public int SpanMSecFromTimings
        {
            get
            {
                return DnsTimeMSecNormalized + SslTimeMsecNormalized + ConnectTimeMsecNormalized +
                UploadFileTimeMSecNormalized + GetFileSizeTimeMSecNormalized + DownloadFileTimeMSecNormalized +
                DeleteFileTimeMSecNormalized;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an empty UrlCompact so that Read, Clear and Randomize can call into it without a
        /// null check.
        /// </summary>
        public FtpData()
        {
            _urlCompact = new UrlCompact();
        }

        [SuppressMessage("Microsoft.Design", "CA1054")]
        public FtpData(string url, AvailableFtpErrorCode errorCode)
        {
            _errorCode = errorCode;

            if (url != null)
            {
                _urlCompact = new UrlCompact(url);
            }
            else
            {
                _urlCompact = new UrlCompact();
            }
        }

        /// <summary>
        /// Deep copy: the URL is copied through UrlCompact's copy constructor and the address is
        /// rebuilt from its bytes, so the copy shares neither object with the source. _downloadData
        /// is not carried over.
        /// </summary>
        public FtpData(FtpData copyFrom)
            : base(copyFrom)
        {
            _urlCompact = new UrlCompact(copyFrom._urlCompact);

            if (copyFrom._address != null)
                _address = new IPAddress(copyFrom._address.GetAddressBytes());

            ConnectTimeMsec = copyFrom.ConnectTimeMsec;

            _errorCode = copyFrom._errorCode;

            _deleteFileTimeMSec = copyFrom._deleteFileTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;

            _getFileSize = copyFrom._getFileSize;
            _getFileSizeTimeMSec = copyFrom._getFileSizeTimeMSec;

            _uploadFileSize = copyFrom._uploadFileSize;
            _uploadFileTimeMSec = copyFrom._uploadFileTimeMSec;
            _downloadFileSize = copyFrom._downloadFileSize;
            _downloadFileTimeMSec = copyFrom._downloadFileTimeMSec;

            _span = copyFrom._span;
            _spanMSec = copyFrom._spanMSec;
            SslTimeMsec = copyFrom.SslTimeMsec;
        }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Output follows the pattern name="…", addr=…, dns=…, span=…; address, error, each phase
        /// and the connect and SSL times appear only when set or non-zero, while span is always
        /// printed. Invariant culture keeps the formatting independent of the machine's locale.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "name=\"{0}\"", Name);

            if (_address != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", addr={0}", _address);
            }

            if (_errorCode != AvailableFtpErrorCode.None)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
            }

            if (_dnsTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", GetTimingString(_dnsTimeMSec, true));
            }

            if (_uploadFileTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", upload={0} (size={1})",
                    GetTimingString(_uploadFileTimeMSec, true), _uploadFileSize);
            }

            if (_getFileSizeTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", get={0} (size={1})",
                    GetTimingString(_getFileSizeTimeMSec, true), _getFileSize);
            }

            if (_downloadFileTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", download={0} (size={1})",
                    GetTimingString(_downloadFileTimeMSec, true), _downloadFileSize);
            }

            if (_deleteFileTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", delete={0}",
                    GetTimingString(_deleteFileTimeMSec, true));
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, ", span={0}", GetTimingString(_spanMSec, true));

            if (ConnectTimeMsec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", connect_time={0}", GetTimingString(ConnectTimeMsec, true));
            }

            if (SslTimeMsec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ssl_time={0}", GetTimingString(SslTimeMsec, true));
            }

            return sb.ToString();
        }

        public object Clone()
        {
            // Returns a deep copy built by the copy constructor.
            return new FtpData(this);
        }

        #endregion // Methods

        #region IStreamSerialization methods

        /// <summary>
        /// Field order here is the on-disk layout and must match Read exactly. Version 2+ records
        /// add the stored span milliseconds after the span, and version 3 records add the connect
        /// and SSL times. An end-of-record marker closes every record.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);

            _urlCompact.Write(writer);

            // A null address is written as a null variable-length block, which Read turns back
            // into a null address.
            BinaryFileUtility.WriteVarBinary1(writer, (_address != null ? _address.GetAddressBytes() : null));

            // The error code is narrowed to one byte, matching the single ReadByte in Read.
            writer.Write((byte)_errorCode);
            writer.Write(_dnsTimeMSec);
            writer.Write(_uploadFileSize);
            writer.Write(_uploadFileTimeMSec);
            writer.Write(_getFileSize);
            writer.Write(_getFileSizeTimeMSec);
            writer.Write(_downloadFileSize);
            writer.Write(_downloadFileTimeMSec);
            writer.Write(_deleteFileTimeMSec);

            BinaryFileUtility.WriteTimeSpan(writer, _span, TimeSpanUtility.Format.Millisecond);

            if (Version > 1)
            {
                writer.Write(_spanMSec);

                if (Version > 2)
                {
                    writer.Write(ConnectTimeMsec);
                    writer.Write(SslTimeMsec);
                }                
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            // The Version tests below must see the version the record was written with, because
            // Write chose its optional fields with the same tests.
            base.Read(reader);

            _urlCompact.Read(reader);

            byte[] address = null;
            // A null result means the writer had no address, so _address is reset to null rather
            // than kept from an earlier value.
            BinaryFileUtility.ReadVarBinary1(reader, ref address, true);
            if (address != null)
                _address = new IPAddress(address);
            else
                _address = null;

            _errorCode = (AvailableFtpErrorCode)reader.ReadByte();
            _dnsTimeMSec = reader.ReadInt32();
            _uploadFileSize = reader.ReadInt32();
            _uploadFileTimeMSec = reader.ReadInt32();
            _getFileSize = reader.ReadInt64();
            _getFileSizeTimeMSec = reader.ReadInt32();
            _downloadFileSize = reader.ReadInt32();
            _downloadFileTimeMSec = reader.ReadInt32();
            _deleteFileTimeMSec = reader.ReadInt32();

            BinaryFileUtility.ReadTimeSpan(reader, ref _span, TimeSpanUtility.Format.Millisecond);
            // Version 1 records carry no separate milliseconds value, so it is derived from the
            // span; for version 2+ the stored value read next replaces it.
            _spanMSec = GetTimingMSec(_span.TotalSeconds);

            if (Version > 1)
            {
                _spanMSec = reader.ReadInt32();

                if (Version > 2)
                {
                    ConnectTimeMsec = reader.ReadInt32();
                    SslTimeMsec = reader.ReadInt32();
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion // IStreamSerialization methods

        #region IDataComposition methods

        /// <summary>
        /// Builds a positional JSON array whose index order is the schema Read relies on. Version
        /// comes first, then the URL object, then the address as a hex string or JSON null, then
        /// the error, timings and sizes. Version-gated fields are appended last.
        /// </summary>
        public void Write(out JsonObject writer)
        {           
            var siblings = new List<JsonObject>(JsonSize)
                                {
                                  new JsonObject((long)Version), 
                                  JsonObject.ConvertObjectToJsonObject(_urlCompact)
                              };

            if (_address != null)
                siblings.Add(new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())));
            else
                siblings.Add(JsonObject.Null);

            siblings.Add(new JsonObject((uint)_errorCode));
            siblings.Add(new JsonObject(_dnsTimeMSec));
            siblings.Add(new JsonObject(_uploadFileSize));
            siblings.Add(new JsonObject(_uploadFileTimeMSec));
            siblings.Add(new JsonObject(_getFileSize));
            siblings.Add(new JsonObject(_getFileSizeTimeMSec));
            siblings.Add(new JsonObject(_downloadFileSize));
            siblings.Add(new JsonObject(_downloadFileTimeMSec));
            siblings.Add(new JsonObject(_deleteFileTimeMSec));
            siblings.Add(new JsonObject(_span));

            if (Version > 1)
            {
                siblings.Add(new JsonObject(_spanMSec));

                if (Version > 2)
                {
                    siblings.Add(new JsonObject(ConnectTimeMsec));
                    siblings.Add(new JsonObject(SslTimeMsec));
                }
            }

            writer = new JsonObject(siblings);            
        }

        /// <summary>
        /// Reads purely by position, with index advancing once per element, so the order must
        /// mirror Write(out JsonObject). The array is validated against the version 1 count of 13.
        /// The later elements are read only when the Version taken from element 0 calls for them.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);

            var iter = reader.ArrayObject;
            var index = 0;

            Version = (byte)iter[index++].IntegerObject;

            _urlCompact.Read(iter[index++]);

            var addr = iter[index++].StringObject;
            // A null or empty string gives a null address; otherwise the hex text is decoded back
            // into address bytes.
            _address = (addr != null && 0 < addr.Length) ? new IPAddress(StringUtility.ConvertHexStringToByteArray(addr)) : null;

            // Narrowed through byte and assigned to the field directly, bypassing the IsDefined
            // check in the ErrorCode setter.
            _errorCode = (AvailableFtpErrorCode)(byte)iter[index++].IntegerObject;
            _dnsTimeMSec = (int)(iter[index++].IntegerObject);
            _uploadFileSize = (int)(iter[index++].IntegerObject);
            _uploadFileTimeMSec = (int)(iter[index++].IntegerObject);
            _getFileSize = iter[index++].IntegerObject;
            _getFileSizeTimeMSec = (int)(iter[index++].IntegerObject);
            _downloadFileSize = (int)(iter[index++].IntegerObject);
            _downloadFileTimeMSec = (int)(iter[index++].IntegerObject);
            _deleteFileTimeMSec = (int)(iter[index++].IntegerObject);
            // Assigned through the property so _spanMSec is derived from the span, then replaced
            // below for version 2+ records.
            Span = iter[index++].TimeSpanObject;

            if (Version > 1)
            {
                _spanMSec = (int)(iter[index++].IntegerObject);

                if (Version > 2)
                {
                    ConnectTimeMsec = (int)iter[index++].IntegerObject;
                    SslTimeMsec = (int)iter[index++].IntegerObject;
                }
            }
        }

        /// <summary>
        /// Emits the fourteen fields in the order of GetCsvHeader. Missing name or address becomes
        /// "NA". Timings use their normalized values except span, which goes through
        /// GetTimingString.
        /// </summary>
        public void Write(TextFile writer)
        {
            writer.WriteNextField(Name ?? "NA");
            writer.WriteNextField(_address != null ? _address.ToString() : "NA");

            writer.WriteNextField(_errorCode.ToString());

            writer.WriteNextField(DnsTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));

            writer.WriteNextField(_uploadFileSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(UploadFileTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));

            writer.WriteNextField(_getFileSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(GetFileSizeTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));

            writer.WriteNextField(_downloadFileSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(DownloadFileTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));

            writer.WriteNextField(DeleteFileTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));

            writer.WriteNextField(GetTimingString(_spanMSec, true));
            writer.WriteNextField(ConnectTimeMsecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(SslTimeMsecNormalized.ToString(CultureInfo.InvariantCulture));
        }

        #endregion // IDataComposition methods

        #region IMonitorHtmlData methods

        /// <summary>
        /// Fourteen header cells, matching the cells GetMonitorContent writes for each row.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var tableWriter = new HtmlWriter();

            tableWriter
                .Table().Tr()
                .Th("Name")
                .Th("Address")
                .Th("Error<br/>Code")
                .Th("DNS<br/>Time (msec)")
                .Th("Upload<br/>File-Size").Th("Upload<br/>File-Time (msec)")
                .Th("Get<br/>File-Size").Th("Get<br/>File-Size<br/>Time (msec)")
                .Th("Download<br/>File-Size").Th("Download<br/>File-Time (msec)")
                .Th("Delete<br/>File-Time (msec)")
                .Th("Span (msec)")
                .Th("Connect Time (msec)")
                .Th("SSL Time (msec)")
                .TrEnd();

            return tableWriter.ToString();
        }

        /// <summary>
        /// Zero sizes, a missing address, no error, or a null timing string show as &amp;nbsp;.
        /// Sizes use invariant thousands separators, e.g. 12345 becomes 12,345. The span, connect
        /// and SSL cells are passed through without the &amp;nbsp; fallback.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var tableWriter = new HtmlWriter();

            tableWriter
                    .Tr()
                    .Td(Name)
                    .Td((_address != null ? _address.ToString() : "&nbsp;"))
                    .Td(HasError ? _errorCode.ToString() : "&nbsp;")
                    .Td(GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td((_uploadFileSize > 0 ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _uploadFileSize) : "&nbsp;"))
                    .Td(GetTimingString(_uploadFileTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td((_getFileSize > 0 ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _getFileSize) : "&nbsp;"))
                    .Td(GetTimingString(_getFileSizeTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td((_downloadFileSize > 0 ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _downloadFileSize) : "&nbsp;"))
                    .Td(GetTimingString(_downloadFileTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(GetTimingString(_deleteFileTimeMSec, false, false) ?? "&nbsp;", "right")
                    .Td(GetTimingString(_spanMSec, false, false), "right")
                    .Td(GetTimingString(ConnectTimeMsec, false, false), "right")
                    .Td(GetTimingString(SslTimeMsec, false, false), "right")
                    .TrEnd();

            return tableWriter.ToString();
        }

        #endregion // IMonitorHtmlData methods

        #region IEquatable<FtpData> methods

        /// <summary>
        /// Addresses are compared by their string form, with a null address treated as an empty
        /// string. Spans are compared through their millisecond-format strings. _downloadData is
        /// not part of equality.
        /// </summary>
        public bool Equals(FtpData other)
        {
            return base.Equals(other) && _urlCompact.Equals(other._urlCompact)
                    && String.Equals((_address != null ? _address.ToString() : String.Empty),
                                      (other._address != null ? other._address.ToString() : String.Empty))
                    && _errorCode.Equals(other._errorCode)
                    && _dnsTimeMSec.Equals(other._dnsTimeMSec)
                    && _uploadFileSize.Equals(other._uploadFileSize)
                    && _uploadFileTimeMSec.Equals(other._uploadFileTimeMSec)
                    && _getFileSize.Equals(other._getFileSize)
                    && _getFileSizeTimeMSec.Equals(other._getFileSizeTimeMSec)
                    && _downloadFileSize.Equals(other._downloadFileSize)
                    && _downloadFileTimeMSec.Equals(other._downloadFileTimeMSec)
                    && _deleteFileTimeMSec.Equals(other._deleteFileTimeMSec)
                    && TimeSpanUtility.GetString(_span, TimeSpanUtility.Format.Millisecond).Equals(TimeSpanUtility.GetString(other._span, TimeSpanUtility.Format.Millisecond))
                    && _spanMSec.Equals(other._spanMSec)
                    && ConnectTimeMsec.Equals(other.ConnectTimeMsec)
                    && SslTimeMsec.Equals(other.SslTimeMsec);
        }

        #endregion // IEquatable<FtpData> methods

        #region IRandomize methods

        /// <summary>
        /// Clear runs first so phases skipped below stay at zero. A DNS failure leaves every phase
        /// empty except Span. A connection failure also skips the file phases and the connect and
        /// SSL times. Each file phase is skipped only on its own failure; e.g. an upload failure
        /// leaves upload size and time at 0 while get-size, download and delete still get values.
        /// Connect and SSL times are filled only for version 3+, the only versions that serialize
        /// them.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _urlCompact.Parse(RandomizeUtility.RandomString(parameters, RandomizeName));
            // IPAddress.TryParse sets the address to null when the string does not parse, so a bad
            // candidate leaves no address.
            IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);

            // Cast directly into the field, so a value outside the enum is kept as is rather than
            // becoming Unknown.
            _errorCode = (AvailableFtpErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);

            if (!HasDnsFailure)
            {
                _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);

                if (!HasConnectionFailure)
                {
                    if (!HasUploadFailure)
                    {
                        _uploadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeUploadFileSize);
                        _uploadFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeUploadFileTimeMSec);
                    }

                    if (!HasGetFileSizeFailure)
                    {
                        _getFileSize = RandomizeUtility.RandomInt(parameters, RandomizeGetFileSize);
                        _getFileSizeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeGetFileSizeTimeMSec);
                    }

                    if (!HasDownloadFailure)
                    {
                        _downloadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeDownloadFileSize);
                        _downloadFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDownloadFileTimeMSec);
                    }

                    if (!HasDeleteFileFailure)
                    {
                        _deleteFileTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDeleteFileTimeMSec);
                    }

                    if (Version > 2)
                    {
                        ConnectTimeMsec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                        SslTimeMsec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                    }
                }
            }

            // Set through the property so _spanMSec follows; this runs regardless of the error
            // category.
            Span = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpan);
        }

        /// <summary>
        /// Resets the URL, address, error and every timing and size. Span goes through its property
        /// so _spanMSec is recomputed as well. Version and _downloadData are left untouched.
        /// </summary>
        public void Clear()
        {
            _urlCompact.Clear();

            _address = null;

            _errorCode = AvailableFtpErrorCode.None;

            _dnsTimeMSec = 0;

            _uploadFileSize = 0;
            _uploadFileTimeMSec = 0;

            _getFileSize = 0;
            _getFileSizeTimeMSec = 0;

            _downloadFileSize = 0;
            _downloadFileTimeMSec = 0;

            _deleteFileTimeMSec = 0;

            ConnectTimeMsec = 0;

            Span = TimeSpan.Zero;

            SslTimeMsec = 0;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // The null check covers instances built by deserializers that skip constructors and
            // never set a URL.
            if (_urlCompact != null)
                _urlCompact.ValidateVersion();
        }

        #endregion // IRandomize methods
    }
}
