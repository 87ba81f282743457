/*
 * Holds one trace-route summary in two shapes, picked by the version byte from BaseVersionedData.
 * In versions 0 and 1 the record keeps flat summary fields (round-trip time, packet loss and hop,
 * ASN, city and country counts), filled in by Assign and written as-is. From version 2 it keeps a
 * list of hop entries, and every summary value is derived from that list, mostly from the last
 * counted hop. Assign, Read and Randomize fill the record, Write and Read must agree on the binary
 * layout, and PrepareForCache can drop the host text once a host hash exists. The reporting
 * members (AggregateMeasurement, GetMetricValue, GetDimensionKey) then read these values for
 * metrics and dimensions.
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
    /// Serialized both through DataContract members and through the custom binary Write/Read pair,
    /// which carries a different field set depending on Version.
    /// </summary>
    [DataContract]
    public class GlimpseTraceRouteSummaryRecord
        : BaseVersionedData, ICloneable, IEquatable<GlimpseTraceRouteSummaryRecord>, IInvalidInput, IRandomize,
        IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IAddressHostProperties
    {
        #region Const Values

        /// <summary>
        /// Version 2 is the hop-list format; every Version &gt; 1 branch in this class selects it,
        /// and 0 or 1 select the flat summary format.
        /// </summary>
        public const byte CurrentVersionValue = 0x02;
        public const string ClassName = "GlimpseTraceRouteSummaryRecord";
        /// <summary>
        /// Starting capacity for each unique-value counter created lazily by the count getters,
        /// Assign and CountHopAddresses.
        /// </summary>
        private const int DefaultUniqueCounterCapacity = 11;

        /// <summary>
        /// Short JSON keys, one per exposed summary value; nothing in this class reads them, so
        /// they only matter to code that builds or parses the JSON.
        /// </summary>
        public const string JsonKeyAddress = "a";
        public const string JsonKeyCountHops = "ch";
        public const string JsonKeyCountASNs = "ca";
        public const string JsonKeyCountCities = "cc";
        public const string JsonKeyCountCountries = "cn";
        public const string JsonKeyErrorCode = "ec";
        public const string JsonKeyHost = "h";
        public const string JsonKeyPacketLossPct = "pl";
        public const string JsonKeyRoundTripTime = "rt";

        #endregion

        #region Randomize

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

        /// <summary>
        /// Each randomize default is paired with its key, and Randomize passes both the caller's
        /// parameter dictionary and the matching default to RandomizeUtility.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey,
            "192.168.1.1",
            "203.0.113.56",
            "127.0.0.1");

        private static readonly RandomizeParameter RandomizeCountASNs =
            new RandomizeParameter(RandomizeCountASNsKey, 0L, 10L);

        private static readonly RandomizeParameter RandomizeCountCities =
            new RandomizeParameter(RandomizeCountCitiesKey, 0L, 10L);

        private static readonly RandomizeParameter RandomizeCountCountries = new RandomizeParameter(
            RandomizeCountCountriesKey, 0L, 0L, 1L, 1L, 1L, 2L, 3L);

        private static readonly RandomizeParameter RandomizeCountHops =
            new RandomizeParameter(RandomizeCountHopsKey, 1L, 25L);

        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey,
            0L, 0L,
            0L, 0L,
            0L, 0L,
            0L,
            1L,
            (long) AvailableTraceRouteErrorCode.PingUnPingableHost,
            (long) AvailableTraceRouteErrorCode.PingTimeout);

        private static readonly RandomizeParameter RandomizeHost =
            new EnglishStringRandomizeParameter(RandomizeHostKey, 8, 16);

        private static readonly RandomizeParameter RandomizeRoundTripTimeMSec =
            new RandomizeParameter(RandomizeRoundTripTimeMSecKey, 1L, 1500L);

        private static readonly RandomizeParameter RandomizePacketLossPctMSec = new RandomizeParameter(
            RandomizePacketLossPctMSecKey, 0L, 0L, 20L, 33L, 40L, 50L, 60L, 67L, 80L, 100L, 100L);

        #endregion

        #region Internal Variables

        /// <summary>
        /// Hop entries for version 2 records; for versions 0 and 1 it is cleared on Read and
        /// Randomize and stays empty.
        /// </summary>
        private List<SyntheticNodeTraceRouteRawHopData> _listHops = new List<SyntheticNodeTraceRouteRawHopData>(5);
        /// <summary>
        /// Stored as a byte in the binary format, so Read passes it through the ErrorCode setter to
        /// map undefined values to Unknown.
        /// </summary>
        private AvailableTraceRouteErrorCode _errorCode;
        /// <summary>
        /// Null means not yet computed: for version 2 the getter fills these lazily from the hops,
        /// while versions 0 and 1 set them directly in Assign, Read and Randomize.
        /// </summary>
        private byte? _countASNs;
        private byte? _countCountries;
        private byte? _countCities;
        /// <summary>
        /// Number of hops that count for summaries; version 2 getters index only the first
        /// _countHops entries of _listHops, and the last of those is the summary hop.
        /// </summary>
        private byte _countHops;
        /// <summary>
        /// Flat summary values used only by versions 0 and 1; version 2 getters ignore them and
        /// read the last hop instead.
        /// </summary>
        private float? _packetLossPct;
        private int? _roundTripTimeMSec;
        private IPAddressStruct? _address;
        private string _host;
        /// <summary>
        /// DJB2 64-bit hash of the host; 0 means no hash, which makes Write include the host text
        /// and Equals compare the host strings.
        /// </summary>
        private ulong _hostDJB2 = 0UL;
        private GlimpseDetailsRecord _detailsRecord;
        /// <summary>
        /// Lazily computed distinct hop address count; Read and Randomize reset it to null so it is
        /// recomputed from the current hops.
        /// </summary>
        private short? _countHopAddresses;

        #endregion

        #region Public Marshaling Properties

        [DataMember] // v0, v1, v2
        public IPAddressStruct? Address
        {
            get => _address;
            set => _address = value;
        }

        /// <summary>
        /// Read-only view of the same backing field as Address.
        /// </summary>
        public IPAddressStruct? AddressStruct => _address;


        [DataMember] // v0, v1, v2
        public byte[] AddressBytes
        {
            // Yields null when no address is set; the setter ignores its value, so only Address
            // restores the address.
            get => Address?.GetAddressBytes();
            set
            {
            }
        }

        /// <summary>
        /// For version 2 the count is built once from the first _countHops hops, skipping missing
        /// and non-positive ASNs, then cached in _countASNs. The counter's total is capped at 255
        /// to fit a byte, and a record with no qualifying hops never creates a counter and caches
        /// 0. For versions 0 and 1 the getter returns the stored value.
        /// </summary>
        public byte CountASNs
        {
            get
            {
                if (Version > 1 && !_countASNs.HasValue)
                {
                    UniqueIntMeasurement uniqueMeasurement = null;
                    for (var index = 0; index < _countHops; index++)
                    {
                        var asnValue = _listHops[index].AsnValue;
                        if (asnValue != null && 0 < asnValue.Value)
                        {
                            // Creates the counter on first use, so an all-empty hop list allocates
                            // nothing.
                            AggregateUniqueIntMeasurement(asnValue.Value, ref uniqueMeasurement);
                        }
                    }

                    _countASNs = (byte) (uniqueMeasurement != null ? Math.Min(byte.MaxValue, uniqueMeasurement.Counter) : 0);
                }

                return _countASNs.Value;
            }
        }

        /// <summary>
        /// Same lazy scheme as CountASNs, keyed on each hop's CityId; missing or non-positive city
        /// IDs are skipped and the result is capped at 255.
        /// </summary>
        public byte CountCities
        {
            get
            {
                if (Version > 1 && !_countCities.HasValue)
                {
                    UniqueIntMeasurement uniqueMeasurement = null;
                    for (var index = 0; index < _countHops; index++)
                    {
                        var cityId = _listHops[index].CityId;
                        if (cityId != null && 0 < cityId.Value)
                        {
                            AggregateUniqueIntMeasurement(cityId.Value, ref uniqueMeasurement);
                        }
                    }

                    _countCities = (byte) (uniqueMeasurement != null ? Math.Min(byte.MaxValue, uniqueMeasurement.Counter) : 0);
                }

                return _countCities.Value;
            }
        }

        /// <summary>
        /// Same lazy scheme as CountASNs, keyed on each hop's CountryId; zero country IDs are
        /// skipped and the result is capped at 255.
        /// </summary>
        public byte CountCountries
        {
            get
            {
                if (Version > 1 && !_countCountries.HasValue)
                {
                    UniqueIntMeasurement uniqueMeasurement = null;
                    for (var index = 0; index < _countHops; index++)
                    {
                        var countryId = _listHops[index].CountryId;
                        if (0 < countryId)
                        {
                            AggregateUniqueIntMeasurement(countryId, ref uniqueMeasurement);
                        }
                    }

                    _countCountries =
                        (byte) (uniqueMeasurement != null ? Math.Min(byte.MaxValue, uniqueMeasurement.Counter) : 0);
                }

                return _countCountries.Value;
            }
        }

        public byte CountHops => _countHops;

        /// <summary>
        /// Computed for every version, over every entry in _listHops rather than only the first
        /// _countHops. Each non-null hop address is reduced to its 64-bit hash and fed to a unique
        /// counter, and the total is capped at short.MaxValue. A list with no addresses yields 0.
        /// </summary>
        public short CountHopAddresses
        {
            get
            {
                if (!_countHopAddresses.HasValue)
                {
                    UniqueLongMeasurement uniqueMeasurement = null;
                    for (var index = 0; index < _listHops.Count; index++)
                    {
                        IPAddressStruct? value = _listHops[index].AddressStruct;
                        if (value != null)
                        {
                            if (uniqueMeasurement == null)
                            {
                                uniqueMeasurement = new UniqueLongMeasurement(DefaultUniqueCounterCapacity);
                            }

                            uniqueMeasurement.Aggregate(value.Value.GetIPAddressAsHash64());
                        }
                    }

                    _countHopAddresses =
                        (short) (uniqueMeasurement != null ? Math.Min(short.MaxValue, uniqueMeasurement.Counter) : 0);
                }

                return _countHopAddresses ?? 0;
            }
        }


        [DataMember] // v0, v1, v2
        public AvailableTraceRouteErrorCode ErrorCode
        {
            get => _errorCode;
            // Any value that is not a defined enum member is stored as Unknown; for example a byte
            // read from a stream that matches no member ends up as Unknown.
            set => _errorCode = Enum.IsDefined(typeof(AvailableTraceRouteErrorCode), value) ? value : AvailableTraceRouteErrorCode.Unknown;
        }

        /// <summary>
        /// Derived from the error code on every read, and the setter ignores its value.
        /// </summary>
        [DataMember] // Not Used, but Required for Compatibility with Big Host Data request
        public AvailableSyntheticErrorType ErrorType
        {
            get
            {
                var errorType = AvailableSyntheticErrorType.None;
                // The checks run in order and the first match wins, so a code that several
                // TraceRouteData tests would accept gets the earliest category; any other non-None
                // code becomes ObjectMissing, and None stays None.
                if (_errorCode != AvailableTraceRouteErrorCode.None)
                {
                    var errorCode = (int) _errorCode;
                    if (TraceRouteData.IsErrorDns(errorCode))
                    {
                        errorType = AvailableSyntheticErrorType.Dns;
                    }
                    else if (TraceRouteData.IsErrorTimeout(errorCode))
                    {
                        errorType = AvailableSyntheticErrorType.Timeout;
                    }
                    else if (TraceRouteData.IsErrorObjectContentSystem(errorCode))
                    {
                        errorType = AvailableSyntheticErrorType.ObjectContentSystem;
                    }
                    else if (TraceRouteData.IsErrorPageContent(errorCode))
                    {
                        errorType = AvailableSyntheticErrorType.ObjectContentNetwork;
                    }
                    else
                    {
                        errorType = AvailableSyntheticErrorType.ObjectMissing;
                    }
                }

                return errorType;
            }
            set
            {
            }
        }

        public bool HasError => AvailableTraceRouteErrorCode.None != _errorCode;

        public bool HasHostHash => _hostDJB2 != 0UL;

        [DataMember] // v0, v1, v2
        public string Host
        {
            get => _host;
            // Every assignment through this property recomputes the hash from the stored value, so
            // _hostDJB2 follows the latest host set here; HostDBJ2 can set the hash on its own.
            set
            {
                ConfigParameter.SetMember(ref _host, value, 255, RandomizeHostKey);
                _hostDJB2 = HashUtility.DJB2_64(_host);
            }
        }

        public string HostAddress
        {
            get
            {
                StringBuilder combined = new StringBuilder();
                if (_host != null)
                {
                    // Compares the address's text form so that a host given as a literal IP is not
                    // repeated in brackets.
                    if (_address != null && !_address.ToString().Equals(_host))
                    {
                        combined.Append(string.Format("{0} [{1}]", _host, _address));
                    }
                    else
                    {
                        combined.Append(_host);
                    }
                }
                else if (_address != null)
                {
                    combined.Append(_address);
                }

                return 0 < combined.Length ? combined.ToString() : null;
            }
        }

        #endregion

        #region Classification Helpers

        /// <summary>
        /// These four flags compare the derived ErrorType, so each goes through the ErrorType
        /// classification chain on every read.
        /// </summary>
        public bool IsErrorTypeContent => AvailableSyntheticErrorType.ObjectContentNetwork == ErrorType;

        public bool IsErrorTypeDns => AvailableSyntheticErrorType.Dns == ErrorType;

        public bool IsErrorTypeSystemLimit => AvailableSyntheticErrorType.ObjectContentSystem == ErrorType;

        public bool IsErrorTypeTimeout => AvailableSyntheticErrorType.Timeout == ErrorType;

        [DataMember]
        public ulong HostDBJ2
        {
            get => _hostDJB2;
            set => _hostDJB2 = value;
        }

        public string HostName => _host;

        /// <summary>
        /// Maps the 0 "no hash" marker to null for callers that treat the hash as optional.
        /// </summary>
        public ulong? HostNameHashDJB2 => (0UL < _hostDJB2 ? _hostDJB2 : (ulong?)null);

        [DataMember] // v2
        public List<SyntheticNodeTraceRouteRawHopData> ListHops
        {
            get => _listHops;
            // The setter ignores its value, so the record always keeps its own list instance.
            set { }
        }

        [DataMember] // v2
        public double? Jitter
        {
            // Returns null when there are no hops, and for v0/v1 records, which have no hops.
            // Otherwise it returns the last hop's jitter.
            get
            {
                // _countHops 0 is checked before indexing because _countHops - 1 would be -1; with
                // _countHops 5 the value comes from hop index 4.
                if (Version <= 1 || 0 >= _countHops)
                {
                    return null;
                }

                // the last hop in the hops list provides the summary details for the rest of the list
                return _listHops[_countHops - 1].Jitter;
            }
            set { }
        }

        [DataMember] // v0, v1, v2
        public double? PacketLossPct
        {
            // Version 2 takes the loss from the last counted hop and returns null when there are
            // no hops; versions 0 and 1 widen the stored float to double, keeping null as null.
            get
            {
                if (Version > 1)
                {
                    if (_countHops <= 0) return null;

                    // the last hop in the hops list provides the summary details for the rest of the list
                    return _listHops[_countHops - 1].PacketLossPctNullable;
                }

                var packetLossPct = _packetLossPct;
                return packetLossPct != null ? packetLossPct.Value : (double?)null;
            }
            set {}
        }

        /// <summary>
        /// Version 2 only; the count comes from the last counted hop, and older versions or an
        /// empty hop list give null.
        /// </summary>
        public int? PingPacketsSent
        {
            get
            {
                if (Version <= 1 || 0 >= _countHops)
                {
                    return null;
                }

                // the last hop in the hops list provides the summary details for the rest of the list
                return _listHops[_countHops - 1].PacketsSent;
            }
        }

        public int? PingPacketsSuccess
        {
            get
            {
                if (Version <= 1 || 0 >= _countHops)
                {
                    return null;
                }

                // the last hop in the hops list provides the summary details for the rest of the list
                return _listHops[_countHops - 1].PacketsSentSuccess;
            }
        }

        [DataMember] // v0, v1, v2
        public double? RoundTripTimeMSec
        {
            // Same version split as PacketLossPct: version 2 uses the last counted hop's average
            // round-trip time, versions 0 and 1 widen the stored int to double.
            get
            {
                if (Version > 1)
                {
                    if (_countHops <= 0) return null;

                    // the last hop in the hops list provides the summary details for the rest of the list
                    return _listHops[_countHops - 1].RoundTripTimeMSecAvg;
                }

                var roundTripTimeMSec = _roundTripTimeMSec;
                return roundTripTimeMSec != null ? roundTripTimeMSec.Value : (double?)null;
            }
            set { }
        }

        #endregion

        #region Public Properties

        public override byte CurrentVersion => CurrentVersionValue;

        #region IInvalidInput

        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        #endregion

        #endregion

        #region IReportDimensionData

        public string LabelPrefix => "web-TraceRoute";

        /// <summary>
        /// Builds a new list on each read, so callers can modify the result without affecting later
        /// reads.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>
        {
            AvailableLightCustomReportNonDateKey.HostIPAddress,
            AvailableLightCustomReportNonDateKey.Host,
            AvailableLightCustomReportNonDateKey.MonitorID,
            AvailableLightCustomReportNonDateKey.ErrorCode,
            AvailableLightCustomReportNonDateKey.ErrorType,
            AvailableLightCustomReportNonDateKey.IPAddressRaw,
            AvailableLightCustomReportNonDateKey.LastMile_Billing_Provider,
            AvailableLightCustomReportNonDateKey._Static_Device_TestIP_City,
            AvailableLightCustomReportNonDateKey.TraceRoutePath,
            AvailableLightCustomReportNonDateKey.TraceRoutePathASN,
            AvailableLightCustomReportNonDateKey.TraceRoutePath_IP
        };

        #endregion

        #region IReportMetricData

        /// <summary>
        /// Seven metrics apply to every version, and version 2 adds 14 more that depend on per-hop
        /// data such as jitter, packet counts and per-hop ASN, city, country and address values.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var metrics = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.Fetches_Percentage_Available,
                    AvailablePartitionTestReportMetricType.Fetches_Percentage_Unavailable,
                    AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count,
                    AvailablePartitionTestReportMetricType.TraceRoute_Count,
                    AvailablePartitionTestReportMetricType.TraceRoute_Unavailable_Count,
                    AvailablePartitionTestReportMetricType.TraceRoute_Unavailable_Ratio,
                    AvailablePartitionTestReportMetricType.PingRTT
                };

                // Must stay in step with the Version > 1 branches in AggregateMeasurement and
                // GetMetricValue, which return nothing useful for these metrics on older records.
                if (Version > 1)
                {
                    metrics.Add(AvailablePartitionTestReportMetricType.MainPageJitter);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Error_System_Count);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Error_Content_Count);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Error_Dns_Count);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Error_Timeout_Count);
                    metrics.Add(AvailablePartitionTestReportMetricType.Ping_Packet_Loss_Percentage);
                    metrics.Add(AvailablePartitionTestReportMetricType.LossPct);
                    metrics.Add(AvailablePartitionTestReportMetricType.Ping_Packet_Send_Count);
                    metrics.Add(AvailablePartitionTestReportMetricType.Ping_Packet_Success_Count);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_ASN);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_City);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_Country);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_IPv4);
                    metrics.Add(AvailablePartitionTestReportMetricType.TraceRoute_Network_Score);
                }

                return metrics;
            }
        }

        #endregion

        #region Getter Properties

        /// <summary>
        /// Looks only at the counted hops, so a version 2 record whose list holds entries beyond
        /// _countHops is still empty when _countHops is 0.
        /// </summary>
        public bool IsEmpty => (_countHops == 0);

        public GlimpseDetailsRecord DetailsRecord
        {
            get => _detailsRecord;
            set => _detailsRecord = value;
        }

        public GlimpseTraceRouteRecord Parent { get; internal set; }

        /// <summary>
        /// Both path properties pass the hop list to the same helper and differ only in the key
        /// they pass, which selects how each hop is rendered.
        /// </summary>
        public string TraceRoutePath => SyntheticNodeTraceRouteRawData.GetTraceRoutePath(AvailableLightCustomReportNonDateKey.IPAddress, _listHops);

        public string TraceRoutePathASN => SyntheticNodeTraceRouteRawData.GetTraceRoutePath(AvailableLightCustomReportNonDateKey.IPAddressClass, _listHops);

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves every field at its default; callers fill the record through Assign, Read or
        /// Randomize.
        /// </summary>
        public GlimpseTraceRouteSummaryRecord()
        {
        }

        /// <summary>
        /// C&apos;tor that copies data.
        /// </summary>
        public GlimpseTraceRouteSummaryRecord(GlimpseTraceRouteSummaryRecord copyFrom, bool cloneLight = true) : base(copyFrom)
        {
            // Copies the cached counts as they stand, including nulls, so lazily computed values
            // are not recomputed in the copy; DetailsRecord and Parent are not copied.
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

            // With cloneLight the source's hop entries are appended to this record's own list;
            // otherwise ObjectUtility.Clone supplies the list.
            if (cloneLight)
            {
                _listHops.AddRange(copyFrom._listHops);
            }
            else
            {
                ObjectUtility.Clone(copyFrom._listHops, out _listHops);
            }
        }

        public GlimpseTraceRouteSummaryRecord(TraceRouteData traceRouteData,
            GlimpseDetailsRecord detailsRecord,
            bool preventTruncatedUrls,
            GlimpseTraceRouteRecord parent)
        {
            // Parent is set before Assign runs, and Assign branches on Version as it stands at
            // this point in construction.
            Parent = parent;
            Assign(traceRouteData, preventTruncatedUrls);

            _detailsRecord = detailsRecord;
        }

        #endregion

        #region Interface Implementations

        #region IValidateVersionInfo

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters,
                CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region BinaryFileUtility Implementation

        /// <summary>
        /// Creates the counter only on the first aggregated value, so callers that see a null
        /// counter treat the count as 0.
        /// </summary>
        private static void AggregateUniqueIntMeasurement(int id, ref UniqueIntMeasurement uniqueCounter)
        {
            if (uniqueCounter == null)
            {
                uniqueCounter = new UniqueIntMeasurement(DefaultUniqueCounterCapacity);
            }

            uniqueCounter.Aggregate(id);
        }

        /// <summary>
        /// The layout written here must match Read field for field: base data, then the
        /// version-specific fields, then the end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            if (Version > 1)
            {
                // The host text follows the hash only when the hash is 0, so a record carrying a
                // hash stores no host string and reads back with a null host.
                writer.Write(_hostDJB2);
                if (0UL == _hostDJB2)
                {
                    BinaryFileUtility.WriteVarString1(writer, _host);
                }

                // Version 2 writes the address as nullable; the older layout below writes a
                // default address when none is set.
                BinaryFileUtility.WriteNullableIPAddress(writer, _address);

                writer.Write((byte) _errorCode);

                // Version 2 writes no summary values, because every one of them is derived from
                // the hops on read.
                BinaryFileUtility.WriteCollection1(writer, _listHops);
            }
            else
            {
                BinaryFileUtility.WriteVarString1(writer, _host);
                BinaryFileUtility.WriteIPAddress(writer, _address.GetValueOrDefault());

                writer.Write((byte) _errorCode);

                // Older records store their summary directly; unset counts are written as 0.
                BinaryFileUtility.WriteNullable(writer, _roundTripTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _packetLossPct);
                writer.Write(_countHops);
                writer.Write(_countASNs.GetValueOrDefault());
                writer.Write(_countCities.GetValueOrDefault());
                writer.Write(_countCountries.GetValueOrDefault());
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirrors Write: the base record first, whose version byte then selects which layout
        /// follows.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            if (Version > 1)
            {
                _hostDJB2 = reader.ReadUInt64();
                if (0UL == _hostDJB2)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _host);
                }
                else
                {
                    // A non-zero hash means no host text was written, so any previous host is
                    // dropped to keep host and hash consistent.
                    _host = null;
                }

                BinaryFileUtility.ReadNullableIPAddress(reader, ref _address);

                // Goes through the ErrorCode setter so an undefined byte becomes Unknown.
                ErrorCode = (AvailableTraceRouteErrorCode) reader.ReadByte();

                BinaryFileUtility.ReadCollection1(reader, _listHops);

                //Cached calculated value
                _countHops = (byte) _listHops.Count;
            }
            else
            {
                // Old-format records never carry a hash or hops, so leftovers from an earlier Read
                // of a version 2 record are cleared first.
                _hostDJB2 = 0UL;
                _listHops.Clear();

                BinaryFileUtility.ReadVarString1(reader, ref _host);

                IPAddressStruct address = new IPAddressStruct();
                BinaryFileUtility.ReadIPAddress(reader, ref address);
                _address = address;

                ErrorCode = (AvailableTraceRouteErrorCode) reader.ReadByte();

                BinaryFileUtility.ReadNullable(reader, out _roundTripTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _packetLossPct);
                _countHops = (byte) reader.ReadByte();
                _countASNs = (byte) reader.ReadByte();
                _countCities = (byte) reader.ReadByte();
                _countCountries = (byte) reader.ReadByte();
            }

            // Forces CountHopAddresses to recompute against the hops just read.
            _countHopAddresses = null;

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IRandomize Implementation

        /// <summary>
        /// Clear runs first so nothing from the previous state leaks in, then Version is drawn
        /// before anything else because every later branch depends on it.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            IPAddressStruct.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);

            // Set through the property so the host hash is computed from the new host.
            Host = RandomizeUtility.RandomString(parameters, RandomizeHost);

            ErrorCode =
                (AvailableTraceRouteErrorCode) RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);

            if (Version > 1)
            {
                // Version 2 generates a list with the drawn hop count and then takes _countHops
                // from the list itself.
                RandomizeUtility.RandomizeList(ref _listHops, RandomizeUtility.RandomByte(parameters, RandomizeCountHops));

                //Cached calculated value
                _countHops = (byte) _listHops.Count;
            }
            else
            {
                // Old-format records keep no hash, matching Write, which stores the host text for
                // versions 0 and 1.
                _hostDJB2 = 0UL;
                _listHops.Clear();

                _packetLossPct = (float) RandomizeUtility.RandomInt(parameters, RandomizePacketLossPctMSec);
                // A drawn loss of 0 or less is stored as null rather than as a zero value.
                if (0.0F >= _packetLossPct.Value)
                {
                    _packetLossPct = null;
                }

                _roundTripTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSec);
                if (0 >= _roundTripTimeMSec.Value)
                {
                    _roundTripTimeMSec = null;
                }

                _countHops = RandomizeUtility.RandomByte(parameters, RandomizeCountHops);

                _countASNs = (byte) RandomizeUtility.RandomByte(parameters, RandomizeCountASNs);
                _countCities = (byte) RandomizeUtility.RandomByte(parameters, RandomizeCountCities);
                _countCountries = (byte) RandomizeUtility.RandomByte(parameters, RandomizeCountCountries);
            }

            _countHopAddresses = null;
        }

        #endregion

        /// <summary>
        /// Resets the fields Randomize fills; the ASN, city and country counts become 0 rather than
        /// null, and the host hash is left as it is.
        /// </summary>
        private void Clear()
        {
            HasInvalidInput = false;

            _address = null;
            _countHops = 0;
            _countASNs = 0;
            _countCities = 0;
            _countCountries = 0;
            _countHopAddresses = null;
            _errorCode = AvailableTraceRouteErrorCode.None;
            _host = null;
            _packetLossPct = null;
            _roundTripTimeMSec = null;
            _listHops.Clear();
        }

        #endregion

        /// <summary>
        /// Records are equal when the base data, host hash, address text, error code, hop count and
        /// hop sequence all match. The host strings are compared only when this record's hash is 0,
        /// since a non-zero hash stands in for the host. The stored summary values and counts are
        /// compared only when this record's Version is 0 or 1.
        /// </summary>
        public bool Equals(GlimpseTraceRouteSummaryRecord other)
        {
            byte version = Version;
            return (base.Equals(other) && _hostDJB2.Equals(other._hostDJB2) &&
                    (0UL < _hostDJB2 || string.Equals(_host, other._host))
                    && string.Equals(_address?.ToString(), other._address?.ToString())
                    && _errorCode.Equals(other._errorCode) &&
                    _countHops.Equals(other._countHops)
                    && _listHops.SequenceEqual(other._listHops) &&
                    ((1 >= version &&
                      ObjectUtility.Equals(_roundTripTimeMSec, other._roundTripTimeMSec) &&
                      ObjectUtility.Equals(_packetLossPct, other._packetLossPct)
                      && CountASNs.Equals(other.CountASNs)
                      && CountCities.Equals(other.CountCities)
                      && CountCountries.Equals(other.CountCountries))
                     || 1 < version
                    ));
        }

        #region IMonitorable Implementation

        /// <summary>
        /// Writes the opening of an HTML table and a header row; version 2 has one Hops column,
        /// while older versions get a column per stored summary value.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var htmlBuilder = new MivoRia.Common.Core.Web.HtmlWriter();

            htmlBuilder
                .Table().Tr()
                .Th("Address")
                .Th("Error-Code");

            if (1 < Version)
            {
                htmlBuilder.Th("Hops");
            }
            else
            {
                htmlBuilder.Th("Round-Trip<br/>Time (msec)")
                    .Th("Ping<br/>Packet-Loss (%)")
                    .Th("Count<br/>Hops")
                    .Th("Count<br/>ASNs")
                    .Th("Count<br/>Cities")
                    .Th("Count<br/>Countries");
            }

            htmlBuilder.TrEnd();

            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Writes one row matching GetMonitorHeader's columns, using "NA" when there is neither
        /// host nor address.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlBuilder = new MivoRia.Common.Core.Web.HtmlWriter();

            htmlBuilder.Tr()
                .Td(HostAddress ?? "NA")
                .Td(_errorCode);

            if (1 < Version)
            {
                // The nested hop table takes its header from the first hop and shows 1-based hop
                // numbers, so hop index 0 appears as 1.
                if (0 < _countHops)
                {
                    var firstHop = _listHops[0];
                    htmlBuilder.Table().Tr().Th("#").Append(firstHop.GetMonitorHeaderAdditional(format)).TrEnd();

                    for (byte index = 0; index < _countHops; index++)
                    {
                        htmlBuilder.Tr().Td(index + 1).Append(_listHops[index].GetMonitorContentAdditional(format)).TrEnd();
                    }
                }
                else
                {
                    htmlBuilder.Space();
                }

                htmlBuilder.TableEnd();
            }
            else
            {
                // A missing round-trip time is shown as the timing string for 0, and a missing
                // loss as a non-breaking space.
                htmlBuilder.Td(BaseWaterfallMetric.GetTimingString(_roundTripTimeMSec.GetValueOrDefault(), false), "right")
                    .Td(_packetLossPct != null
                        ? Math.Round(_packetLossPct.Value, 1).ToString()
                        : "&nbsp;", "right")
                    .Td(_countHops, "right")
                    .Td(_countASNs, "right")
                    .Td(_countCities, "right")
                    .Td(_countCountries, "right");
            }

            htmlBuilder.TrEnd();

            return htmlBuilder.ToString();
        }

        #endregion

        #region Clone Override

        /// <summary>
        /// Uses the copy constructor's default cloneLight, so the copy's hop list is filled with
        /// AddRange from this record's list.
        /// </summary>
        public object Clone()
        {
            return new GlimpseTraceRouteSummaryRecord(this);
        }

        #endregion

        #region IReportAggregationData Implementation

        /// <summary>
        /// Feeds one metric from this record into a measurement and returns whether it was taken.
        /// Graph measurements take the whole record and always report true; any other measurement
        /// goes through the switch by metric type, and a metric not listed there leaves the result
        /// false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            if (measurement is TraceRouteGraphData)
            {
                ((TraceRouteGraphData) measurement).Aggregate(this, helperData);
                return true;
            }

            var analyzed = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Fetches_Percentage_Available:
                    // Availability is one sample out of one: 1 when the trace route has no error
                    // and 0 when it has one, and the unavailable case below uses the reverse.
                    analyzed = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.Fetches_Percentage_Unavailable:
                    analyzed = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 1 : 0, 1,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count:
                    analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, _countHops, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.MainPageJitter:
                    analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, Jitter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Unavailable_Count:
                case AvailablePartitionTestReportMetricType.TraceRoute_Unavailable_Ratio:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_System_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeSystemLimit,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_Content_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeContent,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_Dns_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeDns,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_Timeout_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeTimeout,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.Ping_Packet_Loss_Percentage:
                    // For version 2 percentage or ratio measurements the loss is added as failed
                    // packets over sent packets of the last counted hop, for example 2 failed of
                    // 10 sent, instead of as a ready-made percentage.
                    if (1 < Version && (measurement is PercentageMeasurement || measurement is RatioSampledMeasurement))
                    {
                        if (0 >= _countHops)
                        {
                            // With no hops there is no summary hop, so the metric is skipped and
                            // the result stays false.
                            break;
                        }

                        // the last hop in the hops list provides the summary details for the rest of the list
                        SyntheticNodeTraceRouteRawHopData lastHop = _listHops[_countHops - 1];

                        analyzed = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement,
                            lastHop.PacketsSentFailure, lastHop.PacketsSent, helperData);
                    }
                    else
                    {
                        // Any other measurement type, and records of version 0 or 1, take the
                        // PacketLossPct value.
                        analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, PacketLossPct, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.LossPct:
                    analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, PacketLossPct, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.Ping_Packet_Send_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, PingPacketsSent,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.Ping_Packet_Success_Count:
                    analyzed = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, PingPacketsSuccess,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.PingRTT:
                    // Version 2 adds each round-trip sample of the last counted hop on its own. A
                    // missing sample is added as long.MaxValue only for Apdex-based fields and
                    // skipped otherwise, and the result reflects whichever aggregate call ran
                    // last.
                    if (1 < Version)
                    {
                        if (0 < _countHops)
                        {
                            // the last hop in the hops list provides the summary details for the rest of the list
                            SyntheticNodeTraceRouteRawHopData lastHop = _listHops[_countHops - 1];
                            List<int?> listRoundTripTimes = lastHop.ListRoundTripTimes;

                            if (null != listRoundTripTimes)
                            {
                                foreach (int? roundTripTime in listRoundTripTimes)
                                {
                                    if (roundTripTime != null)
                                    {
                                        analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                                            roundTripTime.Value, helperData);
                                    }
                                    else if (helperData.IsApdexBasedField)
                                    {
                                        analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, long.MaxValue,
                                            helperData);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, _roundTripTimeMSec, helperData);
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_ASN:
                    // Each counted hop's positive ASN is aggregated as a separate value, so
                    // repeated ASNs across hops are all passed on; the result is true once any
                    // aggregate call succeeds. The city, country and address cases below follow
                    // the same pattern.
                    if (1 < Version)
                    {
                        for (var index = 0; index < _countHops; index++)
                        {
                            var asnValue = _listHops[index].AsnValue;
                            if (asnValue != null && 0 < asnValue.Value)
                            {
                                if (GlimpseDetailsRecord.AggregateMeasurement(measurement, asnValue.Value,
                                    helperData))
                                {
                                    analyzed = true;
                                }
                            }
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_City:
                    if (1 < Version)
                    {
                        for (var index = 0; index < _countHops; index++)
                        {
                            var cityId = _listHops[index].CityId;
                            if (cityId != null && 0 < cityId.Value)
                            {
                                if (GlimpseDetailsRecord.AggregateMeasurement(measurement, cityId.Value,
                                    helperData))
                                {
                                    analyzed = true;
                                }
                            }
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_Country:
                    if (1 < Version)
                    {
                        for (var index = 0; index < _countHops; index++)
                        {
                            var countryId = _listHops[index].CountryId;
                            if (0 < countryId)
                            {
                                if (GlimpseDetailsRecord.AggregateMeasurement(measurement, (int) countryId,
                                    helperData))
                                {
                                    analyzed = true;
                                }
                            }
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_IPv4:
                    if (1 < Version)
                    {
                        for (var index = 0; index < _countHops; index++)
                        {
                            IPAddressStruct? value = _listHops[index].AddressStruct;
                            if (value != null)
                            {
                                // Hop addresses are aggregated as 64-bit hashes, the same
                                // reduction CountHopAddresses uses.
                                if (GlimpseDetailsRecord.AggregateMeasurement(measurement, value.Value.GetIPAddressAsHash64(),
                                    helperData))
                                {
                                    analyzed = true;
                                }
                            }
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Network_Score:
                    // The score is built from PacketLossPct and RoundTripTimeMSec, so which fields
                    // it reads depends on the version as in those getters.
                    double? networkScore = EndpointScoreUtilities.GenerateNetworkScore(PacketLossPct, RoundTripTimeMSec);
                    analyzed = GlimpseDetailsRecord.AggregateMeasurement(measurement, networkScore, helperData);
                    break;
            }

            return analyzed;
        }

        /// <summary>
        /// Returns this record's single value for a metric, or null for a metric it does not
        /// supply.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Fetches_Percentage_Available:
                    return HasError ? 0 : 1;
                case AvailablePartitionTestReportMetricType.Fetches_Percentage_Unavailable:
                    return HasError ? 1 : 0;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count:
                    return _countHops;
                case AvailablePartitionTestReportMetricType.MainPageJitter:
                    return Jitter;
                case AvailablePartitionTestReportMetricType.TraceRoute_Count:
                    return 1;
                case AvailablePartitionTestReportMetricType.TraceRoute_Unavailable_Count:
                case AvailablePartitionTestReportMetricType.TraceRoute_Unavailable_Ratio:
                    return HasError ? 1 : 0;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_System_Count:
                    return IsErrorTypeSystemLimit ? 1 : 0;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_Content_Count:
                    return IsErrorTypeContent ? 1 : 0;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_Dns_Count:
                    return IsErrorTypeDns ? 1 : 0;
                case AvailablePartitionTestReportMetricType.TraceRoute_Error_Timeout_Count:
                    return IsErrorTypeTimeout ? 1 : 0;
                case AvailablePartitionTestReportMetricType.Ping_Packet_Loss_Percentage:
                    return PacketLossPct;
                case AvailablePartitionTestReportMetricType.LossPct:
                    return PacketLossPct;
                case AvailablePartitionTestReportMetricType.Ping_Packet_Send_Count:
                    return PingPacketsSent;
                case AvailablePartitionTestReportMetricType.Ping_Packet_Success_Count:
                    return PingPacketsSuccess;
                case AvailablePartitionTestReportMetricType.PingRTT:
                    // Returns the single average round-trip time, unlike AggregateMeasurement,
                    // which adds each sample of the last hop for version 2.
                    return RoundTripTimeMSec;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_ASN:
                    // The per-hop distinct counts exist only for version 2; older records fall
                    // through to null.
                    if (1 < Version)
                    {
                        return CountASNs;
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_City:
                    if (1 < Version)
                    {
                        return CountCities;
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_Country:
                    if (1 < Version)
                    {
                        return CountCountries;
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Hop_Count_IPv4:
                    if (1 < Version)
                    {
                        return CountHopAddresses;
                    }

                    break;
                case AvailablePartitionTestReportMetricType.TraceRoute_Network_Score:
                    return EndpointScoreUtilities.GenerateNetworkScore(PacketLossPct, RoundTripTimeMSec);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Returns the value that groups this record under the filter's dimension, or null for a
        /// dimension not handled here. Host, monitor, path-by-address, billing-provider and
        /// test-IP-city keys are produced by the caller's delegate, which receives this record and
        /// the filter.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.Host:
                case AvailableLightCustomReportNonDateKey.MonitorID:
                    result = delGenerateObject(this, filter);
                    break;

                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    // The error code dimension comes from the attached details record when there
                    // is one, and from this record's own code otherwise.
                    if (null != _detailsRecord)
                    {
                        result = _detailsRecord.ErrorCodeDimension;
                    }
                    else
                    {
                        result = (int) _errorCode;
                    }

                    break;

                case AvailableLightCustomReportNonDateKey.ErrorType:
                    result = (byte) ErrorType;
                    break;

                case AvailableLightCustomReportNonDateKey.HostIPAddress:
                case AvailableLightCustomReportNonDateKey.IPAddressRaw:
                    // The nullable address is returned as-is, so a record without an address
                    // yields null for these dimensions.
                    result = _address;
                    break;

                case AvailableLightCustomReportNonDateKey.TraceRoutePath_IP:
                case AvailableLightCustomReportNonDateKey.LastMile_Billing_Provider:
                case AvailableLightCustomReportNonDateKey._Static_Device_TestIP_City:
                    result = delGenerateObject(this, filter);
                    break;

                case AvailableLightCustomReportNonDateKey.TraceRoutePath:
                    result = TraceRoutePath;
                    break;

                case AvailableLightCustomReportNonDateKey.TraceRoutePathASN:
                    result = TraceRoutePathASN;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Six of the eleven registered dimensions; IsDimensionHandled reports only these.
        /// </summary>
        private static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys =
            new HashSet<AvailableLightCustomReportNonDateKey>
            {
                AvailableLightCustomReportNonDateKey.IPAddressRaw,
                AvailableLightCustomReportNonDateKey.LastMile_Billing_Provider,
                AvailableLightCustomReportNonDateKey._Static_Device_TestIP_City,
                AvailableLightCustomReportNonDateKey.TraceRoutePath,
                AvailableLightCustomReportNonDateKey.TraceRoutePathASN,
                AvailableLightCustomReportNonDateKey.TraceRoutePath_IP
            };

        public bool IsDimensionHandled(AvailableLightCustomReportNonDateKey dimensionType)
        {
            return SetDimensionKeys.Contains(dimensionType);
        }

        /// <summary>
        ///     Assigns data from the given trace-route data.
        /// </summary>
        /// <param name="traceRoute">The trace-route data to assign.</param>
        /// <param name="preventTruncatedUrls">Whether the host name is kept without validation.</param>
        public void Assign(TraceRouteData traceRoute, bool preventTruncatedUrls)
        {
            // Assign Member
            var listHops = traceRoute?.ListPingReplyData;
            var hostName = traceRoute?.Host;
            // The host is run through ValidateHostName unless preventTruncatedUrls is set, in
            // which case it is kept unchanged.
            if (!preventTruncatedUrls)
            {
                hostName = BaseSyntheticNodeRawData.ValidateHostName(hostName);
            }

            // Assigned through the property so the host hash is recomputed from the host just
            // chosen.
            Host = hostName;
            _address = IPAddressStruct.FromIPAddress(traceRoute?.Address);
            // Counts ping replies with the trailing run of consecutive failures left out, capped
            // at 128, so later indexing uses only the first _countHops replies.
            _countHops = (byte) Math.Min(128, traceRoute.CountPingReplyDataExcludingConsecutiveTrailingFailures);
            _errorCode = traceRoute.ErrorCode;

            // Version 2 copies the first _countHops replies into hop entries; no summary values
            // are stored, since the getters derive them from these hops.
            if (1 < Version)
            {
                _listHops.Clear();

                for (var index = 0; index < _countHops; index++)
                {
                    _listHops.Add(new SyntheticNodeTraceRouteRawHopData(listHops[index], preventTruncatedUrls));
                }
            }
            else
            {
                // Older versions keep the last counted reply's loss and average round-trip time as
                // the summary, or null for both when no hops were counted.
                PingData lastPingReplyData = (0 < _countHops ? listHops[_countHops - 1] : null);
                if (null != lastPingReplyData)
                {
                    _packetLossPct = (float?) lastPingReplyData.PacketLossPctNullable;
                    _roundTripTimeMSec = lastPingReplyData.RoundTripTimeMSecAvg;
                }
                else
                {
                    _packetLossPct = null;
                    _roundTripTimeMSec = null;
                }

                UniqueIntMeasurement uniqueMeasurementASN = null;
                UniqueIntMeasurement uniqueMeasurementCities = null;
                UniqueIntMeasurement uniqueMeasurementCountries = null;

                // For older versions distinct ASN, city and country values are collected over the
                // counted replies, skipping null replies and null values; unlike the version 2
                // getters, zero values are not skipped here.
                for (byte index = 0; index < _countHops; index++)
                {
                    PingData pingReplyData = listHops[index];
                    if (pingReplyData != null)
                    {
                        int? asnValue = pingReplyData.AsnValue;
                        if (null != asnValue)
                        {
                            AggregateUniqueIntMeasurement(asnValue.Value, ref uniqueMeasurementASN);
                        }

                        int? cityId = pingReplyData.CityId;
                        if (null != cityId)
                        {
                            AggregateUniqueIntMeasurement(cityId.Value, ref uniqueMeasurementCities);
                        }

                        int? countryId = pingReplyData.CountryId;
                        if (null != countryId)
                        {
                            AggregateUniqueIntMeasurement(countryId.Value, ref uniqueMeasurementCountries);
                        }
                    }
                }

                _countASNs = (byte) (uniqueMeasurementASN?.Counter ?? 0);
                _countCities = (byte) (uniqueMeasurementCities?.Counter ?? 0);
                _countCountries = (byte) (uniqueMeasurementCountries?.Counter ?? 0);
            }
        }

        /// <summary>
        /// Assign Geo-IP for all hops
        /// </summary>
        public void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId, int? divisionId)
        {
            // Shared by ref across every hop lookup, so its value after one hop carries into the
            // next.
            var isLastMileRetrieved = 0;
            var countListHops = _listHops?.Count ?? 0;

            // Covers every entry in the hop list, not just the first _countHops, and each hop's
            // city, state and country are replaced with the values the lookup writes back,
            // starting from 0.
            for (var index = 0; index < countListHops; index++)
            {
                var hopData = _listHops[index];
                int cityId = 0;
                short statusId = 0;
                byte countryId = 0;

                PingData.AssignGeoIpValues(geoIpLookupOption, hopData.AddressStruct, clientId, divisionId, false, ref cityId, ref statusId, ref countryId, ref isLastMileRetrieved);

                hopData.CityId = cityId;
                hopData.StateId = statusId;
                hopData.CountryId = countryId;
            }
        }

        /// <summary>
        /// With the hash at 0, a later version 2 Write stores the host text again and Equals
        /// compares host strings.
        /// </summary>
        public void ClearHostHash()
        {
            _hostDJB2 = 0UL;
        }

        /// <summary>
        /// Drops the host text when a hash is present, so afterwards HostName returns null and
        /// HostAddress falls back to the address alone. For version 2 each counted hop then
        /// prepares itself too.
        /// </summary>
        public void PrepareForCache()
        {
            if (0UL < _hostDJB2)
            {
                _host = null;
            }

            if (1 < Version)
            {
                for (var index = 0; index < _countHops; index++)
                {
                    _listHops[index].PrepareForCache();
                }
            }
        }
    }
}
