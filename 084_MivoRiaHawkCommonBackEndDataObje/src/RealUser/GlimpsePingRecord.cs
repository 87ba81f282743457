/*
 * Wraps one ping measurement taken for a real-user monitoring record and exposes it to binary and
 * JSON persistence, equality checks, randomized test data, monitor HTML pages and report
 * aggregation. The record holds its own ping data and sonar network device id, and borrows user,
 * time, monitor type and trace route context from an attached GlimpseDetailsRecord, falling back
 * to defaults when that record is absent. Report code calls RegisteredMetrics and
 * RegisteredDimensions to learn what is supported, then feeds each metric through
 * AggregateMeasurement or GetMetricValue and each dimension through GetDimensionKey. A flag set by
 * the JSON readers and cleared by the binary reader loosens Equals for records that came through
 * JSON.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// User Experience monitoring ping.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpsePingRecord : BaseVersionedData, ICloneable, IComparable<GlimpsePingRecord>,
        IEquatable<IGlimpseEndpointRecord>, IEquatable<GlimpsePingRecord>, IGlimpseEndpointRecord, IComparable,
        IInvalidInput, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IKey,
        IJsonReaderWriter
    {
        /// <summary>
        /// Current version
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Only key this class itself writes into or reads from its JSON dictionary; the ping
        /// section is stored under it as a nested dictionary.
        /// </summary>
        public const string JsonKeyPing = "pn";

        public const string ClassName = "GlimpsePingRecord";

        //
        //  Randomized.
        //
        public const string RandomizeVersionKey = "GlimpsePingRecord.Version";

        /// <summary>
        /// Drives the random Version chosen in Randomize; its key is also passed to
        /// RandomizeUtility by GetVersionParameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Dimensions this class registers on its own; RegisteredDimensions copies them into a new
        /// list on each call, so callers cannot change this shared set.
        /// </summary>
        private static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys =
            new HashSet<AvailableLightCustomReportNonDateKey>
            {
                AvailableLightCustomReportNonDateKey.Address,
                AvailableLightCustomReportNonDateKey.GeographicRegionId,
                AvailableLightCustomReportNonDateKey.MonitorType,
                AvailableLightCustomReportNonDateKey.ScreenResId,
                AvailableLightCustomReportNonDateKey.PingErrorCode,
                AvailableLightCustomReportNonDateKey.PingSyntheticErrorType,
                AvailableLightCustomReportNonDateKey.PingDetailFinalAddress,
                AvailableLightCustomReportNonDateKey.ControlId,
                AvailableLightCustomReportNonDateKey.URLOrDNS,
                AvailableLightCustomReportNonDateKey.InstantaenousId,
                AvailableLightCustomReportNonDateKey.MonitorTypeId,
                AvailableLightCustomReportNonDateKey.PingHostFinalAddress,
                AvailableLightCustomReportNonDateKey.SonarNetworkDeviceId,
                AvailableLightCustomReportNonDateKey.UserId,
                AvailableLightCustomReportNonDateKey.TransactionStepIndex,
                AvailableLightCustomReportNonDateKey.PingHostAddress,
            };

        #region Member Variable
        /// <summary>
        /// Persisted by the binary Write/Read pair and marked as a data member, but not written by
        /// the JSON Write, so a JSON round trip resets it to 0.
        /// </summary>
        private int _sonarNetworkDeviceId;

        /// <summary>
        /// Ping data
        /// </summary>
        private SyntheticNode.PingData _ping;


        /// <summary>
        /// True after a JSON Read and false after a binary Read; Equals skips the base and device
        /// id comparison when either side has it set.
        /// </summary>
        private bool _readFromJson;

        /// <summary>
        /// Supplies user id, timestamp, monitor type, instantaneous id and trace route data; every
        /// accessor that reads it falls back to a default when it is null.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;
        #endregion Member Variable

        #region ACCESSOR
        public IPAddressStruct? Address => _ping?.AddressStruct;

        public GlimpseDetailsRecord DetailsRecord
        {
            get => _detailsRecord;
            set => _detailsRecord = value;
        }

        /// <summary>
        /// With no ping this yields None, while HasError yields true for the same case.
        /// </summary>
        public AvailablePingErrorCode ErrorCode => _ping?.FailureStatus ?? AvailablePingErrorCode.None;

        /// <summary>
        /// Prefers the address of the trace route summary when the details record has one, since
        /// that is where the route ended; otherwise it falls back to the pinged address, or null
        /// when there is no ping either.
        /// </summary>
        public IPAddressStruct? FinalAddress
        {
            get
            {
                GlimpseTraceRouteSummaryRecord traceRouteSummary = _detailsRecord?.TraceRouteSummary;
                if (null != traceRouteSummary)
                    return traceRouteSummary.Address;

                return _ping?.AddressStruct;
            }
        }

        public string GlimpseKey => _detailsRecord?.GlimpseKeyNonWeb;

        /// <summary>
        /// A missing ping counts as an error, so availability metrics treat an empty record as
        /// unavailable.
        /// </summary>
        public bool HasError => _ping?.HasError ?? true;

        /// <summary>
        /// Without a details record this becomes the key for user 0 at DateTime.MinValue.
        /// </summary>
        public string KeyRecordString => GetKeyRecordString(UserId, TimestampUtc);

        [DataMember]
        public SyntheticNode.PingData Ping
        {
            get => _ping;
            set => _ping = value;
        }

        public DateTime TimestampUtc => _detailsRecord?.TimestampUtc ?? DateTime.MinValue;

        public long UserId => _detailsRecord?.UserId ?? 0L;

        public System.Net.IPAddress UserIPAddress => _detailsRecord?.UserIPAddress;

        /// <summary>
        /// Not written by either serializer and not copied by the copy constructor or reset by
        /// Clear.
        /// </summary>
        public bool IsAlreadyProcessed { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public int ErrorCodeValue => (int)ErrorCode;

        public AvailableSyntheticErrorType ErrorType
        {
            get
            {
                //
                //  Alert group filtering.
                //
                AvailableSyntheticErrorType availableSyntheticErrorType = AvailableSyntheticErrorType.None;
                // Failure kinds are tested in a fixed order, so a ping that reports both a DNS and
                // a timeout failure is classed as Dns; None is returned only when HasError is
                // false.
                if (HasError)
                {
                    if (null != _ping)
                    {
                        if (_ping.HasDnsFailure)
                            availableSyntheticErrorType =
                                AvailableSyntheticErrorType.Dns;
                        else if (_ping.HasConnectionFailure)
                            availableSyntheticErrorType =
                                AvailableSyntheticErrorType.Connection;
                        else if (_ping.HasTimeoutFailure)
                            availableSyntheticErrorType =
                                AvailableSyntheticErrorType.Timeout;
                        else
                            availableSyntheticErrorType =
                                AvailableSyntheticErrorType.Other;
                    }
                    else
                    {
                        // A missing ping makes HasError true, so this branch gives such records
                        // the Other type rather than None.
                        availableSyntheticErrorType =
                            AvailableSyntheticErrorType.Other;
                    }
                }

                return availableSyntheticErrorType;
            }
        }

        /// <summary>
        /// Reset to false by Clear; GetFirstInvalidInputData returns this record only while it is
        /// true.
        /// </summary>
        public bool HasInvalidInput { get; set; }

        public string Host => _ping?.HostName;

        /// <summary>
        /// Reads through the DetailsRecord property; 0 means no id, and GetDimensionKey turns any
        /// value of 0 or below into a null key.
        /// </summary>
        public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;

        public string InvalidDataLabel { get; set; }

        /// <summary>
        /// These three flags drive the per-type error counters in AggregateMeasurement and
        /// GetMetricValue.
        /// </summary>
        public bool IsErrorTypeConnection => ErrorType == AvailableSyntheticErrorType.Connection;

        public bool IsErrorTypeDns => ErrorType == AvailableSyntheticErrorType.Dns;

        public bool IsErrorTypeTimeout => ErrorType == AvailableSyntheticErrorType.Timeout;

        public object Key => KeyRecordString;

        public string LabelPrefix => "ping";

        /// <summary>
        /// Defaults to GlimpsePing when no details record is attached.
        /// </summary>
        public AvailableMonitorType MonitorType => _detailsRecord?.MonitorType ?? AvailableMonitorType.GlimpsePing;

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // The class's own set comes first, then the details record's static dimensions are
                // appended, so the list is built fresh on each call.
                List<AvailableLightCustomReportNonDateKey> listReturn = new List<AvailableLightCustomReportNonDateKey>(SetDimensionKeys);
                listReturn.AddRange(GlimpseDetailsRecord.RegisteredDimensionsStatic);

                return listReturn;
            }
        }

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // A new list on each call; AggregateMeasurement and GetMetricValue also handle
                // ClientRoundTripTimeMSec_Alternate and TransactionStepTime, which are not listed
                // here.
                List<AvailablePartitionTestReportMetricType> list =
                    new List<AvailablePartitionTestReportMetricType>
                    {
                        AvailablePartitionTestReportMetricType.AvailabilityPct,
                        AvailablePartitionTestReportMetricType.AvailabilityConnectionPct,
                        AvailablePartitionTestReportMetricType.ClientJitter,
                        AvailablePartitionTestReportMetricType.ErrorPingSuccessCount,
                        AvailablePartitionTestReportMetricType.ErrorPingCount,
                        AvailablePartitionTestReportMetricType.ErrorPingConnectionCount,
                        AvailablePartitionTestReportMetricType.ErrorPingDnsCount,
                        AvailablePartitionTestReportMetricType.ErrorPingTimeoutCount,
                        AvailablePartitionTestReportMetricType.ErrorPingSuccessCount_Alternate,
                        AvailablePartitionTestReportMetricType.ClientRoundTripTimeMSec,
                        AvailablePartitionTestReportMetricType.PacketLoss,
                        AvailablePartitionTestReportMetricType.PacketLoss_NoPercentage,
                        AvailablePartitionTestReportMetricType.TrafficSent,
                        AvailablePartitionTestReportMetricType.TrafficReceived,
                        AvailablePartitionTestReportMetricType.Total,
                        AvailablePartitionTestReportMetricType.NetworkScore,
                    };

                return list;
            }
        }

        [DataMember]
        public int SonarNetworkDeviceId
        {
            get => _sonarNetworkDeviceId;
            set => _sonarNetworkDeviceId = value;
        }

        /// <summary>
        /// Always 0 for pings, which have no URL to hash.
        /// </summary>
        public ulong UrlHashDJB2 => 0;

        public string Url => Host;

        /// <summary>
        /// Builds a web form of the host by prefixing the http scheme; null or empty hosts give
        /// null rather than a bare scheme.
        /// </summary>
        public string WebUrl =>
            !string.IsNullOrEmpty(Host) ? "http://" + Host : null;

        /// <summary>
        /// Used only as a dimension key; it is not serialized or copied here.
        /// </summary>
        public byte TransactionStepIndex { get; set; } = 0;
        #endregion ACCESSOR

        #region CONSTRUCTOR
        public GlimpsePingRecord()
        {
        }

        /// <summary>
        /// Attaches a details record without creating ping data, so HasError stays true until Ping
        /// is set.
        /// </summary>
        public GlimpsePingRecord(GlimpseDetailsRecord detailsRecord)
        {
            _detailsRecord = detailsRecord;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="detailsRecord"></param>
        /// <param name="copyFrom"></param>
        public GlimpsePingRecord(GlimpseDetailsRecord detailsRecord, GlimpsePingRecord copyFrom) : base(copyFrom)
        {
            // The given details record is shared, not copied; a null one is replaced by a new
            // GlimpsePing details record that points back at this instance as its endpoint record.
            _detailsRecord = detailsRecord;
            if (null == _detailsRecord)
            {
                _detailsRecord = new GlimpseDetailsRecord();
                _detailsRecord.MonitorType = AvailableMonitorType.GlimpsePing;
                _detailsRecord.EndpointRecord = this;
            }

            // Builds new ping data from the source's instead of holding the source's reference; a
            // null ping stays null.
            if (null != copyFrom._ping)
                _ping = new SyntheticNode.PingData(copyFrom._ping);

            // Only the device id and ping are copied here; flags such as HasInvalidInput,
            // IsAlreadyProcessed, TransactionStepIndex and the JSON read flag start at their
            // defaults.
            _sonarNetworkDeviceId = copyFrom._sonarNetworkDeviceId;
        }
        #endregion CONSTRUCTOR

        #region METHOD
        /// <summary>
        /// Passes this class's current version and version key so RandomizeUtility can produce
        /// parameters for an older or current version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetKeyRecordString(long userId, DateTime timestampUtc)
        {
            // Joins the user id and formatted timestamp with a hyphen, so user 42 gives "42-"
            // followed by the KeyRecord-formatted time.
            return $"{userId}{'-'}{DateTimeUtility.GetString(timestampUtc, DateTimeUtility.Format.KeyRecord)}";
        }

        public object Clone()
        {
            // The clone shares this record's details record and gets its own ping copy through the
            // copy constructor.
            return new GlimpsePingRecord(_detailsRecord, this);
        }

        /// <summary>
        /// Any argument that is not a GlimpsePingRecord, null included, sorts as greater than this
        /// record.
        /// </summary>
        public int CompareTo(object other)
        {
            //
            //  WARNING: We only use this for testing.
            //
            return other is GlimpsePingRecord ping ? CompareTo(ping) : -1;
        }

        public int CompareTo(GlimpsePingRecord other)
        {
            // Only ping data takes part in ordering; records without a ping sort after those with
            // one, and two records without pings compare as 0.
            int cmp = 0;
            if (_ping != null)
            {
                if (other._ping != null)
                    cmp = _ping.CompareTo(other._ping);
                else
                    cmp = -1;
            }
            else if (other._ping != null)
            {
                cmp = 1;
            }

            return cmp;
        }
        #endregion METHOD

        #region SERIALIZATION
        /// <summary>
        /// Binary Write.
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // Base fields go first and Read consumes them in the same order; changing this order
            // breaks all stored binary data.
            base.Write(writer);

            // Written as a 4-byte int to match ReadInt32 in Read.
            writer.Write(_sonarNetworkDeviceId);
            // The end-of-record marker closes this class's section and is consumed by
            // ReadEndOfRecord in Read.
            writer.WriteObject(_ping); writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Read.
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            // Cleared first so that binary-read records get the full equality check in Equals.
            _readFromJson = false;
            base.Read(reader);

            // Fields are read back in exactly the order Write emitted them: base, device id, ping,
            // end marker.
            _sonarNetworkDeviceId = reader.ReadInt32();
            reader.ReadObject(ref _ping);
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Builds a fresh dictionary, wraps it as the output object and fills it through the
        /// dictionary overload below.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
            writer = new JsonObject(dict);
            Write(dict);
        }

        /// <summary>
        /// Only the ping is written, under the "pn" key; with no ping the dictionary gets nothing
        /// from this class, and neither the version nor the device id is written.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            if (null != _ping)
            {
                // The ping reports the capacity to pre-size its nested dictionary before it writes
                // its fields.
                Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>(_ping.DictionaryCapacity);
                _ping.WriteWithKeyCasing(dict);
                writer[JsonKeyPing] = new JsonObject(dict);
            }
        }

        /// <summary>
        /// The reader is checked with ValidateDictionary before its dictionary is passed on; the
        /// record is always cleared before reading.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject, true);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            Read(reader, true);
        }

        /// <summary>
        /// With doClear false, fields not present in the JSON keep their current values; with true,
        /// Clear runs first.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
                Clear();

            // Set even when no ping section is found, so any JSON-read record gets the relaxed
            // comparison in Equals.
            _readFromJson = true;

            //
            //  Ping
            //
            if (reader.TryGetValue(JsonKeyPing, out var sectionObject) && sectionObject.IsDictionary)
            {
                //
                //  When we read from a JsonObject representation, versions will not match because we only read the
                //  version value when it comes from binary.
                //
                _ping = new SyntheticNode.PingData();
                // A new ping object receives the JSON values, replacing any instance emptied by
                // Clear; a "pn" entry that is missing or not a dictionary leaves the ping
                // unchanged.
                _ping.ReadWithKeyCasing(sectionObject.DictionaryObject);
            }
        }

        /// <summary>
        /// Empties the existing ping object in place rather than dropping it, so HasError then
        /// depends on what the emptied ping reports; the details record and other flags are left
        /// alone.
        /// </summary>
        public void Clear()
        {
            HasInvalidInput = false;
            _ping?.Clear();
            _sonarNetworkDeviceId = 0;
        }

        public void PrepareForCache()
        {
        }
        #endregion SERIALIZATION

        #region Monitor

        /// <summary>
        /// Builds an HTML key/value table; rows are added only for data that is present, so an
        /// empty record gives an empty table.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // The device row links to the sonar network device job's monitor page and is skipped
            // when the id is 0.
            if (_sonarNetworkDeviceId != 0)
                writer.TableKeyValueRecord("Sonar-Network-Device-ID",
                    MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarNetworkDeviceJob.Instance,
                        _sonarNetworkDeviceId));

            // The ping row holds the ping's monitor content in the requested format, which only
            // this row uses.
            if (null != _ping)
                writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _ping));

            return writer.ToString();
        }

        #endregion Monitor

        #region Account Replication
        /// <summary>
        /// Any endpoint record that is not a GlimpsePingRecord is unequal.
        /// </summary>
        public bool Equals(IGlimpseEndpointRecord other)
        {
            return other is GlimpsePingRecord record && Equals(record);
        }

        public bool Equals(GlimpsePingRecord other)
        {
            //
            // We cannot confirm equality on records read from Json because certain conversions may cause two objects to
            // look different while they actually can be considered equal.
            //
            bool cmp = (_readFromJson || other._readFromJson || base.Equals(other)
                                                                && _sonarNetworkDeviceId.Equals(other._sonarNetworkDeviceId))
                       && ObjectUtility.Equals(_ping, other._ping);
            return cmp;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so that a device id from earlier data does not survive when the
            // random boolean below is false.
            Clear();

            Version = (byte)parameters.RandomByte(RandomizeVersion);

            //
            //  Ping
            //
            _ping = parameters.RandomizeObject<SyntheticNode.PingData>();

            // The device id is set only when a random boolean says the record has a device, so
            // randomized records sometimes keep 0.
            if (parameters.RandomBoolean(GlimpseDetailsRecord.RandomizeHasSonarNetworkDevice))
                _sonarNetworkDeviceId = parameters.RandomInt(GlimpseDetailsRecord.RandomizeSonarNetworkDeviceId);
        }

        public IInvalidInput GetFirstInvalidInputData()
        {
            return HasInvalidInput ? this : null;
        }

        /// <summary>
        /// Updates one measurement from this ping for the given metric and returns the result of
        /// the last aggregation call, or false when the metric is not handled or no call was made.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            bool cmp = false;

            switch (metricType)
            {
                // bool: Availability

                // bool: HasError:=True
                case AvailablePartitionTestReportMetricType.AvailabilityPct:
                    // Each ping is one sample: 0 of 1 when it has an error, 1 of 1 when it
                    // succeeded.
                    cmp = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement,
                        HasError ? 0 : 1,
                        1, helperData);
                    break;

                // bool: HasError:=False
                case AvailablePartitionTestReportMetricType.AvailabilityConnectionPct:
                    // The reverse of AvailabilityPct: a failed ping adds 1 of 1 and a successful
                    // one adds 0 of 1.
                    cmp = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement,
                        !HasError ? 0 : 1,
                        1, helperData);
                    break;

                // int: PacketJitterMSec
                case AvailablePartitionTestReportMetricType.ClientJitter:
                    // A null ping passes a null jitter, which AggregateMeasurement receives as it
                    // is.
                    cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        _ping?.Jitter, helperData);
                    break;

                // Count: HasError
                case AvailablePartitionTestReportMetricType.ErrorPingSuccessCount:
                    // Always increments, so this counts every ping processed whatever its outcome.
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ErrorPingCount:
                case AvailablePartitionTestReportMetricType.ErrorPingSuccessCount_Alternate:
                    // Both metrics increment only for pings that have an error.
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);
                    break;

                // Count:
                //  - IsErrorTypeConnection
                case AvailablePartitionTestReportMetricType.ErrorPingConnectionCount:
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeConnection, helperData);
                    break;

                // Count:
                //  - IsErrorTypeDns
                case AvailablePartitionTestReportMetricType.ErrorPingDnsCount:
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeDns, helperData);
                    break;

                // Count:
                //  - IsErrorTypeTimeout
                case AvailablePartitionTestReportMetricType.ErrorPingTimeoutCount:
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsErrorTypeTimeout, helperData);
                    break;

                // Percentage: PacketLoss
                case AvailablePartitionTestReportMetricType.PacketLoss:
                    // Percentage and ratio measurements get the raw lost and sent counts so that
                    // the totals over many pings are weighted by packets, not by pings.
                    if(measurement is PercentageMeasurement || measurement is RatioSampledMeasurement)
                    {
                        List<int?> listRoundTripTimesMSec = _ping?.ListRoundTripTimes;
                        // A null ping gives a null list and SafeCount then gives 0, so no sample
                        // is added.
                        int packetsSent = listRoundTripTimesMSec.SafeCount();
                        if (0 < packetsSent)
                        {
                            int packetsLost = 0;
                            // A null round-trip entry marks a lost packet; for example [12, null,
                            // 15, null] gives 2 lost of 4 sent.
                            foreach (int? roundTripTimeMSec in listRoundTripTimesMSec)
                            {
                                if (!roundTripTimeMSec.HasValue)
                                    packetsLost++;
                            }

                            cmp = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement,
                                packetsLost, packetsSent, helperData);
                        }
                    }
                    else
                    {
                        // Other measurement kinds receive the ping's own packet loss percentage,
                        // which may be null.
                        cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                            _ping?.PacketLossPctNullable, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.PacketLoss_NoPercentage:
                    // Always uses the precomputed percentage, whatever the measurement kind.
                    cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        _ping?.PacketLossPctNullable, helperData);
                    break;

                // int: PacketSent
                case AvailablePartitionTestReportMetricType.TrafficSent:
                    // Adds the number of packets sent, or passes null when there is no ping.
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, _ping?.PacketsSent, helperData);
                    break;

                // int: PacketReceived
                case AvailablePartitionTestReportMetricType.TrafficReceived:
                    // Adds the number of packets that came back, or passes null when there is no
                    // ping.
                    cmp = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, _ping?.PacketsSentSuccess, helperData);
                    break;

                // Collection of ping packet time
                case AvailablePartitionTestReportMetricType.ClientRoundTripTimeMSec:
                    // Every non-null round-trip time is aggregated as its own sample rather than
                    // as one average per ping.
                    List<int?> list = _ping?.ListRoundTripTimes;
                    int count = list.SafeCount();
                    if (0 < count)
                    {
                        foreach (int? item in list)
                        {
                            // A lost packet adds long.MaxValue only for Apdex-based fields, where
                            // it counts as a worst-case sample; other fields ignore it.
                            if (item.HasValue)
                                cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement, item.Value, helperData);
                            else if (helperData.IsApdexBasedField) cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement, long.MaxValue, helperData);
                        }
                    }

                    break;

                // int (average)
                case AvailablePartitionTestReportMetricType.ClientRoundTripTimeMSec_Alternate:
                // These metrics use a single average round-trip time per ping.
                case AvailablePartitionTestReportMetricType.Total:
                case AvailablePartitionTestReportMetricType.TransactionStepTime:
                    cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        _ping?.RoundTripTimeMSecAvg, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.NetworkScore:
                    // Combines packet loss and average round-trip time into one score; a missing
                    // ping passes nulls to GenerateNetworkScore.
                    double? networkScore =
                        EndpointScoreUtilities.GenerateNetworkScore(_ping?.PacketLossPctNullable, _ping?.RoundTripTimeMSecAvgDouble);
                    cmp = GlimpseDetailsRecord.AggregateMeasurement(measurement, networkScore, helperData);
                    break;
            }
            return cmp;
        }

        /// <summary>
        /// Returns one value for the metric from this ping alone, mirroring AggregateMeasurement;
        /// unhandled metrics and ping-based metrics without a ping give null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;

            switch (metricType)
            {
                // bool: Availability

                // bool: HasError:True
                case AvailablePartitionTestReportMetricType.AvailabilityPct:
                    // Availability is 1 for a successful ping and 0 for a failed one.
                    value = HasError ? 0 : 1;
                    break;

                // bool: HasError:False
                case AvailablePartitionTestReportMetricType.AvailabilityConnectionPct:
                    // The reverse of AvailabilityPct: 1 for a failed ping and 0 for a successful
                    // one.
                    value = !HasError ? 0 : 1;
                    break;

                // int: PacketJitterMSec
                case AvailablePartitionTestReportMetricType.ClientJitter:
                    value = _ping?.Jitter;
                    break;

                // Count: HasError
                case AvailablePartitionTestReportMetricType.ErrorPingSuccessCount:
                    // Always 1, matching the unconditional increment in AggregateMeasurement.
                    value = 1;
                    break;

                case AvailablePartitionTestReportMetricType.ErrorPingCount:
                case AvailablePartitionTestReportMetricType.ErrorPingSuccessCount_Alternate:
                    value = HasError ? 1 : 0;
                    break;

                // Count:
                //  - IsErrorTypeConnection
                case AvailablePartitionTestReportMetricType.ErrorPingConnectionCount:
                    value = IsErrorTypeConnection ? 1 : 0;
                    break;

                // Count:
                //  - IsErrorTypeDns
                case AvailablePartitionTestReportMetricType.ErrorPingDnsCount:
                    value = IsErrorTypeDns ? 1 : 0;
                    break;

                // Count:
                //  - IsErrorTypeTimeout
                case AvailablePartitionTestReportMetricType.ErrorPingTimeoutCount:
                    value = IsErrorTypeTimeout ? 1 : 0;
                    break;

                // Percentage: PacketLoss
                case AvailablePartitionTestReportMetricType.PacketLoss:
                case AvailablePartitionTestReportMetricType.PacketLoss_NoPercentage:
                    // Both packet loss metrics return the precomputed percentage here, unlike
                    // AggregateMeasurement, which counts lost packets from the round-trip list.
                    value = _ping?.PacketLossPctNullable;
                    break;

                // int: PacketSent
                //  - Opposite of IncrementCounterMeasurement.
                case AvailablePartitionTestReportMetricType.TrafficSent:
                    value = _ping?.PacketsSent;
                    break;

                // int: PacketReceived
                //  - Opposite of IncrementCounterMeasurement.

                case AvailablePartitionTestReportMetricType.TrafficReceived:
                    value = _ping?.PacketsSentSuccess;
                    break;

                // Collection of ping packet time
                case AvailablePartitionTestReportMetricType.ClientRoundTripTimeMSec:
                    // A single average is returned here, while AggregateMeasurement feeds each
                    // round-trip sample separately.
                    value = _ping?.RoundTripTimeMSecAvgDouble;
                    break;

                // int (average)
                case AvailablePartitionTestReportMetricType.ClientRoundTripTimeMSec_Alternate:
                case AvailablePartitionTestReportMetricType.Total:
                case AvailablePartitionTestReportMetricType.TransactionStepTime:
                    value = _ping?.RoundTripTimeMSecAvg;
                    break;

                case AvailablePartitionTestReportMetricType.NetworkScore:
                    // Same calculation as the NetworkScore case in AggregateMeasurement, so the
                    // value and the aggregate agree.
                    value = EndpointScoreUtilities.GenerateNetworkScore(_ping?.PacketLossPctNullable, _ping?.RoundTripTimeMSecAvgDouble);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Maps a report or alert filter to the value this record groups under; dimensions not
        /// handled here go to the trace route record or the details record.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object key = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.Address:
                    key = Address;
                    break;

                case AvailableLightCustomReportNonDateKey.UserId:
                case AvailableLightCustomReportNonDateKey.GeographicRegionId:
                case AvailableLightCustomReportNonDateKey.ScreenResId:
                case AvailableLightCustomReportNonDateKey.ControlId:
                    //  x: These dimensions fields need to take the user into consideration.
                    key = delGenerateObject(this, filter);
                    break;

                case AvailableLightCustomReportNonDateKey.MonitorType:
                    // A fixed value is returned for every ping record, whatever the details record
                    // holds.
                    key = 6;
                    break;

                case AvailableLightCustomReportNonDateKey.PingErrorCode:
                    // The error code is turned into a dimension string using the GlimpsePing
                    // monitor type, not the details record's monitor type.
                    key = GlimpseDetailsRecord.GetErrorCodeDimensionString(AvailableMonitorType.GlimpsePing, ErrorCodeValue);
                    break;

                case AvailableLightCustomReportNonDateKey.PingSyntheticErrorType:
                    // The error type is stored as a byte, so keys match the enum's underlying
                    // values.
                    key = (byte)ErrorType;
                    break;

                case AvailableLightCustomReportNonDateKey.PingDetailFinalAddress:
                    // Uses the trace route end point when one exists, so this can differ from the
                    // Address dimension.
                    key = FinalAddress;
                    break;

                case AvailableLightCustomReportNonDateKey.URLOrDNS:
                case AvailableLightCustomReportNonDateKey.PingHostFinalAddress:
                case AvailableLightCustomReportNonDateKey.PingHostAddress:
                    // All three host-related dimensions group by host name, or by null when there
                    // is no ping.
                    key = Host;
                    break;

                case AvailableLightCustomReportNonDateKey.InstantaenousId:
                    // Non-positive ids leave the key null so that records without an instantaneous
                    // id are not grouped under 0.
                    long instantaenousId = InstantaneousId;
                    if (0 < instantaenousId)
                        key = instantaenousId;
                    break;

                case AvailableLightCustomReportNonDateKey.MonitorTypeId:
                    key = (byte)MonitorType;
                    break;

                case AvailableLightCustomReportNonDateKey.SonarNetworkDeviceId:
                    key = SonarNetworkDeviceId;
                    break;

                case AvailableLightCustomReportNonDateKey.TransactionStepIndex:
                    key = TransactionStepIndex;
                    break;

                default:
                    // The trace route record takes precedence; without one the details record
                    // resolves the key, and with no details record at all the key stays null.
                    GlimpseTraceRouteRecord traceRoute = _detailsRecord?.TraceRouteRecord;
                    if (null != traceRoute)
                        key = traceRoute.GetDimensionKey(filter, delGenerateObject);
                    else
                        key = _detailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
                    break;
            }

            return key;
        }
        #endregion Account Replication
    }
}
