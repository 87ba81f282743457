/*
 * Dispatches a resolved monitor query by HTTP method and by which query interfaces it implements,
 * then writes its result to the response. GET prefers binary output over text, POST prefers the
 * async stream interface over form posting, and other methods or unsupported POSTs get 405. Query
 * exceptions become HTML from ExceptionMiddleware.GetHtmlException, written as the body. A content
 * type is defaulted only when none is set yet and the response is not a redirect.
 */
using System.Threading.Tasks;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    internal static class MonitorQueryRequestRouter
    {
        private const string HttpGet = "GET";
        private const string HttpPost = "POST";

        public static async Task RouteRequestAsync(IMonitorQuery monitorQuery, System.Collections.Generic.Dictionary<string, string> parameters, HttpRequest request, HttpResponse response)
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
                    response.StatusCode = 405; // Method not allowed
                    break;
            }
        }

        private static async Task RouteGetRequestAsync(IMonitorQuery query, System.Collections.Generic.Dictionary<string, string> parameters, HttpResponse response)
        {
            // A query implementing both IMonitorQueryBinary and IMonitorQuery is served as binary
            // here and never through the text path.
            if (query is IMonitorQueryBinary binary)
            {
                await WriteResponseAsync(binary, parameters, response);
            }
            else
            {
                await WriteResponseAsync(query, parameters, response);
            }
        }

        private static async Task RoutePostRequestAsync(IMonitorQuery query, System.Collections.Generic.Dictionary<string, string> parameters, HttpRequest request, HttpResponse response)
        {
            // Checked before the form interface, so a query implementing both receives the raw
            // body stream and its form handler is not used.
            if (query is IMonitorQueryPostAsync monitorQueryPostAsync)
            {
                await WriteResponseAsync(monitorQueryPostAsync, parameters, request, response);
            }
            else if (query is IMonitorQueryFormPost monitorQueryFormPost)
            {
                await WriteResponseAsync(monitorQueryFormPost, parameters, request, response);
            }
            else
            {
                response.StatusCode = 405; // Method not allowed
            }
        }

        private static async Task WriteResponseAsync(IMonitorQueryBinary monitorQuery, System.Collections.Generic.Dictionary<string, string> parameters, HttpResponse response)
        {
            try
            {
                // The default is applied before the query runs, so a content type the query sets
                // through the response context replaces it.
                SetDefaultContentType(response, "application/octet-stream");

                var bytes = monitorQuery.GetMonitorResultsBinary(parameters, new WebMonitorQueryResponseContext(response));
                // A null result leaves the body empty but keeps any status and headers the query
                // set.
                if (bytes != null)
                {
                    await response.Body.WriteAsync(bytes, 0, bytes.Length);
                }
            }
            catch (System.Exception ex)
            {
                await WriteUtf8ResponseAsync(ExceptionMiddleware.GetHtmlException(ex), response);
            }
        }

        private static async Task WriteResponseAsync(IMonitorQuery monitorQuery, System.Collections.Generic.Dictionary<string, string> parameters, HttpResponse response)
        {
            var httpResponseContext = new WebMonitorQueryResponseContext(response);

            string result;
            try
            {
                // The query sees the UTF-8 wrapper around the web context; only exceptions from
                // the query itself are caught here, not from the write that follows.
                result = monitorQuery.GetMonitorResults(parameters, new MonitorQueryResponseContextUtf8(httpResponseContext));
            }
            catch (System.Exception ex)
            {
                result = ExceptionMiddleware.GetHtmlException(ex);
            }

            await WriteUtf8ResponseAsync(result, response);
        }

        private static async Task WriteResponseAsync(IMonitorQueryFormPost monitorQuery, System.Collections.Generic.Dictionary<string, string> parameters, HttpRequest request, HttpResponse response)
        {
            // Non-form content is rejected with 415 before the query is called or the body is
            // read.
            if (!request.HasFormContentType)
            {
                response.StatusCode = 415; // Unsupported media type
                return;
            }

            var responseContext = new WebMonitorQueryResponseContext(response);
            string result;
            try
            {
                // The form is read before the query is invoked, and a failure while reading it is
                // caught the same way as a query exception.
                result = monitorQuery.PostMonitorQueryForm(parameters, await GetFormParametersAsync(request), new MonitorQueryResponseContextUtf8(responseContext));
            }

            catch (System.Exception ex)
            {
                result = ExceptionMiddleware.GetHtmlException(ex);
            }
            await WriteUtf8ResponseAsync(result, response);
        }

        private static async Task WriteResponseAsync(IMonitorQueryPostAsync monitorQuery, System.Collections.Generic.Dictionary<string, string> parameters, HttpRequest request, HttpResponse response)
        {
            try
            {
                var responseContext = new WebMonitorQueryResponseContext(response);
                // The request body stream is passed straight to the query, and the returned stream
                // is copied to the response unchanged, with no content type defaulting on this
                // path.
                var stream = await monitorQuery.PostMonitorQueryAsync(parameters, request.Body, new MonitorQueryResponseContextUtf8(responseContext));
                await stream.CopyToAsync(response.Body);
            }
            catch (System.Exception ex)
            {
                await WriteUtf8ResponseAsync(ExceptionMiddleware.GetHtmlException(ex), response);
            }
        }

        private static async Task WriteUtf8ResponseAsync(string content, HttpResponse response)
        {
            // Null or empty content writes nothing and leaves the content type untouched, as for a
            // query that only redirects and returns "".
            if (!string.IsNullOrEmpty(content))
            {
                SetDefaultContentType(response, "text/html; charset=utf-8");

                var bytes = System.Text.Encoding.UTF8.GetBytes(content);
                await response.Body.WriteAsync(bytes, 0, bytes.Length);
            }
        }

        private static void SetDefaultContentType(HttpResponse response, string defaultContentType)
        {
            // Skipping redirects keeps 3xx responses, such as the 302 from HttpResponse.Redirect,
            // free of a default body type; a type already set always wins.
            if (!IsRedirected(response) && string.IsNullOrEmpty(response.ContentType))
            {
                response.ContentType = defaultContentType;
            }
        }

        /// <summary>
        /// Statuses 300 through 307 inclusive count as redirects, so 302 returns true and 200
        /// returns false.
        /// </summary>
        private static bool IsRedirected(HttpResponse response)
        {
            // According to documentation, 3xx codes indicate user redirection
            // https://developer.mozilla.org/en-US/docs/Web/HTTP/Status#Redirection_messages
            return response.StatusCode >= 300 && response.StatusCode <= 307;
        }

        private static async Task<System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>>> GetFormParametersAsync(HttpRequest request)
        {
            var form = await request.ReadFormAsync();
            var result = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>>();
            if (form != null)
            {
                foreach (var keyValuePair in form)
                {
                    // StringValues implements IList<string>, so a key sent several times keeps all
                    // its values, e.g. "a=1&a=2" maps "a" to ["1","2"].
                    result[keyValuePair.Key] = keyValuePair.Value;
                }
            }
            return result;
        }
    }
}
