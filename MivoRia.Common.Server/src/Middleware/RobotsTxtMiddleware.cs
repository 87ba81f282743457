/*
 * Ends the pipeline with a fixed robots.txt that tells every crawler to stay out of the whole
 * site. GET receives the text, and any other method gets 405 with an empty body.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.Middleware
{
    public class RobotsTxtMiddleware
    {
        // https://developer.mozilla.org/en-US/docs/Glossary/Robots.txt
        
        private const string RobotsTxt = "User-agent: *\nDisallow: /";


        public RobotsTxtMiddleware(RequestDelegate e)
        {

        }
        public async Task InvokeAsync(HttpContext context)
        {
            var response = context.Response;
            // HttpMethods.IsGet compares without regard to case, so "get" is accepted while HEAD
            // is refused.
            if (HttpMethods.IsGet(context.Request.Method))
            {
                response.ContentType = "text/plain;charset=utf8";
                await context.Response.WriteAsync(RobotsTxt);
            }
            else
                response.StatusCode = 405;  //Method Not Allowed
        }
    }
}
