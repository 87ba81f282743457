/*
 * Keeps an in-memory, key-indexed snapshot of records that one side writes to a binary file and
 * another reads back, and serves that snapshot to monitoring queries. On the writing side,
 * DoWorkWriting clears _list and lets the derived class fill it through DoWorkWritingQuery and
 * Add. It then serializes the list and can rebuild the dictionary from it. On the reading side,
 * DoWorkReading or DoWorkResilientReading deserialize the file, drop inactive records and run
 * PreFinalizeDictionaryFull, then swap the new dictionary in. In this class _dictionary is only
 * replaced whole and read under _lockDictionary; monitor requests find one record by id or filter
 * by a name regex, then render HTML, CSV, JSON or binary bytes.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Server.Feeder
{
    /// <summary>
    /// TValue must expose a Key that is cast to TKey, support binary reading and writing for
    /// BinaryFile, render itself for single-item monitor output, and have a parameterless
    /// constructor for the type probe in the constructor.
    /// </summary>
    public abstract class DictionaryFeederJob<TKey, TValue> : FeederJob, IMonitorQueryBinary, IMonitorQuery
        where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, new()
    {
        #region Constructor

        protected DictionaryFeederJob(bool useConnection, string fileName)
            : this(useConnection, false, fileName, null)
        { }
        protected DictionaryFeederJob(bool useConnection, string fileName, string dirName)
            : this(useConnection, false, fileName, dirName)
        { }
        protected DictionaryFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName)
            : this(useConnection, useConnectionWithDictionary, fileName, null)
        { }
        /// <summary>
        /// All other constructors funnel into this one; useConnectionWithDictionary defaults to
        /// false and dirName to null when omitted.
        /// </summary>
        protected DictionaryFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName)
            : base(useConnection, useConnectionWithDictionary, fileName, dirName)
        {
            // _list exists only for jobs that write, so Add and Clear skip it and CountList
            // reports 0 when useConnection is false.
            if (useConnection)
                _list = new List<TValue>();


            // A throwaway instance is probed once so the reading and search paths can branch on
            // IIsActive and IName support without testing every record.
            TValue data = new TValue();
            _hasIsActiveData = data is IIsActive;
            _hasNameData = data is IName;
        }

        #endregion Constructor


        #region Base class implementation requirements

        public abstract string MonitorName { get; }
        public abstract string MonitorDescription { get; }
        /// <summary>
        /// Both strings take one placeholder, giving a run-frequency parameter name and its
        /// description.
        /// </summary>
        protected const string ParameterRunFreqSecFormat = "RunFreqSec{0}";
        protected const string ParameterRunFreqSecFormatDescription = "Specifies the frequency for running the dictionary feed for the {0}.";
        /// <summary>
        /// Called by DoWorkWriting right after Clear; it is expected to populate _list through Add,
        /// which is then serialized.
        /// </summary>
        protected abstract void DoWorkWritingQuery();
        /// <summary>
        /// Callers cast the returned object to TValue, so it must be null or a TValue, otherwise
        /// the cast throws.
        /// </summary>
        protected abstract object GetMonitorItem(long id);

        #endregion Base class implementation requirements



        #region Properties

        /// <summary>
        /// Returns 0 until a dictionary has been published, so callers need not check for null.
        /// </summary>
        public int CountDictionary
        {
            get
            {
                lock (_lockDictionary)
                {
                    return _dictionary != null ? _dictionary.Count : 0;
                }
            }
        }

        /// <summary>
        /// Read without taking _lockDictionary, because _list is only touched by the writing path.
        /// </summary>
        public int CountList
        {
            get
            {
                return _list != null ? _list.Count : 0;
            }
        }


        /// <summary>
        /// When true, DoWorkWriting serializes even an empty list; when false, an empty query
        /// leaves the existing file untouched.
        /// </summary>
        protected bool ForceSerialization
        {
            get { return _forceSerialization; }
            set { _forceSerialization = value; }
        }
private bool _forceSerialization = false;

        /// <summary>
        /// True once the first feed has completed, or earlier as soon as any dictionary entry is
        /// present.
        /// </summary>
        public bool HasDataLoaded
        {
            get
            {
                return IsFirstFeedComplete || 0 < CountDictionary;
            }
        }


        /// <summary>
        /// Set from the constructor probe; when true, records whose IsActive is false are dropped
        /// while reading.
        /// </summary>
        protected bool HasIsActiveData
        {
            get { return _hasIsActiveData; }
            set { _hasIsActiveData = value; }
        }
private bool _hasIsActiveData = false;
/// <summary>
/// Enables regex filtering by name in GetListItemsByName; without it, a name parameter is ignored
/// and every item is returned.
/// </summary>
private bool _hasNameData = false;


        /// <summary>
        /// Writers report the pending list size, falling back to the dictionary when the list is
        /// empty. For example, with UseConnection, 0 list items and 500 dictionary entries, the
        /// result is 500. CountDictionary re-enters the same lock, which is allowed because C#
        /// locks are reentrant.
        /// </summary>
        public override int Count
        {
            get
            {
                var count = 0;

                lock (_lockDictionary)
                {
                    if (UseConnection)
                    {
                        count = CountList;
                        if (count == 0)
                            count = CountDictionary;
                    }
                    else
                        count = CountDictionary;
                }

                return count;
            }
        }

        #endregion Properties


        /// <summary>
        /// Returns null both for an unknown key and before any dictionary has been loaded.
        /// </summary>
        public TValue this[TKey index]
        {
            get
            {
                var data = (TValue)null;

                lock (_lockDictionary)
                {
                    _dictionary?.TryGetValue(index, out data);
                }

                return data;
            }
        }


        /// <summary>
        /// Guards every publish and read of _dictionary; readers see either the old or the new
        /// dictionary, never a partly built one.
        /// </summary>
        protected object _lockDictionary = new object();
        protected Dictionary<TKey, TValue> _dictionary;
        /// <summary>
        /// Filled by Add during DoWorkWritingQuery and serialized by DoWorkWriting; not protected
        /// by the lock.
        /// </summary>
        protected List<TValue> _list;

        #region IMonitorQuery implementation

        /// <summary>
        /// Parameters are only honoured when the job holds a dictionary, that is for readers or for
        /// writers with UseConnectionWithDictionary. An id lookup comes first, then a name search.
        /// For {id=42}, GetMonitorItem(42) runs; if it returns null, the name search runs instead.
        /// A missing, non-numeric or negative id skips the lookup.
        /// </summary>
        public virtual string GetMonitorResults(System.Collections.Generic.IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var format = MonitorFormat.Html;
            var parametersExist = 0 < (parameters != null ? parameters.Count : 0);
            var listItems = (List<TValue>)null;
            var id = 0L;
            var extraTitleInfo = (string)null;
            var item = (TValue)null;

            FeederJob.SetContentTypeHtml(responseContext);

            // Writers without a dictionary always fall through to the default summary, whatever
            // parameters were sent.
            if ((!UseConnection || UseConnectionWithDictionary) && parametersExist)
            {
                FeederJob.ParseParametersFormat(parameters, responseContext, ref format);

                //Searching by ID?                                                        
                if (parameters.TryGetValue(MonitorParameterId, out string strId)
                        && long.TryParse(strId, out id)
                        && 0 <= id)
                {
                    // The id parsed here is also passed on, so the page title can show which id
                    // was requested.
                    item = (TValue)GetMonitorItem(id);
                }

                //If didn't find by ID, search by name and other parameters
                if (item == null && !PreventDefaultSearching)
                    listItems = GetListItemsByName(parameters, ref extraTitleInfo, FeederJob.IsFormatBinaryOrJson(format));
            }

            // With item and listItems both null, the text builder renders the default feeder
            // content instead of search results.
            return GetMonitorResultsText(parameters: parameters, format: format, item: item, listItems: listItems, id: id, extraTitleInfo: extraTitleInfo);
        }

        /// <summary>
        /// Mirrors GetMonitorResults, but returns bytes. Only a binary format with a found item or
        /// list yields serialized records; every other case returns the UTF-8 text of the HTML, CSV
        /// or JSON rendering.
        /// </summary>
        public virtual byte[] GetMonitorResultsBinary(System.Collections.Generic.IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var data = (byte[])null; //response data
            var isContent = false; //local var to make it easier to follow the logic based on "found something"
            var parametersExist = 0 < (parameters != null ? parameters.Count : 0);
            var listItems = (List<TValue>)null;
            var id = 0L;
            var format = MonitorFormat.Html;
            var extraTitleInfo = (string)null;
            var item = (TValue)null;

            FeederJob.SetContentTypeHtml(responseContext);

            if ((!UseConnection || UseConnectionWithDictionary) && parametersExist)
            {
                FeederJob.ParseParametersFormat(parameters, responseContext, ref format);

                //Searching by ID?                                                        
                if (parameters.TryGetValue(MonitorParameterId, out string strId)
                        && long.TryParse(strId, out id)
                        && 0 <= id)
                {
                    item = (TValue)GetMonitorItem(id);
                }

                //If didn't find by ID, search by name and other parameters
                if (item == null && !PreventDefaultSearching)
                    listItems = GetListItemsByName(parameters, ref extraTitleInfo, FeederJob.IsFormatBinaryOrJson(format));

                // Any non-null list counts as content, even an empty one from a search that
                // matched nothing.
                isContent = item != null || listItems != null;
            }

            if (!FeederJob.IsFormatBinary(format)
                || !isContent)
            {
                // When nothing was found, GetMonitorResults is called, which parses the parameters
                // and repeats the lookup before rendering the default page.
                var results = isContent ? GetMonitorResultsText(parameters: parameters, format: format, item: item, listItems: listItems, id: id, extraTitleInfo: extraTitleInfo) : GetMonitorResults(parameters: parameters, responseContext: responseContext);

                data = Encoding.UTF8.GetBytes(results);
            }
            else
            {
                // The buffer capacity scales with the number of records; for example, 10 items ask
                // for ten times DefaultConvertToByteArrayCapacity.
                if (item != null)
                    data = BinaryFileUtility.ConvertToByteArray(item, DefaultConvertToByteArrayCapacity);
                else
                    data = BinaryFileUtility.ConvertToByteArray(listItems, DefaultConvertToByteArrayCapacity * listItems.Count);

                // Compression is applied only after serialization and only for BinaryCompressed;
                // plain Binary is returned uncompressed.
                if (format == MonitorFormat.BinaryCompressed)
                    data = CompressionUtility.Compress(data);
            }

            return data;
        }

        /// <summary>
        /// Renders either search results (one item or a list) or the default feeder content. The
        /// title and closing tags are added only for HTML. For an id hit, the title is the monitor
        /// anchor followed by ":" + MonitorParameterId + "=" + id; a list hit appends
        /// extraTitleInfo instead.
        /// </summary>
        private string GetMonitorResultsText(System.Collections.Generic.IDictionary<string, string> parameters, MonitorFormat format = MonitorFormat.Html, TValue item = null, List<TValue> listItems = null, long id = 0L, string extraTitleInfo = null)
        {
            var html = new HtmlWriter();
            var parametersExist = 0 < (parameters != null ? parameters.Count : 0);
            var isHtml = format == MonitorFormat.Html;

            if (item != null || listItems != null)
            {
                if (isHtml)
                    html.Append(
                        MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorQuerySingleton.GetMonitorAnchor(this) + (item != null ? ":" + MonitorParameterId + "=" + id : extraTitleInfo))
                    );

                if (item != null)
                    html.Append(
                        MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, item)
                    );
                else
                    html.Append(
                        GetMonitorContent(format, listItems)
                    );
            }
            else                                                    
            {
                //Get the default content for the feeder                                                
                var content = parametersExist ? GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo) : GetMonitorContent(format);

                // An empty extraTitleInfo yields the plain MonitorName as the title; otherwise the
                // anchor plus the extra information is used.
                if (isHtml)
                    html.Append(
                        MonitorQuerySingleton.GetMonitorResultsTitle(format, string.IsNullOrEmpty(extraTitleInfo) ? MonitorName : MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + extraTitleInfo)
                    );

                html.Append(content);
            }

            // Closes the body and document only for HTML, because CSV and JSON output carries no
            // markup wrapper.
            if (isHtml)
                html.BodyEndHtmlEnd();

            return html.ToString();
        }


        /// <summary>
        /// Builds the summary table of count plus extra key/value records from the base class. The
        /// search form is shown only when there is data and default searching is allowed, followed
        /// by the cached metrics.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter(DefaultConvertToByteArrayCapacity);
            var count = Count;

            html.Table()
                    .TableKeyValueHeader()
                    .TableKeyValueRecord("Count", count.ToString("n0"))
                    .Append(GetMonitorContentKeyValueRecords(format))
                .TableEnd()
                .Hr();

            if (0 < count && !PreventDefaultSearching)
                html.Append(CreateSearchSection());

            GetMonitorContentCachedMetrics(format, html, null);

            return html.ToString();
        }

        #endregion IMonitorQuery implementation

        #region Cached Metrics

        /// <summary>
        /// Forwards each feed metric to the shared time-interval metric job before the base class
        /// caches it. File size and record count are recorded only when positive, while the
        /// processing time is always recorded, carrying the metric's success flag. With no metric
        /// job instance, only the base call runs.
        /// </summary>
        protected override void AddCachedMetric(FeederMetric metric)
        {
            var jobMetric = TimeIntervalMetricJob.Instance;

            if (jobMetric != null)
            {
                var now = metric.Timestamp;

                if (0 < metric.FileSize)
                {
                    jobMetric.AddMetric(string.Format(TimeIntervalKeyBytesFormat, MonitorName), now: now, isPerSec: false, isSuccess: true, value: metric.FileSize, description: string.Format(TimeIntervalKeyBytesFormatDescription, MonitorName));
                }

                if (0 < metric.Count)
                {
                    jobMetric.AddMetric(string.Format(TimeIntervalKeyRecordsFormat, MonitorName), now: now, isPerSec: false, isSuccess: true, value: metric.Count, description: string.Format(TimeIntervalKeyRecordsFormatDescription, MonitorName));
                }

                jobMetric.AddMetric(string.Format(TimeIntervalKeySpanMSecFormat, MonitorName), now: now, isPerSec: false, isSuccess: metric.IsSuccess, value: (long)metric.ProcessTime.TotalMilliseconds, description: string.Format(TimeIntervalKeySpanMSecFormatDescription, MonitorName));
            }

            base.AddCachedMetric(metric);
        }

        #endregion


        #region Work method implementations

        protected bool DoWorkResilientReading()
        {
            // Writers with a connection read back their own output file; pure readers read the
            // working file.
            var fileName = UseConnection ? DirectoryOutputFileName : DirectoryWorkingFileName;

            if (!System.IO.File.Exists(fileName))
            {
                // Only on the first read of a connection job is the newest working file tried as a
                // fallback; later misses return false and keep the current dictionary.
                if (UseConnection && IsFirstReadIteration)
                {
                    fileName = GetMostRecentWorkingFile();
                    if (!System.IO.File.Exists(fileName))
                        return false;
                }
                else
                {
                    //this is not the first time, which means that the local file is name just as the producer's file, but doesn't exit
                    return false;
                }
            }

            var log = Log;
            var logger = new LoggerTimer(log, "file=" + fileName);
            var header = CreateHeader();

            var list = (List<TValue>)null;
            var useBackup = false;
            // The backup is expected next to the primary under the same name with ".bak" appended.
            var backupFileName = fileName + ".bak";
            try
            {
                BinaryFile.Deserialize(fileName, header, ref list, IsCompressed, log, sleepMSecWhenAnotherProcessControlsFile: SleepMSecWhenAnotherProcessControlsFile);
            }
            catch (Exception ex)
            {
                if (System.IO.File.Exists(backupFileName))
                {
                    Log?.Warn(Logger.GetExceptionMessage(ex, " (File corruption detected for \"" + fileName + "\", attempting to recover missing items from backup file.)"));
                    useBackup = true;
                }
                else
                {
                    Log?.Error(Logger.GetExceptionMessage(ex, " (File corruption detected for \"" + fileName + "\" and backup file doesn't exist.)"));
                    return false;
                }
            }
            // The capacity is roughly twice the primary count, leaving room for items merged from
            // the backup.
            var dictionary = new Dictionary<TKey, TValue>(1 + (int)(2 * list.SafeCount()));

            TKey key;
            IIsActive data;
            if (list != null)
            {
                foreach (var item in list)
                {
                    key = (TKey)item.Key;
                    data = item as IIsActive;
                    // Inactive records are left out, so lookups only see active ones; a repeated
                    // key keeps the later item.
                    if (!_hasIsActiveData || data.IsActive)
                        dictionary[key] = item;
                }
            }

            if (useBackup)
            {
                var backupList = (List<TValue>)null;
                try
                {
                    BinaryFile.Deserialize(backupFileName, header, ref backupList, IsCompressed, log, sleepMSecWhenAnotherProcessControlsFile: SleepMSecWhenAnotherProcessControlsFile);
                }
                catch (Exception ex)
                {
                    Log?.Error(Logger.GetExceptionMessage(ex, " (File corruptions detected in both the primary and backup files \"" + backupFileName + "\".)"));
                }

                if (backupList != null)
                {
                    foreach (var item in backupList)
                    {
                        key = (TKey)item.Key;
                        // Only keys missing from the primary are taken, so stale backup copies
                        // never overwrite primary records.
                        if (!dictionary.ContainsKey(key))
                        {
                            data = item as IIsActive;
                            if (!_hasIsActiveData || data.IsActive)
                                dictionary[key] = item;
                        }
                    }
                }
            }

            // The hook runs on the new dictionary before publication, so readers never observe it
            // half prepared.
            PreFinalizeDictionaryFull(dictionary);

            lock (_lockDictionary)
            {
                this._dictionary = dictionary;
            }

            // The counter is read after the swap, so the log reports the size of the newly
            // published dictionary.
            logger.Counter = CountDictionary;
            logger.Stop();

            return true;
        }


        /// <summary>
        /// No-op by default. The reading paths call it with the fresh dictionary before publishing
        /// it, while SetDictionaryForUnitTest calls it after publishing.
        /// </summary>
        protected virtual void PreFinalizeDictionaryFull(System.Collections.Generic.IDictionary<TKey, TValue> dicitonaryNew)
        {
        }

        /// <summary>
        /// Loads the file without backup recovery; an exception from Deserialize leaves the current
        /// dictionary in place and propagates. The new dictionary replaces the old one under the
        /// lock.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var fileName = UseConnection ? DirectoryOutputFileName : DirectoryWorkingFileName;

            if (!System.IO.File.Exists(fileName))
            {
                if (UseConnection && IsFirstReadIteration)
                {
                    fileName = GetMostRecentWorkingFile();
                    if (!System.IO.File.Exists(fileName))
                        return false;
                }
                else
                {
                    //this is not the first time, which means that the local file is name just as the producer's file, but doesn't exit
                    return false;
                }
            }

            var log = Log;
            var logger = new LoggerTimer(log, "file=" + fileName);
            var header = CreateHeader();
            var list = (List<TValue>)null;
            var dictionary = (Dictionary<TKey, TValue>)null;

            // Records with an IsActive flag must be read as a list and filtered; others
            // deserialize straight into a dictionary.
            if (_hasIsActiveData)
            {
                BinaryFile.Deserialize(fileName, header, ref list, IsCompressed, log, sleepMSecWhenAnotherProcessControlsFile: SleepMSecWhenAnotherProcessControlsFile);
                // The capacity is 1 plus 1.5 times the count; for example, 100 records give 151.
                dictionary = new Dictionary<TKey, TValue>(1 + (int)(1.5 * list.Count));

                TKey key;
                IIsActive data;
                foreach (var item in list)
                {
                    key = (TKey)item.Key;
                    data = item as IIsActive;
                    if (data.IsActive)
                        dictionary[key] = item;
                }
            }
            else
            {
                BinaryFile.Deserialize(fileName, header, ref dictionary, IsCompressed, log, sleepMSecWhenAnotherProcessControlsFile: SleepMSecWhenAnotherProcessControlsFile);
            }

            PreFinalizeDictionaryFull(dictionary);

            lock (_lockDictionary)
            {
                this._dictionary = dictionary;
            }

            logger.Counter = CountDictionary;
            logger.Stop();

            return true;
        }


        /// <summary>
        /// Requires a job built with useConnection, since _list is only allocated then. The order
        /// matters: Clear, then the derived query, then serialization, then an optional dictionary
        /// rebuild, so the file and the cache come from the same list. An empty result is written
        /// only when ForceSerialization is set.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            var fileName = DirectoryOutputFileName;
            var log = Log;
            var logger = new LoggerTimer(log, "file=" + fileName);

            Clear();

            //call the get list in derived class
            DoWorkWritingQuery();

            var countItems = _list.Count;

            // serialize if anything in the list; or, if been told to force serialization of empty list
            var executed = 0 < countItems || ForceSerialization;

            if (executed)
            {
                var header = CreateHeader();
                // Only headers derived from BaseFileHeader carry a record count to stamp.
                if (header is BaseFileHeader header2)
                    header2.Count = countItems;

                BinaryFile.Serialize(fileName, header, _list, IsCompressed, log);
            }

            //Every time we write to the binary file, also update the in memory cache
            if (UseConnectionWithDictionary)
            {
                // if nothing serialized, and HasIsTimeToDoFullFeedBeenCalled has been called (e.g. used within the GetMonitorResult method, then skip "insert into the dictionary")                
                if (!((!executed && HasIsTimeToDoFullFeedBeenCalled) && !HasIsTimeToDoFullFeed))
                {
                    // Rebuilt from the same list that was written, with no IsActive filtering; a
                    // duplicate key keeps the last item. The rebuild is skipped only when nothing
                    // was written, HasIsTimeToDoFullFeedBeenCalled is true and
                    // HasIsTimeToDoFullFeed is false; in that case the previous dictionary is
                    // kept.
                    var dictionary = new Dictionary<TKey, TValue>(1 + (int)(1.5 * countItems));
                    foreach (var key in _list)
                    {
                        dictionary[(TKey)key.Key] = key;
                    }

                    lock (_lockDictionary)
                    {
                        this._dictionary = dictionary;
                    }
                }
            }


            // The flag is reset so the next write decides the rebuild afresh.
            HasIsTimeToDoFullFeedBeenCalled = false;
            logger.Counter = countItems;
            logger.Stop();

            return true;
        }

        /// <summary>
        /// Ignored for jobs without a connection, because they have no list to collect into.
        /// </summary>
        protected virtual void Add(TValue data)
        {
            if (UseConnection)
                _list.Add(data);
        }

        protected virtual void Clear()
        {
            if (UseConnection)
                _list.Clear();
        }

        /// <summary>
        /// Hook run at the end of every name search, even when no search happened and listItems is
        /// null, so a derived class can supply or replace the results and the title suffix.
        /// </summary>
        protected virtual void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<TValue> listItems, ref string extraTitleInfo)
        {
        }


        /// <summary>
        /// The default ignores the parameters and renders the standard summary.
        /// </summary>
        public virtual string GetMonitorContentWithParameters(MonitorFormat format, System.Collections.Generic.IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            return GetMonitorContent(format);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate freely; returns null before
        /// any dictionary is loaded.
        /// </summary>
        public TKey[] GetDictionaryKeys()
        {
            TKey[] keys = null;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                    keys = _dictionary.Keys.ToArray();
            }

            return keys;
        }

        /// <summary>
        /// Returns a copied list taken under the lock, or null before any dictionary is loaded.
        /// </summary>
        public List<TValue> GetDictionaryValuesList()
        {
            List<TValue> values = null;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                    values = _dictionary.Values.ToList();
            }

            return values;
        }

        /// <summary>
        /// Returns null when the dictionary is empty, or when there is no name parameter and
        /// searchAllIfNoNameSearch is false. The non-short-circuit | always runs TryGetValue, so
        /// name is set even when searchAll alone passes. The regex is case-insensitive: "^ab"
        /// matches "Abc" but not "cab". Regex errors or timeouts are swallowed, leaving the results
        /// null or partly filled.
        /// </summary>
        protected List<TValue> GetListItemsByName(System.Collections.Generic.IDictionary<string, string> parameters, ref string extraTitleInfo, bool searchAllIfNoNameSearch = false)
        {
            var filteredlist = (List<TValue>)null;

            if (0 < CountDictionary && parameters.TryGetValue(MonitorParameterName, out string name) | searchAllIfNoNameSearch)
            {
                // Without IName support or with an empty name, no regex is built and every
                // dictionary value is returned.
                var useName = _hasNameData && !string.IsNullOrEmpty(name);

                if (useName)
                    extraTitleInfo = ":name=" + System.Net.WebUtility.HtmlEncode(name);

                try
                {
                    // The one-second timeout raises RegexMatchTimeoutException during matching,
                    // which the empty catch below absorbs.
                    var regex = useName ? new Regex(name, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)) : null; //http://stackoverflow.com/questions/325527/c-regex-case-insensitive-search     

                    filteredlist = new List<TValue>();
                    lock (_lockDictionary)
                    {
                        if (regex != null)
                        {
                            IName iname;
                            TValue item;
                            string itemName;
                            foreach (var kvp in _dictionary)
                            {
                                item = kvp.Value;
                                // Items that do not implement IName can never match a name pattern
                                // and are left out.
                                iname = item as IName;
                                if (iname != null)
                                {
                                    itemName = iname.Name ?? string.Empty;
                                    if (regex.Match(itemName).Success)
                                        filteredlist.Add(item);
                                }
                            }
                        }
                        else
                        {
                            filteredlist.AddRange(_dictionary.Values);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            GetCustomMonitorResults(parameters, ref filteredlist, ref extraTitleInfo);

            return filteredlist;
        }

        /// <summary>
        /// Renders a search result list. Html and any unlisted format share the HTML table; Csv
        /// gives key/value lines plus rows; Json serializes only the items, with no counts.
        /// </summary>
        protected string GetMonitorContent(MonitorFormat format, IList<TValue> listItems)
        {
            switch (format)
            {
                case MonitorFormat.Html:
                default:
                    {
                        var html = new HtmlWriter(DefaultConvertToByteArrayCapacity);
                        var countItems = listItems.Count;

                        html.Table()
                                .TableKeyValueHeader();
                        // Count shows the whole dictionary, while Count-Search shows how many
                        // items matched.
                        html.TableKeyValueRecord("Count", CountDictionary);
                        html.TableKeyValueRecord("Count-Search", countItems);
                        html.TableEnd();

                        var key = (string)null;
                        var item = (TValue)null;
                        var name = (IName)null;
                        var itemName = (string)null;
                        var id = 0L;
                        if (0 < countItems)
                        {
                            html.Hr();
                            html.Table().Tr()
                                .Th("ID").Th("Name")
                                .Append(GetMonitorContentAdditionalHeaders(format))
                                .TrEnd();
                            for (var i = 0; i <  countItems; ++i)
                            {
                                item = listItems[i];
                                name = item as IName;

                                key = item.Key.ToString();
                                // Numeric keys become monitor anchor links; for example, key 42
                                // links to that item, while a key "abc" stays plain text.
                                if (long.TryParse(key, out id))
                                    key = MonitorQuerySingleton.GetMonitorAnchor(this, id);

                                html.Tr()
                                    .Td(key)
                                    .Td(name != null ? (name.Name ?? "&nbsp;") : item.ToString())
                                    .Append(GetMonitorContentAdditionalContent(format, item))
                                    .TrEnd();
                                ;
                            }
                            html.TableEnd();
                        }
                        return html.ToString();
                    }

                case MonitorFormat.Csv:
                    {
                        var csv = new StringBuilder(DefaultConvertToByteArrayCapacity);
                        var countItems = listItems.Count;

                        csv.AppendLine("Key,Value");
                        csv.Append(GetMonitorContentKeyValueRecords(format));
                        csv.AppendLine($"Count-Search,{countItems:n0}");

                        if (0 < countItems)
                        {
                            csv.AppendLine("----------,----------");
                            csv.AppendLine($"ID,Name{GetMonitorContentAdditionalHeaders(format)}");
                            for (var i = 0; i < countItems; ++i)
                            {
                                var item = listItems[i];
                                var name = item as IName;

                                // The additional content is appended right after the name, so
                                // overrides must supply their own leading commas.
                                csv.AppendLine($"{item.Key},{(name != null ? name.Name : item.ToString())}{GetMonitorContentAdditionalContent(format, item)}");
                            }
                        }

                        return csv.ToString();
                    }

                case MonitorFormat.Json:
                    {
                        return MivoRia.Common.Core.IO.JsonObject.ToJson(listItems);
                    }
            }
        }

        /// <summary>
        /// In CSV output this string is appended directly after "ID,Name", so each extra column
        /// needs a leading comma; in HTML it should contain header cells.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return string.Empty;
        }

        /// <summary>
        /// Must produce the same number of columns as GetMonitorContentAdditionalHeaders for the
        /// same format, or the rows misalign.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalContent(MonitorFormat format, TValue item)
        {
            return string.Empty;
        }

        #endregion Work method implementations

        #region test/unittest methods

        /// <summary>
        /// Publishes the supplied dictionary and then runs PreFinalizeDictionaryFull, unlike the
        /// reading paths, which prepare before publishing.
        /// </summary>
        public virtual void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
        {
            lock (_lockDictionary)
            {
                this._dictionary = dictionary;
            }

            PreFinalizeDictionaryFull(dictionary);
        }

        #endregion

    }
}
