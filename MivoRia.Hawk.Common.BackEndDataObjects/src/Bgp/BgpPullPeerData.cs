/*
 * Holds one BGP peer record copied from a FeederBgpPeer, and moves it between memory and storage
 * in three forms: dictionaries with one-letter string keys, dictionaries with numbered byte keys,
 * and a binary stream that writes the base header and then the byte-keyed BSON. Every reader fills
 * the same set of fields. When PeerFlags reads as None, the readers rebuild it from an older
 * PeerType entry. Randomize builds test instances whose fields depend on the chosen version, and
 * the monitor methods render a header and one HTML row per peer, in matching column order.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// Peer record keyed, ordered and monitored by PeerId; PeerType is derived from PeerFlags,
    /// never stored on its own.
    /// </summary>
    public class BgpPullPeerData : BaseVersionedData, ICloneable, IComparable<BgpPullPeerData>, IDataValidator, IEquatable<BgpPullPeerData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// Randomize gates fields on this version: version 1 builds PeerFlags from a random
        /// PeerType, version 2 randomizes PeerFlags directly, and version 3 may also fill the
        /// password, Mivoria ASN, prefix limits and division.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "BgpPullPeerData";

        #region Randomize Parameters
        /// <summary>
        /// These static initializers refer to the key constants declared below; that works because
        /// those are compile-time constants.
        /// </summary>
        private readonly static RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The ASN range (1 to 1000) and the Mivoria ASN range (1001 to 2000) do not overlap, so
        /// random test data keeps the two apart.
        /// </summary>
        private readonly static RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 1000);
        private readonly static RandomizeParameter RandomizeMivoriaAsn = new RandomizeParameter(RandomizeMivoriaAsnKey, 1001, 2000);
        private readonly static RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        private readonly static RandomizeParameter RandomizeHasMD5Password = new BooleanRandomizeParameter(RandomizeHasMD5PasswordKey, 25);
        /// <summary>
        /// Random IP addresses are English strings of 8 to 16 characters, not real addresses;
        /// IsDataValid only requires them to be non-empty.
        /// </summary>
        private readonly static RandomizeParameter RandomizeIpAddress = new EnglishStringRandomizeParameter(RandomizeIpAddressKey, 8, 16);
        private readonly static RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);
        public readonly static RandomizeParameter RandomizeMaxV4Prefix = new RandomizeParameter(RandomizeMaxV4PrefixKey, 100000, 1000000);
        public readonly static RandomizeParameter RandomizeMaxV6Prefix = new RandomizeParameter(RandomizeMaxV6PrefixKey, 100000, 1000000);
        private readonly static RandomizeParameter RandomizeMD5Password = new EnglishStringRandomizeParameter(RandomizeMD5PasswordKey, RandomizeStringCase.AllowLower, 8, 16);
        public readonly static RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 1000);
        /// <summary>
        /// Both bounds are flag combinations cast to long, so the random value is a number in that
        /// span that Randomize casts back to AvailableBgpPeerFlags.
        /// </summary>
        private readonly static RandomizeParameter RandomizePeerFlags = new RandomizeParameter(RandomizePeerFlagsKey, (long)AvailableBgpPeerFlags.V4v6MP, (long)(AvailableBgpPeerFlags.V4Unicast | AvailableBgpPeerFlags.V4Multicast | AvailableBgpPeerFlags.V6Unicast | AvailableBgpPeerFlags.V6Multicast));
        private readonly static RandomizeParameter RandomizePeerId = new RandomizeParameter(RandomizePeerIdKey, 1, 100);
        /// <summary>
        /// Used only when Randomize produces a version 1 instance, which has no randomized
        /// PeerFlags.
        /// </summary>
        private readonly static RandomizeParameter RandomizePeerType = new RandomizeParameter(RandomizePeerTypeKey, (long)AvailableBgpPeerType.V4Only, (long)AvailableBgpPeerType.V4v6);
        #endregion Randomize Parameters

        #region Randomize Keys
        /// <summary>
        /// Each key is ClassName, a dot and the member name; these strings look up overrides in the
        /// parameters dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + "." + nameof(Version);

        public const string RandomizeAsnKey = ClassName + "." + nameof(Asn);
        public const string RandomizeMivoriaAsnKey = ClassName + "." + nameof(MivoriaAsn);
        public const string RandomizeChangeDateKey = ClassName + "." + nameof(ChangeDate);
        public const string RandomizeDivisionIdKey = ClassName + "." + nameof(DivisionId);
        /// <summary>
        /// Spelled out as a literal because no HasMD5Password member exists; it only decides
        /// whether Randomize fills the password group.
        /// </summary>
        public const string RandomizeHasMD5PasswordKey = ClassName + "." + "HasMD5Password";
        public const string RandomizeIpAddressKey = ClassName + "." + nameof(IpAddress);
        public const string RandomizeIsActiveKey = ClassName + "." + nameof(IsActive);
        public const string RandomizeMaxV4PrefixKey = ClassName + "." + nameof(MaxV4Prefix);
        public const string RandomizeMaxV6PrefixKey = ClassName + "." + nameof(MaxV6Prefix);
        public const string RandomizeMD5PasswordKey = ClassName + "." + nameof(MD5Password);
        public const string RandomizePeerFlagsKey = ClassName + "." + nameof(PeerFlags);
        public const string RandomizePeerIdKey = ClassName + "." + nameof(PeerId);
        public const string RandomizePeerTypeKey = ClassName + "." + nameof(PeerType);
        #endregion Randomize Keys

        #region Json Keys
        /// <summary>
        /// Read and Write look fields up by these one-letter keys, so changing or reusing a letter
        /// stops existing string-keyed data from reading back into the same field.
        /// </summary>
        public const string JsonKeyAsn = "N";
        public const string JsonKeyMivoriaAsn = "S";
        public const string JsonKeyChangeDate = "D";
        public const string JsonKeyDivisionId = "O";
        public const string JsonKeyIpAddress = "I";
        public const string JsonKeyIsActive = "A";
        public const string JsonKeyMaxV4Prefix = "L";
        public const string JsonKeyMaxV6Prefix = "X";
        public const string JsonKeyMD5Password = "M";
        public const string JsonKeyPeerId = "P";
        public const string JsonKeyPeerType = "T";
        public const string JsonKeyPeerFlags = "F";
        #endregion Json Keys

        #region Version 3 Byte Keys
        /// <summary>
        /// Field numbers for the byte-keyed dictionary form; each number must stay unique and keep
        /// its meaning, because Read(IDictionary{byte, JsonObject}) maps entries back to fields
        /// only by these numbers.
        /// </summary>
        public const byte ByteKeyAsn = 1;
        public const byte ByteKeyChangeDate = 2;
        public const byte ByteKeyIpAddress = 3;
        public const byte ByteKeyIsActive = 4;
        public const byte ByteKeyPeerId = 5;
        public const byte ByteKeyPeerType = 6;
        public const byte ByteKeyPeerFlags = 7;
        public const byte ByteKeyMD5Password = 8;
        public const byte ByteKeyMaxV4Prefix = 9;
        public const byte ByteKeyMaxV6Prefix = 10;
        public const byte ByteKeyDivisionId = 11;
        public const byte ByteKeyMivoriaAsn = 12;
        #endregion Version 3 Byte Keys

        // Property variables
        private string _ipAddress;

        /// <summary>
        /// Must be greater than zero for IsDataValid to pass.
        /// </summary>
        public int Asn { get; set; }

        /// <summary>
        /// Same as Asn except when peer has an MD5 password and peerflags indicates MP.  In that case,
        /// MivoRiaAsn must be an asn assigned to Mivoria.
        /// </summary>
        public long? MivoriaAsn { get; set; }

        /// <summary>
        /// DateTime.MinValue means unset; IsDataValid rejects it, and Reset restores it.
        /// </summary>
        public DateTime ChangeDate { get; internal set; }

        /// <summary>
        /// Null unless supplied by the feeder peer, a reader, or the password group in Randomize.
        /// </summary>
        public int? DivisionId { get; set; }

        /// <summary>
        /// Clone using property; maximum length is 255
        /// </summary>
        public String IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                // Passes 255 as the limit, matching the stated maximum length, and the randomize
                // key as the member's identifier.
                ConfigParameter.SetMember(ref _ipAddress, value, 255, RandomizeIpAddressKey);
            }
        }

        /// <summary>
        /// Defaults to true, as Reset also does; the readers set it true only when the stored byte
        /// is exactly 1.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Returns true if peer IPv4 are enabled
        /// </summary>
        public bool IsPeerIPv4Enabled
        {
            get
            {
                // Only the V4Unicast bit counts, so a peer flagged just V4Multicast reports IPv4
                // as not enabled.
                return 0 < (PeerFlags & AvailableBgpPeerFlags.V4Unicast);
            }
        }

        /// <summary>
        /// Returns true if peer IPv6 are enabled
        /// </summary>
        public bool IsPeerIPv6Enabled
        {
            get
            {
                // Only the V6Unicast bit counts; V6Multicast alone leaves this false.
                return 0 < (PeerFlags & AvailableBgpPeerFlags.V6Unicast);
            }
        }

        /// <summary>
        /// 0 if not used
        /// </summary>
        public int MaxV4Prefix { get; set; }
        /// <summary>
        /// 0 if not used
        /// </summary>
        public int MaxV6Prefix { get; set; }

        public string MD5Password { get; set; }

        /// <summary>
        /// Serves as Key and as the only field CompareTo uses; IsDataValid requires it to be
        /// greater than zero.
        /// </summary>
        public int PeerId { get; set; }

        public AvailableBgpPeerFlags PeerFlags { get; set; } = AvailableBgpPeerFlags.V4v6MP
                // We don't ever want an instantiated PeerFlags to have 0, however WireReader.TryDeserialize will 
                // create BackEndDataObject descendants using parameterless constructor, and then call Read.
                // Reads for tags that have been deprecated will just return, leaving PeerFlags not set, if
                // we don't instantiate it to something non-zero.
                ;

        /// <summary>
        /// by PeerFlags only, NOT by checking for a non-empty MD5Password.
        /// </summary>
        public AvailableBgpPeerType PeerType
        {
            // Example: V4Unicast alone gives V4Only, V6Unicast alone gives V6Only, and both give
            // V4v6. With neither bit set, the first check wins and the result is V4Only.
            get
            {
                if (!IsPeerIPv6Enabled) return AvailableBgpPeerType.V4Only;
                if (!IsPeerIPv4Enabled) return AvailableBgpPeerType.V6Only;
                return AvailableBgpPeerType.V4v6;
            }
        }

        /// <summary>
        /// Returns 3, the version this class writes and that Reset assigns.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// PeerId boxed as an object.
        /// </summary>
        public object Key
        {
            get
            {
                return PeerId;
            }
        }

        #region Constructors
        /// <summary>
        /// Leaves PeerFlags at its non-zero initializer and IsActive true; every other field keeps
        /// its default until a Read, Reset or Randomize fills it.
        /// </summary>
        public BgpPullPeerData()
        {
        }

        /// <summary>
        /// Copies every stored field after the base constructor copies the base state. PeerType and
        /// the IPv4 and IPv6 flags need no copy because they derive from PeerFlags.
        /// </summary>
        public BgpPullPeerData(BgpPullPeerData copyFrom)
            : base(copyFrom)
        {
            Asn = copyFrom.Asn;
            MivoriaAsn = copyFrom.MivoriaAsn;
            ChangeDate = copyFrom.ChangeDate;
            DivisionId = copyFrom.DivisionId;
            IpAddress = copyFrom.IpAddress;   // Clone using property
            IsActive = copyFrom.IsActive;
            MaxV4Prefix = copyFrom.MaxV4Prefix;
            MaxV6Prefix = copyFrom.MaxV6Prefix;
            MD5Password = copyFrom.MD5Password;  // Clone using property
            PeerFlags = copyFrom.PeerFlags;
            PeerId = copyFrom.PeerId;
        }

        /// <summary>
        /// Builds a fresh record from the feeder peer; Id becomes PeerId and IpAddressString
        /// becomes IpAddress. The base versioned state is not taken from the peer.
        /// </summary>
        public BgpPullPeerData(FeederBgpPeer peer)
        {
            Asn = peer.Asn;
            MivoriaAsn = peer.MivoriaAsn;
            // Cut to whole milliseconds; Equals compares ChangeDate exactly, so sub-millisecond
            // ticks would otherwise count as a difference.
            ChangeDate = peer.ChangeDate.TruncateToMillisecond();
            DivisionId = peer.DivisionId;
            IpAddress = peer.IpAddressString;  // Clone using property
            IsActive = peer.IsActive;
            MaxV4Prefix = peer.MaxV4Prefix;
            MaxV6Prefix = peer.MaxV6Prefix;
            MD5Password = peer.MD5Password;  // Clone using property
            PeerFlags = peer.PeerFlags;
            PeerId = peer.Id;
        }
        #endregion Constructors

        #region Randomize version parameters
        /// <summary>
        /// Returns a dictionary of default randomize parameters.
        /// </summary>
        /// <param name="parameters">a non-null dictionary of randomize parameters</param>
        /// <returns>default</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, passing this class's current version and version key
            // so callers get defaults for the version they ask for.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion Randomize version parameters

        /// <summary>
        /// Deep Copy
        /// </summary>
        public object Clone()
        {
            // Goes through the copy constructor, so the clone has the same stored fields and base
            // state as the original.
            return new BgpPullPeerData(this);
        }

        /// <summary>
        /// Compare on the basis of peer id.
        /// </summary>
        public int CompareTo(BgpPullPeerData other)
        {
            // Only PeerId decides the order, so two records that Equals calls different can still
            // compare as 0; a null other throws NullReferenceException.
            return PeerId.CompareTo(other.PeerId);
        }

        /// <summary>
        /// By all fields
        /// </summary>
        public bool Equals(BgpPullPeerData other)
        {
            // Compares the stored fields of this class but not the base Version. Nullable fields
            // count null as equal only to null, and strings are compared by value with null equal
            // to null. A null other throws NullReferenceException.
            return Asn.Equals(other.Asn)
                && (MivoriaAsn.Equals(other.MivoriaAsn))
                && ChangeDate.Equals(other.ChangeDate)
                && (DivisionId.Equals(other.DivisionId))
                && string.Equals(IpAddress, other.IpAddress)
                && IsActive.Equals(other.IsActive)
                && MaxV4Prefix.Equals(other.MaxV4Prefix)
                && MaxV6Prefix.Equals(other.MaxV6Prefix)
                && string.Equals(MD5Password, other.MD5Password)
                && PeerId.Equals(other.PeerId)
                && PeerFlags.Equals(other.PeerFlags)
                ;
        }

        /// <summary>
        /// Gets <see cref="MonitorJob.GetMonitorContent(MonitorFormat)"/>
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Cells follow the same order as the header from GetMonitorHeader, so adding or moving
            // a column means changing both. The password appears only as its length, or an empty
            // cell when it is null or empty, and the prefix limits use thousands separators.
            return new MivoRia.Common.Core.Web.HtmlWriter()
                .Tr()
                .Td(MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorAnchor(FeederBgpPeerJob.Instance, PeerId))
                .Td(IsActive)
                .Td(IpAddress)
                .Td(Asn)
                .Td(MivoriaAsn)
                .Td(MivoRia.Common.Interfaces.Core.EnumerationUtility.GetBitFlagsString<AvailableBgpPeerFlags>((int)PeerFlags))
                .Td($"{MaxV4Prefix:n0}")
                .Td($"{MaxV6Prefix:n0}")
                .Td(string.IsNullOrEmpty(MD5Password) ? null : $"{MD5Password.Length}")
                .Td(DivisionId)
                .Td(ChangeDate.GetString())
                .TrEnd()
                .ToString();
        }

        /// <summary>
        /// Gets <see cref="MonitorJob.GetMonitorHeader(MonitorFormat)"/>
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Opens the table and writes its header row; the rows from GetMonitorContent line up
            // with these headings by position.
            return new MivoRia.Common.Core.Web.HtmlWriter()
                .Table()
                .Tr()
                .Th("Peer-ID")
                .Th("Is-Active?")
                .Th("IpAddress")
                .Th("ASN")
                .Th("Mivoria-ASN")
                .Th("Peer-Flags")
                .Th("Max-V4-Prefix")
                .Th("Max-V6-Prefix")
                .Th("MD5-Password (len)")
                .Th("Division-ID")
                .Th("Change-Date (UTC)")
                .TrEnd()
                .ToString();
        }

        /// <summary>
        /// Returns true when Data contains valid data.
        /// </summary>
        public bool IsDataValid()
        {
            // All four checks must hold. Example: PeerId 5, IpAddress "x" and Asn 0 gives false.
            // PeerFlags, the password and the prefix limits are not checked.
            bool result = (0 < PeerId);
            result &= (!string.IsNullOrEmpty(IpAddress));
            result &= (0 < Asn);
            result &= (!ChangeDate.Equals(DateTime.MinValue));
            return result;
        }

        /// <summary>
        /// Randomizes this instance.
        /// Use with static Defaults to provide randomized parameters like Version number
        /// </summary>
        /// <param name="parameters">Dictionary with randomization instructions</param>
        /// <seealso cref="RandomizeMaxV4Prefix"/>
        /// <seealso cref="RandomizeMaxV6Prefix"/>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is picked first because it decides which of the later fields get random
            // values.
            Version = parameters.RandomByte(RandomizeVersion);
            var currentVersion = Version;
            Asn = parameters.RandomInt(RandomizeAsn);
            ChangeDate = parameters.RandomDateTime(RandomizeChangeDate);
            IpAddress = parameters.RandomString(RandomizeIpAddress);
            IsActive = parameters.RandomBoolean(RandomizeIsActive);
            PeerId = parameters.RandomInt(RandomizePeerId);
            // Optional fields are cleared before the branches so that nothing left from an earlier
            // state survives when a branch skips them.
            MivoriaAsn = null;
            DivisionId = null;
            MD5Password = null;
            MaxV4Prefix = 0;
            MaxV6Prefix = 0;
            // Versions 2 and 3 randomize the flags directly; version 3 alone may add the password
            // group.
            if (1 < currentVersion)
            {
                PeerFlags = (AvailableBgpPeerFlags)parameters.RandomInt(RandomizePeerFlags);
                // The password, Mivoria ASN, prefix limits and division are set together, so a
                // randomized peer has either all of them or none; with the boolean parameter's 25
                // this is presumably about a quarter of version-3 peers.
                if ((2 < currentVersion) && parameters.RandomBoolean(RandomizeHasMD5Password))
                {
                    MivoriaAsn = parameters.RandomLong(RandomizeMivoriaAsn);
                    MD5Password = parameters.RandomString(RandomizeMD5Password);
                    MaxV4Prefix = parameters.RandomInt(RandomizeMaxV4Prefix);
                    MaxV6Prefix = parameters.RandomInt(RandomizeMaxV6Prefix);
                    DivisionId = parameters.RandomInt(RandomizeDivisionId);
                }
            }
            else
            {
                // Version 1 instances get flags by converting a random PeerType, the same
                // conversion the readers use for data without PeerFlags.
                PeerFlags = FeederBgpPeer.ConvertPeerTypeToPeerFlags((AvailableBgpPeerType)parameters.RandomByte(RandomizePeerType));
            }
        }

        /// <summary>
        /// <see cref="Read(IDictionary{byte, JsonObject})"/>/>
        /// <see cref="Read(IDictionary{string, JsonObject})"/>/>
        /// <seealso cref="Write(BinaryWriter)"/>
        /// </summary>
        /// <param name="r">reader, may not be null</param>
        public override void Read(BinaryReader r)
        {
            // The base header has to be read before the byte-keyed body, the same order
            // Write(BinaryWriter) uses.
            base.Read(r);
            JsonObject.ReadByteBson(this, r);
        }

        /// <summary>
        /// <see cref="Read(IDictionary{byte, JsonObject})"/>
        /// <see cref="Read(IDictionary{string, JsonObject})"/>
        /// <seealso cref="Write(BinaryWriter)"/>
        /// </summary>
        /// <param name="r">reader, may not be null</param>
        public override void Read(IDictionary<string, JsonObject> r)
        {
            // Reads every field by its one-letter key; the derived PeerType key is read only as a
            // fallback for PeerFlags.
            var jsonDictionary = new JsonDeserializer(r);
            Asn = jsonDictionary.GetInt(JsonKeyAsn);
            MivoriaAsn = jsonDictionary.GetLongNullable(JsonKeyMivoriaAsn);
            ChangeDate = jsonDictionary.GetDateTime(JsonKeyChangeDate);
            DivisionId = jsonDictionary.GetIntNullable(JsonKeyDivisionId);
            IpAddress = jsonDictionary.GetString(JsonKeyIpAddress);   // Clone using property
            // Any stored value other than 1 leaves the peer inactive.
            IsActive = 1 == jsonDictionary.GetByte(JsonKeyIsActive);
            PeerId = jsonDictionary.GetInt(JsonKeyPeerId);
            PeerFlags = (AvailableBgpPeerFlags)jsonDictionary.GetInt(JsonKeyPeerFlags);
            // Example: data with no flags entry but PeerType V6Only gets the flags that conversion
            // gives for V6Only; with neither entry present, it uses V4Only.
            if (AvailableBgpPeerFlags.None == PeerFlags)
            {
                // Older version used PeerType which can be easily converted to PeerFlags
                PeerFlags = FeederBgpPeer.ConvertPeerTypeToPeerFlags((AvailableBgpPeerType)jsonDictionary.GetByte(JsonKeyPeerType, (byte)AvailableBgpPeerType.V4Only));
            }
            MD5Password = jsonDictionary.GetString(JsonKeyMD5Password);  // Clone using property
            MaxV4Prefix = jsonDictionary.GetInt(JsonKeyMaxV4Prefix);
            MaxV6Prefix = jsonDictionary.GetInt(JsonKeyMaxV6Prefix);
        }

        /// <summary>
        /// <see cref="Read(IDictionary{string, JsonObject})"/>
        /// </summary>
        /// <param name="r">reader, may not be null</param>
        public void Read(IDictionary<byte, JsonObject> r)
        {
            // Same steps as the string-keyed Read, using the numbered byte keys instead.
            var d = new JsonByteDeserializer(r);
            Asn = d.GetInt(ByteKeyAsn);
            MivoriaAsn = d.GetLongNullable(ByteKeyMivoriaAsn);
            ChangeDate = d.GetDateTime(ByteKeyChangeDate);
            DivisionId = d.GetIntNullable(ByteKeyDivisionId);
            IpAddress = d.GetString(ByteKeyIpAddress);   // Clone using property
            IsActive = 1 == d.GetByte(ByteKeyIsActive);
            PeerId = d.GetInt(ByteKeyPeerId);
            PeerFlags = (AvailableBgpPeerFlags)d.GetInt(ByteKeyPeerFlags);
            // Same fallback as the string-keyed reader: a None PeerFlags is rebuilt from the
            // PeerType entry, defaulting to V4Only.
            if (AvailableBgpPeerFlags.None == PeerFlags)
            {
                // Older version used PeerType which can be easily converted to PeerFlags
                PeerFlags = FeederBgpPeer.ConvertPeerTypeToPeerFlags((AvailableBgpPeerType)d.GetByte(ByteKeyPeerType, (byte)AvailableBgpPeerType.V4Only));
            }
            MD5Password = d.GetString(ByteKeyMD5Password);  // Clone using property
            MaxV4Prefix = d.GetInt(ByteKeyMaxV4Prefix);
            MaxV6Prefix = d.GetInt(ByteKeyMaxV6Prefix);
        }

        public void Read(JsonObject r)
        {
            // Reset runs first, so a null or non-dictionary input leaves this instance in its
            // reset state instead of keeping old values.
            Reset();
            if (r?.IsDictionary != true)
            {
                return;
            }
            // The dictionary is handed to the matching Read overload, which overwrites every field
            // that Reset set.
            Read(r.DictionaryObject);
        }

        /// <summary>
        /// <seealso cref="Write(IDictionary{byte, JsonObject})"/>/>
        /// <seealso cref="Write(IDictionary{string, JsonObject})"/>/>
        /// <seealso cref="Read(BinaryReader)"/>
        /// </summary>
        /// <param name="w">writer, may not be null</param>
        public override void Write(BinaryWriter w)
        {
            // Base header first, then the byte-keyed body; Read(BinaryReader) expects this order.
            base.Write(w);
            JsonObject.WriteByteBson(this, w, false, ByteKeyIsActive);
        }

        /// <summary>
        /// <seealso cref="Write(IDictionary{byte, JsonObject})"/>
        /// <seealso cref="Write(IDictionary{string, JsonObject})"/>
        /// <seealso cref="Read(BinaryReader)"/>
        /// </summary>
        /// <param name="w">writer, may not be null</param>
        public override void Write(IDictionary<string, JsonObject> w)
        {
            // IsActive goes through AddEntryForce, unlike the other fields, and is written as 1 or
            // 0. PeerType is derived from PeerFlags and written alongside it; the readers here
            // consult it only when PeerFlags reads as None.
            var d = new JsonSerializationBuilder(w);
            d
                .AddEntry(JsonKeyAsn, Asn)
                .AddEntry(JsonKeyMivoriaAsn, MivoriaAsn)
                .AddEntry(JsonKeyChangeDate, ChangeDate.GetString(DateTimeUtility.Format.IsoDateTimeHighPrecision))
                .AddEntry(JsonKeyDivisionId, DivisionId)
                .AddEntry(JsonKeyIpAddress, IpAddress)   // Clone using property
                .AddEntryForce(JsonKeyIsActive, IsActive ? (int)1 : (int)0)
                .AddEntry(JsonKeyMaxV4Prefix, MaxV4Prefix)
                .AddEntry(JsonKeyMaxV6Prefix, MaxV6Prefix)
                .AddEntry(JsonKeyMD5Password, MD5Password) // Clone using property
                .AddEntry(JsonKeyPeerFlags, (int)PeerFlags)
                .AddEntry(JsonKeyPeerId, PeerId)
                .AddEntry(JsonKeyPeerType, (byte)PeerType)
                ;
        }

        /// <summary>
        /// <seealso cref="Write(IDictionary{string, JsonObject})"/>
        /// <seealso cref="Read(BinaryReader)"/>
        /// </summary>
        /// <param name="w">writer, may not be null</param>
        public void Write(IDictionary<byte, JsonObject> w)
        {
            // Byte-keyed twin of the string-keyed Write; it writes the same fields in the same
            // order, with IsActive forced and the derived PeerType included.
            var d = new JsonSerializationByteBuilder(w);
            d
                .AddEntry(ByteKeyAsn, Asn)
                .AddEntry(ByteKeyMivoriaAsn, MivoriaAsn)
                .AddEntry(ByteKeyChangeDate, ChangeDate.GetString(DateTimeUtility.Format.IsoDateTimeHighPrecision))
                .AddEntry(ByteKeyDivisionId, DivisionId)
                .AddEntry(ByteKeyIpAddress, IpAddress)   // Clone using property
                .AddEntryForce(ByteKeyIsActive, IsActive ? (int)1 : (int)0)
                .AddEntry(ByteKeyMaxV4Prefix, MaxV4Prefix)
                .AddEntry(ByteKeyMaxV6Prefix, MaxV6Prefix)
                .AddEntry(ByteKeyMD5Password, MD5Password) // Clone using property
                .AddEntry(ByteKeyPeerFlags, (int)PeerFlags)
                .AddEntry(ByteKeyPeerId, PeerId)
                .AddEntry(ByteKeyPeerType, (byte)PeerType)
                ;
        }

        /// <summary>
        /// Writes the string-keyed form into a new dictionary and wraps it, producing the shape
        /// Read(JsonObject) accepts.
        /// </summary>
        public void Write(out JsonObject w)
        {
            var d = new System.Collections.Generic.Dictionary<string, JsonObject>();
            this.Write(d);
            w = new JsonObject(d);
        }

        /// <summary>
        /// Leaves PeerId 0 and ChangeDate at MinValue, so a reset instance fails IsDataValid until
        /// real data is read in.
        /// </summary>
        public void Reset()
        {
            Version = CurrentVersionValue;
            Asn = 0;
            // Reset sets MivoriaAsn to 0 while Randomize and a fresh instance leave it null;
            // Equals treats 0 and null as different, so a reset instance does not equal a new one.
            MivoriaAsn = 0;
            ChangeDate = DateTime.MinValue;
            DivisionId = null;
            IsActive = true;
            IpAddress = null;
            MaxV4Prefix = 0;
            MaxV6Prefix = 0;
            MD5Password = null;
            // Same non-zero flags as the property initializer, so a reset instance never holds
            // None.
            PeerFlags = AvailableBgpPeerFlags.V4v6MP;
            PeerId = 0;
        }
    }
}
