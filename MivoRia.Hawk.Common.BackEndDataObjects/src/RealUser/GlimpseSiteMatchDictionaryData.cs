/*
 * Keeps one record per site id. It holds hashed URL and user-agent values mapped to when each was
 * first seen, an hourly page-view counter, an optional per-minute waterfall counter, and
 * per-session counts. Write and Read use a versioned binary layout in which each later section is
 * present only above a given version number, so the two methods must stay mirror images of each
 * other. Three locks guard the dictionaries: one for the MD5 and DJB2 maps, one for SDBM, one for
 * sessions. The increment methods create sessions on demand, while CleanOldData resets counters,
 * purges sessions and, on a full pass, drops old hash entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using JetBrains.Annotations;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public class GlimpseSiteMatchDictionaryData : BaseVersionedData, IEquatable<GlimpseSiteMatchDictionaryData>, IKey, IRandomize
	{
		/// <summary>
		/// Raising this value means adding a new version branch to Write, Read and Randomize, since
		/// every section is gated by comparing the record's Version against fixed numbers.
		/// </summary>
		public const byte CurrentVersionValue = 9;

		public const int SecondsPerMinute = 60;
		public const int PageviewsResetSeconds = 1 * 3600;
		public const int WaterfallResetSeconds = 1 * 60;
		public const string ClassName = "GlimpseSiteMatchDictionaryData";

		/// <summary>
		/// Initial capacity used when a hash map or the session map is created empty.
		/// </summary>
		private const int DefaultDictionarySize = 1001;
		/// <summary>
		/// Caps the DJB2 map: once it holds this many keys, TryCreateHashDJB2 refuses new ones and
		/// returns false.
		/// </summary>
		internal const int MaxHashDJB2Count = 100000;
		private const int MaxHashSDMBCount = 100000;

		/// <summary>
		/// These keys name the randomize parameters below, so a caller's parameter dictionary can
		/// override a range or probability by key.
		/// </summary>
		public const string RandomizeVersionKey = "GlimpseSiteMatchDictionaryData.Version";
		public const string RandomizeCountKey = "GlimpseSiteMatchDictionaryData.Count";
		public const string RandomizeCurrentHourPageViewsKey = "GlimpseSiteMatchDictionaryData.CurrentHourPageViews";
		public const string RandomizeHasPackageKey = "GlimpseSiteMatchDictionaryData.HasPackage";
		public const string RandomizeHasMaxPageViewsPerSessionKey = "GlimpseSiteMatchDictionaryData.HasMaxPageViewsPerSession";
		public const string RandomizeHasWaterfallCounterKey = "GlimpseSiteMatchDictionaryData.HasWaterfallCounter";
		public const string RandomizeIsSonarKey = "GlimpseSiteMatchDictionaryData.IsSonar";
		public const string RandomizeMaxPageViewsPerSessionKey = "GlimpseSiteMatchDictionaryData.MaxPageViewsPerSession";
		public const string RandomizeSessionsCountKey = "GlimpseSiteMatchDictionaryData.SessionsCount";
		public const string RandomizeSiteIdKey = "GlimpseSiteMatchDictionaryData.SiteId";
		public const string RandomizeTimestampKey = "GlimpseSiteMatchDictionaryData.Timestamp";
		public const string RandomizeUrlKey = "GlimpseSiteMatchDictionaryData.Url";
		public const string RandomizeUserAgentKey = "GlimpseSiteMatchDictionaryData.UserAgent";

		static private readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		static private readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 10,99);
		static private readonly RandomizeParameter RandomizeHasPackage = new BooleanRandomizeParameter(RandomizeHasPackageKey);
		static private readonly RandomizeParameter RandomizeHasWaterfallCounter = new BooleanRandomizeParameter(RandomizeHasWaterfallCounterKey);
		static private readonly RandomizeParameter RandomizeIsSonar = new BooleanRandomizeParameter(RandomizeIsSonarKey,25);
		static private readonly RandomizeParameter RandomizeSessionsCount = new RandomizeParameter(RandomizeSessionsCountKey, 1,100);
		static private readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey, 100,999);
		static private readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 0,100);
		static private readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, 16, 32);
		static private readonly RandomizeParameter RandomizeUserAgent = new EnglishStringRandomizeParameter(RandomizeUserAgentKey, 32, 64);
		static private readonly RandomizeParameter RandomizeHasMaxPageViewsPerSession = new BooleanRandomizeParameter(RandomizeHasMaxPageViewsPerSessionKey);
		static private readonly RandomizeParameter RandomizeMaxPageViewsPerSession = new RandomizeParameter(RandomizeMaxPageViewsPerSessionKey, FeederGlimpseSite.ParameterMaxPageViewsPerSessionLimits.MinInt, FeederGlimpseSite.ParameterMaxPageViewsPerSessionLimits.MaxInt);

		/// <summary>
		/// The parameterized constructor replaces this default with one that also carries a
		/// per-period limit; the parameterless path keeps this one, and Read then fills it.
		/// </summary>
		private readonly PeriodicResetCounter _pageViewsCounter = new PeriodicResetCounter(PageviewsResetSeconds);

		/// <summary>
		/// Null when the site has no waterfall limit; every use goes through a null check or a
		/// null-conditional call.
		/// </summary>
		private PeriodicResetCounter _waterfallsCounter;

		/// <summary>
		///   The sole key for this record type.
		/// </summary>
		private int _siteId;

		/// <summary>
		///   Only used as of Version 0, 1.
		/// </summary>
		private Dictionary<string, DateTime> _dictionaryBase64HashMD5;

		/// <summary>
		///   Only used as of Version 1+, hashDJB2 parameter contained urlDecoded + toLower. A hashDJB2 value stored is mapped perpetually to the datetime of the *FIRST* time the value was seen.
		///   This could also (and may one day) reference urlTitle from real user info sent from the browser (which is clearly in the case of the url, not decoded - or ScreenDecoded in the case of ScreenName).
		/// </summary>
		private Dictionary<ulong, DateTime> _dictionaryHashDJB2;

		/// <summary>
		/// The key is a (long, int, AvailableMonitorType) tuple; the flex path fills it as (UserId,
		/// 0, default) and the details path uses the record's KeyUserSessionMonitorTuple.
		/// </summary>
		private Dictionary<(long, int, AvailableMonitorType), GlimpseSessionCountData> _dictionarySessionData =
			new Dictionary<(long, int, AvailableMonitorType), GlimpseSessionCountData>(DefaultDictionarySize);

		/// <summary>
		///   hashDJB2 parameter contained userAgent.
		/// </summary>
		private Dictionary<uint, DateTime> _dictionaryHashSDBM;

		/// <summary>
		/// Handed to each new session and pushed to existing ones by
		/// UpdateAllMaxPageViewsPerSession; it is serialized only from version 6 on.
		/// </summary>
		private short? _maxPageViewsPerSession;
		/// <summary>
		/// Handed to sessions like the page-view limit, but Write and Read leave it out of the
		/// binary record, so it comes only from the constructor or UpdateAllMaxPageViewsPerSession.
		/// </summary>
		private short? _maxWaterfallPageViewsPerSession;

		/// <summary>
		/// Set only by the parameterized constructor and cleared by the first Write.
		/// </summary>
		private bool _isNew;

		/// <summary>
		/// Guards both the MD5 map and the DJB2 map, so code touching either one takes this lock.
		/// </summary>
		private readonly object _lockHashDJB2 = new object();
		private readonly object _lockHashSDBM = new object();
		private readonly object _lockSessions = new object();

		public int CountHashMD5
		{
			get
			{
				// Monitor locks are reentrant, so methods already holding this lock can read this
				// property without deadlocking.
				lock (_lockHashDJB2)
					return _dictionaryBase64HashMD5?.Count ?? 0;
			}
		}

		public int CountHashDJB2
		{
			get
			{
				lock (_lockHashDJB2)
					return _dictionaryHashDJB2?.Count ?? 0;
			}
		}

		public int CountHashSDBM
		{
			get
			{
				lock (_lockHashSDBM)
					return _dictionaryHashSDBM?.Count ?? 0;
			}
		}

		public int CountSessions
		{
			get
			{
				lock (_lockSessions)
					return _dictionarySessionData?.Count ?? 0;
			}
		}

		public bool HasAnyHashData
		{
			get
			{
				// Presumably, I should only have to check dictionaryHashDJB2, but against unforseen bugs, I will check them all...
				return ((0 < CountHashDJB2) || (0 < CountHashMD5) || (0 < CountHashSDBM));
			}
		}

		/// <summary>
		/// Reads the counter's current period only, so it turns false again after CleanOldData
		/// resets the counter.
		/// </summary>
		public bool HasPageViewsCount => 0 < _pageViewsCounter.CurrentPeriodCount;

		public bool HasSessionCount => 0 < CountSessions;

		public bool HasWaterfallCount => 0 < (_waterfallsCounter?.CurrentPeriodCount ?? 0);

		public bool IsSonar { get; set; }

		public int MaxPageViewsPerInterval => _pageViewsCounter.PerPeriodLimit;

		/// <summary>
		/// Returns 0 when there is no waterfall counter, which matches the constructor's rule of
		/// creating one only for a positive limit.
		/// </summary>
		public int MaxWaterfallsPerMinute => _waterfallsCounter?.PerPeriodLimit ?? 0;

		/// <summary>
		/// Null unless a package was given, was found through the site, came from Read at version 8
		/// or later, or was set by Randomize or UpdateAllMaxPageViewsPerSession.
		/// </summary>
		public FeederGlimpseSitePackage? Package { get; private set; }

		public DateTime PageViewsCounterLastResetTimestampUtc
		{
			get
			{
				return _pageViewsCounter.LastResetTimestampUtc;
			}
			set
			{
				_pageViewsCounter.LastResetTimestampUtc = value;
			}
		}

		/// <inheritdoc />
		public int SiteId => _siteId;

		public DateTime? WaterfallsCounterLastResetTimestampUtc
		{
			get
			{
				return _waterfallsCounter?.LastResetTimestampUtc;
			}
			set
			{
				// The assignment is silently ignored when no waterfall counter exists or the value
				// is null.
				if ((_waterfallsCounter != null) && value.HasValue)
				{
					_waterfallsCounter.LastResetTimestampUtc = value.Value;
				}
			}
		}

		/// <inheritdoc />
		public override byte CurrentVersion => CurrentVersionValue;

		/// <inheritdoc />
		public object Key => _siteId;

		internal bool IsNew => _isNew;

		/// <summary>
		/// Leaves the site id at zero and the hash maps null; Read or Randomize fill them
		/// afterwards.
		/// </summary>
		public GlimpseSiteMatchDictionaryData()
		{
		}

		public GlimpseSiteMatchDictionaryData(int siteId, [CanBeNull] FeederGlimpseSitePackage package, [CanBeNull] FeederGlimpseSite site)
		{
			_siteId = siteId;
			_isNew = true;

			// Do a non-deep copy of the max page - we'll clean all synchronously.
			_pageViewsCounter = new PeriodicResetCounter(FeederGlimpseSitePackage.GetMaxPageViewsPerInterval(package, site),
				PageviewsResetSeconds);

			// An explicit package wins; the site's PackageToUse is only a fallback, and the
			// page-view limit above was already computed from the original arguments.
			Package = package;

			if (site != null)
			{
				IsSonar = site.IsSonar;
				_maxPageViewsPerSession = site.MaxPageViewsPerSessionIncludingSonarCheck;
				_maxWaterfallPageViewsPerSession = site.MaxWaterfallPageViewsPerSession;
				if (Package == null)
				{
					Package = site.PackageToUse;
				}
			}

			// For example, a limit of 0 leaves _waterfallsCounter null, so
			// IncrementCurrentWaterfalls then always returns false.
			int maxWaterfalls = FeederGlimpseSitePackage.GetMaxWaterfallsPerMinute(package, site);
			if (0 < maxWaterfalls)
			{
				_waterfallsCounter = new PeriodicResetCounter(maxWaterfalls, WaterfallResetSeconds);
			}
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this class's current version and version key.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <inheritdoc />
		public override void Write(BinaryWriter writer)
		{
			// Marks the record as persisted before anything is written.
			_isNew = false;

			// Writes at the record's stored Version rather than the current one, so old records
			// keep their layout unless they now hold data that layout cannot carry.
			var writeVersion = Version;

			// A version 0 or 1 layout has no DJB2 or SDBM section, so a record holding DJB2 hashes
			// is promoted to the current version so they are written at all.
			if (writeVersion < 2 && 0 < CountHashDJB2)
			{
				Version = CurrentVersionValue;
				writeVersion = Version;
			}
			// Sessions first appear at version 4, so any session data forces the same promotion.
			if (writeVersion < 4 && 0 < CountSessions)
			{
				Version = CurrentVersionValue;
				writeVersion = Version;
			}

			base.Write(writer);

			writer.Write(_siteId);
			_pageViewsCounter.Write(writer);
			// Versions 3 and 4 write the waterfall counter unconditionally with no flag; from
			// version 5 on, a boolean flag says whether it follows. Read checks the same
			// thresholds.
			if (2 < writeVersion)
			{
				// Same deal as before, next version would not be having a clean boolean.
				if (4 < writeVersion)
				{
					writer.Write(_waterfallsCounter != null);
				}
				else
				{
					// At version 3 or 4 a counter must be written, so a default one is created if
					// it is missing; trace: writeVersion 4 gives 2<4 true, 4<4 false, so this
					// branch runs.
					_waterfallsCounter ??= new PeriodicResetCounter(WaterfallResetSeconds);
				}
				_waterfallsCounter?.Write(writer);
			}

			int count;
			Dictionary<string, DateTime> dictMd5 = null;

			// The map is copied under the lock and written afterwards, so no I/O happens while
			// holding the lock and later additions cannot disturb the enumeration.
			lock (_lockHashDJB2)
			{
				count = CountHashMD5;
				if (0 < count)
				{
					// Capacity is 1 + 2×count, for example 101 for 50 entries.
					dictMd5 = new Dictionary<string, DateTime>(1 + (2 * count));

					foreach (var kvp in _dictionaryBase64HashMD5)
					{
						dictMd5.Add(kvp.Key, kvp.Value);
					}
				}
			}

			// This MD5 count is written at every version, even as 0, because Read always expects
			// it.
			writer.Write(count);
			if (0 < count)
			{
				foreach (var kvp in dictMd5)
				{
					BinaryFileUtility.WriteVarString1(writer, kvp.Key);
					BinaryFileUtility.WriteDateTime(writer, kvp.Value);
				}
			}

			// DJB2, SDBM and everything after them exist only from version 2 onwards.
			if (writeVersion > 1)
			{
				Dictionary<ulong, DateTime> dictDjb2 = null;

				lock (_lockHashDJB2)
				{
					count = CountHashDJB2;
					if (0 < count)
					{
						dictDjb2 = new Dictionary<ulong, DateTime>(1 + (2 * count));

						foreach (var kvp in _dictionaryHashDJB2)
						{
							dictDjb2.Add(kvp.Key, kvp.Value);
						}
					}
				}

				writer.Write(count);
				if (0 < count)
				{
					foreach (var kvp in dictDjb2)
					{
						writer.Write(kvp.Key);
						BinaryFileUtility.WriteDateTime(writer, kvp.Value);
					}
				}

				{
					Dictionary<uint, DateTime> dictSdbm = null;

					lock (_lockHashSDBM)
					{
						count = CountHashSDBM;
						if (0 < count)
						{
							dictSdbm = new Dictionary<uint, DateTime>(1 + (2 * count));

							foreach (var kvp in _dictionaryHashSDBM)
							{
								dictSdbm.Add(kvp.Key, kvp.Value);
							}
						}
					}

					// The SDBM count is written even when zero, keeping the layout fixed for Read.
					writer.Write(count);
					if (0 < count)
					{
						foreach (var kvp in dictSdbm)
						{
							writer.Write(kvp.Key);
							BinaryFileUtility.WriteDateTime(writer, kvp.Value);
						}
					}
				}

				// The session section and the fields after it begin at version 4.
				if (3 < writeVersion)
				{
					lock (_lockSessions)
					{
						if (writeVersion < 9 && 0 < _dictionarySessionData?.Count)
						{
							// Version 9 is switching to the tuple key - need to write in "old" format for prior versions to read that have a "key" that is a string.
							var dictSessions = _dictionarySessionData.Values.ToDictionary(v => v.KeyString, v => v);
							BinaryFileUtility.WriteDictionary4(writer, dictSessions);
						}
						else
						{
							BinaryFileUtility.WriteDictionary4(writer, _dictionarySessionData);
						}
					}

					if (5 < writeVersion)
					{
						// Each following field is nested one version deeper: page-view limit from
						// 6, IsSonar from 7, Package from 8.
						BinaryFileUtility.WriteNullable(writer, _maxPageViewsPerSession);
						if (6 < writeVersion)
						{
							writer.Write(IsSonar);
							if (7 < writeVersion)
							{
								BinaryFileUtility.WriteObject(writer, Package);
							}
						}
					}
				}
			}

			// Closes the record with an end marker, which Read checks through ReadEndOfRecord.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <inheritdoc />
		public override void Read(BinaryReader reader)
		{
			// The base read sets Version, and every later branch depends on that value.
			base.Read(reader);

			var readVersion = Version;
			// Cleared up front so that records older than the versions carrying these fields do
			// not keep values from an earlier state of this instance.
			IsSonar = false; // Added to read/write for version 7.
			Package = null;

			_siteId = reader.ReadInt32();

			_pageViewsCounter.Read(reader);
			// Mirrors Write: versions 3 and 4 always carry a counter, while version 5 and later
			// read the flag first; trace: readVersion 5 gives 2<5, then 5<=4 is false, so the
			// boolean is read.
			bool hasWaterfalls = 2 < readVersion;
			if (hasWaterfalls)
			{
				// Next version will not have this boolean.
				hasWaterfalls = readVersion <= 4 || reader.ReadBoolean();
			}

			if (hasWaterfalls)
			{
				_waterfallsCounter ??= new PeriodicResetCounter(WaterfallResetSeconds);
				_waterfallsCounter.Read(reader);
			}
			else
			{
				// A record without a counter drops any existing one, so the waterfall limit
				// becomes 0.
				_waterfallsCounter = null;
			}

			var count = reader.ReadInt32();
			int loop;
			var timestamp = DateTime.MinValue;

			Dictionary<string, DateTime> dictionaryBase64HashMD5 = null;
			
			Dictionary<ulong, DateTime> dictionaryHashDJB2 = null;
			Dictionary<uint, DateTime> dictionaryHashSDBM = null;
			ulong hashDjb2;
			uint hashSdbm;
			var base64HashMD5 = default(string);
			// Each map is built in a local and swapped in under its lock, so concurrent readers
			// never see a half-filled map; duplicate keys in the stream keep the last timestamp.
			if (0 < count)
			{
				dictionaryBase64HashMD5 = new Dictionary<string, DateTime>(1 + (2 * count));
				for (loop = 0; loop < count; loop++)
				{
					BinaryFileUtility.ReadVarString1(reader, ref base64HashMD5);
					BinaryFileUtility.ReadDateTime(reader, ref timestamp);
					dictionaryBase64HashMD5[base64HashMD5] = timestamp;
				}
			}

			lock (_lockHashDJB2)
			{
				if (dictionaryBase64HashMD5 != null)
				{
					_dictionaryBase64HashMD5 = dictionaryBase64HashMD5;
				}
				else
				{
					// A record with no MD5 entries still gets an empty map, not null.
					_dictionaryBase64HashMD5 = new Dictionary<string, DateTime>(DefaultDictionarySize);
				}
			}

			// Versions 0 and 1 stop after the MD5 section, so their DJB2 and SDBM maps end up
			// empty below.
			if (1 < readVersion)
			{

				count = reader.ReadInt32();
				if (0 < count)
				{
					dictionaryHashDJB2 = new Dictionary<ulong, DateTime>(1 + (2 * count));
					for (loop = 0; loop < count; loop++)
					{
						hashDjb2 = reader.ReadUInt64();
						BinaryFileUtility.ReadDateTime(reader, ref timestamp);
						dictionaryHashDJB2[hashDjb2] = timestamp;
					}
				}

				count = reader.ReadInt32();
				if (0 < count)
				{
					dictionaryHashSDBM = new Dictionary<uint, DateTime>(1 + (2 * count));
					for (loop = 0; loop < count; loop++)
					{
						hashSdbm = reader.ReadUInt32();
						BinaryFileUtility.ReadDateTime(reader, ref timestamp);
						dictionaryHashSDBM[hashSdbm] = timestamp;
					}
				}
			}

			lock (_lockHashDJB2)
			{
				if (dictionaryHashDJB2 != null)
				{
					_dictionaryHashDJB2 = dictionaryHashDJB2;
				}
				else
				{
					_dictionaryHashDJB2 = new Dictionary<ulong, DateTime>(DefaultDictionarySize);
				}
			}

			lock (_lockHashSDBM)
			{
				if (dictionaryHashSDBM != null)
				{
					_dictionaryHashSDBM = dictionaryHashSDBM;
				}
				else
				{
					_dictionaryHashSDBM = new Dictionary<uint, DateTime>(DefaultDictionarySize);
				}
			}

			// Sessions, then the optional fields, follow in the same nested version order that
			// Write uses.
			if (3 < readVersion)
			{
				if (readVersion < 9) 
				{
					// Version 9 is switching to the tuple key - need to read in "old" format for prior versions to read that have a "key" that is a string.
					var dicTemp = new Dictionary<string, GlimpseSessionCountData>();
					BinaryFileUtility.ReadDictionary4(reader, dicTemp);
					lock (_lockSessions)
					{
						// Old string-keyed entries are re-keyed by each value's KeyTuple; entries
						// sharing a tuple collapse to the last one read.
						_dictionarySessionData = new Dictionary<(long, int, AvailableMonitorType), GlimpseSessionCountData>(dicTemp.Count);
						foreach (var v in dicTemp.Values) _dictionarySessionData[v.KeyTuple] = v;
					}
				}
				else
				{
					lock (_lockSessions)
					{
						// Entries are read into the existing map under the lock.
						BinaryFileUtility.ReadDictionary4(reader, _dictionarySessionData);
					}
				}

				if (5 < readVersion)
				{
					BinaryFileUtility.ReadNullable(reader, out _maxPageViewsPerSession);
					if (6 < readVersion)
					{
						IsSonar = reader.ReadBoolean();
						if (7 < readVersion)
						{
							FeederGlimpseSitePackage package = null;
							BinaryFileUtility.ReadObject(reader, ref package, false);
							Package = package;
						}
					}
				}
			}
			
			if (8 == readVersion)
			{
				// The only change was a signature change.
				readVersion = CurrentVersionValue;
			}

			// Reading the end marker here requires that every version branch above consumed
			// exactly what Write produced.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <inheritdoc />
		public override string GetMonitorContent(MonitorFormat format)
		{
			var writer = new HtmlWriter();

			writer.TableKeyValueRecord("Site-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance, _siteId));
			writer.TableKeyValueRecord("Is-Sonar?", IsSonar);
			// Shows 25 when no per-session limit is set.
			writer.TableKeyValueRecord("Max-Page-Views-Per-Session", _maxPageViewsPerSession ?? 25);

			if (0 < CountHashDJB2)
			{
				writer.TableKeyValueRecord("Count-Hash-DJB2 (Urls, ScreenNames)", CountHashDJB2);
			}
			if (0 < CountHashMD5)
			{
				writer.TableKeyValueRecord("Count-Hash-MD5 (Urls)", CountHashMD5);
			}
			// The SDBM count is always shown, while the DJB2 and MD5 counts appear only when
			// non-zero.
			writer.TableKeyValueRecord("Count-Hash-SDBM (User-Agents)", CountHashSDBM);
			writer.Append(_pageViewsCounter.GetMonitorContent(format, "Page-Views", "Hour"));

			if (_waterfallsCounter != null)
			{
				writer.Append(_waterfallsCounter.GetMonitorContent(format, "Waterfalls", "Minute"));
			}

			if (Package != null)
			{
				writer.TableKeyValueRecord("Package", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, Package));
			}

			// The session count and pivoted table are produced under one lock, so they describe
			// the same snapshot.
			lock (_lockSessions)
			{
				var count = CountSessions;
				writer.TableKeyValueRecord("Count-Sessions", count);
				if (0 < count)
				{
					writer.TableKeyValueRecord("Sessions", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionarySessionData));
				}
			}

			return writer.ToString();
		}

		public bool Equals(GlimpseSiteMatchDictionaryData? other)
		{
			// Counts are compared before contents; because the counts match, finding each of this
			// record's keys in the other with an equal value proves the maps are equal.
			var result = base.Equals(other) &&
			             _siteId.Equals(other._siteId) &&
			             IsSonar.Equals(other.IsSonar) &&
			             CountHashDJB2.Equals(other.CountHashDJB2) &&
			             CountHashMD5.Equals(other.CountHashMD5) &&
			             CountHashSDBM.Equals(other.CountHashSDBM) &&
			             CountSessions.Equals(other.CountSessions) &&
			             ObjectUtility.Equals(Package, other.Package) &&
			             ObjectUtility.Equals(_pageViewsCounter, other._pageViewsCounter) &&
			             ObjectUtility.Equals(_waterfallsCounter, other._waterfallsCounter) &&
			             ObjectUtility.Equals(_maxPageViewsPerSession, other._maxPageViewsPerSession);

			DateTime timestamp;
			if (result && 0 < CountHashMD5)
			{
				// Only this instance's locks are taken, not those of the other record.
				lock (_lockHashDJB2)
				{
					foreach (var kvp in _dictionaryBase64HashMD5)
					{
						result = other._dictionaryBase64HashMD5.TryGetValue(kvp.Key, out timestamp) && timestamp.Equals(kvp.Value);
						if (result == false)
							break;
					}
				}
			}

			if (result && 0 < CountHashDJB2)
			{
				lock (_lockHashDJB2)
				{
					foreach (var kvp in _dictionaryHashDJB2)
					{
						result = other._dictionaryHashDJB2.TryGetValue(kvp.Key, out timestamp) && timestamp.Equals(kvp.Value);
						if (result == false)
							break;
					}
				}
			}

			if (result && 0 < CountHashSDBM)
			{
				lock (_lockHashSDBM)
				{
					foreach (var kvp in _dictionaryHashSDBM)
					{
						result = other._dictionaryHashSDBM.TryGetValue(kvp.Key, out timestamp) && timestamp.Equals(kvp.Value);
						if (result == false)
							break;
					}
				}
			}

			if (result && 0 < CountSessions)
			{
				lock (_lockSessions)
				{
					foreach (var kvp in _dictionarySessionData)
					{
						// Session values are compared with their own Equals after the key lookup.
						result = other._dictionarySessionData.TryGetValue(kvp.Key,
							                                out var sessionCountDataOld) &&
						                                sessionCountDataOld.Equals(kvp.Value);
						if (result == false)
							break;
					}
				}
			}

			return result;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The version is chosen first because it decides which sections get filled, mirroring
			// what Write would serialize for that version.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			var writeVersion = Version;

			_siteId = RandomizeUtility.RandomByte(parameters, RandomizeSiteId);

			var count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
			int loop;
			string value;
			byte[] bytes;
			ulong hashDjb2;
			uint hashSdbm;
			Dictionary<string, DateTime> dictionaryBase64HashMD5 = null;
			Dictionary<ulong, DateTime> dictionaryHashDJB2 = null;
			Dictionary<uint, DateTime> dictionaryHashSDBM = null;

			_pageViewsCounter.Randomize(parameters);
			// These fields are cleared so that only the version branches below can set them.
			_waterfallsCounter = null;
			(_maxPageViewsPerSession, IsSonar) = (null, false);
			Package = null;

			// Version 2 or later fills DJB2 and SDBM and leaves MD5 null; versions 0 and 1 fill
			// only MD5 and leave the other two null.
			if (writeVersion > 1)
			{
				dictionaryHashDJB2 = new Dictionary<ulong, DateTime>(1 + (2 * count));
				for (loop = 0; loop < count; loop++)
				{
					value = RandomizeUtility.RandomString(parameters, RandomizeUrl);
					// Random URLs go through the same preparation used for real URLs, so the keys
					// are genuine DJB2 hashes; colliding hashes overwrite each other.
					GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(value, out hashDjb2);
					dictionaryHashDJB2[hashDjb2] = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
				}

				count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
				dictionaryHashSDBM = new Dictionary<uint, DateTime>(1 + (2 * count));
				for (loop = 0; loop < count; loop++)
				{
					value = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);
					value = GlimpseMatchDataFlyweight.PrepareUserAgentForHashSDBM(value, out hashSdbm);
					dictionaryHashSDBM[hashSdbm] = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
				}

				// Uses the same waterfall rule as Write and Read: always at versions 3 and 4, and
				// by a random flag from 5 on.
				bool hasWaterfalls = (2 < writeVersion && (writeVersion <= 4 || RandomizeUtility.RandomBoolean(parameters, RandomizeHasWaterfallCounter)));
				if (hasWaterfalls)
				{
					_waterfallsCounter = new PeriodicResetCounter(WaterfallResetSeconds);
					_waterfallsCounter.Randomize(parameters);
				}

				if (5 < writeVersion)
				{
					if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMaxPageViewsPerSession))
					{
						_maxPageViewsPerSession = RandomizeUtility.RandomShort(parameters, RandomizeMaxPageViewsPerSession);
					}
					if (6 < writeVersion)
					{
						IsSonar = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSonar);
						if (7 < writeVersion && RandomizeUtility.RandomBoolean(parameters, RandomizeHasPackage))
						{
							Package = RandomizeUtility.RandomizeObject<FeederGlimpseSitePackage>(parameters);
						}
					}
				}
			}
			else
			{
				dictionaryBase64HashMD5 = new Dictionary<string, DateTime>(1 + (2 * count));
				for (loop = 0; loop < count; loop++)
				{
					value = RandomizeUtility.RandomString(parameters, RandomizeUrl);
					GlimpseMatchDataFlyweight.PrepareUrlForHashMD5(value, out bytes);
					if (bytes != null)
					{
						// The MD5 bytes become a string key through UTF-8 decoding; a null result
						// is skipped, so the map can end up smaller than count.
						dictionaryBase64HashMD5[Encoding.UTF8.GetString(bytes)] = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
					}
				}
			}

			// The finished maps are published under the same locks that Write and Read use.
			lock (_lockHashDJB2)
			{
				_dictionaryBase64HashMD5 = dictionaryBase64HashMD5;
				_dictionaryHashDJB2 = dictionaryHashDJB2;
			}

			lock (_lockHashSDBM)
			{
				_dictionaryHashSDBM = dictionaryHashSDBM;
			}

			lock (_lockSessions)
			{
				RandomizeUtility.RandomizeDictionary(_dictionarySessionData, RandomizeSessionsCount);
			}
		}

		/// <summary>
		/// Returns true only when the key was newly added with utcNow as its first-seen time; it
		/// returns false for a key already present or a map already at maxCount.
		/// </summary>
		private bool TryCreateHashDict<TKey>(int maxCount, object locker, ref Dictionary<TKey, DateTime> dict, DateTime utcNow, TKey key)
		{
			bool result = false;

			lock (locker)
			{
				if (dict != null)
				{
					// For example, with maxCount 100000 and 100000 entries, a new key is refused
					// and the map stays unchanged.
					if (!dict.ContainsKey(key) && (dict.Count < maxCount))
					{
						result = true;
						dict.Add(key, utcNow);
					}
				}
				else
				{
					result = true;
					// A null map is created lazily, and the ref parameter stores it back into the
					// field.
					dict = new Dictionary<TKey, DateTime>(DefaultDictionarySize);
					dict.Add(key, utcNow);
				}
			}

			return result;
		}



		/// <summary>
		/// A true result means this URL hash has never been seen for the site; a false one means it
		/// was seen before or the map is full.
		/// </summary>
		public bool TryCreateHashDJB2(ulong hashDJB2, DateTime utcNow)
		{
			return TryCreateHashDict(MaxHashDJB2Count, _lockHashDJB2, ref _dictionaryHashDJB2, utcNow, hashDJB2);
		}

		public (long, int, AvailableMonitorType)? FindIpAddress(IPAddress addr)
		{
			(long, int, AvailableMonitorType)? result = default;

			// A linear scan under the session lock that returns the first matching key in
			// enumeration order; sessions with no IP never match, and no match gives null.
			lock (_lockSessions)
			{
				foreach (var kvp in _dictionarySessionData)
				{
					if (kvp.Value.UserIpAddress?.Equals(addr) == true)
					{
						result = kvp.Key;
						break;
					}
				}
			}

			return result;
		}

		public bool ContainsSession((long, int, AvailableMonitorType) key)
		{
			lock (_lockSessions)
			{
				return _dictionarySessionData.ContainsKey(key);
			}
		}

		public bool TryGetSession((long, int, AvailableMonitorType) key, out GlimpseSessionCountData? sessionCountData)
		{
			lock (_lockSessions)
			{
				return _dictionarySessionData.TryGetValue(key, out sessionCountData);
			}
		}

		/// <summary>
		///   Increments the current counter.
		/// </summary>
		/// <returns>true on success, false on failure - a failure means the Processing Threads sucks dry their queue way too fast.</returns>
		public bool IncrementCurrentPageViews() => _pageViewsCounter.Increment();

		/// <summary>
		/// The site-wide hourly counter is always tried first; per-session counting happens only
		/// when that succeeds and the site is a sonar.
		/// </summary>
		public bool IncrementCurrentPageViewsFlex([NotNull] GlimpseFlexRecord record, DateTime utcNow)
		{
			var result = _pageViewsCounter.Increment(record);

			// Yes - if it is user agent or software, we *still* are attributing it (in whatever capacity) to a Sonar - therefore, it is NOT a "synthetic sonar" - therefore, it is "user" aka sonar, aka real user...
			if (result && IsSonar)
			{
				// The record's own timestamp, when given, drives frequency counting, while a new
				// session's creation time is still utcNow.
				var datetime = (record.TimestampOverrideUtc ?? utcNow);

				var key = (record.UserId, 0, default(AvailableMonitorType));
				GlimpseSessionCountData sessionCountData;
				lock (_lockSessions)
				{
					// The lookup or creation happens under the lock, but the increment below runs
					// after the lock is released.
					if (!_dictionarySessionData.TryGetValue(key, out sessionCountData))
					{
						sessionCountData = new GlimpseSessionCountData(record, utcNow);
						_dictionarySessionData[key] = sessionCountData;
					}
				}

				// The frequency comes from the package when present, otherwise from the static
				// default.
				result = sessionCountData.IncrementPageViewsByFrequency(datetime, false, Package?.FreqSecDiagnostics ?? GlimpseSonarConfigurationData.FreqSecDiagnosticsStatic);
			}
			
			return result;
		}

		public bool IncrementCurrentWaterfalls() => _waterfallsCounter?.Increment()  ?? false;

		public bool IncrementSessionPageViews(GlimpseDetailsRecord detailsRecord, DateTime utcNow, IPAddress userIpAddress, bool isInstantaneousTest=false)
		{
			var monitorType = detailsRecord.MonitorType;

			// Real-user records are always counted. Other monitor types count only for sonar sites
			// whose type passes the check: the endpoint check for instantaneous tests, the
			// trace-route check otherwise.
			bool isRealUserMonitorType = AvailableMonitorType.RealUser == monitorType;
			if (isRealUserMonitorType == false)
			{
				var syntheticSonarType = isInstantaneousTest
					? SyntheticUtility.IsRealUserEndpointMonitorType(monitorType)
					: SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorType);
				if (!IsSonar || syntheticSonarType == false)
				{
					// is not monitored - skip it
					return false;
				}
			}

			var result = true;
			var key = detailsRecord.KeyUserSessionMonitorTuple;
			GlimpseSessionCountData sessionCountData;
			lock (_lockSessions)
			{
				// Only real-user records check HasPageViewsRoom first; synthetic types skip it and
				// rely on frequency counting.
				if (_dictionarySessionData.TryGetValue(key, out sessionCountData))
				{
					if (isRealUserMonitorType)
					{
						result = sessionCountData.HasPageViewsRoom(detailsRecord);
					}
				}
				else
				{
					// New sessions start with the site's current per-session limits and the
					// caller's IP address.
					sessionCountData = new GlimpseSessionCountData(detailsRecord, utcNow, _maxPageViewsPerSession, _maxWaterfallPageViewsPerSession, userIpAddress, 10000);
					_dictionarySessionData[key] = sessionCountData;
				}
			}
			
			// Skipped when an existing real-user session has no room, so the result stays false
			// without any increment.
			if (result)
			{
				if (isRealUserMonitorType)
				{
					result = sessionCountData.IncrementPageViews(utcNow, detailsRecord);
				}
				else
				{
					result = sessionCountData.IncrementPageViewsByFrequency(utcNow, isInstantaneousTest);
				}
			}

			return result;
		}

		/// <summary>
		/// Same pattern as page views: it finds or creates the session under the lock, checks
		/// HasWaterfallsRoom only for an existing session, then increments outside the lock.
		/// </summary>
		public bool IncrementSessionWaterfalls(GlimpseDetailsRecord detailsRecord, DateTime utcNow, IPAddress userIpAddress)
		{
			var result = true;
			var key = detailsRecord.KeyUserSessionMonitorTuple;
			GlimpseSessionCountData sessionCountData;
			lock (_lockSessions)
			{
				if (_dictionarySessionData.TryGetValue(key, out sessionCountData))
				{
					result = sessionCountData.HasWaterfallsRoom;
				}
				else
				{
					sessionCountData = new GlimpseSessionCountData(detailsRecord, utcNow, _maxPageViewsPerSession, _maxWaterfallPageViewsPerSession, userIpAddress, 10000);
					_dictionarySessionData[key] = sessionCountData;
				}
			}

			if (result)
			{
				result = sessionCountData.IncrementWaterfalls(utcNow);
			}

			return result;
		}

		/// <summary>
		/// The page-view and waterfall decrements let a caller undo a prior increment; the
		/// waterfall one does nothing when no counter exists.
		/// </summary>
		public void DecrementCurrentPageViews() =>_pageViewsCounter.Decrement();

		public void DecrementCurrentWaterfalls() => _waterfallsCounter?.Decrement();

		/// <summary>
		///   Always resets the page views and purges the sessions. Only resets the hash dictionaries on a full cleanup.
		/// </summary>
		/// <param name="utcNow"></param>
		/// <param name="minAgeToKeep"></param>
		/// <param name="minAgeToResetCurrentPageViews">We have to tell the # of minutes passed since page views were last reset, because
		/// between the start time when these records were selected and the preceding time at which this method
		/// was actually run, the # may have changed, in which case we should no longer punish the server record.</param>
		/// <param name="countPageViewResets"></param>
		/// <param name="minAgeToResetCurrentWaterfalls">We have to tell the # of minutes passed since waterfalls were last reset, because
		/// between the start time when these records were selected and the preceding time at which this method
		/// was actually run, the # may have changed, in which case we should no longer punish the server record.</param>
		/// <param name="countWaterfallResets"></param>
		/// <param name="countSessionDataRemovals"></param>
		/// <param name="doFullCleanup">Do a full cleanup, load extra overhead as it only occurs every n cycles.</param>
		/// <returns></returns>
		public int CleanOldData(DateTime utcNow, bool doFullCleanup, DateTime minAgeToKeep, DateTime minAgeToResetCurrentPageViews, ref int countPageViewResets,
			DateTime minAgeToResetCurrentWaterfalls, ref int countWaterfallResets, ref int countSessionDataRemovals)
		{
			// The ref counters add up across many records in one cleanup pass, so callers pass in
			// running totals.
			if (_pageViewsCounter.Reset(minAgeToResetCurrentPageViews))
			{
				countPageViewResets++;
			}

			if (_waterfallsCounter?.Reset(minAgeToResetCurrentWaterfalls) ?? false)
			{
				countWaterfallResets++;
			}

			lock (_lockSessions)
			{
				// The session purge gets IsSonar, so sonar and non-sonar sites may expire sessions
				// differently.
				countSessionDataRemovals += GlimpseSessionCountData.PurgeDictionary(_dictionarySessionData, utcNow, IsSonar);
			}

			// The return value counts removed hash entries and is nonzero only on a full cleanup.
			if (doFullCleanup)
				return CleanHashDicts(minAgeToKeep);
			else
				return 0;

		}

		/// <summary>
		/// Cleans the MD5 and DJB2 maps under their shared lock, then SDBM under its own, and sums
		/// the removals.
		/// </summary>
		private int CleanHashDicts(DateTime minAgeToKeep)
		{
			var countRemoved = 0;

			lock (_lockHashDJB2)
			{
				int countInDict = CountHashMD5;
				if (0 < countInDict)
				{
					countRemoved += CleanHashDict(_dictionaryBase64HashMD5, minAgeToKeep, countInDict);
				}

				countInDict = CountHashDJB2;
				if (0 < countInDict)
				{
					countRemoved += CleanHashDict(_dictionaryHashDJB2, minAgeToKeep, countInDict);
				}
			}

			lock (_lockHashSDBM)
			{
				int countInDict = CountHashSDBM;
				if (0 < countInDict)
				{
					countRemoved += CleanHashDict(_dictionaryHashSDBM, minAgeToKeep, countInDict);
				}
			}

			return countRemoved;
		}

		private int CleanHashDict<TKey>(IDictionary<TKey, DateTime> dict, DateTime minAgeToKeep, int count)
		{
			// The keys are collected first because removing from a Dictionary while enumerating it
			// throws; entries strictly older than minAgeToKeep go, and equal timestamps stay.
			var keys = dict.Where(x => x.Value < minAgeToKeep).Select(x => x.Key).ToList();
			foreach (var key in keys)
			{
				dict.Remove(key);
			}

			return keys.Count;
		}

		/// <summary>
		///   Updates the all MaxPageViewsPerSession.
		/// </summary>
		/// <remarks>Only called when an update of our datacollector is refreshed but our counts are unchanged, doesn't occur too often.</remarks>
		internal void UpdateAllMaxPageViewsPerSession(GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig sitePageViewsConfig)
		{
			// The fields are updated outside the session lock; sessions created later read them
			// directly, while existing ones are updated in the loop below.
			IsSonar = sitePageViewsConfig.IsSonar;
			_maxPageViewsPerSession = sitePageViewsConfig.MaxPageViewsPerSession;
			_maxWaterfallPageViewsPerSession = sitePageViewsConfig.MaxWaterfallPageViewsPerSession;

			Package = sitePageViewsConfig.Package;

			lock (_lockSessions)
					{
				foreach (var sessionCountData in _dictionarySessionData.Values)
				{
					sessionCountData.SetMaxPageViews(_maxPageViewsPerSession);
					sessionCountData.SetMaxWaterfallPageViews(_maxWaterfallPageViewsPerSession);
				}
			}
		}


	}
}
