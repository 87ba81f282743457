using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Contains information about a single TCP port result.
    /// </summary>
    /// <remarks>Please note that if the order of the data members changes here then the TCP file processor and self capture agents have to be changed to reflect those changes
    /// otherwise data will be changed or lost during async serialisation when writing to disk, or sending to the proxy.NET)</remarks>
    [Serializable]
    [DataContract]
    public class PortTcpData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<PortTcpData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
    {
        // Class constants
        /// <summary>Current version number of the data.</summary>
        public const byte CurrentVersionValue = 3;
        /// <summary>Name of the class.</summary>
        public const string ClassName = "PortTcpData";
        /// <summary>Randomize key name for the Version member.</summary>
        public const string RandomizeVersionKey = "PortTcpData.Version";
        /// <summary>Randomize key name for the Address member.</summary>
        public const string RandomizeAddressKey = "PortTcpData.Address";
        /// <summary>Randomize key name for the ConnectTimeMSec member.</summary>
        public const string RandomizeConnectTimeMSecKey = "PortTcpData.ConnectTimeMSec";
        /// <summary>Randomize key name for the DnsTimeMSec member.</summary>
        public const string RandomizeDnsTimeMSecKey = "PortTcpData.DnsTimeMSec";
        /// <summary>Randomize key name for the ErrorCode member.</summary>
        public const string RandomizeErrorCodeKey = "PortTcpData.ErrorCode";
        /// <summary>Randomize key name for the HasSslTimeMSec member.</summary>
        public const string RandomizeHasSslTimeMSecKey = "PortTcpData.HasSslTimeMSec";
        /// <summary>Randomize key name for the Host member.</summary>
        public const string RandomizeHostKey = "PortTcpData.Host";
        /// <summary>Randomize key name for the Port member.</summary>
        public const string RandomizePortKey = "PortTcpData.Port";
        /// <summary>Randomize key name for the ReceiveSize member.</summary>
        public const string RandomizeReceiveSizeKey = "PortTcpData.ReceiveSize";
        /// <summary>Randomize key name for the ReceiveTimeMSec member.</summary>
        public const string RandomizeReceiveTimeMSecKey = "PortTcpData.ReceiveTimeMSec";
        /// <summary>Randomize key name for the SendSize member.</summary>
        public const string RandomizeSendSizeKey = "PortTcpData.SendSize";
        /// <summary>Randomize key name for the SendTimeMSec member.</summary>
        public const string RandomizeSendTimeMSecKey = "PortTcpData.SendTimeMSec";
        /// <summary>Randomize key name for the WaitTimeMSec member.</summary>
        public const string RandomizeWaitTimeMSecKey = "PortTcpData.WaitTimeMSec";
        /// <summary>Randomize key name for the Span member.</summary>
        public const string RandomizeSpanKey = "PortTcpData.Span";
        /// <summary>Randomize key name for the SslTimeMSec member.</summary>
        public const string RandomizeSslTimeMSecKey = "PortTcpData.SslTimeMSec";
        /// <summary>
        /// Item counts of the JSON array per data version; Read validates against these before
        /// indexing.
        /// </summary>
        private const int JsonSizeV1 = 13;
        private const int JsonSizeV2 = 14;
        private const int JsonSizeV3 = 15;

        /// <summary>
        /// The Available Port TCP Error Code
        /// </summary>
        private AvailablePortTcpErrorCode _errorCode;
        /// <summary>
        /// The Dns Time in MSec 
        /// </summary>
        private int _dnsTimeMSec;
        /// <summary>
        /// The Connection Time MSec
        /// </summary>
        private int _connectTimeMSec;
        /// <summary>
        /// The Send Time in MSec
        /// </summary>
        private int _sendTimeMSec;
        /// <summary>
        /// The Wait Time in MSec
        /// </summary>
        private int _waitTimeMSec;
        /// <summary>
        /// The Read Data in MSec
        /// </summary>
        private int _receiveTimeMSec;
        /// <summary>
        /// The Send Size in Bytes
        /// </summary>
        private int _sendSize;
        /// <summary>
        /// The Read Data
        /// </summary>
        private int _receiveSize;
        /// <summary>
        /// The IP address
        /// </summary>
        private IPAddress _address;
        /// <summary>
        /// The host
        /// </summary>
        private string _host;
        /// <summary>
        /// The port
        /// </summary>
        private ushort _port;
        /// <summary>
        /// The Span in MSec
        /// </summary>
        private int _spanMSec;
        /// <summary>
        /// The Ssl Time MSec
        /// </summary>
        private int? _sslTimeMSec;
        /// <summary>
        /// The received Http or Https data. (Only captured if enabled and if port results are enabled for those protocols)
        /// </summary>
        private string _receiveData;
        /// <summary>
        /// The Span
        /// </summary>
        private TimeSpan _span = TimeSpan.Zero;

        #region Properties
        /// <inheritdoc />
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Gets or sets the IP of the target.
        /// </summary>
        [DataMember]
        public IPAddress Address
        {
            get
            {
                return _address;
            }

            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// Address as byte array for data serialization
        /// </summary>
        [DataMember]
        public byte[] AddressBytes
        {
            get
            {
                return Address?.GetAddressBytes();
            }

            // The setter does nothing; the address is only ever set through Address, so a value
            // assigned here is dropped.
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds for TCP connection time.
        /// </summary>
        [DataMember]
        public int ConnectTimeMSec
        {
            get
            {
                return _connectTimeMSec;
            }

            set
            { 
                _connectTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the normalized number of milliseconds for TCP connection time.
        /// </summary>
        public int ConnectTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds for DNS resolution time.
        /// </summary>
        [DataMember]
        public int DnsTimeMSec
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
        /// Gets or sets the normalized number of milliseconds for DNS resolution time.
        /// </summary>
        public int DnsTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec);
            }
        }

        /// <summary>
        /// Gets the download throughput was calculated by dividing the amount of data received by the total amount of time spent waiting for the response and receiving the data, in bytes/second.
        /// </summary>
        public double DownloadThroughput
        {
            get
            {
                double throughput = 0.0;
                int secondsDiv = WaitReceiveTimeMSecNormalized;
                // Both checks avoid a division by zero and a negative or zero result; the value is
                // zero when nothing was received.
                if (0 < _receiveSize && 0 < secondsDiv)
                {
                    // For example 2048 bytes over a normalized wait plus receive of 512 gives 4.0.
                    throughput = (double)_receiveSize / (double)secondsDiv;
                }
                return throughput;
            }
        }

        /// <summary>
        /// Gets or sets the port error code.
        /// </summary>
        [DataMember]
        public AvailablePortTcpErrorCode ErrorCode
        {
            get
            {
                return _errorCode;
            }

            set
            {
                // Values not defined in the enum are stored as Unknown instead of being kept.
                if (Enum.IsDefined(typeof(AvailablePortTcpErrorCode), value))
                {
                    _errorCode = value;
                }
                else
                {
                    _errorCode = AvailablePortTcpErrorCode.Unknown;
                }
            }
        }

        /// <summary>
        /// Gets the number of milliseconds from the DNS start time until the connection Ssl Time time.
        /// </summary>
        public int FirstByteTimeMSec
        {
            get
            {
                // A missing SSL time counts as zero in the sum.
                return BaseWaterfallMetric.GetDenormalizedSumMSec(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec.GetValueOrDefault(), _sendTimeMSec, _waitTimeMSec);
            }
        }

        /// <summary>
        /// Gets the normalized number of milliseconds from the DNS start time until the connection Ssl Time time.
        /// </summary>
        public int FirstByteTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(FirstByteTimeMSec);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a connection failure has been detected.
        /// </summary>
        public bool HasConnectionFailure
        {
            get
            {
                return IsErrorConnection(_errorCode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a DNS failure has been detected.
        /// </summary>
        public bool HasDnsFailure
        {
            get
            {
                return IsErrorDns(_errorCode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether there was an object content system failure has been detected.
        /// </summary>
        public bool HasObjectContentSystemFailure
        {
            get
            {
                return IsErrorObjectContentSystem(_errorCode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a page setting failure has been detected.
        /// </summary>
        public bool HasPageContentFailure
        {
            get
            {
                return IsErrorPageContent(_errorCode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a receive failure has been detected.
        /// </summary>
        public bool HasReceiveFailure
        {
            get
            {
                return IsErrorReceive(_errorCode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a send failure has been detected.
        /// </summary>
        public bool HasSendFailure
        {
            get
            {
                return IsErrorSend(_errorCode);
            }
        }

        /// <summary>
        /// Gets a value indicating Ssl Time result failure has been detected.
        /// </summary>
        public bool HasSslFailure
        {
            get
            {
                return IsErrorSsl(_errorCode);
            }
        }

        /// <summary>
        /// Host or 'ip' of the target address.
        /// </summary>
        [DataMember]
        public string Host
        {
            get
            {
                return _host;
            }

            set
            {
                ConfigParameter.SetMember(ref _host, value, 255, RandomizeHostKey, ConfigParameter.SetMemberOptions.LowerCase);
            }
        }

        /// <summary>
        /// Host or 'ip' of the target address.
        /// </summary>
        public string HostAddress
        {
            get
            {
                StringBuilder link = new StringBuilder();

                // The output is host:port, with the address appended in brackets only when it
                // differs from the host text; with no host the address is used instead.
                if (null != _host)
                {
                    if (null != _address &&
                        (false == _address.ToString().Equals(_host)))
                    {
                        link.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1} [{2}]", _host, _port, _address.ToString());
                    }
                    else
                    {
                        link.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _host, _port);
                    }
                }
                else if (null != _address)
                {
                    link.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _address, _port);
                }
                // Returns null, not an empty string, when neither host nor address is set; callers
                // such as Write(TextFile) fall back to "NA".
                if (0 >= link.Length)
                {
                    return null;
                }
                else
                {
                    return link.ToString();
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds from the DNS start time until the last result time was received.
        /// </summary>
        public int LoadTimeMSec
        {
            get
            {
                // Load time is the first-byte time plus the receive time, so it covers DNS,
                // connect, SSL, send, wait and receive.
                return BaseWaterfallMetric.GetDenormalizedSumMSec(FirstByteTimeMSec, _receiveTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets the normalized number of milliseconds from the DNS start time until the last result time was received.
        /// </summary>
        public int LoadTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(LoadTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets the target port.
        /// </summary>
        [DataMember]
        public ushort Port
        {
            get
            {
                return _port;
            }

            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the data received in bytes.
        /// </summary>
        [DataMember]
        public int ReceiveSize
        {
            get
            {
                return _receiveSize;
            }

            set
            {
                _receiveSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds for data received.
        /// </summary>
        [DataMember]
        public int ReceiveTimeMSec
        {
            get
            {
                return _receiveTimeMSec;
            }

            set
            {
                _receiveTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the normalized number of milliseconds for data received.
        /// </summary>
        public int ReceiveTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_receiveTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets the size of the data sent in bytes.
        /// </summary>
        [DataMember]
        public int SendSize
        {
            get
            {
                return _sendSize;
            }

            set
            {
                _sendSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds for data sent.
        /// </summary>
        [DataMember]
        public int SendTimeMSec
        {
            get
            {
                return _sendTimeMSec;
            }

            set
            {
                _sendTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the normalized number of milliseconds for data sent.
        /// </summary>
        public int SendTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec);
            }
        }

        /// <summary>
        /// Gets the number of milliseconds from the DNS start time until the server response time.
        /// <para>ServerResponseTime = Connect + Send + Wait + Receive</para>
        /// </summary>
        public int ServerResponseTimeMSec
        {
            get
            {
                // This sum leaves out DNS and SSL time, despite the summary.
                return BaseWaterfallMetric.GetDenormalizedSumMSec(_connectTimeMSec, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec);
            }
        }

        /// <summary>
        /// Gets the normalized number of milliseconds from the DNS start time until the server response time.
        /// <para>ServerResponseTime = Connect + Send + Wait + Receive</para>
        /// </summary>
        public int ServerResponseTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(ServerResponseTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets the span of the port result.
        /// </summary>
        [DataMember]
        public TimeSpan Span
        {
            get
            {
                return _span;
            }

            set
            {
                _span = value;
                // Keeps _spanMSec in step with Span; SpanMSec can still be set on its own
                // afterwards.
                _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
            }
        }

        /// <summary>
        /// Gets the normalized span in milliseconds
        /// </summary>
        public int SpanMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_spanMSec);
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds spent in the Ssl Time key exchange. (Only for SSL and TLS connections. Not for FTP-SSL connections.)
        /// </summary>
        [DataMember]
        public int? SslTimeMSec
        {
            get
            {
                return _sslTimeMSec;
            }

            set
            {
                _sslTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets the normalized number of milliseconds spent in the Ssl Time key exchange. (Only for SSL and TLS connections. Not for FTP-SSL connections.)
        /// </summary>
        public int? SslTimeMSecNormalized
        {
            get
            {
                if (true == _sslTimeMSec.HasValue)
                {
                    return BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the total number of send and receive bytes
        /// </summary>
        public int TotalBytes
        {
            get
            {
                // Both sizes are int, so a very large pair could overflow.
                return _sendSize + _receiveSize;
            }
        }

        /// <summary>
        /// Gets the normalized total throughput, in bytes/second.
        /// </summary>
        public double TotalThroughput
        {
            get
            {
                // A null throughput from the utility comes back as 0.
                return SyntheticUtility.CalculateThroughput(TotalBytes, LoadTimeMSecNormalized).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets the number of milliseconds from the DNS start time until the last result time has been received.
        /// </summary>
        public int WaitReceiveTimeMSec
        {
            get
            {
                return BaseWaterfallMetric.GetDenormalizedSumMSec(_waitTimeMSec, _receiveTimeMSec);
            }
        }

        /// <summary>
        /// Gets the normalized number of milliseconds from the DNS start time until the last result time has been received.
        /// </summary>
        public int WaitReceiveTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(WaitReceiveTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets the number of milliseconds for the initial reply from the server.
        /// </summary>
        [DataMember]
        public int WaitTimeMSec
        {
            get
            {
                return _waitTimeMSec;
            }

            set
            {
                _waitTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets the normalized number of milliseconds for the initial reply from the server.
        /// </summary>
        public int WaitTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec);
            }
        }

        /// <summary>
        /// Gets or sets received raw http data.
        /// </summary>
        public string ReceiveData
        {
            get
            {
                return _receiveData;
            }

            set
            {
                _receiveData = value;
            }
        }



        /// <summary>
        /// Gets a value indicating whether any errors where detected.
        /// </summary>
        public bool HasError
        {
            get
            {
                return (AvailablePortTcpErrorCode.None != _errorCode);
            }
        }

        /// <summary>
        /// Gets the json array size of the serialized data.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                switch (Version)
                {
                    // Version 0 is treated as version 1, and any unknown version falls back to the
                    // newest layout size.
                    case 0:
                    case 1:
                        return JsonSizeV1;
                    case 2:
                        return JsonSizeV2;
                    case 3:
                        return JsonSizeV3;
                }
                return JsonSizeV3;
            }
        }

        /// <summary>
        /// Gets or sets the span in milliseconds
        /// </summary>
        [DataMember]
        public int SpanMSec
        {
            get
            {
                // A nonzero load time takes priority; the stored span is used only when all the
                // timing parts sum to zero, such as after a DNS failure.
                int dur = LoadTimeMSecNormalized;
                if (0 == dur)
                {
                    dur = _spanMSec;
                }
                return dur;
            }

            set
            {
                // Setting this does not change Span, so Span and SpanMSec can disagree until the
                // Span setter is called again.
                _spanMSec = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PortTcpData"/> class.
        /// </summary>
        public PortTcpData()
            :
            base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortTcpData"/> class.
        /// </summary>
        /// <param name="address">The IP address.</param>
        public PortTcpData(IPAddress address)
            :
            this(address, AvailablePortTcpErrorCode.None)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortTcpData"/> class.
        /// </summary>
        /// <param name="address">The IP address.</param>
        /// <param name="errorCode">The error code.</param>
        public PortTcpData(IPAddress address, AvailablePortTcpErrorCode errorCode)
            :
            base()
        {
            this._address = address;
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortTcpData"/> class.
        /// </summary>
        /// <param name="copyFrom">The specified PortTcpData instance to copy from.</param>
        public PortTcpData(PortTcpData copyFrom)
            :
            base(copyFrom)
        {
            // A new IPAddress is built from the bytes so the copy does not share the address
            // instance with the source.
            if (null != copyFrom._address)
            {
                this._address = new IPAddress(copyFrom._address.GetAddressBytes());
            }
            this._sendSize = copyFrom._sendSize;
            this._errorCode = copyFrom._errorCode;
            this._host = copyFrom._host;
            this._port = copyFrom._port;
            this._dnsTimeMSec = copyFrom._dnsTimeMSec;
            this._connectTimeMSec = copyFrom._connectTimeMSec;
            this._receiveSize = copyFrom._receiveSize;
            this._receiveTimeMSec = copyFrom._receiveTimeMSec;
            // _sendSize is assigned twice; _receiveData is not copied, so a clone always has no
            // received data.
            this._sendSize = copyFrom._sendSize;
            this._sendTimeMSec = copyFrom._sendTimeMSec;
            this._waitTimeMSec = copyFrom._waitTimeMSec;
            this._span = copyFrom._span;
            this._spanMSec = copyFrom._spanMSec;
            this._sslTimeMSec = copyFrom._sslTimeMSec;
        }

        #endregion

        #region Randomize

        /// <summary>
        /// Gets the parameters for a known version used for the Randomize function.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The known parameters to be updated with defaults if not present.</param>
        /// <returns>A dictionary containing the randomize parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Randomize parameter for the Version member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 3 });

        /// <summary>
        /// Randomize parameter for the Address member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, new string[] { "192.168.1.1", "203.0.113.56", "127.0.0.1" });

        /// <summary>
        /// Randomize parameter for the SendSize member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendSize = new RandomizeParameter(RandomizeSendSizeKey, 32, 1400);

        /// <summary>
        /// Randomize parameter for the ReceiveSize member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReceiveSize = new RandomizeParameter(RandomizeReceiveSizeKey, 0, 1024);

        /// <summary>
        /// Randomize parameter for the HasSslTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasSslTimeMSec = new RandomizeParameter(RandomizeHasSslTimeMSecKey, new long[] { 0, 0, 0, 1 });

        /// <summary>
        /// Randomize parameter for the Host member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.Lower, 5, 12);

        /// <summary>
        /// Randomize parameter for the Port member.
        /// </summary>
        private static readonly RandomizeParameter RandomizePort = new RandomizeParameter(RandomizePortKey, 1024, IPEndPoint.MaxPort);

        /// <summary>
        /// Randomize parameter for the DnsTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for the ConnectTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for the SendTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for the WaitTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for the ReceiveTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for the ErrorCode member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, new long[] { 0, 0, 0, 0, 0, 4, 58, 11, 6, 8 });

        /// <summary>
        /// Randomize parameter for the Span member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSpan = new RandomizeParameter(RandomizeSpanKey, 1, 1000);

        /// <summary>
        /// Randomize parameter for the SslTimeMSec member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 1000);

        #endregion

        /// <summary>
        /// Converts CSV header to string.
        /// </summary>
        /// <returns>The converted string.</returns>
        public static string GetCsvHeader()
        {
            return "host,error,dns-time,conn-time,ssl-time,send-time,wait-time,recv-time,send-size,recv-size,span\r\n";
        }

        /// <summary>
        /// Determines whether [is error DNS] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error DNS] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorDns(int errorCode)
        {
            // Only the low byte of the int is used, matching the single byte the binary format
            // stores.
            return IsErrorDns((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error DNS] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error DNS] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorDns(AvailablePortTcpErrorCode errorCode)
        {
            return (AvailablePortTcpErrorCode.Dns == errorCode);
        }

        /// <summary>
        /// Determines whether [is error connection] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error connection] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorConnection(int errorCode)
        {
            return IsErrorConnection((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error connection] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error connection] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorConnection(AvailablePortTcpErrorCode errorCode)
        {
            return ((AvailablePortTcpErrorCode.ConnectRequestFailed == errorCode) || (AvailablePortTcpErrorCode.ConnectionResultFailed == errorCode) || (AvailablePortTcpErrorCode.WebSocket == errorCode));
        }

        /// <summary>
        /// Determines whether [is error object system] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error object system] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorObjectContentSystem(int errorCode)
        {
            return IsErrorObjectContentSystem((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error object system] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error object system] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorObjectContentSystem(AvailablePortTcpErrorCode errorCode)
        {
            return (AvailablePortTcpErrorCode.ObjectContentSystem == errorCode);
        }

        /// <summary>
        /// Determines whether [is error page setting] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error page setting] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorPageContent(int errorCode)
        {
            return IsErrorPageContent((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error page setting] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error page setting] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorPageContent(AvailablePortTcpErrorCode errorCode)
        {
            return (AvailablePortTcpErrorCode.PageContentInvalidSize == errorCode ||
                    AvailablePortTcpErrorCode.PageContentInvalidRanges == errorCode ||
                    AvailablePortTcpErrorCode.PageContentInvalidSignature == errorCode ||
                    AvailablePortTcpErrorCode.PageContentInvalidKey == errorCode ||
                    AvailablePortTcpErrorCode.ScriptCategoryError == errorCode);
        }

        /// <summary>
        /// Determines whether [is error receive] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error receive] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorReceive(int errorCode)
        {
            return IsErrorReceive((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error receive] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error receive] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorReceive(AvailablePortTcpErrorCode errorCode)
        {
            return ((AvailablePortTcpErrorCode.ReceiveConnectionClosed == errorCode) || (AvailablePortTcpErrorCode.ReceiveResultFailed == errorCode));
        }

        /// <summary>
        /// Determines whether [is error send] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error send] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorSend(int errorCode)
        {
            return IsErrorSend((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error send] [the specified error code].
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error send] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorSend(AvailablePortTcpErrorCode errorCode)
        {
            return ((AvailablePortTcpErrorCode.SendConnectionClosed == errorCode) || (AvailablePortTcpErrorCode.SendResultFailed == errorCode));
        }

        /// <summary>
        /// Determines whether [is error Ssl Time] [the specified error code]. (Only for SSL and TLS connections. Not for FTP-SSL connections.)
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error Ssl Time] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorSsl(int errorCode)
        {
            return IsErrorSsl((AvailablePortTcpErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Determines whether [is error Ssl Time] [the specified error code]. (Only for SSL and TLS connections. Not for FTP-SSL connections.)
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        ///   <c>true</c> if [is error Ssl Time] [the specified error code]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsErrorSsl(AvailablePortTcpErrorCode errorCode)
        {
            return ((AvailablePortTcpErrorCode.SslTimeHandshake == errorCode) || (AvailablePortTcpErrorCode.SslTimeResultFailed == errorCode));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.AppendFormat(CultureInfo.InvariantCulture, "host=\"{0}\"", HostAddress);
            if (AvailablePortTcpErrorCode.None != _errorCode)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
            }
            if (0 != _dnsTimeMSec)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
            }
            if (0 != _connectTimeMSec)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", conn={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec, true));
            }
            if (true == _sslTimeMSec.HasValue)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", ssl={0}", BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, true));
            }
            if (0 != _sendTimeMSec)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", send={0} (size={1})", BaseWaterfallMetric.GetTimingString(_sendTimeMSec, true), _sendSize);
            }
            if (0 != _waitTimeMSec)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", wait={0}", BaseWaterfallMetric.GetTimingString(_waitTimeMSec, true));
            }
            if (0 != _receiveTimeMSec)
            {
                str.AppendFormat(CultureInfo.InvariantCulture, ", recv={0} (size={1})", BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, true), _receiveSize);
            }
            str.AppendFormat(CultureInfo.InvariantCulture, ", span={0}", BaseWaterfallMetric.GetTimingString(_spanMSec, true));

            return str.ToString();
        }

        #region ICloneable Members

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>A new copy of the PortTcpData.</returns>
        public object Clone()
        {
            return new PortTcpData(this);
        }

        #endregion

        #region BaseVersionedData

        /// <summary>
        /// Writes the BaseData.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            byte version = Version;

            base.Write(writer);

            // Field order here must match Read exactly and stay append-only: each newer version
            // only adds fields after the older ones, so a reader of any version can stop at its
            // own set.
            BinaryFileUtility.WriteVarBinary1(writer, _address != null ? _address.GetAddressBytes() : null);
            BinaryFileUtility.WriteVarString1(writer, _host);
            writer.Write(_port);
            // The error code is stored as a single byte, so any enum value above 255 would be
            // truncated on write.
            writer.Write((byte)_errorCode);
            writer.Write(_dnsTimeMSec);
            writer.Write(_connectTimeMSec);
            writer.Write(_sendTimeMSec);
            writer.Write(_waitTimeMSec);
            writer.Write(_receiveTimeMSec);
            writer.Write(_sendSize);
            writer.Write(_receiveSize);
            BinaryFileUtility.WriteTimeSpan(writer, _span);
            // Version 1 writes no SpanMSec and version 2 writes no SslTimeMSec; the nested checks
            // keep each version's layout a prefix of the next one.
            if (1 < version)
            {
                writer.Write(_spanMSec);
                if (2 < version)
                {
                    BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the BaseData.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(BinaryReader reader)
        {
            // The base data is read first because it sets Version, and the version decides which
            // trailing fields follow.
            base.Read(reader);

            byte version = Version;

            byte[] addr = null;
            BinaryFileUtility.ReadVarBinary1(reader, ref addr, true);
            if (null != addr)
            {
                _address = new IPAddress(addr);
            }
            else
            {
                _address = null;
            }
            BinaryFileUtility.ReadVarString1(reader, ref _host);
            _port = reader.ReadUInt16();
            // The byte is cast straight to the enum without the Enum.IsDefined check the ErrorCode
            // setter does, so an unknown value is kept as is rather than becoming Unknown.
            _errorCode = (AvailablePortTcpErrorCode)reader.ReadByte();
            _dnsTimeMSec = reader.ReadInt32();
            _connectTimeMSec = reader.ReadInt32();
            _sendTimeMSec = reader.ReadInt32();
            _waitTimeMSec = reader.ReadInt32();
            _receiveTimeMSec = reader.ReadInt32();
            _sendSize = reader.ReadInt32();
            _receiveSize = reader.ReadInt32();
            BinaryFileUtility.ReadTimeSpan(reader, ref _span);
            // Older records carry no SpanMSec, so it is derived from the stored TimeSpan here; for
            // version 2 and later it is overwritten just below by the stored value.
            _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
            // Reset before the version check so a version 1 or 2 record never keeps an SSL time
            // left over from an earlier read into this instance.
            _sslTimeMSec = null;
            if (1 < version)
            {
                _spanMSec = reader.ReadInt32();
                if (2 < version)
                {
                    BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
                }
            }

            // The end-of-record marker is read even for old versions, matching WriteEndOfRecord in
            // Write.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Serializes this instance in JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(out JsonObject writer)
        {
            byte version = Version;
            // JsonSize is only the initial capacity; the items actually added depend on the
            // version checks below.
            List<JsonObject> array = new List<JsonObject>(JsonSize);
            array.Add(new JsonObject(Version));
            if (_address != null)
            {
                array.Add(new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())));
            }
            else
            {
                array.Add(JsonObject.Null);
            }
            array.Add(new JsonObject(_host));
            array.Add(new JsonObject(_port));
            // The error code is written as a ushort here but Read casts it through byte, so only
            // values up to 255 round-trip.
            array.Add(new JsonObject((ushort)_errorCode));
            array.Add(new JsonObject(_dnsTimeMSec));
            array.Add(new JsonObject(_connectTimeMSec));
            array.Add(new JsonObject(_sendTimeMSec));
            array.Add(new JsonObject(_waitTimeMSec));
            array.Add(new JsonObject(_receiveTimeMSec));
            array.Add(new JsonObject(_sendSize));
            array.Add(new JsonObject(_receiveSize));
            array.Add(new JsonObject(_span));
            // The JSON array keeps the same version-gated, append-only order as the binary layout,
            // giving 13, 14 or 15 items for versions 1, 2 and 3.
            if (1 < version)
            {
                array.Add(new JsonObject(_spanMSec));
                if (2 < version)
                {
                    array.Add(_sslTimeMSec.HasValue ? new JsonObject(_sslTimeMSec.Value) : JsonObject.Null);
                }
            }
            writer = new JsonObject(array);
        }

        /// <summary>
        /// Deserializes this instance.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="System.Exception">Array size is too small</exception>
        public void Read(JsonObject reader)
        {
            // The first check only ensures the version slot and the base fields exist; the size
            // for the actual version is checked again once Version is known.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> array = reader.ArrayObject;
            JsonObject item;
            int i = 0;
            // Version must be set before JsonSize is read, because JsonSize switches on Version.
            Version = (byte)array[i++].IntegerObject;
            byte version = Version;
            // For example a version 2 array must hold at least 14 items, a version 3 array at
            // least 15.
            reader.ValidateArray(JsonSize);
            string addr = array[i++].StringObject;
            // Both null and an empty hex string give a null address, matching JsonObject.Null
            // written for a missing address.
            _address = (null != addr && 0 < addr.Length) ? new IPAddress(StringUtility.ConvertHexStringToByteArray(addr)) : null;
            // Goes through the Host setter, unlike the other fields, so the value is passed
            // through ConfigParameter.SetMember with its length limit and lower-casing.
            Host = array[i++].StringObject;
            _port = (ushort)array[i++].IntegerObject;
            _errorCode = (AvailablePortTcpErrorCode)(byte)array[i++].IntegerObject;
            _dnsTimeMSec = (int)array[i++].IntegerObject;
            _connectTimeMSec = (int)array[i++].IntegerObject;
            _sendTimeMSec = (int)array[i++].IntegerObject;
            _waitTimeMSec = (int)array[i++].IntegerObject;
            _receiveTimeMSec = (int)array[i++].IntegerObject;
            _sendSize = (int)array[i++].IntegerObject;
            _receiveSize = (int)array[i++].IntegerObject;
            // The Span setter also recomputes _spanMSec, so version 1 data gets a span in
            // milliseconds even though it stores none.
            Span = array[i++].TimeSpanObject;
            _sslTimeMSec = null;
            if (1 < version)
            {
                // For version 2 and later the stored SpanMSec replaces the value the Span setter
                // derived.
                _spanMSec = (int)array[i++].IntegerObject;
                if (2 < version)
                {
                    item = array[i++];
                    // A non-integer item, such as the null written for a missing SSL time, leaves
                    // _sslTimeMSec null.
                    if (true == item.IsInteger)
                    {
                        _sslTimeMSec = (int)item.IntegerObject;
                    }
                }
            }
        }

        /// <summary>
        /// Writes port log format.
        /// </summary>
        /// <param name="writer">The output file writer.</param>
        public void Write(TextFile writer)
        {
            writer.WriteNextField(HostAddress ?? "NA");
            writer.WriteNextField(_errorCode.ToString());
            writer.WriteNextField(DnsTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(ConnectTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            // An absent SSL time is written as an empty field, so CSV columns stay aligned with
            // GetCsvHeader.
            writer.WriteNextField(_sslTimeMSec.HasValue ? (SslTimeMSecNormalized.Value).ToString(CultureInfo.InvariantCulture) : string.Empty);
            writer.WriteNextField(SendTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(WaitTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(ReceiveTimeMSecNormalized.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(_sendSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(_receiveSize.ToString(CultureInfo.InvariantCulture));
            // The span column holds a formatted timing string, while the other time columns hold
            // normalized integers.
            writer.WriteNextField(BaseWaterfallMetric.GetTimingString(_spanMSec, true));
        }

        /// <summary>
        /// Gets the monitor header.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The header string</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter output = new HtmlWriter();
            output.Table().Tr().Th("Host").Th("Error<br/>Code").Th("DNS<br/>Time (msec)").Th("Connect<br/>Time (msec)").Th("SSL<br/>Time (msec)").Th("Send<br/>Time (msec)").Th("Wait<br/>Time (msec)").Th("Receive<br/>Time (msec)").Th("Send<br/>Bytes").Th("Receive<br/>Bytes").Th("Span (msec)").TrEnd();
            return output.ToString();
        }

        /// <summary>
        /// Gets the monitor content.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The content string</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter output = new HtmlWriter();
            output.Tr()
                .Td(HtmlUtility.Nobr(HostAddress))
                .Td(HasError ? _errorCode.ToString() : "&nbsp;")
                .Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_sslTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_sendTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_waitTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, false, false) ?? "&nbsp;", "right")
                .Td((0 < _sendSize) ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _sendSize) : "&nbsp;", "right")
                .Td((0 < _receiveSize) ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _receiveSize) : "&nbsp;", "right")
                .Td(BaseWaterfallMetric.GetTimingString(_spanMSec, false, false), "right")
                .TrEnd();
            return output.ToString();
        }

        #endregion

        #region IEquatable<PortTcpData> Members
        /// <summary>
        /// Equality comparison.
        /// </summary>
        /// <param name="other">The PortTcpData to compare with.</param>
        /// <returns>
        ///   <c>true</c> if are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PortTcpData other)
        {
            // _receiveData is not part of equality.
            return base.Equals(other) &&
                   string.Equals(_address != null ? _address.ToString() : string.Empty,
                       other._address != null ? other._address.ToString() : string.Empty) &&
                   string.Equals(_host, other._host) && _port.Equals(other._port) &&
                   _errorCode.Equals(other._errorCode) && _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
                   _connectTimeMSec.Equals(other._connectTimeMSec) &&
                   _sendTimeMSec.Equals(other._sendTimeMSec) && _waitTimeMSec.Equals(other._waitTimeMSec) &&
                   _receiveTimeMSec.Equals(other._receiveTimeMSec) && _sendSize.Equals(other._sendSize) &&
                   _receiveSize.Equals(other._receiveSize) && TimeSpanUtility.GetString(_span)
                       .Equals(TimeSpanUtility.GetString(other._span)) && _spanMSec.Equals(other._spanMSec) &&
                   ObjectUtility.Equals<int>(_sslTimeMSec, other._sslTimeMSec);
        }
        #endregion

        /// <summary>
        /// Randomize according to the passed in parameters based upon PortTcpDataRandomizeAfterSsl v102 algorithm.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void RandomizeAfterSSL(IDictionary<string, RandomizeParameter> parameters)
        {
            _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
            // Later phases are filled only when the earlier phase has no failure, so a send
            // failure leaves size, wait and receive at zero.
            if (false == HasSendFailure)
            {
                _sendSize = RandomizeUtility.RandomInt(parameters, RandomizeSendSize);
                if (false == HasReceiveFailure)
                {
                    _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                    _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                    _receiveSize = RandomizeUtility.RandomInt(parameters, RandomizeReceiveSize);
                }
            }
        }

        /// <summary>
        /// Randomize according to the passed in parameters based upon PortTcpDataRandomize v102 algorithm.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first ensures that any phase skipped because of an earlier failure stays at
            // zero.
            this.Clear();
            // Version is chosen first because it decides below whether an SSL time can be
            // generated at all.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
            Host = string.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
            // RandomByte limits the port to 0-255 even though the parameter range is 1024 up to
            // MaxPort.
            _port = RandomizeUtility.RandomByte(parameters, RandomizePort);
            _errorCode = (AvailablePortTcpErrorCode)(byte)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            // The checks follow the order of the phases: a DNS failure leaves every time at zero
            // and Span at TimeSpan.Zero.
            if (false == HasDnsFailure)
            {
                _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
                if (false == HasConnectionFailure)
                {
                    _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                    if (2 < version)
                    {
                        bool hasSslTime = RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec);
                        if (true == hasSslTime)
                        {
                            _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                            if (false == HasSslFailure)
                            {
                                RandomizeAfterSSL(parameters);
                            }
                        }
                        else
                        {
                            // An SSL error without an SSL time would be inconsistent, so the error
                            // is cleared and the run is treated as successful.
                            if (true == HasSslFailure)
                            {
                                _errorCode = AvailablePortTcpErrorCode.None;
                            }
                            RandomizeAfterSSL(parameters);
                        }
                    }
                    else
                    {
                        RandomizeAfterSSL(parameters);
                    }
                    // Span is set to the total load time so that SpanMSec and the sum of the
                    // phases agree.
                    Span = new TimeSpan(0, 0, 0, 0, LoadTimeMSecNormalized);
                }
                else
                {
                    // After a connection failure the load time covers only DNS, so the span is
                    // chosen separately.
                    Span = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpan);
                }
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            _address = null;
            _host = null;
            _port = 0;
            _errorCode = AvailablePortTcpErrorCode.None;
            _dnsTimeMSec = 0;
            _connectTimeMSec = 0;
            _sendTimeMSec = 0;
            _waitTimeMSec = 0;
            _receiveTimeMSec = 0;
            _sendSize = 0;
            _receiveSize = 0;
            // Going through the setter also resets _spanMSec to zero; _receiveData is not cleared.
            Span = TimeSpan.Zero;
            _sslTimeMSec = null;
        }
    }
}
