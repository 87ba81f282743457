using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	/// <summary>
	/// Class BgpPullPeerData
	/// </summary>
	public class BgpPullPeerData : BaseVersionedData, ICloneable, IComparable<BgpPullPeerData>, IDataValidator, IEquatable<BgpPullPeerData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IKey, IRandomize
	{
		/// <summary>
		/// Value of the CurrentVersion constant.
		/// </summary>
		public const byte CurrentVersionValue = 3;

		/// <summary>
		/// BgpPullPeer class name.
		/// </summary>
		public const string ClassName = "BgpPullPeerData";

		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeAsnKey = ClassName + ".Asn";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeMivoriaAsnKey = ClassName + ".MivoriaAsn";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeHasMD5PasswordKey = ClassName + ".HasMD5Password";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeIpAddressKey = ClassName + ".IpAddress";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeIsActiveKey = ClassName + ".IsActive";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeMaxV4PrefixKey = ClassName + ".MaxV4Prefix";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeMaxV6PrefixKey = ClassName + ".MaxV6Prefix";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizeMD5PasswordKey = ClassName + ".MD5Password";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizePeerFlagsKey = ClassName + ".PeerFlags";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizePeerIdKey = ClassName + ".PeerId";
		/// <summary>
		/// Parameter Name for randomization.
		/// </summary>
		public const string RandomizePeerTypeKey = ClassName + ".PeerType";

		/// <summary>
		/// JSON deserialization key name of `Asn` property. 
		/// </summary>
		public const string JsonKeyAsn = "N";
		/// <summary>
		/// JSON deserialization key name of `MivoriaAsn` property. 
		/// </summary>
		public const string JsonKeyMivoriaAsn = "S";
		/// <summary>
		/// JSON deserialization key name of `ChangeDate` property. 
		/// </summary>
		public const string JsonKeyChangeDate = "D";
		/// <summary>
		/// JSON deserialization key name of `DivisionId` property. 
		/// </summary>
		public const string JsonKeyDivisionId = "O";
		/// <summary>
		/// JSON deserialization key name of `IpAddress` property.
		/// </summary>
		public const string JsonKeyIpAddress = "I";
		/// <summary>
		/// JSON deserialization key name of `IsActive` property. 
		/// </summary>
		public const string JsonKeyIsActive = "A";
		/// <summary>
		/// JSON deserialization key name of `MaxV4Prefix` property. 
		/// </summary>
		public const string JsonKeyMaxV4Prefix = "L";
		/// <summary>
		/// JSON deserialization key name of `MaxV6Prefix` property. 
		/// </summary>
		public const string JsonKeyMaxV6Prefix = "X";
		/// <summary>
		/// JSON deserialization key name of `MD5Password` property. 
		/// </summary>
		public const string JsonKeyMD5Password = "M";
		/// <summary>
		/// JSON deserialization key name of `PeerId` property. 
		/// </summary>
		public const string JsonKeyPeerId = "P";
		/// <summary>
		/// JSON deserialization key name of `PeerType` property. 
		/// </summary>
		public const string JsonKeyPeerType = "T";
		/// <summary>
		/// JSON deserialization key name of `PeerFlags` property. Added in v2
		/// </summary>
		public const string JsonKeyPeerFlags = "F";

		/// <summary>
		/// BSON key value of `Asn` property.
		/// </summary>
		public const byte ByteKeyAsn = 1;
		/// <summary>
		/// BSON key value of `ChangeDate` property.
		/// </summary>
		public const byte ByteKeyChangeDate = 2;
		/// <summary>
		/// BSON key value of `IpAddress` property.
		/// </summary>
		public const byte ByteKeyIpAddress = 3;
		/// <summary>
		/// BSON key value of `IsActive` property.
		/// </summary>
		public const byte ByteKeyIsActive = 4;
		/// <summary>
		/// BSON key value of `PeerId` property.
		/// </summary>
		public const byte ByteKeyPeerId = 5;
		/// <summary>
		/// BSON key value of `PeerType` property.
		/// </summary>
		public const byte ByteKeyPeerType = 6;
		/// <summary>
		/// BSON key value of `PeerFlags` property.
		/// </summary>
		public const byte ByteKeyPeerFlags = 7;
		/// <summary>
		/// BSON key value of `MD5Password` property.
		/// </summary>
		public const byte ByteKeyMD5Password = 8;
		/// <summary>
		/// BSON key value of `MaxV4Prefix` property.
		/// </summary>
		public const byte ByteKeyMaxV4Prefix = 9;
		/// <summary>
		/// BSON key value of `MaxV6Prefix` property.
		/// </summary>
		public const byte ByteKeyMaxV6Prefix = 10;
		/// <summary>
		/// BSON key value of `DivisionId` property.
		/// </summary>
		public const byte ByteKeyDivisionId = 11;
		/// <summary>
		/// BSON key value of `MivoriaAsn` property.
		/// </summary>
		public const byte ByteKeyMivoriaAsn = 12;

		/// <summary>
		/// Peer-ASN.
		/// </summary>
		/// <value>The asn.</value>
		public int Asn { get; set; }
		/// <summary>
		/// Optional. Source-ASN.
		/// </summary>
		/// <value>The mivoria asn.</value>
		public long? MivoriaAsn { get; set; }
		/// <summary>
		/// Defn of the DateTime when the BGP Upstream Peer entry actually changed.
		/// </summary>
		/// <value>The change date.</value>
		public DateTime ChangeDate { get; internal set; }

		/// <summary>
		/// Optional, division-level, unique, ID associated with this upstream peer.
		/// </summary>
		/// <value>The division identifier.</value>
		public int? DivisionId { get; set; }
		/// <summary>
		/// Ip-Address of the peer.
		/// </summary>
		/// <value>The ip address.</value>
		[ConfigParameterString(Length = 255)]
		public string IpAddress
		{
			get => _ipAddress;
			// The limit of 255 matches the Length on the ConfigParameterString attribute above;
			// change both together.
			set => ConfigParameter.SetMember(ref _ipAddress, value, 255, RandomizeIpAddressKey, ConfigParameter.SetMemberOptions.None);
		}

		/// <summary>
		/// Determines whether peer IPv4 enabled.
		/// </summary>
		/// <value><c>true</c> if peer IPv4 enabled; otherwise, <c>false</c>.</value>
		public bool IsPeerIPv4Enabled => ((int) PeerFlags & 1) > 0;
		/// <summary>
		/// Determines whether peer IPv6 enabled.
		/// </summary>
		/// <value><c>true</c> if peer IPv6 enabled; otherwise, <c>false</c>.</value>
		public bool IsPeerIPv6Enabled => ((int) PeerFlags & 2) > 0;

		/// <summary>
		/// MaximumPrefixes which should ever be accepted from an upstream device.
		/// </summary>
		/// <value>The maximum v4 prefix.</value>
		public int MaxV4Prefix { get; set; }
		/// <summary>
		/// MaximumPrefixes which should ever be accepted from an upstream device.
		/// </summary>
		/// <value>The maximum v6 prefix.</value>
		public int MaxV6Prefix { get; set; }
		/// <summary>
		/// Optional. Password used in ordinary, non-authenticated MD5 connections. Subject to appropriate encryption for all BGP peering data at the worker level.
		/// </summary>
		/// <value>The MD5 password.</value>
		public string MD5Password { get; set; }
		/// <summary>
		/// System-level, unique identifier for this BGP Upstream Peer entry.
		/// </summary>
		/// <value>The peer identifier.</value>
		public int PeerId { get; set; }

		/// <summary>
		/// Type of the peer.
		/// </summary>
		/// <value>The type of the peer.</value>
		[ConfigParameterEnum]
		public AvailableBgpPeerType PeerType => IsPeerIPv6Enabled ? IsPeerIPv4Enabled ? AvailableBgpPeerType.BothIPv4andIPv6 : AvailableBgpPeerType.IPv6Only : AvailableBgpPeerType.IPv4Only;

		/// <summary>
		/// Gets or sets the current version. Read-Only Value.
		/// </summary>
		/// <value>The current version.</value>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Value of the key for this object.
		/// </summary>
		/// <value>Key value.</value>
		public object Key => PeerId;

		/// <summary>
		/// Whether or not to process this BGP Upstream Peer entry, in worker process.
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		public bool IsActive { get; set; } = true;
		/// <summary>
		/// What type of BGP Peer connection should be maintained, eg. IPv4/IPv6/Duel-Stack.
		/// </summary>
		/// <value>The peer flags.</value>
		public AvailableBgpPeerFlags PeerFlags { get; set; } = AvailableBgpPeerFlags.PeerAcceptBothIPv4andIPv6;
		/// <summary>
		/// Private backing string to <see cref="IpAddress" /> 
		/// </summary>
		private string _ipAddress;

		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPullPeerData" /> class.
		/// </summary>
		public BgpPullPeerData()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPullPeerData" /> class.
		/// </summary>
		/// <param name="copyFrom">The copy from.</param>
		public BgpPullPeerData(BgpPullPeerData copyFrom)
			: base(copyFrom)
		{
			// PeerType is not copied because it is computed from PeerFlags.
			Asn = copyFrom.Asn;
			MivoriaAsn = copyFrom.MivoriaAsn;
			ChangeDate = copyFrom.ChangeDate;
			DivisionId = copyFrom.DivisionId;
			IpAddress = copyFrom.IpAddress;
			IsActive = copyFrom.IsActive;
			MaxV4Prefix = copyFrom.MaxV4Prefix;
			MaxV6Prefix = copyFrom.MaxV6Prefix;
			MD5Password = copyFrom.MD5Password;
			PeerFlags = copyFrom.PeerFlags;
			PeerId = copyFrom.PeerId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPullPeerData" /> class.
		/// </summary>
		/// <param name="peer">The peer.</param>
		public BgpPullPeerData(FeederBgpPeer peer)
		{
			Asn = peer.Asn;
			MivoriaAsn = peer.MivoriaAsn;
			// Truncated to whole milliseconds. Equals compares ChangeDate tick for tick, so
			// sub-millisecond ticks would make this entry unequal to one whose date lost them.
			ChangeDate = DateTimeUtility.TruncateToMillisecond(peer.ChangeDate);
			DivisionId = peer.DivisionId;
			IpAddress = peer.IpAddressString;
			IsActive = peer.IsActive;
			MaxV4Prefix = peer.MaxV4Prefix;
			MaxV6Prefix = peer.MaxV6Prefix;
			MD5Password = peer.MD5Password;
			PeerFlags = peer.PeerFlags;
			PeerId = peer.Id;
		}

		/// <summary>
		/// Gets the version parameters.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>IDictionary&lt;System.String, RandomizeParameter&gt;.</returns>
		[SuppressMessage("ReSharper", "ExpressionIsAlwaysNull")]
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Clones the object.
		/// </summary>
		/// <returns>A clone of the object.</returns>
		public object Clone()
		{
			return new BgpPullPeerData(this);
		}

		/// <summary>
		/// Compares to.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>System.Int32.</returns>
		public int CompareTo(BgpPullPeerData other)
		{
			// Orders by PeerId alone, matching Key. Entries that differ in other fields still
			// compare as 0, so this ordering is not the same as Equals. other must not be null.
			return PeerId.CompareTo(other.PeerId);
		}

		/// <summary>
		/// Equalses the specified other.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns><c>true</c> if the two objects are equal else <c>false</c>.</returns>
		public bool Equals(BgpPullPeerData other)
		{
			// Compares every stored field except Version. PeerType is not compared because it
			// follows from PeerFlags. other must not be null.
			return Asn.Equals(other.Asn)
			       && MivoriaAsn.Equals(other.MivoriaAsn)
			       && ChangeDate.Equals(other.ChangeDate)
			       && DivisionId.Equals(other.DivisionId)
			       && string.Equals(IpAddress, other.IpAddress)
			       && IsActive.Equals(other.IsActive)
			       && MaxV4Prefix.Equals(other.MaxV4Prefix)
			       && MaxV6Prefix.Equals(other.MaxV6Prefix)
			       && string.Equals(MD5Password, other.MD5Password)
			       && PeerId.Equals(other.PeerId)
			       && PeerFlags.Equals(other.PeerFlags);
		}

		/// <summary>
		/// Gets the monitor content.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>System.String.</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter w = new HtmlWriter();
			// Cells must stay in the same order as the 11 header columns in GetMonitorHeader. The
			// password is shown only by its length, and its cell is left empty when the password
			// is null or empty.
			w.Tr()
				.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederBgpPeerJob.Instance, PeerId))
				.Td(IsActive)
				.Td(IpAddress)
				.Td(Asn)
				.Td(MivoriaAsn)
				.Td(EnumerationUtility.GetBitFlagsString<AvailableBgpPeerFlags>((int) PeerFlags, false, true))
				.Td($"{MaxV4Prefix:n0}")
				.Td($"{MaxV6Prefix:n0}")
				.Td(!string.IsNullOrEmpty(MD5Password) ? $"{MD5Password.Length}" : null)
				.Td(DivisionId)
			    .Td(DateTimeUtility.GetString(ChangeDate))
				.TrEnd();
			return w.ToString();
		}

		/// <summary>
		/// Gets the monitor header.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>System.String.</returns>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter w = new HtmlWriter();
			// Column order must match the cells written by GetMonitorContent.
			w.Table()
				.Tr().Th("Peer-ID").Th("Is-Active?").Th("IpAddress").Th("ASN").Th("Mivoria-ASN").Th("Peer-Flags").Th("Max-V4-Prefix").Th("Max-V6-Prefix").Th("MD5-Password (len)").Th("Division-ID").Th("Change-Date (UTC)").TrEnd();
			return w.ToString();
		}

		/// <summary>
		/// Determines whether [is data valid].
		/// </summary>
		/// <returns><c>true</c> if [is data valid]; otherwise, <c>false</c>.</returns>
		public bool IsDataValid()
		{
			// ChangeDate must be set. default(DateTime) equals DateTime.MinValue, so a reset entry
			// or one read without a date is invalid.
			return PeerId > 0 &&
			       Asn > 0 &&
			       !string.IsNullOrEmpty(IpAddress) &&
			       !ChangeDate.Equals(DateTime.MinValue);
		}

		/// <summary>
		/// Randomize the object.
		/// </summary>
		/// <param name="parameters">Optional parameters to provide functions to use to randomize all the members.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = parameters.RandomByte(RandomizeVersion);
			// The version is read once into a local so every branch below tests the same value.
			byte version = Version;
			Asn = parameters.RandomInt(RandomizeAsn);
			ChangeDate = parameters.RandomDateTime(RandomizeChangeDate);
			IpAddress = parameters.RandomString(RandomizeIpAddress);
			IsActive = parameters.RandomBoolean(RandomizeIsActive);
			PeerId = parameters.RandomInt(RandomizePeerId);

			// The optional fields are cleared first so that a reused instance never keeps values
			// from an earlier draw when the version or the boolean draw skips them.
			MivoriaAsn = null;
			DivisionId = null;
			MD5Password = null;
			MaxV4Prefix = 0;
			MaxV6Prefix = 0;

			// Fields are filled by version. Version 1 draws a PeerType and converts it to flags;
			// version 2 and up draw flags directly. Version 3 and up may add the optional fields,
			// all together or none, depending on one boolean draw.
			if (version > 1)
			{
				// For example, drawn flags of 5 have bits 1 and 4 set, so PeerType is IPv4Only; 6
				// gives IPv6Only; 7 gives BothIPv4andIPv6.
				PeerFlags = (AvailableBgpPeerFlags) parameters.RandomInt(RandomizePeerFlags);
				if (version > 2)
				{
					if (parameters.RandomBoolean(RandomizeHasMD5Password))
					{
						MivoriaAsn = parameters.RandomLong(RandomizeMivoriaAsn);
						MD5Password = parameters.RandomString(RandomizeMD5Password);
						MaxV4Prefix = parameters.RandomInt(RandomizeMaxV4Prefix);
						MaxV6Prefix = parameters.RandomInt(RandomizeMaxV6Prefix);
						DivisionId = parameters.RandomInt(RandomizeDivisionId);
					}
				}
			}
			else
			{
				PeerFlags = FeederBgpPeer.ConvertPeerTypeToPeerFlags((AvailableBgpPeerType) parameters.RandomByte(RandomizePeerType));
			}
		}

		/// <summary>
		/// Reads the object from the specified reader.
		/// </summary>
		/// <param name="r">The reader.</param>
		public override void Read(System.IO.BinaryReader r)
		{
			// Order must mirror Write: the base fields are read before the byte-keyed body.
			base.Read(r);
			JsonObject.ReadByteBson(this, r);
		}

		/// <summary>
		/// Reads the object from the specified reader.
		/// </summary>
		/// <param name="r">The reader.</param>
		public override void Read(IDictionary<string, JsonObject> r)
		{
			JsonDeserializer d = new JsonDeserializer(r);
			// Every field is assigned, with absent keys taking the given defaults. Version is left
			// as it was.
			Asn = d.GetInt(JsonKeyAsn, 0);
			MivoriaAsn = d.GetLongNullable(JsonKeyMivoriaAsn, null);
			ChangeDate = d.GetDateTime(JsonKeyChangeDate, default(DateTime));
			DivisionId = d.GetIntNullable(JsonKeyDivisionId, null);
			IpAddress = d.GetString(JsonKeyIpAddress, null);
			// Only the value 1 counts as active; a missing key gives 0 and so false, unlike the
			// constructor default of true.
			IsActive = d.GetByte(JsonKeyIsActive, 0) == 1;
			PeerId = d.GetInt(JsonKeyPeerId, 0);
			PeerFlags = (AvailableBgpPeerFlags) d.GetInt(JsonKeyPeerFlags, 0);
			// A flags value of None makes the read fall back to the PeerType key, for data that
			// carries only a type. A missing type reads as 1, and ConvertPeerTypeToPeerFlags turns
			// it into flags. Explicitly stored None flags are therefore never kept.
			if (PeerFlags == AvailableBgpPeerFlags.None)
				PeerFlags = FeederBgpPeer.ConvertPeerTypeToPeerFlags((AvailableBgpPeerType) d.GetByte(JsonKeyPeerType, 1));
			MD5Password = d.GetString(JsonKeyMD5Password, null);
			MaxV4Prefix = d.GetInt(JsonKeyMaxV4Prefix, 0);
			MaxV6Prefix = d.GetInt(JsonKeyMaxV6Prefix, 0);
		}

		/// <inheritdoc />
		public void Read(IDictionary<byte, JsonObject> r)
		{
			JsonByteDeserializer d = new JsonByteDeserializer(r);
			Asn = d.GetInt(ByteKeyAsn, 0);
			MivoriaAsn = d.GetLongNullable(ByteKeyMivoriaAsn, (long?)null);
			ChangeDate = d.GetDateTime(ByteKeyChangeDate, default(DateTime));
			DivisionId = d.GetIntNullable(ByteKeyDivisionId, null);
			IpAddress = d.GetString(ByteKeyIpAddress, null);
			IsActive = d.GetByte(ByteKeyIsActive, 0) == 1;
			PeerId = d.GetInt(ByteKeyPeerId, 0);
			PeerFlags = (AvailableBgpPeerFlags) d.GetInt(ByteKeyPeerFlags, 0);
			// Same fallback as the string-keyed read: None flags are rebuilt from the PeerType
			// key, and a missing type reads as 1.
			if (PeerFlags == AvailableBgpPeerFlags.None)
				PeerFlags = FeederBgpPeer.ConvertPeerTypeToPeerFlags((AvailableBgpPeerType) d.GetByte(ByteKeyPeerType, 1));
			MD5Password = d.GetString(ByteKeyMD5Password, null);
			MaxV4Prefix = d.GetInt(ByteKeyMaxV4Prefix, 0);
			MaxV6Prefix = d.GetInt(ByteKeyMaxV6Prefix, 0);
		}

		/// <summary>
		/// Populate the object from the specified JSON object.
		/// This method calls Reset() before reading the actual JSON object if the object is a dictionary.
		/// If the object is null or not a dictionary, the object is only reset.
		/// </summary>
		/// <param name="r">A JSON object instance.</param>
		public void Read(JsonObject r)
		{
			// Reset first because the dictionary read never touches Version. A null or
			// non-dictionary input then leaves a fully reset object with the current version.
			Reset();
			if (!(r?.IsDictionary ?? false))
				return;
			Read(r.DictionaryObject);
		}

		/// <summary>
		/// Writes the specified writer.
		/// </summary>
		/// <param name="w">The writer.</param>
		public override void Write(System.IO.BinaryWriter w)
		{
			base.Write(w);
			// Must follow the same order as Read: the base fields first, then the byte-keyed body.
			JsonObject.WriteByteBson(this, w, true, ByteKeyIsActive);
		}

		/// <summary>
		/// Writes the specified writer.
		/// </summary>
		/// <param name="w">The writer.</param>
		public override void Write(IDictionary<string, JsonObject> w)
		{
			JsonSerializationBuilder b = new JsonSerializationBuilder(w);
			// Key names must match those used in Read; changing one breaks reading data written
			// before the change.
			b.AddEntry(JsonKeyAsn, Asn)
				.AddEntry(JsonKeyMivoriaAsn, MivoriaAsn)
				.AddEntry(JsonKeyChangeDate, DateTimeUtility.GetString(ChangeDate))
				.AddEntry(JsonKeyDivisionId, DivisionId)
				.AddEntry(JsonKeyIpAddress, IpAddress)
				.AddEntryForce(JsonKeyIsActive, IsActive ? 1 : 0)
				.AddEntry(JsonKeyMaxV4Prefix, MaxV4Prefix)
				.AddEntry(JsonKeyMaxV6Prefix, MaxV6Prefix)
				.AddEntry(JsonKeyMD5Password, MD5Password)
				.AddEntry(JsonKeyPeerFlags, (int)PeerFlags)
				.AddEntry(JsonKeyPeerId, PeerId)
				.AddEntry(JsonKeyPeerType, (byte) PeerType);
		}

		/// <inheritdoc />
		public void Write(IDictionary<byte, JsonObject> w)
		{
			JsonSerializationByteBuilder b = new JsonSerializationByteBuilder(w);
			// Byte keys must match those used in the byte-keyed Read.
			b.AddEntry(ByteKeyAsn, Asn)
				.AddEntry(ByteKeyMivoriaAsn, MivoriaAsn)
				.AddEntry(ByteKeyChangeDate, DateTimeUtility.GetString(ChangeDate))
				.AddEntry(ByteKeyDivisionId, DivisionId)
				.AddEntry(ByteKeyIpAddress, IpAddress)
				.AddEntryForce(ByteKeyIsActive, IsActive ? 1 : 0)
				.AddEntry(ByteKeyMaxV4Prefix, MaxV4Prefix)
				.AddEntry(ByteKeyMaxV6Prefix, MaxV6Prefix)
				.AddEntry(ByteKeyMD5Password, MD5Password)
				.AddEntry(ByteKeyPeerFlags, (int)PeerFlags)
				.AddEntry(ByteKeyPeerId, PeerId)
				.AddEntry(ByteKeyPeerType, (byte) PeerType);
		}
		/// <summary>
		/// Serializes the object into a JSON object.
		/// </summary>
		/// <param name="w">The JSON object to populate.</param>
		public void Write(out JsonObject w)
		{
			// A fresh dictionary is built on each call, so the returned object shares no entries
			// with earlier results.
			Dictionary<string, JsonObject> obj = new Dictionary<string, JsonObject>();
			Write(obj);
			w = new JsonObject(obj);
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset()
		{
			// ChangeDate returns to MinValue, which IsDataValid rejects. A reset entry stays
			// invalid until a real peer is read in.
			Version = CurrentVersionValue;
			Asn = 0;
			MivoriaAsn = 0;
			ChangeDate = DateTime.MinValue;
			DivisionId = null;
			IsActive = true;
			IpAddress = null;
			MaxV4Prefix = 0;
			MaxV6Prefix = 0;
			MD5Password = null;
			PeerFlags = AvailableBgpPeerFlags.PeerAcceptBothIPv4andIPv6;
			PeerId = 0;
		}

		/// <summary>
		/// Static Construction of the RandomizeParameters.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue); // Must Remain Constant.
		/// <summary>
		/// The optional fields drawn below use MivoriaAsn and DivisionId ranges that do not
		/// overlap Asn; MivoriaAsn is drawn from 1001 to 2000.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAsn = new RandomizeParameter(RandomizeAsnKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeMivoriaAsn = new RandomizeParameter(RandomizeMivoriaAsnKey, 1001, 2000);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
		private static readonly RandomizeParameter RandomizeHasMD5Password = new BooleanRandomizeParameter(RandomizeHasMD5PasswordKey, 25);
		private static readonly RandomizeParameter RandomizeIpAddress = new EnglishStringRandomizeParameter(RandomizeIpAddressKey, 8, 16);
		private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);
		public static readonly RandomizeParameter RandomizeMaxV4Prefix = new RandomizeParameter(RandomizeMaxV4PrefixKey, 100000, 1000000);
		public static readonly RandomizeParameter RandomizeMaxV6Prefix = new RandomizeParameter(RandomizeMaxV6PrefixKey, 100000, 1000000);
		private static readonly RandomizeParameter RandomizeMD5Password = new EnglishStringRandomizeParameter(RandomizeMD5PasswordKey, RandomizeStringCase.Mixed, 8, 16);
		public static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 1000);
		/// <summary>
		/// The range 5 to 15 always sets bit 4 or bit 8 next to the address-family bits, so drawn
		/// flags are never None.
		/// </summary>
		private static readonly RandomizeParameter RandomizePeerFlags = new RandomizeParameter(RandomizePeerFlagsKey, 5, 15);
		private static readonly RandomizeParameter RandomizePeerId = new RandomizeParameter(RandomizePeerIdKey, 1, 100);
		private static readonly RandomizeParameter RandomizePeerType = new RandomizeParameter(RandomizePeerTypeKey, 1, 3);
	}
}
