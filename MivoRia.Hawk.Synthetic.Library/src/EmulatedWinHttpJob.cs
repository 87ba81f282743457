/*
 * Runs one emulated synthetic web test at a time: it fetches a root page (or each step of a
 * scripted transaction or a recorded mini HAR log), collects the child URLs that page refers to,
 * and lets the worker jobs of an EmulatedUrlWinHttpJobPool download them concurrently. Workers
 * pull URLs through GetNextAvailableUrl and report back through SignalCompletion; both share
 * _listUrls, the per-host and in-use counters and the running flags under _lockUrls, and whichever
 * call finds the run finished sets _eventTestDone. DoAdditionalProcessing waits on that event for
 * the step's remaining time, clears per-step state and then recurses into the next transaction or
 * HAR step. WinHttp and host objects are built once in DoWork and handed out by index, so
 * ClearUrls must reset those indexes between tests.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Library
{
  /// <summary>
  /// One instance is reused for test after test: DoWork builds the connection and host arrays only
  /// on its first call, and ClearUrls and ClearTransaction reset the per-test and per-step state
  /// between runs.
  /// </summary>
  public class EmulatedWinHttpJob : SingleObjectWinHttpJob
  {
    /// <summary>
    /// Used both as the number of polling rounds and as the sleep of each round in
    /// DoAdditionalProcessing, so URLs still in use after a timeout get at most 100 × 100 ms = 10 s
    /// to finish.
    /// </summary>
    private const int PauseMSecMin = 100;
    /// <summary>
    /// Sleep applied between repetitions of an open-while step when HandleEmulatedApiPause finds no
    /// Pause item with a numeric parameter.
    /// </summary>
    private const int PauseMSecMinOpenWhile = 5000;
    private const int MaxSecsToWaitForOtherJobsAfterTimeout = 10;

    /// <summary>
    /// Points at the current step of the recorded log; PrepareMiniHarEntries moves it to NextStep,
    /// and null means the test is not a HAR replay.
    /// </summary>
    private MivoRia.Common.Core.Har.MiniHarLog _miniHarLog;
    /// <summary>
    /// Request of the current HAR step that acts as the page; while it is null in a HAR step, the
    /// first child URL to complete takes its place in SignalCompletion.
    /// </summary>
    private MivoRia.Common.Core.Har.MiniHarEntry _rootMiniHarEntry;

    /// <summary>
    /// Set under _lockUrls when child URLs miss the step deadline; from then on GetNextAvailableUrl
    /// hands out nothing until ClearUrls resets it.
    /// </summary>
    private bool _hasTimeout;
    private bool _isEmulatedApi;
    private bool _isHandlingChildren;
    /// <summary>
    /// _isInOpenWhile is true while an emulated API transaction keeps repeating a Snapshot step;
    /// _isInOpenWhilePrev keeps its value from the start of the last NavigateTransactionStep, which
    /// tells whether the current request is such a repetition.
    /// </summary>
    private bool _isInOpenWhile;
    private bool _isInOpenWhilePrev;
    /// <summary>
    /// True while ParseResponseDataUrls is still feeding URLs from the root response; it keeps
    /// CanTestRunStop false so workers that drain the list early do not end the run too soon.
    /// </summary>
    private bool _isMainRunning;
    private bool _isRunning;
    /// <summary>
    /// Zero-based index of the current HAR step, passed to PrepareResultsData when
    /// PrepareMiniHarEntries moves to the next step.
    /// </summary>
    private byte _miniHarTransactionStepIndex;

    private EmulatedWinHttpJobPool _emulatedWinHttpJobPool;
    private EmulatedUrlWinHttpJobPool _emulatedUrlWinHttpJobPool;
    private EmulatedScheduleServerRequestJob _emulatedScheduleServerRequestJob;

    /// <summary>
    /// _countCompletedUrls caps the waterfall at MaxUrlsPerTest, _countTotalBytes sums downloaded
    /// bytes against the test's MaxDownloadBytes, and _countHosts and _countConnections size the
    /// arrays built in DoWork.
    /// </summary>
    private int _countCompletedUrls;
    private int _countConnections;
    private int _countHosts;
    private int _countTotalBytes;
    /// <summary>
    /// Head of _listUrls: every entry before it is in use or was skipped, and GetNextAvailableUrl
    /// starts each scan there, so a skipped entry is never offered again.
    /// </summary>
    private int _indexUrls;
    /// <summary>
    /// URLs handed out by GetNextAvailableUrl and not yet reported through SignalCompletion.
    /// </summary>
    private int _countUrlsInUse;
    /// <summary>
    /// _maxRemainingStepTimeMSec is how long DoAdditionalProcessing waits for child URLs;
    /// _maxRemainingTransactionTimeMSec is the budget given to _stopWatchTransaction.
    /// </summary>
    private int _maxRemainingStepTimeMSec;
    private int _maxRemainingTransactionTimeMSec;
    /// <summary>
    /// Delay between the end of the root request and the start of child processing, added to
    /// PageBlockedTimeMSec and taken back out by
    /// FactorAdditionalPreChildRequestProcessingBlockTime.
    /// </summary>
    private int _gapTimeMSecBetweenRootAndChildProcessing;

    /// <summary>
    /// _lockUrls guards the URL list and dictionary, host counts, metrics, _dictionaryHosts and the
    /// running flags; _lockConnections guards _dictionaryConnectionsInUse and the OnConnection
    /// counter; _lockHostConnections guards _indexConnectionData.
    /// </summary>
    private object _lockConnections = new object();
    private object _lockHostConnections = new object();
    private object _lockUrls = new object();

    /// <summary>
    /// Ordinal given to each metric as it is prepared or handed out; only a full ClearUrls resets
    /// it.
    /// </summary>
    private ushort _waterfallIndex;

    /// <summary>
    /// Metric of the previous step's page, attached as parent of the current step's page metric in
    /// PrepareWinHttpData.
    /// </summary>
    private SyntheticNodeWaterfallMetric _rootMetricParent;

    private SyntheticTransaction _transaction;
    private SyntheticTransactionStep _currentTransactionStep;
    private SyntheticTransactionException _transactionException;

    /// <summary>
    /// URL of the current transaction step, as returned by GetNavigateUrl and possibly rewritten by
    /// GetRequestHeadersStringAndUrlForRoot.
    /// </summary>
    private string _transactionUrl;
    /// <summary>
    /// User-Agent header taken from the root request while parsing its response; GetRequestHeaders
    /// appends it as is to later steps that carry no User-Agent of their own.
    /// </summary>
    private string _userAgentHeader;
    /// <summary>
    /// While set, GetNextAvailableUrl hands out no URLs; SignalCompletion clears it when that URL
    /// completes.
    /// </summary>
    private string _urlScriptBlocking;

    /// <summary>
    /// Keyed by lowercased resolved URL so that HandleParsedUri adds each child URL once; the root
    /// URL and its redirect hops are entered first so links back to the page are not fetched again.
    /// </summary>
    private Dictionary<string, ParsedUrlData> _dictionaryUrls = new Dictionary<string, ParsedUrlData>();
    /// <summary>
    /// Host name to the number of its URLs currently in flight; a host leaves the dictionary when
    /// its count drops to zero.
    /// </summary>
    private Dictionary<string, int> _dictionaryHostsInUse = new Dictionary<string, int>();
    /// <summary>
    /// Metrics keyed by the full name of their final redirect hop, so GetParentMetric can find the
    /// metric of a parent URL.
    /// </summary>
    private Dictionary<string, SyntheticNodeWaterfallMetric> _dictionaryMetrics = new Dictionary<string, SyntheticNodeWaterfallMetric>();
    /// <summary>
    /// Connections handed out by GetNextConnection, keyed by their WinHttp so winHttp_OnConnection
    /// can find the connection data of a request.
    /// </summary>
    private Dictionary<WinHttp, WinHttpConnectionData> _dictionaryConnectionsInUse = new Dictionary<WinHttp, WinHttpConnectionData>();

    private List<ParsedUrlData> _listUrls = new List<ParsedUrlData>();

    /// <summary>
    /// Manual reset event set once the child run finishes or is stopped; ClearUrls resets it for
    /// the next step.
    /// </summary>
    private ManualResetEvent _eventTestDone = new ManualResetEvent(false);

    /// <summary>
    /// Measures time spent on child URLs of a transaction; GetNextAvailableUrl stops the run when
    /// ValidateTotalTransactionTime rejects its span.
    /// </summary>
    private StopWatch _stopWatchTransaction = new StopWatch();

    /// <summary>
    /// Preallocated pools: GetNextConnection and GetHostData hand out entries in order through
    /// _indexConnectionData and _indexHostData, and a full ClearUrls resets both indexes.
    /// </summary>
    private WinHttpConnectionData[] _arrayWinHttpConnectionData;
    private WinHttpHostData[] _arrayWinHttpHostData;
    private int _indexConnectionData;
    private int _indexHostData;

    /// <summary>
    /// Reads shared state without locking, so callers hold _lockUrls; true once no URL is in
    /// flight, none is left to hand out, no host is in use and the root parse has finished.
    /// </summary>
    private bool CanTestRunStop
    {
      get
      {
        return 1 > _countUrlsInUse && !HasMoreUrls && 1 > _dictionaryHostsInUse.Count && !_isMainRunning;
      }
    }

    private int CountUrls
    {
      get
      {
        lock (_lockUrls)
        {
          return _listUrls.Count;
        }
      }
    }

    /// <summary>
    /// Without a HAR log the transaction decides whether a step follows the current one; with a HAR
    /// log it is whether the log has a NextStep.
    /// </summary>
    private bool DoNextTransactionStepCheck
    {
      get
      {
        if (null == _miniHarLog)
          return null != _transaction && !_transaction.IsTransactionCompleteAfterCurrentStep;
        return null != _miniHarLog.NextStep;
      }
    }
    private bool HasMiniHarLog
    {
      get
      {
        return null != _miniHarLog;
      }
    }
    private bool IsMainRunning
    {
      get
      {
        lock (_lockUrls)
        {
          return _isMainRunning;
        }
      }
      set
      {
        lock (_lockUrls)
        {
          _isMainRunning = value;
        }
      }
    }

    /// <summary>
    /// Unlocked like CanTestRunStop; it is false once _isRunning is cleared, even if entries remain
    /// in the list.
    /// </summary>
    private bool HasMoreUrls
    {
      get
      {
        return _isRunning && (_indexUrls < _listUrls.Count);
      }
    }

    private bool HasHostsInUse
    {
      get
      {
        lock (_lockUrls)
        {
          return 0 < _dictionaryHostsInUse.Count;
        }
      }
    }

    public override AvailableMonitorType MonitorTypeDefault
    {
      get
      {
        return AvailableMonitorType.Emulated;
      }
    }
    protected override BaseScheduleServerRequestJob ScheduleServerRequestJobObject
    {
      get
      {
        return _emulatedScheduleServerRequestJob;
      }
    }
    /// <summary>
    /// Monitor types not listed, Emulated included, keep the plain "Emulated" prefix.
    /// </summary>
    protected override string TimeIntervalMetricPrefix
    {
      get
      {
        string prefix = "Emulated";
        switch (MonitorType)
        {
          case AvailableMonitorType.HttpMetaRequestEmulatedApi:
            prefix = "EmulatedApi";
            break;
          case AvailableMonitorType.HttpMetaRequestEmulatedPlus:
            prefix = "EmulatedPlus";
            break;
          case AvailableMonitorType.HttpMetaRequestEmulatedPlusMobile:
            prefix = "EmulatedPlusMobile";
            break;
          case AvailableMonitorType.WebSocket:
            prefix = "WebSocket";
            break;
        }
        return prefix;
      }
    }
    internal override string UserAgentHeader
    {
      get
      {
        return _userAgentHeader;
      }
    }

    public EmulatedWinHttpJob()
    {
    }

    /// <summary>
    /// Attached only when ManagedDns is on; a WinHttp whose AssociatedObject carries no connection
    /// or host data is left to resolve the name itself.
    /// </summary>
    private void winHttp_OnPreResolve(object sender, WinHttpResolveEventArgs e)
    {
      WinHttpConnectionData winHttpConnectionData = ((WinHttp)sender).AssociatedObject as WinHttpConnectionData;
      WinHttpHostData hostData = null == winHttpConnectionData ? null : winHttpConnectionData.HostData;
      if (null == hostData)
        return;
      hostData.TryResolveAddress(_listDnsPreparedRegexOverrides, e);
    }

    /// <summary>
    /// Records the address WinHttp resolved, so later requests and waterfall metrics for this host
    /// can use it.
    /// </summary>
    private void winHttp_OnResolve(object sender, WinHttpResolveEventArgs e)
    {
      WinHttpConnectionData winHttpConnectionData = ((WinHttp)sender).AssociatedObject as WinHttpConnectionData;
      WinHttpHostData hostData = null == winHttpConnectionData ? null : winHttpConnectionData.HostData;
      if (null == hostData)
        return;
      hostData.UpdateAddress(e.IPAddress, true);
    }

    /// <summary>
    /// Numbers each new connection: the WinHttp returned by GetTopWinHttp is the key under which
    /// SetConnectionInUse registered the connection data, and the shared counter is incremented
    /// under _lockConnections so concurrent workers get distinct indexes.
    /// </summary>
    private void winHttp_OnConnection(object sender, WinHttpConnectionEventArgs e)
    {
      WinHttp targetWinHttp = (WinHttp)sender;
      WinHttp topWinHttp = targetWinHttp.GetTopWinHttp();
      string serverName = targetWinHttp.ServerName;
      lock (_lockConnections)
      {
        WinHttpConnectionData winHttpConnectionData;
        // A WinHttp that GetNextConnection never registered gets no index here.
        if (!_dictionaryConnectionsInUse.TryGetValue(topWinHttp, out winHttpConnectionData))
          return;
        winHttpConnectionData.AssignConnectionIndexByHost(serverName, ++_connectionIndex);
        e.ConnectionIndex = _connectionIndex;
      }
    }

    /// <summary>
    /// Emulates configured request delays by sleeping on the requesting thread; while child URLs
    /// are handled the URL is passed so per-URL rules apply, otherwise null is passed.
    /// </summary>
    private void winHttp_OnPreWait(object sender, EventArgs e)
    {
      if (null == _test || !_hasRequestsWithDelay)
        return;
      WinHttp winHttp = (WinHttp)sender;
      int delayMSec = 0;
      _test.IsRequestDelayed(_isHandlingChildren ? winHttp.Url : null, ref delayMSec);
      if (0 < delayMSec)
        Thread.Sleep(delayMSec);
    }

    /// <summary>
    /// Copies the test-level request headers into the first step only, since a step with a
    /// StepPrevious returns at once; each key is given in its child-host-pattern form.
    /// </summary>
    public static void ApplyLevelRequestHeadersAcrossAllSteps(SyntheticTransactionStep step, SyntheticNodeTest test)
    {
      if (null != step.StepPrevious)
        return;
      List<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders = test.ListRequestHeaders;
      int countHeaders = null != listRequestHeaders ? listRequestHeaders.Count : 0;
      if (0 >= countHeaders)
        return;
      for (int index = 0; index < countHeaders; ++index)
      {
        FeederAssociatedRequestHeaderFlyweight headerFlyweight = listRequestHeaders[index];
        step.AddHeader(headerFlyweight.GetHeaderKeyWithChildHostPatternString(), headerFlyweight.RequestValue, true);
      }
    }

    internal static string GetRequestHeaders(string headers, string url, string urlReferrer, WinHttpHostData hostData, string userAgentHeader, IDictionary<string, HarCookie> dictionaryCookiesFromConnection = null)
    {
      StringBuilder requestHeaders = new StringBuilder();
      bool hasHeaders = false;
      if (!string.IsNullOrEmpty(headers))
      {
        requestHeaders.Append(headers);
        hasHeaders = true;
      }
      if (null != urlReferrer && (!hasHeaders || HttpHeaderUtility.GetHeader("Referer:", headers) == null))
      {
        if (0 < requestHeaders.Length)
          requestHeaders.Append("\r\n");
        requestHeaders.AppendFormat((IFormatProvider) CultureInfo.InvariantCulture, "Referer: {0}", (object) urlReferrer);
      }
      if (null != userAgentHeader && (!hasHeaders || HttpHeaderUtility.GetHeader("User-Agent:", headers) == null))
      {
        if (0 < requestHeaders.Length)
          requestHeaders.Append("\r\n");
        // Unlike Referer, the user-agent value is appended unchanged, so it has to be a complete
        // header line.
        requestHeaders.Append(userAgentHeader);
      }
      // With ManagedDns the connection's cookies are not passed on; only the host data is asked
      // for the Cookie header.
      if (EmulatedWinHttpJobPool.ManagedDns)
        dictionaryCookiesFromConnection = (IDictionary<string, HarCookie>) null;
      // No Cookie header is built when there is no host data or the caller already supplied one.
      string cookiesHeader = null != hostData && (!hasHeaders || HttpHeaderUtility.GetHeader("Cookie:", headers) == null) ? hostData.GetCookiesHeaderString(url, dictionaryCookiesFromConnection) : (string) null;
      if (!string.IsNullOrEmpty(cookiesHeader))
      {
        if (0 < requestHeaders.Length)
          requestHeaders.Append("\r\n");
        requestHeaders.Append(cookiesHeader);
      }
      return requestHeaders.ToString();
    }

    /// <summary>
    /// Prefers the redirect recorded in the HAR entry; otherwise it follows the response's Location
    /// header, and it returns null when there is neither or the location cannot be parsed as a URI.
    /// </summary>
    internal static MiniHarEntry GetRedirectionEntry(MiniHarEntry entry, SyntheticNodeWaterfallMetric metric)
    {
      MiniHarEntry miniHarEntry = null;
      if (null != entry.Redirection)
      {
        miniHarEntry = entry.Redirection;
      }
      else
      {
        string urlRedirection = HttpHeaderUtility.GetHeader("Location:", metric.HttpResponseHeaders);
        if (null != urlRedirection)
        {
          // GetHeader returns the whole header line, so the 9 characters of "Location:" are cut
          // off before trimming.
          urlRedirection = urlRedirection.Substring(9).Trim();
          Uri result;
          if (UrlUtility.SafeTryCreate(urlRedirection, UriKind.RelativeOrAbsolute, out result))
          {
            // A relative location is resolved against the parent path of the requesting entry's
            // URL.
            if (!result.IsAbsoluteUri)
            {
              string urlParentPath = UrlUtility.GetUrlParentPath(entry.Url);
              urlRedirection = UrlUtility.ConvertRelativeToAbsoluteUrl(urlParentPath, urlRedirection);
            }
            miniHarEntry = new MiniHarEntry((string) null, urlRedirection, MiniHarEntryFlags.None);
          }
        }
      }
      return miniHarEntry;
    }

    /// <summary>
    /// Builds a placeholder metric for a redirect that could not be followed, carrying only the
    /// error code and start time.
    /// </summary>
    internal static SyntheticNodeWaterfallMetric CreateInvalidRedirectionMetric(int startTimeOffsetMSec, WinHttpErrorCode errorCode)
    {
      return new SyntheticNodeWaterfallMetric() { ErrorCode = (ushort) errorCode, StartTimeMSec = startTimeOffsetMSec };
    }

    /// <summary>
    /// Replays the root entry of a HAR step on a connection of its host, merges in the test's root
    /// headers and follows redirects by recursion, returning the first hop's metric with later hops
    /// chained through MetricRedirect.
    /// </summary>
    internal static SyntheticNodeWaterfallMetric RunMiniHarEntryRoot(BaseWinHttpJob winHttpJob, int startTimeOffsetMSec, MiniHarEntry entry, WinHttpConnectionData connectionDataParent, int redirectionCounter = 0)
    {
      SyntheticNodeTest test = winHttpJob.Test;
      string urlOrig = entry.Url;
      string host = UrlUtility.GetHostFromUrl(urlOrig);
      string hostParent = connectionDataParent != null && connectionDataParent.HostData != null ? connectionDataParent.HostData.Host : (string) null;
      string requestHeaders = entry.RequestHeaders;
      bool hasHostHeaders;
      // Gets the test's root header block and may rewrite urlOrig; hasHostHeaders reports whether
      // that block sets Host.
      string headersAll = test.GetRequestHeadersStringAndUrlForRoot(ref urlOrig, false, out hasHostHeaders);
      byte[] postData = entry.PostData;
      WinHttpHostData hostData = (WinHttpHostData) null;
      int blockedTimeMSec = 0;
      WinHttpConnectionData winHttpConnectionData = (WinHttpConnectionData) null;
      WinHttp winHttp;
      // GetHostData returns false once all preallocated host slots are taken, which leaves no
      // connection and ends in HandleHostConnectionFailure.
      if (null != host && winHttpJob.GetHostData(host, out hostData))
      {
        // A hop to a different host gives up the parent's connection and takes one of the new
        // host's; a hop to the same host reuses the parent connection.
        if (!host.Equals(hostParent, StringComparison.OrdinalIgnoreCase))
        {
          if (connectionDataParent != null)
            connectionDataParent.ReleaseConnection();
          winHttpConnectionData = hostData.GetConnection();
          // blockedTimeMSec stays 0 for the first request, because there is no earlier request whose end this
          // wait could follow.
          if (connectionDataParent != null)
            blockedTimeMSec = winHttpJob.StopWatchSpanMSec - startTimeOffsetMSec;
        }
        else
          winHttpConnectionData = connectionDataParent;
      }
      if (winHttpConnectionData != null)
      {
        winHttp = winHttpConnectionData.WinHttpObject;
        // The test's Host header wins over the one recorded in the entry, so the recorded one is
        // dropped before the two blocks are merged.
        if (hasHostHeaders)
          requestHeaders = HttpHeaderUtility.RemoveHeader("Host:", requestHeaders);
        if (!string.IsNullOrEmpty(headersAll))
          requestHeaders = HttpHeaderUtility.CoalesceHeaders(requestHeaders, headersAll);
        bool headerFast = winHttp.Run(urlOrig, requestHeaders, "GET", postData, GetAuthenticationScheme((AvailableAuthenticationMethodType) test.AuthenticationMethodTypeId), test.AuthenticationUserName, test.DecryptPassword(), test.IsAsync, test.DoIgnoreSslErrors, GetAuthenticationCertificatesFromTest(test, (ILogger) null));
        SyntheticNodeWaterfallMetric metricFromWinHttp = GetMetricFromWinHttp(winHttp, startTimeOffsetMSec, test);
        // Time spent waiting for the connection is added to the metric's own blocked time, so the
        // waterfall shows when the request was queued.
        if (0 < blockedTimeMSec)
          metricFromWinHttp.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new int[2]{ metricFromWinHttp.BlockedTimeMSec, blockedTimeMSec });
        winHttpConnectionData.Update(winHttp, metricFromWinHttp);
        // redirectionCounter counts hops: a call at count c follows the next hop with c + 1, so
        // once c reaches WinHttp.MaxRedirects that hop is recorded as CustomDirectionTooManyHops
        // instead of being requested.
        if (SyntheticNodeWaterfallMetric.IsReturnCodeRedirect(metricFromWinHttp.ReturnCode) && !metricFromWinHttp.IsError)
        {
          MiniHarEntry redirectionEntry = EmulatedWinHttpJob.GetRedirectionEntry(entry, metricFromWinHttp);
          // The next hop starts no earlier than the current stopwatch span or the end of this hop,
          // whichever is later.
          int redirectStartTimeOffsetMSec = Math.Max(winHttpJob.StopWatchSpanMSec, metricFromWinHttp.TotalTimeMSec);
          if (null != redirectionEntry)
          {
            if (redirectionCounter < WinHttp.MaxRedirects)
              metricFromWinHttp.MetricRedirect = EmulatedWinHttpJob.RunMiniHarEntryRoot(winHttpJob, redirectStartTimeOffsetMSec, redirectionEntry, winHttpConnectionData, redirectionCounter + 1);
            else
              metricFromWinHttp.MetricRedirect = EmulatedWinHttpJob.CreateInvalidRedirectionMetric(redirectStartTimeOffsetMSec, WinHttpErrorCode.CustomDirectionTooManyHops);
          }
          else
            metricFromWinHttp.MetricRedirect = EmulatedWinHttpJob.CreateInvalidRedirectionMetric(redirectStartTimeOffsetMSec, WinHttpErrorCode.CustomDirectionErrorNullUrl);
        }
        winHttpConnectionData.ReleaseConnection();
        return metricFromWinHttp;
      }
      // Without a connection a failure metric stands in for the request, still carrying any
      // blocked time already measured.
      SyntheticNodeWaterfallMetric metric = winHttpJob.HandleHostConnectionFailure(urlOrig, host, hostData, startTimeOffsetMSec);
      if (0 < blockedTimeMSec)
        metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new int[2]{ metric.BlockedTimeMSec, blockedTimeMSec });
      return metric;
    }

    /// <summary>
    /// Replays a child HAR entry like RunMiniHarEntryRoot but without merging the test's root
    /// headers; hostData may be supplied by the worker or left null to be found from the URL.
    /// </summary>
    internal static SyntheticNodeWaterfallMetric RunMiniHarEntryChild(SingleObjectWinHttpJob winHttpJob, int startTimeOffsetMSec, MiniHarEntry entry, WinHttpHostData hostData, WinHttpConnectionData connectionDataParent, int redirectionCounter)
    {
      SyntheticNodeTest test = winHttpJob.Test;
      bool hasConnectionParent = null != connectionDataParent;
      string url = entry.Url;
      string host = null == hostData ? UrlUtility.GetHostFromUrl(url) : hostData.Host;
      string hostParent = hasConnectionParent && null != connectionDataParent.HostData ? connectionDataParent.HostData.Host : (string) null;
      WinHttpConnectionData connectionData = (WinHttpConnectionData) null;
      string requestHeaders = entry.RequestHeaders;
      byte[] postData = entry.PostData;
      int blockedTimeMSec = 0;
      if (host != null)
      {
        // Without a parent connection, or for a different host, a connection is taken from the
        // host; otherwise the parent's connection and host are reused.
        if (!hasConnectionParent || !host.Equals(hostParent, StringComparison.OrdinalIgnoreCase))
        {
          if (null != hostData || winHttpJob.GetHostData(host, out hostData))
          {
            if (hasConnectionParent)
              connectionDataParent.ReleaseConnection();
            else
              startTimeOffsetMSec = winHttpJob.StopWatchSpanMSec;
            connectionData = hostData.GetConnection();
            blockedTimeMSec = winHttpJob.StopWatchSpanMSec - startTimeOffsetMSec;
          }
        }
        else
        {
          hostData = connectionDataParent.HostData;
          connectionData = connectionDataParent;
        }
      }
      WinHttp winHttp;
      if (connectionData != null)
      {
        winHttp = connectionData.WinHttpObject;
        bool headerFast = winHttp.Run(url, requestHeaders, "GET", postData, GetAuthenticationScheme((AvailableAuthenticationMethodType) test.AuthenticationMethodTypeId), test.AuthenticationUserName, test.DecryptPassword(), test.IsAsync, test.DoIgnoreSslErrors, GetAuthenticationCertificatesFromTest(test, (ILogger) null));
        SyntheticNodeWaterfallMetric metricFromWinHttp = GetMetricFromWinHttp(winHttp, startTimeOffsetMSec, test);
        if (0 < blockedTimeMSec)
          metricFromWinHttp.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new int[2]{ metricFromWinHttp.BlockedTimeMSec, blockedTimeMSec });
        connectionData.Update(winHttp, metricFromWinHttp);
        if (SyntheticNodeWaterfallMetric.IsReturnCodeRedirect(metricFromWinHttp.ReturnCode) && !metricFromWinHttp.IsError)
        {
          MiniHarEntry redirectionEntry = EmulatedWinHttpJob.GetRedirectionEntry(entry, metricFromWinHttp);
          int redirectStartTimeOffsetMSec = Math.Max(winHttpJob.StopWatchSpanMSec, metricFromWinHttp.TotalTimeMSec);
          if (null != redirectionEntry)
          {
            // Null host data makes the next hop look up its host from the redirect URL.
            if (redirectionCounter < WinHttp.MaxRedirects)
              metricFromWinHttp.MetricRedirect = EmulatedWinHttpJob.RunMiniHarEntryChild(winHttpJob, redirectStartTimeOffsetMSec, redirectionEntry, (WinHttpHostData) null, connectionData, redirectionCounter + 1);
            else
              metricFromWinHttp.MetricRedirect = EmulatedWinHttpJob.CreateInvalidRedirectionMetric(redirectStartTimeOffsetMSec, WinHttpErrorCode.CustomDirectionTooManyHops);
          }
          else
            metricFromWinHttp.MetricRedirect = EmulatedWinHttpJob.CreateInvalidRedirectionMetric(redirectStartTimeOffsetMSec, WinHttpErrorCode.CustomDirectionErrorNullUrl);
        }
        connectionData.ReleaseConnection();
        return metricFromWinHttp;
      }
      SyntheticNodeWaterfallMetric metric = winHttpJob.HandleHostConnectionFailure(url, host, hostData, startTimeOffsetMSec);
      if (0 < blockedTimeMSec)
        metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(new int[2]{ metric.BlockedTimeMSec, blockedTimeMSec });
      return metric;
    }

    private static bool IsBlocking(ParsedUrlData data)
    {
      return false;
    }

    /// <summary>
    /// Returns the Referer value of a HAR entry with the 8 characters of "Referer:" removed, or
    /// null when the entry has no Referer.
    /// </summary>
    private static string GetParentUrl(MiniHarEntry entry)
    {
      string header = HttpHeaderUtility.GetHeader("Referer:", entry.RequestHeaders);
      if (null != header)
        header = header.Substring(8).Trim();
      return header;
    }

    /// <summary>
    /// On its first call builds the worker pool and the preallocated connection and host arrays,
    /// then runs the base loop; every later call goes straight to base.DoWork.
    /// </summary>
    public override bool DoWork()
    {
      if (null == _emulatedUrlWinHttpJobPool)
      {
        _emulatedUrlWinHttpJobPool = new EmulatedUrlWinHttpJobPool(this);
        // Connections are sized per host, for example 6 threads per host times 1000 hosts gives
        // 6000 WinHttp objects, with slot 0 wrapping the inherited _winHttp.
        _countHosts = Math.Min(SyntheticNodeUtility.MaxUrlsPerTest, 1000);
        _countConnections = EmulatedWinHttpJobPool.MaxThreadsPerHost * _countHosts;
        _arrayWinHttpConnectionData = new WinHttpConnectionData[_countConnections];
        _arrayWinHttpConnectionData[0] = new WinHttpConnectionData(_winHttp);
        // AssociatedObject links each WinHttp back to its connection data, which the resolve
        // handlers read.
        _winHttp.AssociatedObject = (object) _arrayWinHttpConnectionData[0];
        PrepareWinHttp(_winHttp);
        for (int index = 1; index < _countConnections; ++index)
        {
          WinHttp winHttp = new WinHttp();
          PrepareWinHttp(winHttp);
          _arrayWinHttpConnectionData[index] = new WinHttpConnectionData(winHttp);
          winHttp.AssociatedObject = (object) _arrayWinHttpConnectionData[index];
        }
        _arrayWinHttpHostData = new WinHttpHostData[_countHosts];
        for (int index = 0; index < _countHosts; ++index)
          _arrayWinHttpHostData[index] = new WinHttpHostData(this, true);
        // Marks that the OnConnection handler is already attached to every connection prepared
        // above.
        _hasOnConnectEventBeenSetup = true;
        _emulatedUrlWinHttpJobPool.Start();
      }
      return base.DoWork();
    }

    /// <summary>
    /// Attaches logging, the per-URL time limit and the connection and delay handlers; with
    /// ManagedDns WinHttp's own redirects and cookies are turned off and name resolution is routed
    /// through the host data.
    /// </summary>
    protected override void PrepareWinHttp(WinHttp winHttp)
    {
      winHttp.Log = Log as Logger;
      winHttp.MaxUrlTimeSecOverride = SyntheticNodeUtility.MaxTestUrlTimeSec;
      winHttp.OnConnection += new EventHandler<WinHttpConnectionEventArgs>(winHttp_OnConnection);
      winHttp.OnPreWait += new EventHandler<EventArgs>(winHttp_OnPreWait);
      if (!EmulatedWinHttpJobPool.ManagedDns)
        return;
      winHttp.AllowRedirectsOverride = new bool?(false);
      winHttp.DisableCookies = true;
      winHttp.OnPreResolve += new EventHandler<WinHttpResolveEventArgs>(winHttp_OnPreResolve);
      winHttp.OnResolve += new EventHandler<WinHttpResolveEventArgs>(winHttp_OnResolve);
    }

    /// <summary>
    /// Pause stops the base job before the URL pool, and Resume restarts them in the reverse order.
    /// </summary>
    public override void Pause()
    {
      base.Pause();
      _emulatedUrlWinHttpJobPool.Pause();
    }

    public override void Resume()
    {
      _emulatedUrlWinHttpJobPool.Resume();
      base.Resume();
    }

    /// <summary>
    /// Both singletons must exist before any job initializes; only in test mode may the schedule
    /// job be missing.
    /// </summary>
    protected override void Initialize()
    {
      _emulatedScheduleServerRequestJob = EmulatedScheduleServerRequestJob.Instance;
      if (!IsInTestMode && null == _emulatedScheduleServerRequestJob)
        throw new InvalidOperationException("The 'EmulatedScheduleServerRequestJob' has not been instantiated.");
      _emulatedWinHttpJobPool = EmulatedWinHttpJobPool.Instance;
      if (null == _emulatedWinHttpJobPool)
        throw new InvalidOperationException("The 'EmulatedWinHttpJobPool' has not been instantiated.");
      base.Initialize();
    }

    protected override bool Dequeue()
    {
      if (IsReadyForDequeue)
      {
        // The pool may return null, in which case this call runs no test.
        _test = _emulatedWinHttpJobPool.Dequeue();
        if (null != _test)
        {
          // NavigateTransactionStep adds step headers to the test, so a copy is kept for
          // RestoreHeaders on a rerun.
          _test.BackupHeaders();
          // The first matching type wins in this order, so a test that carries several emulated
          // monitor types runs as the first one listed.
          if (_test.HasMonitorType(AvailableMonitorType.HttpMetaRequestEmulatedPlus))
            this.AddNextMonitorType(AvailableMonitorType.HttpMetaRequestEmulatedPlus);
          else if (_test.HasMonitorType(AvailableMonitorType.HttpMetaRequestEmulatedPlusMobile))
            this.AddNextMonitorType(AvailableMonitorType.HttpMetaRequestEmulatedPlusMobile);
          else if (_test.HasMonitorType(AvailableMonitorType.HttpMetaRequestEmulatedApi))
            this.AddNextMonitorType(AvailableMonitorType.HttpMetaRequestEmulatedApi);
          else if (_test.HasMonitorType(AvailableMonitorType.WebSocket))
            this.AddNextMonitorType(AvailableMonitorType.WebSocket);
          else
            this.AddNextMonitorType(AvailableMonitorType.Emulated);
        }
      }
      else if (_doVerifyOnError)
      {
        // When no new test is taken but verify-on-error is set, the current test runs again, so
        // the headers changed during the previous run are restored first.
        var test = this._test;
        if (test != null)
          test.RestoreHeaders();
      }
      bool hasTest = null != _test;
      if (hasTest)
        this._test.LogTestStart(this.Log);
      return hasTest;
    }

    /// <summary>
    /// Stamps the UTC start time and then runs either the WebSocket transaction or the WinHttp
    /// path.
    /// </summary>
    protected override bool Run()
    {
      TestStartTime = DateTime.UtcNow;
      Log?.From().Info("NODE TEST TIME-BEGIN: id=" + _test.TestKey + ", beginTime=" + TestStartTime.ToString("o"), Array.Empty<object>());
      if (this.MonitorType == AvailableMonitorType.WebSocket)
        return this.RunWebSocket();
      return this.RunWinHttp();
    }

    protected override MiniHarEntry GetRootMiniHarEntry()
    {
      return _rootMiniHarEntry;
    }

    /// <summary>
    /// Parses the WebSocket transaction from the request post data and runs it through
    /// WebSocketUtility; a parse failure is kept in _transactionException and reported as a failed
    /// run.
    /// </summary>
    protected bool RunWebSocket()
    {
      bool isOk = true;
      ClearTransaction();
      if (!IsInTestMode)
        _test.ApplyMacros(_startTimeUtc, 0, true);
      try
      {
        _transaction = SyntheticTransactionUtility.Parse(_test.RequestPostData, MonitorType);
        _wsUtility = new WebSocketUtility(_transaction, _test, Log as Logger);
        isOk = _wsUtility.RunWebSocketTransaction();
      }
      catch (SyntheticTransactionException ex)
      {
        isOk = false;
        _transactionException = ex;
      }
      return isOk;
    }

    /// <summary>
    /// Runs the root request through the base class, then for a transactional test parses the
    /// script and runs its first step; later steps are driven from DoAdditionalProcessing.
    /// </summary>
    protected override bool RunWinHttp()
    {
      _isEmulatedApi = false;
      ClearTransaction();
      PrepareMiniHarLog();
      // With checkForRoot false the first entry of the log becomes the root and the others become
      // child URLs.
      if (HasMiniHarLog)
        PrepareMiniHarEntries(false);
      bool isOk = base.RunWinHttp();
      // A multi-step HAR log already created an empty transaction in PrepareMiniHarLog, so the
      // script is parsed only when no transaction exists yet.
      if (isOk && _test.IsTransactionalTest && null == _transaction)
      {
        if (!IsInTestMode)
          _test.ApplyMacros(_startTimeUtc, 0, true);
        try
        {
          AvailableMonitorType monitorType = MonitorType;
          _transaction = SyntheticTransactionUtility.Parse(_test.RequestPostData, monitorType);
          _isEmulatedApi = monitorType == AvailableMonitorType.HttpMetaRequestEmulatedApi;
          // The transaction limit is the larger of the step time and steps times test time, in
          // seconds then milliseconds: 3 steps, 60 s per test and 30 s per step give max(30, 180)
          // × 1000 = 180000 ms.
          _maxTransactionTimeMSec = Math.Max(_maxStepTimeSec, _transaction.CountSteps * SyntheticNodeUtility.GetMaxTestTimeSec(_test)) * 1000;
          isOk = NavigateTransactionStep();
        }
        catch (SyntheticTransactionException ex)
        {
          isOk = false;
          _transactionException = ex;
        }
      }
      return isOk;
    }

    protected override WinHttpConnectionData GetConnectionFromHost(WinHttpHostData hostData)
    {
      return hostData.GetConnection();
    }

    /// <summary>
    /// Returns the host's existing slot or assigns the next free preallocated one, all under
    /// _lockUrls; it fails only when the host is new and all _countHosts slots are taken.
    /// </summary>
    internal override bool GetHostData(string host, out WinHttpHostData hostData)
    {
      bool hasHostData = false;
      lock (_lockUrls)
      {
        hasHostData = _dictionaryHosts.TryGetValue(host, out hostData);
        if (!hasHostData && _indexHostData < _arrayWinHttpHostData.Length)
        {
          hostData = _arrayWinHttpHostData[_indexHostData++];
          hostData.Host = host;
          _dictionaryHosts.Add(host, hostData);
          hasHostData = true;
        }
      }
      return hasHostData;
    }

    /// <summary>
    /// Chooses the page metric of the current step: normally the base class builds it, a repeated
    /// open-while API step reuses PageMetric and adds it to the waterfall, and a failed transaction
    /// step reuses the results' page metric with the exception's error.
    /// </summary>
    protected override SyntheticNodeWaterfallMetric PrepareWinHttpData()
    {
      SyntheticNodeWaterfallMetric metric = null;
      if (null == _transactionException)
      {
        // Emulated API steps that are not repetitions only get a metric once a transaction URL is
        // known.
        if (!_isEmulatedApi || !_isInOpenWhilePrev)
        {
          if (!_isEmulatedApi || null != _transactionUrl)
            metric = base.PrepareWinHttpData();
        }
        else if (_isInOpenWhile)
        {
          // In a repeated open-while step the request is already on PageMetric, so it is completed
          // here and added to the waterfall as a non-emulated item.
          metric = this.PageMetric;
          SingleObjectWinHttpJob.AssignMissingRedirectedIPAddresses(metric);
          BaseSyntheticNodeTestResultsData.CheckMetricResponseCodeFailure(_test, metric);
          SyntheticNodeEmulatedTestResultsData nodeTestResultsData = this._syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
          this.AddToEmulatedWaterfall(nodeTestResultsData, false, metric);
        }
      }
      else
      {
        SyntheticNodeEmulatedTestResultsData emulatedTestResultsData = this._primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData;
        if (null != emulatedTestResultsData)
        {
          metric = emulatedTestResultsData.PageMetric;
          metric.Name = _transactionUrl;
          // An error that belongs to the previous step was already written to that step's results
          // by NavigateTransactionStep, so it is not copied here.
          if (!_transactionException.IsErrorInPreviousStep)
          {
            metric.ErrorCode = (ushort) _transactionException.ErrorCode;
            if (null == emulatedTestResultsData.TransactionCommandFailure)
              emulatedTestResultsData.TransactionCommandFailure = _transactionException.TransactionCommandFailure;
          }
        }
      }
      // Each prepared page metric is linked to the previous step's page and given the next
      // waterfall index.
      if (null != metric)
      {
        metric.MetricParent = _rootMetricParent;
        metric.WaterfallIndex = _waterfallIndex++;
      }
      return metric;
    }

    /// <summary>
    /// Creates the results for a new step, keeps it as the current single-object results and copies
    /// the step's LogData and, for HAR replays, the test's user agent type.
    /// </summary>
    protected override PrimaryBaseSyntheticNodeTestResultsData GetNewSyntheticNodeTestResultsData()
    {
      SyntheticNodeEmulatedTestResultsData nodeTestResultsData = new SyntheticNodeEmulatedTestResultsData(true);
      if (null != _currentTransactionStep)
        nodeTestResultsData.IsLogable = _currentTransactionStep.LogData;
      _syntheticNodeSingleObjectTestResultsData = (SyntheticNodeSingleObjectTestResultsData) nodeTestResultsData;
      if (HasMiniHarLog)
        nodeTestResultsData.EmulatedPlusUserAgentTypeId = (byte) _test.EmulatedPlusUserAgentType;
      return _syntheticNodeSingleObjectTestResultsData;
    }

    /// <summary>
    /// Does a full ClearUrls so connections close and indexes reset, then in test mode hands the
    /// results to the pool once the run is done.
    /// </summary>
    internal override void Close()
    {
      this.ClearUrls(true);
      IsMainRunning = false;
      if (IsTestModeRunDone)
        _emulatedWinHttpJobPool.DoOnJobDone(_results);
    }

    /// <summary>
    /// Adds each URL named by Load items as a "link" child of urlParent; strings that cannot form a
    /// URI are only logged.
    /// </summary>
    private void LoadVerbUrls(List<string> loadUrls, string urlParent)
    {
      ILogger log = Log;
      string htmlElementType = "link";
      foreach (string orig_url in loadUrls)
      {
        Uri uri;
        if (!Uri.TryCreate(orig_url, UriKind.RelativeOrAbsolute, out uri))
        {
          if (log != null && log.AllowDebug)
            Log.Debug("LoadVerbUrls: invalir url {0} passed in", (object) orig_url);
        }
        else
          HandleParsedUri(orig_url, uri, htmlElementType, (IDictionary<string, string>) null, urlParent);
      }
    }

    /// <summary>
    /// Emulated API steps accumulate their total time here, including pauses, instead of taking it
    /// from one page metric.
    /// </summary>
    private void AddToEmulatedApiTotalTime(int timeMSec)
    {
      _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec += timeMSec;
    }

    /// <summary>
    /// Runs after each step: on success it waits for the step's child URLs, closes out the step and
    /// recurses into the next step; on failure it only fills in the step name, total time and
    /// connection indexes.
    /// </summary>
    protected override void DoAdditionalProcessing(bool result)
    {
      if (result)
      {
        AvailableMonitorType monitorType = MonitorType;
        bool urlsDoneInTime = true;
        int pageProcessingTimeMSec = 0;
        if (!_isEmulatedApi)
        {
          // For a page test the remaining step time counts down from the root page's full
          // normalized load time.
          pageProcessingTimeMSec = this._syntheticNodeSingleObjectTestResultsData.PageMetric.LoadTimeMSecNormalizedFull;
        }
        else
        {
          // For the API the accumulated total is used, plus the page's load time when repeating
          // open-while, without a transaction or when nothing has been accumulated yet; a total of
          // 0 is then replaced by that load time.
          pageProcessingTimeMSec = this._syntheticNodeSingleObjectTestResultsData.TotalTimeMSec + (_isInOpenWhile || null == _transaction || 0 == this._syntheticNodeSingleObjectTestResultsData.TotalTimeMSec ? PageMetric.LoadTimeMSecNormalizedFull : 0);
          if (0 == this._syntheticNodeSingleObjectTestResultsData.TotalTimeMSec)
            this._syntheticNodeSingleObjectTestResultsData.TotalTimeMSec = pageProcessingTimeMSec;
        }
        // For example a 30 s step whose page took 4200 ms leaves 30000 - 4200 = 25800 ms for child
        // URLs, and a page slower than the step leaves 0.
        this._maxRemainingStepTimeMSec = Math.Max(0, this._maxStepTimeSec * 1000 - pageProcessingTimeMSec);
        Logger logger = Log as Logger;
        // Assertions are checked only for non-API transactions; a failed assert stops both child
        // parsing and the next step.
        bool doContinue = null == this._transaction || this._isEmulatedApi || this.CheckTransactionStepAssertVerify();
        bool hasChildUrls = doContinue && ParseResponseDataUrls();
        bool hasNextStep = doContinue && (!this._isEmulatedApi ? this.DoNextTransactionStepCheck : null != _transaction && !_transaction.IsTransactionComplete);
        if (logger != null && logger.AllowDebug)
          logger.Debug("step={0}, url-count={1}, url={2}", logger.OptionsDebug | LoggerOptions.Level2, (object) (null != this._transaction ? this._transaction.CurrentStepIndex : 0), (object) CountUrls, null != this._transaction ? (object) this._transactionUrl : (object) this._test.Url);
        if (hasChildUrls)
        {
          // The worker pool is resumed only if no host is in use, since hosts in use mean workers
          // are already running.
          if (!HasHostsInUse)
            _emulatedUrlWinHttpJobPool.Resume();
          // A zero remaining time makes WaitOne return at once, so the children count as not done
          // in time.
          urlsDoneInTime = _eventTestDone.WaitOne(this._maxRemainingStepTimeMSec);
          bool doCloseConnections = false;
          lock (this._lockUrls)
          {
            // Any URL still in use counts as a timeout even when the event was set, and code 50022
            // is written only if neither the first nor the current page already holds an error.
            if (!urlsDoneInTime || 0 < this._countUrlsInUse)
            {
              this._hasTimeout = true;
              if (!this._syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.IsErrorExcludingCanContinue && !this._syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
                this._syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode = (ushort) 50022;
              doCloseConnections = true;
            }
          }
          // Connections are cancelled outside _lockUrls, since workers need that lock in
          // SignalCompletion.
          if (doCloseConnections)
            this.CloseConnections(true);
          // Polls for cancelled workers to report back, checking the in-use count under the lock
          // each round.
          for (int index = 0; index < EmulatedWinHttpJob.PauseMSecMin; ++index)
          {
            lock (this._lockUrls)
            {
              if (1 > this._countUrlsInUse)
                break;
            }
            Thread.Sleep(EmulatedWinHttpJob.PauseMSecMin);
          }
          // The full clear, which also closes connections and hosts, happens only when no step
          // follows.
          this.ClearUrls(!hasNextStep);
          _emulatedUrlWinHttpJobPool.Pause();
          AssignTestResultsTotalTime();
        }
        // An API step with time left runs its Pause items; one with no time left gets 50022 unless
        // a page already failed, and ends the transaction.
        if (this._isEmulatedApi)
        {
          if (0 < this._maxRemainingStepTimeMSec)
          {
            doContinue = this.HandleEmulatedApiPause();
          }
          else
          {
            if (!this._syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.IsErrorExcludingCanContinue && !this._syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
              this._syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode = (ushort) 50022;
            hasNextStep = false;
          }
        }
        else if (0 == _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec)
          AssignTestResultsTotalTime();

        // A new step runs only if there is no error, children finished in time, assertions passed
        // and a step remains.
        if (!HasError && urlsDoneInTime & doContinue && hasNextStep)
        {
          if (null == this._miniHarLog)
          {
            // Emulated API steps were already advanced inside HandleEmulatedApiPause, so only
            // other transactions advance here.
            if (!this._isEmulatedApi)
              IncrementTransactionStep();
            doContinue = NavigateTransactionStep();
          }
          else
            doContinue = this.PrepareMiniHarEntries(true);
          // Recursing handles the new step's children and any steps after it, so the call stack
          // grows by one level per step.
          if (doContinue)
            this.DoAdditionalProcessing(true);
        }
        else
        {
          // The final step still gets its insight data check.
          if (null != this._transaction)
            this.CheckInsightDataForTransactionStep();
        }
      }
      else
      {
        // On failure no child URLs are fetched; PrepareConnectionIndexesAndDictionaries fills
        // addresses and connection indexes for the root page's redirect chain.
        if (null != this._transaction)
          AssignTransactionStepName();
        AssignTestResultsTotalTime();
        PrepareConnectionIndexesAndDictionaries();
      }
    }

    /// <summary>
    /// A transactional test whose script never parsed is not rerun for verification.
    /// </summary>
    protected override void UpdateDoVerifyOnError(bool result)
    {
      base.UpdateDoVerifyOnError(result);
      if (!_doVerifyOnError || !_test.IsTransactionalTest || null != _transaction)
        return;
      _doVerifyOnError = false;
    }

    /// <summary>
    /// Trims requests beyond the test's time limit plus one second from the last step, then checks
    /// global variables against the first results or, for WebSocket, the primary results.
    /// </summary>
    protected override void FinalizeTestResults(bool isOk)
    {
      SyntheticNodeEmulatedTestResultsData nodeTestResultsData = this._syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
      if (null != nodeTestResultsData)
        nodeTestResultsData.LastStep.LimitRequestsBeyondMaxTestTime((GetMaxTestTimeSec() + 1) * 1000, _test, Log, false);
      if (MonitorType != AvailableMonitorType.WebSocket)
        SyntheticNodeCheckUtility.CheckGlobalVariables(this._syntheticNodeSingleObjectTestResultsDataFirst as SyntheticNodeEmulatedTestResultsData, this._transaction);
      else
        SyntheticNodeCheckUtility.CheckGlobalVariables(this._primaryBaseSyntheticNodeTestResultsData as SyntheticNodeWebSocketTestResultsData, this._transaction);
      base.FinalizeTestResults(isOk);
    }

    /// <summary>
    /// Called by worker jobs to get their next child URL; under _lockUrls it scans from the head
    /// for a URL whose host still has capacity, marks it in use and fills the worker's host,
    /// waterfall index and parent metric. Returns null when nothing can run now, and sets
    /// _eventTestDone outside the lock once the run is over.
    /// </summary>
    internal override ParsedUrlData GetNextAvailableUrl(EmulatedUrlWinHttpJob emulatedUrlWinHttpJob)
    {
      ParsedUrlData availableUrlData = null;
      string strHost = null;
      int countInUse = 0;
      int countUrls = 0;
      int indexUrl = 0;
      Logger logger = Log as Logger;
      bool signalEventDone = false;
      lock (_lockUrls)
      {
        if (!_isRunning || _hasTimeout)
          return (ParsedUrlData) null;
        // Once the transaction's overall time is spent the run stops for every worker, not just
        // this one.
        if (null != _transaction && !ValidateTotalTransactionTime((int) _stopWatchTransaction.SpanMSec))
        {
          _isRunning = false;
          signalEventDone = true;
        }
        if (_isRunning)
        {
          countUrls = _listUrls.Count;
          if (0 < countUrls && null == _urlScriptBlocking)
          {
            for (indexUrl = _indexUrls; indexUrl < countUrls; ++indexUrl)
            {
              ParsedUrlData candidateUrlData = _listUrls[indexUrl];
              // Entries already in use are passed over; when one sits at the head the head moves
              // past it.
              if (candidateUrlData.IsInUse)
              {
                if (indexUrl == _indexUrls)
                  ++_indexUrls;
              }
              else
              {
                strHost = candidateUrlData.Host;
                WinHttpHostData hostData;
                // ValidateUrlHost enforces the host and per-host limits and may itself move the
                // head past a URL whose host has completed a request without getting an address.
                if (ValidateUrlHost(strHost, indexUrl, out hostData, out countInUse))
                {
                  availableUrlData = candidateUrlData;
                  bool forceUrlOverride;
                  // The worker prepares headers for the URL and may force a different URL; its
                  // host is then checked against the same limits, and on failure the scan moves to
                  // the next entry.
                  emulatedUrlWinHttpJob.PrepareRequestHeaders(availableUrlData, out forceUrlOverride);
                  if (forceUrlOverride)
                  {
                    strHost = emulatedUrlWinHttpJob.Host;
                    if (!ValidateUrlHost(strHost, indexUrl, out hostData, out countInUse))
                    {
                      availableUrlData = (ParsedUrlData) null;
                      continue;
                    }
                    availableUrlData.UrlOverride = emulatedUrlWinHttpJob.Url;
                  }
                  // Only a URL taken from the head moves it, and it then also passes any in-use
                  // entries that follow, so _indexUrls stays the first entry still to be handed
                  // out.
                  if (indexUrl == _indexUrls)
                  {
                    ++_indexUrls;
                    while (_indexUrls < _listUrls.Count && _listUrls[_indexUrls].IsInUse)
                      ++_indexUrls;
                  }
                  if (IsBlocking(availableUrlData))
                    _urlScriptBlocking = availableUrlData.Url;
                  availableUrlData.IsInUse = true;
                  // Called again because the URL override may have changed the host, and it
                  // assigns a host slot if this host has none yet.
                  GetHostData(strHost, out hostData);
                  emulatedUrlWinHttpJob.HostData = hostData;
                  // countInUse was read by ValidateUrlHost, so the host's new count is that value
                  // plus one.
                  _dictionaryHostsInUse[strHost] = countInUse = countInUse + 1;
                  ++_countUrlsInUse;
                  emulatedUrlWinHttpJob.WaterfallIndex = _waterfallIndex++;
                  // The parent is looked up from the metrics of URLs that already completed, so it
                  // is null if the parent has not finished yet.
                  SyntheticNodeWaterfallMetric parentMetric = GetParentMetric(availableUrlData.UrlParent);
                  emulatedUrlWinHttpJob.MetricParent = parentMetric;
                  if (logger != null && logger.AllowDebug)
                    logger.Debug("GetNextAvailableUrl - host={0} (in_use_by_host={1}), hosts_in_use={2}, is_running={3}, url_index={4}, urls={5}, urls_in_use={6}, url={7}", logger.OptionsDebug | LoggerOptions.Level2, (object) strHost, (object) countInUse, (object) _dictionaryHostsInUse.Count, _isRunning ? (object) 'y' : (object) 'n', (object) _indexUrls, (object) _listUrls.Count, (object) _countUrlsInUse, (object) availableUrlData.Url);
                  break;
                }
              }
            }
          }
          if (null == availableUrlData && logger != null && logger.AllowDebug)
            logger.Debug("GetNextAvailableUrl (NA) - hosts_in_use={0}, is_running={1}, url_index={2}, urls={3}, urls_in_use={4}, is_script_blocking={5}", logger.OptionsDebug | LoggerOptions.Level2, (object) _dictionaryHostsInUse.Count, _isRunning ? (object) 'y' : (object) 'n', (object) _indexUrls, (object) _listUrls.Count, (object) _countUrlsInUse, null != _urlScriptBlocking ? (object) 'y' : (object) 'n');
          // With no work found and nothing in flight the run ends here rather than in
          // SignalCompletion.
          if (CanTestRunStop)
          {
            _isRunning = false;
            signalEventDone = true;
          }
        }
      }
      if (signalEventDone)
        _eventTestDone.Set();
      return availableUrlData;
    }

    /// <summary>
    /// Keys by the final hop's full name so that a child whose parent was redirected still finds
    /// that parent.
    /// </summary>
    internal override void AddMetric(SyntheticNodeWaterfallMetric metric)
    {
      lock (_lockUrls)
        _dictionaryMetrics[metric.GetFinalMetric().NameFull] = metric;
    }

    /// <summary>
    /// Called by a worker when its URL finished: it records the metric, releases the URL's host
    /// count, adds the metric to the waterfall and then either resumes the pool for more work or
    /// ends the run and sets _eventTestDone.
    /// </summary>
    internal override void SignalCompletion(ParsedUrlData urlData, string url, string host, SyntheticNodeWaterfallMetric metric, WinHttpConnectionData connectionData)
    {
      int hostUseCount = 0;
      Logger logger = Log as Logger;
      SyntheticNodeEmulatedTestResultsData nodeTestResultsData = this._syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
      SyntheticNodeWaterfallMetric hopMetric = metric;
      WinHttp hopWinHttp = null != connectionData ? connectionData.WinHttpObject : null;
      // Child start times are moved back by the page's blocked time so the children line up with
      // the page in the waterfall.
      metric.DecrementBlockedTimeFromStartTime(this.PageBlockedTimeMSec);
      bool signalEventDone = false;
      bool mustStopRun = false;
      lock (this._lockUrls)
      {
        this._dictionaryMetrics[metric.GetFinalMetric().NameFull] = metric;
        --this._countUrlsInUse;
        // A host that was never counted reads as 0 and is simply removed.
        this._dictionaryHostsInUse.TryGetValue(host, out hostUseCount);
        int hostUseCountLeft = hostUseCount - 1;
        if (0 >= hostUseCountLeft)
          this._dictionaryHostsInUse.Remove(host);
        else
          this._dictionaryHostsInUse[host] = hostUseCountLeft;
        if (logger != null && logger.AllowDebug)
          logger.Debug("SignalCompletion - host={0} (in_use_by_host={1}), hosts_in_use={2}, is_running={3}, url_index={4}, urls={5}, urls_in_use={6}, url={7}, is_script_blocking={8}", logger.OptionsDebug | LoggerOptions.Level2, (object) host, (object) hostUseCountLeft, (object) _dictionaryHostsInUse.Count, (object) (this._isRunning ? 'y' : 'n'), (object) _indexUrls, (object) _listUrls.Count, (object) _countUrlsInUse, (object) url, (object) (null != _urlScriptBlocking && !url.Equals(_urlScriptBlocking) ? 'y' : 'n'));
        if (this._isRunning)
        {
          // Without ManagedDns each redirect hop gets the address of its host and updates the
          // connection data, with the WinHttp advanced along RedirectWinHttp hop by hop until a
          // hop has no host.
          if (!EmulatedWinHttpJobPool.ManagedDns)
          {
            WinHttpHostData hostDataOut;
            while (true)
            {
              if (hopMetric.Address == null && this._dictionaryHosts.TryGetValue(host, out hostDataOut))
                hopMetric.Address = hostDataOut.Address;
              if (connectionData != null)
                connectionData.Update(hopWinHttp, hopMetric);
              hopMetric = hopMetric.MetricRedirect;
              host = hopMetric != null ? UrlUtility.GetHostFromUrl(hopMetric.Name) : (string) null;
              if (host != null)
              {
                if (hopWinHttp != null)
                  hopWinHttp = hopWinHttp.RedirectWinHttp;
              }
              else
                break;
            }
          }
          if (null != _urlScriptBlocking && url.Equals(_urlScriptBlocking))
            _urlScriptBlocking = (string) null;
          // Only the first MaxUrlsPerTest completions are kept; the next one marks the page with
          // 50004 unless it already has an error, and stops the run.
          if (++this._countCompletedUrls <= SyntheticNodeUtility.MaxUrlsPerTest)
          {
            // In a HAR step without a root entry the first listed URL becomes the page metric and
            // the root, and every later completion goes to the waterfall.
            if (null == this._miniHarLog || null != this._rootMiniHarEntry || urlData != _listUrls[0])
            {
              mustStopRun = !this.AddToEmulatedWaterfall(nodeTestResultsData, true, metric);
            }
            else
            {
              this._syntheticNodeSingleObjectTestResultsData.PageMetric = metric;
              this._rootMiniHarEntry = (urlData.AssociatedObject as MiniHarEntry);
            }
          }
          else
          {
            if (!this._syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
              this._syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode = (ushort) 50004;
            mustStopRun = true;
          }
          // More URLs to hand out means the workers are resumed; otherwise the run ends here only
          // on a stop request or once CanTestRunStop holds, and any other worker still in flight
          // will finish it.
          if (!mustStopRun && HasMoreUrls)
          {
            _emulatedUrlWinHttpJobPool.Resume();
          }
          else
          {
            if (!mustStopRun && !CanTestRunStop)
              return;
            this._isRunning = false;
            signalEventDone = true;
          }
        }
      }
      if (!signalEventDone)
        return;
      this._eventTestDone.Set();
    }

    /// <summary>
    /// Adds a child metric to the step's waterfall and returns false when the test must stop,
    /// writing the reason to the page metric, usually only if the page holds no error yet.
    /// </summary>
    private bool AddToEmulatedWaterfall(SyntheticNodeEmulatedTestResultsData emulatedData, bool isEmulatedMonitorType, SyntheticNodeWaterfallMetric metric)
    {
      ushort errorCodeOut = 0;
      SyntheticNodeWaterfallMetric pageMetric = emulatedData.PageMetric;
      // When the results refuse the item, their error code is written to the page unless it
      // already failed.
      bool canContinue = emulatedData.Add(new TestWaterfallItem(TestWaterfallItem.WaterfallType.HttpMetric, (ITestWaterfallMetric) metric), isEmulatedMonitorType, ref errorCodeOut);
      if (canContinue)
      {
        switch ((WinHttpErrorCode) metric.ErrorCodeAny)
        {
          // Too many redirect hops and an oversized response stop the test only if the matching
          // SyntheticNodeUtility setting allows it, and size never stops it while file size limits
          // are ignored.
          case WinHttpErrorCode.CustomDirectionTooManyHops:
            if (!SyntheticNodeUtility.AllowChildTooManyRedirectsErrorToStopTest)
              break;
            if (!pageMetric.IsErrorExcludingCanContinue)
              pageMetric.ErrorCode = (ushort) 50021;
            canContinue = false;
            break;
          case WinHttpErrorCode.ResponseTooLarge:
            if (this._ignoreFileSizeLimits || !SyntheticNodeUtility.AllowChildTooManyBytesErrorToStopTest)
              break;
            if (!pageMetric.IsErrorExcludingCanContinue)
              pageMetric.ErrorCode = (ushort) 50020;
            canContinue = false;
            break;
          default:
            // Bytes are counted only for metrics without those two errors; passing
            // MaxDownloadBytes sets 50013 even over an earlier page error.
            this._countTotalBytes += metric.GetTotalBytes();
            if (!this._ignoreFileSizeLimits && this._countTotalBytes > this._test.MaxDownloadBytes)
            {
              pageMetric.ErrorCode = (ushort) 50013;
              canContinue = false;
              break;
            }
            // A page that already failed stops the run once the next child completes.
            if (!pageMetric.IsErrorExcludingCanContinue)
              break;
            canContinue = false;
            break;
        }
      }
      else if (!pageMetric.IsErrorExcludingCanContinue)
        pageMetric.ErrorCode = errorCodeOut;
      return canContinue;
    }

    internal override UrlUtility.HandleParsedUriDelegate GetParsedUriDelegate()
    {
      return new UrlUtility.HandleParsedUriDelegate(HandleParsedUri);
    }

    /// <summary>
    /// Registers a connection so winHttp_OnConnection can number its connections; a null connection
    /// is ignored.
    /// </summary>
    private void SetConnectionInUse(WinHttpConnectionData connectionData)
    {
      if (null == connectionData)
        return;
      lock (_lockConnections)
        _dictionaryConnectionsInUse[connectionData.WinHttpObject] = connectionData;
    }

    /// <summary>
    /// Runs the pauses of the current emulated API step and returns whether another step should
    /// run; in open-while mode it repeats the same step instead of advancing.
    /// </summary>
    private bool HandleEmulatedApiPause()
    {
      if (null == this._transaction)
        return false;
      if (this.HasError)
      {
        AssignTransactionStepName();
        return false;
      }
      SyntheticTransactionStep currentStep = this._transaction.CurrentStep;
      if (null != currentStep)
      {
        // Once the Snapshot condition no longer holds, open-while ends and the transaction moves
        // to the next step.
        if (this._isInOpenWhile && !currentStep.CheckStayInOpenWhile())
        {
          this._isInOpenWhile = false;
          IncrementTransactionStep();
          return !this._transaction.IsTransactionComplete;
        }
        if (!CheckTransactionStepAssertVerify())
        {
          this.CheckInsightDataForTransactionStep();
          return false;
        }
        ILogger log = this.Log;
        int pauseMSec = 0;
        // Walks the step's items from the current one and sleeps on the first Pause with a numeric
        // parameter, such as "2500", after validating it against ParameterPauseMSecLimits; the
        // break leaves CurrentItemIndex on that Pause item.
        while (!currentStep.IsCurrentStepComplete)
        {
          SyntheticTransactionStepItem currentItem = currentStep.CurrentItem;
          if (currentItem.VerbSelenium == SeleniumVerb.Pause)
          {
            string firstParameterExtracted = currentItem.FirstParameterExtracted;
            if (firstParameterExtracted != null && int.TryParse(firstParameterExtracted, out pauseMSec))
            {
              pauseMSec = SyntheticTransactionUtility.ParameterPauseMSecLimits.Validate(pauseMSec);
              if (log != null)
                log.From().Info("{0}, pause={1}", this._test.IsManualTest ? (object) "manual" : (object) ("test_id=" + this._test.TestKey), (object) pauseMSec);
              Thread.Sleep(pauseMSec);
              this.AddToEmulatedApiTotalTime(pauseMSec);
              break;
            }
          }
          ++currentStep.CurrentItemIndex;
        }
        // An open-while repetition with no usable Pause still waits PauseMSecMinOpenWhile, 5000
        // ms, and adds it to the total time.
        if (this._isInOpenWhile && 0 == pauseMSec)
        {
          pauseMSec = EmulatedWinHttpJob.PauseMSecMinOpenWhile;
          if (log != null)
            log.Info("EmulatedWinHttpJob.HandleEmulatedApiPause (default, openWhile) - {0}, pause={1}", this._test.IsManualTest ? (object) "manual" : (object) ("test_id=" + this._test.TestKey), (object) pauseMSec);
          Thread.Sleep(pauseMSec);
          this.AddToEmulatedApiTotalTime(pauseMSec);
        }
      }
      // In open-while the same step runs again; otherwise the step index advances and a step
      // follows only if the transaction is not complete.
      bool hasNextStep = this._isInOpenWhile;
      if (!hasNextStep)
      {
        IncrementTransactionStep();
        hasNextStep = !this._transaction.IsTransactionComplete;
      }
      return hasNextStep;
    }

    private void CheckInsightDataForTransactionStep()
    {
      if (null == this._transaction)
        return;
      SyntheticNodeCheckUtility.CheckInsightDataForTransactionStep(this._syntheticNodeSingleObjectTestResultsData, this._test, this._transaction.CurrentStep);
    }

    /// <summary>
    /// Insight data is checked for the step being left before the index moves.
    /// </summary>
    private void IncrementTransactionStep()
    {
      this.CheckInsightDataForTransactionStep();
      ++this._transaction.CurrentStepIndex;
    }

    /// <summary>
    /// Allows a new host only while fewer than MaxHostsPerJob hosts are in use, and a known host
    /// only while it has fewer than MaxThreadsPerHost URLs in flight; a host that completed a
    /// request without an address is refused.
    /// </summary>
    private bool ValidateUrlHost(string host, int indexUrl, out WinHttpHostData hostData, out int countInUse)
    {
      bool canUseHost = false;
      hostData = (WinHttpHostData) null;
      this._dictionaryHostsInUse.TryGetValue(host, out countInUse);
      if (0 == countInUse)
        canUseHost = this._dictionaryHostsInUse.Count < EmulatedWinHttpJobPool.MaxHostsPerJob;
      else if (countInUse < EmulatedWinHttpJobPool.MaxThreadsPerHost)
        canUseHost = true;
      if (canUseHost)
      {
        canUseHost = false;
        if (!this._dictionaryHosts.TryGetValue(host, out hostData) || null != hostData.Address || !hostData.HasWinHttpCompletion)
          canUseHost = true;
        else if (indexUrl == this._indexUrls)
          ++this._indexUrls;
      }
      return canUseHost;
    }

    /// <summary>
    /// Partially clears URL state, then, unless the test is an HTML content test or ManagedDns is
    /// on, walks the root page's redirect chain and gives each hop that has no connection index the
    /// address and index of its host's most recent connection.
    /// </summary>
    private void PrepareConnectionIndexesAndDictionaries()
    {
      ClearUrls(false);
      if (this._test.IsHtmlContentTest || EmulatedWinHttpJobPool.ManagedDns)
        return;
      WinHttpConnectionData winHttpConnectionData = this._arrayWinHttpConnectionData[0];
      for (SyntheticNodeWaterfallMetric waterfallMetric = this._syntheticNodeSingleObjectTestResultsData.PageMetric; null != waterfallMetric; waterfallMetric = waterfallMetric.MetricRedirect)
      {
        string name = waterfallMetric.Name;
        if (0 == waterfallMetric.ConnectionIndex)
        {
          string hostFromUrl = UrlUtility.GetHostFromUrl(name);
          WinHttpHostData hostData;
          if (null != hostFromUrl && this._dictionaryHosts.TryGetValue(hostFromUrl, out hostData))
          {
            if (null == waterfallMetric.Address)
              waterfallMetric.Address = hostData.Address;
            winHttpConnectionData = hostData.MostRecentConnection;
            if (null != winHttpConnectionData)
            {
              short connectionIndexOut;
              // A host without a recorded index on that connection gets the next value of the
              // shared counter.
              if (!winHttpConnectionData.GetConnectionIndexByHost(hostFromUrl, out connectionIndexOut))
              {
                connectionIndexOut = ++this._connectionIndex;
                winHttpConnectionData.AssignConnectionIndexByHost(hostFromUrl, connectionIndexOut);
              }
              waterfallMetric.ConnectionIndex = connectionIndexOut;
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds the pause between the end of the root request and the start of child processing to the
    /// page's blocked time. For example a span of 1500 ms after a 1200 ms request with 100 ms
    /// blocked gives a gap of 200 and blocked time 300.
    /// </summary>
    private void FactorPreChildRequestProcessingBlockTime(SyntheticNodeWaterfallMetric pageMetric)
    {
      ILogger log = this.Log;
      SyntheticNodeWaterfallMetric finalMetric = pageMetric.GetFinalMetric();
      int spanMsec = (int) this.StopWatchSpanMSec;
      this._gapTimeMSecBetweenRootAndChildProcessing = spanMsec - (finalMetric.TotalTimeMSec + this.PageBlockedTimeMSec);
      if (0 >= this._gapTimeMSecBetweenRootAndChildProcessing)
        return;
      this.PageBlockedTimeMSec += this._gapTimeMSecBetweenRootAndChildProcessing;
      if (this.Log == null || !WinHttp.LogDetails || !log.AllowDebug)
        return;
      log.Info("FactorPreChildRequestProcessingBlockTime - {0} msec", (object) this._gapTimeMSecBetweenRootAndChildProcessing);
    }

    /// <summary>
    /// Replaces the earlier gap with the delay up to the first child URL being found. Continuing
    /// the example, 300 - 200 = 100, and at a span of 1700 ms the extra 1700 - (1200 + 100) = 400
    /// ms gives blocked time 500.
    /// </summary>
    private void FactorAdditionalPreChildRequestProcessingBlockTime()
    {
      ILogger log = this.Log;
      int spanMsec = (int) this.StopWatchSpanMSec;
      SyntheticNodeWaterfallMetric pageMetric = this.PageMetric;
      int pageTotalTimeMSec = null != pageMetric ? pageMetric.GetFinalMetric().TotalTimeMSec : 0;
      this.PageBlockedTimeMSec -= this._gapTimeMSecBetweenRootAndChildProcessing;
      int additionalBlockedTimeMSec = spanMsec - (pageTotalTimeMSec + this.PageBlockedTimeMSec);
      if (0 >= additionalBlockedTimeMSec)
        return;
      this.PageBlockedTimeMSec += additionalBlockedTimeMSec;
      if (this.Log == null || !WinHttp.LogDetails || !log.AllowDebug)
        return;
      log.Debug("FactorAdditionalPreChildRequestProcessingBlockTime - {0} msec", (object) additionalBlockedTimeMSec);
    }

    /// <summary>
    /// Collects the current step's child URLs from the root response and from any Load items,
    /// starting the worker run as soon as the first one is added, and returns whether any URL was
    /// queued.
    /// </summary>
    private bool ParseResponseDataUrls()
    {
      string nameFull = string.Empty;
      byte[] result = null;
      SyntheticNodeWaterfallMetric pageMetric = _syntheticNodeSingleObjectTestResultsData.PageMetric;
      SyntheticNodeWaterfallMetric metricRoot = pageMetric;
      SyntheticNodeWaterfallMetric finalMetric = metricRoot.GetFinalMetric();
      AvailableMonitorType monitorType = this.MonitorType;
      // This also calls ClearUrls(false), which keeps the HAR entries already listed for the step.
      PrepareConnectionIndexesAndDictionaries();
      _isHandlingChildren = true;
      string urlParent = null;
      List<string> loadUrls = null;
      if (null != _transaction && 0 < _transaction.ListSteps.Count)
      {
        int currentStepIndex = _transaction.CurrentStepIndex;
        loadUrls = (from item in _transaction.ListSteps[currentStepIndex].ListItems
                    where item.Verb == SyntheticTransactionVerb.Load
                    select item.FirstParameterFull).ToList();
        // The first item's first parameter is used as the parent URL of the Load children.
        urlParent = _transaction.ListSteps[currentStepIndex].ListItems[0].FirstParameter;
      }
      bool hasLoadUrls = loadUrls != null && loadUrls.Any();
      // Emulated API steps fetch children only when they have Load items; page steps parse their
      // content.
      if (hasLoadUrls || monitorType != AvailableMonitorType.HttpMetaRequestEmulatedApi)
      {
        if (_test.IsHtmlContentTest || TagUtility.IsContentTypeParsable(finalMetric.ContentType))
        {
          if (!_test.IsHtmlContentTest)
          {
            if (_miniHarLog == null || null != _rootMiniHarEntry)
            {
              _countTotalBytes = pageMetric.GetTotalBytes();
              nameFull = metricRoot.GetFinalMetric().NameFull;
              // The root URL and each redirect hop are registered lowercased so children pointing
              // back to any of them are not fetched again.
              while (null != metricRoot)
              {
                string name = metricRoot.Name;
                string lower = name.ToLowerInvariant();
                _dictionaryUrls[lower] = new ParsedUrlData(lower, new Uri(lower), (string) null, (IDictionary<string, string>) null, (string) null, (byte) 0);
                _dictionaryMetrics[lower] = pageMetric;
                metricRoot = metricRoot.MetricRedirect;
              }
              string hostFromUrl = UrlUtility.GetHostFromUrl(nameFull);
              WinHttpHostData winHttpHostData;
              if (GetHostData(hostFromUrl, out winHttpHostData))
              {
                WinHttpConnectionData mostRecentConnection = winHttpHostData.MostRecentConnection;
                WinHttp winHttp = null != mostRecentConnection ? mostRecentConnection.WinHttpObject.GetFinalWinHttp() : null;
                if (null != winHttp)
                {
                  result = winHttp.ResponseDataDecompressed;
                  // The body and User-Agent come from the final hop of the host's most recent
                  // connection, the one that carried the root request.
                  _userAgentHeader = winHttp.GetRequestHeader("User-Agent:");
                }
              }
            }
          }
          else
          {
            // For HTML content tests the content to parse is the test's post data and not a
            // response.
            _dictionaryUrls[nameFull] = new ParsedUrlData(nameFull, (Uri) null, (string) null, (IDictionary<string, string>) null, (string) null, (byte) 0);
            if (_test.RequestPostData != null)
              result = Encoding.UTF8.GetBytes(_test.RequestPostData);
            _userAgentHeader = _test.GetRequestHeadersString(AvailableRequestHeaderType.UserAgent, false);
          }

          IsMainRunning = true;
          if (null != _transaction)
          {
            // The child run gets the transaction's remaining time but at least 1000 ms: 180000
            // allowed with 179500 used gives max(1000, 500) = 1000.
            _maxRemainingTransactionTimeMSec = Math.Max(1000, _maxTransactionTimeMSec - TotalTimeMSecTransaction);
            _stopWatchTransaction.Start(_maxRemainingTransactionTimeMSec);
          }
          FactorPreChildRequestProcessingBlockTime(pageMetric);
          // HAR steps already list their children, and API steps with Load items use only those,
          // so HTML is parsed in the other cases.
          if (_miniHarLog == null && !(monitorType == AvailableMonitorType.HttpMetaRequestEmulatedApi && hasLoadUrls))
            UrlUtility.ParseHtmlUrls(result, nameFull, HandleParsedUri);
          if (hasLoadUrls)
            LoadVerbUrls(loadUrls, urlParent);
          // Clearing the flag lets CanTestRunStop end the run once the workers drain the list.
          IsMainRunning = false;
        }
      }
      else if (!_isInOpenWhilePrev)
      {
        _countTotalBytes = pageMetric.GetTotalBytes();
        if (hasLoadUrls)
          LoadVerbUrls(loadUrls, urlParent);
      }
      // For HAR replays the run starts only if PrepareMiniHarEntries listed any child.
      if (null != _miniHarLog)
      {
        lock (_lockUrls)
          _isRunning = 0 < _listUrls.Count;
      }
      return 0 < CountUrls;
    }

    /// <summary>
    /// Receives each URL found by the HTML parser or a Load item and queues it unless a run is
    /// inactive, the page already failed, the URL is blocked or already known; the first URL added
    /// during the root parse starts the worker run.
    /// </summary>
    internal void HandleParsedUri(string url, Uri uri, string htmlElementType, IDictionary<string, string> dictionaryAttributes, string urlParent)
    {
      // The dedupe key is the lowercased resolved URL, so the same URL in different case is queued
      // once.
      string idSyntheticNodeParentUrl = UrlUtility.ResolveUrl((string) null, url.ToLowerInvariant(), true);
      byte frameLevel = 0;
      bool isFrame = 0 <= htmlElementType.IndexOf("frame", StringComparison.OrdinalIgnoreCase);
      Logger logger = Log as Logger;
      bool added = false;
      lock (this._lockUrls)
      {
        // No URLs are accepted once neither the root parse nor the child run is active.
        if (!this._isMainRunning && !this._isRunning || this._syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue || (this._hasRequestsWithBlock && this._test.IsRequestBlocked(url)))
          return;
        ParsedUrlData parsedUrlData;
        if (!this._dictionaryUrls.TryGetValue(idSyntheticNodeParentUrl, out parsedUrlData) && this._listUrls.Count <= SyntheticNodeUtility.MaxUrlsPerTest)
        {
          // A frame sits one level below its parent; a frame deeper than MaxFrameRecursionLevel is
          // not queued and the page gets 50006 unless it already failed.
          if (isFrame && urlParent != null && this._dictionaryUrls.TryGetValue(urlParent.ToLowerInvariant(), out parsedUrlData))
            frameLevel = (byte) (parsedUrlData.FrameLevel + 1);
          if ((int) frameLevel <= (int) EmulatedWinHttpJobPool.MaxFrameRecursionLevel)
          {
            ParsedUrlData newUrlData = new ParsedUrlData(url, uri, htmlElementType, dictionaryAttributes, urlParent, frameLevel);
            this._dictionaryUrls.Add(idSyntheticNodeParentUrl, newUrlData);
            this._listUrls.Add(newUrlData);
            added = true;
            // Workers start while the parser is still running, and the blocked time is fixed at
            // this moment.
            if (this._isMainRunning && !this._isRunning)
            {
              FactorAdditionalPreChildRequestProcessingBlockTime();
              this._isRunning = true;
              this._emulatedUrlWinHttpJobPool.Resume();
            }
          }
          else if (!this._syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
            this._syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode = (ushort) 50006;
        }
      }
      if (logger == null || !logger.AllowDebug)
        return;
      logger.Debug("HandleParsedUri - count_urls={0}, frame={1}, frame_level={2}, added={3}, url={4}, parent={5}", logger.OptionsDebug | LoggerOptions.Level2, (object) this._listUrls.Count, isFrame ? (object) "y" : (object) "n", (object) frameLevel, added ? (object) "y" : (object) "n", (object) url, (object) urlParent);
    }

    /// <summary>
    /// Hands out the next preallocated connection, or null once all are used, and registers it for
    /// connection numbering; the index goes back to 0 only on a full ClearUrls.
    /// </summary>
    internal override WinHttpConnectionData GetNextConnection()
    {
      WinHttpConnectionData connection = (WinHttpConnectionData) null;
      lock (this._lockHostConnections)
      {
        if (this._indexConnectionData < this._arrayWinHttpConnectionData.Length)
          connection = this._arrayWinHttpConnectionData[this._indexConnectionData++];
      }
      if (null != connection)
        this.SetConnectionInUse(connection);
      return connection;
    }

    /// <summary>
    /// Resets the state of a step; fullClear also ends the test by resetting indexes, host and
    /// metric dictionaries and closing every connection and host.
    /// </summary>
    private void ClearUrls(bool fullClear)
    {
      this._eventTestDone.Reset();
      this._isHandlingChildren = false;
      lock (this._lockUrls)
      {
        this._userAgentHeader = (string) null;
        this._hasTimeout = false;
        this._isRunning = false;
        this._urlScriptBlocking = (string) null;
        this._countCompletedUrls = 0;
        this._indexUrls = 0;
        // A repeated open-while API step keeps its byte count and open-while flags unless the
        // clear is full.
        if (fullClear || this.MonitorType != AvailableMonitorType.HttpMetaRequestEmulatedApi || !this._isInOpenWhile)
        {
          this._countTotalBytes = 0;
          this._isInOpenWhile = false;
          this._isInOpenWhilePrev = false;
        }
        // HAR steps keep the entries PrepareMiniHarEntries listed, since ParseResponseDataUrls
        // clears partially before using them.
        if (fullClear || null == this._miniHarLog)
        {
          this._listUrls.Clear();
          this._dictionaryUrls.Clear();
        }
        this._countUrlsInUse = 0;
        if (fullClear)
        {
          this._waterfallIndex = (ushort) 0;
          this._connectionIndex = (short) 0;
          ClearResolves();
          this._dictionaryHosts.Clear();
          this._dictionaryMetrics.Clear();
          this._indexHostData = 0;
        }
        this._dictionaryHostsInUse.Clear();
      }
      lock (this._lockConnections)
        this._dictionaryConnectionsInUse.Clear();
      lock (this._lockHostConnections)
      {
        // A full clear restarts connection handout at 0; a partial clear keeps the handout index
        // and only clears each connection's data.
        if (fullClear)
        {
          this._indexConnectionData = 0;
        }
        else
        {
          for (int index = 0; index < this._countConnections; ++index)
            this._arrayWinHttpConnectionData[index].Clear(fullClear);
        }
      }
      if (!fullClear)
        return;
      this.CloseConnections(false);
      this.CloseHosts();
    }

    /// <summary>
    /// Besides the base preparation, each connection is fully cleared and given the URL time limit
    /// and file size setting for the coming test.
    /// </summary>
    protected override void PrepareConnections(int maxUrlTimeSec)
    {
      base.PrepareConnections(maxUrlTimeSec);
      for (int index = 0; index < this._countConnections; ++index)
      {
        WinHttpConnectionData winHttpConnectionData = this._arrayWinHttpConnectionData[index];
        winHttpConnectionData.Clear(true);
        winHttpConnectionData.SetWinHttpOverrides(maxUrlTimeSec, this._ignoreFileSizeLimits);
      }
    }

    /// <summary>
    /// Closes every preallocated connection; doCancel is true when cutting off a step that timed
    /// out.
    /// </summary>
    private void CloseConnections(bool doCancel)
    {
      for (int index = 0; index < this._countConnections; ++index)
        this._arrayWinHttpConnectionData[index].Close(doCancel);
    }

    /// <summary>
    /// Clears all host slots before a test; CloseHosts signals each one as done on a full clear.
    /// </summary>
    protected override void PrepareHosts()
    {
      for (int index = 0; index < this._countHosts; ++index)
        this._arrayWinHttpHostData[index].Clear();
    }

    private void CloseHosts()
    {
      for (int index = 0; index < this._countHosts; ++index)
        this._arrayWinHttpHostData[index].FireDone();
    }

    /// <summary>
    /// Forgets the parsed transaction, current step, error, step URL and parent metric before a new
    /// test.
    /// </summary>
    private void ClearTransaction()
    {
      this._currentTransactionStep = (SyntheticTransactionStep) null;
      this._transaction = (SyntheticTransaction) null;
      this._transactionException = (SyntheticTransactionException) null;
      this._transactionUrl = (string) null;
      this._rootMetricParent = (SyntheticNodeWaterfallMetric) null;
    }

    private SyntheticNodeWaterfallMetric GetParentMetric(string urlParent)
    {
      SyntheticNodeWaterfallMetric metricOut = (SyntheticNodeWaterfallMetric) null;
      if (!string.IsNullOrEmpty(urlParent) && !this._dictionaryMetrics.TryGetValue(urlParent, out metricOut) && urlParent.LastIndexOf('/') == urlParent.Length - 1)
        this._dictionaryMetrics.TryGetValue(urlParent.Substring(0, urlParent.Length - 1), out metricOut);
      return metricOut;
    }

    /// <summary>
    /// Runs the navigation request of the current transaction step: it composes macros, builds
    /// headers with the previous page as referrer, runs the request, records the page metric and
    /// returns whether it succeeded.
    /// </summary>
    private bool NavigateTransactionStep()
    {
      this._isInOpenWhilePrev = this._isInOpenWhile;
      // A repeated open-while step restarts from its first item.
      if (this._isInOpenWhilePrev)
        this._transaction.CurrentStep.CurrentItemIndex = (ushort) 0;
      bool isSuccess = true;
      byte transactionStepIndexPrevPrev = (byte) this._transaction.CurrentStepIndex;
      // An index at or past the last step ends the transaction and returns false.
      if ((int) transactionStepIndexPrevPrev < (int) this._transaction.CountSteps)
      {
        // The results of the previous step exist only from the second step on, and they also mark
        // whether this is the first step.
        SyntheticNodeEmulatedTestResultsData nodeTestResultsDataPrev = 0 < (int) transactionStepIndexPrevPrev ? this._primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData : (SyntheticNodeEmulatedTestResultsData) null;
        string urlPageRootPrev = (string) null;
        string respContentPrev = (string) null;
        SyntheticNodeWaterfallMetric syntheticNodeWaterfallMetric = (SyntheticNodeWaterfallMetric) null;
        string method;
        string requestData;
        string headers;
        AvailableTextFormatType textFormatType = this._test.RequestPostDataFormatType;
        string host = (string) null;
        bool isFirstStep = null == nodeTestResultsDataPrev;
        WinHttpHostData hostDataOut = (WinHttpHostData) null;
        WinHttpConnectionData winHttpConnectionData = (WinHttpConnectionData) null;
        ILogger log = this.Log;
        bool isSnapshot = false;
        IList<SyntheticNodeWaterfallMetric> source = (IList<SyntheticNodeWaterfallMetric>) null;
        ResetCurrentStepPerformanceCounter();
        this._rootMetricParent = (SyntheticNodeWaterfallMetric) null;
        this._transactionUrl = (string) null;
        this._transactionException = (SyntheticTransactionException) null;
        this._currentTransactionStep = this._transaction.ListSteps[(int) transactionStepIndexPrevPrev];
        if (!isFirstStep)
        {
          // A later step first checks the transaction's total time and stops without a request if
          // it is spent.
          if (!ValidateTotalTransactionTime(0))
            return false;
          syntheticNodeWaterfallMetric = this.PageMetric;
          // Screenshot and Snapshot steps do not pass the previous page's URL and content to
          // GetNavigateUrl.
          if (this._currentTransactionStep.FirstItem.VerbSelenium != SeleniumVerb.ScreenShot && this._currentTransactionStep.FirstItem.Verb != SyntheticTransactionVerb.Snapshot)
          {
            urlPageRootPrev = syntheticNodeWaterfallMetric.NameFull;
            respContentPrev = syntheticNodeWaterfallMetric.HttpResponseContent;
          }
          // Open-while repetitions keep filling the same results.
          if (!this._isInOpenWhile)
            PrepareResultsData(transactionStepIndexPrevPrev);
        }
        try
        {
          if (isFirstStep)
          {
            EmulatedWinHttpJob.ApplyLevelRequestHeadersAcrossAllSteps(this._currentTransactionStep, this._test);
            if (this._currentTransactionStep.HasDynamicMacroUsage)
              SyntheticNodeCheckUtility.ComposeDynamicMacros((SyntheticNodeWaterfallMetric) null, (WebSocketData) null, this._currentTransactionStep, (IList<SyntheticNodeWaterfallMetric>) null, (SyntheticNodeCheckUtility.JavascriptExecutor) null);
          }
          else
          {
            SyntheticTransactionStepItem currentStepNavigateItem = this._currentTransactionStep.FirstItem;
            isSnapshot = currentStepNavigateItem.Verb == SyntheticTransactionVerb.Snapshot;
            if (null != nodeTestResultsDataPrev)
              source = (IList<SyntheticNodeWaterfallMetric>) nodeTestResultsDataPrev.GetListWaterfallMetrics(false, false, true);
            SyntheticTransactionStep stepPrevious = this._currentTransactionStep.StepPrevious;
            if (null != stepPrevious)
              SyntheticNodeCheckUtility.ComposeDynamicMacros(syntheticNodeWaterfallMetric, (WebSocketData) null, stepPrevious, source, true, false, false, (SyntheticNodeCheckUtility.JavascriptExecutor) null);
            SyntheticNodeCheckUtility.ComposeDynamicMacros(syntheticNodeWaterfallMetric, (WebSocketData) null, this._currentTransactionStep, source, currentStepNavigateItem);
            SyntheticNodeCheckUtility.ComposeDynamicMacros(syntheticNodeWaterfallMetric, (WebSocketData) null, this._currentTransactionStep, source, false, true, false, (SyntheticNodeCheckUtility.JavascriptExecutor) null);
          }
          // Derives the step's URL, headers, body, method and body format from its first item and
          // the previous page.
          this._transactionUrl = this._currentTransactionStep.GetNavigateUrl(urlPageRootPrev, respContentPrev, out headers, out requestData, out method, out textFormatType);
          // Screenshot and Snapshot steps get no parent metric.
          if (!isSnapshot && this._currentTransactionStep.FirstItem.VerbSelenium != SeleniumVerb.ScreenShot)
            this._rootMetricParent = syntheticNodeWaterfallMetric;
          host = UrlUtility.GetHostFromUrl(this._transactionUrl);
          if (host != null && this.GetHostData(host, out hostDataOut))
            winHttpConnectionData = this.GetConnectionFromHost(hostDataOut);
          if (log != null && this._transactionUrl != null && !this._isInOpenWhilePrev)
            log.Info("STEP-#{0}:  {1}, url={2}", (object) ((int) transactionStepIndexPrevPrev + 1), this._test.GetCommonInfo(), (object) this._transactionUrl);
          if (!isFirstStep)
          {
            IDictionary<string, HarCookie> dictionaryCookiesFromConnection = (IDictionary<string, HarCookie>) null;
            if (null != winHttpConnectionData)
              dictionaryCookiesFromConnection = winHttpConnectionData.DictionaryCookies;
            // Later steps send the previous page as Referer, the captured User-Agent and the
            // connection's cookies, and restart the step stopwatch.
            headers = EmulatedWinHttpJob.GetRequestHeaders(headers, this._transactionUrl, urlPageRootPrev, hostDataOut, this._userAgentHeader, dictionaryCookiesFromConnection);
            RestartStopWatch();
          }
          // The step headers are added to the test itself, and the final header block and a
          // possibly rewritten URL are read back from it.
          this._test.AddRequestHeaders(headers, true);
          PrepareRequestHeaders();
          headers = this._test.GetRequestHeadersStringAndUrlForRoot(ref this._transactionUrl, false);
          if (headers != null)
            headers = headers.Trim();
          WinHttp settings = null != winHttpConnectionData ? winHttpConnectionData.WinHttpObject : (WinHttp) null;
          if (null != settings)
          {
            byte[] requestPostData;
            if (!string.IsNullOrEmpty(requestData))
              requestPostData = SyntheticNodeTest.GetRequestPostDataBytes(textFormatType, requestData, this.Log, false);
            else
              requestPostData = (byte[]) null;
            isSuccess = settings.Run(this._transactionUrl, headers, method, requestPostData, BaseWinHttpJob.GetAuthenticationScheme((AvailableAuthenticationMethodType) this._test.AuthenticationMethodTypeId), this._test.AuthenticationUserName, this._test.DecryptPassword(), this._test.IsAsync, this._test.DoIgnoreSslErrors, GetAuthenticationCertificatesFromTest(this._test, this.Log));
            // AssignPageMetric records the request result on PageMetric with its connection and
            // host.
            AssignPageMetric(isSuccess, winHttpConnectionData, hostDataOut);
            if (!isFirstStep && this._isEmulatedApi)
            {
              // Repeated open-while API requests start where the accumulated total time ends, and
              // every later API step adds its load time to that total.
              if (this._isInOpenWhilePrev)
                this.PageMetric.StartTimeMSec = this._primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec;
              AddToEmulatedApiTotalTime(this.PageMetric.LoadTimeMSecNormalizedFull);
            }
          }
          else
          {
            // Without a connection the step fails with a failure metric for its URL.
            isSuccess = false;
            PageMetric = HandleHostConnectionFailure(this._transactionUrl, host, hostDataOut, 0);
            if (this._isInOpenWhilePrev)
              this.PageMetric.StartTimeMSec = this._primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec;
          }
          if (isSuccess)
          {
            // A successful Snapshot step enters open-while; the item index moves past the navigate
            // item and response macros are composed.
            this._isInOpenWhile = isSnapshot;
            ++this._transaction.CurrentStep.CurrentItemIndex;
            SyntheticNodeCheckUtility.ComposeDynamicMacros(this.PageMetric, (WebSocketData) null, this._transaction.CurrentStep, source, true, false, isSnapshot, (SyntheticNodeCheckUtility.JavascriptExecutor) null);
          }
        }
        catch (SyntheticTransactionException ex)
        {
          isSuccess = false;
          this._transactionException = ex;
          // An error that belongs to the previous step rolls back: that step's page gets 50108 for
          // an expired certificate or 50112 otherwise, its results become current again, and the
          // current step is removed from the transaction.
          if (this._transactionException.IsErrorInPreviousStep)
          {
            if (ex.ErrorCode == WinHttpErrorCode.CertificateExpired)
              nodeTestResultsDataPrev.PageMetric.ErrorCode = (ushort) 50108;
            else
              nodeTestResultsDataPrev.PageMetric.ErrorCode = (ushort) 50112;
            if (null == nodeTestResultsDataPrev.TransactionCommandFailure)
              nodeTestResultsDataPrev.TransactionCommandFailure = ex.TransactionCommandFailure;
            nodeTestResultsDataPrev.NextStep = (SyntheticNodeEmulatedTestResultsData) null;
            this._primaryBaseSyntheticNodeTestResultsData = (PrimaryBaseSyntheticNodeTestResultsData) nodeTestResultsDataPrev;
            this._syntheticNodeSingleObjectTestResultsData = (SyntheticNodeSingleObjectTestResultsData) nodeTestResultsDataPrev;
            transactionStepIndexPrevPrev = nodeTestResultsDataPrev.TransactionStepIndex;
            this._transaction.ListSteps.RemoveAt(this._transaction.CurrentStepIndex);
            this._transaction.CurrentStepIndex = (int) transactionStepIndexPrevPrev;
            if (this._transaction.CurrentStepIndex == 0)
              isFirstStep = true;
          }
        }
        catch (Exception ex)
        {
          // Any other exception is logged and kept as an UnknownError transaction exception.
          if (log != null)
            log.From().Warn(ex, "(test_id=" + this._test.TestKey + ")", Array.Empty<object>());
          isSuccess = false;
          this._transactionException = new SyntheticTransactionException(WinHttpErrorCode.UnknownError, "Unknown", ex);
        }
        finally
        {
          // Every step after the first gets its name and page metric here, so a failed step still
          // shows in the results.
          if (!isFirstStep)
          {
            AssignTransactionStepName();
            PrepareWinHttpData();
          }
        }
        return isSuccess;
      }
      return false;
    }

    /// <summary>
    /// Sets the step name on the current results only if none is set yet.
    /// </summary>
    private void AssignTransactionStepName()
    {
      SyntheticNodeEmulatedTestResultsData nodeTestResultsData = this._syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
      if (!string.IsNullOrEmpty(nodeTestResultsData.StepName) || null == this._currentTransactionStep)
        return;
      nodeTestResultsData.StepName = this._currentTransactionStep.StepName;
    }

    /// <summary>
    /// Checks the current step's regex assert and verify items against the final hop's response
    /// body, then its HTTP response checks, and returns false once a failure says the step must
    /// stop.
    /// </summary>
    private bool CheckTransactionStepAssertVerify()
    {
      SyntheticTransactionStep currentTransactionStep = this._currentTransactionStep;
      if (null == currentTransactionStep)
        return true;
      SyntheticNodeWaterfallMetric syntheticNodeWaterfallMetric = this.PageMetric;
      if (null == syntheticNodeWaterfallMetric)
        return true;
      syntheticNodeWaterfallMetric = syntheticNodeWaterfallMetric.GetFinalMetric();
      bool doContinue = true;
      string httpResponseContent = syntheticNodeWaterfallMetric.HttpResponseContent ?? string.Empty;
      SyntheticNodeEmulatedTestResultsData nodeTestResultsData = this._syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
      int countItems = currentTransactionStep.CountItems;
      this.AssignTransactionStepName();
      for (int index = 0; index < countItems && doContinue; ++index)
      {
        SyntheticTransactionStepItem item = currentTransactionStep[index];
        string content = null;
        bool isAssert = false;
        bool checkForMatch = false;
        string verbName = item.VerbSelenium.ToString().ToLowerInvariant();
        switch (item.VerbSelenium)
        {
          case SeleniumVerb.Assert:
          case SeleniumVerb.Verify:
          case SeleniumVerb.VerifyContent:
          case SeleniumVerb.AssertContent:
            if (item.HasRegexSearchPattern)
            {
              // Verb names beginning with "a" are asserts and those with "not" expect no match, so
              // the regex result must equal checkForMatch.
              isAssert = verbName.StartsWith("a");
              checkForMatch = !verbName.Contains("not");
              content = httpResponseContent;
            }
            break;
        }
        if (content != null)
        {
          // When the match result differs from checkForMatch, AddAssertOrVerifyFailure records the
          // failure and returns whether checking may go on.
          if (!item.RegexSearchPattern.Match(content).Success.Equals(checkForMatch))
            doContinue = SyntheticNodeCheckUtility.AddAssertOrVerifyFailure(nodeTestResultsData, item, isAssert);
        }
      }
      if (doContinue)
        doContinue = SyntheticNodeCheckUtility.CheckTransactionStepAssertVerifyHttpResponse(currentTransactionStep, nodeTestResultsData, syntheticNodeWaterfallMetric);
      return doContinue;
    }

    /// <summary>
    /// Loads the test's HAR log and sets every connection for replay: a HAR test turns off
    /// WinHttp's own redirects and cookies, and other tests go back to the defaults.
    /// </summary>
    private void PrepareMiniHarLog()
    {
      this._miniHarLog = this._test.MiniHarLogObject;
      this._miniHarTransactionStepIndex = (byte) 0;
      this._rootMiniHarEntry = (MiniHarEntry) null;
      bool? allowRedirectsOverride = new bool?();
      bool disableCookiesOverride = false;
      if (this.HasMiniHarLog)
      {
        allowRedirectsOverride = new bool?(false);
        disableCookiesOverride = true;
        this._miniHarLog.Normalize();
        // A log with more than one step gets an empty transaction so that transaction-based step
        // handling is used for it.
        if (1 < this._miniHarLog.CountSteps)
          this._transaction = new SyntheticTransaction();
      }
      if (EmulatedWinHttpJobPool.ManagedDns)
        return;
      // All connections are set together, so if slot 0 already has the wanted redirect setting the
      // loop is skipped.
      bool? currentAllowRedirectsOverride = this._arrayWinHttpConnectionData[0].WinHttpObject.AllowRedirectsOverride;
      if (currentAllowRedirectsOverride.GetValueOrDefault() == allowRedirectsOverride.GetValueOrDefault() & currentAllowRedirectsOverride.HasValue == allowRedirectsOverride.HasValue)
        return;
      for (int index = 0; index < this._countConnections; ++index)
      {
        WinHttp winHttpObject = this._arrayWinHttpConnectionData[index].WinHttpObject;
        winHttpObject.AllowRedirectsOverride = allowRedirectsOverride;
        winHttpObject.DisableCookies = disableCookiesOverride;
      }
    }

    /// <summary>
    /// Lists the entries of the current HAR step as child URLs and picks its root; with
    /// checkForRoot it first moves to the next step and then runs that step's root request and
    /// prepares its results.
    /// </summary>
    private bool PrepareMiniHarEntries(bool checkForRoot)
    {
      bool isSuccess = true;
      this._rootMiniHarEntry = (MiniHarEntry) null;
      this._dictionaryUrls.Clear();
      this._listUrls.Clear();
      if (checkForRoot)
      {
        ++this._miniHarTransactionStepIndex;
        this._miniHarLog = this._miniHarLog.NextStep;
      }
      List<MiniHarEntry> listEntries = this._miniHarLog.ListEntries;
      int count = listEntries.Count;
      for (int index = 0; index < count; ++index)
      {
        MiniHarEntry miniHarEntry = listEntries[index];
        string url = miniHarEntry.Url;
        Uri uri;
        if (Uri.TryCreate(url, UriKind.Absolute, out uri))
        {
          // In the first step the first entry is the root; in later steps entries flagged IsRoot
          // become the root, the last one winning, and entries whose URL is not absolute are
          // dropped.
          if (0 < index || checkForRoot && !miniHarEntry.IsRoot)
          {
            if (!this._hasRequestsWithBlock || !this._test.IsRequestBlocked(url))
            {
              string parentUrl = EmulatedWinHttpJob.GetParentUrl(miniHarEntry);
              ParsedUrlData parsedUrlData = new ParsedUrlData(url, uri, string.Empty, (IDictionary<string, string>) null, parentUrl, (byte) 0);
              parsedUrlData.AssociatedObject = (object) miniHarEntry;
              this._listUrls.Add(parsedUrlData);
            }
          }
          else
            this._rootMiniHarEntry = miniHarEntry;
        }
      }
      // Only later steps restart the stopwatch, create results and run their root here; the first
      // step's root runs through the base request.
      if (checkForRoot)
      {
        this.RestartStopWatch();
        this.PrepareResultsData(this._miniHarTransactionStepIndex);
        if (null != this._rootMiniHarEntry)
        {
          string parentUrl = EmulatedWinHttpJob.GetParentUrl(this._rootMiniHarEntry);
          // The new root's parent metric is found through its Referer among the metrics already
          // recorded.
          this._rootMetricParent = this.GetParentMetric(parentUrl);
          this._metricFromMiniHarEntry = EmulatedWinHttpJob.RunMiniHarEntryRoot((BaseWinHttpJob) this, (int) this.StopWatchSpanMSec, this._rootMiniHarEntry, (WinHttpConnectionData) null, 0);
          this.PrepareWinHttpData();
          // The step counts as successful unless its root request or one of its redirect hops
          // failed.
          isSuccess = !this._metricFromMiniHarEntry.IsErrorAny;
        }
      }
      return isSuccess;
    }
  }
}
