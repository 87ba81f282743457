/*
 * Holds one page-load waterfall: an ordered list of request records, an optional summary details
 * record and a list of INP debug entries, with a version byte kept by the base class deciding what
 * is stored. A binary write emits the base data, then the summary only at version 1, then the
 * requests, then the INP entries only above version 2, then an end marker, and a binary read
 * follows the same order and checks. JSON uses short keys instead. Requests can also be rebuilt
 * from a host-keyed trie, tagged with content zones and host artifacts, sorted by start time and
 * capped at 300; continuation records merge through the same sort and cap.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [DataContract]
    public class GlimpseWebWaterfallRecord : BaseVersionedData, ICloneable, IEquatable<GlimpseWebWaterfallRecord>, IKey, IMonitorContent, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Version gates the stored content: only version 1 carries a summary, and only versions
        /// above 2 carry INP debug entries, so records at the current version 3 have INP entries
        /// and no summary.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        public const byte VersionToAllowSummaryStorage = 1;

        public const string ClassName = "GlimpseWebWaterfallRecord";

        public const string RandomizeVersionKey = "GlimpseWebWaterfallRecord.Version";

        public const string RandomizeCountRequestsKey = "GlimpseWebWaterfallRecord.CountRequests";

        public const string RandomizeHasSummaryKey = "GlimpseWebWaterfallRecord.HasSummary";

        public const string RandomizeInpDebugInfoKey = "GlimpseWebWaterfallRecord.InpDebugInfo";

        public const string ParameterInpDebugInfo = "inpDe";

        public const string ParameterRequests = "rq";

        public const string ParameterSummary = "su";

        protected static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        protected static readonly RandomizeParameter RandomizeCountRequests = new RandomizeParameter(RandomizeCountRequestsKey, 1L, 30L);

        protected static readonly RandomizeParameter RandomizeHasSummary = new RandomizeParameter(RandomizeHasSummaryKey, new long[] { 0L });

        protected static readonly RandomizeParameter RandomizeInpDebugInfo = new RandomizeParameter(RandomizeInpDebugInfoKey, 0L, 10L);

        /// <summary>
        /// Cap applied after a merge or trie read; only the earliest requests by StartTimeMSec are
        /// kept.
        /// </summary>
        private const int RequestCountLimit = 300;

        private List<GlimpseWebWaterfallRequestRecord> _requests = new List<GlimpseWebWaterfallRequestRecord>();

        private List<InpDebugInfo> _inpDebugInfo = new List<InpDebugInfo>();

        private GlimpseDetailsRecord _summary;

        /// <summary>
        /// False at the current version, so Read, Write and Equals all ignore or drop the summary
        /// unless the record was stored as version 1.
        /// </summary>
        public bool AllowSummaryStorage => Version == 1;

        public int CountRequests => _requests.Count;

        [DataMember]
        public List<InpDebugInfo> InpDebugInfo
        {
            get { return _inpDebugInfo; }
            // The assigned list is replaced by its first 10 entries when it is longer.
            set
            {
                _inpDebugInfo = value;
                TrimInpDebugInfo();
            }
        }

        [DataMember]
        public List<GlimpseWebWaterfallRequestRecord> Requests
        {
            get { return _requests; }
            set { _requests = value; }
        }

        [DataMember]
        public GlimpseDetailsRecord Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        /// <summary>
        /// Set at the start of each binary Read or Write to the base stream's position, or -1 when
        /// the stream cannot seek.
        /// </summary>
        public long StreamPosition { get; private set; }

        [DataMember]
        public string GlimpseKey
        {
            get
            {
                return _summary?.GlimpseKey ?? string.Empty;
            }
            // Assigned values are discarded, because the key is always taken from the summary, or
            // is empty when there is none.
            set { }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => _summary == null ? string.Empty : _summary.Key;

        public GlimpseWebWaterfallRecord()
        {

        }

        public GlimpseWebWaterfallRecord(GlimpseDetailsRecord summary)
        {
            _summary = summary;
        }

        /// <summary>
        /// Requests and INP entries are cloned item by item. The summary is copied with both copy
        /// flags false only when copySummary is set; otherwise this copy has no summary.
        /// </summary>
        public GlimpseWebWaterfallRecord(GlimpseWebWaterfallRecord copyFrom, bool copySummary) : base(copyFrom)
        {
            _requests = copyFrom._requests.Select(item => (GlimpseWebWaterfallRequestRecord)item.Clone()).ToList();

            _inpDebugInfo = copyFrom._inpDebugInfo.Select(item => (InpDebugInfo)item.Clone()).ToList();

            if (copySummary && copyFrom._summary != null)
                _summary = new GlimpseDetailsRecord(copyFrom._summary, false, false);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to the shared helper with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new GlimpseWebWaterfallRecord(this, true);
        }

        public bool Equals(GlimpseWebWaterfallRecord other)
        {
            return Equals(other, true);
        }

        /// <summary>
        /// An other of version 3 never has its summary compared, so two such records with different
        /// summaries still count as equal when their requests and INP entries match.
        /// </summary>
        public bool Equals(GlimpseWebWaterfallRecord other, bool checkSummary)
        {
            if (checkSummary && (!AllowSummaryStorage || !other.AllowSummaryStorage))
                checkSummary = false;
            // Two null summaries pass, one null summary fails, and otherwise the summaries must
            // match with both flags false.
            if (checkSummary && (_summary != null || other._summary != null) && (_summary == null || other._summary == null || !_summary.Equals(other._summary, false, false)))
            {
                return false;
            }
            else
            {
                int requestsCount = CountRequests;

                if (requestsCount != other.CountRequests)
                    return false;

                if (0 < requestsCount)
                {
                    // Requests are compared by position, so the same requests in a different order
                    // make the records unequal.
                    for (int i = 0; i < requestsCount; i++)
                    {
                        if (!_requests[i].Equals(other._requests[i]))
                        {
                            return false;
                        }
                    }
                }

                return ObjectUtility.Equals(_inpDebugInfo, other._inpDebugInfo, false);
            }
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Randomize(parameters, true);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool allowSummaryAssignment)
        {
            // Version is chosen first because both the summary choice and the INP generation
            // depend on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            if (AllowSummaryStorage && allowSummaryAssignment && RandomizeUtility.RandomBoolean(parameters, RandomizeHasSummary))
            {
                _summary = new GlimpseDetailsRecord();
                _summary.Randomize(parameters, false);
            }
            else
            {
                _summary = null;
            }

            RandomizeUtility.RandomizeList(ref _requests, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRequests));

            // At versions 2 and below the INP list is not regenerated and keeps whatever it
            // already held.
            if (Version > 2)
            {
                RandomizeUtility.RandomizeList(ref _inpDebugInfo, parameters,
                    RandomizeUtility.RandomInt(parameters, RandomizeInpDebugInfo));
            }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Each section is written only when it has content, so an empty record gives an empty
            // string.
            if (AllowSummaryStorage && _summary != null)
                writer.TableKeyValueRecord("Summary", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _summary));

            if (0 < CountRequests)
                writer.TableKeyValueRecord("Requests", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _requests));

            if (InpDebugInfo.Count > 0)
                writer.TableKeyValueRecord("INP Debug Info", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _inpDebugInfo));

            return writer.ToString();
        }

        public void Read(JsonObject reader)
        {
            Read(reader.DictionaryObject);
        }

        public override void Read(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            StreamPosition = stream.CanSeek ? stream.Position : -1;

            base.Read(reader);

            // Captured after base.Read, which supplies the version read from the stream.
            byte readVersion = Version;

            // Data below version 1 or above it has no summary in the stream, so the field is
            // cleared rather than read.
            if (!AllowSummaryStorage)
                _summary = null;
            else
                BinaryFileUtility.ReadObject(reader, ref _summary);

            BinaryFileUtility.ReadList(reader, ref _requests);

            // For older data the INP list is not read, and it keeps its prior content; unlike the
            // property setter and JSON read, this path does not trim it to 10.
            if (readVersion > 2)
            {
                BinaryFileUtility.ReadList(reader, ref _inpDebugInfo);
            }

            // Consumes the end marker written by Write, so the two methods must stay in the same
            // order.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Keys that are absent leave their fields unchanged, and no version check is applied here,
        /// unlike the binary read.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonObject jsonObject;
            if (reader.TryGetValue(ParameterSummary, out jsonObject))
                JsonObject.ConvertJsonObjectToObject(jsonObject, ref _summary);

            if (reader.TryGetValue(ParameterRequests, out jsonObject))
                JsonObject.ConvertJsonObjectToList(jsonObject, ref _requests);


            if (reader.TryGetValue(ParameterInpDebugInfo, out jsonObject))
            {
                JsonObject.ConvertJsonObjectToList(jsonObject, ref _inpDebugInfo);
                // The INP list is cut to 10 entries after the conversion.
                TrimInpDebugInfo();
            }
        }

        public void Write(out JsonObject writer)
        {
            writer = new JsonObject(new Dictionary<string, JsonObject>());
            Write(writer.DictionaryObject);
        }

        public override void Write(BinaryWriter writer)
        {
            Stream stream = writer.BaseStream;
            StreamPosition = stream.CanSeek ? stream.Position : -1;

            base.Write(writer);

            byte version = Version;
            // Mirrors the order and version checks used by the binary Read.
            if (!AllowSummaryStorage)
            {
                _summary = null;
            }
            else
            {
                // The summary's Waterfall reference is cleared on the live object before it is
                // written, so the caller's summary loses it as well.
                if (_summary != null)
                    _summary.Waterfall = null;
                BinaryFileUtility.WriteObject(writer, _summary);
            }

            BinaryFileUtility.WriteCollection(writer, _requests);

            if (version > 2)
            {
                BinaryFileUtility.WriteCollection(writer, _inpDebugInfo);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Requests and INP entries are always written here whatever the version, while the summary
        /// is written only when it is allowed and present.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonObject jsonObject = new JsonObject();
            if (!AllowSummaryStorage)
            {
                _summary = null;
            }
            else if (_summary != null)
            {
                _summary.Waterfall = null;
                _summary.Write(out jsonObject);
                writer.Add(ParameterSummary, jsonObject);
            }

            jsonObject = JsonObject.ConvertListToJsonObject(_requests);
            writer.Add(ParameterRequests, jsonObject);

            jsonObject = JsonObject.ConvertListToJsonObject(_inpDebugInfo);
            writer.Add(ParameterInpDebugInfo, jsonObject);
        }


        /// <summary>
        /// Each request is written with its flag set to true into its own dictionary and added
        /// under its UrlHost. ReadTrie takes the host keys and per-request dictionary lists back
        /// into records.
        /// </summary>
        public void WriteAsTrie(Dictionary<string, JsonObject> writer)
        {
            ReverseJsonTrie trie = new ReverseJsonTrie();
            for (var i = 0; i < _requests.Count; i++)
            {
                var item = _requests[i];
                Dictionary<string,JsonObject> value = new Dictionary<string, JsonObject>();
                item.Write(value, true);
                trie.Add(item.UrlHost, value);
            }
            trie.Write(writer);
        }

        public void UpdateBitFlags(BinaryWriter writer, long recordStreamPosition)
        {
            // The summary's bit flags sit at the record position plus the fixed offset; a null
            // summary makes this throw.
            _summary.UpdateBitFlags(writer, recordStreamPosition + GetWaterfallOffset());
        }

        public void ReadBitFlags(BinaryReader reader, long recordStreamPosition)
        {
            _summary.ReadBitFlags(reader, recordStreamPosition + GetWaterfallOffset());
        }

        /// <summary>
        /// The other record's request objects are added as they are, not cloned, and then the
        /// combined list is sorted by start time and capped at 300. OrderBy is stable, so ties keep
        /// their list order.
        /// </summary>
        public void MergeContinuationRecord(GlimpseWebWaterfallRecord other)
        {
            _requests.AddRange(other._requests);
            _requests = _requests.OrderBy(x => x.StartTimeMSec)
                .Take(RequestCountLimit)
                .ToList();
        }

        private List<int> GetZones(string url, List<FeederContentZone> zoneList, FeederGlimpseSite site)
        {
            // Each zone's rules are checked against the host with an http scheme prefixed.
            var zones = zoneList.Where(x => x.FollowsRules(new Uri("http://" + url), null, null, null, null)).Select(x => x.Id).ToList();
            // One extra id is always appended: -2 when the site's host matches, otherwise -3. For
            // example, a host matching zones 5 and 7 on the site's own host gives [5, 7, -2].
            if (site.IsHostMatch(url))
                zones.Add(-2);
            else
                zones.Add(-3);
            return zones;
        }

        /// <summary>
        /// The lists are replaced with new empty ones, while the summary object is kept and cleared
        /// in place.
        /// </summary>
        protected void Clear()
        {
            _inpDebugInfo = new List<InpDebugInfo>();
            _requests = new List<GlimpseWebWaterfallRequestRecord>();
            _summary?.Clear();
        }

        internal void ReadTrie(Dictionary<string, List<Dictionary<string, JsonObject>>> trieDictionary, FeederGlimpseSite site)
        {
            // The requests are reset before the provider check, so a missing provider instance
            // leaves the record with no requests.
            _requests = new List<GlimpseWebWaterfallRequestRecord>();
            List<FeederContentZone> zoneList = site.ListContentZones ?? new List<FeederContentZone>();
            FeederGlimpseProviderProductJob providerProductJob = FeederGlimpseProviderProductJob.Instance;

            if(providerProductJob == null)
                return;

            foreach (KeyValuePair<string, List<Dictionary<string, JsonObject>>> host in trieDictionary)
            {
                // Zone ids and artifacts are looked up once per host and shared by every request
                // built for that host.
                var zoneIds = GetZones(host.Key, zoneList, site);
                var artifacts = providerProductJob.LookupHosts(host.Key);
                foreach (var itemData in host.Value)
                    _requests.Add(new GlimpseWebWaterfallRequestRecord(host.Key, itemData, zoneIds, artifacts));
            }

            // The same sort and 300 cap as in MergeContinuationRecord, so trie reads and merges
            // keep the earliest requests.
            _requests = _requests.OrderBy(x => x.StartTimeMSec)
                .Take(RequestCountLimit)
                .ToList();
        }

        private void TrimInpDebugInfo()
        {
            if (_inpDebugInfo.Count > 10)
            {
                // Keeps the first 10 entries in their current order; a list of 14 keeps indexes 0
                // to 9.
                _inpDebugInfo = _inpDebugInfo.GetRange(0, 10);
            }
        }

        /// <summary>
        /// Fixed byte offset from the record's stream position, used by both bit flag methods.
        /// </summary>
        private static long GetWaterfallOffset()
        {
            return 2;
        }
    }
}
