/*
 * Sends each request through a WinHttp object instead of HttpWebRequest. It reuses the base job's
 * loop and its Clear, AcquirePostData, ValidateResponseData and HandleException steps. When
 * RequestOverride is set, the request goes to that delegate instead, which receives the URL,
 * headers, method name and body and returns the response bytes.
 */
using System;
using System.Globalization;
using System.Net;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
  public abstract class BaseWinHttpWebRequestJob : BaseWebRequestJob
  {
    private WinHttp _winHttp = new WinHttp();

    /// <summary>
    /// When true, DoWebRequest passes no logger to WinHttp and writes no warnings.
    /// </summary>
    protected bool NoLogging { get; set; }

    protected WinHttp WinHttpObject
    {
      get { return _winHttp; }
    }

    protected bool IgnoreSslFailures { get; set; }

    protected BaseWinHttpWebRequestJob(string timeIntervalKey, string serverUrl)
      : base(timeIntervalKey, serverUrl)
    {
    }

    /// <summary>
    /// The bytes it returns are not passed to ValidateResponseData, so an override call counts as a
    /// running request unless it throws.
    /// </summary>
    public Func<string, string, string, byte[], byte[]> RequestOverride { get; set; }

    protected override bool DoWebRequest()
    {
      bool isRunning = true;
      ILogger log = NoLogging ? null : Log;

      string url = GetNextWebRequestUrl();
      string webRequestHeaders;
      byte[] responseData = null;
      try
      {
        Clear();

        webRequestHeaders = GetNextWebRequestHeaders();

        PostData = AcquirePostData();

        // Becomes null when the job's logger is not a Logger.
        _winHttp.Log = log as Logger;
        WinHttpMethod? winHttpMethod = HttpMethod;
        // A null HttpMethod passes a null method name to WinHttp or to the override.
        string httpMethod = winHttpMethod != null ? WinHttp.WinHttpMethodToString(winHttpMethod.Value) : null;
        if (RequestOverride == null)
        {
          isRunning = _winHttp.Run(url, webRequestHeaders, httpMethod, PostData, WinHttpAuthScheme.None, null, null, false, IgnoreSslFailures);

          if (isRunning)
          {
            responseData = _winHttp.ResponseDataDecompressed;
            isRunning = ValidateResponseData(responseData);
          }
          else
          {
            // A failed Run is turned into a WebException carrying WinHttp's error details, so the
            // catch below logs it and counts it.
            throw new WebException(string.Format(
                                                 CultureInfo.InvariantCulture,
                                                 "WinHttp - error={0}, windows_error={1}, last_method={2}",
                                                 _winHttp.ErrorCode,
                                                 _winHttp.LastError,
                                                 _winHttp.LastErrorMethod));
          }
        }
        else
        {
          responseData = RequestOverride(url, webRequestHeaders, httpMethod, PostData);
        }

        return isRunning;
      }
      catch (WebException webException)
      {
        if (log != null)
        {
          log.Warn(
                   "{0}.DoWebRequest - WebException - {1}url=\"{2}\", message=\"{3}\"",
                   GetType().Name,
                   GetJobDetails(),
                   url,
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
                   "{0}.DoWebRequest - {1} - {2}url=\"{3}\", message=\"{4}\"\r\n{5}",
                   GetType().Name,
                   GetJobDetails(),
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
        try
        {
          // Runs after every request, whatever the outcome; errors from closing are swallowed.
          _winHttp.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    protected virtual string GetNextWebRequestHeaders()
    {
      return null;
    }

    /// <summary>
    /// Placed directly before url= in the log lines, with no separator added.
    /// </summary>
    protected virtual string GetJobDetails()
    {
      return string.Empty;
    }

    protected virtual WinHttpMethod? HttpMethod => null;
  }
}
