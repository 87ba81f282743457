/*
 * Buffers JSON payloads as timestamped files in an insight folder under
 * InsightUtility.RootDirectory and later posts them to a log server. Init creates the one instance
 * (a second call throws) and captures the logger. EnqueueJson, under _lockPublish, checks queue
 * capacity, wraps the payload with a timestamp and transaction id, writes the file and then calls
 * Resume. DoWork runs ProcessQueue, which snapshots the file list, resets both counters and then,
 * per file, either deletes it (wrong shape, too old, published, out of retries or unreadable) or
 * rewrites it with a raised retry count.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Collections.Generic;

using MivoRia.Api.Insight.Core;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Api.Insight.Main
{
	public class InsightFlexPublishJob : Job
	{
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "InsightFlexPublishJob";

		private const string FilePrefix = "publish_";
		private const string FileSearchPattern = "publish_*.json";

		/// <summary>
		/// a, v, d, m and s form the envelope Publish posts; d, t and x are written into each
		/// queued file, and r holds the failed-publish count stored back into the file.
		/// </summary>
		private const string JsonKeyFlexApplicationName = "a";
		private const string JsonKeyFlexApplicationVersion = "v";
		private const string JsonKeyFlexData = "d";
		private const string JsonKeyFlexMachineName = "m";
		private const string JsonKeyFlexSiteId = "s";
		private const string JsonKeyFlexTimestamp = "t";
		private const string JsonKeyFlexTransactionId = "x";
		private const string JsonKeyFlexMetadataRetries = "r";

		#region Member Variables, Singleton

		static private InsightFlexPublishJob _instance;

		static private object _lockInstance = new object();

		/// <summary>
		/// _log stays null until Init runs, so every log call checks it first.
		/// </summary>
		static private ILogger _log;

		// InsightFlexAdapter.TransactionId
		static private int _transactionId;

		#endregion // Member Variables, Singleton

		#region Properties

		static public InsightFlexPublishJob Instance
		{
			get { return _instance; }
		}

		#endregion // Properties

		#region Member Variables, Instance

		private object _lockPublish = new object();
		/// <summary>
		/// Files found by the last ProcessQueue scan, lowered as files are deleted; together with
		/// _countFilesNew (files enqueued since that scan) it bounds the queue against
		/// FlexPublishJobMaxQueueSize.
		/// </summary>
		private int _countFilesMostRecent;
		private int _countFilesNew;

		#endregion // Member Variables, Instance

		#region Construction

		private InsightFlexPublishJob()
		{
			RunFrequencySec = 30;
		}

		/// <summary>
		/// Must be called once before Instance is used; Instance is null until then, and a second
		/// call throws InvalidOperationException.
		/// </summary>
		static public InsightFlexPublishJob Init()
		{
			lock (_lockInstance)
			{
				if (_instance == null)
				{
					_instance = new InsightFlexPublishJob();
				}
				else
				{
					throw new InvalidOperationException("The '" + ClassName + "' has already been instantiated.");
				}

				_log = InsightUtility.Log;
			}

			return _instance;
		}

		#endregion // Construction

		#region Utility

		/// <summary>
		/// Interlocked gives concurrent enqueues distinct values; the first call yields 1, the
		/// 65536th yields 0, and numbering then repeats from 1.
		/// </summary>
		static private ushort GetNextTransactionId()
		{
			return (ushort)(Interlocked.Increment(ref _transactionId) % 65536);
		}

		static private string GetDirectoryInsight()
		{
			string directory = Path.Combine(InsightUtility.RootDirectory, "insight");

			return directory;
		}

		static private string GetFilePathInsight(DateTime timestamp)
		{
			string directory = GetDirectoryInsight();

			if(!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			string filePath = Path.Combine(directory, FilePrefix + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.YYYYMMDDHHMISSMSC) + ".json");

			return filePath;
		}

		/// <summary>
		/// Returns true without sending anything when siteId is not positive or the URL is null or
		/// empty, so ProcessQueue then deletes the file as published. Otherwise it posts the
		/// envelope as UTF-8 to the URL plus ?api=1 and succeeds only on a reply of exactly 1; any
		/// other reply or an exception returns false with a warning.
		/// </summary>
		static private bool Publish(JsonObject json, int siteId, string logServerUrl, ILogger log = null)
		{
			bool success = true;

			if (0 < siteId && !String.IsNullOrEmpty(logServerUrl))
			{
				try
				{
					using (WebClient client = new WebClient())
					{
						Dictionary<string, JsonObject> dictionaryResult = new Dictionary<string, JsonObject>();
						dictionaryResult.Add(JsonKeyFlexApplicationName, new JsonObject(ProcessUtility.ApplicationName));
						dictionaryResult.Add(JsonKeyFlexApplicationVersion, new JsonObject(ProcessUtility.ApplicationVersion));
						dictionaryResult.Add(JsonKeyFlexData, new JsonObject(json));
						dictionaryResult.Add(JsonKeyFlexMachineName, new JsonObject(System.Environment.MachineName));
						dictionaryResult.Add(JsonKeyFlexSiteId, new JsonObject((long)siteId));

						string jsonString = new JsonObject(dictionaryResult).ToString();
						byte[] postData = System.Text.Encoding.UTF8.GetBytes(jsonString);

						byte[] responseBytes = client.UploadData(logServerUrl + "?api=1", "POST", postData);
						string responseString = client.Encoding.GetString(responseBytes);

						if (String.IsNullOrEmpty(responseString) || !responseString.Equals("1"))
						{
							if (log != null)
							{
								log.Warn(ClassName + String.Format(".Publish - invalid response: {0} (post-len={1})", responseString, jsonString.Length));
							}

							success = false;
						}
					}
				}
				catch (Exception ex)
				{
					success = false;

					if (log != null)
					{
						log.Warn("InsightFlexPublishJob.Publish - " + ex.GetType().Name + " - " + ex.Message);
					}
				}
			}

			return success;
		}

		#endregion // Utility

		#region Job Implementation

		public override bool DoWork()
		{
			ProcessQueue();

			return true;
		}

		#endregion // Job Implementation

		#region Local Implementation

		/// <summary>
		/// A parse failure, or any exception thrown by EnqueueJson, becomes false.
		/// </summary>
		public bool EnqueueJsonString(string input)
		{
			bool success = false;

			JsonObject json = new JsonObject();

			try
			{
				json.Parse(input);
				success = EnqueueJson(json);
			}
			catch(Exception)
			{
				success = false;
			}

			return success;
		}

		public bool EnqueueJson(JsonObject json)
		{
			if (json == null)
			{
				return false;
			}

			// The capacity check, counter increment and file write share one lock so the queue
			// bound holds across threads; Resume is called only after the lock is released.
			bool success;
			lock (_lockPublish)
			{
				success = CheckUnprocessedFileCount();
				if (success)
				{
					// The file name comes from this timestamp, so two enqueues producing the same
					// name would write to one file; the sleep below, still under the lock, spaces
					// them apart.
					DateTime timestampUtc = DateTime.UtcNow;

					string filePath = GetFilePathInsight(timestampUtc);

					Dictionary<string, JsonObject> dictionaryResult = new Dictionary<string, JsonObject>(7);
					dictionaryResult.Add(JsonKeyFlexData, json);
					dictionaryResult.Add(JsonKeyFlexTimestamp, new JsonObject(timestampUtc));
					dictionaryResult.Add(JsonKeyFlexTransactionId, new JsonObject((long)GetNextTransactionId()));

					JsonObject jsonToEnqueue = new JsonObject(dictionaryResult);

					// A failed write is only logged here; the counter has already been raised and
					// the caller still gets true.
					DoSafely(() =>
					{
						File.WriteAllText(filePath, jsonToEnqueue.ToString());
					}, true);

					// This appears to be needed when running _really fast_ tests (or when running them on _really fast_ computers)
					Thread.Sleep(2);
				}
				else
				{
					if(_log != null)
					{
						_log.Warn("InsightFlexPublishJob.Enqueue - cannot enqueue because the queue is full.");
					}
				}
			}

			if(success)
			{
				Resume();
			}

			return success;
		}

		/// <summary>
		/// Swallows every exception; the message is logged only when logTheException is set and a
		/// logger exists.
		/// </summary>
		private void DoSafely(Action action, bool logTheException = false)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				if(logTheException && _log != null)
				{
					_log.Warn("InsightFlexPublishJob.DoSafely - exception: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// The counter drops before the delete is attempted, and a failed delete is ignored, so the
		/// slot is freed either way.
		/// </summary>
		private void DeleteFileSafely(string filePath)
		{
			try
			{
				lock (_lockPublish)
				{
					--_countFilesMostRecent;
				}

				File.Delete(filePath);
			}
			catch
			{
				// Nothing right now
			}
		}

		/// <summary>
		/// Caller must hold _lockPublish. With a maximum of 100, 60 scanned files and 39 new ones,
		/// 99 &lt; 100 accepts the file and raises the new count to 40; the next call sees 100 and
		/// refuses.
		/// </summary>
		private bool CheckUnprocessedFileCount()
		{
			bool success = (_countFilesNew + _countFilesMostRecent) < InsightUtility.FlexPublishJobMaxQueueSize;

			if(success)
			{
				++_countFilesNew;
			}

			return success;
		}

		private void ProcessQueue()
		{
			DateTime timestampNow = DateTime.UtcNow;

			int maxStorageSec = InsightUtility.FlexPublishJobMaxStorageSec;
			int maxRetries = InsightUtility.FlexPublishJobMaxRetries;
			int siteId = InsightUtility.FlexPublishJobSiteId;
			string logServerUrl = InsightUtility.FlexPublishJobLogServerUrl;

			// First, get the list of all the files to process so we don't
			//  process the files enqueued here later in this run
			string directory = GetDirectoryInsight();
			string[] filePaths = null;
			int countFilePaths = 0;

			string fileNameShort = null;
			string filePath = null;

			// If GetFiles throws, filePaths stays null and this run processes nothing. Files
			// enqueued after this scan are picked up by the next one, so _countFilesNew restarts
			// at zero here.
			lock (_lockPublish)
			{
				DoSafely(() =>
				{
					filePaths = Directory.GetFiles(directory, FileSearchPattern);
				});

				if(filePaths == null)
				{
					_countFilesMostRecent = 0;
				}
				else
				{
					_countFilesMostRecent = filePaths.Length;
				}

				_countFilesNew = 0;
				countFilePaths = _countFilesMostRecent;
			}

			for (int i = 0; i < countFilePaths; i++)
			{
				try
				{
					// With the list of files, read each one, then
					//  publish the JSON to the insight log server, and count the failed attempts to see when we should give up
					filePath = filePaths[i];
					fileNameShort = Path.GetFileName(filePath);

					JsonObject json = new JsonObject();
					string fileContents = File.ReadAllText(filePath);

					json.Parse(fileContents);

					if (!json.IsDictionary)
					{
						if (_log != null)
						{
							_log.Warn("InsightFlexPublishJob.ProcessQueue - deleting '" + fileNameShort + "' because the JSON data isn't in the form of a string-key dictionary");
						}

						DeleteFileSafely(filePath);
					}
					else
					{
						IDictionary<string, JsonObject> dictionaryJson = json.DictionaryObject;

						JsonObject jsonTimestamp;
						if (!dictionaryJson.TryGetValue(JsonKeyFlexTimestamp, out jsonTimestamp))
						{
							// A file without a timestamp gets the current time in memory only; it
							// reaches disk if the publish fails and the file is rewritten.
							dictionaryJson[JsonKeyFlexTimestamp] = new JsonObject(timestampNow);
						}
						else
						{
							DateTime timestampFile = jsonTimestamp.DateTimeObject;

							// With maxStorageSec 3600, a file stamped 10:00:00 is dropped at
							// 11:00:01 because 11:00:00 is earlier than now.
							if (timestampFile.AddSeconds(maxStorageSec) < timestampNow)
							{
								if (_log != null)
								{
									_log.Warn(ClassName + String.Format(".ProcessQueue - deleting '{0}' due to data element that's more than {1} seconds old", fileNameShort, maxStorageSec));
								}

								DeleteFileSafely(filePath);
								continue;
							}
						}

						// Success to this point means we're going publish; check the retry count to make sure we're not over the max, too
						JsonObject jsonRetries;
						bool hasRetries = dictionaryJson.TryGetValue(JsonKeyFlexMetadataRetries, out jsonRetries);

						// The retry count is stripped so it is not posted inside d; jsonRetries
						// still holds the old value for the failure path.
						if (hasRetries)
						{
							dictionaryJson.Remove(JsonKeyFlexMetadataRetries);
						}

						if (_log != null)
						{
							_log.Info(ClassName + String.Format(".ProcessQueue - publishing '{0}' to '{1}' for site #{2}", fileNameShort, logServerUrl, siteId));
						}

						if (Publish(json, siteId, logServerUrl, _log))
						{
							DeleteFileSafely(filePath);
						}
						else
						{
							// We were unable to Publish, so handle the failure
							// Get the current retry count and increment it, or set it to 1
							long retriesCurrent = 0L;
							if (jsonRetries != null)
							{
								retriesCurrent = jsonRetries.IntegerObject;
							}

							// With maxRetries 3, a file without r is rewritten with r = 1, then r
							// = 2, and the third failure reaches 3 and deletes it.
							long retriesNew = 1L + retriesCurrent;

							if (retriesNew >= maxRetries)
							{
								if (_log != null)
								{
									_log.Warn(ClassName + String.Format(".ProcessQueue - removing '{0}' due to reaching limit of {1} retries", fileNameShort, maxRetries));
								}

								DeleteFileSafely(filePath);
							}
							else
							{
								// The rewrite stores the raised count and the timestamp; a write
								// error here is swallowed without logging.
								dictionaryJson[JsonKeyFlexMetadataRetries] = new JsonObject(retriesNew);

								DoSafely(() =>
								{
									File.WriteAllText(filePath, new JsonObject(dictionaryJson).ToString());
								});
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Catch any file IO or JSON parsing errors, which should cause the file to be deleted
					if (ex != null)
					{
						if (_log != null)
						{
							_log.Warn("InsightFlexPublishJob.ProcessQueue - deleting '" + fileNameShort + "' due to JSON data not being parsed successfully (" + ex.GetType().Name + " - " + ex.Message + ")");
						}
					}

					// filePath is assigned first in each iteration, so it names the file that
					// failed.
					DeleteFileSafely(filePath);
				}
			}
		}

		#endregion // Local Implementation
	}
}
