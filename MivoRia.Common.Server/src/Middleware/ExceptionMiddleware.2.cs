/*
 * Wraps the rest of the pipeline in a try block and turns any exception into a 500 response, after
 * counting Kestrel slow-body timeouts in a time-interval metric. When the response has already
 * started, it logs a warning and rethrows instead. The HTML page with the base exception's message
 * and stack trace is written only when the injected whitelist accepts the caller's remote IP
 * address; other callers get a 500 with an empty body.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using MivoRia.Common.Core.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Logging;

namespace MivoRia.Common.Server.Middleware
{
	/// <summary>
	/// This class implements a middleware that handles exceptions thrown while serving requests.
	/// </summary>
	public class ExceptionMiddleware
	{
		private const string DataArrivingTooSlowlyMessageId = "data arriving too slowly";
		private readonly RequestDelegate _next;
		private readonly ILogger _logger;

		public ExceptionMiddleware(RequestDelegate next, ILogger<ExceptionMiddleware> logger)
		{
			_next = next;
			_logger = logger;
		}

		public async Task InvokeAsync(HttpContext context, IWhitelistConfiguration whitelistConfiguration)
		{
			try
			{
				await _next(context);
			}
			catch (Exception ex)
			{
				// The metric is recorded before the HasStarted check, so a timeout is counted even
				// when the exception is rethrown.
				LogToTimeIntervals(context, ex);
				var response = context.Response;
				if (response.HasStarted)
				{
					_logger.LogWarning("Response has already started, the ExceptionMiddleware is unable to serve an exception response.");
					// Headers and part of the body are already sent, so the status and body can no
					// longer be replaced.
					throw;
				}
				// Clears headers and any buffered body so the 500 starts from an empty response.
				response.Clear();
				_logger.LogError(ex, $"An exception occurred while serving request to {context.Request.Path}.");
				response.StatusCode = 500;
				if (whitelistConfiguration.IsWhitelisted(context.Connection.RemoteIpAddress))
				{
					await response.WriteAsync(GetHtmlException(ex));
				}
			}
		}

		private void LogToTimeIntervals(HttpContext context, Exception ex)
		{
			// Checks both the thrown exception and its innermost base exception, because the
			// Kestrel error may arrive wrapped in another exception.
			if (IsDataArrivingTooSlowlyException(ex) || IsDataArrivingTooSlowlyException(ex.GetBaseException()))
			{
				var tm_ = TimeIntervalMetricJob.Instance;
				tm_?.AddMetric("timeout-data-arriving-too-slowly", DateTime.UtcNow, 0L, true, 0L, false, null, null, "This counts the number of occurences when reading the request body timed out due to data arriving too slowly.");
			}
		}

		internal static bool IsDataArrivingTooSlowlyException(Exception ex)
		{
			// Comparing Message?.Contains(...) with true treats a null message as no match.
			return (ex is Microsoft.AspNetCore.Server.Kestrel.Core.BadHttpRequestException badHttpRequestException &&
					badHttpRequestException.Message?.Contains(DataArrivingTooSlowlyMessageId) == true);
		}

		internal static string GetHtmlException(Exception ex)
		{
			Exception e = ex.GetBaseException();
			string message = e.Message;
			if (!string.IsNullOrEmpty(message))
				message = "Exception: " + message;
			// Only a null message becomes "Server Error"; an empty message stays empty and gets no
			// prefix. The message and stack trace are HTML-encoded before they are put into the
			// page.
			return $"<!DOCTYPE html>\n<html>\n<h2>500 - {WebUtility.HtmlEncode(message ?? "Server Error")}</h2>\n<pre>\n{WebUtility.HtmlEncode(e.StackTrace)}\n</pre>\n</html>";
		}
	}
}
