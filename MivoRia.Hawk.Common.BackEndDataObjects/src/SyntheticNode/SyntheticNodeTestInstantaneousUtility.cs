/*
 * Sends an instantaneous synthetic test to the schedule server over HTTP and reports whether the
 * server accepted it. MakeRequest hands test-specific delegates to MakeRequestGeneric, which
 * validates the test, builds the enqueue URL and encrypted header once, then runs up to 1 +
 * max-retries attempts. Each attempt goes through MakeRequestInternal with a fresh WinHttp, which
 * serializes the test, posts it and passes the response to HandleResponseSynthetic. That handler
 * accepts only the body "1"; otherwise it may resend once with a lower version or turn the CPS
 * response header into a ScheduleServerException. Retry count, sleep time and failure logging are
 * static fields set through AddParameters and shared by all callers.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Text;
using System.Threading;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static class SyntheticNodeTestInstantaneousUtility
    {
        private const string ParameterPrefix = "Instantaneous";
        private const string ParameterLogDetailsUponFailure = "InstantaneousLogDetailsUponFailure";
        private const string ParameterLogDetailsUponFailureDescription = "If set, it'll log instantaneous test details to the log upon failure.";
        private const bool ParameterLogDetailsUponFailureDefault = true;
        private static readonly ConfigParameterIntegerLimits ParameterMaxRetriesLimits = new ConfigParameterIntegerLimits(1, 0, 3);
        private const string ParameterMaxRetries = "InstantaneousMaxRetries";
        private const string ParameterMaxRetriesDescription = "Specifies the max-#-of-retries when an instantaneous request fails, excluding the case where the Scheduler actively rejects the request.";
        private static readonly ConfigParameterIntegerLimits ParameterRetrySleepMSecLimits = new ConfigParameterIntegerLimits(1000, 0, 5000);
        private const string ParameterRetrySleepMSec = "InstantaneousRetrySleepMSec";
        private const string ParameterRetrySleepMSecDescription = "Specifies the #-of-msec to sleep before attempting a retry when an instantaneous request fails.";
        /// <summary>
        /// Set by the InstantaneousLogDetailsUponFailure parameter; when true, a rejected response
        /// logs the post size, header and URL as a warning.
        /// </summary>
        private static bool _logDetailsUponFailure = true;
        /// <summary>
        /// Lock-guarded flag shared by every caller in the process. It is only ever set to true, so
        /// version fallback is attempted only until the first success that had fallback enabled.
        /// </summary>
        private static bool HasSuccessfulRequestAlready
        {
            get
            {
                lock (_lockHasSuccessfulRequestAlready)
                    return _hasSuccessfulRequestAlready;
            }
            set
            {
                lock (_lockHasSuccessfulRequestAlready)
                    _hasSuccessfulRequestAlready = value;
            }
        }
        private static int _maxRetries = ParameterMaxRetriesLimits.DefaultInt;
        /// <summary>
        /// The setter clamps through the limits object, but AddParameters writes _maxRetries
        /// directly through its own callback.
        /// </summary>
        public static int MaxRetries { get => _maxRetries;
            set => _maxRetries = ParameterMaxRetriesLimits.Validate(value);
        }
        private static int _retrySleepMSec = ParameterRetrySleepMSecLimits.DefaultInt;
        private static bool _hasSuccessfulRequestAlready = false;
        private static readonly object _lockHasSuccessfulRequestAlready = new object();

        private delegate string GetEncryptedHeaderMachine();
        private static readonly GetEncryptedHeaderMachine GetEncryptedHeaderMachineWpt = () => { return HttpHeaderUtility.CreateSimpleEncryptedHeaderWptIdentifier(); };
        private static readonly GetEncryptedHeaderMachine GetEncryptedHeaderMachineSynthetic = () => { return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(MivoRia.Common.Core.Utility.DateTimeUtility.Format.Header); };
        private delegate byte[] GetPostData<T>(byte version, bool isBinaryFormat, T test);
        /// <summary>
        /// Writes the version into the test before serializing, so the caller's test object keeps
        /// the last version that was sent. Binary format uses ConvertToByteArray; otherwise the
        /// JSON form is sent as UTF-8 bytes.
        /// </summary>
        private static readonly GetPostData<SyntheticNodeTest> GetSyntheticPostData = (byte version, bool isBinaryFormat, SyntheticNodeTest test) =>
        {
            test.Version = version;
            if (isBinaryFormat)
                return test.ConvertToByteArray();
            test.Write(out MivoRia.Common.Core.IO.JsonObject jsonUpload);
            return Encoding.UTF8.GetBytes(jsonUpload.ToString());
        };
        private delegate string GetInstantEnqueueUrl<T>(string scheduleServerUrl, string formatValue, T test);
        /// <summary>
        /// Builds the enqueue query from the test's ids; for example location 5, division 0, id 7
        /// in binary format yields base URL + "?a=q&amp;l=5&amp;d=0&amp;i=7&amp;f=1".
        /// </summary>
        private static readonly GetInstantEnqueueUrl<SyntheticNodeTest> SyntheticInstantTestEnqueue = (string scheduleServerUrl, string formatValue, SyntheticNodeTest test) => { return scheduleServerUrl + "?a=q&" + $"l={ test.SyntheticLocationId }&" + $"d={ test.DivisionId }&" + $"i={ test.InstantaneousId }&" + "f=" + formatValue; };

        private delegate void HandleStatusCodeError(byte? statusCode);
        /// <summary>
        /// Always throws: with the parsed CPS code when present, or with a message when the server
        /// gave none.
        /// </summary>
        private static readonly HandleStatusCodeError HandleSyntheticStatusCodeError = (byte? statusCode) =>
        {
            if (statusCode.HasValue)
                throw new ScheduleServerException((AvailableSchedulerStatusCode)statusCode.Value);
            throw new ScheduleServerException($"The schedule server did not supply a status code");
        };
        /// <summary>
        /// version and statusCode are passed by ref so a fallback can lower the version and a
        /// parsed CPS code can reach the caller.
        /// </summary>
        private delegate bool HandleResponse<T>(T test, WinHttp winHttp, string url, string headerIdentifier, ref byte version, bool isBinaryFormat, bool retryPreviousVersionUponFailure, string typeName, GetPostData<T> getPostData, HandleStatusCodeError handleStatusCodeError, bool ignoreSslErrors, byte[] postData, ref byte? statusCode);

        public static bool MakeRequest(SyntheticNodeTest test) => MakeRequest(test, SyntheticNodeUtility.ScheduleServerUrl, out int _);
        public static bool MakeRequest(SyntheticNodeTest test, string scheduleServerUrl, bool ignoreSslErrors = false) => MakeRequest(test, scheduleServerUrl, out int _, ignoreSslErrors);
        public static bool MakeRequest(SyntheticNodeTest test, string scheduleServerUrl, out int countRetries, bool ignoreSslErrors = false) => MakeRequestGeneric(test, scheduleServerUrl, out countRetries, "SyntheticNodeTest", ValidateSyntheticTest, SyntheticInstantTestEnqueue, GetSyntheticPostData, GetEncryptedHeaderMachineSynthetic, HandleSyntheticStatusCodeError, HandleResponseSynthetic, ignoreSslErrors);

        private delegate void ValidateTest<T>(T test);
        /// <summary>
        /// Rejects an InstantaneousId of zero or less and a negative DivisionId before any network
        /// call; DivisionId 0 is allowed.
        /// </summary>
        private static readonly ValidateTest<SyntheticNodeTest> ValidateSyntheticTest = (SyntheticNodeTest test) =>
        {
            if (0 >= test.InstantaneousId)
                throw new ScheduleServerException(AvailableSchedulerStatusCode.InstantaneousIdIsInvalid);
            if (0 > test.DivisionId)
                throw new ScheduleServerException(AvailableSchedulerStatusCode.DivisionIdIsInvalid);
        };
        /// <summary>
        /// With the synthetic delegates every failure path throws, so a value that is returned is
        /// true.
        /// </summary>
        private static bool MakeRequestGeneric<T>(T test, string scheduleServerUrl, out int countRetries, string typeName, ValidateTest<T> validateTest, GetInstantEnqueueUrl<T> getEnqueueUrl, GetPostData<T> getPostData, GetEncryptedHeaderMachine getEncryptedHeaderMachine, HandleStatusCodeError handleStatusCodeError, HandleResponse<T> handleResponse, bool ignoreSslErrors = false, bool allowRetryPreviousVersionUponFailure = true, string suffix = null)
        {
            countRetries = 0;
        // Validation failures throw ScheduleServerException before the loop, so they are never
        // retried.
        validateTest(test);
        if (string.IsNullOrEmpty(scheduleServerUrl))
            scheduleServerUrl = SyntheticNodeUtility.ScheduleServerUrl;
        // A null or empty URL falls back to the configured one, and only the first entry of the
        // override list is used.
        scheduleServerUrl = SyntheticNodeUtility.GetScheduleServerUrlOverrides(scheduleServerUrl, suffix)[0];
        bool isBinaryFormat = SyntheticNodeUtility.ScheduleServerRequestFormatBinary;
        bool saveFetchedAttachment = true;
        // Version fallback needs binary format and applies only before any successful request in
        // this process.
        bool retryPreviousVersionUponFailure = isBinaryFormat && !HasSuccessfulRequestAlready && allowRetryPreviousVersionUponFailure;
        string headerIdentifier = getEncryptedHeaderMachine();
        string formatValue = isBinaryFormat ? "1" : "0";
        string url = getEnqueueUrl(scheduleServerUrl, formatValue, test);
        // With _maxRetries at 1 this is 2 attempts: if attempt 0 fails with a full queue, the loop
        // sleeps _retrySleepMSec, sets countRetries to 1 and tries again; a second failure is
        // rethrown.
        int countMaxAttempts = 1 + _maxRetries;
        for (int currentAttempt = 0; currentAttempt < countMaxAttempts; ++currentAttempt)
        {
            try
            {
                using (WinHttp winHttp = new WinHttp())
                {
                    // Every attempt starts at version 62; any lowered version stays inside that
                    // attempt.
                    saveFetchedAttachment = MakeRequestInternal(test, winHttp, url, headerIdentifier, 62, isBinaryFormat, retryPreviousVersionUponFailure, typeName, getPostData, handleStatusCodeError, handleResponse, ignoreSslErrors);
                }
                    break;
            }
            catch (ScheduleServerException e)
            {
                // Of the server's rejections, only a full instantaneous queue is retried; every
                // other status code propagates at once.
                bool doRetry = e.ErrorCode == AvailableSchedulerStatusCode.InstantaneousMaxQueueLengthReached;
                if (!doRetry || currentAttempt >= countMaxAttempts - 1)
                    throw;
                Thread.Sleep(_retrySleepMSec);
                ++countRetries;
            }
            catch (SyntheticNodeTestInstantaneousUtilityException)
            {
                if (currentAttempt >= countMaxAttempts - 1)
                    throw;
                Thread.Sleep(_retrySleepMSec);
                ++countRetries;
            }
            catch (Exception)
            {
                // Any other exception propagates with no retry and no sleep.
                throw;
            }
        }
        return saveFetchedAttachment;
        }
        private static bool MakeRequestInternal<T>(T test, WinHttp winHttp, string url, string headerIdentifier, byte version, bool isBinaryFormat, bool retryPreviousVersionUponFailure, string typeName, GetPostData<T> getPostData, HandleStatusCodeError handleStatusCodeError, HandleResponse<T> handleResponse, bool ignoreSslErrors = false)
        {
            bool saveFetchedAttachment = false;
            byte? statusCode = null;
            // The finally closes the connection even when the response handler throws; a fallback
            // resend reuses the same WinHttp before this close.
            try
            {
                byte[] postData = getPostData(version, isBinaryFormat, test);
                var postResult = winHttp.Run(url, headerIdentifier, null, postData, IgnoreSslFailures: ignoreSslErrors);
                if (postResult)
                    saveFetchedAttachment = handleResponse(test, winHttp, url, headerIdentifier, ref version, isBinaryFormat, retryPreviousVersionUponFailure, typeName, getPostData, handleStatusCodeError, ignoreSslErrors, postData, ref statusCode);
                else
                    throw new SyntheticNodeTestInstantaneousUtilityException(PartitionReportServerErrorType.Server, $"The Schedule-Server didn't respond (error={winHttp.ErrorCode})");
            }
            finally { winHttp.Close(); }
            return saveFetchedAttachment;
        }
        private static bool HandleResponseSynthetic<T>(T test, WinHttp winHttp, string url, string headerIdentifier, ref byte version, bool isBinaryFormat, bool retryPreviousVersionUponFailure, string typeName, GetPostData<T> getPostData, HandleStatusCodeError handleStatusCodeError, bool ignoreSslErrors, byte[] postData, ref byte? statusCode)
        {
            bool saveFetchedAttachment = false;
            if (0 < winHttp.ContentLengthDecompressed)
            {
                string responseString = Encoding.UTF8.GetString(winHttp.ResponseDataDecompressed);
                 // Only the exact body "1" counts as accepted; any other text, including "1" with
                 // whitespace, is a rejection.
                 saveFetchedAttachment = string.Equals(responseString, "1", StringComparison.Ordinal);
                if (saveFetchedAttachment)
                {
                    // The flag is set only when fallback was allowed, so success on the
                    // lower-version resend (run with fallback off) does not set it.
                    if (retryPreviousVersionUponFailure)
                        HasSuccessfulRequestAlready = true;
                }
                else
                {
                    if (_logDetailsUponFailure)
                        LoggerSingleton.ILog?.Warn($"SyntheticNodeTestInstantaneousUtility.MakeRequestInternal<{typeName}>(failure) - postBytes={postData.Length}, header='{headerIdentifier}', url={url}");
                    // One step down from the current version, skipping 21 and 36: 62 becomes 61,
                    // while 22 would become 21 and so drop to 20. The resend passes fallback as
                    // false, so there is at most one extra request.
                    if (retryPreviousVersionUponFailure && 1 < version)
                    {
                        //ensure to retry with a version that is not 21 nor 36
                        const byte VersionToSkip1 = 21;
                        const byte VersionToSkip2 = 36;
                        if (version == VersionToSkip1 || version == VersionToSkip2)
                            version -= 2;
                        else
                            version -= 1;
                        saveFetchedAttachment = MakeRequestInternal(test, winHttp, url, headerIdentifier, version, isBinaryFormat, retryPreviousVersionUponFailure: false, typeName, getPostData, handleStatusCodeError, HandleResponseSynthetic, ignoreSslErrors);
                    }
                    else
                    {
                        string responseHeaderCps = winHttp.GetResponseHeader("CPS");
                        // Takes the text after the first ':'; "x:12" gives "12" and status code
                        // 12. A missing header gives an empty string, the parse fails and
                        // statusCode stays null.
                        string responseHeaderCpsValue = responseHeaderCps?.Substring(1 + responseHeaderCps.IndexOf(':')) ?? string.Empty;
                        if (byte.TryParse(responseHeaderCpsValue, out byte statusCodeValue))
                            statusCode = statusCodeValue;
                        handleStatusCodeError(statusCode);
                    }
                }
            }
            else
                throw new SyntheticNodeTestInstantaneousUtilityException(PartitionReportServerErrorType.Client, "The Schedule-Server responded, but without a value.");
            return saveFetchedAttachment;
        }
        /// <summary>
        /// Registers the three settings with callbacks that write the static fields, so new values
        /// apply to every later request in the process.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new BoolConfigParameter(ParameterLogDetailsUponFailure, ParameterLogDetailsUponFailureDescription, ParameterLogDetailsUponFailureDefault,
                x => { _logDetailsUponFailure = x; }));
            parameters.Add(new IntConfigParameter(ParameterMaxRetries, ParameterMaxRetriesDescription, ParameterMaxRetriesLimits,
                x => { _maxRetries = x; }));
            parameters.Add(new IntConfigParameter(ParameterRetrySleepMSec, ParameterRetrySleepMSecDescription, ParameterRetrySleepMSecLimits,
                x => { _retrySleepMSec = x; }));
        }
    }
}
