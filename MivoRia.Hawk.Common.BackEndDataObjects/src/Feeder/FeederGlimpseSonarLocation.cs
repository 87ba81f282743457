/*
 * Holds one sonar location record and decides whether a given address falls inside any of its IP
 * entries. The record has an id, division and sonar group ids, a name, active state, change date,
 * bit flags and a list of up to 64 IP address entries. Instances are built from a
 * GlimpseSonarLocation entity, copied, or filled from a JSON dictionary keyed by short names.
 * Binary Write and Read handle the base versioned data first and then hand the object to
 * JsonObject's BSON writer and reader. The monitor methods render the fields as HTML, either as a
 * key-value table or as one row of a pivoted table, with the IP list nested the same way.
 * Randomize fills the fields for tests and sets the version first, because the version decides
 * whether the default-location flag may be set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

///  <summary>
///  Contains GlimpseSonarLocations IP address test parameters.
///  </summary>
[Serializable]
[DataContract]
public class FeederGlimpseSonarLocation : BaseVersionedData, ICloneable, IComparable<FeederGlimpseSonarLocation>, IEquatable<FeederGlimpseSonarLocation>, IIsActive, IKey, IName, IRandomize, IMonitorHeaderContentFooterPivoted
{
// ReSharper disable UnusedMember.Local
    private const string                       ClassName = nameof(FeederGlimpseSonarLocation);
// ReSharper restore UnusedMember.Local
    public const  byte                         CurrentVersionValue                                  = 4;
    /// <summary>
    /// These keys name entries in the parameter dictionary given to Randomize and
    /// GetVersionParameters; RandomizeNameKey is also handed to ConfigParameter.SetMember by the
    /// Name setter.
    /// </summary>
    public const  string                       RandomizeVersionKey                                  = "FeederGlimpseSonarLocation.Version";
    public const  string                       RandomizeChangeDateKey                               = "FeederGlimpseSonarLocation.ChangeDate";
    public const  string                       RandomizeCountGlimpseSonarLocationIpAddressKey       = "FeederGlimpseSonarLocation.CountGlimpseSonarLocationIpAddress";
    public const  string                       RandomizeDivisionIdKey                               = "FeederGlimpseSonarLocation.DivisionId";
    public const  string                       RandomizeIdKey                                       = "FeederGlimpseSonarLocation.Id";
    public const  string                       RandomizeIsActiveKey                                 = "FeederGlimpseSonarLocation.IsActive";
    public const  string                       RandomizeIsDefaultLocationKey                        = "FeederGlimpseSonarLocation.IsDefaultLocation";
    public const  string                       RandomizeNameKey                                     = "FeederGlimpseSonarLocation.Name";
    public const  string                       RandomizeSonarGroupIdKey                             = "FeederGlimpseSonarLocation.SonarGroupId";
    /// <summary>
    /// Write and Read share these short dictionary keys, so renaming one stops Read from finding
    /// values written under the old key. The key ID is also used as a label in the monitor output.
    /// </summary>
    private const string                       JsonKeyChangeDate                                    = "CD";
    private const string                       JsonKeyDivisionId                                    = "DI";
    private const string                       JsonKeyFlags                                         = "F";
    private const string                       JsonKeyId                                            = "ID";
    private const string                       JsonKeyIsActive                                      = "A";
    private const string                       JsonKeyListIpAddress                                 = "IP";
    private const string                       JsonKeyName                                          = "N";
    private const string                       JsonKeySonarGroupId                                  = "SG";
    /// <summary>
    /// Besides randomization, the ListGlimpseSonarLocationIpAddress setter trims longer lists to
    /// this size, and AddFeederGlimpseSonarLocationIpAddress refuses items once this many are held.
    /// </summary>
    private const int MaxGlimpseSonarLocationIpAddresses                                            = 64;                   // Used only for randomization List<T> object count maximum

    /// <summary>
    /// Static parameter objects passed to RandomizeUtility together with the caller's dictionary;
    /// the version parameter is built from CurrentVersionValue.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion                        = new(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeChangeDate                     = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
    private static readonly RandomizeParameter RandomizeDivisionId                     = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
    private static readonly RandomizeParameter RandomizeId                             = new RandomizeParameter(RandomizeIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeIsActive                       = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
    private static readonly RandomizeParameter RandomizeIsDefaultLocation              = new BooleanRandomizeParameter(RandomizeIsDefaultLocationKey, 10);
    private static readonly RandomizeParameter RandomizeCountGlimpseSonarLocationIpAddress = new RandomizeParameter(RandomizeCountGlimpseSonarLocationIpAddressKey, 0, 10);
    private static readonly RandomizeParameter RandomizeName                           = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);
    private static readonly RandomizeParameter RandomizeSonarGroupId                   = new RandomizeParameter(RandomizeSonarGroupIdKey, 1, 10);

    private bool                                                        _isActive;
    private DateTime                                                    _changeDate;
    private int                                                         _divisionId;
    private int                                                         _id;
    private int                                                         _sonarGroupId;
    /// <summary>
    /// May be null. CountGlimpseSonarLocationIpAddress and both public IsIpAddressMatch overloads
    /// treat null as an empty list, and AddFeederGlimpseSonarLocationIpAddress creates the list on
    /// first use.
    /// </summary>
    private List<FeederGlimpseSonarLocationIpAddress>                   _listGlimpseSonarLocationIpAddress;
    private string                                                      _name;
    #region Properties

    /// <summary>
    /// ChangeDate has no DataMember and IsActive carries IgnoreDataMember, yet the JSON dictionary
    /// Write and Read still store both, under keys CD and A.
    /// </summary>
    public DateTime ChangeDate
    {
        get => _changeDate;
        set => _changeDate = value;
    }

    /// <summary>
    /// Returns zero for a null list, so callers can test the count without a null check.
    /// </summary>
    public int CountGlimpseSonarLocationIpAddress => _listGlimpseSonarLocationIpAddress?.Count ?? 0;

    [DataMember]
    public int DivisionId
    {
        get => _divisionId;
        set => _divisionId = value;
    }
    [DataMember]
    public int Id
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Tracks various status flags
    /// </summary>
    [DataMember]
    public Flags SonarLocationFlags { get; set; }

    /// <summary>
    /// Has no field of its own: IsDefault is bit 0 of SonarLocationFlags, so it is stored through
    /// flags entry F and compared by Equals through the flags.
    /// </summary>
    public bool IsDefault
    {
        get => HasFlag(Flags.IsDefault);
        set => SetFlag(Flags.IsDefault, value);
    }
    [DataMember]
    public string Name
    {
        get => _name;
        // Null is turned into an empty string before ConfigParameter.SetMember is called. The
        // constructors and Read assign _name directly and skip this setter.
        set => ConfigParameter.SetMember(ref _name, value ?? string.Empty, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.DefaultEmptyStringNotNull);
    }
    [DataMember]
    public List<FeederGlimpseSonarLocationIpAddress> ListGlimpseSonarLocationIpAddress
    {
        get => _listGlimpseSonarLocationIpAddress;
        set
        {
            // The list is kept by reference and trimmed in place, so the caller's own list loses
            // the extra items as well. Example: 70 items give excess 6, and RemoveRange(64, 6)
            // keeps items 0 to 63. A null or shorter list gives a negative excess and is left
            // alone.
            _listGlimpseSonarLocationIpAddress = value;

            int countGlimpseSonarLocationIpAddress = _listGlimpseSonarLocationIpAddress?.Count ?? 0;
            int excess                    = countGlimpseSonarLocationIpAddress - MaxGlimpseSonarLocationIpAddresses;
            if (excess > 0)
            {
                _listGlimpseSonarLocationIpAddress.RemoveRange(MaxGlimpseSonarLocationIpAddresses, excess);
            }
        }
    }
    [DataMember]
    public int SonarGroupId
    {
        get => _sonarGroupId;
        set => _sonarGroupId = value;
    }

    public override byte CurrentVersion => CurrentVersionValue;

    [IgnoreDataMember]
    public bool IsActive
    {
        get => _isActive;
        set => _isActive = value;
    }

    /// <summary>
    /// Boxes the integer id, so lookups by Key are lookups by Id.
    /// </summary>
    public object Key => _id;

    #endregion Properties

    public override int DictionaryCapacity => 15;

    #region Constructors
    public FeederGlimpseSonarLocation()
    {
    }
    public FeederGlimpseSonarLocation(int id)
    {
        _id = id;
    }
    /// <summary>
    /// A StatusTypeId of 0 means active. A null DivisionId or SonarGroupId becomes 0, and the
    /// entity flags are cast straight to Flags. The IP list stays null here; it can be filled
    /// through AddFeederGlimpseSonarLocationIpAddress or the list setter.
    /// </summary>
    public FeederGlimpseSonarLocation(GlimpseSonarLocation data)
    {
        _changeDate     = data.ChangeDate;
        _divisionId     = data.DivisionId.GetValueOrDefault(0);
        _id             = data.Id;
        _isActive       = data.StatusTypeId == 0;   // Active == 0
        _name           = data.Name;
        _sonarGroupId   = data.SonarGroupId.GetValueOrDefault();
        SonarLocationFlags = (Flags) data.GlimpseSonarLocationFlags;
    }
    /// <summary>
    /// Clone goes through this constructor; the IP list is produced by ObjectUtility.Clone rather
    /// than assigned directly.
    /// </summary>
    public FeederGlimpseSonarLocation(FeederGlimpseSonarLocation copyFrom)
    {
        _changeDate     = copyFrom._changeDate;
        _divisionId     = copyFrom._divisionId;
        _id             = copyFrom._id;
        _isActive       = copyFrom._isActive;
        ObjectUtility.Clone(copyFrom._listGlimpseSonarLocationIpAddress, out _listGlimpseSonarLocationIpAddress);
        _name           = copyFrom._name;
        _sonarGroupId   = copyFrom._sonarGroupId;
        SonarLocationFlags = copyFrom.SonarLocationFlags;
    }
    #endregion Constructors

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        // Delegates to RandomizeUtility, passing this class's current version and the version key.
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public int CompareTo(FeederGlimpseSonarLocation other)
    {
        // Ordering uses Id alone, while Equals compares every field, so two objects can sort as
        // equal yet not be Equal.
        int result = Id.CompareTo(other.Id);
        return result;
    }

    public bool IsDataValid()
    {
        // Id must be positive. Inactive records pass on that alone; active ones also need a
        // non-empty name and a ChangeDate other than DateTime.MinValue. Example: id 7, inactive,
        // empty name gives true; the same record marked active gives false.
        bool result =            0 <  _id                                      &&
                      (!_isActive || (!string.IsNullOrEmpty(_name)              &&      // Active instances will always have a valid name.
                                       !_changeDate.Equals(DateTime.MinValue)));        // Active instances will always have a valid ChangeDate.

        return result;
    }

    public object Clone()
    {
        return new FeederGlimpseSonarLocation(this);
    }
    /// <summary>Custom binary object that considers internal CurrentVersion for serialization</summary>
    public override void Write(BinaryWriter writer)
    {
        // The base versioned data comes before the BSON body, and Read consumes the two in the
        // same order. Changing the order on one side only misaligns the stream.
        base.Write(writer);                     // BaseVersionedData
        JsonObject.WriteBson(this, writer, true, CurrentVersion);
    }
    // BaseVersionedData overrides
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);                      // BaseVersionedData
        JsonObject.ReadBson(this, reader, true);
    }

    // JSON writer reader overrides
    #region IReaderWriter<string,JsonObject> Members

    public override void Write(IDictionary<string, JsonObject> writer)
    {
        JsonSerializationBuilder jsonSerializationBuilder = new (writer);

        // Each entry pairs a short key with a value and a default, and Read uses the same key and
        // default. Flags are written as a byte, so only flag values 1 through 8 (bits 0 to 7)
        // survive a round trip.
        jsonSerializationBuilder.AddEntry(JsonKeyChangeDate, _changeDate, default)
                                .AddEntry(JsonKeyDivisionId, _divisionId, 0)
                                .AddEntry(JsonKeyId, _id, 0)
                                .AddEntry(JsonKeyIsActive, _isActive, false)
                                .AddEntry(JsonKeyListIpAddress, _listGlimpseSonarLocationIpAddress, default)
                                .AddEntry(JsonKeyName, _name, default)
                                .AddEntry(JsonKeySonarGroupId, _sonarGroupId, 0)
                                .AddEntry(JsonKeyFlags, (byte) SonarLocationFlags, default);

    }

    /// <summary>
    /// Values are fetched by key, so the order of these lines does not matter. The defaults passed
    /// here mirror those given to AddEntry in Write.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader)             // <--- Process values quickly. Avoid TryGet... methods.
    {
        JsonDeserializer jsonDeserializer = new (reader);

        _changeDate                         = jsonDeserializer.GetDateTime(JsonKeyChangeDate, default);
        _divisionId                         = jsonDeserializer.GetInt(JsonKeyDivisionId, 0);
        _id                                 = jsonDeserializer.GetInt(JsonKeyId, 0);
        _isActive                           = jsonDeserializer.GetBool(JsonKeyIsActive);
        // The list is assigned through the out parameter, so the 64-item trim in the property
        // setter does not run here.
        jsonDeserializer.GetListWithObjects(JsonKeyListIpAddress, out _listGlimpseSonarLocationIpAddress);
        _name                               = jsonDeserializer.GetString(JsonKeyName);
        _sonarGroupId                       = jsonDeserializer.GetInt(JsonKeySonarGroupId, 0);
        SonarLocationFlags                 = (Flags) jsonDeserializer.GetByte(JsonKeyFlags, 0);
    }

    #endregion

    /// <summary>Marshals object into HTML format</summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
        // Version comes from the base class. The division and sonar group ids are shown as monitor
        // anchors to their jobs rather than as plain numbers.
        HtmlWriter htmlWriter = new ();

        htmlWriter.TableKeyValueRecord("Version", Version);
        htmlWriter.TableKeyValueRecord(JsonKeyId, _id);
        htmlWriter.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, _divisionId));
        htmlWriter.TableKeyValueRecord("Sonar-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, _sonarGroupId));
        htmlWriter.TableKeyValueRecord("Name", _name);
        htmlWriter.TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<Flags>((int) SonarLocationFlags, false, true));
        htmlWriter.TableKeyValueRecord("Change-Date (UTC)", _changeDate);

        // The IP list is nested as a pivoted sub-table only when it has entries. With three
        // entries, the row label reads "IP-Addresses (3)".
        int countGlimpseSonarLocationIpAddress = CountGlimpseSonarLocationIpAddress;
        if (0 < countGlimpseSonarLocationIpAddress)
        {
            htmlWriter.TableKeyValueRecord( $"IP-Addresses ({countGlimpseSonarLocationIpAddress})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listGlimpseSonarLocationIpAddress));
        }

        return htmlWriter.ToString();
    }

    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
        HtmlWriter htmlWriter = new ();

        // Column order must match the cells that GetMonitorContentPivoted emits, because each
        // object adds one row under this header.
        htmlWriter.Table()
                  .Tr()
                  .Th(JsonKeyId)
                  .Th("Division-ID")
                  .Th("Sonar-Group-ID")
                  .Th("Name")
                  .Th("Flags")
                  .TrEnd();

        return htmlWriter.ToString();
    }

    public string GetMonitorContentPivoted(MonitorFormat format)
    {
        HtmlWriter htmlWriter = new ();

        // Emits one row with the same five columns, in the same order, as GetMonitorHeaderPivoted.
        htmlWriter.Tr()
                  .Td(_id)
                  .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, _divisionId))
                  .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, _sonarGroupId))
                  .Td(_name)
                  .Td(EnumerationUtility.GetBitFlagsString<Flags>((int) SonarLocationFlags, false, true))
                  .TrEnd();

        return htmlWriter.ToString();
    }

    public bool Equals(FeederGlimpseSonarLocation other)
    {
        // Covers base-class equality, the list through ObjectUtility.Equals, and the flags, so a
        // difference in IsDefault alone makes two objects unequal.
        bool result =  base.Equals(other)                                                                                   &&
                      _changeDate                         .Equals(other._changeDate)                                        &&
                      _divisionId                         .Equals(other._divisionId)                                        &&
                      _id                                 .Equals(other._id)                                                &&
                      _isActive                           .Equals(other._isActive)                                          &&
                      string                              .Equals(_name        , other._name)                               &&
                      _sonarGroupId                       .Equals(other._sonarGroupId)                                      &&
                      ObjectUtility.Equals(_listGlimpseSonarLocationIpAddress, other._listGlimpseSonarLocationIpAddress)   &&
                      SonarLocationFlags.Equals(other.SonarLocationFlags)
                      ;

        return result;
    }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        // Version is drawn first because the check further down uses it to decide whether the
        // default-location flag may be set.
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

        byte version = Version;

        _changeDate             = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
        _divisionId             = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
        _id                     = RandomizeUtility.RandomInt(parameters, RandomizeId);
        _isActive               = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
        // The list size is a random byte drawn with the count parameter, and the list field is
        // replaced through the ref argument.
        RandomizeUtility.RandomizeList(ref _listGlimpseSonarLocationIpAddress, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountGlimpseSonarLocationIpAddress));
        _name                   = RandomizeUtility.RandomString(parameters, RandomizeName);
        _sonarGroupId           = RandomizeUtility.RandomInt(parameters, RandomizeSonarGroupId);
        // Flags are cleared first. IsDefault is then set only when the version is above 3 and the
        // random boolean comes up true, so a version of 3 or less always ends with no flags.
        SonarLocationFlags = 0;
        if (3 < version && RandomizeUtility.RandomBoolean(parameters, RandomizeIsDefaultLocation))
        {
            IsDefault = true;
        }
    }

    /// <summary>
    /// Specialized enhancement method intended for multiple IP addresses of (real, internal) i.e. a router on a LAN
    /// </summary>
    public bool IsIpAddressMatch(IPAddress ipAddress, IPAddress internalIpAddress = null)
    {
        bool result;
        if (CountGlimpseSonarLocationIpAddress <= 0)                         // It is not valid to have an empty list. Error in configuration.
        {
            result = false;
        }
        else
        {
            // Both public overloads reduce addresses to byte arrays so that one private loop
            // serves them both. A missing internal address is passed on as null.
            byte[]  addressBytes         = ipAddress.GetAddressBytes();
            byte[]  internalAddressBytes = internalIpAddress?.GetAddressBytes() ?? null;
            result = IsIpAddressMatch(addressBytes, internalAddressBytes);
        }

        return result;
    }
    public bool IsIpAddressMatch(IPAddressStruct ipAddress, IPAddressStruct? internalIpAddress = null)
    {
        bool result;
        if (CountGlimpseSonarLocationIpAddress <= 0)                         // It is not valid to have an empty list. Error in configuration.
        {
            result = false;
        }
        else
        {
            byte[]  addressBytes         = ipAddress        .GetAddressBytes();
            // The null-conditional on the nullable struct yields null, not bytes, when no internal
            // address is given.
            byte[]  internalAddressBytes = internalIpAddress?.GetAddressBytes() ?? null;
            result = IsIpAddressMatch(addressBytes, internalAddressBytes);
        }

        return result;
    }

    private bool IsIpAddressMatch(byte[] addressBytes, byte[] internalAddressBytes)
    {
        bool isLocationMatch = false;

        int     count     = CountGlimpseSonarLocationIpAddress;
        // Four bytes means IPv4. Any longer array, such as the 16 bytes of IPv6, is treated as
        // IPv6.
        bool    isIPv6    = addressBytes.Length > 4;

        // Entries are tested in list order, and the loop stops at the first range that contains
        // the address. Example: a 4-byte address checked against [IPv6 entry, matching IPv4 entry]
        // skips the first entry and returns true from the second.
        for (int index = 0; index < count; index++)
        {
            FeederGlimpseSonarLocationIpAddress glimpseSonarLocationIpAddress = _listGlimpseSonarLocationIpAddress[index];
            
            if (glimpseSonarLocationIpAddress.IsIPv6 == isIPv6)          // If they don't match in IP address scheme then we don't need to test the value.
            {
                isLocationMatch = glimpseSonarLocationIpAddress.IsInIpRange(addressBytes, internalAddressBytes);
                if (isLocationMatch)
                {
                    break;
                }
            }
        }

        return isLocationMatch;
    }
    public bool HasFlag(Flags flag)
    {
        // Flag values are 1-based bit positions, not masks, so flag n tests bit n-1. Example: with
        // flags 1, IsDefault (1) gives 1 & (1 << 0) = 1, which is true. Flags of 0 or below return
        // false at once.
        bool result = 0 < (int) SonarLocationFlags && 0 < ((int) SonarLocationFlags & 1L << ((int) flag - 1));

        return result;
    }

    public bool AddFeederGlimpseSonarLocationIpAddress(FeederGlimpseSonarLocationIpAddress item)
    {
        // The list is created on first add, so objects built without a list can still take items.
        _listGlimpseSonarLocationIpAddress ??= new List<FeederGlimpseSonarLocationIpAddress>();

        // Once the list holds 64 items, the method returns false and leaves the list unchanged, so
        // the 65th add is refused.
        bool result = _listGlimpseSonarLocationIpAddress.Count < MaxGlimpseSonarLocationIpAddresses;
        
        if (result)
        {
            _listGlimpseSonarLocationIpAddress.Add(item);
        }

        return result;
    }
    /// <summary>Sets the status for the flag indicated</summary>
    public void SetFlag(Flags flag, bool value)
    {
        // Flag values of 0 or below, such as None, are ignored. Example: SetFlag(IsDefault, true)
        // on flags 0 builds mask 1 << 0 = 1 and sets flags to 1; passing false afterwards clears
        // them back to 0.
        if (0 < (int) flag)
        {
            long flagValue = 1L << ((int) flag - 1);

            if (value)
            {
                SonarLocationFlags = (Flags) ((int) SonarLocationFlags | flagValue);
            }
            else
            {
                SonarLocationFlags = (Flags) ((int) SonarLocationFlags & ~flagValue);
            }
        }
    }

    /// <summary>
    /// Each member's value is a bit position counted from 1, because HasFlag and SetFlag shift by
    /// the value minus one. None (0) means no flag is set.
    /// </summary>
    public enum Flags
    {
        None                            = 0,               
        IsDefault                       = 0x0000000000000001,
    }
}
