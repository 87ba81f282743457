/*
 * Holds one BGP pull test's settings, keyed by TestId, and moves them between forms. It can be
 * built from a FeederTest, copied, filled with random values, or read and written as string-keyed
 * JSON, byte-keyed JSON, or binary. In binary, the base versioned part comes first, followed by a
 * byte-keyed BSON body. The string-keyed and byte-keyed Read/Write pairs carry the same seven
 * fields under parallel key sets, so a new field needs a key and an entry in both pairs.
 * Read(JsonObject) resets every field before reading, and the monitor methods render a header row
 * plus one row per instance in the same column order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	public class BgpPullTestData
		:
			BaseVersionedData,
			ICloneable,
			IComparable<BgpPullTestData>,
			IDataValidator,
			IEquatable<BgpPullTestData>,
			IJsonReaderWriter,
			IJsonReader,
			IJsonWriter,
			IJsonReaderWriterByteDictionary,
			IJsonReaderByteDictionary,
			IJsonWriterByteDictionary,
			IKey,
			IRandomize
	{
		/// <summary>
		/// Randomize fills DivisionId only from version 2 and MonitorType only from version 3;
		/// below those versions they stay 0 and BgpHawk.
		/// </summary>
		public const byte CurrentVersionValue = 3;
		public const string ClassName = "BgpPullTestData";

		/// <summary>
		/// Each key names one of the static RandomizeParameter fields below; Randomize hands both
		/// the caller's dictionary and that parameter to RandomizeUtility.
		/// </summary>
		public const string RandomizeVersionKey = "BgpPullTestData.Version";
		public const string RandomizeAnalysisTypeKey = "BgpPullTestData.AnalysisType";
		public const string RandomizeChangeDateKey = "BgpPullTestData.ChangeDate";
		public const string RandomizeDivisionIdKey = "BgpPullTestData.DivisionId";
		public const string RandomizeIsActiveKey = "BgpPullTestData.IsActive";
		public const string RandomizeMonitorTypeKey = "BgpPullTestData.MonitorType";
		public const string RandomizeTestIdKey = "BgpPullTestData.TestId";
		public const string RandomizePrefixKey = "BgpPullTestData.Prefix";

		/// <summary>
		/// Single-letter keys for the string-keyed JSON form; changing a letter means data already
		/// written under the old one is no longer found by Read.
		/// </summary>
		public const string JsonKeyIsActive = "A";
		public const string JsonKeyChangeDate = "D";
		public const string JsonKeyTestId = "T";
		public const string JsonKeyPrefix = "P";
		public const string JsonKeyAnalysisType = "Y";
		public const string JsonKeyDivisionId = "N";
		public const string JsonKeyMonitorType = "M";

		/// <summary>
		/// Keys for the byte-keyed dictionary form, one per field as with the JSON letters; they
		/// must stay distinct and unchanged for the same reason.
		/// </summary>
		public const byte ByteKeyIsActive = 1;
		public const byte ByteKeyChangeDate = 2;
		public const byte ByteKeyTestId = 3;
		public const byte ByteKeyPrefix = 4;
		public const byte ByteKeyAnalysisType = 5;
		public const byte ByteKeyDivisionId = 6;
		public const byte ByteKeyMonitorType = 7;

		/// <summary>
		/// BgpHawk is also what Reset sets, what Randomize leaves below version 3, and the fallback
		/// both dictionary Read overloads pass.
		/// </summary>
		public AvailableMonitorType MonitorType { get; set; } = AvailableMonitorType.BgpHawk;

		public bool IsActive { get; set; } = true;
		public AvailableBgpTestAnalysisType AnalysisType { get; set; }
		/// <summary>
		/// Within this class it is assigned by the constructors, Randomize, both dictionary Read
		/// overloads and Reset.
		/// </summary>
		public DateTime ChangeDate { get; internal set; }

		private string _prefix;
		public string Prefix
		{
			get { return _prefix; }
			// Stores through ConfigParameter.SetMember rather than a plain assignment, so every
			// path that sets Prefix, including the copy constructor, Read and Randomize, passes
			// through it.
			set { ConfigParameter.SetMember(ref _prefix, value, 0xFF, RandomizePrefixKey); }
		}

		public HashSet<short> SetTargetedNodes { get; internal set; }
		public long TestId { get; set; }
		public int DivisionId { get; set; }

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <summary>
		/// Boxes TestId, the same value CompareTo orders by.
		/// </summary>
		public object Key
		{
			get { return TestId; }
		}

		public BgpPullTestData()
		{
		}

		public BgpPullTestData(BgpPullTestData copyFrom)
			:
				base(copyFrom)
		{
			AnalysisType = copyFrom.AnalysisType;
			ChangeDate = copyFrom.ChangeDate;
			DivisionId = copyFrom.DivisionId;
			IsActive = copyFrom.IsActive;
			MonitorType = copyFrom.MonitorType;
			Prefix = copyFrom.Prefix;
			TestId = copyFrom.TestId;
		}

		/// <summary>
		/// AnalysisType is always BestPath here, Prefix comes from the test's Url, and MonitorType
		/// is BgpBasic only when the test is enabled for BGP basic, otherwise BgpHawk.
		/// </summary>
		public BgpPullTestData(FeederTest test)
		{
			// Drops sub-millisecond ticks; this matters because Equals compares ChangeDate
			// exactly.
			ChangeDate = test.ChangeDate.TruncateToMillisecond();

			AnalysisType = AvailableBgpTestAnalysisType.BestPath;
			IsActive = test.IsActiveActual;
			TestId = test.Id;

			Prefix = test.Url;
			DivisionId = test.DivisionId;
			MonitorType = test.IsEnabledForBgpBasic ? AvailableMonitorType.BgpBasic : AvailableMonitorType.BgpHawk;
		}

		/// <summary>
		/// Static defaults used by Randomize: Version defaults to CurrentVersionValue and
		/// AnalysisType to BestPath, the others use the bounds given to each constructor, and
		/// MonitorType picks between BgpHawk and BgpBasic.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion =
			new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		private static readonly RandomizeParameter RandomizeAnalysisType =
			new RandomizeParameter(RandomizeAnalysisTypeKey, (long)AvailableBgpTestAnalysisType.BestPath);

		private static readonly RandomizeParameter RandomizeChangeDate =
			new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

		private static readonly RandomizeParameter RandomizeIsActive =
			new BooleanRandomizeParameter(RandomizeIsActiveKey, 80);

		private static readonly RandomizeParameter RandomizeTestId =
			new RandomizeParameter(RandomizeTestIdKey, 1, 100);

		private static readonly RandomizeParameter RandomizePrefix =
			new EnglishStringRandomizeParameter(RandomizePrefixKey, 8, 16);

		private static readonly RandomizeParameter RandomizeDivisionId =
			new RandomizeParameter(RandomizeDivisionIdKey, 1, 100);

		private static readonly RandomizeParameter RandomizeMonitorType =
			new RandomizeParameter(RandomizeMonitorTypeKey, new long[] { (long)AvailableMonitorType.BgpHawk, (long)AvailableMonitorType.BgpBasic });

		/// <summary>
		/// Passes this class's current version and version key to RandomizeUtility, so callers can
		/// ask for a parameter set matching an older layout such as version 1.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(
			byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public object Clone()
		{
			return new BgpPullTestData(this);
		}

		/// <summary>
		/// Orders by TestId only, so two instances with the same TestId compare as 0 even when
		/// Equals returns false.
		/// </summary>
		public int CompareTo(BgpPullTestData other)
		{
			return TestId.CompareTo(other.TestId);
		}

		/// <summary>
		/// Prefix is compared with the static string.Equals, so a null Prefix on either side
		/// compares without throwing.
		/// </summary>
		public bool Equals(BgpPullTestData other)
		{
			return AnalysisType.Equals(other.AnalysisType) &&
				ChangeDate.Equals(other.ChangeDate) &&
				IsActive.Equals(other.IsActive) &&
				TestId.Equals(other.TestId) &&
				string.Equals(Prefix, other.Prefix) &&
				DivisionId.Equals(other.DivisionId);
		}

		/// <summary>
		/// Cells follow the header's column order; the test and division ids are rendered as
		/// monitor anchors to the feeder test and division jobs.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer
				.Tr()
				.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, TestId, null))
				.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, DivisionId, null))
				.Td(IsActive)
				.Td(AnalysisType)
				.Td(Prefix)
				.Td(MonitorType)
				.Td(ChangeDate.GetString(DateTimeUtility.Format.DateTimeIso8601C24W))
				.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// Opens the table and writes only the header row; rows come from GetMonitorContent, so the
		/// column order here must match it.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer
				.Table()
				.Tr()
				.Th("Test-ID")
				.Th("Division-ID")
				.Th("Is-Active?")
				.Th("Analysis<br/>Type")
				.Th("Prefix")
				.Th("Monitor<br/>Type")
				.Th("Change-Date (UTC)")
				.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// A freshly Reset instance fails this check, since TestId is 0, Prefix is null and
		/// ChangeDate is MinValue.
		/// </summary>
		public bool IsDataValid()
		{
			return TestId > 0 &&
				!string.IsNullOrEmpty(Prefix) &&
				!ChangeDate.Equals(DateTime.MinValue);
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is drawn first because the branch below reads it.
			Version = (byte)RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			AnalysisType = (AvailableBgpTestAnalysisType)RandomizeUtility.RandomByte(parameters, RandomizeAnalysisType);
			ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
			IsActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
			TestId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);
			Prefix = RandomizeUtility.RandomString(parameters, RandomizePrefix);
			// These defaults are set before the version checks, so lower versions end with
			// DivisionId 0 and MonitorType BgpHawk.
			DivisionId = 0;
			MonitorType = AvailableMonitorType.BgpHawk;

			byte version = Version;

			// Example: a drawn version of 2 gives a random DivisionId but keeps MonitorType at
			// BgpHawk; version 1 keeps both defaults.
			if (version > 1)
			{
				DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);

				if (version > 2)
				{
					MonitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);
				}
			}
		}

		public override void Read(BinaryReader r)
		{
			// The base part is read before the byte-keyed BSON body, the same order Write uses.
			base.Read(r);

			JsonObject.ReadByteBson(this, r);
		}

		public override void Read(IDictionary<string, JsonObject> r)
		{
			JsonDeserializer deserializer = new JsonDeserializer(r);

			ChangeDate = deserializer.GetDateTime(JsonKeyChangeDate);
			// Only the byte value 1 yields true; 0 or any other value gives false.
			IsActive = deserializer.GetByte(JsonKeyIsActive) == 1;
			TestId = deserializer.GetLong(JsonKeyTestId);
			Prefix = deserializer.GetString(JsonKeyPrefix);
			AnalysisType = (AvailableBgpTestAnalysisType)deserializer.GetByte(JsonKeyAnalysisType);
			DivisionId = deserializer.GetInt(JsonKeyDivisionId);
			// BgpHawk is passed as the fallback for data written without the monitor type key.
			MonitorType = (AvailableMonitorType)deserializer.GetByte(JsonKeyMonitorType, (byte)AvailableMonitorType.BgpHawk);
		}

		/// <summary>
		/// Mirrors the string-keyed Read using the byte keys, with the same IsActive and
		/// MonitorType handling.
		/// </summary>
		public void Read(IDictionary<byte, JsonObject> r)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(r);

			ChangeDate = deserializer.GetDateTime(ByteKeyChangeDate);
			IsActive = deserializer.GetByte(ByteKeyIsActive) == 1;
			TestId = deserializer.GetLong(ByteKeyTestId);
			Prefix = deserializer.GetString(ByteKeyPrefix);
			AnalysisType = (AvailableBgpTestAnalysisType)deserializer.GetByte(ByteKeyAnalysisType);
			DivisionId = deserializer.GetInt(ByteKeyDivisionId);
			MonitorType = (AvailableMonitorType)deserializer.GetByte(ByteKeyMonitorType, (byte)AvailableMonitorType.BgpHawk);
		}

		public void Read(JsonObject r)
		{
			// Resetting first means null or non-dictionary input leaves every field at its default
			// rather than at earlier values.
			Reset();

			if (r?.IsDictionary != true)
			{
				return;
			}

			Read(r.DictionaryObject);
		}

		public override void Write(BinaryWriter w)
		{
			base.Write(w);

			JsonObject.WriteByteBson(this, w);
		}

		public override void Write(IDictionary<string, JsonObject> w)
		{
			JsonSerializationBuilder builder = new JsonSerializationBuilder(w);

			// IsActive is encoded as 1 or 0 and is the only entry added with AddEntryForce;
			// ChangeDate uses the same DateTimeIso8601C24W format as the monitor output.
			builder
				.AddEntry(JsonKeyChangeDate, ChangeDate, string.Empty, DateTimeUtility.Format.DateTimeIso8601C24W)
				.AddEntryForce(JsonKeyIsActive, IsActive ? (byte)1 : (byte)0)
				.AddEntry(JsonKeyTestId, TestId)
				.AddEntry(JsonKeyPrefix, Prefix)
				.AddEntry(JsonKeyAnalysisType, (byte)AnalysisType)
				.AddEntry(JsonKeyDivisionId, DivisionId)
				.AddEntry(JsonKeyMonitorType, (byte)MonitorType);
		}

		public void Write(IDictionary<byte, JsonObject> w)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(w);

			builder
				.AddEntry(ByteKeyChangeDate, ChangeDate, string.Empty, DateTimeUtility.Format.DateTimeIso8601C24W)
				.AddEntryForce(ByteKeyIsActive, IsActive ? (byte)1 : (byte)0)
				.AddEntry(ByteKeyTestId, TestId)
				.AddEntry(ByteKeyPrefix, Prefix)
				.AddEntry(ByteKeyAnalysisType, (byte)AnalysisType)
				.AddEntry(ByteKeyDivisionId, DivisionId)
				.AddEntry(ByteKeyMonitorType, (byte)MonitorType);
		}

		/// <summary>
		/// Fills a new string-keyed dictionary through Write and then wraps it in the returned
		/// JsonObject.
		/// </summary>
		public void Write(out JsonObject w)
		{
			Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

			Write(dictionary);

			w = new JsonObject(dictionary);
		}

		/// <summary>
		/// Restores the defaults: Version returns to CurrentVersionValue, IsActive to true and
		/// MonitorType to BgpHawk.
		/// </summary>
		public void Reset()
		{
			Version = CurrentVersionValue;
			AnalysisType = AvailableBgpTestAnalysisType.BestPath;
			ChangeDate = DateTime.MinValue;
			DivisionId = 0;
			IsActive = true;
			MonitorType = AvailableMonitorType.BgpHawk;
			Prefix = null;
			TestId = 0;
		}
	}
} // namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
