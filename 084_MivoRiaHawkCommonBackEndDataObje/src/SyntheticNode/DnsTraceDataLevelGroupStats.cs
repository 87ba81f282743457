/*
 * Holds the result of a DNS trace against one name server: the server's address, port, requested
 * host input, bind name and nameserver id, the optional DNS return code, lookup and DNSSEC times,
 * an error message, optional ping and traceroute data, and two sets of service ids. The same
 * fields go through binary, array-style JSON, two dictionary JSON forms (full and abbreviated
 * keys), XML, a text-file row, HTML monitor rows and a ToString summary. Version decides which
 * fields the binary, array JSON and some dictionary and XML writes include, so each reader must
 * test the same version thresholds in the same order as its writer. Randomize fills an instance
 * with test values that fit the chosen version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// DnsTraceDataLevelGroupStats
    /// </summary>
    [DataContract, Serializable, CPDataContract(52)]
    public class DnsTraceDataLevelGroupStats : BaseVersionedData, ICloneable, IEquatable<DnsTraceDataLevelGroupStats>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter, IHasInternetServices
    {
        #region public const's

        /// <summary>
        /// Current Version Value
        /// </summary>
        public new const byte CurrentVersionValue = 6;
        /// <summary>
        /// GetInternetServicesUser added in V5
        /// </summary>
        public const byte InternetServicesVersion = 5;
        /// <summary>
        /// Class name for Randomize Config file name
        /// </summary>
        public const string ClassName = "DnsTraceDataLevelGroupStats";
        //-----------------------------------------------------------------
        // randomization keys
        //revision - for each version add boolean parameter.
        /// <summary>
        /// RandomizeVersionKey
        /// </summary>
        public const string RandomizeVersionKey = "DnsTraceDataLevelGroupStats.Version";
        /// <summary>
        /// RandomizeCountBytesKey
        /// </summary>
        public const string RandomizeCountBytesKey = "DnsTraceDataLevelGroupStats.CountBytes";
        /// <summary>
        /// RandomizeDnssecTimeMSecKey is added in V4
        /// </summary>
        public const string RandomizeDnssecTimeMSecKey = "DnsTraceDataLevelGroupStats.DnssecTimeMSec";
        /// <summary>
        /// RandomizeErrorMessageKey
        /// </summary>
        public const string RandomizeErrorMessageKey = "DnsTraceDataLevelGroupStats.ErrorMessage";
        /// <summary>
        /// RandomizeHasDnssecTimeKey is added in V4
        /// </summary>
        public const string RandomizeHasDnssecTimeKey = "DnsTraceDataLevelGroupStats.HasDnssecTime";
        /// <summary>
        /// RandomizeHasErrorMessageKey
        /// </summary>
        public const string RandomizeHasErrorMessageKey = "DnsTraceDataLevelGroupStats.HasErrorMessage";
        /// <summary>
        /// RandomizeHasInternetServicesKey - for InternetServicesVersion
        /// </summary>
        public const string RandomizeHasInternetServicesKey = "DnsTraceDataLevelGroupStats.HasInternetServices";
        /// <summary>
        /// RandomizeInternetServiceIdKey - for InternetServicesVersion
        /// </summary>
        public const string RandomizeInternetServiceIdKey = "DnsTraceDataLevelGroupStats.InternetServiceId";
        /// <summary>
        /// RandomizeInternetServicesCountKey - for InternetServicesVersion
        /// </summary>
        public const string RandomizeInternetServicesCountKey = "DnsTraceDataLevelGroupStats.InternetServicesCount";
        /// <summary>
        /// RandomizeHasPingDataKey
        /// </summary>
        public const string RandomizeHasPingDataKey = "DnsTraceDataLevelGroupStats.HasPingData";
        /// <summary>
        /// RandomizeHasReturnCodeKey
        /// </summary>
        public const string RandomizeHasReturnCodeKey = "DnsTraceDataLevelGroupStats.HasReturnCode";
        /// <summary>
        /// RandomizeHasTraceRouteDataKeyKey
        /// </summary>
        public const string RandomizeHasTraceRouteDataKey = "DnsTraceDataLevelGroupStats.HasTraceRouteData";
        /// <summary>
        /// RandomizeLookupTimeMSecKey
        /// </summary>
        public const string RandomizeLookupTimeMSecKey = "DnsTraceDataLevelGroupStats.LookupTimeMSec";
        /// <summary>
        /// RandomizeNameServerIdKey
        /// </summary>
        public const string RandomizeNameServerIdKey = "DnsTraceDataLevelGroupStats.NameServerId";
        /// <summary>
        /// RandomizeReturnCodeKey
        /// </summary>
        public const string RandomizeReturnCodeKey = "DnsTraceDataLevelGroupStats.ReturnCode";
        /// <summary>
        /// RandomizeServerAddressKey
        /// </summary>
        public const string RandomizeServerAddressKey = "DnsTraceDataLevelGroupStats.ServerAddress";
        /// <summary>
        /// RandomizeServerAddressInputKey - version 3
        /// </summary>
        public const string RandomizeServerAddressInputKey = "DnsTraceDataLevelGroupStats.ServerAddressInput";
        /// <summary>
        /// RandomizeServerHostNameBindKey
        /// </summary>
        public const string RandomizeServerHostNameBindKey = "DnsTraceDataLevelGroupStats.ServerHostNameBind";
        /// <summary>
        /// RandomizeHasStackMapServicesKey - for stack map services (version 6)
        /// </summary>
        public const string RandomizeHasStackMapServicesKey = "DnsTraceDataLevelGroupStats.HasStackMapServices";
        /// <summary>
        /// RandomizeStackMapServiceIdKey - for stack map services (version 6)
        /// </summary>
        public const string RandomizeStackMapServiceIdKey = "DnsTraceDataLevelGroupStats.StackMapServiceId";
        /// <summary>
        /// RandomizeStackMapServicesCountKey - for stack map services (version 6)
        /// </summary>
        public const string RandomizeStackMapServicesCountKey = "DnsTraceDataLevelGroupStats.StackMapServicesCount";
        /// <summary>
        /// RandomizeServerPortKey - version 2
        /// </summary>
        public const string RandomizeServerPortKey = "DnsTraceDataLevelGroupStats.ServerPort";

        #endregion public const

        #region private const's

        /// <summary>
        /// Element counts of the array JSON form, picked by JsonSize and checked in
        /// Read(JsonObject). Tracing Write(out JsonObject): version 1 has version, address, port,
        /// input, return code, lookup time, error, ping, traceroute and bind, 10 items. Version 2
        /// adds the nameserver id for 11. Version 3 still has one return-code slot, so it also has
        /// 11. Version 4 adds the DNSSEC time for 12, and versions 5 and 6 add the internet and
        /// stack map service arrays for 13 and 14.
        /// </summary>
        private const int JsonSizeV1 = 10;
        private const int JsonSizeV2 = 11;
        private const int JsonSizeV4 = 12;
        private const int JsonSizeV5 = 13;
        private const int JsonSizeV6 = 14;
        /// <summary>
        /// Full-name keys are used by WriteDictionary, ReadDictionary and the XML methods; the
        /// matching Abbr keys are used by Write/Read(IDictionary) and by the CPMember attributes.
        /// The lookup time is stored under ResponseTime/RT, so stored data depends on these exact
        /// strings rather than on the property names.
        /// </summary>
        private const string JsonSubKeyDnssecTimeMSec = "DnssecTime";
        private const string JsonKeyDnssecTimeMSecAbbr = "DT";
        private const string JsonSubKeyErrorMessage = "ErrorMessage";
        private const string JsonKeyErrorMessageAbbr = "EM";
        private const string JsonSubKeyPing = "Ping";
        private const string JsonKeyPingAbbr = "P";
        private const string JsonSubKeyTraceRoute = "TraceRoute";
        private const string JsonKeyTraceRouteAbbr = "TR";
        private const string JsonSubKeyLookupTimeMSec = "ResponseTime";
        private const string JsonKeyLookupTimeMSecAbbr = "RT";
        private const string JsonSubKeyReturnCode = "ReturnCode";
        private const string JsonKeyReturnCodeAbbr = "RC";
        private const string JsonSubKeyInternetServicesUsed = "InternetServicesUsed";
        private const string JsonKeyInternetServicesUsedAbbr = "ISU";
        private const string JsonSubKeyStackMapServicesUsed = "StackMapServicesUsed";
        private const string JsonKeyStackMapServicesUsedAbbr = "SSU";
        private const string JsonKeyServer = "Server";
        private const string JsonSubKeyNameServerId = "NameServerId";
        private const string JsonKeyNameServerIdAbbr = "NSI";
        private const string JsonSubKeyServerAddress = "Address";
        private const string JsonKeyServerAddressAbbr = "A";
        private const string JsonSubKeyServerAddressInput = "HostName";
        private const string JsonKeyServerAddressInputAbbr = "H";
        private const string JsonSubKeyServerHostNameBind = "Name";
        private const string JsonKeyServerHostNameBindAbbr = "N";
        private const string JsonSubKeyServerPort = "Port";
        private const string JsonKeyServerPortAbbr = "PR";
        /// <summary>
        /// These numbers match the CPMember ordinals on the properties, from 1 for ErrorMessage up
        /// to 13 for StackMapServicesUsed; keep the two in step when a member is added.
        /// </summary>
        private const byte ByteKeyErrorMessage = 1;
        private const byte ByteKeyPing = 2;
        private const byte ByteKeyTraceRoute = 3;
        private const byte ByteKeyLookupTimeMSec = 4;
        private const byte ByteKeyReturnCode = 5;
        private const byte ByteKeyNameServerId = 6;
        private const byte ByteKeyServerAddress = 7;
        private const byte ByteKeyServerAddressInput = 8;
        private const byte ByteKeyServerHostNameBind = 9;
        private const byte ByteKeyServerPort = 10;
        private const byte ByteKeyDnssecTimeMSec = 11;
        private const byte ByteKeyInternetServicesUsed = 12;
        private const byte ByteKeyStackMapServicesUsed = 13;

        /// <summary>
        /// Length limits passed to ConfigParameter.SetMember by the property setters and repeated
        /// as CPMember Max. Only paths that go through a setter see them; the binary Read, the copy
        /// constructor and Clear assign the backing fields directly. ServerAddressInput shares the
        /// 255 limit of ServerAddress.
        /// </summary>
        private const int ErrorMessageMaxLength = 255;
        internal const int NameServerIdMaxLength = 64;
        private const int ServerAddressMaxLength = 255;
        private const int ServerHostNameBindMaxLength = 64;

        // Stackmap services added in version 6. DnsTrace is the source of truth for the origin IP address for
        // DNS lookups, but that IP address may differ from the DNS-server IP address that the local caching
        // resolver communicated with. This is why we can't do this in JobProcessor based on the dns server IP
        // address: we must populate this iff the origin IP address was observed (by the local caching resolver
        // we were configured to use for testing).
        internal const int MinVersionToPopulateStackMapServices = 6;

        #endregion private const

        #region private members

        // version 1
        private int _lookupTimeMSec;
        /// <summary>
        /// Null means no return code was recorded. Only version 3 and later layouts can carry that
        /// state; for versions 1 and 2 the binary, array JSON, dictionary and XML writers fall back
        /// to GetValueOrDefault, so a null code is written as 0 and reads back as a real value.
        /// </summary>
        private AvailableDnsTraceRCode? _returnCode;
        // for Json
        private string _errorMessage; //[max 255]
        /// <summary>
        /// These strings are normally set through their properties, so length limits apply and
        /// ServerAddressInput loses a trailing dot; the nameserver id is limited to 64 by
        /// NameServerIdMaxLength.
        /// </summary>
        private string _nameServerId;
        private string _serverAddress; //[max 255]
        private string _serverAddressInput; //[max 255]
        private string _serverHostNameBind; //[max 64]
        /// <summary>
        /// Written unconditionally by the binary, dictionary and XML writers, with 0 when no port
        /// is known.
        /// </summary>
        private ushort _serverPort;
        /// <summary>
        /// Optional nested results; null means the sub-test produced nothing. The copy constructor
        /// copies them with their own copy constructors, and TotalSpanMSecNormalized counts a
        /// missing one as 0.
        /// </summary>
        private PingData _pingData;
        private TraceRouteData _traceRouteData;
        /// <summary>
        /// Service-id sets stay null until the first nonzero id is added, so readers of these
        /// fields must allow null. The add helpers drop id 0 and the stack map set stops growing at
        /// 32 entries; the Set* property setters bypass both checks.
        /// </summary>
        private HashSet<Int16> _setInternetServicesUsed;
        private HashSet<Int32> _setStackMapServicesUsed;
        // not written to persistence
        private bool _hasItems;
        /// <summary>
        /// Runtime-only state: no writer in this class persists _hasItems, _countBytes or
        /// _socketError. _countBytes still appears in the text, HTML and ToString output, and of
        /// the three only _countBytes is reset by Clear.
        /// </summary>
        private int _countBytes;        //[not persisted]
        private SocketError _socketError;

        #endregion private members


        #region public properties

        /// <summary>
        /// server address (IP address or host name) and port from _serverAddress and _serverPort.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Object creation")]
        public IPAddress Address
        {
            // Builds a new IPAddress on each call from the stored address text. It returns null
            // when the address is null or empty, or when the text is a host name rather than an IP
            // literal, because IPAddress.TryParse leaves its out value null on failure. The port
            // is not part of the result.
            get
            {
                IPAddress returnAddress = null;
                if (!string.IsNullOrEmpty(_serverAddress))
                {
                    // server is a IP Address
                    IPAddress.TryParse(_serverAddress, out returnAddress);
                }
                return returnAddress;
            }
        }

        /// <summary>
        /// CountBytes read by TCP request [not persisted to disk and not tranmitted in work item results].
        /// Modified only by TCP sub task.
        /// </summary>
        [IgnoreDataMember]
        public int CountBytes
        {
            // No reader in this class sets this value; only Clear resets it to 0 and the copy
            // constructor copies it.
            get
            {
                return _countBytes;
            }
            set
            {
                _countBytes = value;
            }
        }

        /// <summary>
        /// Dnssec lookup time in milliseconds.
        /// </summary>
        [CPMember(11, JsonKey = JsonKeyDnssecTimeMSecAbbr), DataMember]
        public int DnssecTimeMSec { get; set; }

        /// <summary>
        /// DnssecTimeMSec as normalized (MinMSec or MaxMSec). Use for import.
        /// </summary>
        public int DnssecTimeMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(DnssecTimeMSec);

        /// <summary>
        /// error message
        /// </summary>
        [CPMember(1, JsonKey = JsonKeyErrorMessageAbbr, Max = ErrorMessageMaxLength), DataMember]
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                // Stored through ConfigParameter.SetMember with the 255 limit and the randomize
                // key; the binary Read fills the field without this setter.
                ConfigParameter.SetMember(ref _errorMessage, value, ErrorMessageMaxLength, RandomizeErrorMessageKey);
            }
        }

        /// <summary>
        /// List of Internet Services Used.
        /// No more than 8 instances are saved and transmitted to Indium. Extra entries are discarded.
        /// </summary>
        [CPMember(12, JsonKey = JsonKeyInternetServicesUsedAbbr), DataMember]
        public List<Int16> InternetServicesUsed
        {
            // logic for reading and writing to json
            get
            {
                // Returns a fresh List on every call, in the set's enumeration order, so changes
                // to the returned list never reach this object; null when no set exists.
                return _setInternetServicesUsed == null ? null : _setInternetServicesUsed.ToList();
            }
            set
            {
                // Empties an existing set in place instead of dropping it, then adds the new ids
                // through the filtering helper. Setting null or only zero ids therefore leaves an
                // empty but non-null set when one existed before, while on a fresh instance the
                // set stays null.
                if (_setInternetServicesUsed != null)
                {
                    _setInternetServicesUsed.Clear();
                }
                AddInternetServicesUsed(value);
            }
        }

        /// <summary>
        /// Set of Internet services used. Null if no items
        /// </summary>
        public HashSet<Int16> SetInternetServicesUsed
        {
            // Exposes the live set: callers that change it change this object, and assigning here
            // skips the zero-id filter of AddInternetServiceUsed.
            get => _setInternetServicesUsed;
            set => _setInternetServicesUsed = value;
        }

        /// <summary>
        /// List of Stackmap services Used.
        /// No more than 32 instances are saved and transmitted to Indium. Extra entries are discarded.
        /// </summary>
        [CPMember(13, JsonKey = JsonKeyStackMapServicesUsedAbbr), DataMember]
        public List<Int32> StackMapServicesUsed
        {
            // logic for reading and writing to json
            get
            {
                // Same copy rule as InternetServicesUsed: each call builds a new List, or returns
                // null when no set exists.
                return _setStackMapServicesUsed == null ? null : _setStackMapServicesUsed.ToList();
            }
            set
            {
                // Clears in place, then re-adds through AddStackMapServiceUsed, so zero ids are
                // dropped and at most 32 ids are kept. For example a 40-id list keeps the first 32
                // distinct nonzero ids in the list's order.
                if (_setStackMapServicesUsed != null)
                {
                    _setStackMapServicesUsed.Clear();
                }
                AddStackMapServicesUsed(value);
            }
        }

        /// <summary>
        /// Set of StackMap services used. Null if no items
        /// </summary>
        public HashSet<Int32> SetStackMapServicesUsed
        {
            // Live set reference; assigning here skips both the zero filter and the 32-entry
            // limit.
            get => _setStackMapServicesUsed;
            set => _setStackMapServicesUsed = value;
        }

        /// <summary>
        /// lookup time - milliseconds
        /// </summary>
        [CPMember(4, JsonKey = JsonKeyLookupTimeMSecAbbr), DataMember]
        public int LookupTimeMSec
        {
            get
            {
                return _lookupTimeMSec;
            }
            set
            {
                _lookupTimeMSec = value;
            }
        }

        /// <summary>
        /// Version 2
        /// nameserver ID of target server [for json]
        /// [optional]
        /// </summary>
        [CPMember(6, JsonKey = JsonKeyNameServerIdAbbr, Max = NameServerIdMaxLength), DataMember]
        public string NameServerId
        {
            get
            {
                return _nameServerId;
            }
            set
            {
                // Limited to NameServerIdMaxLength (64) through ConfigParameter.SetMember.
                ConfigParameter.SetMember(ref _nameServerId, value, NameServerIdMaxLength, RandomizeNameServerIdKey);
            }
        }

        /// <summary>
        /// ping data
        /// [optional]
        /// </summary>
        [CPMember(2, JsonKey = JsonKeyPingAbbr), DataMember]
        public PingData Ping
        {
            get
            {
                return _pingData;
            }
            set
            {
                _pingData = value;
            }
        }

        /// <summary>
        /// DNS error code
        /// </summary>
        [CPMember(5, JsonKey = JsonKeyReturnCodeAbbr), DataMember]
        public AvailableDnsTraceRCode? ReturnCode
        {
            get
            {
                return _returnCode;
            }
            set
            {
                _returnCode = value;
            }
        }

        /// <summary>
        /// IP Address of target dns server
        /// </summary>
        [CPMember(7, JsonKey = JsonKeyServerAddressAbbr, Max = ServerAddressMaxLength), DataMember]
        public string ServerAddress
        {
            get
            {
                return _serverAddress;
            }
            set
            {
                // Stored through SetMember with the 255 limit. Address parses this text, and
                // ServerAddressInfo and ServerAddressInputHost compare it with ServerAddressInput.
                ConfigParameter.SetMember(ref _serverAddress, value, ServerAddressMaxLength, RandomizeServerAddressKey);
            }
        }

        /// <summary>
        /// ServerAddressInfo with ServerAddressInput, ServerHostNameBind and NameServerId if any in format "addr(input,bind=name,nsid=nsid)"
        /// </summary>
        public string ServerAddressInfo
        {
            get
            {
                // Builds "address:port" and appends a parenthesised list only when there is
                // something to add. For example address A, port 53, input H, no bind and nsid X
                // gives "A:53(H, nsid=X)"; with the input equal to the address and nothing else
                // set the result is just "A:53".
                StringBuilder result = new StringBuilder();
                result.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _serverAddress, _serverPort);
                // string.Equals here is ordinal and case-sensitive, so an input that differs from
                // the address only in letter case counts as different and is shown.
                bool hasInput = !string.IsNullOrEmpty(_serverAddressInput) && !string.Equals(_serverAddress, _serverAddressInput);
                bool hasBind = !string.IsNullOrEmpty(_serverHostNameBind);
                bool hasNsId = !string.IsNullOrEmpty(_nameServerId);
                if (hasInput || hasBind || hasNsId)
                {
                    result.Append("(");
                    // The separator ", " is written only before an item that follows another item,
                    // so the list never starts or ends with a comma.
                    if (hasInput)
                    {
                        result.Append(_serverAddressInput);
                    }
                    if (hasBind)
                    {
                        if (hasInput)
                        {
                            result.Append(", ");
                        }
                        result.AppendFormat("bind={0}", _serverHostNameBind);
                    }
                    if (hasNsId)
                    {
                        if (hasInput || hasBind)
                        {
                            result.Append(", ");
                        }
                        result.AppendFormat("nsid={0}", _nameServerId);
                    }
                    result.Append(")");
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Target dns name server input (present if redirected)
        /// </summary>
        [CPMember(8, JsonKey = JsonKeyServerAddressInputAbbr, Max = ServerAddressMaxLength), DataMember]
        public string ServerAddressInput
        {
            get
            {
                return _serverAddressInput;
            }
            set
            {
                // The value is stored through SetMember first and trimmed afterwards, so the 255
                // limit is applied to the untrimmed text.
                ConfigParameter.SetMember(ref _serverAddressInput, value, ServerAddressMaxLength, RandomizeServerAddressInputKey);

                // remove a trailing dot: it won't be in the output from the server, so as far as we are
                // concerned, foo.invalid. is the same as foo.invalid: we don't want them to be shown as different
                if (_serverAddressInput != null)
                {
                    int lengthMinusOne = _serverAddressInput.Length - 1;
                    // Only strings of two or more characters lose a final dot: "a." becomes "a",
                    // while a lone "." (lengthMinusOne 0) and an empty string (lengthMinusOne -1)
                    // are kept. Only one trailing dot is removed, so "a.." becomes "a.".
                    if (0 < lengthMinusOne && _serverAddressInput[lengthMinusOne].Equals('.'))
                    {
                        _serverAddressInput = _serverAddressInput.Substring(0, lengthMinusOne);
                    }
                }
            }
        }

        /// <summary>
        /// Target dns name server input if different from server address; or null if same
        /// </summary>
        public string ServerAddressInputHost
        {
            get
            {
                // Null when the input is null, empty or ordinally equal to the address, so callers
                // get a value only when the input text differs from the stored address.
                return string.IsNullOrEmpty(_serverAddressInput) || string.Equals(_serverAddress, _serverAddressInput) ? null : _serverAddressInput;
            }
        }

        /// <summary>
        /// Target dns name server hostname bind present if redirected
        /// </summary>
        [CPMember(9, JsonKey = JsonKeyServerHostNameBindAbbr, Max = ServerHostNameBindMaxLength), DataMember]
        public string ServerHostNameBind
        {
            get
            {
                return _serverHostNameBind;
            }
            set
            {
                ConfigParameter.SetMember(ref _serverHostNameBind, value, ServerHostNameBindMaxLength, RandomizeServerHostNameBindKey);
            }
        }

        /// <summary>
        /// Version 3
        /// Target dns name server port
        /// </summary>
        [CPMember(10, JsonKey = JsonKeyServerPortAbbr), DataMember]
        public ushort ServerPort
        {
            get
            {
                return _serverPort;
            }
            set
            {
                _serverPort = value;
            }
        }

        /// <summary>
        /// sum of milisecond timings plus min values.
        /// </summary>
        public int TotalLookupTimeMSecNormalized
        {
            get
            {
                // Passes the raw lookup time through BaseWaterfallMetric.GetNormalizedMSec; unlike
                // TotalSpanMSecNormalized it leaves out ping and traceroute.
                return BaseWaterfallMetric.GetNormalizedMSec(_lookupTimeMSec);
            }
        }

        /// <summary>
        /// sum of milisecond timings plus min values.
        /// </summary>
        public int TotalSpanMSecNormalized
        {
            get
            {
                // Adds the normalized lookup time to the normalized spans of ping and traceroute,
                // counting each missing nested object as 0.
                return BaseWaterfallMetric.GetNormalizedMSec(_lookupTimeMSec)
                    + (_pingData == null ? 0 : _pingData.SpanMSecNormalized)
                    + (_traceRouteData == null ? 0 : _traceRouteData.SpanMSecNormalized);
            }
        }

        /// <summary>
        /// trace route data
        /// [optional]
        /// </summary>
        [CPMember(3, JsonKey = JsonKeyTraceRouteAbbr), DataMember]
        public TraceRouteData TraceRoute
        {
            get
            {
                return _traceRouteData;
            }
            set
            {
                _traceRouteData = value;
            }
        }

        #region IgnoreDataMember

        /// <summary>
        /// Is there anything to report about dnstrace test
        /// </summary>
        [IgnoreDataMember]
        public bool HasItems
        {
            get
            {
                // Set by callers only; nothing in this class reads it, serializes it, copies it in
                // the copy constructor or resets it in Clear.
                return _hasItems;
            }
            set
            {
                _hasItems = value;
            }
        }

        /// <summary>
        /// Socket error code [not persisted]
        /// </summary>
        [IgnoreDataMember]
        public SocketError SocketErrorCode
        {
            // Shown by ToStringTabbed when nonzero; the copy constructor does not copy it and
            // Clear does not reset it.
            get
            {
                return _socketError;
            }
            set
            {
                _socketError = value;
            }
        }

        #endregion IgnoreDataMember

        #endregion public properties

        #region BaseVersionedData Implementation and Related

        /// <summary>
        /// current version
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                // The version new data is created at; readers and writers use the per-instance
                // Version, which may be older.
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// JSON size in number of items, which depends on Version.
        /// </summary>
        public virtual int JsonSize
        {
            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Simple shortcut")]
            get
            {
                byte version = Version;
                // Maps Version to the array length: 6 and above give 14, 5 gives 13, 4 gives 12, 2
                // and 3 give 11, and 0 or 1 give 10. Version 3 shares the version 2 size because
                // its return code still takes one slot (an integer or null) and the DNSSEC time
                // only appears from version 4.
                return version > 5 ? JsonSizeV6 : (version > 4 ? JsonSizeV5 : (version > 3 ? JsonSizeV4 : (version > 1 ? JsonSizeV2 : JsonSizeV1)));
            }
        }

        #endregion BaseVersionedData Implementation and Related

        #region construction

        /// <summary>
        /// Required for persistence
        /// </summary>
        public DnsTraceDataLevelGroupStats()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public DnsTraceDataLevelGroupStats(DnsTraceDataLevelGroupStats copyFrom)
            : base(copyFrom)
        {
            // Copies every persisted field plus the byte count. Strings and value types are taken
            // as they are, ping and traceroute get their own copies, and the service sets become
            // new sets, so later adds on either object do not affect the other. _hasItems and
            // _socketError are not copied.
            _countBytes = copyFrom._countBytes;
            DnssecTimeMSec = copyFrom.DnssecTimeMSec;
            _errorMessage = copyFrom._errorMessage;
            _lookupTimeMSec = copyFrom._lookupTimeMSec;
            if (copyFrom._pingData != null)
            {
                _pingData = new PingData(copyFrom._pingData);
            }
            if (copyFrom._traceRouteData != null)
            {
                _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
            }
            _returnCode = copyFrom._returnCode;
            _serverAddress = copyFrom._serverAddress;
            _serverAddressInput = copyFrom._serverAddressInput;
            _serverHostNameBind = copyFrom._serverHostNameBind;
            _serverPort = copyFrom._serverPort;
            _nameServerId = copyFrom._nameServerId;
            // A source set that is null or empty leaves this copy's set null, so an empty set on
            // the source becomes null here.
            if (copyFrom._setInternetServicesUsed.SafeCount() > 0)
            {
                _setInternetServicesUsed = new HashSet<Int16>(copyFrom._setInternetServicesUsed);
            }
            if (copyFrom._setStackMapServicesUsed.SafeCount() > 0)
            {
                _setStackMapServicesUsed = new HashSet<Int32>(copyFrom._setStackMapServicesUsed);
            }
        }

        #endregion construction

        #region public methods

        /// <summary>
        /// Get randomize parameter for given version + core version
        /// </summary>
        /// <param name="version">desired version</param>
        /// <param name="parameters">input parameter dictionary</param>
        /// <returns>output parameters dictionary</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key, so
            // the returned dictionary is built for the requested version of this type.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// ToString with single line break and no new line
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Same text as ToStringTabbed with no indentation.
            return ToStringTabbed(0);
        }

        #endregion public methods

        #region public method - ICloneable Related

        /// <summary>
        /// clone
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Copy Constructor")]
        public object Clone()
        {
            // Deep copy through the copy constructor.
            return new DnsTraceDataLevelGroupStats(this);
        }

        #endregion public method - ICloneable Related

        #region public method - BinaryReader and writer

        /// <summary>
        /// write to a binary writer
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // The byte order here is the stored format: Read must consume the same fields in the
            // same order under the same version tests, and a new field can only be appended behind
            // a new version test. Read takes Version after base.Read, so the base part must stay
            // first.
            base.Write(writer);
            byte version = Version;
            // Address, port and host input lead every version; the port is written as a two-byte
            // ushort.
            writer.WriteVarString1(_serverAddress);
            writer.Write(_serverPort);
            writer.WriteVarString1(_serverAddressInput);
            // From version 3 the return code is a presence flag followed by a byte only when
            // present, and version 4 adds the DNSSEC time as an Int32 right after it. For version
            // 4 with no code this writes false then the time; with code 5 it writes true, 5, then
            // the time.
            if (version > 2)
            {
                bool hasReturnCode = _returnCode.HasValue;
                writer.Write(hasReturnCode);
                if (hasReturnCode)
                {
                    writer.Write((byte)_returnCode.GetValueOrDefault());
                }
                if (version > 3)
                {
                    writer.Write(DnssecTimeMSec);
                }
            }
            else
            {
                // Versions 1 and 2 always write one byte, so a null code becomes 0.
                writer.Write((byte)_returnCode.GetValueOrDefault());
            }
            // Lookup time, error message, ping, traceroute and bind follow in every version.
            writer.Write(_lookupTimeMSec);
            writer.WriteVarString1(_errorMessage);
            writer.WriteObject(_pingData);
            writer.WriteObject(_traceRouteData);
            writer.WriteVarString1(_serverHostNameBind);
            // Version-gated tail: the nameserver id from version 2, internet service ids as a
            // short collection from 5, stack map ids as an int collection from 6. The nesting
            // means a later field never appears without the earlier ones.
            if (version > 1)
            {
                writer.WriteVarString1(_nameServerId);
                if (version > 4)
                {
                    writer.WriteShortCollection1(_setInternetServicesUsed);
                    if (version > 5)
                    {
                        writer.WriteIntCollection2(_setStackMapServicesUsed);
                    }
                }
            }
            // End-of-record marker matched by ReadEndOfRecord in Read.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// read from a binary writer
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            // Mirror of Write(BinaryWriter). Fields are assigned directly, so setter limits and
            // the trailing-dot trim are not applied, and Clear is not called first.
            base.Read(reader);
            byte version = Version;
            reader.ReadVarString1(ref _serverAddress);
            _serverPort = reader.ReadUInt16();
            reader.ReadVarString1(ref _serverAddressInput);
            // Reset before the version branch because data older than version 4 carries no DNSSEC
            // time and would otherwise keep the previous value.
            DnssecTimeMSec = 0;
            if (version > 2)
            {
                bool hasReturnCode = reader.ReadBoolean();
                // A false flag stores null, keeping the "no code" state apart from a code of 0.
                if (hasReturnCode) _returnCode = (AvailableDnsTraceRCode)reader.ReadByte(); else _returnCode = null;
                if (version > 3) DnssecTimeMSec = reader.ReadInt32();
            }
            else // it was changed from byte to bool + byte in version 3
            {
                // Versions 1 and 2 hold a bare byte, so the code read here is never null.
                _returnCode = (AvailableDnsTraceRCode)reader.ReadByte();
            }
            _lookupTimeMSec = reader.ReadInt32();
            reader.ReadVarString1(ref _errorMessage);
            reader.ReadObject(ref _pingData);
            reader.ReadObject(ref _traceRouteData);
            reader.ReadVarString1(ref _serverHostNameBind);
            // read in InternetServicesVersion
            _nameServerId = null;
            // _nameServerId is cleared just above for the same reason as DnssecTimeMSec: version 1
            // data has no nameserver id.
            if (version > 1)
            {
                reader.ReadVarString1(ref _nameServerId);
                if (version > 4)
                {
                    // Added through the helper, which drops zero ids. Because Read does not clear
                    // first, ids already in the set stay and the read ids join them; the same
                    // holds for the stack map set below, which also stops at 32 entries.
                    AddInternetServicesUsed(reader.ReadShortList1());
                    if (version > 5)
                    {
                        AddStackMapServicesUsed(reader.ReadIntList2());
                    }
                }
            }
            reader.ReadEndOfRecord();
        }

        #endregion public method BinaryReader and writer

        #region public method - Json

        /// <summary>
        /// write to a json object
        /// </summary>
        /// <param name="writer"></param>
        [Obsolete("Json array based serialization is deprecated")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity based on versioning")]
        public void Write(out JsonObject writer)
        {
            // Array form: Version first, then the fields in the same order and under the same
            // version tests as the binary format, with JsonObject.Null holding slots for absent
            // values so positions stay fixed. The list is sized with JsonSize.
            List<JsonObject> jsons = new List<JsonObject>(JsonSize);
            byte version = Version;
            jsons.Add(new JsonObject(version));
            jsons.Add(new JsonObject(_serverAddress));
            jsons.Add(new JsonObject(_serverPort));
            jsons.Add(new JsonObject(_serverAddressInput));
            // From version 3 an absent code is written as Null instead of 0; version 4 then adds
            // the DNSSEC time slot.
            if (version > 2)
            {
                if (_returnCode.HasValue)
                {
                    jsons.Add(new JsonObject((int)_returnCode.Value));
                }
                else
                {
                    jsons.Add(JsonObject.Null);
                }
                if (version > 3)
                {
                    jsons.Add(new JsonObject(DnssecTimeMSec));
                }
            }
            else
            {
                // Versions 1 and 2 write the code as an int, 0 when null.
                jsons.Add(new JsonObject((int)_returnCode.GetValueOrDefault()));
            }
            jsons.Add(new JsonObject(_lookupTimeMSec));
            jsons.Add(new JsonObject(_errorMessage));
            jsons.Add(JsonObject.ConvertObjectToJsonObject(_pingData));
            jsons.Add(JsonObject.ConvertObjectToJsonObject(_traceRouteData));
            jsons.Add(new JsonObject(_serverHostNameBind));
            if (version > 1)
            {
                // ISSUE: json can not work with null values as part of list
                jsons.Add(new JsonObject(_nameServerId));
                // Empty or null sets are written as Null so the array length still matches
                // JsonSize.
                if (version > 4)
                {
                    byte countInternetServices = (byte)(_setInternetServicesUsed.SafeCount());
                    if (0 < countInternetServices)
                    {
                        jsons.Add(new JsonObject(_setInternetServicesUsed.Select(id => new JsonObject(id)).ToList()));
                    }
                    else
                    {
                        jsons.Add(JsonObject.Null);
                    }
                }

                // This test sits beside the version 5 block rather than inside it; since any
                // version above 5 also passes the version 5 test, the stack map slot still follows
                // the internet services slot.
                if (version > 5)
                {
                    byte countStackMapServices = (byte)(_setStackMapServicesUsed.SafeCount());
                    if (0 < countStackMapServices)
                    {
                        jsons.Add(new JsonObject(_setStackMapServicesUsed.Select(id => new JsonObject(id)).ToList()));
                    }
                    else
                    {
                        jsons.Add(JsonObject.Null);
                    }
                }
            }

            writer = new JsonObject(jsons);
        }

        /// <summary>
        /// read form a json object
        /// </summary>
        /// <param name="reader"></param>
        [Obsolete("Json array based serialization is deprecated")]
        public void Read(JsonObject reader)
        {
            // Checked first against the version 1 size, the smallest layout, so the version
            // element can be read; once Version is set, JsonSize reflects it and the array is
            // checked again against the length for that version.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsons = reader.ArrayObject;
            int index = 0;
            Version = (byte)jsons[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            byte version = Version;
            // Unlike the binary Read, strings go through the setters here, so length limits and
            // trailing-dot removal apply.
            ServerAddress = jsons[index++].StringObject;
            _serverPort = (ushort)jsons[index++].IntegerObject;
            ServerAddressInput = jsons[index++].StringObject;
            DnssecTimeMSec = 0;
            if (version > 2)
            {
                JsonObject objReturnCode = jsons[index++];
                // Any non-integer element, including Null, yields no code.
                if (objReturnCode.IsInteger) _returnCode = (AvailableDnsTraceRCode)objReturnCode.IntegerObject; else _returnCode = null;
                if (version > 3) DnssecTimeMSec = (int)jsons[index++].IntegerObject;
            }
            else // it was changed from byte to bool + byte in version 3
            {
                _returnCode = (AvailableDnsTraceRCode)jsons[index++].IntegerObject;
            }
            // Lookup time, error message, ping, traceroute and bind are read at fixed positions
            // after the return code and the optional DNSSEC slot.
            _lookupTimeMSec = (int)jsons[index++].IntegerObject;
            ErrorMessage = jsons[index++].StringObject;
            JsonObject.ConvertJsonObjectToObject(jsons[index++], ref _pingData);
            JsonObject.ConvertJsonObjectToObject(jsons[index++], ref _traceRouteData);
            ServerHostNameBind = jsons[index++].StringObject;
            // read in InternetServicesVersion
            _nameServerId = null;
            if (version > 1)
            {
                NameServerId = jsons[index++].StringObject;
                if (version > 4)
                {
                    JsonObject jsonInternetServices = jsons[index++];
                    // A Null slot leaves the set as it is; an array is cast element by element to
                    // Int16 and filtered of zeros by the helper.
                    if (jsonInternetServices.IsArray)
                    {
                        AddInternetServicesUsed(jsonInternetServices.ArrayObject.Select(j => (Int16)j.IntegerObject).ToList());
                    }
                }

                if (version > 5)
                {
                    JsonObject jsonStackMapServices = jsons[index++];
                    if (jsonStackMapServices.IsArray)
                    {
                        // Cast to Int32 and added through the helper, which drops zeros and stops
                        // at 32 ids.
                        AddStackMapServicesUsed(jsonStackMapServices.ArrayObject.Select(j => (Int32)j.IntegerObject).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// write to a json dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        public void WriteDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // Full-name dictionary form. Server members go into a Server sub-dictionary and the
            // rest stay at the top level; empty strings, a null code (from version 3) and a zero
            // DNSSEC time are left out. Neither service-id set is written here, and ReadDictionary
            // does not read them either.
            base.Write(dictionary);
            byte version = Version;
            // server sub-object
            IDictionary<string, JsonObject> server = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyServer);
            if (!string.IsNullOrEmpty(_serverAddress))
                server[JsonSubKeyServerAddress] = new JsonObject(_serverAddress);
            // The port is written even when 0, unlike the string members around it.
            server[JsonSubKeyServerPort] = new JsonObject(_serverPort);
            if (!string.IsNullOrEmpty(_serverAddressInput))
                server[JsonSubKeyServerAddressInput] = new JsonObject(_serverAddressInput);
            if (!string.IsNullOrEmpty(_serverHostNameBind))
                server[JsonSubKeyServerHostNameBind] = new JsonObject(_serverHostNameBind);
            if (!string.IsNullOrEmpty(_nameServerId))
                server[JsonSubKeyNameServerId] = new JsonObject(_nameServerId);
            // rest of dictionary
            if (version > 2)
            {
                // From version 3 the code key is present only when a code exists, so reading back
                // a missing key gives null.
                if (_returnCode.HasValue)
                    dictionary[JsonSubKeyReturnCode] = new JsonObject((byte)_returnCode.Value);
                if (version > 3)
                {
                    if (DnssecTimeMSec != 0)
                        dictionary[JsonSubKeyDnssecTimeMSec] = new JsonObject(DnssecTimeMSec);
                }
            }
            else
            {
                // Versions 1 and 2 always write a code, 0 when null, as in the other formats.
                dictionary[JsonSubKeyReturnCode] = new JsonObject((byte)(_returnCode.GetValueOrDefault()));
            }
            // The lookup time is always written, even when 0.
            dictionary[JsonSubKeyLookupTimeMSec] = new JsonObject(_lookupTimeMSec);
            if (!string.IsNullOrEmpty(_errorMessage))
                dictionary[JsonSubKeyErrorMessage] = new JsonObject(_errorMessage);
            if (_pingData != null)
            {
                IDictionary<string, JsonObject> pingDictionary = JsonObject.GetJsonDataDictionaryForWriting(dictionary, JsonSubKeyPing, _pingData);

            }
            if (_traceRouteData != null)
            {
                IDictionary<string, JsonObject> traceRouteDictionary = JsonObject.GetJsonDataDictionaryForWriting(dictionary, JsonSubKeyTraceRoute, _traceRouteData);
            }
        }

        /// <summary>
        /// read form a json dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        public void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // Starts from Clear, so any key missing from the dictionary leaves its field at the
            // cleared default, and a null dictionary returns a fully cleared object without
            // reaching base.Read.
            Clear();
            if (dictionary == null)
            {
                return;
            }
            base.Read(dictionary);
            // server sub-object
            JsonObject jsonObject;
            IDictionary<string, JsonObject> server = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyServer);
            if (server != null)
            {

                // Strings go through the setters; the port passes through ValidateUShort before it
                // is stored.
                if (server.TryGetValue(JsonSubKeyServerAddress, out jsonObject)) ServerAddress = jsonObject.StringObject;
                if (server.TryGetValue(JsonSubKeyServerPort, out jsonObject)) _serverPort = jsonObject.IntegerObject.ValidateUShort();
                if (server.TryGetValue(JsonSubKeyServerAddressInput, out jsonObject)) ServerAddressInput = jsonObject.StringObject;
                if (server.TryGetValue(JsonSubKeyServerHostNameBind, out jsonObject)) ServerHostNameBind = jsonObject.StringObject;
                if (server.TryGetValue(JsonSubKeyNameServerId, out jsonObject)) NameServerId = jsonObject.StringObject;
            }
            // rest of dictionary
            if (dictionary.TryGetValue(JsonSubKeyReturnCode, out jsonObject)) _returnCode = (AvailableDnsTraceRCode)jsonObject.IntegerObject.ValidateByte();
            // Each top-level value is taken only when its key exists; otherwise the Clear defaults
            // stay, which means a null code, zero times and a null message.
            if (dictionary.TryGetValue(JsonSubKeyDnssecTimeMSec, out jsonObject)) DnssecTimeMSec = jsonObject.IntegerObject.ValidateInt();
            if (dictionary.TryGetValue(JsonSubKeyLookupTimeMSec, out jsonObject)) _lookupTimeMSec = jsonObject.IntegerObject.ValidateInt();
            if (dictionary.TryGetValue(JsonSubKeyErrorMessage, out jsonObject)) ErrorMessage = jsonObject.StringObject;
            if (dictionary.TryGetValue(JsonSubKeyPing, out jsonObject))
            {
                // Ping and traceroute objects are created only when the value is a dictionary;
                // anything else leaves them null.
                IDictionary<string, JsonObject> pingDictionary = jsonObject.DictionaryObject;
                if (pingDictionary != null)
                {
                    _pingData = new PingData();
                    _pingData.ReadDictionary(pingDictionary);
                }
            }
            if (dictionary.TryGetValue(JsonSubKeyTraceRoute, out jsonObject))
            {
                IDictionary<string, JsonObject> localTraceRouteDictionary = jsonObject.DictionaryObject;
                if (localTraceRouteDictionary != null)
                {
                    _traceRouteData = new TraceRouteData();
                    _traceRouteData.ReadDictionary(localTraceRouteDictionary);
                }
            }
        }


        /// <summary>
        /// write to a json dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Compact form with abbreviated keys. Unlike the other writers it applies no version
            // tests: every member, both service-id sets included, is handed to a builder whatever
            // Version says. Server members go into a Server sub-dictionary through a second
            // builder.
            base.Write(dictionary);
            byte version = Version;
            // sub objects
            JsonSerializationBuilder builder = new JsonSerializationBuilder(dictionary);

            // sub object server
            IDictionary<string, JsonObject> server = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyServer);
            JsonSerializationBuilder serverBuilder = new JsonSerializationBuilder(server).AddEntry(JsonKeyServerAddressAbbr, _serverAddress)
                .AddEntry(JsonKeyServerPortAbbr, _serverPort)
                    .AddEntry(JsonKeyServerAddressInputAbbr, _serverAddressInput)
                        .AddEntry(JsonKeyServerHostNameBindAbbr, _serverHostNameBind)
                            .AddEntry(JsonKeyNameServerIdAbbr, _nameServerId);

            // rest of dictionary
            if (_returnCode.HasValue) builder.AddEntry(JsonKeyReturnCodeAbbr, (int)_returnCode.Value, (int)0);
            // A null return code and a zero DNSSEC time are not passed to the builder at all.
            if (DnssecTimeMSec != 0) builder.AddEntry(JsonKeyDnssecTimeMSecAbbr, DnssecTimeMSec, 0);
            // Empty or null service sets are passed as a null collection, non-empty ones as lists
            // of JsonObject.
            builder.AddEntry(JsonKeyLookupTimeMSecAbbr, _lookupTimeMSec, 0)
                .AddEntry(JsonKeyErrorMessageAbbr, _errorMessage)
                    .AddEntry(JsonKeyPingAbbr, _pingData)
                        .AddEntry(JsonKeyTraceRouteAbbr, _traceRouteData)
                            .AddEntry(JsonKeyInternetServicesUsedAbbr, _setInternetServicesUsed.SafeCount() > 0 ? _setInternetServicesUsed.Select(id => new JsonObject(id)).ToList() : (ICollection)null)
                                .AddEntry(JsonKeyStackMapServicesUsedAbbr, _setStackMapServicesUsed.SafeCount() > 0 ? _setStackMapServicesUsed.Select(id => new JsonObject(id)).ToList() : (ICollection)null);
        }

        /// <summary>
        /// read form a json dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // A null dictionary clears the object. Otherwise Clear is not called; most members
            // below are assigned from the deserializer, and the server members are reset when the
            // Server sub-dictionary is missing.
            if (dictionary == null)
            {
                Clear();
                return;
            }
            base.Read(dictionary);
            JsonDeserializer deserializer = new JsonDeserializer(dictionary);
            // server sub-object
            IDictionary<string, JsonObject> server = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyServer);
            if (server != null)
            {
                // Strings go through the setters, so limits and trailing-dot trimming apply.
                JsonDeserializer serverDeserializer = new JsonDeserializer(server);
                ServerAddress = serverDeserializer.GetString(JsonKeyServerAddressAbbr);
                _serverPort = serverDeserializer.GetUShort(JsonKeyServerPortAbbr);
                ServerAddressInput = serverDeserializer.GetString(JsonKeyServerAddressInputAbbr);
                ServerHostNameBind = serverDeserializer.GetString(JsonKeyServerHostNameBindAbbr);
                NameServerId = serverDeserializer.GetString(JsonKeyNameServerIdAbbr);
            }
            else
            {
                // No Server sub-dictionary: the server members go back to their empty state.
                _serverAddress = null;
                _serverPort = 0;
                _serverAddressInput = null;
                _serverHostNameBind = null;
                _nameServerId = null;
            }

            // rest of dictionary
            _returnCode = (AvailableDnsTraceRCode)deserializer.GetByte(JsonKeyReturnCodeAbbr);
            DnssecTimeMSec = deserializer.GetInt(JsonKeyDnssecTimeMSecAbbr);
            _lookupTimeMSec = deserializer.GetInt(JsonKeyLookupTimeMSecAbbr);
            ErrorMessage = deserializer.GetString(JsonKeyErrorMessageAbbr);
            _pingData = deserializer.Get<PingData>(JsonKeyPingAbbr);
            _traceRouteData = deserializer.Get<TraceRouteData>(JsonKeyTraceRouteAbbr);
            short[] itemsInt16;
            // The internet service set is replaced with a new set only when the array has items,
            // and without the zero filter; otherwise the existing set stays as it was.
            deserializer.GetArray<Int16>(JsonKeyInternetServicesUsedAbbr, out itemsInt16);
            if (itemsInt16.SafeCount() > 0)
            {
                _setInternetServicesUsed = new HashSet<Int16>(itemsInt16);
            }
            int[] itemsInt32;
            deserializer.GetArray<Int32>(JsonKeyStackMapServicesUsedAbbr, out itemsInt32);
            // Stack map ids go through the helper instead, so zeros are dropped, the 32 limit
            // holds, and ids join any set already present.
            if (itemsInt32 != null && itemsInt32.Length > 0)
            {
                AddStackMapServicesUsed(itemsInt32);
            }
        }

        /// <summary>
        /// write to a xml node for monitor report.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="document"></param>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Uses the same full-name keys and the same omission rules as WriteDictionary, with
            // ping and traceroute written into child nodes by their own Write. Neither service-id
            // set is written.
            base.Write(parent, document);
            byte version = Version;
            // server sub-object
            XmlNode server = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyServer);
            if (!string.IsNullOrEmpty(_serverAddress))
                XmlUtility.GetXmlNodeForWritingValue(server, document, JsonSubKeyServerAddress, _serverAddress);
            // The port node is written even when the port is 0.
            XmlUtility.GetXmlNodeForWritingValue(server, document, JsonSubKeyServerPort, _serverPort);
            if (!string.IsNullOrEmpty(_serverAddressInput))
                XmlUtility.GetXmlNodeForWritingValue(server, document, JsonSubKeyServerAddressInput, _serverAddressInput);
            if (!string.IsNullOrEmpty(_serverHostNameBind))
                XmlUtility.GetXmlNodeForWritingValue(server, document, JsonSubKeyServerHostNameBind, _serverHostNameBind);
            if (!string.IsNullOrEmpty(_nameServerId))
                XmlUtility.GetXmlNodeForWritingValue(server, document, JsonSubKeyNameServerId, _nameServerId);
            // rest of XmlNode
            if (version > 2)
            {
                if (_returnCode.HasValue)
                    XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyReturnCode, (byte)_returnCode.Value);
                if (version > 3)
                {
                    if (DnssecTimeMSec != 0)
                        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyDnssecTimeMSec, DnssecTimeMSec);
                }
            }
            else
            {
                // Versions 1 and 2 always get a code node, 0 when null.
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyReturnCode, (byte)(_returnCode.GetValueOrDefault()));
            }
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyLookupTimeMSec, _lookupTimeMSec);
            if (!string.IsNullOrEmpty(_errorMessage))
                XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyErrorMessage, _errorMessage);
            if (_pingData != null)
            {
                // A child node is created under the parent and the nested object writes itself
                // into it.
                XmlNode pingNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyPing);
                _pingData.Write(pingNode, document);
            }
            if (_traceRouteData != null)
            {
                XmlNode tracerouteNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyTraceRoute);
                _traceRouteData.Write(tracerouteNode, document);
            }
        }

        /// <summary>
        /// read form a xml node for monitor report.
        /// </summary>
        /// <param name="parent"></param>
        public override void Read(XmlNode parent)
        {
            // Starts from Clear, then takes each value only when its node exists. The return code
            // and DNSSEC time are read whenever their nodes are present, with no version test.
            Clear();
            base.Read(parent);
            byte version = Version;
            // server sub-object
            XmlNode server = XmlUtility.GetXmlNodeForReading(parent, JsonKeyServer);
            XmlNode node;
            if (server != null)
            {
                // Strings go through the setters, so length limits and trailing-dot trimming apply
                // as in the JSON readers.
                node = XmlUtility.GetXmlNodeForReading(server, JsonSubKeyServerAddress);
                if (node != null) ServerAddress = node.InnerText;
                node = XmlUtility.GetXmlNodeForReading(server, JsonSubKeyServerPort);
                if (node != null) _serverPort = node.GetXmlNodeUShort();
                node = XmlUtility.GetXmlNodeForReading(server, JsonSubKeyServerAddressInput);
                if (node != null) ServerAddressInput = node.InnerText;
                node = XmlUtility.GetXmlNodeForReading(server, JsonSubKeyServerHostNameBind);
                if (node != null) ServerHostNameBind = node.InnerText;
                node = XmlUtility.GetXmlNodeForReading(server, JsonSubKeyNameServerId);
                if (node != null) NameServerId = node.InnerText;
            }
            // rest of XmlNode
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyReturnCode);
            // A present node always yields a code; a missing one leaves the cleared null.
            if (node != null) _returnCode = (AvailableDnsTraceRCode)node.GetXmlNodeByte();
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyDnssecTimeMSec);
            if (node != null) DnssecTimeMSec = node.GetXmlNodeInt();
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyLookupTimeMSec);
            if (node != null) _lookupTimeMSec = node.GetXmlNodeInt();
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyErrorMessage);
            if (node != null) ErrorMessage = node.InnerText;
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyPing);
            // Nested objects are created only for present nodes and filled by their own Read.
            if (node != null) { _pingData = new PingData(); _pingData.Read(node); }
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTraceRoute);
            if (node != null) { _traceRouteData = new TraceRouteData(); _traceRouteData.Read(node); }
        }

        #endregion public method - Json

        #region Write Formatting

        /// <summary>
        /// For standard output as opposed to csv monitor report output.
        /// </summary>
        public void Write(TextFile writer)
        {
            // Writes nine fields for standard output: server info, lookup time, DNSSEC time, byte
            // count, return code, error, ping average, ping packets and ping failure status.
            // Traceroute and the service ids are not included. Only the last call passes true.
            writer.WriteNextField(ServerAddressInfo);
            writer.WriteNextField(_lookupTimeMSec.ToString(CultureInfo.InvariantCulture));
            // An empty field stands for a DNSSEC time of 0, and the return-code field below is
            // empty for a null code.
            writer.WriteNextField(DnssecTimeMSec != 0 ? DnssecTimeMSec.ToString() : string.Empty);
            writer.WriteNextField(_countBytes.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(_returnCode.HasValue ? _returnCode.ToString() : string.Empty);
            writer.WriteNextField(_errorMessage ?? string.Empty);
            writer.WriteNextField(_pingData == null ? string.Empty : _pingData.RoundTripTimeMSecAvgInfo);
            writer.WriteNextField(_pingData == null ? string.Empty : _pingData.PacketsSentSuccessInfo);
            // The failure status is shown only when ping data exists and reports an error.
            writer.WriteNextField((_pingData != null && _pingData.HasError) ? _pingData.FailureStatus.ToString() : string.Empty, true);
        }

        /// <summary>
        /// Combine monitor headers
        /// </summary>
        /// <param name="format">desired format</param>
        /// <returns>returns html encoded string</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Base already validate parameter")]
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Fourteen columns; GetMonitorContent writes its cells in the same order, so a column
            // added here needs a matching cell there.
            HtmlWriter writer = new HtmlWriter();

            writer.Table()
                .Tr()
                .Th().Nobr("Address#Port (Bind)").ThEnd()
                .Th().Nobr("Time (msec)").ThEnd()
                .Th().Nobr("Dnssec-Time (msec)").ThEnd()
                .Th("Bytes")
                .Th().Nobr("Return-Code").ThEnd()
                .Th("Error")
                .Th("Ping-Avg")
                .Th("Ping-Min")
                .Th("Ping-Max")
                .Th("Ping-Packets")
                .Th("Ping-Failure")
                .Th("Trace-Route")
                .Th("Internet-Services-Used<br/>")
                .Th("StackMap-Services-Used")
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Combined Monitor Content
        /// </summary>
        /// <param name="format">desired format</param>
        /// <returns>returns html encoded string</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Base already validate parameter")]
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // One row per instance, with "&nbsp;" for empty cells. The return-code cell compares
            // the nullable with 0: a code of 0 shows as a blank, while null is not equal to 0 and
            // prints the nullable's ToString, an empty string. Service ids are joined by commas
            // after the GetInternet…OrFullText helpers turn them into text; a non-null but empty
            // set gives an empty cell, not "&nbsp;".
            writer.Tr()
                .Td(HtmlUtility.Nobr(ServerAddressInfo))
                .Td(_lookupTimeMSec.GetTimingString() ?? "&nbsp;", "right")
                .Td(DnssecTimeMSec.GetTimingString() ?? "&nbsp;", "right")
                .Td(_countBytes, "right")
                .Td(_returnCode == 0 ? "&nbsp;" : _returnCode.ToString())
                .Td(_errorMessage ?? "&nbsp;")
                .Td(_pingData == null ? "&nbsp;" : _pingData.RoundTripTimeMSecAvgInfo, "right")
                .Td(_pingData == null ? "&nbsp;" : _pingData.RoundTripTimeMSecMinInfo, "right")
                .Td(_pingData == null ? "&nbsp;" : _pingData.RoundTripTimeMSecMaxInfo, "right")
                .Td(_pingData == null ? "&nbsp;" : _pingData.PacketsSentSuccessInfoDetailed.Nobr())
                .Td((_pingData != null && _pingData.HasError) ? _pingData.FailureStatus.ToString() : "&nbsp;")
                .Td(_traceRouteData == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteData))
                .Td(_setInternetServicesUsed != null ? string.Join(",", _setInternetServicesUsed.Select(s => s.GetInternetServiceIdOrFullText(true))) : (string)"&nbsp;")
                .Td(_setStackMapServicesUsed != null ? string.Join(",", _setStackMapServicesUsed.Select(s => s.GetInternetStackMapServiceIdOrFullText(true))) : (string)"&nbsp;")
                .TrEnd();

            return writer.ToString();
        }

        #endregion public method - Write Formatting

        #region randomize method

        // NOTE on maximums: RandomateString limits the size for 1000 / count.  
        // The callers in this class must stay within that.

        // revision - for each version add boolean parameter.
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        /// <summary>
        /// Default ranges and choice lists for Randomize, keyed by the public Randomize*Key
        /// constants; each Random* call below also receives the caller's parameters dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountBytes = new RandomizeParameter(RandomizeCountBytesKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeDnssecTimeMSec = new RandomizeParameter(RandomizeDnssecTimeMSecKey, 10, 1000); // V4
        private static readonly RandomizeParameter RandomizeErrorMessage = new RandomizeParameter(RandomizeErrorMessageKey, "error-#1", "error-#2", "error-#3");
        private static readonly RandomizeParameter RandomizeHasDnssecTime = new BooleanRandomizeParameter(RandomizeHasDnssecTimeKey, 20); //V4
        private static readonly RandomizeParameter RandomizeHasErrorMessage = new RandomizeParameter(RandomizeHasErrorMessageKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasPingData = new RandomizeParameter(RandomizeHasPingDataKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasReturnCode = new RandomizeParameter(RandomizeHasReturnCodeKey, 0, 1, 1, 1, 1);
        private static readonly RandomizeParameter RandomizeHasTraceRouteData = new RandomizeParameter(RandomizeHasTraceRouteDataKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasInternetServices = new BooleanRandomizeParameter(RandomizeHasInternetServicesKey, 60); // V5
        private static readonly RandomizeParameter RandomizeInternetServiceId = new RandomizeParameter(RandomizeInternetServiceIdKey, 1, 255);
        private static readonly RandomizeParameter RandomizeInternetServicesCount = new RandomizeParameter(RandomizeInternetServicesCountKey, 1, 8);
        private static readonly RandomizeParameter RandomizeLookupTimeMSec = new RandomizeParameter(RandomizeLookupTimeMSecKey, 1, 250); // This may change to fit other timings
        private static readonly RandomizeParameter RandomizeNameServerId = new RandomizeParameter(RandomizeNameServerIdKey, null, string.Empty, "a1ns.b2.com", "c3ns.d4.com", "x5ns.y6.com");
        private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey, 0, 0, 0, 9, 5);
        private static readonly RandomizeParameter RandomizeServerAddress = new RandomizeParameter(RandomizeServerAddressKey, "192.168.1.1", "167.206.254.1", "167.206.254.2");
        private static readonly RandomizeParameter RandomizeServerAddressInput = new RandomizeParameter(RandomizeServerAddressKey, "192.168.1.1", "167.206.254.1", "167.206.254.2");
        private static readonly RandomizeParameter RandomizeServerHostNameBind = new RandomizeParameter(RandomizeServerHostNameBindKey, null, string.Empty, "a1ns.b2.com", "c3ns.d4.com", "x5ns.y6.com");
        private static readonly RandomizeParameter RandomizeServerPort = new RandomizeParameter(RandomizeServerPortKey, 53, 53, 5353);
        private static readonly RandomizeParameter RandomizeHasStackMapServices = new BooleanRandomizeParameter(RandomizeHasStackMapServicesKey, 60); // V6
        private static readonly RandomizeParameter RandomizeStackMapServiceId = new RandomizeParameter(RandomizeStackMapServiceIdKey, 1, 255);
        private static readonly RandomizeParameter RandomizeStackMapServicesCount = new RandomizeParameter(RandomizeStackMapServicesCountKey, 1, 8);

        /// <summary>
        /// Randomize
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because every later choice depends on it.
            Version = RandomizeVersion.RandomByte(parameters);
            byte version = Version;
            _countBytes = RandomizeCountBytes.RandomInt(parameters);
            // Versions below 3 cannot store a null code, so they always get one; later versions
            // get one only when the HasReturnCode draw succeeds.
            if (version < 3 || RandomizeHasReturnCode.RandomBoolean(parameters))
                _returnCode = (AvailableDnsTraceRCode)RandomizeReturnCode.RandomUShort(parameters);
            else
                _returnCode = null;
            // Set through the properties so length limits and trailing-dot removal apply as they
            // do for real data.
            ServerAddress = RandomizeServerAddress.RandomString(parameters);
            ServerAddressInput = RandomizeServerAddressInput.RandomString(parameters);
            ServerHostNameBind = RandomizeServerHostNameBind.RandomString(parameters);
            // Optional scalar and nested members are reset here before their draws.
            DnssecTimeMSec = 0;
            _lookupTimeMSec = RandomizeLookupTimeMSec.RandomInt(parameters);
            _serverPort = RandomizeServerPort.RandomUShort(parameters); // V2
            _nameServerId = null;
            _errorMessage = null;
            _pingData = null;
            _traceRouteData = null;

            if (version > 1)
            {
                // Nameserver ids exist from version 2 and DNSSEC times from version 4, matching
                // the serialized layouts.
                NameServerId = RandomizeNameServerId.RandomString(parameters);
                if (version > 3)
                {
                    if (RandomizeHasDnssecTime.RandomBoolean(parameters))
                        DnssecTimeMSec = RandomizeDnssecTimeMSec.RandomInt(parameters);
                }
            }

            // An error message is considered only when there is no return code, or for versions
            // below 3 when the code is NoError; when the next draw succeeds one of the listed
            // messages is used.
            if (!_returnCode.HasValue || (version < 3 && _returnCode.Value.Equals(AvailableDnsTraceRCode.NoError)))
            {
                if (RandomizeHasErrorMessage.RandomBoolean(parameters))
                    _errorMessage = RandomizeErrorMessage.RandomString(parameters);
            }

            // Ping and traceroute are each attached only when their draw succeeds, then randomized
            // with the same parameters.
            if (RandomizeHasPingData.RandomBoolean(parameters))
            {
                _pingData = new PingData();
                _pingData.Randomize(parameters);
            }

            if (RandomizeHasTraceRouteData.RandomBoolean(parameters))
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.Randomize(parameters);
            }

            // From version 5 the internet service set is replaced by whatever
            // InternetServiceLookupJob.RandomizeInternetServicesShort returns for the has, count
            // and id parameters; it is assigned directly rather than through
            // AddInternetServiceUsed.
            if (version > 4)
            {
                _setInternetServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesShort(parameters, RandomizeHasInternetServices, RandomizeInternetServicesCount, RandomizeInternetServiceId);
            }
            if (version > 5)
            {
                // From version 6 a Boolean draw happens here first, and the same Has parameter is
                // also passed to the helper.
                if (RandomizeHasStackMapServices.RandomBoolean(parameters))
                {
                    _setStackMapServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesInt(parameters, RandomizeHasStackMapServices, RandomizeStackMapServicesCount, RandomizeStackMapServiceId);
                }
            }
        }

        #endregion randomize method

        #region public method

        /// <summary>
        /// Validate Version
        /// </summary>
        public override void ValidateVersion()
        {
            // Also validates the nested ping and traceroute objects when present.
            base.ValidateVersion();
            _pingData?.ValidateVersion();
            _traceRouteData?.ValidateVersion();
        }

        /// <summary>
        /// toString Tabbed
        /// </summary>
        /// <param name="countTabs"></param>
        /// <returns></returns>
        public string ToStringTabbed(int countTabs)
        {
            // Indents by two spaces per tab level, then lists only items that carry information: a
            // zero time, a non-positive byte count, a null or zero return code, a zero socket
            // error and a null message are left out. For example address A, port 53, a lookup time
            // and no bytes or code give "addr=A:53, time=…".
            StringBuilder builder = new StringBuilder();
            if (0 < countTabs)
                builder.Append(' ', 2 * countTabs);
            builder.AppendFormat(CultureInfo.InvariantCulture, "addr={0}", ServerAddressInfo);

            if (_lookupTimeMSec != 0)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", time={0}", _lookupTimeMSec.GetTimingString());
            }
            if (DnssecTimeMSec != 0) builder.Append($", dnssec={DnssecTimeMSec.GetTimingString()}");
            if (0 < _countBytes)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ", bytes={0}", _countBytes);
            }
            if (_returnCode.HasValue && (uint)(_returnCode.Value) != 0)
                builder.AppendFormat(CultureInfo.InvariantCulture, ", ret_code={0}", _returnCode.Value);
            // The socket error is shown by name followed by its number in parentheses.
            if ((uint)_socketError != 0)
                builder.Append($", socket_error={_socketError}({(int)_socketError})");
            if (_errorMessage != null)
                builder.AppendFormat(CultureInfo.InvariantCulture, ", error=\"{0}\"", _errorMessage);
            if (_pingData != null)
            {
                // Ping adds average, min, max and packet info, plus its failure status when it
                // reports an error.
                builder.AppendFormat(CultureInfo.InvariantCulture, ", ping_time (avg={0}, min={1}, max={2}), ping_pkts={3}", _pingData.RoundTripTimeMSecAvgInfo, _pingData.RoundTripTimeMSecMinInfo, _pingData.RoundTripTimeMSecMaxInfo, _pingData.PacketsSentSuccessInfo);
                if (_pingData.HasError)
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", ping_fail_status={0}", _pingData.FailureStatus);
            }
            if (_traceRouteData != null)
            {
                // Traceroute adds hop count and span, its error code when it reports an error,
                // then the text from GetHopsString as it is.
                builder.AppendFormat(CultureInfo.InvariantCulture, ", trace_hops={0}, trace_span={1}", _traceRouteData.CountPingReplyData, _traceRouteData.SpanMSec.GetTimingString(true));
                if (_traceRouteData.HasError)
                {
                    builder.AppendFormat(", trace_error={0}", _traceRouteData.ErrorCode);
                }
                builder.Append(_traceRouteData.GetHopsString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Clear timing values.
        /// </summary>
        public void ClearTimings()
        {
            // Only this object's two timing fields are reset; ping and traceroute timings are left
            // as they are.
            DnssecTimeMSec = 0;
            _lookupTimeMSec = 0;
        }

        #endregion public method

        #region IEquatable Related

        /// <summary>
        /// Equalable Implementation
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DnsTraceDataLevelGroupStats other)
        {
            // Compares the base part and every persisted field. Return codes are compared through
            // GetValueOrDefault, so a null code equals a code of 0. CountBytes, HasItems and
            // SocketErrorCode are not compared. Nested objects use ObjectUtility.Equals and the
            // service sets use the Equals extension with true as its second argument.
            return
                base.Equals(other) &&
                string.Equals(_serverAddress, other._serverAddress) &&
                string.Equals(_serverHostNameBind, other._serverHostNameBind) &&
                string.Equals(_nameServerId, other._nameServerId) &&
                _serverPort.Equals(other._serverPort) &&
                string.Equals(_serverAddressInput, other._serverAddressInput) &&
                _returnCode.GetValueOrDefault().Equals(other._returnCode.GetValueOrDefault()) &&
                DnssecTimeMSec.Equals(other.DnssecTimeMSec) &&
                _lookupTimeMSec.Equals(other._lookupTimeMSec) &&
                string.Equals(_errorMessage, other._errorMessage) &&
                ObjectUtility.Equals<PingData>(_pingData, other._pingData) &&
                ObjectUtility.Equals<TraceRouteData>(_traceRouteData, other._traceRouteData) &&
                _setInternetServicesUsed.Equals(other._setInternetServicesUsed, true) &&
                _setStackMapServicesUsed.Equals(other._setStackMapServicesUsed, true);
        }
        #endregion IEquatable Related

        #region private member

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Resets every persisted field and the byte count to its empty value, with null sets
            // rather than empty ones. Version, HasItems and SocketErrorCode are left unchanged.
            _countBytes = 0;
            DnssecTimeMSec = 0;
            _errorMessage = null;
            _lookupTimeMSec = 0;
            _nameServerId = null;
            _pingData = null;
            _returnCode = null;
            _setInternetServicesUsed = null;
            _serverAddress = null;
            _serverAddressInput = null;
            _serverHostNameBind = null;
            _serverPort = 0;
            _traceRouteData = null;
            _setStackMapServicesUsed = null;
        }

        /// <summary>
        /// Add internet service found in data.
        /// Use this helper so that we filter for unknown service ID's before they hit the group.
        /// A group object limits the count of items transmitted but doesn't filter for unknown services.
        /// </summary>
        /// <param name="foundInternetServiceId"></param>
        public void AddInternetServiceUsed(Int16 foundInternetServiceId)
        {
            // Zero is skipped. The set is created on the first nonzero id, duplicates are absorbed
            // by the HashSet, and no count limit is applied here.
            if (foundInternetServiceId == 0) return;
            if (_setInternetServicesUsed == null)
                _setInternetServicesUsed = new HashSet<Int16> { foundInternetServiceId };
            else _setInternetServicesUsed.Add(foundInternetServiceId);
        }

        /// <summary>
        /// Add internet services found in data
        /// </summary>
        /// <param name="foundInternetServices"></param>
        public void AddInternetServicesUsed(IEnumerable<Int16> foundInternetServices)
        {
            // A null sequence is ignored; each id passes through the single-id filter.
            if (foundInternetServices == null) return;
            foreach (var id in foundInternetServices)
            {
                AddInternetServiceUsed(id);
            }
        }

        /// <summary>
        /// Add stack map service found in data.
        /// Use this helper so that we filter for unknown service ID's before they hit the group.
        /// A group object limits the count of items transmitted but doesn't filter for unknown services.
        /// </summary>
        /// <param name="foundStackMapServiceId"></param>
        public void AddStackMapServiceUsed(Int32 foundStackMapServiceId)
        {
            // Zero is skipped and the set is created on first use. Once it holds 32 ids, further
            // ids are ignored even if new: with 31 ids one more is added, making 32, and the next
            // distinct id is dropped; a duplicate never changes the count.
            if (foundStackMapServiceId == 0) return;
            if (_setStackMapServicesUsed == null)
                _setStackMapServicesUsed = new HashSet<Int32> { foundStackMapServiceId };
            else if (_setStackMapServicesUsed.Count < 32) _setStackMapServicesUsed.Add(foundStackMapServiceId);
        }

        /// <summary>
        /// Add stack map services found in data
        /// </summary>
        /// <param name="foundStackMapServices"></param>
        public void AddStackMapServicesUsed(IEnumerable<Int32> foundStackMapServices)
        {
            // A null sequence is ignored; each id passes through the zero filter and the 32-entry
            // limit.
            if (foundStackMapServices == null) return;
            foreach (var id in foundStackMapServices)
            {
                AddStackMapServiceUsed(id);
            }
        }

        /// <summary>
        /// Clears services used lists
        /// </summary>
        public void ClearServicesUsed()
        {
            // Sets both to null rather than emptying them, matching Clear, so code reading the
            // sets sees the same null as on a fresh object.
            _setInternetServicesUsed = null;
            _setStackMapServicesUsed = null;
        }

        #endregion private member
    }
}
