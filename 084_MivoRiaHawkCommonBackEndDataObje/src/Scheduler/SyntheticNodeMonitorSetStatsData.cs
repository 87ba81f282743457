/*
 * Tracks, per node and monitor set, which test IDs were seen in each minute, and answers how many
 * distinct tests ran over a time range. Add truncates each timestamp to the minute and then finds
 * or inserts the matching per-minute bucket, so the list stays sorted by minute with one bucket
 * per minute. The range query, the cleanup and the insert all rely on that order through a shared
 * binary-search helper. Range counts take the union of the buckets' ID sets, so an ID seen in
 * several minutes counts once. The binary form holds every bucket, while the JSON form holds only
 * per-15-minute counts, which Read(JsonObject) loads into a separate dictionary rather than into
 * the bucket list. One lock serializes access to the bucket list, and C# lets the same thread
 * re-enter it, so locked methods can call the locked helpers.
 */
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  public class SyntheticNodeMonitorSetStatsData : BaseVersionedData, IComparable<SyntheticNodeMonitorSetStatsData>, IEquatable<SyntheticNodeMonitorSetStatsData>, MivoRia.Common.Interfaces.Core.IKey, IMonitorHeaderContentFooterPivoted, IRandomize
  {
    public const String ClassName = "SyntheticNodeMonitorSetStatsData";
    /// <summary>
    /// Width of each window in the JSON export: a range from 10:00 to 10:30 is written as two
    /// counts, keyed 10:00 and 10:15.
    /// </summary>
    public const Int32 AggregationMinutes = 15;

    /// <summary>
    /// One minute's bucket, holding the minute and the set of distinct test IDs added for it; the
    /// outer Add keeps at most one bucket per minute in its list.
    /// </summary>
    public class UniqueTestsPerMinute : BaseVersionedData, IEquatable<UniqueTestsPerMinute>, IMonitorHeaderContentFooterPivoted, IRandomize
    {
      public const String ClassName = "UniqueTestsPerMinute";
      private const Byte CurrentVersionValueNested = 1;

      /// <summary>
      /// Treats a null set as empty, which lets Equals, Write and Aggregate skip the set without
      /// separate null checks.
      /// </summary>
      public Int32 CountTestIds { get { return(SetTestIds?.Count ?? 0); } }

      [AutoMember]
      public HashSet<Int64> SetTestIds { get; private set; }//must serialize at the most granular level for long values

      [AutoMember]
      public DateTime TimestampMinute { get; set; }

      public override Byte CurrentVersion { get { return( CurrentVersionValueNested ); } }

      public UniqueTestsPerMinute() : base() { }
      internal UniqueTestsPerMinute(DateTime timestampMinute) : this() { TimestampMinute = timestampMinute; }

      public new bool Equals(UniqueTestsPerMinute other)
      {
        // Comparing the counts first means two null or empty sets compare equal without
        // SequenceEqual ever touching a null set.
        var count = CountTestIds;
        return( base.Equals(other) && count.Equals(other.CountTestIds)
          && TimestampMinute.Equals(other.TimestampMinute)
          && ((0 == count) || SetTestIds.SequenceEqual(other.SetTestIds)) );
      }

      public String GetMonitorHeaderPivoted(MonitorFormat format)
      {
        var html = new HtmlWriter();
        html.Table().Tr().Th("Timestamp<br/>Minute").Th("Unique<br/>Tests<br/>Count").Th("Unique<br/>Tests<br/>Individually").TrEnd();
        return(html.ToString());
      }
      public String GetMonitorContentPivoted(MonitorFormat format)
      {
        var html = new HtmlWriter();
        var count = CountTestIds;
        html.Tr().Td(HtmlUtility.Nobr(DateTimeUtility.GetString(TimestampMinute, DateTimeUtility.Format.TimestampOnly)))
          .Td(String.Format("{0:n0}", count), "right").Td();

        // The third cell stays empty when there are no IDs; otherwise the IDs are listed in
        // ascending order, so {7, 3} shows as 3 then 7.
        if (0 < count)
        {
          var listTestIds = new List<Int64>(SetTestIds);
          listTestIds.Sort();
          html.Append(String.Join("<br/>", listTestIds));
        }

        html.TdEnd().TrEnd();

        return (html.ToString());
      }


      public void Randomize(IDictionary<String, RandomizeParameter> parameters)
      {
        AutoRandomizeUtility.Randomize(this, parameters);
      }

      public override void Read(BinaryReader r)
      {
        base.Read(r);

        TimestampMinute = BinaryFileUtility.ReadDateTime(r);

        // Reuses an existing set, but clears it so IDs from an earlier read don't survive.
        if (null == SetTestIds) { SetTestIds = new HashSet<long>(); } else { SetTestIds.Clear(); }

        // The layout, matched by Write, is the minute, an Int32 count, then that many Int64 IDs; a
        // count of zero or less adds nothing.
        var count = r.ReadInt32();//do this to make it OK in case of reading random

        for (var ii = 0; ii < count; ++ii) { SetTestIds.Add(r.ReadInt64()); }
      }
      public override void Write(BinaryWriter w)
      {
        base.Write(w);

        BinaryFileUtility.WriteDateTime(w, TimestampMinute);

        // A null set writes a count of 0, so it reads back as an empty set rather than as null.
        var count = CountTestIds;
        w.Write(count);
        if (0 < count) { foreach (var testId in SetTestIds) { w.Write(testId); } }
      }

      /// <summary>
      /// Adds this minute's IDs into the caller's running union, so an ID seen in several minutes
      /// is counted once by GetUniqueTestsSinceTimestampMinute.
      /// </summary>
      public void Aggregate(HashSet<long> setTestIdsTotal)
      {
        if (0 < CountTestIds) { foreach (var testId in SetTestIds) { setTestIdsTotal.Add(testId); } }
      }

      public Boolean Add(Int64 testId)//test-Id must not have previously existed for us to return true
      {
        // The set is created on first use, since a bucket made by either constructor starts
        // without one.
        if (null == SetTestIds) { SetTestIds = new HashSet<long>(); }
        return( SetTestIds.Add(testId) );
      }
    }

    //private fields
    //private fields
    //private fields
    private const byte CurrentVersionValue = 1;
    /// <summary>
    /// Short keys shared with the JSON record and used in the monitor link query string, for
    /// example n=5|m=7.
    /// </summary>
    private const string JsonKeyMonitorSetId = "m";
    private const string JsonKeyNodeId       = "n";
    private const string JsonKeyUniqueTests  = "u";

    private object _lockObject = new object();//lock on this in any method that accesses or modifies any fields
    //keys
    [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
    public List<UniqueTestsPerMinute> ListUniqueTestsPerMinute
    {
      get { lock (_lockObject) { return (this._listUniqueTestsPerMinute); } }
      set { lock (_lockObject) { this._listUniqueTestsPerMinute = value; } }
    }
    public Int32 CountListUniqueTestsPerMinute { get { lock (_lockObject) { return((_listUniqueTestsPerMinute?.Count ?? 0)); } } }
    private List<UniqueTestsPerMinute> _listUniqueTestsPerMinute = null;

    /// <summary>
    /// Orders buckets by minute only, so a probe bucket that carries just a timestamp can be
    /// binary-searched against the list.
    /// </summary>
    private static readonly IComparer<UniqueTestsPerMinute> DateTimeComparerAtOrAfter = Comparer<UniqueTestsPerMinute>.Create(
      (x, y) => x.TimestampMinute.CompareTo(y.TimestampMinute));

    /// <summary>
    /// Reused probe for BinarySearch; the helper overwrites its timestamp on each search while
    /// holding the lock.
    /// </summary>
    private UniqueTestsPerMinute UniqueTestsPerMinuteForBinarySearch { get; set; }

    /// <summary>
    /// Filled only by Read(JsonObject), mapping each window start in the JSON export to its
    /// unique-test count; it is separate from the bucket list and null when nothing was read.
    /// </summary>
    public Dictionary<DateTime, int> DictionaryTimestampToUniqueTests { get; private set; }

    //constructor
    //constructor
    //constructor
    public SyntheticNodeMonitorSetStatsData() : base() { }
    public SyntheticNodeMonitorSetStatsData(Int32 nodeId, Int32 monitorSetId) : this( )
    {
      NodeId = nodeId;
      MonitorSetId = monitorSetId;
    }

    //accessors
    //accessors
    //accessors
    public override byte CurrentVersion { get { return (CurrentVersionValue); } }
    /// <summary>
    /// The key is the (NodeId, MonitorSetId) tuple, which is the same pair CompareTo orders by.
    /// </summary>
    public object Key { get { return(GetKey(NodeId, MonitorSetId)); } }
    public static (Int32 nodeId, Int32 monitorSetId) GetKey( Int32 nodeId, Int32 monitorSetId) { return((nodeId, monitorSetId)); }
    public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
    {
      // Delegates with this type's current version and its version parameter name.
      return(RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "SyntheticNodeMonitorSetStatsData.Version"));
    }

  [AutoMember]
    public Int32 MonitorSetId { get; set; }
    [AutoMember]
    public Int32 NodeId { get; set; }

    public new Boolean Equals(SyntheticNodeMonitorSetStatsData other) { return(ObjectUtility.AutoMemberEquals(this, other)); }
    /// <summary>
    /// Anything that is not this type, including null, gets -1, which puts this instance first.
    /// </summary>
    public Int32 CompareTo(Object other) { var b = other as SyntheticNodeMonitorSetStatsData; return(null != b ? CompareTo(b) : -1); }
    public Int32 CompareTo( SyntheticNodeMonitorSetStatsData other )
    {
      // Orders by NodeId, then by MonitorSetId: (1, 9) comes before (2, 0).
      var ret = NodeId.CompareTo(other.NodeId);
      if (0 == ret) { ret = MonitorSetId.CompareTo(other.MonitorSetId); }
      return( ret );
    }

    public override String GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter();

      html.TableKeyValueRecord("Node-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, NodeId));
      html.TableKeyValueRecord("Monitor-Set-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticMonitorSetJob.Instance, MonitorSetId));

      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        // The count and the pivoted table are both taken inside the same lock, so the number shown
        // matches the rows listed.
        var count = CountListUniqueTestsPerMinute;
        html.Tr().Td(String.Format("List-Unique-Tests<br/>per-Minute ({0})", count)).Td();
        if (0 < count) { html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted<UniqueTestsPerMinute>(format, ListUniqueTestsPerMinute)); } 
        else { html.Space(); }
      }

      html.TdEnd().TrEnd();
      return( html.ToString() );
    }

    public String GetMonitorHeaderPivoted(MonitorFormat format)
    {
      var html = new HtmlWriter();
      html.Table().Tr().Th("Node-ID").Th("Monitor-Set-ID").Th("Count<br/>List-Unique-Tests<br/>per-Minute").TrEnd();
      return (html.ToString());
    }
    public String GetMonitorContentPivoted(MonitorFormat format)
    {
      var html = new HtmlWriter();
      // Builds, for example, n=5|m=7 for NodeId 5 and MonitorSetId 7, linking the set ID to this
      // record in the cache job's monitor.
      var idQueryString = String.Format("{0}={1}|{2}={3}", JsonKeyNodeId, NodeId, JsonKeyMonitorSetId, MonitorSetId);
      html.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, this.NodeId))
        .Td(MonitorQuerySingleton.GetMonitorAnchor(SyntheticNodeMonitorSetStatsCacheJob.Instance, idQueryString, this.MonitorSetId)).Td(CountListUniqueTestsPerMinute, "right").TrEnd();
      return (html.ToString());
    }


    //methods
    //methods
    //methods
    public override void Write(BinaryWriter w)
    {
      // Field order here must match Read: base fields, NodeId, MonitorSetId, the bucket list, then
      // an end-of-record marker.
      base.Write(w);

      w.Write(NodeId);
      w.Write(MonitorSetId);

      lock (_lockObject)  //lock on this in any method that accesses or modifies any fields
      {
        BinaryFileUtility.WriteList4(w, _listUniqueTestsPerMinute);
      }

      BinaryFileUtility.WriteEndOfRecord(w);
    }

    public Boolean Write(out JsonObject w, DateTime timestampMinuteStart, DateTime timestampMinuteEnd)
    {
      // Returns false with w left null when no window had any tests, so an empty record produces
      // no JSON.
      w = null;

      const string KeyNodeId         = "n";
      const string KeyMonitorSetId   = "m";
      const string KeyUniqueTests    = "u";

      var jsonUniqueTests = new Dictionary<String, JsonObject>();

      // Steps through 15-minute windows while the window start is before the end; the last window
      // is not trimmed, so start 10:00 and end 10:20 count 10:00–10:15 and 10:15–10:30.
      for (var timestamp = timestampMinuteStart ; timestamp < timestampMinuteEnd; timestamp = timestamp.AddMinutes(AggregationMinutes))
      {
        var uniqueTests = this.GetUniqueTestsSinceTimestampMinute(timestamp, timestamp.AddMinutes(AggregationMinutes));
        if (0 < uniqueTests)
        {
          // Only windows with at least one test get a key, which is the window start formatted as
          // text.
          jsonUniqueTests[DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.SortableDateTimeWithFractionOnly)] = new JsonObject((long)uniqueTests);
        }
      }
      if (0 < (jsonUniqueTests?.Count ?? 0))
      {
        var jsonRecord = new Dictionary<String, JsonObject>();
        jsonRecord[KeyNodeId]       = new JsonObject((long)NodeId);
        jsonRecord[KeyMonitorSetId] = new JsonObject((long)MonitorSetId);
        jsonRecord[KeyUniqueTests]  = new JsonObject(jsonUniqueTests);
        w = new JsonObject(jsonRecord);
      }

      return( null != w );
    }

    public override void Read(BinaryReader r)
    {
      base.Read(r);

      NodeId       = r.ReadInt32();
      MonitorSetId = r.ReadInt32();

      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        BinaryFileUtility.ReadList4(r, ref _listUniqueTestsPerMinute);
      }

      BinaryFileUtility.ReadEndOfRecord(r);
    }

    public Boolean Read(JsonObject json, Boolean doClear = false)
    {
      // Without doClear only the dictionary is reset, so NodeId, MonitorSetId and the bucket list
      // keep their values if json is not a dictionary.
      if (doClear) { Clear(); }
      else { DictionaryTimestampToUniqueTests = null; }

      if ( json?.IsDictionary ?? false )
      {
        const string KeyNodeId         = "n";
        const string KeyMonitorSetId   = "m";
        const string KeyUniqueTests    = "u";

        var jsonRecord = json.DictionaryObject;
        var jsonDeserializer = new JsonDeserializer(jsonRecord);
        NodeId       = jsonDeserializer.GetInt(KeyNodeId);
        MonitorSetId = jsonDeserializer.GetInt(KeyMonitorSetId);

        // Reuses json for the nested value; a record without u, or with a u that is not a
        // dictionary, leaves the dictionary null and the method returns false.
        if (jsonRecord.TryGetValue(KeyUniqueTests, out json) && json.IsDictionary)
        {
          var jsonUniqueTests = json.DictionaryObject;
          var countUniqueTeste = jsonUniqueTests.Count;
          if ( 0 < countUniqueTeste )
          {
            DictionaryTimestampToUniqueTests = new Dictionary<DateTime, int>(countUniqueTeste);
            foreach( var item in jsonUniqueTests )
            {
              // Each key is a window-start string as written by Write(out JsonObject); each value
              // is narrowed to int.
              var timestampMinute = DateTimeUtility.ConvertStringToDateTimeUtc(item.Key, false);
              DictionaryTimestampToUniqueTests[timestampMinute] = (int)item.Value.IntegerObject;
            }
          }
        }
      }

      return (null != DictionaryTimestampToUniqueTests);
    }


    public void Randomize(IDictionary<String, RandomizeParameter> parameters)
    {
      AutoRandomizeUtility.Randomize(this, parameters);
    }

    /// <summary>
    /// The range includes the start and excludes the end. With buckets 10:00, 10:02, 10:05 and
    /// 10:20 and a range from 10:00 to 10:15, the searches give indexes 0 and 2, and the IDs of
    /// those three buckets are unioned and counted.
    /// </summary>
    public Int32 GetUniqueTestsSinceTimestampMinute(DateTime timestampMinuteStart, DateTime timestampMinuteEnd)
    {
      var ret = 0;

      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        var count = CountListUniqueTestsPerMinute;
        if ( 0 < count )
        {
          var indexAtOrAfter = GetMostRecentIntervalAtOrAfterTimestampMinuteNew(timestampMinuteStart);
          if ( 0 <= indexAtOrAfter )
          {
            // Searching from indexAtOrAfter means a range with no bucket in it yields indexBefore
            // below indexAtOrAfter, so the count stays 0: with buckets 10:00 and 10:20 and a range
            // from 10:05 to 10:15, the indexes are 1 and 0.
            var indexBefore = GetMostRecentIntervalBeforeTimestampMinuteNew(timestampMinuteEnd, indexAtOrAfter);
            if ( indexAtOrAfter <= indexBefore )
            {
              var setTestIdsTotal = new HashSet<long>();
              for (var index = indexAtOrAfter; index <= indexBefore; ++index) { _listUniqueTestsPerMinute[index].Aggregate(setTestIdsTotal); }
              ret = setTestIdsTotal.Count;
            }
          }
        }
      }

      return(ret);
    }

    /// <summary>
    /// returns true if test id was not already in set
    /// </summary>
    /// <returns>true if test id is not already included</returns>
    public Boolean Add(DateTime timestamp, long testId)
    {
      // Truncating puts 10:03:41 into the 10:03 bucket.
      var timestampMinute = timestamp.TruncateToMinute();
      

      int count;
      UniqueTestsPerMinute mostRecentMinute = null;
      UniqueTestsPerMinute minuteCorresponding = null;

      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        int? indexForInsert = null;
        count = CountListUniqueTestsPerMinute;
        if (0 < count)
        {
          // Checking the last bucket first lets the in-order case, the same minute or a newer one,
          // skip the search; a newer minute leaves indexForInsert null, so the bucket is appended.
          mostRecentMinute = _listUniqueTestsPerMinute[count - 1];
          int comparison = mostRecentMinute.TimestampMinute.CompareTo(timestampMinute);
          if ( 0 == comparison)
          {
            minuteCorresponding = mostRecentMinute;
          }
          else if (1 == comparison)
          {
            // Older minute: with buckets 10:00, 10:02 and 10:05 and minute 10:03, the search
            // returns 1 and the candidate index is 2; 10:05 doesn't match, so a new bucket is
            // inserted at 2. For 10:02 the search returns 0, index 1 matches, and the existing
            // bucket is used.
            var indexBefore = GetMostRecentIntervalBeforeTimestampMinuteNew(timestampMinute);
            // The pre-increment also changes indexBefore, so the else branch below keeps the same
            // insert index.
            indexForInsert = ++indexBefore;
            if ( indexForInsert < count )
            {
              var minuteSecondary = _listUniqueTestsPerMinute[indexForInsert.Value];
              if ( minuteSecondary.TimestampMinute == timestampMinute ) { minuteCorresponding = minuteSecondary; }
              else { indexForInsert = indexBefore; }
            }
          }
        }
        else
        {
          // A null list and an empty list are both replaced with a new list, so the append below
          // always has a list to add to.
          _listUniqueTestsPerMinute = new List<UniqueTestsPerMinute>();
        }
        if (null == minuteCorresponding)
        {
          minuteCorresponding = new UniqueTestsPerMinute(timestampMinute);
          if ( !indexForInsert.HasValue ) { _listUniqueTestsPerMinute.Add(minuteCorresponding); }
          else { _listUniqueTestsPerMinute.Insert(indexForInsert.Value, minuteCorresponding); }
        }
        // False only when the ID was already recorded for this minute; the same ID in a different
        // minute still returns true.
        return (minuteCorresponding.Add(testId));
      }
    }

    /// <returns>count removed</returns>
    public Int32 CleanOldest(DateTime timestampMinuteOldestToKeep)//each element corresponds to a minute timestamp
    {
      var ret = 0;

      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        // The index of the last bucket before the cutoff, plus one, is the number of older
        // buckets: with 10:00, 10:02 and 10:05 and a cutoff of 10:02, that is 0 + 1, so one bucket
        // is removed. With no list the helper returns -1, which gives 0 and no removal.
        ret = GetMostRecentIntervalBeforeTimestampMinuteNew(timestampMinuteOldestToKeep) + 1;
        if (0 < ret) { _listUniqueTestsPerMinute.RemoveRange(0, ret); }
      }

      return( ret );
    }

    public void Clear()
    {
      MonitorSetId = 0;
      NodeId       = 0;
      DictionaryTimestampToUniqueTests = null;

      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        // Empties the existing list in place rather than dropping the reference.
        _listUniqueTestsPerMinute?.Clear();
      }
    }




    /// <summary>
    /// Index of the first bucket at or after timestamp, or the count when every bucket is earlier.
    /// </summary>
    private Int32 GetMostRecentIntervalAtOrAfterTimestampMinuteNew(DateTime timestamp) { return (GetMostRecentIntervalAroundTimestampMinute(timestamp, 0, false)); }
    /// <summary>
    /// Index of the last bucket strictly before timestamp, searching from indexStartOverride; gives
    /// indexStartOverride - 1 when no bucket in that range is earlier, and -1 when the list is
    /// empty or the override is at or past its end.
    /// </summary>
    private Int32 GetMostRecentIntervalBeforeTimestampMinuteNew(DateTime timestamp, Int32 indexStartOverride = 0) { return (GetMostRecentIntervalAroundTimestampMinute(timestamp, indexStartOverride, true)); }
  
    private Int32 GetMostRecentIntervalAroundTimestampMinute(DateTime timestamp, Int32 indexStartOverride = 0, Boolean isBeforeCheck = false)
    {
      var ret = 0;//-1 indicates no previous or next interval
      var count = 0;

      if ( null == UniqueTestsPerMinuteForBinarySearch ) { UniqueTestsPerMinuteForBinarySearch = new UniqueTestsPerMinute();  }
      
      lock (_lockObject)//lock on this in any method that accesses or modifies any fields
      {
        count = CountListUniqueTestsPerMinute;
        // An empty or missing list, or a start index at or past the end, returns -1 before
        // BinarySearch can be given an invalid range.
        if (indexStartOverride >= count) { return( -1 ); }
        UniqueTestsPerMinuteForBinarySearch.TimestampMinute = timestamp;
        ret = _listUniqueTestsPerMinute.BinarySearch(indexStartOverride, count - indexStartOverride, UniqueTestsPerMinuteForBinarySearch, DateTimeComparerAtOrAfter);
      }

      if (count == ret){ return(-1); }
      // A miss yields the complement of the insertion index, which is the first later bucket, and
      // a hit is the exact bucket. The before check steps back one in both cases, which excludes
      // an exact match. For buckets 10:00 and 10:02 and timestamp 10:02, this gives 1 for
      // at-or-after and 0 for before. That result relies on Add keeping one bucket per minute.
      if (0 > ret) { ret = ~ret; if (isBeforeCheck) { --ret; } }
      else if (isBeforeCheck) { --ret; }

      return( ret );
    }
  }
}
