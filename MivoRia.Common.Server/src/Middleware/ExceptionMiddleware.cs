/*
 * Catches any exception from later middleware, counts slow-data request-body timeouts as a metric,
 * and turns other failures into a 500. If the response has already started, it only logs a warning
 * and rethrows. Otherwise it clears the response and logs the error, and for whitelisted client
 * addresses it writes an HTML page with the innermost exception's message and stack trace.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Logging;

namespace MivoRia.Common.Server.Middleware
{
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

        /// <summary>
        /// The whitelist configuration is resolved per request through this parameter, not through
        /// the constructor.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, IWhitelistConfiguration whitelistConfiguration)
        {
            try
            {
                await _next(context);
            }
            catch (Exception ex)
            {
                // This runs before the HasStarted check, so slow-data timeouts are counted even
                // when no error response can be sent.
                LogToTimeIntervals(context, ex);

                var response = context.Response;

                if (response.HasStarted)
                {
                    _logger.LogWarning("Response has already started, the ExceptionMiddleware is unable to serve an exception response.");
                    // Headers are already sent, so the status can no longer change, and rethrowing
                    // leaves the failed response to the server.
                    throw;
                }

                // Clearing discards headers and any buffered body set earlier before the 500
                // status is applied.
                response.Clear();

                _logger.LogError(ex, $"An exception occurred while serving request to {context.Request.Path}.");

                response.StatusCode = 500;

                // Clients that are not whitelisted receive a 500 with an empty body.
                if (whitelistConfiguration.IsWhitelisted(context.Connection.RemoteIpAddress))
                {
                    await response.WriteAsync(GetHtmlException(ex));
                }
            }
        }

        internal static string GetHtmlException(Exception ex)
        {
            var baseException = ex.GetBaseException();

            var message = baseException.Message;
            // A null message falls back to "Server Error" below, but an empty one stays empty and
            // gives the heading "500 - ".
            if (!string.IsNullOrEmpty(message))
                message = "Exception: " + message;

            var html = $@"<!DOCTYPE html>
<html>
<h2>500 - {WebUtility.HtmlEncode(message ?? "Server Error")}</h2>
<pre>
{WebUtility.HtmlEncode(baseException.StackTrace)}
</pre>
</html>";

            return html;
        }

        /// <summary>
        /// The match relies on message text, so it holds only while the message contains that
        /// phrase.
        /// </summary>
        internal static bool IsDataArrivingTooSlowlyException(Exception ex)
        {
            return ex is Microsoft.AspNetCore.Http.BadHttpRequestException badHttpRequestException &&
                    badHttpRequestException.Message?.Contains(DataArrivingTooSlowlyMessageId) == true;
        }

        private void LogToTimeIntervals(HttpContext context, Exception ex)
        {
            
            // The base exception is also checked, so a timeout still counts when it arrives
            // wrapped.
            if (IsDataArrivingTooSlowlyException(ex) || IsDataArrivingTooSlowlyException(ex.GetBaseException()))
            {
                TimeIntervalMetricJob.Instance?.AddMetric(
                                    "timeout-data-arriving-too-slowly",
                                    DateTime.UtcNow,
                                    0L,
                                    true,
                                    0L,
                                    false,
                                    null,
                                    null,
                                    "This counts the number of occurences when reading the request body timed out due to data arriving too slowly.");
            }
        }

    }
}
