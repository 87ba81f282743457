/*
 * Holds one trace-route summary and moves it through binary streams, data-contract serialization,
 * HTML monitor pages, random test data and report aggregation. The stored Version selects the
 * layout. Version 1 keeps only pre-aggregated figures: round-trip time, packet loss and distinct
 * ASN, city and country counts. Later versions keep the hops themselves and derive those figures
 * either from the last kept hop or from distinct ids across the hops. Assign fills a record from a
 * TraceRouteData, Write and Read move it through a stream in matching field order, and Randomize
 * builds test data. Derived counts are cached in nullable fields that Read and Randomize reset,
 * and PrepareForCache can drop the host text once its 64-bit hash is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// _countHops is the number of kept hops. For versions above 1, the hop-based getters read only
    /// the first _countHops entries of _listHops and treat the last of them as the destination.
    /// Under version 1 the hop list stays empty while _countHops can still be positive, so each
    /// such getter checks Version before it indexes the list.
    /// </summary>
    [DataContract]
    public class GlimpseTraceRouteSummaryRecord : BaseVersionedData, ICloneable, IEquatable<GlimpseTraceRouteSummaryRecord>, IInvalidInput, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IAddressHostProperties
    {
        /// <summary>
        /// Write and Read compare the record's Version against 1 to choose the layout.
        /// GetVersionParameters and the RandomizeVersion default both use this value.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "GlimpseTraceRouteSummaryRecord";

        /// <summary>
        /// Keys handed to the RandomizeParameter defaults declared below. Each key is the class
        /// name followed by the member it drives.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseTraceRouteSummaryRecord.Version";
        public const string RandomizeAddressKey = "GlimpseTraceRouteSummaryRecord.Address";
        public const string RandomizeCountASNsKey = "GlimpseTraceRouteSummaryRecord.CountASNs";
        public const string RandomizeCountCitiesKey = "GlimpseTraceRouteSummaryRecord.CountCities";
        public const string RandomizeCountCountriesKey = "GlimpseTraceRouteSummaryRecord.CountCountries";
        public const string RandomizeCountHopsKey = "GlimpseTraceRouteSummaryRecord.CountHops";
        public const string RandomizeCountHopAddressesKey = "GlimpseTraceRouteSummaryRecord.CountHopAddresses";
        public const string RandomizeErrorCodeKey = "GlimpseTraceRouteSummaryRecord.ErrorCode";
        public const string RandomizeHostKey = "GlimpseTraceRouteSummaryRecord.Host";
        public const string RandomizePacketLossPctMSecKey = "GlimpseTraceRouteSummaryRecord.PacketLossPctMSec";
        public const string RandomizeRoundTripTimeMSecKey = "GlimpseTraceRouteSummaryRecord.RoundTripTimeMSec";

        public const string JsonKeyAddress = "a";
        public const string JsonKeyCountHops = "ch";
        public const string JsonKeyCountASNs = "ca";
        public const string JsonKeyCountCities = "cc";
        public const string JsonKeyCountCountries = "cn";
        public const string JsonKeyErrorCode = "ec";
        public const string JsonKeyHost = "h";
        public const string JsonKeyPacketLossPct = "pl";
        public const string JsonKeyRoundTripTime = "rt";

        /// <summary>
        /// Has CurrentVersionValue as its only listed value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Randomize picks one of these strings and parses it with IPAddressStruct.TryParse into
        /// _address.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, "192.168.1.1", "203.0.113.56", "127.0.0.1");
        private static readonly RandomizeParameter RandomizeCountASNs = new RandomizeParameter(RandomizeCountASNsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountCities = new RandomizeParameter(RandomizeCountCitiesKey, 0, 10);
        /// <summary>
        /// The values repeat, so 1 appears in three of the seven entries and the country count
        /// stays within 0 to 3.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountCountries = new RandomizeParameter(RandomizeCountCountriesKey, 0L, 0L, 1L, 1L, 1L, 2L, 3L);
        private static readonly RandomizeParameter RandomizeCountHops = new RandomizeParameter(RandomizeCountHopsKey, 1, 25);
        /// <summary>
        /// Seven of the ten entries are NoError. The remaining three are HostName, QueryTimeout and
        /// NetworkError, one entry each.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.NoError,
                                                                                               (byte)AvailableTraceRouteErrorCode.HostName,
                                                                                               (byte)AvailableTraceRouteErrorCode.QueryTimeout,
                                                                                               (byte)AvailableTraceRouteErrorCode.NetworkError);
        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, 8, 16);
        private static readonly RandomizeParameter RandomizeRoundTripTimeMSec = new RandomizeParameter(RandomizeRoundTripTimeMSecKey, 1, 1500);
        /// <summary>
        /// 0 and 100 each appear twice among the eleven entries. Randomize turns a result of 0 into
        /// null, so two of the entries give no loss value.
        /// </summary>
        private static readonly RandomizeParameter RandomizePacketLossPctMSec = new RandomizeParameter(RandomizePacketLossPctMSecKey, 0, 0, 20, 33, 40, 50, 60, 67, 80, 100, 100);

        /// <summary>
        /// Passed to every UniqueIntMeasurement and UniqueLongMeasurement that this class creates.
        /// </summary>
        private const int DefaultUniqueCounterCapacity = 11;

        /// <summary>
        /// IsDimensionHandled answers from this set. It holds six of the eleven keys in
        /// RegisteredDimensions and leaves out AddrIP, both endpoint keys, ErrorCode and ErrorType.
        /// </summary>
        private static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys = new HashSet<AvailableLightCustomReportNonDateKey>
        {
            AvailableLightCustomReportNonDateKey.HeaderErrorCode,
            AvailableLightCustomReportNonDateKey.HostName,
            AvailableLightCustomReportNonDateKey.Port,
            AvailableLightCustomReportNonDateKey.TraceRouteHopPath,
            AvailableLightCustomReportNonDateKey.TraceRouteHopPathASN,
            AvailableLightCustomReportNonDateKey.TraceRouteErrorCode
        };

        /// <summary>
        /// Clear and Assign write this field directly, so only the ErrorCode setter and Read apply
        /// the Enum.IsDefined check.
        /// </summary>
        private AvailableTraceRouteErrorCode _errorCode;
        /// <summary>
        /// Version 1 records take these counts from the stream, from Assign or from Randomize. For
        /// later versions, null means the getter has not yet counted them from the hops.
        /// </summary>
        private byte? _countASNs;
        private byte? _countCountries;
        private byte? _countCities;
        /// <summary>
        /// Stored as a byte. Assign caps it at 128, and for versions above 1 Read and Randomize set
        /// it from the list count.
        /// </summary>
        private byte _countHops;
        /// <summary>
        /// Used only under version 1. It holds the last kept hop's loss and its average round-trip
        /// time, copied in by Assign, Read or Randomize.
        /// </summary>
        private float? _packetLossPct;
        private int? _roundTripTimeMSec;
        private IPAddressStruct? _address;
        private string _host;
        /// <summary>
        /// A zero value means no hash is present. In that case Write stores the host text, and
        /// Equals compares the text instead of the hash.
        /// </summary>
        private ulong _hostDJB2;
        /// <summary>
        /// GetDimensionKey reads the error code dimension from this record when it is set.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;
        /// <summary>
        /// The list starts with room for five hops. Under version 1 it is kept empty.
        /// </summary>
        private List<SyntheticNodeTraceRouteRawHopData> _listHops = new List<SyntheticNodeTraceRouteRawHopData>(5);
        /// <summary>
        /// Null means CountHopAddresses must count again. Read, Randomize and Clear set it back to
        /// null.
        /// </summary>
        private short? _countHopAddresses;

        // Properties

        [DataMember]
        public IPAddressStruct? Address
        {
            get => _address;
            set => _address = value;
        }

        public IPAddressStruct? AddressStruct => _address;

        [DataMember]
        public byte[] AddressBytes
        {
            // Returns null when Address is null. Otherwise it returns the address bytes, which
            // serialization writes next to Address.
            get => Address?.GetAddressBytes();
            set
            {
                // Do not set.
                // For supporting serialization.
            }
        }

        public byte CountASNs
        {
            get
            {
                // For versions above 1, the first read walks the kept hops and counts each
                // distinct positive ASN once. It caps the result at 255 and caches it. For
                // example, hop ASNs 100, 100, none and 200 give 2. If no hop has a positive ASN,
                // the counter is never created and the result is 0.
                if (Version > 1 && !_countASNs.HasValue)
                {
                    UniqueIntMeasurement uniqueCounter = null;
                    for (int index = 0; index < _countHops; index++)
                    {
                        int? id = _listHops[index].AsnValue;
                        if (id.HasValue && 0 < id)
                            AggregateUniqueIntMeasurement(id.Value, ref uniqueCounter);
                    }
                    // The cap keeps the count within a byte, so 300 distinct ASNs are stored as
                    // 255 rather than wrapping around.
                    _countASNs = (byte)(uniqueCounter != null ? Math.Min(255, uniqueCounter.Counter) : 0);
                }

                // Under version 1 this is the value stored by Read, Assign or Randomize. No
                // counting happens.
                return _countASNs.Value;
            }
        }

        public byte CountCities
        {
            get
            {
                // Counts in the same way as CountASNs but uses each kept hop's CityId. Only ids
                // above zero are counted. For example, city ids 7, 0, 7 and 9 give 2.
                if (Version > 1 && !_countCities.HasValue)
                {
                    UniqueIntMeasurement uniqueCounter = null;
                    for (int index = 0; index < _countHops; index++)
                    {
                        int? id = _listHops[index].CityId;
                        if (id.HasValue && 0 < id)
                            AggregateUniqueIntMeasurement(id.Value, ref uniqueCounter);
                    }
                    _countCities = (byte)(uniqueCounter != null ? Math.Min(255, uniqueCounter.Counter) : 0);
                }

                return _countCities.Value;
            }
        }

        public byte CountCountries
        {
            get
            {
                // CountryId is a byte, so only zero is skipped here. The remaining distinct ids
                // are counted, capped at 255 and cached.
                if (Version > 1 && !_countCountries.HasValue)
                {
                    UniqueIntMeasurement uniqueCounter = null;
                    for (int index = 0; index < _countHops; index++)
                    {
                        byte id = _listHops[index].CountryId;
                        if (id > 0)
                            AggregateUniqueIntMeasurement(id, ref uniqueCounter);
                    }
                    _countCountries = (byte)(uniqueCounter != null ? Math.Min(255, uniqueCounter.Counter) : 0);
                }

                return _countCountries.Value;
            }
        }

        public byte CountHops => _countHops;
        
        public short CountHopAddresses
        {
            get
            {
                // Unlike the geographic counts, this check does not depend on Version and walks
                // the whole hop list rather than only the kept hops. Each non-null address is
                // reduced to a 64-bit hash, and distinct hashes are counted. For example, hop
                // addresses A, A, B and none give 2. Under version 1 the list is empty, so the
                // result is 0.
                if (!_countHopAddresses.HasValue)
                {
                    UniqueLongMeasurement uniqueCounter = null;
                    for (int index = 0; index < _listHops.Count; index++)
                    {
                        IPAddressStruct? ip = _listHops[index].AddressStruct;
                        if (ip != null)
                        {
                            if (uniqueCounter == null)
                                uniqueCounter = new UniqueLongMeasurement(DefaultUniqueCounterCapacity);
                            uniqueCounter.Aggregate(ip.Value.GetIPAddressAsHash64());
                        }
                    }
                    // 32767 is the largest short. The cap keeps larger distinct counts from
                    // overflowing the cast.
                    _countHopAddresses = uniqueCounter != null ? (short)Math.Min(32767, uniqueCounter.Counter) : (short)0;

                }
                return _countHopAddresses.GetValueOrDefault();
            }
        }

        [DataMember]
        public AvailableTraceRouteErrorCode ErrorCode
        {
            get => _errorCode;
            set
            {
                // Values with no matching enum member become Unknown. Read assigns through this
                // setter, so a byte from the stream that matches no member is stored as Unknown.
                if (Enum.IsDefined(typeof(AvailableTraceRouteErrorCode), value))
                    _errorCode = value;
                else
                    _errorCode = AvailableTraceRouteErrorCode.Unknown;
            }
        }

        [DataMember]
        public AvailableSyntheticErrorType ErrorType
        {
            get
            {
                // The classification checks run in a fixed order: DNS, then timeout, then system
                // limit, then page content. Any other error code becomes MediaSpecific, and
                // NoError skips the checks entirely. If a code passed more than one check, the
                // earlier category wins.
                AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.NoError;
                if (AvailableTraceRouteErrorCode.NoError != _errorCode)
                {
                    int value = (int)_errorCode;
                    if (TraceRouteData.IsErrorDns(value))
                        errorType = AvailableSyntheticErrorType.Dns;
                    else if (TraceRouteData.IsErrorTimeout(value))
                        errorType = AvailableSyntheticErrorType.Timeout;
                    else if (TraceRouteData.IsErrorObjectContentSystem(value))
                        errorType = AvailableSyntheticErrorType.SystemLimit;
                    else if (TraceRouteData.IsErrorPageContent(value))
                        errorType = AvailableSyntheticErrorType.Content;
                    else
                        errorType = AvailableSyntheticErrorType.MediaSpecific;
                }
                return errorType;
            }
            set
            {
                // do not set
            }
        }

        /// <summary>
        /// Any code other than NoError counts as an error, including Unknown.
        /// </summary>
        public bool HasError => AvailableTraceRouteErrorCode.NoError != _errorCode;

        /// <summary>
        /// True only for a non-zero hash. Zero means no hash.
        /// </summary>
        public bool HasHostHash => 0 < _hostDJB2;

        [DataMember]
        public string Host
        {
            get => _host;
            set
            {
                // The text is set under the URI length limit, and null is allowed.
                ConfigParameter.SetMember(ref _host,
                                          value,
                                          OtherConstants.TEXT_PROP_MAX_LENGTH_URI,
                                          RandomizeHostKey,
                                          ConfigParameter.SetMemberOptions.NullAllowed);
                // Recomputed on every assignment through this setter, so the hash follows the text
                // set here. HostDBJ2 and ClearHostHash change the hash without touching the text.
                _hostDJB2 = HashUtility.DJB2_64(_host);
            }
        }

        public string HostAddress
        {
            get
            {
                // With host "alpha" and an address whose text differs, the result is "alpha ["
                // plus the address text plus "]". If the address text equals the host, only the
                // host is returned. With no host, the address text is returned alone. With
                // neither, the result is null rather than an empty string.
                StringBuilder sb = new StringBuilder();
                if (_host != null)
                {
                    if (_address.HasValue && !_address.ToString().Equals(_host))
                    {
                        sb.Append($"{_host} [{_address}]");
                    }
                    else
                    {
                        sb.Append(_host);
                    }
                }
                else if (_address != null)
                {
                    sb.Append(_address.ToString());
                }
                return 0 < sb.Length ? sb.ToString() : null;
            }

        }

        /// <summary>
        /// Each of these flags goes through ErrorType, so every read repeats the classification of
        /// the current error code.
        /// </summary>
        public bool IsErrorTypeContent => AvailableSyntheticErrorType.Content == ErrorType;

        public bool IsErrorTypeDns => AvailableSyntheticErrorType.Dns == ErrorType;

        public bool IsErrorTypeSystemLimit => AvailableSyntheticErrorType.SystemLimit == ErrorType;

        public bool IsErrorTypeTimeout => AvailableSyntheticErrorType.Timeout == ErrorType;

        [DataMember]
        public ulong HostDBJ2
        {
            // Exposes the raw hash for serialization. Setting it leaves _host unchanged, so the
            // hash and the text can disagree.
            get => _hostDJB2;
            set => _hostDJB2 = value;
        }

        public string HostName => _host;

        /// <summary>
        /// Turns a zero hash into null, so callers can tell a missing hash from a real value.
        /// </summary>
        public ulong? HostNameHashDJB2 => 0 < _hostDJB2 ? _hostDJB2 : null;

        [DataMember]
        public List<SyntheticNodeTraceRouteRawHopData> ListHops
        {
            get => _listHops;
            set
            {
                // do not set.
                // For supporting serialization
            }
        }

        /// <summary>
        /// Taken from the last kept hop, which the trace treats as the target. With no hops, and
        /// for version 1, which has no hops, the value is null.
        /// </summary>
        [DataMember]
        public double? Jitter
        {
            get
            {
                if (Version > 1 && 0 < _countHops)
                    return _listHops[_countHops - 1].Jitter;
                return null;
            }
            set
            {
                // do not set
            }
        }

        [DataMember]
        public double? PacketLossPct
        {
            get
            {
                // For versions above 1, the value is the last kept hop's nullable loss, or null
                // when there are no hops. Under version 1 it is the stored float widened to
                // double.
                if (Version > 1)
                {
                    if (0 < _countHops)
                        return _listHops[_countHops - 1].PacketLossPctNullable;
                    return null;
                }
                return _packetLossPct;
            }
            set
            {
                // do not set
            }
        }

        public int? PingPacketsSent
        {
            get
            {
                // The count of packets the last kept hop reports as sent. It is null under version
                // 1 and when there are no kept hops.
                if (Version > 1 && 0 < _countHops)
                    return _listHops[_countHops - 1].PacketsSent;
                return null;
            }
        }

        public int? PingPacketsSuccess
        {
            get
            {
                // The last kept hop's count of successful packets. It is null in the same cases as
                // PingPacketsSent.
                if (Version > 1 && 0 < _countHops)
                    return _listHops[_countHops - 1].PacketsSentSuccess;
                return null;
            }
        }

        [DataMember]
        public double? RoundTripTimeMSec
        {
            get
            {
                // For versions above 1, the value is the last kept hop's average round-trip time.
                // Under version 1 it is the stored whole-millisecond value.
                if (Version > 1)
                {
                    if (0 < _countHops)
                        return _listHops[_countHops - 1].RoundTripTimeMSecAvg;
                    return null;
                }
                return _roundTripTimeMSec;
            }
            set
            {
                // do not set
            }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        // IInvalidInput interface

        public bool HasInvalidInput { get; set; }

        /// <summary>
        /// Clear resets HasInvalidInput but leaves this label as it is.
        /// </summary>
        public string InvalidDataLabel { get; set; }

        // IReportDimensionData interface

        public string LabelPrefix => "web-TraceRoute";


        // IReportDimensionRegistered Members

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions

        {
            get
            {
                // A new list is built on every read. The same eleven keys are returned whatever
                // the Version.
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>();
                list.Add(AvailableLightCustomReportNonDateKey.AddrIP);
                list.Add(AvailableLightCustomReportNonDateKey.AddrIPEndpoints);
                list.Add(AvailableLightCustomReportNonDateKey.AddrIPEndpointsASN);
                list.Add(AvailableLightCustomReportNonDateKey.ErrorCode);
                list.Add(AvailableLightCustomReportNonDateKey.ErrorType);
                list.Add(AvailableLightCustomReportNonDateKey.HeaderErrorCode);
                list.Add(AvailableLightCustomReportNonDateKey.HostName);
                list.Add(AvailableLightCustomReportNonDateKey.Port);
                list.Add(AvailableLightCustomReportNonDateKey.TraceRouteHopPath);
                list.Add(AvailableLightCustomReportNonDateKey.TraceRouteHopPathASN);
                list.Add(AvailableLightCustomReportNonDateKey.TraceRouteErrorCode);
                return list;
            }
        }

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // The first seven metrics are listed for every version. The fourteen added below
                // need hop data or packet counts, which only later versions keep.
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();

                list.Add(AvailablePartitionTestReportMetricType.SuccessRate);
                list.Add(AvailablePartitionTestReportMetricType.ErrorRate);
                list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCount);
                list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountWithTest);
                list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountWithError);
                list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountErrorRate);
                list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountRoundTripTime);

                if (Version > 1)
                {
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountRoundTripTimeJitter);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountSystemLimit);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountContent);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountDns);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountTimeoutError);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountPacketLoss);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountMaxPacketLoss);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountSentPackets);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountReceivedPackets);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctASN);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctCity);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctCountry);
                    list.Add(AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctIPASN);
                    list.Add(AvailablePartitionTestReportMetricType.NetworkScore);
                }
                return list;
            }
        }

        /// <summary>
        /// True when there are no kept hops. Under version 1 this follows the stored count, not the
        /// empty list.
        /// </summary>
        public bool IsEmpty => _countHops == 0;

        // Others

        public GlimpseDetailsRecord DetailsRecord
        {
            get => _detailsRecord;
            set => _detailsRecord = value;
        }

        /// <summary>
        /// Set by the TraceRouteData constructor. The copy constructor leaves it unset.
        /// </summary>
        public GlimpseTraceRouteRecord Parent { get; internal set; }

        /// <summary>
        /// Passes the whole hop list, which is always empty under version 1. The ASN variant below
        /// does the same but keys each hop by ASN instead of address.
        /// </summary>
        public string TraceRoutePath => SyntheticNodeTraceRouteRawData.GetTraceRoutePath(AvailableLightCustomReportNonDateKey.TraceRouteHopAddress, _listHops);

        public string TraceRoutePathASN => SyntheticNodeTraceRouteRawData.GetTraceRoutePath(AvailableLightCustomReportNonDateKey.TraceRouteHopASN, _listHops);

        // Constructors/destructors

        public GlimpseTraceRouteSummaryRecord()
            : base()
        {
        }

        /// <summary>
        /// Copies every value field and cached count from the source. The details record and Parent
        /// are not copied.
        /// </summary>
        public GlimpseTraceRouteSummaryRecord(GlimpseTraceRouteSummaryRecord copyFrom, bool cloneLight = true)
            : base(copyFrom)
        {
            _address = copyFrom._address;
            _countASNs = copyFrom._countASNs;
            _countCountries = copyFrom._countCountries;
            _countCities = copyFrom._countCities;
            _countHops = copyFrom._countHops;
            _countHopAddresses = copyFrom._countHopAddresses;
            _errorCode = copyFrom._errorCode;
            _host = copyFrom._host;
            _hostDJB2 = copyFrom._hostDJB2;
            _packetLossPct = copyFrom._packetLossPct;
            _roundTripTimeMSec = copyFrom._roundTripTimeMSec;
            // With cloneLight, the new record gets its own list filled with the source's elements.
            // Otherwise the list's Clone extension produces _listHops.
            if (cloneLight)
                _listHops.AddRange(copyFrom._listHops);
            else
                copyFrom._listHops.Clone(out _listHops);
        }

        public GlimpseTraceRouteSummaryRecord(TraceRouteData traceRouteData, GlimpseDetailsRecord detailsRecord, bool preventTruncatedUrls, GlimpseTraceRouteRecord parent)
        {
            // Parent is set before Assign runs. Assign chooses its layout from Version as it
            // stands after base construction.
            Parent = parent;
            Assign(traceRouteData, preventTruncatedUrls);
            _detailsRecord = detailsRecord;
        }

        // Public methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, passing this class's current version and its version
            // key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        // Private methods

        private static void AggregateUniqueIntMeasurement(int id, ref UniqueIntMeasurement uniqueCounter)
        {
            // The counter is created only when the first qualifying id arrives. Callers therefore
            // treat a null counter as a count of 0.
            if (uniqueCounter == null)
                uniqueCounter = new UniqueIntMeasurement(DefaultUniqueCounterCapacity);
            uniqueCounter.Aggregate(id);
        }

        // Override base class methods

        public override void Write(BinaryWriter writer)
        {
            // Base fields are written first, then this record's fields in the order Read expects.
            // Reordering any write here breaks Read for existing streams.
            base.Write(writer);
            if (Version > 1)
            {
                writer.Write(_hostDJB2);
                // The host text is written only when there is no hash. Read follows the same rule,
                // so the two must check the same condition.
                if (_hostDJB2 == 0)
                    writer.WriteVarString1(_host);
                // Version 2 writes the address as nullable. Version 1 below writes the default
                // value when the address is missing.
                writer.WriteNullableIPAddress(_address);
                writer.Write((byte)_errorCode);
                // Writes the whole hop list. No separate hop count is stored, because Read takes
                // the count from the list length.
                writer.WriteCollection1(_listHops);
            }
            else
            {
                // The version 1 field order is: host, address, error byte, round-trip time, loss,
                // hop count, then the ASN, city and country counts.
                writer.WriteVarString1(_host);
                writer.WriteIPAddress(_address.GetValueOrDefault());
                writer.Write((byte)_errorCode);
                writer.WriteNullable(_roundTripTimeMSec);
                writer.WriteNullable(_packetLossPct);
                writer.Write(_countHops);
                // A null cached count is written as 0.
                writer.Write(_countASNs.GetValueOrDefault());
                writer.Write(_countCities.GetValueOrDefault());
                writer.Write(_countCountries.GetValueOrDefault());
            }
            // Paired with ReadEndOfRecord, which comes last in Read.
            writer.WriteEndOfRecord();
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            if (Version > 1)
            {
                // When the hash is non-zero, no host text follows in the stream and _host keeps
                // whatever value it held before.
                _hostDJB2 = reader.ReadUInt64();
                if (_hostDJB2 == 0)
                    reader.ReadVarString1(ref _host);
                reader.ReadNullableIPAddress(ref _address);
                // Passes through the ErrorCode setter, so an undefined byte becomes Unknown.
                ErrorCode = (AvailableTraceRouteErrorCode)reader.ReadByte();
                reader.ReadCollection1(_listHops);
                // Every hop read from the stream counts as kept.
                _countHops = (byte)_listHops.Count;
            }
            else
            {
                // Version 1 streams carry no hash and no hops, so both are cleared before the
                // version 1 fields are read.
                _hostDJB2 = 0;
                _listHops.Clear();
                reader.ReadVarString1(ref _host);
                IPAddressStruct ip = default;
                reader.ReadIPAddress(ref ip);
                _address = ip;
                ErrorCode = (AvailableTraceRouteErrorCode)reader.ReadByte();
                reader.ReadNullable(out _roundTripTimeMSec);
                reader.ReadNullable(out _packetLossPct);
                _countHops = reader.ReadByte();
                _countASNs = reader.ReadByte();
                _countCities = reader.ReadByte();
                _countCountries = reader.ReadByte();
            }
            // Cleared so that CountHopAddresses counts again from the data just loaded.
            _countHopAddresses = null;
            reader.ReadEndOfRecord();
        }

        // IRandomize methods

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first, and Version is drawn before anything else because the branches
            // below depend on it.
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            IPAddressStruct.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
            // The Host setter recomputes the hash. Under version 1 the hash is set back to 0
            // below, so Write stores the text.
            Host = RandomizeUtility.RandomString(parameters, RandomizeHost);
            ErrorCode = (AvailableTraceRouteErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            if (Version > 1)
            {
                // Builds a random list of the drawn length, and _countHops is then set from the
                // list, so the two agree.
                RandomizeUtility.RandomizeList(ref _listHops, RandomizeUtility.RandomByte(parameters, RandomizeCountHops), true);
                _countHops = (byte)_listHops.Count;
            }
            else
            {
                _hostDJB2 = 0;
                _listHops.Clear();
                // A draw of 0 or less becomes null, meaning no value.
                _packetLossPct = RandomizeUtility.RandomInt(parameters, RandomizePacketLossPctMSec);
                if (0 >= _packetLossPct)
                    _packetLossPct = null;
                _roundTripTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSec);
                if (0 >= _roundTripTimeMSec)
                    _roundTripTimeMSec = null;
                // Version 1 keeps a hop count without any hop list.
                _countHops = RandomizeUtility.RandomByte(parameters, RandomizeCountHops);
                _countASNs = RandomizeUtility.RandomByte(parameters, RandomizeCountASNs);
                _countCities = RandomizeUtility.RandomByte(parameters, RandomizeCountCities);
                _countCountries = RandomizeUtility.RandomByte(parameters, RandomizeCountCountries);
            }
            _countHopAddresses = null;
        }

        private void Clear()
        {
            // Resets the summary fields and empties the hop list. The three geographic count
            // caches become 0 and the hop-address cache becomes null. _hostDJB2, _detailsRecord
            // and Parent are left as they are.
            HasInvalidInput = false;
            _address = null;
            _countHops = 0;
            _countASNs = 0;
            _countCities = 0;
            _countCountries = 0;
            _countHopAddresses = null;
            _errorCode = 0;
            _host = null;
            _packetLossPct = null;
            _roundTripTimeMSec = null;
            _listHops.Clear();
        }

        // IEquatable<GlimpseTraceRouteSummaryRecord> interface

        public bool Equals(GlimpseTraceRouteSummaryRecord other)
        {
            // Compares base state, the host hash, and the host text only when the hash is zero.
            // Addresses are compared by their text. It then compares the error code, the hop count
            // and the hops in order. The stored round-trip time, loss and geographic counts are
            // compared only under version 1.
            byte version = Version;
            return base.Equals(other) &&
                   _hostDJB2.Equals(other._hostDJB2) && (0 < _hostDJB2 || string.Equals(_host, other._host)) &&
                   string.Equals(_address?.ToString(), other._address?.ToString()) &&
                   _errorCode.Equals(other._errorCode) &&
                   _countHops.Equals(other._countHops) &&
                   _listHops.SequenceEqual(other._listHops) &&
                   (version > 1 || (_roundTripTimeMSec.Equals(other._roundTripTimeMSec) && _packetLossPct.Equals(other._packetLossPct) &&
                                   CountASNs.Equals(other.CountASNs) && CountCities.Equals(other.CountCities) && CountCountries.Equals(other.CountCountries)));
        }

        // IMonitorable methods

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Returns a header row. Versions above 1 have a single Hops column, because each
            // content row nests its own hop table there.
            HtmlWriter hw = new HtmlWriter();
            hw.Table()
              .Tr()
              .Th("Address")
              .Th("Error-Code");
            if (Version > 1)
            {
                hw.Th("Hops");
            }
            else
            {
                hw.Th("Round-Trip<br/>Time (msec)")
                  .Th("Ping<br/>Packet-Loss (%)")
                  .Th("Count<br/>Hops")
                  .Th("Count<br/>ASNs")
                  .Th("Count<br/>Cities")
                  .Th("Count<br/>Countries");
            }
            hw.TrEnd();
            return hw.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // Each row starts with the host and address text, or NA when both are missing,
            // followed by the error code.
            HtmlWriter hw = new HtmlWriter();
            hw.Tr()
              .Td(HostAddress ?? "NA")
              .Td(_errorCode);

            if (Version > 1)
            {
                if (0 < _countHops)
                {
                    // The nested table's column headers come from the first hop.
                    SyntheticNodeTraceRouteRawHopData hopData = _listHops[0];
                    hw.Table()
                      .Tr()
                      .Th("#")
                      .Append(hopData.GetMonitorHeaderAdditional(format))
                      .TrEnd();
                    // Hops are numbered from 1 in the first column.
                    for (byte count = 0; count < _countHops; count++)
                    {
                        hw.Tr()
                          .Td(count + 1)
                          .Append(_listHops[count].GetMonitorContentAdditional(format))
                          .TrEnd();
                    }
                }
                else
                {
                    // With no kept hops, the nested table holds only a space.
                    hw.Space();
                }
                hw.TableEnd();
            }
            else
            {
                // A null round-trip time is passed as 0. Loss is rounded to one decimal, or shown
                // as a non-breaking space when missing.
                hw.Td(BaseWaterfallMetric.GetTimingString(_roundTripTimeMSec.GetValueOrDefault(), false, false), "right")
                  .Td(_packetLossPct.HasValue ? Math.Round(_packetLossPct.Value, 1).ToString() : "&nbsp;", "right")
                  .Td(_countHops, "right")
                  .Td(_countASNs, "right")
                  .Td(_countCities, "right")
                  .Td(_countCountries, "right");
            }
            hw.TrEnd();

            return hw.ToString();
        }

        // ICloneable methods

        public object Clone()
        {
            // Uses the light copy, so the new record's list receives the source's elements as they
            // are.
            return new GlimpseTraceRouteSummaryRecord(this);
        }

        // IReportAggregationData methods

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // A graph measurement takes the whole record, whatever the metric type, and always
            // counts as aggregated.
            if (measurement is TraceRouteGraphData traceRouteGraphData)
            {
                traceRouteGraphData.Aggregate(this, helperData);
                return true;
            }

            // Stays false for metric types with no case below, and when a branch has nothing to
            // add.
            bool isAggregated = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SuccessRate:
                    // Each record adds 1 out of 1 when it has no error and 0 out of 1 when it
                    // does. The error rate below inverts this.
                    isAggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ErrorRate:
                    isAggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, !HasError ? 0 : 1, 1, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCount:
                    isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _countHops, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountRoundTripTimeJitter:
                    isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, Jitter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountWithTest:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountWithError:
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountErrorRate:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountSystemLimit:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeSystemLimit, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountContent:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeContent, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDns:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeDns, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountTimeoutError:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeTimeout, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountPacketLoss:
                    // For versions above 1 with a percentage or ratio measurement, the last kept
                    // hop contributes failed packets out of sent packets. For example, 2 failed of
                    // 10 sent adds 2 out of 10. If there are no kept hops, nothing is added.
                    if (Version > 1 &&
                        (measurement is PercentageMeasurement ||
                         measurement is RatioSampledMeasurement))
                    {
                        if (0 < _countHops)
                        {
                            SyntheticNodeTraceRouteRawHopData hopData = _listHops[_countHops - 1];
                            isAggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, hopData.PacketsSentFailure, hopData.PacketsSent, helperData);
                        }
                    }
                    else
                    {
                        // Other measurement kinds, and version 1, receive the loss percentage
                        // itself.
                        isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, PacketLossPct, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountMaxPacketLoss:
                    isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, PacketLossPct, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountSentPackets:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, PingPacketsSent, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountReceivedPackets:
                    isAggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, PingPacketsSuccess, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountRoundTripTime:
                    if (Version > 1)
                    {
                        if (0 < _countHops)
                        {
                            // Under later versions, each individual round-trip sample of the last
                            // kept hop is aggregated, not only the average.
                            List<int?> listRtts = _listHops[_countHops - 1].ListRoundTripTimes;
                            if (listRtts != null)
                            {
                                foreach (int? rtt in listRtts)
                                {
                                    // A missing sample is counted as long.MaxValue only for
                                    // Apdex-based fields. isAggregated reflects the result for the
                                    // last sample handled.
                                    if (rtt != null)
                                        isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, rtt.Value, helperData);
                                    else if (helperData.IsApdexBasedField)
                                        isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, long.MaxValue, helperData);
                                }
                            }
                        }
                    }
                    else
                    {
                        isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _roundTripTimeMSec, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctASN:
                    if (Version > 1)
                    {
                        // Feeds each positive ASN of the kept hops to the measurement. The result
                        // is true if any one of them was accepted.
                        for (int index = 0; index < _countHops; index++)
                        {
                            int? asn = _listHops[index].AsnValue;
                            if (asn != null && 0 < asn &&
                                GlimpseDetailsRecord.AggregateMeasurement(measurement, asn.Value, helperData))
                            {
                                isAggregated = true;
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctCity:
                    if (Version > 1)
                    {
                        for (int index = 0; index < _countHops; index++)
                        {
                            int? cityId = _listHops[index].CityId;
                            if (cityId != null && 0 < cityId &&
                                GlimpseDetailsRecord.AggregateMeasurement(measurement, cityId.Value, helperData))
                            {
                                isAggregated = true;
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctCountry:
                    if (Version > 1)
                    {
                        // Feeds each non-zero country id of the kept hops, in the same way as the
                        // ASN and city cases.
                        for (int index = 0; index < _countHops; index++)
                        {
                            byte cityId = _listHops[index].CountryId;
                            if (cityId > 0 &&
                                GlimpseDetailsRecord.AggregateMeasurement(measurement, cityId, helperData))
                            {
                                isAggregated = true;
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctIPASN:
                    if (Version > 1)
                    {
                        // Each kept hop with an address contributes its 64-bit address hash.
                        for (int index = 0; index < _countHops; index++)
                        {
                            IPAddressStruct? ip = _listHops[index].AddressStruct;
                            if (ip != null &&
                                GlimpseDetailsRecord.AggregateMeasurement(measurement, ip.Value.GetIPAddressAsHash64(), helperData))
                            {
                                isAggregated = true;
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.NetworkScore:
                    // Computed from PacketLossPct and RoundTripTimeMSec, so it follows the version
                    // rules of those two properties.
                    double? val = EndpointScoreUtilities.GenerateNetworkScore(PacketLossPct, RoundTripTimeMSec);
                    isAggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, val, helperData);
                    break;
            }
            return isAggregated;
        }

        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Returns one value per record for the metric. Metric types with no case here, and the
            // distinct counts under version 1, give null.
            double? val = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SuccessRate:
                    val = HasError ? 0 : 1;
                    break;
                case AvailablePartitionTestReportMetricType.ErrorRate:
                    val = HasError ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCount:
                    val = _countHops;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountRoundTripTimeJitter:
                    val = Jitter;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountWithTest:
                    val = 1;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountWithError:
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountErrorRate:
                    val = HasError ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountSystemLimit:
                    val = IsErrorTypeSystemLimit ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountContent:
                    val = IsErrorTypeContent ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDns:
                    val = IsErrorTypeDns ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountTimeoutError:
                    val = IsErrorTypeTimeout ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountPacketLoss:
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountMaxPacketLoss:
                    val = PacketLossPct;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountSentPackets:
                    val = PingPacketsSent;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountReceivedPackets:
                    val = PingPacketsSuccess;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountRoundTripTime:
                    val = RoundTripTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctASN:
                    // The distinct counts come from the cached properties. For the address count,
                    // this means the whole hop list is counted.
                    if (Version > 1)
                        val = CountASNs;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctCity:
                    if (Version > 1)
                        val = CountCities;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctCountry:
                    if (Version > 1)
                        val = CountCountries;
                    break;
                case AvailablePartitionTestReportMetricType.TraceRouteHopCountDistinctIPASN:
                    if (Version > 1)
                        val = CountHopAddresses;
                    break;
                case AvailablePartitionTestReportMetricType.NetworkScore:
                    val = EndpointScoreUtilities.GenerateNetworkScore(PacketLossPct, RoundTripTimeMSec);
                    break;
            }
            return val;
        }

        // IReportDimensionData methods

        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // Endpoint, host name, port and trace-route error keys are built by the caller's
            // delegate. The remaining keys are built here from this record's own fields.
            object key = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.AddrIPEndpoints:
                case AvailableLightCustomReportNonDateKey.AddrIPEndpointsASN:
                    key = delGenerateObject(this, filter);
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    // The details record's error code dimension takes precedence. The record's own
                    // error code is used only when no details record is attached.
                    if (_detailsRecord != null)
                        key = _detailsRecord.ErrorCodeDimension;
                    else
                        key = (int)_errorCode;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    key = (byte)ErrorType;
                    break;
                case AvailableLightCustomReportNonDateKey.AddrIP:
                case AvailableLightCustomReportNonDateKey.HeaderErrorCode:
                    // Both AddrIP and HeaderErrorCode use the target address as the key, which is
                    // null when the address is missing.
                    key = _address;
                    break;
                case AvailableLightCustomReportNonDateKey.HostName:
                case AvailableLightCustomReportNonDateKey.Port:
                case AvailableLightCustomReportNonDateKey.TraceRouteErrorCode:
                    key = delGenerateObject(this, filter);
                    break;
                case AvailableLightCustomReportNonDateKey.TraceRouteHopPath:
                    key = TraceRoutePath;
                    break;
                case AvailableLightCustomReportNonDateKey.TraceRouteHopPathASN:
                    key = TraceRoutePathASN;
                    break;
            }
            return key;
        }

        /// <summary>
        /// Uses the fixed six-key set, not RegisteredDimensions.
        /// </summary>
        public bool IsDimensionHandled(AvailableLightCustomReportNonDateKey dimensionType) => SetDimensionKeys.Contains(dimensionType);

        public void Assign(TraceRouteData traceRoute, bool preventTruncatedUrls)
        {
            var hopDataList = traceRoute?.ListPingReplyData;
            string host = traceRoute?.Host;
            // When truncation is not being prevented, the host name is validated before it is set.
            if (!preventTruncatedUrls)
                host = BaseSyntheticNodeRawData.ValidateHostName(host);
            Host = host;
            _address = IPAddressStruct.FromIPAddress(traceRoute?.Address);
            // Takes the count TraceRouteData reports under
            // CountPingReplyDataExcludingConsecutiveTrailingFailures, capped at 128 so that it
            // fits the byte field.
            _countHops = (byte)Math.Min(128, traceRoute.CountPingReplyDataExcludingConsecutiveTrailingFailures);
            _errorCode = traceRoute.ErrorCode;
            if (Version > 1)
            {
                // Rebuilds the list from the first _countHops replies, so that afterwards the list
                // length equals _countHops.
                _listHops.Clear();
                for (int index = 0; index < _countHops; index++)
                    _listHops.Add(new SyntheticNodeTraceRouteRawHopData(hopDataList[index], preventTruncatedUrls));
            }
            else
            {
                // Version 1 keeps only the last kept reply's loss and average round-trip time.
                // Both are null when no hops are kept.
                PingData hopData = 0 < _countHops ? hopDataList[_countHops - 1] : null;
                if (hopData != null)
                {
                    _packetLossPct = (float?)hopData.PacketLossPctNullable;
                    _roundTripTimeMSec = hopData.RoundTripTimeMSecAvg;
                }
                else
                {
                    _packetLossPct = null;
                    _roundTripTimeMSec = null;
                }
                // Counts each distinct non-null ASN, city id and country id across the kept
                // replies, skipping null replies.
                UniqueIntMeasurement uniqueMeasurementASNs = null, uniqueMeasurementCities = null, uniqueMeasurementCountries = null;
                int? id;
                for (byte hopIndex = 0; hopIndex < _countHops; hopIndex++)
                {
                    hopData = hopDataList[hopIndex];
                    if (hopData != null)
                    {
                        id = hopData.AsnValue;
                        if (id != null)
                            AggregateUniqueIntMeasurement(id.Value, ref uniqueMeasurementASNs);
                        id = hopData.CityId;
                        if (id != null)
                            AggregateUniqueIntMeasurement(id.Value, ref uniqueMeasurementCities);
                        id = hopData.CountryId;
                        if (id != null)
                            AggregateUniqueIntMeasurement(id.Value, ref uniqueMeasurementCountries);
                    }
                }
                // A missing counter means no ids were found, which gives 0.
                _countASNs = (byte)(uniqueMeasurementASNs != null ? uniqueMeasurementASNs.Counter : 0);
                _countCities = (byte)(uniqueMeasurementCities != null ? uniqueMeasurementCities.Counter : 0);
                _countCountries = (byte)(uniqueMeasurementCountries != null ? uniqueMeasurementCountries.Counter : 0);
            }
        }

        public void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId, int? divisionId)
        {
            // Passed by reference to every lookup, so all hops share this one value within the
            // call.
            int databaseLastUpdate = 0;
            for (int itemsCount = _listHops?.Count ?? 0,  index = 0; index < itemsCount; index++)
            {
                // Walks the whole hop list and overwrites each hop's city, state and country ids
                // with the lookup result for its address. CountCities and CountCountries cache
                // their first result, so they need to be read after this call.
                SyntheticNodeTraceRouteRawHopData hopData = _listHops[index];
                int cityId = 0;
                short stateId = 0;
                byte countryId = 0;
                PingData.AssignGeoIpValues(geoIpLookupOption, hopData.AddressStruct, clientId, divisionId, false, ref cityId, ref stateId, ref countryId, ref databaseLastUpdate);
                hopData.CityId = cityId;
                hopData.StateId = stateId;
                hopData.CountryId = countryId;
            }
        }

        public void ClearHostHash()
        {
            // With the hash at zero, Write stores the host text, Equals compares the text, and
            // HasHostHash becomes false.
            _hostDJB2 = 0;
        }

        public void PrepareForCache()
        {
            // When a hash exists, the host text is dropped. Records are then told apart by hash
            // alone, and Write omits the text anyway.
            if (0 < _hostDJB2)
                _host = null;
            if (Version > 1)
            {
                // Each kept hop is also prepared. Under version 1 the list is empty, so this step
                // is skipped.
                for (int index = 0; index < _countHops; index++)
                    _listHops[index].PrepareForCache();
            }
        }
    }
}
