/*
 * Sends a resolved monitor query to one of several response writers, chosen first by HTTP method
 * and then by which extra query interfaces the object implements. GET returns raw bytes for binary
 * queries or a string written as UTF-8 HTML for the rest. POST either streams the request body to
 * the query or hands it the parsed form, and any other case gets 405. An exception thrown by the
 * query is rendered through ExceptionMiddleware.GetHtmlException and written in place of the
 * result. Default content types are applied only when none is set and the status is not a
 * redirect, so a query can set its own type or redirect through the response context.
 */
using MivoRia.Common.Server.Monitor;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Middleware
{
    internal static class MonitorQueryRequestRouter
    {
        private const string HttpGet = "GET";
        private const string HttpPost = "POST";

        /// <summary>
        /// The switch compares the method string exactly against "GET" and "POST", so HEAD, PUT and
        /// every other method get 405 with no body.
        /// </summary>
        public static async Task RouteRequestAsync(
            IMonitorQuery monitorQuery,
            Dictionary<string, string> parameters,
            HttpRequest request,
            HttpResponse response)
        {
            switch (request.Method)
            {
                case HttpGet:
                    await RouteGetRequestAsync(monitorQuery, parameters, response);
                    break;
                case HttpPost:
                    await RoutePostRequestAsync(monitorQuery, parameters, request, response);
                    break;
                default:
                    // From https://httpstatuses.com/405
                    // The method received in the request-line is known by the origin
                    // server but not supported by the target resource.
                    response.StatusCode = 405;
                    break;
            }
        }

        /// <summary>
        /// The binary check comes first, so a query that implements both interfaces is always
        /// served as bytes.
        /// </summary>
        private static async Task RouteGetRequestAsync(IMonitorQuery query, Dictionary<string, string> parameters,
            HttpResponse response)
        {
            // Optimization: Write binary directly to the output for binary utf-8 optimized queries
            if (query is IMonitorQueryBinary binary)
                await WriteResponseAsync(binary, parameters, response);
            else
                await WriteResponseAsync(query, parameters, response);
        }

        private static async Task RoutePostRequestAsync(IMonitorQuery query, Dictionary<string, string> parameters,
            HttpRequest request, HttpResponse response)
        {
            // The stream-based interface is checked before the form interface, so a query
            // implementing both receives the raw body and the form is never parsed.
            if (query is IMonitorQueryPostAsync asyncPost)
                await WriteResponseAsync(asyncPost, parameters, request, response);
            else if (query is IMonitorQueryFormPost asyncFormPost)
                await WriteResponseAsync(asyncFormPost, parameters, request, response);
            else
                response.StatusCode = 405; //Method not allowed
        }
        
        private static async Task WriteResponseAsync(IMonitorQueryBinary monitorQuery, Dictionary<string, string> parameters,
            HttpResponse response)
        {
            try
            {
                // Because this default is applied before the query runs, an exception caught below
                // still goes out under octet-stream, since the later text/html default does not
                // replace a type that is already set.
                SetDefaultContentType(response, "application/octet-stream");
            
                var responseBytes = monitorQuery.GetMonitorResultsBinary(parameters, new WebMonitorQueryResponseContext(response));
                // A null result writes no body, leaving the status as it stands, which is 200
                // unless the query changed it.
                if (responseBytes != null) await response.Body.WriteAsync(responseBytes, 0, responseBytes.Length);
            }
            catch (Exception e)
            {
                var html = ExceptionMiddleware.GetHtmlException(e);
                await WriteUtf8ResponseAsync(html, response);
            }
        }

        private static async Task WriteResponseAsync(IMonitorQuery monitorQuery, Dictionary<string, string> parameters,
            HttpResponse response)
        {
            var responseContext = new WebMonitorQueryResponseContext(response);
            string content;
            try
            {
                // Both the catch and the success path feed the same write, so a failing query
                // produces an HTML error page with the current status.
                content = monitorQuery.GetMonitorResults(parameters, new MonitorQueryResponseContextUtf8(responseContext));
            }
            catch (Exception e)
            {
                content = ExceptionMiddleware.GetHtmlException(e);
            }

            // This write sits outside the try, so a failure while writing the body is not
            // converted to HTML here.
            await WriteUtf8ResponseAsync(content, response);
        }

        private static async Task WriteResponseAsync(IMonitorQueryFormPost monitorQuery, Dictionary<string, string> parameters,
            HttpRequest request, HttpResponse response)
        {
            // Non-form bodies are rejected with 415 before the query is touched.
            if (!request.HasFormContentType)
            {
                response.StatusCode = 415; //Unsupported Media Type
                return;
            }
            var responseContext = new WebMonitorQueryResponseContext(response);
            string content;
            try
            {
                // The form is read inside the try, so a failure while parsing it is also rendered
                // as the HTML error.
                content = monitorQuery.PostMonitorQueryForm(parameters, await GetFormParametersAsync(request), new MonitorQueryResponseContextUtf8(responseContext));
            }
            catch (Exception e)
            {
                content = ExceptionMiddleware.GetHtmlException(e);
            }

            await WriteUtf8ResponseAsync(content, response);
        }

        private static async Task WriteResponseAsync(IMonitorQueryPostAsync monitorQuery, Dictionary<string, string> parameters,
            HttpRequest request, HttpResponse response)
        {
            try
            {
                var responseContext = new WebMonitorQueryResponseContext(response);
                var responseStream = await monitorQuery.PostMonitorQueryAsync(parameters, request.Body, new MonitorQueryResponseContextUtf8(responseContext));
                // No content type is set on this path, so the response carries whatever type the
                // query set; a null stream throws here and ends up in the HTML error path.
                await responseStream.CopyToAsync(response.Body);
            }
            catch (Exception e)
            {
                var html = ExceptionMiddleware.GetHtmlException(e);
                await WriteUtf8ResponseAsync(html, response);
            }
        }

        private static async Task WriteUtf8ResponseAsync(string content, HttpResponse response)
        {
            // Null or empty content writes nothing and leaves the content type untouched.
            if (!string.IsNullOrEmpty(content))
            {
                SetDefaultContentType(response, "text/html; charset=utf-8");
                var responseBytes = Encoding.UTF8.GetBytes(content);
                await response.Body.WriteAsync(responseBytes, 0, responseBytes.Length);
            }
        }

        private static void SetDefaultContentType(HttpResponse response, string defaultContentType)
        {
            if (!IsRedirected(response) && string.IsNullOrEmpty(response.ContentType)) response.ContentType = defaultContentType;
        }

        /// <summary>
        /// Statuses 300 through 307 inclusive count as redirects; for example, the 302 set by
        /// HttpResponse.Redirect suppresses any default type.
        /// </summary>
        private static bool IsRedirected(HttpResponse response) => response.StatusCode >= 300 && response.StatusCode <= 307;

        /// <summary>
        /// Each field's StringValues, which already holds every value sent for that key, is stored
        /// as its IList&lt;string&gt;; the result uses the default ordinal comparer, so key lookups
        /// are case-sensitive.
        /// </summary>
        private static async Task<Dictionary<string, IList<string>>> GetFormParametersAsync(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            var formValues = new Dictionary<string, IList<string>>();

            foreach (var kvp in form)
                formValues[kvp.Key] = kvp.Value;

            return formValues;
        }
    }
}
