/*
 * Caches, for one test, the most recent BGP data item for each peer and prefix. It keeps two
 * nested dictionaries, regular and live records, each keyed by peer id and then by prefix, and one
 * lock guards both along with the cached query prefix. Update merges a pushed BgpData into the
 * cache item by item: it checks each peer, counts data that is out of order or too frequent, and
 * gathers the results in a BgpUpdateHelperData that FinalizeBgpData writes back into the same
 * BgpData. UpdateNoChanges does the same starting from peer resend data alone. ExpireOldData and
 * FlushPeers prune the cache, and serialization flattens each dictionary into a list that
 * AddPeerToItem rebuilds on read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp;

/// <summary>
/// Identity, ordering and the IKey value all come from the test id alone, while equality also
/// compares the query prefix and every cached item.
/// </summary>
public class BgpMostRecentTestData : BaseVersionedData, ICloneable, IComparable<BgpMostRecentTestData>, IEquatable<BgpMostRecentTestData>, IJsonReaderWriterByteDictionary, IMonitorHeaderContentFooterPivoted, IKey, IRandomize
{
    #region Constants

    public const string ClassName = nameof(BgpMostRecentTestData);

    /// <summary>
    /// Randomize uses this version to gate fields: the query prefix exists only from version 2, and
    /// live items only from version 3.
    /// </summary>
    public const byte CurrentVersionValue = 3;

    // Byte dictionary keys.
    private const byte ByteKeyTestId = 1;
    /// <summary>
    /// Each dictionary is written as a flat list of items under its own key. On read, the peer and
    /// prefix nesting is rebuilt from each item's own PeerId and Prefix.
    /// </summary>
    private const byte ByteKeyItems = 2;
    private const byte ByteKeyQueryPrefix = 3;
    /// <summary>
    /// Live items get a separate key, so reading data that lacks it leaves the live dictionary
    /// null.
    /// </summary>
    private const byte ByteKeyItemsLive = 4;

    // Randomize Keys
    public const string RandomizeVersionKey = "BgpMostRecentTestData.Version";
    public const string RandomizeCountItemsKey = "BgpMostRecentTestData.CountItems";
    public const string RandomizeCountItemsLiveKey = "BgpMostRecentTestData.CountItemsLive";
    public const string RandomizeQueryPrefixKey = "BgpMostRecentTestData.QueryPrefix";
    public const string RandomizeTestIdKey = "BgpMostRecentTestData.TestId";

    // Misc    
    private const int DictionaryCapacityMin = 17;

    // Time Interval Metrics.
    private const string TimeIntervalKeyTimestampOutOfOrderIdName = "Synthetic-Location";
    private const string TimeIntervalKeyTimestampOutOfOrderPrefix = "bgp_push_update_timestamp_out_of_order";
    private const string TimeIntervalKeyTimestampOutOfOrderDescriptionPrefix = "Counts BGP push request data that is \"out-of-order\" from what was most recently cached, ";
    /// <summary>
    /// Concatenation gives the metric key "bgp_push_update_timestamp_out_of_order_via_events".
    /// Update adds one sample for every pushed item it rejects as out of order.
    /// </summary>
    private const string TimeIntervalKeyTimestampOutOfOrderViaEvents = TimeIntervalKeyTimestampOutOfOrderPrefix + "_via_events";
    private const string TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription = TimeIntervalKeyTimestampOutOfOrderDescriptionPrefix + "via events.";
    /// <summary>
    /// Gives "bgp_push_update_timestamp_out_of_order_via_no_changes". One sample is added per peer
    /// whose cached data was not applied during no-changes processing.
    /// </summary>
    private const string TimeIntervalKeyTimestampOutOfOrderViaNoChanges = TimeIntervalKeyTimestampOutOfOrderPrefix + "_via_no_changes";
    private const string TimeIntervalKeyTimestampOutOfOrderViaNoChangesMonitorDesscription = TimeIntervalKeyTimestampOutOfOrderDescriptionPrefix + "via no-changes.";

    // Randomize Item
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeCountItems = new(RandomizeCountItemsKey, 1, 1, 1, 1, 1, 2, 2, 2, 3, 4, 5);
    private static readonly RandomizeParameter RandomizeCountItemsLive = new(RandomizeCountItemsLiveKey, 0, 0, 0, 0, 0, 1, 1, 1, 2, 2);    
    private static readonly RandomizeParameter RandomizeQueryPrefix = new EnglishStringRandomizeParameter(RandomizeQueryPrefixKey, 8, 16);
    private static readonly RandomizeParameter RandomizeTestId = new(RandomizeTestIdKey, 100000, 1000000);

    #endregion Constants

    #region Variables

    // Members    
    // Outer key is IBgpPeer::PeerId.
    // Inner key is IBgpData::Prefix.
    private Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> _dictionaryPeerToItems;

    // Members for Live records.            
    // Outer key is IBgpPeer::PeerId.
    // Inner key is IBgpData::Prefix.
    private Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> _dictionaryPeerToItemsLive;

    /// <summary>
    /// Unlike the other state, the test id is read and written without taking _lockItems.
    /// </summary>
    private long _testId;
    /// <summary>
    /// Holds the query prefix of the last push that had a valid peer. When Update sees a different
    /// non-empty prefix, it clears the dictionary being updated before storing new items.
    /// </summary>
    private string _queryPrefix;
    /// <summary>
    /// Guards both dictionaries and _queryPrefix. FlushPeers and ExpireOldData take it through
    /// Monitor.Enter, which is the same monitor a lock statement uses, so every path excludes the
    /// others.
    /// </summary>
    private readonly object _lockItems = new();

    #endregion Variables

    #region Properties

    #region Public and Internal

    /// <summary>
    /// Counts peers, not prefixes. The result is 0 while the dictionary is still null. The lock is
    /// re-entrant, so Write and GetMonitorContent can call this while they already hold it.
    /// </summary>
    public int CountPeers
    {
        get
        {
            lock (_lockItems)
            {
                // A dictionary that exists but is empty also yields 0, so callers cannot tell null
                // from empty.
                return _dictionaryPeerToItems?.Count ?? 0;
            }
        }
    }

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
        { return _testId; }
        set
        { _testId = value; }
    }

    #endregion Public and Internal

    #region Public Inherited

    // BaseVersionedData
    public override byte CurrentVersion
    { get { return CurrentVersionValue; } }

    public override int DictionaryCapacity
    { get { return 5; } }

    #endregion Public Inherited

    #region Public Implement Interfaces

    // IKey
    public object Key
    { get { return _testId; } }

    #endregion Public Implement Interfaces

    #endregion Properties

    #region Constructors and Initialization

    /// <summary>
    /// Both dictionaries stay null until Read, Randomize, Update or UpdateNoChanges fills them.
    /// </summary>
    public BgpMostRecentTestData()
    { }

    public BgpMostRecentTestData(BgpMostRecentTestData copyFrom)
        : base(copyFrom)
    {
        // The test id is copied before the source's lock is taken. Only the prefix and the
        // dictionaries are read under the lock.
        _testId = copyFrom._testId;
        lock (copyFrom._lockItems)
        {
            _queryPrefix = copyFrom._queryPrefix;
            // Each cached item is rebuilt through the item copy constructor, and a source
            // dictionary with no peers becomes null in the copy.
            CopyPeerDictionary(copyFrom._dictionaryPeerToItems, out _dictionaryPeerToItems);
            CopyPeerDictionary(copyFrom._dictionaryPeerToItemsLive, out _dictionaryPeerToItemsLive);
        }
    }

    /// <summary>
    /// Only the test id is set, so CountPeers and CountPeersLive report 0 until data arrives.
    /// </summary>
    public BgpMostRecentTestData(long testId) 
    {
        _testId = testId;
    }

    #endregion Constructors and Initialization

    #region Static Methods

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        // Delegates to RandomizeUtility, passing this class's current version and its version key.
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Drops items whose peer id is 0 or whose prefix is null or empty, without any signal. A
    /// second item with the same peer and prefix replaces the first, so the last one wins.
    /// </summary>
    private static void AddPeerToItem(BgpMostRecentTestDataItem dataItem, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
    {
        var item = dataItem.Item;
        var peerId = item.PeerId;
        var prefix = item.Prefix;
        if (peerId == 0 || string.IsNullOrEmpty(prefix))
        {
            return;
        }
        if (!dictionaryPeerToItems.TryGetValue(peerId, out var innerDictionary))
        {
            // The inner dictionary for a peer is created only when that peer's first accepted item
            // arrives, so no peer key is ever stored with an empty inner dictionary here.
            innerDictionary = new Dictionary<string, BgpMostRecentTestDataItem>();
            dictionaryPeerToItems[peerId] = innerDictionary;
        }
        innerDictionary[prefix] = dataItem;
    }

    private static bool Equals(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsOther)
    {
        // Null and empty dictionaries count as 0 peers, so a null dictionary equals an empty one.
        // When the counts differ, the other dictionary is never dereferenced.
        int countPeers = dictionaryPeerToItems?.Count ?? 0;
        int countPeersOther = dictionaryPeerToItemsOther?.Count ?? 0;
        bool isEqual = countPeers == countPeersOther;
        if (isEqual && 0 < countPeers)
        {
            foreach (var kvpPair in dictionaryPeerToItems)
            {
                // Peers are matched by id, then by prefix count, then item by item using the
                // item's own Equals. The first mismatch ends every loop.
                isEqual = dictionaryPeerToItemsOther.TryGetValue(kvpPair.Key, out var innerDictionaryOther);
                if (!isEqual)
                {
                    break;
                }

                var innerDictionary = kvpPair.Value;
                isEqual = innerDictionary.Count == innerDictionaryOther.Count;
                if (!isEqual)
                {
                    break;
                }

                foreach (var kvpPairInner in innerDictionary)
                {
                    isEqual = innerDictionaryOther.TryGetValue(kvpPairInner.Key, out var itemOther) && kvpPairInner.Value.Equals(itemOther);
                    if (!isEqual)
                    {
                        break;
                    }
                }
                // Needed to leave the outer loop after the inner loop broke on a mismatch.
                if (!isEqual)
                {
                    break;
                }
            }
        }

        return isEqual;
    }

    private static List<BgpMostRecentTestDataItem> GetListBgpMostRecentTestDataItems(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
    {
        // Returns null instead of an empty list for a null or empty dictionary, and Write relies
        // on that by writing the list only when peers exist.
        List<BgpMostRecentTestDataItem> listDataItems = null;
        var countPeers = dictionaryPeerToItems?.Count ?? 0;
        if (0 < countPeers)
        {
            // The capacity is the peer count, not the item count, so the list grows when a peer
            // has more than one prefix.
            listDataItems = new List<BgpMostRecentTestDataItem>(countPeers);
            foreach (var kvpPairOuter in dictionaryPeerToItems)
            {
                foreach (var kvpPairInner in kvpPairOuter.Value)
                {
                    listDataItems.Add(kvpPairInner.Value);
                }
            }
        }
        return listDataItems;
    }

    private static void CopyPeerDictionary(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> copyFrom, out Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> copyTo)
    {
        var countPeers = copyFrom?.Count ?? 0;
        // A source with no peers yields null rather than an empty dictionary, which keeps the
        // null-means-empty convention used by the counts.
        copyTo = 0 < countPeers ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(countPeers) : null;
        if (copyTo == null)
        {
            return;
        }
        foreach (var kvpPairOuter in copyFrom)
        {
            var innerDictionary = new Dictionary<string, BgpMostRecentTestDataItem>();
            copyTo[kvpPairOuter.Key] = innerDictionary;
            foreach (var kvpPairInner in kvpPairOuter.Value)
            {
                // Items are copied rather than shared, so changing a clone's cache does not affect
                // the source.
                innerDictionary[kvpPairInner.Key] = new BgpMostRecentTestDataItem(kvpPairInner.Value);
            }
        }
    }

    private static bool IsExpiredData(DateTime scheduleWindowTimePrev, DateTime scheduleWindowTimeNew, int minAgeSecToExpire, ref BgpMostRecentTestCacheJob.UpdateStatus updateStatus)
    {
        // Example: prev 10:00:00 with minAgeSecToExpire 300 and new 10:05:00 gives 10:05:00 <=
        // 10:05:00, so the data is expired. The status only ever moves to NeedsFullState here; a
        // false result leaves it as it was.
        var isExpired = scheduleWindowTimePrev.AddSeconds(minAgeSecToExpire) <= scheduleWindowTimeNew;
        if (isExpired)
        {
            updateStatus = BgpMostRecentTestCacheJob.UpdateStatus.NeedsFullState;
        }
        return isExpired;
    }

    private static bool IsNewHourData(DateTime scheduleWindowTimePrev, DateTime scheduleWindowTimeNew)
    {
        // Compares only the hour component. Prev 09:59 and new 10:01 count as a new hour, while
        // prev 10:30 on one day and new 10:45 on the next do not. Callers run the expiry check
        // first.
        return scheduleWindowTimePrev.Hour != scheduleWindowTimeNew.Hour;
    }

    private static void AddFromCachedToUpdatedForNewHour(Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem, BgpUpdateHelperData helperData, BgpMostRecentTestDataItem dataItemFound, DateTime scheduleWindowTimeNew)
    {
        var item = dataItemFound.Item;
        // Clears the events on the cached item instance itself before reporting it, so the item
        // sent out for the new hour carries no stale events.
        item.ClearEvents(true);
        if (!item.IsStatusDownOrTestDisabled)
        {
            helperData.AddUpdatedItem(item);
        }
        else
        {
            helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
        }
        // Replaces the cache entry with one stamped with the new schedule window, so the next hour
        // change is measured from this window.
        dictionaryPrefixToItem[item.Prefix] = new BgpMostRecentTestDataItem(scheduleWindowTimeNew, item);
    }

    private static bool FinalizeBgpData(BgpData bgp, BgpUpdateHelperData helperData)
    {
        // Overwrites the bgp lists with the collected results rather than appending to them. The
        // caller learns from the return value whether there is anything to send.
        bgp.ListItems = helperData.ListItemsUpdated;
        bgp.ListUnchangedPeerResponses = helperData.ListUnchangedPeerResponses;
        bgp.CountUnchangedPeerResponsesForNoPath = helperData.CountUnchangedPeerResponsesForPeerDownOrTestDisabled;
        bgp.UpdateVersion();
        return helperData.HasAnyUpdates;

    }

    public static bool IsValidBgpPeer(short syntheticLocationId, BgpDataItem bgpDataItem, DateTime timestampUtc, AvailableMonitorType? monitorType = null)
    {
        // Looks the peer up in the FeederBgpPeerJob singleton for this location, time and optional
        // monitor type. On success it copies the feeder peer's members onto the item, so this call
        // changes its argument.
        var isValid = FeederBgpPeerJob.Instance.IsValidBgpPeer(syntheticLocationId, bgpDataItem.PeerStruct, timestampUtc, out var feederBgpPeer, monitorType);
        if (isValid)
        {
            bgpDataItem.AssignPeerMembers(feederBgpPeer);
        }
        return isValid;
    }

    #endregion Static Methods

    #region Instance Methods

    #region Public and Internal

    // ICloneable
    public object Clone()
    {
        // Goes through the copy constructor, so the clone gets its own dictionaries and item
        // copies.
        return new BgpMostRecentTestData(this);
    }

    // IComparable<BgpMostRecentTestData>
    public int CompareTo(BgpMostRecentTestData other)
    {
        // Orders by test id only, so two instances with the same test id compare as equal even
        // when their cached items differ.
        return _testId.CompareTo(other.TestId);
    }

    #endregion Public and Internal

    #region Serialization

    // BaseVersionedData.
    public override void Write(BinaryWriter writer)
    {
        // The base class writes its versioned header first, and then the byte-keyed dictionary
        // produced by Write(IDictionary) is written as BSON. Read must follow the same order.
        base.Write(writer);
        JsonObject.WriteByteBson(this, writer, true);
    }

    public override void Read(BinaryReader reader)
    {
        // Mirrors Write: base header first, then the byte dictionary, which is handed to
        // Read(IDictionary).
        base.Read(reader);
        JsonObject.ReadByteBson(this, reader, true);
    }

    // IJsonReaderByteDictionary
    public void Read(IDictionary<byte, JsonObject> reader)
    {
        JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
        // Lists are pulled out before the lock is taken, so only the swap of the instance state
        // happens under it.
        _testId = deserializer.GetLong(ByteKeyTestId, 0);
        deserializer.GetListWithObjects(ByteKeyItems, out List<BgpMostRecentTestDataItem> listItems, null, null, true);
        deserializer.GetListWithObjects(ByteKeyItemsLive, out List<BgpMostRecentTestDataItem> listItemsLive, null, null, true);
        var countListItems = listItems?.Count ?? 0;
        var countListItemsLive = listItemsLive?.Count ?? 0;
        lock (_lockItems)
        {
            _queryPrefix = deserializer.GetString(ByteKeyQueryPrefix);
            // An empty or missing list leaves the dictionary null. Items with peer id 0 or an
            // empty prefix are dropped by AddPeerToItem, so they do not survive a round trip.
            _dictionaryPeerToItems = 0 < countListItems ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(countListItems) : null;
            for (var index = 0; index < countListItems; index++)
            {
                AddPeerToItem(listItems[index], _dictionaryPeerToItems);
            }
            // The live list is rebuilt the same way, and data written before live records existed
            // ends up with a null live dictionary.
            _dictionaryPeerToItemsLive = 0 < countListItemsLive ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(countListItemsLive) : null;
            for (var index = 0; index < countListItemsLive; index++)
            {
                AddPeerToItem(listItemsLive[index], _dictionaryPeerToItemsLive);
            }
        }
    }

    // IJsonWriterByteDictionary
    public void Write(IDictionary<byte, JsonObject> writer)
    {
        JsonSerializationByteBuilder serializer = new JsonSerializationByteBuilder(writer);
        // The 0 passed with the test id is the default given to the serializer, matching the
        // default that Read uses for a missing key.
        serializer.AddEntry(ByteKeyTestId, _testId, 0);
        lock (_lockItems)
        {
            serializer.AddEntry(ByteKeyQueryPrefix, _queryPrefix);
            // CountPeers takes the already-held lock again. Each list is written only when its
            // dictionary has at least one peer, so empty dictionaries are left out of the output.
            var countPeers = CountPeers;
            if (0 < countPeers)
            {
                serializer.AddEntry(ByteKeyItems, GetListBgpMostRecentTestDataItems(_dictionaryPeerToItems));
            }
            var countPeersLive = CountPeersLive;
            if (0 < countPeersLive)
            {
                serializer.AddEntry(ByteKeyItemsLive, GetListBgpMostRecentTestDataItems(_dictionaryPeerToItemsLive));
            }
        }
    }

    #endregion Serialization

    #region Monitor

    // Server only. Header.
    public override string GetMonitorHeader(MonitorFormat format)
    {
        var w = new HtmlWriter();
        // An empty item is created only so it can supply the header cells. The table opened here
        // is continued by the content methods.
        var dataItem = new BgpMostRecentTestDataItem();
        w.Table().Tr().Append(dataItem.GetMonitorHeaderCells(format)).TrEnd();
        return w.ToString();
    }

    // Server only. String pivoted format.
    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
        return GetMonitorHeader(format);
    }

    // Server only. Content.
    public override string GetMonitorContent(MonitorFormat format)
    {
        // Returns an empty string when neither dictionary has peers. Otherwise regular rows come
        // first and live rows second, and neither set gets its own header or footer.
        var countPeers = CountPeers;
        var countPeersLive = CountPeersLive;
        if (countPeers == 0 && countPeersLive == 0)
        {
            return string.Empty;
        }
        var w = new HtmlWriter();
        lock (_lockItems)
        {
            GetMonitorContent(format, w, _dictionaryPeerToItems, false, false);
            GetMonitorContent(format, w, _dictionaryPeerToItemsLive, true, false);
        }
        return w.ToString();
    }

    // Server only. String pivoted format.
    public string GetMonitorContentPivoted(MonitorFormat format)
    {
        return GetMonitorContent(format);
    }

    internal void GetMonitorContent(MonitorFormat format, HtmlWriter w, bool isLiveRecord)
    {
        lock (_lockItems)
        {
            var dictionaryPeerToItems = isLiveRecord ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
            var countPeers = dictionaryPeerToItems?.Count ?? 0;
            if (0 < countPeers)
            {
                // Labels the nested table, for example "Test-Peers-Live (1,234)" for 1,234 live
                // peers, or "Test-Peers (3)" for regular ones.
                var peersPostFix = isLiveRecord ? "-Live" : string.Empty;
                w.Tr().Td($"Test-Peers{peersPostFix} ({countPeers:n0})").Td();
                GetMonitorContent(format, w, dictionaryPeerToItems, isLiveRecord, true);
                w.TdEnd().TrEnd();
            }
        }
    }

    /// <summary>
    /// With showHeaderFooter set, the header row is written just before the first item and the
    /// footer comes from the last item, so an empty dictionary writes nothing at all.
    /// </summary>
    private static void GetMonitorContent(MonitorFormat format, HtmlWriter w, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems, bool isLiveRecord, bool showHeaderFooter)
    {
        var countPeers = dictionaryPeerToItems?.Count ?? 0;
        if (countPeers == 0)
        {
            return;
        }
        BgpMostRecentTestDataItem dataItemLast = null;
        foreach (var kvpPairOuter in dictionaryPeerToItems)
        {
            foreach (var kvpPairInner in kvpPairOuter.Value)
            {
                // dataItemLast is still null only before the first item, so the header is emitted
                // exactly once.
                if (showHeaderFooter && dataItemLast == null)
                {
                    w.Table().Tr().Append(kvpPairInner.Value.GetMonitorHeaderCells(format));
                }

                dataItemLast = kvpPairInner.Value;
                // The isLiveRecord flag is passed to each item so it can render live rows
                // differently.
                w.Tr().Append(dataItemLast.GetMonitorContentCells(format, isLiveRecord)).TrEnd();
            }
        }
        if (showHeaderFooter && dataItemLast != null)
        {
            w.Tr().Append(dataItemLast.GetMonitorFooter(format));
        }
    }

    #endregion Monitor

    #region Randomize

    // IEquatable<BgpMostRecentTestData>.
    public bool Equals(BgpMostRecentTestData other)
    {
        // Compares the cheap fields and the peer counts first. The nested dictionaries are walked
        // only when these match and at least one peer exists.
        var countPeers = CountPeers;
        var countPeersLive = CountPeersLive;
        var isEqual = base.Equals(other) && _testId.Equals(other._testId) && string.Equals(_queryPrefix, other._queryPrefix) && countPeers.Equals(other.CountPeers) && countPeersLive.Equals(other.CountPeersLive);
        if (isEqual)
        {
            // A count of zero skips the deep comparison, since the counts were already found
            // equal.
            isEqual = (countPeers == 0 || Equals(_dictionaryPeerToItems, other._dictionaryPeerToItems)) && (countPeersLive == 0 || Equals(_dictionaryPeerToItemsLive, other._dictionaryPeerToItemsLive));
        }
        return isEqual;
    }

    // IRandomize.
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        // The version is drawn first and controls what follows: version 1 gets no query prefix and
        // no live items, version 2 adds the prefix, and version 3 adds live items.
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        var version = Version;
        _testId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);
        var countItems = RandomizeUtility.RandomInt(parameters, RandomizeCountItems);
        var countItemsLive = version > 2 ? RandomizeUtility.RandomInt(parameters, RandomizeCountItemsLive) : 0;
        lock (_lockItems)
        {
            _queryPrefix = null;
            if (version > 1)
            {
                _queryPrefix = RandomizeUtility.RandomString(parameters, RandomizeQueryPrefix);
            }
            // The item count only sizes the dictionary. Random items that share a peer and prefix,
            // or that have peer id 0, collapse or are dropped, so CountPeers can end up below
            // countItems.
            _dictionaryPeerToItems = 0 < countItems ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(countItems) : null;
            for (var ii = 0; ii < countItems; ii++)
            {
                AddPeerToItem(RandomizeUtility.RandomizeObject<BgpMostRecentTestDataItem>(parameters), _dictionaryPeerToItems);
            }
            _dictionaryPeerToItemsLive = 0 < countItemsLive ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(countItemsLive) : null;
            for (var ii = 0; ii < countItemsLive; ii++)
            {
                AddPeerToItem(RandomizeUtility.RandomizeObject<BgpMostRecentTestDataItem>(parameters), _dictionaryPeerToItemsLive);
            }
        }
    }

    #endregion Randomize

    #region Cache, Push, and BurstMode

    /// <summary>
    /// Adds to the caller's counters instead of resetting them, so one set of counters can be
    /// summed across many tests. An item counts as having no path when HasErrorForNextRun is set.
    /// </summary>
    public void GetTotalCounts(ref int countPeersTotal, ref int countBgpItemsTotal, ref int countBgpItemsWithNoPath, bool useLiveRecords = false)
    {
        lock (_lockItems)
        {
            var dictionaryPeerToItems = useLiveRecords ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
            var countPeersForTest = dictionaryPeerToItems?.Count ?? 0;
            if (0 < countPeersForTest)
            {
                countPeersTotal += countPeersForTest;
                foreach (var kvpPairOuter in dictionaryPeerToItems)
                {
                    var innerDictionary = kvpPairOuter.Value;
                    var countItemsForPeer = innerDictionary.Count;
                    countBgpItemsTotal += countItemsForPeer;
                    foreach (var kvpPairInner in innerDictionary)
                    {
                        var itemInner = kvpPairInner.Value;
                        if (itemInner.Item.HasErrorForNextRun)
                        {
                            countBgpItemsWithNoPath++;
                        }
                    }
                }
            }
        }
    }

    public BgpMostRecentTestDataItem GetBgpItem(int peerId, string prefix, bool useLiveRecords = false)
    {
        // Returns null when the dictionary, the peer or the prefix is missing. On a hit it returns
        // the cached instance itself, not a copy.
        BgpMostRecentTestDataItem item = null;
        lock (_lockItems)
        {
            var dictionaryPeerToItems = useLiveRecords ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
            if (dictionaryPeerToItems != null)
            {
                if (dictionaryPeerToItems.TryGetValue(peerId, out var innerDictionary))
                {
                    innerDictionary.TryGetValue(prefix, out item);
                }
            }
        }
        return item;
    }

    internal void AssignActivePeers(HashSet<int> setPeerIds)
    {
        lock (_lockItems)
        {
            // Peers from the regular and the live dictionaries go into the same set, so a peer in
            // both is added once.
            AssignActivePeers(setPeerIds, _dictionaryPeerToItems);
            AssignActivePeers(setPeerIds, _dictionaryPeerToItemsLive);
        }
    }

    private static void AssignActivePeers(HashSet<int> setPeerIds, Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
    {
        if (dictionaryPeerToItems != null)
        {
            foreach (var peerId in dictionaryPeerToItems.Keys)
            {
                setPeerIds.Add(peerId);
            }
        }
    }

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
        // A null or empty push returns false without touching the cache, the response counters or
        // bgp.
        var countItems = bgp?.CountItems ?? 0;
        if (countItems == 0)
        {
            return false;
        }

        var updateStatus = BgpMostRecentTestCacheJob.UpdateStatus.None;
        // Sized to the pushed item count, since each pushed item adds at most one entry to one of
        // its lists.
        var helperData = new BgpUpdateHelperData(countItems);
        var isValidBgpPeerFound = false;
        var queryPrefixBgpPeerFound = false;

        // When set, the cached data of a peer is replaced by the new data, otherwise unchanged cached data is collected.
        var doDictionaryPeerToItems =
            isRequestRISLive ||
            !isLogServer ||
            isFullStateOnlyOverride ||
            (isFullStateOnly && !BgpMostRecentTestCacheJob.DoNoChangesCheckDuringFullStatePushDefault);

        // Following the flag expression above, no-changes tracking exists only on a log server,
        // for a request that is not RIS-live and has no full-state override, and not when
        // full-state-only skips the no-changes check.
        var dictionaryPeerToNoChanges = !doDictionaryPeerToItems ? new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>() : null;
        // On a log server this counts the items applied per peer, so that at most MaxSubnetsStatic
        // items are stored for each peer.
        var dictionaryPeerIdUpdatedForPeer = isLogServer ? new Dictionary<int, int>(countItems) : null;
        Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem;
        // Serves two purposes. Add returning true marks the first item of a peer in this push, and
        // at the end the set lists the peers to publish in dictionaryPeersInUseFromTests.
        var setPeerIdsInUse = new HashSet<int>();
        var countOutOfOrder = 0;
        var countNoChangesOutOfOrder = 0;
        var countTooMuchDataByPeer = 0;
        var countMaxBgpItemsForEachPeer = BgpPullConfigurationData.MaxSubnetsStatic;
        var listItems = bgp.ListItems;
        var queryPrefixNew = bgp.QueryPrefix;
        var monitorTypePeer = test.IsEnabledForBgpBasic ? AvailableMonitorType.BgpBasic : AvailableMonitorType.Bgp;

        lock (_lockItems)
        {
            // Always create the main dictionary during an update.
            var isLiveRecord = isRequestRISLive;
            if (!isLiveRecord)
            {
                // Example: a push of 5 items creates the dictionary with capacity Math.Max(17, 5)
                // = 17, and a push of 40 creates it with capacity 40. An existing dictionary is
                // kept.
                _dictionaryPeerToItems ??= new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(Math.Max(DictionaryCapacityMin, countItems));
            }
            else
            {
                _dictionaryPeerToItemsLive ??= new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(Math.Max(DictionaryCapacityMin, countItems));
            }
            var dictionaryPeerToItemsToUse = !isLiveRecord ? _dictionaryPeerToItems : _dictionaryPeerToItemsLive;
            // Only notes the change here. The prefix is adopted, and the cache cleared, once the
            // first valid peer is found, so a push in which no peer is valid leaves the cache and
            // prefix unchanged.
            if (!string.IsNullOrEmpty(queryPrefixNew) && !string.Equals(queryPrefixNew, _queryPrefix))
            {
                queryPrefixBgpPeerFound = true;
            }

            //
            // Updated from Events.
            //
            for (var ii = 0; ii < countItems; ii++)
            {
                var item = listItems[ii];
                if (string.IsNullOrEmpty(item.Prefix))
                {
                    // An item with no prefix is kept only when it has a loggable error. It is then
                    // stored under the push's query prefix, so a down peer still gets a cache
                    // entry.
                    if (!item.HasLogableError)    // Allow reponses with a null prefix for logging down peers. 
                    {
                        continue;
                    }
                    item.Prefix = queryPrefixNew;   // The null prefix for down peers.
                }
                // Live requests store only items that carry events.
                if (isRequestRISLive && !item.HasEvents)
                {
                    continue;
                }
                // The check also copies the feeder peer's members onto the item, so later steps
                // see the enriched item.
                if (!IsValidBgpPeer(syntheticLocationId, item, timestampUtc, monitorTypePeer))
                {
                    continue;
                }

                // Before adding/updating data, clear the cache for the monitor, if the Query Prefix changed and is valid.
                if (!isValidBgpPeerFound)
                {
                    isValidBgpPeerFound = true;
                    if (queryPrefixBgpPeerFound)
                    {
                        _queryPrefix = queryPrefixNew;
                        // Clears only the dictionary being updated, regular or live. The flag set
                        // just above makes sure this happens once per push.
                        dictionaryPeerToItemsToUse.Clear();
                    }
                }

                var peerId = item.PeerId;
                // For the first item of a peer, in replace mode or when the peer is down or its
                // test disabled, the peer's whole cached inner dictionary is dropped, so prefixes
                // missing from this push do not survive.
                if (setPeerIdsInUse.Add(peerId) && (doDictionaryPeerToItems || item.IsStatusDownOrTestDisabled))
                {
                    // The first data for a peer replaces its cached data, unless the cached data is newer.
                    if (!isLogServer && dictionaryPeerToItemsToUse.TryGetValue(peerId, out dictionaryPrefixToItem) && dictionaryPrefixToItem.TryGetValue(item.Prefix, out var itemCached) && itemCached.TimestampUtc >= item.LastModifiedUtc)
                    {
                        // Off a log server, the replacement is refused when the cached entry for
                        // this prefix is as new as the item or newer. Removing the peer from the
                        // set lets a later item of the same peer try the replacement again.
                        setPeerIdsInUse.Remove(peerId);
                        countOutOfOrder++;
                        TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaEvents, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription);
                        continue;
                    }
                    dictionaryPeerToItemsToUse.Remove(peerId);
                    // With the peer removed, a null inner dictionary makes the apply methods
                    // create a fresh one and register it for the peer.
                    dictionaryPrefixToItem = null;
                }
                else
                {
                    // Find the data cache for the given peer.
                    dictionaryPeerToItemsToUse.TryGetValue(peerId, out dictionaryPrefixToItem);
                }

                if (isLogServer)
                {
                    if (!dictionaryPeerIdUpdatedForPeer.TryGetValue(peerId, out var countItemsUpdatedForPeer) || (countItemsUpdatedForPeer < countMaxBgpItemsForEachPeer))
                    {
                        // A missing entry yields 0, so the first item stores 1. With a cap of 3,
                        // the fourth item of a peer goes to the else branch and is only counted.
                        dictionaryPeerIdUpdatedForPeer[peerId] = ++countItemsUpdatedForPeer;
                        var wasApplied = ApplyEventsForLogServer(dictionaryPeerToItemsToUse, dictionaryPeerToNoChanges, item, scheduleWindowTimeNew, minAgeSecToExpire, dictionaryPrefixToItem, helperData, isFullStateOnly, out var scheduleWindowTimePrev);
                        if (!wasApplied)
                        {
                            // Log-server out-of-order records carry the schedule window times,
                            // while the capture-server branch below records LastModifiedUtc values
                            // instead.
                            BgpOutOfOrderCacheJob.Instance?.Add(new BgpOutOfOrderData(TestId, peerId, item.Prefix, scheduleWindowTimePrev, scheduleWindowTimeNew, true));
                            countOutOfOrder++;
                            TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaEvents, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription);
                        }
                    }
                    else
                    {
                        // Items beyond the per-peer cap are neither cached nor reported; the
                        // response only receives the count.
                        countTooMuchDataByPeer++;
                    }
                }
                else
                {
                    var wasApplied = ApplyEventsForCaptureServer(dictionaryPeerToItemsToUse, item, dictionaryPrefixToItem, helperData, ref countTooMuchDataByPeer, out var lastModifiedUtcPrev);
                    if (!wasApplied)
                    {
                        // A rejection in the same second for too much data is not counted here,
                        // because ApplyEventsForCaptureServer still reports it as applied.
                        BgpOutOfOrderCacheJob.Instance?.Add(new BgpOutOfOrderData(TestId, peerId, item.Prefix, lastModifiedUtcPrev, item.LastModifiedUtc, true));
                        countOutOfOrder++;
                        TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaEvents, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaEventsMonitorDesscription);
                    }
                }
            } // End for.

            //
            // No-Changes from Events.
            //
            if ((dictionaryPeerToNoChanges?.Count ?? 0) > 0)
            {
                // The lambda hands back the peer's resend entry, or null when there is no resend
                // dictionary or the peer is absent. ApplyNoChangesFromEvents uses it to queue a
                // full-state refresh for expired prefixes.
                ApplyNoChangesFromEvents(dictionaryPeerToNoChanges, scheduleWindowTimeNew, minAgeSecToExpire, ref updateStatus, helperData, test, isFullStateOnly, (int x) =>
                {
                    BgpPeerResendData peerResendData = null;
                    dictionaryPeerResends?.TryGetValue(x, out peerResendData);
                    return peerResendData;
                });

                //
                // No-Changes from Cached Data.
                //
                if (dictionaryPeerResends != null)
                {
                    // This resend pass is nested inside the no-changes check, so it runs only when
                    // at least one pushed item seeded no-changes data in this push.
                    foreach (var kvPair in dictionaryPeerResends)
                    {
                        var peerId = kvPair.Key;
                        // Add returning false means the peer already had items in this push.
                        // Otherwise the resend peer is now marked as in use as well.
                        if (!setPeerIdsInUse.Add(peerId))
                        {
                            continue;
                        }
                        var peerResendData = kvPair.Value;
                        if (!peerResendData.BgpPeer.IsEnabledByMonitorType(monitorTypePeer))
                        {
                            continue;
                        }
                        // The regular dictionary is used directly. The no-changes path never runs
                        // for RIS-live requests, because those always replace data and so build no
                        // no-changes dictionary.
                        if (_dictionaryPeerToItems.TryGetValue(peerId, out dictionaryPrefixToItem))
                        {
                            var wasApplied = ApplyNoChanges(scheduleWindowTimeNew, peerId, minAgeSecToExpire, dictionaryPrefixToItem, ref updateStatus, kvPair.Value, helperData, test, isFullStateOnly);
                            if (!wasApplied)
                            {
                                // ApplyNoChanges returns one flag per peer, so this counts peers,
                                // not prefixes.
                                countNoChangesOutOfOrder++;
                                TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaNoChanges, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaNoChangesMonitorDesscription);
                            }
                        }
                        else
                        {
                            // No Peer data cache was found, so nothing to compare against, and nothing expired, but we still need to make sure
                            // to add the tests back to the PEER RESEND.
                            peerResendData.AddTestId(test);
                        }
                    }
                }
            }
        }

        //
        // Assign ActivePeers.
        //
        foreach (var peerId in setPeerIdsInUse)
        {
            // Runs after the lock is released. It writes into a concurrent dictionary that is
            // shared across tests.
            dictionaryPeersInUseFromTests[peerId] = true;
        }

        //
        // Statistics.
        //
        if (0 < countTooMuchDataByPeer)
        {
            response.IncrementTooMuchDataByPeer(countTooMuchDataByPeer);
        }
        if (0 < countOutOfOrder)
        {
            response.IncrementOutOfOrderEvent(countOutOfOrder);
        }

        // No-change statistics.
        if (0 < countNoChangesOutOfOrder)
        {
            response.IncrementOutOfOrderNoChange(countNoChangesOutOfOrder);
        }

        //
        // Return
        //
        return FinalizeBgpData(bgp, helperData);
    }
    
    /// <summary>
    /// Handles a push with no items: every enabled peer in the resend data is checked against its
    /// cached items, which are treated as unchanged, expired or rolled into a new hour.
    /// </summary>
    internal bool UpdateNoChanges(BgpPushResponseData response, BgpData bgp, DateTime scheduleWindowTimeNew, short syntheticLocationId, int minAgeSecToExpire, DateTime timestampUtc, Dictionary<int, BgpPeerResendData> dictionaryPeerResends, FeederTest test)
    {
        var updateStatus = BgpMostRecentTestCacheJob.UpdateStatus.None;

        var wasApplied = false;
        var countNoChangesOutOfOrder = 0;
        // Created with capacity 0, so its lists start at the default size and grow as results are
        // added.
        var helperData = new BgpUpdateHelperData(0);
        var monitorTypePeer = test.IsEnabledForBgpBasic ? AvailableMonitorType.BgpBasic : AvailableMonitorType.Bgp;

        // Copies the cached query prefix onto the outgoing bgp data before any results are
        // collected.
        bgp.QueryPrefix = _queryPrefix;

        lock (_lockItems)
        {
            //
            // No Changes from Cached Data.
            //
            _dictionaryPeerToItems ??= new Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>>(DictionaryCapacityMin);
            // The dictionary is iterated without a null check, so callers must always pass one.
            foreach (var kvpPair in dictionaryPeerResends)
            {
                var peerId = kvpPair.Key;
                var peerResendData = kvpPair.Value;
                // Peers not enabled for this test's monitor type, BgpBasic or Bgp, are skipped
                // entirely.
                if (!peerResendData.BgpPeer.IsEnabledByMonitorType(monitorTypePeer))
                {
                    continue;
                }
                var dictionaryPrefixToItem = null as Dictionary<string, BgpMostRecentTestDataItem>;
                if (_dictionaryPeerToItems.TryGetValue(peerId, out dictionaryPrefixToItem))
                {
                    // isFullStateOnly is always false here, so a cached window equal to the new
                    // one also counts as out of order.
                    wasApplied = ApplyNoChanges(scheduleWindowTimeNew, peerId, minAgeSecToExpire, dictionaryPrefixToItem, ref updateStatus, kvpPair.Value, helperData, test, false);
                    if (!wasApplied)
                    {
                        countNoChangesOutOfOrder++;
                        TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyTimestampOutOfOrderViaNoChanges, timestampUtc, syntheticLocationId, true, 0, false, null, TimeIntervalKeyTimestampOutOfOrderIdName, TimeIntervalKeyTimestampOutOfOrderViaNoChangesMonitorDesscription);
                    }
                }
                else
                {
                    // No Peer data cache was found, so nothing to compare against, and nothing expired, but we still need to make sure
                    // to add the tests back to the PEER RESEND.
                    peerResendData.AddTestId(test);
                }
            }
        }

        //
        // Statistics.
        //
        if (0 < countNoChangesOutOfOrder)
        {
            response.IncrementOutOfOrderNoChange(countNoChangesOutOfOrder);
        }

        //
        // Return
        //
        return FinalizeBgpData(bgp, helperData);
    }

    private bool ApplyNoChanges(
        DateTime scheduleWindowTimeNew,
        int peerId,
        int minAgeSecToExpire,
        Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem,
        ref BgpMostRecentTestCacheJob.UpdateStatus updateStatus,
        BgpPeerResendData peerResendData,
        BgpUpdateHelperData helperData,
        FeederTest test, bool isFullStateOnly)
    {        
        // Stays true unless some cached item is at or after the new window. With isFullStateOnly
        // it must be strictly after. The out-of-order record is added at most once per call.
        var isOldest = true;
        List<BgpMostRecentTestDataItem> listBgpMostRecentTestDataItem = null;
        foreach (var item in dictionaryPrefixToItem.Values)
        {
            // Example with minAgeSecToExpire 600: a cached 10:58 and a new 11:03 are not expired,
            // because 11:08 is later than 11:03, but the hours differ, so the item is rolled into
            // the new hour.
            var scheduleWindowTimePrev = item.TimestampUtc;
            if (scheduleWindowTimePrev >= scheduleWindowTimeNew)
            {
                if (isOldest && (!isFullStateOnly || scheduleWindowTimePrev > scheduleWindowTimeNew))
                {
                    isOldest = false;
                    BgpOutOfOrderCacheJob.Instance?.Add(new BgpOutOfOrderData(TestId, peerId, item.Item.Prefix, scheduleWindowTimePrev, scheduleWindowTimeNew, false));
                }
                continue;
            }
            if (IsExpiredData(scheduleWindowTimePrev, scheduleWindowTimeNew, minAgeSecToExpire, ref updateStatus))
            {
                // The data must be refreshed with full state.
                peerResendData?.AddTestId(test);
                continue;
            }
            var item2Record = item.Item;
            if (IsNewHourData(scheduleWindowTimePrev, scheduleWindowTimeNew))
            {
                item.TimestampUtc = scheduleWindowTimeNew;
                // New-hour items are only collected during the loop, because
                // AddFromCachedToUpdatedForNewHour writes into the dictionary being enumerated.
                listBgpMostRecentTestDataItem ??= [];
                listBgpMostRecentTestDataItem.Add(item);
                continue;
            }
            if (!item2Record.IsStatusDownOrTestDisabled)
            {
                // Unchanged prefixes are reported as peer and prefix pairs rather than full items,
                // while down or disabled ones only raise a counter.
                helperData.AddUnchangedPeerResponse((peerId, item2Record.Prefix));
            }
            else
            {
                helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
            }
        }
        var countListBgpMostRecentTestDataItem = listBgpMostRecentTestDataItem?.Count ?? 0;
        for (var ii = 0; ii < countListBgpMostRecentTestDataItem; ii++)
        {
            AddFromCachedToUpdatedForNewHour(dictionaryPrefixToItem, helperData, listBgpMostRecentTestDataItem[ii], scheduleWindowTimeNew);
        }
        return isOldest;

    }

    private bool ApplyEventsForLogServer(
        Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsToUse, 
        Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToNoChanges, 
        BgpDataItem item, 
        DateTime scheduleWindowTimeNew, 
        int minAgeSecToExpire, 
        Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem,
        BgpUpdateHelperData helperData,
        bool isFullStateOnly,
        out DateTime scheduleWindowTimePrev)
    {
        // The candidate cache entry is stamped with the schedule window time, not the item's
        // LastModifiedUtc, which is why log-server comparisons are done per window.
        var item2MostRecentTestData = new BgpMostRecentTestDataItem(scheduleWindowTimeNew, item);
        BgpMostRecentTestDataItem item2Cached = null;

        var isExpired = false;
        var isEventNewer = false;
        var wasApplied = true;
        var isNewHourData = false;
        var prefix = item.Prefix;
        var peerId = item.PeerId;
        scheduleWindowTimePrev = DateTime.MinValue;
        // Comparison happens only when the peer has cached data or the item has a loggable error.
        // Otherwise item2Cached stays null and the item is stored as new.
        if (dictionaryPrefixToItem != null || item.HasLogableError)
        {
            Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItemNoChanges = null;
            // A null no-changes dictionary makes the expression null, which is not false, so
            // seeding only happens when tracking is on and this is the peer's first item in the
            // push.
            if (dictionaryPeerToNoChanges?.TryGetValue(peerId, out dictionaryPrefixToItemNoChanges) == false)
            {
                dictionaryPrefixToItemNoChanges = [];
                dictionaryPeerToNoChanges[peerId] = dictionaryPrefixToItemNoChanges;
                if (dictionaryPrefixToItem != null)
                {
                    foreach (var kvpPair in dictionaryPrefixToItem)
                    {
                        var itemKvpPair = kvpPair.Value;
                        // Seeds the no-changes set with every cached prefix older than the new
                        // window. Each prefix later found in the push is removed again, so
                        // whatever is left was not mentioned by the push.
                        if (itemKvpPair.TimestampUtc < scheduleWindowTimeNew)
                        {
                            dictionaryPrefixToItemNoChanges[kvpPair.Key] = itemKvpPair;
                        }
                    }
                }
            }
            // dictionaryPrefixToItem is the cache data. item is the new data from the Feeder.
            if (dictionaryPrefixToItem != null && dictionaryPrefixToItem.TryGetValue(prefix, out item2Cached))
            {
                // This prefix arrived in the push, so it is no longer a no-change candidate.
                dictionaryPrefixToItemNoChanges?.Remove(prefix);
                scheduleWindowTimePrev = item2Cached.TimestampUtc;
                if (scheduleWindowTimePrev != scheduleWindowTimeNew)
                {
                    if (scheduleWindowTimePrev < scheduleWindowTimeNew)
                    {
                        isEventNewer = true;
                        isNewHourData = IsNewHourData(scheduleWindowTimePrev, scheduleWindowTimeNew);
                    }
                    else if (scheduleWindowTimePrev.AddSeconds(-minAgeSecToExpire) <= scheduleWindowTimeNew)
                    {
                        isExpired = true;
                    }
                }
            }
        }
        // The item is reported as updated when nothing is cached, when it has events or differs by
        // EqualsLight and is newer or flagged expired, or when the hour changed. Equal windows are
        // never newer.
        if ((item2Cached == null) || ((item.HasEvents || !item2Cached.EqualsLight(item2MostRecentTestData)) && (isEventNewer || isExpired)) || isNewHourData)
        {
            if (dictionaryPrefixToItem == null)
            {
                dictionaryPrefixToItem = new Dictionary<string, BgpMostRecentTestDataItem>();
                dictionaryPeerToItemsToUse[peerId] = dictionaryPrefixToItem;
            }
            // For an item flagged expired, the newer cached entry is kept, but the pushed item is
            // still reported as updated.
            if (!isExpired)
            {
                dictionaryPrefixToItem[prefix] = item2MostRecentTestData;
            }
            helperData.AddUpdatedItem(item);
        }
        else if (isEventNewer)
        {
            // Newer but unchanged data is reported as an unchanged response, using the cached
            // item's status to decide between the list and the down counter.
            if (!item2Cached.Item.IsStatusDownOrTestDisabled)
            {
                helperData.AddUnchangedPeerResponse((peerId, prefix));
            }
            else
            {
                helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
            }
        }
        else if (!isFullStateOnly)
        {
            // Reached for equal windows, or when the cached window is ahead and the item is
            // unchanged or the gap is beyond the limit. Full-state-only pushes still count this as
            // applied.
            wasApplied = false;
        }
        return wasApplied;
    }

    private bool ApplyEventsForCaptureServer(
        Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItemsToUse,
        BgpDataItem item, 
        Dictionary<string, BgpMostRecentTestDataItem> dictionaryPrefixToItem, 
        BgpUpdateHelperData helperData,
        ref int countTooMuchDataByPeer,
        out DateTime lastModifiedUtcPrev)
    {
        lastModifiedUtcPrev = DateTime.MinValue;

        // Obviously if there are no events, there is nothing to compute.
        if (!item.HasEvents)
        {
            // An item without events leaves the cache as it is and is counted as applied, so it is
            // never reported as out of order.
            return true;
        }

        var lastModifiedUtc = item.LastModifiedUtc;
        // Capture-server entries are stamped with the item's own LastModifiedUtc, which is what
        // the next push will be compared against.
        var item2MostRecentTestData = new BgpMostRecentTestDataItem(lastModifiedUtc, item);
        BgpMostRecentTestDataItem item2Cached = null;

        var isNewer = true;
        var wasApplied = true;
        var prefix = item.Prefix;
        if (dictionaryPrefixToItem != null)
        {
            if (dictionaryPrefixToItem.TryGetValue(prefix, out item2Cached))
            {
                lastModifiedUtcPrev = item2Cached.TimestampUtc;
                var timeSpan = lastModifiedUtc - lastModifiedUtcPrev;
                isNewer = timeSpan > TimeSpan.Zero;
                // A newer item less than one second after the cached one, with both timestamps
                // truncating to the same value, counts toward a per-second limit. With a limit of
                // 5, a cached count of 3 stores 4, and a cached count of 4 rejects the item.
                if (isNewer && timeSpan.TotalSeconds < 1)
                {
                    var truncated = DateTimeUtility.TruncateToSecond(lastModifiedUtc, 1);
                    var truncatedCached = DateTimeUtility.TruncateToSecond(lastModifiedUtcPrev, 1);
                    if (truncated == truncatedCached)
                    {
                        if (item2Cached.CountEventsPerMostRecentTimestampSecond + 1 < BgpPullConfigurationData.MaxCaptureEventsPerSecondStatic)
                        {
                            // The count carries over only within the same truncated value.
                            // Otherwise the new entry keeps whatever count its constructor gives
                            // it.
                            item2MostRecentTestData.CountEventsPerMostRecentTimestampSecond = unchecked((byte)(item2Cached.CountEventsPerMostRecentTimestampSecond + 1));
                        }
                        else
                        {
                            isNewer = false;
                            // Rejected for frequency, not for order, so wasApplied stays true and
                            // only the too-much-data counter rises.
                            countTooMuchDataByPeer++;
                        }
                    }
                }
                else if (!isNewer)
                {
                    // A timestamp equal to or older than the cached one is not stored, and it
                    // reports the item as not applied.
                    wasApplied = false;
                }
            }
        }

        if (isNewer)
        {
            if (dictionaryPrefixToItem == null)
            {
                // The newly created inner dictionary must be registered for the peer, or the
                // cached item would be lost after this call.
                dictionaryPrefixToItem = new Dictionary<string, BgpMostRecentTestDataItem> { { prefix, item2MostRecentTestData } };

                // Since we initially checked for null dict, assign the new dict.
                dictionaryPeerToItemsToUse[item.PeerId] = dictionaryPrefixToItem;
            }
            else
            {
                dictionaryPrefixToItem[prefix] = item2MostRecentTestData;
            }
            helperData.AddUpdatedItem(item);
        }
        return wasApplied;
    }

    private bool ApplyNoChangesFromEvents(
        Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToNoChanges, 
        DateTime scheduleWindowTimeNew, 
        int minAgeSecToExpire,
        ref BgpMostRecentTestCacheJob.UpdateStatus updateStatus,
        BgpUpdateHelperData helperData,
        FeederTest test,
        bool isFullStateOnly = false,
        Func<int, BgpPeerResendData> actionGetPeerResendData = null)
    {
        // Take the events that have no changes, and apply
        foreach (var kvpPairPeer in dictionaryPeerToNoChanges)
        {
            var peerId = kvpPairPeer.Key;
            // Uses the regular dictionary because this path only runs for requests that are not
            // RIS-live. Peers without a cache are skipped.
            if (!_dictionaryPeerToItems.TryGetValue(peerId, out var dictionaryPrefixToItem))
            {
                continue;
            }

            var dictionaryPrefixToItemNoChanges = kvpPairPeer.Value;
            if (dictionaryPrefixToItemNoChanges.Count == 0)
            {
                continue;
            }

            if (isFullStateOnly)
            {
                // A full-state push lists every current prefix, so cached prefixes it left out are
                // removed from the cache.
                foreach (var kvpPairPfx in dictionaryPrefixToItemNoChanges)
                {
                    dictionaryPrefixToItem.Remove(kvpPairPfx.Key);
                }
                continue;
            }

            foreach (var item in dictionaryPrefixToItemNoChanges.Values)
            {
                var scheduleWindowTimePrev = item.TimestampUtc;
                if (IsExpiredData(scheduleWindowTimePrev, scheduleWindowTimeNew, minAgeSecToExpire, ref updateStatus))
                {
                    if (actionGetPeerResendData == null)
                    {
                        // Without a resend callback, the first expired prefix returns false at
                        // once, and the remaining peers are not processed.
                        return false;
                    }
                    var peerResendData = actionGetPeerResendData.Invoke(peerId);
                    peerResendData?.AddTestId(test);
                    continue;
                }
                if (IsNewHourData(scheduleWindowTimePrev, scheduleWindowTimeNew))
                {
                    // This writes into the cache dictionary while the loop enumerates the separate
                    // no-changes dictionary, so the enumeration is not disturbed.
                    AddFromCachedToUpdatedForNewHour(dictionaryPrefixToItem, helperData, item, scheduleWindowTimeNew);
                    continue;
                }
                var dataItem = item.Item;
                if (!dataItem.IsStatusDownOrTestDisabled)
                {
                    // Unlike ApplyNoChanges, an unchanged prefix is reported here as an updated
                    // item: a copy with its events cleared, which leaves the cached instance
                    // untouched.
                    var itemUpdated = new BgpDataItem(dataItem);
                    itemUpdated.ClearEvents(true);
                    helperData.AddUpdatedItem(itemUpdated);
                }
                else
                {
                    helperData.IncrementUnchangedPeerResponseForPeerDownOrTestDisabled();
                }
            }
        }
        return true;
    }

    #endregion Cache, Push, and BurstMode

    #region Expire

    internal int FlushPeers(List<int> listPeerIds)
    {
        var countRemovals = 0;
        Monitor.Enter(_lockItems);
        try
        {
            foreach (var peerId in listPeerIds)
            {
                // Each dictionary counts its own removal, so a peer present in both the regular
                // and the live cache adds 2.
                if (_dictionaryPeerToItems?.Remove(peerId) ?? false)
                {
                    countRemovals++;
                }
                if (_dictionaryPeerToItemsLive?.Remove(peerId) ?? false)
                {
                    countRemovals++;
                }
            }
        }
        finally
        {
            Monitor.Exit(_lockItems);
        }
        return countRemovals;
    }

    // Removes data older than the given timestamp. Returns true when any data remains.
    public bool ExpireOldData(DateTime timestampUtcToExpire, ref int countRemovals, HashSet<int> setActivePeerIds)
    {
        // countRemovals is incremented per removed prefix, not per peer. Peers that still have
        // items after expiry are added to setActivePeerIds.
        var hasData = false;
        // A single scratch list is reused for every peer, and ExpireOldDataPrefixes clears it
        // after each use.
        List<string> listResponsesToRemove = [];
        Monitor.Enter(_lockItems);
        try
        {
            // Snapshot of the peer ids to process, for both regular and live data.
            var peerIdsKeysToProcess = GetHashSetFromDictionaryPeerToItems(_dictionaryPeerToItems);
            var peerIdsKeysToProcessLive = GetHashSetFromDictionaryPeerToItems(_dictionaryPeerToItemsLive);
            // Pass 0 handles regular records and pass 1 live records. Iterating the snapshot sets
            // lets peers be removed from the dictionaries inside the loop.
            for (var ii = 0; ii < 2; ii++)
            {
                var isLive = ii == 1;
                var peerIdsKeys = isLive ? peerIdsKeysToProcessLive : peerIdsKeysToProcess;
                var countPeers = peerIdsKeys?.Count ?? 0;
                if (countPeers == 0)
                {
                    continue;
                }
                var dictionaryPeerToItems = isLive ? _dictionaryPeerToItemsLive : _dictionaryPeerToItems;
                foreach (var peerId in peerIdsKeys)
                {
                    if (dictionaryPeerToItems.TryGetValue(peerId, out var innerDictionary))
                    {
                        if (ExpireOldDataPrefixes(timestampUtcToExpire, innerDictionary, listResponsesToRemove, ref countRemovals))
                        {
                            setActivePeerIds.Add(peerId);
                        }
                        else
                        {
                            // A peer left with no prefixes is removed entirely, so no empty inner
                            // dictionary stays behind.
                            dictionaryPeerToItems.Remove(peerId);
                        }
                    }
                }

                // hasData is true when either dictionary still has a peer. Emptied dictionaries
                // are kept rather than set to null.
                if (0 < dictionaryPeerToItems.Count)
                {
                    hasData = true;
                }
            }

            return hasData;
        }
        finally
        {
            Monitor.Exit(_lockItems);
        }
    }

    private static HashSet<int> GetHashSetFromDictionaryPeerToItems(Dictionary<int, Dictionary<string, BgpMostRecentTestDataItem>> dictionaryPeerToItems)
    {
        // Returns null for a null or empty dictionary, which the caller treats as nothing to
        // process.
        if (dictionaryPeerToItems == null ||dictionaryPeerToItems.Count == 0)
        {
            return null;
        }
        var peerIds = new HashSet<int>();
        foreach (var kvp in dictionaryPeerToItems)
        {
            peerIds.Add(kvp.Key);
        }
        return peerIds;
    }

    private static bool ExpireOldDataPrefixes(DateTime timestampUtcToExpire, Dictionary<string, BgpMostRecentTestDataItem> innerDictionary, List<string> listResponsesToRemove, ref int countRemovals)
    {
        if ((innerDictionary?.Count ?? 0) == 0)
        {
            return false;
        }

        // Remove items if expired.
        foreach (var kvPair in innerDictionary)
        {
            // Only entries strictly older than the cutoff go. An entry stamped exactly at
            // timestampUtcToExpire is kept.
            if (kvPair.Value.TimestampUtc < timestampUtcToExpire)
            {
                listResponsesToRemove.Add(kvPair.Key);
            }
        }
        var countListResponsesToRemove = listResponsesToRemove.Count;
        if (0 < countListResponsesToRemove)
        {
            countRemovals += countListResponsesToRemove;
            // Keys are removed after the scan because removing them during the foreach over the
            // same dictionary would break the enumeration.
            listResponsesToRemove.ForEach((x) =>
            {
                innerDictionary.Remove(x);
            });

            listResponsesToRemove.Clear();
        }

        // True when the peer still has prefixes. The caller removes the peer when this is false,
        // including for a null or empty input.
        return 0 < innerDictionary.Count;
    }

    #endregion Expire

    #endregion Instance Methods

    #region Nested Types

    /// <summary>
    /// Collects the outcome of one update: items to send, unchanged peer and prefix pairs, and a
    /// count of unchanged responses for peers that are down or have their test disabled.
    /// FinalizeBgpData copies all three into the BgpData.
    /// </summary>
    public class BgpUpdateHelperData
    {
        public int CountUnchangedPeerResponsesForPeerDownOrTestDisabled
        { get; private set; }

        public bool HasAnyUpdates
        {
            get
            {
                // Any single entry counts, including only a down-peer increment, so a push with
                // nothing but down peers still reports updates.
                return 0 < ListItemsUpdated.Count || 0 < ListUnchangedPeerResponses.Count || 0 < CountUnchangedPeerResponsesForPeerDownOrTestDisabled;
            }
        }

        public List<BgpDataItem> ListItemsUpdated
        { get; private set; }

        public List<(int, string)> ListUnchangedPeerResponses
        { get; private set; }

        /// <summary>
        /// A positive count presizes both lists. Zero or a negative count uses default capacity,
        /// and both lists always exist, so readers never see null.
        /// </summary>
        public BgpUpdateHelperData(int countItems = 0)
        {
            if (0 < countItems)
            {
                ListItemsUpdated = new List<BgpDataItem>(countItems);
                ListUnchangedPeerResponses = new List<(int, string)>(countItems);
                return;
            }
            ListItemsUpdated = new List<BgpDataItem>();
            ListUnchangedPeerResponses = new List<(int, string)>();
        }

        public void AddUpdatedItem(BgpDataItem item)
        {
            ListItemsUpdated.Add(item);
        }

        public void AddUnchangedPeerResponse((int, string) item)
        {
            ListUnchangedPeerResponses.Add(item);
        }

        public void IncrementUnchangedPeerResponseForPeerDownOrTestDisabled()
        {
            CountUnchangedPeerResponsesForPeerDownOrTestDisabled++;
        }
    }

    #endregion Nested Types
}
