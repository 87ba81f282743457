/*
 * Answers fixed default-page and health paths with a plain-text reply of the application name and
 * the client's IP address, and hands every other request to the next middleware. The
 * overrideHealth flag, given at construction, decides whether the health paths are answered here
 * or passed on.
 */
namespace MivoRia.Common.Server.Middleware {

	using Microsoft.AspNetCore.Http;
	using System;
	using System.Threading.Tasks;

	public class DefaultPageMiddleware {

		private string _appType;

		private RequestDelegate _next;

		private Boolean _overrideHealth;

		public DefaultPageMiddleware( RequestDelegate next, Boolean overrideHealth = false ) {
			_next = next;
			_appType = MivoRia.Common.Core.Utility.ProcessUtility.ApplicationName;
			_overrideHealth = overrideHealth;
		}

		public async Task InvokeAsync( HttpContext context ) {
			var request = context.Request;
			var path = context.Request.Path.Value;

			// Matches the whole path exactly and case-sensitively, so "/Index.html" or "/health/"
			// fall through to the next middleware.
			switch ( path ) {
				case "/":
				case "/default.html":
				case "/default.html/":
				case "/index.html":
				case "/index.html/":
					await HandleDefaultPageRequestAsync( request, context.Response );

					return;

				case "/health":
				case "/health.aspx":
					// With overrideHealth set, health paths go down the pipeline so a later
					// component can answer them.
					if ( !_overrideHealth ) {
						await HandleDefaultPageRequestAsync( request, context.Response );

						return;
					}

					break;
			}

			await _next( context );
		}

		private async Task HandleDefaultPageRequestAsync( HttpRequest request, HttpResponse response ) {
			if ( HttpMethods.IsGet( request.Method ) ) {
				response.ContentType = "text/plain; charset=utf-8";

				await response.WriteAsync( string.Format( "{0} {1}", _appType, request.HttpContext.Connection.RemoteIpAddress ) );
			} else {
				// Non-GET methods on these paths get 405 with an empty body.
				response.StatusCode = 405;
			}
		}
	}
}
