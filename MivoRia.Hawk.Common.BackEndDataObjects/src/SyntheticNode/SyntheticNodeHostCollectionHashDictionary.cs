/*
 * Stores host collections keyed by each collection's HostHashDJB2 value, and merges collections
 * whose hashes collide instead of storing them twice. Entries come in by converting a name-keyed
 * SyntheticNodeHostCollectionDictionary, by Add, by Aggregate with another instance, or by reading
 * binary or JSON, and reading always re-derives each key from the entry's own HostHashDJB2.
 * Measurements are routed to one entry by hash through AggregateMeasurement. All members share the
 * single backing dictionary, and Read, JSON Read and Clear empty it before refilling.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

#endregion


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  #region SyntheticNodeHostCollectionHashDictionary

  ///<summary>Dictionary of host collections using a hash of the host as the key.</summary>
  [Serializable,
  DataContract,
  SuppressMessage("Microsoft.Naming", "CA1711")]
  public class SyntheticNodeHostCollectionHashDictionary
    : BaseVersionedData,
      ICloneable,
      IEquatable<SyntheticNodeHostCollectionHashDictionary>,
      IJsonReaderWriter,
      IRandomize
  {
    #region Constructor/Destructor

    public SyntheticNodeHostCollectionHashDictionary()
    {
      _dictionaryHostCollections = new Dictionary<ulong, SyntheticNodeHostCollectionData>();
    }

    public SyntheticNodeHostCollectionHashDictionary(SyntheticNodeHostCollectionHashDictionary copyFrom)
      : base(copyFrom)
    {
      int count = copyFrom.Count;
      // Sizes the table at twice the source count plus one, with a floor of 17; for example, 5
      // entries give 17 and 20 entries give 41.
      _dictionaryHostCollections = new Dictionary<ulong, SyntheticNodeHostCollectionData>(Math.Max(17, 1 + (2 * count)));

      foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> pair in copyFrom._dictionaryHostCollections)
      {
        // Each value is wrapped in a new SyntheticNodeHostCollectionData, so the clone and the
        // source do not share entry objects.
        _dictionaryHostCollections.Add(pair.Key, new SyntheticNodeHostCollectionData(pair.Value));
      }
    }

    /// <summary>
    /// Does not pass copyFrom to the base constructor, so base state starts from its defaults
    /// rather than being copied.
    /// </summary>
    public SyntheticNodeHostCollectionHashDictionary(SyntheticNodeHostCollectionDictionary copyFrom)
    {
      int count = copyFrom.Count;
      _dictionaryHostCollections = new Dictionary<ulong, SyntheticNodeHostCollectionData>(Math.Max(17, 1 + (2 * count)));

      SyntheticNodeHostCollectionData hostCollection;
      SyntheticNodeHostCollectionData hostCollectionExisting;
      ulong nameHashDJB2;

      foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> pair in copyFrom.DictionaryHostCollections)
      {
        hostCollection = pair.Value;
        // Refreshes the hash before it is read on the next line, because the key must match the
        // collection's current name.
        hostCollection.UpdateNameHash(false, true);
        nameHashDJB2 = hostCollection.HostHashDJB2;

        if (!_dictionaryHostCollections.TryGetValue(nameHashDJB2, out hostCollectionExisting))
        {
          // The source's own object is stored and, on later collisions, aggregated into, so the
          // source dictionary's values are modified.
          _dictionaryHostCollections.Add(nameHashDJB2, hostCollection);
        }
        else
        {
          // Two names with the same DJB2 hash end up as one entry, with the second collection's
          // data folded into the first one stored.
          hostCollectionExisting.Aggregate(hostCollection);
        }
      }
    }

    #endregion


    #region Public Constants

    ///<summary>Defines the current data version.</summary>
    [SuppressMessage("Microsoft.Naming", "CA1709")]
    public const byte CurrentVersionValue = 1;

    public static readonly string ReservedOtherBlacklistedHost = string.Empty;

    #endregion


    #region Private Constants

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("SyntheticNodeHostCollectionHashDictionary.Version", CurrentVersionValue);
    [SuppressMessage("Microsoft.Naming", "CA1709")]
    public const string RandomizeVersionKey = "SyntheticNodeHostCollectionHashDictionary.Version";

    private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter("SyntheticNodeHostCollectionHashDictionary.Count", 1, 20);
    public const string RandomizeCountKey = "SyntheticNodeHostCollectionHashDictionary.Count";

    #endregion


    #region Private Variables

    private Dictionary<ulong, SyntheticNodeHostCollectionData> _dictionaryHostCollections;

    #endregion


    #region Public Properties

    public int Count
    {
      get { return _dictionaryHostCollections.Count; }
    }

    public int CountRequestFailures
    {
      get
      {
        // Recomputed on every access by summing each entry's CountRequestFailures; nothing is
        // cached.
        int count = 0;
        foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> pair in _dictionaryHostCollections)
        {
          count += pair.Value.CountRequestFailures;
        }

        return count;
      }
    }

    [DataMember]
    [SuppressMessage("Microsoft.Usage", "CA2227")]
    public Dictionary<ulong, SyntheticNodeHostCollectionData> DictionaryHostCollections
    {
      get { return _dictionaryHostCollections; }
      // Replaces the backing dictionary itself, so every other member then works on the assigned
      // instance.
      set { _dictionaryHostCollections = value; }
    }

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    #endregion


    #region Public Static Methods

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion


    #region Private Static Methods

    private static int CompareHostCollectionDataDescedingByImpactTime(SyntheticNodeHostCollectionData data1, SyntheticNodeHostCollectionData data2)
    {
      // Sorts in descending order: the arguments are swapped, and a missing ImpactTimeMSec counts
      // as 0. For example, with data1 at 100 and data2 at 300, the result is positive, so data2
      // sorts first.
      return data2.ImpactTimeMSec.GetValueOrDefault().CompareTo(data1.ImpactTimeMSec.GetValueOrDefault());
    }

    #endregion


    #region Public Indexer

    public SyntheticNodeHostCollectionData this[ulong key]
    {
      get
      {
        SyntheticNodeHostCollectionData hostCollection;
        // A missing key yields null rather than throwing, because TryGetValue leaves the out value
        // at its default.
        _dictionaryHostCollections.TryGetValue(key, out hostCollection);

        return hostCollection;
      }
    }

    #endregion


    #region Public Override Methods

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> pair in _dictionaryHostCollections)
      {
        // The CRLF is added only between entries, so there is no leading or trailing separator,
        // and an empty dictionary gives an empty string.
        if (0 < sb.Length)
        {
          sb.Append("\r\n");
        }
        sb.Append(pair.Value);
      }
      return sb.ToString();
    }

    #endregion


    #region ICloneable

    public object Clone()
    {
      return new SyntheticNodeHostCollectionHashDictionary(this);
    }

    #endregion


    #region IBater

    #region Binary

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The order is base fields, then the dictionary, then an end-of-record marker, and Read
      // expects exactly this sequence.
      BinaryFileUtility.WriteDictionary1(writer, _dictionaryHostCollections);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // The entry count is read as a single byte, so at most 255 entries are read back.
      byte count = reader.ReadByte();
      _dictionaryHostCollections.Clear();
      if (0 < count)
      {
        SyntheticNodeHostCollectionData hostCollection;
        for (byte i = 0; i < count; i++)
        {
          hostCollection = new SyntheticNodeHostCollectionData();
          hostCollection.Read(reader);
          // Uses the key stored on the entry rather than a key from the stream, and a later entry
          // with the same hash overwrites an earlier one.
          _dictionaryHostCollections[hostCollection.HostHashDJB2] = hostCollection;
        }
      }
      // Consumes the marker written by Write, leaving the reader positioned at the next record.
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion


    #region JSON

    public int JsonSize
    {
      get { return 2; }
    }

    /// <summary>
    /// Produces a two-element array: the version, then either the list of entries or JSON null when
    /// the dictionary is empty.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      List<JsonObject> list = new List<JsonObject>(JsonSize);

      list.Add(new JsonObject(Version));

      int count = Count;
      if (0 < count)
      {
        List<JsonObject> dictionaryObject = new List<JsonObject>(count);
        foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> pair in _dictionaryHostCollections)
        {
          dictionaryObject.Add(JsonObject.ConvertObjectToJsonObject(pair.Value));
        }
        list.Add(new JsonObject(dictionaryObject));
      }
      else
      {
        list.Add(JsonObject.Null);
      }

      writer = new JsonObject(list);
    }

    public void Read(JsonObject reader)
    {
      Clear();

      // Requires the two-element layout that Write produces.
      reader.ValidateArray(JsonSize);

      IList<JsonObject> list = reader.ArrayObject;
      int index = 0;

      Version = (byte)list[index++].IntegerObject;
      var myList = list[index++];
      var dictionaryObject = myList.ArrayObject;
      // The JSON null written for an empty dictionary gives a null ArrayObject here, which is
      // treated as zero entries.
      int countEntries = dictionaryObject != null ? dictionaryObject.Count : 0;
      if (0 < countEntries)
      {
        SyntheticNodeHostCollectionData hostCollection = null;
        foreach (JsonObject entry in dictionaryObject)
        {
          JsonObject.ConvertJsonObjectToObject(entry, ref hostCollection);
          // Entries are keyed by their own HostHashDJB2, so duplicate hashes in the input leave
          // only the last entry.
          _dictionaryHostCollections[hostCollection.HostHashDJB2] = hostCollection;
        }
      }
    }

    #endregion


    #region Print

    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter sb = new HtmlWriter();
      sb.TableKeyValueRecord("Count", Count);
      sb.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryHostCollections));

      return sb.ToString();
    }

    #endregion

    #endregion


    #region IComparable/IEquatable

    public bool Equals(SyntheticNodeHostCollectionHashDictionary other)
    {
      // Since the counts match and keys are unique, checking that every key here exists in the
      // other with an equal value is enough to prove both hold the same pairs. Two empty
      // dictionaries are equal if the base parts are equal.
      bool equal = base.Equals(other) && Count.Equals(other.Count);
      int count = Count;
      if (equal && 0 < count)
      {
        SyntheticNodeHostCollectionData hostCollection2;
        foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> pair in _dictionaryHostCollections)
        {
          equal = other._dictionaryHostCollections.TryGetValue(pair.Key, out hostCollection2)
            && hostCollection2.Equals(pair.Value);
          // Stops at the first missing or differing entry.
          if (!equal) break;
        }
      }

      return equal;
    }

    #endregion


    #region IRandomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      // The caller's dictionary is modified, because the StoreNameByHash entry is written into it.
      if (null == parameters) parameters = new Dictionary<string, RandomizeParameter>();
      // Forces this flag to be true for every generated host collection, whatever the caller
      // supplied.
      parameters["SyntheticNodeHostCollectionData.StoreNameByHash"] = TrueBooleanRandomizeParameter.Instance;
      // The number of generated entries comes from RandomizeCount, which defaults to a range of 1
      // to 20.
      RandomizeUtility.RandomizeDictionary(_dictionaryHostCollections, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCount));
    }

    #endregion


    #region Public Convenience Methods

    ///<summary>Aggregates external host measurements.</summary>
    ///<param name="measurement">The measurement to which to aggregate.</param>
    ///<param name="metricType">The metric type to aggregate.</param>
    ///<param name="nameHashDJB2">The hash of the host to aggregate.</param>
    ///<param name="helperData">Additional data that might be useful.</param>
    ///<returns>Whether the aggregation was successful.</returns>
    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ulong nameHashDJB2,
      ReportAggregationHelperData helperData)
    {
      bool result = false;

      SyntheticNodeHostCollectionData hostCollection2;
      // Returns false without touching the measurement when no entry has this hash.
      if (_dictionaryHostCollections.TryGetValue(nameHashDJB2, out hostCollection2))
      {
        result = hostCollection2.AggregateMeasurement(measurement, metricType, helperData);
      }

      return result;
    }

    public void Clear()
    {
      _dictionaryHostCollections.Clear();
    }

    internal bool Add(SyntheticNodeHostCollectionData hostCollection)
    {
      ulong key = hostCollection.HostHashDJB2;

      SyntheticNodeHostCollectionData hostCollectionExisting;
      // Rejects keys that are already present. It also rejects new keys once 128 entries exist,
      // except key 0, which is still accepted; for example, with 128 entries, key 42 is refused
      // but key 0 is added, giving 129.
      bool canAdd = !_dictionaryHostCollections.TryGetValue(key, out hostCollectionExisting)
        && (128 > _dictionaryHostCollections.Count || 0UL == key);
      if (canAdd)
      {
        _dictionaryHostCollections.Add(key, hostCollection);
      }

      return canAdd;
    }

    public void Aggregate(SyntheticNodeHostCollectionHashDictionary other)
    {
      SyntheticNodeHostCollectionData hostCollectionExisting;
      foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> pair in other._dictionaryHostCollections)
      {
        if (!_dictionaryHostCollections.TryGetValue(pair.Key, out hostCollectionExisting))
        {
          // The other dictionary's object is inserted without a copy, so both dictionaries then
          // refer to the same entry, and later aggregation into it shows in both.
          _dictionaryHostCollections.Add(pair.Key, pair.Value);
        }
        else
        {
          // Colliding hashes are merged into this dictionary's entry, while the other's entry is
          // left as the source of the data.
          hostCollectionExisting.Aggregate(pair.Value);
        }
      }
    }

    internal void PrepareForCache()
    {
      // Delegates to each entry; the dictionary itself is not changed.
      foreach (SyntheticNodeHostCollectionData hostCollection in _dictionaryHostCollections.Values)
      {
        hostCollection.PrepareForCache();
      }
    }

    #endregion
  }

  #endregion
}
