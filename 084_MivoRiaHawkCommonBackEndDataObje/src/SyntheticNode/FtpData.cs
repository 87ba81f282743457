using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    ///  <summary>
    ///  Data object that represents FTP timings and error codes
    ///  </summary>
    ///  <seealso cref="MivoRia.Common.Core.IO.BaseVersionedData"/>
    ///  <seealso cref="MivoRia.Hawk.Common.BackEndDataObjects.Common.IDiagnosticData"/>
    ///  <seealso cref="IEquatable{FtpData}"/>
    ///  <seealso cref="IJsonReaderWriter"/>
    ///  <seealso cref="IRandomize"/>
    ///  <seealso cref="ICloneable"/>
    [Serializable]
    [DataContract]
    public class FtpData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<FtpData>, IJsonReaderWriter, IRandomize, ITextWriter
    {
        #region Constants

        /// <summary>
        /// The current version value
        /// </summary>
        public const byte CurrentVersionValue = 3;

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
        /// Number of JSON array entries per version: 13 base fields, plus SpanMSec in version 2,
        /// plus ConnectTimeMsec and SslTimeMsec in version 3. The reader only validates the version
        /// 1 minimum.
        /// </summary>
        private const int JsonSizeV1 = 13;
        private const int JsonSizeV2 = 14;
        private const int JsonSizeV3 = 15;

        #endregion Constants

        #region Private Fields

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeAddress =
            new RandomizeParameter(RandomizeAddressKey, "192.168.1.1", "203.0.113.56", "127.0.0.1");
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeDeleteFileTimeMSec = new RandomizeParameter(RandomizeDeleteFileTimeMSecKey, 1, 500);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeName = new RandomizeParameter(
            RandomizeNameKey,
            "ftp://ftp.sample-host.example",
            "ftp://www.xyz.com",
            "ftp://www.abc.com",
            "ftp://ftp.sample-host.example",
            "ftps://www.secure.com",
            "sftp://sftp-server.example");

        private static readonly RandomizeParameter RandomizeGetFileSize = new RandomizeParameter(
            RandomizeGetFileSizeKey, 32, 1400);

        private static readonly RandomizeParameter RandomizeGetFileSizeTimeMSec =
            new RandomizeParameter(RandomizeGetFileSizeTimeMSecKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeUploadFileSize = new RandomizeParameter(
            RandomizeUploadFileSizeKey, 1000, 100 * 1000);

        private static readonly RandomizeParameter RandomizeUploadFileTimeMSec =
            new RandomizeParameter(RandomizeUploadFileTimeMSecKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeDownloadFileSize = new RandomizeParameter(
            RandomizeDownloadFileSizeKey, 1000, 100 * 1000);

        private static readonly RandomizeParameter RandomizeDownloadFileTimeMSec =
            new RandomizeParameter(RandomizeDownloadFileTimeMSecKey, 1, 1000);

        /// <summary>
        /// Each non-zero code here is in IsErrorConnection's list, so with these defaults a failing
        /// record gets only a DNS time and a span.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(
            RandomizeErrorCodeKey,
            0,
            (int)AvailableFtpErrorCode.ProxyConnectionFailed,
            (int)AvailableFtpErrorCode.LoginFailed,
            (int)AvailableFtpErrorCode.PasvFailed,
            (int)AvailableFtpErrorCode.SelfSignedCertificateFailure,
            (int)AvailableFtpErrorCode.TlsFailure);

        private static readonly RandomizeParameter RandomizeSpan = new RandomizeParameter(RandomizeSpanKey, 1, 1000);
        
        private AvailableFtpErrorCode _errorCode;
        private int _deleteFileTimeMSec;
        private int _dnsTimeMSec;
        private int _downloadFileSize;
        private int _downloadFileTimeMSec;
        private long _getFileSize;
        private int _getFileSizeTimeMSec;
        private int _uploadFileSize;
        private int _uploadFileTimeMSec;
        private IPAddress _address;
        private UrlCompact _urlCompact;
        private TimeSpan _span;
        /// <summary>
        /// Derived from _span by the Span setter and by Read, but stored on its own from version 2
        /// on, so it need not match _span.
        /// </summary>
        private int _spanMSec;
        /// <summary>
        /// Kept in memory only; neither the binary and JSON Write and Read, the copy constructor
        /// nor Equals touches it.
        /// </summary>
        private string _downloadData;

        #endregion Private Fields


        #region Constructor

        /// <summary>
        /// Constructor for FtpData
        /// </summary>
        public FtpData()
        {
            // Both constructors create _urlCompact. Read, Randomize, Clear and the Name getter use
            // it without a null check.
            _urlCompact = new UrlCompact();
        }

        /// <summary>
        /// Constructor for FtpData using values
        /// </summary>
        /// <param name="url">URL object</param>
        /// <param name="errorCode">Error code</param>
        public FtpData(string url, AvailableFtpErrorCode errorCode)
        {
            _errorCode = errorCode;
            // A null url still yields an empty UrlCompact, keeping _urlCompact non-null.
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
        /// Copy constructor for FtpData
        /// </summary>
        /// <param name="copyFrom">Object to copy</param>
        public FtpData(FtpData copyFrom)
            : base(copyFrom)
        {
            // The copy gets its own UrlCompact and IPAddress objects. DownloadData is not copied,
            // and Equals does not compare it either.
            _urlCompact = new UrlCompact(copyFrom._urlCompact);
            if (copyFrom._address != null)
            {
                // Rebuilt from its bytes so the copy holds its own instance.
                _address = new IPAddress(copyFrom._address.GetAddressBytes());
            }

            ConnectTimeMsec = copyFrom.ConnectTimeMsec;
            _errorCode = copyFrom._errorCode;
            _deleteFileTimeMSec = copyFrom._deleteFileTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _getFileSize = copyFrom._getFileSize;
            _getFileSizeTimeMSec = copyFrom._getFileSizeTimeMSec;
            _downloadFileSize = copyFrom._downloadFileSize;
            _downloadFileTimeMSec = copyFrom._downloadFileTimeMSec;
            _uploadFileSize = copyFrom._uploadFileSize;
            _uploadFileTimeMSec = copyFrom._uploadFileTimeMSec;
            _span = copyFrom._span;
            _spanMSec = copyFrom._spanMSec;
            SslTimeMsec = copyFrom.SslTimeMsec;
        }

        #endregion Constructor


        /// <summary>
        /// Override Address property
        /// </summary>
        [DataMember(Name = "Address")]
        public FrameworkIPAddress AddressForSerliazation
        {
            // This is the member serialized under the name "Address". The plain Address property
            // below carries no DataMember.
            get => FrameworkIPAddress.FromIPAddress(_address);
            set => _address = FrameworkIPAddress.ToIPAddress(value);
        }

        /// <summary>
        /// Gets or sets the IP address of the server
        /// </summary>
        public IPAddress Address 
        {
            // Returns and stores the same IPAddress instance. Only the copy constructor makes a
            // separate one.
            get => _address;
            set => _address = value;
        }

        /// <summary>
        /// Gets or sets the IP address of the server in bytes
        /// </summary>
        [DataMember]
        public byte[] AddressBytes
        {
            // Returns null when there is no address. The setter ignores its input, so a
            // DataContract round trip restores the address only through the member named
            // "Address".
            get => Address?.GetAddressBytes();
            set
            {
                //nothing, as we need it for Protocol Buffers
            }
        }

        /// <summary>
        /// Gets or sets the connect time
        /// </summary>
        [DataMember]
        public int ConnectTimeMsec { get; set; }

        /// <summary>
        /// Gets the connect time msec normalized
        /// </summary>
        public int ConnectTimeMsecNormalized => BaseWaterfallMetric.GetNormalizedMSec(ConnectTimeMsec);

        /// <summary>
        /// Gets or sets the delete file time in MSec
        /// </summary>
        [DataMember]
        public int DeleteFileTimeMSec
        {
            get => _deleteFileTimeMSec;
            set => _deleteFileTimeMSec = value;
        }

        /// <summary>
        /// Gets the delete file time in MSec normalized
        /// </summary>
        public int DeleteFileTimeMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_deleteFileTimeMSec);

        /// <summary>
        /// Gets or sets the DNS time in MSec
        /// </summary>
        [DataMember]
        public int DnsTimeMSec
        {
            get => _dnsTimeMSec;
            set => _dnsTimeMSec = value;
        }

        /// <summary>
        /// Gets the DNS time in MSec normalized
        /// </summary>
        public int DnsTimeMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec);

        /// <summary>
        /// Gets or sets the download file size
        /// </summary>
        [DataMember]
        public int DownloadFileSize
        {
            get => _downloadFileSize;
            set => _downloadFileSize = value;
        }

        /// <summary>
        /// Gets the download file throughput (KBps normalized)
        /// </summary>
        public float DownloadFileThroughput
        {
            get
            {
                float result = 0;
                int timeMSec = DownloadFileTimeMSecNormalized;
                // Worked example: 50,000 bytes over a normalized 200 msec gives 250 bytes per
                // msec, about 250 KB per second. A zero size or a normalized time of zero or less
                // returns 0 rather than dividing.
                if (0 < _downloadFileSize && 0 < timeMSec)
                {
                    result = (float)Math.Round(_downloadFileSize / (double)timeMSec, 6); // bytes/msec ~ KBytes/sec
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the download file time in MSec
        /// </summary>
        [DataMember]
        public int DownloadFileTimeMSec
        {
            get => _downloadFileTimeMSec;
            set => _downloadFileTimeMSec = value;
        }

        /// <summary>
        /// Gets the download file time in MSec normalized
        /// </summary>
        public int DownloadFileTimeMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_downloadFileTimeMSec);

        /// <summary>
        /// Gets or sets the error code
        /// </summary>
        [DataMember]
        public AvailableFtpErrorCode ErrorCode
        {
            get => _errorCode;

            set
            {
                // Undefined values fall back to GenericErrorCode, which IsErrorConnection counts
                // as a connection failure. Only this setter checks; the binary, JSON and Randomize
                // paths assign the field directly.
                if (Enum.IsDefined(typeof(AvailableFtpErrorCode), value))
                {
                    _errorCode = value;
                }
                else
                {
                    _errorCode = AvailableFtpErrorCode.GenericErrorCode;
                }
            }
        }

        /// <summary>
        /// Gets or sets the get file size
        /// </summary>
        [DataMember]
        public long GetFileSize
        {
            get => _getFileSize;
            set => _getFileSize = value;
        }

        /// <summary>
        /// Gets or sets the get file size time in MSec
        /// </summary>
        [DataMember]
        public int GetFileSizeTimeMSec
        {
            get => _getFileSizeTimeMSec;
            set => _getFileSizeTimeMSec = value;
        }

        /// <summary>
        /// Gets the get file size time in MSec normalized
        /// </summary>
        public int GetFileSizeTimeMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_getFileSizeTimeMSec);

        /// <summary>
        /// Gets a value indicating whether there is a connection failure
        /// </summary>
        public bool HasConnectionFailure => IsErrorConnection((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is a delete file failure
        /// </summary>
        public bool HasDeleteFileFailure => IsErrorDeleteFile((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is a DNS failure
        /// </summary>
        public bool HasDnsFailure => IsErrorDns((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is a download failure
        /// </summary>
        public bool HasDownloadFailure => IsErrorDownload((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is a get file size failure
        /// </summary>
        public bool HasGetFileSizeFailure => IsErrorGetFileSize((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is an object content system failure
        /// </summary>
        public bool HasObjectContentSystemFailure => IsErrorObjectContentSystem(_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is a page content failure
        /// </summary>
        public bool HasPageContentFailure => IsErrorPageContent((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether there is an upload failure
        /// </summary>
        public bool HasUploadFailure => IsErrorUpload((int)_errorCode);

        /// <summary>
        /// Gets a value indicating whether is FTPS
        /// </summary>
        public bool IsFtps => _urlCompact.IsSchemeFtps;

        /// <summary>
        /// Gets a value indicating whether is SFTP
        /// </summary>
        public bool IsSftp => _urlCompact.IsSchemeSftp;

        /// <summary>
        /// Gets the Url compact object
        /// </summary>
        public UrlCompact UrlCompactObject => _urlCompact;

        /// <summary>
        /// Gets the name - fully qualified Url
        /// </summary>
        [DataMember]
        public string Name
        {
            get => _urlCompact.FullUrl;

            set
            {
                // DataContract deserialization does not run constructors, so _urlCompact can still
                // be null when this setter runs. Otherwise the existing instance is parsed in
                // place.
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

        /// <summary>
        /// Gets the span
        /// </summary>
        [DataMember]
        public TimeSpan Span
        {
            get => _span;
            // Setting Span also resets SpanMSec from it. DataContract orders members without an
            // explicit Order alphabetically, so SpanMSec is read after Span and its stored value
            // wins.
            set
            {
                _span = value;
                _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
            }
        }

        /// <summary>
        /// Gets or sets the SSL time in MSec
        /// </summary>
        [DataMember]
        public int SslTimeMsec { get; set; }

        /// <summary>
        /// Gets the SSL time in MSec normalized
        /// </summary>
        public int SslTimeMsecNormalized => BaseWaterfallMetric.GetNormalizedMSec(SslTimeMsec);

        /// <summary>
        /// Gets the span normalized
        /// </summary>
        public int SpanMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_spanMSec);

        /// <summary>
        /// Gets or sets the upload file size
        /// </summary>
        [DataMember]
        public int UploadFileSize
        {
            get => _uploadFileSize;
            set => _uploadFileSize = value;
        }

        /// <summary>
        /// Gets or sets the upload file time in MSec
        /// </summary>
        [DataMember]
        public int UploadFileTimeMSec
        {
            get => _uploadFileTimeMSec;
            set => _uploadFileTimeMSec = value;
        }

        /// <summary>
        /// Gets the upload file time in MSec normalized
        /// </summary>
        public int UploadFileTimeMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_uploadFileTimeMSec);

        /// <summary>
        /// Gets the upload file throughput
        /// </summary>
        public float UploadFileThroughput
        {
            get
            {
                float result = 0;
                int timeMSec = UploadFileTimeMSecNormalized;
                // Same guard and units as DownloadFileThroughput; 10,000 bytes over a normalized
                // 40 msec gives 250.
                if (0 < _uploadFileSize && 0 < timeMSec)
                {
                    result = (float)Math.Round(_uploadFileSize / (double)timeMSec, 6); // bytes/msec ~ KBytes/sec
                }

                return result;
            }
        }

        /// <summary>
        /// Gets TotalTimeMSec (get/put/delete file time)
        /// </summary>
        public int TotalTimeMSec => BaseWaterfallMetric.GetDenormalizedSumMSec(_getFileSizeTimeMSec, _uploadFileTimeMSec, _downloadFileTimeMSec, _deleteFileTimeMSec);

        /// <summary>
        /// Gets TotalTimeMSecNormalized (get/put/delete file time normalized value)
        /// </summary>
        public int TotalTimeMSecNormalized => BaseWaterfallMetric.GetDenormalizedSumMSec(TotalTimeMSec);

        /// <summary>
        /// Gets or sets the downloaded data contents
        /// </summary>
        public string DownloadData
        {
            get => _downloadData;
            set => _downloadData = value;
        }

        /// <summary>
        /// Gets the current version
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        #region Version that were backed

        /// <summary>
        /// Gets a value indicating whether HasError
        /// </summary>
        public bool HasError => (_errorCode != 0);

        /// <summary>
        /// Gets the span in msec
        /// </summary>
        [DataMember]
        public int SpanMSec
        {
            // Setting this does not touch Span, so the two can disagree after a direct assignment.
            get => _spanMSec;
            set => _spanMSec = value;
        }

        /// <summary>
        /// Gets the JSON size
        /// </summary>
        public virtual int JsonSize => this.Version > 2 ? JsonSizeV3 : JsonSizeV2;

        /// <summary>
        /// Gets the sum of timings in msec
        /// </summary>
        public int SpanMSecFromTimings => DnsTimeMSecNormalized + SslTimeMsecNormalized + ConnectTimeMsecNormalized + UploadFileTimeMSecNormalized + GetFileSizeTimeMSecNormalized + DownloadFileTimeMSecNormalized + DeleteFileTimeMSecNormalized;

        #endregion Version that were backed

        #region Statics

        /// <summary>
        /// The version parameters
        /// </summary>
        ///  <param name="version">version number</param>
        /// <param name="parameters">dictionary of parameters</param>
        /// <returns>IDictionary{{string, RandomizeParameter}}</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Get csv header
        /// </summary>
        /// <returns>string</returns>
        public static string GetCsvHeader()
        {
            // Column order must match Write(TextFile) field by field, 14 columns in all. The
            // header ends in CRLF.
            return
                "name,address,error,dns-time,upload-file-size,upload-time,get-file-size,get-file-size-time,download-file-size,download-file-time,delete-file-time,span,connect-time,ssl-time\r\n";
        }

        /// <summary>
        /// Return whether specified error code corresponds to connection error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if connection code</returns>
        public static bool IsErrorConnection(int errorCode)
        {
            bool result = false;

            // Randomize stops after the DNS time for every code in this list. Adding a code here
            // therefore also zeroes the later timings in generated test data.
            switch ((AvailableFtpErrorCode)errorCode)
            {
                case AvailableFtpErrorCode.Timeout:
                case AvailableFtpErrorCode.TlsFailure:
                case AvailableFtpErrorCode.CertificateFailure:
                case AvailableFtpErrorCode.SelfSignedCertificateFailure:
                case AvailableFtpErrorCode.ConnectionFailure:
                case AvailableFtpErrorCode.LoginFailed:
                case AvailableFtpErrorCode.WebProxyFailed:
                case AvailableFtpErrorCode.ProxyConnectionFailed:
                case AvailableFtpErrorCode.ProxyTimeout:
                case AvailableFtpErrorCode.PasvFailed:
                case AvailableFtpErrorCode.EpsvFailed:
                case AvailableFtpErrorCode.CertificateExpired:
                case AvailableFtpErrorCode.GenericErrorCode:
                    result = true;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Return whether specified error code corresponds to delete file error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if delete file code</returns>
        public static bool IsErrorDeleteFile(int errorCode)
        {
            bool result = false;
            switch ((AvailableFtpErrorCode)errorCode)
            {
                case AvailableFtpErrorCode.DeleteFileFailed:
                case AvailableFtpErrorCode.DeleteFileMismatch:
                case AvailableFtpErrorCode.DeleteFileTimeout:
                case AvailableFtpErrorCode.DeleteFileProxyTimeout:
                    result = true;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Return whether specified error code corresponds to dns error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if dns code</returns>
        public static bool IsErrorDns(int errorCode)
        {
            // DnsFailed is the only DNS code. Randomize then leaves every timing, DNS included, at
            // zero.
            return (errorCode == (int)AvailableFtpErrorCode.DnsFailed);
        }

        /// <summary>
        /// Return whether specified error code corresponds to get file size error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if is error for get file size</returns>
        public static bool IsErrorGetFileSize(int errorCode)
        {
            bool result = false;
            switch ((AvailableFtpErrorCode)errorCode)
            {
                case AvailableFtpErrorCode.TransferGetFileSizeFailed:
                case AvailableFtpErrorCode.GetFileSizeMismatch:
                case AvailableFtpErrorCode.GetFileSizeTimeout:
                case AvailableFtpErrorCode.GetFileSizeProxyTimeout:
                    result = true;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Return whether specified error code corresponds to download error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if is error for download</returns>
        public static bool IsErrorDownload(int errorCode)
        {
            bool result = false;
            switch ((AvailableFtpErrorCode)errorCode)
            {
                case AvailableFtpErrorCode.DownloadFileSizeFailed:
                case AvailableFtpErrorCode.DownloadMismatch:
                case AvailableFtpErrorCode.DownloadTimeout:
                case AvailableFtpErrorCode.DownloadProxyTimeout:
                case AvailableFtpErrorCode.DownloadFtpFailed:
                case AvailableFtpErrorCode.DownloadProxyFailed:
                    result = true;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Return whether specified error code corresponds to object content system error
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <returns>true if object content system code</returns>
        public static bool IsErrorObjectContentSystem(AvailableFtpErrorCode errorCode)
        {
            return (errorCode == AvailableFtpErrorCode.ObjectContentSystem);
        }

        /// <summary>
        /// Return whether specified error code corresponds to page content error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if is page content error</returns>
        public static bool IsErrorPageContent(int errorCode)
        {
            bool result = false;
            switch ((AvailableFtpErrorCode)errorCode)
            {
                case AvailableFtpErrorCode.PageContentTimeout:
                case AvailableFtpErrorCode.PageContentProxyTimeout:
                case AvailableFtpErrorCode.PageContentFailed:
                case AvailableFtpErrorCode.PageContentProxyFailed:
                case AvailableFtpErrorCode.ProxyResponseFailed:
                    result = true;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Return whether specified error code corresponds to upload error
        /// </summary>
        /// <param name="errorCode">Error code represented by integer</param>
        /// <returns>true if upload code</returns>
        public static bool IsErrorUpload(int errorCode)
        {
            bool result = false;
            switch ((AvailableFtpErrorCode)errorCode)
            {
                case AvailableFtpErrorCode.UploadFileSizeFailed:
                case AvailableFtpErrorCode.UploadMismatch:
                case AvailableFtpErrorCode.UploadTimeout:
                case AvailableFtpErrorCode.UploadProxyTimeout:
                case AvailableFtpErrorCode.UploadFtpFailed:
                case AvailableFtpErrorCode.UploadProxyFailed:
                    result = true;
                    break;

                default:
                    break;
            }

            return result;
        }

        #endregion Statics


        /// <summary>
        /// Clone object
        /// </summary>
        /// <returns>Cloned object</returns>
        public object Clone()
        {
            return new FtpData(this);
        }

        #region Object Override - ToString

        /// <summary>
        /// Return string representation of FTP Object 
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Zero timings are left out below, but the span is always printed.
            sb.AppendFormat(CultureInfo.InvariantCulture, "name=\"{0}\"", Name);

            if (_address != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", addr={0}", _address);
            }

            // 0 is the no-error code, as in HasError.
            if (_errorCode != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
            }

            if (_dnsTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
            }

            if (_uploadFileTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", upload={0} (size={1})", BaseWaterfallMetric.GetTimingString(_uploadFileTimeMSec, true), _uploadFileSize);
            }

            if (_getFileSizeTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", get={0} (size={1})", BaseWaterfallMetric.GetTimingString(_getFileSizeTimeMSec, true), _getFileSize);
            }

            if (_downloadFileTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", download={0} (size={1})", BaseWaterfallMetric.GetTimingString(_downloadFileTimeMSec, true), _downloadFileSize);
            }

            if (_deleteFileTimeMSec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", delete={0}", BaseWaterfallMetric.GetTimingString(_deleteFileTimeMSec, true));
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, ", span={0}", BaseWaterfallMetric.GetTimingString(_spanMSec, true));
            if(ConnectTimeMsec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", connect_time={0}", BaseWaterfallMetric.GetTimingString(ConnectTimeMsec, true));
            }

            if(SslTimeMsec != 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", ssl_time={0}", BaseWaterfallMetric.GetTimingString(SslTimeMsec, true));
            }

            return sb.ToString();
        }

        #endregion Object Override - ToString


        #region Base Override - Binary Writer

        /// <summary>
        /// Write binary representation of Ftp Data object 
        /// </summary>
        /// <param name="writer">Binary writer</param>
        public override void Write(BinaryWriter writer)
        {
            // Write required base information
            base.Write(writer);

            // Write the rest
            _urlCompact.Write(writer);
            // Null stands for no address here, and Read maps a null result back to a null Address.
            BinaryFileUtility.WriteVarBinary1(writer, _address != null ? _address.GetAddressBytes() : null);
            // The error code takes a single byte in the record. Any code that must survive this
            // round trip has to fit in 0 to 255.
            writer.Write((byte)_errorCode);
            writer.Write(_dnsTimeMSec);
            writer.Write(_uploadFileSize);
            writer.Write(_uploadFileTimeMSec);
            // GetFileSize is a long, so this writes eight bytes where the other counters take
            // four. Read uses ReadInt64 at the same position.
            writer.Write(_getFileSize);
            writer.Write(_getFileSizeTimeMSec);
            writer.Write(_downloadFileSize);
            writer.Write(_downloadFileTimeMSec);
            writer.Write(_deleteFileTimeMSec);
            BinaryFileUtility.WriteTimeSpan(writer, _span);

            // Version additions
            if (this.Version > 1)
            {
                // Version 2 adds the span in msec and version 3 the connect and SSL times. Read,
                // the JSON writer and the JSON reader gate on the same versions, so a new field
                // needs a new version and the same gate in all four places.
                writer.Write(_spanMSec);

                if (Version > 2)
                {
                    writer.Write(ConnectTimeMsec);
                    writer.Write(SslTimeMsec);
                }
            }

            // Closes the record. Read ends with ReadEndOfRecord, and the two must stay paired.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        #endregion Base Override - Binary Writer

        #region Base Override - Binary Reader

        /// <summary>
        /// Read binary representation of Ftp Data object 
        /// </summary>
        /// <param name="reader">Binary reader</param>
        public override void Read(BinaryReader reader)
        {
            // Read required base information
            base.Read(reader);

            // Now, the rest
            _urlCompact.Read(reader);
            byte[] ipBytes = null;

            BinaryFileUtility.ReadVarBinary1(reader, ref ipBytes, true);

            if (ipBytes != null)
            {
                // new IPAddress accepts 4 or 16 bytes and throws on any other length read from the
                // stream.
                _address = new IPAddress(ipBytes);
            }
            else
            {
                _address = null;
            }

            // The byte goes straight into the field, so the enum check in the ErrorCode setter
            // does not run on this path.
            _errorCode = (AvailableFtpErrorCode)reader.ReadByte();
            _dnsTimeMSec = reader.ReadInt32();
            _uploadFileSize = reader.ReadInt32();
            _uploadFileTimeMSec = reader.ReadInt32();

            _getFileSize = reader.ReadInt64();
            _getFileSizeTimeMSec = reader.ReadInt32();

            _downloadFileSize = reader.ReadInt32();
            _downloadFileTimeMSec = reader.ReadInt32();
            _deleteFileTimeMSec = reader.ReadInt32();

            BinaryFileUtility.ReadTimeSpan(reader, ref _span);
            // Derives the span in msec from the stored TimeSpan so that version 1 records, which
            // carry no separate value, still get one. Version 2 and later overwrite it with the
            // stored value just below.
            _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);

            // Field order and version gates here must mirror Write exactly. Version 2 adds the
            // span in msec, and version 3 adds the connect and SSL times. Reading a field the
            // record's version does not hold would shift every later read.
            if (this.Version > 1)
            {
                _spanMSec = reader.ReadInt32();
                if (this.Version > 2)
                {
                    ConnectTimeMsec = reader.ReadInt32();
                    SslTimeMsec = reader.ReadInt32();
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion Base Override - Binary Reader

        #region IJsonWriter - Write

        /// <summary>
        /// JSON Writer
        /// </summary>
        /// <param name="writer">JSON Object</param>
        public void Write(out JsonObject writer)
        {
            // JsonSize only sets the list's initial capacity. The entry count comes from the
            // version checks below: 13, 14 or 15.
            List<JsonObject> list = new List<JsonObject>(JsonSize);

            // Entry order is the contract, because the reader takes entries by position, not by
            // name.
            list.Add(new JsonObject(this.Version));
            list.Add(JsonObject.ConvertObjectToJsonObject(_urlCompact));
            if (_address != null)
            {
                // The address goes out as a hex string of its bytes, or as JSON null when absent.
                // The reader treats a null or empty string alike as no address.
                list.Add(new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())));
            }
            else
            {
                list.Add(JsonObject.Null);
            }

            // Written as a full int but read back through a byte cast, so the JSON form keeps the
            // same one-byte range as the binary form.
            list.Add(new JsonObject((int)_errorCode));
            list.Add(new JsonObject(_dnsTimeMSec));
            list.Add(new JsonObject(_uploadFileSize));
            list.Add(new JsonObject(_uploadFileTimeMSec));
            list.Add(new JsonObject(_getFileSize));
            list.Add(new JsonObject(_getFileSizeTimeMSec));
            list.Add(new JsonObject(_downloadFileSize));
            list.Add(new JsonObject(_downloadFileTimeMSec));
            list.Add(new JsonObject(_deleteFileTimeMSec));
            list.Add(new JsonObject(_span));

            // Version additions
            if (this.Version > 1)
            {
                list.Add(new JsonObject(_spanMSec));

                if (Version > 2)
                {
                    list.Add(new JsonObject(ConnectTimeMsec));
                    list.Add(new JsonObject(SslTimeMsec));
                }
            }

            writer = new JsonObject(list);
        }
        #endregion IJsonWriter - Write


        #region IJsonReader - Read

        /// <summary>
        /// IJsonReader
        /// </summary>
        /// <param name="reader">JSON Reader</param>
        public void Read(JsonObject reader)
        {
            // validate the fields (the minimum)
            reader.ValidateArray(JsonSizeV1);

            // Read the array object
            IList<JsonObject> list = reader.ArrayObject;

            // Read the rest
            int index = 0;
            // The version is read first because it decides whether the span in msec and the
            // connect and SSL times follow. Only the 13 version 1 entries are validated, so a
            // record claiming a higher version with fewer entries fails at the first missing
            // index.
            this.Version = (byte)list[index++].IntegerObject;
            _urlCompact.Read(list[index++]);

            string ipString = list[index++].StringObject;
            // A null or empty string means no address. Otherwise the decoded bytes must be 4 or 16
            // long for IPAddress.
            if (ipString != null && 0 < ipString.Length)
            {
                _address = new IPAddress(StringUtility.ConvertHexStringToByteArray(ipString));
            }
            else
            {
                _address = null;
            }

            // Cast through byte to match the binary layout. The ErrorCode setter's check is
            // bypassed here.
            _errorCode = (AvailableFtpErrorCode)(byte)list[index++].IntegerObject;
            _dnsTimeMSec = (int)list[index++].IntegerObject;
            _uploadFileSize = (int)list[index++].IntegerObject;
            _uploadFileTimeMSec = (int)list[index++].IntegerObject;
            _getFileSize = list[index++].IntegerObject;
            _getFileSizeTimeMSec = (int)list[index++].IntegerObject;
            _downloadFileSize = (int)list[index++].IntegerObject;
            _downloadFileTimeMSec = (int)list[index++].IntegerObject;
            _deleteFileTimeMSec = (int)list[index++].IntegerObject;

            // Assigned through the property so the span in msec is derived for version 1 input.
            // Version 2 and later overwrite it with the stored value.
            Span = list[index++].TimeSpanObject;
            if (this.Version > 1)
            {
                _spanMSec = (int)list[index++].IntegerObject;

                if (Version > 2)
                {
                    ConnectTimeMsec = (int)list[index++].IntegerObject;
                    SslTimeMsec = (int)list[index++].IntegerObject;
                }
            }
        }
        #endregion IJsonReader - Read


        #region ITextWriter - Write

        /// <summary>
        /// ITextWriter
        /// </summary>
        /// <param name="writer">TextFile</param>
        public void Write(TextFile writer)
        {
            // Fields must stay in the order of GetCsvHeader. Timings are written normalized except
            // the span, which uses its timing string. A null name or address becomes "NA".
            writer.WriteNextField(Name ?? "NA");
            writer.WriteNextField(_address != null ? _address.ToString() : "NA");
            // Written as the enum name, not the number used by the binary and JSON forms.
            writer.WriteNextField(_errorCode.ToString());
            writer.WriteNextField(DnsTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(_uploadFileSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(UploadFileTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(_getFileSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(GetFileSizeTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(_downloadFileSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(DownloadFileTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(DeleteFileTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(BaseWaterfallMetric.GetTimingString(_spanMSec, true));
            writer.WriteNextField(ConnectTimeMsecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(SslTimeMsecNormalized.ToString(CultureInfo.InvariantCulture));
        }
        #endregion ITextWriter - Write


        #region IMonitorWriter - Write

        /// <summary>
        /// IMonitorWriter Header
        /// </summary>
        /// <param name="format">Monitor format (html or text)</param>
        /// <returns>String</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // The format argument is not read, so header and row are always built as HTML. The
            // header opens the table and GetMonitorContent adds rows only, so these columns must
            // match its cells in order.
            HtmlWriter monitor = new HtmlWriter();

            monitor.Table().Tr()
                .Th("Name")
                .Th("Address")
                .Th("Error<br/>Code")
                .Th("DNS<br/>Time (msec)")
                .Th("Upload<br/>File-Size")
                .Th("Upload<br/>File-Time (msec)")
                .Th("Get<br/>File-Size")
                .Th("Get<br/>File-Size<br/>Time (msec)")
                .Th("Download<br/>File-Size")
                .Th("Download<br/>File-Time (msec)")
                .Th("Delete<br/>File-Time (msec)")
                .Th("Span (msec)")
                .Th("Connect Time (msec)")
                .Th("SSL Time (msec)")
                .TrEnd();

            return monitor.ToString();
        }
   
        /// <summary>
        /// IMonitorWriter Content
        /// </summary>
        /// <param name="format">Monitor format (html or text)</param>
        /// <returns>String</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter monitor = new HtmlWriter();

            // &nbsp; keeps empty cells visible. Sizes use the n0 format under the invariant
            // culture, so 100000 shows as 100,000.
            monitor.Tr()
                .Td(Name)
                .Td(this._address != null ? this._address.ToString() : "&nbsp;")
                .Td(HasError ? this._errorCode.ToString() : "&nbsp;")
                .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec) ?? "&nbsp;", HtmlWriter.Justify.Right)
                .Td(0 < _uploadFileSize ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _uploadFileSize) : "&nbsp;")
                .Td(BaseWaterfallMetric.GetTimingString(_uploadFileTimeMSec) ?? "&nbsp;", HtmlWriter.Justify.Right)
                .Td(0 < _getFileSize ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _getFileSize) : "&nbsp;")
                .Td(BaseWaterfallMetric.GetTimingString(_getFileSizeTimeMSec) ?? "&nbsp;", HtmlWriter.Justify.Right)
                .Td(0 < _downloadFileSize ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _downloadFileSize) : "&nbsp;")
                .Td(BaseWaterfallMetric.GetTimingString(_downloadFileTimeMSec) ?? "&nbsp;", HtmlWriter.Justify.Right)
                .Td(BaseWaterfallMetric.GetTimingString(_deleteFileTimeMSec) ?? "&nbsp;", HtmlWriter.Justify.Right)
                .Td(BaseWaterfallMetric.GetTimingString(_spanMSec), HtmlWriter.Justify.Right)
                .Td(BaseWaterfallMetric.GetTimingString(ConnectTimeMsec), HtmlWriter.Justify.Right)
                .Td(BaseWaterfallMetric.GetTimingString(SslTimeMsec), HtmlWriter.Justify.Right)
                .TrEnd();

            return monitor.ToString();
        }
        #endregion IMonitorWriter - Write


        /// <summary>
        /// IEquatable <FtpData/>
        /// </summary>
        /// <param name="other">Other Ftp object to compare</param>
        /// <returns>bool</returns>
        public bool Equals(FtpData other)
        {
            // Addresses compare by their string form, so two null addresses match, and equal
            // addresses in separate instances match. Spans compare through
            // TimeSpanUtility.GetString, so two spans are equal when their strings are, at
            // whatever precision that string keeps.
            return base.Equals(other)
                && this._urlCompact.Equals(other._urlCompact)
                && string.Equals(_address != null ? this._address.ToString() : string.Empty, other._address != null ? other._address.ToString() : string.Empty)
                && this._errorCode.Equals(other._errorCode)
                && this._dnsTimeMSec.Equals(other._dnsTimeMSec)
                && this._uploadFileSize.Equals(other._uploadFileSize)
                && this._uploadFileTimeMSec.Equals(other._uploadFileTimeMSec)
                && this._getFileSize.Equals(other._getFileSize)
                && this._getFileSizeTimeMSec.Equals(other._getFileSizeTimeMSec)
                && this._downloadFileSize.Equals(other._downloadFileSize)
                && this._downloadFileTimeMSec.Equals(other._downloadFileTimeMSec)
                && this._deleteFileTimeMSec.Equals(other._deleteFileTimeMSec)
                && string.Equals(TimeSpanUtility.GetString(_span), TimeSpanUtility.GetString(other._span))
                && _spanMSec.Equals(other._spanMSec)
                && this.ConnectTimeMsec.Equals(other.ConnectTimeMsec)
                && this.SslTimeMsec.Equals(other.SslTimeMsec);
        }

        #region IRandomize

        /// <summary>
        /// IRandomize
        /// </summary>
        /// <param name="parameters">IDictionary<string, RandomizeParameter></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clears first so every stage skipped below keeps zero, not a value from an earlier
            // call.
            this.Clear();

            // Version is set before the check further down, which decides whether connect and SSL
            // times are generated.
            Version = parameters.RandomByte(RandomizeVersion);
            _urlCompact.Parse(parameters.RandomString(RandomizeName));

            // TryParse leaves _address null when the picked string does not parse.
            IPAddress.TryParse(parameters.RandomString(RandomizeAddress), out _address);

            // The pool holds 0, meaning no error, and five failure codes. The byte cast requires
            // each to fit in a byte.
            _errorCode = (AvailableFtpErrorCode)parameters.RandomByte(RandomizeErrorCode);

            // The nesting follows the order of a run. A DNS failure leaves every timing at zero,
            // and a connection failure keeps only the DNS time. Upload, size query, download and
            // delete failures each zero only their own stage.
            if (!HasDnsFailure)
            {
                _dnsTimeMSec = parameters.RandomInt(RandomizeDnsTimeMSec);
                if (!HasConnectionFailure)
                {
                    if (!HasUploadFailure)
                    {
                        _uploadFileSize = parameters.RandomInt(RandomizeUploadFileSize);
                        _uploadFileTimeMSec = parameters.RandomInt(RandomizeUploadFileTimeMSec);
                    }

                    if (!HasGetFileSizeFailure)
                    {
                        // The random int widens into the long field.
                        _getFileSize = parameters.RandomInt(RandomizeGetFileSize);
                        _getFileSizeTimeMSec = parameters.RandomInt(RandomizeGetFileSizeTimeMSec);
                    }

                    if (!HasDownloadFailure)
                    {
                        _downloadFileSize = parameters.RandomInt(RandomizeDownloadFileSize);
                        _downloadFileTimeMSec = parameters.RandomInt(RandomizeDownloadFileTimeMSec);
                    }

                    if (!HasDeleteFileFailure)
                    {
                        _deleteFileTimeMSec = parameters.RandomInt(RandomizeDeleteFileTimeMSec);
                    }

                    // Connect and SSL times exist only from version 3, matching the binary and
                    // JSON layouts.
                    if (this.Version > 2)
                    {
                        this.ConnectTimeMsec = parameters.RandomInt(RandomizeConnectTimeMSec);
                        this.SslTimeMsec = parameters.RandomInt(RandomizeSslTimeMSec);
                    }
                }
            }

            // Set for every error code, and through the property so SpanMSec follows it.
            Span = parameters.RandomTimeSpan(RandomizeSpan);
        }
        #endregion IRandomize

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Depends on _urlCompact being non-null, as both constructors ensure. Version and
            // DownloadData are left as they are.
            _urlCompact.Clear();
            _address = null;
            _errorCode = 0;
            _dnsTimeMSec = 0;
            _uploadFileSize = 0;
            _uploadFileTimeMSec = 0;
            _getFileSize = 0;
            _getFileSizeTimeMSec = 0;
            _downloadFileSize = 0;
            _downloadFileTimeMSec = 0;
            _deleteFileTimeMSec = 0;
            this.ConnectTimeMsec = 0;
            // The Span property also resets SpanMSec to match.
            this.Span = TimeSpan.Zero;
            this.SslTimeMsec = 0;
        }

        /// <summary>
        /// Validate Version
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            _urlCompact?.ValidateVersion();
        }
    }
}
