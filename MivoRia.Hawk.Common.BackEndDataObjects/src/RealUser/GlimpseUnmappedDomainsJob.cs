/*
 * Keeps a single shared dictionary of GlimpseUnmappedDomain records keyed by url, capped in size
 * and passed a cache file name and directory through the DictionaryJob base. AddDomain creates a
 * record or bumps an existing one, and DoWork runs the base work and then drops records not
 * updated within the configured number of hours. GetMonitorResults copies matching records under
 * the dictionary lock, then sorts, pages and formats them as HTML, CSV or JSON outside it. Init
 * must be called once before Instance returns anything; AddParameters connects configuration
 * changes to the static limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public class GlimpseUnmappedDomainsJob : DictionaryJob<string, GlimpseUnmappedDomain>, IMonitorQuery
	{
		public const string ClassName = "GlimpseUnmappedDomainsJob";

		public const string MonitorNameFixed = "glimpse-unmapped-domains";

		public const byte CurrentFileVersion = 0x01;

		private const string CacheFileName = "glimpse_unmapped_domains.dat.gz";

		private const string ParameterUnmappedDomainMaxHours = "GlimpseUnmappedDomainMaxHours";

		private const string ParameterUnmappedDomainMaxHoursDescription = "Specifies the maximum number of hours for a domain before it is removed from the list of unmapped domains.";
		
		private const string ParameterUnmappedDomainMaxCount = "GlimpseUnmappedDomainMaxCount";

		private const string ParameterUnmappedDomainMaxCountDescription = "Specifies the maximum number of unmapped domains.";

		private const string ParameterNameAll = "all";

		private const string ParameterNameStart = "start";

		private const string ParameterNameEnd = "end";

		private const string ParameterNameName = "name";

		private const string ParameterNameFormat = "fmt";

		// Statics.
		private const int UnmappedDomainJobFrequency = 1 * 60 * 60;
		// 1 hour expire check
		private static readonly ConfigParameterIntegerLimits ParameterUnmappedDomainMaxHoursLimits = new ConfigParameterIntegerLimits(168, 24, 720);
		// default: 7 days, min: 1 day, max: 30 days (30 days*24 hours/day = 720 hours)
		private static readonly ConfigParameterIntegerLimits ParameterUnmappedDomainMaxCountLimits = new ConfigParameterIntegerLimits(20000, 1000, 50000);
		// default: 20000, min: 1000, max: 50000

		// Properties.
		private static int _unmappedDomainMaxCount = ParameterUnmappedDomainMaxCountLimits.DefaultInt;
		/// <summary>
		/// Both limits start at their defaults and change only through the OnSetValue handlers
		/// attached in AddParameters; being static, they are read directly by AddDomain and
		/// ExpireOldDomains.
		/// </summary>
		private static int _unmappedDomainMaxHours = ParameterUnmappedDomainMaxHoursLimits.DefaultInt;
		
		public static int UnmappedDomainMaxCount
		{
			get { return GlimpseUnmappedDomainsJob._unmappedDomainMaxCount; }
		}

		public static int UnmappedDomainMaxHours
		{
			get { return GlimpseUnmappedDomainsJob._unmappedDomainMaxHours; }
		}
		
		private static GlimpseUnmappedDomainsJob _instance;

		/// <summary>
		/// Singleton instance
		/// </summary>
		public static GlimpseUnmappedDomainsJob Instance
		{
			get { return _instance; }
		}

		public string MonitorName
		{
			get { return MonitorNameFixed; }
		}

		public string MonitorDescription
		{
			get
			{
				return "Shows the list of unmapped domains.<br/>" +
					"Use 'all' to display all unmapped domains.<br/>" +
					"Use 'start' to set the start index.<br/>" +
					"Use 'end' to set the end index.<br/>" +
					"Use 'name' to allow regex matches on the url.<br/>" +
					"Use 'fmt' to specify the format (json, csv, html).<br/>";
			}
		}

		/// <summary>
		/// Private so that Init is the only way to build the instance; RunFrequencySec is set to
		/// 3600 seconds.
		/// </summary>
		private GlimpseUnmappedDomainsJob()
			: base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
		{
			// Set specialized members.
			IsSorted = true;
			RunFrequencySec = UnmappedDomainJobFrequency;
		}

		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			// Get unmapped domain parameters.
			ConfigParameter tmp = new ConfigParameter(ParameterUnmappedDomainMaxCount, ParameterUnmappedDomainMaxCountDescription, ParameterUnmappedDomainMaxCountLimits);
			// The handler copies the new value into the static field, so the next AddDomain or
			// ExpireOldDomains call uses it; the limits objects give a default of 20000 (1000 to
			// 50000) for count and 168 (24 to 720) for hours.
			tmp.OnSetValue += (sender, e) => _unmappedDomainMaxCount = ((ConfigParameter)sender).ValueInt;
			parameters.Add(tmp);

			tmp = new ConfigParameter(ParameterUnmappedDomainMaxHours, ParameterUnmappedDomainMaxHoursDescription, ParameterUnmappedDomainMaxHoursLimits);
			tmp.OnSetValue += (sender, e) => _unmappedDomainMaxHours = ((ConfigParameter)sender).ValueInt;
			parameters.Add(tmp);
		}

		/// <summary>
		/// Singleton initialization
		/// </summary>
		/// <returns></returns>
		public static GlimpseUnmappedDomainsJob Init()
		{
			// A second call throws instead of replacing the instance, and registration with
			// MonitorQuerySingleton happens inside the same lock, so the instance is registered
			// once.
			lock (_lockInstance)
			{
				if (_instance != null)
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}

				_instance = new GlimpseUnmappedDomainsJob();
				MonitorQuerySingleton.Instance.Add(_instance);
			}

			return _instance;
		}
		/// <summary>
		/// The base result is returned unchanged; expiry runs whatever that result is.
		/// </summary>
		public override bool DoWork()
		{
			bool ret = base.DoWork();
			ExpireOldDomains();
			return ret;
		}

		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			MonitorFormat format = MonitorFormat.HTML;
			List<GlimpseUnmappedDomain> list;
			string val;
			int parseVal;
			int indexStart = 0;
			// Without parameters the page covers indexes 0 up to, but not including, 100.
			int indexEnd = 100;
			Regex nameRegex = null;
			int count;
			StringBuilder result = new StringBuilder();
			if (parameters != null)
			{
				if (parameters.TryGetValue(ParameterNameName, out val))
				{
					nameRegex = new Regex(val);
				}

				if (parameters.TryGetValue(ParameterNameFormat, out val))
				{
					if (string.Equals("json", val, StringComparison.InvariantCultureIgnoreCase))
					{
						format = MonitorFormat.JSON;
					}
					else if (string.Equals("csv", val, StringComparison.InvariantCultureIgnoreCase))
					{
						format = MonitorFormat.CSV;
					}
				}

				// A positive 'all' ignores 'start' and 'end' and leaves the start at 0.
				if (parameters.TryGetValue(ParameterNameAll, out val) && int.TryParse(val, out parseVal) && parseVal > 0)
				{
					indexEnd = int.MaxValue;
				}
				else
				{
					if (parameters.TryGetValue(ParameterNameStart, out val) && int.TryParse(val, out parseVal) && parseVal >= 0)
					{
						indexStart = parseVal;
					}
					if (parameters.TryGetValue(ParameterNameEnd, out val) && int.TryParse(val, out parseVal) && parseVal > 0)
					{
						indexEnd = parseVal;

					}
					else
					{
						// A missing or non-positive end gives a page of 100 from the start, e.g.
						// start 250 gives 250 to 350.
						indexEnd = indexStart + 100;
					}

					// Sanity Check and swap the values
					if (indexStart > indexEnd)
					{
						// Reversed bounds are swapped, e.g. start 50 and end 10 become 10 to 50.
						int tmp = indexStart;
						indexStart = indexEnd;
						indexEnd = tmp;
					}
				}
			}

			// Locked selection of candidates
			lock (_lockDictionary)
			{
				// This count is the full dictionary size, shown in the HTML header before the
				// regex filter is applied; only the copying into the list is done under the lock.
				count = Count;
				list = new List<GlimpseUnmappedDomain>(count);
				if (count > 0)
				{
					foreach (KeyValuePair<string, GlimpseUnmappedDomain> pair in _dictionaryData)
					{
						// The regex is tested against the url key and matches anywhere in it.
						if (nameRegex == null || nameRegex.IsMatch(pair.Key))
						{
							list.Add(pair.Value);
						}
					}
				}
			}

			if (format == MonitorFormat.HTML)
			{
				HtmlWriter writer = new HtmlWriter();
				result.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

				result.Append(writer.Table()
					.TableKeyValueHeader()
					.TableKeyValueRecord("Count", count)
					.TableEnd()
					.ToString());
			}

			// Now the size of the list may be less than the total count.
			count = list.Count;
			// From here count is the filtered size; if the start is past it, only the HTML title
			// and count table, or nothing, is returned.
			if (indexStart < count)
			{
				// Sorting uses GlimpseUnmappedDomain.CompareTo: ascending by Count, then
				// LastUpdateTime, then Url.
				list.Sort();

				// Sanity check
				indexEnd = Math.Min(indexEnd, count);
				if (indexStart < indexEnd)
				{
					// The end is exclusive, e.g. start 10, end 50 and 30 matches give items 10 to
					// 29.
					list = list.GetRange(indexStart, indexEnd - indexStart);
					if (format == MonitorFormat.HTML)
					{
						result.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, list));
					}
					else if (format == MonitorFormat.JSON)
					{
						// JSON output is one array of per-domain objects; CSV rows are joined with
						// CRLF and carry no header row.
						result.Append("[");
						result.Append(string.Join(",", list.Select(domain => domain.GetMonitorContentPivoted(format))));
						result.Append("]");
					}
					else if (format == MonitorFormat.CSV)
					{
						result.Append(string.Join("\r\n", list.Select(domain => domain.GetMonitorContentPivoted(format))));
					}
				}
			}

			return result.ToString();
		}

		public List<GlimpseUnmappedDomain> GetListUnmappedDomains()
		{
			lock (_lockDictionary)
			{
				// Returns null before the dictionary exists; otherwise a new list holding the same
				// record objects.
				if (_dictionaryData == null)
				{
					return null;
				}

				return _dictionaryData.Values.ToList();
			}
		}

		/// <summary>
		/// A new url is dropped once the dictionary holds the maximum count; a known url still has
		/// its count raised and its time refreshed at the cap. A new record starts with count 1 and
		/// the current UTC time.
		/// </summary>
		public void AddDomain(string url)
		{
			lock (_lockDictionary)
			{
				if (_dictionaryData == null)
				{
					CreateDictionary();
				}

				GlimpseUnmappedDomain unmappedDomain;
				if (!_dictionaryData.TryGetValue(url, out unmappedDomain))
				{
					if (_dictionaryData.Count < _unmappedDomainMaxCount)
					{
						unmappedDomain = new GlimpseUnmappedDomain(url);
						_dictionaryData[url] = unmappedDomain;
					}
				}
				else
				{
					unmappedDomain.IncrementCounter();
				}
			}
		}

		private void ExpireOldDomains()
		{
			List<string> keys = new List<string>();
			// With the default 168 hours, records last updated more than 7 days ago are removed.
			DateTime expireTime = DateTime.UtcNow.AddHours(-_unmappedDomainMaxHours);

			lock (_lockDictionary)
			{
				// Keys are collected first and removed afterwards because removing entries while
				// enumerating the dictionary would throw.
				foreach (KeyValuePair<string, GlimpseUnmappedDomain> pair in _dictionaryData)
				{
					if (pair.Value.LastUpdateTime < expireTime)
					{
						keys.Add(pair.Key);
					}
				}

				int keyCount = keys.Count;
				for (int i = 0; i < keyCount; ++i)
				{
					_dictionaryData.Remove(keys[i]);
				}
			}
		}

		// Lock object.
		private static readonly object _lockInstance = new object();
	}
}
