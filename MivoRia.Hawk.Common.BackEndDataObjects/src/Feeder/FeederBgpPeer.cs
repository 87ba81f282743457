/*
 * Holds one BGP peer record for the feeder back end. It is loaded from an EF BgpPeer row, written
 * to and read from short-keyed JSON dictionaries and versioned BSON, rendered as an HTML monitor
 * table, and filled with random data by Randomize. PeerFlags drives the rest: PeerType, the
 * IsPeer*Enabled checks and IsEnabledByMonitorType all derive from it, and zero stored flags fall
 * back to DefaultPeerFlags. The MD5 password is kept only as encrypted bytes plus a key.
 * MD5Password decrypts it lazily and caches the plain text under _lockMD5Password until either
 * array is replaced.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    #region Using Directives

    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;

    #endregion

    #pragma warning disable CA1056

    /// <summary>
    /// Only members marked [DataMember] belong to the data contract; IpAddress and IpAddressStruct
    /// are ignored, so the address travels only as IpAddressString.
    /// </summary>
    [DataContract]
    public class FeederBgpPeer
        : BaseVersionedData
        , IDataValidator
        , IEquatable<FeederBgpPeer>
        , IIsActive
        , IKey
        , IName
        , IRandomize
    {
        /// <summary>
        /// Highest version this type writes and randomizes; Randomize treats versions 2, 3 and
        /// anything above 3 differently, so raising this value needs a matching branch there.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        public const string ClassName = "FeederBgpPeer";

        /// <summary>
        /// The Randomize* keys name the entries of the parameter dictionary passed to Randomize;
        /// each static RandomizeParameter below pairs one key with its default value or range.
        /// </summary>
        public const string RandomizeVersionKey = "FeederBgpPeer.Version";

        public const string RandomizeAsnKey = "FeederBgpPeer.Asn";

        public const string RandomizeMivoriaAsnKey = "FeederBgpPeer.MivoriaAsn";

        public const string RandomizeChangeDateKey = "FeederBgpPeer.ChangeDate";

        public const string RandomizeCityIdKey = "FeederBgpPeer.CityId";

        public const string RandomizeCollectorIdKey = "FeederBgpPeer.CollectorId";

        public const string RandomizeContinentIdKey = "FeederBgpPeer.ContinentId";

        public const string RandomizeCountryIdKey = "FeederBgpPeer.CountryId";

        public const string RandomizeDivisionIdKey = "FeederBgpPeer.DivisionId";

        public const string RandomizeHasCityIdKey = "FeederBgpPeer.HasCityId";

        public const string RandomizeHasCountryIdKey = "FeederBgpPeer.HasCountryId";

        public const string RandomizeHasMD5PasswordKey = "FeederBgpPeer.HasMD5Password";

        public const string RandomizeHasRegionIdKey = "FeederBgpPeer.HasRegionId";

        public const string RandomizeIdKey = "FeederBgpPeer.Id";

        public const string RandomizeIsActiveKey = "FeederBgpPeer.IsActive";

        public const string RandomizeIsIpAddressV6Key = "FeederBgpPeer.IsIpAddressV6";

        public const string RandomizeMaxV4PrefixKey = "FeederBgpPeer.MaxV4Prefix";

        public const string RandomizeMaxV6PrefixKey = "FeederBgpPeer.MaxV6Prefix";

        public const string RandomizeMD5PasswordKey = "FeederBgpPeer.MD5Password";

        public const string RandomizeNameKey = "FeederBgpPeer.Name";

        public const string RandomizePeerFlagsKey = "FeederBgpPeer.PeerFlags";

        public const string RandomizePeerTypeKey = "FeederBgpPeer.PeerType";

        public const string RandomizeRegionIdKey = "FeederBgpPeer.RegionId";

        public const string RandomizeRegistryIdKey = "FeederBgpPeer.RegistryId";

        public const string RandomizeSyntheticLocationIdKey = "FeederBgpPeer.SyntheticLocationId";

        /// <summary>
        /// JSON keys are short tokens that Write stores and Read looks up; renaming one makes data
        /// written earlier unreadable for that field.
        /// </summary>
        private const string JsonKeyAsn = "AS";

        private const string JsonKeyMivoriaAsn = "ASC";

        private const string JsonKeyChangeDate = "CD";

        private const string JsonKeyCityId = "CI";

        private const string JsonKeyCollectorId = "CL";

        private const string JsonKeyContinentId = "CT";

        private const string JsonKeyCountryId = "CO";

        private const string JsonKeyDivisionId = "D";

        private const string JsonKeyId = "ID";

        private const string JsonKeyIpAddress = "IP";

        private const string JsonKeyIsActive = "A";

        private const string JsonKeyMaxV4Prefix = "M4";

        private const string JsonKeyMaxV6Prefix = "M6";

        private const string JsonKeyMD5PasswordEncrypted = "MD";

        /// <summary>
        /// The decryption key is serialized next to the encrypted password, so both arrays are
        /// needed together to recover MD5Password.
        /// </summary>
        private const string JsonKeyMD5PasswordKey = "MDK";

        private const string JsonKeyName = "N";

        private const string JsonKeyPeerFlags = "F";

        private const string JsonKeyPeerType = "P";

        private const string JsonKeyRegionId = "RN";

        private const string JsonKeyRegistryId = "RY";

        private const string JsonKeySyntheticLocationId = "SL";

        /// <summary>
        /// Seeds the random version with CurrentVersionValue; GetVersionParameters works with the
        /// same key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeMivoriaAsn = new RandomizeParameter(RandomizeMivoriaAsnKey, 1001, 2000);

        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1L, 100L);

        private static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1, 10000);

        private static readonly RandomizeParameter RandomizeCollectorId = new RandomizeParameter(RandomizeCollectorIdKey, 1, 3);

        private static readonly RandomizeParameter RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, 1, 7);

        private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 255);

        public static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 100, 1000);

        private static readonly RandomizeParameter RandomizeHasCityId = new BooleanRandomizeParameter(RandomizeHasCityIdKey, 25);

        private static readonly RandomizeParameter RandomizeHasCountryId = new BooleanRandomizeParameter(RandomizeHasCountryIdKey, 75);

        private static readonly RandomizeParameter RandomizeHasMD5Password = new BooleanRandomizeParameter(RandomizeHasMD5PasswordKey, 25);

        private static readonly RandomizeParameter RandomizeHasRegionId = new BooleanRandomizeParameter(RandomizeHasRegionIdKey, 50);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);

        private static readonly RandomizeParameter RandomizeIsIpAddressV6 = new BooleanRandomizeParameter(RandomizeIsIpAddressV6Key, 20);

        public static readonly RandomizeParameter RandomizeMaxV4Prefix = new RandomizeParameter(RandomizeMaxV4PrefixKey, 100000, 1000000);

        public static readonly RandomizeParameter RandomizeMaxV6Prefix = new RandomizeParameter(RandomizeMaxV6PrefixKey, 100000, 1000000);

        /// <summary>
        /// Passwords and names are random English-letter strings in mixed case, with length bounds
        /// given by the last two arguments.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMD5Password = new EnglishStringRandomizeParameter(
                RandomizeMD5PasswordKey,
                RandomizeStringCase.Mixed, 8, 16);

        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(
                RandomizeNameKey,
                RandomizeStringCase.Mixed, 8, 24);

        /// <summary>
        /// Flag range runs from DefaultPeerFlags up to the combination of the four named flags,
        /// cast to int because RandomInt draws integers.
        /// </summary>
        private static readonly RandomizeParameter RandomizePeerFlags = new RandomizeParameter(RandomizePeerFlagsKey, (int)DefaultPeerFlags, (int)(AvailableBgpPeerFlags.Basic | AvailableBgpPeerFlags.Standard | AvailableBgpPeerFlags.StandardIPv4 | AvailableBgpPeerFlags.StandardIPv6));

        /// <summary>
        /// Bounded by the enum values IPv4 and Both; only the version-2 branch of Randomize draws
        /// from it, then maps the result through ConvertPeerTypeToPeerFlags.
        /// </summary>
        private static readonly RandomizeParameter RandomizePeerType = new RandomizeParameter(RandomizePeerTypeKey, (int)AvailableBgpPeerType.IPv4, (int)AvailableBgpPeerType.Both);

        private static readonly RandomizeParameter RandomizeRegionId = new RandomizeParameter(RandomizeRegionIdKey, 1, 10);

        private static readonly RandomizeParameter RandomizeRegistryId = new RandomizeParameter(RandomizeRegistryIdKey, 1, 255);

        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 2000);

        /// <summary>
        /// One shared encryptor serves both the decryption in MD5Password and the encryption in
        /// Randomize.
        /// </summary>
        private static EncryptUtility EncryptSymmetricRijndael = new(EncryptUtility.Choice.Symmetric_Rijndael_256);

        /// <summary>
        /// Initial value of _peerFlags and the fallback the PeerFlags getter returns whenever the
        /// stored flags are zero.
        /// </summary>
        internal const AvailableBgpPeerFlags DefaultPeerFlags = AvailableBgpPeerFlags.Standard | AvailableBgpPeerFlags.StandardIPv4;

        private AvailableBgpPeerFlags _peerFlags = DefaultPeerFlags;

        private bool _isActive;

        private byte _collectorId;

        private byte _continentId;

        private byte _registryId;

        private byte[] _md5PasswordEncrypted;

        private byte[] _md5PasswordKey;

        private DateTime _changeDate;

        /// <summary>
        /// Null means no address; IpAddress and IpAddressString then return null, while
        /// NodeAddressKey substitutes the default struct.
        /// </summary>
        private IPAddressStruct? _ipAddress;

        private int _id;

        private int _asn;

        private int? _cityId;

        private int? _regionId;

        private short _syntheticLocationId;

        private short? _countryId;

        private string _name;

        /// <summary>
        /// Cached plain-text password: null means not yet decrypted, an empty string means nothing
        /// could be decrypted.
        /// </summary>
        public string _md5Password;

        /// <summary>
        /// Guards both the lazy fill in MD5Password and the cache reset in the two byte-array
        /// setters.
        /// </summary>
        public object _lockMD5Password = new();

        public FeederBgpPeer()
        {
        }

        /// <summary>
        /// Sets only the id; every other field keeps its default, and PeerFlags already reads as
        /// DefaultPeerFlags.
        /// </summary>
        public FeederBgpPeer(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Copies a database row; MivoriaAsn, DivisionId, PeerFlags, the prefix limits and Name go
        /// through their properties, so Name passes through the same SetMember call as any other
        /// assignment.
        /// </summary>
        public FeederBgpPeer(DataObjectsEF.BgpPeer data)
        {
            _asn = data.AsnId;
            MivoriaAsn = data.MivoriaAsnId;
            _changeDate = data.ChangeDate;
            _cityId = data.CityId;
            _collectorId = data.CollectorId;
            _continentId = data.ContinentId;
            _countryId = data.CountryId;
            DivisionId = data.DivisionId;
            _id = data.Id;
            // The Boolean result of TryParse is discarded; _ipAddress holds whatever the parse
            // wrote to its out parameter.
            IPAddressStruct.TryParse(data.IpAddress, out _ipAddress);
            // IsActive is true only for the Active status; every other StatusTypeId maps to false.
            _isActive = AvailableStatusType.Active == (AvailableStatusType)data.StatusTypeId;
            // The raw bit field is cast straight to the enum; a zero value is stored as zero but
            // later reads as DefaultPeerFlags through the getter.
            PeerFlags = (AvailableBgpPeerFlags)data.BgpPeerBitFlags;
            MaxV4Prefix = data.MaxV4Prefix;
            MaxV6Prefix = data.MaxV6Prefix;
            // The password arrays are assigned to the fields directly, not through the setters; on
            // a new object the cache is still null, so MD5Password decrypts them on first use.
            _md5PasswordEncrypted = data.MD5Password;
            _md5PasswordKey = data.MD5PasswordKey;
            Name = data.Name;
            // RegionId is taken from the row's StateId column.
            _regionId = data.StateId;
            _registryId = data.RegistryId;
            _syntheticLocationId = data.SyntheticLocationId;
        }

        [DataMember]
        public int Asn
        {
            get => _asn;
            set => _asn = value;
        }

        [DataMember]
        public long? MivoriaAsn { get; set; }

        [DataMember]
        public DateTime ChangeDate
        {
            get => _changeDate;
            set => _changeDate = value;
        }

        [DataMember]
        public int? CityId
        {
            get => _cityId;
            set => _cityId = value;
        }

        [DataMember]
        public byte CollectorId
        {
            get => _collectorId;
            set => _collectorId = value;
        }

        [DataMember]
        public byte ContinentId
        {
            get => _continentId;
            set => _continentId = value;
        }

        [DataMember]
        public short? CountryId
        {
            get => _countryId;
            set => _countryId = value;
        }

        [DataMember]
        public int? DivisionId { get; set; }

        [DataMember]
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// All four checks read the PeerFlags getter, so a peer with zero stored flags reports
        /// whatever DefaultPeerFlags contains, such as Standard and StandardIPv4 enabled.
        /// </summary>
        public bool IsPeerBasicEnabled => 0 < (PeerFlags & AvailableBgpPeerFlags.Basic);

        public bool IsPeerIPv4Enabled => 0 < (PeerFlags & AvailableBgpPeerFlags.StandardIPv4);

        public bool IsPeerIPv6Enabled => 0 < (PeerFlags & AvailableBgpPeerFlags.StandardIPv6);

        public bool IsPeerStandardEnabled => 0 < (PeerFlags & AvailableBgpPeerFlags.Standard);

        /// <summary>
        /// Shares _ipAddress with IpAddressString and IpAddressStruct; it is converted on every get
        /// and set rather than stored as an IPAddress.
        /// </summary>
        [IgnoreDataMember]
        public IPAddress IpAddress
        {
            get => _ipAddress?.ToIPAddressObject();
            set => _ipAddress = IPAddressStruct.FromIPAddress(value);
        }

        [DataMember]
        public string IpAddressString
        {
            get => _ipAddress?.ToString();
            // Parses through TryParse and ignores the result, so assigning text replaces
            // _ipAddress with whatever the parse produced.
            set => IPAddressStruct.TryParse(value, out _ipAddress);
        }

        [IgnoreDataMember]
        public IPAddressStruct? IpAddressStruct
        {
            get => _ipAddress;
            set => _ipAddress = value;
        }

        [DataMember]
        public int MaxV4Prefix { get; set; }

        [DataMember]
        public int MaxV6Prefix { get; set; }

        /// <summary>
        /// Decrypts at most once per change of the encrypted bytes or key. Without both arrays, or
        /// when decryption yields null, it caches and returns an empty string, so callers never
        /// receive null.
        /// </summary>
        public string MD5Password
        {
            get
            {
                string rv = null;

                // The whole check, decrypt and store sequence runs under the lock, so two readers
                // cannot both decrypt and a setter cannot clear the cache between the check and
                // the read.
                lock (_lockMD5Password)
                {
                    if (_md5Password is null)
                    {
                        if (MD5PasswordEncrypted is not null && MD5PasswordKey is not null)
                        {
                            _md5Password = EncryptSymmetricRijndael.DecryptString(MD5PasswordEncrypted, MD5PasswordKey);
                        }

                        if (_md5Password is null)
                        {
                            _md5Password = string.Empty;
                        }
                    }

                    rv = _md5Password;
                }

                return rv;
            }
        }

        /// <summary>
        /// Not a DataMember, so the data contract leaves it out; the JSON and BSON paths still
        /// carry it under MD.
        /// </summary>
        public byte[] MD5PasswordEncrypted
        {
            get => _md5PasswordEncrypted;
            // The new bytes are stored first; clearing the cache afterwards forces the next
            // MD5Password read to decrypt with the new value.
            set
            {
                _md5PasswordEncrypted = value;

                lock (_lockMD5Password)
                {
                    _md5Password = null;
                }
            }
        }

        public byte[] MD5PasswordKey
        {
            get => _md5PasswordKey;
            set
            {
                // Same reset as MD5PasswordEncrypted: any key change discards the cached plain
                // text.
                _md5PasswordKey = value;

                lock (_lockMD5Password)
                {
                    _md5Password = null;
                }
            }
        }

        [DataMember]
        public string Name
        {
            get => _name;
            // Goes through ConfigParameter.SetMember with a 255 limit plus the Trim and
            // newline-to-space options; IsDataValid and Equals see only what SetMember stored.
            set => ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.ConvertNewLineToSpace);
        }

        /// <summary>
        /// Identifies a peer by synthetic location and address; a missing address becomes
        /// default(IPAddressStruct), so all address-less peers at one location share a key.
        /// </summary>
        public (short syntheticLocationId, IPAddressStruct ipAddress) NodeAddressKey
        {
            get
            {
                return GetNodeAddressKey(_syntheticLocationId, _ipAddress.GetValueOrDefault());
            }
        }

        [DataMember]
        public AvailableBgpPeerFlags PeerFlags
        {
            // Zero stored flags read as DefaultPeerFlags; for example, Read of an F entry of 0
            // stores 0, and every derived check then uses Standard | StandardIPv4.
            get => 0 < _peerFlags ? _peerFlags : DefaultPeerFlags;
            set => _peerFlags = value;
        }

        [DataMember]
        public AvailableBgpPeerType PeerType
        {
            // Derived from the flags only: without StandardIPv6 the type is IPv4 even when
            // StandardIPv4 is also absent; with IPv6 and without IPv4 it is IPv6; with both it is
            // Both.
            get
            {
                if (!IsPeerIPv6Enabled)
                {
                    return AvailableBgpPeerType.IPv4;
                }
                else if (!IsPeerIPv4Enabled)
                {
                    return AvailableBgpPeerType.IPv6;
                }

                return AvailableBgpPeerType.Both;
            }
        }

        [DataMember]
        public int? RegionId
        {
            get => _regionId;
            set => _regionId = value;
        }

        [DataMember]
        public byte RegistryId
        {
            get => _registryId;
            set => _registryId = value;
        }

        [DataMember]
        public short SyntheticLocationId
        {
            get => _syntheticLocationId;
            set => _syntheticLocationId = value;
        }

        #region Overrides of BaseVersionedData

        /// <summary>
        /// Write(BinaryWriter) passes the same constant to WriteBson, so both report one version.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 23;

        #endregion Overrides of BaseVersionedData

        #region IIsActive Members

        [DataMember]
        public bool IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }

        #endregion IIsActive Members

        #region IKey Members

        /// <summary>
        /// The key is the boxed integer id, so keyed lookups depend on Id being set.
        /// </summary>
        public object Key => _id;

        #endregion IKey Members

        /// <summary>
        /// Passes this class's CurrentVersionValue and RandomizeVersionKey to
        /// RandomizeUtility.GetVersionParameters along with the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Static form of NodeAddressKey, so callers can build the same tuple from a node id and an
        /// address without a peer instance.
        /// </summary>
        public static (short syntheticLocationId, IPAddressStruct ipAddress) GetNodeAddressKey(short nodeId, IPAddressStruct addr)
        {
            return (nodeId, addr);
        }

        /// <summary>
        /// Always includes Standard and adds the address-family flags for the type; an unrecognised
        /// value is treated like IPv4. Example: IPv6 gives Standard | StandardIPv6, which PeerType
        /// maps back to IPv6.
        /// </summary>
        public static AvailableBgpPeerFlags ConvertPeerTypeToPeerFlags(AvailableBgpPeerType peerType)
        {
            AvailableBgpPeerFlags flags = AvailableBgpPeerFlags.Standard;

            switch (peerType)
            {
                case AvailableBgpPeerType.IPv4:
                    flags |= AvailableBgpPeerFlags.StandardIPv4;
                    break;

                case AvailableBgpPeerType.IPv6:
                    flags |= AvailableBgpPeerFlags.StandardIPv6;
                    break;

                case AvailableBgpPeerType.Both:
                    flags |= AvailableBgpPeerFlags.StandardIPv4 | AvailableBgpPeerFlags.StandardIPv6;
                    break;

                default:
                    flags |= AvailableBgpPeerFlags.StandardIPv4;
                    break;
            }

            return flags;
        }

        /// <summary>
        /// True when any bit of flagsToCheck is set in flags, not only when all of them are.
        /// </summary>
        public static bool HasPeerFlag(AvailableBgpPeerFlags flags, AvailableBgpPeerFlags flagsToCheck)
        {
            return 0 < (flags & flagsToCheck);
        }

        /// <summary>
        /// Valid means a positive id and a non-empty name; no other field is checked.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id && !string.IsNullOrEmpty(_name);
        }

        #region Serialization Members

        /// <summary>
        /// Writes every field under its short key. Flags come from _peerFlags, so a stored zero
        /// stays zero, while P holds the PeerType derived through the getter and is never read back
        /// by Read.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder serializer = new(writer);

            serializer.AddEntry(JsonKeyId, _id)
                      .AddEntry(JsonKeyName, _name)
                      .AddEntry(JsonKeyAsn, _asn)
                      .AddEntry(JsonKeyMivoriaAsn, MivoriaAsn)
                      .AddEntry(JsonKeyChangeDate, _changeDate)
                      .AddEntry(JsonKeyCityId, _cityId)
                      .AddEntry(JsonKeyCollectorId, _collectorId)
                      .AddEntry(JsonKeyContinentId, _continentId)
                      .AddEntry(JsonKeyCountryId, _countryId)
                      .AddEntry(JsonKeyDivisionId, DivisionId)
                      .AddEntry(JsonKeyIpAddress, _ipAddress)
                      .AddEntry(JsonKeyIsActive, _isActive)
                      .AddEntry(JsonKeyMaxV4Prefix, MaxV4Prefix)
                      .AddEntry(JsonKeyMaxV6Prefix, MaxV6Prefix)
                      .AddEntry(JsonKeyMD5PasswordEncrypted, _md5PasswordEncrypted)
                      .AddEntry(JsonKeyMD5PasswordKey, _md5PasswordKey)
                      .AddEntry(JsonKeyPeerFlags, (int)_peerFlags)
                      .AddEntry(JsonKeyPeerType, (byte)PeerType)
                      .AddEntry(JsonKeyRegionId, _regionId)
                      .AddEntry(JsonKeyRegistryId, _registryId)
                      .AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId);
        }

        /// <summary>
        /// Reads keys in the same order Write emits them. Name, MivoriaAsn, DivisionId, the
        /// prefixes, the password arrays and PeerFlags go through their setters, so Name is
        /// normalised again and the cached password is cleared.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new(reader);

            _id = deserializer.GetInt(JsonKeyId);
            Name = deserializer.GetString(JsonKeyName);
            _asn = deserializer.GetInt(JsonKeyAsn);
            MivoriaAsn = deserializer.GetLongNullable(JsonKeyMivoriaAsn);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
            _cityId = deserializer.GetIntNullable(JsonKeyCityId);
            _collectorId = deserializer.GetByte(JsonKeyCollectorId);
            _continentId = deserializer.GetByte(JsonKeyContinentId);
            _countryId = deserializer.GetShortNullable(JsonKeyCountryId);
            DivisionId = deserializer.GetIntNullable(JsonKeyDivisionId);
            _ipAddress = deserializer.GetIPAddressStructNullable(JsonKeyIpAddress, null, false);
            _isActive = deserializer.GetBool(JsonKeyIsActive);
            MaxV4Prefix = deserializer.GetInt(JsonKeyMaxV4Prefix);
            MaxV6Prefix = deserializer.GetInt(JsonKeyMaxV6Prefix);
            MD5PasswordEncrypted = deserializer.GetBinary(JsonKeyMD5PasswordEncrypted, null);
            MD5PasswordKey = deserializer.GetBinary(JsonKeyMD5PasswordKey, null);
            PeerFlags = (AvailableBgpPeerFlags)deserializer.GetInt(JsonKeyPeerFlags);
            _regionId = deserializer.GetIntNullable(JsonKeyRegionId);
            _registryId = deserializer.GetByte(JsonKeyRegistryId);
            _syntheticLocationId = deserializer.GetShort(JsonKeySyntheticLocationId);
        }

        /// <summary>
        /// Base header first, then the BSON body tagged with CurrentVersionValue;
        /// Read(BinaryReader) consumes them in the same order, so the two must change together.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        #endregion Serialization Members

        #region Implementation of IMonitorContent

        /// <summary>
        /// Builds an HTML key/value table. Related ids pass through the matching feeder job's
        /// GetMonitorAnchor, null location ids print a non-breaking space, optional fields appear
        /// only when set or positive, and the password material is shown only as byte lengths.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new();

            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord(JsonKeyId, _id);
            writer.TableKeyValueRecord("Name", _name);
            writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate));
            writer.TableKeyValueRecord("Is-Active?", _isActive);
            writer.TableKeyValueRecord("Synthetic-Location-ID", FeederSyntheticLocationJob.Instance.GetMonitorAnchor(_syntheticLocationId));
            writer.TableKeyValueRecord("IP-Address", _ipAddress);
            writer.TableKeyValueRecord("Peer-Flags", EnumerationUtility.GetBitFlagsString<AvailableBgpPeerFlags>((int)PeerFlags, false, true));
            writer.TableKeyValueRecord("Peer-Type", PeerType);
            writer.TableKeyValueRecord("ASN", FeederAsnGlobalJob.Instance.GetMonitorAnchor(_asn));
            writer.TableKeyValueRecord("City-ID", _cityId.HasValue ? FeederCountryStateCityJob.Instance.GetMonitorAnchor(_cityId.Value) : "&nbsp;");
            writer.TableKeyValueRecord("Collector-ID", _collectorId);
            // Shows the continent as the enum name followed by its raw number in brackets; an id
            // with no enum member prints its number in both places.
            writer.TableKeyValueRecord("Continent-ID", string.Format("{0} [{1}]", (AvailableContinent)_continentId, _continentId));
            writer.TableKeyValueRecord("Country-ID", _countryId.HasValue ? FeederCountryJob.Instance.GetMonitorAnchor(_countryId.Value) : "&nbsp;");
            writer.TableKeyValueRecord("Region-ID", _regionId.HasValue ? FeederCountryStateJob.Instance.GetMonitorAnchor(_regionId.Value) : "&nbsp;");
            writer.TableKeyValueRecord("Registry-ID", _registryId);
            if (MivoriaAsn.HasValue)
            {
                // MivoriaAsn is cast to int for the same ASN lookup used by the Asn row.
                writer.TableKeyValueRecord("Mivoria-ASN", FeederAsnGlobalJob.Instance.GetMonitorAnchor((int)MivoriaAsn.Value));
            }
            if (DivisionId.HasValue)
            {
                writer.TableKeyValueRecord("Division-ID", DivisionId);
            }
            if (0 < MaxV4Prefix)
            {
                writer.TableKeyValueRecord("Max-V4-Prefix", MaxV4Prefix);
            }
            if (0 < MaxV6Prefix)
            {
                writer.TableKeyValueRecord("Max-V6-Prefix", MaxV6Prefix);
            }
            if (MD5PasswordEncrypted is not null)
            {
                writer.TableKeyValueRecord("MD5-Password-Encrypted (byte-len)", MD5PasswordEncrypted.Length);
            }
            if (MD5PasswordKey is not null)
            {
                writer.TableKeyValueRecord("MD5-Password-Key (byte-len)", MD5PasswordKey.Length);
            }

            return writer.ToString();
        }

        #endregion Implementation of IMonitorContent

        #region Implementation of IEquatable<FeederBgpPeer>

        /// <summary>
        /// Compares base data and every field, but the peer flags only through PeerType, so two
        /// peers whose flags differ yet map to the same type match on that point; names compare
        /// ordinally through string.Equals.
        /// </summary>
        public bool Equals(FeederBgpPeer other)
        {
            return null != other
                   && base.Equals(other) && _id.Equals(other._id) && string.Equals(_name, other._name) && _changeDate.Equals(other._changeDate) && _isActive.Equals(other._isActive) && _asn.Equals(other._asn) && MivoriaAsn.Equals(other.MivoriaAsn) && _cityId.Equals(other._cityId) && _collectorId.Equals(other._collectorId) && _continentId.Equals(other._continentId) && _countryId.Equals(other._countryId) && DivisionId.Equals(other.DivisionId) && ObjectUtility.Equals(_ipAddress, other._ipAddress) && MaxV4Prefix.Equals(other.MaxV4Prefix) && MaxV6Prefix.Equals(other.MaxV6Prefix) && ObjectUtility.Equals(_md5PasswordEncrypted, other._md5PasswordEncrypted) && ObjectUtility.Equals(_md5PasswordKey, other._md5PasswordKey) && PeerType.Equals(other.PeerType) && _regionId.Equals(other._regionId) && _registryId.Equals(other._registryId) && _syntheticLocationId.Equals(other._syntheticLocationId);
        }

        #endregion Implementation of IEquatable<FeederBgpPeer>

        #region Randomize Members

        #region Implementation of IRandomize

        /// <summary>
        /// Draws the version first, then the core fields, then a location chain where a city forces
        /// a region and a city or region forces a country. The version-dependent fields are reset
        /// to plain defaults before the switch, so a repeat call on an older version keeps no
        /// extras from an earlier one.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _asn = RandomizeUtility.RandomInt(parameters, RandomizeAsn);
            _collectorId = RandomizeUtility.RandomByte(parameters, RandomizeCollectorId);
            _registryId = RandomizeUtility.RandomByte(parameters, RandomizeRegistryId);
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _ipAddress = RandomizeUtility.RandomIPAddressStruct(RandomizeUtility.RandomBoolean(parameters, RandomizeIsIpAddressV6));
            _continentId = RandomizeUtility.RandomByte(parameters, RandomizeContinentId);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCityId))
            {
                _cityId = RandomizeUtility.RandomInt(parameters, RandomizeCityId);
            }
            else
            {
                _cityId = null;
            }

            // A city id always brings a region id; only without one is the HasRegionId chance
            // drawn.
            if (_cityId.HasValue || RandomizeUtility.RandomBoolean(parameters, RandomizeHasRegionId))
            {
                _regionId = RandomizeUtility.RandomInt(parameters, RandomizeRegionId);
            }
            else
            {
                _regionId = null;
            }

            // A country is set whenever a city or region is, so randomized data never has a city
            // or region without a country.
            if (_cityId.HasValue || _regionId.HasValue || RandomizeUtility.RandomBoolean(parameters, RandomizeHasCountryId))
            {
                _countryId = RandomizeUtility.RandomShort(parameters, RandomizeCountryId);
            }
            else
            {
                _countryId = null;
            }

            // Reset before the version switch, so versions 0 and 1 keep default flags and none of
            // the optional fields.
            PeerFlags = AvailableBgpPeerFlags.Standard | AvailableBgpPeerFlags.StandardIPv4;
            MivoriaAsn = null;
            DivisionId = null;
            MaxV4Prefix = 0;
            MaxV6Prefix = 0;
            MD5PasswordEncrypted = null;
            MD5PasswordKey = null;
            AvailableBgpPeerType peerType;

            // Version 2 draws a PeerType and converts it to flags; version 3 and above draw raw
            // flags; only above 3 can the password, prefix limits, division and Mivoria ASN be
            // filled, and then all together.
            switch (Version)
            {
                case 0:
                case 1:
                    break;

                case 2:
                    peerType = (AvailableBgpPeerType)RandomizeUtility.RandomByte(parameters, RandomizePeerType);
                    PeerFlags = ConvertPeerTypeToPeerFlags(peerType);
                    break;

                default:
                    PeerFlags = (AvailableBgpPeerFlags)RandomizeUtility.RandomInt(parameters, RandomizePeerFlags);

                    if (3 < Version && RandomizeUtility.RandomBoolean(parameters, RandomizeHasMD5Password))
                    {
                        string password = RandomizeUtility.RandomString(parameters, RandomizeMD5Password);

                        // Encrypt returns the generated key through its out parameter; both arrays
                        // go through their setters, so MD5Password later decrypts back to this
                        // password.
                        MD5PasswordEncrypted = EncryptSymmetricRijndael.Encrypt(password, out byte[] key);
                        MD5PasswordKey = key;
                        MaxV4Prefix = RandomizeUtility.RandomInt(parameters, RandomizeMaxV4Prefix);
                        MaxV6Prefix = RandomizeUtility.RandomInt(parameters, RandomizeMaxV6Prefix);
                        DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
                        MivoriaAsn = RandomizeUtility.RandomLong(parameters, RandomizeMivoriaAsn);
                    }
                    break;
            }
        }

        #endregion Implementation of IRandomize

        /// <summary>
        /// Mtr monitors require the Basic flag, and every other monitor type requires Standard;
        /// both checks read the PeerFlags getter, so zero stored flags fall back to
        /// DefaultPeerFlags.
        /// </summary>
        public bool IsEnabledByMonitorType(AvailableMonitorType monitorType)
        {
            switch (monitorType)
            {
                case AvailableMonitorType.Mtr:
                    return IsPeerBasicEnabled;

                default:
                    return IsPeerStandardEnabled;
            }
        }

        #endregion Randomize Members
    }

    #pragma warning restore CA1056
}
