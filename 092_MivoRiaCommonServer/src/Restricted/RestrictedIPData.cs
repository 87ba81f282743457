/*
 * Holds one access-restriction rule and decides whether an IP address, host name, application
 * type, machine or user falls under it. The rule is either an IP address with a CIDR prefix or a
 * domain, machine or user name; the three name kinds share one string field, and _restriction says
 * which one applies. Key and ToString build a pipe-separated text form whose number of fields
 * grows with Version, and ParseKey reads that form back. Binary and JSON persistence run through
 * the Write/Read overrides; from version 4 on, the binary form wraps the JSON form as BSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
namespace MivoRia.Common.Server.Restricted
{
  /// <summary>
  /// The DataMember and IgnoreDataMember attributes choose what DataContract serialization sees.
  /// The custom Read/Write overrides are separate from that and decide what is actually persisted.
  /// </summary>
  [DataContract]
  public class RestrictedIPData : BaseVersionedData, ICloneable, IComparable<RestrictedIPData>, IEquatable<RestrictedIPData>, IKey, IRandomize, ITextReaderWriter
  {

    /// <summary>
    /// The numeric value of each member is written as a byte into keys, binary records and JSON, so
    /// existing members must keep their order.
    /// </summary>
    public enum RestrictedType
    {
      IPAddressWithCidrBits,
      Domain,
      Machine,
      User
    }

    /// <summary>
    /// Version 2 adds the restriction byte, version 3 adds allowed application types, and version 4
    /// switches binary output to BSON and adds the MAC address field to the text form.
    /// </summary>
    public const byte CurrentVersionValue = 4;

    public const string ClassName = "RestrictedIPData";

    public const string RandomizeVersionKey = "RestrictedIPData.Version";

    public const string RandomizeAllowedApplicationTypeKey = "RestrictedIPData.AllowedApplicationType";

    public const string RandomizeCidrBitsKey = "RestrictedIPData.CidrBits";

    public const string RandomizeDictionaryAllowedApplicationTypeSizeKey = "RestrictedIPData.DictionaryAllowedApplicationTypeSize";

    public const string RandomizeDomainKey = "RestrictedIPData.Domain";

    public const string RandomizeIPAddressKey = "RestrictedIPData.IPAddress";

    public const string RandomizeMACAddressKey = "RestrictedIPData.MACAddress";

    public const string RandomizeRestrictionKey = "RestrictedIPData.Restriction";

    private const char SeparatorApplicationType = '-';

    private const char SeparatorField = '|';

    /// <summary>
    /// Short JSON property names used by Write and Read(IDictionary).
    /// </summary>
    private const string JsonKeyDictionaryAllowedApplicationTypes = "D";

    private const string JsonKeyRestriction = "R";

    private const string JsonKeyAddressDomainMachineOrUser = "AD";

    private const string JsonKeyMACAddress = "M";

    /// <summary>
    /// Used only by IsMatchDomainOrIPAddress. It requires at least two characters before a final
    /// dot and a 2–5 letter ending, so a single-label name such as "localhost" is rejected.
    /// </summary>
    private static readonly Regex RegexDomain = new Regex("^(\\w[\\w\\.-]+\\.[a-z]{2,5})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Validation limits for prefix lengths. The CidrBits setter picks the IPv4 or IPv6 set by
    /// address family.
    /// </summary>
    private static ConfigParameterIntegerLimits CidrBitsLimitsIPv4 = new ConfigParameterIntegerLimits(32, 1, 32);

    private static ConfigParameterIntegerLimits CidrBitsLimitsIPv6 = new ConfigParameterIntegerLimits(128, 1, 128);

    /// <summary>
    /// Unless overridden through the parameters dictionary, Randomize always produces
    /// current-version data.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("RestrictedIPData.Version", new long[1]
    {
      4L
    });

    private static readonly RandomizeParameter RandomizeAllowedApplicationType = new RandomizeParameter("RestrictedIPData.AllowedApplicationType", 1L, 18L);

    private static readonly RandomizeParameter RandomizeCidrBits = new RandomizeParameter("RestrictedIPData.CidrBits", 16L, 32L);

    private static readonly RandomizeParameter RandomizeDictionaryAllowedApplicationTypeSize = new RandomizeParameter("RestrictedIPData.DictionaryAllowedApplicationTypeSize", 3L, 6L);

    private static readonly RandomizeParameter RandomizeDomain = new EnglishStringRandomizeParameter("RestrictedIPData.Domain", RandomizeStringCase.Mixed, 8, 24);

    private static readonly RandomizeParameter RandomizeIPAddress = new RandomizeParameter("RestrictedIPData.IPAddress", 67108865L, 2147483647L);

    private static readonly RandomizeParameter RandomizeMACAddress = new RandomizeParameter("RestrictedIPData.MACAddress", 0L, 255L);

    private static readonly RandomizeParameter RandomizeRestriction = new RandomizeParameter("RestrictedIPData.Restriction", 0L, 3L);

    /// <summary>
    /// Null when the rule is not address-based. IsMatch overloads return false in that case.
    /// </summary>
    private IPAddressStruct? _ipAddress;

    /// <summary>
    /// Zero means no prefix has been set. ParseIPAddress replaces a missing or zero prefix with
    /// IPAddressUtility.GetMaxBits for the address.
    /// </summary>
    private byte _cidrBits;

    /// <summary>
    /// Holds the domain, machine or user name. Its meaning depends on _restriction, which the typed
    /// getters check before returning it.
    /// </summary>
    private string _domainMachineOrUser;

    /// <summary>
    /// Only the keys matter. Every insertion stores true, and equality, hashing and text output
    /// ignore the values.
    /// </summary>
    private Dictionary<short, bool> _dictionaryAllowedApplicationTypes;

    /// <summary>
    /// Set by the binary and JSON Read overloads and cleared by Read(TextFile). Equals compares
    /// base data only when either side has this flag.
    /// </summary>
    private bool _isReadFromBinary;

    /// <summary>
    /// Exposed only through TimestampMRU. It takes no part in Equals, hashing or any Read/Write
    /// overload.
    /// </summary>
    private DateTime _timestampMRU;

    private string _macAddress;

    private RestrictedType _restriction;
    [IgnoreDataMember]
    public System.Net.IPAddress Address
    {
      get
      {
        IPAddressStruct? ipAddress = _ipAddress;
        if (!ipAddress.HasValue)
        {
          return null;
        }
        return ipAddress.GetValueOrDefault().ToIPAddressObject();
      }
      set
      {
        _ipAddress = ((value == null) ? ((IPAddressStruct?)null) : new IPAddressStruct?(new IPAddressStruct(value)));
      }
    }


    [IgnoreDataMember]
    public IPAddressStruct? AddressStruct
    {
      get
      {
        return _ipAddress;
      }
      set
      {
        _ipAddress = value;
      }
    }

    public string AddressString
    {
      get
      {
        IPAddressStruct? ipAddress = _ipAddress;
        if (!ipAddress.HasValue)
        {
          return null;
        }
        return ipAddress.GetValueOrDefault().ToString();
      }
    }

    [DataMember]
    public string AddressWithCidrBitsString
    {
      get
      {
        if (_ipAddress == null)
        {
          return null;
        }
        return string.Format("{0}/{1}", _ipAddress, _cidrBits);
      }
      set
      {
      }
    }
    /// <summary>
    /// Setting this validates against the limits for the current address family, so the address
    /// must be assigned first. Both address constructors and ParseIPAddress follow that order.
    /// </summary>
    [IgnoreDataMember]
    public byte CidrBits
    {
      get
      {
        return _cidrBits;
      }
      set
      {
        if (!IsIPv6)
        {
          _cidrBits = CidrBitsLimitsIPv4.Validate(value);
        }
        else
        {
          _cidrBits = CidrBitsLimitsIPv6.Validate(value);
        }
      }
    }
    [IgnoreDataMember]
    public string Domain
    {
      get
      {
        // The name field is shared, so a domain getter returns null for machine or user rules even
        // though the field is filled.
        if (_restriction != RestrictedType.Domain)
        {
          return null;
        }
        return _domainMachineOrUser;
      }
      set
      {
        // The restriction is switched before the name is stored, so assigning Domain converts any
        // existing rule into a domain rule.
        _restriction = RestrictedType.Domain;
        ConfigParameter.SetMember(ref _domainMachineOrUser, value, 128, "RestrictedIPData.Domain", ConfigParameter.SetMemberOptions.TrimDotMeLowerInvariant);
      }
    }

    public string MACAddress
    {
      get
      {
        return _macAddress;
      }
      set
      {
        // Limited to 12 characters, which fits six bytes written as two hex digits each with no
        // separators, as Randomize produces.
        ConfigParameter.SetMember(ref _macAddress, value, 12, "RestrictedIPData.MACAddress", ConfigParameter.SetMemberOptions.TrimUpInvariant);
      }
    }

    [IgnoreDataMember]
    public string Machine
    {
      get
      {
        if (_restriction != RestrictedType.Machine)
        {
          return null;
        }
        return _domainMachineOrUser;
      }
      set
      {
        // Machine names use the TrimUpInvariant option, like MACAddress. Domains use
        // TrimDotMeLowerInvariant, and user names are stored with no option.
        _restriction = RestrictedType.Machine;
        ConfigParameter.SetMember(ref _domainMachineOrUser, value, 128, "RestrictedIPData.Machine", ConfigParameter.SetMemberOptions.TrimUpInvariant);
      }
    }

    public string MachineNameMACAddressKey
    {
      get
      {
        // Uses the shared name field regardless of restriction, so a domain or user rule also
        // yields a key here.
        return GetMachineNameMACAddressKey(_domainMachineOrUser, _macAddress);
      }
    }

    [IgnoreDataMember]
    public string User
    {
      get
      {
        if (_restriction != RestrictedType.User)
        {
          return null;
        }
        return _domainMachineOrUser;
      }
      set
      {
        _restriction = RestrictedType.User;
        ConfigParameter.SetMember(ref _domainMachineOrUser, value, 128, "RestrictedIPData.User", ConfigParameter.SetMemberOptions.None);
      }
    }

    public bool IsAddressCidr
    {
      get
      {
        // A rule counts as CIDR only when it has both a positive prefix and an address.
        if (0 < _cidrBits)
        {
          return _ipAddress.HasValue;
        }
        return false;
      }
    }

    public bool IsDomain
    {
      get
      {
        return Domain != null;
      }
    }

    public bool IsMachine
    {
      get
      {
        return Machine != null;
      }
    }

    public bool IsInvalid
    {
      get
      {
        // Invalid only when neither an address nor any name is present.
        if (_domainMachineOrUser == null)
        {
          return !_ipAddress.HasValue;
        }
        return false;
      }
    }

    public bool IsIPv4
    {
      get
      {
        return IPAddressUtility.IsIPAddressv4(_ipAddress);
      }
    }

    public bool IsIPv6
    {
      get
      {
        return IPAddressUtility.IsIPAddressv6(_ipAddress);
      }
    }

    public bool IsUser
    {
      get
      {
        return User != null;
      }
    }

    public Dictionary<short, bool> DictionaryAllowedApplicationTypes
    {
      get
      {
        return _dictionaryAllowedApplicationTypes;
      }
      set
      {
        _dictionaryAllowedApplicationTypes = value;
      }
    }

    /// <summary>
    /// Returns 0 for both a null and an empty dictionary. Callers treat those two cases alike.
    /// </summary>
    public int CountAllowedApplicationTypes
    {
      get
      {
        return _dictionaryAllowedApplicationTypes?.Count ?? 0;
      }
    }

    public DateTime TimestampMRU
    {
      get
      {
        return _timestampMRU;
      }
      set
      {
        _timestampMRU = value;
      }
    }

    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    public object Key
    {
      get
      {
        StringBuilder stringBuilder = new StringBuilder();
        if (base.Version > 1)
        {
          stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}|", (byte)_restriction);
        }
        stringBuilder.Append(ToStringAddressDomainMachineOrUser());
        return stringBuilder.ToString();
      }
    }

    public RestrictedIPData()
    {
    }

    public RestrictedIPData(System.Net.IPAddress ipAddress, byte cidrBits)
    {
      // Assigns the field directly and then goes through the CidrBits setter, so the prefix is
      // validated against the family of the address just stored.
      _ipAddress = ((ipAddress == null) ? ((IPAddressStruct?)null) : new IPAddressStruct?(new IPAddressStruct(ipAddress)));
      CidrBits = cidrBits;
    }

    public RestrictedIPData(IPAddressStruct ipAddress, byte cidrBits)
    {
      _ipAddress = ipAddress;
      CidrBits = cidrBits;
    }

    public RestrictedIPData(string data)
    {
      // Passes doClear false because a new instance has nothing to reset. Text that is not an IP
      // address becomes a domain rule.
      Parse(data, doClear: false);
    }

    public RestrictedIPData(RestrictedType restriction, string domainMachineOrUser, string macAddress = null)
    {
      switch (restriction)
      {
      // Any value other than Machine or User, including IPAddressWithCidrBits, is treated as a
      // domain name.
      case RestrictedType.Domain:
      default:
        Domain = domainMachineOrUser;
        break;

      case RestrictedType.Machine:
        Machine = domainMachineOrUser;
        // The MAC address is kept only for machine rules and only when it is non-empty.
        if (!string.IsNullOrEmpty(macAddress))
        {
          MACAddress = macAddress;
        }
        break;

      case RestrictedType.User:
        User = domainMachineOrUser;
        break;
      }
    }

    public RestrictedIPData(RestrictedIPData copyFrom)
    {
      _cidrBits = copyFrom._cidrBits;
      _ipAddress = copyFrom._ipAddress;
      _domainMachineOrUser = copyFrom._domainMachineOrUser;
      _macAddress = copyFrom._macAddress;
      _restriction = copyFrom._restriction;
      // Builds a new dictionary so the copy and the source never share one. A null or empty source
      // dictionary leaves the copy's dictionary null.
      if (0 < copyFrom.CountAllowedApplicationTypes)
      {
        _dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();
        foreach (short key in copyFrom._dictionaryAllowedApplicationTypes.Keys)
        {
          _dictionaryAllowedApplicationTypes.Add(key, value: true);
        }
      }
    }

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "RestrictedIPData.Version");
    }

    public static bool IsEqualDictionaryAllowedApplicationTypes(Dictionary<short, bool> dict1, Dictionary<short, bool> dict2)
    {
      // Null counts as size 0, so a null dictionary equals an empty one.
      int num = dict1?.Count ?? 0;
      int num2 = dict2?.Count ?? 0;
      bool result = num == num2;
      if (result && 0 < num)
      {
        // With equal counts and unique keys, finding every key of dict1 in dict2 proves both key
        // sets are equal. Values are not compared.
        foreach (short key in dict1.Keys)
        {
          if (!dict2.ContainsKey(key))
          {
            result = false;
            break;
          }
        }
      }
      return result;
    }

    public static string GetMachineNameMACAddressKey(string machineName, string macAddress, bool forceToUpper = false)
    {
      // Without forceToUpper the case is left untouched, e.g. "pc01" and "aabb" give "pc01:aabb".
      // A missing MAC returns just the machine name, which may be null.
      if (!forceToUpper)
      {
        if (!string.IsNullOrEmpty(macAddress))
        {
          return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", machineName, ':', macAddress);
        }
        return machineName;
      }
      if (!string.IsNullOrEmpty(macAddress))
      {
        // The forced form never returns null: a null machine name becomes an empty string before
        // upper-casing.
        return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", (machineName ?? string.Empty).ToUpperInvariant(), ':', macAddress.ToUpperInvariant());
      }
      return (machineName ?? string.Empty).ToUpperInvariant();
    }

    /// <summary>
    /// Ordering and text output come from ToString, so they change with Version.
    /// </summary>
    public int CompareTo(RestrictedIPData other)
    {
      // Ordinal comparison ignoring case, so keys that differ only in letter case sort as equal.
      return string.Compare(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Address, prefix, name, restriction and MAC are combined with the usual multiply-by-31
        // chaining. Overflow wraps because of the unchecked block.
        int hash = AddressString?.GetHashCode() ?? 0;
        hash = hash * 31 + _cidrBits.GetHashCode();
        hash = hash * 31 + (_domainMachineOrUser?.GetHashCode() ?? 0);
        hash = hash * 31 + (int)_restriction;
        hash = hash * 31 + (_macAddress?.GetHashCode() ?? 0);
        int keys = 0;
        if (_dictionaryAllowedApplicationTypes != null)
        {
          // Key hashes are summed so the result does not depend on dictionary order, matching the
          // order-free comparison in Equals.
          foreach (short key in _dictionaryAllowedApplicationTypes.Keys)
          {
            keys += key.GetHashCode();
          }
        }
        return hash * 31 + keys;
      }
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(Key);
      if (base.Version > 2)
      {
        stringBuilder.Append(ToStringAdditionalInfo());
      }
      return stringBuilder.ToString();
    }

    public object Clone()
    {
      return new RestrictedIPData(this);
    }

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      // The address or name goes out as its text form under "AD". Read(IDictionary) turns it back
      // into the typed fields using the "R" value.
      new JsonSerializationBuilder(writer).AddEntryAsList("D", _dictionaryAllowedApplicationTypes).AddEntry("R", (int)_restriction).AddEntry("AD", ToStringAddressDomainMachineOrUser())
        .AddEntry("M", _macAddress);
    }

    public override void Read(IDictionary<string, JsonObject> reader)
    {
      JsonDeserializer jsonDeserializer = new JsonDeserializer(reader);
      _isReadFromBinary = true;
      _restriction = (RestrictedType)jsonDeserializer.GetByte("R", 0);
      string data = jsonDeserializer.GetString("AD");
      jsonDeserializer.GetDictionaryFromList("D", ref _dictionaryAllowedApplicationTypes);
      _macAddress = jsonDeserializer.GetString("M");
      ParseAddressDomainMachineOrUser(data);
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      byte version = base.Version;
      // From version 4 on, the record body is the JSON form from Write(IDictionary) stored as
      // BSON, and the legacy field layout below is skipped.
      if (version > 3)
      {
        JsonObject.WriteBson(this, writer, writeAssemblyStats: true);
        return;
      }
      // The legacy layout is the restriction byte (version 2 and up), the address or name string,
      // the dictionary (version 3 and up), and an end-of-record marker. Read(BinaryReader) must
      // consume the same fields in the same order.
      if (version > 1)
      {
        writer.Write((byte)_restriction);
      }
      BinaryFileUtility.WriteVarString1(writer, ToStringAddressDomainMachineOrUser());
      if (version > 2)
      {
        BinaryFileUtility.WriteDictionary(writer, _dictionaryAllowedApplicationTypes);
      }
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public void Write(TextFile writer)
    {
      writer.WriteNextField(ToString());
    }

    public override void Read(BinaryReader reader)
    {
      // The flag is set before base.Read, so it applies whichever branch follows.
      _isReadFromBinary = true;
      base.Read(reader);
      byte version = base.Version;
      if (version > 3)
      {
        JsonObject.ReadBson(this, reader, isVariableLength: true);
        return;
      }
      // Only the legacy branch resets fields here, so a version-1 record leaves the restriction at
      // IPAddressWithCidrBits and falls back to Parse.
      Clear();
      if (version > 1)
      {
        // The restriction must be known before the following string is parsed, because
        // ParseAddressDomainMachineOrUser switches on it.
        _restriction = (RestrictedType)reader.ReadByte();
      }
      string data = null;
      BinaryFileUtility.ReadVarString1(reader, out data);
      ParseAddressDomainMachineOrUser(data);
      if (version > 2)
      {
        BinaryFileUtility.ReadDictionary(reader, out _dictionaryAllowedApplicationTypes);
      }
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public void Read(TextFile reader)
    {
      _isReadFromBinary = false;
      string key = reader.ReadNextField();
      // The field holds the full ToString text, so ParseKey restores restriction, application
      // types and MAC as the Version allows.
      ParseKey(key);
    }

    public override string GetMonitorHeader(MonitorFormat format)
    {
      return HtmlUtility.Table();
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter htmlWriter = new HtmlWriter();
      htmlWriter.Tr().Td().Nobr(ToString())
        .TdEnd()
        .TrEnd();
      return htmlWriter.ToString();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as RestrictedIPData);
    }

    public bool Equals(RestrictedIPData other)
    {
      // Base data (such as Version) is compared only when at least one side came from a binary or
      // JSON read. Two instances built in memory compare on their rule fields alone.
      bool num = (object)other != null && (_isReadFromBinary || other._isReadFromBinary);
      bool result = (object)other != null && (!num || base.Equals(other)) && string.Equals(AddressString, other.AddressString) && _cidrBits.Equals(other._cidrBits) && string.Equals(_domainMachineOrUser, other._domainMachineOrUser) && _restriction.Equals(other._restriction) && string.Equals(_macAddress, other._macAddress);
      if (result && !IsEqualDictionaryAllowedApplicationTypes(_dictionaryAllowedApplicationTypes, other._dictionaryAllowedApplicationTypes))
      {
        result = false;
      }
      return result;
    }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Clear();
      // The version is drawn first because it decides which of the fields below are filled.
      base.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      byte version = base.Version;
      if (version > 1)
      {
        // Before version 2 the restriction stays at IPAddressWithCidrBits from Clear, so older
        // versions always produce address rules.
        _restriction = (RestrictedType)RandomizeUtility.RandomByte(parameters, RandomizeRestriction);
      }
      switch (_restriction)
      {
      case RestrictedType.IPAddressWithCidrBits:
        _cidrBits = RandomizeUtility.RandomByte(parameters, RandomizeCidrBits);
        _ipAddress = new IPAddressStruct(RandomizeUtility.RandomLong(parameters, RandomizeIPAddress));
        break;

      case RestrictedType.Domain:
        Domain = RandomizeUtility.RandomString(parameters, RandomizeDomain);
        break;

      case RestrictedType.Machine:
        // Machine and user names reuse the domain string parameter. They go through their own
        // setters, so the restriction stays consistent.
        Machine = RandomizeUtility.RandomString(parameters, RandomizeDomain);
        break;

      case RestrictedType.User:
        User = RandomizeUtility.RandomString(parameters, RandomizeDomain);
        break;
      }
      if (version > 2)
      {
        int num = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryAllowedApplicationTypeSize);
        _dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();
        // Repeated draws overwrite the same key, so the final count can be smaller than the drawn
        // size.
        for (int i = 0; i < num; i++)
        {
          short key = RandomizeUtility.RandomShort(parameters, RandomizeAllowedApplicationType);
          _dictionaryAllowedApplicationTypes[key] = true;
        }
        if (version > 3 && _restriction == RestrictedType.Machine)
        {
          // Six random bytes, each written as two uppercase hex digits, give a 12-character MAC.
          MACAddress = string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}", RandomizeUtility.RandomByte(parameters, RandomizeMACAddress), RandomizeUtility.RandomByte(parameters, RandomizeMACAddress), RandomizeUtility.RandomByte(parameters, RandomizeMACAddress), RandomizeUtility.RandomByte(parameters, RandomizeMACAddress), RandomizeUtility.RandomByte(parameters, RandomizeMACAddress), RandomizeUtility.RandomByte(parameters, RandomizeMACAddress));
        }
      }
    }

    public bool IsMatch(System.Net.IPAddress address)
    {
      if (!_ipAddress.HasValue || address == null)
      {
        return false;
      }
      // IPAddressUtility.IsMatch compares the stored address and the candidate using the stored
      // prefix length.
      return IPAddressUtility.IsMatch(_ipAddress.Value.GetAddressBytes(), _cidrBits, address.GetAddressBytes());
    }

    public bool IsMatch(IPAddressStruct address)
    {
      if (!_ipAddress.HasValue)
      {
        return false;
      }
      return IPAddressUtility.IsMatch(_ipAddress.Value.GetAddressBytes(), _cidrBits, address.GetAddressBytes());
    }

    public bool IsMatch(byte[] addressBytes)
    {
      if (!_ipAddress.HasValue)
      {
        return false;
      }
      return IPAddressUtility.IsMatch(_ipAddress.Value.GetAddressBytes(), _cidrBits, addressBytes);
    }

    public bool IsMatch(string domain)
    {
      if (!IsDomain || string.IsNullOrEmpty(domain))
      {
        return false;
      }
      bool result = false;
      int num = 0;
      // A cheap substring test first. Only when the rule text appears somewhere does the
      // label-by-label check run.
      int num2 = domain.IndexOf(_domainMachineOrUser, StringComparison.InvariantCultureIgnoreCase);
      int num3 = 0;
      string text = null;
      string[] array = null;
      if (0 <= num2)
      {
        array = domain.Split('.');
        num = array.Length;
        for (num3 = num - 2; num3 >= 0; num3--)
        {
          text = string.Join(".", array, num3, num - num3);
          if (text.Equals(_domainMachineOrUser, StringComparison.InvariantCultureIgnoreCase))
          {
            result = true;
            break;
          }
        }
      }
      return result;
    }

    public bool IsMatchDomainOrIPAddress(string domainOrIPAddress)
    {
      if (string.IsNullOrEmpty(domainOrIPAddress))
      {
        return false;
      }
      // Input that parses as an IP address is checked only against the address rule and never as a
      // domain.
      if (System.Net.IPAddress.TryParse(domainOrIPAddress, out var address))
      {
        return IsMatch(address);
      }
      return RegexDomain.Match(domainOrIPAddress).Success && IsMatch(domainOrIPAddress);
    }

    public bool IsApplicationTypeAllowed(short applicationTypeId)
    {
      // A null or empty dictionary means no restriction by application type, so every id is
      // allowed.
      if (_dictionaryAllowedApplicationTypes != null && _dictionaryAllowedApplicationTypes.Count != 0)
      {
        return _dictionaryAllowedApplicationTypes.ContainsKey(applicationTypeId);
      }
      return true;
    }

    public bool Parse(string data, bool doClear = true)
    {
      if (string.IsNullOrEmpty(data))
      {
        return false;
      }
      data = data.Trim();
      // Input that is not an IP address becomes a domain rule without any format check, so Parse
      // returns true for any non-empty input.
      bool num = ParseIPAddress(data, doClear);
      if (!num)
      {
        Domain = data;
        num = true;
      }
      return num;
    }

    public bool ParseKey(string key)
    {
      // Clear does not reset Version, so the current Version still decides how the address or name
      // field is interpreted below.
      Clear();
      if (string.IsNullOrEmpty(key))
      {
        return false;
      }
      bool result;
      string[] array = key.Split('|');
      int num = array.Length;
      if (2 <= num)
      {
        // A restriction field that fails to parse becomes 0, i.e. IPAddressWithCidrBits.
        byte.TryParse(array[0], out var result2);
        _restriction = (RestrictedType)result2;
        result = ParseAddressDomainMachineOrUser(array[1].Trim());
        // Application types and MAC are read only when the address or name parsed. A fourth field
        // is assigned even when it is empty.
        if (result && 2 < num)
        {
          TryParseDictionaryAllowedApplicationTypes(array[2].Trim());
          if (3 < num)
          {
            MACAddress = array[3];
          }
        }
      }
      else
      {
        // A key without a pipe is the version-1 form: the bare address or name.
        result = ParseAddressDomainMachineOrUser(key);
      }
      return result;
    }

    public void AddAllowedApplicationType(short applicationTypeId)
    {
      if (_dictionaryAllowedApplicationTypes == null)
      {
        _dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();
      }
      _dictionaryAllowedApplicationTypes[applicationTypeId] = true;
    }

    private void Clear()
    {
      _restriction = RestrictedType.IPAddressWithCidrBits;
      _ipAddress = null;
      _cidrBits = 0;
      _domainMachineOrUser = null;
      _dictionaryAllowedApplicationTypes = null;
      _macAddress = null;
    }

    private bool ParseIPAddress(string data, bool doClear)
    {
      if (doClear)
      {
        Clear();
      }
      if (string.IsNullOrEmpty(data))
      {
        return false;
      }
      bool result = false;
      int num = data.LastIndexOf('/');
      string value;
      byte result2 = 0;
      if (0 <= num)
      {
        value = data.Substring(num + 1);
        data = data.Substring(0, num);
        // Text such as "/16" with nothing before the slash is rejected outright.
        if (data.Length == 0)
        {
          return false;
        }
        byte.TryParse(value, out result2);
      }
      if (IPAddressStruct.TryParse(data, out _ipAddress))
      {
        result = true;
        _restriction = RestrictedType.IPAddressWithCidrBits;
        if (0 < result2)
        {
          // Goes through the validating setter, which can run only now that _ipAddress is set and
          // its family is known.
          CidrBits = result2;
        }
        else
        {
          _cidrBits = IPAddressUtility.GetMaxBits(_ipAddress.Value);
        }
      }
      return result;
    }

    private string ToStringAddressDomainMachineOrUser()
    {
      StringBuilder stringBuilder = new StringBuilder();
      RestrictedType restriction = _restriction;
      // Address rules without an address, and name rules with an empty name, both yield an empty
      // string.
      if (restriction == RestrictedType.IPAddressWithCidrBits)
      {
        if (_ipAddress.HasValue)
        {
          stringBuilder.Append(AddressWithCidrBitsString);
        }
      }
      else if (!string.IsNullOrEmpty(_domainMachineOrUser))
      {
        stringBuilder.Append(_domainMachineOrUser);
      }
      return stringBuilder.ToString();
    }

    private string ToStringAdditionalInfo()
    {
      StringBuilder stringBuilder = new StringBuilder();
      byte version = base.Version;
      short[] array = _dictionaryAllowedApplicationTypes?.Keys.ToArray();
      int num = array?.Length ?? 0;
      // From version 4 on, both separators are always written, so an empty type list with no MAC
      // still gives "||" and the field count stays fixed for ParseKey.
      bool flag = version > 3;
      if (0 < num || flag)
      {
        stringBuilder.Append('|');
      }
      if (0 < num)
      {
        for (int i = 0; i < num; i++)
        {
          if (0 < i)
          {
            stringBuilder.Append('-');
          }
          // Type ids are joined with '-', e.g. "1-5-12". TryParseDictionaryAllowedApplicationTypes
          // splits on the same character.
          stringBuilder.Append(array[i]);
        }
      }
      if (flag)
      {
        stringBuilder.Append('|');
        stringBuilder.Append(_macAddress);
      }
      return stringBuilder.ToString();
    }

    private void TryParseDictionaryAllowedApplicationTypes(string data)
    {
      if (string.IsNullOrEmpty(data))
      {
        return;
      }
      data = data.Trim();
      if (!string.IsNullOrEmpty(data))
      {
        string[] array = data.Split('-');
        if (array.Length != 0)
        {
          // Creates a fresh dictionary on each call. Parts that are not valid short values are
          // skipped, so "1-x-5" yields keys 1 and 5.
          _dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();
          string[] array2 = array;
          foreach (string value in array2)
          {
            if (short.TryParse(value, out var result))
            {
              _dictionaryAllowedApplicationTypes[result] = true;
            }
          }
        }
      }
    }

    private bool ParseAddressDomainMachineOrUser(string data)
    {
      bool result;
      // From version 2 on, the already-set restriction decides how the text is read. Older
      // versions have no restriction byte, so Parse guesses address first and otherwise domain.
      if (base.Version > 1)
      {
        result = true;
        switch (_restriction)
        {
        case RestrictedType.Domain:
          Domain = data;
          break;

        case RestrictedType.IPAddressWithCidrBits:
          // Only the address case can fail. The name cases store the text through their setters
          // and report success.
          result = ParseIPAddress(data.Trim(), doClear: false);
          break;

        case RestrictedType.Machine:
          Machine = data;
          break;

        case RestrictedType.User:
          User = data;
          break;
        }
      }
      else
      {
        result = Parse(data, doClear: false);
      }
      return result;
    }
  }
}
