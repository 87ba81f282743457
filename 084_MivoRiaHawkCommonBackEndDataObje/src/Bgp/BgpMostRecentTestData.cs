/*
 * Caches the most recent BGP test data for one test as two maps of peer id to prefix to cached
 * item: a regular map and a live map, which Update fills when a request is flagged RIS live.
 * Update merges a pushed BgpData into the chosen map. It decides per item whether the data is
 * newer, out of order, unchanged or over a per-peer limit, and then rewrites the BgpData's own
 * lists to hold only what should be passed on. UpdateNoChanges handles resend requests that carry
 * no items. Serialization flattens both maps into lists and rebuilds them, monitor methods render
 * HTML rows, and FlushPeers and ExpireOldData prune. All map and query-prefix access goes through
 * one lock.
 */
using MivoRia.Hawk.Common.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.Constants;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// BaseVersionedData handles the base state that Read and Write pass through before the
    /// byte-keyed payload; the test id is both the Key and the sort key.
    /// </summary>
    public class BgpMostRecentTestData : BaseVersionedData, ICloneable, IComparable<BgpMostRecentTestData>, IEquatable<BgpMostRecentTestData>, IJsonReaderWriterByteDictionary, IMonitorHeaderContentFooterPivoted, IRandomize, IKey
    {
        public const string ClassName = "BgpMostRecentTestData";
        /// <summary>
        /// Randomize ties fields to this version: a query prefix is drawn only for versions above
        /// 1, and the live map is filled only for versions above 2.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string RandomizeVersionKey = "BgpMostRecentTestData.Version";
        /// <summary>
        /// Randomize draws the version through this parameter, under the key above, unless the
        /// caller's parameter dictionary supplies its own entry.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        public const string RandomizeCountItemsKey = "BgpMostRecentTestData.CountItems";
        /// <summary>
        /// Parameter Randomize uses to draw how many regular items to generate; the final map can
        /// hold fewer, because AddPeerToItem drops some items and merges others.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 1, 1, 1, 1, 1, 2, 2, 2, 3, 4, 5);
        public const string RandomizeCountItemsLiveKey = "BgpMostRecentTestData.CountItemsLive";
        /// <summary>
        /// Parameter Randomize uses to draw how many live items to generate; it is consulted only
        /// for versions above 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountItemsLive = new RandomizeParameter(RandomizeCountItemsLiveKey, 0, 0, 0, 0, 0, 1, 1, 1, 2, 2);
        public const string RandomizeQueryPrefixKey = "BgpMostRecentTestData.QueryPrefix";
        /// <summary>
        /// Parameter Randomize uses to draw the query prefix string, for versions above 1 only.
        /// </summary>
        private static readonly RandomizeParameter RandomizeQueryPrefix = new EnglishStringRandomizeParameter(RandomizeQueryPrefixKey, 8, 16);
        public const string RandomizeTestIdKey = "BgpMostRecentTestData.TestId";
        /// <summary>
        /// Parameter Randomize uses to draw the test id.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 100000L, 1000000L);
        /// <summary>
        /// Byte keys name the fields in the serialized dictionary: test id 1, items 2, query prefix
        /// 3, live items 4. Changing them makes previously written data unreadable.
        /// </summary>
        private const byte ByteKeyTestId = 1;
        private const byte ByteKeyItems = ByteKeyTestId + 1;
        private const byte ByteKeyQueryPrefix = ByteKeyItems + 1;
        private const byte ByteKeyItemsLive = ByteKeyQueryPrefix + 1;
        /// <summary>
        /// Minimum starting capacity for a top-level map created in Update or UpdateNoChanges;
        /// Update uses Math.Max(17, item count), so 40 items give 40 and 5 items give 17.
        /// </summary>
        private const int DictionaryCapacityMin = 17;
        private const string TimeIntervalKeyTimestampOutOfOrderIdName = "Synthetic-Location";
        private const string TimeIntervalKeyTimestampOutOfOrderPrefix = "bgp_push_update_timestamp_out_of_order";
        private const string TimeIntervalKeyTimestampOutOfOrderDescriptionPrefix = "Counts BGP push request data that is \"out-of-order\" from what was most recently cached, ";
        /// <summary>
        /// The metric names are built by concatenation, for example
        /// "bgp_push_update_timestamp_out_of_order" + "_via_events".
        /// </summary>
        private const string TimeIntervalKeyTimestampOutOfOrderViaEvents = TimeIntervalKeyTimestampOutOfOrderPrefix + "_via_events";
        private const string TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription = TimeIntervalKeyTimestampOutOfOrderDescriptionPrefix + "via events.";
        private const string TimeIntervalKeyTimestampOutOfOrderViaNoChanges = TimeIntervalKeyTimestampOutOfOrderPrefix + "_via_no_changes";
        private const string TimeIntervalKeyTimestampOutOfOrderViaNoChangesMonitorDesscription = TimeIntervalKeyTimestampOutOfOrderDescriptionPrefix + "via no-changes.";

        /// <summary>
        /// Regular map, peer id to prefix to cached item. It is null until something is added, and
        /// it is null again after Read, Randomize or copying when there are no items.
        /// </summary>
        private Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> _dictionaryPeerToItems = null;
        /// <summary>
        /// Live map with the same shape, targeted by Update only when isRequestRISLive is true.
        /// </summary>
        private Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> _dictionaryPeerToItemsLive = null;
        /// <summary>
        /// Guards both maps and _queryPrefix; _testId is read and written outside it.
        /// </summary>
        private object _lockItems = new object();
        private long _testId;
        private string _queryPrefix;

        #region Public properties

        /// <summary>
        /// Counts peer ids, not cached items, and returns 0 when the map is null. Monitor locks are
        /// re-entrant, so Write can call this while already holding _lockItems.
        /// </summary>
        public int CountPeers
        {
            get
            {
                lock (_lockItems)
                {
                    return _dictionaryPeerToItems?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// Live counterpart of CountPeers: peer ids in the live map, 0 when it is null.
        /// </summary>
        public int CountPeersLive
        {
            get
            {
                lock (_lockItems)
                {
                    return _dictionaryPeerToItemsLive?.Count ?? 0;
                }
            }
        }

        public string QueryPrefix
        {
            get
            {
                lock (_lockItems)
                {
                    return _queryPrefix;
                }
            }
        }
        public long TestId
        {
            get
            {
                return _testId;
            }
            set
            {
                _testId = value;
            }
        }

        #endregion Public properties

        public override byte CurrentVersion => CurrentVersionValue;
        public override int DictionaryCapacity => 3 + 2;
        /// <summary>
        /// Boxes the long test id, so key comparison is by the id's value.
        /// </summary>
        public object Key => _testId; 

        #region Constructors

        /// <summary>
        /// Leaves both maps and the query prefix null and the test id 0 until Read, Randomize or
        /// Update fills them.
        /// </summary>
        public BgpMostRecentTestData()
        {
        }

        /// <summary>
        /// Holds only the source's lock while copying its prefix and maps, so the source can't
        /// change mid-copy; the test id is read before taking the lock.
        /// </summary>
        public BgpMostRecentTestData(BgpMostRecentTestData copyFrom)
            : base(copyFrom)
        {
            _testId = copyFrom._testId;
            lock (copyFrom._lockItems)
            {
                _queryPrefix = copyFrom._queryPrefix;
                // Each cached item is rebuilt through its copy constructor, so the new object
                // holds its own item wrappers rather than the source's.
                CopyPeerDictionary(copyFrom._dictionaryPeerToItems, out _dictionaryPeerToItems);
                CopyPeerDictionary(copyFrom._dictionaryPeerToItemsLive, out _dictionaryPeerToItemsLive);
            }
        }

        public BgpMostRecentTestData(long testId)
        {
            _testId = testId;
        }

        #endregion Constructors

        #region Static methods
        
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Files an item under its peer and prefix, creating the inner map on first use. Items with
        /// peer id 0 or an empty prefix are silently skipped, and a second item with the same peer
        /// and prefix replaces the first.
        /// </summary>
        private static void AddPeerToItem(BgpMostRecentTestDataItem dataItem, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
        {
            BgpDataItem item = dataItem.Item;
            int peerId = item.PeerId;
            string prefix = item.Prefix;
            if (peerId == 0 || string.IsNullOrEmpty(prefix))
                return;

            Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem;
            if (!dictionaryPeerToItems.TryGetValue(peerId, out dictionaryPrefixToItem))
            {
                dictionaryPrefixToItem = new Dictionary<string, BgpMostRecentTestDataItem>();
                dictionaryPeerToItems[peerId] = dictionaryPrefixToItem;
            }

            dictionaryPrefixToItem[prefix] = dataItem;
        }

        /// <summary>
        /// Deep map comparison: both maps null or empty count as equal. A matching nonzero count
        /// means the other map is non-null, so its lookups are reached only then. Items are
        /// compared with their own Equals.
        /// </summary>
        private static bool Equals(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsOther)
        {
            int count = dictionaryPeerToItems?.Count ?? 0;
            int countOther = dictionaryPeerToItemsOther?.Count ?? 0;
            bool equals = ( count == countOther );
            if( equals && 0 < count ) {
                foreach( var peerPair in dictionaryPeerToItems ) {
                    Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItemOther;
                    equals = dictionaryPeerToItemsOther.TryGetValue( peerPair.Key, out dictionaryPrefixToItemOther );
                    if( !equals ) {
                        break;
                    }
                    Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem = peerPair.Value;
                    equals = ( dictionaryPrefixToItem.Count == dictionaryPrefixToItemOther.Count );
                    if( !equals ) {
                        break;
                    }
                    foreach( var pair in dictionaryPrefixToItem ) {
                        BgpMostRecentTestDataItem itemOther;
                        equals = dictionaryPrefixToItemOther.TryGetValue( pair.Key, out itemOther ) && pair.Value.Equals( itemOther );
                        if( !equals ) {
                            break;
                        }
                    }
                    if( !equals ) {
                        break;
                    }
                }
            }

            return equals;
        }

        /// <summary>
        /// Flattens a map into one list in enumeration order, or returns null when the map is null
        /// or empty. The capacity uses the peer count, so the list may grow past it.
        /// </summary>
        private static List<BgpMostRecentTestDataItem> GetListBgpMostRecentTestDataItems(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
        {
            List<BgpMostRecentTestDataItem> list = null;
            int count = dictionaryPeerToItems?.Count ?? 0;
            if (0 < count) {
                list = new List<BgpMostRecentTestDataItem>(count);
                foreach (var outerPair in dictionaryPeerToItems) {
                    foreach (var innerPair in outerPair.Value) {
                        list.Add(innerPair.Value);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Produces null for a null or empty source. Otherwise it builds new inner maps and new
        /// item wrappers, so the copy's item wrappers are separate from the source's.
        /// </summary>
        private static void CopyPeerDictionary(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> copyFrom, out Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> copyTo)
        {
            int count = copyFrom?.Count ?? 0;
            copyTo = 0 < count ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(count) : null;
            if (null == copyTo)
                return;

            foreach (var outerPair in copyFrom)
            {
                Dictionary<string, BgpMostRecentTestDataItem> prefixToItem = new Dictionary<string, BgpMostRecentTestDataItem>();
                copyTo[outerPair.Key] = prefixToItem;
                foreach(var innerPair in outerPair.Value)
                {
                    prefixToItem[innerPair.Key] = new BgpMostRecentTestDataItem(innerPair.Value);
                }
            }
        }

        /// <summary>
        /// Expired means the previous window plus the minimum age is at or before the new window.
        /// For example, prev 10:00:00, 3600 s and new 11:00:00 gives 11:00 &lt;= 11:00, so the data
        /// is expired. It only ever raises updateStatus to NeedsFullState and never lowers it.
        /// </summary>
        private static bool IsExpiredData(DateTime scheduleWindowTimePrev, DateTime scheduleWindowTimeNew, int minAgeSecToExpire, ref BgpMostRecentTestCacheJob.UpdateStatus updateStatus)
        {
            bool isExpiredData = scheduleWindowTimePrev.AddSeconds(minAgeSecToExpire) <= scheduleWindowTimeNew;
            if (isExpiredData)
                updateStatus = BgpMostRecentTestCacheJob.UpdateStatus.NeedsFullState;
            return isExpiredData;
        }

        /// <summary>
        /// Compares only the Hour component: 10:59 against 11:00 is a new hour, but 10:30 on one
        /// day against 10:30 the next day is not.
        /// </summary>
        private static bool IsNewHourData(DateTime scheduleWindowTimePrev, DateTime scheduleWindowTimeNew)
        {
            return scheduleWindowTimePrev.Hour != scheduleWindowTimeNew.Hour;
        }

        /// <summary>
        /// Clears events on the cached BgpDataItem object in place and reports it as updated,
        /// unless the peer is down or the test is disabled, in which case only the counter moves.
        /// The entry is then replaced by a wrapper stamped with the new window time.
        /// </summary>
        private static void AddFromCachedToUpdatedForNewHour(Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem, BgpUpdateHelperData helperData, BgpMostRecentTestDataItem dataItemFound, DateTime scheduleWindowTimeNew)
        {
            BgpDataItem item = dataItemFound.Item;
            item.ClearEvents(true);
            if (!item.IsStatusDownOrTestDisabled)
                helperData.AddUpdatedItem(item);
            else helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
            dictionaryPrefixToItem[item.Prefix] = new BgpMostRecentTestDataItem(scheduleWindowTimeNew, item);
        }

        /// <summary>
        /// Overwrites the pushed BgpData's lists with this call's results, so the caller's BgpData
        /// afterwards holds only the updated items, the unchanged peer/prefix pairs and the
        /// down-or-disabled count. It then bumps the data's version.
        /// </summary>
        private static bool FinalizeBgpData(BgpData bgp, BgpUpdateHelperData helperData)
        {
            bgp.ListItems = helperData.ListItemsUpdated;
            bgp.ListUnchangedPeerResponses = helperData.ListUnchangedPeerResponses;
            bgp.CountUnchangedPeerResponsesForNoPath = helperData.CountUnchangedPeerResponsesForPeerDownOrTestDisabled;

            bgp.UpdateVersion();
            return helperData.HasAnyUpdates;
        }

        /// <summary>
        /// Validity is decided by the FeederBgpPeerJob singleton; only on success are the matched
        /// peer's members copied into the item, which later steps such as
        /// IsStatusDownOrTestDisabled may read.
        /// </summary>
        public static bool IsValidBgpPeer(
            short syntheticLocationId,
            BgpDataItem bgpDataItem,
            DateTime timestampUtc,
            AvailableMonitorType? monitorType = null)
        {
            bool isValidBgpPeer;
            isValidBgpPeer = FeederBgpPeerJob.Instance.IsValidBgpPeer(
                syntheticLocationId,
                bgpDataItem.PeerStruct,
                timestampUtc,
                out FeederBgpPeer bgpPeer,
                monitorType);
            if (isValidBgpPeer)
                bgpDataItem.AssignPeerMembers(bgpPeer);
            return isValidBgpPeer;
        }

        #endregion Static methods 

        #region ICloneable, IComparable, IEquatable implementations

        /// <summary>
        /// Returns a new object built by the copy constructor, with its own maps and item wrappers.
        /// </summary>
        public object Clone() => new BgpMostRecentTestData(this);

        /// <summary>
        /// Orders by test id only, so two objects with the same id compare as 0 even when Equals is
        /// false.
        /// </summary>
        public int CompareTo(BgpMostRecentTestData other) => _testId.CompareTo(other.TestId);

        #endregion ICloneable, IComparable, IEquatable implementations

        #region IJsonReaderWriterByteDictionary implementation

        public override void Write(BinaryWriter writer)
        {
            // The base state is written before the byte-keyed payload, and Read consumes them in
            // the same order.
            base.Write(writer);
            JsonObject.WriteByteBson(this, writer, true, 4);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadByteBson(this, reader, true);
        }

        /// <summary>
        /// Rebuilds both maps from the flat item lists through AddPeerToItem, so items with peer 0
        /// or an empty prefix are dropped and duplicates collapse. A missing or empty list leaves
        /// its map null.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);

            // The test id is set outside the lock, in line with the TestId property, which is also
            // unlocked.
            _testId = deserializer.GetLong(ByteKeyTestId);

            deserializer.GetListWithObjects(ByteKeyItems, out List<BgpMostRecentTestDataItem> listItems, null, null, true);
            deserializer.GetListWithObjects(ByteKeyItemsLive, out List<BgpMostRecentTestDataItem> listItemsLive, null, null, true);

            int count = listItems?.Count ?? 0;
            int countLive = listItemsLive?.Count ?? 0;

            lock (_lockItems)
            {
                _queryPrefix = deserializer.GetString(ByteKeyQueryPrefix);

                // Capacity here is the item count, which is at least the number of peers the items
                // produce.
                _dictionaryPeerToItems = 0 < count ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(count) : null;
                for (int i = 0; i < count; i++)
                    AddPeerToItem(listItems[i], _dictionaryPeerToItems);
                _dictionaryPeerToItemsLive = 0 < countLive ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(countLive) : null;
                for (int i = 0; i < countLive; i++)
                    AddPeerToItem(listItemsLive[i], _dictionaryPeerToItemsLive);
            }
        }

        /// <summary>
        /// Writes the test id and query prefix, then each map as a flat list only when it has
        /// peers; an empty map is omitted, so Read turns it back into null.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);

            builder.AddEntry(ByteKeyTestId, _testId);

            lock (_lockItems)
            {
                builder.AddEntry(ByteKeyQueryPrefix, _queryPrefix);
                int count = CountPeers;
                if (0 < count) builder.AddEntry(ByteKeyItems, GetListBgpMostRecentTestDataItems(_dictionaryPeerToItems));
                int countLive = CountPeersLive;
                if (0 < countLive) builder.AddEntry(ByteKeyItemsLive, GetListBgpMostRecentTestDataItems(_dictionaryPeerToItemsLive));
            }
        }

        #endregion IJsonReaderWriterByteDictionary implementation

        #region IMonitorHeaderPivoted, IMonitorContentPivoted implementation

        /// <summary>
        /// Header cells come from a blank item, so the header does not depend on any cached data.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter w = new HtmlWriter();

            BgpMostRecentTestDataItem item = new BgpMostRecentTestDataItem();
            w.Table().Tr().Append(item.GetMonitorHeaderCells(format)).TrEnd();

            return w.ToString();
        }

        public string GetMonitorHeaderPivoted(MonitorFormat format) => GetMonitorHeader(format);

        /// <summary>
        /// Returns an empty string when neither map has peers; otherwise writes regular rows and
        /// then live rows, both without nested headers or footers.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            int peersNotLive = CountPeers;
            int peersLive = CountPeersLive;
            if (0 == peersNotLive && 0 == peersLive) {
                return string.Empty;
            } 

            HtmlWriter w = new HtmlWriter();
            lock (_lockItems)
            {
                GetMonitorContent(format, w, _dictionaryPeerToItems, false, false);
                GetMonitorContent(format, w, _dictionaryPeerToItemsLive, true, false);
            }
            return w.ToString();
        }

        public string GetMonitorContentPivoted( MonitorFormat format ) => this.GetMonitorContent( format );

        /// <summary>
        /// Writes one labeled row per map, such as "Test-Peers (12)" or "Test-Peers-Live (3)",
        /// where the number is the count of peers, not items. The cell holds a nested table with
        /// header and footer.
        /// </summary>
        internal void GetMonitorContent(MonitorFormat format, HtmlWriter w, bool isLiveRecord)
        {
            lock (_lockItems)
            {
                Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems = isLiveRecord ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
                int count = dictionaryPeerToItems?.Count ?? 0;
                if (0 < count)
                {
                    string isLive = isLiveRecord ? "-Live" : string.Empty;
                    w.Tr().Td($"Test-Peers{isLive} ({count:n0})").Td();
                    GetMonitorContent(format, w, dictionaryPeerToItems, isLiveRecord, true);
                    w.TdEnd().TrEnd();
                }
            }
        }

        /// <summary>
        /// Header cells are taken from the first item rendered and the footer from the last;
        /// lastPollDateTime is just the most recently rendered item. Nothing is written for a null
        /// or empty map.
        /// </summary>
        private static void GetMonitorContent(MonitorFormat format, HtmlWriter w, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems, bool isLiveRecord, bool showHeaderFooter)
        {
            int count = dictionaryPeerToItems?.Count ?? 0;
            if (0 == count)
                return;

            BgpMostRecentTestDataItem lastPollDateTime = null;
            foreach (var outerPair in dictionaryPeerToItems)
            {
                foreach (var innerPair in outerPair.Value)
                {
                    if (showHeaderFooter && null == lastPollDateTime)
                        w.Table().Tr().Append(innerPair.Value.GetMonitorHeaderCells(format));
                    lastPollDateTime = innerPair.Value;
                    w.Tr().Append(lastPollDateTime.GetMonitorContentCells(format, isLiveRecord)).TrEnd();
                }
            }
            if(showHeaderFooter && null!=lastPollDateTime)
                w.Tr().Append(lastPollDateTime.GetMonitorFooter(format));
        }
        #endregion IMonitorHeaderPivoted, IMonitorContentPivoted
        
        #region IEquatable<BgpMostRecentTestData> implementation

        /// <summary>
        /// Compares base state, id, prefix and peer counts first; the deep map comparison runs only
        /// when those match and the count is nonzero.
        /// </summary>
        public bool Equals(BgpMostRecentTestData other)
        {
            int count = CountPeers;
            int countLive = CountPeersLive;
            var equals = base.Equals(other)
                && _testId.Equals(other._testId)
                && string.Equals(_queryPrefix, other._queryPrefix)
                && count.Equals(other.CountPeers)
                && countLive.Equals(other.CountPeersLive);
            if (equals)
            {
                equals = (count == 0 || Equals(_dictionaryPeerToItems, other._dictionaryPeerToItems)) && 
                            (countLive == 0 || Equals(_dictionaryPeerToItemsLive, other._dictionaryPeerToItemsLive));
            }

            return equals;
        }

        #endregion IEquatable<BgpMostRecentTestData> implementation

        /// <summary>
        /// The version is drawn first because it decides which fields exist: version 1 has no
        /// prefix and no live items, version 2 adds a prefix, and version 3 adds live items.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _testId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);
            int count = RandomizeUtility.RandomInt( parameters, RandomizeCountItems );
            int countLive = ( 2 < version ) ? RandomizeUtility.RandomInt( parameters, RandomizeCountItemsLive ) : 0;
            lock (_lockItems)
            {
                // The prefix is reset first so that versions 1 and below end with a null prefix
                // rather than a value kept from before.
                _queryPrefix = null;
                if (1 < version)
                    _queryPrefix = RandomizeUtility.RandomString(parameters, RandomizeQueryPrefix);
                // Generated items pass through AddPeerToItem, so peer 0, empty prefixes and
                // duplicate peer/prefix pairs can leave fewer items than count.
                _dictionaryPeerToItems = 0 < count ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(count) : null;
                for (int i = 0; i < count; i++)
                    AddPeerToItem(RandomizeUtility.RandomizeObject<BgpMostRecentTestDataItem>(parameters), _dictionaryPeerToItems);
                _dictionaryPeerToItemsLive = 0 < countLive ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>( countLive ) : null;
                for( int i = 0; i < countLive; i++ )
                    AddPeerToItem(RandomizeUtility.RandomizeObject<BgpMostRecentTestDataItem>(parameters), _dictionaryPeerToItemsLive );
            }
        }

        /// <summary>
        /// Adds to the caller's running totals rather than resetting them, so one set of counters
        /// can be summed across many tests. Items whose HasErrorForNextRun is set are counted as
        /// having no path.
        /// </summary>
        public void GetTotalCounts(ref int countPeersTotal, ref int countBgpItemsTotal, ref int countBgpItemsWithNoPath, bool useLiveRecords = false)
        {
            lock (_lockItems)
            {
                Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems = useLiveRecords ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
                int count = dictionaryPeerToItems?.Count ?? 0;
                if (0 < count)
                {
                    countPeersTotal += count;
                    foreach (var outerPair in dictionaryPeerToItems)
                    {
                        Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem = outerPair.Value;
                        int countInner = dictionaryPrefixToItem.Count;
                        countBgpItemsTotal += countInner;
                        foreach (var innerPair in dictionaryPrefixToItem)
                        {
                            BgpMostRecentTestDataItem item = innerPair.Value;
                            if (item.Item.HasErrorForNextRun)
                                ++countBgpItemsWithNoPath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached wrapper itself, not a copy, or null when the map, peer or prefix is
        /// missing.
        /// </summary>
        public BgpMostRecentTestDataItem GetBgpItem(int peerId, string prefix, bool useLiveRecords = false)
        {
            BgpMostRecentTestDataItem item = null;
            lock (_lockItems)
            {
                Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems = useLiveRecords ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
                if (null != dictionaryPeerToItems)
                {
                    Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem;
                    if(dictionaryPeerToItems.TryGetValue(peerId, out dictionaryPrefixToItem))
                        dictionaryPrefixToItem.TryGetValue(prefix, out item);
                }
            }

            return item;
        }

        /// <summary>
        /// Adds the peer ids of both maps to the caller's set; ids already present stay once.
        /// </summary>
        internal void AssignActivePeers(HashSet<int> setPeerIds)
        {
            lock (_lockItems)
            {
                AssignActivePeers(setPeerIds, _dictionaryPeerToItems);
                AssignActivePeers(setPeerIds, _dictionaryPeerToItemsLive);
            }
        }

        private static void AssignActivePeers(HashSet<int> setPeerIds, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
        {
            if (null != dictionaryPeerToItems)
            {
                foreach (int peerId in dictionaryPeerToItems.Keys)
                    setPeerIds.Add(peerId);
            }
        }

        /// <summary>
        /// Merges one pushed BgpData into the regular or live map under the lock, then reports
        /// counters on the response and rewrites bgp through FinalizeBgpData. It returns true when
        /// there is anything to pass on.
        /// </summary>
        internal bool Update(
            BgpPushResponseData response,
            BgpData bgp,
            DateTime scheduleWindowTimeNew,
            short syntheticLocationId,
            int minAgeSecToExpire,
            DateTime timestampUtc,
            Dictionary<int, BgpPeerResendData> dictionaryPeerResends,
            ConcurrentDictionary<int, bool> dictionaryPeersInUseFromTests,
            FeederTest test,
            bool isFullStateOnly,
            bool isLogServer,
            bool isFullStateOnlyOverride,
            bool isRequestRISLive)
        {
            // A null or empty push changes nothing, reports nothing and returns false before the
            // lock is taken.
            int count = bgp?.CountItems ?? 0;
            if ( 0 == count ) {
                return false;
            }
            BgpMostRecentTestCacheJob.UpdateStatus updateStatus = BgpMostRecentTestCacheJob.UpdateStatus.None;
            BgpUpdateHelperData helperData = new BgpUpdateHelperData(count);
            bool anyPeerUpdated = false;
            bool reinitializeDictionaryPrefixToItem = false;
            // The no-changes map is built only when every one of these is false: a log server, not
            // RIS live, no override, and not a full-state push while the default says to skip the
            // check. Only then does ApplyEventsForLogServer track cached prefixes missing from the
            // push.
            bool doNoChangesCheck = isRequestRISLive || !isLogServer || isFullStateOnlyOverride || ( isFullStateOnly && !BgpMostRecentTestCacheJob.DoNoChangesCheckDuringFullStatePushDefault );
            Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToNoChanges = !doNoChangesCheck ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>() : null;
            // Per-peer item counts are kept only for log servers, to cap items per peer at
            // MaxSubnetsStatic.
            Dictionary<int, int> dictionaryPeerCounts = isLogServer ? new Dictionary<int, int>(count) : null;
            // Peers accepted from this push; these later skip their resend entries and are marked
            // in use in dictionaryPeersInUseFromTests.
            HashSet<int> setPeerIds = new HashSet<int>();
            int countOutOfOrders = 0;
            int countPeerNoChanges = 0;
            int countEvents = 0;
            int countBgpItemsForPeerMax = BgpPullConfigurationData.MaxSubnetsStatic;

            List<BgpDataItem> listBgpItems = bgp.ListItems;
            string queryPrefixNew = bgp.QueryPrefix;
            // Tests enabled for basic BGP check peers against the basic monitor type; all other
            // tests use the scan type.
            AvailableMonitorType monitorType = test.IsEnabledForBgpBasic ? AvailableMonitorType.ActiveMonitorBgp : AvailableMonitorType.ActiveMonitorBgpScan;
            lock (_lockItems)
            {
                if (!isRequestRISLive)
                {
                    if (null == _dictionaryPeerToItems)
                        _dictionaryPeerToItems = new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(Math.Max(DictionaryCapacityMin, count));
                }
                else
                {
                    if (null == _dictionaryPeerToItemsLive)
                        _dictionaryPeerToItemsLive = new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(Math.Max(DictionaryCapacityMin, count));
                }

                // Every write below goes to this one map, chosen by the RIS live flag.
                Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsToUse = !isRequestRISLive ? _dictionaryPeerToItems : _dictionaryPeerToItemsLive;

                // A new non-empty query prefix that differs from the stored one schedules a wipe.
                // The wipe happens only when the first valid item arrives, so a push with no valid
                // items keeps the old data and the old prefix.
                if (!string.IsNullOrEmpty(queryPrefixNew) && !string.Equals(queryPrefixNew, _queryPrefix)) {
                    reinitializeDictionaryPrefixToItem = true;
                }
                for( int i = 0; i < count; ++i ) {
                    var item = listBgpItems[i];
                    // An item without a prefix is kept only if it carries a loggable error; it is
                    // then filed under the query prefix.
                    if (string.IsNullOrEmpty(item.Prefix) )
                    {
                        if (!item.HasLogableError)
                        {
                            // no prefix and no error. Move on.
                            continue;
                        }

                        item.Prefix = queryPrefixNew;
                    }
                    // Live requests keep only items that carry events.
                    if (isRequestRISLive && !item.HasEvents) {
                        continue;
                    }
                    if( !IsValidBgpPeer( syntheticLocationId, item, timestampUtc, monitorType ) )
                        continue;
                    if ( !anyPeerUpdated )
                    {
                        anyPeerUpdated = true;
                        if (reinitializeDictionaryPrefixToItem) {
                            _queryPrefix = queryPrefixNew;
                            dictionaryPeerToItemsToUse.Clear();
                        }
                    }

                    int peerId = item.PeerId;
                    Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem;
                    // The first item of a peer, when no-change checks run or the peer is down or
                    // disabled, starts the peer afresh. For example, cached prefixes A and B with
                    // a push holding only A leave peer 7 with just A. A non-log server first
                    // rejects the item if its cache entry is at least as new as the item's
                    // LastModifiedUtc.
                    if (setPeerIds.Add(peerId) && (doNoChangesCheck || item.IsStatusDownOrTestDisabled)) {
                        // this is the first record for this peer, and we are making no-change checks or
                        // the peer is down or the test is disabled
                        if (!isLogServer &&
                            dictionaryPeerToItemsToUse.TryGetValue(peerId, out dictionaryPrefixToItem) &&
                            dictionaryPrefixToItem.TryGetValue(item.Prefix, out BgpMostRecentTestDataItem itemDateTimeCache) &&
                            itemDateTimeCache.TimestampUtc >= item.LastModifiedUtc) {
                            // The most recent test data ALWAYS wins.
                            setPeerIds.Remove(peerId);
                            // Removing the peer from the set above means its next item in this
                            // push goes through the first-item check again.
                            ++countOutOfOrders;
                            TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaEvents, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription);
                            continue;
                        }

                        // Later items of the same peer take the else branch and look up the inner
                        // map that earlier items of this push rebuilt.
                        dictionaryPeerToItemsToUse.Remove(peerId);  // Need to remove all prefixes for the peer as well
                        dictionaryPrefixToItem = null;
                    } else {
                        dictionaryPeerToItemsToUse.TryGetValue(peerId, out dictionaryPrefixToItem);
                    }

                    // Log servers apply at most MaxSubnetsStatic items per peer; with a maximum of
                    // 3, items 1 to 3 are applied and every later item adds to countEvents. A
                    // missing count reads as 0, so the first item stores 1.
                    if ( isLogServer ) {
                        // If we haven't seen this peer yet, or if it hasn't reached the per-peer limit, then apply it
                        if (!dictionaryPeerCounts.TryGetValue(peerId, out int countBgpItemsForPeer) || countBgpItemsForPeer < countBgpItemsForPeerMax) {
                            {
                                dictionaryPeerCounts[peerId] = ++countBgpItemsForPeer;

                                // A false result means the cached item is newer, or is equal and
                                // not within a full-state push; the pair is recorded as out of
                                // order with both window times.
                                if( !ApplyEventsForLogServer( dictionaryPeerToItemsToUse, dictionaryPeerToNoChanges, item, scheduleWindowTimeNew, minAgeSecToExpire, dictionaryPrefixToItem, helperData, isFullStateOnly, out DateTime scheduleWindowTimePrev ) ) {
                                    BgpOutOfOrderCacheJob.Instance?.Add(new BgpOutOfOrderData(TestId, peerId, item.Prefix, scheduleWindowTimePrev, scheduleWindowTimeNew));
                                    ++countOutOfOrders;
                                    TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaEvents, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription);
                                }
                                continue;
                            }
                        }
                        // else peer is over its limit. Don't apply.
                        ++countEvents;
                        // Items over the per-peer limit are counted and then reported on the
                        // response as too much data by peer.
                        continue;
                    }

                    // Start server processing
                    if( !ApplyEventsForCaptureServer(dictionaryPeerToItemsToUse, item, dictionaryPrefixToItem, helperData, ref countEvents, out DateTime lastModifiedUtcPrev ) ) {
                        BgpOutOfOrderCacheJob.Instance?.Add(new BgpOutOfOrderData(TestId, peerId, item.Prefix, lastModifiedUtcPrev, item.LastModifiedUtc));
                        ++countOutOfOrders;
                        TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaEvents, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription);
                    }
                }

                // A null map lifts the comparison to false, so this block runs only in the
                // log-server mode that built the no-changes map. That mode excludes RIS live, so
                // the regular map is the one in use below.
                if ( 0 < dictionaryPeerToNoChanges?.Count ) {
                    // Handles cached prefixes that the push did not mention; the callback finds
                    // the resend entry for a peer so that expired data can be asked for again.
                    ApplyNoChangesFromEvents(
                        dictionaryPeerToNoChanges,
                        scheduleWindowTimeNew,
                        minAgeSecToExpire,
                        ref updateStatus,
                        helperData,
                        test,
                        isFullStateOnly,
                        actionGetPeerResendData: ( x ) => {
                            BgpPeerResendData peerResendData = null;
                            dictionaryPeerResends?.TryGetValue( x, out peerResendData );
                            return peerResendData;
                        }
                    );

                    if (null != dictionaryPeerResends)
                    {
                        foreach (var pair in dictionaryPeerResends)
                        {
                            int peerId = pair.Key;
                            // Resends for peers already seen in this push are skipped; other peers
                            // are added here, so they are also marked in use even if the type
                            // check below skips them.
                            if (!setPeerIds.Add(peerId))
                            {
                                // peer data was already applied (out-of-order data that we had at least one event for)
                                continue;
                            }
                            BgpPeerResendData item = pair.Value;

                            // skip if not enabled for test type
                            if (!item.BgpPeer.IsEnabledByMonitorType(monitorType))
                            {
                                continue;
                            }

                            // A false result from ApplyNoChanges means the cache already holds
                            // data at or after the new window, which is counted as an out-of-order
                            // no-change.
                            if (_dictionaryPeerToItems.TryGetValue(peerId, out Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem))
                            {
                                if (!ApplyNoChanges(scheduleWindowTimeNew, peerId, minAgeSecToExpire, dictionaryPrefixToItem, ref updateStatus, item, helperData, test, isFullStateOnly))
                                {
                                    ++countPeerNoChanges;
                                    TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaNoChanges, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaNoChangesMonitorDesscription);
                                }
                            }
                            else
                            {
                                // A peer with no cached data records this test on its resend
                                // entry.
                                item.AddTestId(test);
                            }
                        }
                    }
                }
            }

            // Marks peers in use after the lock is released, so the shared concurrent dictionary
            // is never written while holding _lockItems.
            foreach( var setPeerId in setPeerIds ) {
                dictionaryPeersInUseFromTests[setPeerId] = true;
            }

            // Counters are reported only when nonzero.
            if ( 0 < countEvents )
                response.IncrementTooMuchDataByPeer(countEvents);
            if ( 0 < countOutOfOrders )
                response.IncrementOutOfOrderEvent( countOutOfOrders );
            if ( 0 < countPeerNoChanges )
                response.IncrementOutOfOrderNoChange( countPeerNoChanges );

            return FinalizeBgpData(bgp, helperData);
        }

        /// <summary>
        /// Processes a push that carries only resend requests, with no items, against the regular
        /// map. The peer resend dictionary must be non-null because it is enumerated directly.
        /// Full-state-only is always false here.
        /// </summary>
        internal bool UpdateNoChanges(
            BgpPushResponseData response,
            BgpData bgp,
            DateTime scheduleWindowTimeNew,
            short syntheticLocationId,
            int minAgeSecToExpire,
            DateTime timestampUtc,
            Dictionary<int, BgpPeerResendData> dictionaryPeerResends,
            FeederTest test)
        {
            BgpMostRecentTestCacheJob.UpdateStatus updateStatus = BgpMostRecentTestCacheJob.UpdateStatus.None;
            int countPeerNoChanges = 0;
            BgpUpdateHelperData helperData = new BgpUpdateHelperData();
            AvailableMonitorType monitorType = test.IsEnabledForBgpBasic ? AvailableMonitorType.ActiveMonitorBgp : AvailableMonitorType.ActiveMonitorBgpScan;
            // The stored query prefix is copied to the outgoing data, so it matches what the cache
            // was built for.
            bgp.QueryPrefix = _queryPrefix;
            lock (_lockItems)
            {
                if (null == _dictionaryPeerToItems)
                    _dictionaryPeerToItems = new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(DictionaryCapacityMin);

                foreach (var pair in dictionaryPeerResends)
                {
                    int peerId = pair.Key;
                    BgpPeerResendData item = pair.Value;

                    // skip if not enabled for test type
                    if (!item.BgpPeer.IsEnabledByMonitorType(monitorType))
                    {
                        continue;
                    }

                    if (_dictionaryPeerToItems.TryGetValue(peerId, out Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem))
                    {
                        // Uses the same per-peer no-change logic as Update's resend loop.
                        if (!ApplyNoChanges(scheduleWindowTimeNew, peerId, minAgeSecToExpire, dictionaryPrefixToItem, ref updateStatus, pair.Value, helperData, test, false))
                        {
                            ++countPeerNoChanges;
                            TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaNoChanges, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaNoChangesMonitorDesscription);
                        }
                    }
                    else
                    {
                        item.AddTestId(test);
                    }
                }
            }

            if ( 0 < countPeerNoChanges )
                response.IncrementOutOfOrderNoChange( countPeerNoChanges );

            return FinalizeBgpData(bgp, helperData);
        }

        /// <summary>
        /// Walks every cached prefix of one peer. Data at or after the new window marks the result
        /// invalid, and only the first such prefix is logged; in a full-state push an exactly equal
        /// time is tolerated. Expired data re-requests the test, a new hour refreshes the item, and
        /// anything else is reported unchanged.
        /// </summary>
        private bool ApplyNoChanges(DateTime scheduleWindowTimeNew, int peerId, int minAgeSecToExpire, Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem, ref BgpMostRecentTestCacheJob.UpdateStatus updateStatus, BgpPeerResendData peerResendData, BgpUpdateHelperData helperData, FeederTest test, bool isFullStateOnly)
        {
            bool allCachedDataIsValid = true;
            List<BgpMostRecentTestDataItem> listItemsForNewHour = null;
            foreach (var itemCache in dictionaryPrefixToItem.Values)
            {
                DateTime timestampUtcPrev = itemCache.TimestampUtc;
                if (timestampUtcPrev >= scheduleWindowTimeNew)
                {
                    // We have newer data and do not need to do anything with this item
                    if (allCachedDataIsValid && (!isFullStateOnly || timestampUtcPrev > scheduleWindowTimeNew) )
                    {
                        allCachedDataIsValid = false;
                        BgpOutOfOrderCacheJob.Instance?.Add(new BgpOutOfOrderData(TestId, peerId, itemCache.Item.Prefix, timestampUtcPrev, scheduleWindowTimeNew, false));
                    }
                    continue;
                }

                if (IsExpiredData(timestampUtcPrev, scheduleWindowTimeNew, minAgeSecToExpire, ref updateStatus))
                {
                    peerResendData?.AddTestId(test);
                    continue;
                }
                BgpDataItem itemCached = itemCache.Item;
                // Example: window 11:00, cached 10:45, minimum age 3600 s: not newer, 11:45 is not
                // at or before 11:00 so not expired, but hours 10 and 11 differ, so the item is
                // refreshed.
                if ( IsNewHourData( timestampUtcPrev, scheduleWindowTimeNew ) ) {
                    // This is unchanged from the most recently cached data, but we are in a new hour, and the upstream
                    // pull will be returning this latest data. We will update the cached timestamp and add it to the
                    // update to return
                    itemCache.TimestampUtc = scheduleWindowTimeNew;
                    // Refreshed items are only collected here and applied after the loop, so
                    // dictionaryPrefixToItem is not changed while it is being enumerated.
                    if( null == listItemsForNewHour )
                        listItemsForNewHour = new List<BgpMostRecentTestDataItem>();
                    listItemsForNewHour.Add( itemCache );
                    continue;
                }

                // We can leave this item alone, and can just report back to the upstream pull that we have no
                // changes for this peer/prefix.
                if ( !itemCached.IsStatusDownOrTestDisabled )
                    helperData.AddUnchangedPeerResponse(new ValueTuple<int, string>( peerId, itemCached.Prefix));
                else helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
            }

            int countItemsForNewHour = listItemsForNewHour?.Count ?? 0;
            for (int i = 0; i < countItemsForNewHour; i++) {
                AddFromCachedToUpdatedForNewHour(dictionaryPrefixToItem, helperData, listItemsForNewHour[i], scheduleWindowTimeNew);
            }
            // True only when no cached prefix was at or after the new window, allowing the
            // full-state equality case.
            return allCachedDataIsValid;
        }

        /// <summary>
        /// Decides for a log server whether one pushed item updates the cache, is reported
        /// unchanged, or is out of order. It also builds the peer's snapshot of older cached
        /// prefixes, from which each prefix seen in the push is removed. scheduleWindowTimePrev
        /// stays MinValue when nothing is cached.
        /// </summary>
        private bool ApplyEventsForLogServer(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsToUse, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToNoChanges, BgpDataItem item, DateTime scheduleWindowTimeNew, int minAgeSecToExpire, Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem, BgpUpdateHelperData helperData, bool isFullStateOnly, out DateTime scheduleWindowTimePrev)
        {
            BgpMostRecentTestDataItem itemNew = new BgpMostRecentTestDataItem( scheduleWindowTimeNew, item );
            BgpMostRecentTestDataItem itemCached = null;
            bool forceUpdates = false;
            bool dataItemHasUpdates = false;
            bool allCachedDataIsValid = true;
            bool doSkippedNoChangesProcessing = false;
            string prefix = item.Prefix;
            int peerId = item.PeerId;
            scheduleWindowTimePrev = DateTime.MinValue;
            if ( null != dictionaryPrefixToItem || item.HasLogableError )
            {
                // We may have out of order data sets on the POST side, where data that we were fetching, saw was more
                // recent and therefore assumed as valid, and as such was not cached, in this data. Check for cached data
                // that we may have now skipped. We don't want to update the cached data in this case. We will instead
                // output it to tell the upstream pull to reset its setup in order to trigger regular processing.
                Dictionary<string, BgpMostRecentTestDataItem> dictionaryNoChanges = null;
                // The comparison is false when the no-changes map is null or already has this
                // peer, so the snapshot is taken once per peer per push, from entries older than
                // the new window.
                if( false == dictionaryPeerToNoChanges?.TryGetValue( peerId, out dictionaryNoChanges ) ) {
                    dictionaryNoChanges = new Dictionary<string, BgpMostRecentTestDataItem>();
                    dictionaryPeerToNoChanges[peerId] = dictionaryNoChanges;
                    if( null != dictionaryPrefixToItem ) {
                        foreach( var outerPair in dictionaryPrefixToItem ) {
                            BgpMostRecentTestDataItem cachedDataItem = outerPair.Value;
                            if( cachedDataItem.TimestampUtc < scheduleWindowTimeNew )
                                dictionaryNoChanges[outerPair.Key] = cachedDataItem;
                        }
                    }
                }

                if ( dictionaryPrefixToItem?.TryGetValue(prefix, out itemCached) ?? false) {

                    // A prefix present in the push is no longer missing, so it leaves the
                    // snapshot.
                    dictionaryNoChanges?.Remove( prefix );

                    scheduleWindowTimePrev = itemCached.TimestampUtc;
                    if( scheduleWindowTimePrev != scheduleWindowTimeNew ) {
                        // Example with a minimum age of 600 s and a new window of 11:00: cached
                        // 10:00 is an update; cached 11:05 gives 10:55 <= 11:00, so it is forced;
                        // cached 11:20 gives 11:10, so neither applies and the item is out of
                        // order.
                        if( scheduleWindowTimePrev < scheduleWindowTimeNew ) {
                            // We have a newer record, and need to add/update this peer/prefix.
                            dataItemHasUpdates = true;
                            doSkippedNoChangesProcessing = IsNewHourData( scheduleWindowTimePrev, scheduleWindowTimeNew );
                        } else if( scheduleWindowTimePrev.AddSeconds( -minAgeSecToExpire ) <= scheduleWindowTimeNew )
                            forceUpdates = true;
                    }
                }
            }
            // Writes when nothing is cached, when a newer or forced item has events or differs by
            // EqualsLight, or when a new hour began. A forced item is reported but does not
            // overwrite the newer cached entry.
            if( ( null == itemCached || ( (item.HasEvents || !itemCached.EqualsLight(itemNew) ) && ( dataItemHasUpdates || forceUpdates ) ) ) || doSkippedNoChangesProcessing ) {
                if (null == dictionaryPrefixToItem)
                {
                    dictionaryPrefixToItem = new Dictionary<string, BgpMostRecentTestDataItem>();
                    dictionaryPeerToItemsToUse[peerId] = dictionaryPrefixToItem;
                }
                if( !forceUpdates ) 
                    dictionaryPrefixToItem[prefix] = itemNew;
                helperData.AddUpdatedItem(item);
            } else if(dataItemHasUpdates) {
                if( !itemCached.Item.IsStatusDownOrTestDisabled )
                    helperData.AddUnchangedPeerResponse( new ValueTuple<int, string>( peerId, prefix ) );
                else helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
            } else if (!isFullStateOnly)
                allCachedDataIsValid = false;

            return allCachedDataIsValid;
        }

        /// <summary>
        /// Capture-server rule: only items with events count, and they must be strictly newer than
        /// the cached last-modified time. Items without events are ignored and return true.
        /// </summary>
        private bool ApplyEventsForCaptureServer(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsToUse, BgpDataItem item, Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem, BgpUpdateHelperData helperData, ref int countTooMuchDataByPeer, out DateTime lastModifiedUtcPrev)
        {
            lastModifiedUtcPrev = DateTime.MinValue;
            if(!item.HasEvents)
                return true;

            DateTime lastModifiedUtc = item.LastModifiedUtc;
            BgpMostRecentTestDataItem itemNew = new BgpMostRecentTestDataItem(lastModifiedUtc, item);
            BgpMostRecentTestDataItem itemCached = null;
            bool add = true;
            bool allCachedDataIsValid = true;
            string prefix = item.Prefix;
            if (dictionaryPrefixToItem?.TryGetValue(prefix, out itemCached) ?? false) {
                // Check for events out of order. We only process events after the last modified.
                lastModifiedUtcPrev = itemCached.TimestampUtc;
                TimeSpan seconds = lastModifiedUtc - lastModifiedUtcPrev;
                // A zero or negative difference is not applied and returns false, which the caller
                // counts as out of order.
                add = (seconds > TimeSpan.Zero);
                // Check for too many updates to the same timestamps
                if (add && (seconds.TotalSeconds < 1) && lastModifiedUtc.TruncateToSecond() == lastModifiedUtcPrev.TruncateToSecond()) {
                    if (1 + itemCached.CountEventsPerMostRecentTimestampSecond < BgpPullConfigurationData.MaxCaptureEventsPerSecondStatic) {
                        itemNew.CountEventsPerMostRecentTimestampSecond = (byte)(1 + itemCached.CountEventsPerMostRecentTimestampSecond);
                    } else {
                        add = false;
                        ++countTooMuchDataByPeer;
                    }
                } else if(!add) {
                    allCachedDataIsValid = false;
                }
            } 

            if (add)
            {
                if (null == dictionaryPrefixToItem)
                {
                    dictionaryPrefixToItem = new Dictionary<string, BgpMostRecentTestDataItem>();
                    dictionaryPeerToItemsToUse[item.PeerId] = dictionaryPrefixToItem;
                }
                dictionaryPrefixToItem[prefix] = itemNew;
                helperData.AddUpdatedItem(item);
            }

            return allCachedDataIsValid;
        }

        /// <summary>
        /// Handles the prefixes left in each peer's snapshot, meaning cached, older than the window
        /// and absent from the push. Peers missing from the regular map or with empty snapshots are
        /// skipped. Update ignores the return value.
        /// </summary>
        private bool ApplyNoChangesFromEvents(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToNoChanges, DateTime scheduleWindowTimeNew, int minAgeSecToExpire, ref BgpMostRecentTestCacheJob.UpdateStatus updateStatus, BgpUpdateHelperData helperData, FeederTest test, bool isFullStateOnly = false, Func<int, BgpPeerResendData> actionGetPeerResendData = null)
        {
            foreach ( var pair in dictionaryPeerToNoChanges ) {
                int peerId = pair.Key;
                if( false == _dictionaryPeerToItems.TryGetValue( peerId, out Dictionary <string, BgpMostRecentTestDataItem> dictionaryPrefixToItem ) )
                {
                    continue;
                }
                Dictionary<string, BgpMostRecentTestDataItem> dictionaryNoChanges = pair.Value;
                if( 0 == dictionaryNoChanges.Count )
                {
                    continue;
                }
                // In a full-state push, a prefix that is absent is treated as gone and deleted
                // from the cache.
                if (isFullStateOnly)
                {
                    foreach (var prefixPair in dictionaryNoChanges)
                    {
                        dictionaryPrefixToItem.Remove(prefixPair.Key);
                    }
                    continue;
                }
                foreach( var itemCache in dictionaryNoChanges.Values ) {

                    DateTime timestampUtcPrev = itemCache.TimestampUtc;
                    if ( IsExpiredData(timestampUtcPrev, scheduleWindowTimeNew, minAgeSecToExpire, ref updateStatus) ) {
                        // Without a resend callback, the first expired prefix stops processing and
                        // returns false; Update always passes a callback.
                        if (null == actionGetPeerResendData)
                            return false;
                        actionGetPeerResendData.Invoke(peerId)?.AddTestId(test);   // Re-ask for needed data
                    } else if ( IsNewHourData( timestampUtcPrev, scheduleWindowTimeNew )) {
                        AddFromCachedToUpdatedForNewHour(dictionaryPrefixToItem, helperData, itemCache, scheduleWindowTimeNew);
                    }
                    else
                    {
                        BgpDataItem itemCached = itemCache.Item;
                        if (!itemCached.IsStatusDownOrTestDisabled)
                        {
                            // Reports a copy with its events cleared, so the cached item keeps its
                            // own events.
                            BgpDataItem item = new BgpDataItem(itemCached);
                            item.ClearEvents(true);
                            helperData.AddUpdatedItem(item);
                        }
                        else
                        {
                            helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes each listed peer from both maps; a peer present in both counts twice, so the
        /// result can exceed the list's length.
        /// </summary>
        internal int FlushPeers(List<int> listPeerIds)
        {
            int countFlushedPeers = 0;
            lock (_lockItems)
            {
                foreach (int peerId in listPeerIds)
                {
                    if(_dictionaryPeerToItems?.Remove(peerId) ?? false)
                        ++countFlushedPeers;
                    if (_dictionaryPeerToItemsLive?.Remove(peerId) ?? false)
                        ++countFlushedPeers;
                }
            }

            return countFlushedPeers;
        }

        /// <summary>
        /// Removes prefixes older than the cutoff, drops peers left empty and adds surviving peers
        /// to setActivePeerIds. It returns true when either map still holds at least one peer
        /// afterwards. countRemovals counts removed prefixes.
        /// </summary>
        public bool ExpireOldData( DateTime timestampUtcToExpire, ref int countRemovals, HashSet<int> setActivePeerIds )
        {
            bool hasAnyToExpire = false;
            // One list is reused for every peer and is cleared after each use, so it holds only
            // the current peer's keys.
            List<string> listResponsesToRemove = new List<string>();
            lock ( _lockItems ) {
                // Peer ids are copied into sets first, so peers can be removed from the maps
                // inside the loop without changing the collection being enumerated.
                HashSet<int> setPeerIds = GetHashSetFromDictionaryPeerToItems( _dictionaryPeerToItems );
                HashSet<int> setPeerIdsLive = GetHashSetFromDictionaryPeerToItems( _dictionaryPeerToItemsLive );
                for( int i = 0; i < 2; ++i ) {
                    bool isLive = (1 == i);
                    HashSet<int> setPeerIdsToUse = isLive ? setPeerIdsLive : setPeerIds;
                    int countPeerIds = setPeerIdsToUse?.Count ?? 0;
                    if ( 0 == countPeerIds ) {
                        continue;
                    }
                    Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems = isLive ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
                    foreach( int peerId in setPeerIdsToUse ) {
                        if( false == dictionaryPeerToItems.TryGetValue( peerId, out Dictionary<string, BgpMostRecentTestDataItem> innerDictionary ) ) {
                            continue;
                        }
                        if( ExpireOldDataPrefixes( timestampUtcToExpire, innerDictionary, listResponsesToRemove, ref countRemovals ) )
                            setActivePeerIds.Add( peerId );
                        else
                            dictionaryPeerToItems.Remove( peerId ); // Nothing to keep
                    }
                    if( 0 < dictionaryPeerToItems.Count )
                        hasAnyToExpire = true;
                }
            }
            return hasAnyToExpire;
        }

        /// <summary>
        /// Returns null for a null or empty map, which the caller treats as nothing to do.
        /// </summary>
        private static HashSet<int> GetHashSetFromDictionaryPeerToItems( Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems ) {
            if( 0 == ( dictionaryPeerToItems?.Count ?? 0 ) )
                return null;

            HashSet<int> setPeerIds = new HashSet<int>();
            foreach( int peerId in dictionaryPeerToItems.Keys )
                setPeerIds.Add( peerId );
            return setPeerIds;
        }

        /// <summary>
        /// Collects old keys first and removes them afterwards, so the inner map is not changed
        /// while it is enumerated. Example: prefixes at 09:00 and 11:00 with a 10:00 cutoff remove
        /// one prefix, add 1 to countRemovals and return true. An entry exactly at the cutoff is
        /// kept.
        /// </summary>
        private static bool ExpireOldDataPrefixes( DateTime timestampUtcToExpire, Dictionary<string, BgpMostRecentTestDataItem> innerDictionary, List<string> listResponsesToRemove, ref int countRemovals ) {
            if( 0 == ( innerDictionary?.Count ?? 0 ) ) {
                return false;
            }
            foreach( var innerPair in innerDictionary ) {
                if( innerPair.Value.TimestampUtc < timestampUtcToExpire )
                    listResponsesToRemove.Add( innerPair.Key );
            }
            int countRemove = listResponsesToRemove.Count;
            if( 0 < countRemove ) {
                countRemovals += countRemove;
                listResponsesToRemove.ForEach( x => innerDictionary.Remove( x ) );
                listResponsesToRemove.Clear( );
            }
            return ( 0 < innerDictionary.Count );
        }

        #region BgpUpdateHelperData class

        /// <summary>
        /// Gathers one update's results, which FinalizeBgpData copies into the outgoing BgpData:
        /// updated items, unchanged peer/prefix pairs and a count of down or disabled peers.
        /// </summary>
        public class BgpUpdateHelperData
        {
            public int CountUnchangedPeerResponsesForPeerDownOrTestDisabled { get; private set; } = 0;

            /// <summary>
            /// True when any updated item, unchanged pair or down-or-disabled count was recorded.
            /// </summary>
            public bool HasAnyUpdates
            {
                get
                {
                    return ( 0 < ListItemsUpdated.Count 
                            || 0 < ListUnchangedPeerResponses.Count ) || 0 < CountUnchangedPeerResponsesForPeerDownOrTestDisabled;
                }
            }

            public List<BgpDataItem> ListItemsUpdated { get; private set; } = null;

            public List<ValueTuple<int, string>> ListUnchangedPeerResponses { get; private set; } = null;

            /// <summary>
            /// A positive item count presizes both lists; otherwise they start empty with default
            /// capacity, and they are never null.
            /// </summary>
            public BgpUpdateHelperData(int countItems = 0)
            {
                if (0 < countItems)
                {
                    ListItemsUpdated = new List<BgpDataItem>(countItems);
                    ListUnchangedPeerResponses = new List<ValueTuple<int, string>>(countItems);
                }
                else
                {
                    ListItemsUpdated = new List<BgpDataItem>();
                    ListUnchangedPeerResponses = new List<ValueTuple<int, string>>();
                }
            }

            public void AddUpdatedItem(BgpDataItem item) => ListItemsUpdated.Add(item);

            public void AddUnchangedPeerResponse(ValueTuple<int, string>  item) => this.ListUnchangedPeerResponses.Add(item);

            public void IncrementUnchangedPeerResponseForPeerDownOrTestDisabled() => CountUnchangedPeerResponsesForPeerDownOrTestDisabled++;
        }

        #endregion BgpUpdateHelperData class
    }
}
