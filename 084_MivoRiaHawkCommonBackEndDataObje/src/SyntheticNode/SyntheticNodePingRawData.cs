/*
 * Holds the ping result for one synthetic node record in one of three stored layouts, chosen by
 * _versionPing. Version 3 keeps a full PingData, version 2 keeps a packet count plus the
 * successful round trip times, and older versions keep only a loss percentage and an average.
 * Properties prefer Ping when it is set, fall back to the local fields, and cache the derived loss
 * and average in those fields. Binary read and write, Randomize, Update and Equals all branch on
 * the same version thresholds, and the binary read and Update call ClearLocal first so fields from
 * another layout do not linger. Metrics, aggregation, macros and the monitor HTML all read through
 * these properties, and a lookup table rebuilds packet counts when only a bare loss percentage is
 * stored.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.Calculations;

#endregion Using

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The partition data read from a file specific to a synthetic node
    /// </summary>
    public class SyntheticNodePingRawData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodePingRawData>, IRandomize
    {
        #region Constants And Read Only Members

        /// <summary>
        /// Most recent version number used as constant
        /// </summary>
        public const byte CurrentVersionValuePing = 3;

        #region Keys

        /// <summary>
        /// Class name as constant
        /// </summary>
        public const string ClassName = "SyntheticNodePingRawData";

        /// <summary>
        /// Randomize version key as constant
        /// </summary>
        public const string RandomizeVersionPingKey = "SyntheticNodePingRawData.Version";

        /// <summary>
        /// Count packet sent randomize parameter key as constant
        /// </summary>
        public const string RandomizeCountPacketsSentKey = "SyntheticNodePingRawData.CountPacketsSent";

        /// <summary>
        /// Packet loss percentage randomize parameter key as constant
        /// </summary>
        public const string RandomizePacketLossPctKey = "SyntheticNodePingRawData.PacketLossPct";

        /// <summary>
        /// Round trip time average randomize parameter key as constant
        /// </summary>
        public const string RandomizeRoundTripTimeMSecAvgKey = "SyntheticNodePingRawData.RoundTripTimeMSecAvg";

        /// <summary>
        /// Round trip times randomize parameter key as constant
        /// </summary>
        public const string RandomizeRoundTripTimeMSecKey = "SyntheticNodePingRawData.RoundTripTimeMSec";

        #endregion Keys

        #region Json

        /// <summary>
        /// JSON root key for ping as constant
        /// </summary>
        internal const string JsonKeyPing = "Ping";

        /// <summary>
        /// JSON sub key for ping for packet loss percentage as constant
        /// </summary>
        internal const string JsonSubKeyPingPacketLossPct = "PacketLossPct";

        /// <summary>
        /// JSON sub key for ping for round trip time average in ms as constant
        /// </summary>
        internal const string JsonSubKeyPingRoundTripTimeMSecAvg = "RoundTripTimeAvg";

        #endregion Json

        #region Randomize

        /// <summary>
        /// Version randomize parameter as static
        /// </summary>
        static readonly RandomizeParameter RandomizeVersionPing =
            new RandomizeParameter(RandomizeVersionPingKey, CurrentVersionValuePing);

        /// <summary>
        /// Count packets randomize parameter as static
        /// </summary>
        static readonly RandomizeParameter RandomizeCountPacketsSent =
            new RandomizeParameter(RandomizeCountPacketsSentKey, 3, 5, 5, 5, 5, 10);

        /// <summary>
        /// Packet loss percentage randomize parameter as static
        /// </summary>
        static readonly RandomizeParameter RandomizePacketLossPct =
            new RandomizeParameter(RandomizePacketLossPctKey, 1, 10);

        /// <summary>
        /// Round trip time average randomize parameter as static
        /// </summary>
        static readonly RandomizeParameter RandomizeRoundTripTimeMSecAvg =
            new RandomizeParameter(RandomizeRoundTripTimeMSecAvgKey, 1, 10);

        /// <summary>
        /// Round trip times randomize parameter as static
        /// </summary>
        static readonly RandomizeParameter RandomizeRoundTripTimeMSec =
            new RandomizeParameter(RandomizeRoundTripTimeMSecKey, 1, 100);

        #endregion Randomize

        /// <summary>
        /// Array that converts the overall average packet loss percentage into the number of packets sent and number of packets sent success
        /// </summary>
        static readonly (byte packetsSent, byte packetSuccess)[] ArrayPacketLossPctToPackets =
            {
                // packetloss%: success/sent
                (5, 5),     //    0%: 100/100
                (0, 0),     //    1%: 
                (0, 0),     //    2%: 
                (0, 0),     //    3%: 
                (0, 0),     //    4%: 
                (20, 19),   //    5%: 95/100
                (0, 0),     //    6%: 
                (0, 0),     //    7%: 
                (0, 0),     //    8%: 
                (0, 0),     //    9%: 
                (20, 18),   //   10%: 90/100
                (0, 0),     //   11%: 
                (0, 0),     //   12%: 
                (0, 0),     //   13%: 
                (0, 0),     //   14%: 
                (20, 17),   //   15%: 85/100
                (0, 0),     //   16%: 
                (0, 0),     //   17%: 
                (0, 0),     //   18%: 
                (0, 0),     //   19%: 
                (5, 4),     //   20%: 80/100
                (0, 0),     //   21%: 
                (0, 0),     //   22%: 
                (0, 0),     //   23%: 
                (0, 0),     //   24%: 
                (20, 15),   //   25%: 75/100
                (0, 0),     //   26%: 
                (0, 0),     //   27%: 
                (0, 0),     //   28%: 
                (0, 0),     //   29%: 
                (20, 14),   //   30%: 70/100
                (0, 0),     //   31%: 
                (0, 0),     //   32%: 
                (3, 2),     //   33%: 67/100
                (0, 0),     //   34%: 
                (20, 13),   //   35%: 65/100
                (0, 0),     //   36%: 
                (0, 0),     //   37%: 
                (0, 0),     //   38%: 
                (0, 0),     //   39%: 
                (5, 3),     //   40%: 60/100
                (0, 0),     //   41%: 
                (0, 0),     //   42%: 
                (0, 0),     //   43%: 
                (0, 0),     //   44%: 
                (20, 11),   //   45%: 55/100
                (0, 0),     //   46%: 
                (0, 0),     //   47%: 
                (0, 0),     //   48%: 
                (0, 0),     //   49%: 
                (20, 10),   //   50%: 50/100
                (0, 0),     //   51%: 
                (0, 0),     //   52%: 
                (0, 0),     //   53%: 
                (0, 0),     //   54%: 
                (20, 9),    //   55%: 45/100
                (0, 0),     //   56%: 
                (0, 0),     //   57%: 
                (0, 0),     //   58%: 
                (0, 0),     //   59%: 
                (5, 2),     //   60%: 40/100
                (0, 0),     //   61%: 
                (0, 0),     //   62%: 
                (0, 0),     //   63%: 
                (0, 0),     //   64%: 
                (20, 7),    //   65%: 35/100
                (3, 1),     //   66%: 33/100
                (0, 0),     //   67%: 
                (0, 0),     //   68%: 
                (0, 0),     //   69%: 
                (20, 6),    //   70%: 30/100
                (0, 0),     //   71%: 
                (0, 0),     //   72%: 
                (0, 0),     //   73%: 
                (0, 0),     //   74%: 
                (20, 5),    //   75%: 25/100
                (0, 0),     //   76%: 
                (0, 0),     //   77%: 
                (0, 0),     //   78%: 
                (0, 0),     //   79%: 
                (5, 1),     //   80%: 20/100
                (0, 0),     //   81%: 
                (0, 0),     //   82%: 
                (0, 0),     //   83%: 
                (0, 0),     //   84%: 
                (20, 3),    //   85%: 15/100
                (0, 0),     //   86%: 
                (0, 0),     //   87%: 
                (0, 0),     //   88%: 
                (0, 0),     //   89%: 
                (20, 2),    //   90%: 10/100
                (0, 0),     //   91%: 
                (0, 0),     //   92%: 
                (0, 0),     //   93%: 
                (0, 0),     //   94%: 
                (20, 1),    //   95%: 5/100
                (0, 0),     //   96%: 
                (0, 0),     //   97%: 
                (0, 0),     //   98%: 
                (0, 0),     //   99%: 
                (5, 0)      //   100%: 0/100
            };


        #endregion Constants And Read Only Members

        #region Properties

        #region Raw Data Version

        /// <summary>
        /// Version number for ping raw data read from the file
        /// </summary>
        byte _versionPing = CurrentVersionValuePing;

        /// <summary>
        /// Overall packet loss percentage
        /// </summary>
        float _packetLossPct;

        /// <summary>
        /// Round trip time average in milliseconds
        /// </summary>
        double? _roundTripTimeMSecAvg;

        /// <summary>
        /// Number of packets sent
        /// </summary>
        byte _countPacketsSent;

        /// <summary>
        /// Round trip times in milliseconds of successful packets
        /// </summary>
        ushort[] _arrayRoundTripTimesMSecSuccess;

        #endregion Raw Data Version

        #region Current Version

        /// <summary>
        /// Round trip times in milliseconds of successful packets
        /// </summary>
        public ushort[] ArrayRoundTripTimesMSecSuccess
        {
            get
            {
                // The array is built lazily, and only when no array is stored and a PingData is
                // present. Once built it is kept, so later changes to Ping are not reflected until
                // the field is cleared or set again.
                if (null == _arrayRoundTripTimesMSecSuccess && null != Ping)
                {
                    // Local cache
                    int arraySize = Ping.PacketsSentSuccess;
                    // With zero successful packets nothing is allocated, and the getter returns
                    // null rather than an empty array.
                    if (0 < arraySize)
                    {
                        _arrayRoundTripTimesMSecSuccess = new ushort[arraySize];
                        List<int?> list = Ping.ListRoundTripTimes;
                        int count = list.Count;
                        // indexArray advances only on non-null entries, so timed-out packets
                        // (null) are skipped and successful times keep their list order. For
                        // example, [12, null, 30] gives [12, 30].
                        for (int index = 0, indexArray = 0; index < count; index++)
                        {
                            int? value = list[index];
                            // Values above 65535 are clamped to ushort.MaxValue before the cast,
                            // so 70000 is stored as 65535 instead of wrapping around.
                            if (value != null)
                                _arrayRoundTripTimesMSecSuccess[indexArray++] = (ushort) Math.Min(ushort.MaxValue, value.Value);
                        }
                    }
                }
                return _arrayRoundTripTimesMSecSuccess;
            }
            set
            {
                // The setter replaces the stored or cached array directly, with no check against
                // the packet count.
                _arrayRoundTripTimesMSecSuccess = value;
            }
        }

        /// <summary>
        /// Number of packets sent
        /// </summary>
        public ushort CountPacketsSent
        {
            get
            {
                // Ping is read once into a local, so the null test and the returned count come
                // from the same instance.
                PingData ping = Ping;
                return null == ping
                    ? _countPacketsSent
                    : ping.PacketsSent;
            }
            // The value is stored in a byte, so anything above 255 is clamped: 300 is stored as
            // 255. The getter returns Ping's count whenever Ping is set, so this setter only
            // matters for the layouts without Ping.
            set { _countPacketsSent = (byte)Math.Min(255, (int)value); }
        }

        /// <summary>
        /// Number of packets sent success
        /// </summary>
        public ushort CountPacketsSentSuccess => null != Ping
            ? Ping.PacketsSentSuccess
            : (ushort?)_arrayRoundTripTimesMSecSuccess?.Length ?? 0;

        /// <summary>
        /// Number of probes or packets sent.  Probes if probe data exists, otherwise packets sent.
        /// </summary>
        public ushort CountProbesOrPacketsSent => Ping != null
            ? Ping.HasProbeData
                ? Ping.ProbeContainer.CountProbeTotal
                : Ping.PacketsSent
            : _countPacketsSent;

        /// <summary>
        /// The number of probes successful or packets sent successfully.  Probes if probe data exists, otherwise packets sent.
        /// </summary>
        public ushort CountProbesOrPacketsSentSuccess => Ping != null
            ? Ping.HasProbeData
                ? Ping.ProbeContainer.CountProbeSuccesses
                : Ping.PacketsSentSuccess
            : (ushort?)_arrayRoundTripTimesMSecSuccess?.Length ?? 0;

        /// <summary>
        /// The jitter in ms associated with response times
        /// </summary>
        public double? Jitter => null != Ping
            ? Ping.Jitter
            : PingData.ComputeJitter(_arrayRoundTripTimesMSecSuccess);

        /// <summary>
        /// Overall packet loss percentage, cached from the packet counts when available
        /// </summary>
        public float PacketLossPct
        {
            get
            {
                // The cached value is recomputed whenever Ping is present. For version 2 data it
                // is recomputed only while the cache is still zero and packets were sent.
                // Otherwise the stored field is returned unchanged, and for the oldest layout that
                // field is the only source. Because the getter writes _packetLossPct, reading it
                // can change what Equals and the oldest-layout binary write later see in that
                // field.
                if (null != Ping || (0 == _packetLossPct && 0 < _countPacketsSent))
                    _packetLossPct = (float) PacketLossPctDouble;
                return _packetLossPct;
            }
            set { _packetLossPct = value; }
        }

        /// <summary>
        /// Overall packet loss percentage to three decimal places
        /// </summary>
        public double PacketLossPctDouble
        {
            get
            {
                // With Ping present, its own percentage is returned unchanged, without the
                // three-decimal rounding used below.
                if (null != Ping)
                    return Ping.PacketLossPct;

                double valueDouble = 0;
                // Without Ping, the success count is the length of the stored round trip array, or
                // 0 when there is none.
                ushort successfulPackets = CountPacketsSentSuccess;
                // The formula runs only when there are fewer successes than sends. Equal counts (5
                // of 5), and the oldest layout where _countPacketsSent is zero, both give 0.
                if (successfulPackets<_countPacketsSent)                
                    valueDouble = Math.Round(Formulas.PacketLossPercentageUShort(successfulPackets, _countPacketsSent), 3); // 3 decimal places
                
                return valueDouble;
            }
        }

        /// <summary>
        /// The ping statistics for the current version
        /// </summary>
        public PingData Ping { get; internal set; }

        /// <summary>
        /// Ping round trip time average in ms rounded to the nearest int
        /// </summary>
        public int? RoundTripTimeMSecAvg
        {
            get
            {
                double? value = RoundTripTimeMSecAvgFullPrecision;
                // Math.Round defaults to banker's rounding, so 12.5 becomes 12 and 13.5 becomes
                // 14.
                return (null != value)
                    ? (int) Math.Round(value.Value)
                    : (int?) null;
            }
            set
            {
                // The int is widened to double. Null stays null, which clears the cache so the
                // next read recomputes it.
                RoundTripTimeMSecAvgFullPrecision = value != null ? value.Value : (double?) null;
            }
        }

        /// <summary>
        /// Ping round trip time average in ms to the full double value
        /// </summary>
        public double? RoundTripTimeMSecAvgFullPrecision
        {
            get
            {
                // A null cache triggers recomputation from Ping or from the stored array. If
                // neither yields a value, the field stays null and the work repeats on every read.
                // A value set explicitly, as in the oldest layout, is returned without
                // recomputation.
                if (null == _roundTripTimeMSecAvg) CacheRoundTripTime();
                return _roundTripTimeMSecAvg;
            }
            set
            {
                _roundTripTimeMSecAvg = value;
            }
        }

        /// <summary>
        /// Returns the round trip time average.
        /// Specifically: 
        /// This number is calculated by adding the response times of the packets successfully received back from the target 
        /// and dividing that number by the total packets successfully received, not the total packets sent.
        /// Ping times of timed out packets are not included in the average; 
        /// there will always be fewer packets included in the average than declared in the statistics.
        /// </summary>
        public double? RoundTripTimeMSecAvgDouble
        {
            get
            {
                // Ping takes precedence. The value is null when Ping is absent or has no average
                // of its own.
                double? value = Ping?.RoundTripTimeMSecAvgDouble;
                if (null == value)
                {
                    // Without Ping this count is the stored array's length, so the loop below
                    // visits every stored entry exactly once.
                    ushort succeed = CountPacketsSentSuccess;
                    if (0 < succeed)
                    {
                        // The ushort entries are summed into an int. Example: [10, 20, 31] sums to
                        // 61, and 61/3 gives 20.333.
                        int sum = 0;
                        for (ushort index = 0; index < succeed; index++)
                            sum += _arrayRoundTripTimesMSecSuccess[index];
                        // Casting the sum to double before dividing keeps the fractional part
                        // instead of doing integer division.
                        value = (double) sum/succeed;
                    }
                }
                return value;
            }
        }

        #endregion Current Version

        #region Derived Interface Requirements

        /// <summary>
        /// Version number for the ping raw data
        /// </summary>
        public byte VersionPing
        {
            get
            {
                return _versionPing;
            }
            private set
            {
                // Only Randomize uses this setter; every other path writes _versionPing directly.
                // The value passes through ValidateVersionForReading together with the current
                // version number.
                _versionPing = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePing);
            }
        }

        /// <summary>
        /// Returns the first non-private address favored in network prioritized order, if there is one
        /// </summary>
        public override IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized => 
            Ping?.AddressStructFirstNonPrivateNetworkPrioritized ?? AddressStruct;

        /// <summary>
        /// Is the last record reachable
        /// </summary>
        public override bool IsLastRecordReachable => Ping?.IsReachable ?? false;

        /// <summary>
        /// The JSON version for this particular IJsonWriteRead class
        /// </summary>
        public override byte JsonVersion => 1;

        /// <summary>
        /// The probe count
        /// </summary>
        public override ushort PingPacketsSent
        {
            // Returns the probe count when Ping carries probe data, otherwise the packet count, or
            // the stored count when there is no Ping.
            get { return CountProbesOrPacketsSent;}
            // Assignments are ignored, because the value is always derived from Ping or the stored
            // fields.
            set{}
        }

        /// <summary>
        /// The probe count success
        /// </summary>
        public override ushort PingPacketsSuccess
        {
            // Returns successful probes when probe data exists, otherwise successful packets, or
            // the stored array length when there is no Ping.
            get { return CountProbesOrPacketsSentSuccess;}
            // Assignments are ignored for the same reason as PingPacketsSent.
            set{}
        }

        /// <summary>
        /// Set of dimensions that are registered per node test type
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = DocumentationUtility.JustificationSuppressComplexityEnums)]
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // A fresh list is built on each read, with the ping dimensions placed ahead of the
                // base ones, so a caller changing it does not affect other callers.
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>
                    {
                        AvailableLightCustomReportNonDateKey.SyntheticNodePingDNSAddresses,
                        AvailableLightCustomReportNonDateKey.SyntheticNodePingContinuousFrequencyMsec,
                        AvailableLightCustomReportNonDateKey.SyntheticNodePingProtocolType,
                        AvailableLightCustomReportNonDateKey.SyntheticNodePingProbesPerRun
                    };
                list.AddRange(base.RegisteredDimensions);
                return list;
            }
        }

        /// <summary>
        /// Metrics supported per test type
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = DocumentationUtility.JustificationSuppressComplexityEnums)]
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // A new list on every read: the ping-specific metrics come first, then the base
                // metrics are appended.
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>
                    {
                        AvailablePartitionTestReportMetricType.SyntheticNodePingCountAddresses,
                        AvailablePartitionTestReportMetricType.CountProbes,
                        AvailablePartitionTestReportMetricType.SyntheticNodePingPacketLossPct,
                        AvailablePartitionTestReportMetricType.EndToEndLossPct,
                        AvailablePartitionTestReportMetricType.MeasurementTimeMSec
                    };
                list.AddRange(base.RegisteredMetrics);
                return list;
            }
        }

        /// <summary>
        /// The total page load time
        /// </summary>
        public override int? TotalLoadTimePageMSec => RoundTripTimeMSecAvg;

        #endregion Derived Interface Requirements

        #endregion Properties

        #region Class Methods

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SyntheticNodePingRawData()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SyntheticNodePingRawData(SyntheticNodePingRawData copyFrom)
            : base(copyFrom)
        {
            // The raw fields are copied rather than the properties, so copying does not trigger
            // the getters' caching in the source object.
            _versionPing = copyFrom._versionPing;
            _packetLossPct = copyFrom._packetLossPct;
            _roundTripTimeMSecAvg = copyFrom._roundTripTimeMSecAvg;
            _countPacketsSent = copyFrom._countPacketsSent;
            // The array is copied element by element into a new array, so source and copy never
            // share it. A source whose array is empty ends up with null in the copy.
            int count = copyFrom._arrayRoundTripTimesMSecSuccess?.Length ?? 0;
            if (0 < count)
            {
                _arrayRoundTripTimesMSecSuccess = new ushort[count];
                for (int index = 0; index < count; index++)
                    _arrayRoundTripTimesMSecSuccess[index] = copyFrom._arrayRoundTripTimesMSecSuccess[index];
            }
            // Ping is duplicated through the PingData copy constructor rather than shared between
            // the two objects.
            PingData ping = copyFrom.Ping;
            if (null != ping)
                Ping = new PingData(ping);
        }

        #endregion Constructors

        #region Static Methods

        /// <summary>
        /// Returns a dictionary of parameters based on the major version number.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            // The parent parameters are always built for base version 16, whatever version was
            // requested. Only the ping version key takes the argument.
            IDictionary<string, RandomizeParameter> parent = BaseSyntheticNodeRawData.GetVersionParameters(
                16, parameters);
            // The ping version parameter is layered onto the parent dictionary using the current
            // ping version and its key.
            return RandomizeUtility.GetVersionParameters(version, parent, CurrentVersionValuePing,
                RandomizeVersionPingKey);
        }

        /// <summary>
        /// Converts the packets sent and success to packet loss percentage
        /// </summary>
        public static bool ConvertPacketLossPctToPackets(float packetLossPct, out byte packetsSent, out byte packetSentSuccess)
        {
            // Converts from 0 to [100] where each number left of the dot represents percentage
            byte arrayIndex = Math.Min((byte) 100, (byte) packetLossPct);
            (packetsSent, packetSentSuccess) = ArrayPacketLossPctToPackets[arrayIndex];
            // The index is the percentage truncated toward zero and capped at 100. So 25.7 reads
            // row 25, (20, 15), and returns true, while 3.0 reads (0, 0) and returns false. Only
            // rows with a nonzero packetsSent count as usable.
            return 0 < packetsSent;
        }

        /// <summary>
        /// Used to write the Ping data to the configured dictionary and apply the prefix key for the sub-dictionary
        /// </summary>
        public static void WritePing(IDictionary<string, JsonObject> dictionary, float? packetLossPct, int? roundTripTimeMSecAvg)
        {
            // Nothing is written when no percentage is given, so an average on its own is never
            // written.
            if (null == packetLossPct)
                return;
            Dictionary<string, JsonObject> sub = new Dictionary<string, JsonObject>();
            // The sub-dictionary is attached before it is filled; entries added afterwards still
            // appear because it is the same instance.
            dictionary[JsonKeyPing] = new JsonObject(sub);
            sub[JsonSubKeyPingPacketLossPct] = new JsonObject(packetLossPct.Value);
            // The average is stored as a long JSON integer and is omitted when null.
            if (null != roundTripTimeMSecAvg)
                sub[JsonSubKeyPingRoundTripTimeMSecAvg] = new JsonObject((long) roundTripTimeMSecAvg.Value);
        }

        /// <summary>
        /// Used to read the Ping data from the configured dictionary sub-dictionary by the configured prefix
        /// </summary>
        public static void ReadPing(IDictionary<string, JsonObject> dictionary, out float? packetLossPct, out int? roundTripTimeMSecAvg)
        {
            // Both outputs start as null, so a missing Ping section or missing keys leave them
            // null.
            packetLossPct = null;
            roundTripTimeMSecAvg = null;
            IDictionary<string, JsonObject> sub = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyPing);
            if (null != sub)
            {
                // Only float JSON values are accepted, so a value of another type leaves the
                // percentage null. An accepted value passes through ValidateDouble with the limits
                // 100 and double.MinValue.
                if (sub.TryGetValue(JsonSubKeyPingPacketLossPct, out JsonObject value) && value.IsFloat)
                    packetLossPct = (float) MathUtility.ValidateDouble(value.FloatObject, 100, double.MinValue);
                // Only integer JSON values are accepted; they pass through ValidateInt with the
                // full int range.
                if (sub.TryGetValue(JsonSubKeyPingRoundTripTimeMSecAvg, out value) && value.IsInteger)
                    roundTripTimeMSecAvg = MathUtility.ValidateInt(value.IntegerObject, int.MaxValue, int.MinValue);
            }
        }

        /// <summary>
        /// Used to write the ping values to the parent node into their own Ping node
        /// </summary>
        public static void WritePing(XmlNode parent, XmlDocument document, float? packetLossPct, int? roundTripTimeMSecAvg)
        {
            // As in the JSON overload, a null percentage writes nothing at all, not even the
            // average.
            if (null == packetLossPct)
                return;
            XmlNode child = parent.GetXmlNodeForWriting(document, JsonKeyPing);
            // "f1" with the invariant culture keeps one decimal and a dot separator, so 12.34 is
            // written as "12.3" whatever the local culture.
            child.GetXmlNodeForWritingValue(document, JsonSubKeyPingPacketLossPct, packetLossPct.Value.ToString("f1", CultureInfo.InvariantCulture));
            if (null != roundTripTimeMSecAvg)
                child.GetXmlNodeForWritingValue(document, JsonSubKeyPingRoundTripTimeMSecAvg, roundTripTimeMSecAvg.Value);
        }

        /// <summary>
        /// Used to read the ping values from their own Ping node below the parent node
        /// </summary>
        public static void ReadPing(XmlNode parent, out float? packetLossPct, out int? roundTripTimeMSecAvg)
        {
            // Both outputs start as null, so a missing Ping element or missing children leave them
            // null.
            packetLossPct = null;
            roundTripTimeMSecAvg = null;
            XmlNode child = parent.GetXmlNodeForReading(JsonKeyPing);
            if (null != child)
            {
                XmlNode node = child.GetXmlNodeForReading(JsonSubKeyPingPacketLossPct);
                // The percentage is read through GetXmlNodeFloat with 100 as its argument.
                if (null != node)
                    packetLossPct = node.GetXmlNodeFloat(100);
                node = child.GetXmlNodeForReading(JsonSubKeyPingRoundTripTimeMSecAvg);
                if (null != node)
                    roundTripTimeMSecAvg = node.GetXmlNodeInt();
            }
        }

        #endregion Static Methods

        #region Core Interface Requirements

        /// <summary>
        /// IClonable interface for ICloneable
        /// </summary>
        public override object Clone()
        {
            // Clone relies on the copy constructor, so the clone gets its own array and its own
            // PingData.
            return new SyntheticNodePingRawData(this);
        }

        /// <summary>
        /// Called to read data from the interface expecting the data structure version number as the first entry
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // Base fields are read first, then the ping version byte. This order must mirror
            // WriteNoEndOfRecord exactly.
            base.ReadNoEndOfRecord(reader);
            _versionPing = reader.ReadByte();
            // ClearLocal runs after the version is read, so fields from a previously loaded
            // layout, including Ping, do not survive. It leaves _versionPing untouched.
            ClearLocal();
            // Version 3 and above: only the serialized PingData object follows.
            if (_versionPing > CurrentVersionValuePing-1)
            {
                PingData value = null;
                BinaryFileUtility.ReadObject(reader, ref value);
                Ping = value;
                return;
            }
            // Version 2: a count byte, an array length byte, then that many ushort round trip
            // times. A zero length leaves the array null.
            if (_versionPing > CurrentVersionValuePing-2)
            {
                _countPacketsSent = reader.ReadByte();
                byte sizeArray = reader.ReadByte();
                if (0 < sizeArray)
                {
                    _arrayRoundTripTimesMSecSuccess = new ushort[sizeArray];
                    for (byte index = 0; index < sizeArray; index++)
                        _arrayRoundTripTimesMSecSuccess[index] = reader.ReadUInt16();
                }
                return;
            }
            // Versions below 2: a float percentage followed by a nullable int average.
            _packetLossPct = reader.ReadSingle();
            BinaryFileUtility.ReadNullable(reader, out int? roundTripTimeMSecAvg);
            _roundTripTimeMSecAvg = roundTripTimeMSecAvg;
        }

        /// <summary>
        /// Called to write the data from the interface writing data using the current version number
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version byte written is the one returned by ValidateVersionForWriting, which
            // receives _versionPing by reference. The branches below test the field after the
            // call, so they follow whatever version it leaves there.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPing, CurrentVersionValuePing));
            if (_versionPing > CurrentVersionValuePing-1)
            {
                // Version 3 and above write only the PingData object; the local fields are not
                // written.
                writer.WriteObject(Ping);
                return;
            }

            if (_versionPing > CurrentVersionValuePing-2)
            {
                writer.Write(_countPacketsSent);
                // The length is capped at 255 to fit the single count byte the reader expects, so
                // a longer array writes only its first 255 entries.
                byte sizeArray = (byte) Math.Min(255, _arrayRoundTripTimesMSecSuccess?.Length ?? 0);
                writer.Write(sizeArray);
                for (byte index = 0; index < sizeArray; index++)
                    writer.Write(_arrayRoundTripTimesMSecSuccess[index]);
            }
            else
            {
                // The oldest layout writes the percentage field and the rounded int average from
                // the property. That property may first compute and cache the average from Ping or
                // the stored array.
                writer.Write(_packetLossPct);
                writer.WriteNullable(RoundTripTimeMSecAvg);
            }
        }

        /// <summary>
        /// Writes the current object state to JSON
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // JSON stores only the PacketLossPct and RoundTripTimeMSecAvg properties, so Ping or
            // array data is flattened to a percentage and a rounded average. A float always
            // converts to a non-null float?, so the Ping section is always written.
            base.Write(dictionary);
            WritePing(dictionary, PacketLossPct, RoundTripTimeMSecAvg);
        }

        /// <summary>
        /// Reads the data from JSON into the current object state 
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            // JSON read restores only the flat percentage and average. Ping, the count and the
            // array are neither restored nor cleared here.
            ReadPing(dictionary, out float? packetLossPct, out int? roundTripTimeMSecAvg);
            _roundTripTimeMSecAvg = roundTripTimeMSecAvg;
            // A missing percentage becomes 0.
            _packetLossPct = packetLossPct ?? 0;
        }

        /// <summary>
        /// Writes this object to XML
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            // The same flattening as the JSON write: the percentage and rounded average are taken
            // through the properties.
            WritePing(parent, document, PacketLossPct, RoundTripTimeMSecAvg);
        }

        /// <summary>
        /// Reads this object from XML
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            ReadPing(parent, out float? packetLossPct, out int? roundTripTimeMSecAvg);
            _roundTripTimeMSecAvg = roundTripTimeMSecAvg;
            // A missing XML percentage keeps the existing field value, unlike the JSON read, which
            // resets it to 0. The average is always overwritten, even with null.
            if (null != packetLossPct)
                _packetLossPct = packetLossPct.Value;
        }

        /// <summary>
        /// Part of core equality test
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // default(bool) is false, so comparing with any other derived raw data type returns
            // false.
            return other is SyntheticNodePingRawData trtOther ? Equals(trtOther) : default;
        }

        #endregion Core Interface Requirements

        #region Equals

        /// <summary>
        /// Part of core equality test
        /// </summary>
        public bool Equals(SyntheticNodePingRawData other)
        {
            // Stored fields are compared only when at least one side was read from binary.
            // Otherwise only the derived average and the rounded percentage decide equality.
            bool validateMember = IsReadFromBinary || other.IsReadFromBinary;

            // For binary data the versions must match. Ping is compared from version 3, and the
            // count and array from version 2, so version 3 compares both groups. When binary data
            // is above version 2 the final part is skipped. Otherwise the rounded averages must
            // match, and the percentage fields must match to one decimal (12.34 and 12.26 both
            // round to 12.3).
            return base.Equals(other) &&
                   (!validateMember ||
                       (_versionPing.Equals(other._versionPing) &&
                           (_versionPing < 3 || ObjectUtility.Equals(Ping, other.Ping)) &&
                           (_versionPing < 2 ||
                               (_countPacketsSent.Equals(other._countPacketsSent) &&
                                   ObjectUtility.Equals(_arrayRoundTripTimesMSecSuccess,
                                       other._arrayRoundTripTimesMSecSuccess))))) &&
                   (validateMember && _versionPing > 2 ||
                       (ObjectUtility.Equals(RoundTripTimeMSecAvg, other.RoundTripTimeMSecAvg) &&
                           Math.Round(_packetLossPct, 1).Equals(Math.Round(other._packetLossPct,1))));
        }

        #endregion Equals

        #region IRandomize Interface Requirements

        /// <summary>
        /// Randomize some random properties for testing purpose
        /// </summary>
        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is chosen first, through the private setter, so the branches below fill
            // the matching layout.
            VersionPing = RandomizeUtility.RandomByte(parameters, RandomizeVersionPing);
            if (_versionPing > CurrentVersionValuePing - 1)
            {
                // Version 3 gets a randomized PingData and no local fields.
                Ping = RandomizeUtility.RandomizeObject<PingData>(parameters);
                return;
            }
            if (_versionPing > CurrentVersionValuePing - 2)
            {
                // Example: with 5 packets and a 10 percent loss, 5*90/100 is 4.5, and Math.Round's
                // banker's rounding gives 4 successes, each with a random time from
                // RandomizeRoundTripTimeMSec.
                _countPacketsSent = RandomizeUtility.RandomByte(parameters, RandomizeCountPacketsSent);
                if (0 < _countPacketsSent)
                {
                    float packetLossPct = RandomizeUtility.RandomFloat(parameters, RandomizePacketLossPct);
                    // A loss of zero or less makes every sent packet successful.
                    byte successPackets = 0f < packetLossPct ? (byte) Math.Round(_countPacketsSent*(100 - packetLossPct)/100) : _countPacketsSent;
                    if (0 < successPackets)
                    {
                        _arrayRoundTripTimesMSecSuccess = new ushort[successPackets];
                        for (byte index = 0; index < successPackets; index++)
                            _arrayRoundTripTimesMSecSuccess[index] = RandomizeUtility.RandomUShort(parameters, RandomizeRoundTripTimeMSec);
                    }
                }
            }
            else
            {
                // The oldest layout gets an integer average and a percentage rounded to one
                // decimal, the same precision Equals compares.
                _roundTripTimeMSecAvg = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecAvg);
                _packetLossPct = (float) Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizePacketLossPct), 1);
            }
        }

        #endregion IRandomize Interface Requirements

        /// <summary>
        /// Clears the data
        /// </summary>
        public override void Clear()
        {
            // The base fields are cleared first, then the ping-specific ones.
            base.Clear();
            ClearLocal();
        }

        /// <summary>
        /// Resets every ping value, including Ping, but leaves _versionPing, so the layout chosen
        /// for the next load stays in place.
        /// </summary>
        void ClearLocal()
        {
            _arrayRoundTripTimesMSecSuccess = null;
            _countPacketsSent = 0;
            _packetLossPct = 0;
            Ping = null;
            _roundTripTimeMSecAvg = null;
        }

        /// <summary>
        /// Part of base synthetic node data override hierarchy
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Anything other than a SyntheticNodePingTestResultsData with a non-null Ping is
            // ignored entirely: base.Update is not called and the object is left unchanged.
            if (!(data is SyntheticNodePingTestResultsData castAs))
                return;
            PingData ping = castAs.Ping;
            if (null == ping)
                return;
            // The base update runs only after both checks pass, then the debug flag is copied
            // before the local values are reset.
            base.Update(data, useTransactionValue);
            
            // SyntheticNodePingTestResultsData
            IsDebugOnErrorData = castAs.IsDebugOnErrorData;

            // Local private members reset before use
            ClearLocal();
            // Version 3 keeps its own copy of the incoming PingData.
            if (_versionPing > CurrentVersionValuePing - 1)
            {
                Ping = new PingData(ping);
                return;
            }
            // Version 2 stores a count and the successful times. Older layouts fall through with
            // everything cleared and nothing local stored.
            if (_versionPing > CurrentVersionValuePing - 2)
            {
                List<int?> listRtt = ping.ListRoundTripTimes;
                // The count is the number of round trip entries, timeouts included, capped at 255.
                // A missing list gives 0 and leaves the array null.
                _countPacketsSent = (byte) Math.Min(255, listRtt?.Count ?? 0);
                if (0 < _countPacketsSent)
                {
                    // Only the first count entries are read. Nulls are dropped and values are
                    // clamped to 0..65535, so [12, null, -3, 70000] gives a count of 4 and the
                    // array [12, 0, 65535].
                    List<ushort> listRttFilter = new List<ushort>(_countPacketsSent);
                    for (byte index = 0; index < _countPacketsSent; index++)
                    {
                        int? value = listRtt[index];
                        if (value != null)
                            listRttFilter.Add((ushort) Math.Min(ushort.MaxValue, Math.Max(0, value.Value)));
                    }
                    // If every entry was null the array stays null, so CountPacketsSentSuccess
                    // reports 0.
                    _arrayRoundTripTimesMSecSuccess = 0 < listRttFilter.Count ? listRttFilter.ToArray() : null;
                }
            }
        }

        /// <summary>
        /// Part of base synthetic node data override hierarchy
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.SyntheticNodePingContinuousFrequencyMsec:
                {
                    // A missing Ping is treated like a frequency of 0.
                    int value = Ping?.ContinuousFrequencyMSec ?? 0;
                    return value == 0
                        ? null
                        : ((object) value); // Causes test with a setting of 0 to be overlooked
                }
            }
            return base.GetDimensionKey(filter, delGenerateObject);
        }

        /// <summary>
        /// Part of base synthetic node data override hierarchy
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SyntheticNodePingCountAddresses:
                {
                    // A missing Ping or a null address count reports 0.
                    ushort? value = Ping?.CountAddresses;
                    return value ?? 0;
                }
                case AvailablePartitionTestReportMetricType.CountProbes:
                    // Reports probes when Ping has probe data, otherwise packets.
                    return CountProbesOrPacketsSent;
                case AvailablePartitionTestReportMetricType.Jitter:
                    return Jitter;
                case AvailablePartitionTestReportMetricType.SyntheticNodePingPacketLossPct:
                case AvailablePartitionTestReportMetricType.EndToEndLossPct:
                    // Both loss metrics report the same PacketLossPct property, which may refresh
                    // its cache as a side effect.
                    return PacketLossPct;
                case AvailablePartitionTestReportMetricType.MeasurementTimeMSec:
                case AvailablePartitionTestReportMetricType.SyntheticExperienceIndex:
                case AvailablePartitionTestReportMetricType.ComponentTotalTime:
                {
                    // All three timing metrics report the rounded average, or null when no average
                    // can be derived.
                    int? value = RoundTripTimeMSecAvg;
                    return null == value ? null : ((double?) value);
                }
                case AvailablePartitionTestReportMetricType.SyntheticExperienceScoreNetworkVsThreshold:
                {
                    // The score is computed only when Ping or a version 2 count exists. The oldest
                    // layout reports 0 even if a percentage and an average are stored.
                    return (null != Ping || _countPacketsSent>0)
                        ? SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(PacketLossPct, RoundTripTimeMSecAvgFullPrecision)
                        : 0;
                }
            }
            return base.GetMetricValue(metricType, helperData);
        }

        /// <summary>
        /// Part of base synthetic node data override hierarchy
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = DocumentationUtility.JustificationSuppressComplexityEnums)]
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // handled starts true; only the paths that find nothing to aggregate set it to false.
            bool handled = true;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SyntheticNodePingCountAddresses:
                    // A missing Ping aggregates an address count of 0 rather than skipping the
                    // record.
                    BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (int?) (Ping?.CountAddresses ?? 0));
                    break;
                case AvailablePartitionTestReportMetricType.CountProbes:
                    BaseSyntheticNodeRawData.AggregateMeasurement(measurement, CountProbesOrPacketsSent);
                    break;
                case AvailablePartitionTestReportMetricType.Jitter:
                    BaseSyntheticNodeRawData.AggregateMeasurement(measurement, Jitter);
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticNodePingPacketLossPct:
                    // Percentage measurements receive failure and total counts rather than a
                    // percentage value.
                    if (measurement is PercentageMeasurement)
                    {
                        // The cast to object makes the null test a plain reference comparison.
                        if (null != (object) Ping)
                            BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, Ping.PacketsSentFailure, Ping.PacketsSent);
                        else 
                        {
                            byte countPacketsSent = _countPacketsSent;
                            if (0 < countPacketsSent)
                            {
                                // Version 2: failures are the sent count minus the stored array
                                // length, so 5 sent with 4 stored aggregates 1 failure out of 5.
                                BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, countPacketsSent-CountPacketsSentSuccess, countPacketsSent);
                            }
                            else
                            {
                                // The oldest layout rebuilds counts from the table. 25 percent
                                // gives 5 failures out of 20, while 3 percent has no row, so
                                // handled is false and nothing is aggregated.
                                handled = ConvertPacketLossPctToPackets(_packetLossPct, out byte packetsSent, out byte packetSentSuccess);
                                if (handled)
                                    BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, packetsSent-packetSentSuccess, packetsSent);
                            }
                        }
                    }
                    else
                    {
                        // Non-percentage measurements receive the loss value only when
                        // CountPacketsSent is positive.
                        if (0 < CountPacketsSent)
                            BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (null != (object) Ping || 0<_countPacketsSent) ? PacketLossPctDouble : _packetLossPct);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.EndToEndLossPct:
                    // Gated on a positive CountPacketsSent, the same as the non-percentage branch
                    // of the packet loss metric.
                    if (0 < CountPacketsSent)
                        BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (null != (object) Ping || 0 < _countPacketsSent) ? PacketLossPctDouble : _packetLossPct);
                    break;
                case AvailablePartitionTestReportMetricType.ComponentTotalTime:
                case AvailablePartitionTestReportMetricType.MeasurementTimeMSec:
                case AvailablePartitionTestReportMetricType.SyntheticExperienceIndex:
                    // For Apdex-based fields, timed-out packets count as long.MaxValue samples
                    // instead of being left out.
                    bool apdexBasedField = helperData.IsApdexBasedField;
                    if (null != Ping)
                    {
                        // With Ping, every non-null time is aggregated, and null entries are added
                        // as long.MaxValue only for Apdex fields.
                        List<int?> list = Ping.ListRoundTripTimes;
                        int apdexCount = list?.Count ?? 0;
                        for (int index = 0; index < apdexCount; index++)
                        {
                            int? value = list[index];
                            if (value != null)
                                measurement.Aggregate(value.Value);
                            else if (apdexBasedField)
                                measurement.Aggregate(long.MaxValue);
                        }
                    }
                    else if (0 < _countPacketsSent)
                    {
                        ushort success = CountPacketsSentSuccess;
                        ushort sent = CountPacketsSent;
                        // With Apdex the loop covers every sent packet; without it, only the
                        // successes. For 5 sent and 3 successes, Apdex aggregates the 3 times then
                        // 2 long.MaxValue samples, and non-Apdex aggregates only the 3. A zero
                        // count sets handled to false.
                        int transferTuple = apdexBasedField ? sent : success;
                        handled = 0 < transferTuple;
                        if (handled)
                        {
                            for (byte index = 0; index < transferTuple; index++)
                            {
                                if (index < success)
                                    measurement.Aggregate(_arrayRoundTripTimesMSecSuccess[index]);
                                else
                                    measurement.Aggregate(long.MaxValue);
                            }
                        }
                    }
                    else
                    {
                        // Older versions only hold the average and the packet loss percentage
                        int? value = RoundTripTimeMSecAvg;
                        // Nothing is done when there is neither an average nor an Apdex field, and
                        // handled remains true.
                        if (value != null || apdexBasedField)
                        {
                            // Example: 20 percent with an average of 40 reads row (5, 4),
                            // aggregating four samples of 40, plus one long.MaxValue for an Apdex
                            // field. A percentage with no row sets handled to false.
                            handled = ConvertPacketLossPctToPackets(_packetLossPct, out byte packetsSent, out byte packetSentSuccess);
                            if (handled)
                            {
                                if (value != null)
                                {
                                    int actualValue = value.Value;
                                    for (byte index = 0; index < packetSentSuccess; index++)
                                        measurement.Aggregate(actualValue);
                                }
                                if (apdexBasedField)
                                {
                                    for (byte index = packetSentSuccess; index < packetsSent; index++)
                                        measurement.Aggregate(long.MaxValue);
                                }
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SyntheticExperienceScoreNetworkVsThreshold:
                {
                    // This metric always aggregates a value, using 0 when there is no Ping and no
                    // count, so such records still contribute a sample.
                    double actualValue = 0;
                    if (null != Ping || _countPacketsSent>0)
                        actualValue = SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(PacketLossPct, RoundTripTimeMSecAvgFullPrecision);
                    measurement.Aggregate(actualValue);
                    handled = true;
                }
                    break;
                default:
                    // Metrics not listed above are delegated to the base class, which decides
                    // handled.
                    handled = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return handled;
        }

        /// <summary>
        /// Part of macro keyword hierarchy
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            // Init
            result = null;

            // Switch
            keyword = keyword.ToLowerInvariant();
            int? rtt;
            // The keyword was lowercased above, so matching is case-insensitive.
            switch (keyword)
            {
                case "pingpacketlosspct":
                {
                    // The percentage is rounded to a whole number with banker's rounding and
                    // formatted in the current culture: 12.5 becomes "12".
                    double value = Math.Round(PacketLossPct);
                    result = value.ToString();
                }
                    break;
                case "pingroundtriptimeavg":
                    rtt = RoundTripTimeMSecAvg;
                    // A null average yields an empty string, which still counts as handled because
                    // it is not null.
                    result = rtt == null ? string.Empty : rtt.Value.ToString();
                    break;
                case "jitter":
                {
                    double? value = Jitter;
                    // Jitter is written with default double formatting in the current culture, at
                    // full precision.
                    result = value == null ? string.Empty : value.Value.ToString();
                }
                    break;
                default:
                    // The base class sets result, and a null result from it makes this method
                    // return false.
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            // The three local macros always return true, because they never leave result null.
            return null != result;
        }
        
        #region String
        
        /// <summary>
        /// Part of monitor write override hierarchy
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The header cells must stay in the same order as the content cells written by
            // GetMonitorContentAdditional.
            writer.Th("Count-Packets-Sent").Th("Packet-Loss-Pct").Th("Round-Trip-Time-Avg");
            return writer.ToString();
        }

        /// <summary>
        /// Part of monitor write override hierarchy
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            int? rtt = RoundTripTimeMSecAvg;
            // The sent count comes from Ping or the stored field. The percentage uses two
            // invariant decimals, and the average uses "n0" with invariant group separators (1234
            // becomes "1,234"). A non-breaking space fills the cell when there is no average.
            writer.Td(Ping?.PacketsSent ?? _countPacketsSent).Td(PacketLossPct.ToString ("n2", CultureInfo.InvariantCulture)).Td(rtt==null?"&nbsp;":rtt.Value.ToString ("n0", CultureInfo.InvariantCulture));
            return writer.ToString();
        }
        
        #endregion String

        #region Private Methods

        void CacheRoundTripTime()
        {
            // Only a non-null result is stored, so the cache stays null when there is no source to
            // derive it from.
            double? value = RoundTripTimeMSecAvgDouble;
            if (null != value)
                _roundTripTimeMSecAvg = value.Value;
        }

        #endregion Private Methods

        #endregion Class Methods
    }
}
