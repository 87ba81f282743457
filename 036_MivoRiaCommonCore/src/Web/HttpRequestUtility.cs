/*
 * Wraps a synchronous or asynchronous delegate, or a WinHttp request, in a loop that reruns it
 * when an HTTP error status falls in a caller-supplied list of status ranges. Delegate overloads
 * detect failure through a thrown WebException carrying an HttpWebResponse. WinHttp overloads
 * detect failure through the object's ReturnCode after each Run. Both paths hand a per-call
 * attempt counter, passed by reference, to a shared decision method. That method looks up the
 * first matching HttpRetryRange, sleeps for its delay and allows another pass while the counter is
 * below that range's MaxAttempts.
 */
namespace MivoRia.Common.Core.Web
{
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Net.Http;
  using System.Security.Cryptography.X509Certificates;
  using System.Threading;
  using System.Threading.Tasks;
  using MivoRia.Common.Core.Utility;
  using MivoRia.Common.Interfaces.Core;

  #region Classes

  /// <summary>
  /// Stateless: every overload keeps its attempt counter in a local, so concurrent calls do not
  /// share retry state.
  /// </summary>
  public static class HttpRequestUtility
  {
    #region Constants

    /// <summary>
    /// Delay in milliseconds used by the predefined ranges and by HttpRetryRange when no wait is
    /// given; as a ushort it can be at most 65535.
    /// </summary>
    public const ushort DefaultRetryMs = 1000;
    /// <summary>
    /// Counts total runs including the first, not extra retries: with 2, one failure is retried and
    /// the second failure is final.
    /// </summary>
    public const byte DefaultAttemptCount = 2;

    /// <summary>
    /// Inclusive 400 to 499, 1000 ms wait and the default of two attempts, ready to pass as the
    /// ranges argument.
    /// </summary>
    public static readonly HttpRetryRange[] Http400Errors = new HttpRetryRange[]
      {
        new HttpRetryRange(400, 499, DefaultRetryMs)
      };

    /// <summary>
    /// Same shape as Http400Errors but for 500 to 599.
    /// </summary>
    public static readonly HttpRetryRange[] Http500Errors = new HttpRetryRange[]
      {
        new HttpRetryRange(500, 599, DefaultRetryMs)
      };

    /// <summary>
    /// ShouldRetryOnError treats this and 0 as non-errors; any other WinHttp return code counts as
    /// a failed attempt.
    /// </summary>
    private const ushort HttpOkCode = 200;

    #endregion

    #region Delegates

    /// <summary>
    /// Calls runMethod until it returns or throws something ShouldRetryOnException declines to
    /// retry; the other delegate overloads below differ only in arity, sync or async form and
    /// whether a result is returned.
    /// </summary>
    public static TResult RunWithRetries<T, TResult>(
      Func<T, TResult> runMethod,
      T methodParam,
      ICollection<HttpRetryRange> ranges)
    {
      // Counts failed runs only; it is a byte because it is compared against
      // HttpRetryRange.MaxAttempts.
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          // A successful call assigns returnValue and falls through to break, which is why
          // returnValue is definitely assigned when the loop ends.
          returnValue = runMethod(methodParam);
        }
        catch (Exception ex)
        {
          // When a retry is allowed the wait has already happened inside ShouldRetryOnException,
          // so continue reruns runMethod at once.
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          // A bare throw rethrows the original exception with its stack trace; non-WebException
          // failures, errors with no HTTP response, codes outside every range and exhausted
          // attempts all end here.
          throw;
        }

        // Reached only when runMethod completed without throwing.
        break;
      }

      return returnValue;
    }

    /// <summary>
    /// Action form: same loop, but there is no result to carry out.
    /// </summary>
    public static void RunWithRetries<T1, T2>(
      Action<T1, T2> runMethod,
      T1 methodParam1,
      T2 methodParam2,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;

      while (true)
      {
        try
        {
          runMethod(methodParam1, methodParam2);
        }
        catch (Exception ex)
        {
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }
    }

    /// <summary>
    /// Two-argument form returning the delegate's result.
    /// </summary>
    public static TResult RunWithRetries<T1, T2, TResult>(
      Func<T1, T2, TResult> runMethod,
      T1 methodParam1,
      T2 methodParam2,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          returnValue = runMethod(methodParam1, methodParam2);
        }
        catch (Exception ex)
        {
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }

      return returnValue;
    }

    /// <summary>
    /// Three-argument form returning the delegate's result.
    /// </summary>
    public static TResult RunWithRetries<T1, T2, T3, TResult>(
      Func<T1, T2, T3, TResult> runMethod,
      T1 methodParam1,
      T2 methodParam2,
      T3 methodParam3,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          returnValue = runMethod(methodParam1, methodParam2, methodParam3);
        }
        catch (Exception ex)
        {
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }

      return returnValue;
    }

    /// <summary>
    /// Async counterpart: exceptions from the awaited task are caught just like synchronous ones.
    /// </summary>
    public static async Task<TResult> RunWithRetriesAsync<T, TResult>(
      Func<T, Task<TResult>> runMethod,
      T methodParam,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          // Awaiting inside the try is what lets a faulted task's WebException reach the catch
          // below.
          returnValue = await runMethod(methodParam);
        }
        catch (Exception ex)
        {
          // The delay in ShouldRetryOnException is a Thread.Sleep, so the thread running this
          // continuation is held for waitToRetryMs before the next await.
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }

      return returnValue;
    }

    /// <summary>
    /// Async two-argument form.
    /// </summary>
    public static async Task<TResult> RunWithRetriesAsync<T1, T2, TResult>(
      Func<T1, T2, Task<TResult>> runMethod,
      T1 methodParam1,
      T2 methodParam2,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          returnValue = await runMethod(methodParam1, methodParam2);
        }
        catch (Exception ex)
        {
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }

      return returnValue;
    }

    /// <summary>
    /// Async three-argument form.
    /// </summary>
    public static async Task<TResult> RunWithRetriesAsync<T1, T2, T3, TResult>(
      Func<T1, T2, T3, Task<TResult>> runMethod,
      T1 methodParam1,
      T2 methodParam2,
      T3 methodParam3,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          returnValue = await runMethod(methodParam1, methodParam2, methodParam3);
        }
        catch (Exception ex)
        {
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }

      return returnValue;
    }

    /// <summary>
    /// Async four-argument form.
    /// </summary>
    public static async Task<TResult> RunWithRetriesAsync<T1, T2, T3, T4, TResult>(
      Func<T1, T2, T3, T4, Task<TResult>> runMethod,
      T1 methodParam1,
      T2 methodParam2,
      T3 methodParam3,
      T4 methodParam4,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;
      TResult returnValue;

      while (true)
      {
        try
        {
          returnValue = await runMethod(methodParam1, methodParam2, methodParam3, methodParam4);
        }
        catch (Exception ex)
        {
          if (ShouldRetryOnException(ex, ranges, ref attemptCount))
            continue;

          throw;
        }

        break;
      }

      return returnValue;
    }

    /// <summary>
    /// WinHttp form: failures are read from winHttp.ReturnCode after Run rather than caught, so the
    /// same WinHttp instance is reused on every pass.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges)
    {
      byte attemptCount = 0;

      while (true)
      {
        // Run's boolean result is kept only from the last pass; earlier results are discarded when
        // a retry happens.
        bool returnValue = winHttp.Run(url);

        // Checked after every run, even when Run returned true, because the decision rests solely
        // on ReturnCode.
        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        // Returned for success, for codes 0 or 200, or once retries are exhausted or the code
        // matches no range.
        return returnValue;
      }
    }

    /// <summary>
    /// Same loop, also passing request headers to Run.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Adds string post data.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string postData)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, postData);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Adds the ignoreSslErrors flag passed through to Run.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string postData,
      bool ignoreSslErrors)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, postData, ignoreSslErrors);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Same as the headers-and-post-data form, with the body as bytes.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      byte[] postData)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, postData);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Adds an explicit HTTP method with a string body.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      string postData)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Explicit method with a byte-array body.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      byte[] postData)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Adds authentication scheme, credentials and the isAsync flag, all forwarded unchanged on
    /// every attempt.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      string postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Unlike its neighbours this overload takes headers before ranges; callers must pass arguments
    /// in this order.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      string headers,
      ICollection<HttpRetryRange> ranges,
      string method,
      string postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync,
      bool ignoreSslErrors)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync,
                                       ignoreSslErrors);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Adds retrySslUnknownError, forwarded to Run alongside ignoreSslErrors.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      string postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync,
      bool ignoreSslErrors,
      bool retrySslUnknownError)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync,
                                       ignoreSslErrors, retrySslUnknownError);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Authenticated form with a byte-array body.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      byte[] postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Adds a client certificate collection for the SSL handshake.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      byte[] postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync,
      bool ignoreSslErrors,
      X509Certificate2Collection sslAuthCerts)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync,
                                       ignoreSslErrors, sslAuthCerts);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Same as the previous form but supplies the certificate by path instead of as objects.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      byte[] postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync,
      bool ignoreSslErrors,
      string certPath)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(
          url,
          headers,
          method,
          postData,
          scheme,
          userName,
          password,
          isAsync,
          ignoreSslErrors,
          certPath);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    /// <summary>
    /// Fullest form: single certificate, chain and optional path are all forwarded; certPath
    /// defaults to null.
    /// </summary>
    public static bool RunWithRetries(
      WinHttp winHttp,
      string url,
      ICollection<HttpRetryRange> ranges,
      string headers,
      string method,
      byte[] postData,
      WinHttpAuthScheme scheme,
      string userName,
      string password,
      bool isAsync,
      bool ignoreSslErrors,
      bool retrySslUnknownError,
      X509Certificate2 sslAuthCert,
      X509Certificate2Collection sslAuthCertChain,
      string certPath = null)
    {
      byte attemptCount = 0;

      while (true)
      {
        bool returnValue = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync,
                                       ignoreSslErrors, retrySslUnknownError, sslAuthCert, sslAuthCertChain, certPath);

        if (ShouldRetryOnError(winHttp, ranges, ref attemptCount))
          continue;

        return returnValue;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Finds the first range, in the collection's enumeration order, whose inclusive bounds contain
    /// httpCode; e.g. 503 against Http400Errors then Http500Errors matches the second and yields
    /// 1000 ms and 2 attempts.
    /// </summary>
    private static bool IsCodeInRanges(
      ushort httpCode,
      ICollection<HttpRetryRange> ranges,
      out ushort waitToRetryMs,
      out byte maxAttempts)
    {
      waitToRetryMs = 0;
      maxAttempts = 0;

      // With no ranges, or no match, both outputs stay 0 and false is returned, so no retry
      // happens.
      if (ranges.SafeCount() > 0)
      {
        // Overlapping ranges are allowed; only the earliest match supplies the wait and attempt
        // limit.
        foreach (HttpRetryRange range in ranges)
        {
          if (httpCode >= range.StartErrorCode && httpCode <= range.EndErrorCode)
          {
            waitToRetryMs = range.WaitToRetryMs;
            maxAttempts = range.MaxAttempts;

            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Decides whether a thrown exception should trigger another pass, sleeping first when it
    /// should.
    /// </summary>
    private static bool ShouldRetryOnException(Exception ex, ICollection<HttpRetryRange> ranges, ref byte attemptCount)
    {
      // Only WebException is considered; every other exception type returns false and is rethrown
      // by the caller.
      var webEx = ex as WebException;

      if (webEx != null)
      {
        // Incremented before the range check, so a WebException without an HTTP response still
        // counts as an attempt even though it is not retried.
        ++attemptCount;

        var httpResponse = webEx?.Response as HttpWebResponse;

        // Failures without an HttpWebResponse, such as connection-level errors, never reach the
        // range check.
        if (httpResponse != null)
        {
          ushort waitToRetryMs;
          byte maxAttempts;

          // With MaxAttempts 3, the first failure makes the count 1 and the second 2, both
          // retried; the third makes it 3, which is not below 3, so the exception propagates after
          // three runs.
          if (IsCodeInRanges((ushort) httpResponse.StatusCode, ranges, out waitToRetryMs, out maxAttempts))
            if (attemptCount < maxAttempts)
            {
              // Closes the failed response before the next attempt so its connection is released
              // rather than left open while the request is repeated.
              httpResponse.Close();

              // Blocks the calling thread; with the predefined ranges that is one second per
              // retry.
              Thread.Sleep(waitToRetryMs);

              return true;
            }
        }
      }

      return false;
    }

    /// <summary>
    /// WinHttp counterpart of ShouldRetryOnException, reading the status from the object instead of
    /// an exception.
    /// </summary>
    private static bool ShouldRetryOnError(WinHttp winHttp, ICollection<HttpRetryRange> ranges, ref byte attemptCount)
    {
      ushort httpCode = winHttp.ReturnCode;

      // A code of 0 is treated like success: it neither counts as an attempt nor triggers a retry.
      if (httpCode != 0 && httpCode != HttpOkCode)
      {
        // Any other non-200 code counts, including 2xx codes, though it is retried only if some
        // range covers it.
        ++attemptCount;

        ushort waitToRetryMs;
        byte maxAttempts;

        // Same limit rule as the exception path: retry only while the incremented count is below
        // the matching range's MaxAttempts, so MaxAttempts of 0 or 1 never retries.
        if (IsCodeInRanges(httpCode, ranges, out waitToRetryMs, out maxAttempts))
          if (attemptCount < maxAttempts)
          {
            // No response object to release here; the WinHttp instance is simply reused by the
            // next Run.
            Thread.Sleep(waitToRetryMs);

            return true;
          }
      }

      return false;
    }

    #endregion

    /// <summary>
    /// Immutable after construction: an inclusive status-code interval with its own wait and
    /// total-attempt limit.
    /// </summary>
    public class HttpRetryRange
    {
      #region Constructors and Destructor

      /// <summary>
      /// Bounds may be given in either order; wait and attempt limit fall back to the class
      /// defaults.
      /// </summary>
      public HttpRetryRange(
        ushort startErrorCode,
        ushort endErrorCode,
        ushort waitToRetryMs = DefaultRetryMs,
        byte maxAttempts = DefaultAttemptCount)
      {
        // Normalising with Min and Max keeps StartErrorCode not above EndErrorCode, so new
        // HttpRetryRange(599, 500) covers 500 to 599.
        StartErrorCode = Math.Min(startErrorCode, endErrorCode);
        EndErrorCode = Math.Max(startErrorCode, endErrorCode);
        WaitToRetryMs = waitToRetryMs;
        MaxAttempts = maxAttempts;
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Inclusive lower bound compared against the status code in IsCodeInRanges.
      /// </summary>
      public ushort StartErrorCode { get; private set;}

      public ushort EndErrorCode { get; private set;}

      /// <summary>
      /// Milliseconds slept before each retry triggered by this range.
      /// </summary>
      public ushort WaitToRetryMs { get; private set;}

      /// <summary>
      /// Total runs allowed, first included; the retry check requires the failure count to stay
      /// below it.
      /// </summary>
      public byte MaxAttempts { get; private set;}

      #endregion
    }
  }

  #endregion
}
