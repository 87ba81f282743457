using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Common.Interfaces.Core;
using System.Net.Security;

namespace MivoRia.Common.Core.Web
{
	/// <summary>
	/// Provides the web agents an HTTP method for executing the HttpRequestJob.
	/// </summary>
	public abstract class BaseHttpClientRequestJob : BaseWebRequestJob
	{
		/// <summary>
		/// Static HttpClient instance to be shared across jobs.
		/// </summary>
		protected static HttpClient HttpClientStatic
		{
			// Shared by every job built with the short constructor. Its timeout is infinite, so
			// the only time limit is the token passed to SendAsync.
			get;
		}

		/// <summary>
		/// Also has an infinite timeout, and its handler accepts certificates whose only policy
		/// error is a host name mismatch. A job uses it only by passing it to the constructor that
		/// takes an HttpClient.
		/// </summary>
		protected static HttpClient HttpClientStaticIgnoreHostValidation
		{
			get;
		}
		/// <summary>
		/// Used only when DoWebRequestAsync receives CancellationToken.None. The synchronous
		/// DoWebRequest always passes None.
		/// </summary>
		protected int DefaultTimeoutMilliseconds { get; set; } = 30 * 1000; // 30 seconds

		protected HttpMethod HttpMethod
		{
			get;
			set;
		} = HttpMethod.Get;

		protected bool NoLogging
		{
			get;
			set;
		}

		static BaseHttpClientRequestJob()
		{
			// Common infinite timeout
			HttpClientStatic = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

			// Accept certificates whose host name does not match
			var handler = new HttpClientHandler {
				ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) =>
				{
					// SslPolicyErrors is a flags value, so a name mismatch combined with any chain
					// or availability error takes the reject branch.
					if (errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateNameMismatch) {
					    return true;
					} else {
					    return false;
					}
				}
			};
			// Common infinite timeout
			HttpClientStaticIgnoreHostValidation = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
		}

		/// <summary>
		/// Protected constructor instantiates web request job using the shared HttpClient
		/// </summary>
		/// <param name="timeIntervalKey"></param>
		/// <param name="serverUrl"></param>
		protected BaseHttpClientRequestJob(string timeIntervalKey, string serverUrl) : this(HttpClientStatic, timeIntervalKey, serverUrl) {}

		/// <summary>
		/// Private member to hold the HttpClient which is used in perform the web request job.
		/// </summary>
		private HttpClient _httpClient;

		/// <summary>
		/// Protected constructor instantiates web request job using the argument HttpClient
		/// </summary>
		/// <param name="httpClient"></param>
		/// <param name="timeIntervalKey"></param>
		/// <param name="serverUrl"></param>
		protected BaseHttpClientRequestJob(HttpClient httpClient, string timeIntervalKey, string serverUrl) : base (timeIntervalKey, serverUrl)
		{
			_httpClient = httpClient;
		}

		/// <summary>
		/// Subclass may override to generate request-specific request headers.
		/// </summary>
		/// <returns></returns>
		protected virtual string GetNextWebRequestHeaders() { return null; }

		/// <summary>
		/// Subclasses must implement this to provide logic for processing the response to an HTTP Request.
		/// </summary>
		/// <param name="response"></param>
		/// <returns></returns>
		protected abstract Task<bool> ValidateResponseDataAsync(HttpResponseMessage response);

		/// <summary>
		/// Subclasses may override to add any contextual information specific to the details of their particular job.
		/// </summary>
		/// <returns></returns>
		protected virtual string GetJobDetails() { return string.Empty; }

		protected virtual async Task<bool> DoWebRequestAsync(CancellationToken token)
		{
		    var logger = this.NoLogging ? null : this.Log;
			var url = GetNextWebRequestUrl();
			var method = HttpMethod;
			CancellationTokenSource cts = null;
			// A token from the caller replaces the default timeout entirely. The source created
			// here is disposed in finally.
			if (token == CancellationToken.None)
			{
				cts = new CancellationTokenSource(this.DefaultTimeoutMilliseconds);
				token = cts.Token;
			}
			try
			{
				using (var request = new HttpRequestMessage(HttpMethod, url))
				{
					// Add the request-specific headers.
					var requestHeaders = GetNextWebRequestHeaders();
					if (!string.IsNullOrEmpty(requestHeaders))
					{
						// Expects one "Name: value" per line. Splitting at the first colon only
						// keeps values that contain colons intact, and lines without a colon are
						// skipped. A header name that the request headers refuse throws, and the
						// catch below turns that into false.
						var headers = requestHeaders.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
						foreach (var rawHeader in headers)
						{
							var headerTokens = rawHeader.Split(new[] { ':' }, 2);
							if (headerTokens.Length == 2)
							{
								request.Headers.Add(headerTokens[0].Trim(), headerTokens[1].Trim());
							}
						}
					}
					// PostData is refreshed on every call, but a body is attached only for POST
					// and PUT. Other methods send no content even when data exists.
					PostData = AcquirePostData();
					if (PostData != null)
					{
						if (method == HttpMethod.Post || method == HttpMethod.Put)
						{
							// HttpClient deals only with content streams...Use a byte array as the underlying data for the content.
							request.Content = new ByteArrayContent(PostData);
						}
					}
					using (var response = await _httpClient.SendAsync(request, token).ConfigureAwait(false))
					{
						return await ValidateResponseDataAsync(response);
					}
				}
			}
			catch (HttpRequestException httpEx)
			{
                // Failures are never rethrown. They are logged unless NoLogging is set, always
                // passed to HandleException, and reported as false.
                logger?.Warn ("{0}.DoWebRequestAsync - HttpRequestException - {1}url=\"{2}\", message=\"{3}\"", GetType().Name, GetJobDetails(), url, httpEx.Message);
                HandleException (httpEx);
				return false;
			}
			catch (Exception ex)
			{
                // A timeout from the default token arrives here as a cancellation exception.
                logger?.Warn ("{0}.DoWebRequestAsync - {1} - {2}url=\"{3}\", message=\"{4}\"\r\n{5}", GetType ().Name, GetJobDetails (), ex.GetType ().Name, url, ex.Message, ex.StackTrace);
                HandleException (ex);
				return false;
			}
			finally
			{
				cts?.Dispose();
			}
		}
		/// <summary>
		/// Subclasses must implement this to provide logic for processing the response to an HTTP Request.
		/// </summary>
		/// <returns></returns>
		protected override bool DoWebRequest()
		{
			// Blocks the calling thread until the request finishes or the default timeout cancels
			// it.
			return this.DoWebRequestAsync(CancellationToken.None).GetAwaiter().GetResult();
		}
	}
}
