/*
 * Holds one host's timing breakdown (DNS, connect, optional SSL, send, wait, receive, in
 * milliseconds) under a host name, inside the zone data model. It converts that data to and from a
 * versioned binary record, JSON and XML, and also feeds it to report metrics, alert dimensions,
 * text macros and HTML monitor rows. The name can be kept as a 64-bit DJB2 hash instead of text.
 * When _storeNameByHash is set, the binary writer emits the hash and the reader leaves _name null,
 * so Equals and PrepareForCache depend on which form is present. Timings arrive from the readers,
 * from Randomize, by summing in Aggregate, or by adding a waterfall metric in FinalizeResult.
 * LoadTimeMSec is derived from the phases unless an override is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.BackEndDataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  /// <summary>
  /// One host entry. Its identity for Key, CompareTo and alert dimensions is the normalized host
  /// name; the timing fields are the payload that gets summed and reported.
  /// </summary>
  [CPDataContract(69)]
  [DataContract]
  public class SyntheticNodeHostCollectionData :
    BaseZoneData,
    IComparable<SyntheticNodeHostCollectionData>,
    IEquatable<SyntheticNodeHostCollectionData>
  {
    public override byte JsonVersion => 1;

    /// <summary>
    /// Binary record version. At 2 or above, a store-by-hash flag (and possibly the hash) comes
    /// before the name. Above 2, the send time is appended at the end of the record.
    /// </summary>
    public const byte CurrentVersionValueHostCollection = 3;
    private const string ThisClass = "SyntheticNodeHostCollectionData";
    /// <summary>
    /// Randomize keys are the class name plus a suffix, e.g.
    /// "SyntheticNodeHostCollectionData.Name", so they do not collide with keys of other data
    /// classes in the same parameter dictionary.
    /// </summary>
    public const string RandomizeVersionHostCollectionKey = ThisClass + ".Version";
    public const string RandomizeNameKey = ThisClass + ".Name";
    public const string RandomizeDnsTimeMSecKey = ThisClass + ".DnsTimeMSec";
    public const string RandomizeConnectTimeMSecKey = ThisClass + ".ConnectTimeMSec";
    public const string RandomizeIsSslKey = ThisClass + ".IsSsl";
    public const string RandomizeSendTimeMSecKey = ThisClass + ".SendTimeMSec";
    public const string RandomizeSslTimeMSecKey = ThisClass + ".SslTimeMSec";
    public const string RandomizeStoreNameByHashKey = ThisClass + ".StoreNameByHash";
    public const string RandomizeWaitTimeMSecKey = ThisClass + ".WaitTimeMSec";
    public const string RandomizeReceiveTimeMSecKey = ThisClass + ".ReceiveTimeMSec";
    /// <summary>
    /// Upper bound applied by GetHostCollectionName. Longer names are cut down to a tail of at most
    /// this many characters.
    /// </summary>
    public const int MaxHostCollectionNameLength = 64;

    /// <summary>
    /// Element and sub-key names shared by the JSON and XML forms. Receive time is written under
    /// the sub-key "Load", and "timingload" in HandleMacros likewise returns receive time.
    /// </summary>
    internal const string JsonKeyHostCollection = "HostCollection";
    private const string JsonSubKeyName = "Name";
    private const string JsonSubKeyDnsTimeMSec = "Dns";
    private const string JsonSubKeyConnectTimeMSec = "Connect";
    private const string JsonSubKeySslTimeMSec = "Ssl";
    private const string JsonSubKeySendTimeMSec = "Send";
    private const string JsonSubKeyWaitTimeMSec = "Wait";
    private const string JsonSubKeyReceiveTimeMSec = "Load";

    private byte _versionHostCollection = CurrentVersionValueHostCollection;

    /// <summary>
    /// Short keys given to the CPMember attributes below.
    /// </summary>
    private const string JsonKeyVersionHostCollectionAbbr = "V";
    private const string JsonKeyConnectTimeMSecAbbr = "CT";
    private const string JsonKeyDnsTimeMSecAbbr = "DT";
    private const string JsonKeyNameAbbr = "N";
    private const string JsonKeyReceiveTimeMSecAbbr = "RT";
    private const string JsonKeySendTimeMSecAbbr = "ST";
    private const string JsonKeySslTimeMSecAbbr = "SslT";
    private const string JsonKeyWaitTimeMSecAbbr = "WT";

    /// <summary>
    /// Numeric keys 0 to 7 match the CPMember order numbers used on the properties: version 0,
    /// connect 1, dns 2, name 3, receive 4, send 5, ssl 6, wait 7.
    /// </summary>
    private const byte ByteKeyVersionHostCollection = 0;
    private const byte ByteKeyConnectTimeMSec = 1;
    private const byte ByteKeyDnsTimeMSec = 2;
    private const byte ByteKeyName = 3;
    private const byte ByteKeyReceiveTimeMSec = 4;
    private const byte ByteKeySendTimeMSec = 5;
    private const byte ByteKeySslTimeMSec = 6;
    private const byte ByteKeyWaitTimeMSec = 7;

    /// <summary>
    /// Length cap declared for NameForSerialization through its CPMember attribute.
    /// </summary>
    private const byte NameMaxLength = 255;
    
    /// <summary>
    /// When true, the binary form carries _hostHashDJB2 instead of the name text, and setting Name
    /// recomputes the hash.
    /// </summary>
    private bool _storeNameByHash;
    private string _name;

    private int _dnsTimeMSec;
    private int _connectTimeMSec;
    /// <summary>
    /// Null means the host had no SSL phase, which is kept apart from an SSL time of 0. Output and
    /// metric code skip or report nothing for null.
    /// </summary>
    private int? _sslTimeMSec;
    private int _sendTimeMSec;
    private int _waitTimeMSec;
    private int _receiveTimeMSec;

    /// <summary>
    /// Null until UpdateNameHash runs or a hash-stored binary record is read. HostHashDJB2 reports
    /// 0 in that state.
    /// </summary>
    private ulong? _hostHashDJB2;

    /// <summary>
    /// Set only by ReadNoEndOfRecord and reset by Clear. Equals uses it to relax the name
    /// comparison for hash-stored records.
    /// </summary>
    private bool _isBinary;

    /// <summary>
    /// When non-null, LoadTimeMSec returns this instead of the sum of the phases.
    /// </summary>
    private int? _loadTimeMSecOverride;

    public SyntheticNodeHostCollectionData()
    {
    }

    public SyntheticNodeHostCollectionData(string name)
    {
      // Goes through the Name setter, so the value is normalized by GetHostCollectionName.
      Name = name;
    }

    /// <summary>
    /// Copies name, hash, flag, version and all six timings. _isBinary and _loadTimeMSecOverride
    /// are not copied, so a clone computes its load time from the phases and does not count as read
    /// from binary.
    /// </summary>
    public SyntheticNodeHostCollectionData(SyntheticNodeHostCollectionData copyFrom)
      : base(copyFrom)
    {
      _connectTimeMSec = copyFrom._connectTimeMSec;
      _dnsTimeMSec = copyFrom._dnsTimeMSec;
      _name = copyFrom._name;
      _storeNameByHash = copyFrom._storeNameByHash;
      _hostHashDJB2 = copyFrom._hostHashDJB2;
      _receiveTimeMSec = copyFrom._receiveTimeMSec;
      _sslTimeMSec = copyFrom._sslTimeMSec;
      _sendTimeMSec = copyFrom._sendTimeMSec;
      _versionHostCollection = copyFrom._versionHostCollection;
      _waitTimeMSec = copyFrom._waitTimeMSec;
    }

    #region Host Collections

    [CPMember(1, JsonKey = JsonKeyConnectTimeMSecAbbr)]
    [DataMember]
    public int ConnectTimeMSec
    {
      get { return _connectTimeMSec; }
      set { _connectTimeMSec = value; }
    }

    /// <summary>
    /// Each *Normalized property passes the raw millisecond value through the base
    /// GetNormalizedMSec; the raw fields themselves are never changed by this.
    /// </summary>
    public int ConnectTimeMSecNormalized => GetNormalizedMSec(_connectTimeMSec);

    [CPMember(2, JsonKey = JsonKeyDnsTimeMSecAbbr)]
    [DataMember]
    public int DnsTimeMSec
    {
      get { return _dnsTimeMSec; }
      set { _dnsTimeMSec = value; }
    }

    public int DnsTimeMSecNormalized => GetNormalizedMSec(_dnsTimeMSec);

    public ulong HostHashDJB2 => _hostHashDJB2 ?? 0;

    [DataMember]
    public int LoadTimeMSec
    {
      get
      {
        // With no override, the load time is the six phases combined by GetDenormalizedSumMSec,
        // with a missing SSL phase counted as 0.
        return _loadTimeMSecOverride ??
               GetDenormalizedSumMSec(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec,
                 _receiveTimeMSec);
      }
      // The setter discards its value, so a load time arriving through DataContract
      // deserialization is ignored and the getter recomputes it.
      set { }
    }

    public int LoadTimeMSecNormalized => GetNormalizedMSec(LoadTimeMSec);

    public int? LoadTimeMSecOverride
    {
      get { return _loadTimeMSecOverride; }
      set { _loadTimeMSecOverride = value; }
    }

    [DataMember]
    public string Name
    {
      get { return _name; }
      set
      {
        // Ordinal comparison of the incoming raw value with the stored normalized one. An
        // unchanged value skips both normalization and re-hashing; a long name is normalized again
        // each time it is assigned, because the stored form differs from it.
        if (!String.Equals(_name, value))
        {
          _name = GetHostCollectionName(value);
          // Forced recompute, because the old hash belongs to the previous name and would
          // otherwise be kept, since UpdateNameHash skips names that already have a hash.
          if (_storeNameByHash) UpdateNameHash(true);
        }
      }
    }

    /// <summary>
    /// Serializer-facing alias that reads and writes _name directly, without normalization or
    /// hashing.
    /// </summary>
    [CPMember(3, JsonKey = JsonKeyNameAbbr, Max = NameMaxLength)]
    public string NameForSerialization { get { return _name; } set { _name = value; } }

    [CPMember(4, JsonKey = JsonKeyReceiveTimeMSecAbbr)]
    [DataMember]
    public int ReceiveTimeMSec
    {
      get { return _receiveTimeMSec; }
      set { _receiveTimeMSec = value; }
    }

    public int ReceiveTimeMSecNormalized => GetNormalizedMSec(_receiveTimeMSec);

    [CPMember(5, JsonKey = JsonKeySendTimeMSecAbbr)]
    [DataMember]
    public int SendTimeMSec
    {
      get { return _sendTimeMSec; }
      set { _sendTimeMSec = value; }
    }

    public int SendTimeMSecNormalized => GetNormalizedMSec(_sendTimeMSec);

    /// <summary>
    /// Setting the flag does not compute a hash. The hash is filled in later by the Name setter,
    /// Randomize, AdjustName or UpdateNameHash.
    /// </summary>
    public bool StoreNameByHash { get { return _storeNameByHash; } set { _storeNameByHash = value; } }

    [CPMember(6, JsonKey = JsonKeySslTimeMSecAbbr)]
    [DataMember]
    public int? SslTimeMSec
    {
      get { return _sslTimeMSec; }
      set { _sslTimeMSec = value; }
    }

    public int SslTimeMSecNormalized => GetNormalizedMSec(_sslTimeMSec ?? 0);

    [CPMember(0, JsonKey = JsonKeyVersionHostCollectionAbbr, CurrentVersion = CurrentVersionValueHostCollection)]
    [IgnoreDataMember]
    public byte VersionHostCollection
    {
      get { return _versionHostCollection; }
      // Incoming values pass through ValidateVersionForReading against the current version of 3.
      // The unit-test variant below stores the raw byte with no check.
      set { _versionHostCollection = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueHostCollection); }
    }

    // used for unit tests only
    public byte VersionHostCollectionForUnitTest
    {
      get { return _versionHostCollection; }
      set { _versionHostCollection = value; }
    }

    /// <summary>
    /// Wait plus receive only, combined the same way LoadTimeMSec combines all phases.
    /// </summary>
    public int WaitReceiveTimeMSec => GetDenormalizedSumMSec(_waitTimeMSec, _receiveTimeMSec);

    public int WaitReceiveTimeMSecNormalized => GetNormalizedMSec(WaitReceiveTimeMSec);

    [CPMember(7, JsonKey = JsonKeyWaitTimeMSecAbbr)]
    [DataMember]
    public int WaitTimeMSec
    {
      get { return _waitTimeMSec; }
      set { _waitTimeMSec = value; }
    }

    public int WaitTimeMSecNormalized => GetNormalizedMSec(_waitTimeMSec);
    #endregion

    #region Overridden Members

    /// <summary>
    /// The key is the name, with null reported as an empty string, so entries with no name share
    /// one key.
    /// </summary>
    public override object Key => KeyString;

    public string KeyString => _name ?? String.Empty;

    public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
      get
      {
        // Name is listed first, ahead of the dimensions the base class registers.
        List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>();
        result.Add(AvailableLightCustomReportNonDateKey.Name);
        result.AddRange(base.RegisteredDimensions);
        return result;
      }
    }

    public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
      get
      {
        // These eight metrics are exactly the cases GetMetricValue and AggregateMeasurement handle
        // here; any other metric goes to the base class.
        List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>();
        result.Add(AvailablePartitionTestReportMetricType.ConnectTimeMSec);
        result.Add(AvailablePartitionTestReportMetricType.DnsTimeMSec);
        result.Add(AvailablePartitionTestReportMetricType.ReceiveMSec);
        result.Add(AvailablePartitionTestReportMetricType.SendMSec);
        result.Add(AvailablePartitionTestReportMetricType.SslTimeMSec);
        result.Add(AvailablePartitionTestReportMetricType.LoadTimeMSec);
        result.Add(AvailablePartitionTestReportMetricType.WaitTimeMSec);
        result.Add(AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec);
        result.AddRange(base.RegisteredMetrics);
        return result;
      }
    }

    // GetVersionParameters(version, parameters)
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      // The zone parameters are always taken at zone version 5, whatever version is requested.
      // Only the host-collection version key then follows the version argument.
      IDictionary<string, RandomizeParameter> result = BaseZoneData.GetVersionParameters(5, parameters);
      result = RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueHostCollection,
        RandomizeVersionHostCollectionKey);

      return result;
    }

    public static string GetHostCollectionName(Uri uri)
    {
      // Uri.Authority is the host plus the port when the port is not the scheme default, e.g.
      // "example.com:8443", so the port becomes part of the name.
      return GetHostCollectionName(uri.Authority);
    }

    /// <summary>
    /// Null or empty input gives an empty string and skips ValidateHostName.
    /// </summary>
    public static string GetHostCollectionName(string name)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(name))
      {
        if (name.Length <= MaxHostCollectionNameLength)
        {
          result = name;
        }
        else
        {
          // Keeps the last 64 characters, then drops everything before the first dot unless that
          // dot is the final character. For example, an 80-character name keeps characters 16 to
          // 79; if the first dot in that tail is at index 5, the result is the 59-character rest,
          // starting with the dot.
          name = name.Substring(name.Length - MaxHostCollectionNameLength);
          int num = name.IndexOf('.');
          if (0 <= num && num < name.Length - 1)
            result = name.Substring(num);
          else
            result = name;
        }

        // Every non-empty result, short or truncated, goes through the shared host-name
        // validation.
        result = BaseSyntheticNodeRawData.ValidateHostName(result);
      }

      return result;
    }

    public override int CompareTo(object other)
    {
      SyntheticNodeHostCollectionData otherHostCollectionData = other as SyntheticNodeHostCollectionData;
      // A null or foreign-typed argument sorts as -1, which places this instance first.
      return otherHostCollectionData != null ? CompareTo(otherHostCollectionData) : -1;
    }

    public int CompareTo(SyntheticNodeHostCollectionData other)
    {
      // Case-insensitive, culture-aware comparison of names; a null name sorts before any string.
      // other must not be null.
      return String.Compare(_name, other._name, true);
    }

    public override string ToString()
    {
      StringBuilder result = new StringBuilder();
      // An empty name shows as "(OTHER)". DNS, connect and receive are appended only when
      // non-zero, SSL only when present, and send and wait always, e.g. "a.com - <base>, dns=…,
      // send=…, wait=…".
      result.AppendFormat(CultureInfo.InvariantCulture, "{0} - {1}",
        !string.IsNullOrEmpty(_name) ? _name : "(OTHER)", base.ToString());
      if (_dnsTimeMSec != 0)
      {
        result.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}",
          BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, true));
      }

      if (_connectTimeMSec != 0)
      {
        result.AppendFormat(CultureInfo.InvariantCulture, ", conn={0}",
          BaseWaterfallMetric.GetTimingString(_connectTimeMSec, true));
      }

      if (_sslTimeMSec != null)
      {
        result.AppendFormat(CultureInfo.InvariantCulture, ", ssl={0}",
          BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, true));
      }

      result.AppendFormat(CultureInfo.InvariantCulture, ", send={0}, wait={1}",
        BaseWaterfallMetric.GetTimingString(_sendTimeMSec, true), BaseWaterfallMetric.GetTimingString(_waitTimeMSec, true));

      if (_receiveTimeMSec != 0)
      {
        result.AppendFormat(CultureInfo.InvariantCulture, ", recv={0}",
          BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, true));
      }

      return result.ToString();
    }

    public override object Clone()
    {
      return new SyntheticNodeHostCollectionData(this);
    }

    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);
      // The version is passed by ref, so the branches below test the value left after validation.
      // The reader relies on the exact field order that follows.
      writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionHostCollection, CurrentVersionValueHostCollection));
      if (_versionHostCollection >= 2)
      {
        writer.Write(_storeNameByHash);
        // Writes 0 when the flag is set but no hash has been computed.
        if (_storeNameByHash) writer.Write(_hostHashDJB2 ?? 0);
      }

      // The name text is written only for old records or when the name is not hash-stored, so a
      // hash-stored record has no name on disk.
      if (_versionHostCollection < 2 || !_storeNameByHash)
        BinaryFileUtility.WriteVarString1(writer, _name);

      writer.Write(_dnsTimeMSec);
      writer.Write(_connectTimeMSec);
      // SSL goes through the nullable helper, so the no-SSL state survives the round trip.
      BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
      writer.Write(_waitTimeMSec);
      writer.Write(_receiveTimeMSec);
      if (_versionHostCollection > 2)
      {
        // Send time sits last and only from version 3 on; the reader applies the same test.
        writer.Write(_sendTimeMSec);
      }
    }

    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);
      // Marks the instance so Equals knows the name may be missing and compares hashes instead.
      _isBinary = true;

      _versionHostCollection = reader.ReadByte();
      // Fields that older records do not contain are reset first, so values from an earlier use of
      // this instance do not leak into the result.
      _sendTimeMSec = 0;
      _storeNameByHash = false;
      _hostHashDJB2 = null;

      _name = null;
      if (_versionHostCollection >= 2)
      {
        _storeNameByHash = reader.ReadBoolean();
        if (_storeNameByHash)
          _hostHashDJB2 = reader.ReadUInt64();
      }

      if (_versionHostCollection < 2 || !_storeNameByHash)
      {
        // A null read becomes an empty name. Otherwise the hash is filled in from the text, since
        // it was just reset, without raising the record version.
        BinaryFileUtility.ReadVarString1(reader, ref _name);
        if (_name == null)
          _name = "";
        else
          UpdateNameHash(false, false);
      }

      _dnsTimeMSec = reader.ReadInt32();
      _connectTimeMSec = reader.ReadInt32();
      // Timings are read in the same order WriteNoEndOfRecord writes them.
      BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
      _waitTimeMSec = reader.ReadInt32();
      _receiveTimeMSec = reader.ReadInt32();
      if (_versionHostCollection > 2)
      {
        _sendTimeMSec = reader.ReadInt32();
      }
    }

    public override void Write(out JsonObject writer)
    {
      Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
      // The new dictionary becomes the JSON object and is then filled by the dictionary overload.
      writer = new JsonObject(dictionary);
      Write(dictionary);
    }

    public override void Write(IDictionary<string, JsonObject> dictionary)
    {
      // The entry is keyed by the name, with null as an empty string; Read later turns that key
      // back into Name.
      IDictionary<string, JsonObject> requestDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, KeyString);
      base.Write(requestDictionary);
      JsonObject timingDictionaryObject;
      // Timings are added only when the base write created a timings dictionary. Otherwise no
      // timing is written at all.
      if (requestDictionary.TryGetValue(JsonKeyTimings, out timingDictionaryObject) &&
          timingDictionaryObject.IsDictionary)
      {
        IDictionary<string, JsonObject> timingDictionary = timingDictionaryObject.DictionaryObject;
        // DNS is always written, even when 0. The other phases are written only when non-zero, and
        // SSL only when present, so readers must treat missing keys as 0 or no SSL.
        timingDictionary[JsonSubKeyDnsTimeMSec] = new JsonObject(_dnsTimeMSec);
        if (_connectTimeMSec != 0)
          timingDictionary[JsonSubKeyConnectTimeMSec] = new JsonObject(_connectTimeMSec);

        if (_sslTimeMSec != null)
          timingDictionary[JsonSubKeySslTimeMSec] = new JsonObject(_sslTimeMSec.Value);

        if (_sendTimeMSec != 0)
          timingDictionary[JsonSubKeySendTimeMSec] = new JsonObject(_sendTimeMSec);

        if (_waitTimeMSec != 0)
          timingDictionary[JsonSubKeyWaitTimeMSec] = new JsonObject(_waitTimeMSec);

        if (_receiveTimeMSec != 0)
          timingDictionary[JsonSubKeyReceiveTimeMSec] = new JsonObject(_receiveTimeMSec);
      }
    }

    public override void Read(IDictionary<string, JsonObject> dictionary)
    {
      // The instance is reset before reading, so a missing entry or missing timings leave empty,
      // zeroed data.
      Clear();
      if (dictionary != null && 0 < dictionary.Count)
      {
        foreach (KeyValuePair<string, JsonObject> requestKeyValue in dictionary)
        {
          // Only the first entry is used. Its key goes through the Name setter and is normalized,
          // and the loop stops at the break.
          Name = requestKeyValue.Key;
          IDictionary<string, JsonObject> requestDictionary = requestKeyValue.Value.DictionaryObject;
          if (requestDictionary != null)
            ReadDictionary(requestDictionary);
          break;
        }
      }
    }

    public override void ReadDictionary(IDictionary<string, JsonObject> dictionary)
    {
      // Keys that are missing or not integers leave the current value alone; after Clear that is
      // 0, or null for SSL.
      base.ReadDictionary(dictionary);
      JsonObject jsonValue;
      IDictionary<string, JsonObject> timingDictionary =
        JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
      if (timingDictionary != null)
      {
        if (timingDictionary.TryGetValue(JsonSubKeyDnsTimeMSec, out jsonValue) && jsonValue.IsInteger)
          _dnsTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);

        if (timingDictionary.TryGetValue(JsonSubKeyConnectTimeMSec, out jsonValue) && jsonValue.IsInteger)
          _connectTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);

        if (timingDictionary.TryGetValue(JsonSubKeySslTimeMSec, out jsonValue) && jsonValue.IsInteger)
          _sslTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);

        if (timingDictionary.TryGetValue(JsonSubKeySendTimeMSec, out jsonValue) && jsonValue.IsInteger)
          _sendTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);

        if (timingDictionary.TryGetValue(JsonSubKeyWaitTimeMSec, out jsonValue) && jsonValue.IsInteger)
          _waitTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);

        if (timingDictionary.TryGetValue(JsonSubKeyReceiveTimeMSec, out jsonValue) && jsonValue.IsInteger)
          _receiveTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject);
      }
    }

    public override void Write(XmlNode parent, XmlDocument document)
    {
      XmlNode requestNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyHostCollection);
      // The name is written as an attribute whose name is "Name" with a lowercase first letter.
      XmlUtility.GetXmlAttributeForWritingValue(requestNode, document, JsonSubKeyName.LowercaseFirstCharacter(), _name);
      base.Write(requestNode, document);

      // The timings node is looked up after base.Write, so timings are written only when the base
      // created that node.
      XmlNode timingNode = XmlUtility.GetXmlNodeForReading(requestNode, JsonKeyTimings);
      if (timingNode != null)
      {
        XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyDnsTimeMSec, _dnsTimeMSec);
        if (_connectTimeMSec != 0)
          XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyConnectTimeMSec, _connectTimeMSec);

        if (_sslTimeMSec != null)
          XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeySslTimeMSec, _sslTimeMSec);

        if (_sendTimeMSec != 0)
          XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeySendTimeMSec, _sendTimeMSec);

        if (_waitTimeMSec != 0)
          XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyWaitTimeMSec, _waitTimeMSec);

        if (_receiveTimeMSec != 0)
          XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyReceiveTimeMSec, _receiveTimeMSec);
      }
    }

    public override void Read(XmlNode parent)
    {
      Clear();
      // Reset first, as in the JSON reader, then read the single host-collection element if there
      // is one.
      XmlNode hostCollectionsNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHostCollection);
      if (hostCollectionsNode != null)
        ReadNode(hostCollectionsNode);
    }

    public override void ReadNode(XmlNode parent)
    {
      base.ReadNode(parent);
      XmlNode nameNode = XmlUtility.GetXmlAttributeForReading(parent, JsonSubKeyName.LowercaseFirstCharacter());
      // A missing name attribute becomes an empty name through the normalizing setter.
      Name = nameNode != null ? nameNode.Value : String.Empty;

      XmlNode subNode;
      XmlNode timingNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
      if (timingNode != null)
      {
        subNode = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyDnsTimeMSec);
        if (subNode != null) _dnsTimeMSec = XmlUtility.GetXmlNodeInt(subNode);

        subNode = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyConnectTimeMSec);
        if (subNode != null) _connectTimeMSec = XmlUtility.GetXmlNodeInt(subNode);

        subNode = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeySslTimeMSec);
        // A present SSL node turns the no-SSL state into a value, even when that value is 0.
        if (subNode != null) _sslTimeMSec = XmlUtility.GetXmlNodeInt(subNode);

        subNode = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeySendTimeMSec);
        if (subNode != null) _sendTimeMSec = XmlUtility.GetXmlNodeInt(subNode);

        subNode = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyWaitTimeMSec);
        if (subNode != null) _waitTimeMSec = XmlUtility.GetXmlNodeInt(subNode);

        subNode = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyReceiveTimeMSec);
        if (subNode != null) _receiveTimeMSec = XmlUtility.GetXmlNodeInt(subNode);
      }
    }

    public bool Equals(SyntheticNodeHostCollectionData other)
    {
      // If either side came from binary, a hash-stored name may be null. In that case, when this
      // instance is hash-stored, names are skipped, and the flags and hashes are compared instead.
      bool binary = _isBinary || other._isBinary;
      return base.Equals(other) && _connectTimeMSec.Equals(other._connectTimeMSec) &&
             _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
             ((binary && _storeNameByHash) || string.Equals(_name, other._name)) &&
             _receiveTimeMSec.Equals(other._receiveTimeMSec) && ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec) &&
             _sendTimeMSec.Equals(other._sendTimeMSec) &&
             (!IsReadFromBinary || !other.IsReadFromBinary || _versionHostCollection.Equals(other._versionHostCollection)) &&
             _waitTimeMSec.Equals(other._waitTimeMSec) &&
             ((!binary || (_storeNameByHash.Equals(other._storeNameByHash) &&
                           (!_storeNameByHash || ObjectUtility.Equals(_hostHashDJB2, other._hostHashDJB2))
              )));
    }
    #endregion

    #region BaseRandomizable Members

    private static readonly RandomizeParameter RandomizeVersionHostCollection =
      new RandomizeParameter(RandomizeVersionHostCollectionKey, CurrentVersionValueHostCollection);

    private static readonly RandomizeParameter RandomizeName =
      new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Mixed,
        8, 24);

    private static readonly RandomizeParameter RandomizeDnsTimeMSec =
      new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);

    private static readonly RandomizeParameter RandomizeConnectTimeMSec =
      new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);

    private static readonly RandomizeParameter RandomizeIsSsl =
      new RandomizeParameter(RandomizeIsSslKey, 0, 0, 0, 0, 1);

    private static readonly RandomizeParameter RandomizeSendTimeMSec =
      new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 500);

    private static readonly RandomizeParameter RandomizeSslTimeMSec =
      new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 5000);

    private static readonly RandomizeParameter RandomizeStoreNameByHash =
      new BooleanRandomizeParameter(RandomizeStoreNameByHashKey);

    private static readonly RandomizeParameter RandomizeWaitTimeMSec =
      new RandomizeParameter(RandomizeWaitTimeMSecKey, 0, 5000);

    private static readonly RandomizeParameter RandomizeReceiveTimeMSec =
      new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0, 5000);

    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      base.Randomize(parameters);

      // The version is drawn first because the hash and send-time branches below depend on it.
      VersionHostCollection = RandomizeUtility.RandomByte(parameters, RandomizeVersionHostCollection);
      Name = RandomizeUtility.RandomString(parameters, RandomizeName);
      _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
      _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
      _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
      _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
      // SSL is assigned only when the coin flip picks it; otherwise this method leaves
      // _sslTimeMSec unchanged.
      if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl))
        _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);

      // Hash state is reset after Name was set, so the flag and hash chosen below are the only
      // ones that apply.
      _hostHashDJB2 = null;
      _storeNameByHash = false;
      if (_versionHostCollection >= 2)
      {
        _storeNameByHash = RandomizeUtility.RandomBoolean(parameters, RandomizeStoreNameByHash);
        if (_storeNameByHash)
          UpdateNameHash();

        if (_versionHostCollection > 2)
        {
          _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
        }
      }
    }

    #endregion

    #region BaseDataObject

    public override void Clear()
    {
      base.Clear();
      // The name becomes empty rather than null. The load override and the record version are not
      // touched here.
      _name = String.Empty;
      _isBinary = false;
      _storeNameByHash = false;
      _hostHashDJB2 = null;
      ClearTimings();
    }
    #endregion

    #region Data Aggregation - BaseZoneData

    public override void Aggregate(BaseZoneData data)
    {
      // Entries of other types are ignored entirely, including the base aggregation.
      SyntheticNodeHostCollectionData hostCollectionData = data as SyntheticNodeHostCollectionData;
      if (hostCollectionData != null)
      {
        base.Aggregate(data);
        _dnsTimeMSec += hostCollectionData._dnsTimeMSec;
        _connectTimeMSec += hostCollectionData._connectTimeMSec;
        // SSL stays null until an SSL value is added. For example, null plus 40 gives 40, and 10
        // plus null stays 10.
        if (hostCollectionData._sslTimeMSec != null)
          _sslTimeMSec = (_sslTimeMSec ?? 0) + hostCollectionData._sslTimeMSec.Value;

        _sendTimeMSec += hostCollectionData._sendTimeMSec;
        _waitTimeMSec += hostCollectionData._waitTimeMSec;
        _receiveTimeMSec += hostCollectionData._receiveTimeMSec;
      }
    }

    public void ClearTimings()
    {
      _dnsTimeMSec = 0;
      _connectTimeMSec = 0;
      // Null, not 0, so a cleared entry reports no SSL phase.
      _sslTimeMSec = null;
      _sendTimeMSec = 0;
      _waitTimeMSec = 0;
      _receiveTimeMSec = 0;
    }
    #endregion

    #region Feeder alert

    public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
      ReportAggregationHelperData helperData)
    {
      double? result = null;
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
          result = GetNormalizedMSec(_connectTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.DnsTimeMSec:
          result = GetNormalizedMSec(_dnsTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.ReceiveMSec:
          result = GetNormalizedMSec(_receiveTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.SendMSec:
          result = GetNormalizedMSec(_sendTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.SslTimeMSec:
          // Without an SSL phase the metric stays null, meaning no value, instead of 0.
          if (_sslTimeMSec != null)
            result = GetNormalizedMSec(_sslTimeMSec.Value);
          break;
        case AvailablePartitionTestReportMetricType.LoadTimeMSec:
          result = GetNormalizedMSec(LoadTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.WaitTimeMSec:
          result = GetNormalizedMSec(_waitTimeMSec);
          break;
        case AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec:
          result = GetNormalizedMSec(WaitReceiveTimeMSec);
          break;
        default:
          result = base.GetMetricValue(metricType, helperData);
          break;
      }

      return result;
    }

    public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
      ReportAggregationHelperData helperData)
    {
      bool result = true;
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
          measurement.Aggregate(GetNormalizedMSec(_connectTimeMSec));
          break;
        case AvailablePartitionTestReportMetricType.DnsTimeMSec:
          measurement.Aggregate(GetNormalizedMSec(_dnsTimeMSec));
          break;
        case AvailablePartitionTestReportMetricType.ReceiveMSec:
          measurement.Aggregate(GetNormalizedMSec(_receiveTimeMSec));
          break;
        case AvailablePartitionTestReportMetricType.SendMSec:
          measurement.Aggregate(GetNormalizedMSec(_sendTimeMSec));
          break;
        case AvailablePartitionTestReportMetricType.SslTimeMSec:
          if (_sslTimeMSec != null)
            measurement.Aggregate(GetNormalizedMSec(_sslTimeMSec.Value));
          else
            result = false;

          break;
        case AvailablePartitionTestReportMetricType.LoadTimeMSec:
          measurement.Aggregate(GetNormalizedMSec(LoadTimeMSec));
          break;
        case AvailablePartitionTestReportMetricType.WaitTimeMSec:
          measurement.Aggregate(GetNormalizedMSec(_waitTimeMSec));
          break;
        case AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec:
          measurement.Aggregate(GetNormalizedMSec(WaitReceiveTimeMSec));
          break;
        default:
          result = base.AggregateMeasurement(measurement, metricType, helperData);
          break;
      }

      return result;
    }

    public override object GetDimensionKey(FeederAlertGroupItemFilter filter,
      FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
      object result = null;
      switch (filter.FilterType)
      {
        case AvailableLightCustomReportNonDateKey.Name:
          // An empty name falls back to the delegate, and then to an empty string, so the
          // dimension key is never null for this filter.
          if (!string.IsNullOrEmpty(_name))
            result = _name;
          else
            result = delGenerateObject(this, filter) ?? string.Empty;

          break;
        default:
          result = base.GetDimensionKey(filter, delGenerateObject);
          break;
      }

      return result;
    }
    #endregion

    #region Macros

    public override bool HandleMacros(string keyword, string[] parameters, out string result)
    {
      // Passes itself as the macro delegate, so nested lookups go back through this class's
      // keywords.
      return HandleMacros(keyword, parameters, out result, HandleMacros);
    }

    public override bool HandleMacros(string keyword, string[] parameters, out string result,
      StringUtility.MacroDelegate delMacro)
    {
      result = null;
      // Keywords match case-insensitively, e.g. "TimingDNS" and "timingdns" both hit the dns case.
      keyword = keyword.ToLowerInvariant();
      switch (keyword)
      {
        case "name": result = _name ?? String.Empty; break;
        case "timingconnect": result = _connectTimeMSec.ToString(); break;
        case "timingdns": result = _dnsTimeMSec.ToString(); break;
        case "timingload": result = _receiveTimeMSec.ToString(); break;
        case "timingsend": result = _sendTimeMSec.ToString(); break;
        // A missing SSL phase yields an empty string, which still counts as handled because the
        // result is not null.
        case "timingssl": result = _sslTimeMSec != null ? _sslTimeMSec.Value.ToString() : String.Empty; break;
        case "timingwait": result = _waitTimeMSec.ToString(); break;
        default:
          base.HandleMacros(keyword, parameters, out result, delMacro);
          break;
      }

      // Handled means a non-null result, including one produced by the base class in the default
      // case.
      return result != null;
    }
    #endregion

    #region Utility Members

    public override void ValidateVersion()
    {
      base.ValidateVersion();
      // Checks the host-collection version against 3 after the base checks its own version.
      BinaryFileUtility.ValidateVersion(this, nameof(VersionHostCollection), VersionHostCollection,
        CurrentVersionValueHostCollection);
    }

    // GetMonitorHeaderKey(format)
    protected override string GetMonitorHeaderKey(MonitorFormat format)
    {
      return JsonSubKeyName;
    }

    // GetMonitorHeaderAdditional(format)
    protected override string GetMonitorHeaderAdditional(MonitorFormat format)
    {
      HtmlWriter additional = new HtmlWriter();
      // Six header cells, in the same order as the cells GetMonitorContentAdditional emits.
      additional.Th("DNS<br/>Time").Th("Connect<br/>Time").Th("SSL<br/>Time").Th("Send<br/>Time").Th("Wait<br/>Time")
        .Th("Receive<br/>Time");
      return additional.ToString();
    }

    // GetMonitorContentKey(format)
    protected override string GetMonitorContentKey(MonitorFormat format)
    {
      // A non-breaking space keeps the table cell from being empty when there is no name.
      return !string.IsNullOrEmpty(_name) ? _name : "&nbsp;";
    }

    // GetMonitorContentAdditional(format)
    protected override string GetMonitorContentAdditional(MonitorFormat format)
    {
      HtmlWriter additional = new HtmlWriter();
      // A null timing string becomes a non-breaking space, and a missing SSL phase shows as one
      // too. Cells are right-aligned.
      additional.Td((BaseWaterfallMetric.GetTimingString(_dnsTimeMSec, false, false) ?? "&nbsp;"), "right")
        .Td((BaseWaterfallMetric.GetTimingString(_connectTimeMSec, false, false) ?? "&nbsp;"), "right")
        .Td((_sslTimeMSec != null
          ? (BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, false, false))
          : "&nbsp;"), "right")
        .Td((BaseWaterfallMetric.GetTimingString(_sendTimeMSec, false, false) ?? "&nbsp;"), "right")
        .Td((BaseWaterfallMetric.GetTimingString(_waitTimeMSec, false, false) ?? "&nbsp;"), "right")
        .Td((BaseWaterfallMetric.GetTimingString(_receiveTimeMSec, false, false) ?? "&nbsp;"), "right");
      return additional.ToString();
    }

    // FinalizeResult(metric)
    protected override void FinalizeResult(SyntheticNodeWaterfallMetric metric)
    {
      base.FinalizeResult(metric);
      _dnsTimeMSec = GetDenormalizedSumMSec(_dnsTimeMSec, metric.DnsTimeMSec);
      _connectTimeMSec = GetDenormalizedSumMSec(_connectTimeMSec, metric.ConnectTimeMSec);
      // SSL is added only when the metric has a non-zero SSL time, so a host that never used SSL
      // keeps null.
      if (metric.SslTimeMSec != 0)
        _sslTimeMSec = GetDenormalizedSumMSec((_sslTimeMSec ?? 0), metric.SslTimeMSec);

      _sendTimeMSec = GetDenormalizedSumMSec(_sendTimeMSec, metric.SendTimeMSec);
      _waitTimeMSec = GetDenormalizedSumMSec(_waitTimeMSec, metric.WaitTimeMSec);
      _receiveTimeMSec = GetDenormalizedSumMSec(_receiveTimeMSec, metric.ReceiveTimeMSec);
    }

    internal void PrepareForCache()
    {
      // The text name is dropped only when a hash exists, so the cached entry can still be told
      // apart by its hash. KeyString then returns an empty string.
      if (_storeNameByHash && _hostHashDJB2 != null) _name = null;
    }

    internal void UpdateNameHash(bool forceUpdate = false, bool updateVersion = true)
    {
      // Runs when forced, or when there is no hash yet (null or 0) and the name is non-empty.
      // Because && binds tighter than ||, forcing bypasses the name check.
      if (forceUpdate || (_hostHashDJB2 ?? 0) == 0 && !string.IsNullOrEmpty(_name))
      {
        _hostHashDJB2 = HashUtility.DJB2_64(_name);
        // Raises the record to version 3 so the writer emits the flag-and-hash block. Readers pass
        // false so the stored version is kept as read.
        if (updateVersion) _versionHostCollection = CurrentVersionValueHostCollection;
      }
    }

    [OnDeserialized]
    public void AdjustName(StreamingContext _)
    {
      // Runs after DataContract deserialization. For a name kept as text, a null name becomes
      // empty and a missing hash is computed without changing the version.
      if (!_storeNameByHash)
      {
        if (_name == null)
          _name = "";
        else
          UpdateNameHash(false, false);
      }
    }
    #endregion
  }
}
