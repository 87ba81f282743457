using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// What one BGP peer reports for one prefix: the peer status, next hop, AS path and origin,
    /// the last change and the announcement/withdrawal events since the last report. The
    /// dictionary form uses the keys of the agent's BGP response entry (S, P, X, H, A, O, M, N,
    /// W); the status may be the agent's text ("No path", "No changes") or the code.
    /// </summary>
    public class BgpDataItem : BaseVersionedData, ICloneable, IEquatable<BgpDataItem>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = nameof(BgpDataItem);
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeStatusKey = ClassName + ".Status";
        public const string RandomizePeerIdKey = ClassName + ".PeerId";
        public const string RandomizePrefixKey = ClassName + ".Prefix";
        public const string RandomizeAsnKey = ClassName + ".Asn";
        public const string RandomizeCountEventsKey = ClassName + ".CountEvents";

        private const int JsonSizeV1 = 11;
        private const int MaxAsnPathValues = 64;
        private const string JsonKeyStatus = "S";
        private const string JsonKeyPeer = "P";
        private const string JsonKeyPrefix = "X";
        private const string JsonKeyNextHop = "H";
        private const string JsonKeyAsPath = "A";
        private const string JsonKeyOrigin = "O";
        private const string JsonKeyLastModified = "M";
        private const string JsonKeyAnnouncements = "N";
        private const string JsonKeyWithdrawals = "W";
        private const string JsonKeyPeerId = "I";
        private const string StatusNoPath = "No path";
        private const string StatusNoChanges = "No changes";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeStatus = new RandomizeParameter(RandomizeStatusKey, 0, 0, 0, 0, 1, 3);
        private static readonly RandomizeParameter RandomizePeerId = new RandomizeParameter(RandomizePeerIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizePrefix = new RandomizeParameter(RandomizePrefixKey, "5.5.5.0/24", "6.6.6.0/23", "7.7.7.0/22", "8.8.8.0/21");
        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 65000);
        private static readonly RandomizeParameter RandomizeCountEvents = new RandomizeParameter(RandomizeCountEventsKey, 0, 5);

        private List<uint> _listAsnPathValues;

        public BgpDataItem()
        {
        }

        /// <summary>A deep copy; the parent is not copied.</summary>
        public BgpDataItem(BgpDataItem copyFrom) : base(copyFrom)
        {
            Status = copyFrom.Status;
            PeerId = copyFrom.PeerId;
            PeerStruct = copyFrom.PeerStruct;
            Prefix = copyFrom.Prefix;
            NextHopStruct = copyFrom.NextHopStruct;
            // A new list, so SetAsPath or ClearEvents on one copy leaves the other's path alone.
            _listAsnPathValues = copyFrom._listAsnPathValues == null ? null : new List<uint>(copyFrom._listAsnPathValues);
            Origin = copyFrom.Origin;
            LastModifiedUtc = copyFrom.LastModifiedUtc;
            Announcements = copyFrom.Announcements;
            Withdrawals = copyFrom.Withdrawals;
        }

        public BgpData Parent { get; set; }
        public AvailableBgpPeerErrorCode Status { get; set; }
        public int PeerId { get; set; }
        public IPAddressStruct? PeerStruct { get; set; }
        public string Prefix { get; set; }
        public IPAddressStruct? NextHopStruct { get; set; }
        /// <summary>0 internal (IGP), 1 external (EGP), 2 incomplete.</summary>
        public byte Origin { get; set; }
        public DateTime LastModifiedUtc { get; set; }
        public ushort Announcements { get; set; }
        public ushort Withdrawals { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public virtual int JsonSize => JsonSizeV1;

        /// <summary>
        /// Peer and prefix together identify an item.
        /// </summary>
        public ValueTuple<int, string> KeyObject => (PeerId, Prefix);
        public int CountAsnPathValues => _listAsnPathValues?.Count ?? 0;
        public IList<uint> ListAsnPathValues => _listAsnPathValues;
        public bool HasEvents => 0 < Announcements || 0 < Withdrawals;
        public bool IsStatusDownOrTestDisabled => Status == AvailableBgpPeerErrorCode.Down || Status == AvailableBgpPeerErrorCode.TestDisabled;

        /// <summary>Peer-level failures; these are logged even without a prefix.</summary>
        public bool HasLogableError
        {
            get
            {
                switch (Status)
                {
                    case AvailableBgpPeerErrorCode.Down:
                    case AvailableBgpPeerErrorCode.TestDisabled:
                    case AvailableBgpPeerErrorCode.CreationConnecting:
                    case AvailableBgpPeerErrorCode.ErrorReceived:
                    case AvailableBgpPeerErrorCode.HoldTimerExpired:
                    case AvailableBgpPeerErrorCode.OpenMessageError:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>Failures that still belong in the path graph: peer failures and a lost path.</summary>
        public bool HasLogableErrorAny => HasLogableError || Status == AvailableBgpPeerErrorCode.NoPath || Status == AvailableBgpPeerErrorCode.NoPathRecently;

        /// <summary>The prefix had no path, so the next run must report it again.</summary>
        public bool HasErrorForNextRun => Status == AvailableBgpPeerErrorCode.NoPath || Status == AvailableBgpPeerErrorCode.NoPathRecently;

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>
        {
            AvailableLightCustomReportNonDateKey.BgpPrefix,
            AvailableLightCustomReportNonDateKey.BgpPeer,
            AvailableLightCustomReportNonDateKey.BgpOrigin,
            AvailableLightCustomReportNonDateKey.BgpNextHopAddress,
        };

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>
        {
            AvailablePartitionTestReportMetricType.BgpAnnouncements,
            AvailablePartitionTestReportMetricType.BgpWithdrawals,
            AvailablePartitionTestReportMetricType.BgpEvents,
        };

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>Parses an AS path such as "3356 1299 64512" (AS sets in braces are flattened).</summary>
        public void SetAsPath(string asPath)
        {
            // Reset first so a new path never appends to the old one.
            _listAsnPathValues = null;
            // An empty or blank path leaves the list null, not empty. GetAsPath then returns null
            // and the dictionary form omits the A key.
            if (string.IsNullOrWhiteSpace(asPath)) return;
            foreach (string part in asPath.Split(new[] { ' ', ',', '{', '}' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Tokens that are not unsigned integers are dropped. At most 64 ASNs are kept and
                // the rest ignored. "3356 {1299,64512}" gives 3356, 1299, 64512.
                if (uint.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint asn) && CountAsnPathValues < MaxAsnPathValues)
                {
                    (_listAsnPathValues ??= new List<uint>()).Add(asn);
                }
            }
        }

        public string GetAsPath() => _listAsnPathValues == null ? null : string.Join(" ", _listAsnPathValues);

        /// <summary>The AS path as the network graph keys it: ASNs joined by the graph's path separator.</summary>
        public string GetAsnPathForNetworkGraph() => _listAsnPathValues == null ? string.Empty : string.Join(TraceRouteGraphData.PathSeparator.ToString(), _listAsnPathValues);

        /// <summary>True when an ASN on the path triggers the alert's value match.</summary>
        public bool GetAlertAsn(FeederAlertGroupItem alertGroupItem)
        {
            return _listAsnPathValues != null && _listAsnPathValues.Any(asn => alertGroupItem.IsExactValueTriggered(asn.ToString(CultureInfo.InvariantCulture), false));
        }

        /// <summary>Copies what the feeder knows of the peer the item came from.</summary>
        public void AssignPeerMembers(FeederBgpPeer peer)
        {
            if (peer != null) PeerId = peer.Id;
        }

        /// <summary>Drops the event counts (a new reporting window); a lost path may also drop its stale AS path.</summary>
        public void ClearEvents(bool allowResetOfAsnPathValues = true)
        {
            Announcements = 0;
            Withdrawals = 0;
            // Only a lost path drops its AS path. A healthy prefix keeps its route across windows.
            if (allowResetOfAsnPathValues && HasErrorForNextRun)
            {
                _listAsnPathValues = null;
            }
        }

        public void UpdateVersion()
        {
            // Never lowers a version read from newer data.
            if (Version < CurrentVersionValue) Version = CurrentVersionValue;
        }

        public void Clear()
        {
            Status = AvailableBgpPeerErrorCode.NoError;
            PeerId = 0;
            PeerStruct = null;
            Prefix = null;
            NextHopStruct = null;
            _listAsnPathValues = null;
            Origin = 0;
            LastModifiedUtc = default(DateTime);
            Announcements = 0;
            Withdrawals = 0;
        }

        public object Clone() => new BgpDataItem(this);

        #region Report data

        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.BgpPrefix: return Prefix;
                case AvailableLightCustomReportNonDateKey.BgpPeer: return PeerId;
                case AvailableLightCustomReportNonDateKey.BgpOrigin: return Origin;
                case AvailableLightCustomReportNonDateKey.BgpNextHopAddress: return NextHopStruct?.ToString();
                default: return null;
            }
        }

        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BgpAnnouncements: return Announcements;
                case AvailablePartitionTestReportMetricType.BgpWithdrawals: return Withdrawals;
                // The two ushort counts are summed as int, so the total cannot overflow.
                case AvailablePartitionTestReportMetricType.BgpEvents: return Announcements + Withdrawals;
                default: return null;
            }
        }

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = GetMetricValue(metricType, helperData);
            if (value.HasValue) measurement.Aggregate(value.Value);
            // Tells the caller whether this metric applies to BGP data at all.
            return value.HasValue;
        }

        #endregion

        #region IO<->BinaryReader/BinaryWriter

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The status is stored as one byte, so every status code must fit a byte.
            writer.Write((byte)Status);
            writer.Write(PeerId);
            BinaryFileUtility.WriteVarString1(writer, PeerStruct?.ToString());
            BinaryFileUtility.WriteVarString1(writer, Prefix);
            BinaryFileUtility.WriteVarString1(writer, NextHopStruct?.ToString());
            BinaryFileUtility.WriteVarString1(writer, GetAsPath());
            writer.Write(Origin);
            writer.Write(LastModifiedUtc.Ticks);
            writer.Write(Announcements);
            writer.Write(Withdrawals);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Status = (AvailableBgpPeerErrorCode)reader.ReadByte();
            PeerId = reader.ReadInt32();
            // Addresses are stored as text. An empty or unparsable string reads back as null.
            PeerStruct = ParseAddress(BinaryFileUtility.ReadVarString1(reader));
            Prefix = BinaryFileUtility.ReadVarString1(reader);
            NextHopStruct = ParseAddress(BinaryFileUtility.ReadVarString1(reader));
            SetAsPath(BinaryFileUtility.ReadVarString1(reader));
            Origin = reader.ReadByte();
            // Ticks are restored with UTC kind, so equality with the written value holds.
            LastModifiedUtc = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            Announcements = reader.ReadUInt16();
            Withdrawals = reader.ReadUInt16();
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        private static IPAddressStruct? ParseAddress(string text)
        {
            return !string.IsNullOrEmpty(text) && IPAddressStruct.TryParse(text, out IPAddressStruct? address) ? address : null;
        }

        #endregion

        #region IO<->JSON

        public void Write(out JsonObject writer)
        {
            writer = new JsonObject((IList<JsonObject>)new List<JsonObject>(JsonSize)
            {
                new JsonObject((long)Version),
                new JsonObject((long)Status),
                new JsonObject((long)PeerId),
                new JsonObject(PeerStruct?.ToString()),
                new JsonObject(Prefix),
                new JsonObject(NextHopStruct?.ToString()),
                new JsonObject(GetAsPath()),
                new JsonObject((long)Origin),
                new JsonObject(LastModifiedUtc.Ticks),
                new JsonObject((long)Announcements),
                new JsonObject((long)Withdrawals),
            });
        }

        public void Read(JsonObject reader)
        {
            // Entries are read in the order Write lays them out, starting with the version.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int i = 0;
            Version = (byte)list[i++].IntegerObject;
            // Cast through byte, like the binary form.
            Status = (AvailableBgpPeerErrorCode)(byte)list[i++].IntegerObject;
            PeerId = (int)list[i++].IntegerObject;
            PeerStruct = ParseAddress(list[i++].StringObject);
            Prefix = list[i++].StringObject;
            NextHopStruct = ParseAddress(list[i++].StringObject);
            SetAsPath(list[i++].StringObject);
            Origin = (byte)list[i++].IntegerObject;
            LastModifiedUtc = new DateTime(list[i++].IntegerObject, DateTimeKind.Utc);
            Announcements = (ushort)list[i++].IntegerObject;
            Withdrawals = (ushort)list[i++].IntegerObject;
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            WriteFields(writer);
        }

        private void WriteFields(IDictionary<string, JsonObject> writer)
        {
            writer[JsonKeyStatus] = new JsonObject((long)Status);
            // Optional fields are left out when empty or zero. Status, origin and event counts are
            // always written.
            if (PeerId != 0) writer[JsonKeyPeerId] = new JsonObject((long)PeerId);
            if (PeerStruct.HasValue) writer[JsonKeyPeer] = new JsonObject(PeerStruct.Value.ToString());
            if (Prefix != null) writer[JsonKeyPrefix] = new JsonObject(Prefix);
            if (NextHopStruct.HasValue) writer[JsonKeyNextHop] = new JsonObject(NextHopStruct.Value.ToString());
            if (_listAsnPathValues != null) writer[JsonKeyAsPath] = new JsonObject(GetAsPath());
            writer[JsonKeyOrigin] = new JsonObject((long)Origin);
            // Written as a round-trip "o" string, which the reader parses back to UTC. Binary and
            // array forms store ticks instead.
            if (LastModifiedUtc != default(DateTime)) writer[JsonKeyLastModified] = new JsonObject(LastModifiedUtc.ToString("o", CultureInfo.InvariantCulture));
            writer[JsonKeyAnnouncements] = new JsonObject((long)Announcements);
            writer[JsonKeyWithdrawals] = new JsonObject((long)Withdrawals);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            Read(reader, true);
        }

        /// <summary>Reads an entry of the agent's BGP response (or of our own dictionary form).</summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Clearing happens before the null check, so a null entry with doClear yields a
            // cleared item.
            if (doClear) Clear();
            if (reader == null) return;
            base.Read(reader);
            ReadFields(reader);
        }

        private void ReadFields(IDictionary<string, JsonObject> reader)
        {
            // A missing key leaves the field as it is. That is what lets Read without clearing
            // overlay one entry on another.
            if (reader.TryGetValue(JsonKeyStatus, out JsonObject json)) Status = ParseStatus(json);
            if (reader.TryGetValue(JsonKeyPeerId, out json)) PeerId = (int)GetLong(json);
            if (reader.TryGetValue(JsonKeyPeer, out json)) PeerStruct = ParseAddress(json.StringObject);
            if (reader.TryGetValue(JsonKeyPrefix, out json)) Prefix = json.StringObject;
            if (reader.TryGetValue(JsonKeyNextHop, out json)) NextHopStruct = ParseAddress(json.StringObject);
            if (reader.TryGetValue(JsonKeyAsPath, out json)) SetAsPath(json.StringObject);
            if (reader.TryGetValue(JsonKeyOrigin, out json)) Origin = ParseOrigin(json);
            // A time without an offset is taken as UTC, and one with an offset is converted to
            // UTC. An unparsable time leaves the previous value.
            if (reader.TryGetValue(JsonKeyLastModified, out json) &&
                DateTime.TryParse(json.StringObject, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime lastModified))
            {
                LastModifiedUtc = lastModified;
            }
            // Clamped into the ushort range, so 70000 becomes 65535 and -3 becomes 0 instead of
            // wrapping.
            if (reader.TryGetValue(JsonKeyAnnouncements, out json)) Announcements = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, GetLong(json)));
            if (reader.TryGetValue(JsonKeyWithdrawals, out json)) Withdrawals = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, GetLong(json)));
        }

        private static long GetLong(JsonObject json)
        {
            // The agent may send numbers as strings. A string that is not an integer counts as 0.
            return json.IsString ? (long.TryParse(json.StringObject, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : 0) : json.IntegerObject;
        }

        private static AvailableBgpPeerErrorCode ParseStatus(JsonObject json)
        {
            // Numeric status codes are taken as the enum value through a byte.
            if (!json.IsString) return (AvailableBgpPeerErrorCode)(byte)json.IntegerObject;
            switch (json.StringObject)
            {
                case StatusNoPath: return AvailableBgpPeerErrorCode.NoPath;
#pragma warning disable 612, 618
                // NoChanges is an obsolete member, but the agent still sends this text, so the
                // obsolete warnings are suppressed here only.
                case StatusNoChanges: return AvailableBgpPeerErrorCode.NoChanges;
#pragma warning restore 612, 618
                // Other text matches enum names case-insensitively, so "Down" and "down" both
                // work. Unknown text becomes NoError.
                default: return Enum.TryParse(json.StringObject, true, out AvailableBgpPeerErrorCode status) ? status : AvailableBgpPeerErrorCode.NoError;
            }
        }

        private static byte ParseOrigin(JsonObject json)
        {
            // Numbers and numeric strings pass through as the code. Text "i" gives 0, "e" gives 1,
            // and any other text, including a number string above 255, gives 2.
            if (!json.IsString || byte.TryParse(json.StringObject, out _)) return (byte)GetLong(json);
            switch (json.StringObject.ToLowerInvariant())
            {
                case "i": return 0;
                case "e": return 1;
                default: return 2;
            }
        }

        #endregion

        #region IO<->XML

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            var dictionary = new Dictionary<string, JsonObject>();
            WriteFields(dictionary);
            foreach (var pair in dictionary)
            {
                // Reuses the dictionary form, so the attributes carry the same one-letter keys and
                // omit the same empty fields.
                XmlUtility.GetXmlAttributeForWritingValue(parent, document, pair.Key, pair.Value.IsString ? pair.Value.StringObject : (object)pair.Value.IntegerObject);
            }
        }

        public override void Read(XmlNode parent)
        {
            // Cleared first, so attributes that are absent give defaults rather than leftover
            // values.
            Clear();
            base.Read(parent);
            var dictionary = new Dictionary<string, JsonObject>();
            foreach (XmlAttribute attribute in parent.Attributes)
            {
                // Every attribute arrives as a string. The string branches of GetLong, ParseStatus
                // and ParseOrigin are what turn them back into numbers and codes.
                dictionary[attribute.Name] = new JsonObject(attribute.Value);
            }
            ReadFields(dictionary);
        }

        #endregion

        #region IO<->Monitor

        public string GetMonitorHeaderCells(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Th("Peer-ID").Th("Peer").Th("Prefix").Th("Status").Th("Next-Hop").Th("AS-Path").Th("Origin").Th("Last-Modified (UTC)").Th("Announcements").Th("Withdrawals");
            return writer.ToString();
        }

        public string GetMonitorContentCells(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // The last change is shown in the universal "u" format and labeled UTC in the header.
            writer.Td(PeerId).Td(PeerStruct?.ToString()).Td(Prefix).Td(Status.ToString()).Td(NextHopStruct?.ToString()).Td(GetAsPath())
                .Td(Origin).Td(LastModifiedUtc.ToString("u", CultureInfo.InvariantCulture)).Td(Announcements).Td(Withdrawals);
            return writer.ToString();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr().Append(GetMonitorHeaderCells(format)).TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr().Append(GetMonitorContentCells(format)).TrEnd();
            return writer.ToString();
        }

        #endregion

        /// <summary>Same peer, prefix, status and route (events and timestamps ignored).</summary>
        public bool EqualsLight(BgpDataItem other)
        {
            // Prefix and the joined AS path use ordinal comparison. Two paths match only with the
            // same ASNs in the same order.
            return other != null && PeerId == other.PeerId && string.Equals(Prefix, other.Prefix) && Status == other.Status &&
                   IPAddressStruct.Equals(NextHopStruct, other.NextHopStruct) && Origin == other.Origin &&
                   string.Equals(GetAsPath(), other.GetAsPath());
        }

        public bool Equals(BgpDataItem other)
        {
            return EqualsLight(other) && base.Equals(other) && IPAddressStruct.Equals(PeerStruct, other.PeerStruct) &&
                   LastModifiedUtc == other.LastModifiedUtc && Announcements == other.Announcements && Withdrawals == other.Withdrawals;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear first, so the AS path stays null unless the status is NoError.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Status = (AvailableBgpPeerErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeStatus);
            PeerId = RandomizeUtility.RandomInt(parameters, RandomizePeerId);
            // Addresses derive from PeerId, so a peer keeps the same addresses across items.
            // PeerId 300 gives 10.1.44.1.
            PeerStruct = IPAddressStruct.Parse(string.Format(CultureInfo.InvariantCulture, "10.1.{0}.1", PeerId % 256));
            Prefix = RandomizeUtility.RandomString(parameters, RandomizePrefix);
            NextHopStruct = IPAddressStruct.Parse(string.Format(CultureInfo.InvariantCulture, "10.2.{0}.1", PeerId % 256));
            if (Status == AvailableBgpPeerErrorCode.NoError)
            {
                // The path length is 1 + PeerId % 4, so 1 to 4 ASNs.
                SetAsPath(string.Join(" ", Enumerable.Range(0, 1 + PeerId % 4).Select(_ => RandomizeUtility.RandomInt(parameters, RandomizeAsn))));
            }
            Origin = (byte)(PeerId % 3);
            // A fixed base plus PeerId minutes, so the timestamp is reproducible from the peer.
            LastModifiedUtc = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMinutes(PeerId);
            Announcements = (ushort)RandomizeUtility.RandomInt(parameters, RandomizeCountEvents);
            Withdrawals = (ushort)RandomizeUtility.RandomInt(parameters, RandomizeCountEvents);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "peer={0} ({1}), prefix={2}, status={3}, path={4}", PeerId, PeerStruct, Prefix, Status, GetAsPath());
        }
    }
}
