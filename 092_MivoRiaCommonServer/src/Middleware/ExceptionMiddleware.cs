/*
 * Wraps the remaining pipeline so any exception thrown during a request is counted, logged and
 * turned into a 500 response when that is still possible. A body-read timeout caused by slow data
 * is also recorded as a time-interval metric. Only clients accepted by the whitelist configuration
 * receive the exception message and stack trace; other clients get an empty 500.
 */
namespace MivoRia.Common.Server.Middleware {

	using MivoRia.Common.Core.Threading;
	using Microsoft.AspNetCore.Http;
	using Microsoft.AspNetCore.Server.Kestrel.Core;
	using Microsoft.Extensions.Logging;
	using System;
	using System.Net;
	using System.Runtime.ExceptionServices;
	using System.Threading.Tasks;

	public class ExceptionMiddleware {

		/// <summary>
		/// Text searched for, case-sensitively, in BadHttpRequestException messages to recognise
		/// the slow-data timeout.
		/// </summary>
		private const string DataArrivingTooSlowlyMessageId = "data arriving too slowly";

		private readonly RequestDelegate _next;

		private readonly ILogger _logger;

		public ExceptionMiddleware( RequestDelegate next, ILogger<ExceptionMiddleware> logger ) {
			_next = next;
			_logger = logger;
		}

		/// <summary>
		/// Uses the innermost exception; an empty message leaves the heading as "500 - ", and both
		/// message and stack trace are HTML-encoded before being put into the page.
		/// </summary>
		internal static string GetHtmlException( Exception ex ) {
			var ie = ex.GetBaseException( );
			var exMessage = ie.Message;
			if ( !string.IsNullOrEmpty( exMessage ) ) {
				exMessage = "Exception: " + exMessage;
			}

			return "<!DOCTYPE html>\n" +
						 "<html>\n" +
						 "<h2>500 - " + WebUtility.HtmlEncode( exMessage ?? "Server Error" ) + "</h2>\n" +
						 "<pre>\n" +
						 WebUtility.HtmlEncode( ie.StackTrace ) +
						 "\n</pre>\n" +
						 "</html>";
		}

		internal static bool IsDataArrivingTooSlowlyException( Exception ex ) {
			if ( ex is BadHttpRequestException bhre ) {
				return bhre.Message?.Contains( DataArrivingTooSlowlyMessageId ) ?? false;
			} else {
				return false;
			}
		}

		/// <summary>
		/// The whitelist configuration is resolved per request from the method parameters, not
		/// stored in the constructor.
		/// </summary>
		public async Task InvokeAsync( HttpContext context, IWhitelistConfiguration whitelistConfiguration ) {
			try {
				await _next( context );
			} catch ( Exception ex ) {
				// Runs before the HasStarted check, so slow-data timeouts are counted even when
				// the exception is rethrown.
				LogToTimeIntervals( context, ex );

				var response = context.Response;

				if ( response.HasStarted ) {
					_logger.LogWarning( "Response has already started, the ExceptionMiddleware is unable to serve an exception response." );

					// Once headers are sent the status cannot change, so the exception is rethrown
					// with its original stack for the server to handle.
					throw;
				} else {
					// Clears anything buffered by downstream components so the 500 response starts
					// empty.
					response.Clear( );

					_logger.LogError( ex, "An exception occurred while serving request to {0}.", context.Request.Path );

					response.StatusCode = 500;

					var clientIp = context.Connection.RemoteIpAddress;

					// Non-whitelisted clients get the 500 status with no body.
					if ( whitelistConfiguration.IsWhitelisted( clientIp ) ) {
						await response.WriteAsync( GetHtmlException( ex ) );
					}
				}
			}
		}

		private void LogToTimeIntervals( HttpContext context, Exception ex ) {
			// Checks both the outer and the innermost exception, since the timeout may arrive
			// wrapped in another exception.
			if ( IsDataArrivingTooSlowlyException( ex ) || IsDataArrivingTooSlowlyException( ex.GetBaseException( ) ) ) {
				var job = TimeIntervalMetricJob.Instance;

				// Null-conditional call: nothing is recorded when no TimeIntervalMetricJob
				// instance exists.
				job?.AddMetric( "timeout-data-arriving-too-slowly", DateTime.UtcNow, 0, true, 0, false, null, null, "This counts the number of occurences when reading the request body timed out due to data arriving too slowly." );
			}
		}
	}
}
