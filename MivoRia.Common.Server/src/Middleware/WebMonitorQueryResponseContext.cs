/*
 * Wraps an ASP.NET Core HttpResponse as an IMonitorQueryResponseContext, writing each header,
 * content type, status code and redirect straight onto that response.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
	internal class WebMonitorQueryResponseContext : IMonitorQueryResponseContext
	{
		private HttpResponse _httpResponse;

		public WebMonitorQueryResponseContext(HttpResponse httpResponse)
		{
			_httpResponse = httpResponse;
		}

		/// <summary>
		/// Null when the response has no HttpContext or Request; the value is the host name without
		/// its port.
		/// </summary>
		public string RequestHost => this._httpResponse.HttpContext?.Request?.Host.Host;

		public void SetHeader(string name, string value)
		{
			this._httpResponse.Headers[name] = value;
		}

		public void SetContentType(string mimeType, string charset = "utf-8")
		{
			// For example, SetContentType("text/xml") gives "text/xml;charset=utf-8".
			this._httpResponse.ContentType = mimeType + ";charset=" + charset;
		}

		public void SetStatusCode(int statusCode)
		{
			this._httpResponse.StatusCode = statusCode;
		}

		public void Redirect(string url)
		{
			this._httpResponse.Redirect(url);
		}
	}
}
