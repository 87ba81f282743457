/*
 * Accumulates traceroute statistics for one MPLS label: hops seen, packets sent, packets answered
 * and summed round-trip time. Loss percentage and average round-trip time are derived from these
 * counters. Update adds one hop's ping results, and Aggregate adds another instance's counters.
 * The static helpers convert between label-keyed detail maps and label-to-hop-count maps. The five
 * stored values are persisted by a binary Write/Read pair and a JSON array Write/Read pair, and
 * each pair must keep the same field order.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [DataContract]
    public class TraceRouteMplsDetails : BaseVersionedDataAutoMember, IEquatable<TraceRouteMplsDetails>, IKey
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Version plus the five stored values, matching the six entries built by the JSON Write.
        /// </summary>
        private const int JsonSizeV1 = 6;

        [DataMember]
        [AutoMember]
        public int CountHops { get; set; }

        [DataMember]
        [AutoMember]
        public int CountPackets { get; set; }

        [DataMember]
        [AutoMember]
        public int CountPacketsSuccess { get; set; }

        [DataMember]
        [AutoMember(RndHasValuePercentage = 100, DoMonitorPivoted = false)]
        public string Mpls { get; set; }

        [DataMember]
        [AutoMember]
        public long TotalRoundTripTime { get; set; }

        [DataMember]
        public double PacketLossPct
        {
            // Failed packets over sent packets; for example, 10 sent and 7 answered gives
            // GetPercentage(3, 10). The empty setter discards the value, so the property always
            // reflects the counters.
            get { return MathUtility.GetPercentage(CountPackets - CountPacketsSuccess, CountPackets); }

            set
            {
            }
        }

        [DataMember]
        public double? RoundTripTime
        {
            // Averages over answered packets only; for example, a total of 300 over 4 answers
            // gives 75. It is null when nothing was answered, which avoids dividing by zero, and
            // the cast makes the division floating point.
            get { return (CountPacketsSuccess > 0) ? (double?)TotalRoundTripTime / CountPacketsSuccess : null; }

            set
            {
            }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public object Key
        {
            // Instances are identified by their label string.
            get { return Mpls; }
        }

        public int JsonSize
        {
            get { return JsonSizeV1; }
        }

        public TraceRouteMplsDetails()
        {
        }

        public TraceRouteMplsDetails(string mpls)
        {
            Mpls = mpls;
        }

        public TraceRouteMplsDetails(TraceRouteMplsDetails other)
            : base(other)
        {
        }

        public static Dictionary<string, int> GetDictionaryMplsToCountHopsFromDetails(
            Dictionary<string, TraceRouteMplsDetails> dictionary)
        {
            // Null or empty input yields null rather than an empty dictionary, so callers must
            // handle null.
            int count = dictionary?.Count ?? 0;
            if (count == 0) return null;

            Dictionary<string, int> res = new Dictionary<string, int>(count);
            foreach (KeyValuePair<string, TraceRouteMplsDetails> pair in dictionary) res[pair.Key] = pair.Value.CountHops;
            return res;
        }

        public static Dictionary<string, TraceRouteMplsDetails> GetDictionaryDetailsFromMplsToCountHops(
            Dictionary<string, int> dictionary)
        {
            int count = dictionary?.Count ?? 0;
            if (count == 0) return null;

            Dictionary<string, TraceRouteMplsDetails> res = new Dictionary<string, TraceRouteMplsDetails>(count);
            // Each new entry takes its label from the key and only its hop count from the value,
            // so packet and round-trip counters start at zero. A round trip through both helpers
            // therefore keeps hop counts only.
            foreach (KeyValuePair<string, int> pair in dictionary) res[pair.Key] = new TraceRouteMplsDetails(pair.Key) { CountHops = pair.Value };
            return res;
        }

        public override string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            // Mpls is excluded from the pivoted auto columns by its attribute, so it is emitted
            // here as the leading column.
            return HtmlUtility.Table() + HtmlUtility.Tr() + HtmlUtility.Th() + "Mpls" + HtmlUtility.ThEnd() + AutoMonitorUtility.GetMonitorHeaderPivoted(this, format, false, true);
        }

        public override string GetMonitorContentPivoted(MonitorFormat format)
        {
            return HtmlUtility.Tr() + HtmlUtility.Td() + Mpls + HtmlUtility.TdEnd() + AutoMonitorUtility.GetMonitorContentPivoted(this, format, false, true);
        }

        #region IEquatable<TraceRouteMplsDetails> Equals

        public bool Equals(TraceRouteMplsDetails other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #endregion

        public override void Write(BinaryWriter writer)
        {
            // The base data is written first, and Read consumes it in the same position.
            base.Write(writer);

            BinaryFileUtility.WriteVarString1(writer, Mpls);
            writer.Write(CountHops);
            writer.Write(CountPackets);
            writer.Write(CountPacketsSuccess);
            writer.Write(TotalRoundTripTime);

            // The marker is consumed by ReadEndOfRecord, so the field list must match exactly in
            // both methods.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            string mpls = null;
            BinaryFileUtility.ReadVarString1(reader, ref mpls);
            Mpls = mpls;
            CountHops = reader.ReadInt32();
            CountPackets = reader.ReadInt32();
            CountPacketsSuccess = reader.ReadInt32();
            TotalRoundTripTime = reader.ReadInt64();

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(out JsonObject json)
        {
            List<JsonObject> list = new List<JsonObject>(JsonSizeV1);
            byte version = Version;
            // Order is version, Mpls, CountHops, CountPackets, CountPacketsSuccess,
            // TotalRoundTripTime, with integers widened to long; Read indexes in the same order.
            list.Add(new JsonObject((long)version));
            list.Add(new JsonObject(Mpls));
            list.Add(new JsonObject((long)CountHops));
            list.Add(new JsonObject((long)CountPackets));
            list.Add(new JsonObject((long)CountPacketsSuccess));
            list.Add(new JsonObject(TotalRoundTripTime));

            json = new JsonObject(list);
        }

        public void Read(JsonObject reader)
        {
            // The expected length of six is checked before any element is indexed.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> objects = reader.ArrayObject;

            int i = 0;
            Version = (byte)objects[i++].IntegerObject;

            reader.ValidateArray(JsonSize);
            Mpls = objects[i++].StringObject;
            // Stored longs are narrowed back to int for the count fields.
            CountHops = (int)objects[i++].IntegerObject;
            CountPackets = (int)objects[i++].IntegerObject;
            CountPacketsSuccess = (int)objects[i++].IntegerObject;
            TotalRoundTripTime = objects[i++].IntegerObject;
        }

        public void Update(IPingProperties ping)
        {
            // Every call counts as one hop, even when the ping yields no round-trip times.
            CountHops++;
            List<int?> rttList = ping.GetRoundTripTimes();
            // A null list is treated as zero packets.
            int count = rttList?.Count ?? 0;
            if (count > 0)
            {
                CountPackets += count;
                foreach (int? rtt in rttList)
                {
                    // A null entry is a lost packet: it is counted as sent but not answered. For
                    // example, [10, null, 20] adds 3 packets, 2 answers and 30 to the total.
                    if (rtt != null)
                    {
                        CountPacketsSuccess++;
                        TotalRoundTripTime += rtt.Value;
                    }
                }
            }
        }

        public void Aggregate(TraceRouteMplsDetails mplsDetails)
        {
            // Only the counters are summed, so the derived loss and average are weighted by packet
            // counts. The label is neither checked nor changed.
            CountHops += mplsDetails.CountHops;
            CountPackets += mplsDetails.CountPackets;
            CountPacketsSuccess += mplsDetails.CountPacketsSuccess;
            TotalRoundTripTime += mplsDetails.TotalRoundTripTime;
        }
    }
}
