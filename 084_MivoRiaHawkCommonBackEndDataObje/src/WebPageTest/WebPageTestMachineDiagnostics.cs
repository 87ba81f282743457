/*
 * Holds the latest diagnostics reported by one WPT machine, filled from a posted JSON dictionary
 * and stored through byte-keyed binary serialization. ReadFromPost first stamps the check-in time
 * and location, rejects anything that is not a dictionary, and then reads each field through typed
 * helpers that throw a WebPageTestException when a required key is absent. Write and Read let the
 * versioned base class handle its own part before the attribute-driven serializer processes the
 * members by their byte keys, so the two must keep the same order. The machine name serves as the
 * key, and equality compares all auto members.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	/// <summary>
	/// Represents data stored from WptMachineDiagnostics POST
	/// from a WPT machine and its equipment pool status.
	/// </summary>
	[CPDataContract(AllowByteKeySerialization = true, Key = (ushort)AutoMemberClassKeys.WebPageTestMachineDiagnostics, ProtoContractContext = "Internal")]
	public class WebPageTestMachineDiagnostics : BaseVersionedDataAutoMember, IBinaryReaderWriter, IKey, IEquatable<WebPageTestMachineDiagnostics> {

		// version 1 - added Avg Test Process Time
		public const byte CurrentVersionValue = 1;
		
		#region Json Keys
		/// <summary>
		/// These are the key names expected in the posted JSON, so renaming one means posts that
		/// use the old name fail with a missing-key error.
		/// </summary>
		public const string JsonKeyMachineName = "Machine";
		public const string JsonKeyWptVersion = "Version";
		public const string JsonKeyInstanceId = "Instance";
		public const string JsonKeyCpuUsage = "Cpu";
		public const string JsonKeyMemoryCapacity = "Memcap";
		public const string JsonKeyMemoryUsage = "Memused";
		public const string JsonKeyDiskCapacity = "Diskcap";
		public const string JsonKeyDiskUsage = "Diskused";
		public const string JsonKeyOsVersion = "Os";
		public const string JsonKeyAvgTestProcessingTime = "AvgTestProcessTimeMsec";
		#endregion

		#region Byte Keys
		/// <summary>
		/// These numbers identify each member in the binary form written by Write, so changing an
		/// existing value would make stored records read into different members.
		/// </summary>
		private const byte ByteKeyLastCheckIn = 1;
		private const byte ByteKeySyntheticLocationId = 2;
		private const byte ByteKeyMachineName = 3;
		private const byte ByteKeyWptVersion = 4;
		private const byte ByteKeyInstanceId = 5;
		private const byte ByteKeyCpuUsage = 6;
		private const byte ByteKeyMemoryCapacity = 7;
		private const byte ByteKeyMemoryUsage = 8;
		private const byte ByteKeyDiskCapacity = 9;
		private const byte ByteKeyDiskUsage = 10;
		private const byte ByteKeyOsVersion = 11;
		private const byte ByteKeyAvgTestProcessTimeMsec = 12;
		#endregion

		/// <summary>
		/// Gets or sets last check-in; persisted is UTC; displayed in server time in format of "[8/17/2017 5:35 p.m.]"
		/// </summary>
		[CPMember(Key = ByteKeyLastCheckIn, JsonDateFormat = DateTimeUtility.Format.DateHourMinDataObjectsTimePart)]
		public DateTime LastCheckIn { get; set; }

		/// <summary>
		/// This value is not taken from the post; ReadFromPost copies it from its caller's
		/// argument.
		/// </summary>
		[CPMember(Key = ByteKeySyntheticLocationId)]
		public int SyntheticLocationId { get; set; }

		[CPMember(Key = ByteKeyMachineName, RndHasValuePercentage = 100)]
		public string MachineName { get; set; }

		[CPMember(Key = ByteKeyWptVersion, RndHasValuePercentage = 100)]
		public string WptVersion { get; set; }

		[CPMember(Key = ByteKeyInstanceId, RndHasValuePercentage = 100)]
		public string InstanceId { get; set; }

		/// <summary>
		/// Gets or sets percentage (0-100)
		/// </summary>
		[CPMember(Key = ByteKeyCpuUsage, RndMinValue = 0, RndMaxValue = 100)]
		public float CpuUsage { get; set; }

		/// <summary>
		/// Gets or sets bytes
		/// </summary>
		[CPMember(Key = ByteKeyMemoryCapacity)]
		public long MemoryCapacity { get; set; }

		/// <summary>
		/// Gets or sets bytes
		/// </summary>
		[CPMember(Key = ByteKeyMemoryUsage)]
		public long MemoryUsage { get; set; }

		/// <summary>
		/// Gets or sets bytes
		/// </summary>
		[CPMember(Key = ByteKeyDiskCapacity)]
		public long DiskCapacity { get; set; }

		/// <summary>
		/// Gets or sets bytes
		/// </summary>
		[CPMember(Key = ByteKeyDiskUsage)]
		public long DiskUsage { get; set; }

		[CPMember(Key = ByteKeyOsVersion, RndHasValuePercentage = 100)]
		public string OsVersion { get; set; }

		[CPMember(Key = ByteKeyAvgTestProcessTimeMsec)]
		public long AvgTestProcessTimeMsec { get; set; }

		/// <summary>
		/// The machine name is the identity, so a later report from the same machine shares the key
		/// of the earlier one; the job casts this back to string when deleting.
		/// </summary>
		public object Key => MachineName;

		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// LastCheckIn and SyntheticLocationId are assigned before the dictionary check, so if a
		/// later step throws, this object keeps the new check-in and location with the rest of its
		/// fields only partly updated.
		/// </summary>
		public void ReadFromPost(JsonObject json, DateTime utcNow, int syntheticLocationId) {
			LastCheckIn = utcNow;
			SyntheticLocationId = syntheticLocationId;
			if (!json.IsDictionary) {
				throw new WebPageTestException("Expected json dictionary", AvailableWptStatusCode.NotUnderstood);
			}
			IDictionary<string, JsonObject> objectDic = json.DictionaryObject;
			MachineName = ReadJsonString(objectDic, JsonKeyMachineName);
			WptVersion = ReadJsonString(objectDic, JsonKeyWptVersion);
			InstanceId = ReadJsonString(objectDic, JsonKeyInstanceId);
			// The value is read as a double and narrowed to float.
			CpuUsage = (float)ReadJsonFloat(objectDic, JsonKeyCpuUsage);
			MemoryCapacity = ReadJsonInt(objectDic, JsonKeyMemoryCapacity);
			MemoryUsage = ReadJsonInt(objectDic, JsonKeyMemoryUsage);
			DiskCapacity = ReadJsonInt(objectDic, JsonKeyDiskCapacity);
			DiskUsage = ReadJsonInt(objectDic, JsonKeyDiskUsage);
			OsVersion = ReadJsonString(objectDic, JsonKeyOsVersion);
			// This is the only optional read, so a post without the key still loads and the value
			// becomes 0.
			AvgTestProcessTimeMsec = ReadJsonInt(objectDic, JsonKeyAvgTestProcessingTime, false);
		}

		/// <summary>
		/// The non-short-circuit &amp; always runs TryGetValue, and the throw happens only for a
		/// missing required key; for an optional missing key the result is null and ?? turns it
		/// into 0.
		/// </summary>
		private long ReadJsonInt(IDictionary<string, JsonObject> json, string jsonKey, bool isRequired = true) {
			if (!json.TryGetValue(jsonKey, out JsonObject result) & isRequired) {
				throw new WebPageTestException($"Required key {jsonKey} is missing", AvailableWptStatusCode.UnableToReadPostData);
			}
			return result?.IntegerObject ?? 0;
		}

		/// <summary>
		/// The string of the matching JSON value is returned as is.
		/// </summary>
		private string ReadJsonString(IDictionary<string, JsonObject> json, string jsonKey, bool isRequired = true) {
			if (!json.TryGetValue(jsonKey, out JsonObject result) & isRequired) {
				throw new WebPageTestException($"Required key {jsonKey} is missing", AvailableWptStatusCode.UnableToReadPostData);
			}
			return result.StringObject;
		}

		private double ReadJsonFloat(IDictionary<string, JsonObject> json, string jsonKey, bool isRequired = true) {
			if (!json.TryGetValue(jsonKey, out JsonObject result) & isRequired) {
				throw new WebPageTestException($"Required key {jsonKey} is missing", AvailableWptStatusCode.UnableToReadPostData);
			}
			return result.FloatObject;
		}

		/// <summary>
		/// Equality is decided member by member by the auto-member utility rather than by
		/// reference.
		/// </summary>
		public bool Equals(WebPageTestMachineDiagnostics other) => ObjectUtility.AutoMemberEquals(this, other);

		/// <summary>
		/// The base class writes its versioned part first; Read below must consume it in the same
		/// order before the byte-keyed members.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			SerializationLinker<WebPageTestMachineDiagnostics>.SerializeByteKeys(writer, this);
		}

		public override void Read(BinaryReader reader) {
			base.Read(reader);
			// A local copy is needed because DeserializeByteKeys takes a ref argument and this
			// cannot be passed by ref inside a class.
			WebPageTestMachineDiagnostics temp = this;
			SerializationLinker<WebPageTestMachineDiagnostics>.DeserializeByteKeys(reader, ref temp);
		}
	}
}
