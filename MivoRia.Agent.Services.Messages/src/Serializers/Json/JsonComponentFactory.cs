/*
 * Autofac module that wires up JSON message serialization. It registers a factory that resolves
 * binary-stream converters from the container. It also registers every non-public concrete
 * converter class in one namespace as a JsonConverter, the internal result entities by name, and
 * two named serializers. Finally it wraps the serializer named MessageJsonSerializer in a
 * decorator that routes each call either to that serializer or to the pure JSON one.
 */
using System.Linq;
using System.Reflection;

using Autofac;
using Autofac.Features.AttributeFilters;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized;
using MivoRia.Agent.Services.Messages.Serializers.Json.Specialized;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    class JsonComponentFactory : IBinaryStreamsJsonConverterFactory
    {
        protected ILifetimeScope Container { get; }

        public JsonComponentFactory(ILifetimeScope globalScope)
        {
            Container = globalScope;
        }

        /// <summary>
        /// BinaryStreamsJsonConverter is registered with Autofac's default per-dependency lifetime,
        /// so each Create call returns a new converter.
        /// </summary>
        IBinaryStreamsJsonConverter IBinaryStreamsJsonConverterFactory.Create()
        {
            return Container.Resolve<IBinaryStreamsJsonConverter>();
        }
    }

    class JsonMessageSerializerAutoModule : AutoRegisterModule
    {
        /// <summary>
        /// The filter namespace is taken from a known converter type, so moving that type moves the
        /// set of converters that get registered.
        /// </summary>
        private static readonly string ConverterNamespace = typeof(MessageEntityJsonConverter<,>).Namespace;

        protected override void Load(ContainerBuilder builder)
        {
            // InstancePerLifetimeScope gives one factory per scope, and it resolves from the scope
            // it was built in.
            builder.RegisterType<JsonComponentFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
            RegisterJsonConverters(builder);
            RegisterInternalEntities(builder);

            // WithAttributeFiltering is needed so that the KeyFilter attributes on
            // MessageJsonSerializer's constructor pick the two keyed lookup tables.
            builder.RegisterType<MessageJsonSerializer>()
                .Named<IMessageJsonSerializer>(nameof(MessageJsonSerializer))
                .WithAttributeFiltering()
                .InstancePerLifetimeScope();

            builder.RegisterType<PureJsonSerializer>()
                .Named<IMessageJsonSerializer>(nameof(PureJsonSerializer))
                .WithAttributeFiltering()
                .InstancePerLifetimeScope();

            // Only the component keyed "MessageJsonSerializer" is decorated. The decorator's
            // fallback is fetched by the PureJsonSerializer key, so the decorator never resolves
            // itself.
            builder.RegisterDecorator<IMessageJsonSerializer>(
                (ctx_, innerSerializer_) =>
                    new MessageJsonSerializerDecorator(
                        innerSerializer_,
                        ctx_.ResolveNamed<IMessageJsonSerializer>(nameof(PureJsonSerializer)),
                        ctx_.Resolve<IMessageJsonSerializerPolicy>(),
                        ctx_.Resolve<IMessageJsonSerializerDecoratorPolicy>(),
                        ctx_.Resolve<IMicroserviceDirectory>()),
                nameof(MessageJsonSerializer)).InstancePerLifetimeScope();
        }

        /// <summary>
        /// The entities are registered only under their class names, so they can be resolved only
        /// by name plus interface, as ObjectFactory.CreateNamed does.
        /// </summary>
        private void RegisterInternalEntities(ContainerBuilder builder)
        {
            builder.RegisterType<InternalTestResults>()
                .Named<Monitor.Domain.Entities.ITestResults>(nameof(InternalTestResults));
            builder.RegisterType<InternalStepResults>()
                .Named<Monitor.Domain.Entities.IStepResults>(nameof(InternalStepResults));
            builder.RegisterType<InternalPageResult>()
                .Named<Monitor.Domain.Entities.IPageResult>(nameof(InternalPageResult));
            builder.RegisterType<InternalMonitorTestResults>()
                .Named<Monitor.Domain.Entities.IMonitorTestResults>(nameof(InternalMonitorTestResults));
            builder.RegisterType<InternalMetricItem>()
                .Named<Monitor.Domain.Entities.IMetricItem>(nameof(InternalMetricItem));
        }

        private void RegisterJsonConverters(ContainerBuilder builder)
        {
            // Both conditions must hold: public converter classes are skipped, and so are classes
            // in sub-namespaces such as ...Converters.Specialized, because the namespace must
            // match exactly.
            var cvtrTypes = Assembly.GetExecutingAssembly().AllConcreteClassTypes().Cast<System.Type>()
                .Where(cvtrType => cvtrType.IsNotPublic && cvtrType.Namespace == ConverterNamespace);
            foreach (var cvtrType in cvtrTypes)
            {
                builder.RegisterType(cvtrType).As<JsonConverter>().InstancePerLifetimeScope();
            }

            // No lifetime is given, so each resolve creates a new instance; the factory above
            // relies on this.
            builder.RegisterType<BinaryStreamsJsonConverter>().As<IBinaryStreamsJsonConverter>();
        }
    }
}
