/*
 * Holds one DNS server's result inside a DNS trace: the server's address, port, input host name,
 * bind name and name server id, the return code, lookup and DNSSEC times, an error message,
 * optional ping and trace-route child objects, and sets of internet-service and stack-map-service
 * ids. It can be written and read as a versioned binary record, as a deprecated positional JSON
 * array, as a JSON dictionary with long keys or with abbreviated keys, and as XML. It can also be
 * rendered as a text row, as HTML monitor rows or as an indented summary string. The Version byte
 * from the base class decides which fields the binary and array forms carry, and readers take it
 * from Version after the base data is read. String setters route values through
 * ConfigParameter.SetMember with length limits. The service sets fill through Add methods that
 * skip zero ids and stop the stack-map set at 32 entries, and Randomize builds test instances
 * whose fields match the version it picks.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using DataContract = System.Runtime.Serialization.DataContractAttribute;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    // Hawk Monitoring - Synthetic Node - DnsTraceData
    [Serializable]
    [CPDataContract((UInt16)52)]
    [DataContract]
    public class DnsTraceDataLevelGroupStats : BaseVersionedData, ICloneable, IEquatable<DnsTraceDataLevelGroupStats>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, ITextWriter, IHasInternetServices
    {
        #region Miscellaneous Constants

        /// <summary>
        /// Highest record version this class writes. Each step adds data: version 2 adds the name
        /// server id, version 3 a presence flag that lets the return code be null, version 4 the
        /// DNSSEC time, version 5 the internet-service set and version 6 the stack-map set.
        /// </summary>
        public const Byte CurrentVersionValue = 6;

        /// <summary>
        /// Version from which the internet-service set is serialized; it matches the "4 &lt;
        /// version" gates in the binary and array writers.
        /// </summary>
        public const Byte InternetServicesVersion = 5;

        /// <summary>
        /// Hides the base class constant so this type reports its own name.
        /// </summary>
        public new const String ClassName = "DnsTraceDataLevelGroupStats";

        #endregion Miscellaneous Constants

        #region Randomize Keys

        /// <summary>
        /// Keys for the parameter dictionary given to Randomize; the string-property setters also
        /// pass them to ConfigParameter.SetMember.
        /// </summary>
        public const String RandomizeVersionKey = "DnsTraceDataLevelGroupStats.Version";

        public const String RandomizeCountBytesKey = "DnsTraceDataLevelGroupStats.CountBytes";

        public const String RandomizeDnssecTimeMSecKey = "DnsTraceDataLevelGroupStats.DnssecTimeMSec";

        public const String RandomizeErrorMessageKey = "DnsTraceDataLevelGroupStats.ErrorMessage";

        public const String RandomizeHasDnssecTimeKey = "DnsTraceDataLevelGroupStats.HasDnssecTime";

        public const String RandomizeHasErrorMessageKey = "DnsTraceDataLevelGroupStats.HasErrorMessage";

        public const String RandomizeHasInternetServicesKey = "DnsTraceDataLevelGroupStats.HasInternetServices";

        public const String RandomizeInternetServiceIdKey = "DnsTraceDataLevelGroupStats.InternetServiceId";

        public const String RandomizeInternetServicesCountKey = "DnsTraceDataLevelGroupStats.InternetServicesCount";

        public const String RandomizeHasPingDataKey = "DnsTraceDataLevelGroupStats.HasPingData";

        public const String RandomizeHasReturnCodeKey = "DnsTraceDataLevelGroupStats.HasReturnCode";

        public const String RandomizeHasTraceRouteDataKey = "DnsTraceDataLevelGroupStats.HasTraceRouteData";

        public const String RandomizeLookupTimeMSecKey = "DnsTraceDataLevelGroupStats.LookupTimeMSec";

        public const String RandomizeNameServerIdKey = "DnsTraceDataLevelGroupStats.NameServerId";

        public const String RandomizeReturnCodeKey = "DnsTraceDataLevelGroupStats.ReturnCode";

        public const String RandomizeServerAddressKey = "DnsTraceDataLevelGroupStats.ServerAddress";

        public const String RandomizeServerAddressInputKey = "DnsTraceDataLevelGroupStats.ServerAddressInput";

        public const String RandomizeServerHostNameBindKey = "DnsTraceDataLevelGroupStats.ServerHostNameBind";

        public const String RandomizeHasStackMapServicesKey = "DnsTraceDataLevelGroupStats.HasStackMapServices";

        public const String RandomizeStackMapServiceIdKey = "DnsTraceDataLevelGroupStats.StackMapServiceId";

        public const String RandomizeStackMapServicesCountKey = "DnsTraceDataLevelGroupStats.StackMapServicesCount";

        public const String RandomizeServerPortKey = "DnsTraceDataLevelGroupStats.ServerPort";

        #endregion Randomize Keys

        #region Randomize Constants

        /// <summary>
        /// Defaults to CurrentVersionValue, so randomized objects use the newest layout unless the
        /// caller's parameters override it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCountBytes = new RandomizeParameter(RandomizeCountBytesKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeDnssecTimeMSec = new RandomizeParameter(RandomizeDnssecTimeMSecKey, 10, 1000);

        /// <summary>
        /// Candidate texts for ErrorMessage; Randomize uses them only when it has also decided an
        /// error message is present.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorMessage = new RandomizeParameter(RandomizeErrorMessageKey, "error-#1", "error-#2", "error-#3");

        private static readonly RandomizeParameter RandomizeHasDnssecTime = new BooleanRandomizeParameter(RandomizeHasDnssecTimeKey, 20);

        /// <summary>
        /// Four of the five candidates are 0, so when the entries are drawn evenly most randomized
        /// records carry no error message; the ping and trace-route flags below use the same list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasErrorMessage = new RandomizeParameter(RandomizeHasErrorMessageKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeHasPingData = new RandomizeParameter(RandomizeHasPingDataKey, 0, 0, 0, 0, 1);

        /// <summary>
        /// Four of the five candidates are 1, so when the entries are drawn evenly most version 3+
        /// records get a return code and only some get null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasReturnCode = new RandomizeParameter(RandomizeHasReturnCodeKey, 0, 1, 1, 1, 1);

        private static readonly RandomizeParameter RandomizeHasTraceRouteData = new RandomizeParameter(RandomizeHasTraceRouteDataKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeHasInternetServices = new BooleanRandomizeParameter(RandomizeHasInternetServicesKey, 60);

        private static readonly RandomizeParameter RandomizeInternetServiceId = new RandomizeParameter(RandomizeInternetServiceIdKey, 1, 255);

        private static readonly RandomizeParameter RandomizeInternetServicesCount = new RandomizeParameter(RandomizeInternetServicesCountKey, 1, 8);

        private static readonly RandomizeParameter RandomizeLookupTimeMSec = new RandomizeParameter(RandomizeLookupTimeMSecKey, 1, 250);

        /// <summary>
        /// Includes both null and String.Empty, so randomized data exercises the "missing" checks
        /// that test with String.IsNullOrEmpty.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNameServerId = new RandomizeParameter(RandomizeNameServerIdKey, null, String.Empty, "a1ns.b2.com", "c3ns.d4.com", "x5ns.y6.com");

        /// <summary>
        /// Cast to AvailableDnsTraceRCode by Randomize through RandomUShort.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey, 0, 0, 0, 9, 5);

        private static readonly RandomizeParameter RandomizeServerAddress = new RandomizeParameter(RandomizeServerAddressKey, "192.168.1.1", "203.0.113.1", "203.0.113.2");

        private static readonly RandomizeParameter RandomizeServerAddressInput = new RandomizeParameter(RandomizeServerAddressInputKey, "192.168.1.1", "203.0.113.1", "203.0.113.2");

        private static readonly RandomizeParameter RandomizeServerHostNameBind = new RandomizeParameter(RandomizeServerHostNameBindKey, null, String.Empty, "a1ns.b2.com", "c3ns.d4.com", "x5ns.y6.com");

        /// <summary>
        /// Port 53 appears twice in the candidate list, which favours it over 5353 when entries are
        /// drawn evenly.
        /// </summary>
        private static readonly RandomizeParameter RandomizeServerPort = new RandomizeParameter(RandomizeServerPortKey, 53, 53, 5353);

        private static readonly RandomizeParameter RandomizeHasStackMapServices = new BooleanRandomizeParameter(RandomizeHasStackMapServicesKey, 60);

        private static readonly RandomizeParameter RandomizeStackMapServiceId = new RandomizeParameter(RandomizeStackMapServiceIdKey, 1, 255);

        private static readonly RandomizeParameter RandomizeStackMapServicesCount = new RandomizeParameter(RandomizeStackMapServicesCountKey, 1, 8);

        #endregion Randomize Constants

        #region Json Keys

        /// <summary>
        /// Element count of the positional JSON array for version 1: version, address, port, input
        /// host, return code, lookup time, error, ping, trace route and bind name make 10.
        /// </summary>
        private const Int32 JsonSizeV1 = 10;

        /// <summary>
        /// Version 2 adds the name server id for 11 elements; version 3 keeps 11 because the
        /// nullable return code still takes one slot.
        /// </summary>
        private const Int32 JsonSizeV2 = 11;

        /// <summary>
        /// Version 4 adds the DNSSEC time, giving 12 elements.
        /// </summary>
        private const Int32 JsonSizeV4 = 12;

        /// <summary>
        /// Version 5 adds the internet-service array, giving 13 elements.
        /// </summary>
        private const Int32 JsonSizeV5 = 13;

        /// <summary>
        /// Version 6 adds the stack-map-service array, giving 14 elements.
        /// </summary>
        private const Int32 JsonSizeV6 = 14;

        /// <summary>
        /// Long keys are used by WriteDictionary, ReadDictionary and the XML methods; the "Abbr"
        /// keys are used by the abbreviated Write and Read dictionary methods. Several long keys
        /// differ from the property names (lookup time is "ResponseTime", ServerAddressInput is
        /// "HostName", ServerHostNameBind is "Name"), and stored data depends on these exact
        /// strings.
        /// </summary>
        private const String JsonSubKeyDnssecTimeMSec = "DnssecTime";

        private const String JsonKeyDnssecTimeMSecAbbr = "DT";

        private const String JsonSubKeyErrorMessage = "ErrorMessage";

        private const String JsonKeyErrorMessageAbbr = "EM";

        private const String JsonSubKeyPing = "Ping";

        private const String JsonKeyPingAbbr = "P";

        private const String JsonSubKeyTraceRoute = "TraceRoute";

        private const String JsonKeyTraceRouteAbbr = "TR";

        private const String JsonSubKeyLookupTimeMSec = "ResponseTime";

        private const String JsonKeyLookupTimeMSecAbbr = "RT";

        private const String JsonSubKeyReturnCode = "ReturnCode";

        private const String JsonKeyReturnCodeAbbr = "RC";

        private const String JsonSubKeyInternetServicesUsed = "InternetServicesUsed";

        private const String JsonKeyInternetServicesUsedAbbr = "ISU";

        private const String JsonSubKeyStackMapServicesUsed = "StackMapServicesUsed";

        private const String JsonKeyStackMapServicesUsedAbbr = "SSU";

        /// <summary>
        /// Name of the nested object or node that groups address, port, input host, bind name and
        /// name server id in every dictionary and XML form.
        /// </summary>
        private const String JsonKeyServer = "Server";

        private const String JsonSubKeyNameServerId = "NameServerId";

        private const String JsonKeyNameServerIdAbbr = "NSI";

        private const String JsonSubKeyServerAddress = "Address";

        private const String JsonKeyServerAddressAbbr = "A";

        private const String JsonSubKeyServerAddressInput = "HostName";

        private const String JsonKeyServerAddressInputAbbr = "H";

        private const String JsonSubKeyServerHostNameBind = "Name";

        private const String JsonKeyServerHostNameBindAbbr = "N";

        private const String JsonSubKeyServerPort = "Port";

        private const String JsonKeyServerPortAbbr = "PR";

        /// <summary>
        /// Member ids given to the CPMember attributes; the thirteen values 1 to 13 are distinct,
        /// and stored data depends on each id staying tied to the same property.
        /// </summary>
        private const Byte ByteKeyErrorMessage = 1;

        private const Byte ByteKeyPing = 2;

        private const Byte ByteKeyTraceRoute = 3;

        private const Byte ByteKeyLookupTimeMSec = 4;

        private const Byte ByteKeyReturnCode = 5;

        private const Byte ByteKeyNameServerId = 6;

        private const Byte ByteKeyServerAddress = 7;

        private const Byte ByteKeyServerAddressInput = 8;

        private const Byte ByteKeyServerHostNameBind = 9;

        private const Byte ByteKeyServerPort = 10;

        private const Byte ByteKeyDnssecTimeMSec = 11;

        private const Byte ByteKeyInternetServicesUsed = 12;

        private const Byte ByteKeyStackMapServicesUsed = 13;

        /// <summary>
        /// Length limits passed both to ConfigParameter.SetMember in the setters and to the
        /// CPMember Max values.
        /// </summary>
        private const Int32 ErrorMessageMaxLength = 255;

        internal const Int32 NameServerIdMaxLength = 64;

        private const Int32 ServerAddressMaxLength = 255;

        private const Int32 ServerHostNameBindMaxLength = 64;

        /// <summary>
        /// Stack-map services first appear in version 6, matching the "5 &lt; version" gates in the
        /// writers, readers and Randomize.
        /// </summary>
        internal const Int32 MinVersionToPopulateStackMapServices = 6;

        #endregion Json Keys

        #region Fields

        /// <summary>
        /// Lookup time in milliseconds; serialized in every format and used for the normalized
        /// totals.
        /// </summary>
        private Int32 _lookupTimeMSec;

        /// <summary>
        /// Null means no return code was recorded. Formats of version 2 and lower cannot hold null,
        /// so their writers store GetValueOrDefault instead.
        /// </summary>
        private AvailableDnsTraceRCode? _returnCode;

        private String _errorMessage;

        /// <summary>
        /// The setters and readers below read and write these backing fields directly, so code that
        /// assigns them skips the SetMember limits and the trailing-dot trimming that the
        /// properties apply.
        /// </summary>
        private String _nameServerId;

        private String _serverAddress;

        private String _serverAddressInput;

        private String _serverHostNameBind;

        private UInt16 _serverPort;

        /// <summary>
        /// Optional child results; null when absent, and every formatter checks for null before
        /// reading them.
        /// </summary>
        private PingData _pingData;

        private TraceRouteData _traceRouteData;

        /// <summary>
        /// Both sets stay null until a non-zero id is added; the list properties return null in
        /// that state.
        /// </summary>
        private HashSet<Int16> _setInternetServicesUsed;

        private HashSet<Int32> _setStackMapServicesUsed;

        /// <summary>
        /// Marked as ignored for data-contract serialization; no serializer, Clear or the copy
        /// constructor touches it.
        /// </summary>
        private Boolean _hasItems;

        /// <summary>
        /// Written only to the text, HTML and summary outputs and copied by the copy constructor;
        /// no binary, JSON or XML form stores it, and Equals ignores it.
        /// </summary>
        private Int32 _countBytes = 0;

        /// <summary>
        /// Read only by ToStringTabbed. The copy constructor and Clear leave it unchanged, and no
        /// serializer stores it.
        /// </summary>
        private SocketError _socketError;
        #endregion Fields

        /// <summary>
        /// Parses ServerAddress on every call. An empty or null address returns null without
        /// parsing, and a non-IP text such as a host name also yields null because TryParse sets
        /// its out value to null when it fails.
        /// </summary>
        public IPAddress Address
        {
            get
            {
                IPAddress ip = null;
                if (!String.IsNullOrEmpty(_serverAddress))
                {
                    IPAddress.TryParse(_serverAddress, out ip);
                }
                return ip;
            }
        }

        /// <summary>
        /// Ignored for data-contract serialization; see _countBytes for where it is used.
        /// </summary>
        [IgnoreDataMember]
        public Int32 CountBytes
        {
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
        /// DNSSEC time in milliseconds. Zero means "not measured": the dictionary, XML and text
        /// writers and ToStringTabbed skip it when it is 0.
        /// </summary>
        [CPMember(ByteKeyDnssecTimeMSec, JsonKey = JsonKeyDnssecTimeMSecAbbr)] 
        [DataMember]
        public Int32 DnssecTimeMSec
        {
            get; set;
        }

        /// <summary>
        /// Uses the same normalization as the lookup time, through BaseWaterfallMetric.
        /// </summary>
        public Int32 DnssecTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(DnssecTimeMSec);
            }
        }

        /// <summary>
        /// The setter passes the 255-character limit and the randomize key to
        /// ConfigParameter.SetMember, which stores the result into the field by reference.
        /// </summary>
        [CPMember(ByteKeyErrorMessage, JsonKey = JsonKeyErrorMessageAbbr, Max = (UInt64)ErrorMessageMaxLength)]
        [DataMember]
        public String ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                ConfigParameter.SetMember(ref _errorMessage, value, ErrorMessageMaxLength, RandomizeErrorMessageKey);
            }
        }

        /// <summary>
        /// Exposes the set as a list for data-contract and CPMember serialization. The getter
        /// returns a new List built from the set, so changing it does not change this object, and
        /// its order is the set's enumeration order.
        /// </summary>
        [CPMember(ByteKeyInternetServicesUsed, JsonKey = JsonKeyInternetServicesUsedAbbr)]
        [DataMember]
        public List<Int16> InternetServicesUsed
        {
            get
            {
                // Reads the field once so the null check and ToList work on the same reference.
                var setInternetServicesUsed = _setInternetServicesUsed;
                return setInternetServicesUsed == null ? null : setInternetServicesUsed.ToList();
            }
            // Clears the existing set instead of replacing it, then adds the new ids through
            // AddInternetServicesUsed, which drops zeros. Assigning null or an empty list
            // therefore leaves an empty set if one existed, or null if none did.
            set
            {
                _setInternetServicesUsed?.Clear();
                AddInternetServicesUsed(value);
            }
        }

        /// <summary>
        /// Gives direct access to the live set, unlike InternetServicesUsed. The setter installs
        /// the given set as-is, so it bypasses the zero-id filter.
        /// </summary>
        public HashSet<Int16> SetInternetServicesUsed
        {
            get
            {
                return _setInternetServicesUsed;
            }
            set
            {
                _setInternetServicesUsed = value;
            }
        }

        /// <summary>
        /// Same snapshot-list behaviour as InternetServicesUsed, for stack-map ids.
        /// </summary>
        [CPMember(ByteKeyStackMapServicesUsed, JsonKey = JsonKeyStackMapServicesUsedAbbr)]
        [DataMember]
        public List<Int32> StackMapServicesUsed
        {
            get
            {
                var setStackMapServicesUsed = _setStackMapServicesUsed;
                return setStackMapServicesUsed == null ? null : setStackMapServicesUsed.ToList();
            }
            // Adds through AddStackMapServicesUsed, so zeros are dropped and at most 32 ids are
            // kept.
            set
            {
                _setStackMapServicesUsed?.Clear();
                AddStackMapServicesUsed(value);
            }
        }

        /// <summary>
        /// Live reference to the stack-map set; assigning it bypasses both the zero filter and the
        /// 32-entry cap.
        /// </summary>
        public HashSet<Int32> SetStackMapServicesUsed
        {
            get
            {
                return _setStackMapServicesUsed;
            }
            set
            {
                _setStackMapServicesUsed = value;
            }
        }

        [CPMember(ByteKeyLookupTimeMSec, JsonKey = JsonKeyLookupTimeMSecAbbr)]
        [DataMember]
        public Int32 LookupTimeMSec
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
        /// Stored through SetMember with a 64-character limit.
        /// </summary>
        [CPMember(ByteKeyNameServerId, JsonKey = JsonKeyNameServerIdAbbr, Max = (UInt64)NameServerIdMaxLength)]
        [DataMember]
        public String NameServerId
        {
            get
            {
                return _nameServerId;
            }
            set
            {
                ConfigParameter.SetMember(ref _nameServerId, value, NameServerIdMaxLength, RandomizeNameServerIdKey);
            }
        }

        [CPMember(ByteKeyPing, JsonKey = JsonKeyPingAbbr)]
        [DataMember]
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
        /// Readers that see no return code set it to null only in the version 3+ binary and array
        /// forms; see the readers for the other cases.
        /// </summary>
        [CPMember(ByteKeyReturnCode, JsonKey = JsonKeyReturnCodeAbbr)]
        [DataMember]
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
        /// Stored through SetMember with a 255-character limit. ServerAddressInfo,
        /// ServerAddressInputHost and Equals compare against this value.
        /// </summary>
        [CPMember(ByteKeyServerAddress, JsonKey = JsonKeyServerAddressAbbr, Max = (UInt64)ServerAddressMaxLength)]
        [DataMember]
        public String ServerAddress
        {
            get
            {
                return _serverAddress;
            }
            set
            {
                ConfigParameter.SetMember(ref _serverAddress, value, ServerAddressMaxLength, RandomizeServerAddressKey);
            }
        }

        public String ServerAddressInfo
        {
            get
            {
                StringBuilder info = new StringBuilder();
                info.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", _serverAddress, _serverPort);
                Boolean hasServerAddressInput = !String.IsNullOrEmpty(_serverAddressInput) && !String.Equals(_serverAddress, _serverAddressInput);
                Boolean hasServerHostNameBind = !String.IsNullOrEmpty(_serverHostNameBind);
                Boolean hasNameServerId = !String.IsNullOrEmpty(_nameServerId);
                // The parentheses appear only when at least one extra part exists; each later part
                // puts ", " in front of itself only if an earlier part was written.
                if (hasServerAddressInput || hasServerHostNameBind || hasNameServerId)
                {
                    info.Append("(");
                    if (hasServerAddressInput)
                    {
                        info.Append(_serverAddressInput);
                    }
                    if (hasServerHostNameBind)
                    {
                        if (hasServerAddressInput)
                        {
                            info.Append(", ");
                        }
                        info.AppendFormat("bind={0}", _serverHostNameBind);
                    }
                    if (hasNameServerId)
                    {
                        if (hasServerAddressInput || hasServerHostNameBind)
                        {
                            info.Append(", ");
                        }
                        info.AppendFormat("nsid={0}", _nameServerId);
                    }
                    info.Append(")");
                }
                return info.ToString();
            }
        }

        [CPMember(ByteKeyServerAddressInput, JsonKey = JsonKeyServerAddressInputAbbr, Max = (UInt64)ServerAddressMaxLength)]
        [DataMember]
        public String ServerAddressInput
        {
            get
            {
                return _serverAddressInput;
            }
            // After SetMember stores the value, one trailing dot is removed, so "a1ns.b2.com."
            // becomes "a1ns.b2.com". Only the last character is checked, so "x.." becomes "x.".
            set
            {
                ConfigParameter.SetMember(ref _serverAddressInput, value, ServerAddressMaxLength, RandomizeServerAddressInputKey);
                if (_serverAddressInput != null)
                {
                    Int32 index = _serverAddressInput.Length - 1;
                    // Requires a length of at least 2, so a lone "." is kept rather than being cut
                    // to an empty string.
                    if (0 < index)
                    {
                        if (_serverAddressInput[index].Equals('.'))
                        {
                            _serverAddressInput = _serverAddressInput.Substring(0, index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the input host only when it is non-empty and not the same text as ServerAddress,
        /// which is the same rule ServerAddressInfo uses.
        /// </summary>
        public String ServerAddressInputHost
        {
            get
            {
                return String.IsNullOrEmpty(_serverAddressInput) || String.Equals(_serverAddress, _serverAddressInput) ? null : _serverAddressInput;
            }
        }

        /// <summary>
        /// Stored through SetMember with a 64-character limit.
        /// </summary>
        [CPMember(ByteKeyServerHostNameBind, JsonKey = JsonKeyServerHostNameBindAbbr, Max = (UInt64)ServerHostNameBindMaxLength)]
        [DataMember]
        public String ServerHostNameBind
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
        /// Readers clamp or convert values into the UInt16 range before assigning the field.
        /// </summary>
        [CPMember(ByteKeyServerPort, JsonKey = JsonKeyServerPortAbbr)]
        [DataMember]
        public UInt16 ServerPort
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
        /// Normalized lookup time only; the DNSSEC time is not included.
        /// </summary>
        public Int32 TotalLookupTimeMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_lookupTimeMSec);
            }
        }

        /// <summary>
        /// Adds the normalized lookup time to the ping and trace-route normalized spans, with a
        /// missing child counting as 0. DnssecTimeMSec is not part of this sum.
        /// </summary>
        public Int32 TotalSpanMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(_lookupTimeMSec) +
                    (_pingData == null ? 0 : _pingData.SpanMSecNormalized) +
                    (_traceRouteData == null ? 0 : _traceRouteData.SpanMSecNormalized);
            }
        }

        [CPMember(ByteKeyTraceRoute, JsonKey = JsonKeyTraceRouteAbbr)]
        [DataMember]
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

        /// <summary>
        /// Ignored for data-contract serialization; only the property itself reads or writes this
        /// flag.
        /// </summary>
        [IgnoreDataMember]
        public Boolean HasItems
        {
            get
            {
                return _hasItems;
            }
            set
            {
                _hasItems = value;
            }
        }

        /// <summary>
        /// Ignored for data-contract serialization; ToStringTabbed reports it when it is not
        /// Success.
        /// </summary>
        [IgnoreDataMember]
        public SocketError SocketErrorCode
        {
            get
            {
                return _socketError;
            }
            set
            {
                _socketError = value;
            }
        }

        /// <summary>
        /// Always 6; the base class presumably compares Version against this, so raising it
        /// requires matching branches in every writer and reader.
        /// </summary>
        public override Byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Expected element count of the positional JSON array for the current Version: 1 gives 10,
        /// 2 and 3 give 11, 4 gives 12, 5 gives 13, and 6 or higher gives 14.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual Int32 JsonSize
        {
            get
            {
                return Version <= 5 ? Version <= 4 ? Version <= 3 ? Version <= 1 ? JsonSizeV1 : JsonSizeV2 : JsonSizeV4 : JsonSizeV5 : JsonSizeV6;
            }
        }

        #region Constructors

        public DnsTraceDataLevelGroupStats()
        {
        }

        /// <summary>
        /// Deep copy. Ping and trace-route children are rebuilt with their own copy constructors,
        /// and each service set is copied into a new HashSet only when it has entries, so an empty
        /// set in the source becomes null here. _hasItems and _socketError are not copied.
        /// </summary>
        public DnsTraceDataLevelGroupStats(DnsTraceDataLevelGroupStats copyFrom)
            : base(copyFrom)
        {
            _countBytes = copyFrom._countBytes;
            // Assigns through the auto property because it has no backing field of its own.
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
            if (ObjectUtility.SafeCount(copyFrom._setInternetServicesUsed) > 0)
            {
                _setInternetServicesUsed = new HashSet<Int16>(copyFrom._setInternetServicesUsed);
            }
            if (ObjectUtility.SafeCount(copyFrom._setStackMapServicesUsed) > 0)
            {
                _setStackMapServicesUsed = new HashSet<Int32>(copyFrom._setStackMapServicesUsed);
            }
        }

        #endregion Constructors

        #region Methods - Public

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, so
        /// callers can get the parameter set for a chosen record version.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Same text as ToStringTabbed with no indentation.
        /// </summary>
        public override String ToString()
        {
            return ToStringTabbed(0);
        }

        #endregion Methods - Public

        #region IClonable methods

        /// <summary>
        /// Returns a deep copy built by the copy constructor.
        /// </summary>
        public Object Clone()
        {
            return new DnsTraceDataLevelGroupStats(this);
        }

        #endregion IClonable methods

        #region IFileReaderWriter methods

        /// <summary>
        /// Binary layout, which Read must match step for step: base data, address, port (UInt16),
        /// input host, then a return-code section that depends on the version, lookup time, error,
        /// ping, trace route, bind name, then name server id (v2+), internet services (v5+) and
        /// stack-map services (v6+), and an end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The Version held by the object picks the layout, so an object set to an old version
            // writes the old format.
            Byte dataVersion = Version;
            // do not use WriteVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.WriteVarString1(writer, _serverAddress);
            writer.Write(_serverPort);
            // do not use WriteVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.WriteVarString1(writer, _serverAddressInput);
            // Version 3+ writes a Boolean presence flag and then the code byte only when it is
            // present; version 4+ also writes the DNSSEC time right after this section.
            if (2 < dataVersion)
            {
                Boolean hasReturnCode = _returnCode.HasValue;
                writer.Write(hasReturnCode);
                if (hasReturnCode)
                {
                    writer.Write((Byte)_returnCode.Value);
                }
                if (3 < dataVersion)
                {
                    writer.Write(DnssecTimeMSec);
                }
            }
            else
            {
                // Versions 1 and 2 always write one byte, so a null return code is stored as the
                // enum's default value and comes back non-null on read.
                writer.Write((Byte)_returnCode.GetValueOrDefault());
            }
            writer.Write(_lookupTimeMSec);
            // do not use WriteVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.WriteVarString1(writer, _errorMessage);
            BinaryFileUtility.WriteObject(writer, _pingData);
            BinaryFileUtility.WriteObject(writer, _traceRouteData);
            // do not use WriteVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.WriteVarString1(writer, _serverHostNameBind);
            if (1 < dataVersion)
            {
                BinaryFileUtility.WriteVarString1(writer, _nameServerId);
                if (4 < dataVersion)
                {
                    BinaryFileUtility.WriteShortCollection1(writer, _setInternetServicesUsed);
                    if (5 < dataVersion)
                    {
                        BinaryFileUtility.WriteIntCollection2(writer, _setStackMapServicesUsed);
                    }
                }
            }
            // Closing marker checked by ReadEndOfRecord on the reading side.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirrors Write exactly; the version comes from Version after base.Read, so the base
        /// record must be read first.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Byte dataVersion = Version;
            // do not use ReadVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.ReadVarString1(reader, ref _serverAddress);
            _serverPort = reader.ReadUInt16();
            // do not use ReadVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.ReadVarString1(reader, ref _serverAddressInput);
            
            // Reset before the version gates so records older than version 4 do not keep a DNSSEC
            // time from earlier contents.
            DnssecTimeMSec = 0;
            if (2 < dataVersion)
            {
                Boolean hasReturnCode = reader.ReadBoolean();
                if (hasReturnCode)
                {
                    _returnCode = (AvailableDnsTraceRCode)reader.ReadByte();
                }
                else
                {
                    _returnCode = null;
                }
                if (3 < dataVersion)
                {
                    DnssecTimeMSec = reader.ReadInt32();
                }
            }
            else
            {
                _returnCode = (AvailableDnsTraceRCode)reader.ReadByte();
            }
            _lookupTimeMSec = reader.ReadInt32();
            // do not use ReadVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.ReadVarString1(reader, ref _errorMessage);
            BinaryFileUtility.ReadObject(reader, ref _pingData);
            BinaryFileUtility.ReadObject(reader, ref _traceRouteData);
            // do not use ReadVarString255 because this string becomes too long and does not fit
            BinaryFileUtility.ReadVarString1(reader, ref _serverHostNameBind);
            // Reset for the same reason: version 1 records have no name server id.
            _nameServerId = null;
            if (1 < dataVersion)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _nameServerId);
                if (4 < dataVersion)
                {
                    // Adds to whatever the set already holds; Read does not reset the service
                    // sets, and records older than version 5 leave them untouched.
                    AddInternetServicesUsed(BinaryFileUtility.ReadShortList1(reader));
                    if (5 < dataVersion)
                    {
                        // Goes through AddStackMapServicesUsed, so zeros are dropped and at most
                        // 32 ids are kept.
                        AddStackMapServicesUsed(BinaryFileUtility.ReadIntList2(reader));
                    }
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion IFileReaderWriter methods

        #region IJsonReaderWriter methods

        /// <summary>
        /// Positional array form: element order and count must match Read and JsonSize for the same
        /// version. The first element is the version, which Read uses to find out how many elements
        /// follow.
        /// </summary>
        [Obsolete("Json array based serialization is deprecated")]
        public void Write(out JsonObject writer)
        {
            List<JsonObject> jsonObjects = new List<JsonObject>(JsonSize);
            var version = this.Version;
            jsonObjects.Add(new JsonObject(version));
            jsonObjects.Add(new JsonObject(_serverAddress));
            jsonObjects.Add(new JsonObject(_serverPort));
            jsonObjects.Add(new JsonObject(_serverAddressInput));
            if (2 < version)
            {
                if (_returnCode.HasValue)
                {
                    // For version 3+, a missing return code becomes a JSON null element so that
                    // later positions stay in place.
                    jsonObjects.Add(new JsonObject((Int64)_returnCode.Value));
                }
                else
                {
                    jsonObjects.Add(JsonObject.Null);
                }
                if (3 < version)
                {
                    jsonObjects.Add(new JsonObject(DnssecTimeMSec));
                }
            }
            else
            {
                // Versions 1 and 2 store the default enum value for a null return code, as the
                // binary writer does.
                jsonObjects.Add(new JsonObject((Int64)_returnCode.GetValueOrDefault()));
            }
            jsonObjects.Add(new JsonObject(_lookupTimeMSec));
            jsonObjects.Add(new JsonObject(_errorMessage));
            jsonObjects.Add(JsonObject.ConvertObjectToJsonObject(_pingData));
            jsonObjects.Add(JsonObject.ConvertObjectToJsonObject(_traceRouteData));
            jsonObjects.Add(new JsonObject(_serverHostNameBind));
            if (1 < version)
            {
                jsonObjects.Add(new JsonObject(_nameServerId));
                if (4 < version)
                {
                    // An empty or null set is written as JSON null rather than as an empty array,
                    // keeping one slot per field.
                    var count = (Byte)ObjectUtility.SafeCount(_setInternetServicesUsed);
                    if (0 < count)
                    {
                        jsonObjects.Add(new JsonObject(_setInternetServicesUsed.Select(id => new JsonObject(id)).ToList()));
                    }
                    else
                    {
                        jsonObjects.Add(JsonObject.Null);
                    }
                    if (5 < version)
                    {
                        var countStackMap = (Byte)ObjectUtility.SafeCount(_setStackMapServicesUsed);
                        if (0 < countStackMap)
                        {
                            jsonObjects.Add(new JsonObject(_setStackMapServicesUsed.Select(id => new JsonObject(id)).ToList()));
                        }
                        else
                        {
                            jsonObjects.Add(JsonObject.Null);
                        }
                    }
                }
            }
            writer = new JsonObject(jsonObjects);
        }

        /// <summary>
        /// Reads the version first, checking the array against the version 1 size, then checks it
        /// again against JsonSize for the version just read before walking the remaining positions
        /// in Write's order.
        /// </summary>
        [Obsolete("Json array based serialization is deprecated")]
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsonObjectArray = reader.ArrayObject;
            Int32 index = 0;
            this.Version = (Byte)jsonObjectArray[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            var version = this.Version;
            // String fields go through their property setters, so length limits and trailing-dot
            // trimming apply; port, times and return code are assigned to their fields directly.
            ServerAddress = jsonObjectArray[index++].StringObject;
            _serverPort = (UInt16)jsonObjectArray[index++].IntegerObject;
            ServerAddressInput = jsonObjectArray[index++].StringObject;
            DnssecTimeMSec = 0;
            if (2 < version)
            {
                JsonObject jsonObjectReturnCode = jsonObjectArray[index++];
                // Only an integer element counts as a code; JSON null or any other kind leaves the
                // code null.
                if (jsonObjectReturnCode.IsInteger)
                {
                    _returnCode = (AvailableDnsTraceRCode)jsonObjectReturnCode.IntegerObject;
                }
                else
                {
                    _returnCode = null;
                }
                if (3 < version)
                {
                    DnssecTimeMSec = (Int32)jsonObjectArray[index++].IntegerObject;
                }
            }
            else
            {
                // Versions 1 and 2 always hold an integer here, so the code is never null for
                // them.
                _returnCode = (AvailableDnsTraceRCode)jsonObjectArray[index++].IntegerObject;
            }
            _lookupTimeMSec = (Int32)jsonObjectArray[index++].IntegerObject;
            ErrorMessage = jsonObjectArray[index++].StringObject;
            JsonObject.ConvertJsonObjectToObject(jsonObjectArray[index++], ref _pingData);
            JsonObject.ConvertJsonObjectToObject(jsonObjectArray[index++], ref _traceRouteData);
            ServerHostNameBind = jsonObjectArray[index++].StringObject;
            // Cleared so that version 1 arrays leave no stale name server id.
            _nameServerId = null;
            if (1 < version)
            {
                NameServerId = jsonObjectArray[index++].StringObject;
                if (4 < version)
                {
                    JsonObject jsonObjectInternetServicesUsed = jsonObjectArray[index++];
                    // Non-array elements (the JSON null the writer uses for an empty set) add
                    // nothing; ids are added to any existing set, with zeros dropped.
                    if (jsonObjectInternetServicesUsed.IsArray)
                    {
                        AddInternetServicesUsed(jsonObjectInternetServicesUsed.ArrayObject.Select(j => (Int16)j.IntegerObject).ToList());
                    }
                    if (5 < version)
                    {
                        // Reuses the same local for the stack-map element at the next position.
                        jsonObjectInternetServicesUsed = jsonObjectArray[index++];
                        if (jsonObjectInternetServicesUsed.IsArray)
                        {
                            AddStackMapServicesUsed(jsonObjectInternetServicesUsed.ArrayObject.Select(j => (Int32)j.IntegerObject).ToList());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Long-key dictionary form. Empty strings are left out, the port and lookup time are
        /// always written, and the return code and DNSSEC time follow the same version gates as the
        /// binary form. The service sets are not written by this method.
        /// </summary>
        public void WriteDictionary(IDictionary<String, JsonObject> dictionary)
        {
            base.Write(dictionary);
            var version = this.Version;
            // Server information
            IDictionary<String, JsonObject> serverJsonObjectDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyServer);
            if (!String.IsNullOrEmpty(_serverAddress))
            {
                serverJsonObjectDictionary[JsonSubKeyServerAddress] = new JsonObject(_serverAddress);
            }
            serverJsonObjectDictionary[JsonSubKeyServerPort] = new JsonObject(_serverPort);
            if (!String.IsNullOrEmpty(_serverAddressInput))
            {
                serverJsonObjectDictionary[JsonSubKeyServerAddressInput] = new JsonObject(_serverAddressInput);
            }
            if (!String.IsNullOrEmpty(_serverHostNameBind))
            {
                serverJsonObjectDictionary[JsonSubKeyServerHostNameBind] = new JsonObject(_serverHostNameBind);
            }
            if (!String.IsNullOrEmpty(_nameServerId))
            {
                serverJsonObjectDictionary[JsonSubKeyNameServerId] = new JsonObject(_nameServerId);
            }
            // Return Code
            if (2 < version)
            {
                if (_returnCode.HasValue)
                {
                    dictionary[JsonSubKeyReturnCode] = new JsonObject((Byte)_returnCode.Value);
                }
                // A zero DNSSEC time is treated as absent and left out.
                if (3 < version && DnssecTimeMSec != 0)
                {
                    dictionary[JsonSubKeyDnssecTimeMSec] = new JsonObject(DnssecTimeMSec);
                }
            }
            else
            {
                dictionary[JsonSubKeyReturnCode] = new JsonObject((Byte)_returnCode.GetValueOrDefault());
            }
            // Lookup time (ResolveTime)
            dictionary[JsonSubKeyLookupTimeMSec] = new JsonObject(_lookupTimeMSec);
            // Error message
            if (!String.IsNullOrEmpty(_errorMessage))
            {
                dictionary[JsonSubKeyErrorMessage] = new JsonObject(_errorMessage);
            }
            // Ping data
            if (_pingData != null)
            {
                IDictionary<String, JsonObject> pingJsonObjectDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonSubKeyPing);
                _pingData.WriteDictionary(pingJsonObjectDictionary);
            }
            // TraceRoute data
            if (_traceRouteData != null)
            {
                IDictionary<String, JsonObject> traceRouteJsonObjectDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonSubKeyTraceRoute);
                _traceRouteData.WriteDictionary(traceRouteJsonObjectDictionary);
            }
        }

        /// <summary>
        /// Clears all fields first, so keys missing from the dictionary leave default values; a
        /// null dictionary returns an empty object without calling base.Read. Keys are read
        /// whatever the version.
        /// </summary>
        public void ReadDictionary(IDictionary<String, JsonObject> dictionary)
        {
            Clear();
            if (dictionary == null)
            {
                return;
            }
            base.Read(dictionary);
            JsonObject jsonObject;
            IDictionary<String, JsonObject> serverJsonObjectDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyServer);
            if (serverJsonObjectDictionary != null)
            {
                if (serverJsonObjectDictionary.TryGetValue(JsonSubKeyServerAddress, out jsonObject))
                {
                    ServerAddress = jsonObject.StringObject;
                }
                if (serverJsonObjectDictionary.TryGetValue(JsonSubKeyServerPort, out jsonObject))
                {
                    // ValidateUShort converts the JSON integer before it is stored as the 16-bit
                    // port.
                    _serverPort = MathUtility.ValidateUShort(jsonObject.IntegerObject);
                }
                if (serverJsonObjectDictionary.TryGetValue(JsonSubKeyServerAddressInput, out jsonObject))
                {
                    ServerAddressInput = jsonObject.StringObject;
                }
                if (serverJsonObjectDictionary.TryGetValue(JsonSubKeyServerHostNameBind, out jsonObject))
                {
                    ServerHostNameBind = jsonObject.StringObject;
                }
                if (serverJsonObjectDictionary.TryGetValue(JsonSubKeyNameServerId, out jsonObject))
                {
                    NameServerId = jsonObject.StringObject;
                }
            }
            if (dictionary.TryGetValue(JsonSubKeyReturnCode, out jsonObject))
            {
                // ValidateByte converts the JSON integer before the cast to the enum; the code
                // stays null when the key is absent.
                _returnCode = (AvailableDnsTraceRCode)MathUtility.ValidateByte(jsonObject.IntegerObject);
            }
            if ( dictionary.TryGetValue( JsonSubKeyDnssecTimeMSec, out jsonObject ) )
            {
                DnssecTimeMSec = MathUtility.ValidateInt( jsonObject.IntegerObject );
            }
            if (dictionary.TryGetValue(JsonSubKeyLookupTimeMSec, out jsonObject))
            {
                _lookupTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
            }
            if (dictionary.TryGetValue(JsonSubKeyErrorMessage, out jsonObject))
            {
                ErrorMessage = jsonObject.StringObject;
            }
            // Children are built only when the value is a nested dictionary; any other JSON kind
            // leaves them null as set by Clear.
            if (dictionary.TryGetValue(JsonSubKeyPing, out jsonObject) && jsonObject.IsDictionary)
            {
                _pingData = new PingData();
                _pingData.ReadDictionary(jsonObject.DictionaryObject);
            }
            if (dictionary.TryGetValue(JsonSubKeyTraceRoute, out jsonObject) && jsonObject.IsDictionary)
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.ReadDictionary(jsonObject.DictionaryObject);
            }
        }

        /// <summary>
        /// Abbreviated-key dictionary form, read by Read(IDictionary). Server fields go into the
        /// nested "Server" dictionary and everything else into the top level; unlike
        /// WriteDictionary it also writes both service sets.
        /// </summary>
        public override void Write(IDictionary<String, JsonObject> dictionary)
        {
            base.Write(dictionary);
            var version = this.Version;
            // Server information
            JsonSerializationBuilder summaryDictionaryBuilder = new JsonSerializationBuilder(dictionary);
            IDictionary<String, JsonObject> serverJsonObjectDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyServer);
            JsonSerializationBuilder serverDictionaryBuilder = new JsonSerializationBuilder(serverJsonObjectDictionary);
            serverDictionaryBuilder
                .AddEntry(JsonKeyServerAddressAbbr, _serverAddress)
                .AddEntry(JsonKeyServerPortAbbr, _serverPort)
                .AddEntry(JsonKeyServerAddressInputAbbr, _serverAddressInput)
                .AddEntry(JsonKeyServerHostNameBindAbbr, _serverHostNameBind)
                .AddEntry(JsonKeyNameServerIdAbbr, _nameServerId)
                ;
            // Return Code
            if (_returnCode.HasValue)
            {
                summaryDictionaryBuilder.AddEntry( JsonKeyReturnCodeAbbr, (Int64)_returnCode.Value );
            }
            // A zero DNSSEC time is left out, as in the other dictionary and XML writers.
            if (DnssecTimeMSec != 0)
            {
                summaryDictionaryBuilder.AddEntry( JsonKeyDnssecTimeMSecAbbr, DnssecTimeMSec );
            }
            // Lookup time (ResolveTime)
            summaryDictionaryBuilder.AddEntry( JsonKeyLookupTimeMSecAbbr, _lookupTimeMSec )
                // Error message
                .AddEntry( JsonKeyErrorMessageAbbr, _errorMessage )
                // Ping data
                .AddEntry( JsonKeyPingAbbr, _pingData )
                // TraceRoute data
                .AddEntry( JsonKeyTraceRouteAbbr, _traceRouteData )
                // Internet services
                .AddEntry( JsonKeyInternetServicesUsedAbbr, ObjectUtility.SafeCount( _setInternetServicesUsed ) > 0 ? _setInternetServicesUsed.Select( id => new JsonObject( id ) ).ToList() : null )
                // StackMap services
                .AddEntry( JsonKeyStackMapServicesUsedAbbr, ObjectUtility.SafeCount( _setStackMapServicesUsed ) > 0 ? _setStackMapServicesUsed.Select( id => new JsonObject( id ) ).ToList() : null )
                ;
        }

        /// <summary>
        /// A null dictionary clears everything. Otherwise every top-level field is assigned from
        /// the deserializer whether or not its key is present, so missing keys take the
        /// deserializer's defaults instead of earlier values.
        /// </summary>
        public override void Read(IDictionary<String, JsonObject> dictionary)
        {
            if (dictionary == null)
            {
                Clear();
                return;
            }
            base.Read(dictionary);
            JsonDeserializer dictionaryDeserializer = new JsonDeserializer(dictionary);
            IDictionary<String, JsonObject> serverJsonObjectDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyServer);
            if (serverJsonObjectDictionary != null)
            {
                JsonDeserializer serverDeserializer = new JsonDeserializer(serverJsonObjectDictionary);
                ServerAddress = serverDeserializer.GetString(JsonKeyServerAddressAbbr);
                _serverPort = serverDeserializer.GetUShort(JsonKeyServerPortAbbr);
                ServerAddressInput = serverDeserializer.GetString(JsonKeyServerAddressInputAbbr);
                ServerHostNameBind = serverDeserializer.GetString(JsonKeyServerHostNameBindAbbr);
                NameServerId = serverDeserializer.GetString(JsonKeyNameServerIdAbbr);
            }
            else
            {
                _serverAddress = null;
                _serverPort = 0;
                _serverAddressInput = null;
                _serverHostNameBind = null;
                _nameServerId = null;
            }
            // Always assigns a value, so a null return code from Write (key omitted) comes back as
            // whatever GetByte returns for a missing key rather than as null.
            _returnCode = (AvailableDnsTraceRCode)dictionaryDeserializer.GetByte(JsonKeyReturnCodeAbbr);
            DnssecTimeMSec = dictionaryDeserializer.GetInt( JsonKeyDnssecTimeMSecAbbr );
            _lookupTimeMSec = dictionaryDeserializer.GetInt(JsonKeyLookupTimeMSecAbbr);
            ErrorMessage = dictionaryDeserializer.GetString(JsonKeyErrorMessageAbbr);
            _pingData = dictionaryDeserializer.Get<PingData>(JsonKeyPingAbbr);
            _traceRouteData = dictionaryDeserializer.Get<TraceRouteData>(JsonKeyTraceRouteAbbr);
            Int16[] internetServicesUsed;
            dictionaryDeserializer.GetArray<Int16>( JsonKeyInternetServicesUsedAbbr, out internetServicesUsed );
            // A non-empty array replaces the internet-service set outright, without the zero-id
            // filter; an empty or missing array leaves the existing set as it was.
            if (ObjectUtility.SafeCount(internetServicesUsed) > 0)
            {
                _setInternetServicesUsed = new HashSet<Int16>(internetServicesUsed);
            }
            Int32[] stackMapServicesUsed;
            dictionaryDeserializer.GetArray<Int32>( JsonKeyStackMapServicesUsedAbbr, out stackMapServicesUsed );
            // Stack-map ids are added through AddStackMapServicesUsed, so they merge with any
            // existing set, zeros are dropped and the 32-entry cap applies.
            if (stackMapServicesUsed != null && 0 < stackMapServicesUsed.Length)
            {
                AddStackMapServicesUsed( stackMapServicesUsed );
            }
        }

        /// <summary>
        /// XML form with the same element names, omissions and version gates as WriteDictionary:
        /// server values under a "Server" node, the rest under parent, and no service sets.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            var version = this.Version;
            // Server information
            XmlNode serverNode = parent.GetXmlNodeForWriting(document, JsonKeyServer);
            if (!String.IsNullOrEmpty(_serverAddress))
            {
                serverNode.GetXmlNodeForWritingValue(document, JsonSubKeyServerAddress, _serverAddress);
            }
            serverNode.GetXmlNodeForWritingValue(document, JsonSubKeyServerPort, _serverPort);
            if (!String.IsNullOrEmpty(_serverAddressInput))
            {
                serverNode.GetXmlNodeForWritingValue(document, JsonSubKeyServerAddressInput, _serverAddressInput);
            }
            if (!String.IsNullOrEmpty(_serverHostNameBind))
            {
                serverNode.GetXmlNodeForWritingValue(document, JsonSubKeyServerHostNameBind, _serverHostNameBind);
            }
            if (!String.IsNullOrEmpty(_nameServerId))
            {
                serverNode.GetXmlNodeForWritingValue(document, JsonSubKeyNameServerId, _nameServerId);
            }
            // Return Code
            if (2 < version)
            {
                if (_returnCode.HasValue)
                {
                    parent.GetXmlNodeForWritingValue(document, JsonSubKeyReturnCode, (Byte)_returnCode.Value);
                }
                if (3 < version && DnssecTimeMSec != 0)
                {
                    parent.GetXmlNodeForWritingValue( document, JsonSubKeyDnssecTimeMSec, DnssecTimeMSec );
                }
            }
            else
            {
                // Versions 1 and 2 write the default value for a null return code, as in every
                // other versioned writer.
                parent.GetXmlNodeForWritingValue(document, JsonSubKeyReturnCode, (Byte)_returnCode.GetValueOrDefault());
            }
            // Lookup time (ResolveTime)
            parent.GetXmlNodeForWritingValue(document, JsonSubKeyLookupTimeMSec, _lookupTimeMSec);
            // Error message
            if (!String.IsNullOrEmpty(_errorMessage))
            {
                parent.GetXmlNodeForWritingValue(document, JsonSubKeyErrorMessage, _errorMessage);
            }
            // Ping data
            if (_pingData != null)
            {
                XmlNode pingNode = parent.GetXmlNodeForWriting(document, JsonSubKeyPing);
                _pingData.Write(pingNode, document);
            }
            // TraceRoute data
            if (_traceRouteData != null)
            {
                XmlNode traceRouteNode = parent.GetXmlNodeForWriting(document, JsonSubKeyTraceRoute);
                _traceRouteData.Write(traceRouteNode, document);
            }
        }

        /// <summary>
        /// Clears all fields and reads base data first; every child node is optional and its field
        /// keeps the cleared default when the node is missing. Version is read but does not gate
        /// any element.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            Clear();
            base.Read(parent);
            var version = this.Version;
            XmlNode node;
            XmlNode serverNode = parent.GetXmlNodeForReading(JsonKeyServer);
            if (serverNode != null)
            {
                node = serverNode.GetXmlNodeForReading(JsonSubKeyServerAddress);
                if (node != null)
                {
                    ServerAddress = node.InnerText;
                }
                node = serverNode.GetXmlNodeForReading(JsonSubKeyServerPort);
                if (node != null)
                {
                    // GetXmlNodeUShort converts the node text to the 16-bit port.
                    _serverPort = node.GetXmlNodeUShort();
                }
                node = serverNode.GetXmlNodeForReading(JsonSubKeyServerAddressInput);
                if (node != null)
                {
                    ServerAddressInput = node.InnerText;
                }
                node = serverNode.GetXmlNodeForReading(JsonSubKeyServerHostNameBind);
                if (node != null)
                {
                    ServerHostNameBind = node.InnerText;
                }
                node = serverNode.GetXmlNodeForReading(JsonSubKeyNameServerId);
                if (node != null)
                {
                    NameServerId = node.InnerText;
                }
            }
            node = parent.GetXmlNodeForReading(JsonSubKeyReturnCode);
            if (node != null)
            {
                _returnCode = (AvailableDnsTraceRCode)node.GetXmlNodeByte();
            }
            node = parent.GetXmlNodeForReading( JsonSubKeyDnssecTimeMSec );
            if ( node != null )
            {
                DnssecTimeMSec = node.GetXmlNodeInt();
            }
            node = parent.GetXmlNodeForReading(JsonSubKeyLookupTimeMSec);
            if (node != null)
            {
                _lookupTimeMSec = node.GetXmlNodeInt();
            }
            node = parent.GetXmlNodeForReading(JsonSubKeyErrorMessage);
            if (node != null)
            {
                ErrorMessage = node.InnerText;
            }
            node = parent.GetXmlNodeForReading(JsonSubKeyPing);
            if (node != null)
            {
                // Child objects are created fresh and read from their own node.
                _pingData = new PingData();
                _pingData.Read(node);
            }
            node = parent.GetXmlNodeForReading(JsonSubKeyTraceRoute);
            if (node != null)
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.Read(node);
            }
        }

        #endregion IJsonReaderWriter methods

        #region ITextWriter methods

        /// <summary>
        /// Writes nine fields in this order: server info, lookup time, DNSSEC time (empty when 0),
        /// byte count, return code (empty when null), error, ping average, ping packet summary and
        /// ping failure status (empty unless the ping has an error). The final call passes true.
        /// </summary>
        public void Write(TextFile writer)
        {
            writer.WriteNextField(ServerAddressInfo);
            writer.WriteNextField(_lookupTimeMSec.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField( DnssecTimeMSec != 0 ? DnssecTimeMSec.ToString() : String.Empty );
            writer.WriteNextField(_countBytes.ToString(CultureInfo.InvariantCulture));
            // The nullable's ToString yields the enum member name when a value is present.
            writer.WriteNextField(_returnCode.HasValue ? _returnCode.ToString() : String.Empty);
            writer.WriteNextField(_errorMessage == null ? String.Empty : _errorMessage);
            writer.WriteNextField(_pingData == null ? String.Empty : _pingData.RoundTripTimeMSecAvgInfo);
            writer.WriteNextField(_pingData == null ? String.Empty : _pingData.PacketsSentSuccessInfo);
            writer.WriteNextField(_pingData == null || !_pingData.HasError ? String.Empty : _pingData.FailureStatus.ToString(), true);
        }

        #endregion ITextWriter methods

        #region IMonitorFormatProvider methods

        /// <summary>
        /// Fourteen header columns. GetMonitorContent must emit the same number of cells in the
        /// same order, as the note below requires.
        /// </summary>
        public override String GetMonitorHeader(MonitorFormat format)
        {
            // Note: ensure number of columns match exactly when using TableFormat

            HtmlWriter html = new HtmlWriter();
            html
                .Table()
                .Tr()
                .Th().Nobr("Address#Port (Bind)").ThEnd()
                .Th().Nobr("Time (msec)").ThEnd()
                .Th().Nobr( "Dnssec-Time (msec)" ).ThEnd()
                .Th("Bytes")
                .Th().Nobr( "Return-Code" ).ThEnd()
                .Th("Error")
                .Th("Ping-Avg")
                .Th("Ping-Min")
                .Th("Ping-Max")
                .Th("Ping-Packets")
                .Th("Ping-Failure")
                .Th("Trace-Route")
                .Th("Internet-Services-Used<br/>")
                .Th("StackMap-Services-Used")
                .TrEnd()
                ;
            return html.ToString();
        }

        /// <summary>
        /// One row of fourteen cells matching GetMonitorHeader, with "&amp;nbsp;" for missing
        /// values so that empty cells still render.
        /// </summary>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html
                .Tr()
                .Td(HtmlUtility.Nobr(ServerAddressInfo))
                .Td( BaseWaterfallMetric.GetTimingString(_lookupTimeMSec, false ) ?? "&nbsp;", "right")
                .Td( BaseWaterfallMetric.GetTimingString( DnssecTimeMSec, false ) ?? "&nbsp;", "right" )
                .Td(_countBytes, "right")
                .Td((_returnCode == AvailableDnsTraceRCode.Unknown) ? "&nbsp;" : _returnCode.ToString())
                .Td(_errorMessage ?? "&nbsp;")
                .Td((_pingData == null) ? "&nbsp;" : _pingData.RoundTripTimeMSecAvgInfo, "right")
                .Td((_pingData == null) ? "&nbsp;" : _pingData.RoundTripTimeMSecMinInfo, "right")
                .Td((_pingData == null) ? "&nbsp;" : _pingData.RoundTripTimeMSecMaxInfo, "right")
                .Td((_pingData == null) ? "&nbsp;" : HtmlUtility.Nobr(_pingData.PacketsSentSuccessInfoDetailed))
                .Td((_pingData == null || !_pingData.HasError) ? "&nbsp;" : _pingData.FailureStatus.ToString())
                .Td((_traceRouteData == null) ? "&nbsp;" : MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteData))
                .Td(_setInternetServicesUsed != null ? String.Join(",", _setInternetServicesUsed.Select(s => DataViewDimensionHelper.GetInternetServiceIdOrFullText(s)).ToList()) : "&nbsp;")
                .Td( _setStackMapServicesUsed != null ? String.Join( ",", _setStackMapServicesUsed.Select( s => DataViewDimensionHelper.GetInternetStackMapServiceIdOrFullText( s ) ).ToList() ) : "&nbsp;" )
                .TrEnd()
                ;
            return html.ToString();
        }

        #endregion IMonitorFormatProvider methods

        #region IEquatable methods

        /// <summary>
        /// Compares base data and every serialized field. Return codes are compared through
        /// GetValueOrDefault, so null equals the enum's default value. Byte count, HasItems and
        /// socket error are not compared, and the sets and child objects are compared through
        /// ObjectUtility.Equals.
        /// </summary>
        public bool Equals(DnsTraceDataLevelGroupStats other)
        {
            return base.Equals(other) &&
                   String.Equals(_serverAddress, other._serverAddress) && String.Equals(_serverHostNameBind, other._serverHostNameBind) && String.Equals(_nameServerId, other._nameServerId) && _serverPort.Equals(other._serverPort) &&
                   String.Equals(_serverAddressInput, other._serverAddressInput) && _returnCode.GetValueOrDefault().Equals(other._returnCode.GetValueOrDefault()) &&
                   DnssecTimeMSec.Equals( other.DnssecTimeMSec ) &&
                   _lookupTimeMSec.Equals(other._lookupTimeMSec) && String.Equals(_errorMessage, other._errorMessage) && ObjectUtility.Equals(_pingData, other._pingData) && ObjectUtility.Equals(_traceRouteData, other._traceRouteData)
                   && ObjectUtility.Equals( _setInternetServicesUsed, other._setInternetServicesUsed ) && ObjectUtility.Equals( _setStackMapServicesUsed, other._setStackMapServicesUsed );
        }

        #endregion IEquatable methods

        #region IRandomize methods

        /// <summary>
        /// Fills the object with test data for a randomly chosen version, setting only fields that
        /// version can serialize, so that a write-then-read round trip compares equal.
        /// </summary>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Chosen first because every later branch depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Byte version = Version;
            _countBytes = RandomizeUtility.RandomInt(parameters, RandomizeCountBytes);
            // Versions below 3 cannot store a null code, so they always get one; newer versions
            // get one only when the has-return-code draw says so.
            if (version < 3 || RandomizeUtility.RandomBoolean(parameters, RandomizeHasReturnCode))
            {
                _returnCode = (AvailableDnsTraceRCode)RandomizeUtility.RandomUShort(parameters, RandomizeReturnCode);
            }
            else
            {
                _returnCode = null;
            }
            ServerAddress = RandomizeUtility.RandomString(parameters, RandomizeServerAddress);
            ServerAddressInput = RandomizeUtility.RandomString(parameters, RandomizeServerAddressInput);
            ServerHostNameBind = RandomizeUtility.RandomString(parameters, RandomizeServerHostNameBind);
            // Fields that exist only in newer versions, or that are optional, are reset first and
            // then filled only when their version and draw allow it.
            DnssecTimeMSec = 0;
            _lookupTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLookupTimeMSec);
            _serverPort = RandomizeUtility.RandomUShort(parameters, RandomizeServerPort);
            _nameServerId = null;
            _errorMessage = null;
            _pingData = null;
            _traceRouteData = null;
            if (1 < version)
            {
                NameServerId = RandomizeUtility.RandomString(parameters, RandomizeNameServerId);
                if (3 < version &&
                    RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnssecTime))
                {
                    DnssecTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnssecTimeMSec);
                }
            }
            // Error messages are generated only when there is no return code, or for versions
            // below 3 when the code is Unknown.
            if (!_returnCode.HasValue || (version < 3 && _returnCode.Value == AvailableDnsTraceRCode.Unknown))
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorMessage))
                {
                    _errorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
                }
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingData))
            {
                _pingData = new PingData();
                _pingData.Randomize(parameters);
            }
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTraceRouteData))
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.Randomize(parameters);
            }
            if (4 < version)
            {
                // The helper also receives the has-services parameter, so it can still return a
                // set that is null or empty.
                _setInternetServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesShort(parameters, RandomizeHasInternetServices, RandomizeInternetServicesCount, RandomizeInternetServiceId);
            }
            // The has-stack-map draw is made here and the same parameter is also passed to the
            // helper. When either gate fails the field is not reassigned, so a stack-map set from
            // earlier contents stays, as the internet-service set does for versions below 5.
            if (5 < version && RandomizeUtility.RandomBoolean(parameters, RandomizeHasStackMapServices))
            {
                _setStackMapServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesInt(parameters, RandomizeHasStackMapServices, RandomizeStackMapServicesCount, RandomizeStackMapServiceId);
            }
        }

        #endregion IRandomize methods

        /// <summary>
        /// Checks the base version, then each child object that is present.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            _pingData?.ValidateVersion();
            _traceRouteData?.ValidateVersion();
        }

        public String ToStringTabbed(Int32 countTabs)
        {
            StringBuilder info = new StringBuilder();
            if (0 < countTabs)
            {
                info.Append(' ', 2 * countTabs);
            }
            info.AppendFormat(CultureInfo.InvariantCulture, "addr={0}", ServerAddressInfo);
            if (_lookupTimeMSec != 0)
            {
                info.AppendFormat(CultureInfo.InvariantCulture, ", time={0}", BaseWaterfallMetric.GetTimingString(_lookupTimeMSec, false));
            }
            if ( DnssecTimeMSec != 0 )
            {
                info.Append( ", dnssec=" + BaseWaterfallMetric.GetTimingString( DnssecTimeMSec, false ) );
            }
            if (0 < _countBytes)
            {
                info.AppendFormat(CultureInfo.InvariantCulture, ", bytes={0}", _countBytes);
            }
            // An Unknown return code is hidden, just as in the HTML cell.
            if (_returnCode.HasValue && _returnCode.Value != AvailableDnsTraceRCode.Unknown)
            {
                info.AppendFormat(", ret_code={0}", _returnCode.Value);
            }
            // The socket error appears with both its name and its numeric value.
            if (_socketError != SocketError.Success)
            {
                info.Append( String.Format( ", socket_error={0}({1})", _socketError, (Int32)_socketError ) );
            }
            if (_errorMessage != null)
            {
                info.AppendFormat(CultureInfo.InvariantCulture, ", error=\"{0}\"", _errorMessage);
            }
            if (_pingData != null)
            {
                info.AppendFormat(CultureInfo.InvariantCulture
                    , ", ping_time (avg={0}, min={1}, max={2}), ping_pkts={3}", _pingData.RoundTripTimeMSecAvgInfo, _pingData.RoundTripTimeMSecMinInfo, _pingData.RoundTripTimeMSecMaxInfo
                    , _pingData.PacketsSentSuccessInfo);
                if (_pingData.HasError)
                {
                    info.AppendFormat(CultureInfo.InvariantCulture, ", ping_fail_status={0}", _pingData.FailureStatus);
                }
            }
            if (_traceRouteData != null)
            {
                // Reports the hop count and span, with any trace error, followed by the trace
                // route's own hop list.
                info.AppendFormat(CultureInfo.InvariantCulture, ", trace_hops={0}, trace_span={1}", _traceRouteData.CountPingReplyData, BaseWaterfallMetric.GetTimingString(_traceRouteData.SpanMSec, true));
                if (_traceRouteData.HasError)
                {
                    info.AppendFormat(", trace_error={0}", _traceRouteData.ErrorCode);
                }
                info.Append(_traceRouteData.GetHopsString());
            }
            return info.ToString();
        }

        #region Utility Methods

        /// <summary>
        /// Resets every serialized field and the byte count to its default, with null service sets.
        /// HasItems and SocketErrorCode are left as they are.
        /// </summary>
        public void Clear()
        {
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
        /// Resets only the two timing values; all other data stays.
        /// </summary>
        public void ClearTimings()
        {
            DnssecTimeMSec = 0;
            _lookupTimeMSec = 0;
        }

        /// <summary>
        /// Zero is never added because it is treated as "no service". The set is created on the
        /// first real id, and duplicates are ignored by the HashSet.
        /// </summary>
        public void AddInternetServiceUsed(Int16 foundInternetServiceId)
        {
            if (foundInternetServiceId == 0) return;
            if (_setInternetServicesUsed == null)
            {
                _setInternetServicesUsed = new HashSet<Int16> { foundInternetServiceId };
            }
            else
            {
                _setInternetServicesUsed.Add(foundInternetServiceId);
            }
        }

        /// <summary>
        /// A null sequence is ignored; every id goes through the single-id method and its zero
        /// filter.
        /// </summary>
        public void AddInternetServicesUsed(IEnumerable<Int16> foundInternetServices)
        {
            if (foundInternetServices == null) return;
            foreach (var foundInternetServiceId in foundInternetServices)
            {
                AddInternetServiceUsed(foundInternetServiceId);
            }
        }

        /// <summary>
        /// Zero ids are skipped. New ids are added only while the set holds fewer than 32 entries,
        /// so the set never grows beyond 32 through this method and further ids are dropped without
        /// notice.
        /// </summary>
        public void AddStackMapServiceUsed(Int32 foundStackMapServiceId)
        {
            if (foundStackMapServiceId == 0) return;
            if (_setStackMapServicesUsed == null)
            {
                _setStackMapServicesUsed = new HashSet<Int32> { foundStackMapServiceId };
            }
            else if (_setStackMapServicesUsed.Count < 32)
            {
                _setStackMapServicesUsed.Add(foundStackMapServiceId);
            }
        }

        /// <summary>
        /// A null sequence is ignored; each id goes through the zero filter and the 32-entry cap.
        /// </summary>
        public void AddStackMapServicesUsed(IEnumerable<Int32> foundStackMapServices)
        {
            if (foundStackMapServices == null) return;
            foreach (var foundStackMapServiceId in foundStackMapServices)
            {
                AddStackMapServiceUsed(foundStackMapServiceId);
            }
        }

        /// <summary>
        /// Sets both fields to null rather than emptying them, so the list properties return null
        /// afterwards and the next added id creates a new set.
        /// </summary>
        public void ClearServicesUsed()
        {
            _setInternetServicesUsed = null;
            _setStackMapServicesUsed = null;
        }

        #endregion Utility Methods
    }
}
