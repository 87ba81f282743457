/*
 * Registers the serializer's services with an Autofac container builder: AutoMapper type
 * converters found by reflection, two open generic collection converters, the entity data mapper,
 * the DTO entity factory, and the types behind ISerializer and
 * ISyntheticNodeConfigurationDataMapper. Load runs the three registration groups in turn. Every
 * registration uses InstancePerLifetimeScope, so one instance is shared within a lifetime scope
 * and each new scope gets its own.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Serializer.Factory;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Serializer.Internal.MessagePack;
using MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;
using MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters;
using System.Linq;

namespace MivoRia.Agent.Serializer.Serializer
{
    public class SerializerAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterAutoMapperComponents(builder);
            RegisterFactoryComponents(builder);
            RegisterMessagePackSerializerComponents(builder);
        }

        protected void RegisterAutoMapperComponents(ContainerBuilder builder)
        {
            // The scan keeps every concrete class in the assembly holding
            // SyntheticNodeTestConverter that implements ITypeConverter<,>, directly or through a
            // base. A new converter placed there is therefore registered without editing this
            // module.
            var availableAutoMapperConverters = typeof(SyntheticNodeTestConverter).Assembly.GetTypes()
                .Where(x => !x.IsAbstract && !x.IsInterface &&
                            x.GetInterfaces().Any(y => y.IsGenericType &&
                                                       y.GetGenericTypeDefinition() == typeof(AutoMapper.ITypeConverter<,>)));

            builder.RegisterTypes(availableAutoMapperConverters.ToArray()).InstancePerLifetimeScope();
            // RegisterGeneric lets Autofac build closed types on request; for example, it builds
            // DictionaryCollectionConverter<string, int> when that closed type is resolved.
            builder.RegisterGeneric(typeof(DictionaryCollectionConverter<,>)).InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(ListCollectionConverter<,>)).InstancePerLifetimeScope();

            builder.RegisterType<CoreEntityDataMapper>().As<ICoreDataMapper>().InstancePerLifetimeScope();
            builder.RegisterType<SyntheticNodeConfigurationDataSerializer>()
                .As<ISyntheticNodeConfigurationDataSerializer>()
                .InstancePerLifetimeScope();
        }

        protected void RegisterFactoryComponents(ContainerBuilder builder)
        {
            builder.RegisterType<MapperEntityFactory>().As<IDtoEntityFactory>().InstancePerLifetimeScope();
        }

        protected void RegisterMessagePackSerializerComponents(ContainerBuilder builder)
        {
            builder.RegisterType<CoreEntitySerializer>().As<ISerializer>().InstancePerLifetimeScope();
            builder.RegisterType<SyntheticNodeConfigurationDataMapper>().As<ISyntheticNodeConfigurationDataMapper>()
                .InstancePerLifetimeScope();
        }
    }
}
