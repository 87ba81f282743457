/*
 * Holds one BGP peer's push status: the peer id, the status, the last-change time, and the
 * PrefixesV4 and PrefixesV6 numbers. Most handling is driven by attributes: each property's
 * CPMember attribute gives its JSON letter, byte key, random range, timestamp format and monitor
 * display. SerializationLinker uses these attributes for the string-keyed JSON form, and Equals
 * goes through AutoMemberEquals. The byte-keyed dictionary form is written and read by hand with
 * the same byte keys, so a new property needs an attribute plus entries in both byte methods. The
 * binary form writes the base part, then a BSON body, and Read consumes them in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	/// <summary>
	/// Deserialzied Json's
	/// {
	/// "I":3172,
	/// "B":1,
	/// "V":1,
	/// "C":"2023-11-08T08:32:14.1480700Z",
	/// "L":444944,
	/// "N":105777
	/// }
	/// </summary>
	[DataContract]
	[CPDataContract(AllowByteKeySerialization = false)]
	public class BgpPushPeerStatusData
		:
			BaseVersionedDataAutoMember,
			IComparable<BgpPushPeerStatusData>,
			IEquatable<BgpPushPeerStatusData>,
			IJsonReaderWriter,
			IJsonReader,
			IJsonWriter,
			IJsonReaderWriterByteDictionary,
			IJsonReaderByteDictionary,
			IJsonWriterByteDictionary,
			IRandomize
	{
		#region static members

		/// <summary>
		/// The CPMember attributes and the hand-written byte methods share these constants, so they
		/// stay in step only while both refer to the same names.
		/// </summary>
		private const string ClassName = "BgpPushPeerStatusData";
		private const string JsonKeyPeerId = "I";
		private const string JsonKeyStatus = "B";
		private const string JsonKeyTimestampUtcLastChanged = "C";
		private const string JsonKeyPrefixesV4 = "L";
		private const string JsonKeyPrefixesV6 = "N";
		private const byte ByteKeyPeerId = 1;
		private const byte ByteKeyStatus = 2;
		private const byte ByteKeyTimestampUtcLastChanged = 3;
		private const byte ByteKeyPrefixesV4 = 4;
		private const byte ByteKeyPrefixesV6 = 5;

		#endregion

		#region constants

		public const byte CurrentVersionValue = 1;

		public const string RandomizeVersionKey = "BgpPushPeerStatusData.Version";

		#endregion

		/// <summary>
		/// Random ids fall between 1 and 10000; monitor output shows the id through
		/// GetBgpPeerAnchorFromId, which is named with nameof so a rename carries through.
		/// </summary>
		[CPMember(JsonKey = JsonKeyPeerId, Key = ByteKeyPeerId, RndMinValue = 1, RndMaxValue = 10000, MonitorDisplayOverride = nameof(GetBgpPeerAnchorFromId))]
		[DataMember]
		public int PeerId { get; set; }

		[CPMember(JsonKey = JsonKeyPrefixesV4, Key = ByteKeyPrefixesV4, RndMinValue = 100000, RndMaxValue = 1000000)]
		[DataMember]
		public int PrefixesV4 { get; set; }

		[CPMember(JsonKey = JsonKeyPrefixesV6, Key = ByteKeyPrefixesV6, RndMinValue = 100000, RndMaxValue = 1000000)]
		[DataMember]
		public int PrefixesV6 { get; set; }

		/// <summary>
		/// Random statuses are drawn between 1 and 6; the byte form stores the status as an int.
		/// </summary>
		[CPMember(JsonKey = JsonKeyStatus, Key = ByteKeyStatus, RndMinValue = 1, RndMaxValue = 6)]
		[DataMember]
		public AvailableBgpPeerPushStatus Status { get; set; }

		[CPMember(JsonKey = JsonKeyTimestampUtcLastChanged, Key = ByteKeyTimestampUtcLastChanged, TimestampFormat = DateTimeUtility.Format.DateTimeIso8601C24W)]
		[DataMember]
		public DateTime TimestampUtcLastChanged { get; set; }

		public override byte CurrentVersion => CurrentVersionValue;
		public override int DictionaryCapacity => 11;

		/// <summary>
		/// Has no CPMember attribute and is not touched by the byte methods, so it is not part of
		/// any serialized form here.
		/// </summary>
		internal BgpPeerStatusResultsData Parent { get; set; }

		public BgpPushPeerStatusData()
		{
		}

		public BgpPushPeerStatusData(
			int peerId,
			AvailableBgpPeerPushStatus status,
			DateTime timestampUtcLastChanged,
			int prefixesV4,
			int prefixesV6)
		{
			PeerId = peerId;
			Status = status;
			TimestampUtcLastChanged = timestampUtcLastChanged;
			PrefixesV4 = prefixesV4;
			PrefixesV6 = prefixesV6;
		}

		public BgpPushPeerStatusData(BgpPushPeerStatusData copyFrom)
			:
				base(copyFrom)
		{
			PeerId = copyFrom.PeerId;
			Status = copyFrom.Status;
			TimestampUtcLastChanged = copyFrom.TimestampUtcLastChanged;
			PrefixesV4 = copyFrom.PrefixesV4;
			PrefixesV6 = copyFrom.PrefixesV6;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Turns a peer id into a monitor link to the feeder BGP peer job; PeerId's attribute names
		/// this method for display.
		/// </summary>
		public static string GetBgpPeerAnchorFromId(int value)
		{
			return MonitorQuerySingleton.GetMonitorAnchor(FeederBgpPeerJob.Instance, value, null);
		}

		public override object Clone()
		{
			return new BgpPushPeerStatusData(this);
		}

		/// <summary>
		/// Orders by PeerId only, so entries for the same peer compare as 0 whatever their other
		/// fields are.
		/// </summary>
		public int CompareTo(BgpPushPeerStatusData other)
		{
			return PeerId.CompareTo(other.PeerId);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			JsonObject.WriteBson(this, writer); // Read reads no version in front of the record
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Must run after base.Read, matching the order in Write.
			JsonObject.ReadBson(this, reader);
		}

		public void Write(out JsonObject w)
		{
			Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

			w = new JsonObject(dictionary);

			Write(dictionary);
		}

		/// <summary>
		/// Null or non-dictionary input clears the instance instead of reading anything.
		/// </summary>
		public void Read(JsonObject r)
		{
			if (r?.IsDictionary != true)
			{
				Clear();
				return;
			}

			Read(r.DictionaryObject);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// The linker serializes from the CPMember attributes, so the JSON letters come from
			// the attributes rather than from code here.
			SerializationLinker<BgpPushPeerStatusData>.SerializeJson(this, writer);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// A class cannot pass this by ref, so a local copy of the reference is passed; only
			// changes the linker makes to the object it points to reach this instance.
			BgpPushPeerStatusData @this = this;

			SerializationLinker<BgpPushPeerStatusData>.DeserializeJson(reader, ref @this);
		}

		public void Write(IDictionary<byte, JsonObject> w)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(w);

			// Writes the same five fields the attributes describe, under the same byte keys;
			// Status goes out as an int and Read casts it back.
			builder
				.AddEntry(ByteKeyPeerId, PeerId)
				.AddEntry(ByteKeyStatus, (int)Status)
				.AddEntry(ByteKeyTimestampUtcLastChanged, TimestampUtcLastChanged)
				.AddEntry(ByteKeyPrefixesV4, PrefixesV4)
				.AddEntry(ByteKeyPrefixesV6, PrefixesV6);
		}

		public void Read(IDictionary<byte, JsonObject> r)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(r);

			PeerId = deserializer.GetInt(ByteKeyPeerId);
			Status = (AvailableBgpPeerPushStatus)deserializer.GetInt(ByteKeyStatus);
			TimestampUtcLastChanged = deserializer.GetDateTime(ByteKeyTimestampUtcLastChanged);
			PrefixesV4 = deserializer.GetInt(ByteKeyPrefixesV4);
			PrefixesV6 = deserializer.GetInt(ByteKeyPrefixesV6);
		}

		public bool Equals(BgpPushPeerStatusData other)
		{
			// Delegates to AutoMemberEquals from the base support, so no field list is kept here.
			return this.AutoMemberEquals(other);
		}
	}
} // namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
