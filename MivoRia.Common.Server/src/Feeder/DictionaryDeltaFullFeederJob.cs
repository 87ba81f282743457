/*
 * Keeps an in-memory dictionary of records keyed by TKey, rebuilt from full feed files and patched
 * by delta feed files, and can also build records from a query and write them out as full or delta
 * files. On the writing side, DoWorkWriting clears _list and calls DoWorkWritingQuery, which fills
 * _list through Add. ProcessList then drops delta rows no newer than before, the list is
 * serialized, and it may be merged into the dictionary through UpdateDictionary. On the reading
 * side, DoWorkReadingFull swaps in a whole new dictionary, and DoWorkReadingDelta merges rows
 * through AddToDictionary and RemoveFromDictionary, which use change dates and remembered
 * deletions to reject rows that arrive out of order. Monitor queries find items by id or by a
 * case-insensitive name regex, and render them as HTML, CSV, JSON or binary (optionally
 * compressed).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Feeder
{
  /// <summary>
  /// The new() constraint lets the constructor create a sample TValue to test which optional
  /// interfaces the record type supports.
  /// </summary>
  public abstract class DictionaryDeltaFullFeederJob<TKey, TValue> : DeltaFullFeederJob, IMonitorQueryBinary
    where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
  {
    #region Private Fields

    /// <summary>
    /// Keys deleted by a row whose change date is DateTime.MinValue; AddToDictionary refuses to
    /// re-insert them, and the set is cleared only at the start of DoWorkReadingFull.
    /// </summary>
    private HashSet<TKey> SetDeletedRecords { get; set; } = new HashSet<TKey>();
    /// <summary>
    /// Latest change date at which each key was deleted; a later insert for that key is accepted
    /// only when its change date is strictly later than this.
    /// </summary>
    private Dictionary<TKey, DateTime> DictionaryDeactivatedRecords { get; set; } = new Dictionary<TKey, DateTime>();

    /// <summary>
    /// True when TValue implements IIsActive; inactive rows are then dropped on full loads and
    /// rebuilds, and treated as deletes during delta merges.
    /// </summary>
    private bool _hasIsActiveData;
    /// <summary>
    /// Name regex searches run only when TValue implements IName; without it, GetListItemsByName
    /// can only return all items.
    /// </summary>
    private bool _hasNameData;
    /// <summary>
    /// Makes ProcessList run at most once per filled list; Clear resets it before the next query.
    /// </summary>
    private bool _listWasProcessed;

    #endregion

    #region Protected Fields

    /// <summary>
    /// Guards reads of _dictionary and every swap of its reference; it is a Monitor lock, so nested
    /// locking by the same thread (as in Count calling CountDictionary) is allowed.
    /// </summary>
    protected object _lockDictionary = new object();
    /// <summary>
    /// Null until the first full load or rebuild; full loads replace the reference whole, while
    /// delta merges change it in place.
    /// </summary>
    protected Dictionary<TKey, TValue> _dictionary;
    /// <summary>
    /// Created only when useConnection is true; holds the rows from the latest query, and after
    /// ProcessList on a delta only the rows that survived filtering.
    /// </summary>
    protected List<TValue> _list;
    /// <summary>
    /// Last change date seen per key across query runs, created lazily and kept between runs, so
    /// ProcessList can drop delta rows that are not newer.
    /// </summary>
    protected Dictionary<TKey, DateTime> _dictionaryLatestChangeDates;

    #endregion

    #region Constructors

    /// <summary>
    /// Every constructor overload ends at the four-argument one, defaulting
    /// useConnectionWithDictionary to false and dirName to null.
    /// </summary>
    protected DictionaryDeltaFullFeederJob(bool useConnection, string fileName)
      : this(useConnection, false, fileName, null)
    { }

    protected DictionaryDeltaFullFeederJob(bool useConnection, string fileName, string dirName)
      : this(useConnection, false, fileName, dirName)
    { }

    protected DictionaryDeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName)
      : this(useConnection, useConnectionWithDictionary, fileName, null)
    { }

    /// <summary>
    /// Sets up the job and records, once, which optional interfaces TValue supports.
    /// </summary>
    protected DictionaryDeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName)
      : base(useConnection, useConnectionWithDictionary, fileName, dirName)
    {
      // Only jobs that run the query need the row list; Add and Clear skip it otherwise.
      if (useConnection) _list = new List<TValue>();

      // The sample is created only for the type tests below; since it is exactly a TValue, the
      // answers hold for every record of this job.
      var value = new TValue();
      _hasIsActiveData = value is IIsActive;
      _hasNameData = value is IName;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Returns null when no dictionary has been loaded yet or when the key is absent, so callers
    /// must check for null.
    /// </summary>
    public TValue this[TKey index]
    {
      get
      {
        TValue ret = default(TValue);
        lock (_lockDictionary)
        {
          // get the value based on index else null.
          if (_dictionary != null)
            _dictionary.TryGetValue(index, out ret);
        }
        return ret;
      }
    }

    public abstract string MonitorName { get; }

    public abstract string MonitorDescription { get; }

    /// <summary>
    /// Reports 0 before any dictionary has been loaded.
    /// </summary>
    public int CountDictionary { get { lock (_lockDictionary) { return _dictionary?.Count ?? 0; } } }

    public int CountList { get { return _list?.Count ?? 0; } }

    /// <summary>
    /// Also true when data arrived without a completed first feed, for example through
    /// SetDictionaryForUnitTest.
    /// </summary>
    public bool HasDataLoaded { get { return IsFirstFeedComplete || 0 < CountDictionary; } }

    /// <summary>
    /// Lets a subclass turn the active-row filter on or off after construction, overriding the type
    /// test.
    /// </summary>
    protected bool HasIsActiveData { get { return _hasIsActiveData; } set { _hasIsActiveData = value; } }

    public List<TValue> ListItemsToBeFed { get => _list; }

    /// <summary>
    /// For a query-running job this is the size of the latest row list, falling back to the
    /// dictionary size when the list is empty; otherwise it is the dictionary size.
    /// </summary>
    public override int Count
    {
      get
      {
        int ret = 0;
        lock (_lockDictionary)
        {
          if (UseConnection)
          {
            ret = CountList;
            if (ret == 0)
              ret = CountDictionary; // if the list count is 0, use the dictionary count instead.
          }
          else
            ret = CountDictionary; // query the dictionary for the count.
        }
        return ret;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Looks up items only when this job holds a dictionary and parameters were given. A
    /// non-negative numeric id is passed to GetMonitorItem first. If that finds nothing, a name
    /// search runs, which returns every item for binary or JSON formats when no name is given. The
    /// results are then rendered as text.
    /// </summary>
    public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
      MonitorFormat format = 0;
      bool hasParameters = 0 < (parameters?.Count ?? 0);
      List<TValue> listItems = null;
      long id = 0;
      string extraTitleInfo = null;
      TValue item = default(TValue);

      SetContentTypeHtml(responseContext);

      if ((!UseConnection || UseConnectionWithDictionary) && hasParameters)
      {
        ParseParametersFormat(parameters, responseContext, ref format);

        string idString;
        if (parameters.TryGetValue(MonitorParameterId, out idString) && long.TryParse(idString, out id) && 0 <= id)
        {
          item = (TValue)GetMonitorItem(id);
        }

        // PreventDefaultSearching lets a subclass turn off the name search, leaving only id
        // lookups.
        if (item == null && !PreventDefaultSearching)
          // search through all items by the name (the only other searchable field currently)
          listItems = GetListItemsByName(parameters, ref extraTitleInfo, IsFormatBinaryOrJson(format));
      }

      return GetMonitorResultsText(parameters, format, item, listItems, id, extraTitleInfo);
    }

    /// <summary>
    /// Runs the same lookup as GetMonitorResults but returns bytes. Items are serialized as binary
    /// only when a binary format was requested and a lookup produced a result. Everything else
    /// becomes UTF-8 text.
    /// </summary>
    public virtual byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
      byte[] ret;
      bool hasData = false;
      bool hasParameters = 0 < (parameters?.Count ?? 0);
      List<TValue> listItems = null;
      long id = 0;
      MonitorFormat format = 0;
      string extraTitleInfo = null;
      TValue item = default(TValue);

      SetContentTypeHtml(responseContext);

      if ((!UseConnection || UseConnectionWithDictionary) && hasParameters)
      {
        ParseParametersFormat(parameters, responseContext, ref format);

        string idString;
        if (parameters.TryGetValue(MonitorParameterId, out idString) && long.TryParse(idString, out id) && 0 <= id)
        {
          item = (TValue)GetMonitorItem(id);
        }

        if (item == null && !PreventDefaultSearching)
          // search through all items by the name (the only other searchable field currently)
          listItems = GetListItemsByName(parameters, ref extraTitleInfo, IsFormatBinaryOrJson(format));

        // An empty search list still counts as data; a regex matching nothing with a binary format
        // yields a serialized empty list rather than the general page.
        hasData = item != null || listItems != null;
      }

      if (IsFormatBinary(format) && hasData)
      {
        if (item != null)
          ret = BinaryFileUtility.ConvertToByteArray<TValue>(item, DefaultConvertToByteArrayCapacity);
        else
          ret = BinaryFileUtility.ConvertToByteArray<TValue>(listItems, DefaultConvertToByteArrayCapacity * listItems.Count);

        // Only the compressed binary format is compressed; plain binary is returned as serialized.
        if (format == MonitorFormat.CompressedBinaryStream)
          ret = CompressionUtility.Compress(ret);
      }
      else // all others as Text (HTML, XML, CSV, JSON)
      {
        // With nothing found, the general page is built by calling GetMonitorResults, which parses
        // parameters and searches again.
        var resultsText = hasData ? GetMonitorResultsText(parameters, format, item, listItems, id, extraTitleInfo) : GetMonitorResults(parameters, responseContext);
        ret = Encoding.UTF8.GetBytes(resultsText);
      }

      return ret;
    }

    /// <summary>
    /// Builds the text page in one of two ways. A found item or search list is shown under a title
    /// of the monitor anchor plus the id or search info. Otherwise the general content is shown, or
    /// a subclass's parameter-aware content, titled with MonitorName unless that hook set
    /// extraTitleInfo. Titles and closing tags are written only for HTML.
    /// </summary>
    private string GetMonitorResultsText(IDictionary<string, string> parameters, MonitorFormat format = MonitorFormat.Html, TValue item = null, List<TValue> listItems = null, long id = 0, string extraTitleInfo = null)
    {
      var writer = new HtmlWriter();
      bool hasParameters = 0 < (parameters?.Count ?? 0);
      bool isHtml = format == MonitorFormat.Html;

      if (item != null || listItems != null)
      {
        if (isHtml)
        {
          writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorQuerySingleton.GetMonitorAnchor(this) + (item != null ? $":{MonitorParameterId}={id}" : extraTitleInfo)));
        }

        if (item != null)
          writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter<TValue>(format, item));
        else
          writer.Append(GetMonitorContent(format, listItems));
      }
      else
      {
        var content = hasParameters ? GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo) : GetMonitorContent(format);

        if (isHtml)
        {
          writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.IsNullOrEmpty(extraTitleInfo) ? MonitorName : MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + extraTitleInfo));
        }

        writer.Append(content);
      }

      if (isHtml) writer.BodyEndHtmlEnd();

      return writer.ToString();
    }

    /// <summary>
    /// Writes the summary key/value table, then a search form when the dictionary has entries and
    /// searching is allowed, then the cached feeder metrics labeled as full.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter(2048);

      writer.Table().TableKeyValueHeader().Append(GetMonitorContentKeyValueRecords(format)).TableEnd().Hr();

      var count = CountDictionary;
      if (0 < count && !PreventDefaultSearching) writer.Append(CreateSearchSection());

      GetMonitorContentCachedMetrics(format, writer, " (full)");

      return writer.ToString();
    }

    /// <summary>
    /// Hook for subclasses that render parameter-dependent pages; it can set extraTitleInfo to
    /// change the page title. By default it ignores the parameters.
    /// </summary>
    public virtual string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
    {
      return GetMonitorContent(format);
    }

    /// <summary>
    /// Loads the working full file into a fresh dictionary and publishes it with a single reference
    /// swap. It returns false without changing anything when the file is absent.
    /// </summary>
    protected override bool DoWorkReadingFull()
    {
      // always read the full, working file (full or delta work file should only be last after a service restart)
      string filePath = NewWorkingFullFile;
      var exists = File.Exists(filePath);
      if (!exists) return false;

      var log = Log;
      var timer = new LoggerTimer(log, $"file={filePath}");

      var header = CreateHeader();

      Dictionary<TKey, TValue> dictionary = null;

      // A full snapshot supersedes every earlier deletion, so inserts refused before are accepted
      // again.
      SetDeletedRecords.Clear();
      DictionaryDeactivatedRecords.Clear();

      if (_hasIsActiveData)
      {
        // This is necessary to only add only the active items
        List<TValue> list = null;
        BinaryFile.Deserialize<TValue>(filePath, header, ref list, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
        // Capacity is 1 + 1.5 times the row count; for example, 1000 rows give 1501 buckets,
        // leaving room for later delta inserts. Later rows with a duplicate key overwrite earlier
        // ones.
        dictionary = new Dictionary<TKey, TValue>(1 + (int)(1.5 * list.Count));
        IIsActive active;
        TKey key;
        foreach (var item in list)
        {
          key = (TKey)item.Key;
          active = item as IIsActive;
          if (active.IsActive)
            dictionary[key] = item;
        }
      }
      else
      {
        BinaryFile.Deserialize<TKey, TValue>(filePath, header, ref dictionary, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
      }

      // The subclass hook sees the complete dictionary before any reader can reach it.
      PreFinalizeDictionaryFull(dictionary);

      // Readers see either the old dictionary or the new one, never one that is only half loaded.
      lock (_lockDictionary)
      {
        _dictionary = dictionary;
      }

      // The file name's first regex group holds the feed timestamp; a name that does not match
      // leaves LastFullFeedUtc unchanged.
      var match = RegexFilePatternFull.Match(filePath);
      if (match.Success) LastFullFeedUtc = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);

      timer.Counter = CountDictionary;
      timer.Stop();
      return true;
    }

    /// <summary>
    /// Merges one delta working file into the dictionary and logs the insert, update, delete and
    /// out-of-order counts. It returns false when the file does not exist.
    /// </summary>
    protected override bool DoWorkReadingDelta(string deltaWorkingFile)
    {
      // always read the delta, working file
      string filePath = deltaWorkingFile;
      var exists = File.Exists(filePath);
      if (!exists) return false;

      var log = Log;
      var timer = new LoggerTimer(log, $"file={filePath}");

      var header = CreateHeader();

      List<TValue> list = null;
      BinaryFile.Deserialize<TValue>(filePath, header, ref list, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);

      int countInserts = 0;
      int countUpdates = 0;
      int countDeletes = 0;
      int countOutOfOrder = 0;
      // If no full file has been loaded yet (dictionary still null), UpdateDictionary builds a new
      // dictionary from this delta alone instead of merging.
      UpdateDictionary(true, list, ref countInserts, ref countUpdates, ref countDeletes, ref countOutOfOrder);

      var match = RegexFilePatternDelta.Match(filePath);
      if (match.Success) LastDeltaFeedUtc = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);

      timer.Counter = list.Count;
      timer.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts={0}, updates={1}, deletes={2}, out_of_order={3}", countInserts, countUpdates, countDeletes, countOutOfOrder);
      timer.Stop();
      return true;
    }

    /// <summary>
    /// Runs one query-and-write cycle. The list is cleared, the query fills it, delta rows are
    /// filtered, the rows are written, and the result is optionally merged into this job's own
    /// dictionary.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      var filePath = DirectoryOutputFileName;
      var isDelta = CurrentIsDelta;
      var label = isDelta ? LabelDelta : LabelFull;

      var timer = new LoggerTimer(Log, $"({label}) - file={filePath}");

      Clear();
      // Must come after Clear, or rows from the previous run would be written again.
      DoWorkWritingQuery();

      var count = _list.Count;

      // Assign the isDelta into a new bool since this changes when there is no data.
      var currentIsDelta = CurrentIsDelta;

      // ProcessList needs the change-date cache to exist before it compares dates.
      CreatedDictionaryLatestChangeDates();

      if (0 < count)
      {
        count = ProcessList(count, currentIsDelta);
      }

      int countInserts = 0;
      int countUpdates = 0;
      int countDeletes = 0;
      int countOutOfOrder = 0;

      // With a count of 0, no file is written.
      WriteSerializedOutput(count, filePath, currentIsDelta);

      if (UseConnectionWithDictionary)
      {
        // The merge uses isDelta, read before the query; the filtering and file header use
        // currentIsDelta, read after it.
        UpdateDictionary(isDelta, _list, ref countInserts, ref countUpdates, ref countDeletes, ref countOutOfOrder);
        // Only delta runs report a suffix, and the out-of-order count is not included.
        if (isDelta) timer.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts={0}, updates={1}, deletes={2}", countInserts, countUpdates, countDeletes);
      }

      // After a delta run this is the filtered row count, not the number of rows the query
      // returned.
      timer.Counter = _list.Count;
      timer.Stop();
      return true;
    }

    /// <summary>
    /// Serializes _list with a header; when the header is a DeltaFullFeederFileHeader, it records
    /// whether the file is full or delta and holds the row count. Nothing is written when count is
    /// 0 or less.
    /// </summary>
    protected virtual void WriteSerializedOutput(int count, string filePath, bool currentIsDelta)
    {
      if (0 < count)
      {
        var header = CreateHeader();
        var headerDelta = header as DeltaFullFeederFileHeader;
        if (headerDelta != null)
        {
          headerDelta.IsFullFeed = !currentIsDelta;
          headerDelta.Count = count;
        }
        BinaryFile.Serialize<TValue>(filePath, header, _list, IsCompressed, Log);
      }
    }

    /// <summary>
    /// Creates the cache once with capacity 1001 and keeps it across runs.
    /// </summary>
    private void CreatedDictionaryLatestChangeDates()
    {
      _dictionaryLatestChangeDates = _dictionaryLatestChangeDates ?? new Dictionary<TKey, DateTime>(1001);
    }

    /// <summary>
    /// Updates the per-key change-date cache for every row and, for a delta, keeps only rows that
    /// are new or changed. A row is dropped only when it has a real date, the key has a cached
    /// date, and its date is not later than the cached one. Rows dated DateTime.MinValue are always
    /// kept. Full runs keep all rows but still fill the cache.
    /// </summary>
    protected int ProcessList(int count, bool currentIsDelta)
    {
      if (_listWasProcessed) return count;

      CreatedDictionaryLatestChangeDates();

      List<TValue> listEnhanced = (currentIsDelta) ? new List<TValue>(count) : null;

      TValue dataItem;
      TKey key;
      DateTime dateCurrent;
      DateTime dateCached;
      for (int i = 0; i < count; i++)
      {
        dataItem = _list[i];
        key = (TKey)dataItem.Key;
        dateCurrent = GetChangeDate(dataItem);

        // Add to the listEnhanced when it is a delta and the dictionary is out-of-date
        if (currentIsDelta &&
            ((!dateCurrent.Equals(DateTime.MinValue) && _dictionaryLatestChangeDates.TryGetValue(key, out dateCached) && dateCurrent <= dateCached) == false))
        {
          listEnhanced.Add(dataItem);
        }

        // The cache is set to the row's date even when the row was dropped.
        _dictionaryLatestChangeDates[key] = dateCurrent;
      }

      // If there is a listEnhanced, replace list with listEnhanced
      if (currentIsDelta)
      {
        // Replaces the list reference, so after a delta _list and the returned count hold only the
        // kept rows.
        _list = listEnhanced;
        count = _list.Count;
      }

      _listWasProcessed = true;

      return count;
    }

    /// <summary>
    /// Renders the summary rows. The count is the dictionary size when this job keeps a dictionary,
    /// otherwise Count. The max change date appears only when it is set, and the cache size only
    /// once the cache exists.
    /// </summary>
    protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
    {
      if (format == MonitorFormat.Csv)
      {
        return GetMonitorContentKeyValueRecordsCsv();
      }
      else
      {
        var keyValueWriter = new HtmlWriter(DefaultConvertToByteArrayCapacity);

        keyValueWriter.TableKeyValueRecord("Count", string.Format(CultureInfo.InvariantCulture, "{0:n0}", UseConnectionWithDictionary ? CountDictionary : Count));

        var changeDate = MaxChangeDatePrevUtc;
        if (!changeDate.Equals(DateTime.MinValue))
        {
          keyValueWriter.TableKeyValueRecord("Max-Change-Date (UTC)", DateTimeUtility.GetString(changeDate, DateTimeUtility.Format.AllDateTimePrecise1));
        }
        if (_dictionaryLatestChangeDates != null) keyValueWriter.TableKeyValueRecord("Count-Latest-Change-Dates", _dictionaryLatestChangeDates.Count);

        return keyValueWriter.ToString();
      }
    }

    /// <summary>
    /// CSV form of the same summary rows, one "key,value" line each.
    /// </summary>
    private string GetMonitorContentKeyValueRecordsCsv()
    {
      var writer = new StringBuilder(128);
      var changeDate = MaxChangeDatePrevUtc;

      writer.AppendLine($"Count,{(UseConnectionWithDictionary ? CountDictionary : Count):n0}");
      if (!changeDate.Equals(DateTime.MinValue)) writer.AppendLine($"Max-Change-Date (UTC),{DateTimeUtility.GetString(changeDate, DateTimeUtility.Format.AllDateTimePrecise1)}");
      if (_dictionaryLatestChangeDates != null) writer.AppendLine($"Count-Latest-Change-Dates,{_dictionaryLatestChangeDates.Count}");

      return writer.ToString();
    }

    /// <summary>
    /// Hook called after every name search, even when none ran, so listItems may be null; overrides
    /// can replace or extend the results and title.
    /// </summary>
    protected virtual void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<TValue> listItems, ref string extraTitleInfo)
    {
      // empty method by default
    }

    /// <summary>
    /// Adds a delta metrics section after the base section, under the same metrics lock so both
    /// sections are taken from a consistent snapshot.
    /// </summary>
    protected override void GetMonitorContentCachedMetrics(MonitorFormat format, HtmlWriter ret, string labelSuffix)
    {
      lock (_lockCachedMetrics)
      {
        base.GetMonitorContentCachedMetrics(format, ret, labelSuffix);
        GetCachedMetricMonitorContent(format, ret, _cachedMetricsDelta.ListData, "feeder-metrics (delta)");
      }
    }

    /// <summary>
    /// Returns a new dictionary holding the same TValue references, or null when nothing is loaded;
    /// the copy can be used without taking the lock.
    /// </summary>
    public Dictionary<TKey, TValue> GetDictionary()
    {
      Dictionary<TKey, TValue> ret = null;
      lock (_lockDictionary)
      {
        if (_dictionary != null)
          ret = new Dictionary<TKey, TValue>(_dictionary);
      }
      return ret;
    }

    /// <summary>
    /// Snapshot of the keys taken under the lock, or null when nothing is loaded.
    /// </summary>
    public TKey[] GetDictionaryKeys()
    {
      TKey[] ret = null;
      lock (_lockDictionary)
      {
        if (_dictionary != null)
          ret = _dictionary.Keys.ToArray();
      }
      return ret;
    }

    /// <summary>
    /// Snapshot of the values taken under the lock, or null when nothing is loaded.
    /// </summary>
    public List<TValue> GetDictionaryValuesList()
    {
      List<TValue> ret = null;
      lock (_lockDictionary)
      {
        if (_dictionary != null)
          ret = _dictionary.Values.ToList();
      }
      return ret;
    }

    /// <summary>
    /// Searches only when the dictionary has entries and either a name parameter is present or
    /// searchAllIfNoNameSearch is set. The name text is used as a case-insensitive regex with a
    /// one-second timeout. With no usable name, every value is returned.
    /// </summary>
    protected virtual List<TValue> GetListItemsByName(IDictionary<string, string> parameters, ref string extraTitleInfo, bool searchAllIfNoNameSearch = false)
    {
      List<TValue> listItems = null;

      string nameSearchText;
      // The non-short-circuit | makes TryGetValue run whenever the dictionary is non-empty, so
      // nameSearchText is definitely assigned inside the block; with ||, a true flag would skip
      // it.
      if (0 < CountDictionary && parameters.TryGetValue(MonitorParameterName, out nameSearchText) | searchAllIfNoNameSearch)
      {
        var hasNameSearch = _hasNameData && !string.IsNullOrEmpty(nameSearchText);

        // The search text is HTML-encoded because it is echoed into the page title.
        if (hasNameSearch) extraTitleInfo = string.Format(CultureInfo.InvariantCulture, ":name={0}", WebUtility.HtmlEncode(nameSearchText));

        try
        {
          // An invalid pattern throws here, before listItems is created, so the method returns
          // null; a timeout during matching leaves a partial list.
          var regex = hasNameSearch ? new Regex(nameSearchText, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)) : null;
          listItems = new List<TValue>();
          lock (_lockDictionary)
          {
            // The count is checked again under the lock because the dictionary may have been
            // swapped since the first check.
            if (0 < CountDictionary)
            {
              if (regex != null)
              {
                IName name;
                TValue item;
                string nameValue;
                foreach (var kvp in _dictionary)
                {
                  item = kvp.Value;
                  name = item as IName;

                  if (name != null)
                  {
                    // Items whose name is null are matched as an empty string; items without IName
                    // are skipped.
                    nameValue = name.Name ?? string.Empty;

                    if (regex.Match(nameValue).Success)
                      listItems.Add(item);
                  }
                }
              }
              else
              {
                listItems.AddRange(_dictionary.Values);
              }
            }
          }
        }
        catch (Exception)
        {
          // Pattern and timeout errors are swallowed except in unit test mode, where they
          // propagate.
          if (IsInUnitTestMode) throw;
        }
      }

      GetCustomMonitorResults(parameters, ref listItems, ref extraTitleInfo);

      return listItems;
    }

    /// <summary>
    /// Renders a search result list. Any format other than CSV and JSON, including XML, falls
    /// through to the HTML table. The HTML table shows the summary rows, a Count-Search row and,
    /// when there are items, one row per item with any extra subclass columns.
    /// </summary>
    protected virtual string GetMonitorContent(MonitorFormat format, IList<TValue> listItems)
    {
      switch (format)
      {
        case MonitorFormat.Html:
        default:
          var writerHtml = new HtmlWriter(DefaultConvertToByteArrayCapacity);

          var count = listItems.Count;

          writerHtml.Table().TableKeyValueHeader();
          writerHtml.Append(GetMonitorContentKeyValueRecords(format));
          writerHtml.TableKeyValueRecord("Count-Search", count);
          writerHtml.TableEnd();

          if (0 < count)
          {
            writerHtml.Hr();
            writerHtml.Table().Tr().Th("ID").Th("Name").Append(GetMonitorContentAdditionalHeaders(format)).TrEnd();

            for (int i = 0; i < count; i++)
            {
              var value = listItems[i];
              var nameMonitorInfo = value as IName;

              // Get an id column with a hyperlink pivoting into one monitor item.
              var id = value.Key.ToString();
              long idNumber;
              if (long.TryParse(id, out idNumber))
              {
                // make the anchor - it will look like this: <a href="http://localhost:8080/monitor?name=DNS&id=391">391</a>
                id = MonitorQuerySingleton.GetMonitorAnchor(this, idNumber, (string)null);
              }
              else
              {
                id = WebUtility.HtmlEncode(id);
              }

              // Get the Name data
              string name;
              // Items without IName show their ToString text; a null Name shows a non-breaking
              // space so the cell keeps its height.
              if (nameMonitorInfo == null)
                name = WebUtility.HtmlEncode(value.ToString());
              else
                name = nameMonitorInfo.Name != null ? WebUtility.HtmlEncode(nameMonitorInfo.Name) : "&nbsp;";

              writerHtml.Tr().Td(id).Td(name).Append(GetMonitorContentAdditionalContent(format, value)).TrEnd();
            }
            writerHtml.TableEnd();
          }
          return writerHtml.ToString();

        // CSV output writes the summary, then a separator line and one line per item when there
        // are items.
        case MonitorFormat.Csv:
          var writerCsv = new StringBuilder(DefaultConvertToByteArrayCapacity);
          count = listItems.Count;

          writerCsv.AppendLine("Key,Value");
          writerCsv.Append(GetMonitorContentKeyValueRecords(format));
          writerCsv.AppendLine($"Count-Search,{count:n0}");

          if (0 < count)
          {
            writerCsv.AppendLine("----------,----------");
            writerCsv.AppendLine($"ID,Name{GetMonitorContentAdditionalHeaders(format)}");

            for (int i = 0; i < count; i++)
            {
              var value = listItems[i];
              var name = value as IName;
              // Additional content is appended right after the name, so subclass values must
              // supply their own leading commas.
              writerCsv.AppendLine($"{value.Key},{(name != null ? name.Name : value.ToString())}{GetMonitorContentAdditionalContent(format, value)}");
            }
          }
          return writerCsv.ToString();

        case MonitorFormat.Json:
          // JSON serializes the whole list with no summary rows.
          return JsonObject.ToJson<TValue>(listItems, null, -1);
      }
    }

    /// <summary>
    /// Extra column headers; for CSV they are appended directly after "Name", so each must start
    /// with a comma, and they must line up with GetMonitorContentAdditionalContent.
    /// </summary>
    protected virtual string GetMonitorContentAdditionalHeaders(MonitorFormat format)
    {
      return string.Empty; // re-writable method
    }

    /// <summary>
    /// Extra cells for one item, matching the headers from GetMonitorContentAdditionalHeaders in
    /// count and order.
    /// </summary>
    protected virtual string GetMonitorContentAdditionalContent(MonitorFormat format, TValue item)
    {
      return string.Empty; // re-writable method
    }

    #endregion

    #region Unit Test Methods Not Intended For Production Use

    /// <summary>
    /// Replaces the dictionary under the lock, making the indexer, counts and searches work without
    /// any feed file.
    /// </summary>
    public virtual void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
    {
      lock (_lockDictionary)
      {
        _dictionary = dictionary;
      }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Adds a new record into the updated list (if UseConnection).
    /// </summary>
    protected void Add(TValue data)
    {
      // Rows added here are the ones DoWorkWriting filters and serializes; without a connection
      // the call does nothing.
      if (UseConnection) _list.Add(data);
    }

    /// <summary>
    /// Resetting the processed flag lets ProcessList run on the next filled list.
    /// </summary>
    protected void Clear()
    {
      if (UseConnection)
      {
        _list.Clear();
        _listWasProcessed = false;
      }
    }

    /// <summary>
    /// Called with the complete new dictionary before it is published, both by full loads and by
    /// rebuilds in UpdateDictionary.
    /// </summary>
    protected virtual void PreFinalizeDictionaryFull(IDictionary<TKey, TValue> dictionaryFull) { } // re-writable method

    /// <summary>
    /// Called for every insert or update candidate before the lock is taken, including rows later
    /// rejected as out of order; deletes do not call it.
    /// </summary>
    protected virtual void PreFinalizeDictionaryDeltaItem(TValue item) { } // re-writable method

    /// <summary>
    /// When the interval metric job exists, records the file size and record count (each only when
    /// positive) and the processing time in ms. Labels are MonitorName plus "_delta" or "_full" by
    /// CurrentIsDelta at call time. The base class always gets the metric too.
    /// </summary>
    protected override void AddCachedMetric(FeederMetric metric)
    {
      var metricJob = TimeIntervalMetricJob.Instance;

      if (metricJob != null)
      {
        var timestamp = metric.Timestamp;
        var label = $"{MonitorName}{(CurrentIsDelta ? "_delta" : "_full")}";

        if (0 < metric.FileSize)
        {
          metricJob.AddMetric(string.Format(TimeIntervalKeyBytesFormat, label), timestamp, 0, true, metric.FileSize, false, null, null, string.Format(TimeIntervalKeyBytesFormatDescription, label));
        }
        if (0 < metric.Count)
        {
          metricJob.AddMetric(string.Format(TimeIntervalKeyRecordsFormat, label), timestamp, 0, true, metric.Count, false, null, null, string.Format(TimeIntervalKeyRecordsFormatDescription, label));
        }

        metricJob.AddMetric(string.Format(TimeIntervalKeySpanMSecFormat, label), timestamp, 0, metric.IsSuccess, (long)metric.ProcessTime.TotalMilliseconds, false, null, null, string.Format(TimeIntervalKeySpanMSecFormatDescription, label));
      }

      base.AddCachedMetric(metric);
    }

    /// <summary>
    /// Inserts or updates one row during a delta merge. An absent key is inserted unless it was
    /// deleted without a date, or was deactivated at a date not earlier than this row's. A present
    /// key is replaced only when the row's date is strictly later. Everything else counts as out of
    /// order. It expects _dictionary to be non-null, which UpdateDictionary checks before merging.
    /// </summary>
    protected virtual void AddToDictionary(TKey key, TValue value, ref int countInserts, ref int countUpdates, ref int countOutOfOrder)
    {
      PreFinalizeDictionaryDeltaItem(value);

      lock (_lockDictionary)
      {
        TValue itemDictionary;
        // if there is a corresponding TValue it will return true
        // For unit tests it uses 1 process so this comes in 1 after another
        // first, The inserts from the file are recorded into the dictionary
        // second, The updates from the file are recorded into the dictionary

        var dateFile = GetChangeDate(value);
        if (!_dictionary.TryGetValue(key, out itemDictionary))
        {
          DateTime deletedDate;

          // Example: key 69 deactivated at 12:00; an insert dated 11:59 or 12:00 is counted out of
          // order, while one dated 12:01 is inserted.
          if (!SetDeletedRecords.Contains(key) && (!DictionaryDeactivatedRecords.TryGetValue(key, out deletedDate) || dateFile > deletedDate))
          {
            _dictionary.Add(key, value);
            countInserts++;
          }
          else
          {
            // This is a concurrency issue and it was sequenced after the delete.
            // Example: Delete item with id 69 and then the processes tries to process the insert for id 69.
            countOutOfOrder++;
          }
        }
        else
        {
          var dateDictionary = GetChangeDate(itemDictionary);
          // Equal dates are rejected, so applying the same delta twice changes nothing the second
          // time.
          if (dateFile > dateDictionary)
          {
            _dictionary[key] = value;
            countUpdates++;
          }
          else
          {
            // This is a concurrency issue and it was sequenced after a delete.
            // Example: Delete item with id 69 and then the processes tries to process the insert for id 69.
            countOutOfOrder++;
          }
        }
      }
    }

    /// <summary>
    /// Removes one key and remembers the deletion so a late insert cannot bring it back.
    /// countDeletes rises only when the key was actually present. A row dated DateTime.MinValue
    /// blocks the key until the next full read. Otherwise the latest deletion date is kept.
    /// </summary>
    protected virtual void RemoveFromDictionary(TKey key, TValue value, ref int countDeletes)
    {
      lock (_lockDictionary)
      {
        if (_dictionary.Remove(key))
          countDeletes++;

        var date = GetChangeDate(value);
        if (date.Equals(DateTime.MinValue))
        {
          SetDeletedRecords.Add(key);
        }
        else
        {
          DateTime dateTempDeletedRecords;
          if (DictionaryDeactivatedRecords.TryGetValue(key, out dateTempDeletedRecords))
            date = DateTimeUtility.Max(date, dateTempDeletedRecords);

          DictionaryDeactivatedRecords[key] = date;
        }
      }
    }

    /// <summary>
    /// Updates this object's dictionary with rows from the temp file.
    /// </summary>
    /// <param name="list">The values to update in the dictionary.</param>
    protected void UpdateDictionary(bool isDelta, List<TValue> list, ref int countInserts, ref int countUpdates, ref int countDeletes, ref int countOutOfOrder)
    {
      // Applies rows in place when this is a delta and a dictionary already exists. Otherwise it
      // builds a new dictionary from the rows alone and swaps it in. In-place merges lock per row,
      // so readers may see a delta that is only partly applied.
      var concurrent = false;
      TKey key;
      TValue item;
      IIsActive isActive;

      var count = list.Count;
      var index = 0;
      bool hasDictionary_IgnoreOOO;

      // Only the decision is locked; the merge loop below locks row by row inside AddToDictionary
      // and RemoveFromDictionary.
      lock (_lockDictionary) // syncronize the check/assignment portion of this method
      {
        hasDictionary_IgnoreOOO = _dictionary != null;
        if (isDelta & hasDictionary_IgnoreOOO) concurrent = true;
      }

      if (concurrent)
      {
        if (_hasIsActiveData)
        {
          for (; index < count; index++)
          {
            item = list[index];
            key = (TKey)item.Key;
            isActive = item as IIsActive;
            // An inactive row in a delta is a delete, carrying its change date into the deletion
            // tracking.
            if (isActive.IsActive)
              AddToDictionary(key, item, ref countInserts, ref countUpdates, ref countOutOfOrder);
            else
              RemoveFromDictionary(key, item, ref countDeletes);
          }
        }
        else
        {
          for (; index < count; index++)
          {
            item = list[index];
            key = (TKey)item.Key;
            AddToDictionary(key, item, ref countInserts, ref countUpdates, ref countOutOfOrder);
          }
        }
      }
      else
      {
        // This is to replace the entire dictionary - with only one assignment
        Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(Math.Max(17, (int)(1.5 * count)));
        while (index < count)
        {
          item = list[index];

          // Inactive rows are skipped, whether or not a dictionary existed before.
          if (_hasIsActiveData)
          {
            isActive = item as IIsActive;
            if (!isActive.IsActive) goto IncrementLoop; // ignore inactive
          }

          dictionary[(TKey)item.Key] = item;

        IncrementLoop:
          index++;
        }

        // The subclass hook runs before the swap, as in DoWorkReadingFull.
        PreFinalizeDictionaryFull(dictionary);

        lock (_lockDictionary)
        {
          _dictionary = dictionary;
        }
      }
    }

    #endregion

    #region Protected Abstract Methods

    /// <summary>
    /// Called by DoWorkWriting right after Clear; the rows it adds through Add become the list that
    /// is filtered and written.
    /// </summary>
    protected abstract void DoWorkWritingQuery();

    /// <summary>
    /// DateTime.MinValue means the row has no change date: ProcessList then always keeps it, and
    /// RemoveFromDictionary blocks its key until the next full read.
    /// </summary>
    protected abstract DateTime GetChangeDate(TValue value);

    /// <summary>
    /// Gets an item from the monitor.
    /// </summary>
    protected abstract object GetMonitorItem(long id);

    #endregion
  }
}
