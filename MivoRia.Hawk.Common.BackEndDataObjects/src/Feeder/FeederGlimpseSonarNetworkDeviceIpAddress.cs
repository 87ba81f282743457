/*
 * Holds one network device IP range for the feeder: the start and end address bytes plus a CIDR
 * bit count. These are built from a GlimpseSonarNetworkDeviceIpAddress entity, whose start and end
 * strings are parsed and validated by IPAddressUtility. Binary serialization writes the base
 * version first and then the members as BSON, and reading consumes them in that same order.
 * IsInIpRange tests an address against the stored bytes and CidrBits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {

	[Serializable]
	[DataContract]
	public class FeederGlimpseSonarNetworkDeviceIpAddress : BaseVersionedDataAutoMember, IEquatable<FeederGlimpseSonarNetworkDeviceIpAddress>, IBinaryReaderWriter, IJsonReaderWriterDictionary {

		private const string ClassName = "FeederGlimpseSonarNetworkDeviceIpAddress";

		public const byte CurrentVersionValue = 1;

		public const string RandomizeVersionKey = "FeederGlimpseSonarNetworkDeviceIpAddress.Version";

		#region JSON key constants

		/// <summary>
		/// Short JSON keys; Write and Read must use the same key for each member, so changing one
		/// stops previously written data from being read back into that member.
		/// </summary>
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyId = "ID";
		private const string JsonKeyIpRangeEndBytes = "IE";
		private const string JsonKeyIpRangeStartBytes = "IS";
		private const string JsonKeyCidrBits = "CB";
		#endregion

		#region Properties

		[AutoMember]
		public DateTime ChangeDate { get; set; }

		[AutoMember]
		[DataMember]
		public byte CidrBits { get; set; }
		
		[AutoMember]
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// MonitorDisplayOverride names the static GetIPAddressStringFromBytes by string, so
		/// renaming that method without updating both attributes breaks the monitor display.
		/// </summary>
		[AutoMember(MonitorDisplayOverride = "GetIPAddressStringFromBytes", DoMonitorPivoted = true)]
		[DataMember]
		public byte[] IpRangeEndBytes { get; set; }

		[AutoMember(MonitorDisplayOverride = "GetIPAddressStringFromBytes", DoMonitorPivoted = true)]
		[DataMember]
		public byte[] IpRangeStartBytes { get; set; }

		/// <summary>
		/// The address family is judged from the start bytes alone; the end bytes are not looked at
		/// by either check.
		/// </summary>
		public bool IsIPv4 {
			get { return IPAddressUtility.IsIPAddressv4(IpRangeStartBytes); }
		}

		public bool IsIPv6 {
			get { return IPAddressUtility.IsIPAddressv6(IpRangeStartBytes); }
		}

		#region From BaseVersionedData

		// from BaseVersionedData
		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		public object Key { get { return Id; } }

		public override int DictionaryCapacity { get { return 11; } }

		#endregion

		#endregion

		#region Constructors and Builders

		/// <summary>
		/// Needed for serialization.
		/// </summary>
		public FeederGlimpseSonarNetworkDeviceIpAddress() { }

		public FeederGlimpseSonarNetworkDeviceIpAddress(int id) {
			Id = id;
		}

		/// <summary>
		/// ChangeDate and Id are copied directly, while CidrBits and both byte arrays come from
		/// parsing the entity's start and end strings; an invalid pair makes the constructor throw.
		/// </summary>
		public FeederGlimpseSonarNetworkDeviceIpAddress(GlimpseSonarNetworkDeviceIpAddress data) {
			ChangeDate = data.ChangeDate;
			Id = data.Id;
			ValidateIpAddresses(data.IpRangeStart, data.IpRangeEnd);
		}
		#endregion

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// A null array yields null rather than an empty string; otherwise the bytes are formatted
		/// through IPAddressStruct.
		/// </summary>
		public static string GetIPAddressStringFromBytes(byte[] value) {
			return value == null ? null : new IPAddressStruct(value).ToString();
		}

		#region Binary Serialization Methods

		/// <summary>
		/// Read expects the version before the BSON body, so both Write and Read must call the base
		/// first.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			base.Write(writer); // writes version only
			JsonObject.WriteBson(this, writer, true, 4); // write after version
		}

		public override void Read(BinaryReader reader) {
			base.Read(reader); // reads only version
			JsonObject.ReadBson(this, reader, true); // read after version
		}

		#endregion

		#region JSON Serialization Methods

		public override void Write(IDictionary<string, JsonObject> writer) {
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			builder
				.AddEntry(JsonKeyChangeDate, ChangeDate)
				.AddEntry(JsonKeyId, Id)
				.AddEntry(JsonKeyIpRangeEndBytes, IpRangeEndBytes)
				.AddEntry(JsonKeyIpRangeStartBytes, IpRangeStartBytes)
			  .AddEntry(JsonKeyCidrBits, CidrBits);
		}

		/// <summary>
		/// Each value is looked up by its key, so the order of entries in the dictionary does not
		/// matter.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader) {
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			ChangeDate = deserializer.GetDateTime(JsonKeyChangeDate);
			Id = deserializer.GetInt(JsonKeyId);
			IpRangeEndBytes = deserializer.GetBinary(JsonKeyIpRangeEndBytes);
			IpRangeStartBytes = deserializer.GetBinary(JsonKeyIpRangeStartBytes);
		  CidrBits = deserializer.GetByte(JsonKeyCidrBits);
		}

		#endregion

		/// <summary>
		/// Delegates to ObjectUtility.AutoMemberEquals; ChangeDate is marked AutoMember like the
		/// range fields.
		/// </summary>
		public bool Equals(FeederGlimpseSonarNetworkDeviceIpAddress other) {
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		// /////////////////////////////////////////////////////////////////////////

		#region Utility

		private void ValidateIpAddresses(string ipRangeStartString, string ipRangeEndString) {
			byte[] ipRangeStartBytes, ipRangeEndBytes;
			byte cidrBits;
			// One call parses both strings into address bytes and also derives the CIDR bit count.
			IPAddressUtility.ValidateIpAddresses(ipRangeStartString, ipRangeEndString, out ipRangeStartBytes, out ipRangeEndBytes, out cidrBits);
			IpRangeStartBytes = ipRangeStartBytes;
			IpRangeEndBytes = ipRangeEndBytes;
			CidrBits = cidrBits;
			// The properties are assigned before this check because IsIPv4 and IsIPv6 read
			// IpRangeStartBytes; when it throws, the exception leaves the constructor, so no
			// object is returned.
			if (!IsIPv4 && !IsIPv6) {
				throw new InvalidDataException("IP address must be either IPv4 or IPv6: " + ipRangeStartString + ".");
			}
		}

		/// <summary>
		/// The address is passed as raw bytes; the range and CIDR comparison itself is done by
		/// IPAddressUtility.
		/// </summary>
		public bool IsInIpRange(byte[] ipAddressBytes) {
			bool isInIpRange = IPAddressUtility.IsInIpRange(ipAddressBytes, IpRangeStartBytes, IpRangeEndBytes, CidrBits);
			return isInIpRange;
		}

		#endregion
	}

}
