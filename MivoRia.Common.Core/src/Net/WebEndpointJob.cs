/*
 * Drains the WebEndpointQueueJobPool singleton, which Initialize requires, one WebEndpointData at
 * a time. HasMoreWebRequests dequeues an entry into NextResult, and DoWebRequest builds an
 * HttpRequestMessage from its method, URL, body and header text and sends it synchronously through
 * a shared static HttpClient. Every outcome, including an exception, ends in the private
 * ValidateResponseData. That method logs the request, records timing and body-length metrics, and
 * reports success and a removal flag to the pool through UpdateStatus. NextResult is the state all
 * these steps share, so each step reads the entry most recently dequeued.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.Net
{
	/// <summary>
	/// Sends the queued web endpoint requests and reports each outcome back to the queue pool.
	/// </summary>
	public class WebEndpointJob : BaseWinHttpWebRequestJob
	{
		private const string ClassName = "WebEndpointJob";

		const string TimeIntervalKeyHttpEndpointJob = "HttpEndpointJob";
		/// <summary>
		/// Metric key for the body-length series, which evaluates to "HttpEndpointJob-DataLength".
		/// </summary>
		const string TimeIntervalKeyHttpEndpointJobDataLength = TimeIntervalKeyHttpEndpointJob + "-" + "DataLength";

		private WebEndpointQueueJobPool _apiEndpointJobPool;

		public WebEndpointData NextResult { get; set; }

		/// <summary>
		/// One client serves every instance of this job, with its timeout taken from
		/// WebEndpointQueueJobPool.TimeoutSecs.
		/// </summary>
		static HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(WebEndpointQueueJobPool.TimeoutSecs) };

		/// <summary>
		/// Headers are newline-separated "Name: value" lines. Lines with no colon, or a colon at
		/// the start, are skipped. Content headers must go on req.Content, so on a request without a
		/// body these headers are skipped.
		/// </summary>
		private void AddHeadersToRequest(string headers, HttpRequestMessage req)
		{
			if (!string.IsNullOrEmpty(headers))
			{
				var lines = headers.Split('\n');
				foreach (var headerLine in lines)
				{
					// Trim also strips a trailing '\r', so CRLF-separated header text parses the
					// same as LF-separated text; e.g. "Accept: text/html\r" gives name "Accept"
					// and value "text/html".
					var headerLine2 = headerLine.Trim();
					var colonIndex = headerLine2.IndexOf(':');
					if (0 < colonIndex)
					{
						var name = headerLine2.Substring(0, colonIndex).Trim();
						var value = headerLine2.Substring(colonIndex + 1).Trim();
						switch (name.ToLowerInvariant())
						{
							// Content
							case "allow":
								req.Content?.Headers.Add("Allow", value);
								break;
							case "content-disposition":
								req.Content?.Headers.Add("Content-Disposition", value);
								break;
							case "content-encoding":
								req.Content?.Headers.Add("Content-Encoding", value);
								break;
							case "content-language":
								req.Content?.Headers.Add("Content-Language", value);
								break;
							case "content-length":
								// A Content-Length value that does not parse as an int is dropped
								// rather than sent.
								int num;
								if (int.TryParse(value, out num))
								{
									req.Content?.Headers.Add("Content-Length", num.ToString());
								}
								break;
							case "content-location":
								req.Content?.Headers.Add("Content-Location", value);
								break;
							case "content-md5":
								req.Content?.Headers.Add("Content-MD5", value);
								break;
							case "content-range":
								req.Content?.Headers.Add("Content-Range", value);
								break;
							case "content-type":
								req.Content?.Headers.Add("Content-Type", value);
								break;
							case "expires":
								req.Content?.Headers.Add("Expires", value);
								break;
							case "last-modified":
								req.Content?.Headers.Add("Last-Modified", value);
								break;
							// anything else goes to request headers
							default:
								// HttpRequestHeaders.Add throws on names or values it rejects.
								// That exception reaches DoWebRequest's catch, so the request
								// counts as failed.
								req.Headers.Add(name, value);
								break;
						}
					}
				}
			}
		}

		public WebEndpointJob()
			: base(TimeIntervalKeyHttpEndpointJob, null)
		{
		}

		public override bool DoWork()
		{
			bool success = true;
			if (!IsInUnitTestMode)
			{
				// Stops at the first failed request and leaves the remaining entries queued for a
				// later DoWork.
				while (HasMoreWebRequests())
				{
					success = DoWebRequest();
					if (false == success)
					{
						break;
					}
				}
			}
			else
			{
				// In unit-test mode nothing is dequeued; only an entry already placed in
				// NextResult is sent.
				if (NextResult != null)
				{
					success = DoWebRequest();
				}
			}

			return success;
		}

		protected override WinHttpMethod? HttpMethod
		{
			get { return NextResult?.HttpMethod; }
		}

		protected override void Initialize()
		{
			// Must be set before base.Initialize runs, because HasMoreWebRequests dequeues from
			// this pool.
			_apiEndpointJobPool = WebEndpointQueueJobPool.Instance;
			if (_apiEndpointJobPool == null)
			{
				throw new Utility.SingletonNotInitializedException("WebEndpointQueueJobPool");
			}

			base.Initialize();
		}

		protected override bool DoWebRequest()
		{
			Clear();

			var success = true;
			var url = GetNextWebRequestUrl();
			var headers = GetNextWebRequestHeaders();
			try
			{
				var postData = AcquirePostData();
				var httpMethod = NextResult == null ? (postData != null ? WinHttpMethod.POST : WinHttpMethod.GET) : NextResult.HttpMethod;
				var httpMethodStr = httpMethod.ToString().ToUpperInvariant();
				var hrm = new HttpRequestMessage(new HttpMethod(httpMethodStr), url){Content = postData != null ? new ByteArrayContent(postData) : null};
				AddHeadersToRequest(headers, hrm);
				// Blocks the calling thread until the response arrives or the client timeout
				// throws; a timeout or a network error goes to HandleException.
				var resp = _httpClient.SendAsync(hrm).ConfigureAwait(false).GetAwaiter().GetResult();
				int statusCode = (int)resp.StatusCode;
				ushort returnCode = (ushort)statusCode;
				// Only the status code is passed on, and the response body is never read.
				ValidateResponseData(returnCode, null);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				success = false;
			}

			return success;
		}

		protected override bool HasMoreWebRequests()
		{
			// Returns false without dequeuing when the pool is missing or not yet initialized.
			NextResult = _apiEndpointJobPool?.IsInitialized ?? false ? _apiEndpointJobPool.Dequeue() : null;
			return NextResult != null;
		}

		protected override string GetNextWebRequestUrl()
		{
			return NextResult?.Url;
		}

		protected override string GetNextWebRequestHeaders()
		{
			return NextResult?.Headers;
		}

		/// <summary>
		/// Returns the request body for any method other than GET.
		/// </summary>
		/// <returns>byte array of the request body, or null for a GET request</returns>
		protected override byte[] AcquirePostData()
		{
			// Any method other than GET sends PostData, which may itself be null.
			if (NextResult.HttpMethod != WinHttpMethod.GET)
			{
				return NextResult.PostData;
			}

			return null;
		}

		/// <summary>
		/// The response body is not inspected.
		/// </summary>
		protected override bool ValidateResponseData(byte[] responseData)
		{
			return false;
		}

		private void ValidateResponseData(ushort returnCode, string exceptionMessage = null)
		{
			var startTimeUtc = this.StartRequestTimeUtc;
			// Return code 0 comes only from HandleException. For example, 200 is a success with no
			// removal, 302 is a failure that keeps the entry, and 404 or 0 is a failure that
			// removes it.
			var remove = returnCode == 0 || 400 <= returnCode;

			bool success = returnCode >= 200 && returnCode < 300;
			var milliseconds = this.CurrentRequestTimeSpanMSec;

			LogResponseData(returnCode, success, milliseconds, exceptionMessage);
			AddMetric(startTimeUtc, success, (int)milliseconds);
			// Records the body length in bytes under the DataLength key, using 0 when there is no
			// body.
			TimeIntervalMetricJobObject?.AddMetric(TimeIntervalKeyHttpEndpointJobDataLength, startTimeUtc, 0, success, NextResult.PostData?.Length ?? 0 ,false,null,null,null);
			_apiEndpointJobPool?.UpdateStatus(NextResult, success, returnCode, remove);
		}

		protected override void HandleException(Exception ex)
		{
			base.HandleException(ex);

			var innerException = ex?.InnerException;
			// The logged message comes from a WebException when ex or its inner exception is one,
			// and otherwise from ex itself.
			var wex = ex is WebException ? ex : innerException is WebException ? innerException : null;
			var rex = wex != null
				? wex
				: ex is HttpRequestException
					? ex
					: innerException is HttpRequestException ? ex : ex;

			// Reports the exception to the pool as return code 0, so the entry is marked failed
			// and flagged for removal.
			ValidateResponseData(0, Logger.GetExceptionMessage(rex));
		}

		private void LogResponseData(ushort returnCode, bool isSuccess, double spanMSec, string exceptionMessage = null)
		{
			// Nothing is logged at all unless Log is a Logger.
			var log = this.Log as Logger;
			if (log == null)
			{
				return;
			}

			var lenPostData = NextResult.PostData?.Length ?? 0;
			// post data goes to the API endpoint data log file
			if (WebEndpointQueueJobPool.ShowApi)
			{
				if (lenPostData > 0)
				{
					// The body is decoded as UTF-8 for the API data log, and only when ShowApi is
					// on.
					WebEndpointQueueJobPool.LogApiPostData(log, Encoding.UTF8.GetString(NextResult.PostData));
				}
			}
			// <span=1.234; len=123; retcode=200; success; url=\"\"; headers_len=123; msg_order=0>
			var sb = new StringBuilder();
			// spanMSec is converted to seconds, e.g. 1234 ms prints as span=1.234.
			sb.Append(String.Format("{0}.ValidateResponseData - span={1:f3}", ClassName, spanMSec / 1000.0));
			sb.Append(
				String.Format("; {0}; retcode={1}; {2}"
					, 0 < lenPostData ? string.Format(", len={0:n0}", lenPostData) : ""
					, returnCode
					, isSuccess ? "success" : "failure"
				)
			);
			sb.Append(
				String.Format("; url=\"{0}\"; headers_len={1:n0}"
					, NextResult.Url
					, NextResult.Headers?.Length ?? 0
				)
			);
			sb.Append(String.Format("; msg_order={0:n0}", NextResult.MessageOrder));
			if (!isSuccess && !string.IsNullOrEmpty(exceptionMessage))
			{
				sb.AppendFormat("; exception=\"{0}\"", exceptionMessage);
			}

			// Successful requests log at Info and failures at Warn, with the exception text added
			// when one was given.
			if (isSuccess)
			{
				log.Info(sb.ToString());
			}
			else
			{
				log.Warn(sb.ToString());
			}
		}
	}
}
