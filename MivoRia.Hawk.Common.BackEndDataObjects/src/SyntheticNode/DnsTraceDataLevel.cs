/*
 * Models one level of a DNS trace as a capped list of groups of answer items, an optional nested
 * trace for an alias answer, and a level index, query type and cached flag. Timing and TTL figures
 * are derived by walking the groups, with the "Full" totals adding the nested alias trace.
 * GetNextLevelItems collects the distinct items of one type from every group, which can resolve
 * nameserver addresses along the way, so the caller can move on to the next level. The same fields
 * round-trip through binary, positional JSON, keyed JSON dictionaries and XML, and each form gates
 * later fields on the stored Version. Every reader resets or clears state first, caps groups at
 * MaxGroups and checks alias depth before reading a nested trace.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
	/// <summary>
	/// Represents a data model of one DNS traces level (traversing a domain).
	/// Moslty used by DNS.
	/// It is serializable, cloneable, and can be used for randomization.
	/// </summary>
	[Serializable]
	[DataContract]
	[CPDataContract(50)]
	public
	class DnsTraceDataLevel : BaseVersionedData, ICloneable, IEquatable<DnsTraceDataLevel>, IJsonReaderWriter, IRandomize {
		// ********************************************************************
		public const byte CurrentVersionValue = 6;
		public const string ClassName = "DnsTraceDataLevel";
		// ********************************************************************

		// ********************************************************************
		public System.Net.IPAddress Address {
			// Takes the address from the first stats entry of the last group, so it reflects the
			// most recent group only; it is null when there are no groups or the last group has no
			// stats.
			get {
				IPAddress ipAddress = null;
				DnsTraceDataLevelGroup group = this.LastGroup;
				if (group != null) {
					DnsTraceDataLevelGroupStats groupStats = group.FirstStats;
					if (groupStats != null) {
						ipAddress = groupStats.Address;
					}
				}
				return (ipAddress);
			}
		}

		// ********************************************************************
		[DataMember]
		[CPMember(ByteKeyCNameDnsTrace,
			JsonKey = JsonKeyCNameDnsTraceAbbr)]
		public
		DnsTraceData CNameDnsTrace {
			// Null means this level has no nested alias trace; the serializers write this value
			// only when Version is above 1, and every reader rebuilds it with this level as its
			// parent.
			get { return (_cnameDnsTrace); }
			set { _cnameDnsTrace = value; }
		}

		// ********************************************************************
		public
		AvailableDnsTraceErrorCode CNameDnsTraceErrorCode {
			// Reports Unknown when there is no nested alias trace, so HasError counts a missing
			// trace as "no error".
			get {
				if (_cnameDnsTrace == null) {
					return (AvailableDnsTraceErrorCode.Unknown);
				}
				return (_cnameDnsTrace.ErrorCode);
			}
		}

		// ********************************************************************
		public
		AvailableDnsTraceErrorCode CNameDnsTraceErrorCodeAny {
			// Same null rule as CNameDnsTraceErrorCode, but it forwards the nested trace's
			// ErrorCodeAny instead of its ErrorCode.
			get {
				if (_cnameDnsTrace == null) {
					return (AvailableDnsTraceErrorCode.Unknown);
				}
				return (_cnameDnsTrace.ErrorCodeAny);
			}
		}

		// ********************************************************************
		public
		int CountGroups {
			get {
				// Null-tolerant count that FirstGroup, LastGroup, the timing totals and the
				// serializers all use instead of touching the list directly.
				return (_listGroups == null ? 0 : _listGroups.Count);
			}
		}

		// ********************************************************************
		public
		DnsTraceDataLevelGroup FirstGroup {
			get {
				int count = this.CountGroups;
				// Returns null rather than throwing when there are no groups.
				return (0 >= count ? null : _listGroups[0]);
			}
		}

		// ********************************************************************
		[DataMember]
		[CPMember(ByteKeyIsCached,
			JsonKey = JsonKeyIsCachedAbbr)]
		public
		bool IsCached {
			get { return (_isCached); }
			set { _isCached = value; }
		}

		// ********************************************************************
		public
		DnsTraceDataLevelGroup LastGroup {
			get {
				int count = this.CountGroups;
				// For a count of 3 this returns index 2; with no groups it returns null, which
				// also makes Address null.
				return (0 >= count ? null : _listGroups[count - 1]);
			}
		}

		// ********************************************************************
		[DataMember]
		[CPMember(ByteKeyGroups,
			JsonKey = JsonKeyGroupsAbbr,
			Max = MaxGroups)]
		public
		List<DnsTraceDataLevelGroup> ListGroups {
			get { return (_listGroups); }
			// A non-null value replaces the list reference itself, without copying it, and the
			// caller's list is trimmed in place to MaxGroups entries; a null value empties the
			// current list instead, so _listGroups never becomes null.
			set {
				if (value != null) {
					_listGroups = value;
					if (MaxGroups < _listGroups.Count) {
						_listGroups.RemoveRange(MaxGroups, _listGroups.Count - MaxGroups);
					}
				} else {
					_listGroups.Clear();
				}
			}
		}

		#region DNS Timings
		// ********************************************************************

		// ********************************************************************
		/// <summary>
		/// Checks the DNS trace status only.
		/// The internal Item(s) may have an error, but the overall DNS trace <see cref="DnsTraceData"/> is still considered fine.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has error; otherwise, <c>false</c>.
		/// </value>
		public
		bool HasError {
			// True only when a nested alias trace exists and its error code is not Unknown; errors
			// inside the groups do not count here.
			get { return (CNameDnsTraceErrorCode != AvailableDnsTraceErrorCode.Unknown); }
		}

		// ********************************************************************
		[DataMember]
		[CPMember(ByteKeyIndex,
			JsonKey = JsonKeyIndexAbbr)]
		public
		byte Index {
			get { return (_index); }
			set { _index = value; }
		}

		// ********************************************************************
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Json")]
		public
		int JsonSize {
			get {
				byte version = this.Version;
				// Gives the positional JSON array length for the stored Version: 6 for version 6
				// and up, 5 for 4 or 5, 4 for 3, 3 for 2 and 2 for anything lower. Write(out
				// JsonObject) emits exactly this many entries, and Read(JsonObject) checks for
				// this length.
				int countParameters = (version > 5 ? 6 : (version > 3 ? 5 : (version > 2 ? 4 : (version > 1 ? 3 : 2))));

				return (countParameters);
			}
		}

		[DataMember]
		[CPMember(ByteKeyQueryType,
			JsonKey = JsonKeyQueryTypeAbbr)]
		public
		AvailableDnsQueryType QueryType {
			// Any stored value of zero or below reads back as A, so an unset or negative query
			// type never surfaces; the binary, JSON and XML writers use the raw field, not this
			// property.
			get { return (0 >= (int)_queryType ? AvailableDnsQueryType.A : _queryType); }
			set { _queryType = value; }
		}

		// ********************************************************************
		private
		AvailableDnsQueryType _queryType = AvailableDnsQueryType.A;

		// ********************************************************************
		/// <summary>
		/// Used when all <see cref="_listGroups"/> are invalid and no data is available.
		/// It is a direct error code if there was no ICMP.
		/// </summary>
		public
		AvailableDnsTraceErrorCode TemporalErrorCode { get; set; }

		// ********************************************************************
		/// <summary>
		/// NOTE: This method may produce incorrect data if the CName is 64 levels deep.
		/// </summary>
		public
		int TotalDnssecTimeMSecNormalized {
			get {
				// Sums each group's normalized DNSSEC time; for groups of 10 and 25 ms the result
				// is 35, and no groups gives 0.
				int time = 0;
				int countGroups = this.CountGroups;
				for (int i = 0; i < countGroups; i++) {
					DnsTraceDataLevelGroup group = _listGroups[i];
					time += group.TotalDnssecTimeMSecNormalized;
				}

				return (time);
			}
		}

		// ********************************************************************
		/// <summary>
		/// NOTE: This method may produce incorrect data if the CName is 64 levels deep.
		/// </summary>
		public
		int TotalLookupTimeMSecNormalized {
			get {
				int time = 0;
				int countGroups = this.CountGroups;
				for (int i = 0; i < countGroups; i++) {
					DnsTraceDataLevelGroup group = _listGroups[i];
					time += group.TotalLookupTimeMSecNormalized;
				}

				return (time);
			}
		}

		// ********************************************************************
		/// <summary>
		/// NOTE: This method may produce incorrect data if the CName is 64 levels deep.
		/// </summary>
		public
		int TotalDnssecTimeMSecNormalizedFull {
			get {
				// Adds the nested alias trace's own DNSSEC total to the group sum, for example 35
				// ms of groups plus 40 ms of alias trace gives 75.
				int time = this.TotalDnssecTimeMSecNormalized;
				DnsTraceData cnameDnsTrace = _cnameDnsTrace;
				if (cnameDnsTrace != null) {
					time += cnameDnsTrace.TotalDnssecTimeMSecNormalized;
				}
				return (time);
			}
		}

		// ********************************************************************
		/// <summary>
		/// NOTE: This method may produce incorrect data if the CName is 64 levels deep.
		/// </summary>
		public
		int TotalLookupTimeMSecNormalizedFull {
			get {
				// Same composition as the DNSSEC version: group lookup total plus the alias
				// trace's lookup total when one exists.
				int time = this.TotalLookupTimeMSecNormalized;
				DnsTraceData cnameDnsTrace = _cnameDnsTrace;
				if (cnameDnsTrace != null) {
					time += cnameDnsTrace.TotalLookupTimeMSecNormalized;
				}
				return (time);
			}
		}

		// ********************************************************************
		/// <summary>
		/// NOTE: This method may produce incorrect data if the CName is 64 levels deep.
		/// </summary>
		public
		int TotalSpanMSecNormalized {
			get {
				// Sums each group's normalized span in the same way as the lookup and DNSSEC
				// totals.
				int time = 0;
				int countGroups = this.CountGroups;
				for (int i = 0; i < countGroups; i++) {
					DnsTraceDataLevelGroup group = _listGroups[i];
					time += group.TotalSpanMSecNormalized;
				}

				return (time);
			}
		}

		// ********************************************************************
		/// <summary>
		/// NOTE: This method may produce incorrect data if the CName is 64 levels deep.
		/// </summary>
		public
		int TotalSpanMSecNormalizedFull {
			get {
				// Group span total plus the alias trace's span total; without an alias trace this
				// equals TotalSpanMSecNormalized.
				int time = this.TotalSpanMSecNormalized;
				DnsTraceData cnameDnsTrace = _cnameDnsTrace;
				if (cnameDnsTrace != null) {
					time += cnameDnsTrace.TotalSpanMSecNormalized;
				}
				return (time);
			}
		}

		#endregion

		// ********************************************************************
		public
		DateTime CacheDateUtc {
			// Stored and returned as given; none of the copy, clear or serialization paths here
			// touch it.
			get { return (_cacheDateUtc); }
			set { _cacheDateUtc = value; }
		}

		// ********************************************************************
		internal
		DnsTraceData DnsTrace {
			// Gives assembly-internal access to the trace passed to the constructor.
			get { return (_dnsTraceData); }
			set { _dnsTraceData = value; }
		}

		// ********************************************************************
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "TTL")]
		public
		uint TTL {
			get {
				// Computed once and cached in _ttl: the smallest item TTL across all groups is
				// found, then clamped. Because the clamp lower bound is above zero, the cached
				// value is never zero afterwards, so later group or item changes do not alter it.
				if (_ttl == 0) {
					// Gather the TTLs and take the smallest one
					uint tempTTL = 0;
					int countGroups = _listGroups.Count;
					DnsTraceDataLevelGroup group;
					int countItems;
					DnsTraceDataLevelGroupItem item;
					for (int i = 0; i < countGroups; i++) {
						group = _listGroups[i];
						countItems = group.CountItems;
						for (int j = 0; j < countItems; j++) {
							item = group.ListItems[j];
							if (tempTTL == 0 ||
								item.TTL < tempTTL) {
								tempTTL = item.TTL;
							}
						}
					}
					// Clamps the smallest TTL into TTLMin..TTLMax; for item TTLs of 300 and 86400
					// the minimum 300 is raised to 3600, and with no items the 0 start also
					// becomes 3600.
					_ttl = Math.Min((uint)TTLMax, Math.Max((uint)TTLMin, tempTTL));
				}

				return (_ttl);
			}
		}

		// ********************************************************************
		public override
		byte CurrentVersion {
			get { return (CurrentVersionValue); }
		}

		#region Constructors
		///////////////////////////////////////////////////////////////////////

		// ********************************************************************
		public
		DnsTraceDataLevel() {
		}

		// ********************************************************************
		public
		DnsTraceDataLevel(DnsTraceData dnsTraceData) {
			// Stores the trace this level belongs to, which the internal DnsTrace property
			// exposes.
			_dnsTraceData = dnsTraceData;
		}

		// ********************************************************************
		public
		DnsTraceDataLevel(DnsTraceDataLevel copyFrom) : base(copyFrom) {
			// Deep copy: each group and any alias trace is rebuilt through its own copy
			// constructor, and the index, cached flag and raw query type are copied. The TTL
			// cache, cache date and parent trace keep their defaults.
			foreach (DnsTraceDataLevelGroup group in copyFrom._listGroups) {
				_listGroups.Add(new DnsTraceDataLevelGroup(group));
			}
			if (copyFrom._cnameDnsTrace != null) {
				_cnameDnsTrace = new DnsTraceData(copyFrom._cnameDnsTrace);
			}
			_index = copyFrom._index;
			_isCached = copyFrom._isCached;
			_queryType = copyFrom._queryType;
		}

		///////////////////////////////////////////////////////////////////////
		#endregion
		#region Randomization
		// ********************************************************************
		public const string RandomizeVersionKey = "DnsTraceDataLevel.Version";
		public const string RandomizeCountGroupsKey = "DnsTraceDataLevel.CountGroups";
		public const string RandomizeHasCNameDnsTraceKey = "DnsTraceDataLevel.HasCNameDnsTrace";
		public const string RandomizeIndexKey = "DnsTraceDataLevel.Index";
		public const string RandomizeIsCachedKey = "DnsTraceDataLevel.IsCached";
		public const string RandomizeQueryTypeKey = "DnsTraceDataLevel.QueryType";

		// ********************************************************************
		private static readonly RandomizeParameter RandomizeVersion =
			new RandomizeParameter(RandomizeVersionKey,
				new long[] { CurrentVersionValue });
		/// <summary>
		/// The value list 1,1,1,1,2,2,3 repeats smaller counts, so randomized levels usually hold
		/// one group and at most three.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountGroups =
			new RandomizeParameter(RandomizeCountGroupsKey,
				new long[] { 1, 1, 1, 1, 2, 2, 3 });
		/// <summary>
		/// One entry in eight is 1, so most randomized levels have no nested alias trace.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasCNameDnsTrace =
			new RandomizeParameter(RandomizeHasCNameDnsTraceKey,
				new long[] { 0, 0, 0, 0, 0, 0, 0, 1 });
		/// <summary>
		/// Index uses the range constructor with bounds 1 and 5 instead of a value list.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIndex =
			new RandomizeParameter(RandomizeIndexKey,
				1, 5);
		private static readonly RandomizeParameter RandomizeIsCached =
			new RandomizeParameter(RandomizeIsCachedKey,
				new long[] { 0, 0, 0, 0, 1 });
		private static readonly RandomizeParameter RandomizeQueryType =
			new RandomizeParameter(RandomizeQueryTypeKey,
				new long[] { 1, 255, (byte)AvailableDnsQueryType.CNAME, (byte)AvailableDnsQueryType.MX, (byte)AvailableDnsQueryType.NS, (byte)AvailableDnsQueryType.SOA });

		// ********************************************************************
		public static
		IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			// Delegates to RandomizeUtility with this class's current version and version key, so
			// callers can pin the Version a randomized level gets.
			return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
		}

		///////////////////////////////////////////////////////////////////////
		#endregion

		#region Basic
		// ********************************************************************

		// ********************************************************************
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static
		bool ValidateNameServerItem(DnsTraceDataLevelGroupItem item, bool allowIPv6) {
			IPAddress address;
			double? timeMSec;
			AvailableDnsTraceErrorCode errorCode;
			bool valid;

			// Add an IP to the NS, which can then be resolved later.
			address = item.Address;
			// An item that already carries a usable address is accepted as is, and its inner
			// resolve fields are left untouched.
			if (DnsTraceData.IsValidAddress(address, allowIPv6)) {
				return (true);
			}
			// Otherwise the item's Info is resolved through DnsTraceData; only a valid result
			// replaces the item's address.
			valid = DnsTraceData.ValidateNameServerAddress(item.Info, allowIPv6, out address, out timeMSec, out errorCode);
			if (valid) {
				// We can now resolve this NS since its IP is valid.
				item.Address = address;
			}

			// Must check the timeMSec for to see if that makes a difference
			if (timeMSec.HasValue) {
				// Timing is recorded whenever a time came back, even when the lookup failed, so a
				// failed inner resolve still keeps its error code and duration; the duration is
				// converted by GetTimingMSec and cast to ushort.
				item.InnerResolveErrorCode = errorCode;
				item.InnerResolveTimeMSec = (ushort)BaseWaterfallMetric.GetTimingMSec(timeMSec.Value);
			}

			return (valid);
		}

		// ********************************************************************
		public override
		string ToString() {
			// Same output as ToStringTabbed with no indentation.
			return (ToStringTabbed(0));
		}

		// ********************************************************************
		///////////////////////////////////////////////////////////////////////
		#endregion
		#region ICloneable
		// ********************************************************************

		// ********************************************************************
		public
		object Clone() {
			// Returns a deep copy through the copy constructor, so it inherits that constructor's
			// field choices.
			return (new DnsTraceDataLevel(this));
		}

		// ********************************************************************
		///////////////////////////////////////////////////////////////////////
		#endregion
		#region IO<->BinaryReader/BinaryWriter
		// ********************************************************************

		// ********************************************************************
		public override
		void Write(BinaryWriter writer) {
			base.Write(writer);
			// The base record and the groups are always written first; Read consumes them in the
			// same order, so the two methods must change together.
			BinaryFileUtility.WriteCollection1(writer, _listGroups);

			byte version = this.Version;
			// Each nested version test adds one field: the alias trace from version 2, index from
			// 3, query type as a ushort from 4 and the cached flag from 6. Version 5 therefore
			// writes the same fields as version 4.
			if (1 < version) {
				BinaryFileUtility.WriteObject(writer, _cnameDnsTrace);
				if (2 < version) {
					writer.Write(_index);
					if (3 < version) {
						writer.Write((ushort)_queryType);
						if (5 < version) {
							writer.Write(_isCached);
						}
					}
				}
			}

			// The end-of-record marker closes the record after the version-gated fields;
			// ReadEndOfRecord expects it in the same place.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		// ********************************************************************
		public override
		void Read(BinaryReader reader) {
			base.Read(reader);
			// Groups are read before the optional fields are reset, matching the write order.
			BinaryFileUtility.ReadCollection1(reader, _listGroups);
			// Resetting here means a record from an older version leaves later fields at their
			// defaults rather than keeping values from an earlier read.
			_cnameDnsTrace = null;
			_index = 0;
			_isCached = false;
			_queryType = AvailableDnsQueryType.A;

			byte version = this.Version;
			if (1 < version) {
				// A leading boolean, written by WriteObject, tells whether an alias trace follows.
				bool dnsTrace = reader.ReadBoolean();
				if (dnsTrace) {
					// The nested trace is linked to this level before its CNAME count is checked,
					// and reading stops with StackOverflowException when the count passes 64
					// instead of descending further.
					_cnameDnsTrace = new DnsTraceData(this);
					// Prevent stack overflow
					if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) {
						throw new StackOverflowException("Too many CNAMEs");
					}
					_cnameDnsTrace.Read(reader);
				}
				if (2 < version) {
					_index = reader.ReadByte();
					if (3 < version) {
						_queryType = (AvailableDnsQueryType)reader.ReadUInt16();
						if (5 < version) {
							_isCached = reader.ReadBoolean();
						}
					}
				}
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		// ********************************************************************
		///////////////////////////////////////////////////////////////////////
		#endregion
		#region IO<->JSON
		// ********************************************************************

		// ********************************************************************
		public
		void Write(out JsonObject writer) {
			// Builds a positional array: version, groups, alias trace (null when absent), index,
			// query type and cached flag as 1 or 0, truncated by version as JsonSize describes.
			List<JsonObject> jsonValues = new List<JsonObject>(this.JsonSize);
			jsonValues.Add(new JsonObject(Version));
			jsonValues.Add(JsonObject.ConvertListToJsonObject(_listGroups));

			byte version = this.Version;
			if (1 < version) {
				jsonValues.Add(JsonObject.ConvertObjectToJsonObject(_cnameDnsTrace));
				if (2 < version) {
					jsonValues.Add(new JsonObject(_index));
					if (3 < version) {
						jsonValues.Add(new JsonObject((int)_queryType));
						if (5 < version) {
							jsonValues.Add(new JsonObject(_isCached ? 1 : 0));
						}
					}
				}
			}

			writer = new JsonObject(jsonValues);
		}

		// ********************************************************************
		public
		void Read(JsonObject reader) {
			// The first check only ensures the version slot exists; once Version is known, the
			// second check requires the full length for that version.
			reader.ValidateArray(2);
			IList<JsonObject> dnsTraceDataLevelData = reader.ArrayObject;
			int index = 0;

			this.Version = (byte)dnsTraceDataLevelData[index++].IntegerObject;
			reader.ValidateArray(this.JsonSize);
			// ConvertJsonObjectToList fills the existing list by reference, and the trim
			// afterwards enforces MaxGroups the same way the ListGroups setter does.
			JsonObject.ConvertJsonObjectToList(dnsTraceDataLevelData[index++], ref _listGroups);
			if (MaxGroups < _listGroups.Count) {
				_listGroups.RemoveRange(MaxGroups, _listGroups.Count - MaxGroups);
			}
			_cnameDnsTrace = null;
			_index = 0;
			_isCached = false;
			_queryType = AvailableDnsQueryType.A;

			byte version = this.Version;
			if (1 < version) {
				// The alias slot is always consumed when the version has one, even when it holds
				// null, so the later positions stay aligned.
				JsonObject dnsTrace = dnsTraceDataLevelData[index++];
				if (!dnsTrace.IsNullOrUnknown) {
					_cnameDnsTrace = new DnsTraceData(this);
					// Prevent stack overflow
					if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) {
						throw new StackOverflowException("Too many CNAMEs");
					}
					_cnameDnsTrace.Read(dnsTrace);
				}
				if (2 < version) {
					_index = (byte)dnsTraceDataLevelData[index++].IntegerObject;
					if (3 < version) {
						_queryType = (AvailableDnsQueryType)dnsTraceDataLevelData[index++].IntegerObject;
						if (5 < version) {
							// Only the exact value 1 means cached; any other number reads as
							// false.
							_isCached = 1 == dnsTraceDataLevelData[index++].IntegerObject;
						}
					}
				}
			}
		}

		#region IO<->IJsonReaderWriter Members
		// ********************************************************************
		public
		void WriteDictionary(IDictionary<string, JsonObject> writer) {
			IList<JsonObject> jsonValues;
			int countGroups;
			Dictionary<string, JsonObject> dictionary;
			byte version;

			// Uses the long sub-key names; empty groups and a null alias trace are omitted rather
			// than written as empty values.
			base.Write(writer);

			countGroups = this.CountGroups;
			if (0 < countGroups) {
				// Each group is written into its own fresh dictionary and appended to the shared
				// array under the Groups key.
				jsonValues = JsonObject.GetJsonArrayForWriting(writer, JsonSubKeyGroups);
				for (int i = 0; i < countGroups; ++i) {
					dictionary = new Dictionary<string, JsonObject>();
					_listGroups[i].WriteDictionary(dictionary);
					jsonValues.Add(new JsonObject(dictionary));
				}
			}

			version = this.Version;
			if (1 < version) {
				if (_cnameDnsTrace != null) {
					IDictionary<string, JsonObject> cnameDictionary = JsonObject.GetJsonDictionaryForWriting(writer, JsonSubKeyCNameDnsTrace);
					_cnameDnsTrace.WriteDictionary(cnameDictionary);
				}
				if (2 < version) {
					writer[JsonSubKeyIndex] = new JsonObject(_index);
					if (3 < version) {
						writer[JsonSubKeyQueryType] = new JsonObject((int)_queryType);
						if (5 < version) {
							// The cached key is written only when true, so a reader that finds it
							// missing treats the level as not cached.
							if (_isCached) {
								writer[JsonSubKeyIsCached] = new JsonObject(1);
							}
						}
					}
				}
			}
		}

		// ********************************************************************
		public
		void ReadDictionary(IDictionary<string, JsonObject> reader) {
			// Clearing first makes every missing key read as its default; a null dictionary leaves
			// an empty level without reading the base fields.
			this.Clear();
			if (reader == null) {
				return;
			}
			base.Read(reader);

			JsonObject json;
			if (reader.TryGetValue(JsonSubKeyGroups, out json) &&
					json.IsArray) {
				IList<JsonObject> jsonObjects = json.ArrayObject;
				// Only the first MaxGroups entries are read; extra array entries are ignored
				// rather than rejected.
				int maxGroups = Math.Min(MaxGroups, jsonObjects.Count);
				DnsTraceDataLevelGroup innerDnsTrace;
				for (int i = 0; i < maxGroups; ++i) {
					innerDnsTrace = new DnsTraceDataLevelGroup();
					innerDnsTrace.ReadDictionary(jsonObjects[i].DictionaryObject);
					_listGroups.Add(innerDnsTrace);
				}
			}

			byte version = this.Version;
			if (1 < version) {
				if (reader.TryGetValue(JsonSubKeyCNameDnsTrace, out json) &&
						json.IsDictionary) {
					// As in the other readers, the alias trace gets a parent link and a depth check.
					_cnameDnsTrace = new DnsTraceData(this);
					if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) {
						throw new StackOverflowException("Too many CNAMEs");
					}
					// The alias trace reads into the instance that was linked to this level for
					// the depth check.
					_cnameDnsTrace.ReadDictionary(json.DictionaryObject);
				}
				if (2 < version) {
					if (reader.TryGetValue(JsonSubKeyIndex, out json)) {
						// The raw integer goes through ValidateByte with bounds byte.MaxValue and
						// 0 before it becomes the index; query type gets the same treatment with
						// ushort bounds.
						_index = MathUtility.ValidateByte(json.IntegerObject, byte.MaxValue, 0);
					}
					if (3 < version) {
						if (reader.TryGetValue(JsonSubKeyQueryType, out json)) {
							_queryType = (AvailableDnsQueryType)MathUtility.ValidateUShort(json.IntegerObject, ushort.MaxValue, 0);
						}
						if (5 < version) {
							if (reader.TryGetValue(JsonSubKeyIsCached, out json)) {
								_isCached = (1 == json.IntegerObject);
							}
						}
					}
				}
			}
		}

		// ********************************************************************
		public override
		void Write(IDictionary<string, JsonObject> writer) {
			// This compact form uses the abbreviated keys and adds every field regardless of
			// Version, unlike WriteDictionary, which gates on version and skips defaults.
			base.Write(writer);
			var serializer = new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyGroupsAbbr, _listGroups)
				.AddEntry(JsonKeyCNameDnsTraceAbbr, _cnameDnsTrace)
				.AddEntry(JsonKeyIndexAbbr, _index)
				.AddEntry(JsonKeyQueryTypeAbbr, (long)_queryType)
				.AddEntry(JsonKeyIsCachedAbbr, _isCached ? 1 : 0)
				;
		}

		// ********************************************************************
		public override
		void Read(IDictionary<string, JsonObject> reader) {
			// A null dictionary clears the level and returns without reading the base fields.
			if (reader == null) {
				this.Clear();
				return;
			}
			base.Read(reader);

			JsonDeserializer deserializer = new JsonDeserializer(reader);
			List<DnsTraceDataLevelGroup> listGroups;
			// The deserializer caps the group list at MaxGroups; a missing key yields null, and
			// the existing list is then cleared instead of being replaced.
			deserializer.GetListWithObjects(JsonKeyGroupsAbbr, out listGroups, null, MaxGroups);
			if (listGroups != null) {
				_listGroups = listGroups;
			} else {
				_listGroups.Clear();
			}

			JsonObject json;
			if (reader.TryGetValue(JsonKeyCNameDnsTraceAbbr, out json)) {
				// The instance built here only serves the depth check; the deserialized object on
				// the next step replaces it.
				_cnameDnsTrace = new DnsTraceData(this);
				// Prevent stack overflow
				if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) {
					throw new StackOverflowException("Too many CNAMEs");
				}
				_cnameDnsTrace = deserializer.DeserializeObject<DnsTraceData>(json);
			}

			// These three reads do not depend on Version, matching the unconditional entries
			// written by the compact Write.
			_index = deserializer.GetByte(JsonKeyIndexAbbr);
			_queryType = (AvailableDnsQueryType)deserializer.GetUShort(JsonKeyQueryTypeAbbr);
			_isCached = deserializer.GetBool(JsonKeyIsCachedAbbr);
		}

		// ********************************************************************
		#endregion
		///////////////////////////////////////////////////////////////////////
		#endregion
		#region IO<->XML
		// ********************************************************************

		// ********************************************************************
		public override
		void Write(XmlNode parent, XmlDocument document) {
			// Groups go under a Groups node with one Group child each, and empty groups are not
			// written at all.
			base.Write(parent, document);

			int countGroups = this.CountGroups;
			if (0 < countGroups) {
				XmlNode group;
				XmlNode groups = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyGroups);
				for (int i = 0; i < countGroups; ++i) {
					group = XmlUtility.GetXmlNodeForWriting(groups, document, JsonSubKeyGroup, false);
					_listGroups[i].Write(group, document);
				}
			}

			byte version = this.Version;
			if (1 < version) {
				if (_cnameDnsTrace != null) {
					XmlNode xmlNodeCNameDnsTrace = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyCNameDnsTrace);
					_cnameDnsTrace.Write(xmlNodeCNameDnsTrace, document);
				}
				if (2 < version) {
					// Index and the cached flag are stored as attributes named with a lowercase
					// first letter, while the query type is a child node holding the ushort value.
					XmlUtility.GetXmlAttributeForWritingValue(parent, document, JsonSubKeyIndex.LowercaseFirstCharacter(), _index);
					if (3 < version) {
						XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyQueryType, (ushort)_queryType);
						if (5 < version) {
							if (_isCached) {
								XmlUtility.GetXmlAttributeForWritingValue(parent, document, JsonSubKeyIsCached.LowercaseFirstCharacter(), 1);
							}
						}
					}
				}
			}
		}

		// ********************************************************************
		public override
		void Read(XmlNode parent) {
			// Clearing first lets absent nodes and attributes fall back to defaults.
			this.Clear();
			base.Read(parent);

			XmlNode xmlNode;
			xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyGroups);
			if (xmlNode != null) {
				XmlNodeList xmlNodeGroups = xmlNode.SelectNodes(JsonSubKeyGroup);
				// As with the dictionary reader, extra Group nodes beyond MaxGroups are ignored.
				int maxGroups = Math.Min(MaxGroups, xmlNodeGroups.Count);
				DnsTraceDataLevelGroup innerDnsTrace;
				for (int i = 0; i < maxGroups; ++i) {
					innerDnsTrace = new DnsTraceDataLevelGroup();
					innerDnsTrace.Read(xmlNodeGroups[i]);
					_listGroups.Add(innerDnsTrace);
				}
			}

			byte version = this.Version;
			if (1 < version) {
				xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyCNameDnsTrace);
				if (xmlNode != null) {
					_cnameDnsTrace = new DnsTraceData(this);
					// Prevent stack overflow
					if (_cnameDnsTrace.FirstDnsTrace.CountCNames > 64) {
						throw new StackOverflowException("Too many CNAMEs");
					}
					_cnameDnsTrace.Read(xmlNode);
				}
				if (2 < version) {
					// Looked up by the same lowercased attribute name the writer used.
					xmlNode = XmlUtility.GetXmlAttributeForReading(parent, JsonSubKeyIndex.LowercaseFirstCharacter());
					if (xmlNode != null) {
						_index = XmlUtility.GetXmlNodeByte(xmlNode);
					}
					if (3 < version) {
						xmlNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyQueryType);
						if (xmlNode != null) {
							// The query type is read back as a ushort, matching how it was written.
							_queryType = (AvailableDnsQueryType)XmlUtility.GetXmlNodeUShort(xmlNode);
						}
						if (5 < version) {
							xmlNode = XmlUtility.GetXmlAttributeForReading(parent, JsonSubKeyIsCached.LowercaseFirstCharacter());
							if (xmlNode != null) {
								// Only the value 1 marks the level as cached.
								_isCached = (1 == XmlUtility.GetXmlNodeByte(xmlNode));
							}
						}
					}
				}
			}
		}

		///////////////////////////////////////////////////////////////////////
		#endregion
		#region IO<->Monitor
		// ********************************************************************

		// ********************************************************************
		public override
		string GetMonitorHeader(MonitorFormat format) {
			// The header declares four columns: group number, group data, cached flag and alias
			// trace. GetMonitorContent must emit cells in this order.
			HtmlWriter writer = new HtmlWriter();
			writer.Table();
			writer.Tr();
			writer.Th(JsonSubKeyGroup, "left");
			writer.Th().Nobr("Group-Data").ThEnd();
			writer.Th("Cached?");
			writer.Th().Nobr("CName-DNS-Trace").ThEnd();
			writer.TrEnd();
			return (writer.ToString());
		}

		// ********************************************************************
		public override
		string GetMonitorContent(MonitorFormat format) {
			int countGroups = this.CountGroups;
			HtmlWriter writer = new HtmlWriter();
			// Emits one row per group and repeats the level-wide cached flag and alias trace in
			// every row; with no groups, no rows are produced.
			for (int i = 0; i < countGroups; i++) {
				writer.Tr();
				// Group numbers are shown starting from 1.
				writer.Td(i + 1);
				writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGroups[i]));
				writer.Td(_isCached);
				writer.Td(_cnameDnsTrace != null ?
						MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _cnameDnsTrace) :
						"&nbsp;");
				writer.TrEnd();
			}
			return (writer.ToString());
		}

		///////////////////////////////////////////////////////////////////////
		#endregion
		#region Equality
		// ********************************************************************

		// ********************************************************************
		public
		bool Equals(DnsTraceDataLevel other) {
			// The scalar fields, group counts and alias traces are compared first; the groups are
			// only compared when all of these match.
			bool equals =
				base.Equals(other) &&
				_index.Equals(other._index) &&
				_isCached.Equals(other._isCached) &&
				_queryType.Equals(other._queryType) &&
				this.CountGroups.Equals(other.CountGroups) &&
				ObjectUtility.Equals(_cnameDnsTrace, other._cnameDnsTrace)
				;
			int countGroups = this.CountGroups;
			if (equals && 0 < countGroups) {
				// Groups compare pairwise by position, so the same groups in a different order are
				// not equal.
				for (int i = 0; i < countGroups; i++) {
					if (!_listGroups[i].Equals(other._listGroups[i])) {
						equals = false;
						break;
					}
				}
			}

			return (equals);
		}

		///////////////////////////////////////////////////////////////////////
		#endregion
		#region Misc Methods
		// ********************************************************************

		// ********************************************************************
		public
		void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			// Version is drawn first because it decides which fields get random values; fields
			// beyond that version are reset to defaults, the same way Read handles them.
			this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			// RandomizeCollection receives the drawn group count, taken from RandomizeCountGroups
			// unless the parameters override it.
			RandomizeUtility.RandomizeCollection(_listGroups, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGroups));
			_cnameDnsTrace = null;
			_index = 0;
			_isCached = false;
			_queryType = AvailableDnsQueryType.A;

			byte version = this.Version;
			if (1 < version) {
				bool hasCNameDnsTrace = RandomizeUtility.RandomBoolean(parameters, RandomizeHasCNameDnsTrace);
				if (hasCNameDnsTrace) {
					// Unlike the readers, an alias trace that is already too deep is dropped here
					// instead of throwing, so randomization always completes.
					_cnameDnsTrace = new DnsTraceData(this);
					// Prevent stack overflow
					if (_cnameDnsTrace.FirstDnsTrace.CountCNames < 64) {
						_cnameDnsTrace.Randomize(parameters);
					}
					else {
						_cnameDnsTrace = null;
					}
				}
				if (2 < version) {
					_index = RandomizeUtility.RandomByte(parameters, RandomizeIndex);
					if (3 < version) {
						_queryType = (AvailableDnsQueryType)RandomizeUtility.RandomUShort(parameters, RandomizeQueryType);
						if (5 < version) {
							_isCached = RandomizeUtility.RandomBoolean(parameters, RandomizeIsCached);
						}
					}
				}
			}
		}

		// ********************************************************************
		public override
		void ValidateVersion() {
			// The version check cascades through the base class, every group and any alias trace.
			base.ValidateVersion();
			BinaryFileUtility.ValidateListVersion(_listGroups);
			if (_cnameDnsTrace != null) {
				_cnameDnsTrace.ValidateVersion();
			}
		}

		// ********************************************************************
		public
		string ToStringTabbed(int countTabs) {
			StringBuilder sb = new StringBuilder();
			// Each tab level is two spaces; nested groups and the alias trace print one level
			// deeper.
			string tabs = (0 < countTabs ? new string(' ', 2 * countTabs) : string.Empty);
			int countGroups = this.CountGroups;
			// The header line shows the raw query type field and marks cached levels.
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0}<< QTYPE={1}{2} >>\r\n", tabs, _queryType, (_isCached ? " (CACHED)" : string.Empty));
			for (int i = 0; i < countGroups; i++) {
				if (0 < i) {
					sb.Append("\r\n");
				}
				// Groups are numbered from 1 and separated by a blank line.
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}<< GROUP #{1} >>\r\n{2}", tabs, i + 1, _listGroups[i].ToStringTabbed(countTabs + 1));
			}
			if (_cnameDnsTrace != null) {
				sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}<< CNAME-DNS-TRACE >>\r\n", tabs);
				sb.Append(_cnameDnsTrace.ToStringTabbed(countTabs + 1));
			}

			return (sb.ToString());
		}

		// ********************************************************************
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public
		List<DnsTraceDataLevelGroupItem> GetNextLevelItems(bool onlyPickOne, bool allowIPv6) {
			// Defaults to collecting nameserver items with lookups allowed.
			return (GetNextLevelItems(onlyPickOne, AvailableDnsTraceType.Nameserver, true, allowIPv6));
		}

		// ********************************************************************
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IP")]
		public
		List<DnsTraceDataLevelGroupItem> GetNextLevelItems(bool onlyPickOne, AvailableDnsTraceType dnsType, bool allowNsLookups, bool allowIPv6) {
			// Collects the items of one type from every group in group order, keeping only the
			// first item for each distinct Info string. Nameserver items can be resolved here, and
			// a result of several items is sorted.
			List<DnsTraceDataLevelGroupItem> listItems = new List<DnsTraceDataLevelGroupItem>();
			Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
			List<DnsTraceDataLevelGroupItem> innerList;
			int countGroups = this.CountGroups;
			int countItems = 0;
			DnsTraceDataLevelGroup group;
			DnsTraceDataLevelGroupItem item;
			bool dictionaryBool;

			if (0 < countGroups) {
				for (int i = 0; i < countGroups; i++) {
					group = _listGroups[i];
					// Items are built from each group's response data first, so this call fills
					// the groups' item lists as a side effect.
					group.CreateItemsFromResponseData(allowIPv6);

					innerList = group.ListItems;
					countItems = innerList.Count;
					for (int j = 0; j < countItems; j++) {
						item = innerList[j];
						// The Info key is recorded before the address check below, so a later
						// duplicate is skipped even if the first copy was dropped.
						if (item.DnsType == dnsType &&
								!dictionary.TryGetValue(item.Info, out dictionaryBool)) {
							dictionary.Add(item.Info, true);

							// If we only handle nameserver, then must do some additional checks
							if (dnsType == AvailableDnsTraceType.Nameserver) {
								if (allowNsLookups) {
									// The return value is not used; whether the item is kept
									// depends only on the address check that follows.
									ValidateNameServerItem(item, allowIPv6);
								}
								// If this is an IP address item, then we cannot resolve it further.
								if (item.Address != null &&
										!DnsTraceData.IsValidAddress(item.Address, allowIPv6)) {
									// An item whose address is set but unusable is skipped, while
									// an item with no address at all is still returned.
									continue;
								}
							}

							listItems.Add(item);
						}
					}
				}
				if (onlyPickOne && 0 < listItems.Count) {
					// With onlyPickOne, one random item replaces the list; a single item is used
					// directly without calling the random source.
					int index = (1 < listItems.Count ? RandomizeUtility.RandomInt(0, listItems.Count) : 0);
					item = listItems[index];
					listItems.Clear();
					listItems.Add(item);
				}
				if (1 < listItems.Count) {
					// Sorting relies on the item type's own comparison.
					listItems.Sort();
				}
			}

			return (listItems);
		}

		// ********************************************************************
		/// <summary>
		/// Counts all Items in all sub-Groups, which are of the specified dns type inside the current trace level Group.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		public
		int CountItemsByType(AvailableDnsTraceType type) {
			int count = 0;

			// Adds each group's count for the type; for groups holding 2 and 3 matching items the
			// result is 5.
			int countListGroups = _listGroups.Count;
			for (int i = 0; i < countListGroups; i++) {
				DnsTraceDataLevelGroup listGroup = _listGroups[i];
				count += listGroup.CountItemsByType(type);
			}

			return count;
		}

		// ********************************************************************
		public
		bool Add(DnsTraceDataLevelGroup group) {
			bool added = true;

			// Refuses the group and returns false once MaxGroups groups are held, leaving the list
			// unchanged.
			if (MaxGroups > _listGroups.Count) {
				_listGroups.Add(group);
			}
			else {
				added = false;
			}

			return (added);
		}

		// ********************************************************************
		public
		void Clear() {
			// Resets the serialized fields to the same defaults the readers start from; the list
			// object itself is kept.
			_listGroups.Clear();
			_cnameDnsTrace = null;
			_index = 0;
			_isCached = false;
			_queryType = AvailableDnsQueryType.A;
		}

		// ********************************************************************
		public
		void ClearLookupTimes() {
			// Delegates to each group; the alias trace is not visited here.
			int countGroups = this.CountGroups;
			for (int i = 0; i < countGroups; i++) {
				_listGroups[i].ClearLookupTimes();
			}
		}

		// ********************************************************************
		public
		void CreateItemsFromResponseData(bool allowIPv6) {
			// Unlike ClearLookupTimes, this also reaches into the nested alias trace.
			foreach (DnsTraceDataLevelGroup group in _listGroups) {
				group.CreateItemsFromResponseData(allowIPv6);
			}
			if (_cnameDnsTrace != null) {
				_cnameDnsTrace.CreateItemsFromResponseData(allowIPv6);
			}
		}

		///////////////////////////////////////////////////////////////////////
		#endregion
		#region Inner Types
		// ********************************************************************

		// ********************************************************************
		// RESERVED
		private const int JsonSizeV1 = 2;
		/// <summary>
		/// JsonSize returns its counts as inline literals rather than through these constants.
		/// </summary>
		private const int JsonSizeV2 = 3;
		private const int JsonSizeV3 = 4;
		private const int JsonSizeV4 = 5;
		private const int JsonSizeV6 = 6;
		/// <summary>
		/// Shared cap used by Add, the ListGroups setter and every reader.
		/// </summary>
		private const int MaxGroups = 32;	// must accomodate all other DnsTraceLevel objects
		/// <summary>
		/// Lower and upper clamp bounds for the TTL property.
		/// </summary>
		private const int TTLMin = 3600;
		private const int TTLMax = 604800;
		// "IsCached"		"CA"
		private const string JsonSubKeyIsCached = "Cached";
		/// <summary>
		/// Each field has a long name used by the dictionary and XML forms and an abbreviation used
		/// by the compact Write/Read and the CPMember attributes.
		/// </summary>
		private const string JsonKeyIsCachedAbbr = "CA";
		// "QueryType"		"QT"
		private const string JsonSubKeyQueryType = "QueryType";
		private const string JsonKeyQueryTypeAbbr = "QT";
		// "Index"			"L"
		private const string JsonSubKeyIndex = "Level";
		private const string JsonKeyIndexAbbr = "L";
		// "Groups"			"GS"
		private const string JsonSubKeyGroups = "Groups";
		private const string JsonKeyGroupsAbbr = "GS";
		private const string JsonSubKeyGroup = "Group";
		// "CNameDnsTrace" - any CName Dns trace
		private const string JsonSubKeyCNameDnsTrace = "CNameDnsTrace";
		private const string JsonKeyCNameDnsTraceAbbr = "CNDT";
		// Byte keys
		private const byte ByteKeyIsCached = 1;
		private const byte ByteKeyQueryType = 2;
		private const byte ByteKeyIndex = 3;
		private const byte ByteKeyGroups = 4;
		private const byte ByteKeyCNameDnsTrace = 5;

		// ********************************************************************
		///////////////////////////////////////////////////////////////////////
		#endregion
		#region Data Members
		// ********************************************************************

		// ********************************************************************
		private bool _isCached = false;
		/// <summary>
		/// Level of DNS trace (e.g., which domain)
		/// </summary>
		private byte _index = 0;
		/// <summary>
		/// Any CName DnsTraceData
		/// </summary>
		private DnsTraceData _cnameDnsTrace = null;
		/// <summary>
		/// Zero means not computed yet; the TTL getter fills it on first use.
		/// </summary>
		private uint _ttl = 0;
		private DateTime _cacheDateUtc;
		/// <summary>
		/// Set only by the constructor that takes a trace or through the internal DnsTrace
		/// property.
		/// </summary>
		private DnsTraceData _dnsTraceData = null;
		/// <summary>
		/// Created at construction and never set to null by any path here, which is why several
		/// members index it without a null check.
		/// </summary>
		private List<DnsTraceDataLevelGroup> _listGroups = new List<DnsTraceDataLevelGroup>();

		///////////////////////////////////////////////////////////////////////
		#endregion
	}
}
