using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;

using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

using MivoRia.Common.Core.Monitor;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp {
	// =======================================================================
	/// <summary>
	/// Class for storing data in the database about when we need to resend
	/// TestCollection for an AvailableAgent and associated BGP peer.
	/// NOTE - The Test IDs are for API Responses/Replies...we don't have
	/// test response data or a way to update the test's revision.  We
	/// will simply rely on the API sending us back the associated data.
	/// </summary>
	/// <seealso cref="System.ICloneable" />
	/// <seealso cref="System.IEquatable&lt;BgpPeerResendData&gt;" />
	/// <seealso cref="MivoRia.Common.Core.IO.IJsonReaderWriter" />
	/// <seealso cref="MivoRia.Common.Core.IO.IJsonReaderWriterByteDictionary" />
	/// <seealso cref="MivoRia.Common.Core.Randomize.IRandomize" />
	public class BgpPeerResendData
		: BaseVersionedData
		, ICloneable
		, IEquatable<BgpPeerResendData>
		, IJsonReaderWriter
		, IJsonReaderWriterByteDictionary
		, IRandomize
	{
		// --------------------------------------------------
		/// <summary>
		/// The current version value.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		/// <summary>
		/// The class name used in logs and exceptions and Randomize keys.
		/// </summary>
		public const string ClassName = "BgpPeerResendData";

		/// <summary>
		/// The key to use for randomizing the Version property.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// The key to use for randomizing the number of TestIds.
		/// </summary>
		public const string RandomizeCountTestsKey = ClassName + ".CountTests";

		/// <summary>
		/// The key to use for randomizing a peer ByteList sub-member.
		/// </summary>
		public const string RandomizePeerByteKey = ClassName + ".Peer";

		/// <summary>
		/// The key to use for randomizing the ResendStatus.
		/// </summary>
		public const string RandomizeResendStatusKey = ClassName + ".ResendStatus";

		/// <summary>
		/// The key to use for randomizing one of the TestIDs.
		/// </summary>
		public const string RandomizeTestIdKey = ClassName + ".TestId";

		// --------------------------------------------------
		/// <summary>
		/// JSON key for serializing REST data for the peer that wants resend.
		/// </summary>
		public const string JsonKeyPeer = "P";

		/// <summary>
		/// JSON key for serializing REST data for the type of data to resend.
		/// </summary>
		public const string JsonKeyResendStatus = "R";

		/// <summary>
		/// JSON key for the TestIDs.
		/// </summary>
		public const string JsonKeyTestIds = "T";

		// --------------------------------------------------
		/// <summary>
		/// Byte key for the peer that wants resend.  This key and value is NOT included if the resend data flag is idle.
		/// </summary>
		public const byte ByteKeyPeer = 1;
		// --
		/// <summary>
		/// Byte key for the type of data to resend.
		/// </summary>
		public const byte ByteKeyResendStatus = 2;
		// --
		/// <summary>
		/// Byte key for associated TestCollection Test IDs. This key and value is NOT included if the resend data flag is idle.
		/// </summary>
		/// <remarks>NOTE - The Test IDs are for API Responses/Replies...we don't have test response data or a way to update the test's revision.  We
		/// will simply rely on the API sending us back the associated data.</remarks>
		public const byte ByteKeyTestIds = 3;

		// --------------------------------------------------
		/// <summary>
		/// The list of TestIDs that will be resent from data collected by the API.
		/// </summary>
		private HashSet<long> _setTestIds;

		/// <summary>
		/// Gets number of associated TestIDs.
		/// </summary>
		/// <value>The count the TestIDs.</value>
		public int CountTestIds {
			get {
				lock (_lockTestIds) {
					// A null set counts as zero IDs.
					return _setTestIds?.Count ?? 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets the resend status, which is the type of data/events that we want the API to resend.
		/// </summary>
		/// <value>The resend status.</value>
		public AvailableBgpPeerResendStatus ResendStatus { get; set; }

		/// <summary>
		/// Gets or sets the list of TestIDs that will be resent from data collected by the API.
		/// </summary>
		public List<long> ListTestIds {
			get {
				lock (_lockTestIds) {
					// Returns a new list each time, or null when there is no set, so changes by
					// callers never reach the stored IDs.
					return _setTestIds?.ToList();
				}
			}
			set {
				lock (_lockTestIds) {
					// Duplicates collapse and the given list is not kept, so later changes to it
					// do not affect this instance.
					_setTestIds = (null != value) ?
						new HashSet<long>(value) :
						null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the BGP Peer IP Address for the data to resend.
		/// </summary>
		/// <value>The peer IP address.</value>
		public IPAddressStruct Peer { get; set; }

		/// <summary>
		/// A null or unparseable string sets Peer to the default address rather than throwing, so
		/// the readers and Reset can pass a missing value straight through.
		/// </summary>
		public string PeerString {
			get => Peer.ToString();
			set {
				IPAddressStruct addr = default;
				if (null != value && IPAddressStruct.TryParse(value, ref addr)) {
					Peer = addr;
				} else {
					Peer = default;
				}
			}
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Gets or sets the BgpPeer.
		/// </summary>
		/// <value>The BgpPeer.</value>
		public FeederBgpPeer BgpPeer { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this BgpPeer is using their IPv6 peer ID.
		/// </summary>
		/// <value><c>true</c> if this BgpPeer is using their IPv6 peer ID; otherwise, <c>false</c>.</value>
		public bool IsRequestIPv6 { get; set; }

		// ------------------------------------------------------------------
		/// <summary>
		/// The lock for accessing the related TestIDs.
		/// </summary>
		private object _lockTestIds = new object();

		// --------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPeerResendData"/> class.
		/// </summary>
		public BgpPeerResendData() : base() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPeerResendData"/> class.
		/// </summary>
		/// <param name="addr">The address.</param>
		/// <param name="resendStatus">The resend status.</param>
		/// <param name="bgpPeer">The BGP peer.</param>
		/// <param name="isRequestIPv6">True if the BGPPeer recalls its data with it's IPv6 peerId.</param>
		/// <remarks>This constructor is to set up an agent record that no longer needs any missing data.</remarks>
		public BgpPeerResendData(IPAddressStruct addr, AvailableBgpPeerResendStatus resendStatus, FeederBgpPeer bgpPeer, bool isRequestIPv6) {
			// The address is copied instead of shared with the caller.
			Peer = new IPAddressStruct(addr);
			ResendStatus = resendStatus;
			BgpPeer = bgpPeer;
			IsRequestIPv6 = isRequestIPv6;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BgpPeerResendData"/> class.
		/// </summary>
		/// <param name="copyFrom">The instance to copy from.</param>
		public BgpPeerResendData(BgpPeerResendData copyFrom)
			: base(copyFrom)
		{
			ResendStatus = copyFrom.ResendStatus;
			Peer = new IPAddressStruct(copyFrom.Peer);
			// An empty source leaves _setTestIds null, so null and empty both copy as null;
			// BgpPeer and IsRequestIPv6 are not copied.
			if (0 < copyFrom.CountTestIds) {
				_setTestIds = new HashSet<long>(copyFrom._setTestIds);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The randomize version parameter.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
			CurrentVersionValue);

		/// <summary>
		/// The randomize parameter for the number of TestIds.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountTests = new RandomizeParameter(RandomizeCountTestsKey, min: 1, max: 20);

		/// <summary>
		/// Randomize notes are for byte in a peer ByteList sub-member.
		/// </summary>
		private static readonly RandomizeParameter RandomizePeerByte = new RandomizeParameter(RandomizePeerByteKey, 1, 255);

		/// <summary>
		/// Randomize notes are for the AvailableBgpPeerResendStatus value.
		/// </summary>
		/// <remarks>Usually we are doing a Fetch, but we'll randomize the Idle too since we may also do that.</remarks>
		private static readonly RandomizeParameter RandomizeResendStatus = new RandomizeParameter(RandomizeResendStatusKey,
			(byte)AvailableBgpPeerResendStatus.Idle,
			(byte)AvailableBgpPeerResendStatus.Fetch
		);

		/// <summary>
		/// Value and range for randomizing one of the TestIDs.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 1000000, 9999999);

		/// <summary>
		/// Gets the version parameters that can be randomized.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="parameters">The parameters to append to.</param>
		/// <returns>The parameters which can be randomized.</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public object Clone() => new BgpPeerResendData(this);

		/// <summary>
		/// Determines whether the specified <see cref="T:object" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The other instance to compare.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="T:object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(BgpPeerResendData other) {
			// Equality covers the base fields, status, peer and test IDs; BgpPeer and
			// IsRequestIPv6 take no part.
			return (
				base.Equals(other) &&
				ResendStatus.Equals(other.ResendStatus) &&
				Peer.Equals(other.Peer) &&
				ObjectUtility.Equals(ListTestIds, other.ListTestIds)
			);
		}

		/// <summary>
		/// Generates something that you will want to display for this object instance when you're monitoring the .NET process.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>a string to display</returns>
		public override string GetMonitorContent(MonitorFormat format) {
			HtmlWriter writer = new HtmlWriter();
			writer
				.TableKeyValueRecord("Peer", Peer)
				.TableKeyValueRecord("Resend-Status", ResendStatus)
			;

			// IDs are shown only for Fetch, one per row.
			if (AvailableBgpPeerResendStatus.Fetch == ResendStatus) {
				lock (_lockTestIds) {
					// CountTestIds takes _lockTestIds again; lock is re-entrant on the same
					// thread, so this nested use does not block.
					if (0 < CountTestIds) {
						writer.TableKeyValueRecord("Test-IDs", string.Join("<br/>\n", _setTestIds));
					}
				}
			}

			return writer.ToString();
		}

		/// <summary>
		/// Gets header to display for this object instance.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>
		/// a header for use during monitoring
		/// </returns>
		public override string GetMonitorHeader(MonitorFormat format) {
			return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
		}

		/// <summary>
		/// Randomizes the specified parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// Any byte from Idle through Fetch can be drawn, so values between them occur too.
			ResendStatus = (AvailableBgpPeerResendStatus)RandomizeUtility.RandomByte(parameters, RandomizeResendStatus);

			// BGP Peer ByteList
			{
				// Random peers are always IPv4, with each octet in 1 to 255, so no octet is zero.
				byte[] bufPeer = new byte[] { // IPv4
					RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
					RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
					RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
					RandomizeUtility.RandomByte(parameters, RandomizePeerByte),
				};
				Peer = new IPAddressStruct(bufPeer);
			}

			lock (_lockTestIds) {
				// IDs are drawn only for Fetch, matching what Write keeps.
				if (AvailableBgpPeerResendStatus.Fetch == ResendStatus) {
					int cnt = RandomizeUtility.RandomInt(parameters, RandomizeCountTests);
					_setTestIds = new HashSet<long>();
					for (int i = 0; i < cnt; ++i) {
						// Duplicate draws collapse, so the set may hold fewer than cnt IDs, e.g. 5
						// draws with one repeat give 4.
						_setTestIds.Add(RandomizeUtility.RandomLong(parameters, RandomizeTestId));
					}
				} else {
					_setTestIds = null;
				}
			}
		}

		/// <summary>
		/// Reads this instance using the previously specified BinaryReader.
		/// </summary>
		public override void Read(BinaryReader r) {
			// The base fields come before the byte-keyed body; this order must match
			// Write(BinaryWriter).
			base.Read(r);
			JsonObject.ReadByteBson(this, r, true);
		}

		/// <summary>
		/// Reads this instance using JSON format with string keys.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> r) {
			JsonDeserializer rJson = new JsonDeserializer(r);
			// The status is read before the IDs because it decides whether the IDs are read or
			// discarded.
			ResendStatus = (AvailableBgpPeerResendStatus)rJson.GetByte(JsonKeyResendStatus);
			PeerString = rJson.GetString(JsonKeyPeer);

			lock (_lockTestIds) {
				// Any status other than Fetch drops existing IDs, matching the writers, which
				// never emit them then.
				if (AvailableBgpPeerResendStatus.Fetch == ResendStatus) {
					rJson.GetList(JsonKeyTestIds, out List<long> listTestIds, acceptDefault: true);
					ListTestIds = listTestIds;
				} else {
					_setTestIds = null;
				}
			}
		}

		// --------------------------------------------------
		/// <summary>
		/// Reads this instance using JSON format with byte keys.
		/// </summary>
		public void Read(IDictionary<byte, JsonObject> r) {
			JsonByteDeserializer rJson = new JsonByteDeserializer(r);
			ResendStatus = (AvailableBgpPeerResendStatus)rJson.GetByte(ByteKeyResendStatus);
			PeerString = rJson.GetString(ByteKeyPeer);

			lock (_lockTestIds) {
				// Any status other than Fetch drops existing IDs, matching Write with byte keys.
				if (AvailableBgpPeerResendStatus.Fetch == ResendStatus) {
					rJson.GetList(ByteKeyTestIds, out List<long> listTestIds, acceptDefault: true);
					ListTestIds = listTestIds;
				} else {
					_setTestIds = null;
				}
			}
		}

		/// <summary>
		/// Reads this instance using the previously specified JsonObject.
		/// </summary>
		public void Read(JsonObject r) {
			// Reset runs first, so a null or non-dictionary input leaves Fetch status, the default
			// peer and no IDs.
			Reset();
			if (!(r?.IsDictionary ?? false)) return;

			Read(r.DictionaryObject);
		}

		/// <summary>
		/// Writes this instance using the previously specified BinaryWriter.
		/// </summary>
		public override void Write(BinaryWriter w) {
			// The base fields go first and the byte-keyed body second, the order
			// Read(BinaryReader) expects.
			base.Write(w);
			JsonObject.WriteByteBson(this, w, true);
		}

		/// <summary>
		/// Writes the JSON format with key/values defined in the base class only.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> w) {
			JsonSerializationBuilder mJson = new JsonSerializationBuilder(w);
			mJson
				.AddEntry(JsonKeyResendStatus, (byte)ResendStatus)
				.AddEntry(JsonKeyPeer, Peer)
			;

			// Test IDs are written only for Fetch with at least one ID, so a Fetch with an empty
			// set reads back with no set at all.
			if (AvailableBgpPeerResendStatus.Fetch == ResendStatus) {
				// We only save TestIDs when fetching
				lock (_lockTestIds) {
					// CountTestIds and ListTestIds re-enter _lockTestIds, which lock allows on the
					// owning thread.
					if (0 < CountTestIds) {
						mJson.AddEntry(JsonKeyTestIds, ListTestIds);
					}
				}
			}
		}

		/// <summary>
		/// Writes this instance using JSON format with key/values defined in the base class only
		/// </summary>
		public void Write(IDictionary<byte, JsonObject> w) {
			JsonSerializationByteBuilder mJson = new JsonSerializationByteBuilder(w);
			mJson
				.AddEntry(ByteKeyResendStatus, (byte)ResendStatus)
				.AddEntry(ByteKeyPeer, Peer)
			;

			// Same rule as the string-keyed writer, so byte-keyed and string-keyed records carry
			// the same fields.
			if (AvailableBgpPeerResendStatus.Fetch == ResendStatus) {
				// We only save TestIDs when fetching
				lock (_lockTestIds) {
					if (0 < CountTestIds) {
						mJson.AddEntry(ByteKeyTestIds, ListTestIds);
					}
				}
			}
		}

		/// <summary>
		/// Writes this instance using JSON format with key values pairs in a JsonObject record
		/// </summary>
		public void Write(out JsonObject w) {
			Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
			Write(dict);
			w = new JsonObject(dict);
		}

		/// <summary>
		/// Clears this instance making it empty.
		/// </summary>
		public void Reset() {
			// A reset record is Fetch, not Idle, though it holds no IDs.
			ResendStatus = AvailableBgpPeerResendStatus.Fetch;
			PeerString = null;
			lock (_lockTestIds) {
				_setTestIds = null;
			}
		}

		/// <summary>
		/// Adds the test identifier if it's one that exists for this instance.
		/// </summary>
		/// <param name="test">The test to add.</param>
		public void AddTestId(FeederTest test) {
			// BgpPeer is dereferenced only when the families match, so it may be null while they
			// differ; test must not be null.
			FeederBgpPeer fbgp = BgpPeer;
			// An ID is kept only when the test's address family matches the requested one and the
			// peer has that family enabled; an IPv4 test on an IPv6 request is always skipped.
			bool yesTest = test.IsBgpTestIPv6 ? ( // The test is IPv6
					IsRequestIPv6 && fbgp.IsPeerIPv6Enabled
				) : ( // The test is IPv4
					!IsRequestIPv6 && fbgp.IsPeerIPv4Enabled
				);
			if (yesTest) {
				lock (_lockTestIds) {
					// The set is created on the first accepted ID; adding an ID already present
					// has no effect.
					if (null == _setTestIds) _setTestIds = new HashSet<long>();
					_setTestIds.Add(test.Id);
				}
			}
		}
	}
}
