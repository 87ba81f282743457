/*
 * Carries the answer to a BGP pull request: a scheduler status code plus an optional BGP
 * configuration and optional lists of peers, tests and client ASNs. It converts that data to and
 * from string-keyed JSON, byte-keyed JSON and a binary stream, where the binary form is the base
 * version header followed by a byte-keyed BSON body. Randomize builds test instances by picking a
 * version and a status code, then, for External status only, fills one payload part chosen by pull
 * type. ApplyBgpClientAsns and ApplyBgpPeers fill lists from the feeder job singletons, and Reset
 * restores an External status with no payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpPullResponseData : BaseVersionedData, ICloneable, IEquatable<BgpPullResponseData>, IJsonReaderWriterByteDictionary, IRandomize
    {
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "BgpPullResponseData";
        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeCountBgpClientAsnsKey = ClassName + ".CountBgpClientAsns";
        public const string RandomizeCountBgpPeersKey = ClassName + ".CountBgpPeers";
        public const string RandomizeCountBgpTestsKey = ClassName + ".CountBgpTests";
        public const string RandomizePullTypeKey = ClassName + ".PullType";
        public const string RandomizeStatusCodeKey = ClassName + ".StatusCode";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCountBgpClientAsns = new RandomizeParameter(RandomizeCountBgpClientAsnsKey, 1, 100);
        private static readonly RandomizeParameter RandomizeCountBgpPeers = new RandomizeParameter(RandomizeCountBgpPeersKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountBgpTests = new RandomizeParameter(RandomizeCountBgpTestsKey, 1, 100);
        private static readonly RandomizeParameter RandomizePullType = new RandomizeParameter(RandomizePullTypeKey, 0, 3);
        private static readonly RandomizeParameter RandomizeStatusCode = new RandomizeParameter(RandomizeStatusCodeKey, 0, 0, 0, 0, 0, 0, 150, 151, 152, 153, 1, 255);

        public BgpPullConfigurationData? BgpConfiguration { get; set; }

        /// <summary>
        /// Each count reads 0 when its list is null, so a null list and an empty list give the same
        /// count.
        /// </summary>
        public int CountBgpClientAsns => ListBgpClientAsns?.Count ?? 0;

        public int CountBgpPeers => ListBgpPeers?.Count ?? 0;

        public int CountBgpTests => ListBgpTests?.Count ?? 0;

        public List<BgpPullClientAsnData>? ListBgpClientAsns { get; set; }

        public List<BgpPullPeerData>? ListBgpPeers { get; set; }

        public List<BgpPullTestData>? ListBgpTests { get; set; }

        public AvailableSchedulerStatusCode StatusCode { get; set; }

        /// <summary>
        /// External counts as success alongside Ok, so an object just after Reset reports OK.
        /// </summary>
        public bool IsStatusOK => StatusCode == AvailableSchedulerStatusCode.External ||
                                  StatusCode == AvailableSchedulerStatusCode.Ok;

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Write(out JsonObject) uses this as the initial capacity of its string-keyed dictionary,
        /// which receives at most five entries.
        /// </summary>
        public override int DictionaryCapacity => 7;

        /// <summary>
        /// These byte keys and the JSON keys below identify fields in serialized data, so changing
        /// one stops existing data from reading back into the same property.
        /// </summary>
        private const byte ByteKeyStatusCode = 1;
        private const byte ByteKeyBgpConfiguration = 2;
        private const byte ByteKeyBgpTests = 3;
        private const byte ByteKeyBgpPeers = 4;
        private const byte ByteKeyBgpClientAsns = 5;

        private const string JsonKeyStatusCode = "C";
        private const string JsonKeyBgpConfiguration = "G";
        private const string JsonKeyBgpTests = "T";
        private const string JsonKeyBgpPeers = "P";
        private const string JsonKeyBgpClientAsns = "A";

        public BgpPullResponseData()
        {
        }

        /// <summary>
        /// The three lists become new containers holding the same elements as the source, while the
        /// configuration goes through its own copy constructor. Adding or removing items on the
        /// copy therefore leaves the source lists unchanged.
        /// </summary>
        public BgpPullResponseData(BgpPullResponseData copyFrom) : base(copyFrom)
        {
            StatusCode = copyFrom.StatusCode;

            if (copyFrom.ListBgpClientAsns is not null) ListBgpClientAsns = new List<BgpPullClientAsnData>(copyFrom.ListBgpClientAsns);

            if (copyFrom.ListBgpPeers is not null) ListBgpPeers = new List<BgpPullPeerData>(copyFrom.ListBgpPeers);

            if (copyFrom.ListBgpTests is not null) ListBgpTests = new List<BgpPullTestData>(copyFrom.ListBgpTests);

            if (copyFrom.BgpConfiguration is not null) BgpConfiguration = new BgpPullConfigurationData(copyFrom.BgpConfiguration);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        public object Clone() => new BgpPullResponseData(this);

        /// <summary>
        /// Compares the status code, the configuration and the three lists. The base class Version
        /// is not part of the comparison.
        /// </summary>
        public bool Equals(BgpPullResponseData other)
        {
            var equals = StatusCode == other.StatusCode &&
                         ObjectUtility.Equals(BgpConfiguration, other.BgpConfiguration) && ObjectUtility.Equals(ListBgpClientAsns, other.ListBgpClientAsns, false) &&
                         ObjectUtility.Equals(ListBgpPeers, other.ListBgpPeers, false) && ObjectUtility.Equals(ListBgpTests, other.ListBgpTests, false);

            return equals;
        }

        /// <summary>
        /// Emits one key/value row per field, and nested objects and lists are rendered through
        /// MonitorQuerySingleton. GetMonitorHeader supplies the opening table and header row that
        /// these rows follow.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();

            htmlWriter.TableKeyValueRecord("Status-Code", StatusCode)
                .TableKeyValueRecord("BGP-Configuration", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, BgpConfiguration))
                .TableKeyValueRecord("List-BGP-Client-Asns", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListBgpClientAsns))
                .TableKeyValueRecord("List-BGP-Peers", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListBgpPeers))
                .TableKeyValueRecord("List-BGP-Tests", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListBgpTests));

            return htmlWriter.ToString();
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Table().TableKeyValueHeader();
            return htmlWriter.ToString();
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is chosen first because the pull-type fallback below depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var version = Version;

            StatusCode = (AvailableSchedulerStatusCode)RandomizeUtility.RandomInt(parameters, RandomizeStatusCode);

            // Clearing every part first means only the part chosen below is set, and nothing from
            // an earlier state survives.
            BgpConfiguration = null;
            ListBgpPeers = null;
            ListBgpTests = null;
            ListBgpClientAsns = null;

            // Every status other than External leaves all four payload parts null.
            if (StatusCode == AvailableSchedulerStatusCode.External)
            {
                var pullType = (BgpPullRequestData.PullType)RandomizeUtility.RandomByte(parameters, RandomizePullType);

                // The && pairs bind before ||, so peers need version 2 or higher and client ASNs
                // need version 3. For example, version 2 with BgpClientAsns matches "version < 3",
                // and the pull type falls back to BgpTests; version 2 with BgpPeers is kept.
                if (version < 2 && pullType == BgpPullRequestData.PullType.BgpPeers || version < 3 && pullType == BgpPullRequestData.PullType.BgpClientAsns)
                {
                    pullType = BgpPullRequestData.PullType.BgpTests;
                }

                // The default section sits before the BgpClientAsns case, but case order has no
                // effect in C#. The default handles BgpTests and any pull type without its own
                // case.
                switch (pullType)
                {
                    case BgpPullRequestData.PullType.BgpConfiguration:
                    {
                        BgpConfiguration = RandomizeUtility.RandomizeObject<BgpPullConfigurationData>(parameters);
                        break;
                    }
                    case BgpPullRequestData.PullType.BgpPeers:
                    {
                        // RandomizeList fills the list through the ref parameter, with a length
                        // drawn from the matching count parameter.
                        List<BgpPullPeerData>? list = null;
                        RandomizeUtility.RandomizeList(ref list, RandomizeUtility.RandomInt(parameters, RandomizeCountBgpPeers));
                        ListBgpPeers = list;
                        break;
                    }
                    default:
                    {
                        List<BgpPullTestData>? list = null;
                        RandomizeUtility.RandomizeList(ref list, RandomizeUtility.RandomInt(parameters, RandomizeCountBgpTests));
                        ListBgpTests = list;
                        break;
                    }
                    case BgpPullRequestData.PullType.BgpClientAsns:
                    {
                        List<BgpPullClientAsnData>? list = null;
                        RandomizeUtility.RandomizeList(ref list, RandomizeUtility.RandomInt(parameters, RandomizeCountBgpClientAsns));
                        ListBgpClientAsns = list;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads each field by its byte key, mirroring Write(IDictionary&lt;byte, JsonObject&gt;).
        /// Because lookups go by key, the read order does not need to match the write order.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);

            StatusCode = (AvailableSchedulerStatusCode)deserializer.GetInt(ByteKeyStatusCode);
            BgpConfiguration = deserializer.GetObject<BgpPullConfigurationData>(ByteKeyBgpConfiguration);
            deserializer.GetListWithObjects(ByteKeyBgpPeers, out List<BgpPullPeerData>? bgpPeers);
            ListBgpPeers = bgpPeers;
            deserializer.GetListWithObjects(ByteKeyBgpTests, out List<BgpPullTestData>? tests);
            ListBgpTests = tests;
            deserializer.GetListWithObjects(ByteKeyBgpClientAsns, out List<BgpPullClientAsnData>? bgpClientAsns);
            ListBgpClientAsns = bgpClientAsns;
        }

        /// <summary>
        /// The string-keyed counterpart of the byte reader, using the one-letter JSON keys. It must
        /// stay in step with Write(IDictionary&lt;string, JsonObject&gt;).
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            StatusCode = (AvailableSchedulerStatusCode)deserializer.GetInt(JsonKeyStatusCode);
            BgpConfiguration = deserializer.GetObject<BgpPullConfigurationData>(JsonKeyBgpConfiguration);
            deserializer.GetListWithObjects(JsonKeyBgpPeers, out List<BgpPullPeerData>? bgpPeers);
            ListBgpPeers = bgpPeers;
            deserializer.GetListWithObjects(JsonKeyBgpTests, out List<BgpPullTestData>? tests);
            ListBgpTests = tests;
            deserializer.GetListWithObjects(JsonKeyBgpClientAsns, out List<BgpPullClientAsnData>? bgpClientAsns);
            ListBgpClientAsns = bgpClientAsns;
        }

        public override void Read(BinaryReader reader)
        {
            // The base version header is read before the BSON body, matching the order used by
            // Write(BinaryWriter).
            base.Read(reader);

            JsonObject.ReadByteBson(this, reader, true);
        }

        public void Read(JsonObject reader)
        {
            // Dispatches on the kind of JSON object and throws ArgumentException for anything that
            // is neither a string-keyed nor a byte-keyed dictionary.
            if (reader.IsDictionary)
                Read(reader.DictionaryObject!);
            else if (reader.IsByteDictionary)
                Read(reader.ByteDictionaryObject!);
            else
                throw new ArgumentException("Invalid JSON object");
        }

        public override string ToString()
        {
            // Renders the string-keyed form, so the text shows the one-letter keys rather than
            // property names.
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            var json = new JsonObject(dictionary);

            return json.ToString();
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            // Writes the byte-keyed form. Status is cast to int here and cast back to
            // AvailableSchedulerStatusCode in Read.
            new JsonSerializationByteBuilder(writer)
                .AddEntryForce(ByteKeyStatusCode, (int)StatusCode)
                .AddEntryJsonByteDictionary(ByteKeyBgpConfiguration, BgpConfiguration)
                .AddEntry(ByteKeyBgpTests, ListBgpTests)
                .AddEntry(ByteKeyBgpPeers, ListBgpPeers)
                .AddEntry(ByteKeyBgpClientAsns, ListBgpClientAsns);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntryForce(JsonKeyStatusCode, (int)StatusCode)
                .AddEntryJsonDictionary(JsonKeyBgpConfiguration, BgpConfiguration)
                .AddEntry(JsonKeyBgpTests, ListBgpTests)
                .AddEntry(JsonKeyBgpPeers, ListBgpPeers)
                .AddEntry(JsonKeyBgpClientAsns, ListBgpClientAsns);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base header goes first so that Read(BinaryReader) can consume it before the
            // byte-keyed body.
            base.Write(writer);

            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Replaces any existing list with one entry per value in the client ASN feeder's
        /// dictionary. The list becomes null when there is no feeder instance or no dictionary.
        /// </summary>
        public void ApplyBgpClientAsns() => ListBgpClientAsns = FeederClientAsnJob.Instance?.GetDictionary()?.Values.Select(a => new BgpPullClientAsnData(a)).ToList();

        /// <summary>
        /// Builds the peer list for one node from the peer feeder. When the node has no peer ids,
        /// it returns early and leaves ListBgpPeers as it was.
        /// </summary>
        public void ApplyBgpPeers(short nodeId)
        {
            var feederBgpPeerJob = FeederBgpPeerJob.Instance;
            var peersIdByNode = feederBgpPeerJob?.GetPeersByNode(nodeId);
            var count = peersIdByNode?.Count ?? 0;

            if (count == 0) return;

            ListBgpPeers = new List<BgpPullPeerData>(count);

            // The null-forgiving operators rely on count being above zero, which can only happen
            // when both the feeder and its id collection are non-null.
            foreach (var id in peersIdByNode!)
            {
                var bgpPeer = feederBgpPeerJob![id];

                // Ids that the feeder no longer resolves are skipped without touching the status.
                if (bgpPeer is null) continue;

                try
                {
                    var bgpPeerData = new BgpPullPeerData(bgpPeer);
                    ListBgpPeers.Add(bgpPeerData);
                }
                catch (Exception)
                {
                    // A peer that fails to convert is dropped and marks the response
                    // NodeServiceNotRunning, while the loop continues with the remaining ids. For
                    // example, with three ids where one is unresolved and one throws, the result
                    // is one peer and that status.
                    StatusCode = AvailableSchedulerStatusCode.NodeServiceNotRunning;
                }
            }

            // An all-skipped result becomes null rather than an empty list, matching the null
            // state used elsewhere in the class.
            if (ListBgpPeers.Count == 0) ListBgpPeers = null;
        }

        /// <summary>
        /// Returns the object to its default response state: the current version, External status
        /// and no payload.
        /// </summary>
        public void Reset()
        {
            Version = CurrentVersionValue;
            StatusCode = AvailableSchedulerStatusCode.External;
            BgpConfiguration = null;
            ListBgpClientAsns = null;
            ListBgpPeers = null;
            ListBgpTests = null;
        }
    }
}
