using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// Utility class that provides methods to send web requests and retry on specified error codes.
    /// </summary>
    public static class HttpRequestUtility
    {
        /// <summary>
        /// The default retry ms.
        /// </summary>
        public const ushort DefaultRetryMs = 1000;

        /// <summary>
        /// The default attempt count.
        /// </summary>
        public const byte DefaultAttemptCount = 2;

        /// <summary>
        /// The OK status code.
        /// </summary>
        private const ushort HttpOkCode = (ushort)HttpStatusCode.OK;

        /// <summary>
        /// HTTP 4xx errors.
        /// </summary>
        public static readonly HttpRetryRange[] Http400Errors =
            {
                new HttpRetryRange((ushort)HttpStatusCode.BadRequest, // 400
                                   499)
            };

        /// <summary>
        /// HTTP 5xx errors.
        /// </summary>
        public static readonly HttpRetryRange[] Http500Errors =
            {
                new HttpRetryRange((ushort)HttpStatusCode.InternalServerError, // 500
                                   599)
            };

        /// <summary>
        /// Encapsulates the range of HTTP errors to retry.
        /// </summary>
        public class HttpRetryRange
        {
            /// <summary>
            /// Gets the start of the error code range to retry.
            /// </summary>
            /// <value>
            /// The error start.
            /// </value>
            public ushort StartErrorCode { get; private set; }

            /// <summary>
            /// Gets the end of the error code range to retry.
            /// </summary>
            /// <value>
            /// The error end.
            /// </value>
            public ushort EndErrorCode { get; private set; }

            /// <summary>
            /// Gets the wait in milliseconds to retry.
            /// </summary>
            /// <value>
            /// The wait to retry ms.
            /// </value>
            public ushort WaitToRetryMs { get; private set; }

            /// <summary>
            /// Gets the maximum retry attempts for the specified error code range.
            /// </summary>
            /// <value>
            /// The maximum attempts.
            /// </value>
            public byte MaxAttempts { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="HttpRetryRange"/> class.
            /// Parameters indicate if code is in range, and the time in milliseconds to wait to retry if code is inside bounds.
            /// </summary>
            /// <param name="startErrorCode">The start error code.</param>
            /// <param name="endErrorCode">The end error code.</param>
            /// <param name="waitToRetryMs">The wait to retry ms.</param>
            /// <param name="maxAttempts">The maximum attempts.</param>
            public HttpRetryRange(ushort startErrorCode, ushort endErrorCode, ushort waitToRetryMs = DefaultRetryMs, byte maxAttempts = DefaultAttemptCount)
            {
                // The bounds are put in order whichever way they are passed. For example, (599,
                // 500) gives Start 500 and End 599. Both ends are inclusive in IsCodeInRanges.
                this.StartErrorCode = Math.Min(startErrorCode, endErrorCode);
                this.EndErrorCode = Math.Max(startErrorCode, endErrorCode);
                this.WaitToRetryMs = waitToRetryMs;
                this.MaxAttempts = maxAttempts;
            }
        }

        /// <summary>
        /// Runs the method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T">Method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam">Method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>The result of the method invocation.</returns>
        public static TResult RunWithRetries<T, TResult>(Func<T, TResult> runMethod, T methodParam, ICollection<HttpRetryRange> ranges)
        {
            // The counter is a local value, so each call to this method gets its own attempt
            // budget, even when ranges are shared.
            byte attemptCount = 0;
            while (true)
            {
                try
                {
                    // Each retry invokes the delegate again with the same argument, so any side
                    // effects it has are repeated on every attempt.
                    return runMethod.Invoke(methodParam);
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        // The bare throw keeps the original stack trace. It rethrows the last
                        // failure once retries are used up or the exception does not qualify.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T1">First method param type.</typeparam>
        /// <typeparam name="T2">Second method param type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam1">First method param.</param>
        /// <param name="methodParam2">Second method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        public static void RunWithRetries<T1, T2>(Action<T1, T2> runMethod, T1 methodParam1, T2 methodParam2, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;
            while (true)
            {
                try
                {
                    // Each retry calls the action again with the same two arguments, so any side
                    // effects it has are repeated.
                    runMethod.Invoke(methodParam1, methodParam2);
                    // A successful call returns at once. Only a thrown exception can lead to a
                    // retry.
                    return;
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T1">First method param type.</typeparam>
        /// <typeparam name="T2">Second method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam1">First method param.</param>
        /// <param name="methodParam2">Second method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>The result of the method invocation.</returns>
        public static TResult RunWithRetries<T1, T2, TResult>(Func<T1, T2, TResult> runMethod, T1 methodParam1, T2 methodParam2, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;
            while (true)
            {
                try
                {
                    // Each retry calls the delegate again with the same arguments. The first call
                    // that does not throw returns its value.
                    return runMethod.Invoke(methodParam1, methodParam2);
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T1">First method param type.</typeparam>
        /// <typeparam name="T2">Second method param type.</typeparam>
        /// <typeparam name="T3">Third method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam1">First method param.</param>
        /// <param name="methodParam2">Second method param.</param>
        /// <param name="methodParam3">Third method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>The result of the method invocation.</returns>
        public static TResult RunWithRetries<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> runMethod, T1 methodParam1, T2 methodParam2, T3 methodParam3, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;
            while (true)
            {
                try
                {
                    // Each retry calls the delegate again with the same arguments. The first call
                    // that does not throw returns its value.
                    return runMethod.Invoke(methodParam1, methodParam2, methodParam3);
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T">Method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam">Method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>The result of the method invocation.</returns>
        public static async Task<TResult> RunWithRetriesAsync<T, TResult>(Func<T, Task<TResult>> runMethod, T methodParam, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;
            while (true)
            {
                try
                {
                    // A new task is created on every attempt by invoking the delegate again.
                    // Awaiting inside the try is what lets a faulted task's exception reach the
                    // catch and be retried.
                    return await runMethod.Invoke(methodParam);
                }
                catch (Exception ex)
                {
                    // A retry decision here sleeps on the thread running the continuation, inside
                    // the catch, before the loop starts the next attempt.
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T1">First method param type.</typeparam>
        /// <typeparam name="T2">Second method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam1">First method param.</param>
        /// <param name="methodParam2">Second method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>The result of the method invocation.</returns>
        public static async Task<TResult> RunWithRetriesAsync<T1, T2, TResult>(Func<T1, T2, Task<TResult>> runMethod, T1 methodParam1, T2 methodParam2, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;

            while (true)
            {
                try
                {
                    // The delegate is invoked again for each retry, so each attempt gets a fresh
                    // task. The await is needed for the catch to see failures of the task.
                    return await runMethod.Invoke(methodParam1, methodParam2);
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T1">First method param type.</typeparam>
        /// <typeparam name="T2">Second method param type.</typeparam>
        /// <typeparam name="T3">Third method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam1">First method param.</param>
        /// <param name="methodParam2">Second method param.</param>
        /// <param name="methodParam3">Third method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>The result of the method invocation.</returns>
        public static async Task<TResult> RunWithRetriesAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, Task<TResult>> runMethod, T1 methodParam1, T2 methodParam2, T3 methodParam3, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;

            while (true)
            {
                try
                {
                    // The delegate is invoked again for each retry, so each attempt gets a fresh
                    // task. The await is needed for the catch to see failures of the task.
                    return await runMethod.Invoke(methodParam1, methodParam2, methodParam3);
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a method with retries as configured in the list of retry ranges.
        /// </summary>
        /// <typeparam name="T1">First method param type.</typeparam>
        /// <typeparam name="T2">Second method param type.</typeparam>
        /// <typeparam name="T3">Third method param type.</typeparam>
        /// <typeparam name="T4">Fourth method param type.</typeparam>
        /// <typeparam name="TResult">Method return type.</typeparam>
        /// <param name="runMethod">Method to call.</param>
        /// <param name="methodParam1">First method param.</param>
        /// <param name="methodParam2">Second method param.</param>
        /// <param name="methodParam3">Third method param.</param>
        /// <param name="methodParam4">Fourth method param.</param>
        /// <param name="ranges">Retry ranges.</param>
        /// <returns>Th result of the method invocation.</returns>
        public static async Task<TResult> RunWithRetriesAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, Task<TResult>> runMethod, T1 methodParam1, T2 methodParam2, T3 methodParam3, T4 methodParam4, ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;

            while (true)
            {
                try
                {
                    // The delegate is invoked again for each retry, so each attempt gets a fresh
                    // task. The await is needed for the catch to see failures of the task.
                    return await runMethod.Invoke(methodParam1, methodParam2, methodParam3, methodParam4);
                }
                catch (Exception ex)
                {
                    if (!ShouldRetryOnException(ex, ranges, ref attemptCount))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // Run always executes at least once. The loop condition reads winHttp.ReturnCode,
                // which comes from the call just made, so Run must update it on every call for the
                // retry decision to be correct.
                isOk = winHttp.Run(url);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            // The result reflects only the last attempt. Earlier failed attempts are not reported.
            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges,
            string headers)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // The same headers go with every attempt, and the loop stops under the ReturnCode
                // rules in ShouldRetryOnError.
                isOk = winHttp.Run(url, headers);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="postData">The post data.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges,
            string headers,
            string postData)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // The same request is sent again on each retry, so a server that accepts it may
                // receive the post data more than once.
                isOk = winHttp.Run(url, headers, postData);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="ignoreSslErrors">If set to <c>true</c> ignore SSL errors.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges,
            string headers,
            string postData,
            bool ignoreSslErrors)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // The SSL option is passed again on every attempt, so each retry uses the same
                // setting.
                isOk = winHttp.Run(url, headers, postData, ignoreSslErrors);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="postData">The post data.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges,
            string headers,
            byte[] postData)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // The byte array is passed again on each retry, so it must not be changed between
                // attempts.
                isOk = winHttp.Run(url, headers, postData);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges,
            string headers,
            string method,
            string postData)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // The same method and body are sent on every attempt, so a request that is not
                // idempotent may be repeated.
                isOk = winHttp.Run(url, headers, method, postData);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
        public static bool RunWithRetries(
            WinHttp winHttp,
            string url,
            ICollection<HttpRetryRange> ranges,
            string headers,
            string method,
            byte[] postData)
        {
            byte attemptCount = 0;
            bool isOk;

            do
            {
                // The same method and body are sent on every attempt, so a request that is not
                // idempotent may be repeated.
                isOk = winHttp.Run(url, headers, method, postData);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // The credentials and the isAsync flag are passed again unchanged on each attempt.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <param name="ignoreSslErrors">If set to <c>true</c> ignore SSL errors.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // The credentials and the isAsync flag are passed again unchanged on each attempt.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s or 500s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <param name="ignoreSslErrors">If set to <c>true</c> ignore SSL errors.</param>
        /// <param name="retrySslUnknownError">
        /// Use a retry loop to check for SSL unknown errors. This is not done by default.
        /// </param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // retrySslUnknownError is handed to Run itself. Any looping it causes happens
                // inside Run, in addition to the range-based retries of this loop.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors, retrySslUnknownError);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // The credentials and the isAsync flag are passed again unchanged on each attempt.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s or 500s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <param name="ignoreSslErrors">If set to <c>true</c> ignore SSL errors.</param>
        /// <param name="sslAuthCerts">The SSL auth certs.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // The same certificate collection is passed to every attempt.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors, sslAuthCerts);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s or 500s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <param name="ignoreSslErrors">If set to <c>true</c> ignore SSL errors.</param>
        /// <param name="certPath">The SSL cert to authenticate the HTTP request.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // The same certificate path is passed to every attempt.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors, certPath);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Runs the Web Request with retries and returns the boolean indicating whether server responded with a 200 (OK).
        /// The retries are done for the rand indexes if the exceptions are 400s or 500s as configured in the ranges.
        /// </summary>
        /// <param name="winHttp">The Web Request instance.</param>
        /// <param name="url">The Url.</param>
        /// <param name="ranges">The range of errors to retry.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="method">The method.</param>
        /// <param name="postData">The post data.</param>
        /// <param name="scheme">The authentication scheme.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAsync">If set to <c>true</c> is the call async.</param>
        /// <param name="ignoreSslErrors">If set to <c>true</c> ignore SSL errors.</param>
        /// <param name="retrySslUnknownError">
        /// Use a retry loop to check for SSL unknown errors. This is not done by default.
        /// </param>
        /// <param name="sslAuthCert">The SSL auth certificate.</param>
        /// <param name="sslAuthCertChain">The SSL auth certificate chain.</param>
        /// <param name="certPath">The SSL cert to authenticate the HTTP request.</param>
        /// <returns>True if server responds with a 200 OK or else False.</returns>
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
            bool isOk;

            do
            {
                // All the certificate arguments are passed again unchanged on each attempt.
                // certPath may be null, which is its default.
                isOk = winHttp.Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors, retrySslUnknownError, sslAuthCert, sslAuthCertChain, certPath);
            } while (ShouldRetryOnError(winHttp, ranges, ref attemptCount));

            return isOk;
        }

        /// <summary>
        /// Determines whether to try one more time based on Web Exceptions.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="ranges">The ranges of HTTP errors to check.</param>
        /// <param name="attemptCount">The attempt count.</param>
        /// <returns>
        /// True if further processing can continue else false (in case of an error).
        /// </returns>
        private static bool ShouldRetryOnException(
            Exception ex,
            ICollection<HttpRetryRange> ranges,
            ref byte attemptCount)
        {
            // Exceptions of any type other than WebException fall through to false, so the caller
            // rethrows them on the first failure whatever the ranges say.
            var webException = ex as WebException;
            if (webException != null)
            {
                // One counter covers all ranges within a run, so failures under one range use up
                // attempts allowed by another. For example, a 503 followed by a 404 gives a count
                // of 2 when the 404's range is checked. The counter is raised only for
                // WebException, so any other exception leaves it unchanged, but that exception is
                // rethrown straight away.
                attemptCount++;
                // The status is read from the error response carried by the exception. Its
                // HttpStatusCode value is cast to ushort for the range check.
                var errorResponse = webException.Response as HttpWebResponse;
                // A WebException with no HttpWebResponse has no status code to match, so it is
                // never retried and is rethrown after the first failure.
                if (errorResponse != null)
                {
                    // MaxAttempts counts every call, the first one included, because attemptCount
                    // is raised before the test. With the default of 2, the first failure gives a
                    // count of 1, which is below 2, so one wait and one retry follow. The second
                    // failure gives 2, which is not below 2, so the exception propagates. That
                    // makes two calls in total. A MaxAttempts of 0 or 1 never retries.
                    if (IsCodeInRanges((ushort)errorResponse.StatusCode, ranges, out ushort waitToRetry, out byte maxAttempts) &&
                        attemptCount < maxAttempts)
                    {
                        errorResponse.Close();

                        // The wait blocks the current thread for up to 65535 ms, the ushort limit,
                        // before the caller's loop invokes the delegate again.
                        Thread.Sleep(waitToRetry);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether to try one more time based on HTTP Error codes.
        /// </summary>
        /// <param name="winHttp">The instance of WinHTTP that is associated with the HTTP operation.</param>
        /// <param name="ranges">The ranges of HTTP errors to check.</param>
        /// <param name="attemptCount">The attempt count.</param>
        /// <returns>
        /// True if further processing can continue else false (in case of an error).
        /// </returns>
        private static bool ShouldRetryOnError(
            WinHttp winHttp,
            ICollection<HttpRetryRange> ranges,
            ref byte attemptCount)
        {
            switch (winHttp.ReturnCode)
            {
                // A zero ReturnCode ends the loop without raising the counter and without a wait.
                // The caller then returns whatever Run reported for that one call.
                case 0: // Happens when there are some intermittant connectivity issues
                    break;
                // A 200 also ends the loop at once. It is tested before default because 200 could
                // fall inside a caller's range, and it must never be retried. Case labels need a
                // constant, which is why HttpOkCode is declared const.
                case HttpOkCode: // Not an error, but we've seen sift get an OK periodically
                    break;
                default:
                    // Any non-zero, non-200 code counts as a failed attempt even when no range
                    // matches. With no match, MaxAttempts is 0 and the loop stops here.
                    attemptCount++;
                    // The same counting rule holds here. With a range of wait 1000 and MaxAttempts
                    // 3, a run that keeps failing makes three calls with two one-second waits
                    // between them, and then returns the result of the third call.
                    if (IsCodeInRanges(winHttp.ReturnCode, ranges, out ushort waitToRetry, out byte maxAttempts) &&
                        attemptCount < maxAttempts)
                    {
                        // The wait blocks the current thread for WaitToRetryMs before the do-while
                        // runs winHttp.Run again on the same instance.
                        Thread.Sleep(waitToRetry);
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified HTTP code is in the specified code ranges.
        /// </summary>
        /// <param name="httpCode">The HTTP code.</param>
        /// <param name="ranges">The ranges of HTTP errors to check.</param>
        /// <param name="waitToRetryMs">The wait to retry time.</param>
        /// <param name="maxAttempts">The maximum retry attempts.</param>
        /// <returns>True if it is in one of the ranges else false.</returns>
        private static bool IsCodeInRanges(
            ushort httpCode,
            ICollection<HttpRetryRange> ranges,
            out ushort waitToRetryMs,
            out byte maxAttempts)
        {
            // Both outputs start at 0 so that a code outside every range yields MaxAttempts 0.
            // Callers also test the return value, so a miss never retries.
            waitToRetryMs = 0;
            maxAttempts = 0;
            // An empty collection matches no code, so no call is retried.
            if (ranges.SafeCount() > 0)
            {
                // The first range that contains the code wins, in the collection's enumeration
                // order. Where ranges overlap, the later ones are never used for codes in the
                // overlap, so their wait and attempt limit have no effect there.
                foreach (HttpRetryRange range in ranges)
                {
                    // Both ends are inclusive. A range built with the same start and end matches
                    // exactly one code.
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
    }
}
