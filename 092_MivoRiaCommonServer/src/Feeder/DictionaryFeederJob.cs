using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Utility.Extensions;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace MivoRia.Common.Server.Feeder
{
    public abstract class DictionaryFeederJob<TKey, TValue>
        : FeederJob
        , IMonitorQueryBinary
        where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeaderContentFooter, new()
    {
        protected object _lockDictionary = new object();
        protected Dictionary<TKey, TValue> _dictionary;
        protected List<TValue> _list;
        private bool _forceSerialization;
        private bool _hasIsActiveData;
        private bool _hasNameData;
        protected const string ParameterRunFreqSecFormat = "RunFreqSec{0}";
        protected const string ParameterRunFreqSecFormatDescription = "Specifies the frequency for running the dictionary feed for the {0}.";

        #region Constructors

        protected DictionaryFeederJob(bool useConnection, string fileName)
            : this(useConnection, false, fileName, null)
        {
        }

        protected DictionaryFeederJob(bool useConnection, string fileName, string dirName)
            : this(useConnection, false, fileName, dirName)
        {
        }

        protected DictionaryFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName)
            : this(useConnection, useConnectionWithDictionary, fileName, null)
        {
        }

        protected DictionaryFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName)
            : base(useConnection, useConnectionWithDictionary, fileName, dirName)
        {
            if (useConnection)
            {
                // The list is only needed when this job writes the file itself; reading-only jobs
                // leave it null, and CountList then reports 0.
                _list = new List<TValue>();
            }

            var item = new TValue();
            // Probed once on a throwaway instance so the per-record loops can test a bool instead
            // of a type check; TValue therefore needs a cheap parameterless constructor.
            _hasIsActiveData = (item is IIsActive);
            _hasNameData = (item is IName);
        }
        #endregion

        #region Abstract Stuff
        public abstract string MonitorName { get; }
        public abstract string MonitorDescription { get; }

        protected abstract void DoWorkWritingQuery();

        protected abstract Object GetMonitorItem(long id);
        #endregion

        #region Properties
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

        public int CountList
        {
            get
            {
                return _list?.Count ?? 0;
            }
        }

        protected bool ForceSerialization
        {
            get
            {
                return _forceSerialization;
            }
            set
            {
                _forceSerialization = value;
            }
        }

        /// <summary>
        /// Used for monitoring to know if some first thing has happened or not yet.
        /// 
        /// It only makes sense to call this for Feeder instances where useConnectionWorkDictionary is true; otherwise, there isn't
        /// anything interesting to do with this.
        /// </summary>
        public bool HasDataLoaded
        {
            get
            {
                // True after the first feed completes, or as soon as any data is in the
                // dictionary, even if that feed has not yet been marked complete.
                return (IsFirstFeedComplete || (0 < CountDictionary));
            }
        }

        protected bool HasIsActiveData
        {
            get
            {
                return _hasIsActiveData;
            }
            set
            {
                _hasIsActiveData = value;
            }
        }

        public override int Count
        {
            get
            {
                int answer = 0;
                lock (_lockDictionary)
                {
                    if (base.UseConnection)
                    {
                        // A writing job reports the size of its last query result; until that has
                        // produced anything, the loaded dictionary count is shown instead.
                        answer = this.CountList; // If 0, then fall back to pull it from the dictionary 
                        if (0 == answer)
                            answer = CountDictionary;
                    }
                    else
                    {
                        answer = CountDictionary;
                    }
                }

                return answer;
            }
        }
        #endregion

        #region Common Implementation
        public TValue this[TKey index]
        {
            get
            {
                TValue answer = default(TValue);

                lock (_lockDictionary)
                {
                    // A missing key or a dictionary that has not been loaded yet both yield null,
                    // because TValue is a class.
                    _dictionary?.TryGetValue(index, out answer);
                }

                return answer;
            }
        }
        #endregion

        public virtual String GetMonitorResults(IDictionary<String, String> parameters, IMonitorQueryResponseContext responseContext)
        {
            var format = MonitorFormat.html;
            var isParameters = (0 < (parameters?.Count ?? 0));
            List<TValue> listItems = null;
            long id = 0L;
            String titleExtraInfo = null;
            TValue item = default(TValue);

            SetContentTypeHtml(responseContext);

            // Lookup by id or name only happens when this instance holds a dictionary; otherwise
            // the default summary is produced.
            if (((!UseConnection) || UseConnectionWithDictionary) && isParameters)
            {
                ParseParametersFormat(parameters, responseContext, ref format);

                String s;

                // First try to just find it based on the id, and return that if you find it; this has the highest precedence; canonically from response object
                if (parameters.TryGetValue(MonitorParameterId, out s) && long.TryParse(s, out id) && (0 <= id))
                {
                    item = (TValue)GetMonitorItem(id);
                }

                // Then second level, try to search it
                if ((null == item) && !this.PreventDefaultSearching)
                {
                    // Search for the one if we are not doing the item directly; this has the second highest precedence; canonically from request object
                    listItems = GetListItemsByName(parameters, ref titleExtraInfo, IsFormatBinaryOrJson(format));
                }
            }

            return GetMonitorResultsText(parameters, format, item, listItems, id, titleExtraInfo);
        }

        public virtual byte[] GetMonitorResultsBinary(IDictionary<String, String> parameters, IMonitorQueryResponseContext responseContext)
        {
            byte[] rawBytes;
            var anyData = false;

            // Figure out the format and the potential id

            var isParameters = (0 < (parameters?.Count ?? 0));
            var id = 0L;
            List<TValue> listItems = null;
            String titleExtraInfo = null;
            TValue item = default(TValue);
            var format = MonitorFormat.html;

            SetContentTypeHtml(responseContext);

            if (((!UseConnection) || UseConnectionWithDictionary) && isParameters)
            {
                ParseParametersFormat(parameters, responseContext, ref format);

                String s;

                // First try to just find it based on the id, and return that if you find it; this has the highest precedence; canonically from response object
                if (parameters.TryGetValue(MonitorParameterId, out s) && long.TryParse(s, out id) && (0 <= id))
                {
                    item = (TValue)GetMonitorItem(id);
                }

                // Then second level, try to search it
                if ((null == item) && !this.PreventDefaultSearching)
                {
                    // Search for the one if we are not doing the item directly; this has the second highest precedence; canonically from request object
                    listItems = GetListItemsByName(parameters, ref titleExtraInfo, IsFormatBinaryOrJson(format));
                }

                // Only set inside the parameter branch, so a request without parameters always
                // gets text output, even when binary was asked for.
                anyData = ((null != item) || (null != listItems));
            }

            if (IsFormatBinary(format) && anyData)
            {
                if (null != item)
                {
                    rawBytes = BinaryFileUtility.ConvertToByteArray(item, DefaultConvertToByteArrayCapacity);
                }
                else
                {
                    // The buffer is sized per item, e.g. 50 items reserve 50 times the default
                    // capacity.
                    rawBytes = BinaryFileUtility.ConvertToByteArray(listItems, DefaultConvertToByteArrayCapacity * listItems.Count);
                }
                if (MonitorFormat.binarycompressed == format)
                {
                    rawBytes = MivoRia.Common.Core.Utility.CompressionUtility.Compress(rawBytes);
                }
            }
            else
            {
                // If not binary, or there is no item and no list items; just do all the results at once

                // NOTE: this does most functionality and then writes it out as UTF-8 (for HTML, JSON, and CSV)
                String s = (anyData)
                        ? GetMonitorResultsText(parameters, format, item, listItems, id, titleExtraInfo)
                        : GetMonitorResults(parameters, responseContext);

                rawBytes = Encoding.UTF8.GetBytes(s);
            }

            return rawBytes;
        }

        /// <summary>
        /// This is used by both GetMonitorResults and GetMonitorResultsBinary; in the mean time, we need to provide a bit of customization that should be internal to this call.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="format"></param>
        /// <param name="item"></param>
        /// <param name="listItems"></param>
        /// <param name="id"></param>
        /// <param name="extraTitleInfo"></param>
        /// <returns></returns>
        private String GetMonitorResultsText(IDictionary<String, String> parameters, MonitorFormat format = MonitorFormat.html, TValue item = null, List<TValue> listItems = null, long id = 0L, String extraTitleInfo = null)
        {
            var answer = new Common.Core.Web.HtmlWriter();
            var isParameters = (0 < (parameters?.Count ?? 0));
            var isSectionTitle = (MonitorFormat.html == format);

            // i.e., output must be HTML for body end, same as above for title...

            if ((null != item) || (null != listItems))
            {
                // Handle the title prelude if it's HTML...
                if (isSectionTitle)
                {
                    // The title names the id for a single item, or the search text for a list.
                    answer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}{((null != item) ? $":{MonitorParameterId}={id}" : extraTitleInfo)}"));
                }

                // ... titles
                if (null != item)
                {
                    answer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, item));
                }
                else // default if (null != listItems) 
                {
                    answer.Append(GetMonitorContent(format, listItems));
                }
            }
            else
            {
                var monitorResults = isParameters
                    ? GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo)
                    : GetMonitorContent(format);

                // Handle the title prelude if it's HTML...
                if (isSectionTitle)
                {
                    answer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, (String.IsNullOrEmpty(extraTitleInfo) ? this.MonitorName : $"{MonitorQuerySingleton.GetMonitorAnchor(this)}:{extraTitleInfo}")));
                }

                answer.Append(monitorResults);
            }

            // Handle just HTML stuff here...
            if (isSectionTitle)
            {
                // Only HTML output gets closing tags; CSV and JSON are returned as built.
                answer.BodyEndHtmlEnd();
            }

            return answer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var answer = new HtmlWriter(DefaultConvertToByteArrayCapacity);
            var count = Count;

            answer.Table()
                .TableKeyValueHeader()
                .TableKeyValueRecord("Count", count.ToString("n0"))
                .Append(GetMonitorContentKeyValueRecords(format))
                .TableEnd()
                .Hr();
            if ((0 < count) && !this.PreventDefaultSearching)
            {
                answer.Append(CreateSearchSection());
            }

            GetMonitorContentCachedMetrics(format, answer, null);

            return answer.ToString();
        }

        protected override void AddCachedMetric(FeederMetric metric)
        {
            var metricJob = TimeIntervalMetricJob.Instance;
            if (null != metricJob)
            {
                var dt = metric.Timestamp;

                // Byte and record metrics are skipped when zero, so a pass with no data does not
                // add zero samples; the timing metric is always recorded with the success flag.
                if (0L < metric.FileSize)
                {
                    metricJob.AddMetric(
                        String.Format(TimeIntervalKeyBytesFormat, this.MonitorName),
                        dt,
                        0L,
                        true,
                        metric.FileSize, //
                        false,
                        null, null, String.Format(TimeIntervalKeyBytesFormatDescription, this.MonitorName));
                }

                if (0L < metric.Count)
                {
                    metricJob.AddMetric(
                        String.Format(TimeIntervalKeyRecordsFormat, this.MonitorName),
                        dt,
                        0L,
                        true,
                        metric.Count, //
                        false,
                        null, null, String.Format(TimeIntervalKeyRecordsFormatDescription, this.MonitorName));
                }

                metricJob.AddMetric(
                    String.Format(TimeIntervalKeySpanMSecFormat, this.MonitorName),
                    dt,
                    0L,
                    metric.IsSuccess,
                    (long)metric.ProcessTime.TotalMilliseconds, //
                    false,
                    null, null, String.Format(TimeIntervalKeySpanMSecFormatDescription, this.MonitorName));
            }

            base.AddCachedMetric(metric);
        }

        /// <summary>
        /// Loads the data file into a fresh dictionary, recovering missing keys from the ".bak"
        /// file next to it when the primary file fails to deserialize. Returns false when no
        /// readable file exists or a corrupt file has no backup, keeping the loaded dictionary; a
        /// corrupt file with a backup returns true after swapping in what could be read.
        /// </summary>
        protected bool DoWorkResilientReading()
        {
            // First see if you can see the file	
            var fileName = (UseConnection) ? DirectoryOutputFileName : DirectoryWorkingFileName;

            if (false == System.IO.File.Exists(fileName))
            {
                // On the first read with a connection, the output file may not exist yet, so the
                // most recent working file is tried once instead; later iterations just report
                // that nothing was read.
                if (UseConnection && IsFirstReadIteration)
                {
                    fileName = GetMostRecentWorkingFile();

                    // Force first reading iteration to check for working file.
                    if (false == System.IO.File.Exists(fileName))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // If you can, read the whole thing into memory (you will read out the entire contents, and build a new dictionary (may be large, probably is) 
            var logger = Log;
            var timer = new LoggerTimer(logger, "file=" + fileName);
            var header = this.CreateHeader();
            var dataList = (List<TValue>)null;
            bool usedBackup = false;
            var backupFile = fileName + ".bak";

            try
            {
                // A failure here is not rethrown; the backup file is read below only when it
                // exists, otherwise the loaded dictionary is kept.
                BinaryFile.Deserialize<TValue>(fileName, header, ref dataList, this.IsCompressed, logger, false, SleepMSecWhenAnotherProcessControlsFile);
            }
            catch (Exception exc)
            {
                if (System.IO.File.Exists(backupFile))
                {
                    Log?.Warn(Logger.GetExceptionMessage(exc, $" (File corruption detected for \"{fileName}\", attempting to recover missing items from backup file.)", true, true));
                    usedBackup = true;
                }
                else
                {
                    Log?.Error(Logger.GetExceptionMessage(exc, $" (File corruption detected for \"{fileName}\" and backup file doesn't exist.)", true, true));
                    return false;
                }
            }

            // No need to bother to do editing of the existing dictionary and doing insert/update/delete because we are "resilient" and want fast updates, and know
            // the underlying file we are getting data from is constantly being updated by an agent(thus, not incremental usually).
            // NOTE: This allocation policy may give too much extra space, and we might want to trim the AllocatedSize to be the same as the Size (as already been
            //       done for the lists we create); however, just starting out this will default to 2 * recordCount + 1 (in that there could be records that are
            //       not active anymore, but have not been explicitly deletd from the underlying file).
            var freshDictionary = new Dictionary<TKey, TValue>(2 * dataList.SafeCount() + 1);

            // Add primary file items to the dictionary.
            if (dataList is not null)
            {
                foreach (var item in dataList)
                {
                    var key = (TKey)item.Key;

                    var itemActive = item as IIsActive;

                    // When TValue implements IIsActive, inactive records are dropped so that
                    // lookups never return them; when it does not, every record is kept. The cast
                    // cannot yield null here because _hasIsActiveData was set from the same type.
                    if (!_hasIsActiveData || itemActive.IsActive)
                    {
                        freshDictionary[key] = item;
                    }
                }
            }

            // if we found data in the backup file...
            if (usedBackup)
            {
                List<TValue> backupList = null;
                try
                {
                    BinaryFile.Deserialize<TValue>(backupFile, header, ref backupList, this.IsCompressed, logger, false, SleepMSecWhenAnotherProcessControlsFile);
                }
                catch (Exception exc)
                {
                    Log?.Error(Logger.GetExceptionMessage(exc, $" (File corruptions detected in both the primary and backup files \"{backupFile}\".)", true, true));
                }
                if (backupList is not null)
                {
                    foreach (var item in backupList)
                    {
                        var key = (TKey)item.Key;

                        // Primary-file records always win; the backup only fills in keys the
                        // primary file did not deliver. A key that is present in the primary file
                        // but inactive stays out, and its backup copy is not consulted.
                        if (!freshDictionary.ContainsKey(key))
                        {
                            var itemActive = item as IIsActive;

                            if (!_hasIsActiveData || itemActive.IsActive)
                            {
                                freshDictionary[key] = item;
                            }
                        }
                    }
                }
            }

            PreFinalizeDictionaryFull(freshDictionary);

            lock (_lockDictionary)
            {
                // The whole replacement dictionary is built outside the lock and swapped in with a
                // single reference assignment, so readers never see a half-filled dictionary and
                // hold the lock only for the swap.
                _dictionary = (Dictionary<TKey, TValue>)freshDictionary;
            }

            timer.Counter = CountDictionary;
            timer.Stop();

            return true;
        }

        protected virtual void PreFinalizeDictionaryFull(IDictionary<TKey, TValue> dicitonaryNew)
        {
        }

        /// <summary>
        /// Same file selection as DoWorkResilientReading, but a deserialize failure is not caught
        /// and propagates to the caller, leaving the current dictionary in place.
        /// </summary>
        protected override bool DoWorkReading()
        {
            // First see if you can see the file	
            var fileName = !UseConnection ? DirectoryWorkingFileName : DirectoryOutputFileName;

            if (false == System.IO.File.Exists(fileName))
            {
                if (UseConnection && IsFirstReadIteration)
                {
                    fileName = GetMostRecentWorkingFile();

                    // Force first reading iteration to check for working file.
                    if (false == System.IO.File.Exists(fileName))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // If you can, read the whole thing into memory (you will read out the entire contents, and build a new dictionary (may be large, probably is) 
            var log = Log;
            var timer = new LoggerTimer(log, $"file={fileName}");
            var header = this.CreateHeader();
            var data = (List<TValue>)null;
            Dictionary<TKey, TValue> newDictionary = null;

            if (_hasIsActiveData)
            {
                BinaryFile.Deserialize(fileName, header, ref data, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);

                // Capacity is 1.5 times the record count plus one, e.g. 1000 records give 1501.
                // With active filtering the records are read as a list first; without it they are
                // read straight into a dictionary.
                newDictionary = new (1 + (int)(1.5 * data.Count));

                foreach (var item in data)
                {
                    var key = (TKey)item.Key;
                    
                    var itemActive = item as IIsActive;

                    if (itemActive.IsActive)
                    {
                        newDictionary[key] = item;
                    }
                }
            }
            else
            {
                BinaryFile.Deserialize<TKey, TValue>(fileName, header, ref newDictionary, IsCompressed, log, false, SleepMSecWhenAnotherProcessControlsFile);
            }

            // Subclasses see the complete new dictionary before it becomes visible to readers, so
            // any derived state they build lines up with the swap below.
            PreFinalizeDictionaryFull(newDictionary);

            lock (_lockDictionary)
            {
                _dictionary = (Dictionary<TKey, TValue>)newDictionary;
            }

            timer.Counter = CountDictionary;
            timer.Stop();

            return true;
        }

        protected override bool DoWorkWriting()
        {
            var fileName = DirectoryOutputFileName;
            var log = Log;
            var timer = new LoggerTimer(log, $"file={fileName}");

            // The list is rebuilt from scratch on every write pass; DoWorkWritingQuery is expected
            // to fill it through Add. _list exists only when UseConnection is true, so this path
            // assumes that.
            Clear();

            DoWorkWritingQuery();

            int listCount = _list.Count;
            // With an empty result the file is left untouched unless ForceSerialization is set, so
            // an empty query does not wipe the previous output file.
            var updateFile = ((0 < listCount) || this.ForceSerialization);

            if (updateFile)
            {
                var header = this.CreateHeader();
                var hasCount = header as BaseFileHeader;

                if (null != hasCount)
                {
                    // The header's record count must match the serialized list so readers of the
                    // file see a consistent header.
                    hasCount.Count = listCount;
                }

                BinaryFile.Serialize<TValue>(fileName, header, _list, this.IsCompressed, log);
            }

            if (UseConnectionWithDictionary)
            {
                // The in-memory dictionary is rebuilt when the file was rewritten, when no
                // full-feed check has been made yet, or when a full feed is due.
                if (updateFile || !HasIsTimeToDoFullFeedBeenCalled || HasIsTimeToDoFullFeed)
                {
                    var d = new Dictionary<TKey, TValue>(1 + (int)(1.5 * listCount));

                    // Still need to add ALL inactive values, so inactive values don't fall back to the underlying file and get seen as active, b/c full feed.
                    // Also, any value that came back in the new list must be updated - same as adding.
                    foreach (var item in _list)
                    {
                        // Inactive items are kept here, unlike the read paths, and a duplicate key
                        // keeps the later item from the list.
                        d[(TKey)item.Key] = item;
                    }

                    lock (_lockDictionary)
                    {
                        _dictionary = d;
                    }
                }
            }

            // Keep this so we don't keep setting it if we have no data and are getting reads off the file that are not data.
            this.HasIsTimeToDoFullFeedBeenCalled = false;

            timer.Counter = listCount;
            timer.Stop();

            return true;
        }

        protected virtual void Add(TValue data)
        {
            if (base.UseConnection)
            {
                _list.Add(data);
            }
        }

        protected virtual void Clear()
        {
            if (base.UseConnection)
            {
                _list.Clear();
            }
        }

        // Concrete would typlically override this; GetMonitorContent itself had the override issues because parameters are required...
        // ... we pass back special information from parameters, to return for additional title information, and we may modify the list items...
        protected virtual void GetCustomMonitorResults(IDictionary<String, String> parameters, ref List<TValue> listItems, ref String extraTitleInfo)
        {
        }

        public virtual string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<String, String> parameters, ref String extraTitleInfo)
        {
            // NOTE: concrete implementations CAN and HAVE overridden this method to search all values, and show them as well...
            return GetMonitorContent(format);
        }

        // ...this might be a bit more expensive than desired for concrete methods...
        public TKey[] GetDictionaryKeys()
        {
            TKey[] keys = null;

            lock (_lockDictionary)
            {
                if (_dictionary is not null)
                {
                    keys = _dictionary.Keys.ToArray();
                }
            }

            return keys;
        }

        // ...this might be a bit more expensive than desired for concrete methods...
        public List<TValue> GetDictionaryValuesList()
        {
            List<TValue> list = null;

            lock (_lockDictionary)
            {
                if (_dictionary is not null)
                {
                    list = _dictionary.Values.ToList();
                }
            }

            return list;
        }

		protected List<TValue> GetListItemsByName(IDictionary<string, string> parameters, ref string extraTitleInfo, bool searchAllIfNoNameSearch = false)
		{
			List<TValue> answer = null;

            // If you have some dictionary values and you either have the name parameter, OR you want to search all for default (i.e., only one) parm...
            if ((0 < CountDictionary) && (parameters.TryGetValue(MonitorParameterName, out string name) || searchAllIfNoNameSearch))
            {
                var hasName = _hasNameData && (!String.IsNullOrEmpty(name));

                if (hasName)
                {
                    // The name is HTML-encoded before it goes into the title, since it comes from
                    // request parameters.
                    extraTitleInfo = $":name={System.Net.WebUtility.HtmlEncode(name)}";
                }

                // An invalid pattern or a regex timeout is swallowed; answer then stays null or
                // partly filled, and the custom hook below still runs.
                try
                {
                    var regex = hasName
                        ? new Regex(name, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1))
                        : null;

                    answer = new List<TValue>();

                    lock (_lockDictionary)
                    {
                        if (null != regex)
                        {
                            foreach (KeyValuePair<TKey, TValue> kv in _dictionary)
                            {
                                var item = kv.Value;
                                var itemName = item as IName;

                                if (itemName != null)
                                {
                                    var itemNameValue = itemName.Name ?? string.Empty;

                                    if (regex.Match(itemNameValue).Success)
                                    {
                                        answer.Add(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no usable name, such as when TValue has no name data or the
                            // name is empty, all values are returned.
                            answer.AddRange(_dictionary.Values);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // A derivative might have a list it wants to keep internally for any news on the remote or who knows what...
            GetCustomMonitorResults(parameters, ref answer, ref extraTitleInfo);

            return answer;
        }

        protected string GetMonitorContent(MonitorFormat format, IList<TValue> listItems)
        {
            switch (format)
            {
                case MonitorFormat.csv:
                    {
                        // CSV - Also we could add base class info; keep advertising information separate; perhaps with different monitor names
                        var sb = new StringBuilder(DefaultConvertToByteArrayCapacity);
                        var countListItems = listItems.Count;

                        sb.AppendLine("Key,Value");
                        sb.Append(GetMonitorContentKeyValueRecords(format));
                        sb.AppendLine(string.Format("Count-Search,{0:n0}", countListItems));

                        if (0 < countListItems)
                        {
                            sb.AppendLine("----------,----------");
                            sb.AppendLine("ID,Name" + this.GetMonitorContentAdditionalHeaders(format));

                            for (int i = 0; i < countListItems; i++)
                            {
                                var item = listItems[i];
                                var itemName = item as IName;

                                // The name is not escaped, so a comma in it adds a CSV column.
                                sb.AppendLine(string.Format("{0},{1}{2}", item.Key, (null != itemName) ? itemName.Name : item.ToString(), this.GetMonitorContentAdditionalContent(format, item)));
                            }
                        }

                        return sb.ToString();
                    }

                case MonitorFormat.json:
                    {
                        // JSON - Also we could add base class info; keep advertising information separate; perhaps with different monitor names
                        return listItems.ToJson();
                    }

                case MonitorFormat.html:
                default:
                    {
                        // HTML - add the items
                        var answer = new Common.Core.Web.HtmlWriter(DefaultConvertToByteArrayCapacity);
                        var countListItems = listItems.Count;

                        // Write the parent (calling object information) - this has information about the base class.
                        answer.Table()
                            .TableKeyValueHeader();

                        answer.TableKeyValueRecord("Count", CountDictionary);
                        answer.TableKeyValueRecord("Count-Search", countListItems);

                        answer.TableEnd();

                        if (0 < countListItems)
                        {
                            answer.Hr();

                            answer.Table()
                                .Tr()
                                .Th("ID")
                                .Th("Name")
                                .Append(GetMonitorContentAdditionalHeaders(format))
                                .TrEnd();

                            for (int i = 0; i < countListItems; i++)
                            {
                                var item = listItems[i];
                                var itemName = item as IName;
                                var key = item.Key.ToString();

                                // Numeric keys become links to the single-item view; other keys
                                // are shown as text.
                                if (long.TryParse(key, out long l))
                                {
                                    key = MonitorQuerySingleton.GetMonitorAnchor(this, l);
                                }

                                answer.Tr()
                                            .Td(key)
                                            .Td((null != itemName) ? (itemName.Name ?? "&nbsp;") : item.ToString())
                                            .Append(GetMonitorContentAdditionalContent(format, item))
                                        .TrEnd();
                            }

                            answer.TableEnd();
                        }

                        return answer.ToString();
                    }
            }
        }

        // Additional headers for a Monitor content
        protected virtual string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return String.Empty;
        }
        protected virtual string GetMonitorContentAdditionalContent(MonitorFormat format, TValue item)
        {
            return String.Empty;
        }

        public virtual void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
        {
            lock (_lockDictionary)
            {
                _dictionary = dictionary;
            }

            // Unlike the read paths, the hook runs after the dictionary is already visible.
            PreFinalizeDictionaryFull(dictionary);
        }
    }
}
