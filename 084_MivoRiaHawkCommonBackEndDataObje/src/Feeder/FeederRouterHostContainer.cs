/*
 * Holds the tables that resolve a hostname or IP address to a FeederRouterHost, and supports JSON
 * round-tripping, monitor output, equality and random filling. UpdateRouterHosts stores a
 * dictionary of router hosts keyed by id and derives two tables from it: a host-to-id map and an
 * IP range list sorted by start. UpdateRouterHostPatterns separately refills the pattern list from
 * the FeederRouterHostPatternJob singleton. Lookup tries the patterns against the host first and
 * falls back to a binary search of the IP ranges. Clear leaves every collection null, so each
 * Count property reports zero for a null collection.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.UnitTest;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Server;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Randomize;
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[Serializable]
    public class FeederRouterHostContainer :IEquatable<FeederRouterHostContainer>,IJsonReaderWriter,IMonitorHeaderContentFooter, IRandomize
	{
		#region Fields
        public const string ClassName = "FeederRouterHostContainer";

		/// <summary>
		/// Read through parameters.RandomInt in Randomize to choose how many patterns to generate;
		/// the key constant declared below is a compile-time constant, so declaration order does
		/// not affect this initializer.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountRouterHostPatterns = new RandomizeParameter(RandomizeCountRouterHostPatternsKey, 100, 200);
		public const string RandomizeCountRouterHostPatternsKey = "FeederRouterHostContainer.CountRouterHostPatterns";

		private static readonly RandomizeParameter RandomizeCountRouterHosts = new RandomizeParameter(RandomizeCountRouterHostsKey, 100, 200);
		public const string RandomizeCountRouterHostsKey = "FeederRouterHostContainer.CountRouterHosts";

		private static readonly RandomizeParameter RandomizeMaxChangeDate = new RandomizeParameter(RandomizeMaxChangeDateKey, 1, 100);
		public const string RandomizeMaxChangeDateKey = "FeederRouterHostContainer.MaxChangeDate";

		/// <summary>
		/// Property names shared by Write and Read; renaming one stops previously written JSON from
		/// being read back into that collection.
		/// </summary>
		private const string JsonKeyHostMappings = "host_mappings";
		private const string JsonKeyIpRangeMappings = "ip_range_mappings";
		private const string JsonKeyRouterHostPatterns = "router_host_patterns";
		private const string JsonKeyRouterHosts = "router_hosts";
		private const string JsonKeyMaxChangeDate = "max_change_date";
		private DateTime _maxChangeDate;

		/// <summary>
		/// Keyed by each router host's own Id; Read takes the key from FeederRouterHost.Id, not
		/// from the JSON property name.
		/// </summary>
		private Dictionary<int, FeederRouterHost> _dictionaryRouterHosts;
		/// <summary>
		/// Maps a flattened hostname or pattern group value to a router host id, filled either by
		/// AddToHostOrIpRangeContainer in UpdateRouterHosts or directly by Read.
		/// </summary>
		private Dictionary<string, int> _dictionaryHostToRouterHostId;
		/// <summary>
		/// LookupViaHost tries these in list order, so the first pattern that resolves wins.
		/// </summary>
		private List<FeederRouterHostPattern> _listRouterHostPatterns;
        /// <summary>
        /// LookupViaIPAddress binary-searches this list, so it must stay sorted by start;
        /// UpdateRouterHosts sorts it, while Read keeps whatever order the JSON held.
        /// </summary>
        private List<FeederRouterHost.IpRangeRouterHostIndex> _listRouterHostIpRanges;
		#endregion

		#region Properties
		/// <summary>
		/// Always reports false and discards any assigned value.
		/// </summary>
		public bool	WasReadViaDataContract		{ get => false; set {/*NOOP*/} }
		#region host to RouterHost Id
		public int	CountHostToRouterHostIds		{ get => _dictionaryHostToRouterHostId is not null ? _dictionaryHostToRouterHostId.Count : 0; }
		public Dictionary<string, int> DictionaryHostToRouterHostId { get => _dictionaryHostToRouterHostId; set => _dictionaryHostToRouterHostId = value; }
		#endregion
		#region RouterHost IP Ranges
		public int	CountRouterHostIpRanges		{ get => _listRouterHostIpRanges is not null ? _listRouterHostIpRanges.Count : 0; }
		#endregion

		#region RouterHost IP Addr Ranges
		public List<FeederRouterHost.IpRangeRouterHostIndex> ListRouterHostIpRanges { get => _listRouterHostIpRanges; set => _listRouterHostIpRanges = value; }
		#endregion

		#region RouterHost Patterns
		public int	CountRouterHostPatterns		{ get => _listRouterHostPatterns is not null ? _listRouterHostPatterns.Count : 0; }
		public List<FeederRouterHostPattern> ListRouterHostPatterns { get => _listRouterHostPatterns; set => _listRouterHostPatterns = value; }
		#endregion
		#region RouterHosts
		public int	CountRouterHosts			{ get => _dictionaryRouterHosts is not null ? _dictionaryRouterHosts.Count : 0; }
		public	Dictionary<int, FeederRouterHost> DictionaryRouterHosts { get => _dictionaryRouterHosts; set => _dictionaryRouterHosts = value; }
		#endregion

		public DateTime MaxChangeDate {get => _maxChangeDate; set =>_maxChangeDate = value; }
		#endregion

		#region Constructors
		public FeederRouterHostContainer()
		{}
		#endregion

		#region IRandomize
		/// <summary>
		/// Delegates entirely to RandomizeUtility.GetVersionParameters; this class adds no
		/// per-version logic.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
			{ return RandomizeUtility.GetVersionParameters(version, parameters, 1, null); }
		#endregion

		#region IJsonReaderWriter
		/// <summary>
		/// Always writes max_change_date; each collection is written only when its count is
		/// positive, so a null collection and an empty one both come back as null after Read.
		/// </summary>
		public void Write(out JsonObject writer)
        {
            var dictionaryJo = new Dictionary<string, JsonObject>(11);
            dictionaryJo[JsonKeyMaxChangeDate] = new JsonObject(_maxChangeDate);

			if (0 < CountRouterHostPatterns)
 				dictionaryJo[JsonKeyRouterHostPatterns] = JsonObject.ConvertListToJsonObject<FeederRouterHostPattern>(_listRouterHostPatterns);

			int count = CountHostToRouterHostIds;

			if (0 < count)
			{
				// Sized at 1 + 2 * count, so 5 mappings reserve 11 slots; ids are widened to long
				// here and narrowed back to int in Read.
				var dictionaryHostToIdJo = new Dictionary<string, JsonObject>(1 + 2 * count);

				foreach (var item in _dictionaryHostToRouterHostId)
					dictionaryHostToIdJo[item.Key] = new JsonObject((long)item.Value);

				dictionaryJo[JsonKeyHostMappings] = new JsonObject(dictionaryHostToIdJo);
			}

			if (0 < CountRouterHostIpRanges)
				dictionaryJo[JsonKeyIpRangeMappings] = JsonObject.ConvertListToJsonObject<FeederRouterHost.IpRangeRouterHostIndex>(_listRouterHostIpRanges);

			count = CountRouterHosts;

			if (0 < count)
			{
                var dictionaryRouterHostsJo = new Dictionary<string, JsonObject>(1 + 2 * count);

				foreach (var item in _dictionaryRouterHosts)
					dictionaryRouterHostsJo[item.Key.ToString(System.Globalization.CultureInfo.InvariantCulture)] = JsonObject.ConvertObjectToJsonObject(item.Value);

				dictionaryJo[JsonKeyRouterHosts] = new JsonObject(dictionaryRouterHostsJo);
			}

            writer = new JsonObject(dictionaryJo);
        }

        /// <summary>
        /// Restores each table exactly as stored and does not call UpdateRouterHosts, so the host
        /// map and IP ranges come from the JSON rather than being derived from the router hosts.
        /// </summary>
        public void Read(JsonObject reader)
        {
			reader.ValidateDictionary();

            var jo = reader.DictionaryObject;

			// Clearing first makes any key missing from the input leave its collection null and
			// the date at MinValue instead of keeping values from before the call.
			this.Clear();

			if (jo.TryGetValue(JsonKeyMaxChangeDate, out var joTemp))
				_maxChangeDate = joTemp.DateTimeObject;

			if (jo.TryGetValue(JsonKeyRouterHostPatterns, out joTemp))
				JsonObject.ConvertJsonObjectToList(joTemp, ref _listRouterHostPatterns);

			// A host_mappings value that is not a dictionary is skipped without error, leaving the
			// map null.
			if (jo.TryGetValue(JsonKeyHostMappings, out joTemp) && joTemp.IsDictionary)
			{
				var joHostToRouterHostId = joTemp.DictionaryObject;
                int count = joHostToRouterHostId.Count;
				_dictionaryHostToRouterHostId = new Dictionary<string, int>(1 + 2 * count);

				foreach (var item in joHostToRouterHostId)
					_dictionaryHostToRouterHostId[item.Key] = (int)item.Value.IntegerObject;
			}

			if (jo.TryGetValue(JsonKeyIpRangeMappings, out joTemp))
				JsonObject.ConvertJsonObjectToList(joTemp, ref _listRouterHostIpRanges);

			if (jo.TryGetValue(JsonKeyRouterHosts, out joTemp) && joTemp.IsDictionary)
			{
				var joRouterHosts = joTemp.DictionaryObject;
                int count = joRouterHosts.Count;

				_dictionaryRouterHosts = new Dictionary<int, FeederRouterHost>(1 + 2 * count);
				FeederRouterHost routerHost;

				// Each entry is read into a fresh FeederRouterHost; two entries with the same Id
				// leave only the later one.
				foreach (var item in joRouterHosts)
				{
					routerHost = new FeederRouterHost();
					routerHost.Read(item.Value);
					_dictionaryRouterHosts[routerHost.Id] = routerHost;
				}
			}
        }
        #endregion

		#region IMonitorContent
		public string GetMonitorHeader(MonitorFormat format)
			{ return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format); }

		/// <summary>
		/// Emits one key/value row per count plus the change date; GetMonitorFooter closes the
		/// table that these rows belong to.
		/// </summary>
		public string GetMonitorContent(MonitorFormat format)
		{
			var hw = new HtmlWriter();
			hw.TableKeyValueRecord("Max-Change-Date (UTC)", DateTimeUtility.GetString(_maxChangeDate));
			hw.TableKeyValueRecord("Count-Host-to-Host-Range-Ids", CountHostToRouterHostIds);
			hw.TableKeyValueRecord("Count-Router-IP-Ranges", CountRouterHostIpRanges);
			hw.TableKeyValueRecord("Count-Router-Host-Patterns", CountRouterHostPatterns);
			hw.TableKeyValueRecord("Count-Router-Hosts", CountRouterHosts);
			return hw.ToString();
		}

		public string GetMonitorFooter(MonitorFormat format)
			{ return HtmlUtility.TableEnd(); }
		#endregion

		#region IEquatable<FeederRouterHostContainer>
		/// <summary>
		/// Compares the date and all four counts before any contents. The host map and the router
		/// hosts are compared by key, so their order does not matter. The IP range and pattern
		/// lists are compared position by position, so ranges [A, B] and [B, A] are unequal.
		/// </summary>
		public bool Equals(FeederRouterHostContainer other)
		{
			var eq = _maxChangeDate.Equals(other._maxChangeDate)
				&& CountHostToRouterHostIds.Equals(other.CountHostToRouterHostIds)
				&& CountRouterHostIpRanges.Equals(other.CountRouterHostIpRanges)
				&& CountRouterHostPatterns.Equals(other.CountRouterHostPatterns)
				&& CountRouterHosts.Equals(other.CountRouterHosts);
			int count = CountHostToRouterHostIds;

			// Counts already matched, so whenever count is positive the other side's collection is
			// non-null and just as long, which makes its indexing and TryGetValue calls below
			// valid.
			if (eq && 0 < count)
			{
				int i;

				foreach (var item in _dictionaryHostToRouterHostId)
				{
					eq = other._dictionaryHostToRouterHostId.TryGetValue(item.Key, out i) && item.Value.Equals(i);
					if (!eq) break;
				}
			}

			count = CountRouterHostIpRanges;

			if (eq && 0 < count)
			{
				int i;

				for (i = 0; i < count; ++i)
				{
					eq = _listRouterHostIpRanges[i].Equals(other._listRouterHostIpRanges[i]);
					if (!eq) break;
				}
			}

			count = CountRouterHostPatterns;

			if (eq && 0 < count)
			{
				int i;

				for (i = 0; i < count; ++i)
				{
					eq = _listRouterHostPatterns[i].Equals(other._listRouterHostPatterns[i]);
					if (!eq) break;
				}
			}

			count = CountRouterHosts;

			if (eq && 0 < count)
			{
				FeederRouterHost routerHost;

				foreach (var item in _dictionaryRouterHosts)
				{
					eq = other._dictionaryRouterHosts.TryGetValue(item.Key, out routerHost) && item.Value.Equals(routerHost);
					if (!eq) break;
				}
			}

			return eq;
		}
		#endregion

		#region IRandomize
		/// <summary>
		/// Randomizes only the date, the patterns and the router hosts. UpdateRouterHosts then
		/// derives the host map and IP ranges from the random hosts. The pattern list is not sorted
		/// here.
		/// </summary>
		public void Randomize(IDictionary<string,RandomizeParameter> parameters)
		{
			var countRouterHostPatterns = parameters.RandomInt(RandomizeCountRouterHostPatterns);
			var countRouterHosts = parameters.RandomInt(RandomizeCountRouterHosts);

			_maxChangeDate = parameters.RandomDateTime(RandomizeMaxChangeDate);

			_listRouterHostPatterns = new List<FeederRouterHostPattern>(countRouterHostPatterns);
			RandomizeUtility.RandomizeList(ref _listRouterHostPatterns, countRouterHostPatterns, true);

			var dictionaryRouterHosts = new Dictionary<int, FeederRouterHost>(1 + 2 * countRouterHosts);
			RandomizeUtility.RandomizeDictionary(ref dictionaryRouterHosts, parameters, countRouterHosts);
			UpdateRouterHosts(dictionaryRouterHosts);
		}
		#endregion

		#region Lookup
		/// <summary>
		/// Returns null whenever there are no router hosts, even if host or addr is given. The IP
		/// address is tried only when the host is null, empty or unresolved; for example, a null
		/// host with an address goes straight to LookupViaIPAddress.
		/// </summary>
		public FeederRouterHost Lookup(string host, IPAddress addr)
		{
			FeederRouterHost routerHost = null;

			// Finding a router based on active hostname
			if (0 < CountRouterHosts)
			{
				if (!string.IsNullOrEmpty(host))
					routerHost = LookupViaHost(host);

				if (routerHost is null && addr is not null)
					routerHost = LookupViaIPAddress(addr);

				return routerHost;
			}

			return null;
		}

		/// <summary>
		/// Requires both patterns and host mappings. A pattern that matches but whose grouped value
		/// maps to no id, or to an id with no router host, falls through to the next pattern. A
		/// failed TryGetValue sets routerHost to null, so the result is null unless some pattern
		/// resolves fully.
		/// </summary>
		internal FeederRouterHost LookupViaHost(string host)
		{
			FeederRouterHost routerHost = null;
			var countRouterHostPatterns = CountRouterHostPatterns;
			var countHostRouterHostIds = CountHostToRouterHostIds;

			if (0 < countRouterHostPatterns && 0 < countHostRouterHostIds)
			{
				int routerHostId, i;
                string groupedMatch = null;

				// a set of patterns are mapped to a routerhost; not a single host/name
				for (i = 0; i < countRouterHostPatterns; ++i)
				{
					if (_listRouterHostPatterns[i].IsMatch(host, ref groupedMatch))
						if (_dictionaryHostToRouterHostId.TryGetValue(groupedMatch, out routerHostId) && _dictionaryRouterHosts.TryGetValue(routerHostId, out routerHost))
							break;
				}
			}

			return routerHost;
		}

		/// <summary>
		/// Skips pattern matching and resolves an already extracted group value. Returns null when
		/// the map is null, when the key is missing, or when the id has no router host.
		/// </summary>
		internal FeederRouterHost LookupViaHostMatch(string groupedMatch)
		{
			FeederRouterHost routerHost = null;

			if(_dictionaryHostToRouterHostId is not null && _dictionaryHostToRouterHostId.TryGetValue(groupedMatch, out var index))
			{
				_dictionaryRouterHosts.TryGetValue(index, out routerHost);
			}

			return routerHost;
		}

		/// <summary>
		/// Binary search over the ranges sorted by start. With no ranges, ubound is -1, the loop
		/// never runs, and the result is null.
		/// </summary>
		internal FeederRouterHost LookupViaIPAddress(IPAddress addr)
		{
			FeederRouterHost routerHost = null;
			var ipValue = FeederGeographyIpRangeJob.ConvertIPAddressToNumber(addr);
			FeederRouterHost.IpRangeRouterHostIndex routerHostIpRange;
			var countRouterHostIpRanges = CountRouterHostIpRanges;

			// Binary search through look up list for matching IP Address
			var lbound = 0;
			var ubound = countRouterHostIpRanges - 1;
			var lastIndex = -1;
			while (lbound <= ubound)
			{
				var lastIndexBuffer = lastIndex;
				// The midpoint rounds up: lbound 0 and ubound 3 give 0 + ceil(1.5) = 2. For starts
				// 10, 20, 30 and 40 and an ip of 25, index 2 (start 30) moves ubound to 1. Then 0
				// + ceil(0.5) = 1 probes the range starting at 20.
				lastIndex = lbound + (int)Math.Ceiling((ubound - lbound) / 2.0);
				// Stops if the same index comes up twice in a row or falls outside the list, so
				// the loop cannot repeat a probe forever.
				if (lastIndex == lastIndexBuffer || lastIndex < 0 || countRouterHostIpRanges <= lastIndex)
					break;

				routerHostIpRange = _listRouterHostIpRanges[lastIndex];

				if (routerHostIpRange.IsMatch(ipValue))
				{
					// A matching range whose RouterHostId is not in the router hosts still ends
					// the search, and the result is null.
					_dictionaryRouterHosts.TryGetValue(routerHostIpRange.RouterHostId, out routerHost);
					break;
				}
				else if (routerHostIpRange.Start > ipValue)
				{
					ubound = lastIndex - 1;
				}
				else
				{
					lbound = lastIndex + 1;
				}
			}

			return routerHost;
		}

		/// <summary>
		/// Read depends on this to drop old state before loading.
		/// </summary>
		public void Clear()
		{
				_dictionaryHostToRouterHostId = null;
				_listRouterHostIpRanges = null;
				_listRouterHostPatterns = null;
				_dictionaryRouterHosts = null;
				_maxChangeDate = DateTime.MinValue;
		}

		/// <summary>
		/// Stores the given dictionary reference itself. A null or empty dictionary returns early
		/// and leaves the previous host map and IP ranges as they were. Otherwise each router host
		/// adds its own names and ranges to fresh tables, and the final sort gives
		/// LookupViaIPAddress its required order.
		/// </summary>
		public void UpdateRouterHosts(Dictionary<int,FeederRouterHost> dictionaryRouterHosts)
		{
			_dictionaryRouterHosts = dictionaryRouterHosts;
			var countRouterHosts = (_dictionaryRouterHosts is null) ? 0 : _dictionaryRouterHosts.Count;

			if (countRouterHosts == 0)
				return;

			// Guarantees a bit of extra capacity (in the event)
			_dictionaryHostToRouterHostId = new Dictionary<string, int>(1 + 10 * countRouterHosts);
			// The capacity is ten entries per router host plus one, so 3 hosts reserve 31 slots in
			// each table.
			_listRouterHostIpRanges = new List<FeederRouterHost.IpRangeRouterHostIndex>(1 + 10 * countRouterHosts);

			// Base mapping between Router Host Id and flattened hostnames
			foreach (var item in _dictionaryRouterHosts)
				item.Value.AddToHostOrIpRangeContainer(_dictionaryHostToRouterHostId, _listRouterHostIpRanges);

			// Sorts by index start value
			_listRouterHostIpRanges.Sort();
		}

		/// <summary>
		/// Returns at once when the job singleton is null, keeping the current patterns. Otherwise
		/// it replaces the list with the job's patterns and sorts it when any keys exist. A null
		/// key array yields an empty list.
		/// </summary>
		public void UpdateRouterHostPatterns()
		{
			var patternJob = FeederRouterHostPatternJob.Instance;

			if (patternJob is null) return;

			FeederRouterHostPattern routerHostPattern;
			var dictionaryKeys = patternJob.GetDictionaryKeys();
			var countDictionaryKeys = (dictionaryKeys is null) ? 0 : dictionaryKeys.Length;
			int patternKey, indexTemp;
			_listRouterHostPatterns = new List<FeederRouterHostPattern>(countDictionaryKeys);

			for (indexTemp = 0; indexTemp < countDictionaryKeys; ++indexTemp)
			{
                patternKey = dictionaryKeys[indexTemp];
				routerHostPattern = patternJob[patternKey];
				// Keys whose pattern is null are skipped, so the list can be shorter than the key
				// array.
				if (routerHostPattern is not null)
				{
					_listRouterHostPatterns.Add(routerHostPattern);
				}
			}

			// priority order
			if (0 < countDictionaryKeys)
				_listRouterHostPatterns.Sort();
		}
		#endregion
	}
}
