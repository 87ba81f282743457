// Replaces Nancy.Response, Nancy.IResponseFormatter and its AsJson/AsText extensions, and
// Nancy.Responses.JsonResponse/TextResponse/DefaultJsonSerializer (JSON through Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Nancy.Configuration;
using Nancy.Json;
using Nancy.Responses;

namespace Nancy
{
    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Action<Stream> Contents { get; set; } = _ => { };

        public static implicit operator Response(HttpStatusCode statusCode) => new Response { StatusCode = statusCode };
        public static implicit operator Response(int statusCode) => new Response { StatusCode = (HttpStatusCode)statusCode };
        public static implicit operator Response(string contents) => new TextResponse(contents, "text/html");
    }

    public interface IResponseFormatter
    {
        NancyContext Context { get; }
        INancyEnvironment Environment { get; }
    }

    internal class DefaultResponseFormatter : IResponseFormatter
    {
        public DefaultResponseFormatter(NancyContext context, INancyEnvironment environment)
        {
            Context = context;
            Environment = environment;
        }
        public NancyContext Context { get; }
        public INancyEnvironment Environment { get; }
    }

    public static class FormatterExtensions
    {
        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return new JsonResponse(model, new DefaultJsonSerializer(formatter.Environment), formatter.Environment) { StatusCode = statusCode };
        }

        public static Response AsText(this IResponseFormatter formatter, string contents)
        {
            return new TextResponse(contents);
        }
    }
}

namespace Nancy.Responses
{
    public interface ISerializer
    {
        void Serialize<TModel>(string contentType, TModel model, Stream outputStream);
    }

    /// <summary>JSON with camel-cased property names unless JsonConfiguration.RetainCasing is set; dictionary keys stay as they are.</summary>
    public class DefaultJsonSerializer : ISerializer
    {
        private readonly Newtonsoft.Json.JsonSerializerSettings _settings;

        public DefaultJsonSerializer(INancyEnvironment environment)
        {
            var configuration = environment?.GetValue<JsonConfiguration>() ?? JsonConfiguration.Default;
            _settings = new Newtonsoft.Json.JsonSerializerSettings();
            if (!configuration.RetainCasing)
                _settings.ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
                {
                    NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy { ProcessDictionaryKeys = false }
                };
        }

        public void Serialize<TModel>(string contentType, TModel model, Stream outputStream)
        {
            var bytes = new UTF8Encoding(false).GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(model, _settings));
            outputStream.Write(bytes, 0, bytes.Length);
        }
    }

    public class JsonResponse : Response
    {
        public JsonResponse(object model, ISerializer serializer, INancyEnvironment environment)
        {
            ContentType = "application/json; charset=utf-8";
            Contents = stream => serializer.Serialize(ContentType, model, stream);
        }
    }

    public class TextResponse : Response
    {
        public TextResponse(string contents, string contentType = "text/plain")
        {
            ContentType = contentType + "; charset=utf-8";
            var bytes = Encoding.UTF8.GetBytes(contents ?? "");
            Contents = stream => stream.Write(bytes, 0, bytes.Length);
        }
    }
}
