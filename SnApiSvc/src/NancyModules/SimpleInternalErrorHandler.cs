/*
 * Turns 500 responses that carry an exception into a JSON Results body: it logs the exception,
 * adds a generic 500 entry to the request's error accumulator, replaces the response with that
 * accumulator's errors, then reapplies the CORS and version headers.
 */
using Nancy.ErrorHandling;
using Nancy;
using Nancy.Extensions;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using Autofac;
using System.Collections.Generic;
using Nancy.Responses;
using Nancy.Configuration;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public class SimpleInternalErrorHandler : IStatusCodeHandler
    {
        private INancyHeaders _NancyHeaders { get; set; }
        private ILoggerWrapper _Logger { get; set; }

        public SimpleInternalErrorHandler(INancyHeaders nancyHeaders, ILoggerWrapper loggerWrapper)
        {
            _NancyHeaders = nancyHeaders;
            _Logger = loggerWrapper;
        }

        public bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context)
        {
            // Only 500s with a stored exception are taken; others keep Nancy's default handling.
            if (statusCode != HttpStatusCode.InternalServerError) return false;

            return context.GetException() != null;
        }

        public void Handle(HttpStatusCode statusCode, NancyContext context)
        {
            System.Exception exception = context.GetException();
            ErrorEntry errorEntry = new ErrorEntry { message = "Unhandled exception.", code = 500 };
            _Logger?.Error(() => "Unhandled exception caught by Nancy: " + (exception?.ToString() ?? "unknown"));

            // Resolving from this per-request scope, rather than a root container, yields the
            // request's own accumulator, so the 500 entry joins what it already holds.
            ILifetimeScope nancyScope = (ILifetimeScope)context.Items[Constants.RequestContainer];
            IErrorAccumulator loggerWrapper = nancyScope.Resolve<IErrorAccumulator>();
            loggerWrapper.Errors.Add(errorEntry);

            Results errorResults = new Results();
            // A placeholder "dictionary" key with an empty value keeps the results field filled.
            errorResults.results = new Dictionary<string, dynamic> { { "dictionary", "" } };
            errorResults.errors = loggerWrapper.GetErrors();

            INancyEnvironment nancyEnvironment = nancyScope.Resolve<INancyEnvironment>();
            JsonResponse errorResponse = new JsonResponse(errorResults, new DefaultJsonSerializer(nancyEnvironment), nancyEnvironment);
            errorResponse.StatusCode = HttpStatusCode.InternalServerError;

            context.Response = errorResponse;
            // Headers go on after the response is replaced; set earlier, they would land on the
            // discarded response.
            _NancyHeaders.AssignHeaders(context);
        }
    }
}
