/*
 * Implements a queue kept on disk. EnqueueJson wraps a payload with a timestamp and a transaction
 * id and writes it as a JSON file in an "insight" directory under the configured root, then calls
 * Resume. Each run lists the queued files and deletes those that cannot be read or parsed, are not
 * dictionaries, are older than the storage limit, or have used up their retries. It posts the rest
 * to the configured log server and deletes each file the server accepts. A failed post is written
 * back with a higher retry count. The two counters, guarded by _lockPublish, cap how many files
 * can be queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using ILogger = MivoRia.Common.Interfaces.Core.ILogger;

namespace MivoRia.Common.Server.Insight
{
    public class InsightFlexPublishJob : Job
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "InsightFlexPublishJob";
        private const string FilePrefix = "publish_";
        private const string FileSearchPattern = FilePrefix + "*.json";
        /// <summary>
        /// The stored file uses d, t, x and r. Publish wraps the stored content under d, together
        /// with a, v, m and s.
        /// </summary>
        private const string JsonKeyFlexApplicationName = "a";
        private const string JsonKeyFlexApplicationVersion = "v";
        private const string JsonKeyFlexData = "d";
        private const string JsonKeyFlexMachineName = "m";
        private const string JsonKeyFlexSiteId = "s";
        private const string JsonKeyFlexTimestamp = "t";
        private const string JsonKeyFlexTransactionId = "x";
        /// <summary>
        /// The retry count lives only in the stored file and is removed before each post.
        /// </summary>
        private const string JsonKeyFlexMetadataRetries = "r";

        private static InsightFlexPublishJob _instance;
        private static object _lockInstance;
        private static ILogger _log;
        private static int _transactionId;
        private static HttpClient _httpClient;

        private object _lockPublish = new object();
        /// <summary>
        /// _countFilesMostRecent holds the files found by the last scan, minus the ones deleted
        /// since. _countFilesNew holds the files enqueued since that scan. Their sum is checked
        /// against the queue limit.
        /// </summary>
        private int _countFilesMostRecent;
        private int _countFilesNew;

        public static InsightFlexPublishJob Instance { get { return _instance; } }

        static InsightFlexPublishJob()
        {
            _lockInstance = new object();
            // One HttpClient is shared by every post.
            _httpClient = new HttpClient();
        }

        private InsightFlexPublishJob()
            : base()
        {
            RunFrequencySec = 30;
        }

        public static InsightFlexPublishJob Init()
        {
            lock (_lockInstance)
            {
                if (null == _instance)
                {
                    _instance = new InsightFlexPublishJob();
                }
                else
                    throw new InvalidOperationException("The 'InsightFlexPublishJob' has already been instantiated.");

                // The logger is captured here. Before Init, _log is null and the ?. calls simply
                // skip logging.
                _log = InsightUtility.Log;
            }

            return _instance;
        }

        private static ushort GetNextTransactionId()
        {
            // Keeps the id in 0..65535. The 65535th call returns 65535, and the next gives 65536 %
            // 65536 = 0.
            return (ushort)(Interlocked.Increment(ref _transactionId) % (UInt16.MaxValue + 1));
        }

        private static string GetDirectoryInsight()
        {
            return Path.Combine(InsightUtility.RootDirectory, "insight");
        }

        /// <summary>
        /// Creates the directory on demand. The file name comes only from the timestamp, so two
        /// files stamped with the same time would share one path.
        /// </summary>
        private static string GetFilePathInsight(DateTime timestamp)
        {
            var directoryInsight = GetDirectoryInsight();
            if (!Directory.Exists(directoryInsight))
            {
                Directory.CreateDirectory(directoryInsight);
            }
            return Path.Combine(directoryInsight, FilePrefix + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.FileTimestamp) + ".json");
        }

        /// <summary>
        /// When siteId is not positive or the URL is empty, nothing is posted and the method still
        /// returns true, so ProcessQueue deletes the file as if it had been sent.
        /// </summary>
        private static bool Publish(JsonObject json, int siteId, string logServerUrl, ILogger log = null)
        {
            bool result = true;

            if ((siteId > 0) && !String.IsNullOrEmpty(logServerUrl))
            {
                try
                {
                    // The whole stored dictionary (data, timestamp, transaction id) is nested
                    // under d, next to the application, machine and site identifiers.
                    var data = new Dictionary<string, JsonObject>()
                    {
                        {JsonKeyFlexApplicationName, new JsonObject(ProcessUtility.ApplicationName)},
                        {JsonKeyFlexApplicationVersion, new JsonObject(ProcessUtility.ApplicationVersion)},
                        {JsonKeyFlexData, new JsonObject(json)},
                        {JsonKeyFlexMachineName, new JsonObject(Environment.MachineName)},
                        {JsonKeyFlexSiteId, new JsonObject((long)siteId)}
                    };

                    var jsonString = (new JsonObject(data)).ToString();
                    var encoding = System.Text.Encoding.UTF8;
                    var bytes = encoding.GetBytes(jsonString);

                    HttpContent content = new ByteArrayContent(bytes);
                    // Blocks on the POST and on reading the body. The URL gets an api=1 query
                    // appended.
                    var response = _httpClient.PostAsync(logServerUrl + "?api=1", content).Result;
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    // Only a body of exactly "1" counts as success; any other reply, including an
                    // empty one, is a failure.
                    if (String.IsNullOrEmpty(responseString) || !responseString.Equals("1"))
                    {
                        if (null != log)
                        {
                            log.Warn(ClassName + $".Publish - invalid response: {responseString} (post-len={jsonString.Length})");
                        }
                        result = false;
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    if (null != log)
                    {
                        log.Warn($"InsightFlexPublishJob.Publish - {e.GetType().Name} - {e.Message}");
                    }
                }
            }

            return result;
        }

        public override bool DoWork()
        {
            ProcessQueue();
            return true;
        }

        /// <summary>
        /// Returns false if the string does not parse or EnqueueJson refuses it.
        /// </summary>
        public bool EnqueueJsonString(string input)
        {
            bool success = false;

            var json = new JsonObject();
            try
            {
                json.Parse(input);
                success = EnqueueJson(json);
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        public bool EnqueueJson(JsonObject json)
        {
            string filePath;

            if (null == json)
            {
                return false;
            }

            var jsonFlex = new Dictionary<string, JsonObject>(7);
            jsonFlex.Add(JsonKeyFlexData, json);

            bool enqueued;
            lock (_lockPublish)
            {
                // Reserves a queue slot while the lock is held, so concurrent callers cannot go
                // past the limit together.
                enqueued = CheckUnprocessedFileCount();
                if (enqueued)
                {
                    var timestamp = DateTime.UtcNow;
                    filePath = GetFilePathInsight(timestamp);
                    jsonFlex.Add(JsonKeyFlexTimestamp, new JsonObject(timestamp));
                    jsonFlex.Add(JsonKeyFlexTransactionId, new JsonObject((long)GetNextTransactionId()));
                    JsonObject jsonToEnqueue = new JsonObject(jsonFlex);

                    // A failed write is logged, but the slot stays counted and the method still
                    // returns true.
                    DoSafely(() => File.WriteAllText(filePath, jsonToEnqueue.ToString()), true);
                    // The sleep happens inside the lock, so concurrent enqueuers are serialized
                    // behind it.
                    Thread.Sleep(2); // to ensure each file has a unique timestamp when saved to the filesystem
                }
                else
                {
                    _log?.Warn("InsightFlexPublishJob.Enqueue - cannot enqueue because the queue is full.");
                }
            }

            if (enqueued)
            {
                // Called outside the lock, and only when a file was actually written.
                Resume();
            }

            return enqueued;
        }

        /// <summary>
        /// Swallows every exception and logs it only when logTheException is true.
        /// </summary>
        private void DoSafely(Action action, bool logTheException = false)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (logTheException)
                {
                    _log?.Warn("InsightFlexPublishJob.DoSafely - exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The counter is decremented before the delete, even if the delete then fails, which frees
        /// a queue slot either way.
        /// </summary>
        private void DeleteFileSafely(string filePath)
        {
            try
            {
                lock (_lockPublish)
                {
                    _countFilesMostRecent--;
                }
                File.Delete(filePath);
            }
            catch { }
        }

        /// <summary>
        /// Must be called under _lockPublish. With a limit of 100, 95 files from the last scan and
        /// 5 new ones, 100 &lt; 100 is false and the enqueue is refused.
        /// </summary>
        private bool CheckUnprocessedFileCount()
        {
            bool okay = (_countFilesNew + _countFilesMostRecent) < InsightUtility.FlexPublishJobMaxQueueSize;
            if (okay)
            {
                _countFilesNew++;
            }
            return okay;
        }

        private void ProcessQueue()
        {
            DateTime now = DateTime.UtcNow;
            string[] filePaths = null;
            lock (_lockPublish)
            {
                // If listing fails, for example because the directory does not exist yet,
                // filePaths stays null and the run processes zero files.
                DoSafely(() => filePaths = Directory.GetFiles(GetDirectoryInsight(), FileSearchPattern));
                // The scan now includes every file written so far, so both counters are reset from
                // it.
                _countFilesMostRecent = filePaths?.Length ?? 0;
                _countFilesNew = 0;
            }
            int limit = filePaths?.Length ?? 0;

            string filePath = null;
            string fileName = null;
            // Settings are read once per run and apply to every file in that run.
            int limitRetries = InsightUtility.FlexPublishJobMaxRetries;
            int limitStoragePeriodSec = InsightUtility.FlexPublishJobMaxStorageSec;
            int siteId = InsightUtility.FlexPublishJobSiteId;
            string logServerUrl = InsightUtility.FlexPublishJobLogServerUrl;

            for (int i = 0; i < limit; i++)
            {
                try
                {
                    filePath = filePaths[i];
                    fileName = Path.GetFileName(filePath);

                    JsonObject json = new JsonObject();
                    string jsonString = File.ReadAllText(filePath);
                    json.Parse(jsonString);
                    if (!json.IsDictionary)
                    {
                        _log?.Warn("InsightFlexPublishJob.ProcessQueue - deleting '" + fileName + "' because the JSON data isn't in the form of a string-key dictionary");
                        DeleteFileSafely(filePath);
                        continue;
                    }
                    IDictionary<string, JsonObject> jsonInsight = json.DictionaryObject;

                    JsonObject jsonMetadataRetries;
                    if (jsonInsight.TryGetValue(JsonKeyFlexTimestamp, out JsonObject jsonFlexTimestamp))
                    {
                        DateTime flexEntryTimestamp = jsonFlexTimestamp.DateTimeObject;
                        // With a 3600 s limit, a file stamped at time T is deleted once now passes
                        // T+3600, without being posted.
                        if (flexEntryTimestamp.AddSeconds(limitStoragePeriodSec) < now)
                        {
                            _log?.Warn(ClassName + $".ProcessQueue - deleting '{fileName}' due to data element that's more than {limitStoragePeriodSec} seconds old");
                            DeleteFileSafely(filePath);
                            continue;
                        }
                    }
                    else
                    {
                        // A missing timestamp is set to now. If the post fails, that value is
                        // written back with the file, so ageing starts from this run.
                        jsonInsight[JsonKeyFlexTimestamp] = new JsonObject(now);
                    }

                    if (jsonInsight.TryGetValue(JsonKeyFlexMetadataRetries, out jsonMetadataRetries))
                    {
                        // Removed before posting so the retry count is not sent. Its old value is
                        // kept in jsonMetadataRetries.
                        jsonInsight.Remove(JsonKeyFlexMetadataRetries);
                    }

                    _log?.Info(ClassName + $".ProcessQueue - publishing '{fileName}' to '{logServerUrl}' for site #{siteId}");
                    if (Publish(json, siteId, logServerUrl, log: _log))
                    {
                        DeleteFileSafely(filePath);
                    }
                    else
                    {
                        // With a limit of 3, a file without r that fails becomes 1 and is
                        // rewritten. The next failure makes it 2. The third failure reaches 3 >=
                        // 3, and the file is deleted.
                        var metadataRetries = (jsonMetadataRetries?.IntegerObject ?? 0) + 1;
                        if (metadataRetries >= limitRetries)
                        {
                            _log?.Warn(ClassName + $".ProcessQueue - removing '{fileName}' due to reaching limit of {limitRetries} retries");
                            DeleteFileSafely(filePath);
                        }
                        else
                        {
                            jsonInsight[JsonKeyFlexMetadataRetries] = new JsonObject(metadataRetries);
                            // The file is rewritten with the new r and the possibly added
                            // timestamp. Write errors are ignored.
                            DoSafely(() => File.WriteAllText(filePath, (new JsonObject(jsonInsight)).ToString()));
                        }
                    }
                }
                catch (Exception e)
                {
                    if (null != e)
                    {
                        _log?.Warn("InsightFlexPublishJob.ProcessQueue - deleting '" + fileName + "' due to JSON data not being parsed successfully (" + e.GetType().Name + " - " + e.Message + ")");
                    }
                    // Any failure while handling a file, such as a read error, bad JSON or an
                    // unusable timestamp value, deletes that file.
                    DeleteFileSafely(filePath);
                }
            }
        }
    }
}
