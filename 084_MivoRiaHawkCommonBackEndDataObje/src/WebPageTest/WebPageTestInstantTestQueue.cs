/*
 * Holds an exception that carries a WPT status code and a fixed message for each code, and a
 * lock-guarded queue of instant tests. Waiting tests live in ListQueuedTests, and the QueuedTests
 * key set mirrors that list for duplicate and membership checks. Running tests sit in
 * DictionaryRunningTests, keyed by test key. Tests enter with Add, move to running through
 * MarkAsRunning and leave through Remove. ProcessSlippageAndCleanOldTests is called periodically
 * to flag late tests, drop stale queued ones and re-queue a timed-out running test once when
 * retries are on. Only the list and dictionary are serialized, and the key set is rebuilt from the
 * list after each read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	/// <summary>
	/// The status code and its message travel together, so callers can branch on WptStatus and
	/// still show a readable message.
	/// </summary>
	public class WebPageTestException : Exception
	{
		/// <summary>
		/// With the message-only constructor this stays at the enum's default value.
		/// </summary>
		public AvailableWptStatusCode WptStatus { get; }
		public WebPageTestException(string message, AvailableWptStatusCode wptStatus) : base(message)
		{
			WptStatus = wptStatus;
		}
		public WebPageTestException(AvailableWptStatusCode wptStatus) : base(CodeToMessage(wptStatus))
		{
			WptStatus = wptStatus;
		}
		public WebPageTestException(string message) : base(message) { }
		/// <summary>
		/// Maps each listed code to a fixed message; any other code falls to the default branch and
		/// yields an empty string, so the code-only constructor then builds an exception with an
		/// empty message.
		/// </summary>
		public static string CodeToMessage(AvailableWptStatusCode wptStatus)
		{
			switch (wptStatus)
			{
				case AvailableWptStatusCode.UnknownError: return "An unknown error occurred.";
				case AvailableWptStatusCode.ErrorWptPostData: return "Post data did not contain WPT test configuration data.";
				case AvailableWptStatusCode.ErrorWptNodePriorityInvalid: return "The priority value exceeded the limits of allowed priorities.";
				case AvailableWptStatusCode.ErrorWptNodeIdMissing: return "No node id found in input.";
				case AvailableWptStatusCode.ErrorWptNodeNotFound: return "Node could not be found.";
				case AvailableWptStatusCode.ErrorWptNodeInactive: return "The scheduler-server is on an inactive machine.";
				case AvailableWptStatusCode.ErrorWptNodeNonWptType: return "The node does not belong to the WPT network type.";
				case AvailableWptStatusCode.ErrorWptNodeOtherPopulation: return "The node belongs to a different population.";
				case AvailableWptStatusCode.ErrorWptNodeIndetifiableInHeader: return "The CPID header wasn't succesfully parsed.";
				case AvailableWptStatusCode.ErrorTestKeyMissing: return "No test key found in input.";
				case AvailableWptStatusCode.ErrorWptEnqueueNoPriority: return "No test priority found in input.";
				case AvailableWptStatusCode.ErrorWptEnqueueUpdateTypeInvalid: return "We did not recognize the provided update status code.";
				case AvailableWptStatusCode.ErrorWptEnqueueNoMachineName: return "The machine name was not provided.";
				case AvailableWptStatusCode.ErrorWptUpdateNoStatusCode: return "The update status code for the test was not provided.";
				case AvailableWptStatusCode.ErrorWptUpdateTestResultsUnSerializable: return "There was an error trying to read JSON from POST data.";
				case AvailableWptStatusCode.ErrorWptPostTooLarge: return "The request payload is too big.";
				case AvailableWptStatusCode.ErrorWptQueueEmpty: return "The queue being queried has no queued tests to dequeue.";
				case AvailableWptStatusCode.ErrorWptEnqueueKeyFound: return "The attempt to enqueue failed because the test key was already found.";
				case AvailableWptStatusCode.ErrorWptQueueInconsistent: return "The queue has entered an inconsistent state where the cache of keys doesn't match the queue list.";
				case AvailableWptStatusCode.ErrorWptParametersInvalidFormat: return "The parameters were passed in in an unexpected format.";
				case AvailableWptStatusCode.ErrorWptUnknownTest: return "Invalid test key provided.";
				case AvailableWptStatusCode.ErrorWptResultAlreadyReceived: return "The test was already uploaded.";
				case AvailableWptStatusCode.ErrorWptInternalError: return "There was an internal error processing the request.";
				case AvailableWptStatusCode.ErrorWptResultTestKeyInvalid: return "Invalid test key provided.";
				case AvailableWptStatusCode.ErrorWptResultTestNotInQueue: return "The test queried was not in the queue(s) searched.";
				case AvailableWptStatusCode.ErrorWptResultParsing: return "There was an error parsing test results.";
				case AvailableWptStatusCode.ErrorWptResultNoSaasTestId: return "The tests results do not contain the Saas Test Id.";
				case AvailableWptStatusCode.ErrorWptResultNoSaasDeviceTypeId: return "The tests results do not contain the Saas Device-Type Id.";
				case AvailableWptStatusCode.ErrorWptResultNoRecordTime: return "The tests results do not contain the record timestamp.";
				case AvailableWptStatusCode.ErrorWptResultSaasTestIdInvalid: return "The test referenced in the test results is invalid or inactive.";
				case AvailableWptStatusCode.ErrorWptResultSaasDivisionInvalid: return "The division associated to the test referenced in the test results is invalid.";
				case AvailableWptStatusCode.ErrorWptResultSaasProductInvalid: return "The product associated to the test referenced in the test results is invalid.";
				case AvailableWptStatusCode.ErrorWptResultProcessingOther: return "There was an uncategorized error processing the test results.";
				case AvailableWptStatusCode.ErrorWptMachineNotReady: return "This indicates the machine is active but not yet ready to recieve requests.";
				case AvailableWptStatusCode.ErrorInstantWptResultNoInstantTestId: return "The tests results do not contain the Instant Test Id.";
				case AvailableWptStatusCode.ErrorInstantWptResultNoInstantDivisionId: return "The tests results do not contain the Instant Division Id.";
				case AvailableWptStatusCode.ErrorInstantWptResultInstantDivisionInvalid: return "The division associated to the instant-test referenced in the test results is invalid.";
				default: break;
			}
			return string.Empty;
		}
	}
}
namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	/// <summary>
	/// Every public and internal member that touches the collections takes _lockObject, so one
	/// instance can be shared across threads.
	/// </summary>
	[CPDataContract(ProtoContractContext = "Internal", AllowSchemaGeneration = false)]
	[ProtoContract]
	public class WebPageTestInstantTestQueue : BaseVersionedDataAutoMember, IEquatable<WebPageTestInstantTestQueue>
    {
		// Static Members

		public const byte CurrentVersionValue = 1;
		/// <summary>
		/// These keys name the two collections in the JSON form; Write and Read must use the same
		/// pair.
		/// </summary>
		public const string JsonKeyRunningTests = "RunningTests";
		public const string JsonKeyQueuedTests = "QueuedTests";

		// Fields

		private object _lockObject = new object();

		// Properties

		public HashSet<string> QueuedTests { get; set; }

		/// <summary>
		/// Counts the list rather than the key set; the two agree only while they stay in step.
		/// </summary>
		public int CountQueue
		{
			get
			{
				lock (_lockObject)
				{
					return ListQueuedTests.Count;
				}
			}
		}

		public int CountRunningTests
		{
			get
			{
				lock (_lockObject)
				{
					return DictionaryRunningTests.Count;
				}
			}
		}

		/// <summary>
		/// Uses the key set for the queued side, so it depends on QueuedTests mirroring
		/// ListQueuedTests.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (_lockObject)
				{
					return QueuedTests.Count == 0 && DictionaryRunningTests.Count == 0;
				}
			}
		}

		/// <summary>
		/// Running tests keyed by TestKey; MarkAsRunning overwrites an existing entry with the same
		/// key.
		/// </summary>
		[ProtoMember(1)]
		[AutoMember(RndHasValuePercentage = 100)]
		[AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		public Dictionary<string,WebPageTestRunData> DictionaryRunningTests { get; set; }

		/// <summary>
		/// Kept in insertion order until SortByNextRuntime reorders it in place, which
		/// GetTestRunDataAndPosition and AppendMonitorContent both trigger.
		/// </summary>
		[ProtoMember(2)]
		[AutoMember(RndHasValuePercentage = 100)]
		[AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		public List<WebPageTestRunData> ListQueuedTests { get; set; }

		public override byte CurrentVersion => CurrentVersionValue;

		// Construction

		public WebPageTestInstantTestQueue()
		{
			this.QueuedTests = new HashSet<string>();
			this.DictionaryRunningTests = new Dictionary<string, WebPageTestRunData>();
			this.ListQueuedTests = new List<WebPageTestRunData>();
		}

		/// <summary>
		/// _lockObject still comes from its field initializer, so a copy never shares a lock with
		/// the instance it was copied from.
		/// </summary>
		public WebPageTestInstantTestQueue(WebPageTestInstantTestQueue other)
			: base(other)
		{
		}

		/// <summary>
		/// Replaces null collections with empty ones, then rebuilds the key set from the list. When
		/// the list was null the method returns early and leaves QueuedTests as it was. Duplicate
		/// keys in the list collapse into a single set entry.
		/// </summary>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			if (this.DictionaryRunningTests == null)
				DictionaryRunningTests = new Dictionary<string, WebPageTestRunData>();
			if(this.ListQueuedTests == null)
			{
				ListQueuedTests = new List<WebPageTestRunData>();
				return;
			}
			QueuedTests = ListQueuedTests.Select(r => r.TestKey).ToHashSet();
		}

		/// <summary>
		/// After the base fills members with random values, queued entries are deduplicated by
		/// TestKey so the rebuilt set matches the list. Queued tests get a default LastRunTime
		/// because they have not run. Running tests get a non-default LastRunTime because the
		/// timeout logic compares it. SaasTestId is cleared on both.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			this.ListQueuedTests = ListQueuedTests.GroupBy(t => t.TestKey).Select(g => g.FirstOrDefault()).ToList();
			this.OnDeserialized(default);
			foreach (var test in ListQueuedTests)
			{
				if (test.LastRunTime != default)
					test.LastRunTime = default;
				test.SaasTestId = default;
			}
			foreach (var test in DictionaryRunningTests.Values)
			{
				if (test.LastRunTime == default)
					test.LastRunTime = DateTime.UtcNow;
				test.SaasTestId = default;
			}
		}

		public bool Equals(WebPageTestInstantTestQueue other)
		{
			return this.AutoMemberEquals(other);
		}

		// Utility: I/O

		public override void Write(BinaryWriter writer)
		{
			lock(_lockObject)
			{
				// Serializing under the lock gives a snapshot that cannot interleave with Add,
				// Remove or the cleanup pass.
				this.WriteProtoBuf(writer, true, true);
			}
		}

		public override void Write(IDictionary<string,JsonObject> writer)
		{
			// The base entries are written first, and the two collections are then added under the
			// lock for a consistent pair.
			base.Write(writer);
			var cJsonWriter = new JsonSerializationBuilder(writer);
			lock(_lockObject)
			{
				cJsonWriter.AddEntry(JsonKeyQueuedTests, ListQueuedTests);
				cJsonWriter.AddEntry(JsonKeyRunningTests, DictionaryRunningTests);
			}
		}

		public override void Read(BinaryReader reader)
		{
			lock(_lockObject)
			{
				this.ReadProtoBuf(reader, true, true);
			}
		}

		/// <summary>
		/// QueuedTests is rebuilt here, as after protobuf deserialization.
		/// </summary>
		public override void Read(IDictionary<string,JsonObject> reader)
		{
			base.Read(reader);
			var cJsonReader = new JsonDeserializer(reader);
			List<WebPageTestRunData> tempRemoveData;
			// Both collections are parsed into locals outside the lock, so the lock is held only
			// for the swap and the key-set rebuild.
			cJsonReader.GetListWithObjects<WebPageTestRunData>(JsonKeyQueuedTests, out tempRemoveData, null, null, true);
			Dictionary<string,WebPageTestRunData> tempDictionary;
			cJsonReader.GetDictionaryWithObjects<WebPageTestRunData>(JsonKeyRunningTests, out tempDictionary, null, true);
			lock(_lockObject)
			{
				this.ListQueuedTests = tempRemoveData;
				this.DictionaryRunningTests = tempDictionary;
				// Without this call QueuedTests would still describe the old list, and Add and
				// Remove would use stale keys.
				this.OnDeserialized(default);
			}
		}

		/// <summary>
		/// Rejects a key only if it is already queued; a key that is currently running is not
		/// checked, so it can be queued again. On success it stamps QueueTime on the caller's
		/// object before appending, and it returns false without changing the test when the key is
		/// a duplicate.
		/// </summary>
		public bool Add(WebPageTestRunData test, DateTime queueTime)
		{
			lock (_lockObject)
			{
				if (QueuedTests.Contains(test.TestKey))
					return false;
				test.QueueTime = queueTime;
				QueuedTests.Add(test.TestKey);
				ListQueuedTests.Add(test);
			}
			return true;
		}

		/// <summary>
		/// Searches the queue first and the running tests only if the key is not queued, then
		/// returns the removed entry or null. If the key set holds a key the list lacks, the call
		/// returns null and the set is left unchanged.
		/// </summary>
		public WebPageTestRunData Remove(string key)
		{
			WebPageTestRunData testRemoved = null;
			lock (_lockObject)
			{
				if (QueuedTests.Contains(key))
				{
					int numQueued = ListQueuedTests.Count;
					for (int i = 0; i < numQueued; i++)
					{
						WebPageTestRunData cur = ListQueuedTests[i];
						if (cur.TestKey.Equals(key))
						{
							testRemoved = cur;
							ListQueuedTests.RemoveAt(i);
							QueuedTests.Remove(key);
							break;
						}
					}
				}
				else if (DictionaryRunningTests.TryGetValue(key, out testRemoved))
					DictionaryRunningTests.Remove(key);
			}
			return testRemoved;
		}

		public void MarkAsRunning(WebPageTestRunData test, DateTime runTime)
		{
			// LastRunTime is set outside the lock on the caller's own object, before the entry
			// becomes visible in the dictionary.
			test.LastRunTime = runTime;
			string testKey = test.TestKey;
			lock (_lockObject)
			{
				// Remove takes the same lock again, which is allowed because Monitor locks are
				// reentrant; it clears the key from whichever collection holds it, and the test
				// need not have been queued.
				this.Remove(testKey);
				DictionaryRunningTests[testKey] = test;
			}
		}

		/// <summary>
		/// The DateTime arguments are cutoffs: a test whose time is earlier than a cutoff counts as
		/// too old. The method returns how many queued and running tests were newly flagged in this
		/// pass.
		/// </summary>
		internal (int countQueued, int countRunning) ProcessSlippageAndCleanOldTests(
			DateTime utcNow,
			DateTime minAgeToRemove,
			DateTime minAgeToMarkRequestSlippage,
			DateTime minAgeToMarkResponseSlippage,
			int syntheticLocationId,
			bool retriesEnabled)
		{
			int countQueued = 0, countRunning = 0;
			lock (_lockObject)
			{
				int queueSize = this.ListQueuedTests.Count;
				for (int i = 0; i < queueSize; i++)
				{
					WebPageTestRunData test = ListQueuedTests[i];
					// Request slippage is flagged only once per test, and the same test can then
					// be removed in the same pass. Example: queued at 10:00 with a request cutoff
					// of 10:05 and a remove cutoff of 10:02, it is flagged, counted and then
					// dropped.
					if (test.Slippage == ScheduleSlippage.None && test.QueueTime < minAgeToMarkRequestSlippage)
					{
						test.Slippage = ScheduleSlippage.Request;
						countQueued++;
						WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, syntheticLocationId, ScheduleSlippage.Request, 0);
					}
					if (test.QueueTime < minAgeToRemove)
					{
						ListQueuedTests.RemoveAt(i);
						QueuedTests.Remove(test.TestKey);
						// Stepping i and queueSize back re-examines the element that RemoveAt
						// shifted into slot i.
						i--;
						queueSize--;
					}
				}
				List<string> listToRemove = null;
				List<WebPageTestRunData> listToAdd = null;
				foreach (var kvp in DictionaryRunningTests)
				{
					var test = kvp.Value;
					// Only a first timeout lands here, meaning RetryCount is null or 0 and the
					// slippage is still None. A test whose slippage is already set but was never
					// retried matches neither branch and stays running.
					if (test.RetryCount.GetValueOrDefault() == 0 && test.LastRunTime < minAgeToMarkResponseSlippage && test.Slippage == ScheduleSlippage.None)
					{
						// With retries on, the test is flagged Retry and given RetryCount 1 so the
						// second branch handles its next timeout, then it is re-queued; otherwise
						// it is flagged Response.
						if (retriesEnabled)
						{
							test.Slippage = ScheduleSlippage.Retry;
							test.RetryCount = 1;
							WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, syntheticLocationId, ScheduleSlippage.Retry, 0);
							if (listToAdd == null)
								listToAdd = new List<WebPageTestRunData>();
							listToAdd.Add(kvp.Value);
						}
						else
							test.Slippage = ScheduleSlippage.Response;

						countRunning++;
						// Both paths record Response slippage, so a retried test increments both
						// the Retry and the Response counters.
						WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, syntheticLocationId, ScheduleSlippage.Response, 0);
						if (listToRemove == null)
							listToRemove = new();
						listToRemove.Add(test.TestKey);
					}
					else if (test.RetryCount > 0 && test.LastRunTime < minAgeToMarkResponseSlippage)
					{
						if (listToRemove == null)
							listToRemove = new();
						listToRemove.Add(test.TestKey);
					}
				}
				// Removals and re-adds are deferred until after the foreach, because changing a
				// Dictionary while enumerating it throws.
				if (listToRemove != null)
				{
					foreach (string key in listToRemove)
						this.DictionaryRunningTests.Remove(key);
				}
				if (listToAdd != null)
				{
					// Add resets QueueTime to utcNow. If the key is already queued, Add returns
					// false and the test ends up in neither collection.
					foreach (WebPageTestRunData test in listToAdd)
						Add(test, utcNow);
				}
			}
			return (countQueued, countRunning);
		}
		
		/// <summary>
		/// Gets the next instant test to be run from the queue.
		/// </summary>
		/// <param name="retriesPrioritized">If true then retry tests are prioritized over non-retry tests regardless of priority.</param>
		/// <returns>The test the queue would like to run as the next instant test.</returns>
		internal WebPageTestRunData GetNextInstantTest(bool retriesPrioritized)
		{
			WebPageTestRunData retVal = null;
			// Starts above any real key, so the first test scanned normally wins; an empty queue
			// returns null.
			var minSortKey = (true, int.MaxValue, DateTime.MaxValue);
			lock (_lockObject)
			{
				foreach (var test in ListQueuedTests)
				{
					// The first element is false for the preferred group, so it sorts first. When
					// retriesPrioritized is true, a retry at priority 5 gives (false,5,…) and
					// beats a normal test at priority 1 with (true,1,…). When it is false, retries
					// sort after every non-retry test. A null RetryCount counts as a non-retry,
					// and on a full tie the earlier list entry wins.
					var sortKey = (!(test.RetryCount > 0 == retriesPrioritized), test.Priority, test.QueueTime);
					if (sortKey.CompareTo(minSortKey) < 0)
					{
						minSortKey = sortKey;
						retVal = test;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// A queued hit returns a 1-based position taken after sorting the list in place by
		/// priority and queue time. A running hit returns the test with a null position, and an
		/// unknown key returns null.
		/// </summary>
		internal WebPageTestRunData GetTestRunDataAndPosition(string testKey, out int? position)
		{
			position = null;
			lock (_lockObject)
			{
				if (QueuedTests.Contains(testKey))
				{
					this.SortByNextRuntime();
					int countQueued = ListQueuedTests.Count;
					for (int i = 0; i < countQueued; i++)
					{
						var testRunData = ListQueuedTests[i];
						if (testRunData.TestKey == testKey)
						{
							position = i + 1;
							return testRunData;
						}
					}
				}
				else if (DictionaryRunningTests.TryGetValue(testKey, out var testRunData))
					return testRunData;
			}
			return null;
		}

		public Dictionary<string, WebPageTestRunData> GetRunningTests()
		{
			lock (_lockObject)
			{
				// Returns a new container holding the same WebPageTestRunData objects, so callers
				// can enumerate it without the lock; changes to the items still reach the queue.
				return new Dictionary<string, WebPageTestRunData>(DictionaryRunningTests);
			}
		}

		public List<WebPageTestRunData> GetQueuedTests()
		{
			lock (_lockObject)
			{
				return new List<WebPageTestRunData>(ListQueuedTests);
			}
		}

		/// <summary>
		/// Counts queued tests per priority value; an empty queue yields an empty dictionary.
		/// </summary>
		public Dictionary<int, int> GetPerPriorityQueueStats()
		{
			var zRetVal = new Dictionary<int, int>();
			lock (_lockObject)
			{
				foreach (var item in ListQueuedTests)
				{
					if (zRetVal.TryGetValue(item.Priority, out int count))
						zRetVal[item.Priority] = count + 1;
					else
						zRetVal[item.Priority] = 1;
				}
			}
			return zRetVal;
		}

		public void AppendMonitorContent(MonitorFormat format, int syntheticLocationId, List<(int priority, DateTime expectedQueueTime)> listScheduledTests, HtmlWriter ret)
		{
			ret.Table().TableKeyValueHeader();
			lock (_lockObject)
			{
				// CountRunningTests locks again, which works because the lock is reentrant.
				var count = this.CountRunningTests;
				ret.Tr().Td($"Running Tests ({count})").Td();
				if (count > 0)
				{
					ret.Table().Tr().Th("Test-Key").TrEnd();
					foreach (var test in this.DictionaryRunningTests.Values)
					{
						ret.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(WebPageTestQueueManagerJob.Instance, $"node,{syntheticLocationId}|key,{test.TestKey}", test.TestKey)).TrEnd();
					}
					ret.TableEnd();
				}
				ret.TdEnd().TrEnd();
				count = this.ListQueuedTests.SafeCount();
				ret.Tr().Td($"Queued Tests ({count})").Td();
				if (count > 0)
				{
					// scheduleOffset only moves forward, so listScheduledTests must be ascending
					// by (priority, expected queue time) for it to count how many scheduled
					// entries come before each test.
					var scheduleOffset = 0;
					ret.Table().Tr().Th("Test-Key").Th("Position").TrEnd();
					SortByNextRuntime();
					for(int i = 0; i < count; i++)
					{
						var test = ListQueuedTests[i];
						for(; scheduleOffset < listScheduledTests.Count; scheduleOffset++)
						{
							var schedule = listScheduledTests[scheduleOffset];
							// Example: with schedule [(1,10:00),(2,10:00)] and a test at
							// (2,09:00), the test is greater than the first entry and less than
							// the second, so the offset stops at 1. Shown positions start at 0,
							// unlike the 1-based value from GetTestRunDataAndPosition.
							if ((test.Priority, test.QueueTime).CompareTo(schedule) <= 0)
								break; // Found offset
						}
						ret.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(WebPageTestQueueManagerJob.Instance, $"node,{syntheticLocationId}|key,{test.TestKey}", test.TestKey)).Td(i + scheduleOffset).TrEnd();
					}
					ret.TableEnd();
				}
				ret.TdEnd().TrEnd();
			}
			ret.TableEnd();
		}

		/// <summary>
		/// Sorts in place by priority, then queue time, both ascending. List.Sort is not stable, so
		/// equal keys may swap places. Callers hold the lock when they call it.
		/// </summary>
		private void SortByNextRuntime()
		{
			ListQueuedTests.Sort((x, y) => (x.Priority, x.QueueTime).CompareTo((y.Priority, y.QueueTime)));
		}
	}
}
