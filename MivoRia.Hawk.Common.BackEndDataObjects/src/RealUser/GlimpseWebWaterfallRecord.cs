using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

using MivoRia.Common.Interfaces.Core;

using System.Linq;


namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
    /// <summary>
    /// Represents the aggregated info for a agent's waterfall
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class GlimpseWebWaterfallRecord : BaseVersionedData, ICloneable, IEquatable<GlimpseWebWaterfallRecord>, IKey, IMonitorContent, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize {
        /// <summary>
        /// The current version
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Version value for summary persistance
        /// </summary>
        public const byte VersionToAllowSummaryStorage = 1;

        /// <summary>
        /// The name of the class
        /// </summary>
        public new const string ClassName = "GlimpseWebWaterfallRecord";

        // Constant randomize keys
        public const string RandomizeVersionKey = "GlimpseWebWaterfallRecord.Version";
        public const string RandomizeCountRequestsKey = "GlimpseWebWaterfallRecord.CountRequests";
        public const string RandomizeHasSummaryKey = "GlimpseWebWaterfallRecord.HasSummary";
        public const string RandomizeInpDebugInfoKey = "GlimpseWebWaterfallRecord.InpDebugInfo";

        /// <summary>
        /// Constant parameter names
        /// </summary>
        public const string ParameterInpDebugInfo = "inpDe";
        public const string ParameterRequests = "rq";
        public const string ParameterSummary = "su";

        // Constant size limits
        private const int RequestCountLimit = 300;

        // Randomize parameters
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Methods do not have parameters")]
        protected static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        protected static readonly RandomizeParameter RandomizeCountRequests = new RandomizeParameter(RandomizeCountRequestsKey, 1, 30);
        protected static readonly RandomizeParameter RandomizeHasSummary = new RandomizeParameter(RandomizeHasSummaryKey, new long[] { 0 });
        protected static readonly RandomizeParameter RandomizeInpDebugInfo = new RandomizeParameter(RandomizeInpDebugInfoKey, 0, 10);

        /// <summary>
        /// Whether this instance of the GlimpseWebWaterfallRecord can contain a Summary GlimpseDetails record
        /// </summary>
        public bool AllowSummaryStorage { get { return (Version == VersionToAllowSummaryStorage); } }

        /// <summary>
        /// Count of roll up waterfall requests
        /// </summary>
        public int CountRequests { get { return _requests.Count; } }

        /// <summary>
        /// INP Debug Info for this page fetch from Agent Server
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<InpDebugInfo> InpDebugInfo {
            get { return _inpDebugInfo; }
            set {
                _inpDebugInfo = value;
                // Every assignment is capped at 10 entries.
                TrimInpDebugInfo();
            }
        }

        /// <summary>
        /// Collection of waterfall rollup requests from a single page
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<GlimpseWebWaterfallRequestRecord> Requests {
            get { return _requests; }
            set { _requests = value; }
        }

        /// <summary>
        /// Summary Record for Waterfall Page
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public GlimpseDetailsRecord Summary {
            get { return _summary; }
            set { _summary = value; }
        }

        /// <summary>
        /// Backing summary record
        /// </summary>
        private GlimpseDetailsRecord _summary;

        /// <summary>
        /// Stream position where this started
        /// </summary>
        private long _streamPosition;
        /// <summary>
        /// This holds the start position from the last binary read or write.
        /// </summary>
        public long StreamPosition { get { return _streamPosition; } }

        /// <summary>
        /// Pass through GlimpseKey
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string GlimpseKey {
            // With no summary this reads as an empty string. The setter ignores any assigned
            // value.
            get { return _summary?.GlimpseKey ?? string.Empty; }
            set { }
        }

        /// <summary>
        /// The current version of the record
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// Key of the record, taken from the summary when present
        /// </summary>
        public object Key {
            get {
                if (_summary != null) {
                    return _summary.Key;
                }
                // A record without a summary always reports an empty-string key.
                return string.Empty;
            }
        }

        /// <summary>
        /// Collection of waterfall rollup requests from a single page
        /// </summary>
        private List<GlimpseWebWaterfallRequestRecord> _requests = new List<GlimpseWebWaterfallRequestRecord>();

        /// <summary>
        /// INP Debug Info for this page fetch from Agent Server
        /// </summary>
        private List<InpDebugInfo> _inpDebugInfo = new List<InpDebugInfo>();

        /// <summary>
        /// Generic empty constructor
        /// </summary>
        public GlimpseWebWaterfallRecord() {
        }

        /// <summary>
        /// Constructor with Summary record specification
        /// </summary>
        /// <param name="summary">Summary record for enclosing page</param>
        public GlimpseWebWaterfallRecord(GlimpseDetailsRecord summary) {
            _summary = summary;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        /// <param name="copySummary">Whether to copy the summary</param>
        public GlimpseWebWaterfallRecord(GlimpseWebWaterfallRecord copyFrom, bool copySummary)
            : base(copyFrom) {
            // Requests and INP entries are cloned item by item, so changing the copy's lists or
            // their items leaves the source untouched.
            _requests = copyFrom._requests.Select(item => (GlimpseWebWaterfallRequestRecord)item.Clone()).ToList();
            _inpDebugInfo = copyFrom._inpDebugInfo.Select(item => (InpDebugInfo)item.Clone()).ToList();

            // With copySummary false, or no summary on the source, the copy keeps a null summary.
            if (copySummary && copyFrom._summary != null) {
                _summary = new GlimpseDetailsRecord(copyFrom._summary, false, false);
            }
        }

        /// <summary>
        /// Grabs the randomize version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Cloner function
        /// </summary>
        /// <returns>cloned object</returns>
        public object Clone() {
            // Clone always asks for the summary to be copied as well.
            return new GlimpseWebWaterfallRecord(this, true);
        }

        /// <summary>
        /// Compare against another GlimpseWebWaterfallRecord
        /// </summary>
        /// <param name="other">other instance</param>
        /// <returns>test if the 2 are equal</returns>
        public bool Equals(GlimpseWebWaterfallRecord other) {
            return Equals(other, true);
        }

        /// <summary>
        /// Compare against another GlimpseWebWaterfallRecord
        /// </summary>
        /// <param name="other">other instance</param>
        /// <param name="checkSummary">Whether is check the summary of relevant</param>
        /// <returns>test if the 2 are equal</returns>
        public bool Equals(GlimpseWebWaterfallRecord other, bool checkSummary) {
            if (checkSummary) {
                // The summary only counts toward equality when both records are version 1, the
                // only version that may store one. Otherwise it is ignored even if the caller
                // asked to check it.
                if (!AllowSummaryStorage || !other.AllowSummaryStorage) {
                    checkSummary = false;
                }
            }

            // Do a normal case first to shortcut the logic
            if (!checkSummary || ((_summary == null) && (other._summary == null))) {
                // Nothing to compare here, so control falls through to the request comparison.
                ;
            } else if ((_summary == null) || (other._summary == null)) {
                // Only one side has a summary, so the records differ.
                return false;
            } else if (!_summary.Equals(other._summary, false, false)) {
                return false;
            }

            int count;
            bool value = true;
            if (value) {
                count = CountRequests;
                value = (count == other.CountRequests);

                if (value && 0 < count) {
                    for (int lpc = 0; lpc < count; lpc++) {
                        // The comparison follows list order, so the same requests in a different
                        // order count as unequal.
                        value = _requests[lpc].Equals(other._requests[lpc]);
                        if (!value) {
                            break;
                        }
                    }
                }

                if (value) {
                    // INP debug info is compared only after the summary and requests have matched.
                    value = ObjectUtility.Equals(_inpDebugInfo, other._inpDebugInfo, false);
                }
            }

            return value;
        }

        /// <summary>
        /// Implementation for IRandomize interface
        /// </summary>
        /// <param name="parameters">randomize parameters</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Randomize(parameters, true);
        }

        /// <summary>
        /// Implementation for IRandomize interface
        /// </summary>
        /// <param name="parameters">randomize parameters</param>
        /// <param name="allowSummaryAssignment">Whether to allow the summary assignment</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool allowSummaryAssignment) {
            // The version is drawn first because the summary and INP steps below depend on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // A summary is only generated for version 1, and only when the caller allows it. In
            // every other case any existing summary is dropped.
            if (AllowSummaryStorage && allowSummaryAssignment && RandomizeUtility.RandomBoolean(parameters, RandomizeHasSummary)) {
                _summary = new GlimpseDetailsRecord();
                _summary.Randomize(parameters, false);
            } else {
                _summary = null;
            }

            RandomizeUtility.RandomizeList(ref _requests, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRequests), true);

            // For versions up to 2 the INP list keeps whatever it held before.
            if (Version > 2) { // Version 3 introduces INP debug info
                RandomizeUtility.RandomizeList(ref _inpDebugInfo, parameters, RandomizeUtility.RandomInt(parameters, RandomizeInpDebugInfo), true);
            }
        }

        /// <summary>
        /// Get the Monitor Web style string for this record
        /// </summary>
        /// <param name="format">The format to use to convert the data to a string</param>
        /// <returns>Monitor content string</returns>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();

            if (AllowSummaryStorage && _summary != null) {
                writer.TableKeyValueRecord("Summary", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _summary));
            }

            if (0 < CountRequests) {
                writer.TableKeyValueRecord("Requests", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _requests));
            }

            // This goes through the property, which returns the same list as _inpDebugInfo.
            if (InpDebugInfo.Count > 0) {
                writer.TableKeyValueRecord("INP Debug Info", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _inpDebugInfo));
            }

            return writer.ToString();
        }

        /// <summary>
        /// Implementation for IJsonReader interface
        /// </summary>
        /// <param name="reader">input reader</param>
        public void Read(JsonObject reader) {
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// Implementation for IBinaryReader interface
        /// </summary>
        /// <param name="reader">input reader</param>
        public override void Read(BinaryReader reader) {
            Stream stream = reader.BaseStream;

            // -1 marks a stream that cannot seek, so no position was recorded.
            _streamPosition = stream.CanSeek ? stream.Position : -1;

            base.Read(reader);

            // Version is only valid after base.Read has consumed the versioned header.
            byte version = Version;

            // Only version 1 carries a summary in the binary form. Other versions never read one
            // and drop any summary already held.
            if (!AllowSummaryStorage) {
                _summary = null;
            } else {
                BinaryFileUtility.ReadObject(reader, ref _summary, false);
            }

            // The read order must match Write: header, optional summary, requests, INP list from
            // version 3 on, then the end-of-record marker.
            BinaryFileUtility.ReadList2(reader, ref _requests);

            if (version > 2) {
                BinaryFileUtility.ReadList2(reader, ref _inpDebugInfo);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Implementation for IJsonReader interface
        /// </summary>
        /// <param name="reader">input reader</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Verified in called function")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Verified in called function")]
        public override void Read(IDictionary<string, JsonObject> reader) {
            JsonObject jobj;

            // A missing key leaves the matching field as it was. The JSON form does not check the
            // version before taking a summary.
            if (reader.TryGetValue(ParameterSummary, out jobj)) {
                JsonObject.ConvertJsonObjectToObject(jobj, ref _summary);
            }

            if (reader.TryGetValue(ParameterRequests, out jobj)) {
                JsonObject.ConvertJsonObjectToList(jobj, ref _requests);
            }

            if (reader.TryGetValue(ParameterInpDebugInfo, out jobj)) {
                JsonObject.ConvertJsonObjectToList(jobj, ref _inpDebugInfo);
                // The JSON form gets the same cap of 10 entries that the property setter applies.
                TrimInpDebugInfo();
            }
        }

        /// <summary>
        /// Implementation for IJsonWriter interface
        /// </summary>
        /// <param name="writer">output writer</param>
        public void Write(out JsonObject writer) {
            writer = new JsonObject(new Dictionary<string, JsonObject>());
            Write(writer.DictionaryObject);
        }

        /// <summary>
        /// Implementation for IBinaryWriter interface
        /// </summary>
        /// <param name="writer">output writer</param>
        public override void Write(BinaryWriter writer) {
            Stream stream = writer.BaseStream;
            // The recorded position is where this record starts in the output, or -1 for a stream
            // that cannot seek.
            _streamPosition = stream.CanSeek ? stream.Position : -1;

            base.Write(writer);

            byte version = Version;

            if (!AllowSummaryStorage) {
                // Writing a record whose version is not 1 discards the in-memory summary, not just
                // its serialized copy.
                _summary = null;
            } else {
                if (_summary != null) {
                    // The summary's Waterfall link is cleared on the live object before writing,
                    // so the summary goes out without a waterfall attached. The caller's summary
                    // is changed by this.
                    _summary.Waterfall = null;
                }
                BinaryFileUtility.WriteObject(writer, _summary);
            }

            BinaryFileUtility.WriteCollection2(writer, _requests);

            // The INP list is written only from version 3 on, matching the condition in Read.
            if (version > 2) {
                BinaryFileUtility.WriteCollection2(writer, _inpDebugInfo);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Implementation for IJsonWriter interface
        /// </summary>
        /// <param name="writer">output writer</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Verified in called function")]
        public override void Write(IDictionary<string, JsonObject> writer) {
            JsonObject jobj = new JsonObject();

            if (!AllowSummaryStorage) {
                // As in the binary writer, a record that is not version 1 loses its summary here.
                _summary = null;
            } else if (_summary != null) {
                // The summary's waterfall link is cleared before writing, as in the binary writer.
                _summary.Waterfall = null;
                _summary.Write(out jobj);
                writer.Add(ParameterSummary, jobj);
            }

            jobj = JsonObject.ConvertListToJsonObject(_requests);
            writer.Add(ParameterRequests, jobj);

            // The INP list is always written to JSON, even when it is empty and whatever the
            // version.
            jobj = JsonObject.ConvertListToJsonObject(_inpDebugInfo);
            writer.Add(ParameterInpDebugInfo, jobj);
        }

        public void WriteAsTrie(Dictionary<string, JsonObject> writer) {
            ReverseJsonTrie trie = new ReverseJsonTrie();

            // Requests are grouped by UrlHost in the trie, so requests to one host share a single
            // key.
            for (int lpc = 0; lpc < _requests.Count; lpc++) {
                GlimpseWebWaterfallRequestRecord req = _requests[lpc];
                Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
                req.Write(dict, true);
                trie.Add(req.UrlHost, dict);
            }

            trie.Write(writer);
        }

        /// <summary>
        /// Update the summary information for the enclosed page with the calculated bit flags
        /// </summary>
        /// <param name="writer">Binary writer that is currently positioned after writing the waterfall content</param>
        /// <param name="recordStreamPosition">The stream position the record was originally written at</param>
        public void UpdateBitFlags(BinaryWriter writer, long recordStreamPosition) {
            // The summary's bit flags sit at the record start plus the fixed offset. For example,
            // a record written at position 100 has its flags updated at position 102.
            _summary.UpdateBitFlags(writer, recordStreamPosition + GetWaterfallOffset());
        }

        /// <summary>
        /// Read Summary information for the enclosed page with the calculated bit flags
        /// </summary>
        /// <param name="reader">Binary reader that is currently positioned at the beggining of the write</param>
        /// <param name="recordStreamPosition">The stream position to read from</param>
        public void ReadBitFlags(BinaryReader reader, long recordStreamPosition) {
            // This is the same offset arithmetic as UpdateBitFlags, so reads and writes hit the
            // same position.
            _summary.ReadBitFlags(reader, recordStreamPosition + GetWaterfallOffset());
        }

        /// <summary>
        /// Merging appends the other record's requests without removing duplicates.
        /// </summary>
        public void MergeContinuationRecord(GlimpseWebWaterfallRecord other) {
            _requests.AddRange(other._requests);

            // After merging, the list is ordered by start time and only the earliest 300 requests
            // are kept. Later requests are dropped.
            _requests = _requests.OrderBy(x => x.StartTimeMSec).Take(RequestCountLimit).ToList();
        }

        private List<int> GetZones(string url, List<FeederContentZone> zoneList, FeederGlimpseSite site) {
            var zones = zoneList
                .Where(x => x.FollowsRules(new Uri("http://" + url), null, null, null, null))
                .Select(x => x.Id).ToList();

            // Exactly one special zone is always appended, marking whether the host belongs to the
            // site or not.
            if (site.IsHostMatch(url)) {
                zones.Add((int)AvailableContentZoneExceptionHandling.IncludeTag);
            } else {
                zones.Add((int)AvailableContentZoneExceptionHandling.ExcludeTag);
            }

            return zones;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Methods do not have parameters")]
        protected void Clear() {
            // The lists are replaced rather than emptied, so lists handed out earlier keep their
            // contents.
            _inpDebugInfo = new List<InpDebugInfo>();
            _requests = new List<GlimpseWebWaterfallRequestRecord>();

            if (_summary != null) {
                _summary.Clear();
            }
        }

        internal void ReadTrie(Dictionary<string, List<Dictionary<string, JsonObject>>> trieDictionary, FeederGlimpseSite site) {
            // The requests are reset before the lookup below, so an early return leaves the record
            // with no requests.
            _requests = new List<GlimpseWebWaterfallRequestRecord>();

            // A site with no zone list is treated as having no zones, and then only the special
            // include or exclude zone applies.
            var zones = site.ListContentZones ?? new List<FeederContentZone>();

            var product = FeederGlimpseProviderProductJob.Instance;
            if (product == null) {
                return;
            }

            foreach (var item in trieDictionary) {
                // Zones and products are computed once per host and shared by every request under
                // that host.
                var zones2 = GetZones(item.Key, zones, site);
                var products = product.LookupHosts(item.Key);
                foreach (var item2 in item.Value) {
                    _requests.Add(new GlimpseWebWaterfallRequestRecord(item.Key, item2, zones2, products));
                }
            }

            // The same start-time ordering and 300-request cap as in a merge apply after
            // rebuilding from the trie.
            _requests = _requests.OrderBy(x => x.StartTimeMSec).Take(RequestCountLimit).ToList();
        }

        private void TrimInpDebugInfo() {
            // debugInfo sent from the agent server has filtered out the records without score,
            // so we can simply take the top 10.
            if (_inpDebugInfo.Count > 10) {
                // Only the first 10 entries are kept, in their received order. For example, 14
                // entries become items 0 to 9.
                _inpDebugInfo = _inpDebugInfo.GetRange(0, 10);
            }
        }

        /// <summary>
        /// Function that returns the additional bit offset
        /// </summary>
        private static long GetWaterfallOffset() {
            // The offset covers two one-byte fields, so it is always 2.
            return sizeof(byte) + sizeof(byte);
        }
    }
}
