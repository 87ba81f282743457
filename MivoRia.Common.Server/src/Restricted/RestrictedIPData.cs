using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using IPAddressStruct = MivoRia.Common.Core.Web.IPAddressStruct;

namespace MivoRia.Common.Server.Restricted
{
	/// <summary>
	/// A <see cref="BaseVersionedData"/> which represents an IP address and its CIDR network mask bits.
	/// </summary>
	[DataContract]
	public class RestrictedIPData : BaseVersionedData, ICloneable, IComparable<RestrictedIPData>, IEquatable<RestrictedIPData>, IKey, IRandomize, ITextReaderWriter, ITextReader, ITextWriter
	{
		public enum RestrictedType
		{
			/// <summary>
			/// The numeric values of these members are persisted as a byte in the binary layout, as
			/// the prefix of Key and as a number in JSON, so existing members must keep their order
			/// and values.
			/// </summary>
			IPAddressWithCidrBits,
			Domain,
			Machine,
			User
		}

		#region Public Constants

		/// <summary>
		/// The version of the latest implementation of <see cref="RestrictedIPData"/>.
		/// </summary>
		public const byte CurrentVersionValue = 4;

		/// <summary>
		/// The class name for logging purposes.
		/// </summary>
		public const string ClassName = "RestrictedIPData";

		/// <summary>
		/// The randomize parameter key for <see cref="Version"/>.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// The randomize parameter key for HashSet of AllowedApplicationType.
		/// </summary>
		public const string RandomizeAllowedApplicationTypeKey = ClassName + ".AllowedApplicationType";

		/// <summary>
		/// The randomize parameter key for byte <see cref="CidrBits"/>.
		/// </summary>
		public const string RandomizeCidrBitsKey = ClassName + ".CidrBits";

		/// <summary>
		/// The randomize parameter key for size of HashSet of AllowedApplicationType.
		/// </summary>
		public const string RandomizeDictionaryAllowedApplicationTypeSizeKey = ClassName + ".DictionaryAllowedApplicationTypeSize";

		/// <summary>
		/// The randomize parameter key for <see cref="Domain"/>.
		/// </summary>
		public const string RandomizeDomainKey = ClassName + ".Domain";

		/// <summary>
		/// The randomize parameter key for long <see cref="IPAddress"/>.
		/// </summary>
		public const string RandomizeIPAddressKey = ClassName + ".IPAddress";

		/// <summary>
		/// The randomize parameter key for long MACAddress.
		/// </summary>
		public const string RandomizeMACAddressKey = ClassName + ".MACAddress";

		/// <summary>
		/// The randomize parameter key for RestrictedType.
		/// </summary>
		public const string RandomizeRestrictionKey = ClassName + ".Restriction";

		#endregion

		#region Private Constants

		private const char SeparatorApplicationType = '-';
		private const char SeparatorField = '|';
		/// <summary>
		/// These short JSON keys name fields in stored records, so renaming them makes existing
		/// data unreadable.
		/// </summary>
		private const string JsonKeyDictionaryAllowedApplicationTypes = "D";
		private const string JsonKeyRestriction = "R";
		private const string JsonKeyAddressDomainMachineOrUser = "AD";
		private const string JsonKeyMACAddress = "M";
		#endregion

		#region Private Readonly Fields

		/// <summary>
		/// This requires a first label of at least two characters and a final label of 2 to 5
		/// letters. "ab.com" matches, while "x.com" and "host" do not.
		/// </summary>
		private static readonly Regex RegexDomain = new Regex("^(\\w[\\w\\.-]+\\.[a-z]{2,5})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// The <see cref="CidrBits"/> limits for IPv4 types.
		/// </summary>
		private static ConfigParameterIntegerLimits CidrBitsLimitsIPv4 = new ConfigParameterIntegerLimits(32, 1, 32);

		/// <summary>
		/// The <see cref="CidrBits"/> limits for IPv6 types.
		/// </summary>
		private static ConfigParameterIntegerLimits CidrBitsLimitsIPv6 = new ConfigParameterIntegerLimits(128, 1, 128);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeVersionKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeAllowedApplicationTypeKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAllowedApplicationType = new RandomizeParameter(RandomizeAllowedApplicationTypeKey, 1, 18);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeCidrBitsKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCidrBits = new RandomizeParameter(RandomizeCidrBitsKey, 16, 32);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeDictionaryAllowedApplicationTypeSizeKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDictionaryAllowedApplicationTypeSize = new RandomizeParameter(RandomizeDictionaryAllowedApplicationTypeSizeKey, 3, 6);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeDomainKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDomain = new EnglishStringRandomizeParameter(RandomizeDomainKey, RandomizeStringCase.Lower, 8, 24);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeIPAddressKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIPAddress = new RandomizeParameter(RandomizeIPAddressKey, 0x04000001, 0x7FFFFFFF);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeMACAddressKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMACAddress = new RandomizeParameter(RandomizeMACAddressKey, 0x00, 0xFF);

		/// <summary>
		/// The <see cref="RandomizeParameter"/> keyed by <see cref="RandomizeRestrictionKey"/>.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRestriction = new RandomizeParameter(RandomizeRestrictionKey, 0, 3);

		#endregion

		#region Private Fields

		/// <summary>
		/// This is null unless the restriction is IPAddressWithCidrBits. Clear resets it to null.
		/// </summary>
		private IPAddressStruct? _ipAddress;
		private byte _cidrBits;
		/// <summary>
		/// This holds the domain, machine or user depending on _restriction. Each typed getter
		/// returns it only when _restriction matches.
		/// </summary>
		private string? _domainMachineOrUser;

		private string? _macAddress;

		private RestrictedType _restriction;

		/// <summary>
		/// The key is <see cref="short"/> value of <see cref="ApplicationType"/>.
		/// </summary>
		private Dictionary<short, bool>? _dictionaryAllowedApplicationTypes;

		/// <summary>
		/// This is set by both the binary and the JSON Read and cleared by the text Read. When
		/// either side of Equals has it set, Equals also compares base data.
		/// </summary>
		private bool _isReadFromBinary;

		/// <summary>
		/// This is not part of Equals, GetHashCode, serialization or the copy constructor.
		/// </summary>
		private DateTime _timestampMRU;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the <see cref="IPAddress"/> for this restriction.
		/// </summary>
		[IgnoreDataMember]
		public IPAddress? Address
		{
			get => _ipAddress?.ToIPAddressObject();
			set => _ipAddress = value == null ? null : new IPAddressStruct(value);
		}
		/// <summary>
		/// Gets or sets the <see cref="IPAddressStruct"/> for this restriction.
		/// </summary>
		[IgnoreDataMember]
		public IPAddressStruct? AddressStruct
		{
			get => _ipAddress;
			set => _ipAddress = value;
		}
		/// <summary>
		/// Gets the string of <see cref="IPAddressStruct"/>.
		/// </summary>
		public string? AddressString
		{
			get => _ipAddress?.ToString();
		}
		/// <summary>
		/// Gets or sets the actual address with its CIDR bits for data contract purposes.
		/// </summary>
		[DataMember]
		public string? AddressWithCidrBitsString
		{
			get => _ipAddress == null ? null : $"{_ipAddress}/{_cidrBits}";
			// Assigned values are discarded, so this member is output-only and never restores the
			// address.
			set { }
		}
		/// <inheritdoc cref="_cidrBits"/>
		[IgnoreDataMember]
		public byte CidrBits
		{
			get => _cidrBits;
			set
			{
				// This picks the limit from the address family, so _ipAddress must be assigned
				// before this setter runs. While the address is null, the IPv4 limits apply.
				if (!IsIPv6)
					_cidrBits = CidrBitsLimitsIPv4.Validate(value);
				else
					_cidrBits = CidrBitsLimitsIPv6.Validate(value);
			}
		}
		/// <inheritdoc cref="RestrictedType.Domain"/>
		[IgnoreDataMember]
		public string? Domain
		{
			get => _restriction == RestrictedType.Domain ? _domainMachineOrUser : null;
			set
			{
				// Assigning Domain, Machine or User switches the restriction type and overwrites
				// the shared value of the other two.
				_restriction = RestrictedType.Domain;
				ConfigParameter.SetMember(ref _domainMachineOrUser, value, 128, RandomizeDomainKey, ConfigParameter.SetMemberOptions.TrimToNull);
			}
		}
		/// <inheritdoc cref="_macAddress"/>
		public string? MACAddress
		{
			get => _macAddress;
			set
			{
				ConfigParameter.SetMember(ref _macAddress, value, 12, RandomizeMACAddressKey, ConfigParameter.SetMemberOptions.ToUpperAlphaNumericOnly);
			}
		}
		/// <inheritdoc cref="RestrictedType.Machine"/>
		[IgnoreDataMember]
		public string? Machine
		{
			get => _restriction == RestrictedType.Machine ? _domainMachineOrUser : null;
			set
			{
				_restriction = RestrictedType.Machine;
				ConfigParameter.SetMember(ref _domainMachineOrUser, value, 128, ClassName + ".Machine", ConfigParameter.SetMemberOptions.ToUpperAlphaNumericOnly);
			}
		}

		/// <summary>
		/// Gets a keyable string value for the combination of <see cref="Machine"/> and <see cref="_macAddress"/>.
		/// </summary>
		public string MachineNameMACAddressKey
		{
			// This reads the shared field whatever the restriction is, so for a Domain or User
			// rule it still returns that text.
			get => GetMachineNameMACAddressKey(_domainMachineOrUser, _macAddress);
		}
		/// <inheritdoc cref="RestrictedType.User"/>
		[IgnoreDataMember]
		public string? User
		{
			get => _restriction == RestrictedType.User ? _domainMachineOrUser : null;

			set
			{
				_restriction = RestrictedType.User;
				ConfigParameter.SetMember(ref _domainMachineOrUser, value, 128, ClassName + ".User");
			}
		}

		#endregion

		#region Public Readonly properties
		/// <summary>
		/// Returns true if <see cref="_ipAddress"/> and <see cref="_cidrBits"/> are both non-zero.
		/// </summary>
		public bool IsAddressCidr => 0 < _cidrBits && _ipAddress != null;
		/// <summary>
		/// Returns true if <see cref="Domain"/> is not null.
		/// </summary>
		public bool IsDomain => Domain != null;
		/// <summary>
		/// Returns true if <see cref="Machine"/> is not null.
		/// </summary>
		public bool IsMachine => Machine != null;
		/// <summary>
		/// Returns true if both <see cref="_domainMachineOrUser"/> and <see cref="_ipAddress"/> are <c>null</c> and therefore this object is invalid.
		/// </summary>
		public bool IsInvalid => _domainMachineOrUser == null && _ipAddress == null;
		/// <summary>
		/// Returns true if <see cref="Address"/> is an IPv4 value.
		/// </summary>
		public bool IsIPv4 => IPAddressUtility.IsIPAddressv4(_ipAddress);
		/// <summary>
		/// Returns true if <see cref="Address"/> is an IPv6 value.
		/// </summary>
		public bool IsIPv6 => IPAddressUtility.IsIPAddressv6(_ipAddress);
		/// <summary>
		/// Returns true if <see cref="User"/> is not null.
		/// </summary>
		public bool IsUser => User != null;
		/// <summary>
		/// Gets or sets the <see cref="ApplicationType"/>s that are allowed.
		/// </summary>
		public Dictionary<short, bool>? DictionaryAllowedApplicationTypes
		{
			get => _dictionaryAllowedApplicationTypes;
			set => _dictionaryAllowedApplicationTypes = value;
		}
		/// <summary>
		/// Gets the number of <see cref="ApplicationType"/>s that are allowed.
		/// </summary>
		public int CountAllowedApplicationTypes
		{
			get => _dictionaryAllowedApplicationTypes?.Count ?? 0;
		}
		/// <inheritdoc cref="_timestampMRU"/>
		public DateTime TimestampMRU { get => _timestampMRU; set => _timestampMRU = value; }
		#endregion

		#region Overridden Properties

		/// <summary>
		/// See <see cref="VersionedData.CurrentVersion"/>
		/// </summary>
		public override byte CurrentVersion
		{
			get => CurrentVersionValue;
		}
		public object Key
		{
			get
			{
				var sb = new StringBuilder();
				if (Version > 1)
					sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", (byte)_restriction, SeparatorField);
				sb.Append(ToStringAddressDomainMachineOrUser());
				return sb.ToString();
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="RestrictedIPData"/> class.
		/// </summary>
		public RestrictedIPData()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RestrictedIPData"/> class.
		/// </summary>
		/// <param name="ipAddress">An <see cref="IPAddress"/>.</param>
		/// <param name="cidrBits">The network mask bits associated with the IP address.</param>
		public RestrictedIPData(IPAddress ipAddress, byte cidrBits)
		{
			// The address is assigned before CidrBits so that the setter validates against the
			// right family's limits.
			_ipAddress = ipAddress == null ? null : new IPAddressStruct(ipAddress);
			CidrBits = cidrBits;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RestrictedIPData"/> class.
		/// </summary>
		/// <param name="ipAddress">An <see cref="IPAddressStruct"/>.</param>
		/// <param name="cidrBits">The network mask bits associated with the IP address.</param>
		public RestrictedIPData(IPAddressStruct ipAddress, byte cidrBits)
		{
			_ipAddress = ipAddress;
			CidrBits = cidrBits;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RestrictedIPData"/> class.
		/// </summary>
		/// <param name="data">the data string.</param>
		public RestrictedIPData(string data)
		{
			// Any non-empty text succeeds here: if it is not an address, it becomes a Domain.
			Parse(data, false);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RestrictedIPData"/> class.
		/// </summary>
		/// <param name="restriction">the restriction type.</param>
		/// <param name="domainMachineOrUser">the data string.</param>
		/// <param name="macAddress">An optional string value for the MAC address.</param>
		public RestrictedIPData(RestrictedType restriction, string domainMachineOrUser, string? macAddress = null)
		{
			switch (restriction)
			{
				// Unknown restriction values fall back to Domain. A MAC address is kept only for
				// Machine rules.
				default:
				case RestrictedType.Domain:
					Domain = domainMachineOrUser;
					break;
				case RestrictedType.Machine:
					Machine = domainMachineOrUser;
					if (!string.IsNullOrEmpty(macAddress))
						MACAddress = macAddress;
					break;
				case RestrictedType.User:
					User = domainMachineOrUser;
					break;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RestrictedIPData"/> class.
		/// </summary>
		/// <param name="copyFrom">the instance to copy.</param>
		public RestrictedIPData(RestrictedIPData copyFrom)
		{
			_cidrBits = copyFrom._cidrBits;
			_ipAddress = copyFrom._ipAddress;
			_domainMachineOrUser = copyFrom._domainMachineOrUser;
			_macAddress = copyFrom._macAddress;
			_restriction = copyFrom._restriction;
			// A new dictionary is built so the copy and the source can change their allowed types
			// independently. Only keys are carried over, and every value becomes true.
			if (0 < copyFrom.CountAllowedApplicationTypes)
			{
				_dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();
				foreach (var applicationType in copyFrom._dictionaryAllowedApplicationTypes!.Keys)
				{
					_dictionaryAllowedApplicationTypes.Add(applicationType, true);
				}
			}
		}
		#endregion

		#region BaseVersionedData overrides

		/// <summary>
		/// <para>Gets a collection of <see cref="RandomizeParameter"/>s that describes how <see cref="VersionedData"/> should be randomized for a given version of this class.</para>
		/// </summary>
		/// <param name="version">The current version represented by this object.</param>
		/// <param name="parameters">A collection of <see cref="RandomizeParameter"/>s to build upon.</param>
		/// <returns>Returns a collection of <see cref="RandomizeParameter"/>s that describes how <see cref="VersionedData"/> should be randomized for a given version of this class.</returns>
		/// <exception cref="InvalidOperationException">If <see cref="CurrentVersion"/> is not valid for this class.</exception>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}
		#endregion

		#region Public Static Methods

		/// <summary>
		/// Utility function that determines if the two referenced dictionaries are equal based upon count and keys.
		/// </summary>
		/// <param name="dict1">The first dictionary to compare.</param>
		/// <param name="dict2">The second dictionary to compare.</param>
		/// <returns><c>true</c> if the combination of key and rule are equal; otherwise <c>false</c>.</returns>
		public static bool IsEqualDictionaryAllowedApplicationTypes(Dictionary<short, bool>? dict1, Dictionary<short, bool>? dict2)
		{
			// A null dictionary and an empty one compare as equal. Only keys are compared; the
			// bool values are ignored.
			var count1 = dict1?.Count ?? 0;
			var count2 = dict2?.Count ?? 0;

			var result = count1 == count2;

			if (result && 0 < count1)
			{
				foreach (var key in dict1!.Keys)
				{
					if (!dict2!.ContainsKey(key))
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Gets a string value for the combination of <paramref name="machineName"/> and <paramref name="macAddress"/>.
		/// </summary>
		/// <param name="machineName">The machine name.</param>
		/// <param name="macAddress">The MAC address.</param>
		/// <param name="forceToUpper">if <c>true</c>, force both fields to upper case.</param>
		/// <returns>Returns null if <paramref name="machineName"/> is null, returns <paramref name="machineName"/> if <paramref name="macAddress"/> is null; otherwise concatenates <paramref name="machineName"/> + ":" + <paramref name="macAddress"/>.</returns>
		public static string GetMachineNameMACAddressKey(string? machineName, string? macAddress, bool forceToUpper = false)
		{
			if (!forceToUpper)
			{
				// Without forceToUpper, a null machine name with no MAC returns null despite the
				// non-nullable return type. "HOST" with "AABBCCDDEEFF" gives "HOST:AABBCCDDEEFF".
				return string.IsNullOrEmpty(macAddress) ? machineName! : string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", machineName, ':', macAddress);
			}
			else
			{
				// With forceToUpper, a null machine name becomes an empty string instead of null.
				return string.IsNullOrEmpty(macAddress) ? (machineName ?? string.Empty).ToUpperInvariant() : string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", (machineName ?? string.Empty).ToUpperInvariant(), ':', macAddress.ToUpperInvariant());
			}
		}
		#endregion

		#region IComparable<IPRestriction> Members

		/// <summary>
		/// Compares this instance to another <see cref="RestrictedIPData"/> by their string representations, ignoring case.
		/// </summary>
		/// <param name="other">Another <see cref="RestrictedIPData"/> to compare.</param>
		/// <returns>A signed integer that indicates the relative order of the values being compared. The return value has these meanings: Less than zero - This instance is less than value. Zero - This instance is equal to value. Greater than zero - This instance is greater than value.</returns>
		public int CompareTo(RestrictedIPData other)
		{
			// Ordering follows ToString, so it depends on Version as well as on the data.
			return string.Compare(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Object Overrides

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			unchecked
			{
				// This covers the same fields Equals compares except base data. Objects equal
				// under Equals therefore still hash alike.
				int hash = AddressString?.GetHashCode() ?? 0;
				hash = hash * 31 + _cidrBits.GetHashCode();
				hash = hash * 31 + (_domainMachineOrUser?.GetHashCode() ?? 0);
				hash = hash * 31 + (int)_restriction;
				hash = hash * 31 + (_macAddress?.GetHashCode() ?? 0);
				// The key hashes are summed so the result does not depend on dictionary
				// enumeration order, matching the key-set comparison in Equals.
				int keys = 0;
				if (_dictionaryAllowedApplicationTypes != null)
				{
					foreach (short key in _dictionaryAllowedApplicationTypes.Keys)
					{
						keys += key.GetHashCode();
					}
				}
				return hash * 31 + keys;
			}
		}
		/// <summary>
		/// Writes the <see cref="RestrictedIPData"/> object in a human readable format which corresponds to an IP address, CIDR bits, application types, restriction type (if not IP address restriction), and version info.
		/// </summary>
		/// <returns>Human readable string representation.</returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(Key);
			// Version 3 and above append the allowed types and, from version 4, the MAC field, in
			// the layout ParseKey reads back.
			if (Version > 2)
				sb.Append(ToStringAdditionalInfo());
			return sb.ToString();
		}
		/// <summary>
		/// Creates a deep copy of the current <see cref="RestrictedIPData"/>.
		/// </summary>
		/// <returns>An object copy.</returns>
		public object Clone()
		{
			return new RestrictedIPData(this);
		}
		#endregion

		#region MivoRia.Common.Core.IO.BaseVersionedData Overrides

		/// <summary>
		/// Implements a JSON serialization scheme for this class's data members.
		/// </summary>
		/// <param name="writer"></param>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Intentionally not calling base.Write(...) since it writes the version.

			var jsonWriter = new JsonSerializationBuilder(writer);

			// Field order here does not matter, since Read looks each value up by key.
			jsonWriter
				.AddEntryAsList(JsonKeyDictionaryAllowedApplicationTypes, _dictionaryAllowedApplicationTypes)
				.AddEntry(JsonKeyRestriction, (long)_restriction)
				.AddEntry(JsonKeyAddressDomainMachineOrUser, ToStringAddressDomainMachineOrUser())
				.AddEntry(JsonKeyMACAddress, _macAddress);
		}

		/// <summary>
		/// Implements a JSON serialization scheme for this class's data members.
		/// </summary>
		/// <param name="reader"></param>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// Intentionally not calling base.Read(...) since it reads the version.

			var jsonReader = new JsonDeserializer(reader);

			_isReadFromBinary = true;
			// The restriction must be read before the address text, because
			// ParseAddressDomainMachineOrUser interprets that text by _restriction.
			_restriction = (RestrictedType)jsonReader.GetByte(JsonKeyRestriction);
			var addressDomainMachineOrUser = jsonReader.GetString(JsonKeyAddressDomainMachineOrUser);

			jsonReader.GetDictionaryFromList(JsonKeyDictionaryAllowedApplicationTypes, out _dictionaryAllowedApplicationTypes);
			_macAddress = jsonReader.GetString(JsonKeyMACAddress);

			// This runs last so that Version, _restriction and the MAC are already in place.
			ParseAddressDomainMachineOrUser(addressDomainMachineOrUser);
		}
		/// <summary>
		/// Implements a binary serialization scheme for this class's data members.
		/// </summary>
		/// <param name="writer">A <see cref="BinaryWriter"/> interface to persist the object to.</param>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			var version = Version;

			// Version 4 and above store the body as BSON. Older versions keep the field-by-field
			// layout so their records can still be written in that form.
			if (version > 3)
			{
				JsonObject.WriteBson(this, writer);
			}
			else
			{
				// The legacy layout is: restriction byte (version 2+), address text, allowed types
				// (version 3+), then an end-of-record marker. Read must mirror this order exactly.
				if (version > 1)
					writer.Write((byte)_restriction);

				BinaryFileUtility.WriteVarString1(writer, ToStringAddressDomainMachineOrUser());

				if (version > 2)
				{
					BinaryFileUtility.WriteDictionary(writer, _dictionaryAllowedApplicationTypes);
				}

				BinaryFileUtility.WriteEndOfRecord(writer);
			}
		}

		/// <summary>
		/// Implements a binary serialization one-line format scheme for this class's data members where each field is separated by <see cref="TextFile.PipeDelimiter"/>.
		/// </summary>
		/// <param name="writer">A <see cref="TextFile"/> interface to persist the object to.</param>
		public void Write(TextFile writer)
		{
			writer.WriteNextField(ToString());
		}
		/// <summary>
		/// Implements a binary deserialization scheme for this class's data members.
		/// </summary>
		/// <param name="reader">A <see cref="BinaryReader"/> interface to depersist the object from.</param>
		public override void Read(BinaryReader reader)
		{
			// The flag is set before base.Read, which supplies the Version that selects the layout
			// below.
			_isReadFromBinary = true;
			base.Read(reader);

			var version = Version;

			if (version > 3)
			{
				JsonObject.ReadBson(this, reader);
			}
			else
			{
				// Clearing first leaves fields absent from older layouts at their defaults. A
				// version 1 record has no restriction byte, so its restriction stays
				// IPAddressWithCidrBits and the text goes through Parse.
				Clear();

				if (version > 1)
					_restriction = (RestrictedType)reader.ReadByte();

				string? value = null;
				BinaryFileUtility.ReadVarString1(reader, ref value);
				ParseAddressDomainMachineOrUser(value);

				if (version > 2)
				{
					BinaryFileUtility.ReadDictionary(reader, ref _dictionaryAllowedApplicationTypes);
				}

				BinaryFileUtility.ReadEndOfRecord(reader);
			}
		}

		/// <summary>
		/// Implements a binary serialization one-line format scheme for this class's data members where each field is separated by <see cref="TextFile.PipeDelimiter"/>.
		/// </summary>
		/// <param name="reader">A <see cref="TextFile"/> interface to depersist the object to.</param>
		public void Read(TextFile reader)
		{
			// Objects loaded from text compare without base data unless the other side came from a
			// binary or JSON read.
			_isReadFromBinary = false;
			var data = reader.ReadNextField();
			ParseKey(data);
		}
		#endregion

		#region Implementation of IMonitor

		/// <summary>
		/// Emits the HTML header. Override as needed.
		/// </summary>
		/// <param name="format">When HTML, this causes the header to be built with the compact style.</param>
		public override string? GetMonitorHeader(MonitorFormat format)
		{
			return HtmlUtility.Table();
		}

		/// <summary>
		/// Emits the HTML content. Override as needed.
		/// </summary>
		/// <param name="format">When HTML, this causes the content to be built with the compact style.</param>
		public override string? GetMonitorContent(MonitorFormat format)
		{
			var html = new HtmlWriter(128);
			html.Tr().Td().Nobr(ToString()).TdEnd().TrEnd();
			return html.ToString();
		}

		#endregion

		#region IEquatable<IPRestriction> Members

		/// <inheritdoc/>
		public override bool Equals(object? obj)
		{
			return Equals(obj as RestrictedIPData);
		}
		/// <summary>
		/// <para>Compares the value of this instance to another <see cref="RestrictedIPData"/>.</para>
		/// </summary>
		/// <param name="other">Another <see cref="RestrictedIPData"/> to compare.</param>
		public bool Equals(RestrictedIPData? other)
		{
			// Base data, such as Version, takes part in equality only when either object was
			// loaded through a binary or JSON Read.
			var binaryEquals = _isReadFromBinary || ((object?)other != null && other._isReadFromBinary);

			var result =
				(
					((object?)other != null) &&
					(
						(binaryEquals == false) ||
						base.Equals(other)
					)
					&& String.Equals(AddressString, other.AddressString)
					&& _cidrBits.Equals(other._cidrBits)
					&& String.Equals(_domainMachineOrUser, other._domainMachineOrUser)
					&& _restriction.Equals(other._restriction)
					&& String.Equals(_macAddress, other._macAddress)
				);

			// other is not null here, because result is already false when other is null.
			if (result && !IsEqualDictionaryAllowedApplicationTypes(_dictionaryAllowedApplicationTypes, other!._dictionaryAllowedApplicationTypes))
				result = false;

			return result;

		}

		#endregion

		#region IRandomize Members

		/// <summary>
		/// Implemented interface method to randomize this object's data. Allows configuration of <see cref="RandomizeParameter"/>s and therefore more precise control of how an object is randomized.
		/// </summary>
		/// <param name="parameters">A dictionary of <see cref="RandomizeParameter"/> objects used to randomize this object. Values must be <see cref="IComparable"/>.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();

			// randomize the version, clear before version gets set
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			var version = Version;

			// A version 1 object keeps the IPAddressWithCidrBits restriction set by Clear.
			if (version > 1)
				_restriction = (RestrictedType)RandomizeUtility.RandomByte(parameters, RandomizeRestriction);

			switch (_restriction)
			{
				case RestrictedType.IPAddressWithCidrBits:
					// The bits and address are written straight to the fields, so the CidrBits
					// limits are not applied to random values.
					_cidrBits = RandomizeUtility.RandomByte(parameters, RandomizeCidrBits);
					_ipAddress = new IPAddressStruct(RandomizeUtility.RandomLong(parameters, RandomizeIPAddress));
					break;
				case RestrictedType.Domain:
					Domain = RandomizeUtility.RandomString(parameters, RandomizeDomain);
					break;
				case RestrictedType.Machine:
					// Machine and User reuse the domain string parameter for their random text.
					Machine = RandomizeUtility.RandomString(parameters, RandomizeDomain);
					break;
				case RestrictedType.User:
					User = RandomizeUtility.RandomString(parameters, RandomizeDomain);
					break;
			}

			if (version > 2)
			{
				var lenApplicationTypes = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryAllowedApplicationTypeSize);

				_dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();

				for (var i = 0; i < lenApplicationTypes; ++i)
				{
					var applicationType = RandomizeUtility.RandomShort(parameters, RandomizeAllowedApplicationType);
					// Duplicate random values collapse into one key, so the dictionary may hold
					// fewer entries than lenApplicationTypes.
					_dictionaryAllowedApplicationTypes[applicationType] = true;
				}

				if (version > 3)
				{
					if (_restriction == RestrictedType.Machine)
					{
						// Six bytes formatted as X2 give 12 hex characters, for example
						// "0A1B2C3D4E5F", which fits the 12-character MACAddress limit.
						MACAddress = string.Format(CultureInfo.InvariantCulture,
							"{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
							RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
							RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
							RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
							RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
							RandomizeUtility.RandomByte(parameters, RandomizeMACAddress),
							RandomizeUtility.RandomByte(parameters, RandomizeMACAddress)
						);
					}
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Determines whether the passed <paramref name="address"/> is included in the restriction.
		/// </summary>
		/// <param name="address">The address to evaluate.</param>
		/// <returns><c>true</c> if the <paramref name="address"/> is the same as the IP address in the binary bits; otherwise <c>false</c>.</returns>
		public bool IsMatch(IPAddress? address)
		{
			// A rule without an address never matches, and neither does a null candidate.
			if (_ipAddress == null || address == null)
				return false;

#pragma warning disable CS0618 // Type or member is obsolete
			return IPAddressUtility.IsMatch(_ipAddress.Value.GetAddressBytes(), _cidrBits, address.GetAddressBytes());
#pragma warning restore CS0618 // Type or member is obsolete
		}

		/// <summary>
		/// Determines whether the passed <paramref name="address"/> is included in the restriction.
		/// </summary>
		/// <param name="address">The address to evaluate.</param>
		/// <returns><c>true</c> if the <paramref name="address"/> is the same as the IP address in the binary bits; otherwise <c>false</c>.</returns>
		public bool IsMatch(IPAddressStruct address)
		{
			if (_ipAddress == null)
				return false;

#pragma warning disable CS0618 // Type or member is obsolete
			return IPAddressUtility.IsMatch(_ipAddress.Value.GetAddressBytes(), _cidrBits, address.GetAddressBytes());
#pragma warning restore CS0618 // Type or member is obsolete
		}


		/// <summary>
		/// Determines whether the passed struct (<paramref name="addressBytes"/>) is included in the restriction.
		/// </summary>
		/// <param name="addressBytes">The address to evaluate.</param>
		/// <returns><c>true</c> if the <paramref name="addressBytes"/> is the same as the IP address in the binary bits; otherwise <c>false</c>.</returns>
		public bool IsMatch(byte[] addressBytes)
		{
			if (_ipAddress == null)
				return false;

#pragma warning disable CS0618 // Type or member is obsolete
			return IPAddressUtility.IsMatch(_ipAddress.Value.GetAddressBytes(), _cidrBits, addressBytes);
#pragma warning restore CS0618 // Type or member is obsolete
		}


		/// <summary>
		/// Determines whether the passed <paramref name="domain"/> is included in the restriction.
		/// Matches are done by comparing subdomains from right to left (start to end).
		/// Example:
		///		If <see cref="Domain"/> is "domain.com", then the following <paramref name="domain"/> parameter values are considered a match:
		///		1) domain.com
		///		2) www.domain.com
		///		3) sub.www.domain.com
		/// </summary>
		/// <param name="domain">The domain to evaluate.</param>
		/// <returns><c>true</c> if <paramref name="domain"/> matches the current this in the order above; otherwise <c>false</c>.</returns>
		public bool IsMatch(string domain)
		{
			if (!IsDomain || string.IsNullOrEmpty(domain))
				return false;

			var result = false;
			var parts = 0;
			// This substring check rejects domains that cannot contain the rule text before any
			// splitting.
			var index = domain.IndexOf(_domainMachineOrUser!, StringComparison.InvariantCultureIgnoreCase);
			var lastIndex = 0;
			string? tryDomain = null;
			string[]? splitDomain = null;

			if (0 <= index)
			{
				// Check the domain by splitting
				splitDomain = domain.Split('.');
				parts = splitDomain.Length;
				lastIndex = parts - 2;

				for (; 0 <= lastIndex; lastIndex--)
				{
					tryDomain = string.Join(".", splitDomain, lastIndex, parts - lastIndex);
					if (tryDomain.Equals(_domainMachineOrUser, StringComparison.InvariantCultureIgnoreCase))
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Determines whether the passed <paramref name="domainOrIPAddress"/> is included in the restriction.
		/// </summary>
		/// <param name="domainOrIPAddress">Either a domain or IP address to evaluate.</param>
		/// <returns><c>true</c> if the <paramref name="domainOrIPAddress"/> matches the current this in the order above; otherwise <c>false</c>.</returns>
		public bool IsMatchDomainOrIPAddress(string domainOrIPAddress)
		{
			if (string.IsNullOrEmpty(domainOrIPAddress))
				return false;

			if (IPAddress.TryParse(domainOrIPAddress, out var ipAddress))
				return IsMatch(ipAddress);

			// Text that is neither an address nor accepted by RegexDomain returns false.
			if (RegexDomain.Match(domainOrIPAddress).Success)
				return IsMatch(domainOrIPAddress);

			return false;
		}

		/// <summary>
		/// Determines whether the passed <paramref name="applicationTypeId"/> is allowed for this rule.
		/// </summary>
		/// <param name="applicationTypeId">The application type ID to evaluate.</param>
		/// <returns><c>true</c> if there are no allowable application types or if <paramref name="applicationTypeId"/> is in the set; otherwise <c>false</c>.</returns>
		public bool IsApplicationTypeAllowed(short applicationTypeId)
		{
			// No allowed types, whether null or empty, means every application type is allowed.
			return (_dictionaryAllowedApplicationTypes == null || _dictionaryAllowedApplicationTypes.Count == 0) || _dictionaryAllowedApplicationTypes.ContainsKey(applicationTypeId);
		}

		/// <inheritdoc cref="ParseIPAddress(string, bool)"/>
		public bool Parse(string? data, bool doClear = true)
		{
			if (string.IsNullOrEmpty(data))
				return false;

			data = data.Trim();

			// Address parsing is tried first. Any other non-empty text becomes a Domain, so this
			// returns false only for null or empty input.
			bool result = ParseIPAddress(data, doClear);

			if (!result)
			{
				Domain = data; //Domain sets to a '.'-delimited data string
				result = true;
			}

			return result;
		}
		/// <summary>
		/// Parses the <paramref name="key"/> of data string. When no '|' token is found in the <paramref name="key"/>, this function operates the same way as <see cref="Parse(string,bool)"/>.
		/// </summary>
		/// <param name="key">The data string.</param>
		/// <returns><c>true</c> if the parsed <paramref name="key"/> is a valid address; otherwise <c>false</c>.</returns>
		public bool ParseKey(string? key)
		{
			// Clearing first means a null or empty key leaves the object in its cleared state.
			Clear();

			if (string.IsNullOrEmpty(key))
				return false;

			bool result;
			byte b;
			// Fields are split on '|', so no field value may contain that character.
			string[] args = key!.Split('|');
			int len = args.Length;

			if (2 <= len)
			{
				// A prefix that does not parse as a byte becomes 0, that is,
				// IPAddressWithCidrBits.
				byte.TryParse(args[0], out b);
				_restriction = (RestrictedType)b;
				result = ParseAddressDomainMachineOrUser(args[1].Trim());

				if ((result) && (2 < len))
				{
					// The third field may be empty, as in "2|HOST||AABBCCDDEEFF", in which case
					// the MAC is still taken from the fourth field.
					TryParseDictionaryAllowedApplicationTypes(args[2].Trim());

					// The MAC is read only when the address part parsed successfully.
					if (3 < len)
						MACAddress = args[3];

				}
			}
			else
			{
				//<code>RestrictedIPData.Restriction</code> was not found; try to parse based upon <code>IPAddress</code> or <code>Domain</code> data.
				result = ParseAddressDomainMachineOrUser(key);
			}

			return result;
		}

		/// <summary>
		/// Adds an allowable <see cref="ApplicationType"/> to the restricted rule pertaining to IP address access.
		/// </summary>
		/// <param name="applicationTypeId">The application type ID to allow.</param>
		public void AddAllowedApplicationType(short applicationTypeId)
		{
			if (_dictionaryAllowedApplicationTypes == null)
				_dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();

			// Only the key matters; the value is always true.
			_dictionaryAllowedApplicationTypes[applicationTypeId] = true;
		}

		#endregion

		#region Private Methods

		private void Clear()
		{
			// This is the enum's zero value, the same one a failed prefix parse yields.
			_restriction = RestrictedType.IPAddressWithCidrBits;

			_ipAddress = null;
			_cidrBits = 0;

			_domainMachineOrUser = null;

			_dictionaryAllowedApplicationTypes = null;
			_macAddress = null;
		}
		/// <summary>
		/// Parses the data into a valid IP address and the associated CIDR net mask bits. (The '/' delimits the netmask bits.)
		/// </summary>
		/// <param name="data">The data to parse.</param>
		/// <param name="doClear">Calls <see cref="Clear"/> prior to attempted parse if <c>true</c>.</param>
		/// <returns><c>true</c> if parsing was successful; otherwise <c>false</c>.</returns>
		private bool ParseIPAddress(string? data, bool doClear)
		{
			if (doClear)
				Clear();

			if (string.IsNullOrEmpty(data))
				return false;

			var result = false;

			string? cidrBits;
			byte bits = 0;
			var lastIndexOfSeparator = data.LastIndexOf('/');

			if (0 <= lastIndexOfSeparator)
			{
				cidrBits = data.Substring(lastIndexOfSeparator + 1);
				data = data.Substring(0, lastIndexOfSeparator);

				// Input like "/24", with no address, is rejected.
				if (data.Length == 0)
					return false;

				// An unparsable or out-of-byte-range mask leaves bits at 0, which selects the
				// full-length fallback below.
				byte.TryParse(cidrBits, out bits);
			}

			if (IPAddressStruct.TryParse(data!, out _ipAddress))
			{
				result = true;
				_restriction = RestrictedType.IPAddressWithCidrBits;

				// CidrBits is set after _ipAddress so that validation uses the parsed address
				// family.
				if (0 < bits)
					CidrBits = bits;
				else
					_cidrBits = IPAddressUtility.GetMaxBits(_ipAddress.Value);
			}

			return result;
		}

		/// <summary>
		/// Gets the address, domain, machine, or user as per <see cref="_restriction"/>.
		/// </summary>
		private string? ToStringAddressDomainMachineOrUser()
		{
			var sb = new StringBuilder();

			switch (_restriction)
			{
				case RestrictedType.IPAddressWithCidrBits:
					if (_ipAddress != null)
						sb.Append(AddressWithCidrBitsString);
					break;
				default:
					if (!string.IsNullOrEmpty(_domainMachineOrUser))
						sb.Append(_domainMachineOrUser);
					break;
			}

			// This returns an empty string, not null, when nothing is set.
			return sb.ToString();
		}
		/// <summary>
		/// Returns a string representation of all fields from the version member, to the last version member.
		/// </summary>
		/// <returns>Returns a string representation of all fields from the version member, to the last version member.</returns>
		private string ToStringAdditionalInfo()
		{
			var sb = new StringBuilder();

			var version = Version;
			var allAppTypes = _dictionaryAllowedApplicationTypes?.Keys.ToArray();
			var allAppTypesCount = allAppTypes?.Length ?? 0;
			var hasVersion4 = version > 3;

			// With types {1, 5} and version 4 this yields "|1-5|AABBCCDDEEFF". With no types and
			// version 4 it yields "||" plus the MAC. With no types and version 3 it yields an
			// empty string.
			if ((0 < allAppTypesCount) || hasVersion4)
				sb.Append(SeparatorField);

			if (0 < allAppTypesCount)
			{
				for (var j = 0; j < allAppTypesCount; ++j)
				{
					if (0 < j)
						sb.Append(SeparatorApplicationType);
					sb.Append(allAppTypes![j]);
				}
			}

			if (hasVersion4)
			{
				sb.Append(SeparatorField);
				sb.Append(_macAddress);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Parses the <paramref name="data"/> parameter into sublines where each subline is separated by <see cref="SeparatorApplicationType"/>.
		/// These subline are integer values that correspond to an <see cref="ApplicationType"/> value.
		/// </summary>
		/// <param name="data">The data to parse.</param>
		private void TryParseDictionaryAllowedApplicationTypes(string? data)
		{
			if (string.IsNullOrEmpty(data))
				return;

			data = data!.Trim();

			if (!string.IsNullOrEmpty(data))
			{
				var subArgs = data.Split(SeparatorApplicationType);
				if (0 != subArgs.Length)
				{
					// The dictionary is created even if no part parses. Non-numeric or
					// out-of-short-range parts are skipped, and an empty result allows every
					// application type.
					_dictionaryAllowedApplicationTypes = new Dictionary<short, bool>();
					foreach (var subArg in subArgs)
					{
						if (short.TryParse(subArg, out var subApplicationType))
							_dictionaryAllowedApplicationTypes[subApplicationType] = true;
					}
				}
			}
		}

		/// <summary>
		/// <para>When <see cref="Version"/> is one or less, calls <see cref="Parse"/>.</para>
		/// <para>When <see cref="Version"/> is greater than one, it is parsed as per <see cref="_restriction"/>.</para>
		/// </summary>
		/// <param name="data">The data to parse.</param>
		/// <returns>Returns the result of the parsing.</returns>
		private bool ParseAddressDomainMachineOrUser(string? data)
		{
			bool hasParsedSuccessfully;

			// From version 2 the text is interpreted by _restriction alone. Domain, Machine and
			// User always report success, and a restriction value outside the enum stores nothing
			// yet still returns true.
			if (Version > 1)
			{
				hasParsedSuccessfully = true;

				switch (_restriction)
				{
					case RestrictedType.Domain:
						Domain = data;
						break;
					case RestrictedType.IPAddressWithCidrBits:
						hasParsedSuccessfully = ParseIPAddress(data!.Trim(), false);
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
				// Version 1 data carries no restriction, so the address-then-domain fallback of
				// Parse decides the type.
				hasParsedSuccessfully = Parse(data, false);
			}

			return hasParsedSuccessfully;
		}
		#endregion
	}
}
