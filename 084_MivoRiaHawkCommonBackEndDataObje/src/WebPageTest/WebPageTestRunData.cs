/*
 * Holds one queued web page test run: its key, location node, priority, retries, raw test payload
 * and timing, plus either a SaaS test id or instant division and test ids. It has two serialized
 * forms. The binary form is driven by the member attributes through SerializationLinker byte keys.
 * The JSON form is written and read field by field under the named keys. The payload is kept as
 * UTF-8 bytes and turned into text for JSON and into escaped HTML for the monitor page. GetDto and
 * WriteDto project a small subset of fields into a nested DTO for JSON output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	[CPDataContract(AllowByteKeySerialization = true, Key = 34, ProtoContractContext = "Internal")]
	public class WebPageTestRunData : BaseVersionedDataAutoMember, IEquatable<WebPageTestRunData>, IKey
	{
		/// <summary>
		/// Returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters; the
		/// highest Version tag on the members below is 4, matching this value.
		/// </summary>
		public const byte CurrentVersionValue = 4;
		public const string ClassName = "WebPageTestRunData";

		/// <summary>
		/// JSON field names shared by Write and Read; renaming one makes Read miss JSON already
		/// stored under the old name and fall back to that field's default.
		/// </summary>
		public const string JsonKeyTestKey = "TestKey";
		public const string JsonKeyNodeId = "NodeId";
		public const string JsonKeyPriority = "Priority";
		public const string JsonKeyRetryCount = "Retry";
		public const string JsonKeyTestData = "TestData";
		public const string JsonKeyQueueTime = "QueueTime";
		public const string JsonKeyStatus = "Status";
		public const string JsonKeyRunningMachine = "RunningMachine";
		public const string JsonKeyLastRunTime = "LastRunTime";
		public const string JsonKeySaasTestId = "SaasTestId";
		public const string JsonKeySlippage = "Slippage";
		public const string JsonKeyInstantDivisionId = "InstantDivisionId";
		public const string JsonKeyInstantTestId = "InstantTestId";
		/// <summary>
		/// Binary member keys referenced by the attributes below, unique from 1 to 13; renumbering
		/// one would map stored binary data onto a different member.
		/// </summary>
		private const byte ByteKeyTestKey = 1;
		private const byte ByteKeyNodeId = 2;
		private const byte ByteKeyPriority = 3;
		private const byte ByteKeyRetryCount = 4;
		private const byte ByteKeyTestData = 5;
		private const byte ByteKeyQueueTime = 6;
		private const byte ByteKeyStatus = 7;
		private const byte ByteKeyRunningMachine = 8;
		private const byte ByteKeyLastRunTime = 9;
		private const byte ByteKeySaasTestId = 10;
		private const byte ByteKeySlippage = 11;
		private const byte ByteKeyInstantDivisionId = 12;
		private const byte ByteKeyInstantTestId = 13;
		/// <summary>
		/// Used as the Priority default in both Write and Read, so JSON with no Priority entry
		/// reads back as -1 rather than 0.
		/// </summary>
		private const int DefaultJsonValueForceSerialization = -1;

		[CPMemberAttribute(Key = ByteKeyTestKey, RndHasValuePercentage = 100, DoMonitor = false)]
		public string TestKey { get; set; }

		[CPMemberAttribute(Key = ByteKeyInstantDivisionId, Version = 4)]
		public int InstantDivisionId { get; set; }

		[CPMemberAttribute(Key = ByteKeyInstantTestId, Version = 4)]
		public long InstantTestId { get; set; }

		[CPMemberAttribute(Key = ByteKeyNodeId, MonitorDisplayOverride = nameof(GetNodeLink))]
		public int NodeId { get; set; }

		[CPMemberAttribute(Key = ByteKeyPriority, RndMinValue = 0, RndMaxValue = 9)]
		public int Priority { get; set; }

		[CPMemberAttribute(Key = ByteKeyRetryCount)]
		public int? RetryCount { get; set; }

		[CPMemberAttribute(Key = ByteKeyTestData, RndHasValuePercentage = 100, DoMonitor = false)]
		public byte[] TestData { get; set; }

		[CPMemberAttribute(Key = ByteKeyQueueTime, DoMonitor = false)]
		public DateTime QueueTime { get; set; }

		/// <summary>
		/// Status is excluded from auto-member clearing, cloning, equality, monitoring and
		/// randomizing, so Equals ignores it and Clear below does not reset it.
		/// </summary>
		[CPMemberAttribute(Key = ByteKeyStatus, DoClear = false, DoClone = false, DoEquals = false, DoMonitor = false, DoMonitorPivoted = false, DoRandomize = false)]
		public byte Status { get; set; }

		[CPMemberAttribute(Key = ByteKeyRunningMachine)]
		public string RunningMachine { get; set; }

		[CPMemberAttribute(Key = ByteKeyLastRunTime, DoMonitor = false)]
		public DateTime LastRunTime { get; set; }

		[CPMemberAttribute(Key = ByteKeySaasTestId, DoMonitor = false)]
		public long? SaasTestId { get; set; }

		[CPMemberAttribute(Key = ByteKeySlippage, Version = 3, DoMonitor = false)]
		public ScheduleSlippage Slippage { get; set; }

		/// <summary>
		/// Has no member attribute and no JSON entry, so it is not stored by either Write; it only
		/// reaches output through GetDto.
		/// </summary>
		public int? Position { get; set; }

		public override byte CurrentVersion => CurrentVersionValue;
		public object Key => TestKey;

		/// <summary>
		/// True whenever SaasTestId is null, whatever the instant ids hold; an object built with
		/// the default constructor counts as an instant test.
		/// </summary>
		public bool IsInstantTest => !SaasTestId.HasValue;

		public IDictionary<string, JsonObject> SaasRunConfig { get; set; }

		public WebPageTestRunData() { }

		/// <summary>
		/// The location id is stored as NodeId and now as QueueTime; RetryCount, Status,
		/// RunningMachine, LastRunTime and Slippage keep their defaults.
		/// </summary>
		public WebPageTestRunData(
			byte[] testData, 
			int priority, 
			string testKey, 
			int syntheticLocationId, 
			DateTime now, 
			long? saasTestId = null, 
			IDictionary<string, JsonObject> saasRunConfig = null,
			int instantDivisionId = 0, 
			long instantTestId = 0)
		{
			TestData = testData;
			Priority = priority;
			TestKey = testKey;
			QueueTime = now;
			NodeId = syntheticLocationId;
			SaasTestId = saasTestId;
			SaasRunConfig = saasRunConfig;
			InstantDivisionId = instantDivisionId;
			InstantTestId = instantTestId;
		}

		public WebPageTestRunData(WebPageTestRunData copyFrom) : base(copyFrom) { }

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "WebPageTestRunData.Version");
		}

		public static string DecodeDataAsHtml(byte[] value)
		{
			if (value == null)
				return null;
			// Encoding runs before the newline replacement so the inserted <br/> tags are not
			// escaped; for example "a<b\nc" becomes "a&lt;b<br/>\nc".
			return HttpUtility.HtmlEncode(DecodeData(value)).Replace("\n", "<br/>\n");
		}

		/// <summary>
		/// A null array gives null; invalid UTF-8 sequences are replaced rather than throwing.
		/// </summary>
		public static string DecodeData(byte[] value)
		{
			if (value == null)
				return null;
			return System.Text.Encoding.UTF8.GetString(value);
		}

		/// <summary>
		/// Inverse of DecodeData for valid text; Read uses it to turn the JSON payload string back
		/// into bytes.
		/// </summary>
		public static byte[] EncodeData(string value)
		{
			if (value == null)
				return null;
			return System.Text.Encoding.UTF8.GetBytes(value);
		}

		public WebPageTestRunDataDto GetDto()
		{
			return new WebPageTestRunDataDto()
			{
				NodeId = NodeId, 
				TestId = TestKey,
				Status = Status,
				RetryCount = RetryCount,
				Position = Position
			};
		}
		
		/// <summary>
		/// Serializes only the five DTO fields, not this object's full state.
		/// </summary>
		public void WriteDto(out JsonObject writer)
		{
			writer = SerializationLinker<WebPageTestRunDataDto>.SerializeJson(GetDto(), null);
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Starts from the base class monitor markup and appends this class's rows to it.
			var htmlWriter = new HtmlWriter(base.GetMonitorContent(format));

			if (IsInstantTest)
			{
				// A zero division id is shown as the literal "0" instead of an anchor.
				htmlWriter
					.TableKeyValueRecord("Test-Key", TestKey)
					.TableKeyValueRecord("Instant-Division-ID", 
						InstantDivisionId != default 
						? MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, InstantDivisionId)
						:  "0")
					.TableKeyValueRecord("Instant-Test-ID", InstantTestId)
					.TableKeyValueRecord("Test-Data", DecodeDataAsHtml(TestData))
					.TableKeyValueRecord("Queue-Time", QueueTime.GetString())
				;

				// DateTime.MinValue marks "never run"; Clear and Read both fall back to it, so the
				// row is skipped for those.
				if (LastRunTime != DateTime.MinValue)
					htmlWriter.TableKeyValueRecord("Last-Run-Time", LastRunTime.GetString());
				if (Slippage != ScheduleSlippage.OnTime)
					htmlWriter.TableKeyValueRecord(JsonKeySlippage, Slippage);
			}
			else
			{
				// The null-conditional access yields null when the job instance or entry is
				// missing, and the folder row is then skipped.
				var webPageTest =  SaasTestId.HasValue ? ScheduleServerFeederWebPageTestJob.Instance?[SaasTestId.Value] : null;
				
				if (webPageTest?.CurrentAssociatedWebPageTest != null)
				{
					htmlWriter.TableKeyValueRecord(
						"Saas-Test-Folder", 
						MonitorQuerySingleton.GetMonitorAnchor(FeederWebPageTestFolderJob.Instance, webPageTest.CurrentAssociatedWebPageTest.Id));
				}

				if (SaasTestId.HasValue)
				{
					htmlWriter.TableKeyValueRecord(
						"Saas-Test", 
						MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, SaasTestId.Value));
				}

				// A null config still produces the row, with an empty value.
				htmlWriter.TableKeyValueRecord("Saas-Run-Config", SaasRunConfig != null ? new JsonObject(SaasRunConfig).ToString() : string.Empty);
			}
			
			return htmlWriter.ToString();
		}

		public string GetNodeLink()
		{
			return MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, NodeId);
		}

		public bool Equals(WebPageTestRunData other)
		{
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Base data is written before this class's byte keys; Read consumes them in the same
			// order.
			SerializationLinker<WebPageTestRunData>.SerializeByteKeys(writer, this);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			base.Write(writer);
			var builder = new JsonSerializationBuilder(writer);
			builder.AddEntry(JsonKeyTestKey, TestKey);
			// Each default passed here matches the one Read uses for the same key, so a value
			// equal to its default reads back unchanged.
			builder.AddEntry(JsonKeyNodeId, NodeId, 0);
			builder.AddEntry(JsonKeyPriority, Priority, DefaultJsonValueForceSerialization);
			builder.AddEntry(JsonKeyRetryCount, RetryCount);
			// The payload is stored as decoded text and re-encoded on Read, so valid UTF-8
			// round-trips to the same bytes.
			builder.AddEntry(JsonKeyTestData, DecodeData(TestData));
			builder.AddEntry(JsonKeyQueueTime, QueueTime);
			builder.AddEntry(JsonKeyStatus, Status);
			builder.AddEntry(JsonKeyRunningMachine, RunningMachine);
			builder.AddEntry(JsonKeyLastRunTime, LastRunTime);
			builder.AddEntry(JsonKeySaasTestId, SaasTestId);
			// Written as the enum member name; Read parses that name back.
			builder.AddEntry(JsonKeySlippage, Slippage.ToString());
			builder.AddEntry(JsonKeyInstantDivisionId, InstantDivisionId, 0);
			builder.AddEntry(JsonKeyInstantTestId, InstantTestId, 0L);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// DeserializeByteKeys takes its target by ref, so a local reference to this instance
			// is passed and filled in place.
			WebPageTestRunData _ = this;
			SerializationLinker<WebPageTestRunData>.DeserializeByteKeys(reader, ref _);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			base.Read(reader);
			var deserializer = new JsonDeserializer(reader);
			TestKey = deserializer.GetString(JsonKeyTestKey);
			NodeId = deserializer.GetInt(JsonKeyNodeId, 0);
			Priority = deserializer.GetInt(JsonKeyPriority, DefaultJsonValueForceSerialization);
			RetryCount = deserializer.GetIntNullable(JsonKeyRetryCount);
			TestData = EncodeData(deserializer.GetString(JsonKeyTestData));
			QueueTime = deserializer.GetDateTime(JsonKeyQueueTime, default(DateTime));
			Status = deserializer.GetByte(JsonKeyStatus);
			RunningMachine = deserializer.GetString(JsonKeyRunningMachine);
			LastRunTime = deserializer.GetDateTime(JsonKeyLastRunTime, DateTime.MinValue);
			SaasTestId = deserializer.GetLongNullable(JsonKeySaasTestId);
			// A missing or unrecognized name falls back to OnTime instead of throwing.
			Slippage = Enum.TryParse(deserializer.GetString(JsonKeySlippage), out ScheduleSlippage s) ? s : ScheduleSlippage.OnTime;
			InstantDivisionId = deserializer.GetInt(JsonKeyInstantDivisionId, 0);
			InstantTestId = deserializer.GetLong(JsonKeyInstantTestId, 0);
		}

		/// <summary>
		/// Does not call base.Clear and leaves Status, Slippage, Position and SaasRunConfig
		/// untouched.
		/// </summary>
		public override void Clear()
		{
			TestKey = null;
			NodeId = 0;
			Priority = 0;
			RetryCount = null;
			TestData = null;
			SaasTestId = null;
			QueueTime = DateTime.MinValue;
			RunningMachine = null;
			LastRunTime = DateTime.MinValue;
			InstantDivisionId = 0;
			InstantTestId = 0;
		}
		
		/// <summary>
		/// Nested projection that is not byte-key serializable; it is output through SerializeJson
		/// in WriteDto.
		/// </summary>
		[CPDataContract(AllowByteKeySerialization = false, Key = 35)]
		public class WebPageTestRunDataDto : BaseVersionedDataAutoMember
		{
			public const byte CurrentVersionValue = 1;

			public override byte CurrentVersion => CurrentVersionValue;

			[CPMember()]
			public new byte Version { get => base.Version; set => base.Version = value; }

			[CPMember()]
			public string TestId { get; set; }
			
			[CPMember()]
			public int NodeId { get; set; }

			[CPMember()]
			public int? Position { get; set; }

			/// <summary>
			/// Widened from the byte Status of the run.
			/// </summary>
			[CPMember()]
			public int Status { get; set; }

			[CPMember()]
			public int? RetryCount { get; set; }
		}
	}
}
