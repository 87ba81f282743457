using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF.Edmx.Shared;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  [Serializable]
  [CPDataContract(50)]
  [DataContract]
  public class DnsTraceDataLevel : BaseVersionedData, ICloneable, IEquatable<DnsTraceDataLevel>, IJsonReaderWriter, IRandomize
  {
    public const byte CurrentVersionValue = 6;

    public const string ClassName = "DnsTraceDataLevel";
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeCountGroupsKey = ClassName + ".CountGroups";
    public const string RandomizeHasCNameDnsTraceKey = ClassName + ".HasCNameDnsTrace";
    public const string RandomizeIndexKey = ClassName + ".Index";
    public const string RandomizeIsCachedKey = ClassName + ".IsCached";
    public const string RandomizeQueryTypeKey = ClassName + ".QueryType";

    private bool _isCached = false;  // v6+

    private AvailableDnsQueryType _queryType = AvailableDnsQueryType.A;
    private byte _index = 0;  // v3+

    private List<DnsTraceDataLevelGroup> _listGroups = new List<DnsTraceDataLevelGroup>();

    private DnsTraceData _cnameDnsTrace = null;  // v2+

    [CPMember((byte)1, JsonKey = "CA")] // v6+
    [DataMember]
    public bool IsCached
    {
      get { return _isCached; }
      set { _isCached = value; }
    }

    /// <summary>
    /// The specified query type (generally not returned): ANY, A, AAAA, etc.
    /// http://en.wikipedia.org/wiki/List_of_DNS_record_types
    /// </summary>
    [CPMember((byte)2, JsonKey = "QT")]
    [DataMember]
    public AvailableDnsQueryType QueryType
    {
      // Zero or a negative raw value reads back as A, so a level without a query type still
      // reports A.
      get { return _queryType > 0 ? _queryType : AvailableDnsQueryType.A; }
      set { _queryType = value; }
    }

    /// <summary>
    /// Index of this level.
    /// </summary>
    [CPMember((byte)3, JsonKey = "L")]
    [DataMember]
    public byte Index
    {
      get { return _index; }
      set { _index = value; }
    }

    [CPMember((byte)4, JsonKey = "GS", Max = MaxGroups)]
    [DataMember]
    public List<DnsTraceDataLevelGroup> ListGroups
    {
      get { return _listGroups; }
      set
      {
        if (value != null)
        {
          _listGroups = value;
          // A list longer than MaxGroups is cut in place, which also shortens the list the caller
          // passed in.
          if (MaxGroups < _listGroups.Count) _listGroups.RemoveRange(MaxGroups, _listGroups.Count - MaxGroups);
        }
        else
        {
          // Null clears the current list instead of storing null, so _listGroups is never null
          // through this setter.
          _listGroups.Clear();
        }
      }
    }

    [CPMember((byte)5, JsonKey = "CNDT")]
    [DataMember]
    public DnsTraceData CNameDnsTrace
    {
      get { return _cnameDnsTrace; }
      set { _cnameDnsTrace = value; }
    }

    public AvailableDnsTraceErrorCode CNameDnsTraceErrorCode
    {
      get { return _cnameDnsTrace != null ? _cnameDnsTrace.ErrorCode : AvailableDnsTraceErrorCode.Success; }
    }

    public AvailableDnsTraceErrorCode CNameDnsTraceErrorCodeAny
    {
      get { return _cnameDnsTrace != null ? _cnameDnsTrace.ErrorCodeAny : AvailableDnsTraceErrorCode.Success; }
    }

    public IPAddress Address
    {
      get
      {
        IPAddress address = null;
        // The address comes from the first stats of the last group, which the summary of LastGroup
        // compares to the primary server.
        DnsTraceDataLevelGroup group = LastGroup;
        if (group != null)
        {
          DnsTraceDataLevelGroupStats stats = group.FirstStats;
          if (stats != null) address = stats.Address;
        }
        return address;
      }
    }

    public AvailableDnsTraceErrorCode TemporalErrorCode { get; set; } = AvailableDnsTraceErrorCode.Success;

    /// <summary>
    /// Get the group count.
    /// </summary>
    public int CountGroups { get { return _listGroups?.Count ?? 0; } }

    /// <summary>
    /// Get the first group in this level.
    /// </summary>
    public DnsTraceDataLevelGroup FirstGroup
    {
      get
      {
        int countGroups = CountGroups;
        return 0 < countGroups ? _listGroups[0] : null;
      }
    }

    /// <summary>
    /// Get the last group (like the primary server) in this level.
    /// </summary>
    public DnsTraceDataLevelGroup LastGroup
    {
      get
      {
        int countGroups = CountGroups;
        return 0 < countGroups ? _listGroups[countGroups - 1] : null;
      }
    }

    public bool HasError { get { return AvailableDnsTraceErrorCode.Success != CNameDnsTraceErrorCode; } }

    public int JsonSize
    {
      get
      {
        // Versions 4 and 5 share one JSON size; version 6 and above add the cached flag as a sixth
        // entry.
        byte version = Version;
        int jsonSize = JsonSizeV6;
        if (version <= 1) jsonSize = JsonSizeV1;
        else if (version <= 2) jsonSize = JsonSizeV2;
        else if (version <= 3) jsonSize = JsonSizeV3;
        else if (version <= 5) jsonSize = JsonSizeV4;
        return jsonSize;
      }
    }

    public override byte CurrentVersion { get { return CurrentVersionValue; } }

    public int TotalDnssecTimeMSecNormalized
    {
      get
      {
        int dnssecTimeMSec = 0;
        int countGroups = CountGroups;
        for (int ig = 0; ig < countGroups; ig++)
        {
          dnssecTimeMSec += _listGroups[ig].TotalDnssecTimeMSecNormalized;
        }
        return dnssecTimeMSec;
      }
    }

    public int TotalLookupTimeMSecNormalized
    {
      get
      {
        int lookupTimeMSec = 0;
        int countGroups = CountGroups;
        for (int ig = 0; ig < countGroups; ig++)
        {
          lookupTimeMSec += _listGroups[ig].TotalLookupTimeMSecNormalized;
        }
        return lookupTimeMSec;
      }
    }

    public int TotalDnssecTimeMSecNormalizedFull
    {
      get
      {
        int dnssecTimeMSec = TotalDnssecTimeMSecNormalized;
        // The Full totals add the nested CNAME trace to the totals of this level's groups.
        if (_cnameDnsTrace != null) dnssecTimeMSec += _cnameDnsTrace.TotalDnssecTimeMSecNormalized;
        return dnssecTimeMSec;
      }
    }

    public int TotalLookupTimeMSecNormalizedFull
    {
      get
      {
        int lookupTimeMSec = TotalLookupTimeMSecNormalized;
        if (_cnameDnsTrace != null) lookupTimeMSec += _cnameDnsTrace.TotalLookupTimeMSecNormalized;
        return lookupTimeMSec;
      }
    }

    public int TotalSpanMSecNormalized
    {
      get
      {
        int spanMSec = 0;
        int countGroups = CountGroups;
        for (int ig = 0; ig < countGroups; ig++)
        {
          spanMSec += _listGroups[ig].TotalSpanMSecNormalized;
        }
        return spanMSec;
      }
    }

    public int TotalSpanMSecNormalizedFull
    {
      get
      {
        int spanMSec = TotalSpanMSecNormalized;
        if (_cnameDnsTrace != null) spanMSec += _cnameDnsTrace.TotalSpanMSecNormalized;
        return spanMSec;
      }
    }

    /// <summary>
    /// Used to group levels into a single X-V instance where each group is from a different cache.
    /// </summary>
    public DateTime CacheDateUtc { get; set; } = DateTime.MinValue;

    internal DnsTraceData DnsTrace
    {
      get { return _dnsTraceData; }
      set { _dnsTraceData = value; }
    }

    /// <summary>
    /// Get the smallest TTL of all items, limited to the allowed range.
    /// </summary>
    public uint TTL
    {
      get
      {
        // The smallest TTL is cached in _ttl on first use; a later change to the groups is not
        // seen unless _ttl is zero again.
        if (_ttl == 0)
        {
          int countGroups = _listGroups.Count;
          for (int ig = 0; ig < countGroups; ig++)
          {
            DnsTraceDataLevelGroup group = _listGroups[ig];
            int countItems = group.CountItems;
            for (int ii = 0; ii < countItems; ii++)
            {
              DnsTraceDataLevelGroupItem item = group.ListItems[ii];
              // Zero in _ttl means "not set yet", so the first item always seeds the minimum.
              if (_ttl == 0 || item.TTL < _ttl) _ttl = item.TTL;
            }
          }
          // Clamped to 3600..604800 seconds; for example, a smallest TTL of 300 gives 3600, and no
          // items at all also gives 3600.
          _ttl = Math.Min((uint)TTLMax, Math.Max((uint)TTLMin, _ttl));
        }
        return _ttl;
      }
    }

    #region JSON

    private const int JsonSizeV1 = 2;
    private const int JsonSizeV2 = 3;
    private const int JsonSizeV3 = 4;
    private const int JsonSizeV4 = 5;
    private const int JsonSizeV6 = 6;
    private const int MaxGroups = 32;

    private const int TTLMin = 3600; // 1 hour
    private const int TTLMax = 604800; // 1 week

    private uint _ttl = 0;

    #endregion

    /// <summary>
    /// Construct.
    /// </summary>
    public DnsTraceDataLevel() { }
    /// <summary>
    /// Construct.
    /// </summary>
    public DnsTraceDataLevel(DnsTraceData dnsTraceData) : base()
    {
      _dnsTraceData = dnsTraceData;
    }
    /// <summary>
    /// Construct by copying.
    /// </summary>
    /// <param name="copyFrom">Copy from this object.</param>
    public DnsTraceDataLevel(DnsTraceDataLevel copyFrom) : base(copyFrom)
    {
      foreach (DnsTraceDataLevelGroup group in copyFrom._listGroups)
      {
        _listGroups.Add(new DnsTraceDataLevelGroup(group));
      }
      if (copyFrom._cnameDnsTrace != null) _cnameDnsTrace = new DnsTraceData(copyFrom._cnameDnsTrace);
      _index = copyFrom._index;
      _isCached = copyFrom._isCached;
      _queryType = copyFrom._queryType;
    }


    /// <summary>
    /// Get the version specific parameters.
    /// </summary>
    /// <param name="version">Get the parameters for the specified version.</param>
    /// <param name="parameters">The current parameter list to update or null to create a new list.</param>
    /// <returns>The updated parameters.</returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Returns true at once when the item already holds a usable address; otherwise it tries to
    /// resolve the nameserver name held in Info.
    /// </summary>
    private static bool ValidateNameServerItem(DnsTraceDataLevelGroupItem item, bool allowIPv6)
    {
      //
      // validate ethe nameserver address and update it
      //

      IPAddress address = item.Address;
      if (DnsTraceData.IsValidAddress(address, allowIPv6)) return true;

      double? nameServerTimingMSec;
      AvailableDnsTraceErrorCode nameServerErrorCode;
      bool validate = DnsTraceData.ValidateNameServerAddress(item.Info, allowIPv6, out address, out nameServerTimingMSec, out nameServerErrorCode);
      if (validate) item.Address = address;

      // The inner resolve time and error are stored whenever a lookup was timed, even if it
      // failed.
      if (nameServerTimingMSec.HasValue)
      {
        item.InnerResolveErrorCode = nameServerErrorCode;
        item.InnerResolveTimeMSec = (ushort)BaseWaterfallMetric.GetTimingMSec(nameServerTimingMSec.Value);
      }
      return validate;
    }

    /// <summary>
    /// Get a string interpreation of this object.
    /// </summary>
    /// <returns>A string interpreation of this object.</returns>
    public override string ToString()
    {
      return ToStringTabbed(0);
    }
    /// <summary>
    /// Clone this object.
    /// </summary>
    /// <returns>A cloned copy of this object.</returns>
    public object Clone()
    {
      return new DnsTraceDataLevel(this);
    }

    /// <summary>
    /// Write to BinaryWriter.
    /// </summary>
    /// <param name="writer">Write to this BinaryWriter.</param>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      BinaryFileUtility.WriteCollection1(writer, _listGroups);

      byte version = Version;
      // Each nested test adds one field for the next version; the order here must match Read, JSON
      // Write and JSON Read exactly.
      if (1 < version)
      {
        BinaryFileUtility.WriteObject(writer, _cnameDnsTrace);
        if (2 < version)
        {
          writer.Write(_index);
          if (3 < version)
          {
            writer.Write((ushort)_queryType);
            if (5 < version)
            {
              writer.Write(_isCached);
            }
          }
        }
      }

      BinaryFileUtility.WriteEndOfRecord(writer);
    }
    /// <summary>
    /// Read from BinaryReader.
    /// </summary>
    /// <param name="reader">Read from this BinaryReader.</param>
    public override void Read(BinaryReader reader)
    {
      // Fields missing from older versions are reset to their defaults, so values from an earlier
      // read never survive into this one.
      base.Read(reader);

      BinaryFileUtility.ReadCollection1(reader, _listGroups);
      _cnameDnsTrace = null;
      _index = 0; // default
      _isCached = false;
      _queryType = AvailableDnsQueryType.A; // default

      byte version = Version;
      if (1 < version)
      {
        bool hasCNameDnsTrace = reader.ReadBoolean();
        if (hasCNameDnsTrace)
        {
          // The nested trace is created with this level as its parent so its CNAME depth can be
          // counted; more than 64 nested CNAMEs throws instead of recursing without end.
          _cnameDnsTrace = new DnsTraceData(this);
          if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) throw new StackOverflowException("Too many CNAMEs");
          _cnameDnsTrace.Read(reader);
        }
        if (2 < version)
        {
          _index = reader.ReadByte();
          if (3 < version)
          {
            _queryType = (AvailableDnsQueryType)reader.ReadUInt16();
            if (5 < version)
            {
              _isCached = reader.ReadBoolean();
            }
          }
        }
      }

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Writes this object to a JSON writer.
    /// </summary>
    /// <param name="writer">Writes to this JSON writer.</param>
    public void Write(out JsonObject writer)
    {
      List<JsonObject> jsonObjects = new List<JsonObject>(JsonSize);

      jsonObjects.Add(new JsonObject(Version));
      jsonObjects.Add(JsonObject.ConvertListToJsonObject(_listGroups));

      byte version = Version;
      if (1 < version)
      {
        jsonObjects.Add(JsonObject.ConvertObjectToJsonObject(_cnameDnsTrace));
        if (2 < version)
        {
          jsonObjects.Add(new JsonObject(_index));
          if (3 < version)
          {
            jsonObjects.Add(new JsonObject((int)_queryType));
            if (5 < version)
            {
              jsonObjects.Add(new JsonObject(_isCached ? 1 : 0));
            }
          }
        }
      }

      writer = new JsonObject(jsonObjects);
    }
    /// <summary>
    /// Reads this object from a JSON reader.
    /// </summary>
    /// <param name="reader">Reads from this JSON reader.</param>
    public void Read(JsonObject reader)
    {
      // The array needs at least two entries to hold the version; only after the version is read
      // can the full size for that version be checked.
      reader.ValidateArray(2);
      IList<JsonObject> list = reader.ArrayObject;
      int index = 0;
      Version = (byte)list[index++].IntegerObject;
      reader.ValidateArray(JsonSize);

      JsonObject.ConvertJsonObjectToList(list[index++], ref _listGroups);
      // Input with more than MaxGroups groups is cut to MaxGroups, the same cap the property
      // setter and Add apply.
      if (MaxGroups < _listGroups.Count) _listGroups.RemoveRange(MaxGroups, _listGroups.Count - MaxGroups);
      _cnameDnsTrace = null;
      _index = 0; // default
      _queryType = AvailableDnsQueryType.A; // default

      byte version = Version;
      if (1 < version)
      {
        JsonObject subObject = list[index++];
        if (!subObject.IsNullOrUnknown)
        {
          _cnameDnsTrace = new DnsTraceData(this);
          if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) throw new StackOverflowException("Too many CNAMEs");
          _cnameDnsTrace.Read(subObject);
        }
        if (2 < version)
        {
          _index = (byte)list[index++].IntegerObject;
          if (3 < version)
          {
            _queryType = (AvailableDnsQueryType)list[index++].IntegerObject;
            if (5 < version)
            {
              // A cached flag counts only when the stored value is exactly 1; any other number
              // reads as false.
              _isCached = 1 == list[index++].IntegerObject;
            }
          }
        }
      }
    }

    private const string JsonSubKeyIsCached = "Cached";
    private const string JsonKeyIsCachedAbbr = "CA";
    private const string JsonSubKeyQueryType = "QueryType";
    private const string JsonKeyQueryTypeAbbr = "QT";
    private const string JsonSubKeyIndex = "Level";
    private const string JsonKeyIndexAbbr = "L";
    private const string JsonSubKeyGroups = "Groups";
    private const string JsonKeyGroupsAbbr = "GS";
    private const string JsonSubKeyGroup = "Group";
    private const string JsonSubKeyCNameDnsTrace = "CNameDnsTrace";
    private const string JsonKeyCNameDnsTraceAbbr = "CNDT";

    private const byte ByteKeyIsCached = 1;  // v6+
    private const byte ByteKeyQueryType = 2;
    private const byte ByteKeyIndex = 3;  // v3+
    private const byte ByteKeyGroups = 4;
    private const byte ByteKeyCNameDnsTrace = 5;  // v2+

    /// <summary>
    /// Writes this object to a JSON dictionary.
    /// </summary>
    /// <param name="writer">Writes to this JSON dictionary.</param>
    public void WriteDictionary(IDictionary<string, JsonObject> writer)
    {
      // In this named-key form, empty groups and a null CNAME trace are left out instead of
      // written as empty values.
      base.Write(writer);

      int countGroups = CountGroups;
      if (0 < countGroups)
      {
        IList<JsonObject> listGroupsForWriting = JsonObject.GetJsonArrayForWriting(writer, JsonSubKeyGroups);
        for (int ig = 0; ig < countGroups; ig++)
        {
          Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
          _listGroups[ig].WriteDictionary(dictionary);
          listGroupsForWriting.Add(new JsonObject(dictionary));
        }
      }

      byte version = Version;
      if (1 < version)
      {
        if (_cnameDnsTrace != null)
        {
          var dictionary = JsonObject.GetJsonDictionaryForWriting(writer, JsonSubKeyCNameDnsTrace);
          _cnameDnsTrace.WriteDictionary(dictionary);
        }

        if (2 < version)
        {
          writer[JsonSubKeyIndex] = new JsonObject(_index);
          if (3 < version)
          {
            writer[JsonSubKeyQueryType] = new JsonObject((int)_queryType);
            if (5 < version)
            {
              // The cached key is written only when true; a missing key reads back as false.
              if (_isCached) writer[JsonSubKeyIsCached] = new JsonObject(1);
            }
          }
        }
      }
    }
    /// <summary>
    /// Reads this object from a JSON dictionary.
    /// </summary>
    /// <param name="reader">Read from this JSON dictionary.</param>
    public void ReadDictionary(IDictionary<string, JsonObject> reader)
    {
      // Clear runs before the null check, so a null reader leaves an empty level with defaults.
      Clear();
      if (reader == null) return;

      base.Read(reader);

      JsonObject jsonObject;
      if (reader.TryGetValue(JsonSubKeyGroups, out jsonObject))
      {
        if (jsonObject.IsArray)
        {
          IList<JsonObject> listGroups = jsonObject.ArrayObject;
          int countGroups = Math.Min(MaxGroups, listGroups.Count);
          for (int ig = 0; ig < countGroups; ig++)
          {
            DnsTraceDataLevelGroup group = new DnsTraceDataLevelGroup();
            group.ReadDictionary(listGroups[ig].DictionaryObject);
            _listGroups.Add(group);
          }
        }
      }

      byte version = Version;
      if (1 < version)
      {
        if (reader.TryGetValue(JsonSubKeyCNameDnsTrace, out jsonObject))
        {
          if (jsonObject.IsDictionary)
          {
            _cnameDnsTrace = new DnsTraceData(this);
            if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) throw new StackOverflowException("Too many CNAMEs");
            _cnameDnsTrace.ReadDictionary(jsonObject.DictionaryObject);
          }
        }
        if (2 < version)
        {
          // Out-of-range values are checked against the byte range, with 0 as the fallback.
          if (reader.TryGetValue(JsonSubKeyIndex, out jsonObject)) _index = MathUtility.ValidateByte(jsonObject.IntegerObject, 0xFF, 0);

          if (3 < version)
          {
            if (reader.TryGetValue(JsonSubKeyQueryType, out jsonObject)) _queryType = (AvailableDnsQueryType)MathUtility.ValidateUShort(jsonObject.IntegerObject, 0xFFFF, 0);
            
            if (5 < version)
            {
              if (reader.TryGetValue(JsonSubKeyIsCached, out jsonObject)) _isCached = 1 == jsonObject.IntegerObject;
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes this object to a JSON dictionary.
    /// </summary>
    /// <param name="writer">Writes to this JSON dictionary.</param>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      base.Write(writer);

      JsonSerializationBuilder jsonSerializer = new JsonSerializationBuilder(writer);
      // Each entry is added only when it differs from the default given, so zero index, query type
      // zero and not-cached are left out.
      jsonSerializer.AddEntry(JsonKeyGroupsAbbr, _listGroups)
        .AddEntry(JsonKeyCNameDnsTraceAbbr, _cnameDnsTrace)
        .AddEntry(JsonKeyIndexAbbr, _index, (byte)0)
        .AddEntry(JsonKeyQueryTypeAbbr, (long)_queryType, 0L)
        .AddEntry(JsonKeyIsCachedAbbr, _isCached ? 1 : 0, 0)
        ;
    }
    /// <summary>
    /// Reads this object from a JSON dictionary.
    /// </summary>
    /// <param name="reader">Read from this JSON dictionary.</param>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      if (reader == null)
      {
        Clear();
      }
      else
      {
        base.Read(reader);

        JsonDeserializer jsonDeserializer = new JsonDeserializer(reader);
        List<DnsTraceDataLevelGroup> level;
        jsonDeserializer.GetListWithObjects(JsonKeyGroupsAbbr, out level, null, MaxGroups);
        if (level != null) _listGroups = level; else _listGroups.Clear();

        JsonObject jsonObject;
        if (reader.TryGetValue(JsonKeyCNameDnsTraceAbbr, out jsonObject))
        {
          // This instance is used only for the depth check; the deserialized object then replaces
          // it.
          _cnameDnsTrace = new DnsTraceData(this);
          if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) throw new StackOverflowException("Too many CNAMEs");
          _cnameDnsTrace = jsonDeserializer.DeserializeObject<DnsTraceData>(jsonObject);
        }

        _index = jsonDeserializer.GetByte(JsonKeyIndexAbbr);
        _queryType = (AvailableDnsQueryType)jsonDeserializer.GetUShort(JsonKeyQueryTypeAbbr);
        _isCached = jsonDeserializer.GetBool(JsonKeyIsCachedAbbr);
      }
    }

    /// <summary>
    /// Writes this object to an XML node.
    /// </summary>
    /// <param name="parent">Write to this XML node.</param>
    /// <param name="document">Write to this document.</param>
    public override void Write(XmlNode parent, XmlDocument document)
    {
      base.Write(parent, document);

      int countGroups = CountGroups;
      if (0 < countGroups)
      {
        XmlNode nodeGroups = parent.GetXmlNodeForWriting(document, JsonSubKeyGroups);
        for (int ig = 0; ig < countGroups; ig++)
        {
          XmlNode nodeGroup = nodeGroups.GetXmlNodeForWriting(document, JsonSubKeyGroup, false);
          _listGroups[ig].Write(nodeGroup, document);
        }
      }

      byte version = Version;
      if (1 < version)
      {
        if (_cnameDnsTrace != null)
        {
          var nodeDnsTrace = parent.GetXmlNodeForWriting(document, JsonSubKeyCNameDnsTrace);
          _cnameDnsTrace.Write(nodeDnsTrace, document);
        }

        if (2 < version)
        {
          // The index and cached flag go into attributes with a lowercase first letter, while
          // groups, the CNAME trace and the query type are child nodes.
          parent.GetXmlAttributeForWritingValue(document, JsonSubKeyIndex.LowercaseFirstCharacter(), _index);
          if (3 < version)
          {
            parent.GetXmlNodeForWritingValue(document, JsonSubKeyQueryType, (ushort)_queryType);
            if (5 < version)
            {
              if (_isCached) parent.GetXmlAttributeForWritingValue(document, JsonSubKeyIsCached.LowercaseFirstCharacter(), 1);
            }
          }
        }
      }
    }
    /// <summary>
    /// Reads from an XML node.
    /// </summary>
    /// <param name="parent">Read from this XML node.</param>
    public override void Read(XmlNode parent)
    {
      // Clear runs first so fields missing from the XML keep their defaults.
      Clear();

      base.Read(parent);

      XmlNode node = parent.GetXmlNodeForReading(JsonSubKeyGroups);
      if (node != null)
      {
        XmlNodeList nodeGroups = node.SelectNodes(JsonSubKeyGroup);
        int countGroups = Math.Min(MaxGroups, nodeGroups.Count);
        for (int ig = 0; ig < countGroups; ig++)
        {
          DnsTraceDataLevelGroup group = new DnsTraceDataLevelGroup();
          group.Read(nodeGroups[ig]);
          _listGroups.Add(group);
        }
      }

      byte version = Version;
      if (1 < version)
      {
        node = parent.GetXmlNodeForReading(JsonSubKeyCNameDnsTrace);
        if (node != null)
        {
          _cnameDnsTrace = new DnsTraceData(this);
          if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) throw new StackOverflowException("Too many CNAMEs");
          _cnameDnsTrace.Read(node);
        }

        if (2 < version)
        {
          node = parent.GetXmlAttributeForReading(JsonSubKeyIndex.LowercaseFirstCharacter());
          if (node != null) _index = node.GetXmlNodeByte(false);

          if (3 < version)
          {
            node = parent.GetXmlNodeForReading(JsonSubKeyQueryType);
            if (node != null) _queryType = (AvailableDnsQueryType)node.GetXmlNodeUShort();
            
            if (5 < version)
            {
              node = parent.GetXmlAttributeForReading(JsonSubKeyIsCached.LowercaseFirstCharacter());
              if (node != null) _isCached = 1 == node.GetXmlNodeByte(false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes the HTML header for a monitor record.
    /// </summary>
    /// <param name="format">Monitor format.</param>
    /// <returns>HTML monitor header.</returns>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      HtmlWriter writer = new HtmlWriter();
      writer.Table().Tr()
                      .Th(JsonSubKeyGroup, "left")
                      .Th().Nobr("Group-Data").ThEnd()
                      .Th("Cached?")
                      .Th().Nobr("CName-DNS-Trace").ThEnd()
            .TrEnd();
      return writer.ToString();
    }
    /// <summary>
    /// Writes an HTML row for a monitor record.
    /// </summary>
    /// <param name="format">Monitor format.</param>
    /// <returns>HTML monitor row for the record.</returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter writer = new HtmlWriter();
      int countGroups = CountGroups;
      for (int ig = 0; ig < countGroups; ig++)
      {
        writer.Tr()
                .Td(ig + 1)
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGroups[ig]))
                .Td(_isCached)
                .Td(_cnameDnsTrace != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _cnameDnsTrace) : "&nbsp;")
              .TrEnd();
      }
      return writer.ToString();
    }

    /// <summary>
    /// Is equalt to another DnsTraceDataLevel object.
    /// </summary>
    /// <param name="other">Compare to this object.</param>
    /// <returns>True if both objects contain the same info, false otherwise.</returns>
    public bool Equals(DnsTraceDataLevel other)
    {
      bool assigned = base.Equals(other)
        && _index.Equals(other._index)
        && _isCached.Equals(other._isCached)
        && _queryType.Equals(other._queryType)
        && CountGroups.Equals(other.CountGroups)
        && ObjectUtility.Equals(_cnameDnsTrace, other._cnameDnsTrace)
        ;

      int countGroups = CountGroups;
      if (assigned && 0 < countGroups)
      {
        for (int ig = 0; ig < countGroups; ig++)
        {
          if (!_listGroups[ig].Equals(other._listGroups[ig])) { assigned = false; break; }
        }
      }
      return assigned;
    }

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// Repeated values set the odds: one group is drawn more often than two or three.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountGroups = new RandomizeParameter(RandomizeCountGroupsKey, 1, 1, 1, 1, 2, 2, 3);
    private static readonly RandomizeParameter RandomizeHasCNameDnsTrace = new RandomizeParameter(RandomizeHasCNameDnsTraceKey, 0, 0, 0, 0, 0, 0, 0, 1);
    private static readonly RandomizeParameter RandomizeIndex = new RandomizeParameter(RandomizeIndexKey, 1, 5);
    private static readonly RandomizeParameter RandomizeIsCached = new RandomizeParameter(RandomizeIsCachedKey, 0, 0, 0, 0, 1);
    private static readonly RandomizeParameter RandomizeQueryType = new RandomizeParameter(RandomizeQueryTypeKey, 1, 255, 5, 15, 2, 6);

    /// <summary>
    /// Randomize this object.
    /// </summary>
    /// <param name="parameters">The randomize parameters.</param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      RandomizeUtility.RandomizeCollection(_listGroups, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGroups));
      _cnameDnsTrace = null;
      _index = 0; // default
      _isCached = false;
      _queryType = AvailableDnsQueryType.A; // default

      byte version = Version;
      if (1 < version)
      {
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCNameDnsTrace))
        {
          _cnameDnsTrace = new DnsTraceData(this);
          // Below 64 levels the nested trace is filled with random data; at the limit it is
          // dropped so the recursion ends.
          if (_cnameDnsTrace.FirstDnsTrace.CountCNames < 64) _cnameDnsTrace.Randomize(parameters); else _cnameDnsTrace = null;
        }

        if (2 < version)
        {
          _index = RandomizeUtility.RandomByte(parameters, RandomizeIndex);

          if (3 < version)
          {
            _queryType = (AvailableDnsQueryType)RandomizeUtility.RandomUShort(parameters, RandomizeQueryType);
            
            if (5 < version)
            {
              _isCached = RandomizeUtility.RandomBoolean(parameters, RandomizeIsCached);
            }
          }
        }
      }
    }

    /// <summary>
    /// Perform custom validsation on this query data.
    /// </summary>
    public override void ValidateVersion()
    {
      base.ValidateVersion();
      BinaryFileUtility.ValidateListVersion(_listGroups);
      if (_cnameDnsTrace != null) _cnameDnsTrace.ValidateVersion();
    }

    /// <summary>
    /// Get a string interpreation of this object.
    /// </summary>
    /// <param name="countTabs">The group plus items are tabbed by this amount.</param>
    /// <returns>A string interpreation of this object.</returns>
    public string ToStringTabbed(int countTabs)
    {
      StringBuilder builder = new StringBuilder();
      // Each tab is two spaces; nested groups and CNAME traces use one more tab.
      string tabString = 0 < countTabs ? new string(' ', 2 * countTabs) : string.Empty;

      int countGroups = CountGroups;
      builder.AppendFormat(CultureInfo.InvariantCulture, "{0}<< QTYPE={1}{2} >>\r\n", tabString, _queryType, _isCached ? " (CACHED)" : string.Empty);
      for (int ig = 0; ig < countGroups; ig++)
      {
        if (0 < ig) builder.Append("\r\n");
        builder.AppendFormat(CultureInfo.InvariantCulture, "{0}<< GROUP #{1} >>\r\n{2}", tabString, ig + 1, _listGroups[ig].ToStringTabbed(countTabs + 1));
      }

      if (_cnameDnsTrace != null)
      {
        builder.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}<< CNAME-DNS-TRACE >>\r\n", tabString);
        builder.Append(_cnameDnsTrace.ToStringTabbed(countTabs + 1));
      }

      return builder.ToString();
    }

    /// <summary>
    /// Get a list of all of the (NS and A) items for the next level.
    /// </summary>
    /// <param name="onlyPickOne">True to pick just one of the items or false to pick all.</param>
    /// <param name="allowIPv6">True to all IPv4 and IPv6 addresses, false to allow only IPv4.</param>
    /// <returns>The next list of items.</returns>
    public List<DnsTraceDataLevelGroupItem> GetNextLevelItems(bool onlyPickOne, bool allowIPv6)
    {
      return GetNextLevelItems(onlyPickOne, AvailableDnsTraceType.A, true, allowIPv6);
    }
    /// <summary>
    /// Get a list of all of the items for the next level.
    /// </summary>
    /// <param name="onlyPickOne">True to pick just one of the items or false to pick all.</param>
    /// <param name="dnsType">The type of DNS items for this list.</param>
    /// <param name="allowNsLookups">True to allow nameserver lookups when A or AAAA attributes are missing or false to disalow the lookups.</param>
    /// <param name="allowIPv6">True to all IPv4 and IPv6 addresses, false to allow only IPv4.</param>
    /// <returns>The next list of items.</returns>
    public List<DnsTraceDataLevelGroupItem> GetNextLevelItems(bool onlyPickOne, AvailableDnsTraceType dnsType, bool allowNsLookups, bool allowIPv6)
    {
      List<DnsTraceDataLevelGroupItem> listItems = new List<DnsTraceDataLevelGroupItem>();

      //
      // make sure items aren't duplticated
      //

      Dictionary<string, bool> dictItems = new Dictionary<string, bool>();

      //
      // traverse each group and compile a list of the 'A' items for the next level
      //

      List<DnsTraceDataLevelGroupItem> listGroupItems;
      DnsTraceDataLevelGroup dnsGroup;
      DnsTraceDataLevelGroupItem dnsGroupItem;

      int countGroups = CountGroups;

      int countItems = 0;
      int ig = 0;
      int ii = 0;
      if (0 < countGroups)
      {
        for (; ig < countGroups; ig++)
        {
          //
          // create query items from query data
          //

          dnsGroup = _listGroups[ig];
          // Items are rebuilt from the response data of each group before they are read, so the
          // list reflects the latest answers.
          dnsGroup.CreateItemsFromResponseData(allowIPv6);

          //
          // traverse each item and compile a list of 'A' records
          //

          listGroupItems = dnsGroup.ListItems;
          countItems = listGroupItems.Count;

          ii = 0;
          while (ii < countItems)
          {
            dnsGroupItem = listGroupItems[ii];

            //
            // skip key names for the next lookup
            //

            if (dnsGroupItem.DnsType == dnsType)
            {
              //
              // make sure this item hasn't already been added
              //

              bool dictInfoItem;
              // Duplicates are found by the Info text, so the same server returned by several
              // groups is added once.
              if (!dictItems.TryGetValue(dnsGroupItem.Info, out dictInfoItem))
              {
                dictItems.Add(dnsGroupItem.Info, true);

                bool validItem = true;
                if (dnsType == AvailableDnsTraceType.A)
                {
                  //
                  // NS: try and figure out the IP address for this nameserver
                  //

                  if (allowNsLookups) ValidateNameServerItem(dnsGroupItem, allowIPv6);

                  //
                  // A: make sure IP address doesn't end with 0 or 255
                  //

                  if (dnsGroupItem.Address != null && !DnsTraceData.IsValidAddress(dnsGroupItem.Address, allowIPv6)) validItem = false;
                }
                if (validItem) listItems.Add(dnsGroupItem);
              }
            }
            ii++;
          }
        }

        //
        // perhaps just pick only one of the items
        //

        if (onlyPickOne && 0 < listItems.Count)
        {
          // One item is drawn at random so the next lookup spreads over the servers; with one item
          // the draw is skipped.
          int itemIndex = 1 < listItems.Count ? RandomizeUtility.RandomInt(0, listItems.Count, false) : 0;
          dnsGroupItem = listItems[itemIndex];
          listItems.Clear();
          listItems.Add(dnsGroupItem);
        }

        //
        // sort the items so providers are grouped together
        //

        if (1 < listItems.Count) listItems.Sort();
      }

      return listItems;
    }

    /// <summary>
    /// Count the number of DNS items by type.
    /// </summary>
    /// <param name="type">The type of DNS items.</param>
    /// <returns>The count of items with this type.</returns>
    public int CountItemsByType(AvailableDnsTraceType type)
    {
      int total = 0;
      int countGroups = _listGroups.Count;
      DnsTraceDataLevelGroup group;
      for (int ig = 0; ig < countGroups; ig++)
      {
        group = _listGroups[ig];
        total += group.CountItemsByType(type);
      }
      return total;
    }

    /// <summary>
    /// Add a new group.
    /// </summary>
    /// <param name="group">The group to add.</param>
    /// <returns>True on success or false on failure.</returns>
    public bool Add(DnsTraceDataLevelGroup group)
    {
      bool added = true;
      // Returns false and drops the group once MaxGroups groups are held.
      if (MaxGroups > _listGroups.Count) _listGroups.Add(group); else added = false;
      return added;
    }

    /// <summary>
    /// Clear the contents.
    /// </summary>
    public void Clear()
    {
      _listGroups.Clear();
      _cnameDnsTrace = null;
      _index = 0; // default
      _isCached = false;
      _queryType = AvailableDnsQueryType.A; // default
    }

    /// <summary>
    /// Clear all of the lookup times for the groups and items.
    /// </summary>
    public void ClearLookupTimes()
    {
      int countGroups = CountGroups;
      for (int ig = 0; ig < countGroups; ig++)
      {
        _listGroups[ig].ClearLookupTimes();
      }
    }

    /// <summary>
    /// Create the query items from the query data for all group query data.
    /// </summary>
    /// <param name="allowIPv6">True to all IPv4 and IPv6 addresses, false to allow only IPv4.</param>
    public void CreateItemsFromResponseData(bool allowIPv6)
    {
      foreach (DnsTraceDataLevelGroup group in _listGroups)
      {
        group.CreateItemsFromResponseData(allowIPv6);
      }

      // The nested CNAME trace is rebuilt as well, so its items match its response data.
      if (_cnameDnsTrace != null) _cnameDnsTrace.CreateItemsFromResponseData(allowIPv6);
    }

    private DnsTraceData _dnsTraceData;

  }
}
