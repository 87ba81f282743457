/*
 * Holds the answer to a BGP pull: a scheduler status code plus an optional configuration and
 * optional lists of tests, peers and client ASNs. The object can be written to and read from three
 * forms: a string-keyed JSON dictionary, a byte-keyed dictionary, and a binary stream made of the
 * base versioned header followed by byte BSON. The string and byte forms use separate key tables,
 * and each Read must use the same keys as its matching Write. Randomize builds test instances,
 * giving a payload only to successful responses and only of a kind the drawn version allows.
 * ApplyBgpClientAsns and ApplyBgpPeers fill the lists from the feeder job singletons.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	public class BgpPullResponseData : BaseVersionedData, ICloneable, IEquatable<BgpPullResponseData>,
		IJsonReaderWriter, IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IRandomize
	{
		#region Constants
		/// <summary>
		/// Highest version this class writes; Randomize uses it to decide which payload kinds exist
		/// (peers from 2, client ASNs from 3).
		/// </summary>
		public const byte CurrentVersionValue = 3;
		public const string ClassName = "BgpPullResponseData";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeCountBgpClientAsnsKey = ClassName + ".CountBgpClientAsns";
		public const string RandomizeCountBgpPeersKey = ClassName + ".CountBgpPeers";
		public const string RandomizeCountBgpTestsKey = ClassName + ".CountBgpTests";
		public const string RandomizePullTypeKey = ClassName + ".PullType";
		public const string RandomizeStatusCodeKey = ClassName + ".StatusCode";
		#endregion
		#region Members
		/// <summary>
		/// The version draw offers only the current version, so default randomization always takes
		/// the full version 3 path.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
		private static readonly RandomizeParameter RandomizeCountBgpClientAsns = new RandomizeParameter(RandomizeCountBgpClientAsnsKey, 1, 100);
		private static readonly RandomizeParameter RandomizeCountBgpPeers = new RandomizeParameter(RandomizeCountBgpPeersKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountBgpTests = new RandomizeParameter(RandomizeCountBgpTestsKey, 1, 100);
		private static readonly RandomizeParameter RandomizePullType = new RandomizeParameter(RandomizePullTypeKey, 0, 3);
		/// <summary>
		/// Successful is listed six times among the twelve values, so it comes up more often if the
		/// draw picks entries of this list.
		/// </summary>
		private static readonly RandomizeParameter RandomizeStatusCode = new RandomizeParameter(RandomizeStatusCodeKey, (int)AvailableSchedulerStatusCode.Successful, (int)AvailableSchedulerStatusCode.Successful, (int)AvailableSchedulerStatusCode.Successful, (int)AvailableSchedulerStatusCode.Successful, (int)AvailableSchedulerStatusCode.Successful, (int)AvailableSchedulerStatusCode.Successful, (int)AvailableSchedulerStatusCode.FailureNoConfiguration, (int)AvailableSchedulerStatusCode.FailureNoClientAsns, (int)AvailableSchedulerStatusCode.FailureNoPeers, (int)AvailableSchedulerStatusCode.CanceledNextQueued, (int)AvailableSchedulerStatusCode.JobCancelled, (int)AvailableSchedulerStatusCode.Other);
		/// <summary>
		/// Keys for the byte-keyed form. Changing any value breaks reading data written with the
		/// old key.
		/// </summary>
		private const byte ByteKeyStatusCode = 1;
		private const byte ByteKeyBgpConfiguration = 2;
		private const byte ByteKeyBgpTests = 3;
		private const byte ByteKeyBgpPeers = 4;
		private const byte ByteKeyBgpClientAsns = 5;

		/// <summary>
		/// Keys for the string-keyed form. These must stay in step with both Read and
		/// Write(IDictionary&lt;string, JsonObject&gt;).
		/// </summary>
		private const string JsonKeyStatusCode = "C";
		private const string JsonKeyBgpConfiguration = "G";
		private const string JsonKeyBgpTests = "T";
		private const string JsonKeyBgpPeers = "P";
		private const string JsonKeyBgpClientAsns = "A";
		#endregion
		#region Properties
		public BgpPullConfigurationData BgpConfiguration { get; set; }
		/// <summary>
		/// Each count returns 0 when its list is null, so callers need no null check for counts.
		/// </summary>
		public int CountBgpClientAsns { get { return ListBgpClientAsns?.Count ?? 0; } }
		public int CountBgpPeers { get { return ListBgpPeers?.Count ?? 0; } }
		public int CountBgpTests { get { return ListBgpTests?.Count ?? 0; } }
		public List<BgpPullClientAsnData> ListBgpClientAsns { get; set; }
		public List<BgpPullPeerData> ListBgpPeers { get; set; }
		public List<BgpPullTestData> ListBgpTests { get; set; }
		public AvailableSchedulerStatusCode StatusCode { get; set; }
		/// <summary>
		/// CanceledNextQueued counts as OK as well as Successful; every other status, including the
		/// failure codes set by ApplyBgpPeers, does not.
		/// </summary>
		public bool IsStatusOK { get { return (StatusCode == AvailableSchedulerStatusCode.Successful || StatusCode == AvailableSchedulerStatusCode.CanceledNextQueued); } }
		public override byte CurrentVersion { get { return CurrentVersionValue; } }
		/// <summary>
		/// Used as the starting capacity of the dictionary built in Write(out JsonObject).
		/// </summary>
		public override int DictionaryCapacity { get { return 7; } }
		#endregion
		#region Constructors
		public BgpPullResponseData() : base() { }
		/// <summary>
		/// The lists are new List instances but hold the same element objects as the source, while
		/// the configuration is copied through its own copy constructor. Null members in the source
		/// stay null here.
		/// </summary>
		public BgpPullResponseData(BgpPullResponseData copyFrom) : base(copyFrom)
		{
			StatusCode = copyFrom.StatusCode;
			if (copyFrom.ListBgpClientAsns != null)
				ListBgpClientAsns = new List<BgpPullClientAsnData>(copyFrom.ListBgpClientAsns);
			if (copyFrom.ListBgpPeers != null)
				ListBgpPeers = new List<BgpPullPeerData>(copyFrom.ListBgpPeers);
			if (copyFrom.ListBgpTests != null)
				ListBgpTests = new List<BgpPullTestData>(copyFrom.ListBgpTests);
			if (copyFrom.BgpConfiguration != null)
				BgpConfiguration = new BgpPullConfigurationData(copyFrom.BgpConfiguration);
		}
		#endregion
		#region Functions
		/// <summary>
		/// Passes this class's current version and version key to the shared helper so it can
		/// adjust the parameters for the given version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey); }
		public object Clone() { return new BgpPullResponseData(this); }
		/// <summary>
		/// Version is not part of the comparison; only status, configuration and the three lists
		/// are compared.
		/// </summary>
		public bool Equals(BgpPullResponseData other) { return (StatusCode.Equals(other.StatusCode) && ObjectUtility.Equals(BgpConfiguration, other.BgpConfiguration) && ObjectUtility.Equals(ListBgpClientAsns, other.ListBgpClientAsns, false) && ObjectUtility.Equals(ListBgpPeers, other.ListBgpPeers, false) && ObjectUtility.Equals(ListBgpTests, other.ListBgpTests, false)); }
		/// <summary>
		/// Adds one key/value row per member, each nested value rendered by MonitorQuerySingleton
		/// for the given format, to go inside the table that GetMonitorHeader opens.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter monitorHtml = new HtmlWriter();
			monitorHtml.TableKeyValueRecord("Status-Code", StatusCode);
			monitorHtml.TableKeyValueRecord("BGP-Configuration", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, BgpConfiguration));
			monitorHtml.TableKeyValueRecord("List-BGP-Client-Asns", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListBgpClientAsns));
			monitorHtml.TableKeyValueRecord("List-BGP-Peers", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListBgpPeers));
			monitorHtml.TableKeyValueRecord("List-BGP-Tests", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListBgpTests));
			return monitorHtml.ToString();
		}
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter monitorHtml = new HtmlWriter();
			monitorHtml.Table().TableKeyValueHeader();
			return monitorHtml.ToString();
		}
		/// <summary>
		/// The payloads are cleared after the status is drawn, so a response with a status other
		/// than Successful carries no payload at all.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// Keeps the drawn version for the gating check below.
			byte randomVersion = Version;
			StatusCode = (AvailableSchedulerStatusCode)RandomizeUtility.RandomInt(parameters, RandomizeStatusCode);
			BgpConfiguration = null;
			ListBgpPeers = null;
			ListBgpTests = null;
			ListBgpClientAsns = null;
			if (StatusCode == AvailableSchedulerStatusCode.Successful)
			{
				BgpPullRequestData.PullType pullType = (BgpPullRequestData.PullType)RandomizeUtility.RandomByte(parameters, RandomizePullType);
				// Older versions cannot hold every kind: version 1 cannot hold peers and versions
				// below 3 cannot hold client ASNs. For example, version 2 with pull type
				// BgpClientAsns becomes BgpTests.
				if ((randomVersion < 2 && pullType == BgpPullRequestData.PullType.BgpPeers) || (randomVersion < 3 && pullType == BgpPullRequestData.PullType.BgpClientAsns))
					pullType = BgpPullRequestData.PullType.BgpTests;
				switch (pullType)
				{
					case BgpPullRequestData.PullType.BgpConfiguration:
						BgpConfiguration = RandomizeUtility.RandomizeObject<BgpPullConfigurationData>(parameters);
						break;
					case BgpPullRequestData.PullType.BgpPeers:
						List<BgpPullPeerData> listPeers = null;
						// The count draw uses bounds 1 and 10 from RandomizeCountBgpPeers.
						RandomizeUtility.RandomizeList(ref listPeers, RandomizeUtility.RandomInt(parameters, RandomizeCountBgpPeers), true);
						ListBgpPeers = listPeers;
						break;
					case BgpPullRequestData.PullType.BgpTests:
					// Pull type values with no case of their own, such as an out-of-range draw,
					// fall into this branch and produce tests.
					default:
						List<BgpPullTestData> listTests = null;
						RandomizeUtility.RandomizeList(ref listTests, RandomizeUtility.RandomInt(parameters, RandomizeCountBgpTests), true);
						ListBgpTests = listTests;
						break;
					case BgpPullRequestData.PullType.BgpClientAsns:
						List<BgpPullClientAsnData> listAsns = null;
						RandomizeUtility.RandomizeList(ref listAsns, RandomizeUtility.RandomInt(parameters, RandomizeCountBgpClientAsns), true);
						ListBgpClientAsns = listAsns;
						break;
				}
			}
		}
		/// <summary>
		/// Members whose keys are absent are set from what the deserializer returns, so each read
		/// overwrites every member rather than merging with current values.
		/// </summary>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer jsonReader = new JsonByteDeserializer(reader);
			StatusCode = (AvailableSchedulerStatusCode)jsonReader.GetInt(ByteKeyStatusCode);
			BgpConfiguration = jsonReader.GetObject<BgpPullConfigurationData>(ByteKeyBgpConfiguration);
			jsonReader.GetListWithObjects(ByteKeyBgpPeers, out List<BgpPullPeerData> listPeers);
			ListBgpPeers = listPeers;
			jsonReader.GetListWithObjects(ByteKeyBgpTests, out List<BgpPullTestData> listTests);
			ListBgpTests = listTests;
			jsonReader.GetListWithObjects(ByteKeyBgpClientAsns, out List<BgpPullClientAsnData> listAsns);
			ListBgpClientAsns = listAsns;
		}
		/// <summary>
		/// Mirror of the byte-keyed Read using the string keys; the two forms share no keys.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer jsonReader = new JsonDeserializer(reader);
			StatusCode = (AvailableSchedulerStatusCode)jsonReader.GetInt(JsonKeyStatusCode);
			BgpConfiguration = jsonReader.GetObject<BgpPullConfigurationData>(JsonKeyBgpConfiguration);
			jsonReader.GetListWithObjects(JsonKeyBgpPeers, out List<BgpPullPeerData> listPeers);
			ListBgpPeers = listPeers;
			jsonReader.GetListWithObjects(JsonKeyBgpTests, out List<BgpPullTestData> listTests);
			ListBgpTests = listTests;
			jsonReader.GetListWithObjects(JsonKeyBgpClientAsns, out List<BgpPullClientAsnData> listAsns);
			ListBgpClientAsns = listAsns;
		}
		/// <summary>
		/// The base header must be read before the BSON body, the same order Write(BinaryWriter)
		/// writes them.
		/// </summary>
		public override void Read(System.IO.BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadByteBson(this, reader, true);
		}
		/// <summary>
		/// Picks the string-keyed or byte-keyed reader from the shape of the JSON object; any other
		/// shape throws ArgumentException.
		/// </summary>
		public void Read(JsonObject reader)
		{
			if (reader.IsDictionary)
				Read(reader.DictionaryObject);
			else if (reader.IsByteDictionary)
				Read(reader.ByteDictionaryObject);
			else
				throw new ArgumentException("Invalid JSON object");
		}
		/// <summary>
		/// Renders the string-keyed form, so the text uses the short keys such as "C" and "T".
		/// </summary>
		public override string ToString()
		{
			Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
			Write(dictionary);
			JsonObject json = new JsonObject(dictionary);
			return json.ToString();
		}
		/// <summary>
		/// The status goes through AddEntryForce while the other members go through AddEntry;
		/// Read(IDictionary&lt;byte, JsonObject&gt;) reads the same five keys.
		/// </summary>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder jsonB = new JsonSerializationByteBuilder(writer);
			jsonB.AddEntryForce(ByteKeyStatusCode, (int)StatusCode)
				.AddEntryJsonByteDictionary(ByteKeyBgpConfiguration, BgpConfiguration)
				.AddEntry(ByteKeyBgpTests, ListBgpTests)
				.AddEntry(ByteKeyBgpPeers, ListBgpPeers)
				.AddEntry(ByteKeyBgpClientAsns, ListBgpClientAsns);
		}
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder jsonB = new JsonSerializationBuilder(writer);
			jsonB.AddEntryForce(JsonKeyStatusCode, (int)StatusCode)
				.AddEntryJsonDictionary(JsonKeyBgpConfiguration, BgpConfiguration)
				.AddEntry(JsonKeyBgpTests, ListBgpTests)
				.AddEntry(JsonKeyBgpPeers, ListBgpPeers)
				.AddEntry(JsonKeyBgpClientAsns, ListBgpClientAsns);
		}
		/// <summary>
		/// Writes the base header first and then the byte BSON body; Read(BinaryReader) depends on
		/// this order.
		/// </summary>
		public override void Write(System.IO.BinaryWriter writer)
		{
			base.Write(writer);
			JsonObject.WriteByteBson(this, writer, true, 4);
		}
		/// <summary>
		/// Builds a fresh string-keyed dictionary and wraps it, so the result does not share state
		/// with earlier calls.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
			Write(dictionary);
			writer = new JsonObject(dictionary);
		}
		/// <summary>
		/// If the feeder job instance or its dictionary is null, the list becomes null. Otherwise
		/// each feeder entry is wrapped in a new BgpPullClientAsnData.
		/// </summary>
		public void ApplyBgpClientAsns()
		{
			ListBgpClientAsns = FeederClientAsnJob.Instance?.GetDictionary()?.Values.Select(a => new BgpPullClientAsnData(a)).ToList();
		}
		/// <summary>
		/// Fills ListBgpPeers with the peers the feeder lists for one node. When the feeder has no
		/// peers for that node, the method returns and leaves the list and status unchanged.
		/// </summary>
		public void ApplyBgpPeers(short nodeId)
		{
			FeederBgpPeerJob feederData = FeederBgpPeerJob.Instance;
			var peersByNode = feederData?.GetPeersByNode(nodeId);
			int countPeersByNode = peersByNode?.Count ?? 0;
			if (countPeersByNode == 0)
				return;
			ListBgpPeers = new List<BgpPullPeerData>(countPeersByNode);
			// Peer ids missing from the feeder are skipped without changing the status.
			foreach (int peerId in peersByNode)
			{
				FeederBgpPeer peerData = feederData[peerId];
				if (peerData == null)
					continue;
				// A peer whose conversion throws is left out and marks the whole response
				// FailureInvalidPeerAsn, which makes IsStatusOK false. The loop still goes on, so
				// valid peers are still added.
				try
				{
					BgpPullPeerData peerForPull = new BgpPullPeerData(peerData);
					ListBgpPeers.Add(peerForPull);
				}
				catch (Exception)
				{
					StatusCode = AvailableSchedulerStatusCode.FailureInvalidPeerAsn;
				}
			}
			// An empty list becomes null, matching the state that Reset and Randomize use to mean
			// no peers.
			if (ListBgpPeers.Count == 0)
				ListBgpPeers = null;
		}
		/// <summary>
		/// Returns the object to a successful, empty response at the current version, ready to be
		/// filled again.
		/// </summary>
		public void Reset()
		{
			Version = CurrentVersionValue;
			StatusCode = AvailableSchedulerStatusCode.Successful;
			BgpConfiguration = null;
			ListBgpClientAsns = null;
			ListBgpPeers = null;
			ListBgpTests = null;
		}
		#endregion
	}
}
