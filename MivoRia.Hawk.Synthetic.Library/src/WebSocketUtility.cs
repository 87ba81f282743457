/*
 * Runs a scripted WebSocket synthetic test one step item at a time and records timings, transfers
 * and errors into a linked chain of per-step results. PumpWebSocketTransaction reads the
 * transaction's current step and item, creates a results node on each step's first item, sends the
 * verb to the connect, pause, send, ping or assert method, and then advances the item and step
 * indices. RunWebSocketTransaction repeats that until it returns false. WebSocket callbacks write
 * handshake metrics, message items, close codes and errors into _currentWebSocketData, and a
 * received message signals _webSocketWaitDone so a send can wait for its reply. A per-step
 * stopwatch supplies every time offset, and waits are cut to the remaining step and transaction
 * budgets.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using WebSocketSharp;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using Logger = MivoRia.Common.Core.Log.Logger;

namespace MivoRia.Hawk.Synthetic.Library
{
  /// <summary>
  /// Holds state for one transaction run: the open socket, the current and previous result nodes,
  /// and the current step and item. Its methods assume they are called in the order
  /// PumpWebSocketTransaction uses.
  /// </summary>
  public class WebSocketUtility
  {
    #region Class members

    /// <summary>
    /// Default time a send waits for a reply. DoWebSocketSend also compares against it to tell a
    /// reply timeout from a budget timeout.
    /// </summary>
    private const int DefaultAndWaitMSec = 3000;
    /// <summary>
    /// onErrorFunc passes error messages to HandleHandshakeError, which matches them against this
    /// prefix and stores the text after it as the error message.
    /// </summary>
    private const string HandshakeErrorPrefix = "An error has occurred while connecting: ";
    /// <summary>
    /// Exact text, after trimming, that onErrorFunc treats as a harmless repeat close and ignores.
    /// </summary>
    private const string ConnectionClosingErrorMessage = "An error has occurred in closing the connection.";
    private WebSocket _webSocket;
    private SyntheticNodeWebSocketTestResultsData _rootWebSocketResultsData;
    /// <summary>
    /// Result node for the step now running. A new one is created at the first item of each step,
    /// and the previous one links to it through NextStep.
    /// </summary>
    private SyntheticNodeWebSocketTestResultsData _currentWebSocketResultsData;
    /// <summary>
    /// Stays null during the first step, which SetCurrentStepInitialMetrics uses to skip copying
    /// the address.
    /// </summary>
    private SyntheticNodeWebSocketTestResultsData _prevWebSocketResultsData;
    /// <summary>
    /// The WebSocket data of the current result node. OnConnectFunc moves it to a new redirection
    /// node for each redirect hop, so later message items attach to the last hop.
    /// </summary>
    private WebSocketData _currentWebSocketData;
    private StopWatch _stopWatch;
    private SyntheticNodeTest _test;
    private SyntheticTransaction _transaction;
    private SyntheticTransactionStep _currentTransactionStep;
    private SyntheticTransactionStepItem _currentTransactionStepItem;
    /// <summary>
    /// Reset before each send and set by OnMessageFunc on any received frame. DoWebSocketSend waits
    /// on it for a reply.
    /// </summary>
    private ManualResetEvent _webSocketWaitDone = new ManualResetEvent(false);
    /// <summary>
    /// Used only as a timed sleep by DoWebSocketPause.
    /// </summary>
    private AutoResetEvent _webSocketPauseEvent = new AutoResetEvent(false);
    private int _maxStepTimeSec;
    /// <summary>
    /// Whole-transaction budget in milliseconds, checked against the root node's total by
    /// ValidateTotalTransactionTime.
    /// </summary>
    private int _maxTransactionTimeMSec;
    /// <summary>
    /// Guards reads of _stopWatch so the pump and the WebSocket callbacks take elapsed time under
    /// the same lock.
    /// </summary>
    private object _lockSpan;
    /// <summary>
    /// Limits used for ping wait times. DefaultInt supplies the socket's WaitTime at connect, and
    /// Validate adjusts a ping parameter.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits PingWaitTimeMsecLimits = new ConfigParameterIntegerLimits(2000, 50, 20000); // 20 seconds

    /// <summary>
    /// Set by any recorded error and never cleared. It ends the pump loop and makes later Do
    /// methods report failure.
    /// </summary>
    private bool _isError;
    private Logger _log;
    #endregion

    #region Constructors
    /// <summary>
    /// The transaction budget is the larger of the step limit and steps times the test limit, in
    /// milliseconds. For example, a 30 s step limit, 3 steps and a 20 s test limit give Max(30, 60)
    /// * 1000 = 60000 ms.
    /// </summary>
    public WebSocketUtility(SyntheticTransaction transaction, SyntheticNodeTest test, Logger log)
    {
      _test = test;
      _transaction = transaction;
      _log = log;
      _stopWatch = new StopWatch();
      _lockSpan = new object();
      _maxStepTimeSec = SyntheticNodeUtility.GetMaxTransactionStepTimeSec(_test);
      _maxTransactionTimeMSec = Math.Max(_maxStepTimeSec, _transaction.CountSteps * SyntheticNodeUtility.GetMaxTestTimeSec(_test)) * 1000;
    }
    #endregion

    #region Properties
    public SyntheticNodeWebSocketTestResultsData RootWebSocketResultsData
    {
      get { return _rootWebSocketResultsData; }
    }

    /// <summary>
    /// Milliseconds elapsed on the current step's stopwatch. SetCurrentStepInitialMetrics replaces
    /// the stopwatch for every step, so this value is relative to the step, not the transaction.
    /// </summary>
    private int StopWatchSpanOffset
    {
      get
      {
        lock (_lockSpan)
        {
          int ret = (int)_stopWatch.SpanMSec;
          return ret;
        }
      }
    }
    #endregion

    /// <summary>
    /// Maps the format parameter, ignoring case, so "HEX" gives Hex and "base64" gives Base64.
    /// Null, empty or any other text such as "utf8" falls back to Text.
    /// </summary>
    internal AvailableTextFormatType ConvertFormatTypeStringParameterToEnum(string param)
    {
      if (string.IsNullOrEmpty(param))
      {
        return AvailableTextFormatType.Text;
      }
      switch (param.ToLowerInvariant())
      {
        case "hex": return AvailableTextFormatType.Hex;
        case "base64": return AvailableTextFormatType.Base64;
        default: return AvailableTextFormatType.Text;
      }
    }
    /// <summary>
    /// Caches the step and item the transaction currently points at. It must run before any Do
    /// method, because they all read these fields.
    /// </summary>
    internal void AssignCurrentTransactionStepAndItem()
    {
      _currentTransactionStep = _transaction.CurrentStep;
      _currentTransactionStepItem = _currentTransactionStep.CurrentItem;
    }
    /// <summary>
    /// The order matters. The result node must exist before test members and metrics are assigned,
    /// and _currentWebSocketData is repointed last so callbacks write into the new step.
    /// </summary>
    internal void DoMakeNewStep(bool isFirstStep)
    {
      if (isFirstStep==false)
      {
        CreateNextStepResultsData();
      }
      else
      {
        CreateInitialResultsData();
      }
      _currentWebSocketResultsData.AssignSyntheticNodeTestMembers(_test, isFirstStep, DateTime.UtcNow);
      SetCurrentStepInitialMetrics();
      _currentWebSocketData = _currentWebSocketResultsData.WebSocket;
    }
    /// <summary>
    /// The first node also becomes the root. ValidateTotalTransactionTime and
    /// RootWebSocketResultsData read the root for the whole run.
    /// </summary>
    internal void CreateInitialResultsData()
    {
      _currentWebSocketResultsData = new SyntheticNodeWebSocketTestResultsData(true);
      _rootWebSocketResultsData = _currentWebSocketResultsData;
    }

    /// <summary>
    /// Chains the new node after the previous one and starts it where the previous step ended. For
    /// example, a previous step starting at 0 with a span of 1500 ms makes this step start at 1500.
    /// </summary>
    internal void CreateNextStepResultsData()
    {
      _prevWebSocketResultsData = _currentWebSocketResultsData;
      _currentWebSocketResultsData = new SyntheticNodeWebSocketTestResultsData(true);
      _prevWebSocketResultsData.NextStep = _currentWebSocketResultsData;
      var dataPrev = _prevWebSocketResultsData.WebSocket;
      _currentWebSocketResultsData.WebSocket.StartTimeMSec = dataPrev.StartTimeMSec + dataPrev.SpanMSec;
    }

    /// <summary>
    /// Starts a fresh stopwatch, so all later offsets and waits count from this step's start.
    /// </summary>
    internal void SetCurrentStepInitialMetrics()
    {
      _stopWatch = new StopWatch();
      _stopWatch.Start();
      _currentWebSocketResultsData.StepName = _currentTransactionStep.StepName;
      var prevData = _prevWebSocketResultsData;
      // A step that does not open a new socket reuses the previous step's resolved address,
      // because no DNS lookup happens for it.
      if (prevData != null && _transaction.CurrentStep.CurrentItem.VerbSelenium != SeleniumVerb.WebSocketOpen)
      {
        _currentWebSocketResultsData.WebSocket.Address = prevData.Address;
      }
    }

    #region WebSocket Callbacks
    /// <summary>
    /// Copies handshake timings, status code and header blocks into the current data. For each
    /// redirect, it creates a linked Redirection node, moves _currentWebSocketData onto it, and
    /// repeats with the redirect's arguments until no further redirection is reported.
    /// </summary>
    private void OnConnectFunc(object sender, ConnectEventArgs e)
    {
      //This callback can be repeated if initial response is a redirect.
      while (true)
      {
        StringBuilder sb = new StringBuilder();
        _currentWebSocketData.ConnectTimeMSec = e._tcpConnectTimeMS;
        _currentWebSocketData.SslTimeMSec = e._sslTimeMS;
        _currentWebSocketData.HandshakeTimeMSec = e._wsHandshakeTimeMS;
        _currentWebSocketData.HttpReturnCode = e._returnCode;
        var requestHeaders = e._requestHeaders;
        if (requestHeaders != null)
        {
          foreach (string key in requestHeaders)
          {
            // Each header is written as "Name: value" followed by CRLF.
            sb.Append(string.Format("{0}: {1}{2}", key, requestHeaders[key], "\r\n"));
          }
          _currentWebSocketData.RequestHeaders = sb.ToString();
        }
        sb = new StringBuilder();
        var responseHeaders = e._responseHeaders;
        if (responseHeaders != null)
        {
          foreach (string key in responseHeaders)
          {
            sb.Append(string.Format("{0}: {1}{2}", key, responseHeaders[key], "\r\n"));
          }
          _currentWebSocketData.ResponseHeaders = sb.ToString();
        }
        if (e._redirection!=null)
        {
          _currentWebSocketData.Redirection = new WebSocketData();
          _currentWebSocketData = _currentWebSocketData.Redirection;
          e = e._redirection;
        }
        else
        {
          break;
        }
      }
    }

    /// <summary>
    /// Records each text, binary, ping or pong frame as a data item and ignores all other opcodes.
    /// </summary>
    private void OnMessageFunc(object sender, MessageEventArgs e)
    {
      int headerBytes = (int)e.HeaderBytes;
      int payloadBytes = (int)e.PayloadBytes;
      int spanMSec = e.SpanMSec;
      // Converts the frame's duration into a start offset within the step. For example, 1200 ms
      // elapsed on the stopwatch and a 200 ms frame give a start of 1000.
      int spanMSecBegin = StopWatchSpanOffset - e.SpanMSec;
      string transferData = null; byte[] transferDataBinary = null;
      WebSocketDataItem.TransferType transferType = e.IsSend ? WebSocketDataItem.TransferType.Send : WebSocketDataItem.TransferType.Receive;
      if (e.Type != Opcode.Text && e.Type != Opcode.Binary && e.Type != Opcode.Ping && e.Type != Opcode.Pong)
      {
        return;
      }
      if (e.Type != Opcode.Text && e.Type != Opcode.Binary && e.Type != Opcode.Ping && e.Type != Opcode.Pong)
      {
        return;
      }
      // Text frames fill only TransferData and binary frames fill only TransferDataBinary.
      // DoWebSocketAssertData depends on this split when it picks a format. Pings and pongs get
      // their own transfer types.
      switch (e.Type)
      {
        case Opcode.Text:
          transferData = e.Data; break;
        case Opcode.Binary:
          transferDataBinary = e.RawData; break;
        case Opcode.Ping:
          transferType = WebSocketDataItem.TransferType.OutgoingPing; transferData = e.Data; break;
        case Opcode.Pong:
          transferType = WebSocketDataItem.TransferType.IncomingPong; transferData = e.Data; break;
      }
      WebSocketDataItem item = new WebSocketDataItem(
        spanMSecBegin,
        spanMSec,
        payloadBytes,
        transferType,
        (ushort)headerBytes
      )
      {
        TransferData = transferData,
        TransferDataBinary = transferDataBinary
      };
      _currentWebSocketData.Add(item);
      // A send or ping the library reports as unsuccessful fails the step.
      if (e.IsSend || e.Type == Opcode.Ping)
      {
        if (e.IsSendOrPingSuccess == false)
        {
          SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed,
            _currentTransactionStepItem);
        }
      }

      // Any frame that is not a send, including a pong, releases a send that is waiting for a
      // reply.
      if (!e.IsSend)
      {
        _webSocketWaitDone.Set();
      }
    }

    /// <summary>
    /// Turns library errors into error codes: WebSocket exceptions by redirect flag or close code,
    /// socket exceptions by socket error, and other errors by handshake message or as unknown.
    /// </summary>
    private void onErrorFunc(object sender, ErrorEventArgs e)
    {
      // A repeat close attempt reports no exception and this exact message. It is logged and does
      // not fail the test.
      if (e.Exception==null &&
          string.IsNullOrEmpty(e.Message) == false && 
          ConnectionClosingErrorMessage == e.Message.Trim())
      {
        LoggerSingleton.Log?.Info("An attempt was made to close the websocket that was already in closing or closed state.");
        return;
      }
      _isError = true;

      if (e.Exception is WebSocketException)
      {
        var ex = e.Exception as WebSocketException;
        if (ex.IsTooManyRedirects == true)
        {
          SetWebSocketError(AvailableWebSocketErrorCode.WebSocketInvalidRedirect, _currentTransactionStepItem);
        }
        else
        {
          switch (ex.Code)
          {
            case CloseStatusCode.TlsHandshakeFailure:
              SetWebSocketError(AvailableWebSocketErrorCode.WebSocketTlsError, _currentTransactionStepItem);
              break;
            default:
              LoggerSingleton.Log?.Info(e.Exception,
                string.Format(": Code: {0} ({1}) Message:{2}",
                (int)ex.Code,
                Enum.GetName(typeof(CloseStatusCode), ex.Code),
                ex.Message));
              _currentWebSocketResultsData.ErrorMessage = String.Format("Websocket Error Code: {0} ({1}) Message:{2}",
                (int)ex.Code, Enum.GetName(typeof(CloseStatusCode), ex.Code), ex.Message);
              SetWebSocketError(AvailableWebSocketErrorCode.WebSocketError, _currentTransactionStepItem);
              break;
          }
          // The library's close code is stored as the numeric close status for every non-redirect
          // WebSocket exception, including the TLS case.
          _currentWebSocketData.CloseStatusCode = (ushort)((int)ex.Code);
        }
      }
      else if (e.Exception is SocketException)
      {
        var ex = e.Exception as SocketException;
        switch (ex.SocketErrorCode)
        {
          case SocketError.ConnectionRefused:
            SetWebSocketError(AvailableWebSocketErrorCode.WebSocketConnectResetOrRefused, _currentTransactionStepItem);
            break;
          case SocketError.NetworkUnreachable:
          case SocketError.NetworkDown:
            SetWebSocketError(AvailableWebSocketErrorCode.WebSocketReplyNotReceived, _currentTransactionStepItem);
            break;
          default:
            SetWebSocketError(AvailableWebSocketErrorCode.WebSocketError, _currentTransactionStepItem);
            break;
        }
      }
      else
      {
        bool handShakeErr = HandleHandshakeError(e.Exception, e.Message);
        if (handShakeErr == false)
        {
          LoggerSingleton.Log?.Info(e.Exception, "Unknown Websocket onError: " + e.Message);
          SetWebSocketError(AvailableWebSocketErrorCode.WebSocketUnknownError, _currentTransactionStepItem);
          _currentWebSocketData.CloseStatusCode = (ushort)CloseStatusCode.Abnormal;
        }
        //When handshake error occurs there's already a clear indication of a TLS error; no further refinements needed
      }
    }

    /// <summary>
    /// Keeps the close code the library reports, replacing any code onErrorFunc stored earlier.
    /// </summary>
    private void OnClose(object sender, CloseEventArgs e)
    {
      _currentWebSocketData.CloseStatusCode = e.Code;
    }

    #endregion

    #region Websocket Test steps
    /// <summary>
    /// Creates the socket from the URL parameter, resolves the host, registers callbacks, applies
    /// header overrides and connects. It returns false for a bad URL, a DNS failure, or any error
    /// recorded by the time Connect returns.
    /// </summary>
    internal bool DoWebSocketConnectAndRecordMetrics(SyntheticTransactionStepItem item)
    {
      try
      {
        _webSocket = new WebSocket(item.FirstParameter);
        _webSocket.MaxRedirects = WinHttp.MaxRedirects;
      }
      catch (System.Exception)
      { //Malformed URL
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketInvalidUrl, item);
        return false;
      }

      // This stopwatch is the step's own stopwatch, so DnsTimeMSec is measured from the start of
      // the step.
      _stopWatch.Start();
      IPAddress ipAddress;
      var uri = _webSocket.Url;
      string host = uri.Host;
      string pathQuery = uri.PathAndQuery ?? String.Empty;
      _currentWebSocketData.Name = uri.ToString();

      // DNS is looked up only when the host is not an IP literal and the path and query are not
      // empty. The first address returned is kept.
      if (pathQuery.Length >= 1 && IPAddress.TryParse(host, out ipAddress) == false)
      {
        try
        {
          ipAddress = Dns.GetHostEntry(host).AddressList[0];
          _currentWebSocketData.Address = ipAddress;
        }
        catch (System.Exception)
        {
          SetWebSocketError(AvailableWebSocketErrorCode.WebSocketDnsFailure, item);
        }
        finally
        {
          // DnsTimeMSec is written in finally, so it is recorded even when the lookup fails.
          _currentWebSocketData.DnsTimeMSec = (int)_stopWatch.SpanMSec;
        }
      }
      if (_isError == true)
      {//If there is DNS error, there is no point in continuing further
        return false;
      }

      _webSocket.OnClose += OnClose;
      _webSocket.OnError += onErrorFunc;
      _webSocket.OnMessage += OnMessageFunc;
      _webSocket.OnConnect += OnConnectFunc;

      //PING responses are to be considered unsuccessful if no response within this duration
      _webSocket.WaitTime = TimeSpan.FromMilliseconds(PingWaitTimeMsecLimits.DefaultInt);

      // Find and set the header overrides that were passed.
      string requestHeaders = _currentTransactionStep.GetRequestHeaders();
      if (string.IsNullOrEmpty(requestHeaders))
      {
        _webSocket.HeaderOverrides = null;
      }
      else
      {
        // Splitting on the character array breaks at each CR and each LF separately, so a CRLF
        // pair leaves an empty entry between the two headers.
        string[] items = requestHeaders.Split("\r\n".ToCharArray());
        _webSocket.HeaderOverrides = items;
      }
      _webSocket.Connect();
      return !_isError;
    }
    /// <summary>
    /// A numeric parameter is passed through the limits' Validate. A missing, non-numeric or zero
    /// parameter sends null, which leaves the wait to the socket's WaitTime. The ping result is
    /// also checked in OnMessageFunc.
    /// </summary>
    internal bool DoWebSocketPing(SyntheticTransactionStepItem item)
    {
      int ping = 0;
      if (item.FirstParameter!=null && int.TryParse(item.FirstParameter, out ping))
      {
        ping = PingWaitTimeMsecLimits.Validate(ping);
      }
      bool ret = _webSocket.Ping((ping==0)?((int?)null):ping);
      return ret;
    }
    /// <summary>
    /// Sends the first parameter as text, or decodes it as hex or base64 bytes when the second
    /// parameter says so. It then waits for a reply when the verb asks for one or when the next
    /// item asserts on received data.
    /// </summary>
    internal bool DoWebSocketSend(SyntheticTransactionStepItem item, bool waitImplicit)
    {
      string data = item.FirstParameter;
      byte[] dataBinary = null;
      int count = data.Length;
      AvailableTextFormatType format = ConvertFormatTypeStringParameterToEnum(item.SecondParameter);
      // For the wait-for-response verb this flag alone forces the wait, which is why the pump
      // passes false for waitImplicit there.
      bool expectResponseFlagged = item.Verb == SyntheticTransactionVerb.WebSocketSendWaitResponse;
      try
      {
        if (format != AvailableTextFormatType.Text)
        {
          dataBinary = SyntheticNodeTest.GetRequestPostDataBytes(format, data, (ILogger)_log, true);
          count = dataBinary.Length;
        }
      }
      catch (System.FormatException)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed, item);
        return false;
      }
      catch (System.Exception)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed, item);
        return false;
      }
      try
      {
        // Reset before sending, so that a frame received earlier cannot satisfy this wait.
        _webSocketWaitDone.Reset();
        if (format == AvailableTextFormatType.Text)
        {
          _webSocket.Send(data);
        }
        else
        {
          _webSocket.Send(dataBinary);
        }
      }
      catch (System.Exception)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed, item);
        _isError = true;
      }
      if (_isError)
      {
        return false;
      }
      if (expectResponseFlagged || waitImplicit)
      {//We need to receive the response for the data within the specified time, failure of which mandates error
        bool gotMessage = true;
        int msWait = GetMillisecondsToWait(DefaultAndWaitMSec);
        // The wait is the default 3000 ms, cut to the remaining budget. For an implicit wait, a
        // timeout is not an error; the following assert decides.
        gotMessage = _webSocketWaitDone.WaitOne(msWait);
        if (gotMessage == false && expectResponseFlagged)
        {
          // A wait shorter than the default means the budget cut it. For example, 1500 ms left
          // gives a transaction timeout, while a full 3000 ms wait with no reply gives reply not
          // received.
          if (msWait < DefaultAndWaitMSec)
          {
            SetWebSocketError(AvailableWebSocketErrorCode.WebSocketTransactionTimedOut, item);
          }
          else
          {
            SetWebSocketError(AvailableWebSocketErrorCode.WebSocketReplyNotReceived, item);
          }
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Passes only when the first extracted parameter equals "true", ignoring case. With no
    /// extracted parameters it returns false without recording an error.
    /// </summary>
    internal bool DoWebSocketAssert(SyntheticTransactionStepItem item)
    {
      bool ret = false;
      if (0 < item.CountParametersExtracted)
      {
        string extractedData = item.FirstParameterExtracted;
        ret = String.Equals(extractedData, "true", System.StringComparison.OrdinalIgnoreCase);
        if (ret == false)
        {
          SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed, item);
        }

      }
      return ret;
    }

    /// <summary>
    /// Matches the item's regex against the most recent received frame of the current data,
    /// rendered in the format named by the second parameter.
    /// </summary>
    internal bool DoWebSocketAssertData(SyntheticTransactionStepItem item)
    {
      if (_currentWebSocketData.HasDataItems==false)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed, item);
      }
      bool ret = true;
      var items = _currentWebSocketData.ListDataItems;
      int idx = items.Count-1;
      WebSocketDataItem targetItem = null;
      WebSocketDataItem dataItem = null;
      // Scans backward and stops at the first Receive item, so sends, pings and pongs after the
      // last reply are skipped.
      for(; idx>=0 && targetItem==null; --idx)
      {
        dataItem = items[idx];
        if(dataItem.TransferTypeValue == WebSocketDataItem.TransferType.Receive)
        {
          targetItem = dataItem;
        }
      }
      if (targetItem == null)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketAssertionFailed, item);
        return false;
      }
      String transferData;
      AvailableTextFormatType format = ConvertFormatTypeStringParameterToEnum(item.SecondParameter);
      // Hex and base64 read the binary payload, and text reads the text payload. Choosing a format
      // that does not fit the frame type gives null and a reply-not-matched error.
      if (format == AvailableTextFormatType.Hex)
      {
        transferData = StringUtility.ConvertByteArrayToHexString(targetItem.TransferDataBinary);
      }
      else if (format == AvailableTextFormatType.Base64)
      {
        transferData = targetItem.TransferDataBinary == null ? null : System.Convert.ToBase64String(targetItem.TransferDataBinary);
      }
      else
      {
        transferData = targetItem.TransferData;
      }
      if (transferData == null)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketReplyNotMatched, item);
        return false;
      }

      var match = item.RegexSearchPattern.Match(transferData);
      if (match.Success == false)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketReplyNotMatched, item);
        ret = false;
      }
      return ret;
    }

    #endregion

    /// <summary>
    /// Sleeps for the item's millisecond parameter, cut to the remaining step and transaction
    /// budgets.
    /// </summary>
    private bool DoWebSocketPause(SyntheticTransactionStepItem item)
    {
      int msWait = 1000;
      int.TryParse(item.FirstParameter, out msWait);
      msWait = GetMillisecondsToWait(msWait);
      _webSocketPauseEvent.WaitOne(msWait);//Simply wait for the specified time
      return true;
    }

    /// <summary>
    /// Returns the smallest of the proposed wait, the step time left and the transaction time left,
    /// floored at 0. For example, with a 30 s step limit, a 90000 ms budget and 28500 ms elapsed, a
    /// proposal of 3000 gives Min(3000, 1500, 61500) = 1500. Once 31000 ms have elapsed, it gives
    /// 0.
    /// </summary>
    private int GetMillisecondsToWait(int proposedMSecWait)
    {
      int ret = Math.Max(0, 
        Math.Min(proposedMSecWait,
              Math.Min(_maxStepTimeSec * 1000 - StopWatchSpanOffset,
                        _maxTransactionTimeMSec - StopWatchSpanOffset)));
      return ret;
    }

    /// <summary>
    /// Adds up SpanMSec starting from _currentWebSocketData and following its Redirection links,
    /// and stores the sum as the step total.
    /// </summary>
    private void AssignCurrentStepTotalTimeFromWebSocketData()
    {
      // Traverse the WS redirect chain.
      // To determine the overall time elapsed during the last requests.
      var curWebSocket = _currentWebSocketData;
      int totalTimeMSec = 0;
      while (curWebSocket != null)
      {
        totalTimeMSec += curWebSocket.SpanMSec;
        curWebSocket = curWebSocket.Redirection;
      }

      _currentWebSocketResultsData.TotalTimeMSec = totalTimeMSec;
    }

    /// <summary>
    /// Closes the step's timing and sends a normal close frame unless the socket is already closing
    /// or closed. It is called on completion by the pump and on error by RunWebSocketTransaction.
    /// </summary>
    internal void EndWebSocketTransaction()
    {
      _currentWebSocketData.SpanMSec = StopWatchSpanOffset;
      AssignCurrentStepTotalTimeFromWebSocketData();
      if (_webSocket!=null && 
          _webSocket.ReadyState != WebSocketState.Closed &&
          _webSocket.ReadyState != WebSocketState.Closing)
      {
        _webSocket.Close(CloseStatusCode.Normal);
      }
    }
    /// <summary>
    /// After an error nothing advances, so the failing item stays current for reporting. On the
    /// last item of a step, it finalizes the span and total and moves to the next step.
    /// </summary>
    private void IncrementTransactionStepItem()
    {
      if (!_isError)
      {
        if (_currentTransactionStep.CurrentStepItemsRemaining > 1)
        {
          _currentTransactionStep.CurrentItemIndex++;
        }
        else
        {
          _currentWebSocketData.SpanMSec = StopWatchSpanOffset;
          _currentWebSocketResultsData.TotalTimeMSec = _currentWebSocketData.SpanMSec;
          IncrementTransactionStep();
        }

      }
    }

    /// <summary>
    /// Runs the step's insight checks on the finished result node before moving the transaction to
    /// the next step.
    /// </summary>
    private void IncrementTransactionStep()
    {
      SyntheticNodeCheckUtility.CheckInsightData(_currentWebSocketResultsData, _test, _currentTransactionStep);
      _transaction.CurrentStepIndex++;
    }

    /// <summary>
    /// Executes one step item per call. It returns false when the transaction completes, the time
    /// budget is exceeded or an error is recorded, and true when another call should follow.
    /// </summary>
    public bool PumpWebSocketTransaction()
    {
      // The root is null before the first step is made, so the budget check is skipped on the
      // first call.
      if (_rootWebSocketResultsData != null && !ValidateTotalTransactionTime())
      {
        return false;
      }
      if (_transaction.IsTransactionComplete == true)
      {
        EndWebSocketTransaction();
        return false;
      }

      byte currentTransactionStepIndex = (byte)_transaction.CurrentStepIndex;
      bool isFirstStep = (currentTransactionStepIndex == 0);

      AssignCurrentTransactionStepAndItem();
      bool isNewStep = (_currentTransactionStep.CurrentItemIndex == 0);

      if (isNewStep == true)
      {// This is triggered only for the first item of the step.
        // Macros for a new step are composed before DoMakeNewStep. At that point
        // _currentWebSocketData still refers to the previous step's data, or is null on the first
        // step.
        SyntheticNodeCheckUtility.ComposeDynamicMacros(null, _currentWebSocketData, _currentTransactionStep, null,
          _currentTransactionStep.ListRequestHeaders, false, null);
      }
      if (_currentTransactionStepItem.HasDynamicMacroUsage)
      {// Triggered for every command that requires dynamic macro composition.
        SyntheticNodeCheckUtility.ComposeDynamicMacros(null, _currentWebSocketData, _currentTransactionStep, null, _currentTransactionStepItem);
      }
      if (isNewStep == true)
      {
        DoMakeNewStep(isFirstStep);
      }
      bool executeCommand = true;
      // Open and pause are identified by their Selenium verb and skip the second dispatch on the
      // transaction verb.
      switch (_currentTransactionStepItem.VerbSelenium)
      {
        case SeleniumVerb.WebSocketOpen: /* aka CONNECT*/
                                         /* open is aka CONNECT but goes along the SELENIUM path */
          DoWebSocketConnectAndRecordMetrics(_currentTransactionStepItem);
          executeCommand = false;
          break;
        case SeleniumVerb.WebSocketPause:
          /* pause is aka PAUSE but goes along the SELENIUM path */
          DoWebSocketPause(_currentTransactionStepItem);
          executeCommand = false;
          break;
      }
      if (executeCommand == true)
      {
        switch (_currentTransactionStepItem.Verb)
        {
          case SyntheticTransactionVerb.WebSocketSend:
            bool waitImplicit = false;
            // Looks one item ahead. When the next item asserts on data, the send waits for a reply
            // without failing on timeout.
            if (_currentTransactionStep.CurrentStepItemsRemaining > 1)
            {
              var nextVerb = _currentTransactionStep.ListItems[_currentTransactionStep.CurrentItemIndex + 1];
              if (nextVerb.Verb == SyntheticTransactionVerb.WebSocketAssertData ||
                  nextVerb.Verb == SyntheticTransactionVerb.WebSocketAssertDataNot ||
                  nextVerb.Verb == SyntheticTransactionVerb.WebSocketAssertNot)
              {
                waitImplicit = true;
              }
            }
            DoWebSocketSend(_currentTransactionStepItem, waitImplicit);
            break;
          case SyntheticTransactionVerb.WebSocketSendWaitResponse: /* always wait for response */
            DoWebSocketSend(_currentTransactionStepItem, false);
            break;
          case SyntheticTransactionVerb.WebSocketPing: /* verb is PING but goes along the WS path */
            DoWebSocketPing(_currentTransactionStepItem);
            break;
          case SyntheticTransactionVerb.WebSocketAssertData: /* verb is ASSERTDATA but goes along the WS path */
            DoWebSocketAssertData(_currentTransactionStepItem);
            break;
          case SyntheticTransactionVerb.WebSocketAssert: /* verb is ASSERT but goes along the WS path */
            DoWebSocketAssert(_currentTransactionStepItem);
            break;
          default:
            break;
        }
      }
      if (ValidateTotalTransactionTime() == false)
      {
        return false;
      }
      // Advances only after the budget check passes, because a timeout there returns before the
      // indices move.
      IncrementTransactionStepItem();

      return !_isError;
    }
    /// <summary>
    /// Repeats the pump until it stops. On success the pump has already ended the transaction, so
    /// only the error path closes the socket here.
    /// </summary>
    public bool RunWebSocketTransaction()
    {
      do
      {
      }while (PumpWebSocketTransaction());
      if (_isError)
      {
        EndWebSocketTransaction();
      }
      return !_isError;
    }

    private void SetWebSocketError(AvailableWebSocketErrorCode errorCode, SyntheticTransactionStepItem item)
    {
      SetWebSocketError(errorCode, item.ToString());
    }

    /// <summary>
    /// The error code is overwritten on each call, so the last error wins. The failing command is
    /// recorded only once, keeping the first one.
    /// </summary>
    private void SetWebSocketError(AvailableWebSocketErrorCode errorCode, string command = null)
    {
      _currentWebSocketData.ErrorCode = errorCode;
      if (!string.IsNullOrEmpty(command) && string.IsNullOrEmpty(_currentWebSocketResultsData.TransactionCommandFailure))
      {
        _currentWebSocketResultsData.TransactionCommandFailure = command;
      }
      _isError = true;
    }
    /// <summary>
    /// Compares the root node's transaction total against the budget set in the constructor and
    /// marks a transaction timeout when it is exceeded.
    /// </summary>
    private bool ValidateTotalTransactionTime()
    {
      bool ret = true;
      if (_rootWebSocketResultsData.TotalTimeMSecTransaction > _maxTransactionTimeMSec)
      {
        SetWebSocketError(AvailableWebSocketErrorCode.WebSocketTransactionTimedOut, _currentTransactionStepItem);
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Returns true when the message carries the handshake prefix. In that case it stores any text
    /// after the prefix as the error message and records a generic WebSocket error.
    /// </summary>
    private bool HandleHandshakeError(Exception e, string msg)
    {
      bool ret = false;
      if (string.IsNullOrEmpty(msg) == false)
      {
        if (msg.StartsWith(HandshakeErrorPrefix, StringComparison.Ordinal))
        {
          LoggerSingleton.Log?.Info("Websocketsharp error message: " + msg);
          var trimmedErrorMsg = msg.Substring(HandshakeErrorPrefix.Length);
          if (string.IsNullOrEmpty(trimmedErrorMsg) == false)
          {
            _currentWebSocketResultsData.ErrorMessage = trimmedErrorMsg;
          }
          SetWebSocketError(AvailableWebSocketErrorCode.WebSocketError, _currentTransactionStepItem);
          ret = true;
        }
      }
      return ret;
    }

  }
}
