/*
 * Holds one DNS record line of a trace level group and converts it to and from binary, a
 * positional JSON array, two keyed JSON dictionary forms, XML, delimited text and HTML monitor
 * rows. The serialized layout depends on Version: below 3 the record's name, TTL, class, type and
 * info are stored directly, while version 3 stores only an index into the owning group's response
 * answers, and LookupAssociatedAnswer copies those fields from the matching answer once Group is
 * set. Version 2 and later also carry an inner-resolve time and error code. Every reader branches
 * on the Version its base read has just restored, so the base read must run before the
 * version-specific fields. Binary reads set a flag that Equals checks when deciding whether to
 * compare the answer index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  [Serializable]
  [DataContract]
  [SuppressMessage("Microsoft.Design", "CA1036")]
  [CPDataContract(53)]
  public class DnsTraceDataLevelGroupItem : BaseVersionedData, ICloneable, IComparable<DnsTraceDataLevelGroupItem>, IEquatable<DnsTraceDataLevelGroupItem>, IJsonReaderWriter, IRandomize, ITextWriter
  {
    /// <summary>
    /// Version written by new data; binary Write, Read, the JSON array and Equals all branch on
    /// values below 3 and above 1.
    /// </summary>
    public const byte CurrentVersionValue = 3;
    public const string ClassName = "DnsTraceDataLevelGroupItem";
    /// <summary>
    /// Each randomize key is the class name plus a suffix, for example RandomizeTtlKey is
    /// "DnsTraceDataLevelGroupItem.Ttl", so callers can override one parameter by key in the
    /// dictionary passed to Randomize.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeAddressKey = ClassName + ".Address";
    public const string RandomizeAssociatedAnswerIndexKey = ClassName + ".AssociatedAnswer";
    public const string RandomizeHasInnerResolveKey = ClassName + ".HasInnerResolve";
    public const string RandomizeInfoKey = ClassName + ".Info";
    public const string RandomizeInnerResolveErrorCodeKey = ClassName + ".InnerResolveErrorCode";
    public const string RandomizeInnerResolveTimeMSecKey = ClassName + ".InnerResolveTimeMSec";
    public const string RandomizeNameKey = ClassName + ".Name";

    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public const string RandomizeTtlKey = ClassName + ".Ttl";

    public const string RandomizeTypeKey = ClassName + ".Type";

    private const int JsonSizeV1 = 7; // Object(Array) with version plus six values - Name (string), TTL (uint), Class (byte), Type (ushort), Info (string), and Address (string)
    private const int JsonSizeV2 = 9; // JsonSizeV1 and InnerResolveTimeMSec (uint) and InnerResolveErrorCode (uint)
    private const int JsonSizeV3 = 5; // Object(Array) with version plus four values - AssociatedAnswerIndex (nullable byte), Address (string), InnerResolveTimeMSec (nullable uint), and InnerResolveErrorCode (byte)

    /// <summary>
    /// Long "JsonSubKey" names are used by WriteDictionary, ReadDictionary, the XML methods and the
    /// monitor header; the short "Abbr" names are used by the abbreviated Write/Read(IDictionary)
    /// pair and by the CPMember attributes.
    /// </summary>
    private const string JsonSubKeyAddress = "Address";
    private const string JsonKeyAddressAbbr = "A";

    /// <summary>
    /// The answer-index key has no long form and is only written and read by the abbreviated
    /// dictionary pair.
    /// </summary>
    private const string JsonSubKeyAssociatedAnswerIndex = "AAI";

    private const string JsonSubKeyClass = "Class";
    private const string JsonKeyClassAbbr = "C";

    private const string JsonSubKeyInfo = "Info";
    private const string JsonKeyInfoAbbr = "I";

    private const string JsonSubKeyInnerResolveTimeMSec = "InnerResolveTime";
    private const string JsonKeyInnerResolveTimeMSecAbbr = "IRT";

    private const string JsonSubKeyInnerResolveErrorCode = "InnerResolveErrorCode";
    private const string JsonKeyInnerResolveErrorCodeAbbr = "IREC";

    private const string JsonSubKeyName = "Name";
    private const string JsonKeyNameAbbr = "N";

    private const string JsonSubKeyTtl = "Ttl";
    private const string JsonKeyTtlAbbr = "TTL";

    private const string JsonSubKeyType = "Type";
    private const string JsonKeyTypeAbbr = "TY";

    /// <summary>
    /// Byte identifiers handed to the CPMember attributes on the matching properties; each value
    /// must stay unique within this class.
    /// </summary>
    private const byte ByteKeyAddress = 1;
    private const byte ByteKeyClass = 2;
    private const byte ByteKeyInfo = 3;
    private const byte ByteKeyInnerResolveTimeMSec = 4;
    private const byte ByteKeyInnerResolveErrorCode = 5;
    private const byte ByteKeyName = 6;
    private const byte ByteKeyTtl = 7;
    private const byte ByteKeyType = 8;

    /// <summary>
    /// Limits passed both to ConfigParameter.SetMember in the Info and Name setters and to the
    /// CPMember Max settings.
    /// </summary>
    private const int InfoMaxLength = 255;
    private const int NameMaxLength = 255;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 3L);

    /// <summary>
    /// Address choices used by Randomize only when the record type is A.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAddress = new RandomizeParameter(RandomizeAddressKey, "203.0.113.8", "203.0.113.44", "203.0.113.46");
    private static readonly RandomizeParameter RandomizeAssociatedAnswerIndex = new RandomizeParameter(RandomizeAssociatedAnswerIndexKey, 0L, 10L);

    private static readonly RandomizeParameter RandomizeInfo = new EnglishStringRandomizeParameter(RandomizeInfoKey, RandomizeStringCase.Hybrid, 6, 12);

    private static readonly RandomizeParameter RandomizeHasInnerResolve = new RandomizeParameter(RandomizeHasInnerResolveKey, 0L, 0L, 0L, 0L, 1L);
    private static readonly RandomizeParameter RandomizeInnerResolveErrorCode = new RandomizeParameter(RandomizeInnerResolveErrorCodeKey, 0L, 0L, 0L, 0L, 0L, 1L, 10L, 11L, 227L);
    private static readonly RandomizeParameter RandomizeInnerResolveTimeMSec = new RandomizeParameter(RandomizeInnerResolveTimeMSecKey, 10L, 1000L);
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Hybrid, 6, 12);
    private static readonly RandomizeParameter RandomizeTtl = new RandomizeParameter(RandomizeTtlKey, 1L, 10L);

    private static readonly RandomizeParameter RandomizeType = new RandomizeParameter(RandomizeTypeKey, 1L, 5L, 2L);

    /// <summary>
    ///   The DNS RECORD TYPE (RDATATYPE)
    /// </summary>
    private AvailableDnsTraceType _type;

    /// <summary>
    ///   The (IP address if A or AAAA)
    /// </summary>
    private IPAddress _address;

    /// <summary>
    ///   The (host name for A record, canonical name for CNAME record, text for TXT record, etc.)
    /// </summary>
    private string _info;

    /// <summary>
    ///   The DNS NAME (domain name)
    /// </summary>
    private string _name;

    /// <summary>
    ///   The DNS TTL
    /// </summary>
    private uint _ttl;

    /// <summary>
    /// Stays None when no inner resolve was recorded; the dictionary and XML writers omit it in
    /// that case.
    /// </summary>
    private AvailableDnsTraceErrorCode _innerResolveErrorCode;

    /// <summary>
    /// Null means no inner-resolve time was recorded; the JSON array writes JsonObject.Null for it
    /// and the binary form writes it as a nullable.
    /// </summary>
    private ushort? _innerResolveTimeMSec;

    /// <summary>
    /// Index into the group's response answers; set only by version 3 data, and
    /// LookupAssociatedAnswer uses it to fill the name, type, class, TTL and info.
    /// </summary>
    private byte? _associatedAnswerIndex;

    /// <summary>
    /// True after the binary Read and false after any JSON or XML read; Equals compares the answer
    /// index only when either side has it set.
    /// </summary>
    private bool _isBinarySerialized;

    /// <summary>
    /// Owning group; its ResponseData is where LookupAssociatedAnswer finds the answer for the
    /// index.
    /// </summary>
    private DnsTraceDataLevelGroup _group;

    /// <summary>
    /// Cached answer found for the index; once non-null, LookupAssociatedAnswer does nothing more.
    /// </summary>
    private DnsTraceResponseRecordAnswer _associatedAnswer;

    /// <summary>
    ///   The DNS CLASS CODE (QCLASS) - always C_IN or 1
    /// </summary>
    private AvailableDnsTraceClass _class = AvailableDnsTraceClass.Internet;

    public DnsTraceDataLevelGroupItem()
    {
    }

    /// <summary>
    /// Copies the stored record values and the answer index but not the group, the cached answer or
    /// the binary flag, so a clone must be given a group before it can look up its answer.
    /// </summary>
    public DnsTraceDataLevelGroupItem(DnsTraceDataLevelGroupItem copyFrom)
      : base(copyFrom)
    {
      _address = copyFrom._address;
      _class = copyFrom._class;
      _info = copyFrom._info;
      _name = copyFrom._name;
      _ttl = copyFrom._ttl;
      _type = copyFrom._type;
      _innerResolveErrorCode = copyFrom._innerResolveErrorCode;
      _innerResolveTimeMSec = copyFrom._innerResolveTimeMSec;
      _associatedAnswerIndex = copyFrom._associatedAnswerIndex;
    }

    /// <summary>
    ///   The DNS RECORD TYPE (RDATATYPE)
    /// </summary>
    [CPMember(ByteKeyType, JsonKey = JsonKeyTypeAbbr)]
    [DataMember]
    public AvailableDnsTraceType DnsType
    {
      get
      {
        return _type;
      }

      set
      {
        _type = value;
      }
    }

    /// <summary>
    ///   The (IP address if A or AAAA)
    /// </summary>
    [CPMember(ByteKeyAddress, JsonKey = JsonKeyAddressAbbr)]
    [DataMember]
    public IPAddress Address
    {
      get
      {
        return _address;
      }

      set
      {
        _address = value;
      }
    }

    /// <summary>
    /// Derived from Address on each get (null when there is no address); values assigned to it are
    /// ignored.
    /// </summary>
    [DataMember]
    public byte[] AddressBytes
    {
      get
      {
        return Address == null ? null : Address.GetAddressBytes();
      }
      set
      {
      }
    }

    /// <summary>
    /// Not marked with CPMember or DataMember; it travels only through the binary, JSON array and
    /// abbreviated dictionary forms.
    /// </summary>
    public byte? AssociatedAnswerIndex
    {
      get
      {
        return _associatedAnswerIndex;
      }

      set
      {
        _associatedAnswerIndex = value;
      }
    }

    /// <summary>
    ///   The DNS CLASS CODE (QCLASS) - always C_IN or 1
    /// </summary>
    [CPMember(ByteKeyClass, JsonKey = JsonKeyClassAbbr)]
    [DataMember]
    public AvailableDnsTraceClass DnsClass
    {
      get
      {
        return _class;
      }

      set
      {
        _class = value;
      }
    }

    [CPMember(ByteKeyInnerResolveErrorCode, JsonKey = JsonKeyInnerResolveErrorCodeAbbr)]
    [DataMember]
    public AvailableDnsTraceErrorCode InnerResolveErrorCode
    {
      get
      {
        return _innerResolveErrorCode;
      }

      set
      {
        _innerResolveErrorCode = value;
      }
    }

    [CPMember(ByteKeyInnerResolveTimeMSec, JsonKey = JsonKeyInnerResolveTimeMSecAbbr)]
    [DataMember]
    public ushort? InnerResolveTimeMSec
    {
      get
      {
        return _innerResolveTimeMSec;
      }

      set
      {
        _innerResolveTimeMSec = value;
      }
    }

    [CPMember(ByteKeyInfo, JsonKey = JsonKeyInfoAbbr, Max = InfoMaxLength)]
    [DataMember]
    public string Info
    {
      get
      {
        return _info;
      }

      set
      {
        // Goes through ConfigParameter.SetMember with the 255-character limit and the Info
        // randomize key, rather than storing the value directly.
        ConfigParameter.SetMember(ref _info, value, InfoMaxLength, RandomizeInfoKey);
      }
    }

    /// <summary>
    ///   Get a value that indicates whether or not this data represents the resolved part of the sequence
    /// </summary>
    public bool IsResolved
    {
      get
      {
        // True only for A and AAAA records, the two types that carry an address; every other type,
        // including InvalidType, gives false.
        var isResolved = false;

        var type = _type;
        if ((type == AvailableDnsTraceType.A) || (type == AvailableDnsTraceType.Aaaa))
        {
          isResolved = true;
        }

        return isResolved;
      }
    }

    [CPMember(ByteKeyName, JsonKey = JsonKeyNameAbbr, Max = NameMaxLength)]
    [DataMember]
    public string Name
    {
      get
      {
        return _name;
      }

      set
      {
        // Same path as Info but also passes MapDollarString as an option to SetMember.
        ConfigParameter.SetMember(ref _name, value, NameMaxLength, RandomizeNameKey, ConfigParameter.SetMemberOptions.MapDollarString);
      }
    }

    /// <summary>
    ///   The DNS TTL
    /// </summary>
    [CPMember(ByteKeyTtl, JsonKey = JsonKeyTtlAbbr)]
    [DataMember]
    public uint TTL
    {
      get
      {
        return _ttl;
      }

      set
      {
        _ttl = value;
      }
    }

    public DnsTraceResponseRecordAnswer AssociatedAnswer
    {
      get
      {
        return _associatedAnswer;
      }

      set
      {
        _associatedAnswer = value;
      }
    }

    /// <summary>
    /// The setter is internal, so only code in this assembly attaches the item to its group.
    /// </summary>
    public DnsTraceDataLevelGroup Group
    {
      get
      {
        return _group;
      }

      internal set
      {
        _group = value;
      }
    }

    /// <summary>
    /// Reports only the time; the error code can be non-None while this is false, since readers set
    /// the two independently.
    /// </summary>
    public bool HasInnerResolvedTime
    {
      get
      {
        return _innerResolveTimeMSec.HasValue;
      }
    }

    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    public int JsonSize
    {
      get
      {
        // Counts of elements in the positional JSON array, version slot included: versions 0 and 1
        // give 7, version 2 gives 9, and 3 or higher gives 5.
        switch (Version)
        {
          case 0:
          case 1:

            return JsonSizeV1;

          case 2:

            return JsonSizeV2;

          default:

            return JsonSizeV3;
        }
      }
    }
    
    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public override string ToString()
    {
      // Untabbed form of ToStringTabbed, so it also triggers the answer lookup.
      return ToStringTabbed(0);
    }

    public object Clone()
    {
      return new DnsTraceDataLevelGroupItem(this);
    }

    /// <summary>
    /// Order must match Read exactly: base fields, then either the five record fields (version
    /// below 3) or the nullable answer index, then the address, then the inner-resolve pair for
    /// version 2 and later, then the end-of-record marker.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      var version = Version;

      // Record fields are written as name, TTL, class as one byte, type as two bytes, info; this
      // differs from the JSON array order.
      if (version < 3)
      {
        BinaryFileUtility.WriteVarString1(writer, _name);
        writer.Write(_ttl);
        writer.Write((byte)_class);
        writer.Write((ushort)_type);
        BinaryFileUtility.WriteVarString1(writer, _info);
      }
      else
      {
        BinaryFileUtility.WriteNullable(writer, _associatedAnswerIndex);
      }

      // A null address is passed as a null byte array; otherwise 4 bytes for IPv4 or 16 for IPv6.
      BinaryFileUtility.WriteVarBinary1(writer, _address == null ? null : _address.GetAddressBytes());

      if (1 < version)
      {
        BinaryFileUtility.WriteNullable(writer, _innerResolveTimeMSec);
        writer.Write((byte)_innerResolveErrorCode);
      }

      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Reads the layout Write produces; Version is only known after base.Read, so every branch
    /// below depends on that call coming first.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
      // Set before anything else so Equals treats this item as binary-read, which makes the answer
      // index part of the comparison.
      _isBinarySerialized = true;

      base.Read(reader);

      var version = Version;

      if (version < 3)
      {
        BinaryFileUtility.ReadVarString1(reader, ref _name);
        _ttl = reader.ReadUInt32();
        _class = (AvailableDnsTraceClass)reader.ReadByte();
        _type = (AvailableDnsTraceType)reader.ReadUInt16();
        BinaryFileUtility.ReadVarString1(reader, ref _info);
        // Older data has no answer index, so it is cleared to keep LookupAssociatedAnswer from
        // overwriting the fields just read.
        _associatedAnswerIndex = null;
      }
      else
      {
        BinaryFileUtility.ReadNullable(reader, out _associatedAnswerIndex);
      }

      byte[] addressBytes = null;
      BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes, true);
      // The byte count decides the family: 4 bytes build an IPv4 address, 16 an IPv6 one.
      if (addressBytes != null)
      {
        _address = new IPAddress(addressBytes);
      }
      else
      {
        _address = null;
      }

      // Defaults for version 0 and 1 data, which has no inner-resolve fields; without them, values
      // from an earlier read would remain.
      _innerResolveTimeMSec = null;
      _innerResolveErrorCode = AvailableDnsTraceErrorCode.None;
      if (1 < version)
      {
        BinaryFileUtility.ReadNullable(reader, out _innerResolveTimeMSec);
        _innerResolveErrorCode = (AvailableDnsTraceErrorCode)reader.ReadByte();
      }

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Positional array: element 0 is the version, and the remaining layout follows the version
    /// exactly as JsonSize counts it, so adding an element means updating JsonSize and
    /// Read(JsonObject) together.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      var parent = new List<JsonObject>(JsonSize);
      parent.Add(new JsonObject(Version));

      var version = Version;

      // Array order is name, class, type, TTL, info, which differs from the binary order of name,
      // TTL, class, type, info.
      if (version < 3)
      {
        parent.Add(new JsonObject(_name));
        parent.Add(new JsonObject((int)_class));
        parent.Add(new JsonObject((int)_type));
        parent.Add(new JsonObject(_ttl));
        parent.Add(new JsonObject(_info));
      }
      else if (_associatedAnswerIndex.HasValue)
      {
        parent.Add(new JsonObject(_associatedAnswerIndex.Value));
      }
      else
      {
        // An explicit Null keeps the address at the same position whether or not an index exists,
        // so the array length stays fixed at 5.
        parent.Add(JsonObject.Null);
      }

      // The address goes out as its raw bytes in hex form, or as a null string; Read(JsonObject)
      // reverses this.
      parent.Add(new JsonObject(_address == null ? null : StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())));

      if (1 < version)
      {
        if (_innerResolveTimeMSec.HasValue)
        {
          parent.Add(new JsonObject(_innerResolveTimeMSec.Value));
        }
        else
        {
          parent.Add(JsonObject.Null);
        }

        parent.Add(new JsonObject((uint)_innerResolveErrorCode));
      }

      writer = new JsonObject(parent);
    }

    /// <summary>
    /// Reads the array written by Write(out JsonObject), walking a running index through the
    /// positions in the same order.
    /// </summary>
    public void Read(JsonObject reader)
    {
      _isBinarySerialized = false;

      // Checked first against 5, the smallest layout, because the version is not known until
      // element 0 has been read.
      reader.ValidateArray(5);
      var parent = reader.ArrayObject;
      var index = 0;

      Version = (byte)parent[index++].IntegerObject;
      // Checked again against the size for the version just read; a version 2 array needs 9
      // elements.
      reader.ValidateArray(JsonSize);

      var version = Version;
      JsonObject innerValue;
      if (version < 3)
      {
        // Name and Info go through their setters and their length rule, while class, type and TTL
        // are cast straight from the integers.
        Name = parent[index++].StringObject;
        _class = (AvailableDnsTraceClass)(int)parent[index++].IntegerObject;
        _type = (AvailableDnsTraceType)(int)parent[index++].IntegerObject;
        _ttl = (uint)parent[index++].IntegerObject;
        Info = parent[index++].StringObject;
        _associatedAnswerIndex = null;
      }
      else
      {
        // A non-integer entry such as the Null written for a missing index leaves the index null.
        innerValue = parent[index++];
        if (innerValue.IsInteger)
        {
          _associatedAnswerIndex = (byte)innerValue.IntegerObject;
        }
        else
        {
          _associatedAnswerIndex = null;
        }
      }

      // Null or empty strings mean no address; otherwise the hex text is turned back into bytes
      // and an IPAddress.
      var hexString = parent[index++].StringObject;
      if ((hexString != null) && (0 < hexString.Length))
      {
        _address = new IPAddress(StringUtility.ConvertHexStringToByteArray(hexString));
      }
      else
      {
        _address = null;
      }

      // Reset first so version 0 and 1 arrays end with no inner-resolve data, and a non-integer
      // time slot stays null.
      _innerResolveTimeMSec = null;
      _innerResolveErrorCode = AvailableDnsTraceErrorCode.None;
      if (1 < version)
      {
        innerValue = parent[index++];
        if (innerValue.IsInteger)
        {
          _innerResolveTimeMSec = (ushort)innerValue.IntegerObject;
        }

        _innerResolveErrorCode = (AvailableDnsTraceErrorCode)(byte)parent[index++].IntegerObject;
      }
    }

    /// <summary>
    /// Long-key dictionary form: empty name and info, a null address, a missing time and a None
    /// error code are left out, while TTL, class and type are always written. The answer index is
    /// not written.
    /// </summary>
    public void WriteDictionary(IDictionary<string, JsonObject> writer)
    {
      base.Write(writer);

      if (!string.IsNullOrEmpty(_name))
      {
        writer[JsonSubKeyName] = new JsonObject(_name);
      }

      writer[JsonSubKeyTtl] = new JsonObject(_ttl);
      writer[JsonSubKeyClass] = new JsonObject((int)_class);
      writer[JsonSubKeyType] = new JsonObject((int)_type);

      if (!string.IsNullOrEmpty(_info))
      {
        writer[JsonSubKeyInfo] = new JsonObject(_info);
      }

      if (_address != null)
      {
        // The address is stored as its text form here, unlike the hex bytes used in the JSON
        // array.
        writer[JsonSubKeyAddress] = new JsonObject(_address.ToString());
      }

      if (_innerResolveTimeMSec.HasValue)
      {
        writer[JsonSubKeyInnerResolveTimeMSec] = new JsonObject(_innerResolveTimeMSec.Value);
      }

      if (_innerResolveErrorCode != AvailableDnsTraceErrorCode.None)
      {
        writer[JsonSubKeyInnerResolveErrorCode] = new JsonObject((uint)_innerResolveErrorCode);
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA1806")]
    public void ReadDictionary(IDictionary<string, JsonObject> reader)
    {
      // Clearing first means any key missing from the dictionary leaves that field at its Clear
      // default; a null dictionary yields a cleared item.
      Clear();
      _isBinarySerialized = false;

      if (reader == null)
      {
        return;
      }

      base.Read(reader);

      JsonObject jsonObject;
      if (reader.TryGetValue(JsonSubKeyName, out jsonObject))
      {
        Name = jsonObject.StringObject;
      }

      if (reader.TryGetValue(JsonSubKeyTtl, out jsonObject))
      {
        // Each numeric value is passed through MathUtility validation with the full range of its
        // target type before the enum cast.
        _ttl = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0);
      }

      if (reader.TryGetValue(JsonSubKeyClass, out jsonObject))
      {
        _class = (AvailableDnsTraceClass)MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, 0);
      }

      if (reader.TryGetValue(JsonSubKeyType, out jsonObject))
      {
        _type = (AvailableDnsTraceType)MathUtility.ValidateUShort(jsonObject.IntegerObject, ushort.MaxValue, 0);
      }

      if (reader.TryGetValue(JsonSubKeyInfo, out jsonObject))
      {
        Info = jsonObject.StringObject;
      }

      if (reader.TryGetValue(JsonSubKeyAddress, out jsonObject))
      {
        // Non-string values are ignored; a string that fails to parse leaves the address null,
        // since TryParse outputs null on failure.
        if (jsonObject.IsString)
        {
          IPAddress.TryParse(jsonObject.StringObject, out _address);
        }
      }

      if (reader.TryGetValue(JsonSubKeyInnerResolveTimeMSec, out jsonObject))
      {
        _innerResolveTimeMSec = MathUtility.ValidateUShort(jsonObject.IntegerObject, ushort.MaxValue, 0);
      }

      if (reader.TryGetValue(JsonSubKeyInnerResolveErrorCode, out jsonObject))
      {
        _innerResolveErrorCode = (AvailableDnsTraceErrorCode)MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, 0);
      }
    }

    /// <summary>
    /// Abbreviated-key form that writes every field, including the answer index, through
    /// JsonSerializationBuilder; Read(IDictionary) reads the same keys back.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      base.Write(writer);

      var builder = new JsonSerializationBuilder(writer);
      builder
        .AddEntry(JsonKeyNameAbbr, _name)
        .AddEntry(JsonKeyTtlAbbr, _ttl)
        .AddEntry(JsonKeyClassAbbr, (int)_class)
        .AddEntry(JsonKeyTypeAbbr, (int)_type)
        .AddEntry(JsonKeyInfoAbbr, _info)
        .AddEntry(JsonKeyAddressAbbr, _address)
        .AddEntry(JsonSubKeyAssociatedAnswerIndex, _associatedAnswerIndex)
        .AddEntry(JsonKeyInnerResolveTimeMSecAbbr, _innerResolveTimeMSec)
        .AddEntry(JsonKeyInnerResolveErrorCodeAbbr, (uint)_innerResolveErrorCode);
    }

    [SuppressMessage("Microsoft.Usage", "CA1806")]
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      // A null dictionary clears the item; otherwise there is no Clear, and every field is
      // assigned from whatever the deserializer returns for its key.
      if (reader == null)
      {
        Clear();
        return;
      }

      _isBinarySerialized = false;
      base.Read(reader);

      var deserializer = new JsonDeserializer(reader);
      Name = deserializer.GetString(JsonKeyNameAbbr);
      _ttl = deserializer.GetUInt(JsonKeyTtlAbbr);
      _class = (AvailableDnsTraceClass)deserializer.GetByte(JsonKeyClassAbbr);
      _type = (AvailableDnsTraceType)deserializer.GetUShort(JsonKeyTypeAbbr);
      Info = deserializer.GetString(JsonKeyInfoAbbr);
      _address = deserializer.GetIPAddress(JsonKeyAddressAbbr);
      _associatedAnswerIndex = deserializer.GetByteNullable(JsonSubKeyAssociatedAnswerIndex);
      _innerResolveTimeMSec = deserializer.GetUShortNullable(JsonKeyInnerResolveTimeMSecAbbr);

      // Read as a nullable byte so that a missing key maps to None instead of to a number.
      var errorCode = deserializer.GetByteNullable(JsonKeyInnerResolveErrorCodeAbbr);
      if (errorCode.HasValue)
      {
        _innerResolveErrorCode = (AvailableDnsTraceErrorCode)errorCode.Value;
      }
      else
      {
        _innerResolveErrorCode = AvailableDnsTraceErrorCode.None;
      }
    }

    /// <summary>
    /// Mirrors WriteDictionary in XML, with the same long names and the same omissions; class is
    /// written as a byte and type as a ushort.
    /// </summary>
    public override void Write(XmlNode parent, XmlDocument document)
    {
      base.Write(parent, document);

      if (!string.IsNullOrEmpty(_name))
      {
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyName, _name);
      }

      XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyTtl, _ttl);
      XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyClass, (byte)_class);
      XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyType, (ushort)_type);

      if (!string.IsNullOrEmpty(_info))
      {
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyInfo, _info);
      }

      if (_address != null)
      {
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyAddress, _address.ToString());
      }

      if (_innerResolveTimeMSec.HasValue)
      {
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyInnerResolveTimeMSec, _innerResolveTimeMSec.Value);
      }

      if (_innerResolveErrorCode != AvailableDnsTraceErrorCode.None)
      {
        XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyInnerResolveErrorCode, (byte)_innerResolveErrorCode);
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA1806")]
    public override void Read(XmlNode parent)
    {
      // Cleared first, so elements missing from the XML leave their fields at the Clear defaults.
      Clear();
      _isBinarySerialized = false;
      base.Read(parent);

      var xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyName);
      if (xmlNode != null)
      {
        Name = xmlNode.InnerText;
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTtl);
      if (xmlNode != null)
      {
        _ttl = XmlUtility.GetXmlNodeUInt(xmlNode);
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyClass);
      if (xmlNode != null)
      {
        _class = (AvailableDnsTraceClass)XmlUtility.GetXmlNodeByte(xmlNode);
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyType);
      if (xmlNode != null)
      {
        _type = (AvailableDnsTraceType)XmlUtility.GetXmlNodeUShort(xmlNode);
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyInfo);
      if (xmlNode != null)
      {
        Info = xmlNode.InnerText;
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyAddress);
      if (xmlNode != null)
      {
        // An address that fails to parse ends up null.
        IPAddress.TryParse(xmlNode.InnerText, out _address);
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyInnerResolveTimeMSec);
      if (xmlNode != null)
      {
        _innerResolveTimeMSec = XmlUtility.GetXmlNodeUShort(xmlNode);
      }

      xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyInnerResolveErrorCode);
      if (xmlNode != null)
      {
        _innerResolveErrorCode = (AvailableDnsTraceErrorCode)XmlUtility.GetXmlNodeByte(xmlNode);
      }
    }

    /// <summary>
    /// Writes only name, TTL, class, type and info, with null strings as empty fields and class and
    /// type by enum name; the last call passes true where the others pass nothing.
    /// </summary>
    public void Write(TextFile writer)
    {
      writer.WriteNextField(_name ?? string.Empty);
      writer.WriteNextField(_ttl.ToString(CultureInfo.InvariantCulture));
      writer.WriteNextField(_class.ToString());
      writer.WriteNextField(_type.ToString());
      writer.WriteNextField(_info ?? string.Empty, true);
    }

    /// <summary>
    /// Nine header cells; GetMonitorContent must emit its cells in the same order.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      var writer = new HtmlWriter();

      writer.Table().Tr()
         .Th(JsonSubKeyName).Th(JsonKeyTtlAbbr).Th(JsonSubKeyClass).Th(JsonSubKeyType).Th(JsonSubKeyInfo).Th(JsonSubKeyAddress).Th("Inner-Resolve<br>Time").Th("Inner-Resolve<br>Error").Th("Associated-Answer<br/>Index")
         .TrEnd();

      return writer.ToString();
    }

    /// <summary>
    /// Empty address, time, error and index cells become non-breaking spaces so the HTML table
    /// keeps its shape.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();

      writer.Tr()
         .Td(_name).Td(_ttl, "right").Td(_class).Td(_type).Td(_info).Td(_address == null ? "&nbsp;" : _address.ToString())
         .Td(_innerResolveTimeMSec.HasValue ? _innerResolveTimeMSec.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
         .Td(_innerResolveErrorCode == AvailableDnsTraceErrorCode.None ? "&nbsp;" : _innerResolveErrorCode.ToString())
         .Td(_associatedAnswerIndex.HasValue ? _associatedAnswerIndex.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
         .TrEnd();

      return writer.ToString();
    }

    /// <summary>
    /// Version 3 items skip name, type, class, TTL and info because their binary and JSON array
    /// forms hold only the answer index; address and the inner-resolve pair are always compared.
    /// </summary>
    public bool Equals(DnsTraceDataLevelGroupItem other)
    {
      // The answer index counts only if either item came from the binary Read.
      var useExtraDeserializationCheck = _isBinarySerialized || other._isBinarySerialized;

      var match =
        base.Equals(other) &&
        ((3 <= Version) || (
          _class.Equals(other._class) &&
          _type.Equals(other._type) &&
          string.Equals(_info, other._info) &&
          string.Equals(_name, other._name) &&
          _ttl.Equals(other._ttl))) &&
          Equals(_address, other._address) &&
          ObjectUtility.Equals(_innerResolveTimeMSec, other._innerResolveTimeMSec) &&
          _innerResolveErrorCode.Equals(other._innerResolveErrorCode) &&
          (!useExtraDeserializationCheck || ObjectUtility.Equals(_associatedAnswerIndex, other._associatedAnswerIndex));

      return match;
    }

    /// <summary>
    /// Orders by name, then info, both ordinal and case-insensitive, then by TTL; string.Compare
    /// puts a null string before any non-null one.
    /// </summary>
    public int CompareTo(DnsTraceDataLevelGroupItem other)
    {
      var result = string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
      if (result == 0)
      {
        result = string.Compare(_info, other._info, StringComparison.OrdinalIgnoreCase);
        if (result == 0)
        {
          result = _ttl.CompareTo(other._ttl);
        }
      }

      return result;
    }

    /// <summary>
    /// Version is picked first because it decides which fields get random values; version 3 gets
    /// only an answer index and keeps its other record fields.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      var version = Version;

      _associatedAnswerIndex = null;
      if (version < 3)
      {
        _type = (AvailableDnsTraceType)RandomizeUtility.RandomUShort(parameters, RandomizeType);
        // Info and Name get ".net" appended, so a random "abcdef" becomes "abcdef.net", and then
        // pass through the setters.
        Info = string.Format(CultureInfo.InvariantCulture, "{0}.net", RandomizeUtility.RandomString(parameters, RandomizeInfo));
        Name = string.Format(CultureInfo.InvariantCulture, "{0}.net", RandomizeUtility.RandomString(parameters, RandomizeName));
        _ttl = RandomizeUtility.RandomUInt(parameters, RandomizeTtl);
      }
      else
      {
        _associatedAnswerIndex = RandomizeUtility.RandomByte(parameters, RandomizeAssociatedAnswerIndex);
      }

      // Uses _type as it stands after the branch above, so for version 3 an address is produced
      // only if the type already held was A.
      if (_type == AvailableDnsTraceType.A)
      {
        _address = IPAddress.Parse(RandomizeUtility.RandomString(parameters, RandomizeAddress));
      }
      else
      {
        _address = null;
      }

      _innerResolveErrorCode = AvailableDnsTraceErrorCode.None;
      _innerResolveTimeMSec = null;
      // Inner-resolve values are only produced for version 2 and later, and only when the random
      // boolean comes up true; otherwise they stay at None and null.
      if ((version > 1) && RandomizeUtility.RandomBoolean(parameters, RandomizeHasInnerResolve))
      {
        _innerResolveErrorCode = (AvailableDnsTraceErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeInnerResolveErrorCode);
        _innerResolveTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeInnerResolveTimeMSec);
      }
    }

    /// <summary>
    /// Runs the answer lookup first so version 3 items show the answer's fields. Prints name padded
    /// to 24 characters, TTL right-aligned in 7, class in 2, type in 5, then info, a bracketed
    /// address, and the inner-resolve details.
    /// </summary>
    public string ToStringTabbed(int countTabs)
    {
      LookupAssociatedAnswer();

      var builder = new StringBuilder();

      if (0 < countTabs)
      {
        // Two spaces per tab level, so countTabs 3 gives 6 spaces; zero or negative values add
        // none.
        builder.Append(' ', 2 * countTabs);
      }

      builder.AppendFormat(CultureInfo.InvariantCulture, "{0,-24} {1,7} {2,2} {3,5} {4}", _name, _ttl, _class, _type, _info);
      if (_address != null)
      {
        builder.AppendFormat(" [{0}]", _address.ToString());
      }

      if (_innerResolveTimeMSec.HasValue)
      {
        builder.AppendFormat(CultureInfo.InvariantCulture, " (inner-resolve-time={0}", _innerResolveTimeMSec.Value);
        // The error code is printed only inside the time's parentheses, so an error code with no
        // time is not shown.
        if (_innerResolveErrorCode != AvailableDnsTraceErrorCode.None)
        {
          builder.AppendFormat(CultureInfo.InvariantCulture, ", {0}", _innerResolveErrorCode);
        }

        builder.Append(")");
      }

      return builder.ToString();
    }

    /// <summary>
    /// Resets the record fields, the cached answer and the index; the group link, the binary flag
    /// and the base version are left unchanged.
    /// </summary>
    public void Clear()
    {
      _address = null;
      _class = AvailableDnsTraceClass.Internet;
      _info = null;
      _name = null;
      _ttl = 0;
      _type = AvailableDnsTraceType.InvalidType;
      _innerResolveTimeMSec = null;
      _innerResolveErrorCode = AvailableDnsTraceErrorCode.None;
      _associatedAnswer = null;
      _associatedAnswerIndex = null;
    }

    /// <summary>
    /// Fills the record fields from the group's response answer at the stored index; ToStringTabbed
    /// calls it, and it has an effect only once a group is set.
    /// </summary>
    internal void LookupAssociatedAnswer()
    {
      // Skips work when the answer is already cached, when there is no group to search, or when
      // the item has no index.
      if ((_associatedAnswer != null) || (_group == null) || (!_associatedAnswerIndex.HasValue))
      {
        return;
      }

      var responseData = _group.ResponseData;
      if (responseData != null)
      {
        _associatedAnswer = responseData.GetAssociatedAnswer(_associatedAnswerIndex.Value);
        if (_associatedAnswer != null)
        {
          // Name and Info go through their setters, so the length rules apply to the copied
          // values; a null answer leaves the fields unchanged and allows a later retry.
          Name = _associatedAnswer.Name;
          _type = _associatedAnswer.DnsType;
          _class = _associatedAnswer.DnsClassNoCheck;
          _ttl = _associatedAnswer.TTL;
          Info = _associatedAnswer.Info;
        }
      }
    }
  }
}
