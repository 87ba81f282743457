/*
 * Holds the result of one server check: the target address, host and port, a one-byte error code,
 * an overall span, and optional timings for the connect, authentication, logout, search, list,
 * fetch and send phases plus a message size. The same fields pass through several formats: a
 * binary record written after the base class's own data, a 16-element positional JSON array, a CSV
 * row matching GetCsvHeader, an HTML table row matching GetMonitorHeader, and a key=value string
 * from ToString. Each format fixes its own field order, so the writer and reader of a format must
 * change together. Randomize clears the object and fills in test values, and the chosen error code
 * decides which timings are present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
    /// Equality compares the base data and then every field the binary record stores. Cloning goes
    /// through the copy constructor.
    /// </summary>
    [Serializable]
    [DataContract]
    public class IMapData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<IMapData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter
    {
        /// <summary>
        /// Returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters as this
        /// class's current version.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "IMapData";

        #region Randomize Constants
        /// <summary>
        /// Keys naming each randomized value. The RandomizeParameter instances below pair them with
        /// default values and hand them to RandomizeUtility together with the caller's dictionary.
        /// RandomizeHostKey is also passed to ConfigParameter.SetMember in the Host setter.
        /// </summary>
        public const string RandomizeVersionKey = "IMapData.Version";
        public const string RandomizeAddressKey = "IMapData.Address";
        public const string RandomizeDnsTimeMSecKey = "IMapData.DnsTimeMSec";
        public const string RandomizeErrorCodeKey = "IMapData.ErrorCode";
        public const string RandomizeHostKey = "IMapData.Host";
        public const string RandomizePortKey = "IMapData.Port";
        public const string RandomizeConnectTimeMSecKey = "IMapData.ConnectTime";
        public const string RandomizeWaitTimeMSecKey = "IMapData.WaitTime";
        public const string RandomizeAuthenticationTimeMSecKey = "IMapData.AuthenticationTime";
        public const string RandomizeLogoutTimeMSecKey = "IMapData.LogoutTime";
        public const string RandomizeSearchTimeMSecKey = "IMapData.SearchTime";
        public const string RandomizeListTimeMSecKey = "IMapData.ListTime";
        public const string RandomizeFetchTimeMSecKey = "IMapData.FetchTime";
        public const string RandomizeSendTimeMSecKey = "IMapData.SendTime";
        public const string RandomizeMessageSizeKey = "IMapData.MessageSize";
        public const string RandomizeSpanMSecKey = "IMapData.SpanMSec";

        /// <summary>
        /// The values after each key are the defaults the randomizer draws from. The address
        /// parameter lists three literal strings that Randomize then parses with
        /// IPAddress.TryParse.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1L);
        static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, "192.168.1.1", "203.0.113.56", "127.0.0.1");
        static readonly RandomizeParameter RandomizePort = new RandomizeParameter(RandomizePortKey, 1024L, 65535L);
        static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0L, 0L, 58L, 255L);
        static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.UpperLower, 5, 12);
        static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeAuthenticationTimeMSec = new RandomizeParameter(RandomizeAuthenticationTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeLogoutTimeMSec = new RandomizeParameter(RandomizeLogoutTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeSearchTimeMSec = new RandomizeParameter(RandomizeSearchTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeListTimeMSec = new RandomizeParameter(RandomizeListTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeFetchTimeMSec = new RandomizeParameter(RandomizeFetchTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeMessageSize = new RandomizeParameter(RandomizeMessageSizeKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 1L, 1000L);
        static readonly RandomizeParameter RandomizeSpanMSec = new RandomizeParameter(RandomizeSpanMSecKey, 1L, 2000L);
        #endregion Randomize Constants

        #region Private Members

        /// <summary>
        /// The constructors, both Read methods and Randomize store this field directly. Only the
        /// ErrorCode setter maps undefined values to Unknown.
        /// </summary>
        AvailableIMapErrorCode _errorCode;
        /// <summary>
        /// Phase timings in milliseconds, where null means the phase has no value. The binary,
        /// JSON, CSV and ToString outputs keep null distinct from zero, while GetMonitorContent
        /// passes 0 for a missing value.
        /// </summary>
        int? _dnsTimeMSec;
        int? _connectTimeMSec;
        int? _waitTimeMSec;
        int? _authenticationTimeMSec;
        int? _logoutTimeMSec;
        int? _searchTimeMSec;
        int? _listTimeMSec;
        int? _fetchTimeMSec;
        int? _sendTimeMSec;
        int? _messageSize;
        /// <summary>
        /// Overall span in milliseconds. Unlike the phase timings it is not nullable, and every
        /// output format writes it.
        /// </summary>
        int _spanMSec;

        IPAddress _address;
        string _host;
        UInt16 _port;
        string _serverData;

        #endregion Private Members

        #region Data Members

        [DataMember]
        public IPAddress Address
        {
            get { return _address; }
            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// Rebuilt from Address on every get as a new byte array, and null when there is no
        /// address. The setter discards its value, so assigning it never changes Address.
        /// </summary>
        [DataMember]
        public byte[] AddressBytes
        {
            get { return Address == null ? null : Address.GetAddressBytes(); }
            set
            {
            }
        }

        [DataMember]
        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set
            {
                _dnsTimeMSec = value;
            }
        }

        /// <summary>
        /// A missing DNS time yields 0 here. The same holds for Connect, Fetch and Send, whereas
        /// the Wait, Authentication, Logout, Search and List normalized properties return null for
        /// a missing value.
        /// </summary>
        public int DnsTimeMSecNormalized
        {
            get { return _dnsTimeMSec == null ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec.Value); }
        }

        /// <summary>
        /// Values outside the enum's defined members, such as a cast from an undefined number, are
        /// stored as Unknown instead.
        /// </summary>
        [DataMember]
        public AvailableIMapErrorCode ErrorCode
        {
            get { return _errorCode; }
            set
            {
                if (Enum.IsDefined(typeof(AvailableIMapErrorCode), value))
                {
                    _errorCode = value;
                }
                else
                {
                    _errorCode = AvailableIMapErrorCode.Unknown;
                }
            }
        }

        /// <summary>
        /// The Has* properties pass the current code to the static classifiers below. NoError and
        /// Unknown belong to no group, so for them every one of these properties is false.
        /// </summary>
        public bool HasConnectionFailure
        {
            get { return IsErrorConnection(_errorCode); }
        }

        public bool HasDnsFailure
        {
            get { return IsErrorDns(_errorCode); }
        }

        public bool HasAuthenticationFailure
        {
            get { return IsErrorAuthentication(_errorCode); }
        }

        public bool HasCommandFailure
        {
            get { return IsErrorCommand(_errorCode); }
        }

        public bool HasPageContentFailure
        {
            get { return IsErrorPageContent(_errorCode); }
        }

        public bool HasTimeoutFailure
        {
            get { return IsErrorTimeout(_errorCode); }
        }

        [DataMember]
        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set
            {
                _connectTimeMSec = value;
            }
        }

        public int ConnectTimeMSecNormalized
        {
            get { return _connectTimeMSec == null ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec.Value); }
        }

        [DataMember]
        public int? WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set
            {
                _waitTimeMSec = value;
            }
        }

        /// <summary>
        /// Returns null rather than 0 for a missing wait time, which is why ResponseTimeMSec
        /// applies GetValueOrDefault to it.
        /// </summary>
        public int? WaitTimeMSecNormalized
        {
            get { return _waitTimeMSec == null ? (int?)null : BaseWaterfallMetric.GetNormalizedMSec(_waitTimeMSec.Value); }
        }

        [DataMember]
        public int? AuthenticationTimeMSec
        {
            get { return _authenticationTimeMSec; }
            set
            {
                _authenticationTimeMSec = value;
            }
        }

        public int? AuthenticationTimeMSecNormalized
        {
            get { return _authenticationTimeMSec == null ? (int?)null : BaseWaterfallMetric.GetNormalizedMSec(_authenticationTimeMSec.Value); }
        }

        [DataMember]
        public int? LogOutTimeMSec
        {
            get { return _logoutTimeMSec; }
            set
            {
                _logoutTimeMSec = value;
            }
        }

        public int? LogOutTimeMSecNormalized
        {
            get { return _logoutTimeMSec == null ? (int?)null : BaseWaterfallMetric.GetNormalizedMSec(_logoutTimeMSec.Value); }
        }

        [DataMember]
        public int? SearchTimeMSec
        {
            get { return _searchTimeMSec; }
            set
            {
                _searchTimeMSec = value;
            }
        }

        public int? SearchTimeMSecNormalized
        {
            get { return _searchTimeMSec == null ? (int?)null : BaseWaterfallMetric.GetNormalizedMSec(_searchTimeMSec.Value); }
        }

        [DataMember]
        public int? ListTimeMSec
        {
            get { return _listTimeMSec; }
            set
            {
                _listTimeMSec = value;
            }
        }

        public int? ListTimeMSecNormalized
        {
            get { return _listTimeMSec == null ? (int?)null : BaseWaterfallMetric.GetNormalizedMSec(_listTimeMSec.Value); }
        }

        [DataMember]
        public int? FetchTimeMSec
        {
            get { return _fetchTimeMSec; }
            set
            {
                _fetchTimeMSec = value;
            }
        }

        public int FetchTimeMSecNormalized
        {
            get { return _fetchTimeMSec == null ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_fetchTimeMSec.Value); }
        }

        [DataMember]
        public int? SendTimeMSec
        {
            get { return _sendTimeMSec; }
            set
            {
                _sendTimeMSec = value;
            }
        }

        public int SendTimeMSecNormalized
        {
            get { return _sendTimeMSec == null ? 0 : BaseWaterfallMetric.GetNormalizedMSec(_sendTimeMSec.Value); }
        }

        [DataMember]
        public int? MessageSize
        {
            get { return _messageSize; }
            set
            {
                _messageSize = value;
            }
        }

        [DataMember]
        public string Host
        {
            get { return _host; }
            set
            {
                // Passes the value to ConfigParameter.SetMember with a limit argument of 255, the
                // randomize key and the TrimWhiteSpace option. JSON Read and Randomize assign
                // through this setter, but binary Read, the copy constructor and Clear write _host
                // directly.
                ConfigParameter.SetMember(ref _host, value, 255, RandomizeHostKey, ConfigParameter.SetMemberOptions.TrimWhiteSpace);
            }
        }

        /// <summary>
        /// Builds a display label from host, port and address. For example, host "srv" with port
        /// 143 and an address that prints differently gives "srv:143 [&lt;address&gt;]". A host
        /// equal to the address text gives "srv:143", no host falls back to "&lt;address&gt;:143",
        /// and neither returns null. The port is printed even when it is 0.
        /// </summary>
        public string HostAddress
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (_host != null)
                {
                    // The bracketed address is added only when its text differs from the host, so
                    // a host given as a literal IP is not shown twice.
                    if (_address != null && false == _address.ToString().Equals(_host))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1} [{2}]", _host, _port, _address.ToString());
                    }
                    else
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _host, _port);
                    }
                }
                else if (_address != null)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _address, _port);
                }
                // The builder stays empty only when both host and address are null, and callers
                // then see null. Write(TextFile) replaces that with "NA", and ToString prints
                // host="".
                return (sb.Length <= 0) ? null : sb.ToString();
            }
        }

        [DataMember]
        public ushort Port
        {
            get { return _port; }
            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// Sum of the normalized DNS, connect, wait and authentication times, with each missing
        /// term counting as 0. The other phases and the span are not included. Because the sum is
        /// an int, the getter never yields null. The setter ignores its value, so the member only
        /// carries derived output in the data contract.
        /// </summary>
        [DataMember]
        public int? ResponseTimeMSec
        {
            get { return DnsTimeMSecNormalized + ConnectTimeMSecNormalized + WaitTimeMSecNormalized.GetValueOrDefault() + AuthenticationTimeMSecNormalized.GetValueOrDefault(); }
            set { }
        }

        /// <summary>
        /// Passes the sum, whose terms are already normalized individually, through
        /// GetNormalizedMSec once more.
        /// </summary>
        public int? ResponseTimeMSecNormalized
        {
            get
            {
                var responseTimeMSec = ResponseTimeMSec;
                return responseTimeMSec == null ? null : (int?)BaseWaterfallMetric.GetNormalizedMSec(responseTimeMSec.Value);
            }
        }

        public string ServerData
        {
            get { return _serverData; }
            set
            {
                _serverData = value;
            }
        }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// True for any code other than NoError, including Unknown.
        /// </summary>
        public bool HasError
        {
            get { return AvailableIMapErrorCode.NoError != _errorCode; }
        }

        /// <summary>
        /// Element count that Read(JsonObject) checks after reading the version. It is virtual, so
        /// a derived type can report a longer array.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize { get { return JsonSizeV1; } }

        /// <summary>
        /// Matches the elements Write(out JsonObject) emits: version, address, host, port and error
        /// code, then ten nullable values, then span, for a total of 1+1+1+1+1+10+1 = 16.
        /// </summary>
        private const int JsonSizeV1 = 16;

        [DataMember]
        public int SpanMSec
        {
            get { return _spanMSec; }
            set
            {
                _spanMSec = value;
            }
        }

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// Leaves every field at its default: null address, host and timings, port 0, span 0, and
        /// the error code at the enum's zero value.
        /// </summary>
        public IMapData()
        {
        }

        public IMapData(IPAddress address)
            : this(address, AvailableIMapErrorCode.NoError)
        {
        }

        /// <summary>
        /// Sets only address and error code, without the ErrorCode setter's validation. The
        /// single-argument overload passes NoError.
        /// </summary>
        public IMapData(IPAddress address, AvailableIMapErrorCode errorCode)
        {
            _address = address;
            _errorCode = errorCode;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Supplies this class's current version and version key to
        /// RandomizeUtility.GetVersionParameters and returns its result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Lists thirteen column names in the same order Write(TextFile) emits its fields, so
        /// changing one requires the same change in the other.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static string GetCsvHeader()
        {
            return "host,error,span,dns-time,connect-time,wait-time,authentication-time,log-out-time,search-time,list-time,fetch-time,send-time,message-size";
        }

        /// <summary>
        /// The int overloads cast to byte before converting to the enum, so only the low 8 bits
        /// count. For example, 258 becomes 2 and is classified as if 2 had been passed.
        /// </summary>
        public static bool IsErrorAuthentication(int errorCode)
        {
            return IsErrorAuthentication((AvailableIMapErrorCode)(byte)errorCode);
        }

        public static bool IsErrorAuthentication(AvailableIMapErrorCode errorCode)
        {
            return (AvailableIMapErrorCode.Authentication == errorCode);
        }

        public static bool IsErrorCommand(int errorCode)
        {
            return IsErrorCommand((AvailableIMapErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Groups the Command, Login, Logout and Select codes as command failures.
        /// </summary>
        public static bool IsErrorCommand(AvailableIMapErrorCode errorCode)
        {
            return AvailableIMapErrorCode.Command == errorCode ||
                   AvailableIMapErrorCode.Login == errorCode ||
                   AvailableIMapErrorCode.Logout == errorCode ||
                   AvailableIMapErrorCode.Select == errorCode;
        }

        public static bool IsErrorConnection(int errorCode)
        {
            return IsErrorConnection((AvailableIMapErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Counts TLS errors as connection failures alongside plain connection errors.
        /// </summary>
        public static bool IsErrorConnection(AvailableIMapErrorCode errorCode)
        {
            return AvailableIMapErrorCode.Connection == errorCode || AvailableIMapErrorCode.TLS == errorCode;
        }

        public static bool IsErrorDns(int errorCode)
        {
            return IsErrorDns((AvailableIMapErrorCode)(byte)errorCode);
        }

        public static bool IsErrorDns(AvailableIMapErrorCode errorCode)
        {
            return AvailableIMapErrorCode.Dns == errorCode;
        }

        public static bool IsErrorPageContent(int errorCode)
        {
            return IsErrorPageContent((AvailableIMapErrorCode)(byte)errorCode);
        }

        /// <summary>
        /// Groups Redirects, ExceedsMaxSize and NoContent as content failures.
        /// </summary>
        public static bool IsErrorPageContent(AvailableIMapErrorCode errorCode)
        {
            return AvailableIMapErrorCode.Redirects == errorCode ||
                AvailableIMapErrorCode.ExceedsMaxSize == errorCode ||
                AvailableIMapErrorCode.NoContent == errorCode;
        }

        public static bool IsErrorTimeout(int errorCode)
        {
            return IsErrorTimeout((AvailableIMapErrorCode)(byte)errorCode);
        }

        public static bool IsErrorTimeout(AvailableIMapErrorCode errorCode)
        {
            return AvailableIMapErrorCode.Timeout == errorCode;
        }

        /// <summary>
        /// Produces host="&lt;label&gt;" first, adds error only when it is not NoError, always adds
        /// the span, and then adds each timing it covers only when that value is present. Times are
        /// formatted by GetTimingString and the size is printed as a plain number.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendFormat(CultureInfo.InvariantCulture, "host=\"{0}\"", HostAddress);

            if (_errorCode != AvailableIMapErrorCode.NoError)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ",error=\"{0}\"", _errorCode);
            }

            sb.AppendFormat(", span={0}", BaseWaterfallMetric.GetTimingString(_spanMSec, true));

            if (_dnsTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.Value, true));
            }

            if (_connectTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", connect_time={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec.Value, true));
            }

            if (_waitTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", wait_time={0}", BaseWaterfallMetric.GetTimingString(_waitTimeMSec.Value, true));
            }

            if (_authenticationTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", authentication_time={0}", BaseWaterfallMetric.GetTimingString(_authenticationTimeMSec.Value, true));
            }

            if (_logoutTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", logout_time={0}", BaseWaterfallMetric.GetTimingString(_logoutTimeMSec.Value, true));
            }

            if (_searchTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", search_time={0}", BaseWaterfallMetric.GetTimingString(_searchTimeMSec.Value, true));
            }

            if (_fetchTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", fetch_time={0}", BaseWaterfallMetric.GetTimingString(_fetchTimeMSec.Value, true));
            }

            if (_sendTimeMSec != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", send_time={0}", BaseWaterfallMetric.GetTimingString(_sendTimeMSec.Value, true));
            }

            if (_messageSize != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", size={0}", _messageSize);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a deep copy from the copy constructor, so the caller gets an independent
        /// instance.
        /// </summary>
        public object Clone()
        {
            return new IMapData(this);
        }

        /// <summary>
        /// Copies the base data first, then each field. The address is rebuilt from its bytes so
        /// the copy holds its own IPAddress instance rather than a shared one.
        /// </summary>
        public IMapData(IMapData copyFrom)
            : base(copyFrom)
        {
            if (copyFrom._address != null)
            {
                _address = new IPAddress(copyFrom._address.GetAddressBytes());
            }
            _errorCode = copyFrom._errorCode;
            _host = copyFrom._host;
            _port = copyFrom._port;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _authenticationTimeMSec = copyFrom._authenticationTimeMSec;
            _logoutTimeMSec = copyFrom._logoutTimeMSec;
            _searchTimeMSec = copyFrom._searchTimeMSec;
            _listTimeMSec = copyFrom._listTimeMSec;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _fetchTimeMSec = copyFrom._fetchTimeMSec;
            _messageSize = copyFrom._messageSize;
            _spanMSec = copyFrom._spanMSec;
        }

        /// <summary>
        /// Writes, after the base record: length-prefixed address bytes (null when absent), the
        /// host string, a 16-bit port, a one-byte error code and a 32-bit span. Ten nullable ints
        /// follow in the order dns, connect, wait, authentication, logout, list, fetch, search,
        /// send, size, which differs from the JSON order. Read(BinaryReader) must consume exactly
        /// this sequence.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.WriteVarBinary1((_address == null) ? null : _address.GetAddressBytes(), null);
            writer.WriteVarString1(_host);
            writer.Write(_port);
            // Stored as a single byte, which Read casts straight back to the enum without the
            // setter's validation.
            writer.Write((byte)_errorCode);
            writer.Write(_spanMSec);
            writer.WriteNullable(_dnsTimeMSec);
            writer.WriteNullable(_connectTimeMSec);
            writer.WriteNullable(_waitTimeMSec);
            writer.WriteNullable(_authenticationTimeMSec);
            writer.WriteNullable(_logoutTimeMSec);
            writer.WriteNullable(_listTimeMSec);
            writer.WriteNullable(_fetchTimeMSec);
            writer.WriteNullable(_searchTimeMSec);
            writer.WriteNullable(_sendTimeMSec);
            writer.WriteNullable(_messageSize);
            // Read expects this marker right after the message size, so any new field must be
            // added before it in both Write and Read.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Builds a positional array whose capacity is JsonSize. Readers identify fields only by
        /// index, so the order must match Read(JsonObject): version, hex address, host, port,
        /// error, dns, connect, wait, authentication, logout, search, list, send, fetch, size,
        /// span.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var va = new List<JsonObject>(JsonSize);
            va.Add(new JsonObject(this.Version));
            // The address is written as a hex string of its bytes, or JSON null when absent. Read
            // treats a null or empty string as no address.
            va.Add(_address != null ? new JsonObject(_address.GetAddressBytes().ConvertByteArrayToHexString()) : JsonObject.Null);
            va.Add(new JsonObject(_host));
            va.Add(new JsonObject(_port));
            // Written as an unsigned number. Read(JsonObject) narrows it back to a byte before
            // converting it to the enum.
            va.Add(new JsonObject((uint)_errorCode));
            va.Add(_dnsTimeMSec.HasValue ? new JsonObject(_dnsTimeMSec.Value) : JsonObject.Null);
            va.Add(_connectTimeMSec.HasValue ? new JsonObject(_connectTimeMSec.Value) : JsonObject.Null);
            va.Add(_waitTimeMSec.HasValue ? new JsonObject(_waitTimeMSec.Value) : JsonObject.Null);
            va.Add(_authenticationTimeMSec.HasValue ? new JsonObject(_authenticationTimeMSec.Value) : JsonObject.Null);
            va.Add(_logoutTimeMSec.HasValue ? new JsonObject(_logoutTimeMSec.Value) : JsonObject.Null);
            va.Add(_searchTimeMSec.HasValue ? new JsonObject(_searchTimeMSec.Value) : JsonObject.Null);
            va.Add(_listTimeMSec.HasValue ? new JsonObject(_listTimeMSec.Value) : JsonObject.Null);
            va.Add(_sendTimeMSec.HasValue ? new JsonObject(_sendTimeMSec.Value) : JsonObject.Null);
            va.Add(_fetchTimeMSec.HasValue ? new JsonObject(_fetchTimeMSec.Value) : JsonObject.Null);
            va.Add(_messageSize.HasValue ? new JsonObject(_messageSize.Value) : JsonObject.Null);
            va.Add(new JsonObject(_spanMSec));
            writer = new JsonObject(va);
        }

        /// <summary>
        /// Mirrors Write(BinaryWriter) field by field after base.Read. Fields are assigned
        /// directly, so the Host setter's processing and the ErrorCode validation do not apply to
        /// data read here.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte[] bytes = null;
            reader.ReadVarBinary1(ref bytes, true);
            // No address bytes in the record means no address. Otherwise the IPAddress constructor
            // takes the bytes as they were written.
            _address = bytes == null ? null : new IPAddress(bytes);
            reader.ReadVarString1(ref _host);
            _port = reader.ReadUInt16();
            _errorCode = (AvailableIMapErrorCode)reader.ReadByte();
            _spanMSec = reader.ReadInt32();
            reader.ReadNullable(out _dnsTimeMSec);
            reader.ReadNullable(out _connectTimeMSec);
            reader.ReadNullable(out _waitTimeMSec);
            reader.ReadNullable(out _authenticationTimeMSec);
            reader.ReadNullable(out _logoutTimeMSec);
            reader.ReadNullable(out _listTimeMSec);
            reader.ReadNullable(out _fetchTimeMSec);
            reader.ReadNullable(out _searchTimeMSec);
            reader.ReadNullable(out _sendTimeMSec);
            reader.ReadNullable(out _messageSize);
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Reads the positional array produced by Write(out JsonObject). The first check uses the
        /// version-1 size of 16, and the second uses JsonSize once the version is known, so a
        /// derived type can require more elements.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var va = reader.ArrayObject;
            int index = 0;
            this.Version = (byte)va[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            var address = va[index++].StringObject;
            // Hex text is converted back to bytes. IPAddress accepts only 4 or 16 bytes and throws
            // for any other length.
            _address = address != null && 0 < address.Length ? new IPAddress(address.ConvertHexStringToByteArray()) : null;
            // Assigned through the property, so the host goes through ConfigParameter.SetMember,
            // unlike on the binary path.
            this.Host = va[index++].StringObject;
            // Casts narrow the numbers without checking: the port keeps its low 16 bits, so 65536
            // would become 0, and the error code keeps its low byte.
            _port = (ushort)va[index++].IntegerObject;
            _errorCode = (AvailableIMapErrorCode)(byte)va[index++].IntegerObject;
            var _dnsTimeMSec = va[index++];
            // Local variables share the fields' names, so this. is needed to reach the field
            // instead of the local.
            this._dnsTimeMSec = _dnsTimeMSec.IsNull ? null : (int?)_dnsTimeMSec.IntegerObject;
            var _connectTimeMSec = va[index++];
            this._connectTimeMSec = _connectTimeMSec.IsNull ? null : (int?)_connectTimeMSec.IntegerObject;
            var _waitTimeMSec = va[index++];
            this._waitTimeMSec = _waitTimeMSec.IsNull ? null : (int?)_waitTimeMSec.IntegerObject;
            var _authenticationTimeMSec = va[index++];
            this._authenticationTimeMSec = _authenticationTimeMSec.IsNull ? null : (int?)_authenticationTimeMSec.IntegerObject;
            var _logoutTimeMSec = va[index++];
            this._logoutTimeMSec = _logoutTimeMSec.IsNull ? null : (int?)_logoutTimeMSec.IntegerObject;
            var _searchTimeMSec = va[index++];
            this._searchTimeMSec = _searchTimeMSec.IsNull ? null : (int?)_searchTimeMSec.IntegerObject;
            var _listTimeMSec = va[index++];
            this._listTimeMSec = _listTimeMSec.IsNull ? null : (int?)_listTimeMSec.IntegerObject;
            var _sendTimeMSec = va[index++];
            this._sendTimeMSec = _sendTimeMSec.IsNull ? null : (int?)_sendTimeMSec.IntegerObject;
            var _fetchTimeMSec = va[index++];
            this._fetchTimeMSec = _fetchTimeMSec.IsNull ? null : (int?)_fetchTimeMSec.IntegerObject;
            var _messageSize = va[index++];
            this._messageSize = _messageSize.IsNull ? null : (int?)_messageSize.IntegerObject;
            _spanMSec = (int)va[index++].IntegerObject;
        }

        /// <summary>
        /// Emits one CSV row in GetCsvHeader order. A missing host label becomes "NA", and each
        /// missing timing or size becomes an empty field. Present values are written through the
        /// matching properties using the invariant culture.
        /// </summary>
        public void Write(TextFile writer)
        {
            writer.WriteNextField(this.HostAddress ?? "NA");
            writer.WriteNextField(_errorCode.ToString());
            writer.WriteNextField(_spanMSec.ToString());
            writer.WriteNextField(_dnsTimeMSec != null ? DnsTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_connectTimeMSec != null ? ConnectTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_waitTimeMSec != null ? WaitTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_authenticationTimeMSec != null ? AuthenticationTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_logoutTimeMSec != null ? LogOutTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_searchTimeMSec != null ? SearchTimeMSec.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_listTimeMSec != null ? ListTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_fetchTimeMSec != null ? FetchTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_sendTimeMSec != null ? SendTimeMSecNormalized.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(_messageSize != null ? _messageSize.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
        }

        /// <summary>
        /// Builds the same thirteen columns, in the same order, as the cells GetMonitorContent
        /// writes, so the two methods must change together.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var page = new HtmlWriter();
            page.Table().Tr().Th("Host").Th("Error<br/>Code").Th("Span (msec)").Th("DNS<br/>Time (msec)").Th("Connect<br/>Time (msec)").
                Th("Wait<br/>Time (msec)").Th("Authentciation<br/>Time (msec)").Th("Logout<br/>Time (msec)").Th("Search<br/>Time (msec)").
                Th("List<br/>Time (msec)").Th("Fetch<br/>Time (msec)").Th("Send<br/>Time (msec)").Th("Message<br/>Size (bytes)").TrEnd();
            return page.ToString();
        }

        /// <summary>
        /// Missing timings are passed as 0 through GetValueOrDefault, and a null returned by
        /// GetTimingString becomes a non-breaking space. The error cell is blank when there is no
        /// error. The message size is shown with group separators only when positive, so 12345
        /// shows as "12,345".
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var page = new HtmlWriter();
            page.Tr().Td(HtmlUtility.Nobr(HostAddress)).
                    Td(HasError ? _errorCode.ToString() : "&nbsp;").
                    Td(_spanMSec).
                    Td(BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_connectTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_waitTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_authenticationTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_logoutTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_searchTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_listTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_fetchTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(BaseWaterfallMetric.GetTimingString(_sendTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right").
                    Td(((0 < _messageSize.GetValueOrDefault()) ? String.Format(CultureInfo.InvariantCulture, "{0:n0}", _messageSize.Value) : "&nbsp;"), "right").
                TrEnd();
            return page.ToString();
        }

        #endregion Methods

        #region IEquatable

        /// <summary>
        /// Compares the base data first, then addresses by their text, so two distinct IPAddress
        /// objects with the same value are equal and two missing addresses compare as equal empty
        /// strings. Hosts use ordinal, case-sensitive comparison. Nullable timings are equal when
        /// both are null or both hold the same value.
        /// </summary>
        public bool Equals(IMapData other)
        {
            return base.Equals(other) &&
                  String.Equals((_address != null) ? _address.ToString() : String.Empty, (other._address != null) ? other._address.ToString() : String.Empty, StringComparison.Ordinal) &&
                  String.Equals(_host, other._host, StringComparison.Ordinal) &&
                  _port.Equals(other._port) &&
                  _errorCode.Equals(other._errorCode) &&
                  _spanMSec.Equals(other._spanMSec) &&
                  _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
                  _connectTimeMSec.Equals(other._connectTimeMSec) &&
                  _waitTimeMSec.Equals(other._waitTimeMSec) &&
                  _authenticationTimeMSec.Equals(other._authenticationTimeMSec) &&
                  _logoutTimeMSec.Equals(other._logoutTimeMSec) &&
                  _searchTimeMSec.Equals(other._searchTimeMSec) &&
                  _listTimeMSec.Equals(other._listTimeMSec) &&
                  _fetchTimeMSec.Equals(other._fetchTimeMSec) &&
                  _sendTimeMSec.Equals(other._sendTimeMSec) &&
                  _messageSize.Equals(other._messageSize);
        }

        #endregion IEquatable

        #region IRandomize

        /// <summary>
        /// Resets through Clear, then draws version, address, host, port, error code and span.
        /// Timings and size are filled only as the error code allows: a DNS failure leaves all of
        /// them null, and a timeout keeps only the DNS time.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // If the drawn string is not a valid address, TryParse sets _address to null.
            IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
            Host = String.Format(CultureInfo.InvariantCulture, "www.{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
            _port = RandomizeUtility.RandomByte(parameters, RandomizePort);
            _errorCode = (AvailableIMapErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            _spanMSec = RandomizeUtility.RandomInt(parameters, RandomizeSpanMSec);
            // _errorCode must be assigned before this point because HasDnsFailure and
            // HasTimeoutFailure read it.
            if (!HasDnsFailure)
            {
                _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
                if (!HasTimeoutFailure)
                {
                    _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                    _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                    _authenticationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAuthenticationTimeMSec);
                    _logoutTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLogoutTimeMSec);
                    _searchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSearchTimeMSec);
                    _listTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeListTimeMSec);
                    _fetchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFetchTimeMSec);
                    _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                    _messageSize = RandomizeUtility.RandomInt(parameters, RandomizeMessageSize);
                }
            }
        }

        /// <summary>
        /// Resets every field the binary record stores: null address, host and timings, port 0,
        /// span 0 and NoError. The base data is left untouched.
        /// </summary>
        public void Clear()
        {
            _address = null;
            _host = null;
            _port = 0;
            _errorCode = AvailableIMapErrorCode.NoError;
            _spanMSec = 0;
            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _waitTimeMSec = null;
            _authenticationTimeMSec = null;
            _logoutTimeMSec = null;
            _searchTimeMSec = null;
            _listTimeMSec = null;
            _fetchTimeMSec = null;
            _sendTimeMSec = null;
            _messageSize = null;
        }

        #endregion IRandomize
    }
}
