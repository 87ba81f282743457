/*
 * Keeps an in-memory dictionary of feed records keyed by TKey, filled either from full and delta
 * binary files or from a list that a subclass queries, and serves it to monitor requests. On the
 * writing side, DoWorkWriting clears the list, lets DoWorkWritingQuery fill it through Add, drops
 * out-of-order delta records in ProcessList, serializes the list, and, with
 * UseConnectionWithDictionary, applies it to the dictionary through UpdateDictionary. On the
 * reading side, DoWorkReadingFull replaces the dictionary from a full file and DoWorkReadingDelta
 * merges a delta file. Merges compare change dates and remember removed keys, so stale records are
 * not put back. Reads and swaps of the dictionary take _lockDictionary.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections;

namespace MivoRia.Common.Server.Feeder
{
    /// <summary>
    /// TValue must be a reference type with a parameterless constructor; the constructor builds one
    /// throwaway instance to test for IIsActive and IName, and those two tests switch active
    /// filtering and name search on or off for the whole job.
    /// </summary>
    public abstract class DictionaryDeltaFullFeederJob<TKey, TValue> : DeltaFullFeederJob, IMonitorQueryBinary, IMonitorQuery
                                                                     where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new()
    {
        /// <summary>
        /// Set once in the constructor; when true, inactive records are dropped on full loads and
        /// full rebuilds, and are treated as removals in delta merges.
        /// </summary>
        private bool _hasIsActiveData = false;
        /// <summary>
        /// Name filtering in GetListItemsByName only happens when this is true; otherwise a search
        /// returns every value.
        /// </summary>
        private bool _hasNameData = false;
        /// <summary>
        /// Makes ProcessList run once per filled list; Clear resets it, so a second ProcessList
        /// call on the same list returns the count it was given.
        /// </summary>
        private bool _listWasProcessed = false;

        /// <summary>
        /// Taken around every read, swap and merge of _dictionary; AddToDictionary and
        /// RemoveFromDictionary also update the deleted and deactivated key sets while holding it.
        /// </summary>
        protected object _lockDictionary = new Object();
        /// <summary>
        /// Null until the first full load, full rebuild or unit-test assignment; full loads replace
        /// the whole instance, while delta merges change it in place.
        /// </summary>
        protected Dictionary<TKey, TValue> _dictionary = null;
        /// <summary>
        /// list of items to be fed.
        /// </summary>
        protected List<TValue> _list = null;
        /// <summary>
        /// Keys removed by a record whose change date is DateTime.MinValue; AddToDictionary refuses
        /// any later insert for such a key and counts it as out of order, until DoWorkReadingFull
        /// clears the set.
        /// </summary>
        private HashSet<TKey> SetDeletedRecords { get; set; } = new HashSet<TKey>();
        /// <summary>
        /// Keys removed with a real change date, mapped to the latest such date; a later insert is
        /// accepted only if strictly newer. Example: deactivated at 10:00, an insert dated 09:59 or
        /// 10:00 is refused, one dated 10:01 is inserted.
        /// </summary>
        private Dictionary<TKey, DateTime> DictionaryDeactivatedRecords { get; set; } = new Dictionary<TKey, DateTime>();
        /// <summary>
        /// stores the latest ChangeDate for each key to prevent out of order updates
        /// </summary>
        protected Dictionary<TKey, DateTime> _dictionaryLatestChangeDates = null;

        public abstract string MonitorName { get; }
        public abstract string MonitorDescription { get; }

        /// <summary>
        /// Called by DoWorkWriting right after Clear; it is expected to fill _list through Add,
        /// because the rest of the write works only on _list.
        /// </summary>
        protected abstract void DoWorkWritingQuery();

        /// <summary>
        /// DateTime.MinValue means "no date": ProcessList always keeps such delta records, and
        /// RemoveFromDictionary puts such keys into the permanent deleted set.
        /// </summary>
        protected abstract DateTime GetChangeDate(TValue value);

        /// <summary>
        /// Both result methods cast the return value to TValue, so it must be a TValue or null;
        /// null falls back to a name search.
        /// </summary>
        protected abstract object GetMonitorItem(long id);


        public int CountDictionary
        {
            // A dictionary that is not loaded counts as zero.
            get { lock (_lockDictionary) { return _dictionary?.Count ?? 0; } }
        }

        public int CountList
        {
            get { return _list?.Count ?? 0; }
        }

        /// <summary>
        /// True once the first feed has completed even if it produced no records, or as soon as the
        /// dictionary holds any entry.
        /// </summary>
        public bool HasDataLoaded {  get { return IsFirstFeedComplete || 0 < CountDictionary ; } }

        protected bool HasIsActiveData
        {
            get { return _hasIsActiveData; }
            set { _hasIsActiveData = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy; ProcessList replaces it with a filtered list during
        /// delta writes.
        /// </summary>
        public List<TValue> ListItemsToBeFed
        {
            get => _list;
        }

        public override int Count
        {
            get
            {
                int ret = 0;
                lock (_lockDictionary)
                {
                    if (UseConnection)
                    {
                        // With a connection the queried list is reported, falling back to the
                        // dictionary when the list is empty, as it is right after Clear; without
                        // one, only the dictionary loaded from file exists.
                        ret = CountList; if (ret == 0) ret = CountDictionary;
                    }
                    else ret = CountDictionary; // using dictionary directly from loaded file
                }
                return ret;
            }
        }


        protected DictionaryDeltaFullFeederJob(bool useConnection, string fileName) : this(useConnection, false, fileName, null) { }
        protected DictionaryDeltaFullFeederJob(bool useConnection, string fileName, string dirName) : this(useConnection, false, fileName, dirName) { }
        protected DictionaryDeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName) : this(useConnection, useConnectionWithDictionary, fileName, null) { }
        /// <summary>
        /// _list is created only when useConnection is true; Add and Clear then touch it only under
        /// UseConnection.
        /// </summary>
        protected DictionaryDeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName) : base(useConnection, useConnectionWithDictionary, fileName, dirName)
        {
            if (useConnection) _list = new List<TValue>();
            TValue v = new TValue();
            _hasIsActiveData = v is IIsActive;
            _hasNameData = v is IName;
        }


        /// <summary>
        /// Returns null when the key is missing or no dictionary is loaded yet.
        /// </summary>
        public TValue this[TKey index]
        {
            get
            {
                TValue ret = default;
                lock (_lockDictionary)
                {
                    _dictionary?.TryGetValue(index, out ret);
                }
                return ret;
            }
        }


        /// <summary>
        /// Searching needs a dictionary (no connection, or a connection with dictionary) and at
        /// least one parameter. An id that parses to a non-negative long selects one item through
        /// GetMonitorItem; otherwise a name search runs unless PreventDefaultSearching is set. For
        /// binary or JSON formats the search returns every record when no name is given.
        /// </summary>
        public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            MonitorFormat format = MonitorFormat.Html;
            bool hasParms = parameters?.Count > 0;
            List<TValue> listItems = null;
            long id = 0;
            string extraTitleInfo = null;
            TValue item = default(TValue);

            SetContentTypeHtml(responseContext);

            if ((!UseConnection || UseConnectionWithDictionary) && hasParms)
            {
                ParseParametersFormat(parameters, responseContext, ref format);
                if (parameters.TryGetValue(MonitorParameterId, out string strId))
                    if (long.TryParse(strId, out id))
                        if (0 <= id)
                        {
                            item = (TValue)GetMonitorItem(id);
                        }

                if (item == null && !PreventDefaultSearching)
                    listItems = GetListItemsByName(parameters, ref extraTitleInfo, IsFormatBinaryOrJson(format));
            }

            return GetMonitorResultsText(parameters, format, item, listItems, id, extraTitleInfo);
        }


        /// <summary>
        /// Follows the same lookup as GetMonitorResults, but produces raw bytes only when the
        /// format is binary and the lookup found an item or list. Every other case goes through the
        /// text path and is encoded as UTF-8.
        /// </summary>
        public virtual byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            byte[] ret;

            bool formatBinary = false;
            bool hasParms = parameters?.Count > 0;
            List<TValue> listItems = null;
            long id = 0;
            MonitorFormat format = MonitorFormat.Html;
            string extraTitleInfo = null;
            TValue item = default(TValue);

            SetContentTypeHtml(responseContext);

            if ((!UseConnection || UseConnectionWithDictionary) && hasParms)
            {
                ParseParametersFormat(parameters, responseContext, ref format);
                if (parameters.TryGetValue(MonitorParameterId, out string strId))
                    if (long.TryParse(strId, out id))
                        if (0 <= id)
                        {
                            item = (TValue)GetMonitorItem(id);
                        }
                if (item == null && !PreventDefaultSearching)
                    listItems = GetListItemsByName(parameters, ref extraTitleInfo, IsFormatBinaryOrJson(format));
                // True when the lookup found something; an empty list from a search also counts.
                formatBinary = item != null || listItems != null;
            }
            if (!IsFormatBinary(format) || !formatBinary)
            {
                string output = formatBinary ? GetMonitorResultsText(parameters, format, item, listItems, id, extraTitleInfo)
                                                : GetMonitorResults(parameters, responseContext);
                ret = Encoding.UTF8.GetBytes(output);
            }
            else
            {
                if (item != null)
                    ret = BinaryFileUtility.ConvertToByteArray<TValue>(item, DefaultConvertToByteArrayCapacity);
                else
                    ret = BinaryFileUtility.ConvertToByteArray<TValue>(listItems, DefaultConvertToByteArrayCapacity * listItems.Count);
                if (format == MonitorFormat.Binary_Compressed) ret = CompressionUtility.Compress(ret);
            }
            return ret;
        }


        #region Monitors

        /// <summary>
        /// The title and closing HTML are written only for Html format. The title is the monitor
        /// anchor followed by ":id=n" for a single item or by extraTitleInfo for a search. With
        /// neither, summary content is shown, titled with MonitorName unless
        /// GetMonitorContentWithParameters set extraTitleInfo.
        /// </summary>
        private string GetMonitorResultsText(IDictionary<string, string> parameters, MonitorFormat format = MonitorFormat.Html
                                              , TValue item = null, List<TValue> listItems = null, long id = 0, string extraTitleInfo = null)
        {
            HtmlWriter ret = new HtmlWriter();

            bool hasParms = parameters?.Count > 0;
            bool includeHeader = format == MonitorFormat.Html;

            if (item != null || listItems != null)
            {
                if (includeHeader)
                {
                    ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                        MonitorQuerySingleton.GetMonitorAnchor(this) + (item != null ? $":{MonitorParameterId}={id}" : extraTitleInfo)));
                }
                if (item != null)
                    ret.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, item));
                else
                    ret.Append(GetMonitorContent(format, listItems));
            }
            else
            {
                string content = hasParms ? GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo)
                                            : GetMonitorContent(format);
                if (includeHeader)
                {
                    ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                            string.IsNullOrEmpty(extraTitleInfo) ? MonitorName : (MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + extraTitleInfo)));

                }
                ret.Append(content);
            }

            if (includeHeader) ret.BodyEndHtmlEnd();

            return ret.ToString();
        }


        /// <summary>
        /// Summary view: the key/value table, then a search section only when the dictionary has
        /// entries and searching is allowed, then the cached metrics; the override of
        /// GetMonitorContentCachedMetrics adds the delta metrics after the full ones.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var strs = new HtmlWriter(2048);
            // labels
            strs.Table().TableKeyValueHeader().Append(GetMonitorContentKeyValueRecords(format)).TableEnd().Hr();

            int count = CountDictionary;
            if (0 < count && !PreventDefaultSearching) strs.Append(CreateSearchSection());
            GetMonitorContentCachedMetrics(format, strs, " (full)");

            return strs.ToString();
        }


        /// <summary>
        /// Hook for subclasses; by default the parameters are ignored and extraTitleInfo is left as
        /// it was.
        /// </summary>
        public virtual string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters
                                               , ref string extraTitleInfo)
        {
            return GetMonitorContent(format);
        }

        #endregion Monitors

        #region Data Handling

        /// <summary>
        ///  Just reads dictionary object.
        /// </summary>
        protected override bool DoWorkReadingFull()
        {
            // Returns false and leaves the dictionary untouched when the working full file does
            // not exist.
            string fileName = NewWorkingFullFile;
            if (!File.Exists(fileName)) return false;

            ILogger log = Log;
            LoggerTimer lt = new LoggerTimer(log, "file=" + fileName) { };
            IBinaryReaderWriter header = CreateHeader();
            Dictionary<TKey, TValue> dictionary = null;
            // The full file is the new baseline, so removals remembered from earlier deltas no
            // longer block inserts.
            SetDeletedRecords.Clear();
            DictionaryDeactivatedRecords.Clear();
            if (_hasIsActiveData)
            {
                List<TValue> list = null;

                BinaryFile.Deserialize(fileName, header, ref list, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
                // Capacity is 1.5 times the record count plus one, e.g. 1000 records reserve 1501
                // slots.
                dictionary = new Dictionary<TKey, TValue>( 1 + (int)(1.5 * list.Count));

                IIsActive iIsActive;
                TKey key;
                foreach (TValue value in list) 
                {
                    key = (TKey)value.Key;
                    iIsActive = value as IIsActive; 
                    // Inactive records never enter the dictionary; if a key repeats, the later
                    // active record wins.
                    if (iIsActive.IsActive) dictionary[key] = value;
                }
            }
            else
            {
                // Without IIsActive the file is deserialized directly as a dictionary instead of a
                // list, so the expected file layout depends on TValue.
                BinaryFile.Deserialize(fileName, header, ref dictionary, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
            }
            // The hook runs before the swap, so readers never see a dictionary the subclass has
            // not yet finalized.
            PreFinalizeDictionaryFull(dictionary);
            lock (_lockDictionary)
            {
                _dictionary = dictionary;
            }

            Match match = RegexFilePatternFull.Match(fileName);
            // The first capture group of the full-file pattern is parsed as the UTC feed time;
            // with no match LastFullFeedUtc keeps its previous value.
            if (match.Success) LastFullFeedUtc = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString());

            lt.Counter = CountDictionary;
            lt.Stop();

            return true;
        }

        /// <summary>
        /// Merges the delta through UpdateDictionary; if no dictionary is loaded yet,
        /// UpdateDictionary instead builds a new dictionary from this delta alone.
        /// </summary>
        protected override bool DoWorkReadingDelta(string deltaWorkingFile)
        {
            string fileName = deltaWorkingFile;
            if (!File.Exists(fileName)) return false;

            Type type = typeof(TValue);
            ILogger log = Log;
            LoggerTimer lt = new LoggerTimer(log, "file=" + fileName) { };
            IBinaryReaderWriter header = CreateHeader();
            List<TValue> list = null;

            BinaryFile.Deserialize<TValue>(fileName, header, ref list, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);

            int countInserts = 0, countUpdates = 0, countDeletes = 0, countOutOfOrder = 0;
            UpdateDictionary(true, list, ref countInserts, ref countUpdates, ref countDeletes, ref countOutOfOrder);

            Match match = RegexFilePatternDelta.Match(fileName);
            // With no match on the delta-file pattern, LastDeltaFeedUtc keeps its previous value.
            if (match.Success) LastDeltaFeedUtc = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString());

            lt.Counter = list.Count;
            lt.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts={0}, updates={1}, deletes={2}, out_of_order={3}"
                                        , countInserts, countUpdates, countDeletes, countOutOfOrder);
            lt.Stop();

            return true;
        }


        /// <summary>
        /// The order matters: Clear empties the list and resets the processed flag, the query
        /// refills it, the change-date map must exist before ProcessList, and the file is written
        /// before the dictionary is updated from the same list.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            string fileName = DirectoryOutputFileName;
            bool currentIsDelta = CurrentIsDelta;
            string deltaOrFull = (currentIsDelta ? LabelDelta : LabelFull);
            LoggerTimer lt = new LoggerTimer(Log, "(" + deltaOrFull + ") - file=" + fileName);

            Clear();
            DoWorkWritingQuery();

            int count = _list.Count;
            // Equals currentIsDelta: only delta writes drop out-of-order records.
            bool filterChangeDate = CurrentIsDelta;
            CreatedDictionaryLatestChangeDates();
            if (0 < count)
            {
                // For full writes ProcessList keeps every record but still stores its change date,
                // so later delta writes are filtered against them.
                count = ProcessList(count, filterChangeDate);
            }

            int countInserts = 0, countUpdates = 0, countDeletes = 0, countOutOfOrder = 0;
            // Writes _list, which for deltas is now the filtered list; a count of zero writes no
            // file.
            WriteSerializedOutput(count, fileName, filterChangeDate);
            if (UseConnectionWithDictionary)
            {
                // The dictionary is updated from the filtered list, so out-of-order delta records
                // reach neither the file nor the dictionary.
                UpdateDictionary(currentIsDelta, _list, ref countInserts, ref countUpdates, ref countDeletes, ref countOutOfOrder);
                if (currentIsDelta) lt.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts={0}, updates={1}, deletes={2}", countInserts, countUpdates, countDeletes);
            }

            lt.Counter = _list.Count;
            lt.Stop();

            return true;
        }


        /// <summary>
        /// Nothing is written when count is zero. The full/delta flag and the record count are set
        /// only when the header is a DeltaFullFeederFileHeader.
        /// </summary>
        protected virtual void WriteSerializedOutput(int count, string filePath, bool currentIsDelta)
        {
            if (0 < count)
            {
                var header = CreateHeader();
                if (header is DeltaFullFeederFileHeader feederFileHeader)
                {
                    feederFileHeader.IsFullFeed = !currentIsDelta;
                    feederFileHeader.Count = count;
                }
                BinaryFile.Serialize<TValue>(filePath, header, _list, IsCompressed, Log);
            }
        }


        private void CreatedDictionaryLatestChangeDates()
        {
            // Created once and kept across writes, so each delta is compared against dates seen in
            // earlier full and delta writes.
            _dictionaryLatestChangeDates = _dictionaryLatestChangeDates ?? new Dictionary<TKey, DateTime>( 1 + 1000 );
        }

        // initialize _dictionaryLatestChangeDates, if needed
        // filter out items that are out of order based upon _dictionaryLatestChangeDates
        protected int ProcessList(int count, bool currentIsDelta)
        {
            // Already filtered since the last Clear: the count is returned unchanged and no dates
            // are stored again.
            if (_listWasProcessed) return count;

            CreatedDictionaryLatestChangeDates();

            List<TValue> listFiltered = (currentIsDelta ? new List<TValue>(count) : null);
            TValue value;
            TKey key;
            DateTime changeDate, changeDateCompare;

            for (int i = 0; i < count; i++)
            {
                value = _list[i];
                key = (TKey)value.Key;
                changeDate = GetChangeDate(value);
                // A delta record is kept if it has no date, its key was never seen, or it is
                // strictly newer. Example: stored 10:00; a record at 10:00 is dropped, one at
                // 10:01 is kept.
                if (currentIsDelta && (changeDate.Equals(DateTime.MinValue) || !_dictionaryLatestChangeDates.TryGetValue(key, out changeDateCompare) || changeDate > changeDateCompare))
                {
                    listFiltered.Add(value);
                }
                // Stored for every record, including dropped ones and full writes, so the map
                // holds the last date seen in list order.
                _dictionaryLatestChangeDates[key] = changeDate;
            }
            if (currentIsDelta)
            {
                // Only deltas replace the list; full writes keep every record.
                _list = listFiltered;
                count = _list.Count;
            }
            _listWasProcessed = true;

            return count;
        }


        #endregion Data Handling

        #region Feed Monitors

        /// <summary>
        /// CSV gets its own plain-text rows. Count shows the dictionary size when a connection runs
        /// with a dictionary, and the Count property otherwise; the max change date row is left out
        /// while it is still DateTime.MinValue.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            if (MonitorFormat.Csv == format) {
                return GetMonitorContentKeyValueRecordsCsv();
            }

            HtmlWriter strs = new HtmlWriter(DefaultConvertToByteArrayCapacity);

            strs.TableKeyValueRecord("Count", string.Format(CultureInfo.InvariantCulture, "{0:n0}",
                                           UseConnectionWithDictionary ? CountDictionary : Count));

            DateTime changeDate = MaxChangeDatePrevUtc;
            if (!changeDate.Equals(DateTime.MinValue)) {
                strs.TableKeyValueRecord("Max-Change-Date (UTC)", DateTimeUtility.GetString(changeDate, DateTimeUtility.Format.DateTimeSpaceSeparatedMilis));
            }

            if (_dictionaryLatestChangeDates != null) strs.TableKeyValueRecord("Count-Latest-Change-Dates", _dictionaryLatestChangeDates.Count);

            return strs.ToString();
        }

        /// <summary>
        /// Same rows as the HTML table, one "label,value" line each.
        /// </summary>
        private string GetMonitorContentKeyValueRecordsCsv()
        {
            StringBuilder sb = new StringBuilder(128);

            sb.AppendLine($"Count,{(UseConnectionWithDictionary ? CountDictionary : Count):n0}");

            DateTime changeDate = MaxChangeDatePrevUtc;
            if (!changeDate.Equals(DateTime.MinValue)) {
                sb.AppendLine($"Max-Change-Date (UTC),{DateTimeUtility.GetString(changeDate, DateTimeUtility.Format.DateTimeSpaceSeparatedMilis)}");
            }

            if (_dictionaryLatestChangeDates != null) sb.AppendLine($"Count-Latest-Change-Dates,{_dictionaryLatestChangeDates.Count}");

            return sb.ToString();
        }

        protected virtual void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<TValue> listItems, ref string extraTitleInfo) { }

        /// <summary>
        /// Writes the base metrics and then the delta metrics under one hold of the metrics lock,
        /// so both come from the same moment.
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
        /// Returns a new dictionary holding the same TValue references, or null when nothing is
        /// loaded; later merges do not change the returned dictionary.
        /// </summary>
        public Dictionary<TKey, TValue> GetDictionary()
        {
            Dictionary<TKey, TValue> ret = null;

            lock(_lockDictionary)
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
        /// Runs only when the dictionary has entries and either a name parameter is present or
        /// searchAllIfNoNameSearch is set; otherwise listItems stays null unless the custom hook
        /// sets it. Without a usable name filter every value is returned.
        /// </summary>
        protected virtual List<TValue> GetListItemsByName(IDictionary<string, string> parameters
                                                    , ref string extraTitleInfo, bool searchAllIfNoNameSearch = false)
        {
            List<TValue> listItems = null;

            string regexName;
            if (0 < CountDictionary
                && (parameters.TryGetValue(MonitorParameterName, out regexName) || searchAllIfNoNameSearch))
            {
                bool hasNameFilter = _hasNameData && !string.IsNullOrEmpty(regexName);
                if (hasNameFilter) extraTitleInfo = string.Format(CultureInfo.InvariantCulture, ":name={0}", regexName);

                try
                {
                    // The pattern comes from request parameters. An invalid pattern, or a match
                    // past the one-second timeout, throws inside the try and yields an empty or
                    // null list, except in unit-test mode.
                    Regex regexExpression = hasNameFilter ?
                                                new Regex(regexName, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)) : null;
                    listItems = new List<TValue>();
                    List<TValue> values = null;
                    lock (_lockDictionary)
                    {
                        // Checked again inside the lock, because the dictionary may have been
                        // swapped or emptied since the first check.
                        if (0 < CountDictionary)
                        {
                            if (regexExpression != null)
                            {
                                // Values are copied so the pattern is matched outside the lock.
                                values = _dictionary.Values.ToList();
                            }
                            else // all
                            {
                                listItems.AddRange(_dictionary.Values);
                            }
                        }
                    }
                    if (values != null)
                    {
                        IName iName;
                        string name;
                        foreach (TValue val in values)
                        {
                            iName = val as IName;
                            if (iName != null)
                            {
                                name = iName.Name ?? string.Empty;
                                // A null name is matched as an empty string, so a pattern such as
                                // ^$ finds records without a name.
                                if (regexExpression.Match(name).Success) listItems.Add(val);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    if (IsInUnitTestMode) throw; // let's not hide errors during unit testing
                }
            }
            // Always called, even when no search ran, and may replace or extend listItems and the
            // title.
            GetCustomMonitorResults(parameters, ref listItems, ref extraTitleInfo);

            return listItems;
        }


        /// <summary>
        /// CSV writes the summary rows, the search count, then one "key,name" row per item, using
        /// ToString when TValue has no name. The default branch renders the same as HTML tables.
        /// JSON serializes only the list, without summary rows. The order of the case labels has no
        /// effect on which branch runs.
        /// </summary>
        protected virtual string GetMonitorContent(MonitorFormat format, IList<TValue> listItems)
        {
            switch (format)
            {
                case MonitorFormat.Csv:
                    {
                        StringBuilder strsCsv = new StringBuilder(DefaultConvertToByteArrayCapacity);

                        int countSearch = listItems.Count;

                        strsCsv.AppendLine("Key,Value");
                        strsCsv.Append(GetMonitorContentKeyValueRecords(format));
                        strsCsv.AppendLine($"Count-Search,{countSearch:n0}");

                        if (0 < countSearch)
                        {
                            strsCsv.AppendLine("----------,----------");
                            strsCsv.AppendLine($"ID,Name{GetMonitorContentAdditionalHeaders(format)}");
                            for (int i = 0; i < countSearch; i++)
                            {
                                TValue val = listItems[i];
                                IName iName = val as IName;
                                strsCsv.AppendLine($"{val.Key},{(iName != null ? iName.Name : (val.ToString()))}{GetMonitorContentAdditionalContent(format, val)}");
                            }
                        }

                        return strsCsv.ToString();
                    }
                default:
                    {
                        HtmlWriter strs = new HtmlWriter(DefaultConvertToByteArrayCapacity);

                        int countSearch = listItems.Count;

                        strs.Table().TableKeyValueHeader();
                        strs.Append(GetMonitorContentKeyValueRecords(format));
                        strs.TableKeyValueRecord("Count-Search", countSearch);
                        strs.TableEnd();

                        if (0 < countSearch)
                        {
                            strs.Hr();
                            strs.Table().Tr().Th("ID").Th("Name").Append(GetMonitorContentAdditionalHeaders(format)).TrEnd();
                            for (int i = 0; i < countSearch; i++)
                            {
                                TValue val = listItems[i];
                                IName iName = val as IName;
                                // Keys that parse as long become anchor links to that item's
                                // monitor page; other keys are shown as plain text.
                                string strId = ((val)?.Key).ToString();
                                if (long.TryParse(strId, out long id)) strId = MonitorQuerySingleton.GetMonitorAnchor(this, id);

                                strs.Tr().Td(strId)
                                        .Td((iName != null ? (iName.Name ?? "&nbsp;") : val.ToString()))
                                        .Append(GetMonitorContentAdditionalContent(format, val))
                                        .TrEnd();
                            }
                            strs.TableEnd();
                        }

                        return strs.ToString();
                    }
                case MonitorFormat.Json:
                    {
                        return JsonObject.ToJson(listItems);
                    }
            }
        }


        /// <summary>
        /// Appended directly after the Name column in both CSV and HTML, so CSV output must start
        /// with its own comma and HTML output must be header cells.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return string.Empty;
        }


        /// <summary>
        /// Appended after the Name cell for each item, with the same rules as the additional
        /// headers.
        /// </summary>
        protected virtual string GetMonitorContentAdditionalContent(MonitorFormat format, TValue item)
        {
            return string.Empty;
        }

        #endregion Feed Monitors

        #region Support

        /// <summary>
        /// Swaps in the given instance as is, without running PreFinalizeDictionaryFull.
        /// </summary>
        public virtual void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
        {
            lock(_lockDictionary)
            {
                _dictionary = dictionary;
            }
        }


        /// <summary>
        /// Ignored without a connection, since no list exists then.
        /// </summary>
        protected void Add(TValue data)
        {
            if (UseConnection) _list.Add(data);
        }


        /// <summary>
        /// Resetting the flag lets the next ProcessList filter the newly queried list.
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
        /// Called with the complete new dictionary before it is published, both on full file reads
        /// and full rebuilds in UpdateDictionary.
        /// </summary>
        protected virtual void PreFinalizeDictionaryFull(IDictionary<TKey, TValue> dictionaryFull) { }
        /// <summary>
        /// Called for every item passed to AddToDictionary before the date check, so it also runs
        /// for records that end up refused.
        /// </summary>
        protected virtual void PreFinalizeDictionaryDeltaItem(TValue item) { }

        /// <summary>
        /// When the time-interval metric job exists, byte and record metrics are added only when
        /// positive, and the processing time is always added, under the category MonitorName plus
        /// "_delta" or "_full". The base metric is recorded in every case.
        /// </summary>
        protected override void AddCachedMetric(FeederMetric metric)
        {
            var tim = TimeIntervalMetricJob.Instance;
            if (tim != null)
            {
                DateTime changeTime = metric.Timestamp;
                string metricCategory = MonitorName + (CurrentIsDelta ? "_delta" : "_full");
                if (0 < metric.FileSize)
                {
                    tim.AddMetric(string.Format(TimeIntervalKeyBytesFormat, metricCategory), changeTime, 0, true, metric.FileSize, false, null, null, string.Format(TimeIntervalKeyBytesFormatDescription, metricCategory));
                }
                if (0 < metric.Count)
                {
                    tim.AddMetric(string.Format(TimeIntervalKeyRecordsFormat, metricCategory), changeTime, 0, true, metric.Count, false, null, null, string.Format(TimeIntervalKeyRecordsFormatDescription, metricCategory));
                }
                                
                tim.AddMetric(string.Format(TimeIntervalKeySpanMSecFormat, metricCategory), changeTime, 0, metric.IsSuccess, (long)metric.ProcessTime.TotalMilliseconds, false, null, null, string.Format(TimeIntervalKeySpanMSecFormatDescription, metricCategory));
            }
            base.AddCachedMetric(metric);
        }


        /// <summary>
        /// Called only from the delta merge path, where _dictionary was non-null. An existing key
        /// is replaced only by a strictly newer record; a new key must pass the deleted and
        /// deactivated checks. Anything refused is counted as out of order.
        /// </summary>
        protected virtual void AddToDictionary(TKey key, TValue value, ref int countInserts, ref int countUpdates, ref int countOutOfOrder)
        {
            PreFinalizeDictionaryDeltaItem(value);
            lock (_lockDictionary)
            {
                TValue curValue;
                DateTime changeDateValue = GetChangeDate(value);
                if (!_dictionary.TryGetValue(key, out curValue))
                {
                    // Example: key deactivated at 10:00; an insert dated 10:01 passes, one dated
                    // 09:30 is counted as out of order; a key in the deleted set is always
                    // refused.
                    if (!SetDeletedRecords.Contains(key) && (!DictionaryDeactivatedRecords.TryGetValue(key, out DateTime changeDate) || changeDateValue > changeDate))
                    {
                        _dictionary.Add(key, value);
                        ++countInserts;
                    }
                    else
                        ++countOutOfOrder;
                }
                else
                {
                    DateTime changeDate = GetChangeDate(curValue);
                    // Equal dates are refused too, so replaying the same record counts as out of
                    // order and not as an update.
                    if (changeDateValue > changeDate)
                    {
                        _dictionary[key] = value;
                        ++countUpdates;
                    }
                    else
                        ++countOutOfOrder;
                }
            }
        }


        /// <summary>
        /// A delete is counted only if the key was present, but the removal is remembered either
        /// way, so older inserts for unseen keys are blocked as well.
        /// </summary>
        protected virtual void RemoveFromDictionary(TKey key, TValue value, ref int countDeletes)
        {
            lock (_lockDictionary)
            {
                if (_dictionary.Remove(key)) ++countDeletes;
                DateTime changeDate = GetChangeDate(value);
                if (changeDate.Equals(DateTime.MinValue)) {
                    SetDeletedRecords.Add(key);
                } else {
                    // Keeps the later date. Example: deactivated at 10:00, then a stale
                    // deactivation dated 09:00 still leaves 10:00.
                    if (DictionaryDeactivatedRecords.TryGetValue(key, out DateTime prevCD)) changeDate = DateTimeUtility.Max(changeDate, prevCD);
                    DictionaryDeactivatedRecords[key] = changeDate;
                }
            }
        }

        /// <summary>
        /// A delta with an existing dictionary is merged record by record. A full update, or a
        /// delta before anything is loaded, builds a fresh dictionary and swaps it in.
        /// </summary>
        protected void UpdateDictionary(bool isDelta, List<TValue> list, ref int countInserts, ref int countUpdates, ref int countDeletes, ref int countOutOfOrder)
        {
            bool isDeltaUpdate = false;
            bool hasDictionary;
            int count = list.Count;
            int i = 0;

            lock (_lockDictionary)
            {
                hasDictionary = _dictionary != null;
                if (isDelta & hasDictionary) isDeltaUpdate = true;
            }

            // Only the merge decision is taken here; each record takes the lock again inside
            // AddToDictionary or RemoveFromDictionary.
            if (isDeltaUpdate)
            {
                if (_hasIsActiveData)
                {
                    TKey key;
                    TValue value;
                    IIsActive isActive;

                    for (; i < count; i++)
                    {
                        value = list[i];
                        key = (TKey)value.Key;
                        isActive = value as IIsActive;
                        // Inactive records in a delta are removals, and they also record the
                        // tombstone used to block later stale inserts.
                        if (isActive.IsActive)
                            AddToDictionary(key, value, ref countInserts, ref countUpdates, ref countOutOfOrder);
                        else
                            RemoveFromDictionary(key, value, ref countDeletes);
                    }
                }
                else
                {
                    for (; i < count; i++)
                    {
                        TValue value = list[i];
                        TKey key = (TKey)value.Key;
                        AddToDictionary(key, value, ref countInserts, ref countUpdates, ref countOutOfOrder);
                    }
                }
            }
            else
            {
                // Capacity is 1.5 times the count with a floor of 17, e.g. 100 records reserve 150
                // slots and 5 records reserve 17.
                Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(Math.Max(17, (int)(1.5 * count)));
                IIsActive isActive;
                TValue value;
                TKey key;
                for (; i < count; i++)
                {
                    value = list[i];
                    // Inactive records are skipped, also when rebuilding over an existing
                    // dictionary on a full write, as DoWorkReadingFull does.
                    if (_hasIsActiveData)
                    {
                        isActive = value as IIsActive;
                        if (!isActive.IsActive) continue;
                    }
                    key = (TKey)value.Key;
                    // A repeated key keeps the last record in list order, without any change-date
                    // comparison.
                    dictionary[key] = value;
                }
                // The hook sees the complete dictionary before readers can, matching
                // DoWorkReadingFull.
                PreFinalizeDictionaryFull(dictionary);
                lock (_lockDictionary)
                {
                    _dictionary = dictionary;
                }
            }
        }


        #endregion Support
    }
}
