// Replaces Nancy.Bootstrapper (IPipelines with BeforeRequest/AfterRequest hooks), the Nancy engine
// (route selection, route result to Response, error capture, status-code handlers) and
// Nancy.Bootstrappers.Autofac.AutofacNancyBootstrapper (application container, one child lifetime
// scope per request in which the modules are resolved). Registration hooks take Autofac 8
// ContainerBuilders, since ILifetimeScope.Update no longer exists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Nancy.Bootstrapper;
using Nancy.Configuration;
using Nancy.ErrorHandling;
using Nancy.Extensions;

namespace Nancy.Bootstrapper
{
    public class BeforePipeline
    {
        private readonly List<Func<NancyContext, Response>> _items = new List<Func<NancyContext, Response>>();

        public static BeforePipeline operator +(BeforePipeline pipeline, Func<NancyContext, Response> item)
        {
            pipeline._items.Add(item);
            return pipeline;
        }

        /// <summary>The first hook that returns a response ends the request with it.</summary>
        public Response Invoke(NancyContext context) =>
            _items.Select(item => item(context)).FirstOrDefault(response => response != null);
    }

    public class AfterPipeline
    {
        private readonly List<Action<NancyContext>> _items = new List<Action<NancyContext>>();

        public static AfterPipeline operator +(AfterPipeline pipeline, Action<NancyContext> item)
        {
            pipeline._items.Add(item);
            return pipeline;
        }

        public void Invoke(NancyContext context) => _items.ForEach(item => item(context));
    }

    public interface IPipelines
    {
        BeforePipeline BeforeRequest { get; set; }
        AfterPipeline AfterRequest { get; set; }
    }

    public class Pipelines : IPipelines
    {
        public BeforePipeline BeforeRequest { get; set; } = new BeforePipeline();
        public AfterPipeline AfterRequest { get; set; } = new AfterPipeline();
    }

    public interface INancyBootstrapper : IDisposable
    {
        void Initialise();
        NancyContext Handle(Request request);
    }
}

namespace Nancy.Bootstrappers.Autofac
{
    public abstract class AutofacNancyBootstrapper : INancyBootstrapper
    {
        /// <summary>Key of NancyContext.Items under which the request's lifetime scope is kept.</summary>
        public const string RequestContainerKey = "Autofac.ILifetimeScopeBootstrapperChildContainer";

        private IContainer _container;
        private List<Type> _moduleTypes;

        protected IContainer ApplicationContainer => _container;

        /// <summary>Assemblies searched for modules and status-code handlers.</summary>
        protected virtual IEnumerable<Assembly> Assemblies => new[] { GetType().Assembly };

        protected virtual void ConfigureEnvironment(INancyEnvironment environment) { }
        protected virtual void ConfigureApplicationContainer(ContainerBuilder builder) { }
        protected virtual void ConfigureRequestContainer(ContainerBuilder builder, NancyContext context) { }
        protected virtual void RequestStartup(ILifetimeScope container, IPipelines pipelines, NancyContext context) { }

        public void Initialise()
        {
            var types = Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToList();
            _moduleTypes = types.Where(t => typeof(NancyModule).IsAssignableFrom(t)).ToList();

            var environment = new DefaultNancyEnvironment();
            ConfigureEnvironment(environment);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(environment).As<INancyEnvironment>();
            foreach (var handler in types.Where(t => typeof(IStatusCodeHandler).IsAssignableFrom(t)))
                builder.RegisterType(handler).As<IStatusCodeHandler>().SingleInstance();
            ConfigureApplicationContainer(builder);
            _container = builder.Build();
        }

        public NancyContext Handle(Request request)
        {
            var context = new NancyContext { Request = request };
            using (var scope = _container.BeginLifetimeScope(builder =>
            {
                foreach (var moduleType in _moduleTypes) builder.RegisterType(moduleType);
                ConfigureRequestContainer(builder, context);
            }))
            {
                context.Items[RequestContainerKey] = scope;
                var pipelines = new Pipelines();
                try
                {
                    RequestStartup(scope, pipelines, context);
                    context.Response = pipelines.BeforeRequest.Invoke(context) ?? InvokeRoute(scope, context);
                    pipelines.AfterRequest.Invoke(context);
                }
                catch (Exception e)
                {
                    context.Items[ContextExtensions.ErrorExceptionKey] = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    context.Response = new Response { StatusCode = HttpStatusCode.InternalServerError };
                }

                var handler = scope.Resolve<IEnumerable<IStatusCodeHandler>>()
                    .FirstOrDefault(h => h.HandlesStatusCode(context.Response.StatusCode, context));
                handler?.Handle(context.Response.StatusCode, context);
            }
            return context;
        }

        private Response InvokeRoute(ILifetimeScope scope, NancyContext context)
        {
            var environment = scope.Resolve<INancyEnvironment>();
            var candidates = new List<(Route Route, DynamicDictionary Parameters)>();
            foreach (var moduleType in _moduleTypes)
            {
                var module = (NancyModule)scope.Resolve(moduleType);
                module.Context = context;
                module.Environment = environment;
                foreach (var route in module.Routes)
                {
                    var parameters = route.Match(context.Request.Path);
                    if (parameters != null) candidates.Add((route, parameters));
                }
            }

            if (candidates.Count == 0)
                return HttpStatusCode.NotFound;
            // Only a route whose method equals the request's exactly can match here, so a HEAD
            // request finds no GET route, whereas Nancy answers HEAD from GET routes.
            var match = candidates.Where(c => c.Route.Method == context.Request.Method.ToUpperInvariant())
                .OrderByDescending(c => c.Route.LiteralCount).FirstOrDefault();
            if (match.Route == null)
                return HttpStatusCode.MethodNotAllowed;

            object result = match.Route.Action(match.Parameters);
            switch (result)
            {
                case null: return new Response();
                case Response response: return response;
                case HttpStatusCode statusCode: return statusCode;
                case int statusCode: return statusCode;
                case string text: return text;
                // Any other result type throws in this stub, whereas Nancy passes such a model to
                // content negotiation to be serialized.
                default: throw new InvalidOperationException("unsupported route result " + result.GetType());
            }
        }

        public void Dispose() => _container?.Dispose();
    }
}
