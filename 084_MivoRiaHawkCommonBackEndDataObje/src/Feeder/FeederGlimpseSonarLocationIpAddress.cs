/*
 * Holds one location's IP restriction: an external range and, from version 2, an internal range.
 * Each range is stored as start bytes plus either end bytes or a CIDR prefix length. Instances are
 * built from a GlimpseSonarLocationIpAddress entity, which ValidateIpAddresses converts and
 * checks, or by copying, JSON/BSON reading, or Randomize. They are written back through the base
 * binary stream or a short-keyed JSON dictionary, and shown as HTML key/value or pivoted table
 * rows. IsInIpRange applies both ranges to a caller's addresses, and a range with no start places
 * no limit.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Web;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

using MonitorFormat = MivoRia.Common.Interfaces.Core.MonitorFormat;
#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// Versioned, cloneable, comparable and randomizable record whose monitor output can be shown
  /// either as key/value pairs or as one row of a pivoted table.
  /// </summary>
  [Serializable]
  [DataContract]
  public class FeederGlimpseSonarLocationIpAddress : BaseVersionedData, ICloneable, IEquatable<FeederGlimpseSonarLocationIpAddress>, IRandomize, IMonitorHeaderContentFooterPivoted
  {
    /// <summary>
    /// Prefix length for the external range, passed to IPAddressUtility.IsInIpRange together with
    /// the start and end bytes; Randomize sets it to 0 whenever it also generates an end address.
    /// </summary>
    private byte _cidrBits;

    /// <summary>
    /// Prefix length for the internal range, used the same way as _cidrBits but against the
    /// internal start and end bytes.
    /// </summary>
    private byte _cidrBitsInternal;

    #region Ip-Range-End
    /// <summary>
    /// End of the external range; when null, GetMonitorContent shows only the start and the pivoted
    /// row shows an empty cell.
    /// </summary>
    private byte[] _ipRangeEndBytes;
    #endregion
    #region Ip-Range-Start
    /// <summary>
    /// Start of the external range; null means IsInIpRange does not check the external address at
    /// all, and IsIPv4/IsIPv6 decide the address family from these bytes alone.
    /// </summary>
    private byte[] _ipRangeStartBytes;
    #endregion
    #region Internal-Ip-Range-End
    /// <summary>
    /// End of the internal range; null in the same cases as the external end.
    /// </summary>
    private byte[] _internalIpRangeEndBytes;
    #endregion
    #region Internal-Ip-Range-Start
    /// <summary>
    /// Start of the internal range; when it is non-null, IsInIpRange also requires a matching
    /// internal address.
    /// </summary>
    private byte[] _internalIpRangeStartBytes;
    #endregion


    #region Change-Date (UTC)
    /// <summary>
    /// Not marked DataMember, so DataContract serialization skips it, although the JSON Write/Read,
    /// GetMonitorContent and Equals all include it.
    /// </summary>
    public DateTime ChangeDate { get { return _changeDate; } set { _changeDate = value; } }
    private DateTime _changeDate;
    #endregion
    #region Cidr-Bits
    [DataMember]
    public byte CidrBits { get { return _cidrBits; } set { _cidrBits = value; } }
    #endregion
    #region Cidr-Bits-Internal
    [DataMember]
    public byte CidrBitsInternal { get { return _cidrBitsInternal; } set { _cidrBitsInternal = value; } }
    #endregion
    #region Id
    [DataMember]
    public int Id { get { return _id; } set { _id = value; } }
    private int _id;
    #endregion
    #region Ip-Range-End
    [DataMember]
    public byte[] IpRangeEndBytes { get { return _ipRangeEndBytes; } set { _ipRangeEndBytes = value; } }
    #endregion
    #region Ip-Range-Start
    [DataMember]
    public byte[] IpRangeStartBytes { get { return _ipRangeStartBytes; } set { _ipRangeStartBytes = value; } }
    #endregion
    #region Internal-Ip-Range-End
    [DataMember]
    public byte[] InternalIpRangeEndBytes { get { return _internalIpRangeEndBytes; } set { _internalIpRangeEndBytes = value; } }
    #endregion
    #region Internal-Ip-Range-Start
    [DataMember]
    public byte[] InternalIpRangeStartBytes { get { return _internalIpRangeStartBytes; } set { _internalIpRangeStartBytes = value; } }
    #endregion

    #region Is-IPv4
    /// <summary>
    /// The family is judged only from the start bytes; the end bytes are never inspected here.
    /// </summary>
    public bool IsIPv4 { get { return IPAddressUtility.IsIPAddressv4(_ipRangeStartBytes); } }
    #endregion
    #region Is-IPv6
    public bool IsIPv6 { get { return IPAddressUtility.IsIPAddressv6(_ipRangeStartBytes); } }
    #endregion
    #region Is-Internal-IPv4
    /// <summary>
    /// IsInIpRange compares IsInternalIPv6 with the length of the caller's internal address so that
    /// IPv4 and IPv6 addresses are never tested against each other.
    /// </summary>
    public bool IsInternalIPv4 { get { return IPAddressUtility.IsIPAddressv4(_internalIpRangeStartBytes); } }
    #endregion
    #region Is-Internal-IPv6
    public bool IsInternalIPv6 { get { return IPAddressUtility.IsIPAddressv6(_internalIpRangeStartBytes); } }
    #endregion
    #region CurrentVersion
    /// <summary>
    /// Version 2 is the first version in which Randomize fills the internal range (it checks 1 &lt;
    /// Version).
    /// </summary>
    public override byte CurrentVersion { get { return CurrentVersionValue; } }
    #endregion

    #region Key
    /// <summary>
    /// Exposes the Id, boxed, as the object's key.
    /// </summary>
    public object Key { get { return _id; } }
    #endregion

    #region DictionaryCapacity
    public override int DictionaryCapacity { get { return 11; } }
    #endregion

    #region Constants
    private const string ClassName = "FeederGlimpseSonarLocationIpAddress";
    /// <summary>
    /// Also the default value of RandomizeVersion, so a randomized object gets the current version
    /// unless the parameters override it.
    /// </summary>
    public const byte CurrentVersionValue = 2;

    /// <summary>
    /// Every key is the class name plus a member name, so a dictionary passed to Randomize can
    /// override a single parameter by that string.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
    public const string RandomizeCidrBitsKey = ClassName + ".CidrBits";
    public const string RandomizeCidrBitsInternalKey = ClassName + ".CidrBitsInternal";
    public const string RandomizeHasExternalIpKey = ClassName + ".HasExternalIp";
    public const string RandomizeHasInternalIpKey = ClassName + ".HasInternalIp";
    public const string RandomizeHasInternalIpRangeEndKey = ClassName + ".HasInternalIpRangeEnd";
    public const string RandomizeHasIpRangeEndKey = ClassName + ".HasIpRangeEnd";
    public const string RandomizeIdKey = ClassName + ".Id";
    public const string RandomizeIsIPv6Key = ClassName + ".IsIPv6";
    public const string RandomizeIsInternalIPv6Key = ClassName + ".IsInternalIPv6";
    public const string RandomizeIpRangeEndBytesKey = ClassName + ".IpRangeEndBytes";
    public const string RandomizeIpRangeStartBytesKey = ClassName + ".IpRangeStartBytes";
    public const string RandomizeInternalIpRangeEndBytesKey = ClassName + ".InternalIpRangeEndBytes";
    public const string RandomizeInternalIpRangeStartBytesKey = ClassName + ".InternalIpRangeStartBytes";
    public const string RandomizeIsActiveKey = ClassName + ".IsActive";

    #region Json
    /// <summary>
    /// Short keys written into the JSON dictionary; renaming one stops Read from finding values
    /// written under the old name. JsonKeyId also serves as the "ID" label in the monitor output.
    /// </summary>
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIpRangeEndBytes = "IE";
    private const string JsonKeyIpRangeStartBytes = "IS";
    private const string JsonKeyInternalIpRangeEndBytes = "IIE";
    private const string JsonKeyInternalIpRangeStartBytes = "IIS";
    private const string JsonKeyCidrBits = "CB";
    private const string JsonKeyCidrBitsInternal = "CBI";
    #endregion
    #endregion

    #region Randomize
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
    private static readonly RandomizeParameter RandomizeCidrBits = new RandomizeParameter(RandomizeCidrBitsKey, 0, 0, 0, 8, 16, 24);
    private static readonly RandomizeParameter RandomizeCidrBitsInternal = new RandomizeParameter(RandomizeCidrBitsInternalKey, 0, 0, 0, 8, 16, 24);
    private static readonly RandomizeParameter RandomizeHasExternalIp = new BooleanRandomizeParameter(RandomizeHasExternalIpKey, 80);
    private static readonly RandomizeParameter RandomizeHasInternalIp = new BooleanRandomizeParameter(RandomizeHasInternalIpKey);
    private static readonly RandomizeParameter RandomizeHasInternalIpRangeEnd = new BooleanRandomizeParameter(RandomizeHasInternalIpRangeEndKey);
    private static readonly RandomizeParameter RandomizeHasIpRangeEnd = new BooleanRandomizeParameter(RandomizeHasIpRangeEndKey);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeIsIPv6 = new BooleanRandomizeParameter(RandomizeIsIPv6Key);
    private static readonly RandomizeParameter RandomizeIsInternalIPv6 = new BooleanRandomizeParameter(RandomizeIsInternalIPv6Key);
    private static readonly RandomizeParameter RandomizeIpRangeEndBytes = new RandomizeParameter(RandomizeIpRangeEndBytesKey, 0x0, 0xFF);
    private static readonly RandomizeParameter RandomizeIpRangeStartBytes = new RandomizeParameter(RandomizeIpRangeStartBytesKey, 0x0, 0xFF);
    private static readonly RandomizeParameter RandomizeInternalIpRangeEndBytes = new RandomizeParameter(RandomizeInternalIpRangeEndBytesKey, 0x0, 0xFF);
    private static readonly RandomizeParameter RandomizeInternalIpRangeStartBytes = new RandomizeParameter(RandomizeInternalIpRangeStartBytesKey, 0x0, 0xFF);
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);

    /// <summary>
    /// Passes the current version and the version key to RandomizeUtility.GetVersionParameters and
    /// returns its result, so callers can ask for parameters that target a given version.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion
    #region Constructors
    /// <summary>
    /// Leaves every range null, so IsInIpRange returns true for any address until fields are set.
    /// </summary>
    public FeederGlimpseSonarLocationIpAddress()
    {
    }
    /// <summary>
    /// Sets only the id; both ranges stay null.
    /// </summary>
    public FeederGlimpseSonarLocationIpAddress(int id)
    {
      _id = id;
    }

    /// <summary>
    /// Converts the entity's string addresses into bytes. The external and internal pairs are
    /// validated independently, so an InvalidDataException from either pair aborts construction.
    /// The data argument is dereferenced without a null check.
    /// </summary>
    public FeederGlimpseSonarLocationIpAddress(GlimpseSonarLocationIpAddress data)
    {
      _changeDate = data.ChangeDate;
      _id = data.Id;
      ValidateIpAddresses(data.IpRangeStart, data.IpRangeEnd, out _ipRangeStartBytes, out _ipRangeEndBytes, out _cidrBits);
      ValidateIpAddresses(data.InternalIpRangeStart, data.InternalIpRangeEnd, out _internalIpRangeStartBytes, out _internalIpRangeEndBytes, out _cidrBitsInternal);
    }
    /// <summary>
    /// Copy constructor used by Clone. The byte arrays go through ObjectUtility.Clone and all other
    /// fields are assigned directly.
    /// </summary>
    public FeederGlimpseSonarLocationIpAddress(FeederGlimpseSonarLocationIpAddress copyFrom)
    {
      _changeDate = copyFrom._changeDate;
      _id = copyFrom._id;
      ObjectUtility.Clone(copyFrom._ipRangeEndBytes, out _ipRangeEndBytes);
      ObjectUtility.Clone(copyFrom._ipRangeStartBytes, out _ipRangeStartBytes);
      ObjectUtility.Clone(copyFrom._internalIpRangeEndBytes, out _internalIpRangeEndBytes);
      ObjectUtility.Clone(copyFrom._internalIpRangeStartBytes, out _internalIpRangeStartBytes);
      _cidrBits = copyFrom._cidrBits;
      _cidrBitsInternal = copyFrom._cidrBitsInternal;
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Validate IpRangeStart and IpRangeEnd by converting them to bytes and ensuring that they are consistent with respect to one another.
    /// </summary>
    /// <param name="ipRangeStartString">Start of the Ip address range.</param>
    /// <param name="ipRangeEndString">End of the Ip address range.</param>
    /// <param name="ipRangeStartBytes">Output. Equivalent bytes for ipRangeStartString.</param>
    /// <param name="ipRangeEndBytes">Output. Equivalent bytes for ipRangeEndString.</param>
    /// <param name="cidrBits">Ouput. If endString is null, the number of bits that represent CIDR scope.</param>
    private static void ValidateIpAddresses(string ipRangeStartString, string ipRangeEndString, out byte[] ipRangeStartBytes, out byte[] ipRangeEndBytes, out byte cidrBits)
    {
      // A null start has two outcomes: a null end gives null bytes and a prefix length of 0 (an
      // unrestricted range), while a non-null end throws, because a range cannot have an end
      // without a start.
      if (ipRangeStartString != null)
      {
        // The utility parses both strings and sets the bytes and prefix length. The family check
        // that follows is applied to its result for the start address only.
        IPAddressUtility.ValidateIpAddresses(ipRangeStartString, ipRangeEndString, out ipRangeStartBytes, out ipRangeEndBytes, out cidrBits);
        if (!IPAddressUtility.IsIPAddressv4(ipRangeStartBytes) && !IPAddressUtility.IsIPAddressv6(ipRangeStartBytes))
          throw new InvalidDataException("IP address must be either IPv4 or IPv6: " + ipRangeStartString + ".");
      }
      else
      {
        if (ipRangeEndString != null)
        {
          throw new InvalidDataException("IP address range must contain a start: " + ipRangeEndString + ".");
        }
        ipRangeStartBytes = null;
        ipRangeEndBytes = null;
        cidrBits = 0;
      }
    }
    #endregion

    #region Implementations
    #region ICloneable
    /// <summary>
    /// Returns a new instance built by the copy constructor rather than a memberwise copy.
    /// </summary>
    public object Clone()
    {
      return new FeederGlimpseSonarLocationIpAddress(this);
    }
    #endregion

    #region IBinaryReaderWriter
    /// <summary>
    /// The base class writes its own data first and this object's BSON follows, so Read must
    /// consume the stream in that same order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      this.WriteBson(writer, true);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      this.ReadBson(reader, true);
    }
    #endregion
    #region IJsonReaderWriterDictionary
    /// <summary>
    /// Absent ranges are passed through as null arrays; the range bytes and the CIDR byte are
    /// written under separate keys for the external and internal range.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      var serializer = new JsonSerializationBuilder(writer);
      serializer.AddEntry(JsonKeyChangeDate, _changeDate)
        .AddEntry(JsonKeyId, _id)
        .AddEntry(JsonKeyIpRangeEndBytes, _ipRangeEndBytes)
        .AddEntry(JsonKeyIpRangeStartBytes, _ipRangeStartBytes)
        .AddEntry(JsonKeyCidrBits, _cidrBits)
        .AddEntry(JsonKeyInternalIpRangeEndBytes, _internalIpRangeEndBytes)
        .AddEntry(JsonKeyInternalIpRangeStartBytes, _internalIpRangeStartBytes)
        .AddEntry(JsonKeyCidrBitsInternal, _cidrBitsInternal)
        ;
    }
    /// <summary>
    /// Reads back the keys that Write produces; Version is not read here, so it comes only from
    /// whatever the base class sets.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      var deserializer = new JsonDeserializer(reader);
      _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
      _id = deserializer.GetInt(JsonKeyId);
      _ipRangeEndBytes = deserializer.GetBinary(JsonKeyIpRangeEndBytes);
      _ipRangeStartBytes = deserializer.GetBinary(JsonKeyIpRangeStartBytes);
      _cidrBits = deserializer.GetByte(JsonKeyCidrBits);
      _internalIpRangeEndBytes = deserializer.GetBinary(JsonKeyInternalIpRangeEndBytes);
      _internalIpRangeStartBytes = deserializer.GetBinary(JsonKeyInternalIpRangeStartBytes);
      _cidrBitsInternal = deserializer.GetByte(JsonKeyCidrBitsInternal);
    }
    #endregion

    #region IMonitorContent
    /// <summary>
    /// Builds an HTML table of key/value rows. The start address shows a "/bits" suffix only when
    /// the prefix is shorter than the address, and end rows appear only when both start and end are
    /// set.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var result = new HtmlWriter();

      result.TableKeyValueRecord("Version", this.Version);
      result.TableKeyValueRecord(JsonKeyId, _id);

      IPAddress ipAddress;
      if (_ipRangeStartBytes != null)
      {
        ipAddress = new IPAddress(_ipRangeStartBytes);
        // Example: a 4-byte start gives 32 bits, so a prefix of 24 shows "a.b.c.d/24" and a prefix
        // of 32 shows the bare address; a prefix of 0 still satisfies 0 < 32 and prints "/0".
        result.TableKeyValueRecord("Ip-Range-Start", _cidrBits < _ipRangeStartBytes.Length * 8 ? $"{ipAddress}/{_cidrBits}" : ipAddress.ToString());
        if (_ipRangeEndBytes != null)
          result.TableKeyValueRecord("Ip-Range-End", new IPAddress(_ipRangeEndBytes));
      }
      if (_internalIpRangeStartBytes != null)
      {
        ipAddress = new IPAddress(_internalIpRangeStartBytes);
        result.TableKeyValueRecord("Internal-Ip-Range-Start", _cidrBitsInternal < _internalIpRangeStartBytes.Length * 8 ? $"{ipAddress}/{_cidrBitsInternal}" : ipAddress.ToString());
        if (_internalIpRangeEndBytes != null)
          result.TableKeyValueRecord("Internal-Ip-Range-End", new IPAddress(_internalIpRangeEndBytes));
      }

      // The label states UTC, but the value is written as stored, with no conversion here.
      result.TableKeyValueRecord("Change-Date (UTC)", _changeDate);

      return result.ToString();
    }

    #endregion
    #region IMonitorHeaderPivoted
    /// <summary>
    /// Opens a table and writes only the header row; the five columns must stay in the same order
    /// as the cells written by GetMonitorContentPivoted.
    /// </summary>
    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      var result = new HtmlWriter();

      result
        .Table()
          .Tr()
            .Th(JsonKeyId)
            .Th("Ip-Range-Start")
            .Th("Ip-Range-End")
            .Th("Internal-Ip-Range-Start")
            .Th("Internal-Ip-Range-End")
          .TrEnd();

      return result.ToString();
    }
    #endregion
    #region IMonitorContentPivoted
    /// <summary>
    /// Writes one table row in the header's column order. Absent values become "&amp;nbsp;" so the
    /// cell still renders, and here the "/bits" suffix appears whenever the prefix is above 0,
    /// unlike the key/value view.
    /// </summary>
    public string GetMonitorContentPivoted(MonitorFormat format)
    {
      var result = new HtmlWriter();

      IPAddress ipAddressIpRangeStart = _ipRangeStartBytes != null ? new IPAddress(_ipRangeStartBytes) : null;
      IPAddress ipAddressInternalIpRangeStart = _internalIpRangeStartBytes != null ? new IPAddress(_internalIpRangeStartBytes) : null;

      result
        .Tr()
          .Td(_id)
          .Td(_ipRangeStartBytes != null ? _cidrBits > 0 ? $"{ipAddressIpRangeStart}/{_cidrBits}" : ipAddressIpRangeStart.ToString() : "&nbsp;")
          .Td(_ipRangeEndBytes != null ? new IPAddress(_ipRangeEndBytes).ToString() : "&nbsp;")
          .Td(_internalIpRangeStartBytes != null ? _cidrBitsInternal > 0 ? $"{ipAddressInternalIpRangeStart}/{_cidrBitsInternal}" : ipAddressInternalIpRangeStart.ToString() : "&nbsp;")
          .Td(_internalIpRangeEndBytes != null ? new IPAddress(_internalIpRangeEndBytes).ToString() : "&nbsp;")
        .TrEnd();

      return result.ToString();
    }
    #endregion

    #region IEquatable
    /// <summary>
    /// Calls base.Equals first, then compares every field, including ChangeDate and both CIDR
    /// values; the byte arrays are compared through ObjectUtility.Equals.
    /// </summary>
    public bool Equals(FeederGlimpseSonarLocationIpAddress other)
    {
      bool result = base.Equals(other)
        && _changeDate.Equals(other._changeDate)
        && _id.Equals(other._id)
        && ObjectUtility.Equals(_ipRangeStartBytes, other._ipRangeStartBytes)
        && ObjectUtility.Equals(_ipRangeEndBytes, other._ipRangeEndBytes)
        && _cidrBits.Equals(other._cidrBits)
        && ObjectUtility.Equals(_internalIpRangeStartBytes, other._internalIpRangeStartBytes)
        && ObjectUtility.Equals(_internalIpRangeEndBytes, other._internalIpRangeEndBytes)
        && _cidrBitsInternal.Equals(other._cidrBitsInternal)
        ;
      return result;
    }
    #endregion

    #region IRandomize
    /// <summary>
    /// Draws the Version first because the internal range depends on it. All four arrays are
    /// cleared so that no range from an earlier call survives when its branch is skipped.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
      _id = RandomizeUtility.RandomInt(parameters, RandomizeId);

      _ipRangeStartBytes = null;
      _ipRangeEndBytes = null;
      _internalIpRangeStartBytes = null;
      _internalIpRangeEndBytes = null;

      if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasExternalIp))
      {
        // A random boolean chooses IPv6 (16 bytes) or IPv4 (4 bytes); the end array, if any, uses
        // the same length, so start and end are always the same family.
        int length = RandomizeUtility.RandomBoolean(parameters, RandomizeIsIPv6) ? 16 : 4;
        _ipRangeStartBytes = new byte[length];
        for (int i = 0; i < length; ++i)
          _ipRangeStartBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeIpRangeStartBytes);

        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasIpRangeEnd))
        {
          _ipRangeEndBytes = new byte[length];
          for (int i = 0; i < length; ++i)
            _ipRangeEndBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeIpRangeEndBytes);
          // A generated end address replaces the CIDR form, so the prefix is zeroed; without an
          // end, a random prefix defines the range instead.
          _cidrBits = 0;
        }
        else
        {
          _cidrBits = RandomizeUtility.RandomByte(parameters, RandomizeCidrBits);
        }
      }

      // With a version above 1, an object with no external range always gets an internal one, so
      // every randomized version-2 object has at least one range; version 1 never gets an internal
      // range.
      if (1 < Version && (_ipRangeStartBytes == null || RandomizeUtility.RandomBoolean(parameters, RandomizeHasInternalIp)))
      {
        // Chooses the internal family on its own, so the internal range may differ in family from
        // the external one.
        int length = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInternalIPv6) ? 16 : 4;
        _internalIpRangeStartBytes = new byte[length];
        for (int i = 0; i < length; ++i)
          _internalIpRangeStartBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeInternalIpRangeStartBytes);

        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInternalIpRangeEnd))
        {
          _internalIpRangeEndBytes = new byte[length];
          for (int i = 0; i < length; ++i)
            _internalIpRangeEndBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeInternalIpRangeEndBytes);
          _cidrBitsInternal = 0;
        }
        else
        {
          _cidrBitsInternal = RandomizeUtility.RandomByte(parameters, RandomizeCidrBitsInternal);
        }
      }
    }
    #endregion
    #endregion

    #region IsInIpRange
    /// <summary>
    /// Is the external IP address within the range of IP address specified?
    /// </summary>
    /// <param name="ipAddressBytesExternal">Ip address to test in bytes.</param>
    /// <param name="ipAddressBytesInternal">Optional internal ip address if supported by version.</param>
    public bool IsInIpRange(byte[] ipAddressBytesExternal, byte[] ipAddressBytesInternal = null)
    {
      // With no external start the external check is skipped and counts as passing; otherwise the
      // utility tests the address against the start and either the end or the prefix.
      bool isInRange
        = _ipRangeStartBytes != null
        ? IPAddressUtility.IsInIpRange(ipAddressBytesExternal, _ipRangeStartBytes, _ipRangeEndBytes, _cidrBits)
        : true;

      // The internal address matters only when the external test passed and an internal range is
      // defined; otherwise ipAddressBytesInternal is ignored.
      if (isInRange && _internalIpRangeStartBytes != null)
      {
        // Any address longer than 4 bytes counts as IPv6. Example: an internal range of 4 bytes
        // tested with a 16-byte address gives true != false, so the result is false without
        // calling the utility.
        bool isInternalV6 = ipAddressBytesInternal is not null && ipAddressBytesInternal.Length > 4;
        isInRange = isInternalV6 == IsInternalIPv6;
        // A missing internal address fails whenever an internal range is defined, even if the
        // family comparison above happened to match.
        if (ipAddressBytesInternal is null)
          isInRange = false;
        if (isInRange)
          isInRange = IPAddressUtility.IsInIpRange(ipAddressBytesInternal, _internalIpRangeStartBytes, _internalIpRangeEndBytes, _cidrBitsInternal);
      }

      // True only when every range that is defined contains the address given for it.
      return isInRange;
    }
    #endregion
  }
}
