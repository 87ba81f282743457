/*
 * Keeps a keyed in-memory dictionary of TValue records and shows it on a monitoring page as HTML,
 * CSV, JSON or binary. A job with a connection runs the subclass query through Clear,
 * DoWorkWritingQuery and Add to fill _list, writes that list to the output file, and may rebuild
 * the dictionary from it. A job without a connection loads the dictionary from the file in
 * DoWorkReading or DoWorkResilientReading. Each load builds a new dictionary, passes it to
 * PreFinalizeDictionaryFull, then swaps it in under _lockDictionary. Monitor requests can look up
 * one item by id or search the dictionary by name.
 */
using System;
using System.Collections.Generic;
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
    public abstract class DictionaryFeederJob<TKey, TValue> : FeederJob, IMonitorQueryBinary, IMonitorQuery
        where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, new ()
    {
        #region Properties

        #region Implementations
        /// <summary>
        /// Used as the display title and as the {0} argument of every time-interval metric key and
        /// description built in AddCachedMetric.
        /// </summary>
        public abstract string MonitorName { get; }

        public abstract string MonitorDescription { get; }

        /// <summary>
        /// Called by DoWorkWriting right after Clear; it is expected to fill _list through Add, and
        /// whatever _list holds afterwards is what gets serialized.
        /// </summary>
        protected abstract void DoWorkWritingQuery();

        /// <summary>
        /// Receives only non-negative ids parsed from the monitor parameters. The result is cast to
        /// TValue, so it must return a TValue or null; any other type throws InvalidCastException
        /// in the callers.
        /// </summary>
        protected abstract object GetMonitorItem(long id);
        #endregion //Implementations

        /// <summary>
        /// Takes the lock because the reading and writing paths replace _dictionary under it;
        /// returns 0 until a dictionary has been published.
        /// </summary>
        public int CountDictionary
        {
            get
            {
                lock (_lockDictionary)
                {
                    return _dictionary?.Count ?? 0;
                }
            }
        }

        public int CountList => _list?.Count ?? 0;

        /// <summary>
        /// When true, DoWorkWriting serializes even an empty query result, which overwrites the
        /// previous output file with zero records.
        /// </summary>
        protected bool ForceSerialization { get; set; } = false;

        /// <summary>
        /// True once the first feed has completed, even if it produced no records, or whenever the
        /// current dictionary holds at least one entry.
        /// </summary>
        public bool HasDataLoaded => IsFirstFeedComplete || 0 < CountDictionary;

        /// <summary>
        /// Starts from the constructor probe; when true, the reading paths keep only records whose
        /// IsActive is true.
        /// </summary>
        protected bool HasIsActiveData
        {
            get { return _hasIsActiveData; }
            set { _hasIsActiveData = value; }
        }

        #endregion //Properties

        #region Object Management
        /// <summary>
        /// Each shorter constructor chains to the four-argument one, with
        /// useConnectionWithDictionary defaulting to false and dirName to null.
        /// </summary>
        protected DictionaryFeederJob(bool useConnection, string fileName) : this(useConnection, false, fileName, null) { }

        protected DictionaryFeederJob(bool useConnection, string fileName, string dirName) : this(useConnection, false, fileName, dirName) { }

        protected DictionaryFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName) : this(useConnection, useConnectionWithDictionary, fileName, null) { }

        /// <summary>
        /// Builds a throwaway TValue to learn whether the record type implements IIsActive and
        /// IName. Because the check runs on the exact type TValue, later "as" casts on any record
        /// succeed whenever the matching flag is true.
        /// </summary>
        protected DictionaryFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName) : base(useConnection, useConnectionWithDictionary, fileName, dirName)
        {
            // _list exists only for jobs with a connection; Add and Clear check UseConnection, and
            // DoWorkWriting reads _list directly.
            if (useConnection) _list = new List<TValue>();

            TValue tempValueCheck = new TValue();
            _hasIsActiveData = tempValueCheck is IIsActive;
            _hasNameData = tempValueCheck is IName;
        }

        /// <summary>
        /// Returns null both for a missing key and before any dictionary has been loaded, because
        /// TValue is a reference type.
        /// </summary>
        public TValue this[TKey index]
        {
            get
            {
                TValue item = default(TValue);

                lock (_lockDictionary)
                {
                    _dictionary?.TryGetValue(index, out item);
                }
                return item;
            }
        }

        /// <summary>
        /// For a job with a connection, this reports the last query result size and falls back to
        /// the dictionary size when that list is empty, for example when the process only loaded
        /// from a file. Taking the lock again inside CountDictionary is allowed because C# locks
        /// are reentrant.
        /// </summary>
        public override int Count
        {
            get
            {
                int count = 0;

                lock (_lockDictionary)
                {
                    if (UseConnection)
                    {
                        count = CountList;

                        if (0 == count)
                            count = CountDictionary;
                    }
                    else
                    {
                        count = CountDictionary;
                    }
                }

                return count;
            }
        }
        #endregion //Object Management

        #region Monitor Support

        #region Constants
        /// <summary>
        /// The {0} placeholder is filled with a name, so "Orders" gives "RunFreqSecOrders".
        /// </summary>
        protected const string ParameterRunFreqSecFormat = "RunFreqSec{0}";

        protected const string ParameterRunFreqSecFormatDescription = "Specifies the frequency for running the dictionary feed for the {0}.";
        #endregion //Constants

        /// <summary>
        /// Parameters are examined only when the job keeps a dictionary (no connection, or a
        /// connection with a dictionary); otherwise the summary page is rendered. An id lookup
        /// comes first, and a name search runs only when that lookup returns nothing. For binary or
        /// JSON formats, the search returns every item even without a name parameter.
        /// </summary>
        public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            MonitorFormat format = MonitorFormat.Html;
            bool hasParameters = 0 < parameters?.Count;

            List<TValue> listItems = null;

            long id = 0;

            string extraTitleInfo = null;

            TValue item = default(TValue);

            SetContentTypeHtml(responseContext);

            if ((!UseConnection || UseConnectionWithDictionary) && hasParameters)
            {
                ParseParametersFormat(parameters, responseContext, ref format);

                string idString;
                if (parameters.TryGetValue(MonitorParameterId, out idString) &&
                    long.TryParse(idString, out id) &&
                    !(0 > id))
                {
                    item = (TValue)GetMonitorItem(id);
                }

                if (default(TValue) == item && !PreventDefaultSearching)
                    listItems = GetListItemsByName(parameters, ref extraTitleInfo,  IsFormatBinaryOrJson(format));
            }

            string content = GetMonitorResultsText(parameters, format, item, listItems, id, extraTitleInfo);

            return content;
        }

        /// <summary>
        /// Picks item and list the same way GetMonitorResults does. Raw bytes are produced only for
        /// a binary format that found a result; every other case returns the text output encoded as
        /// UTF-8.
        /// </summary>
        public virtual byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            byte[] buffer;
            bool useTextInstead = false;
            bool hasParameters = 0 < parameters?.Count;

            List<TValue> listItems = null;

            long id = 0;
            MonitorFormat format = MonitorFormat.Html;
            string extraTitleInfo = null;

            TValue item = default(TValue);

            SetContentTypeHtml(responseContext);

            if ((!UseConnection || UseConnectionWithDictionary) && hasParameters)
            {
                ParseParametersFormat(parameters, responseContext, ref format);
                string idString;
                if (parameters.TryGetValue(MonitorParameterId, out idString) &&
                    long.TryParse(idString, out id) &&
                    !(0 > id))
                {
                    item = (TValue)GetMonitorItem(id);
                }

                if (default(TValue) == item && !PreventDefaultSearching)
                    listItems = GetListItemsByName(parameters, ref extraTitleInfo, IsFormatBinaryOrJson(format));

                // Despite its name, this flag is true when an id lookup or a search produced a
                // result, and it then selects the serialized-result branch for binary formats.
                useTextInstead = default(TValue) != item || null != listItems;
            }

            if(!IsFormatBinary(format) || !useTextInstead)
            {
                string content = useTextInstead ?
                    GetMonitorResultsText(parameters, format, item, listItems, id, extraTitleInfo) :
                    GetMonitorResults(parameters, responseContext);
                buffer = Encoding.UTF8.GetBytes(content);
            }
            else
            {
                if (default(TValue) != item)
                    buffer = BinaryFileUtility.ConvertToByteArray(item, DefaultConvertToByteArrayCapacity);
                else
                    buffer = BinaryFileUtility.ConvertToByteArray(listItems, DefaultConvertToByteArrayCapacity * listItems.Count);

                if (MonitorFormat.BinaryAlwaysCompress == format)
                    buffer = CompressionUtility.Compress(buffer);
            }

            return buffer;
        }

        /// <summary>
        /// Only the Html format gets a title and the closing body and html tags; CSV and JSON
        /// content is returned without that wrapping.
        /// </summary>
        private string GetMonitorResultsText(
            IDictionary<string, string> parameters,
            MonitorFormat format = MonitorFormat.Html,
            TValue item = default(TValue),
            List<TValue> listItems = null,
            long id = 0,
            string extraTitleInfo = null)
        {
            HtmlWriter writer = new HtmlWriter();

            bool hasParameters = 0 < parameters?.Count;
            bool isTextFormat = MonitorFormat.Html == format;

            if (default(TValue) != item || null != listItems)
            {
                if (isTextFormat)
                {
                    // For an id lookup the title suffix is built from the id, so id 42 gives ":" +
                    // MonitorParameterId + "=42"; for a search it is the text that
                    // GetListItemsByName stored, such as ":name=abc".
                    string title = item != default(TValue) ? $":{MonitorParameterId}={id}" : extraTitleInfo;
                    writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorQuerySingleton.GetMonitorAnchor(this) + title));
                }

                if (default(TValue) != item)
                    writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, item));
                else
                    writer.Append(GetMonitorContent(format, listItems));
            }
            else
            {
                // The content is built before the title because GetMonitorContentWithParameters
                // can set extraTitleInfo through its ref parameter, and that value decides the
                // title below.
                string content = hasParameters ?
                    GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo) :
                    GetMonitorContent(format);

                if (isTextFormat)
                {
                    // Without extra info the plain MonitorName is the title; otherwise it becomes
                    // the monitor anchor followed by ":" and the extra text.
                    string title = string.IsNullOrEmpty(extraTitleInfo) ? MonitorName : MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + extraTitleInfo;
                    writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, title));
                }

                writer.Append(content);
            }

            if (isTextFormat)
                writer.BodyEndHtmlEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Always renders an HTML summary table whatever the format: the Count row, subclass
        /// key-value rows, then a search form only when there is data and searching is allowed,
        /// then the cached metrics. With a culture that groups by commas, a count of 12345 shows as
        /// "12,345".
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter(DefaultConvertToByteArrayCapacity);
            int countDictionary = Count;

            writer.
                Table().
                TableKeyValueHeader().
                TableKeyValueRecord("Count", countDictionary.ToString("n0")).
                Append(GetMonitorContentKeyValueRecords(format)).
                TableEnd().
                Hr();

            if (0 < countDictionary && !PreventDefaultSearching)
                writer.Append(CreateSearchSection());

            GetMonitorContentCachedMetrics(format, writer);
            return writer.ToString();
        }
        #endregion //Monitor Support

        #region Metric Management
        /// <summary>
        /// Adds up to three time-interval metrics before handing the metric to the base class,
        /// which runs whether or not a metric job exists. The bytes and record metrics are skipped
        /// when their values are zero, while the duration metric is always recorded and carries the
        /// success flag.
        /// </summary>
        protected override void AddCachedMetric(FeederMetric metric)
        {
            var metricJob = TimeIntervalMetricJob.Instance;
            if (null != metricJob)
            {
                DateTime metricDate = metric.Timestamp;

                if (0 < metric.FileSize)
                {
                    metricJob.AddMetric(string.Format(TimeIntervalKeyBytesFormat, MonitorName),
                        metricDate,
                        0,
                        true,
                        metric.FileSize,
                        false,
                        description: string.Format(TimeIntervalKeyBytesFormatDescription, MonitorName));
                }

                if (0 < metric.Count)
                {
                    metricJob.AddMetric(string.Format(TimeIntervalKeyRecordsFormat, MonitorName),
                        metricDate,
                        0,
                        true,
                        metric.Count,
                        false,
                        description: string.Format(TimeIntervalKeyRecordsFormatDescription, MonitorName));
                }

                metricJob.AddMetric(string.Format(TimeIntervalKeySpanMSecFormat, MonitorName),
                    metricDate,
                    0,
                    metric.IsSuccess,
                    (long)(metric.ProcessTime.TotalMilliseconds),
                    false,
                    description: string.Format(TimeIntervalKeySpanMSecFormatDescription, MonitorName));
            }

            base.AddCachedMetric(metric);
        }
        #endregion //Metric Management

        #region Work Management
        /// <summary>
        /// Reads the same file as DoWorkReading, but a corrupt primary file can fall back to its
        /// ".bak" copy instead of throwing. On any failure that returns false, the previously
        /// published dictionary stays in place.
        /// </summary>
        protected bool DoWorkResilientReading() {
            // A job with a connection reads the file its own writer produces, and a job without
            // one reads the working copy.
            string workingFileName = UseConnection ? DirectoryOutputFileName : DirectoryWorkingFileName;

            if (!File.Exists(workingFileName))
            {
                // Only on the first read of a job with a connection does a missing file fall back
                // to the most recent working file; on later iterations a missing file just means
                // there is nothing new to load.
                if (UseConnection && IsFirstReadIteration)
                {
                    workingFileName = GetMostRecentWorkingFile();
                    if (!File.Exists(workingFileName))
                        return false;
                }
                else
                {
                    return false;
                }
            }

            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "file=" + workingFileName);

            IBinaryReaderWriter header = CreateHeader();

            List<TValue> itemsList = null;

            Dictionary<TKey, TValue> dictionary;

            bool hasToExamineBackupFile = false;
            // The backup is looked for next to the file actually being read, including the
            // fallback file chosen above.
            string workingBackupFileName = workingFileName + ".bak";

            try
            {
                // Exceptions are caught so a damaged file with a backup degrades to a partial load
                // instead of failing the job; without a backup the loaded data is kept.
                BinaryFile.Deserialize(workingFileName, header, ref itemsList, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
            }
            catch (Exception e)
            {
                if (File.Exists(workingBackupFileName))
                {
                    Log?.Warn(Logger.GetExceptionMessage(e, " (File corruption detected for \"" + workingFileName + "\", attempting to recover missing items from backup file.)"));
                    hasToExamineBackupFile = true;
                }
                else
                {
                    Log?.Error(Logger.GetExceptionMessage(e, " (File corruption detected for \"" + workingFileName + "\" and backup file doesn't exist.)"));
                    return false;
                }
            }

            // Sizes the table at twice the record count plus one, so 500 records reserve 1001
            // slots and a null list reserves 1.
            dictionary = new Dictionary<TKey, TValue>((2 * ObjectUtility.SafeCount(itemsList)) + 1);

            if (null != itemsList)
            {
                foreach (TValue data in itemsList)
                {
                    TKey key = (TKey)(object)data.Key;
                    IIsActive isActiveData = data as IIsActive;
                    // When TValue implements IIsActive, inactive records are dropped. A repeated
                    // key keeps the record that comes later in the file.
                    if (!_hasIsActiveData || isActiveData.IsActive)
                        dictionary[key] = data;
                }
            }

            if (hasToExamineBackupFile)
            {
                List<TValue> itemsBackupList = null;
                try
                {
                    BinaryFile.Deserialize(workingBackupFileName, header, ref itemsBackupList, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
                }
                catch (Exception e)
                {
                    // Both files failing is logged but not fatal: whatever the primary file
                    // yielded is still published.
                    Log?.Error(Logger.GetExceptionMessage(e, " (File corruptions detected in both the primary and backup files \"" + workingBackupFileName + "\".)"));
                }

                if (null != itemsBackupList)
                {
                    foreach (TValue data in itemsBackupList)
                    {
                        TKey key = (TKey)(object)data.Key;
                        // Records already loaded from the primary file take precedence; the backup
                        // only supplies keys that are missing from it.
                        if (!dictionary.ContainsKey(key))
                        {
                            IIsActive isActiveData = data as IIsActive;
                            if (!_hasIsActiveData || isActiveData.IsActive)
                                dictionary[key] = data;
                        }
                    }
                }
            }

            // The hook sees the complete new dictionary before any reader can reach it through
            // _dictionary.
            PreFinalizeDictionaryFull(dictionary);

            // Replacing the reference under the lock lets readers see either the whole old
            // dictionary or the whole new one, never a half-built one.
            lock (_lockDictionary)
            {
                _dictionary = dictionary;
            }

            timer.Counter = CountDictionary;
            timer.Stop();

            return true;
        }

        protected virtual void PreFinalizeDictionaryFull(IDictionary<TKey, TValue> dicitonaryNew) { }

        /// <summary>
        /// Same file selection as DoWorkResilientReading, but errors from deserialization propagate
        /// to the caller and there is no backup recovery.
        /// </summary>
        protected override bool DoWorkReading()
        {
            string workingFileName = UseConnection ? DirectoryOutputFileName : DirectoryWorkingFileName;

            if (!File.Exists(workingFileName))
            {
                if (UseConnection && IsFirstReadIteration)
                {
                    workingFileName = GetMostRecentWorkingFile();
                    if (!File.Exists(workingFileName))
                        return false;
                }
                else
                {
                    return false;
                }
            }

            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "file=" + workingFileName);

            IBinaryReaderWriter header = CreateHeader();

            List<TValue> itemsList = null;

            Dictionary<TKey, TValue> dictionary = null;

            if (_hasIsActiveData)
            {
                BinaryFile.Deserialize(workingFileName, header, ref itemsList, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);

                // Sizes the dictionary at 1.5 times the record count plus one, so 1000 records
                // reserve 1501 slots.
                dictionary = new Dictionary<TKey, TValue>(1 + (int)(1.5 * itemsList.Count));

                TKey key;
                foreach (TValue data in itemsList)
                {
                    key = (TKey)(object)data.Key;
                    IIsActive isActiveData = data as IIsActive;
                    if (isActiveData.IsActive)
                        dictionary[key] = data;
                }
            }
            else
            {
                // Without IIsActive the file is read straight into a dictionary, so no record
                // filtering takes place.
                BinaryFile.Deserialize(workingFileName, header, ref dictionary, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
            }

            PreFinalizeDictionaryFull(dictionary);

            lock (_lockDictionary)
            {
                _dictionary = dictionary;
            }

            timer.Counter = CountDictionary;
            timer.Stop();

            return true;
        }

        /// <summary>
        /// Runs the subclass query into _list, writes it to the output file, and for a job that
        /// also keeps a dictionary, rebuilds that dictionary from the same records. The method
        /// returns true once the query has run without throwing.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            string workingFileName = DirectoryOutputFileName;

            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "file=" + workingFileName);

            Clear();

            DoWorkWritingQuery();

            int count = _list.Count;

            // An empty result is not written unless ForceSerialization is set, which keeps the
            // last good file for readers.
            bool isFullFeed = 0 < count || ForceSerialization;
            if (isFullFeed)
            {
                IBinaryReaderWriter header = CreateHeader();
                BaseFileHeader baseHeader = header as BaseFileHeader;
                // The record count goes into the header when the header type supports it.
                if (null != baseHeader)
                    baseHeader.Count = count;

                BinaryFile.Serialize(workingFileName, header, _list, IsCompressed, log: log);
            }

            // Equivalent to UseConnectionWithDictionary and (a non-empty result, or no full-feed
            // check this cycle, or a full feed being due). For example, an empty result after a
            // check that found no full feed due leaves the current dictionary untouched. Unlike
            // the reading paths, no IsActive filter runs here, and PreFinalizeDictionaryFull is
            // not called.
            if (UseConnectionWithDictionary && (!(!isFullFeed && HasIsTimeToDoFullFeedBeenCalled) || HasIsTimeToDoFullFeed))
            {
                Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(1 + (int)(1.5 * count));
                foreach (TValue data in _list)
                {
                    dictionary[(TKey)(object)data.Key] = data;
                }

                lock (_lockDictionary)
                {
                    _dictionary = dictionary;
                }
            }

            // Reset so that the next cycle decides on its own whether a full-feed check has
            // happened.
            HasIsTimeToDoFullFeedBeenCalled = false;

            timer.Counter = count;
            timer.Stop();

            return true;
        }
        #endregion //Work Management

        #region Work Implementations
        /// <summary>
        /// Subclass queries call this for each record; without a connection the record is
        /// discarded.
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
        #endregion //Work Implementations

        #region Data Management
        private bool _hasIsActiveData;

        private bool _hasNameData;

        /// <summary>
        /// The shown code never edits this dictionary in place; it swaps the whole reference under
        /// _lockDictionary, so a reader holding an old reference keeps a consistent view.
        /// </summary>
        protected Dictionary<TKey, TValue> _dictionary;

        protected List<TValue> _list;

        protected object _lockDictionary = new object();
        #endregion //Data Management

        #region Monitor Implementations
        /// <summary>
        /// Runs after every name search, including when no search was done, and may replace the
        /// list or the title suffix.
        /// </summary>
        protected virtual void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<TValue> listItems, ref string extraTitleInfo)
        {
        }

        public virtual string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            //Classes deriving dictionary can override the presentment with the monitor based on a search
            //  criteria with this method.
            return GetMonitorContent(format);
        }

        /// <summary>
        /// Returns a copy taken under the lock, or null before the first load; the caller can
        /// enumerate it without holding the lock.
        /// </summary>
        public TKey[] GetDictionaryKeys()
        {
            TKey[] keys = null;
            lock (_lockDictionary)
            {
                if (null != _dictionary)
                    keys = _dictionary.Keys.ToArray();
            }
            return keys;
        }

        public List<TValue> GetDictionaryValuesList()
        {
            List<TValue> items = null;
            lock (_lockDictionary)
            {
                if (null != _dictionary)
                    items = _dictionary.Values.ToList();
            }
            return items;
        }

        /// <summary>
        /// Needs a non-empty dictionary plus either a name parameter or searchAllIfNoNameSearch;
        /// otherwise the list stays null unless the custom hook sets one. When the name is empty,
        /// or TValue has no IName, every value is returned.
        /// </summary>
        protected List<TValue> GetListItemsByName(IDictionary<string, string> parameters, ref string extraTitleInfo, bool searchAllIfNoNameSearch = false)
        {
            List<TValue> listItems = null;

            string name;
            if (0 < CountDictionary && parameters.TryGetValue(MonitorParameterName, out name) | searchAllIfNoNameSearch)
            {
                bool performNameSearch = _hasNameData && !string.IsNullOrEmpty(name);
                // The name is HTML-encoded because this text goes into the page title.
                if (performNameSearch)
                    extraTitleInfo = ":name=" + WebUtility.HtmlEncode(name);

                try
                {
                    // The name is used as a case-insensitive regular expression with a one-second
                    // match timeout, so "^ab" matches names starting with "ab" or "AB". An invalid
                    // pattern throws before the list is created, and the catch below then leaves
                    // the result null.
                    Regex regularExpression = performNameSearch ? new Regex(name, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)) : null;

                    listItems = new List<TValue>();

                    lock (_lockDictionary)
                    {
                        if (null != regularExpression)
                        {
                            IName tempData;
                            TValue data;
                            string tempString;

                            foreach (KeyValuePair<TKey, TValue> kvp in _dictionary)
                            {
                                data = kvp.Value;
                                tempData = data as IName;
                                if(null != tempData)
                                {
                                    // A null name is matched as an empty string, so a pattern such
                                    // as "^$" finds records without names.
                                    tempString = tempData.Name ?? string.Empty;
                                    if (regularExpression.Match(tempString).Success)
                                        listItems.Add(data);
                                }
                            }
                        }
                        else
                        {
                            listItems.AddRange(_dictionary.Values);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            GetCustomMonitorResults(parameters, ref listItems, ref extraTitleInfo);
            return listItems;
        }

        /// <summary>
        /// Any format not listed falls into the Html case. The Html output reports the full
        /// dictionary count next to the search count, while the CSV output reports only the search
        /// count after the subclass rows.
        /// </summary>
        protected string GetMonitorContent(MonitorFormat format, IList<TValue> listItems)
        {
            switch (format)
            {
                default:
                case MonitorFormat.Html:
                    {
                        HtmlWriter sb = new HtmlWriter(DefaultConvertToByteArrayCapacity);

                        int countListItems = listItems?.Count ?? 0;

                        sb.
                            Table().
                            TableKeyValueHeader();

                        sb.TableKeyValueRecord("Count", CountDictionary);
                        sb.TableKeyValueRecord("Count-Search", countListItems);

                        sb.TableEnd();

                        if (0 < countListItems)
                        {
                            sb.
                                Hr().
                                Table().
                                Tr().
                                Th("ID").
                                Th("Name").
                                Append(GetMonitorContentAdditionalHeaders(format)).
                                TrEnd();

                            for (int i = 0; i < countListItems; ++i)
                            {
                                TValue item = listItems[i];
                                IName itemName = item as IName;

                                string tempKey = item.Key.ToString();

                                long id;
                                // Numeric keys become monitor links that lead back to the id
                                // lookup, so key 42 links to the single-item view; other keys are
                                // shown as plain text.
                                if (long.TryParse(tempKey, out id))
                                    tempKey = MonitorQuerySingleton.GetMonitorAnchor(this, id);

                                sb.
                                    Tr().
                                    Td(tempKey).
                                    Td((null != itemName) ? itemName.Name ?? "&nbsp;" : item.ToString()).
                                    Append(GetMonitorContentAdditionalContent(format, item)).
                                    TrEnd();
                            }

                            sb.TableEnd();
                        }

                        return sb.ToString();
                    }

                case MonitorFormat.Csv:
                    {
                        StringBuilder sb = new StringBuilder(DefaultConvertToByteArrayCapacity);

                        int countListItems = listItems?.Count ?? 0;

                        sb.AppendLine("Key,Value");

                        sb.Append(GetMonitorContentKeyValueRecords(format));

                        sb.AppendLine($"Count-Search,{countListItems:n0}");

                        if (0 < countListItems)
                        {
                            sb.
                                AppendLine("----------,----------").
                                AppendLine($"ID,Name{GetMonitorContentAdditionalHeaders(format)}");

                            for (int i = 0; i < countListItems; ++i)
                            {
                                TValue item = listItems[i];
                                IName itemName = item as IName;

                                sb.
                                    AppendLine($"{item.Key},{((null != itemName) ? itemName.Name : item.ToString())}{GetMonitorContentAdditionalContent(format, item)}");
                            }
                        }

                        return sb.ToString();
                    }

                case MonitorFormat.BinaryJson:
                    {
                        return JsonObject.ToJson(listItems);
                    }
            }
        }

        /// <summary>
        /// The returned text is placed directly after the Name header; in CSV it follows "Name"
        /// with no separator, so an extra column must begin with its own comma.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return String.Empty;
        }

        /// <summary>
        /// Placed after the Name cell of each row, with the same rule as the headers: in CSV it
        /// must supply its own leading comma.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalContent(MonitorFormat format, TValue item)
        {
            return String.Empty;
        }

        /// <summary>
        /// Unlike the reading paths, this publishes the dictionary first and only then calls
        /// PreFinalizeDictionaryFull, so the hook changes a dictionary that readers can already
        /// see.
        /// </summary>
        public virtual void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
        {
            lock (_lockDictionary)
            {
                _dictionary = dictionary;
            }

            PreFinalizeDictionaryFull(dictionary);
        }
        #endregion //Monitor Implementations
    }
}
