/*
 * Keeps a capped table of URLs that arrived without a mapping, keyed by URL, counting repeat
 * sightings and dropping entries whose last update is older than a configurable number of hours.
 * Init creates the one instance and registers it for monitor queries. AddDomain feeds the table,
 * DoWork runs the base work and then the expiry pass, and GetMonitorResults renders a filtered,
 * sorted, paged snapshot as HTML, JSON or CSV. AddParameters wires two settings into static fields
 * that AddDomain and ExpireOldDomains read, and the shown dictionary access is done under
 * _lockDictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Linq;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Math;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.NetworkLatency;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.RealUser.Glimpse;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public class GlimpseUnmappedDomainsJob : DictionaryJob<string, GlimpseUnmappedDomain>, IMonitorQuery
	{
		#region Parameter

		/// <summary>
		/// These limit objects supply the defaults the static fields start with and the bounds
		/// handed to the configuration parameters.
		/// </summary>
		static readonly ConfigParameterIntegerLimits ParameterUnmappedDomainMaxHoursLimits = new ConfigParameterIntegerLimits(168, 24, 720);
		static readonly ConfigParameterIntegerLimits ParameterUnmappedDomainMaxCountLimits = new ConfigParameterIntegerLimits(20000, 1000, 50000);

		public const string ClassName = "GlimpseUnmappedDomainsJob";

		/// <summary>
		/// Static, so the value is shared process-wide; it changes only when the matching
		/// parameter's OnSetValue handler runs, otherwise the limit default stays in effect.
		/// </summary>
		private static int _unmappedDomainMaxCount = ParameterUnmappedDomainMaxCountLimits.DefaultInt;
		public static int UnmappedDomainMaxCount
		{
			get { return _unmappedDomainMaxCount; }
		}
		private static int _unmappedDomainMaxHours = ParameterUnmappedDomainMaxHoursLimits.DefaultInt;
		public static int UnmappedDomainMaxHours
		{
			get { return _unmappedDomainMaxHours; }
		}

		///<summary>
		///Adds the GlimpseUnmappedDomainsJob configuration parameters
		///</summary>
		///<param name="parameters">Parameters container for the GlimpseUnmappedDomainsJob Configuration parameters.</param>
		///<param name="isHost">Whether the configuration is for a host.</param>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			ConfigParameter cp;

			cp = new ConfigParameter(ParameterUnmappedDomainMaxCount,
				ParameterUnmappedDomainMaxCountDescription,
				ParameterUnmappedDomainMaxCountLimits);
			// Each time the parameter is set, the handler copies its ValueInt into the static
			// field, so the new cap applies to the next AddDomain call without touching the
			// container.
			cp.OnSetValue += delegate (object sender, EventArgs e)
			{
				_unmappedDomainMaxCount = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(cp);

			cp = new ConfigParameter(ParameterUnmappedDomainMaxHours,
				ParameterUnmappedDomainMaxHoursDescription,
				ParameterUnmappedDomainMaxHoursLimits);
			cp.OnSetValue += delegate (object sender, EventArgs e)
			{
				_unmappedDomainMaxHours = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(cp);
		}

		#endregion

		#region Instance

		static GlimpseUnmappedDomainsJob _instance;
		public static GlimpseUnmappedDomainsJob Instance
		{
			get { return _instance; }
		}
		static object _lockInstance = new object();
		public string MonitorName
		{
			get { return MonitorNameFixed; }
		}

		public string MonitorDescription
		{
			get { return "Shows the list of unmapped domains.<br/>Use 'all' to display all unmapped domains.<br/>Use 'start' to set the start index.<br/>Use 'end' to set the end index.<br/>Use 'name' to allow regex matches on the url.<br/>Use 'fmt' to specify the format (json, csv, html).<br/>"; }
		}

		public const string MonitorNameFixed = "glimpse-unmapped-domains";
		public const byte CurrentFileVersion = 1;
		private const string CacheFileName = "glimpse_unmapped_domains.dat.gz";
		private const string ParameterUnmappedDomainMaxHours = "GlimpseUnmappedDomainMaxHours";
		private const string ParameterUnmappedDomainMaxHoursDescription = "Specifies the maximum number of hours for a domain before it is removed from the list of unmapped domains.";
		private const string ParameterUnmappedDomainMaxCount = "GlimpseUnmappedDomainMaxCount";
		private const string ParameterUnmappedDomainMaxCountDescription = "Specifies the maximum number of unmapped domains.";
		/// <summary>
		/// Assigned to RunFrequencySec, so DoWork is scheduled every 3600 seconds, which is one
		/// hour.
		/// </summary>
		private const int UnmappedDomainJobFrequency = 3600;
		private const string ParameterNameAll = "all";
		private const string ParameterNameStart = "start";
		private const string ParameterNameEnd = "end";
		private const string ParameterNameName = "name";
		private const string ParameterNameFormat = "fmt";

		/// <summary>
		/// Private, so Init is the only way to build the job; IsSorted is switched on before the
		/// first run.
		/// </summary>
		private GlimpseUnmappedDomainsJob()
			: base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
		{
			IsSorted = true;
			RunFrequencySec = UnmappedDomainJobFrequency;
		}

		///<summary>
		///Creates the GlimpseUnmappedDomainsJob instance and registers it with the monitor singleton.
		///</summary>
		///<returns>returns the created GlimpseUnmappedDomainsJob instance.</returns>
		public static GlimpseUnmappedDomainsJob Init()
		{
			// Creation and registration happen together under the lock; a second call throws
			// SingletonAlreadyInitializedException instead of returning the existing instance.
			lock (_lockInstance)
			{
				if (_instance == null)
				{
					_instance = new GlimpseUnmappedDomainsJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			return _instance;
		}

		public override bool DoWork()
		{
			// Base work runs first and expiry after it; the returned flag reflects only the base
			// result.
			bool result = base.DoWork();
			ExpireOldDomains();
			return result;
		}

		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			MonitorFormat monitorFormat = MonitorFormat.Html;

			List<GlimpseUnmappedDomain> snapshotDict;
			string stringTemp;
			int intTemp;
			// The default page covers indices 0 up to 100, exclusive, of the sorted, filtered
			// list.
			int startIndex = 0;
			int endIndex = 100;
			// Null means no name filter; when a 'name' value is given it is compiled with a
			// one-second match timeout.
			Regex nameRegex = null;
			int count;
			StringBuilder sb = new StringBuilder();

			//Parsing Parameters.
			if (parameters != null)
			{
				//Checking Name
				if (parameters.TryGetValue(ParameterNameName, out stringTemp))
					nameRegex = new Regex(stringTemp, RegexOptions.None, TimeSpan.FromSeconds(1));

				//Checking format.
				if (parameters.TryGetValue(ParameterNameFormat, out stringTemp))
				{
					// Format names are matched case-insensitively; a missing or unrecognised 'fmt'
					// leaves HTML in place.
					if (String.Equals("json", stringTemp, StringComparison.InvariantCultureIgnoreCase))
						monitorFormat = MonitorFormat.Json;
					else if (String.Equals("csv", stringTemp, StringComparison.InvariantCultureIgnoreCase))
						monitorFormat = MonitorFormat.Csv;
				}

				//Checking All parameter
				if (parameters.TryGetValue(ParameterNameAll, out stringTemp)
					&& int.TryParse(stringTemp, out intTemp)
					&& intTemp > 0)
				{
					// A positive 'all' removes the upper bound, and 'start' and 'end' are not
					// read, so output begins at index 0.
					endIndex = int.MaxValue;
				}
				else
				{
					//Checking Start
					if (parameters.TryGetValue(ParameterNameStart, out stringTemp)
						&& int.TryParse(stringTemp, out intTemp)
						&& intTemp >= 0)
					{
						startIndex = intTemp;
					}

					//checking end.
					if (parameters.TryGetValue(ParameterNameEnd, out stringTemp)
						&& int.TryParse(stringTemp, out intTemp)
						&& intTemp > 0)
					{
						endIndex = intTemp;
					}
					else
					{
						// Without a valid 'end' the page is 100 items from the start; for example
						// start=250 gives 250 to 350, while end=50 alone gives 0 to 50.
						endIndex = startIndex + 100;
					}

					// Reversed bounds are swapped: start=300 with end=50 becomes 50 to 300.
					if (startIndex > endIndex)
					{
						intTemp = startIndex;
						startIndex = endIndex;
						endIndex = intTemp;
					}
				}
			}

			List<KeyValuePair<string, GlimpseUnmappedDomain>> snapshotEntries;
			// Entries are copied under the lock so regex filtering and sorting run without holding
			// it; the count taken here is the unfiltered total shown in the HTML header.
			lock (_lockDictionary)
			{
				count = Count;
				if (count > 0)
					snapshotEntries = new List<KeyValuePair<string, GlimpseUnmappedDomain>>(_dictionaryData);
				else
					snapshotEntries = new List<KeyValuePair<string, GlimpseUnmappedDomain>>();
			}

			snapshotDict = new List<GlimpseUnmappedDomain>(snapshotEntries.Count);
			foreach (var keyValue in snapshotEntries)
			{
				if (nameRegex == null || nameRegex.IsMatch(keyValue.Key))
					snapshotDict.Add(keyValue.Value);
			}

			HtmlWriter html;
			if (monitorFormat == MonitorFormat.Html)
			{
				html = new HtmlWriter();
				sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
				sb.Append(html.Table().TableKeyValueHeader().TableKeyValueRecord("Count", count).TableEnd().ToString());
			}


			// From here count is the filtered total, so with a name filter the HTML header and the
			// rows can disagree.
			count = snapshotDict.Count;
			// If start is at or past the filtered count, nothing further is appended: HTML shows
			// only the title and count, and JSON and CSV return an empty string.
			if (startIndex < count)
			{
				//Sort the List
				snapshotDict.Sort();

				// The end is clamped to the list size; with 120 matches, start=100 and end=200
				// becomes GetRange(100, 20).
				endIndex = Math.Min(endIndex, count);
				if (startIndex < endIndex)
				{
					snapshotDict = snapshotDict.GetRange(startIndex, endIndex - startIndex);
					if (monitorFormat == MonitorFormat.Html)
					{
						sb.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(monitorFormat, snapshotDict));
					}
					else if (monitorFormat == MonitorFormat.Json)
					{
						sb.Append("[");
						sb.Append(String.Join(",", snapshotDict.Select(domain => domain.GetMonitorContentPivoted(monitorFormat))));
						sb.Append("]");
					}
					else if (monitorFormat == MonitorFormat.Csv)
					{
						// CSV rows are joined with CRLF, with no trailing line break.
						sb.Append(String.Join("\r\n", snapshotDict.Select(domain => domain.GetMonitorContentPivoted(monitorFormat))));
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns null before the dictionary exists; otherwise a new list of the values, taken
		/// under the lock.
		/// </summary>
		public List<GlimpseUnmappedDomain> GetListUnmappedDomains()
		{
			lock (_lockDictionary)
			{
				if (_dictionaryData == null) return null;
				return _dictionaryData.Values.ToList();
			}
		}

		public void AddDomain(string url)
		{
			lock (_lockDictionary)
			{
				// The dictionary is created on the first add if it does not yet exist.
				if (_dictionaryData == null) CreateDictionary();
				GlimpseUnmappedDomain domain;

				if (!_dictionaryData.TryGetValue(url, out domain))
				{
					// Once the cap is reached, new URLs are dropped, while URLs already present
					// keep incrementing their counters.
					if (_dictionaryData.Count < _unmappedDomainMaxCount)
					{
						domain = new GlimpseUnmappedDomain(url);
						_dictionaryData[url] = domain;
					}
				}
				else
				{
					domain.IncrementCounter();
				}
			}
		}

		#endregion

		/// <summary>
		/// The cutoff is the current UTC time minus the configured hours; with 48 hours, any entry
		/// last updated more than 48 hours ago is removed. Keys are gathered first and removed in a
		/// second loop so the dictionary is not changed while it is being enumerated.
		/// </summary>
		private void ExpireOldDomains()
		{
			List<string> toDelete = new List<string>();
			DateTime deleteDate = DateTime.UtcNow.AddHours(-_unmappedDomainMaxHours);

			lock (_lockDictionary)
			{
				foreach (var item in _dictionaryData)
				{
					if (item.Value.LastUpdateTime < deleteDate)
						toDelete.Add(item.Key);
				}

				int toDeleteLength = toDelete.Count;

				for (int i = 0; i < toDeleteLength; ++i)
					_dictionaryData.Remove(toDelete[i]);
			}
		}
	}
}
