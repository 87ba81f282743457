/*
 * Registers JSON support with Autofac. It scans for every concrete IJsonConverter class, then
 * registers the open generic JsonSerializer as IJsonSerializer, so each resolved serializer gets
 * the registered converters through its constructor.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object.ReflectionExtensions;
using MivoRia.Agent.Foundation.Serialization.Interfaces;
using System.Reflection;

namespace MivoRia.Agent.Foundation.Serialization.Internal;

internal class SerializationAutoModule : AutoRegisterModule
{
    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        LoadCustomJsonConverters(builder);
        builder.RegisterGeneric(typeof(JsonSerializer<>)).InstancePerLifetimeScope().As(typeof(IJsonSerializer<>));
    }

    private void LoadCustomJsonConverters(ContainerBuilder builder)
    {
        // Only assemblies already loaded into the current domain when Load runs are scanned, so a
        // converter in an assembly loaded later is not registered.
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

        IEnumerable<Type> jsonConverterTypes = assemblies
                                              .SelectMany(a => a.AllConcreteClassTypes())
                                              .Where(t => t.GetInterfaces().Any(x => x == typeof(IJsonConverter)));

        foreach (Type converterType in jsonConverterTypes)
        {
            // Each converter gets one instance per lifetime scope, the same lifetime as the
            // serializer.
            builder.RegisterType(converterType).As<IJsonConverter>().InstancePerLifetimeScope();
        }
    }
}
