/*
 * Supplies the request headers for jobs that call the synthetic back-end servers and picks up the
 * activation token the server returns. The identifier header string and the token are static,
 * guarded by one lock, so every job instance sends the same headers. The static constructor loads
 * the stored token and builds the headers. GetNextWebRequestHeaders rebuilds them when the request
 * time enters a new five-minute block, and ValidateResponseData rebuilds them as soon as a
 * response brings a different token.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Globalization;
using System.Net.Http;

namespace MivoRia.Hawk.Synthetic.Library
{
  public abstract class BaseServerWebRequestJob : BaseWinHttpWebRequestJob
  {
    private const string ActivationTokenRegistryKey = "MostRecentSchedulerToken";

    // The node's test-mode state and results flags, shared with the test jobs.
    protected static bool IsInTestMode => BaseJob.IsInTestMode;
    protected static bool IsTestModeQueueEmpty() => BaseJob.IsTestModeQueueEmpty();
    protected static bool GetEmulatedPlusFlag(Results results) => BaseResultsJob.GetEmulatedPlusFlag(results);

    /// <summary>
    /// UTC minute of the last rebuild; starts at 0, so requests in minutes 0 to 4 reuse what the
    /// static constructor built.
    /// </summary>
    private static int _prevUtcMinute;
    private static object _lockHttpHeaderIdentifiers;
    private static string _httpHeaderIdentifiers;
    private static string _httpHeaderActivationToken;

    protected DnsCmdClearCacheJob _dnsCmdClearCacheJob;
    protected SyntheticNodeConfigurationJob _syntheticNodeConfigurationJob;

    private const int MemoizeMinutes = 5;

    // Formats the job details of a result for logging.
    internal static string GetJobDetails(Results result, bool applyTrailingComma = true)
    {
      string rv = string.Empty;
      if (null != result)
      {
        // Instantaneous results have no test id, so they are logged by instantaneous and division
        // ids instead.
        if (!result.IsInstantaneous)
        {
          rv = GetJobDetails(result.TestId, result.MonitorTypeValue, result.ReportTimestamp, applyTrailingComma);
        }
        else
        {
          rv = string.Format(CultureInfo.InvariantCulture, "inst={0}, m={1}, d={2}{3}", result.InstantaneousId, (byte)result.MonitorTypeValue, result.DivisionId, applyTrailingComma ? ", " : string.Empty);
        }
      }

      return rv;
    }

    // Formats the job details of a test for logging.
    internal static string GetJobDetails(long testId, AvailableMonitorType monitorType, DateTime reportTimestamp, bool applyTrailingComma = true)
    {
      return string.Format(CultureInfo.InvariantCulture, "id={0}, m={1}, w={2}{3}", testId, (byte)monitorType, DateTimeUtility.GetString(reportTimestamp), applyTrailingComma ? ", " : string.Empty);
    }

    static BaseServerWebRequestJob()
    {
      _lockHttpHeaderIdentifiers = new object();

      // Any exception here is ignored, so the token can stay null; MemoizeHttpRequestHeaders then
      // falls back to an empty string.
      try
      {
        _httpHeaderActivationToken = SecurityUtility.GetSecuredCredentials(ActivationTokenRegistryKey);
        MemoizeHttpRequestHeaders();
      }
      catch (Exception)
      {
      }
    }

    protected BaseServerWebRequestJob(string timeIntervalKey, string serverUrl)
      : base(timeIntervalKey, serverUrl)
    {
    }

    protected static void MemoizeHttpRequestHeaders()
    {
      _httpHeaderIdentifiers = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeUtility.Format.Compressed, null, doIncludeMachineFingerprint: true);
      _httpHeaderIdentifiers += HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(_httpHeaderActivationToken ?? "", DateTimeUtility.Format.HumanExtended); // NB: _httpHeaderIdentifiers may already have a trailing \r\n.
    }

    // Override _NOT_ making base.HttpRequestParameters against m_httpKeyValuePairRequestParameters here.
    protected override string GetNextWebRequestHeaders()
    {
      string rv = null;
      int utcMinute = StartRequestTimeUtc.Minute;

      // Bound the updating on the MinuteOfHour modulus value.
      lock (_lockHttpHeaderIdentifiers)
      {
        // Compares five-minute blocks rather than minutes: a request at minute 14 (block 2)
        // followed by one at minute 15 (block 3) triggers a rebuild, but 15 then 19 (both block 3)
        // does not.
        if ((utcMinute / MemoizeMinutes) != (_prevUtcMinute / MemoizeMinutes))
        {
          _prevUtcMinute = utcMinute;
          MemoizeHttpRequestHeaders();
        }

        rv = _httpHeaderIdentifiers;
      }

      return rv;
    }

    // Always allow the response to be processed.
    protected override bool ValidateResponseData(byte[] responseData)
    {
      // The schedule subclass calls this through base.ValidateResponseData, so every received
      // response is checked for a new token there.
      UpdateActivationTokenFromResponseHeaders();

      return true;
    }

    protected override void Initialize()
    {
      base.Initialize();

      _dnsCmdClearCacheJob = DnsCmdClearCacheJob.Instance;
      _syntheticNodeConfigurationJob = SyntheticNodeConfigurationJob.Instance;
    }

    protected override void HandleException(Exception ex)
    {
      base.HandleException(ex);

      // The field is set only in Initialize, so before that an exception does not signal a cache
      // clear.
      if (null != _dnsCmdClearCacheJob)
      {
        _dnsCmdClearCacheJob.SignalClearCache();
      }
    }

    // Activation key handler.
    protected void UpdateActivationTokenFromResponseHeaders()
    {
      // CPS Header.
      string statusCode = WinHttpObject.GetResponseHeader("CPS");
      if (null != statusCode)
      {
        // Drops the header name and one separator character, then parses the rest as a status
        // code, which is logged through the exception's message.
        Log?.Warn("CPS Status: " + new ScheduleServerException((AvailableSchedulerStatusCode)int.Parse(statusCode.Substring("CPS".Length + 1).Trim())).Message);
      }

      // NB: The ActivationToken is submitted as a header parameter when invoking the process.
      // NB: The Schedule Server renders a header with the most recent SchedulerToken.
      // This code segment is NOT protected by try-catch.
      string token = WinHttpObject.GetResponseHeader("CPT");
      // The value must be longer than "CPT" plus a separator; e.g. "CPT:abc" becomes "abc" after
      // the substring and trim.
      if (!string.IsNullOrEmpty(token) && token.Length > "CPT".Length + 1)
      {
        token = token.Substring("CPT".Length + 1).Trim();

        lock (_lockHttpHeaderIdentifiers)
        {
          // Only a changed token is persisted and the headers rebuilt, so repeated identical
          // tokens cause no registry writes.
          if (token != _httpHeaderActivationToken)
          {
            _httpHeaderActivationToken = token;
            SecurityUtility.WriteCredentialsToRegistryStore(ActivationTokenRegistryKey, token);
            Log?.Info("MostRecentSchedulerToken Updated.");

            MemoizeHttpRequestHeaders();
          }
        }
      }
    }

  }
}
