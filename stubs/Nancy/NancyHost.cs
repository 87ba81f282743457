// Replaces Nancy.Hosting.Self.NancyHost (HttpListener self-host): serves a bootstrapper on the
// given base URIs through ASP.NET Core Kestrel. The path of each base URI is the application's
// base path (for example http://127.0.0.1:8080/api/v1/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Nancy.Bootstrapper;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly INancyBootstrapper _bootstrapper;
        private readonly Uri[] _baseUris;
        private WebApplication _app;

        public NancyHost(INancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            _bootstrapper = bootstrapper;
            _baseUris = baseUris;
        }

        public void Start()
        {
            _bootstrapper.Initialise();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(_baseUris.Select(u => $"{u.Scheme}://{u.Host}:{u.Port}").Distinct().ToArray());
            _app = builder.Build();
            _app.Run(HandleAsync);
            _app.StartAsync().GetAwaiter().GetResult();
        }

        public void Stop()
        {
            _app?.StopAsync().GetAwaiter().GetResult();
            _app = null;
        }

        public void Dispose()
        {
            Stop();
            _bootstrapper.Dispose();
        }

        private async Task HandleAsync(HttpContext http)
        {
            string path = http.Request.PathBase.Add(http.Request.Path).Value ?? "/";
            string basePath = _baseUris.Where(u => u.Port == http.Connection.LocalPort)
                .Select(u => u.AbsolutePath.TrimEnd('/'))
                .FirstOrDefault(b => path.StartsWith(b + "/", StringComparison.OrdinalIgnoreCase) || path.Equals(b, StringComparison.OrdinalIgnoreCase));
            if (basePath == null)
            {
                http.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            var body = new MemoryStream();
            await http.Request.Body.CopyToAsync(body);
            body.Position = 0;
            var remote = http.Connection.RemoteIpAddress;
            var request = new Request
            {
                Method = http.Request.Method,
                Path = "/" + path.Substring(basePath.Length).TrimStart('/'),
                Headers = new RequestHeaders(http.Request.Headers.ToDictionary(h => h.Key, h => (IEnumerable<string>)h.Value.ToArray())),
                Body = body,
                Query = ToDictionary(QueryHelpers.ParseQuery(http.Request.QueryString.Value)),
                UserHostAddress = remote == null ? null : (remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4() : remote).ToString(),
            };
            // Only urlencoded bodies fill Form here; Nancy also puts multipart/form-data fields
            // into Form and uploaded files into Files.
            if (http.Request.ContentType?.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) == true)
            {
                request.Form = ToDictionary(QueryHelpers.ParseQuery(new StreamReader(body).ReadToEnd()));
                body.Position = 0;
            }

            NancyContext context = await Task.Run(() => _bootstrapper.Handle(request));
            Response response = context.Response;
            var contents = new MemoryStream();
            response.Contents(contents);
            // A status outside 100-999 cannot go on the wire (HttpListener refuses it too): send 500.
            int status = (int)response.StatusCode;
            http.Response.StatusCode = status >= 100 && status <= 999 ? status : StatusCodes.Status500InternalServerError;
            foreach (var header in response.Headers)
                http.Response.Headers[header.Key] = header.Value;
            if (contents.Length > 0)
                http.Response.ContentType = response.ContentType;
            contents.Position = 0;
            await contents.CopyToAsync(http.Response.Body);
        }

        private static DynamicDictionary ToDictionary(Dictionary<string, Microsoft.Extensions.Primitives.StringValues> values)
        {
            var dictionary = new DynamicDictionary();
            foreach (var value in values) dictionary[value.Key] = value.Value.ToString();
            return dictionary;
        }
    }
}
