using System;
using System.Threading.Tasks;
using MivoRia.Common.Core.Utility;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
	/// <summary>
	/// This class implements a default page middleware for a web application.
	/// </summary>
	public class DefaultPageMiddleware
	{
		private string _appType = null;
		private readonly RequestDelegate _next;
		private bool _overrideHealth = false;

		/// <summary>
		/// This constructor is required for a startup invocation.
		/// </summary>
		/// <param name="next"></param>
		/// <param name="overrideHealth">Normally the default implementation responds to the health paths,
		/// but when this parameter is set, it will allow the monitor service to respond to them.</param>
		public DefaultPageMiddleware(RequestDelegate next, bool overrideHealth = false)
		{
			_next = next;
			_appType = ProcessUtility.ApplicationName;
			_overrideHealth = overrideHealth;
		}

		public async Task InvokeAsync(HttpContext context)
		{
			HttpRequest request = context.Request;
			string path = request.Path;
			// Matching is exact and case-sensitive. Trailing-slash variants must be listed, so
			// "/health/" falls through to the next middleware.
			switch (path)
			{
				case "/":
				case "/index.html":
				case "/index.html/":
				case "/default.html":
				case "/default.html/":
					await HandleDefaultPageRequestAsync(request, context.Response);
					return;
				case "/health":
				case "/health.aspx":
					// With overrideHealth, the health paths pass on so another handler can answer
					// them.
					if (_overrideHealth == false)
					{
						await HandleDefaultPageRequestAsync(request, context.Response);
						return;
					}
					break;
			}
			await _next(context);
		}

		private async Task HandleDefaultPageRequestAsync(HttpRequest request, HttpResponse response)
		{
			// Only GET writes a body. Every other method, HEAD included, gets 405 with no body.
			if (HttpMethods.IsGet(request.Method))
			{
				response.ContentType = "text/plain; charset=utf-8";
				await response.WriteAsync($"{_appType} {request.HttpContext.Connection.RemoteIpAddress}");
			}
			else
			{
				response.StatusCode = 405;
			}
		}
	}
}
