/*
 * Pulls queued WebEndpointData items one by one from the WebEndpointQueueJobPool singleton and
 * sends each through one HttpClient shared by all instances. HasMoreWebRequests sets NextResult,
 * and the URL, header, body and reporting methods all read that property, so each send works on
 * whichever item was dequeued last. Every outcome, whether an HTTP status or a thrown exception,
 * ends in ValidateResponseData, which logs it, records timing and payload-length metrics and
 * reports the result back to the pool through UpdateStatus. Initialize must run first, because it
 * fetches the pool and throws if the singleton is not set up.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Task;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.Log;
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;

namespace MivoRia.Common.Core.Net {
  public class WebEndpointJob : BaseWinHttpWebRequestJob {
    private const string ClassName = "WebEndpointJob";
    private const string TimeIntervalKeyHttpEndpointJob = "HttpEndpointJob";
    /// <summary>
    /// Metric key under which the outbound body length is recorded next to the timing metric.
    /// </summary>
    private const string TimeIntervalKeyHttpEndpointJobDataLength = "HttpEndpointJob-DataLength";

    #region Properties
    public WebEndpointData NextResult { get; set; }
    #endregion //Properties

    #region Fields
    private WebEndpointQueueJobPool _apiEndpointJobPool = null;
    #endregion //Fields

    #region Constructors
    public WebEndpointJob() : base(WebEndpointJob.TimeIntervalKeyHttpEndpointJob) { }
    #endregion //Constructors

    #region Methods
    /// <summary>
    /// Takes one "Name: value" pair per line, split on '\n', and trims both sides. Lines with no
    /// colon, or with the colon first, are skipped. For example, "Content-Type: application/json"
    /// is added to the content headers.
    /// </summary>
    private void AddHeadersToRequest(string headers, HttpRequestMessage req) {
      if (!string.IsNullOrEmpty(headers)) {
        string[] headerStrs = headers.Split('\n');
        foreach (string headerStr in headerStrs) {
          string trimmedHeaderStr = headerStr.Trim();
          int pos = trimmedHeaderStr.IndexOf(':');
          if (0 < pos) {
            string headerKey = trimmedHeaderStr.Substring(0, pos).Trim();
            string headerValue = trimmedHeaderStr.Substring(pos + 1).Trim();
            // Content headers must go on the request content, not on the request. These cases
            // are skipped when the call has no body, because Content is then null.
            switch (headerKey.ToLowerInvariant()) {
              case "allow": { req.Content?.Headers.Add("Allow", headerValue); break; }
              case "content-disposition": { req.Content?.Headers.Add("Content-Disposition", headerValue); break; }
              case "content-encoding": { req.Content?.Headers.Add("Content-Encoding", headerValue); break; }
              case "content-language": { req.Content?.Headers.Add("Content-Language", headerValue); break; }
              case "content-length": {
                  // A Content-Length value that is not an integer is dropped.
                  if (int.TryParse(headerValue, out int value)) req.Content?.Headers.Add("Content-Length", value.ToString());
                  break;
                }
              case "content-location": { req.Content?.Headers.Add("Content-Location", headerValue); break; }
              case "content-md5": { req.Content?.Headers.Add("Content-MD5", headerValue); break; }
              case "content-range": { req.Content?.Headers.Add("Content-Range", headerValue); break; }
              case "content-type": { req.Content?.Headers.Add("Content-Type", headerValue); break; }
              case "expires": { req.Content?.Headers.Add("Expires", headerValue); break; }
              case "last-modified": { req.Content?.Headers.Add("Last-Modified", headerValue); break; }
              default: {
                  // Any name not listed above is added to the request's own headers.
                  req.Headers.Add(headerKey, headerValue);
                  break;
                }
            }
          }
        }
      }
    }
    #endregion //Methods

    #region Overrides
    /// <summary>
    /// Static, so every job shares one client and its timeout, which comes from
    /// WebEndpointQueueJobPool.TimeoutSecs.
    /// </summary>
    static private HttpClient _httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(WebEndpointQueueJobPool.TimeoutSecs) };
    public override bool DoWork() {
      bool rc = true;

      if (!IsInUnitTestMode) {
        // Keeps sending until the queue is empty, but stops at the first send that throws, leaving
        // later items queued for another run.
        while (HasMoreWebRequests()) {
          rc = this.DoWebRequest();
          if (!rc) { break; }
        }
      } else {
        //This job can't be effectively unit tested as it is. Get protection so unit tests don't crash.
        if (NextResult != null) { rc = this.DoWebRequest(); }
      }
      return rc;
    }

    protected override WinHttpMethod? HttpMethod {
      get {
        return NextResult?.HttpMethod;
      }
    }

    protected override void Initialize() {
      _apiEndpointJobPool = WebEndpointQueueJobPool.Instance;
      // Without the pool, there is nothing to dequeue from and no way to report results.
      if (_apiEndpointJobPool == null) throw new SingletonNotInitializedException(nameof(WebEndpointQueueJobPool) + "");

      base.Initialize();
    }

    #region BaseWebRequestJob Overrides

    protected override bool DoWebRequest() {
      Clear();
      bool rc = true;
      string requestUrl = GetNextWebRequestUrl();
      try {
        var postData = AcquirePostData();
        // An item's own method always wins. The GET-or-POST choice based on the body applies only
        // when there is no current item.
        var httpMethod = NextResult?.HttpMethod ?? (postData == null ? WinHttpMethod.Get : WinHttpMethod.Post);
        // Builds the verb from the enum name in upper case, so Post becomes "POST".
        var method = new HttpMethod(httpMethod.ToString().ToUpperInvariant());
        var request = new HttpRequestMessage(method, requestUrl) { Content = postData == null ? null : new ByteArrayContent(postData) };
        AddHeadersToRequest(this.GetNextWebRequestHeaders(), request);
        // Blocks until the response arrives. A non-2xx status does not throw: it is passed on as a
        // failure while rc stays true, so the loop goes on.
        var response = _httpClient.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
        ValidateResponseData((ushort)(int)response.StatusCode);
      } catch (System.Exception ex) {
        // The status is reported to the pool as 0 here, and returning false ends the DoWork loop.
        HandleException(ex);
        //Note: Don't propogate the exception from this endpoint call module.
        rc = false;
      }
      return rc;
    }

    protected override bool HasMoreWebRequests() {
      // When the pool is not initialized, NextResult is cleared and DoWork stops.
      NextResult = _apiEndpointJobPool?.IsInitialized == true ? _apiEndpointJobPool.Dequeue() : null;
      return NextResult != null;
    }
    protected override string GetNextWebRequestUrl() { return NextResult?.Url; }
    protected override string GetNextWebRequestHeaders() { return NextResult?.Headers; }
    /// <summary>
    /// A GET never carries a body, even if the item holds PostData.
    /// </summary>
    protected override byte[] AcquirePostData() { return NextResult.HttpMethod == WinHttpMethod.Get ? null : NextResult.PostData; }
    protected override bool ValidateResponseData(byte[] responseData) {
      //don't call this base method as this class works at the HttpStatusCode level versus byte array contents
      return false;
    }

    private void ValidateResponseData(ushort returnCode, string exceptionMessage = null) {
      var utcNow = StartRequestTimeUtc;
      // Code 0 stands for a thrown exception. For example, 302 counts as neither a success nor a
      // code whose response should be read, while 404 counts as a failure whose response should be
      // read.
      bool doReadReponse = returnCode == 0 || returnCode >= 400; //returnCode == 0 for exceptions
      bool isSuccess = returnCode >= 200 && returnCode < 300;
      double spanMSec = CurrentRequestTimeSpanMSec;
      LogResponseData(returnCode, isSuccess, spanMSec, exceptionMessage);
      // The metric timestamp is the request start time, not the moment the response arrived.
      AddMetric(utcNow, isSuccess, (int)spanMSec);
      TimeIntervalMetricJobObject?.AddMetric(TimeIntervalKeyHttpEndpointJobDataLength, utcNow, 0, isSuccess, NextResult.PostData?.Length ?? 0);
      _apiEndpointJobPool?.UpdateStatus(NextResult, isSuccess, returnCode, doReadReponse);
    }

    protected override void HandleException(Exception ex) {
      base.HandleException(ex);
      Exception innerEx = ex?.InnerException;
      // Takes the message from a WebException when the outer or inner exception is one, and
      // otherwise from the outer exception.
      Exception exToUse = ex is WebException ? ex : innerEx is WebException ? innerEx : ex is HttpRequestException ? ex : innerEx is HttpRequestException ? ex : ex;
      ValidateResponseData(0, Logger.GetExceptionMessage(exToUse));
    }

    private void LogResponseData(ushort returnCode, bool isSuccess, double spanMSec, string exceptionMessage = null) {
      // Logs only when the job's log is a Logger; otherwise nothing is written.
      if (!(this.Log is Logger log)) { return; }
      int outboundMessageLen = NextResult.PostData?.Length ?? 0;
      // When the pool's ShowApi switch is on, the body is also logged as UTF-8 text.
      if (WebEndpointQueueJobPool.ShowApi && 0 < outboundMessageLen) WebEndpointQueueJobPool.LogApiPostData(log, Encoding.UTF8.GetString(NextResult.PostData));
      string logMsg = $"{ClassName}.ValidateResponseData - span={spanMSec / 1000d:f3}; " + (0 < outboundMessageLen ? $", len={outboundMessageLen:n0}" : "") + $"; retcode={returnCode}; {(isSuccess ? "success" : "failure")}; url=\"{NextResult.Url}\"; headers_len={NextResult.Headers?.Length ?? 0:n0}; msg_order={NextResult.MessageOrder:n0}";
      if (!isSuccess && !string.IsNullOrEmpty(exceptionMessage)) logMsg += "; exception=\"" + exceptionMessage + "\"";
      // Successes go to Info and failures to Warn; exception text is added only to failures.
      if (isSuccess) log.Info(logMsg); else log.Warn(logMsg);
    }
    #endregion //BaseWebRequestJob Overrides
    #endregion //Overrrides
  }
}
