/*
 * Queues JSON payloads as files in an insight folder under InsightUtility.RootDirectory and
 * periodically posts each one to a log server, deleting it on success. EnqueueJson wraps the
 * payload with a timestamp and transaction id and writes a new file, subject to a size limit
 * counted from the last directory scan plus the files written since. Each DoWork pass rescans the
 * folder and drops files that are malformed, too old or out of retries. Failed sends are rewritten
 * with an incremented retry count. _lockPublish serializes the counters and file creation between
 * enqueuing threads and the queue pass.
 */
using MivoRia.Api.Insight.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ILogger = MivoRia.Common.Interfaces.Core.ILogger;

namespace MivoRia.Api.Insight.Main
{
    public class InsightFlexPublishJob : Job
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "InsightFlexPublishJob";

        private const string FilePrefix = "publish_";
        private const string FileSearchPattern = "publish_*.json";
        /// <summary>
        /// Stored files hold d (payload), t (enqueue time), x (transaction id) and, after failed
        /// sends, r (retry count). The posted envelope adds a, v, m and s around the whole file,
        /// which it places under d.
        /// </summary>
        private const string JsonKeyFlexApplicationName = "a";
        private const string JsonKeyFlexApplicationVersion = "v";
        private const string JsonKeyFlexData = "d";
        private const string JsonKeyFlexMachineName = "m";
        private const string JsonKeyFlexSiteId = "s";
        private const string JsonKeyFlexTimestamp = "t";
        private const string JsonKeyFlexTransactionId = "x";
        private const string JsonKeyFlexMetadataRetries = "r";

        private static InsightFlexPublishJob _instance;
        private static object _lockInstance = new object();

        private static ILogger _log;
        /// <summary>
        /// Shared by all callers and advanced atomically by GetNextTransactionId.
        /// </summary>
        private static int _transactionId;

        private object  _lockPublish        = new object();
        /// <summary>
        /// _countFilesMostRecent is the file count found by the last ProcessQueue scan, lowered as
        /// files are deleted; _countFilesNew counts files enqueued since that scan. Their sum is
        /// checked against the queue limit.
        /// </summary>
        private int     _countFilesMostRecent;
        private int     _countFilesNew;

        public static InsightFlexPublishJob Instance        => _instance;

        private InsightFlexPublishJob()
        {
            RunFrequencySec = 30;
        }

        public static InsightFlexPublishJob Init()
        {
            lock (_lockInstance)
            {
                if (_instance == null)
                {
                    _instance = new InsightFlexPublishJob();
                }
                else
                {
                    throw new InvalidOperationException("The 'InsightFlexPublishJob' has already been instantiated.");
                }

                // _log is assigned only here, so logging calls made before Init are skipped by the
                // null-conditional operators.
                _log = InsightUtility.Log;
            }

            return _instance;
        }

        private static ushort GetNextTransactionId()
        {
            // Wraps into the ushort range: a counter value of 65535 gives 65535, and the next
            // value, 65536, gives 0, then 1 and so on. The first id handed out is 1.
            return (ushort) (Interlocked.Increment(ref _transactionId) % (ushort.MaxValue + 1));
        }

        private static string GetDirectoryInsight()
        {
            return Path.Combine(InsightUtility.RootDirectory, "insight");
        }

        private static string GetFilePathInsight(DateTime timestamp)
        {
            string directory = GetDirectoryInsight();
            // Creates the folder on demand so the first enqueue works even when it doesn't exist
            // yet.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // The name is publish_ plus the UTC timestamp down to milliseconds, so names follow
            // creation time and two files from the same millisecond would share one name.
            return Path.Combine(directory, FilePrefix + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.YYYYMMDDHHMISSMSC) + ".json");
        }

        private static bool Publish(JsonObject json, int siteId, string logServerUrl, ILogger log = null)
        {
            bool success = true;

            // Without a positive site id and a URL nothing is sent and success stays true, so
            // ProcessQueue deletes the file as if it were published.
            if ((0 < siteId) && !string.IsNullOrEmpty(logServerUrl))
            {
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
                        dict.Add(JsonKeyFlexApplicationName, new JsonObject(ProcessUtility.ApplicationName));
                        dict.Add(JsonKeyFlexApplicationVersion, new JsonObject(ProcessUtility.ApplicationVersion));
                        // The whole stored file, including its own d, t and x keys, is nested
                        // under d of the envelope.
                        dict.Add(JsonKeyFlexData, new JsonObject(json));
                        dict.Add(JsonKeyFlexMachineName, new JsonObject(Environment.MachineName));
                        dict.Add(JsonKeyFlexSiteId, new JsonObject(siteId));

                        string postString = new JsonObject(dict).ToString();
                        byte[] postData = Encoding.UTF8.GetBytes(postString);
                        byte[] response = webClient.UploadData(logServerUrl + "?api=1", "POST", postData);

                        string responseString = webClient.Encoding.GetString(response);
                        // Only a body of exactly "1" counts as accepted; anything else, including
                        // an empty body, is a failure that leads to a retry.
                        if (string.IsNullOrEmpty(responseString) || !responseString.Equals("1"))
                        {
                            log?.Warn(ClassName + $".Publish - invalid response: {responseString} (post-len={postString.Length})");
                            success = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the upload, such as WebClient's exception on an HTTP error
                    // status, are also reported as a failed send.
                    success = false;
                    log?.Warn("InsightFlexPublishJob.Publish - " + ex.GetType().Name + " - " + ex.Message);
                }
            }

            return success;
        }

        public override bool DoWork()
        {
            ProcessQueue();
            return true;
        }

        public bool EnqueueJsonString(string input)
        {
            bool success = false;
            JsonObject jsonObject = new JsonObject();
            try
            {
                jsonObject.Parse(input);
                success = EnqueueJson(jsonObject);
            }
            catch (Exception)
            {
                // Invalid JSON text gives false instead of an exception.
                success = false;
            }
            return success;
        }

        public bool EnqueueJson(JsonObject json)
        {
            string  filePath;
            JsonObject jsonToEnqueue;

            if (json == null)
            {
                return false;
            }

            bool write;
            DateTime timestamp;

            // The payload goes under d; t and x are added only once the queue limit check passes.
            var dictionary = new Dictionary<string, JsonObject>(capacity: 7);
            dictionary.Add(JsonKeyFlexData, json);

            lock (_lockPublish)
            {
                // The count check and its increment happen under the same lock as the file write,
                // so concurrent enqueues cannot together pass FlexPublishJobMaxQueueSize.
                write = CheckUnprocessedFileCount();
                if (write)
                {
                    timestamp = DateTime.UtcNow;
                    filePath = GetFilePathInsight(timestamp);
                    dictionary.Add(JsonKeyFlexTimestamp, new JsonObject(timestamp));
                    dictionary.Add(JsonKeyFlexTransactionId, new JsonObject(GetNextTransactionId()));
                    jsonToEnqueue = new JsonObject(dictionary);

                    // Write exceptions are logged and not rethrown; the method still returns true
                    // and the slot stays counted until the next scan.
                    DoSafely(() => File.WriteAllText(filePath, jsonToEnqueue.ToString()), logTheException: true);
                    // Sleeping while still holding the lock keeps the next enqueue's timestamp,
                    // and so its file name, at least two milliseconds later.
                    Thread.Sleep(2);
                }
                else
                {

                    _log?.Warn("InsightFlexPublishJob.Enqueue - cannot enqueue because the queue is full.");
                }
            }

            if (write)
            {
                // Called outside the lock, and only when a file was written.
                Resume();
            }

            return write;
        }

        private void DoSafely(Action action, bool logTheException = false)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception exception)
            {
                if (logTheException)
                {
                    _log?.Warn("InsightFlexPublishJob.DoSafely - exception: " + exception.Message);
                }
            }
        }

        private void DeleteFileSafely(string filePath)
        {
            try
            {
                lock (_lockPublish)
                {
                    // The count drops even if File.Delete then fails; the next ProcessQueue scan
                    // recounts from the directory.
                    _countFilesMostRecent--;
                }
                File.Delete(filePath);
            }
            catch
            {
            }
        }

        private bool CheckUnprocessedFileCount()
        {
            // With a limit of 100, a last scan of 95 files and 5 enqueued since, 100 is not below
            // 100, so the item is refused. Must run under _lockPublish.
            bool addItem = ((_countFilesNew + _countFilesMostRecent) < InsightUtility.FlexPublishJobMaxQueueSize);
            if (addItem)
            {
                _countFilesNew++;
            }
            return addItem;
        }

        private void ProcessQueue()
        {
            // One timestamp and one reading of the settings serve the whole pass.
            DateTime timestampUtc                   = DateTime.UtcNow;
            int countFilesMostRecentSafe;
            int flexPublishJobMaxRetries            = InsightUtility.FlexPublishJobMaxRetries;
            int flexPublishJobMaxStorageSec         = InsightUtility.FlexPublishJobMaxStorageSec;
            int flexPublishJobSiteId                = InsightUtility.FlexPublishJobSiteId;
            JsonObject                              jsonObject;
            DateTime                                jsonTimestamp;
            JsonObject                              jsonValueMetaRetry;
            JsonObject                              jsonValueTimestamp;
            long                                    metaRetryCount;
            string                                  fileContents;
            string                                  flexLogServerUrl        = InsightUtility.FlexPublishJobLogServerUrl;
            string                                  fileNameToDelete        = null;
            string                                  filePath                = null;
            string[]                                filePaths               = null;
            string                                  insightDirectory        = GetDirectoryInsight();

            lock (_lockPublish)
            {
                try
                {
                    // If the folder is missing or unreadable, filePaths stays null and the pass
                    // handles zero files.
                    filePaths = Directory.GetFiles(insightDirectory, FileSearchPattern);
                }
                catch (Exception)
                {
                }
                _countFilesMostRecent = ((filePaths == null) ? 0 : filePaths.Length);
                // Files enqueued before this point are already in the scan, so the new-file
                // counter restarts at zero.
                _countFilesNew = 0; // Reset
                countFilesMostRecentSafe = _countFilesMostRecent;
            }
            // The loop runs without the lock, so files enqueued meanwhile are left for the next
            // pass.
            for (int i = 0; i < countFilesMostRecentSafe; i++)
            {
                try
                {
                    filePath = filePaths[i];
                    fileNameToDelete = Path.GetFileName(filePath);
                    jsonObject = new JsonObject();
                    fileContents = File.ReadAllText(filePath);
                    jsonObject.Parse(fileContents);
                    if (!jsonObject.IsDictionary)
                    {
                        _log?.Warn($"InsightFlexPublishJob.ProcessQueue - deleting '{fileNameToDelete}' because the JSON data isn't in the form of a string-key dictionary");
                        DeleteFileSafely(filePath);
                        continue;
                    }
                    var jsonDictionary = jsonObject.DictionaryObject;

                    if (!jsonDictionary.TryGetValue(JsonKeyFlexTimestamp, out jsonValueTimestamp))
                    {
                        // A file with no t gets the current time. That value is sent, and it
                        // reaches disk only if the publish fails and the file is rewritten.
                        jsonDictionary[JsonKeyFlexTimestamp] = new JsonObject(timestampUtc);
                    }
                    else
                    {
                        jsonTimestamp = jsonValueTimestamp.DateTimeObject;
                        // With a 3600-second limit, a file stamped 10:00:00 is deleted unsent on a
                        // pass at 11:00:01.
                        if (jsonTimestamp.AddSeconds(flexPublishJobMaxStorageSec) < timestampUtc)
                        {
                            _log?.Warn($"{ClassName}.ProcessQueue - deleting '{fileNameToDelete}' due to data element that's more than {flexPublishJobMaxStorageSec} seconds old");
                            DeleteFileSafely(filePath);
                            continue;
                        }
                    }

                    if (jsonDictionary.TryGetValue(JsonKeyFlexMetadataRetries, out jsonValueMetaRetry))
                    {
                        // The retry count is taken out before publishing so it isn't sent, and
                        // kept in jsonValueMetaRetry for the failure path.
                        jsonDictionary.Remove(JsonKeyFlexMetadataRetries);
                    }

                    _log?.Info($"{ClassName}.ProcessQueue - publishing '{fileNameToDelete}' to '{flexLogServerUrl}' for site #{flexPublishJobSiteId}");
                    if (Publish(jsonObject, flexPublishJobSiteId, flexLogServerUrl, _log))
                    {
                        DeleteFileSafely(filePath);
                    }
                    else
                    {
                        // Counts this attempt: with FlexPublishJobMaxRetries at 3, the file is
                        // rewritten with r=1 and r=2 after the first two failures and deleted
                        // after the third, so it is tried three times in all.
                        metaRetryCount = 1L + (jsonValueMetaRetry?.IntegerObject ?? 0);
                        if (flexPublishJobMaxRetries <= metaRetryCount)
                        {
                            _log?.Warn($"{ClassName}.ProcessQueue - removing '{fileNameToDelete}' due to reaching limit of {flexPublishJobMaxRetries} retries");
                            DeleteFileSafely(filePath);
                            continue;
                        }
                        jsonDictionary[JsonKeyFlexMetadataRetries] = new JsonObject(metaRetryCount);

                        // Rewrites the file in place with the new r. Write errors are ignored, and
                        // the file then keeps its old content.
                        DoSafely(() => File.WriteAllText(filePath, new JsonObject(jsonDictionary).ToString()));
                    }
                }
                catch (Exception exception)
                {
                    if (exception != null)
                    {
                        _log?.Warn($"{ClassName}.ProcessQueue - deleting '{fileNameToDelete}' due to JSON data not being parsed successfully ({exception.GetType().Name} - {exception.Message})");
                    }
                    // Any exception while reading, parsing or handling a file deletes that file,
                    // so one bad file cannot block the queue.
                    DeleteFileSafely(filePath);
                }
            }
        }
    }
}
