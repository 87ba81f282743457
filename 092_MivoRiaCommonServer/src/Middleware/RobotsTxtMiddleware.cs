/*
 * Ends the pipeline and answers GET with a robots.txt that disallows every path for all agents,
 * replying 405 to other methods. The next delegate is accepted but never stored or called, so no
 * later middleware runs for requests routed here.
 */
namespace MivoRia.Common.Server.Middleware {

	using Microsoft.AspNetCore.Http;
	using System.Threading.Tasks;

	public class RobotsTxtMiddleware {
		private const string RobotsTxt =
			"User-agent: *\n" +
			"Disallow: /";

		public RobotsTxtMiddleware( RequestDelegate next ) { }

		public async Task InvokeAsync( HttpContext context ) {
			var response = context.Response;

			if ( HttpMethods.IsGet( context.Request.Method ) ) {
				response.ContentType = "text/plain;charset=utf8";

				await context.Response.WriteAsync( RobotsTxt );
			} else {
				response.StatusCode = 405;
			}
		}
	}
}
