/*
 * Holds per-site limiting and matching state: an hourly page-view counter, an optional per-minute
 * waterfall counter, dictionaries of last-seen UTC times keyed by hashes of URLs or screen names
 * and of user agents, and per-user session counters. Callers feed arriving measurements through
 * the Increment and TryCreate methods, which report whether there is still room, and call
 * CleanOldData periodically to reset due counters and trim stale entries. Write and Read share a
 * versioned binary layout in which each block exists only from a given version on, so both must
 * change together. _lockHashDJB2 guards both the MD5 and the DJB2 dictionaries, _lockHashSDBM the
 * user-agent dictionary and _lockSessions the sessions. Randomize fills an instance with random
 * content laid out for a chosen version.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// Per-site match dictionary record.
	/// </summary>
	public class GlimpseSiteMatchDictionaryData : BaseVersionedData, IEquatable<GlimpseSiteMatchDictionaryData>, IKey, IRandomize
	{
		#region Constants

		/// <summary>
		/// The current/latest version of this record data structure.
		/// </summary>
		public const byte CurrentVersionValue = 9;

		public const int SecondsPerMinute = 60;

		public const string ClassName = nameof(GlimpseSiteMatchDictionaryData);

		/// <summary>
		/// Keys into the parameters dictionary passed to Randomize, each built as the class name, a
		/// dot and a member name, for example "GlimpseSiteMatchDictionaryData.SiteId".
		/// </summary>
		public const string RandomizeVersionKey = ClassName + @"." + nameof(Version);
		public const string RandomizeCountKey = ClassName + @".Count";
		public const string RandomizeCurrentHourPageViewsKey = ClassName + @".CurrentHourPageViews";
		public const string RandomizeHasPackageKey = ClassName + @".HasPackage";
		public const string RandomizeHasMaxPageViewsPerSessionKey = ClassName + @".HasMaxPageViewsPerSession";
		public const string RandomizeHasWaterfallCounterKey = ClassName + @".HasWaterfallCounter";
		public const string RandomizeIsSonarKey = ClassName + @"." + nameof(IsSonar);
		public const string RandomizeMaxPageViewsPerSessionKey = ClassName + @"." + nameof(MaxPageViewsPerSession);
		public const string RandomizeSessionsCountKey = ClassName + @".SessionsCount";
		public const string RandomizeSiteIdKey = ClassName + @"." + nameof(SiteId);
		public const string RandomizeTimestampKey = ClassName + @".Timestamp";
		public const string RandomizeUrlKey = ClassName + @".Url";
		public const string RandomizeUserAgentKey = ClassName + @".UserAgent";

		public const int PageviewsResetSeconds = 3600;	/// Reset the page view counter every hour.
		public const int WaterfallResetSeconds = SecondsPerMinute;							/// Reset the waterfall counter every minute.

		#endregion

		#region Fields

		#region Private Constants

		/// <summary>
		/// Initial capacity for empty hash dictionaries and for the session dictionary.
		/// </summary>
		private const int DefaultDictionarySize = 1001;	// Prime.
		/// <summary>
		/// Upper bound on DJB2 entries; TryCreateHashDJB2 refuses new keys once the dictionary
		/// holds this many.
		/// </summary>
		internal const int MaxHashDJB2Count = 100000;
		private const int MaxHashSDMBCount = 100000;

		#endregion

		#region Private Fields

		/// <summary>
		/// Read loads into this instance rather than replacing it, so a record built with the
		/// parameterless constructor keeps this hourly counter and takes its state from the stream.
		/// </summary>
		private PeriodicResetCounter _pageViewsCounter = new PeriodicResetCounter(PageviewsResetSeconds);	/// This is the default const (which will get overridden).
		/// <summary>
		/// Null means the site has no waterfall limit: IncrementCurrentWaterfalls then returns
		/// false, the monitor view omits it, and Write from version 5 writes a false presence flag.
		/// </summary>
		private PeriodicResetCounter _waterfallsCounter;

		private int _siteId;

		/// This tracks Url's: The dictionary contains the hashtable of <(hashed site id + base64 hash MD5 string of Url, UTC time of last occurrence)>
		/// Note that the dictionary key is a unique string per Url (because this is dictionary base64 encoded).
		/// Obsolete: MD5 match
		private Dictionary<string, DateTime> _dictionaryBase64HashMD5;

		/// This tracks Url's and UI-Screen-Name's: The dictionary contains the hashtable of <(hash-DJB2 of site id (4 bytes) + hash-DJB2 of Url or UI-screen-name (8 bytes), UTC time of last occurrence)>
		private Dictionary<ulong, DateTime> _dictionaryHashDJB2;

		/// This tracks UserAgents: The dictionary contains the hashtable of <(hash-SDBM of Useragent string (4 bytes), UTC time of last occurrence)>
		/// Note that the dictionary key is a unique key for Useragent strings (hence not tied to site Id).
		private Dictionary<uint, DateTime> _dictionaryHashSDBM;

		/// <summary>
		/// Passed to each new session and pushed into existing ones by
		/// UpdateAllMaxPageViewsPerSession; serialized from version 6 on.
		/// </summary>
		private short? _maxPageViewsPerSession = null;
		/// <summary>
		/// Not part of the binary layout, so after Read it keeps whatever value the instance
		/// already had (null for a freshly constructed default instance).
		/// </summary>
		private short? _maxWaterfallPageViewsPerSession = null;

		/// Monitor data.
		private bool _isNew = false;

		/// <summary>
		/// Session counters keyed by (user id, user session id, monitor type), guarded by
		/// _lockSessions.
		/// </summary>
		private Dictionary<ValueTuple<long, int, AvailableMonitorType>, GlimpseSessionCountData> _dictionarySessionData = new Dictionary<ValueTuple<long, int, AvailableMonitorType>, GlimpseSessionCountData>(DefaultDictionarySize);

		/// <summary>
		/// Methods take these locks one at a time; the Count properties re-enter a lock already
		/// held by the caller, which Monitor-based lock allows.
		/// </summary>
		private object _lockHashDJB2 = new object();
		private object _lockHashSDBM = new object();
		private object _lockSessions = new object();

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Read under _lockHashDJB2 because that lock also guards the MD5 dictionary; a null
		/// dictionary, as after Randomize for some versions, counts as 0.
		/// </summary>
		public int CountHashMD5
		{
			get { lock (_lockHashDJB2) return _dictionaryBase64HashMD5?.Count ?? 0; }
		}
		public int CountHashDJB2
		{
			get { lock (_lockHashDJB2) return _dictionaryHashDJB2?.Count ?? 0; }
		}
		public int CountHashSDBM
		{
			get { lock (_lockHashSDBM) return _dictionaryHashSDBM?.Count ?? 0; }
		}
		public int CountSessions
		{
			get { lock (_lockSessions) return _dictionarySessionData?.Count ?? 0; }
		}

		/// <summary>
		/// Each count is taken under its own lock in turn, so the three are not one snapshot.
		/// </summary>
		public bool HasAnyHashData => 0 < CountHashDJB2 || 0 < CountHashMD5 || 0 < CountHashSDBM;

		public bool HasPageViewsCount => _pageViewsCounter.CurrentPeriodCount > 0;
		public bool HasSessionCount => CountSessions > 0;
		/// <summary>
		/// No waterfall counter counts as zero.
		/// </summary>
		public bool HasWaterfallCount => (_waterfallsCounter?.CurrentPeriodCount ?? 0) > 0;

		public bool IsSonar { get; set; }
		public int MaxPageViewsPerInterval  { get { return _pageViewsCounter.PerPeriodLimit; } }
		/// <summary>
		/// Zero when the site has no waterfall counter.
		/// </summary>
		public int MaxWaterfallsPerMinute => _waterfallsCounter?.PerPeriodLimit ?? 0;

		public FeederGlimpseSitePackage Package { get; private set; }

		/// The UTC time this current period's page view counter was last reset.
		public DateTime PageViewsCounterLastResetTimestampUtc
		{
			get { return _pageViewsCounter.LastResetTimestampUtc; }
			set { _pageViewsCounter.LastResetTimestampUtc = value; }
		}

		/// Each site is indentified by a site id.
		public int SiteId { get { return _siteId; } }

		/// The UTC time this current period's waterfall was last reset.
		public DateTime? WaterfallsCounterLastResetTimestampUtc
		{
			get { return _waterfallsCounter?.LastResetTimestampUtc; }
			// Ignored when there is no waterfall counter or when value is null.
			set { if (_waterfallsCounter != null && value.HasValue) _waterfallsCounter.LastResetTimestampUtc = value.Value; }
		}

		#region IKey

		/// <summary>
		/// The newest layout Write and Read know, currently 9.
		/// </summary>
		public override byte CurrentVersion => CurrentVersionValue;
		/// <summary>
		/// The site id, boxed.
		/// </summary>
		public object Key => _siteId;

		#endregion

		#region Internal

		/// <summary>
		/// True only from the site constructor until the first Write; Read does not set it.
		/// </summary>
		internal bool IsNew { get { return _isNew; } }
		#endregion

		#endregion

		#region Methods

		/// Constructor.
		public GlimpseSiteMatchDictionaryData()
		{
		}

		/// Constructor.
		public GlimpseSiteMatchDictionaryData(int siteId, FeederGlimpseSitePackage package, FeederGlimpseSite site)
		{
			// Marks the record as not yet written; Write clears the flag.
			_siteId = siteId;
			_isNew = true;
			// The hourly limit comes from the package and site together, replacing the field's
			// default counter.
			_pageViewsCounter = new PeriodicResetCounter(FeederGlimpseSitePackage.GetMaxPageViewsPerInterval(package, site), PageviewsResetSeconds);
			Package = package;
			if (site != null)
			{
				IsSonar = site.IsSonar;
				_maxPageViewsPerSession = site.MaxPageViewsPerSessionIncludingSonarCheck;
				_maxWaterfallPageViewsPerSession = site.MaxWaterfallPageViewsPerSession;
				// An explicit package wins; the site's PackageToUse is only a fallback when none
				// was passed.
				if (Package == null)
					Package = site.PackageToUse;
			}
			// A waterfall counter is created only for a positive limit; zero or a negative value
			// leaves it null, so waterfall increments fail.
			int maxWaterfallsPerMinute = FeederGlimpseSitePackage.GetMaxWaterfallsPerMinute(package, site);
			if (0 < maxWaterfallsPerMinute)
				_waterfallsCounter = new PeriodicResetCounter(maxWaterfallsPerMinute, WaterfallResetSeconds);
		}

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// Write/Save/Serialize
		/// For fastest performance, data are saved in dictionaries as follows:
		///		Dictionary<[int siteId] + [MD5 of Url => base64 UTF8 (ASCII) string], [last occurrence DateTime]>
		///		Dictionary<[int siteId] + [DJB2 of Url], [last occurrence DateTime]>
		///		Dictionary<[SBDM of User Agent], [last occurrence DateTime]>
		///
		/// There is another dictionary regarding each user's session data.
		///		Dictionary<[userId, userSessionId, monitorType], GlimpseSessionCountData>.
		public override void Write(BinaryWriter writer)
		{
			_isNew = false;
			// Local copy, because Version may be raised below before the header is written.
			byte currentVersion = Version;
			// DJB2 entries only exist from version 2 on, so a record holding any is raised to the
			// current version, and the header written by base.Write matches the layout below.
			if (currentVersion < 2 && 0 < CountHashDJB2)
			{
				Version = CurrentVersionValue;
				currentVersion = Version;
			}
			// Sessions exist in the layout only from version 4, so a record holding any is
			// likewise raised to the current version.
			if (currentVersion < 4 && 0 < CountSessions)
			{
				Version = CurrentVersionValue;
				currentVersion = Version;
			}

			// The header carries Version, and Read chooses the layout from it, so it must follow
			// the version adjustments above.
			base.Write(writer);

			writer.Write(_siteId);

			/// Write page views second.
			_pageViewsCounter.Write(writer);

			/// Write waterfalls.
			if (2 < currentVersion)
			{
				// From version 5 a presence flag precedes the counter; versions 3 and 4 have no
				// flag and always expect one, so a missing counter is created empty, for example a
				// version 4 record with no counter writes a fresh 60-second counter.
				if (4 < currentVersion)
					writer.Write(_waterfallsCounter != null);
				else if (_waterfallsCounter == null)
					_waterfallsCounter = new PeriodicResetCounter(WaterfallResetSeconds);
				// For version 5 and later a null counter writes nothing beyond the false flag.
				_waterfallsCounter?.Write(writer);
			}
			int count;

			/// Write MD5 dict.
			Dictionary<string, DateTime> dictionaryMD5 = null;
			// Entries are copied under the lock and written after it is released, so no I/O
			// happens while holding it, and count matches the copied entries.
			lock (_lockHashDJB2)
			{
				count = CountHashMD5;
				if (0 < count)
				{
					dictionaryMD5 = new Dictionary<string, DateTime>(1 + 2 * count);
					foreach (KeyValuePair<string, DateTime> kvp in _dictionaryBase64HashMD5)
					{
						dictionaryMD5.Add(kvp.Key, kvp.Value);
					}
				}
			}

			/// Write count of MD5 dict.
			writer.Write(count);
			if (0 < count)
			{
				foreach (KeyValuePair<string, DateTime> kvp in dictionaryMD5)
				{
					BinaryFileUtility.WriteVarString1(writer, kvp.Key);
					BinaryFileUtility.WriteDateTime(writer, kvp.Value);
				}
			}

			/// Write DJB2 dict.
			if (1 < currentVersion)
			{
				Dictionary<ulong, DateTime> dictionaryDJB2 = null;
				lock (_lockHashDJB2)
				{
					count = CountHashDJB2;
					if (0 < count)
					{
						dictionaryDJB2 = new Dictionary<ulong, DateTime>(1 + 2 * count);
						foreach (KeyValuePair<ulong, DateTime> kvp in _dictionaryHashDJB2)
						{
							dictionaryDJB2.Add(kvp.Key, kvp.Value);
						}
					}
				}

				/// Write count of DJB2 dict.
				writer.Write(count);
				if (0 < count)
				{
					foreach (KeyValuePair<ulong, DateTime> kvp in dictionaryDJB2)
					{
						// DJB2 keys take 8 bytes.
						writer.Write(kvp.Key);
						BinaryFileUtility.WriteDateTime(writer, kvp.Value);
					}
				}

				/// Write SDBM dict.
				Dictionary<uint, DateTime> dictionarySDBM = null;
				lock (_lockHashSDBM)
				{
					count = CountHashSDBM;
					if (0 < count)
					{
						dictionarySDBM = new Dictionary<uint, DateTime>(1 + 2 * count);
						foreach (KeyValuePair<uint, DateTime> kvp in _dictionaryHashSDBM)
						{
							dictionarySDBM.Add(kvp.Key, kvp.Value);
						}
					}
				}

				/// Write count of SDBM dict.
				writer.Write(count);
				if (0 < count)
				{
					foreach (KeyValuePair<uint, DateTime> kvp in dictionarySDBM)
					{
						// SDBM keys take 4 bytes.
						writer.Write(kvp.Key);
						BinaryFileUtility.WriteDateTime(writer, kvp.Value);
					}
				}

				/// Write sessions and other other attributes.
				if (3 < currentVersion)
				{
					lock (_lockSessions)
					{
						// Versions 4 to 8 store sessions keyed by each entry's KeyString; version
						// 9 stores the tuple-keyed dictionary as is. An empty dictionary always
						// takes the tuple branch.
						if (currentVersion < 9 && _dictionarySessionData?.Count > 0)
						{
							Dictionary<string, GlimpseSessionCountData> d = _dictionarySessionData.ToDictionary(v => v.Value.KeyString, v => v.Value);
							BinaryFileUtility.WriteDictionary4(writer, d);
						}
						else
						{
							BinaryFileUtility.WriteDictionary4(writer, _dictionarySessionData);
						}
					}
					if (5 < currentVersion)
					{
						BinaryFileUtility.WriteNullable(writer, _maxPageViewsPerSession);
						if (6 < currentVersion)
						{
							writer.Write(IsSonar);
							if (7 < currentVersion)
							{
								BinaryFileUtility.WriteObject(writer, Package);
							}
						}
					}
				}
			}

			// Matched by ReadEndOfRecord at the end of Read.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// Read/Save/Serialize.
		public override void Read(BinaryReader reader)
		{
			// Restores Version, which decides every optional block read below.
			base.Read(reader);
			byte currentVersion = Version;

			// Reset first, so records older than versions 7 and 8 do not keep values from an
			// earlier load.
			IsSonar = false;
			Package = null;
			_siteId = reader.ReadInt32();

			/// Read page views second.
			_pageViewsCounter.Read(reader);
			// No waterfall counter before version 3, always one for versions 3 and 4, and a
			// leading flag decides from version 5.
			bool hasWaterfall = (2 < currentVersion) && ((4 < currentVersion) ? reader.ReadBoolean() : true);
			if (hasWaterfall)
			{
				if (_waterfallsCounter == null)
					_waterfallsCounter = new PeriodicResetCounter(WaterfallResetSeconds);
				_waterfallsCounter.Read(reader);
			}
			else
			{
				_waterfallsCounter = null;
			}
			// The MD5 count is present in every version.
			int count = reader.ReadInt32();
			int i;
			DateTime dateTime = DateTime.MinValue;
			Dictionary<string, DateTime> dictionaryMD5 = null;
			Dictionary<ulong, DateTime> dictionaryDJB2 = null;
			Dictionary<uint, DateTime> dictionarySDBM = null;
			if (0 < count)
			{
				dictionaryMD5 = new Dictionary<string, DateTime>(1 + 2 * count);

				string key = null;
				for (i = 0; i < count; i++)
				{
					BinaryFileUtility.ReadVarString1(reader, ref key);
					BinaryFileUtility.ReadDateTime(reader, ref dateTime);
					// Indexer assignment, so a repeated key keeps the last time read rather than
					// throwing.
					dictionaryMD5[key] = dateTime;
				}
			}
			// Built outside the lock and swapped in under it; an empty block leaves a fresh empty
			// dictionary, so after Read none of the hash dictionaries is null.
			lock (_lockHashDJB2)
			{
				if (dictionaryMD5 != null)
					_dictionaryBase64HashMD5 = dictionaryMD5;
				else
					_dictionaryBase64HashMD5 = new Dictionary<string, DateTime>(DefaultDictionarySize);
			}

			// Version 1 records carry no DJB2 or SDBM data, and both dictionaries end up empty.
			if (1 < currentVersion)
			{
				count = reader.ReadInt32();
				if (0 < count)
				{
					dictionaryDJB2 = new Dictionary<ulong, DateTime>(1 + 2 * count);

					ulong uintKey;
					for (i = 0; i < count; i++)
					{
						uintKey = reader.ReadUInt64();
						BinaryFileUtility.ReadDateTime(reader, ref dateTime);
						dictionaryDJB2[uintKey] = dateTime;
					}
				}

				count = reader.ReadInt32();
				if (0 < count)
				{
					dictionarySDBM = new Dictionary<uint, DateTime>(1 + 2 * count);

					uint uintKey;
					for (i = 0; i < count; i++)
					{
						uintKey = reader.ReadUInt32();
						BinaryFileUtility.ReadDateTime(reader, ref dateTime);
						dictionarySDBM[uintKey] = dateTime;
					}
				}
			}

			lock (_lockHashDJB2)
			{
				if (dictionaryDJB2 != null)
					_dictionaryHashDJB2 = dictionaryDJB2;
				else
					_dictionaryHashDJB2 = new Dictionary<ulong, DateTime>(DefaultDictionarySize);
			}

			lock (_lockHashSDBM)
			{
				if (dictionarySDBM != null)
					_dictionaryHashSDBM = dictionarySDBM;
				else
					_dictionaryHashSDBM = new Dictionary<uint, DateTime>(DefaultDictionarySize);
			}

			if (3 < currentVersion)
			{
				// Versions 4 to 8 hold string-keyed sessions; they are rekeyed by each entry's
				// KeyTuple, and a later entry with the same tuple overwrites an earlier one.
				if (currentVersion < 9)
				{
					Dictionary<string, GlimpseSessionCountData> d = new Dictionary<string, GlimpseSessionCountData>();
					BinaryFileUtility.ReadDictionary4(reader, d);
					lock (_lockSessions)
					{
						_dictionarySessionData = new Dictionary<ValueTuple<long, int, AvailableMonitorType>, GlimpseSessionCountData>(d.Count);
						foreach (GlimpseSessionCountData v in d.Values)
							_dictionarySessionData[v.KeyTuple] = v;
					}
				}
				else
				{
					lock (_lockSessions)
					{
						// Version 9 reads straight into the existing tuple-keyed dictionary
						// instance.
						BinaryFileUtility.ReadDictionary4(reader, _dictionarySessionData);
					}
				}
				if (5 < currentVersion)
				{
					// For versions below 6 this field is not touched and keeps its prior value,
					// unlike IsSonar and Package.
					BinaryFileUtility.ReadNullable(reader, out _maxPageViewsPerSession);
					if (6 < currentVersion)
					{
						IsSonar = reader.ReadBoolean();
						if (7 < currentVersion)
						{
							FeederGlimpseSitePackage package = null;
							BinaryFileUtility.ReadObject(reader, ref package, false);
							Package = package;
						}
					}
				}
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}
		#endregion

		#region IMonitorString

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Builds key/value table rows for the monitor view.
			HtmlWriter htmlWriter = new HtmlWriter();
			htmlWriter.TableKeyValueRecord("Site-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance, _siteId, null));
			htmlWriter.TableKeyValueRecord("Is-Sonar?", IsSonar);
			// When no per-session limit is set the row shows 25.
			htmlWriter.TableKeyValueRecord("Max-Page-Views-Per-Session", _maxPageViewsPerSession ?? (short) 25);

			/// Dictionaries.
			if (0 < CountHashDJB2)
				htmlWriter.TableKeyValueRecord("Count-Hash-DJB2 (Urls, ScreenNames)", CountHashDJB2);
			if (0 < CountHashMD5)
				htmlWriter.TableKeyValueRecord("Count-Hash-MD5 (Urls)", CountHashMD5);
			htmlWriter.TableKeyValueRecord("Count-Hash-SDBM (User-Agents)", CountHashSDBM);

			htmlWriter.Append(_pageViewsCounter.GetMonitorContent(format, "Page-Views", "Hour"));

			if (_waterfallsCounter != null)
				htmlWriter.Append(_waterfallsCounter.GetMonitorContent(format, "Waterfalls", "Minute"));

			if (Package != null)
				htmlWriter.TableKeyValueRecord("Package", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, Package));

			// The count and the session table are produced under one lock so they agree.
			lock (_lockSessions)
			{
				int counter = CountSessions;
				htmlWriter.TableKeyValueRecord("Count-Sessions", counter);
				if (0 < counter)
				{
					htmlWriter.TableKeyValueRecord("Sessions", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionarySessionData));
				}
			}

			return htmlWriter.ToString();
		}

		#endregion

		#region IEquatable

		public bool Equals(GlimpseSiteMatchDictionaryData other)
		{
			// Counts are captured first, each under its own lock.
			int countHashDJB2 = CountHashDJB2;
			int countHashMD5 = CountHashMD5;
			int countHashSDBM = CountHashSDBM;
			int countSessions = CountSessions;
			// Compares scalar settings, dictionary sizes, package and counters; the per-entry
			// checks below run only when all of these match.
			bool result = base.Equals(other)
				&& _siteId.Equals(other._siteId)
				&& IsSonar.Equals(other.IsSonar)
				&& countHashDJB2.Equals(other.CountHashDJB2)
				&& countHashMD5.Equals(other.CountHashMD5)
				&& countHashSDBM.Equals(other.CountHashSDBM)
				&& countSessions.Equals(other.CountSessions)
				&& ObjectUtility.Equals(Package, other.Package)
				&& ObjectUtility.Equals(_pageViewsCounter, other._pageViewsCounter)
				&& ObjectUtility.Equals(_waterfallsCounter, other._waterfallsCounter)
				&& ObjectUtility.Equals(_maxPageViewsPerSession, other._maxPageViewsPerSession)
				;
			//_maxWaterfallPageViewsPerSession can not be compared because we are not saving the value in binary file.
			if (result && 0 < countHashMD5)
			{
				lock (_lockHashDJB2)
				{
					foreach (KeyValuePair<string, DateTime> kvp in _dictionaryBase64HashMD5)
					{
						result = other._dictionaryBase64HashMD5.TryGetValue(kvp.Key, out DateTime time) && time.Equals(kvp.Value);
						if (!result)
							break;
					}
				}
			}
			if (result && 0 < countHashDJB2)
			{
				lock (_lockHashDJB2)
				{
					foreach (KeyValuePair<ulong, DateTime> kvp in _dictionaryHashDJB2)
					{
						result = other._dictionaryHashDJB2.TryGetValue(kvp.Key, out DateTime time) && time.Equals(kvp.Value);
						if (!result)
							break;
					}
				}
			}
			if (result && 0 < countHashSDBM)
			{
				lock (_lockHashSDBM)
				{
					foreach (KeyValuePair<uint, DateTime> kvp in _dictionaryHashSDBM)
					{
						result = other._dictionaryHashSDBM.TryGetValue(kvp.Key, out DateTime time) && time.Equals(kvp.Value);
						if (!result)
							break;
					}
				}
			}
			if (result && 0 < countSessions)
			{
				lock (_lockSessions)
				{
					foreach (KeyValuePair<ValueTuple<long, int, AvailableMonitorType>, GlimpseSessionCountData> kvp in _dictionarySessionData)
					{
						result = other._dictionarySessionData.TryGetValue(kvp.Key, out GlimpseSessionCountData data) && data.Equals(kvp.Value);
						if (!result)
							break;
					}
				}
			}
			return result;
		}

		#endregion

		#region IRandomize

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The version is drawn first, because it decides which parts are filled below.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			byte currentVersion = Version;
			_siteId = RandomizeUtility.RandomByte(parameters, RandomizeSiteId);
			byte[] buffer;
			int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			int i;
			string url, userAgent;
			Dictionary<string, DateTime> dateTimesMD5 = null;
			Dictionary<ulong, DateTime> dateTimesDJB2 = null;
			Dictionary<uint, DateTime> dateTimesSBDM = null;

			// Optional parts are cleared first, so a lower version leaves them at the values its
			// layout implies.
			_pageViewsCounter.Randomize(parameters);
			_waterfallsCounter = null;
			_maxPageViewsPerSession = null;
			IsSonar = false;
			Package = null;
			// Versions 2 and up fill DJB2 and SDBM dictionaries, version 1 only the MD5 one; the
			// dictionaries not filled stay null, which the Count properties report as 0.
			if (1 < currentVersion)
			{
				/// Dictionary<([hash of siteId] + [hash of Url]), DateTime>
				dateTimesDJB2 = new Dictionary<ulong, DateTime>(1 + 2 * count);
				for (i = 0; i < count; i++)
				{
					url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
					// Keys come from GlimpseMatchDataFlyweight; two URLs hashing alike share one
					// entry, so the dictionary can end smaller than count.
					GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(url, out ulong keyDJB2);
					dateTimesDJB2[keyDJB2] = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
				}

				/// Dictionary<uint, DateTime>
				count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
				dateTimesSBDM = new Dictionary<uint, DateTime>(1 + 2 * count);
				for (i = 0; i < count; i++)
				{
					userAgent = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);
					userAgent = GlimpseMatchDataFlyweight.PrepareUserAgentForHashSDBM(userAgent, out uint keySBDM);
					dateTimesSBDM[keySBDM] = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
				}
				if (2 < currentVersion)
				{
					// Versions 3 and 4 always have a waterfall counter, matching Write and Read.
					bool hasWaterfall = (currentVersion <= 4) || RandomizeUtility.RandomBoolean(parameters, RandomizeHasWaterfallCounter);
					if (hasWaterfall)
					{
						_waterfallsCounter = new PeriodicResetCounter(WaterfallResetSeconds);
						_waterfallsCounter.Randomize(parameters);
					}
					if (5 < currentVersion)
					{
						if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMaxPageViewsPerSession))
							_maxPageViewsPerSession = RandomizeUtility.RandomShort(parameters, RandomizeMaxPageViewsPerSession);
						if (6 < currentVersion)
						{
							IsSonar = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSonar);
							if (7 < currentVersion)
							{
								if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPackage))
									Package = RandomizeUtility.RandomizeObject<FeederGlimpseSitePackage>(parameters);
							}
						}
					}
				}
			}
			else
			{
				/// Dictionary<[hash of siteId + Url], DateTime>
				dateTimesMD5 = new Dictionary<string, DateTime>(1 + 2 * count);
				for (i = 0; i < count; i++)
				{
					url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
					// The MD5 buffer is turned into the string key by UTF-8 decoding; a null
					// buffer adds no entry.
					GlimpseMatchDataFlyweight.PrepareUrlForHashMD5(url, out buffer);
					if (buffer != null)
					{
						dateTimesMD5[Encoding.UTF8.GetString(buffer)] = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
					}
				}
			}
			// The new dictionaries are installed under the same locks the other members use.
			lock (_lockHashDJB2)
			{
				_dictionaryBase64HashMD5 = dateTimesMD5;
				_dictionaryHashDJB2 = dateTimesDJB2;
			}
			lock (_lockHashSDBM)
			{
				_dictionaryHashSDBM = dateTimesSBDM;
			}
			lock (_lockSessions)
			{
				RandomizeUtility.RandomizeDictionary(_dictionarySessionData, RandomizeSessionsCount);
			}
		}

		/// <summary>
		/// Parameter definitions used when the caller supplies no value for a key; each pairs a key
		/// with its bounds or default.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 10, 99);
		private static readonly RandomizeParameter RandomizeHasPackage = new BooleanRandomizeParameter(RandomizeHasPackageKey);
		private static readonly RandomizeParameter RandomizeHasWaterfallCounter = new BooleanRandomizeParameter(RandomizeHasWaterfallCounterKey);
		private static readonly RandomizeParameter RandomizeIsSonar = new BooleanRandomizeParameter(RandomizeIsSonarKey, 25);
		private static readonly RandomizeParameter RandomizeSessionsCount = new RandomizeParameter(RandomizeSessionsCountKey, 1, 100);
		private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey, 100, 999);
		private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 0, 100);
		private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, 16, 32);
		private static readonly RandomizeParameter RandomizeUserAgent = new EnglishStringRandomizeParameter(RandomizeUserAgentKey, 32, 64);
		private static readonly RandomizeParameter RandomizeHasMaxPageViewsPerSession = new BooleanRandomizeParameter(RandomizeHasMaxPageViewsPerSessionKey);
		private static readonly RandomizeParameter RandomizeMaxPageViewsPerSession = new RandomizeParameter(RandomizeMaxPageViewsPerSessionKey, FeederGlimpseSite.ParameterMaxPageViewsPerSessionLimits.MinInt, FeederGlimpseSite.ParameterMaxPageViewsPerSessionLimits.MaxInt);

		#endregion

		#region Update/Increment

		/// <summary>
		/// Adds key stamped with utcNow if it is new and the dictionary is below maxCount,
		/// returning true; an existing key returns false and keeps its old time. A null dictionary
		/// is created through ref with key as its first entry, so that path always succeeds. For
		/// example with maxCount 100000 and 100000 entries, any new key is refused.
		/// </summary>
		private bool TryCreateHashDict<TKey>(int maxCount, object locker, ref Dictionary<TKey, DateTime> dict, DateTime utcNow, TKey key)
		{
			bool result = false;
			lock (locker)
			{
				if (dict != null)
				{
					if (!dict.ContainsKey(key) && dict.Count < maxCount)
					{
						result = true;
						dict.Add(key, utcNow);
					}
				}
				else
				{
					result = true;
					dict = new Dictionary<TKey, DateTime>(DefaultDictionarySize);
					dict.Add(key, utcNow);
				}
			}
			return result;
		}

		/// Creates a new DJB2 hash for a url.  This hash will be associated with a site id.
		/// In the event a match on a particular incoming measurement is not found, we try to create a new entry up to certain limits.
		/// Returns true if the add operation was successful and false if not.
		public bool TryCreateHashDJB2(ulong hashDJB2, DateTime utcNow)
		{
			// Uses the DJB2 lock and the DJB2 cap of 100000 entries.
			return TryCreateHashDict(MaxHashDJB2Count, _lockHashDJB2, ref _dictionaryHashDJB2, utcNow, hashDJB2);
		}

		/// Returns the key of the first user session recorded for addr. If not found null will be returned.
		public ValueTuple<long, int, AvailableMonitorType>? FindIpAddress(IPAddress addr)
		{
			// Linear scan over all sessions; the first match in dictionary enumeration order wins.
			ValueTuple<long, int, AvailableMonitorType>? key = null;
			GlimpseSessionCountData data;
			lock (_lockSessions)
			{
				foreach (KeyValuePair<ValueTuple<long, int, AvailableMonitorType>, GlimpseSessionCountData> kvp in _dictionarySessionData)
				{
					data = kvp.Value;
					if (data.UserIpAddress?.Equals(addr) == true)
					{
						key = kvp.Key;
						break;
					}
				}
			}
			return key;
		}

		/// Check if a session was recorded.
		public bool ContainsSession(ValueTuple<long, int, AvailableMonitorType> key)
		{
			lock (_lockSessions)
			{
				return _dictionarySessionData.ContainsKey(key);
			}
		}

		/// Try to get session counter data for key.
		public bool TryGetSession(ValueTuple<long, int, AvailableMonitorType> key, out GlimpseSessionCountData sessionCountData)
		{
			lock (_lockSessions)
			{
				return _dictionarySessionData.TryGetValue(key, out sessionCountData);
			}
		}

		/// Increment page views.
		public bool IncrementCurrentPageViews()
		{
			return _pageViewsCounter.Increment();
		}

		public bool IncrementCurrentPageViewsFlex(GlimpseFlexRecord record, DateTime utcNow)
		{
			// The site's hourly counter is checked first; only when it passes on a sonar site is a
			// per-user session also counted.
			bool result = _pageViewsCounter.Increment(record);
			if (result && IsSonar)
			{
				DateTime time = record.TimestampOverrideUtc ?? utcNow;
				// All flex records of one user share a single session entry, since session id and
				// monitor type are fixed at 0 and the default.
				ValueTuple<long, int, AvailableMonitorType> key = new ValueTuple<long, int, AvailableMonitorType>(record.UserId, 0, default(AvailableMonitorType));
				GlimpseSessionCountData data;
				lock (_lockSessions)
				{
					if (!_dictionarySessionData.TryGetValue(key, out data))
					{
						data = new GlimpseSessionCountData(record, utcNow);
						_dictionarySessionData[key] = data;
					}
				}
				// Runs outside the lock on the session object; the interval comes from the
				// package, or the static default when there is none. Counting uses the record's
				// override time when present, though a new session is created with utcNow.
				result = data.IncrementPageViewsByFrequency(time, false, Package?.FreqSecDiagnostics ?? GlimpseSonarConfigurationData.FreqSecDiagnosticsStatic);
			}
			return result;
		}

		/// Increment waterfalls.
		public bool IncrementCurrentWaterfalls()
		{
			// False when the site has no waterfall counter.
			return _waterfallsCounter?.Increment() ?? false;
		}

		/// Increment page views for session.
		/// Return true if increment has room.  Non-transaction data is only counted for sonar sites.
		public bool IncrementSessionPageViews(GlimpseDetailsRecord detailsRecord, DateTime utcNow, IPAddress userIpAddress, bool isInstantaneousTest = false)
		{
			AvailableMonitorType mt = detailsRecord.MonitorType;
			// Only UserSession records count as transactions.
			bool isTransaction = (AvailableMonitorType.UserSession == mt);

			/// Bypass sonar evaluation for non-synthetic, non-transaction data.
			if (!isTransaction)
			{
				// Non-transaction data counts only on sonar sites: an instantaneous test needs a
				// real-user endpoint monitor type, anything else a synthetic trace-route type;
				// otherwise false is returned and nothing is recorded.
				if (!IsSonar || (isInstantaneousTest ? !SyntheticUtility.IsRealUserEndpointMonitorType(mt) : !SyntheticUtility.IsSyntheticTraceRouteMonitorType(mt)))
					return false;
			}

			bool hasRoom = true;
			ValueTuple<long, int, AvailableMonitorType> key = detailsRecord.KeyUserSessionMonitorTuple;
			GlimpseSessionCountData data;
			lock (_lockSessions)
			{
				if (!_dictionarySessionData.TryGetValue(key, out data))
				{
					// A new session takes the site's current per-session limits and the user
					// address; no room check runs for it, so hasRoom stays true.
					data = new GlimpseSessionCountData(detailsRecord, utcNow, _maxPageViewsPerSession, _maxWaterfallPageViewsPerSession, userIpAddress, 10000);
					_dictionarySessionData[key] = data;
				}
				else
				{
					if (isTransaction)
						hasRoom = data.HasPageViewsRoom(detailsRecord);
				}
			}

			if (hasRoom)
			{
				/// Do data scope checking.
				if (isTransaction)
					hasRoom = data.IncrementPageViews(utcNow, detailsRecord);
				else
					hasRoom = data.IncrementPageViewsByFrequency(utcNow, isInstantaneousTest);
			}

			return hasRoom;
		}

		public bool IncrementSessionWaterfalls(GlimpseDetailsRecord detailsRecord, DateTime utcNow, IPAddress userIpAddress)
		{
			bool hasRoom = true;
			GlimpseSessionCountData data;
			ValueTuple<long, int, AvailableMonitorType> key = detailsRecord.KeyUserSessionMonitorTuple;
			lock (_lockSessions)
			{
				if (!_dictionarySessionData.TryGetValue(key, out data))
				{
					// A new session is created as in IncrementSessionPageViews and skips the room
					// check.
					data = new GlimpseSessionCountData(detailsRecord, utcNow, _maxPageViewsPerSession, _maxWaterfallPageViewsPerSession, userIpAddress, 10000);
					_dictionarySessionData[key] = data;
				}
				else
				{
					hasRoom = data.HasWaterfallsRoom;
				}
			}
			if (hasRoom)
				hasRoom = data.IncrementWaterfalls(utcNow);
			return hasRoom;
		}

		/// Decrement page views.
		public void DecrementCurrentPageViews()
		{
			// Undoes one IncrementCurrentPageViews.
			_pageViewsCounter.Decrement();
		}

		/// Decrement waterfalls.
		public void DecrementCurrentWaterfalls()
		{
			_waterfallsCounter?.Decrement();
		}

		/// Resets the page view and waterfall counters when due, purges the session dictionary and,
		/// if doFullCleanup is true, removes hash dictionary entries older than minAgeToKeep.
		/// Counts of resets and counts of removed sessions are added to the ref parameters.
		/// Returns the number of removed hash entries.
		public int CleanOldData(
			DateTime utcNow,
			bool doFullCleanup,							/// Wanna cleanup/trim the dictionaries?
			DateTime minAgeToKeep,						/// Minimum age to keep hash dictionary elements (if doFullCleanup is true).
			DateTime minAgeToResetCurrentPageViews, ref int countPageViewResets,
			DateTime minAgeToResetCurrentWaterfalls, ref int countWaterfallResets,
			ref int countSessionDataRemovals)
		{
			// Each counter resets only when its last reset is older than its given limit; each
			// reset adds one to the caller's tally.
			if (_pageViewsCounter.Reset(minAgeToResetCurrentPageViews))
				countPageViewResets += 1;
			if (_waterfallsCounter?.Reset(minAgeToResetCurrentWaterfalls) == true)
				countWaterfallResets += 1;
			lock (_lockSessions)
			{
				// Sessions are purged on every call, sonar sites passing their flag to the purge
				// rule.
				countSessionDataRemovals += GlimpseSessionCountData.PurgeDictionary(_dictionarySessionData, utcNow, IsSonar);
			}

			// Hash entries are trimmed only on a full cleanup; otherwise nothing is removed and 0
			// is returned.
			return doFullCleanup ? CleanHashDicts(minAgeToKeep) : 0;
		}

		private int CleanHashDicts(DateTime minAgeToKeep)
		{
			int result = 0;
			// The MD5 and DJB2 dictionaries share this lock, so both are trimmed inside one hold
			// of it.
			lock (_lockHashDJB2)
			{
				int count = CountHashMD5;
				if (0 < count)
				{
					result += CleanHashDict(_dictionaryBase64HashMD5, minAgeToKeep, count);
				}
				count = CountHashDJB2;
				if (0 < count)
				{
					result += CleanHashDict(_dictionaryHashDJB2, minAgeToKeep, count);
				}
			}
			lock (_lockHashSDBM)
			{
				int count = CountHashSDBM;
				if (0 < count)
				{
					result += CleanHashDict(_dictionaryHashSDBM, minAgeToKeep, count);
				}
			}

			return result;
		}
		private int CleanHashDict<TKey>(IDictionary<TKey, DateTime> dict, DateTime minAgeToKeep, int count)
		{
			// Keys are collected into a list before removal, since changing a Dictionary while
			// enumerating it throws. An entry stamped exactly at minAgeToKeep is kept.
			List<TKey> remove = (from x in dict where x.Value < minAgeToKeep select x.Key).ToList();
			foreach (TKey v in remove)
				dict.Remove(v);
			int result = remove.Count;
			return result;
		}

		/// Update all the Max-Page-Views-Per-Session from the feeder received.
		internal void UpdateAllMaxPageViewsPerSession(GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig sitePageViewsConfig)
		{
			// The site settings are replaced first, and the new per-session limits are then pushed
			// into every existing session under the sessions lock.
			IsSonar = sitePageViewsConfig.IsSonar;
			_maxPageViewsPerSession = sitePageViewsConfig.MaxPageViewsPerSession;
			_maxWaterfallPageViewsPerSession = sitePageViewsConfig.MaxWaterfallPageViewsPerSession;
			Package = sitePageViewsConfig.Package;
			lock (_lockSessions)
			{
				foreach (GlimpseSessionCountData glimpseSessionCountData in _dictionarySessionData.Values)
				{
					glimpseSessionCountData.SetMaxPageViews(_maxPageViewsPerSession);
					glimpseSessionCountData.SetMaxWaterfallPageViews(_maxWaterfallPageViewsPerSession);
				}
			}
		}

		#endregion
	}
}
