/*
 * Submits an on-demand synthetic test to a schedule server as an HTTP POST and reports whether the
 * server accepted it. The public MakeRequest overloads pass the test and a set of
 * synthetic-specific delegates to MakeRequestGeneric. MakeRequestGeneric builds the query URL and
 * header once, then loops over attempts; each attempt opens a WinHttp and calls
 * MakeRequestInternal, which serializes the body and hands the reply to HandleResponseSynthetic.
 * Callbacks registered in AddParameters set the static retry count, retry sleep and logging flag.
 * A locked static flag records that a request succeeded at the first version tried, which turns
 * off later version fallback.
 */
using System;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  public static class SyntheticNodeTestInstantaneousUtility
  {
    private const string ParameterPrefix = "Instantaneous";
    private const string ParameterLogDetailsUponFailure = "InstantaneousLogDetailsUponFailure";
    private const string ParameterLogDetailsUponFailureDescription = "If set, it'll log instantaneous test details to the log upon failure.";
    private const bool ParameterLogDetailsUponFailureDefault = true;
    private const string ParameterMaxRetries = "InstantaneousMaxRetries";
    private const string ParameterMaxRetriesDescription = "Specifies the max-#-of-retries when an instantaneous request fails, excluding the case where the Scheduler actively rejects the request.";
    private const string ParameterRetrySleepMSec = "InstantaneousRetrySleepMSec";
    private const string ParameterRetrySleepMSecDescription = "Specifies the #-of-msec to sleep before attempting a retry when an instantaneous request fails.";

    /// <summary>
    /// Limits for the two integer settings; the static fields below start from their DefaultInt,
    /// and the same objects are handed to MaxRetries and the matching IntConfigParameter.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxRetriesLimits = new ConfigParameterIntegerLimits(1L, 0L, 3L);
    private static readonly ConfigParameterIntegerLimits ParameterRetrySleepMSecLimits = new ConfigParameterIntegerLimits(1000L, 0L, 5000L);

    /// <summary>
    /// Process-wide settings read by every request; the AddParameters callbacks overwrite them when
    /// configuration is applied, and the log flag starts equal to its declared default.
    /// </summary>
    private static bool _logDetailsUponFailure = true;
    private static int _maxRetries = ParameterMaxRetriesLimits.DefaultInt;
    private static int _retrySleepMSec = ParameterRetrySleepMSecLimits.DefaultInt;

    /// <summary>
    /// Set once a request succeeds at the first version tried while fallback was enabled, after
    /// which MakeRequestGeneric stops stepping down to older versions; reads and writes take the
    /// lock so concurrent callers see one consistent value.
    /// </summary>
    private static object _lockHasSuccessfulRequestAlready = new object();
    private static bool _hasSuccessfulRequestAlready;
    private static bool HasSuccessfulRequestAlready
    {
      get
      {
        lock (_lockHasSuccessfulRequestAlready)
        {
          return _hasSuccessfulRequestAlready;
        }
      }
      set
      {
        lock (_lockHasSuccessfulRequestAlready)
        {
          _hasSuccessfulRequestAlready = value;
        }
      }
    }

    public static int MaxRetries
    {
      get
      {
        return _maxRetries;
      }
      set
      {
        // Goes through the limits' Validate, unlike the configuration callback in AddParameters,
        // which assigns the value it receives directly.
        _maxRetries = ParameterMaxRetriesLimits.Validate(value);
      }
    }

    /// <summary>
    /// Registers the three settings so a configuration container can populate the static fields;
    /// each lambda writes straight into its field.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      parameters.Add(new BoolConfigParameter(
        ParameterLogDetailsUponFailure,
        ParameterLogDetailsUponFailureDescription,
        ParameterLogDetailsUponFailureDefault,
        x => _logDetailsUponFailure = x));

      parameters.Add(new IntConfigParameter(
        ParameterMaxRetries,
        ParameterMaxRetriesDescription,
        ParameterMaxRetriesLimits,
        x => _maxRetries = x));

      parameters.Add(new IntConfigParameter(
        ParameterRetrySleepMSec,
        ParameterRetrySleepMSecDescription,
        ParameterRetrySleepMSecLimits,
        x => _retrySleepMSec = x));
    }

    #region SynTest Specific

    /// <summary>
    /// Uses the default schedule server URL and discards the retry count.
    /// </summary>
    public static bool MakeRequest(SyntheticNodeTest test)
    {
      int countRetries;
      return MakeRequest(test, SyntheticNodeUtility.ScheduleServerUrl, out countRetries);
    }

    public static bool MakeRequest(SyntheticNodeTest test, string scheduleServerUrl, bool ignoreSslErrors = false)
    {
      int countRetries;
      return MakeRequest(test, scheduleServerUrl, out countRetries, ignoreSslErrors);
    }

    /// <summary>
    /// With these synthetic delegates every reply other than "1" ends in an exception, so this
    /// returns true or throws; countRetries counts the failed attempts that were slept over before
    /// the outcome.
    /// </summary>
    public static bool MakeRequest(SyntheticNodeTest test, string scheduleServerUrl, out int countRetries, bool ignoreSslErrors = false)
    {
      return MakeRequestGeneric(test, scheduleServerUrl, out countRetries, "SyntheticNodeTest",
        ValidateSyntheticTest, SyntheticInstantTestEnqueue, GetSyntheticPostData, GetEncryptedHeaderMachineSynthetic, HandleSyntheticStatusCodeError, HandleResponseSynthetic<SyntheticNodeTest>, ignoreSslErrors);
    }

    /// <summary>
    /// InstantaneousId must be positive, while a DivisionId of zero is accepted; this runs before
    /// the retry loop, so a validation failure is never retried.
    /// </summary>
    private static readonly ValidateTest<SyntheticNodeTest> ValidateSyntheticTest = test =>
    {
      if (test.InstantaneousId <= 0) throw new ScheduleServerException(AvailableSchedulerStatusCode.RequestSyntheticTestOnDemand_InvalidInstantaneousTestId);
      if (test.DivisionId < 0) throw new ScheduleServerException(AvailableSchedulerStatusCode.RequestSyntheticTestOnDemand_InvalidDivisionId);
    };

    /// <summary>
    /// For base S, location 3, division 0, id 7 and binary format, this gives
    /// S?a=q&amp;l=3&amp;d=0&amp;i=7&amp;f=1.
    /// </summary>
    private static readonly GetInstantEnqueueUrl<SyntheticNodeTest> SyntheticInstantTestEnqueue = (scheduleServerUrl, formatValue, test) =>
    {
      return $"{scheduleServerUrl}?" +
        $"a=q&" +
        $"l={test.SyntheticLocationId}&" +
        $"d={test.DivisionId}&" +
        $"i={test.InstantaneousId}&" +
        $"f={formatValue}";
    };

    /// <summary>
    /// Stamps the version being tried onto the test before serializing, so a fallback body carries
    /// the lower version; binary format uses the test's own byte conversion, otherwise its JSON
    /// text is sent as UTF-8.
    /// </summary>
    private static readonly GetPostData<SyntheticNodeTest> GetSyntheticPostData = (version, isBinaryFormat, test) =>
    {
      test.Version = version;

      if (isBinaryFormat)
      {
        return test.ConvertToByteArray();
      }
      else
      {
        JsonObject jsonObject;
        test.Write(out jsonObject);
        return System.Text.Encoding.UTF8.GetBytes(jsonObject.ToString());
      }
    };

    private static readonly GetEncryptedHeaderMachine GetEncryptedHeaderMachineSynthetic = () =>
    {
      return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(
        DateTimeUtility.Format.YYYYMM,
        null,
        true);
    };

    /// <summary>
    /// Always throws: a parsed status code becomes the exception's error code, which
    /// MakeRequestGeneric checks to decide on a retry, and a missing code gives a message-only
    /// exception.
    /// </summary>
    private static readonly HandleStatusCodeError HandleSyntheticStatusCodeError = statusCode =>
    {
      if (statusCode.HasValue)
        throw new ScheduleServerException((AvailableSchedulerStatusCode)statusCode.Value);
      else
        throw new ScheduleServerException("The schedule server did not supply a status code");
    };

    #endregion

    #region Common implementation

    /// <summary>
    /// Hooks that keep MakeRequestGeneric independent of the test type: each type supplies
    /// validation, URL building, body serialization, header creation, status-code handling and
    /// response parsing.
    /// </summary>
    private delegate void ValidateTest<T>(T test);
    private delegate string GetInstantEnqueueUrl<T>(string scheduleServerUrl, string formatValue, T test);
    private delegate byte[] GetPostData<T>(byte version, bool isBinaryFormat, T test);
    private delegate string GetEncryptedHeaderMachine();
    private delegate void HandleStatusCodeError(byte? statusCode);
    /// <summary>
    /// Receives everything needed to reissue the request, so a handler can retry at another
    /// version; version and statusCode are passed by ref so the handler can change them.
    /// </summary>
    private delegate bool HandleResponse<T>(T test, WinHttp winHttp, string url, string headerIdentifier, ref byte version, bool isBinaryFormat, bool retryPreviousVersionUponFailure, string typeName, GetPostData<T> getPostData, HandleStatusCodeError handleStatusCodeError, bool ignoreSslErrors, byte[] postData, ref byte? statusCode);

    private static readonly GetEncryptedHeaderMachine GetEncryptedHeaderMachineWpt = () =>
    {
      return HttpHeaderUtility.CreateSimpleEncryptedHeaderWptIdentifier();
    };

    private static bool MakeRequestGeneric<T>(T test, string scheduleServerUrl, out int countRetries, string typeName,
      ValidateTest<T> validateTest,
      GetInstantEnqueueUrl<T> getEnqueueUrl,
      GetPostData<T> getPostData,
      GetEncryptedHeaderMachine getEncryptedHeaderMachine,
      HandleStatusCodeError handleStatusCodeError,
      HandleResponse<T> handleResponse,
      bool ignoreSslErrors = false,
      bool allowRetryPreviousVersionUponFailure = true,
      string suffix = null)
    {
      countRetries = 0;
      validateTest(test);

      // A null or empty URL falls back to the configured default, and only the first entry of the
      // override list is used.
      if (string.IsNullOrEmpty(scheduleServerUrl)) scheduleServerUrl = SyntheticNodeUtility.ScheduleServerUrl;
      scheduleServerUrl = SyntheticNodeUtility.GetScheduleServerUrlOverrides(scheduleServerUrl, suffix)[0];

      var isBinaryFormat = SyntheticNodeUtility.ScheduleServerRequestFormatBinary;
      var result = true;

      // Version fallback applies only in binary format, only until some request has succeeded at
      // the first version, and only when the caller allows it.
      var retryPreviousVersionUponFailure = isBinaryFormat && !HasSuccessfulRequestAlready && allowRetryPreviousVersionUponFailure;

      // The header and URL are computed once and reused by every attempt.
      var headerIdentifierMachine = getEncryptedHeaderMachine();

      var formatValue = isBinaryFormat ? "1" : "0";
      var url = getEnqueueUrl(scheduleServerUrl, formatValue, test);

      // _maxRetries counts extra attempts, so a value of 1 gives two tries and 0 gives one.
      var countAttempts = 1 + _maxRetries;
      for (var i = 0; i < countAttempts; ++i)
      {
        try
        {
          using (var winHttp = new WinHttp())
          {
            // Every attempt starts from version 62; any step down happens inside the response
            // handler for that attempt only.
            result = MakeRequestInternal(test, winHttp,
              url, headerIdentifierMachine,
              62 /* version */,
              isBinaryFormat, retryPreviousVersionUponFailure,
              typeName,
              getPostData,
              handleStatusCodeError,
              handleResponse,
              ignoreSslErrors
              );

            // Leaves the loop after the first attempt that returns without throwing, whether its
            // result is true or false.
            break;
          }
        }
        catch (ScheduleServerException ex)
        {
          // Among schedule server errors only EnqueueRequestIdError is retried, and on the last
          // attempt even that is rethrown.
          if (ex.ErrorCode != AvailableSchedulerStatusCode.EnqueueRequestIdError || i >= countAttempts - 1)
            throw;

          Thread.Sleep(_retrySleepMSec);
          ++countRetries;
        }
        catch (SyntheticNodeTestInstantaneousUtilityException)
        {
          // No-response and empty-response failures are retried after the configured sleep until
          // the attempts run out.
          if (i >= countAttempts - 1) throw;

          Thread.Sleep(_retrySleepMSec);
          ++countRetries;
        }
        catch (Exception)
        {
          // Any other exception ends the loop immediately.
          throw;
        }
      }

      return result;
    }

    private static bool MakeRequestInternal<T>(T test, WinHttp winHttp,
      string url, string headerIdentifier,
      byte version,
      bool isBinaryFormat,
      bool retryPreviousVersionUponFailure,
      string typeName,
      GetPostData<T> getPostData,
      HandleStatusCodeError handleStatusCodeError,
      HandleResponse<T> handleResponse,
      bool ignoreSslErrors = false)
    {
      var result = false;
      byte? statusCode = null;

      try
      {
        // The body is built on each call, so a fallback call reserializes the test at its lower
        // version.
        var postData = getPostData(version, isBinaryFormat, test);

        // A false return from Run means no response, which is thrown as the retryable utility
        // exception.
        if (winHttp.Run(url, headerIdentifierMachine: headerIdentifier,
          postData: postData,
          authScheme: WinHttpAuthScheme.NONE,
          ignoreSslErrors: ignoreSslErrors))
        {
          result = handleResponse(test, winHttp, url, headerIdentifier, ref version, isBinaryFormat, retryPreviousVersionUponFailure, typeName,
            getPostData, handleStatusCodeError, ignoreSslErrors, postData, ref statusCode);
        }
        else
        {
          throw new SyntheticNodeTestInstantaneousUtilityException(
            PartitionReportServerErrorType.PostParseData,
            $"The Schedule-Server didn't respond (error={winHttp.ErrorCode})");
        }
      }
      finally
      {
        // Closes the handle on success and on exception; the caller's using block also disposes
        // it.
        winHttp.Close();
      }

      return result;
    }

    private static bool HandleResponseSynthetic<T>(T test, WinHttp winHttp,
      string url, string headerIdentifier, ref byte version, bool isBinaryFormat,
      bool retryPreviousVersionUponFailure, string typeName,
      GetPostData<T> getPostData, HandleStatusCodeError handleStatusCodeError, bool ignoreSslErrors,
      byte[] postData,
      ref byte? statusCode)
    {
      bool result;

      // An empty decompressed body is treated as a missing response and thrown as the retryable
      // exception.
      if (winHttp.ContentLengthDecompressed > 0)
      {
        var response = System.Text.Encoding.UTF8.GetString(winHttp.ResponseDataDecompressed);
        // Only an exact body of "1" counts as acceptance; anything else, including "1" followed by
        // a newline, is a failure.
        result = string.Equals(response, "1", StringComparison.Ordinal);

        if (result)
        {
          // Set only in the outer call, because the fallback call passes false, so success at a
          // lower version leaves fallback enabled.
          if (retryPreviousVersionUponFailure) HasSuccessfulRequestAlready = true;
        }
        else
        {
          if (_logDetailsUponFailure) LoggerSingleton.ILog?.Warn($"SyntheticNodeTestInstantaneousUtility.MakeRequestInternal<{typeName}>(failure) - postBytes={postData.Length}, headerLength={headerIdentifier?.Length ?? 0}, url={url}");

          // Steps down one version and reissues once; the nested call gets false for fallback, so
          // it cannot step again. 62 becomes 61, while 21 and 36 skip a value to 19 and 34.
          if (retryPreviousVersionUponFailure && version > 1)
          {
            if (version == 21 || version == 36)
              version = (byte)(version - 2);
            else
              version = (byte)(version - 1);

            result = MakeRequestInternal(test, winHttp, url, headerIdentifier, version, isBinaryFormat, false, typeName,
              getPostData, handleStatusCodeError, new HandleResponse<T>(HandleResponseSynthetic), ignoreSslErrors);
          }
          else
          {
            // The status code is the CPS header text after its first colon, or the whole text if
            // there is none; a value of "x:17" yields 17, and a missing or non-numeric header
            // leaves statusCode null.
            var strStatusCode = winHttp.GetResponseHeader("CPS");
            var responseValue = strStatusCode?.Substring(1 + (strStatusCode.IndexOf(':'))) ?? String.Empty;
            byte tryParseStatusCode;
            if (byte.TryParse(responseValue, out tryParseStatusCode)) statusCode = tryParseStatusCode;

            handleStatusCodeError(statusCode);
          }
        }
      }
      else
      {
        throw new SyntheticNodeTestInstantaneousUtilityException(
          PartitionReportServerErrorType.NoResponse,
          "The Schedule-Server responded, but without a value.");
      }

      return result;
    }
    #endregion
  }
}
