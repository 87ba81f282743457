/*
 * Keeps an in-memory dictionary of keyed feed records, built from full feed files and then merged
 * with delta files. When built with a connection, it also produces the feed: DoWorkWriting clears
 * _list, lets the subclass query rows into it through Add, and uses ProcessList to cut a delta
 * down to rows whose change date moved. It then serializes the list to a file and can fold the
 * same list into its own dictionary. _dictionary is shared with monitor readers under
 * _lockDictionary. Two tombstone collections, filled by RemoveFromDictionary and cleared by
 * DoWorkReadingFull, stop later deltas from re-inserting records that are older than a deletion.
 * Monitor queries render the data as HTML, CSV, JSON or binary, by id or by a name regex.
 */
#region Using Directives [in all feeders - parsed by ScriptGenerateFeeders ]

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using LoggerTimer = MivoRia.Common.Core.Log.LoggerTimer;
using MivoRia.Common.Core.IO;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core.Metric;
using MivoRia.Common.Metric;
using MivoRia.Common.Core.Net.Server;
using MivoRia.Common.Core.Threading.Timer;
using MivoRia.Common.Core.Utility.FileSystem;
using MivoRia.Common.Core.Utility.Providers;
using MivoRia.Common.XbelClient;
using MivoRia.Common.Core.Utility.Collection;
using MivoRia.Common.Core.Utility.SharedMemory;
using MivoRia.Common.FileSystem.Interfaces;

#endregion

namespace MivoRia.Common.Server.Feeder
{
    /// <summary>
    /// TValue must carry its own key, binary serialization, monitor rendering and a public
    /// parameterless constructor; the constructor relies on the last of these to probe TValue for
    /// optional interfaces.
    /// </summary>
    public abstract class DictionaryDeltaFullFeederJob<TKey, TValue> : DeltaFullFeederJob, IMonitorQueryBinary
        where TValue : class, IKey<TKey>, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
    {
        #region Constructors/Destructors

        protected DictionaryDeltaFullFeederJob(bool useConnection, string fileName)
            : this(useConnection, false, fileName, null)
        {
        }

        protected DictionaryDeltaFullFeederJob(bool useConnection, string fileName, string dirName)
            : this(useConnection, false, fileName, dirName)
        {
        }

        protected DictionaryDeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName)
            : this(useConnection, useConnectionWithDictionary, fileName, null)
        {
        }

        protected DictionaryDeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName)
            : base(useConnection, useConnectionWithDictionary, fileName, dirName)
        {
            // _list exists only for jobs built with useConnection; otherwise it stays null,
            // CountList reports 0, and Add and Clear do nothing.
            if (useConnection)
            {
                _list = new List<TValue>();
            }
            // A throwaway instance is enough to learn whether the record type implements IIsActive
            // or IName; the answers drive the active filtering and the name search for all later
            // batches.
            TValue item = Activator.CreateInstance<TValue>();
            _hasIsActiveData = item is IIsActive;
            _hasNameData = item is IName;
        }

        #endregion Constructors/Destructors

        #region MonitorName

        public abstract string MonitorName { get; }

        public abstract string MonitorDescription { get; }

        #endregion MonitorName

        #region Abstract

        protected abstract void DoWorkWritingQuery();

        /// <summary>
        /// Supplies the ordering date used by every merge and delta filter; DateTime.MinValue is
        /// read as "no change date" by ProcessList and RemoveFromDictionary.
        /// </summary>
        protected abstract DateTime GetChangeDate(TValue value);

        /// <summary>
        /// Query for a single item and return it as an object
        /// </summary>
        protected abstract object GetMonitorItem(long id);

        #endregion Abstract

        #region Fields and Properties

        /// <summary>
        /// Null until the first full read or rebuild. Full feeds replace it with a new instance
        /// under the lock, while deltas change it in place entry by entry.
        /// </summary>
        protected Dictionary<TKey, TValue> _dictionary;
        protected List<TValue> _list;
        /// <summary>
        /// Last change date seen per key across writing cycles, created lazily; ProcessList uses it
        /// to drop delta rows whose date has not advanced.
        /// </summary>
        protected Dictionary<TKey, DateTime> _dictionaryLatestChangeDates;
        /// <summary>
        /// Stops ProcessList from filtering the same batch twice; Clear resets it for the next
        /// query.
        /// </summary>
        private bool _listWasProcessed;

        #region Dictionary

        protected object _lockDictionary = new object();

        /// <summary>
        /// Keys removed by a delta row with no change date; AddToDictionary refuses them until
        /// DoWorkReadingFull clears the set.
        /// </summary>
        private HashSet<TKey> SetDeletedRecords
        {
            get;
            set;
        } = new HashSet<TKey>();

        /// <summary>
        /// Latest deactivation date per key. An insert for such a key succeeds only with a strictly
        /// later change date: deactivated at 10:00, a row dated 09:59 is counted out of order,
        /// while 10:01 is inserted. Accepting the row does not remove the entry.
        /// </summary>
        private Dictionary<TKey, DateTime> DictionaryDeactivatedRecords
        {
            get;
            set;
        } = new Dictionary<TKey, DateTime>();

        public int CountDictionary
        {
            get
            {
                lock (_lockDictionary)
                {
                    // Zero both before any dictionary exists and when it is empty.
                    return _dictionary?.Count ?? 0;
                }
            }
        }

        #endregion Dictionary

        #region List

        public int CountList
        {
            get
            {
                // Read without a lock; _list is only touched by the writing thread in the shown
                // code.
                return _list?.Count ?? 0;
            }
        }

        /// <summary>
        /// When using a Dictionary this is the President.
        /// Instead of referring to ListItemsToBeFed, refer to
        /// _dictionary.Values
        ///
        /// When using the _dictionary, the _list is the Vice-President.
        /// </summary>
        public List<TValue> ListItemsToBeFed
        {
            get
            {
                return _list;
            }
        }

        #endregion List

        public bool HasDataLoaded
        {
            get
            {
                // True once the first full feed is done, or as soon as any record is present, e.g.
                // after a delta has built a dictionary on its own.
                return IsFirstFeedComplete || 0 < CountDictionary;
            }
        }

        /// <summary>
        /// Determines if the objects in the list have the IIsActive interface
        /// and therefore records are deleted vs. dropped from the next feed unless
        /// IsActive = false
        /// </summary>
        protected bool HasIsActiveData { get { return _hasIsActiveData; } set { _hasIsActiveData = value; } }
        private bool _hasIsActiveData;

        public TValue this[TKey index]
        {
            get
            {
                // Returns null when the key is missing or nothing has loaded yet; a hit returns
                // the stored instance itself.
                TValue item = default(TValue);

                lock (_lockDictionary)
                {
                    _dictionary?.TryGetValue(index, out item);
                }

                return item;
            }
        }

        public override int Count
        {
            get
            {
                int ret = 0;

                // Monitor locks are reentrant, so the nested lock taken by CountDictionary does
                // not block here.
                lock (_lockDictionary)
                {
                    // A producer reports the rows of its last batch and falls back to the
                    // dictionary when that batch is empty, e.g. a delta where nothing changed.
                    if (UseConnection)
                    {
                        ret = CountList;
                        if (ret == 0)
                        {
                            ret = CountDictionary;
                        }
                    }
                    else
                    {
                        ret = CountDictionary;
                    }
                }

                return ret;
            }
        }

        #endregion Fields and Properties








        #region GetMonitorResults

        /// <summary>
        /// Set once in the constructor; without it GetListItemsByName never builds a regex and
        /// returns every value.
        /// </summary>
        private bool _hasNameData;

        /// <summary>
        /// Parameters are only looked at when there is a dictionary to search, so a pure producer
        /// (connection without dictionary) always gets the summary page. An id that parses as a
        /// non-negative long is tried first; if it finds nothing, the name search runs, unless
        /// PreventDefaultSearching is set.
        /// </summary>
        public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            MonitorFormat format = MonitorFormat.Html;
            bool has_parameters = 0 < parameters?.Count;

            List<TValue> listItems = null;
            long id = 0;
            TValue item = default(TValue);
            string extra_title = null;

            SetContentTypeHtml(responseContext);

            if ((UseConnection == false || UseConnectionWithDictionary) && has_parameters)
            {
                ParseParametersFormat(parameters, responseContext, ref format);

                string idStr;
                if (parameters.TryGetValue(MonitorParameterId, out idStr)
                    && long.TryParse(idStr, out id)
                    && 0 <= id)
                {
                    item = (TValue)GetMonitorItem(id);
                }

                if (item == null && !PreventDefaultSearching)
                {
                    // For binary and JSON formats the search returns all records when no name is
                    // given, so those clients can pull the whole set.
                    listItems = GetListItemsByName(parameters, ref extra_title,
                        IsFormatBinaryOrJson(format));
                }
            }

            return GetMonitorResultsText(parameters, format, item, listItems, id, extra_title);
        }

        /// <summary>
        /// Serialized records are returned only for a binary format with a matching lookup; every
        /// other case is the text result encoded as UTF-8. Falling back to GetMonitorResults parses
        /// the parameters and queries a second time.
        /// </summary>
        public virtual byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            byte[] ret;

            bool by_id = false;
            bool has_parameters = 0 < parameters?.Count;

            List<TValue> listItems = null;
            long id = 0;
            MonitorFormat format = MonitorFormat.Html;

            string extra_title = null;
            TValue item = default(TValue);

            SetContentTypeHtml(responseContext);

            if ((UseConnection == false || UseConnectionWithDictionary) && has_parameters)
            {
                ParseParametersFormat(parameters, responseContext, ref format);

                string idStr;
                if (parameters.TryGetValue(MonitorParameterId, out idStr)
                    && long.TryParse(idStr, out id)
                    && 0 <= id)
                {
                    item = (TValue)GetMonitorItem(id);
                }

                if (item == null && !PreventDefaultSearching)
                {
                    listItems = GetListItemsByName(parameters, ref extra_title,
                        IsFormatBinaryOrJson(format));
                }

                // Also true for an empty name-search result, because the search returns an empty
                // list, not null, once it has run; that case serializes an empty list.
                by_id = (item != null || listItems != null);
            }

            if (IsFormatBinary(format) == false || by_id == false)
            {
                string content = by_id ?
                    GetMonitorResultsText(parameters, format, item, listItems, id, extra_title):
                    GetMonitorResults(parameters, responseContext);

                ret = Encoding.UTF8.GetBytes(content);
            }
            else
            {
                if (item != null)
                {
                    ret = BinaryFileUtility.ConvertToByteArray(item, DefaultConvertToByteArrayCapacity);
                }
                else
                {
                    // The buffer estimate scales with the number of matches, so an empty result
                    // asks for zero capacity.
                    ret = BinaryFileUtility.ConvertToByteArray(listItems, DefaultConvertToByteArrayCapacity * listItems.Count);
                }

                if (format == MonitorFormat.BinaryCompressed)
                {
                    // Compression applies to the already serialized bytes, so the single-record
                    // and list paths both get it.
                    ret = CompressionUtility.Compress(ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// Has two layouts: the matched record or records, or the summary page when nothing
        /// matched. A title and closing tags are added only for HTML, so CSV and JSON come out as
        /// bare content.
        /// </summary>
        private string GetMonitorResultsText(IDictionary<string, string> parameters, MonitorFormat format = MonitorFormat.Html,
            TValue item = null, List<TValue> listItems = null, long id = 0, string extraTitleInfo = null)
        {
            HtmlWriter ret = new HtmlWriter();

            bool has_parameters = 0 < parameters?.Count;
            bool format_html = (format == MonitorFormat.Html);

            if (item != null || listItems != null)
            {
                if (format_html)
                {
                    ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(
                        format,
                        MonitorQuerySingleton.GetMonitorAnchor(this) +
                            (item != null ? string.Format(":{0}={1}", MonitorParameterId, id) : extraTitleInfo)));
                }

                if (item != null)
                {
                    ret.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, item));
                }
                else
                {
                    ret.Append(GetMonitorContent(format, listItems));
                }
            }
            else
            {
                // The summary content is built before the title because
                // GetMonitorContentWithParameters can set extraTitleInfo, which changes the title.
                string contentData = has_parameters ?
                    GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo) :
                    GetMonitorContent(format);

                if (format_html)
                {
                    ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(
                        format,
                        string.IsNullOrEmpty(extraTitleInfo) ? MonitorName : MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + extraTitleInfo));
                }

                ret.Append(contentData);
            }

            if (format_html)
            {
                ret.BodyEndHtmlEnd();
            }

            return ret.ToString();
        }

        #endregion GetMonitorResults








        #region GetMonitorContent

        /// <summary>
        /// The search form is offered only when there is something to search and searching is
        /// allowed; cached metrics are labelled as full-feed figures.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter ret = new HtmlWriter(2048);

            ret.Table().TableKeyValueHeader().Append(GetMonitorContentKeyValueRecords(format)).TableEnd().Hr();

            int count = CountDictionary;
            if (0 < count && PreventDefaultSearching == false)
            {
                ret.Append(CreateSearchSection());
            }

            GetMonitorContentCachedMetrics(format, ret, " (full)");

            return ret.ToString();
        }

        /// <summary>
        /// Hook for subclasses that react to query parameters; by default the parameters are
        /// ignored.
        /// </summary>
        public virtual string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            return GetMonitorContent(format);
        }

        #endregion GetMonitorContent

        /// <summary>
        /// Runs at the end of every name search, even when no search ran and listItems is null, so
        /// a subclass can supply or replace the results.
        /// </summary>
        protected virtual void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<TValue> listItems, ref string extraTitleInfo)
        {
        }

        protected override void GetMonitorContentCachedMetrics(
            MonitorFormat format,
            HtmlWriter ret,
            string labelSuffix)
        {
            // Full metrics from the base and the delta metrics list are rendered under one lock.
            lock (_lockCachedMetrics)
            {
                base.GetMonitorContentCachedMetrics(format, ret, labelSuffix);

                GetCachedMetricMonitorContent(format, ret, _cachedMetricsDelta.ListData,
                    "feeder-metrics (delta)");
            }
        }

        /// <summary>
        /// IMPORTANT! UseConnectionWithDictionary must be set to true for this to work!!
        /// </summary>
        public Dictionary<TKey, TValue> GetDictionary()
        {
            // A new dictionary over the same value instances, so callers can enumerate it without
            // the lock; null when nothing is loaded.
            Dictionary<TKey, TValue> ret = null;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    ret = new Dictionary<TKey, TValue>(_dictionary);
                }
            }

            return ret;
        }

        /// <summary>
        /// IMPORTANT! UseConnectionWithDictionary must be set to true for this to work!!
        /// </summary>
        public TKey[] GetDictionaryKeys()
        {
            TKey[] ret = null;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    // Key snapshot taken under the lock; null when nothing is loaded.
                    ret = _dictionary.Keys.ToArray();
                }
            }

            return ret;
        }

        /// <summary>
        /// IMPORTANT! UseConnectionWithDictionary must be set to true for this to work!!
        /// </summary>
        public List<TValue> GetDictionaryValuesList()
        {
            List<TValue> ret = null;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    // Value snapshot taken under the lock; null when nothing is loaded.
                    ret = _dictionary.Values.ToList();
                }
            }

            return ret;
        }

        /// <summary>
        /// Searches only when the dictionary has records and either a name parameter is present or
        /// searchAll is set. A regex is used only when TValue has names and the name is non-empty;
        /// otherwise every value is returned. The pattern is case-insensitive with a one-second
        /// match timeout.
        /// </summary>
        protected virtual List<TValue> GetListItemsByName(IDictionary<string, string> parameters, ref string extraTitleInfo,
            bool searchAllIfNoNameSearch = false)
        {
            List<TValue> ret = null;

            string name_to_search_for;
            if ((0 < CountDictionary) &&
                (parameters.TryGetValue(MonitorParameterName, out name_to_search_for) || searchAllIfNoNameSearch))
            {
                // HasNameProperty: Only set when looking for something to match to, and not parameters
                bool hasNameProperty = _hasNameData && !string.IsNullOrEmpty(name_to_search_for);
                if (hasNameProperty)
                {
                    // The name comes from the request, so it is HTML-encoded before it enters the
                    // page title.
                    extraTitleInfo = string.Format(CultureInfo.InvariantCulture, ":name={0}",
                        System.Net.WebUtility.HtmlEncode(name_to_search_for));
                }

                try
                {
                    Regex srp = hasNameProperty ?
                        new Regex(name_to_search_for, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)) : null;

                    ret = new List<TValue>();

                    lock (_lockDictionary)
                    {
                        // Checked again under the lock because the dictionary can be replaced or
                        // emptied between the first check and taking the lock.
                        if (0 < CountDictionary)
                        {
                            if (srp != null)
                            {
                                IName item1;
                                TValue item2;
                                string item_Name;

                                foreach (KeyValuePair<TKey, TValue> kvp in _dictionary)
                                {
                                    item2 = kvp.Value;
                                    item1 = item2 as IName;
                                    if (item1 != null)
                                    {
                                        // A null name is matched as an empty string, so a pattern
                                        // such as ^$ finds records without a name.
                                        item_Name = item1.Name ?? string.Empty;

                                        if (srp.Match(item_Name).Success)
                                        {
                                            ret.Add(item2);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ret.AddRange(_dictionary.Values);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Outside unit tests errors are swallowed. A bad pattern throws before ret is
                    // assigned, so the result stays null; a match timeout keeps the records
                    // collected so far.
                    if (IsInUnitTestMode)
                    {
                        throw;
                    }
                }
            }

            GetCustomMonitorResults(parameters, ref ret, ref extraTitleInfo);

            return ret;
        }

        /// <summary>
        /// Renders search results as CSV rows, as JSON, or as an HTML table. HTML is also used for
        /// any format without its own case. Rows without IName show ToString() in the Name column.
        /// </summary>
        protected virtual string GetMonitorContent(MonitorFormat format, IList<TValue> listItems)
        {
            switch (format)
            {
                case MonitorFormat.Csv:
                {
                    StringBuilder ret = new StringBuilder(DefaultConvertToByteArrayCapacity);

                    int countTotal = listItems.Count;

                    ret.AppendLine("Key,Value");
                    ret.Append(GetMonitorContentKeyValueRecords(format));
                    // No culture is given, so the count is grouped by the current culture.
                    ret.AppendLine(string.Format("Count-Search,{0:n0}", countTotal));

                    if (0 < countTotal)
                    {
                        ret.AppendLine("----------,----------");
                        ret.AppendLine("ID,Name" + GetMonitorContentAdditionalHeaders(format));

                        for (int k = 0; k < countTotal; ++k)
                        {
                            TValue value = listItems[k];

                            IName value_name = value as IName;

                            ret.AppendLine(string.Format("{0},{1}{2}", value.Key, 
                                (value_name != null ? value_name.Name : value.ToString()),
                                GetMonitorContentAdditionalContent(format, value)));
                        }
                    }


                    return ret.ToString();
                }

                case MonitorFormat.Json:
                    return JsonObject.ToJson(listItems);

                case MonitorFormat.Html:
                default:
                {
                    HtmlWriter ret = new HtmlWriter(DefaultConvertToByteArrayCapacity);

                    int countTotal = listItems.Count;

                    ret.Table().TableKeyValueHeader();
                    ret.Append(GetMonitorContentKeyValueRecords(format));
                    ret.TableKeyValueRecord("Count-Search", countTotal);
                    ret.TableEnd();


                    if (0 < countTotal)
                    {
                        ret.Hr();

                        ret.Table().Tr().Th("ID").Th("Name").Append(GetMonitorContentAdditionalHeaders(format)).TrEnd();

                        for (int k = 0; k < countTotal; ++k)
                        {
                            TValue value = listItems[k];

                            IName value_name = value as IName;

                            string key = value.Key.ToString();
                            long id;
                            // Numeric keys become links to the id lookup; other keys are shown as
                            // plain text.
                            if (long.TryParse(key, out id))
                            {
                                key = MonitorQuerySingleton.GetMonitorAnchor(this, id);
                            }

                            // A null name becomes &nbsp; so the HTML cell keeps its height.
                            ret.Tr().Td(key).Td(value_name == null ? value.ToString() : 
                                (value_name.Name ?? "&nbsp;"))
                                .Append(GetMonitorContentAdditionalContent(format, value))
                                .TrEnd();
                        }

                        ret.TableEnd();
                    }


                    return ret.ToString();
                }
            }
        }

        /// <summary>
        /// Empty by default. The text is appended straight after the Name header, so a CSV extra
        /// needs its own leading comma.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty by default; appended straight after each row's Name value, so it must match the
        /// columns added by GetMonitorContentAdditionalHeaders.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalContent(MonitorFormat format, TValue item)
        {
            return string.Empty;
        }

        /// <summary>
        /// Set the values in the dictionary.
        /// This was written for unit tests, and probably doesn't have any other purpose
        /// </summary>
        /// <param name="dictionary"></param>
        public virtual void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
        {
            lock (_lockDictionary)
            {
                // The caller's instance becomes the live dictionary with no copy, so later changes
                // through either reference affect both.
                _dictionary = dictionary;
            }
        }

        #region Protected Virtual

        /// <summary>
        /// Subclasses call this from DoWorkWritingQuery; rows are silently dropped when the job has
        /// no connection.
        /// </summary>
        protected void Add(TValue data)
        {
            if (UseConnection)
            {
                _list.Add(data);
            }
        }

        protected void Clear()
        {
            if (UseConnection)
            {
                _list.Clear();
                // Resetting the flag lets ProcessList filter the next batch.
                _listWasProcessed = false;
            }
        }

        /// <summary>
        /// Called on a freshly built full dictionary, outside the lock and before it is published,
        /// so changes here are visible as soon as readers see it.
        /// </summary>
        protected virtual void PreFinalizeDictionaryFull(IDictionary<TKey, TValue> dictionaryFull)
        {
        }

        /// <summary>
        /// Called outside the lock for each delta item before the insert checks, including items
        /// that then get rejected; deactivated items do not pass through it.
        /// </summary>
        protected virtual void PreFinalizeDictionaryDeltaItem(TValue item)
        {
        }

        #endregion Protected Virtual

        #region AddCachedMetric

        /// <summary>
        /// Publishes to the time-interval metrics job when one exists, grouped as MonitorName plus
        /// "_delta" or "_full". Byte and record metrics are added only when positive; the
        /// processing span is always added with the success flag. The base cached metric is
        /// recorded either way.
        /// </summary>
        protected override void AddCachedMetric(FeederMetric metric)
        {
            TimeIntervalMetricJob mj = TimeIntervalMetricJob.Instance;
            if (mj != null)
            {
                DateTime ts = metric.Timestamp;
                string upload_group_name = MonitorName + (CurrentIsDelta ? "_delta" : "_full");

                if (0 < metric.FileSize)
                {
                    mj.AddMetric(string.Format(TimeIntervalKeyBytesFormat, upload_group_name), ts,
                        0, true, metric.FileSize, false, null, null,
                        string.Format(TimeIntervalKeyBytesFormatDescription, upload_group_name));
                }

                if (0 < metric.Count)
                {
                    mj.AddMetric(string.Format(TimeIntervalKeyRecordsFormat, upload_group_name), ts,
                        0, true, metric.Count, false, null, null,
                        string.Format(TimeIntervalKeyRecordsFormatDescription, upload_group_name));
                }

                mj.AddMetric(string.Format(TimeIntervalKeySpanMSecFormat, upload_group_name), ts,
                    0, metric.IsSuccess, (long)metric.ProcessTime.TotalMilliseconds, false, null, null,
                    string.Format(TimeIntervalKeySpanMSecFormatDescription, upload_group_name));
            }

            base.AddCachedMetric(metric);
        }

        #endregion AddCachedMetric









        #region Reading Feeds

        #region ReadAndUpdate...

        /// <summary>
        /// When IsActive = false, act as if inactive item never did exist
        /// </summary>
        protected virtual void AddToDictionary(TKey key, TValue value,
            ref int countInserts, ref int countUpdates,
            ref int countOutOfOrder)
        {
            // The hook runs before the lock is taken, so it cannot rely on the dictionary's
            // current contents.
            PreFinalizeDictionaryDeltaItem(value);

            lock (_lockDictionary)
            {
                TValue previous;
                DateTime changeValue = GetChangeDate(value);

                // A new key is rejected if it was deleted without a date, or deactivated at or
                // after this row's change date; rejections count as out of order.
                if (!_dictionary.TryGetValue(key, out previous))
                {
                    // Adding
                    //   In case ChangeDate is updated with every feed, filter out items
                    //   who have been deleted previously

                    if (SetDeletedRecords.Contains(key) == false)
                    {
                        DateTime prevDeactivated;

                        if (!DictionaryDeactivatedRecords.TryGetValue(key, out prevDeactivated) ||
                            changeValue > prevDeactivated)
                        {
                            _dictionary.Add(key, value);
                            ++countInserts;

                            return;
                        }
                    }

                    ++countOutOfOrder;
                    return;
                }

                DateTime changePrevious = GetChangeDate(previous);

                // Only a strictly newer date replaces the record, so a record sent again with the
                // same date counts as out of order and changes nothing.
                if (changeValue > changePrevious)
                {
                    _dictionary[key] = value;
                    ++countUpdates;
                }
                else
                {
                    ++countOutOfOrder;
                }
            }
        }

        /// <summary>
        /// Removes the key if present, then leaves a tombstone. A row dated MinValue marks the key
        /// as deleted for good. Otherwise the later of the old and new deactivation dates is kept:
        /// 10:00 followed by 09:00 stays 10:00.
        /// </summary>
        protected virtual void RemoveFromDictionary(TKey key, TValue value, ref int countDeletes)
        {
            lock (_lockDictionary)
            {
                if (_dictionary.Remove(key))
                {
                    ++countDeletes;
                }

                DateTime changeValue = GetChangeDate(value);
                if (changeValue.Equals(DateTime.MinValue))
                {
                    SetDeletedRecords.Add(key);
                    return;
                }

                DateTime prev;
                if (DictionaryDeactivatedRecords.TryGetValue(key, out prev))
                {
                    changeValue = DateTimeUtility.Max(changeValue, prev);
                }

                DictionaryDeactivatedRecords[key] = changeValue;
            }
        }

        /// <summary>
        /// A delta against an existing dictionary is merged item by item: active rows go through
        /// AddToDictionary, inactive ones through RemoveFromDictionary. Otherwise a new dictionary
        /// is built from the active rows and swapped in, and the counters stay untouched. This
        /// includes a delta that arrives before any dictionary exists, which then becomes the whole
        /// dictionary.
        /// </summary>
        protected void UpdateDictionary(bool isDelta, List<TValue> list,
            ref int countInserts, ref int countUpdates,
            ref int countDeletes, ref int countOutOfOrder)
        {
            bool use_dictionary_update_method = false;
            TKey key;
            TValue value;
            IIsActive isActive;
            bool dictionary_is_null;

            int count = list.Count;
            int k = 0;

            // The lock here only reads whether a dictionary exists; the merge takes it again for
            // each item, so readers can see a delta half applied.
            lock (_lockDictionary)
            {
                dictionary_is_null = (_dictionary == null);
                if (isDelta && !dictionary_is_null)
                {
                    use_dictionary_update_method = true;
                }
            }

            if (use_dictionary_update_method)
            {
                if (_hasIsActiveData)
                {
                    for (; k < count; ++k)
                    {
                        value = list[k];

                        key = value.Key;
                        isActive = value as IIsActive;

                        if (isActive.IsActive)
                        {
                            AddToDictionary(key, value,
                                ref countInserts, ref countUpdates, ref countOutOfOrder);
                        }
                        else
                        {
                            RemoveFromDictionary(key, value,
                                ref countDeletes);
                        }
                    }

                    return;
                }

                for (; k < count; ++k)
                {
                    value = list[k];

                    key = value.Key;

                    AddToDictionary(key, value,
                        ref countInserts, ref countUpdates, ref countOutOfOrder);
                }

                return;
            }

            // Sized at 1.5 times the row count with a floor of 17: 100 rows ask for 150 slots.
            Dictionary<TKey, TValue> temp = new Dictionary<TKey, TValue>(Math.Max(17, (int)(1.5 * count)));

            for (; k < count; ++k)
            {
                value = list[k];

                if (_hasIsActiveData)
                {
                    isActive = value as IIsActive;
                    if (isActive.IsActive == false)
                    {
                        // Inactive rows are left out of a rebuild without leaving a tombstone.
                        continue;
                    }
                }

                key = value.Key;

                // The last row wins when a key repeats in one batch.
                temp[key] = value;
            }

            PreFinalizeDictionaryFull(temp);

            lock (_lockDictionary)
            {
                // Swapped under the lock so readers see either the old dictionary or the new one,
                // never a half-built one.
                _dictionary = temp;
            }
        }

        #endregion ReadAndUpdate...

        #region Read From / Save To Disk

        /// <summary>
        /// Returns false when the working full file is missing, so the caller knows nothing was
        /// loaded. Otherwise it replaces the dictionary with the file's contents and takes the feed
        /// time from the file name.
        /// </summary>
        protected override bool DoWorkReadingFull()
        {
            string fileFull = NewWorkingFullFile;
            if (!File.Exists(fileFull))
            {
                return false;
            }

            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "file=" + fileFull);

            IBinaryReaderWriter header = CreateHeader();
            Dictionary<TKey, TValue> temp = null;

            // Clearing the tombstones lets records that were deleted or deactivated earlier be
            // added again by later deltas.
            SetDeletedRecords.Clear();
            DictionaryDeactivatedRecords.Clear();

            // With IIsActive the file is read as a list so inactive rows can be dropped; otherwise
            // it is read straight into a dictionary.
            if (_hasIsActiveData)
            {
                List<TValue> listFull = null;
                BinaryFile.Deserialize(fileFull, header, ref listFull, IsCompressed, log,
                    false, SleepMSecWhenAnotherProcessControlsFile);

                temp = new Dictionary<TKey, TValue>(1 + (int)(1.5 * listFull.Count));
                
                foreach (TValue value in listFull)
                {
                    TKey key = value.Key;
                    IIsActive isActive = value as IIsActive;
                    
                    if (isActive.IsActive)
                    {
                        temp[key] = value;
                    }
                }
            }
            else
            {
                BinaryFile.Deserialize(fileFull, header, ref temp, IsCompressed, log,
                    false, SleepMSecWhenAnotherProcessControlsFile);
            }

            PreFinalizeDictionaryFull(temp);

            lock (_lockDictionary)
            {
                _dictionary = temp;
            }

            // The feed timestamp comes from the first capture group of the file name, and only
            // when the name matches the full-feed pattern.
            Match m = RegexFilePatternFull.Match(fileFull);
            if (m.Success)
            {
                LastFullFeedUtc = DateTimeUtility.ConvertStringToDateTimeUtc(m.Groups[1].ToString());
            }

            timer.Counter = CountDictionary;
            timer.Stop();

            return true;
        }

        /// <summary>
        /// Returns false when the delta file is missing. Otherwise it merges the file through
        /// UpdateDictionary and logs how many rows were inserted, updated, deleted and rejected as
        /// out of order.
        /// </summary>
        protected override bool DoWorkReadingDelta(string deltaWorkingFile)
        {
            string fileDelta = deltaWorkingFile;
            if (!File.Exists(fileDelta))
            {
                return false;
            }

            ILogger log = Log;
	        LoggerTimer timer = new LoggerTimer(log, "file=" + fileDelta);

            IBinaryReaderWriter header = CreateHeader();
            List<TValue> listDelta = null;
            BinaryFile.Deserialize(fileDelta, header, ref listDelta, IsCompressed, log,
                false, SleepMSecWhenAnotherProcessControlsFile);

            int countInserts = 0;
            int countUpdates = 0;
            int countDeletes = 0;
            int countOutOfOrder = 0;

            UpdateDictionary(true, listDelta, ref countInserts, ref countUpdates,
                ref countDeletes, ref countOutOfOrder);

            Match m = RegexFilePatternDelta.Match(fileDelta);
            if (m.Success)
            {
                // LastDeltaFeedUtc changes only when the file name matches the delta pattern.
                LastDeltaFeedUtc = DateTimeUtility.ConvertStringToDateTimeUtc(m.Groups[1].ToString());
            }

            timer.Counter = listDelta.Count;
            timer.Suffix = string.Format(CultureInfo.InvariantCulture,
                "inserts={0}, updates={1}, deletes={2}, out_of_order={3}",
                countInserts, countUpdates, countDeletes, countOutOfOrder);
            timer.Stop();

            return true;
        }
        #endregion Read From / Save To Disk

        #endregion Reading Feeds








        /// <summary>
        /// NOTE: Automatically includes IsDelta header item
        /// </summary>
        protected override bool DoWorkWriting()
        {
            // The steps run in order: clear, query, filter through ProcessList, write the file,
            // then optionally update the dictionary. The dictionary is built from the filtered
            // _list that was written, so it matches the file.
            string fileName = DirectoryOutputFileName;
            bool currentIsDelta = CurrentIsDelta;

            string labelFullDelta = currentIsDelta ? LabelDelta : LabelFull;
            LoggerTimer timer = new LoggerTimer(Log, "(" + labelFullDelta + ") - file=" + fileName);

            Clear();
            DoWorkWritingQuery();

            // _list exists only for jobs constructed with useConnection.
            int countAll = _list.Count;

            bool is_delta = CurrentIsDelta;

            // Created even for an empty batch, so the monitor can report its count.
            CreatedDictionaryLatestChangeDates();

            if (0 < countAll)
            {
                countAll = ProcessList(countAll, is_delta);
            }

            int countInserts = 0;
            int countUpdates = 0;
            int countDeletes = 0;
            int countOutOfOrder = 0;

            // Nothing is written when filtering leaves no rows.
            WriteSerializedOutput(countAll, fileName, is_delta);

            if (UseConnectionWithDictionary)
            {
                UpdateDictionary(currentIsDelta, _list, ref countInserts, ref countUpdates,
                    ref countDeletes, ref countOutOfOrder);

                if (currentIsDelta)
                {
                    timer.Suffix = string.Format(CultureInfo.InvariantCulture,
                        "inserts={0}, updates={1}, deletes={2}", countInserts, countUpdates, countDeletes);
                }
            }

            timer.Counter = _list.Count;
            timer.Stop();

            return true;
        }

        /// <summary>
        /// The count is written only into the header; the records written are whatever _list holds,
        /// so callers pass the count that ProcessList returned.
        /// </summary>
        protected virtual void WriteSerializedOutput(int count, string filePath, bool currentIsDelta)
        {
            if (count <= 0)
            {
                return;
            }

            IBinaryReaderWriter header = CreateHeader();

            DeltaFullFeederFileHeader fullFeederFileHeader = header as DeltaFullFeederFileHeader;

            // Only a DeltaFullFeederFileHeader gets the full/delta flag and the count; other
            // header types are written as CreateHeader made them.
            if (fullFeederFileHeader != null)
            {
                fullFeederFileHeader.IsFullFeed = (currentIsDelta == false);
                fullFeederFileHeader.Count = count;
            }

            BinaryFile.Serialize(filePath, header, _list, IsCompressed, Log);
        }
        








        #region Process List

        private void CreatedDictionaryLatestChangeDates()
        {
            // Sized for about a thousand keys and created only once.
            _dictionaryLatestChangeDates = _dictionaryLatestChangeDates ??
                   new Dictionary<TKey, DateTime>(1001);
        }

        /// <summary>
        /// Stores every row's change date per key, overwriting the stored date even when the row's
        /// date is older. In delta mode it keeps only rows that have no date, a key not seen
        /// before, or a strictly later date. Example: key 5 is stored at 10:00; a delta row dated
        /// 10:00 is dropped, while one dated 10:05 is kept and stored. Full mode keeps every row
        /// but still refreshes the dates.
        /// </summary>
        protected int ProcessList(int count, bool currentIsDelta)
        {
            if (_listWasProcessed)
            {
                // Returns the count it was given unchanged, so a second call does not filter
                // again.
                return count;
            }

            CreatedDictionaryLatestChangeDates();

            List<TValue> listDelta = currentIsDelta ? new List<TValue>(count) : null;

            for (int k = 0; k < count; ++k)
            {
                TValue value = _list[k];
                TKey key = value.Key;

                DateTime changeDate = GetChangeDate(value);

                if (currentIsDelta)
                {
                    DateTime prevChangeDate;

                    // Adding value to delta list is we don't have a change date, or this is the latest data
                    if (changeDate.Equals(DateTime.MinValue) ||
                        !_dictionaryLatestChangeDates.TryGetValue(key, out prevChangeDate) ||
                        changeDate > prevChangeDate)
                    {
                        listDelta.Add(value);
                    }
                }

                _dictionaryLatestChangeDates[key] = changeDate;
            }
            
            if (currentIsDelta)
            {
                // The delta list replaces _list, so writing and the dictionary update see only the
                // rows that changed.
                _list = listDelta;
                count = _list.Count;
            }

            _listWasProcessed = true;

            return count;
        }

        #endregion Process List

        #region GetMonitorContentKeyValueRecords

        /// <summary>
        /// Shows the dictionary count when the job keeps one and Count otherwise. The max change
        /// date is shown only once it is set, and the latest-change-date count only after the first
        /// write cycle.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            if (format == MonitorFormat.Csv)
            {
                return GetMonitorContentKeyValueRecordsCsv();
            }

            HtmlWriter ret = new HtmlWriter(DefaultConvertToByteArrayCapacity);

            ret.TableKeyValueRecord("Count",
                string.Format(CultureInfo.InvariantCulture, "{0:n0}", (UseConnectionWithDictionary ? CountDictionary : Count)));

            DateTime maxChangeDateUtc = MaxChangeDatePrevUtc;
            if (!maxChangeDateUtc.Equals(DateTime.MinValue))
            {
                ret.TableKeyValueRecord("Max-Change-Date (UTC)",
                    DateTimeUtility.GetString(maxChangeDateUtc, DateTimeUtility.Format.IsoDateTimeMSec));
            }

            if (_dictionaryLatestChangeDates != null)
            {
                ret.TableKeyValueRecord("Count-Latest-Change-Dates",
                    _dictionaryLatestChangeDates.Count);
            }

            return ret.ToString();
        }

        private string GetMonitorContentKeyValueRecordsCsv()
        {
            // Holds the same rows as the HTML variant, written as "Key,Value" lines.
            StringBuilder ret = new StringBuilder(128);

            DateTime maxChangeDateUtc = MaxChangeDatePrevUtc;

            ret.AppendLine(string.Format("Count,{0:n0}",
                (UseConnectionWithDictionary ? CountDictionary : Count)));

            if (!maxChangeDateUtc.Equals(DateTime.MinValue))
            {
                ret.AppendLine("Max-Change-Date (UTC)," +
                    DateTimeUtility.GetString(maxChangeDateUtc, DateTimeUtility.Format.IsoDateTimeMSec));
            }

            if (_dictionaryLatestChangeDates != null)
            {
                ret.AppendLine(string.Format("Count-Latest-Change-Dates,{0}",
                    _dictionaryLatestChangeDates.Count));
            }

            return ret.ToString();
        }

        #endregion GetMonitorContentKeyValueRecords
    }
}
