/*
 * Runs a series of HTTP requests as a scheduled job, each built as an HttpWebRequest and sent
 * either synchronously or through begin/end callbacks. DoWork keeps calling DoWebRequest while the
 * subclass reports more requests. Each call resets per-request state in Clear, asks the subclass
 * for a URL and an optional body, and sends a GET or a form-encoded POST. It then gathers the
 * whole response into one byte array and hands it to ValidateResponseData. In async mode the
 * callbacks and the calling thread share one AutoResetEvent and the first recorded exception, so
 * the instance fields hold one request's state at a time. Failures are logged and counted as
 * metrics under the job's interval key.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
  public abstract class BaseWebRequestJob : Job
  {
    /// <summary>
    /// Appended to the interval key, after a hyphen when the key is non-empty, to form the metric
    /// key used by HandleException.
    /// </summary>
    private const string TimeIntervalKeySuffixException = "Exception";

    /// <summary>
    /// Its DefaultInt supplies the static buffer size used until a configuration value arrives.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterResponseBufferSizeLimits =
      new ConfigParameterIntegerLimits(8096, 1, 64 * 1024);
    private static readonly ConfigParameterIntegerLimits ParameterTimeoutSecLimits =
      new ConfigParameterIntegerLimits(15, 5, 60);

    private const string ParameterAsync = "WebRequestAsync";
    private const bool ParameterAsyncDefault = true;
    private const string ParameterAsyncDescription = "Specifies whether or not to use WebRequest objects asynchronously.";
    private const string ParameterResponseBufferSize = "WebRequestResponseBufferSize";
    private const string ParameterResponseBufferSizeDescription = "Specifies the size of the response-buffer from a web-request.";
    private const string ParameterTimeoutSec = "WebRequestTimeoutSec";
    private const string ParameterTimeoutSecDescription = "Specifies the #-of-sec before timing-out of a web-request.";

    /// <summary>
    /// Copied into each instance's _isAsync by the constructor, so a configuration change affects
    /// only jobs constructed afterwards.
    /// </summary>
    private static bool _isAsyncStatic = true;
    /// <summary>
    /// Read by the constructor to size the per-instance read buffer, and by each request for the
    /// initial capacity of the response MemoryStream.
    /// </summary>
    private static int _responseBufferSize = ParameterResponseBufferSizeLimits.DefaultInt;
    /// <summary>
    /// Read through TimeoutMSec at the start of every request, so a change takes effect on the next
    /// request; the default of 15 becomes 15000 ms.
    /// </summary>
    private static int _timeoutSec = ParameterTimeoutSecLimits.DefaultInt;

    private bool _isAsync;
    /// <summary>
    /// Set by the async callbacks and waited on by the calling thread. Because it resets itself,
    /// each successful wait consumes the signal, so the request-stream wait and the response wait
    /// in one request each need their own Set.
    /// </summary>
    private AutoResetEvent _eventAsync = new AutoResetEvent(false);
    /// <summary>
    /// Fixed in size at construction; every read, synchronous or async, fills it from offset 0
    /// before the bytes are copied into _memoryStream.
    /// </summary>
    private byte[] _responseBuffer;
    /// <summary>
    /// Guards only _serverUrl, through the ServerUrl property.
    /// </summary>
    private object _lockRequest = new object();
    private byte[] _postData;
    private byte[] _responseData;
    private StopWatch _stopWatch = new StopWatch();
    private DateTime _startRequestTimeUtc;
    /// <summary>
    /// Holds the first exception raised in any callback for the current request; later ones are
    /// dropped, and Clear resets it to null.
    /// </summary>
    private Exception _asyncException;
    private HttpWebRequest _webRequest;
    private HttpWebResponse _webResponse;
    private MemoryStream _memoryStream;

    private string _serverUrl;
    private string _timeIntervalKey;
    private Stream _requestStream;
    private TimeIntervalMetricJob _timeIntervalMetricJob;

    protected BaseWebRequestJob(string timeIntervalKey, string serverUrl)
    {
      _isAsync = _isAsyncStatic;
      _responseBuffer = new byte[_responseBufferSize];
      _memoryStream = new MemoryStream(_responseBufferSize);
      this.RunFrequencySec = 60;
      _serverUrl = serverUrl;
      _timeIntervalKey = timeIntervalKey;
    }

    /// <summary>
    /// Setting this affects only instances constructed later and later response streams; buffers
    /// already allocated keep their length.
    /// </summary>
    public static int ResponseBufferSize
    {
      set { _responseBufferSize = value; }

      get { return _responseBufferSize; }
    }

    public static int TimeoutSec
    {
      get { return _timeoutSec; }
    }

    public static int TimeoutMSec
    {
      get { return _timeoutSec * 1000; }
    }

    /// <summary>
    /// Registers the three settings; each configuration callback writes the matching static field
    /// directly.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      parameters.Add(new BoolConfigParameter(ParameterAsync,
                                             ParameterAsyncDescription,
                                             ParameterAsyncDefault,
                                             x => _isAsyncStatic = x));

      parameters.Add(new IntConfigParameter(ParameterResponseBufferSize,
                                            ParameterResponseBufferSizeDescription,
                                            ParameterResponseBufferSizeLimits,
                                            x => _responseBufferSize = x));

      parameters.Add(new IntConfigParameter(ParameterTimeoutSec,
                                            ParameterTimeoutSecDescription,
                                            ParameterTimeoutSecLimits,
                                            x => _timeoutSec = x));
    }

    /// <summary>
    /// Wall-clock time since Clear stamped the start of the current request;
    /// CurrentRequestTimeSpanMSec measures the same span with the StopWatch started at that point.
    /// </summary>
    protected TimeSpan CurrentRequestTimeSpan
    {
      get { return (DateTime.UtcNow - _startRequestTimeUtc); }
    }

    protected double CurrentRequestTimeSpanMSec
    {
      get { return _stopWatch.SpanMSec; }
    }

    public bool IsAsync
    {
      get { return _isAsync; }

      protected set { _isAsync = value; }
    }

    protected byte[] PostData
    {
      set { _postData = value; }

      get { return _postData; }
    }

    protected int PostDataLength
    {
      // Zero when no body has been set.
      get { return _postData?.Length ?? 0; }
    }

    public string ServerUrl
    {
      set
      {
        lock (_lockRequest)
        {
          _serverUrl = value;
        }
      }

      get
      {
        lock (_lockRequest)
        {
          return _serverUrl;
        }
      }
    }

    public DateTime StartRequestTimeUtc
    {
      get { return _startRequestTimeUtc; }
    }

    public string TimeIntervalKey
    {
      get { return _timeIntervalKey; }
    }

    public TimeIntervalMetricJob TimeIntervalMetricJobObject
    {
      get { return _timeIntervalMetricJob; }
    }

    /// <summary>
    /// Serializes data through its IJsonWriter, then posts the JSON text synchronously under
    /// postDataKey.
    /// </summary>
    public static void SendWebRequestPost<T>(HttpWebRequest webRequest,
                                             T data,
                                             string postDataKey)
      where T : class, IO.IJsonWriter
    {
      SendWebRequestPost(webRequest, data, postDataKey, null, null, null);
    }

    public static void SendWebRequestPost<T>(HttpWebRequest webRequest,
                                             T data,
                                             string postDataKey,
                                             WaitHandle waitHandle,
                                             AsyncCallback asyncCallback,
                                             object state)
      where T : class, IO.IJsonWriter
    {
      if (webRequest == null)
      {
        throw new ArgumentNullException("webRequest");
      }

      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      if (postDataKey == null)
      {
        throw new ArgumentNullException("postDataKey");
      }

      IO.JsonObject jsonObject;
      // The string form of the JsonObject that Write produces becomes the form value.
      data.Write(out jsonObject);

      SendWebRequestPost(webRequest, jsonObject.ToString(), postDataKey, waitHandle, asyncCallback, state);
    }

    public static void SendWebRequestPost(HttpWebRequest webRequest,
                                          string postData,
                                          string postDataKey,
                                          WaitHandle waitHandle,
                                          AsyncCallback asyncCallback,
                                          object state)
    {
      if (webRequest == null)
      {
        throw new ArgumentNullException("webRequest");
      }

      if (postData == null)
      {
        throw new ArgumentNullException("postData");
      }

      if (postDataKey == null)
      {
        throw new ArgumentNullException("postDataKey");
      }

      // The capacity counts the key, the equals sign and the raw value; URL encoding can make the
      // text longer, in which case the builder grows.
      StringBuilder postDataSb = new StringBuilder(1 + postDataKey.Length + postData.Length);
      // Produces a single form field; for example, key payload with value a b gives payload=a+b.
      postDataSb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", postDataKey, HttpUtility.UrlEncode(postData));

      webRequest.ContentType = "application/x-www-form-urlencoded";
      webRequest.Method = "POST";

      int timeoutMSec = TimeoutMSec;
      // Both timeouts are assigned together, but only when Timeout differs from the configured
      // value.
      if (webRequest.Timeout != timeoutMSec)
      {
        webRequest.Timeout = timeoutMSec;
        webRequest.ReadWriteTimeout = timeoutMSec;
      }

      // ContentLength must be the byte count of the UTF-8 body, not its character count.
      byte[] postDataBytes = System.Text.Encoding.UTF8.GetBytes(postDataSb.ToString());
      webRequest.ContentLength = postDataBytes.Length;

      if (waitHandle == null)
      {
        Stream requestStream = webRequest.GetRequestStream();
        requestStream.Write(postDataBytes, 0, postDataBytes.Length);
        requestStream.Close();
      }
      else
      {
        // In this branch the caller's asyncCallback receives the request stream and must signal
        // waitHandle; otherwise the wait ends after the timeout with a WebException whose status
        // is Timeout.
        webRequest.BeginGetRequestStream(asyncCallback, state);
        if (!waitHandle.WaitOne(timeoutMSec))
        {
          throw new WebException(string.Format(CultureInfo.InvariantCulture,
                                               "The async-request timed out for:  {0}",
                                               webRequest.RequestUri),
                                 WebExceptionStatus.Timeout);
        }
      }
    }

    /// <summary>
    /// Stops at the first failed or rejected request; the job itself always reports success.
    /// </summary>
    public override bool DoWork()
    {
      while (HasMoreWebRequests())
      {
        if (!DoWebRequest())
        {
          break;
        }
      }

      return true;
    }

    protected override void Initialize()
    {
      base.Initialize();

      // HandleException and AddMetric record nothing until this has run and set a non-null
      // instance.
      _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
    }

    /// <summary>
    /// Checked before every request; if it keeps returning true, DoWork loops until a request fails
    /// or validation returns false.
    /// </summary>
    protected abstract bool HasMoreWebRequests();

    protected virtual string GetNextWebRequestUrl()
    {
      return _serverUrl;
    }

    /// <summary>
    /// Null or an empty array makes PrepareWebRequest send a GET.
    /// </summary>
    protected virtual byte[] AcquirePostData()
    {
      return null;
    }

    protected virtual AsyncCallback GetResponseCallback()
    {
      return null;
    }

    /// <summary>
    /// Receives the complete response body; its result becomes DoWebRequest's return value, and
    /// false ends the current DoWork loop.
    /// </summary>
    protected abstract bool ValidateResponseData(byte[] responseData);

    protected virtual void HandleException(Exception ex)
    {
      if (_timeIntervalMetricJob == null)
      {
        return;
      }

      // With the key Feed the metric key is Feed-Exception; with a null or empty key it is just
      // Exception.
      StringBuilder sb = new StringBuilder(_timeIntervalKey ?? string.Empty);
      sb.AppendFormat("{0}{1}", (0 < sb.Length) ? "-" : string.Empty, TimeIntervalKeySuffixException);

      // Records the failure stamped with the request's start time, with a value of 0 and the
      // success flag false.
      _timeIntervalMetricJob.AddMetric(sb.ToString(), _startRequestTimeUtc, 0, false, 0);
    }

    /// <summary>
    /// Returns true only when the response arrived without error and ValidateResponseData accepted
    /// it; every failure path logs, calls HandleException and returns false.
    /// </summary>
    protected virtual bool DoWebRequest()
    {
      bool isRunning = true;
      ILogger log = Log;

      string url = GetNextWebRequestUrl();
      int timeoutMSec = TimeoutMSec;
      try
      {
        // Must run first: it clears the previous request's exception, data and event signal, and
        // stamps the start time.
        Clear();

        _webRequest = (HttpWebRequest)WebRequest.Create(url);
        _webRequest.Timeout = timeoutMSec;
        _webRequest.ReadWriteTimeout = timeoutMSec;

        // Stored before PrepareWebRequest, which chooses GET or POST from it.
        _postData = AcquirePostData();

        PrepareWebRequest();

        // In async mode a POST body was written by RequestCallback, which may have recorded an
        // exception; if so the response is never requested and the else branch below reports it.
        if (!_isAsync)
        {
          _webResponse = (HttpWebResponse)_webRequest.GetResponse();
          GetResponseData();
        }
        else if (_asyncException == null)
        {
          if (_memoryStream != null)
          {
            _memoryStream.Close();
          }

          // A fresh stream for each request, because ResponseReadCallback closes it after copying
          // the body out.
          _memoryStream = new MemoryStream(_responseBufferSize);

          // ResponseCallback and ResponseReadCallback carry out the rest of the exchange and
          // signal _eventAsync once the body is complete or an error is recorded.
          _webRequest.BeginGetResponse(ResponseCallback, this);
          // On timeout the request is aborted and the callbacks are given time to finish, so a
          // later request on the same instance does not see them.
          if (!_eventAsync.WaitOne(timeoutMSec))
          {
            _webRequest.Abort();
            _eventAsync.WaitOne(timeoutMSec);
            throw new WebException("The async-response timed out.", WebExceptionStatus.Timeout);
          }
        }
        // In synchronous mode this is still null from Clear, so the body read by GetResponseData
        // is validated.
        if (_asyncException == null)
        {
          isRunning = ValidateResponseData(_responseData);
        }
        else
        {
          if (log != null)
          {
            log.Warn(
                     "{0}.DoWebRequest - {1} - url=\"{2}\", message=\"{3}\"\r\n{4}",
                     GetType().Name,
                     _asyncException.GetType().Name,
                     url,
                     _asyncException.Message,
                     _asyncException.StackTrace);
          }

          // Callback exceptions are not rethrown, so they are reported here rather than by the
          // catch blocks.
          HandleException(_asyncException);

          isRunning = false;
        }

        return isRunning;
      }
      catch (WebException webException)
      {
        if (log != null)
        {
          log.Warn(
                   "{0}.DoWebRequest - WebException - url=\"{1}\", status={2}, message=\"{3}\"",
                   GetType().Name,
                   url,
                   webException.Status,
                   webException.Message);
        }

        HandleException(webException);

        isRunning = false;
        return isRunning;
      }
      catch (Exception ex)
      {
        if (log != null)
        {
          log.Warn(
                   "{0}.DoWebRequest - {1} - url=\"{2}\", message=\"{3}\"\r\n{4}",
                   GetType().Name,
                   ex.GetType().Name,
                   url,
                   ex.Message,
                   ex.StackTrace);
        }

        HandleException(ex);

        isRunning = false;
        return isRunning;
      }
      finally
      {
        // Closing the response can itself throw; that is swallowed so it cannot replace the
        // method's return value or exception.
        try
        {
          if (_webResponse != null)
          {
            _webResponse.Close();
            _webResponse = null;
          }
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Records 1 for success or 2 for failure under the job's key, plus the caller's averaging
    /// counter; nothing is recorded before Initialize.
    /// </summary>
    protected virtual void AddMetric(DateTime utcTimestamp, bool isSuccess, long counterForAveraging)
    {
      if (_timeIntervalMetricJob == null)
      {
        return;
      }

      _timeIntervalMetricJob.AddMetric(_timeIntervalKey,
                                       utcTimestamp,
                                       (isSuccess) ? 1 : 2,
                                       isSuccess,
                                       counterForAveraging);
    }

    /// <summary>
    /// Must run after _postData is set and before the response is requested, because a POST body
    /// has to be written first.
    /// </summary>
    protected virtual void PrepareWebRequest()
    {
      if ((_postData == null) || (_postData.Length == 0))
      {
        _webRequest.Method = "GET";
      }
      else
      {
        _webRequest.ContentLength = _postData.Length;
        _webRequest.ContentType = "application/x-www-form-urlencoded";
        _webRequest.Method = "POST";

        if (!_isAsync)
        {
          _requestStream = _webRequest.GetRequestStream();
          _requestStream.Write(_postData, 0, _postData.Length);
          _requestStream.Close();
        }
        else
        {
          // Waits for RequestCallback's signal; a timeout here throws without aborting the
          // request.
          _webRequest.BeginGetRequestStream(RequestCallback, this);
          if (!_eventAsync.WaitOne(TimeoutMSec))
          {
            throw new WebException("The async-request timed out.", WebExceptionStatus.Timeout);
          }
        }
      }
    }

    /// <summary>
    /// On failure it keeps only the first exception, and it always sets the event so the wait in
    /// PrepareWebRequest ends.
    /// </summary>
    protected virtual void RequestCallback(IAsyncResult ar)
    {
      try
      {
        _requestStream = _webRequest.EndGetRequestStream(ar);
        _requestStream.Write(_postData, 0, _postData.Length);
        _requestStream.Close();
      }
      catch (Exception ex)
      {
        if (_asyncException == null)
        {
          _asyncException = ex;
        }
      }

      _eventAsync.Set();
    }

    /// <summary>
    /// On success the event is not set here; the read chain started by BeginRead sets it once the
    /// body ends. Only a failure signals directly.
    /// </summary>
    protected virtual void ResponseCallback(IAsyncResult ar)
    {
      try
      {
        _webResponse = (HttpWebResponse)_webRequest.EndGetResponse(ar);
        Stream responseStream = _webResponse.GetResponseStream();
        responseStream.BeginRead(_responseBuffer, 0, _responseBuffer.Length, ResponseReadCallback, this);
      }
      catch (Exception ex)
      {
        if (_asyncException == null)
        {
          _asyncException = ex;
        }

        _eventAsync.Set();
      }
    }

    /// <summary>
    /// Appends each chunk and starts the next read until EndRead returns 0. With the default
    /// 8096-byte buffer, a 20000-byte body could arrive as 8096, 8096 and 3808 bytes; the read that
    /// returns 0 then copies all 20000 bytes into _responseData and signals.
    /// </summary>
    protected virtual void ResponseReadCallback(IAsyncResult ar)
    {
      try
      {
        Stream responseStream = _webResponse.GetResponseStream();
        int responseCount = responseStream.EndRead(ar);
        if (0 < responseCount)
        {
          _memoryStream.Write(_responseBuffer, 0, responseCount);
          responseStream.BeginRead(_responseBuffer, 0, _responseBuffer.Length, ResponseReadCallback, this);
        }
        else
        {
          _responseData = _memoryStream.ToArray();
          _memoryStream.Close();
          _eventAsync.Set();
        }
      }
      catch (Exception ex)
      {
        if (_asyncException == null)
        {
          _asyncException = ex;
        }

        // The partial body is discarded, and _responseData stays null.
        _memoryStream.Close();
        _eventAsync.Set();
      }
    }

    /// <summary>
    /// The synchronous counterpart of the read callbacks: it drains the response stream until Read
    /// returns 0 and stores the whole body in _responseData.
    /// </summary>
    protected virtual void GetResponseData()
    {
      int responseCount = 0;

      Stream responseStream = _webResponse.GetResponseStream();

      if (_memoryStream != null)
      {
        _memoryStream.Close();
      }

      // The new stream is also assigned to the field, and the using block disposes it after the
      // copy.
      using (MemoryStream memoryStream = _memoryStream = new MemoryStream(_responseBufferSize))
      {
        while (true)
        {
          responseCount = responseStream.Read(_responseBuffer, 0, _responseBuffer.Length);
          if (responseCount <= 0)
          {
            break;
          }

          _memoryStream.Write(_responseBuffer, 0, responseCount);
        }

        _responseData = _memoryStream.ToArray();
        _memoryStream.Close();
      }
    }

    /// <summary>
    /// Resetting the event discards any stale signal left by an earlier request, so the next wait
    /// cannot end early.
    /// </summary>
    protected virtual void Clear()
    {
      _asyncException = null;
      _eventAsync.Reset();
      _postData = null;
      _responseData = null;
      _webResponse = null;
      _startRequestTimeUtc = DateTime.UtcNow;
      // Starts the timer behind CurrentRequestTimeSpanMSec.
      _stopWatch.Start();
    }
  }
}
