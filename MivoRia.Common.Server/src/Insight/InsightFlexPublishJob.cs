/*
 * Queues JSON records as timestamped files in an "insight" directory under the configured root,
 * and on each run posts every queued file to a log server over HTTP. EnqueueJson wraps the
 * caller's data with a timestamp and transaction id, writes it to a file if the queue has room,
 * and then resumes the job. ProcessQueue rescans the directory, resets the queue counters and
 * posts the files one by one. A file is deleted on success, on expiry, when it cannot be read or
 * parsed, or once its retry limit is reached; otherwise it is rewritten with a higher retry count.
 * _lockPublish guards the counters shared between enqueueing threads and the job thread.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace MivoRia.Common.Server.Insight
{
	public class InsightFlexPublishJob : Job
	{
		public const byte CurrentVersionValue = 1;

		public const string ClassName = "InsightFlexPublishJob";

		/// <summary>
		/// Queued files are named "publish_&lt;UTC timestamp&gt;.json", and the search pattern
		/// picks up only files with that prefix and extension.
		/// </summary>
		private const string FilePrefix = "publish_";
		private const string FileSearchPattern = FilePrefix + "*.json";

		/// <summary>
		/// Short keys used in the file wrapper and in the posted payload; the retry count under "r"
		/// is stored in the file only and is removed from the dictionary before posting.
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

		private static object _lockInstance;
		private static ILogger _log;
		/// <summary>
		/// Shared by all threads and only changed through Interlocked, so concurrent enqueues never
		/// get the same raw value.
		/// </summary>
		private static int _transactionId;

		/// <summary>
		/// One client, created in the static constructor, serves every post.
		/// </summary>
		private static HttpClient _httpClient;

		private object _lockPublish = new object();

		/// <summary>
		/// Files found at the last directory scan, decremented as files are deleted during
		/// processing.
		/// </summary>
		private int _countFilesMostRecent;
		/// <summary>
		/// Files enqueued since the last scan; the sum of both counters is what gets compared with
		/// the maximum queue size.
		/// </summary>
		private int _countFilesNew;

		public static InsightFlexPublishJob Instance { get => _instance; }

		static InsightFlexPublishJob()
		{
			_lockInstance = new object();
			_httpClient = new HttpClient();
		}

		private InsightFlexPublishJob()
		{
			// Polls every 30 seconds; EnqueueJson also calls Resume after a successful write.
			RunFrequencySec = 30;
		}

		public static InsightFlexPublishJob Init()
		{
			lock(_lockInstance)
			{
				if (null == _instance)
					_instance = new InsightFlexPublishJob();
				else
					throw new InvalidOperationException($"The '{ClassName}' has already been instantiated.");
				// Until Init runs, _log is null and every ?. logging call in this class does
				// nothing.
				_log = InsightUtility.Log;
			}
			return _instance;
		}

		private static ushort GetNextTransactionId()
		{
			// The modulo keeps the id inside the ushort range, for example 65537 % 65536 gives 1.
			return (ushort)(Interlocked.Increment(ref _transactionId) % 65536);
		}

		private static string GetDirectoryInsight()
		{
			return Path.Combine(InsightUtility.RootDirectory, "insight");
		}

		/// <summary>
		/// Creates the directory on demand, so the first enqueue works even on a fresh root.
		/// </summary>
		private static string GetFilePathInsight(DateTime timestamp)
		{
			var directory = GetDirectoryInsight();
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			return Path.Combine(directory, FilePrefix + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.LongHyphenatedZulu) + ".json");
		}

		/// <summary>
		/// Returns true without posting when siteId is not positive or the URL is empty, so
		/// ProcessQueue then deletes queued files as if they had been sent. The payload wraps the
		/// whole stored record, including its timestamp and transaction id, under "d", together
		/// with the application name, application version, machine name and site id.
		/// </summary>
		private static bool Publish(JsonObject json, int siteId, string logServerUrl, ILogger log = null)
		{
			var success = true;

			if ((0 < siteId) && !string.IsNullOrEmpty(logServerUrl))
			{
				try
				{
					var dictionaryPayload = new Dictionary<string, JsonObject>();
					dictionaryPayload.Add(JsonKeyFlexApplicationName, new JsonObject(ProcessUtility.ApplicationName));
					dictionaryPayload.Add(JsonKeyFlexApplicationVersion, new JsonObject(ProcessUtility.ApplicationVersion));
					dictionaryPayload.Add(JsonKeyFlexData, new JsonObject(json));
					dictionaryPayload.Add(JsonKeyFlexMachineName, new JsonObject(Environment.MachineName));
					dictionaryPayload.Add(JsonKeyFlexSiteId, new JsonObject(siteId));

					var payload = new JsonObject(dictionaryPayload).ToString();
					var content = Encoding.UTF8.GetBytes(payload);
					HttpContent postContent = new ByteArrayContent(content);
					// Blocks on the async calls. The post only counts as successful when the
					// response body is exactly "1"; any other body, an empty one, or an exception
					// returns false.
					var postResponse = _httpClient.PostAsync(logServerUrl + "?api=1", postContent).Result;

					var rx = postResponse.Content.ReadAsStringAsync().Result;

					if (string.IsNullOrEmpty(rx) || (false == rx.Equals("1")))
					{
						log?.Warn(ClassName + $".{nameof(Publish)} - invalid response: {rx} (post-len={payload.Length})");
						success = false;
					}
				}
				catch (Exception e)
				{
					success = false;
					log?.Warn(ClassName + $".{nameof(Publish)} - " + e.GetType().Name + " - " + e.Message);
				}
			}

			return success;
		}

		public override bool DoWork()
		{
			ProcessQueue();
			return true;
		}

		/// <summary>
		/// Any parse failure is swallowed and reported as false, so the caller only learns whether
		/// a file was queued.
		/// </summary>
		public bool EnqueueJsonString(string input)
		{
			var enqueued = false;
			var jo = new JsonObject();
			try
			{
				jo.Parse(input, 0, false);
				enqueued = EnqueueJson(jo);
			}
			catch (Exception)
			{
				enqueued = false;
			}
			return enqueued;
		}

		public bool EnqueueJson(JsonObject json)
		{
			string filePath;
			bool enqueued;
			JsonObject jsonToEnqueue;
			DateTime timestamp;
			Dictionary<string, JsonObject> dictionary;

			// A null input returns false before a queue slot is reserved.
			if (null == json)
				return false;
			dictionary = new Dictionary<string, JsonObject>(7);
			dictionary.Add(JsonKeyFlexData, json);
			lock (_lockPublish)
			{
				// Reserves a slot by incrementing _countFilesNew, so it must run under
				// _lockPublish. If the file write below fails, DoSafely only logs it: the method
				// still reports true and the slot stays counted until the next scan.
				enqueued = CheckUnprocessedFileCount();
				if (enqueued)
				{
					timestamp = DateTime.UtcNow;
					filePath = GetFilePathInsight(timestamp);
					dictionary.Add(JsonKeyFlexTimestamp, new JsonObject(timestamp));
					dictionary.Add(JsonKeyFlexTransactionId, new JsonObject(GetNextTransactionId()));
					jsonToEnqueue = new JsonObject(dictionary);
					DoSafely(() => { File.WriteAllText(filePath, jsonToEnqueue.ToString()); }, true);
					// The 2 ms pause, taken while the lock is still held, makes the next enqueue's
					// timestamp, and so its file name, later than this one's.
					Thread.Sleep(2);
				}
				else
				{
					_log?.Warn(ClassName + ".Enqueue - cannot enqueue because the queue is full.");
				}
			}
			// Resume is called outside the lock, so the woken job can take _lockPublish in
			// ProcessQueue.
			if(enqueued)
				Resume();
			return enqueued;
		}

		private void DoSafely(Action action, bool logTheException = false)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				if (logTheException)
					_log?.Warn(ClassName + $".{nameof(DoSafely)} - exception: " + e.Message);
			}
		}

		/// <summary>
		/// The counter is decremented before the delete is attempted, so a failed delete still
		/// frees a slot until the next scan recounts the files.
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
			catch
			{
			}
		}

		private bool CheckUnprocessedFileCount()
		{
			// For example, with a maximum of 100, 90 scanned files plus 10 new ones gives 100,
			// which is not below the maximum, so the record is rejected.
			bool b = _countFilesNew + _countFilesMostRecent < InsightUtility.FlexPublishJobMaxQueueSize;
			if (b)
				_countFilesNew++;
			return b;
		}

		private void ProcessQueue()
		{
			IDictionary<string, JsonObject> dictionary;
			// Captured once per run; it is used for every expiry check and as the timestamp for
			// files that have none.
			var timestamp = DateTime.UtcNow;
			DateTime jsonTimestamp;
			var directoriesCount = 0;
			var retriesAllowed = InsightUtility.FlexPublishJobMaxRetries;
			var secondsStored = InsightUtility.FlexPublishJobMaxStorageSec;
			var siteId = InsightUtility.FlexPublishJobSiteId;
			JsonObject jsonObject;
			JsonObject jsonObjectJtime;
			JsonObject jsonObjectJretries;
			long retries;
			string textJson;
			string fileName = null;
			string filePath = null;
			string directory = GetDirectoryInsight();
			string logServerUrl = InsightUtility.FlexPublishJobLogServerUrl;
			string[] filePaths = null;

			lock(_lockPublish)
			{
				// If the directory does not exist, GetFiles throws, DoSafely swallows the
				// exception, and the count becomes 0. Resetting _countFilesNew here means files
				// written after this scan are counted afresh and are picked up on the next run.
				DoSafely(() => { filePaths = Directory.GetFiles(directory, FileSearchPattern); });
				_countFilesMostRecent = filePaths?.Length ?? 0;
				_countFilesNew = 0;
				directoriesCount = _countFilesMostRecent;
			}

			// The loop runs outside the lock, so enqueueing threads are not blocked while HTTP
			// posts are in progress.
			for (int i = 0; i < directoriesCount; i++)
			{
				try
				{
					filePath = filePaths[i];
					fileName = Path.GetFileName(filePath);
					jsonObject = new JsonObject();
					// Grab content of file
					textJson = File.ReadAllText(filePath);
					jsonObject.Parse(textJson);
					// Make sure it's the type we expect (a JsonDictionary)
					if (!jsonObject.IsDictionary)
					{
						_log?.Warn(ClassName + $".ProcessQueue - deleting '" + fileName + "' because the JSON data isn't in the form of a string-key dictionary");
						DeleteFileSafely(filePath);
						continue;
					}
					// Get the time it was written to the file
					dictionary = jsonObject.DictionaryObject;
					if (dictionary.TryGetValue(JsonKeyFlexTimestamp, out jsonObjectJtime))
					{
						jsonTimestamp = jsonObjectJtime.DateTimeObject;
						// Validate it
						if (jsonTimestamp.AddSeconds(secondsStored) < timestamp)
						{
							_log?.Warn(ClassName + $".{nameof(ProcessQueue)} - deleting '{fileName}' due to data element that's more than {secondsStored} seconds old");
							DeleteFileSafely(filePath);
							continue;
						}
					}
					else
					{
						// The filled-in timestamp is written to disk only if the post fails and
						// the file is rewritten below.
						dictionary[JsonKeyFlexTimestamp] = new JsonObject(timestamp);
					}
					// Grab the retry count, remove it from the dictionary (to clean things up and in case we need to re-add it; see below)
					if (dictionary.TryGetValue(JsonKeyFlexMetadataRetries, out jsonObjectJretries))
						dictionary.Remove(JsonKeyFlexMetadataRetries);
					// Try post it
					_log?.Info(ClassName + $".{nameof(ProcessQueue)} - publishing '{fileName}' to '{logServerUrl}' for site #{siteId}");
					if (Publish(jsonObject, siteId, logServerUrl, _log))
					{
						DeleteFileSafely(filePath);
					}
					else
					{
						// The stored count plus this failure. For example, with retriesAllowed 3,
						// failures store r=1, then r=2, and the third failure reaches 3 and
						// deletes the file, so a record gets at most three attempts.
						retries = 1L + (jsonObjectJretries?.IntegerObject ?? 0L);
						if (retries >= retriesAllowed)
						{
							_log?.Warn(ClassName + $".{nameof(ProcessQueue)} - removing '{fileName}' due to reaching limit of {retriesAllowed} retries");
							DeleteFileSafely(filePath);
						}
						else
						{
							// If the attempt failed, then re-write the file with what it previously was, but also with the addition of the retry count
							dictionary[JsonKeyFlexMetadataRetries] = new JsonObject(retries);
							// The rewrite keeps the original timestamp, so the expiry check still
							// applies to records that keep failing.
							DoSafely(() => File.WriteAllText(filePath, new JsonObject(dictionary).ToString()));
						}
					}
				}
				catch (Exception e)
				{
					// Any exception in the body, not only a parse failure, leads to the file being
					// deleted.
					if (null != e)
						_log?.Warn(ClassName + $".{nameof(ProcessQueue)} - deleting '{fileName}' due to JSON data not being parsed successfully ({e.GetType().Name} - {e.Message})");
					DeleteFileSafely(filePath);
				}
			}
		}
	}
}
