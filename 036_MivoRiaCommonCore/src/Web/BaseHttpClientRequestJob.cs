/*
 * Sends one HTTP request per job run through a shared HttpClient, building headers and body from
 * virtual hooks and handing the response to an abstract validator. The synchronous DoWebRequest
 * override blocks on DoWebRequestAsync with no token, so every run gets its own timeout from
 * DefaultTimeoutMilliseconds, because the shared clients never time out themselves. Failures are
 * logged unless NoLogging is set, passed to HandleException and reported as false.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Interfaces.Core;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Common.Core.Log;

namespace MivoRia.Common.Core.Web
{
    public abstract class BaseHttpClientRequestJob : BaseWebRequestJob
    {
        private HttpClient _httpClient;

        /// <summary>
        /// Shared by all instances of all subclasses; its timeout is infinite, so each request's
        /// limit comes only from its cancellation token.
        /// </summary>
        private static HttpClient _httpClientStatic;
        private static HttpClient _httpClientStaticIgnoreHostValidation;
        protected static HttpClient HttpClientStatic
        {
            get
            {
                return _httpClientStatic;
            }
        }
        protected static HttpClient HttpClientStaticIgnoreHostValidation
        {
            get
            {
                return _httpClientStaticIgnoreHostValidation;
            }
        }

        protected bool NoLogging { get; set; }

        static BaseHttpClientRequestJob()
        {
            _httpClientStatic = new HttpClient
            {
                Timeout = Timeout.InfiniteTimeSpan
            };
            // This handler accepts a server certificate that has no errors or only a host name
            // mismatch, and rejects any other error, including a name mismatch combined with
            // another error, because the flags must equal one value exactly.
            var clientHandlerIgnoreHostValidation = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateNameMismatch
            };
            _httpClientStaticIgnoreHostValidation = new HttpClient(clientHandlerIgnoreHostValidation)
            {
                Timeout = Timeout.InfiniteTimeSpan
            };
        }

        /// <summary>
        /// Uses the shared client with standard certificate checks.
        /// </summary>
        protected BaseHttpClientRequestJob(string timeIntervalKey, string serverUrl)
            : this(BaseHttpClientRequestJob.HttpClientStatic, timeIntervalKey, serverUrl)
        {

        }

        /// <summary>
        /// Applies only when DoWebRequestAsync receives CancellationToken.None; a token from the
        /// caller replaces it.
        /// </summary>
        protected int DefaultTimeoutMilliseconds { get; set; } = 30000;
        protected HttpMethod HttpMethod { get; set; } = HttpMethod.Get;
        protected BaseHttpClientRequestJob(
            HttpClient httpClient,
            string timeIntervalKey,
            string serverUrl)
            : base(timeIntervalKey, serverUrl)
        {
            this._httpClient = httpClient;
        }
        
        /// <summary>
        /// Returns raw header text with one "Name: value" per line; null or empty adds no headers.
        /// </summary>
        protected virtual string GetNextWebRequestHeaders()
        {
            return null;
        }

        /// <summary>
        /// The returned text is placed directly before "url=" in warning messages, with nothing in
        /// between.
        /// </summary>
        protected virtual string GetJobDetails()
        {
            return string.Empty;
        }

        protected virtual async Task<bool> DoWebRequestAsync(CancellationToken token)
        {
            ILogger log = this.NoLogging ? null : this.Log;
            string url = GetNextWebRequestUrl();
            var method = this.HttpMethod;
            CancellationTokenSource cancellationTokenSourceIfCreatedHere = null;

            if (token == CancellationToken.None)
            {
                // Create a new CancellationTokenSource with timeout
                cancellationTokenSourceIfCreatedHere = new CancellationTokenSource(DefaultTimeoutMilliseconds);
                token = cancellationTokenSourceIfCreatedHere.Token; 
            }

            try
            {
                using (var request = new HttpRequestMessage(this.HttpMethod, url))
                {
                    // Next Web Headers
                    string nextWebRequestHeaders = GetNextWebRequestHeaders();
                    if (!string.IsNullOrEmpty(nextWebRequestHeaders))
                    {
                        // Splitting on both CR and LF and dropping empty entries handles CRLF and
                        // LF endings alike; each line splits at its first colon only, so "X-A:
                        // b:c" gives name X-A and value b:c, and a line with no colon is skipped.
                        var lines = nextWebRequestHeaders.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                        {
                            var parts = line.Split(new char[] { ':' }, 2);
                            if (parts.Length == 2)
                                request.Headers.Add(parts[0].Trim(), parts[1].Trim());
                        }
                    }
                    // The data is stored on the instance before sending, but it becomes the body
                    // only for POST or PUT and is ignored for other methods.
                    this.PostData = AcquirePostData();
                    if (this.PostData != null)
                    {
                        if (method == HttpMethod.Post || method == HttpMethod.Put)
                        {
                            request.Content = new ByteArrayContent(this.PostData);
                        }
                    }
                    // When the token created here expires, the cancellation exception is caught by
                    // the general handler below.
                    using (HttpResponseMessage response = await _httpClient.SendAsync(request, token).ConfigureAwait(false))
                    {
                        if (await ValidateResponseDataAsync(response))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Transport failures are logged without a stack trace, while the handler below
                // includes one.
                log?.Warn("{0}.DoWebRequestAsync - {1} - {2}url=\"{3}\", message=\"{4}\"",
                    this.GetType().Name, "HttpRequestException", GetJobDetails(), url, httpEx.Message);
                HandleException(httpEx);
                return false;
            }
            catch (Exception ex)
            {
                log?.Warn("{0}.DoWebRequestAsync - {1} - {2}url=\"{3}\", message=\"{4}\"\r\n{5}",
                    this.GetType().Name, ex.GetType().Name, GetJobDetails(), url, ex.Message, ex.StackTrace);
                HandleException(ex);
                return false;
            }
            finally
            {
                // Disposes only a source created in this call and leaves a caller's token alone.
                cancellationTokenSourceIfCreatedHere?.Dispose();
            }
        }

        protected override bool DoWebRequest()
        {
            // Passing None makes DoWebRequestAsync create its own timeout token.
            return DoWebRequestAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        protected abstract Task<bool> ValidateResponseDataAsync(HttpResponseMessage response);
    }
}
