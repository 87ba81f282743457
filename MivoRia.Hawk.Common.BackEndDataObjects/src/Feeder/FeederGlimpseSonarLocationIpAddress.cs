/*
 * A versioned data object that holds a location's external IP range and an optional internal IP
 * range, plus an id and a change date. Each range is kept as start address bytes, with either end
 * address bytes or a CIDR prefix length. It is built from a GlimpseSonarLocationIpAddress by
 * parsing that object's range strings through ValidateIpAddresses. It is copied field by field,
 * stored as BSON through the short-keyed dictionary Write/Read pair, shown as HTML monitor tables
 * and filled with random test values. IsInIpRange checks a client's external and internal address
 * bytes against both ranges, and a range that is not set places no limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[Serializable]
	[DataContract]
    public class FeederGlimpseSonarLocationIpAddress
		: BaseVersionedData, ICloneable, IEquatable<FeederGlimpseSonarLocationIpAddress>, IRandomize, IMonitorHeaderContentFooterPivoted
    {
        #region Common

        private const string ClassName = "FeederGlimpseSonarLocationIpAddress";

		/// <summary>
		/// Randomize fills the internal range only when the randomized Version is above 1, so a
		/// version 1 object it produces carries at most the external range.
		/// </summary>
		public const byte CurrentVersionValue = 2;

		public const string RandomizeVersionKey = "FeederGlimpseSonarLocationIpAddress.Version";
		public const string RandomizeChangeDateKey = "FeederGlimpseSonarLocationIpAddress.ChangeDate";
		public const string RandomizeCidrBitsKey = "FeederGlimpseSonarLocationIpAddress.CidrBits";
		public const string RandomizeCidrBitsInternalKey = "FeederGlimpseSonarLocationIpAddress.CidrBitsInternal";
		public const string RandomizeHasExternalIpKey = "FeederGlimpseSonarLocationIpAddress.HasExternalIp";
		public const string RandomizeHasInternalIpKey = "FeederGlimpseSonarLocationIpAddress.HasInternalIp";
		public const string RandomizeHasInternalIpRangeEndKey = "FeederGlimpseSonarLocationIpAddress.HasInternalIpRangeEnd";
		public const string RandomizeHasIpRangeEndKey = "FeederGlimpseSonarLocationIpAddress.HasIpRangeEnd";
		public const string RandomizeIdKey = "FeederGlimpseSonarLocationIpAddress.Id";
		public const string RandomizeIsIPv6Key = "FeederGlimpseSonarLocationIpAddress.IsIPv6";
		public const string RandomizeIsInternalIPv6Key = "FeederGlimpseSonarLocationIpAddress.IsInternalIPv6";
		public const string RandomizeIpRangeEndBytesKey = "FeederGlimpseSonarLocationIpAddress.IpRangeEndBytes";
		public const string RandomizeIpRangeStartBytesKey = "FeederGlimpseSonarLocationIpAddress.IpRangeStartBytes";
		public const string RandomizeInternalIpRangeEndBytesKey = "FeederGlimpseSonarLocationIpAddress.InternalIpRangeEndBytes";
		public const string RandomizeInternalIpRangeStartBytesKey = "FeederGlimpseSonarLocationIpAddress.InternalIpRangeStartBytes";
		public const string RandomizeIsActiveKey = "FeederGlimpseSonarLocationIpAddress.IsActive";

		/// <summary>
		/// The randomized Version defaults to the current version, so random objects normally take
		/// the internal-range branch in Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion
			= new RandomizeParameter(
				RandomizeVersionKey,
				CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeChangeDate
			= new RandomizeParameter(
				RandomizeChangeDateKey,
				0L,
				100L);
		/// <summary>
		/// Zero is listed three times among these prefix lengths. A zero prefix shows as a bare
		/// address in the pivoted monitor row but as "/0" in GetMonitorContent.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCidrBits
			= new RandomizeParameter(
				RandomizeCidrBitsKey,
				0,
				0,
				0,
				8,
				16,
				24);
		private static readonly RandomizeParameter RandomizeCidrBitsInternal
			= new RandomizeParameter(
				RandomizeCidrBitsInternalKey,
				0,
				0,
				0,
				8,
				16,
				24);
        private static readonly RandomizeParameter RandomizeHasExternalIp
            = new BooleanRandomizeParameter (
				RandomizeHasExternalIpKey, 80
				);
		private static readonly RandomizeParameter RandomizeHasInternalIp
			= new BooleanRandomizeParameter(
				RandomizeHasInternalIpKey
				);
		private static readonly RandomizeParameter RandomizeHasInternalIpRangeEnd
			= new BooleanRandomizeParameter(
				RandomizeHasInternalIpRangeEndKey
				);
		private static readonly RandomizeParameter RandomizeHasIpRangeEnd
			= new BooleanRandomizeParameter(
				RandomizeHasIpRangeEndKey
				);
		private static readonly RandomizeParameter RandomizeId
			= new RandomizeParameter(
				RandomizeIdKey,
				1L,
				100L);
		private static readonly RandomizeParameter RandomizeIsIPv6
			= new BooleanRandomizeParameter(
				RandomizeIsIPv6Key
				);
		private static readonly RandomizeParameter RandomizeIsInternalIPv6
			= new BooleanRandomizeParameter(
				RandomizeIsInternalIPv6Key
				);
		private static readonly RandomizeParameter RandomizeIpRangeEndBytes
			= new RandomizeParameter(
				RandomizeIpRangeEndBytesKey,
				byte.MinValue,
				byte.MaxValue);
		private static readonly RandomizeParameter RandomizeIpRangeStartBytes
			= new RandomizeParameter(
				RandomizeIpRangeStartBytesKey,
				byte.MinValue,
				byte.MaxValue);
		private static readonly RandomizeParameter RandomizeInternalIpRangeEndBytes
			= new RandomizeParameter(
				RandomizeInternalIpRangeEndBytesKey,
				byte.MinValue,
				byte.MaxValue);
		private static readonly RandomizeParameter RandomizeInternalIpRangeStartBytes
			= new RandomizeParameter(
				RandomizeInternalIpRangeStartBytesKey,
				byte.MinValue,
				byte.MaxValue);
		private static readonly RandomizeParameter RandomizeIsActive
			= new RandomizeParameter(
				RandomizeIsActiveKey,
				1,
				1,
				1,
				1,
				0);

		/// <summary>
		/// This is the prefix length for the external range. It is meaningful when no end address
		/// is set: Randomize forces it to 0 whenever it creates end bytes, and ValidateIpAddresses
		/// sets it to 0 when there is no start.
		/// </summary>
		private byte _cidrBits;
		private byte _cidrBitsInternal;
		/// <summary>
		/// Each address array is either null, meaning that part of the range is absent, or raw
		/// address bytes of the length System.Net.IPAddress accepts, such as 4 for IPv4 or 16 for
		/// IPv6.
		/// </summary>
		private byte[] _ipRangeEndBytes;
		private byte[] _ipRangeStartBytes;
		private byte[] _internalIpRangeEndBytes;
		private byte[] _internalIpRangeStartBytes;
		private DateTime _changeDate;
		private int _id;

        #endregion

        #region Properties

        /// <summary>
        /// ChangeDate has no DataMember attribute, so DataContract serialization skips it, while
        /// the dictionary Write/Read pair does store it under "CD".
        /// </summary>
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

		[DataMember]
		public byte CidrBits
        {
            get { return _cidrBits; }
			set { _cidrBits = value; }
        }

		[DataMember]
		public byte CidrBitsInternal
        {
            get { return _cidrBitsInternal; }
			set { _cidrBitsInternal = value; }
        }

		[DataMember]
		public int Id
        {
            get { return _id; }
			set { _id = value; }
        }

		[DataMember]
		public byte[] IpRangeEndBytes
        {
            get { return _ipRangeEndBytes; }
			set { _ipRangeEndBytes = value; }
        }

		[DataMember]
		public byte[] IpRangeStartBytes
        {
            get { return _ipRangeStartBytes; }
			set { _ipRangeStartBytes = value; }
        }

		[DataMember]
		public byte[] InternalIpRangeEndBytes
        {
            get { return _internalIpRangeEndBytes; }
			set { _internalIpRangeEndBytes = value; }
        }

		[DataMember]
		public byte[] InternalIpRangeStartBytes
        {
            get { return _internalIpRangeStartBytes; }
			set { _internalIpRangeStartBytes = value; }
        }

        /// <summary>
        /// The address family is taken from the start bytes only; the end bytes are never checked
        /// against it.
        /// </summary>
        public bool IsIPv4
        {
            get { return IPAddressUtility.IsIPAddressv4(_ipRangeStartBytes); }
        }

        public bool IsIPv6
        {
            get { return IPAddressUtility.IsIPAddressv6(_ipRangeStartBytes); }
        }

        public bool IsInternalIPv4
        {
            get { return IPAddressUtility.IsIPAddressv4(_internalIpRangeStartBytes); }
        }

        public bool IsInternalIPv6
        {
            get { return IPAddressUtility.IsIPAddressv6(_internalIpRangeStartBytes); }
        }

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <summary>
		/// The id is returned boxed as an object.
		/// </summary>
		public object Key
		{
			get { return _id; }
		}
		public override int DictionaryCapacity
		{
			get { return 11; }
		}

		#endregion

		#region Constructors

        public FeederGlimpseSonarLocationIpAddress()
        {
        }

		public FeederGlimpseSonarLocationIpAddress(int id)
		{
			_id = id;
		}

		/// <summary>
		/// Both ranges are parsed independently, so either one may be absent. An end without a
		/// start, or a start that is neither IPv4 nor IPv6, throws InvalidDataException from
		/// ValidateIpAddresses.
		/// </summary>
		public FeederGlimpseSonarLocationIpAddress(GlimpseSonarLocationIpAddress data)
		{
			_changeDate = data.ChangeDate;
			_id = data.Id;
			ValidateIpAddresses(
				data.IpRangeStart,
				data.IpRangeEnd,
				out _ipRangeStartBytes,
				out _ipRangeEndBytes,
				out _cidrBits);
			ValidateIpAddresses(
				data.InternalIpRangeStart,
				data.InternalIpRangeEnd,
				out _internalIpRangeStartBytes,
				out _internalIpRangeEndBytes,
				out _cidrBitsInternal);
		}

		/// <summary>
		/// Clone relies on this constructor. The byte arrays go through ObjectUtility.Clone, while
		/// the scalar fields and both prefix lengths are assigned directly.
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

		#region Helpers

		/// <summary>
		/// Passes this class's current version and version key to RandomizeUtility, so callers can
		/// get parameter sets suited to an older version of this object.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(
				version,
				parameters,
				CurrentVersionValue,
				RandomizeVersionKey);
		}

		/// <summary>
		/// There are three cases. If a start string is given, IPAddressUtility parses the start and
		/// the possibly null end into bytes and a prefix length, and the start must then be IPv4 or
		/// IPv6. If only an end is given, it throws. If neither is given, all outputs are cleared:
		/// null arrays and a prefix of 0.
		/// </summary>
		private static void ValidateIpAddresses(string ipRangeStartString, string ipRangeEndString, out byte[] ipRangeStartBytes, out byte[] ipRangeEndBytes, out byte cidrBits)
		{
			if (null != ipRangeStartString)
			{
				IPAddressUtility.ValidateIpAddresses(
					ipRangeStartString,
					ipRangeEndString,
					out ipRangeStartBytes,
					out ipRangeEndBytes,
					out cidrBits);
				// This second check runs after parsing, so anything IPAddressUtility accepts that
				// is neither IPv4 nor IPv6 is still rejected, with the original string in the
				// message.
				if (!IPAddressUtility.IsIPAddressv4(ipRangeStartBytes)
					&& !IPAddressUtility.IsIPAddressv6(ipRangeStartBytes))
				{
					throw new InvalidDataException("IP address must be either IPv4 or IPv6: " + ipRangeStartString + ".");
				}
			}
			else if (null != ipRangeEndString)
			{
				throw new InvalidDataException("IP address range must contain a start: " + ipRangeEndString + ".");
			}
			else
			{
				ipRangeStartBytes = null;
				ipRangeEndBytes = null;
				cidrBits = 0;
			}
		}

		#endregion

        #region ICloneable

        public object Clone()
        {
			return new FeederGlimpseSonarLocationIpAddress(this);
        }

        #endregion

        #region IBinaryReaderWriter

		/// <summary>
		/// The base fields are written before the BSON body, and Read restores them in the same
		/// order. Changing the order on one side only would misalign the stream.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			JsonObject.WriteBson(this, writer, true, 4);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadBson(this, reader, true);
		}

		#endregion

		#region IJsonReaderWriterDictionary

		/// <summary>
		/// Read looks fields up by these short keys. Renaming one means data already stored under
		/// the old key is no longer found.
		/// </summary>
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyId = "ID";
		private const string JsonKeyIpRangeEndBytes = "IE";
		private const string JsonKeyIpRangeStartBytes = "IS";
		private const string JsonKeyInternalIpRangeEndBytes = "IIE";
		private const string JsonKeyInternalIpRangeStartBytes = "IIS";
		private const string JsonKeyCidrBits = "CB";
		private const string JsonKeyCidrBitsInternal = "CBI";

		/// <summary>
		/// Entries are written in a different order from the key list, which is harmless because
		/// Read fetches each value by key rather than by position.
		/// </summary>
		public override void Write(System.Collections.Generic.IDictionary<string, JsonObject> writer)
		{
			var serializer = new JsonSerializationBuilder(writer);
			//Version not saved here
			serializer
				.AddEntry(JsonKeyChangeDate, _changeDate)
				.AddEntry(JsonKeyId, _id)
				.AddEntry(JsonKeyIpRangeEndBytes, _ipRangeEndBytes)
				.AddEntry(JsonKeyIpRangeStartBytes, _ipRangeStartBytes)
				.AddEntry(JsonKeyCidrBits, _cidrBits)
				.AddEntry(JsonKeyInternalIpRangeEndBytes, _internalIpRangeEndBytes)
				.AddEntry(JsonKeyInternalIpRangeStartBytes, _internalIpRangeStartBytes)
				.AddEntry(JsonKeyCidrBitsInternal, _cidrBitsInternal);
		}

		/// <summary>
		/// Each field is overwritten from its key, including both prefix lengths, so the object
		/// holds no leftover state from before the read.
		/// </summary>
		public override void Read(System.Collections.Generic.IDictionary<string, JsonObject> reader)
		{
			var deserializer = new JsonDeserializer(reader);
			//Version not saved here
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

		#region IMonitorHeaderContentFooter

		public override string GetMonitorContent(MonitorFormat format)
		{
			var content = new HtmlWriter();
			content.TableKeyValueRecord("Version", Version);
			content.TableKeyValueRecord(JsonKeyId, _id);
			System.Net.IPAddress ipAddress;
			// The internal range is handled separately below, so a location with only an internal
			// range still shows it here.
			if (null != _ipRangeStartBytes)
			{
				ipAddress = new System.Net.IPAddress(_ipRangeStartBytes);
				content.TableKeyValueRecord("Ip-Range-Start", _cidrBits < (_ipRangeStartBytes.Length * 8) ? string.Format("{0}/{1}", ipAddress, _cidrBits) : ipAddress.ToString());
				if (null != _ipRangeEndBytes)
				{
					content.TableKeyValueRecord("Ip-Range-End", new System.Net.IPAddress(_ipRangeEndBytes));
				}
			}
			if (null != _internalIpRangeStartBytes)
			{
				ipAddress = new System.Net.IPAddress(_internalIpRangeStartBytes);
				content.TableKeyValueRecord("Internal-Ip-Range-Start", _cidrBitsInternal < (_internalIpRangeStartBytes.Length * 8) ? string.Format("{0}/{1}", ipAddress, _cidrBitsInternal) : ipAddress.ToString());
				if (null != _internalIpRangeEndBytes)
				{
					content.TableKeyValueRecord("Internal-Ip-Range-End", new System.Net.IPAddress(_internalIpRangeEndBytes));
				}
			}
			content.TableKeyValueRecord("Change-Date (UTC)", _changeDate);
			return content.ToString();
		}

		#endregion

		#region IMonitorHeaderContentFooterPivoted

		/// <summary>
		/// These column headings must stay in the same order as the cells written by
		/// GetMonitorContentPivoted, because each row is placed under this header.
		/// </summary>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			var content = new HtmlWriter();
			content.Table()
				.Tr()
				.Th(JsonKeyId)
				.Th("Ip-Range-Start")
				.Th("Ip-Range-End")
				.Th("Internal-Ip-Range-Start")
				.Th("Internal-Ip-Range-End")
				.TrEnd();
			return content.ToString();
		}

		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			var content = new HtmlWriter();
			// The IPAddress objects are built only when the bytes exist; the null checks inside
			// the row repeat this test before ToString is called.
			System.Net.IPAddress ipRangeStart = (null != _ipRangeStartBytes) ? new System.Net.IPAddress(_ipRangeStartBytes) : null;
			System.Net.IPAddress internalIpRangeStart = (null != _internalIpRangeStartBytes) ? new System.Net.IPAddress(_internalIpRangeStartBytes) : null;
			content.Tr()
				.Td(_id)
				.Td((null != _ipRangeStartBytes)
					? ((_cidrBits > 0) ? string.Format("{0}/{1}", ipRangeStart, _cidrBits) : ipRangeStart.ToString())
					: "&nbsp;")
				.Td((null != _ipRangeEndBytes) ? (new System.Net.IPAddress(_ipRangeEndBytes).ToString()) : "&nbsp;")
				.Td((null != _internalIpRangeStartBytes)
					? ((_cidrBitsInternal > 0) ? string.Format("{0}/{1}", internalIpRangeStart, _cidrBitsInternal) : internalIpRangeStart.ToString())
					: "&nbsp;")
				.Td((null != _internalIpRangeEndBytes) ? (new System.Net.IPAddress(_internalIpRangeEndBytes).ToString()) : "&nbsp;")
				.TrEnd();
			return content.ToString();
		}

		#endregion

        #region IEquatable<FeederGlimpseSonarLocationIpAddress>

		/// <summary>
		/// Starts with base.Equals and then compares every field, including ChangeDate. The byte
		/// arrays are compared through ObjectUtility.Equals rather than with ==.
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
				&& _cidrBitsInternal.Equals(other._cidrBitsInternal);
			return result;
        }

        #endregion

        #region IRandomize

		/// <summary>
		/// All four arrays are reset to null first, so a range only exists if this call creates it.
		/// Each range is either start plus end bytes with a prefix of 0, or start bytes with a
		/// random prefix. IPv6 gives 16 bytes and IPv4 gives 4, and start and end always share the
		/// same length.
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
				var size = RandomizeUtility.RandomBoolean(parameters, RandomizeIsIPv6)
					? 16
					: 4;
				_ipRangeStartBytes = new byte[size];
				for (int i = 0; i < size; i++)
				{
					_ipRangeStartBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeIpRangeStartBytes);
				}
				if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasIpRangeEnd))
				{
					_ipRangeEndBytes = new byte[size];
					for (int i = 0; i < size; i++)
					{
						_ipRangeEndBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeIpRangeEndBytes);
					}
					_cidrBits = 0;
				}
				else
				{
					_cidrBits = RandomizeUtility.RandomByte(parameters, RandomizeCidrBits);
				}
			}
			// With Version above 1, a missing external range forces an internal one. So every
			// object of version 2 or higher produced here has at least one range, and the internal
			// one is added only by chance when an external range exists.
			if (1 < Version
				&& (null == _ipRangeStartBytes
					|| RandomizeUtility.RandomBoolean(parameters, RandomizeHasInternalIp)))
			{
				var size = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInternalIPv6)
					? 16
					: 4;
				_internalIpRangeStartBytes = new byte[size];
				for (int i = 0; i < size; i++)
				{
					_internalIpRangeStartBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeInternalIpRangeStartBytes);
				}
				if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInternalIpRangeEnd))
				{
					_internalIpRangeEndBytes = new byte[size];
					for (int i = 0; i < size; i++)
					{
						_internalIpRangeEndBytes[i] = RandomizeUtility.RandomByte(parameters, RandomizeInternalIpRangeEndBytes);
					}
					_cidrBitsInternal = 0;
				}
				else
				{
					_cidrBitsInternal = RandomizeUtility.RandomByte(parameters, RandomizeCidrBitsInternal);
				}
			}
		}

        #endregion

        #region Methods

		/// <summary>
		/// The external address is tested only if an external range is set. If one is set and the
		/// address falls outside it, the result is false no matter what the internal address is.
		/// </summary>
		public bool IsInIpRange(byte[] ipAddressBytesExternal, byte[] ipAddressBytesInternal = null)
		{
			bool result = (null != _ipRangeStartBytes)
				? IPAddressUtility.IsInIpRange(ipAddressBytesExternal, _ipRangeStartBytes, _ipRangeEndBytes, _cidrBits)
				: true;
			// The internal test runs only when an internal range is set; otherwise
			// ipAddressBytesInternal is ignored, even if it is null.
			if (result && null != _internalIpRangeStartBytes)
			{
				var isNotIPv4 = (null != ipAddressBytesInternal) && (4 < ipAddressBytesInternal.Length);
				// When an internal range is set, a null internal address always gives false.
				result = (isNotIPv4 == IsInternalIPv6)
					&& (null != ipAddressBytesInternal)
					&& IPAddressUtility.IsInIpRange(ipAddressBytesInternal, _internalIpRangeStartBytes, _internalIpRangeEndBytes, _cidrBitsInternal);
			}
			return result;
		}

        #endregion

    }
}
