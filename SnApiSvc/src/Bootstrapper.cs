using System;
using Autofac;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using MivoRia.Hawk.Agent.Service.Api.NancyModules;
using MivoRia.Hawk.Agent.Service.Api.Servers;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Bootstrappers.Autofac;

namespace MivoRia.Hawk.Agent.Service.Api
{
    /// <summary>
    /// Wires the API: services and shared state for the whole run, models and mediators per
    /// request (each request has its own error list). Every request except the CORS preflight,
    /// POST /token and the results snsvctest posts back needs a valid bearer token, else 401.
    /// Every response carries the CORS and version headers.
    /// </summary>
    public class Bootstrapper : AutofacNancyBootstrapper
    {
        protected override void ConfigureApplicationContainer(ContainerBuilder builder)
        {
            builder.RegisterType<LoggerWrapper>().As<ILoggerWrapper>().SingleInstance();
            builder.RegisterType<TokenService>().As<ITokenService>().SingleInstance();
            builder.RegisterType<HawkSyntheticNodeServiceConfig>().As<IHawkSyntheticNodeServiceConfig>().SingleInstance();
            builder.RegisterType<NancyHeaders>().As<INancyHeaders>().SingleInstance();
            // The transaction states outlive a request, so a change begun in one request can be
            // read, committed or aborted by a later one.
            builder.RegisterType<TestTransactionSharedState>().SingleInstance();
            builder.RegisterType<NetworkTransactionSharedState>().SingleInstance();
        }

        protected override void ConfigureRequestContainer(ContainerBuilder builder, NancyContext context)
        {
            // There is one ErrorAccumulator per request scope, shared by that request's models and
            // mediators, so errors a mediator adds reach the model handling the request. The types
            // below it are built anew on each resolve.
            builder.RegisterType<ErrorAccumulator>().As<IErrorAccumulator>().InstancePerLifetimeScope();
            builder.RegisterType<TestMediator>().As<ITestMediator>();
            builder.RegisterType<NetworkMediator>().As<INetworkMediator>();
            builder.RegisterType<TokenModel>().As<ITokenModel>();
            builder.RegisterType<TestsModel>().As<ITestsModel>();
            builder.RegisterType<NetworkModel>().As<INetworkModel>();
        }

        protected override void RequestStartup(ILifetimeScope container, IPipelines pipelines, NancyContext context)
        {
            // Returning null lets the request go on to its module. Returning a Response ends it
            // here with 401.
            pipelines.BeforeRequest += ctx => IsOpenRequest(ctx.Request) || container.Resolve<ITokenService>().ValidateToken(GetBearerToken(ctx.Request))
                ? null
                : new Response { StatusCode = HttpStatusCode.Unauthorized };
            pipelines.AfterRequest += ctx => container.Resolve<INancyHeaders>().AssignHeaders(ctx);
        }

        private static bool IsOpenRequest(Request request)
        {
            // Open paths match by prefix and ignore case, so anything under the results path needs
            // no token, whatever the method.
            return request.Method.StartsWith(Constants.OptionMethod, StringComparison.OrdinalIgnoreCase)
                || (request.Method == Constants.PostMethod && request.Path.Equals(Constants.PathToken, StringComparison.OrdinalIgnoreCase))
                || request.Path.StartsWith(Constants.PathTestsResults, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetBearerToken(Request request)
        {
            // Several Authorization values are joined with spaces. A missing header or any other
            // scheme gives ValidateToken an empty token.
            string authorization = string.Join(" ", request.Headers[Constants.Authorization]).Trim();
            return authorization.StartsWith(Constants.Bearer + " ", StringComparison.OrdinalIgnoreCase)
                ? authorization.Substring(Constants.Bearer.Length + 1).Trim()
                : "";
        }
    }
}
