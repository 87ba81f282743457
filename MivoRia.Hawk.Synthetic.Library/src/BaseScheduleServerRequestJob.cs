using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Security;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Library
{
  // A Job base for all Synthetic monitors requesting tests from the Schedule Server.
  public abstract class BaseScheduleServerRequestJob : BaseServerWebRequestJob
  {
    /// <summary>
    /// Once a test key has been seen more than this many times in one batch, later copies become
    /// candidates for removal when the queue already holds a matching, non-stale entry.
    /// </summary>
    private const byte MaxSameTestCount = 4;

    // MonitorType is supplied to the Schedule Server with each request.
    private AvailableMonitorType _monitorType;

    /// <summary>
    /// When false, the MakeRequest log line is skipped for resumed requests, so that line only
    /// trails the base response logging.
    /// </summary>
    private bool _allowMakeRequestLogWithForcedResume = false;
    private bool _makeRequest;
    private DateTime _lastExceptionTimestampUtc;
    private DateTime _lastResumeAttemptUtc;

    private readonly object _lockObject = new object();
    private object _lockRequest = new object();
    /// <summary>
    /// Zero asks for new tests. A positive id asks for that one test, and ClearMakeRequest resets
    /// it to zero after every cycle.
    /// </summary>
    private long _testId;  // 0 <= testId (0 === newly requested test(s)
    private string _urlFormat;

    // Most recent set of tests requested and received.
    protected SyntheticNodeTest _syntheticNodeTest;
    protected readonly object _lockTest = new object();

    // Span based on RunFrequencySec for rate limiting requests on an exception.
    protected TimeSpan _spanRunFreq;

    // Span based on _resumeFreqMSec for rate limiting requests when more requests are to be made.
    private TimeSpan _spanResumeFreq;

    // Time interval keys for submitting metrics.
    private string _timeIntervalKeyDataLength;
    private string _timeIntervalKeyTestsCount;

    // Attribute to indicate first iteration on bootup.
    protected bool _isFirstIteration = true;

    // Subclasses may return multiple tests.
    protected List<SyntheticNodeTest> _listSyntheticNodeTestsNew = new List<SyntheticNodeTest>();

    // New parsing method. Subclasses expecting a single test may return this.
    protected SyntheticNodeTest _syntheticNodeTestNew = null;

    // In-Queue de-duping
    private Dictionary<string, SyntheticNodeTest> _dictionaryInQueue = new Dictionary<string, SyntheticNodeTest>(101);
    /// <summary>
    /// Per-batch count of how often each key has been seen. It is cleared before and after each
    /// CheckInQueueDictionary pass, so it only has meaning during a pass.
    /// </summary>
    private Dictionary<string, byte> _dictionaryNewTestCounters = new Dictionary<string, byte>(101);
    private object _lockDictionaryInQueue = new object();

    // Event for successful request/response cycles.
    public event EventHandler<ScheduleServerRequestJobEventArgs> OnValidWebResponse = null;

    // Override method invoked when a direct request is issued.
    public abstract void ExecuteDirectTests(byte[] testPayload, byte monitorSetId, string workflowId, string testId, DateTime expectedRuntime);

    /// <summary>
    /// Pass null for notifyNetworkOutage to skip the outage pause and resume handling. Spans are
    /// built from the given seconds and milliseconds; with the defaults, an error blocks new
    /// requests for 20 s and a resume retry waits 2.5 s.
    /// </summary>
    protected BaseScheduleServerRequestJob(INotifyNetworkOutage notifyNetworkOutage, AvailableMonitorType monitorType, int runFreqSec = 20, int resumeFreqMSec = 2500)
        : base(AvailableSyntheticNodeTimeIntervalKey.ScheduleServer.ToString(), SyntheticNodeUtility.ScheduleServerUrl)
    {
      RunFrequencySec = runFreqSec;
      _monitorType = monitorType;

      // Spans are fixed at construction, so changing RunFrequencySec later does not change the
      // rate limiting.
      _spanRunFreq = new TimeSpan(0, 0, RunFrequencySec);
      _spanResumeFreq = new TimeSpan(0, 0, 0, 0, resumeFreqMSec);
      _timeIntervalKeyDataLength = TimeIntervalKey + "-DataLength";
      _timeIntervalKeyTestsCount = TimeIntervalKey + "-TestsCount";

      // Doubled braces survive this first format as {0}, {1} and {2}, to be filled per request
      // with the server URL, the test id and the test count. The monitor type, reply format (3 for
      // binary, 0 for JSON) and 62 are fixed now.
      _urlFormat = string.Format(CultureInfo.InvariantCulture, "{{0}}?{0}={1}&{2}={{1}}&{3}={4}&{5}={{2}}&{6}={7}&{8}={9}", "a", "q", "t", "m", (byte)_monitorType, "n", "f", SyntheticNodeUtility.ScheduleServerRequestFormatBinary ? 3 : 0, "v", 62);

      if (notifyNetworkOutage != null)
      {
        // On outage the job pauses and drops its queued tests. When the backoff expires it
        // resumes.
        notifyNetworkOutage.NetworkOutageDetected += NotifyNetworkOutage_NetworkOutageDetected;
        notifyNetworkOutage.NetworkOutageBackoffTimeExpired += NotifyNetworkOutage_NetworkOutageBackoffTimeExpired;
      }
    }

    protected bool AllowMakeRequestLogWithForcedResume
    {
      get { return _allowMakeRequestLogWithForcedResume; }
      set { _allowMakeRequestLogWithForcedResume = value; }
    }

    // True when a specific test id was requested.
    public bool HasManualTestId
    {
      get
      {
        lock (_lockRequest)
        {
          return 0 < _testId;
        }
      }
    }

    public bool IsTestAvailable
    {
      get
      {
        lock (_lockTest)
        {
          return null != _syntheticNodeTest;
        }
      }
    }

    protected override void Initialize()
    {
      base.Initialize();
    }

    // Override _NOT_ making base.HttpRequestParameters against m_httpKeyValuePairRequestParameters here.
    protected override bool HasMoreWebRequests()
    {
      bool rv = false;

      lock (_lockRequest)
      {
        rv = _makeRequest;
      }

      return rv;
    }

    // Override _NOT_ making base.HttpRequestParameters against m_httpKeyValuePairRequestParameters here.
    protected override string GetNextWebRequestUrl()
    {
      string rv;

      lock (_lockRequest)
      {
        // A new-test request asks for between 1 and the smaller of the global and subclass limits.
        // For example, with limits 10 and 4 it asks for 4. A manual id request asks for 0.
        rv = string.Format(CultureInfo.InvariantCulture, _urlFormat, SyntheticNodeUtility.ScheduleServerUrl, _testId, (0 == _testId ? Math.Max(1, Math.Min(SyntheticNodeUtility.MaxTestsToRequest, MaxTestsToRequest)) : 0));
      }

      return rv;
    }

    protected override void HandleException(Exception ex)
    {
      if (null != _syntheticNodeConfigurationJob)
      {
        _syntheticNodeConfigurationJob.IncrementScheduleServerActivity(false);
      }

      base.HandleException(ex);

      // The request is cleared as a failure, so for non-manual requests the run-frequency backoff
      // starts from now.
      ClearMakeRequest(false);
    }

    protected override bool ValidateResponseData(byte[] responseData)
    {
      return ValidateResponseData(responseData, null);
    }

    /// <summary>
    /// The direct-request arguments are only checked when all four are supplied. The method always
    /// returns false; results reach callers through the test fields and the OnValidWebResponse
    /// event.
    /// </summary>
    protected bool ValidateResponseData(byte[] responseData, byte? monitorSet = null, string workflowIdentifier = null, string testId = null, DateTime? expectedRuntime = null)
    {
      lock (_lockObject)
      {
        var traceHeaderProvider = TemporaryManualContainerSingleton.Instance.TraceHeaderProvider;

        // In this mode, state is reset before each response is parsed.
        if (CommonConfiguration.FreeStandingHarmonyEnabled == true)
          Clear();

        // The base call records the activation token from the response headers. Its result is not
        // used to decide validity.
        bool isOK = base.ValidateResponseData(responseData);

        bool isValid = true;

        // NB: For each test scheduled on this node, I.e., numSchedulesTests (multiple schedules, multiple versions) all monitors of this type in this version of the Agent will increment here.
        int numSchedulesTestsRequested = 0;

        DateTime startRequestTimeUtc = DateTime.UtcNow;

        var job = new JsonObject();
        var log = Log;
        var winHttp = WinHttpObject;

        // Elapsed time from the start of the request until it was sent.
        double spanSendMSec = winHttp.TimeBlocked + winHttp.TimeDns + winHttp.TimeConnection + winHttp.TimeSend;
        double spanMSec = CurrentRequestTimeSpanMSec;
        int dataLen = (null != responseData ? responseData.Length : 0);

        // Results from the previous response are reset, so stale tests are never raised again.
        _syntheticNodeTestNew = null;
        _listSyntheticNodeTestsNew.Clear();

        try
        {
          if (0 < dataLen)
          {
            if (SyntheticNodeUtility.ScheduleServerRequestFormatBinary)
            {
              // Binary replies of a single byte are treated as carrying no tests.
              if (1 < dataLen)
              {
                using (MemoryStream ms = new MemoryStream(dataLen))
                {
                  ms.Write(responseData, 0, dataLen);
                  ms.Position = 0;
                  var binaryReader = new BinaryReader(ms);
                  job.Read(binaryReader, true);

                  IList<JsonObject> collection = job.ArrayObject;
                  if (null != collection)
                  {
                    // A new list replaces the field, so earlier event args still hold the old
                    // list.
                    _listSyntheticNodeTestsNew = collection.Select(jobj_ =>
                    {
                      var test_ = new SyntheticNodeTest();
                      test_.Read(jobj_.ByteDictionaryObject);
                      return test_;
                    }).ToList();
                  }

                }
              }
            }
            else
            {
              var json = Encoding.UTF8.GetString(responseData);
              // Invalid JSON does not throw here. Only a dictionary result yields a test, and
              // anything else is logged as no tests.
              job.Parse(json, JsonObject.StringType.Auto, throwExceptionOnInvalidJson: false);

              // Validate Response Object.
              if (job.IsDictionary)
              {
                _syntheticNodeTestNew = new SyntheticNodeTest();
                _syntheticNodeTestNew.Read(job);
              }
            }

            if (0 < _listSyntheticNodeTestsNew.Count || null != _syntheticNodeTestNew)
            {
              var scheduleServerToNodeOffset = SyntheticNodeConfigurationJob.SpanNodeToServerOffset;
              // Despite its name the sum is in seconds, as WinHttp's phase times are, so it is added
              // as seconds.
              var actualRequestStartTime = StartRequestTimeUtc.AddSeconds(spanSendMSec);
              var now = DateTime.UtcNow;

              if (0 < _listSyntheticNodeTestsNew.Count)
              {
                // Generating trace IDs here, as synthetic monitors work even in the absence of connectivity.

                foreach (var individualTest in _listSyntheticNodeTestsNew)
                {
                  individualTest.AssignActualRuntimeSpanOffset(actualRequestStartTime, scheduleServerToNodeOffset);
                  traceHeaderProvider.GenerateAndInjectTraceHeaders(individualTest);
                }


                // Perform validation on tests against direct requests.
                if (monitorSet.HasValue &&
                    !string.IsNullOrWhiteSpace(workflowIdentifier) &&
                    !string.IsNullOrWhiteSpace(testId) &&
                    expectedRuntime.HasValue)
                {
                  // Only the first test is checked against the direct request. A mismatch drops
                  // the whole response before metrics, the activity count and ClearMakeRequest
                  // run.
                  if (_listSyntheticNodeTestsNew[0].TestKey == testId
                    && _listSyntheticNodeTestsNew[0].ExpectedRuntime == expectedRuntime.Value)
                  {
                    _listSyntheticNodeTestsNew[0].MonitorSetId = monitorSet.Value;
                    _listSyntheticNodeTestsNew[0].ReservedWorkFlowId = workflowIdentifier;
                    log.From().Info($"Received test {_listSyntheticNodeTestsNew[0].TestKey} with workflow {_listSyntheticNodeTestsNew[0].ReservedWorkFlowId}");
                  }
                  else
                  {
                    log.From().Warn($"{_listSyntheticNodeTestsNew[0].TestKey} and {_listSyntheticNodeTestsNew[0].ExpectedRuntime} do not match with with {testId} and {expectedRuntime}. Dropping test.");
                    return false;
                  }
                }

                LogTestResponse(_listSyntheticNodeTestsNew, log, spanMSec, dataLen);

                numSchedulesTestsRequested = _listSyntheticNodeTestsNew.Count;

                // NB: This should be in a better spot, but this work around is reliable for now.
                // Setting the IsManualTest on the just one test that is being injected into the queue.
                if (numSchedulesTestsRequested == 1)
                {
                  // IsManualTest is only set when exactly one test came back. In a larger batch it
                  // keeps the value read from the response.
                  _listSyntheticNodeTestsNew[0].IsManualTest = HasManualTestId;
                }
              }
              else
              {
                _syntheticNodeTestNew.AssignActualRuntimeSpanOffset(actualRequestStartTime, scheduleServerToNodeOffset);
                traceHeaderProvider.GenerateAndInjectTraceHeaders(_syntheticNodeTestNew);

                // Perform validation on tests against direct requests.
                if (monitorSet.HasValue &&
                    !string.IsNullOrWhiteSpace(workflowIdentifier) &&
                    !string.IsNullOrWhiteSpace(testId) &&
                    expectedRuntime.HasValue)
                {
                  if (_syntheticNodeTestNew.TestKey == testId
                    && _syntheticNodeTestNew.ExpectedRuntime == expectedRuntime.Value)
                  {
                    _syntheticNodeTestNew.MonitorSetId = monitorSet.Value;
                    _syntheticNodeTestNew.ReservedWorkFlowId = workflowIdentifier;
                    log.From().Info($"Received test {_syntheticNodeTestNew.TestKey} with workflow {_syntheticNodeTestNew.ReservedWorkFlowId}");
                  }
                  else
                  {
                    log.From().Warn($"{_syntheticNodeTestNew.TestKey} and {_syntheticNodeTestNew.ExpectedRuntime} do not match with with {testId} and {expectedRuntime}. Dropping test.");
                    return false;
                  }
                }

                LogTestResponse(_syntheticNodeTestNew, log, spanMSec, dataLen);
                numSchedulesTestsRequested = 1;

                // NB: This should be in a better spot, but this work around is reliable for now.
                // Setting the IsManualTest on the just one test that is being injected into the queue.
                _syntheticNodeTestNew.IsManualTest = HasManualTestId;
              }

              // This clears the pending request and raises OnValidWebResponse while _lockObject is
              // still held, so handlers must not call back into this method.
              DoPostValidateResponseData();
            }
            else
            {
              log.Info("{0}.ValidateResponseData - no tests", GetType().Name);
            }
          }
          else
          {
            // Zero bytes count as invalid data, which counts toward the server-error activity.
            throw new JsonObjectException("No data received");
          }
        }
        catch (JsonObjectException joe)
        {
          isValid = false;
          if (null != log)
          {
            log.Warn("{0}.ValidateResponseData - JsonObjectException - len={1}, message=\"{2}\"", GetType().Name, dataLen, joe.Message);
          }
        }
        catch (Exception ex)
        {
          isValid = false;
          if (null != log)
          {
            log.Warn("{0}.ValidateResponseData - {1} - len={2}, message=\"{3}\"\r\n{4}", GetType().Name, ex.GetType().Name, dataLen, ex.Message, ex.StackTrace);
          }
        }

        // For purposes of signaling a DnsCacheClear request when the Node value has exceeded a daily threshold, exception or no data received, is a server data error.
        if (null != _syntheticNodeConfigurationJob)
        {
          // Activity only counts as good when bytes arrived, even if they failed to parse.
          _syntheticNodeConfigurationJob.IncrementScheduleServerActivity((0 < dataLen));
        }

        // With no tests, the request is cleared as a failure, so new-test requests back off for
        // the run frequency.
        if (0 == numSchedulesTestsRequested)
        {
          ClearMakeRequest(false);
        }

        AddMetric(startRequestTimeUtc, isValid, (long)spanMSec);

        var timeIntervalMetricJob = TimeIntervalMetricJobObject;
        if (null != timeIntervalMetricJob && 0 < numSchedulesTestsRequested)
        {
          // Counts are recorded only when tests arrived.
          timeIntervalMetricJob.AddMetric(_timeIntervalKeyTestsCount, startRequestTimeUtc, (byte)_monitorType, true, numSchedulesTestsRequested, false, null, null, null);
          timeIntervalMetricJob.AddMetric(_timeIntervalKeyDataLength, startRequestTimeUtc, (byte)_monitorType, true, dataLen, false, null, null, null);
        }
      }

      // Always false, so the base pipeline does not treat the response as accepted.
      return false;
    }

    protected virtual void DoPostValidateResponseData()
    {
      // NB: This method is re-introduced here for Subclasses that call it and expect multiple tests to be available in the _listSyntheticNodeTests list.

      ClearMakeRequest(true);

      HandleOnValidWebResponse();
    }

    protected void HandleOnValidWebResponse()
    {
      if (OnValidWebResponse != null)
      {
        if (null != _syntheticNodeTestNew)
        {
          OnValidWebResponse(this, new ScheduleServerRequestJobEventArgs(_syntheticNodeTestNew));
        }
        else if (0 < _listSyntheticNodeTestsNew.Count)
        {
          OnValidWebResponse(this, new ScheduleServerRequestJobEventArgs(_listSyntheticNodeTestsNew));
        }
      }
    }

    // Subclasses override.
    protected virtual int MaxTestsToRequest
    {
      get
      {
        return 1;
      }
    }

    protected virtual string MakeRequestLogDetails
    {
      get
      {
        return string.Empty;
      }
    }

    // Asks for new tests from the job's own thread, without resuming it.
    public bool MakeRequest()
    {
      return MakeRequest(0, false);
    }

    // Asks for the test (0: new tests) from another thread, resuming the job to send at once.
    public bool MakeRequest(long testId)
    {
      return MakeRequest(testId, true);
    }

    public virtual bool MakeRequest(long testId, bool doResume)
    {
      bool rv = false;

      var log = Log;

      lock (_lockRequest)
      {
        if (!_makeRequest)
        {
          DateTime now = DateTime.UtcNow;

          // A manual id skips rate limiting. New-test requests need both the run-frequency span
          // since the last failure and the resume span since the last attempt to have passed.
          if (testId > 0 || SpanExceeded(now))
          {
            rv = true;

            _makeRequest = true;
            _testId = testId;
            _lastResumeAttemptUtc = now;
          }
        }
      }

      if (rv)
      {
        // NB: Without forcing logging here, its logging as a trailer to base.ReceiveResponse.
        if (!doResume || _allowMakeRequestLogWithForcedResume)
        {
          if (null != log)
          {
            log.Info("{0}.MakeRequest{1}", GetType().Name, (0 == testId) ? MakeRequestLogDetails : string.Format(CultureInfo.InvariantCulture, " - id={0}", testId));
          }
        }

        // Resume only runs once initialized. Before that, the flag stays set for the first
        // scheduled run to pick up.
        if (doResume && IsInitialized)
        {
          ResumeWithoutPool();
        }
      }

      return rv;
    }

    protected abstract void ResumeWithoutPool();

    public bool RemoveFromInQueueDictionary(SyntheticNodeTest test)
    {
      if (null == test)
      {
        return false;
      }

      bool rv = false;

      string key = test.TestKey;
      lock (_lockDictionaryInQueue)
      {
        rv = _dictionaryInQueue.Remove(key);
      }

      return rv;
    }

    public bool RemoveFromInQueueDictionary(string key)
    {
      bool rv = false;

      if (string.IsNullOrEmpty(key))
      {
        return false;
      }

      lock (_lockDictionaryInQueue)
      {
        rv = _dictionaryInQueue.Remove(key);
      }

      return rv;
    }

    protected void ClearMakeRequest(bool isOK)
    {
      lock (_lockRequest)
      {
        // Only failed new-test requests set the error backoff, so manual id failures never delay
        // scheduled polling.
        if (!isOK && 0 == _testId)
        {
          _lastExceptionTimestampUtc = DateTime.UtcNow;
        }

        _makeRequest = false;
        _testId = 0;
      }
    }

    protected bool CheckInQueueDictionary(IList<SyntheticNodeTest> listTests)
    {
      int count = (null != listTests ? listTests.Count : 0);
      if (0 == count)
      {
        return false;
      }

      // NB: Valid indexes to var listTests via index.

      DateTime now = DateTime.UtcNow;
      // Queue entries older than the in-progress maximum age count as stale and allow the test
      // again.
      DateTime prevStaleTimeUtc = now.AddSeconds(-BrowserResultsQueueJobPool.MaxAgeSecInProgress);

      SyntheticNodeTest testInDictionary;
      SyntheticNodeTest testInList;
      string key;
      byte numSameTest;

      _dictionaryNewTestCounters.Clear();

      for (int index = 0; index < count; index++)
      {
        testInList = listTests[index];
        key = testInList.TestKey;

        _dictionaryNewTestCounters.TryGetValue(key, out numSameTest);

        lock (_lockDictionaryInQueue)
        {
          // The test is kept when it is unknown, its report window differs, its queued entry is
          // stale, or fewer than five copies have been seen in this batch. Otherwise it is removed
          // from the caller's list.
          if (!_dictionaryInQueue.TryGetValue(key, out testInDictionary) || testInDictionary.ReportWindowTime != testInList.ReportWindowTime || testInDictionary.CreationTime < prevStaleTimeUtc || numSameTest <= MaxSameTestCount)
          { 
            // Only the first copy in a batch is stamped and stored in the queue dictionary.
            if (0 == numSameTest)
            {
              testInList.CreationTime = now;

              _dictionaryInQueue[key] = testInList;
            }
          }
          else
          {
            // The index is stepped back so the element that shifts into this slot is checked next.
            listTests.RemoveAt(index--);
            count--;
          }
        }

        // The count is incremented even for removed copies, so later copies of the same key are
        // judged against the running total.
        _dictionaryNewTestCounters[key] = ++numSameTest;
      }

      _dictionaryNewTestCounters.Clear();

      return 0 < count;
    }

    private void NotifyNetworkOutage_NetworkOutageBackoffTimeExpired(object sender, EventArgs e)
    {
      ILogger log = Log;
      if (null != log)
      {
        log.NetworkOutagePauseEndingFrom(this, "attempting to resume normal test querying");
      }

      Resume();
    }

    private void NotifyNetworkOutage_NetworkOutageDetected(object sender, EventArgs e)
    {
      Pause();

      // The list is swapped before it is cleared, so readers never see a half-emptied list. Event
      // args that already hold the list will see it emptied.
      List<SyntheticNodeTest> priorTests = _listSyntheticNodeTestsNew;
      _listSyntheticNodeTestsNew = new List<SyntheticNodeTest>();
      int count = priorTests.Count;
      priorTests.Clear();

      lock (_lockDictionaryInQueue)
      {
        _dictionaryInQueue.Clear();
      }

      lock (_lockTest)
      {
        _syntheticNodeTest = null;
      }

      ILogger log = Log;
      if (null != log)
      {
        log.NetworkOutageDetailFrom(this, string.Format("dropping {0} tests, pausing test querying until notified to resume", count));
      }
    }

    private bool SpanExceeded(DateTime now)
    {
      // Both conditions must hold: when no failure is recent, requests are gated only by the
      // resume span.
      return now >= _lastExceptionTimestampUtc + _spanRunFreq && now >= _lastResumeAttemptUtc + _spanResumeFreq;
    }

    private void LogTestResponse(SyntheticNodeTest test, ILogger log, double spanMSec, int dataLen)
    {
      if (null != log)
      {
        log.InfoFrom(this, string.Format(CultureInfo.InvariantCulture, "test_id={0}{1}, span={2:f3}, len={3}", test.TestKey, test.IsManualTest ? ", manual" : string.Empty, spanMSec / 1000.0, dataLen));
      }
    }

    private void LogTestResponse(IList<SyntheticNodeTest> listTests, ILogger log, double spanMSec, int dataLen)
    {
      if (null != log)
      {
        int count = listTests.Count;
        if (1 < count)
        {
          SyntheticNodeTest test;
          StringBuilder sb = new StringBuilder();
          sb.AppendFormat(CultureInfo.InvariantCulture, "count={0}, span={1:f3}, len={2}", count, spanMSec / 1000.0, dataLen);
          for (int index = 0; index < count; index++)
          {
            test = listTests[index];
            sb.AppendFormat(CultureInfo.InvariantCulture, "\r\n\t> test_id={0}{1}{2}{3}{4}",
              test.TestKey,
              string.Format(CultureInfo.InvariantCulture, ", g={0}", test.GroupNumber),
              string.Format(CultureInfo.InvariantCulture, ", mflags=0x{0:x}", test.MonitorTypeBitFlags),
              string.Format(CultureInfo.InvariantCulture, ", tflags=0x{0:x}", test.TestBitFlags),
              test.IsManualTest ? ", manual" : string.Empty);
          }

          log.Info(sb.ToString());
        }
        else
        {
          // A single-test list is logged in the short form. An empty list is never passed here.
          LogTestResponse(listTests[0], log, spanMSec, dataLen);
        }
      }
    }
  }

  // Event args when a successful Schedule Server receive happens.
  public class ScheduleServerRequestJobEventArgs : EventArgs
  {
    private IList<SyntheticNodeTest> _listTests;  // Can be one.
    public IList<SyntheticNodeTest> ListTests
    {
      get { return _listTests; }
    }

    internal ScheduleServerRequestJobEventArgs(SyntheticNodeTest test)
    {
      _listTests = new List<SyntheticNodeTest>(1);
      _listTests.Add(test);
    }

    internal ScheduleServerRequestJobEventArgs(IList<SyntheticNodeTest> listTests)
    {
      _listTests = listTests;
    }
  }

  // Represents exception(s) during BaseScheduleServerRequestJob-derived invocations.
  public class ScheduleServerRequestJobException : Exception
  {
    private SyntheticNodeTest _test;
    public SyntheticNodeTest Test
    {
      get { return _test; }
    }


    internal ScheduleServerRequestJobException(SyntheticNodeTest test, string message)
        : base(message)
    {
      _test = test;
    }
  }
}
