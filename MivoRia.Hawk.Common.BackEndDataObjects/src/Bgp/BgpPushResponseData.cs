/*
 * Holds the result of pushing BGP test results: a status code, counters for test and peer
 * successes, too-much-data events and out-of-order events, and three optional lists of peer
 * resends, rejected peer addresses and peer-status rejection ids. The counters live in int fields
 * touched only through Interlocked, so the Increment methods can run on several threads while a
 * response is built up, and the count properties read them atomically. The same fields travel
 * through string-keyed and byte-keyed JSON dictionaries, a JsonObject that dispatches to either,
 * and a binary form where the base class writes its part before the byte-keyed BSON body.
 * Randomize builds test data from the static RandomizeParameter table and picks which fields to
 * fill by Version and StatusCode. GetMonitorContent renders the same fields as an HTML table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

// ReSharper disable ConvertToAutoProperty

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	/// <summary>
	/// Response from pushing BGP test results
	/// </summary>
	public class BgpPushResponseData : BaseVersionedData, ICloneable, IEquatable<BgpPushResponseData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
	{
		#region Constants

		/// <summary>
		/// Reset stamps this as Version, Write(BinaryWriter) passes it to WriteByteBson, and it is
		/// the only value in the version randomize list. Randomize gates fields on versions above
		/// 1, 2 and 3, so changing it means checking those comparisons.
		/// </summary>
		public const byte CurrentVersionValue = 4;

		public const string ClassName = "BgpPushResponseData";

		/// <summary>
		/// Each key names one static RandomizeParameter below, and Randomize hands that parameter
		/// to RandomizeUtility together with the caller's parameters dictionary.
		/// </summary>
		public const string RandomizeVersionKey = "BgpPushResponseData.Version";

		public const string RandomizeCountOutOfOrderEventKey = "BgpPushResponseData.CountOutOfOrderEvent";

		public const string RandomizeCountOutOfOrderNoChangeKey = "BgpPushResponseData.CountOutOfOrderNoChange";

		public const string RandomizeCountPeerRejectionsKey = "BgpPushResponseData.CountPeerRejections";

		public const string RandomizeCountPeerResendsKey = "BgpPushResponseData.CountPeerResends";

		public const string RandomizeCountPeerStatusRejectionKey = "BgpPushResponseData.CountPeerStatusRejections";

		public const string RandomizeCountPeerSuccessesKey = "BgpPushResponseData.CountPeerSuccesses";

		public const string RandomizeCountTestSuccessesKey = "BgpPushResponseData.CountTestSuccesses";

		public const string RandomizeCountTooMuchDataByPeerKey = "BgpPushResponseData.CountTooManySubnetsByPeer";

		public const string RandomizeIsFromPeerStatusKey = "BgpPushResponseData.IsFromPeerStatus";

		public const string RandomizeStatusCodeKey = "BgpPushResponseData.StatusCode";

		public const string RandomizePeerStatusRejectionIdKey = "BgpPushResponseData.PeerStatusRejectionId";

		#endregion

		#region Json Constants

		// Byte keys
		private const byte ByteKeyStatusCode = 1;
		/// <summary>
		/// Byte keys 1 to 9 identify fields in the byte-keyed dictionary. Read and Write must use
		/// the same key for each field, so renumbering or reusing a key stops data written with the
		/// old numbers from mapping to the right fields.
		/// </summary>
		private const byte ByteKeyCountTestSuccesses = 2;
		private const byte ByteKeyCountPeerSuccesses = 3;
		private const byte ByteKeyPeerResends = 4;
		private const byte ByteKeyPeerRejections = 5;
		private const byte ByteKeyCountTooMuchDataByPeer = 6;
		private const byte ByteKeyCountOutOfOrderEvent = 7;
		private const byte ByteKeyCountOutOfOrderNoChange = 8;
		private const byte ByteKeyPeerStatusRejections = 9;

		// Json keys
		private const string JsonKeyStatusCode = "C";
		/// <summary>
		/// One-letter keys for the string-keyed form, paired one-to-one with the byte keys above;
		/// they are also what ToString shows.
		/// </summary>
		private const string JsonKeyCountTestSuccesses = "T";
		private const string JsonKeyCountPeerSuccesses = "P";
		private const string JsonKeyPeerResends = "R";
		private const string JsonKeyPeerRejections = "X";
		private const string JsonKeyCountTooMuchDataByPeer = "Y";
		private const string JsonKeyCountOutOfOrderEvent = "O";
		private const string JsonKeyCountOutOfOrderNoChange = "N";
		private const string JsonKeyPeerStatusRejections = "Z";

		#endregion

		#region Members

		/// <summary>
		/// Backing fields for the counters. Every access in this class goes through Interlocked, so
		/// concurrent Increment calls do not lose updates.
		/// </summary>
		private int _countOutOfOrderEvent;

		private int _countOutOfOrderNoChange;

		private int _countTestSuccesses;

		private int _countTooMuchDataByPeer;

		private int _countPeerSuccesses;

		#endregion

		#region Properties

		/// <summary>
		/// The number of out-of-order events when attempting to composite BGP push responses
		/// </summary>
		public int CountOutOfOrderEvent
		{
			// Adding 0 through Interlocked returns the current value as an atomic read. The
			// private setter uses Exchange, so the copy constructor, Read and Reset also write
			// atomically.
			get { return Interlocked.Add(ref _countOutOfOrderEvent, 0); }
			private set { Interlocked.Exchange(ref _countOutOfOrderEvent, value); }
		}

		/// <summary>
		/// The number of out-of-order-no-change events when attempting to composite BGP push responses
		/// </summary>
		public int CountOutOfOrderNoChange
		{
			get { return Interlocked.Add(ref _countOutOfOrderNoChange, 0); }
			private set { Interlocked.Exchange(ref _countOutOfOrderNoChange, value); }
		}

		/// <summary>
		/// Total count of rejections from Peers (if any have subs)
		/// </summary>
		public int CountPeerRejections
		{
			// Derived from the list, not stored: a null list and an empty list both count as 0.
			// The copy constructor and GetMonitorContent rely on this to skip absent lists.
			get { return ListPeerRejections?.Count ?? 0; }
		}

		/// <summary>
		/// Total count of resends
		/// </summary>
		public int CountPeerResends
		{
			get { return ListPeerResends?.Count ?? 0; }
		}

		/// <summary>
		/// Total count of rejections from status from Peers
		/// </summary>
		public int CountPeerStatusRejectionIds
		{
			get { return ListPeerStatusRejectionIds?.Count ?? 0; }
		}

		/// <summary>
		/// Aggregate count of peer successes
		/// </summary>
		public int CountPeerSuccesses
		{
			get { return Interlocked.Add(ref _countPeerSuccesses, 0); }
			private set { Interlocked.Exchange(ref _countPeerSuccesses, value); }
		}

		/// <summary>
		/// Count of successful test results
		/// </summary>
		public int CountTestSuccesses
		{
			get { return Interlocked.Add(ref _countTestSuccesses, 0); }
			private set { Interlocked.Exchange(ref _countTestSuccesses, value); }
		}

		/// <summary>
		/// The number of events that returned too much BGP data to process
		/// </summary>
		public int CountTooMuchDataByPeer
		{
			get { return Interlocked.Add(ref _countTooMuchDataByPeer, 0); }
			private set { Interlocked.Exchange(ref _countTooMuchDataByPeer, value); }
		}

		/// <summary>
		/// True if the status == OK
		/// </summary>
		public bool IsStatusOK => StatusCode == AvailableSchedulerStatusCode.OK;

		/// <summary>
		/// List of resends from peers (if any)
		/// </summary>
		public List<BgpPeerResendData> ListPeerResends { get; set; }

		/// <summary>
		/// List of rejects from peers (if any)
		/// </summary>
		public List<IPAddressStruct> ListPeerRejections { get; set; }

		/// <summary>
		/// List of rejects from peer status (if any)
		/// </summary>
		public List<int> ListPeerStatusRejectionIds { get; set; }

		/// <summary>
		/// Helper to Get/Set the list of Peer rejections as strings
		/// </summary>
		public List<string> ListPeerRejectionStrings
		{
			// Converts between the address list and its string form through IPAddressStruct
			// helpers. Both Write methods serialize rejections through this getter and both Read
			// methods restore them through this setter, so addresses travel as strings.
			get => IPAddressStruct.ConvertToListString(ListPeerRejections);
			set => ListPeerRejections = IPAddressStruct.ConvertFromListString(value);
		}

		/// <summary>
		/// The status code for the results here
		/// </summary>
		public AvailableSchedulerStatusCode StatusCode { get; set; }

		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Used as the initial capacity of the string-keyed dictionary in Write(out JsonObject);
		/// the dictionary still grows if more entries are added.
		/// </summary>
		public override int DictionaryCapacity => 7;

		#endregion

		#region Constructor

		/// <summary>
		/// Does not call Reset, so StatusCode keeps the enum's default value and the lists stay
		/// null until set.
		/// </summary>
		public BgpPushResponseData()
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="copyFrom"></param>
		public BgpPushResponseData(BgpPushResponseData copyFrom) : base(copyFrom)
		{
			// Counters are copied through the private setters. Each list below gets a new List
			// instance holding the source's elements, so adding to one object's list does not
			// change the other's.
			StatusCode = copyFrom.StatusCode;
			CountOutOfOrderEvent = copyFrom.CountOutOfOrderEvent;
			CountOutOfOrderNoChange = copyFrom.CountOutOfOrderNoChange;
			CountPeerSuccesses = copyFrom.CountPeerSuccesses;
			CountTestSuccesses = copyFrom.CountTestSuccesses;
			CountTooMuchDataByPeer = copyFrom.CountTooMuchDataByPeer;
			// A null or empty source list leaves the copy's list null, since the Count properties
			// return 0 for both.
			if(0 < copyFrom.CountPeerResends)
				ListPeerResends = new List<BgpPeerResendData>(copyFrom.ListPeerResends);
			if(0 < copyFrom.CountPeerRejections)
				ListPeerRejections = new List<IPAddressStruct>(copyFrom.ListPeerRejections);
			if(0 < copyFrom.CountPeerStatusRejectionIds)
				ListPeerStatusRejectionIds = new List<int>(copyFrom.ListPeerStatusRejectionIds);
		}

		#endregion

		#region Randomize Parameters description

		/// <summary>
		/// Only 4 is listed, matching CurrentVersionValue.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion =
			new RandomizeParameter(RandomizeVersionKey, new long[] { 4L });

		/// <summary>
		/// Candidate values for the count: zero fills three of the six entries and the rest are 1
		/// to 3.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountOutOfOrderEvent =
			new RandomizeParameter(RandomizeCountOutOfOrderEventKey, new long[] { 0L, 0L, 0L, 1L, 2L, 3L });

		/// <summary>
		/// Zero fills six of the nine entries here, with 1 to 3 after it.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountOutOfOrderNoChange =
			new RandomizeParameter(RandomizeCountOutOfOrderNoChangeKey, new long[] { 0L, 0L, 0L, 0L, 0L, 0L, 1L, 2L, 3L });

		private static readonly RandomizeParameter RandomizeCountPeerRejections =
			new RandomizeParameter(RandomizeCountPeerRejectionsKey, new long[] { 0L, 0L, 0L, 1L, 2L, 3L });

		private static readonly RandomizeParameter RandomizeCountPeerResends =
			new RandomizeParameter(RandomizeCountPeerResendsKey, new long[] { 0L, 0L, 0L, 1L, 2L, 3L });

		private static readonly RandomizeParameter RandomizeCountPeerStatusRejection =
			new RandomizeParameter(RandomizeCountPeerStatusRejectionKey, new long[] { 0L, 0L, 0L, 1L, 2L, 3L });

		/// <summary>
		/// Given as bounds 1 and 5000 rather than a candidate list. The test-success count and the
		/// rejection id use the same form with 1 and 1000.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountPeerSuccesses =
			new RandomizeParameter(RandomizeCountPeerSuccessesKey, 1L, 5000L);

		private static readonly RandomizeParameter RandomizeCountTestSuccesses =
			new RandomizeParameter(RandomizeCountTestSuccessesKey, 1L, 1000L);

		/// <summary>
		/// Zero fills seventeen of the twenty entries, followed by 1, 2 and 3.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountTooMuchDataByPeer =
			new RandomizeParameter(RandomizeCountTooMuchDataByPeerKey,
				new long[]
				{
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					0L,
					1L,
					2L,
					3L
				});

		/// <summary>
		/// Feeds the peer-status choice in Randomize, which consults it only when the version is
		/// above 3.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsFromPeerStatus =
			new BooleanRandomizeParameter(RandomizeIsFromPeerStatusKey, 50);

		/// <summary>
		/// OK fills ten of the fifteen entries and the rest are raw numeric codes cast to the enum.
		/// A non-OK pick makes Randomize skip the counters and resends.
		/// </summary>
		private static readonly RandomizeParameter RandomizeStatusCode =
			new RandomizeParameter(
				RandomizeStatusCodeKey,
				new long[]
				{
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					(long)AvailableSchedulerStatusCode.OK,
					152L,
					2L,
					1L,
					1L,
					255L
				});

		private static readonly RandomizeParameter RandomizePeerStatusRejectionId =
			new RandomizeParameter(RandomizePeerStatusRejectionIdKey, 1L, 1000L);

		#endregion

		#region Other Public

		/// <summary>
		/// Get all Randomize Parameters, to share between client and server
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
			IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Clone
		/// </summary>
		public object Clone()
		{
			// Goes through the copy constructor, so the clone gets its own list instances.
			return new BgpPushResponseData(this);
		}

		/// <summary>
		/// Equality comparison
		/// </summary>
		public bool Equals(BgpPushResponseData other)
		{
			// Casting to object compares the reference with null without calling any == overload.
			if((object)other == null)
				return false;
			// Compares the status, the five stored counters and the three lists, with list
			// comparison left to ObjectUtility.Equals. Version from the base class takes no part,
			// so two objects that differ only in Version compare equal here.
			var ret = StatusCode.Equals(other.StatusCode)
				&& CountOutOfOrderEvent.Equals(other.CountOutOfOrderEvent)
				&& CountOutOfOrderNoChange.Equals(other.CountOutOfOrderNoChange)
				&& CountPeerSuccesses.Equals(other.CountPeerSuccesses)
				&& CountTestSuccesses.Equals(other.CountTestSuccesses)
				&& CountTooMuchDataByPeer.Equals(other.CountTooMuchDataByPeer)
				&& ObjectUtility.Equals(ListPeerResends, other.ListPeerResends)
				&& ObjectUtility.Equals(ListPeerRejections, other.ListPeerRejections)
				&& ObjectUtility.Equals(ListPeerStatusRejectionIds, other.ListPeerStatusRejectionIds);
			return ret;
		}

		#endregion

		#region IMonitorProvider methods

		/// <summary>
		/// Implement the IMonitorProvider interface to give the monitoring system a way to display the structure in an HTML table
		/// </summary>
		/// <param name="format"></param>
		/// <returns>HTML formatted string</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			// Fixed rows come first, one per counter, formatted with thousands separators by the
			// n0 format; the optional rows follow.
			var htmlWriter = new HtmlWriter();
			htmlWriter
				.TableKeyValueRecord("Status-Code", StatusCode)
				.TableKeyValueRecord("Count-Successes", string.Format("{0:n0}", CountTestSuccesses))
				.TableKeyValueRecord("Count-Failures", string.Format("{0:n0}", CountPeerSuccesses))
				.TableKeyValueRecord("Count-Too-Many-Subnets-By-Peer", string.Format("{0:n0}", CountTooMuchDataByPeer))
				.TableKeyValueRecord("Count-Out-Of-Order (Event)", string.Format("{0:n0}", CountOutOfOrderEvent))
				.TableKeyValueRecord("Count-Out-Of-Order (No-Change)", string.Format("{0:n0}", CountOutOfOrderNoChange));
			// Each optional row appears only when its list has items, and its label carries the
			// count: three resends give "Peer-Resends (3)". Resends are rendered by
			// MonitorQuerySingleton in the requested format, while rejections and ids are joined
			// with <br/> breaks.
			var count = CountPeerResends;
			if(0 < count)
				htmlWriter.TableKeyValueRecord(string.Format("Peer-Resends ({0})", count),
					MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListPeerResends));
			count = CountPeerRejections;
			if(0 < count)
				htmlWriter.TableKeyValueRecord(string.Format("Peer-Rejections ({0})", count), string.Join("<br/>\n", ListPeerRejections));
			count = CountPeerStatusRejectionIds;
			if(0 < count)
				htmlWriter.TableKeyValueRecord(string.Format("Peer-Status-Rejection-Ids ({0})", count), string.Join("<br/>\n", ListPeerStatusRejectionIds));
			return htmlWriter.ToString();
		}

		#endregion

		#region IRandomize methods

		/// <summary>
		/// Implement the IRandomize interface for generating test data
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Reset first, so every field the chosen path does not set stays zero, null or OK. For
			// example, a non-OK status leaves all counters at 0.
			Reset();
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			var version = Version;
			// The && short-circuits, so the boolean parameter is drawn only when the version is
			// above 3; at versions 1 to 3 the peer-status path is never taken.
			var isFromPeerStatus = 3 < version && RandomizeUtility.RandomBoolean(parameters, RandomizeIsFromPeerStatus);
			StatusCode = (AvailableSchedulerStatusCode)RandomizeUtility.RandomInt(parameters, RandomizeStatusCode);
			if(isFromPeerStatus)
			{
				// Counts down from the drawn count and adds one random id per step. A count of 0
				// adds nothing and leaves the list null.
				for(var xxx = RandomizeUtility.RandomInt(parameters, RandomizeCountPeerStatusRejection); 0 < xxx; --xxx)
					AddPeerStatusRejectionId(RandomizeUtility.RandomInt(parameters, RandomizePeerStatusRejectionId));
				// The peer-status path returns here, so its objects carry a random status code and
				// ids but no counters, resends or rejections.
				return;
			}
			if(StatusCode == AvailableSchedulerStatusCode.OK)
			{
				CountTestSuccesses = RandomizeUtility.RandomInt(parameters, RandomizeCountTestSuccesses);
				CountPeerSuccesses = RandomizeUtility.RandomInt(parameters, RandomizeCountPeerSuccesses);
				List<BgpPeerResendData> listPeerResendDatas = null;
				// RandomizeList fills a local list with the drawn number of resends, because a
				// property cannot be passed by ref.
				RandomizeUtility.RandomizeList(ref listPeerResendDatas, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountPeerResends), true);
				ListPeerResends = listPeerResendDatas;
				// Fields are gated by version: above 1 sets CountTooMuchDataByPeer, and above 2
				// also sets both out-of-order counts. At version 2, CountTooMuchDataByPeer may be
				// set while the out-of-order counts stay 0 from Reset.
				if(1 < version)
				{
					CountTooMuchDataByPeer = RandomizeUtility.RandomInt(parameters, RandomizeCountTooMuchDataByPeer);
					if(2 < version)
					{
						CountOutOfOrderEvent = RandomizeUtility.RandomInt(parameters, RandomizeCountOutOfOrderEvent);
						CountOutOfOrderNoChange = RandomizeUtility.RandomInt(parameters, RandomizeCountOutOfOrderNoChange);
					}
				}
			}
			// Rejections are added whether the status is OK or not, but never on the peer-status
			// path, which has already returned.
			var xxx2 = RandomizeUtility.RandomByte(parameters, RandomizeCountPeerRejections);
			for(var iii = 0; iii < xxx2; ++iii)
			{
				AddPeerRejection(RandomizeUtility.RandomIPAddressStruct(false));
			}
		}

		#endregion

		#region IJsonReaderWriter methods

		public void Read(IDictionary<byte, JsonObject> reader)
		{
			// Each value is looked up by its byte key, so field order in the dictionary does not
			// matter.
			var jsonDeserializer = new JsonByteDeserializer(reader);
			StatusCode = (AvailableSchedulerStatusCode)jsonDeserializer.GetInt(ByteKeyStatusCode);
			CountTestSuccesses = jsonDeserializer.GetInt(ByteKeyCountTestSuccesses);
			CountPeerSuccesses = jsonDeserializer.GetInt(ByteKeyCountPeerSuccesses);
			CountTooMuchDataByPeer = jsonDeserializer.GetInt(ByteKeyCountTooMuchDataByPeer);
			CountOutOfOrderEvent = jsonDeserializer.GetInt(ByteKeyCountOutOfOrderEvent);
			CountOutOfOrderNoChange = jsonDeserializer.GetInt(ByteKeyCountOutOfOrderNoChange);
			// The three lists are read into locals through out parameters and then assigned, since
			// properties cannot be out arguments. Rejections arrive as strings, and the
			// ListPeerRejectionStrings setter parses them.
			jsonDeserializer.GetListWithObjects(ByteKeyPeerResends, out List<BgpPeerResendData> peerResends);
			ListPeerResends = peerResends;
			jsonDeserializer.GetStringList(ByteKeyPeerRejections, out List<string> peerRejectionStrings);
			ListPeerRejectionStrings = peerRejectionStrings;
			jsonDeserializer.GetList(ByteKeyPeerStatusRejections, out List<int> peerStatusRejectionIds);
			ListPeerStatusRejectionIds = peerStatusRejectionIds;
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			// Mirrors the byte-keyed Read using the one-letter keys; both must change together
			// with the matching Write.
			var jsonDeserializer = new JsonDeserializer(reader);
			StatusCode = (AvailableSchedulerStatusCode)jsonDeserializer.GetInt(JsonKeyStatusCode);
			CountTestSuccesses = jsonDeserializer.GetInt(JsonKeyCountTestSuccesses);
			CountPeerSuccesses = jsonDeserializer.GetInt(JsonKeyCountPeerSuccesses);
			CountTooMuchDataByPeer = jsonDeserializer.GetInt(JsonKeyCountTooMuchDataByPeer);
			CountOutOfOrderEvent = jsonDeserializer.GetInt(JsonKeyCountOutOfOrderEvent);
			CountOutOfOrderNoChange = jsonDeserializer.GetInt(JsonKeyCountOutOfOrderNoChange);
			jsonDeserializer.GetListWithObjects(JsonKeyPeerResends, out List<BgpPeerResendData> peerResends);
			ListPeerResends = peerResends;
			jsonDeserializer.GetStringList(JsonKeyPeerRejections, out List<string> peerRejectionStrings);
			ListPeerRejectionStrings = peerRejectionStrings;
			jsonDeserializer.GetList(JsonKeyPeerStatusRejections, out List<int> peerStatusRejectionIds);
			ListPeerStatusRejectionIds = peerStatusRejectionIds;
		}

		public override void Read(BinaryReader reader)
		{
			// The base part must be read before the BSON body, in the same order
			// Write(BinaryWriter) writes them.
			base.Read(reader);
			JsonObject.ReadByteBson(this, reader, true);
		}

		public void Read(JsonObject reader)
		{
			// Dispatches on the object's shape, trying string-keyed dictionaries first and then
			// byte-keyed ones; anything else throws ArgumentException.
			if(reader.IsDictionary)
			{
				Read(reader.DictionaryObject);
				return;
			}
			if(reader.IsByteDictionary)
			{
				Read(reader.ByteDictionaryObject);
				return;
			}
			throw new ArgumentException("Invalid JSON object");
		}

		/// <summary>
		/// String conversion for debug
		/// </summary>
		public override string ToString()
		{
			// Serializes through the string-keyed Write, so the text shows the one-letter keys
			// rather than property names.
			var writerDict = new Dictionary<string, JsonObject>();
			Write(writerDict);
			return new JsonObject(writerDict).ToString();
		}

		public void Write(IDictionary<byte, JsonObject> writer)
		{
			// The status code goes through AddEntryForce while every other field uses AddEntry.
			// The lists are passed as they stand, null or not.
			var jsonSerializer = new JsonSerializationByteBuilder(writer);
			jsonSerializer
				.AddEntryForce(ByteKeyStatusCode, (int)StatusCode)
				.AddEntry(ByteKeyCountTestSuccesses, CountTestSuccesses)
				.AddEntry(ByteKeyCountPeerSuccesses, CountPeerSuccesses)
				.AddEntry(ByteKeyCountTooMuchDataByPeer, CountTooMuchDataByPeer)
				.AddEntry(ByteKeyCountOutOfOrderEvent, CountOutOfOrderEvent)
				.AddEntry(ByteKeyCountOutOfOrderNoChange, CountOutOfOrderNoChange)
				.AddEntry(ByteKeyPeerResends, ListPeerResends)
				.AddEntry(ByteKeyPeerRejections, ListPeerRejectionStrings)
				.AddEntry(ByteKeyPeerStatusRejections, ListPeerStatusRejectionIds);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			var jsonSerializer = new JsonSerializationBuilder(writer);
			jsonSerializer
				.AddEntryForce(JsonKeyStatusCode, (int)StatusCode)
				.AddEntry(JsonKeyCountTestSuccesses, CountTestSuccesses)
				.AddEntry(JsonKeyCountPeerSuccesses, CountPeerSuccesses)
				.AddEntry(JsonKeyCountTooMuchDataByPeer, CountTooMuchDataByPeer)
				.AddEntry(JsonKeyCountOutOfOrderEvent, CountOutOfOrderEvent)
				.AddEntry(JsonKeyCountOutOfOrderNoChange, CountOutOfOrderNoChange)
				.AddEntry(JsonKeyPeerResends, ListPeerResends)
				.AddEntry(JsonKeyPeerRejections, ListPeerRejectionStrings)
				.AddEntry(JsonKeyPeerStatusRejections, ListPeerStatusRejectionIds);
		}

		/// <summary>
		/// Implement the IJsonWriter interface
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			// Writes the base part, then the byte-keyed BSON body stamped with
			// CurrentVersionValue; Read(BinaryReader) consumes them in this order.
			base.Write(writer);
			JsonObject.WriteByteBson(this, writer, true, CurrentVersionValue);
		}

		public void Write(out JsonObject writer)
		{
			// Builds a string-keyed dictionary sized by DictionaryCapacity and wraps it, so the
			// out object uses the one-letter keys.
			var writerDict = new Dictionary<string, JsonObject>(DictionaryCapacity);
			Write(writerDict);
			writer = new JsonObject(writerDict);
		}

		#endregion

		#region Other (public methods)

		/// <summary>
		/// Helper to add BGP resend result to the list
		/// </summary>
		/// <param name="data"></param>
		public void AddPeerResend(BgpPeerResendData data)
		{
			// A null item is ignored. The list is created on the first add, so an object with no
			// resends keeps a null list.
			if(data == null)
				return;
			if(ListPeerResends == null)
				ListPeerResends = new List<BgpPeerResendData>();
			ListPeerResends.Add(data);
		}

		/// <summary>
		/// Helper to add IPAddressStruct rejection to the list
		/// </summary>
		/// <param name="addr"></param>
		public void AddPeerRejection(IPAddressStruct? addr)
		{
			// A null address is ignored. Duplicates are kept, so CountPeerRejections counts every
			// add.
			if(!addr.HasValue)
				return;
			if(ListPeerRejections == null)
				ListPeerRejections = new List<IPAddressStruct>();
			ListPeerRejections.Add(addr.Value);
		}

		/// <summary>
		/// Helper to add an ID to the list of peer status rejections
		/// </summary>
		/// <param name="id"></param>
		public void AddPeerStatusRejectionId(int id)
		{
			// Any int is accepted, including zero and duplicates; the list is created on the first
			// add.
			if(ListPeerStatusRejectionIds == null)
				ListPeerStatusRejectionIds = new List<int>();
			ListPeerStatusRejectionIds.Add(id);
		}

		/// <summary>
		/// Reset all data
		/// </summary>
		public void Reset()
		{
			// Restores the state Randomize builds on: the current version, zero counters, null
			// lists and OK status.
			Version = CurrentVersionValue;
			CountOutOfOrderEvent = 0;
			CountOutOfOrderNoChange = 0;
			CountTestSuccesses = 0;
			CountTooMuchDataByPeer = 0;
			CountPeerSuccesses = 0;
			ListPeerRejections = null;
			ListPeerResends = null;
			ListPeerStatusRejectionIds = null;
			StatusCode = AvailableSchedulerStatusCode.OK;
		}

		/// <summary>
		/// Adds atomically, so concurrent callers do not lose an increment. incr may be negative,
		/// and an overflow wraps around as Interlocked.Add does.
		/// </summary>
		public void IncrementOutOfOrderEvent(int incr)
		{
			Interlocked.Add(ref _countOutOfOrderEvent, incr);
		}

		public void IncrementOutOfOrderNoChange(int incr)
		{
			Interlocked.Add(ref _countOutOfOrderNoChange, incr);
		}

		/// <summary>
		/// Counts one test and adds that test's item total to the peer counter. For example, calls
		/// with BGP data of 3 and 5 items leave CountTestSuccesses at 2 and CountPeerSuccesses at
		/// 8. The two adds are separate atomic steps, so a reader between them can see the test
		/// counted but not its items. bgp is dereferenced directly and must not be null.
		/// </summary>
		public void IncrementSuccesses(BgpData bgp)
		{
			Interlocked.Increment(ref _countTestSuccesses);
			Interlocked.Add(ref _countPeerSuccesses, bgp.CountTotalItems);
		}

		/// <summary>
		/// This is only to be used for peer status rejections
		/// </summary>
		/// <param name="countPeerSuccess"></param>
		public void IncrementSuccessesPeerStatus(int countPeerSuccess)
		{
			// Same two steps as IncrementSuccesses, but the peer count comes from the caller
			// instead of a BgpData item.
			Interlocked.Increment(ref _countTestSuccesses);
			Interlocked.Add(ref _countPeerSuccesses, countPeerSuccess);
		}

		/// <summary>
		/// Atomic add like the other Increment methods; a negative incr lowers the count.
		/// </summary>
		public void IncrementTooMuchDataByPeer(int incr)
		{
			Interlocked.Add(ref _countTooMuchDataByPeer, incr);
		}

		#endregion
	}
}
