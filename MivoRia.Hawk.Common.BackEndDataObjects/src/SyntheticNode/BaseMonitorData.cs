using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// A class to hold waterfall diagnostic data.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(SslDataFlyweight))]
    [KnownType(typeof(MqttData))]
    public abstract class BaseMonitorData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<BaseMonitorData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonReaderWriterDictionary, IJsonReaderDictionary, IJsonWriterDictionary, IRandomize, ITextWriter
    {
        /// <summary>
        ///     Gets the current version.
        /// </summary>
        /// <value>
        ///     The current version.
        /// </value>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        ///     Gets the capacity of the dictionary.
        ///     Used in the multiple inheritance for serialization.
        /// </summary>
        public override int DictionaryCapacity
        {
            get { return 29; }
        }

        /// <summary>
        ///     Implements the IJsonReaderDictionaryGeneric interface.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            var builder = new JsonSerializationBuilder(writer);
            // The keys are short single or double letters, and they form the stored format.
            // Renaming one breaks reading of data already written. Each default given here must
            // stay equal to the fallback that Read uses for the same key.
            builder.AddEntry(JsonKeyAddress, _address, (IPAddress)null)
                .AddEntry(JsonKeyAuthenticationTime, _authenticationTimeMSec, null)
                .AddEntry(JsonKeyConnectTime, _connectTimeMSec, null)
                .AddEntry(JsonKeyDnsTime, _dnsTimeMSec, null)
                .AddEntry(JsonKeyDownloadSize, _downloadSize, null)
                .AddEntry(JsonKeyErrorCode, _errorCode, 0)
                .AddEntry(JsonKeyReceiveTime, _receiveTimeMSec, null)
                .AddEntry(JsonKeySendTime, _sendTimeMSec, null)
                .AddEntry(JsonKeySpanTime, _spanMSec, 0)
                .AddEntry(JsonKeySslTime, _sslTimeMSec, null)
                .AddEntry(JsonKeyUploadSize, _uploadSize, null)
                .AddEntry(JsonKeyUrl, (IJsonWriterDictionary)_urlCompact, (IJsonWriterDictionary)null)
                .AddEntry(JsonKeyWaitTime, _waitTimeMSec, null);
        }

        /// <summary>
        ///     Implements the IJsonReaderDictionaryGeneric interface.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            // Each fallback mirrors a default in Write. Timings and sizes come back as null when
            // absent, while error code and span come back as 0. Upload size is read as a nullable
            // int and download size as a nullable long, matching the field types.
            var deserializer = new JsonDeserializer(reader);
            _address = deserializer.GetIPAddress(JsonKeyAddress, null);
            _authenticationTimeMSec = deserializer.GetIntNullable(JsonKeyAuthenticationTime, null);
            _connectTimeMSec = deserializer.GetIntNullable(JsonKeyConnectTime, null);
            _dnsTimeMSec = deserializer.GetIntNullable(JsonKeyDnsTime, null);
            _downloadSize = deserializer.GetLongNullable(JsonKeyDownloadSize, null);
            _errorCode = deserializer.GetInt(JsonKeyErrorCode, 0);
            _receiveTimeMSec = deserializer.GetIntNullable(JsonKeyReceiveTime, null);
            _sendTimeMSec = deserializer.GetIntNullable(JsonKeySendTime, null);
            _spanMSec = deserializer.GetInt(JsonKeySpanTime, 0);
            _sslTimeMSec = deserializer.GetIntNullable(JsonKeySslTime, null);
            _uploadSize = deserializer.GetIntNullable(JsonKeyUploadSize, null);
            _urlCompact = deserializer.Get(JsonKeyUrl, (UrlCompact)null);
            _waitTimeMSec = deserializer.GetIntNullable(JsonKeyWaitTime, null);
        }

        /// <summary>
        ///     Creates a copy of this instance.
        /// </summary>
        /// <returns>The copy.</returns>
        public abstract object Clone();

        /// <summary>
        ///     Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // This wraps the shared helper with this class's current version and its version
            // parameter key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Gets the randomized error code.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        protected abstract int GetRandomizedErrorCode(IDictionary<string, RandomizeParameter> parameters);

        /// <summary>
        ///     Gets the address bytes.
        /// </summary>
        /// <value>
        ///     The address bytes.
        /// </value>
        [DataMember]
        public byte[] AddressBytes
        {
            get { return Address == null ? null : Address.GetAddressBytes(); }
            // Assigned bytes are discarded. Address is the only source, and the getter returns a
            // fresh byte array on every call.
            set { }
        }

        /// <summary>
        ///     Gets or sets the host name or IP address.
        /// </summary>
        /// <value>
        ///     The host name or IP address.
        /// </value>
        public string Host
        {
            get { return _urlCompact == null ? null : _urlCompact.Host; }
        }

        /// <summary>
        ///     Gets the host address, which is a combination of the host and the address.
        /// </summary>
        /// <value>
        ///     The host address.
        /// </value>
        public string HostAddress
        {
            get
            {
                var host = new StringBuilder();
                if (_urlCompact != null)
                {
                    var parsedHost = _urlCompact.Host;
                    if (_address != null && !_address.ToString().Equals(parsedHost))
                    {
                        host.AppendFormat(CultureInfo.InvariantCulture, "{0} [{1}]", _urlCompact.Authority, _address);
                    }
                    else
                    {
                        host.Append(_urlCompact.Authority);
                    }
                }
                else if (_address != null)
                {
                    host.Append(_address);
                }

                // With neither a URL nor an address, the result is null, not an empty string.
                // Callers use null-coalescing on it, for example "NA" in the CSV writer.
                if (0 >= host.Length)
                {
                    return null;
                }

                return host.ToString();
            }
        }

        /// <summary>
        ///     Gets or sets whether there was an error code produced with this monitor.
        /// </summary>
        /// <value>
        ///     Whether there was an error code produced with this monitor.
        /// </value>
        public bool HasError
        {
            get { return _errorCode != 0; }
        }

        /// <summary>
        ///     Gets whether the monitor had an authentication failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasAuthenticationFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an connection failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasConnectionFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an dns failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasDnsFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an no response failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasNoResponseFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an page content failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasPageContentFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an response failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasResponseFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an ssl failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasSslFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an system limit failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasSystemLimitFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an timeout failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasTimeoutFailure
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets whether the monitor had an transaction failure.
        ///     Omitted from the serialization of this class.
        /// </summary>
        public virtual bool HasTransactionFailure
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates if this object was read from an non-binary raw data source, like MongoDB
        /// </summary>
        internal bool IsReadFromNonBinaryRawData { get; set; }

        #region Constants

        /// <summary>
        ///     The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        ///     The class name
        /// </summary>
        public const string ClassName = "BaseMonitorData";

        /// <summary>
        ///     The parameter to randomize the version.
        /// </summary>
        public const string RandomizeVersionKey = "BaseMonitorData.Version";

        /// <summary>
        ///     The parameter to randomize the address.
        /// </summary>
        public const string RandomizeAddressKey = "BaseMonitorData.Address";

        /// <summary>
        ///     The parameter to randomize the authentication time msec.
        /// </summary>
        public const string RandomizeAuthenticationTimeMSecKey = "BaseMonitorData.AuthenticationTime";

        /// <summary>
        ///     The parameter to randomize the connect time.
        /// </summary>
        public const string RandomizeConnectTimeMSecKey = "BaseMonitorData.ConnectTime";

        /// <summary>
        ///     The parameter to randomize the dns time msec.
        /// </summary>
        public const string RandomizeDnsTimeMSecKey = "BaseMonitorData.DnsTimeMSec";

        /// <summary>
        ///     The parameter to randomize the download size.
        /// </summary>
        public const string RandomizeDownloadSizeKey = "BaseMonitorData.DownloadSize";

        /// <summary>
        ///     The parameter to randomize the host.
        /// </summary>
        public const string RandomizeHostKey = "BaseMonitorData.Host";

        /// <summary>
        ///     The parameter to randomize the receive time.
        /// </summary>
        public const string RandomizeReceiveTimeMSecKey = "BaseMonitorData.ReceiveTime";

        /// <summary>
        ///     The parameter to randomize the send time msec.
        /// </summary>
        public const string RandomizeSendTimeMSecKey = "BaseMonitorData.SendTime";

        /// <summary>
        ///     The parameter to randomize the span.
        /// </summary>
        public const string RandomizeSpanMSecKey = "BaseMonitorData.SpanMSec";

        /// <summary>
        ///     The parameter to randomize the ssl time msec.
        /// </summary>
        public const string RandomizeSslTimeMSecKey = "BaseMonitorData.SslTimeMSec";

        /// <summary>
        ///     The parameter to randomize the upload size.
        /// </summary>
        public const string RandomizeUploadSizeKey = "BaseMonitorData.UploadSize";

        /// <summary>
        ///     The parameter to randomize the wait time.
        /// </summary>
        public const string RandomizeWaitTimeMSecKey = "BaseMonitorData.WaitTime";

        #endregion

        #region JSON Constants

        /// <summary>
        /// These strings are the persisted JSON and BSON key names, so they must stay unique within
        /// this class and its base.
        /// </summary>
        private const string JsonKeyAddress = "A";
        private const string JsonKeyAuthenticationTime = "UT";
        private const string JsonKeyConnectTime = "C";
        private const string JsonKeyDnsTime = "D";
        private const string JsonKeyDownloadSize = "DS";
        private const string JsonKeyErrorCode = "E";
        private const string JsonKeyReceiveTime = "R";
        private const string JsonKeySendTime = "N";
        private const string JsonKeySpanTime = "T";
        private const string JsonKeySslTime = "S";
        private const string JsonKeyUploadSize = "US";
        private const string JsonKeyUrl = "U";
        private const string JsonKeyWaitTime = "W";

        #endregion

        #region Randomize Parameters

        /// <summary>
        /// The default version is the current one. Tests can override it through
        /// RandomizeVersionKey to produce older records.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// The random address is drawn from these fixed strings, and each one parses as an IPv4
        /// address.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(
            RandomizeAddressKey,
            "192.168.1.1",
            "203.0.113.56",
            "127.0.0.1");

        private static readonly RandomizeParameter RandomizeAuthenticationTimeMSec = new RandomizeParameter("BaseMonitorData.AuthenticationTime", 1, 1000);

        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter("BaseMonitorData.ConnectTime", 1, 1000);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter("BaseMonitorData.DnsTimeMSec", 1, 1000);

        private static readonly RandomizeParameter RandomizeDownloadSize = new RandomizeParameter("BaseMonitorData.DownloadSize", 1, 1000);

        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter("BaseMonitorData.Host", RandomizeStringCase.Lower, 5, 12);

        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter("BaseMonitorData.ReceiveTime", 1, 1000);

        /// <summary>
        /// Send time is limited to 1 to 100 ms, while the other phases range up to 1000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter("BaseMonitorData.SendTime", 1, 100);

        /// <summary>
        /// Span ranges from 1 to 2000 ms. It is drawn independently of the phase timings, so it
        /// need not equal their sum.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSpanMSec = new RandomizeParameter("BaseMonitorData.SpanMSec", 1, 2000);

        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter("BaseMonitorData.SslTimeMSec", 1, 1000);

        private static readonly RandomizeParameter RandomizeUploadSize = new RandomizeParameter("BaseMonitorData.UploadSize", 1, 1000);

        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter("BaseMonitorData.WaitTime", 1, 1000);

        #endregion

        #region Fields

        /// <summary>
        ///     Stores the address.
        /// </summary>
        private IPAddress _address;

        /// <summary>
        ///     Stores the authentication time msec.
        /// </summary>
        private int? _authenticationTimeMSec;

        /// <summary>
        ///     Stores the connect time msec.
        /// </summary>
        private int? _connectTimeMSec;

        /// <summary>
        ///     Stores the dns time msec.
        /// </summary>
        private int? _dnsTimeMSec;

        /// <summary>
        ///     Stores the download size.
        /// </summary>
        private long? _downloadSize;

        /// <summary>
        ///     Stores the error code.
        /// </summary>
        private int _errorCode;

        /// <summary>
        ///     Stores the receive time msec.
        /// </summary>
        private int? _receiveTimeMSec;

        /// <summary>
        ///     Stores the send time in msec.
        /// </summary>
        private int? _sendTimeMSec;

        /// <summary>
        ///     Stores the span time msec.
        /// </summary>
        private int _spanMSec;

        /// <summary>
        ///     Stores the ssl time msec.
        /// </summary>
        private int? _sslTimeMSec;

        /// <summary>
        ///     Stores the upload size.
        /// </summary>
        private int? _uploadSize;

        /// <summary>
        ///     Stores the url compact.
        /// </summary>
        private UrlCompact _urlCompact;

        /// <summary>
        ///     Stores the wait time msec.
        /// </summary>
        private int? _waitTimeMSec;

        /// <summary>
        /// The server data.
        /// </summary>
        private string _serverData;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the address.
        /// </summary>
        /// <value>
        ///     The address of this monitor result.
        /// </value>
        [DataMember]
        public IPAddress Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        ///     Gets the authentication time in msec.
        /// </summary>
        /// <value>
        ///     The authentication time msec.
        /// </value>
        [DataMember]
        public int? AuthenticationTimeMSec
        {
            get { return _authenticationTimeMSec; }
            set { _authenticationTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the authentication time msec normalized.
        /// </summary>
        /// <value>
        ///     The authentication time msec normalized.
        /// </value>
        public int? AuthenticationTimeMSecNormalized
        {
            // Null stays null, so a phase that was never reached is not counted as a zero-length
            // phase.
            get { return !_authenticationTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_authenticationTimeMSec.Value); }
        }

        /// <summary>
        ///     Gets the connect time msec.
        /// </summary>
        /// <value>
        ///     The connect time msec.
        /// </value>
        [DataMember]
        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the connect time msec normalized.
        /// </summary>
        /// <value>
        ///     The connect time msec normalized.
        /// </value>
        public int? ConnectTimeMSecNormalized
        {
            get { return !_connectTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec.Value); }
        }

        /// <summary>
        ///     Gets the dns time msec.
        /// </summary>
        /// <value>
        ///     The dns time msec.
        /// </value>
        [DataMember]
        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the dns time msec normalized.
        /// </summary>
        /// <value>
        ///     The dns time msec normalized.
        /// </value>
        public int? DnsTimeMSecNormalized
        {
            get { return !_dnsTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec.Value); }
        }

        /// <summary>
        ///     Gets the download size.
        /// </summary>
        /// <value>
        ///     The download size.
        /// </value>
        [DataMember]
        public long? DownloadSize
        {
            get { return _downloadSize; }
            set { _downloadSize = value; }
        }

        /// <summary>
        ///     Gets the error code.
        /// </summary>
        /// <value>
        ///     The error code.
        /// </value>
        [DataMember]
        public virtual int ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        [DataMember]
        public string Name
        {
            get
            {
                // Without a parsed URL there is no name, and Host and HostAddress fall back the
                // same way.
                if (_urlCompact == null)
                {
                    return null;
                }

                return _urlCompact.FullUrl;
            }

            set
            {
                // An existing UrlCompact is reparsed in place rather than replaced, so any holder
                // of UrlCompactObject sees the new value.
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
        ///     Gets the receive time msec.
        /// </summary>
        /// <value>
        ///     The receive time msec.
        /// </value>
        [DataMember]
        public int? ReceiveTimeMSec
        {
            get { return _receiveTimeMSec; }
            set { _receiveTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the receive time msec normalized.
        /// </summary>
        /// <value>
        ///     The receive time msec normalized.
        /// </value>
        public int? ReceiveTimeMSecNormalized
        {
            get { return !_receiveTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_receiveTimeMSec.Value); }
        }

        /// <summary>
        ///     Gets the response time in msec.
        /// </summary>
        /// <value>
        ///     The response time msec.
        /// </value>
        [DataMember]
        public virtual int ResponseTimeMSec
        {
            get
            {
                // Every term falls back to 0, so the sum is never null and the ?? 0 on the return
                // only satisfies the nullable type. The terms are the normalized values, not the
                // raw fields. For example, if normalization leaves them unchanged, dns 10, connect
                // 20 and wait 70 with everything else null give 100. SpanMSec is not part of the
                // sum.
                int? time = (DnsTimeMSecNormalized ?? 0)
                            + (ConnectTimeMSecNormalized ?? 0)
                            + (SslTimeMSecNormalized ?? 0)
                            + (AuthenticationTimeMSecNormalized ?? 0)
                            + (SendTimeMSecNormalized ?? 0)
                            + (WaitTimeMSecNormalized ?? 0)
                            + (ReceiveTimeMSecNormalized ?? 0);

                return time ?? 0;
            }

            // Assigned values are discarded. The property is always computed from the phase
            // timings, and the setter exists only so the property can carry [DataMember].
            set { }
        }

        /// <summary>
        ///     Gets the response time msec normalized.
        /// </summary>
        /// <value>
        ///     The response time msec normalized.
        /// </value>
        public int? ResponseTimeMSecNormalized
        {
            get
            {
                var responseTimeMSec = ResponseTimeMSec;
                // A total of 0 means either that no phase was recorded or that the phases summed
                // to zero. Both cases report null instead of a normalized 0.
                return responseTimeMSec == 0 ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(responseTimeMSec);
            }
        }

        /// <summary>
        ///     Gets the send time in msec.
        /// </summary>
        /// <value>
        ///     The send time in msec.
        /// </value>
        [DataMember]
        public int? SendTimeMSec
        {
            get { return _sendTimeMSec; }
            set { _sendTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the send time msec normalized.
        /// </summary>
        /// <value>
        ///     The send time msec normalized.
        /// </value>
        public int? SendTimeMSecNormalized
        {
            get { return !_sendTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec.Value); }
        }

        /// <summary>
        ///     Gets the span time in msec.
        /// </summary>
        /// <value>
        ///     The span time in msec.
        /// </value>
        [DataMember]
        public int SpanMSec
        {
            get { return _spanMSec; }
            set { _spanMSec = value; }
        }

        /// <summary>
        ///     Gets the ssl time in msec.
        /// </summary>
        /// <value>
        ///     The ssl time msec.
        /// </value>
        [DataMember]
        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the ssl time msec normalized.
        /// </summary>
        /// <value>
        ///     The ssl time msec normalized.
        /// </value>
        public int? SslTimeMSecNormalized
        {
            get { return !_sslTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec.Value); }
        }

        /// <summary>
        ///     Gets the size of the upload.
        /// </summary>
        /// <value>
        ///     The size of the upload.
        /// </value>
        [DataMember]
        public int? UploadSize
        {
            get { return _uploadSize; }
            set { _uploadSize = value; }
        }

        /// <summary>
        /// Gets the url compact.
        /// </summary>
        /// <value>
        /// The url compact.
        /// </value>
        public UrlCompact UrlCompactObject
        {
            get { return _urlCompact; }
        }

        /// <summary>
        ///     Gets the wait time in msec.
        /// </summary>
        /// <value>
        ///     The wait time in msec.
        /// </value>
        [DataMember]
        public int? WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        /// <summary>
        ///     Gets the wait time msec normalized.
        /// </summary>
        /// <value>
        ///     The wait time msec normalized.
        /// </value>
        public int? WaitTimeMSecNormalized
        {
            get { return !_waitTimeMSec.HasValue ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec.Value); }
        }

        /// <summary>
        /// Gets or sets the server data.
        /// </summary>
        /// <value>
        /// The server data.
        /// </value>
        public string ServerData
        {
            get { return _serverData; }
            set { _serverData = value; }
        }

        #endregion

        #region Construction/Destruction

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseMonitorData" /> class.
        /// </summary>
        public BaseMonitorData()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseMonitorData" /> class.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="errorCode">The error code.</param>
        public BaseMonitorData(IPAddress address, int errorCode = 0)
        {
            _address = address;
            _errorCode = errorCode;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseMonitorData" /> class.
        /// </summary>
        /// <param name="copyFrom">The data to copy from.</param>
        public BaseMonitorData(BaseMonitorData copyFrom)
            : base(copyFrom)
        {
            // The address is rebuilt from its bytes and the URL through its copy constructor, so
            // the copy shares neither object with the source. Later changes to one, such as Name
            // reparsing the URL, do not affect the other.
            if (copyFrom._address != null)
            {
                _address = new IPAddress(copyFrom._address.GetAddressBytes());
            }

            _errorCode = copyFrom._errorCode;

            if (copyFrom._urlCompact != null)
            {
                _urlCompact = new UrlCompact(copyFrom._urlCompact);
            }

            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _authenticationTimeMSec = copyFrom._authenticationTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _spanMSec = copyFrom._spanMSec;
            _uploadSize = copyFrom._uploadSize;
            _downloadSize = copyFrom._downloadSize;
        }

        #endregion

        /// <summary>
        ///     Gets the CSV header.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static string GetCsvHeader()
        {
            // The column order here must match Write(TextFile) exactly. Adding a column means
            // changing both places.
            return "host,error,span,dns-time,connect-time,ssl-time,authentication-time,send-time,wait-time,receive-time,upload-size,download-size";
        }

        /// <summary>
        ///     Gets the log string.
        /// </summary>
        /// <returns>
        ///     The log string.
        /// </returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // Timings here use raw milliseconds, while the CSV uses normalized values. Span is
            // always written, the error only when non-zero, and other fields only when they have a
            // value.
            builder.AppendFormat(CultureInfo.InvariantCulture, "host=\"{0}\"", HostAddress);
            if (_errorCode != 0)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", error=\"{0}\"", _errorCode);
            }

            builder.AppendFormat(", span={0}", BaseWaterfallMetric.GetTimingString(_spanMSec, true));
            if (_dnsTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", dns_time={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.Value, true));
            }

            if (_connectTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", connect_time={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec.Value, true));
            }

            if (_sslTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", ssl_time={0}", BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, true));
            }

            if (_authenticationTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", authentication_time={0}", BaseWaterfallMetric.GetTimingString(_authenticationTimeMSec.Value, true));
            }

            if (_sendTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", send_time={0}", BaseWaterfallMetric.GetTimingString(_sendTimeMSec.Value, true));
            }

            if (_waitTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", wait_time={0}", BaseWaterfallMetric.GetTimingString(_waitTimeMSec.Value, true));
            }

            if (_receiveTimeMSec.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", receive_time={0}", BaseWaterfallMetric.GetTimingString(_receiveTimeMSec.Value, true));
            }

            if (_uploadSize.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", upload_size={0}", _uploadSize);
            }

            if (_downloadSize.HasValue)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", download_size={0}", _downloadSize);
            }

            return builder.ToString();
        }

        #region Serialization

        /// <summary>
        ///     Writes the object to the BinaryWriter specified.
        /// </summary>
        /// <param name="writer">
        ///     The BinaryWriter to write object to.
        /// </param>
        public override void Write(BinaryWriter writer)
        {
            // The base record is written first and the BSON body after it, and Read consumes them
            // in the same order, so the two methods must keep matching sequences. The last
            // argument passed to WriteBson depends on Version: 3 for version 1 and 4 for any later
            // version (the current version is 2). Read passes no such value.
            base.Write(writer);
            byte currentVersion = this.Version;
            JsonObject.WriteBson(this, writer, true, currentVersion > 1 ? (byte)4 : (byte)3);
        }

        /// <summary>
        ///     Reads the object from the <see cref="BinaryReader" /> provided.
        /// </summary>
        /// <param name="reader">
        ///     The <see cref="BinaryReader" /> that points to the object's data within a binary serialized
        ///     stream.
        /// </param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        /// <summary>
        ///     Implements the IJsonWriterDictionary interface.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(out JsonObject writer)
        {
            // The dictionary is wrapped before it is filled. The JsonObject is constructed over
            // that dictionary, and it is passed to Write afterwards.
            var dictionary = new Dictionary<string, JsonObject>();
            writer = new JsonObject(dictionary);
            Write(dictionary);
        }

        /// <summary>
        ///     Implements the IJsonReaderDictionary interface.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(JsonObject reader)
        {
            // The dictionary check runs before Read, so a non-dictionary JSON value is rejected
            // before any field is overwritten.
            reader.ValidateDictionary();
            Read(reader.DictionaryObject);
        }

        /// <summary>
        ///     Implements the ITextWriter interface.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void Write(TextFile writer)
        {
            // The field order must match GetCsvHeader column for column. Span is written raw,
            // while phase timings are written in normalized form. A missing timing or size becomes
            // an empty field, and a missing host becomes "NA".
            writer.WriteNextField(HostAddress ?? "NA");
            writer.WriteNextField(_errorCode.ToString());
            writer.WriteNextField(_spanMSec.ToString());
            // The HasValue check on the raw field makes the .Value on the normalized property
            // safe, because the normalized property is null exactly when the field is.
            writer.WriteNextField(_dnsTimeMSec.HasValue ? DnsTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_connectTimeMSec.HasValue ? ConnectTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_sslTimeMSec.HasValue ? SslTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_authenticationTimeMSec.HasValue ? AuthenticationTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_sendTimeMSec.HasValue ? SendTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_waitTimeMSec.HasValue ? WaitTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_receiveTimeMSec.HasValue ? ReceiveTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_uploadSize.HasValue ? _uploadSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(_downloadSize.HasValue ? _downloadSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
        }

        #endregion

        #region Monitor Report

        /// <summary>
        ///     Gets a header line specific to this monitor.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The <c>Monitor</c> header specific to this monitor.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // The header is the table opening plus one row. Subclasses extend the columns by
            // overriding GetMonitorHeaderAdditional, and the cells there must line up with
            // GetMonitorContentAdditional.
            html.Table().Tr().Append(GetMonitorHeaderAdditional(format)).TrEnd();

            return html.ToString();
        }

        /// <summary>
        ///     Gets the monitor header additional.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>the monitor header additional</returns>
        public virtual string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Th("Name").Th("Address").Th("Error<br/>Code").Th("Span (msec)")
                .Th("DNS<br/>Time (msec)").Th("Connect<br/>Time (msec)").Th("SSL<br/>Time (msec)").Th("Authentciation<br/>Time (msec)").Th("Send<br/>Time (msec)")
                .Th("Wait<br/>Time (msec)").Th("Receive<br/>Time (msec)")
                .Th("Upload<br/>Size (bytes)").Th("Download<br/>Size (bytes)");

            return html.ToString();
        }

        /// <summary>
        ///     Gets a line of monitor results specific to this monitor.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>
        ///     The <c>tr</c> HTML element specific to this monitor.
        /// </returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // A content row holds only the cells from GetMonitorContentAdditional, so an override
            // there must add cells in the same order as its header override.
            html.Tr().Append(GetMonitorContentAdditional(format)).TrEnd();

            return html.ToString();
        }

        /// <summary>
        ///     Gets the monitor content additional.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>the monitor content additional</returns>
        public virtual string GetMonitorContentAdditional(MonitorFormat format)
        {
            var html = new HtmlWriter();

            // A null timing becomes 0 through GetValueOrDefault, and if GetTimingString returns
            // null a non-breaking space keeps the cell from collapsing. Sizes of zero or null are
            // shown blank, and other sizes get thousands separators, for example 12345 becomes
            // "12,345".
            html.Td(HtmlUtility.Nobr(Name)).Td(_address)
                .Td(HasError ? _errorCode.ToString() : "&nbsp;").Td(_spanMSec)
                .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_sslTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_authenticationTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_sendTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_waitTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_receiveTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(0 < _uploadSize.GetValueOrDefault() ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _uploadSize.Value) : "&nbsp;", "right")
                .Td(0 < _downloadSize.GetValueOrDefault() ? string.Format(CultureInfo.InvariantCulture, "{0:n0}", _downloadSize.Value) : "&nbsp;", "right");

            return html.ToString();
        }

        #endregion

        #region IObject Implementation

        /// <summary>
        ///     Implements the Equals on <see cref="IObject" />.
        /// </summary>
        /// <param name="other">
        ///     Another <see cref="IObject" /> to compare to.
        /// </param>
        /// <returns>
        ///     Returns true if the object is equal to this object, otherwise
        ///     false.
        /// </returns>
        public bool Equals(BaseMonitorData other)
        {
            // If either side was read from a non-binary raw source, the method returns true
            // without comparing any fields. Because && binds tighter than ||, the whole field
            // chain is the right-hand operand of that ||. Addresses are compared by their text,
            // and a null address compares as an empty string.
            var readFromNonBinaryRawData = this.IsReadFromNonBinaryRawData || other.IsReadFromNonBinaryRawData;
            return readFromNonBinaryRawData || base.Equals(other) &&
                   string.Equals(_address == null ? string.Empty : _address.ToString(), other._address == null ? string.Empty : other._address.ToString())
                   && ObjectUtility.Equals(_urlCompact, other._urlCompact)
                   && _errorCode.Equals(other._errorCode)
                   && _spanMSec.Equals(other._spanMSec)
                   && _dnsTimeMSec.Equals(other._dnsTimeMSec)
                   && _connectTimeMSec.Equals(other._connectTimeMSec)
                   && _sslTimeMSec.Equals(other._sslTimeMSec)
                   && _authenticationTimeMSec.Equals(other._authenticationTimeMSec)
                   && _sendTimeMSec.Equals(other._sendTimeMSec)
                   && _waitTimeMSec.Equals(other._waitTimeMSec)
                   && _receiveTimeMSec.Equals(other._receiveTimeMSec)
                   && _uploadSize.Equals(other._uploadSize)
                   && _downloadSize.Equals(other._downloadSize);
        }

        /// <summary>
        ///     Randomizes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so every phase that the failure checks below skip stays null,
            // rather than keeping a value from an earlier run.
            Clear();

            // Version is drawn from its own parameter, so it can differ from CurrentVersionValue.
            // That choice then decides the BSON argument in Write(BinaryWriter).
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _urlCompact = new UrlCompact();
            _urlCompact.Randomize(parameters);
            // If the text does not parse, TryParse sets _address to null.
            IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
            _spanMSec = RandomizeUtility.RandomInt(parameters, RandomizeSpanMSec);
            // The error code is set before any Has*Failure property is read, so an override that
            // derives its flag from the error code sees the new value.
            ErrorCode = GetRandomizedErrorCode(parameters);
            // The phases nest in waterfall order: DNS, connect, SSL, authentication, send, then
            // wait and receive. A failure at one phase leaves that phase and every later one null.
            // For example, a DNS failure leaves every timing and both sizes null, while span,
            // address and URL are still set.
            if (!HasDnsFailure)
            {
                _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
                if (!HasConnectionFailure)
                {
                    _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                    if (!HasSslFailure)
                    {
                        _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                        if (!HasAuthenticationFailure)
                        {
                            _authenticationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAuthenticationTimeMSec);
                            if (!HasNoResponseFailure)
                            {
                                _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                                _uploadSize = RandomizeUtility.RandomInt(parameters, RandomizeUploadSize);

                                if (!HasResponseFailure)
                                {
                                    _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                                    _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                                    _downloadSize = RandomizeUtility.RandomLong(parameters, RandomizeDownloadSize);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Clears this instance.
        /// </summary>
        public virtual void Clear()
        {
            _address = null;
            // The URL object is cleared in place rather than dropped, so the reference stays
            // non-null. Host and Name then depend on what UrlCompact.Clear leaves behind.
            if (_urlCompact != null)
            {
                _urlCompact.Clear();
            }

            // Error code and span return to 0 rather than null, matching the defaults that Read
            // uses for these non-nullable fields.
            _errorCode = 0;
            _spanMSec = 0;
            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _sslTimeMSec = null;
            _authenticationTimeMSec = null;
            _sendTimeMSec = null;
            _waitTimeMSec = null;
            _receiveTimeMSec = null;
            _uploadSize = null;
            _downloadSize = null;
        }

        /// <summary>
        ///     Validates the version by throwing an exception if it is unsupported.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // The nested URL carries its own version and is checked in addition to the base
            // version.
            if (_urlCompact != null)
            {
                _urlCompact.ValidateVersion();
            }
        }

        #endregion
    }
}
