/*
 * Holds the top-level log of an HTTP Archive (HAR) capture: version, creator, browser, pages,
 * entries, script errors and alert results. The log converts to and from a JSON object, either
 * bare or wrapped under a "log" key. Four optional pools (domains, header index lists, header
 * lines and initiators) are built from the entries by the UpdateTo methods and written alongside
 * them. The UpdateFrom methods hand the pools back to the entries and then empty them. UpdateTo
 * does nothing while a pool is still filled, so a pool must be emptied by UpdateFrom, Clear or
 * Read before it can be built again. CreateMiniLog turns the entries into a chain of per-page
 * MiniHarLog objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
	public class HarLog : IEquatable<HarLog>, IJsonReaderWriter, IRandomize
	{
		#region Public readonly Properties

		/// <summary>
		/// A pool that was never built or read is null and counts as zero, so Write and Equals can
		/// test the count without a null check.
		/// </summary>
		public int CountDomainPool
		{
			get
			{
				return _listDomainPool?.Count ?? 0;
			}
		}

		public int CountHeaderPool
		{
			get
			{
				return _listHeaderPool?.Count ?? 0;
			}
		}

		public int CountHeaderLinePool
		{
			get
			{
				return _listHeaderLinePool?.Count ?? 0;
			}
		}

		public int CountInitiatorPool
		{
			get
			{
				return _listInitiatorPool?.Count ?? 0;
			}
		}

		public HarAlertResultContainer HarAlertResults
		{
			get
			{
				return _alertResults;
			}
		}

		public HarCreator Creator
		{
			get
			{
				return _creator;
			}
		}

		public HarBrowser Browser
		{
			get
			{
				return _browser;
			}
		}

		public HarEntryContainer Entries
		{
			get
			{
				return _entries;
			}
		}

		public HarPageContainer Pages
		{
			get
			{
				return _pages;
			}
		}

		public HarScriptErrorContainer ScriptErrors
		{
			get
			{
				return _scriptErrors;
			}
		}

		#endregion

		#region Public Properties

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		#endregion

		#region Constructor

		public HarLog()
		{
		}

		/// <summary>
		/// Null arguments keep the empty instances made by the field initializers, so every
		/// component field stays non-null; Read, Clear and Randomize call those fields without
		/// checking. Version may still be null.
		/// </summary>
		public HarLog(string version, HarCreator creator, HarBrowser browser, HarPageContainer pages, HarEntryContainer entries, HarScriptErrorContainer scriptErrors, HarAlertResultContainer alertResults)
		{
			Version = version;
			if(creator != null)
				_creator = creator;
			if(browser != null)
				_browser = browser;
			if(pages != null)
				_pages = pages;
			if(entries != null)
				_entries = entries;
			if(scriptErrors != null)
				_scriptErrors = scriptErrors;
			if(alertResults != null)
				_alertResults = alertResults;
		}

		#endregion

		#region Write Region

		/// <summary>
		/// Wraps the output of Write under the "log" key, e.g. {"log": {"version": ...}}; Read
		/// accepts this shape as well as the bare one.
		/// </summary>
		public void WriteFull(out JsonObject writer)
		{
			Dictionary<string, JsonObject> root;
			Write(out JsonObject obj);
			root = new Dictionary<string, JsonObject>
			{
				[JsonParentKeyLog] = obj
			};
			writer = new JsonObject(root);
		}

		/// <summary>
		/// The version key is always written, even when it is null. Every other component, and
		/// every pool, is written only when it exists and is non-empty, so an empty container
		/// produces no key at all.
		/// </summary>
		public virtual void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> obj = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(obj);
			obj[JsonKeyVersion] = new JsonObject(_version);
			if(_creator != null)
			{
				_creator.Write(out JsonObject objTemp);
				obj["creator"] = objTemp;
			}
			if(_browser != null)
			{
				_browser.Write(out JsonObject objTemp);
				obj["browser"] = objTemp;
			}
			if(_pages != null && 0 < _pages.Count)
			{
				_pages.Write(out JsonObject objTemp);
				obj["pages"] = objTemp;
			}
			if(_entries != null && 0 < _entries.Count)
			{
				_entries.Write(out JsonObject objTemp);
				obj["entries"] = objTemp;
			}
			if(0 < CountDomainPool)
			{
				obj["domainPool"] = JsonObject.ConvertListToJsonObject(_listDomainPool);
			}
			if(_scriptErrors != null && 0 < _scriptErrors.Count)
			{
				_scriptErrors.Write(out JsonObject objTemp);
				obj["scriptErrors"] = objTemp;
			}
			if(_alertResults != null && 0 < _alertResults.Count)
			{
				_alertResults.Write(out JsonObject objTemp);
				obj["alertResults"] = objTemp;
			}
			List<JsonObject> arrayPool;
			// The header pool is written as an array of integer arrays. Each index is widened to
			// long to fit the JsonObject integer constructor.
			int count = CountHeaderPool;
			if(0 < count)
			{
				arrayPool = new List<JsonObject>(count);
				List<JsonObject> arrayHeader;
				List<int> listHeader;
				for(int i = 0; i < count; i++)
				{
					listHeader = _listHeaderPool[i];
					arrayHeader = new List<JsonObject>(listHeader.Count);
					foreach(int x in listHeader)
					{
						arrayHeader.Add(new JsonObject((long)x));
					}
					arrayPool.Add(new JsonObject(arrayHeader));
				}
				obj["headerPool"] = new JsonObject(arrayPool);
			}
			count = CountHeaderLinePool;
			if(0 < count)
			{
				arrayPool = new List<JsonObject>(count);
				foreach(string x in _listHeaderLinePool)
				{
					arrayPool.Add(new JsonObject(x));
				}
				obj["headerLinePool"] = new JsonObject(arrayPool);
			}
			count = CountInitiatorPool;
			if(0 < count)
			{
				arrayPool = new List<JsonObject>(count);
				foreach(string x in _listInitiatorPool)
				{
					arrayPool.Add(new JsonObject(x));
				}
				obj[JsonKeyInitiatorPool] = new JsonObject(arrayPool);
			}
		}

		#endregion

		#region Read Region

		public virtual void Read(JsonObject reader)
		{
			// Clearing first means a key missing from the input leaves that part empty instead of
			// keeping values from an earlier read.
			Clear();
			IDictionary<string, JsonObject> obj = reader.DictionaryObject;
			if(obj != null)
			{
				// If the input came from WriteFull, descends into the "log" dictionary; otherwise
				// the top-level dictionary is used as the log itself.
				if(obj.TryGetValue(JsonParentKeyLog, out JsonObject objTemp) && objTemp.IsDictionary)
					obj = objTemp.DictionaryObject;
				if(obj.TryGetValue(JsonKeyVersion, out objTemp))
					Version = objTemp.StringObject;
				if(obj.TryGetValue("creator", out objTemp))
					_creator.Read(objTemp);
				if(obj.TryGetValue("browser", out objTemp))
					_browser.Read(objTemp);
				if(obj.TryGetValue("pages", out objTemp))
					_pages.Read(objTemp);
				if(obj.TryGetValue("entries", out objTemp))
					_entries.Read(objTemp);
				if(obj.TryGetValue("domainPool", out objTemp))
					JsonObject.ConvertJsonObjectToList(objTemp, ref _listDomainPool);
				if(obj.TryGetValue("headerPool", out objTemp))
				{
					IList<JsonObject> arr = objTemp.ArrayObject, arrayHeader;
					// A missing or empty array leaves the pool null after Clear, so its count
					// stays zero.
					if(arr != null && 0 < arr.Count)
					{
						_listHeaderPool = new List<List<int>>(arr.Count);
						List<int> listHeader;
						int count, i;
						foreach(JsonObject x in arr)
						{
							arrayHeader = x.ArrayObject;
							// An inner item that is not an array, or is an empty array, is skipped
							// and not added as an empty list.
							if(arrayHeader == null || arrayHeader.Count == 0)
							{
								continue;
							}
							count = arrayHeader.Count;
							listHeader = new List<int>(count);
							for(i = 0; i < count; i++)
							{
								// Narrows the long written by Write back to an int index into the
								// header line pool.
								listHeader.Add((int)arrayHeader[i].IntegerObject);
							}
							_listHeaderPool.Add(listHeader);
						}
					}
				}
				if(obj.TryGetValue("headerLinePool", out objTemp))
				{
					IList<JsonObject> arr = objTemp.ArrayObject;
					if(arr != null && 0 < arr.Count)
					{
						_listHeaderLinePool = new List<string>(arr.Count);
						string header;
						foreach(JsonObject x in arr)
						{
							header = x.StringObject;
							// A null line is stored as an empty string instead of being dropped,
							// so each line keeps the position that header pool indices refer to.
							_listHeaderLinePool.Add(header ?? string.Empty);
						}
					}
				}
				if(obj.TryGetValue(JsonKeyInitiatorPool, out objTemp))
				{
					IList<JsonObject> arr = objTemp.ArrayObject;
					if(arr != null && 0 < arr.Count)
					{
						_listInitiatorPool = new List<string>(arr.Count);
						string x;
						foreach(JsonObject val in arr)
						{
							x = val.StringObject;
							// Unlike header lines, null or empty initiators are dropped.
							if(!string.IsNullOrEmpty(x))
								_listInitiatorPool.Add(x);
						}
					}
				}
				if(obj.TryGetValue("scriptErrors", out objTemp))
					_scriptErrors.Read(objTemp);
				if(obj.TryGetValue("alertResults", out objTemp))
					_alertResults.Read(objTemp);
			}
		}

		#endregion

		#region Virtual Methods

		/// <summary>
		/// Compares the version and the components first, then the four pool counts, and only then
		/// the pool elements in order, stopping at the first difference. A null pool equals an
		/// empty one, because both count as zero. Strings are compared ordinally.
		/// </summary>
		public bool Equals(HarLog other)
		{
			bool result = string.Equals(_version, other._version)
						&& ObjectUtility.Equals(_creator, other._creator)
						&& ObjectUtility.Equals(_browser, other._browser)
						&& ObjectUtility.Equals(_pages, other._pages)
						&& ObjectUtility.Equals(_entries, other._entries)
						&& ObjectUtility.Equals(_scriptErrors, other._scriptErrors)
						&& ObjectUtility.Equals(_alertResults, other._alertResults)
						&& CountDomainPool.Equals(other.CountDomainPool)
						&& CountHeaderPool.Equals(other.CountHeaderPool)
						&& CountHeaderLinePool.Equals(other.CountHeaderLinePool)
						&& CountInitiatorPool.Equals(other.CountInitiatorPool);
			int count = CountDomainPool;
			if(result && 0 < count)
			{
				for(int i = 0; i < count; i++)
				{
					result = _listDomainPool[i].Equals(other._listDomainPool[i]);
					if(!result) break;
				}
			}
			count = CountHeaderPool;
			if(result && 0 < count)
			{
				for(int i = 0; i < count; i++)
				{
					List<int> listHeader = _listHeaderPool[i], otherListHeader = other._listHeaderPool[i];
					// Inner lengths are compared first so the element loop never indexes past the
					// end of the other list.
					result = listHeader.Count.Equals(otherListHeader.Count);
					if(result)
					{
						int c = listHeader.Count;
						for(int j = 0; j < c; j++)
						{
							result = listHeader[j].Equals(otherListHeader[j]);
							if(!result) break;
						}
					}
					if(!result) break;
				}
			}
			count = CountHeaderLinePool;
			if(result && 0 < count)
			{
				for(int i = 0; i < count; i++)
				{
					result = string.Equals(_listHeaderLinePool[i], other._listHeaderLinePool[i], StringComparison.Ordinal);
					if(!result) break;
				}
			}
			count = CountInitiatorPool;
			if(result && 0 < count)
			{
				for(int i = 0; i < count; i++)
				{
					result = string.Equals(_listInitiatorPool[i], other._listInitiatorPool[i], StringComparison.Ordinal);
					if(!result) break;
				}
			}
			return result;
		}

		/// <summary>
		/// Every component is cleared and then randomized in place. The version becomes two random
		/// integers joined by a dot, e.g. "3.7", using RandomizeVersion, which is built with 1 and
		/// 9. At most one of the two branches below runs: header info is flagged only when pooling
		/// was not chosen.
		/// </summary>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			Version = string.Format(CultureInfo.InvariantCulture, "{0}.{1}"
					, RandomizeUtility.RandomInt(parameters, RandomizeVersion)
					, RandomizeUtility.RandomInt(parameters, RandomizeVersion));
			_creator.Randomize(parameters);
			_browser.Randomize(parameters);
			_pages.Randomize(parameters);
			_entries.Randomize(parameters);
			_scriptErrors.Randomize(parameters);
			_alertResults.Randomize(parameters);
			if(RandomizeUtility.RandomBoolean(parameters, RandomizeUsePooling))
			{
				UpdateToDomainPool();
				UpdateToHeaderPool();
			}
			else if(RandomizeUtility.RandomBoolean(parameters, RandomizeUseHeaderInfo))
			{
				// Sets UseHeaderInfo on both the request and the response of each entry.
				int count = _entries.Count;
				HarEntry entry;
				for(int i = 0; i < count; i++)
				{
					entry = _entries[i];
					entry.Request.UseHeaderInfo = true;
					entry.Response.UseHeaderInfo = true;
				}
			}
		}

		/// <summary>
		/// Components are cleared in place rather than replaced, so references already returned by
		/// the read-only properties stay valid. The pools are set to null.
		/// </summary>
		public virtual void Clear()
		{
			_version = null;
			_creator.Clear();
			_browser.Clear();
			_pages.Clear();
			_entries.Clear();
			_scriptErrors.Clear();
			_alertResults.Clear();
			_listDomainPool = null;
			_listHeaderPool = null;
			_listHeaderLinePool = null;
			_listInitiatorPool = null;
		}

		#endregion

		#region HarDomainPool Methods

		public void UpdateToPool()
		{
			UpdateToDomainPool();
			UpdateToHeaderPool();
			UpdateToInitiatorPool();
		}

		/// <summary>
		/// Returns early when a domain pool already exists. Otherwise every entry receives the same
		/// map and list, so all entries add to a single shared pool.
		/// </summary>
		public void UpdateToDomainPool()
		{
			if(0 < CountDomainPool)
				return;
			int count = _entries.Count;
			Dictionary<HarDomain, int> mapPool = new Dictionary<HarDomain, int>();
			_listDomainPool = new List<HarDomain>();
			for(int i = 0; i < count; i++)
			{
				_entries[i].UpdateToDomainPool(mapPool, _listDomainPool);
			}
		}

		public void UpdateToHeaderPool()
		{
			// Skips the build when either header list is present, so a half-built pair is never
			// overwritten.
			if(0 < CountHeaderLinePool || 0 < CountHeaderPool)
				return;
			int count = _entries.Count;
			Dictionary<string, int> mapPool = new Dictionary<string, int>();
			List<string> listHeader = new List<string>();
			for(int i = 0; i < count; i++)
			{
				// The entries fill listHeader with whole header strings through a shared lookup
				// map. Position i in listHeader becomes position i in _listHeaderPool.
				_entries[i].UpdateToHeaderPool(mapPool, listHeader);
			}
			//
			// Cut Header Pool
			//
			Dictionary<string, int> mapHeaderLinePool = new Dictionary<string, int>();
			count = listHeader.Count;
			_listHeaderPool = new List<List<int>>(count);
			_listHeaderLinePool = new List<string>();
			for(int i = 0; i < count; i++)
			{
				string header = listHeader[i];
				// Each header is split on '\n' and each line is trimmed, which also removes the
				// '\r' of CRLF endings. Every distinct line is stored once in _listHeaderLinePool,
				// and the header keeps only the indices of its lines. Example: "A: 1\r\nB: 2" and
				// "A: 1\r\nC: 3" give the lines [A: 1, B: 2, C: 3] and the header pool
				// [[0,1],[0,2]].
				string[] nvList = header.Split(new char[] { '\n' });
				int nvlCount = nvList.Length;
				List<int> listPool = new List<int>(nvlCount);
				_listHeaderPool.Add(listPool);
				for(int j = 0; j < nvlCount; j++)
				{
					string hLine = nvList[j].Trim();
					if(!mapHeaderLinePool.TryGetValue(hLine, out int poolIndex)) // No pool
					{
						poolIndex = _listHeaderLinePool.Count;
						mapHeaderLinePool[hLine] = poolIndex;
						_listHeaderLinePool.Add(hLine);
					}
					listPool.Add(poolIndex);
				}
			}
		}

		public void UpdateToInitiatorPool()
		{
			if(0 < CountInitiatorPool)
				return;
			int count = _entries.Count;
			Dictionary<string, int> mapPool = new Dictionary<string, int>();
			_listInitiatorPool = new List<string>();
			for(int i = 0; i < count; i++)
			{
				_entries[i].UpdateToInitiatorPool(mapPool, _listInitiatorPool);
			}
		}

		public void UpdateFromPool()
		{
			UpdateFromDomainPool();
			UpdateFromHeaderPool();
			UpdateFromInitiatorPool();
		}

		/// <summary>
		/// Does nothing when no domain pool exists. Otherwise the pool is emptied after the entries
		/// have used it, which lets a later UpdateToDomainPool build it again.
		/// </summary>
		public void UpdateFromDomainPool()
		{
			if(CountDomainPool == 0)
				return;
			int count = _entries.Count;
			for(int i = 0; i < count; i++)
			{
				_entries[i].UpdateFromDomainPool(_listDomainPool);
			}
			_listDomainPool.Clear();
		}

		public void UpdateFromHeaderPool()
		{
			if(CountHeaderLinePool == 0 && CountHeaderPool == 0)
				return;
			List<int> listPool;
			int count, i, j;
			// Rebuilds each header by joining its referenced lines with "\r\n". Indices outside
			// the line pool are skipped. Example: line pool [A: 1, B: 2] and header [0,1] give "A:
			// 1\r\nB: 2", with the trailing CRLF removed by Trim. Each entry then receives the
			// list of rebuilt headers, in header pool order.
			List<string> listHeader = new List<string>(CountHeaderPool);
			StringBuilder sb = new StringBuilder();
			int hdrCount = CountHeaderPool;
			int hdrLineCount = CountHeaderLinePool;
			for(i = 0; i < hdrCount; i++)
			{
				listPool = _listHeaderPool[i];
				count = listPool.Count;
				sb.Length = 0;
				for(j = 0; j < count; j++)
				{
					int index = listPool[j];
					if(0 <= index && index < hdrLineCount)
						sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\r\n", _listHeaderLinePool[index]);
				}
				listHeader.Add(sb.ToString().Trim());
			}
			count = _entries.Count;
			for(i = 0; i < count; i++)
			{
				_entries[i].UpdateFromHeaderPool(listHeader);
			}
			// No need to keep the header pool info, now that we have the complete infomation.
			_listHeaderPool?.Clear();
			_listHeaderLinePool?.Clear();
		}

		public void UpdateFromInitiatorPool()
		{
			// Returns when no initiator pool exists. Otherwise the pool is emptied after use, as
			// in the other UpdateFrom methods.
			if(CountInitiatorPool == 0)
				return;
			int count = _entries.Count;
			for(int i = 0; i < count; i++)
			{
				_entries[i].UpdateFromInitiatorPool(_listInitiatorPool);
			}
			_listInitiatorPool.Clear();
		}

		#endregion

		#region Cookies

		public void AssignCookiesFromHeaders()
		{
			int count = _entries.Count;
			for(int i = 0; i < count; i++)
			{
				_entries[i].AssignCookiesFromHeaders();
			}
		}

		#endregion

		#region MiniLog

		/// <summary>
		/// Returns the head of a chain of MiniHarLog objects linked through NextStep, one for each
		/// distinct page id in page order, with the first page using the head. Entries whose page
		/// ref matches no page go into the head. Entries are grouped by page ref, aborted entries
		/// are skipped, script blocking is marked within each group, and the head is optimized at
		/// the end.
		/// </summary>
		public MiniHarLog CreateMiniLog()
		{
			MiniHarLog miniLog = new MiniHarLog();
			int entryCount = _entries.Count;
			if(entryCount == 0) return miniLog;
			MiniHarLog lastMiniLog = miniLog;
			MiniHarLog currentMiniLog = lastMiniLog;
			Dictionary<string, MiniHarLog> mapPageLog = null;
			Dictionary<string, MiniHarEntry> mapMiniEntryPool = new Dictionary<string, MiniHarEntry>();
			// mapMiniEntryPool is shared by all pages. mapMiniEntryPoolDumb is the single fallback
			// pool for every entry whose page ref has no page.
			Dictionary<string, MiniHarEntry> mapMiniEntryPoolDumb = new Dictionary<string, MiniHarEntry>();
			Dictionary<string, IDictionary<string, MiniHarEntry>> mapMiniEntryPagePool = new Dictionary<string, IDictionary<string, MiniHarEntry>>();
			IDictionary<string, MiniHarEntry> mapCurPool;
			Dictionary<string, List<MiniHarEntry>> mapMiniEntries = new Dictionary<string, List<MiniHarEntry>>();
			//
			// Create Mini Log Per Page
			//
			int pageCount = _pages.Count;
			if(0 < pageCount)
			{
				mapPageLog = new Dictionary<string, MiniHarLog>();
				for(int i = 0; i < pageCount; i++)
				{
					HarPage page = _pages[i];
					string pageRef = page.Id ?? string.Empty;
					if(!mapMiniEntryPagePool.TryGetValue(pageRef, out mapCurPool)) // Create Pool Per Page
						mapMiniEntryPagePool[pageRef] = new Dictionary<string, MiniHarEntry>();
					// Later distinct page ids are appended to the chain. A repeated id reuses the
					// log it already has.
					if(mapPageLog.Count == 0) // First page
					{
						mapPageLog[pageRef] = miniLog;
					}
					else
					{
						if(!mapPageLog.TryGetValue(pageRef, out currentMiniLog)) // No mini log for page
						{
							currentMiniLog = new MiniHarLog();
							lastMiniLog.NextStep = currentMiniLog;
							lastMiniLog = currentMiniLog;
							mapPageLog[pageRef] = currentMiniLog;
						}
					}
				}
			}
			//
			// Arrange Entries Per Page
			//
			for(int i = 0; i < entryCount; i++)
			{
				HarEntry entry = _entries[i];
				if(entry.IsErrorAbort)
					continue; // Skip Aborted entries.
				//
				string pageRef = entry.PageRef ?? string.Empty;
				// Entries with a null PageRef are grouped under the empty string, the same key
				// used for pages with a null Id.
				if(!mapMiniEntries.TryGetValue(pageRef, out List<MiniHarEntry> listMiniEntries))
				{
					listMiniEntries = new List<MiniHarEntry>();
					mapMiniEntries.Add(pageRef, listMiniEntries);
				}
				//
				// Mini Log Info
				//
				if(mapPageLog == null || !mapPageLog.TryGetValue(pageRef, out currentMiniLog))
				{
					currentMiniLog = miniLog;
				}
				if(!mapMiniEntryPagePool.TryGetValue(pageRef, out mapCurPool))
				{
					mapCurPool = mapMiniEntryPoolDumb;
				}
				//
				// Create Mini Entry
				//
				MiniHarEntry miniEntry = new MiniHarEntry();
				// When Assign returns false, the entry is dropped entirely.
				if(miniEntry.Assign(entry, mapMiniEntryPool, mapCurPool, out bool isBlockingNavigation, out bool isHTMLRedirectsInitiator))
				{
					if(!isBlockingNavigation && !isHTMLRedirectsInitiator)
						listMiniEntries.Add(miniEntry); // Do not add the blocking scripts & HTML redirects, but cound their sizes.
				}
			}
			//
			// Add Mini Entries to MiniLog
			//
			MiniHarEntry prevEntry = null;
			int eCount;

			foreach(KeyValuePair<string, List<MiniHarEntry>> kvp in mapMiniEntries)
			{
				var pageRef = kvp.Key;
				List<MiniHarEntry> miniEntries = kvp.Value;
				eCount = miniEntries.Count;
				if(eCount == 0) continue; // Make sure you always have atleast 1 entry per log.
				if(mapPageLog == null || !mapPageLog.TryGetValue(pageRef, out currentMiniLog))
				{
					currentMiniLog = miniLog;
				}
				for(int i = 0; i < eCount; i++)
				{
					MiniHarEntry miniEntry = miniEntries[i];
					//
					// Blocking Script Detection
					//
					if(0 < i)
					{
						// If this entry starts before the previous one ends, they overlap and the
						// previous entry loses its blocking flag. Otherwise a script is flagged as
						// blocking. Example: previous ends at 10.5 s and a script starts at 11 s,
						// so the script is flagged; the next entry starts at 11.2 s, before the
						// script ends at 11.8 s, so the flag is removed again.
						if(miniEntry.StartTimeUtc < prevEntry.EndTimeUtcFull)
						{
							//
							// Previous one is a blocking script unless it's later adjusted not to be so
							//
							if(prevEntry.IsBlockingScript)
								prevEntry.IsBlockingScript = false;
						}
						else if(miniEntry.IsScript)
						{
							miniEntry.IsBlockingScript = true;
						}
					}
					else
					{
						// The first kept entry of each page group is marked as its root, and
						// blocking detection starts fresh there.
						miniEntry.IsRoot = true;
					}
					//
					// Add the entry to the log
					//
					currentMiniLog.Add(miniEntry);
					//
					prevEntry = miniEntry;
				}
			}
			//
			// Finally Optimize the whole thing
			//
			miniLog.Optimize();
			return miniLog;
		}

		#endregion

		#region Private Fields

		private string _version;

		/// <summary>
		/// The component fields start as empty instances and are never set to null here; the
		/// constructor ignores null arguments to keep it that way.
		/// </summary>
		private HarAlertResultContainer _alertResults = new HarAlertResultContainer();
		private HarCreator _creator = new HarCreator();
		private HarBrowser _browser = new HarBrowser();
		private HarPageContainer _pages = new HarPageContainer();
		private HarEntryContainer _entries = new HarEntryContainer();
		private HarScriptErrorContainer _scriptErrors = new HarScriptErrorContainer();

		/// <summary>
		/// The pools are null until built by UpdateTo or loaded by Read. Each list in
		/// _listHeaderPool holds indices into _listHeaderLinePool.
		/// </summary>
		private List<HarDomain> _listDomainPool;
		private List<List<int>> _listHeaderPool;
		private List<string> _listInitiatorPool;
		private List<string> _listHeaderLinePool;

		#endregion

		#region Constants

		public const string RandomizeVersionKey = "HarLog.Version";
		public const string RandomizeUseHeaderInfoKey = "HarLog.UseHeaderInfo";
		public const string RandomizeUsePoolingKey = "HarLog.UsePooling";

		internal const string JsonParentKeyLog = "log";
		internal const string JsonKeyVersion = "version";
		internal const string JsonKeyInitiatorPool = "initiatorPool";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1L, 9L);
		private static readonly RandomizeParameter RandomizeUseHeaderInfo = new BooleanRandomizeParameter(RandomizeUseHeaderInfoKey);
		private static readonly RandomizeParameter RandomizeUsePooling = new BooleanRandomizeParameter(RandomizeUsePoolingKey);

		#endregion
	}
}
