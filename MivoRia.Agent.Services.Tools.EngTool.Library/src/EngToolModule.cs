/*
 * Sets up the Autofac registrations for the EngTool library and adds the service messages the tool
 * may send to the serializer's message tables. Most services get one instance per lifetime scope,
 * so within a scope the parser, the command-line policy source and the model share the same
 * writer, receiver and factories. The table extension is deferred to a build callback, because the
 * named tables it changes can only be resolved from a built container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Policy.Internal.PolicySources;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Extensions;
using MivoRia.Agent.Services.Tools.EngTool.Library.Formatter;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities;
using MivoRia.Agent.Services.Messages.Registration;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    /// <summary>
    /// Registration order: formatter entities, formatters, internal dependencies, then message
    /// modules, whose message types join the serializer's tables once the container is built.
    /// </summary>
    public class EngToolModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterFormatterEntities(builder);
            RegisterFormatters(builder);
            RegisterEngToolInternalDependencies(builder);
            RegisterMessageModules(builder);
            // This step only registers a callback, so the tables are read and extended when the
            // container is built, after every module has loaded.
            JoinMessageTypesToSerializerTables(builder);
        }

        private static void RegisterEngToolInternalDependencies(ContainerBuilder builder)
        {
            // Resolving IEngToolModel builds EngToolModel, whose constructor casts the
            // IMessageReceiver registered below.
            builder.RegisterType<EngToolModel>().As<IEngToolModel>().InstancePerLifetimeScope();

            builder.RegisterType<ObjectFactory>().As<IMessageFactory>().InstancePerLifetimeScope();
            // Whatever type is registered here must also implement INotifyMessageReceipt, or
            // constructing EngToolModel fails.
            builder.RegisterType<ResponseMessageReceiver>().As<IMessageReceiver>().InstancePerLifetimeScope();
            // Per dependency, so each resolve of IMessage or MessageHeader creates a new object.
            builder.RegisterType<MessageHeader>().As<Messages.Interfaces.IMessage>().AsSelf().InstancePerDependency();

            // AsImplementedInterfaces exposes each type under its interfaces but not as itself, so
            // consumers must depend on an interface.
            builder.RegisterType<JsonConvertUtilities>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<JsonSerializerFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<JsonBuilder>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<ReflectionUtilities>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<CommandFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<ApplicationCommandLineArgumentProvider>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<CommandLineParser>().AsImplementedInterfaces().InstancePerLifetimeScope();

            builder.RegisterType<PolicyDiscoverer>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<ChunkTypePolicyMapper>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<CommandContextDiscoverer>().AsImplementedInterfaces().InstancePerLifetimeScope();
            // Exposed through its interfaces, including IPolicySource, which makes command-line
            // values available as one more policy source.
            builder.RegisterType<CommandLinePolicySource>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<CommandLineArgumentProcessor>().AsImplementedInterfaces().InstancePerLifetimeScope();
        }

        private static void RegisterFormatters(ContainerBuilder builder)
        {
            builder.RegisterType<PlainTextMessageFormatter>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<PlainTextPolicyFormatter>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<ConsoleWriter>().AsImplementedInterfaces().InstancePerLifetimeScope();
        }

        private static void RegisterFormatterEntities(ContainerBuilder builder)
        {
            // Registered as themselves with Autofac's default per-dependency lifetime, so every
            // resolve creates a new entity.
            builder.RegisterType<MessageData>().AsSelf();
            builder.RegisterType<MessagePropertyData>().AsSelf();
            builder.RegisterType<PolicyData>().AsSelf();
        }

        private static void RegisterMessageModules(ContainerBuilder builder)
        {
            // Nested modules are loaded as part of this module's Load, adding their own
            // registrations to the same builder.
            builder.RegisterModule(new CommEngMessagesModule());
            builder.RegisterModule(new TestEngMessagesModule());
            builder.RegisterModule(new TxEngMessagesModule());
        }

        /// <summary>
        /// The serializer's tables (MicroserviceAutoModule) hold only the messages that handlers in
        /// the loaded assemblies take, and EngTool handles two. Every other service message joins
        /// them, owned by the service its interface's namespace names, as in that service's own
        /// tables, so that send can build it and the reply to it is read. Control messages are in
        /// the tables already.
        /// </summary>
        private static void JoinMessageTypesToSerializerTables(ContainerBuilder builder)
        {
            // Types whose interface shares IMessage's namespace are control messages and are left
            // out, since they are in the tables already.
            var controlNamespace = typeof(Messages.Interfaces.IMessage).Namespace;
            // Keeps each class that implements IMessage and also has an interface named "I" plus
            // its class name, such as Foo with IFoo; classes without such an interface are
            // dropped.
            var messageTypes = typeof(Messages.Interfaces.IMessage).Assembly.GetTypes()
                .Where(t => t.IsClass && typeof(Messages.Interfaces.IMessage).IsAssignableFrom(t))
                .Select(t => (Type: t, Interface: t.GetInterface("I" + t.Name)))
                .Where(m => m.Interface != null && m.Interface.Namespace != controlNamespace)
                .ToList();
            // The list is computed now, but the tables are touched only inside the callback, once
            // the container exists.
            builder.RegisterBuildCallback(scope =>
            {
                // Both tables are resolved as read-only and cast back to mutable dictionaries; the
                // cast throws if the registered instance is not an IDictionary.
                var typeToInterface = (IDictionary<Type, Type>)scope.ResolveNamed<IReadOnlyDictionary<Type, Type>>("MessageTypeToInterfaceTypeTable");
                var typeIdToType = (IDictionary<string, Type>)scope.ResolveNamed<IReadOnlyDictionary<string, Type>>("MessageTypeIdToTypeTable");
                typeToInterface.Merge(messageTypes.ToDictionary(m => m.Type, m => m.Interface));
                // The owning service is the last segment of the interface's namespace, so an
                // interface in X.Y.Svc gives the address Svc, which MessageTypeId combines with
                // the class into the key the serializer looks up.
                typeIdToType.Merge(messageTypes.ToDictionary(
                    m => new MessageTypeId(new MicroserviceAddress(m.Interface.Namespace.Split('.').Last()), m.Type).Value,
                    m => m.Type));
            });
        }
    }
}
