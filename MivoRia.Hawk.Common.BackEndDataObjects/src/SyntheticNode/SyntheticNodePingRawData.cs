/*
 * Holds one stored ping test result and serves the same figures from whichever of three storage
 * forms it holds. Version 3 keeps a whole PingData in Ping. Version 2 keeps a clamped packet count
 * plus the round trip times of the successful packets. Version 1 and below keep only a loss
 * percentage and an average round trip time. Most properties check Ping first and fall back to the
 * legacy fields, and reporting, aggregation, macros, HTML and JSON/XML output are built on those
 * properties. The binary reader and writer pick the layout from the version byte, so both must
 * branch the same way on _versionPing.
 */
#region using...

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using static MivoRia.Hawk.Common.Interfaces.Calculations.Formulas;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Hawk data object of Data.SyntheticNodePingRawData table
    /// </summary>
    public class SyntheticNodePingRawData : BaseSyntheticNodeRawData,
        IEquatable<SyntheticNodePingRawData>, IRandomize
    {
        #region public

        #region constants

        /// <summary>
        /// Version written by new instances, since _versionPing starts at this value. Binary
        /// read/write, Randomize and Update treat any version at or above it as the PingData
        /// layout, 2 up to below it as the packet-array layout, and anything lower as the
        /// percentage/average layout.
        /// </summary>
        public const byte CurrentVersionValuePing = 3;
        public const string ClassName = "SyntheticNodePingRawData";
        /// <summary>
        /// Randomize parameter keys are the class name plus a dotted suffix, so a caller can
        /// override one value by putting an entry under that key in the parameters dictionary.
        /// </summary>
        public const string RandomizeVersionPingKey = ClassName + ".Version";

        #region randomizer parameter keys

        public const string RandomizeCountPacketsSentKey = ClassName + ".CountPacketsSent";
        public const string RandomizePacketLossPctKey = ClassName + ".PacketLossPct";
        public const string RandomizeRoundTripTimeMSecAvgKey = ClassName + ".RoundTripTimeMSecAvg";
        public const string RandomizeRoundTripTimeMSecKey = ClassName + ".RoundTripTimeMSec";

        #endregion

        #region Json keys

        /// <summary>
        /// Ping
        /// </summary>
        internal const string JsonKeyPing = "Ping";

        /// <summary>
        /// PacketLossPct
        /// </summary>
        internal const string JsonSubKeyPingPacketLossPct = "PacketLossPct";

        /// <summary>
        /// RoundTripTimeAvg
        /// </summary>
        internal const string JsonSubKeyPingRoundTripTimeMSecAvg = "RoundTripTimeAvg";

        #endregion

        #endregion

        #region adaptation

        /// <summary>
        /// Only used to store count packets sent in version 2 <= VersionPing
        /// Remaining round trip times can be retrieved and computed from Ping.ListRoundTripTimes
        /// </summary>
        public ushort[] ArrayRoundTripTimesMSecSuccess
        {
            // Builds the success array lazily from Ping only while the field is null. A value
            // already in the field (from a version 2 read, Randomize, Update or the setter) is
            // returned as is, and ClearLocal is what resets it.
            get
            {
                if (_arrayRoundTripTimesMSecSuccess == null)
                {
                    // With no Ping, or a Ping with zero successful packets, nothing is built and
                    // the getter returns null or the existing legacy array.
                    var countProbesSuccess = Ping?.PacketsSentSuccess ?? 0;
                    if (0 < countProbesSuccess)
                    {
                        // Computed value based on ping engineering algo
                        _arrayRoundTripTimesMSecSuccess = new ushort[countProbesSuccess];
                        // Copies the non-null round trip times in list order, capped at
                        // ushort.MaxValue. Example: list [12, null, 70000] with PacketsSentSuccess
                        // 2 gives [12, 65535]. The array length comes from PacketsSentSuccess, so
                        // the count of non-null entries is expected to fit within it.
                        var listRoundTripTimes = Ping.ListRoundTripTimes;
                        int count = listRoundTripTimes.Count;
                        int pingCount = 0;
                        for (int i = 0; i < count; ++i)
                        {
                            var value = listRoundTripTimes[i];
                            if (value.HasValue)
                                _arrayRoundTripTimesMSecSuccess[pingCount++] = (ushort) Math.Min(ushort.MaxValue, value.Value);
                        }
                    }
                }

                return _arrayRoundTripTimesMSecSuccess;
            }
            // Stores the array as given, with no copy and no clamping. CountPacketsSentSuccess,
            // Jitter and the averages use it only while Ping is null.
            set => _arrayRoundTripTimesMSecSuccess = value;
        }

        /// <summary>
        /// 0-byte.MaxValue may be adapted from int and set to private field if VersionPingSynthetic < 2
        /// </summary>
        public ushort CountPacketsSent
        {
            // A present Ping wins. The legacy byte count is used only when Ping is null.
            get
            {
                // VersionPing == 2
                var ping = Ping;
                return ping == null ? _countPacketsSent : ping.PacketsSent;
            }
            // Clamps to a byte before storing. Example: setting 300 stores 255. While Ping is set,
            // the getter ignores the stored value.
            set => _countPacketsSent = (byte) Math.Min(byte.MaxValue, value);
        }

        /// <summary>
        /// Without Ping, the success count is the length of the stored success array, so a version
        /// 2 record that lost every packet reports 0.
        /// </summary>
        public ushort CountPacketsSentSuccess
        {
            get
            {
                // VersionPing == 2
                if (Ping == null)
                    return (ushort) (_arrayRoundTripTimesMSecSuccess?.Length ?? 0);

                return Ping.PacketsSentSuccess;
            }
        }

        /// <summary>
        /// Returns the count of probes when Ping carries probe data, the packet count otherwise,
        /// and the legacy byte count when there is no Ping.
        /// </summary>
        public ushort CountProbesOrPacketsSent
        {
            get
            {
                // VersionPing == 1
                if (Ping == null)
                    return _countPacketsSent;

                if (!Ping.HasProbeData)
                    return Ping.PacketsSent;

                // VersionPing == 2
                return Ping.ProbeContainer.CountProbeTotal;
            }
        }

        /// <summary>
        /// Success counterpart of CountProbesOrPacketsSent: uses probe successes, then Ping packet
        /// successes, then the length of the legacy success array.
        /// </summary>
        public ushort CountProbesOrPacketsSentSuccess
        {
            get
            {
                // VersionPing == 1
                if (Ping == null)
                    return (ushort) (_arrayRoundTripTimesMSecSuccess?.Length ?? 0);

                if (!Ping.HasProbeData)
                    return Ping.PacketsSentSuccess;

                // VersionPing == 2
                return Ping.ProbeContainer.CountProbeSuccesses;
            }
        }

        /// <summary>
        /// Legacy jitter is recomputed from the stored success array on each call through
        /// PingData.ComputeJitter. No cache is kept.
        /// </summary>
        public double? Jitter
        {
            get
            {
                // VersionPing == 1
                if (Ping == null)
                    return PingData.ComputeJitter(_arrayRoundTripTimesMSecSuccess);

                // VersionPing == 2
                return Ping.Jitter;
            }
        }

        public float PacketLossPct
        {
            get
            {
                // Recomputes and caches the percentage whenever Ping exists, or when a legacy
                // packet count exists and the cache is still zero. A version 1 value read from
                // storage is returned untouched, because its packet count is 0.
                if (Ping != null || (_packetLossPct == 0f && 0 < _countPacketsSent))
                    _packetLossPct = (float) PacketLossPctDouble;

                return _packetLossPct;
            }
            set => _packetLossPct = value;
        }

        /// <summary>
        /// Exact loss from Ping when present. Otherwise it is derived from the legacy success array
        /// length against _countPacketsSent.
        /// </summary>
        public double PacketLossPctDouble
        {
            get
            {
                // VersionPing == 2
                if (Ping != null)
                    return Ping.PacketLossPct;

                // VersionPing == 1
                double packetLossPct = 0;
                // If success is not below sent (including both zero), loss stays 0. Otherwise the
                // formula result is rounded to three decimals.
                ushort packetsSent = CountPacketsSentSuccess;
                if (packetsSent < _countPacketsSent)
                    packetLossPct = Math.Round(PacketLossPercentageUShort(packetsSent, _countPacketsSent), 3);

                return packetLossPct;
            }
        }

        /// <summary>
        /// Internal setter. When it is non-null, most derived values read from it, and the legacy
        /// fields are ignored for counts and loss.
        /// </summary>
        public PingData Ping { get; internal set; }

        public int? RoundTripTimeMSecAvg
        {
            get
            {
                var roundTripTimeMSecAvgNullableFullPrecision = RoundTripTimeMSecAvgFullPrecision;
                // Rounds the cached double with Math.Round's default to-even rule. Example: 20.6
                // gives 21 and 20.5 gives 20. A null cache stays null.
                return !roundTripTimeMSecAvgNullableFullPrecision.HasValue ? (int?) null : (int) Math.Round(roundTripTimeMSecAvgNullableFullPrecision.Value);
            }
            // Setting null empties the cache, so the next read recomputes from Ping or the success
            // array through CacheRoundTripTime.
            set => RoundTripTimeMSecAvgFullPrecision = value.HasValue ? (double) value.Value : (double?) null;
        }

        public double? RoundTripTimeMSecAvgFullPrecision
        {
            get
            {
                // A null cache triggers recomputation on every read until a source yields a value.
                // A non-null cache is never refreshed here.
                if (!_roundTripTimeMSecAvg.HasValue)
                    CacheRoundTripTime();

                return _roundTripTimeMSecAvg;
            }
            set => _roundTripTimeMSecAvg = value;
        }

        public double? RoundTripTimeMSecAvgDouble
        {
            // VersionPing == 2
            get
            {
                // Prefers Ping's own average. The array fallback runs only when Ping is null or
                // returns no average.
                double? roundTripTimeMSecAvgDouble = Ping?.RoundTripTimeMSecAvgDouble;
                if (!roundTripTimeMSecAvgDouble.HasValue)
                {
                    // VersionPing == 1
                    ushort count = CountPacketsSentSuccess;
                    // Without Ping, count is the success array length, so the loop stays within
                    // the array. Example: [10, 20, 30] sums to 60 and averages 20.0. An empty or
                    // missing array leaves the result null.
                    if (0 < count)
                    {
                        int sum = 0;
                        for (ushort pingIndex = 0; pingIndex < count; ++pingIndex)
                            sum += _arrayRoundTripTimesMSecSuccess[pingIndex];

                        roundTripTimeMSecAvgDouble = (double) sum / count;
                    }
                }

                return roundTripTimeMSecAvgDouble;
            }
        }

        // Using the above properties instead of fields is a way to be assured that nothing gets out of synch.
        // Don't create additional functionality to sync. Portion of a hack
        public byte VersionPing
        {
            // The private setter is used only by Randomize. Binary reads and the copy constructor
            // write _versionPing directly, bypassing ValidateVersionForReading.
            get => _versionPing;

            private set => _versionPing = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePing);
        }

        #endregion

        #region BasePrimarySyntheticNodeTestResultsData

        /// <summary>
        /// Uses Ping's prioritized non-private address when available and falls back to the base
        /// AddressStruct otherwise.
        /// </summary>
        public override IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized
        {
            get
            {
                IPAddressStruct? addressStructFirstNonPrivateNetworkPrioritized = Ping?.AddressStructFirstNonPrivateNetworkPrioritized;
                return addressStructFirstNonPrivateNetworkPrioritized ?? AddressStruct;
            }
        }

        /// <summary>
        /// Without Ping, the record never reports reachable, even when legacy fields show
        /// successful packets.
        /// </summary>
        public override bool IsLastRecordReachable => Ping?.IsReachable ?? false;

        public override byte JsonVersion => 1;

        /// <summary>
        /// The base property is read-only in effect here: the value is always derived from
        /// CountProbesOrPacketsSent, and assignments are discarded.
        /// </summary>
        public override ushort PingPacketsSent
        {
            get => CountProbesOrPacketsSent;
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Same as PingPacketsSent: derived from CountProbesOrPacketsSentSuccess, with writes
        /// discarded.
        /// </summary>
        public override ushort PingPacketsSuccess
        {
            get => CountProbesOrPacketsSentSuccess;
            set
            {
                // Do nothing
            }
        }

        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                var availableFields = new List<AvailableLightCustomReportNonDateKey>
                {
                    AvailableLightCustomReportNonDateKey.PingTestNumberOfProbesPerTarget,
                    AvailableLightCustomReportNonDateKey.PingTestSchedulingIntervalMs,
                    AvailableLightCustomReportNonDateKey.PingTestBufferSizeB,
                    AvailableLightCustomReportNonDateKey.PingTestPacketDeliveryApdex
                };
                // Each call builds a new list with the ping-specific entries first, followed by
                // the base class entries.
                availableFields.AddRange(base.RegisteredDimensions);
                return availableFields;
            }
        }

        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var availableFields = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.HostsCountAttemptedToResolve,
                    AvailablePartitionTestReportMetricType.NumberOfProbes,
                    AvailablePartitionTestReportMetricType.PacketLossPct,
                    AvailablePartitionTestReportMetricType.PacketLossPct100,
                    AvailablePartitionTestReportMetricType.RoundTripTimeMs
                };
                // As with dimensions, returns a fresh list: ping metrics first, then base metrics.
                availableFields.AddRange(base.RegisteredMetrics);
                return availableFields;
            }
        }

        /// <summary>
        /// Reports the rounded average round trip time as this test's load time.
        /// </summary>
        public override int? TotalLoadTimePageMSec => RoundTripTimeMSecAvg;

        #endregion

        #endregion

        #region construct

        public SyntheticNodePingRawData()
        {
        }

        /// <summary>
        /// Copies the private fields rather than the properties, so the copy keeps the source's
        /// storage form and triggers no lazy computation or cache writes.
        /// </summary>
        public SyntheticNodePingRawData(SyntheticNodePingRawData copyFrom)
            : base(copyFrom)
        {
            // Values
            _versionPing = copyFrom._versionPing;
            _packetLossPct = copyFrom._packetLossPct;
            _roundTripTimeMSecAvg = copyFrom._roundTripTimeMSecAvg;
            _countPacketsSent = copyFrom._countPacketsSent;

            // Sub classes
            int count = copyFrom._arrayRoundTripTimesMSecSuccess?.Length ?? 0;
            if (0 < count)
            {
                // VersionPing == 1
                _arrayRoundTripTimesMSecSuccess = new ushort[count];
                for (int i = 0; i < count; ++i)
                    _arrayRoundTripTimesMSecSuccess[i] = copyFrom._arrayRoundTripTimesMSecSuccess[i];
            }

            // Ping is duplicated through the PingData copy constructor, not assigned by reference.
            var ping = copyFrom.Ping;
            if (ping != null)
            {
                // VersionPing == 2
                Ping = new PingData(ping);
            }
        }

        #endregion

        #region static

        /// <summary>
        /// Takes the base class parameters for version 16 first, then lets RandomizeUtility apply
        /// the ping version under RandomizeVersionPingKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Inherit from base class
            var parametersUse = BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersUse, CurrentVersionValuePing, RandomizeVersionPingKey);
        }

        #region static helper

        /// <summary>
        /// Attempts to convert loss percentage to counts of packets sent and failed packets.
        /// Implements normalized 5-packet based packet count, 20% failure. 75% Will result in packetsSent=20, packetsFailed=15.
        /// </summary>
        /// <param name="packetLossPct">The current calculated packet loss percentage</param>
        /// <param name="packetsSent">The number of packets sent</param>
        /// <param name="packetSentSuccess">The number of packets sent successfully</param>
        /// <returns>True if conversion is successful; false if conversion failed</returns>
        public static bool ConvertPacketLossPctToPackets(float packetLossPct, out byte packetsSent, out byte packetSentSuccess)
        {
            // The float is cast to byte, which truncates the fraction, and the result is capped at
            // 100. Example: 19.9 looks up index 19 and 150 looks up index 100. The lookup table
            // therefore needs 101 entries.
            var packetLossPctUse = Math.Min((byte) 100, (byte) packetLossPct);
            var tupleReferenceChangedType = ArrayPacketLossPctToPackets[packetLossPctUse];
            packetsSent = tupleReferenceChangedType.Item1;
            packetSentSuccess = tupleReferenceChangedType.Item2;

            // Entries of (0, 0) make this return false with zero outputs. Callers then skip the
            // percentage aggregation or the round trip time expansion.
            return 0 < packetsSent;
        }

        /// <summary>
        /// Writes nothing when the loss is null. The instance Write always passes a value, so the
        /// Ping object is always present for instances.
        /// </summary>
        public static void WritePing(IDictionary<string, JsonObject> dictionary, float? packetLossPct, int? roundTripTimeMSecAvg)
        {
            if (!packetLossPct.HasValue)
                return;

            var dictionaryPing = new Dictionary<string, JsonObject>();
            // The nested dictionary is attached before it is filled. It is the same reference, so
            // later additions appear in the output.
            dictionary[JsonKeyPing] = new JsonObject(dictionaryPing);

            dictionaryPing[JsonSubKeyPingPacketLossPct] = new JsonObject(packetLossPct.Value);
            if (roundTripTimeMSecAvg.HasValue)
                dictionaryPing[JsonSubKeyPingRoundTripTimeMSecAvg] = new JsonObject((long) roundTripTimeMSecAvg.Value);
        }

        public static void ReadPing(IDictionary<string, JsonObject> dictionary, out float? packetLossPct, out int? roundTripTimeMSecAvg)
        {
            packetLossPct = null;
            roundTripTimeMSecAvg = null;

            var dictionaryPing = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyPing);
            if (dictionaryPing != null)
            {
                // Only float-typed JSON values are accepted, passed through
                // MathUtility.ValidateDouble with 100.0 as a bound. A missing or differently typed
                // value leaves the output null.
                if (dictionaryPing.TryGetValue(JsonSubKeyPingPacketLossPct, out var jsonPacketLossPct) && jsonPacketLossPct.IsFloat)
                    packetLossPct = (float) MathUtility.ValidateDouble(jsonPacketLossPct.FloatObject, 100.0, Double.MinValue);

                // Only integer-typed values are accepted for the average. Anything else leaves it
                // null.
                if (dictionaryPing.TryGetValue(JsonSubKeyPingRoundTripTimeMSecAvg, out var jsonRoundTripTimeMSecAvg) && jsonRoundTripTimeMSecAvg.IsInteger)
                    roundTripTimeMSecAvg = MathUtility.ValidateInt(jsonRoundTripTimeMSecAvg.IntegerObject, Int32.MaxValue, Int32.MinValue);
            }
        }

        public static void WritePing(XmlNode parent, XmlDocument document, float? packetLossPct, int? roundTripTimeMSecAvg)
        {
            if (!packetLossPct.HasValue)
                return;

            var ping = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyPing);
            // The loss is written as invariant-culture text with one decimal. Example: 12.345
            // becomes "12.3", so XML round trips lose precision beyond one decimal.
            XmlUtility.GetXmlNodeForWritingValue(ping, document, JsonSubKeyPingPacketLossPct, packetLossPct.Value.ToString("f1", System.Globalization.CultureInfo.InvariantCulture));
            if (roundTripTimeMSecAvg.HasValue)
                XmlUtility.GetXmlNodeForWritingValue(ping, document, JsonSubKeyPingRoundTripTimeMSecAvg, roundTripTimeMSecAvg.Value);
        }

        public static void ReadPing(XmlNode parent, out float? packetLossPct, out int? roundTripTimeMSecAvg)
        {
            packetLossPct = null;
            roundTripTimeMSecAvg = null;

            var ping = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPing);
            if (ping != null)
            {
                // Each child is read only if present, so a missing node leaves its output null.
                // The loss value goes through GetXmlNodeFloat with a 100.0f argument.
                XmlNode child = XmlUtility.GetXmlNodeForReading(ping, JsonSubKeyPingPacketLossPct);
                if (child != null)
                    packetLossPct = XmlUtility.GetXmlNodeFloat(child, 100.0f);

                child = XmlUtility.GetXmlNodeForReading(ping, JsonSubKeyPingRoundTripTimeMSecAvg);
                if (child != null)
                    roundTripTimeMSecAvg = XmlUtility.GetXmlNodeInt(child);
            }
        }

        #endregion

        #endregion

        #region Clone

        /// <summary>
        /// Cloning goes through the copy constructor, so Ping and the success array are duplicated,
        /// not shared.
        /// </summary>
        public override object Clone() => new SyntheticNodePingRawData(this);

        #endregion

        #region IBinaryFileStorable

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // ValidateVersionForWriting takes the field by ref and may change it. The branch below
            // uses the possibly updated value, and the byte written first must stay first because
            // ReadNoEndOfRecord branches on it.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPing, CurrentVersionValuePing));
            if (CurrentVersionValuePing <= _versionPing)
            {
                // VersionPing == 3
                BinaryFileUtility.WriteObject(writer, Ping);
            }
            else if (2 <= _versionPing)
            {
                // VersionPing == 2
                writer.Write(_countPacketsSent);

                // At most 255 round trip times are written, matching the byte count prefix.
                // Example: a 300-item array writes 255 entries.
                byte countItemsArrayRoundTripTimesMSecSuccess = (byte) Math.Min(byte.MaxValue, _arrayRoundTripTimesMSecSuccess?.Length ?? 0);
                writer.Write(countItemsArrayRoundTripTimesMSecSuccess);
                for (byte pingIndex = 0; pingIndex < countItemsArrayRoundTripTimesMSecSuccess; pingIndex++)
                    writer.Write(_arrayRoundTripTimesMSecSuccess[pingIndex]);
            }
            else
            {
                // VersionPing == 1
                writer.Write(_packetLossPct);
                // Goes through the RoundTripTimeMSecAvg property, so a null cache is computed
                // before writing.
                BinaryFileUtility.WriteNullable(writer, RoundTripTimeMSecAvg);
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // The version byte must be read before ClearLocal and the branch. ClearLocal leaves
            // _versionPing alone, so the branch sees the stored version.
            _versionPing = reader.ReadByte();
            // Resets every ping field so values from earlier contents of this instance cannot
            // survive into the new record.
            ClearLocal();
            if (CurrentVersionValuePing <= _versionPing)
            {
                // VersionPing == 3
                PingData ping = null;
                // ReadObject may leave the reference null, in which case Ping stays null after
                // ClearLocal.
                BinaryFileUtility.ReadObject(reader, ref ping, false);
                Ping = ping;
            }
            else if (2 <= _versionPing)
            {
                // VersionPing == 2
                _countPacketsSent = reader.ReadByte();

                var countArrayRoundTripTimesMsecSuccess = reader.ReadByte();
                // A zero count leaves the success array null rather than empty, matching what
                // ClearLocal set.
                if (0 < countArrayRoundTripTimesMsecSuccess)
                {
                    _arrayRoundTripTimesMSecSuccess = new ushort[countArrayRoundTripTimesMsecSuccess];
                    for (byte pingIndex = 0; pingIndex < countArrayRoundTripTimesMsecSuccess; ++pingIndex)
                        _arrayRoundTripTimesMSecSuccess[pingIndex] = reader.ReadUInt16();
                }
            }
            else
            {
                // VersionPing == 1
                _packetLossPct = reader.ReadSingle();
                BinaryFileUtility.ReadNullable(reader, out int? roundTripTimeMSecAvg);
                _roundTripTimeMSecAvg = roundTripTimeMSecAvg;
            }
        }

        #endregion

        #region IStorable

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            // Writes through the properties, so a record with Ping stores its computed loss and
            // average rather than raw fields.
            SyntheticNodePingRawData.WritePing(dictionary, PacketLossPct, RoundTripTimeMSecAvg);
        }

        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            SyntheticNodePingRawData.ReadPing(dictionary, out float? packetLossPct, out int? roundTripTimeMSecAvg);
            _roundTripTimeMSecAvg = roundTripTimeMSecAvg;
            // A missing loss value becomes 0 here, while the XML reader below keeps the existing
            // value.
            _packetLossPct = packetLossPct ?? default;
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            SyntheticNodePingRawData.WritePing(parent, document, PacketLossPct, RoundTripTimeMSecAvg);
        }

        /// <summary>
        /// Unlike the JSON reader, the average is always overwritten (null if absent), but the loss
        /// is replaced only when the XML contains it.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            SyntheticNodePingRawData.ReadPing(parent, out float? packetLossPct, out int? roundTripTimeMSecAvg);

            _roundTripTimeMSecAvg = roundTripTimeMSecAvg;

            if (packetLossPct.HasValue)
                _packetLossPct = packetLossPct.Value;
        }

        #endregion

        #region IEquatable

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // Any other subtype, or null, compares unequal.
            return other is SyntheticNodePingRawData overrideOther && this.Equals(overrideOther);
        }

        public bool Equals(SyntheticNodePingRawData other)
        {
            // Despite the name, useXml is true when either side was read from binary. Only then
            // are the version and the layout-specific stored fields compared.
            bool useXml = IsReadFromBinary || other.IsReadFromBinary;
            // With binary data, version 3 requires equal Ping objects, and version 2 or higher
            // also requires equal packet counts and success arrays. The trailing clause compares
            // rounded averages and losses to one decimal, matching XML's "f1" text, and is skipped
            // only for binary records above version 2.
            return
                base.Equals(other) &&
                (!useXml ||
                 _versionPing.Equals(other._versionPing) &&
                 (_versionPing < CurrentVersionValuePing || ObjectUtility.Equals(Ping, other.Ping)) &&
                 (_versionPing < 2 || _countPacketsSent.Equals(other._countPacketsSent) && ObjectUtility.Equals(_arrayRoundTripTimesMSecSuccess, other._arrayRoundTripTimesMSecSuccess))) &&
                (useXml && _versionPing > 2 || ObjectUtility.Equals(RoundTripTimeMSecAvg, other.RoundTripTimeMSecAvg) &&
                 Math.Round(_packetLossPct, 1).Equals(Math.Round(other._packetLossPct, 1)));
        }

        #endregion

        #region IRandomize

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // The version comes from the parameters, so one call can produce any of the three
            // layouts.
            VersionPing = parameters.RandomByte(RandomizeVersionPing);
            if (CurrentVersionValuePing <= _versionPing)
            {
                // Version 3 delegates all values to a randomized PingData. The legacy fields stay
                // as left by any earlier calls.
                Ping = RandomizeUtility.RandomizeObject<PingData>(parameters);
            }
            else if (2 <= _versionPing)
            {
                _countPacketsSent = parameters.RandomByte(RandomizeCountPacketsSent);
                if (0 < _countPacketsSent)
                {
                    float packetLossPct = parameters.RandomFloat(RandomizePacketLossPct);
                    // Success is the sent count scaled by the remaining percentage and rounded to
                    // even. Example: 5 sent at 30 percent loss gives 3.5, rounded to 4. A loss of
                    // zero or less keeps all packets successful.
                    byte countPacketsSentSuccess = 0f < packetLossPct ? (byte) Math.Round(_countPacketsSent * (100.0f - packetLossPct) / 100.0f) : _countPacketsSent;
                    if (0 < countPacketsSentSuccess)
                    {
                        _arrayRoundTripTimesMSecSuccess = new ushort[countPacketsSentSuccess];
                        for (byte pingIndex = 0; pingIndex < countPacketsSentSuccess; ++pingIndex)
                        {
                            _arrayRoundTripTimesMSecSuccess[pingIndex] = parameters.RandomUShort(RandomizeRoundTripTimeMSec);
                        }
                    }
                }
            }
            else
            {
                // Version 1 stores only an average and a loss rounded to one decimal, matching the
                // XML text precision used in Equals.
                _roundTripTimeMSecAvg = parameters.RandomInt(RandomizeRoundTripTimeMSecAvg);
                _packetLossPct = (float) Math.Round(parameters.RandomFloat(RandomizePacketLossPct), 1);
            }
        }

        #endregion

        #region Helper

        public override void Clear()
        {
            base.Clear();
            // ClearLocal runs after base.Clear and leaves _versionPing unchanged, so a cleared
            // object keeps its layout version.
            ClearLocal();
        }

        private void ClearLocal()
        {
            _arrayRoundTripTimesMSecSuccess = null;
            _countPacketsSent = 0;
            _packetLossPct = 0;
            Ping = null;
            _roundTripTimeMSecAvg = null;
        }

        /// <summary>
        /// Ignores data that is not a ping result or has no Ping. In that case, even the base
        /// update and the debug flag are skipped.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            if (!(data is SyntheticNodePingTestResultsData syntheticNodePingTestResultsData))
                return;

            var ping = syntheticNodePingTestResultsData.Ping;
            if (ping == null)
                return;

            base.Update(data, useTransactionValue);
            IsDebugOnErrorData = syntheticNodePingTestResultsData.IsDebugOnErrorData;

            // Clears the ping fields before refilling them, so only the layout for the current
            // _versionPing is populated. A version below 2 gets nothing from the incoming Ping
            // here.
            ClearLocal();

            if (CurrentVersionValuePing <= _versionPing)
            {
                // VersionPing == 3
                Ping = new PingData(ping);
            }
            else if (2 <= _versionPing)
            {
                // VersionPing == 2
                var listPingData = ping.ListRoundTripTimes;
                // The packet count is capped at 255, and only that many list entries are scanned.
                // Example: 300 results yield a count of 255, and later entries are ignored.
                _countPacketsSent = (byte) Math.Min(byte.MaxValue, listPingData?.Count ?? 0);
                if (0 < _countPacketsSent)
                {
                    List<ushort> listArrayRoundTripTimesMSecSuccess = new List<ushort>(_countPacketsSent);
                    for (byte probeIndex = 0; probeIndex < _countPacketsSent; ++probeIndex)
                    {
                        var pingData = listPingData[probeIndex];
                        if (pingData != null)
                        {
                            // Each present round trip time is clamped into 0 to 65535 before
                            // narrowing. Null entries are treated as lost and skipped.
                            listArrayRoundTripTimesMSecSuccess.Add((ushort) Math.Min(65535, Math.Max(0, pingData.Value)));
                        }
                    }

                    // If no packet succeeded, the array is left null instead of empty, matching
                    // the null-means-none convention used by the readers.
                    _arrayRoundTripTimesMSecSuccess = 0 < listArrayRoundTripTimesMSecSuccess.Count ? listArrayRoundTripTimesMSecSuccess.ToArray() : null;
                }
            }
        }

        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.PingTestSchedulingIntervalMs:
                    var value = Ping?.ContinuousFrequencyMSec ?? 0;
                    // A missing Ping or a zero interval yields null, so such records have no key
                    // for this dimension.
                    return value == 0 ? (object) null : value;
                default:
                    return base.GetDimensionKey(filter, delGenerateObject);
            }
        }

        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.HostsCountAttemptedToResolve:
                    // Without Ping, the host count is 0 rather than null.
                    value = (ushort?) Ping?.CountAddresses ?? 0;
                    break;
                case AvailablePartitionTestReportMetricType.NumberOfProbes:
                    value = CountProbesOrPacketsSent;
                    break;
                case AvailablePartitionTestReportMetricType.RoundTripJitterMs:
                    value = Jitter;
                    break;
                case AvailablePartitionTestReportMetricType.PacketLossPct:
                case AvailablePartitionTestReportMetricType.PacketLossPct100:
                    value = PacketLossPct;
                    break;
                case AvailablePartitionTestReportMetricType.RoundTripTimeMsAvg:
                case AvailablePartitionTestReportMetricType.RoundTripTimeMs:
                case AvailablePartitionTestReportMetricType.RoundTripTimeMsAvgInEitherDirectionInternetBackend:
                    value = RoundTripTimeMSecAvg;
                    break;
                case AvailablePartitionTestReportMetricType.ExperienceScore:
                    // Records with neither Ping nor a legacy packet count score 0. The others are
                    // scored from the loss and the unrounded average.
                    value = Ping != null || 0 < _countPacketsSent ? SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(PacketLossPct, RoundTripTimeMSecAvgFullPrecision) : 0.0;
                    break;
                default:
                    value = base.GetMetricValue(metricType, helperData);
                    break;
            }

            return value;
        }

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = true;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.HostsCountAttemptedToResolve:
                    AggregateMeasurement(measurement, (ushort?) Ping?.CountAddresses ?? 0);
                    break;
                case AvailablePartitionTestReportMetricType.NumberOfProbes:
                    AggregateMeasurement(measurement, CountProbesOrPacketsSent);
                    break;
                case AvailablePartitionTestReportMetricType.RoundTripJitterMs:
                    AggregateMeasurement(measurement, Jitter);
                    break;
                case AvailablePartitionTestReportMetricType.PacketLossPct:
                    // Percentage measurements need numerator and denominator counts. They are
                    // taken exactly from Ping, from the legacy counts, or from the lookup table as
                    // a last resort.
                    if (measurement is PercentageMeasurement)
                    {
                        if (Ping != null)
                        {
                            AggregatePercentageMeasurement(measurement, Ping.PacketsSentFailure, Ping.PacketsSent);
                        }
                        else if (0 < _countPacketsSent)
                        {
                            // Imprecise adaptation
                            AggregatePercentageMeasurement(measurement, (ushort) (_countPacketsSent - CountPacketsSentSuccess), _countPacketsSent);
                        }
                        else
                        {
                            // Imprecise algorithmic computation from packetLossPct float
                            result = ConvertPacketLossPctToPackets(_packetLossPct, out byte packetsSent, out byte packetsSentSuccess);
                            // When the table has no entry for the truncated percentage, nothing is
                            // aggregated and false is returned.
                            if (result)
                                AggregatePercentageMeasurement(measurement, packetsSent - packetsSentSuccess, packetsSent);
                        }
                    }
                    else
                    {
                        // Non-percentage measurements get a value only when a packet count is
                        // known through CountPacketsSent. Otherwise nothing is added and the
                        // result stays true.
                        if (0 < CountPacketsSent)
                            AggregateMeasurement(measurement, Ping != null || 0 < _countPacketsSent ? PacketLossPctDouble : _packetLossPct);
                    }

                    break;
                case AvailablePartitionTestReportMetricType.PacketLossPct100:
                    if (0 < CountPacketsSent)
                        AggregateMeasurement(measurement, Ping != null || 0 < _countPacketsSent ? PacketLossPctDouble : _packetLossPct);
                    break;
                case AvailablePartitionTestReportMetricType.RoundTripTimeMsAvg:
                case AvailablePartitionTestReportMetricType.RoundTripTimeMs:
                case AvailablePartitionTestReportMetricType.RoundTripTimeMsAvgInEitherDirectionInternetBackend:
                    // For Apdex-based fields, lost packets count as long.MaxValue samples so they
                    // rank as the slowest. Other fields aggregate only successful times.
                    bool isApdexBasedField = helperData.IsApdexBasedField;
                    if (Ping != null)
                    {
                        var listRoundTripTimes = Ping.ListRoundTripTimes;
                        for (int i = 0, count = listRoundTripTimes?.Count ?? 0; i < count; ++i)
                        {
                            var roundTripTime = listRoundTripTimes[i];
                            if (roundTripTime.HasValue)
                                measurement.Aggregate(roundTripTime.Value);
                            else if (isApdexBasedField)
                                measurement.Aggregate(long.MaxValue);
                        }
                    }
                    else if (0 < _countPacketsSent)
                    {
                        // For Apdex, the loop runs to the total sent, otherwise to the success
                        // count. Example: 5 sent with 3 successes aggregates three times plus two
                        // long.MaxValue samples. Zero iterations return false.
                        int countPacketsSentMax = isApdexBasedField ? CountPacketsSent : CountPacketsSentSuccess;
                        result = 0 < countPacketsSentMax;
                        if (result)
                        {
                            ushort countPacketsSentSuccess = CountPacketsSentSuccess;
                            for (byte pingIndex = 0; pingIndex < countPacketsSentMax; ++pingIndex)
                            {
                                if (pingIndex < countPacketsSentSuccess)
                                    measurement.Aggregate(_arrayRoundTripTimesMSecSuccess[pingIndex]);
                                else
                                    measurement.Aggregate(long.MaxValue);
                            }
                        }
                    }
                    else
                    {
                        var roundTripTimeMSecAvg = RoundTripTimeMSecAvg;
                        if (roundTripTimeMSecAvg.HasValue || isApdexBasedField)
                        {
                            // Imprecise algorithmic computation from packetLossPct float
                            result = ConvertPacketLossPctToPackets(_packetLossPct, out byte packetsSent, out byte packetsSentSuccess);
                            if (result)
                            {
                                // If the average is null here, isApdexBasedField was the only
                                // reason the block was entered. In that case only the lost
                                // packets are aggregated.
                                if (roundTripTimeMSecAvg.HasValue)
                                {
                                    int roundTripTimeMSecAvgValue = roundTripTimeMSecAvg.Value;
                                    for (byte pingIndex = 0; pingIndex < packetsSentSuccess; ++pingIndex)
                                        measurement.Aggregate(roundTripTimeMSecAvgValue);
                                }

                                if (isApdexBasedField)
                                {
                                    for (byte pingIndex = packetsSentSuccess; pingIndex < packetsSent; ++pingIndex)
                                        measurement.Aggregate(long.MaxValue);
                                }
                            }
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricType.ExperienceScore:
                {
                    double aggregationValue = 0;
                    if (Ping != null || _countPacketsSent > 0)
                    {
                        // Same scoring as GetMetricValue, and this case always reports true.
                        aggregationValue = SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(PacketLossPct, RoundTripTimeMSecAvgFullPrecision);
                    }

                    measurement.Aggregate(aggregationValue);
                    result = true;
                    break;
                }
                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return result;
        }

        #endregion

        #region Macro

        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;

            // Keywords are matched case-insensitively, and the lowered keyword is also what the
            // base class receives.
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "pingpacketlosspct":
                    // Rounds to even, then formats with the current culture. Example: 2.5 becomes
                    // "2".
                    result = Math.Round(PacketLossPct).ToString();
                    break;
                case "pingroundtriptimeavg":
                    var value = RoundTripTimeMSecAvg;
                    result = value.HasValue ? value.Value.ToString() : string.Empty;
                    break;
                case "jitter":
                    var valueJitterNullable = Jitter;
                    result = valueJitterNullable.HasValue ? valueJitterNullable.Value.ToString() : string.Empty;
                    break;
                default:
                    // The base's boolean result is ignored. Success is judged only by whether it
                    // set result to non-null.
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            // Known keywords always succeed, even with an empty string for a missing average or
            // jitter.
            return result != null;
        }

        #endregion

        #region HTML

        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            // The three header cells must stay in the same order as the cells written by
            // GetMonitorContentAdditional.
            htmlWriter.Th("Count-Packets-Sent")
                .Th("Packet-Loss-Pct")
                .Th("Round-Trip-Time-Avg");

            return htmlWriter.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            var roundTripTimeMSecAvg = RoundTripTimeMSecAvg;
            // Cells use invariant culture: loss with two decimals (7.5 gives "7.50") and the
            // average with group separators and no decimals (1234 gives "1,234"). A missing
            // average is shown as a non-breaking space so the cell still renders.
            htmlWriter.Td(Ping?.PacketsSent ?? _countPacketsSent)
            .Td(PacketLossPct.ToString("n2", System.Globalization.CultureInfo.InvariantCulture))
            .Td(roundTripTimeMSecAvg.HasValue ? roundTripTimeMSecAvg.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;"); // ping.avg

            return htmlWriter.ToString();
        }

        #endregion

        #region private

        #region randomizer parameters

        /// <summary>
        /// Built from the public key constants above, so parameter dictionaries can override them
        /// by key. They are read only in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionPing = new RandomizeParameter(RandomizeVersionPingKey, CurrentVersionValuePing);
        private static readonly RandomizeParameter RandomizeCountPacketsSent = new RandomizeParameter(RandomizeCountPacketsSentKey, 3, 5, 5, 5, 5, 10);
        private static readonly RandomizeParameter RandomizePacketLossPct = new RandomizeParameter(RandomizePacketLossPctKey, 1, 10);
        private static readonly RandomizeParameter RandomizeRoundTripTimeMSecAvg = new RandomizeParameter(RandomizeRoundTripTimeMSecAvgKey, 1, 10);
        private static readonly RandomizeParameter RandomizeRoundTripTimeMSec = new RandomizeParameter(RandomizeRoundTripTimeMSecKey, 1, 100);

        #endregion

        /// <summary>
        /// Starts at the current version, so new or cleared instances use the PingData layout
        /// unless a binary read or Randomize sets another.
        /// </summary>
        private byte _versionPing = CurrentVersionValuePing;
        /// <summary>
        /// Holds the loss for version 1 data and also acts as the cache written by the
        /// PacketLossPct getter.
        /// </summary>
        private float _packetLossPct;

        // Adapted to Packets.Round_Trip_Time_Ms int? when VersionPing == 2
        private double? _roundTripTimeMSecAvg;
        /// <summary>
        /// Legacy total packet count, at most 255. A value of 0 is read as "no legacy counts" by
        /// PacketLossPct, GetMetricValue and AggregateMeasurement.
        /// </summary>
        private byte _countPacketsSent;
        private ushort[] _arrayRoundTripTimesMSecSuccess;

        // Assumes packetsSent is, at most, 20
        private static readonly (byte, byte)[] ArrayPacketLossPctToPackets =
        {
            (5, 5), (0, 0), (0, 0), (0, 0), (0, 0), (20, 19),
            (0, 0), (0, 0), (0, 0), (0, 0), (20, 18), (0, 0), (0, 0), (0, 0), (0, 0), (20, 17), (0, 0), (0, 0), (0, 0), (0, 0), (5, 4),
            (0, 0), (0, 0), (0, 0), (0, 0), (20, 15), (0, 0), (0, 0), (0, 0), (0, 0), (20, 14), (0, 0), (0, 0), (3, 2), (0, 0), (20, 13),
            (0, 0), (0, 0), (0, 0), (0, 0), (5, 3), (0, 0), (0, 0), (0, 0), (0, 0), (20, 11), (0, 0), (0, 0), (0, 0), (0, 0), (20, 10), (0, 0), (0, 0), (0, 0), (0, 0), (20, 9),
            (0, 0), (0, 0), (0, 0), (0, 0), (5, 2), (0, 0), (0, 0), (0, 0), (0, 0), (20, 7), (3, 1), (0, 0), (0, 0), (0, 0), (20, 6), (0, 0), (0, 0), (0, 0), (0, 0), (20, 5), (0, 0), (0, 0), (0, 0), (0, 0),
            (5, 1), (0, 0), (0, 0), (0, 0), (0, 0), (20, 3), (0, 0), (0, 0), (0, 0), (0, 0), (20, 2), (0, 0), (0, 0), (0, 0), (0, 0), (20, 1), (0, 0), (0, 0), (0, 0), (0, 0), (5, 0)
        };

        #region data

        /// <summary>
        /// Fills the average cache only when a source yields a value, so a null result keeps later
        /// reads recomputing.
        /// </summary>
        private void CacheRoundTripTime()
        {
            var roundTripTimeMSecAvgDouble = RoundTripTimeMSecAvgDouble;
            if (roundTripTimeMSecAvgDouble.HasValue)
                _roundTripTimeMSecAvg = roundTripTimeMSecAvgDouble.Value;
        }

        #endregion

        #endregion
    }
}
