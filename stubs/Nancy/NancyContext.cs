// Replaces Nancy.NancyContext, Nancy.Extensions.ContextExtensions.GetException and
// Nancy.ErrorHandling.IStatusCodeHandler.
using System;
using System.Collections.Generic;

namespace Nancy
{
    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
    }
}

namespace Nancy.Extensions
{
    public static class ContextExtensions
    {
        /// <summary>Key under which the engine stores an exception thrown by a route.</summary>
        public const string ErrorExceptionKey = "ERROR_EXCEPTION";

        public static Exception GetException(this NancyContext context) =>
            context.Items.TryGetValue(ErrorExceptionKey, out var e) ? e as Exception : null;
    }
}

namespace Nancy.ErrorHandling
{
    public interface IStatusCodeHandler
    {
        bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context);
        void Handle(HttpStatusCode statusCode, NancyContext context);
    }
}
